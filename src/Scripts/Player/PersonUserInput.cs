/*
 * Turns player input into person movement, parachute flight or a seated camera view, chosen by a
 * four-value sub-state. Update steers the camera pivot each frame for the current sub-state.
 * FixedUpdate feeds smoothed input to PersonPhysics or to the Parachute, or holds the body
 * kinematic when seated or without user input. The Receive* handlers store raw input in rawValues,
 * which both loops read. ToggleSeated reparents the camera pivot to a seat, using a temporary
 * GameObject when the vehicle is on a proxy collider, and ResetToSubState undoes this.
 */
using UnityEngine;

/// <summary>
/// Guarantees the PersonPhysics that Awake fetches.
/// </summary>
[RequireComponent(typeof(PersonPhysics))]
public class PersonUserInput : Controllable
{
	// Fields set in editor
	[Space(5)]
	public LayerMask CamHeightLimitMask;
	[Space(5)]
	public Parachute Parachute;

	// Non-editable fields
	private PersonPhysics personPhys;
	//
	private SubState subState;
	private PhysSystem physSystemSeatedIn;
	//
	private float devLateralSpecView;
	private float devForwardSpecView;
	//
	public enum SubState { Move, PrepMove, Parachute, Seated }
	//
	private float move;
	private float strafe;
	private float turn;
	private float tilt;
	private float idleTilt;
	private bool jump;
	//
	private Vector4 rawValues;

	//
	private CamViews camViews;
	private Transform camPivot;
	private GameObject tempCamPivotParent;
	private Vector3 defaultCamPivotLocalPos;
	private Quaternion defaultCamPivotLocalRot;

	/// <summary>
	/// Smoothed right vector that stabilises the parachute camera.
	/// </summary>
	private Useful.AveragerVector3 camRightPara;
	private int camLimitMask;
	private Useful.EventReceivers evReceiverCamMove;
	//
	public override ControlStatus State
	{
		get { return state; }
		set {
			// Turning Active after NoUserInput goes through PrepMove, so the body leaves kinematic
			// mode on the next physics step. Entering NoUserInput ends any seating and returns to
			// Move. Other changes keep the sub-state.
			if (value == ControlStatus.Active) {
				if (state == ControlStatus.NoUserInput) {
					ResetToSubState(SubState.PrepMove);
				}
			} else if (value == ControlStatus.NoUserInput) {
				ResetToSubState(SubState.Move);
			}
			state = value;
		}
	}
	public bool InSeatedMode => subState == SubState.Seated;
	public bool InParachuteMode => subState == SubState.Parachute;
	public PhysSystem SeatedInPhysSystem => physSystemSeatedIn;
	public Transform CamPivotTransform => camPivot;
	public override Useful.EventReceivers[] WarningEventReceivers => null;

	public override void ExplicitInit()
	{
		if (!initialized) {
			camLimitMask = CamHeightLimitMask.value;
			initialized = true;
			camRightPara = new Useful.AveragerVector3();
		}
	}

	// Initialization
	private void Awake()
	{
		ExplicitInit();
		personPhys = GetComponent<PersonPhysics>();
		PhysSystem = personPhys; // Controllable.PhysSystem
		// ExternalInput is kept; any other starting state becomes NoUserInput.
		if (state != ControlStatus.ExternalInput) {
			state = ControlStatus.NoUserInput;
		}
		camViews = GetComponent<CamViews>();
		// Only the first CamViews pivot is driven; its starting local pose is saved for restoring.
		camPivot = camViews.Pivots[0].transform;
		defaultCamPivotLocalPos = camPivot.localPosition;
		defaultCamPivotLocalRot = camPivot.localRotation;
	}

	private void Start()
	{
		evReceiverCamMove = Useful.UseFollowCams.AddEventReceiver(1,
			gameObject, "OnMainCamMoved");
	}

