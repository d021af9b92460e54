/*
 * Drives the scene's sky, lighting, fog, wind, water surface and lightning from two lists of
 * presets chosen by id. ApplyTimeOfDayPreset sets the dome texture, ambient, fog colour, main
 * light and water materials, then rebuilds the dome and water meshes. ApplyWeatherPreset sets fog
 * density, turns the lightning particles on or off, points and scales the Wind transform, and in
 * missions adjusts the wind loop sound. Update scrolls the water waves each frame and, while the
 * current weather has lightning, fires strikes on a random timer. Each strike briefly re-aims the
 * main light and later restores it from the current time-of-day preset, so that preset must be
 * applied before any weather with lightning runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class TimeWeatherManager : MonoBehaviour {
	
	public Light MainLight;
	/// <summary>
	/// Follows the main light's direction but its elevation never drops below 25 degrees.
	/// </summary>
	public Transform LimitedLightDir;
	public MeshFilter DomeMesh;
	public MeshFilter WaterMesh;
	public Material WaterMaterial;
	public Material ShadowOnWaterMaterial;
	
	/// <summary>
	/// Kept only for editing; in play mode Awake disables and destroys it.
	/// </summary>
	public GameObject EditorWaterCollider;
	public Transform Underwater;
	public Material UnderwaterMaterial;
	public Material UnderwaterCapMaterial;
	public Color DefaultUnderwaterColor;
	
	/// <summary>
	/// Its forward axis is the wind direction and its local X scale is the wind magnitude, written
	/// by ApplyWeatherPreset and read back by the wind properties.
	/// </summary>
	public Transform Wind;
	public AudioClip WindySoundClip;
	public float WindySoundMaxVolume;
	
	public ParticleSystem Lightning;
	public ThunderSound[] ThunderSounds;
	public GameObject ThunderPrefab;
	
	[Space(5)]
	public List<TimeOfDayPreset> TimeOfDayPresets;
	[Space(5)]
	public List<WeatherPreset> WeatherPresets;
	
	/// <summary>
	/// The presets last applied; the lightning, description and perceived-light members read them,
	/// so they must be set by the Apply methods first.
	/// </summary>
	[HideInInspector] [SerializeField] private TimeOfDayPreset crtTDPreset = null;
	[HideInInspector] [SerializeField] private WeatherPreset crtWPreset = null;
	
	[HideInInspector] [SerializeField] private Quaternion rotDivision;
	[HideInInspector] [SerializeField] private Vector3 dir45H;
	[HideInInspector] [SerializeField] private Vector3 dir45Up;
	
	
	/// <summary>
	/// Scale X holds the preset's wind magnitude, so a magnitude of 5 gives a strength of 4 and a
	/// normalized value of 4/9, about 0.44; magnitudes below 1 give a negative strength that
	/// InverseLerp clamps to 0.
	/// </summary>
	public float WindStrength { get { return Wind.localScale.x - 1; } }
	public float WindStrengthNormalized { get { return Mathf.InverseLerp(0, 9, WindStrength); } }
	public Vector3 WindDirection { get { return Wind.forward; } }
	public Vector3 WindForceVector { get { return WindDirection * WindStrength; } }
	
	/// <summary>
	/// Averages the six RGB channels of main and ambient light, each weighted by its intensity:
	/// white main and ambient light at intensity 1 give (3 + 3) / 6 = 1.
	/// </summary>
	public float PerceivedLightIntens {
		get {
			Color mlc = crtTDPreset.MainLightColor;
			float mli = crtTDPreset.MainLightIntensity;
			Color alc = crtTDPreset.AmbientLightColor;
			float ali = crtTDPreset.AmbientLightIntensity;
			return ((mli * (mlc.r + mlc.g + mlc.b) + ali * (alc.r + alc.g + alc.b)) / 6);
		}
	}
	public bool IsNight { get { return !crtTDPreset.MainLightPerPixel; } }
	/// <summary>
	/// A density of exactly 0.0004 is not foggy here, while GetVisibilityDescription already rates
	/// it Limited.
	/// </summary>
	public bool IsFoggy { get { return (crtWPreset.FogDensity > 0.0004f); } }
	/// <summary>
	/// Set only by ApplyWeatherPreset in mission mode: true at night, in fog, or when perceived
	/// light is below 0.5.
	/// </summary>
	public bool LowLighting { get; private set; }
	/// <summary>
	/// Reset to 0 by each time-of-day apply and raised once when a lightning flash re-aims the
	/// light and once when the preset light is restored, so each strike adds 2.
	/// </summary>
	public int LightModificationCount { get; private set; }
	
	
	public enum VisibilityDescr { Low, Limited, Moderate, Optimal }
	public enum TimeOfDayDescr { Sunrise, Morning, Noon, Day, Evening, Sunset, Night }
	public enum Season { Summer, Autumn, Winter, Sprimg }
	/// <summary>
	/// Power-of-two values so descriptors can be combined, with Clear as the empty set.
	/// </summary>
	[Flags] public enum WeatherDescr { Clear = 0, Rain = 1, Snow = 2, Wind = 4, Lightning = 8, Light = 16, Heavy = 32, Mild = 64, Strong = 128 }
	
	
	/// <summary>
	/// Registers this instance globally; with ExecuteInEditMode this also runs in the editor, where
	/// the water collider is left in place.
	/// </summary>
	private void Awake () {
		Useful.UseTimeWeatherMng = this;
		
		if (Application.isPlaying) {
			EditorWaterCollider.SetActive(false);
			Destroy(EditorWaterCollider);
		}
	}
	
	/// <summary>
	/// Id 0 falls back to the first list entry if no preset carries that id.
	/// </summary>
	private void Start () {
		ApplyTimeOfDayPreset(0);
		ApplyWeatherPreset(0);
	}
	
	/// <summary>
	/// Unknown ids fall back to the first preset; an empty list makes the indexer throw.
	/// </summary>
	public TimeOfDayPreset GetTimeOfDayPreset (int uniqueId) {
		TimeOfDayPreset preset = TimeOfDayPresets.Find(delegate (TimeOfDayPreset p) { return (p.UniqueId == uniqueId); });
		if (preset == null) preset = TimeOfDayPresets[0];
		return preset;
	}
	
	public void ApplyTimeOfDayPreset (int uniqueId) {
		// Called with no distance, so the dome scale resets to 1 before the mesh is rebuilt at
		// MaxRadius.
		InstantDomeModification();
		
		crtTDPreset = GetTimeOfDayPreset(uniqueId);
		
		// The texture is loaded by preset name from the dome subfolder of Resources; the same name
		// with an "L" suffix is loaded later for the water.
		Texture2D domeTex = Resources.Load<Texture2D>(SubFolderDomeTextures + crtTDPreset.DomeTexName);
		DomeMesh.GetComponent<Renderer>().sharedMaterial.mainTexture = domeTex;
		Useful.ChangeTransformEulers(DomeMesh.transform.parent, Useful.ElemName.Y, new float[] { crtTDPreset.DomeAndWaterRotation });
		
		RenderSettings.fogColor = crtTDPreset.FogColor;
		float ambientInstens = crtTDPreset.AmbientLightIntensity;
		// Ambient colours are premultiplied by the preset intensity and ambientIntensity is then
		// fixed at 1, so the intensity is applied exactly once.
		RenderSettings.ambientSkyColor = Useful.MultiplyColorRGB(crtTDPreset.AmbientLightColor, ambientInstens);
		RenderSettings.ambientEquatorColor = Useful.MultiplyColorRGB(crtTDPreset.AmbientEquatorLightColor, ambientInstens);
		RenderSettings.ambientGroundColor = Useful.MultiplyColorRGB(crtTDPreset.AmbientGroundLightColor, ambientInstens);
		RenderSettings.ambientIntensity = 1;
		
		SetLightParamsFromPreset(true, domeTex);
		
		// Scales the default underwater colour by perceived brightness and forces alpha back to 1,
		// since multiplying a Color also scales its alpha.
		Color uwColor = DefaultUnderwaterColor * PerceivedLightIntens;
		uwColor = Useful.ChangeColorElements(uwColor, Useful.ColorElemName.A, new float[] { 1 });
		UnderwaterMaterial.SetColor("_Color", uwColor);
		UnderwaterCapMaterial.SetColor("_Color", uwColor);
		
		ConstructMeshes();
	}
	
	/// <summary>
	/// Shared by preset application and by the end of a lightning flash; only the first also
	/// rewrites the water reflection inputs and resets the modification count.
	/// </summary>
	private void SetLightParamsFromPreset (bool onApplyTimeOfDay, Texture2D domeTex = null) {
		Transform mlTransf = MainLight.transform;
		mlTransf.parent.rotation = Quaternion.Euler(0, crtTDPreset.LightContainerAzimuth, 0);
		mlTransf.localRotation = Quaternion.AngleAxis(crtTDPreset.MainLightElevation, Vector3.right);
		// Places the light MaxRadius behind its container along its own forward axis, on the edge
		// of the dome.
		mlTransf.position = mlTransf.parent.position - (mlTransf.forward * MaxRadius);
		
		MainLight.color = crtTDPreset.MainLightColor;
		MainLight.intensity = crtTDPreset.MainLightIntensity;
		MainLight.shadowStrength = crtTDPreset.MainLightShadow;
		MainLight.renderMode = (crtTDPreset.MainLightPerPixel ? LightRenderMode.ForcePixel : LightRenderMode.ForceVertex);
		
		// Elevations under 25 degrees are raised to 25, so a 10-degree sunset still gives
		// LimitedLightDir a 25-degree pitch.
		LimitedLightDir.localRotation = Quaternion.AngleAxis(Mathf.Max(25, crtTDPreset.MainLightElevation), Vector3.right);
		LimitedLightDir.position = mlTransf.parent.position - (LimitedLightDir.forward * MaxRadius);
		
		if (onApplyTimeOfDay) {
			LightModificationCount = 0;
			float rotInRad = crtTDPreset.DomeAndWaterRotation * Mathf.Deg2Rad;
			// Packs sine and cosine of the dome rotation plus the reflective radius; the
			// three-argument constructor leaves w at 0, and EditorModifyTimeOfDayPreset reads the
			// radius back from z.
			Vector4 reflSC = new Vector4(Mathf.Sin(rotInRad), Mathf.Cos(rotInRad), crtTDPreset.WaterReflectiveRadius);
			Texture2D domeTexL = Resources.Load<Texture2D>(SubFolderDomeTextures + crtTDPreset.DomeTexName + "L");
			WaterMaterial.SetColor("_Color", crtTDPreset.WaterHorizonColor);
			WaterMaterial.SetTexture("_ReflectiveTex", domeTex);
			WaterMaterial.SetTexture("_ReflectiveLum", domeTexL);
			WaterMaterial.SetVector("_ReflectSinCosRad", reflSC);
		}
		else {
			++LightModificationCount;
		}
		
		ShadowOnWaterMaterial.SetColor("_ShadowColor", crtTDPreset.WaterShadowColor);
		ShadowOnWaterMaterial.SetFloat("_ShadowIntens", crtTDPreset.WaterShadowIntensity);
	}
	
	/// <summary>
	/// Points the main light from the strike toward this object and forces a bright, full-shadow,
	/// per-pixel look until UpdateLightning restores the preset.
	/// </summary>
	private void SetLightParamsForLightning (Vector3 lightNormal) {
		Transform mlTransf = MainLight.transform;
		mlTransf.rotation = Quaternion.LookRotation(lightNormal);
		// The pitch is read relative to the old container rotation, before the container itself is
		// reoriented, and it also sets the 25-degree floor below.
		float angleInDegs = mlTransf.localEulerAngles.x;
		mlTransf.parent.rotation = mlTransf.rotation;
		mlTransf.localRotation = Quaternion.AngleAxis(angleInDegs, Vector3.right);
		mlTransf.position = mlTransf.parent.position - (mlTransf.forward * MaxRadius);
		
		MainLight.color = Color.white;
		MainLight.intensity = 2;
		MainLight.shadowStrength = 1;
		MainLight.renderMode = LightRenderMode.ForcePixel;
		
		LimitedLightDir.localRotation = Quaternion.AngleAxis(Mathf.Max(25, angleInDegs), Vector3.right);
		LimitedLightDir.position = mlTransf.parent.position - (LimitedLightDir.forward * MaxRadius);
		
		ShadowOnWaterMaterial.SetColor("_ShadowColor", UnityEngine.Color.black);
		ShadowOnWaterMaterial.SetFloat("_ShadowIntens", 0.8f);
		
		++LightModificationCount;
	}
	
	/// <summary>
	/// Captures the current scene state into a preset, mirroring ApplyTimeOfDayPreset field by
	/// field.
	/// </summary>
	public void EditorModifyTimeOfDayPreset (TimeOfDayPreset preset) {
		preset.DomeTexName = DomeMesh.GetComponent<Renderer>().sharedMaterial.mainTexture.name;
		preset.DomeAndWaterRotation = DomeMesh.transform.parent.eulerAngles.y;
		
		preset.FogColor = RenderSettings.fogColor;
		// After an apply these colours are already premultiplied and ambientIntensity is 1, so a
		// captured preset stores the premultiplied colours with intensity 1.
		preset.AmbientLightColor = RenderSettings.ambientSkyColor;
		preset.AmbientEquatorLightColor = RenderSettings.ambientEquatorColor;
		preset.AmbientGroundLightColor = RenderSettings.ambientGroundColor;
		preset.AmbientLightIntensity = RenderSettings.ambientIntensity;
		
		preset.LightContainerAzimuth = MainLight.transform.parent.eulerAngles.y;
		preset.MainLightElevation = MainLight.transform.localEulerAngles.x;
		preset.MainLightColor = MainLight.color;
		preset.MainLightIntensity = MainLight.intensity;
		preset.MainLightShadow = MainLight.shadowStrength;
		preset.MainLightPerPixel = (MainLight.renderMode == LightRenderMode.ForcePixel);
		
		preset.WaterHorizonColor = WaterMaterial.GetColor("_Color");
		preset.WaterReflectiveRadius = WaterMaterial.GetVector("_ReflectSinCosRad").z;
		preset.WaterShadowColor = ShadowOnWaterMaterial.GetColor("_ShadowColor");
		preset.WaterShadowIntensity = ShadowOnWaterMaterial.GetFloat("_ShadowIntens");
	}
	
	public WeatherPreset GetWeatherPreset (int uniqueId) {
		WeatherPreset preset = WeatherPresets.Find(delegate (WeatherPreset p) { return (p.UniqueId == uniqueId); });
		if (preset == null) preset = WeatherPresets[0];
		return preset;
	}
	
	/// <summary>
	/// The wind sound is touched only when isMission is true; fog, lightning and the Wind transform
	/// are updated in every case.
	/// </summary>
	public void ApplyWeatherPreset (int uniqueId, bool isMission = false) {
		WeatherPreset preset = crtWPreset = GetWeatherPreset(uniqueId);
		RenderSettings.fogDensity = preset.FogDensity;
		
		var lightning = Lightning;
		if (preset.Lightning > 0) {
			if (!lightning.gameObject.activeSelf)
				lightning.gameObject.SetActive(true);
			lightning.Play(true);
		}
		else {
			if (lightning.gameObject.activeSelf) {
				lightning.Clear(true);
				lightning.Stop(true);
				lightning.gameObject.SetActive(false);
			}
		}
		// Schedules the first strike about one second after the preset is applied, and clears any
		// pending flash countdown.
		coolOffLightningTimer = 1;
		flashLightningTimer = 0;
		
		Wind.forward = preset.WindForce;
		// Direction and magnitude are split across the Wind transform's forward axis and its X
		// scale.
		Useful.ChangeTransformLocalScale(Wind, Useful.ElemName.X, new float[] { preset.WindForce.magnitude });
		
		if (isMission) {
			LowLighting = (IsNight || IsFoggy || (PerceivedLightIntens < 0.5f));
			float windStrengthNormalized = WindStrengthNormalized;
			
			if (windStrengthNormalized > 0) {
				AudioSource windySndSrc = Useful.FindSoundSourceByClip(WindySoundClip);
				
				if (windySndSrc == null) {
					Useful.AddSoundEffect(this.gameObject, WindySoundClip, true, windStrengthNormalized * WindySoundMaxVolume, 1, false, -99, 99, 1, 500.0f).Play();
				}
				else {
					Useful.ChangeSoundSourceVolumeSelf(windySndSrc, windStrengthNormalized * WindySoundMaxVolume);
				}
			}
			else {
				// Removes the wind loop when wind strength normalizes to 0, which includes any
				// magnitude of 1 or less.
				Useful.RemoveSoundSource(null, WindySoundClip);
			}
		}
	}
	
	public void EditorModifyWeatherPreset (WeatherPreset preset) {
		preset.FogDensity = RenderSettings.fogDensity;
		// Lightning strength cannot be read back from the scene, so an active emitter is stored as
		// 0.5.
		preset.Lightning = (Lightning.gameObject.activeSelf ? 0.5f : 0);
		preset.WindForce = Wind.forward * Wind.localScale.x;
	}
	
	/// <summary>
	/// A null preset means the current one. Non-per-pixel light is night; otherwise azimuth picks
	/// the band, so 180 gives Noon and 90 with an elevation of 10 gives Sunset.
	/// </summary>
	public TimeOfDayDescr GetTimeOfDayDescription (TimeOfDayPreset preset) {
		if (preset == null) preset = crtTDPreset;
		
		if (!preset.MainLightPerPixel) return TimeOfDayDescr.Night;
		
		float azimuth = preset.LightContainerAzimuth;
		if (azimuth > 250) return TimeOfDayDescr.Sunrise;
		if (azimuth > 200) return TimeOfDayDescr.Morning; // in fact 201-250
		if (azimuth > 160) return TimeOfDayDescr.Noon;
		if (azimuth > 120) return TimeOfDayDescr.Day;
		
		// Only azimuths of 120 or less reach here; elevations above 16 count as evening.
		return (preset.MainLightElevation > 16 ? TimeOfDayDescr.Evening : TimeOfDayDescr.Sunset);
	}
	
	public TimeOfDayDescr GetTimeOfDayDescription (int uniqueId) {
		return GetTimeOfDayDescription(GetTimeOfDayPreset(uniqueId));
	}
	
	/// <summary>
	/// Density 0.0002 gives Moderate, 0.0004 gives Limited and 0.003 or more gives Low; a null
	/// preset means the current one.
	/// </summary>
	public VisibilityDescr GetVisibilityDescription (WeatherPreset preset) {
		if (preset == null) preset = crtWPreset;
		
		float fogD = preset.FogDensity;
		if (fogD < 0.0001f) return VisibilityDescr.Optimal;
		if (fogD < 0.0004f) return VisibilityDescr.Moderate;
		if (fogD < 0.003f) return VisibilityDescr.Limited;
		return VisibilityDescr.Low;
	}
	
	public VisibilityDescr GetVisibilityDescription (int uniqueId) {
		return GetVisibilityDescription(GetWeatherPreset(uniqueId));
	}
	
	public WeatherDescr GetWeatherDescription (WeatherPreset preset) {
		return WeatherDescr.Clear;
	}
	
	public WeatherDescr GetWeatherDescription (int uniqueId) {
		return GetWeatherDescription(GetWeatherPreset(uniqueId));
	}
	
	public Color GetAmbientLightColorScaled (float factor = 1) {
		return Useful.MultiplyColorRGB(crtTDPreset.AmbientLightColor, factor); ;
	}
	
	
	// CONTENT RELATED TO MOVING OBJECTS IN THE MAIN LOOP (START) ====================================================================================================
	private void Update () {
		float dt = Time.deltaTime;
		
		UpdateWaterWaves();
		
		UpdateLightning(dt);
	}
	
	/// <summary>
	/// Reads wave speed and scale from the material and writes back a wrapped offset and a
	/// four-component scale for the shader.
	/// </summary>
	private void UpdateWaterWaves () {
		Vector4 _waveSpeed = WaterMaterial.GetVector("WaveSpeed");
		float _waveScale = WaterMaterial.GetFloat("_WaveScale");
		
		Vector4 _waveScale4 = new Vector4(_waveScale, _waveScale, _waveScale * 0.4f, _waveScale * 0.45f);
		
		// Base uv translation
		double t = Time.timeSinceLevelLoad / 20.0;
		// Time runs at one twentieth of real seconds, and IEEERemainder by 1 keeps each offset
		// within -0.5 to 0.5 as time grows; speed 2 at scale 0.1 after 100 s gives 2 * 0.1 * 5 =
		// 1.0, which wraps to 0.
		Vector4 _waveOffset = new Vector4(
			(float)System.Math.IEEERemainder(_waveSpeed.x * _waveScale4.x * t, 1.0), 
			(float)System.Math.IEEERemainder(_waveSpeed.y * _waveScale4.y * t, 1.0), 
			(float)System.Math.IEEERemainder(_waveSpeed.z * _waveScale4.z * t, 1.0), 
			(float)System.Math.IEEERemainder(_waveSpeed.w * _waveScale4.w * t, 1.0)
		);
		
		WaterMaterial.SetVector("_WaveOffset", _waveOffset);
		WaterMaterial.SetVector("_WaveScale4", _waveScale4);
	}
	
	private void UpdateLightning (float dt) {
		// Both timers freeze while the current weather has no lightning.
		if (crtWPreset.Lightning <= 0) return;
		
		if (flashLightningTimer > 0) {
			// The flash counts down on Useful.RealDT, unlike the strike cooldown, which uses the
			// frame delta.
			flashLightningTimer -= Useful.RealDT;
			if (flashLightningTimer <= 0) {
				SetLightParamsFromPreset(false);
			}
			else {
				MainLight.intensity = UnityEngine.Random.Range(1.2f, 2f);
			}
		}
		
		// Picks a random distance, angle from the camera's planar forward, size and lifetime for
		// the next strike.
		if (coolOffLightningTimer <= 0) {
			// distance from center - x
			float distFromCenter = UnityEngine.Random.Range(LgtnMinRange, LgtnMaxRange);
			
			// direction from center - y
			float angInRangeFromDir = UnityEngine.Random.Range(-angHalfRangeLightning, angHalfRangeLightning);
			
			// size - z
			float size = UnityEngine.Random.Range(LgtnPartSizeMin, LgtnPartSizeMax);
			
			// lifetime
			float lifetime = UnityEngine.Random.Range(LgtnPartLifetimeMin, LgtnPartLifetimeMax);
			
			// emit it
			Transform camTransf = Camera.main.transform;
			Vector3 camDir = Useful.GetPlanarVector(camTransf.forward, true);
			Vector3 posLightning = camTransf.position + (Useful.RotateVectorInPlane(camDir, angInRangeFromDir) * distFromCenter);
			posLightning.y = Useful.UseWorldContainer.OriginY + (size * 0.45f);
			// The particle is raised from the world origin height by 45% of its size; the light is
			// then re-aimed from the strike point toward this object.
			Lightning.Emit(posLightning, Vector3.zero, size, lifetime, Lightning.startColor);
			
			// change sunlight direction
			SetLightParamsForLightning((transform.position - posLightning).normalized);
			
			// Under 5000 gives 0, under 10000 gives 1, otherwise 2; 7000 gives 1.
			int distCoef = (distFromCenter < 5000 ? 0 : (distFromCenter < 10000 ? 1 : 2));
			
			// play thunder
			int dirThunder = (angInRangeFromDir < -45 ? -1 : (angInRangeFromDir > 45 ? 1 : 0));
			// Angles beyond 45 degrees on either side set the thunder side; -60 gives -1.
			int minNumPlays = Int32.MaxValue;
			ThunderSound snd = null;
			// The first sound is always taken; later ones replace it when their DistFactor does
			// not exceed distCoef and their play count is no higher, so ties go to the later sound
			// and an empty array plays nothing.
			foreach (ThunderSound snd_ in ThunderSounds) {
				if ((snd != null) && (distCoef < snd_.DistFactor))
					continue;
				if (minNumPlays < snd_.NumPlays)
					continue;
				snd = snd_;
				minNumPlays = snd_.NumPlays;
			}
			if (snd != null) {
				++snd.NumPlays;
				GameObject go = Instantiate(ThunderPrefab);
				go.GetComponent<Thunder>().InitThunder(snd, distCoef, dirThunder, distFromCenter);
			}
			
			// adjust rotation interval
			if (Mathf.Abs(angInRangeFromDir) > 45) {
				// Side strikes shrink the angle range from 160 to 100 to 40, and at 40 every angle
				// is within 45 degrees, so at most two side strikes come in a row before the range
				// resets.
				angHalfRangeLightning -= 60;
			}
			else {
				angHalfRangeLightning = 160;
			}
			
			// The flash outlasts the particle by 0.05 s before the preset light returns.
			flashLightningTimer = lifetime + 0.05F;
			
			// Strength blends from the longest to the shortest interval: 0.5 gives 5.5 s, then
			// plus or minus 0.9, so 4.6 to 6.4 s.
			float desperation = Mathf.Lerp(LgtnMaxTimespan, LgtnMinTimespan, crtWPreset.Lightning);
			coolOffLightningTimer = desperation + UnityEngine.Random.Range(-LgtnVarTimespan, LgtnVarTimespan);
		}
		else {
			coolOffLightningTimer -= dt;
		}
	}
	// CONTENT RELATED TO MOVING OBJECTS IN THE MAIN LOOP (END) ======================================================================================================
	
	
	private void OnWorldRepositioned (Vector3 deltaVector) {
		// Passes the world container's current origin to the water shader after the world is
		// shifted.
		WaterMaterial.SetVector("_ReposOffset", Useful.UseWorldContainer.Origin4);
	}
	
	/// <summary>
	/// Keeps this object under the camera horizontally at its own height, and shows the underwater
	/// volume once the camera is within 5 units above the water.
	/// </summary>
	public void OnMainCameraMoved (Camera camera) {
		Vector3 camPos = camera.transform.position;
		Vector3 twmPos = transform.position;
		Vector3 newPos = new Vector3(camPos.x, twmPos.y, camPos.z);
		transform.position = newPos;
		float waterY = Useful.UseWorldContainer.GetWaterY(camPos);
		float dY = camPos.y - waterY;
		
		if (dY > 5) {
			Underwater.gameObject.SetActive(false);
		}
		else {
			Underwater.gameObject.SetActive(true);
			// More than 50 below the water, the volume follows the camera at 50 units above it:
			// water at 0 and camera at -80 put it at -30.
			if (dY < -50) {
				waterY += dY + UnderwaterDepthMove;
			}
			Useful.ChangeTransformPos(Underwater, Useful.ElemName.Y, new float[] { waterY });
		}
	}
	
	/// <summary>
	/// Scales the dome so its MaxRadius fits the given far clip distance, 14000 giving 0.5; zero or
	/// negative restores scale 1.
	/// </summary>
	public void InstantDomeModification (float distFarClipPlane = 0) {
		if (distFarClipPlane > 0f)
			DomeMesh.transform.localScale = (Vector3.one * (distFarClipPlane / MaxRadius));
		else
			DomeMesh.transform.localScale = Vector3.one;
	}
	
	/// <summary>
	/// Builds a dome and a water disc of 73 vertices each: vertex 0 is the apex or centre, 1 to 36
	/// form the inner ring and 37 to 72 the outer ring.
	/// </summary>
	private void ConstructMeshes () {
		// INITIALIZATION
		float radius = MaxRadius;
		
		int countVertDome = 73;
		Vector3[] domeVertices = new Vector3[countVertDome];
		Vector2[] domeUVs = new Vector2[countVertDome];
		// Each of the 36 segments adds one fan triangle and two ring triangles, 9 indices, so 324
		// in total.
		int[] domeIndices = new int[324];
		
		domeVertices[0] = Vector3.up * radius;
		domeUVs[0] = new Vector2(0.5f, 0.5f);

		int countVertWater = 73;
		Vector3[] waterVertices = new Vector3[countVertWater];
		Vector3[] waterNormals = new Vector3[countVertWater];
		Vector4[] waterTangents = new Vector4[countVertWater];
		int[] waterIndices = new int[324];
		
		waterVertices[0] = Vector3.zero;
		waterNormals[0] = Vector3.up;
		waterTangents[0] = TangentWater;
		
		// VERTICES
		Vector3 vertRad = dir45H;
		Vector3 vertUp = dir45Up;
		// Both start vectors are rotated by rotDivision once per segment to walk around the
		// circle.
		for (int i = 0; i < NumDivisions; ++i) {
			int j = i + 1; // sky
			domeVertices[j] = vertUp * radius;
			domeUVs[j] = new Vector2(0.5f + vertRad.x * DirUVLengthHalf, 0.5f - vertRad.z * DirUVLengthHalf);
			
			waterVertices[j] = vertRad * WaterMinRadius;
			waterNormals[j] = Vector3.up;
			waterTangents[j] = TangentWater;
			
			j += NumDivisions; // horizon
			// The dome's outer ring sits DownOffset below the horizon; its UVs span 0.495 from the
			// texture centre against 0.2475 for the upper ring, with Z flipped into V.
			domeVertices[j] = (vertRad * radius) + (Vector3.down * DownOffset);
			domeUVs[j] = new Vector2(0.5f + vertRad.x * DirUVLengthFull, 0.5f - vertRad.z * DirUVLengthFull);
			
			waterVertices[j] = vertRad * radius;
			waterNormals[j] = Vector3.up;
			waterTangents[j] = TangentWater;
			
			vertRad = (rotDivision * vertRad);
			vertUp = (rotDivision * vertUp);
		}
		
		// dome mesh
		int ii = 0;
		int jj = 0;
		int k = 1;
		// Covers segments 1 to 35; the last segment wraps from vertex 36 back to 1 and from 72
		// back to 37 after the loop.
		while (k < NumDivisions) {
			// Dome triangles use the opposite winding from the water triangles, so the two meshes
			// face opposite ways.
			domeIndices[ii    ] = 0;
			domeIndices[ii + 1] = k + 1;
			domeIndices[ii + 2] = k;
			domeIndices[ii + 3] = k;
			domeIndices[ii + 4] = k + 1;
			domeIndices[ii + 5] = k + NumDivisions;
			domeIndices[ii + 6] = k + 1;
			domeIndices[ii + 7] = k + 1 + NumDivisions;
			domeIndices[ii + 8] = k + NumDivisions;
			
			waterIndices[jj    ] = 0;
			waterIndices[jj + 1] = k;
			waterIndices[jj + 2] = k + 1;
			waterIndices[jj + 3] = k;
			waterIndices[jj + 4] = k + NumDivisions;
			waterIndices[jj + 5] = k + 1;
			waterIndices[jj + 6] = k + 1;
			waterIndices[jj + 7] = k + NumDivisions;
			waterIndices[jj + 8] = k + 1 + NumDivisions;
			
			++k;
			ii += 9;
			jj += 9;
		}
		
		domeIndices[ii    ] = 0;
		domeIndices[ii + 1] = 1;
		domeIndices[ii + 2] = NumDivisions;
		domeIndices[ii + 3] = 72;
		domeIndices[ii + 4] = NumDivisions;
		domeIndices[ii + 5] = 1;
		domeIndices[ii + 6] = 1;
		domeIndices[ii + 7] = NumDivisions + 1;
		domeIndices[ii + 8] = 72;
		
		waterIndices[jj    ] = 0;
		waterIndices[jj + 1] = NumDivisions;
		waterIndices[jj + 2] = 1;
		waterIndices[jj + 3] = 72;
		waterIndices[jj + 4] = 1;
		waterIndices[jj + 5] = NumDivisions;
		waterIndices[jj + 6] = 1;
		waterIndices[jj + 7] = 72;
		waterIndices[jj + 8] = NumDivisions + 1;
		
		// OUTPUT
		Mesh meshDome = DomeMesh.sharedMesh;
		// Cleared first so the new vertex arrays are not checked against the previous triangle
		// list.
		meshDome.Clear();
		
		meshDome.vertices = domeVertices;
		meshDome.uv = domeUVs;
		meshDome.triangles = domeIndices;
		
		Mesh meshWater = WaterMesh.sharedMesh;
		meshWater.Clear();
		
		meshWater.vertices = waterVertices;
		
		meshWater.normals = waterNormals;
		meshWater.tangents = waterTangents;
		
		meshWater.triangles = waterIndices;
	}
	
	private const float WaterMinRadius = 2000f; // 2km
	private static readonly Vector4 TangentWater = new Vector4(1, 0, 0, 1);
	
	private const float DownOffset = 100f; // horizon lower vertices (a little) below level zero
	
	/// <summary>
	/// The dome radius, the distance at which the lights are placed, and the reference for dome
	/// scaling against the far clip plane.
	/// </summary>
	private static float MaxRadius = 28000f;
	private const int NumDivisions = 36;
	private const int AngDivision = 10;
	private const float DirUVLengthFull = 0.495f;
	private const float DirUVLengthHalf = 0.2475f;
	private static readonly string SubFolderDomeTextures = "DomeTextures/";
	
	private const float UnderwaterDepthMove = 50f;
	
	public const float MaxWindStrength = 9;
	
	// lightning
	public float LgtnMinRange = 2000;
	public float LgtnMaxRange = 20000;
	public float LgtnMinTimespan = 1;
	public float LgtnMaxTimespan = 10;
	public float LgtnVarTimespan = 0.9f;
	public float LgtnPartLifetimeMin = 0.2f;
	public float LgtnPartLifetimeMax = 0.4f;
	public float LgtnPartSizeMin = 4000;
	public float LgtnPartSizeMax = 6000;
	
	/// <summary>
	/// Seconds until the next strike and seconds left in the current flash; both are reset by
	/// ApplyWeatherPreset.
	/// </summary>
	private float coolOffLightningTimer = 0;
	private float flashLightningTimer = 0;
	/// <summary>
	/// Half-width in degrees of the strike angle range, narrowed after side strikes in
	/// UpdateLightning.
	/// </summary>
	private float angHalfRangeLightning = 160;
	
	/// <summary>
	/// Serializable time-of-day settings; ApplyTimeOfDayPreset writes them into the scene and
	/// EditorModifyTimeOfDayPreset reads them back.
	/// </summary>
	[Serializable] public sealed class TimeOfDayPreset {
		public string Description;
		public int UniqueId;
		public string DomeTexName;
		public float DomeAndWaterRotation; // 0-360 degs
		public Color FogColor;
		public Color AmbientLightColor;
		public Color AmbientEquatorLightColor;
		public Color AmbientGroundLightColor;
		public float AmbientLightIntensity; // 0-1
		public float LightContainerAzimuth; // 0-360 degs
		public float MainLightElevation; // 0-90 degs
		public Color MainLightColor;
		public float MainLightIntensity; // 0-1
		public float MainLightShadow; // 0-1
		public bool MainLightPerPixel;
		public Color WaterHorizonColor;
		public float WaterReflectiveRadius; // 0-1
		public Color WaterShadowColor;
		public float WaterShadowIntensity; // 0-1
		
		public TimeOfDayPreset () { }
		public TimeOfDayPreset (int uniqueId, string description) {
			UniqueId = uniqueId;
			Description = description;
		}
	}
	
	/// <summary>
	/// Serializable weather settings; WindForce carries both direction and magnitude, and Lightning
	/// sets how often strikes come.
	/// </summary>
	[Serializable] public sealed class WeatherPreset {
		public string Description;
		public int UniqueId;
		public float FogDensity;
		public float Rain;
		public float Snow;
		public float Lightning; // both for particles and light
		public Vector3 WindForce; // with magnitude
		
		public float GetWindHeading () { return Useful.GetVectorHeading(WindForce); }
		/// <summary>
		/// Matches the manager's WindStrengthNormalized, since the Wind transform's X scale is set
		/// to this magnitude.
		/// </summary>
		public float GetWindStrengthNormalized () { return Mathf.InverseLerp(0, MaxWindStrength, WindForce.magnitude - 1); }
		
		public WeatherPreset () { }
		public WeatherPreset (int uniqueId, string description) {
			UniqueId = uniqueId;
			Description = description;
		}
	}
	
	/// <summary>
	/// A thunder clip chosen by UpdateLightning from strike distance and play count.
	/// </summary>
	[Serializable] public class ThunderSound {
		public AudioClip Clip;
		[Range(0, 1)] public float Volume;
		[Range(0, 2)] public float BuildupTime;
		[Range(-1, 1)] public int SideFactor;
		[Range(0, 2)] public int DistFactor;
		/// <summary>
		/// Raised each time the sound is picked, so the least-played eligible sound is preferred.
		/// </summary>
		[HideInInspector] public int NumPlays;
	}
}
