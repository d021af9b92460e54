/*
 * Fills a briefing screen from a Mission. Populate builds the title and conditions text with one
 * reused StringBuilder, then rebuilds three scrollable lists through PopulateGeneric: plan steps,
 * unlock requirements and rewards. Each list is emptied and refilled from prefabs stacked downward
 * by the height each item's Init returns, and then its scrollbars are recalculated. If the menu is
 * hidden, it is activated for the recalculation and hidden again. A separator line is shown only
 * when the stacked content is taller than the panel's clip height.
 */
using UnityEngine;
using System.Text;
using Constants;

/// <summary>
/// Scripts on menus Briefing/Options in Unity.
/// </summary>
public class MenuBriefing : MenuBaseMain {

  #region Inspector parameters

  public UICheckbox[] MenuCheckboxes;
  
  [Space(5)]
  public UILabel TitleLabel;
  public UILabel BriefText;
  public UILabel CondText;

  [Space(5)]
  public UIDraggablePanel PlanPanel;
  public GameObject PrefabItemPlan;
  public GameObject LinePlanPanel;

  [Space(5)]
  public float DistBetweenItems = 3f;

  [Space(5)]
  public UIDraggablePanel ReqPanel;
  public GameObject PrefabItemReq;
  public GameObject LineReqPanel;

  [Space(5)]
  public UIDraggablePanel RewardsPanel;
  public GameObject PrefabItemRewards;
  public GameObject LineRewardsPanel;

  #endregion


  #region Private fields

  private Mission mission;
  /// <summary>
  /// Created on the first Populate and emptied after each use, so it carries no text between calls.
  /// </summary>
  private StringBuilder strBuilder;

  #endregion



  #region Overriden base methods

  /// <summary>
  /// Returns the first checkbox that is active in the hierarchy, or null if none is.
  /// </summary>
  public override UICheckbox GetMenuCheckbox() {
    foreach(UICheckbox checkbox in MenuCheckboxes) {
      if(checkbox.gameObject.activeInHierarchy)
        return checkbox;
    }

    return null;
  }

  #endregion


  #region Public methods

  public void Populate(Mission mission) {
    this.mission = mission;

    if(strBuilder == null)
      strBuilder = new StringBuilder(256);

    string missionCode = mission.MissionCode;
    // The code's first letter picks the prefix, and other letters get none. Example: code "T-01"
    // with title X yields "TUTORIAL T-01 - X".
    if(missionCode[0] == 'M')
      strBuilder.Append("MISSION ");
    else if(missionCode[0] == 'C')
      strBuilder.Append("CHALLENGE ");
    else if(missionCode[0] == 'T')
      strBuilder.Append("TUTORIAL ");
    strBuilder.Append(missionCode);
    strBuilder.Append(" - ");
    strBuilder.Append(mission.MissionTitle);
    TitleLabel.text = strBuilder.ToString();

    BriefText.text = mission.MissionBriefing;

    TimeWeatherManager tWeatherMng = Useful.UseTimeWeatherMng;
    // Visibility and weather descriptions both come from the weather preset, while time of day
    // uses its own preset.
    TimeWeatherManager.TimeOfDayDescr tod = tWeatherMng.GetTimeOfDayDescription(mission.TimeOfDayPreset);
    TimeWeatherManager.VisibilityDescr vis = tWeatherMng.GetVisibilityDescription(mission.WeatherPreset);
    TimeWeatherManager.WeatherDescr wd = tWeatherMng.GetWeatherDescription(mission.WeatherPreset);
    Mission.EnemyThreatDescr etd = Mission.EnemyThreatDescr.None;

    // Clears the title text before the conditions block is built.
    strBuilder.Remove(0, strBuilder.Length);
    strBuilder.Append("Visibility: ");
    strBuilder.Append(vis.ToString());
    strBuilder.Append(", ");
    strBuilder.AppendLine(tod.ToString());

    strBuilder.Append("Weather: ");
    strBuilder.AppendLine(wd.ToString());

    strBuilder.Append("Enemy Threat: ");
    strBuilder.AppendLine(etd.ToString());

    CondText.text = strBuilder.ToString();
    strBuilder.Remove(0, strBuilder.Length);

    PopulatePlanSteps();
    PopulateRequirements();
    PopulateRewards();
  }


