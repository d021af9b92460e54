/*
 * Poses a vehicle's cockpit model each frame from the vehicle's physics state: the steering wheel,
 * the pedals, the optional gear shifter and hand brake levers, and the RPM, speed and fuel
 * needles. ExplicitInit must run before Update, because it caches the VehiclePhysics cast of
 * physSystem and the reciprocals that Update multiplies by. Most parts ease toward a target angle
 * at a capped rate per frame instead of snapping to it.
 */
using UnityEngine;

public class VehicleCockpit : Cockpit {
    [Space( 8 )]
    public Transform SteeringWheel;
    [Space( 8 )]
    public Transform ThrottlePedal;
    public Transform BrakesPedal;
    [Space( 5 )]
    public Transform GearShifterLever;
    [Space( 5 )]
    public Transform HandBrakeLever;
    [Space( 5 )]
    public Transform RPMNeedle;
    [Space( 5 )]
    public Transform SpeedNeedle;
    [Space( 5 )]
    public Transform FuelNeedle;

    public float SteerMaxTurnAngle = 175;
    public Useful.ElemName SteerAxis = Useful.ElemName.Y;

    public float PedalsMaxPressedAng = -20;
    public float PedalsMaxAngSpeed = 60;

    public float GearShifterParkAngle = 20;
    public float GearShifterAngInc = 13.333f;

    public float HandBrakeOFFAngle = 90;
    public float HandBrakeONAngle = 45;

    public float RPMNeedleZeroAng = -144, RPMNeedleFullAng = 144;
    public float RPMFullVal = 4000;

    public float SpeedNeedleZeroAng = -144, SpeedNeedleFullAng = 144;
    public float SpeedFullVal = 160;

    public float FuelZeroAng = -72, FuelFullAng = 72;

    [Space( 5 )]
    public float LeversAngSpeed = 90;

    VehiclePhysics vehicle;

    float rpmFullValInv;
    float speedFullValInv;

    public override void ExplicitInit () {
        base.ExplicitInit();

        vehicle = physSystem as VehiclePhysics;

        // Reciprocals let Update scale by multiplying; a zero full value gives infinity here.
        rpmFullValInv = 1 / RPMFullVal;
        speedFullValInv = 1 / SpeedFullVal;
    }

    protected override void Update () {
        // Nothing moves while the cockpit object is inactive, so parts resume from their last
        // pose.
        if ( !CockpitTransform.gameObject.activeSelf ) {
            return;
        }

        float deltaTime = Time.deltaTime;
        // Per-frame step in degrees: 90 deg/s over 0.02 s gives 1.8, doubled for the hand brake
        // and RPM needle.
        float frameVal = LeversAngSpeed * deltaTime;

        float absSpeed = vehicle.CrtAbsSpeedFromWheels;

        // Steer
        float pos = Mathf.InverseLerp( -vehicle.MaxSteerAngle, vehicle.MaxSteerAngle, vehicle.CrtSteerAngle );
        // With MaxSteerAngle 35 and CrtSteerAngle 17.5, pos is 0.75 and the wheel turns 87.5
        // degrees.
        float ang = Mathf.Lerp( -SteerMaxTurnAngle, SteerMaxTurnAngle, pos );
        SteeringWheel.localEulerAngles = new Vector3( 0, ang, 0 );

        // Accelerate
        float val = vehicle.ThrottleInput;
        // Full throttle targets -20 degrees; MoveTowardsAngle copes with localEulerAngles wrapping
        // into 0–360.
        ang = Mathf.MoveTowardsAngle( ThrottlePedal.localEulerAngles.x, val * PedalsMaxPressedAng, PedalsMaxAngSpeed * deltaTime );
        Useful.ChangeTransformLocalEulers( ThrottlePedal, Useful.ElemName.X, ang );

        // Brakes
        val = vehicle.BrakesInput;
        ang = Mathf.MoveTowardsAngle( BrakesPedal.localEulerAngles.x, val * PedalsMaxPressedAng, PedalsMaxAngSpeed * deltaTime );
        Useful.ChangeTransformLocalEulers( BrakesPedal, Useful.ElemName.X, ang );

        if ( GearShifterLever != null ) {
            // Gear shifter
            if ( vehicle.ThrottleInput > 0 && vehicle.BrakesInput > 0 ) {
                // Throttle and brake held together give the same pose as coasting forward.
                ang = GearShifterParkAngle - 2 * GearShifterAngInc;

            } else if ( !vehicle.Reverse ) {
                // Near standstill shows park, coasting two steps down and throttling three steps
                // down: with defaults, 20, about -6.67 and -20 degrees.
                if ( absSpeed < 0.01f ) {
                    ang = GearShifterParkAngle;
                } else if ( vehicle.ThrottleInput == 0 ) {
                    ang = GearShifterParkAngle - 2 * GearShifterAngInc;
                } else {
                    ang = GearShifterParkAngle - 3 * GearShifterAngInc;
                }

            } else {
                ang = GearShifterParkAngle - GearShifterAngInc;
            }
            Useful.ChangeTransformLocalEulers( GearShifterLever, Useful.ElemName.X,
                Mathf.MoveTowardsAngle( GearShifterLever.localEulerAngles.x, ang, frameVal ) );
        }

        // The hand brake shows ON only when nearly stopped with the engine not ON.
        if ( HandBrakeLever != null ) {
            // Hand brake lever
            if ( absSpeed < 0.01f && vehicle.CrtEngineState != VehiclePhysics.EngineState.ON ) {
                ang = HandBrakeONAngle;
            } else {
                ang = HandBrakeOFFAngle;
            }
            Useful.ChangeTransformLocalEulers( HandBrakeLever, Useful.ElemName.X,
                Mathf.MoveTowardsAngle( HandBrakeLever.localEulerAngles.x, ang, frameVal * 2 ) );
        }

        // RPM needle
        ang = Mathf.Lerp( RPMNeedleZeroAng, RPMNeedleFullAng, vehicle.CrtEngineRPM * rpmFullValInv );
        // Lerp clamps, so 6000 RPM against a full value of 4000 still pins the needle at 144
        // degrees.
        ang = Mathf.MoveTowardsAngle( RPMNeedle.localEulerAngles.y, ang, frameVal * 2 );
        RPMNeedle.localEulerAngles = new Vector3( 0, ang, 0 );

        // Speed needle
        ang = Mathf.Lerp( SpeedNeedleZeroAng, SpeedNeedleFullAng, absSpeed * 3.6f * speedFullValInv );
        // The speed is scaled by 3.6 (m/s to km/h): 20 m/s is 72 km/h, 0.45 of 160, giving about
        // -14.4 degrees.
        SpeedNeedle.localEulerAngles = new Vector3( 0, ang, 0 );

        // Fuel
        ang = Mathf.Lerp( FuelZeroAng, FuelFullAng, fuelSystem.CrtQuantityNormalized );
        FuelNeedle.localEulerAngles = new Vector3( 0, ang, 0 );
    }

}
