/*
 * Slides a drawer panel in and out with a UITweener, turning its arrows and hiding its contents
 * while it is retracted. Toggle makes every child active before the tween runs. OnTweenComplete
 * then hides the children that are neither buttons nor nested shelves once it ends retracted. The
 * static allowSoundEffect flag is shared by all shelves and lets ExtendRetract silence the click
 * for a single call.
 */
using UnityEngine;

public class DrawerShelf : MonoBehaviour
{
    private static bool allowSoundEffect = true;

    public UITweener Tweener;
    [Range(0f, 1f)]
    public int TweenFactorWhenRetracted;
    
    [Space(5f)]
    public Transform[] Arrows;
    [Range(0f, 1f)]
    public int TweenFactorWhenExtended = 1;
    public float ForwardAnimArrowAngle = -90f;
    public float BackwardAnimArrowAngle = 90f;


    /// <summary>
    /// These compare tweenFactor exactly, so during a tween both are false.
    /// </summary>
    public bool IsExtended { get { return Tweener.tweenFactor == TweenFactorWhenExtended; } }
    public bool IsRetracted { get { return Tweener.tweenFactor == TweenFactorWhenRetracted; } }


    /// <summary>
    /// Reset jumps straight to an end without animating; buttons and nested shelves stay active.
    /// </summary>
    public void Reset(bool retracted)
    {
        Tweener.Reset(retracted ? TweenFactorWhenRetracted : TweenFactorWhenExtended);

        float arrAngle = retracted ? BackwardAnimArrowAngle : ForwardAnimArrowAngle;

        foreach (Transform arrow in Arrows)
        {
            Useful.ChangeTransformLocalEulers(arrow, Useful.ElemName.Z, arrAngle);
        }

        foreach (Transform t in Tweener.transform)
        {
            if (!t.GetComponent<UIButton>() && !t.GetComponent<DrawerShelf>())
            {
                t.gameObject.SetActive(!retracted);
            }
        }
    }
    public void Toggle()
    {
        foreach (Transform t in Tweener.transform)
        {
            t.gameObject.SetActive(true);
        }

        Tweener.Toggle();
    }
    public void ExtendRetract(bool extend, bool allowSound = true)
    {
        // It only acts when resting at the opposite end, so repeat calls, or calls made mid-tween,
        // do nothing.
        if ((extend && (Tweener.tweenFactor == TweenFactorWhenRetracted)) || (!extend && (Tweener.tweenFactor == TweenFactorWhenExtended)))
        {
            // The flag is set back to true straight after, so only this call is silent; a direct
            // call to OnExtendRetract always clicks.
            allowSoundEffect = allowSound;
            OnExtendRetract();
            allowSoundEffect = true;
        }
    }
    private void OnTweenComplete()
    {
        if (Tweener.tweenFactor == TweenFactorWhenRetracted)
        {
            foreach (Transform t in Tweener.transform)
            {
                if (!t.GetComponent<UIButton>() && !t.GetComponent<DrawerShelf>())
                {
                    t.gameObject.SetActive(false);
                }
            }
        }
    }
    public void OnExtendRetract()
    {
        Toggle();

        // The direction is read after Toggle has flipped it, so Forward means the shelf is now
        // extending.
        float arrAngle = (Tweener.direction == AnimationOrTween.Direction.Forward) ? ForwardAnimArrowAngle : BackwardAnimArrowAngle;

        foreach (Transform arrow in Arrows)
        {
            Useful.ChangeTransformLocalEulers(arrow, Useful.ElemName.Z, arrAngle);
        }

        if (allowSoundEffect)
        {
            Useful.PlayClickButtonSound();
        }
    }
}
