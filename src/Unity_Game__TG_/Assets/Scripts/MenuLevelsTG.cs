using UnityEngine;
using System.Collections.Generic;

public class MenuLevelsTG: MenuBaseMissions
{
	/// <summary>The holder of all buttons</summary>
	[Space(5)]
	public GameObject Chart;
	
	/// <summary>The button that takes us to the game; specially greyed if a popup is still visible</summary>
	[Space(5)]
	public UIButton StartLevelBttn;
	
	/// <summary>The button that on right-side-up should display an unlock/skip confirmation</summary>
	public UIButton UnlockSkipLevelBttn;
	public UILabel UnlockSkipLevelTitle;
	public UILabel UnlockSkipCostLabel;
	public UISprite UnlockSkipDisplay;
	
	/// <summary>Mission info and rewards; tied to a general hierarchy; intro is a summarized description of the events that took place (just to make the player want to play)</summary>
	[Space(5)]
	public UILabel GeneralInfoLabel;
	
	/// <summary>Descriptions and values for missions rewards</summary>
	public UILabel[] RewardsDescrLabels = null;
	public UILabel[] RewardsValLabels = null;
	
	/// <summary>The object showing the mission is selected</summary>
	[Space(5)]
	public GameObject HighlightSelected;
	
	/// <summary>The blinking highlights for the next missions</summary>
	public GameObject[] BlinkingHiglights;
	public GameObject UnlockArrow;

	/// <summary>The arrow that points to the Get Wings button if not enough</summary>
	public GameObject GetWingsArrow;
	public string CodeMissionFirstUnlock;
	
	/// <summary>Hint to press one of the highlighted next missions</summary>
	[Space(5)]
	public GameObject PressToSelect;
	public float ChartXBegin = 400;
	public float ChartXEnd = -2800;
	public float ChartXSpace = 200;
	
	/// <summary>Info shown until the first in-person mission is passed</summary>
	public GameObject InPersonInfo;
	public string CodeMissionFirstInPerson;
	
	/// <summary>All level buttons in the chart</summary>
	[HideInInspector]
	public ButtonLevel[] LevelsBttns;
	
	public override bool OneTimeInit(UIManager manager)
	{
		if (!base.OneTimeInit(manager))
		{
			return false;
		}
		
		// get all
		LevelsBttns = Chart.GetComponentsInChildren<ButtonLevel>(true);
		
		// on startup refresh the view
		foreach (ButtonLevel level in LevelsBttns)
		{
			level.RefreshStatus(this);
			if (InPersonInfo != null && level.Mission.MissionCode == CodeMissionFirstInPerson)
			{
				if (level.Mission.LockStatus == LockState.CanGoNext)
				{
					Destroy(InPersonInfo);
				}
				InPersonInfo = null;
			}
		}
		
		return true;
	}
	