  public void PopulatePlanSteps() {
    PopulateGeneric(1);
  }

  public void PopulateRequirements() {
    PopulateGeneric(2);
  }
  
  public void PopulateRewards() {
    PopulateGeneric(3);
  }

  #endregion


  /// <summary>
  /// An argument of 1 selects the plan list, 2 selects requirements, and any other value selects
  /// rewards.
  /// </summary>
  private void PopulateGeneric(int plan1Req2Rew3) {
    UIDraggablePanel dragPanel;
    GameObject linePanel;

    if(plan1Req2Rew3 == 1) {
      dragPanel = PlanPanel;
      linePanel = LinePlanPanel;

    } else if(plan1Req2Rew3 == 2) {
      dragPanel = ReqPanel;
      linePanel = LineReqPanel;

    } else {
      dragPanel = RewardsPanel;
      linePanel = LineRewardsPanel;
    }


    // Destroy all previous items
    Transform panelTransf = dragPanel.transform;
    foreach(Transform tr in panelTransf) {
      Destroy(tr.gameObject);
    }
    panelTransf.DetachChildren();       // so the count isn't updated in the same frame
    

    // Instantiate all item prefabs required, tailored from current mission
    float posY = -DistBetweenItems;
    if(plan1Req2Rew3 == 1) {
      Mission.PlanSteps[] missPlan = mission.MissionPlan;
      int count = missPlan.Length;
      // A positive PlanUpdateFromIdx limits the listed steps. Example: five steps with
      // PlanUpdateFromIdx 3 list only the first three.
      if(mission.PlanUpdateFromIdx > 0)
        count = mission.PlanUpdateFromIdx;

      for(int idx=0; idx<count; idx++) {
        GameObject itemObj = (GameObject)Instantiate(PrefabItemPlan);
        ItemPlanStep itemPlan = itemObj.GetComponent<ItemPlanStep>();

        // Init places the item at posY and returns its height, then posY moves down by that height
        // plus the gap. Example: with a gap of 3 and heights 10 and 8, posY goes -3, -16, -27.
        posY -= itemPlan.Init(panelTransf, missPlan[idx], posY) + DistBetweenItems;
      }

    } else if(plan1Req2Rew3 == 2) {
      int idxMax = mission.UnlocksIds.Length;
      for(int idx=0; idx<idxMax; idx++) {
        UnlockAcquisition unlock = mission.GetUnlock(idx);
        // Unlocks that resolve to null are skipped without leaving a gap.
        if(unlock == null)
          continue;

        int cost = mission.GetUnlockCost(unlock);
        GameObject itemObj = (GameObject)Instantiate(PrefabItemReq);
        ItemReqUnlock itemReq = itemObj.GetComponent<ItemReqUnlock>();

        posY -= itemReq.Init(panelTransf, unlock, cost, posY) + DistBetweenItems;
      }

    } else {
      Mission.Reward[] rewards = mission.Rewards;
      foreach(Mission.Reward rew in rewards) {
        GameObject itemObj = (GameObject)Instantiate(PrefabItemRewards);
        ItemReward itemRew = itemObj.GetComponent<ItemReward>();

        posY -= itemRew.Init(panelTransf, rew, posY) + DistBetweenItems;
      }
    }


    bool restoreObjState = false;
    if(!gameObject.activeSelf) {
      dragPanel.Awake();     // UIDragPanel forgot to do it in menu initialization!
      gameObject.SetActive(true);
      restoreObjState = true;       // active needed for Awake/UpdateScrollbars/RestrictWithinBounds
    }

    // Update UIDraggablePanel scrollbar info after few iterations
    dragPanel.UpdateScrollbars(true);
    dragPanel.RestrictWithinBounds(true);


    if(restoreObjState) {
      gameObject.SetActive(false);
    }
    

    // Show panel lines depending on whether scrolling is possible
    linePanel.SetActive(-posY > dragPanel.panel.clipRange.w);
  }
  
}
