/*
 * Drives a walking person's Rigidbody on each physics step, turning move, strafe, turn and jump
 * input into velocity changes and rotations. A downward raycast finds whether the person stands on
 * a body carrying ProxyColliders. When it does, the stand point, forward and right are stored in
 * that body's local space, so movement follows the moving platform and its point velocity.
 * ExplicitInit must run before Move, because it converts the speeds to m/s and derives the drag
 * and jump values. MaintainPos holds the body kinematic, and PrepMove brings it back to simulation
 * before Move resumes.
 */
using UnityEngine;

public class PersonPhysics : PhysSystem
{
	// Constants
	public static Vector3 HumanDimens = new Vector3(0.4f, 1.8f, 0.4f);
	/// <summary>
	/// In TurnByAngle mode, the change in turn input between steps is multiplied by this, so an
	/// input going from 0 to 1 rotates the person by 170 degrees.
	/// </summary>
	public const float MaxTurnAngle = 170f;

	// Fields set in editor
	public float MoveFwdSpeed = 20f;
	public float MoveBackSpeed = 10f;
	public float StrafeSpeed = 15f;
	public float TurnSpeed = 120f; // only applies to TurnByAngle == false
	public float TerminalVelocity = 290f;
	public bool TurnByAngle = true;
	/// <summary>
	/// Also used as the "on the floor" height limit for jumping on a proxy, and as the factor that
	/// damps upward velocity.
	/// </summary>
	public const float HumanRadius = 0.2f;
	public const float HumanMinHeight = 1.3f;

	// Person Y Acceleration and Jump
	[Space(5)]
	public float BringDownMaxAcc = 40f;
	public float BringDownMaxHeight = 0.5f;
	public float JumpHeight = 1.6f;
	[Space(5)]
	public LayerMask CheckMask;

	// Non-editable fields
	private float turnSpeedRad;
	private float prevTurnInput;
	private float originalDrag;
	private float jumpSpeedForce;
	/// <summary>
	/// Counts down the time left in a jump; while positive, the person cannot jump again and upward
	/// speed is not damped.
	/// </summary>
	private float jumpAirTime;
	private float jumpedInAirTimer;
	private ProxyColliders proxyParent;
	/// <summary>
	/// Stand point and heading, kept in the proxy's local space so they move with it.
	/// </summary>
	private Vector3 posOnProxyLocal;
	private Vector3 forwardProxyLocal;
	private Vector3 rightProxyLocal;
	/// <summary>
	/// Platform velocity carried by the person; after leaving a proxy it is kept only while it
	/// exceeds MoveFwdSpeed.
	/// </summary>
	private Vector3 addedVelocity;
	private Useful.EventReceivers evReceiverCamMove;

	// Initialization
	public override PhysTypeSystem TypeSystem => PhysTypeSystem.Person;
	public override ProxyColliders IsOnProxyCollider => proxyParent;
	/// <summary>
	/// Clamped to zero, so moving backwards reports no forward speed.
	/// </summary>
	public override float ForwardSpeed => Mathf.Max(0f, Vector3.Dot(transform.forward, ownRigid.velocity));
	public override float Velo => ownRigid.velocity.magnitude;
	public override Vector3 Acceleration => Vector3.zero;
	public override Vector3 Dimensions => HumanDimens;

	public override void ExplicitInit()
	{
		if (initialized) {
			return;
		}
		ownRigid = GetComponent<Rigidbody>();
		// Km/h -> m/s
		MoveFwdSpeed *= 0.2777778f;
		MoveBackSpeed *= 0.2777778f;
		StrafeSpeed *= 0.2777778f;
		TerminalVelocity *= 0.2777778f;
		// Move sets drag to v² times this value. Rigidbody drag slows the body roughly in
		// proportion to drag times speed, so the deceleration is g·(v/Vt)³, which equals gravity
		// at terminal velocity.
		originalDrag = Useful.Gravity / Mathf.Pow(TerminalVelocity, 3f);
		// Launch speed v = √(2gh) reaches JumpHeight; with g = 9.81 and 1.6 m this is about 5.6
		// m/s.
		jumpSpeedForce = Mathf.Sqrt(2f * Useful.Gravity * JumpHeight);
		// Rise time plus fall time, 2v/g.
		jumpAirTime = 2f * jumpSpeedForce / Useful.Gravity;
		turnSpeedRad = TurnSpeed * Mathf.Deg2Rad;
		initialized = true;
	}

	private void Start()
	{
		if (ownRigid == null) {
			ownRigid = GetComponent<Rigidbody>();
		}
		// Channel 1 camera-move events call MaintainPosOnMainCamMoved; OnDestroy removes this
		// receiver.
		evReceiverCamMove = Useful.UseFollowCams.AddEventReceiver(1,
			gameObject, "MaintainPosOnMainCamMoved");
		// Links to a proxy at once if the person spawns standing on one.
		IntersectProxyColliders(transform.up);
	}

	private void OnDestroy()
	{
		Useful.UseFollowCams.RemoveEventReceiver(1, evReceiverCamMove);
	}

