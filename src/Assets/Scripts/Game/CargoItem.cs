/*
 * Cargo that can slide into a slot or drop out of a cargo bay. StartTransfer stores the
 * destination in world-container coordinates and makes the body kinematic, then UpdateTransfer is
 * called each step until it returns true. StartDropOut packs a delay and a slide distance into
 * transferDir. UpdateDropOut then slides the item backwards, tips it about the bay's pivot, and
 * hands it to physics once it has tipped past half its length. A Rigidbody added here is kept in
 * tempRigidBody and destroyed when the transfer ends.
 */
using UnityEngine;


public class CargoItem : MonoBehaviour
{
    /// <summary>
    /// Both speeds are given in km/h and converted to m/s: 10 gives about 2.78 and 30 gives about
    /// 8.33.
    /// </summary>
    public const float	SpeedDropStartMin = 10f / 3.6f;
	public const float	SpeedDropOut = 30f / 3.6f;

	public bool		CanBeJettisoned = true;
	public float	HalfLength,
					HalfWidth;
	[Space(5)]
	public bool		CanBeAirdropped;
	[Space(5)]
	public Transform HookLocator;
	public Transform[] RopeLocators;
	public float	Inertia = 4f;
	public float	TiltingAngDropOut = 40f;
	
	protected Vector3?	transferDest;
    protected Vector3	transferDir;
	protected bool		droppedOut;

	protected Rigidbody	tempRigidBody;
	

	public float Length
	{
		get
		{
			return HalfLength + HalfLength;
		}
	}

	public bool InTransfer
	{
		get
		{
			return transferDest.HasValue;
		}
	}
	public bool InDropOut
	{
		get
		{
			// transferDir.z stays nonzero for the whole drop-out, -1 while tilting, and is set to
			// 0 on release.
			return transferDir.z != 0 && ! transferDest.HasValue;
		}
	}

	public float CrtLongitude { get; set; }
	public float CrtLatitude  { get; set; }
	public float CrtRow
	{
		get
		{
			float sign = Mathf.Sign(CrtLatitude);
			// Returns 0 while |latitude| ≤ HalfWidth, otherwise the sign of the latitude; latitude
			// -1.5 with HalfWidth 1 gives -1.
			return sign * CrtLatitude - HalfWidth <= 0 ? 0 : sign;
		}
	}
	public CargoBay InsideCargoBay  { get; set; }
	public bool DroppableFromCargoBay
	{
		get
		{
			CargoBay cb = InsideCargoBay;
			if (cb == null)
			{
				return false;
			}
			// Airdrops are only possible from bays on aircraft.
			return CanBeAirdropped && cb.PhysSystem.TypeSystem == PhysTypeSystem.Aircraft;
		}
	}

	protected virtual bool DroppedOut
	{
		set
		{
			droppedOut = value;
		}
	}
	protected float TiltingAngSpeedDropOut
	{
		get
		{
			// Example: SpeedDropOut 8.33, HalfLength 2 and 40° give 40 × 4.17 × 0.01745, about 2.9
			// rad/s, matching the tilt rate UpdateDropOut applies.
			float speedToAngFactor = SpeedDropOut / HalfLength;
			return TiltingAngDropOut * speedToAngFactor * Mathf.Deg2Rad;
		}
	}

	public virtual bool IsFullyDestroyed
	{
		get
		{
			return false;
		}
	}


	public void StartTransfer(Vector3 transferDest, Vector3 transferDir)
	{
		// The destination is kept in world-container coordinates and converted back to world space
		// on every update.
		this.transferDest = Useful.UseWorldContainer.ConvertToWorldCont(transferDest);
		this.transferDir  = transferDir;
		
		Rigidbody rb = GetComponent<Rigidbody>();
		if (rb == null)
		{
			rb = gameObject.AddComponent<Rigidbody>();
			rb.interpolation = RigidbodyInterpolation.Interpolate;
			tempRigidBody = rb;
		}
		rb.isKinematic = true;
		rb.useGravity  = false;
	}
	public bool UpdateTransfer(float maxDistDelta)
	{
		Vector3 newPos, trgPos;
		float dist;

		if (! transferDest.HasValue)
		{
 			return true;
		}
		trgPos = Useful.UseWorldContainer.ConvertToWorldSpace(transferDest.Value);
		newPos = Vector3.MoveTowards(transform.position, trgPos, maxDistDelta);
		dist = (trgPos - newPos).magnitude;
		// Once within 1 mm the item snaps to the target and ends the transfer.
		if (dist > 1e-3f)
		{
			transform.position = newPos;

			// The lerp factor grows as the remaining distance shrinks, so the facing reaches
			// transferDir near arrival.
			Vector3 newDir = Vector3.Lerp(transform.forward, transferDir, maxDistDelta / dist);
			transform.rotation = Quaternion.LookRotation(newDir);
		}
		else
		{
			transform.position = trgPos;
			transform.rotation = Quaternion.LookRotation(transferDir);

			transferDest = null;
			transferDir  = Vector3.zero;
			if (tempRigidBody != null)
			{
				Destroy(tempRigidBody);
				tempRigidBody = null;
			}
			return true;
		}
		return false;
	}

