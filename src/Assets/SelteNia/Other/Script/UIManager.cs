using UnityEngine;

//################################################################################################

/// <summary>
/// The bare bones UIManager, overriden by UIManagerTG and UIManagerGG.
/// Starts the game (one-time inits, the menu mission), switches menus and button groups,
/// starts missions and keeps the wings labels and the ads feedback.
///</summary>
public class UIManager : MonoBehaviour
{
    private static readonly string VersionKey = "GameVersion";
    private static readonly string DefaultBackFunction = "OnBackToMenu";

    public string CrtVersion;

    [Space(6)]
    public MissionsManager MissionsMng;
    public AdsSystem AdsSystem;
    public RewardedAds RewardedAds;

    [Space(6)]
    public PanelGame GamePanel;
    public PanelMenus MenusPanel;

    ///<summary>
    ///Button groups: the main bar, the bar shown while a mission is paused, and after it is over.
    ///</summary>
    [Space(6)]
    public ButtonsGroup MainBttns;
    public ButtonsGroup PauseBttns;
    public ButtonsGroup EndMissionBttns;

    [Space(6)]
    public MenuSettings SettingsMenu;
    public MenuControls ControlsMenu;
    public MenuCoins CoinsMenu;
    public MenuBaseMissions MissionsMenu;
    public MenuBriefing BriefingMenu;
    public MenuPauseMission PauseMenu;
    public MenuPauseMission EndMissionMenu;
    public MenuBase MapMenu;
    public MenuBase PrivacyPolicyMenu;
    public MenuBase InfoMenu;

    ///<summary>
    ///The back button shared by the menus; its labels and function follow the current menu.
    ///</summary>
    [Space(6)]
    public UIButtonMessage BackBttn;
    public UILabel BackLabelLarge;
    public UILabel BackLabelSmall;

    [Space(6)]
    public GameObject VersionUpdateInfo;
    public GameObject MessageUnlock;
    public UILabel MessageUnlockTitle;
    public UILabel MessageUnlockName;
    public UILabel MessageUnlockPrice;
    public GameObject MessageCantUnlock;
    public UILabel MessageCantUnlockText;

    [Space(6)]
    public UIButton RewardedAdBttn;
    public UILabel AdsErrorLabel;

    [Space(6)]
    public Color ImportantColor;
    public Color WarningColor;

    [Space(6)]
    public UISprite FadeScreen;
    public float FadeInTime = 0.5f;
    public float FlickerPeriod = 0.8f;
    public AudioClip ClickButtonClip;
    public int[] DevSequence = { 1, 1, 1, 1, 1 };

    protected GameObject crtMessage;
    protected ButtonsGroup nextGroup;
    protected int toShowAds;
    protected MenuBase crtMenu;

    private ButtonsGroup crtGroup;
    private MenuBase nextMenu;
    private bool hideMenusOnCleanup;
    private float pausedTimeScale = 1f;
    private float fadeAlpha;
    private float flickerTime;
    private int devSequenceIdx;
    private AudioSource clickSound;
    private string backTextDefault;
    private Color backColorDefault;

    public FollowCams Cams
    {
        get { return MissionsMng.Cams; }
    }

    ///<summary>
    ///True while the black screen covers the scene (a mission is being started).
    ///</summary>
    public bool IsDeepFadeOut { get; private set; }

    protected MenuBase RelatedMenu
    {
        get { return crtGroup != null ? crtGroup.RelatedMenu : null; }
    }

    //----------------------------------------------------
    //......................................
    // Initialization, reset
    //......................................
    private void Awake()
    {
        Useful.UseUIManager = this;

        clickSound = Useful.AddSoundEffect(gameObject, ClickButtonClip, false);
        backTextDefault = BackLabelLarge.text;
        backColorDefault = BackLabelLarge.color;
    }

    // every Awake has run: the managers, cameras and panels are there
    private void Start()
    {
        Useful.UseScreenAspect = (float)Screen.width / Screen.height;
        Useful.UseUIScreenHeight = MenusPanel.Root.activeHeight;
        Useful.UseTouchControls = !Useful.IsDesktopApp && !GamePanel.TestingWithKeysInput;

        string prevVersion = PlayerPrefs.GetString(VersionKey, string.Empty);

        MissionsMng.OneTimeInit();
        AdsSystem.OneTimeInit(this, prevVersion);   // loads the wallet
        GamePanel.OneTimeInit();                    // sets Useful.UseGamePanel
        OneTimeInitMenus(prevVersion);

        PlayerPrefs.SetString(VersionKey, CrtVersion);
        if (!string.IsNullOrEmpty(prevVersion) && prevVersion != CrtVersion)
        {
            crtMessage = VersionUpdateInfo;
            crtMessage.SetActive(true);
        }

        nextGroup = MainBttns;
        if (IsMissionOfType(Mission.TypeGameplay.Menu))
        {
            // prepared by MissionsManager.OneTimeInit (first mission), running already
            Step0BlackScreen();
            Step2AttachUIToMission(MissionsMng.CrtMission);
            Step3StartNewMission(false);
        }
        else
        {
            ExecuteStartMission(Mission.UniqueIdMenuMission, false);
        }
    }

