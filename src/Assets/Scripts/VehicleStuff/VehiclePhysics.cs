/*
 * Drives a wheeled rigidbody each physics step and manages whether it is mobile, resting, or
 * carried on another object's proxy colliders. Move clamps the inputs, then in order measures
 * forward speed and acceleration, eases the steering angle toward a target, applies optional
 * automatic speed braking, pushes motor, brake and steer values into the wheel colliders while
 * animating the wheel models, adds speed-dependent drag, and refreshes its own proxy colliders.
 * Awake derives per-wheel torques, average wheel radius and wheel base from the wheel list once,
 * after ExplicitInit has fetched the rigidbody. SetImmobilized and EndImmobilized switch the
 * rigidbody between a kinematic pose stored in proxy space and normal physics. Damage and fuel
 * calls change the engine state, which gates drive torque and the engine sound.
 */
using System;
using UnityEngine;

/// <summary>
/// Main physic manager for the vehicle. Applies stresses and damage to rigidbody; handles
/// immobilized and proxy colliders relative to the vehicle.
/// </summary>
public class VehiclePhysics : PhysSystem, IDamageReceiver
{
	[Serializable]
	public sealed class WheelParams
	{
		public Transform Model;
		public WheelCollider WCollider; // Find out the closest WCollider, if this is null
		public bool Steerable;
		public bool Motor;
		[HideInInspector]
		public float RotAngle;
		[HideInInspector]
		public float LerpBetween;
	}

	/// <summary>
	/// Only ON lets UpdateWheels apply motor torque and lets Update drive the engine sound; once
	/// DEFECTIVE the setter ignores any further change.
	/// </summary>
	public enum EngineState
	{
		OFF = 0,
		ON = 1,
		NOFUEL = 10,
		DEFECTIVE = 100
	}

	// Fields set in the Unity editor ------------------------------
	[Space(8)]
	public WheelParams[] Wheels;
	/// <summary>
	/// Reference for the wheel base and for steering: each steerable wheel's angle scales with its
	/// z distance from this value.
	/// </summary>
	public float FixedAxleLocalZ; // The local z-position of the fixed axle
	public bool LimitSteerAngleWithSpeed;
	
	[Space(8)]
	public Vector3 SizeVehicle;
	public float SizeOffsetZ;
	public float GroundClearance;
	public Transform CenterOfMass; // used to set rigidbody
	public Vector3 InertiaTensor;
	
	[Space(8)]
	public AudioClip EngineClip;
	
	[Space(8)]
	public Useful.EventReceivers[] WarningEventReceivers;
	
	[Space(5)]
	public string ProxyCollidersName; // Resources location and template of our proxy collider

	[Space(8)]
	public float DebugSpeed;
	public float DebugAcceleration;
	public float DebugOther;
	
	// Script variables ---------------------------------------------
	private float motorTorquePerWheel, brakingTorquePerWheel;
	
	private float crtSteerAngle; // degrees, smoothly updated
	
	private EngineState crtEngineState;
	
	private float wheelBase; // Length between axles
	/// <summary>
	/// Cached 1 / wheelBase, used to scale wheel angles in UpdateWheels.
	/// </summary>
	private float wheelBaseInv;
	/// <summary>
	/// Squared speeds in m/s: drive torque fades from full at highSpeedSqMS to zero at
	/// maxSpeedSqMS, and above maxSpeedSqMS extra drag applies.
	/// </summary>
	private float highSpeedSqMS;
	private float maxSpeedSqMS;
	/// <summary>
	/// UpdateWheels walks the Wheels array in consecutive groups of this many entries; each group
	/// shares the steering factor computed from its first wheel. Integer division, so 4 or 5 wheels
	/// both give 2.
	/// </summary>
	private int halfNumWheels;
	private float radWheels; // average radius of the wheel colliders
	
	[Space(4)]
	public float MaxSpeed = 120f; // in km/h
	public float MaxAcceleration = 7; // in m/s2
	public float MaxDeceleration = 10f; // in m/s2
	/// <summary>
	/// Maximum change of ThrottleInput per Move call, not scaled by dt: from 0 a full press reads
	/// 0.7, then 1 on the next call.
	/// </summary>
	public float ThrottleChangeRate = 0.7f;

	[Range(0.01f, 0.25f)]
	public float WheelsDampRotation = 0.1f;
	
	[Range(30f, 50f)]
	public float MaxSteerAngle = 45f;
	public float ChangeSteerAngleRate = 120f; // rate the steering angle changes (degrees / s)
	/// <summary>
	/// Used both to shrink the steering target at speed and to derive GetSpeedLimitForSteer.
	/// </summary>
	public float LimitCentrifugalAcceleration = 6f; // in m/s2

	[Space(8)]
	public float AutoSpeedMin = 5f;
	public float AutoSpeedMax = 200f;
	
	public float InfoSpeed80PercentKMH = 110f;
	/// <summary>
	/// In km/h, converted to m/s in ExplicitInit and used to derive dragTerminalVelo.
	/// </summary>
	public float TerminalVelocity = 700f;

