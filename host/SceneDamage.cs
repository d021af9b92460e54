using System.Linq;
using UnityEngine;

// The plane's damage parts, fuel tank and sounds (A6, A8, A9); a seaplane that floats and sinks (A7) in the sea beyond the
// ground's eastern edge (x 10 km); the person's parachute (A17); the missions "A-07" (the seaplane low on fuel, ditching: landed
// on the water), "A-09" (the plane on a short final to the runway) and "A-17" (a person jumping over the airport).
public static partial class Scene
{
	// Wings and tail torn off as debris in a crash, gear legs broken by a hard touchdown, the fuel tank, the engine, gear,
	// tyre and ground-roll sounds (a tilt-wing's turbine and rotor too, the rotor's loudness following its blades' length).
	static void PlaneSystems(GameObject g, AircraftPhysics ap)
	{
		Transform t = g.transform;
		var damage = g.GetComponent<Damageable>();
		Damageable.WreckDetails full = damage.WreckTypes[0];
		full.PartsTear = new[] { Part("LeftWing", t, new Vector3(-4.5f, 0f, 0f), new Vector3(6f, 0.3f, 2f)),
			Part("RightWing", t, new Vector3(4.5f, 0f, 0f), new Vector3(6f, 0.3f, 2f)), Part("Tail", t, new Vector3(0f, 1f, -5.5f), new Vector3(0.3f, 2f, 1.5f)) };
		full.MassTotal = 1500f;
		full.MassBigParts = 1000f;
		full.NumBigParts = 2;
		full.CrashSFXParams = "Crash";
		Transform legs = t.Find("GearLegs");
		damage.WreckTypes = damage.WreckTypes.Concat(new[] { "NoseWheel", "LeftWheel", "RightWheel" }.Select((w, i) =>
		{
			Collider wheel = legs.Find(w).GetComponent<WheelCollider>();
			return new Damageable.WreckDetails { DamageType = Damageable.DamageType.NoseGear + i, Damage = 10f, ImpactMinSpeed = 9f,
				ImpactSafeVector = Vector3.forward, ImpactUnsafeSpeed = 80f, ImpactColliders = new[] { wheel }, CollidersDisable = new[] { wheel },
				PartMsgParam = Damageable.DamageMsgParam.the_landing_gear };
		})).ToArray();

		var fuel = g.AddComponent<FuelSystem>();
		fuel.PhysSystem = ap;
		fuel.Capacity = 200f;
		fuel.ConsRateIdle = 0.05f;
		fuel.ConsRateFull = 0.5f;

		AircraftSounds sounds = ap is TiltWingPhysics ? g.AddComponent<AircraftSoundsPlus>() : g.AddComponent<AircraftSounds>();
		if (sounds is AircraftSoundsPlus rotor)
		{
			rotor.EngineClip2 = AudioClip.Make("Turbine", 4f);
			rotor.EngineClip3 = AudioClip.Make("Rotor", 4f);
			rotor.SourceOfEffect = AircraftSoundsPlus.EffectSource.BladesExtended;
		}
		sounds.EngineClip = AudioClip.Make("Engine", 4f);
		sounds.GearClip = AudioClip.Make("GearMotor", 3f);
		sounds.TireSkidClip = AudioClip.Make("TireSkid", 1f);
		sounds.GroundRollClip = AudioClip.Make("GroundRoll", 4f);
		ap.GearEventReceivers = ap.GearEventReceivers.Append(Receiver(g, "PlayGearSound")).ToArray();
		ap.TireSkidCallbackFunction = "PlayTireSkidSound";
		ap.GroundRollCallbackFunction = "ToggleGroundRollSound";
		Transform strut = Obj("LeftStrut", legs).transform;
		strut.localPosition = new Vector3(-1.5f, -1.2f, -1f);
		ap.WheelsModels = new[] { new AircraftPhysics.GearWheelsModels { Trans = new[] { Obj("LeftTyre", strut).transform }, Radius = 0.4f,
			LongitudinalPos = AircraftPhysics.GearWheelsModels.Longitudinal.Aft, TiresSmoke = Add<ParticleSystem>("TyreSmoke", strut) } };
	}

	// A blank part of the body, its mesh only giving its size (the collider it gets as debris).
	static Transform Part(string name, Transform parent, Vector3 local, Vector3 size)
	{
		var part = Add<MeshFilter>(name, parent);
		part.transform.localPosition = local;
		part.sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, size) };
		return part.transform;
	}

	// The seaplane: the plane with a hull floater (its mass in the tonnes the floaters' buoyancy assumes), the door floods it.
	static GameObject Seaplane()
	{
		GameObject g = Plane("Seaplane", Vector3.zero, 0f);
		g.GetComponent<Rigidbody>().mass = 10f;
		var floatable = g.AddComponent<AircraftFloatable>();
		Transform hull = Obj("Hull", g.transform).transform;
		hull.localPosition = new Vector3(0f, -0.5f, 0f);
		hull.localScale = new Vector3(3f, 2f, 12f);
		floatable.Floaters = new[] { new Floatable.Floater { Trans = hull, DamageType = Damageable.DamageType.Full } };
		floatable.FloodDoors = new[] { new MechanicalFloatable.FloodDoor { IdxDoor = 0, SinkRate = 0.2f } };
		return g;
	}

	// The parachute's canopy, deployed and deflated by its clips.
	static void Canopy(Parachute para)
	{
		para.Anim = para.ParaContainer.gameObject.AddComponent<Animation>();
		para.DeployClipName = "Deploy";
		para.DeflateClipName = "Deflate";
		para.Anim.AddClip(new AnimationClip { name = "Deploy", length = 1.5f }, "Deploy");
		para.Anim.AddClip(new AnimationClip { name = "Deflate", length = 1f }, "Deflate");
	}

	static Mission[] DamageMissions(MissionsManager mng)
	{
		Prefab("Aircraft/Seaplane", Seaplane());
		mng.Prefabs = mng.Prefabs.Append(new MissionsManager.PrefabData { Name = "Seaplane", AssetName = "Aircraft/Seaplane",
			TypePrefab = MissionsManager.PrefabType.Aircraft }).ToArray();
		Mission With(string code, string title, Mission.MsObj player)
		{
			Mission m = NewMission(mng.transform, code, title, LockState.Unlocked, null,
				NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "0"));
			m.MissionObjects.Add(player);
			return m;
		}
		const Mission.MsTypeParam player = Mission.MsTypeParam.UserControlled, inFlight = Mission.MsTypeParam.SetInFlight;
		Transform cps = Obj("A-07", null).transform;             // ditching: landed on the water, slowed down
		((CheckpointTrigger)Cp(cps, mng.PrefabCheckpointTrigger, 1, null, new Vector3(11000f, 0f, 0f))).Trigger = CheckpointTrigger.TriggerType.LandedWater;
		Prefab("Missions/A-07", cps.gameObject);
		return new[] {
			With("A-07", "Ditching", MsObject(0, "Seaplane", mng.Prefabs.Length - 1, "10500; 60; 0 | 0; 90; 0", player, "0", inFlight, "250",
				Mission.MsTypeParam.FuelQuantity, "0.01")),
			With("A-09", "Touchdown", MsObject(0, "Glider", 0, "0; 30; -1000 | 0; 0; 0", player, "0", inFlight, "250")),
			With("A-17", "Jump", MsObject(0, "Jumper", mng.FindPrefabIdx("Person"), "100; 80; -500 | 0; 0; 0", player, "0")) };
	}
}
