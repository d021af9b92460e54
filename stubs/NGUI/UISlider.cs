// Stand-in for the game's NGUI UISlider: sends functionName(float) to eventReceiver once when it starts (first shown), then on each set
// of sliderValue (by code or the user's slide).
using UnityEngine;

public partial class UISlider : MonoBehaviour
{
	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";
	public Vector2 fullSize = new Vector2(100f, 20f);

	float value = 1f;
	bool sending;

	void Start() { sliderValue = value; }

	public float sliderValue
	{
		get { return value; }
		set
		{
			this.value = Mathf.Clamp01(value);
			if (sending || eventReceiver == null || string.IsNullOrEmpty(functionName)) return;
			sending = true;
			try { eventReceiver.SendMessage(functionName, this.value, SendMessageOptions.DontRequireReceiver); }
			finally { sending = false; }
		}
	}
}
