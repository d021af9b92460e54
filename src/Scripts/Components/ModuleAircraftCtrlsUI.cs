/*
 * Drives the on-screen aircraft controls by linking joysticks and buttons to an aircraft and then
 * mirroring its state. LinkTo sets the shared fields aircraft, vtol, userInput and
 * crtThrottleJoystick from the linked mechanism, or clears them when it is not an AircraftPhysics.
 * UpdateUI and ResetThrottleThumbPos read those fields, so they do nothing until LinkTo has found
 * an aircraft. UpdateUI moves joystick thumbs and refreshes the lights, labels and engine bars.
 * EnableDisableInput picks the roll/pitch joystick mode from the tilt settings. The
 * OnHideShowJoystick event flips joystickHiddenTiltOnly, which HideShowJoystick reads.
 */
using UnityEngine;

/// <summary>
/// Implementation of <see cref="ModuleGameUI"/> for showing and configuring the controls
/// intended to be displayed when controlling an aircraft.
/// </summary>
public class ModuleAircraftCtrlsUI : ModuleGameUI
{
	#region Inspector variables

	//-------- Fields deriving from monobehaviour --------

	[Space(5)]
	public AxJoystick RollPitchJoystick;          // display and linking
	public UIWidget RollPitchStick;               // display
	public UIWidget RollPitchYoke;                // display
	public UILabel RollPitchLabel;                // display

	public GameObject HideShowRollPitchObj;       // display
	public UILabel HideShowRollPitchLabel;        // display

	public GameObject HiddenJoystick;             // display
	public GameObject NonPaningAreaRollPitch;     // display
	public GameObject NonPaningAreaSmaller;       // display

	[Space(5)]
	public AxJoystick YawJoystick;                // display and linking

	[Space(5)]
	public AxJoystick[] ThrottleJoysticks;        // display and linking
	/// <summary>
	/// Same indexing as ThrottleJoysticks, but used instead of it when the aircraft is a
	/// VTOLPhysics.
	/// </summary>
	public AxJoystick[] ThrustJoysticks;
	public UILabel ThrottleLabel;                 // display

	/// <summary>
	/// One bar per engine index, scaled on Y by UpdateUI for VTOL aircraft only.
	/// </summary>
	public Transform[] EngineBars;                // display
	public float EngineBarsScaleAtIdle;
	public float EngineBarsScaleFullThrust;

	[Space(5)]
	public UIButtonMessage GearButton;            // display and linking
	public TweenPosition GearLever;               // display
	public UISprite GearDownSprite;               // display
	public UISprite GearUnlockSprite;             // display

	[Space(5)]
	public UIButtonMessage BrakesButton;          // display and linking
	public UIButtonMessage AuxBrakesButton;       // linking
	public UIButtonMessage AutoBrakesButton;      // display and linking
	public UILabel AutoBrakesLight;               // display

	[Space(5)]
	public UIButtonMessage ReversersButton;       // display and linking
	public UISprite ReversersLight;               // display

	[Space(5)]
	public GameObject FlapsContainer;             // display and linking
	public UIButtonMessage FlapsDecreaseButton;   // display and linking
	public UIButtonMessage FlapsIncreaseButton;   // display and linking
	public UIButton FlapsDecreaseProps;           // display
	public UIButton FlapsIncreaseProps;           // display
	public UILabel FlapsDecreaseLabel;            // display
	public UILabel FlapsIncreaseLabel;            // display
	public UILabel FlapsLabel;                    // display

	[Space(5)]
	public UIButtonMessage VTOLThrustButton;      // display and linking
	public UILabel VTOLThrustLight;               // display

	[Space(5)]
	public AxJoystick ThrustAngleJoystick;        // display and linking
	/// <summary>
	/// X positions of the thrust angle joystick's parent, chosen by HideShowJoystick depending on
	/// whether the roll/pitch joystick is shown.
	/// </summary>
	public float ThrustAngleTransNormalPosX = -298.0f;
	public float ThrustAngleTransSidePosX = -124.0f;
	#endregion