	private void OnEnable()
	{
		bool isSimpleStarter = false;
		bool applyArrowMover = true;
		
		// find the button to move the chart beneath
		ButtonLevel levelBttn = null;
		string missionCode = string.Empty;
		
		// prefered for a simple start since changes some of the beneath data (which is then not coherent with what's shown)
		if (!string.IsNullOrEmpty(MenuBaseMissions.StartMissionCode))
		{
			missionCode = MenuBaseMissions.StartMissionCode;
			isSimpleStarter = true;
		}
		else // called normaly; select the button that was selected before
		{
			missionCode = SelectedMissionCode;
			if (TowardNextMission)
			{
				SelectedMissionCode = string.Empty;
			}
		}

		// set the level button prior to code checks
		if (!string.IsNullOrEmpty(missionCode))
		{
			levelBttn = System.Array.Find(LevelsBttns, delegate(ButtonLevel bl) {
				return (bl.Mission.MissionCode == missionCode);
			});
		}
		
		if (levelBttn != null)
		{
			// locate the draggable panel and move the scroller
			UIDraggablePanel pnDrag = Chart.GetComponentInParent<UIDraggablePanel>();
			float desiredX = -levelBttn.transform.localPosition.x;
			
			if (TowardNextMission)
			{
				// shift the chart a bit further, towards the next missions
				desiredX -= ChartXSpace;
				
				// highlight the next missions; hint to select one after the first mission
				Mission crtMission = levelBttn.Mission;
				if (SetBlinkingHighlights(crtMission) && crtMission.MissionCode == CodeFirstMission)
				{
					PressToSelect.SetActive(true);
				}
			}
			else
			{
				applyArrowMover = false;
			}
			
			float relX = (Mathf.Clamp(desiredX, ChartXEnd, ChartXBegin) - pnDrag.transform.localPosition.x);
			pnDrag.MoveRelative(new Vector3(relX, 0, 0));
			
			// simulate the pressing of the button to display all the mission info
			if (isSimpleStarter)
			{
				OnMissionSelect(levelBttn.gameObject);
			}
		}
		
		if (applyArrowMover)
		{
			// no mission info
			GeneralInfoLabel.text = string.Empty;
			for (int i = 0; i < RewardsDescrLabels.Length; i++)
			{
				RewardsDescrLabels[i].text = string.Empty;
				RewardsValLabels[i].text = string.Empty;
			}
			
			// deactivate start button
			StartLevelBttn.isEnabled = false;
			
			// not unlockable/not skippable by default
			UnlockSkipLevelBttn.isEnabled = false;
			UnlockSkipLevelTitle.text = string.Empty;
			UnlockSkipCostLabel.enabled = false;
			UnlockSkipDisplay.enabled = false;
			
			// disactivate highlight
			HighlightSelected.SetActive(false);
		}
		
		// reseting static to allow further random start
		MenuBaseMissions.StartMissionCode = string.Empty;
		TowardNextMission = false;
	}
	
	private void OnDisable()
	{
		// deactivate
		GetWingsArrow.SetActive(false);
	}
	
	// called from the handler
	protected override void OnMissionSelect(GameObject bttnSender)
	{
		ButtonLevel levelBttn = bttnSender.GetComponent<ButtonLevel>();
		Mission missionSlot = levelBttn.Mission;
		
		string newSelection = missionSlot.MissionCode;
		string latestSelection = SelectedMissionCode;
		if (newSelection != latestSelection)
		{
			SelectedMissionCode = newSelection;
			
			// show the mission briefing
			GeneralInfoLabel.text = missionSlot.MissionBriefing;
			
			// highlight current selection
			HighlightSelected.SetActive(true);
			HighlightSelected.transform.localPosition = levelBttn.transform.localPosition;
			
			// refresh status of all items; rewards & action buttons
			RefreshMissionStatusInfo(missionSlot, false);
			
			if (string.IsNullOrEmpty(MenuBaseMissions.StartMissionCode))
			{
				// play click sound
				Useful.PlayClickButtonSound();
			}
			
			// set ui status depending on the mission status
			if (missionSlot.LockStatus == LockState.Locked)
			{
				if (newSelection == CodeMissionFirstUnlock)
				{
					// point to the unlock button
					UnlockArrow.SetActive(true);
				}
				
				if (missionSlot.UnlockCost > manager.MissionsMng.GetCrtNumW())
				{
					// show get wings arrow
					GetWingsArrow.SetActive(true);
				}
			}
		}
		
		// deactivate press to select
		PressToSelect.SetActive(false);
		
		// hide next missions highlights
		SetBlinkingHighlights(null);
	}
	
	// test callbacks
	private void OnTestProgress01()
	{
		TestProgress(0);
	}
	
	private void OnTestProgress02()
	{
		TestProgress(1);
	}
	
	private void OnTestProgress03()
	{
		TestProgress(2);
	}
	
