/*
 * Base for fuel sources that feed a FuelSystem receiver. Update calls the subclass's
 * ExecuteFuelTransfer every frame, and subclasses meter each step through UpdateFuelFlowTransfer.
 * Without an own FuelSystem, the supplier acts as effectively unlimited: 1,000,000 units are
 * transferable, and the reserve and speed checks pass.
 */
using UnityEngine;

public abstract class FuelSupplier : ExplicitInitBehaviour {
	[Space(5)]
	public FuelSystem FuelSystem;
	[Space(5)]
	public float TransferRate;

	protected FuelSystem.RefuelState refuelStatus;

	public float CrtFuelQtyCanTransfer { get { return FuelSystem != null ? FuelSystem.CrtQuantityMinusFiveMinReserve : 1000000f; } }
	/// <summary>
	/// Relies on the enum's numeric order: any state above Destroyed counts as occupied.
	/// </summary>
	public bool IsOccupied { get { return refuelStatus > FuelSystem.RefuelState.Destroyed; } }
	public bool IsStoppingFuelTransfer { get { return refuelStatus == FuelSystem.RefuelState.GndDisconnected; } }
	public bool HasEnoughFuel { get { return FuelSystem != null ? FuelSystem.HasTenMinReserveFuel : true; } }
	public bool IsSlowEnoughForFuelOperation { get { return FuelSystem != null ? FuelSystem.IsSlowEnoughForFuelOperation : true; } }
	public virtual bool IsAbleToTransferFuel { get { return true; } }
	public virtual Vector3 Position { get { return gameObject.transform.position; } }
	public FuelSystem.RefuelState RefuelStatus { get {  return refuelStatus; } }

	public override void ExplicitInit() {
		initialized = true;
	}

	private void Update() {
		ExecuteFuelTransfer();
	}

    public virtual bool PrepTransferFuelTo(FuelSystem fuelReceiver) {
        return true;
    }
	public abstract void ExecuteFuelTransfer();

    public abstract void StopFuelTransfer(bool immediate = false);

    public abstract void PrepTransferFuelToNearest();

	/// <summary>
	/// Returns 1 for a normal flow, -2 when limited by the supplier's fuel, and -1 when the
	/// receiver is full; the receiver check runs last and wins when both limit. With rates 10 and 5
	/// and dt 0.1, the step is 0.5. Supplier fuel of 0.3 cuts it to 0.3 (-2), and receiver space of
	/// 0.2 cuts it further to 0.2 (-1).
	/// </summary>
	protected int UpdateFuelFlowTransfer(float dt, FuelSystem fuelReceiver, float receiverFuelRate) {
		int retVal = 1;
		float selfFuelQty = CrtFuelQtyCanTransfer;
		float receiverFuelQty = fuelReceiver.Capacity - fuelReceiver.CrtQuantity;
		float fuelTransfer = Mathf.Min(TransferRate, receiverFuelRate) * dt;
		if (fuelTransfer > selfFuelQty) {
			fuelTransfer = selfFuelQty;
			retVal = -2;
		}
		if (fuelTransfer > receiverFuelQty) {
			fuelTransfer = receiverFuelQty;
			retVal = -1;
		}
		if (fuelTransfer > 0f) {
            // With no own FuelSystem, fuel is added to the receiver without being deducted
            // anywhere.
            if (FuelSystem != null) {
			    FuelSystem.ModifyFuelQuantity(-fuelTransfer);
            }
			fuelReceiver.ModifyFuelQuantity(fuelTransfer);
		}
		return retVal;
	}

    public virtual bool IsCloseEnough(float distSq) {
        return true;
    }
}
