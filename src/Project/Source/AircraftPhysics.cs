/*
 * Simulates a propeller aircraft on a Unity Rigidbody. Each call to Move reads pilot inputs, then
 * runs a fixed chain of steps: speeds, thrust, attitude angles, drag and lift, then forces and
 * torque, then altitude, gear, control surfaces and propellers, and finally warnings.
 * ExplicitInit, called from Awake, converts the inspector speeds from km/h to m/s and the angles
 * from degrees to radians once, so the physics steps work in SI units. Awake and Start then
 * measure the fuselage, order the wheel colliders and prime the gear animation. The public toggles
 * and ApplyDamage change the same state the loop reads, and malfunctions live in a float array
 * indexed by damage type plus an offset, negative meaning broken.
 */
using UnityEngine;

public class AircraftPhysics : PhysSystem, IDamageReceiver {
	/// <summary>
	/// Seconds between the slower checks in CheckForEmergencies (sink rate, impact sphere-cast,
	/// gear and flaps overspeed); the wait drops to 30% of this after an impact warning fires.
	/// </summary>
	const float CheckForEmergencyRepeatTime = 0.8f;
	/// <summary>
	/// Shortest sphere-cast length in meters for the impact check, used whenever the velocity-based
	/// warning distance is smaller.
	/// </summary>
	public const float CheckStandardDistance = 1600f;
	/// <summary>
	/// Lateral acceleration in m/s² allowed while steering on the ground with
	/// LimitSteerAngleWithSpeed; its inverse is stored so the steering formula in UpdateLandingGear
	/// can multiply instead of divide.
	/// </summary>
	public const float CentrifugalAccLimit = 3f;
	public const float CentrifugalAccLimitInv = 1f / CentrifugalAccLimit;
	const float FlagWindDisabled = -10000f;
	/// <summary>
	/// Seconds that must pass between two altitude callouts; Gear() also sets the timer to 0.6 s
	/// after the gear moves.
	/// </summary>
	const float TimeMinimumCalls = 0.2f;

	/// <summary>
	/// Flap stage indices. FlapsIndex runs from 0 (retracted) up to IdxFlapsFull, and FlapsPosition
	/// is FlapsIndex / IdxFlapsFull, so IdxFlapsFull has to be above zero when ExplicitInit sets
	/// FlapsIndex, or FlapsPosition becomes 0/0.
	/// </summary>
	public int IdxFlapsTakeOff = 0;
	public int IdxFlapsLanding = 0;
	public int IdxFlapsFull = 0;

	/// <summary>
	/// UpdateControlSurfaces drives each entry from the input that matches its type, and Awake
	/// records each one's rest rotation; the last Flaps entry also sets FlapsMaxAngle.
	/// </summary>
	public ControlSurface[] ControlSurfaces;

	/// <summary>
	/// Graph of (speed, braking strength) points sampled by Useful.GetOutputFromGraph in
	/// UpdateLandingGear; X is entered in km/h and ExplicitInit converts it to m/s, while Y is left
	/// as entered.
	/// </summary>
	[Space(8)]
	public Vector2[] GearSpeedBrakesEffect;

	/// <summary>
	/// Each receiver gets a message whenever ToggleLandingGear starts the gear animation.
	/// </summary>
	public Useful.EventReceivers[] GearEventReceivers = null;
	public GameObject[] GearParentObjects;
	public string GearAnimClipName;
	/// <summary>
	/// The nose wheel. Awake moves it to slot 0 of the wheel collider array, and its local z
	/// against the left main wheel gives WheelBase, so it must be assigned when left-side wheels
	/// exist.
	/// </summary>
	public WheelCollider SteerableWheel;
	public Vector3 SideStiffnessSteerWheel; // X - MIN, Y - MAX, Z - SPEED_DIVISOR, used in equation { Result = MIN + (MAX - MIN) * Speed * SPEED_DIVISOR }
	/// <summary>
	/// Visual wheel sets; UpdateLandingGear moves, swivels and spins them from the wheel collider
	/// results, choosing the nose, left or right data by each set's position enums.
	/// </summary>
	public GearWheelsModels[] WheelsModels;
	/// <summary>
	/// Names of methods invoked with SendMessage: the tire-skid one receives the suspension
	/// GameObject when touchdown smoke starts, the ground-roll one receives the number of wheels
	/// touching ground on every Move.
	/// </summary>
	public string TireSkidCallbackFunction;
	public string GroundRollCallbackFunction;
	/// <summary>
	/// Awake merges the local bounds of these meshes to get Length, WingSpan, SizeExtent and the
	/// front and rear z coordinates.
	/// </summary>
	public MeshFilter[] MainFuselageMeshes;

	/// <summary>
	/// Engines are indexed in step with the Engine1 + k malfunction slots, so their order must
	/// match the damage indices.
	/// </summary>
	[Space(8)]
	public EnginePropFan[] Engines;
	/// <summary>
	/// An engine counts as running at or above EngineIdleRPM; a positive RPM below it means
	/// starting, a negative RPM means spinning down.
	/// </summary>
	public float EngineIdleRPM = 800.0f;
	public float EngineFullRPM = 2000.0f;
	public float BladeAngleIdle = 15.0f;
	/// <summary>
	/// When set, all propellers spin at the fastest engine's rate and thrust acts through the
	/// center of mass; otherwise thrust acts at the lateral center of the running engines. Wing or
	/// full damage clears it.
	/// </summary>
	public bool PropsInterlinked = false;

	/// <summary>
	/// Read in CalculateTargetSpeed: once VibrationFactor passes 0.2, the auto speed target becomes
	/// beforeCriticalSpeed.
	/// </summary>
	public bool LimitVibrationSpeed = false; // when speed comes pretty close to VibrationsSpeed, do a full brake to try avoiding it...

	/// <summary>
	/// World-space wind as an acceleration; only its component along FlatRight is applied, and only
	/// while airborne more than 2 m above ground.
	/// </summary>
	public Vector3 WindForce;

	public Useful.EventReceivers[] WarningEventReceivers = null;

	/// <summary>
	/// Each entry holds a local-space sphere-cast origin in xyz and the sphere radius in w.
	/// CheckForEmergencies uses one entry per check, cycling through them, and jumps to
	/// IndexCenterLocCheckImpacts when the flight path strays from the nose.
	/// </summary>
	public Vector4[] LocatorsCheckImpacts;
	/// <summary>
	/// Resources path of a prefab that ExplicitInit instantiates and OnDestroy destroys; leave it
	/// empty for none.
	/// </summary>
	public string ProxyCollidersName;


	[Space(5)]
	public ParticlesGenerators[] FXParticles;

	[Space(10)]
	public Vector3 DebugForces;
	public Vector3 DebugTorque;
	public Vector3 DebugUpDir;

	// Speeds in km/h, converted to m/s in ExplicitInit()
	[Space(5)]
	public float MaxThrustAcc = 4.5f;
	/// <summary>
	/// MaxThrustAcc above is the full-throttle thrust acceleration in m/s² with all engines
	/// running; it is not converted, unlike the speeds from here on.
	/// </summary>
	public float MaxSpeed = 780f;
	public float TakeOffSpeed = 240f;
	public float LandingSpeed = 240f;
	public float StallSpeed = 180f;
	public float StallRecoveryFallSpeed = 180f;
	public float FullLiftSpeed = 360f;
	public float ApproachSpeed = 370f;
	public float FlapsWarningSpeed = 450f;
	public float GearUpWarningSpeed = 420f;
	public float GearDownLimitSpeed = 580f;
	/// <summary>
	/// Zero or below is replaced by MaxSpeed in ExplicitInit.
	/// </summary>
	public float VibrationsSpeed = 820f;
	/// <summary>
	/// VibrationFactor climbs from 0 at VibrationsSpeed to 1 at CriticalSpeed; at 1, ApplyTorque
	/// adds a sideways shove and tail damage on every call.
	/// </summary>
	public float CriticalSpeed = 900f;
	public float GroundShakeSpeed = 700f;
	/// <summary>
	/// Taxi auto-brake target at full yaw input; straight ahead the taxi target is 80 km/h.
	/// </summary>
	public float MinTurnAutoSpeed = 18f;
	/// <summary>
	/// WindLandingSpeed adds |LateralWind| times this to LandingSpeed, e.g. 10 m/s crosswind × 1.2
	/// adds 12 m/s.
	/// </summary>
	public float LandingSpeedWindCoef = 1.2f;
	public float GroundShakeDist = 10f;
	/// <summary>
	/// Lift fades linearly to zero over the 1000 m above this altitude, and fuel use scales with
	/// Altitude / MaxAltitude.
	/// </summary>
	public float MaxAltitude = 9000f;

	// Angles in degrees, converted to radians in ExplicitInit()
	[Space(8)]
	public float RollInputEffect = 3f;
	/// <summary>
	/// Torque multipliers for pitch, roll and yaw. Damage scales them, and the IsFullyDestroyed
	/// getter treats RollInputEffect == 0 as the destroyed mark that its setter writes.
	/// </summary>
	public float PitchInputEffect = 1.5f;
	public float YawInputEffect = 1f;
	public float BankedTurnEffect = 0.2f;
	public float BankedTurnOwnUpAxisLerp = 0.2f;
	/// <summary>
	/// In pitch-elevation mode, the roll at which a pitch command turns fully sideways; smaller
	/// rolls blend proportionally.
	/// </summary>
	public float RollAngleForMaxTurn = 70f;
	/// <summary>
	/// In absolute roll or pitch mode, the angle error at which the input saturates at 1;
	/// AbsoluteSmallDifAng shapes the response for errors below it (see AdjustPitchRollYawInputs).
	/// </summary>
	public float AbsoluteRollSlowAng = 30f;
	public float AbsolutePitchSlowAng = 10f;
	public float AbsoluteElevationSlowAng = 8f;
	public float AbsoluteSmallDifAng = 2f;
	/// <summary>
	/// Extra pitch torque fraction, peaking at FullLiftSpeed; 0.4 there gives 1.4 times the normal
	/// pitch torque.
	/// </summary>
	[Range(0f, 1f)]
	public float AdjustSlowPitchEffect = 0.4f;

	/// <summary>
	/// Wings-leveling gain used when there is no roll input. AutoRollMaxAngle caps the roll angle
	/// the gain acts on, and the Small variant applies instead while pitching; the pitch pair works
	/// the same way for nose leveling.
	/// </summary>
	[Space(8)]
	public float AutoRollLevel = 0.1f;
	public float AutoRollMaxAngle = 10f;
	public float AutoRollLevelSmall = 0.1f;
	public float AutoPitchLevel = 0.1f;
	public float AutoPitchMaxAngle = 5f;
	/// <summary>
	/// Weathercock rate used instead of lift-based alignment while IsStallingHighAbove, reached
	/// fully at StallRecoveryFallSpeed of descent.
	/// </summary>
	public float StallAutoRecover = 1.2f;

	/// <summary>
	/// Breakpoints of the lift curve in ComputeLiftFactorTotal: factor 0 at InFlight, 0.65 at
	/// TakeOff, 1 at Optimal, falling to 0.7 toward Max, and no lift at Max or beyond. InFlight
	/// also tilts the AoA axis in ExplicitInit.
	/// </summary>
	[Space(8)]
	public float AngleOfAttackInFlight = 3f;
	public float AngleOfAttackTakeOff = 8f;
	public float AngleOfAttackOptimal = 15f;
	public float AngleOfAttackMax = 25f;
	/// <summary>
	/// Sideslip angle at or above which IsStalling reports true.
	/// </summary>
	public float AngleDeflectionMax = 30f;
	/// <summary>
	/// Drag added at full flaps, scaled by FlapsPosition.
	/// </summary>
	public float FullFlapsDragFactor = 1.2f;

	/// <summary>
	/// Selects the drag model in ExplicitInit and CalculateDrag: 0 makes drag grow with speed
	/// squared only, any other value adds a constant static part.
	/// </summary>
	[Space(8)]
	public int DragVersion = 1;
	/// <summary>
	/// Floor for angular drag, which otherwise scales with forward speed.
	/// </summary>
	public float MinimumAngularDrag = 0.1f;
	public float AerodynamicEffect = 0.03f;
	/// <summary>
	/// Share of mass used to scale torque; since InertiaTensor is also scaled by mass, rotation
	/// rates do not depend on mass.
	/// </summary>
	[Range(0.01f, 0.8f)]
	public float MassFractionUsedForTorque = 0.4f;
	/// <summary>
	/// Per-kilogram inertia; ResetRigidbodyParams multiplies it by mass and aligns its rotation
	/// with the AoA axis.
	/// </summary>
	public Vector3 InertiaTensor = new Vector3(110f, 133f, 30f);
	/// <summary>
	/// Throttle change per second; also scales how fast engine RPM moves toward its target.
	/// </summary>
	public float ThrottleChangeRate = 0.5f;
	/// <summary>
	/// Reverse thrust as a fraction of MaxThrustAcc; ExplicitInit also derives the reverser RPM
	/// from it.
	/// </summary>
	[Range(0f, 0.5f)]
	public float ReverserPercentage = 0.2f;
	/// <summary>
	/// Drag while rolling backwards grows with the square of the backward speed times this.
	/// </summary>
	public float ReverseMoveDragFactor = 0.1f;
	public float SpoilersEffect = 42f;
	/// <summary>
	/// Added drag with the gear down, reduced to 75% when the gear is damaged.
	/// </summary>
	public float GearAddedDragFactor = 3f;
	public float WheelsDampRotation = 0.25f;
	/// <summary>
	/// Nose wheel steer limit in degrees; ChangeSteerAngleRate is the steering slew in degrees per
	/// second.
	/// </summary>
	public float MaxSteerAngle = 55f;
	public float ChangeSteerAngleRate = 75f;
	/// <summary>
	/// Height of the transform above the wheel contact. It is subtracted from altitude and ray
	/// hits, and Dimensions.y is twice this.
	/// </summary>
	public float GroundClearance = 4.3f;
	public float BladeAngleForward = 50f;
	public float BladeAngleReverse = 140f;

	/// <summary>
	/// G limits with their per-call adjustment rates and the largest pitch-input offsets
	/// ApplyGLimit may apply in each direction.
	/// </summary>
	[Space(8)]
	public float GLimitPositive = 5.5f;
	public float GLimitNegative = -3f;
	public float GLimitPositiveDeltaFactor = 0.05f;
	public float GLimitNegativeDeltaFactor = 0.05f;
	public float GLimitPositivePitchInputReduce = -0.9f;
	public float GLimitNegativePitchInputReduce = 0.9f;

	/// <summary>
	/// Phase speed in radians per second and torque amplitude of the overspeed and ground-shake
	/// vibration.
	/// </summary>
	[Space(5)]
	public float FrequencyVibration = 62.831856f;
	public float AmplitudeVibration = 1000f;

	/// <summary>
	/// WarnBankAngle triggers the bank warning; the sink-rate check fires when the velocity lies
	/// within WarnSinkRateAngle of straight down, so 50 means more than 40 degrees below
	/// horizontal.
	/// </summary>
	[Space(5)]
	public float WarnBankAngle = 110f;
	public float WarnSinkRateAngle = 50f;
	public int IndexCenterLocCheckImpacts = 1;

	[Space(5)]
	public float InfoLength = 45.1f;
	public float InfoWidth = 42.4f;
	public float InfoHeight = 14.7f;
	public float InfoTakeoffDist = 580f;
	public float InfoLandingDist = 420f;
	public float InfoSpeed80PercentKMH = 716f;


	/// <summary>
	/// Linear drag part for DragVersion 1, capped in ExplicitInit at 80% of MaxThrustAcc /
	/// MaxSpeed.
	/// </summary>
	float staticDragFactor;
	/// <summary>
	/// Coefficient multiplied by speed squared in CalculateDrag; each wing-tip hit doubles it.
	/// </summary>
	double dynamicDragFactor;
	/// <summary>
	/// Rigidbody angular drag as authored, scaled by forward speed in CalculateDrag.
	/// </summary>
	float originalAngularDrag;

	Vector3 prevVelocity;	// speed at previous frame

	protected Vector3 axisAoALocal;		// based on localEulerAngels.x, for avoiding TransformDirection function which could be called multiple times per frame; See Init();
	protected Vector3 axisAoAWorld;		// world space
	/// <summary>
	/// Forward axis tilted by AngleOfAttackMax; CalculateForwardSpeed measures speed along a blend
	/// of local forward and this axis.
	/// </summary>
	protected Vector3 axisMaxAoA;		// just like axisAoA but for wings' max (positive) angle of attack.
	protected Vector3 axisThrust;
	protected Vector3 axisWings;

	/// <summary>
	/// Speed 90% of the way from VibrationsSpeed to CriticalSpeed; 820 and 900 km/h give 892 km/h.
	/// </summary>
	float beforeCriticalSpeed;

	/// <summary>
	/// Full mask for the impact sphere-cast; the other mask leaves out the aircraft and wreck
	/// layers for the altimeter ray.
	/// </summary>
	int layerMaskFull;
	int layerMaskNoAircraft; // excludes the aircraft and wrecks layers

	/// <summary>
	/// Auto speed state: wantedSpeed -1 means none. The rate sign is 0 when not regulating, 1 when
	/// speed may rise and -1 while braking, and BrakeIntensity reads 1 while it is -1.
	/// </summary>
	float wantedSpeed = -1f;
	float wantedSpeedThreshold;
	float wantedSpeedRateSign;
	/// <summary>
	/// Formation following: CalculateTargetSpeed derives the target speed from the lead aircraft
	/// and drops the mode when the leader is lost.
	/// </summary>
	ModeFormation formationMode;
	AircraftPhysics formationLeadAircraft;

	/// <summary>
	/// Speed in m/s requested by SetInFlight. Start uses it for the initial velocity and
	/// UpdateLandingGear for gear retraction, and Move resets it to 0 at the end of the first call.
	/// </summary>
	float setInFlightSpeed;

	/// <summary>
	/// Sine of the roll angle while banked-turn assist is active, 0 otherwise; ApplyTorque turns it
	/// into a turning torque.
	/// </summary>
	float bankedTurnAmount;