	// marks the rewards up to the given index as won
	private void TestProgress(int idxReward)
	{
		MissionsManager missionsMng = manager.MissionsMng;
		Mission lastMiss = missionsMng.FindMission(SelectedMissionCode);
		
		for (int i = 0; i <= idxReward && i < lastMiss.Rewards.Length; i++)
		{
			if (lastMiss.Rewards[i].IsWon == false)
			{
				lastMiss.Rewards[i].IsWon = true;
			}
		}
		
		missionsMng.ChangeMissionLockStatus(lastMiss, 1);
		RefreshMissionStatusInfo(lastMiss);
	}
	
	
	public override void RefreshMissionStatusInfo(Mission mission, bool includingButton = true)
	{
		if (includingButton) // the so called external call
		{
			ButtonLevel bLevel = System.Array.Find(LevelsBttns, delegate(ButtonLevel bl) {
				return (bl.Mission == mission);
			});
			if (bLevel != null)
			{
				bLevel.RefreshStatus(this);
			}
		}
		
		int i = 0;
		int wonRewardsCount = 0;
		foreach (Mission.Reward reward in mission.Rewards)
		{
			if (reward.IsWon)
			{
				// in icons; check for sprites here only
				RewardsDescrLabels[i].color = RewardWonColor;
				RewardsValLabels[i].color = RewardWonColor;
				RewardsValLabels[i].text = mission.Rewards[i].GetRewardText();
				
				++wonRewardsCount;
			}
			else
			{
				RewardsDescrLabels[i].color = RewardPendingColor;
				RewardsValLabels[i].color = RewardPendingColor;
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
		
		// decide the state of the button and unlock arrow indicator based on the mission's status
		LockState lockingState = mission.LockStatus;
		if (lockingState <= LockState.Locked)
		{
			StartLevelBttn.isEnabled = false;
			
			// can be unlocked or may reveal the next level if already unlocked
			UnlockSkipLevelBttn.isEnabled = true;
			UnlockSkipLevelTitle.text = "UNLOCK";
			UnlockSkipCostLabel.enabled = true;
			UnlockSkipCostLabel.text = string.Format("-{0}", mission.UnlockCost);
			UnlockSkipDisplay.enabled = true;
		}
		else
		{
			// enable button
			StartLevelBttn.isEnabled = true;
			
			if (lockingState == LockState.Unlocked)
			{
				UnlockSkipLevelBttn.isEnabled = true;
				
				UnlockSkipLevelTitle.text = "SKIP";
				UnlockSkipCostLabel.enabled = true;
				UnlockSkipCostLabel.text = string.Format("-{0}", mission.SkipFee);
				UnlockSkipDisplay.enabled = true;
			}
			else // Won (lowest win doesn't have skipfee, so it's not checked)
			{
				UnlockSkipLevelBttn.isEnabled = false;	// be coherent with the state; did not select the right path when playing
				UnlockSkipLevelTitle.text = (wonRewardsCount > 0) ? "PASSED" : "SKIPPED";
				UnlockSkipCostLabel.enabled = false;
				UnlockSkipDisplay.enabled = false;
			}
			
			// hide unlock arrow
			UnlockArrow.SetActive(false);
		}
		
		// only one can be active at one time
		GetWingsArrow.SetActive(false);
	}
	
	// get the list of next table lightning items; there can be several paths from the start
	private bool SetBlinkingHighlights(Mission prevMission)
	{
		bool showToast = false;
		if (prevMission != null)
		{
			LinkedList<Mission> missionsQueue = new LinkedList<Mission>();
			prevMission.GetNextMissions(missionsQueue);
			for (int i = 0; i < BlinkingHiglights.Length; i++)
			{
				LinkedListNode<Mission> lln = missionsQueue.First;
				if (lln != null)
				{
					Mission nextMission = lln.Value;
					missionsQueue.RemoveFirst();
					
					ButtonLevel levelBttn = System.Array.Find(LevelsBttns, delegate(ButtonLevel bl) {
						return (bl.Mission == nextMission);
					});
					if (levelBttn != null)
					{
						// activate and position blinking in relation to next mission
						BlinkingHiglights[i].SetActive(true);
						BlinkingHiglights[i].transform.localPosition = levelBttn.transform.localPosition;
						showToast = true; // locked and unlocked;
					}
					else
					{
						BlinkingHiglights[i].SetActive(false);
					}
				}
				else
				{
					BlinkingHiglights[i].SetActive(false);
				}
			}
		}
		else
		{
			foreach (GameObject blinkingHiglight in BlinkingHiglights)
			{
				blinkingHiglight.SetActive(false);
			}
		}
		
		return showToast;
	}
}
