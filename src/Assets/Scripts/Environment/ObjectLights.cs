using UnityEngine;

// General script for objects having multiple lights in one:
// - Main light (spotlight), with intensity and alpha adapted to the distance of the lit surface.
// - Set of bulbs (minimum 1), rendered as particles, each optionally following a flash sequence (for example steady on, blinking double flash and off).
// Bulbs can be broken by damage, components initial states are done at runtime.
// Manages as well attached buttons toggling the main light and the signal lights.
public class ObjectLights : ExplicitInitBehaviour, IDamageReceiver
{
	#region CONSTANTS

	// Always same size for particle backgrounds
	private const float SizeParticlesBack = 1000f;

	[Range(0f, 1f)] public float LightMinAlpha = 0.07058824f;			// Default 18
	[Range(0f, 1f)] public float LightMaxAlpha = 0.3137255f;			// Default 80
	[Space(5)]public Light LightSource;
	public LayerMask CheckDistanceMask;
	public float UpdateIntensityTime = 0.4f; 							// In seconds, 0 if updates OFF
	public Vector2[] DistToIntensity; 								// X-Y graph for dist->intensity, useful for ground/building lights
	public bool StartEnabledAtNight; 								// Used sometimes for starting on at night

	public int NumBulbsLightSource = 1;								// May be less than bulbs length
	[Space(5)]public ParticleSystem BulbsParticles;							// Particles for the bulbs
	public ParticleSystem BulbsParticlesBack; 						// Optional, will stay always at max size
	public float BulbsDefaultSize = 1f; 								// The default
	public BulbLight[] Bulbs; 										// Usually one bulb light at least

	public FlashSequence[] FlashSequences;
	[Space(5)]public Transform[] WingParents; 								// Optional

	#endregion
	#region PRIVATE MEMBERS

	private float minIntens, maxDist, maxIntens; // From graph values
	private float timerUpdate; // Not extremely accurate, but fine
	private float desiredIntens;

	private bool bulbsOn; // Affects NormalBeam and BlinkingBulbs
	private bool bulbsRefreshCol;
	private bool bulbsRefreshPos;

	private ButtonGeneric bttnLightAttached; // Only recorded for setting sprites from refresh/damage
	private ButtonGeneric bttnBulbsAttached; // If no signal lights, it's never used (may not be attached)

	// Buffered particles object for calculations
	private static ParticleSystem.Particle[] bufferParticles;

	#endregion
	#region PROPERTIES

	public bool AreBulbsOn { get { return bulbsOn; } }

	public bool HasSignalLights { get { return Bulbs.Length > NumBulbsLightSource; } }

	#endregion
	#region FUNCTIONS

	// Bounds and reset after loading
	public override void ExplicitInit()
	{
		// Small overhead
		if (bufferParticles == null || bufferParticles.Length < Bulbs.Length)
			bufferParticles = new ParticleSystem.Particle[Bulbs.Length];

		// Adapt the light to the new graph
		minIntens = DistToIntensity[0].y;
		maxDist = DistToIntensity[DistToIntensity.Length - 1].x;
		maxIntens = DistToIntensity[DistToIntensity.Length - 1].y;

		LightSource.range = maxDist;
		if (UpdateIntensityTime > 0f)
			desiredIntens = LightSource.intensity;
		else {
			LightSource.intensity = maxIntens;
			LightSource.color = Useful.ChangeColorElements(LightSource.color, Useful.ColorElemName.A, LightMaxAlpha);
		}

		LightSource.enabled = StartEnabledAtNight && Useful.UseTimeWeatherMng.IsNight;
		bulbsOn = true;
	}

	// Optionally assign the first two buttons
	public void AssignButtons(ButtonGeneric[] buttons, ref int idxStart, ref float x, float y, float xDist)
	{
		AssignButton(buttons[idxStart], true, "MAIN\nLIGHT");
		bttnLightAttached.SetNewPosAndHeight(x, y, -1f);
		idxStart++;
		x += xDist;

		if (HasSignalLights && idxStart < buttons.Length) {
			AssignButton(buttons[idxStart], false, "SIGNAL\nLIGHTS");
			bttnBulbsAttached.SetNewPosAndHeight(x, y, -1f);
			idxStart++;
			x += xDist;
		}
	}

	// Assign 1 light button
	public void AssignButton(ButtonGeneric button, bool mainLight, string nameOverride = null)
	{
		button.BttnMessage.target = gameObject;
		
		if (nameOverride != null)
			button.Label.text = nameOverride;

		if (mainLight) {
			bttnLightAttached = button;
			button.BttnMessage.functionName = "OnToggleLight";
			button.EnableDisableFrontSprites(LightSource.enabled);
		} else {
			bttnBulbsAttached = button;
			button.BttnMessage.functionName = "OnToggleBulbs";
			button.EnableDisableFrontSprites(bulbsOn);
		}
	}

