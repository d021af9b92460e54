/*
 * Drives an aircraft along paths without a pilot. Each physics step, while active and a path is
 * set, a ChasePoint gives a target on the path. The target becomes near and far aim directions,
 * then roll, pitch, yaw, gear, throttle, brakes and reversers, which are passed to
 * AircraftPhysics.Move. With no path, or a mostly destroyed aircraft, the controls are held steady
 * instead. The autopilot methods build transit paths through PathsManager under one id per
 * aircraft: heading/altitude turns, spirals, go-to, checkpoint, landing approach, loiter and
 * orbit. Each records its destination in destTransitPath, which later decides how a path is
 * resumed, refreshed or rebuilt to avoid terrain. ExplicitInit must convert the tuning tables
 * before Awake hands them to the ChasePoint.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(AircraftPhysics))]
public class AircraftAIInput : ExplicitInitBehaviour {
    [HideInInspector]
    public int MissionObjectUniqueId = 0;

    [Range(1f, 3f)]
    [Space(5)]
    public float MinDistThreshold = 1.2f;
    /// <summary>
    /// Entered in km/h and converted once to m/s in ExplicitInit, where it is the speed below which
    /// TurnRadSpeedDist entries switch to the gentlest lateral acceleration.
    /// </summary>
    public float SpeedGroundCentrifugalAccLimit = 80f; // km/h
    /// <summary>
    /// Also km/h, converted in ExplicitInit; below this speed the flight G limit is replaced by a
    /// lateral acceleration of 6.
    /// </summary>
    public float SpeedFlightCentrifugalAccLimit = 180f; // km/h
    [Space(5)]
    public float DeviationClose = 12f;
    public float DeviationFar = 80f;
    /// <summary>
    /// The offset multiplier is scaled between these two, chosen by how fast the deviation shrinks:
    /// Lerp clamps, so a shrink rate of 1 per second or more gives the maximum.
    /// </summary>
    public float DeviationFactorMin = 0.2f;
    public float DeviationFactorMax = 1.05f;
    /// <summary>
    /// When the projection is inside the segment, the correction range is stretched so that large
    /// deviations give a negative multiplier, down to minus this value.
    /// </summary>
    [Range(0f, 1f)]    public float DeviationAllowNegative = 0.5f;
    public float DeviationWindFactor = 3f;
    /// <summary>
    /// The near aim point is this far ahead, or as far ahead as the current deviation if that is
    /// larger.
    /// </summary>
    public float AimDistAheadMin = 150f;
    public float AimDistAheadMed = 300f;
    /// <summary>
    /// In a high-G maneuver, nodes are scanned ahead up to this distance for the point most off the
    /// nose.
    /// </summary>
    public float AimDistAheadMax = 500f;
    [Space(5)]
    public float FlatRollMinAngle = 15f;    // degrees
    public float FlatRollMaxAngle = 150f;   // degrees
    /// <summary>
    /// Used in place of FlatDotLimit while landing, so flat, wings-level steering holds for larger
    /// lateral aim offsets.
    /// </summary>
    const float FlatDotLimitLanding = 0.34f;
    public float FlatDotLimit = 0.1f;
    public float FlatYawFactor = 3f;
    [Space(5)]
    public float RollThresholdMaxAngle = 85f; // degrees
    public float UpOffsetHighGManeuver;
    public float RollAngleHighGManeuver = 30f; // degrees
    [Range(0f, 1f)]
    public float Aggressivity = 0.9f;

    [Space(5)]
    public Transform PathPivot;
    [Space(5)]
    public Vector2[] SpeedDecel;
    [Space(5)]
    public Vector3[] TurnRadSpeedDist;
    /// <summary>
    /// Multiplied by Useful.Gravity in ExplicitInit to give the lateral acceleration limit for
    /// flight turns.
    /// </summary>
    public float FlightCentrifugalGLimit = 4f; // G
    public float APSlopeCoef = 1f;
    /// <summary>
    /// Climb slope coefficient used at low speed; GetUsableSlopeCoef blends it toward APSlopeCoef
    /// as speed rises.
    /// </summary>
    public float APSafeSlopeCoef = 0.6f;
    public float APTurnRadius = 400f; // m
    public float APExtensionLen = 600f; // m
    /// <summary>
    /// Half the depth of PathPivot below the object, rounded up: a pivot at local y -3 gives
    /// ceil(1.5) = 2.
    /// </summary>
    public float APOffsetAltitude { get; private set; }

    [Space(5)]
    public List<ChasePoint.RoutePoint> Route;

    /// <summary>
    /// In degrees. When non-zero it replaces the computed flight roll.
    /// </summary>
    public float ForceRollAngle = 0f;
    [Space(5)]
    public bool ExclusiveWhenActive = false;
    [Space(5)]
    [Range(-1, 1)]
    public int DebugShowChasePoint = 0;

    [HideInInspector]
    public float APTempTurnRadius;
    [HideInInspector]
    public float APSpeed;
    [HideInInspector]
    public float APTempSpeed;
    [HideInInspector]
    public float APAltitude;
    [HideInInspector]
    public float APTempAltitude;
    [HideInInspector]
    public float APHeading;
    [HideInInspector]
    public float APTempHeading;
    
    protected bool active = false;
    public virtual bool Active {
        get { return active; }
        // The physics steering limit is on only when the AI is off. Deactivating also turns the
        // autopilot off, queues the transit path for removal on the next step, and moves an
        // auto-return in progress (2) back to armed (1).
        set {
            active = value;
            aircraftPhys.LimitSteerAngleWithSpeed = !value;
            if (value) {
                aircraftPhys.ChangeFlapsToAuto(false);
                if (chasePoint != null) {
                    chasePoint.ResetSegmentsSpan(true);
                }
            } else {
                if (AutoPilotMode) {
                    AutoPilotMode = false;
                    toRemovePath = true;
                }
                if (canAutoReturn == 2) {
                    canAutoReturn = 1;
                }
                crtIntention = Intention.Undefined;
            }
        }
    }
    public bool CanOverrideNow {
        get {
            // Reading this while not blocked also clears ExclusiveWhenActive, so exclusivity ends
            // the first time it is checked after a full stop.
            if (active && ExclusiveWhenActive && !ReachedFullStop) {
                return false;
            } else {
                ExclusiveWhenActive = false;
                return true;
            }
        }
    }
    public bool ReachedFullStop {
        get {
            // Needs the ChasePoint, so it is usable only after Awake. A stop means speed below 0.1
            // with throttle under 1e-3.
            return chasePoint.ReachingFullStop && aircraftPhys.Velo < 0.1f && aircraftPhys.Throttle < 1e-3f;
        }
    }
    public AircraftPhysics Aircraft {
        get { return aircraftPhys; }
    }

    public bool AutoPilotMode { get; set; } = false;
    public bool AutoPilotModeInUse {
        // canAutoReturn 2 means an automatic return to land is running; the autopilot is not
        // reported as in use then.
        get { return AutoPilotMode && canAutoReturn < 2; }
    }
    public bool CanAutoReturn {
        // canAutoReturn is 0 when disabled, 1 when armed and 2 while returning. Assigning through
        // this property resets it to 0 or 1, which cancels a return in progress.
        get { return (canAutoReturn > 0); }
        set { canAutoReturn = value ? 1 : 0; }
    }
    public bool IsCheckpointPath {
        // The three path kinds are told apart by destTransitPath: DataBool set means checkpoint, a
        // Segment means landing, neither means loiter. A landing approach chosen for a checkpoint
        // sets both, so callers test the checkpoint case first.
        get { return chasePoint.PathById >= 8000 && destTransitPath != null && destTransitPath.DataBool; }
    }
    public bool IsLandingPath {
        get { return chasePoint.PathById >= 8000 && destTransitPath != null && destTransitPath.Segment != null; }
    }
    public bool IsLoiterPath {
        get { return chasePoint.PathById >= 8000 && destTransitPath != null && destTransitPath.Segment == null && !destTransitPath.DataBool; }
    }
    public virtual bool APSpeedActiveInUI {
        get { return true; }
    }

    /// <summary>
    /// Degrees either side of the flat heading for the side probe rays in AvoidCollisionsAndStalls.
    /// </summary>
    const float MaxTurn = 40f;

    protected AircraftPhysics aircraftPhys = null;
    /// <summary>
    /// Created in Awake. Most members dereference it without checking, so they need Awake to have
    /// run.
    /// </summary>
    ChasePoint chasePoint = null;
    Intention crtIntention;
    protected bool isGrounded;
    int canAutoReturn;
    float minDistAhead;
    Vector3 pathDirAhead;
    /// <summary>
    /// Set by ComputeYawPitchRollGear. ComputeAimDirection runs earlier in the same step, so it
    /// reads the previous step's value, while ComputeThrottleBrakesReversers reads the current one.
    /// </summary>
    bool highGManeuver;
    /// <summary>
    /// Holds the destination of the current transit path. Location is in world-container
    /// coordinates, Data1 holds the safe altitude above ground, and Data2 holds the loiter side
    /// sign.
    /// </summary>
    SegProj destTransitPath;
    /// <summary>
    /// Path distance ahead already checked for terrain. It shrinks by the distance flown, and
    /// setting it to 0 forces a full check on the next step.
    /// </summary>
    float distCheckedForCollisions;
    /// <summary>
    /// Extra vertical clearance added after each predicted collision: it grows by 20 up to 200 and
    /// decays by 5 per step while no check is due.
    /// </summary>
    float incHeightAfterCollision;
    /// <summary>
    /// Lets removal requested from a handler or the Active setter happen at the start of the next
    /// FixedUpdate.
    /// </summary>
    bool toRemovePath;

    protected float FlatPitchRadians {
        get { return aircraftPhys.PitchAngleInFlightOffset * Mathf.Deg2Rad; }
    }

    override public void ExplicitInit() {
        // The guard matters because the unit conversions below scale fields in place; a second run
        // would convert them twice.
        if (initialized) {
            return;
        }
        aircraftPhys = GetComponent<AircraftPhysics>();
        for (int i = SpeedDecel.Length - 1; i >= 0; --i) {
            var node = SpeedDecel[i];
            node.x *= Useful.KMHtoMS;
            SpeedDecel[i] = node;
        }
        SpeedGroundCentrifugalAccLimit *= Useful.KMHtoMS;
        SpeedFlightCentrifugalAccLimit *= Useful.KMHtoMS;
        // Lateral accelerations for v = sqrt(r * a): 3 near the ground, 6 in slow flight, and g
        // times the G limit in fast flight.
        float centripetalAcc = 3f;
        float glimitSqr = centripetalAcc * 2f;
        float glimitFSqr = Useful.Gravity * FlightCentrifugalGLimit;
        // Element 0 keeps its own values (speed converted) and sets minSpeed and minDistAhead. The
        // loop below skips it.
        var firstPt = TurnRadSpeedDist[0];
        firstPt.y *= Useful.KMHtoMS;
        float minSpeed = firstPt.y;
        minDistAhead = firstPt.z;
        TurnRadSpeedDist[0] = firstPt;
        for (int i = TurnRadSpeedDist.Length - 1; i > 0; --i) {
            float rad = TurnRadSpeedDist[i].x;
            float speed = TurnRadSpeedDist[i].y * Useful.KMHtoMS;
            // Only entries slower than entry 0 are recomputed, each fallback starting from the
            // previous result. For r = 30 with a 4 G limit: sqrt(30 * 39.24) = 34.3 m/s is below
            // 50, so sqrt(180) = 13.4 is tried; that is below 22.2, so max(minSpeed, sqrt(90) =
            // 9.5) is used.
            if (speed < minSpeed) {
                speed = Mathf.Sqrt(rad * glimitFSqr);
                if (speed < SpeedFlightCentrifugalAccLimit) {
                    speed = Mathf.Sqrt(rad * glimitSqr);
                }
                if (speed < SpeedGroundCentrifugalAccLimit) {
                    speed = Mathf.Max(minSpeed, Mathf.Sqrt(rad * centripetalAcc));
                }
            }
            float dist = TurnRadSpeedDist[i].z;
            // A short distance is raised to the braking distance v² / (-2 * decel) from the
            // SpeedDecel graph, whose y values are negative. For v = 20 m/s and -4, that is 400 /
            // 8 = 50, kept at least minDistAhead.
            if (dist < minDistAhead) {
                dist = Mathf.Max(minDistAhead, (speed * speed) / (-2f * Useful.GetOutputFromGraph(speed, SpeedDecel)));
            }
            TurnRadSpeedDist[i] = new Vector3(rad, speed, dist);
        }
        FlatRollMinAngle *= Mathf.Deg2Rad;
        FlatRollMaxAngle *= Mathf.Deg2Rad;
        RollThresholdMaxAngle *= Mathf.Deg2Rad;
        RollAngleHighGManeuver *= Mathf.Deg2Rad;

        crtIntention = Intention.Undefined;
        APTempSpeed = 1e5f;
        APOffsetAltitude = Mathf.Ceil(-PathPivot.localPosition.y * 0.5f);
        initialized = true;
    }

    /// <summary>
    /// ExplicitInit must come first, because the ChasePoint receives TurnRadSpeedDist and
    /// MinDistThreshold and needs the converted table.
    /// </summary>
    private void Awake() {
        ExplicitInit();
        chasePoint = new ChasePoint(Path.AgentType.Aircraft, gameObject, PathPivot, TurnRadSpeedDist, MinDistThreshold, Route);
    }

    private void Start() {
        // If no handler has set an intention yet, an aircraft less than 2 from the ground starts
        // in landing mode and any other in flying mode.
        if (crtIntention == Intention.Undefined) {
            aircraftPhys.CalculateAltitudeAndGroundDist();
            crtIntention = (aircraftPhys.GroundDist < 2f ? Intention.Landing : Intention.Flying);
        }
        if (DebugShowChasePoint != 0) {
            var dbgCube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // The collider is removed at once so the marker cube is not hit by the physics casts
            // used for collision checks.
            var collider = dbgCube.GetComponent<Collider>();
            DestroyImmediate(collider);
            debugChasePoint = dbgCube.transform;
            debugChasePoint.localScale = Vector3.one * 4f; // half-extents 2m

            dbgCube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            collider = dbgCube.GetComponent<Collider>();
            DestroyImmediate(collider);
            debugChasePointFar = dbgCube.transform;
            debugChasePointFar.localScale = Vector3.one * 8f; // half-extents 4m

            // The children of this container are positioned by DebugUpdate as markers for the path
            // sections.
            debugLinesParent = Useful.UseWorldContainer.transform.Find("TestingAI");
        }        
    }

    private void OnDestroy() {
        // Removes this aircraft's transit path from PathsManager so the id slot does not outlive
        // the object.
        DestroyTransitPath();
        if (debugChasePoint != null) {
            Destroy(debugChasePoint.gameObject);
        }
        if (debugChasePointFar != null) {
            Destroy(debugChasePointFar.gameObject);
        }
    }

    private void OnForwardReverse(int val) {
    }

    void OnStartTakeOff() {
        crtIntention = Intention.TakeOff;
    }

    void OnStartLanding() {
        crtIntention = Intention.Landing;
    }

    void OnRemovePath() {
        toRemovePath = true;
    }

    void OnExtendPath() {
        // Forces the next collision check to start again from the aircraft, covering the
        // lengthened path.
        distCheckedForCollisions = 0f;
    }

    /// <summary>
    /// Rebuilds a path toward the recorded destination: the current first checkpoint, an approach
    /// at the same airport, or a loiter around the same pivot. With no destination, or no
    /// checkpoint left, it falls back to the heading/altitude path.
    /// </summary>
    void OnResumePath() {
        bool cantResume = false;
        if (destTransitPath != null) {
            if (destTransitPath.DataBool) {
                Checkpoint cp = Useful.UseCrtMission.FirstCrtCheckpoint;
                if (cp != null) {
                    SetCheckpointPath(cp);
                } else {
                    cantResume = true;
                }
            } else if(IsLandingPath) {
                SetNearestLandingPath(destTransitPath.Segment);
            } else {
                SetLoiterPath(false);
            }
        } else {
            cantResume = true;
        }
        if (cantResume) {
            SetParametricPath();
        }
    }

    void OnReachedCheckpoint() {
        Checkpoint firstCp = Useful.UseCrtMission.FirstCrtCheckpoint;
        if (firstCp != null && destTransitPath != null) {
            Vector3 cpLoc3 = firstCp.Position;
            Vector3 destLoc3 = Useful.UseWorldContainer.ConvertToWorldSpace(destTransitPath.Location);
            // Only horizontal position is compared, so the checkpoint counts only if it is still
            // the one this path was built for.
            if (Mathf.Approximately(cpLoc3.x, destLoc3.x) && Mathf.Approximately(cpLoc3.z, destLoc3.z)) {
                firstCp.IsCollected = Checkpoint.Collected.Yes;
                firstCp.SetCollectedData(aircraftPhys);
            }
        }
    }

    public void SetNewPath(int newPathId) {
        chasePoint.PathById = newPathId;
    }

    public void SetNewPath(Path path) {
        chasePoint.Path = path;
    }

    public void ResetRouteAndPath() {
        chasePoint.ResetRouteAndPath(Route);
    }

    public void SetRouteEventsReceiver(GameObject receiver) {
        chasePoint.Receiver = receiver;
    }

    /// <summary>
    /// Resetting the checked distance makes AvoidCollisionsAndStalls inspect the new path from its
    /// start.
    /// </summary>
    void SetTransitPath(Path transitPath, bool takeOff = false) {
        SetNewPath(transitPath);
        distCheckedForCollisions = 0f;
        crtIntention = takeOff ? Intention.TakeOff : Intention.Flying;
    }

    /// <summary>
    /// Deviation paths keep destTransitPath so that resuming can still return to the original
    /// checkpoint, runway or loiter point.
    /// </summary>
    void DestroyTransitPath(bool keepTransitDest = false) {
        int pathId = PathsManager.TransitPathsBaseId + MissionObjectUniqueId;
        Useful.UsePathsManager.DestroyAndRemovePath(null, pathId);
        if (!keepTransitDest) {
            destTransitPath = null;
        }
    }

    /// <summary>
    /// Estimates seconds before the aircraft settles on a new path; callers multiply the result by
    /// forward speed. A turn costs nothing when none is needed or when the aircraft already rolls
    /// that way. Otherwise it costs 0.4 to 0.8 s, growing with |roll| up to 1.5 rad: a 0.75 rad
    /// opposite roll gives 0.6 s. An altitude change costs up to 0.4 s, reaching that at 10 m. The
    /// larger time wins.
    /// </summary>
    float TimePrepTransitPath(float signTurn, float endAltitudeWS, bool isDeviation = false) {
        float crtRoll = aircraftPhys.RollAngle;
        float timeTurn;
        if (Mathf.Approximately(signTurn, 0f) || (crtRoll < -0.1f && signTurn < 0f || crtRoll > 0.1f && signTurn > 0f)) {
            timeTurn = 0f;
        } else {
            timeTurn = 0.4f * (1f + Mathf.InverseLerp(0f, 1.5f, Mathf.Abs(crtRoll)));
        }
        float timePitch = 0.4f * Mathf.InverseLerp(0f, 10f, Mathf.Abs(endAltitudeWS - aircraftPhys.Position.y));
        return Mathf.Max(timeTurn, timePitch);
    }

    /// <summary>
    /// Adds (or reuses the last) segment of APExtensionLen marked ResumePath and NoCollisionCheck,
    /// so the path ends with a resume request and no terrain checks.
    /// </summary>
    void AddResumePathExtension(Path newPath, bool addNewSegment = true) {
        var seg = addNewSegment ? newPath.AddSegment(null, APExtensionLen, true) : newPath.LastSegment;
        seg.AppendModifyParams(new PathSegment.Param(PathSegment.ParamKind.ResumePath));
        seg.AppendModifyParams(new PathSegment.Param(PathSegment.ParamKind.NoCollisionCheck));
    }

    public virtual void RefreshPathSpeed() {
        APTempSpeed = APSpeed;
    }

    /// <summary>
    /// Rebuilds the current path kind with new altitude values; landing paths fall through to the
    /// heading/altitude path.
    /// </summary>
    public virtual void RefreshPathAltitude() {
        if (IsCheckpointPath) {
            RefreshCheckpointPath(true);
        } else if (IsLoiterPath) {
            SetLoiterPath(false);
        } else {
            SetParametricPath();
        }
    }

    /// <summary>
    /// Runs every path-following step. It rebuilds only when forced or when the first checkpoint no
    /// longer matches the destination horizontally, and resumes when no checkpoint remains.
    /// </summary>
    void RefreshCheckpointPath(bool forced = false) {
        if (!IsCheckpointPath) {
            return;
        }
        Mission crtMission = Useful.UseCrtMission;
        Checkpoint firstCp = crtMission.FirstCrtCheckpoint;
        if (firstCp != null) {
            Vector3 cpLoc3 = firstCp.Position;
            Vector3 destLoc3 = Useful.UseWorldContainer.ConvertToWorldSpace(destTransitPath.Location);
            if (forced || !Mathf.Approximately(cpLoc3.x, destLoc3.x) || !Mathf.Approximately(cpLoc3.z, destLoc3.z)) {
                SetCheckpointPath(firstCp);
            }
        } else {
            OnResumePath();
        }
    }

    public virtual void SetParametricPath() {
        SetParametricPath(0f, -1f);
    }

    /// <summary>
    /// A spiralSide of 0 turns onto APHeading (or APTempHeading); non-zero makes a spiral whose
    /// side and size come from spiralSide. A positive distDeviation selects the APTemp values and
    /// limits the turn path to that length. The slope coefficient is passed positive only when
    /// distDeviation exceeds 1.
    /// </summary>
    protected void SetParametricPath(float spiralSide, float distDeviation) {
        bool isDeviation = distDeviation > 0f;
        DestroyTransitPath(isDeviation);
        Vector3 endDir;
        float sideSign;
        if (spiralSide == 0f) {
            endDir = Useful.RotateVectorInPlane(Vector3.forward, isDeviation ? APTempHeading : APHeading);
            sideSign = Useful.CrossInPlane(aircraftPhys.FlatForward, endDir);
        } else {
            endDir = Vector3.zero;
            sideSign = spiralSide;
        }
        int pathId = PathsManager.TransitPathsBaseId + MissionObjectUniqueId;
        Path newPath;
        Vector3 startPos = PathPivot.position;
        Vector3 startDir = aircraftPhys.VeloNorm;
        float endAltitude = Useful.UseOriginY + (isDeviation ? APTempAltitude : APAltitude);
        // Normal paths turn on twice APTurnRadius; deviations use the radius set during collision
        // avoidance.
        float turnRadius = (isDeviation ? APTempTurnRadius : APTurnRadius + APTurnRadius);
        float speedSign = aircraftPhys.ForwardSpeed * TimePrepTransitPath(sideSign, endAltitude, isDeviation);
        float slopeCoef = GetUsableSlopeCoef(endAltitude);
        if (spiralSide == 0f) {
            newPath = Useful.UsePathsManager.GenerateTurnPath(pathId, startPos, startDir, endAltitude, endDir, turnRadius, speedSign, (distDeviation > 1f ? slopeCoef : -slopeCoef), (isDeviation ? distDeviation : float.MaxValue));
        } else {
            newPath = Useful.UsePathsManager.GenerateSpiralPath(pathId, startPos, startDir, endAltitude, spiralSide, turnRadius, speedSign, -slopeCoef);
        }
        // Normal paths get an ExtendPath parameter on their last segment and reset the temporary
        // speed; deviations end with a resume extension instead.
        if (!isDeviation) {
            newPath.LastSegment.AppendModifyParams(new PathSegment.Param(PathSegment.ParamKind.ExtendPath, "5000"));
            APTempSpeed = APSpeed;
        } else {
            AddResumePathExtension(newPath);
        }
        SetTransitPath(newPath);
    }

    /// <summary>
    /// Builds a path to endPos, optionally arriving along endDir, and returns it so callers can tag
    /// its last segment.
    /// </summary>
    Path SetGoToPath(Vector3 endPos, Vector3 endDir, bool isDeviation = false, bool canTransition = true) {
        DestroyTransitPath(isDeviation);
        Vector3 startDir = aircraftPhys.FlatForward;
        Vector3 endOffsetPos = Useful.GetPlanarVector(endPos - transform.position);
        float endDist = endOffsetPos.magnitude;
        // A target closer than 0.01 horizontally gives a zero direction, so the cross product and
        // the estimated turn time become 0.
        endOffsetPos = (endDist > 0.01f ? endOffsetPos / endDist : Vector3.zero);
        float crossZ = Useful.CrossInPlane(startDir, endOffsetPos);
        float speedSign = aircraftPhys.ForwardSpeed * TimePrepTransitPath(crossZ, endPos.y, isDeviation);
        float slopeCoef = GetUsableSlopeCoef(endPos.y);
        float turnRadius = -1f;
        if (!isDeviation) {
            APTempSpeed = APSpeed;
            float dotDir = Vector3.Dot(startDir, endOffsetPos);
            // A wider turn is allowed only for normal paths whose target lies within 60 degrees
            // ahead and, if endDir is given, whose arrival direction does too. With R = 400, a
            // distance of 2000 and dot 0.9, the cap is 800 and 0.3 * 2000 = 600 is used; a
            // distance of 1000 gives 300, raised to 400.
            if (dotDir > 0.5f) {
                if (endDir != Vector3.zero) {
                    dotDir = Mathf.Min(Vector3.Dot(startDir, endDir), dotDir);
                }
                if (dotDir > 0.5f) {
                    float maxRadCoef = Mathf.InverseLerp(0.5f, 0.9f, dotDir);
                    float maxRadius = Mathf.Lerp(APTurnRadius, APTurnRadius + APTurnRadius, maxRadCoef);
                    turnRadius = Mathf.Clamp(endDist * 0.3f, APTurnRadius, maxRadius);
                }
            }
        }
        if (turnRadius < 0f) {
            turnRadius = APTurnRadius;
        }
        int pathId = PathsManager.TransitPathsBaseId + MissionObjectUniqueId;
        var newPath = Useful.UsePathsManager.GenerateGoToPath(pathId, PathPivot.position, aircraftPhys.VeloNorm, endPos, endDir, turnRadius, speedSign, slopeCoef, !isDeviation && canTransition);
        if (isDeviation) {
            AddResumePathExtension(newPath);
        }
        SetTransitPath(newPath);
        return newPath;
    }

    public virtual void SetCheckpointPath(Checkpoint cp) {
        Vector3 endPos = cp.Position;
        // Free checkpoints get a direct go-to path; other types are reached through a runway
        // approach aligned with the checkpoint.
        if (cp.TypeCheckpoint == Checkpoint.CheckType.Free) {
            CheckpointFree cpFree = cp as CheckpointFree;
            Vector3 startPos = transform.position;
            Vector3 startToEndOffset = Useful.GetPlanarVector(endPos - startPos);
            float dist = startToEndOffset.magnitude;
            float angleToTurn = Vector3.Angle(startToEndOffset, aircraftPhys.VeloNorm);
            // When the heading must change by more than 20 degrees, the horizontal distance is at
            // least the turn arc: 90 degrees at R = 400 gives 628.
            if (angleToTurn > 20f) {
                dist = Mathf.Max(dist, APTurnRadius * angleToTurn * Mathf.Deg2Rad);
            }
            float safeAltitudeAboveGround = GetSafeAltitude(endPos);
            // The target height is the higher of APAltitude and the stored safe altitude, at least
            // the checkpoint's minimum, then clamped to what the safe slopes allow over that
            // distance.
            float safeAltitude = Mathf.Max(APAltitude, safeAltitudeAboveGround);
            float minEndY = startPos.y - dist * PathsManager.SafeMaxSlopeDown;
            float maxEndY = startPos.y + dist * PathsManager.SafeMaxSlopeUp;
            float endY = Useful.UseOriginY + safeAltitude;
            endPos.y = Mathf.Clamp(Mathf.Max(cpFree.MinWorldSpaceY, endY), minEndY, maxEndY);
            Path newPath = SetGoToPath(endPos, Vector3.zero, false);
            newPath.LastSegment.AppendModifyParams(new PathSegment.Param(PathSegment.ParamKind.ReachedCheckpoint));
            // The stored safe altitude carries over only while the checkpoint position matches,
            // because GetSafeAltitude(endPos) compares horizontal positions.
            destTransitPath = new SegProj(null, Useful.UseWorldContainer.ConvertToWorldCont(endPos), true, safeAltitudeAboveGround);
        } else {
            Vector3 cpFwd3 = cp.transform.forward;
            Vector3 crtPos = transform.position;
            Vector3 crtFwd = aircraftPhys.VeloNorm;
            // The reference point is four seconds ahead at the current velocity.
            Vector3 ctForwardPos = crtPos + aircraftPhys.Velocity * 4f;
            Runway.Approach endApproach = null;
            Airport[] airports = Useful.UseWorldContainer.Airports;
            foreach(Airport ap in airports) {
                foreach(Runway rw in ap.Runways) {
                    for(int pathId=0; pathId<2; pathId++) {
                        Path approachPath = (pathId == 0 ? rw.MainDir : rw.BackDir);
                        // A null direction ends the search on this runway, including its back
                        // direction.
                        if(approachPath == null) {
                            break;
                        }
                        PathSegment approachSeg = approachPath.FirstSegment;
                        float approachDirSimilarity = Vector3.Dot(approachSeg.Forward, cpFwd3);
                        // The approach must point within about 26 degrees of the checkpoint's
                        // forward (dot 0.9).
                        if (approachDirSimilarity < 0.9f) {
                            continue;
                        }
                        float posOffScale = Useful.CrossInPlane(approachSeg.Forward, endPos - approachSeg.PointStart.Position);
                        // The checkpoint must lie within 10 of the approach line's side offset.
                        // Only the first direction that qualifies is searched, even if none of its
                        // approaches is valid.
                        if(Mathf.Abs(posOffScale) < 10f) {
                            float closestSqrDistApproach = float.MaxValue;
                            foreach (Runway.Approach approach in rw.Approaches) {
                                if (approach.Segment.PathParent == approachPath) {
                                    if (approach.IsValidApproachFor(crtPos, crtFwd)) {
                                        Vector3 offsetToApproach = approach.Location - ctForwardPos;
                                        float sqrDist = offsetToApproach.sqrMagnitude;
                                        if (closestSqrDistApproach > sqrDist) {
                                            float approachAngle = Vector3.Angle(offsetToApproach, approach.Direction);
                                            // Approaches entered at more than 20 degrees are
                                            // ranked by turn arc plus straight distance: 1000 away
                                            // at 90 degrees with R = 400 counts as 1628.
                                            if (approachAngle > 20f) {
                                                float approachDist = APTurnRadius * approachAngle * Mathf.Deg2Rad + Mathf.Sqrt(sqrDist);
                                                sqrDist = approachDist * approachDist;
                                                if (closestSqrDistApproach < sqrDist) {
                                                    continue;
                                                }
                                            }
                                            closestSqrDistApproach = sqrDist;
                                            endApproach = approach;
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    }
                    if (endApproach != null) {
                        break;
                    }
                }
                if(endApproach != null) {
                    break;
                }
            }
            if (endApproach != null) {
                SetLandingPath(endApproach, cp);
            } else {
                // Clearing the destination makes OnResumePath fall back to the heading/altitude
                // path.
                destTransitPath = null;
                OnResumePath();
            }
        }
    }

    public virtual void SetNearestLandingPath() {
        SetNearestLandingPath(null);
    }

    protected void SetNearestLandingPath(PathSegment prevApproachSegment, Vector3 closestPointToAirport = default(Vector3)) {
        // Does nothing while already landing. Otherwise it picks the airport of the previous
        // approach, or else the one horizontally nearest the reference point, and then its closest
        // valid approach.
        if (crtIntention == Intention.Landing) {
            return;
        }
        Vector3 crtPos = transform.position;
        Vector3 crtFwd = aircraftPhys.VeloNorm;
        Airport closestAirport = null;
        if (prevApproachSegment != null) {
            closestAirport = prevApproachSegment.PathParent.GetComponentInParent<Airport>();
        }
        // A zero vector means no point was given, so a real point at the world origin is treated
        // the same way.
        if (closestPointToAirport == default(Vector3)) {
            closestPointToAirport = crtPos + aircraftPhys.Velocity * 4f;
        }
        if (closestAirport == null) {
            float closestSqrDistAirport = float.MaxValue;
            Airport[] airports = Useful.UseWorldContainer.Airports;
            foreach (Airport ap in airports) {
                Vector3 offsetAirport = Useful.GetPlanarVector(ap.transform.position - closestPointToAirport);
                float sqrDist = offsetAirport.sqrMagnitude;
                if (closestSqrDistAirport > sqrDist) {
                    closestSqrDistAirport = sqrDist;
                    closestAirport = ap;
                }
            }
        }
        Runway.Approach endApproach = null;
        float closestSqrDistApproach = float.MaxValue;
        foreach (Runway rw in closestAirport.Runways) {
            foreach (Runway.Approach approach in rw.Approaches) {
                if (approach.IsValidApproachFor(crtPos, crtFwd)) {
                    Vector3 offsetToApproach = approach.Location - closestPointToAirport;
                    float sqrDist = offsetToApproach.sqrMagnitude;
                    if (closestSqrDistApproach > sqrDist) {
                        float approachAngle = Vector3.Angle(offsetToApproach, approach.Direction);
                        // Same ranking as for checkpoints, but the arc penalty starts at 10
                        // degrees here.
                        if (approachAngle > 10f) {
                            float approachDist = APTurnRadius * approachAngle * Mathf.Deg2Rad + Mathf.Sqrt(sqrDist);
                            sqrDist = approachDist * approachDist;
                            if (closestSqrDistApproach < sqrDist) {
                                continue;
                            }
                        }
                        closestSqrDistApproach = sqrDist;
                        endApproach = approach;
                    }
                }
            }
        }
        SetLandingPath(endApproach);
    }

    protected virtual bool SetAutoReturnLanding(bool checkOnly = false) {
        Controllable crtCtrl = Useful.UseCrtControllable;
        // Auto-return applies only when another object is under control and this aircraft is
        // higher than it by more than SizeExtent or farther than 100 away (100e2 is the squared
        // distance). Even with checkOnly, an inactive aircraft is switched to external input.
        if (crtCtrl.gameObject != gameObject) {
            Vector3 crtCtrlPos = crtCtrl.transform.position;
            if (transform.position.y - crtCtrlPos.y > aircraftPhys.SizeExtent ||
                (transform.position - crtCtrlPos).sqrMagnitude > 100e2f) {
                if (!active) {
                    Controllable thisCtrl = GetComponent<Controllable>();
                    thisCtrl.State = ControlStatus.ExternalInput;
                }
                if (!checkOnly) {
                    canAutoReturn = 2;
                    ObjectLights lights = GetComponent<ObjectLights>();
                    if (lights != null) {
                        if (!lights.AreBulbsOn) {
                            lights.OnToggleBulbs(null);
                        }
                    }
                    APSpeed = aircraftPhys.MaxSpeed;
                    AutoPilotMode = true;
                    // Lands at the airport nearest the controlled object, flying at maximum speed
                    // with lights on.
                    SetNearestLandingPath(null, crtCtrlPos);
                }
                return true;
            }
        }
        return false;
    }

    protected void SetLandingPath(Runway.Approach approach, Checkpoint cpLanding = null) {
        var newPath = SetGoToPath(approach.Location, approach.Direction, false);
        // The final segment switches the chase point onto the runway approach path by its id.
        // destTransitPath keeps the approach segment so a resume can choose again at the same
        // airport.
        newPath.LastSegment.AppendModifyParams(new PathSegment.Param(PathSegment.ParamKind.ChangePath, approach.Segment.PathParent.PathId.ToString()));
        if(cpLanding != null) {
            destTransitPath = new SegProj(approach.Segment, Useful.UseWorldContainer.ConvertToWorldCont(cpLanding.Position), true);
        } else {
            destTransitPath = new SegProj(approach.Segment, Useful.UseWorldContainer.ConvertToWorldCont(approach.Location), false);
        }
    }

    /// <summary>
    /// A new pivot is the current position with a random side. Otherwise the stored pivot is reused
    /// with the stored side negated, so each refresh loops the other way.
    /// </summary>
    public virtual void SetLoiterPath(bool newLoiterPoint) {
        float sideSign;
        Vector3 centerPivot, startDirSupport;
        Vector3 startPos = transform.position;
        if (newLoiterPoint || !IsLoiterPath) {
            centerPivot = startPos;
            // Mathf.Sign returns 1 for 0, so the side is always 1 or -1.
            sideSign = Mathf.Sign(UnityEngine.Random.Range(-1f, 1f));
        } else {
            centerPivot = Useful.UseWorldContainer.ConvertToWorldSpace(destTransitPath.Location);
            sideSign = -destTransitPath.Data2;
        }
        // The climb or descent toward the pivot is limited over a 270-degree arc: R = 400 gives
        // 1885.
        float slopeDist = APTurnRadius * 270f * Mathf.Deg2Rad;
        float safeAltitudeAboveGround = GetSafeAltitude();
        float minPivotY = startPos.y - slopeDist * PathsManager.SafeMaxSlopeDown;
        float maxPivotY = startPos.y + slopeDist * PathsManager.SafeMaxSlopeUp;
        float pivotY = Useful.UseOriginY + Mathf.Max(APAltitude, safeAltitudeAboveGround);
        centerPivot.y = Mathf.Clamp(pivotY, minPivotY, maxPivotY);
        // Arrives at the pivot heading 90 degrees to the side of the current heading, without the
        // transition option.
        var newPath = SetGoToPath(centerPivot, Useful.RotateVectorInPlane90(aircraftPhys.FlatForward, sideSign), false, false);
        AddResumePathExtension(newPath);
        destTransitPath = new SegProj(null, Useful.UseWorldContainer.ConvertToWorldCont(centerPivot), false, safeAltitudeAboveGround, sideSign);
    }

    public void SetOrbitPath(Vector3 orbitPivotOnGnd, APOrbitParams orbitPrms) {
        // Clears the destination as well, so an orbit counts as none of the checkpoint, landing or
        // loiter kinds.
        DestroyTransitPath();
        Vector3 crtPos = transform.position;
        // The orbit pivot keeps the current height, clamped between GndDistMin and GndDistMax
        // above the ground point.
        Vector3 newPivotPos = new Vector3(orbitPivotOnGnd.x,
            Mathf.Clamp(crtPos.y, orbitPivotOnGnd.y + orbitPrms.GndDistMin, orbitPivotOnGnd.y + orbitPrms.GndDistMax),
            orbitPivotOnGnd.z);
        int pathId = PathsManager.TransitPathsBaseId + MissionObjectUniqueId;
        var newPath = Useful.UsePathsManager.GenerateOrbitPathEx(pathId, crtPos, transform.forward,
            newPivotPos, orbitPrms.InnerRadius, orbitPrms.OuterRadius, orbitPrms.GndDistMin, orbitPrms.SpeedLimit);
        SetTransitPath(newPath);
    }

    void FixedUpdate() {
        float dt = Time.fixedDeltaTime;
        if (dt <= 0f) {
            return;
        }

        // Queued removal runs first, so this step already falls through to inertial movement.
        if (toRemovePath) {
            SetNewPath(null);
            DestroyTransitPath();
            toRemovePath = false;
        }
        // Checked every step while armed, even when the AI is inactive. Starting a return sets
        // state 2, which stops the repeated checks.
        if (canAutoReturn == 1 && aircraftPhys.IsAirborne) {
            SetAutoReturnLanding();
        }
        if (!active) {
            DebugUpdate(Vector3.zero, null);
            return;
        }
        isGrounded = aircraftPhys.IsGrounded;

        if (chasePoint.Path != null && !aircraftPhys.IsMostlyDestroyed) {
            if (APTempSpeed < APSpeed) {
                // After a deviation lowered it, the temporary speed climbs back toward APSpeed by
                // 30 per second.
                APTempSpeed += 30f * dt;
            }
            ExecutePathFollowing(dt);
        } else {
            ExecuteInertialMovement(dt);
        }
    }

    protected virtual void ExecutePathFollowing(float dt) {
        float crtSpeed = aircraftPhys.ForwardSpeed;
        float predDeceleration = Useful.GetOutputFromGraph(crtSpeed, SpeedDecel);
        // Deviation is read before the chase point updates so that ComputeAimDirection can measure
        // how fast it changes.
        float prevDeviation = chasePoint.ProjSegmentAgent.ApproxDeviation;
        var posTarget = chasePoint.Update(dt, crtSpeed, predDeceleration, 1f);
        ComputeAimDirection(posTarget, prevDeviation, dt);
        float signSteerMotion, magnitudeSteer, directionAngle;
        ComputeSteerParams(out signSteerMotion, out magnitudeSteer, out directionAngle);
        float roll, pitch, yaw;
        bool gear;
        int absolutePitch;
        ComputeYawPitchRollGear(signSteerMotion, magnitudeSteer, out roll, out pitch, out yaw, out gear, out absolutePitch);
        float throttle, brakes;
        bool reverse;
        // Full steering halves the speed target: a magnitude of 0.6 gives 0.7. The chase point
        // gets its own factor, 1 - 0.8 * magnitude, for its next update.
        float velAlignmentFactor = 1f - 0.5f * magnitudeSteer;
        ComputeThrottleBrakesReversers(predDeceleration, velAlignmentFactor, directionAngle, out throttle, out brakes, out reverse);
        // Reversers and gear are toggled only on mismatch, and gear is never toggled
        // mid-animation.
        if (aircraftPhys.Reversers != reverse) {
            aircraftPhys.ToggleReverserState();
        }
        if (aircraftPhys.GearDown != gear && !aircraftPhys.GearAnimPlaying) {
            aircraftPhys.ToggleLandingGear();
        }
        aircraftPhys.Move(dt, roll, pitch, yaw, throttle, brakes, true, absolutePitch, 2);
        chasePoint.VelAlignmentFactor = 1f - 0.8f * magnitudeSteer;
        AvoidCollisionsAndStalls(dt);
        // Collision avoidance and the checkpoint refresh may replace the path, which takes effect
        // on the next step.
        RefreshCheckpointPath();
    }

    protected virtual void ExecuteInertialMovement(float dt) {
        float brakes = 0f;
        float pitch;
        // Throttle is kept. On the ground under autopilot the brakes are full and reversers are
        // turned off; in the air the pitch holds the flat-flight offset.
        if (isGrounded) {
            pitch = 0f;
            if (AutoPilotMode) {
                brakes = 1f;
                if (aircraftPhys.Reversers) {
                    aircraftPhys.ToggleReverserState();
                }
            }
        } else {
            pitch = FlatPitchRadians;
        }
        aircraftPhys.Move(dt, 0f, pitch, 0f, aircraftPhys.Throttle, brakes, true, 1, 2);
    }

    void ComputeAimDirection(Vector3 posTarget, float prevDeviation, float dt) {
        Vector3 crtPos = PathPivot.position;
        Vector3? posTargetFar = null;
        if (!isGrounded) {
            SegProj target0 = chasePoint.ProjSegmentAgent;
            float crtDeviation = target0.ApproxDeviation;
            float targetDist = target0.HDist;
            // A larger deviation moves the near aim point farther ahead, giving a gentler rejoin.
            float minDistAheadN = Mathf.Max(AimDistAheadMin, crtDeviation);
            SegProj target = chasePoint.GetPositionAhead(minDistAheadN);
            pathDirAhead = target.Segment.GetNormalDirection(target.RelativeLoc);
            if (!highGManeuver) {
                if (!target.Segment.PrmsIsOfKind(PathSegment.ParamKind.Runway)) {
                    Vector3 targetOffset = target.Location - crtPos;
                    Vector3 dirMinTarget = targetOffset.normalized;
                    if (Vector3.Dot(pathDirAhead, dirMinTarget) < 0.999f) {
                        // The correction points from the straight line to the target toward the
                        // path direction. At deviation 12 (= DeviationClose) outside the segment
                        // with no change, the multiplier is 1 * 12 * 0.2 = 2.4. At 80 inside,
                        // shrinking at 1 per second, it is -0.5 * 80 * 1.05 = -42.
                        Vector3 dirToPath = pathDirAhead - dirMinTarget;
                        Vector3 dirMinTargetRot = dirToPath.normalized;
                        float escapeFactor = (crtDeviation - prevDeviation) / dt;
                        float distMultiplier = chasePoint.ProjSegmentAgent.IsInside ? DeviationAllowNegative : 0f;
                        float multiplier = Mathf.InverseLerp(DeviationFar, DeviationClose, crtDeviation) * (1f + distMultiplier) - distMultiplier;
                        multiplier *= crtDeviation * Mathf.Lerp(DeviationFactorMin, DeviationFactorMax, -escapeFactor);
                        if (crtIntention == Intention.Landing) {
                            Vector3 rightDir = transform.right;
                            rightDir.y = Mathf.Abs(rightDir.y);
                            float windLatSpeed = aircraftPhys.LateralWind;
                            float windSign = Mathf.Sign(windLatSpeed);
                            // When landing, the aim is moved against the lateral wind along the
                            // right axis, with its vertical part made non-negative. For targetDist
                            // 12, wind 5 and a factor of 3, the shift is 12 * 1 * 0.5 * 3 = 18.
                            float windEffect = targetDist * Mathf.InverseLerp(DeviationFar, DeviationClose, targetDist) * windSign * Mathf.InverseLerp(0f, 10f, windLatSpeed * windSign) * DeviationWindFactor;
                            posTarget = target.Location + (dirMinTargetRot * multiplier) - rightDir * windEffect;
                        } else {
                            posTarget = target.Location + dirMinTargetRot * multiplier;
                        }
                    } else {
                        posTarget = target.Location;
                    }
                } else {
                    posTarget = target.Location;
                }
                aimDirClose = posTarget - crtPos;
                // The far aim is at AimDistAheadMed when that lies beyond the near point;
                // otherwise it equals the near aim.
                if (AimDistAheadMed > minDistAheadN) {
                    target = chasePoint.GetPositionAhead(AimDistAheadMed);
                    aimDirFar = target.Location - crtPos;
                    posTargetFar = target.Location;
                } else {
                    aimDirFar = aimDirClose;
                }
            } else {
                // In a high-G maneuver the near target is raised, and the far aim becomes the
                // scanned node with the smallest dot with the nose. The loop relies on
                // GetNodesPositionAhead advancing minDistAheadN.
                posTarget = target.Location + Vector3.up * UpOffsetHighGManeuver;
                aimDirClose = aimDirFar = posTarget - crtPos;
                float distAheadNSqrMin = float.MaxValue;
                while (minDistAheadN < AimDistAheadMax) {
                    Vector3 targetLine = chasePoint.GetNodesPositionAhead(ref minDistAheadN);
                    if(minDistAheadN > AimDistAheadMax) {
                        targetLine = chasePoint.GetPositionAhead(AimDistAheadMax).Location;
                    }
                    Vector3 dirToLine = targetLine - crtPos;
                    float dotToLine = Vector3.Dot(transform.forward, dirToLine.normalized);
                    if (distAheadNSqrMin > dotToLine) {
                        aimDirFar = dirToLine;
                        distAheadNSqrMin = dotToLine;
                        posTargetFar = targetLine;
                    }
                }
            }
        } else {
            // On the ground the chase point is aimed at directly, and the path direction is taken
            // as the current heading.
            pathDirAhead = transform.forward;
            aimDirClose = aimDirFar = posTarget - crtPos;
        }
        DebugUpdate(posTarget, posTargetFar);
    }

    /// <summary>
    /// Written by ComputeAimDirection and normalized in place by ComputeYawPitchRollGear during
    /// flight.
    /// </summary>
    Vector3 aimDirClose, aimDirFar;

    void ComputeSteerParams(out float directionSteer, out float magnitudeSteer, out float directionAngle) {
        // Wheel steering applies only on the ground or during takeoff. Its magnitude is 2 * angle
        // / pi, capped at 1: 45 degrees gives 0.5 and 90 or more gives 1.
        if (isGrounded || crtIntention == Intention.TakeOff) {
            if (aimDirClose.sqrMagnitude > MinDistThreshold) {
                Vector3 dirTarget = Useful.GetPlanarVector(aimDirClose, true);
                Vector3 crtFwd = Useful.GetPlanarVector(transform.forward, true);
                Vector3 crossSteerDir = Vector3.Cross(crtFwd, dirTarget);
                directionSteer = crossSteerDir.y < 0f ? -1 : 1;
                directionAngle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(crtFwd, dirTarget), -1f, 1f));
                magnitudeSteer = Mathf.Min(2f * directionAngle / Mathf.PI, 1f);
            } else {
                directionSteer = magnitudeSteer = directionAngle = 0f;
            }
        } else {
            directionSteer = magnitudeSteer = directionAngle = 0f;
        }
    }

    void ComputeYawPitchRollGear(float directionSteer, float magnitudeSteer, out float roll, out float pitch, out float yaw, out bool gear, out int pitchAbsolute) {
        float crtSpeed = aircraftPhys.ForwardSpeed;
        // Takeoff keeps gear down below 10 above ground. Pitch is 0 below stall speed, the mean of
        // the takeoff and optimal angles until takeoff speed and ground clearance are reached,
        // then the optimal angle. Flight starts once above the aircraft length and off a runway
        // segment.
        if (crtIntention == Intention.TakeOff) {
            float altitudeAboveGnd = aircraftPhys.GroundDist;
            gear = (altitudeAboveGnd < 10f);
            if (crtSpeed < aircraftPhys.StallSpeed) {
                pitch = 0f;
            } else if (crtSpeed < aircraftPhys.TakeOffSpeed || altitudeAboveGnd < aircraftPhys.GroundClearance) {
                pitch = -(aircraftPhys.AngleOfAttackTakeOff + aircraftPhys.AngleOfAttackOptimal) * 0.5f * Mathf.Deg2Rad;
            } else {
                pitch = -aircraftPhys.AngleOfAttackOptimal * Mathf.Deg2Rad;
            }
            pitchAbsolute = 1;
            yaw = directionSteer * magnitudeSteer;
            roll = 0f;
            if (altitudeAboveGnd > aircraftPhys.Length && !chasePoint.Segment.PrmsIsOfKind(PathSegment.ParamKind.Runway)) {
                crtIntention = Intention.Flying;
            }
            highGManeuver = false;
        } else if (isGrounded) {
            yaw = directionSteer * magnitudeSteer;
            pitch = roll = 0f;
            pitchAbsolute = 1;
            gear = true;
            // Takeoff starts when the current segment's parameters say so at the chase point's
            // position on it.
            if (chasePoint.Segment.PrmsStartTakeOff(chasePoint.RelLocSegment)) {
                OnStartTakeOff();
            }
            highGManeuver = false;
        } else {
            Vector3 crtFwdAxis = aircraftPhys.ForwardAxisAoA;
            Vector3 crtRight = aircraftPhys.FlatRight;
            Vector3 crtUpdirFwdAxis = Vector3.Cross(crtFwdAxis, crtRight);
            aimDirClose.Normalize();
            aimDirFar.Normalize();
            float dotFwdAxis;
            Vector3 aimDirNormalized;
            {
                float dotFwdAxisClose = Vector3.Dot(crtFwdAxis, aimDirClose);
                float dotFwdAxisFar = Vector3.Dot(crtFwdAxis, aimDirFar);
                // Of the near and far aims, the one farther off the forward axis (smaller dot)
                // drives the controls.
                if (dotFwdAxisClose < dotFwdAxisFar) {
                    dotFwdAxis = dotFwdAxisClose;
                    aimDirNormalized = aimDirClose;
                } else {
                    dotFwdAxis = dotFwdAxisFar;
                    aimDirNormalized = aimDirFar;
                }
            }
            // rotDir is the aim's component across the forward axis; its angle from the up axis is
            // 0 straight above and pi straight below.
            Vector3 rotDir = aimDirNormalized - crtFwdAxis * dotFwdAxis;
            float sideExtent = Vector3.Dot(crtRight, rotDir);
            float sideExtentAbsolute = Mathf.Abs(sideExtent);
            float angleRotDir = Vector3.Angle(crtUpdirFwdAxis, rotDir) * Mathf.Deg2Rad;
            float crtRollAngle = aircraftPhys.RollAngle;
            float crtRollAngleAbsolute = Mathf.Abs(crtRollAngle);
            float flatDotLimit = (crtIntention == Intention.Landing ? FlatDotLimitLanding : FlatDotLimit);
            // Wings-level steering is chosen when roll is small and the aim is nearly above or
            // barely sideways. It is also chosen when the aim is nearly below and its angle
            // exceeds the current roll by more than RollThresholdMaxAngle.
            bool needUpdirFlat = crtRollAngleAbsolute < FlatRollMinAngle && (angleRotDir < FlatRollMinAngle || sideExtentAbsolute < flatDotLimit)
                || angleRotDir > FlatRollMaxAngle && angleRotDir - crtRollAngleAbsolute > RollThresholdMaxAngle;
            if (crtIntention == Intention.Landing && needUpdirFlat) {
                // Pitch is absolute, from the angle of attack and the aim's elevation: with AoA 6
                // and an aim 3 degrees below the horizon, it is -(6 - 3) degrees in radians.
                pitch = -(aircraftPhys.AngleOfAttack - (Vector3.Angle(aimDirNormalized, Vector3.up) - 90f)) * Mathf.Deg2Rad;
                pitchAbsolute = 1;
                yaw = sideExtent * FlatYawFactor;
                roll = 0f;
                highGManeuver = false;
            } else {
                float crtDirAheadNow = Vector3.Dot(crtFwdAxis, pathDirAhead);
                if (!needUpdirFlat) {
                    // Outside flat steering, the off-axis measure is averaged with the current
                    // alignment to the path ahead.
                    dotFwdAxis = (crtDirAheadNow + dotFwdAxis) * 0.5f;
                }
                if (ForceRollAngle == 0f) {
                    float rollZone = Mathf.InverseLerp(0.04f, 0.35f, sideExtentAbsolute);
                    // Roll ramps in with sideways offset from 0.04 to 0.35. With Aggressivity 0.9
                    // the limit is 76 degrees, so an offset of 0.195 gives 38.
                    roll = Mathf.Sign(sideExtent) * rollZone * Mathf.Lerp(40f, 80f, Aggressivity) * Mathf.Deg2Rad;
                } else {
                    roll = ForceRollAngle * Mathf.Deg2Rad;
                }
                float vertSign = Vector3.Dot(rotDir, transform.up);
                float sideSign = Vector3.Dot(rotDir, transform.right);
                float prod0 = Mathf.Sign(vertSign);
                float prod1 = Mathf.Sign(sideSign);
                float dotToAngle = Mathf.Acos(Mathf.Clamp01(dotFwdAxis)) * Mathf.Rad2Deg;
                // angleOnZone scales from 0 to 1 over 0 to 10 degrees off the nose: dot 0.996 is
                // about 5.1 degrees, giving 0.51.
                float angleOnZone = Mathf.InverseLerp(0f, 10f, dotToAngle);
                vertSign *= prod0;
                if (vertSign > 1e-6f) {
                    sideSign *= prod1;
                    if (sideSign > 1e-6f) {
                        // When both components are present, the larger is scaled to angleOnZone
                        // and the smaller keeps its ratio. The pair is then rebalanced by the
                        // aircraft's yaw and pitch input effects.
                        if (vertSign > sideSign) {
                            sideSign *= angleOnZone / vertSign;
                            vertSign = angleOnZone;
                        } else {
                            vertSign *= angleOnZone / sideSign;
                            sideSign = angleOnZone;
                        }
                        float inputOnZoneV = aircraftPhys.YawInputEffect * vertSign;
                        float inputOnZoneS = aircraftPhys.PitchInputEffect * sideSign;
                        if (inputOnZoneV < inputOnZoneS && inputOnZoneS > 1e-6f) {
                            pitch = -prod0 * (inputOnZoneV / inputOnZoneS) * sideSign;
                            yaw = prod1 * sideSign;
                        } else if (inputOnZoneV > 1e-6f) {
                            pitch = -prod0 * vertSign;
                            yaw = prod1 * (inputOnZoneS / inputOnZoneV) * vertSign;
                        } else {
                            pitch = 0f;
                            yaw = 0f;
                        }
                    } else {
                        pitch = -prod0 * angleOnZone;
                        yaw = 0f;
                    }
                } else {
                    pitch = 0f;
                    yaw = prod1 * angleOnZone;
                }
                pitchAbsolute = 0;
                bool alsoHighRoll = Mathf.Abs(roll) > RollAngleHighGManeuver;
                // A high-G maneuver is flagged when the path ahead is more than about 32 degrees
                // off (dot 0.85), the pitch command is below -0.7, or the roll exceeds
                // RollAngleHighGManeuver.
                highGManeuver = crtDirAheadNow < 0.85f || pitch < -0.7f || alsoHighRoll;
            }
            if (crtIntention != Intention.Landing) {
                gear = false;
                if (chasePoint.VerifyOnFinalApproach()) {
                    OnStartLanding();
                }
            } else {
                // While landing, gear stays down once down and is lowered at or below one under
                // GearUpWarningSpeed.
                gear = aircraftPhys.GearDown || crtSpeed <= aircraftPhys.GearUpWarningSpeed - 1f;
            }
        }
        // Each step moves 70 percent of the way from the current raw yaw input toward the new
        // command.
        yaw = Mathf.Lerp(aircraftPhys.YawInputRaw, yaw, 0.7f);
    }

    void ComputeThrottleBrakesReversers(float deceleration, float velAlignmentFactor, float directionAngle, out float throttle, out float brakes, out bool reversers) {
        float crtSpeed = aircraftPhys.ForwardSpeed;
        float currentDistance = chasePoint.CurrentDistance;
        float commandedSpeed;
        float optimalLandingSpeedNow = aircraftPhys.LandingSpeedRequiredNow;
        if (crtIntention == Intention.Landing) {
            if (isGrounded) {
                if (chasePoint.VerifyAgentOnFinalApproachSegment()) {
                    commandedSpeed = optimalLandingSpeedNow;
                } else {
                    commandedSpeed = chasePoint.HasSpeedLimitOnSegment ? chasePoint.CurrentSpeedLimitOnSegment : 80f * Useful.KMHtoMS;
                }
            } else {
                commandedSpeed = (highGManeuver ? aircraftPhys.FullLiftSpeed : optimalLandingSpeedNow);
            }
        } else { // TakeOff, Flying
            commandedSpeed = APTempSpeed;
        }
        // The target combines the commanded speed, the chase point's future wanted speed and the
        // steering factor.
        float predictedSpeed = Mathf.Min(commandedSpeed, chasePoint.FutureWantedSpeed) * velAlignmentFactor;
        if (predictedSpeed <= 1e-2f && isGrounded) {
            // A ground stop is ordered when the target is near zero and the chase point is within
            // MinDistThreshold, or within twice that while behind the aircraft.
            if (currentDistance < MinDistThreshold || (currentDistance < MinDistThreshold * 2f && directionAngle >= Mathf.PI * 0.5f)) {
                throttle = 0f;
                brakes = 1f;
                reversers = crtSpeed > 1f;
                return;
            }
        }
        float PredictedDecel = (isGrounded ? deceleration * 0.8f : deceleration);
        // Gives the speed from which braking at decel reaches the target over the remaining
        // distance; decel is negative. Target 10, distance 50 and -4 give sqrt(100 + 400) = 22.4.
        // On the ground only 80 percent of the deceleration is counted.
        float speedFromDistDecel2 = Mathf.Sqrt((predictedSpeed * predictedSpeed) - (2f * currentDistance * PredictedDecel));
        float speedFromDistDecelWthVlcy = Mathf.Min(commandedSpeed, chasePoint.CurrentWantedSpeed) * velAlignmentFactor;
        if (speedFromDistDecelWthVlcy < speedFromDistDecel2) {
            speedFromDistDecel2 = speedFromDistDecelWthVlcy;
        }
        if (!isGrounded && speedFromDistDecel2 < optimalLandingSpeedNow) {
            speedFromDistDecel2 = optimalLandingSpeedNow;
        }
        float throttleNeeded;
        // Full throttle is used only when flying with no segment speed limit and Aggressivity of
        // at least 1. Otherwise a flying aircraft with excess throttle eases toward the need by
        // 0.5 percent per step.
        if (crtIntention != Intention.Flying || chasePoint.HasSpeedLimitOnSegment || Aggressivity < 1f) {
            throttleNeeded = (highGManeuver ? 1f : aircraftPhys.ComputeThrottleForSpeed(speedFromDistDecel2));
            if (crtIntention == Intention.Flying && aircraftPhys.ThrottleInput > throttleNeeded) {
                throttleNeeded = Mathf.Lerp(aircraftPhys.ThrottleInput, throttleNeeded, 0.005f);
            }
        } else {
            throttleNeeded = 1f;
        }
        if (crtSpeed >= speedFromDistDecel2) {
            // Brakes ramp over 0 to 4 of excess speed. On the ground, more than 4 over target cuts
            // throttle and engages the reversers.
            brakes = Mathf.InverseLerp(0f, 4f, crtSpeed - speedFromDistDecel2);
            if (isGrounded && crtSpeed - predictedSpeed > 4f) {
                throttle = 0f;
                reversers = true;
            } else {
                throttle = throttleNeeded;
                reversers = false;
            }
        } else {
            // Throttle rises toward 1 over a 1.5 speed deficit: 0.75 below target gives halfway.
            throttle = Mathf.Lerp(throttleNeeded, 1f, (speedFromDistDecel2 - crtSpeed) * (1f / 1.5f));
            brakes = 0f;
            reversers = false;
        }
    }

    void AvoidCollisionsAndStalls(float dt) {
        // Only transit paths are checked. After each check the remaining checked distance is set
        // to 1400 or 1800, and the next check comes once 1200 or less remains.
        if (chasePoint.PathById < PathsManager.TransitPathsBaseId) {
            return;
        }
        distCheckedForCollisions -= aircraftPhys.Velo * dt;
        if (distCheckedForCollisions > 1200f) {
            if (incHeightAfterCollision > 0f) {
                incHeightAfterCollision -= 5f;
            }
            return;
        }
        float sideWaysExtent = aircraftPhys.WingSpan * 0.75f;
        var collisionFuture = chasePoint.VerifyCollisions(sideWaysExtent, sideWaysExtent * 0.25f, distCheckedForCollisions, 1800f);
        if (collisionFuture.HasCollided) {
            // Each detection adds 20 of clearance up to 200. vertBand maps 20 to 120 of it onto 0
            // to 1, blending speed toward full-lift speed and the turn radius toward 0.4 R: at 70,
            // the radius is 0.7 R.
            incHeightAfterCollision = Mathf.Min(incHeightAfterCollision + 20f, 200f);
            float vertBand = Mathf.InverseLerp(20f, 120f, incHeightAfterCollision);
            Vector3 upDir = Vector3.up * (sideWaysExtent * 4f + incHeightAfterCollision);
            Vector3 segmDir = collisionFuture.DirSegment;
            // A capsule cast downward from 4000 above, spanning 1000 along the segment, finds the
            // terrain under the way ahead.
            Vector3 posStartSegm = collisionFuture.PosOnSegment + Vector3.up * 4000f;
            Vector3 posStarSegmAhead = posStartSegm + segmDir * 1000f;
            if (segmDir.y < 0f) {
                segmDir = Useful.GetPlanarVector(segmDir, true);
            }
            Vector3 endPos;
            RaycastHit hitInfo;
            if (Physics.CapsuleCast(posStartSegm, posStarSegmAhead, sideWaysExtent, Vector3.down, out hitInfo, 4000f + sideWaysExtent, Useful.MaskEnviro, QueryTriggerInteraction.Ignore)) {
                posStarSegmAhead = hitInfo.point + upDir;
                posStartSegm = collisionFuture.PosOnSegment + upDir;
                // If terrain ahead is higher, the target levels off at that height no more than
                // 150 ahead; otherwise it sits above the hit point.
                if (posStarSegmAhead.y > posStartSegm.y) {
                    posStartSegm.y = posStarSegmAhead.y;
                    float distAhead = (posStarSegmAhead - posStartSegm).magnitude;
                    if (distAhead > 150f) {
                        distAhead = 150f;
                    }
                    endPos = posStartSegm + segmDir * distAhead;
                } else {
                    endPos = posStarSegmAhead;
                }
            } else {
                endPos = collisionFuture.PosOnSegment + segmDir * 150f + upDir;
            }
            APTempSpeed = Mathf.Lerp(APSpeed, aircraftPhys.FullLiftSpeed, vertBand);
            APTempTurnRadius = Mathf.Lerp(APTurnRadius, APTurnRadius * 0.4f, vertBand);
            Vector3 startPos = transform.position;
            Vector3 startDir = aircraftPhys.VeloNorm;
            Vector3 offsetPos = endPos - startPos;
            float offsetHeight = offsetPos.y;
            float dist = Useful.GetPlanarVector(offsetPos).magnitude;
            float slopeCoef = GetUsableSlopeCoef(startPos.y + offsetHeight);
            // Horizontal distance needed to climb at the safe slope, plus the distance to level
            // out.
            float altitudeSlopeDist = offsetHeight / PathsManager.SafeMaxSlopeUp + PathsManager.ComputeDistToFlat(startDir, APTempTurnRadius, slopeCoef);
            APTempAltitude = aircraftPhys.Altitude + offsetHeight;
            SetSafeAltitude(APTempAltitude);
            // Too little room to climb: speed is capped at gear-warning speed and a spiral starts.
            // Its side comes from which of the two 1800-long probes at plus and minus MaxTurn hit
            // farther away, and its size grows with vertBand.
            if (dist < altitudeSlopeDist) {
                APTempSpeed = Mathf.Min(APTempSpeed, aircraftPhys.GearUpWarningSpeed);
                Vector3 flatStartDir = Useful.GetPlanarVector(startDir, true);
                Vector3 sideRayDir;
                float hitDistL, hitDistR;
                sideRayDir = Useful.RotateVectorInPlane(flatStartDir, -MaxTurn);
                if (Physics.Raycast(startPos, sideRayDir, out hitInfo, 1800f, Useful.MaskEnviro, QueryTriggerInteraction.Ignore)) {
                    hitDistR = hitInfo.distance;
                } else {
                    hitDistR = 1800f;
                }
                sideRayDir = Useful.RotateVectorInPlane(flatStartDir, MaxTurn);
                if (Physics.Raycast(startPos, sideRayDir, out hitInfo, 1800f, Useful.MaskEnviro, QueryTriggerInteraction.Ignore)) {
                    hitDistL = hitInfo.distance;
                } else {
                    hitDistL = 1800f;
                }
                float sideSign = Mathf.Lerp(0.1f, 0.35f, vertBand);
                SetParametricPath(hitDistR > hitDistL ? -sideSign : sideSign, 1f);
            } else {
                {
                    // For checkpoint and loiter destinations, the deviation heads toward the
                    // destination at the raised safe altitude; otherwise it follows the collision
                    // segment's heading.
                    if (destTransitPath != null && destTransitPath.Segment == null) {
                        segmDir = Useful.UseWorldContainer.ConvertToWorldSpace(destTransitPath.Location) - startPos;
                        APTempAltitude = GetSafeAltitude();
                    }
                    APTempHeading = Useful.GetVectorHeading(segmDir);
                    // The deviation turn path is limited to the distance to the target plus 50.
                    SetParametricPath(0f, dist + 50f);
                }
            }
        } else {
            // With no collision, a slow and steep climb abandons the deviation and checks again
            // after 200 more of flight; otherwise after 600.
            if (aircraftPhys.ForwardSpeed < aircraftPhys.LandingSpeedRequiredNow && aircraftPhys.VeloNorm.y > APSafeSlopeCoef * PathsManager.SafeMaxSlopeUp) {
                OnResumePath();
                distCheckedForCollisions = 1400f;
            } else {
                distCheckedForCollisions = 1800f;
            }
        }
    }

    /// <summary>
    /// Only raises the stored safe altitude, so repeated detections keep the highest clearance.
    /// </summary>
    void SetSafeAltitude(float altitudeAboveCollision) {
        if (destTransitPath != null && destTransitPath.Data1 < altitudeAboveCollision) {
            destTransitPath.Data1 = altitudeAboveCollision;
        }
    }
    /// <summary>
    /// Returns the stored safe altitude when positive and either no location is given (zero) or the
    /// location matches the destination horizontally; otherwise 0.
    /// </summary>
    float GetSafeAltitude(Vector3 loc = default(Vector3)) {
        if (destTransitPath != null) {
            float maxSafeAltitude = destTransitPath.Data1;
            if (maxSafeAltitude > 0f) {
                if (loc != Vector3.zero) {
                    Vector3 destLoc3 = Useful.UseWorldContainer.ConvertToWorldSpace(destTransitPath.Location);
                    if (Mathf.Approximately(loc.x, destLoc3.x) && Mathf.Approximately(loc.z, destLoc3.z)) {
                        return maxSafeAltitude;
                    }
                } else {
                    return maxSafeAltitude;
                }
            }
        }
        return 0f;
    }

    float GetUsableSlopeCoef(float nextAltitudeWS) {
        float crtAltitude = transform.position.y;
        // Climbs of more than 1 blend the slope coefficient by speed between landing and full-lift
        // speed: halfway gives 0.8 with the defaults 0.6 and 1.
        if (nextAltitudeWS > crtAltitude + 1f) {
            float zone = Mathf.InverseLerp(aircraftPhys.LandingSpeed, aircraftPhys.FullLiftSpeed, aircraftPhys.ForwardSpeed);
            return Mathf.Lerp(APSafeSlopeCoef, APSlopeCoef, zone);
        }
        return APSlopeCoef;
    }

    void DebugUpdate(Vector3 posTarget, Vector3? posTargetFar) {
        if (DebugShowChasePoint != 0 && debugChasePoint != null) {
            if (!active) {
                // Hiding happens once per deactivation; the -1 state skips it on later steps.
                if (DebugShowChasePoint == 1) {
                    debugChasePoint.gameObject.SetActive(false);
                    debugChasePointFar.gameObject.SetActive(false);
                    if (debugLinesParent != null) {
                        foreach (Transform seg in debugLinesParent) {
                            seg.gameObject.SetActive(false);
                        }
                    }
                    DebugShowChasePoint = -1;
                }
                return;
            }
            DebugShowChasePoint = 1;
            debugChasePoint.gameObject.SetActive(true);
            debugChasePoint.position = posTarget;
            if (posTargetFar != null) {
                debugChasePointFar.position = posTargetFar.Value;
                debugChasePointFar.gameObject.SetActive(true);
            } else {
                debugChasePointFar.gameObject.SetActive(false);
            }
            if (debugLinesParent != null) {
                int curSection = 0;
                // Children are laid out from the last segment in the span backward, three per
                // segment (start, middle, end). Leftover children are hidden.
                var crtSegment = chasePoint.SegmentsSpan.Last;
                foreach (Transform seg in debugLinesParent) {
                    if (crtSegment != null) {
                        var pathSeg = crtSegment.Value;
                        float sectionLength;
                        Vector3 centerPos, pointDir;
                        if (curSection == 2) {
                            sectionLength = pathSeg.EndLength * 0.5f;
                            pointDir = pathSeg.PointEnd.Forward;
                            centerPos = pathSeg.PointEnd.Position - pointDir * sectionLength;
                            crtSegment = crtSegment.Previous;
                            curSection = 0;
                        } else {
                            if (curSection == 0) {
                                sectionLength = pathSeg.StartLength * 0.5f;
                                pointDir = pathSeg.PointStart.Forward;
                                centerPos = pathSeg.PointStart.Position + pointDir * sectionLength;
                            } else {
                                sectionLength = pathSeg.MidLengthHalf;
                                pointDir = pathSeg.Forward;
                                centerPos = pathSeg.Position;
                            }
                            curSection++;
                        }
                        seg.position = centerPos;
                        seg.rotation = Quaternion.LookRotation(pointDir);
                        // LookRotation points Z along the direction; turning 90 degrees about the
                        // right axis brings local Y onto it, the axis scaled by the section
                        // length.
                        seg.RotateAround(centerPos, seg.right, 90f);
                        Useful.ChangeTransformLocalScale(seg, Useful.ElemName.Y, sectionLength);
                        seg.gameObject.SetActive(true);
                    } else {
                        seg.gameObject.SetActive(false);
                    }
                }
            }
        }
    }
    Transform debugChasePoint = null;
    Transform debugChasePointFar = null;
    Transform debugLinesParent = null;

    /// <summary>
    /// Each entry is (upper speed bound in km/h, measured forward acceleration).
    /// TempMeasureDecelerations fills y with the running average for that speed band.
    /// </summary>
    public Vector2[] TestSpeedDecel;
    Useful.Averager[] averageDecels = null;
    void TempMeasureDecelerations(float dt) {
        // Measuring starts only once brakes are fully applied. The averagers are then created and
        // kept.
        if (averageDecels == null) {
            if (aircraftPhys.BrakesInput < 1f) {
                return;
            }
            averageDecels = new Useful.Averager[TestSpeedDecel.Length];
            for (int i = averageDecels.Length - 1; i >= 0; --i) {
                averageDecels[i] = new Useful.Averager();
            }
        }
        float speedKmh = aircraftPhys.ForwardSpeed * Useful.MStoKMH;
        float acc = Vector3.Dot(aircraftPhys.Acceleration, aircraftPhys.Forward);
        if (speedKmh > 0.1f) {
            for (int i = 0; i < TestSpeedDecel.Length; i++) {
                float speedNext = TestSpeedDecel[i].x;
                // Each sample goes to the first band whose upper bound is at or above the current
                // speed.
                if (speedKmh <= speedNext) {
                    averageDecels[i].AddDataPoint(acc);
                    TestSpeedDecel[i].y = averageDecels[i].CrtAverage;
                    break;
                }
            }
        }
    }
    enum Intention {
        Landing,
        TakeOff,
        Flying,
        /// <summary>
        /// Undefined marks that no intention is known yet, so Start chooses one from ground
        /// distance.
        /// </summary>
        Undefined = 255
    }
}
