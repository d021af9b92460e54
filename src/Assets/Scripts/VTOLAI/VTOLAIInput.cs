/*
 * Flies a tilting-thrust aircraft on autopilot on top of AircraftAIInput. While airborne with the
 * current or target thrust angle at 0.4 or more, path requests are not applied but recorded in
 * postponedOp. During that time ExecuteVTOLMovement holds altitude, turns toward headingVector and
 * steps the thrust angle forward as speed builds. Once both angles are below 0.4, the queued
 * request is passed to the base class and conventional path following resumes, with auto-thrust
 * off and thrust pointed forward.
 */
using UnityEngine;

public class VTOLAIInput : AircraftAIInput {

	/// <summary>
	/// Order matters: ExecuteVTOLMovement treats values up to Parametric (None, Parametric) as keep
	/// hovering, and every later value as tilt toward forward flight. Each new deferred request
	/// overwrites the previous one, so only the latest is applied.
	/// </summary>
	private enum PostponedOperation {
		None,
		Parametric,
		Accelerate,
		Checkpoint,
		NearLanding,
		AutoReturnLanding,
		Loiter
	}

	private VTOLPhysics vtolPhys;

	private PostponedOperation postponedOp = PostponedOperation.None;

	/// <summary>
	/// Flat direction the aircraft yaws toward in VTOL mode; it is taken from APHeading when a
	/// parametric path is requested or hover is entered.
	/// </summary>
	private Vector3 headingVector;

	[Space(6f)]
	public float ToHoverAboveNormalizedThrustAngle = 0.83f;

	public float ToFlightNormalizedThrustAng1 = 0.75f;
	public float ToFlightNormalizedThrustAng2 = 0.55f;
	public float ToFlightNormalizedThrustAng3 = 0.35f;

	public float ToFlightTransitionSpeed1 = 80f;
	public float ToFlightTransitionSpeed2 = 130f;
	public float ToFlightTransitionSpeed3 = 180f;

	[Space(5f)]
	public float ThresholdHoverAltitude = 2f;

	public float ThresholdAdjustAltitude = 75f;
	public float BiasVerticalVelocity = 60f;

	public float MinimumGroundDist = 30f;
	public float InMotionGroundDist = 50f;


	public override bool Active {
		get {
			return base.Active;
		}
		set {
			base.Active = value;
			// Clears the climb or sink bias this class feeds to VTOLPhysics, so an old value does
			// not keep steering auto-thrust. vtolPhys is only assigned in ExplicitInit, which must
			// run first.
			vtolPhys.BiasVerticalVelocity = 0f;
		}
	}

	public override bool APSpeedActiveInUI {
		get {
			// Autopilot speed counts as active once the thrust target is below the hover
			// threshold, or while an acceleration out of hover is queued.
			return vtolPhys.NormalizedTgtThrustAng < ToHoverAboveNormalizedThrustAngle || postponedOp == PostponedOperation.Accelerate;
		}
	}

	private bool IsInVTOLFlightMode {
		get {
			// Because either angle counts, the mode starts as soon as a tilt is commanded and ends
			// only after the thrust has actually rotated below 0.4.
			return !vtolPhys.IsGrounded
				&& (vtolPhys.NormalizedCrtThrustAng >= 0.4f || vtolPhys.NormalizedTgtThrustAng >= 0.4f);
		}
	}

	public bool IsInHoverFlightMode {
		get {
			return !vtolPhys.IsGrounded && vtolPhys.NormalizedTgtThrustAng >= ToHoverAboveNormalizedThrustAngle;
		}
		set {
			if (value) {
				postponedOp = PostponedOperation.Parametric;
				headingVector = Useful.RotateVectorInPlane(Vector3.forward, APHeading);
				// Only raises the thrust target toward full hover; a target already within 0.01 of
				// it is left alone.
				AdjustThrustAngle(1f, false);
			} else {
				// Accelerate makes ExecuteVTOLMovement tilt to ToFlightNormalizedThrustAng1 and,
				// once out of VTOL mode, resolves into a parametric path.
				postponedOp = PostponedOperation.Accelerate;
			}
		}
	}


	public override void ExplicitInit() {

		if (initialized) {
			return;
		}

		base.ExplicitInit();

		// Converts km/h to m/s (1/3.6), e.g. 80 becomes about 22.2; the early return above is what
		// keeps a second call from converting again.
		ToFlightTransitionSpeed1 *= 0.2777778f;
		ToFlightTransitionSpeed2 *= 0.2777778f;
		ToFlightTransitionSpeed3 *= 0.2777778f;
		BiasVerticalVelocity *= 0.2777778f;

		// aircraftPhys must be a VTOLPhysics; otherwise the cast gives null and the next line
		// throws.
		vtolPhys = aircraftPhys as VTOLPhysics;
		headingVector = vtolPhys.FlatForward;
	}

