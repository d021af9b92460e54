/*
 * Shows the end-of-mission screen on top of the pause-mission menu, reporting success when
 * MissionOver is positive. Activation also hands its visibility to the rewarded-ads element.
 * Progress rows sit at fixed indexes: outcome at 0, items from 1, earnings at 4.
 */
using UnityEngine;

public class MenuEndMission : MenuPauseMission
{
    public GameObject NextLabel;
    public GameObject CancelLabels;

    public override void SetActive(bool value)
    {
        base.SetActive(value);
        // This runs on hide as well as show, since the visibility flag is passed along; the mode
        // refresh runs only on show.
        this.manager.RewardedAds.Reposition(this, value, this.manager.AdsSystem);
        if (value)
        {
            this.manager.RefreshRewardedAdsMode();
        }
    }

    protected override void PopulateOnActivate(MissionsManager missionsMng, Mission mission)
    {
        base.PopulateOnActivate(missionsMng, mission);
    }

    protected override void FillGeneralInfo(MissionsManager missionsMng, Mission mission)
    {
        // Any positive MissionOver counts as completed, so 1 shows LEVEL COMPLETED and the Next
        // label.
        bool flag = missionsMng.MissionOver > 0;
        this.GeneralInfoLabel.text = flag ? "LEVEL COMPLETED" : "LEVEL FAILED";
        this.NextLabel.SetActive(flag);
        this.CancelLabels.SetActive(!flag);
    }

    protected override void FillLevelProgress(MissionsManager missionsMng, Mission mission)
    {
        this.FillProgressOutcome(0, missionsMng);
        this.FillProgressItems(1, false, missionsMng);
        this.FillProgressEarnings(4, missionsMng);
    }

    private void FillProgressOutcome(int idx, MissionsManager missionsMng)
    {
        this.ProgressDescrLabels[idx].text = "OUTCOME";
        this.ProgressValLabels[idx].text = (missionsMng.MissionOver <= 0) ? "FAILURE" : "SUCCESS";
    }

    private void FillProgressEarnings(int idx, MissionsManager missionsMng)
    {
        this.ProgressDescrLabels[idx].text = "EARNINGS";
        // A zero or negative total shows a bare 0 with no sign; a total of 250 shows +250.
        this.ProgressValLabels[idx].text = (missionsMng.LatestEarningsTotal <= 0) ? string.Format("0", new object[0]) : string.Format("+{0}", new object[] { missionsMng.LatestEarningsTotal });
    }
}
