/*
 * Turns player input into control commands for the AircraftPhysics on the same object. The State
 * setter arbitrates between player control and an optional AircraftAIInput. FixedUpdate takes
 * roll, pitch, yaw, throttle and brakes from the PC input axes or from values stored by the mobile
 * UI callbacks, overrides them for the no-input case and for each Limited flag, then passes
 * everything to Move. The UI callbacks only store values or toggle aircraft systems.
 */
using UnityEngine;

[RequireComponent(typeof(AircraftPhysics))]
public class AircraftUserInput : Controllable
{ 
	override public ControlStatus State
	{
		get
		{
			return(state);
		}
		
		set
		{
			// ExternalInput hands control to the AI; without an AI component it falls back to
			// NoUserInput.
			if(value == ControlStatus.ExternalInput)
			{
				if(aiInput != null)
				{
					aiInput.Active = true;
					state = value;
				}
				else
				{
					state = ControlStatus.NoUserInput;
				}
			}
			else if(value == ControlStatus.Active)
			{
				if(aiInput != null)
				{
					// Player takeover is refused while the AI is driving and reports it cannot be
					// overridden now, so the state stays ExternalInput.
					if(state == ControlStatus.ExternalInput && ! aiInput.CanOverrideNow)
						return;
					aircraftPhys.LimitSteerAngleWithSpeed = true;
					aiInput.Active = false;
					state = value;
				}
				else
				{
					aircraftPhys.LimitSteerAngleWithSpeed = true;
					state = value;
				}
			}
			else
			{
				// Inactive leaves the AI flag untouched; any other state disables the AI.
				if(value != ControlStatus.Inactive)
				{
					if(aiInput != null)
						aiInput.Active = false;
				}
				state = value;
			}
			
			// Syncs the stored touch throttle with the aircraft's current throttle, so taking
			// control does not make the throttle jump.
			if((state == ControlStatus.Active) || (state == ControlStatus.NoUserInput))
			{
				throttleReceived = aircraftPhys.Throttle;
			}
		}
	}
	
	override public LimitedControl Limited
	{
		get
		{
			return(base.Limited);
		}
		
		set
		{
			// Leaving all braking-type limits also releases the stored brake, so a brake held
			// before a full stop is not left applied.
			if(((Limited & (LimitedControl.Brakes | LimitedControl.Wheels | LimitedControl.ForceHalt)) != 0) &&
			   ((value & (LimitedControl.Brakes | LimitedControl.Wheels | LimitedControl.ForceHalt)) == 0))
			{
				brakesReceived = 0.0f;
			}
			base.Limited = value;
		}
	}
	
	public bool ThrottleInUseNow{get; set;}
	
	override public Useful.EventReceivers[] WarningEventReceivers
	{
		get
		{
			return(aircraftPhys.WarningEventReceivers);
		}
	}
	
	override public void ExplicitInit()
	{
		// Runs once; later calls return early.
		if(initialized)
			return;
		aircraftPhys = GetComponent<AircraftPhysics>();
		PhysSystem = aircraftPhys;
		aiInput = GetComponent<AircraftAIInput>();
		initialized = true;
	}
	
	void Awake()
	{
		ExplicitInit();
		// Keeps an ExternalInput state set before Awake; anything else starts as NoUserInput.
		if(state != ControlStatus.ExternalInput)
		   state = ControlStatus.NoUserInput;
	}
	