	/// <summary>
	/// 0 off, 1 engaged. ApplyForces multiplies thrust by 1 - 2 × state, so engaged thrust pushes
	/// backwards.
	/// </summary>
	protected int reverserState;
	/// <summary>
	/// Running offset subtracted from PitchInput by ApplyGLimit. It is kept across calls, positive
	/// when pitching down and negative when pitching up.
	/// </summary>
	float gLimitPitchReduction;

	/// <summary>
	/// Ordered by Awake: 0 nose, 1 left main; remaining slots hold the other wheels. The back wheel
	/// z and suspension distance are taken from a left wheel.
	/// </summary>
	WheelCollider[] wheelColliders;
	float backWheelCollidersLocalZ;
	float backWheelCollidersSuspDist;
	float evaluateWheelsHitsTimer;

	Animation gearAnimation;

	/// <summary>
	/// Counts down to the next slow emergency check; crtLocatorCheckImpact picks the sphere-cast
	/// origin for that check.
	/// </summary>
	float checkForEmergenciesTimer;
	int crtLocatorCheckImpact;
	float warnSinkRateCosine;

	protected Damageable damageable;
	/// <summary>
	/// One slot per damage type plus per-wheel or per-engine offsets; 0 means working, negative
	/// means broken.
	/// </summary>
	protected float[] malfunctions;
	/// <summary>
	/// Amount each wing-tip hit removes from RollInputEffect: 60% of its starting value, so the
	/// second hit brings it to zero.
	/// </summary>
	protected float rollEffectDamageValue;

	/// <summary>
	/// 1 intact, lowered by wing-tip hits and zeroed by wing loss; it scales the lift factor.
	/// </summary>
	protected float wingsHealth;

	/// <summary>
	/// Vibration phase in radians, kept in [0, 2π) by CalculateGeneralValues.
	/// </summary>
	float vibration = 0;

	float engineReverserRPM;
	float engineIdleRPMInv;

	/// <summary>
	/// Altitude callout state: time left before another callout, index of the last callout made and
	/// index of the band seen on the previous check.
	/// </summary>
	float timerMinimumCalls;
	int lastMinimumCall = -1;
	int prevMinimum = -1;
	static readonly float[] Minimums = new float[] { 10f, 20f, 30f, 40f, 50f, 100f, 200f, 300f, 400f, 500f, 550f }; // feet

	ProxyColliders proxyColliders;

	public bool ShowcasedInViewer { get; set; }

	public override PhysTypeSystem TypeSystem { get { return PhysTypeSystem.Aircraft; } }

	public Vector3 ForwardAxisAoA { get { return axisAoAWorld; } }

	public float Altitude { get; private set; } // above sea level, actually; read-only

	public override float GroundDist { get; protected set; } // also read-only

	public float Throttle { get; protected set; }
	public float ThrustAcc { get; protected set; }
	/// <summary>
	/// Thrust as a fraction of MaxThrustAcc; negative values do not occur since ThrustAcc eases
	/// toward non-negative targets.
	/// </summary>
	public float ThrustNormalized { get { return ThrustAcc / MaxThrustAcc; } }

	// Are the reversers fully engaged? Please the brakes must be off (so user can push the brakes to further decrease speed).
	public bool Reversers { get { return reverserState == 1; } }
	public bool ReversersNoBrakes { get { return reverserState == 1 && (BrakesInput == 0f || FwdAndBackSpeed > 0.01f); } } // Note: We only take into account truely using the car brakes, not handbrakes!

	/// <summary>
	/// Uses Velo cached by CalculateGeneralValues in the same Move, so before that step it divides
	/// by the previous value.
	/// </summary>
	public Vector3 VeloNorm { get { return Velo > 0.01f ? ownRigid.velocity / Velo : ownRigid.velocity.normalized; } }
	public Vector3 FlatForward { get; private set; } // unit vector, up axis canceled out, actually set to Vector3.up if pitch near 90 degrees
	public Vector3 FlatRight { get; private set; } // up axis canceled out

	// Actual resultant 'UP' force from the engine +
	// the combined wings lift forces.
	public Vector3 RealForceUp { get; private set; }

	/// <summary>
	/// Height is approximated as twice GroundClearance; IsStallingHighAbove compares GroundDist
	/// with it.
	/// </summary>
	public override Vector3 Dimensions { get { return new Vector3(WingSpan, GroundClearance + GroundClearance, Length); } }
	// Fuselage Length
	public float Length { get; private set; }
	public float WingSpan { get; private set; }
	public float WheelBase { get; private set; }

	/// <summary>
	/// Half the diagonal of the fuselage bounds, used as the lateral tolerance when picking a
	/// formation leader.
	/// </summary>
	public float SizeExtent { get; private set; }
	public float FrontMostZCoord { get; private set; }
	public float RearMostZCoord { get; private set; }

	public override float Heading { get; protected set; } // Deg
	public override ProxyColliders ProxyColl { get { return proxyColliders; } }

	public float AngleOfAttack { get; private set; }
	public float AngleDeflection { get; private set; } // wings-related, actually (aka WingsBankAngle?)

	public float LongitWind { get; protected set; }
	public float LateralWind { get; protected set; }
	public float TotalWind { get; private set; } // magnitude; = -1 before initialization for the moment

	public float BellyLandingSpeed { get; private set; }
	public float WindLandingSpeed { get { return LandingSpeed + Mathf.Abs(LateralWind) * LandingSpeedWindCoef; } }
	/// <summary>
	/// With damaged gear the belly landing speed applies; otherwise the crosswind-adjusted landing
	/// speed does.
	/// </summary>
	public virtual float LandingSpeedRequiredNow { get { return GearDamagedShortcut ? BellyLandingSpeed : WindLandingSpeed; } }
	public bool MightBeLanding { get { return GearDown && ForwardSpeed < FullLiftSpeed && Velocity.y < 0f; } }

	public float MaxSpeedKmph { get { return MaxSpeed * 3.6f; } }

	public bool AutoFlaps { get; private set; }
	public bool AutoLevel { get; set; }

	int flapsIndex;
	/// <summary>
	/// The setter also recomputes FlapsPosition, e.g. index 2 with IdxFlapsFull 4 gives 0.5.
	/// </summary>
	public int FlapsIndex {
		get {
			return flapsIndex;
		}
		protected set {
			flapsIndex = value; // must set first ...
			FlapsPosition = (float) value / (float) IdxFlapsFull;  // ... before using it here!
		}
	}
	public float FlapsPosition { get; private set; } // [ 0, 1 ]
	public float FlapsMaxAngle { get; private set; }

	// The indicator
	public bool GearDown { get; private set; }
	/// <summary>
	/// True when fully down or while the lowering animation plays.
	/// </summary>
	public bool GearDownOrLowering {
		get {
			int gearStateByAnimation = GearStateByAnimation;
			return gearStateByAnimation == 1 || gearStateByAnimation == -2;
		}
	}
	public bool GearAnimPlaying { get { return gearAnimation != null && gearAnimation.IsPlaying(GearAnimClipName); } }
	// 1   -   fully down
	// 0   -   fully up
	// -1  -   retracting
	// -2  -   lowering
	public int GearStateByAnimation {
		// Clip speed is set by ToggleLandingGear: positive plays the retraction, negative the
		// lowering.
		get {
			if (gearAnimation == null || !gearAnimation.IsPlaying(GearAnimClipName))
				return GearDown ? 1 : 0;
			return gearAnimation[GearAnimClipName].speed > 0 ? -1 : -2;
		}
	}

	public bool IsGrounded { get; private set; }
	// Used for MP mission status computation
	public virtual bool IsAirborne { get { return !IsGrounded && (GroundDist > 5f || GroundDist > 2f && ForwardSpeed > StallSpeed); } }

	// Above 2m or at least at take off speed
	public bool IsAboveGndOrFast { get { return GroundDist > 2f || ForwardSpeed >= TakeOffSpeed; } }
	// Used for MP mission status computation
	public virtual bool IsStalling { get { return ForwardSpeed < StallSpeed || AngleOfAttack >= AngleOfAttackMax || AngleDeflection >= AngleDeflectionMax; } }
	public bool IsStallingHighAbove { get { return GroundDist > Dimensions.y && IsStalling; } } // being basically at its own height in order to try recovering...
	public virtual bool IsVectorVisible { get { return  IsAboveGndOrFast; } }

	// XZ planar G-force
	public float GFactor { get; private set; }

	// The further from aerial, the more water.
	public float WetFactor { get; set; }

	/// <summary>
	/// 0 at or below VibrationsSpeed and 1 at CriticalSpeed; halfway between gives 0.5.
	/// </summary>
	public float VibrationFactor { get { return Mathf.InverseLerp(VibrationsSpeed, CriticalSpeed, ForwardSpeed); } }

	/// <summary>
	/// On the ground spoilers act fully; in the air they range from 0.3 at MaxSpeed to 0.6 at
	/// TakeOffSpeed.
	/// </summary>
	public float SpoilerFactor { get { return IsGrounded ? 1f : 0.3f + 0.3f * Mathf.InverseLerp(MaxSpeed, TakeOffSpeed, ForwardSpeed); } }

	// 1 = fully on; 0 = off (but the brakes might be partially released 'cause of auto brakes)
	public float BrakeIntensity { get { return wantedSpeedRateSign < 0f ? 1f : BrakesInput; } }
	// 2 = fully on; 1 = with no normal brakes engaged but with normal (car) handbrakes engaged; 0 = off (no brakes engaged of either type)
	public int ParkingBrakes { get { return ThrustAcc < 0.01f ? (Mathf.Abs(FwdAndBackSpeed) < 0.4f ? 2 : 1) : 0; } }
	public bool AutoBrakes { get; private set; }
	public virtual float AutoBrakesThrottleLimit { get { return 0.9f; } }
	/// <summary>
	/// Formation wins first; otherwise above 2 m it shows landing with the gear down and approach
	/// with it up, and taxi on the ground.
	/// </summary>
	public virtual ModeAutoBrakes AutoBrakesMode { get { return AutoBrakes ? (formationMode != ModeFormation.None ? ModeAutoBrakes.FORM : (GroundDist > 2f ? (GearDown ? ModeAutoBrakes.LNDG : ModeAutoBrakes.APPR) : ModeAutoBrakes.TAXI)) : ModeAutoBrakes.None;} } 
	public float TargetSpeed { get; protected set; }
	public bool ZeroAutoSpeed { get { return wantedSpeed == 0f && wantedSpeedRateSign != 0f; /* i.e. wants us to stop but indefinitely, so no new birth of WARNING MESSAGES! */ } }

	public bool LimitSteerAngleWithSpeed { get; set; }

	/// <summary>
	/// Start uses this RPM for engines on a grounded aircraft; ExplicitInit sets it to idle.
	/// </summary>
	public float EnginesInitialRPM { get; set; }
	/// <summary>
	/// Share of engines at or above idle RPM. The variant with shutdown is -1 when none are running
	/// and none is spinning up, and 0 when one is spinning up.
	/// </summary>
	public float EnginesActiveRatio { get; private set; }
	public float EnginesActiveRatioWithShutdown { get; private set; }

	/// <summary>
	/// Every engine must be within EnginePropFan.InertiaRPM of zero; with no engines it returns
	/// true.
	/// </summary>
	public bool EnginesAllStopped {
		get {
			foreach (EnginePropFan engine in Engines)
				if (!engine.IsStopped)
					return false;
			return true;
		}
	}

	public float EngineReverserRPM { get { return engineReverserRPM; } } // read-only

	/// <summary>
	/// The setter never reads the value: any assignment destroys the body, zeroes all control
	/// effects and sets a low fixed drag.
	/// </summary>
	public override bool IsFullyDestroyed {
		get { return base.IsMostlyDestroyed && RollInputEffect == 0f; }
		set {
			IsBodyDestroyed = IsMostlyDestroyed = true;
			PitchInputEffect = RollInputEffect = YawInputEffect = BankedTurnEffect = 0f;
			ownRigid.drag = 0.05f;
		}
	}
	public bool GearDamagedShortcut { get; private set; } // query only damageable for this
	public bool FlapsDamagedShortcut { get; private set; } // query only damageable for this
	public float LastCheckedDist { get; private set; }

	/// <summary>
	/// Scales AngleOfAttackInFlight by a roll-based factor: -1 wings level, rising to 0 at
	/// Useful.PIp2 of roll and to +1 fully inverted at π.
	/// </summary>
	public float PitchAngleInFlightOffset {
		get {
			float cancelFactorByRoll;
			float rollAngleAbs = Mathf.Abs(RollAngle);
			if (rollAngleAbs < Useful.PIp2) // lower hemisphere
				cancelFactorByRoll = -Mathf.InverseLerp(Useful.PIp2, 0f, rollAngleAbs); // -1 at lowest
			else
				cancelFactorByRoll =  Mathf.InverseLerp(Useful.PIp2, Mathf.PI, rollAngleAbs);
			return AngleOfAttackInFlight * cancelFactorByRoll;
		}
	}

	/// <summary>
	/// PitchAngle is negative with the nose up, following Unity's positive X rotation pointing the
	/// nose down.
	/// </summary>
	public float RollAngle { get; private set; } // radians
	public float PitchAngle { get; private set; } // radians; range is [ -Pi/2, Pi/2 ]
	public float PitchElevation { get; private set; } // radians

	/// <summary>
	/// Inputs after clamping and auto-leveling; the Raw copies are taken in
	/// AdjustPitchRollYawInputs before the auto-level and G-limit changes.
	/// </summary>
	public float RollInput { get; private set; }
	public float RollInputRaw { get; private set; }
	public float PitchInput { get; private set; }
	public float PitchInputRaw { get; private set; }
	public float YawInput { get; private set; }
	public float YawInputRaw { get; private set; }
	public float ThrottleInput { get; private set; }
	public float BrakesInput { get; private set; }