	public override void RefreshPathSpeed() {
		if (IsInVTOLFlightMode) {
			postponedOp = PostponedOperation.Accelerate;
		} else {
			base.RefreshPathSpeed();
		}
	}

	public override void RefreshPathAltitude() {
		// Altitude is held by AdjustVTOLAltitude in VTOL mode, so this request is dropped, not
		// queued.
		if (!IsInVTOLFlightMode) {
			base.RefreshPathAltitude();
		}
	}

	public override void SetParametricPath() {
		if (IsInVTOLFlightMode) {
			postponedOp = PostponedOperation.Parametric;
			headingVector = Useful.RotateVectorInPlane(Vector3.forward, APHeading);
		} else {
			base.SetParametricPath();
		}
	}

	public override void SetCheckpointPath(Checkpoint cp) {
		if (IsInVTOLFlightMode) {
			// cp is not kept; the queued request later takes the mission's first current
			// checkpoint instead.
			postponedOp = PostponedOperation.Checkpoint;
		} else {
			base.SetCheckpointPath(cp);
		}
	}

	public override void SetNearestLandingPath() {
		if (IsInVTOLFlightMode) {
			postponedOp = PostponedOperation.NearLanding;
		} else {
			base.SetNearestLandingPath();
		}
	}

	protected override bool SetAutoReturnLanding(bool checkOnly) {
		if (IsInVTOLFlightMode) {
			// Asks the base class only to check that a return landing exists, and queues it only
			// when it does.
			if (base.SetAutoReturnLanding(true)) {
				postponedOp = PostponedOperation.AutoReturnLanding;
				return true;
			} else {
				return false;
			}
		} else {
			return base.SetAutoReturnLanding(false);
		}
	}

	public override void SetLoiterPath(bool newLoiterPoint) {
		if (IsInVTOLFlightMode) {
			// newLoiterPoint is dropped; the queued request always asks for a new loiter point.
			postponedOp = PostponedOperation.Loiter;
		} else {
			base.SetLoiterPath(newLoiterPoint);
		}
	}

	/// <summary>
	/// Replays the queued request through the base methods, which bypass this class's overrides so
	/// it is not queued again, then clears the queue.
	/// </summary>
	private void SetPostponedOperation() {
		if (postponedOp != PostponedOperation.None) {
			if (postponedOp == PostponedOperation.Parametric
				|| postponedOp == PostponedOperation.Accelerate) {
				base.SetParametricPath();
			} else if (postponedOp == PostponedOperation.Checkpoint) {
				Checkpoint ckp = Useful.UseCrtMission.FirstCrtCheckpoint;
				if (ckp != null) {
					base.SetCheckpointPath(ckp);
				} else {
					base.SetParametricPath();
				}
			} else if (postponedOp == PostponedOperation.NearLanding) {
				base.SetNearestLandingPath();
			} else if (postponedOp == PostponedOperation.AutoReturnLanding) {
				base.SetAutoReturnLanding(false);
			} else if (postponedOp == PostponedOperation.Loiter) {
				base.SetLoiterPath(true);
			}

			postponedOp = PostponedOperation.None;
		}
	}

	protected override void ExecutePathFollowing(float dt) {
		if (IsInVTOLFlightMode) {
			ExecuteVTOLMovement(dt);
		} else {
			// The queued path is set before conventional following runs this frame; thrust is then
			// pointed fully forward with auto-thrust off.
			SetPostponedOperation();
			SetAutoThrust(false);
			AdjustThrustAngle(0f, true);
			base.ExecutePathFollowing(dt);
		}
	}

	protected override void ExecuteInertialMovement(float dt) {
		// In case of mostly destroyed ignore VTOL
		if (!vtolPhys.IsMostlyDestroyed) {
			if (IsInVTOLFlightMode) {
				ExecuteVTOLMovement(dt);
			} else {
				base.ExecuteInertialMovement(dt);

				// Queued requests wait while grounded and are applied once airborne outside VTOL
				// mode.
				if (!isGrounded) {
					SetPostponedOperation();
				}
			}
		} else {
			base.ExecuteInertialMovement(dt);
		}
	}

