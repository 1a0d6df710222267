/*
 * Shows the top times of a challenge in three fixed rows placed in the scene, with a reward amount
 * per row. Start finds the profile data and the three rows, and hides the scene object named
 * oobUILeaderboardChallengeEntry. GetChallengeTime then starts a leaderboard request whose
 * completion callback, PopulateLeaderboard, fills the rows. A reward id goes in as the request's
 * last argument, and PopulateLeaderboard treats its data argument as an int base id to which each
 * row adds its index. ClearDisplay resets the rows to placeholders before every fill.
 */
using UnityEngine;

public class oobUILeaderboardChallengeList : UIPanel 
{   
    // Inspector
    public bool      alwaysShowPlayer = false;
    public Color     playerHighlightColor;
    // In Challenge List we do not use an array of challenge list entrys like other leaderboards, we use one for indivudual entrys ONLY
    // this place in heirarchy has the player's challenge time and the two other player's leaderboard times as well.  
    GameObject playerOne;
    GameObject playerTwo;
    GameObject playerThree;
    PlayerProfileData ppd;

    // Final Once Created
    // Member Data
    public LeaderboardData leaderboardData;
    private int       lastRequestPageIndex = 0;

    // Member Functions
    public float topPositionX = 50.0f, topPositionY = 282.0f, lineSpacing = 80;
    /// <summary>
    /// This must stay at three or below because only three row objects exist; a larger value leaves
    /// curPlayerObj null in ClearDisplay and PopulateLeaderboard.
    /// </summary>
    private int   maxDisplayLines = 3;
    
    // Final Once Created
    // Public Functions
    public void Start()
    {
        ppd = GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>();
        if(ppd)
        {
            leaderboardData = ppd.leaderboardData;
        }
        GameObject entryGo = GameObject.Find("oobUILeaderboardChallengeEntry");
        if(entryGo)
        {
            entryGo.SetActive(false);
        }
        // The rows are found by hierarchy path, and these three are the only display targets, used
        // as rows 0, 1 and 2 below.
        playerOne = GameObject.Find("oobUIChallengeCompleted/Player1");
        playerTwo = GameObject.Find("oobUIChallengeCompleted/Player2");
        playerThree = GameObject.Find("oobUIChallengeCompleted/Player3");
    }

    public void GetChallengeTime(string ownerName, int rewardID)
    {
        StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
        lastRequestPageIndex = 0;
        // Start may not have run yet or may have found no data, so the profile data is fetched
        // here on demand.
        if(leaderboardData == null)
        {
            if(ppd == null)
            {
                ppd = GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>();
            }
            leaderboardData = ppd.leaderboardData;
        }
        
        gameObject.SetActive(true);
        // Asks for page 0 with maxDisplayLines entries and passes rewardID as the final argument;
        // PopulateLeaderboard unboxes its data argument as an int, so the callback needs that
        // value to be an int.
        StartCoroutine(leaderboardData.StartRequest(LeaderboardData.LeaderboardTableType.CHALLENGE, ownerName, lastRequestPageIndex, maxDisplayLines, 
            new LeaderboardData.RequestCompletedDelegate(PopulateLeaderboard), rewardID));
    }