	/// <summary>
	/// The initialized guard keeps the unit conversions from running twice, so fields read in km/h
	/// or degrees afterwards hold m/s or radians.
	/// </summary>
	public override void ExplicitInit() {
		if (initialized)
			return;

		// Positive X rotation turns +Z toward -Y, so this axis points AngleOfAttackInFlight
		// degrees below the nose; flying along it leaves the nose that much higher than the flight
		// path.
		axisAoALocal = Quaternion.Euler(AngleOfAttackInFlight, 0f, 0f) * Vector3.forward;
		axisMaxAoA = Quaternion.Euler(AngleOfAttackMax, 0f, 0f) * Vector3.forward;

		const float kmphTOms = 1f / 3.6f;
		MaxSpeed *= kmphTOms;
		TakeOffSpeed *= kmphTOms;
		LandingSpeed *= kmphTOms;
		StallSpeed *= kmphTOms;
		StallRecoveryFallSpeed *= kmphTOms;
		FullLiftSpeed *= kmphTOms;
		ApproachSpeed *= kmphTOms;
		FlapsWarningSpeed *= kmphTOms;
		GearUpWarningSpeed *= kmphTOms;
		GearDownLimitSpeed *= kmphTOms;
		VibrationsSpeed = VibrationsSpeed <= 0 ? MaxSpeed : VibrationsSpeed * kmphTOms; // by default, the vibration starts at max speed
		CriticalSpeed *= kmphTOms;
		GroundShakeSpeed *= kmphTOms;
		MinTurnAutoSpeed *= kmphTOms;

		// Only the X of each graph point is a speed; Y stays as entered.
		for (int i = 0; i < GearSpeedBrakesEffect.Length; ++i) {
			Vector2 gsb = GearSpeedBrakesEffect[i];
			GearSpeedBrakesEffect[i] = Useful.ChangeVector2(gsb, Useful.ElemName.X, gsb.x * kmphTOms);
		}

		// After this, speed in m/s times Z equals km/h divided by the entered Z; Lerp clamps its
		// factor, so Z = 100 reaches MAX stiffness at 100 km/h.
		SideStiffnessSteerWheel.z = 3.6f / SideStiffnessSteerWheel.z;

		beforeCriticalSpeed = Mathf.Lerp(VibrationsSpeed, CriticalSpeed, 0.9f);

		const float deg2rad = Mathf.Deg2Rad;
		RollAngleForMaxTurn *= deg2rad;
		AbsoluteRollSlowAng *= deg2rad;
		AbsolutePitchSlowAng *= deg2rad;
		AbsoluteElevationSlowAng *= deg2rad;
		AbsoluteSmallDifAng *= deg2rad;
		AutoRollMaxAngle *= deg2rad;
		AutoPitchMaxAngle *= deg2rad;
		WarnBankAngle *= deg2rad;
		WarnSinkRateAngle *= deg2rad;

		// Cosine cached for the sink-rate test, which compares it with the velocity's downward
		// component.
		warnSinkRateCosine = Mathf.Cos(WarnSinkRateAngle);

		EnginesInitialRPM = EngineIdleRPM;
		engineIdleRPMInv = 1f / EngineIdleRPM;

		// The lerp factor is 2 × ReverserPercentage; with the defaults 0.2, 800 and 2000 this
		// gives 800 + 0.4 × 1200 = 1280 RPM.
		engineReverserRPM = Mathf.Lerp(EngineIdleRPM, EngineFullRPM, 2f * ReverserPercentage); // e.g. 0.1 (10%) => 1/5 * (EngFullRPM - EngIdleRPM)

		layerMaskNoAircraft = LayerMask.GetMask(Useful.DefaultLayerName, Useful.TerrainsLayerName, Useful.WaterLayerName, Useful.RunwayLayerName, Useful.StructuresLayerName);
		layerMaskFull = layerMaskNoAircraft | (1 << Useful.AircraftLayer) | (1 << Useful.WrecksLayer); // no missiles

		ownRigid = GetComponent<Rigidbody>();
		staticDragFactor = ownRigid.drag;
		// Rigidbody drag slows the body roughly by drag × speed, so drag = k·v² with k =
		// MaxThrustAcc / MaxSpeed³ gives deceleration k·v³, which equals full thrust exactly at
		// MaxSpeed.
		if (DragVersion == 0) {
			dynamicDragFactor = MaxThrustAcc / Mathf.Pow(MaxSpeed, 3f);
		} else {
			// Version 1: deceleration ≈ static·v + k·v³, with k = (main - static) / MaxSpeed², so
			// at MaxSpeed it sums to main·MaxSpeed = MaxThrustAcc. Example: 4.5 m/s² and 216.7 m/s
			// give main ≈ 0.0208, and static is capped at ≈ 0.0166.
			float mainFactor = MaxThrustAcc / MaxSpeed;
			if ((staticDragFactor > 0.8f * mainFactor)) {
				staticDragFactor = 0.8f * mainFactor;
				Debug.Log("Static Drag Factor Too High!!");
			}
			dynamicDragFactor = (mainFactor - staticDragFactor) / Mathf.Pow(MaxSpeed, 2f);
		}
		originalAngularDrag = ownRigid.angularDrag;

		// Setting the property also computes FlapsPosition, which needs IdxFlapsFull above zero.
		FlapsIndex = 0;
		AutoFlaps = true;

		AdditionalDragFactor = 1f;

		// Sized for the largest damage index plus its offsets; all slots start at 0, meaning
		// working.
		malfunctions = new float[ 100 ]; // negative when broken

		if (!string.IsNullOrEmpty(ProxyCollidersName)) {
			GameObject proxyObj = (GameObject) Instantiate(Resources.Load(ProxyCollidersName));
			proxyColliders = proxyObj.GetComponent<ProxyColliders>();
		}

		// FlatForward stays up until the first Move computes it; TotalWind -1 makes CalculateWind
		// read the wind magnitude on first use.
		FlatForward = Vector3.up;
		FlatRight = transform.right;
		TotalWind = -1f;

		initialized = true;
	}
		
	
	void Awake() {
		ExplicitInit();

		// A new Bounds is a zero-size box at the local origin, so the origin always ends up inside
		// the merged bounds.
		Bounds totalBounds = new Bounds(); // Local bounds...
		foreach (MeshFilter mf in MainFuselageMeshes)
			totalBounds.Encapsulate(mf.sharedMesh.bounds);
		Length = totalBounds.size.z;
		WingSpan = totalBounds.size.x;

		// Half the diagonal of the merged box; the front and rear z are taken around the box
		// center.
		SizeExtent = totalBounds.size.magnitude * 0.5f;
		FrontMostZCoord = totalBounds.center.z + Length * 0.5f;
		RearMostZCoord = totalBounds.center.z - Length * 0.5f;

		wheelColliders = GetComponentsInChildren<WheelCollider>();
		// Walks backwards and swaps each collider toward its slot: the steerable wheel to 0, a
		// wheel with negative local x to 1, any other to 2. Every left wheel rewrites the
		// back-wheel z, suspension distance and WheelBase.
		for (int i = wheelColliders.Length - 1; i >= 0; --i) {
			int bestIdx; // move the nose, left and right wheel colliders at the beginning of the array
			WheelCollider wc = wheelColliders[i];
			if (wc == SteerableWheel)
				bestIdx = 0; // nose gear
			else if (wc.transform.localPosition.x < 0) {
				bestIdx = 1; // left main gear

				backWheelCollidersLocalZ = wc.transform.localPosition.z;
				backWheelCollidersSuspDist = wc.suspensionDistance;

				WheelBase = Mathf.Abs(SteerableWheel.transform.localPosition.z - backWheelCollidersLocalZ);

			} else
				bestIdx = 2;
			if (i != bestIdx) {
				wheelColliders[i] = wheelColliders[bestIdx];
				wheelColliders[bestIdx] = wc;
			}
		}
			
		// Store initial (localPositions)  / angles for better positioning during runtime
		foreach (GearWheelsModels gwms in WheelsModels) {
			// The parent of the first wheel transform is the suspension: axial ones store their
			// rest height, swinging ones their rest X angle folded into [-180, 180].
			Transform trans = gwms.Trans[0].parent;
			if (gwms.SuspensionType == GearWheelsModels.Suspension.Axial)
				gwms.InitialSuspensionPos = trans.localPosition.y;
			else
				gwms.InitialSuspensionPos = Useful.ClampAngle180(trans.localEulerAngles.x);
		}

		// Store initial (localEuler) angles for better positioning during runtime
		foreach (ControlSurface cs in ControlSurfaces) {
			// Rest pose that ControlSurface.Rotate composes each deflection onto.
			cs.DefaultLocalRotation = cs.Trans.localRotation;

			if (cs.Surface == ControlSurface.TypeSurf.Flaps)
				FlapsMaxAngle = Mathf.Abs(cs.Angle);
		}

		damageable = GetComponent<Damageable>();
		float bellyLandingSpeed = damageable.GetBellyLandingSpeed();
		// Uses the Damageable value when above 0.1, else LandingSpeed, and subtracts 1 either way,
		// e.g. 66.7 becomes 65.7.
		BellyLandingSpeed = (bellyLandingSpeed > 0.1f ? bellyLandingSpeed : LandingSpeed) - 1f;

		// With RollInputEffect 3 this is 1.8: the first wing-tip hit leaves 1.2 and the second
		// clamps it to 0.
		rollEffectDamageValue = RollInputEffect * 0.6f;

		wingsHealth = 1f;
	}
		
	void Start() {
		// Needs wheelColliders from Awake, so this cannot run earlier.
		ResetRigidbodyParams();

		gearAnimation = GetComponent<Animation>();
		if (gearAnimation != null) {
			if (string.IsNullOrEmpty(GearAnimClipName))
				GearAnimClipName = gearAnimation.clip.name;
			
			// Plays the clip backwards, the lowering direction, from 10% of its length, so it
			// reaches the gear-down end almost at once.
			AnimationState gearClip = gearAnimation[GearAnimClipName];
			gearClip.layer = 0;
			gearClip.speed = -1f;
			gearClip.time = gearClip.length * 0.1f;
			gearAnimation.Play(GearAnimClipName);
		}

		float engRPM;
		// A positive value means SetInFlight ran before Start: the engines spin at the throttle's
		// RPM and the body flies along the AoA axis at that speed; otherwise the gear starts down
		// and the engines take EnginesInitialRPM.
		if (setInFlightSpeed > 0f) {
			IsGrounded = false;
			engRPM = Mathf.Lerp(EngineIdleRPM, EngineFullRPM, Throttle);

            axisAoAWorld = transform.TransformDirection(axisAoALocal); // = (axisAoALocal) always in SetInFlight()
			prevVelocity = axisAoAWorld * setInFlightSpeed;
			ownRigid.velocity = prevVelocity;

			CalculateAltitudeAndGroundDist();
		} else {
			GearDown = true;
			engRPM = EnginesInitialRPM;
		}

		// Tire smoke is registered with the follow cameras here and unregistered in OnDestroy.
		foreach (GearWheelsModels gwm in WheelsModels)
			Useful.UseFollowCams.AddReposParticles(gwm.TiresSmoke);

		foreach (EnginePropFan engine in Engines) {
			engine.BladesAngle = BladeAngleIdle;
			engine.RPM = engRPM; 
		}

		if (proxyColliders)
			proxyColliders.Init(transform, ProxyCollidersName);
	}

	/// <summary>
	/// Also destroys the proxy collider instance, which is a separate scene object from
	/// ExplicitInit.
	/// </summary>
	protected virtual void OnDestroy() {
		foreach (GearWheelsModels gwm in WheelsModels)
			Useful.UseFollowCams.RemoveReposParticles(gwm.TiresSmoke);
		if (proxyColliders != null) {
			Destroy(proxyColliders.gameObject);
			proxyColliders = null;
		}
	}



	// Simulate the aerodynamic effects of the aircraft
	//  (flight, drag, lift etc.)
	public void Move(float dt, float rollInput, float pitchInput, float yawInput, float throttleInput, float brakesInput, bool rollAbsolute, int pitchAbsolute, int throttleState) {

		// Move runs once per physics step. Engine ratios come first so that a zero ratio can force
		// the throttle to zero below. The order then matters: CalculateForwardSpeed reads the
		// AngleOfAttack left from the previous call, and ApplyGLimit reads the previous GFactor.
		CalculateEnginesActiveRatio();

		bool throttleAbsolute, throttleNewInput;
		// throttleState: negative means no new input this call, magnitude 2 means an absolute
		// target, anything else a rate. So -2 is an absolute hold and 1 a relative change.
		if (throttleState < 0) {
			throttleAbsolute = throttleState == -2;
			throttleNewInput = false;
		} else {
			throttleAbsolute = throttleState == 2;
			throttleNewInput = true;
		}

		// Absolute roll and pitch values are target angles in radians and are not clamped; rate
		// inputs are clamped to [-1, 1].
		if (!IsMostlyDestroyed) { // ~ because user needs to land safely in place! and also maybe needs time to grab possible elements...
			RollInput = rollAbsolute ? rollInput : Mathf.Clamp(rollInput, -1f, 1f);
			PitchInput = pitchAbsolute > 0 ? pitchInput : Mathf.Clamp(pitchInput, -1f, 1f);
			YawInput = Mathf.Clamp(yawInput, -1f, 1f);
			ThrottleInput = Mathf.Clamp(throttleInput, throttleAbsolute ? 0f : -1f, 1f);
			BrakesInput = brakesInput;

			// With no engine running the throttle is steered absolutely toward 0, so it winds down
			// at ThrottleChangeRate.
			if (EnginesActiveRatio == 0f) { // all engines off
				ThrottleInput = 0;
				throttleAbsolute = true;
			}

			// Reset reverse mode if throttle is pushed forward
			if (throttleInput > 0 && reverserState != 0)
				reverserState = 0;
			
		} else { // mostly destroyed: no more control
			// When mostly destroyed, roll, pitch and yaw inputs keep their last values, and the
			// throttle input is 0 absolute or -1 relative, draining it either way.
			rollAbsolute = false;
			pitchAbsolute = 0;
			ThrottleInput = throttleAbsolute ? 0 : -1;
			BrakesInput = 0;
		}
			
		// Target speed uses the new YawInput but the GroundDist from the previous call.
		CalculateTargetSpeed();

		// Calculate several useful variables
		CalculateGeneralValues(dt);

		CalculateForwardSpeed();

		CalculateThrust(dt, throttleAbsolute, throttleNewInput);
		// Roll and pitch angles must precede AdjustPitchRollYawInputs, which compares them with
		// absolute targets and auto-levels from them.
		CalculateRollAndPitchAngles(dt);
		AdjustPitchRollYawInputs(rollAbsolute, pitchAbsolute);


		AutoSpeedBrakes();
		CalculateAngleOfAttackAndDeflection();
		CalculateDrag();
		// liftFactor feeds both the weathercock strength and the lift force; the weathercock
		// factor it yields scales control torque.
		float liftFactor = CalculateLiftFactor();
		float aerodynamicEffectFactor = CalculateAerodynamicEffect(dt, liftFactor);


		CalculateWind(dt); // do it before forces, as we want to override wind (if above water, etc.)
		ApplyForces(liftFactor);
		ApplyTorque(aerodynamicEffectFactor);

		// Altitude is measured after forces are queued; the ground point under the aircraft places
		// the gear models.
		Vector3 proxyGndProjPoint = CalculateAltitudeAndGroundDist();
		UpdateLandingGear(dt, proxyGndProjPoint);
		UpdateControlSurfaces(dt);
		UpdatePropFans(dt);

		// GFactor uses this call's Acceleration; the G limiter reads it on the next call.
		CalculateGFactor(dt);
		CheckForEmergencies(dt);

		// By now Start and UpdateLandingGear have used the in-flight speed.
		if (setInFlightSpeed != 0f) // in-flight setup only works once
			setInFlightSpeed = 0f;
		
		if (proxyColliders)
			proxyColliders.Refresh(dt);
	}

	/// <summary>
	/// Counts engines at or above idle, e.g. 3 of 4 gives 0.75. An engine with RPM between 0 and
	/// idle is spinning up and makes the shutdown variant 0 rather than -1; negative RPMs, spinning
	/// down, count as neither.
	/// </summary>
	protected void CalculateEnginesActiveRatio() {
		int activeEnginesCnt = 0;
		bool canStart = true;
		foreach (EnginePropFan engine in Engines) {
			if (engine.RPM >= EngineIdleRPM) {
				activeEnginesCnt++;
			} else if (engine.RPM > 0f) { // i.e. is in transition
				canStart = false;
			}
		}
		if (activeEnginesCnt == 0) {
			EnginesActiveRatio = 0f;
			EnginesActiveRatioWithShutdown = canStart ? -1 : 0;
		} else {
			EnginesActiveRatio = EnginesActiveRatioWithShutdown = (float) activeEnginesCnt / (float) Engines.Length;
		}
	}

	/// <summary>
	/// Produces a target speed in m/s, or -1 for none; AutoSpeedBrakes then brakes toward it.
	/// </summary>
	protected virtual void CalculateTargetSpeed() { // is virtual because chopper has its own auto brakes
		float trgtSpeed = -1f;
		// Auto brakes: follow a formation leader if one is set; otherwise in the air aim for
		// landing or approach speed, and on the ground aim for a taxi speed from 80 km/h straight
		// ahead down to MinTurnAutoSpeed at full yaw, using yaw² (yaw 0.5 goes 25% of the way).
		if (AutoBrakes) {
			if (formationMode > ModeFormation.None) {
				AircraftPhysics alaircraft = formationLeadAircraft;
				if (alaircraft != null) {
					bool followOnly = formationMode != ModeFormation.FollowThenCancel; // only slow down (when necessary) and stabilize yourself, never catch up (e.g. when landing)
					// The headings must agree (cosine above 0.1, under about 84 degrees apart)
					// before distances are used; otherwise only follow-only mode sets MaxSpeed.
					float forwardCos = Vector3.Dot(FlatForward, alaircraft.FlatForward);
					if (forwardCos > 0.1f) { // both aircrafts look at same horizontal side at least a bit; mandatory to not catch up crazily at times!
						Vector3 myRearCenter = Position + Forward * FrontMostZCoord;
						Vector3 aRearCenter = alaircraft.Position + alaircraft.Forward * alaircraft.RearMostZCoord;
						Vector3 onPlane = Useful.GetPlanarVector(aRearCenter - myRearCenter);
						// Positive forwardDist means the leader is ahead along its own heading.
						float forwardDist = Vector3.Dot(onPlane, alaircraft.FlatForward);
						if (followOnly) {
							// Follow-only: beyond 1000 m ahead or 500 m behind, the target is
							// MaxSpeed. In between ahead, it blends from the leader's speed to
							// MaxSpeed, e.g. at 501 m halfway; the leader's speed is divided by
							// the heading cosine and kept at least LandingSpeed.
							if (forwardDist > 1000f || forwardDist < -500f)
								trgtSpeed = MaxSpeed;
							else if (forwardDist > 0f) { // a few meters but rather far off...
								float lerp = Mathf.InverseLerp(2f, 1000f, forwardDist);
								trgtSpeed = Mathf.Lerp(Mathf.Max(LandingSpeed, alaircraft.ForwardSpeed / forwardCos), MaxSpeed, lerp);
							} else { // the other AC is behind us...
								// Leader behind or level: from LandingSpeed at 500 m behind up to
								// about 90% of the leader's speed at zero, never under
								// LandingSpeed.
								float lerp = Mathf.InverseLerp(-500f, 2f, forwardDist);
								trgtSpeed = Mathf.Lerp(LandingSpeed, Mathf.Max(LandingSpeed, alaircraft.ForwardSpeed * 0.9f), lerp);
							}
						} else if (forwardDist > -50f && forwardDist < 1000f) {
							float distAlongUs = Vector3.Dot(onPlane, Forward);
							// Squared distance perpendicular to our forward axis, by Pythagoras on
							// the planar offset.
							float fwdDistSqr = onPlane.sqrMagnitude - distAlongUs * distAlongUs;
							if (fwdDistSqr < 10000f) { // sideways distance under 100m
								float lerp = Mathf.InverseLerp(2f, 1000f, forwardDist);
								trgtSpeed = Mathf.Lerp(Mathf.Max(LandingSpeed, alaircraft.ForwardSpeed / forwardCos), MaxSpeed, lerp);
							}
						}
					} else
					if (followOnly)
						trgtSpeed = MaxSpeed;
				}

				// No target was found, so the formation and auto brakes are switched off.
				if (trgtSpeed < 0f) // lead aircraft gone or not in proximity
					SetFormationAutoBrakes(null, ModeFormation.None, 0);
			} else
			if (GroundDist > 2f)
				trgtSpeed = GearDown ? LandingSpeed : ApproachSpeed;
			else
				trgtSpeed = Mathf.Lerp(80f * Useful.KMHtoMS, MinTurnAutoSpeed, YawInput * YawInput); // in [ 80 km/h, MinTurnAutoSpeed ]
		}

		if (trgtSpeed < 0f) {
			// Without an auto-brake target: hold near beforeCriticalSpeed if the vibration limiter
			// applies, else the wanted speed while regulating, else -1.
			if (LimitVibrationSpeed && VibrationFactor > 0.2f)
				trgtSpeed = beforeCriticalSpeed;
			else
				trgtSpeed = wantedSpeedRateSign != 0f ? wantedSpeed : -1f; // either the wanted speed or stay normal
		}
		TargetSpeed = trgtSpeed;
	}

	// Things we need to calculate for several other
	//   methods in this class.
	protected virtual void CalculateGeneralValues(float dt) { // virtual because the heli needs some specifics
		// Velo is cached here for VeloNorm and the later steps.
		Velo = ownRigid.velocity.magnitude; // Fastest

		// Finite-difference acceleration; zero when dt is zero, to avoid dividing by it.
		Acceleration = dt > 0f ? (ownRigid.velocity - prevVelocity) / dt : Vector3.zero;
		prevVelocity = ownRigid.velocity;

		vibration = (vibration + dt * FrequencyVibration) % (2f * Mathf.PI);

		// TRANSFORM DIRECTION OPERATIONS ARE SLOW!!
		axisAoAWorld = transform.TransformDirection(axisAoALocal);

		// Thrust and wing axes are taken as the AoA axis every call.
		axisThrust = axisWings = axisAoAWorld;
	}

