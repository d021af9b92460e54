/*
 * Drives the driving overlay for the linked VehiclePhysics. LinkTo binds the steer and throttle
 * joysticks, the brake and reverse buttons and the sub-modules to the vehicle. It also shows the
 * trailer-coupling and cargo-transfer buttons only when the vehicle has those parts. Each frame,
 * UpdateUI mirrors the vehicle's state back into the lights, the throttle thumb and the steering
 * wheel, then updates each sub-module. The cargo and coupling buttons can also be refreshed or set
 * blinking from outside, and the vehicle's coupling order and the exit-to-person request both come
 * in as messages to this class.
 */
using UnityEngine;

public class ModuleVehicleUI : ModuleGameUI
{
	[Space(5)]
	public SubModuleUI[] SubModules;

	[Space(5)]
	public AxJoystick SteerJoystick;
	public UILabel SteerLabel;
	public Transform Steering;

	public AxJoystick ThrottleJoystick;

	[Space(5)]
	public UIButtonMessage BrakesButton;
	public UIButtonMessage AutoBrakesButton;
	public UISprite AutoBrakesLight;

	[Space(5)]
	public UIButtonMessage ReverseButton;
	public UISprite ReverseLight;
	
	[Space(5)]
	public UIButtonMessage CargoTransferButton;
	public TweenColor CargoTransferTween;
	public UIButtonMessage TrailerCouplingButton;
	public TweenColor TrailerCouplingTween;


	VehiclePhysics vehicle;
	VehicleUserInput userInput;

	TrailerCoupling coupling;


	public VehiclePhysics VehiclePhys { get { return vehicle; } }

	

	public override void OneTimeInit(PanelGame gamePanel)
	{
		base.OneTimeInit(gamePanel);
	}
	
	public override void EnableDisableInput(bool enable, bool inMainMenu)
	{
		if (enable && !inMainMenu)
		{
			if (Useful.UseTouchControls)
			{
				// The flags are tested bit by bit. For example, Tilt together with Circular gives
				// "TILT ON  |  JOYSTICK CIRCULAR". If neither branch applies, the label is left
				// unchanged.
				string ifTilt = (Useful.SteerInputType & Useful.MobileControlMethod.Tilt) != 0 ? "ON" : "OFF";
				string ifJoystick = (Useful.SteerInputType & Useful.MobileControlMethod.Circular) != 0 ? "CIRCULAR" : "X-AXIS";
				
				SteerLabel.text = string.Format("TILT {0}  |  JOYSTICK {1}", ifTilt, ifJoystick);
			}
			else if (gamePanel.ShowMobileControls)
			{
				SteerLabel.text = "TILT ON  |  JOYSTICK X-AXIS";
			}
		}
	}



	
	public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
	{
		GameObject receiver = null;

		// new link
		vehicle = (mechanism != null) ? (mechanism as VehiclePhysics) : null;

		if (vehicle != null)
		{
			SetCurrentUIMechanism(PanelGame.UIMechanism.VehicleDrive, false);
			
			receiver = vehicle.gameObject;	// don't use a sm because the ui can access all the time all modules
			
			foreach (GameObject container in UIContainers) 
				container.SetActive(true);



			// This cast can give null if the current controllable is not a VehicleUserInput, and
			// the next lines need it to be non-null.
			userInput = gamePanel.Mission.CrtControllable as VehicleUserInput; // vehicle found/enabled only in start mission
			userInput.LinkAuxCommandToButton("AutoBrakes", AutoBrakesButton.gameObject);
			userInput.LinkAuxCommandToButton("Reversers", ReverseButton.gameObject);


			// Each sub-module is linked after userInput is set and unlinked with false when the
			// vehicle is cleared.
			foreach (SubModuleUI sm in SubModules) 
				sm.SubLinkTo(this);

			
			coupling = receiver.GetComponent<TrailerCoupling>();
			// The coupling button is shown only when the vehicle has a TrailerCoupling.
			// RefreshCargoTransferButton then uses that coupling to look for a trailer's cargo
			// bay.
			TrailerCouplingButton.gameObject.SetActive(coupling != null);
			EnableDisableTrailerCouplingBlinking(false);
			RefreshCargoTransferButton(false);
		}
		else // deactivate ui and remove link
		{
			foreach (GameObject container in UIContainers) 
				container.SetActive(false);
			
			foreach (SubModuleUI sm in SubModules) 
				sm.SubLinkTo(this, false);


			userInput = null;

			coupling = null;
			TrailerCouplingButton.gameObject.SetActive(false);
			CargoTransferButton.gameObject.SetActive(false);
			CargoTransferButton.target = null;
		}

		// The throttle joystick sends events only under touch controls, while steering and the
		// buttons are always retargeted, to null when unlinked.
		if (Useful.UseTouchControls)
		{
			ThrottleJoystick.eventReceiver = receiver;
		}
		SteerJoystick.eventReceiver = receiver;
		
		BrakesButton.target = receiver;
		AutoBrakesButton.target = receiver;
		
		ReverseButton.target = receiver;
	}


	
	public override void UpdateUI()
	{
		if (vehicle == null) return;
		
		
		int crtAutoB = vehicle.AutoBrakes;
		// 0 means the light is off and 1 means it is on. Any other value makes it flicker with the
		// shared flicker state.
		AutoBrakesLight.enabled = crtAutoB == 0 ? false : (crtAutoB == 1 ? true : Useful.FlickerOn);
		
		ReverseLight.enabled = vehicle.Reverse ? Useful.FlickerOn : false;
		
		
		// Without touch, or while control is not active, the thumb follows the vehicle's throttle.
		// Under active touch it is only snapped back to 0 once the throttle is 0, so a held thumb
		// is not overridden.
		if (!Useful.UseTouchControls || gamePanel.Mission.CrtControllable.State != ControlStatus.Active)
		{
			ThrottleJoystick.CalculateAndSetThumbPos(0, vehicle.ThrottleInput, false);
		}
		else if (vehicle.ThrottleInput == 0)
		{
			ThrottleJoystick.CalculateAndSetThumbPos(0, 0, false);
		}
		
		
		// The steer angle is mapped to 0..1 and then to the wheel's range. Example: with a max
		// steer of 30, a steer of 15 gives 0.75, and with a wheel max of 450 that gives 225,
		// applied as Z = -225.
		float crtTurnVal = Mathf.InverseLerp(-vehicle.MaxSteerAngle, vehicle.MaxSteerAngle, vehicle.CrtSteerAngle);
		float crtRot = Mathf.Lerp(-Useful.GetMaxSteeringWheelAngle(), Useful.GetMaxSteeringWheelAngle(), crtTurnVal);
		Useful.ChangeTransformLocalEulers(Steering, Useful.ElemName.Z, -crtRot);

		
		
		foreach (SubModuleUI sm in SubModules) 
			sm.UpdateUI();
	}
	
	
	public override void ResetOnLinkOrCamChanged()
	{
		if (userInput != null)
		{
			CamPivot crtCamPivot = gamePanel.Cams.CrtCamPivot;
			// Free look stays on unless a camera pivot exists and has the Track_Rabbit_Floating
			// flavour.
			userInput.SetFreeLook(crtCamPivot == null || crtCamPivot.Flavo != CamPivot.Flavour.Track_Rabbit_Floating);
		}
	}

