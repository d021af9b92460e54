using UnityEngine;



/// <summary>
/// Generic class for all menus following MenuBaseMissions in Unity.
/// </summary>
public abstract class MenuBase : MonoBehaviour {

  /// <summary>
  /// Called to get the menu checkbox from the specific child menu.
  /// </summary>
  /// <returns>The menu checkbox from the specific child menu.</returns>
  public abstract UICheckbox GetMenuCheckbox();
  

  public bool ActiveSelf {
    get { return gameObject.activeSelf; }
  }

  public virtual void SetActive(bool value) {
    gameObject.SetActive(value);
  }

}
