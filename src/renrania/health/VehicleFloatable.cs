/*
 * After each physics step, copies the floatable's in-water state onto the sibling VehiclePhysics.
 * Once the object sinks more than DepthStopEngine below the water surface, a running engine turns
 * DEFECTIVE.
 */
using UnityEngine;

public class VehicleFloatable : MechanicalFloatable {
    protected VehiclePhysics vehicle;
    [Space( 5 )]
    public float DepthStopEngine = 1;

    protected override void Awake () {
        base.Awake();
        vehicle = GetComponent<VehiclePhysics>();
    }

    protected override void FixedUpdate () {
        base.FixedUpdate();
        InWaterFixedUpdate();
    }

    protected virtual void InWaterFixedUpdate () {
        bool inWater = InWater;
        // The flag is written only when it changes.
        if ( vehicle.InWater != inWater ) {
            vehicle.InWater = inWater;
        }

        if ( inWater ) {
            if ( transform.position.y < crtWaterY - DepthStopEngine
                    && vehicle.CrtEngineState == VehiclePhysics.EngineState.ON ) {
                vehicle.CrtEngineState = VehiclePhysics.EngineState.DEFECTIVE;
            }
        }
    }
}