	// Set no bulbs on before Start
	public void SetBulbsOffBeforeStart()
	{
		bulbsOn = false;
	}

	private void Start()
	{
		for (int i = 0; i < Bulbs.Length; i++) {
			BulbLight bulb = Bulbs[i];

			// Size 0 for broken, to have the geometry but not show anything
			bool isOn;
			float size;
			if (bulb.IsBroken) {
				isOn = false;
				size = 0f;
			} else {
				isOn = (i < NumBulbsLightSource) ? LightSource.enabled : bulbsOn;
				size = (bulb.Size > 0f) ? bulb.Size : BulbsDefaultSize;
			}

			Color color = isOn ? bulb.Color : Useful.ChangeColorElements(bulb.Color, Useful.ColorElemName.A, 0f);
			Vector3 refPos = bulb.GetLocation(transform, WingParents);

			// Bulb particle and optional background particle
			BulbsParticles.Emit(refPos, Vector3.zero, size, 1000000f, color);
			if (BulbsParticlesBack != null)
				BulbsParticlesBack.Emit(refPos, Vector3.zero, SizeParticlesBack, 1000000f, color);
		}
	}

	private void Update()
	{
		UpdateLight();
		UpdateBulbs();
	}

	private void UpdateLight()
	{
		// Nothing to do if OFF or updates OFF
		if (!LightSource.enabled || UpdateIntensityTime <= 0f)
			return;

		float dt = Time.deltaTime;

		// Update adapted intensity and alpha, done regardless of the refresh
		if (Mathf.Abs(LightSource.intensity - desiredIntens) > 0.01f) {

			// Intensity lerps towards the desired one
			LightSource.intensity = Mathf.Lerp(LightSource.intensity, desiredIntens, 2f * dt);

			// Alpha follows the intensity
			Color color = LightSource.color;
			color.a = Mathf.Lerp(LightMinAlpha, LightMaxAlpha, Mathf.InverseLerp(minIntens, maxIntens, LightSource.intensity));
			LightSource.color = color;
		}

		// Nothing more else to do
		timerUpdate -= dt;
		if (timerUpdate > 0f)
			return;

		// Get a direction that is right in the middle of the light, almost down (prevent in between collisions)
		Vector3 fwd = LightSource.transform.forward;
		Vector3 down = fwd + Vector3.down;

		// Only if not pointing straight up
		if (down.sqrMagnitude > 0.001f) {
			// Common timer to all
			timerUpdate = UpdateIntensityTime;

			// Get a vector that is exactly half of the light's angle and look for collision
			down = Vector3.Cross(down.normalized, Vector3.down);
			down = Quaternion.AngleAxis(LightSource.spotAngle * 0.5f, down) * fwd;
			RaycastHit rayHit;
			if (Physics.Raycast(LightSource.transform.position, down, out rayHit, maxDist, CheckDistanceMask.value))
				desiredIntens = Useful.GetOutputFromGraph(rayHit.distance, DistToIntensity);
			else
				desiredIntens = maxIntens; // Max
		} else
			timerUpdate = UpdateIntensityTime * 0.5f; // Earlier check
	}

	private void UpdateBulbs()
	{
		float dt = Time.deltaTime;

		foreach (FlashSequence flash in FlashSequences)
			if (flash.UpdateChanged(dt))
				bulbsRefreshCol = true;

		if (!bulbsRefreshCol && !bulbsRefreshPos)
			return;

		// Only when there's need to modify the particles
		int numParticles = BulbsParticles.GetParticles(bufferParticles);
		if (bulbsRefreshCol) {
			for (int i = 0; i < numParticles; i++)
				bufferParticles[i].color = Bulbs[i].CurrentColor((i < NumBulbsLightSource) ? LightSource.enabled : bulbsOn, FlashSequences);
			bulbsRefreshCol = false;
		}

		if (bulbsRefreshPos) {
			for (int i = 0; i < numParticles; i++)
				bufferParticles[i].position = Bulbs[i].GetLocation(transform, WingParents);
			bulbsRefreshPos = false;
		}

		// Apply changes and optional background
		BulbsParticles.SetParticles(bufferParticles, numParticles);
		if (BulbsParticlesBack != null) {
			for (int i = 0; i < numParticles; i++)
				bufferParticles[i].size = SizeParticlesBack;
			BulbsParticlesBack.SetParticles(bufferParticles, numParticles);
		}
	}