	private void OnDestroy()
	{
		Useful.UseFollowCams.RemoveEventReceiver(1, evReceiverCamMove);
		if (tempCamPivotParent != null) {
			// The pivot is moved back first so it is not destroyed together with the temporary
			// parent.
			if (camPivot.parent == tempCamPivotParent.transform) {
				camPivot.parent = transform;
			}
			Destroy(tempCamPivotParent);
			tempCamPivotParent = null;
		}
	}

	// Toggles seated mode in a vehicle seat, returns true when now seated
	public bool ToggleSeated(FollowCams cams, PhysSystem physSystem = null, Transform newCamPivotParent = null,
		int devLateralmm = 0, int devForwardmm = 0)
	{
		bool toggledSeated = false;
		// Seating only starts from Move, and physSystem must then be non-null. From Parachute or
		// PrepMove nothing changes and false is returned.
		if (subState == SubState.Move) {
			ProxyColliders proxyColl = physSystem.IsOnProxyCollider;
			if (proxyColl != null) {
				// Its inside a collider and can thus be moved around
				tempCamPivotParent = new GameObject("TempCamPivotParent");
				Transform nonUsedProxyTrans = tempCamPivotParent.transform;
				physSystem.MoveTransformToPosOnProxy(nonUsedProxyTrans, true);
				// Move to receive the relative local position, then move again
				camPivot.parent = nonUsedProxyTrans;
				camPivot.localPosition = newCamPivotParent.localPosition;
				camPivot.localRotation = newCamPivotParent.localRotation;
				// Move again by setting the receiver as the parent, and obtain local pos from created get camPivot object
				Transform mainLinkProxy = proxyColl.MainLinkedTrans;
				camPivot.parent = mainLinkProxy;
				nonUsedProxyTrans.parent = mainLinkProxy;
				nonUsedProxyTrans.localPosition = camPivot.localPosition; 
				nonUsedProxyTrans.localRotation = camPivot.localRotation; 

				newCamPivotParent = nonUsedProxyTrans;
			}

			// Change position and parent
			camPivot.parent = newCamPivotParent;
			camPivot.localPosition = Vector3.zero;
			camPivot.localRotation = Quaternion.identity;

			physSystemSeatedIn = physSystem;
			// Example: 250 mm becomes 0.25 m.
			devLateralSpecView = devLateralmm * 0.001f;
			devForwardSpecView = devForwardmm * 0.001f;
			subState = SubState.Seated;
			toggledSeated = true;
		} else if (subState == SubState.Seated) {
			ResetToSubState(SubState.PrepMove);
		}
		// The near camera is on only while seated.
		cams.EnableDisableNearCamera(toggledSeated);

		// Take over whether the seat is close to its surroundings from the vehicle's camera views
		if (toggledSeated && physSystem != null) {
			CamViews camPivotAttachCenter = physSystem.GetComponent<CamViews>();
			camViews.IsSeatingCloseToEnv = camPivotAttachCenter != null ? camPivotAttachCenter.IsSeatingCloseToEnv : false;
		} else {
			camViews.IsSeatingCloseToEnv = false;
		}
		return toggledSeated;
	}

	private void ResetToSubState(SubState newSubState)
	{
		camPivot.parent = transform;
		if (newSubState == SubState.PrepMove) {
			// if exiting from seated mode, reset pivot pos
			camPivot.localPosition = defaultCamPivotLocalPos;
			camPivot.localRotation = defaultCamPivotLocalRot;
		}
		if (tempCamPivotParent != null) {
			Destroy(tempCamPivotParent);
			tempCamPivotParent = null;
		}
		physSystemSeatedIn = null;
		subState = newSubState;
	}

	public override void DisableOnMissionEnded()
	{
		// unused
	}

