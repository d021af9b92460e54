using System.Linq;
using UnityEngine;

// Cargo and fuel (V6-V13): a cargo plane (a hold whose floor carries a jeep, pallets with parachutes), cargo trucks, a tractor and
// its trailer, a fuel truck, an amphibian and a floating truck, the lifter (a tilt-wing with a hold and a hook, in free flight), a
// plane refuelled in flight and the AI tanker; the world's fuel station and sea quay; the airdrop, hook and aircraft fuel submodules
// of the game panel; the missions "V-07" to "V-13".
public static partial class Scene
{
	static Mission[] CargoMissions(MissionsManager mng)
	{
		int first = mng.Prefabs.Length;
		mng.Prefabs = Append(mng.Prefabs,
			new MissionsManager.PrefabData { Name = "Bowser", AssetName = "Vehicles/Bowser", TypePrefab = MissionsManager.PrefabType.Vehicle },
			new MissionsManager.PrefabData { Name = "Tractor", AssetName = "Vehicles/Tractor", TypePrefab = MissionsManager.PrefabType.Vehicle },
			new MissionsManager.PrefabData { Name = "Trailer", AssetName = "Vehicles/Trailer", TypePrefab = MissionsManager.PrefabType.Misc },
			new MissionsManager.PrefabData { Name = "CargoPlane", AssetName = "Aircraft/CargoPlane", TypePrefab = MissionsManager.PrefabType.Aircraft },
			new MissionsManager.PrefabData { Name = "Jeep", AssetName = "Vehicles/Jeep", TypePrefab = MissionsManager.PrefabType.Vehicle },
			new MissionsManager.PrefabData { Name = "Pallet", AssetName = "Cargo/Pallet", TypePrefab = MissionsManager.PrefabType.CargoItem },
			new MissionsManager.PrefabData { Name = "CargoTruck", AssetName = "Vehicles/CargoTruck", TypePrefab = MissionsManager.PrefabType.Vehicle },
			new MissionsManager.PrefabData { Name = "Amphibian", AssetName = "Vehicles/Amphibian", TypePrefab = MissionsManager.PrefabType.Vehicle },
			new MissionsManager.PrefabData { Name = "FloatTruck", AssetName = "Vehicles/FloatTruck", TypePrefab = MissionsManager.PrefabType.Vehicle },
			new MissionsManager.PrefabData { Name = "Lifter", AssetName = "Aircraft/Lifter", TypePrefab = MissionsManager.PrefabType.Aircraft },
			new MissionsManager.PrefabData { Name = "Refueler", AssetName = "Aircraft/Refueler", TypePrefab = MissionsManager.PrefabType.Aircraft },
			new MissionsManager.PrefabData { Name = "AI-KC-400", AssetName = "Aircraft/Tanker", TypePrefab = MissionsManager.PrefabType.Aircraft });
		mng.VehiclesPrep = Append(mng.VehiclesPrep, new MissionsManager.VehiclePrepPrms { NamePrefabData = "Aircraft/CargoPlane", PivotAboveGnd = 1.8f,
			SetInMotionParams = "300", PivotCargoLocal = new Vector3(0f, -1.7f, -2f), PivotPersonLocal = new Vector3(0f, -1.5f, -2f), Liveries = new string[0] },
			new MissionsManager.VehiclePrepPrms { NamePrefabData = "Lifter", PivotAboveGnd = 1.8f, SetInMotionParams = "250", Liveries = new string[0] },
			new MissionsManager.VehiclePrepPrms { NamePrefabData = "Aircraft/Lifter", PivotCargoLocal = new Vector3(0f, -1.7f, -2f), Liveries = new string[0] });
		GameObject truck = Resources.Load<GameObject>("Vehicles/Truck");
		truck.GetComponent<FuelSystem>().Intake = At("FuelIntake", truck.transform, -1.1f, 1f, -1f);
		Prefab("Vehicles/Bowser", Bowser());
		Prefab("Vehicles/Tractor", Tractor());
		Prefab("Vehicles/Trailer", Trailer());
		Prefab("Aircraft/CargoPlane", CargoPlane());
		Prefab("Proxies/CargoHold", CargoHold());
		Prefab("Vehicles/Jeep", Jeep());
		Prefab("Cargo/Pallet", Pallet());
		Prefab("Vehicles/CargoTruck", CargoTruck());
		Prefab("Vehicles/Amphibian", Amphibian());
		Prefab("Vehicles/FloatTruck", FloatTruck());
		Prefab("Aircraft/Lifter", Lifter());
		Prefab("Aircraft/Refueler", Refueler());
		Prefab("Aircraft/Tanker", Tanker());

		Mission Ms(string code, string title) => NewMission(mng.transform, code, title, LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "0"));
		Mission drop = Ms("V-07", "Airdrop");
		drop.MissionObjects.Add(MsObject(0, "CargoPlane", first + 3, "500; 400; -3000 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0",
			Mission.MsTypeParam.SetInFlight, "300"));
		drop.MissionObjects.Add(MsObject(1, "Jeep", first + 4, "", Mission.MsTypeParam.SetInTransport, "0; -1", Mission.MsTypeParam.EnableParachute, ""));
		drop.MissionObjects.Add(MsObject(2, "Pallet1", first + 5, "0; 0; 0 | 0; 0; 0", Mission.MsTypeParam.SetInTransport, "0; -1.5"));
		drop.MissionObjects.Add(MsObject(3, "Pallet2", first + 5, "0; 0; 0 | 0; 0; 0", Mission.MsTypeParam.SetInTransport, "0; -2.5"));
		drop.MissionObjects.Add(MsObject(4, "Loadmaster", mng.FindPrefabIdx("Person"), "", Mission.MsTypeParam.UserControlled, "1", Mission.MsTypeParam.SetInTransport, "0; 3.8; 0; 1"));
		Transform cps = Obj("V-07", null).transform;             // the drop zone, a pad for cargo 100 m long, 500 m ahead
		var zone = (CheckpointLanding)Cp(cps, mng.PrefabCheckpointLanding, 1, null, new Vector3(500f, 0f, -2440f));
		zone.RestrictedTo = PhysTypeSystem.CargoItem;
		zone.SetLength(100f);
		zone.SetWidth(40f);
		Prefab("Missions/V-07", cps.gameObject);

