using UnityEngine;

// The flyable aircraft, as the game's aircraft prefabs are made: body, gear on wheel colliders with its clip's events,
// an engine, physics with user input (keyboard aux commands), damage, warnings and camera views.
public static partial class Scene
{
	public static GameObject Plane(string name, Vector3 position, float heading) => Plane<AircraftPhysics>(name, position, heading);

	public static GameObject Plane<T>(string name, Vector3 position, float heading) where T : AircraftPhysics
	{
		GameObject g = Obj(name, null);
		g.layer = Useful.AircraftLayer;
		g.transform.position = position;
		g.transform.eulerAngles = new Vector3(0f, heading, 0f);
		Transform t = g.transform;

		var body = g.AddComponent<Rigidbody>();
		body.mass = 5000f;
		g.AddComponent<BoxCollider>().size = new Vector3(3f, 2f, 12f);
		var fuselage = Add<MeshFilter>("Fuselage", t);
		fuselage.sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(14f, 3f, 12f)) };
		var damage = g.AddComponent<Damageable>();
		damage.DamageEventReceivers = new[] {
			new Useful.EventReceivers { ReceiverObject = g, CallbackFunction = "OnApplyDamageEffect" },
			new Useful.EventReceivers { CallbackFunction = "_Reserved_Mission_" } };
		// destroyed by an impact faster than 25 m/s, unless sliding along the fuselage under 80 m/s
		damage.WreckTypes = new[] { new Damageable.WreckDetails { DamageType = Damageable.DamageType.Full, Damage = 100f,
			ImpactMinSpeed = 25f, ImpactSafeVector = Vector3.forward, ImpactUnsafeSpeed = 80f, PartMsgParam = Damageable.DamageMsgParam.the_fuselage } };
		damage.WreckPartCamTrack = t;

		AircraftPhysics ap = g.AddComponent<T>();
		ap.MainFuselageMeshes = new[] { fuselage };
		ap.Engines = new[] { new AircraftPhysics.EnginePropFan { Trans = Obj("Prop", t).transform, Blades = new Transform[0] } };
		ap.Engines[0].Trans.localPosition = new Vector3(0f, 0f, 6f);
		GameObject legs = Obj("GearLegs", t);
		ap.GearParentObjects = new[] { legs };
		ap.SteerableWheel = Wheel("NoseWheel", legs.transform, new Vector3(0f, -1.2f, 4f));
		Wheel("LeftWheel", legs.transform, new Vector3(-1.5f, -1.2f, -1f));
		Wheel("RightWheel", legs.transform, new Vector3(1.5f, -1.2f, -1f));
		ap.SideStiffnessSteerWheel = new Vector3(1f, 1f, 1f);
		ap.GearSpeedBrakesEffect = new[] { new Vector2(0f, 5000f), new Vector2(150f, 3000f) };
		ap.LocatorsCheckImpacts = new[] { new Vector4(0f, 0f, 6f, 1.5f), new Vector4(0f, 0f, 0f, 3f), new Vector4(0f, 0f, -6f, 1.5f) };
		ap.GroundClearance = 1.8f;
		ap.IdxFlapsTakeOff = 1;
		ap.IdxFlapsLanding = 2;
		ap.IdxFlapsFull = 3;
		ap.WarningEventReceivers = new[] { new Useful.EventReceivers { CallbackFunction = "_Reserved_WarningsDisplay_" } };
		ap.GearEventReceivers = new[] { new Useful.EventReceivers { CallbackFunction = "_Reserved_PanelGame_" } };

		var input = g.AddComponent<AircraftUserInput>();
		input.AuxiliaryCommands = new[] { Aux("Gear", "ReceiveGearInput"), Aux("AutoBrakes", "ReceiveAutoBrakesInput"),
			Aux("Reversers", "ReceiveReverserInput"), Aux("Engine1", "ReceiveEngine1Input") };
		g.AddComponent<MatIllumOcc>();

		var anim = g.AddComponent<Animation>();
		anim.clip = new AnimationClip { name = "Gear", length = 3f };
		// the gear is down at time 0; playing forward retracts it, backward lowers it
		anim.clip.AddEvent(new AnimationEvent { time = 0.2f, functionName = "Gear", floatParameter = 1f });
		anim.clip.AddEvent(new AnimationEvent { time = 0.3f, functionName = "Gear", floatParameter = 0f });
		anim.clip.AddEvent(new AnimationEvent { time = 3f, functionName = "GearRetractionComplete" });
		anim.AddClip(anim.clip, "Gear");
		anim.AddClip(new AnimationClip { name = "Door", length = 2f }, "Door");
		ap.GearAnimClipName = "Gear";
		var interior = g.AddComponent<Interior>();
		interior.DoorsOperations = new[] { new Interior.DoorOperation { TextLabel = "DOOR", AnimClipName = "Door", IdxTwinOperation = -1, IdxReparenting = -1, AnimLimitCapsules = new Transform[0] } };

		var views = g.AddComponent<CamViews>();
		views.PhysSystem = ap;
		views.Interior = interior;
		views.Pivots = new[] {
			Pivot("CamFloating", t, CamPivot.Flavour.Forward_Floating, CamPivot.Category.Floating, new Vector3(0f, 3f, -20f), 60f, 20f, 5f),
			Pivot("CamRear", t, CamPivot.Flavour.Rearward_Floating, CamPivot.Category.Floating, new Vector3(0f, 3f, 20f), 60f, 20f, 5f),
			Pivot("CamCockpit", t, CamPivot.Flavour.Cockpit_Captain, CamPivot.Category.Interior, new Vector3(0f, 1f, 4f), 60f) };
		PlaneSystems(g, ap);
		return g;
	}

	// A keyboard axis or button sending its command to the aircraft itself, until the game panel links it to a button.
	static Controllable.AuxCommand Aux(string axis, string function)
	{
		return new Controllable.AuxCommand { AxisName = axis, OnDownOnly = true, CommandReceiver = new Useful.EventReceivers { CallbackFunction = function } };
	}

	// A runway strip on the ground (layer "Runway"), 2 km along the north axis, its threshold at z -1000.
	static void RunwayStrip(Transform container)
	{
		GameObject runway = Obj("Runway", container);
		runway.layer = LayerMask.NameToLayer(Useful.RunwayLayerName);
		runway.AddComponent<BoxCollider>().size = new Vector3(45f, 1f, 2000f);
		runway.transform.localPosition = new Vector3(0f, -0.45f, 0f);
	}

	// The player's plane on the runway threshold; and set in flight at 300 km/h, 1 km up, with another plane ahead.
	static Mission[] FlightMissions(MissionsManager mng)
	{
		Transform t = mng.transform;
		Mission ground = NewMission(t, "A-01", "Airfield", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "0"));
		ground.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 1.85; -950 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0"));
		Mission air = NewMission(t, "A-02", "In flight", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "0"));
		air.MissionObjects.Add(MsObject(0, "Glider", 0, "200; 1000; -600 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0",
			Mission.MsTypeParam.SetInFlight, "300"));
		air.MissionObjects.Add(MsObject(1, "Lead", 0, "200; 1000; -300 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "1",
			Mission.MsTypeParam.SetInFlight, "300"));
		return new[] { ground, air };
	}

	// The flight warnings' sounds the display plays once: the denied beep and the GPWS altitude callouts.
	static void FlightWarningClips(WarningsDisplay warnings)
	{
		warnings.DeniedClip = AudioClip.Make("Denied", 0.5f);
		warnings.Minimums = new AudioClip[10];
		for (int i = 0; i < 10; i++) warnings.Minimums[i] = AudioClip.Make((WarningsDisplay.WarnType.Minimums10 + i).ToString(), 1f);
	}
}