	// Unity MonoBehaviour
	protected override void Update()
	{
		if (state == ControlStatus.Active) {
			base.Update(); // get alt-keyboard input
			// Tilt eases 10% per frame toward the held tilt plus input, clamped to ±1.2.
			tilt = Mathf.Clamp(Mathf.Lerp(tilt, idleTilt + rawValues.w, 0.1f), -1.2f, 1.2f);
			if (subState == SubState.Parachute) {
				// Limit camera rotation within a cone while in parachute
				if (Parachute.CrtState >= Parachute.State.Gliding) {
					camRightPara.AddDataPoint(transform.right, 5); // average out to stabilize
					Vector3 avrRight = camRightPara.CrtAverage;
					Vector3 wantedPlaneUp = Vector3.Cross(avrRight, Vector3.up).normalized;
					// While gliding, the view is pitched by tilt × 64 degrees about the averaged
					// right from the horizontal. Looking up is limited to 64 degrees from the
					// body's forward.
					Vector3 maxFwd = Quaternion.AngleAxis(-tilt * 64f, avrRight) * wantedPlaneUp;
					if (tilt > 0f && Vector3.Angle(transform.forward, maxFwd) > 64f) {
						maxFwd = Quaternion.AngleAxis(-64f, avrRight) * transform.forward;
					}
					Vector3 maxUp = Vector3.Cross(maxFwd, avrRight);
					camPivot.rotation = Quaternion.LookRotation(maxFwd, maxUp);
				} else { // Before flight, keep the averaged heading
					// Before gliding, the averager still holds the heading seeded by
					// ReceiveParaInput.
					Vector3 avrRight = camRightPara.CrtAverage; 
					Vector3 wantedPlaneUp = Vector3.Cross(avrRight, Vector3.up).normalized;
					wantedPlaneUp.y = tilt * 2f;
					camPivot.rotation = Quaternion.LookRotation(wantedPlaneUp);
				}
			} else if (subState == SubState.Seated) {
				// Always the same view relative to the seat, and looking at where the user is looking currently
				Vector3 fwdPivot = Useful.GetPlanarVector(camPivot.parent.InverseTransformVector(camPivot.forward), true);
				// The view is rotated by the change in turn input times 170 degrees since the last
				// frame.
				fwdPivot = Quaternion.AngleAxis((rawValues.z - turn) * 170f, Vector3.up) * fwdPivot;
				// Between 0 and 1 when looking toward the side of the lateral offset, scaling how
				// far the pivot shifts. Example: offset 0.3 and fwdPivot.x 0.5 give a shift of
				// 0.15 m.
				float depthFlag = Mathf.Clamp01(fwdPivot.x * Mathf.Sign(devLateralSpecView));
				Useful.ChangeTransformLocalPos(camPivot, Useful.ElemName.XZ,
					new float[2] {depthFlag * devLateralSpecView, depthFlag * devForwardSpecView });
				turn = rawValues.z;
				fwdPivot.y = tilt * 2f;
				camPivot.localRotation = Quaternion.LookRotation(fwdPivot);
			} else {
				// Pitch only; tilt 0.5 gives y 1 over z 1, about 45 degrees up.
				camPivot.localRotation = Quaternion.LookRotation(
					new Vector3(0f, tilt * 2f, 1f));
			}
		}
	}

	// Called on every physics step
	private void FixedUpdate()
	{
		if (state == ControlStatus.Active) {
			if (subState == SubState.Seated) {
				// A destroyed vehicle unseats the person through ToggleSeated, which goes to
				// PrepMove.
				if (physSystemSeatedIn != null && physSystemSeatedIn.IsBodyDestroyed) {
					// Toggle seated to false
					ToggleSeated(Useful.UseFollowCams, null);
				} else {
					// Make sure pivot parent moves correctly
					if (tempCamPivotParent != null && physSystemSeatedIn != null && !physSystemSeatedIn.IsOnProxyCollider) {
						camPivot.parent = physSystemSeatedIn.transform;
						Destroy(tempCamPivotParent);
						tempCamPivotParent = null;
					}
					personPhys.MaintainPos();
				}
			} else if (subState == SubState.PrepMove) {
				// One step of PrepMove, then normal movement.
				personPhys.PrepMove();
				subState = SubState.Move;
			} else {
				float dt = Time.fixedDeltaTime;
				// Smooth out input
				if (Useful.UseTouchControls) {
					// touch
					move = Mathf.Lerp(move, rawValues.y, 0.5f);
					strafe = Mathf.Lerp(strafe, rawValues.x, 0.5f);
				} else {
					// keyboard
					move = Mathf.Lerp(move, Input.GetAxis("Pitch"), 0.5f);
					strafe = Mathf.Lerp(strafe, Input.GetAxis("Roll"), 0.5f);
				}
				turn = Mathf.Lerp(turn, rawValues.z, 0.5f);
				if (subState == SubState.Move) {
					personPhys.Move(dt, move, strafe, turn, jump);
					LimitCamPos(dt);
				} else {
					// UpdateState returns true when the parachute phase has finished.
					if (Parachute.UpdateState(dt, move, strafe, turn)) {
						subState = SubState.Move; // parachute completed
					}
				}
			}
			// The jump flag lasts one active physics step, so each press triggers at most one jump
			// attempt.
			jump = false;
		} else if (state == ControlStatus.NoUserInput) {
			// Without user input, the body stays kinematic.
			personPhys.MaintainPos();
		}
	}