	#region Texts fields
	private static readonly string FlapsAutoString = "AUTO\nFLAPS";
	private static readonly string FlapsManualString = "MANUAL\nFLAPS";
	private static readonly string FlapsFullString = "FLAPS\nFULL";
	/// <summary>
	/// Holds labels for flap indices 0 to 5; UpdateUI reads idxFlaps - 1 and idxFlaps + 1 from it.
	/// </summary>
	private static readonly string[] FlapsStrings =
		new string[] { "FLAPS\nZERO", "FLAPS\n1", "FLAPS\n2", "FLAPS\n3", "FLAPS\n4", "FLAPS\n5" };
	#endregion

	#region Other fields
	protected AircraftPhysics aircraft;
	protected AircraftUserInput userInput;
	protected VTOLPhysics vtol;
	/// <summary>
	/// The joystick chosen in LinkTo for the current engine count; null while unlinked.
	/// </summary>
	protected AxJoystick crtThrottleJoystick = null;
	/// <summary>
	/// Toggled by OnHideShowJoystick; HideShowJoystick reads it only when the joystick is not
	/// forced visible.
	/// </summary>
	protected bool joystickHiddenTiltOnly = false;
	#endregion

	#region Initialization and control input
	public override void OneTimeInit(PanelGame gamePanel)
	{
		base.OneTimeInit(gamePanel);
		// Without touch or mobile controls, the joysticks only display inputs, so they are dimmed
		// and the mode label is cleared.
		if (!Useful.UseTouchControls && !gamePanel.ShowMobileControls)
		{
			RollPitchLabel.text = string.Empty;
			RollPitchJoystick.SetAlpha(PanelGame.DisabledAlpha);
			YawJoystick.SetAlpha(PanelGame.DisabledAlpha);
			foreach (AxJoystick thrJoy in ThrottleJoysticks)
			{
				if (thrJoy != null)
					thrJoy.SetAlpha(PanelGame.DisabledAlpha);
			}
			foreach (AxJoystick thrJoy in ThrustJoysticks)
			{
				if (thrJoy != null)
					thrJoy.SetAlpha(PanelGame.DisabledAlpha);
			}
		}
	}

	public override void EnableDisableInput(bool enable, bool inMainMenu)
	{
		// Acts only when input is enabled outside the main menu; disabling leaves the joystick
		// layout as it is.
		if (enable && !inMainMenu)
		{
			// Passed as mustShow: true forces the joystick visible and hides the toggle, while
			// false shows the toggle and uses joystickHiddenTiltOnly.
			bool showJoystick = true;
			if (Useful.UseTouchControls)
			{
				if (Useful.RollInputType == Useful.MobileControlMethod.Tilt)
				{
					if (Useful.PitchInputType == Useful.MobileControlMethod.Tilt)
					{
						RollPitchLabel.text = "TILT ON  |  JOYSTICK OFF";
						RollPitchJoystick.SetAlpha(PanelGame.DisabledAlpha);
						RollPitchJoystick.SetAxis(true, true);
						// With both axes on tilt, showJoystick is false so the player gets the
						// hide/show toggle.
						showJoystick = false;
					}
					else
					{
						RollPitchLabel.text = "ROLL TILT  |  PITCH JOYSTICK";
						RollPitchJoystick.SetAlpha(1.0f);
						RollPitchJoystick.SetAxis(false, true);
					}
				}
				else
				{
					if (Useful.PitchInputType == Useful.MobileControlMethod.Tilt)
					{
						RollPitchLabel.text = "PITCH TILT  |  ROLL JOYSTICK";
						RollPitchJoystick.SetAxis(true, false);
					}
					else
					{
						RollPitchLabel.text = "TILT OFF  |  JOYSTICK ON";
						RollPitchJoystick.SetAxis(true, true);
					}
					RollPitchJoystick.SetAlpha(1.0f);
				}
			}
			else if (gamePanel.ShowMobileControls)
			{
				// Mobile controls without touch input always use the roll-tilt, pitch-joystick
				// layout, and the toggle is offered.
				RollPitchLabel.text = "ROLL TILT  |  PITCH JOYSTICK";
				RollPitchJoystick.SetAlpha(1.0f);
				RollPitchJoystick.SetAxis(false, true);
				showJoystick = false;
			}

			HideShowJoystick(showJoystick);
		}
	}
	#endregion

