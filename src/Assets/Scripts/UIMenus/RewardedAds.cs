using UnityEngine;

/// <summary>
/// The rewarded ad block (its button sends OnShowRewardedAd), shared by the menus offering wings for a rewarded ad:
/// each of them takes it in while active.
/// </summary>
public class RewardedAds : MonoBehaviour {

  private MenuBase crtMenu;
  private AdsSystem adsSystem;


  public void Reposition(MenuBase menu, bool active, AdsSystem ads) {
    if(active) {
      Vector3 localPos = transform.localPosition;
      Vector3 localScale = transform.localScale;
      transform.parent = menu.transform;
      transform.localPosition = localPos;
      transform.localScale = localScale;

      crtMenu = menu;
      adsSystem = ads;
      gameObject.SetActive(true);

    } else if(menu == crtMenu) {
      gameObject.SetActive(false);
      crtMenu = null;
    }
  }


  private void OnShowRewardedAd() {
    adsSystem.ShowAd(AdsSystem.AdType.Rewarded);
    Useful.PlayClickButtonSound();
  }
}
