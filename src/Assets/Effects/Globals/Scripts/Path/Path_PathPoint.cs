/*
 * A path point keeps the segments that end at it and the segments that start from it. It can
 * collect them into a list either as a plain dump or with duplicates removed through the per-item
 * marker stamp.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed partial class PathPoint : PathItem
{
    public const float HeightFromGround = 0.8f;

    public int PointId;

    public Path Path;

    [Space(6f)] public PathSegment[] SegmentsIn;
    [Space(6f)] public PathSegment[] SegmentsOut;

    public override Path PathParent { get { return Path; } }

    public void AddSegmentsToList(LinkedList<PathSegment> segments, int operationMarker=-1)
    {
        // A negative marker adds every in and out segment, duplicates included. Otherwise a
        // segment already stamped with this marker is skipped, and each newly added segment is
        // stamped. Repeated calls across several points with the same marker therefore add each
        // shared segment once.
        if (operationMarker < 0)
        {
            foreach (PathSegment seg in SegmentsIn)
                segments.AddLast(seg);
            foreach (PathSegment seg in SegmentsOut)
                segments.AddLast(seg);
        }
        else
        {
            foreach (PathSegment[] segs in new[]{SegmentsIn, SegmentsOut})
                foreach (PathSegment seg in segs)
                    if (seg.OperationMarker != operationMarker)
                    {
                        segments.AddLast(seg);
                        seg.OperationMarker = operationMarker;
                    }
        }
    }
}
