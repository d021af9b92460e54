using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

// W1, W2, W7-W16: cameras, floating origin, time and weather, lights, props, detail levels, shadows, captures, far plane, sound.
public class WorldTests
{
	// A mission started from the missions chart: by default the stormy night in the hangar.
	static Runner Play(Runner r, string mission = "W-01") => StartMission(r, mission);

	static GameObject World(string name) => Find(Useful.UseWorldContainer.transform.parent, name);

	[Fact]
	public void W7_NightStormMissionSetsSkyFogLightWaterAndWind()
	{
		Runner r = Start();
		TimeWeatherManager tw = Useful.UseTimeWeatherMng;
		Material dome = tw.DomeMesh.GetComponent<Renderer>().sharedMaterial;
		Assert.Equal("Day", dome.mainTexture.name);
		Assert.False(tw.IsNight);

		Play(r);
		Assert.Equal("Night", dome.mainTexture.name);
		Assert.True(tw.IsNight && tw.IsFoggy && tw.LowLighting);
		Assert.Equal(0.001f, RenderSettings.fogDensity);
		Assert.Equal(new Color(0.06f, 0.06f, 0.09f, 1f).ToString(), RenderSettings.ambientSkyColor.ToString());
		Assert.Equal(30f, tw.DomeMesh.transform.parent.eulerAngles.y, 2);
		Assert.Equal(0.5f, tw.WaterMaterial.GetVector("_ReflectSinCosRad").x, 3);   // water reflections turned with the dome
		Vector3[] sky = tw.DomeMesh.sharedMesh.vertices;
		Assert.Equal(73, sky.Length);
		Assert.Equal(28000f * 0.7071f, sky[1].z, 0);             // the first sky ring vertex, 45 degrees up
		Assert.Equal(28000f * 0.7071f * Mathf.Sin(10f * Mathf.Deg2Rad), sky[2].x, 0);
		Assert.Equal(28000f, sky[37].z, 0);                      // the horizon ring
		Assert.Equal(7.49f, tw.WindStrength, 2);
		Assert.Equal(45f, Useful.GetVectorHeading(tw.WindDirection), 1);
		Assert.True(tw.Lightning.gameObject.activeSelf);
		AudioSource windy = tw.GetComponent<AudioSource>();             // the windy loop, at the desktop's master volume 0.2
		Assert.True(windy.loop && windy.isPlaying);
		Assert.Equal(0.2f * 0.5f * tw.WindStrengthNormalized, windy.volume, 3);
	}

	[Fact]
	public void W8_LightningFlashesAndItsThunderPlaysThenGoes()
	{
		Runner r = Play(Start());
		TimeWeatherManager tw = Useful.UseTimeWeatherMng;
		Assert.Equal(0, tw.LightModificationCount);
		r.Execute("run 1.1");
		Assert.True(tw.LightModificationCount >= 1);              // the sun turned toward the strike, then back
		Thunder thunder = Useful.UseTempMissionObject.GetComponentInChildren<Thunder>();
		AudioSource sound = thunder.GetComponent<AudioSource>();
		Assert.StartsWith("Thunder", sound.clip.name);
		Assert.Equal(Useful.UseSFXManager.InsideMixerGroup, sound.outputAudioMixerGroup);
		bool heard = false;
		for (int i = 0; i < 12 && thunder != null; i++)              // heard after its distance's delay, once, then gone
		{
			r.Execute("run 0.5");
			heard |= thunder != null && sound.isPlaying;
		}
		Assert.True(heard);
		Assert.True(thunder == null);
	}

	[Fact]
	public void W9_NightMissionLightsTurbineMastThenTheNearestAirport()
	{
		Runner r = Play(Start());
		WorldContainer wc = Useful.UseWorldContainer;
		var lights = new ParticleSystem.Particle[200];
		Assert.Equal(4, wc.SignalLights.GetParticles(lights));     // turbine rotor and nacelle, the mast's two bulbs
		Assert.Equal(new Color32(255, 0, 0, 255), lights[0].color);
		Assert.Equal(6f, lights[3].size);
		r.Execute("run 1.5");
		Assert.Equal(4 + 1 + 154, wc.SignalLights.GetParticles(lights)); // + the tower and the 2 km runway's edge, centre and end lights
		Assert.Equal(4 + 1 + 154, wc.SignalLightsBack.particleCount);
		Assert.Equal(new Color32(0, 255, 0, 255), lights[158].color);
	}

