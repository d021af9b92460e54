/*
 * Builds the mission manager's checkpoint prefabs, then four missions whose checkpoints are
 * instances of them, so the prefab assignments must come before any call to Cp. Each mission's
 * checkpoints hang under one root object named after its code, and that root is stored as a
 * Resources prefab once they are placed. Cp gives each checkpoint a two-digit name, an id and a
 * link to the checkpoint it follows. Glide places ring checkpoints on a line that sinks with
 * distance, and MissionHud separately adds the northern island and sets up the panel's markers and
 * warnings.
 */
using UnityEngine;

// Checkpoint missions: the manager's checkpoint prefabs and route finish markers, and the missions flown through them,
// their checkpoints kept in a Resources prefab "Missions/<code>" made of the manager's checkpoint prefabs.
public static partial class Scene
{
	static Mission[] CheckpointMissions(MissionsManager mng)
	{
		mng.PrefabCheckpointNormal = Asset(Ring<CheckpointNormal>("CheckpointNormal").gameObject);
		CheckpointDamage damage = Ring<CheckpointDamage>("CheckpointDamage");
		damage.WarningIcon = Obj("WarningIcon", damage.transform);
		mng.PrefabCheckpointDamage = Asset(damage.gameObject);
		var flag = Flag<CheckpointFlag>("CheckpointFlag");
		flag.TypeCheckpoint = Checkpoint.CheckType.Flag;
		mng.PrefabCheckpointFlag = Asset(flag.gameObject);
		// The landing checkpoint is built by hand rather than through Ring: its four corners are
		// unit-sized pieces and its focal point is a bare transform.
		var landing = Obj("CheckpointLanding", null).AddComponent<CheckpointLanding>();
		landing.TypeCheckpoint = Checkpoint.CheckType.Landing;
		landing.Corners = new Transform[4];
		for (int i = 0; i < 4; i++) landing.Corners[i] = Piece("Corner" + i, landing.transform, new Vector3(1f, 1f, 1f));
		landing.FocalTransform = Obj("Focal", landing.transform).transform;
		mng.PrefabCheckpointLanding = Asset(landing.gameObject);
		var trigger = Obj("CheckpointTrigger", null).AddComponent<CheckpointTrigger>();
		trigger.TypeCheckpoint = Checkpoint.CheckType.Trigger;
		mng.PrefabCheckpointTrigger = Asset(trigger.gameObject);
		mng.PrefabRouteFinishNormal = Asset(Obj("RouteFinishNormal", null));
		mng.PrefabRouteFinishLandingStop = Asset(Obj("RouteFinishLandingStop", null));

		Transform t = mng.transform;
		Mission route = NewMission(t, "CP-ROUTE", "Ring Route", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "120; CP-ZONE"),
			NewReward("Complete in 1 minute", Mission.Reward.TypeCondition.Complete_In, "60", "40"),
			NewReward("Reach all checkpoints", Mission.Reward.TypeCondition.Reach_All_Checkpoints, "", "60"));
		route.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 300; -250 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0",
			Mission.MsTypeParam.SetInFlight, "300"));
		route.MissionObjects.Add(MsObject(1, "Trainer", 0, "30; 1.85; -950 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "1"));
		Transform cps = Obj("CP-ROUTE", null).transform;
		// The Previous links branch: cp2 and cp3 both follow cp1, cp4 follows cp2, and cp5 and cp6
		// continue from cp4. Glide(0, 150) puts cp2 at a height of 285 m, and cp6 at z 600 sits at
		// 270 m.
		Checkpoint cp1 = Cp(cps, mng.PrefabCheckpointNormal, 1, null, Glide(0f, 0f));
		Checkpoint cp2 = Cp(cps, mng.PrefabCheckpointNormal, 2, cp1, Glide(0f, 150f));
		Cp(cps, mng.PrefabCheckpointNormal, 3, cp1, Glide(300f, 150f));
		// The damage checkpoint is cast back from Checkpoint to set which engine fails and the
		// message shown, whose fields are separated by semicolons.
		var cp4 = (CheckpointDamage)Cp(cps, mng.PrefabCheckpointDamage, 4, cp2, Glide(0f, 300f));
		cp4.DamageType = Damageable.DamageType.Engine1;
		cp4.DamageMessage = "ENGINE FAILURE;Glide through the last checkpoints.;15";
		Checkpoint cp5 = Cp(cps, mng.PrefabCheckpointNormal, 5, cp4, Glide(40f, 450f));
		Cp(cps, mng.PrefabCheckpointNormal, 6, cp5, Glide(0f, 600f));
		Prefab("Missions/CP-ROUTE", cps.gameObject);

		Mission flags = NewMission(t, "CP-FLAGS", "Flags", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "80"));
		flags.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 300; -250 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0",
			Mission.MsTypeParam.SetInFlight, "300"));
		cps = Obj("CP-FLAGS", null).transform;
		// For i = 1, 2, 3 the flags sit at z 300, 150 and 0, at heights 280, 285 and 290 m, so the
		// highest id is the one nearest the glider's start at z -250.
		for (int i = 1; i <= 3; i++) ((CheckpointFlag)Cp(cps, mng.PrefabCheckpointFlag, i, null, Glide(0f, 450f - 150f * i))).SetScale(2f);
		Prefab("Missions/CP-FLAGS", cps.gameObject);

		Mission land = NewMission(t, "CP-LAND", "Runway Landing", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "100"));
		land.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 5; -950 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0",
			Mission.MsTypeParam.SetInFlight, "200"));
		cps = Obj("CP-LAND", null).transform;
		// The landing zone is placed at z -200 and cast to reach its length and width setters.
		var runway = (CheckpointLanding)Cp(cps, mng.PrefabCheckpointLanding, 1, null, new Vector3(0f, 0f, -200f));
		runway.SetLength(1500f);
		runway.SetWidth(40f);
		Prefab("Missions/CP-LAND", cps.gameObject);

		Mission zone = NewMission(t, "CP-ZONE", "Restricted Island", LockState.NotSet, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "50"));
		// The trigger at z 7100 lies 1900 m south of the northern island's centre at z 9000,
		// inside its 2000 m radius, and the glider starts 500 m short of it.
		zone.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 300; 6600 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0",
			Mission.MsTypeParam.SetInFlight, "300"));
		cps = Obj("CP-ZONE", null).transform;
		((CheckpointTrigger)Cp(cps, mng.PrefabCheckpointTrigger, 1, null, new Vector3(0f, 0f, 7100f))).Trigger = CheckpointTrigger.TriggerType.LandedAnywhere;
		Prefab("Missions/CP-ZONE", cps.gameObject);
		// The unlock's UniqueId is the same string as the northern island's UnlockId set in
		// MissionHud.
		mng.Unlocks = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Append(mng.Unlocks,
			new UnlockAcquisition { Description = "Northern island", UniqueId = "ISLAND-NORTH", Cost = 300 }));

		return new[] { route, flags, land, zone };
	}

	// A locked island with its exclusion zone, north of the airport: its warning ring (2 km past its shore) clear of the home island's
	// missions; a free flight started over it parks other aircraft at the airport. The in-mission HUD parts the checkpoint missions use:
	// markers moved by the camera, warnings with their sounds.
	static void MissionHud(PanelGame panel, FollowCams cams, GameObject world)
	{
		var container = world.transform.Find("WorldContainer").GetComponent<WorldContainer>();
		var island = Add<IslandGrid>("NorthIsland", container.transform);
		island.transform.localPosition = new Vector3(0f, 0f, 9000f);
		island.UnlockId = "ISLAND-NORTH";
		island.DefaultAirportUnlockId = "AIRPORT";
		island.ApproxTotalRadius = 2000f;
		island.MainCamera = cams.GetComponent<Camera>();
		island.TerrainObjects = new[] { Add<MeshRenderer>("Terrain", island.transform).gameObject };
		island.TerrainObjects[0].GetComponent<MeshRenderer>().sharedMaterial = new Material();
		container.Islands = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Append(container.Islands, island));

		MarkersDisplay markers = panel.MarkDisplay;
		markers.ParentMarkers = markers.transform;
		markers.PrefabArrow = Asset(Add<UISprite>("MarkerArrow", null).gameObject);
		// Replaces the target-type prefabs with a single entry; CargoPanel pads this array to
		// eight entries and fills slot 7 only when it is empty.
		markers.PrefabsTargetTypes = new[] { Asset(Add<UISprite>("MarkerFlag", null).gameObject) };
		markers.ScaleFactors = new[] { new Vector4(100f, 2000f, 1f, 0.4f) };
		markers.ColorsRelation = new[] { Color.white, Color.red, Color.green, Color.white };
		// The markers are refreshed through a named callback whenever the follow cameras notify
		// their position receivers.
		cams.CamPosReceivers.Add(new Useful.EventReceivers { ReceiverObject = markers.gameObject, CallbackFunction = "UpdateOnCameraMoved" });

		WarningsDisplay warnings = panel.WarnDisplay;
		// Clips, volumes and pitches are parallel arrays, so each alarm needs an entry in all
		// three.
		warnings.AlarmsClips = new[] { AudioClip.Make("Alarm", 1f), AudioClip.Make("AlarmDamage", 1f) };
		warnings.AlarmsVolumes = new[] { 1f, 1f };
		warnings.AlarmsPitches = new[] { 1f, 1f };
		warnings.CheckpointCollectedClip = AudioClip.Make("CheckpointCollected", 1f);
		warnings.CheckpointMissedClip = AudioClip.Make("CheckpointMissed", 1f);
		FlightWarningClips(warnings);
	}

	// A point on the glide path of the craft set in flight at 300 km/h, 300 m up, 250 m south of the first checkpoint.
	static Vector3 Glide(float x, float z)
	{
		// The line sinks 1 m per 30 m north: z 0 gives 290 m, 10 m under the 300 m start height,
		// and z 450 gives 275 m.
		return new Vector3(x, 290f - z / 30f, z);
	}

	// A ring: four pieces whose mesh bounds give its extents.
	static T Ring<T>(string name) where T : CheckpointNormal
	{
		var cp = Obj(name, null).AddComponent<T>();
		cp.Pieces = new Transform[4];
		for (int i = 0; i < 4; i++) cp.Pieces[i] = Piece("Piece" + i, cp.transform, new Vector3(10f, 10f, 1f));
		return cp;
	}

	// A visible piece of a checkpoint, its mesh bounds of the given size.
	static Transform Piece(string name, Transform parent, Vector3 size)
	{
		var piece = Add<MeshFilter>(name, parent);
		// Only the bounds are set on an empty mesh, which gives the piece its extents without any
		// geometry.
		piece.sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, size) };
		piece.gameObject.AddComponent<MeshRenderer>();
		return piece.transform;
	}

	// A checkpoint of a mission, made from the manager's prefab as the mission editor places it.
	static Checkpoint Cp(Transform mission, GameObject prefab, int id, Checkpoint previous, Vector3 position)
	{
		var g = (GameObject)Object.Instantiate(prefab);
		g.name = "Cp" + id.ToString("00");
		// Parenting without keeping the world position, then setting the world position, puts the
		// checkpoint at the given point whatever the root's transform is.
		g.transform.SetParent(mission, false);
		g.transform.position = position;
		Checkpoint cp = g.GetComponent<Checkpoint>();
		cp.Id = id;
		cp.Previous = previous;
		return cp;
	}

	// A flag checkpoint (or a free one, its subclass) with its flag, rings and sectors.
	static T Flag<T>(string name) where T : CheckpointFlag
	{
		var flag = Obj(name, null).AddComponent<T>();
		flag.Flag = Obj("Flag", flag.transform).transform;
		flag.Ring1 = Obj("Ring1", flag.transform).transform;
		flag.Ring2 = Obj("Ring2", flag.transform).transform;
		flag.Sectors = new Transform[6];
		for (int i = 0; i < 6; i++) flag.Sectors[i] = Obj("Sector" + i, flag.transform).transform;
		return flag;
	}
}