		Mission unload = Ms("V-08", "Unload");          // the jeep in the hold faces the ramp; the pilot stands behind the plane
		unload.MissionObjects.Add(MsObject(0, "Pilot", mng.FindPrefabIdx("Person"), "-302.5; 0.2; 590 | 0; 28; 0", Mission.MsTypeParam.UserControlled, "0"));
		unload.MissionObjects.Add(MsObject(1, "CargoPlane", first + 3, "-300; 1.85; 600 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "2",
			Mission.MsTypeParam.EnginesInitialRPM, "0"));
		unload.MissionObjects.Add(MsObject(2, "Jeep", first + 4, "", Mission.MsTypeParam.UserControlled, "1", Mission.MsTypeParam.SetInTransport, "1; 0; 0; 1"));

		Mission transfer = Ms("V-09", "Transfer");      // two cargo trucks back to back, the loader's pallets for the hauler
		transfer.MissionObjects.Add(MsObject(0, "Hauler", first + 6, "-200; 0; 700 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0"));
		transfer.MissionObjects.Add(MsObject(1, "Loader", first + 6, "-200; 0; 692 | 0; 180; 0", Mission.MsTypeParam.UserControlled, "1"));
		for (int i = 0; i < 3; i++)
			transfer.MissionObjects.Add(MsObject(2 + i, "Pallet" + i, first + 5, "0; 0; 0 | 0; 0; 0", Mission.MsTypeParam.SetInTransport, "1; " + (1 - i)));

		Mission tow = Ms("V-10", "Trailer");            // the trailer's coupling pin right at the tractor's
		tow.MissionObjects.Add(MsObject(0, "Tractor", first + 1, "-100; 0; 400 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0"));
		tow.MissionObjects.Add(MsObject(1, "Trailer", first + 2, "-100; 0; 392.2 | 0; 0; 0", Mission.MsTypeParam.NotUnderTempObj, ""));

		Mission fuel = Ms("V-11", "Fuel Stop");         // the truck low on fuel beside the station, the fuel truck 25 m away
		fuel.MissionObjects.Add(MsObject(0, "Truck", mng.FindPrefabIdx("Truck"), "-146; 0; 200 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0",
			Mission.MsTypeParam.FuelQuantity, "0.2"));
		fuel.MissionObjects.Add(MsObject(1, "Bowser", first, "-146; 0; 225 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "1",
			Mission.MsTypeParam.FuelQuantity, "0.5"));