	// Local space- uses the plane up direction, but the local z axis (or max up
	//   AoA axis) to determine forward speed.
	protected virtual void CalculateForwardSpeed()
    {
		// As AngleOfAttack grows toward its maximum, the measuring direction slerps from local
		// forward to axisMaxAoA, e.g. AoA 12.5 with max 25 uses the halfway direction. The 180
		// value set at low speed clamps to axisMaxAoA.
		float lerp = Mathf.InverseLerp(0f, AngleOfAttackMax, AngleOfAttack);
		Vector3 fwdRayDir = Vector3.Slerp(Vector3.forward, axisMaxAoA, lerp);

		Vector3 localVelo = transform.InverseTransformDirection(ownRigid.velocity);
		// Signed speed along that direction; ForwardSpeed drops the backward part.
		FwdAndBackSpeed = Vector3.Dot(fwdRayDir, localVelo);
		ForwardSpeed = Mathf.Max(0f, FwdAndBackSpeed);
	}

	protected virtual void CalculateThrust(float dt, bool throttleAbsolute, bool throttleNewInput)
    {
		// Engine throttle, and reverser control if any
		float wantedEngineThrust = 0f;
		// Engaged reversers give a positive thrust magnitude, flipped in ApplyForces. It is zero
		// while the brakes are pressed at a standstill, and the throttle is forced to spool down
		// to 0 meanwhile.
		if (reverserState == 1) { // revers state on by user somehow...
			if (ReversersNoBrakes) {
				wantedEngineThrust = EnginesActiveRatio * ReverserPercentage * MaxThrustAcc; 
			}
			
			// reset stuff; changing speed direction should not mean that throttle is reset, so the plane can never go in reverser
			ThrottleInput = 0f;
			throttleAbsolute = true;
		}

		// Absolute mode steps toward the target at ThrottleChangeRate per second (0 to 1 at 0.5/s
		// takes 2 s); relative mode treats the input as a rate and clamps to [0, 1].
		if (throttleAbsolute) {
			if (ThrottleInput > Throttle)
				Throttle = Mathf.Min(Throttle + ThrottleChangeRate * dt, ThrottleInput);
			else if (ThrottleInput < Throttle)
				Throttle = Mathf.Max(ThrottleInput, Throttle - ThrottleChangeRate * dt);
		} else
			Throttle = Mathf.Clamp01(Throttle + ThrottleInput * ThrottleChangeRate * dt);

		if (reverserState == 0) {
			wantedEngineThrust = EnginesActiveRatio * Throttle * MaxThrustAcc;
		}
			
		// Closes 30% of the gap to the wanted thrust on every call, whatever dt is.
		ThrustAcc = Mathf.Lerp(ThrustAcc, wantedEngineThrust, 0.3f);
	}

	private void CalculateRollAndPitchAngles(float dt) {
		// Flat forward = componentZ (forwardDir)
		Vector3 flatForward = Useful.ChangeVector3(transform.forward, Useful.ElemName.Y, 0f);
		// A forward vector that is nearly vertical has no usable horizontal part, so angles are
		// only updated above this threshold.
		if (flatForward.sqrMagnitude > 1e-6f) {
			flatForward.Normalize();
			// Nose 10 degrees up gives about -0.1745 rad.
			PitchAngle = -Mathf.Atan2(transform.forward.y, Vector3.Dot(flatForward, transform.forward));

			FlatRight = Vector3.Cross(Vector3.up, flatForward);
			Vector3 localFlatRight = transform.InverseTransformDirection(FlatRight);
			// Roll from the horizontal right axis seen in local space: 0 with wings level, sign
			// following the local y of that axis.
			RollAngle = Mathf.Atan2(localFlatRight.y, localFlatRight.x);

			// 360.0f - xxx because the X axis (yaw) is reversed (left == right, right == left)
			float headingDegs = Vector3.Angle(Vector3.forward, flatForward);
			Heading = flatForward.x >= 0f ? headingDegs : 360.0f - headingDegs;
		} else { // pointing straight up or down
			// Pitch, roll and heading keep their previous values in this case.
			flatForward.y = 1f;
			FlatRight = transform.right;
		}
		FlatForward = flatForward;

		// Cross of the AoA axis with local right: local up tilted with the AoA axis, used for lift
		// and yaw torque.
		RealForceUp = Vector3.Cross(axisAoAWorld, transform.right);
	}

	private void AdjustPitchRollYawInputs(bool rollAbsolute, int pitchAbsolute) {
		// Absolute roll: input magnitude = (error / AbsoluteRollSlowAng clamped to 1) raised to 1
		// + (error / AbsoluteSmallDifAng clamped). With 30 and 2 degrees, a 15 degree error gives
		// 0.5² = 0.25 and a 1 degree error 0.033^1.5 ≈ 0.006.
		if (rollAbsolute) {
			float wantedAngle = RollInput;
			float adjustSign = Mathf.Sign(wantedAngle - RollAngle);
			float rollMaxAngle = adjustSign * (wantedAngle - RollAngle);
			float lerp = Mathf.InverseLerp(0.0f, AbsoluteRollSlowAng, rollMaxAngle);
			RollInput = adjustSign * Mathf.Pow(lerp, 1f + Mathf.InverseLerp(0f, AbsoluteSmallDifAng, rollMaxAngle));
		}
		// Raw roll is taken before auto-leveling, so it shows what the pilot or absolute mode
		// asked for.
		RollInputRaw = RollInput; // get up to this point
		
		// world space mode
		if (pitchAbsolute >= 1) { // absolute pitch angle (1) or pitch elevation (2)
			// Same shaping as roll, against PitchAngle with its nose-up-negative sign; mode 1 uses
			// AbsolutePitchSlowAng, mode 2 AbsoluteElevationSlowAng.
			float wantedPitchAngle = PitchInput;
			float adjustSign = Mathf.Sign(wantedPitchAngle - PitchAngle);
			float pitchMaxAngle = adjustSign * (wantedPitchAngle - PitchAngle);
			float maxAngle = pitchAbsolute == 1 ? AbsolutePitchSlowAng : AbsoluteElevationSlowAng;
			float lerp = Mathf.InverseLerp(0f, maxAngle, pitchMaxAngle);
			PitchInput = adjustSign * Mathf.Pow(lerp, 1f + Mathf.InverseLerp(0f, AbsoluteSmallDifAng, pitchMaxAngle));
			PitchElevation = wantedPitchAngle;
		}

		// We don't ever want to apply 100 percent AutoRollLevel force, because the user then can't ever bank the plane....
		float rollSignGN = Mathf.Sign(RollAngle);
		float rollAngleGN = RollAngle * rollSignGN;
		// Only without roll input: small rolls get a proportional counter-input (0.05 rad with
		// gain 0.1 gives -0.005); beyond AutoRollMaxAngle the counter-input is capped, using the
		// small gain while pitching.
		if (RollInput == 0) {
			if (rollAngleGN < AutoRollMaxAngle)
				RollInput = -RollAngle * AutoRollLevel;
			else
				RollInput = -rollSignGN * AutoRollMaxAngle * (PitchInput == 0f ? AutoRollLevel : AutoRollLevelSmall);
		}

		YawInputRaw = YawInput;
		// Modes 0 and 1 use rate pitch with auto-pitch, banked turns and the G limiter; mode 2
		// steers toward an elevation through pitch and yaw.
		if (pitchAbsolute < 2) {
			PitchInputRaw = PitchInput; // get up to this point...

			// Auto-pitch only flies gear up, above take-off speed, with no pitch input and either
			// over 60% thrust or in formation.
			if (PitchInputRaw == 0 && !GearDown && ForwardSpeed > TakeOffSpeed) { // let wings fight losing speed and wanting to "return" level...
				if (ThrustAcc > 0.6f * MaxThrustAcc || formationMode != ModeFormation.None) { // other we don't have enough "power" to compensate that...
					// Pitch offset by the in-flight AoA (kept in degrees, converted here) so level
					// flight along the AoA axis counts as zero.
					float pitch = PitchAngle + AngleOfAttackInFlight * Mathf.Deg2Rad;
					float pitchSign = Mathf.Sign(pitch);
					// Strength falls linearly to zero as the offset pitch reaches
					// AutoPitchMaxAngle, and the last factor reaches full strength only from 1
					// degree of error.
					float pitchMaxAngle = Mathf.Max(0f, (AutoPitchMaxAngle - pitchSign * pitch) / AutoPitchMaxAngle);
					PitchInput = -pitchSign * pitchMaxAngle * AutoPitchLevel * Mathf.Clamp01(pitchSign * pitch * Mathf.Rad2Deg);
				}
			}

			// Needed  for computation of automatic banked turning ;) 
			if (PitchInputRaw <= 0f && rollAngleGN < Useful.PiTimes126) { // above 126 degrees of roll angle, you turn the other way...
				// Sine of roll, e.g. 30 degrees gives 0.5, fed to ApplyTorque as a turning torque.
				bankedTurnAmount = Mathf.Sin(RollAngle);
			} else {
				bankedTurnAmount = 0f;
			}

			// Runs only in modes 0 and 1; mode 2 reaches it through
			// GetYawInputInAbsoluteElevationMode.
			ApplyGLimit();

		} else { // isAbs 2 (for the moment just pitch elevation)
			// Sideways share of the command: 0 wings level, 1 at RollAngleForMaxTurn or more.
			float lerp = Mathf.InverseLerp(0f, RollAngleForMaxTurn, rollAngleGN); // get decreased pitch/ing strength, so we don't do -other type- loops when slightly banked aircraft...
			// Get the normalized vector to the target elevation and down...
			Vector3 currentGlidePath = FlatRight * lerp * rollSignGN - Vector3.Cross(axisAoAWorld, FlatRight) * PitchInput;

			float by, bx;
			// The wanted direction is split into up and right parts; by becomes the pitch input
			// (negated since positive pitch is nose down) and bx the yaw command.
			float dotUp = Vector3.Dot(currentGlidePath, RealForceUp);
			float dotRt = Vector3.Dot(currentGlidePath, transform.right);
			float signUp = Mathf.Sign(dotUp);
			float signRt = Mathf.Sign(dotRt);
			dotUp *= signUp;
			if (dotUp > 1e-6f) {
				dotRt *= signRt;
				if (dotRt > 1e-6f) { // not near 0
					// The larger part is rescaled to the larger of the roll share and
					// |PitchInput|, and the smaller keeps its ratio.
					float main = Mathf.Max(lerp, Mathf.Abs(PitchInput));
					if (dotUp > dotRt) {
						dotRt *= main / dotUp;
						dotUp = main; // = lerp max
					} else {
						dotUp *= main / dotRt;
						dotRt = main;
					}
					// Each axis' part times its torque effect. The side with the larger product is
					// scaled down by the ratio of the products, and when both are below 1e-6
					// neither moves.
					float yawEffectiveness = YawInputEffect * dotUp;
					float pitchEffectiveness = PitchInputEffect * dotRt;
					if (yawEffectiveness < pitchEffectiveness && pitchEffectiveness > 1e-6f) {
						// Up stays the same
						by = -signUp * (yawEffectiveness / pitchEffectiveness) * dotRt;
						bx = signRt * dotRt;
					} else if (yawEffectiveness > 1e-6f) {
						// Right stays the same
						by = -signUp * dotUp; 
						bx =  signRt * (pitchEffectiveness / yawEffectiveness) * dotUp;
					} else
						by = bx = 0f; // don't move somehow...
				} else {
					by = -signUp * dotUp;
					bx =  0f;
				}
			} else {
				by = 0f;
				bx =  signRt * dotRt;
			}

			// Pitch is clamped to [-1, 1] and stored as raw too, since there is no pilot pitch to
			// keep.
			PitchInput = PitchInputRaw = Mathf.Clamp(by, -1f, 1f);

			// We don't do yaw input when sitting on the ground
			if (!IsGrounded) {
				// The yaw is added to the pilot's raw yaw there, after the G limiter may have
				// shrunk the pitch.
				YawInput = GetYawInputInAbsoluteElevationMode(by, bx);
			}

			// Banked-turn assist is off because the yaw command already turns the aircraft.
			bankedTurnAmount = 0f; // Don't want it at the roll pos because we're doing it manually now
		}
	}

	private bool ApplyGLimit() {
		// Nose down (positive input) heads toward negative G. The offset grows only past
		// GLimitNegative: with -3 and rate 0.05, G = -4 adds 0.0167 per call, while G = 1
		// subtracts 0.067 and clamps at 0. The result is held within [0,
		// GLimitNegativePitchInputReduce].
		if (PitchInput > 1e-6f) { // Pitching down...
			float gDiff = GLimitNegativeDeltaFactor * (GLimitNegative - GFactor) / -GLimitNegative;
			gLimitPitchReduction = Mathf.Clamp(gLimitPitchReduction + gDiff, 0f, GLimitNegativePitchInputReduce);
			PitchInput -= gLimitPitchReduction;
			return true;
		} else if (PitchInput < -1e-6f) { // Pitching up...
			// Nose up: with 5.5 and 0.05, G = 6.6 changes the offset by -0.01 per call, and
			// subtracting a negative offset eases the nose-up input; the offset stays within
			// [GLimitPositivePitchInputReduce, 0].
			float gDiff = GLimitPositiveDeltaFactor * (GLimitPositive - GFactor) / GLimitPositive;
			gLimitPitchReduction = Mathf.Clamp(gLimitPitchReduction + gDiff, GLimitPositivePitchInputReduce, 0f);
			PitchInput -= gLimitPitchReduction;
			return true;
		} else
			gLimitPitchReduction = 0f;
		return false;
	}

	protected virtual float GetYawInputInAbsoluteElevationMode(float pitch, float yaw) {
		// When the limiter changed PitchInput, yaw is scaled by the same ratio so the turn
		// direction keeps its shape. The division is only reached when PitchInput, the clamped
		// pitch, was nonzero.
		return Mathf.Clamp(YawInputRaw + (ApplyGLimit() ? yaw * (PitchInput / pitch) : yaw), -1f, 1f);
	}

	private void AutoSpeedBrakes() {
		// Hysteresis around the target to stop brakes flickering. Example: wanted 50 m/s with
		// threshold 0.5 starts braking at 50.5 and releases below 49.5; the offsets are never more
		// than 20% of the target.
		float trgSpeed = TargetSpeed;

		if (trgSpeed < 0f) {
			wantedSpeedRateSign = 0f; // also for clearing any individual messages...
			return; // pilot wants relatlivity constant throttle...
		}

		float absFwdSpeed = Mathf.Abs(FwdAndBackSpeed);
		// Not braking: targets other than the wanted speed switch to braking right at the target.
		if (wantedSpeedRateSign >= 0f) { // maybe we lowered the throttle, which one is not wanted; or gone under the tolerance threshold
			if (trgSpeed == wantedSpeed)
				trgSpeed = Mathf.Min(trgSpeed + wantedSpeedThreshold, trgSpeed * 1.2f); // add back +0.02 speed to avoid messages as long as possible...
			
			if (absFwdSpeed >= trgSpeed)
				wantedSpeedRateSign = -1f;
		} else {
			// Braking: targets other than the wanted speed use 0.02 m/s of slack.
			float speedThreshold = (trgSpeed != wantedSpeed) ? 2f * 1e-2f : wantedSpeedThreshold; // 1e-2 == backupDelta
			trgSpeed = Mathf.Max(trgSpeed - speedThreshold, trgSpeed * 0.8f); // add back -0.02 speed to avoid messages as long as possible...

			if (absFwdSpeed < trgSpeed)
				wantedSpeedRateSign = 1f;
		}

		// Outside formation, pushing the throttle past the limit cancels auto brakes and warns
		// once.
		if (AutoBrakes && Throttle > AutoBrakesThrottleLimit && formationMode == ModeFormation.None) {
			
			AutoBrakes = false; // user wants more speed, so turn the auto brakes off
			wantedSpeedRateSign = wantedSpeed < 0f ? 0 : 1; // return to the initial / original setting if you will

			SendWarningEventMessage(WarningsDisplay.WarnType.AutoBrakesOff); // compare handbrakes analogy
		} // else auto brakes are still on (i.e. for other important warnings), or wanted 0

	}

	// AdjustAngleOfAttack requires that you know the up and forward speed
	protected virtual void CalculateAngleOfAttackAndDeflection() { // is virtual because the heli needs some specifics
		// Below 0.1 m/s forward the angles are meaningless, so AoA is set to 180, which counts as
		// stalled and zeroes lift.
		if (ForwardSpeed > 1e-1f) {
			Vector3 velocity = VeloNorm;
			// 0 when flying along the nose; the velocity 5 degrees below the nose gives an angle
			// of 95 to up, so AoA 5.
			AngleOfAttack = Vector3.Angle(transform.up, velocity) - 90f;
			// Sideslip: positive when the velocity has a component along local right.
			AngleDeflection = 90f - Vector3.Angle(transform.right, velocity);
		} else {
			AngleOfAttack = 180f;
			AngleDeflection = 0f;
		}
	}


	protected virtual void CalculateDrag(float suplimentaryDragFactor = 0) { // versions 0 and 1
		// A fully destroyed aircraft keeps the fixed drag set by IsFullyDestroyed.
		if (IsFullyDestroyed)
			return;

		// Multiplier on the speed-squared term built from the parts below, e.g. base 1, gear 3 and
		// half flaps 0.6 give 4.6.
		float dragThing = suplimentaryDragFactor + AdditionalDragFactor; // e.g. current bombs, rockets etc...
		
		// Spoilers / brakes add drag
		if (BrakeIntensity > 0f) {
			dragThing += BrakeIntensity * SpoilersEffect * SpoilerFactor;
		}

		if (GearDown) {
			dragThing += (!GearDamagedShortcut ? GearAddedDragFactor : GearAddedDragFactor * 0.75f);
		}

		if (FlapsIndex > 0) {
			dragThing += FlapsPosition * FullFlapsDragFactor;
		}
		// FwdAndBackSpeed is negative here, and squaring keeps the added drag positive.
		if (FwdAndBackSpeed < 0f) {
			dragThing += FwdAndBackSpeed * FwdAndBackSpeed * ReverseMoveDragFactor;
		}

		if (DragVersion == 0) {
			ownRigid.drag = (float) (ownRigid.velocity.sqrMagnitude * dynamicDragFactor * dragThing);
		} else {
			ownRigid.drag = (float) (staticDragFactor + ownRigid.velocity.sqrMagnitude * dynamicDragFactor * dragThing);
		}

		// Angular drag grows with forward speed, with MinimumAngularDrag as the floor.
		ownRigid.angularDrag = Mathf.Max(MinimumAngularDrag, originalAngularDrag * ForwardSpeed);
	}

