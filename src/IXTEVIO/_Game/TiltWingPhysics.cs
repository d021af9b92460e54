#region Using Statements
using UnityEngine;
#endregion

// ========================================================////

public sealed class TiltWingPhysics : VTOLPhysics {
	[Space(5)]
	public Transform[] WingAxles;
	public Transform[] BladesPositiveExt;
	public Transform[] BladesNegativeExt;

	[Space(15)]
	public float MaxThrustAccFull		= 11.2f;							// m / s^2

	public float WingsTiltedDragFactor	= 120f;

	[Space(5)]
	public float BladesMaxExtension		= 1.68f;							// Used when thrust angle is UP
	public float BladesMaxExtTiltForward= 1f;								// How much the blades extend to FORWARD when the (nacelle down) speed is between the two speed values below
	public float BladesExtSpeed			= 0.9f;								// m / s
	public float BladesMaxExtFromTiltAng= -30f;								// Past this tilt angle of the engines (any further tilt from this angle also will have full lift because of higher electrical thrust), the length of the blades will increase from FORWARD length to UP length
	public float BladesMaxExtUntilSpeed	= 400f;								// km / h; Until (or when tilt angle is past the limit at which they start extending to up)
	public float BladesFullyRetractAtSpeed= 580f;							// km / h; When the blades are considered FULLY RETRACTED

	[Space(5)]
	public float BladesAngleAtMaxExt	= 80f;
	public float RPMCoefAtMaxBladesExt	= 0.61f;							// Smaller number is cheaper, and results in even smoother transition between hover and fwd mode (only if also setting YES for FormulaSmoothThrustPowerCoefs)

	private float ratioThrustAcc;
	private float ratioFwdToMaxExt;

	private float crtBladesExt			= 0f;								// The actual length of the blades, from RotorsLeft / RotorsRight
	private float targetBladesExt		= 0f;								// The length the blades should be, used to lerp

	public float NormalizedCrtBladesExt { get; private set; }
	
	private float bladesMaxExtInv;

	private float wingsActualAoA		= 0f;

	// ------

	#region Unity Lifecycle
	// ---

	public override void ExplicitInit() {
		if (initialized) {
			return;
		}

		base.ExplicitInit();

		BladesMaxExtUntilSpeed			*= 0.2777778f;
		BladesFullyRetractAtSpeed		*= 0.2777778f;

		ratioThrustAcc					= MaxThrustAccFull / MaxThrustAcc;
		ratioFwdToMaxExt				= BladesMaxExtTiltForward / BladesMaxExtension;

		bladesMaxExtInv					= BladesMaxExtension > 0 ? 1f / BladesMaxExtension : 1f;
	}

	// ---

	public override void SetInitialVTOLElements(float normalizedState) {
		base.SetInitialVTOLElements(normalizedState);
		axisWings						= axisThrust;

		float tAngle					= NormalizedCrtThrustAng * ThrustHoverItemsAngle;
		for (int i = WingAxles.Length - 1; i >= 0; i--) {
			WingAxles[i].localEulerAngles = new Vector3(tAngle, 0f, 0f);
		}
	}
	#endregion

	protected override void CalculateGeneralValues(float dt) {
		base.CalculateGeneralValues(dt);
		CalculateBladesExt(dt);
	}

	protected override bool ChangeThrustAngle(float dt) {
		bool waitSendMess				= base.ChangeThrustAngle(dt);
		axisWings						= axisThrust;

		if (!waitSendMess) {
			float tAngle				= NormalizedCrtThrustAng * ThrustHoverItemsAngle;
			for (int i = WingAxles.Length - 1; i >= 0; i--) {
				WingAxles[i].localEulerAngles = new Vector3(tAngle, 0f, 0f);
			}
			base.SendMessage("OnWingsPositionChanged", SendMessageOptions.DontRequireReceiver);

			// Won't let you use reversers if the nacelles aren't pointing backwards enough
			if (reverserState == 1 && crtThrustAngle < -45f) {
				reverserState			= 0;
			}
		}

		return waitSendMess;
	}

