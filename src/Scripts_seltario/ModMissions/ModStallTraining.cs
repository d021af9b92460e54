/*
 * Teaches stall entry and recovery through a list of checkpoint series handled one at a time. The
 * first line of mission data gives a speed threshold in km/h and a starting speed. Each later line
 * gives a series: stall checkpoint, recover checkpoint, initial distance, maximum climb slope and
 * start delay. For the front series, the stall checkpoint is kept ahead of and above the aircraft
 * and drawn nearer as speed falls or angle of attack rises, until the aircraft stalls. A
 * checkpoint notification then clears it, and the recover checkpoint is placed along the velocity
 * until the stall ends and the series is dropped. When no series remain, a short timer triggers
 * the current checkpoint to finish.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModStallTraining : ModMission {

    // ===============================
    // Public
    // ===============================
    public float DistModifyPosStallCP = 300.0f;
    /// <summary>
    /// Distance at or beyond which no extra climb is added; the climb reaches its full amount at
    /// DistModifyPosStallCP.
    /// </summary>
    public float DistRaisePosStallCP = 500.0f;
    public float SlopeVIncStallCP = 0.2f;
    public float LerpModifyPosStallCP = 0.1f;
    /// <summary>
    /// Threshold speed in m/s, filled from the mission data rather than the Inspector.
    /// </summary>
    [HideInInspector] public float SpeedModifyPosStallCP;
    // ===============================
    // Private
    // ===============================
    private Mission mission;
    private AircraftPhysics aircraft;
    private List<StallCheckpointSeries> series;
    private PanelGame gamePanel;
    /// <summary>
    /// Which recover message was last shown (0 none, 1 or 2), so each message is shown only when it
    /// changes.
    /// </summary>
    private int messageRecover;
    private float finishTimer = 3.0f;
    /// <summary>
    /// Set on application quit so OnDestroy skips unregistering from the mission during shutdown.
    /// </summary>
    private bool suppressDestroyOnAppQuit = false;

    // ===============================
    // Methods
    // ===============================
    public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo)
    {
        //Store here the mission
        this.mission = mission;

        //Grab my mod prop
        int idxParam =
            mo.FindParam(Mission.MsTypeParam.ModMissionData);
        if (idxParam < 0) {
            enabled = false;
            return;
        }
        //Store reference of missions elements
        aircraft = mission.GetControllableOfPhysType(PhysTypeSystem.Aircraft).PhysSystem as AircraftPhysics;
        Mission.MsParam param = mo.Params[idxParam];
        List<string> lines = param.SplitMultilineValues();
        string[] prms = param.SplitValues(lines[0]);
        // For example, 180 km/h becomes 50 m/s.
        SpeedModifyPosStallCP = Useful.TryParseFloat(prms[0]) * 0.2777778f; //Convert from km/h to m/s

        //Set initial aircraft speed
        aircraft.SetWantedSpeed(Useful.TryParseFloat(prms[1]), 0.02f, true);

        //Read series
        series = new List<StallCheckpointSeries>(lines.Count - 1);
        for (int i = 1; i < lines.Count; i++) {
            prms = param.SplitValues(lines[i]);
            // Series are kept in file order and only series[0] is ever updated.
            series.Add(new StallCheckpointSeries(mission, prms));
        }

        //Prepare Panel
        gamePanel = Useful.UseGamePanel;

        //Listen to checkpoint events
        mission.AddCheckpointListener(ChangedChekpointNotification);
    }

    void OnApplicationQuit() {
        suppressDestroyOnAppQuit = true;
    }

    void OnDestroy()
    {
        //Skip when the application is quitting
        if (suppressDestroyOnAppQuit) {
            return;
        }

        //Stop listening to checkpoint events
        mission.RemoveCheckpointListener(ChangedChekpointNotification);
    }

    void Update() {
        float timeStep = Time.deltaTime;

        //Check series status, finish whether is over
        if (series.Count == 0) {
            //Hack: On the last series where the last checkpoint disappears once reached and there's no further ones,
            //wait a little time until finishing the mission to not hurt player
            finishTimer -= timeStep;
            // The 3 s default counts down from when the last series is removed.
            if (finishTimer <= 0.0f) {
                CheckpointTrigger firtCP = mission.FirstCrtCheckpoint as CheckpointTrigger;
                if (firtCP != null) { //Sanity check
                    firtCP.Trigger = CheckpointTrigger.TriggerType.ExternalReached;
                }
            }
            return;
        }

        //Update current series
        StatusSeries status = series[0].UpdateCPPositions(this, timeStep);
        if (status == StatusSeries.InitializedNow) {
            gamePanel.MsgDisplay.ShowMessage("INDUCE STALL", "Aim at the checkpoint and follow it until the aircraft stalls.", 9000.0f);
        }
        else if (status == StatusSeries.ChasingRecover) {
            // For example, with stall speed 40 m/s, 25 m/s is above 20 and picks message 1, while
            // 15 m/s picks message 2.
            int recoverMsg = aircraft.ForwardSpeed > aircraft.StallSpeed * 0.5f ? 1 : 2;
            if (messageRecover != recoverMsg) {
                string msg = recoverMsg == 1 ?
                    "Point the aircraft downward toward the vector to recover from stall." :
                    "Wait until the falling speed increases, then point the aircraft toward the vector to exit stall.";
                gamePanel.MsgDisplay.ShowMessage("RECOVER FROM STALL", msg, 9000.0f);
                messageRecover = recoverMsg;
            }
        }
        else if (status == StatusSeries.OutOfStall) {
            // Removing the finished series makes the next one current on the following frame.
            series.RemoveAt(0);
            gamePanel.MsgDisplay.HideMessage();
        }
    }

    // ===============================
    // Events
    // ===============================
    void ChangedChekpointNotification(Checkpoint cp) {
        if (series.Count > 0) {
            StallCheckpointSeries sr = series[0];
            // Reaching the current stall checkpoint switches its series to the recover phase, and
            // the reset lets the recover message show again.
            if (sr.StallCP == cp) {
                sr.StallCP = null;
                messageRecover = 0;
            }
        }
    }

    // ===============================
    // Nested
    // ===============================
    enum StatusSeries {
        /// <summary>
        /// Values returned by UpdateCPPositions to tell Update which message, if any, to show.
        /// </summary>
        NotInitialized      = 0,
        InitializedNow      = 1,
        ChasingStall        = 2,
        ChasingRecover      = 3,
        OutOfStall          = 4,
    }

    sealed class StallCheckpointSeries {
        public CheckpointNormal StallCP;
        public CheckpointTrigger RecoverCP;
        /// <summary>
        /// The sign acts as a flag: it is negated at initialization and made positive again on the
        /// first frame it is applied.
        /// </summary>
        public float InitialDist;
        public float SlopeVComp;
        public float TimerStart;

        /// <summary>
        /// Stays zero until initialization, which IsInitialized tests.
        /// </summary>
        float distMin;

        public StallCheckpointSeries(Mission mission, string[] prms) {
            // The as casts give null if an index names a checkpoint of another type.
            StallCP = mission.GetCheckpoint(Useful.TryParseInt(prms[0])) as CheckpointNormal;
            RecoverCP = mission.GetCheckpoint(Useful.TryParseInt(prms[1])) as CheckpointTrigger;
            InitialDist = Useful.TryParseFloat(prms[2]);
            SlopeVComp = Useful.TryParseFloat(prms[3]);
            TimerStart = Useful.TryParseFloat(prms[4]);
            StallCP.SetMarkerObject(mission.MissionsMng.PrefabRouteStall);
        }

        bool IsInitialized {
            get { return distMin > 0.0f; }
        }

        public StatusSeries UpdateCPPositions(ModStallTraining mod, float dt) {
            AircraftPhysics aircraft = mod.aircraft;
            StatusSeries newSatus = StatusSeries.ChasingStall;

            //Init
            if (!IsInitialized) {
                // Initialization is deferred, returning NotInitialized, while FlatForward.y is
                // approximately 1.
                if (Mathf.Approximately(aircraft.FlatForward.y, 1.0f)) {
                    return StatusSeries.NotInitialized;
                }
                InitialDist = -InitialDist;
                // Closest distance the stall checkpoint is drawn to: its extent plus half the
                // aircraft length.
                distMin = StallCP.MaxExtent + aircraft.Length * 0.5f;
                newSatus = StatusSeries.InitializedNow;
            }
            
            //Chase initially until stall
            if (StallCP != null) {
                if (!aircraft.IsStalling) {
                    Transform tStall = StallCP.transform;
                    Vector3 vPosAircraft = aircraft.Position;
                    Vector3 vDirAircraftForw = aircraft.Forward;

                    //How to proyect the stall checkpoint
                    float lerpCP = Mathf.Max(
                        Mathf.InverseLerp(mod.SpeedModifyPosStallCP, aircraft.StallSpeed, aircraft.ForwardSpeed),
                        Mathf.InverseLerp(aircraft.AngleOfAttackTakeOff, aircraft.AngleOfAttackMax, aircraft.AngleOfAttack));
                    float distCP;
                    // With lerp 0.5 and distMin 10, distCP is Lerp(300, 10, 0.5) = 155 m, but only
                    // after TimerStart runs out.
                    if (lerpCP > 0.0f && TimerStart <= 0.0f) {
                        //Most exigent mode
                        distCP = Mathf.Lerp(mod.DistModifyPosStallCP, distMin, lerpCP);
                    } else {
                        //This time will delay detection until proper initialization
                        TimerStart -= dt;
                        // The first frame places the checkpoint at InitialDist. Later frames keep
                        // its current distance but never nearer than DistModifyPosStallCP.
                        if (InitialDist < 0.0f) {
                            InitialDist = -InitialDist;
                            distCP = InitialDist;
                        } else {
                            distCP = Mathf.Max((tStall.position - vPosAircraft).magnitude, mod.DistModifyPosStallCP);
                        }
                    }
                    
                    //Make comp of Y rise by distance CP
                    float lerpRaise = Mathf.InverseLerp(mod.DistRaisePosStallCP, mod.DistModifyPosStallCP, distCP);
                    // With defaults, 300 m or less gives lerpRaise 1 and adds 0.2 to forward y,
                    // and 500 m or more adds nothing, clamped to 0..SlopeVComp.
                    vDirAircraftForw.y = Mathf.Clamp(lerpRaise * mod.SlopeVIncStallCP + vDirAircraftForw.y, 0.0f, SlopeVComp);
                    vDirAircraftForw.Normalize();

                    //Modify CP positions
                    tStall.position = Vector3.Lerp(tStall.position, vPosAircraft + vDirAircraftForw * distCP, mod.LerpModifyPosStallCP);
                    // Faces the checkpoint along the line from the aircraft to it.
                    tStall.rotation = Quaternion.LookRotation(tStall.position - vPosAircraft);
                }
                //When already stalled, collect status
                else {
                    // Marking it collected leads to the checkpoint notification that clears
                    // StallCP.
                    StallCP.IsCollected = Checkpoint.Collected.Yes;
                }
            }
            //If stall already chased, chase recover until out of stall
            else {
                // Kept 1600 m ahead along the direction of travel while the aircraft is still
                // stalling.
                RecoverCP.transform.position = aircraft.Position + aircraft.VeloNorm * 1600.0f;
                if (!aircraft.IsStalling) {
                    // Leaving the stall fires the recover checkpoint and ends this series.
                    RecoverCP.Trigger = CheckpointTrigger.TriggerType.ExternalReached;
                    return StatusSeries.OutOfStall;
                } else {
                    newSatus = StatusSeries.ChasingRecover;
                }
            }

            return newSatus;
        }
    }
}