	[Fact]
	public void W10_TurbineFacesTheWindAndSpinsRadarTurns()
	{
		Runner r = Play(Start());
		Transform turbine = World("WindTurbine").transform, rotor = World("Rotor").transform, dish = World("Dish").transform;
		Assert.Equal(225f, turbine.eulerAngles.y, 1);               // its back to the wind from the south-west
		float roll = rotor.localEulerAngles.z;
		float dishYaw = dish.localEulerAngles.y;
		r.Execute("run 1");
		float rpm = 2f + 38f * Mathf.InverseLerp(0f, 9f, Useful.UseTimeWeatherMng.WindStrength);
		Assert.Equal(rpm * Mathf.PI / 30f, rotor.GetComponent<Rigidbody>().angularVelocity.magnitude, 2);
		Assert.Equal(Mathf.Repeat(rpm * 6f, 360f), Mathf.Repeat(rotor.localEulerAngles.z - roll, 360f), 0);   // turned rpm/60 turns in a second
		Assert.Equal(36f, Mathf.DeltaAngle(dishYaw, dish.localEulerAngles.y), 1);
	}

	[Fact]
	public void W12_NightLightsOnWithSpotFromGroundDistanceAndBeaconFlashes()
	{
		Runner r = Play(Start());
		ObjectLights lights = Craft(r).GetComponent<ObjectLights>();
		Assert.True(lights.LightSource.enabled);                    // switched on at night
		Assert.True(lights.AreBulbsOn);
		r.Execute("run 2");
		Assert.Equal(0.56f, lights.LightSource.intensity, 1);       // ground 2 m down the beam's edge: dim
		var bulbs = new ParticleSystem.Particle[4];
		var beacon = new System.Collections.Generic.HashSet<byte>();
		for (int i = 0; i < 10; i++)
		{
			r.Execute("run 0.1");
			Assert.Equal(4, lights.BulbsParticles.GetParticles(bulbs));
			beacon.Add(bulbs[3].color.a);
		}
		Assert.Equal(new byte[] { 0, 255 }, beacon.OrderBy(a => a));

		Assert.Contains("MAIN / LIGHT\n  ON", r.Execute("show"));       // the lights' buttons on the misc panel
		Assert.DoesNotContain("MAIN / LIGHT\n  ON", r.Execute("click MiscButton0"));
		Assert.False(lights.LightSource.enabled);
		lights.BulbsParticles.GetParticles(bulbs);
		Assert.Equal(0, bulbs[0].color.a);                           // its bulb dark, the others still lit
		Assert.Equal(255, bulbs[1].color.a);
		r.Execute("click MiscButton1");
		Assert.False(lights.AreBulbsOn);
		lights.BulbsParticles.GetParticles(bulbs);
		Assert.All(bulbs, b => Assert.Equal(0, b.color.a));
	}

	[Fact]
	public void W12_HardTouchdownBreaksTheGearsLandingLightForGood()
	{
		Runner r = Play(Start(), "W-02");
		ObjectLights lights = Craft(r).GetComponent<ObjectLights>();
		r.Execute("run 1");
		r.Execute("click ReceiveGearInput");                          // gear down, then engine idle and stick held forward:
		r.Execute("run 3");
		r.Execute("axis Throttle -1");
		r.Execute("axis Pitch 1");                                    // it lands nose first and runs on the nose wheel, pushed down
		r.Execute("run 4");
		Assert.True(lights.Bulbs[0].IsBroken);                        // on the nose gear leg, broken with it
		Assert.False(lights.Bulbs[1].IsBroken || lights.Bulbs[3].IsBroken);
		Assert.False(lights.LightSource.enabled);
		Assert.True(lights.AreBulbsOn);
		r.Execute("click MiscButton0");
		Assert.False(lights.LightSource.enabled);                     // can't be switched back on
	}

