// Stand-in for the game's modified NGUI UICheckbox: sends functionName(int) to eventReceiver, +-1 when set by code, +-2 when clicked.
using UnityEngine;

public partial class UICheckbox : MonoBehaviour
{
	public static UICheckbox current;

	public bool startsChecked;
	public Transform radioButtonRoot;
	public bool optionCanBeNone;
	public GameObject eventReceiver;
	public string functionName = "OnActivate";
	// Marks the next change of isChecked as a user click (+-2); consumed by that set.
	public bool isClicked;

	bool mChecked;
	bool started;

	public bool isChecked
	{
		get { return mChecked; }
		set
		{
			if (radioButtonRoot == null || value || optionCanBeNone || !started) Set(value);
			isClicked = false;
		}
	}

	void Start() { ForceAwakeAndStart(); }

	// Starts the checkbox now (it may be inactive): later changes send their message.
	public void ForceAwakeAndStart()
	{
		if (started) return;
		if (eventReceiver == null) eventReceiver = gameObject;
		mChecked = !startsChecked;
		started = true;
		Set(startsChecked);
	}

	void OnClick()
	{
		if (!enabled || UIButton.IsDisabled(gameObject) || Engine.DeferUIEvent(OnClick)) return;
		isClicked = true;
		isChecked = !isChecked;
	}

	void Set(bool state)
	{
		if (!started)
		{
			mChecked = state;
			startsChecked = state;
			return;
		}
		if (mChecked == state) return;
		if (radioButtonRoot != null && state)
		{
			foreach (UICheckbox cb in radioButtonRoot.GetComponentsInChildren<UICheckbox>(true))
				if (cb != this && cb.radioButtonRoot == radioButtonRoot) cb.Set(false);
		}
		mChecked = state;
		int val = (isClicked ? 2 : 1) * (state ? 1 : -1);
		UICheckbox prev = current;
		current = this;
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			eventReceiver.SendMessage(functionName, val, SendMessageOptions.DontRequireReceiver);
		current = prev;
	}
}
