using UnityEngine;

/// <summary>
/// Drag area (NGUI control): sends a DragData to its Receiver at each step of a press on it.
/// Deltas are in screen heights; offsets are the drag's sum of deltas, or the tap position from the screen centre
/// in half screen heights (EndedBrief).
/// </summary>
public class AxSimpleDrag : MonoBehaviour
{
	public enum DragFlag
	{
		Normal,			// dragging: DeltaX/Y this step, OffsetX/Y since the press
		Pinch,			// two fingers: DeltaX previous and DeltaY current distance, Offset their centre
		EndedReset,		// second tap in a short time: reset the view
		Began,			// touch pressed
		Starting,		// first move of the press
		MouseDown,		// mouse pressed
		EndedBrief,		// tap: Offset is its position
	}

	public sealed class DragData
	{
		public DragFlag Flag;
		public float DeltaX, DeltaY;
		public float OffsetX, OffsetY;
	}

	public Useful.EventReceivers Receiver;
	public float BriefTime = 0.3f;		// seconds: shorter presses without move are taps
	public float ResetTime = 0.5f;		// seconds between two taps resetting the view

	private bool pressed;
	private bool moved;
	private float pressTime;
	private float lastTapTime = -1f;
	private Vector2 offset;


	private void Send(DragFlag flag, float deltaX, float deltaY, float offsetX, float offsetY)
	{
		var dragData = new DragData();
		dragData.Flag = flag;
		dragData.DeltaX = deltaX;
		dragData.DeltaY = deltaY;
		dragData.OffsetX = offsetX;
		dragData.OffsetY = offsetY;
		Receiver.SendMessage(dragData, gameObject);
	}

	// NGUI events
	void OnPress(bool isPressed)
	{
		if (!enabled)
			return;

		float now = Time.unscaledTime;
		if (isPressed)
		{
			pressed = true;
			moved = false;
			pressTime = now;
			offset = Vector2.zero;
			Send(Useful.UseTouchControls ? DragFlag.Began : DragFlag.MouseDown, 0f, 0f, 0f, 0f);
		}
		else if (pressed)
		{
			pressed = false;
			if (!moved && now - pressTime <= BriefTime)
			{
				if (lastTapTime >= 0f && now - lastTapTime <= ResetTime)
				{
					lastTapTime = -1f;
					Send(DragFlag.EndedReset, 0f, 0f, 0f, 0f);
				}
				else
				{
					lastTapTime = now;
					float halfHeight = Screen.height * 0.5f;
					Vector3 pos = Input.mousePosition;
					Send(DragFlag.EndedBrief, 0f, 0f, (pos.x - Screen.width * 0.5f) / halfHeight, (pos.y - halfHeight) / halfHeight);
				}
			}
		}
	}

	void OnDrag(Vector2 delta)
	{
		if (!enabled || !pressed)
			return;

		if (!moved)
		{
			moved = true;
			Send(DragFlag.Starting, 0f, 0f, 0f, 0f);
		}
		float deltaX = delta.x / Screen.height;
		float deltaY = delta.y / Screen.height;
		offset.x += deltaX;
		offset.y += deltaY;
		Send(DragFlag.Normal, deltaX, deltaY, offset.x, offset.y);
	}
}
