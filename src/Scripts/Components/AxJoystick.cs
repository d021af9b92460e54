using UnityEngine;

/// <summary>
/// On-screen joystick (NGUI control): pressing and dragging it moves its thumb; the thumb position, from -1 to 1 on
/// each axis, is sent as a Vector2 to functionName on the eventReceiver.
/// </summary>
public class AxJoystick : MonoBehaviour
{
	[System.Serializable]
	public class DrivenThumb
	{
		public Transform Thumb;
		public bool Active = true;	// only active ones follow the main thumb
	}

	public GameObject eventReceiver;
	public string functionName;

	[Space(5)]
	public Transform thumb;
	public float radius = 60f;						// thumb travel, in UI units, for a value of 1
	public Vector2 minValue = new Vector2(-1f, -1f);	// a throttle, for example, stays above 0
	public Vector2 maxValue = new Vector2(1f, 1f);
	public bool returnToCenter = true;				// on release; a throttle stays where it is left
	public DrivenThumb[] drivenThumbs;

	public bool IsPressed { get; private set; }

	private Vector2 value;
	private bool useX = true;
	private bool useY = true;


	// Which axes the user drives (the others are left to code, e.g. to tilt controls)
	public void SetAxis(bool useX, bool useY)
	{
		this.useX = useX;
		this.useY = useY;
	}

	public void SetAlpha(float alpha)
	{
		foreach (UIWidget widget in GetComponentsInChildren<UIWidget>(true))
		{
			widget.alpha = alpha;
		}
	}

	public void ResetThumbPos()
	{
		IsPressed = false;
		CalculateAndSetThumbPos(0f, 0f, false);
	}

	// Places the thumb for the given values (clamped to the joystick's range), optionally sending them.
	public void CalculateAndSetThumbPos(float x, float y, bool sendEvent)
	{
		value.x = Mathf.Clamp(x, minValue.x, maxValue.x);
		value.y = Mathf.Clamp(y, minValue.y, maxValue.y);

		Vector3 thumbPos = new Vector3(value.x * radius, value.y * radius, 0f);
		thumb.localPosition = thumbPos;
		foreach (DrivenThumb driven in drivenThumbs)
		{
			if (driven.Active)
			{
				driven.Thumb.localPosition = thumbPos;
			}
		}

		if (sendEvent && eventReceiver != null && !string.IsNullOrEmpty(functionName))
		{
			eventReceiver.SendMessage(functionName, value, SendMessageOptions.DontRequireReceiver);
		}
	}

	// NGUI events
	void OnPress(bool isPressed)
	{
		IsPressed = isPressed;
		if (!isPressed && returnToCenter)
		{
			CalculateAndSetThumbPos(0f, 0f, true);
		}
	}

	void OnDrag(Vector2 delta)
	{
		if (IsPressed)
		{
			CalculateAndSetThumbPos(useX ? value.x + delta.x / radius : value.x,
									useY ? value.y + delta.y / radius : value.y, true);
		}
	}
}
