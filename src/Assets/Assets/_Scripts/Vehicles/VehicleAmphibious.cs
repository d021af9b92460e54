using UnityEngine;

//Control for amphibious vehicles: propulsion and rudders in the water, and the animation when entering the water
public class VehicleAmphibious : VehicleFloatable
{
    [Space(5)]
    public float ViscousEffect = 0.2f;
    [Space(5)]
    public Vector3 ThrusterLocalPos;

    [Space(5)]
    public float RudderMaxAngle = 25.0f;
    public float PropMinRPM = 59.0f;
    public float PropMaxRPM = 317.0f;
    public Floatable.WaterDevice[] WaterDevices;

    [Space(5)]
    public string AnimEnterWaterClipName;

    //**********************

    private float propulsionSum;
    private float propulsionCoef;
    private float originalAngularDrag;
    private float radiusApplyForce;
    private float crtRudderAngle;
    private AnimationState animState;

    //Set on the first check below the safe depth; the engine breaks on the next check if still too deep.
    private bool dangerEngineStop;

    protected override void Awake()
    {
        base.Awake();

        if (!string.IsNullOrEmpty(AnimEnterWaterClipName)) {
            Animation anim = GetComponent<Animation>();
            if (anim != null) {
                animState = anim[AnimEnterWaterClipName];
            }
        }

        originalAngularDrag = ownRigid.angularDrag;

        radiusApplyForce = Useful.GetPlanarVector(ThrusterLocalPos).magnitude;
    }

    void Start ()
    {
        propulsionSum = 1.0f;
        propulsionCoef = 1.0f;
        foreach (Floatable.WaterDevice currDevice in WaterDevices) {
            if (currDevice.Trans.CompareTag(Useful.TagStartsOff)) {
                float component = currDevice.Fraction;
                if (currDevice.DeviceType == Floatable.WaterDeviceType.Propeller) {
                    propulsionSum -= component;
                } else if (currDevice.DeviceType == Floatable.WaterDeviceType.BowFlap) {
                    propulsionCoef -= component;
                } else {                                       
                    RudderMaxAngle -= component;
                }
                currDevice.Deactivated = true;
            }            
        }
    }

    protected override void InWaterFixedUpdate ()
    {
        float dt = Time.fixedDeltaTime;
        bool isInWater = InWater;

        //First time checking InWater status
        if (vehicle.InWater != isInWater) {
            vehicle.InWater = isInWater;

            //First time on water:
            if (isInWater) {
                ExecuteInWaterAnimation(1.0f);
            } else {
                ExecuteInWaterAnimation(-1.0f);

                //We are going out, restore the angular drag:
                ownRigid.angularDrag = originalAngularDrag;

                dangerEngineStop = false;
            }
        }

        //Update rudders (located at the end of the devices array):
        crtRudderAngle = Mathf.Lerp(crtRudderAngle, -RudderMaxAngle * vehicle.SteerInput, dt * 5.0f);
        for (int i = WaterDevices.Length - 1; i >= 0; --i) {
            Floatable.WaterDevice currDevice = WaterDevices[i];
            if (currDevice.DeviceType > Floatable.WaterDeviceType.Rudder) break;
            if (!currDevice.Deactivated) currDevice.Trans.localEulerAngles = new Vector3(0.0f, crtRudderAngle, 0.0f);
        }

        if (isInWater) {
            //Set the angular drag for simulating friction/viscosity in the water, growing with the
            //rotation speed at the thruster or the forward speed, whichever is higher.
            float totalSpeed = Mathf.Max(radiusApplyForce * Mathf.Abs(ownRigid.angularVelocity.y), Mathf.Abs(vehicle.FwdAndBackSpeed));
            ownRigid.angularDrag = Mathf.Max(originalAngularDrag, totalSpeed * ViscousEffect);

            if (vehicle.CrtEngineState == VehiclePhysics.EngineState.ON) {
                //Push from the thruster and spin the propellers.
                //The propeller rotation uses the RPM (Rotations Per Minute):
                //    RPM * 6 --> Degrees per second
                //    Dps * dt --> Degrees per frame
                float appliedThrottle = vehicle.ThrottleInput;
                if (appliedThrottle > 0.0f) {
                    float perFrameRotation = Mathf.Lerp(PropMinRPM, PropMaxRPM, appliedThrottle) * 6.0f * dt;
                    float rotateDir = 1.0f;
                    if (vehicle.Reverse) {
                        rotateDir = -1.0f;
                        appliedThrottle *= -0.5f; //half power if we are reversing
                    }

                    //Forward force on the thruster:
                    Vector3 posApplyForce = transform.TransformPoint(ThrusterLocalPos);
                    Vector3 dirForce = Quaternion.AngleAxis(crtRudderAngle, transform.up) * vehicle.Forward;

                    ownRigid.AddForceAtPosition(dirForce * vehicle.MaxAcceleration * appliedThrottle * propulsionSum * propulsionCoef, posApplyForce,
                                                ForceMode.Acceleration);

                    foreach (Floatable.WaterDevice currDevice in WaterDevices) {
                        if (currDevice.DeviceType == Floatable.WaterDeviceType.Propeller) {
                            if (!currDevice.Deactivated) {
                                Vector3 angVelocity = rotateDir * currDevice.Param * Vector3.back;
                                currDevice.Trans.Rotate(angVelocity, perFrameRotation, Space.Self);
                            }
                        } else break;
                    }
                }
            }

            //From time to time check if the engine should be damaged:
            if (timerChecks <= 0.0f) {
                //Too deep
                if (vehicle.CrtEngineState == VehiclePhysics.EngineState.ON) {
                    if (transform.position.y < (crtWaterY - DepthStopEngine)) {
                        if (!dangerEngineStop) {
                            dangerEngineStop = true;
                        } else {
                            vehicle.CrtEngineState = VehiclePhysics.EngineState.DEFECTIVE;
                        }
                    } else {
                        dangerEngineStop = false;
                    }
                }
                SinkWhenFloodDoorsOpen();

                timerChecks = TimeCheck;
            } else {
                timerChecks -= dt;
            }
        }
    }

    //Play the entering water animation forwards or backwards, in a very simple way
    private void ExecuteInWaterAnimation (float sign)
    {
        if (animState == null) return;

        float speed = animState.time;
        animState.speed = sign;
        animState.time = speed;
        if (sign < 0.0f && speed == 0.0f) {
            animState.time = animState.length;
        }
        GetComponent<Animation>().Play(AnimEnterWaterClipName);
    }

    public override void OnApplyDamageEffect (Damageable.DamageData dmgData)
    {
        //Deactivate the devices that were destroyed:
        base.OnApplyDamageEffect(dmgData);

        foreach (Floatable.WaterDevice currDevice in WaterDevices) {
            if (currDevice.Deactivated) continue;
            Transform component = currDevice.Trans;
            if (component.gameObject.layer == Useful.WrecksLayer || component.parent.gameObject.layer == Useful.WrecksLayer) {
                float affectedComponent = currDevice.Fraction;
                if (currDevice.DeviceType == Floatable.WaterDeviceType.Propeller) {
                    propulsionSum -= affectedComponent;
                } else if (currDevice.DeviceType == Floatable.WaterDeviceType.BowFlap) {
                    propulsionCoef -= affectedComponent;
                } else {                                       
                    RudderMaxAngle -= affectedComponent;
                }
                currDevice.Deactivated = true;
            }
        }
    }
}
