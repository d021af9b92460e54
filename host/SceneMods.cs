using System.Linq;
using UnityEngine;
using MP = Mission.MsTypeParam;
using TC = Tutorial.ConditionType;
using Cmp = Tutorial.ComparisonType;

// Mission mods and trainings (G5-G12): each mod a prefab of PrefabType.Mod that reads its mission's ModMissionData; the
// trainings' tutorials with their boxes; the missions "M-..." and "TR-...".
public static partial class Scene
{
	public const int FollowPathId = 4020;

	static Mission[] ModMissions(MissionsManager mng)
	{
		// gliding in over the runway, to land and stop near a field 900 m ahead
		Mission el = Level(mng, "M-EMERG", "Off-field Landing", "60", NewReward("Stop within 500 m of the field", Mission.Reward.TypeCondition.Special1, "500", "40"));
		el.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 6; -1100 | 0; 0; 0", MP.UserControlled, "0", MP.SetInFlight, "200"));
		el.MissionObjects.Add(Mod(1, Listed(mng, "Mods/EmergencyLanding", Obj("ModEmergencyLanding", null).AddComponent<ModEmergencyLanding>()), "0; 1"));
		Transform cps = Obj("M-EMERG", null).transform;
		((CheckpointTrigger)Cp(cps, mng.PrefabCheckpointTrigger, 1, null, new Vector3(0f, 0f, -200f))).Trigger = CheckpointTrigger.TriggerType.LandedAnywhere;
		Prefab("Missions/M-EMERG", cps.gameObject);

		// a ring turning about the flight path (90 degrees a second, 6 m off it), then a still one
		Mission moving = Level(mng, "M-ANIM", "Spinning Rings", "50");
		moving.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 300; -250 | 0; 0; 0", MP.UserControlled, "0", MP.SetInFlight, "300"));
		Vector3 c = Glide(0f, 300f);
		moving.MissionObjects.Add(Mod(1, Listed(mng, "Mods/CheckpointsAnim", Obj("ModCheckpointsAnim", null).AddComponent<ModCheckpointsAnim>()),
			string.Format(System.Globalization.CultureInfo.InvariantCulture, "1; 90; 0; {0}; {1}; 90; 0; 0", c.y, c.z)));
		cps = Obj("M-ANIM", null).transform;
		Cp(cps, mng.PrefabCheckpointNormal, 2, Cp(cps, mng.PrefabCheckpointNormal, 1, null, c + new Vector3(6f, 0f, 0f)), Glide(0f, 600f));
		Prefab("Missions/M-ANIM", cps.gameObject);

		// rings kept at the craft's height, down to their floor above the ground, until it lands
		var glideMod = Obj("ModCheckpointsGlide", null).AddComponent<ModCheckpointsGlide>();
		glideMod.StationaryLayers = LayerMask.GetMask(Useful.TerrainsLayerName, Useful.RunwayLayerName);
		Mission glider = Level(mng, "M-GLIDE", "Low Pass", "50");
		glider.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 40; -1700 | 0; 0; 0", MP.UserControlled, "0", MP.SetInFlight, "250"));
		glider.MissionObjects.Add(MsObject(1, "Mod", Listed(mng, "Mods/CheckpointsGlide", glideMod), ""));
		cps = Obj("M-GLIDE", null).transform;
		Checkpoint ring = null;
		for (int i = 1; i <= 3; i++) ring = Cp(cps, mng.PrefabCheckpointNormal, i, ring, new Vector3(0f, 200f, i < 3 ? -1700f + 230f * i : 3000f));
		Prefab("Missions/M-GLIDE", cps.gameObject);

		// taking off toward an S.O.S. beacon on a 200 m hilltop; the detector's range label and beep light
		var detector = Obj("ModSignalDetector", null).AddComponent<ModSignalDetector>();
		GameObject ui = Obj("DetectorUI", null);
		Label(detector.NameRangeLabel, ui.transform);
		Add<UISprite>(detector.NameBeepSprite, ui.transform);
		detector.PrefabDetectorUI = Asset(ui);
		detector.BeepClip = AudioClip.Make("Beep", 0.2f);
		Mission sos = Level(mng, "M-SOS", "S.O.S.", "70");
		sos.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 1.85; -950 | 0; 0; 0", MP.UserControlled, "0"));
		sos.MissionObjects.Add(MsObject(1, "Beacon", Listed(mng, "Misc/Beacon", Obj("Beacon", null), MissionsManager.PrefabType.Misc), "0; 200; 1500 | 0; 0; 0"));
		sos.MissionObjects.Add(Mod(2, Listed(mng, "Mods/SignalDetector", detector), "0; 1"));

		// through the ring on the runway 36 approach the AI takes over (its route postponed until then), lands and stops
		Mission handOff = Level(mng, "M-HANDOFF", "Hand-off", "40");
		handOff.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 250; -4500 | 0; 0; 0", MP.UserControlled, "0", MP.SetInFlight, "250",
			MP.RoutePoints, RunwayMainPathId + " Start\r\n" + RunwayMainPathId + " Stop 1 0.3 -\r\nPostpone"));
		handOff.MissionObjects.Add(Mod(1, Listed(mng, "Mods/AIRoute", Obj("ModAIRoute", null).AddComponent<ModAIRoute>()), "0; 1; 2"));
		cps = Obj("M-HANDOFF", null).transform;
		Cp(cps, mng.PrefabCheckpointTrigger, 2, Cp(cps, mng.PrefabCheckpointNormal, 1, null, new Vector3(0f, 236f, -4300f)), new Vector3(0f, 0f, -200f));
		Prefab("Missions/M-HANDOFF", cps.gameObject);

		// the lead flies its 2 km route by AI (the path listed before it, to be there when it spawns), the player 250 m behind it
		var follow = Obj("ModFollowTraining", null).AddComponent<ModFollowTraining>();
		follow.PrefabTutorial = TutorialPrefab("FollowTutorial");
		GameObject line = Obj("FollowLine", null);
		PathPoint[] points = PathPoints(line.AddComponent<Path>(), new[] { new Vector3(0f, 600f, -3000f), new Vector3(0f, 600f, -1000f) });
		Seg(points[0], points[1], PathSegment.ParamKind.Flight).Params[0].Value = "300";
		Mission fm = Level(mng, "M-FOLLOW", "Wingman", "60", NewReward("Fly close for 90% of the route", Mission.Reward.TypeCondition.Special1, "90", "30"));
		fm.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 600; -3250 | 0; 0; 0", MP.UserControlled, "0", MP.SetInFlight, "300"));
		fm.MissionObjects.Add(MsObject(2, "FollowLine", Listed(mng, "Paths/FollowLine", line, MissionsManager.PrefabType.Path), "0; 0; 0 | 0; 0; 0",
			MP.None, FollowPathId.ToString()));
		fm.MissionObjects.Add(MsObject(1, "Lead", 0, "0; 600; -3000 | 0; 0; 0", MP.UserControlled, "1", MP.SetInFlight, "300", MP.RoutePoints, FollowPathId + " Start"));
		fm.MissionObjects.Add(Mod(3, Listed(mng, "Mods/FollowTraining", follow), "0; 1; 400; 2; 80"));

		// two series of a ring to chase into the stall and a vector to recover along, then a last trigger
		mng.PrefabRouteStall = Asset(Obj("RouteStall", null));
		Mission stall = Level(mng, "M-STALL", "Stall", "50");
		stall.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 4500; -2000 | 0; 0; 0", MP.UserControlled, "0", MP.SetInFlight, "280"));
		stall.MissionObjects.Add(Mod(1, Listed(mng, "Mods/StallTraining", Obj("ModStallTraining", null).AddComponent<ModStallTraining>()),
			"240; 280\r\n1; 2; 400; 0.5; 1\r\n3; 4; 400; 0.5; 1"));
		Chain("M-STALL", mng, new Vector3(0f, 4500f, -1600f), 5, 1, 3);

		return new[] { el, moving, glider, sos, handOff, fm, stall, CargoOperation(mng) }.Concat(Trainings(mng)).ToArray();
	}

	// The parked cargo plane (with a camera over the loading) takes two pallets from an AI loader truck that drives its path
	// round the plane, waits for the flat door, comes up, then leaves west.
	static Mission CargoOperation(MissionsManager mng)
	{
		GameObject plane = Resources.Load<GameObject>("Aircraft/CargoPlane");
		var views = plane.GetComponent<CamViews>();
		views.Pivots = Append(views.Pivots, Pivot("CamCargoLoad", plane.transform, CamPivot.Flavour.Cargo_Load, CamPivot.Category.Floating,
			new Vector3(10f, 5f, -25f), 60f, 20f, 5f));
		GameObject loader = Pickup();
		loader.name = "Loader";
		var bay = loader.AddComponent<CargoBay>();
		bay.PhysSystem = loader.GetComponent<VehiclePhysics>();
		bay.Pivot = At("BayPivot", loader.transform, 0f, 1.2f, -0.8f);
		bay.DistFront = bay.DistBack = 1.5f;
		bay.Width = 1.8f;

		var director = Obj("ModCargoDirector", null).AddComponent<ModCargoDirector>();
		director.SpiderPath = LocalPath("SpiderPath", director.transform, new Vector3(-20f, 0f, -45f), new Vector3(-20f, 0f, -32f),
			new Vector3(0f, 0f, -26f), new Vector3(0f, 0f, -16f));
		director.LeavePath = LocalPath("LeavePath", director.transform, Vector3.zero, new Vector3(0f, 0f, 200f));
		director.LeavePath.PathId = -1;
		director.LoaderPoints = new[] { new ChasePoint.RoutePoint { Kind = ChasePoint.LocationKind.StartPoint, ValueStrings = new[] { "Cargo" } },
			new ChasePoint.RoutePoint { Kind = ChasePoint.LocationKind.StopPoint, ValueStrings = new[] { "1", "0.9", "-", "OnLoaderStopWait" } },
			new ChasePoint.RoutePoint { Kind = ChasePoint.LocationKind.StopPoint, ValueStrings = new[] { "2", "1", "-", "OnLoaderArrived" } } };

		Mission m = Level(mng, "M-CARGO", "Loading", "80");
		m.MissionObjects.Add(MsObject(0, "CargoPlane", mng.FindPrefabIdx("CargoPlane"), "-400; 1.85; 1500 | 0; 0; 0", MP.UserControlled, "0"));
		m.MissionObjects.Add(MsObject(1, "Loader", Listed(mng, "Vehicles/Loader", loader, MissionsManager.PrefabType.Vehicle), "-420; 0; 1456 | 0; 0; 0"));
		m.MissionObjects.Add(MsObject(2, "Pallet1", mng.FindPrefabIdx("Pallet"), "0; 0; 0 | 0; 0; 0"));
		m.MissionObjects.Add(MsObject(3, "Pallet2", mng.FindPrefabIdx("Pallet"), "0; 0; 0 | 0; 0; 0"));
		m.MissionObjects.Add(Mod(4, Listed(mng, "Mods/CargoDirector", director),
			"Main, 0\r\nLoader, 1\r\nItem, 2, 1, 0, 0.6, 0, -1, 1, 0\r\nItem, 3, 1, 0, -0.6, 0, -1, -1, 0\r\nTrigger, 1, 2\r\nLeave, -1000, 0, 1500"));
		((CheckpointTrigger)Chain("M-CARGO", mng, Vector3.zero, 2).GetChild(0).GetComponent<Checkpoint>()).Trigger = CheckpointTrigger.TriggerType.LandedAnywhere;
		return m;
	}

	// A road path at those points relative to its parent, inactive until used.
	static Path LocalPath(string name, Transform parent, params Vector3[] pos)
	{
		var path = Add<Path>(name, parent, false);
		PathPoint[] points = PathPoints(path, pos);
		for (int i = 1; i < pos.Length; i++) Seg(points[i - 1], points[i], PathSegment.ParamKind.Street).Params[0].Value = "20";
		return path;
	}

	// The trainings: their tutorials' boxes, shown in turn as their conditions are met, send the mods' handlers by name.
	static Mission[] Trainings(MissionsManager mng)
	{
		var button = new[] { When(TC.Button) };
		var slow = Tutorial.InteractionType.ContinueAndExit;
		var taxi = Obj("ModTaxiTakeoffTraining", null).AddComponent<ModTaxiTakeoffTraining>();
		taxi.PrefabTutorial = TutorialPrefab("TaxiTutorial",
			Box("Welcome aboard. Take off from the runway.", "OnGoToRouteCheckpoints", slow, button, "OnButtonPress01"),
			Box("Line up on the runway.", "OnAlignedWithRunway", 0, new[] { When(TC.TimeWait_ms, Cmp.BiggerEqual, 1000) }),
			Box("Full throttle.", "OnStartTakeoff", 0, new[] { When(TC.Throttle_percent, Cmp.BiggerEqual, 90) }),
			Box("Pull up at 200 km/h.", "OnLiftOff", 0, new[] { When(TC.GndDist_m, Cmp.Bigger, 3) }),
			Box("Raise the landing gear.", "OnGearUp", 0, new[] { When(TC.Gear_0_1, Cmp.Equal, 0) }),
			Box("Well done!", null, 0, button, "OnButtonPressFinish"));
		Mission mt = Level(mng, "TR-TAXI", "Take-off Training", "30");
		mt.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 1.85; -950 | 0; 0; 0", MP.UserControlled, "0"));
		mt.MissionObjects.Add(Mod(1, Listed(mng, "Mods/TaxiTakeoffTraining", taxi), "1"));
		Chain("TR-TAXI", mng, Vector3.zero, 2);

		var landing = Obj("ModLandingTraining", null).AddComponent<ModLandingTraining>();
		landing.PrefabTutorial = TutorialPrefab("LandingTutorial",
			Box("Land on the runway ahead.", "OnGoToRouteCheckpoints", 0, new[] { When(TC.TimeWait_ms, Cmp.BiggerEqual, 500) }),
			Box("Throttle to idle.", null, 0, new[] { When(TC.Throttle_percent, Cmp.SmallerEqual, 0) }),
			Box("Brake to a stop.", null, 0, new[] { When(TC.SpeedFwd_kmh, Cmp.Smaller, 1) }));
		Mission ml = Level(mng, "TR-LAND", "Landing Training", "30");
		ml.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 5; -950 | 0; 0; 0", MP.UserControlled, "0", MP.SetInFlight, "200"));
		ml.MissionObjects.Add(Mod(1, Listed(mng, "Mods/LandingTraining", landing), "1"));
		Transform cps = Chain("TR-LAND", mng, Vector3.zero, 1);
		var runway = (CheckpointLanding)Cp(cps, mng.PrefabCheckpointLanding, 2, cps.GetChild(0).GetComponent<Checkpoint>(), new Vector3(0f, 0f, -200f));
		runway.SetLength(1500f);
		runway.SetWidth(40f);

		// on foot beside the parked glider: its engine started from outside, then boarded (a saved unlock skips both boxes)
		var person = Obj("ModInPersonTraining", null).AddComponent<ModInPersonTraining>();
		person.PrefabTutorial = TutorialPrefab("InPersonTutorial",
			Box("Walk to the glider, start its engine and board it.", "OnEnableInteraction", slow, button, "OnButtonPress"),
			Box("Start the engine from outside.", null, 0, new[] { When(TC.TimeWait_ms, Cmp.BiggerEqual, 600000) }));
		Mission mp = Level(mng, "TR-PERSON", "In Person", "30");
		mp.MissionObjects.Add(MsObject(0, "Pilot", mng.FindPrefabIdx("Person"), "-65; 0.2; 4 | 0; 90; 0", MP.UserControlled, "0"));
		mp.MissionObjects.Add(MsObject(1, "Glider", mng.FindPrefabIdx("Aircraft/ParkedGlider"), "-60; 1.85; 0 | 0; 0; 0", MP.UserControlled, "1",
			MP.EnginesInitialRPM, "0"));
		mp.MissionObjects.Add(Mod(2, Listed(mng, "Mods/InPersonTraining", person), "1; 2; 0; 1"));
		Chain("TR-PERSON", mng, Vector3.zero, 2);

		// units, pitch sensitivity (or a controls preset), two series of rings set ahead of the craft, then the finish button
		var basic = Obj("ModBasicTraining", null).AddComponent<ModBasicTraining>();
		basic.AutoSpeed = 300f;
		basic.DistToCheckpoint = 150f;
		basic.MinAltitude = 300f;
		basic.MaxAltitude = 2000f;
		Tutorial.TutorialBox sense = Box("Set the pitch sensitivity, or choose tilt or mixed controls.", "OnEnableFullControl", slow, button,
			"OnButtonPress", "OnButtonPress07", "OnButtonPress08");
		Add<UISlider>("Sensitivity", sense.MessageBox.transform).functionName = "OnSensitivity";
		basic.PrefabTutorial = TutorialPrefab("BasicTutorial",
			Box("Choose the units: metric, mixed or imperial.", "OnEnablePitchControl", slow, button, "OnButtonPress01", "OnButtonPress02", "OnButtonPress03"),
			sense,
			Box("Rings ahead.", "OnEnableCheckpoints", 0, new[] { When(TC.TimeWait_ms, Cmp.BiggerEqual, 200) }),
			Box("Fly through the ring.", "OnEnableFinalCheckpoints", 0, new[] { When(TC.Checkpoints_reached, Cmp.BiggerEqual, 1) }),
			Box("One more ring.", null, 0, new[] { When(TC.Checkpoints_reached, Cmp.BiggerEqual, 2) }),
			Box("Training complete.", null, 0, button, "OnButtonPressFinish"));
		Mission mb = Level(mng, "TR-BASIC", "Basic Controls", "30");
		mb.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 1000; -2000 | 0; 0; 0", MP.UserControlled, "0", MP.SetInFlight, "300"));
		mb.MissionObjects.Add(Mod(1, Listed(mng, "Mods/BasicTraining", basic), "1; 2; 3\r\n4; 5; 6"));
		Chain("TR-BASIC", mng, Vector3.zero, 7, 3, 6);

		return new[] { mt, ml, mp, mb };
	}

	// A mission, unlocked, whose completion earns those wings.
	static Mission Level(MissionsManager mng, string code, string title, string wings, params Mission.Reward[] more)
	{
		return NewMission(mng.transform, code, title, LockState.Unlocked, null,
			more.Prepend(NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", wings)).ToArray());
	}

	// The mission object of a mod, with its data.
	static Mission.MsObj Mod(int id, int prefab, string data) => MsObject(id, "Mod", prefab, "", MP.ModMissionData, data);

	// A prefab registered in Resources and listed in the manager's prefabs (a mod's by default); its index there.
	static int Listed(MissionsManager mng, string asset, Component c, MissionsManager.PrefabType type = MissionsManager.PrefabType.Mod) =>
		Listed(mng, asset, c.gameObject, type);

	static int Listed(MissionsManager mng, string asset, GameObject g, MissionsManager.PrefabType type)
	{
		Prefab(asset, g);
		mng.Prefabs = Append(mng.Prefabs, new MissionsManager.PrefabData { Name = g.name, AssetName = asset, TypePrefab = type });
		return mng.Prefabs.Length - 1;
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

	static Tutorial.Condition When(TC type, Cmp comp = Cmp.Always, int value = 0) => new Tutorial.Condition { Type = type, Comp = comp, Value = value };

	// The game panel's marker of the aircraft to follow, with its label.
	static void ModsPanel(PanelGame panel)
	{
		MarkersDisplay markers = panel.MarkDisplay;
		while (markers.PrefabsTargetTypes.Length <= 8) markers.PrefabsTargetTypes = Append(markers.PrefabsTargetTypes, (GameObject)null);
		markers.PrefabsTargetTypes[8] = Asset(Add<UISprite>("MarkerFollow", null).gameObject);
		Label("FollowLabel", markers.PrefabsTargetTypes[8].transform);
	}
}
