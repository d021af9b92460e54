/*
 * Runs the timing and physics of one broken-off wreck part. Prepare decides whether a part must
 * detach later. Register parents the part under the wreck root, or marks it for an
 * explosion-driven detach, and shifts its timers. The manager then calls RefreshStatus at a fixed
 * interval, which handles a timed detach, the delay before damageable collisions return, and the
 * lifetime countdown. RefreshOnFixedUpdate performs the explosion-driven detach during physics.
 * TimeLateDetach doubles as a countdown, a counter and an encoded force, depending on its sign and
 * size.
 */
using UnityEngine;
#pragma warning disable 618

public class DamagedPart : MonoBehaviour {
	/// <summary>
	/// A TimeLateDetach at or below this value marks a part that is waiting for an explosion-driven
	/// detach in RefreshOnFixedUpdate.
	/// </summary>
	private const float TimeFlagSpecialDetach = -999f;
	private const float TimeAliveMax = 100000f;
	private const float TimeReenableDamageableCollisions = 4f;

	public float TimeAlive = 20f;
	public Mesh CustomColliderMesh;
	public Transform ParentWreckLateDetach;
	public float TimeLateDetach;
	public Vector3 ImpulseLateDetach;
	[Space(6)]
	public int IdxTarget;

	private float partMass;



	public bool Prepare(float partMass, Vector3 explosionPosLocalParent, float explosionForce) {
		// A zero lifetime is treated as practically unlimited.
		if (TimeAlive == 0f) TimeAlive = TimeAliveMax;
		if (ParentWreckLateDetach != null) {
			// A late-detach parent is kept only while it is an active object on the wrecks layer;
			// otherwise the reference is dropped and false is returned.
			if (ParentWreckLateDetach.gameObject.layer == Useful.WrecksLayer && ParentWreckLateDetach.gameObject.activeInHierarchy) {
				transform.parent = ParentWreckLateDetach;
				this.partMass = partMass;
				return true;
			} else {
				ParentWreckLateDetach = null;
			}
		} else if (TimeLateDetach <= TimeFlagSpecialDetach) {
			this.partMass = partMass;
			ImpulseLateDetach = explosionPosLocalParent;
			// Stores the force below the flag: -999 minus a force of 30 gives -1029, and
			// RefreshOnFixedUpdate reads that back as 30.
			TimeLateDetach -= explosionForce;
			return true;
		}
		return false;
	}

	public void Register(Transform parent, float timeOffset, float timeAliveRandomOffset) {
		if (ParentWreckLateDetach == null) {
			if (TimeLateDetach <= TimeFlagSpecialDetach) {
				ParentWreckLateDetach = parent;
				// The elapsed-time offset is moved into the lifetime only, so the encoded force in
				// TimeLateDetach is not shifted by it.
				timeAliveRandomOffset += timeOffset;
				timeOffset = 0f;
			} else {
				transform.parent = parent;
			}
		}
		gameObject.tag = Useful.TagWreckNoDamageableCollisions;
		this.TimeAlive += timeOffset + timeAliveRandomOffset;
		this.TimeLateDetach += timeOffset;
		// -10 makes the next RefreshStatus return 1, which tells the manager to register this part
		// as an ammo target.
		IdxTarget = -10;
	}

	public int RefreshStatus(float dt, float minY) {
		if (transform.position.y < minY) {
			return -1;
		}
		// A positive TimeLateDetach with a parent set is a countdown to a timed detach; the
		// lifetime does not decrease while it runs.
		if (ParentWreckLateDetach != null && TimeLateDetach > 0f) {
			TimeLateDetach -= dt;
			if (TimeLateDetach > 0f) {
				return 0;
			}
			Rigidbody rgb = ParentWreckLateDetach.GetComponent<Rigidbody>();
			if (rgb != null) {
				// The part moves up to the wreck's own parent and gets a body that copies the
				// wreck's velocity and drag. If the wreck has no Rigidbody, the part only loses
				// its late-detach state.
				transform.parent = ParentWreckLateDetach.parent;
				Rigidbody ownRgb = gameObject.AddComponent<Rigidbody>();
				ownRgb.isKinematic = false;
				ownRgb.useGravity = true;
				ownRgb.interpolation = RigidbodyInterpolation.Interpolate;
				ownRgb.velocity = rgb.velocity;
				ownRgb.mass = partMass;
				ownRgb.drag = rgb.drag;
				// ImpulseLateDetach is stored in the wreck's local space, so it is turned into
				// world space before it is applied.
				ImpulseLateDetach = ParentWreckLateDetach.TransformDirection(ImpulseLateDetach);
				ownRgb.AddForce(ImpulseLateDetach, ForceMode.Impulse);
			}
			TimeLateDetach = 0f;
			ParentWreckLateDetach = null;
		} else if (TimeLateDetach < TimeReenableDamageableCollisions) {
			TimeLateDetach += dt;
			if (TimeLateDetach >= TimeReenableDamageableCollisions) gameObject.tag = Useful.TagUntagged;
		}
		TimeAlive -= dt;
		// -1 removes the part, 1 requests target registration, and 0 means no action.
		return TimeAlive <= 0f ? -1 : (IdxTarget == -10 ? 1 : 0);
	}

	public void RefreshOnFixedUpdate() {
		if (ParentWreckLateDetach != null && TimeLateDetach <= TimeFlagSpecialDetach) {
			// The parent Rigidbody is read before reparenting, while the part still hangs under
			// the damaged body.
			Rigidbody refRgb = GetComponentInParent<Rigidbody>();
			transform.parent = ParentWreckLateDetach;
			Rigidbody ownRgb = gameObject.AddComponent<Rigidbody>();
			ownRgb.isKinematic = false;
			ownRgb.useGravity = true;
			ownRgb.interpolation = RigidbodyInterpolation.Interpolate;
			ownRgb.velocity = refRgb.velocity;
			ownRgb.mass = partMass;
			ownRgb.drag = refRgb.drag;
			// Decodes the force stored by Prepare: -999 - (-1029) = 30.
			float forceMultiplier = TimeFlagSpecialDetach - TimeLateDetach;
			Vector3 crashPos = refRgb.transform.TransformPoint(ImpulseLateDetach);
			Vector3 ownCog = transform.TransformPoint(ownRgb.centerOfMass);
			Vector3 force = (ownCog - crashPos).normalized;
			// Pushes away from the explosion point. The push is applied one unit above the centre
			// of mass, so the part also tumbles.
			ownRgb.AddForceAtPosition(force * forceMultiplier, ownCog + Vector3.up, ForceMode.Impulse);
			TimeLateDetach = 0f;
			ParentWreckLateDetach = null;
		}
	}
}
