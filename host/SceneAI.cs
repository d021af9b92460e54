using UnityEngine;

// AI flight (A10-A12, V14): the AI input of the aircraft prefabs, the runway's paths for the agents (ids, kinds, approaches),
// the circuit path the AI flies ("A-10"), the tilt-wing and its pad ("A-12") and the VTOL demo model ("A-12D"); in TG the
// autopilot module of the game panel, the tilt-wing and the auto return in the free-flight menu.
public static partial class Scene
{
	public const int CircuitPathId = 4010, RunwayMainPathId = 4100, RunwayBackPathId = 4101;

	// The AI input an aircraft prefab has for its routes and its autopilot; the path pivot on its centre.
	public static AircraftAIInput AircraftAI<T>(GameObject g) where T : AircraftAIInput
	{
		var ai = g.AddComponent<T>();
		ai.PathPivot = Obj("PathPivot", g.transform).transform;
		ai.SpeedDecel = new[] { new Vector2(0f, -2f), new Vector2(600f, -5f) };
		ai.TurnRadSpeedDist = new[] { new Vector3(0f, 60f, 50f), new Vector3(300f, 250f, 300f), new Vector3(800f, 360f, 400f), new Vector3(2000f, 600f, 600f) };
		ai.APTurnRadius = 800f;
		return ai;
	}

	// "A-10": the player's glider parked beside the runway; another one on the runway threshold, flown by the AI on its route
	// (take-off, a circuit, the runway's final approach, a stop on the runway), that the player can switch to and watch.
	static Mission[] AIMissions(MissionsManager mng)
	{
		AircraftAI<AircraftAIInput>(Resources.Load<GameObject>("Aircraft/Glider"));
		int first = mng.Prefabs.Length;
		mng.Prefabs = Append(mng.Prefabs, new MissionsManager.PrefabData { Name = "Circuit", AssetName = "Paths/Circuit", TypePrefab = MissionsManager.PrefabType.Path });
		Prefab("Paths/Circuit", Circuit());
		mng.Prefabs = Append(mng.Prefabs, new MissionsManager.PrefabData { Name = "TiltWing", AssetName = "Aircraft/TiltWing", TypePrefab = MissionsManager.PrefabType.Aircraft });
		Prefab("Aircraft/TiltWing", TiltWing());
		mng.VehiclesPrep = Append(mng.VehiclesPrep, new MissionsManager.VehiclePrepPrms { NamePrefabData = "TiltWing", PivotAboveGnd = 1.8f,
			SetInMotionParams = "250", Liveries = new string[0] });

		Mission m = NewMission(mng.transform, "A-10", "Circuit", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "0"));
		m.MissionObjects.Add(MsObject(0, "Circuit", first, "0; 0; 0 | 0; 0; 0", Mission.MsTypeParam.None, CircuitPathId.ToString()));
		m.MissionObjects.Add(MsObject(1, "Glider", 0, "60; 1.85; 600 | 0; 180; 0", Mission.MsTypeParam.UserControlled, "0"));
		m.MissionObjects.Add(MsObject(2, "Trainee", 0, "0; 1.85; 980 | 0; 180; 0", Mission.MsTypeParam.UserControlled, "1",
			Mission.MsTypeParam.RoutePoints, CircuitPathId + " Start\r\n" + RunwayMainPathId + " Stop 1 0.3 -"));