	protected override void ComputeThrustLerpFactors() {
		lerpThrustDir				= Mathf.InverseLerp(0f, BladesMaxExtFromTiltAng, crtThrustAngle);

		if (IsGrounded || ShowcasedInViewer) {
			if (ForwardSpeed < 2f && NormalizedCrtThrustAng < 0.01f) {
				lerpThrustFull		= 0f;
				return;
			}
		}

		float normalizedFwdDir		= Mathf.InverseLerp(BladesFullyRetractAtSpeed, BladesMaxExtUntilSpeed, Velo);									// This one represents the percentage of how much the blades are fully retracted (wrt PCH speed)

		lerpThrustFull				= normalizedFwdDir * Mathf.Lerp(ratioFwdToMaxExt, 1f, Mathf.Max(lerpThrustDir, Mathf.InverseLerp(0.65f, 0.8f, axisWings.y)));	// This one is a mix between UP and FORWARD, per percentage of nacelle tilt, but also per speed, so depends on how fast you go vertically
	}

	private void CalculateBladesExt(float dt) {
		targetBladesExt				= lerpThrustFull * BladesMaxExtension;

		if (crtBladesExt != targetBladesExt) {
			if (Mathf.Abs(crtBladesExt - targetBladesExt) > BladesExtSpeed * dt) {
				crtBladesExt		= Mathf.MoveTowards(crtBladesExt, targetBladesExt, BladesExtSpeed * dt);
			} else {
				crtBladesExt		= targetBladesExt;
			}

			NormalizedCrtBladesExt	= crtBladesExt * bladesMaxExtInv;
			base.SendMessage("OnBladesLengthChanged", NormalizedCrtBladesExt, SendMessageOptions.DontRequireReceiver);

			for (int i = BladesPositiveExt.Length - 1; i >= 0; i--) {
				Useful.ChangeTransformLocalPos(BladesPositiveExt[i], Useful.ElemName.X, crtBladesExt);
				Useful.ChangeTransformLocalPos(BladesNegativeExt[i], Useful.ElemName.X, -crtBladesExt);
			}
		}
	}

	protected override void CalculateAngleOfAttackAndDeflection() {
		base.CalculateAngleOfAttackAndDeflection();

		if (ForwardSpeed > 0.1f) {
			wingsActualAoA			= AngleOfAttack - crtThrustAngle;

		} else {
			wingsActualAoA			= 180f;
		}
	}

	protected override void CalculateDrag(float suplimentaryDragFactor = 0) {
		suplimentaryDragFactor		= WingsTiltedDragFactor * (wingsActualAoA >= 0f ? 
									  Mathf.InverseLerp(AngleOfAttackOptimal, 90f, wingsActualAoA) :
									  Mathf.InverseLerp(-AngleOfAttackTakeOff, -60f, wingsActualAoA));
		base.CalculateDrag(suplimentaryDragFactor);
	}

	protected override float CalculateLiftFactor() {
		// I had to decouple the AoA relative to the CoP from the wings position in order to make the wings flaps control fit subjectively better
		float maxThrustLerp			= Mathf.InverseLerp(ResponsiveAboveThrustAcc, MaxThrustAccFull, GetAdjustedThrustAcc());
		float simulatedSpeed		= ForwardSpeed * (1f + maxThrustLerp);
		FlapsIndex					= ComputeOptimalFlaps(simulatedSpeed);

		if (wingsHealth == 0) {
			return 0f;
		}

		float wingsActualAoA1		= (wingsActualAoA + 1.5f * maxThrustLerp * AngleOfAttackOptimal) / (1 + 1.5f * maxThrustLerp);
		float noLiftFact;			// Wings are stalling
		if (wingsActualAoA1 > AngleOfAttackMax) {
			noLiftFact				= Mathf.Clamp01(1f - 0.2f * (wingsActualAoA1 - AngleOfAttackMax));
			wingsActualAoA1			= AngleOfAttackMax;
		} else {
			noLiftFact				= 1f;
		}

		return ComputeLiftFactorTotal(1f, wingsActualAoA1, simulatedSpeed) * noLiftFact * wingsHealth;
	}

