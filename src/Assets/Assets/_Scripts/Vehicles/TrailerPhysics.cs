/*
 * Simulates a trailer rigidbody: its wheel colliders brake and roll it, its wheel models follow
 * those colliders, its bulbs mirror the tractor's lights, and its legs fold on coupling.
 * TrailerCoupling calls AttachDetach to build or remove a ConfigurableJoint to the tractor's
 * rigidbody. While attached, braking scales with the tractor's BrakesInput; detached, every
 * collider wheel brakes fully. Awake runs ExplicitInit first, because the wheel setup needs
 * ownRigid. After that, FixedUpdate updates speed, wheels and lights each physics step until the
 * trailer is mostly destroyed. Full or Back damage, or HP at zero, marks it destroyed and detaches
 * it.
 */
using UnityEngine;
using System.Collections.Generic;

//Controller for trailers:
public class TrailerPhysics : PhysSystem, IDamageReceiver
{
    public Transform PivotCoupling;

    public Collider[] SupportColliders;

    [Range(0.01f, 0.25f)]
    public float WheelsDampRotation = 0.04f;

    [Space(8)]
    //First half -> one side of the wheels, second half -> the other side. Example:
    //                               1  3
    //
    //                               2  4
    //!! Don't change the order!
    public VehiclePhysics.WheelParams[] Wheels;

    [Space(8)]
    public Vector3 SizeTrailer;
    public float SizeOffsetZ;

    public Transform CenterOfMass;
    public Vector3 InertiaTensor;

    [Space(8)]
    public Transform Legs;
    public float LegsFoldingAngSpeed = 180.0f;

    [Space(8)]
    public ParticleSystem BulbsParticles;
    public ObjectLights.BulbLight[] Bulbs;

    [Space(8)]
    public string ProxyCollidersName;

    //**********

    private const float MaxDeceleration = 10.0f;

    /// <summary>
    /// Torque given to each wheel collider at full brake; set in Awake from mass, MaxDeceleration
    /// and the average collider radius.
    /// </summary>
    private float brakingTorquePerWheel;
    /// <summary>
    /// UpdateWheels walks Wheels in two blocks of this size, one per side.
    /// </summary>
    private int halfNumWheels;
    private TrailerCoupling couplingToTractor;
    private ConfigurableJoint jointCoupling;
    /// <summary>
    /// -1 means no fold coroutine is running; AttachDetach sets 90 or 0, and FoldUnfoldLegs sets it
    /// back to -1 when it finishes.
    /// </summary>
    private float legsDestAng; //angle to fold-unfold the legs
    /// <summary>
    /// Countdown to the next bulb check; 0 forces a check on the next FixedUpdate.
    /// </summary>
    private float bulbsRefreshTimer;
    private bool bulbsOn;
    private ObjectLights tractorLights;
    private ProxyColliders ownProxyColliders;

    //Auxiliary buffer shared by all trailers for reading and writing the bulb particles when enabling/disabling lights:
    static private ParticleSystem.Particle[] bufferParticles;

    public override PhysTypeSystem TypeSystem { get { return PhysTypeSystem.Trailer; } }
    public override ProxyColliders ProxyColl { get { return ownProxyColliders; } }
    public override Vector3 Dimensions {  get { return SizeTrailer; } }
    public VehiclePhysics TractorVehicle { 
        // Null while no tractor is coupled.
        get { return couplingToTractor != null ? couplingToTractor.Vehicle : null; }
    }

    public override void ExplicitInit ()
    {
        // Awake also calls this, so the guard keeps initialization to a single pass.
        if (initialized) return;
        ownRigid = GetComponent<Rigidbody>();
        halfNumWheels = Wheels.Length / 2;
        legsDestAng = -1.0f;

        //Use only one pool for all trailers:
        if (bufferParticles == null || bufferParticles.Length < Bulbs.Length) bufferParticles = new ParticleSystem.Particle[Bulbs.Length];

        // The proxy colliders are a separate object loaded from Resources by name, which is why
        // OnDestroy destroys them explicitly.
        if (!string.IsNullOrEmpty(ProxyCollidersName)) {
            GameObject goCollis = (GameObject)Instantiate(Resources.Load(ProxyCollidersName));
            ownProxyColliders = goCollis.GetComponent<ProxyColliders>();
        }

        initialized = true;
    }

