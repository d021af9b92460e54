/*
 * Drives the on-foot control overlay for whichever PersonPhysics is linked. LinkTo binds or clears
 * the joysticks, jump and parachute buttons, and the UI containers. SetInteraction lays out a
 * popup of buttons, an optional slider and a title for a nearby item, sizing its background to
 * fit. UpdateUI runs only while a person is linked and swaps the jump button for the parachute
 * button during a fast fall. CrtInteractItemUniqueId is -1 while no popup is shown, and
 * SetInteraction tests it to avoid hiding the popup twice.
 */
using UnityEngine;

public class ModulePersonUI : ModuleGameUI
{
    [Space]
	public AxFloatingJoystick MoveJoystick;
	public AxFloatingJoystick RotateJoystick;
	public AxJoystick ZoomJoystick;
	public UIButtonMessage JumpButton;
	public UIButtonMessage ParachuteButton;

	[Space(5)]
	public Transform InteractBack;
	public UILabel InteractTitle;
	public ButtonGeneric[] InteractButtons;
	public UISlider InteractSlider;
	public UILabel InteractSliderLabel;
	public GameObject InteractLines;
	public Transform InteractMainLine;

	public float InteractBackMinSize = 125f;
	public float InteractBackBorder = 14f;
	public float InteractSpacing = 10f;


	PersonPhysics person = null;
	PersonUserInput userInput;

	/// <summary>
	/// Set to -1 when the popup is hidden, but it starts at the int default of 0, so the first call
	/// to SetInteraction(null, ...) still runs the hide branch.
	/// </summary>
	public int CrtInteractItemUniqueId { get; private set; }
	public float CrtInteractItemDist { get; private set; }

	
	
	public override void OneTimeInit(PanelGame gamePanel)
	{
		base.OneTimeInit(gamePanel);
	}



	
	public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
	{
		GameObject receiver = null;
		
		
		// new link
		person = (mechanism != null) ? (mechanism as PersonPhysics) : null;
		
		// receiver is still null at this point, so this loop first hides every container, and the
		// branch below then shows or hides them again.
		SetInteraction(null, -1f);	// deactivate any possible map-based interaction ui

		foreach (GameObject container in UIContainers)
		{
			container.SetActive(receiver != null);
		}

		if (person != null)
		{
			SetCurrentUIMechanism(PanelGame.UIMechanism.PersonControl, false);
			
			receiver = person.gameObject;

			
			foreach (GameObject container in UIContainers)
			{
				container.SetActive(true);
			}
			
			userInput = person.GetComponent<PersonUserInput>();
			
			// Lets the input component reach the jump button by the command name "Jump".
			userInput.LinkAuxCommandToButton("Jump", JumpButton.gameObject);

			// Puts the zoom thumb at the camera's current relative FOV so the control matches the
			// view straight after linking.
			ZoomJoystick.CalculateAndSetThumbPos(0, gamePanel.Cams.CrtRelativeFOVPerson, false);
		}
		else // deactivate ui and remove link
		{
			foreach (GameObject container in UIContainers) 
				container.SetActive(false);
			
			userInput = null;
		}



		
		// Without touch controls the move and rotate joysticks are only hidden, but the rotate
		// joystick still gets the receiver in both cases.
		if (Useful.UseTouchControls)
		{
			MoveJoystick.eventReceiver = receiver;
		}
		else
		{
			MoveJoystick.ShowHideSprites(false);
			RotateJoystick.ShowHideSprites(false);
		}
		RotateJoystick.eventReceiver = receiver;
		
		JumpButton.target = receiver;
		ParachuteButton.target = receiver;
		// Always starts in jump mode; UpdateUI switches to parachute on later frames if the person
		// is falling fast enough.
		EnableDisableParachuteMode(false);
	}