	public void RefreshCargoTransferButton(bool activateForCargoDirector = false)
	{
		if (vehicle == null) return;

		GameObject receiver = vehicle.gameObject;


		// The vehicle's own cargo bay is used first, and the coupled trailer's bay only if the
		// vehicle has none.
		CargoBay cargoBay = receiver.GetComponent<CargoBay>();
		if (cargoBay == null && coupling != null && coupling.Trailer != null)
		{
			cargoBay = coupling.Trailer.GetComponent<CargoBay>();
		}
		
		// Transfer modes that come before CargoDirector in the enum always show the button.
		// CargoDirector mode or later shows it only when activateForCargoDirector is true.
		bool linkedCargoCanTransfer = (cargoBay != null && (cargoBay.HandleTransfer < CargoBay.TransferMode.CargoDirector || 
		                                                     activateForCargoDirector));
		CargoTransferButton.gameObject.SetActive(linkedCargoCanTransfer);
		// The target is set even when the button stays hidden.
		CargoTransferButton.target = (cargoBay != null) ? cargoBay.gameObject : null;

		if (linkedCargoCanTransfer)
		{
			if (!activateForCargoDirector)
			{
				// The tween is stopped and reset to white so it does not stay on a mid-blink
				// colour. In cargo-director mode it runs and blinks.
				CargoTransferTween.enabled = false;
				CargoTransferTween.color = Color.white;
			}
			else
			{
				CargoTransferTween.enabled = true;
			}
		}
	}

	public void EnableDisableTrailerCouplingBlinking(bool enableForCargoDirector)
	{
		TrailerCouplingTween.enabled = enableForCargoDirector;
		if (!enableForCargoDirector)
		{
			TrailerCouplingTween.color = Color.white;
		}
	}
	
	
	
	
	
	/// <summary>
	/// This function is called either by touching the UI button or from outside - i.e. when CargoDirector is enabled
	/// </summary>
	void OnReceiveCouplingOrder()
	{
		if (coupling == null) return;
		
		// A negative result is treated as no change. Any other result may have attached or
		// detached a trailer, so the cargo button is refreshed because its bay may come from that
		// trailer.
		int couplingType = coupling.ExecuteCoupling();

		if (couplingType >= 0)
		{
			RefreshCargoTransferButton(false);
			
			// should also play a sound
			Useful.PlayClickButtonSound();
		}
	}
	
	
	
	void OnSwitchVehicleToInPerson()
	{
		// The exit is refused while moving faster than 1 on a proxy surface.
		if (vehicle.Velo > 1f && vehicle.CheckOnProxy() != null)
		{
			gamePanel.WarnDisplay.OnDisplayWarning(WarningsDisplay.WarnType.CantLeaveVehicleSpeed);
			return;
		}

		// Both the vehicle and any coupled trailer must allow being left at this spot.
		if (vehicle.CanBeLeftHere && (coupling == null || coupling.Trailer == null || coupling.Trailer.CanBeLeftHere))
		{
			PersonPhysics person = gamePanel.FindControllablePhysSystem<PersonPhysics>();

			ObjectLights crtVehicleLights = vehicle.GetComponent<ObjectLights>();
			if (crtVehicleLights != null) 
				crtVehicleLights.TurnLightOff();
			
			// person could exit from a random door, not at all close to the cam
			
			Transform validExit = null;
			// An exit point is looked for only when the camera pivot is outside the vehicle.
			// Otherwise, or when no exit is found, the person is placed inside the vehicle.
			if (!gamePanel.Cams.IsCrtPivotInside)
			{
				validExit = vehicle.GetComponent<PersonVehicleInteract>().GetValidPersonExitLocation(person);
			}
			
			if (validExit != null) 
			{
				person.ResetPos(validExit);
			}
			else // use here
			{
				person.ResetPosInside(vehicle);
			}
			
			
			gamePanel.SwitchToInPerson(person);
			
			
			Useful.PlayClickButtonSound();
		}
		else
		{
			gamePanel.WarnDisplay.OnDisplayWarning(WarningsDisplay.WarnType.CantLeaveVehicleHere);
		}



	}
}
