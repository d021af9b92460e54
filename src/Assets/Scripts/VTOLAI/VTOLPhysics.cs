/*
 * Extends AircraftPhysics with a thrust direction that rotates about the right axis from 0
 * (forward) to ThrustHoverRealAngle, tracked as a normalized 0–1 current and target.
 * ReceiveThrustAngleInput sets the target. Each CalculateGeneralValues call moves the current
 * angle toward it, rotates axisThrust with any brake deflection and derives vtolFactor, which
 * blends stall, torque, velocity bending and wind toward jet-borne behaviour. Angle bands select
 * behaviour: under 0.1 the base rules, 0.1–0.4 a blend, from 0.4 VTOL mode and above 0.94 hover
 * for auto-brakes. With auto-thrust active, throttle cancels vertical speed plus
 * BiasVerticalVelocity.
 */
using UnityEngine;

public class VTOLPhysics : AircraftPhysics {

	public const float VTOLModeNormalizedThrustAng = 0.4f;
	public const float HoverModeNormalizedThrustAng = 0.94f;

	[Space(5f)]
	public AudioClip ThrustDirChangeAudioClip;

	public float ThrustDirChangeAudioVolume;
	public float ThrustDirChangeAudioPitch;


	protected float crtThrustAngle;
	protected float targetThrustAngle;
	protected float thrustHoverRealAngleInv;

	/// <summary>
	/// 0–1 weight of jet-borne behaviour: lerpThrustDir times how far thrust acceleration lies
	/// between ResponsiveAboveThrustAcc and FullyResponsiveAboveThrustAcc.
	/// </summary>
	protected float vtolFactor;
	protected float lerpThrustDir;
	protected float lerpThrustFull;

	protected bool vtolAutoThrust;
	protected float brakesThrustDeflAngInv;


	[Space(5f)]
	public float ThrustHoverRealAngle = -90f;

	public float ThrustHoverItemsAngle = -90f;
	public float ThrustDirChangeAngSpeed = 20f;

	[Space(5f)]
	public float ResponsiveAboveThrustAcc = 3f;

	public float FullyResponsiveAboveThrustAcc = 6f;

	public float PitchResponsiveness = 1.0f;
	public float RollResponsiveness = 0.45f;
	public float YawResponsiveness = 1.5f;

	[Space(5f)]
	public float BendVelocityVectorSpeed = 42f; // In km/h, converted to m/s on init

	[Space(5f)]
	public float AutoThrustLimitVerticalSpeed = 40f; // In km/h, converted to m/s on init
	public float AutoThrustMinCorrection = 0.01f;
	public float AutoThrustMaxCorrection = 1.0f;
	public float AutoThrustLowThrustBelowStall = 0.78f;
	public float AutoThrustLowThrustAboveStall = 0.4f;
	public float AutoThrustLowestThrust = 0.35f;

	[Space(5f)]
	public float BrakesThrustDeflectionAng = 15f;

	public float BrakesThrustLateralDeflAng = 6f;


	private AudioSource thrustDirChangeAudioSrc = null;


	public override float LandingSpeedRequiredNow {
		get {
			float normalizedThrustAng = NormalizedCrtThrustAng;
			// Below 0.1 the base landing speed applies, below 0.4 stall speed, and from 0.4 a
			// vertical landing needs no speed.
			if (normalizedThrustAng < 0.1f) {
				return base.LandingSpeedRequiredNow;
			} else if (normalizedThrustAng < VTOLModeNormalizedThrustAng) {
				return StallSpeed;
			} else {
				return 0f;
			}
		}
	}

	public override bool IsAirborne {
		get {
			return !IsGrounded && GroundDist > 2f;
		}
	}

	public override bool IsStalling {
		get {
			// A base stall counts only while the jets carry almost no load, with vtolFactor under
			// 0.01.
			return base.IsStalling && vtolFactor < 0.01f;
		}
	}

	public override bool IsVectorVisible {
		get {
			if (NormalizedCrtThrustAng > VTOLModeNormalizedThrustAng) {
				return false;
			} else {
				return base.IsVectorVisible;
			}
		}
	}