	#region Exposed to panel
	public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
	{
		GameObject ctrlObj = null;
		// The as-cast gives null for any other mechanism type, which sends it to the unlink
		// branch.
		aircraft = mechanism != null ? mechanism as AircraftPhysics : null;
		if (aircraft != null)
		{
			SetCurrentUIMechanism(PanelGame.UIMechanism.AircraftPilot, false);

			ctrlObj = mechanism.gameObject;
			vtol = aircraft as VTOLPhysics;
			foreach (GameObject uiObj in UIContainers)
				uiObj.SetActive(true);

			// Gear animation and lever.
			if (GearLever != null)
			{
				// Setup supporting class to receive gear events.
				Useful.FindAndSetReceiver(aircraft.GearEventReceivers, "_Reserved_PanelGame_",
					gameObject, "OnGear");

				// Gear state 0 is up, -1 is unlocked.
				int gearState = aircraft.GearStateByAnimation;
				// The lever is reset to 1 when the gear is up (0) or unlocked (-1), and to 0
				// otherwise, e.g. gear down (1).
				GearLever.Reset(gearState == 0 || gearState == -1 ? 1 : 0);
			}

			AircraftCockpit aircraftCockpit = aircraft.GetComponent<AircraftCockpit>();
			// Aircraft without an AircraftCockpit fall back to the stick graphic.
			AircraftCockpit.RollPitchHandle rpHandleType = aircraftCockpit != null
				? aircraftCockpit.RollPitchHandleType
				: AircraftCockpit.RollPitchHandle.Stick;
			RollPitchJoystick.ResetThumbPos();
			if (rpHandleType == AircraftCockpit.RollPitchHandle.Stick)
			{
				RollPitchStick.enabled = true;
				RollPitchYoke.enabled = false;
			}
			else
			{
				RollPitchStick.enabled = false;
				RollPitchYoke.enabled = true;
			}

			YawJoystick.ResetThumbPos();

			if (vtol == null)
			{
				// The joystick is chosen by engine count, e.g. two engines give
				// ThrottleJoysticks[1]; the aircraft needs at least one engine and an entry for
				// that count.
				crtThrottleJoystick = ThrottleJoysticks[aircraft.Engines.Length - 1];
			}
			else
			{
				crtThrottleJoystick = ThrustJoysticks[aircraft.Engines.Length - 1];
				// The thumb Y is set to the negated normalized thrust angle.
				ThrustAngleJoystick.CalculateAndSetThumbPos(0.0f, -vtol.NormalizedCrtThrustAng, false);
			}
			// Must follow the crtThrottleJoystick assignment, since ResetThrottleThumbPos reads
			// that field.
			ResetThrottleThumbPos();

			userInput = gamePanel.Mission.CrtControllable as AircraftUserInput;
			// These auxiliary commands are wired to the buttons' OnClick handlers.
			userInput.LinkAuxCommandToButton("AutoBrakes", AutoBrakesButton.gameObject, "OnClick");
			userInput.LinkAuxCommandToButton("Gear", GearButton.gameObject, "OnClick");
			userInput.LinkAuxCommandToButton("Reversers", ReversersButton.gameObject, "OnClick");
		}
		else
		{
			// Clearing these makes UpdateUI return early, and below every throttle container is
			// deactivated because no joystick equals null.
			crtThrottleJoystick = null;
			userInput = null;
			vtol = null;
			foreach (GameObject uiObj in UIContainers)
				uiObj.SetActive(false);
		}

		// The roll/pitch and yaw joysticks are given a receiver only under touch controls.
		if (Useful.UseTouchControls)
		{
			RollPitchJoystick.eventReceiver = ctrlObj;
			YawJoystick.eventReceiver = ctrlObj;
		}
		foreach (AxJoystick thrJoy in ThrottleJoysticks)
		{
			if (thrJoy != null)
			{
				// Only the chosen joystick's container stays active and sends events; ctrlObj is
				// null when unlinked, which detaches all of them.
				bool crtThrottleActive = thrJoy == crtThrottleJoystick;
				// Containers are one level above, due to animation rotations.
				thrJoy.transform.parent.gameObject.SetActive(crtThrottleActive);
				thrJoy.eventReceiver = crtThrottleActive ? ctrlObj : null;
			}
		}

		foreach (AxJoystick thrJoy in ThrustJoysticks)
		{
			if (thrJoy != null)
			{
				bool crtThrottleActive = thrJoy == crtThrottleJoystick;
				// Containers are one level above, due to animation rotations.
				thrJoy.transform.parent.gameObject.SetActive(crtThrottleActive);
				thrJoy.eventReceiver = crtThrottleActive ? ctrlObj : null;
			}
		}

		// The thrust angle joystick and VTOL thrust button appear only for VTOL aircraft, and
		// flaps only for others.
		bool isVtol = vtol != null;
		ThrustAngleJoystick.transform.parent.gameObject.SetActive(isVtol);
		ThrustAngleJoystick.eventReceiver = isVtol ? ctrlObj : null;

		FlapsContainer.SetActive(!isVtol);
		VTOLThrustButton.gameObject.SetActive(isVtol);

		// Every button targets the aircraft's object, or null when unlinked.
		BrakesButton.target = ctrlObj;
		AuxBrakesButton.target = ctrlObj;
		AutoBrakesButton.target = ctrlObj;
		GearButton.target = ctrlObj;
		ReversersButton.target = ctrlObj;
		FlapsDecreaseButton.target = ctrlObj;
		FlapsIncreaseButton.target = ctrlObj;
		VTOLThrustButton.target = ctrlObj;
	}