		Mission air = Ms("V-12", "Tanker");             // at the tanker's altitude, two planes fitted with the probe (the wingman in trail where the tanker comes), one not
		air.MissionObjects.Add(MsObject(0, "Refueler", first + 10, "0; 2300; -3000 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0",
			Mission.MsTypeParam.SetInFlight, "350", Mission.MsTypeParam.FuelQuantity, "0.3", Mission.MsTypeParam.RefuelableInFlight, "1"));
		air.MissionObjects.Add(MsObject(1, "NoProbe", first + 10, "300; 2300; -3000 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "1",
			Mission.MsTypeParam.SetInFlight, "350", Mission.MsTypeParam.FuelQuantity, "0.3"));
		air.MissionObjects.Add(MsObject(2, "Wingman", first + 10, "1448.09; 2314.18; -2160 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "2",
			Mission.MsTypeParam.SetInFlight, "350", Mission.MsTypeParam.FuelQuantity, "0.3", Mission.MsTypeParam.RefuelableInFlight, "1"));

		Mission sea = Ms("V-13", "Into the Sea");       // on the quay, facing the sea
		sea.MissionObjects.Add(MsObject(0, "Amphibian", first + 7, "9990; 2; 300 | 0; 90; 0", Mission.MsTypeParam.UserControlled, "0"));
		sea.MissionObjects.Add(MsObject(1, "FloatTruck", first + 8, "9990; 2; 320 | 0; 90; 0", Mission.MsTypeParam.UserControlled, "1"));
		return new[] { drop, unload, transfer, tow, fuel, sea, air };
	}

	// The aircraft module's airdrop and hook submodules (the multipurpose drawer's cargo and hook shelves send them their buttons) and
	// fuel drawer; the lifter in the free-flight menu with the pallets it can carry; the world's fuel station with the hoses the
	// fueling manager lays, its air tanker's slot and marker; the quay.
	static void CargoPanel(UIManager ui, GameObject world)
	{
		PanelGame panel = ui.GamePanel;
		var common = panel.GetModule<ModuleAircraftCommonUI>();
		var airdrop = common.gameObject.AddComponent<SubModuleAirdropUI>();
		ButtonGeneric[] drop = FixedButtons(common, MultiDrawerShelves.ShelfType.Cargo, "OnPrepareAirdrop", "OnAirdrop");
		airdrop.PrepLightON = Add<UISprite>("PrepLight", drop[0].transform);
		airdrop.DropButton = drop[1].gameObject.AddComponent<UIButton>();
		var drag = Add<AxSimpleDrag>("OnItemsToDrop", drop[0].transform.parent);
		drag.Receiver = new Useful.EventReceivers { ReceiverObject = common.gameObject, CallbackFunction = "OnItemsToDrop" };
		airdrop.ItemsDropLabel = Label("ItemsToDrop", drag.transform);
		var hook = common.gameObject.AddComponent<SubModuleHookUI>();
		ButtonGeneric[] lift = FixedButtons(common, MultiDrawerShelves.ShelfType.Hook, "OnPrepareHook", "OnAttachDetachHook", "OnSpecialHookView");
		hook.PrepLightON = Add<UISprite>("PrepLight", lift[0].transform);
		hook.AttachedLightON = Add<UISprite>("AttachedLight", lift[1].transform);
		hook.ViewLightON = Add<UISprite>("ViewLight", lift[2].transform);
		common.SubModules = Append(common.SubModules, airdrop, hook, FuelDrawer(common.UIContainers[0].transform));
		if (ui is UIManagerTG tg)
		{
			MenuFreeFlight f = tg.FreeFlightMenu;
			var lifter = FFItem<MenuFreeFlight.AircraftItem>("OnSelectAircraft", "LIFTER", "Lifter", f.transform.Find("Aircraft"), f.gameObject, false,
				Append(AircraftParams(), P(FFParamType.ItemPlanePackages)));
			lifter.Stats = "A tilt-wing with a cargo bay and a hook.";
			f.AircraftItems = Append(f.AircraftItems, lifter);
			f.CustomItems = Append(f.CustomItems, Custom("PALLETS", "Pallet", FFParamType.ItemPlanePackages, f.ParamsContainers[0].Container.transform, f.gameObject));
		}

		var fm = world.transform.Find("FuelingManager").GetComponent<FuelingManager>();
		GameObject hose = Asset(Obj("Hose", null));
		At("End", hose.transform, 0f, 0f, 0.25f);
		fm.HoseCurvedPrefab = fm.HoseCurvedTwist18Prefab = hose;
		fm.HosePrefabs = new[] { new FuelingManager.SpecificHosePrefab { Prefab = hose, IdentifierNames = new[] { "" } } };
		fm.HoseProceduralPrefab = Asset(Add<MeshFilter>("HoseProcedural", null).gameObject);
		fm.HoseProceduralSection = Obj("HoseSection", fm.transform).transform;
		var station = Add<FuelStation>("FuelStation", world.transform.Find("WorldContainer"));
		station.transform.position = new Vector3(-152f, 0f, 200f);
		Hoses(station, 4f);
		fm.FuelStations = new[] { station };
		fm.AirTankers = new[] { new FuelingManager.AirTankerData() };
		fm.SpeedAirTankerKMH = 350f;                                  // the receivers' cruise
		MarkersDisplay markers = panel.MarkDisplay;                  // the tanker's marker, with its label
		while (markers.PrefabsTargetTypes.Length <= 7) markers.PrefabsTargetTypes = Append(markers.PrefabsTargetTypes, (GameObject)null);
		if (markers.PrefabsTargetTypes[7] == null) markers.PrefabsTargetTypes[7] = Asset(Add<UISprite>("MarkerAircraft", null).gameObject);
		if (markers.PrefabsTargetTypes[7].GetComponentsInChildren<UILabel>(true).Length == 0) Label("Label", markers.PrefabsTargetTypes[7].transform);
		GameObject shore = Obj("Shore", world.transform.Find("WorldContainer"));     // a quay 2 m above the sea, at the ground's eastern edge
		shore.layer = LayerMask.NameToLayer(Useful.TerrainsLayerName);
		shore.AddComponent<BoxCollider>().size = new Vector3(100f, 4f, 200f);
		shore.transform.localPosition = new Vector3(9950f, 0f, 300f);
	}

	// A drawer shelf's fixed buttons, sending to the module.
	static ButtonGeneric[] FixedButtons(ModuleAircraftCommonUI module, MultiDrawerShelves.ShelfType type, params string[] functions)
	{
		MultiDrawerShelves.ShelfData shelf = module.MultipurposeDrawer.FindDrawerShelf(type);
		shelf.FixedBttns = System.Array.ConvertAll(functions, f => Generic(f, module.gameObject, f));
		foreach (ButtonGeneric b in shelf.FixedBttns) b.transform.SetParent(shelf.BttnsContainer, false);
		return shelf.FixedBttns;
	}

	// A hose drum, the hose from it and the nozzle (each holding its connection); its transfer rate in litres a second.
	static void Hoses(FuelStation s, float rate)
	{
		Transform t = s.transform;
		s.HoseDrum = At("HoseDrum", t, 0f, 1f, 0f);
		At("DrumSection", s.HoseDrum, 0f, 0f, 0f);
		s.HoseFromDrum = At("HoseFromDrum", t, 0f, 1f, 0f).gameObject;
		At("End", s.HoseFromDrum.transform, 0f, 0f, 0.5f);
		s.HoseFromDrum.SetActive(false);
		s.FuelNozzle = At("Nozzle", t, 0f, 1f, 0f);
		At("Connection", s.FuelNozzle, 0f, 0f, -0.2f);
		s.DistHoseAround = 1f;
		s.TransferRate = rate;
	}

	static Interior.DoorOperation Door(string label, string clip, Transform t)
	{
		return new Interior.DoorOperation { TextLabel = label, AnimClipName = clip, Door = Obj(label, t).transform, IdxTwinOperation = -1, IdxReparenting = -1,
			AnimLimitCapsules = new Transform[0] };
	}

	static Transform At(string name, Transform parent, float x, float y, float z)
	{
		Transform t = Obj(name, parent).transform;
		t.localPosition = new Vector3(x, y, z);
		return t;
	}

	// The fuel truck: a truck with a big tank and a hose drum on its back.
	static GameObject Bowser()
	{
		GameObject g = Truck();
		g.name = "Bowser";
		var fuel = g.GetComponent<FuelSystem>();
		fuel.Capacity = 4000f;
		fuel.Intake = At("FuelIntake", g.transform, -1.1f, 1f, -1f);
		var tanker = g.AddComponent<VehicleTanker>();
		tanker.FuelSystem = fuel;
		Hoses(tanker, 4f);
		tanker.HoseDrum.localPosition = new Vector3(0f, 1.5f, -2.5f);
		return g;
	}

	// The tractor: a truck with its coupling at the back.
	static GameObject Tractor()
	{
		GameObject g = Truck();
		g.name = "Tractor";
		var c = g.AddComponent<TrailerCoupling>();
		c.Vehicle = g.GetComponent<VehiclePhysics>();
		c.PivotCoupling = At("Coupling", g.transform, 0f, 0.9f, -3.3f);
		return g;
	}

	// A platform trailer: two wheels at the back, a leg at the front that folds while coupled.
	static GameObject Trailer()
	{
		GameObject g = Obj("Trailer", null);
		g.layer = Useful.VehiclesLayer;
		Transform t = g.transform;
		g.AddComponent<Rigidbody>().mass = 1000f;
		var box = g.AddComponent<BoxCollider>();
		box.center = new Vector3(0f, 1.2f, 0f);
		box.size = new Vector3(2f, 0.4f, 7f);
		var tp = g.AddComponent<TrailerPhysics>();
		tp.PivotCoupling = At("Coupling", t, 0f, 0.9f, 4.5f);
		tp.CenterOfMass = At("CenterOfMass", t, 0f, 1f, 0f);
		tp.InertiaTensor = new Vector3(3f, 3.3f, 0.6f);
		tp.SizeTrailer = new Vector3(2f, 1.5f, 7f);
		tp.Wheels = new[] { VehicleWheel(t, "WheelL", -0.9f, -2.5f), VehicleWheel(t, "WheelR", 0.9f, -2.5f) };
		tp.Legs = At("Legs", t, 0f, 1f, 3f);
		var leg = Add<WheelCollider>("Leg", tp.Legs);    // its foot on a spring, braked
		leg.transform.localPosition = new Vector3(0f, -0.7f, 0f);
		leg.radius = 0.15f;
		leg.brakeTorque = 1e5f;
		tp.SupportColliders = new Collider[] { leg };
		tp.BulbsParticles = Add<ParticleSystem>("Bulbs", t);
		tp.Bulbs = new ObjectLights.BulbLight[0];
		return g;
	}

	// The cargo plane: a rear ramp and flat over its hold, a cargo bay on the hold's floor, the floor a proxy that carries vehicles;
	// a person outside sees the ramp.
	static GameObject CargoPlane()
	{
		GameObject g = Plane("CargoPlane", Vector3.zero, 0f);
		Transform t = g.transform;
		var anim = g.GetComponent<Animation>();
		anim.AddClip(new AnimationClip { name = "Ramp", length = 3f }, "Ramp");
		anim.AddClip(new AnimationClip { name = "Flat", length = 2f }, "Flat");
		var interior = g.GetComponent<Interior>();
		interior.DoorsOperations = Append(interior.DoorsOperations, Door("RAMP", "Ramp", t), Door("FLAT", "Flat", t));
		g.GetComponent<BoxCollider>().center = new Vector3(0f, 1.5f, 0f);     // the hull over the hold
		var ap = g.GetComponent<AircraftPhysics>();
		ap.ProxyCollidersName = "Proxies/CargoHold";
		At("Hold", t, 0f, -1.7f, -2f);
		var bay = g.AddComponent<CargoBay>();
		bay.InitializationOrder = 200;     // after the aircraft, whose proxy holds the bay's pivot
		bay.PhysSystem = ap;
		bay.Interior = interior;
		bay.DistFront = bay.DistBack = 4f;
		bay.Width = 2.5f;
		bay.LengthRamp = 3f;
		var interact = g.AddComponent<PersonAircraftInteract>();
		interact.Interior = interior;
		interact.Cockpit = g.GetComponent<CamViews>().Cockpit = PlaneCockpit(g);
		interact.Items = new[] { Item("RAMP 1", PersonInteraction.TypeItem.CargoRamp, t, new Vector4(1.6f, -0.3f, -6.5f, 0.6f)) };
		return g;
	}

	// The hold's floor, level with the ground under the parked plane, holding the bay's pivot (its cargo rides with it).
	static GameObject CargoHold()
	{
		GameObject g = Obj("CargoHold", null);
		g.layer = Useful.ProxyCollidersLayer;
		var body = g.AddComponent<Rigidbody>();
		body.isKinematic = true;
		body.useGravity = false;
		var proxy = g.AddComponent<ProxyColliders>();
		proxy.NameMainLinkedTrans = "Hold";
		proxy.ExtraPivots = new[] { new ProxyColliders.ExtraPivot { PivotType = ProxyColliders.ExtraPivotType.CargoBay, Pivot = Obj("BayPivot", g.transform).transform } };
		GameObject floor = Obj("Floor", g.transform);
		floor.layer = Useful.ProxyCollidersLayer;
		var box = floor.AddComponent<BoxCollider>();
		box.center = new Vector3(0f, -0.1f, 0f);
		box.size = new Vector3(2.5f, 0.2f, 8f);
		return g;
	}

	// A jeep: a small truck that rides in cargo bays (its wheels on the vehicles' layer touch the hold's floor), with a parachute.
	static GameObject Jeep()
	{
		GameObject g = Truck();
		g.name = "Jeep";
		foreach (WheelCollider w in g.GetComponentsInChildren<WheelCollider>(true)) w.gameObject.layer = Useful.VehiclesLayer;
		g.GetComponent<PersonVehicleInteract>().Items[0].Params = "JEEP";
		var item = g.AddComponent<CargoItemVehicle>();
		item.Vehicle = g.GetComponent<VehiclePhysics>();
		item.HalfLength = 3f;
		item.HalfWidth = 1f;
		item.Parachute = g.AddComponent<Parachute>();
		item.Parachute.ParaContainer = Obj("ParaContainer", g.transform, false).transform;
		Canopy(item.Parachute);
		return g;
	}

	// A pallet of cargo with its parachute.
	static GameObject Pallet()
	{
		GameObject g = Obj("Pallet", null);
		g.layer = Useful.CargoItemsLayer;
		var box = g.AddComponent<BoxCollider>();
		box.center = new Vector3(0f, 0.5f, 0f);
		box.size = new Vector3(1.2f, 1f, 1f);
		var item = g.AddComponent<CargoItemParachute>();
		item.HalfLength = 0.5f;
		item.HalfWidth = 0.6f;
		item.CanBeAirdropped = true;
		item.HookLocator = At("HookLocator", g.transform, 0f, 1f, 0f);
		item.RopeLocators = new[] { At("Rope0", g.transform, -0.6f, 1f, -0.5f), At("Rope1", g.transform, 0.6f, 1f, -0.5f),
			At("Rope2", g.transform, -0.6f, 1f, 0.5f), At("Rope3", g.transform, 0.6f, 1f, 0.5f) };
		item.Parachute = g.AddComponent<Parachute>();
		item.Parachute.ParaContainer = At("ParaContainer", g.transform, 0f, 1f, 0f);
		item.Parachute.ParaContainer.gameObject.SetActive(false);
		Canopy(item.Parachute);
		return g;
	}

	// A truck with a cargo bay on its bed, behind the cab.
	static GameObject CargoTruck()
	{
		GameObject g = Truck();
		g.name = "CargoTruck";
		var cab = g.GetComponent<BoxCollider>();
		cab.center = new Vector3(0f, 1.3f, 2f);
		cab.size = new Vector3(2f, 1.6f, 2f);
		var bed = g.AddComponent<BoxCollider>();
		bed.center = new Vector3(0f, 0.7f, -1f);
		bed.size = new Vector3(2f, 0.4f, 4f);
		var bay = g.AddComponent<CargoBay>();
		bay.PhysSystem = g.GetComponent<VehiclePhysics>();
		bay.Interior = g.GetComponent<Interior>();
		bay.Pivot = At("BayPivot", g.transform, 0f, 0.9f, -1f);
		bay.DistFront = bay.DistBack = 2f;
		bay.Width = 2f;
		bay.LengthRamp = 2f;
		bay.LengthFlat = 1f;
		bay.Entry = CargoBay.Entrance.Back;
		return g;
	}

	// A truck weighed in tonnes, as the floaters' buoyancy counts it, on springs to match.
	static GameObject Tonnes(GameObject g, float mass)
	{
		g.GetComponent<Rigidbody>().mass = mass;
		foreach (WheelCollider w in g.GetComponentsInChildren<WheelCollider>(true))
			w.suspensionSpring = new JointSpring { spring = 25f * mass, damper = 3f * mass, targetPosition = 0.5f };
		return g;
	}

	// The amphibious truck: its hull floats; in the water its propeller pushes, its rudder steers, its bow flap lowers; the open
	// ramp floods it.
	static GameObject Amphibian()
	{
		GameObject g = Tonnes(Truck(), 2.5f);
		g.name = "Amphibian";
		Transform t = g.transform;
		g.GetComponent<Animation>().AddClip(new AnimationClip { name = "EnterWater", length = 1.5f }, "EnterWater");
		var a = g.AddComponent<VehicleAmphibious>();
		a.Floaters = new[] { Hull(t, 1.6f) };
		a.FloodDoors = new[] { new MechanicalFloatable.FloodDoor { IdxDoor = 1, SinkRate = 0.2f } };
		a.ThrusterLocalPos = new Vector3(0f, 0.5f, -1f);
		a.AnimEnterWaterClipName = "EnterWater";
		a.WaterDevices = new[] {
			new Floatable.WaterDevice { DeviceType = Floatable.WaterDeviceType.Propeller, Trans = At("Propeller", t, 0f, 0.5f, -3f), Fraction = 1f, Param = 1f },
			new Floatable.WaterDevice { DeviceType = Floatable.WaterDeviceType.BowFlap, Trans = At("BowFlap", t, 0f, 1f, 3f), Fraction = 0.5f },
			new Floatable.WaterDevice { DeviceType = Floatable.WaterDeviceType.Rudder, Trans = At("Rudder", t, 0f, 0.5f, -3.2f), Fraction = 10f } };
		return g;
	}

	// A truck that floats, low: its engine drowns.
	static GameObject FloatTruck()
	{
		GameObject g = Tonnes(Truck(), 3f);
		g.name = "FloatTruck";
		var f = g.AddComponent<VehicleFloatable>();
		f.Floaters = new[] { Hull(g.transform, 0.6f) };
		f.DepthStopEngine = 0.5f;
		return g;
	}

	// A floater the size of the body, its height giving its volume.
	static Floatable.Floater Hull(Transform t, float height)
	{
		Transform hull = At("Hull", t, 0f, 0.5f + height * 0.5f, 0f);
		hull.localScale = new Vector3(2f, height, 6f);
		return new Floatable.Floater { Trans = hull };
	}

	// The lifter: the tilt-wing with a hold (a cargo bay behind a flat door) and a cargo hook under its belly, behind the hook door.
	static GameObject Lifter()
	{
		GameObject g = TiltWing();
		g.name = "Lifter";
		Transform t = g.transform;
		var anim = g.GetComponent<Animation>();
		anim.AddClip(new AnimationClip { name = "Flat", length = 2f }, "Flat");
		anim.AddClip(new AnimationClip { name = "Hook", length = 1f }, "Hook");
		var interior = g.GetComponent<Interior>();
		interior.DoorsOperations = Append(interior.DoorsOperations, Door("FLAT", "Flat", t), Door("HOOK", "Hook", t));
		var vtol = g.GetComponent<VTOLPhysics>();
		vtol.ProxyCollidersName = "Proxies/CargoHold";
		At("Hold", t, 0f, -1.7f, -2f);
		var bay = g.AddComponent<CargoBay>();
		bay.InitializationOrder = 200;
		bay.PhysSystem = vtol;
		bay.Interior = interior;
		bay.DistFront = bay.DistBack = 4f;
		bay.Width = 2.5f;

		var hook = g.AddComponent<CargoHook>();
		hook.InitializationOrder = 200;
		hook.VTOLPhys = vtol;
		hook.CargoBay = bay;
		hook.CamPivotHook = Pivot("CamHook", t, CamPivot.Flavour.Cargo_Hook_Behind, CamPivot.Category.Floating, new Vector3(0f, 2f, -15f), 60f, 20f, 5f);
		hook.CamPivotHook.Group = CamPivot.Grouping.AirCargoHook;
		g.GetComponent<CamViews>().Pivots = Append(g.GetComponent<CamViews>().Pivots, hook.CamPivotHook);
		hook.HookDrum = At("HookDrum", t, 0f, -1f, 0f);
		hook.HookDrum.localEulerAngles = new Vector3(0f, 0f, 60f);
		hook.Hook = At("Hook", t, 0f, -1.2f, 0f);
		hook.ExtendedHookYLocalPos = -2f;
		hook.SectionProcRope = Obj("RopeSection", t).transform;
		hook.ProceduralRope = Add<MeshFilter>("ProceduralRope", t, false);
		hook.ProcRopesInHook = Add<MeshFilter>("RopesInHookMesh", hook.Hook);
		hook.RopesInHook = Obj("RopesInHook", hook.Hook, false);
		hook.LocatorsRopesInHook = new Transform[4];
		for (int i = 0; i < 4; i++) hook.LocatorsRopesInHook[i] = At("RopeLocator" + i, hook.Hook, i % 2 - 0.5f, 0f, i / 2 - 0.5f);
		hook.RopePrefab = Asset(Rope());
		hook.RopeAtachementPos = new Vector3(0f, 0.7f, 2f);
		hook.InertiaTensorHooked = Vector3.one;
		return g;
	}

	// The rope's end under the aircraft, with the hook at its bottom.
	static GameObject Rope()
	{
		GameObject g = Obj("Rope", null);
		g.AddComponent<Rigidbody>().mass = 20f;
		At("HookEnd", g.transform, 0f, -0.5f, 0f);
		return g;
	}

	// A plane refuelled in flight: its fuel system holds the probe, which a clip deploys.
	static GameObject Refueler()
	{
		GameObject g = Plane("Refueler", Vector3.zero, 0f);
		FuelSystem old = g.GetComponent<FuelSystem>();
		var fuel = g.AddComponent<AircraftFuelSystem>();
		fuel.PhysSystem = old.PhysSystem;
		fuel.Capacity = old.Capacity;
		fuel.ConsRateIdle = old.ConsRateIdle;
		fuel.ConsRateFull = old.ConsRateFull;
		Object.DestroyImmediate(old);
		fuel.ProbeTip = At("ProbeTip", g.transform, 0.8f, 0.8f, 6.5f);
		fuel.Animation = g.GetComponent<Animation>();
		fuel.Animation.AddClip(new AnimationClip { name = "Probe", length = 1.5f }, "Probe");
		fuel.ProbeAnimClipName = "Probe";
		fuel.ProbeAnimLayer = 2;
		return g;
	}

	// The AI tanker the fueling manager spawns: one drogue pod under its tail, on a hose.
	static GameObject Tanker()
	{
		GameObject g = Plane("AI-KC-400", Vector3.zero, 0f);
		Transform t = g.transform;
		AircraftAI<AircraftAIInput>(g);
		FuelSystem fuel = g.GetComponent<FuelSystem>();
		fuel.Capacity = 20000f;
		var tanker = g.AddComponent<AircraftTanker>();
		tanker.FuelSystem = fuel;
		tanker.TransferRate = 20f;
		tanker.PodsParent = At("Pods", t, 0f, -1f, -6f);
		tanker.Pods = new System.Collections.Generic.List<AircraftTanker.RefuelingPod> { new AircraftTanker.RefuelingPod {
			Drogue = At("Drogue", tanker.PodsParent, 0f, 0f, -1f), ProceduralHose = Add<MeshFilter>("Hose", tanker.PodsParent) } };
		tanker.StowedDroguesPos = new Vector3(0f, 0f, -1f);
		tanker.DeployedDroguesPos = new Vector3(0f, -3f, -25f);
		tanker.SectionProcHose = Obj("HoseSection", t).transform;
		tanker.LocatorsSectionsProcHose = new[] { At("HoseLocator0", tanker.PodsParent, 0f, 0f, -2f), At("HoseLocator1", tanker.PodsParent, 0f, 0f, -10f) };
		return g;
	}
}
