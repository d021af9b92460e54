/*
 * Recomputes a segment's placement and cached lengths from its endpoints. Each end leg runs from
 * its point along that point's forward. The segment transform is set at the middle of the line
 * joining the leg ends and faces along that line.
 */
using UnityEngine;

public sealed partial class PathSegment : PathItem
{
    public void ComputeGeometry(float lengthStart = -1, float lengthEnd = -1)
    {
        float pointDist = Vector3.Distance(PointStart.LocalPosition, PointEnd.LocalPosition);
        float maxSideLength = pointDist * 0.45f;
        // A positive length is kept as absolute, clamped to 45% of the point distance, and the
        // relative share is updated from it; otherwise the share is reused. For example, distance
        // 40 with lengthStart 20 clamps to 18 and gives a share of 0.45.
        if (lengthStart > 0f)
        {
            startLength = lengthStart <= maxSideLength ? lengthStart : maxSideLength;
            StartRelLength = startLength / pointDist;
        }
        else startLength = StartRelLength * pointDist;
        if (lengthEnd > 0f)
        {
            endLength = lengthEnd <= maxSideLength ? lengthEnd : maxSideLength;
            EndRelLength = endLength / pointDist;
        }
        else endLength = EndRelLength * pointDist;

        Vector3 startPos = PointStart.Position + PointStart.Forward * startLength;
        Vector3 endPos = PointEnd.Position - PointEnd.Forward * endLength;
        Vector3 delta = endPos - startPos;
        transform.position = (startPos + endPos) * 0.5f;
        transform.rotation = Quaternion.LookRotation(delta);

        float midLength = delta.magnitude;
        totalLength = startLength + midLength + endLength;
        midLengthHalf = midLength * 0.5f;
    }
    public void ComputeGeometrySidesLengths()
    {
        // Measures the current legs from the stored mid-ends, so that moved points keep their
        // absolute leg lengths.
        float lengthStart = (GetMidPoint(-1f) - PointStart.Position).magnitude;
        float lengthEnd = (GetMidPoint(1f) - PointEnd.Position).magnitude;
        ComputeGeometry(lengthStart, lengthEnd);
    }
}
