/*
 * Runs an on-foot tutorial step for one aircraft, in mode 1 (leaving it) or mode 2 (boarding it).
 * Setup freezes person interaction and, in mode 2, skips listed tutorial boxes if the in-person
 * unlock is already saved. OnEnableInteraction releases the freeze, records the unlock and starts
 * a coroutine. The coroutine polls each frame for door, engine and control conditions. It advances
 * the mission by setting the current checkpoint's trigger to ExternalReached, then resets the
 * flaps.
 */
using UnityEngine;
using System.Collections;

public class ModInPersonTraining : ModTraining
{
    // ===============================
    // Private
    // ===============================
    private AircraftPhysics aircraftPhys;
    private PersonInteraction personInteract;
    private int modeInPerson;

    // ===============================
    // Methods
    // ===============================
    public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo)
    {
        //Grab my mod prop
        int idxParam =
            mo.FindParam(Mission.MsTypeParam.ModMissionData);

        if (idxParam >= 0)
        {
            // Base setup, which creates the tutorial, runs only when mission data exists, so the
            // tutorial is used below only in that branch.
            base.PrepareBeforeMission(mission, mo);

            //Store reference of missions elements
            Mission.MsParam param = mo.Params[idxParam];
            int[] prms = param.ParseMultipleIntValues();
            int idxAircraft = prms[0];
            aircraftPhys = mission.GetComponentOfMissionObject<AircraftPhysics>(idxAircraft);
            personInteract = aircraftPhys.GetComponent<PersonInteraction>();
            // Stays frozen until OnEnableInteraction releases it.
            personInteract.FreezeInteraction = true;
            modeInPerson = prms[1]; //1 = External, 2 = Aircraft

            if (modeInPerson == 2) { //advance tutorial steps automatically due to unlock saves
                MissionsManager missionMng = mission.MissionsMng;
                if (missionMng.CheckSavedUnlockStatus(missionMng.InPersonUnlockId, false) == ActionUnlock.Unlocked) {
                    // Every parameter after the first two is an index of a sequence box to force
                    // past.
                    for (int i = 2; i < prms.Length; i++) {
                        int idxSeqBox = prms[i];
                        tutorial.SequenceBoxes[idxSeqBox].ForceExitConditions();
                    }
                }
            }
        }
        else //if not in mission disable
        {
            enabled = false;
        }
    }

    // ===============================
    // Events
    // ===============================
    void OnEnableInteraction() {
        personInteract.FreezeInteraction = false;

        MissionsManager missionMng = mission.MissionsMng;
        // The true argument differs from the read-only check in setup, and this call's result is
        // ignored.
        missionMng.CheckSavedUnlockStatus(missionMng.InPersonUnlockId, true);

        StartCoroutine(VerifyAircraftPreparations());
    }

    // ===============================
    // Coroutines
    // ===============================
    IEnumerator VerifyAircraftPreparations() {
        Interior interior = aircraftPhys.GetComponent<Interior>();

        //To leave aircraft, must have a door open
        if (modeInPerson == 1) {
            // Polls once per frame until a door is found open.
            while (!interior.CheckAnyDoorOpen(true)) { yield return 0; }

            //Advance mission
            ((CheckpointTrigger)mission.FirstCrtCheckpoint).
                Trigger = CheckpointTrigger.TriggerType.ExternalReached;
            // FirstCrtCheckpoint is read again after two frames, so the next assignment reaches
            // whichever checkpoint is current by then.
            yield return 0;
            yield return 0;
            ((CheckpointTrigger)mission.FirstCrtCheckpoint).
                Trigger = CheckpointTrigger.TriggerType.ExternalReached;
        }
        //To enter aircraft, must have all doors closed and engines working
        else {
            while (!interior.CheckAllDoorsClosed(true)) { yield return 0; }
            //Advance mission
            ((CheckpointTrigger)mission.FirstCrtCheckpoint).
                Trigger = CheckpointTrigger.TriggerType.ExternalReached;
            yield return 0;
            yield return 0;

            //Wait engines
            while (aircraftPhys.EnginesActiveRatio < 0.8f) { yield return 0; }
            //Waits a control transition
            while (mission.CrtControllable.PhysSystem != aircraftPhys) { yield return 0; }

            //Advance mission
            ((CheckpointTrigger)mission.FirstCrtCheckpoint).
                Trigger = CheckpointTrigger.TriggerType.ExternalReached;
        }
        //Disable flaps to normal
        aircraftPhys.ChangeFlapsState(0.0f, true);
        aircraftPhys.ChangeFlapsState(false, true);
    }

}