	private void EnableDisableButtonSprites(int light1Bulbs2, bool enable)
	{
		ButtonGeneric bttn = (light1Bulbs2 == 1) ? bttnLightAttached : bttnBulbsAttached;
		if (bttn != null && bttn.BttnMessage.target == gameObject)
			bttn.EnableDisableFrontSprites(enable);
	}

	public void TurnLightOff()
	{
		if (LightSource.enabled) {
			LightSource.enabled = false;
			EnableDisableButtonSprites(1, false);
			bulbsRefreshCol = true;
		}
	}

	public void OnToggleLight(GameObject sender)
	{
		if (!Bulbs[0].IsBroken) {
			bool enable = !LightSource.enabled;
			LightSource.enabled = enable;
			EnableDisableButtonSprites(1, enable);
			bulbsRefreshCol = true;

			if (sender != null)
				Useful.PlayClickButtonSound();
		}
	}

	public void OnToggleBulbs(GameObject sender)
	{
		bool enable = !bulbsOn;
		bulbsOn = enable;
		EnableDisableButtonSprites(2, enable);
		bulbsRefreshCol = true;
		bulbsRefreshPos = true;

		if (sender != null)
			Useful.PlayClickButtonSound();
	}

	public void OnApplyDamageEffect(Damageable.DamageData dmgData)
	{
		// Check first if any light matches the damage
		int count = 0;
		foreach (BulbLight bulb in Bulbs) {
			if (!bulb.IsBroken && dmgData.IsAffectingOther(bulb.Placement)) {
				bulb.IsBroken = true;
				count++;
			}
		}

		if (count > 0) {
			bulbsRefreshCol = true;
			if (Bulbs[0].IsBroken && LightSource.enabled) {
				LightSource.enabled = false;
				EnableDisableButtonSprites(1, false);
			}
			if (count == Bulbs.Length && bulbsOn) {
				bulbsOn = false;
				EnableDisableButtonSprites(2, false);
			}
		}
	}

	private void OnWingsPositionChanged()
	{
		// Just check for one bulb that's on a wing
		foreach (BulbLight bulb in Bulbs)
			if (!bulb.IsBroken && bulb.IsOnWing) {
				bulbsRefreshPos = true;
				break;
			}
	}

	#endregion
	#region SERIALIZABLE FIELDS STRUCTS

	[System.Serializable]
	public sealed class BulbLight
	{
		public bool IsOnWing { get { return ((int)Placement >= 10) && ((int)Placement <= 13); } }
		public bool IsBroken { get { return Size == float.MaxValue; } set { Size = float.MaxValue; } }

		public Vector3 Location = Vector3.zero;	// If on a wing, local position in the WingParents reference (must be common for all)
		public Damageable.DamageType Placement;
		public Color Color = Color.red;
		public float Size = -1f;				// If < 0, use default
		public int IdxFlashSequence = -1;		// If >= 0, index in FlashSequences

		public Color CurrentColor(bool isOn, FlashSequence[] flashes)
		{
			if (isOn) {
				if (IsBroken)
					isOn = false;
				else if (IdxFlashSequence >= 0)
					isOn = flashes[IdxFlashSequence].IsOn;
			}
			return isOn ? Color : Useful.ChangeColorElements(Color, Useful.ColorElemName.A, 0f);
		}

		public Vector3 GetLocation(Transform compTransform, Transform[] wingParents)
		{
			if (wingParents.Length >= 2 && !IsBroken && IsOnWing) {
				int wingIdx = (Placement == Damageable.DamageType.LeftWing || Placement == Damageable.DamageType.LeftWingTip) ? 0 : 1;
				Vector3 posWorld = wingParents[wingIdx].TransformPoint(Location);
				return compTransform.InverseTransformPoint(posWorld);
			}
			return Location;
		}
	}

	[System.Serializable]
	public sealed class FlashSequence
	{
		public float[] Intervals; // In seconds

		private int crtIdx;
		private float crtTime;

		public bool IsOn { get; private set; }
	
		// Returns true if changed
		public bool UpdateChanged(float dt)
		{
			// Store state for comparing later
			bool wasOn = IsOn;

			// Add time and step through all elapsed intervals
			crtTime += dt;
			
			while (Intervals[crtIdx] < crtTime) {
				crtTime -= Intervals[crtIdx];
				crtIdx = (crtIdx + 1) % Intervals.Length;
				wasOn = !wasOn;
			}

			// Apply if changed
			if (wasOn != IsOn) {
				IsOn = wasOn;
				return true;
			}
			return false;
		}
	}

	#endregion
}
