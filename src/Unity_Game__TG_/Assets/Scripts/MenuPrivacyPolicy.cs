using UnityEngine;

public class MenuPrivacyPolicy: MenuBaseMain
{
	/// <summary>This holds the actual Unity GO menu checkbox</summary>
	public UICheckbox MenuCheckbox;

	/// <summary>Where to locate the privacy policy GUI content</summary>
	[Space(5)]
	public Transform TextParent;

	/// <summary>Privacy policy text prefab</summary>
	public string NamePrivacyPolicyPrefab;

	private GameObject privacyPolicy;

	public override void SetActive(bool value)
	{
		base.SetActive(value);
		
		if (value)
		{
			if (privacyPolicy == null)
			{
				Object priv = Resources.Load(NamePrivacyPolicyPrefab);
				if (priv != null)
				{
					privacyPolicy = Instantiate(priv) as GameObject;
					Vector3 pos = privacyPolicy.transform.localPosition;
					privacyPolicy.transform.parent = TextParent;
					privacyPolicy.transform.localScale = Vector3.one;
					privacyPolicy.transform.localRotation = Quaternion.identity;
					privacyPolicy.transform.localPosition = pos;
				}
			}
		}
		else if (privacyPolicy != null)
        {
			Destroy(privacyPolicy);
			privacyPolicy = null;
        }
    }
	
	/// <summary>The actual checkbox that when unticked "closes" this menu panel</summary>
	public override UICheckbox GetMenuCheckbox()
	{
		return MenuCheckbox;
	}
}