	protected virtual float CalculateLiftFactor() { // vtol is overriding this one...
		float flapsLiftFactor;

		float airSpeed = ForwardSpeed;

		// Simulate flaps
		int computedFlaps = ComputeOptimalFlaps(airSpeed);
		// Auto flaps follow the computed stage with no lift penalty. Manual flaps short of it lose
		// lift: one stage gives 0.5, two give 1 - 0.5 × 2^0.4 ≈ 0.34.
		if (AutoFlaps) {
			FlapsIndex = computedFlaps;
			flapsLiftFactor = 1;
		} else {
			int remainingFlapsStages = computedFlaps - flapsIndex;
			flapsLiftFactor = remainingFlapsStages <= 0 ? 1 : 1f - 0.5f * Mathf.Pow(remainingFlapsStages, 0.4f);
		}

		// Flaps were updated before this so auto flaps still track speed while stalled or with
		// wings lost.
		if (AngleOfAttack >= AngleOfAttackMax || wingsHealth == 0f)
			return 0f; // i.e. loss of lift

		// In case we have fairly high angle of attack,
		// add another factor to the general "lift"
		float wingsAngleOfAttack = AngleOfAttack;
		float liftFact = ComputeLiftFactorTotal(flapsLiftFactor, wingsAngleOfAttack, airSpeed);

		return liftFact * wingsHealth;
	}

	protected int ComputeOptimalFlaps(float airSpeed) {
		int flapsIndexComputed;
		// On the ground, take-off flaps apply between StallSpeed and FullLiftSpeed, or from half
		// StallSpeed at over 75% throttle.
		if (IsGrounded) {
			if (airSpeed < FullLiftSpeed && (airSpeed > StallSpeed || Throttle > 0.75f && airSpeed > StallSpeed * 0.5f))
				flapsIndexComputed = IdxFlapsTakeOff;
			else
				flapsIndexComputed = 0;
		} else {
			if (airSpeed < FullLiftSpeed) {
				// The midpoint of landing and stall speed splits the schedule, e.g. 240 and 180
				// km/h give 210 km/h.
				if (airSpeed > (LandingSpeed + StallSpeed) * 0.5f) { // above middle point
					// Below half thrust with the gear down, landing flaps are used.
					if (ThrustNormalized < 0.5f && GearDown) { // low thrust with the gear down: landing flaps
						flapsIndexComputed = IdxFlapsLanding;
					} else { // going with trust; or gear is up
						if (airSpeed >= TakeOffSpeed) { // in [FullLiftSpeed, TakeOffSpeed]
							float lerp = Mathf.InverseLerp(FullLiftSpeed, TakeOffSpeed, airSpeed);
							flapsIndexComputed = Mathf.RoundToInt(Mathf.Lerp(1f, IdxFlapsTakeOff, lerp));
						} else { // in [TakeOffSpeed, (LandingSpeed + StallSpeed) * 0.5f]
							float lerp = Mathf.InverseLerp(TakeOffSpeed, (LandingSpeed + StallSpeed) * 0.5f, airSpeed);
							flapsIndexComputed = Mathf.RoundToInt(Mathf.Lerp(IdxFlapsTakeOff, IdxFlapsLanding, lerp));
						}
					}
				} else { // under middle point
					// Below the midpoint, stages go from IdxFlapsLanding + 1 up to full as speed
					// falls to StallSpeed.
					float lerp = Mathf.InverseLerp((LandingSpeed + StallSpeed) * 0.5f, StallSpeed, airSpeed);
					flapsIndexComputed = Mathf.RoundToInt(Mathf.Lerp(IdxFlapsLanding + 1, IdxFlapsFull, lerp));
				}
			} else
				flapsIndexComputed = 0;
		}
		return flapsIndexComputed;
	}

	protected float ComputeLiftFactorTotal(float flapsLiftFactor, float wingsAngleOfAttack, float airSpeed) {
		float liftFactorAoA; // [ 0, 0.65, 1, 0.7 ]
		// Lift curve over AoA: 0 at AngleOfAttackInFlight or below, 0.65 at take-off AoA, 1 at
		// optimal, 0.7 at max.
		if (wingsAngleOfAttack < AngleOfAttackTakeOff) {
			liftFactorAoA = Mathf.InverseLerp(AngleOfAttackInFlight, AngleOfAttackTakeOff, wingsAngleOfAttack) * 0.65f;
		} else if (wingsAngleOfAttack < AngleOfAttackOptimal) {
			liftFactorAoA = Mathf.Lerp(0.65f, 1f, Mathf.InverseLerp(AngleOfAttackTakeOff, AngleOfAttackOptimal, wingsAngleOfAttack));
		} else
            liftFactorAoA = Mathf.Lerp(1f, 0.7f, Mathf.InverseLerp(AngleOfAttackOptimal, AngleOfAttackMax, wingsAngleOfAttack));

		// Calculate the final lift factor
		float liftFactorAir = Mathf.InverseLerp(StallSpeed, TakeOffSpeed, airSpeed) * Mathf.InverseLerp(StallSpeed, FullLiftSpeed, airSpeed);
		// Airspeed gives two ramps, e.g. 180, 240 and 360 km/h at 240 give 1 × 0.333. Altitude
		// then fades the result to 0 over the 1000 m above MaxAltitude.
		float result = liftFactorAir * Mathf.InverseLerp(MaxAltitude + 1000f, MaxAltitude, Altitude); // above max altitude + 1km  ->  0
		if (result < 1f) { // above max altitude but not quite at 1000;  or under the max amount in [TakeOffSpeed, FullLiftSpeed] range
			// Partial lift is shaped by 1 - (1 - r)^p, with p from 0.2 to 3 by the AoA factor: r
			// 0.333 at optimal AoA gives 1 - 0.667³ ≈ 0.70.
			float commonLiftPower = Mathf.Lerp(0.2f, 3f, liftFactorAoA);
			result = (1f - Mathf.Pow(1f - result, commonLiftPower)) * flapsLiftFactor; // flaps - as above
		} else if (wingsAngleOfAttack > AngleOfAttackOptimal) {
			// At full airspeed and altitude, the result is 1 up to the optimal AoA and the AoA
			// factor beyond it; the flaps factor applies in these two branches only.
			result = liftFactorAoA * flapsLiftFactor;
		}

		return result;
	}


	private float CalculateAerodynamicEffect(float dt, float liftFactor) { // version 0
		// Make the plane weathercock into the wind
		if (Velo > 1e-1f) { // i.e. > 0.1m/s which is = 0.36km/h
			Vector3 velocity = VeloNorm;
			// The squared alignment factor also ramps in with speed: along the AoA axis at or
			// above TakeOffSpeed it is 1, at half that speed 0.25. The returned value scales
			// control torque in ApplyTorque.
			float velCosine = Vector3.Dot(velocity, axisAoAWorld) * Mathf.InverseLerp(0f, TakeOffSpeed, ForwardSpeed);
			velCosine *= velCosine;

			float effect = AerodynamicEffect * liftFactor * dt;
			if (IsStallingHighAbove) {
				// When stalling high above, the body turns toward its velocity, more strongly the
				// faster it falls, up to StallRecoveryFallSpeed.
				effect = Mathf.Lerp(effect, AerodynamicEffect * StallAutoRecover * dt, Mathf.InverseLerp(0f, StallRecoveryFallSpeed, -ownRigid.velocity.y));
				ownRigid.rotation = Quaternion.Slerp(ownRigid.rotation, Quaternion.LookRotation(ownRigid.velocity, transform.up), effect);
			} else {
				// Otherwise the velocity is bent toward the AoA axis while its magnitude is kept,
				// by a step proportional to lift, alignment, dt and forward speed.
				Vector3 veloViewAxis = GetAxisToBendVelocityVector(velocity);
				ownRigid.velocity = Velo * Vector3.Lerp(velocity, veloViewAxis.normalized, velCosine * effect * GetFactorBendVelocityVector());
			}

			return velCosine;
		}
		return 0f;
	}

	protected virtual Vector3 GetAxisToBendVelocityVector(Vector3 veloNorm) {
		Vector3 axisNY = axisAoAWorld;
		// The vertical part blends by |up.y|: wings level uses the axis' own y, on edge keeps the
		// velocity's y so a steep bank does not bend the climb or descent.
		axisNY.y = Mathf.Lerp(veloNorm.y, axisNY.y, Mathf.Abs(transform.up.y));
		// A tiny blended axis would normalize to nothing, so a small upward y is forced.
		if (axisNY.sqrMagnitude < 1e-4f)
			axisNY.y = 0.02f; // avoid a degenerate axis

		return axisNY;
	}

	protected virtual float GetFactorBendVelocityVector() {
		return ForwardSpeed;
	}


	protected virtual bool CalculateWind(float dt) {
		// Wind magnitude is read once; TotalWind 0 then disables wind for good.
		if (TotalWind < 0f) { // set once, on first use
			TotalWind = WindForce.magnitude;
		}
		if (IsGrounded || GroundDist < 2f || TotalWind == 0f) { // no wind at all when on ground
			LateralWind = 0f;
			return false;
		}

		// Only crosswind along the flat right axis is applied; the return value tells whether it
		// was.
		LateralWind = Vector3.Dot(WindForce, FlatRight);
		return true;
	}

	// Simulate the lift, gravity and wind forces on the plane
	private void ApplyForces(float liftFactor) {
		// Forces are summed as accelerations and multiplied by mass when applied.
		Vector3 forceDirs = Vector3.zero;
		DebugForces = Vector3.zero;
		// Apply the engine force
		float resEngineThrustAcc = GetAdjustedThrustAcc();
		// Thrust acts at the sideways projection of the running engines' mean position, so losing
		// engines on one side adds yaw, e.g. running engines only on the right move it to their
		// side.
		if (!PropsInterlinked) {
			int controlCnt = 0;
			Vector3 centerLoc = Vector3.zero;
			foreach (EnginePropFan engine in Engines)
				if (engine.RPM >= EngineIdleRPM) {
					centerLoc += engine.Trans.position;
					controlCnt++;
				}
			if (controlCnt > 0) { // thrust applied at the lateral center of the running engines
				float centeredCosine = Vector3.Dot(centerLoc / (float) controlCnt - transform.position, transform.right);
				centerLoc = transform.position + centeredCosine * transform.right;
				// Engaged reversers turn the factor 1 - 2 × state into -1, reversing thrust.
				Vector3 thrustForce = resEngineThrustAcc * axisThrust * (float) (1 - 2 * reverserState);
				ownRigid.AddForceAtPosition(thrustForce * ownRigid.mass, centerLoc, ForceMode.Force);
				DebugForces += thrustForce;
			}
		} else if (ThrustAcc > 1e-3f) {
			// Interlinked thrust is added to the shared sum, which is only applied while not
			// mostly destroyed.
			forceDirs += resEngineThrustAcc * axisThrust * (float) (1 - 2 * reverserState);
		}

		// Apply the wings lift
		if (!IsMostlyDestroyed) {
			// A liftFactor of 1 with RealForceUp vertical cancels gravity.
			forceDirs += RealForceUp * Useful.Gravity * liftFactor;

			// Apply lateral and longitude wind, if any...
			forceDirs += FlatRight * LateralWind;
			forceDirs += FlatForward * LongitWind;

			ownRigid.AddForce(forceDirs * ownRigid.mass, ForceMode.Force);

			DebugForces += forceDirs;
			DebugUpDir = RealForceUp;
		} else if (IsFullyDestroyed) {
			// A fully destroyed body gets twice gravity extra on top of the Rigidbody's own
			// gravity.
			ownRigid.AddForce(2f * Physics.gravity, ForceMode.Acceleration);
		}
	}

	protected virtual float GetAdjustedThrustAcc() {
		return ThrustAcc;
	}
		
	private void ApplyTorque(float aeroFactor) {
		Vector3 torque = Vector3.zero;
		Vector3 vibForce = Vector3.zero;

		float velo = ForwardSpeed;

		float torqueFactor, torqueFactorPitchRoll;
		if (!IsMostlyDestroyed) { // we're still in control
			// Control authority scales with forward speed times the weathercock factor, so a slow
			// or slipping aircraft turns weakly.
			torqueFactor = GetTorqueFactor(aeroFactor);
			torqueFactorPitchRoll = velo * aeroFactor;

			// Vibration comes from overspeed, or at least 0.5 when fast and within GroundShakeDist
			// of the ground.
			float vibFactor = Mathf.Max(VibrationFactor, velo > GroundShakeSpeed && GroundDist < GroundShakeDist ? 0.5f : 0f);
			if (vibFactor > 0f) {
				vibForce = vibFactor * transform.forward * Mathf.Sin(vibration) * AmplitudeVibration;
				// At full vibration a sideways shove is added and tail damage is applied on every
				// call.
				if (vibFactor >= 1f) {
					float upSign = Mathf.Sign(transform.up.y);
					vibForce += upSign * AmplitudeVibration * transform.right;
					if (damageable != null)
						damageable.ApplyDamage(Damageable.DamageType.Tail, Damageable.DamageMsgParam.______, false);
				}
			}
		} else
			torqueFactor = torqueFactorPitchRoll = Velo;

		// The pitch boost peaks at FullLiftSpeed and falls to none at TakeOffSpeed below it and at
		// MaxSpeed above it.
		float yawApplyLimit = velo < FullLiftSpeed ? TakeOffSpeed : MaxSpeed;
		// Apply faster pitch when too slow in the air
		float slowPitchEffect = Mathf.InverseLerp(yawApplyLimit, FullLiftSpeed, velo);
		torque += PitchInput * GetPitchTorqueFactor(torqueFactor) * (1f + AdjustSlowPitchEffect * (slowPitchEffect * slowPitchEffect)) * transform.right;
		// Roll acts about the AoA axis and yaw about RealForceUp, so both follow the flight path
		// rather than the raw body axes.
		torque += -RollInput * GetRollTorqueFactor(torqueFactor) * axisAoAWorld;
		torque += YawInput * GetYawTorqueFactor(torqueFactor) * RealForceUp;

		// Simulate banked turning
		if (bankedTurnAmount != 0) {
			// FlatForward.y is 1 only in the near-vertical fallback, where the assist is skipped.
			if (FlatForward.y < 1f) {
				Vector3 bankedDir = Vector3.Lerp(Vector3.Cross(axisAoAWorld, FlatRight), transform.up, BankedTurnOwnUpAxisLerp);
				torque += bankedTurnAmount * BankedTurnEffect * torqueFactorPitchRoll * bankedDir.normalized;
			}
		}


		// Vibration is added in the same units as torque before scaling by mass.
		ownRigid.AddTorque((torque + vibForce) * ownRigid.mass * MassFractionUsedForTorque);

		DebugTorque = torque;
	}

	protected virtual float GetTorqueFactor(float aeroFactor) {
		return ForwardSpeed * aeroFactor;
	}

	protected virtual float GetPitchTorqueFactor(float baseTorqueFactor) {
		return baseTorqueFactor * PitchInputEffect;
	}

	protected virtual float GetRollTorqueFactor(float baseTorqueFactor) {
		return baseTorqueFactor * RollInputEffect;
	}

	protected virtual float GetYawTorqueFactor(float baseTorqueFactor) {
		return baseTorqueFactor * YawInputEffect;
	}


	/// <summary>
	/// Altitude is above Useful.UseOriginY minus GroundClearance. The ray down, with the aircraft
	/// layers left out, reaches 10 m past that altitude; a miss makes GroundDist equal Altitude and
	/// returns the point straight below.
	/// </summary>
	public Vector3 CalculateAltitudeAndGroundDist() {
		// Altitude
		Altitude = transform.position.y - Useful.UseOriginY - GroundClearance; // Fine if usedOrigin is 0

		// GroundUnder
		Ray altimeterProjRay = new Ray(transform.position, -Vector3.up);
		RaycastHit hit;
		if (Physics.Raycast(altimeterProjRay, out hit, Altitude + 10f, layerMaskNoAircraft)) {
			GroundDist = hit.distance - GroundClearance;
			return hit.point;
		} else {
			GroundDist = Altitude;
			return transform.position - Vector3.up * (Altitude + GroundClearance);
		}
	}

	private void Gear(float down) {
		// Gear slots with a negative malfunction keep their colliders as they were.
		GearDown = down > 0f;

		if (wheelColliders != null) {
			// Store our velocity before doing this, then put it back on
			Vector3 velocity = ownRigid.velocity;
			Vector3 angularVelocity = ownRigid.angularVelocity;

			for (int i = wheelColliders.Length - 1; i >= 0; --i)
				if (GetMalfunction(Damageable.DamageType.NoseGear, i) == 0f)
					wheelColliders[i].enabled = GearDown;

			// @NOTE: Need to make sure we don't change velocity when enabling wheel colliders
			ownRigid.velocity = velocity;
			ownRigid.angularVelocity = angularVelocity;

			// Center of mass, inertia and wheel damping are applied again after the colliders
			// change.
			ResetRigidbodyParams();
		}
		
		// Keeps altitude callouts quiet for 0.6 s after the gear moves.
		timerMinimumCalls = 0.6f; // delay the altitude callouts after the gear moves

	}

	// When the landing gear gets fully retracted
	private void GearRetractionComplete() {
		AnimationState gearClip = gearAnimation[GearAnimClipName];
		// Gear objects are hidden only while the clip plays forward (retracting) and the first
		// object is still active.
		if (gearClip.speed > 0f && GearParentObjects.Length > 0 && GearParentObjects[0].activeSelf) { // Raising..
			foreach (GameObject go in GearParentObjects) {
				go.SetActive(false);
			}
		}
	}
		
