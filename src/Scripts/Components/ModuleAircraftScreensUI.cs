using UnityEngine;

/// <summary>
/// Implementation of <see cref="ModuleGameUI"/> for showing and configuring the information screens
/// and HUD intended to be displayed when controlling an aircraft.
/// </summary>
public class ModuleAircraftScreensUI : ModuleGameUI
{
	#region Inspector variables
	[Space(5)]
	public HeadsUpDisplay HUD;                    // display and linking
	public HUDScreensDisplay ScreensDisplay;      // display and linking
	[Space(5)]
	public GameObject InPersonButton;            // display and activation
	#endregion

	#region Exposed to panel
	public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
	{
		AircraftPhysics aircraft = null;
		if (mechanism != null)
		{
			aircraft = mechanism as AircraftPhysics;
			if (aircraft == null)
				aircraft = mechanism.GetComponent<AircraftPhysics>();
		}

		if (aircraft != null)
		{
			foreach (GameObject uiObj in UIContainers)
				uiObj.SetActive(true);
			InPersonButton.SetActive(gamePanel.FindControllablePhysSystem<PersonPhysics>() != null);
		}
		else
		{
			foreach (GameObject uiObj in UIContainers)
				uiObj.SetActive(false);
		}
		HUD.LinkToAircraft(aircraft);
		ScreensDisplay.LinkToPhysSystem(aircraft, gamePanel);
	}

	// Event coming from supporting classes.
	private void OnViewDamageEffect(Damageable.DamageData dmgData)
	{
		if (dmgData.DamageType != Damageable.DamageType.None && dmgData.DamageType != Damageable.DamageType.OutRunway)
		{
			ScreenDMG scrDMG = ScreensDisplay.FindScreen<ScreenDMG>();
			if (scrDMG != null)
			{
				scrDMG.SetViewOfDamage(dmgData);

				// Make the pilot aware of the consequences of the damage to an important system.
				if (dmgData.WarnType != WarningsDisplay.WarnType.None)
					ScreensDisplay.SwitchToScreen<ScreenDMG>(3.0f);
			}
		}
	}
	#endregion
}
