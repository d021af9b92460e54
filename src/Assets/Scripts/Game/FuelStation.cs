/*
 * A ground fuel supplier that links to a receiver by hose and runs a staged transfer driven by
 * transferStep on each ExecuteFuelTransfer call. PrepTransferFuelToNearest picks a receiver, and
 * PrepTransferFuelTo lays out the hose, limits control and freezes mechanical bodies on both
 * sides. Step 0→1 plays the deploy animations. At 1 the hose is built and transfer begins, step 2
 * flows fuel until UpdateFuelFlowTransfer goes negative, and 3→4 plays the animations back before
 * FinishTransfer lets the receiver go. StopFuelTransfer jumps to stage 3 or finishes at once.
 */
using UnityEngine;


public class FuelStation : FuelSupplier
{
	public const float	CurvedHoseLength = 0.25f;

	/// <summary>
	/// Animations advance by dt / 2, so each takes 2 seconds.
	/// </summary>
	protected const float	AnimationDurationInv = 1f / 2f;
	/// <summary>
	/// Needs a planar distance of more than 2 between the hose end and the intake.
	/// </summary>
	protected const float	MinHoseLengthSq = 2f * 2f;
	

	public Transform	HoseDrum;
	public GameObject	HoseFromDrum;
	public Transform	FuelNozzle;
	public float		DistHoseAround;
	[Space(5)]
	public float		MaxRangeTransfer = 50f;

	protected FuelSystem	fuelReceiver;
	// 0 - nothing happens
	// 1 - from some moment still to 2
	// 2 - full speed
	// 3 - from some moment still to 4
	// 4 - nothing happens
	protected float			transferStep;
	

	public float MaxRangeSq
	{
		get; protected set;
	}
	public override Vector3 Position
	{
		get
		{
			return HoseDrum.position;
		}
	}
	public virtual bool DeployHoseAnim
	{
		get
		{
			return false;
		}
	}
	public Vector3 NormalHoseFrom
	{
		get; protected set;
	}
	public Vector3 NormalHoseTo
	{
		get; protected set;
	}
	public float LengthHoseFrom
	{
		get; protected set;
	}
	public float LengthHoseTo
	{
		get; protected set;
	}


	public override void ExplicitInit()
	{
		base.ExplicitInit();

		MaxRangeSq = MaxRangeTransfer * MaxRangeTransfer;
	}
	private void OnDestroy()
	{
		Useful.UseFuelingManager.DestroyHose(this, false);
	}

	public override void ExecuteFuelTransfer()
	{
		if (fuelReceiver == null)
		{
			// The receiver was lost mid-transfer, so the hose and limits are undone and the state
			// is reset.
			if (transferStep != 0)
			{
				CleanupAfterFuelTransfer();
				refuelStatus = FuelSystem.RefuelState.None;
				transferStep = 0f;
			}
			return;
		}
		if (! IsAbleToTransferFuel || (fuelReceiver.PhysSystem != null && fuelReceiver.PhysSystem.IsMostlyDestroyed))
		{
			StopFuelTransfer(true);
			return;
		}
		float dt = Time.deltaTime;
		if (transferStep < 1f)
		{
			// Example: with dt 0.02 the step grows by 0.01 per frame, reaching 1 after 100 frames.
			transferStep += dt * AnimationDurationInv;
			if (transferStep >= 1f)
			{
				transferStep = 1f;
			}
			if (DeployHoseAnim)
			{
				AnimateDeployHose(transferStep);
			}
			if (fuelReceiver.ExposeIntakeAnim)
			{
				fuelReceiver.AnimateExposeIntake(transferStep, false);
			}
		}
		else if (transferStep == 1f)
		{
			PrepareBeforeFuelTransfer();
			ChangeRefuelStatus(FuelSystem.RefuelState.GndTransferring);
			transferStep = 2f;
		}
		else if (transferStep == 2f)
		{
			if (UpdateFuelFlowTransfer(dt, fuelReceiver, fuelReceiver.RefuelRateOnGnd) < 0)
			{
				CleanupAfterFuelTransfer();
				ChangeRefuelStatus(FuelSystem.RefuelState.GndDisconnected);
				// With no animations, starting at 3.99 lets the retract stage end within a few
				// frames.
				transferStep = ! DeployHoseAnim && ! fuelReceiver.ExposeIntakeAnim ? 3.99f : 3f;
			}
		}
		else if (transferStep < 4f)
		{
			transferStep += dt * AnimationDurationInv;
			if (transferStep >= 4f)
			{
				transferStep = 4f;
			}
			// animationF runs from 1 down to 0, playing the deploy animations in reverse.
			float animationF = 4f - transferStep;
			if (DeployHoseAnim)
			{
				AnimateDeployHose(animationF);
			}
			if (fuelReceiver.ExposeIntakeAnim)
			{
				fuelReceiver.AnimateExposeIntake(animationF, false);
			}
			if (animationF == 0f)
			{
				FinishTransfer();
			}
		}
	}
	public override void StopFuelTransfer(bool immediate = false)
	{
		if (transferStep == 0f)
		{
			return;
		}
		// Below 3 the hose and limits are still in place and must be undone; at 3 or above cleanup
		// has already run.
		if (transferStep < 3f)
		{
			CleanupAfterFuelTransfer();
			transferStep = 3f;
		}
		if (immediate)
		{
			FinishTransfer();
		}
		else
		{
			ChangeRefuelStatus(FuelSystem.RefuelState.GndDisconnected);
		}
	}

