using UnityEngine;

/// <summary>
/// Joystick over a wide touch area (person move and rotate): it works the same, and its sprites can be hidden
/// while it still reacts, e.g. when the mouse drives it.
/// </summary>
public class AxFloatingJoystick : AxJoystick
{
	public void ShowHideSprites(bool show)
	{
		foreach (UIWidget widget in GetComponentsInChildren<UIWidget>(true))
		{
			widget.enabled = show;
		}
	}
}
