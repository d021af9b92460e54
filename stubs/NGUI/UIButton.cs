// Stand-in for NGUI's UIButton: isEnabled switches the button's collider, and a disabled button ignores clicks and presses.
using UnityEngine;

public partial class UIButton : MonoBehaviour
{
	bool disabled;

	public bool isEnabled
	{
		get { return !disabled; }
		set
		{
			disabled = !value;
			Collider c = GetComponent<Collider>();
			if (c != null) c.enabled = value;
		}
	}

	internal static bool IsDisabled(GameObject go)
	{
		UIButton b = go.GetComponent<UIButton>();
		return b != null && b.disabled;
	}
}