	private void ChangeRefuelStatus(FuelSystem.RefuelState rs)
	{
		refuelStatus = rs;
		if (fuelReceiver != null)
		{
			fuelReceiver.ChangeRefuelStatus(rs);
		}
	}
	protected void PrepareBeforeFuelTransfer()
	{
		Useful.UseFuelingManager.ConstructHose(this, fuelReceiver);
	}
	protected void CleanupAfterFuelTransfer()
	{
		Controllable cont = GetComponent<Controllable>();
		
		if (cont != null)
		{
			if (cont.PhysSystem.IsMechanical)
			{
				cont.PhysSystem.OwnRigid.constraints = RigidbodyConstraints.None;
				cont.PhysSystem.ResetRigidbodyParams();
			}
			// Clears only the fuel-transfer bit and leaves the other limits unchanged.
			cont.Limited &= ~LimitedControl.FuelTransferring;
		}
		if (fuelReceiver != null)
		{
			cont = fuelReceiver.GetComponent<Controllable>();
			if (cont != null)
			{
				if (cont.PhysSystem.IsMechanical)
				{
					cont.PhysSystem.OwnRigid.constraints = RigidbodyConstraints.None;
					cont.PhysSystem.ResetRigidbodyParams();
				}
				cont.Limited &= ~LimitedControl.ReceivingInFlight;
			}
		}
		Useful.UseFuelingManager.DestroyHose(this, true);
	}
	protected void FinishTransfer()
    {
		if (fuelReceiver != null)
		{
			fuelReceiver.PrepRefuelFrom(null);
			fuelReceiver = null;
		}
		refuelStatus = FuelSystem.RefuelState.None;
		transferStep = 0f;
	}

