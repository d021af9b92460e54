using UnityEngine;
using System.Collections;

// Parachute script for both persons and aircrafts, with automatic deploy sequences
// The deployment goes through several states, with an animation for deploying and another for deflating
// The necessary variables for activation are set in person scripts only
public class Parachute : ExplicitInitBehaviour
{
	#region CONSTANTS

	private const float TurnSpeedRad = 70f * Mathf.Deg2Rad;

	#endregion
	#region PRIVATE MEMBERS

	public enum State
	{
		Idle,
		Active,
		PrepDeploy,
		Deploying,
		Gliding,
		Deflating,
		Finished
	}
	private Rigidbody ownRigid;
	private RigidbodyConstraints rigidConstraints;
	private State crtState;
	private float timerSpeedZero;
	private float originalDrag;
	private float originalAngularDrag;

	public Transform ParaContainer; 	// All gets disabled when the parachute ends, with backup default local pos
	private Vector3 defaultLocalPosParaContainer; 			// Restored when activating
	public float TerminalVelocity = 35f; 					// In km/h, converted at init
	public float VelocityMaxDecel = 100f; 	 				// In km/h, converted at init
	public float MaxDeceleration = 40f; 					// Achievable at VelocityMaxDecel
	public float MaxLinearDrag = 0.4f; 						// Max drag at VelocityMaxDecel
	public float AngularDrag = 2f; 							// Applied once deployed
	public float MinFallSpeedForDeploy = 10f; 				// In km/h down, converted at init
	public float HeightApplyForce;							// The distance along the container's up axis where the force is applied
	public string SfxParams = "Parachute"; 					// Which sound effect parameters to use for opening

	public float MinUpYForDeploy; 	// Minimum up Y of the ParaContainer for deploying
	
	[SpaceAttribute(5)] public Animation Anim; 						// Component for the animations
	public string DeployClipName;
	public string DeflateClipName;

	[SpaceAttribute(5)] public Vector3 DebugSpeed; 					// Useful visual
	#endregion
	#region PROPERTIES

	public State CrtState { get { return crtState; } }

	// To check correct property change at runtime
	private bool IsPerson { get { return rigidConstraints != RigidbodyConstraints.None; } }

	#endregion
	#region FUNCTIONS

	public override void ExplicitInit()
	{
		// Prevent 2 calls, and convert now all speeds to metres per second
		if (initialized)
			return;

		TerminalVelocity *= Useful.KMHtoMS;
		VelocityMaxDecel *= Useful.KMHtoMS;
		MinFallSpeedForDeploy *= Useful.KMHtoMS;
		defaultLocalPosParaContainer = ParaContainer.localPosition;

		initialized = true;
	}

	private void Awake()
	{
		ExplicitInit();
	}

	// Changes state, OK
	public void Deploy()
	{
		if (crtState == State.Idle)
			crtState = State.Active;
	}

	// Called also from Update
	public void DeflateCleanup(bool forced = false)
	{
		if (crtState != State.Idle) {
			ownRigid.drag = originalDrag;
			ownRigid.angularDrag = originalAngularDrag;
			if (IsPerson) {
				ownRigid.constraints = rigidConstraints;
				ownRigid.angularVelocity = Vector3.zero;
				transform.rotation = Quaternion.LookRotation(Useful.GetPlanarVector(transform.forward, true));
			}
			ParaContainer.parent = Useful.UseTempMissionTransform;

			// Disable the parachute visuals
			if (forced) {
				ParaContainer.gameObject.SetActive(false);
				crtState = State.Idle;
			}
		}
	}

	private IEnumerator Deflate()
	{
		if (crtState == State.Gliding) {
			// Cleanup
			DeflateCleanup();

			// Play animation
			Anim.Play(DeflateClipName);
			crtState = State.Deflating;

			// Wait for it to finish playing
			do {
				yield return 0;
			} while (Anim.IsPlaying(DeflateClipName));

			// Disable visuals too
			ParaContainer.gameObject.SetActive(false);
			crtState = State.Idle;
		}
		else {
			DeflateCleanup(true);
			crtState = State.Finished;
		}
	}