    protected virtual void OneTimeInitMenus(string prevVersion)
    {
        MenusPanel.OneTimeInit();
        SettingsMenu.OneTimeInit(this);
        ControlsMenu.OneTimeInit(this, prevVersion);
        MissionsMenu.OneTimeInit(this);     // decodes the missions stats
        CoinsMenu.OneTimeInit(this);
        PauseMenu.OneTimeInit(this);
        EndMissionMenu.OneTimeInit(this);
    }

    private void Update()
    {
        float dt = Useful.RealDT;

        flickerTime = (flickerTime + dt) % FlickerPeriod;
        float phase = flickerTime / FlickerPeriod;
        Useful.FlickerOn = phase < 0.5f;
        Useful.FlickerAnim = Mathf.Abs(1f - 2f * phase);

        if (!IsDeepFadeOut && fadeAlpha > 0f)
        {
            fadeAlpha = Mathf.Max(0f, fadeAlpha - dt / FadeInTime);
            FadeScreen.alpha = fadeAlpha;
            if (fadeAlpha <= 0f)
            {
                FadeScreen.gameObject.SetActive(false);
            }
        }
    }

    //----------------------------------------------------
    //......................................
    // Missions
    //......................................
    protected void ExecuteStartMission(string missionCode, bool toGameplay)
    {
        if (IsDeepFadeOut)
            return;     // a mission is already being started

        hideMenusOnCleanup = toGameplay;
        StartCoroutine(MissionsMng.StartNewMission(missionCode));
    }

    protected bool IsMissionOfType(Mission.TypeGameplay typeMission)
    {
        return MissionsMng.CrtMission.TypeOfMission == typeMission;
    }

    private bool IsGameplayMission()
    {
        return !IsMissionOfType(Mission.TypeGameplay.Menu) && !IsMissionOfType(Mission.TypeGameplay.Viewer);
    }

    public void Step0BlackScreen()
    {
        Time.timeScale = 1f;    // a paused mission runs again, the loading waits on the fixed clock
        FadeOut(true);
    }

    public void Step1CleanupForNewMission()
    {
        if (IsGameplayMission())
        {
            SettingsMenu.StoreOtherSettings();
        }
        if (hideMenusOnCleanup)
        {
            HideMenus();
        }

        GamePanel.LinkToMission(null);
        GamePanel.SetActive(false);
    }

    public void Step2AttachUIToMission(Mission mission)
    {
        GamePanel.LinkToMission(mission);
    }

    public void Step3StartNewMission(bool inGame)
    {
        if (inGame)
        {
            HideMenus();
            GamePanel.SetActive(true);
            GamePanel.EnableDisableGameUI(PanelGame.UIMode.Play);
            GamePanel.EnableDisableGameplay(true);
            if (Useful.AutoCalibrate)
            {
                Useful.CalibrateTiltControl();  // the device as held now is level
            }
        }
        else
        {
            GamePanel.EnableDisableGameplay(false, true);
            MenusPanel.SetActive(true);
            GoToGroup(nextGroup != null ? nextGroup : MainBttns);
            if (nextMenu != null)
            {
                OpenMenu(nextMenu);
            }
            if (toShowAds > 0)
            {
                AdsSystem.ShowAd(AdsSystem.AdType.Video);   // refused unless regular ads are on or a pack is owed
            }
        }

        nextGroup = null;
        nextMenu = null;
        toShowAds = 0;
        hideMenusOnCleanup = false;
        IsDeepFadeOut = false;      // the screen fades in
    }

    // back to the menu mission; after a won mission the missions menu points to the next ones
    private void ReturnToMenu(bool towardNextMission)
    {
        if (IsGameplayMission())
        {
            toShowAds = 1;
        }
        if (towardNextMission)
        {
            MissionsMenu.TowardNextMission = true;
            nextMenu = MissionsMenu;
        }

        nextGroup = MainBttns;
        ExecuteStartMission(Mission.UniqueIdMenuMission, false);
    }

