/*
 * Drives the search-camera panel, adding zoom and aim-mode controls for a linked AimController to
 * the autopilot panel it inherits. LinkTo sets the camera grouping and resyncs the aim-mode label
 * and controller. It also fetches the aircraft AI input from the same object and links the
 * autopilot operations, or unlinks them when no AimController is given. UpdateUI allows the
 * autopilot only while airborne, runs the delayed path refresh, and keeps the speed light and zoom
 * thumb in step.
 */
using UnityEngine; 

public class ModuleAimUI : ModuleAutoPilotUI 
{
	[Space(5)]
	public AxJoystick ZoomCamJoystick;
	[Space(5)]
	public UILabel AimModeLabel;
	
	protected AimController aimCtrl;
	protected AimController.AimType aimMode=AimController.AimType.MaintainPoint;
	
	// ======================================================================
	/* 
	 * SECTION: Inherited methods
	 * */
	// ======================================================================
	public override void LinkTo(MonoBehaviour mechanism, bool missionOver)
	{
		GameObject obj=null;
		
		aimCtrl=mechanism!=null ? mechanism as AimController : null;
		if(aimCtrl!=null)
		{
			SetCurrentUIMechanism(PanelGame.UIMechanism.AircraftSearchCam);
			
			obj=aimCtrl.gameObject;

			aimCtrl.SetCurrentAimMode(CamPivot.Grouping.AirSearchCam,gamePanel.MarkDisplay);
			// A null sender only reapplies the current mode and label, without toggling or a click
			// sound, so the new controller takes the mode this panel holds.
			OnChangeAimMode(null);
			
			gamePanel.ResetCamViewsAfterSpecialCameraSet(obj);
			
			aircraftAI=aimCtrl.GetComponent<AircraftAIInput>();
			
			ZoomCamJoystick.CalculateAndSetThumbPos(0f,aimCtrl.NextZoomLevel,false);
			
			LinkOperations();
		}
		else
		{
			aircraftAI=null;
			
			UnlinkOperations();
		}
		
		ZoomCamJoystick.eventReceiver=obj;
	}

	public override void UpdateUI()
	{
		if(IsInactive) return;
		
		if(aircraftPhys.IsAirborne)
		{
			apUsable=true;
			
			// Read refresh timer.
			if(refreshParametricPathTimer>0f)
			{
				refreshParametricPathTimer-=Time.deltaTime;
				// The refresh fires once the countdown reaches zero. Importance of 1 or less
				// rebuilds the whole parametric path; higher importance only refreshes its
				// altitude, and importance is then reset.
				if(refreshParametricPathTimer<=RefreshParametricPathTime
						&& refreshParametricPathTimer<=0f)
				{
					if(refreshImportance<=1)
					{
						aircraftAI.SetParametricPath();
					}
					else
					{
						aircraftAI.RefreshPathAltitude();
					}
					refreshImportance=0;
				}
			}
			
			// Speed light.
			if(aircraftAI.APSpeedActiveInUI!=SpeedLightOn.enabled)
			{
				// The speed light follows the AI's flag and is toggled only when the two differ.
				ShowSpeedActiveStatus(!SpeedLightOn.enabled);
			}
		}
		else if(apUsable)
		{
			// After leaving the air the autopilot is switched off once, which also cancels any
			// pending path refresh and turns the status lights off.
			apUsable=false;
	
			refreshParametricPathTimer=0f;
			
			ShowActiveStatus(false,false,false);
		}
		
		if(!Useful.UseTouchControls)
		{
			ZoomCamJoystick.CalculateAndSetThumbPos(0f,aimCtrl.NextZoomLevel,false);
		}
	}
	
	// ----------------------------------------------------------------------
	
	protected override void ShowActiveStatus(bool speed, bool alt,
	                                       bool heading, bool loiter=false,
	                                       bool hover=false, bool route=false,
	                                       bool land=false)
	{
		// Only speed, altitude, heading and loiter lights are driven here; the hover, route and
		// land flags have no effect.
		ShowSpeedActiveStatus(speed);
		ShowAltitudeActiveStatus(alt);
		ShowHeadingActiveStatus(heading);
		ShowLoiterActiveStatus(loiter);
	}
	
	// ----------------------------------------------------------------------
	
	private void OnAPHeadingToAimDir()
	{
		if(apUsable)
		{
			// Sets the heading from the aim point's forward direction and rebuilds the path at
			// once; zeroing the timer cancels any delayed refresh.
			RefreshHeading(Useful.GetVectorHeading(aimCtrl.AimPoint.transform.forward));
			aircraftAI.SetParametricPath();
			refreshParametricPathTimer=0f;
			ShowActiveStatus(true,true,true);
			Useful.PlayClickButtonSound();
		}
		else
		{
			WarnNotUsable();
		}
	}
	
	private void OnChangeAimMode(GameObject sender)
	{
		if(sender!=null)
		{
			if(aimMode==AimController.AimType.MaintainPoint)
			{
				aimMode=AimController.AimType.MaintainDirection;
				AimModeLabel.text="AIM DIR.";
			}
			else
			{
				aimMode=AimController.AimType.MaintainPoint;
				AimModeLabel.text="AIM POINT";
			}
			
			Useful.PlayClickButtonSound();
		}
		else if(aimMode==AimController.AimType.MaintainPoint)
		{
			AimModeLabel.text="AIM POINT";
		}
		else
		{
			AimModeLabel.text="AIM DIR.";
		}
		
		// Runs for both a toggle and a resync, so the controller always ends up with this panel's
		// mode.
		aimCtrl.AimMode=aimMode;
	}
}