	public override void UpdateUI()
	{
		// Not linked yet, or unlinked, so there is nothing to show.
		if (aircraft == null)
			return;

		// Display status for controls.
		if (userInput.StateUI != ControlStatusUI.ExclusiveAI)
		{
			// Skipped entirely while the AI has exclusive control.
			float throtValue = aircraft.Throttle;
			float idleRPM = aircraft.EngineIdleRPM;
			int crtEngine = 0;
			// Walks the engines from last to first, counting working ones in crtEngine.
			for (int e = aircraft.Engines.Length - 1; e >= 0; e--)
			{
				AircraftPhysics.EnginePropFan engine = aircraft.Engines[e];
				// An engine counts as working when its malfunction value is non-negative, its RPM
				// is positive and it is not starting.
				bool engineWorking = aircraft.GetMalfunction(Damageable.DamageType.Engine1, e) >= 0.0f && engine.RPM > 0.0f
								  && !engine.IsStarting(idleRPM);
				if (vtol == null)
				{
					// Each engine index needs a matching driven thumb on the joystick; the thumb
					// is active while that engine works.
					crtThrottleJoystick.drivenThumbs[e].Active = engineWorking;
				}
				else
				{
					// Use AbsoluteRPM to also indicate the direction in which the engine thrust.
					float crtEngineBarScale;
					float crtRPM = engine.AbsoluteRPM;
					// Example: with idleRPM 1000 and crtRPM 500, InverseLerp gives 0.5, so the bar
					// is half of EngineBarsScaleAtIdle. With full RPM 3000 and crtRPM 2000, it is
					// halfway between the idle and full-thrust scales. Values at or below 0.1,
					// including negatives, give a zero bar.
					if (crtRPM > 0.1f)
					{
						if (crtRPM < idleRPM)
						{
							crtEngineBarScale = Mathf.Lerp(0.0f, EngineBarsScaleAtIdle, Mathf.InverseLerp(0.0f, idleRPM, crtRPM));
						}
						else
						{
							crtEngineBarScale = Mathf.Lerp(EngineBarsScaleAtIdle, EngineBarsScaleFullThrust,
								 Mathf.InverseLerp(idleRPM, aircraft.EngineFullRPM, crtRPM));
						}
					}
					else
					{
						crtEngineBarScale = 0.0f;
					}
					Useful.ChangeTransformLocalScale(EngineBars[e], Useful.ElemName.Y, crtEngineBarScale);
				}

				if (engineWorking)
					++crtEngine;
			}

			// Label for throttle level.
			if (crtEngine > 0)
			{
				if (!aircraft.Reversers)
				{
					ThrottleLabel.text = string.Format("{0:F0}%", throtValue * 100.0f);
					ReversersLight.enabled = false;
				}
				else
				{
					ThrottleLabel.text = "Reverse";
					ReversersLight.enabled = Useful.FlickerOn;
				}
			}
			else
			{
				ThrottleLabel.text = "- - - -";
				// With no working engine the light flickers only if the reversers are engaged.
				ReversersLight.enabled = Useful.FlickerOn ? aircraft.Reversers : false;
			}

			// Gear state (1 is down, negative is unlocked).
			int gearState = aircraft.GearStateByAnimation;
			// Gear state 1 is down and a negative value is unlocked.
			GearDownSprite.enabled = gearState == 1;
			GearUnlockSprite.enabled = gearState < 0;

			// Brakes (manual and auto) state.
			AircraftPhysics.ModeAutoBrakes autoMode = aircraft.AutoBrakesMode;
			if (autoMode == AircraftPhysics.ModeAutoBrakes.None)
			{
				AutoBrakesLight.enabled = false;
			}
			else
			{
				AutoBrakesLight.enabled = true;
				// The light shows the auto-brake mode's enum name and flickers between full alpha
				// and 0.3.
				AutoBrakesLight.text = autoMode.ToString();
				AutoBrakesLight.alpha = Useful.FlickerOn ? 1.0f : 0.3f;
			}

			// Flaps state
			int idxFlaps = aircraft.FlapsIndex;
			// Shows the current and full flap indices, e.g. "2 / 5".
			FlapsLabel.text = string.Format("{0} / {1}", idxFlaps, aircraft.IdxFlapsFull);
			bool enableDecr, enableIncr;
			// In auto flaps, decrease is disabled and increase offers the switch to manual.
			if (aircraft.AutoFlaps)
			{
				FlapsDecreaseLabel.text = FlapsAutoString;
				enableDecr = false;
				FlapsIncreaseLabel.text = FlapsManualString;
				enableIncr = true;
			}
			else
			{
				// Example: idx 2 with full 5 shows "FLAPS\n1" on decrease and "FLAPS\n3" on
				// increase. At idx 0, decrease offers auto, and at full, increase is disabled.
				FlapsDecreaseLabel.text = idxFlaps == 0 ? FlapsAutoString : FlapsStrings[idxFlaps - 1];
				enableDecr = true;
				if (idxFlaps < aircraft.IdxFlapsFull)
				{
					FlapsIncreaseLabel.text = FlapsStrings[idxFlaps + 1];
					enableIncr = true;
				}
				else
				{
					FlapsIncreaseLabel.text = FlapsFullString;
					enableIncr = false;
				}
			}
			// Written only on change; a disabled button's label takes ColorSelected.
			if (FlapsDecreaseProps.isEnabled != enableDecr)
			{
				FlapsDecreaseProps.isEnabled = enableDecr;
				FlapsDecreaseLabel.color = enableDecr ? gamePanel.ColorNormal : gamePanel.ColorSelected;
			}
			if (FlapsIncreaseProps.isEnabled != enableIncr)
			{
				FlapsIncreaseProps.isEnabled = enableIncr;
				FlapsIncreaseLabel.color = enableIncr ? gamePanel.ColorNormal : gamePanel.ColorSelected;
			}

			// VTOL thrust state
			if (vtol != null)
			{
				// State 1 shows a steady standby light and other positive states flicker, reading
				// override while the throttle is held. Zero or below hides the light.
				int autoThrust = vtol.VTOLAutoThrustState;
				if (autoThrust > 0)
				{
					VTOLThrustLight.enabled = true;
					if (autoThrust == 1)
					{
						VTOLThrustLight.text = "STNBY.";
						VTOLThrustLight.alpha = 1.0f;
					}
					else
					{
						VTOLThrustLight.text = userInput.ThrottleInUseNow ? "OVRRD." : "ALT.\nHOLD";
						VTOLThrustLight.alpha = Useful.FlickerOn ? 1.0f : 0.3f;
					}
				}
				else
				{
					VTOLThrustLight.enabled = false;
				}
			}

			// Check and display controls.
			// Without touch controls or active user input, joysticks follow the aircraft inputs.
			// Otherwise they are moved only where the user is not driving them.
			if (!Useful.UseTouchControls || userInput.State != ControlStatus.Active)
			{
				RollPitchJoystick.CalculateAndSetThumbPos(aircraft.RollInputRaw, aircraft.PitchInputRaw, false);
				YawJoystick.CalculateAndSetThumbPos(aircraft.YawInput, 0.0f, false);
				crtThrottleJoystick.CalculateAndSetThumbPos(0.0f, throtValue, false);
			}
			else
			{
				if (Useful.RollInputType == Useful.MobileControlMethod.Tilt
					&& Useful.PitchInputType == Useful.MobileControlMethod.Tilt)
				{
					RollPitchJoystick.CalculateAndSetThumbPos(aircraft.RollInputRaw, aircraft.PitchInputRaw, false);
				}
				// Yaw follows the aircraft only while the user gives no raw yaw input.
				if (aircraft.YawInputRaw == 0.0f)
					YawJoystick.CalculateAndSetThumbPos(aircraft.YawInput, 0.0f, false);

				if (crtEngine == 0)
				{
					// With no working engine, the thumb is forced to zero using the true flag.
					crtThrottleJoystick.CalculateAndSetThumbPos(0.0f, 0.0f, true);
				}
				else if (crtThrottleJoystick.IsPressed)
				{
					// Flags the throttle as held, which makes the VTOL light read override.
					userInput.ThrottleInUseNow = true;
				}
				else
				{
					userInput.ThrottleInUseNow = false;
					// In auto-thrust state 2, the thumb follows the throttle and that value is fed
					// back as user input.
					if (vtol != null && vtol.VTOLAutoThrustState == 2)
					{
						crtThrottleJoystick.CalculateAndSetThumbPos(0.0f, throtValue, false);
						userInput.ReceiveThrottleInput(new Vector2(0.0f, throtValue));
					}
					else if (aircraft.ThrottleInput == 0.0f)
					{
						// Otherwise the thumb is realigned only when there is no throttle input.
						crtThrottleJoystick.CalculateAndSetThumbPos(0.0f, throtValue, false);
					}
				}
			}

			// Tweak roll controls (only visual).
			Useful.ChangeTransformLocalEulers(RollPitchStick.transform, Useful.ElemName.Z, -aircraft.RollInputRaw * 30.0f);
			// The yoke turns twice as far as the stick: a roll of 0.5 gives -15 degrees on the
			// stick and -30 on the yoke.
			Useful.ChangeTransformLocalEulers(RollPitchYoke.transform, Useful.ElemName.Z, -aircraft.RollInputRaw * 60.0f);
		}
	}