	/// <summary>
	/// The strings come in pairs. When sliderVal is 0 or more, the last pair belongs to the slider,
	/// whose label text is taken from [Length-2] and its function name from [Length-1]. Every other
	/// pair goes to one button.
	/// </summary>
	public void SetInteraction(PersonInteraction interaction, float sliderVal, params string[] labelsAndFunctions)
	{
		if (interaction != null) 
		{
			CrtInteractItemUniqueId = interaction.SelectedItemUniqueId;
			CrtInteractItemDist = interaction.DistSelectedItem;
			
			interaction.Buttons.Clear();
			float crtWidth = InteractSpacing;
			float btnsWidth = InteractButtons[0].BttnSize.x;
			
			int lbl = 0;
			// Example: 6 strings with a slider give 6/2-1 = 2 buttons, and without a slider give
			// 3. There must be no more pairs than InteractButtons holds.
			int cntBttns = ((sliderVal >= 0) ? labelsAndFunctions.Length/2 - 1 : labelsAndFunctions.Length/2);
			
			for (; lbl < cntBttns; lbl++) 
			{
				int ii = lbl * 2;
				
				ButtonGeneric bttn = InteractButtons[lbl];
				interaction.Buttons.Add(bttn);
				
				bttn.SetInteraction(interaction.gameObject, labelsAndFunctions[ii+1], labelsAndFunctions[ii]);
				
				// Buttons are laid out left to right from one spacing in. With spacing 10 and
				// width 50, button 0 is centred at 35 and button 1 at 95, and crtWidth ends at
				// 130.
				Useful.ChangeTransformLocalPos(bttn.transform, Useful.ElemName.X, crtWidth + btnsWidth * 0.5f);
				crtWidth += InteractSpacing + btnsWidth;
			}
			
			// Any leftover buttons are cleared so that labels from an earlier popup do not remain.
			for (; lbl < InteractButtons.Length; lbl++) 
			{
				ButtonGeneric bttn = InteractButtons[lbl];
				bttn.SetInteraction(null, string.Empty, string.Empty);
			}
			
			
			if (sliderVal > -0.01f) 
			{
				cntBttns = labelsAndFunctions.Length;
				
				interaction.Slider = InteractSlider;
				
				InteractSlider.eventReceiver = null;
				InteractSlider.gameObject.SetActive(true);
				InteractSlider.enabled = true;
				InteractSlider.sliderValue = sliderVal;
				InteractSlider.eventReceiver = interaction.gameObject;
				InteractSlider.functionName = labelsAndFunctions[cntBttns-1];
				InteractSliderLabel.text = labelsAndFunctions[cntBttns-2];
				
				crtWidth += InteractSpacing;
				// The slider's left edge sits one spacing past the last button. Its full width
				// plus two spacings is then added to the running width.
				Useful.ChangeTransformLocalPos(InteractSlider.transform, Useful.ElemName.X, crtWidth);
				crtWidth += InteractSlider.fullSize.x + InteractSpacing * 2;
			}
			else
			{
				InteractSlider.eventReceiver = null;
				InteractSlider.gameObject.SetActive(false);
				
				// With one button and no slider, the width becomes the fixed minimum (125), and
				// the button is centred at half of it, 62.5.
				if (cntBttns == 1) // it can only be slider+1buttons or 2 buttons
				{
					crtWidth = InteractBackMinSize;
					Useful.ChangeTransformLocalPos(InteractButtons[0].transform, Useful.ElemName.X, crtWidth * 0.5f);
				}
			}
			
			// The background is scaled to the content width plus the border, for example 130 + 14
			// = 144. The title is centred over the content width.
			float backSize = crtWidth + InteractBackBorder;
			InteractBack.gameObject.SetActive(true);
			Useful.ChangeTransformLocalScale(InteractBack, Useful.ElemName.X, backSize);
			
			InteractTitle.gameObject.SetActive(true);
			InteractTitle.text = interaction.SelectedItemTitle;
			Useful.ChangeTransformLocalPos(InteractTitle.transform, Useful.ElemName.X, crtWidth * 0.5f);
			
			
			// The main connector line is stretched from its own position to the background,
			// measured in the lines' local space, minus the background size plus 6.
			crtWidth = InteractLines.transform.InverseTransformPoint(InteractBack.position).x;
			Useful.ChangeTransformLocalScale(InteractMainLine, Useful.ElemName.X, Mathf.Abs(InteractMainLine.localPosition.x - crtWidth) - 
			                                 backSize + 6);
			
			interaction.Lines = InteractLines;
			InteractLines.SetActive(true);
		}
		else if (CrtInteractItemUniqueId >= 0)
		{
			CrtInteractItemUniqueId = -1;
			CrtInteractItemDist = -1f;
			
			InteractBack.gameObject.SetActive(false);
			InteractTitle.gameObject.SetActive(false);
			
			foreach (ButtonGeneric bttn in InteractButtons) 
			{
				bttn.SetInteraction(null, string.Empty, string.Empty);
			}
			
			InteractSlider.eventReceiver = null;
			InteractSlider.gameObject.SetActive(false);
			
			InteractLines.SetActive(false);
		}
	}
	
	
	public override void UpdateUI()
	{
		// userInput is only read after this check, so it is non-null whenever person is.
		if (person == null) return;

		if (!userInput.InParachuteMode)
		{
			// Example: Velocity.y = -12 with a minimum deploy speed of 10 gives 12 >= 10, so the
			// parachute button shows, unless the person is standing on a proxy collider.
			EnableDisableParachuteMode(person.IsOnProxyCollider == null && -person.Velocity.y >= userInput.Parachute.MinFallSpeedForDeploy);
		}
		else
		{
			// Once the parachute is open only its own button is hidden, and the jump button keeps
			// whatever state it had.
			ParachuteButton.gameObject.SetActive(false);
		}
	}


	void ReceiveZoomInput(Vector2 input)
	{
		// Only the vertical axis of the zoom joystick changes the FOV.
		gamePanel.Cams.FOVSliderPersonZoom(input.y);
	}
	
	void EnableDisableParachuteMode(bool parachute)
	{
		JumpButton.gameObject.SetActive(!parachute);
		ParachuteButton.gameObject.SetActive(parachute);
	}
}
