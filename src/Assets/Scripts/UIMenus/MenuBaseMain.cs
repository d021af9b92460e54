using UnityEngine;



/// <summary>
/// Generic class for all menus who has back-to-twinMenus button in Unity.
/// </summary>
public abstract class MenuBaseMain : MenuBase {
  #region Inspector parameters

  [Space(6)]
  public string BackFunction;
  public string BackButtonTextLarge;
  public string BackButtonTextSmall;

  #endregion
}
