/*
 * Builds the missions manager and fills it. It creates the unlock list with costs, the glider as
 * the first prefab and vehicle, the built-in and tutorial missions, and then the other builders'
 * missions, concatenated in a fixed order. Last, it registers one shared checkpoint layout under
 * each tutorial's code. MsObject, NewMission and NewReward are the small constructors the mission
 * builders use. Later code indexes Prefabs by position, so a prefab argument of 0 means the
 * glider.
 */
using UnityEngine;

// The missions manager and its missions: "MENU" (first), "VIEWER", "FREE-FLIGHT" and three tutorials
// with rewards (wings and the unlock of the next one) and unlock costs; those a reward unlocks start NotSet, as the game moves them.
public static partial class Scene
{
	static MissionsManager Missions()
	{
		var mng = Add<MissionsManager>("MissionsManager", null);
		Transform t = mng.transform;
		mng.CpHighlight = Obj("CpHighlight", t, false);
		mng.TempMissionObject = Obj("TempMissionObject", t);
		mng.LocatorHelper = Obj("LocatorHelper", t).transform;
		// The first two ids match the unlockId given to T-02 and T-03 below. The costs are 150,
		// 400 and 500.
		mng.Unlocks = new[] {
			new UnlockAcquisition { Description = "Tutorial 2", UniqueId = "UNLOCK-T-02", Cost = 150 },
			new UnlockAcquisition { Description = "Tutorial 3", UniqueId = "UNLOCK-T-03", Cost = 400 },
			new UnlockAcquisition { Description = "In person", UniqueId = mng.InPersonUnlockId, Cost = 500 } };
		mng.Prefabs = new[] { new MissionsManager.PrefabData { Name = "Glider", AssetName = "Aircraft/Glider", TypePrefab = MissionsManager.PrefabType.Aircraft } };
		Prefab("Aircraft/Glider", Plane("Glider", Vector3.zero, 0f));
		mng.VehiclesPrep = new[] { new MissionsManager.VehiclePrepPrms { NamePrefabData = "Glider", PivotAboveGnd = 1.8f, SetInMotionParams = "250", Liveries = new string[0] } };
		// Reward parameters list the wings first, then any mission to unlock. "100; T-02" gives
		// 100 wings and names T-02. The Complete_In values 180 and 240 are the three and four
		// minutes of the descriptions.
		mng.Missions = new[] {
			NewMission(t, Mission.UniqueIdMenuMission, "Menu", LockState.Unlocked),
			NewMission(t, Mission.UniqueIdViewer, "Aircraft viewer", LockState.Unlocked),
			NewMission(t, Mission.UniqueIdFreeFlight, "Free flight", LockState.NotSet),
			NewMission(t, "T-01", "First Take-off", LockState.Unlocked, null,
				NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "100; T-02"),
				NewReward("Complete in 3 minutes", Mission.Reward.TypeCondition.Complete_In, "180", "50"),
				NewReward("Reach all checkpoints", Mission.Reward.TypeCondition.Reach_All_Checkpoints, "", "50")),
			NewMission(t, "T-02", "Landing", LockState.NotSet, "UNLOCK-T-02",
				NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "150; T-03"),
				NewReward("Complete in 4 minutes", Mission.Reward.TypeCondition.Complete_In, "240", "75")),
			NewMission(t, "T-03", "Round the Island", LockState.NotSet, "UNLOCK-T-03",
				NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "200; " + Mission.UniqueIdFreeFlight)) };
		mng.Missions[0].MissionObjects.Add(MsObject(0, "MenuAircraft", 0, "0; 1.8; 0 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0"));
		mng.Missions[1].MissionObjects.Add(MsObject(0, "Glider", 0, "0; 1.8; 0 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0"));
		// Indices 3 to 5 are T-01, T-02 and T-03. Free flight, at index 2, gets no object here.
		for (int i = 3; i < 6; i++) mng.Missions[i].MissionObjects.Add(MsObject(0, "Glider", 0, "0; 1.8; -950 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0"));
		// Each builder's missions are appended after the ones already in the array, in this call
		// order.
		mng.Missions = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(mng.Missions, CheckpointMissions(mng)));
		mng.Missions = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(mng.Missions, FlightMissions(mng)));
		mng.Missions = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(mng.Missions, WorldMissions(mng)));
		mng.Missions = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(mng.Missions, GroundMissions(mng)));
		mng.Missions = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(mng.Missions, DamageMissions(mng)));
		mng.Missions = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(mng.Missions, AIMissions(mng)));
		mng.Missions = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(mng.Missions, CargoMissions(mng)));
		mng.Missions = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(mng.Missions, ModMissions(mng)));
		TutorialCheckpoints(mng);
		return mng;
	}

	// The tutorials' plan, from the runway threshold: take off, fly through two rings over the runway, land and stop on its far half.
	static void TutorialCheckpoints(MissionsManager mng)
	{
		Transform cps = Obj("Tutorial", null).transform;
		// Ring 1 is at height 13, 150 before the origin; ring 2 is at height 15 over it; the
		// landing zone follows at z 500.
		Checkpoint ring = Cp(cps, mng.PrefabCheckpointNormal, 2, Cp(cps, mng.PrefabCheckpointNormal, 1, null, new Vector3(0f, 13f, -150f)), new Vector3(0f, 15f, 0f));
		var runway = (CheckpointLanding)Cp(cps, mng.PrefabCheckpointLanding, 3, ring, new Vector3(0f, 0f, 500f));
		runway.SetLength(1000f);
		runway.SetWidth(40f);
		// The same layout object is registered three times, once under each tutorial's code.
		foreach (string code in new[] { "T-01", "T-02", "T-03" }) Prefab("Missions/" + code, cps.gameObject);
	}

	// A mission object: an instance of manager.Prefabs[prefab] at a location, with parameters (type, value pairs).
	static Mission.MsObj MsObject(int id, string description, int prefab, string location, params object[] prms)
	{
		var o = new Mission.MsObj(id, description, prefab) { LocationString = location };
		// Parameters are read in type-value pairs, so (UserControlled, "0", SetInFlight, "300")
		// adds two. An odd count runs past the array's end.
		for (int i = 0; i < prms.Length; i += 2) o.Params.Add(new Mission.MsParam((Mission.MsTypeParam)prms[i], (string)prms[i + 1]));
		return o;
	}

	static Mission NewMission(Transform parent, string code, string title, LockState lockState, string unlockId = null, params Mission.Reward[] rewards)
	{
		var m = Add<Mission>(code, parent);
		m.MissionCode = code;
		m.MissionTitle = title;
		m.MissionBriefing = title + ": fly as briefed.";
		m.LockStatus = lockState;
		// A null unlockId gives an empty array, not null.
		m.UnlocksIds = unlockId != null ? new[] { unlockId } : new string[0];
		m.Rewards = rewards;
		// Only missions with rewards get the three-step plan, so the menu, viewer and free flight
		// missions get none.
		if (rewards.Length > 0)
			m.MissionPlan = new[] { new Mission.PlanSteps { Text = "Take off" }, new Mission.PlanSteps { Text = "Fly through the checkpoints" },
				new Mission.PlanSteps { Text = "Land on the runway" } };
		return m;
	}

	static Mission.Reward NewReward(string description, Mission.Reward.TypeCondition conditions, string condParams, string rewardParams)
	{
		return new Mission.Reward { Description = description, Conditions = conditions, CondParams = condParams, RewardParams = rewardParams };
	}
}