	public override float AutoBrakesThrottleLimit {
		get {
			return NormalizedTgtThrustAng < 0.1f ? 0.9f : 1.10f;
		}
	}

	public override AircraftPhysics.ModeAutoBrakes AutoBrakesMode {
		get {
			// Uses the target angle and needs auto-brakes on while airborne; for example, target
			// 0.7 gives VTOL and 0.95 gives HOVR.
			if (NormalizedTgtThrustAng >= VTOLModeNormalizedThrustAng && AutoBrakes && !IsGrounded) {
				return NormalizedTgtThrustAng > HoverModeNormalizedThrustAng ? ModeAutoBrakes.HOVR : ModeAutoBrakes.VTOL;
			} else {
				return base.AutoBrakesMode;
			}
		}
	}

	public int VTOLAutoThrustState {
		get {
			if (!vtolAutoThrust) {
				return 0;
			}
			// 0 means off, 1 armed but inactive (current angle below 0.4 or grounded) and 2
			// active; CalculateThrust acts only on 2.
			return NormalizedCrtThrustAng < VTOLModeNormalizedThrustAng || IsGrounded ? 1 : 2;
		}
	}

	public bool VTOLAutoThrust {
		get {
			return vtolAutoThrust;
		}
		set {
			vtolAutoThrust = value;
		}
	}

	/// <summary>
	/// Added to measured vertical speed in CalculateThrust, so a negative value makes auto-thrust
	/// climb and a positive one makes it descend.
	/// </summary>
	public float BiasVerticalVelocity {
		get;
		set;
	}

	public float NormalizedCrtThrustAng {
		get;
		private set;
	}


	public float NormalizedTgtThrustAng {
		get;
		private set;
	}

	public float NormalizedThrustDeflAng {
		get;
		private set;
	}

	public override void ExplicitInit() {
		if (initialized) {
			return;
		}

		base.ExplicitInit();

		// 1m/s = 1/0.2777778 km/h

		BendVelocityVectorSpeed *= 0.2777778f;
		AutoThrustLimitVerticalSpeed *= 0.2777778f;

		// ThrustHoverRealAngle and BrakesThrustDeflectionAng must be non-zero, since float
		// division by zero yields infinity in the normalized values.
		thrustHoverRealAngleInv = 1f / ThrustHoverRealAngle;
		brakesThrustDeflAngInv = 1f / BrakesThrustDeflectionAng;

		NormalizedCrtThrustAng = NormalizedTgtThrustAng = 0f;
	}

	protected override void OnDestroy() {
		StopThrustDirChangeAudio();
		base.OnDestroy();
	}

	public virtual void SetInitialVTOLElements(float normalizedState) {
		float state = Mathf.Clamp01(normalizedState);

		NormalizedTgtThrustAng = NormalizedCrtThrustAng = state;
		// Sets current and target together so no transition or sound runs, then rotates axisThrust
		// once to match; 0.5 with -90 gives -45°.
		crtThrustAngle = targetThrustAngle = NormalizedCrtThrustAng * ThrustHoverRealAngle;
		axisThrust = Quaternion.AngleAxis(crtThrustAngle, transform.right) * axisThrust;
	}

	protected override void CalculateTargetSpeed() {
		ModeAutoBrakes mode = AutoBrakesMode;

		if (mode == ModeAutoBrakes.HOVR) {
			TargetSpeed = 0f;
		} else if (mode == ModeAutoBrakes.VTOL) {
			// Uses the current angle: 0.94 gives 0, 0.4 gives LandingSpeed and 0.67 gives half of
			// it.
			TargetSpeed = Mathf.InverseLerp(HoverModeNormalizedThrustAng, VTOLModeNormalizedThrustAng,
						NormalizedCrtThrustAng) * LandingSpeed;
		} else {
			base.CalculateTargetSpeed();
		}
	}