    void Awake ()
    {
        ExplicitInit();

        //Wheels without a collider take the next collider found and interpolate their position between two colliders.
        int totalWheels = Wheels.Length;
        float radius = 0.0f;
        int defWheels = 0;
        VehiclePhysics.WheelParams defWheelSrc = null;
        VehiclePhysics.WheelParams defWheelDst = null;
        // A wheel with a collider counts toward the average radius and becomes the source; the
        // next wheel with a collider becomes the destination. A wheel without one borrows the
        // destination's collider and gets LerpBetween as its model's z fraction between the source
        // and destination z. Example: source z -2, destination z 2, model z 0 gives 0.5.
        for (int i = 0; i < totalWheels; ++i) {
            VehiclePhysics.WheelParams wp = Wheels[i];
            if (wp.WCollider != null) {
                ++defWheels;
                radius += wp.WCollider.radius;
                for (int j = i + 1; j < totalWheels; ++j) {
                    if (Wheels[j].WCollider != null) {
                        defWheelDst = Wheels[j];
                        break;
                    }
                }
                defWheelSrc = wp;
            } else {
                wp.WCollider = defWheelDst.WCollider;
                wp.LerpBetween = Mathf.InverseLerp(defWheelSrc.WCollider.transform.localPosition.z, defWheelDst.WCollider.transform.localPosition.z,
                                                       wp.Model.localPosition.z);
            }
        }
        //We need the radius to calculate the brakes
        radius /= defWheels;

        // Example: mass 2000, average radius 0.5, 4 collider wheels gives 2000 × 10 × 0.5 / 4 =
        // 2500 per wheel, so the wheels together give mass × MaxDeceleration × radius.
        brakingTorquePerWheel = ownRigid.mass * MaxDeceleration * radius / defWheels;
    }

    void Start ()
    {
        ResetRigidbodyParams();

        //Emit all the light bulbs
        int totalBulbs = Bulbs.Length;
        for (int i = 0; i < totalBulbs; ++i) {
            ObjectLights.BulbLight crtBulb = Bulbs[i];
            Color bulbCol = bulbsOn ? crtBulb.Color : Useful.ChangeColorElements(crtBulb.Color, Useful.ColorElemName.A, 0.0f);
            // One particle per bulb, with a 1,000,000 s lifetime so it persists; unlit bulbs get
            // alpha 0. RefreshLightBulbs later recolors particle i from Bulbs[i].
            BulbsParticles.Emit(crtBulb.Location, Vector3.zero, crtBulb.Size, 1000000.0f, bulbCol);
        }

        if (ownProxyColliders) {
            ownProxyColliders.Init(transform, ProxyCollidersName);
        }
    }

    void OnDestroy ()
    {
        if (ownProxyColliders != null) {
            // The proxy collider object is outside this hierarchy, so it would outlive the trailer
            // otherwise.
            Destroy(ownProxyColliders.gameObject);
            ownProxyColliders = null;
        }
    }

    public void AttachDetach (TrailerCoupling coupling)
    {
        //Destroy existing joint anyway, for reconfiguring:
        if (jointCoupling != null) {
            // Any old joint is removed before a new one is built, so attach and detach both start
            // from no joint.
            Destroy(jointCoupling);
            jointCoupling = null;
        }

        // True while a fold coroutine is still running; that coroutine rereads legsDestAng, so
        // only the target changes and no second coroutine starts.
        bool previousAttached = (legsDestAng != -1.0f);
        if (coupling != null) {
            // Support colliders stay disabled while coupled and are re-enabled on detach.
            foreach (Collider collider in SupportColliders) collider.enabled = false;

            couplingToTractor = coupling;

            tractorLights = coupling.Vehicle.GetComponent<ObjectLights>();

            //Set a new configurable joint:
            jointCoupling = gameObject.AddComponent<ConfigurableJoint>();
            // Turning auto-configuration off makes the joint use the pivots' localPosition values
            // as given, the tractor's as connectedAnchor and this trailer's as anchor.
            jointCoupling.autoConfigureConnectedAnchor = false;
            jointCoupling.connectedBody = coupling.Vehicle.OwnRigid;
            jointCoupling.connectedAnchor = coupling.PivotCoupling.localPosition;
            jointCoupling.anchor = PivotCoupling.localPosition;
            jointCoupling.axis = Vector3.up;
            jointCoupling.secondaryAxis = Vector3.right;
            // Translation is locked. With axis up and secondaryAxis right, the joint's Z axis lies
            // along the forward line, so roll is locked while yaw and pitch stay free.
            jointCoupling.xMotion = jointCoupling.yMotion = jointCoupling.zMotion = ConfigurableJointMotion.Locked;
            jointCoupling.angularZMotion = ConfigurableJointMotion.Locked;
            jointCoupling.enableCollision = true;
            jointCoupling.enablePreprocessing = false;

            // 90 raises the legs while coupled; 0 lowers them again on detach.
            legsDestAng = 90.0f;
        } else {
            couplingToTractor = null;

            tractorLights = null;

            foreach (Collider collider in SupportColliders) collider.enabled = true;

            legsDestAng = 0.0f;                
        }
        ResetRigidbodyParams();

        if (!previousAttached) StartCoroutine(FoldUnfoldLegs());

        // Makes the next FixedUpdate recheck the lights against the new tractor, or switch them
        // off when detached.
        bulbsRefreshTimer = 0.0f;
    }