    ///<summary>
    ///Fills the briefing of the mission; it is opened unless the selection was made at start.
    ///</summary>
    public void ActivateBriefing(Mission mission, bool atStart)
    {
        BriefingMenu.Populate(mission);

        if (!atStart)
        {
            OpenMenu(BriefingMenu);
        }
    }

    public virtual void UnlockFreeFlight()
    {
        MissionsMenu.RefreshMissionStatusInfo(MissionsMng.FindMission(Mission.UniqueIdFreeFlight), true);
    }

    ///<summary>
    ///Without a free flight menu, the mission's own setup decides outside free flight.
    ///</summary>
    public virtual bool UseCustomItem(FFParamType itemType, string controllableName)
    {
        return !IsMissionOfType(Mission.TypeGameplay.FreeFlight);
    }

    //----------------------------------------------------
    //......................................
    // Menus and groups
    //......................................
    protected void GenericMenuActivation(int state, MenuBase menu)
    {
        if (state > 0)
        {
            if (crtMenu != menu)
            {
                if (crtMenu != null && crtMenu.ActiveSelf)
                {
                    crtMenu.SetActive(false);
                }
                crtMenu = menu;
                menu.SetActive(true);
                RefreshBackButton();
            }
        }
        else if (state < 0)
        {
            if (crtMenu == menu)
            {
                crtMenu = null;
                RefreshBackButton();
            }
            if (menu.ActiveSelf)
            {
                menu.SetActive(false);
            }
        }
    }

    // checks the menu's checkbox (its message opens the menu), or opens it directly
    private void OpenMenu(MenuBase menu)
    {
        UICheckbox checkbox = menu.GetMenuCheckbox();
        if (checkbox != null)
        {
            checkbox.isChecked = true;
        }
        GenericMenuActivation(1, menu);
    }

    private void CloseCrtMenu()
    {
        if (crtMenu != null)
        {
            GenericMenuActivation(-1, crtMenu);
        }
    }

    ///<summary>
    ///Shows the group (its start checkbox opens its menu); returns false if it was already shown.
    ///</summary>
    protected bool GoToGroup(ButtonsGroup group)
    {
        if (group == crtGroup)
            return false;

        CloseCrtMenu();
        if (crtGroup != null)
        {
            crtGroup.SetActive(false);
        }
        crtGroup = group;
        group.SetActive(true);

        if (crtMenu == null && group.RelatedMenu != null)
        {
            GenericMenuActivation(1, group.RelatedMenu);
        }
        RefreshBackButton();

        return true;
    }

    private void HideMenus()
    {
        CloseCrtMenu();
        if (crtGroup != null)
        {
            crtGroup.SetActive(false);
            crtGroup = null;
        }
        if (crtMessage != null)
        {
            crtMessage.SetActive(false);
            crtMessage = null;
        }
        MenusPanel.SetActive(false);
    }

    protected void ActivateCoins(bool notEnoughFunds)
    {
        CoinsMenu.EnableNotEnoughFunds = notEnoughFunds;
        OpenMenu(CoinsMenu);
    }

    private void RefreshBackButton()
    {
        MenuBaseMain menuMain = crtMenu as MenuBaseMain;
        bool ownFunction = menuMain != null && !string.IsNullOrEmpty(menuMain.BackFunction);

        MenuBase related = RelatedMenu;
        BackBttn.gameObject.SetActive(crtMenu != null && (ownFunction || (related != null && crtMenu != related)));
        BackBttn.functionName = ownFunction ? menuMain.BackFunction : DefaultBackFunction;

        BackLabelLarge.text = (menuMain != null && !string.IsNullOrEmpty(menuMain.BackButtonTextLarge)) ?
            menuMain.BackButtonTextLarge : backTextDefault;
        string backName = GetBackToMenuName();
        BackLabelSmall.text = (backName != null) ? backName : string.Empty;

        Color backColor = GetBackToMenuColor();
        BackLabelLarge.color = backColor;
        BackLabelSmall.color = backColor;
    }

    /// <summary>
    /// The text of the current menu's back button, or null if the menu has none.
    /// </summary>
    protected virtual string GetBackToMenuName()
    {
        MenuBaseMain menuMain = crtMenu as MenuBaseMain;
        if (menuMain != null && !string.IsNullOrEmpty(menuMain.BackButtonTextSmall))
            return menuMain.BackButtonTextSmall;

        return null;
    }

