/*
 * Hands an aircraft over to its AI input once the player collects a chosen checkpoint.
 * PrepareBeforeMission reads two or three integers from the mission object's ModMissionData
 * parameter: the object index whose AircraftUserInput and AircraftAIInput are used, the start
 * checkpoint id and an optional end checkpoint id. Missing data disables the component. The
 * checkpoint listener then switches control to exclusive AI, and Update marks the end checkpoint
 * as reached when the AI reports a full stop.
 */
using UnityEngine;

public class ModAIRoute : ModMission 
{
    Mission mission;
    AircraftUserInput aircraftUserInput;
    AircraftAIInput aircraftAIInput;
    int triggerStartRouteId;
    int triggerEndRouteId;

    /// <summary>
    /// Set when the application quits, so OnDestroy skips unregistering the listener during
    /// shutdown.
    /// </summary>
    bool suppressDestroyOnAppQuit = false;

    public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo)
    {
        int id = mo.FindParam(Mission.MsTypeParam.ModMissionData);
        if (id < 0)
        {
            enabled = false;
            return;
        }

        Mission.MsParam msParam = mo.Params[id];
        int[] iaValues = msParam.ParseMultipleIntValues();
        if (iaValues.Length < 2)
        {
            enabled = false;
            return;
        }

        this.mission = mission;
        aircraftUserInput = mission.GetComponentOfMissionObject<AircraftUserInput>(iaValues[0]);
        aircraftAIInput = aircraftUserInput.GetComponent<AircraftAIInput>();

        triggerStartRouteId = iaValues[1];
        // Without a third value the end id is -1, and Update never triggers an end checkpoint.
        triggerEndRouteId = iaValues.Length > 2 ? iaValues[2] : -1;

        mission.AddCheckpointListener(ChangedChekpointNotification);
    }

    private void OnApplicationQuit()
    {
        suppressDestroyOnAppQuit = true; // only for Unity editor 5.6.x to avoid error messages
    }

    private void OnDestroy()
    {
        if (suppressDestroyOnAppQuit || mission == null)
            return;

        mission.RemoveCheckpointListener(ChangedChekpointNotification);
    }

    private void Update()
    {
        // The end trigger fires once: the id is then set to -1, and a missing or non-trigger
        // checkpoint is simply ignored.
        if (triggerEndRouteId >= 0 && aircraftAIInput.ReachedFullStop)
        {
            CheckpointTrigger cp = mission.GetCheckpoint(triggerEndRouteId) as CheckpointTrigger;
            if (cp != null)
                cp.Trigger = CheckpointTrigger.TriggerType.ExternalReached;

            triggerEndRouteId = -1;
        }
    }

    private void ChangedChekpointNotification(Checkpoint cp)
    {
        if (cp.Id == triggerStartRouteId && cp.IsCollected == Checkpoint.Collected.Yes)
        {
            aircraftUserInput.State = ControlStatus.ExternalInput;
            aircraftUserInput.StateUI = ControlStatusUI.ExclusiveAI;
            aircraftAIInput.ExclusiveWhenActive = true;
            Useful.UseGamePanel.EnableDisableAircraftUI(ControlStatusUI.ExclusiveAI);
        }
    }
}
