/*
 * Tracks a vehicle's fuel as a fraction of Capacity: Update drains it each frame by the physics
 * system's consumption rate and adds whatever ModifyFuelQuantity queued since the previous frame.
 * ExplicitInit must run first, because it fills the inverse values, the five-minute reserve and
 * the 80% figures that the other members read. RequestRefuelFromNearest finds the closest usable
 * FuelSupplier and asks it to prepare a transfer. PrepRefuelFrom and ChangeRefuelStatus set the
 * refuel state from outside, and StopRefuel passes stopping on to the chosen supplier.
 */
using UnityEngine;


public class FuelSystem : ExplicitInitBehaviour
{
	/// <summary>
	/// Every value above Destroyed (5) marks a refuel in progress, which is what IsOccupied tests.
	/// Ground states sit in the 10s and air states in the 20s.
	/// </summary>
	public enum RefuelState
	{
		None = 0,
		GndDestroyed = 1,
		AirDestroyed = 2,

		Destroyed = 5,

		GndPreparing = 10,
		GndTransferring = 11,
		GndDisconnected = 12,

		AirPreparing = 20,
		AirTransferring = 21,
		AirDisconnected = 22,
		AirFinishing = 23,

		Unknown = 127
	}


	[Space(5)]
	public PhysSystem PhysSystem;
	[Space(5)]
	public float Capacity;
	public float ConsRateIdle;
	public float ConsRateFull;
	[Space(5)]
	public Transform Intake;
	public Transform FuelDoor;
	public float AngleOpenedFuelDoor;
	public float ConsRateMaxAltCoef = 0.65f;

	public float RefuelRateOnGnd = 100f;

	/// <summary>
	/// Fill level in the range 0..1, kept as a double; Update clamps it.
	/// </summary>
	protected double crtQtyNormalized;
	/// <summary>
	/// Fraction of Capacity burned in 300 s at 81% throttle, set once in ExplicitInit.
	/// </summary>
	protected double reserveFuelFiveMinutesNormalized;

	protected float invCapacity;
	protected float invConsRateFull;

	/// <summary>
	/// Fuel added, or removed if negative, since the last Update. ModifyFuelQuantity accumulates it
	/// and Update applies it, then zeroes it.
	/// </summary>
	protected float latestModifiedFuelQty;

	protected Vector3 initialAnglesFuelDoor;

	protected float speedAt80PercentKMPS;
	protected float consRateAt80Percent;


	protected RefuelState refuelStatus;
	protected FuelSupplier fuelSupplier;


	public float CrtQuantityNormalized
	{
		get { return (float)this.crtQtyNormalized; }
		set { this.crtQtyNormalized = value; }
	}

	public float CrtQuantity
	{
		get { return (float)(Capacity * this.crtQtyNormalized); }
	}

	public float CrtQuantityMinusFiveMinReserve
	{
		get { return (float)(Capacity * (this.crtQtyNormalized - this.reserveFuelFiveMinutesNormalized)); }
	}

	public float CrtConsRateNormalized
	{
		get;
		protected set;
	}

	public bool HasTenMinReserveFuel
	{
		// True only while more than twice the five-minute reserve remains.
		get { return this.crtQtyNormalized > (2d * this.reserveFuelFiveMinutesNormalized); }
	}

	public bool IsAbleToReceiveFuel
	{
		get
		{
			if (this.Intake == null)
				return false;

			if (this.PhysSystem != null) {
				if (this.PhysSystem.IsMostlyDestroyed)
					return false;
				// A vehicle for which CheckOnProxy returns an object cannot take fuel.
				if (this.PhysSystem.TypeSystem == PhysTypeSystem.Vehicle && this.PhysSystem.CheckOnProxy() != null)
					return false;
			}
			return true;
		}
	}

	public bool IsSlowEnoughForFuelOperation
	{
		get {
			// A missing physics system always passes. Otherwise forward/back speed must be at most
			// 0.15 and ground distance under 2.
			return (
				(this.PhysSystem == null) ||
				(Mathf.Abs(this.PhysSystem.FwdAndBackSpeed) <= 0.15f && this.PhysSystem.GroundDist < 2f)
			);
		}
	}

