/*
 * Shows the common HUD panel for any linked mechanism that is, or carries, a PhysSystem, and
 * always forwards the link, including null, to the screens display. For mechanical systems it
 * registers OnViewDamageEffect as a damage receiver, which loads damage data into the damage
 * screen and switches to it for warned damage.
 */
using UnityEngine;

public class ModuleCommonUI : ModuleGameUI
{
    [Space(5f)]
    public HUDScreensDisplay ScreensDisplay;        // main display; feedback


    public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
    {
        PhysSystem physSys = null;
        if (mechanism != null)
        {
            physSys = mechanism as PhysSystem;
            if (physSys == null)
            {
                // Falls back to a PhysSystem component on the same object.
                physSys = mechanism.GetComponent<PhysSystem>();
            }
        }

        if (physSys != null)
        {
            foreach (GameObject go in UIContainers)
            {
                go.SetActive(true);
            }

            if (physSys.IsMechanical)
            {
                Damageable dmg = physSys.GetComponent<Damageable>();
                if (dmg != null)
                {
                    Useful.FindAndSetReceiver(dmg.DamageEventReceivers, "_Reserved_PanelGame_", gameObject, "OnViewDamageEffect");
                }
            }
        }
        else
        {
            foreach (GameObject go in UIContainers)
            {
                go.SetActive(false);
            }
        }

        ScreensDisplay.LinkToPhysSystem(physSys, gamePanel);
    }


    void OnViewDamageEffect(Damageable.DamageData dmgData)
    {
        if (dmgData.DamageType == Damageable.DamageType.None ||
            dmgData.DamageType == Damageable.DamageType.OutRunway)
        {
            return;
        }

        ScreenDMG screen = ScreensDisplay.FindScreen<ScreenDMG>();
        if (screen != null)
        {
            screen.SetViewOfDamage(dmgData);

            if (dmgData.WarnType != WarningsDisplay.WarnType.None)     // we're only considering warned errors
            {
                ScreensDisplay.SwitchToScreen<ScreenDMG>(3f);   // wait before switching, maybe the dmg doesn't need the screen
            }
        }
    }


}