    protected virtual Color GetBackToMenuColor()
    {
        return backColorDefault;
    }

    //----------------------------------------------------
    //......................................
    // Screen, sound, settings
    //......................................

    ///<summary>
    ///Black screen: a deep one stays until the new mission has started, otherwise it fades in at once.
    ///</summary>
    public void FadeOut(bool deep)
    {
        IsDeepFadeOut = deep;
        fadeAlpha = 1f;
        FadeScreen.alpha = 1f;
        FadeScreen.gameObject.SetActive(true);
    }

    public void PlayClickButtonSound()
    {
        clickSound.Play();
    }

    public void SetUnitsMeasure(float sliderVal)
    {
        SettingsMenu.SetUnitsMeasure(sliderVal, false, true);
    }

    public bool AreControlsEnabled()
    {
        return Useful.UseTouchControls || GamePanel.ShowMobileControls;
    }

    public void AddDevSequenceItem(int item)
    {
        if (DevSequence[devSequenceIdx] == item)
            devSequenceIdx++;
        else
            devSequenceIdx = (DevSequence[0] == item) ? 1 : 0;

        if (devSequenceIdx == DevSequence.Length)
        {
            devSequenceIdx = 0;
            CoinsMenu.DevContainer.SetActive(!CoinsMenu.DevContainer.activeSelf);
            PlayClickButtonSound();
        }
    }

    //----------------------------------------------------
    //......................................
    // Wings, unlocks, ads
    //......................................

    ///<summary>
    ///Shows and saves the wallet; -1 leaves a value unchanged.
    ///</summary>
    public void SetNumWings(int crt, int tot, int pur)
    {
        if (crt >= 0)
        {
            CoinsMenu.FundsLabel.text = CoinsMenu.FundsLabelOnBttn.text = crt.ToString();
            AdsSystem.SaveCrtVal(crt);
        }
        if (tot >= 0)
        {
            AdsSystem.SaveTotVal(tot);
        }
        if (pur >= 0)
        {
            AdsSystem.SavePurVal(pur);
        }
    }

    public void ShowMessageUnlock(string category, string name, int price)
    {
        MessageUnlockTitle.text = ("UNLOCK " + category).TrimEnd();
        MessageUnlockName.text = name;
        MessageUnlockPrice.text = string.Format("-{0}", price);

        ShowMessage(MessageUnlock);
    }

    public void ShowMessageCantUnlock(string text)
    {
        MessageCantUnlockText.text = text;

        ShowMessage(MessageCantUnlock);
    }

    private void ShowMessage(GameObject message)
    {
        if (crtMessage != null)
        {
            crtMessage.SetActive(false);
        }
        crtMessage = message;
        crtMessage.SetActive(true);

        PlayClickButtonSound();
    }

    ///<summary>
    ///The rewarded ad block: its button works if an ad is ready; the latest error, or the missing consent warning.
    ///</summary>
    public void RefreshRewardedAdsMode()
    {
        RewardedAdBttn.isEnabled = AdsSystem.HasMobRewardedAd || AdsSystem.IsAnyUnityAdReady;

        string error = AdsSystem.ErrorText;
        SetAdsNetworkError((error != null) ? error : AdsSystem.GDPRWarning);
    }

    public void AfterAdShown(AdsSystem.AdType adType, int wings)
    {
        LogAdsNetworkEvent(string.Format("{0} ad rewarded with {1} wings", adType, wings));

        CoinsMenu.EnableDisableAdsPacksAndRegulars();
        RefreshRewardedAdsMode();
    }

    public void LogAdsNetworkEvent(string message)
    {
        Debug.Log("Ads: " + message);
    }

    public void SetAdsNetworkError(string error)
    {
        AdsErrorLabel.text = (error != null) ? error : string.Empty;
    }

    //----------------------------------------------------
    //......................................
    // Message receivers
    //......................................
    private void OnActivateSettings(int state)
    {
        GenericMenuActivation(state, SettingsMenu);
    }
    private void OnActivateControls(int state)
    {
        GenericMenuActivation(state, ControlsMenu);
    }
    private void OnActivateCoins(int state)
    {
        GenericMenuActivation(state, CoinsMenu);
    }
    private void OnActivateMissions(int state)
    {
        GenericMenuActivation(state, MissionsMenu);
    }
    private void OnActivateBriefing(int state)
    {
        GenericMenuActivation(state, BriefingMenu);
    }
    private void OnActivatePause(int state)
    {
        GenericMenuActivation(state, PauseMenu);
    }
    private void OnActivateEndMission(int state)
    {
        GenericMenuActivation(state, EndMissionMenu);
    }
    private void OnActivateMap(int state)
    {
        GenericMenuActivation(state, MapMenu);
    }
    private void OnActivatePrivacyPolicy(int state)
    {
        GenericMenuActivation(state, PrivacyPolicyMenu);
    }
    private void OnActivateInfo(int state)
    {
        GenericMenuActivation(state, InfoMenu);
    }
    //---------------------------------------

