using System.Linq;
using UnityEngine;

// Cargo and fuel (V6-V13): a fuel station in the world with the fueling manager's hoses, a fuel truck, a tractor with its
// trailer; the fuel buttons of the vehicle panel; the missions "V-10" (trailer) and "V-11" (fuel stop).
public static partial class Scene
{
	static Mission[] CargoMissions(MissionsManager mng)
	{
		int first = mng.Prefabs.Length;
		mng.Prefabs = Append(mng.Prefabs,
			new MissionsManager.PrefabData { Name = "Bowser", AssetName = "Vehicles/Bowser", TypePrefab = MissionsManager.PrefabType.Vehicle },
			new MissionsManager.PrefabData { Name = "Tractor", AssetName = "Vehicles/Tractor", TypePrefab = MissionsManager.PrefabType.Vehicle },
			new MissionsManager.PrefabData { Name = "Trailer", AssetName = "Vehicles/Trailer", TypePrefab = MissionsManager.PrefabType.Misc });
		GameObject truck = Resources.Load<GameObject>("Vehicles/Truck");
		truck.GetComponent<FuelSystem>().Intake = At("FuelIntake", truck.transform, -1.1f, 1f, -1f);
		Prefab("Vehicles/Bowser", Bowser());
		Prefab("Vehicles/Tractor", Tractor());
		Prefab("Vehicles/Trailer", Trailer());
		int truckIdx = mng.FindPrefabIdx("Truck");

		Mission tow = NewMission(mng.transform, "V-10", "Trailer", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "0"));
		tow.MissionObjects.Add(MsObject(0, "Tractor", first + 1, "-100; 0; 400 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0"));
		tow.MissionObjects.Add(MsObject(1, "Trailer", first + 2, "-100; 0; 392.2 | 0; 0; 0", Mission.MsTypeParam.NotUnderTempObj, ""));

		Mission fuel = NewMission(mng.transform, "V-11", "Fuel Stop", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "0"));
		fuel.MissionObjects.Add(MsObject(0, "Truck", truckIdx, "-146; 0; 200 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0",
			Mission.MsTypeParam.FuelQuantity, "0.2"));
		fuel.MissionObjects.Add(MsObject(1, "Bowser", first, "-146; 0; 225 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "1"));
		return new[] { tow, fuel };
	}

	// The game panel's fuel buttons and the world's fuel station with the hoses the fueling manager lays.
	static void CargoPanel(PanelGame panel, GameObject world)
	{
		var fuelUI = panel.GetComponentsInChildren<SubModuleFuelUI>(true)[0];
		Button("OnRequestRefuel", fuelUI.RefuelingBttnLabel.transform.parent, fuelUI.gameObject);
		Button("OnTransferFuel", fuelUI.TransferringBttnLabel.transform.parent, fuelUI.gameObject);

		var fm = world.transform.Find("FuelingManager").GetComponent<FuelingManager>();
		GameObject hose = Asset(Obj("Hose", null));
		At("End", hose.transform, 0f, 0f, 0.25f);
		fm.HoseCurvedPrefab = fm.HoseCurvedTwist18Prefab = hose;
		fm.HosePrefabs = new[] { new FuelingManager.SpecificHosePrefab { Prefab = hose, IdentifierNames = new[] { "" } } };
		fm.HoseProceduralPrefab = Asset(Add<MeshFilter>("HoseProcedural", null).gameObject);
		fm.HoseProceduralSection = Obj("HoseSection", fm.transform).transform;
		var station = Add<FuelStation>("FuelStation", world.transform.Find("WorldContainer"));
		station.transform.position = new Vector3(-152f, 0f, 200f);
		Hoses(station, 100f);
		fm.FuelStations = new[] { station };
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
		fuel.Capacity = 400f;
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
		var leg = Obj("Leg", tp.Legs).AddComponent<SphereCollider>();
		leg.center = new Vector3(0f, -0.97f, 0f);
		leg.radius = 0.15f;
		tp.SupportColliders = new Collider[] { leg };
		tp.BulbsParticles = Add<ParticleSystem>("Bulbs", t);
		tp.Bulbs = new ObjectLights.BulbLight[0];
		return g;
	}
}
