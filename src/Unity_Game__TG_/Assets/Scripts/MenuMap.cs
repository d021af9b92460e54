using UnityEngine;

public class MenuMap: MenuBaseMain
{
	/// <summary>This holds the actual Unity GO menu checkbox</summary>
	public UICheckbox MenuCheckbox;

	/// <summary>The map UI object</summary>
	public MapDisplay Map;
	
	public override void SetActive(bool value)
	{
		base.SetActive(value);
		Map.ActivateDeactivate(value);
	}

	/// <summary>The actual checkbox that when unticked "closes" this menu panel</summary>
	public override UICheckbox GetMenuCheckbox()
	{
		return MenuCheckbox;
	}
}