	void FixedUpdate()
	{
		// In these states this component sends nothing to Move.
		if((state == ControlStatus.Inactive) || (state == ControlStatus.NoPhysicsUpdate) ||
		   (state == ControlStatus.ExternalInput))
			return;
		
		float deltaTime = Time.fixedDeltaTime;
		float roll = 0.0f;
		float pitch = 0.0f;
		float yaw = 0.0f;
		float throttle = 0.0f;
		float brakes = 0.0f;
		// Pitch offset used only in flight; the no-input and limited paths use it as the neutral
		// pitch.
		float autoStab = ! aircraftPhys.IsGrounded? aircraftPhys.PitchAngleInFlightOffset: 0.0f;
		bool forwardMotion = true;
		bool rollRightTurn = true;
		bool disableTakeOffCheck = false;
		// followThrottleButtonState is 1 or -1 and is later combined with forwardMotion;
		// pitchTranslationType takes 0, 1 or 2 for Move.
		int followThrottleButtonState = 1;
		int pitchTranslationType = 1;
		bool elevationUsed = false;

		if(state == ControlStatus.Active)
		{
			// Receiving user input.
			if(Useful.UseTouchControls)
			{
				bool tiltUsed = ((Useful.RollInputType == Useful.MobileControlMethod.Tilt) ||
								 (Useful.PitchInputType == Useful.MobileControlMethod.Tilt));
				if(tiltUsed)
				{
					// Without tilt calibration no stick input is taken, and disableTakeOffCheck
					// routes this frame through the no-input defaults below.
					if(Useful.IsTiltCalibrated)
					{
						bool isZZeroed = false;
						Vector3 calTilt = Useful.GetCalibratedTilt(ref isZZeroed);
						if(Useful.RollInputType == Useful.MobileControlMethod.Tilt)
						{
							// Roll is to be detected as tilt.
							float rollAngle = isZZeroed? calTilt.z:
								Mathf.Asin(Mathf.Clamp(calTilt.x, -1.0f, 1.0f)) * Mathf.Rad2Deg;
							roll = Useful.GetRollOutput(rollAngle);
						}
						else
						{
							roll = Useful.GetRollOutput(rollReceived);
						}
						if(Useful.PitchInputType == Useful.MobileControlMethod.Tilt)
						{
							float pitchAngle;
							// Pitch is to be detected as tilt.
							if(! isZZeroed)
							{
								// -z is used as the phone is in upright and not flat position.
								calTilt.z = -calTilt.z;
								calTilt.Normalize();
								Vector3 forwardUpVect = Vector3.Cross(Vector3.right, calTilt);
								if(forwardUpVect.y < 0.0f)
									forwardUpVect = -forwardUpVect;
								forwardUpVect.Normalize();
								pitchAngle = Vector3.Angle(Vector3.forward, forwardUpVect) - 90.0f;
							}
							else
							{
								pitchAngle = calTilt.x;
							}
							pitch = Useful.GetPitchOutput(-pitchAngle);
						}
						else
						{
							pitch = Useful.GetPitchOutput(-pitchReceived);
						}
					}
					else
					{
						// No inputs can be accepted, return.
						disableTakeOffCheck = true;
					}
				}
				else
				{
					// Not tilt control.
					roll = Useful.GetRollOutput(rollReceived);
					pitch = Useful.GetPitchOutput(-pitchReceived);
				}
				// Circular roll output is converted to radians and keeps rollRightTurn; any other
				// output type clears it.
				if(Useful.RollOutputType == Useful.MobileControlMethod.Circular)
				{
					roll *= Mathf.Deg2Rad;
				}
				else
				{
					rollRightTurn = false;
				}
				// Elevation output is averaged with LerpElevationInput and marks elevationUsed.
				// Circular output goes to radians. Any other type keeps pitch unchanged with
				// translation type 0.
				if(Useful.PitchOutputType == Useful.MobileControlMethod.Elevation)
				{
					pitchTranslationType = 2;
					pitch = Useful.GetAverageElevationInput((pitch + autoStab) * Mathf.Deg2Rad, LerpElevationInput);
					elevationUsed = true;
				}
				else if(Useful.PitchOutputType == Useful.MobileControlMethod.Circular)
				{
					pitch = (pitch + autoStab) * Mathf.Deg2Rad;
				}
				else
				{
					pitchTranslationType = 0;
				}
				yaw = yawReceived;
				throttle = throttleReceived;
				brakes = brakesReceived;
				followThrottleButtonState = ThrottleInUseNow? 1: -1;
			}
			else
			{
				// PC controls.
				roll = Input.GetAxis("Roll");
				// PitchInvert true keeps the axis sign; false negates it.
				pitch = Input.GetAxis("Pitch") * (Useful.PitchInvert? 1: -1);
				yaw = Input.GetAxis("Yaw");
				throttle = Input.GetAxis("Throttle");
				// The stored UI brake still applies with PC controls; the stronger of the two
				// wins.
				brakes = Mathf.Max(Input.GetAxis("Brakes"), brakesReceived);
				rollRightTurn = false;
				pitchTranslationType = 0;
				forwardMotion = false;
				// With PC controls the throttle is followed only while the throttle axis is
				// non-zero.
				followThrottleButtonState = (throttle != 0.0f)? 1: -1;
			}
		}
		
		if((state == ControlStatus.NoUserInput) || disableTakeOffCheck)
		{
			yaw = 0.0f;
			// With no input, brakes engage only when moving backward faster than 0.01.
			brakes = (aircraftPhys.FwdAndBackSpeed < -0.01f)? 1: 0;
			rollRightTurn = true;
			pitchTranslationType = 1;

			pitch = autoStab * Mathf.Deg2Rad;
			// Touch keeps the last slider throttle; PC drops throttle to zero and clears
			// forwardMotion.
			if(Useful.UseTouchControls)
				throttle = throttleReceived;
			else
			{
				throttle = 0.0f;
				forwardMotion = false;
			}
			followThrottleButtonState = -1;
		}
		
		// The elevation average is cleared on any frame it is not used, so it starts fresh when
		// used again.
		if(! elevationUsed)
			Useful.ResetAverageElevationInput();
		
		if(Limited != 0)
		{
			// RollOnly is compared exactly; any combination with other flags takes the
			// flag-by-flag branch.
			if(Limited == LimitedControl.RollOnly)
			{
				// No input for yaw, pitch will be taken care later.
				yaw = 0.0f;
				// Assume full pitch up.
				pitch = autoStab * Mathf.Deg2Rad;
				pitchTranslationType = 2;
			}
			else
			{
				if((Limited & LimitedControl.NoRoll) != 0)
				{
					roll = 0.0f;
					rollRightTurn = true;
				}
				if((Limited & LimitedControl.NoPitch) != 0)
				{
					pitch = autoStab * Mathf.Deg2Rad;
					pitchTranslationType = 1;
				}
				else if((Limited & LimitedControl.StraightUpOrFullPitchDown) != 0)
				{
					// Forced pitch-down is steeper above FullLiftSpeed (-40 degrees) than below it
					// (-20), given in radians.
					pitch = (aircraftPhys.Velo > aircraftPhys.FullLiftSpeed)
								? -40.0f * Mathf.Deg2Rad
								: -20.0f * Mathf.Deg2Rad;
					pitchTranslationType = 1;
				}
				else if((Limited & LimitedControl.StraightUpOrHoldPitchDown) != 0)
				{
					pitch = 45.0f * Mathf.Deg2Rad;
					pitchTranslationType = 1;
				}
				
				if((Limited & LimitedControl.NoYaw) != 0)
				{
					yaw = 0.0f;
				}
				
				if((Limited & (LimitedControl.Brakes | LimitedControl.Wheels | LimitedControl.ForceHalt)) != 0)
				{
					brakes = 1.0f;
				}
			}
		}
		
		// E.g. touch with the throttle in use and forwardMotion gives 2; PC with no throttle input
		// gives -1.
		int followThrottle = followThrottleButtonState * (forwardMotion? 2: 1);
		aircraftPhys.Move(deltaTime, roll, pitch, yaw, throttle, brakes, rollRightTurn, pitchTranslationType,
						  followThrottle); 
	}

