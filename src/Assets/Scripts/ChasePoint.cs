/*
 * Moves a chase point along a path ahead of an agent; the agent steers toward this point and takes
 * its wanted speed from it. Each Update projects the agent's pivot onto a linked span of segments
 * and drops segments the agent has passed. It then derives a wanted speed from the turn radius
 * table and segment speed limits. Finally it pushes the chase point forward by a look-ahead
 * distance, handling route points (stops, cross roads, path changes, triggers) in list order as it
 * crosses them. Other queries walk the same span or the path ahead for positions, nodes and
 * sphere-cast collisions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ChasePoint {
	[Serializable]
	public sealed class RoutePoint {
		public LocationKind Kind;
		public int PathId;
		public string[] ValueStrings = null;

		/// <summary>
		/// Caches every enum name below Num, indexed by its integer value, so IdentifyLocationKind
		/// can match text without calling ToString each time.
		/// </summary>
		static RoutePoint() {
			NamesLocationKinds = new string[(int) LocationKind.Num];
			for(int i=NamesLocationKinds.Length -1; i>= 0; --i)
				NamesLocationKinds[i] = ((LocationKind) i).ToString();
		}

		/// <summary>
		/// Scans from the highest kind down and returns the first whose name contains the given
		/// text, so a partial name matches; with no match the result is Any.
		/// </summary>
		public static LocationKind IdentifyLocationKind(string str) {
			for(int i=NamesLocationKinds.Length-1; i>=0; --i) {
				if(NamesLocationKinds[i].Contains(str))
					return (LocationKind) i;
			}
			return LocationKind.Any;
		}

		/// <summary>
		/// Keeps only the entries from firstIdx on; if none remain, ValueStrings is left unchanged.
		/// The getters below read index 0 as segment id, 1 as relative location, 2 as parameter and
		/// 3 as callback name.
		/// </summary>
		public void SetValueStrings(string[] valueStrings, int firstIdx) {
			int numValues = valueStrings.Length - firstIdx;
			if(numValues > 0) {
				ValueStrings = new string[numValues];
				Array.Copy(valueStrings,  firstIdx,  ValueStrings,  0,  numValues);
			}
		}

		public int GetSegmentId() {
			return ValueStrings.Length > 0 ? Useful.TryParseInt(ValueStrings[0]) : -1;
		}

		public float GetRelLocation() {
			return ValueStrings.Length > 1 ? Useful.TryParseFloat(ValueStrings[1]) : -1.0f;
		}

		public int GetParameterInt() {
			// A missing parameter or a "-" yields int.MaxValue, which callers treat as "no value
			// given".
			return ValueStrings.Length > 2 && ValueStrings[2] != "-" ? Useful.TryParseInt(ValueStrings[2]) : int.MaxValue;
		}
		
		public float GetParameterFloat() {
			// Same convention as GetParameterInt; a missing stop time of float.MaxValue makes the
			// stop wait with no end.
			return ValueStrings.Length > 2 && ValueStrings[2] != "-" ? Useful.TryParseFloat(ValueStrings[2]) : float.MaxValue;
		}

		public string GetCallbackFunctionName() {
			return ValueStrings.Length > 3 ? ValueStrings[3] : null;
		}

		public static string[] NamesLocationKinds = null;
	}

	public enum LocationKind {
		StartPoint,
		StopPoint,
		SpeedPoint,
		PathChangePoint,
		TriggerPoint,
		CrossRoad,
		Num,

		Any = 100
	}

	/// <summary>
	/// Distance from the agent pivot to the chase point, measured along the agent-to-chase
	/// direction (see ComputeCurrentDistance).
	/// </summary>
	public float					CurrentDistance = 0.0f;
	public float					CurrentWantedSpeed = 0.0f;
	public float					FutureWantedSpeed = 0.0f;
	public float					CurrentSpeedLimitOnSegment = 0.0f;

	GameObject						agent;
	GameObject						receiver = null;
	Transform						pathPivotAgent;
	/// <summary>
	/// Lookup table of (x = turn radius, y = speed, z = look-ahead distance). The interpolation in
	/// GetSpeedForSegment and GetDistanceFromSpeed only works if x and y rise along the array.
	/// </summary>
	Vector3[]						turnRadSpeedDist;
	float							minDistThreshold;
	Path							path = null;
	List<RoutePoint>				route = null;
	/// <summary>
	/// Ordered from the chase point's segment (First) back to the agent's segment (Last). Segment
	/// and SegmentAgent read these ends, so the span must hold at least one node whenever a path is
	/// set.
	/// </summary>
	LinkedList<PathSegment>			segmentsSpan;
	/// <summary>
	/// Relative location of the chase point on Segment, from 0 at its start to 1 at its end.
	/// </summary>
	float							relLocSegment = 0;
	SegProj							projSegmentAgent;
	float							timeWait = 0;
	/// <summary>
	/// Non-zero while the chase point waits at a segment end for the agent to stop and reverse
	/// direction; CheckPermissionToMove handles it.
	/// </summary>
	int								forwardReverse = 0;
	string							crossRoadFlavour = null;


	/// <summary>
	/// The route passed in is the caller's list. ResetRouteAndPath removes its start point, and
	/// Update removes each reached point.
	/// </summary>
	public ChasePoint(Path.AgentType agentType,  GameObject agent,  Transform pathPivotAgent,  Vector3[] turnRadSpeedDist,  float minDistThreshold,  List<RoutePoint> route)
	{
		AgentType = agentType;
		this.agent = agent;
		this.turnRadSpeedDist = turnRadSpeedDist;
		this.minDistThreshold = minDistThreshold;
		segmentsSpan = new LinkedList<PathSegment>();
		ResetPathPivot(pathPivotAgent);
		ResetRouteAndPath(route);
		VelAlignmentFactor = 1.0f;
	}


	/// <summary>
	/// 100000 is the "no limit" value that ResetSegmentsSpan writes; any real limit recorded by
	/// GetSpeedForSegment differs from it.
	/// </summary>
	public bool HasSpeedLimitOnSegment {  get { return CurrentSpeedLimitOnSegment != 100000.0f; } }


	public float VelAlignmentFactor {  get; set; }


	public Path.AgentType AgentType {  get; private set; }


	public int PathById
	{
		get { return path != null ? path.PathId : -1; }
		set
		{
			// Both path setters force a rebuild of the span so that it re-projects the agent onto
			// the new path.
			path = Useful.UsePathsManager.GetPathById(value);
			ResetSegmentsSpan(true);
		}
	}


	public Path Path
	{
		get { return path; }
		set
		{
			path = value;
			ResetSegmentsSpan(true);
		}
	}


	public List<RoutePoint> Route
	{
		get { return route; }
		set { route = value; }
	}


	public GameObject Receiver
	{
		// Callback messages go to the agent unless a separate receiver was assigned.
		get { return receiver != null ? receiver : agent; }
		set { receiver = value; }
	}


	public float WaitingTime { get { return timeWait; } set { timeWait = value; } }


	public bool ReachingFullStop {  get;  private set; }


	public LinkedList<PathSegment> SegmentsSpan {  get { return segmentsSpan; } }


	public PathSegment Segment {  get { return segmentsSpan.First.Value; } }


	public float RelLocSegment { get { return relLocSegment; } }


	PathSegment SegmentAgent {  get { return segmentsSpan.Last.Value; } }


	public SegProj ProjSegmentAgent {  get { return projSegmentAgent; } }


	public void ResetPathPivot(Transform pathPivotAgent) {  this.pathPivotAgent = pathPivotAgent;  }


	/// <summary>
	/// The start point gives the first path and, from its first value string, the cross road
	/// flavour that ChooseNextSegment prefers. Without a start point, the path and span are left
	/// unchanged.
	/// </summary>
	public void ResetRouteAndPath(List<RoutePoint> route)
	{
		this.route = route;
		RoutePoint rpStart = GetStartPoint();
		if(rpStart != null) {
			if(rpStart.ValueStrings != null)
				crossRoadFlavour = rpStart.ValueStrings[0];
			path = Useful.UsePathsManager.GetPathById(rpStart.PathId);
			ResetSegmentsSpan(true);
		}
	}


	/// <summary>
	/// When not forced, the span is rebuilt only if it is empty. A rebuild leaves a single segment
	/// holding both the chase point and the agent, placed at the agent's projection.
	/// </summary>
	public void ResetSegmentsSpan(bool forced) {
		if(segmentsSpan.Count > 0 && !forced)
			return;

		segmentsSpan.Clear();
		if(path != null) {
			SegProj proj = path.FindClosestSegmentProjection(pathPivotAgent.position,  AgentType);
			segmentsSpan.AddFirst(proj.Segment);
			relLocSegment = proj.RelativeLoc;
			projSegmentAgent = proj;
			ReachingFullStop = false;
		}
		else
			projSegmentAgent = null;
		CurrentSpeedLimitOnSegment = 100000.0f;
	}


	/// <summary>
	/// Returns the chase point's position. With no path it returns the agent pivot, so the agent
	/// holds still.
	/// </summary>
	public Vector3 Update(float dt,  float speed,  float deceleration,  float centrifugalFactor)
	{
		if(path == null)
			return pathPivotAgent.position;

		// Rebuilds the span only if it is empty, so the projection below always has a segment to
		// search.
		ResetSegmentsSpan(false);

		// Find new Segment and Project to Segment
		projSegmentAgent = Path.FindClosestSegmentProjection(pathPivotAgent.position,  segmentsSpan,  AgentType);
		// Remove segments
		while(SegmentAgent != projSegmentAgent.Segment)
			segmentsSpan.RemoveLast();
		// Ignore back track
		if(Segment == SegmentAgent  &&  relLocSegment < projSegmentAgent.RelativeLoc)
			relLocSegment = projSegmentAgent.RelativeLoc;

		Vector3 chasePos = Segment.GetPosition(relLocSegment);
		ComputeCurrentDistance(chasePos);
		// Speed is judged at the agent's own position; FutureWantedSpeed below judges it at the
		// chase point, and the lower of the two is used.
		CurrentWantedSpeed = GetSpeedForSegment(SegmentAgent,  projSegmentAgent.RelativeLoc, true, centrifugalFactor);

		if(CheckPermissionToMove(dt, speed))
		{
			FutureWantedSpeed = GetSpeedForSegment(Segment,  relLocSegment, false, centrifugalFactor);
			float wantedSpeed = Mathf.Min(CurrentWantedSpeed,  FutureWantedSpeed);
			float currSpeed = speed * VelAlignmentFactor;
			// The look-ahead distance is the lower of the table distance for the speed and the
			// braking distance. With a negative deceleration this is v²/(2|a|); for example, 10
			// m/s at -5 gives 100/10 = 10.
			float distFromSpeed = Mathf.Min(GetDistanceFromSpeed(currSpeed < wantedSpeed ? currSpeed : wantedSpeed),  (0 - wantedSpeed * wantedSpeed) / (deceleration * 2.0f));
			if(CurrentDistance < distFromSpeed)
			{
				// Move chase point
				float relLoc = distFromSpeed - CurrentDistance;
				// MovePosition consumes relLoc by reference. The loop keeps crossing segment ends
				// until that distance is used up or something halts the chase point.
				while(relLoc != 0)
				{
					// Advance towards end of the segment
					chasePos = Segment.MovePosition(ref relLocSegment,  ref relLoc,  true);

					RoutePoint routePoint = null;
					// Check if we crossed the path point of some location
					PathSegment nextSegment = null;
					routePoint = GetReachedRoutePoint();
					if(routePoint != null) {
						// A cross road location
						if(routePoint.Kind == LocationKind.CrossRoad) {
							// A missing parameter becomes int.MaxValue. If no outgoing segment has
							// that id, null is passed on and AdvanceToNextSegment falls back to
							// its default choice. Setting relLocSegment to 1 forces the
							// segment-end handling below.
							nextSegment = ChooseNextSegment(Segment.PointEnd,  routePoint.GetParameterInt());
							relLocSegment = 1;
						}
						// A stop point
						else if(routePoint.Kind == LocationKind.StopPoint) {
							relLocSegment = routePoint.GetRelLocation();
							timeWait = routePoint.GetParameterFloat();
							// With no stop time, the wait is float.MaxValue and never runs out in
							// practice, so the stop is flagged as a full stop.
							ReachingFullStop = timeWait == float.MaxValue;
							chasePos = Segment.GetPosition(relLocSegment);
							FutureWantedSpeed = 0;
							string callbackFunction = routePoint.GetCallbackFunctionName();
							if(callbackFunction != null)
								Receiver.SendMessage(callbackFunction,  SendMessageOptions.DontRequireReceiver);
							break;
						}
						// Try to change the path
						else if(routePoint.Kind == LocationKind.PathChangePoint) {
							TryChangePath(routePoint.GetParameterInt());
							// A successful path change rebuilds the span, so movement stops for
							// this frame.
							break;
						}
						// Send a message towards triggers controller
						else if(routePoint.Kind == LocationKind.TriggerPoint) {
							// Trigger points do not stop the chase point; the loop continues past
							// them.
							Receiver.SendMessage(routePoint.GetCallbackFunctionName(),  routePoint.GetParameterFloat(),  SendMessageOptions.DontRequireReceiver);
						}
					}

					if(relLocSegment == 1) {
						// A non-zero value halts the chase point at the segment end until
						// CheckPermissionToMove sees the agent arrive.
						forwardReverse = Segment.PrmsForwardReverse();
						if(forwardReverse == 0)
						{
							if(!AdvanceToNextSegment(nextSegment))
								break;
						}
						else
						{
							// Reaching end
							FutureWantedSpeed = 0;
							break;
						}
					}
					else
						break;
				}
				// Recomputed because the chase point moved during the loop.
				ComputeCurrentDistance(chasePos);
			}
		}
		return chasePos;
	}


	/// <summary>
	/// Returns false while a stop timer runs or a reversal is pending, which freezes the chase
	/// point. When a stop timer runs out at a segment start, the segment's own path-change
	/// parameter is tried.
	/// </summary>
	bool CheckPermissionToMove(float dt,  float speed) {
		// Wait till time is over
		if(timeWait > 0) {
			timeWait -= dt;
			if(timeWait <= 0) {
				if(relLocSegment == 0)
					TryChangePath();
				return true;
			}
			else
				return false;
		}
		// Wait till the agent stops/enters segment
		else if(forwardReverse != 0) {
			// Advances only once the agent is nearly stopped (below 0.5) on the chase point's
			// segment and within minDistThreshold of its end.
			if(speed < 0.5f  &&  Segment == SegmentAgent  &&  Segment.ConvertRelLocationToDist(1 - projSegmentAgent.RelativeLoc) < minDistThreshold) {
				AdvanceToNextSegment();
				// The new segment was added at First, so removing Last drops the old one and
				// leaves the agent's projection on the new segment only.
				segmentsSpan.RemoveLast();
				agent.SendMessage("OnForwardReverse",  forwardReverse,  SendMessageOptions.DontRequireReceiver);
				forwardReverse = 0;
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Takes the first StartPoint out of the route, so it is never treated as a reached point
	/// later.
	/// </summary>
	RoutePoint GetStartPoint() {
		RoutePoint startPoint = null;
		for(int i=0; i < route.Count; ++i) {
			if(route[i].Kind == LocationKind.StartPoint) {
				startPoint = route[i];
				route.RemoveAt(i);
				break;
			}
		}
		return startPoint;
	}

	/// <summary>
	/// Only the head of the route is tested, so route points must be listed in travel order; a
	/// point on another path or segment blocks all later ones until it is reached.
	/// </summary>
	RoutePoint GetReachedRoutePoint() {
		if(route.Count == 0)
			return null;
		RoutePoint chasePttemp = route[0];
		if(PathById == chasePttemp.PathId  &&  Segment.SegmentId == chasePttemp.GetSegmentId()  &&  relLocSegment >= chasePttemp.GetRelLocation())
		{
			route.RemoveAt(0);
			return chasePttemp;
		}
		else
			return null;
	}
	
	/// <summary>
	/// A negative id means "use the current segment's own path-change parameter". On success the
	/// span is rebuilt on the new path; an unknown path leaves everything unchanged.
	/// </summary>
	bool TryChangePath(int changePathId = -1) {
		if(changePathId < 0)
			changePathId = Segment.PrmsChangePathId();
		if(changePathId >= 0) {
			Path nextPath = Useful.UsePathsManager.GetPathById(changePathId);
			if(nextPath != null) {
				path = nextPath;
				ResetSegmentsSpan(true);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Without an id, the first choosable segment that has the cross road flavour wins; failing
	/// that, the first choosable one is used; if none can be chosen, the result is null. With an
	/// id, only an exact match is returned.
	/// </summary>
	PathSegment ChooseNextSegment(PathPoint point,  int segmentId = -1) {
		PathSegment[] outSegments = point.SegmentsOut;
		// Prefer the cross road flavour, else the first choosable one
		if(segmentId < 0) {
			PathSegment chosenSegment = null;
			for(int i=0; i < outSegments.Length; ++i) {
				if(outSegments[i].PrmsCanChoose(AgentType)) {
					if(outSegments[i].PrmsHasCrossRoadFlavour(crossRoadFlavour))
						return outSegments[i];
					else if(chosenSegment == null)
						chosenSegment = outSegments[i];
				}
			}
			return chosenSegment;
		}
		// Find specific one
		for(int i=0; i < outSegments.Length; ++i) {
			if(outSegments[i].SegmentId == segmentId)
				return outSegments[i];
		}
		return null;
	}

	/// <summary>
	/// Returns true only when a new segment was added. Refusing the agent's own segment stops the
	/// chase point from turning back onto the stretch the agent is still on.
	/// </summary>
	bool AdvanceToNextSegment(PathSegment nextSegment = null) {
		if(nextSegment == null)
			nextSegment = ChooseNextSegment(Segment.PointEnd);
		if(nextSegment != null)
		{
			// Not going back
			if(nextSegment != SegmentAgent) {
				segmentsSpan.AddFirst(nextSegment);
				relLocSegment = 0;
				// Entering a segment may carry a path-change parameter, which can switch paths
				// right away.
				TryChangePath();
			}
			else
				return false;
		}
		else
		{
			// Try to extend the path
			if(path.TryExtendPath(Segment))
				agent.SendMessage("OnExtendPath",  SendMessageOptions.DontRequireReceiver);
			else if(TryChangePath()) {}
			else {
				if(Segment.PrmsIsOfKind(PathSegment.ParamKind.RemovePath))
					agent.SendMessage("OnRemovePath",  SendMessageOptions.DontRequireReceiver);
				else if(Segment.PrmsIsOfKind(PathSegment.ParamKind.ResumePath))
					agent.SendMessage("OnResumePath",  SendMessageOptions.DontRequireReceiver);
				else if(Segment.PrmsIsOfKind(PathSegment.ParamKind.ReachedCheckpoint))
					agent.SendMessage("OnReachedCheckpoint",  SendMessageOptions.DontRequireReceiver);
				else {
					FutureWantedSpeed = 0;
					ReachingFullStop = true;
				}
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Example of interpolation: with a table of (5,2,·) and (20,10,·), a scaled radius of 12.5
	/// gives mult = 7.5/15 = 0.5 and a speed of 6. Radii at or above the last entry use its speed;
	/// radii below the first entry use the first speed.
	/// </summary>
	float GetSpeedForSegment(PathSegment segment,  float relLocSegment,  bool isCurrent,  float centrifugalFactor)
	{
		float wantedSpeed = float.MinValue;
		// Speed limit according to width of turn movement
		float turnRadius = segment.GetTurnRadius(relLocSegment) * centrifugalFactor;
		int tmp = turnRadSpeedDist.Length - 1;
		if(turnRadius >= turnRadSpeedDist[tmp].x)
			wantedSpeed = turnRadSpeedDist[tmp].y;
		else
		{
			while(tmp > 0)
			{
				if(turnRadius >= turnRadSpeedDist[tmp - 1].x)
				{
					Vector3 penult = turnRadSpeedDist[tmp - 1];
					Vector3 last = turnRadSpeedDist[tmp];

					float mult = (turnRadius - penult.x) / (last.x - penult.x);
					wantedSpeed = penult.y + mult * (last.y - penult.y);
					break;
				}
				--tmp;
			}
			if(wantedSpeed == float.MinValue)
				wantedSpeed = turnRadSpeedDist[0].y;
		}
		
		float speedLimit = segment.PrmsSpeedLimitMS(relLocSegment);
		if(isCurrent)
			CurrentSpeedLimitOnSegment = speedLimit;
		return Mathf.Min(wantedSpeed,  speedLimit);
	}
	
	/// <summary>
	/// Same interpolation as GetSpeedForSegment, keyed on speed (y) and yielding distance (z). With
	/// (·,2,3) and (·,10,12), a speed of 6 gives 3 + 0.5·9 = 7.5.
	/// </summary>
	float GetDistanceFromSpeed(float speed)
	{
		int tmp = turnRadSpeedDist.Length - 1;
		if(speed >= turnRadSpeedDist[tmp].y)
			return turnRadSpeedDist[tmp].z;
		
		while(tmp > 0)
		{
			if(speed >= turnRadSpeedDist[tmp - 1].y)
			{
				Vector3 penult = turnRadSpeedDist[tmp - 1];
				Vector3 last = turnRadSpeedDist[tmp];

				float mult = (speed - penult.y) / (last.y - penult.y);
				return penult.z + mult * (last.z - penult.z);
			}
			--tmp;
		}
		return turnRadSpeedDist[0].z;
	}

	void ComputeCurrentDistance(Vector3 chasePos)
	{
		// Projects onto the direction from the agent's projection toward the chase point, so
		// sideways offset of the pivot is not counted. When the two positions coincide, the
		// direction is zero and the distance is 0.
		Vector3 dir = (chasePos - projSegmentAgent.Location).normalized;
		CurrentDistance = Mathf.Abs(Vector3.Dot(chasePos - pathPivotAgent.position,  dir));
	}


	/// <summary>
	/// Walks from the agent's projection toward the chase point, consuming distAhead, and never
	/// returns a position past the chase point.
	/// </summary>
	public SegProj GetPositionAhead(float distAhead)
	{
		LinkedListNode<PathSegment> currSegmentNode = segmentsSpan.Last;
		float distOnCurrSegment = projSegmentAgent.RelativeLoc;
		Vector3 posOnCurrSegment = Vector3.zero;
		do {
			posOnCurrSegment = currSegmentNode.Value.MovePosition(ref distOnCurrSegment,  ref distAhead,  false);
			if(currSegmentNode.Value == Segment  &&  distOnCurrSegment > relLocSegment) {
				distOnCurrSegment = relLocSegment;	// stop at the route's end
				posOnCurrSegment = Segment.GetPosition(distOnCurrSegment);
				break;
			}
			else if(distAhead == 0  ||  currSegmentNode.Previous == null)
				break;

			currSegmentNode = currSegmentNode.Previous;
			distOnCurrSegment = 0;
		} while(true);

		return new SegProj(currSegmentNode.Value,  posOnCurrSegment,  posOnCurrSegment,  distOnCurrSegment,  true);
	}


	/// <summary>
	/// Steps through candidate nodes (each segment's midpoint, then its end) from the agent toward
	/// the chase point. It returns the first node farther ahead than distAheadMin and writes that
	/// node's distance back. For example, 2 units into a 10-unit segment, the midpoint lies 3 ahead
	/// and the end 8 ahead. If no node qualifies, distAheadMin becomes float.MaxValue.
	/// </summary>
	public Vector3 GetNodesPositionAhead(ref float distAheadMin)
	{
		Vector3 nodepos = Vector3.zero;

		LinkedListNode<PathSegment> currSegmentNode = segmentsSpan.Last;
		float distOnSegment = projSegmentAgent.RelativeLoc;
		float distFromCurrSegmentStart = projSegmentAgent.Segment.ConvertRelLocationToDist(distOnSegment);
		float distAhead = 0;

		while(currSegmentNode != null) {
			PathSegment currSegment = currSegmentNode.Value;
			if(distOnSegment < 0.5f) {
				// It can't be a node
				distOnSegment = 0.5f;
				float dist = currSegment.TotalLength * distOnSegment;
				distAhead += dist - distFromCurrSegmentStart;
				nodepos = currSegment.Position;
				distFromCurrSegmentStart = dist;
			}
			else {
				float slength = currSegment.TotalLength;
				distAhead += slength - distFromCurrSegmentStart;
				nodepos = currSegment.PointEnd.Position;
				distOnSegment = 0;
				distFromCurrSegmentStart = 0;
				currSegmentNode = currSegmentNode.Previous;
			}
			if(distAhead > distAheadMin) {
				distAheadMin = distAhead;
				return nodepos;
			}
		}

		distAheadMin = float.MaxValue;
		return nodepos;
	}

	public Vector3 GetNormalDirOnAgentSegment(bool planar) {
		Vector3 dir = SegmentAgent.GetNormalDirection(projSegmentAgent.RelativeLoc);
		return planar ? Useful.GetPlanarVector(dir) : dir;
	}

	public bool VerifyOnFinalApproach() {
		// True if either the chase point or, when they are on different segments, the agent sits
		// on a final approach landing.
		if(Segment.PrmsFinalApproachLanding(relLocSegment))
			return true;
		else if(segmentsSpan.Count > 1  &&  SegmentAgent.PrmsFinalApproachLanding(projSegmentAgent.RelativeLoc))
			return true;
		else
			return false;
	}

	public bool VerifyAgentOnFinalApproachSegment() {
		if(segmentsSpan.Count > 0  &&  SegmentAgent.PrmsIsOfKind(PathSegment.ParamKind.FinalApproach))
			return true;
		else
			return false;
	}

	/// <summary>
	/// Sweeps a sphere, raised by upOffset, from the agent's transform along each span leg up to
	/// the chase point. DistFromAgent adds up the clear legs; on a hit, the reported position is
	/// the hit's projection on the segment, backed off by 1.5 radii.
	/// </summary>
	public ChasePointCollision VerifyCollisions(float colliderRadius,  float upOffset) {
		ChasePointCollision coll = new ChasePointCollision();

		Vector3 agentPos = new Vector3(0, upOffset, 0);
		Vector3 startPos = agent.transform.position;
		for(LinkedListNode<PathSegment> seg = segmentsSpan.Last; seg != null; seg = seg.Previous)
		{
			PathSegment segment = seg.Value;
			Vector3 endPos = segment == Segment ? Segment.GetPosition(relLocSegment) : segment.PointEnd.Position;
			Vector3 delta = endPos - startPos;
			float dist = delta.magnitude;
			// Legs of 0.01 or shorter are skipped to avoid dividing by a near-zero length.
			if(dist > 0.01f) {
				delta /= dist;
				RaycastHit hit;
				if(Physics.SphereCast(startPos + agentPos,  colliderRadius,  delta,  out hit,  dist,  Useful.MaskEnviro,  QueryTriggerInteraction.Ignore))
				{
					SegProj hitPointProj = segment.FindPointProjection(hit.point);
					dist = colliderRadius * 1.5f;
					coll.PosOnSegment = hitPointProj.Location - delta * dist;
					coll.DirSegment = delta;
					coll.DistFromAgent += Mathf.Max(0,  hit.distance - dist);
					break;
				}
			}
			startPos = endPos;
			coll.DistFromAgent += dist;
		}
		return coll;
	}

	/// <summary>
	/// Checks a window of path from fromDistAhead to toDistAhead past the agent, taking the first
	/// outgoing segment at every end. A negative start begins at the agent, but DistFromAgent keeps
	/// that negative value. For example, 5 to 20 checks 15 units plus one collider diameter.
	/// </summary>
	public ChasePointCollision VerifyCollisions(float colliderRadius,  float upOffset,  float fromDistAhead,  float toDistAhead) {
		ChasePointCollision coll = new ChasePointCollision();
		coll.DistFromAgent = fromDistAhead;
		if(fromDistAhead < 0.0f)
			fromDistAhead = 0.0f;
		else
			toDistAhead -= fromDistAhead;
		if(toDistAhead <= 0.0f)
			return coll;

		// Go from agent position to from dist ahead to get the start position
		float rel = ProjSegmentAgent.RelativeLoc;
		PathSegment seg = SegmentAgent;
		Vector3 startPos;
		do
		{
			if(rel == 1)
			{
				if(seg.PointEnd.SegmentsOut.Length > 0) {
					seg = seg.PointEnd.SegmentsOut[0];
					rel = 0;
				}
				else
					return coll;
			}
			startPos = seg.MovePosition(ref rel,  ref fromDistAhead,  false);
		} while(fromDistAhead > 0.0f);

		Vector3 agentPos = new Vector3(0, upOffset, 0);

		toDistAhead += colliderRadius + colliderRadius;
		while(toDistAhead > 0.0f)
		{
			float oldDistAhead = toDistAhead;
			Vector3 endPos = seg.MovePosition(ref rel,  ref toDistAhead,  false);
			oldDistAhead -= toDistAhead;
			// Segments flagged NoCollisionCheck are not cast against, but their length still
			// counts toward DistFromAgent.
			if(oldDistAhead > 0.01f  &&  !seg.PrmsIsOfKind(PathSegment.ParamKind.NoCollisionCheck)) {
				Vector3 delta = (endPos - startPos) / oldDistAhead;
				RaycastHit hit;
				if(Physics.SphereCast(startPos + agentPos,  colliderRadius,  delta,  out hit,  oldDistAhead,  Useful.MaskEnviro,  QueryTriggerInteraction.Ignore))
				{
					SegProj hitPointProj = seg.FindPointProjection(hit.point);
					oldDistAhead = colliderRadius * 1.5f;
					coll.PosOnSegment = hitPointProj.Location - delta * oldDistAhead;
					coll.DirSegment = delta;
					coll.DistFromAgent += Mathf.Max(0,  hit.distance - oldDistAhead);
					break;
				}
			}
			if(rel == 1)
			{
				if(seg.PointEnd.SegmentsOut.Length > 0) {
					seg = seg.PointEnd.SegmentsOut[0];
					rel = 0;
				}
				else
					break;
			}
			startPos = endPos;
			coll.DistFromAgent += oldDistAhead;
		}

		return coll;
	}
}


public struct ChasePointCollision {
	public Vector3	PosOnSegment;
	public Vector3	DirSegment;
	public float	DistFromAgent;

	/// <summary>
	/// A default struct has a zero DirSegment, so only a recorded hit makes this true.
	/// </summary>
	public bool HasCollided {  get { return DirSegment != Vector3.zero; } }
}
