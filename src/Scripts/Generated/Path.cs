/*
 * Holds a graph of PathPoints joined by PathSegments and keeps a linked list of the segments.
 * Awake rebuilds that list by walking outward from FirstPoint, with an operation marker so that
 * each point adds its segments only once. Closest-segment queries scan either every segment or a
 * small bounded search that starts at one segment. AddPoint and AddSegment create points and
 * links, bump the id counters and append to the list. TryExtendPath raises the static
 * ExtendingPath flag around AddSegment.
 */
using UnityEngine;
using System.Collections.Generic;

public class Path : MonoBehaviour
{
	public enum AgentType
	{
		Any = 0,
		Aircraft = 20,
		Vehicle = 40,
		Vessel = 60,
		Person = 80,
		Cam = 100,
	}

	[HideInInspector]
	public int CurrentOperationMarker = 1;

	[Space(10)]
	public PathPoint FirstPoint;
	public int NumPoints;
	public int NextPointId;
	public int NextSegmentId;

	[Space(8)]
	public bool VisibleInTheEditor = true;

	[Space(6)]
	public PathsManager Manager;
	public int PathId = -1;

	private LinkedList<PathSegment> segments = new LinkedList<PathSegment>();
	/// <summary>
	/// LinkedList.First is null on an empty list, so both properties throw until a segment exists.
	/// </summary>
	public PathSegment FirstSegment => segments.First.Value;
	public PathSegment LastSegment => segments.Last.Value;

	public static bool ExtendingPath = false;

	private void Awake()
	{
		if (segments.Count == 0 && FirstPoint != null)
		{
			FirstPoint.AddSegmentsToList(segments, CurrentOperationMarker);
			FirstPoint.OperationMarker = CurrentOperationMarker;

			// The walk follows Next by hand rather than using foreach, so segments appended inside
			// the loop are visited too. This makes the walk breadth-first over all connected
			// points.
			for (var listNode = segments.First; listNode != null; listNode = listNode.Next)
			{
				PathSegment seg = listNode.Value;

				PathPoint pointAdded = seg.PointStart;
				if(pointAdded.OperationMarker != CurrentOperationMarker)
				{
					pointAdded.AddSegmentsToList(segments, CurrentOperationMarker);
					pointAdded.OperationMarker = CurrentOperationMarker;
				}

				pointAdded = seg.PointEnd;
				if (pointAdded.OperationMarker != CurrentOperationMarker)
				{
					pointAdded.AddSegmentsToList(segments, CurrentOperationMarker);
					pointAdded.OperationMarker = CurrentOperationMarker;
				}
			}
		}
	}

	public SegProj FindClosestSegmentProjection(Vector3 point, AgentType agentType = AgentType.Any, bool atStart = false)
	{
		return FindClosestSegmentProjection(point, segments, agentType, atStart);
	}

	/// <summary>
	/// Segments that the permissions reject are skipped. The result is null when no segment passes
	/// or the list is empty.
	/// </summary>
	public static SegProj FindClosestSegmentProjection(Vector3 point,
		IEnumerable<PathSegment> segments, AgentType agentType = AgentType.Any, bool atStart = false)
	{
		SegProj closestSeg = null;

		// closest point
		foreach (PathSegment pseg in segments)
		{
			// paths must allow choosing this path
			if ((atStart && !pseg.PrmsCanChooseAtStart(agentType)) || !pseg.PrmsCanChoose(agentType))
			{
				continue;
			}

			SegProj seg = pseg.FindPointProjection(point);
			if (closestSeg == null || closestSeg > seg)
			{
				closestSeg = seg;
			}
		}

		return closestSeg;
	}

