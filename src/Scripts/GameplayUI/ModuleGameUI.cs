/*
 * Base for gameplay panel modules. OneTimeInit stores the PanelGame that SetCurrentUIMechanism,
 * IsCurrentUIMechanism and ResetCamViews delegate to, so it must run before them. Subclasses
 * implement LinkTo and may override the per-frame and camera hooks, which do nothing by default.
 */
using UnityEngine;

public abstract class ModuleGameUI : MonoBehaviour
{
    /// <summary>
    /// Subclasses activate these on link and deactivate them on unlink.
    /// </summary>
    public GameObject[] UIContainers;


    protected PanelGame gamePanel;
    


    public abstract void LinkTo(MonoBehaviour mechanism, bool missionOver = false);

    public virtual void OneTimeInit(PanelGame gamePanel)
    {
        this.gamePanel = gamePanel;
    }

    public virtual void EnableDisableInput(bool enable, bool inMainMenu)
    { }

    public virtual void AfterLinkToMission()
    { }


    public void SetCurrentUIMechanism(PanelGame.UIMechanism uiMechanism, bool useSpecialCamViews = false)
    {
        gamePanel.SetCurrentUIMechanism(uiMechanism, useSpecialCamViews);
    }

    public bool IsCurrentUIMechanism(PanelGame.UIMechanism uiMechanism)
    {
        return (gamePanel.CrtUIMechanism == uiMechanism);
    }


    public virtual void UpdateUI()
    { }

    // Cell containers may need to react to cam changed, so include them
    public void ResetCamViews(CamPivot.Flavour flavour = CamPivot.Flavour.Invalid, CamPivot.Grouping group = CamPivot.Grouping.Any)
    {
        gamePanel.ResetCamViews(null, flavour, group);
        // Runs after the panel resets the cameras, so overrides see the new camera pivot.
        ResetOnLinkOrCamChanged();
    }

    public virtual void ResetOnLinkOrCamChanged()
    { }
}
