/*
 * Turns player input from touch, tilt or input axes into VehiclePhysics.Move calls on each physics
 * step, and moves a camera target that trails ahead of the vehicle. UI controls call the Receive
 * methods, which only store values that the next FixedUpdate reads. When the state is not Active,
 * FixedUpdate brakes a moving vehicle and then disables its movement. The camRabbitSet counter
 * links Update and SetFreeLook: 0 means the follow camera still needs hooking, 1 means it tracks
 * the rabbit, -1 means free look was just requested, and -2 means free look is on.
 */
using UnityEngine;

[RequireComponent(typeof(VehiclePhysics))]
public class VehicleUserInput : Controllable {
    [Space(5f)]
    public Transform CamRabbit;

    VehiclePhysics vehiclePhys;
    Vector2 steerReceived;
    float throttleReceived;
    float brakesReceived;
    Vector3 camRabbitLocalPos;
    int camRabbitSet;

    public override ControlStatus State {
        set {
            state = value;
            if (value == ControlStatus.Active) {
                vehiclePhys.LimitSteerAngleWithSpeed = Useful.SteerDependsOnSpeed;
                vehiclePhys.EnableDisableMovement(true);
            }
            else if (value == ControlStatus.NoUserInput && vehiclePhys.CheckOnProxy() != null) {
                vehiclePhys.EnableDisableMovement(false);
            }
        }
        get { return state; }
    }

    public override Useful.EventReceivers[] WarningEventReceivers { get { return vehiclePhys.WarningEventReceivers; } }

    public bool FreeLook { get { return camRabbitSet < 0; } }

    public override void ExplicitInit() {

    }

    void Awake() {
        vehiclePhys = GetComponent<VehiclePhysics>();
        PhysSystem = vehiclePhys;

        // A state of ExternalInput set before Awake is kept; any other state starts as
        // NoUserInput.
        if (state != ControlStatus.ExternalInput) { state = ControlStatus.NoUserInput; }

        // The rabbit's starting local offset is reused every frame, with z as the distance along
        // the look direction and y as the height above the vehicle.
        camRabbitLocalPos = CamRabbit.localPosition;
    }

    protected override void Update() {
        if (state != ControlStatus.Active) {
            // Dropping 1 back to 0 makes the camera hook onto the rabbit again when control
            // resumes, while negative free-look states are left as they are.
            if (camRabbitSet > 0) { camRabbitSet = 0; }
            return;
        }

        base.Update();

        if (camRabbitSet >= 0) {
            if (camRabbitSet == 0) {
                Useful.UseFollowCams.SetTrackOther(CamRabbit, 5f, true);
                camRabbitSet = 1;
            }

            // In reverse, xSign of -1 flips both the forward axis and the steer angle, so the
            // rabbit moves behind the vehicle. Each frame it covers 0.5% of the remaining
            // distance.
            float xSign = vehiclePhys.Reverse ? -1 : 1;
            Vector3 lookDirLocal = Quaternion.AngleAxis(xSign * vehiclePhys.CrtSteerAngle * 0.75f, transform.up) * (transform.forward * xSign);
            CamRabbit.position = Vector3.Lerp(CamRabbit.position,
                                              transform.position + lookDirLocal * camRabbitLocalPos.z + transform.up * camRabbitLocalPos.y,
                                              0.005f);
        }
        else if (camRabbitSet == -1) { //just got turned off - revert to cam following the car
            Useful.UseFollowCams.SetTrackOther(null);
            camRabbitSet = -2;
        }
    }