	protected override float GetAdjustedThrustAcc() {
		float finalAlt;

		if (lerpThrustFull > 0.01f) {		// If we are going up (equiv in ForwardMode), it wouldn't make sense to simulate altitude, for we desire to go up
			// Emulate higher thrust by decreasing the current altitude (= increasing air density), because tilting caused a high pressure zone beneath the aircraft, making it fly up
			finalAlt				= Mathf.InverseLerp(MaxAltitude + 1000f, MaxAltitude - 1000f, Altitude);	// How much percentage from the normal air density should we simulate (for "MaxAltitude" we simulate 0%, which means normal, 1 => 100%, which means ground level density)
			finalAlt				= 1 + lerpThrustFull * (finalAlt - 1);
		} else {
			finalAlt				= 1f;
		}

		return ThrustAcc * Mathf.Lerp(1f, ratioThrustAcc, lerpThrustFull) * finalAlt;
	}

	protected override void UpdateControlSurfaces(float dt) {
		float nacelleAngPct			= NormalizedCrtThrustAng;

		if (nacelleAngPct < 0.1f) {
			base.UpdateControlSurfaces(dt);

		} else {
			// Spoiler factor is relative to the mix of speed brakes (given by the player through BrakeInput) and spoilers available for the plane
			float crtSpoilerFactor	= BrakeIntensity * SpoilerFactor;
			// YawInput factor is relative to the max speed from the pitch up domain and the take off speed, less responsive as we increase
			float yawFactor			= YawInput * 0.5f * (1f + Mathf.InverseLerp(MaxSpeed, TakeOffSpeed, ForwardSpeed));
			float nacelleBladesDir	= NormalizedThrustDeflAng;

			foreach (ControlSurface c in ControlSurfaces) {
				switch (c.Surface) {
					case ControlSurface.TypeSurf.Aileron:
						c.Rotate(dt, Mathf.Lerp(RollInput, -yawFactor, nacelleAngPct));
						break;
					case ControlSurface.TypeSurf.Flaps:
						if (nacelleAngPct < 0.25f) {
							c.Rotate(dt, FlapsPosition * Mathf.InverseLerp(0.25f, 0.1f, nacelleAngPct));
						} else if (nacelleAngPct < VTOLModeNormalizedThrustAng) {
							c.Rotate(dt, 0f);
						} else {
							c.Rotate(dt, Mathf.Clamp01(-nacelleBladesDir) * 0.9f);
						}
						break;
					case ControlSurface.TypeSurf.Rudder:
						c.Rotate(dt, yawFactor);
						break;
					case ControlSurface.TypeSurf.Elevator:
						c.Rotate(dt, PitchInput);
						break;
					case ControlSurface.TypeSurf.Spoiler:
						if (nacelleAngPct < VTOLModeNormalizedThrustAng) {
							if (FwdAndBackSpeed > -0.1f) {
								c.Rotate(dt, crtSpoilerFactor * Mathf.InverseLerp(VTOLModeNormalizedThrustAng, 0.25f, nacelleAngPct));
							} else {
								c.Rotate(dt, 0f);
							}
						} else {
							c.Rotate(dt, Mathf.Clamp01(nacelleBladesDir) * 0.9f);
						}
						break;
					case ControlSurface.TypeSurf.Reverser:
						c.Rotate(dt * 0.5f, reverserState);
						break;
					case ControlSurface.TypeSurf.Ruddervator:
						c.Rotate(dt, Mathf.Clamp(PitchInput + yawFactor * Mathf.Sin(c.Angle), -1f, 1f));
						break;
				}
			}
		}
	}

	protected override float GetBladeAngle() {
		return Mathf.Lerp(BladeAngleForward, BladesAngleAtMaxExt, lerpThrustFull);
	}

	protected override float GetInterlinkedRPMCoef() {
		return Mathf.Lerp(1f, RPMCoefAtMaxBladesExt, NormalizedCrtBladesExt);
	}

	// Overridden in order to send a warning if wings are set to FORWARD
	public override bool ToggleReverserState(bool canIssueWarning) {
		bool ableToToggle				= base.ToggleReverserState(canIssueWarning);

		if (!ableToToggle) {
			return false;
		}

		// Won't let you use reversers if the nacelles aren't pointing backwards enough
		if (reverserState == 1 && crtThrustAngle < -45f) {
			reverserState				= 0;
			
			if (canIssueWarning) {
				SendWarningEventMessage(WarningsDisplay.WarnType.TiltEnginesNoReversers);
			}

			return false;
		}

		return true;
	}
}