	public override void PrepTransferFuelToNearest()
	{
		if (fuelReceiver != null)
		{
			return;
		}
		if (! HasEnoughFuel)
		{
			Useful.UseWarningMessage(WarningsDisplay.WarnType.NotEnoughFuel);
			return;
		}
		if (! IsAbleToTransferFuel)
		{
			Useful.UseWarningMessage(WarningsDisplay.WarnType.CantRefuelInThisState);
			return;
		}
		if (! IsSlowEnoughForFuelOperation)
		{
			Useful.UseWarningMessage(WarningsDisplay.WarnType.CantRefuelInMotion);
			return;
		}

		float		maxSqDist = MaxRangeSq;
		Vector3		hoseDrumPos = HoseDrum.position;

		FuelSystem[] fuelReceivers = Useful.UseCrtMission.GetComponentsOfMissionObjects<FuelSystem>();
		for (int i = fuelReceivers.Length - 1; i >= 0; i--)
		{
			FuelSystem	fuelTank = fuelReceivers[i];
			
			if (fuelTank == FuelSystem // we also want to prevent the fuel from being transfered from ourselves to ourselves
				|| fuelTank.IsOccupied || ! fuelTank.IsAbleToReceiveFuel || ! fuelTank.IsSlowEnoughForFuelOperation)
			{
				continue;
			}
			float sqDist = Vector3.SqrMagnitude(hoseDrumPos - fuelTank.Intake.position);
			// The first tank in range is taken, and it shrinks the search radius only if it is
			// under 99% full. Later tanks replace it only when emptier, then shrink the radius to
			// their distance.
			if (sqDist < maxSqDist)
			{
				if (fuelReceiver == null)
				{
					fuelReceiver = fuelTank;
					if (fuelTank.CrtQuantityNormalized < 0.99f)
					{
						maxSqDist = sqDist;
					}
				}
				else
				{
					if (fuelTank.CrtQuantityNormalized < fuelReceiver.CrtQuantityNormalized)
					{
						fuelReceiver = fuelTank;
						maxSqDist = sqDist;
					}
				}
			}
		}
		if (fuelReceiver == null)
		{
			Useful.UseWarningMessage(WarningsDisplay.WarnType.NothingToRefuelNear);
			return;
		}
		// A chosen tank above 99% full is not refuelled.
		if (fuelReceiver.CrtQuantityNormalized > 0.99f)
		{
			fuelReceiver = null;
			Useful.UseWarningMessage(WarningsDisplay.WarnType.NoNeedToRefuel);
		}
		else if (! PrepTransferFuelTo(fuelReceiver))
		{
			Useful.UseWarningMessage(WarningsDisplay.WarnType.CantRefuelTooClose);
        }
    }
	public override bool PrepTransferFuelTo(FuelSystem fuelReceiver)
	{
		this.fuelReceiver = fuelReceiver;
		
		if (! ChooseHoseDirections())
		{
			FinishTransfer();
			return false;
		}
		fuelReceiver.PrepRefuelFrom(this);
		
		refuelStatus = FuelSystem.RefuelState.GndPreparing;
		// Without animations the deploy stage starts at 0.75, so it lasts 0.5 s instead of 2.
		transferStep = ! DeployHoseAnim && ! fuelReceiver.ExposeIntakeAnim ? 0.75f : 0f;
		
		Controllable cont = GetComponent<Controllable>();
		if (cont != null)
		{
			cont.Limited |= LimitedControl.FuelTransferring;
			if (cont.PhysSystem.IsMechanical)
			{
				// Both sides stay frozen while the hose is attached; CleanupAfterFuelTransfer
				// releases them.
				cont.PhysSystem.OwnRigid.constraints = RigidbodyConstraints.FreezeAll;
			}
		}
		cont = fuelReceiver.GetComponent<Controllable>();
		if (cont != null)
		{
			cont.Limited |= LimitedControl.ReceivingInFlight;
			if (cont.PhysSystem.IsMechanical)
			{
				cont.PhysSystem.OwnRigid.constraints = RigidbodyConstraints.FreezeAll;
			}
		}
		return true;
	}
	protected virtual bool ChooseHoseDirections()
	{
		Transform		tr1 = HoseFromDrum.transform.GetChild(0),
						tr2 = fuelReceiver.transform;
		Vector3			p1 = Useful.GetPlanarVector(tr1.position),
						p2 = Useful.GetPlanarVector(fuelReceiver.Intake.position),
						dirHose = p2 - p1;

		// Returns false when the ends are within 2; PrepTransferFuelTo then finishes and reports
		// failure.
		if (dirHose.sqrMagnitude > MinHoseLengthSq)
		{
			// Compares the receiver side the hose arrives from with the side its intake sits on; a
			// mismatch takes the longer curved route.
			float			crvHoseSign = Mathf.Sign(Vector3.Dot(tr2.right, dirHose));
			bool			takeTheLongerCurvHoseDir = crvHoseSign != Mathf.Sign(fuelReceiver.Intake.localPosition.x);

			// param1 is 0 when the receiver is ahead of the station. Otherwise it is the side
			// sign, and the hose first runs sideways for DistHoseAround minus the curve.
			float param1 = Vector3.Dot(this.transform.forward, dirHose) > 0f ? 0 : 1;
			if(param1 != 0) {
				param1 = Mathf.Sign(Vector3.Dot(this.transform.right, dirHose));
				NormalHoseFrom = Useful.GetPlanarVector(this.transform.right) * param1;
				LengthHoseFrom = DistHoseAround - CurvedHoseLength;
			}
			if (takeTheLongerCurvHoseDir)
			{
				if (param1 == 0)
				{
					LengthHoseTo = dirHose.magnitude;
					dirHose /= LengthHoseTo;
					NormalHoseTo = dirHose;
					NormalHoseFrom = dirHose;
					// Straight case: both segments follow dirHose, each 35% of the distance minus
					// one curve length.
					LengthHoseFrom = LengthHoseTo = LengthHoseTo * 0.35f - CurvedHoseLength;
				}
				else
				{
					Vector3		posHoseBeg = p1 + NormalHoseFrom * (LengthHoseFrom + CurvedHoseLength);
					
					NormalHoseTo = p2 - posHoseBeg;
					LengthHoseTo = NormalHoseTo.magnitude;
					NormalHoseTo /= LengthHoseTo;
					// The receiver segment covers half the remaining distance from the sideways
					// segment's end.
					LengthHoseTo = (LengthHoseTo - CurvedHoseLength) * 0.5f;
				}
			}
			else
			{
				float		xHose = fuelReceiver.Intake.localPosition.x,
							sgn = Mathf.Sign(xHose);

				NormalHoseTo = Useful.GetPlanarVector(sgn * tr2.right);
				// The receiver segment sticks out from the intake by 1.5 times its lateral offset;
				// an offset of 0.8 gives 1.2 − 0.25 = 0.95.
				LengthHoseTo = sgn * xHose * 1.5f - CurvedHoseLength;

				if (param1 == 0)
				{
					Vector3		posHoseBeg = p2 - NormalHoseTo * (LengthHoseTo + CurvedHoseLength);
					
					NormalHoseFrom = posHoseBeg - p1;
					LengthHoseFrom = NormalHoseFrom.magnitude;
					NormalHoseFrom /= LengthHoseFrom;
					// The station segment covers half the remaining distance to the start of the
					// receiver segment.
					LengthHoseFrom = (LengthHoseFrom - CurvedHoseLength) * 0.5f;
				}
			}
			
			return true;
		}
		return false;
	}

	public override bool IsCloseEnough(float distSq)
	{
		return distSq <= MaxRangeSq;
	}

	public virtual void AnimateDeployHose(float f)
	{}
}
