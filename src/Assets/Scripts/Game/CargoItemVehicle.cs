/*
 * A vehicle carried as cargo while immobilized. During drop-out it shifts its own position on the
 * proxy instead of moving its transform. The real release happens in FixedUpdate: once droppedOut
 * is set, it leaves the bay, ends immobilization, and takes the bay's drop velocity and tilt spin,
 * with an optional parachute. FixedUpdate also keeps bay membership in step with the vehicle's own
 * immobilized state.
 */
using UnityEngine;


public class CargoItemVehicle : CargoItem
{
	[Space(5)]
	public VehiclePhysics	Vehicle;
	[Space(5)]
	public Parachute		Parachute;


	public override bool IsFullyDestroyed
	{
		get
		{
			return Vehicle.IsFullyDestroyed;
		}
	}

	protected void FixedUpdate()
	{
		if (Parachute != null && CanBeAirdropped)
		{
			Parachute.UpdateState(Time.fixedDeltaTime, 0f, 0f, 0f);
		}
		if (Vehicle.Mobility == PhysSystem.MobilityState.Immobilized)
		{
			// Registers with the vehicle's bay if it is not yet listed there.
			if (InsideCargoBay == null && Vehicle.InsideCargoBay != null)
			{
				Vehicle.InsideCargoBay.AddCargoItem(this);
			}
			if (droppedOut)
			{
				CargoBay cb = InsideCargoBay;
				cb.RemoveCargoItem(this);
				Vehicle.EndImmobilized(false);
				Vehicle.OwnRigid.AddForce(cb.DropOutFullVelocity, ForceMode.VelocityChange);
				Vehicle.OwnRigid.AddTorque(-cb.Pivot.right * TiltingAngSpeedDropOut, ForceMode.VelocityChange);
				// Cleared so that the release runs only once.
				droppedOut = false;
				if (Parachute != null && CanBeAirdropped)
				{
					Parachute.Deploy();
				}
			}
		}
		else if (InsideCargoBay != null)
		{
			InsideCargoBay.RemoveCargoItem(this);
		}
    }

	public override void StartDropOut(float delay)
	{
		base.StartDropOut(delay);
		Vehicle.RemoveImmobilizedCollider();
	}
	public override bool UpdateDropOut(float dt, Vector3 dirNormal)
	{
		transferDir.y -= dt;
		if (transferDir.y > 0)
		{
			return false;
		}

		float distDelta = GetDropOutDistDelta(dt);
		CrtLongitude   -= distDelta;

		float distToMove = transferDir.z;
		if (distToMove > distDelta)
		{
			transferDir.z = distToMove - distDelta;
			Vehicle.ChangePosOnProxy(-distDelta, 0, 0);
		}
		else
		{
			float distMoved;
			if (distToMove > 0)
			{
				transferDir.z = -1f;
				distMoved = distDelta - distToMove;
				transferDir.x = distMoved;
			}
			else
			{
				distMoved = distDelta;
				transferDir.x += distMoved;
			}

			float tiltingAng = TiltingAngDropOut * distMoved / HalfLength;
			Vehicle.ChangePosOnProxy(-distDelta, -0.5f * (transferDir.x * tiltingAng + distMoved * TiltingAngDropOut) * Mathf.Deg2Rad, tiltingAng);
			
			if (transferDir.x > HalfLength)
			{
				transferDir.z = 0;
				// This only flags the drop-out; the vehicle is released on the next FixedUpdate.
				DroppedOut = true;
				SendMessage(ProxyColliders.FuncNameOnOutOfProxyParent, SendMessageOptions.DontRequireReceiver);
				return true;
			}
		}
		return false;
	}

    /// <summary>
    /// Left empty, so a vehicle is not released here when its bay is mostly destroyed.
    /// </summary>
    public override void NotifiedCargoBayMostlyDestroyed(CargoBay cargoBay)
    {
    }
}