	// Called when the main camera has moved
	private void OnMainCamMoved(Camera mainCamera)
	{
		// No function
		if (State == ControlStatus.Active) {
			if (subState == SubState.Move) {
			}
		}
	}

	// Additional methods
	/// <summary>Keeps the camera below any ceiling above the person, easing it back up to its default height</summary>
	private void LimitCamPos(float dt)
	{
		float maxUpSpace = 2.2f;
		// The pivot is lowered to the ceiling distance minus 0.2 m, but never above its default
		// height. Lowering is immediate; rising is limited to 1.5 m/s. Example: a ceiling at 1.5 m
		// caps the pivot at 1.3 m.
		if (Physics.SphereCast(transform.position, 0.1f, transform.up, out RaycastHit info,
			maxUpSpace, camLimitMask, QueryTriggerInteraction.Ignore)) {
			maxUpSpace = info.distance;
		}
		maxUpSpace = Mathf.Min(maxUpSpace - 0.2f, defaultCamPivotLocalPos.y);
		float camHeight = camPivot.localPosition.y;
		if (camHeight != maxUpSpace) {
			if (camHeight < maxUpSpace) {
				maxUpSpace = Mathf.MoveTowards(camHeight, maxUpSpace, 1.5f * dt);
			}
			Useful.ChangeTransformLocalPos(camPivot, Useful.ElemName.Y, new float[1] { maxUpSpace });
		}
	}

	private void ReceiveMoveInput(Vector2 data)
	{
		// Sensitivity scales the input before clamping: with sensitivity 0.5, an input of 0.8
		// becomes 1.2 and is clamped to 1.
		rawValues.x = Mathf.Clamp(data.x * (1f + Useful.MoveSensitivity), -1f, 1f);
		rawValues.y = Mathf.Clamp(data.y * (1f + Useful.MoveSensitivity), -1f, 1f);
	}

	private void ReceiveRotateInput(Vector2 data)
	{
		if (data.x == 0f) {
			// No filter to stop as fast as we can, to stop tilting
			turn = rawValues.z = 0f;
		} else {
			rawValues.z = Mathf.Clamp(data.x * (1f + Useful.RotateSensitivity), -1f, 1f);
		}
		if (data.y == 0f) {
			rawValues.w = 0f;
			// On release, the current tilt becomes the resting tilt, so the camera keeps its
			// pitch.
			idleTilt = tilt;
		} else {
			rawValues.w = Mathf.Clamp(data.y * (1f + Useful.RotateSensitivity), -1f, 1f);
		}
	}

	private void ReceiveJumpInput()
	{
		// Consumed and cleared by the next active FixedUpdate.
		jump = true;
		Useful.PlayClickButtonSound();
	}

	private void ReceiveParaInput()
	{
		subState = SubState.Parachute;
		Parachute.Deploy();
		// Get the heading of the person
		camRightPara.CrtAverage = transform.right;
		camRightPara.CrtNumDataPoints = 5;
		Useful.PlayClickButtonSound();
	}
}
