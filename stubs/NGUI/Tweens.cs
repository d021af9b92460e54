// Stand-in for NGUI's tweens (UITweener, TweenPosition, TweenColor, UIButtonTween, AnimationOrTween): linear, over unscaled time, then OnTweenComplete.
using UnityEngine;

namespace AnimationOrTween
{
	public enum Direction { Reverse = -1, Forward = 1 }
}

// Plays while enabled; at either end it stops and sends callWhenFinished(this tweener) to eventReceiver (its own GameObject if none).
public abstract partial class UITweener : MonoBehaviour
{
	public float duration = 1f;
	public GameObject eventReceiver;
	public string callWhenFinished = "OnTweenComplete";

	float factor;
	float sign = 1f;

	public float tweenFactor { get { return factor; } }
	public AnimationOrTween.Direction direction { get { return sign < 0f ? AnimationOrTween.Direction.Reverse : AnimationOrTween.Direction.Forward; } }

	protected abstract void Sample(float f);

	protected void Update()
	{
		factor += sign * (duration > 0f ? Time.unscaledDeltaTime / duration : 1f);
		if (factor > 0f && factor < 1f)
		{
			Sample(factor);
			return;
		}
		factor = Mathf.Clamp01(factor);
		Sample(factor);
		enabled = false;
		GameObject receiver = eventReceiver != null ? eventReceiver : gameObject;
		if (!string.IsNullOrEmpty(callWhenFinished))
			receiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
	}

	public void Play(bool forward)
	{
		sign = forward ? 1f : -1f;
		enabled = true;
	}

	public void Toggle()
	{
		sign = factor > 0f ? -1f : 1f;
		enabled = true;
	}

	// The game's Reset(factor): puts the tween at rest at that end, as if it had just played there.
	public void Reset(int atFactor)
	{
		factor = Mathf.Clamp01(atFactor);
		sign = factor > 0f ? 1f : -1f;
		Sample(factor);
		enabled = false;
	}
}

public partial class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void Sample(float f) { transform.localPosition = Vector3.Lerp(from, to, f); }
}

public partial class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	Color mColor = Color.white;

	// The colour of the widget on this object (kept here if there's none).
	public Color color
	{
		get { UIWidget w = GetComponent<UIWidget>(); return w != null ? w.color : mColor; }
		set { UIWidget w = GetComponent<UIWidget>(); if (w != null) w.color = value; mColor = value; }
	}

	protected override void Sample(float f) { color = Color.Lerp(from, to, f); }
}

public partial class UIButtonTween : MonoBehaviour
{
}