	protected override void CalculateGeneralValues(float dt) {
		base.CalculateGeneralValues(dt);

		// Order matters: the angle moves first, then the lerp factors that vtolFactor reads. With
		// defaults, a thrust acceleration of 4.5 gives 0.5 × lerpThrustDir.
		ChangeThrustAngle(dt);
		ComputeThrustLerpFactors();
		vtolFactor = lerpThrustDir * Mathf.InverseLerp(ResponsiveAboveThrustAcc, FullyResponsiveAboveThrustAcc, GetAdjustedThrustAcc());
	}

	/// <summary>
	/// Returns true when the current angle already equals the target, which also stops the
	/// transition sound.
	/// </summary>
	protected virtual bool ChangeThrustAngle(float dt) {
		bool sameAngle;
		float deltaAngle = ThrustDirChangeAngSpeed * dt;

		// Moves at ThrustDirChangeAngSpeed degrees per second, so 20°/s takes 4.5 s from 0 to -90.
		if (crtThrustAngle != targetThrustAngle) {
			if (Mathf.Abs(crtThrustAngle - targetThrustAngle) > deltaAngle) {
				crtThrustAngle = Mathf.MoveTowards(crtThrustAngle, targetThrustAngle, deltaAngle);
			} else {
				crtThrustAngle = targetThrustAngle;
			}

			NormalizedCrtThrustAng = Mathf.Abs(crtThrustAngle * thrustHoverRealAngleInv);
			sameAngle = false;
		} else {
			StopThrustDirChangeAudio();
			sameAngle = true;
		}

		// Only tilted thrust is rotated, which relies on ThrustHoverRealAngle being negative.
		if (crtThrustAngle < -0.1f) {

			float brakesPitchFactor = 0f;
			float brakesRollFactor = 0f;

			if (BrakeIntensity > 0f) {
				float crtSpeed = FwdAndBackSpeed;
				float targetSpeed = BrakesInput > 0.1f ? 0f : TargetSpeed;
				float sign = Mathf.Sign(crtSpeed);

				// Braking deflects thrust against motion in proportion to speed above the target,
				// reaching full deflection at about 1.43 m/s excess. Example: 5 m/s against a
				// target of 4 gives -0.7 × 15 = -10.5°. Brake input above 0.1 makes the target
				// zero.
				brakesPitchFactor = -sign * BrakesThrustDeflectionAng * Mathf.Clamp01((sign * crtSpeed - targetSpeed) * 0.7f);

				crtSpeed = Vector3.Dot(Velocity, transform.right);
				sign = Mathf.Sign(crtSpeed);

				// Sideways deflection saturates at 1 m/s of lateral speed and fades in with the
				// thrust angle up to 0.4.
				brakesRollFactor = -sign * BrakesThrustLateralDeflAng * Mathf.Clamp01(sign * crtSpeed) * Mathf.InverseLerp(0f,
							VTOLModeNormalizedThrustAng, NormalizedCrtThrustAng);
			}

			// Share of the maximum pitch deflection, from -1 to 1.
			NormalizedThrustDeflAng = brakesPitchFactor * brakesThrustDeflAngInv;

			Quaternion pitchQ = Quaternion.AngleAxis(crtThrustAngle + brakesPitchFactor, transform.right);

			if (brakesRollFactor != 0f) {
				pitchQ = Quaternion.AngleAxis(-brakesRollFactor, transform.forward) * pitchQ;
			}

			axisThrust = pitchQ * axisThrust;
		} else {
			NormalizedThrustDeflAng = 0f;
		}

		return sameAngle;
	}


	protected virtual void ComputeThrustLerpFactors() {
		// Overridable hook; with both factors fixed at 1, vtolFactor depends on thrust
		// acceleration alone.
		lerpThrustDir = 1f;
		lerpThrustFull = 1f;
	}