	private void UpdateLandingGear(float dt, Vector3 gndProjPoint) {
		// After SetInFlight, the retraction plays from 80% and the colliders switch off at once.
		if (setInFlightSpeed > 0f && gearAnimation != null) { // just set in flight: retract the gear
			AnimationState gearClip = gearAnimation[GearAnimClipName];
			gearClip.speed = 1f;
			gearClip.time = gearClip.length * 0.8f;
			gearAnimation.Play(GearAnimClipName);
			Gear(0f);
		}

		int numWheelColliders = 0;
		if (GearDown) {
			float resSteerAngle = 0f;
			float resSpeedAxisFwd;
			float resSpeedAxisFwdNose = 0f;
			float resSpeedAxisFwdLeft = 0f;
			float resSpeedAxisFwdRight = 0f;
			float resHeightNose = 0f;
			float resHeightLeft = 0f;
			float resHeightRight = 0f;
			float hLeft, hRight;

			Vector3 origin = transform.position;
			Vector3 forwardDir = transform.forward;

			float aircraftSpeed = Mathf.Abs(FwdAndBackSpeed);

			float projGndProjPointZ = Vector3.Dot(gndProjPoint - origin, forwardDir);

			float brakeTorque, brakeMaxFactor;
			float brakeIntens = BrakeIntensity;
			// Any braking, or idle thrust via ParkingBrakes, sets brake torque from the graph.
			// brakeMaxFactor goes from 4 at a standstill to 1 at 3 m/s (2.5 at 2.5 m/s), and below
			// 0.4 m/s the brakes go to full.
			if (brakeIntens > 0 || ParkingBrakes > 0) {
				brakeMaxFactor = 1f + Mathf.Clamp01(3f - aircraftSpeed) * 3f;
				if (aircraftSpeed < 0.4f)
					brakeIntens = 1f;
				brakeTorque = -brakeIntens * Useful.GetOutputFromGraph(aircraftSpeed, GearSpeedBrakesEffect) * brakeMaxFactor;
			} else {
				// A small positive torque is later applied as motor torque, so the wheels do not
				// stall when no brakes act.
				brakeTorque = 0.2f; // keep the wheels rolling while not using brakes
				brakeMaxFactor = 0.01f;
			}


			// Wheel contact damage is checked at most every 0.2 s.
			bool evaluateWheelsHits = false;
			if (damageable != null) {
				evaluateWheelsHitsTimer -= dt;
				if (evaluateWheelsHitsTimer <= 0f) {
					evaluateWheelsHits = true;
					evaluateWheelsHitsTimer = 0.2f;
				}
			}

			for (int i = wheelColliders.Length - 1; i >= 0; --i) {
				WheelCollider wheelCollider = wheelColliders[i];
				// A broken wheel is skipped completely: its torques are not updated and it does
				// not count as touching ground.
				if (GetMalfunction(Damageable.DamageType.NoseGear, i) < 0f)
					continue;

				float suspensionDist = 0f;
				WheelFrictionCurve frictionForwardCurve = wheelCollider.forwardFriction;
				WheelHit wheelHit;
				// Positive torque drives the wheel, negative torque is used as brake torque, and
				// the forward grip stiffness follows.
				if (wheelCollider.GetGroundHit(out wheelHit)) {
					++numWheelColliders;
					if (brakeTorque > 0) {
						wheelCollider.motorTorque = brakeTorque;
						wheelCollider.brakeTorque = 0f;
						frictionForwardCurve.stiffness = brakeMaxFactor;
					} else {
						wheelCollider.motorTorque = 0f;
						wheelCollider.brakeTorque = -brakeTorque;
						frictionForwardCurve.stiffness = 1f;
					}
						
					suspensionDist = ComputeSuspensionCompression(wheelHit.point, wheelCollider);
				} else {
					wheelCollider.motorTorque = 0f;
					wheelCollider.brakeTorque = 0f;
					frictionForwardCurve.stiffness = 1f;
				}
				wheelCollider.forwardFriction = frictionForwardCurve;
				// Spin speed for the visual wheels in degrees per second per meter of radius; each
				// model divides it by its own radius.
				if (suspensionDist > 0f)
					resSpeedAxisFwd = FwdAndBackSpeed * Mathf.Rad2Deg;
				else {
					resSpeedAxisFwd = wheelCollider.radius * wheelCollider.rpm * 6f; // i.e. DegPerSec = 360 * RPM / 60f
					if (resSpeedAxisFwd > 0f)
						resSpeedAxisFwd = Mathf.Lerp(0f, FwdAndBackSpeed * Mathf.Rad2Deg, resSpeedAxisFwd);
				}

				if (i == 0) { // steer wheel
					resSteerAngle = wheelCollider.steerAngle; // prev SteerAngle from wheel;  just to get started
					float wantSteer;
					// Caps steering so the turn's lateral acceleration stays at
					// CentrifugalAccLimit: at 10 m/s, limit 3 and wheelbase 10 m, atan2(33.3, 10)
					// ≈ 73.3 gives at most 16.7 degrees, a 33.3 m turn radius.
					if (LimitSteerAngleWithSpeed)
						wantSteer = YawInput * Mathf.Min(MaxSteerAngle, 90f - Mathf.Rad2Deg * Mathf.Atan2(aircraftSpeed * aircraftSpeed * CentrifugalAccLimitInv, WheelBase));
					else
						wantSteer = YawInput * MaxSteerAngle;
					// Steering slews toward the wanted angle at ChangeSteerAngleRate degrees per
					// second.
					if (wantSteer > resSteerAngle)
						resSteerAngle = Mathf.Min(resSteerAngle + ChangeSteerAngleRate * dt, wantSteer);
					else if (wantSteer < resSteerAngle)
						resSteerAngle = Mathf.Max(wantSteer, resSteerAngle - ChangeSteerAngleRate * dt);
					wheelCollider.steerAngle = resSteerAngle;
	
					resSpeedAxisFwdNose = resSpeedAxisFwd;
					resHeightNose = suspensionDist;

					// Sideways grip on the nose wheel blends from MIN to MAX with speed, as set up
					// in ExplicitInit.
					frictionForwardCurve = wheelCollider.sidewaysFriction;
					// at high speeds the more stable the turning yaw yes, but slower one needs wheels to better grip lateral and change direction
					frictionForwardCurve.stiffness = Mathf.Lerp(SideStiffnessSteerWheel.x, SideStiffnessSteerWheel.y, aircraftSpeed * SideStiffnessSteerWheel.z);
					wheelCollider.sidewaysFriction = frictionForwardCurve;

				} else {
					if (i == 1) { // left wheel, not steerable
						resSpeedAxisFwdLeft = resSpeedAxisFwd;

						resHeightLeft = suspensionDist;
					} else {
						resSpeedAxisFwdRight = resSpeedAxisFwd;
						resHeightRight = suspensionDist;
					}
				}

				// Only compressed wheels are sent to the damage check.
				if (evaluateWheelsHits) {
					if (suspensionDist != 0f)
						damageable.EvaluateCollision(wheelCollider, wheelHit.collider, 0, null, null);
				}
			}

			// Within 45 degrees of upright (cosine 0.707), the left and right heights are taken
			// relative to the ground point under the center, using the left wheel.
			if (transform.up.y > 0.707f) {
				// Adjust the heights for the rotation:
				float groundClearance = ComputeSuspensionCompression(gndProjPoint, wheelColliders[1]);
				hLeft  = Mathf.Max(0f, groundClearance + (resHeightLeft - resHeightRight));
				hRight = Mathf.Max(0f, groundClearance + (resHeightRight - resHeightLeft));
			} else { // sideways or backwards; in that case we do not care for rotation...
				hLeft = resHeightLeft;
				hRight = resHeightRight;
			}

			foreach (GearWheelsModels gwm in WheelsModels) { // naturally we adjust the model wheels by using the real physically simulated ones
				var tr = gwm.Trans[0].parent;

				// Spin rate for this model: the collider result divided by the model's own radius.
				float axisAngVelocity = 1f / gwm.Radius;
				float wheelHeight, baseHeight;
				if (gwm.LongitudinalPos == GearWheelsModels.Longitudinal.Steer) { // nose
					axisAngVelocity *= resSpeedAxisFwdNose;
					wheelHeight = resHeightNose;
					baseHeight = 0f;
					// this wheel suspension swivels left or right with the wheel steering dir
					Useful.ChangeTransformLocalEulers(tr, Useful.ElemName.Y, resSteerAngle);
				} else if (gwm.TransversalPos == GearWheelsModels.Transversal.Left) {
					axisAngVelocity *= resSpeedAxisFwdLeft;
					wheelHeight = resHeightLeft;
					baseHeight = hLeft;
				} else if (gwm.TransversalPos == GearWheelsModels.Transversal.Right) {
					axisAngVelocity *= resSpeedAxisFwdRight;
					wheelHeight = resHeightRight;
					baseHeight = hRight;
				} else { // center
					axisAngVelocity *= (resSpeedAxisFwdLeft + resSpeedAxisFwdRight) * 0.5f; // average
					wheelHeight = (resHeightLeft + resHeightRight) * 0.5f;
					baseHeight = (hLeft + hRight) * 0.5f;
				}
				if (gwm.SuspensionType == GearWheelsModels.Suspension.Axial) {
					Useful.ChangeTransformLocalPos(tr, Useful.ElemName.Y, gwm.InitialSuspensionPos + wheelHeight);
				} else {
					// Swivel the wheels with the aircraft height directly from below
					float wheelRayPosY = Mathf.Abs(gwm.Trans[0].localPosition.y);
					// Swinging suspensions interpolate height linearly along the fuselage, from
					// the ground point under the center to the main wheels.
					float heightDiffBackNowDown = (wheelHeight - baseHeight) / (backWheelCollidersLocalZ - projGndProjPointZ);
					float fromRadToDegByWheel = Mathf.Rad2Deg / wheelRayPosY;

					// Walks the wheel transforms and processes each distinct parent suspension
					// once.
					tr = null;
					for (int j = 0; j < gwm.Trans.Length; ++j) {
						Transform tr2 = gwm.Trans[j].parent;
						if (tr2 == tr)
							continue; // only once for each suspension
						tr = tr2;

						float idealAxisDist = Vector3.Dot(tr.position - origin, forwardDir) - wheelRayPosY * 0.5f; // starting point

						wheelHeight = baseHeight + (idealAxisDist - projGndProjPointZ) * heightDiffBackNowDown;
						// Compressed suspensions swing by height over arm length in degrees,
						// capped at the main wheel suspension travel; others ease back 10% per
						// call toward rest.
						if (wheelHeight > 0f)
							tr.localEulerAngles = new Vector3(gwm.InitialSuspensionPos + Mathf.Min(wheelHeight, backWheelCollidersSuspDist) * fromRadToDegByWheel, 0f, 0f);
						else
							tr.localEulerAngles = new Vector3(Mathf.Lerp(Useful.ClampAngle180(tr.localEulerAngles.x), gwm.InitialSuspensionPos, 0.1f), 0f, 0f);
					}
				}
				// Rotate it
				foreach (Transform t in gwm.Trans)
					t.Rotate(axisAngVelocity * dt, 0f, 0f);


				// check and emit smoke when the wheels suddenly start spinning (touch down)
				if (gwm.CrtAngVelocity <= 1f && axisAngVelocity > 90f && gwm.TiresSmoke != null && !gwm.TiresSmoke.isPlaying) {
					// Smoke starts when a wheel that was nearly still (≤ 1 deg/s) suddenly spins
					// above 90 deg/s, meaning touchdown.
					gwm.TiresSmoke.Play();
					if (!string.IsNullOrEmpty(TireSkidCallbackFunction))
						SendMessage(TireSkidCallbackFunction, tr.gameObject, SendMessageOptions.DontRequireReceiver);
				}
				gwm.CrtAngVelocity = axisAngVelocity;
			}
		}

		// With the gear up, only a GroundDist below 0.5 m counts as grounded.
		IsGrounded = numWheelColliders > 0 || GroundDist < 0.5f;

		if (!string.IsNullOrEmpty(GroundRollCallbackFunction))
			SendMessage(GroundRollCallbackFunction, (object) numWheelColliders, SendMessageOptions.DontRequireReceiver);
	}

	private float ComputeSuspensionCompression(Vector3 pointHit, WheelCollider wheelCollider) {
		// Suspension travel minus extension: 0.5 travel, 0.4 radius and a contact 0.7 m below give
		// 0.5 - 0.3 = 0.2 compression.
		return wheelCollider.suspensionDistance - (Vector3.Dot(pointHit - wheelCollider.transform.position, -wheelCollider.transform.up) - wheelCollider.radius);
	}


	protected virtual void UpdateControlSurfaces(float dt) {
		// Spoilers follow the brake intensity scaled like drag; the rudder uses yaw times 0.5 at
		// MaxSpeed up to 1.0 at TakeOffSpeed.
		float brakesIntens = BrakeIntensity * SpoilerFactor;
		float yawHelper = YawInput * 0.5f * (1f + Mathf.InverseLerp(MaxSpeed, TakeOffSpeed, ForwardSpeed)); // try improve yawing at lower speeds
		foreach (ControlSurface cs in ControlSurfaces) {
			switch (cs.Surface) {
			case ControlSurface.TypeSurf.Aileron:
				cs.Rotate(dt, RollInput);
				break;
			case ControlSurface.TypeSurf.Flaps:
				cs.Rotate(dt, FlapsPosition); // [ 0, 1 ]
				break;
			case ControlSurface.TypeSurf.Rudder:
				cs.Rotate(dt, yawHelper);
				break;
			case ControlSurface.TypeSurf.Elevator:
				cs.Rotate(dt, PitchInput);
				break;
			case ControlSurface.TypeSurf.Spoiler:
				cs.Rotate(dt, brakesIntens);
				break;
			case ControlSurface.TypeSurf.Reverser:
				// Reversers move at half speed and use the 0 or 1 state directly.
				cs.Rotate(dt * 0.5f, reverserState); // takes some time to (retract) expand
				break;
			case ControlSurface.TypeSurf.Ruddervator:
				// Ruddervators mix pitch with yaw weighted by the sine of their angle, clamped to
				// [-1, 1].
				cs.Rotate(dt, Mathf.Clamp(PitchInput + yawHelper * Mathf.Sin(cs.Angle), -1f, 1f));
				break;
			}
		}
	}
		
	private void UpdatePropFans(float dt) {
		// The target RPM is the reverser RPM or the throttle's place between idle and full; blades
		// stay at idle angle while thrust is 0.05 m/s² or less.
		float trgEngineRPM = Reversers ? engineReverserRPM : Mathf.Lerp(EngineIdleRPM, EngineFullRPM, Throttle);
		float throttleIdleCoef = ThrustAcc > 0.05f ? 1 : 0; // blades at idle angle when there is no thrust
		float bladesAngle = Mathf.Lerp(BladeAngleIdle, Reversers ? BladeAngleReverse : GetBladeAngle(), throttleIdleCoef);
		// RPM to degrees turned in dt: RPM × 360 / 60 × dt.
		float rotationFactor = 360f / 60f * dt; // degrees per RPM in dt time
		float maxAbsRPMInterlinked = 0f;
		foreach (EnginePropFan engine in Engines) {
			float rpm = engine.RPM;
			float targetRPM, absRPM;
			// Positive RPM moves toward the target, negative RPM (spinning down) toward 0, and
			// exactly 0 stays stopped.
			if (rpm > 0f) {
				targetRPM = trgEngineRPM;
				absRPM = rpm;
			} else { // shutting down
				targetRPM = 0f;
				absRPM = -rpm;
			}
			// The rate grows with RPM up to idle, plus a floor. At half idle it is ≈ 0.501 × 0.5 ×
			// 2000 ≈ 500 RPM/s, while right after Start at 0.1 RPM it is about 1.1 RPM/s.
			rpm = Mathf.MoveTowards(rpm, targetRPM, (Mathf.InverseLerp(0f, EngineIdleRPM, absRPM) + 0.001f) * ThrottleChangeRate * EngineFullRPM * dt);
			absRPM = Mathf.Abs(rpm);

			// Separate props spin at their own rate and only change blade pitch above 5 RPM;
			// blades above idle use the thrust angle.
			if (!PropsInterlinked) {
				engine.Trans.Rotate(engine.SpinAxis, absRPM * rotationFactor, Space.Self);
				if (absRPM > 5f) // ~ there's no sense changing angle when < 5RPM
					engine.ChangeBladesAngle(rpm > EngineIdleRPM ? bladesAngle : BladeAngleIdle);
			} else if (maxAbsRPMInterlinked < absRPM) {
				maxAbsRPMInterlinked = absRPM;
			}
			engine.RPM = rpm;
		}

		if (PropsInterlinked) {
			// Interlinked props all turn by the fastest engine, with idle blades until it exceeds
			// idle RPM.
			float rotationFactLink = maxAbsRPMInterlinked * GetInterlinkedRPMCoef() * rotationFactor;

			if (maxAbsRPMInterlinked <= EngineIdleRPM)
				bladesAngle = BladeAngleIdle;
			
			foreach (EnginePropFan engine in Engines) {
				engine.Trans.Rotate(engine.SpinAxis, rotationFactLink, Space.Self);
				if (maxAbsRPMInterlinked > 5f)
					engine.ChangeBladesAngle(bladesAngle);
			}
		}
	}

	// Angle in degrees for blades AoA
	protected virtual float GetBladeAngle() {
		return BladeAngleForward;
	}

	protected virtual float GetInterlinkedRPMCoef() {
		return 1f;
	}


	// Work out the 'G-Factor' with the velocity from the last frame compared with the velocity now
	private void CalculateGFactor(float dt) {
		Vector3 up = transform.up;
		// Acceleration along local up in g, plus gravity's share along up: steady level flight
		// gives 0 - (-1) = 1, inverted gives -1.
		GFactor = Vector3.Dot(Acceleration, up) / Useful.Gravity - Vector3.Dot(Vector3.down, up);
	}