		Mission v = NewMission(mng.transform, "A-12", "Tilt-wing", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "0"));
		v.MissionObjects.Add(MsObject(0, "TiltWing", first + 1, "60; 1.85; -600 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0"));
		Transform cps = Obj("A-12", null).transform;             // a small pad 50 m ahead, to hop onto
		var pad = (CheckpointLanding)Cp(cps, mng.PrefabCheckpointLanding, 1, null, new Vector3(60f, 0f, -550f));
		pad.SetLength(20f);
		pad.SetWidth(20f);
		Prefab("Missions/A-12", cps.gameObject);

		mng.Prefabs = Append(mng.Prefabs, new MissionsManager.PrefabData { Name = "VTOLDemo", AssetName = "Structures/VTOLDemo", TypePrefab = MissionsManager.PrefabType.Misc });
		Prefab("Structures/VTOLDemo", VTOLDemoModel());
		Mission d = NewMission(mng.transform, "A-12D", "VTOL demo", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "0"));
		d.MissionObjects.Add(MsObject(0, "Pilot", mng.FindPrefabIdx("Person"), "-100; 0.2; 294 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0"));
		d.MissionObjects.Add(MsObject(1, "VTOLDemo", first + 2, "-100; 0; 300 | 0; 0; 0"));
		return new[] { m, v, d };
	}

	// The VTOL demo model a person works with sliders: its wings (ahead, at eye level), its blades' length (to the right) and pitch
	// (to the left), the blades on a hub.
	static GameObject VTOLDemoModel()
	{
		GameObject g = Obj("VTOLDemo", null);
		Transform t = g.transform;
		var demo = g.AddComponent<VTOLDemo>();
		demo.WingAxles = new[] { Obj("WingAxle", t).transform };
		demo.WingsLimitAngle = -90f;
		demo.WingsAngSpeed = 30f;
		Transform hub = Obj("Hub", t).transform;
		demo.BladesPositive = new[] { Obj("BladeRight", hub).transform };
		demo.BladesNegative = new[] { Obj("BladeLeft", hub).transform };
		demo.BladesMaxExtension = 1.2f;
		demo.BladesExtSpeed = 0.6f;
		demo.BladesAngMin = 10f;
		var interact = g.AddComponent<PersonVTOLInteract>();
		interact.Items = new[] { Item("WINGS", PersonInteraction.TypeItem.Wings, t, new Vector4(0f, 1.4f, 0f, 1f)),
			Item("BLADES_LENGTH", PersonInteraction.TypeItem.BladesLen, t, new Vector4(3f, 1.4f, 0f, 0.6f)),
			Item("BLADES_PITCH", PersonInteraction.TypeItem.BladesAng, t, new Vector4(-3f, 1.4f, 0f, 0.6f)) };
		return g;
	}

	// The tilt-wing: the plane with tilt-wing physics, its wings on an axle, the propeller's blades extending; AI input of a VTOL;
	// its body painted by a custom colour.
	static GameObject TiltWing()
	{
		GameObject g = Plane<TiltWingPhysics>("TiltWing", Vector3.zero, 0f);
		var tw = g.GetComponent<TiltWingPhysics>();
		tw.WingAxles = new[] { Obj("WingAxle", g.transform).transform };
		Transform prop = tw.Engines[0].Trans;
		tw.BladesPositiveExt = new[] { Obj("BladeRight", prop).transform };
		tw.BladesNegativeExt = new[] { Obj("BladeLeft", prop).transform };
		AircraftAI<VTOLAIInput>(g);
		var body = g.transform.Find("Fuselage").gameObject.AddComponent<MeshRenderer>();    // the part a custom colour paints
		body.sharedMaterial = new Material { name = "TiltWingBody" };
		g.GetComponent<MatIllumOcc>().OccludedParts.Add(new MatIllumOcc.Occluded { SharedMaterial = body.sharedMaterial, AffectedRenderers = new Renderer[] { body } });
		return g;
	}

	// The circuit: the take-off roll south on the runway, the climb, a turn out to the right, then a left turn back north onto
	// the runway's axis, whose end hands the agent to the runway's path, its final approach.
	static GameObject Circuit()
	{
		GameObject g = Obj("Circuit", null);
		var path = g.AddComponent<Path>();
		Vector3[] pos = { new Vector3(0f, 0.8f, 980f), new Vector3(0f, 0.8f, 0f), new Vector3(0f, 150f, -1500f), new Vector3(-1200f, 230f, -3200f),
			new Vector3(-1200f, 230f, -4000f), new Vector3(-600f, 230f, -4600f), new Vector3(0f, 230f, -4000f) };
		PathPoint[] points = PathPoints(path, pos);
		Seg(points[0], points[1], PathSegment.ParamKind.Runway, PathSegment.ParamKind.StartTakeOff);
		for (int i = 2; i < pos.Length; i++) Seg(points[i - 1], points[i], PathSegment.ParamKind.Flight).Params[0].Value = "350";
		points[pos.Length - 1].SegmentsIn[0].AppendModifyParams(new PathSegment.Param(PathSegment.ParamKind.ChangePath, RunwayMainPathId.ToString()));
		return g;
	}

	// Path points at those positions, each facing along the path there.
	static PathPoint[] PathPoints(Path path, Vector3[] pos)
	{
		var points = new PathPoint[pos.Length];
		for (int i = 0; i < pos.Length; i++)
		{
			Vector3 dir = pos[Mathf.Min(i + 1, pos.Length - 1)] - pos[Mathf.Max(i - 1, 0)];
			points[i] = PathPt(path, pos[i], dir);
			points[i].PointId = i;
		}
		path.FirstPoint = points[0];
		path.NextPointId = pos.Length;
		return points;
	}

	static PathSegment Seg(PathPoint start, PathPoint end, params PathSegment.ParamKind[] kinds)
	{
		Segment(start, end);
		PathSegment s = start.SegmentsOut[start.SegmentsOut.Length - 1];
		s.SegmentId = start.Path.NextSegmentId - 1;
		s.Params = System.Array.ConvertAll(kinds, k => new PathSegment.Param(k, k == PathSegment.ParamKind.StartTakeOff || k == PathSegment.ParamKind.FinalApproach ? "0" : ""));
		return s;
	}

	// The runway's paths as the agents use them: registered under their ids, the roll along the runway, the final approach,
	// and that approach as the entry the autopilot lands through.
	static void RunwayPaths(WorldContainer container, PathsManager pm)
	{
		Runway rw = container.Airports[0].Runways[0];
		Path[] paths = { rw.MainDir, rw.BackDir };
		var approaches = new Runway.Approach[2];
		for (int i = 0; i < 2; i++)
		{
			Path p = paths[i];
			p.PathId = i == 0 ? RunwayMainPathId : RunwayBackPathId;
			p.Manager = pm;
			pm.Paths.Add(p);
			PathSegment roll = p.FirstPoint.SegmentsOut[0], rollOut = roll.PointEnd.SegmentsOut[0], final = roll.PointEnd.SegmentsIn[1];
			roll.SegmentId = 0;
			rollOut.SegmentId = 1;
			final.SegmentId = 2;
			roll.Params = new[] { new PathSegment.Param(PathSegment.ParamKind.Runway) };
			rollOut.Params = new[] { new PathSegment.Param(PathSegment.ParamKind.Runway) };
			final.Params = new[] { new PathSegment.Param(PathSegment.ParamKind.FinalApproach, "0") };
			approaches[i] = new Runway.Approach { TypeApproach = Runway.ApproachType.Entry, Segment = final };
		}
		rw.Approaches = approaches;
	}

	// The autopilot module of the game panel (TG; GG's gunship has its aim autopilot): speed, altitude and heading each a drag
	// area with its value, unit and light; the buttons with their lights; hover shown for a VTOL only.
	static void AutoPilotPanel(PanelGame panel)
	{
		var ap = Add<ModuleAutoPilotUI>("AutoPilot", panel.transform);
		Transform ui = Obj("AutoPilotUI", ap.transform, false).transform;
		ap.UIContainers = new[] { ui.gameObject };
		ap.SpeedModule = APValue(ap, "OnAPSpeed", ui, out ap.SpeedModulePivot, out ap.SpeedValLabel, out ap.SpeedUnitLabel, out ap.SpeedLightOn);
		ap.AltModule = APValue(ap, "OnAPAltitude", ui, out ap.AltModulePivot, out ap.AltValLabel, out ap.AltUnitLabel, out ap.AltLightOn);
		APValue(ap, "OnAPHeading", ui, out _, out ap.HeadingNumericLabel, out ap.HeadingCardinalLabel, out ap.HeadingLightOn);
		ap.StabilizeButton = Button("OnAPStabilize", ui, ap.gameObject).transform;
		ap.StabilizeButtonPivot = Obj("StabilizePivot", ui).transform;
		ap.LoiterButton = Button("OnAPToggleLoiter", ui, ap.gameObject).transform;
		ap.LoiterButtonPivot = Obj("LoiterPivot", ui).transform;
		ap.HoverButton = Button("OnAPToggleHover", ui, ap.gameObject).transform;
		ap.LoiterLightOn = Add<UISprite>("Light", ap.LoiterButton);
		ap.HoverLightOn = Add<UISprite>("Light", ap.HoverButton);
		ap.FollowRouteLightOn = Add<UISprite>("Light", Button("OnAPFollowRoute", ui, ap.gameObject).transform);
		ap.LandNearLightOn = Add<UISprite>("Light", Button("OnAPLandNear", ui, ap.gameObject).transform);
		Button("OnAPSetRoute", ui, ap.gameObject);
		ap.ActiveColor = Color.green;
		ap.InactiveColor = Color.white;
		panel.Modules = Append(panel.Modules, (ModuleGameUI)ap);
	}

	// A value of the autopilot: a drag area sending its message, with the value's labels and light; the module under its pivot.
	static Transform APValue(ModuleAutoPilotUI ap, string function, Transform ui, out Transform pivot, out UILabel value, out UILabel unit, out UISprite light)
	{
		var drag = Add<AxSimpleDrag>(function, ui);
		drag.Receiver = new Useful.EventReceivers { ReceiverObject = ap.gameObject, CallbackFunction = function };
		value = Label("Value", drag.transform);
		unit = Label("Unit", drag.transform);
		light = Add<UISprite>("Light", drag.transform);
		pivot = Obj(function + "Pivot", ui).transform;
		return drag.transform;
	}

	// The autopilot module of the game panel and the tilt-wing in the free-flight menu (TG), what the AI needs of the world.
	static void AI(UIManager ui, GameObject world, bool tg)
	{
		if (tg)
		{
			AutoPilotPanel(ui.GamePanel);
			MenuFreeFlight f = ((UIManagerTG)ui).FreeFlightMenu;
			var item = FFItem<MenuFreeFlight.AircraftItem>("OnSelectAircraft", "TILT-WING", "TiltWing", f.transform.Find("Aircraft"), f.gameObject, false, AircraftParams());
			item.Stats = "A tilt-wing. / Hovers, then flies on its wings";
			f.AircraftItems = Append(f.AircraftItems, item);
			f.SystemItems[0].Params = Append(f.SystemItems[0].Params, P(FFParamType.ItemAutoReturn));    // an aircraft left in flight lands itself
			f.CustomItems = Append(f.CustomItems, Custom("AUTO RETURN", "FF-AUTO-RETURN", FFParamType.ItemAutoReturn, f.ParamsContainers[5].Container.transform, f.gameObject, true));
			ui.MissionsMng.Unlocks = Append(ui.MissionsMng.Unlocks, new UnlockAcquisition { Description = "Auto return", UniqueId = "FF-AUTO-RETURN", Cost = 50 });
		}
		Transform container = world.transform.Find("WorldContainer");
		RunwayPaths(container.GetComponent<WorldContainer>(), container.Find("PathsManager").GetComponent<PathsManager>());
	}
}