	[Fact]
	public void W13_HangarShadesThePlaneAndItsShadowLiesOnTheGround()
	{
		Runner r = Play(Start());
		r.Execute("run 0.5");
		Renderer body = Craft(r).transform.Find("Fuselage").GetComponent<Renderer>();
		MatIllumOcc.Occluded part = Craft(r).GetComponent<MatIllumOcc>().OccludedParts[0];
		Assert.Same(part.OccMaterial, body.sharedMaterial);          // its own shaded copy of the livery
		Assert.NotSame(part.SharedMaterial, body.sharedMaterial);
		Vector4 occ = body.sharedMaterial.GetVector("_OccVector");
		Assert.Equal(0.72f, occ.x, 2);                              // level 2 hangar, 8 m in: light cut
		Assert.Equal(0.95f, occ.y, 2);
		MeshFilter shadow = Useful.UseTempMissionObject.GetComponentsInChildren<MeshFilter>().First(m => m.name.StartsWith("ShadowSurf"));
		Vector3[] quad = shadow.sharedMesh.vertices;
		Assert.Equal(4, quad.Length);
		float ground = Useful.UseOriginY;
		Assert.All(quad, v => Assert.InRange(v.y - ground, 0f, 0.2f));
		Vector3 sun = Useful.UseTimeWeatherMng.LimitedLightDir.forward, plane = Craft(r).transform.position;
		Vector3 spot = plane + sun * ((plane.y - ground) / -sun.y);  // where the low night light puts it, 4 m aside
		Assert.InRange(quad.Average(v => v.x) - spot.x, -0.3f, 0.3f);
		Assert.InRange(quad.Average(v => v.z) - spot.z, -0.3f, 0.3f);

		r.Execute("axis Throttle 1");                                 // taxi out of the hangar's door
		r.Execute("run 4");
		r.Execute("axis Throttle 0");
		Assert.Same(part.SharedMaterial, body.sharedMaterial);       // in full light again
		Assert.Null(part.OccMaterial);
	}

