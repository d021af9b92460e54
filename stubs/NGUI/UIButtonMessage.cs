// Stand-in for the game's modified NGUI UIButtonMessage: sends functionName(button GameObject) to target on its trigger and records the operation.
using System.Collections.Generic;
using UnityEngine;

public partial class UIButtonMessage : MonoBehaviour
{
	public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, OnDoubleClick, Unknown }

	// Last operation (OnClick, OnPress or OnRelease) that made each button send, read by handlers of press-and-hold buttons.
	public static class LatestRecordedOperation
	{
		static readonly Dictionary<GameObject, Trigger> last = new Dictionary<GameObject, Trigger>();

		internal static void Record(GameObject button, Trigger op) { last[button] = op; }

		public static Trigger GetLastOperation(GameObject button)
		{
			Trigger op;
			return button != null && last.TryGetValue(button, out op) ? op : Trigger.Unknown;
		}
	}

	public GameObject target;
	public string functionName = "";
	public Trigger trigger = Trigger.OnClick;

	// NGUI events, sent to the button's GameObject (the host's click sends OnClick).
	void OnClick()
	{
		if (trigger == Trigger.OnClick && !Engine.DeferUIEvent(OnClick)) Send(Trigger.OnClick);
	}

	// A button with trigger OnPress sends on press and on release (the handler reads which); OnRelease sends on release only.
	void OnPress(bool isPressed)
	{
		if ((trigger == Trigger.OnPress || (trigger == Trigger.OnRelease && !isPressed)) && !Engine.DeferUIEvent(() => OnPress(isPressed)))
			Send(isPressed ? Trigger.OnPress : Trigger.OnRelease);
	}

	void Send(Trigger op)
	{
		if (!enabled || UIButton.IsDisabled(gameObject) || string.IsNullOrEmpty(functionName)) return;
		LatestRecordedOperation.Record(gameObject, op);
		GameObject receiver = target != null ? target : gameObject;
		receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}
