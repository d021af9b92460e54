using System.Collections;
using UnityEngine;

public class ModTaxiTakeoffTraining : ModTraining
{
    // ===============================
    // Private
    // ===============================
    private CheckpointTrigger[] triggerCheckpoints;
    public float CamTrackAngle = -1.0f;
    public float WarningMessagesYOffset = -80.0f;

    // ===============================
    // Methods
    // ===============================
    public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo)
    {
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
                triggerCheckpoints[i] = (CheckpointTrigger)mission.GetCheckpoint(prms[i]);
            }
        }

        //Prepare Panel
        gamePanel.SetStoredCamFlavour(CamPivot.Flavour.Forward_Floating, PhysTypeSystem.Aircraft);
        gamePanel.WarnDisplay.CustomYOffset = WarningMessagesYOffset;
        gamePanel.GetModule<ModuleCommonUI>().ScreensDisplay.PrepSwitchToScreen(1); //Minimap behind a curtain
        
        //Needed for some events
        mission.MissionsMng.OnCheckpointsEvent += OnCheckpoints;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        gamePanel.WarnDisplay.CustomYOffset = 0.0f;
        mission.MissionsMng.OnCheckpointsEvent -= OnCheckpoints;
    }

    public override void ExecuteButtonEvent(int idxBttnEvent)
    {
        //Configure camers to look to route checkpoint when we change tutorial sequence (from box 0 to 1)
        if (idxBttnEvent == 1) {
            gamePanel.Cams.SetTrackOther(triggerCheckpoints[0].transform, CamTrackAngle);
            StartCoroutine(MoveWithMiscItemsBar());
        }
        //Sent by my tutorial II
        if (idxBttnEvent == 1000) {
            mission.MissionsMng.OnMissionOver(true, string.Empty, false, true);
        }
    }

    private IEnumerator MoveWithMiscItemsBar() {
        GameObject bar = gamePanel.UIBlocks[10];
        while (!bar.activeSelf) { yield return 0; }
        Transform boxTrans = tutorial.CurrentBox.MessageBox.transform;
        Transform barTrans = bar.transform;
        float yBar = barTrans.localPosition.y;
        while (bar.activeSelf) {
            float newYBar = barTrans.localPosition.y;
            if (newYBar != yBar) {
                float yDelta = newYBar - yBar;
                Useful.ChangeTransformLocalPos(boxTrans, Useful.ElemName.Y, boxTrans.localPosition.y + yDelta);
                yBar = newYBar;
            }
            yield return 0;
        }
    }

    // ===============================
    // Events
    // ===============================
    void OnCheckpoints(Checkpoint cp, ArrayR<Checkpoint> nextCps) {
        //If some following, track them, else disable tracking
        if (nextCps.Count > 0) {
            if (nextCps[0].TypeCheckpoint != Checkpoint.CheckType.Trigger) {
                //A normal route checkpoint or a landing runway one (looking ahead of distant none is not needed but...)
                gamePanel.Cams.SetTrackOther(nextCps[0].transform, CamTrackAngle);
            }
        }
        else {
            gamePanel.Cams.SetTrackOther(null, 0.0f); //Mission over don't track
        }
    }

    void OnGoToRouteCheckpoints() {
        foreach (CheckpointTrigger cp in triggerCheckpoints) {
            cp.Trigger = CheckpointTrigger.TriggerType.ExternalReached;
        }
    }

    void OnAlignedWithRunway() {
        gamePanel.ChangeCamera(CamPivot.Flavour.Forward_Attached);

        //Enable some controls
        AircraftUserInput userInput = (AircraftUserInput)mission.CrtControllable;
        userInput.Limited = LimitedControl.ThrottleRudderElev;
    }

    void OnStartTakeoff() {
        //In tutorials attitude indicator needs to be tuned to the control scheme, because they never reach free flight
        Useful.CalibrateTiltControl();

        //Enable all controls
        AircraftUserInput userInput = (AircraftUserInput)mission.CrtControllable;
        userInput.Limited = LimitedControl.None;
    }

    void OnLiftOff() {
        gamePanel.ChangeCamera(CamPivot.Flavour.Left_Attached);
    }

    void OnGearUp() {
        gamePanel.ChangeCamera(CamPivot.Flavour.Forward_Attached);
    }
}
