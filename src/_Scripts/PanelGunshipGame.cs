/*
 * After the base module setup on mission link, passes every controllable's warning receivers to
 * the warnings display.
 */
using UnityEngine;


public class PanelGunshipGame : PanelGame
{
	protected override void InitiateModesOnLinkToMission ()
	{
		base.InitiateModesOnLinkToMission();

		foreach (Controllable controllable in mission.Controllables) {
			WarnDisplay.LinkToWarningsSource(controllable.WarningEventReceivers, false);
		}
	}
}
