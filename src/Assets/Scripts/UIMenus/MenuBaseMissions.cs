using UnityEngine;
using Constants;

/// <summary>
/// Base manu class for Missions menu.
/// </summary>
public abstract class MenuBaseMissions : MenuBaseMain {

  #region Inspector parameters

  public UICheckbox MenuCheckbox;

  [Space(5)]
  public string CodeFirstMission = "T-01";

  #endregion


  #region General properties and accessors

  public string SelectedMissionCode { get; protected set; }

  public bool TowardNextMission { get; set; }

  public bool IsFirstStartEver { get; private set; }


  public Color RewardPendingColor {
    get { return manager.WarningColor; }
  }
  public Color RewardWonColor {
    get { return manager.ImportantColor; }
  }
  
  #endregion


  #region Fields / Properties shared by all instances

  protected static string StartMissionCode = string.Empty;

  #endregion


  protected UIManager manager;


  #region Constants

  protected static readonly string MissionsStatsKey = "MissionsStats";
  protected static readonly string LastPlayedMissionKey = "LastPlayedMission";
  
  #endregion


  #region Common methods

  /// <summary>
  /// Typically called by derived class OneTimeInit to do stuff that all missions menus have in common.
  /// </summary>
  /// <param name="manager">UI Manager instance.</param>
  /// <returns>True if the one-time initialization is running at this call, otherwise false.</returns>
  public virtual bool OneTimeInit(UIManager manager) {
    if(this.manager != null)
      return false;     // Already initialized

    this.manager = manager;
    MissionsManager missionsMng = manager.MissionsMng;

    if(!missionsMng.AllMissionsUnlocked) {

      byte[] missionsStats = missionsMng.EncodeMissionsStats();

      if(!missionsMng.ResetMissionsStats) {
    
        SaveLoadLastPlayedMission(true);
        missionsStats = SaveMissionsStats(missionsStats, true);
        missionsMng.DecodeMissionsStats(missionsStats);
      
      } else {
        StartMissionCode = string.Empty;
        SaveMissionsStats(missionsStats);   // resets after being encoded (decoded from missionsMng.DecodeMissionsStats(null))
      }

    } else {
      missionsMng.DecodeMissionsStats(null); // fills with default '0's - will save them below
      byte[] missionsStats = missionsMng.EncodeMissionsStats();
      SaveMissionsStats(missionsStats);   // resets after being encoded (decoded from missionsMng.DecodeMissionsStats(null))
    }

    return true;
  }


  public byte[] SaveMissionsStats(byte[] missionsStats, bool atStart = false) {
    if(atStart) {
      byte[] missionsStatsOld = PlayerPrefsX.GetByteArray(MissionsStatsKey);
      for(int idx = 0,
              deb = Mathf.Min(missionsStats.Length, missionsStatsOld.Length);
              idx < deb; idx++) {
        missionsStats[idx] = missionsStatsOld[idx];
      }
    }

    PlayerPrefsX.SetByteArray(MissionsStatsKey, missionsStats);
    return missionsStats;
  }


  public void SaveLoadLastPlayedMission(bool atStart = false) {
    if(atStart) {
      if(PlayerPrefs.HasKey(LastPlayedMissionKey)) {
        StartMissionCode = PlayerPrefs.GetString(LastPlayedMissionKey);

      } else {
        StartMissionCode = CodeFirstMission;
        IsFirstStartEver = true;
      }

    } else if(SelectedMissionCode != null && SelectedMissionCode.Length > 0) {
      PlayerPrefs.SetString(LastPlayedMissionKey, SelectedMissionCode);
    }
  }


  #endregion


  #region Abstract methods

  protected abstract void OnMissionSelect(GameObject bttnSender);
  
  /// <summary>
  /// Called by derived after scene loading (to RefreshMissionLocks()),
  /// or an item/mission change in shop (to warn about exclusivities).
  /// </summary>
  /// <param name="includingButton">If the button is to be included in the refresh.</param>
  public abstract void RefreshMissionStatusInfo(Mission mission, bool includingButton = true);

  #endregion


  #region Overriden base methods

  public override UICheckbox GetMenuCheckbox() {
    return MenuCheckbox.gameObject.activeInHierarchy ? MenuCheckbox : null;
  }

  #endregion


}
