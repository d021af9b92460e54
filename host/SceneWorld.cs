/*
 * Builds the world hierarchy under a new World root: sound, the main camera with its follow
 * cameras, and the world container. The container holds the ground and ridge colliders on the
 * terrain layer, then the runway, island, time and weather, and the managers. World runs these
 * steps in order and returns the root. TimeWeather, Wheel and Pivot are helpers that create and
 * configure one component each.
 */
using UnityEngine;
using UnityEngine.Audio;

// The world: cameras, sound, the world container with its ground (and a ridge the AI climbs over), time and weather, the managers.
public static partial class Scene
{
	static GameObject World()
	{
		GameObject world = Obj("World", null);
		Transform w = world.transform;

		var sfx = Add<CommonSFXManager>("SFX", w);
		sfx.InsideAttenuationMixer = new AudioMixer();

		GameObject camGo = Obj("Main Camera", w);
		// The MainCamera tag is what Unity's Camera.main looks for.
		camGo.tag = "MainCamera";
		camGo.AddComponent<Camera>();
		camGo.AddComponent<RealDTUpdate>();
		var cams = camGo.AddComponent<FollowCams>();
		cams.AudioListener = camGo.AddComponent<AudioListener>();
		cams.NearCamera = Add<Camera>("NearCamera", camGo.transform);
		// Four flavours are listed, with Invalid as the last entry.
		cams.CamFlavours = new[] { CamPivot.Flavour.Forward_Floating, CamPivot.Flavour.Rearward_Floating,
			CamPivot.Flavour.Cockpit_Captain, CamPivot.Flavour.Invalid };

		var container = Add<WorldContainer>("WorldContainer", w);
		container.SignalLights = Add<ParticleSystem>("SignalLights", container.transform);
		container.SignalLightsBack = Add<ParticleSystem>("SignalLightsBack", container.transform);
		GameObject ground = Obj("Ground", container.transform);
		// The layer comes from a name, so the ground is only on the terrain layer if that name
		// exists in the project's layers.
		ground.layer = LayerMask.NameToLayer(Useful.TerrainsLayerName);
		// A 20 km square slab 10 m thick centred at y = -5, so its top face is at y = 0 and its
		// bottom at -10.
		ground.AddComponent<BoxCollider>().size = new Vector3(20000f, 10f, 20000f);
		ground.transform.localPosition = new Vector3(0f, -5f, 0f);
		GameObject ridge = Obj("Ridge", container.transform);     // 1200 m high, 7 km long, 6 km west, across the way west from the approach
		ridge.layer = ground.layer;
		ridge.AddComponent<BoxCollider>().size = new Vector3(200f, 1200f, 7000f);
		// Centred at y = 600, the 1200 m box spans 0 to 1200 in height, -6100 to -5900 in x and
		// -4500 to 2500 in z.
		ridge.transform.localPosition = new Vector3(-6000f, 600f, -1000f);
		RunwayStrip(container.transform);
		// The island receives the main camera created above.
		Island(container, camGo.GetComponent<Camera>());

		TimeWeather(w);
		Add<DamagedPartsManager>("DamagedPartsManager", w);
		Add<CommonMatManager>("CommonMatManager", w);
		Add<FuelingManager>("FuelingManager", w);
		PathsMng(container.transform);
		var ammo = Add<AmmoTargetsManager>("AmmoTargetsManager", w);
		ammo.RoundsMeshFilter = ammo.gameObject.AddComponent<MeshFilter>();
		Ammo(ammo);
		WorldExtra(world);
		return world;
	}

	static void TimeWeather(Transform parent)
	{
		var tw = Add<TimeWeatherManager>("TimeWeatherManager", parent);
		Transform t = tw.transform;
		tw.MainLight = Add<Light>("MainLight", Obj("LightContainer", t).transform);
		// Made a sibling of MainLight under LightContainer, rather than a child of the manager.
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
		// One day preset and one clear-weather preset are added, both with UniqueId 0.
		tw.TimeOfDayPresets.Add(new TimeWeatherManager.TimeOfDayPreset { Description = "Day", UniqueId = 0, LightContainerAzimuth = 140f,
			MainLightElevation = 45f, MainLightColor = Color.white, MainLightIntensity = 1f, MainLightPerPixel = true,
			AmbientLightColor = Color.white, AmbientLightIntensity = 0.5f });
		tw.WeatherPresets.Add(new TimeWeatherManager.WeatherPreset { Description = "Clear", UniqueId = 0, WindForce = new Vector3(0f, 0f, 1f) });
	}

	/// <summary>
	/// Places a wheel collider at the given local position; the radius is fixed at 0.4 for every
	/// wheel.
	/// </summary>
	static WheelCollider Wheel(string name, Transform parent, Vector3 local)
	{
		var w = Add<WheelCollider>(name, parent);
		w.transform.localPosition = local;
		w.radius = 0.4f;
		return w;
	}

	/// <summary>
	/// Creates a camera pivot at a local position with its flavour and category; the params array
	/// is stored as passed.
	/// </summary>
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