	// Update loop, true if process ends up at current frame
	public bool UpdateState(float dt, float pitchInput = 0.0f, float rollInput = 0.0f, float turnInput = 0.0f)
	{
		// No parachute?
		if (crtState == State.Idle)
			return false;

		if (crtState == State.Active) {
			ownRigid = GetComponentInParent<Rigidbody>();
			originalDrag = ownRigid.drag;
			originalAngularDrag = ownRigid.angularDrag;

			// This way, it always moves according to the character and aircraft
			ParaContainer.parent = transform;
			ParaContainer.localPosition = defaultLocalPosParaContainer;
			ParaContainer.localEulerAngles = Vector3.zero;
			crtState = State.PrepDeploy;
		}

		// Waiting for deploy, needs to be at the right angle and not too slow
		else if (crtState == State.PrepDeploy) {
			if (ParaContainer.up.y >= MinUpYForDeploy) {
				// Watch out for sign here, only used for straight falls
				if (-ownRigid.velocity.y >= MinFallSpeedForDeploy) {

					// Free rotations for persons
					rigidConstraints = ownRigid.constraints;
					if (IsPerson)
						ownRigid.constraints = RigidbodyConstraints.None;

					// Turn on visuals
					ParaContainer.gameObject.SetActive(true);

					// Sound and deploy animation
					Useful.UseSFXManager.PlaySoundEffect(SfxParams, ParaContainer.gameObject, Vector3.up * HeightApplyForce);
					Anim.Play(DeployClipName);
					crtState = State.Deploying;
				}
			}
		}

		// Deploying, the force grows with the animation's normalized time, angular drag is set once the animation ends
		else if (crtState == State.Deploying) {
			if (!Anim.IsPlaying(DeployClipName)) {
				ownRigid.angularDrag = AngularDrag;
				Glide(dt);
				crtState = State.Gliding;
			}
			else
				Glide(dt, Anim[DeployClipName].normalizedTime);
		}

		else if (crtState == State.Gliding) {
			// Waiting for collision, or for vertical speed too slow for too long
			if (!Glide(dt, 1.0f, pitchInput, rollInput, turnInput)) {
				StartCoroutine(Deflate());
				return true;
			}
		}

		// Deflating or finished, the coroutine finishes the process
		else {
			if (crtState == State.Finished)
				crtState = State.Idle;
			return true;
		}
		return false;
	}

	// Apply gliding physics
	private bool Glide(float dt, float deploymentFactor = 1.0f, float pitchInput = 0.0f, float rollInput = 0.0f, float turnInput = 0.0f)
	{
		// Get the upwards drag
		Vector3 physVector = -ownRigid.velocity;
		if (physVector.y < 0.5f) {
			// Too slow fall for one second leads to automatic collapse
			timerSpeedZero += dt;
			if (timerSpeedZero >= 1.0f)
				return false;
		
			// Almost no speed, nothing to apply
			if (physVector.sqrMagnitude < 0.1f)
				return true;
		}
		else
			timerSpeedZero = 0.0f;

		float pSpeed = physVector.magnitude;
		physVector /= pSpeed;
		Vector3 padPos = ParaContainer.position;
		Vector3 padUp = ParaContainer.up;

		// 0 at terminal velocity, 1 at max deceleration velocity
		float speedFactor = Mathf.InverseLerp(TerminalVelocity, VelocityMaxDecel, pSpeed);

		// Linear drag grows with speed
		ownRigid.drag = MaxLinearDrag * speedFactor * speedFactor;

		// Deceleration force against the velocity, scaled by its alignment with the parachute (minimum 50%)
		float upwardsMultiplier = Mathf.Max(0.5f, Vector3.Dot(physVector, padUp));
		float totalForce = Mathf.Lerp(0.0f, MaxDeceleration, speedFactor * deploymentFactor);
		ownRigid.AddForceAtPosition(physVector * upwardsMultiplier * totalForce, padPos + padUp * HeightApplyForce * deploymentFactor, ForceMode.Acceleration);

		// Also give player control once fully deployed
		if (IsPerson && deploymentFactor == 1.0f) {

			// Pitch input pushes forward or backward
			ownRigid.AddForceAtPosition(Useful.GetPlanarVector(transform.forward) * 2 * Useful.Gravity * pitchInput, padPos + padUp * HeightApplyForce, ForceMode.Acceleration);

			// Turn input sets the yaw angular velocity
			Vector3 targetAngularVelo = Mathf.Abs(turnInput) < 0.01f ? Vector3.zero : new Vector3(0.0f, turnInput * TurnSpeedRad, 0.0f);
			ownRigid.AddTorque(targetAngularVelo - ownRigid.angularVelocity, ForceMode.VelocityChange);

			// Roll input banks the parachute
			ownRigid.AddRelativeTorque(0.0f, 0.0f, -rollInput * 200.0f, ForceMode.Acceleration);
		}

		// In km/h
		DebugSpeed = ownRigid.velocity * Useful.MStoKMH;
	
		// Keep gliding
		return true;
	}

	// On-the-ground automatic deactivation, when hitting terrains, water, structures, runways
	private void OnCollisionEnter(Collision collision)
	{
		if (crtState == State.Gliding || crtState == State.PrepDeploy) {
			int layer = collision.gameObject.layer;
			if (layer == Useful.TerrainsLayer || layer == Useful.WaterLayer || layer == Useful.StructuresLayer || layer == Useful.RunwayLayer)
				StartCoroutine(Deflate());
		}
	}

	#endregion
}
