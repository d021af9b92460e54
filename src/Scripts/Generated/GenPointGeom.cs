/*
 * Path points for generated routes, each holding a position P, a heading V and the horizontal
 * distance to the next point. Headings are compared in the XZ plane only. Dot and cross products
 * against a side point tell whether that point lies ahead of the heading and on which side.
 * GetRotatedPointGeom steps a point along a circle around a given center to build arcs.
 */
using UnityEngine;

public sealed class GenPointGeom
{
	#region MEMBERS
	public Vector3 P; // Position
	public Vector3 V; // Direction
	public float HDistNext = 0f;
	#endregion // MEMBERS

	#region CREATORS
	/// <summary>
	/// When dirNorm is false, dir is first flattened with GetPlanarVector. V is then dir passed
	/// through RotateVectorInPlane90 with dirTurn as its factor, which GetRotatedPointGeom uses to
	/// turn a radial vector into a heading.
	/// </summary>
	public GenPointGeom(Vector3 pos, Vector3 dir, float dirTurn = 0, bool dirNorm = true)
	{
		P = pos;

		if (!dirNorm)
		{
			dir = Useful.GetPlanarVector(dir);
		}

		V = Useful.RotateVectorInPlane90(dir, dirTurn);
	}
	#endregion // CREATORS

	#region METHODS
	public GenPointGeom GetRotatedPointGeom(float angle, float radius, Vector3 center)
	{
		// rotate to turn direction
		float curveDirSign = Mathf.Sign(radius);

		// Rotating by the sign times (angle + 90) gives a radial vector. Since the sign times
		// radius equals |radius|, newP sits |radius| from center on the far side of newV.
		Vector3 newV = Useful.RotateVectorInPlane(V, curveDirSign * (angle + 90f));
		Vector3 newP = center - (newV * curveDirSign * radius);

		return new GenPointGeom(newP, newV, -curveDirSign);
	}

	public float ComputeDistToNext(GenPointGeom nextPG)
	{
		Vector3 dir = nextPG.P - P;
		// Y is zeroed so HDistNext stays a horizontal length that later altitude edits do not
		// change.
		dir.y = 0f;
		HDistNext = dir.magnitude;

		return HDistNext;
	}

	public void ModifyAltitude(float altitude, float slope = 0)
	{
		P.y = altitude;
		if (slope != 0)
		{
			V.y = slope;
			V.Normalize();
		}
	}

	public float ScaleBack(GenPointGeom prevPG, float prevDot, Vector3 center)
	{
		float dist = Vector3.Distance(prevPG.P, P);
		// The fraction prevDot / dist is clamped to [0,1]. For example, prevDot 3 with dist 12
		// moves P a quarter of the way from prevPG, and the method returns 3.
		float mult = Mathf.Clamp01(prevDot / dist);

		P = Vector3.Lerp(prevPG.P, P, mult);
		V = Useful.RotateVectorInPlane90(center - P, 1f).normalized;

		return dist * mult;
	}

	public Vector3 GetSidePos(float deviation)
	{
		return P + Useful.RotateVectorInPlane90(V, 1f) * deviation;
	}

	public float DotWithSidePoint(Vector3 sidePoint)
	{
		Vector3 posToCenter = sidePoint - P;
		// Positive when sidePoint is ahead of the heading in XZ.
		return posToCenter.x * V.x + posToCenter.z * V.z;
	}

	public float CrossWithSidePoint(Vector3 sidePoint)
	{
		Vector3 posToCenter = sidePoint - P;
		// The sign tells which side of the heading sidePoint lies on; its magnitude is the lateral
		// offset times |V|.
		return posToCenter.z * V.x - posToCenter.x * V.z;
	}
	#endregion // METHODS
}
