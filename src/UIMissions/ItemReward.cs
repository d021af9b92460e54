/*
 * Places one mission reward row under a parent at a given Y, shows its conditions and, for rewards
 * not yet won, the wings amount and a list of further rewards. The frame and collider grow to fit
 * that list, and the final height is returned so rows can be stacked.
 */
using System;
using UnityEngine;

public class ItemReward : MonoBehaviour
{
    private const float DefaultHeight = 60;
    private const float AddedHeightForOtherRewards = 10;
    private const float ZOffset = -1;
    private const float ColliderBorder = 10;

    public Transform Frame;
    public UILabel ConditionsLabel;
    public UILabel WingsRewardLabel;
    public UILabel OtherRewardsLabel;
    public GameObject LineHorizontal;
    public GameObject Checked;
    public BoxCollider Box;

    public float Init(Transform parent, Mission.Reward reward, float yPos) {
        ConditionsLabel.text = reward.GetConditionsString();

        transform.parent = parent;
        transform.localPosition = new Vector3(0, yPos, ZOffset);
        transform.localEulerAngles = Vector3.zero;
        transform.localScale = Vector3.one;

        float height = DefaultHeight;

        // Won rewards keep the default height of 60, and the check mark, wings and list objects
        // stay as the prefab sets them.
        if (!reward.IsWon) {
            Checked.SetActive(false);

            string[] splitParams = reward.SplitParamsStrings(true);
            int numParams = splitParams.Length;
            if (numParams > 0) { //if numParams==0 -> no rewards
                int numWings = reward.GetNumWings(splitParams);
                WingsRewardLabel.transform.parent.gameObject.SetActive(true);
                WingsRewardLabel.text = "+" + numWings;

                // Entries from index 1 on are listed; index 0 is not.
                if (numParams > 1) {
                    LineHorizontal.SetActive(true);
                    OtherRewardsLabel.gameObject.SetActive(true);

                    string paramStr;
                    string text = string.Empty;
                    for (int i = 1; i < numParams; i++) {
                        paramStr = reward.ParseStringParam(true, i, splitParams);
                        text = "" + text + "+" + paramStr + "\n" ;                        
                    }

                    // Drops the trailing newline, then underscores become spaces.
                    text = text.Remove(text.Length - 1, 1);
                    OtherRewardsLabel.text = text.Replace('_', ' ');

                    // Example: a list with relativeSize.y 2 at Y scale 20 gives 60 + 10 + 40 =
                    // 110.
                    height += AddedHeightForOtherRewards + OtherRewardsLabel.relativeSize.y * OtherRewardsLabel.transform.localScale.y;
                }
            }
        }

        Useful.ChangeTransformLocalScale(Frame, Useful.ElemName.Y, height);
        // As in the plan step rows, the collider is centred half the height down and made 10
        // taller than the frame.
        Box.center = Useful.ChangeVector3(Box.center, Useful.ElemName.Y, -height * 0.5f);
        Box.size = Useful.ChangeVector3(Box.size, Useful.ElemName.Y, height + ColliderBorder);

        return height;
    }
}