    void FixedUpdate() {
        if (state == ControlStatus.Off || state == ControlStatus.NoPhysicsUpdate || state == ControlStatus.ExternalInput) { return; }

        float dt = Time.fixedDeltaTime;

        if (state == ControlStatus.Active) {
            float xSteer = 0f, yAccel = 0f, tBrakes = 0f;

            if (Useful.UseTouchControls) {
                if ((Useful.SteerInputType & Useful.MobileControlMethod.Circular) != 0) {
                    float steer = steerReceived.magnitude;
                    if (steer > 1e-6f) {
                        // A drag of 0.25 gives interpLength 0.5, or 0.25 when SteerSmooth squares
                        // it, so short drags turn the wheel less.
                        float interpLength = Mathf.InverseLerp(0f, 0.5f, steer);
                        if (Useful.SteerSmooth) { interpLength *= interpLength; }

                        float circularSteerAngle = Vector2.Angle(Vector2.up, steerReceived) * interpLength;
                        // Steering takes its sign from x and its size from the scaled angle over
                        // the maximum wheel angle, clamped to 0..1. For example, 90° at full
                        // length with a 180° maximum gives 0.5.
                        xSteer = Mathf.Sign(steerReceived.x) * Mathf.InverseLerp(0, Useful.GetMaxSteeringWheelAngle(), circularSteerAngle);
                    }
                }
                else {
                    xSteer = Useful.GetSteerOutput(steerReceived.x, false);
                }

                if ((Useful.SteerInputType & Useful.MobileControlMethod.Tilt) != 0 && Useful.IsTiltCalibrated) {
                    bool steerAxisFlipped = false;
                    float tiltSteer = Useful.GetSteerOutput(Useful.GetCalibratedTilt(ref steerAxisFlipped).x, true);
                    // Tilt replaces touch steering only when its magnitude is larger.
                    if (Mathf.Abs(tiltSteer) > Mathf.Abs(xSteer)) {
                        xSteer = tiltSteer;
                    }
                }

                yAccel = throttleReceived;
                tBrakes = brakesReceived;
            }
            else {
                xSteer = Useful.GetSteerOutput(steerReceived.x, false);
                if (xSteer == 0f) { xSteer = Input.GetAxis("Roll"); }
                if (xSteer == 0f) { xSteer = Input.GetAxis("Yaw"); }

                yAccel = Input.GetAxis("Pitch");
                if (yAccel == 0f) { yAccel = Input.GetAxis("Throttle"); }

                // A throttle of -0.6 becomes 0.6 brake and 0 acceleration.
                if (yAccel < 0f) {
                    tBrakes = -yAccel;
                    yAccel = 0f;
                }

                // The strongest of axis, button and pedal braking wins.
                tBrakes = Mathf.Max(Input.GetAxis("Brakes"), brakesReceived, tBrakes);
            }

            // Any of these limits forces full brakes, but steering and throttle are still passed
            // on.
            if ((Limited & (LimitedControl.Brakes | LimitedControl.Wheels | LimitedControl.ForceHalt)) != 0) { tBrakes = 1; }

            vehiclePhys.Move(dt, xSteer, yAccel, tBrakes);
        }
        else { //not controlled - check if still in control context (eg one might explode, while still being under direct control)
            float speed = vehiclePhys.CrtAbsSpeedFromWheels;
            if (speed > 2 && vehiclePhys.Mobility == PhysSystem.MobilityState.Mobile) {
                // The brake rises as speed falls, from 0 at 10 or more, through 0.5 at 6, to 1
                // near 2.
                vehiclePhys.Move(dt, 0f, 0f, Mathf.InverseLerp(10f, 2f, speed) /*bring it to a stop*/);
            }
            else { //give up on trying to control (eg continuous accel might make one flip, so given up and notify VehiclePhysics)
                // This runs once speed is 2 or lower or the vehicle is not mobile.
                vehiclePhys.EnableDisableMovement(false, dt);
                vehiclePhys.RefreshOwnProxyColliders(dt);
            }
        }
    }

    void ReceiveSteerInput(Vector2 input) {
        steerReceived = input;
    }

    public void ReceiveThrottleInput(Vector2 input) {
        throttleReceived = input.y;
    }

    void ReceiveBrakesInput(GameObject buttonObject) {
        UIButtonMessage.Trigger lastOp = UIButtonMessage.LatestRecordedOperation.GetLastOperation(buttonObject);
        if (lastOp != UIButtonMessage.Trigger.Unknown) {
            // A press sets full brakes and any other known operation sets 0. Unknown operations
            // change nothing and play no sound.
            brakesReceived = (lastOp == UIButtonMessage.Trigger.OnPress) ? 1 : 0;
            Useful.PlayClickButtonSound();
        }
    }

    void ReceiveAutoBrakesInput() {
        if (vehiclePhys.ToggleAutoBrakes()) {
            Useful.PlayClickButtonSound();
        }
    }

    void ReceiveReverseInput() {
        if (vehiclePhys.ToggleReverse()) {
            Useful.PlayClickButtonSound();
        }
    }

    /// <summary>
    /// Calls that repeat the current mode do nothing, so Update switches the camera only once per
    /// change.
    /// </summary>
    public void SetFreeLook(bool val) {
        if (val) {
            if (camRabbitSet >= 0) {
                camRabbitSet = -1;
            }
        }
        else if (camRabbitSet < 0) {
            camRabbitSet = 0;
        }
    }
}
