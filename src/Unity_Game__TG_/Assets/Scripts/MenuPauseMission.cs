using UnityEngine;

public class MenuPauseMission: MenuBaseMain
{
	/// <summary>This holds the actual Unity GO menu checkbox</summary>
	public UICheckbox MenuCheckbox;
	
	/// <summary>Level title and briefing</summary>
	[Space(5)]
	public UILabel LevelTitle;
	public UILabel GeneralInfoLabel;
	
	/// <summary>Descriptions and values for missions rewards</summary>
	[Space(5)]
	public UILabel[] RewardsDescrLabels = null;
	public UILabel[] RewardsValLabels = null;
	
	/// <summary>Descriptions and values for level progress</summary>
	[Space(5)]
	public UILabel[] ProgressDescrLabels = null;
	public UILabel[] ProgressValLabels = null;
	
	// ref
	protected UIManager manager;
	
	/// <summary>Keeps the UI manager reference</summary>
	public void OneTimeInit(UIManager manager)
	{
		this.manager = manager;
	}
	
	/// <summary>Fills in the current mission info when activated</summary>
	public override void SetActive(bool value)
	{
		base.SetActive(value);
		MissionsManager missionsMng = manager.MissionsMng;
		PopulateOnActivate(missionsMng, missionsMng.CrtMission);
	}
	
	// fill in all texts for the mission
	protected virtual void PopulateOnActivate(MissionsManager missionsMng, Mission mission)
	{
		// title on a single line
		LevelTitle.text = mission.MissionTitle.Replace('\n', ' ');
		FillGeneralInfo(missionsMng, mission);
		FillRewards(missionsMng, mission);
		FillLevelProgress(missionsMng, mission);
	}
	
	// intro, or the short summarized story
	protected virtual void FillGeneralInfo(MissionsManager missionsMng, Mission mission)
	{
		GeneralInfoLabel.text = mission.MissionBriefing;
	}
	
	// set rewards; assuming they are ordered by complexity of the desired result
	protected void FillRewards(MissionsManager missionsMng, Mission mission)
	{
		int i = 0;
		foreach (Mission.Reward reward in mission.Rewards)
		{
			if (reward.IsWon)
			{
				// in icons; check for sprites here only
				RewardsDescrLabels[i].color = manager.ImportantColor;
				RewardsValLabels[i].color = manager.ImportantColor;
				RewardsValLabels[i].text = (missionsMng.LatestEarnings[i] > 0) ? string.Format("+{0}", missionsMng.LatestEarnings[i]) : mission.Rewards[i].GetRewardText();
			}
			else
			{
				RewardsDescrLabels[i].color = manager.WarningColor;
				RewardsValLabels[i].color = manager.WarningColor;
				RewardsValLabels[i].text = mission.Rewards[i].GetRewardText();
			}
			
			// set rewards text
			RewardsDescrLabels[i].text = reward.Description;
			++i;
		}
		
		// hide texts for the not specified labels
		for (; i < RewardsDescrLabels.Length; i++)
		{
			RewardsDescrLabels[i].text = string.Empty;
			RewardsValLabels[i].text = string.Empty;
		}
	}
	
	// progress items of the mission
	protected virtual void FillLevelProgress(MissionsManager missionsMng, Mission mission)
	{
		FillProgressItems(0, true, missionsMng);
	}

	// descriptions and values of the progress items
	protected void FillProgressItems(int idxFirst, bool timer, MissionsManager missionsMng)
	{
		string[] prfxSetup = missionsMng.GetMissionProgressInfo(timer ? 1 : 2);
		for (int k = 0; k < 3; k++)
		{
			ProgressDescrLabels[idxFirst + k].text = prfxSetup[k];
		}
		string[] prfxResult = missionsMng.GetMissionProgressInfo(3);
		for (int k = 0; k < 3; k++)
		{
			ProgressValLabels[idxFirst + k].text = prfxResult[k];
		}
	}

	/// <summary>The actual checkbox that when unticked "closes" this menu panel</summary>
	public override UICheckbox GetMenuCheckbox()
	{
		return MenuCheckbox;
	}
}