	protected override void CalculateForwardSpeed() {
		float normalizedThrustAng = NormalizedCrtThrustAng;
		// Between 0.1 and 0.4 the base speed is blended with the velocity projected on the flat
		// forward axis, weighted by angle/0.4, so 0.2 gives half each. From 0.4 the projection
		// alone is used. ForwardSpeed drops negative values, while FwdAndBackSpeed keeps them.
		if (normalizedThrustAng <= 0.1f) {
			base.CalculateForwardSpeed();
		} else {
			float rawFwdVelocitySpeed = Vector3.Dot(ownRigid.velocity, FlatForward);
			if (normalizedThrustAng < VTOLModeNormalizedThrustAng) {
				base.CalculateForwardSpeed();
				float lerp = Mathf.InverseLerp(0f, VTOLModeNormalizedThrustAng, normalizedThrustAng);
				FwdAndBackSpeed = Mathf.Lerp(FwdAndBackSpeed, rawFwdVelocitySpeed, lerp);
			} else {
				FwdAndBackSpeed = rawFwdVelocitySpeed;
			}

			ForwardSpeed = Mathf.Max(0f, FwdAndBackSpeed);
		}
	}


	protected override void CalculateThrust(float dt, bool throttleAbsolute, bool throttleNewInput) {
		// Auto-thrust gives way to fresh throttle input and to reversers.
		if (VTOLAutoThrustState == 2 && !throttleNewInput && !Reversers) {
			if (dt > 0f) {
				float vertSpeed = ownRigid.velocity.y + BiasVerticalVelocity;
				float vertSpeedSign = Mathf.Sign(vertSpeed);

				// Correction grows from AutoThrustMinCorrection to AutoThrustMaxCorrection as
				// vertical speed nears AutoThrustLimitVerticalSpeed (about 11.1 m/s). Sinking at
				// 5.55 m/s gives factor 0.5 and a correction of +0.505, scaled by
				// ThrottleChangeRate per second.
				float adjustSpeedFactor = Mathf.InverseLerp(0f, AutoThrustLimitVerticalSpeed, vertSpeedSign * vertSpeed);
				float throttleCorrection = -vertSpeedSign * Mathf.Lerp(AutoThrustMinCorrection,
						AutoThrustMaxCorrection, adjustSpeedFactor);

				float aboveStallSpeedFactor = Mathf.InverseLerp(0f, StallSpeed, ForwardSpeed);
				// The throttle floor is 0.78 when stopped and 0.4 at stall speed, then moves
				// toward 0.35 as vertical speed rises in either direction.
				float lowThrust = Mathf.Lerp(AutoThrustLowThrustBelowStall, AutoThrustLowThrustAboveStall, aboveStallSpeedFactor);
				lowThrust = Mathf.Lerp(lowThrust, AutoThrustLowestThrust, adjustSpeedFactor);

				Throttle = Mathf.Clamp(Throttle + throttleCorrection * ThrottleChangeRate * dt, lowThrust, 1f);
			}

			// Thrust eases 30% of the way to its target on each call, and this still runs when dt
			// is zero.
			float targetThrust = EnginesActiveRatio * Throttle * MaxThrustAcc;
			ThrustAcc = Mathf.Lerp(ThrustAcc, targetThrust, 0.3f);
		} else {
			base.CalculateThrust(dt, throttleAbsolute, throttleNewInput);
		}
	}

	protected override float GetYawInputInAbsoluteElevationMode(float pitch, float yaw) {
		float output = base.GetYawInputInAbsoluteElevationMode(pitch, yaw);

		// Yaw blends toward raw input as thrust tilts (full at 0.4) and as speed moves from
		// LandingSpeed toward StallSpeed.
		float yawFactor = Mathf.InverseLerp(0f, VTOLModeNormalizedThrustAng, NormalizedCrtThrustAng)
			* Mathf.InverseLerp(LandingSpeed, StallSpeed, ForwardSpeed);

		return Mathf.Lerp(output, YawInputRaw, yawFactor);
	}

	protected override float GetFactorBendVelocityVector() {
		// When the jets carry the aircraft, velocity bending uses the fixed
		// BendVelocityVectorSpeed (about 11.7 m/s) instead of forward speed.
		return Mathf.Lerp(ForwardSpeed, BendVelocityVectorSpeed, vtolFactor);
	}

