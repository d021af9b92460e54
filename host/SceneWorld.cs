using UnityEngine;
using UnityEngine.Audio;

// The world: cameras, sound, the world container with its ground, time and weather, the managers; and the aircraft.
public static partial class Scene
{
	static GameObject World()
	{
		GameObject world = Obj("World", null);
		Transform w = world.transform;

		var sfx = Add<CommonSFXManager>("SFX", w);
		sfx.InsideAttenuationMixer = new AudioMixer();

		GameObject camGo = Obj("Main Camera", w);
		camGo.tag = "MainCamera";
		camGo.AddComponent<Camera>();
		camGo.AddComponent<RealDTUpdate>();
		var cams = camGo.AddComponent<FollowCams>();
		cams.AudioListener = camGo.AddComponent<AudioListener>();
		cams.NearCamera = Add<Camera>("NearCamera", camGo.transform);
		cams.CamFlavours = new[] { CamPivot.Flavour.Forward_Floating, CamPivot.Flavour.Rearward_Floating,
			CamPivot.Flavour.Cockpit_Captain, CamPivot.Flavour.Invalid };

		var container = Add<WorldContainer>("WorldContainer", w);
		container.SignalLights = Add<ParticleSystem>("SignalLights", container.transform);
		container.SignalLightsBack = Add<ParticleSystem>("SignalLightsBack", container.transform);
		GameObject ground = Obj("Ground", container.transform);
		ground.layer = LayerMask.NameToLayer(Useful.TerrainsLayerName);
		ground.AddComponent<BoxCollider>().size = new Vector3(20000f, 10f, 20000f);
		ground.transform.localPosition = new Vector3(0f, -5f, 0f);

		TimeWeather(w);
		Add<DamagedPartsManager>("DamagedPartsManager", w);
		Add<CommonMatManager>("CommonMatManager", w);
		Add<FuelingManager>("FuelingManager", w);
		var ammo = Add<AmmoTargetsManager>("AmmoTargetsManager", w);
		ammo.RoundsMeshFilter = ammo.gameObject.AddComponent<MeshFilter>();
		return world;
	}

	static void TimeWeather(Transform parent)
	{
		var tw = Add<TimeWeatherManager>("TimeWeatherManager", parent);
		Transform t = tw.transform;
		tw.MainLight = Add<Light>("MainLight", Obj("LightContainer", t).transform);
		tw.LimitedLightDir = Obj("LimitedLightDir", tw.MainLight.transform.parent).transform;
		tw.DomeMesh = Add<MeshFilter>("Dome", Obj("DomeContainer", t).transform);
		tw.DomeMesh.sharedMesh = new Mesh();
		tw.DomeMesh.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material();
		tw.WaterMesh = Add<MeshFilter>("Water", t);
		tw.WaterMesh.sharedMesh = new Mesh();
		tw.WaterMaterial = new Material();
		tw.ShadowOnWaterMaterial = new Material();
		tw.UnderwaterMaterial = new Material();
		tw.UnderwaterCapMaterial = new Material();
		tw.EditorWaterCollider = Obj("EditorWaterCollider", t);
		tw.Underwater = Obj("Underwater", t).transform;
		tw.Wind = Obj("Wind", t).transform;
		tw.Lightning = Add<ParticleSystem>("Lightning", t, false);
		tw.TimeOfDayPresets.Add(new TimeWeatherManager.TimeOfDayPreset { Description = "Day", UniqueId = 0, LightContainerAzimuth = 140f,
			MainLightElevation = 45f, MainLightColor = Color.white, MainLightIntensity = 1f, MainLightPerPixel = true,
			AmbientLightColor = Color.white, AmbientLightIntensity = 0.5f });
		tw.WeatherPresets.Add(new TimeWeatherManager.WeatherPreset { Description = "Clear", UniqueId = 0, WindForce = new Vector3(0f, 0f, 1f) });
	}

	// A plane as the game's aircraft prefabs are made: body, wheels, physics, user input, damage and camera views.
	public static GameObject Plane(string name, Vector3 position, float heading)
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
		g.AddComponent<Damageable>();

		var ap = g.AddComponent<AircraftPhysics>();
		ap.MainFuselageMeshes = new[] { fuselage };
		ap.SteerableWheel = Wheel("NoseWheel", t, new Vector3(0f, -1.2f, 4f));
		Wheel("LeftWheel", t, new Vector3(-1.5f, -1.2f, -1f));
		Wheel("RightWheel", t, new Vector3(1.5f, -1.2f, -1f));
		ap.SideStiffnessSteerWheel = new Vector3(1f, 1f, 1f);
		ap.GearSpeedBrakesEffect = new[] { new Vector2(0f, 5000f), new Vector2(150f, 3000f) };
		ap.LocatorsCheckImpacts = new[] { new Vector4(0f, 0f, 6f, 1.5f), new Vector4(0f, 0f, 0f, 3f), new Vector4(0f, 0f, -6f, 1.5f) };
		ap.GroundClearance = 1.8f;
		g.AddComponent<AircraftUserInput>();
		g.AddComponent<MatIllumOcc>();

		var anim = g.AddComponent<Animation>();
		anim.clip = new AnimationClip { name = "Gear", length = 3f };
		anim.AddClip(anim.clip, "Gear");
		anim.AddClip(new AnimationClip { name = "Door", length = 2f }, "Door");
		ap.GearAnimClipName = "Gear";
		var interior = g.AddComponent<Interior>();
		interior.DoorsOperations = new[] { new Interior.DoorOperation { TextLabel = "DOOR", AnimClipName = "Door", IdxTwinOperation = -1, IdxReparenting = -1 } };

		var views = g.AddComponent<CamViews>();
		views.PhysSystem = ap;
		views.Interior = interior;
		views.Pivots = new[] {
			Pivot("CamFloating", t, CamPivot.Flavour.Forward_Floating, CamPivot.Category.Floating, new Vector3(0f, 3f, -20f), 60f, 20f, 5f),
			Pivot("CamRear", t, CamPivot.Flavour.Rearward_Floating, CamPivot.Category.Floating, new Vector3(0f, 3f, 20f), 60f, 20f, 5f),
			Pivot("CamCockpit", t, CamPivot.Flavour.Cockpit_Captain, CamPivot.Category.Interior, new Vector3(0f, 1f, 4f), 60f) };
		return g;
	}

	static WheelCollider Wheel(string name, Transform parent, Vector3 local)
	{
		var w = Add<WheelCollider>(name, parent);
		w.transform.localPosition = local;
		w.radius = 0.4f;
		return w;
	}

	static CamPivot Pivot(string name, Transform parent, CamPivot.Flavour flavour, CamPivot.Category categ, Vector3 local, params float[] prms)
	{
		var p = Add<CamPivot>(name, parent);
		p.transform.localPosition = local;
		p.Flavo = flavour;
		p.Categ = categ;
		p.Params = prms;
		return p;
	}
}