	private void ExecuteVTOLMovement(float dt) {
		SetAutoThrust(true);
		AdjustVTOLAltitude();
		float yawFactor = AdjustVTOLHeading();
		if (vtolPhys.NormalizedTgtThrustAng >= ToHoverAboveNormalizedThrustAngle) {

			// Hover mode: set brakes automatically
			SetAutoBrakes(true);
			// None or Parametric keeps full hover. Any other request moves the target to 0.75,
			// which is below 0.83, so the next frame takes the speed schedule below.
			if (postponedOp <= PostponedOperation.Parametric) {
				AdjustThrustAngle(1f, false);
			} else {
				// Otherwise tilt toward forward flight to pick up speed
				AdjustThrustAngle(ToFlightNormalizedThrustAng1, true);
			}

		} else {

			// VTOL mode: disable brakes
			SetAutoBrakes(false);
			float fwdSpeed = vtolPhys.ForwardSpeed;
			// The schedule only ever tilts forward because checkHigher ignores higher values. With
			// defaults in m/s, under 22.2 gives 0.75, under 36.1 gives 0.55, under 50 gives 0.35
			// and faster gives 0. The aircraft leaves VTOL mode once the current angle passes
			// below 0.4.
			if (fwdSpeed < ToFlightTransitionSpeed1) {
				AdjustThrustAngle(ToFlightNormalizedThrustAng1, true);
			} else if (fwdSpeed < ToFlightTransitionSpeed2) {
				AdjustThrustAngle(ToFlightNormalizedThrustAng2, true);
			} else if (fwdSpeed < ToFlightTransitionSpeed3) {
				AdjustThrustAngle(ToFlightNormalizedThrustAng3, true);
			} else {
				AdjustThrustAngle(0f, true);
			}

		}

		vtolPhys.Move(dt, 0f, FlatPitchRadians, yawFactor, 1f, 0f, true, 1, -2);
	}


	private void AdjustVTOLAltitude() {
		// Minimum ground clearance grows from MinimumGroundDist to InMotionGroundDist as speed
		// goes from BiasVerticalVelocity to StallSpeed.
		float minimumGroundDist = Mathf.Lerp(MinimumGroundDist, InMotionGroundDist,
			Mathf.InverseLerp(BiasVerticalVelocity, vtolPhys.StallSpeed, vtolPhys.Velo));
		// The larger of the altitude error and the clearance shortfall wins, so terrain can force
		// a climb above APAltitude.
		float altDiff = Mathf.Max(APAltitude - vtolPhys.Altitude, minimumGroundDist - vtolPhys.GroundDist);

		float sign = Mathf.Sign(altDiff);
		// Errors under ThresholdHoverAltitude give no bias, and full bias applies from
		// ThresholdAdjustAltitude. Example: 38 m below target gives intensity (38-2)/73 ≈ 0.49 and
		// a bias of about -8.2 m/s. VTOLPhysics adds that bias to vertical speed, so auto-thrust
		// sees a sink and raises throttle.
		float intensity = Mathf.InverseLerp(ThresholdHoverAltitude, ThresholdAdjustAltitude, sign * altDiff);
		vtolPhys.BiasVerticalVelocity = -sign * intensity * BiasVerticalVelocity;
	}

	/// <summary>
	/// Returns the lateral component of headingVector as yaw input, e.g. 0.5 for a heading 30°
	/// right. When the heading lies behind, it returns full ±1 so the turn runs at maximum rate;
	/// 120° right gives 1.
	/// </summary>
	private float AdjustVTOLHeading() {
		float fwdSign = Vector3.Dot(headingVector, vtolPhys.FlatForward);
		float yawFactor = Vector3.Dot(headingVector, vtolPhys.FlatRight);
		if (fwdSign < 0f) {
			return Mathf.Sign(yawFactor);
		} else {
			return yawFactor;
		}
	}

	/// <summary>
	/// With checkHigher it only lowers the target, otherwise it only raises it, and the 0.01 band
	/// stops resends once close. The input (0, -v) makes VTOLPhysics set its normalized target to
	/// v.
	/// </summary>
	private void AdjustThrustAngle(float normalizedValue, bool checkHigher) {
		float crt = vtolPhys.NormalizedTgtThrustAng;
		if ((checkHigher && crt > normalizedValue + 0.01f)
			|| (!checkHigher && crt < normalizedValue - 0.01f)) {
			vtolPhys.ReceiveThrustAngleInput(new Vector2(0f, -normalizedValue));
		}
	}

	private void SetAutoThrust(bool enable) {
		vtolPhys.VTOLAutoThrust = enable;
	}

	private void SetAutoBrakes(bool enable) {
		if (vtolPhys.AutoBrakes != enable) {
			vtolPhys.ToggleAutoBrakes(false);
		}
	}

}