	protected override bool CalculateWind(float dt) {
		bool windIsPerceived = base.CalculateWind(dt);

		// diminish with lessening of airflow
		if (windIsPerceived) {
			float NormThrustAng = NormalizedCrtThrustAng;

			float lateralFactor;
			float longitudinalFactor;
			// Example at 0.67: lateral 0.75 and longitudinal 0.375; at angle 0 the longitudinal
			// wind is zero.
			if (NormThrustAng < VTOLModeNormalizedThrustAng) {
				// From maximum
				lateralFactor = 1f;
				longitudinalFactor = 0.5f * Mathf.InverseLerp(0f, VTOLModeNormalizedThrustAng, NormThrustAng);
			} else {
				// To minimum
				lateralFactor = 1f - 0.5f * Mathf.InverseLerp(VTOLModeNormalizedThrustAng, HoverModeNormalizedThrustAng, NormThrustAng);
				longitudinalFactor = 0.5f * lateralFactor;
			}

			LateralWind *= lateralFactor;
			LongitWind = longitudinalFactor * Vector3.Dot(WindForce, FlatForward);

		} else {
			LongitWind = 0f;
		}

		return windIsPerceived;
	}

	protected override float GetTorqueFactor(float aeroFactor) {
		// This floor keeps control torque available at low airspeed while the jets carry the
		// aircraft.
		return Mathf.Max(base.GetTorqueFactor(aeroFactor), 0.5f * TakeOffSpeed * vtolFactor);
	}

	protected override float GetPitchTorqueFactor(float baseTorqueFactor) {
		// Each axis multiplier moves from 1 to its Responsiveness value as vtolFactor goes from 0
		// to 1; roll at 0.5 gives 1 + 0.5 × (0.45 - 1) = 0.725.
		return base.GetPitchTorqueFactor(baseTorqueFactor) * (1f + vtolFactor * (PitchResponsiveness - 1f));
	}

	protected override float GetRollTorqueFactor(float baseTorqueFactor) {
		return base.GetRollTorqueFactor(baseTorqueFactor) * (1f + vtolFactor * (RollResponsiveness - 1f));
	}

	protected override float GetYawTorqueFactor(float baseTorqueFactor) {
		return base.GetYawTorqueFactor(baseTorqueFactor) * (1f + vtolFactor * (YawResponsiveness - 1f));
	}

	private void PlayThrustDirChangeAudio() {
		if (ThrustDirChangeAudioClip == null || thrustDirChangeAudioSrc != null) {
			return;
		}

		thrustDirChangeAudioSrc = Useful.AddSoundEffect(this.gameObject,
			ThrustDirChangeAudioClip, true, ThrustDirChangeAudioVolume, ThrustDirChangeAudioPitch, false);

		thrustDirChangeAudioSrc.Play();
	}

	private void StopThrustDirChangeAudio() {
		if (thrustDirChangeAudioSrc != null) {
			thrustDirChangeAudioSrc.Stop();
			Useful.RemoveSoundSource(thrustDirChangeAudioSrc);
			thrustDirChangeAudioSrc = null;
		}
	}

	private void ReceiveVTOLThrustInput() {
		vtolAutoThrust = !vtolAutoThrust;
		Useful.PlayClickButtonSound();
	}

	public void ReceiveThrustAngleInput(Vector2 input) {
		if (!IsMostlyDestroyed) {
			PlayThrustDirChangeAudio();

			// Mathf.Lerp clamps, so input.y from 0 to -1 maps to 0 to ThrustHoverRealAngle and
			// positive y gives 0; -0.5 gives -45°. The target changes at once, and the current
			// angle follows in ChangeThrustAngle.
			targetThrustAngle = Mathf.Lerp(0f, ThrustHoverRealAngle, -input.y);

			NormalizedTgtThrustAng = Mathf.Abs(targetThrustAngle * thrustHoverRealAngleInv);
		}
	}
}
