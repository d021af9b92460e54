/*
 * Holds the mission list, the unlock catalogue and the prefab and vehicle tables, and runs each
 * mission from start to end. StartNewMission tears down the current mission and prepares the one
 * found by code. UpdateMissionStatus advances the timer and flown distance each frame. The
 * checkpoint, exclusion-zone and mission-over handlers decide how a run ends. The wings balance
 * lives in three fields that store the value plus ValAditiva; the getters, AddW, RemW and the
 * Encode/Decode helpers add or remove that offset, and Awake shifts unlock costs and the skip fee
 * once. A won mission goes through ChangeMissionLockStatus, which claims rewards, credits or
 * charges wings, cascades unlocks, refreshes the UI and saves one status byte per mission.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Used as a container for mission play area, references to a mission segment prefab and world variable properties.<br/>
/// Contains the methods to start and stop missions.<para/>
/// Most of the game's state system is attached to this: flow of missions, flow of play session, rewards and unlocks.
/// </summary>
public class MissionsManager : MonoBehaviour
{
	// the additive value kept on top of every wings value stored inside this class
	// values exchanged with the outside are converted with EncodeExternalW()/DecodeExternalW()
	private const int ValAditiva = 317692;

	/// <summary>
	/// Shared by all instances and reused on every call of GetMissionProgressInfo, so callers get
	/// the same array back and the next call overwrites its contents.
	/// </summary>
	private static string[] ProgressInfoStrings = new string[3];

	[Space(6)]
	public bool ResetFunds;
	public bool ResetMissionsStats;
	public bool AllMissionsUnlocked;
    /// <summary>
    /// When set, CheckSavedUnlockStatus deletes the PlayerPrefs key of each unlock that is not yet
    /// owned before checking it, so purchases stored there are forgotten.
    /// </summary>
    public bool ResetSavedUnlocks;
    public bool EditorShowMissionObjects;

    [Space(6)]
	public Mission[] Missions;

	[Space(6)]
	public UnlockAcquisition[] Unlocks;

    /// <summary>
    /// Added on top of the purchased amount by ResetToPurW; it is kept as a plain number, without
    /// ValAditiva.
    /// </summary>
    public int DefaultStartFunds = 200;
    /// <summary>
    /// Awake adds ValAditiva to this field, so after startup it is read only through
    /// GetSkipMissionFeeW.
    /// </summary>
    public int SkipMissionFee = 100;
    /// <summary>
    /// A mission whose MissionCode equals this string is skipped by DecodeMissionsStats, so its
    /// saved status byte is not applied.
    /// </summary>
    public string ResetMissionStats = String.Empty;

    [Space(6)]
    public PrefabData[] Prefabs;
    [Space(6)]
    public VehiclePrepPrms[] VehiclesPrep;

    // the template prefabs for all possible checkpoints
    [Space(6)]
    public GameObject PrefabCheckpointNormal, PrefabCheckpointLanding, PrefabCheckpointTrigger, 
                      PrefabCheckpointDamage, PrefabCheckpointFree, PrefabCheckpointFlag;

    [Space(3)]
    public GameObject PrefabRouteStop, PrefabRouteFinishNormal,
                      PrefabRouteFinishLandingStop, PrefabRouteFinishLandingSlow, PrefabRouteStall;

    [Space(3)]
    public GameObject CpHighlight;

    [Space(6)]
    public int FreeFlightWeatherPresetId;
    [Space(3)]
    public string InPersonUnlockId = "FREE-FLIGHT-IN-PERSON";


    [Space(6)]
    public UIManager UIMng;
	public FollowCams Cams;

    [Space(6)]
    public CheckpointTrigger MarkerCP;

	[Space(6)]
    public GameObject TempMissionObject;
    [HideInInspector]
	public string NameTempMissionObject;
    public Transform LocatorHelper;

    [HideInInspector]
    public Mission CrtMission;
    /// <summary>
    /// The highlight's X scale captured in Awake. SetCheckpointHighlight multiplies it by each
    /// checkpoint's Scale after reparenting, so the highlight size follows the checkpoint's size.
    /// </summary>
    private float scaleCpHighlight;

    [Space(6)]
    public bool EditorShowMissionParams = true;

    /// <summary>
    /// A handler for checkpoints changed notification.<br/>
    /// 'cp' is the just reached checkpoint, 'nextCps' are future checkpoints that are reachable from it.
    /// </summary>
    [HideInInspector]
    public event DelegateOnCheckpoints OnCheckpointsEvent;

    /// <summary>
    /// Current, total and purchased wings, each stored with ValAditiva added. valCurenta is what
    /// can be spent; RemW lowers only this one, leaving total and purchased untouched.
    /// </summary>
    int valCurenta, valTotala, valCumparata;

    /// <summary>
    /// OnMissionOver sets this once. The frame, checkpoint, exclusion and end handlers return early
    /// while it is non-zero, so a run ends only once. StartNewMission resets it to 0.
    /// </summary>
    public int MissionOver { get; private set; } // 0-running, 1-success, -1-failure
    public float TimerMission { get; private set; } // in-game seconds
    public int NumCheckpointsReached { get; private set; }
    public int NumCheckpointsMissed { get; private set; }
    public float DistanceFlown { get; private set; }

    public float Param01Mission { get; set; }
    public float Param02Mission { get; set; }

    /// <summary>
    /// Index i holds the wings credited from the mission's reward i in the latest win or skip;
    /// StartNewMission clears all three.
    /// </summary>
    [HideInInspector]
    public int[] LatestEarnings = new int[3];
    public int LatestEarningsTotal {
        get { return LatestEarnings[0] + LatestEarnings[1] + LatestEarnings[2]; }
    }

    /// <summary>
    /// Registers this manager in Useful, then adds ValAditiva to each unlock cost and to the skip
    /// fee. Every later DecodeExternalW of those values assumes the offset was applied exactly
    /// once, here.
    /// </summary>
    private void Awake()
    {
        Useful.UseMissionsMng = this;
        scaleCpHighlight = CpHighlight.transform.localScale.x;

        foreach (UnlockAcquisition ua in Unlocks)
            ua.Cost += ValAditiva;

        SkipMissionFee += ValAditiva;
    }

	/// <summary>
	/// Lets each mission bind to this manager and the cameras, then makes the first mission
	/// current. Missions needs at least one entry, or the indexing below throws.
	/// </summary>
	public void OneTimeInit()
	{
        NameTempMissionObject = TempMissionObject.name;

        for (int i = 0; i < Missions.Length; i++)
            Missions[i].OneTimeInit(this, Cams);

		// set default mission
		CrtMission = Missions[0];
    }

    #region Wings methods
    /// <summary>
    /// Loads the current, total and purchased counts from plain values, adding the offset to each.
    /// </summary>
    public void ResetInitialW(int cW, int tW, int pW)
    {
        valCurenta = cW + ValAditiva;
        valTotala = tW + ValAditiva;
        valCumparata = pW + ValAditiva;
    }
    public int GetCrtNumW() { return valCurenta - ValAditiva; }
    public int GetTotNumW() { return valTotala - ValAditiva; }
    public int GetPurNumW() { return valCumparata - ValAditiva; }
    /// <summary>
    /// Restarts the balance from the purchased amount. pW is first raised to at least the stored
    /// purchased count, then current and total become pW plus DefaultStartFunds. Example: stored
    /// purchased 50, pW 30 and DefaultStartFunds 200 give pW 50, current and total 250, and
    /// purchased 50.
    /// </summary>
    public void ResetToPurW(int pW)
    {
        pW = Mathf.Max(pW, valCumparata - ValAditiva);
        valCurenta = valTotala = pW + DefaultStartFunds + ValAditiva;
        valCumparata = pW + ValAditiva;
        UIMng.SetNumWings(pW + DefaultStartFunds, pW + DefaultStartFunds, pW);
    }
    /// <summary>
    /// Adds w to current and total, and to purchased as well when p is true, then pushes all three
    /// plain values to the UI. A zero amount skips both the change and the UI refresh. Returns the
    /// plain current balance.
    /// </summary>
    public int AddW(int w, bool p = false)
    {
        if (w != 0)
        {
            valCurenta += w;
            valTotala += w;
            if (p) valCumparata += w;
            UIMng.SetNumWings(valCurenta - ValAditiva, valTotala - ValAditiva, valCumparata - ValAditiva);
        }
        return valCurenta - ValAditiva;
    }

    /// <summary>
    /// Lowers only the current balance; the UI receives -1 for total and purchased, leaving them as
    /// shown. Callers compare GetCrtNumW() with the cost before calling, since the balance is not
    /// bounded here.
    /// </summary>
    public int RemW(int w)
    {
        valCurenta -= w;
        UIMng.SetNumWings(valCurenta - ValAditiva, -1, -1);
        return valCurenta - ValAditiva;
    }

    /// <summary>
    /// Strips the offset that Awake added to SkipMissionFee.
    /// </summary>
    public int GetSkipMissionFeeW() { return SkipMissionFee - ValAditiva; }

    /// <summary>
    /// Converts a plain amount to the stored form; DecodeExternalW reverses it, so a round trip
    /// returns the input.
    /// </summary>
    public int EncodeExternalW(int uncodedW)
    {
        return uncodedW + ValAditiva;
    }

    public int DecodeExternalW(int codedW)
    {
        return codedW - ValAditiva;
    }

    #endregion

    #region Owned unlocks methods

    /// <summary>
    /// Returns the first unlock whose UniqueId matches, or null when none does.
    /// </summary>
    public UnlockAcquisition FindUnlock(string uniqueId)
    {
        return Array.Find(Unlocks, (ua) => ua.UniqueId == uniqueId);
    }

    /// <summary>
    /// Same lookup, but also yields the cost as a plain amount; the cost is 0 when the id is not
    /// found.
    /// </summary>
    public UnlockAcquisition FindUnlock(string uniqueId, out int cost)
    {
        UnlockAcquisition ua = FindUnlock(uniqueId);
        cost = ua != null ? DecodeExternalW(ua.Cost) : 0;
        return ua;
    }
    #endregion

    #region Save/Load backend methods
    /// <summary>
    /// Packs one status byte per mission in array order. The saved layout therefore depends on the
    /// order of Missions, and DecodeMissionsStats reads it back by the same index.
    /// </summary>
    public byte[] EncodeMissionsStats()
    {
        int nm = this.Missions.Length;
        byte[] ms = new byte[nm];

        for (int i = 0; i < nm; i++)
            ms[i] = Missions[i].EncodeMissionStatus();

        return ms;
    }

    /// <summary>
    /// Restores statuses by index, then replays the rewards of missions already at CanGoNext so the
    /// unlocks they grant are rebuilt. With null input, every mission is set from status value 3
    /// instead.
    /// </summary>
    public void DecodeMissionsStats(byte[] missionsStats)
    {
        if (missionsStats != null)
        {
            // Indexes missionsStats by mission position, so the saved array has to be at least as
            // long as Missions.
            for (int i = 0, im = Missions.Length; i < im; i++)
                if (Missions[i].MissionCode != ResetMissionStats)
                    Missions[i].DecodeMissionStatus(missionsStats[i]);

            // for CanGoNext type we also need to process rewards (but not new wings)
            foreach (Mission m in Missions)
            {
                // Only missions already completed in the save have rewards worth replaying.
                if (m.LockStatus != LockState.CanGoNext)
                    continue;
                
                int addedW;
                for (int i = 0, im = m.Rewards.Length; i < im; i++)
                {
                    Mission.Reward r = m.Rewards[i];
                    // addedW is discarded, so loading rebuilds unlocks without crediting any
                    // wings.
                    string[] unlockIds = r.ClaimRewardAndUnlocks(out addedW, true);
                    if (unlockIds != null)
                    {
                        foreach (string ui in unlockIds)
                        {
                            Mission mu = FindMission(ui);
                            if (mu != null)
                            {
                                // A non-free-flight mission reached by a reward only leaves
                                // NotSet: Locked if it has an unlock cost, Unlocked otherwise, and
                                // existing saved states are kept. A free-flight mission is
                                // unlocked only when the reward was won.
                                if (mu.TypeOfMission != Mission.TypeGameplay.FreeFlight)
                                {
                                    if (mu.LockStatus == LockState.NotSet)
                                        mu.LockStatus = (mu.UnlockCost > 0) ? LockState.Locked : LockState.Unlocked;
                                }
                                else if (r.IsWon)
                                    mu.LockStatus = LockState.Unlocked;
                            }
                            else
                            {
                                // Ids that are not missions are unlock items. With useCost false
                                // their cost counts as 0, so a won reward unlocks them while the
                                // balance is not negative.
                                if (r.IsWon)
                                    ChangeUnlockStatus(ui, false);
                            }
                        }
                    }
                }
            }
        }
        else
            for (int i = 0, im = Missions.Length; i < im; i++)
                Missions[i].DecodeMissionStatus(3);
    }
    #endregion

    #region Lock/owning status action methods
    /// <param name="user0Passed1Next2">0-by user, 1-when mission played(AutoUnlock), 2-received as unlock with mission</param>
    /// <returns>-1-no action was taken, completed; 1-locked,away; 2-unlocked; 3-unlocked playing; 4-unlocked skipping; 5-can fly again</returns>
    public int ChangeMissionLockStatus(Mission mission, int user0Passed1Next2)
    {
        // result stays -1 when nothing changes. Examples: a Locked mission the player cannot
        // afford, a mission with a set status reached in mode 2, or a skip request without enough
        // wings.
        int result = -1;

        LockState ls = mission.LockStatus;
        // A mission seen for the first time is only classified, whatever the mode: Locked with
        // result 1 if it has an unlock cost, otherwise Unlocked with result 2.
        if (ls == LockState.NotSet)
        {
            mission.LockStatus = (mission.UnlockCost > 0 ? LockState.Locked : LockState.Unlocked);
            result = (mission.UnlockCost > 0 ? 1 : 2);
        }
        else
        {
            // Mode 2 changes nothing once the status is set; only modes 0 and 1 can buy, win or
            // skip.
            if (user0Passed1Next2 < 2)
            {
                if (ls == LockState.Locked)
                {
                    int cost = mission.UnlockCost;
                    // Buying requires the full UnlockCost. The mission's own UnlocksIds items are
                    // unlocked without charge alongside it, then the cost is removed.
                    if (GetCrtNumW() >= cost)
                    {
                        mission.LockStatus = LockState.Unlocked;

                        foreach (string unlockId in mission.UnlocksIds)
                        {
                            UnlockAcquisition ua = FindUnlock(unlockId);
                            if (ua != null)
                                if (ua.LockStatus != LockState.Unlocked)
                                    ua.LockStatus = LockState.Unlocked;
                        }

                        RemW(cost);
                        result = 2;
                    }
                }
                else
                {
                    // Here the mission is already Unlocked or CanGoNext. Mode 1 means it was just
                    // won by playing, and mode 0 means the player pays SkipFee to pass it.
                    bool skipping = false;
                    if (user0Passed1Next2 == 1)
                        result = 3; // unlocked at playing
                    else
                    {
                        int cost = mission.SkipFee;
                        if (GetCrtNumW() >= cost)
                        {
                            RemW(cost);
                            skipping = true;
                            result = 4; // unlocked skipping
                        }
                    }

                    if (result > 0)
                    {
                        mission.LockStatus = LockState.CanGoNext;

                        int addedW = 0, objW;
                        for (int i = 0, im = mission.Rewards.Length; i < im; i++)
                        {
                            Mission.Reward r = mission.Rewards[i];
                            // A reward counts only when its claim returns a non-null id array, and
                            // when skipping only reward 0 counts. Example: claims giving 50, 30
                            // and 20 wings add 100 after a played win but 50 after a skip.
                            string[] unlockIds = r.ClaimRewardAndUnlocks(out objW, skipping);
                            if (unlockIds != null)
                            {
                                if (!skipping || i == 0)
                                {
                                    addedW += objW;
                                    LatestEarnings[i] = objW;

                                    foreach (string ui in unlockIds)
                                    {
                                        Mission mu = FindMission(ui);
                                        if (mu != null)
                                            ChangeMissionLockStatus(mu, 2);
                                        else
                                            ChangeUnlockStatus(ui, true);
                                    }
                                }
                            }
                        } // for rewards

                        // The counted reward wings are credited in one call after the loop; AddW
                        // does nothing when the sum is 0.
                        AddW(addedW);
                    }
                }
            }
        }

        if (result > 0)
        {
            // Modes 1 and 2 refresh the menu: a free-flight mission is added to it, while any
            // other mission has its status info redrawn.
            if (user0Passed1Next2 > 0)
            {
                if (mission.TypeOfMission != Mission.TypeGameplay.FreeFlight)
                {
                    // refresh lock status for a single mission, from inside mission description
                    UIMng.MissionsMenu.RefreshMissionStatusInfo(mission, true);
                }
                else
                {
                    // add free-flight to menu
                    UIMng.UnlockFreeFlight();
                }
            }

            // Only modes 0 and 1 save, so a chain of mode 2 calls ends up in the single save made
            // by the outer call.
            if (user0Passed1Next2 < 2)
            {
                // save status
                UIMng.MissionsMenu.SaveMissionsStats(EncodeMissionsStats(), false);
            }
        }
            
        return result;
    }

    /// <summary> 
    /// 1-locked,away(can't afford); 2-unlocked; 3-unlocked from save; 4-can afford now after playing </br> 
    /// MUST NOT have "AllMissionsUnlocked"
    /// </summary>
    public ActionUnlock ChangeUnlockStatus(string unlockId, bool useCost = true)
    {
        // With useCost false the cost is 0, so a NotSet item is unlocked outright and a Locked one
        // is unlocked without a charge. Items already unlocked, and ids absent from Unlocks,
        // report Unlocked with no change.
        UnlockAcquisition ua = FindUnlock(unlockId);
        if (ua != null)
        {
            LockState ls = ua.LockStatus;
            int cost = useCost ? DecodeExternalW(ua.Cost) : 0;

            if (ls == LockState.NotSet)
            {
                if (cost > 0)
                {
                    ua.LockStatus = LockState.Locked;
                    return ActionUnlock.LockedFromAway;
                }
                else
                {
                    ua.LockStatus = LockState.Unlocked;
                    return ActionUnlock.Unlocked;
                }
            }
            else if (ls == LockState.Locked)
            {
                if (GetCrtNumW() >= cost)
                {
                    ua.LockStatus = LockState.Unlocked;
                    RemW(cost);
                    return ActionUnlock.UnlockedForCost;
                }
                else
                    return ActionUnlock.LockedCantAfford;
            }
            else
                return ActionUnlock.Unlocked;
        }
        else
            return ActionUnlock.Unlocked;
    }

    /// <summary>
    /// NOT counting money in or using "AllMissionsUnlocked" or mission's LockState.NotSet unlocks
    /// </summary>
    public ActionUnlock CheckSavedUnlockStatus(string unlockId, bool unlockNow)
    {
        // Ownership here is kept in PlayerPrefs under the item's UniqueId, apart from the mission
        // save bytes. A stored key marks the item as owned, and a purchase writes the key with
        // value 1. Unknown ids report Unlocked.
        UnlockAcquisition ua = FindUnlock(unlockId);
        if (ua != null)
        {
            // Relies on the LockState ordering: any state at or above Unlocked counts as owned.
            if (ua.LockStatus >= LockState.Unlocked)
                return ActionUnlock.Unlocked;
            else
            {
                if (ResetSavedUnlocks)
                    PlayerPrefs.DeleteKey(ua.UniqueId);

                if (PlayerPrefs.HasKey(ua.UniqueId))
                {
                    ua.LockStatus = LockState.Unlocked;
                    return ActionUnlock.Unlocked;
                }
                else
                {
                    if (unlockNow)
                    {
                        // The stored cost is decoded from its offset form before it is compared
                        // with the plain balance.
                        int cost = DecodeExternalW(ua.Cost);
                        if (GetCrtNumW() >= cost)
                        {
                            PlayerPrefs.SetInt(ua.UniqueId, 1);
                            ua.LockStatus = LockState.Unlocked;
                            RemW(cost);
                            return ActionUnlock.UnlockedForCost;
                        }
                        else
                            return ActionUnlock.LockedCantAfford;
                    }
                    else
                        return ActionUnlock.Locked;
                }
            }
        }
        else
            return ActionUnlock.Unlocked;
    }
    #endregion

    #region Find collections elements & action methods

    /// <summary>
    /// Matches either the Name or the AssetName, and returns -1 when neither is found.
    /// </summary>
    public int FindPrefabIdx(string namePrefabData)
    {
        return Array.FindIndex(Prefabs, (pd) => pd.Name == namePrefabData || pd.AssetName == namePrefabData);
    }

    /// <summary>
    /// Returns null when no entry has that prefab name.
    /// </summary>
    public VehiclePrepPrms FindVehiclePrep(string nameVehicle)
    {
        return Array.Find(VehiclesPrep, (vpp) => vpp.NamePrefabData == nameVehicle);
    }

    /// <summary>
    /// Search is done by mission code, according to fullCode bool
    /// </summary>
    public Mission FindMission(string missionCode, bool fullCode = true)
    {
        // With fullCode false the first mission whose code contains the text wins, so a short
        // fragment can match a mission listed earlier than the one meant.
        if (fullCode)
            return Array.Find(Missions, (m) => m.MissionCode == missionCode);
        else
            return Array.Find(Missions, (m) => m.MissionCode.Contains(missionCode));
    }

    /// <summary>
    /// Searching based on mission reference, not on code
    /// </summary>
    public int FindMissionIdx(Mission mission = null)
    {
        // A null argument means the current mission. The comparison is by reference, and -1 means
        // the mission is not in Missions.
        if (mission == null)
            mission = CrtMission;

        return Array.FindIndex(Missions, (m) => m == mission);
    }

    /// <summary>
    /// Function is started by calling starter.StartCoroutine(StartNewMission(missionCode)) 
    /// </summary>
    public IEnumerator StartNewMission(string newMissionCode)
    {
        // get screen dimmer up:
        UIMng.Step0BlackScreen();
        // Yields one frame after raising the dimmer, so it is drawn before the teardown starts.
        yield return null;

        // clean up - will destroy... hasta la vista:
        UIMng.Step1CleanupForNewMission();
        CrtMission.CleanupAfterMission();

        // wait for all to take effect
        float waitForFixedUpdate = Time.fixedTime + Time.fixedDeltaTime;
        // Keeps yielding frames until fixedTime moves past one fixed step, so the destruction and
        // a physics step happen before the next stage. Example: starting at fixedTime 10.00 with a
        // 0.02 step, the loop exits at 10.04.
        do { yield return null; } while (waitForFixedUpdate >= Time.fixedTime);

        // reset flags and mission vars:
        MissionOver = 0;
        TimerMission = 0.0f;
        NumCheckpointsReached = 0;
        NumCheckpointsMissed = 0;
        DistanceFlown = 0.0f;
        Param01Mission = Param02Mission = 0.0f;
        LatestEarnings[0] = LatestEarnings[1] = LatestEarnings[2] = 0;
        CpHighlight.SetActive(false);

        // prepare new mission:
        CrtMission = FindMission(newMissionCode);
        CrtMission.PrepareBeforeMission(); // will instantiate new and destroy old mission

        // wait for all to take effect
        waitForFixedUpdate = Time.fixedTime + Time.fixedDeltaTime;
        do { yield return null; } while (waitForFixedUpdate >= Time.fixedTime);

        // attach UI buttons and transporter prior to setting up the mission
        UIMng.Step2AttachUIToMission(CrtMission);

        // wait for UI stuff to register
        waitForFixedUpdate = Time.fixedTime + Time.fixedDeltaTime;
        do { yield return null; } while (waitForFixedUpdate >= Time.fixedTime);

        // and start as a new mission - SetPosition will start cameras automatically
        Mission.TypeGameplay typeMission = CrtMission.TypeOfMission;
        // Menu and Viewer missions start without the in-game UI.
        bool inGame = typeMission != Mission.TypeGameplay.Menu && typeMission != Mission.TypeGameplay.Viewer;
        UIMng.Step3StartNewMission(inGame);

        // clean up assets, as frmids/jetmaterial+grass+ropes fails to clean up
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Checks condition for mission to end including gathering mission-checking parameters
    /// </summary>
    public void UpdateMissionStatus()
    {
        // Stops accumulating once the mission has ended, freezing the timer and distance shown
        // afterwards.
        if (MissionOver != 0)
            return;

        float dT = Time.deltaTime;
        TimerMission += dT;

        Mission m = CrtMission;
        Mission.TypeGameplay mt = m.TypeOfMission;
        if (mt == Mission.TypeGameplay.FreeFlight)
        {
            // Distance grows only while the aircraft is more than 2 units above the ground and not
            // stalling, integrating forward speed over frame time. Example: 40 units per second
            // for 0.5 s adds 20.
            AircraftPhysics ap = (m.GetControllableOfPhysType(PhysTypeSystem.Aircraft).PhysSystem as AircraftPhysics);
            if (ap != null)
            {
                if (ap.GroundDist > 2.0f && !ap.IsStalling)
                    DistanceFlown += ap.ForwardSpeed * dT;
            }
        }
    }

    public string[] GetMissionProgressInfo(int textType)
    {
        Mission m = CrtMission;
        Mission.TypeGameplay mt = m.TypeOfMission;
        // A textType up to 2 fills the row labels, and larger values fill the current values for
        // the same rows, so the two results line up index by index.
        if (textType <= 2)
        {
            if (mt == Mission.TypeGameplay.FreeFlight)
            {
                ProgressInfoStrings[0] = "TIME";
                ProgressInfoStrings[1] = "DISTANCE FLOWN";
                ProgressInfoStrings[2] = string.Empty;
            }
            else
            {
                ProgressInfoStrings[0] = "LEVEL TIME";
                if (mt == Mission.TypeGameplay.Route)
                {
                    ProgressInfoStrings[1] = "CHECKPOINTS REACHED";
                    ProgressInfoStrings[2] = "CHECKPOINTS MISSED";
                }
                else if (mt == Mission.TypeGameplay.EmergencyLanding)
                {
                    ProgressInfoStrings[1] = "DISTANCE TO LOCATION";
                    ProgressInfoStrings[2] = string.Empty;
                }
                else if (mt == Mission.TypeGameplay.Flags)
                {
                    ProgressInfoStrings[1] = "FLAGS COLLECTED";
                    ProgressInfoStrings[2] = "FLAGS REMAINING";
                }
                else if (mt == Mission.TypeGameplay.Follow)
                {
                    ProgressInfoStrings[1] = "ROUTE PROGRESS";
                    ProgressInfoStrings[2] = "NEAR FLYING PERCENT";
                }
                else
                    ProgressInfoStrings[1] = ProgressInfoStrings[2] = string.Empty;
            }
        }
        else if (mt == Mission.TypeGameplay.FreeFlight)
        {
            ProgressInfoStrings[0] = Useful.TimeStringSec(TimerMission);
            // Free-flight distance is converted and labelled with argument false and shown with
            // one decimal; the emergency-landing row uses true and shows no decimals.
            float distance = DistanceFlown * Useful.GetDistanceConversion(false);
            ProgressInfoStrings[1] = String.Format("{0:F1} {1}", 
                                                   distance, Useful.GetDistanceUnitString(false, Useful.UnitsStandard.None));
            ProgressInfoStrings[2] = string.Empty;
        }
        else
        {
            ProgressInfoStrings[0] = Useful.TimeStringSec(TimerMission);
            if (mt == Mission.TypeGameplay.Route)
            {
                ProgressInfoStrings[1] = String.Format("{0} / {1}", NumCheckpointsReached, m.NumCheckpoints);
                ProgressInfoStrings[2] = NumCheckpointsMissed.ToString();
            }
            else if (mt == Mission.TypeGameplay.EmergencyLanding)
            {
                float distance = Param01Mission * Useful.GetDistanceConversion(true);
                ProgressInfoStrings[1] = String.Format("{0:F0} {1}", distance, Useful.GetDistanceUnitString(true, Useful.UnitsStandard.None));
                ProgressInfoStrings[2] = string.Empty;
            }
            else if (mt == Mission.TypeGameplay.Flags)
            {
                ProgressInfoStrings[1] = String.Format("{0} / {1}", NumCheckpointsReached, m.NumCheckpoints);
                // Remaining flags are the checkpoint total minus those reached. Example: 12 total
                // and 5 reached shows "5 / 12" and "7".
                ProgressInfoStrings[2] = (m.NumCheckpoints - NumCheckpointsReached).ToString();
            }
            else if (mt == Mission.TypeGameplay.Follow)
            {
                // Both parameters are shown as whole percentages, so 0.456 appears as "46%".
                ProgressInfoStrings[1] = String.Format("{0:F0}%", Param01Mission * 100.0f);
                ProgressInfoStrings[2] = String.Format("{0:F0}%", Param02Mission * 100.0f);
            }
            else
                ProgressInfoStrings[1] = ProgressInfoStrings[2] = string.Empty;
        }

        return ProgressInfoStrings;
    }

    public void SetCheckpointHighlight(Checkpoint cp, bool enable = true)
    {
        // Moves the single highlight object under the checkpoint, centred, aligned and scaled by
        // the checkpoint's Scale. Disabling acts only while it is still attached to that
        // checkpoint, so clearing an older checkpoint does not hide the highlight already moved to
        // a newer one.
        if (enable)
        {
            Transform t = CpHighlight.transform;
            t.parent = cp.transform;
            t.localPosition = Vector3.zero;
            t.localEulerAngles = Vector3.zero;
            t.localScale = Vector3.one * scaleCpHighlight * cp.Scale;
            CpHighlight.SetActive(true);
        }
        else
        {
            if (CpHighlight.transform.parent == cp.transform)
            {
                CpHighlight.SetActive(false);
                // Reparented back under this manager so it is not destroyed together with the
                // checkpoint.
                CpHighlight.transform.parent = this.transform;
            }
        }
    }

    /// <summary>
    /// A handler for the event sent by Checkpoint when we collect it or pass over it
    /// </summary>
    public void OnCheckpoint(Checkpoint cp, ArrayR<Checkpoint> nextCps, bool addMarkers = true, bool react = true)
    {
        // Events arriving after the mission ended are ignored entirely, including marker updates
        // and listeners.
        if (MissionOver != 0)
            return;

        PanelGame panelGame = UIMng.GamePanel;

        if (cp != null)
        {
            string message, speaker;
            float msgLen;
            // With react false nothing is counted or shown for cp, and msgLen -1 makes the first
            // next checkpoint supply the message.
            if (react)
            {
                WarningsDisplay wd = panelGame.WarnDisplay;
                // Silent checkpoints change no counters and raise no warning.
                if (!cp.IsSilent)
                {
                    if (cp.IsCollected == Checkpoint.Collected.Yes)
                    {
                        NumCheckpointsReached++;
                        wd.OnDisplayWarning(WarningsDisplay.WarnType.CheckpointReached);
                    }
                    else
                    {
                        NumCheckpointsMissed++;
                        wd.OnDisplayWarning(WarningsDisplay.WarnType.CheckpointMissed);
                    }
                }

                msgLen = cp.GetMessageText(true, out message, out speaker);
            }
            else
            {
                message = speaker = null;
                msgLen = -1.0f;
            }

            if (CrtMission.TypeOfMission != Mission.TypeGameplay.FreeFlight)
            {
                // Outside free flight, a checkpoint with no next checkpoints ends the mission as a
                // success, passing the speaker as the end message. Otherwise a zero length with no
                // text and no speaker hides the message, and a negative length falls back to the
                // first next checkpoint's text.
                if (nextCps.Count > 0)
                {
                    if (msgLen == 0.0f && message == null && speaker == null)
                        panelGame.MsgDisplay.HideMessage(true);
                    else
                    {
                        if (msgLen < 0.0f)
                            msgLen = nextCps[0].GetMessageText(false, out message, out speaker);
                        panelGame.MsgDisplay.ShowMessage(message, speaker, msgLen);
                    }
                }
                else
                    OnMissionOver(true, speaker, false);
            }
        }

        MarkersDisplay mkd = panelGame.MarkDisplay;
        // With addMarkers the checkpoint markers are rebuilt from the non-silent next checkpoints;
        // otherwise only cp's own marker is removed.
        if (addMarkers)
        {
            mkd.RemoveAllMarkersOfType(MarkersDisplay.TargetType.Checkpoint);
            foreach (Checkpoint newCp in nextCps)
                if (!newCp.IsSilent)
                    mkd.AddMarker(newCp); 
        }
        else
            mkd.RemoveMarker(cp);

        // Listeners receive the same arguments after the UI work; cp can be null when a call only
        // refreshes the markers.
        if (OnCheckpointsEvent != null)
            OnCheckpointsEvent(cp, nextCps);
    }

    public void OnEnteringExclusionZone(Vector3 center, float sqRadiusWarn, float sqRadiusStop)
    {
        if (MissionOver != 0)
            return;

        Transform ccTransform = CrtMission.CrtControllable.transform;
        Vector3 position = ccTransform.position;

        // Measures the distance in the plane through Useful.GetPlanarVector2D and compares squared
        // values, so no square root is needed. Example: radii 100 and 50 are passed as 10000 and
        // 2500, and an offset of (30, 40) gives 2500, which is not below 2500, so only a warning
        // shows.
        Vector2 vector2obj = Useful.GetPlanarVector2D(center - position, false);
        float sqDist = vector2obj.sqrMagnitude;

        if (sqDist < sqRadiusWarn)
        {
            // Inside the stop radius the mission fails and goes straight to pause through
            // UIMng.OnPause, skipping the end screen.
            if (sqDist < sqRadiusStop)
                OnMissionOver(false, "ENTERED THE EXCLUSION ZONE", false, true);
            else
                UIMng.GamePanel.WarnDisplay.OnDisplayWarning(WarningsDisplay.WarnType.ExclusionZone);
        }
    }

    /// <summary>
    /// A handler for the event sent by Checkpoint when we finish mission
    /// </summary>
    public void OnMissionOver(bool success, string msg, bool playSound = false, bool directToMenu = false)
    {
        // The first call sets MissionOver, and any later call returns here, so the end logic runs
        // once per mission.
        if (MissionOver != 0)
            return;

        string msgVictory;
        PanelGame panelGame = UIMng.GamePanel;
        PanelGame.UIMode uiMode;
        Mission crtMission = CrtMission;
        if (success)
        {
            MissionOver = 1;
            msgVictory = "LEVEL COMPLETED";
            uiMode = PanelGame.UIMode.EndSuccess;
            // Rewards are checked against this run's time and checkpoint count before mode 1 of
            // ChangeMissionLockStatus claims them, credits wings and saves.
            crtMission.CheckRewardsWon(TimerMission, NumCheckpointsReached);
            ChangeMissionLockStatus(crtMission, 1);
        }
        else
        {
            MissionOver = -1;
            msgVictory = (crtMission.TypeOfMission != Mission.TypeGameplay.FreeFlight) ? "LEVEL FAILED" : "FREE-FLIGHT ENDED";
            uiMode = PanelGame.UIMode.EndFailure;
        }

        // Unless the mission goes straight to the menu, the controllable is disabled and the end
        // message is shown with float.MaxValue as its length, keeping it up.
        if (!directToMenu)
        {
            crtMission.CrtControllable.DisableOnMissionEnded();

            panelGame.EnableDisableGameUI(uiMode);
            panelGame.MsgDisplay.ShowMessage(msgVictory, msg, float.MaxValue);

            if (playSound)
                panelGame.WarnDisplay.OnDisplayWarning((success ? WarningsDisplay.WarnType.Success 
                                                        : WarningsDisplay.WarnType.Failure));
        }
        else
            UIMng.OnPause();
	}
	#endregion

    #region typedef
    [Serializable]
    public struct PrefabData
    {
		public string Name;
		public string AssetName;
        public PrefabType TypePrefab;
		public Color DescriptionColor;

		/// <summary>
		/// An entry without a Name counts as empty; Empty is the default value, whose Name is null.
		/// </summary>
		public bool IsEmpty { get { return String.IsNullOrEmpty(Name); } }

		public static PrefabData Empty = new PrefabData();
	}

	[Serializable]
    public enum PrefabType : byte
	{
        Misc = 0,
        Aircraft = 1,
        Person = 2,
        Vehicle = 3,
        Path = 4,
        CargoItem = 5,
		Mod = 100,
		Exisitng = 160
	}

	[HideInInspector]
    public delegate void DelegateOnCheckpoints(Checkpoint cp, ArrayR<Checkpoint> nextCps);

    [Serializable]
    public sealed class VehiclePrepPrms
    {
        public string NamePrefabData;
        public float Length;
        public float PivotAboveGnd;
        public string SetInMotionParams;
        public Vector3 PivotPersonLocal;
        public Vector3 PivotCargoLocal;
        public float CargoMaxLongitude, CargoMinLongitude;
        public int OtherDoorOpenInitially;
        public string[] Liveries;
        public Cockpit.ScreensPreset[] ScreensPresets;

        /// <summary>
        /// Usable cargo length between the two longitude limits. Example: limits 2.5 and -1.0 give
        /// 3.5.
        /// </summary>
        public float CargoSpace { get { return CargoMaxLongitude - CargoMinLongitude; } }

        /// <summary>
        /// Without next, returns the in-use preset for the pivot, or null if none is in use. With
        /// next, the in-use preset is cleared and the entry right after it is marked in use if it
        /// has the same pivot; otherwise null is returned and the following call restarts from the
        /// first match. Example: with presets A and B, repeated calls cycle A, B, null, A. Presets
        /// of one pivot must be adjacent, because only the next array entry is checked.
        /// </summary>
        public Cockpit.ScreensPreset GetCockpitScreenPreset(Cockpit.HUDPivot pivotType, bool next = false)
        {
            Cockpit.ScreensPreset sp = null;
            for (int i = 0; i < ScreensPresets.Length; i++)
            {
                Cockpit.ScreensPreset spTest = ScreensPresets[i];
                if (spTest.PivotType != pivotType)
                    continue;

                if (sp == null)
                    sp = spTest;

                if (spTest.InUse)
                {
                    if (next)
                    {
                        i++;
                        spTest.InUse = false;
                        spTest = null;
                        if (i < ScreensPresets.Length && ScreensPresets[i].PivotType == pivotType)
                        {
                            spTest = ScreensPresets[i];
                            spTest.InUse = true;
                        }
                    }

                    return spTest;
                }
            }

            if (next && sp != null)
            {
                sp.InUse = true;
                return sp;
            }
            else
                return null;
        }

        /// <summary>
        /// crt is the 1-based position of the in-use preset among those with the pivot, or 0 if
        /// none; total counts them. Example: presets A, B and C with B in use give 2 and 3.
        /// </summary>
        public void GetUsedCockpitScreenPreset(Cockpit.HUDPivot pivotType, out int crt, out int total)
        {
            crt = total = 0;
            foreach (Cockpit.ScreensPreset sp in ScreensPresets)
            {
                if (sp.PivotType != pivotType)
                    continue;

                total += 1;
                if (sp.InUse)
                    crt = total;
            }
        }
    }
    #endregion
}