    //Show the leaderboard page information
    private void PopulateLeaderboard(LeaderboardData.LeaderboardTimeList leaderboardTimeList, object data)
    {
        // Always clear them first
        ClearDisplay();

        if(leaderboardTimeList != null && leaderboardTimeList.times.Length > 0)
        {
            // The count is capped at three; for example, five returned times fill only rows 0 to
            // 2.
            int numToDisplay = leaderboardTimeList.times.Length;
            if (numToDisplay > maxDisplayLines){
                numToDisplay = maxDisplayLines;
            }
            
            // Set Names and times
            bool foundPlayer = false;
            for(int i = 0; i < numToDisplay; i++)
            {
                // Make sure we do not go to high on an index            
                LeaderboardData.LeaderboardTime t = leaderboardTimeList.times[i];

                if (leaderboardData.BelongsToPlayer(t))
                {
                    foundPlayer = true;
                }
                else if (alwaysShowPlayer && !foundPlayer && i == numToDisplay - 1)
                {
                    // When the player has not appeared by the last visible row, that row is
                    // swapped for the player's own entry found further down. Example: five times
                    // with the player at index 4 and alwaysShowPlayer on, row 2 shows the player's
                    // name and time, and its reward check uses the player's rank.
                    for (int j = i; j < leaderboardTimeList.times.Length; j++)
                    {
                        if(leaderboardData.BelongsToPlayer(leaderboardTimeList.times[j]))
                        {
                            t = leaderboardTimeList.times[j];
                            break;
                        }
                    }
                }


                if (i < leaderboardTimeList.times.Length)
                {
                    GameObject curPlayerObj = null;
                    if(i == 0)
                    {
                        curPlayerObj = playerOne;
                    }
                    else if(i == 1)
                    {
                        curPlayerObj = playerTwo;
                    }
                    else if(i == 2)
                    {
                        curPlayerObj = playerThree;
                    }

                    // Get the SpriteText objects for the data items.
                    Transform t_playerName = curPlayerObj.transform.FindChild("Label_PlayerName");
                    Transform t_rewardAmount = curPlayerObj.transform.FindChild("Label_RewardAmount");
                    Transform t_raceTime = curPlayerObj.transform.FindChild("Label_Time");

                    // Set the ui stuff
                    if (t_playerName)
                    {               
                        SpriteText t_playerSt = t_playerName.GetComponent<SpriteText>();
                        // The number comes from the row position, not the entry's rank, so a
                        // swapped-in player row still reads 3.
                        t_playerSt.TextRaw = (i+1) + ". " + t.name;
                    }

                    if (t_raceTime)
                    {
                        SpriteText t_raceTimeSt = (SpriteText) t_raceTime.GetComponent<SpriteText>();
                        t_raceTimeSt.TextRaw = SinglePlayer.RaceTimeToString(t.score, SinglePlayer.RaceTimeToStringPrecision.Hundredths, false);
                    }
                    
                    if (t_rewardAmount)
                    {
                        // Example: data 40 gives reward ids 40, 41 and 42 for rows 0, 1 and 2; the
                        // cast applies to data before the addition.
                        SetRewardForEntry(t_rewardAmount.GetComponent<SpriteText>(), ((int) data + i), t.rank); // Trust me... this math adds the index to the firstplacereward offset and gets the reward.
                    }
                }               
            }
        }
    }
    
    private void SetRewardForEntry(SpriteText rewardAmount, int rewardId, int rank)
    {
        // Entries ranked above 3, or a negative id, show 0 without a lookup; for example, rank 5
        // shows 0 whatever the id.
        if(rank > 3 || rewardId < 0)
        {
            rewardAmount.TextRaw = "0";
            return;
        }
        
        Upgrade reward = ppd.GetUpgrade(rewardId);
        bool foundReward = false;
        // The upgrade's purchase cost is shown as the reward, or 0 when the cost is zero or
        // negative.
        if(reward.purchaseCost > 0)
        {
            rewardAmount.TextRaw = reward.purchaseCost.ToString();
            foundReward = true;
            return;
        }
        
        if(!foundReward)
        {
            rewardAmount.TextRaw = "0";
        }
    }

    // Call this to clear out the display of the leaderbaord pages.
    public void ClearDisplay()
    {
        // Every row is reset to placeholder text, so rows that a short result leaves unfilled
        // don't keep names from an earlier request.
        for(int i = 0; i < maxDisplayLines; i++)
        {
            GameObject curPlayerObj = null;
            if(i == 0)
            {
                curPlayerObj = playerOne;
            }
            else if(i == 1)
            {
                curPlayerObj = playerTwo;
            }
            else if(i == 2)
            {
                curPlayerObj = playerThree;
            }
            
            // Get the SpriteText objects for the data items.
            Transform t_playerName = curPlayerObj.transform.FindChild("Label_PlayerName");
            Transform t_rewardAmount = curPlayerObj.transform.FindChild("Label_RewardAmount");
            Transform t_raceTime = curPlayerObj.transform.FindChild("Label_Time");
            
            // Set the ui stuff
            if (t_playerName)
            {               
                SpriteText t_playerSt = t_playerName.GetComponent<SpriteText>();
                t_playerSt.TextRaw = (i+1) + ". -------";
            }

            if (t_raceTime)
            {
                SpriteText t_raceTimeSt = (SpriteText) t_raceTime.GetComponent<SpriteText>();
                t_raceTimeSt.TextRaw = "00:00:00";
            }
            
            if (t_rewardAmount)
            {
                SpriteText awardAmt = (SpriteText) t_rewardAmount.GetComponent<SpriteText>();
                awardAmt.TextRaw = "0";
            }
        }
    }
}