	[Range(0f, 1f)]
	public float EngineMinVolume = 0.1f;
	[Range(0f, 1f)]
	public float EngineMaxVolume = 0.5f;
	[Range(0.1f, 1f)]
	public float EngineMinPitch = 0.4f;
	[Range(0.5f, 1.5f)]
	public float EngineMaxPitch = 0.9f;
	
	[Space(5)]
	public float EngineRPMIdle = 650f;
	public float EngineRPMMax = 3800f;

	// Properties ---------------------------------------------------
	public override PhysTypeSystem TypeSystem { get { return PhysTypeSystem.Vehicle; } }
	public override ProxyColliders ProxyColl { get { return ownProxyColliders; } } // is exposed
	private ProxyColliders ownProxyColliders;
	/// <summary>
	/// Set while immobilized on another object's proxy colliders; cleared in EndImmobilized.
	/// </summary>
	public override ProxyColliders IsOnProxyCollider { get { return proxyParent; } }
	private ProxyColliders proxyParent;
	/// <summary>
	/// Pose relative to proxyParent captured in SetImmobilized, edited by ChangePosOnProxy and
	/// reapplied by MoveTransformToPosOnProxy.
	/// </summary>
	private Vector3 posOnProxyLocal;
	private Vector3 forwardProxyLocal;
	private Vector3 upProxyLocal; // pos and rot

	public float MaxSpeedMS { get { return MaxSpeed * Useful.KMHtoMS; } }
	public override Vector3 Dimensions { get { return SizeVehicle; } }
	
	/// <summary>
	/// The getter ignores the base value and derives it from IsMostlyDestroyed and IsBodyDestroyed;
	/// writes go to the base.
	/// </summary>
	public override bool IsFullyDestroyed
	{
		get { return IsMostlyDestroyed && IsBodyDestroyed; }
		set { base.IsFullyDestroyed = value; }
	}

	public bool Reverse { get; set; }
	
	/// <summary>
	/// Gravity / TerminalVelocity³; times squared speed it gives a drag whose deceleration (drag ×
	/// speed) roughly equals gravity at TerminalVelocity.
	/// </summary>
	private float dragTerminalVelo;

	/// <summary>
	/// Reports 0 when auto braking is off, otherwise 1, 2 or 4.
	/// </summary>
	public int AutoBrakes { get { return Mathf.Abs(wantedSpeedRateSign); } }
	/// <summary>
	/// 0 disables auto braking. 1 means below target, -1 just reached it, -2 braking down to it;
	/// AutoSpeedBrakes doubles it while coasting above 0.1 m/s, and only its sign is read on the
	/// next call.
	/// </summary>
	private int wantedSpeedRateSign;

	public float SteerInput { get; private set; }
	
	public float ThrottleInput { get; private set; }
	public float BrakesInput { get; private set; }

	/// <summary>
	/// Average absolute spin in degrees per second over distinct colliders, rebuilt by
	/// UpdateWheels.
	/// </summary>
	public float CrtAbsWheelsAngSpeed { get; private set; }
	/// <summary>
	/// Equals the body's absolute forward speed once the wheels spin faster than 90 deg/s, else 0;
	/// feeds the engine sound.
	/// </summary>
	public float CrtAbsSpeedFromWheels { get; private set; } // m / sec
	public float CrtSteerAngle { get { return crtSteerAngle; } }
	
	/// <summary>
	/// Any state other than ON mutes the engine sound; Update raises the volume again only while
	/// ON.
	/// </summary>
	public EngineState CrtEngineState
	{
		get { return crtEngineState; }
		set
		{
			// Once defective, ignore setting any other state
			if (crtEngineState != value && crtEngineState != EngineState.DEFECTIVE)
			{
				crtEngineState = value;
				if (value != EngineState.ON)
				{
					Useful.ChangeSoundSourceVolumeSelf(engineSoundSource, 0f);
				}
			}
		}
	}
	
	public float CrtEngineRPMNormalized { get; private set; }
	
	/// <summary>
	/// With the defaults, a normalized value of 0.5 gives 650 + 0.5 × (3800 − 650) = 2225.
	/// </summary>
	public float CrtEngineRPM
	{
		get
		{
			if (crtEngineState != EngineState.ON)
			{
				return 0;
			}
			
			return Mathf.Lerp(EngineRPMIdle, EngineRPMMax, CrtEngineRPMNormalized);
		}
	}

	public bool CanBeDrivenOnProxy
	{
		get
		{
			// Off any proxy, or when the carrier moves slower than 10 m/s (squared speed 100).
			return proxyParent == null || proxyParent.LinkedRigid.velocity.sqrMagnitude < 100;
		}
	}
	
	// Exiting the cargobay has some limitations like size of ramp/flatbed door
	public bool CanExitCargoBay
	{
		get
		{
			CargoBay cb = InsideCargoBay;
			// Not being inside any cargo bay also allows exit.
			return !cb || cb.IsRampOrFlatDoorOpen(true, true, true);
		}
	}
	
