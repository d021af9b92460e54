/*
 * On wake, recomputes the geometry and derives the turn radius at each end from the angle between
 * the middle direction and that end point's forward, using planar vectors from
 * Useful.GetPlanarVector.
 */
using UnityEngine;

public sealed partial class PathSegment : PathItem
{
    private void Awake()
    {
        ComputeGeometry();
        Vector3 fwdStart = Useful.GetPlanarVector(Forward, true);
        Vector3 fwdPointStart = Useful.GetPlanarVector(PointStart.Forward, true);
        // A straight continuation gives 180 degrees; at 179 degrees or more, the end counts as
        // straight.
        float angleStart = Mathf.Acos(Mathf.Clamp(Vector3.Dot(fwdStart, -fwdPointStart), -1f, 1f));
        if (angleStart < AngleRad179Deg)
        {
            // The radius is tan(angle/2) times a base that blends from the lesser of the leg and
            // 25% of the total toward the greater of the leg and 20% of the total, as the angle
            // goes from 170 to 179 degrees.
            float angleLerp = Mathf.InverseLerp(AngleRad170Deg, AngleRad179Deg, angleStart);
            float turnRadiusStart = Mathf.Min(startLength, totalLength * DefaultCurveRelLengths);
            float turnRadiusEnd = Mathf.Max(startLength, totalLength * ExtremitiesMinLen2);
            TurnRadStart = Mathf.Tan(angleStart * 0.5f) * Mathf.Lerp(turnRadiusStart, turnRadiusEnd, angleLerp);
        }
        else TurnRadStart = TurnRadiusLarge;

        fwdPointStart = Useful.GetPlanarVector(PointEnd.Forward, true);
        // Same test at the end, between the reversed middle direction and the end forward.
        float angleEnd = Mathf.Acos(Mathf.Clamp(Vector3.Dot(-fwdStart, fwdPointStart), -1f, 1f));
        if (angleEnd < AngleRad179Deg)
        {
            float angleLerp = Mathf.InverseLerp(AngleRad170Deg, AngleRad179Deg, angleEnd);
            float turnRadiusEnd = Mathf.Min(endLength, totalLength * DefaultCurveRelLengths);
            float turnRadiusStart = Mathf.Max(endLength, totalLength * ExtremitiesMinLen2);
            TurnRadEnd = Mathf.Tan(angleEnd * 0.5f) * Mathf.Lerp(turnRadiusEnd, turnRadiusStart, angleLerp);
        }
        else TurnRadEnd = TurnRadiusLarge;
    }
}
