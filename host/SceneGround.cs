/*
 * Builds the ground part of the scene as Unity objects: a paths manager with its prefab assets,
 * the vehicle and person control modules added to a game panel, and the prefabs and missions that
 * use them. GroundMissions appends five prefab entries and then refers to them by their offsets
 * from the old array length, so the entry order and those offsets must change together. Truck and
 * Pickup share the body built by Vehicle. The pickup's deck is a separate prefab, which Pickup
 * names by the same path it is registered under. Road builds the path the pickup's route names
 * through RoadPathId.
 */
using System.Linq;
using UnityEngine;

// The ground (V1-V5): the paths manager and a road path, a truck to drive (doors, ramp and flat, fuel, cockpit, person
// interaction), an AI pickup whose deck persons ride (proxy colliders), persons; the vehicle and person controls of the
// game panel; the mission "V-01" with all of them, and "V-02" with a person and a parked glider.
public static partial class Scene
{
	/// <summary>
	/// Used both as the Road object's parameter and in the pickup's route lines, so the route
	/// refers to the road this mission places.
	/// </summary>
	public const int RoadPathId = 4001;

	/// <summary>
	/// Each prefab field gets a fresh object passed through Asset. The component is then added to
	/// the object the field holds, not to the one passed in.
	/// </summary>
	public static PathsManager PathsMng(Transform parent)
	{
		var pm = Add<PathsManager>("PathsManager", parent);
		pm.PathPrefab = Asset(Obj("Path", null));
		pm.PathPrefab.AddComponent<Path>();
		pm.PathPointPrefab = Asset(Obj("PathPoint", null));
		pm.PathPointPrefab.AddComponent<PathPoint>();
		pm.PathSegmentPrefab = Asset(Obj("PathSegment", null));
		pm.PathSegmentPrefab.AddComponent<PathSegment>();
		return pm;
	}

	// The person's controls, the interaction panel (its buttons' functions change with the item looked at; a lit lamp
	// reads "ON"), and the vehicle's controls.
	static void GroundModules(PanelGame g)
	{
		// Every vehicle control sits under the one VehicleControls container listed in
		// UIContainers. The Joystick and Button helpers name each object after the function it
		// sends.
		var v = Add<ModuleVehicleUI>("ModuleVehicleUI", g.transform);
		Transform vc = Obj("VehicleControls", v.transform, false).transform;
		v.UIContainers = new[] { vc.gameObject };
		v.SteerJoystick = Joystick<AxJoystick>("ReceiveSteerInput", vc);
		v.ThrottleJoystick = Joystick<AxJoystick>("ReceiveThrottleInput", vc);
		v.BrakesButton = Button("ReceiveBrakesInput", vc, null);
		// Only the brakes button fires on press. The other buttons keep the trigger that Button
		// gives them.
		v.BrakesButton.trigger = UIButtonMessage.Trigger.OnPress;
		v.AutoBrakesButton = Button("ReceiveAutoBrakesInput", vc, null);
		v.ReverseButton = Button("ReceiveReverseInput", vc, null);
		v.CargoTransferButton = Button("OnReceiveCargoTransferOrder", vc, null);
		// The cargo and coupling buttons each carry their own TweenColor on the button object,
		// held in the module's matching field.
		v.CargoTransferTween = v.CargoTransferButton.gameObject.AddComponent<TweenColor>();
		// The coupling and switch-to-person buttons get the module's own object as receiver; the
		// other buttons get null.
		v.TrailerCouplingButton = Button("OnReceiveCouplingOrder", vc, v.gameObject);
		v.TrailerCouplingTween = v.TrailerCouplingButton.gameObject.AddComponent<TweenColor>();
		// Kept in no field; the module has no member for the switch button.
		Button("OnSwitchVehicleToInPerson", vc, v.gameObject);
		Blanks(v);

		var p = Add<ModulePersonUI>("ModulePersonUI", g.transform);
		Transform pc = Obj("PersonControls", p.transform, false).transform;
		p.UIContainers = new[] { pc.gameObject };
		p.MoveJoystick = Joystick<AxFloatingJoystick>("ReceiveMoveInput", pc);
		p.RotateJoystick = Joystick<AxFloatingJoystick>("ReceiveRotateInput", pc);
		p.ZoomJoystick = Joystick<AxJoystick>("ReceiveZoomInput", pc);
		// Only the zoom joystick is given the person module's object as its event receiver.
		p.ZoomJoystick.eventReceiver = p.gameObject;
		p.JumpButton = Button("ReceiveJumpInput", pc, null);
		p.ParachuteButton = Button("ReceiveParaInput", pc, null);
		// Four buttons, Interact1 to Interact4, all created inactive. Each one's Sprites holds its
		// Back sprite at index 0 and its Lamp label at index 1, which is where IdxFirstFrontSprite
		// points. The lamp label is created disabled.
		p.InteractButtons = new ButtonGeneric[4];
		for (int i = 0; i < 4; i++)
		{
			ButtonGeneric b = p.InteractButtons[i] = Generic("Interact" + (i + 1), p.gameObject);
			UILabel lamp = Label("Lamp", b.transform, "ON");
			lamp.enabled = false;
			b.Sprites = new UIWidget[] { Add<UISprite>("Back", b.transform), lamp };
			b.IdxFirstFrontSprite = 1;
			b.gameObject.SetActive(false);
		}
		p.InteractSlider = Add<UISlider>("InteractSlider", p.transform, false);
		p.InteractSliderLabel = Label("InteractSliderLabel", p.InteractSlider.transform);
		p.InteractLines = Obj("InteractLines", p.transform, false);
		p.InteractMainLine = Obj("InteractMainLine", p.InteractLines.transform).transform;
		Blanks(p);
		// Appends the vehicle module, then the person module, after the panel's existing modules,
		// so modules added earlier keep their indices.
		g.Modules = g.Modules.Concat(new ModuleGameUI[] { v, p }).ToArray();
	}