	public bool IsOccupied
	{
		get { return this.refuelStatus > RefuelState.Destroyed; }
	}

	public RefuelState RefuelStatus
	{
		get { return this.refuelStatus; }
	}

	public bool IsStoppingRefuel
	{
		get { return this.fuelSupplier != null && this.fuelSupplier.IsStoppingFuelTransfer; }
	}

	public bool ExposeIntakeAnim
	{
		get { return this.FuelDoor != null; }
	}


	public override void ExplicitInit()
	{
		// Guard so that a repeated call does not refill the tank to full.
		if (this.initialized)
			return;

		this.crtQtyNormalized = 1.0;

		this.invCapacity = 1f / this.Capacity;
		this.invConsRateFull = 1f / this.ConsRateFull;

		// Example: ConsRateIdle 0.1, ConsRateFull 1 and Capacity 1000 give 0.1 + 0.9 * 0.6561 =
		// 0.69 per second; times 300 that is 207, so the reserve is 0.207 of the tank.
		this.reserveFuelFiveMinutesNormalized = LerpConsumptionRate(0.81f) * 300f * this.invCapacity;

		this.initialAnglesFuelDoor = (this.FuelDoor != null)? this.FuelDoor.localEulerAngles : Vector3.zero;

		// Only aircraft and vehicle physics supply a speed; any other case gives 0, which makes
		// the range estimate 0.
		var speedAt80PercentKMH =
			(this.PhysSystem == null)? 0f :
			(this.PhysSystem.TypeSystem == PhysTypeSystem.Aircraft)? ((AircraftPhysics)this.PhysSystem).InfoSpeed80PercentKMH :
			(this.PhysSystem.TypeSystem == PhysTypeSystem.Vehicle)? ((VehiclePhysics)this.PhysSystem).InfoSpeed80PercentKMH : 0f;

		// Example: 360 km/h * 0.2777778 = 100 m/s, then * 0.001 = 0.1 km/s.
		this.speedAt80PercentKMPS = speedAt80PercentKMH * 0.2777778f * 0.001f;  // KMH to MPS to KMPS
		this.consRateAt80Percent = LerpConsumptionRate(0.8f) * this.ConsRateMaxAltCoef;

		this.initialized = true;
	}

	protected virtual void Update()
	{
		if (this.PhysSystem == null)
			return;

		float dt = Time.deltaTime;

		float consFlow = (float)this.PhysSystem.GetConsumptionRate(this);
		// This frame's burn and the queued refuel are applied together and then clamped to 0..1,
		// so overfilling or overdraining is cut off.
		double qty =  this.crtQtyNormalized + (this.latestModifiedFuelQty - consFlow * dt) * this.invCapacity;
		this.crtQtyNormalized = (qty < 0.0)? 0.0 : ((qty > 1.0)? 1.0 : qty);

		// The queued amount becomes a per-second rate and is subtracted, so the reported rate is
		// net. For example, consFlow 2 with 1 unit queued over dt 0.02 gives 2 - 50 = -48, a
		// negative rate while filling. The dt check avoids dividing by a near-zero frame time.
		if (this.latestModifiedFuelQty != 0f) {
			if (dt > 1e-6f)
				consFlow -= (this.latestModifiedFuelQty / dt);
			this.latestModifiedFuelQty = 0f;
		}

		this.CrtConsRateNormalized = consFlow * this.invConsRateFull;
	}


	public float LerpConsumptionRate(float lerp)
	{
		// Squaring the input means throttle 0.5 moves only a quarter of the way from idle to full.
		return Mathf.Lerp(this.ConsRateIdle, this.ConsRateFull, lerp * lerp);
	}


