/*
 * Widens a 4:3 menu layout to the real screen aspect by moving left-anchored items further left,
 * right-anchored items further right, and bottom items up on ultra-wide screens.
 */
using UnityEngine;

public class PanelMenus : MenuBase
{
	public UIRoot Root;

	[Space(5)]
	public Transform[] ItemsLeftAnchor;
	public Transform[] ItemsRightAnchor;

	[Space(5)]
	public Transform[] ItemsBottomAnchor;


	public void OneTimeInit ()
	{
		// The shift is the real half width minus the 4:3 half width. With a height of 720, that is
		// 640 - 480 = 160 at 16:9, so left items move by -160 and right items by +160.
		float activeWidth = 0.5f * Root.activeHeight * 4f/3f;
		float aspect = Useful.UseScreenAspect;
		
		float maxHalfWidth = Root.activeHeight * aspect * 0.5f;
		float shiftVal = maxHalfWidth - activeWidth;

		foreach (Transform t in ItemsLeftAnchor) {
			Useful.ChangeTransformLocalPos(t, Useful.ElemName.X, t.localPosition.x - shiftVal);
		}
		foreach (Transform t in ItemsRightAnchor) {
			Useful.ChangeTransformLocalPos(t, Useful.ElemName.X, t.localPosition.x + shiftVal);
		}

		// Ultra wide aspect such as 2.37 - these is in Network version a problem with the signup button overlapping
		if (aspect > 2.1f) {
			foreach (Transform t in ItemsBottomAnchor) {
				Useful.ChangeTransformLocalPos(t, Useful.ElemName.Y,
					t.localPosition.y + 12f);
			}
		}
	}

	public override UICheckbox GetMenuCheckbox ()
	{
		return null;
	}
}
