/*
 * Holds the result of projecting a point onto a path segment: the segment, the projected location,
 * a relative position and the horizontal and vertical distances. A second constructor and the Data
 * properties reuse the same fields for general data. The comparison operators order projections by
 * horizontal distance alone.
 */
using UnityEngine;

/// <summary>
/// Segment projection.
/// </summary>
public sealed class SegProj
{
	public enum SearchDir
	{
		/// <summary>
		/// The values are distinct powers of two, so they can be combined bitwise.
		/// </summary>
		BackOnly = 0x1,
		ForwardOnly = 0x2,
		BackFirst = 0x4,
		ForwardFirst = 0x8,
		Siblings = 0x10
	}
		
	public SegProj( PathSegment segment, Vector3 point, Vector3 location,
		float relativeLoc, bool isInside )
	{
		Segment = segment;
		Location = location;
		RelativeLoc = relativeLoc;
		// HDist ignores height. For point (3,5,4) over location (0,0,0), HDist is 5 and VDist is
		// 5, positive when the point is above.
		Vector3 diff = point - location;
		HDist = new Vector2( diff.x, diff.z ).magnitude;
		VDist = diff.y;
		IsInside = isInside;
	}

	/// <summary>
	/// The Data properties alias IsInside, RelativeLoc, HDist and VDist, so the -1 defaults land in
	/// those fields.
	/// </summary>
	public SegProj( PathSegment segment, Vector3 location,
		bool dataBool = false, float data1 = -1f, float data2 = -1f,
		float data3 = -1f )
	{
		Segment = segment;
		Location = location;
		DataBool = dataBool;
		Data1 = data1;
		Data2 = data2;
		Data3 = data3;
	}

	public float ApproxDeviation
	{
		// The larger of the horizontal distance and the absolute height difference.
		get { return Mathf.Max( HDist, Mathf.Abs( VDist ) ); }
	}

	//! Common getters/setters.

	public bool DataBool
	{
		get { return IsInside; }
		set { IsInside = value; }
	}

	public float Data1
	{
		get { return RelativeLoc; }
		set { RelativeLoc = value; }
	}

	public float Data2
	{
		get { return HDist; }
		set { HDist = value; }
	}

	public float Data3
	{
		get { return VDist; }
		set { VDist = value; }
	}

	/// <summary>
	/// Compares HDist only and dereferences both operands, so a null operand throws.
	/// </summary>
	public static bool operator <( SegProj sp1, SegProj sp2 ) {
		return sp1.HDist < sp2.HDist;
	}

	public static bool operator >( SegProj sp1, SegProj sp2 ) {
		return sp1.HDist > sp2.HDist;
	}

	public static bool operator <=( SegProj sp1, SegProj sp2 ) {
		return sp1.HDist <= sp2.HDist;
	}

	public static bool operator >=( SegProj sp1, SegProj sp2 ) {
		return sp1.HDist >= sp2.HDist;
	}
			
	public PathSegment Segment;
	public Vector3 Location;
	public float RelativeLoc;
	public float HDist;
	public float VDist;
	public bool IsInside;
}
