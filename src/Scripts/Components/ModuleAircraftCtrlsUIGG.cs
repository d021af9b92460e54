/// <summary>
/// Implementation of <see cref="ModuleAircraftCtrlsUI"/> for showing and configuring the controls
/// intended to be displayed when controlling a Gunship.
/// </summary>
using UnityEngine;

/// <summary>
/// Adds the forward gun controls on top of the base aircraft controls. LinkTo runs the base first,
/// then routes the fire button and aim joystick to the aircraft only if it has a GunshipFireCtrl.
/// </summary>
public class ModuleAircraftCtrlsUIGG : ModuleAircraftCtrlsUI
{
	#region Inspector variables
	[Space(10)]
	public UISprite FlightModeLight;              // display
	public UISprite GunshipModeLight;             // display
	[Space(5)]
	public UISprite MainCtrlsLight;               // display
	public UISprite FwdGunLight;                  // display
	public UIButtonMessage FwdGunFireButton;      // linking
	public AxJoystick FwdGunAimJoystick;          // linking
	public UILabel FwdGunAmmoLabel;               // display
	#endregion
	#region Other fields
	private GunshipFireCtrl forwardGunCtrl;
	#endregion
	#region Properties
	private bool IsFwdGunEnabled
	{
		// Whether the forward gun is enabled is read from the fire button's container, which
		// SwitchFwdGunContainer activates.
		get { return FwdGunFireButton.transform.parent.gameObject.activeSelf; }
	}
	#endregion
	#region Exposed to panel events
	// Extend data and visual setup for gunship.
	public override void LinkTo(MonoBehaviour mechanism, bool missionOver)
	{
		// Must run first, because it sets the aircraft field read below.
		base.LinkTo(mechanism, missionOver);

		GameObject ctrlObj = null;
		if (aircraft != null)
		{
			forwardGunCtrl = aircraft.GetComponent<GunshipFireCtrl>();
			// ctrlObj stays null without a GunshipFireCtrl, which detaches the gun button and
			// joystick.
			if (forwardGunCtrl != null)
				ctrlObj = mechanism.gameObject;
		}
		else
		{
			forwardGunCtrl = null;
		}

		FwdGunFireButton.target = ctrlObj;
		FwdGunAimJoystick.eventReceiver = ctrlObj;
	}

	public override void AfterLinkToMission()
	{
		FlightModeLight.enabled = true;
		GunshipModeLight.enabled = false;
		// Each mission starts in flight mode with the main controls shown.
		SwitchFwdGunContainer(false);
	}

	public override void UpdateUI()
	{
		base.UpdateUI();

		// Update forward gun ammo count display.
		if (forwardGunCtrl != null)
		{
			Turret fwdTurret = forwardGunCtrl.GunFwdTransition.TurretForward;
			// Shows the ammo of the forward turret's current gun.
			FwdGunAmmoLabel.text = fwdTurret.CrtGun.AmmoCount.ToString();
		}
	}

	// Event from UI.
	private void OnSwitchModes()
	{
		// A non-null InAimMode means gun aiming is active, so the link goes back to flight and the
		// forward gun aim is reapplied if enabled. The lights are set from the state before the
		// switch.
		bool inPlaneAim = gamePanel.InAimMode != null;
		if (inPlaneAim)
		{
			gamePanel.LinkToControllable(0, null);
			if (IsFwdGunEnabled && forwardGunCtrl != null)
				forwardGunCtrl.SetCurrentAimMode(CamPivot.Grouping.AirWeapon, gamePanel.MarkDisplay);
		}
		else
		{
			gamePanel.LinkToControllable(0, typeof(GunshipFireCtrl));
		}
		FlightModeLight.enabled = inPlaneAim;
		GunshipModeLight.enabled = !inPlaneAim;

		Useful.PlayClickButtonSound();
	}

	// Event from UI.
	private void OnSwitchFwdGun()
	{
		// Toggles the gun view: enabling sets the gun's aim mode, and disabling resets the camera
		// views.
		bool enableFwdGunView = !IsFwdGunEnabled;
		SwitchFwdGunContainer(enableFwdGunView);
		if (enableFwdGunView)
		{
			if (forwardGunCtrl != null)
				forwardGunCtrl.SetCurrentAimMode(CamPivot.Grouping.AirWeapon, gamePanel.MarkDisplay);
		}
		else
		{
			gamePanel.ResetCamViews(null, CamPivot.Flavour.Invalid, CamPivot.Grouping.Any);
		}

		Useful.PlayClickButtonSound();
	}

	private void SwitchFwdGunContainer(bool switchToGun)
	{
		FwdGunLight.enabled = switchToGun;
		FwdGunFireButton.transform.parent.gameObject.SetActive(switchToGun);
		MainCtrlsLight.enabled = !switchToGun;

		// Panning goes to the gun when it is shown, otherwise to the aim controller if one is
		// active, or else to the cameras.
		if (switchToGun)
		{
			if (forwardGunCtrl != null)
				gamePanel.PaningArea.Receiver.ReceiverObject = forwardGunCtrl.gameObject;
		}
		else
		{
			AimController aimCtrl = gamePanel.InAimMode;
			gamePanel.PaningArea.Receiver.ReceiverObject =
				 aimCtrl != null ? aimCtrl.gameObject : gamePanel.Cams.gameObject;
		}
	}
	#endregion
}
