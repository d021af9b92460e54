using UnityEngine;

[ExecuteInEditMode]
/// <summary>
/// A 2-state switch (ON, OFF).
/// They sends EventReceivers messages.
/// </summary>
public class UISwitch : MonoBehaviour
{
	public bool State;

	public string LeftText = "OFF";
	public string RightText = "ON";

	public UILabel LabelLeft;
	public UILabel LabelRight;
	public UIWidget Thumb;			//the switch item
	public Useful.EventReceivers EventReceiver;

	//--------------------------------------------------------------
	// Use this for initialization
	void Start()
	{
		SetState(State, false);
	}

	// Update is called once per frame
	void Update()
	{
	}
	private void OnClick()
	{
		SetState(!State);
	}
	public void SetState(bool state, bool notify=true)
	{
		State = state;
		Useful.ChangeTransformLocalPos(Thumb.transform, Useful.ElemName.X, state ? LabelLeft.transform.localPosition.x : LabelRight.transform.localPosition.x);
		if (notify)
		{
			EventReceiver.SendMessage(state);
		}
	}
}
