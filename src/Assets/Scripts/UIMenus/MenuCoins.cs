/*
 * Runs the coin shop menu. OneTimeInit caches the manager and ads system, writes the current
 * currency to both funds labels, and records the regular-ads label's starting alpha as the dimmed
 * level before drawing the toggle. SetActive also repositions the rewarded-ads widget and shows
 * the not-enough-funds notice once per request. When the menu opens, it hides the ad packs and
 * regular offers while a selected pack still has ads. Dev handlers toggle sample ads, grant
 * currency, and unlock one mission's rewards.
 */
using UnityEngine;
using UnityEngine.Analytics;
using Constants;

/// <summary>
/// Scripts on menus Coins (Shop) in Unity.
/// </summary>
public class MenuCoins : MenuBase {

  #region Inspector parameters

  [Space(5)]
  public UICheckbox MenuCheckbox;

  public UILabel FundsLabel;
  public UILabel FundsLabelOnBttn;
  public UILabel RegularAdsLabel;
  public UILabel RegularRewardLabel;
  public UISprite RegularWingsSprite;

  [Space(5)]
  public GameObject ContainerAdsPacks;
  public GameObject ContainerRegulars;

  [Space(5)]
  public GameObject NotEnoughFunds;

  public GameObject DevContainer;
  public UISprite DevSampleAds;

  #endregion


  #region Private fields

  protected UIManager manager;
  protected AdsSystem adsSystem;

  /// <summary>
  /// Read from the label at init before OnShowRegularAds first changes it, then used as the alpha
  /// for disabled text.
  /// </summary>
  private float disabledRegularAdsAlpha;

  #endregion



  #region Public methods

  /// <summary>
  /// One-shot flag: set it before opening to show the notice, and the next SetActive call consumes
  /// it.
  /// </summary>
  public bool EnableNotEnoughFunds { get; set; }
  

  public virtual void OneTimeInit(UIManager manager) {
    this.manager = manager;
    adsSystem = manager.AdsSystem;

    // Currency
    FundsLabel.text = FundsLabelOnBttn.text =
      manager.MissionsMng.GetCrtNumW().ToString();

    // Regular ads
    disabledRegularAdsAlpha = RegularAdsLabel.alpha;
    OnShowRegularAds(null);

    // Dev menu
    DevSampleAds.enabled = adsSystem.UseAdMobSampleAds;
  }


  public override void SetActive(bool value) {
    base.SetActive(value);

    manager.RewardedAds.Reposition(this, value, adsSystem);

    if(EnableNotEnoughFunds) {
      NotEnoughFunds.SetActive(true);
      EnableNotEnoughFunds = false;

    } else {
      NotEnoughFunds.SetActive(false);
    }
    
    if(value) {
      manager.RefreshRewardedAdsMode();
      EnableDisableAdsPacksAndRegulars();
    }
  }


  public void EnableDisableAdsPacksAndRegulars() {
    if(gameObject.activeSelf) {
      // Packs and regular offers show only when the selected pack has zero or fewer ads left.
      bool showObj = (adsSystem.SelPackCrtNumAds <= 0);
      ContainerAdsPacks.SetActive(showObj);
      ContainerRegulars.SetActive(showObj);
    }
  }

  #endregion


  /// <summary>
  /// With a null sender, as at init, it only reflects the stored setting. From the button, it flips
  /// the setting, passes it to PrepareForRegularAds and clicks.
  /// </summary>
  private void OnShowRegularAds(GameObject sender) {
    bool showRegularAds = adsSystem.CanShowRegularAds;

    if(sender != null) {
      showRegularAds = !showRegularAds;
      adsSystem.PrepareForRegularAds(showRegularAds);

      Useful.PlayClickButtonSound();
    }

    RegularAdsLabel.text = (showRegularAds ? "ENABLED" : "DISABLED");
    float textAlpha = (showRegularAds ? 1f : disabledRegularAdsAlpha);
    RegularAdsLabel.alpha = textAlpha;
    RegularRewardLabel.alpha = textAlpha;
    RegularWingsSprite.alpha = textAlpha;
  }


  #region DEV MENU

  void OnDevUseSampleAdsNextTime() {
    DevSampleAds.enabled = !DevSampleAds.enabled;
    // Persisted as 1 or 0 under SampleAdsKey, while at init the sprite mirrors
    // adsSystem.UseAdMobSampleAds.
    PlayerPrefs.SetInt(AdsSystem.SampleAdsKey, DevSampleAds.enabled ? 1 : 0);

    Useful.PlayClickButtonSound();
  }

  void OnDevGiveCurrency() {
    manager.MissionsMng.AddW(100000, false);     // 100 grand
    Useful.PlayClickButtonSound();
  }

  void OnDevUnlockEssentials() {
    MissionsManager mm = manager.MissionsMng;
    // Marks the mission's rewards as won and the mission as passed, then rechecks the saved unlock
    // status with a menu refresh.
    Mission m = mm.FindMission("T-03", true); // aerial, includes essentials
    m.CheckRewardsWon(1f, 1);
    mm.ChangeMissionLockStatus(m, 1);  // as passed
    mm.CheckSavedUnlockStatus(mm.InPersonUnlockId, true);  // refreshMenu

    Useful.PlayClickButtonSound();
  }

  #endregion

  #region Overriden base methods

  public override UICheckbox GetMenuCheckbox() {
    return MenuCheckbox;
  }

  #endregion


}