    void FixedUpdate ()
    {
        float deltaTimeFixed = Time.fixedDeltaTime;
        
        if (!IsMostlyDestroyed) {
            CalculateForwardSpeed();

            UpdateWheels(deltaTimeFixed);

            RefreshLightBulbs(deltaTimeFixed);
        }

        if (ownProxyColliders) {
            ownProxyColliders.Refresh(deltaTimeFixed);
        }
    }

    private void CalculateForwardSpeed ()
    {
        // Local z of the velocity is negative when rolling backwards; ForwardSpeed clamps that
        // case to 0.
        FwdAndBackSpeed = transform.InverseTransformDirection(ownRigid.velocity).z;
        ForwardSpeed = Mathf.Max(0.0f, FwdAndBackSpeed);
    }

    private void UpdateWheels (float dt)
    {
        //The forward speed matters only to determine the direction of the angle change of the wheels.
        //The rotation of each wheel model is accumulated, using either the collider rpm or the speed of the trailer, whichever is higher.
        float multForwTime = Mathf.Sign(FwdAndBackSpeed);
        float absSpeed = FwdAndBackSpeed * multForwTime;
        // With Mathf.Sign(0) being 1, a stopped trailer counts as forward. Example: 10 m/s with
        // radius 0.5 gives a speed-based rate of 0.2 × 10 × 57.3 / 0.5 ≈ 229 deg/s; collider rpm
        // 50 gives 300 deg/s, so 300 is used.
        float speedDegrees = 0.2f * absSpeed * Mathf.Rad2Deg;

        //Set driving values taken from the tractor:
        float currBrakingTorque;
        float currMotorTorque;
        if (couplingToTractor == null) {//When not attached to tractor, 'brake up':
            currBrakingTorque = brakingTorquePerWheel;
            currMotorTorque = 0.0f;
        } else {
            VehiclePhysics tractorVehiPhys = couplingToTractor.Vehicle;
            // BrakesInput scales the full per-wheel torque; at 0 the wheels roll freely apart from
            // the small motor torque.
            currBrakingTorque = tractorVehiPhys.BrakesInput * brakingTorquePerWheel;
            //A small motor torque while the tractor throttles or the trailer moves, so the wheels don't drag:
            currMotorTorque = (tractorVehiPhys.ThrottleInput != 0.0f || absSpeed > 0.01f) ? 0.2f : 0.0f;
        }

        //Each half of the wheels is processed separately:
        //1  3
        //
        //2  4
        int i = 0;
        while (i < Wheels.Length) {
            WheelCollider modelWheelColli = null;
            float deltaRotWheelDegrees = 0.0f, holdLastDeltaRot = 0.0f;
            float height = 0.0f, holdLastHei = 0.0f;

            // The inner loop advances i by halfNumWheels, so each pass of the while handles one
            // side, and the hold values restart per side.
            for (int j = i + halfNumWheels; i < j; ++i) {
                VehiclePhysics.WheelParams currWheelData = Wheels[i];
                WheelCollider currWheelCol = currWheelData.WCollider;
                Transform currWheelTransf = currWheelCol.transform;

                // Wheels that borrow a collider share its pose and rotation rate, so these are
                // computed only when the collider changes.
                if (currWheelCol != modelWheelColli) {
                    Vector3 wheelCenter;
                    Quaternion rotNotUsed;
                    currWheelCol.GetWorldPose(out wheelCenter, out rotNotUsed);

                    // Moves the model's local y to the wheel centre reported by the collider,
                    // measured along the collider's up axis, so the model follows the suspension.
                    height = currWheelTransf.localPosition.y - Vector3.Dot(currWheelTransf.position - wheelCenter, currWheelTransf.up);

                    float wSpeed = Mathf.Abs(currWheelCol.rpm) * 6.0f;
                    float ref_dist = speedDegrees / currWheelCol.radius;
                    deltaRotWheelDegrees = dt * multForwTime * (wSpeed > ref_dist ? wSpeed : ref_dist);
                    modelWheelColli = currWheelCol;
                }

                //Wheels without their own collider are interpolated between the neighbouring colliders
                float deltaRot, newHeight;
                // LerpBetween 0 marks a wheel with its own collider: only these receive torque,
                // and their values are kept for the borrowing wheels that follow.
                if (currWheelData.LerpBetween == 0.0f) {
                    currWheelCol.brakeTorque = currBrakingTorque;
                    currWheelCol.motorTorque = currMotorTorque;
                    deltaRot = holdLastDeltaRot = deltaRotWheelDegrees;
                    newHeight = holdLastHei = height;
                } else {
                    // A borrowing wheel blends the last own-collider values with its destination
                    // collider's values by its z fraction.
                    deltaRot = Mathf.LerpAngle(holdLastDeltaRot, deltaRotWheelDegrees, currWheelData.LerpBetween);
                    newHeight = Mathf.Lerp(holdLastHei, height, currWheelData.LerpBetween);
                }

                //Rotate and position the model
                currWheelData.RotAngle = Useful.ClampAngle(currWheelData.RotAngle + deltaRot, -360.0f);
                currWheelData.Model.rotation = currWheelTransf.rotation * Quaternion.Euler(currWheelData.RotAngle, 0.0f, 0.0f);
                Useful.ChangeTransformLocalPos(currWheelData.Model, Useful.ElemName.Y, newHeight);
            }
        }
    }