	/// <summary>
	/// Null off a proxy; a proxy may also have no linked cargo bay.
	/// </summary>
	public CargoBay InsideCargoBay { get { return proxyParent != null ? proxyParent.LinkedCargoBay : null; } }

	// Unity methods ------------------------------------------------
	public override void ExplicitInit()
	{
		// The guard lets Awake and outside callers both invoke this; the in-place km/h conversions
		// below must run only once.
		if (initialized)
		{
			return;
		}
		
		ownRigid = GetComponent<Rigidbody>();
		
		// E.g. MaxSpeed 120 km/h = 33.3 m/s: high threshold (0.85 × 33.3)² ≈ 803, max threshold
		// (1.15 × 33.3)² ≈ 1469.
		highSpeedSqMS = Mathf.Pow(0.85f * MaxSpeed * Useful.KMHtoMS, 2f); // huge speed, lose some torque
		maxSpeedSqMS = Mathf.Pow(1.15f * MaxSpeed * Useful.KMHtoMS, 2f); // max speed
		halfNumWheels = Wheels.Length / 2;
		
		// Converts to m/s
		AutoSpeedMin *= Useful.KMHtoMS;
		AutoSpeedMax *= Useful.KMHtoMS;
		TerminalVelocity *= Useful.KMHtoMS;
		
		dragTerminalVelo = Useful.Gravity / Mathf.Pow(TerminalVelocity, 3f);
		
		// The loaded proxy prefab is a separate scene object owned by this vehicle and destroyed
		// in OnDestroy; its Init runs later in Start.
		if (!string.IsNullOrEmpty(ProxyCollidersName))
		{
			GameObject loadedProxy =
				(GameObject) Instantiate(Resources.Load(ProxyCollidersName));
			ownProxyColliders = loadedProxy.GetComponent<ProxyColliders>();
		}
		
		initialized = true;
	}

	void Awake()
	{
		ExplicitInit();
		radWheels = 0f;
		
		int numWheels = Wheels.Length;
		int countDriveWheels = 0, countAllWheels = 0;
		float maxWCLocZ = float.MinValue;
		WheelParams validWP = null, lastValidWP = null;
		
		// Real colliders add to the radius sum, the drive and total counts and the frontmost z;
		// colliderless wheels borrow a neighbour.
		for (int i = 0; i < numWheels; i++)
		{
			WheelParams w = Wheels[i];
			
			if (w.WCollider != null)
			{
				if (w.Motor)
				{
					countDriveWheels++;
				}
					
				countAllWheels++;
				
				radWheels += w.WCollider.radius;
				
				float localWCZ = w.WCollider.transform.localPosition.z;
				if (maxWCLocZ < localWCZ)
				{
					maxWCLocZ = localWCZ;
				}
				
				// Look ahead for the next wheel with its own collider; if none follows, the
				// previous value is kept.
				for (int j = i + 1; j < numWheels; j++)
				{
					if (Wheels[j].WCollider != null)
					{
						lastValidWP = Wheels[j];
						break;
					}
				}
				
				validWP = w;
			}
			else
			{
				// Needs a real wheel before this one and one after it. E.g. previous collider at
				// z=1, next at z=-1, model at z=0 gives LerpBetween 0.5.
				w.WCollider = lastValidWP.WCollider;
				w.LerpBetween = Mathf.InverseLerp(validWP.WCollider.transform.localPosition.z,
					lastValidWP.WCollider.transform.localPosition.z, w.Model.localPosition.z);
			}
		}
		
		radWheels /= countAllWheels;
		// Torque so the drive wheels together give MaxAcceleration: 1500 kg, 7 m/s², radius 0.4
		// and two drive wheels give 2100 N·m each. Braking is spread over all real wheels.
		motorTorquePerWheel = ownRigid.mass * MaxAcceleration * radWheels / countDriveWheels;
		brakingTorquePerWheel = ownRigid.mass * MaxDeceleration * radWheels / countAllWheels;

		// Distance from the fixed axle to the frontmost collider.
		wheelBase = maxWCLocZ - FixedAxleLocalZ;
		wheelBaseInv = 1f / wheelBase;
		// wantedSpeedRateSign starts at 0, so this toggle turns auto braking on at spawn.
		ToggleAutoBrakes(); // cf VhControls
	}

	private AudioSource engineSoundSource;
	private Useful.EventReceivers evReceiverCamPos;