	public static SegProj FindClosestSegmentProjection(Vector3 point, PathSegment initialSeg, float lateralDim, SegProj.SearchDir searchDir)
	{
		// Caps the search at three dequeued segments, counting the initial one.
		int maxIter = 3;

		SegProj closestSeg = null;

		bool firstIterationWithSiblings = false;
		// The Siblings bit is stripped so the switch sees only the direction. Siblings sharing
		// PointStart are checked just once, on the first improvement.
		if ((searchDir & SegProj.SearchDir.Siblings) != 0)
		{
			firstIterationWithSiblings = true;
			searchDir &= ~SegProj.SearchDir.Siblings;
		}

		int backwards;
		bool dirBackwards;
		// backwards is how many neighbour sets each dequeued segment expands. BackFirst takes
		// SegmentsIn of the start point and then SegmentsOut of the end point, while ForwardOnly
		// takes only the end's SegmentsOut. The default of 0 examines just initialSeg.
		switch (searchDir)
		{
			default:
				backwards = 0;
				dirBackwards = false;
				break;
			case SegProj.SearchDir.BackOnly:
				backwards = 1;
				dirBackwards = true;
				break;
			case SegProj.SearchDir.ForwardOnly:
				backwards = 1;
				dirBackwards = false;
				break;
			case SegProj.SearchDir.BackFirst:
				backwards = 2;
				dirBackwards = true;
				break;
			case SegProj.SearchDir.ForwardFirst:
				backwards = 2;
				dirBackwards = false;
				break;
		}


		// starting segment
		LinkedList<PathSegment> outQueue = new LinkedList<PathSegment>();
		outQueue.AddFirst(initialSeg);

		while (outQueue.Count > 0 && maxIter > 0)
		{
			PathSegment sq = outQueue.First.Value;
			SegProj seg = sq.FindPointProjection(point);

			if (closestSeg == null || closestSeg > seg)
			{
				closestSeg = seg;

				if (firstIterationWithSiblings)
				{
					foreach(PathSegment seg2 in sq.PointStart.SegmentsOut)
					{
						if (seg2 == sq)
						{
							continue;
						}

						seg = seg2.FindPointProjection(point);
						if (closestSeg > seg)
						{
							closestSeg = seg;
						}
					}

					firstIterationWithSiblings = false;
				}

				// Stops early once the projection falls inside the segment and within lateralDim
				// sideways.
				if (closestSeg.IsInside && closestSeg.HDist <= lateralDim)
				{
					break;
				}
			}

			// go into the segments that goes into the point (backwards)/end that goes out of the point
			// point class has start and end info
			for (int i = 0; i < backwards; i++)
			{
				PathSegment[] segs = ((i == 0 && dirBackwards) || (i == 1 && !dirBackwards)) ?
					sq.PointStart.SegmentsIn : sq.PointEnd.SegmentsOut;

				foreach (var item in segs)
				{
					seg = item.FindPointProjection(point);

					if (closestSeg > seg)
					{
						closestSeg = seg;
					}

					// Every neighbour is queued whether or not it improved the result; maxIter
					// alone bounds how many are expanded.
					outQueue.AddLast(item);
				}

				if (closestSeg.IsInside && closestSeg.HDist <= lateralDim)
				{
					return closestSeg; // breaks both loops
				}
			}

			outQueue.RemoveFirst();
			maxIter--;
		}

		return closestSeg;
	}

	public float CalculateTotalLength()
	{
		float length = 0;
		foreach (PathSegment s in segments)
		{
			length += s.TotalLength;
		}
		return length;
	}

	public PathPoint AddPoint(Vector3 pos, Vector3 fwd, PathPoint linkToPrevPoint = null, bool curvedSegment = false)
	{
		// A curved segment is requested with endsLength -1 and a straight one with 0.
		return AddPoint(pos, fwd, linkToPrevPoint, curvedSegment ? -1f : 0f);
	}

	public PathPoint AddPoint(Vector3 pos, Vector3 fwd, PathPoint linkToPrevPoint, float endsLength)
	{
		PathPoint point = PathPoint.Create(this, pos, Quaternion.LookRotation(fwd), Manager);
		point.gameObject.SetActive(true);
		NumPoints++;
		NextPointId++;

		if (linkToPrevPoint != null)
		{
			PathSegment segment = linkToPrevPoint.LinkToPoint(point, endsLength, Manager);
			segment.gameObject.SetActive(true);
			NextSegmentId++;

			// The segment is added to the list only in game; otherwise Awake builds the list from
			// the links.
			if (Manager.InGame)
			{
				segments.AddLast(segment);
			}
		}
		else if (FirstPoint == null)
		{
			// The first unlinked point becomes FirstPoint, the root of the Awake walk.
			FirstPoint = point;
		}
		else
		{
			Debug.LogWarningFormat("Path {0:0000} created point {1:000} without providing a link", PathId, point.PointId);
		}

		return point;
	}

	public PathSegment AddSegment(PathSegment appendAfterSegment,
		float dist, bool planar, bool copyPrms = true)
	{
		if(appendAfterSegment == null)
		{
			// Null means append after the last segment, which throws if the list is empty.
			appendAfterSegment = segments.Last.Value;
		}

		PathPoint prevPoint = appendAfterSegment.PointEnd;
		Vector3 fwd = planar ? Useful.GetPlanarVector(prevPoint.Forward) : prevPoint.Forward;

		// The new point is offset along the unflattened Forward, while planar flattens only the
		// rotation.
		PathPoint point = PathPoint.Create(this, prevPoint.Position + prevPoint.Forward * dist, Quaternion.LookRotation(fwd), Manager);
		point.gameObject.SetActive(true);

		PathSegment segment = prevPoint.LinkToPoint(point, false, Manager);
		segment.gameObject.SetActive(true);

		if (copyPrms)
		{
			segment.PrmsCopyFromOther(appendAfterSegment);
		}

		segments.AddLast(segment);
		NumPoints++;
		NextPointId++;
		NextSegmentId++;

		return segment;
	}

	public bool TryExtendPath(PathSegment segmentToExtendFrom)
	{
		float dist = segmentToExtendFrom.PrmsExtendableDist();
		if (dist <= 0f)
		{
			return false;
		}

		// Code called from AddSegment can read this flag to tell an extension apart from a normal
		// addition.
		ExtendingPath = true;

		AddSegment(segmentToExtendFrom, dist, true, true);

		ExtendingPath = false;
		return true;
	}

	public void ModifyAllSegmentsParam(PathSegment.Param prm, bool allowAppendPrm)
	{
		foreach(PathSegment ps in segments)
		{
			ps.AppendModifyParams(prm, allowAppendPrm);
		}
	}
}
