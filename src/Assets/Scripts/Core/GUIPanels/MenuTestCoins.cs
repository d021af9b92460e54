/*
 * Coins menu whose init keeps only the manager and the ads system; each show or hide asks the
 * rewarded-ads object to reposition for this menu.
 */
using UnityEngine; 

public class MenuTestCoins : MenuCoins 
{
	public UILabel SystemReadyLabel;
	public UILabel LocStaticAdLabel;
	public UILabel LocVideoAdLabel;
	public UILabel LocRewardedAdLabel;
	
	public override void OneTimeInit(UIManager manager)
	{
		this.manager=manager;
		
		adsSystem=manager.AdsSystem;
	}
	
	public override void SetActive(bool value)
	{
		gameObject.SetActive(value);
		
		manager.RewardedAds.Reposition(this,value,adsSystem);
	}
	
	private void Update()
	{
	}
}