	void Start()
	{
		// Main camera moves call MaintainPosOnMainCamMoved by name; the receiver is removed in
		// OnDestroy.
		evReceiverCamPos = Useful.UseFollowCams
			.AddEventReceiver(1, gameObject, "MaintainPosOnMainCamMoved");
		engineSoundSource = Useful.AddSoundEffect(gameObject, EngineClip,
			true, 0f, 1f, false, -99f, 0f, 10f, 100f);
		engineSoundSource.Play();
		
		ResetRigidbodyParams();
		
		if (ownProxyColliders)
		{
			ownProxyColliders.Init(transform, ProxyCollidersName);
		}
		
		// A vehicle placed as ToImmobilize goes through SetImmobilized and may attach to a proxy
		// beneath it.
		if (Mobility == MobilityState.ToImmobilize)
		{
			EnableDisableMovement(false, 0f); // initial immobilized on ground
		}
	}

	void OnDestroy()
	{
		Useful.UseFollowCams.RemoveEventReceiver(1, evReceiverCamPos);
		Useful.RemoveSoundSource(engineSoundSource);
		
		if (ownProxyColliders != null)
		{
			Destroy(ownProxyColliders.gameObject);
			ownProxyColliders = null;
		}
	}
	
	void Update()
	{
		if (crtEngineState == EngineState.ON)
		{
			float crtSpeedKMH = CrtAbsSpeedFromWheels * Useful.MStoKMH;
			float spdPerMax = Mathf.InverseLerp(0f, MaxSpeed, crtSpeedKMH);
			float absThrottleInput = Mathf.Abs(ThrottleInput);
			// Mixes throttle with speed: full throttle at standstill gives 0.5, at MaxSpeed gives
			// 1, and zero throttle gives 0 at any speed.
			float leverPos = absThrottleInput * (1f + spdPerMax) * 0.5f;
			engineSoundSource.pitch = Mathf.Lerp(EngineMinPitch, EngineMaxPitch, leverPos);
			Useful.ChangeSoundSourceVolumeSelf(engineSoundSource,
				Mathf.Lerp(EngineMinVolume, EngineMaxVolume, leverPos));
			CrtEngineRPMNormalized = leverPos;
			
			DebugSpeed = crtSpeedKMH;
			DebugAcceleration = Acceleration.z;
		}
	}

	// Public methods ---------------------------------------------------------
	public void Move(float dt, float steerInput, float throttleInput, float brakesInput)
	{
		// Set the movement data + add some inertia in forward/backward movement
		SteerInput = Mathf.Clamp(steerInput, -1f, 1f);
		// The MoveTowards step is per call, not per second.
		ThrottleInput = Mathf.MoveTowards(ThrottleInput, Mathf.Clamp(throttleInput, -1f, 1f),
				ThrottleChangeRate);

		BrakesInput = Mathf.Clamp01(brakesInput);

		// Runs first because steering limits, auto brakes and wheel torques all read
		// FwdAndBackSpeed.
		CalculateForwardSpeed(dt);

		CalculateSteering(dt);
		AutoSpeedBrakes(); // Must be called after CalculateForwardSpeed

		// Reads BrakesInput after AutoSpeedBrakes may have raised it.
		UpdateWheels(dt);
		UpdateForTerminalVelo();
		RefreshOwnProxyColliders(dt);
	}

	public void RefreshOwnProxyColliders(float dt)
	{
		if (ownProxyColliders)
		{
			ownProxyColliders.Refresh(dt);
		}
	}

	// checks changing Z (forward)
	private void CalculateForwardSpeed(float dt)
	{
		float prevFwdSpeed = FwdAndBackSpeed;
		// Local z of the velocity, negative when rolling backwards.
		FwdAndBackSpeed = transform.InverseTransformDirection(ownRigid.velocity).z; // with sign

		if (dt > 0) // division by zero
		{
			Acceleration = new Vector3(0f, 0f, (FwdAndBackSpeed - prevFwdSpeed) / dt);
		}

		ForwardSpeed = Mathf.Max(0f, FwdAndBackSpeed);
		Velo = Mathf.Abs(FwdAndBackSpeed);
		CrtAbsSpeedFromWheels = CrtAbsWheelsAngSpeed > 90f ? Velo : 0f;
	}

	private void CalculateSteering(float dt)
	{
		// Main formula for steering angle:
		float expectedSteerAngle;
		if (LimitSteerAngleWithSpeed)
		{
			// Caps the angle so lateral acceleration stays near LimitCentrifugalAcceleration. E.g.
			// v=10 m/s, a=6, wheelBase 3: atan2(16.7, 3) ≈ 79.8°, cap ≈ 10.2°.
			expectedSteerAngle = SteerInput * Mathf.Min(MaxSteerAngle, 90f - 57.29578f *
				Mathf.Atan2(FwdAndBackSpeed * FwdAndBackSpeed / LimitCentrifugalAcceleration,
					wheelBase));
		}
		else
		{
			expectedSteerAngle = SteerInput * MaxSteerAngle;
		}

		// Steps toward the target at ChangeSteerAngleRate deg/s without overshooting.
		if (expectedSteerAngle > crtSteerAngle)
		{
			crtSteerAngle = Mathf.Min(crtSteerAngle + ChangeSteerAngleRate * dt, expectedSteerAngle);
		}
		else if (expectedSteerAngle < crtSteerAngle)
		{
			crtSteerAngle = Mathf.Max(expectedSteerAngle, crtSteerAngle - ChangeSteerAngleRate * dt);
		}
	}