	public void ResetThrottleThumbPos()
	{
		// Does nothing until LinkTo has set both the joystick and the aircraft.
		if (crtThrottleJoystick != null && aircraft != null)
			crtThrottleJoystick.CalculateAndSetThumbPos(0.0f, aircraft.Throttle, false);
	}
	#endregion

	#region Movement and joystick throttle handling
	private void OnHideShowJoystick()
	{
		// Called as a UI event; redrawing with mustShow false keeps the toggle button visible.
		joystickHiddenTiltOnly = !joystickHiddenTiltOnly;
		HideShowJoystick();
		Useful.PlayClickButtonSound();
	}

	private void HideShowJoystick(bool mustShow = false)
	{
		bool showJoystick;
		if (mustShow)
		{
			showJoystick = true;
			// Forcing the joystick visible also hides the toggle's container.
			HideShowRollPitchLabel.transform.parent.gameObject.SetActive(false);
		}
		else
		{
			showJoystick = !joystickHiddenTiltOnly;
			HideShowRollPitchLabel.transform.parent.gameObject.SetActive(true);
			HideShowRollPitchLabel.text = joystickHiddenTiltOnly ? "SHOW\nJOYSTICK" : "HIDE\nJOYSTICK";
		}
		HideShowRollPitchObj.SetActive(showJoystick);
		HiddenJoystick.SetActive(!showJoystick);
		NonPaningAreaRollPitch.SetActive(showJoystick);
		NonPaningAreaSmaller.SetActive(!showJoystick);
		Useful.ChangeTransformLocalPos(ThrustAngleJoystick.transform.parent, Useful.ElemName.X,
			showJoystick ? ThrustAngleTransNormalPosX : ThrustAngleTransSidePosX);
	}
	#endregion

	#region Exposed to panel events
	// Event sent by supporting class.
	private void OnGear()
	{
		// Plays the lever with a true flag only when the gear state is unlocked (-1).
		if (aircraft != null)
			GearLever.Play(aircraft.GearStateByAnimation == -1);
	}
	#endregion
}
