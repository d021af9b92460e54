using System.Linq;
using UnityEngine;

// Mission mods and trainings (G5-G12): the mods' prefabs (PrefabType.Mod) and the missions whose data they read.
public static partial class Scene
{
	public const int FollowPathId = 4020;

	static Mission[] ModMissions(MissionsManager mng)
	{
		Transform t = mng.transform;
		int emergency = ModPrefab(mng, "EmergencyLanding", Obj("ModEmergencyLanding", null).AddComponent<ModEmergencyLanding>());

		Mission el = NewMission(t, "M-EMERG", "Engine Out", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "60"),
			NewReward("Stop within 400 m of the field", Mission.Reward.TypeCondition.Special1, "400", "40"));
		el.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 6; -1100 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0",
			Mission.MsTypeParam.SetInFlight, "200"));
		el.MissionObjects.Add(MsObject(1, "Mod", emergency, "", Mission.MsTypeParam.ModMissionData, "0; 1"));
		Transform cps = Obj("M-EMERG", null).transform;
		((CheckpointTrigger)Cp(cps, mng.PrefabCheckpointTrigger, 1, null, new Vector3(0f, 0f, -600f))).Trigger = CheckpointTrigger.TriggerType.LandedAnywhere;
		Prefab("Missions/M-EMERG", cps.gameObject);

		// rings turning about the flight path; rings kept at the craft's height (down to their floor above the ground) until it lands
		int anim = ModPrefab(mng, "CheckpointsAnim", Obj("ModCheckpointsAnim", null).AddComponent<ModCheckpointsAnim>());
		var glideMod = Obj("ModCheckpointsGlide", null).AddComponent<ModCheckpointsGlide>();
		glideMod.StationaryLayers = LayerMask.GetMask(Useful.TerrainsLayerName, Useful.RunwayLayerName);
		int glide = ModPrefab(mng, "CheckpointsGlide", glideMod);
		Mission moving = NewMission(t, "M-ANIM", "Spinning Rings", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "50"));
		moving.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 300; -250 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0",
			Mission.MsTypeParam.SetInFlight, "300"));
		Vector3 c = Glide(0f, 300f);
		moving.MissionObjects.Add(MsObject(1, "Mod", anim, "", Mission.MsTypeParam.ModMissionData,
			string.Format(System.Globalization.CultureInfo.InvariantCulture, "1; 90; 0; {0}; {1}; 90; 0; 0", c.y, c.z)));
		cps = Obj("M-ANIM", null).transform;
		Cp(cps, mng.PrefabCheckpointNormal, 2, Cp(cps, mng.PrefabCheckpointNormal, 1, null, c + new Vector3(6f, 0f, 0f)), Glide(0f, 600f));
		Prefab("Missions/M-ANIM", cps.gameObject);

		Mission glider = NewMission(t, "M-GLIDE", "Low Pass", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "50"));
		glider.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 40; -1700 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0",
			Mission.MsTypeParam.SetInFlight, "250"));
		glider.MissionObjects.Add(MsObject(1, "Mod", glide, ""));
		cps = Obj("M-GLIDE", null).transform;
		Checkpoint ring = null;
		for (int i = 1; i <= 3; i++) ring = Cp(cps, mng.PrefabCheckpointNormal, i, ring, new Vector3(0f, 200f, i < 3 ? -1700f + 230f * i : 3000f));
		Prefab("Missions/M-GLIDE", cps.gameObject);

		// an S.O.S. beacon 3.5 km north of the runway threshold, the detector's range label and beep light
		var detector = Obj("ModSignalDetector", null).AddComponent<ModSignalDetector>();
		GameObject ui = Obj("DetectorUI", null);
		Label("RangeLabel", ui.transform);
		Add<UISprite>("BeepSprite", ui.transform);
		detector.PrefabDetectorUI = Asset(ui);
		detector.BeepClip = AudioClip.Make("Beep", 0.2f);
		int signal = ModPrefab(mng, "SignalDetector", detector);
		Prefab("Misc/Beacon", Obj("Beacon", null));
		mng.Prefabs = Append(mng.Prefabs, new MissionsManager.PrefabData { Name = "Beacon", AssetName = "Misc/Beacon", TypePrefab = MissionsManager.PrefabType.Misc });
		Mission sos = NewMission(t, "M-SOS", "S.O.S.", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "70"));
		sos.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 1.85; -950 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0"));
		sos.MissionObjects.Add(MsObject(1, "Beacon", mng.Prefabs.Length - 1, "0; 0; 1500 | 0; 0; 0"));
		sos.MissionObjects.Add(MsObject(2, "Mod", signal, "", Mission.MsTypeParam.ModMissionData, "0; 1"));

		// through the ring on the runway 36 approach, the AI takes over, lands and stops on its route's stop point
		int aiRoute = ModPrefab(mng, "AIRoute", Obj("ModAIRoute", null).AddComponent<ModAIRoute>());
		Mission handOff = NewMission(t, "M-HANDOFF", "Hand-off", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "40"));
		handOff.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 250; -4500 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0",
			Mission.MsTypeParam.SetInFlight, "250", Mission.MsTypeParam.RoutePoints, RunwayMainPathId + " Start\r\n" + RunwayMainPathId + " Stop 1 0.3 -\r\nPostpone"));
		handOff.MissionObjects.Add(MsObject(1, "Mod", aiRoute, "", Mission.MsTypeParam.ModMissionData, "0; 1; 2"));
		cps = Obj("M-HANDOFF", null).transform;
		((CheckpointTrigger)Cp(cps, mng.PrefabCheckpointTrigger, 2, Cp(cps, mng.PrefabCheckpointNormal, 1, null, new Vector3(0f, 236f, -4300f)),
			new Vector3(0f, 0f, -200f))).Trigger = CheckpointTrigger.TriggerType.None;
		Prefab("Missions/M-HANDOFF", cps.gameObject);

		// the lead flies its 2 km route by AI, the player 250 m behind it
		var follow = Obj("ModFollowTraining", null).AddComponent<ModFollowTraining>();
		follow.PrefabTutorial = Asset(Obj("Tutorial", null));
		follow.PrefabTutorial.AddComponent<Tutorial>();
		int followIdx = ModPrefab(mng, "FollowTraining", follow);
		GameObject line = Obj("FollowLine", null);
		PathPoint[] points = PathPoints(line.AddComponent<Path>(), new[] { new Vector3(0f, 600f, -3000f), new Vector3(0f, 600f, -1000f) });
		Seg(points[0], points[1], PathSegment.ParamKind.Flight).Params[0].Value = "300";
		Prefab("Paths/FollowLine", line);
		mng.Prefabs = Append(mng.Prefabs, new MissionsManager.PrefabData { Name = "FollowLine", AssetName = "Paths/FollowLine", TypePrefab = MissionsManager.PrefabType.Path });
		Mission fm = NewMission(t, "M-FOLLOW", "Wingman", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "60"),
			NewReward("Fly close for 90% of the route", Mission.Reward.TypeCondition.Special1, "90", "30"));
		fm.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 600; -3250 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0", Mission.MsTypeParam.SetInFlight, "300"));
		fm.MissionObjects.Add(MsObject(1, "Lead", 0, "0; 600; -3000 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "1", Mission.MsTypeParam.SetInFlight, "300",
			Mission.MsTypeParam.RoutePoints, FollowPathId + " Start"));
		fm.MissionObjects.Add(MsObject(2, "FollowLine", mng.Prefabs.Length - 1, "0; 0; 0 | 0; 0; 0", Mission.MsTypeParam.None, FollowPathId.ToString()));
		fm.MissionObjects.Add(MsObject(3, "Mod", followIdx, "", Mission.MsTypeParam.ModMissionData, "0; 1; 400; 2; 80"));

		// two series of a ring to chase into the stall and a vector to recover along, then a last trigger
		mng.PrefabRouteStall = Asset(Obj("RouteStall", null));
		int stallIdx = ModPrefab(mng, "StallTraining", Obj("ModStallTraining", null).AddComponent<ModStallTraining>());
		Mission stall = NewMission(t, "M-STALL", "Stall", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "50"));
		stall.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 3000; -2000 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0", Mission.MsTypeParam.SetInFlight, "280"));
		stall.MissionObjects.Add(MsObject(1, "Mod", stallIdx, "", Mission.MsTypeParam.ModMissionData, "240; 280\r\n1; 2; 400; 0.5; 1\r\n3; 4; 400; 0.5; 1"));
		cps = Obj("M-STALL", null).transform;
		Checkpoint prev = null;
		for (int i = 1; i <= 5; i++)
		{
			prev = Cp(cps, i % 2 == 1 && i < 5 ? mng.PrefabCheckpointNormal : mng.PrefabCheckpointTrigger, i, prev, new Vector3(0f, 1500f, -1600f + i));
			if (prev is CheckpointTrigger trig) trig.Visible = false;
		}
		Prefab("Missions/M-STALL", cps.gameObject);

		return new[] { el, moving, glider, sos, handOff, fm, stall };
	}

	// The game panel's marker of the aircraft to follow, with its label.
	static void ModsPanel(PanelGame panel)
	{
		MarkersDisplay markers = panel.MarkDisplay;
		while (markers.PrefabsTargetTypes.Length <= 8) markers.PrefabsTargetTypes = Append(markers.PrefabsTargetTypes, (GameObject)null);
		markers.PrefabsTargetTypes[8] = Asset(Add<UISprite>("MarkerFollow", null).gameObject);
		Label("FollowLabel", markers.PrefabsTargetTypes[8].transform);
	}

	// A mod's prefab registered in Resources and listed in the manager's prefabs; its index there.
	static int ModPrefab(MissionsManager mng, string name, ModMission mod)
	{
		Prefab("Mods/" + name, mod.gameObject);
		mng.Prefabs = Append(mng.Prefabs, new MissionsManager.PrefabData { Name = name, AssetName = "Mods/" + name, TypePrefab = MissionsManager.PrefabType.Mod });
		return mng.Prefabs.Length - 1;
	}
}
