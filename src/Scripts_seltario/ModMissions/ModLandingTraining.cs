/*
 * Supports a landing tutorial. Setup optionally reads a list of checkpoint indices, lowers warning
 * messages by a configurable offset and prepares the minimap screen. OnGoToRouteCheckpoints fires
 * every stored trigger checkpoint. Button event 1000 ends the mission successfully, and OnDestroy
 * puts the warning offset back to zero.
 */
using UnityEngine;

public class ModLandingTraining : ModTraining
{
    // ===============================
    // Private
    // ===============================
    private CheckpointTrigger[] triggerCheckpoints;
    public float WarningMessagesYOffset = -80.0f;

    // ===============================
    // Methods
    // ===============================
    public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo)
    {
        // Base setup runs first so gamePanel is set before the panel is changed below.
        base.PrepareBeforeMission(mission, mo);

        //Grab my mod prop (optional)
        int idxParam =
            mo.FindParam(Mission.MsTypeParam.ModMissionData);

        if (idxParam >= 0)
        {
            //Store reference of missions elements
            Mission.MsParam param = mo.Params[idxParam];
            int[] prms = param.ParseMultipleIntValues();
            triggerCheckpoints = new CheckpointTrigger[prms.Length];
            for (int i = 0; i < prms.Length; i++) {
                // Each parameter is a checkpoint index, and the cast throws if that checkpoint is
                // not a CheckpointTrigger.
                triggerCheckpoints[i] = (CheckpointTrigger)mission.GetCheckpoint(prms[i]);
            }
        }

        //Prepare Panel
        gamePanel.WarnDisplay.CustomYOffset = WarningMessagesYOffset;
        gamePanel.GetModule<ModuleCommonUI>().ScreensDisplay.PrepSwitchToScreen(1); //Minimap behind a curtain
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Restores the offset changed in setup so later missions show warnings in the default
        // place.
        gamePanel.WarnDisplay.CustomYOffset = 0.0f;
    }

    public override void ExecuteButtonEvent(int idxBttnEvent)
    {
        //Sent by my tutorial II
        if (idxBttnEvent == 1000) {
            mission.MissionsMng.OnMissionOver(true, string.Empty, false, true);
        }
    }

    // ===============================
    // Events
    // ===============================
    void OnGoToRouteCheckpoints() {
        foreach (CheckpointTrigger cp in triggerCheckpoints) {
            // Marks each stored trigger as reached from outside, advancing those route checkpoints
            // together.
            cp.Trigger = CheckpointTrigger.TriggerType.ExternalReached;
        }
    }
}
