/*
 * Links and unlinks path points through segments. A link creates a segment from this point to
 * another, registers it as out on this point and as in on the other. Unlinking detaches the
 * segment from both ends before destroying it. Create instantiates a point prefab under a path and
 * takes its name and id from the path's next point id.
 */
using UnityEngine;

public sealed partial class PathPoint : PathItem
{
    public override bool CanLinkTo(PathItem other)
    {
        if (!base.CanLinkTo(other)) return false;
        var otherPoint = other as PathPoint;
        if (otherPoint == null) return false;
        // Refuses a second link between the same pair in either direction. It checks incoming
        // segments that start at the other point and outgoing segments that end there.
        foreach (PathSegment seg in SegmentsIn)
            if (seg.PointStart == other)
                return false;
        foreach (PathSegment seg in SegmentsOut)
            if (seg.PointEnd == other)
                return false;
        return true;
    }

    public PathSegment LinkToPoint(PathPoint point, bool curved, PathsManager manager)
    {
        // curved maps to the flag values -1 or 0, which PathSegment.Create reads as default
        // relative end lengths rather than as a distance.
        return LinkToPoint(point, curved ? PathSegment.CurvedFlag : PathSegment.StraightFlag, manager);
    }
    public PathSegment LinkToPoint(PathPoint point, float endsLength, PathsManager manager)
    {
        PathSegment seg = PathSegment.Create(this, point, endsLength, manager);

        AddSegment(seg, inSegment: false);
        point.AddSegment(seg, inSegment: true);
        if (manager.InGame)
            seg.gameObject.SetActive(true);
        return seg;
    }

    public void UnlinkPoint(PathPoint point)
    {
        PathSegment seg = null;
        // Incoming segments are searched first, and only the first match in either array is
        // destroyed.
        for (int i = 0; i < SegmentsIn.Length; i++)
            if (SegmentsIn[i].PointStart == point)
            {
                seg = SegmentsIn[i];
                break;
            }
        if (seg == null)
        {
            for (int i = 0; i < SegmentsOut.Length; i++)
                if (SegmentsOut[i].PointEnd == point)
                {
                    seg = SegmentsOut[i];
                    break;
                }
        }
        if (seg != null)
        {
            // PrepareDestroy removes the segment from both endpoint arrays before the object goes,
            // so neither point keeps a reference to it.
            seg.PrepareDestroy();
            DestroyImmediate(seg.gameObject);
        }
    }
    public void UnlinkAll()
    {
        // Iterates backward because PrepareDestroy swap-removes the segment from this same array,
        // shrinking it by one each pass.
        for (int i = SegmentsIn.Length - 1; i >= 0; i--)
        {
            PathSegment seg = SegmentsIn[i];
            seg.PrepareDestroy();
            DestroyImmediate(seg.gameObject);
        }
        for (int i = SegmentsOut.Length - 1; i >= 0; i--)
        {
            PathSegment seg = SegmentsOut[i];
            seg.PrepareDestroy();
            DestroyImmediate(seg.gameObject);
        }
    }

    public static PathPoint Create(Path path, Vector3 position, Quaternion rotation, PathsManager manager)
    {
        var go = (GameObject)Instantiate(manager.PathPointPrefab, position, rotation);
        // Name and PointId both read path.NextPointId without advancing it; the caller advances
        // it, as SubDivide does right after each call. For example, NextPointId 7 gives
        // "Point_007", or "PointEx_007" while extending.
        go.name = string.Format("Point{0}{1:000}", Path.ExtendingPath ? "Ex_" : "_", path.NextPointId);
        go.transform.parent = path.transform;
        var point = go.GetComponent<PathPoint>();
        point.PointId = path.NextPointId;
        point.Path = path;
        return point;
    }
}
