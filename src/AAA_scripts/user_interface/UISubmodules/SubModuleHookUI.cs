using UnityEngine;

public class SubModuleHookUI : SubModuleUI
{
	/*
	Assumptions:
	- Added to stuff interested in user hook controls (defined as method of activation and camera effects).
	*/

	// Inspector controls and interface.
	public UISprite PrepLightON;
	public UISprite ViewLightON;
	public UISprite AttachedLightON;


	// Private members.
	private ModuleAircraftCommonUI moduleAircraft;
	private CargoHook hook;
	private int prevRopeState;
	private bool specialCam;


	/// <override> 
	public override void SubLinkTo(ModuleGameUI module, bool enable = true)
	{
		if (enable)
		{
			moduleAircraft = module as ModuleAircraftCommonUI;
			if (moduleAircraft != null)
			{
				hook = moduleAircraft.AircraftPhys.GetComponent<CargoHook>();
				if (hook != null)
				{
					PrepLightON.alpha = ViewLightON.alpha = AttachedLightON.alpha = 0f;
					prevRopeState = -100;
					specialCam = true;
				}
				else
					moduleAircraft = null;
			}
		}
		else
		{
			moduleAircraft = null;
			hook = null;
		}
	}


	public override void UpdateUI()
	{
		if (moduleAircraft == null)
			return;

		// Rope status light.
		int crtRopeState = hook.RopeExtendedState;
		if (crtRopeState == 0)
		{
			if (crtRopeState != prevRopeState)
				PrepLightON.alpha = 0f;
		}
		else if (crtRopeState == 2)
		{
			if (crtRopeState != prevRopeState)
				PrepLightON.alpha = 1f;
		}
		else
		{
			PrepLightON.alpha = Useful.FlickerAnim;
		}
		prevRopeState = crtRopeState;

		// Compare AttachedLightON.alpha, because AttachedLightON.enabled may be conflicting with ViewLightON which is yet for future update.
		bool hasHookedItem = hook.HasHookedItem;
		bool alphaChecker = AttachedLightON.alpha > 0f;
		if (hasHookedItem != alphaChecker)
			AttachedLightON.alpha = hasHookedItem ? 1 : 0;

		// Special hook cam.
		FollowCams followCams = Useful.UseFollowCams;
		if (specialCam && crtRopeState != 0)
		{
			if (followCams.CrtCamGroup != CamPivot.Grouping.AirCargoHook)
				moduleAircraft.ResetCamViews(CamPivot.Flavour.Cargo_Hook_Behind, CamPivot.Grouping.AirCargoHook);
			
			if (ViewLightON.alpha != 1f)
				ViewLightON.alpha = 1f;
		}
		else
		{
			if (followCams.CrtCamGroup == CamPivot.Grouping.AirCargoHook)
				moduleAircraft.ResetCamViews(CamPivot.Flavour.Invalid, CamPivot.Grouping.Any);
			
			if (ViewLightON.alpha != 0f)
				ViewLightON.alpha = 0f;
		}
	}


	/// <summary>
	/// Tells the hook to extend/retract rope.
	/// </summary>
	/// <param name='sender'>GameObject which initiated the call.</param>
	private void OnPrepareHook(GameObject sender)
	{
		if (hook.ExtendRetractHook() && sender != null)
			Useful.PlayClickButtonSound();
	}


	/// <summary>
	/// Toggles the special hook view while the rope is not retracted.
	/// </summary>
	private void OnSpecialHookView()
	{
		if (hook.RopeExtendedState != 0)
		{
			specialCam = !specialCam;
			Useful.PlayClickButtonSound();
		}
	}


	/// <summary>
	/// Attaches/Detaches the hook firmly if an item is already inside the trigger volume.
	/// </summary>
	private void OnAttachDetachHook()
	{
		if (hook.RopeExtendedState == 2)
		{
			hook.AttachDetachHook();
			Useful.PlayClickButtonSound();
		}
	}
}
