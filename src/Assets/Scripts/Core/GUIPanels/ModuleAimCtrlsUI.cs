/*
 * Connects the aircraft weapon-aiming panel to whichever AimController is linked. LinkTo points
 * the fire buttons, line and orbit buttons, panning area and, with touch controls, the zoom
 * joystick at the controller's object, or clears them when the mechanism is not an AimController.
 * UpdateUI then refreshes ammo counts, the line and orbit lights and, without touch controls, the
 * zoom thumb on each call. A switch toggles between the aim and autopilot control groups.
 */
using UnityEngine;

public class ModuleAimCtrlsUI : ModuleGameUI 
{
	[Space(8)]
	public UISprite AimCtrlsLight;
	public UISprite APCtrlsLight;
	
	public GameObject AimCtrlsContainer;
	public GameObject APCtrlsContainer;
	
	public AxJoystick ZoomCamJoystick;
	public UIButtonMessage[] FireButtons;
	public UILabel[] AmmoLabels;
	
	public UIButtonMessage SetLinearButton;
	public UIButtonMessage SetOrbitButton;
	public UISprite InLineLight;
	public UISprite InOrbitLight;
	
	protected AimController aimCtrl;
	public AimController AimCtrl
	{
		get
		{
			return aimCtrl;
		}
	}


	// ======================================================================
	/* 
	 * SECTION: Inherited methods
	 * */
	// ======================================================================
	public override void OneTimeInit(PanelGame gamePanel)
	{
		base.OneTimeInit(gamePanel);

		ZoomCamJoystick.SetAlpha(PanelGame.DisabledAlpha);
	}
	
	public override void AfterLinkToMission()
	{
		// Each mission starts with the aim controls shown.
		SwitchAimCtrls(false);
	}

	public override void LinkTo(MonoBehaviour mechanism,bool missionOver=false)
	{
		GameObject obj=null;
		
		// Any mechanism that is not an AimController unlinks the panel: the containers are hidden
		// and every button target becomes null.
		aimCtrl=mechanism!=null ? mechanism as AimController : null;
		if(aimCtrl!=null)
		{
			SetCurrentUIMechanism(PanelGame.UIMechanism.AircraftAimWeapons);
			
			obj=aimCtrl.gameObject;
			
			foreach(GameObject uiCont in UIContainers)
			{
				uiCont.SetActive(true);
			}
			
			// Gunship controllers use the gunship grouping, and other aim controllers use the
			// weapon grouping.
			aimCtrl.SetCurrentAimMode(aimCtrl is GunshipFireCtrl?CamPivot.Grouping.AirGunship:CamPivot.Grouping.AirWeapon,
			                          gamePanel.MarkDisplay);
			ZoomCamJoystick.CalculateAndSetThumbPos(0f,aimCtrl.NextZoomLevel,false);

			gamePanel.PaningArea.Receiver.ReceiverObject=obj;
		}
		else
		{
			foreach(GameObject uiCont in UIContainers)
			{
				uiCont.SetActive(false);
			}
		}
		
		// The joystick sends input only with touch controls; otherwise UpdateUI drives its thumb
		// from the controller's zoom level.
		if(Useful.UseTouchControls)
		{
			ZoomCamJoystick.eventReceiver=obj;
		}

		foreach(UIButtonMessage i in FireButtons)
		{
			i.target=obj;
		}
		
		SetLinearButton.target=obj;
		SetOrbitButton.target=obj;
	}

	public override void UpdateUI()
	{
		if(aimCtrl==null) return;

		GunshipFireCtrl gsCtrl=aimCtrl as GunshipFireCtrl;
		if(gsCtrl!=null)
		{
			for(int k=0,l=gsCtrl.WeaponsData.Count; k<l; k++)
			{
				// AmmoLabels needs an entry for each gunship weapon.
				AmmoLabels[k].text= gsCtrl.WeaponsData[k].Gun.AmmoCount.ToString();
			}
			if(gsCtrl.IsInOrbit)
			{
				// The orbit light flickers while orbiting; in line flight the line light stays on.
				InOrbitLight.enabled=Useful.FlickerOn;
				InLineLight.enabled=false;
			}
			else
			{
				InOrbitLight.enabled=false;
				InLineLight.enabled=true;
			}
		}
		if(!Useful.UseTouchControls)
		{
			ZoomCamJoystick.CalculateAndSetThumbPos(0f,aimCtrl.NextZoomLevel,false);
		}
	}

	// ----------------------------------------------------------------------
	
	private void OnSwitchAimCtrls()
	{
		// Passing activeSelf makes this a toggle: visible aim controls switch to autopilot, and
		// hidden ones switch back.
		SwitchAimCtrls(AimCtrlsContainer.activeSelf);
		Useful.PlayClickButtonSound();
	}

	protected void SwitchAimCtrls(bool switchToAP)
	{
		if(AimCtrlsContainer!=null)
		{
			AimCtrlsContainer.SetActive(!switchToAP);
			APCtrlsContainer.SetActive(switchToAP);
			AimCtrlsLight.enabled=!switchToAP;
			APCtrlsLight.enabled=switchToAP;
		}
	}
	
	// ======================================================================
}
