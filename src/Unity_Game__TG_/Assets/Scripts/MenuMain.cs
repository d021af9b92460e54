using UnityEngine;

public abstract class MenuMain: MenuBaseMain
{
	/// <summary>This holds the actual Unity GO menu checkbox</summary>
	public UICheckbox MenuCheckbox;
	
	public abstract void OneTimeInit(UIManager manager);
	
	/// <summary>The actual checkbox that when unticked "closes" this menu panel</summary>
	public override UICheckbox GetMenuCheckbox()
	{
		return MenuCheckbox;
	}
}
