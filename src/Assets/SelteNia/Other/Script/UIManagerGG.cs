using UnityEngine;

//################################################################################################

//#* Refers to Greater Good gameplay

/// <summary>
///Player activities for Greater Good.
/// This is mostly about Menu management. There's a great number of menus and browsing them all can be confusing.
/// It's intention is to overide the functions of the bare bones UIManager.
///</summary>
public sealed class UIManagerGG : UIManager
{
    [Space(10)]
    ///<summary>
    ///Settings etc.
    ///</summary>
    public MenuMainGG MainMenuGG;

    //----------------------------------------------------
    //......................................
    // Initialization, reset
    //......................................
    protected override void OneTimeInitMenus(string prevVersion)
    {
        base.OneTimeInitMenus(prevVersion);
        MainMenuGG.OneTimeInit(this);
    }

    //----------------------------------------------------
    //......................................
    // Message receivers
    //......................................
    //This part is what makes individual button actions.
    //After saving it, select the UiDB prefab in the scene and check if everything's still in order

    //--- GG

    ///<summary>
    ///Activate GG main menu.
    ///</summary>
    ///<param name="state">-1 - close this menu; 0 - do nothing; 1 - open this menu</param>
    private void OnActivateMain(int state)
    {
        GenericMenuActivation(state, MainMenuGG);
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
            if (next != null && next == MainMenuGG)
                retValue = "TO MAIN";
        }

        return retValue;
    }
}