	private void CheckForEmergencies(float dt) {
		if (IsMostlyDestroyed)
			return;
		// Warnings are only raised for the aircraft currently under control.
		if (Useful.UseCrtControllable.PhysSystem != this) // only for the controlled aircraft
			return;

		// Stall and bank are checked every call; the rest waits for the timer.
		if (IsStallingHighAbove)
			SendWarningEventMessage(WarningsDisplay.WarnType.Stall);
		else if (Mathf.Abs(RollAngle) >= WarnBankAngle)
			SendWarningEventMessage(WarningsDisplay.WarnType.BankAngle);

		checkForEmergenciesTimer -= dt;
		if (checkForEmergenciesTimer <= 0f) {
			checkForEmergenciesTimer = CheckForEmergencyRepeatTime;
			if (Velo > 0.1f) {
				Vector3 veloNorm = VeloNorm;
				// Fires when descending steeper than the sink-rate angle and faster than 30 m/s
				// straight down.
				if (veloNorm.y < -warnSinkRateCosine && ownRigid.velocity.y < -30f)
					SendWarningEventMessage(WarningsDisplay.WarnType.SinkRate);

				// When the flight path strays more than about 18 degrees from the nose (cosine
				// 0.95), the cast restarts from the center locator.
				float forwardCos = Vector3.Dot(veloNorm, Forward);
				if (forwardCos < 0.95f)
					crtLocatorCheckImpact = IndexCenterLocCheckImpacts;

				float warnTime = Useful.CollisionWarnTime;
				// The cast reaches 1.2 times the distance flown in the warning time, but never
				// less than CheckStandardDistance.
				float warnDist = 1.2f * warnTime * Velo;
				float checkDist = Mathf.Max(warnDist, CheckStandardDistance);
				Vector4 locator = LocatorsCheckImpacts[crtLocatorCheckImpact];
				// Moving backwards, the origin is moved 1.5 lengths back along the nose.
				Vector3 castOrigin = transform.TransformPoint(new Vector3(locator.x, locator.y, locator.z));
				if (forwardCos < 0f) // moving backwards
					castOrigin -= Forward * Length * 1.5f;

				Ray impactRay = new Ray(castOrigin, veloNorm);
				RaycastHit hit;
				if (Physics.SphereCast(impactRay, locator.w, out hit, checkDist, layerMaskFull)) {
					checkDist = hit.distance;
					// Warnings need the hit within warning distance and time, with more than 3 m
					// under the aircraft.
					if (checkDist <= warnDist && GroundDist > 3f) {
						float timeToImpact = checkDist / Velo;
						if (timeToImpact <= warnTime) {
							// The hit layer picks the warning: terrain (pull-up when under 40% of
							// warning time) unless landing, structures unless landing, aircraft
							// only while approaching, water always pull-up.
							int layer = hit.transform.gameObject.layer;
							if (layer == Useful.TerrainsLayer) {
								if (!GearDown || GroundDist > 10f && Velo > FullLiftSpeed)
									SendWarningEventMessage(timeToImpact < 0.4f * warnTime ? WarningsDisplay.WarnType.TerrainPullUp : WarningsDisplay.WarnType.Terrain);
							} else if (layer == Useful.StructuresLayer) {
								if (!GearDown || GroundDist > 20f && Velo > GearUpWarningSpeed)
									SendWarningEventMessage(WarningsDisplay.WarnType.Warning);
							} else if (layer == Useful.AircraftLayer) {
								bool approaching = true;
								if (hit.rigidbody != null) {
									float dotVelo = Vector3.Dot(veloNorm, hit.rigidbody.velocity);
									if (dotVelo > 1e-6f)
										approaching = false; // moving away in the same direction
								}
								if (approaching)
									SendWarningEventMessage(WarningsDisplay.WarnType.Warning);
							} else if (layer == Useful.WaterLayer) {
								SendWarningEventMessage(WarningsDisplay.WarnType.PullUp);
							} else {
								SendWarningEventMessage(WarningsDisplay.WarnType.Warning);
							}
							// A hit shortens the wait so the next check comes sooner.
							checkForEmergenciesTimer *= 0.3f;
						}
					}
				}
				// Rotates to the next locator for the next check.
				crtLocatorCheckImpact = (crtLocatorCheckImpact + 1) % LocatorsCheckImpacts.Length;
				LastCheckedDist = checkDist;

				// Overspeed with gear or flaps out is only reported airborne above 3 m and only
				// for undamaged parts.
				if (GroundDist > 3f) {
					if (GearDown && ForwardSpeed > GearUpWarningSpeed && !GearDamagedShortcut)
						SendWarningEventMessage(WarningsDisplay.WarnType.GearSpeedExceeded);
					if (flapsIndex > 0 && ForwardSpeed > FlapsWarningSpeed && !FlapsDamagedShortcut)
						SendWarningEventMessage(WarningsDisplay.WarnType.FlapsSpeedExceeded);
				}
			}
			if (VibrationFactor > 0f)
				SendWarningEventMessage(WarningsDisplay.WarnType.SpeedCritical);
		}

		// Altitude callouts while descending with the gear down
		if (GearDown && GroundDist > 1f) {
			// Callouts need a descent, less than 30 degrees of bank and working gear.
			if (ownRigid.velocity.y < 0f && Mathf.Abs(RollAngle * Mathf.Rad2Deg) < 30f && !GearDamagedShortcut) {
				// Meters to feet.
				float heightFeet = GroundDist * 3.28084f;
				if (heightFeet <= Minimums[10]) {
					// At or below 100 ft, bands 0 to 5 are searched, else 5 to 10; the first band
					// at or above the height is taken.
					int lastIdx = heightFeet <= Minimums[4] ? 5 : 10;
					for (int idx = lastIdx - 5; idx <= lastIdx; ++idx) {
						if (heightFeet <= Minimums[idx]) {
							// A callout needs to enter a lower or equal band, a band other than
							// the last called and an expired timer. From 520 ft the first read
							// only records band 10, and reaching 500 ft calls band 9.
							if (lastMinimumCall != idx && prevMinimum >= idx && timerMinimumCalls <= 0f) {
								// The warning enum must list the minimum callouts in the same
								// order as Minimums, starting at Minimums10.
								SendWarningEventMessage(WarningsDisplay.WarnType.Minimums10 + idx);
								timerMinimumCalls = TimeMinimumCalls;
								lastMinimumCall = idx;
							}
							prevMinimum = idx;
							break;
						}
					}
				}
			}
			if (timerMinimumCalls > 0f)
				timerMinimumCalls -= dt;
		}
	}

	public void SetZeroThrottleInput(bool setThrottleAlso = false) {
		ThrottleInput = 0f;
		if (setThrottleAlso)
			Throttle = 0f;
	}

	public float SetInFlight(float speedKmph, float throttle = -1) {
		// The speed is stored in m/s for Start and Move to use; the velocity itself is only set in
		// Start.
		IsGrounded = false;

		// A negative throttle asks for one estimated from the drag model.
		setInFlightSpeed = speedKmph * Useful.KMHtoMS;
		if (throttle < 0)
			throttle = ComputeThrottleForSpeed(setInFlightSpeed);
		
		Throttle = ThrottleInput = throttle;

		// Aims the nose along the AoA axis reflected upward, so the nose is raised by
		// AngleOfAttackInFlight and the AoA axis ends up level.
		transform.rotation = Quaternion.LookRotation(transform.TransformDirection(Vector3.Reflect(axisAoALocal, Vector3.up)), transform.up);

		return throttle;
	}

	public float SetInFlight(Vector3 pos, Vector3 euler, float speedKmph) {
		transform.position = pos;
		transform.eulerAngles = euler;
		return SetInFlight(speedKmph);
	}

	public float SetInFlightNow(Vector3 pos, Vector3 forward, float speedKmph) {
		// Sets velocity straight away so it works after Start too; the LookRotation replaces the
		// nose-up tilt SetInFlight applied.
		float throttle = SetInFlight(speedKmph);
		transform.position = pos;
		transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
		if (ownRigid == null) // not initialized yet
			ownRigid = GetComponent<Rigidbody>();
		ownRigid.velocity = forward * setInFlightSpeed;
		return throttle;
	}
		
	public float ComputeThrottleForSpeed(float speedMps) {
		// Before ExplicitInit, MaxSpeed is still in km/h, so the m/s speed is scaled to match.
		float speedUnitFactor = initialized ? 1f : 3.6f; // MaxSpeed is still in km/h before initialization
		// Drag model 0: throttle = (v / MaxSpeed)³, so half of max speed needs 0.125.
		if (DragVersion == 0) {
			return Mathf.Clamp01(Mathf.Pow(speedUnitFactor * speedMps / MaxSpeed, 3f));
		}
		double speedKtsToMaxSpeed = System.Math.Min(1d, speedUnitFactor * speedMps / MaxSpeed);
		if (!initialized)
			staticDragFactor = GetComponent<Rigidbody>().drag; // initial design drag factor

		// Thrust that balances drag at v: the full-speed curve plus the static part, weighted by 1
		// - ratio². At half max speed, 216.7 m/s max, 4.5 m/s² and static 0.0166 this gives about
		// 0.42.
		float accRequired = (float) (MaxThrustAcc * System.Math.Pow(speedKtsToMaxSpeed, 3d) + staticDragFactor * speedMps * (1d - System.Math.Pow(speedKtsToMaxSpeed, 2d)));
		return Mathf.Clamp01(accRequired / MaxThrustAcc);
	}

	public void SetWantedSpeed(float wantedSpeed, float speedThreshold = 2e-2f, bool kmph = true) {		
		// A negative speed turns regulation off (rate sign 0); otherwise regulation starts with
		// the speed allowed to rise.
		this.wantedSpeed = kmph ? wantedSpeed * Useful.KMHtoMS : wantedSpeed;
		wantedSpeedThreshold = kmph ? speedThreshold * Useful.KMHtoMS : speedThreshold;
		wantedSpeedRateSign = wantedSpeed < 0 ? 0 : 1;
	}

	public override float GetConsumptionRate(FuelSystem fuelSystem) {
		// Refueling clears a previous out-of-fuel malfunction before anything else.
		if (GetMalfunction(Damageable.DamageType.OutOfFuel) < 0 && fuelSystem.CrtQuantityNormalized > 1e-6f)
			SetMalfunction(Damageable.DamageType.OutOfFuel, 0, 0f);
		float engRatio = EnginesActiveRatio;
		if (engRatio == 0f) {
			return 0f;
		}
		// An empty tank marks the malfunction, warns and spins every engine down.
		if (fuelSystem.CrtQuantityNormalized <= 0f) {
			SetMalfunction(Damageable.DamageType.OutOfFuel, 0, -1f);
			SendWarningEventMessage(WarningsDisplay.WarnType.OutOfFuel);
			foreach (EnginePropFan engine in Engines)
				engine.ShutDown();
			return 0f;
		}

		// Consumption blends to the fuel system's high-altitude coefficient as Altitude reaches
		// MaxAltitude, and follows throttle or reverser share.
		float altitudeFactor = Mathf.Lerp(1f, fuelSystem.ConsRateMaxAltCoef, Altitude / MaxAltitude);
		float commonFactorLerp = ReversersNoBrakes ? ReverserPercentage : Throttle;
		return engRatio * altitudeFactor * fuelSystem.LerpConsumptionRate(commonFactorLerp);
	}

	public float GetEnginesIdleRPMFraction() {
		// Largest engine RPM as a multiple of idle, e.g. 1600 over 800 gives 2; all negative RPMs
		// give 0.
		float commonAbsFracIdle = 0f;
		foreach (EnginePropFan engine in Engines) {
			float absFracIdle = engine.RPM * engineIdleRPMInv;
			if (commonAbsFracIdle < absFracIdle)
				commonAbsFracIdle = absFracIdle;
		}
		return commonAbsFracIdle;
	}

	public bool ToggleEngineState(int idxEngine, bool canIssueWarning = true) {
		EnginePropFan engine = Engines[ idxEngine ];
		// Refusals come in order: broken engine, starting, spinning down; otherwise a stopped
		// engine starts unless fuel is out, and a running one shuts down.
		if (GetMalfunction(Damageable.DamageType.Engine1, idxEngine) < 0f) {
			if (canIssueWarning)
				SendWarningEventMessage(WarningsDisplay.WarnType.EngineDefective);
			return false;
		} else if (engine.IsStarting(EngineIdleRPM)) {
			if (canIssueWarning)
				SendWarningEventMessage(WarningsDisplay.WarnType.EngineStarting);
			return false;
		} else if (engine.IsShuttingDown) {
			if (canIssueWarning)
				SendWarningEventMessage(WarningsDisplay.WarnType.EngineShuttingDown);
			return false;
		} else {
			if (engine.RPM == 0f) { // fully stopped
				if (GetMalfunction(Damageable.DamageType.OutOfFuel, 0) < 0) {
					if (canIssueWarning)
						SendWarningEventMessage(WarningsDisplay.WarnType.OutOfFuel);
					return false;
				}
				engine.Start();
			} else {
				engine.ShutDown();
			}
			return true;
		}
	}
		
	public bool ToggleAutoBrakes(bool canIssueWarning = true) {
		// Auto brakes work through the spoilers, so either wing's malfunction blocks them.
		if (GetMalfunction(Damageable.DamageType.LeftWing) < 0 || GetMalfunction(Damageable.DamageType.RightWing) < 0) {
			if (canIssueWarning)
				SendWarningEventMessage(WarningsDisplay.WarnType.SpoilersInoperable);
			return false;
		}
		bool enable = !AutoBrakes;
		if (enable) { // formation, see if its doable
			// Switching on fast in the air tries formation following first; spoilers were checked
			// above, so that check is skipped.
			if (!IsGrounded && ForwardSpeed > TakeOffSpeed
					&& SetFormationAutoBrakes(null, ModeFormation.Follow, checkForMalfunctions: 0)) 
				return true;
			// Without formation, the throttle has to be at or under the limit first.
			if (formationMode == ModeFormation.None && Throttle > AutoBrakesThrottleLimit) {
				if (canIssueWarning)
					SendWarningEventMessage(WarningsDisplay.WarnType.AutoBrakesThrottleDown);
				return false;
			}
			wantedSpeedRateSign = 1f;
		} else { // cancel clears the formation mode
			// Switching off returns to wanted-speed regulation if one is set and clears the
			// formation.
			wantedSpeedRateSign = wantedSpeed < 0 ? 0 : 1; // When ABrakes off means fly continuosly with throttle
			formationMode = ModeFormation.None;
			formationLeadAircraft = null;
		}
		AutoBrakes = enable;
		return true;
	}

	public bool SetFormationAutoBrakes(AircraftPhysics leadAircraft, ModeFormation mode, int checkForMalfunctions = 2) { // checkForMalfunctions: 0 = don't verify, 1 = verify, 2 = verify and warn
		// Level 1 checks the spoilers, 2 also warns; 0 skips the check.
		if (mode != ModeFormation.None) { // auto-verification conditions
			if (checkForMalfunctions > 0) { // verify if the spoilers work
				if (GetMalfunction(Damageable.DamageType.LeftWing) < 0 || GetMalfunction(Damageable.DamageType.RightWing) < 0) {
					if (checkForMalfunctions == 2)
						SendWarningEventMessage(WarningsDisplay.WarnType.SpoilersInoperable);
					return false;
				}
			}
			// With no leader given, the search runs only when IsVectorVisible.
			if (leadAircraft == null				// look for the closest aircraft ahead
					&& IsVectorVisible) {
				AircraftPhysics[] airplanes = Useful.UseCrtMission.GetComponentsOfMissionObjects<AircraftPhysics>();
				if (airplanes.Length > 1) {
					Vector3 myPosition = transform.position;
					Vector3 flightDir = VeloNorm;
					float minDist = float.MaxValue;
					for (int idxPlane = airplanes.Length - 1; idxPlane >= 0; --idxPlane) {
						AircraftPhysics ap = airplanes[idxPlane];
						if (ap == this || !ap.IsAirborne || ap.IsMostlyDestroyed)
							continue;

						Vector3 distToAp = ap.Position - myPosition;
						float sqrDist = distToAp.sqrMagnitude;
						// 25,000,000 is 5000², so planes over 5 km away are skipped.
						if (sqrDist > 25000000) // farther than 5km
							continue;
						float dotPr = Vector3.Dot(distToAp, flightDir);
						if (dotPr <= 0f)
							continue; // it's behind us

						// Distance of the aircraft from our flight direction, compared with its size
						float distToPlaneCaric = sqrDist - dotPr * dotPr;
						// Lateral offset from our flight path must be within the candidate's
						// SizeExtent, and the nearest such plane wins.
						float apSignificatnessSize = ap.SizeExtent;
						if (distToPlaneCaric > apSignificatnessSize * apSignificatnessSize || sqrDist >= minDist)
							continue;

						minDist = sqrDist;
						leadAircraft = ap;
					}
				}
			}

			// Found or given leaders switch auto brakes on; no leader returns false with nothing
			// changed.
			if (leadAircraft != null) {
				formationMode = mode;
				formationLeadAircraft = leadAircraft;

				wantedSpeedRateSign = 1f;
				AutoBrakes = true;
			} else
				return false;
		} else {  // means formation mode off...
			// Turning formation off also turns auto brakes off.
			formationMode = mode;
			formationLeadAircraft = null;
            wantedSpeedRateSign = wantedSpeed < 0 ? 0 : 1; // When ABrakes off means fly continuosly with throttle
            AutoBrakes = false;
		}

		return true;
	}

	public void SetFormationToCancel() {
		if (formationMode == ModeFormation.Follow)
			formationMode = ModeFormation.FollowThenCancel;
	}
		
