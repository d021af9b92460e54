using UnityEngine;

// A physical system is both moving and fixed world objects with eventual mechanical features, and it always has collision features
public abstract class PhysSystem : ExplicitInitBehaviour
{
	protected Rigidbody ownRigid;
	public string InfoPrefabName = string.Empty;

	public Rigidbody OwnRigid { get { return ownRigid; } }
	public abstract PhysTypeSystem TypeSystem { get; }
	public abstract Vector3 Dimensions { get; }
	public bool IsMechanical { get { return (TypeSystem & (PhysTypeSystem.Wheeled | PhysTypeSystem.Aircraft | PhysTypeSystem.Ship)) != 0; } }

	// Transform values for any sector
	public Vector3 Position { get { return transform.position; } }
	public Vector3 Forward { get { return transform.forward; } }
	public virtual float Heading
	{
		get {
			Vector3 hFwd = Useful.GetPlanarVector(transform.forward, true);
			float headingAngle = Vector3.Angle(Vector3.forward, hFwd);
			return (hFwd.x >= 0) ? headingAngle : 360 - headingAngle;
		}
		protected set { }
	}
	public virtual float GroundDist { get { return 0f; } protected set { } }
	public bool InWater { get; set; }
	public virtual Vector4 ContactNormalAndY { get { return Vector4.zero; } } // Listened to World sector only: terrain or sea, except not when airborne (useless) - updated when required

	// Proxy - all of them, and the one containing a helicopter (will optionally override)
	public virtual ProxyColliders ProxyColl { get { return null; } }
	public virtual ProxyColliders IsOnProxyCollider { get { return null; } }

	// Speed for everyone
	public virtual float ForwardSpeed { get; protected set; }
	public float FwdAndBackSpeed { get; protected set; }
	public virtual float Velo { get; protected set; } // For airplanes rarely it's different to ForwardSpeed (sideslips), for a plane at the speed where it should be forward speed is used
	// Only used for AI brakes right now
	public Vector3 Velocity { get { return ownRigid.velocity; } }
	// Only in FlightRecorder - protected, may be different in air/ground vehicles or even abstract if their positions are assigned (not only deriving, like aircraft pos which is a double)
	public virtual Vector3 Acceleration { get; protected set; }

	#region TURRET MOBILITY

	// The initial mobility state (throttle starts at 0), in the range Mobile to Immobilized
	public enum MobilityState
	{
		Mobile,
		Immobile,
		Immobilized,
		ToImmobilize = 10
	}
	public MobilityState Mobility { get; set; }
	public float AdditionalDragFactor { get; set; } // Used for turrets initial state, records the current angle's drag, prevents changes of drag based on initial turret rotation

	public bool IsBodyDestroyed { get; protected set; }
	public bool IsMostlyDestroyed { get; protected set; }
	#endregion
	#region FIRING

	public virtual float GetConsumptionRate(FuelSystem fuelSystem) { return 0.0f; }
	#endregion
	#region DESTROYED PHYSICAL VEHICLES

	// Virtual functions
	public virtual bool IsFullyDestroyed { get { return IsMostlyDestroyed; } set { IsBodyDestroyed = true; IsMostlyDestroyed = true; } }
	public virtual void ResetRigidbodyParams() { }
	public virtual void DisableProxyColliders() { }
	public virtual void SendWarningEventMessage(WarningsDisplay.WarnType warnType) { }

	// Get the type of proxy collider under the center of the object, one at the time
	public ProxyColliders CheckOnProxy()
	{
		RaycastHit rayHit;
		if (Physics.Raycast(transform.position + Vector3.up, -Vector3.up, out rayHit, 10.0f, 1 << Useful.ProxyCollidersLayer, QueryTriggerInteraction.Collide)) {
			Rigidbody rayRigid = rayHit.rigidbody;
			if (rayRigid != null)
				return rayRigid.GetComponent<ProxyColliders>();
		}
		return null;
	}

	// Optionally move to the center of a proxy collider - using the center and not the attachPoints because non-mobile structures have no rigidbody, attachPoints would ragdoll
	// Overridden only in Vehicle and AirplaneParts
	public virtual void MoveTransformToPosOnProxy(Transform transToMove, bool useLinkedInsteadOfProxy = false) { }

	// To be able to refuel/rearm at will from light vehicles' entrances (on ramps, 1 meter dist, if the y height of the vehicle is between those of the proxy and the ramp)
	// Or by the pilot, if he's in a helicopter (with equal y - be careful with sideways, maybe it's better to discard those in that case, or sometimes ramps and floors could match)
	// Note this doesn't check the CheckObstructingEntrance function: the plane could be open but stuck a bit//end outside the edge, and wouldn't qualify as refuelable
	public bool CanBeLeftHere {
		get {
			// Always true if destroyed, part of the ground already and needs to be removed (but wasn't removed because of no onwers/onOutRefuels)
			if (IsMostlyDestroyed || IsBodyDestroyed)
				return true;

			// Check every proxy - vehicles (via ramps) and helicopters (on helipads), and make sure to not repeat over the same one
			ProxyColliders prevProxy = null;
			Collider[] aroundProxies = Physics.OverlapSphere(transform.position, 20.0f, 1 << Useful.ProxyCollidersLayer);
			for (int i = aroundProxies.Length - 1; i >= 0; i--) {
				ProxyColliders crtProxy = aroundProxies[i].GetComponentInParent<ProxyColliders>();
				if (crtProxy != null && crtProxy != prevProxy) {

					// Only check proxies with an open cargo bay
					CargoBay link = crtProxy.LinkedCargoBay;
					if (link != null && link.CheckObstructingEntrance(this)) {

						// On-top exception immediately since if it's considered in but it isn't blocked, it must be the on top proxy
						if (CheckOnProxy() == crtProxy)
							return false;

						// If the entry is another vehicle, then only a hole (no ramp) is a viable opening
						if (!link.IsRampOrFlatDoorOpen(true, false, true))
							return false;
					}
					prevProxy = crtProxy;
				}
			}
			return true;
		}
	}
	#endregion
}
