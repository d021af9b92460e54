using UnityEngine;

public class MenuInfo: MenuBase
{
	// reference directly, so that the gameObject can be inactive
	[Space(5)]
	public UISprite LogoSprite;

	[Space(8)]
	public UITable FAQTableForEditor;
	public GameObject PrefabFAQItemForEditor;
	public string NameProfileLogo = "ProfileLogo";
	public string NameProfilePic = "ProfilePic";
	[Range(0, 30)]
	public int IdxInsertFAQItem = 11;
	public float DistBetweenFAQItems = 76;
	
	/// <summary>The actual checkbox that when unticked "closes" this menu panel</summary>
	public override UICheckbox GetMenuCheckbox()
	{
		return null;
	}

	// development
	private void OnNamePress()
	{
		if (LogoSprite.spriteName == NameProfileLogo)
		{
			LogoSprite.spriteName = NameProfilePic;
            Useful.UseUIManager.AddDevSequenceItem(1);
		}
		else
		{
			LogoSprite.spriteName = NameProfileLogo;
		}
	}
}