	private void AutoSpeedBrakes()
	{
		if (wantedSpeedRateSign == 0) // Auto brakes disabled
		{
			return;
		}

		float absFwdSpeed = Mathf.Abs(FwdAndBackSpeed);
		float lastExtraBrakesInput;

		// Target speed in m/s falls with steering: straight uses AutoSpeedMax, full lock uses
		// AutoSpeedMin.
		float maxSpeedToTest = Mathf.Lerp(AutoSpeedMax, AutoSpeedMin, SteerInput * SteerInput);
		if (wantedSpeedRateSign > 0)
		{
			// Hysteresis: braking starts above target + min(0.5, 0.2 × target) and stops below
			// target − min(0.5, 0.2 × target).
			maxSpeedToTest = Mathf.Min(maxSpeedToTest + 0.5f, maxSpeedToTest * 1.2f);

			if (absFwdSpeed >= maxSpeedToTest)
			{
				wantedSpeedRateSign = -1;
			}
			else
			{
				wantedSpeedRateSign = 1;
			}
		}
		else
		{
			maxSpeedToTest = Mathf.Max(maxSpeedToTest - 0.5f, maxSpeedToTest * 0.8f);
			if (absFwdSpeed > maxSpeedToTest)
			{
				// Decelerates to the max speed
				lastExtraBrakesInput = Mathf.InverseLerp(0f, 0.5f, absFwdSpeed - maxSpeedToTest);
				BrakesInput = Mathf.Max(BrakesInput, lastExtraBrakesInput);
				wantedSpeedRateSign = -2;
			}
			else
			{
				wantedSpeedRateSign = 1;
			}
		}

		if (ThrottleInput == 0 /*don't override*/)
		{
			// With no throttle, at least half brakes are held.
			BrakesInput =
				Mathf.Max(BrakesInput,
					0.5f);
			if (absFwdSpeed > 0.1f)
			{
				wantedSpeedRateSign *= 2;
			}
		}
	}