	[Fact]
	public void W14_CubeCapturedAtStartUtilitaryKeyCapturesScreenAndImage()
	{
		Runner r = Start();
		string folder = PlayerPrefs.Folder;
		foreach (string face in new[] { "_pZ", "_pX", "_nZ", "_nX", "_pY", "_nY" })
			Assert.True(System.IO.File.Exists(System.IO.Path.Combine(folder, "Cube" + face + ".png")));
		r.Execute("key Utilitary");
		Assert.Equal(0f, Time.timeScale);                           // paused while the screenshot is taken
		byte[] screen = System.IO.File.ReadAllBytes(System.IO.Path.Combine(folder, "Screen00.png"));
		byte[] image = System.IO.File.ReadAllBytes(System.IO.Path.Combine(folder, "Image.png"));
		Assert.Equal(new byte[] { 137, 80, 78, 71 }, screen.Take(4));
		Assert.Equal(1280, screen[16] << 24 | screen[17] << 16 | screen[18] << 8 | screen[19]);
		Assert.Equal(64, image[19]);
		r.Execute("run 1");
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void W1_NextCameraLabelPanZoomInsideOrbitAndChase()
	{
		Runner r = Play(Start());
		FollowCams cams = Useful.UseFollowCams;
		Transform cam = cams.transform;
		Assert.Contains("3 / 4", r.Execute("show"));                 // the stored cockpit view first
		Assert.True(cams.IsCrtPivotInside && cams.NearCamera.enabled);
		Assert.Equal(0f, (cam.position - cams.CrtCamPivot.Position).magnitude, 2);
		r.Execute("drag OnPaning 100 0");                            // look right: 100 of 720 px, times FOV 60 and 2.5
		Assert.Equal(20.8f, cam.eulerAngles.y, 1);
		r.Execute("axis Mouse ScrollWheel 0.02");                    // wheel for 25 frames: 0.4 degrees each
		r.Execute("axis Mouse ScrollWheel 0");
		Assert.Equal(50f, cams.MainCamera.fieldOfView, 1);
		Assert.Equal(50f, cams.NearCamera.fieldOfView, 1);

		r.Execute("key Camera");
		Assert.Contains("4 / 4", r.Execute("show"));                 // the free orbit around the plane
		Assert.False(cams.NearCamera.enabled);
		Assert.Equal(60f, cams.MainCamera.fieldOfView);
		r.Execute("run 2");
		Assert.Equal(51.5f, (cam.position - cams.CrtCamPivot.Position).magnitude, 1);
		r.Execute("axis Mouse ScrollWheel 0.1");                     // wheel in to the nearest 3 m
		r.Execute("axis Mouse ScrollWheel 0");
		r.Execute("run 2");
		Assert.Equal(3f, (cam.position - cams.CrtCamPivot.Position).magnitude, 0);

		r.Execute("key Camera");
		Assert.Contains("1 / 4", r.Execute("show"));
		r.Execute("run 2");
		Vector3 pivot = cams.CrtCamPivot.Position;
		Assert.Equal(20f, new Vector2(cam.position.x - pivot.x, cam.position.z - pivot.z).magnitude, 1);   // chasing 20 m behind, 5 up
		Assert.Equal(pivot.y + 5f, cam.position.y, 0);
		r.Execute("drag OnPaning 0 -36");                            // drag down: 10 m higher
		r.Execute("run 2");
		Assert.Equal(pivot.y + 15f, cam.position.y, 0);
		r.Execute("key Camera");
		Assert.Contains("2 / 4", r.Execute("show"));
		Assert.Equal("CamRear", cams.CrtCamPivot.name);
	}

	[Fact]
	public void W1_PersonsZoomSliderNarrowsTheView()
	{
		Runner r = Play(Start(), "V-01");
		Camera cam = Useful.UseFollowCams.MainCamera;
		float wide = Useful.UseFollowCams.CrtCamPivot.FieldOfView;
		Assert.Equal(wide, cam.fieldOfView);
		r.Execute("stick ReceiveZoomInput 0 0.5");                    // halfway to the narrowest 20 degrees
		Assert.Equal((wide + 20f) / 2f, cam.fieldOfView, 2);
		r.Execute("stick ReceiveZoomInput 0 0");
	}

	[Fact]
	public void W2_FarStartRecentresTheWorldOnTheCamera()
	{
		Runner r = Start();
		WorldContainer wc = Useful.UseWorldContainer;
		Assert.Equal(Vector3.zero, wc.Origin);
		Play(r);                                                    // the hangar is a kilometre from the origin
		Vector3 origin = wc.Origin;
		Assert.True(origin.magnitude > 900f);
		Assert.True(Useful.UseFollowCams.transform.position.magnitude < 1f);
		Assert.Equal(0f, (Craft(r).transform.position - origin - new Vector3(300f, 1.8f, -1008f)).magnitude, 0);
		Assert.Equal(0f, (World("Tower").transform.position - origin - new Vector3(300f, 0f, -1100f)).magnitude, 3);
		TimeWeatherManager tw = Useful.UseTimeWeatherMng;
		Assert.Equal(wc.Origin4, tw.WaterMaterial.GetVector("_ReposOffset"));   // told by message
		Assert.Equal(0f, tw.transform.position.x, 1);                // the sea follows the camera
	}

	[Fact]
	public void W11_DetailByCameraDistanceTerrainQualityFromSettingsAndSeason()
	{
		Runner r = Start();
		GameObject near = World("TowerNear"), far = World("TowerFar");
		Renderer terrain = Useful.UseWorldContainer.Islands[0].TerrainObjects[0].GetComponent<Renderer>();
		Assert.True(far.activeSelf && !near.activeSelf);             // 1.1 km from the menu's camera
		Assert.Equal("Terrain_0_3_Bump", terrain.sharedMaterial.name);
		r.Execute("click OnActivateSettings");
		r.Execute("click OnTerrainBumpChecked");                     // bump mapping off
		Assert.Equal("Terrain_0_3_Diffuse", terrain.sharedMaterial.name);
		r.Execute("click OnBackToMenu");
		Play(r);
		Assert.True(near.activeSelf && !far.activeSelf);             // 100 m from the hangar
		Assert.True(World("TreesLOD0").GetComponent<Renderer>().enabled);
		Assert.False(World("TreesLOD1").GetComponent<Renderer>().enabled);
		Assert.Equal("Terrain_2_3_Diffuse", terrain.sharedMaterial.name);   // the winter mission's
	}

	[Fact]
	public void W15_FarPlaneSitsAtTheFarClipAndFollowsTheZoom()
	{
		Runner r = Start();
		Transform plane = World("FarPlane").transform;
		float aspect = 1280f / 720f, h = 2f * 19900f * Mathf.Tan(30f * Mathf.Deg2Rad);
		Assert.True(plane.GetComponent<Renderer>().enabled);          // far clip 20 km, under 30 km
		Assert.True(World("FarIslands").activeSelf);
		Assert.Equal(19900f, plane.localPosition.z);
		Assert.Equal(h, plane.localScale.y, 0);
		Assert.Equal(aspect * h, plane.localScale.x, 0);
		Assert.Equal(Vector3.one, Useful.UseTimeWeatherMng.DomeMesh.transform.localScale);
		Play(r);
		r.Execute("axis Mouse ScrollWheel 0.02");                    // zoomed in to 50 degrees
		r.Execute("axis Mouse ScrollWheel 0");
		Assert.Equal(2f * 19900f * Mathf.Tan(25f * Mathf.Deg2Rad), plane.localScale.y, 0);
	}

	[Fact]
	public void W16_SeaCrashSoundsOnceAtMasterVolume_W1_CameraTracksTheWreck_W10_HitColliderExpires()
	{
		Runner r = Start();
		r.Execute("click OnActivateSettings");
		Assert.Contains("OnMasterVolumeChanged = 0.50", r.Execute("slide OnMasterVolumeChanged 0.5"));
		r.Execute("click OnBackToMenu");
		Play(r, "A-07");
		Controllable seaplane = Craft(r);
		r.Execute("axis Pitch 1");                                   // dive into the sea
		r.Execute("run 4");
		r.Execute("axis Pitch 0");
		AudioSource[] once = seaplane.GetComponentsInChildren<AudioSource>().Where(a => a.name == "TempSFX").ToArray();
		Assert.Equal(new[] { "Crash", "WaterImpact" }, once.Select(a => a.clip.name).OrderBy(n => n));
		Assert.All(once, a => Assert.Equal(0.5f, a.volume));         // the effect's volume 1, times the master's
		Assert.All(once, a => Assert.Equal(Useful.UseSFXManager.InsideMixerGroup, a.outputAudioMixerGroup));
		Assert.True(Useful.UseFollowCams.IsTrackOtherThis(seaplane.transform));   // the crash camera follows the wreck
		WreckHitCollider hit = Useful.UseDamagedPartsMng.WrecksParent.GetComponentInChildren<WreckHitCollider>();
		Assert.NotNull(hit);
		r.Execute("run 2.5");
		Assert.True(once.All(a => a == null));                       // gone once played
		Assert.True(hit == null);                                    // expired
	}

	[Fact]
	public void W16_SeatedInTheTruckCabTheSoundsAreMuffledGradually()
	{
		Runner r = Play(Start(), "V-01");
		Turn(r, "0.18");                                              // the pilot turns to the truck's driver seat
		r.Execute("click Interact1");                                 // SEATED in the cab
		Assert.InRange(LowPass(), 1001f, 21999f);                     // on its way down
		r.Execute("run 1");
		Assert.Equal(1000f, LowPass());                                // the inside low-pass frequency
		r.Execute("click Interact3");                                 // EXIT
		r.Execute("run 1");
		Assert.Equal(22000f, LowPass());
	}

	// The mixer's low-pass frequency the game sets.
	static float LowPass()
	{
		Assert.True(Useful.UseSFXManager.InsideAttenuationMixer.GetFloat("LowPassFreq", out float freq));
		return freq;
	}

	static GameObject Find(Transform t, string name)
	{
		if (t.name == name) return t.gameObject;
		foreach (Transform c in t) { var g = Find(c, name); if (g) return g; }
		return null;
	}
}
