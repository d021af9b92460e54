/*
 * Keeps a level button in step with its Mission's lock state and rewards. The first call caches
 * the UIButton and writes the title once. Each later call only works out the state again. The lock
 * state decides whether the button is enabled, and whether it shows the lock overlay with an
 * unlock cost or the wing reward summary. The arrows are lit only when the next level can be
 * reached.
 */
using UnityEngine;

public class ButtonLevel : MonoBehaviour
{
    #region Colors
    const float EnabledAlpha = 1f;
    const float EnabledArrowAlpha = 0.999f; // avoids problems when checking if already enabled
    const float DisabledAlpha = 100f / 255;
    #endregion

    #region Public data
    public Mission Mission;

    [Space(5f)]
    public UILabel TitleLabel;

    [Space(5f)]
    public UILabel RewardLabel;
    public UISprite WingsRewardBack;
    public UISprite WingsRewardFront;

    [Space(5f)]
    public GameObject Lock;
    public UISprite WingsUnlock;
    public UILabel CostUnlockLabel;

    [Space(5f)]
    public UISprite[] Arrows;
    #endregion

    #region Publich methods
    public void RefreshStatus(MenuBaseMissions menu, bool resetArrows = false)
    {
        // A null bttn marks the first refresh, so the title label is written only once per button.
        if (bttn == null)
        {
            bttn = GetComponent<UIButton>();
            TitleLabel.text = Mission.MissionTitle;
        }

        // -1 shows the rewards, 0 shows the lock with no cost (cannot unlock), and 1 shows the
        // lock with its unlock cost. It only leaves -1 when Lock exists, so the Lock.SetActive
        // call below never runs without one.
        int lowerAlpha = -1;
        LockState lockStatus = Mission.LockStatus;

        if (lockStatus == LockState.CannotUnlock)
        {
            bttn.isEnabled = false;
            TitleLabel.alpha = DisabledAlpha;

            if (Lock != null)
            {
                lowerAlpha = 0;
            }
        }
        else
        {
            bttn.isEnabled = true;
            TitleLabel.alpha = EnabledAlpha;

            if (Lock != null)
            {
                if (lockStatus == LockState.Locked)
                {
                    lowerAlpha = 1;
                }
                else
                {
                    // Any state other than Locked or CannotUnlock hides the lock and falls through
                    // to the reward summary.
                    Lock.SetActive(false);
                }
            }
        }


        if (lowerAlpha >= 0) // cannot be unlocked or has pending unlock wings
        {
            RewardLabel.enabled = false;
            WingsRewardFront.enabled = false;
            WingsRewardBack.enabled = false;

            Lock.SetActive(true);

            // For example, Locked with UnlockCost 3 shows "-3" beside the wing icon. A cost of 0,
            // or the CannotUnlock state, hides both.
            int costUnlocking = (lowerAlpha == 1) ? Mission.UnlockCost : 0;
            if (costUnlocking > 0)
            {
                WingsUnlock.enabled = true;
                CostUnlockLabel.enabled = true;
                CostUnlockLabel.text = string.Format("-{0}", costUnlocking);
            }
            else
            {
                WingsUnlock.enabled = false;
                CostUnlockLabel.enabled = false;
            }
        }
        else // unlocked i.e. possible rewards
        {
            RewardLabel.enabled = true;
            WingsRewardFront.enabled = true;
            WingsRewardBack.enabled = true;

            bool allRewardsWon = true;
            int numTotalWings = 0;
            int numWingsWon = 0;

            for (int i = 0; i < Mission.Rewards.Length; ++i)
            {
                Mission.Reward reward = Mission.Rewards[i];
                int numWings = reward.GetNumWings();

                // Rewards with a negative wing count are skipped entirely: they add no wings and
                // do not clear allRewardsWon.
                if (numWings >= 0)
                {
                    numTotalWings += numWings;

                    if (reward.IsWon)
                    {
                        numWingsWon += numWings;
                    }
                    else
                    {
                        allRewardsWon = false;
                    }
                }
            }

            if (allRewardsWon)
            {
                // When every counted reward is won, the button shows "FULL" as long as the won
                // wings reach the total.
                RewardLabel.text = (numTotalWings <= numWingsWon) ? "FULL" : string.Format("+{0}", numTotalWings - numWingsWon);
                RewardLabel.color = menu.RewardWonColor;
                WingsRewardFront.fillAmount = 1f;
            }
            else
            {
                RewardLabel.text = string.Format("+{0}", numTotalWings - numWingsWon);
                RewardLabel.color = menu.RewardPendingColor;
                // For example, 2 of 5 wings won gives "+3" and a fill of 0.4.
                WingsRewardFront.fillAmount = (float)numWingsWon / numTotalWings;
            }
        }

        // Only CanGoNext lights the arrows.
        float arrowAlpha = (lockStatus == LockState.CanGoNext) ? EnabledArrowAlpha : DisabledAlpha;
        foreach (UISprite arrow in Arrows)
        {
            // An arrow already at 0.999 is treated as lit and left alone unless resetArrows is
            // set, so a lit arrow is not dimmed by later refreshes. The 0.999 value makes that
            // state distinct from a plain alpha of 1.
            if (resetArrows || (arrow.alpha != EnabledArrowAlpha))
            {
                arrow.alpha = arrowAlpha;
            }
        }
    }
    #endregion // Public methods

    #region Private data
    private UIButton bttn;
    #endregion // Private data
}