	private void UpdateWheels(float dt)
	{
		// Reset first, so a mostly destroyed vehicle reports 0 and gets no new torques.
		CrtAbsWheelsAngSpeed = 0f;
		if (IsMostlyDestroyed)
		{
			return;
		}

		// Pass a direction value derived from forward speed
		float sign = Mathf.Sign(FwdAndBackSpeed);
		float absSpeed = FwdAndBackSpeed * sign; // all in m/s
		
		// Fallback model spin in deg/s per metre of radius; it is divided by each collider's
		// radius below.
		float expectedWheelAngle = 0.2f * absSpeed * 57.29578f; // divided by the wheel radius below

		// Apply brake torque to all wheels to brake
		float braking = BrakesInput * brakingTorquePerWheel;

		// Torque fades linearly from full at highSpeedSqMS to zero at maxSpeedSqMS; Reverse flips
		// its sign.
		float drive =
			ThrottleInput != 0f && crtEngineState == EngineState.ON
				? (Reverse ? -1 : 1) * ThrottleInput * motorTorquePerWheel *
				  Mathf.InverseLerp(maxSpeedSqMS, highSpeedSqMS, absSpeed * absSpeed)
				: // Slightly lose force for fast speed
				  0f;

		int contiguousWCount = 0;
		DebugOther = braking;

		Vector3 turnOrigin; // Pivot reference for the wheels

		// The turning centre sits sideways at wheelBase / tan(steer) from the fixed axle: 30° with
		// wheelBase 3 gives 5.2 m. Multiplying by the sign makes the test below compare |tan| with
		// epsilon.
		float absMaxWheelAngle = Mathf.Tan(crtSteerAngle * Mathf.Deg2Rad);
		float sIN = Mathf.Sign(crtSteerAngle);
		if (absMaxWheelAngle * sIN < 0.000001f) // float epsilon
		{
			absMaxWheelAngle = 0f;
			turnOrigin = Vector3.zero;
		}
		else
		{
			turnOrigin = new Vector3(wheelBase / absMaxWheelAngle, 0f, FixedAxleLocalZ);
		}

		// i advances only in the inner loop, which consumes halfNumWheels entries per pass.
		for (int i = 0; i < Wheels.Length;)
		{
			float wheelAngle;
			if (absMaxWheelAngle != 0)
			{
				Vector3 wheelPos = Wheels[i].WCollider.transform.localPosition;
				wheelPos.y = 0;
				// Angle from forward to the turning centre minus 90°, per metre of wheel base;
				// later multiplied by each wheel's z distance from the fixed axle.
				wheelAngle = sIN * ((Vector3.Angle(Vector3.forward, turnOrigin - wheelPos) - 90f) * wheelBaseInv);
			}
			else
			{
				wheelAngle = 0f;
			}

			WheelCollider validWc = null;
			float validDeltaWheelAngle = 0f;
			float wheelAngle2 = 0f;
			float validPosY = 0f;
			float localWCY = 0f;
			
			for (int j = i + halfNumWheels; i < j; i++)
			{
				WheelParams dw = Wheels[i];
				WheelCollider wc = dw.WCollider;
				Transform WCTrans = wc.transform;

				// Consecutive wheels sharing one collider reuse its pose and spin; only a newly
				// seen collider is sampled and counted.
				if (wc != validWc) // closest valid wheel collider
				{
					Vector3 pos;
					Quaternion rotpos;
					wc.GetWorldPose(out pos, out rotpos);
					// axle (vertical local position)
					localWCY = WCTrans.localPosition.y -
							   Vector3.Dot(WCTrans.position - pos, WCTrans.up);

					CrtAbsWheelsAngSpeed += Mathf.Abs(wc.rpm) * 6f;
					// Spin this step in degrees: the collider's own spin (rpm × 6 = deg/s) or the
					// speed fallback, whichever is larger, signed by travel direction.
					wheelAngle2 = dt * sign * (Mathf.Abs(wc.rpm) * 6f > expectedWheelAngle / wc.radius
						? Mathf.Abs(wc.rpm) * 6f
						: expectedWheelAngle / wc.radius); // faster

					validWc = wc; // remember WCollider
					contiguousWCount++;
				}

				float deltaWheelAngle;
				float posY;
				// Only wheels with their own collider write torques; borrowers interpolate between
				// the last real wheel and the current collider.
				if (dw.LerpBetween == 0f)
				{
					wc.brakeTorque = braking;

					wc.motorTorque = dw.Motor ? drive : 0f;

					// Innermost wheels should rotate faster than outermost wheels
					if (dw.Steerable)
						wc.steerAngle =
							wheelAngle * (WCTrans.localPosition.z - FixedAxleLocalZ);

					deltaWheelAngle = validDeltaWheelAngle = wheelAngle2;
					posY = validPosY = localWCY;
				}
				else // lerp between the neighbouring valid wheels
				{
					deltaWheelAngle = Mathf.LerpAngle(validDeltaWheelAngle, wheelAngle2, dw.LerpBetween);
					posY = Mathf.Lerp(validPosY, localWCY, dw.LerpBetween);
				}

				float extraLocalYRot = dw.Steerable
					? wheelAngle * (dw.Model.localPosition.z - FixedAxleLocalZ)
					: 0;

				dw.RotAngle = Useful.ClampAngle(dw.RotAngle + deltaWheelAngle, -360f);
				dw.Model.rotation = WCTrans.rotation *
									Quaternion.Euler(dw.RotAngle, extraLocalYRot, 0f);
				Useful.ChangeTransformLocalPos(dw.Model, Useful.ElemName.Y, posY);
			}
		}

		// Average over the distinct colliders counted above.
		CrtAbsWheelsAngSpeed /= contiguousWCount;
	}

	private void UpdateForTerminalVelo()
	{
		if (Mobility == MobilityState.Mobile)
		{
			CollisionDetectionMode crtCollDetecM = ownRigid.collisionDetectionMode;
			float crtVelMagSq = ownRigid.velocity.sqrMagnitude;
			// Below the max squared speed: no drag and discrete detection; above it: drag growing
			// with squared speed and continuous detection.
			if (crtVelMagSq < maxSpeedSqMS)
			{
				ownRigid.drag = 0f;

				if (crtCollDetecM != CollisionDetectionMode.Discrete)
				{
					ownRigid.collisionDetectionMode = CollisionDetectionMode.Discrete;
				}
			}
			else
			{
				ownRigid.drag = crtVelMagSq * dragTerminalVelo;
				if (crtCollDetecM != CollisionDetectionMode.Continuous)
				{
					ownRigid.collisionDetectionMode =
						CollisionDetectionMode.Continuous;
				}
			}
		}
	}

	// Used in another place to improve AI
	public float GetSpeedLimitForSteer(float steerAngleRadians) // m/s
	{
		// Angles within ±1e-6 rad count as straight and return MaxSpeedMS.
		if (steerAngleRadians > 0.000001f || steerAngleRadians <= -0.000001f)
		{
			steerAngleRadians = steerAngleRadians < 0f ? -steerAngleRadians : steerAngleRadians;
		}
		else
		{
			return MaxSpeedMS;
		}

		// From v²/r = a with r = wheelBase × tan(90° − angle). E.g. 0.5 rad, wheelBase 3, a=6:
		// sqrt(18 × 1.83) ≈ 5.74 m/s.
		float opposite = 1.5707964f - Mathf.Min(steerAngleRadians, MaxSteerAngle * Mathf.Deg2Rad);
		if (opposite > 1.5707954f)
		{
			return MaxSpeedMS;
		}

		return Mathf.Sqrt(LimitCentrifugalAcceleration * wheelBase * Mathf.Tan(opposite));
	}