	// Move method
	public void PrepMove()
	{
		// Undoes the layer 2 and kinematic state set by MaintainPos.
		gameObject.layer = Useful.PersonsLayer;
		ownRigid.isKinematic = false;
		if (proxyParent != null) {
			// first go to the desired pivot pos on proxy, then adjust velocity 
			MoveTransformToPosOnProxy(transform);
			ownRigid.velocity = proxyParent.LinkedRigid.GetPointVelocity(transform.position);
			ownRigid.angularVelocity = Vector3.zero;
		} else {
			addedVelocity = Vector3.zero;
		}
	}

	public void Move(float dt, float moveInput, float strafeInput, float turnInput, bool jumpInput)
	{
		Vector3 ownV = ownRigid.velocity;
		Vector3 projectPos, forward, right, upDir;
		if (proxyParent != null) {
			// Forces needed to move same as the proxy parent
			ownRigid.drag = 0f;
			Transform proxyTrans = proxyParent.transform;
			projectPos = proxyTrans.TransformPoint(posOnProxyLocal);
			forward = proxyTrans.TransformDirection(forwardProxyLocal);
			right = proxyTrans.TransformDirection(rightProxyLocal);
			addedVelocity = proxyParent.LinkedRigid.GetPointVelocity(projectPos);
			upDir = Vector3.up; 
		} else {
			// Normal user controls affect Rigidbody drag
			float drag = ownV.sqrMagnitude * originalDrag;
			ownRigid.drag = drag;
			forward = transform.forward;
			right = transform.right;
			upDir = transform.up;
			projectPos = Vector3.zero;
			// Each horizontal component of the carried velocity is capped by the body's own speed
			// on that axis, so it decays as the body slows. Example: addedVelocity.x 8 and ownV.x
			// −3 give sx 1 and min(8, 3) = 3.
			if (addedVelocity.sqrMagnitude > MoveFwdSpeed * MoveFwdSpeed) {
				float sx = Mathf.Sign(addedVelocity.x);
				addedVelocity.x = sx * Mathf.Min(sx * addedVelocity.x, Mathf.Abs(ownV.x));
				addedVelocity.y = 0f;
				sx = Mathf.Sign(addedVelocity.z);
				addedVelocity.z = sx * Mathf.Min(sx * addedVelocity.z, Mathf.Abs(ownV.z));
			} else {
				addedVelocity = Vector3.zero;
			}
		}

		// General input vector
		Vector3 inputVec = Mathf.Abs(moveInput) < 0.01f && Mathf.Abs(strafeInput) < 0.01f ? Vector3.zero :
			forward * moveInput * (moveInput > 0f ? MoveFwdSpeed : MoveBackSpeed) + right * strafeInput * StrafeSpeed;
		if (proxyParent != null) {
			// From here on, velocity is relative to the platform.
			ownV -= addedVelocity;
			// If jumping and not in the air yet
			bool canBringDown = true;
			float height = Vector3.Dot(transform.position - projectPos, upDir);
			// A jump is only allowed within HumanRadius of the stand point, and the timer covers
			// only the rise time.
			if (jumpInput && height < HumanRadius) {
				inputVec += upDir * jumpSpeedForce;
				jumpedInAirTimer = jumpAirTime * 0.5f;
				canBringDown = false;
			} else if (jumpedInAirTimer > 0f) {
				jumpedInAirTimer -= dt;
				if (jumpedInAirTimer <= 0f) {
					// If the rise has ended but the person is still over 0.1 m up, a tiny timer
					// value keeps bring-down off and re-checks on the next step.
					if (height > 0.1f) {
						jumpedInAirTimer = 0.0001f;
						canBringDown = false;
					}
				} else {
					canBringDown = false;
				}
			}

			float yAxisV = Vector3.Dot(ownV, upDir);
			if (canBringDown && yAxisV > 0f) {
				// Upward relative speed is kept at 20% (HumanRadius 0.2), so 2 m/s becomes 0.4
				// m/s.
				yAxisV *= HumanRadius;
			}
			// Cancels the current horizontal relative velocity and the damped-away part of the
			// vertical, so the velocity change lands on the target.
			inputVec -= ownV - upDir * yAxisV;
			if (canBringDown) {
				// Example: height 0.25 with BringDownMaxHeight 0.5 gives t 0.5, so the force is 40
				// × 0.25 = 10 m/s² downward.
				float t = Mathf.InverseLerp(0f, BringDownMaxHeight, height);
				ownRigid.AddForce(-upDir * Mathf.Lerp(0f, BringDownMaxAcc, t * t), ForceMode.Acceleration);
			}
		} else {
			// jump
			if (jumpedInAirTimer <= 0f) {
				if (jumpInput) {
					inputVec += upDir * jumpSpeedForce;
					jumpedInAirTimer = jumpAirTime;
				}
			} else {
				jumpedInAirTimer -= dt;
			}
			float yAxisV = Vector3.Dot(ownV, upDir);
			if (jumpedInAirTimer <= 0f && yAxisV > 0f) {
				yAxisV *= HumanRadius;
			}
			inputVec += addedVelocity - (ownV - upDir * yAxisV);
		}

		// Apply forces
		ownRigid.AddForce(inputVec, ForceMode.VelocityChange);

		// Turn
		if (TurnByAngle) {
			ownRigid.angularVelocity = Vector3.zero;
			if (turnInput != 0f) {
				// The heading offset follows the input itself: going from 0.5 to 0.6 rotates by 17
				// degrees. A zero input does not rotate and sets prevTurnInput to 0.
				float deltaAngle = (turnInput - prevTurnInput) * MaxTurnAngle;
				ownRigid.MoveRotation(Quaternion.Euler(0f, Useful.ClampAngle(transform.eulerAngles.y + deltaAngle, -360f), 0f));
			}
			prevTurnInput = turnInput;
		} else {
			Vector3 inputTorque = Mathf.Abs(turnInput) < 0.01f ? Vector3.zero : new Vector3(0f, turnInput * turnSpeedRad, 0f);
			// Sets the angular velocity directly to the target yaw rate.
			ownRigid.AddTorque(inputTorque - ownRigid.angularVelocity, ForceMode.VelocityChange);
		}

		// Check surfaces and limit motion
		IntersectProxyColliders(upDir);
	}