    ///<summary>
    ///Back button: to the menu related to the current group.
    ///</summary>
    private void OnBackToMenu()
    {
        if (RelatedMenu != null)
        {
            OpenMenu(RelatedMenu);
        }
    }

    private void OnCloseMessage()
    {
        crtMessage.SetActive(false);
        crtMessage = null;

        PlayClickButtonSound();
    }

    ///<summary>
    ///Pauses a running mission (or shows its results once over).
    ///</summary>
    public virtual void OnPause()
    {
        if (GamePanel.ActiveSelf)
        {
            pausedTimeScale = Time.timeScale;
            Time.timeScale = 0f;

            GamePanel.EnableDisableGameplay(false);
            GamePanel.SetActive(false);
            MenusPanel.SetActive(true);

            GoToGroup(MissionsMng.MissionOver == 0 ? PauseBttns : EndMissionBttns);
        }
    }

    private void OnResume()
    {
        HideMenus();
        GamePanel.SetActive(true);
        GamePanel.EnableDisableGameplay(true);

        Time.timeScale = pausedTimeScale;
    }

    ///<summary>
    ///Free flight is restarted by the variant, it has to be prepared again.
    ///</summary>
    protected virtual void OnRestart()
    {
        if (!IsMissionOfType(Mission.TypeGameplay.FreeFlight))
        {
            ExecuteStartMission(MissionsMng.CrtMission.MissionCode, true);
        }
    }

    ///<summary>
    ///Starts the selected mission once it is unlocked.
    ///</summary>
    private void OnStartMission()
    {
        if (MissionsMng.FindMission(MissionsMenu.SelectedMissionCode).LockStatus < LockState.Unlocked)
            return;
        MissionsMenu.SaveLoadLastPlayedMission(false);
        ExecuteStartMission(MissionsMenu.SelectedMissionCode, true);
    }

    ///<summary>
    ///Unlocks a locked mission, or skips an unlocked one, paying wings; a passed mission is left as it is.
    ///</summary>
    private void OnUnlockSkipMission()
    {
        Mission mission = MissionsMng.FindMission(MissionsMenu.SelectedMissionCode);
        if (mission.LockStatus == LockState.CanGoNext)
            return;
        if (MissionsMng.ChangeMissionLockStatus(mission, 0) > 0)
        {
            MissionsMenu.RefreshMissionStatusInfo(mission, true);
            PlayClickButtonSound();
        }
        else
        {
            ActivateCoins(true);
        }
    }

    private void OnExitMission()
    {
        ReturnToMenu(false);
    }

    private void OnNextMission()
    {
        ReturnToMenu(MissionsMng.MissionOver > 0);
    }

    private void OnGDPRConsentFull()
    {
        AdsSystem.SetGDPRConsent(3);
        PlayClickButtonSound();
    }
    private void OnGDPRConsentPartial()
    {
        AdsSystem.SetGDPRConsent(2);
        PlayClickButtonSound();
    }
    private void OnGDPRConsentNone()
    {
        AdsSystem.SetGDPRConsent(1);
        PlayClickButtonSound();
    }

    ///<summary>
    ///Ads packs: the wings are credited now, then owed as videos (as many as the wings at the regular video reward).
    ///</summary>
    private void OnAdsPackSmall()
    {
        SelectAdsPack(AdsSystem.PackSmallNumWings);
    }
    private void OnAdsPackMedium()
    {
        SelectAdsPack(AdsSystem.PackMediumNumWings);
    }
    private void OnAdsPackLarge()
    {
        SelectAdsPack(AdsSystem.PackLargeNumWings);
    }

    private void SelectAdsPack(int numWings)
    {
        if (AdsSystem.PrepareAdsPack(numWings, Mathf.CeilToInt((float)numWings / AdsSystem.RegularNumWings)))
        {
            CoinsMenu.EnableDisableAdsPacksAndRegulars();
            PlayClickButtonSound();
        }
        else
        {
            SetAdsNetworkError(AdsSystem.ErrorText);
        }
    }
}
