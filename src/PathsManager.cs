/*
 * Keeps one scene-wide list of Path objects and builds new paths from point geometry returned by
 * GenPathGeom. Awake makes the first instance the shared manager in Useful.UsePathsManager and
 * destroys any later copy; it also hides the three prefabs, and OnDestroy shows them again. The
 * turn, go-to and spiral generators all call GeneratePath, which picks a GenPathGeom builder from
 * sentinel argument values and links the returned points into PathPoints through Path.AddPoint.
 * The two orbit generators build a loop whose last point links back to an earlier point, and they
 * give each segment a speed-limit parameter. Paths are registered through CreateAndAddPath or
 * RegisterUnregisterPrefabPath.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathsManager: MonoBehaviour { 
	//! */ Constants.

	public const int MissionPathsBaseId = 4000;
	public const int CargoPathsBaseId = 6000;
	public const int TransitPathsBaseId = 8000;

	//! */ Properties.

	//! Maximum slope when slowly climbing.
	public static float SafeMaxSlopeUp
	{
		get { return 0.40499997f; }
	}

	//! Maximum when descending.
	public static float SafeMaxSlopeDown
	{
		get { return 0.495f; }
	}

	/// <summary>
	/// Static pass-through, so callers can reach GenPathGeom.ComputeDistToFlat through the manager;
	/// the arguments and the result are forwarded unchanged.
	/// </summary>
	public static float ComputeDistToFlat( Vector3 startDir, float radius,
		float slopeCoef )
	{
		return GenPathGeom.ComputeDistToFlat( startDir, radius, slopeCoef );
	}
		
	//! */ Methods - initialization.

	void Awake()
	{
		// Only the first manager to wake registers itself. Any later one destroys its own
		// GameObject, so Useful.UsePathsManager refers to a single instance.
		if( Useful.UsePathsManager == null ) {
			Useful.UsePathsManager = this;
			InGame = true;
			// The prefabs are switched off so that copies made by Instantiate start inactive.
			// GeneratePath and both orbit generators then call SetActive(true) on their new path.
			PathPrefab.SetActive( false );
			PathPointPrefab.SetActive( false );
			PathSegmentPrefab.SetActive( false );
		}
		else
			Destroy( gameObject );
	}

	void OnDestroy()
	{
		// Turns the prefabs back on after Awake switched them off. This also runs for a copy that
		// destroyed itself in Awake.
		PathPrefab.SetActive( true );
		PathPointPrefab.SetActive( true );
		PathSegmentPrefab.SetActive( true );
	}

	//! */ Methods - paths.

	//! Returns the path with requested id out of the list.
	public Path GetPathById( int pathId )
	{
		// Linear search of Paths. It returns the first path with that id, or null when none
		// matches.
		return Paths.Find( path => path.PathId == pathId );
	}

	public Path CreateAndAddPath( int pathId, Vector3 position,
		Transform parent = null )
	{
		// Clones PathPrefab at the given position with no rotation. The clone keeps the prefab's
		// active state, which Awake turned off.
		GameObject obj = (GameObject)Instantiate( PathPrefab, position,
			Quaternion.identity );
		// The id is zero-padded to four digits, so id 42 gives "Path_0042". Ids with five or more
		// digits print in full.
		obj.name = "Path_" + pathId.ToString("0000");
		// With no parent given, the new path is placed under the manager's own transform.
		obj.transform.parent = parent != null ? parent : transform;
		// PathPrefab must carry a Path component. The new path is linked to this manager and added
		// to Paths before it is returned.
		Path path = obj.GetComponent<Path>();
		path.PathId = pathId;
		path.Manager = this;
		Paths.Add( path );
		return path;
	}

	//! Destroys the game object associated with the path and
	//! removes the path reference from the list.
	//! This method can be called either with a path argument,
	//! or with a path id parameter (this is used by the editor).
	public void DestroyAndRemovePath( Path path = null, int pathId = -1 )
	{
		// A path argument takes priority, and the id is only looked up when no path is passed.
		// With neither, the default id -1 is searched.
		if( path == null )
			path = GetPathById( pathId );
		if( path != null ) {
			// The path leaves the list at once, while Unity's Destroy only takes effect at the end
			// of the frame.
			Paths.Remove( path );
			Destroy( path.gameObject );
		}
	}

	/// <summary>
	/// For paths that were not instantiated here. Registering sets their Manager and appends them
	/// to Paths; unregistering only removes them from the list. Registering the same path twice
	/// adds it twice.
	/// </summary>
	public void RegisterUnregisterPrefabPath( Path prefabPath,
		bool register )
	{
		if( register ) {
			prefabPath.Manager = this;
			Paths.Add( prefabPath );
		}
		else
			Paths.Remove( prefabPath );
	}

	public Path GenerateTurnPath( int pathId, Vector3 startPos,
		Vector3 startDir, float endAltitude, Vector3 endDir, float radius,
		float distPrep, float slopeCoef,
		float distTotal = float.MaxValue )
	{
		// Passes Vector3.zero as endPos and carries distTotal in the shared param slot. The turn
		// branch is taken only when endDir is non-zero; a zero endDir sends GeneratePath into the
		// spiral branch instead.
		return GeneratePath( pathId, startPos, startDir, endAltitude,
			Vector3.zero, endDir, distTotal,
			radius, distPrep, slopeCoef, false );
	}

	public Path GenerateGoToPath( int pathId, Vector3 startPos, Vector3 startDir,
		Vector3 endPos, Vector3 endDir, float radius, float distPrep, float slopeCoef,
		bool canTransition = true )
	{
		// float.MinValue as endAltitude selects the go-to branch. canTransition is encoded as 1 or
		// 0 in param, and that value later decides whether three exit points are appended.
		return GeneratePath( pathId, startPos, startDir, float.MinValue, endPos,
			endDir, canTransition ? 1 : 0,
			radius, distPrep, slopeCoef, false );
	}

	public Path GenerateSpiralPath( int pathId, Vector3 startPos,
		Vector3 startDir, float endAltitude, float side,
		float radius, float distPrep, float slopeCoef )
	{
		// A real endAltitude with a zero endDir selects the spiral branch, and side travels in
		// param.
		return GeneratePath( pathId, startPos, startDir, endAltitude,
			Vector3.zero, Vector3.zero, side,
			radius, distPrep, slopeCoef, false );
	}

	//! Won't actually use all the given parameters, depending on the endGoal (either turn path, or go-to path).
	//! If the path is going to a brand new end position, we must specify an end alltitude.
	//! Otherwise, end position is ignored. And if we're extending a previously generated
	//! path and didn't specify a new end altitude, we must specify an end position!
	private Path GeneratePath( int pathId, Vector3 startPos, Vector3 startDir,
		float endAltitude, Vector3 endPos, Vector3 endDir, float param,
		float radius, float distPrep, float slopeCoef,
		bool append = false )
	{
		float pointsLen = GenPathGeom.GetStandardLength( 2, radius );
		Path path = CreateAndAddPath( pathId, startPos );
		path.gameObject.SetActive(true);
		PathPoint startPoint, prevPt;
		int pathKind;
		ArrayR< GenPointGeom > genPts;
		// float.MinValue altitude means go-to: kind 1 when param > 0, otherwise kind 3. Any other
		// altitude gives a turn (kind 0) when endDir is non-zero, or a spiral (kind 2) when it is
		// zero.
		if( endAltitude != float.MinValue ) {
			if( endDir != Vector3.zero ) {
				pathKind = 0;
				genPts = GenPathGeom.CreateTurnPath( startPos, startDir, endAltitude,
					endDir, radius, distPrep, param, slopeCoef );
			}
			else {
				pathKind = 2;
				genPts = GenPathGeom.CreateSpiralPath( startPos, startDir, endAltitude,
					param, radius, distPrep, slopeCoef );
			}
		}
		else {
			pathKind = param > 0f ? 1 : 3;
			genPts = GenPathGeom.CreateGoToPath( startPos, startDir, endPos, endDir,
				radius, distPrep, slopeCoef, append );
		}

		// The first point keeps the exact start position and direction and has no predecessor.
		startPoint = path.AddPoint( startPos, startDir, null, false );
		prevPt = startPoint;
		// Only interior generated points (index 1 to Count-2) are added here. Index 0 is replaced
		// by the start point, and the last point is added after the loop. With fewer than three
		// generated points the body never runs.
		for( int last = genPts.Count-1, p = 1; p < last; p++ ) {
			GenPointGeom genPtCt = genPts[p];
			Vector3 avgPt = genPtCt.P;
			Vector3 prevPtPos = genPts[p - 1].P;
			Vector3 nextPtPos = genPts[p + 1].P;
			// From the second interior point on, the height is smoothed: the neighbours' heights
			// are blended by a horizontal-distance weight and then averaged with this point's own
			// height. Example: HDistNext of 3 here and 1 on the previous point gives weight 0.75,
			// so y becomes 0.5*(y + 0.75*prevY + 0.25*nextY).
			if( p > 1 ) {
				float weight = genPtCt.HDistNext/( genPtCt.HDistNext + genPts[p - 1].HDistNext );
				avgPt.y = 0.5f*( avgPt.y + prevPtPos.y*weight + nextPtPos.y*( 1f - weight ) );
			}
			// The direction is the chord from the previous generated point to the next one, not
			// this point's own V.
			prevPt = path.AddPoint( avgPt, nextPtPos - prevPtPos, prevPt, pointsLen );
		}
		// The last generated point keeps its own direction V and its unsmoothed height.
		prevPt = path.AddPoint( genPts.LastElement.P, genPts.LastElement.V, prevPt, pointsLen );

		// Go-to paths with param > 0 get three straight points beyond endPos along endDir, at 4, 6
		// and 8 times endLen (p*2+4).
		if( pathKind == 1 ) {
			if( endDir == Vector3.zero )
				endDir = prevPt.Forward;
			PathSegment.Param bypassCollsisionDetection = new PathSegment.Param( PathSegment.ParamKind.NoCollisionCheck, string.Empty );
			float endLen = GenPathGeom.GetStandardLength( 0, radius );
			for( int p = 0; p < 3; p++ ) {
				prevPt = path.AddPoint( endPos + endDir*endLen*( p*2 + 4 ),
					endDir, prevPt, pointsLen );
				// The segment into the first extra point keeps collision checks. The segments into
				// the second and third points get the NoCollisionCheck parameter.
				if( p > 0 )
					prevPt.SegmentsIn[0].AppendModifyParams( bypassCollsisionDetection, true );
			}
		}

		// The generated points are cleared only after all of them have been copied into
		// PathPoints.
		genPts.Clear( false, true );
		return path;
	}

	public Path GenerateOrbitPathEx( int pathId, Vector3 startPos,
		Vector3 startDir, Vector3 center, float radiusIn, float radiusOut,
		float heightIncreaseWithRad, float speedLimitKmh )
	{
		const PathSegment.ParamKind kind = PathSegment.ParamKind.Flight;

		// Closed orbit built from CreateOrbitEx points. Each point's height is moved step by step
		// toward an altitude that depends on its radius, and the last point is linked back to the
		// point at index deleteLoopsPath.
		Path path = CreateAndAddPath( pathId, startPos );
		int deleteLoopsPath;
		path.gameObject.SetActive( true );

		ArrayR<GenPointGeom> genPts = GenPathGeom.CreateOrbitEx( startPos,
			startDir, center, radiusIn, radiusOut, out deleteLoopsPath );

		PathSegment.Param speedLimitParam = new PathSegment.Param( kind, string.Empty );

		// cosMaxRoll starts at 1/radiusIn and also works as a switch: once it is set to 0, every
		// later point is placed at center.y.
		float cosMaxRoll = 1f/radiusIn;
		float toMove = 0f;
		// Vertical slope of the start direction, as rise over horizontal length. For direction (3,
		// 1, 4) it is 1/5 = 0.2.
		float normDirY = startDir.y/Mathf.Sqrt( startDir.x*startDir.x + startDir.z*startDir.z );
		float normDYTgt = normDirY;
		PathPoint prevPt = path.AddPoint( startPos, startDir, null, false);
		PathPoint deleteLoopsPtPath = null;
		for( int p = 1; p < genPts.Count; p++ ) {
			GenPointGeom pt = genPts[p];
			Vector3 newPos = pt.P;
			if( cosMaxRoll > 0f ) {
				float rad = (newPos - center).magnitude;
				// rad*cosMaxRoll is rad/radiusIn. A point at exactly radiusIn targets center.y,
				// and a point at twice radiusIn targets center.y + heightIncreaseWithRad.
				float tgtAlt = center.y + heightIncreaseWithRad*(rad*cosMaxRoll - 1f);
				float crtAlttd = prevPt.Position.y;
				// toMove is +1 when climbing and -1 when descending, so expectedUsedDt is the
				// absolute height gap.
				toMove = Mathf.Sign( tgtAlt - crtAlttd );
				float expectedUsedDt = toMove*( tgtAlt - crtAlttd );
				if( expectedUsedDt > 0f ) {
					// The slope is eased by 0.1 per point in the direction of travel and capped at
					// ±0.3.
					normDYTgt = Mathf.Clamp( normDirY + toMove*0.1f, -0.3f, 0.3f );
					float dist = (genPts[p-1].P - genPts[p].P).magnitude;
					// oldDtOverlap is the height this segment can cover at the eased slope. If it
					// covers the remaining gap, the point lands on the target.
					float oldDtOverlap = dist*normDYTgt*toMove;
					if( expectedUsedDt <= oldDtOverlap ) {
						// The first time the target is reached past the loop index, the points
						// from deleteLoopsPath up to p are appended to genPts. The for loop then
						// walks that stretch a second time at center.y, because cosMaxRoll is
						// zeroed, and p becomes the loop-back index.
						if( p > deleteLoopsPath ) {
							for( int p2 = deleteLoopsPath; p2 < p; p2++ )
								genPts.Add( genPts[p2] );
							deleteLoopsPath = p;
							normDYTgt = 0;
							cosMaxRoll = 0;
						}
						else {
							// Otherwise the slope is reduced so this segment ends exactly on the
							// target: the gap divided by the segment length, signed by direction.
							normDYTgt = expectedUsedDt/(dist*toMove);
						}
						expectedUsedDt = 0;
					}
					else {
						expectedUsedDt -= oldDtOverlap;
					}
				}
				else {
					normDYTgt = 0f;
					toMove = 0f;
				}
				// The point sits short of the target by whatever part of the gap is left. With the
				// gap used up, it sits on tgtAlt.
				newPos.y = tgtAlt - toMove*expectedUsedDt;
			}
			else {
				newPos.y = center.y;
			}

			Vector3 newVel = pt.V;
			// The vertical part of the velocity is the slope itself; the horizontal parts come
			// from the generated point.
			newVel.y = normDYTgt;
			PathPoint newPt = path.AddPoint( newPos, newVel, prevPt, true );
			prevPt = newPt;
			normDirY = normDYTgt;

			PathSegment segIn = newPt.SegmentsIn[0];
			// The loop-back point gets the flat speed limit. Earlier points get the limit scaled
			// by the smaller turn radius over radiusIn: turn radius 50, radiusIn 100 and 200 km/h
			// give 100. Later points keep the last value assigned.
			if( p == deleteLoopsPath ) {
				deleteLoopsPtPath = newPt;
				speedLimitParam.Value = speedLimitKmh.ToString();
			}
			else if( p < deleteLoopsPath ) {
				float tRad = Mathf.Min( segIn.TurnRadStart, segIn.TurnRadEnd )/radiusIn;
				speedLimitParam.Value = (tRad*speedLimitKmh).ToString();
			}
			segIn.SetParams( new PathSegment.Param[] { speedLimitParam } );
		}

		if( deleteLoopsPtPath != null ) {
			// Closes the loop from the final point back to the loop-back point, using the last
			// speed value. Without a loop-back point only an error is logged.
			PathSegment segLoop = prevPt.LinkToPoint( deleteLoopsPtPath, true,
				this );
			segLoop.SetParams( new PathSegment.Param[] { speedLimitParam } );
		}
		else {
			Debug.LogError( "No loopback point when generating orbit path!" );
		}
		genPts.Clear( false, true );
		return path;
	}

	//! NOTES: There can be more precise ways to follow with less nodes... maybe optimizing...
	public Path GenerateOrbitPath( int pathId, Vector3 startPos,
		Vector3 startDir, Vector3 center, float radiusIn, float radiusOut,
		float speedLimitKmh )
	{
		// Builds the orbit in 2D first. ptsAndDirs stores pairs, with the position at even indexes
		// and the unit direction at odd ones, stepped in 22.5° arcs (16 make a full circle).
		// Heights and speed limits are applied when the pairs become PathPoints.
		Path path = CreateAndAddPath( pathId, startPos, null);
		path.gameObject.SetActive(true);

		Vector2 posHoriz = new Vector2( startPos.x, startPos.z );
		Vector2 dirHoriz = Useful.GetPlanarVector2D( startDir, true );
		Vector2 centerHoriz = new Vector2( center.x, center.z );
		ArrayR<Vector2> ptsAndDirs = new ArrayR<Vector2>( 0, 64 );
		ptsAndDirs.Add( posHoriz );
		ptsAndDirs.Add( dirHoriz );

		// If possible tangent to direction:
		float dot = Vector2.Dot( centerHoriz - posHoriz, dirHoriz );
		float distToCenter = Useful.Cross2D( centerHoriz - posHoriz, dirHoriz );
		// Both stepping loops below share this counter, so together they take roughly 100 steps
		// before logging an error.
		int maxSteps = 100;
		// When center lies ahead and the Cross2D value is below radiusIn, the path first curves
		// around firstCenter, a circle of radiusOut on one side of the start direction. This
		// continues until that value reaches radiusIn, or until center falls behind.
		if( dot > 0.0f && distToCenter < radiusIn ) {
			Vector2 firstCenter = posHoriz + new Vector2( dirHoriz.y, -dirHoriz.x )*
				radiusOut;
			do {
				Vector2 posToFc = new Vector2( dirHoriz.y, -dirHoriz.x );
				Vector2 newPosToFc = Useful.RotateVector2D( posToFc, 22.5f );
				posHoriz = firstCenter - newPosToFc*radiusOut;
				dirHoriz = new Vector2( -newPosToFc.y, newPosToFc.x );
				float oldDot = dot;
				dot = Vector2.Dot( centerHoriz - posHoriz, dirHoriz );
				distToCenter = Useful.Cross2D( centerHoriz - posHoriz, dirHoriz );
				// Once center is behind, the step is shortened: position and direction are
				// interpolated between the last stored pair and the new one by oldDot over the
				// step length, clamped to [0,1].
				if( dot <= 0.0f ) {
					// calc diff
					Vector2 oldPosHoriz = ptsAndDirs[ptsAndDirs.Count - 2],
						oldDirHoriz = ptsAndDirs[ptsAndDirs.Count - 1];
					float remainder = Mathf.Clamp01( oldDot/Vector2.Distance( oldPosHoriz, posHoriz ) );
					ptsAndDirs.Add( Vector2.Lerp( oldPosHoriz, posHoriz, remainder ) );
					// interpolation
					ptsAndDirs.Add( Vector2.Lerp( oldDirHoriz, dirHoriz, remainder ).normalized );
					break;
				}
				ptsAndDirs.Add( posHoriz );
				ptsAndDirs.Add( dirHoriz );
				if((--maxSteps) < 0) {
					Debug.LogError( "Infinite loop when generating orbit path!" );
					break;
				}
			} while( distToCenter < radiusIn );
		}

		posHoriz = ptsAndDirs[ptsAndDirs.Count - 2];
		dirHoriz = ptsAndDirs[ptsAndDirs.Count - 1];
		// The path continues from the last stored pair around secondCenter, a radiusIn circle on
		// the opposite side from firstCenter.
		Vector2 secondCenter = posHoriz + new Vector2( -dirHoriz.y, dirHoriz.x )*
			radiusIn;
		int northCoords = -1;

		while(true) {
			Vector2 candidate = new Vector2( -dirHoriz.y, dirHoriz.x );
			Vector2 rotatedCandidate = Useful.RotateVector2D( candidate,
				-22.5f );
			posHoriz = secondCenter - rotatedCandidate*radiusIn;
			dirHoriz = new Vector2( rotatedCandidate.y, -rotatedCandidate.x );

			float oldDot = dot;
			dot = Vector2.Dot( centerHoriz - posHoriz, dirHoriz );
			distToCenter = Useful.Cross2D( centerHoriz - posHoriz, dirHoriz );
			// The stepping stops when the Cross2D value is within radiusIn and center is ahead now
			// or was ahead on the previous step. That point is moved onto the radiusIn circle
			// around center, and its index becomes the loop-back index.
			if( distToCenter <= radiusIn && (dot >= 0.0f || oldDot >= 0.0f) ) {
				// add north path
				northCoords = ptsAndDirs.Count;
				posHoriz = centerHoriz - rotatedCandidate*radiusIn;
				ptsAndDirs.Add( posHoriz );
				ptsAndDirs.Add( dirHoriz );
				break;
			}

			// normal step
			ptsAndDirs.Add( posHoriz );
			ptsAndDirs.Add( dirHoriz );
			if((--maxSteps) < 0) {
				Debug.LogError( "Infinite loop when generating orbit path!" );
				break;
			}
		}

		// add the second half of the circle needed to get to the north
		for( int c = 1; c < 16; c++ ) {
			Vector2 candidate = new Vector2( -dirHoriz.y, dirHoriz.x );
			Vector2 rotatedCandidate = Useful.RotateVector2D( candidate,
				-22.5f );
			posHoriz = centerHoriz - rotatedCandidate*radiusIn;
			dirHoriz = new Vector2( rotatedCandidate.y, -rotatedCandidate.x );
			ptsAndDirs.Add( posHoriz );
			ptsAndDirs.Add( dirHoriz );
		}

		PathSegment.Param speedLimitParam = new PathSegment.Param( PathSegment.ParamKind.Flight, string.Empty );

		float normDirY = startDir.y/Mathf.Sqrt( startDir.x*startDir.x + startDir.z*startDir.z );
		float heightTgt = center.y;
		// The target height is center.y. toMove is the climb sign, and deltaHeight is the
		// remaining absolute gap from startPos.y.
		float toMove = Mathf.Sign( heightTgt - startPos.y );
		float deltaHeight = toMove*(heightTgt - startPos.y);
		PathPoint prevPt = path.AddPoint( startPos, startDir, null, false );
		PathPoint northCoordsPt = null;
		// Starts at index 2, because pair 0/1 is the start point already added.
		for( int p = 2 ; p < ptsAndDirs.Count; p+=2 ) {
			posHoriz = ptsAndDirs[p];
			dirHoriz = ptsAndDirs[p + 1];
			if( deltaHeight > 0f ) {
				normDirY = Mathf.Clamp( normDirY + toMove*0.1f, -0.3f, 0.3f );
				float dist = (ptsAndDirs[p - 2] - posHoriz).magnitude;
				float dt = dist*normDirY*toMove;
				if( deltaHeight <= dt ) {
					normDirY = 0f;
					deltaHeight = 0f;
					// When the target height is reached after the loop-back index, the pairs from
					// northCoords up to p are appended, so they are walked again at full height,
					// and p becomes the loop-back index.
					if( p > northCoords ) {
						for( int p2 = northCoords; p2 < p; p2+=2 ) {
							ptsAndDirs.Add( ptsAndDirs[p2] );
							ptsAndDirs.Add( ptsAndDirs[p2 + 1] );
						}
						northCoords = p;
					}
				}
				else {
					deltaHeight -= dt;
				}
			}
			else {
				normDirY = 0f;
			}
			// The 2D y component maps to world z. The height is the target minus whatever part of
			// the gap is left.
			PathPoint newPt = path.AddPoint( new Vector3( posHoriz.x,
				heightTgt - toMove*deltaHeight, posHoriz.y ),
				new Vector3( dirHoriz.x, normDirY, dirHoriz.y ), prevPt, true );
			prevPt = newPt;

			PathSegment segIn = newPt.SegmentsIn[ 0 ];
			if( p == northCoords ) {
				northCoordsPt = newPt;
				// Same speed-limit rule as the Ex variant, but formatted with one decimal.
				speedLimitParam.Value = speedLimitKmh.ToString( "F1" );
			}
			else if( p < northCoords ) {
				float tRad = Mathf.Min( segIn.TurnRadStart, segIn.TurnRadEnd )/radiusIn;
				speedLimitParam.Value = (tRad*speedLimitKmh).ToString( "F1" );
			}
			segIn.SetParams( new PathSegment.Param[] { speedLimitParam } );
		}

		if( northCoordsPt != null ) {
			PathSegment segLoop = prevPt.LinkToPoint( northCoordsPt, true,
				this );
			segLoop.SetParams( new PathSegment.Param[] { speedLimitParam } );
		}
		else {
			Debug.LogError( "No loopback point when generating orbit path!" );
		}
		return path;
	}

	//! */ Methods - gizmos.

	public void RefreshGizmosScale()
	{
		// GizmosScale levels 0 and 1 set only scale_2 (0.25 or 1) and leave scale at 1. Levels 2
		// and 3 set both to 4 or 10. Any other value, negatives included, sets both to 30.
		float scale_2, scale = 1f;
		if( GizmosScale == 0 ) {
			scale_2 = 0.25f;
		}
		else if( GizmosScale == 1 ) {
			scale_2 = 1f;
		}
		else if( GizmosScale == 2 ) {
			scale_2 = scale = 4f;
		}
		else if( GizmosScale == 3 ) {
			scale_2 = scale = 10f;
		}
		else {
			scale_2 = scale = 30f;
		}

		// Passes the pair on to the static gizmo settings of PathPoint and PathSegment.
		PathPoint.RefreshGizmosScale( scale_2, scale );
		PathSegment.RefreshGizmosScale( scale_2, scale );
	}

	//! */ Attributes.

	public GameObject PathPrefab;
	public GameObject PathPointPrefab;
	public GameObject PathSegmentPrefab;
	//! NOTES: Maintaining a list isn't good if we're constantly deleting paths during the game.
	public List<Path> Paths;
	[HideInInspector]
	public Transform TestPathStart;
	[HideInInspector]
	public Transform TestPathCenter;
	/// <summary>
	/// Set true in Awake only when this instance becomes the shared manager.
	/// </summary>
	[HideInInspector]
	public bool InGame;
	[Space(6f)]
	public int NextPathId;
	/// <summary>
	/// Level read by RefreshGizmosScale. The default of 1 gives scale_2 = 1 and scale = 1.
	/// </summary>
	[HideInInspector]
	public int GizmosScale = 1;
}