	public override void MoveTransformToPosOnProxy(Transform transToMove, bool useLinkedInsteadOfProxy = false)
	{
		if (proxyParent != null) {
			Transform relTrans = useLinkedInsteadOfProxy ? proxyParent.MainLinkedTrans : proxyParent.transform;
			transToMove.position = relTrans.TransformPoint(posOnProxyLocal);
			// The stored forward is flattened, so the person stays upright.
			transToMove.rotation = Quaternion.LookRotation(Useful.GetPlanarVector(relTrans.TransformDirection(forwardProxyLocal)));
		}
	}

	public void MaintainPos()
	{
		if (!ownRigid.isKinematic) {
			ownRigid.isKinematic = true;
			// Unity's built-in layer 2 (Ignore Raycast) while the body is held.
			gameObject.layer = 2;
		}
	}

	private void MaintainPosOnMainCamMoved(Camera mainCamera)
	{
		// Keeps a held person on its platform point whenever the camera moves.
		if (ownRigid.isKinematic && proxyParent != null) {
			transform.position = proxyParent.transform.TransformPoint(posOnProxyLocal);
		}
	}

	public void ResetPos(Transform location)
	{
		// Drops the platform link before teleporting.
		proxyParent = null;
		transform.position = location.position;
		transform.rotation = Quaternion.LookRotation(Useful.GetPlanarVector(location.forward));
	}

	public void ResetPosInside(PhysSystem otherPhysSystem, bool useDefaultPersonPivot = true)
	{
		// Does nothing if the other system has no proxy collider.
		if (otherPhysSystem.ProxyColl != null) {
			proxyParent = otherPhysSystem.ProxyColl;
			MissionsManager.VehiclePrepPrms match = null;
			if (useDefaultPersonPivot) {
				match = Useful.UseMissionsMng.FindVehiclePrep(otherPhysSystem.InfoPrefabName);
			}
			if (match != null) {
				posOnProxyLocal = match.PivotPersonLocal;
			} else {
				// Without a stored pivot, the pivot is placed 0.6 m below the camera rig's
				// position, in proxy space.
				posOnProxyLocal = proxyParent.transform.InverseTransformPoint(Useful.UseFollowCams.transform.position);
				posOnProxyLocal.y -= 0.6f;
			}
			transform.rotation = Quaternion.LookRotation(Useful.GetPlanarVector(proxyParent.transform.forward));
			forwardProxyLocal = proxyParent.transform.InverseTransformDirection(transform.forward);
			rightProxyLocal = proxyParent.transform.InverseTransformDirection(transform.right);
		}
	}

	// Extra methods
	private void IntersectProxyColliders(Vector3 up)
	{
		// The ray starts 0.5 m above the body and reaches 10 m. It also hits triggers, so trigger
		// proxies count.
		if (Physics.Raycast(transform.position + 0.5f * up, -up,
			out RaycastHit hit, 10f, Useful.MaskProxyFullPerson, QueryTriggerInteraction.Collide)) {
			Rigidbody bodyHit = hit.rigidbody;
			if (bodyHit != null) {
				proxyParent = bodyHit.GetComponent<ProxyColliders>();
				if (proxyParent != null) {
					// The stand point is kept HumanRadius above the hit along world up.
					posOnProxyLocal = proxyParent.transform.InverseTransformPoint(hit.point + Vector3.up * HumanRadius);
					forwardProxyLocal = proxyParent.transform.InverseTransformDirection(transform.forward);
					rightProxyLocal = proxyParent.transform.InverseTransformDirection(transform.right);
					return;
				}
			}
		}
		// Reached on no hit, or on a hit body without ProxyColliders, so the link is cleared.
		if (proxyParent != null) {
			proxyParent = null;
		}
	}
}
