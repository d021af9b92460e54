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

		Mission el = NewMission(t, "M-EMERG", "Off-field Landing", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "60"),
			NewReward("Stop within 500 m of the field", Mission.Reward.TypeCondition.Special1, "500", "40"));
		el.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 6; -1100 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0",
			Mission.MsTypeParam.SetInFlight, "200"));
		el.MissionObjects.Add(MsObject(1, "Mod", emergency, "", Mission.MsTypeParam.ModMissionData, "0; 1"));
		Transform cps = Obj("M-EMERG", null).transform;
		((CheckpointTrigger)Cp(cps, mng.PrefabCheckpointTrigger, 1, null, new Vector3(0f, 0f, -200f))).Trigger = CheckpointTrigger.TriggerType.LandedAnywhere;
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
		sos.MissionObjects.Add(MsObject(1, "Beacon", mng.Prefabs.Length - 1, "0; 200; 1500 | 0; 0; 0"));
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
		stall.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 4500; -2000 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0", Mission.MsTypeParam.SetInFlight, "280"));
		stall.MissionObjects.Add(MsObject(1, "Mod", stallIdx, "", Mission.MsTypeParam.ModMissionData, "240; 280\r\n1; 2; 400; 0.5; 1\r\n3; 4; 400; 0.5; 1"));
		Chain("M-STALL", mng, new Vector3(0f, 4500f, -1600f), 5, 1, 3);

		return new[] { el, moving, glider, sos, handOff, fm, stall }.Concat(Trainings(mng)).ToArray();
	}

	// The trainings: their tutorials' boxes, shown in turn as their conditions are met, send the mods' handlers by name.
	static Mission[] Trainings(MissionsManager mng)
	{
		Transform t = mng.transform;
		var C = Tutorial.ConditionType.Button;
		var slow = Tutorial.InteractionType.ContinueAndExit;
		var taxi = Obj("ModTaxiTakeoffTraining", null).AddComponent<ModTaxiTakeoffTraining>();
		taxi.PrefabTutorial = TutorialPrefab("TaxiTutorial",
			Box("Welcome aboard. Take off from the runway.", "OnGoToRouteCheckpoints", slow, new[] { When(C) }, "OnButtonPress01"),
			Box("Line up on the runway.", "OnAlignedWithRunway", 0, new[] { When(Tutorial.ConditionType.TimeWait_ms, Tutorial.ComparisonType.BiggerEqual, 1000) }),
			Box("Full throttle.", "OnStartTakeoff", 0, new[] { When(Tutorial.ConditionType.Throttle_percent, Tutorial.ComparisonType.BiggerEqual, 90) }),
			Box("Pull up at 200 km/h.", "OnLiftOff", 0, new[] { When(Tutorial.ConditionType.GndDist_m, Tutorial.ComparisonType.Bigger, 3) }),
			Box("Raise the landing gear.", "OnGearUp", 0, new[] { When(Tutorial.ConditionType.Gear_0_1, Tutorial.ComparisonType.Equal, 0) }),
			Box("Well done!", null, 0, new[] { When(C) }, "OnButtonPressFinish"));
		Mission mt = NewMission(t, "TR-TAXI", "Take-off Training", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "30"));
		mt.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 1.85; -950 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0"));
		mt.MissionObjects.Add(MsObject(1, "Mod", ModPrefab(mng, "TaxiTakeoffTraining", taxi), "", Mission.MsTypeParam.ModMissionData, "1"));
		Chain("TR-TAXI", mng, Vector3.zero, 2);

		var landing = Obj("ModLandingTraining", null).AddComponent<ModLandingTraining>();
		landing.PrefabTutorial = TutorialPrefab("LandingTutorial",
			Box("Land on the runway ahead.", "OnGoToRouteCheckpoints", 0, new[] { When(Tutorial.ConditionType.TimeWait_ms, Tutorial.ComparisonType.BiggerEqual, 500) }),
			Box("Throttle to idle.", null, 0, new[] { When(Tutorial.ConditionType.Throttle_percent, Tutorial.ComparisonType.SmallerEqual, 0) }),
			Box("Brake to a stop.", null, 0, new[] { When(Tutorial.ConditionType.SpeedFwd_kmh, Tutorial.ComparisonType.Smaller, 1) }));
		Mission ml = NewMission(t, "TR-LAND", "Landing Training", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "30"));
		ml.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 5; -950 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0", Mission.MsTypeParam.SetInFlight, "200"));
		ml.MissionObjects.Add(MsObject(1, "Mod", ModPrefab(mng, "LandingTraining", landing), "", Mission.MsTypeParam.ModMissionData, "1"));
		Transform cps = Chain("TR-LAND", mng, Vector3.zero, 1);
		var runway = (CheckpointLanding)Cp(cps, mng.PrefabCheckpointLanding, 2, cps.GetChild(0).GetComponent<Checkpoint>(), new Vector3(0f, 0f, -200f));
		runway.SetLength(1500f);
		runway.SetWidth(40f);

		// on foot beside the parked glider: its engine started from outside, then boarded (the player's saved unlock skips the first boxes)
		var person = Obj("ModInPersonTraining", null).AddComponent<ModInPersonTraining>();
		person.PrefabTutorial = TutorialPrefab("InPersonTutorial",
			Box("Walk to the glider, start its engine and board it.", "OnEnableInteraction", slow, new[] { When(C) }, "OnButtonPress"),
			Box("Start the engine from outside.", null, 0, new[] { When(Tutorial.ConditionType.TimeWait_ms, Tutorial.ComparisonType.BiggerEqual, 600000) }));
		Mission mp = NewMission(t, "TR-PERSON", "In Person", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "30"));
		mp.MissionObjects.Add(MsObject(0, "Pilot", mng.FindPrefabIdx("Person"), "-65; 0.2; 4 | 0; 90; 0", Mission.MsTypeParam.UserControlled, "0"));
		mp.MissionObjects.Add(MsObject(1, "Glider", mng.FindPrefabIdx("Aircraft/ParkedGlider"), "-60; 1.85; 0 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "1",
			Mission.MsTypeParam.EnginesInitialRPM, "0"));
		mp.MissionObjects.Add(MsObject(2, "Mod", ModPrefab(mng, "InPersonTraining", person), "", Mission.MsTypeParam.ModMissionData, "1; 2; 0; 1"));
		Chain("TR-PERSON", mng, Vector3.zero, 2);

		// units, pitch sensitivity, two series of rings set ahead of the craft, then the finish button
		var basic = Obj("ModBasicTraining", null).AddComponent<ModBasicTraining>();
		basic.AutoSpeed = 300f;
		basic.DistToCheckpoint = 150f;
		basic.MinAltitude = 300f;
		basic.MaxAltitude = 2000f;
		Tutorial.TutorialBox sense = Box("Set the pitch sensitivity, or choose tilt or mixed controls.", "OnEnableFullControl", slow, new[] { When(C) },
			"OnButtonPress", "OnButtonPress07", "OnButtonPress08");
		Add<UISlider>("Sensitivity", sense.MessageBox.transform).functionName = "OnSensitivity";
		basic.PrefabTutorial = TutorialPrefab("BasicTutorial",
			Box("Choose the units: metric, mixed or imperial.", "OnEnablePitchControl", slow, new[] { When(C) }, "OnButtonPress01", "OnButtonPress02", "OnButtonPress03"),
			sense,
			Box("Rings ahead.", "OnEnableCheckpoints", 0, new[] { When(Tutorial.ConditionType.TimeWait_ms, Tutorial.ComparisonType.BiggerEqual, 200) }),
			Box("Fly through the ring.", "OnEnableFinalCheckpoints", 0, new[] { When(Tutorial.ConditionType.Checkpoints_reached, Tutorial.ComparisonType.BiggerEqual, 1) }),
			Box("One more ring.", null, 0, new[] { When(Tutorial.ConditionType.Checkpoints_reached, Tutorial.ComparisonType.BiggerEqual, 2) }),
			Box("Training complete.", null, 0, new[] { When(C) }, "OnButtonPressFinish"));
		Mission mb = NewMission(t, "TR-BASIC", "Basic Controls", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "30"));
		mb.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 1000; -2000 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0", Mission.MsTypeParam.SetInFlight, "300"));
		mb.MissionObjects.Add(MsObject(1, "Mod", ModPrefab(mng, "BasicTraining", basic), "", Mission.MsTypeParam.ModMissionData, "1; 2; 3\r\n4; 5; 6"));
		Chain("TR-BASIC", mng, Vector3.zero, 7, 3, 6);

		return new[] { mt, ml, mp, mb };
	}

	// Checkpoints one after the other: rings, and silent triggers that only the mod reaches.
	static Transform Chain(string code, MissionsManager mng, Vector3 at, int count, params int[] rings)
	{
		Transform cps = Obj(code, null).transform;
		Checkpoint prev = null;
		for (int i = 1; i <= count; i++)
		{
			prev = Cp(cps, rings.Contains(i) ? mng.PrefabCheckpointNormal : mng.PrefabCheckpointTrigger, i, prev, at);
			if (prev is CheckpointTrigger) prev.Visible = false;
		}
		Prefab("Missions/" + code, cps.gameObject);
		return cps;
	}

	static GameObject TutorialPrefab(string name, params Tutorial.TutorialBox[] boxes)
	{
		var tut = Obj(name, null).AddComponent<Tutorial>();
		tut.ForMobiles = false;
		foreach (Tutorial.TutorialBox box in boxes)
		{
			box.MessageBox.transform.SetParent(tut.transform, false);
			tut.SequenceBoxes.Add(box);
		}
		return Asset(tut.gameObject);
	}

	// A box: its message, the buttons on it, the handler it sends its mod when it closes, how it slows time, when it closes.
	static Tutorial.TutorialBox Box(string text, string handler, Tutorial.InteractionType interaction, Tutorial.Condition[] exit, params string[] buttons)
	{
		var box = new Tutorial.TutorialBox { MessageBox = Obj("Box", null), Interaction = interaction,
			EventReceiver = new Useful.EventReceivers { CallbackFunction = handler } };
		Label(Tutorial.NameInfoTextLabel, box.MessageBox.transform, text);
		foreach (string b in buttons) Button(b, box.MessageBox.transform, null);
		box.ExitConditions.AddRange(exit);
		return box;
	}

	static Tutorial.Condition When(Tutorial.ConditionType type, Tutorial.ComparisonType comp = Tutorial.ComparisonType.Always, int value = 0)
	{
		return new Tutorial.Condition { Type = type, Comp = comp, Value = value };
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
