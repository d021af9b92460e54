/*
 * Keeps a point's in and out segment arrays in step as segments are created and removed. Each add
 * grows an array by one and each remove shrinks it by one. It also lets the point rebuild the
 * geometry of every attached segment.
 */
using System;

public sealed partial class PathPoint : PathItem
{
    public void AddSegment(PathSegment segment, bool inSegment)
    {
        if (inSegment)
        {
            int segCount = SegmentsIn.Length;
            Array.Resize(ref SegmentsIn, segCount + 1);
            SegmentsIn[segCount] = segment;
        }
        else
        {
            int segCount = SegmentsOut.Length;
            Array.Resize(ref SegmentsOut, segCount + 1);
            SegmentsOut[segCount] = segment;
        }
    }
    public void RemoveSegment(PathSegment segment, bool inSegment)
    {
        if (inSegment)
        {
            int segIndex = Array.IndexOf(SegmentsIn, segment);
            if (segIndex >= 0)
            {
                int segCount = SegmentsIn.Length - 1;
                // Moves the last element into the removed slot before shrinking, so segment order
                // is not kept. A segment that is not found leaves the array unchanged.
                SegmentsIn[segIndex] = SegmentsIn[segCount];
                Array.Resize(ref SegmentsIn, segCount);
            }
        }
        else
        {
            int segIndex = Array.IndexOf(SegmentsOut, segment);
            if (segIndex >= 0)
            {
                int segCount = SegmentsOut.Length - 1;
                SegmentsOut[segIndex] = SegmentsOut[segCount];
                Array.Resize(ref SegmentsOut, segCount);
            }
        }
    }
    /// <summary>
    /// With useSideLengths, each segment keeps its absolute leg lengths, which ComputeGeometry
    /// clamps to 45% of the new point distance. With false, -1 makes each segment rescale from its
    /// relative shares instead.
    /// </summary>
    public void RecomputeSegmentsGeometry(bool useSideLengths = true)
    {
        foreach (PathSegment seg in SegmentsIn)
            seg.ComputeGeometry(useSideLengths ? seg.StartLength : -1f, useSideLengths ? seg.EndLength : -1f);
        foreach (PathSegment seg in SegmentsOut)
            seg.ComputeGeometry(useSideLengths ? seg.StartLength : -1f, useSideLengths ? seg.EndLength : -1f);
    }
}
