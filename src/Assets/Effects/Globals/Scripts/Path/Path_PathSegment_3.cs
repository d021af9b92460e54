/*
 * Projects a world point onto the segment's three-part shape and returns the best candidate as a
 * SegProj. The candidate carries a relative location and whether the projection fell inside a
 * part. The side of the center picks which end leg is tested. That leg and the middle line each
 * give one candidate, clamped to their limits when the projection falls outside.
 */
using UnityEngine;

public sealed partial class PathSegment : PathItem
{
	public SegProj FindPointProjection(Vector3 point)
    {
	    // Signed distance of the point along the segment forward, measured from its center; zero
	    // or less selects the start half.
	    float frontAngle = Vector3.Dot(point - Position, Forward);
        if (frontAngle <= 0f)
        { // closer to end 1
            float endAngle1 = Vector3.Dot(point - PointStart.Position, PointStart.Forward);
            SegProj proj1;
            // Behind the start point, the candidate is the point itself at location 0. Within the
            // leg, it is the foot along the start forward scaled to 0..StartRelLength; for
            // example, 3 of 6 with StartRelLength 0.2 gives 0.1. Beyond the leg, it clamps to the
            // leg's end.
            if (endAngle1 < 0f)
            {
                proj1 = new SegProj(this, point, PointStart.Position, 0f, false);
            }
            else if (endAngle1 <= startLength)
            {
                proj1 = new SegProj(this,
                    point, PointStart.Position + PointStart.Forward * endAngle1, endAngle1 / startLength * StartRelLength, true);
            }
            else
            {
                proj1 = new SegProj(this, point, PointStart.Position + PointStart.Forward * startLength, StartRelLength, false);
            }

            // Maps -midLengthHalf..+midLengthHalf linearly onto StartRelLength..1-EndRelLength, so
            // the center gives StartRelLength plus half of MidRelLength.
            var proj2 = frontAngle >= -midLengthHalf ?
                new SegProj(this, point, Position + Forward * frontAngle, StartRelLength + MidRelLength * 0.5f * (1f + frontAngle / midLengthHalf), true)
                : new SegProj(this, point, Position - Forward * midLengthHalf, StartRelLength, false);

            // An inside candidate beats an outside one; when both agree, SegProj's own <= ordering
            // decides.
            if (proj1.IsInside == proj2.IsInside)
                return proj1 <= proj2 ? proj1 : proj2;
            else return proj1.IsInside ? proj1 : proj2;
        }
        else
        { // closer to point 2
            // Mirrors the start half: the distance is measured backward along the end forward, so
            // locations count down from 1.
            float endAngle2 = Vector3.Dot(point - PointEnd.Position, -PointEnd.Forward);
            SegProj proj1;
            if (endAngle2 < 0f)
            {
                proj1 = new SegProj(this, point, PointEnd.Position, 1f, false);
            }
            else if (endAngle2 <= endLength)
            {
                proj1 = new SegProj(this,
                    point, PointEnd.Position - PointEnd.Forward * endAngle2, 1f - endAngle2 / endLength * EndRelLength, true);
            }
            else
            {
                proj1 = new SegProj(this, point, PointEnd.Position - PointEnd.Forward * endLength, 1f - EndRelLength, false);
            }

            var proj2 = frontAngle <= midLengthHalf ?
                new SegProj(this, point, Position + Forward * frontAngle, StartRelLength + MidRelLength * 0.5f * (1f + frontAngle / midLengthHalf), true)
                : new SegProj(this, point, Position + Forward * midLengthHalf, 1f - EndRelLength, false);

            if (proj1.IsInside == proj2.IsInside)
                return proj1 <= proj2 ? proj1 : proj2;
            else return proj1.IsInside ? proj1 : proj2;
        }
    }
}