	public bool ToggleLandingGear(bool canIssueWarning = true) {
		// GearDown is not changed here; it follows Gear().
		if (gearAnimation == null)
			return false;

		if (GearDamagedShortcut) {
			if (canIssueWarning)
				SendWarningEventMessage(WarningsDisplay.WarnType.GearInoperable);
			return false;
		}
		// Gear cannot move within 1 m of the ground unless in water.
		if (GroundDist <= 1f && !InWater) {
			if (canIssueWarning)
				SendWarningEventMessage(WarningsDisplay.WarnType.GearOnGround);
			return false;
		}
		AnimationState gearClip = gearAnimation[GearAnimClipName];
		if (gearAnimation.IsPlaying(GearAnimClipName)) {
			if (canIssueWarning) // while transitioning
				SendWarningEventMessage(gearClip.speed > 0 ? WarningsDisplay.WarnType.GearRetracting : WarningsDisplay.WarnType.GearDeploying);
			return false;
		}
		// Retraction plays forward from the start; lowering reactivates the gear objects and plays
		// backward from the end, refused above GearDownLimitSpeed.
		if (GearDown) {
			gearClip.speed = 1f; // retracting
			gearClip.time = 0f;
		} else if (ForwardSpeed < GearDownLimitSpeed) {
			foreach (GameObject parentObj in GearParentObjects)
				parentObj.SetActive(true);
			gearClip.speed = -1f; // lowering
			gearClip.time = gearClip.length;
		} else {
			if (canIssueWarning)
				SendWarningEventMessage(WarningsDisplay.WarnType.GearSlowDown);
			return false;
		}
		gearAnimation.Play(GearAnimClipName);
		foreach (Useful.EventReceivers receiver in GearEventReceivers)
			receiver.SendMessage(null, gameObject);

		return true;
	}

	public virtual bool ToggleReverserState(bool canIssueWarning = true) { // virtual for heli to redirect it to movement
		if (GetMalfunction(Damageable.DamageType.AllEngines) < 0) {
			if (canIssueWarning)
				SendWarningEventMessage(WarningsDisplay.WarnType.ReversersInoperable);
			return false;
		} else if (reverserState == 0) { // only on the ground (or just about to touch it with the gear down)
			// Reversers engage only on the ground or with the gear down under 2 m; disengaging is
			// always allowed.
			if (IsGrounded || (GearDown && GroundDist < 2f))
				reverserState = 1;
			else {
				if (canIssueWarning)
					SendWarningEventMessage(WarningsDisplay.WarnType.NoReversers);
				return false;
			}
		} else {
			reverserState = 0;
		}
		return true;
	}

	public bool ChangeFlapsState(bool increase, bool canIssueWarning = true) {
		if (FlapsDamagedShortcut) {
			if (canIssueWarning)
				SendWarningEventMessage(WarningsDisplay.WarnType.FlapsInoperable);
			return false;
		}
		if (increase) {
			// The first increase only leaves auto mode, keeping the stage auto flaps last chose;
			// later ones add a stage below FlapsWarningSpeed.
			if (AutoFlaps) {
				AutoFlaps = false;
			} else {
				if (ForwardSpeed < FlapsWarningSpeed) {
					if (flapsIndex < IdxFlapsFull) {
						FlapsIndex = flapsIndex + 1;
					} else
						return false;
				} else {
					if (canIssueWarning)
						SendWarningEventMessage(WarningsDisplay.WarnType.FlapsSlowDown);
					return false;
				}
			}
		} else {
			// Decreasing at stage 0 hands control back to auto flaps.
			if (flapsIndex == 0)
				AutoFlaps = true;
			else
				FlapsIndex = flapsIndex - 1;
		}
		return true;
	}

	public bool ChangeFlapsState(float lerp, bool canIssueWarning = true) {
		if (FlapsDamagedShortcut) {
			if (canIssueWarning)
				SendWarningEventMessage(WarningsDisplay.WarnType.FlapsInoperable);
			return false;
		}
		AutoFlaps = false;
		// Lerp clamps to [0, 1], then the cast truncates: 0.9 with 4 stages gives 3.6 and then
		// stage 3.
		FlapsIndex = (int) Mathf.Lerp(0f, IdxFlapsFull, lerp);

		return true;
	}

	public void ChangeFlapsToAuto(bool canIssueWarning = true) {
		if (!AutoFlaps) {
			if (FlapsDamagedShortcut) {
				if (canIssueWarning)
					SendWarningEventMessage(WarningsDisplay.WarnType.FlapsInoperable);
				return;
			}
			FlapsIndex = 0;
			AutoFlaps = true;
		}
	}
		

	#region Damage Handling
	// Negative when broken, 0 otherwise
	public float GetMalfunction(Damageable.DamageType dmgType, int index = 0) {
		// index offsets the slot, e.g. NoseGear + wheel index or Engine1 + engine index, so the
		// enum must leave room for those.
		return malfunctions[(int) dmgType + index];
	}

	void SetMalfunction(Damageable.DamageType dmgType, int index = 0, float val = -1f) {
		// Losing a wing also marks its spoiler, and losing the back marks the body jet.
		if (dmgType != Damageable.DamageType.Full) {
			malfunctions[(int) dmgType + index] = val;
			if (val < 0) {
				if (dmgType == Damageable.DamageType.LeftWing)
					malfunctions[(int) Damageable.DamageType.LeftSpoiler] = val;
				else if (dmgType == Damageable.DamageType.RightWing)
					malfunctions[(int) Damageable.DamageType.RightSpoiler] = val;
				else if (dmgType == Damageable.DamageType.Back)
					malfunctions[(int) Damageable.DamageType.BodyJet] = val;
			}
		} else {
			// Full damage writes val into every slot that is still working.
			for (int i = malfunctions.Length - 1; i >= 0; --i) {
				if (malfunctions[i] >= 0f) {
					malfunctions[i] = val;
				}
			}
		}
	}

	// Full damage destroys the aircraft; other damage types affect the controls, wings, gear and engines
	public void ApplyDamage(Damageable.DamageData dmgData, WarningsDisplay.WarnType warnType = WarningsDisplay.WarnType.SystemsDamaged) {
		Damageable.DamageType damage = dmgData.DamageType;

		// The warning is sent only on the transition into destruction.
		bool wasDestoyed = IsMostlyDestroyed;
		EnginePropFan.Location engDmgLoc = EnginePropFan.Location.None;
		if (damage == Damageable.DamageType.Full) {
			IsFullyDestroyed = true;

			GearDamagedShortcut = true;
			FlapsDamagedShortcut = true;

			wingsHealth = 0f;
			PropsInterlinked = false;

			engDmgLoc = EnginePropFan.Location.All;

			DisableProxyColliders();

			if (!wasDestoyed && warnType != WarningsDisplay.WarnType.None)
				SendWarningEventMessage(warnType);
			
		} else if (damage != Damageable.DamageType.None && damage != Damageable.DamageType.OutRunway) { // for the moment no out runway damage
			// Any damage with no hit points left makes the aircraft mostly destroyed, which ends
			// pilot control in Move.
			if (dmgData.HPRemaining <= 0) {
				IsMostlyDestroyed = true;
			}
			// other categories... not full destructions...
			if (damage == Damageable.DamageType.LeftWing) {
				// Losing a wing rolls toward it, multiplies roll effect by 5, pushes the nose down
				// and removes all lift.
				RollInput = Mathf.Clamp(RollInput - 1f, -1f, 1f); // roll in direction of the damaged wing
				RollInputEffect *= 5f;
				PitchInput = -0.5f;
				FlapsDamagedShortcut = true;
				wingsHealth = 0f;
				PropsInterlinked = false;
				engDmgLoc = EnginePropFan.Location.LeftWing;
			} else if (damage == Damageable.DamageType.RightWing) {
				RollInput = Mathf.Clamp(RollInput + 1f, -1f, 1f); // roll in direction of the damaged wing
				RollInputEffect *= 5f; 
				PitchInput = -0.5f;
				FlapsDamagedShortcut = true;
				wingsHealth = 0f;
				PropsInterlinked = false;
				engDmgLoc = EnginePropFan.Location.RightWing;
			} else if (damage == Damageable.DamageType.LeftWingTip) {
				ResetRigidbodyParams();
				// A negative AutoRollLevel makes auto-leveling push roll further instead of back;
				// each tip hit also cuts roll effect and lift and doubles the speed-squared drag.
				AutoRollLevel = -0.2f;
				RollInputEffect = Mathf.Max(0, RollInputEffect - rollEffectDamageValue); 
				wingsHealth = Mathf.Max(0, wingsHealth - 0.15f);
				dynamicDragFactor *= 2;
			} else if (damage == Damageable.DamageType.RightWingTip) {
				ResetRigidbodyParams();
				AutoRollLevel = -0.2f;
				RollInputEffect = Mathf.Max(0, RollInputEffect - rollEffectDamageValue);
				wingsHealth = Mathf.Max(0, wingsHealth - 0.15f);
				dynamicDragFactor *= 2;
			} else if (damage == Damageable.DamageType.Back) {
				IsBodyDestroyed = true;
				PitchInput = 1;
				PitchInputEffect *= 2;
				YawInput = Mathf.Sign(bankedTurnAmount);
				YawInputEffect *= 2;
				engDmgLoc = EnginePropFan.Location.Tail;
			} else if (damage == Damageable.DamageType.Tail) {
				YawInput = Mathf.Sign(bankedTurnAmount);
				YawInputEffect *= 2;
				PitchInput = -0.5f;
				engDmgLoc = EnginePropFan.Location.Tail;
			} else if (damage >= Damageable.DamageType.NoseGear && damage <= Damageable.DamageType.AllLandingGear) { // all gear types
				// Single gear hits only mark their own slot through SetMalfunction below;
				// AllLandingGear marks the first 8 gear slots.
				GearDamagedShortcut = true;
				if (damage == Damageable.DamageType.AllLandingGear) {
					const int MaxGearIdx = 8;
					for (int idx = 0, iidx = idx + MaxGearIdx; idx < iidx; ++idx)
						SetMalfunction(Damageable.DamageType.NoseGear, idx, -1f);
				}
			} else if (damage >= Damageable.DamageType.Engine1 && damage <= Damageable.DamageType.Engine4) {
				engDmgLoc = EnginePropFan.Location.This;
			} else if (damage == Damageable.DamageType.AllEngines) {
				engDmgLoc = EnginePropFan.Location.All;
			}
			if (!wasDestoyed && warnType != WarningsDisplay.WarnType.None)
				SendWarningEventMessage(warnType);
		}

		// Marks the slot for the damage type itself, index 0.
		SetMalfunction(damage);

		if (engDmgLoc != EnginePropFan.Location.None) {
			bool oldStateStopped = true;
			for (int k = Engines.Length - 1; k >= 0; --k) {
				EnginePropFan thisEng = Engines[k];
				// Affected engines get a negative RPM so they spin down, and they are marked
				// broken.
				if (engDmgLoc == EnginePropFan.Location.All || thisEng.Loc == engDmgLoc || (engDmgLoc == EnginePropFan.Location.This && damage == Damageable.DamageType.Engine1 + k)) {
					thisEng.RPM = -thisEng.AbsoluteRPM; // immediately stopped !..
					SetMalfunction(Damageable.DamageType.Engine1, k, -1f);
				} else if (GetMalfunction(Damageable.DamageType.Engine1, k) >= 0f) {
					oldStateStopped = false;
				}
			}
			// When no engine is left working, AllEngines is marked, which also blocks the
			// reversers.
			if (oldStateStopped)
				SetMalfunction(Damageable.DamageType.AllEngines);
		}
	}

	public void OnApplyDamageEffect(Damageable.DamageData dmgData) {
		ApplyDamage(dmgData, dmgData.WarnType);
	}
		
	#endregion

	public override void ResetRigidbodyParams() {
		// The center of mass is forced to the origin and the inertia axes are aligned with the AoA
		// axis, both scaled by mass.
		ownRigid.centerOfMass = Vector3.zero;
		ownRigid.inertiaTensorRotation = Quaternion.LookRotation(axisAoALocal);
		ownRigid.inertiaTensor = InertiaTensor * ownRigid.mass;

		for (int i = wheelColliders.Length - 1; i >= 0; --i)
			wheelColliders[i].wheelDampingRate = WheelsDampRotation;
	}

	public override void DisableProxyColliders() {
		if (proxyColliders != null)
			proxyColliders.DisableWhenDamaged();
	}

	/// <summary>
	/// Every warning goes to every receiver; there is no deduplication here.
	/// </summary>
	public override void SendWarningEventMessage(WarningsDisplay.WarnType warnType) {
		foreach (Useful.EventReceivers wsr in WarningEventReceivers)
			wsr.SendMessage(warnType, gameObject);
	}

	/// <summary>
	/// One movable surface: Rotate aims it at DefaultLocalRotation composed with Angle × input
	/// about its chosen local axis.
	/// </summary>
	[System.Serializable]
	public sealed class ControlSurface {
		public enum TypeSurf {
			Flaps,
			Aileron,
			Rudder,
			Elevator,
			Spoiler,
			Reverser,
			Ruddervator
		}
		public enum TypeAxis {
			X,
			Y,
			Z
		}

		public TypeSurf Surface;
		public Transform Trans;
		public TypeAxis Axis;
		public float Angle = 0f;
		public float SlerpFactor = 5f;

		[HideInInspector]
		public Quaternion DefaultLocalRotation;

		/// <summary>
		/// Moves SlerpFactor × dt of the way per call, e.g. 5 × 0.02 = 0.1, so the surface eases
		/// toward the target rather than jumping.
		/// </summary>
		public void Rotate(float dt, float input) {
			float a = Angle * input;
			Quaternion q;
			if (Axis == TypeAxis.X)
				q = Quaternion.Euler(a, 0f, 0f);
			else if (Axis == TypeAxis.Y)
				q = Quaternion.Euler(0f, a, 0f);
			else
				q = Quaternion.Euler(0f, 0f, a);
			q = DefaultLocalRotation * q;
			Trans.localRotation = Quaternion.Slerp(Trans.localRotation, q, SlerpFactor * dt);
		}
	}

	/// <summary>
	/// A visual wheel group. The parent of the first transform is its suspension, and the two
	/// hidden fields hold the suspension's rest pose and last spin rate for touchdown detection.
	/// </summary>
	[System.Serializable]
	public sealed class GearWheelsModels {
		public enum Longitudinal {
			Steer,
			Fore,
			Aft
		}
		public enum Transversal {
			Left,
			Center,
			Right
		}
		public enum Suspension {
			Axial,
			Swing
		}

		public Transform[] Trans;
		public float Radius;
		public Longitudinal LongitudinalPos;
		public Transversal TransversalPos;
		public Suspension SuspensionType;
		public ParticleSystem TiresSmoke;

		[HideInInspector]
		public float CrtAngVelocity = 0f;
		[HideInInspector]
		public float InitialSuspensionPos;
	}

	/// <summary>
	/// A propeller engine with signed RPM: above zero it is running or starting, below zero it is
	/// spinning down.
	/// </summary>
	[System.Serializable]
	public sealed class EnginePropFan {
		public enum Spin {
			CW,
			CCW
		}
		public enum Location {
			None,
			LeftWing,
			RightWing,
			Tail,
			Body,
			All,
			This
		}

		/// <summary>
		/// Start sets RPM to CanStartRPM; within InertiaRPM of zero the engine counts as stopped.
		/// </summary>
		public const float CanStartRPM = 0.1f;
		public const float InertiaRPM = 5f;

		public Transform Trans;
		public Spin SpinDir;
		public Location Loc;
		public Transform[] Blades;

		[HideInInspector]
		public float RPM = 0f;

		[HideInInspector]
		public float BladesAngle = 0f;

		public float AbsoluteRPM { get { return Mathf.Abs(RPM); } }
		public bool IsStopped { get { return Mathf.Abs(RPM) <= InertiaRPM; } }
		public bool IsShutDown { get { return RPM <= 0f; } }
		/// <summary>
		/// Spinning down until within CanStartRPM of zero; ToggleEngineState refuses restarts until
		/// then.
		/// </summary>
		public bool IsShuttingDown { get { return RPM < 0f && -RPM > CanStartRPM; } }
		public bool IsStarting(float idleRPM) { return RPM > 0f && RPM < idleRPM; }
		public bool IsTransitioning(float idleRPM) { return RPM > 0f ? RPM < idleRPM : -RPM > CanStartRPM; }

		public void Start() {
			RPM = CanStartRPM;
		}

		/// <summary>
		/// Keeps the magnitude and flips it negative, so the prop keeps turning while
		/// UpdatePropFans runs it down.
		/// </summary>
		public void ShutDown() {
			RPM = -Mathf.Abs(RPM);
		}

		public float GetThrottle(float idleRPM, float fullRPM) {
			return Mathf.InverseLerp(idleRPM, fullRPM, Mathf.Abs(RPM));
		}

		/// <summary>
		/// Eases 6% of the angle gap per call by default and writes the angle to every blade's X
		/// rotation.
		/// </summary>
		public void ChangeBladesAngle(float newBladeAngle, float lerp = 0.06f) {
			BladesAngle = Mathf.LerpAngle(BladesAngle, newBladeAngle, lerp);
			foreach (Transform b in Blades)
				b.localEulerAngles = new Vector3(BladesAngle, 0f, 0f);
		}
		
		/// <summary>
		/// Counter-clockwise spins about local +Z, clockwise about -Z.
		/// </summary>
		public Vector3 SpinAxis { get { return SpinDir == Spin.CCW ? Vector3.forward : Vector3.back; } }
	}

	[System.Serializable]
	public sealed class ParticlesGenerators {
		public enum Situation {
			Explosion,
			WingFireL,
			WingFireR,
			WingCondensL,
			WingCondensR,
			Jet,
			Afterburner
		}

		public Situation EmitSituation;
		public ParticleSystem ParticleSys;
	}
    
    /// <summary>
    /// Mode reported by AutoBrakesMode for displays.
    /// </summary>
    public enum ModeAutoBrakes {
    	None,
    	TAXI,
    	LNDG,
    	APPR,
		FORM,
        VTOL,
		HOVR // HOVER
    }

	/// <summary>
	/// Follow only slows to match the leader; SetFormationToCancel switches to FollowThenCancel,
	/// which drops the formation once the leader is out of range.
	/// </summary>
	public enum ModeFormation {
		None,
        Follow,
		FollowThenCancel
	}
}
