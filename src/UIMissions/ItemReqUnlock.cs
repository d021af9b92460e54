/*
 * Places one unlock requirement row under a parent at a given Y and styles it by lock state: an
 * unlocked item shows the check mark in UnlockedColor, any other state shows the cost in
 * LockedColor on frame, label and line. The frame's existing Y scale is returned as the row
 * height, since nothing here resizes it.
 */
using UnityEngine;

public class ItemReqUnlock : MonoBehaviour
{
    private const float ZOffset = -1;

    static readonly Color LockedColor = Useful.ColorFromInt(255, 197, 0);
    static readonly Color UnlockedColor = Useful.ColorFromInt(0, 255, 0);

    public UISprite Frame;
    public UILabel ReqLabel;
    public UISprite LineVertical;
    public UILabel WingsCostLabel;
    public GameObject Checked;


    public float Init(Transform parent, UnlockAcquisition unlock, int costUnlock, float yPos) {
        transform.parent = parent;
        transform.localPosition = new Vector3(0, yPos, ZOffset);
        transform.localEulerAngles = Vector3.zero;
        transform.localScale = Vector3.one;
        
        Color color;
        bool flag;
        if (unlock.LockStatus == LockState.Unlocked) {
            flag = true;
            color = UnlockedColor;
            ReqLabel.text = unlock.UniqueId + " Unlocked";
        }
        else {
            flag = false;
            color = LockedColor;
            ReqLabel.text = unlock.UniqueId + " Unlock Cost";
            // The cost appears negated, e.g. 40 shows "-40"; when unlocked this label keeps its
            // old text but its parent is hidden below.
            WingsCostLabel.text = "-" + costUnlock;
        }

        Checked.SetActive(flag);
        WingsCostLabel.transform.parent.gameObject.SetActive(!flag);

        Frame.color = color;
        ReqLabel.color = color;
        LineVertical.color = color;

        return Frame.transform.localScale.y;
    }
}
