using UnityEngine;

//################################################################################################

//#* Refers to The Glider gameplay

/// <summary>
///Player activities for Glider Adventures
/// This is mostly about Menu management. There's a great number of menus and browsing them all can be confusing.
/// It's intention is to overide the functions of the bare bones UIManager.
///</summary>
public sealed class UIManagerTG : UIManager
{
    [Space(10)]
    ///<summary>
    ///Settings etc.
    ///</summary>
    public MenuMainTG MainMenuTG;

    ///<summary>
    ///Go over the collectable aircrafts.
    ///</summary>
    [Space(5)]
    public MenuAircraft AircraftViewerMenu;
    public ButtonsGroup AircraftViewerBttns;

    ///<summary>
    ///Start, restart game etc.
    ///</summary>
    [Space(5)]
    public MenuFreeFlight FreeFlightMenu;
    public MenuBaseMain PauseFreeFlightMenu;
    public ButtonsGroup SelectFreeFlightBttns;
    public ButtonsGroup PauseFreeFlightBttns;
    public GameObject MessageFreeFlight;

    //----------------------------------------------------
    //......................................
    // Initialization, reset
    //......................................
    protected override void OneTimeInitMenus(string prevVersion)
    {
        base.OneTimeInitMenus(prevVersion);

        AircraftViewerMenu.OneTimeInit(this);
        FreeFlightMenu.OneTimeInit(this);
        MainMenuTG.OneTimeInit(this);
    }

    //----------------------------------------------------
    public override void UnlockFreeFlight()
    {
        MainMenuTG.UnlockFreeFlight();
    }

    //----------------------------------------------------
    public override bool UseCustomItem(FFParamType itemType, string controllableName)
    {
        return FreeFlightMenu.IsCustomItemInUse(itemType, controllableName);
    }

    //----------------------------------------------------
    //......................................
    // Message receivers
    //......................................

    //----- TG

    ///<summary>
    ///Activate TG main menu.
    ///</summary>
    ///<param name="state">-1 - close this menu; 0 - do nothing; 1 - open this menu</param>
    private void OnActivateMain(int state)
    {
        GenericMenuActivation(state, MainMenuTG);
    }
    ///<summary>
    ///Activate TG plane menu.
    ///</summary>
    ///<param name="state">-1 - close this menu; 0 - do nothing; 1 - open this menu</param>
    private void OnActivateViewer(int state)
    {
        GenericMenuActivation(state, AircraftViewerMenu);
    }
    ///<summary>
    ///Activate free flight game menu.
    ///</summary>
    ///<param name="state">-1 - close this menu; 0 - do nothing; 1 - open this menu</param>
    private void OnActivateFreeFlight(int state)
    {
        GenericMenuActivation(state, FreeFlightMenu);
    }
    ///<summary>
    ///Activate pause free flight game menu.
    ///</summary>
    ///<param name="state">-1 - close this menu; 0 - do nothing; 1 - open this menu</param>
    private void OnActivatePauseFreeFlight(int state)
    {
        GenericMenuActivation(state, PauseFreeFlightMenu);
    }
    //---------------------------------------

    ///<summary>
    ///Access free flight menu.
    ///</summary>
    private void OnPlayFreeFlight()
    {
        if (MainMenuTG.IsFreeFlightUnlocked)
        {
            OnGoToFreeFlight();

            VersionUpdateInfo.SetActive(false);
        }
        else
        {
            crtMessage = MessageFreeFlight;
            crtMessage.SetActive(true);

            PlayClickButtonSound();
        }
    }
    ///<summary>
    ///Play this mission despite the fact that unlock procedure was not completed.
    ///</summary>
    private void OnPlayFreeFlightAnyway()
    {
        MessageFreeFlight.SetActive(false);
        crtMessage = null;

        OnGoToFreeFlight();

        VersionUpdateInfo.SetActive(false);
    }

    ///<summary>
    ///Launch the free flight game - proper mission.
    ///</summary>
    private void OnStartFreeFlight()
    {
        string missName = Mission.UniqueIdFreeFlight;

        FreeFlightMenu.PrepareFreeFlightMission(
            MissionsMng.FindMission(missName, true)
            );

        ExecuteStartMission(missName, true);
    }
    ///<summary>
    ///Start mission for cycling thru the collected aircraft display.
    ///</summary>
    private void OnAircraftViewer()
    {
        nextGroup = AircraftViewerBttns;
        ExecuteStartMission(Mission.UniqueIdViewer, false);

        VersionUpdateInfo.SetActive(false);
    }
    //----------------------------------------------------
    public override void OnPause()
    {
        base.OnPause();

        if (IsMissionOfType(Mission.TypeGameplay.FreeFlight))
        {
            if (MissionsMng.MissionOver == 0)
            {
                bool res = ! GoToGroup(PauseFreeFlightBttns);
                if (res)
                {
                    PlayClickButtonSound();
                }
            }
            else
            {
                OnGoToFreeFlight();
            }
        }
    }
    //----------------------------------------------------
    protected override void OnRestart()
    {
        base.OnRestart();

        if (IsMissionOfType(Mission.TypeGameplay.FreeFlight))
        {
            OnStartFreeFlight();
        }
    }
    ///<summary>
    ///Go to the free flight selection menu.
    ///</summary>
    private void OnGoToFreeFlight()
    {
        if (!IsMissionOfType(Mission.TypeGameplay.Menu))
        {
            toShowAds = 1;
            nextGroup = SelectFreeFlightBttns;
            ExecuteStartMission(Mission.UniqueIdMenuMission, false);
        }
        else
        {
            GoToGroup(SelectFreeFlightBttns);
        }
    }
    ///<summary>
    ///Attempt to unlock the items used in the free flight game.
    ///</summary>
    private void OnUnlockFFItem()
    {
        crtMessage.SetActive(false);
        crtMessage = null;

        if (FreeFlightMenu.UnlockCurrentItem())
        {
            PlayClickButtonSound();
        }
        else
        {
            ActivateCoins(true);
        }
    }

    //#####################################################################################
    //*******************
    //Button text
    //*******************

    /// <summary>
    /// Retrieves the text of an intersection button based on context
    /// </summary>
    protected override string GetBackToMenuName()
    {
        string retValue = base.GetBackToMenuName();

        if (retValue == null)
        {
            MenuBase next = RelatedMenu;
            if (next != null)
            {
                if (next == MainMenuTG)
                    retValue = "TO MAIN";
                else if (next == AircraftViewerMenu)
                    retValue = "TO VIEWER";
                else if (next == PauseFreeFlightMenu)
                    retValue = "TO PAUSE";
                else if (next == FreeFlightMenu)
                    retValue = "TO F-F";
            }
        }

        return retValue;
    }
	/// <summary>
	/// Returns the color of the BackToMenu button.
	/// </summary>
    protected override Color GetBackToMenuColor()
    {
        if (crtMenu == PauseFreeFlightMenu)
            return ImportantColor;
        else
            return base.GetBackToMenuColor();
    }
}
