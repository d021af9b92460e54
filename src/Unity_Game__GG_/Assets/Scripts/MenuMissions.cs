using UnityEngine;

public class MenuMissions: MenuBaseMissions
{
	/// <summary>Parent with the mission button prefabs</summary>
	public GameObject ParentMissionBttns;

	/// <summary>Confirmation bttn to the Briefing menu; parametrized for Single or Multi play</summary>
	[Space(5)]
	public UIButton StartMissionBttn;
	
	/// <summary>Display name of the selected mission (in the bar fow now); enable/disable for when something/nothing</summary>
	public GameObject[] BarSelectedItems;
	public UILabel BarSelectedLabel;
	public GameObject BarNothingSelected;

	/// <summary>The highlight of the selected mission</summary>
	public Transform HighlightSelected;

	/// <summary>All mission buttons</summary>
	[HideInInspector]
	public ButtonMission[] MissionBttns;

	public override bool OneTimeInit(UIManager manager)
	{
		if (!base.OneTimeInit(manager))
		{
			return false;
		}

		MissionBttns = ParentMissionBttns.GetComponentsInChildren<ButtonMission>(true);

		// on startup refresh the view
		foreach (ButtonMission bttn in MissionBttns)
		{
			bttn.RefreshStatus();
		}

		ResetBar(true);
		return true;
	}

	private void OnEnable()
	{
		if (SelectedMissionCode == MenuBaseMissions.StartMissionCode)
		{
			// simulate pressing the button, highlight and button enabled
			OnMissionSelect(MissionBttns[0].gameObject);
		}
	}

	// purges the bar
	private void ResetBar(bool atStart = false)
	{
		// selection
		SelectedMissionCode = atStart ? MenuBaseMissions.StartMissionCode : string.Empty;

		// texts
		foreach (GameObject item in BarSelectedItems)
		{
			item.SetActive(false);
		}
		
		// button
		StartMissionBttn.isEnabled = false;
		
		// label
		BarSelectedLabel.text = string.Empty;
		BarNothingSelected.SetActive(true);
	}

	// called from the handler
	protected override void OnMissionSelect(GameObject bttnSender)
	{
		ButtonMission missionBttn = bttnSender.GetComponent<ButtonMission>();

		// only if not selecting the same mission
		string sentMissionCode = missionBttn.Mission.MissionCode;
		string crtMissionCode = SelectedMissionCode;
		if (sentMissionCode != crtMissionCode)
		{
			SelectedMissionCode = sentMissionCode;

            // bar selection
			foreach (GameObject item in BarSelectedItems)
			{
				item.SetActive(true);
			}
			
			// button
			StartMissionBttn.isEnabled = true;

			// label
			BarSelectedLabel.text = missionBttn.Mission.MissionCode;
			BarNothingSelected.SetActive(false);

            // offset highlight
			HighlightSelected.localPosition = missionBttn.transform.localPosition;
		}

		// activate briefing panel
		manager.ActivateBriefing(missionBttn.Mission, (crtMissionCode == MenuBaseMissions.StartMissionCode));
	}

	// refreshes the mission button
	public override void RefreshMissionStatusInfo(Mission mission, bool includingButton = true)
	{
		if (includingButton) // the so called external call
		{
            ButtonMission bMission = System.Array.Find(MissionBttns, delegate(ButtonMission bm) {
				return (bm.Mission == mission);
			});
			if (bMission != null)
			{
				bMission.RefreshStatus();
			}
		}
    }
}
