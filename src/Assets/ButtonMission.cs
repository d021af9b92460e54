/*
 * Fills a mission button in a list. On the first refresh it caches the button and writes the
 * mission code, the title (narrowed when long), and the aircraft label and icon. Every refresh
 * then sets colours and enabled state from the lock state, shows the lock overlay with its cost,
 * and writes the wing reward summary. The arrows light up as soon as any reward has been won.
 */
using UnityEngine;


public class ButtonMission : MonoBehaviour
{
    #region Colors
    const float EnabledAlpha = 1f;
    const float DisabledAlpha = 72f / 255;
    /// <summary>
    /// These are X scales for the title label; the smaller one is used for titles judged too long
    /// by the word-length checks below.
    /// </summary>
    const float DimXTextNormal = 19f;
    const float DimXTextShrink = 16f;
    /// <summary>
    /// The icon is scaled to this width, and its height follows the sprite's aspect ratio.
    /// </summary>
    const float WidthIconAircraft = 60f;

    static Color EnabledColor = Useful.ColorFromInt(252, 198, 64);
    static Color DisabledColor = Useful.ColorFromInt(59, 59, 59);
    static Color IncompleteColor = Useful.ColorFromInt(133, 103, 0);
    #endregion

    #region Public data
    public Mission Mission;

    [Space(5f)]
    public UILabel CodeLabel;
    public UILabel TitleLabel;

    [Space(5f)]
    public UILabel AircraftLabel;
    public UISprite AircraftIcon;

    [Space(5f)]
    public UILabel RewardLabel;
    public UISprite WingsRewardIcon;

    [Space(5f)]
    public GameObject Lock;
    public UISprite WingUnlock;
    public UILabel CostUnlockLabel;

    [Space(5f)]
    public UISprite[] Arrows;
    #endregion

    #region Publich methods
    public void RefreshStatus()
    {
        if (bttn == null)
        {
            bttn = GetComponent<UIButton>();
            CodeLabel.text = Mission.MissionCode;

            // A title keeps the normal width only if its length, counting one space per word, is
            // at most 24, its longest word is at most 10 letters, and its longest pair of adjacent
            // words is under 12 letters.
            const int diToText = 24;
            const int diWordOne = 10;
            const int diWordTwo = 12;

            string title = Mission.MissionTitle;
            string[] words = title.Split(Useful.SeparatorSpace, System.StringSplitOptions.RemoveEmptyEntries);
            int totLen = 0;
            int wLenOne = 0;
            int wLenTwo = 0;

            for (int i = 0, n = words.Length; i < n; ++i)
            {
                int wLen = words[i].Length;
                // The +1 counts a separating space per word, so "Alpha Bravo" gives 12.
                totLen += wLen + 1;

                if (wLenOne < wLen)
                {
                    wLenOne = wLen;
                }
                // Adjacent pairs are only checked for titles of three or more words; with one or
                // two words wLenTwo stays 0.
                if ((i > 0) && (n > 2))
                {
                    wLen += words[i - 1].Length;
                    if (wLenTwo < wLen)
                    {
                        wLenTwo = wLen;
                    }
                }
            }

            // For example, "Alpha Bravo Charlie" gives a total of 20, a longest word of 7 and
            // pairs of 10 and 12. Since 12 is not under 12, the title is shrunk to 16.
            float dimX = (totLen <= diToText) && (wLenOne <= diWordOne) && (wLenTwo < diWordTwo) ? DimXTextNormal : DimXTextShrink;
            Useful.ChangeTransformLocalScale(TitleLabel.transform, Useful.ElemName.X, dimX);

            TitleLabel.text = title;

            MissionsManager.PrefabData prefData = Mission.UserAircraftPrefab();
            // Empty prefab data leaves the aircraft label and icon as they are.
            if (!prefData.IsEmpty)
            {
                AircraftLabel.text = prefData.Name;
                AircraftLabel.color = prefData.DescriptionColor;
                AircraftIcon.spriteName = "Icon" + prefData.Name;

                // For example, an inner rect of 120x60 scales the icon to 60x30.
                Rect rect = AircraftIcon.GetAtlasSprite().inner;
                Useful.ChangeTransformLocalScale(AircraftIcon.transform, Useful.ElemName.XY, WidthIconAircraft, WidthIconAircraft * rect.height / rect.width);
            }
        }

        // Unlike the level button, any state other than Unlocked and CannotUnlock gets the lock
        // with its cost.
        int lowerAlpha = -1;
        bool rewardWon = false;
        LockState lockStatus = Mission.LockStatus;

        if (lockStatus == LockState.CannotUnlock)
        {
            bttn.isEnabled = false;
            CodeLabel.color = DisabledColor;
            TitleLabel.alpha = DisabledAlpha;
            AircraftLabel.alpha = DisabledAlpha;
            AircraftIcon.alpha = DisabledAlpha;

            if (Lock != null)
            {
                lowerAlpha = 0;
            }
        }
        else
        {
            bttn.isEnabled = true;
            CodeLabel.color = EnabledColor;
            TitleLabel.alpha = EnabledAlpha;
            AircraftLabel.alpha = EnabledAlpha;
            AircraftIcon.alpha = EnabledAlpha;

            if (Lock != null)
            {
                if (lockStatus == LockState.Unlocked)
                {
                    Lock.SetActive(false);
                }
                else
                {
                    lowerAlpha = 1;
                }
            }
        }


        // The reward summary below is still written while the lock is shown.
        if (lowerAlpha >= 0) // cannot be unlocked or has pending unlock wings
        {
            Lock.SetActive(true);

            int costUnlocking = (lowerAlpha == 1) ? Mission.UnlockCost : 0;
            if (costUnlocking > 0)
            {
                WingUnlock.enabled = true;
                CostUnlockLabel.enabled = true;
                CostUnlockLabel.text = string.Format("-{0}", costUnlocking);
            }
            else
            {
                WingUnlock.enabled = false;
                CostUnlockLabel.enabled = false;
            }
        }

        int numTotalWings = 0;
        int numWingsWon = 0;

        for (int i = 0; i < Mission.Rewards.Length; ++i)
        {
            Mission.Reward reward = Mission.Rewards[i];
            int numWings = reward.GetNumWings();

            // Rewards with a negative wing count are ignored.
            if (numWings >= 0)
            {
                numTotalWings += numWings;

                if (reward.IsWon)
                {
                    numWingsWon += numWings;
                    rewardWon = true;
                }
            }
        }

        // rewardWon means at least one reward was won, not all of them. For example, 2 of 5 wings
        // gives "+3" with a fill of 0.4, and 5 of 5 gives "FULL".
        if (rewardWon)
        {
            RewardLabel.color = EnabledColor;
            RewardLabel.text = (numTotalWings <= numWingsWon) ? "FULL" : string.Format("+{0}", numTotalWings - numWingsWon);
            WingsRewardIcon.fillAmount = (float)numWingsWon / numTotalWings;
        }
        else
        {
            // With nothing won, the label shows the whole total, such as "+5", and the icon is
            // empty.
            RewardLabel.color = IncompleteColor;
            RewardLabel.text = string.Format("+{0}", numTotalWings);
            WingsRewardIcon.fillAmount = 0f;
        }

        float arrowAlpha = rewardWon ? EnabledAlpha : DisabledAlpha;
        foreach(UISprite arrow in Arrows)
        {
            arrow.alpha = arrowAlpha;
        }
    }
    #endregion // Public methods

    #region Private data
    private UIButton bttn;
    #endregion // Private data
}