	/// <summary>
	/// True adds the brake, wheels and halt limits, zeroes throttle and turns reversers off. False
	/// clears every Limited flag, which also releases the stored brake through the Limited setter.
	/// </summary>
	public void FullStop(bool stop)
	{
		if(stop)
		{
			Limited = Limited | LimitedControl.Brakes | LimitedControl.Wheels | LimitedControl.ForceHalt;
			throttleReceived = 0.0f;
			aircraftPhys.SetZeroThrottleInput(!Useful.UseTouchControls);
			if(aircraftPhys.Reversers)
				aircraftPhys.ToggleReverserState(false);
		}
		else
		{
			Limited = 0;
		}
	}
	
	// Mobile inputs related below.
	void ReceiveRollPitchInput(Vector2 input)
	{
		rollReceived = input.x;
		pitchReceived = input.y;
	}
	
	void ReceiveYawInput(Vector2 input)
	{
		yawReceived = input.x;
	}
	
	public void ReceiveThrottleInput(Vector2 input)
	{
		throttleReceived = input.y;
	}
	
	void ReceiveGearInput()
	{
		if(aircraftPhys.ToggleLandingGear())
			Useful.PlayClickButtonSound();
	}
	
	void ReceiveBrakesInput(GameObject buttonObject)
	{
		// Acts only when the button's last operation is known: a press sets full brake, and any
		// other known trigger releases it.
		UIButtonMessage.Trigger remoteOp = UIButtonMessage.LatestRecordedOperation.GetLastOperation(buttonObject);
		if(remoteOp != UIButtonMessage.Trigger.Unknown)
		{
			brakesReceived = (remoteOp == UIButtonMessage.Trigger.OnPress)? 1.0f: 0.0f;
			Useful.PlayClickButtonSound();
		}
	}
	
	void ReceiveAutoBrakesInput()
	{
		if(aircraftPhys.ToggleAutoBrakes())
			Useful.PlayClickButtonSound();
	}
	
	void ReceiveReverserInput()
	{
		// Engaging reversers also drops the stored throttle to zero.
		if(aircraftPhys.ToggleReverserState())
		{
			if(aircraftPhys.Reversers)
				throttleReceived = 0.0f;
			Useful.PlayClickButtonSound();
		}
	}

	/// <summary>
	/// Engine buttons 1 to 4 map to engine indices 0 to 3.
	/// </summary>
	void ReceiveEngine1Input()
	{
		ReceiveEngineInput(0);
	}
	
	void ReceiveEngine2Input()
	{
		ReceiveEngineInput(1);
	}
	
	void ReceiveEngine3Input()
	{
		ReceiveEngineInput(2);
	}
	
	void ReceiveEngine4Input()
	{
		ReceiveEngineInput(3);
	}
	
	void ReceiveEngineInput(int engineIdx)
	{
		if(aircraftPhys.ToggleEngineState(engineIdx))
			Useful.PlayClickButtonSound();
	}
	
	void ReceiveFlapsDecreaseInput()
	{
		ReceiveFlapsInput(false);
	}
	
	void ReceiveFlapsIncreaseInput()
	{
		ReceiveFlapsInput(true);
	}
	
	void ReceiveFlapsInput(bool increase)
	{
		if(aircraftPhys.ChangeFlapsState(increase))
			Useful.PlayClickButtonSound();
	}
	
	AircraftPhysics aircraftPhys;
	AircraftAIInput aiInput;
	/// <summary>
	/// Latest mobile inputs, held until FixedUpdate reads them; pitchReceived is negated there
	/// before use.
	/// </summary>
	float rollReceived;
	float pitchReceived;
	float yawReceived;
	float throttleReceived;
	float brakesReceived;

	[Space(5.0f)]
	public float LerpElevationInput = 0.4f;
}
