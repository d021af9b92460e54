/*
 * Editor-side handling of a segment: gizmo drawing, naming, creation from two points, and
 * subdivision into a chain of new points and segments. Create places a segment prefab under the
 * start point's path and sets its relative end lengths, but does not register it with the points;
 * LinkToPoint does that. SubDivide reuses this segment as the first piece, links the further
 * pieces, and advances the path's point and segment counters itself.
 */
using UnityEngine;

public sealed partial class PathSegment : PathItem
{
    protected override Color SelectedGizmoColor { get { return C1; } }
    protected override Color NormalGizmoColor { get { return C2; } }

    private static readonly Color C1 = new Color(0f, 0.8f, 0.2f);
    private static readonly Color C2 = Color.Lerp(C1, Color.white, 0.5f);

    private static Vector3 GizmoSize = Vector3.one * GizmoDim;
    private const float GizmoDim = 1.2f;

    public void OnDrawGizmos()
    {
        if (PointStart == null || PointEnd == null || !CanDrawGizmo()) return;
        Gizmos.color = GetCurrentGizmoColor();
        // The segment is drawn as three parts: start leg, middle line between the two mid-ends,
        // and end leg, with a cube at its center.
        Vector3 midStart = GetMidPoint(-1f);
        Vector3 midEnd = GetMidPoint(1f);
        Gizmos.DrawLine(midStart, midEnd);
        Gizmos.DrawLine(midEnd, PointEnd.Position);
        Gizmos.DrawCube(Position, GizmoSize);

        // Only the start leg takes the point color, which sets PointStart's end apart from
        // PointEnd's.
        Gizmos.color = PathPoint.C1;
        Gizmos.DrawLine(PointStart.Position, midStart);
    }

    public static void RefreshGizmosScale(float scaleXZ, float scaleY = 1)
    {
        GizmoSize = Vector3.one * GizmoDim;
        GizmoSize.x *= scaleXZ;
        GizmoSize.y *= scaleY;
        GizmoSize.z *= scaleXZ;
    }

    public override bool CanLinkTo(PathItem other)
    {
        // Only points link; a segment never accepts a link.
        return false;
    }

    public void ResetName()
    {
        // For example, SegmentId 5 from point 3 to point 12 gives "Seg_005_(003-012)".
        name = string.Format("Seg{0}{1:000}_({2:000}-{3:000})", Path.ExtendingPath ? "Ex_" : "_", SegmentId, PointStart.PointId, PointEnd.PointId);
    }

    public static PathSegment Create(PathPoint pointStart, PathPoint pointEnd, float endsLength, PathsManager manager)
    {
        Path path = pointStart.Path;
        var go = (GameObject)Instantiate(manager.PathSegmentPrefab);
        go.transform.parent = path.transform;
        var seg = go.GetComponent<PathSegment>();
        seg.SegmentId = path.NextSegmentId;
        seg.PointStart = pointStart;
        seg.PointEnd = pointEnd;
        // Exact comparisons with the flags: -1 gives 0.25 per end and 0 gives 0.05 per end. Any
        // other value is an absolute length made relative and capped at 0.4; for example, 10 over
        // a distance of 50 gives 0.2, while over 20 it would be 0.5 and is capped to 0.4.
        if (endsLength == CurvedFlag)
            seg.StartRelLength = seg.EndRelLength = DefaultCurveRelLengths;
        else if (endsLength == StraightFlag)
            seg.StartRelLength = seg.EndRelLength = DefaultStraightRelLengths;
        else
        {
            // Distance is floored at 0.001 so that coincident points do not divide by zero.
            float dist = Mathf.Max(0.001f, Vector3.Distance(pointStart.LocalPosition, pointEnd.LocalPosition));
            seg.StartRelLength = seg.EndRelLength = Mathf.Min(endsLength / dist, 0.4f);
        }

        seg.ResetName();
        // Outside the game, the geometry is computed now, which also places and orients the
        // segment object between its points.
        if (!manager.InGame) seg.ComputeGeometry();

        return seg;
    }

    public void SubDivide(int divisions, PathsManager manager)
    {
        var path = PathParent;
        Vector3 pathVec = PointEnd.Position - PointStart.Position;
        Vector3 pathUnitVec = pathVec.normalized;
        // startOut is the part of the path direction perpendicular to the start forward, and
        // endOut is its mirror at the end. Each cross position minus its own offset gives back its
        // endpoint, so the blend at perc 0 and 1 lands exactly on PointStart and PointEnd. Points
        // in between follow blended offsets and form a curve.
        Vector3 startOut = Vector3.Cross(PointStart.Forward, Vector3.Cross(PointStart.Forward, -pathUnitVec)).normalized;
        float startWind = Mathf.Abs(Vector3.Dot(-PointEnd.Forward, PointStart.Position - PointEnd.Position));
        Vector3 startCrossPos = PointStart.Position + startOut * startWind;
        Vector3 endOut = Vector3.Cross(PointEnd.Forward, Vector3.Cross(PointEnd.Forward, pathUnitVec)).normalized;
        float endWind = Mathf.Abs(Vector3.Dot(PointStart.Forward, PointEnd.Position - PointStart.Position));
        Vector3 endCrossPos = PointEnd.Position + endOut * endWind;

        var prevInPoint = PointStart;
        var lastOutPoint = PointEnd;
        Vector3 up = transform.up;
        // The loop stops only when i reaches divisions, so divisions must be at least 2. For
        // example, divisions 3 adds points at 1/3 and 2/3 and leaves three segments: this one
        // shortened to the first new point, one between the new points, and one from the last new
        // point to the old end.
        for (int i = 1; ; )
        {
            float perc = i / (float)divisions;
            var crossDir = Vector3.Slerp(startOut, endOut, perc);
            var crossLength = Mathf.Lerp(startWind, endWind, perc);
            var crossPosition = Vector3.Lerp(startCrossPos, endCrossPos, perc);
            var midPoint = PathPoint.Create(path, crossPosition - crossDir * crossLength,
                Quaternion.LookRotation(Vector3.Cross(up, crossDir)), manager);

            // The counters are advanced here because PathPoint.Create and PathSegment.Create read
            // them without changing them.
            path.NextPointId++;
            path.NumPoints++;
            if (i == 1)
            {
                // The first new point becomes this segment's end: the segment is detached from the
                // old end's incoming list, attached to the new point's, and rebuilt with the
                // default curved lengths.
                PointEnd.RemoveSegment(this, true);
                PointEnd = midPoint;
                midPoint.AddSegment(this, true);
                StartRelLength = EndRelLength = DefaultCurveRelLengths;
                ResetName();
                ComputeGeometry();
            }
            else
            {
                prevInPoint.LinkToPoint(midPoint, CurvedFlag, manager);
                path.NextSegmentId++;
            }
            i++;
            if (i == divisions)
            {
                // The last link goes to the original end point, saved before it was replaced.
                midPoint.LinkToPoint(lastOutPoint, CurvedFlag, manager);
                path.NextSegmentId++;
                break;
            }
            prevInPoint = midPoint;
        }
    }

    public void PrepareDestroy()
    {
        // Detaches the segment from both endpoints and clears its references, and the caller then
        // destroys the object. PathParent reads PointStart, so it cannot be used afterwards.
        PointStart.RemoveSegment(this, inSegment: false);
        PointEnd.RemoveSegment(this, inSegment: true);
        PointStart = PointEnd = null;
    }
}
