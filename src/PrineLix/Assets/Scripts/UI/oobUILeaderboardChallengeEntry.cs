/*
 * Extends the racer entry row with a reward label and three reward icon buttons. The buttons are
 * disabled in Awake, after the base class has looked up its own labels.
 */
using UnityEngine;

//This class controls a single leaderboard entry, which consists of:
//a rank, picture, name, and time and rewards

public class oobUILeaderboardChallengeEntry : oobUILeaderboardRacerEntry
{
    private SpriteText  rewardText;
    public UIButton    coinRewardButton;
    public UIButton    xpRewardButton;
    public UIButton    ticketRewardButton;
     
     public string reward
     {
        set
        {
            // A null reward shows as blank text, and setting any reward also makes the label
            // visible.
            rewardText.Text = (value == null) ? string.Empty : value;
            rewardText.gameObject.active = true;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        rewardText      = transform.FindChild("Reward").GetComponent<SpriteText>();  
        coinRewardButton = transform.FindChild("RewardIcon1").GetComponent<UIButton>();
        xpRewardButton = transform.FindChild("RewardIcon2").GetComponent<UIButton>();
        ticketRewardButton = transform.FindChild("RewardIcon3").GetComponent<UIButton>();
        coinRewardButton.enabled = false;
        xpRewardButton.enabled = false;
        ticketRewardButton.enabled = false;
    }
}
