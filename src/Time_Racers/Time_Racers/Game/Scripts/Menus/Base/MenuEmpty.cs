/*
 * Returns the inspector-assigned checkbox as this menu's checkbox through the override.
 */
using UnityEngine;

public class MenuEmpty : MenuBaseMain
{
    public UICheckbox MenuCheckbox;

    public override UICheckbox GetMenuCheckbox()
    {
        return this.MenuCheckbox;
    }
}
