using UnityEngine;

// AI flight (A10-A12, V14): the AI input of the aircraft prefabs, the runway's paths for the agents (ids, kinds, approaches),
// the circuit path the AI flies, the autopilot module of the game panel, the VTOL and tilt-wing aircraft.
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

		Mission m = NewMission(mng.transform, "A-10", "Circuit", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "0"));
		m.MissionObjects.Add(MsObject(0, "Circuit", first, "0; 0; 0 | 0; 0; 0", Mission.MsTypeParam.None, CircuitPathId.ToString()));
		m.MissionObjects.Add(MsObject(1, "Glider", 0, "60; 1.85; 600 | 0; 180; 0", Mission.MsTypeParam.UserControlled, "0"));
		m.MissionObjects.Add(MsObject(2, "Trainee", 0, "0; 1.85; 980 | 0; 180; 0", Mission.MsTypeParam.UserControlled, "1",
			Mission.MsTypeParam.RoutePoints, CircuitPathId + " Start\r\n" + RunwayMainPathId + " Stop 1 0.3 -"));
		return new[] { m };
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

	// The autopilot module of the game panel (TG) and what the AI needs of the world.
	static void AI(PanelGame panel, GameObject world, bool tg)
	{
		if (tg) AutoPilotPanel(panel);
		Transform container = world.transform.Find("WorldContainer");
		RunwayPaths(container.GetComponent<WorldContainer>(), container.Find("PathsManager").GetComponent<PathsManager>());
	}
}