	public virtual void RequestRefuelFromNearest()
	{
		if (this.fuelSupplier != null)
			return;

		if (this.CrtQuantityNormalized > 0.99f) {
			Useful.UseWarningMessage(WarningsDisplay.WarnType.NoNeedToRefuel);
			return;
		}
		if (!this.IsAbleToReceiveFuel) {
			Useful.UseWarningMessage(WarningsDisplay.WarnType.CantRefuelInThisState);
			return;
		}
		if (!this.IsSlowEnoughForFuelOperation) {
			var aircraftPhys = this.PhysSystem as AircraftPhysics;
			if (aircraftPhys != null && !aircraftPhys.IsGrounded)
				Useful.UseWarningMessage(WarningsDisplay.WarnType.CantRefuelInFlight);
			else
				Useful.UseWarningMessage(WarningsDisplay.WarnType.CantRefuelInMotion);
			return;
		}

		float shortestDistSqr = float.MaxValue;
		var posIntake = this.Intake.position;
		// Pass 0 searches the mission objects and pass 1 the manager's fuel stations.
		// shortestDistSqr carries over between passes, so the nearest supplier across both wins.
		for (int i = 0; i < 2; i++) {
			FuelSupplier[] fsToTry;
			if (i == 0)
				fsToTry = Useful.UseCrtMission.GetComponentsOfMissionObjects<FuelSupplier>();
			else
				fsToTry = Useful.UseFuelingManager.FuelStations;

			for (int j = fsToTry.Length-1; j >= 0; j--) {
				var fs = fsToTry[j];
				// Skips this system itself and any supplier that is busy, short of fuel, unable to
				// transfer or moving.
				if (fs.FuelSystem == this ||
					fs.IsOccupied ||
					!fs.HasEnoughFuel ||
					!fs.IsAbleToTransferFuel ||
					!fs.IsSlowEnoughForFuelOperation
				)
					continue;
				
				float distSqr = (posIntake - fs.Position).sqrMagnitude;
				if (distSqr < shortestDistSqr) {
					this.fuelSupplier = fs;
					shortestDistSqr = distSqr;
				}
			}
		}

		if (this.fuelSupplier == null)
			Useful.UseWarningMessage(WarningsDisplay.WarnType.NoFuelSupplierNear);
		else if (this.fuelSupplier.IsCloseEnough(shortestDistSqr)) {
			if (!this.fuelSupplier.PrepTransferFuelTo(this))
				Useful.UseWarningMessage(WarningsDisplay.WarnType.CantRefuelTooClose);
		}
		else {
			this.fuelSupplier = null;
			Useful.UseWarningMessage(WarningsDisplay.WarnType.NoFuelSupplierNear);
		}
	}

	public void PrepRefuelFrom(FuelSupplier fuelSupplier)
	{
		this.fuelSupplier = fuelSupplier;
		// A null supplier resets the status to None.
		this.refuelStatus = (fuelSupplier != null)? RefuelState.GndPreparing : RefuelState.None;
	}

	public void ModifyFuelQuantity(float fuelFlow)
	{
		this.latestModifiedFuelQty += fuelFlow;
	}

	public virtual void StopRefuel(bool immediate = false)
	{
		if (this.fuelSupplier != null)
			this.fuelSupplier.StopFuelTransfer(immediate);
	}


	public void ChangeRefuelStatus(RefuelState rs)
	{
		this.refuelStatus = rs;
	}

	public void AnimateExposeIntake(float f, bool midAir = false)
	{
		var angles = this.initialAnglesFuelDoor;
		// Only the z angle is blended from its initial value toward AngleOpenedFuelDoor: f = 0
		// leaves the door at its start angle and f = 1 opens it fully.
		angles.z = Mathf.LerpAngle(angles.z, this.AngleOpenedFuelDoor, f);
		this.FuelDoor.localEulerAngles = angles;
	}

	public float GetEstimatedMovingTime()
	{
		// Example: idle 0.1, full 1 and coefficient 0.65 give (0.1 + 0.9 * 0.64) * 0.65 = 0.44 per
		// second, so 500 units last about 1138 s; at 0.1 km/s that is about 114 km.
		return this.CrtQuantity / this.consRateAt80Percent;
	}

	public float GetEstimatedMovingRangeKM(float movingTime)
	{
		return this.speedAt80PercentKMPS * movingTime;
	}
}