    private void RefreshLightBulbs (float dt)
    {
        bulbsRefreshTimer -= dt;
        //Update only 10 times per second:
        if (bulbsRefreshTimer > 0.0f) return;

        //Check tractor lights
        bool updateParts = false;
        if (tractorLights != null) {
            bool tractorLightsOn = tractorLights.LightSource.enabled;
            if (bulbsOn != tractorLightsOn) {
                bulbsOn = tractorLightsOn;
                updateParts = true;
            }
            // While coupled, the tractor's light source is polled every 0.1 s.
            bulbsRefreshTimer = 0.1f;
        } else {
            if (bulbsOn) {
                bulbsOn = false;
                updateParts = true;
            }
            // Detached, the lights go off once and checks pause until AttachDetach resets the
            // timer to 0.
            bulbsRefreshTimer = 1000000.0f;
        }

        //Only if the lights are switched off/on:
        if (updateParts) {
            // The buffer is shared by all trailers and sized in ExplicitInit to at least the
            // largest Bulbs count seen.
            int nParticles = BulbsParticles.GetParticles(bufferParticles);
            for (int i = 0; i < nParticles; ++i) {
                bufferParticles[i].color = Bulbs[i].CurrentColor(bulbsOn, null);
            }
            BulbsParticles.SetParticles(bufferParticles, nParticles);
        }
    }

    //Coroutine for folding/unfolding
    private System.Collections.IEnumerator FoldUnfoldLegs ()
    {
        float crtAng = Legs.localEulerAngles.x;
        // legsDestAng is read every frame, so a coupling change during a fold turns the legs
        // toward the new target.
        while (Mathf.Abs(crtAng - legsDestAng) > 0.01f) {
            crtAng = Mathf.MoveTowardsAngle(crtAng, legsDestAng, LegsFoldingAngSpeed * Time.deltaTime);
            Legs.localEulerAngles = new Vector3(crtAng, 0.0f, 0.0f);
            yield return 0;
        }
        // Signals AttachDetach that the next change must start a new coroutine.
        legsDestAng = -1.0f;
    }

    //Besides the center of mass and inertia, the damping rate of the wheels is set here.
    public override void ResetRigidbodyParams ()
    {
        ownRigid.centerOfMass = CenterOfMass.localPosition;
        ownRigid.inertiaTensorRotation = Quaternion.LookRotation(Vector3.forward);
        // InertiaTensor is per unit mass, so the tensor scales with the rigidbody mass;
        // LookRotation(forward) is the identity rotation.
        ownRigid.inertiaTensor = InertiaTensor * ownRigid.mass;

        // Borrowing wheels point at a shared collider, which is then simply set again.
        foreach (VehiclePhysics.WheelParams wp in Wheels) { wp.WCollider.wheelDampingRate = WheelsDampRotation; }
    }

    public void ApplyDamage (Damageable.DamageData dmgData)
    {
        //Full or back damage, or no hit points left, destroys the trailer
        Damageable.DamageType dmgType = dmgData.DamageType;
        // Any one of these three conditions is enough; other damage leaves the trailer coupled.
        if (dmgType == Damageable.DamageType.Full || dmgType == Damageable.DamageType.Back || dmgData.HPRemaining <= 0.0f) {
            IsFullyDestroyed = true;

            //Detach naturally
            if (couplingToTractor != null) couplingToTractor.Detach();

            DisableProxyColliders();            
        }
    }

    public void OnApplyDamageEffect (Damageable.DamageData dmgData)
    {
        ApplyDamage(dmgData);
    }

    public override void DisableProxyColliders ()
    {
        if (ownProxyColliders != null) ownProxyColliders.DisableWhenDamaged();
    }
}
