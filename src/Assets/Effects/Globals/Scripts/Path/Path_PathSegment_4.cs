/*
 * Maps relative location, 0 at PointStart and 1 at PointEnd, to distance, position, direction and
 * turn radius. Location splits into a start leg of StartRelLength, a middle line through the
 * segment's transform, and an end leg of EndRelLength. Results rely on the lengths cached by
 * ComputeGeometry, so it must have run after the points last moved.
 */
using UnityEngine;

public sealed partial class PathSegment : PathItem
{
    public float ConvertRelLocationToDist(float relLocation)
    {
        return relLocation * totalLength;
    }
    public float ConvertDistToRelLocation(float dist)
    {
        // Clamped to 0..1, so distances past either end pin to the endpoints; the reverse
        // conversion does not clamp.
        return Mathf.Clamp01(dist / totalLength);
    }
    private Vector3 GetMidPoint(float sideSign)
    {
        // sideSign -1 gives the start of the middle line and +1 its end.
        return Position + sideSign * Forward * midLengthHalf;
    }
    public Vector3 GetNormalDirection(float relLocation)
    {
        // Blends from the start forward to the segment forward over twice the start leg, capped at
        // half the segment. It holds the segment forward through the middle, then blends to the
        // end forward over twice the end leg. For example, StartRelLength 0.2 blends over 0..0.4
        // and is halfway at 0.2.
        float extremitiesRelLen = Mathf.Min(0.5f, StartRelLength + StartRelLength);
        Vector3 dir;
        if (relLocation > extremitiesRelLen)
        {
            extremitiesRelLen = Mathf.Min(0.5f, EndRelLength + EndRelLength);
            if (relLocation > 1f - extremitiesRelLen)
            {
                dir = Vector3.Slerp(Forward, PointEnd.Forward, (relLocation - (1f - extremitiesRelLen)) / extremitiesRelLen);
            }
            else dir = Forward;
        }
        else dir = Vector3.Slerp(PointStart.Forward, Forward, relLocation / extremitiesRelLen);
        return dir;
    }

    public Vector3 GetApproxNormalDirection(float relLocation)
    {
        // Step version: the endpoint forward within each leg, the segment forward in between.
        if (relLocation <= StartRelLength)
            return PointStart.Forward;
        if (relLocation >= 1f - EndRelLength)
            return PointEnd.Forward;
        return Forward;
    }

    public float GetTurnRadius(float relLocation)
    {
        // The radii from Awake apply within twice the matching leg share; elsewhere the large
        // constant stands for straight.
        if (relLocation < 0.5f)
            return relLocation < StartRelLength + StartRelLength ? TurnRadStart : TurnRadiusLarge;
        return relLocation > 1f - (EndRelLength + EndRelLength) ? TurnRadEnd : TurnRadiusLarge;
    }

    public Vector3 GetPosition(float relLocation)
    {
        if (relLocation <= 0f)
            return PointStart.Position;
        if (relLocation >= 1f)
            return PointEnd.Position;
        // Inside the start leg, the position moves linearly along the start forward up to
        // startLength. The end leg mirrors this back from PointEnd, and the middle interpolates
        // between the mid-ends. For example, StartRelLength 0.25, startLength 10 and location 0.1
        // give 4 along the start forward.
        if (relLocation <= StartRelLength)
            return PointStart.Position + PointStart.Forward * startLength * (relLocation / StartRelLength);
        if (relLocation >= 1f - EndRelLength)
            return PointEnd.Position - PointEnd.Forward * endLength * (1f - ((relLocation + EndRelLength - 1f) / EndRelLength));
        float midLerp = Mathf.InverseLerp(StartRelLength, 1f - EndRelLength, relLocation);
        return Position + Forward * midLengthHalf * (2f * midLerp - 1f);
    }
    public Vector3 GetPositionByDist(float dist)
    {
        return GetPosition(ConvertDistToRelLocation(dist));
    }

    public Vector3 MovePosition(ref float relLocation, ref float moveDistance, bool snapToEnd = false)
    {
        // Advances relLocation by moveDistance, where a negative value moves backward, and returns
        // the new position. Distance left over when an endpoint is reached stays in moveDistance;
        // otherwise moveDistance becomes 0. For example, a total of 100 at 0.9 moving 25 ends at 1
        // with 15 left.
        relLocation = Mathf.Clamp01(relLocation);
        float dist = ConvertRelLocationToDist(relLocation);
        float movedDist = dist + moveDistance;
        if (movedDist < 0f)
        {
            moveDistance += dist;
            relLocation = 0f;
            return PointStart.Position;
        }
        if (movedDist > totalLength)
        {
            moveDistance -= totalLength - dist;
            relLocation = 1f;
            return PointEnd.Position;
        }
        moveDistance = 0f;
        // With snapToEnd, stopping within 0.2 of the end rounds to the end point, while the move
        // still counts as fully used.
        if (snapToEnd && totalLength - movedDist < ExtremitiesMinLen2)
        {
            relLocation = 1f;
            return PointEnd.Position;
        }
        relLocation = ConvertDistToRelLocation(movedDist);
        return GetPosition(relLocation);
    }
}