	public virtual void StartDropOut(float delay)
    {
		CargoBay cb = InsideCargoBay;
		if (cb == null)
		{
			return;
		}

		// z is the distance to slide before tilting starts.
		transferDir.z = cb.GetDropOutDistance(this);
		transferDir.y = delay;
		transferDir.x = 0f; // dist rot moved backwards
	}
	// x - dist rot backwards
	// y - delay
	// z - dist still to move backwards
	public virtual bool UpdateDropOut(float dt, Vector3 dirNormal)
    {
		// The delay counts down first, and nothing moves until it runs out.
		transferDir.y -= dt;
		if (transferDir.y > 0)
		{
			return false;
		}

		float distDelta = GetDropOutDistDelta(dt);
		transform.position += dirNormal * distDelta;
		CrtLongitude       -= distDelta;

		float distToMove = transferDir.z;
		if (distToMove > distDelta)
		{
			transferDir.z = distToMove - distDelta;
		}
		else
		{
			float distMoved;
			if (distToMove > 0)
			{
				// z = -1 marks the slide as finished, so later steps add the whole delta to x.
				transferDir.z = -1f;
				// Example: 0.1 left to slide with a 0.3 delta puts the 0.2 overshoot into x.
				distMoved = distDelta - distToMove;
				transferDir.x = distMoved;
			}
			else
			{
				distMoved = distDelta;
				transferDir.x += distMoved;
			}

			CargoBay cb = InsideCargoBay;
			// Tilts TiltingAngDropOut degrees per HalfLength of travel past the slide.
			transform.Rotate(-cb.Pivot.right, TiltingAngDropOut * distMoved / HalfLength);

			// Release happens when the tipping travel exceeds half the item's length.
			if (transferDir.x > HalfLength)
			{
				transferDir.z = 0;
				cb.RemoveCargoItem(this);
				SetRigidOutOfCargoBay(cb, true);
				SendMessage(ProxyColliders.FuncNameOnOutOfProxyParent, SendMessageOptions.DontRequireReceiver);
				DroppedOut = true;
				return true;
			}
		}
		return false;
	}

	protected float GetDropOutDistDelta(float dt)
	{
		return dt * SpeedDropOut;
	}

	private void SetRigidOutOfCargoBay(CargoBay cargoBay, bool whenDroppingOut)
	{
		Rigidbody rb = GetComponent<Rigidbody>();
		if (rb == null)
		{
			rb = gameObject.AddComponent<Rigidbody>();
			tempRigidBody = rb;
			rb.inertiaTensor = Vector3.one * Inertia;
			rb.interpolation = RigidbodyInterpolation.Interpolate;
		}
		rb.isKinematic = false;
		rb.useGravity  = true;
		if (whenDroppingOut)
		{
			rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
			// The item leaves with the bay's drop velocity and a spin matching the tilt rate it
			// had in the bay.
			rb.velocity = cargoBay.DropOutFullVelocity;
			rb.AddTorque(-cargoBay.Pivot.right * TiltingAngSpeedDropOut, ForceMode.VelocityChange);
		}
		else
		{
			rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
			rb.velocity = cargoBay.PhysSystem.Velocity;
		}
	}

	/// <summary>
	/// Clears any transfer or drop-out state and releases the item with the carrier's velocity.
	/// </summary>
	public virtual void NotifiedCargoBayMostlyDestroyed(CargoBay cargoBay)
    {
		if (InsideCargoBay == cargoBay)
		{
			transferDest = null;
			transferDir  = Vector3.zero;
			cargoBay.RemoveCargoItem(this);
			SetRigidOutOfCargoBay(cargoBay, false);
		}
	}
}