	/// <summary>
	/// One name serves as both the object name and the functionName the joystick sends. A Thumb
	/// child is added and assigned as its thumb. The AxJoystick constraint also admits
	/// AxFloatingJoystick.
	/// </summary>
	static T Joystick<T>(string function, Transform parent) where T : AxJoystick
	{
		var j = Add<T>(function, parent);
		j.functionName = function;
		j.thumb = Obj("Thumb", j.transform).transform;
		return j;
	}

	// The missions "V-01" and "V-02" and the prefabs their objects are made of.
	static Mission[] GroundMissions(MissionsManager mng)
	{
		// The count before appending. The new prefabs take indices first to first + 4 in the order
		// Truck, Pickup, Person, Road, Glider. For example, with 3 prefabs already present, Person
		// is 5 and the Glider is 7.
		int first = mng.Prefabs.Length;
		mng.Prefabs = mng.Prefabs.Concat(new[] {
			new MissionsManager.PrefabData { Name = "Truck", AssetName = "Vehicles/Truck", TypePrefab = MissionsManager.PrefabType.Vehicle },
			new MissionsManager.PrefabData { Name = "Pickup", AssetName = "Vehicles/Pickup", TypePrefab = MissionsManager.PrefabType.Vehicle },
			new MissionsManager.PrefabData { Name = "Person", AssetName = "Persons/Person", TypePrefab = MissionsManager.PrefabType.Person },
			new MissionsManager.PrefabData { Name = "Road", AssetName = "Paths/Road", TypePrefab = MissionsManager.PrefabType.Path },
			new MissionsManager.PrefabData { Name = "Glider", AssetName = "Aircraft/ParkedGlider", TypePrefab = MissionsManager.PrefabType.Aircraft } }).ToArray();
		// Each prefab is registered under the AssetName of its entry. PickupDeck has no entry,
		// only the path that the pickup's ProxyCollidersName uses.
		Prefab("Vehicles/Truck", Truck());
		Prefab("Vehicles/Pickup", Pickup());
		Prefab("Persons/Person", Person());
		Prefab("Paths/Road", Road());
		Prefab("Proxies/PickupDeck", PickupDeck());
		Prefab("Aircraft/ParkedGlider", ParkedPlane());

		Mission m = NewMission(mng.transform, "V-01", "Ground Crew", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "50"));
		m.MissionBriefing = "Ground Crew: drive the truck, work its doors, ride the pickup.";
		m.MissionPlan = new[] { new Mission.PlanSteps { Text = "Walk to the truck" }, new Mission.PlanSteps { Text = "Drive it" } };
		// The part before "|" is a position. Persons stand at y 0.2 because the person's capsule
		// reaches 0.2 below its origin, which puts its bottom on the ground at y 0.
		m.MissionObjects.Add(MsObject(0, "Pilot", first + 2, "56; 0.2; 1 | 0; 59; 0", Mission.MsTypeParam.UserControlled, "0"));
		m.MissionObjects.Add(MsObject(1, "Truck", first, "60; 0; 0 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "1"));
		m.MissionObjects.Add(MsObject(2, "Road", first + 3, "0; 0; 0 | 0; 0; 0", Mission.MsTypeParam.None, RoadPathId.ToString()));
		// The route is two lines joined by CRLF, each starting with the road's id. Its first point
		// matches the road's first point at (80, 0, -20).
		m.MissionObjects.Add(MsObject(3, "Pickup", first + 1, "80; 0; -20 | 0; 0; 0", Mission.MsTypeParam.RoutePoints,
			RoadPathId + " Start\r\n" + RoadPathId + " Stop 2 0.5 10"));
		// Worked example: the pickup stands at (80, 0, -20) and its Deck is at local (0, 1.2,
		// -0.8), so the deck is centred at (80, 1.2, -20.8). The passenger at z -22.2 is 1.4
		// behind that centre, inside the deck's 3.6 length, and at y 1.4 its capsule bottom rests
		// on the deck top at 1.2.
		m.MissionObjects.Add(MsObject(4, "Passenger", first + 2, "80; 1.4; -22.2 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "1"));

		Mission a = NewMission(mng.transform, "V-02", "Preflight", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "50"));
		a.MissionBriefing = "Preflight: walk to the glider, start its engine, board it.";
		a.MissionPlan = new[] { new Mission.PlanSteps { Text = "Walk to the glider" }, new Mission.PlanSteps { Text = "Fly it" } };
		a.MissionObjects.Add(MsObject(0, "Pilot", first + 2, "-65; 0.2; 4 | 0; 90; 0", Mission.MsTypeParam.UserControlled, "0"));
		// This object carries a second parameter pair after UserControlled, setting the engines'
		// initial RPM.
		a.MissionObjects.Add(MsObject(1, "Glider", first + 4, "-60; 1.85; 0 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "1",
			Mission.MsTypeParam.EnginesInitialRPM, "0"));
		return new[] { m, a };
	}

	// The glider parked for a person: from outside, at eye level, its pilot's seat and flight panel (to pilot it), engine, door.
	static GameObject ParkedPlane()
	{
		GameObject g = Plane("Glider", Vector3.zero, 0f);
		Transform t = g.transform;
		var interact = g.AddComponent<PersonAircraftInteract>();
		// Interior and CamViews are read from what Plane built. The cockpit from PlaneCockpit is
		// shared by the interaction and the views.
		interact.Interior = g.GetComponent<Interior>();
		var views = g.GetComponent<CamViews>();
		interact.Cockpit = views.Cockpit = PlaneCockpit(g);
		// The seat item is attached to the captain's cockpit camera pivot, found by its flavour.
		// The other three items are attached to the glider's root.
		Transform seat = views.FindCamPivotByFlavour(CamPivot.Flavour.Cockpit_Captain).transform;
		interact.Items = new[] {
			Item("PILOT_SEAT 0", PersonInteraction.TypeItem.CaptainSeat, seat, new Vector4(0f, -1.25f, 0f, 0.5f), PersonInteraction.TypeArea.Border),
			Item("FLIGHT_PANEL", PersonInteraction.TypeItem.FlightPanel, t, new Vector4(-1.6f, -0.25f, 3f, 0.4f), PersonInteraction.TypeArea.Border),
			Item("ENGINE 0", PersonInteraction.TypeItem.Engine, t, new Vector4(0f, -0.25f, 6.4f, 0.8f)),
			Item("DOOR 0", PersonInteraction.TypeItem.Door, t, new Vector4(-1.6f, -0.25f, 0f, 0.6f)) };
		return g;
	}

	// A road north from (80, 0, -20), a bend to the east at (80, 0, 40) - (110, 0, 70), then east to (160, 0, 70); 40 km/h.
	static GameObject Road()
	{
		GameObject g = Obj("Road", null);
		var path = g.AddComponent<Path>();
		Vector3[] pos = { new Vector3(80f, 0f, -20f), new Vector3(80f, 0f, 40f), new Vector3(110f, 0f, 70f), new Vector3(160f, 0f, 70f) };
		float[] heading = { 0f, 0f, 90f, 90f };
		// The loop makes four points and three segments. Segment i - 1 links point i - 1 (added as
		// its start, flag false) to point i (flag true), and the first pass only places point 0.
		var points = new PathPoint[pos.Length];
		for (int i = 0; i < pos.Length; i++)
		{
			PathPoint pt = points[i] = Add<PathPoint>("Point_" + i, g.transform);
			pt.transform.position = pos[i];
			pt.transform.eulerAngles = new Vector3(0f, heading[i], 0f);
			pt.PointId = i;
			pt.Path = path;
			if (i == 0) continue;
			var s = Add<PathSegment>("Seg_" + (i - 1), g.transform);
			s.SegmentId = i - 1;
			s.PointStart = points[i - 1];
			s.PointEnd = pt;
			// Only segment 1, from (80, 0, 40) to (110, 0, 70) where the heading turns from 0 to
			// 90, gets the curve lengths; the other two get the straight ones.
			s.StartRelLength = s.EndRelLength = i == 2 ? PathSegment.DefaultCurveRelLengths : PathSegment.DefaultStraightRelLengths;
			s.Params = new[] { new PathSegment.Param(PathSegment.ParamKind.Street, "40") };
			points[i - 1].AddSegment(s, false);
			pt.AddSegment(s, true);
		}
		path.FirstPoint = points[0];
		// The id counters continue past the ids used: points 0 to 3 give 4, segments 0 to 2 give
		// 3.
		path.NumPoints = path.NextPointId = pos.Length;
		path.NextSegmentId = pos.Length - 1;
		return g;
	}

	// A vehicle as the game's vehicle prefabs are made: body, four wheels (front steering, rear driving), physics and views.
	static VehiclePhysics Vehicle(string name, float bodyHeight)
	{
		GameObject g = Obj(name, null);
		g.layer = LayerMask.NameToLayer("Vehicles");
		Transform t = g.transform;
		g.AddComponent<Rigidbody>().mass = 1500f;
		var box = g.AddComponent<BoxCollider>();
		// The box's bottom sits at local y 0.5, level with the wheels. The truck's 1.6 gives a box
		// from 0.5 to 2.1, the pickup's 0.6 a box from 0.5 to 1.1.
		box.center = new Vector3(0f, 0.5f + bodyHeight * 0.5f, 0f);
		box.size = new Vector3(2f, bodyHeight, 6f);
		var vp = g.AddComponent<VehiclePhysics>();
		vp.CenterOfMass = Obj("CenterOfMass", t).transform;
		vp.CenterOfMass.localPosition = new Vector3(0f, 0.8f, 0f);
		vp.InertiaTensor = new Vector3(3f, 3.3f, 0.6f);
		vp.SizeVehicle = new Vector3(2f, 2f, 6f);
		vp.FixedAxleLocalZ = -1.8f;
		// The wheel order is FL, RL, FR, RR. Wheels at z 1.8 steer and wheels at z -1.8 drive, and
		// FixedAxleLocalZ is the rear axle's z.
		vp.Wheels = new[] { VehicleWheel(t, "WheelFL", -0.9f, 1.8f), VehicleWheel(t, "WheelRL", -0.9f, -1.8f), VehicleWheel(t, "WheelFR", 0.9f, 1.8f), VehicleWheel(t, "WheelRR", 0.9f, -1.8f) };
		vp.WarningEventReceivers = new[] { new Useful.EventReceivers { CallbackFunction = "_Reserved_WarningsDisplay_" } };

		var views = g.AddComponent<CamViews>();
		views.PhysSystem = vp;
		// Truck reads the cockpit pivot back as Pivots[1], so this order must stay.
		views.Pivots = new[] {
			Pivot("CamFloating", t, CamPivot.Flavour.Forward_Floating, CamPivot.Category.Floating, new Vector3(0f, 2f, -8f), 60f, 12f, 4f),
			Pivot("CamCockpit", t, CamPivot.Flavour.Cockpit_Captain, CamPivot.Category.Interior, new Vector3(-0.5f, 1.6f, 1f), 60f) };
		foreach (CamPivot p in views.Pivots) p.Group = CamPivot.Grouping.VehicleBase;
		return vp;
	}

	static VehiclePhysics.WheelParams VehicleWheel(Transform vehicle, string name, float x, float z)
	{
		var w = Add<WheelCollider>(name, vehicle);
		w.transform.localPosition = new Vector3(x, 0.5f, z);
		w.radius = 0.35f;
		return new VehiclePhysics.WheelParams { WCollider = w, Model = Obj(name + "Model", vehicle).transform, Steerable = z > 0f, Motor = z < 0f };
	}

	// The truck the player drives: fuel, cockpit, crew door, rear ramp and flat (twins, speed-limited), and what a person
	// standing near it can look at: the truck (drive), the driver's seat, the door, the ramp, and inside the cab the controls.
	static GameObject Truck()
	{
		VehiclePhysics vp = Vehicle("Truck", 1.6f);
		GameObject g = vp.gameObject;
		Transform t = g.transform;

		// Fuel is tied to the same VehiclePhysics as the views.
		var fuel = g.AddComponent<FuelSystem>();
		fuel.PhysSystem = vp;
		fuel.Capacity = 40f;
		fuel.ConsRateIdle = 0.02f;
		fuel.ConsRateFull = 1f;

		var input = g.AddComponent<VehicleUserInput>();
		input.CamRabbit = Obj("CamRabbit", t).transform;
		input.CamRabbit.localPosition = new Vector3(0f, 2f, 10f);
		input.AuxiliaryCommands = new[] {
			new Controllable.AuxCommand { AxisName = "AutoBrakes", OnDownOnly = true },
			new Controllable.AuxCommand { AxisName = "Reversers", OnDownOnly = true } };

		var anim = g.AddComponent<Animation>();
		// The clip names match the AnimClipName of the door operations below.
		anim.AddClip(new AnimationClip { name = "Door", length = 1.5f }, "Door");
		anim.AddClip(new AnimationClip { name = "Ramp", length = 3f }, "Ramp");
		anim.AddClip(new AnimationClip { name = "Flat", length = 2f }, "Flat");
		var interior = g.AddComponent<Interior>();
		interior.InnerObjects = new[] { Obj("CargoInterior", t, false) };
		// IdxTwinOperation is an index into this array: RAMP (1) names FLAT (2), and FLAT names
		// RAMP. Reordering breaks the pairing. DOOR uses -1 and has no limit on speed.
		interior.DoorsOperations = new[] {
			new Interior.DoorOperation { TextLabel = "DOOR", AnimClipName = "Door", Door = Obj("DriverDoor", t).transform, IdxTwinOperation = -1, IdxReparenting = -1 },
			new Interior.DoorOperation { TextLabel = "RAMP", AnimClipName = "Ramp", Door = Obj("Ramp", t).transform, IdxTwinOperation = 2, IdxReparenting = -1, SpeedLimit = 10f },
			new Interior.DoorOperation { TextLabel = "FLAT", AnimClipName = "Flat", Door = Obj("Flat", t).transform, IdxTwinOperation = 1, IdxReparenting = -1, SpeedLimit = 10f } };

		var cockpit = g.AddComponent<VehicleCockpit>();
		Blanks(cockpit);
		var views = g.GetComponent<CamViews>();
		views.Interior = interior;
		views.Cockpit = cockpit;

		var interact = g.AddComponent<PersonVehicleInteract>();
		interact.Interior = interior;
		interact.Cockpit = cockpit;
		Transform cab = Obj("Cab", t).transform;
		cab.localPosition = new Vector3(0f, 1.55f, 1.5f);
		// The interior and cockpit areas are the same box around the Cab transform, 1.55 up and
		// 1.5 forward.
		interact.InteriorArea = new Useful.Area { CenterTrans = cab, Extents = new Vector3(1f, 0.6f, 1.5f) };
		interact.CockpitArea = new Useful.Area { CenterTrans = cab, Extents = new Vector3(1f, 0.6f, 1.5f) };
		Transform seat = views.Pivots[1].transform;
		// The numbers in "DOOR 0" and "RAMP 1" match those operations' indices in DoorsOperations.
		// The seat item uses the cockpit pivot as its container; the others use the truck's root.
		interact.Items = new[] {
			Item("TRUCK", PersonInteraction.TypeItem.Vehicle, t, new Vector4(0f, 1.4f, 3.4f, 0.8f)),
			Item("DRIVER_SEAT 0", PersonInteraction.TypeItem.CaptainSeat, seat, new Vector4(0f, 0f, 0f, 0.4f), PersonInteraction.TypeArea.Border),
			Item("DOOR 0", PersonInteraction.TypeItem.Door, t, new Vector4(-1.1f, 1.6f, -0.5f, 0.6f)),
			Item("RAMP 1", PersonInteraction.TypeItem.CargoRamp, t, new Vector4(0f, 1.6f, -3.2f, 0.8f)),
			Item("CONTROLS", PersonInteraction.TypeItem.VehicleControls, t, new Vector4(-0.5f, 1.5f, 2f, 0.3f)) };
		// The one exit is 2.2 to the left of the centre line, with a yaw of 270.
		Transform exit = Obj("ExitLeft", t).transform;
		exit.localPosition = new Vector3(-2.2f, 0.25f, 1f);
		exit.localEulerAngles = new Vector3(0f, 270f, 0f);
		interact.ExitLocations = new[] { exit };
		return g;
	}

	static PersonInteraction.InteractiveItem Item(string prms, PersonInteraction.TypeItem type, Transform container, Vector4 sphere,
		PersonInteraction.TypeArea area = PersonInteraction.TypeArea.Undefined)
	{
		// Each item gets a single-entry Spheres array. When no area is passed, AreaType is
		// Undefined.
		return new PersonInteraction.InteractiveItem { Params = prms, ItemType = type, AreaType = area, Container = container, Spheres = new[] { sphere } };
	}

	// The pickup the AI drives on the road; persons ride its deck, a proxy collider that follows it.
	static GameObject Pickup()
	{
		VehiclePhysics vp = Vehicle("Pickup", 0.6f);
		GameObject g = vp.gameObject;
		Transform t = g.transform;
		// Matches the path under which GroundMissions registers PickupDeck. The Deck child placed
		// next is the transform named by the proxy's NameMainLinkedTrans.
		vp.ProxyCollidersName = "Proxies/PickupDeck";
		Obj("Deck", t).transform.localPosition = new Vector3(0f, 1.2f, -0.8f);

		var ai = g.AddComponent<VehicleAIInput>();
		ai.PathPivotForward = Obj("PathPivotForward", t).transform;
		ai.PathPivotForward.localPosition = new Vector3(0f, 0f, 1.8f);
		ai.PathPivotReverse = Obj("PathPivotReverse", t).transform;
		ai.PathPivotReverse.localPosition = new Vector3(0f, 0f, -1.8f);
		// The entries are listed in ascending order of their first component, from 0 to 100, as is
		// the turn table below.
		ai.SpeedDecel = new[] { new Vector2(0f, -1f), new Vector2(20f, -1.3f), new Vector2(30f, -1.9f), new Vector2(45f, -2.4f),
			new Vector2(64f, -2.9f), new Vector2(100f, -3.7f) };
		ai.TurnRadSpeedDist = new[] { new Vector3(0f, 10f, 1.2f), new Vector3(10f, 15f, 0f), new Vector3(25f, 25f, 0f),
			new Vector3(50f, 40f, 0f), new Vector3(100f, 60f, 0f) };
		return g;
	}

	static GameObject PickupDeck()
	{
		GameObject g = Obj("PickupDeck", null);
		// The layer is set on Floor as well, because a GameObject's layer applies only to that
		// object. The body is kinematic and ignores gravity.
		g.layer = Useful.ProxyCollPersOnlyLayer;
		var body = g.AddComponent<Rigidbody>();
		body.isKinematic = true;
		body.useGravity = false;
		g.AddComponent<ProxyColliders>().NameMainLinkedTrans = "Deck";
		GameObject floor = Obj("Floor", g.transform);
		floor.layer = Useful.ProxyCollPersOnlyLayer;
		var box = floor.AddComponent<BoxCollider>();
		// The floor's top face is at the proxy's local y 0, and it measures 1.9 by 3.6, within the
		// pickup's 2 by 6 box.
		box.center = new Vector3(0f, -0.1f, 0f);
		box.size = new Vector3(1.9f, 0.2f, 3.6f);
		return g;
	}

	// A person: body, physics, user input (the "Jump" key presses the jump button), parachute, the eye camera pivot.
	static GameObject Person()
	{
		GameObject g = Obj("Person", null);
		g.layer = Useful.PersonsLayer;
		Transform t = g.transform;
		var body = g.AddComponent<Rigidbody>();
		body.mass = 80f;
		body.constraints = (RigidbodyConstraints)112;  // rotation frozen
		var capsule = g.AddComponent<CapsuleCollider>();
		// With centre 0.7 and height 1.8, the capsule runs from -0.2 to 1.6 on the local y axis.
		capsule.center = new Vector3(0f, 0.7f, 0f);
		capsule.height = 1.8f;
		capsule.radius = PersonPhysics.HumanRadius;
		var pp = g.AddComponent<PersonPhysics>();
		// Only these three layers are set in the mask.
		pp.CheckMask = LayerMask.GetMask("Default", "Structures", "Vehicles");

		var para = g.AddComponent<Parachute>();
		para.ParaContainer = Obj("ParaContainer", t, false).transform;
		var input = g.AddComponent<PersonUserInput>();
		input.Parachute = para;
		Canopy(para);
		// The aux command uses the Jump axis, only on the key's down.
		input.AuxiliaryCommands = new[] { new Controllable.AuxCommand { AxisName = "Jump", OnDownOnly = true } };
		var views = g.AddComponent<CamViews>();
		views.PhysSystem = pp;
		// The single camera pivot sits at 1.4 above the person's origin, in the PersonBase group.
		views.Pivots = new[] { Pivot("CamPerson", t, CamPivot.Flavour.Person_Attached, CamPivot.Category.Near, new Vector3(0f, 1.4f, 0f), 60f) };
		views.Pivots[0].Group = CamPivot.Grouping.PersonBase;
		return g;
	}
}