	public bool ToggleAutoBrakes()
	{
		// Any nonzero state, braking ones included, switches off; off switches on at 1. Always
		// returns true.
		wantedSpeedRateSign = wantedSpeedRateSign != 0 ? 0 : 1;
		return true;
	}

	public bool ToggleReverse()
	{
		Reverse = !Reverse;
		return true;
	}

	public void EnableDisableMovement(bool enable, float dt = 0)
	{
		if (enable)
		{
			if (Mobility == MobilityState.Mobile)
			{
				return;
			}
			
			EndImmobilized(true);
		}
		else if (Mobility == MobilityState.Immobile)
		{
			if (dt > 0)
			{
				float wantedVelocityMagn = ownRigid.velocity.sqrMagnitude;
				CollisionDetectionMode crtCollDetecM = ownRigid.collisionDetectionMode;
				// Full brakes via UpdateWheels while squared speed exceeds 0.01; continuous
				// detection above 1.
				if (wantedVelocityMagn > 0.01f)
				{
					BrakesInput = 1f;
					UpdateWheels(dt);
					if (wantedVelocityMagn > 1f && crtCollDetecM !=
						CollisionDetectionMode.Continuous)
					{
						ownRigid.collisionDetectionMode = CollisionDetectionMode.Continuous;
					}
				}
				else if (crtCollDetecM != CollisionDetectionMode.Discrete)
				{
					ownRigid.collisionDetectionMode = CollisionDetectionMode.Discrete;
				}
			}
		}
		else if (Mobility == MobilityState.Mobile || Mobility == MobilityState.ToImmobilize)
		{
			SetImmobilized();
		}
		else if (proxyParent != null)
		{
			if (proxyParent.IsDisabledByDamage)
			{
				EndImmobilized(false);
				SendMessage(ProxyColliders.FuncNameOnOutOfProxyParent, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	private void SetImmobilized()
	{
		FwdAndBackSpeed = ForwardSpeed = 0f;

		ownRigid.velocity = Vector3.zero;
		ownRigid.angularVelocity = Vector3.zero;
		ownRigid.collisionDetectionMode = CollisionDetectionMode.Discrete;

		ProxyColliders pc = CheckOnProxy();
		// On a proxy: store the pose in proxy space, make the body kinematic without gravity or
		// collisions, disable wheel colliders and attach own proxy colliders to the carrier.
		// Otherwise only Immobile.
		if (pc != null)
		{
			proxyParent = pc;
			Transform trans = proxyParent.transform;
			posOnProxyLocal = trans.InverseTransformPoint(transform.position);
			forwardProxyLocal = trans.InverseTransformDirection(transform.forward);
			upProxyLocal = trans.InverseTransformDirection(transform.up);

			ownRigid.useGravity = false;
			ownRigid.detectCollisions = false;
			ownRigid.isKinematic = true;

			foreach (WheelParams w in Wheels)
			{
				w.WCollider.enabled = false;
			}

			AddImmobilizedCollider();
			Mobility = MobilityState.Immobilized;
		}
		else
		{
			Mobility = MobilityState.Immobile;
		}

		CrtEngineState = EngineState.OFF;
	}
	
	public void EndImmobilized(bool becomeMobile)
	{
		if (Mobility == MobilityState.Immobilized)
		{
			RemoveImmobilizedCollider();
			proxyParent = null;

			ownRigid.isKinematic = false;
			ownRigid.detectCollisions = true;
			ownRigid.useGravity = true;

			foreach (WheelParams w in Wheels)
			{
				w.WCollider.enabled = true;
			}
			
			// Reapplies centre of mass, inertia and wheel damping once the body is physical again.
			ResetRigidbodyParams();
		}

		if (becomeMobile)
		{
			Mobility = MobilityState.Mobile;
			CrtEngineState = EngineState.ON;
			ownRigid.collisionDetectionMode = CollisionDetectionMode.Discrete;
		}
		else
		{
			Mobility = MobilityState.Immobile;
			CrtEngineState = EngineState.OFF;
			ownRigid.collisionDetectionMode = CollisionDetectionMode.Continuous; // Until parked
		}
	}

	private void AddImmobilizedCollider()
	{
		if (ownProxyColliders != null)
		{
			ownProxyColliders.ParentUnparentToAnotherProxy(proxyParent);
		}
	}

	public void RemoveImmobilizedCollider()
	{
		if (ownProxyColliders != null)
		{
			ownProxyColliders.ParentUnparentToAnotherProxy(null);
		}
	}

	public Vector3 GetPosOnProxy(bool worldSpace = true)
	{
		return worldSpace
			? (proxyParent != null
				? proxyParent.transform.TransformPoint(posOnProxyLocal)
				: transform.position)
			: posOnProxyLocal;
	}
	
	public void ChangePosOnProxy(float longitudeDelta, float heightDelta = 0f, float angleDelta = 0f)
	{
		posOnProxyLocal.z += longitudeDelta;
		posOnProxyLocal.y += heightDelta;

		// Only a positive angleDelta rotates the stored axes, about the proxy's local x; zero or
		// negative deltas leave them unchanged.
		if (angleDelta > 0f)
		{
			// Rotate Up and Forward axis - both relative to a proxy
			Quaternion rotQ = Quaternion.AngleAxis(-angleDelta, Vector3.right);
			forwardProxyLocal = rotQ * forwardProxyLocal;
			upProxyLocal = rotQ * upProxyLocal;
		}
	}

	public override void MoveTransformToPosOnProxy(Transform transToMove, bool useLinkedInsteadOfProxy = false)
	{
		// Move to the original position
		if (proxyParent != null)
		{
			Transform trans = (useLinkedInsteadOfProxy
				? proxyParent.MainLinkedTrans
				: proxyParent.transform);
			transToMove.position = trans.TransformPoint(posOnProxyLocal);

			Vector3 forwardWorld = trans.TransformDirection(forwardProxyLocal);
			Vector3 upWorld = trans.TransformDirection(upProxyLocal);
			transToMove.rotation = Quaternion.LookRotation(forwardWorld, upWorld);
		}
	}
	
	// Safety
	void MaintainPosOnMainCamMoved(Camera mainCamera)
	{
		// Snaps an immobilized vehicle back onto its stored proxy pose whenever the main camera
		// moves.
		if (Mobility == MobilityState.Immobilized)
		{
			MoveTransformToPosOnProxy(transform);
		}
	}

	public override float GetConsumptionRate(FuelSystem fuelSystem)
	{
		if (crtEngineState == EngineState.ON)
		{
			// Consumption is still reported for this call; NOFUEL stops the rate from the next
			// call.
			if (fuelSystem.CrtQuantityNormalized <= 0f)
			{
				CrtEngineState = EngineState.NOFUEL;
			}

			return fuelSystem.LerpConsumptionRate(Mathf.Abs(ThrottleInput));
		}

		// Refuelling above a tiny quantity restarts the engine only when the vehicle is Mobile.
		if (crtEngineState == EngineState.NOFUEL && fuelSystem.CrtQuantityNormalized > 1E-06f)
		{
			CrtEngineState = Mobility == MobilityState.Mobile ? EngineState.ON : EngineState.OFF;
		}

		return 0;
	}
	
	public override void ResetRigidbodyParams()
	{
		ownRigid.centerOfMass = CenterOfMass.localPosition;
		ownRigid.inertiaTensorRotation = Quaternion.LookRotation(Vector3.forward);
		// InertiaTensor is per unit mass, scaled by the body's mass.
		ownRigid.inertiaTensor = InertiaTensor * ownRigid.mass;

		foreach (WheelParams wp in Wheels)
		{
			wp.WCollider.wheelDampingRate = WheelsDampRotation;
		}
	}
	
	public void ApplyDamage(Damageable.DamageData dmgData)
	{
		Damageable.DamageType dmgType = dmgData.DamageType;
		if (dmgType == Damageable.DamageType.Full ||
			dmgType == Damageable.DamageType.PartialButDead)
		{
			IsFullyDestroyed = true;
			CrtEngineState = EngineState.DEFECTIVE;
			DisableProxyColliders();
		}
		else if (dmgType != Damageable.DamageType.None)
		{
			// Zero HP or any engine damage type from Engine1 to AllEngines cuts motor torque and
			// sets full braking torque on active wheel colliders.
			if (dmgData.HPRemaining <= 0f || (dmgType >= Damageable.DamageType.Engine1 &&
			    dmgType <= Damageable.DamageType.AllEngines))
			{
				IsMostlyDestroyed = true;
				CrtEngineState = EngineState.DEFECTIVE;
				foreach (WheelParams wp in Wheels)
				{
					WheelCollider w = wp.WCollider;
					if (w.enabled && w.gameObject.activeInHierarchy)
					{
						w.motorTorque = 0f;
						w.brakeTorque = brakingTorquePerWheel;
					}
				}
			}

			if (dmgType == Damageable.DamageType.Partial ||
			    dmgType == Damageable.DamageType.Back)
			{
				IsMostlyDestroyed = true;
				CrtEngineState = EngineState.DEFECTIVE;
			}

			// Any damage type other than None also disables wrecked parts of own proxy colliders.
			if (ownProxyColliders != null)
			{
				ownProxyColliders.DisableWreckedComponents();
			}
		}
	}

	public void OnApplyDamageEffect(Damageable.DamageData dmgData)
	{
		ApplyDamage(dmgData);
	}

	public override void DisableProxyColliders()
	{
		if (ownProxyColliders != null)
		{
			ownProxyColliders.DisableWhenDamaged();
		}
	}

	public override void SendWarningEventMessage(WarningsDisplay.WarnType warnType)
	{
		foreach (Useful.EventReceivers evr in WarningEventReceivers)
		{
			evr.SendMessage(warnType, gameObject);
		}
	}
}
