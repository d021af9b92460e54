/*
 * Builds the world's extra scene content in code. WorldExtra fetches the camera, weather,
 * container and sound managers under the world root and wires them together. It then adds the
 * far-plane camera and the capture components, and fills the first island and airport with props.
 * NightAndStorm, called from WorldExtra, sets the weather manager's private ring geometry, the
 * dome textures, a night and a storm preset, and the thunder. WorldMissions builds the lit plane
 * through NightGliderParts, registers it as a prefab and creates two missions that spawn it; they
 * set preset 1, the UniqueId that both added presets carry.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;

// The world's props and gadgets: camera receivers, far plane and capture tools, sound effects, night and storm presets,
// on the airport a hangar, radar, turbine, lit mast and detail levels; and the night missions "W-01" and "W-02" of a lit plane.
public static partial class Scene
{
	static void WorldExtra(GameObject world)
	{
		// These Find calls need these exact child names under the world root; if a child is
		// missing, Find returns null and the GetComponent call throws before anything is wired.
		Transform w = world.transform;
		var cams = w.Find("Main Camera").GetComponent<FollowCams>();
		var cam = cams.GetComponent<Camera>();
		var tw = w.Find("TimeWeatherManager").GetComponent<TimeWeatherManager>();
		var container = w.Find("WorldContainer").GetComponent<WorldContainer>();
		var sfx = w.Find("SFX").GetComponent<CommonSFXManager>();
		Transform c = container.transform;

		cam.nearClipPlane = 1f;
		cam.farClipPlane = 20000f;
		cams.WindClip = AudioClip.Make("Wind", 8f);
		// The container moves with the world when it is repositioned, and the weather and ammo
		// managers are told through their OnWorldRepositioned methods.
		cams.RepositionObjects.Add(c);
		cams.RepositionReceivers.Add(Receiver(tw.gameObject, "OnWorldRepositioned"));
		cams.RepositionReceivers.Add(Receiver(w.Find("AmmoTargetsManager").gameObject, "OnWorldRepositioned"));
		cams.CamPosReceivers.Add(Receiver(tw.gameObject, "OnMainCameraMoved"));
		// The far-plane camera is a child of the main camera, and its culling mask holds only the
		// FarRender layer.
		var far = Add<FarRenderCam>("FarPlane", cams.transform);
		far.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material();
		far.CullingMask = LayerMask.GetMask("FarRender");
		far.FarObjectsToEnable = new[] { Obj("FarIslands", w, false) };
		cams.CamPosReceivers.Add(Receiver(far.gameObject, "OnMainCamPosCalculated"));
		// All three capture components write into the PlayerPrefs folder, under the names Screen,
		// Image and Cube.
		string shots = PlayerPrefs.Folder;
		cams.gameObject.AddComponent<CaptureScreen>().FileName = System.IO.Path.Combine(shots, "Screen");
		var image = cams.gameObject.AddComponent<CaptureImage>();
		image.FileName = System.IO.Path.Combine(shots, "Image");
		image.Dim = 64;
		var cube = cams.gameObject.AddComponent<CubeCamCapture>();
		cube.FileName = System.IO.Path.Combine(shots, "Cube");
		cube.Dim = 16;
		cube.CaptureNow = true;

		sfx.SoundEffects = new[] { Sfx("Crash"), Sfx("WaterImpact"), Sfx("Parachute") };
		NightAndStorm(tw);
		// The wreck hit collider is built with no parent, on the wrecks layer, as a 4 by 2 by 10 m
		// box, and then handed to the damaged-parts manager as its prefab.
		GameObject wreckHit = Obj("WreckHitCollider", null);
		wreckHit.layer = Useful.WrecksLayer;
		wreckHit.AddComponent<BoxCollider>().size = new Vector3(4f, 2f, 10f);
		wreckHit.AddComponent<WreckHitCollider>();
		w.Find("DamagedPartsManager").GetComponent<DamagedPartsManager>().PrefabWreckHitCollider = Asset(wreckHit);
		Add<HeightGrid>("HeightGrid", w).Layers = LayerMask.GetMask(Useful.TerrainsLayerName, Useful.RunwayLayerName);

		// on the island's airport: a hangar by the runway threshold, a radar, a tower seen in two details, trees, a turbine and a lit mast
		IslandGrid island = container.Islands[0];
		Transform airport = container.Airports[0].transform;
		island.NameBaseTerrainMaterial = "Terrain";
		// The first terrain's material takes the Bump name with indices 0 and 3; the other three
		// name variants are registered under Materials/ as separate materials.
		island.TerrainObjects[0].GetComponent<Renderer>().sharedMaterial.name = "Terrain_0_3_Bump";
		foreach (string quality in new[] { "Terrain_2_3_Bump", "Terrain_2_3_Diffuse", "Terrain_0_3_Diffuse" })
			Resources.Register("Materials/" + quality, new Material { name = quality });
		GameObject tower = Obj("Tower", airport);
		tower.transform.localPosition = new Vector3(300f, 0f, -1100f);
		var trees = Add<ObjectDetail>("Trees", airport);
		trees.transform.localPosition = new Vector3(400f, 0f, -1000f);
		// Two LOD levels, each with one renderer created under the trees object, named TreesLOD0
		// and TreesLOD1.
		trees.LevelsLOD = new ObjectDetail.LevelLOD[2];
		for (int i = 0; i < 2; i++)
			trees.LevelsLOD[i] = new ObjectDetail.LevelLOD { Renderers = new Renderer[] { Add<MeshRenderer>("TreesLOD" + i, trees.transform) } };
		// The tower and the trees are appended to the island's existing grid objects rather than
		// replacing them; the tower entry lists a near and a far version.
		island.GridObjects = island.GridObjects.Concat(new[] {
			new IslandGrid.GridObject { Params = "Tower 600 5000", LODVersions = new[] { Obj("TowerNear", tower.transform), Obj("TowerFar", tower.transform) } },
			new IslandGrid.GridObject { Params = "Trees OD", LODVersions = new[] { trees.gameObject } } }).ToArray();

		// The hangar is a trigger, not a solid box: 30 by 10 by 30 m, tagged Occ, and raised 5 m
		// so that the box's base sits at the airport's ground level.
		GameObject hangar = Obj("Occ_2_0", airport);
		hangar.tag = "Occ";
		var hangarBox = hangar.AddComponent<BoxCollider>();
		hangarBox.isTrigger = true;
		hangarBox.size = new Vector3(30f, 10f, 30f);
		hangar.transform.localPosition = new Vector3(300f, 5f, -1000f);
		hangar.transform.localEulerAngles = new Vector3(0f, 180f, 0f);   // its door to the north
		var radar = Add<Radar>("Radar", airport);
		radar.transform.localPosition = new Vector3(400f, 0f, -900f);
		radar.ObjTrans = Obj("Dish", radar.transform).transform;

		var turbine = Add<WindTurbine>("WindTurbine", airport);
		turbine.transform.localPosition = new Vector3(600f, 0f, 0f);
		// The rotor is a rigid body 135.4 m up and 8 m forward of the turbine base; with gravity
		// off and no angular drag, nothing here slows its spin.
		turbine.Rotor = Add<Rigidbody>("Rotor", turbine.transform);
		turbine.Rotor.transform.localPosition = new Vector3(0f, 135.4f, 8f);
		turbine.Rotor.useGravity = false;
		turbine.Rotor.angularDrag = 0f;
		var mast = Add<Structure>("Mast", airport);
		mast.transform.localPosition = new Vector3(600f, 0f, 400f);
		// The lower bulb at 60 m keeps the default size; the upper one at 120 m has Size 6.
		mast.Bulbs = new[] { new Structure.BulbLight { Location = new Vector3(0f, 60f, 0f) }, new Structure.BulbLight { Location = new Vector3(0f, 120f, 0f), Size = 6f } };
		// Only the turbine and the mast are listed for init at mission start.
		container.ItemsInitOnMissionStart = new ExplicitInitBehaviour[] { turbine, mast };
	}

	/// <summary>
	/// Binds one object and one method name as an event receiver for the camera's receiver lists.
	/// </summary>
	static Useful.EventReceivers Receiver(GameObject receiver, string function)
	{
		var ev = new Useful.EventReceivers();
		ev.SetObjectAndFunc(receiver, function);
		return ev;
	}

	static CommonSFXManager.SFX Sfx(string clip) => new CommonSFXManager.SFX { Clip = AudioClip.Make(clip, 2f) };

	// The dome's and water's ring geometry (scene data no code computes: 36 steps of 10 degrees, the sky ring at 45 degrees),
	// the dome textures, and the night and storm presets with their thunder.
	static void NightAndStorm(TimeWeatherManager tw)
	{
		// The three fields are private, so they are written through reflection; if a name does not
		// match, GetField returns null and SetValue throws.
		const BindingFlags hidden = BindingFlags.Instance | BindingFlags.NonPublic;
		// A 10-degree yaw step gives 36 steps around the ring; dir45Up is forward tilted up by 45
		// degrees, (0, 0.707, 0.707) after normalizing.
		typeof(TimeWeatherManager).GetField("rotDivision", hidden).SetValue(tw, Quaternion.Euler(0f, 10f, 0f));
		typeof(TimeWeatherManager).GetField("dir45H", hidden).SetValue(tw, Vector3.forward);
		typeof(TimeWeatherManager).GetField("dir45Up", hidden).SetValue(tw, new Vector3(0f, 1f, 1f).normalized);
		tw.TimeOfDayPresets[0].DomeTexName = "Day";
		// Four 1 by 1 textures are registered under DomeTextures/; they cover the Day and Night
		// names the presets use, plus their L variants.
		foreach (string tex in new[] { "Day", "DayL", "Night", "NightL" })
			Resources.Register("DomeTextures/" + tex, new Texture2D(1, 1) { name = tex });
		tw.TimeOfDayPresets.Add(new TimeWeatherManager.TimeOfDayPreset { Description = "Night", UniqueId = 1, DomeTexName = "Night",
			DomeAndWaterRotation = 30f, LightContainerAzimuth = 300f, MainLightElevation = 20f, MainLightColor = new Color(0.3f, 0.3f, 0.5f, 1f),
			MainLightIntensity = 0.3f, MainLightShadow = 0.5f, AmbientLightColor = new Color(0.2f, 0.2f, 0.3f, 1f), AmbientLightIntensity = 0.3f,
			WaterHorizonColor = new Color(0.1f, 0.1f, 0.2f, 1f), WaterShadowIntensity = 0.5f });
		// A storm wind of (6, 0, 6) blows diagonally in the horizontal plane with a magnitude of
		// about 8.49.
		tw.WeatherPresets.Add(new TimeWeatherManager.WeatherPreset { Description = "Storm", UniqueId = 1, FogDensity = 0.001f, Lightning = 0.8f,
			WindForce = new Vector3(6f, 0f, 6f) });
		tw.LgtnMaxRange = 8000f;
		tw.WindySoundClip = AudioClip.Make("Windy", 6f);
		tw.WindySoundMaxVolume = 0.5f;
		tw.ThunderSounds = new[] {
			new TimeWeatherManager.ThunderSound { Clip = AudioClip.Make("ThunderNear", 2f), Volume = 0.8f, BuildupTime = 0.5f },
			new TimeWeatherManager.ThunderSound { Clip = AudioClip.Make("ThunderFar", 3f), Volume = 0.6f, DistFactor = 2 } };
		tw.ThunderPrefab = Asset(Obj("Thunder", null));
		tw.ThunderPrefab.AddComponent<Thunder>();
	}

	// The night missions: a stormy winter night, the plane (with lights and a blob shadow) in the airport's hangar; a calm night approach.
	static Mission[] WorldMissions(MissionsManager mng)
	{
		GameObject plane = Plane("NightGlider", Vector3.zero, 0f);
		NightGliderParts(plane);
		Prefab("Aircraft/NightGlider", plane);
		// The missions below use Prefabs.Length - 1 as the index of this appended entry, so they
		// must be built after the append.
		mng.Prefabs = mng.Prefabs.Append(
			new MissionsManager.PrefabData { Name = "NightGlider", AssetName = "Aircraft/NightGlider", TypePrefab = MissionsManager.PrefabType.Aircraft }).ToArray();
		Mission m = NewMission(mng.transform, "W-01", "Night Storm", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "50"));
		m.TimeOfDayPreset = 1;
		m.WeatherPreset = 1;
		m.Season = TimeWeatherManager.Season.Winter;
		// The x and z of 300 and -1008 fall inside the hangar box, which spans 285 to 315 and
		// -1015 to -985 around its centre.
		m.MissionObjects.Add(MsObject(0, "NightGlider", mng.Prefabs.Length - 1, "300; 1.8; -1008 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0"));
		Mission approach = NewMission(mng.transform, "W-02", "Night Approach", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "50"));
		approach.TimeOfDayPreset = 1;
		// The approach starts 30 m up and in flight, with 270 as the SetInFlight value; unlike
		// W-01, it sets no weather or season.
		approach.MissionObjects.Add(MsObject(0, "NightGlider", mng.Prefabs.Length - 1, "0; 30; -1000 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0",
			Mission.MsTypeParam.SetInFlight, "270"));
		return new[] { m, approach };
	}

	// The plane's rear view turned back, an orbit view, a landing light and bulbs (a flashing beacon), its livery shaded in hangars, its blob shadow.
	static void NightGliderParts(GameObject plane)
	{
		Transform t = plane.transform;
		t.Find("CamRear").localEulerAngles = new Vector3(0f, 180f, 0f);
		var views = plane.GetComponent<CamViews>();
		views.Pivots = views.Pivots.Append(Pivot("CamOrbit", t, CamPivot.Flavour.Free_Orbit, CamPivot.Category.Cinematic, new Vector3(0f, 1f, 0f), 60f)).ToArray();
		var lights = plane.AddComponent<ObjectLights>();
		// The landing light sits 0.5 m under and 6 m ahead of the origin, tilted 20 degrees down,
		// with a 40-degree cone.
		lights.LightSource = Add<Light>("LandingLight", t);
		lights.LightSource.transform.localPosition = new Vector3(0f, -0.5f, 6f);
		lights.LightSource.transform.localEulerAngles = new Vector3(20f, 0f, 0f);
		lights.LightSource.spotAngle = 40f;
		lights.CheckDistanceMask = LayerMask.GetMask(Useful.TerrainsLayerName, Useful.RunwayLayerName);
		// Each pair is a distance and an intensity: 0.5 at 0 m, rising to 2 at 50 m and 4 at 200
		// m, with distances taken against the terrain and runway layers.
		lights.DistToIntensity = new[] { new Vector2(0f, 0.5f), new Vector2(50f, 2f), new Vector2(200f, 4f) };
		lights.StartEnabledAtNight = true;
		lights.BulbsParticles = Add<ParticleSystem>("Bulbs", t);
		// Each bulb is placed on a damageable part. The left wingtip bulb keeps the default
		// colour, and only the tail bulb uses a flash sequence, index 0.
		lights.Bulbs = new[] {
			new ObjectLights.BulbLight { Location = new Vector3(0f, -0.5f, 6f), Placement = Damageable.DamageType.NoseGear, Color = Color.white },
			new ObjectLights.BulbLight { Location = new Vector3(-7f, 0f, 0f), Placement = Damageable.DamageType.LeftWingTip },
			new ObjectLights.BulbLight { Location = new Vector3(7f, 0f, 0f), Placement = Damageable.DamageType.RightWingTip, Color = Color.green },
			new ObjectLights.BulbLight { Location = new Vector3(0f, 1.5f, -5f), Placement = Damageable.DamageType.Tail, IdxFlashSequence = 0 } };
		// Sequence 0 alternates intervals of 0.9 and 0.1 s, which makes a 1-second cycle.
		lights.FlashSequences = new[] { new ObjectLights.FlashSequence { Intervals = new[] { 0.9f, 0.1f } } };

		// The same body material goes on the fuselage renderer and is also listed as its occluded
		// part.
		var body = new Material { name = "GliderBody" };
		MeshRenderer fuselage = t.Find("Fuselage").gameObject.AddComponent<MeshRenderer>();
		fuselage.sharedMaterial = body;
		var occ = plane.GetComponent<MatIllumOcc>();
		occ.HalfLengthOcc = 6f;
		occ.OccludedParts.Add(new MatIllumOcc.Occluded { SharedMaterial = body, CanCreateCommonMaterial = true, AffectedRenderers = new Renderer[] { fuselage } });
		GameObject slice = Obj("ShadowSlice", t);
		slice.transform.localEulerAngles = new Vector3(90f, 0f, 0f);
		// The slice is laid flat by a 90-degree turn about x and scaled to 14 by 12; the 14
		// matches the wingtip bulbs, each 7 m from the centre.
		slice.transform.localScale = new Vector3(14f, 12f, 1f);
		occ.ShadowSlices = new[] { new MatIllumOcc.ShadowSlice { Trans = slice.transform } };
		GameObject surf = Obj("ShadowSurf", null);
		surf.AddComponent<MeshFilter>();
		surf.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = "BlobShadow" };
		// The shadow surface prefab pairs a MeshFilter with the BlobShadow material; no mesh is
		// assigned here.
		occ.PrefabShadowSurf = Asset(surf);
	}
}
