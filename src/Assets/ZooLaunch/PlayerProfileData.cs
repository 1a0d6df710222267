/*
 * Keeps the save-game side of the player profile: race win streaks, daily play streaks, goal
 * counts, vehicle use counts, owned-vehicle checks and crew lists kept per Facebook user. Streak
 * and goal changes are also sent as achievement progress and leaderboard scores through
 * GameCenterSingleton. Vehicle, crew, full-game and paywall changes set the save game's dirty
 * flag, and most of them set it only when something really changed. The file also declares the
 * classes that JSON server responses are parsed into, and the Vehicle, Upgrade and UnlockedUpgrade
 * records whose helpers work out costs, purchase state and expiry. A coroutine adds a messaging
 * component and waits for the primary user before handing it that user.
 */
#define OOB_PROD

#define USE_PUBNUB
#define PLAY_WITH_DEBUG_INFO

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JsonFx.Json;
using System.Xml.Serialization;

public partial class PlayerProfileData : MonoBehaviour
{
    public delegate void PostChallengeCallback();

	public delegate void ReturnRequestTicket();

    #region Nested SaveGame

    protected partial class PlayerProfileDataSavegame
    {
        /// <summary>
        /// Marks the last race as won and adds one to the win streak, then sends the new streak as
        /// progress toward the 5, 25 and 50 win targets and as the streak leaderboard score. It
        /// does not set the dirty flag.
        /// </summary>
        public void IncrementNumConsecutiveRaces ()
        {
            currentPlayer.wonLastRace = true;
            currentPlayer.numConsecutiveWins += 1;

			GameCenterSingleton.Instance.ReportAchievementProgress("winconsec_5", (double)currentPlayer.numConsecutiveWins, 5, true);
			// The last argument is true for the 5-win target every time, but for the 25 and 50
			// targets it turns true only once the streak passes the target below, so a streak of 6
			// passes true for 25 and false for 50.
			GameCenterSingleton.Instance.ReportAchievementProgress("winconsec_25", (double)currentPlayer.numConsecutiveWins, 25, currentPlayer.numConsecutiveWins > 5);
			GameCenterSingleton.Instance.ReportAchievementProgress("winconsec_50", (double)currentPlayer.numConsecutiveWins, 50, currentPlayer.numConsecutiveWins > 25);
			GameCenterSingleton.Instance.ReportLeaderboardScore("race_wins_consec",currentPlayer.numConsecutiveWins);

        }
        
        /// <summary>
        /// Clears the win streak and sends zero for all three streak achievements and the streak
        /// leaderboard. Like the increment, it leaves the dirty flag alone.
        /// </summary>
        public void ResetNumConsecutiveRaces()
        {
            currentPlayer.wonLastRace = false;
            currentPlayer.numConsecutiveWins = 0;

			GameCenterSingleton.Instance.ReportAchievementProgress("winconsec_5", 0, 0, false);
			GameCenterSingleton.Instance.ReportAchievementProgress("winconsec_25", 0, 0, false);
			GameCenterSingleton.Instance.ReportAchievementProgress("winconsec_50", 0, 0, false);
			GameCenterSingleton.Instance.ReportLeaderboardScore("race_wins_consec",0);
        }

        /// <summary>
        /// Counts distinct days played in a row by comparing whole days since the streak start with
        /// the current count. The first call of a new streak sets the start to today and the count
        /// to 1.
        /// </summary>
        public void IncrementNumConsecutiveDaysPlayed()
        {
            //if first time, then set start data to today.
            Debug.Log("IncrementNumConsecutiveDaysPlayed");
            if (currentPlayer.numConsecutiveDaysPlayed == 0)
            {
                Debug.Log("numConsecutiveDaysPlayed == 0");
                currentPlayer.playedStreakDateStart = System.DateTime.Today;
                currentPlayer.numConsecutiveDaysPlayed = 1;

				GameCenterSingleton.Instance.ReportAchievementProgress("consecdays_3", currentPlayer.numConsecutiveDaysPlayed, 3, false);
				GameCenterSingleton.Instance.ReportLeaderboardScore("consecdays", currentPlayer.numConsecutiveDaysPlayed);
            }
            else
            {
                
                DateTime startDate = currentPlayer.playedStreakDateStart;
                startDate.Subtract(startDate.TimeOfDay);
                Debug.Log("start date was : " + startDate);
                
                Debug.Log("Today is : " + System.DateTime.Today);
                
                // Both dates sit at midnight when the start came from DateTime.Today, so Days is
                // the whole number of calendar days since the streak began.
                TimeSpan distBetweenDate = System.DateTime.Today.Subtract(startDate);
                
                
                Debug.Log("distBetweenDate is : " + distBetweenDate);
                
                Debug.Log("numConsecutiveDaysplayed == " + currentPlayer.numConsecutiveDaysPlayed + 
                          "distbetweenData.Days == " + distBetweenDate.Days);
               
                // Worked example: the streak starts Monday with count 1. On Tuesday Days is 1,
                // which matches, so the count becomes 2. A second launch on Tuesday gives Days 1,
                // which is less than 2, so nothing changes. On Friday Days is 4, which is more
                // than 2, so the streak restarts.
                if (distBetweenDate.Days == currentPlayer.numConsecutiveDaysPlayed)
                {
                    Debug.Log("increase days played!!!");
                    currentPlayer.numConsecutiveDaysPlayed += 1;

					GameCenterSingleton.Instance.ReportAchievementProgress("consecdays_3", currentPlayer.numConsecutiveDaysPlayed, 3, false);
					GameCenterSingleton.Instance.ReportAchievementProgress("consecdays_7", currentPlayer.numConsecutiveDaysPlayed, 7, false);
					GameCenterSingleton.Instance.ReportAchievementProgress("consecdays_20", currentPlayer.numConsecutiveDaysPlayed, 20, false);
					GameCenterSingleton.Instance.ReportLeaderboardScore("consecdays", currentPlayer.numConsecutiveDaysPlayed);
                }
                else if(distBetweenDate.Days > currentPlayer.numConsecutiveDaysPlayed)
                {
                    // A gap of more than one day restarts the streak at 1 from today. Achievement
                    // progress is cleared to zero, but the leaderboard gets 1 because today
                    // counts.
                    Debug.Log("RESET DAYS PLAYED");
                    currentPlayer.numConsecutiveDaysPlayed = 1;
                    currentPlayer.playedStreakDateStart = System.DateTime.Today;

					GameCenterSingleton.Instance.ReportAchievementProgress("consecdays_3", 0, 0, false);
					GameCenterSingleton.Instance.ReportAchievementProgress("consecdays_7", 0, 0, false);
					GameCenterSingleton.Instance.ReportAchievementProgress("consecdays_20", 0, 0, false);
					GameCenterSingleton.Instance.ReportLeaderboardScore("consecdays",1);
                    
                }
            }
        }

        /// <summary>
        /// Sends the goal total as progress toward the Trickster unlock, the Speedster unlock and
        /// the all-goals total, which are constants on PlayerProfileData, and as the goals
        /// leaderboard score. The total is passed in and is not stored here.
        /// </summary>
        public void IncrementNumGoalsCompleted(int goalsCompleted)
        {
			GameCenterSingleton.Instance.ReportAchievementProgress("goals_unlockTrickster", (double)goalsCompleted, (double)PlayerProfileData.kTricksterUnlock, false);
            
			GameCenterSingleton.Instance.ReportAchievementProgress("goals_unlockedSpeedster", (double)goalsCompleted, (double)PlayerProfileData.kSpeedsterUnlock, false);
            
			GameCenterSingleton.Instance.ReportAchievementProgress("goals_completeAll", (double)goalsCompleted, (double)PlayerProfileData.kTotalGoalsInGame, false);

			GameCenterSingleton.Instance.ReportLeaderboardScore("goals",goalsCompleted);
        }

        /// <summary>
        /// Gives back 0 when there is no use-count table or the name has no entry, because
        /// TryGetValue leaves the out value at its default when the key is missing.
        /// </summary>
        public int GetVehicleUseCount (string vehicleName)
        {
            int numUses = 0;
            if (playerVehicleUseCounts != null)
            {
                playerVehicleUseCounts.TryGetValue(vehicleName, out numUses);
            }

            return numUses;
        }

        /// <summary>
        /// Adds one use for the vehicle and creates the entry with 1 on first use. When the table
        /// is null, nothing is recorded and dirty stays unset.
        /// </summary>
        public void IncrementVehicleUseCounts (string vehicleName)
        {
            // Get the number of times the player has used the vehicle
            int numUses = 0;
            if (playerVehicleUseCounts != null)
            {
                if (playerVehicleUseCounts.TryGetValue(vehicleName, out numUses))
                {
                    // Yeah, we've got the current value, now just increment it
                    playerVehicleUseCounts[vehicleName] = numUses + 1;
                }
                else
                {
                    // No current value, so add one to the dictionary
                    playerVehicleUseCounts.Add(vehicleName, 1);
                }
                dirty = true;
            }
        }

        /// <summary>
        /// Drops every owned vehicle whose id is not a key in the given upgrade map, so vehicle ids
        /// are matched against upgrade ids.
        /// </summary>
        public void VerifyVehiclesInUpgradeList(Dictionary<int, Upgrade> upgrades2)
        {
            playerVehicles.RemoveAll(c => !upgrades2.ContainsKey(c.id));
        }

        /// <summary>
        /// Prunes the owned vehicles first and then makes sure the selected vehicle is still one of
        /// them. If it is still owned, the method returns early and dirty is not set.
        /// </summary>
        public void VerifyPlayerCurrentVehicle(Dictionary<int, Upgrade> upgrades2)
        {
            VerifyVehiclesInUpgradeList(upgrades2);

            int currentVehicleId = currentPlayer.currentVehicle;
            foreach (CarConfig vehicle in playerVehicles)
            {
                if (vehicle.id == currentVehicleId)
                {
                    return;
                }
            }

            // Falls back to the first vehicle left, or to -1 when none remain. The caller must
            // handle -1, meaning no vehicle is selected.
            if (playerVehicles.Count > 0)
            {
                currentPlayer.currentVehicle = playerVehicles[0].id;
            }
            else
            {
                currentPlayer.currentVehicle = -1;
            }
            dirty = true;
        }

        public void GivePlayerFullGame()
        {
            currentPlayer.hasFullGame = true;
            dirty = true;
        }

        public void IncrementNumPaywallViews()
        {
            ++currentPlayer.numPaywallViews;
            dirty = true;
        }

        // adds a friend id to the user's crew.
        public void AddCrewMember (string ourFacebookId, string crewFacebookId)
        {
            // Crew lists are kept per Facebook user id, so one save can hold crews for several
            // accounts. A missing list is created here, a friend already present is ignored, and
            // dirty is set only when an id is really added.
            FacebookUserFriendIdList friendsListForFacebookUser = facebookCrewMembers.Find( v=> v.userId.Equals( ourFacebookId ) );
            if( friendsListForFacebookUser == null)
            {
                friendsListForFacebookUser = new FacebookUserFriendIdList();
                friendsListForFacebookUser.userId = ourFacebookId;
                friendsListForFacebookUser.Add( crewFacebookId );
                facebookCrewMembers.Add( friendsListForFacebookUser );
                
                dirty = true;
            }else if(!friendsListForFacebookUser.Contains(crewFacebookId))
            {
                friendsListForFacebookUser.Add( crewFacebookId );
                dirty = true;
            }
        }
        
        /// <summary>
        /// Gives the size of the largest crew across all stored Facebook users, not the crew of the
        /// current user, and 0 when there are no lists.
        /// </summary>
        public int CountMostCrewMembers()
        {
            int count = 0;
            foreach( FacebookUserFriendIdList list in facebookCrewMembers )
            { 
                if(list.Count > count)
                count = list.Count;
            }
            
            return count;
        }
        
		/// <summary>
		/// Gives back null when the list or the id is null, or when this user has no crew yet, so
		/// callers must check for null before using the result.
		/// </summary>
		public List<string> GetCrewMembers(string ourFacebookId)
		{
			if( facebookCrewMembers != null && ourFacebookId != null)
			{
				FacebookUserFriendIdList list = facebookCrewMembers.Find( v=> v.userId.Equals( ourFacebookId ) );
				if(list != null)
					return list.friendIds;
			}
            
			return null;
		}
        
        /// <summary>
        /// Records the largest crew size seen, using the same count as CountMostCrewMembers, and
        /// marks the save dirty only when that number has changed.
        /// </summary>
        public void UpdateLastCrewUnlockCount()
        {
            int numCrew = CountMostCrewMembers();
            if (lastCrewUnlockCount != numCrew)
            {
                lastCrewUnlockCount = numCrew;
                dirty = true;
            }
        }

        /// <summary>
        /// Replaces the crew lists with an empty list when any exist, which clears the crews of
        /// every stored user, not just the current one.
        /// </summary>
        public void ResetCrewMembersDebug()
        {
            if (facebookCrewMembers.Count > 0)
            {
                facebookCrewMembers = new List<FacebookUserFriendIdList>();
                dirty = true;
            }
        }
    }

    #endregion Nested SaveGame

    #region Response Objects

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    private class ResponseArray
    {
        /// <summary>
        /// Each request returns an array of responses along with an optional error object parsed
        /// from the same JSON.
        /// </summary>
        public PlayerProfileData.Response[] responses;
        public ResponseError error;
    }

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class ResponseArrayGeneric<TResponse>
    {
        public TResponse[] responses;
        public ResponseError error;
    }

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    private class Response
    {
        public PlayerData PrivatePlayer;
        public ChallengeDataStartup ChallengeDataStartup; // only load some of the response data at startup
        public VehicleList PlayerVehicles;
        public VehicleUseArray VehicleUse;
        public UpgradeList Upgrades;
        public UnlockedUpgradeList UnlockedUpgrades;
        public ChallengeDataList CompletedChallenges;
        public DailyRewardData DailyReward;
        public SpinWheelData DailySpin;
        public InviteRewardData InviteReward;         
        public ExperienceLevelDataList Experiences;
        public CreateChallenge CreateChallenge;
        public RaceTimeData RaceTime;
        public RaceStartData RaceStart;
        public DonateTicketsData DonateTickets;
        public LikedData Liked;
        public MessageDataList Messages;
        public ProxyData Proxy;
    }

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    private class VehicleList
    {
        public Vehicle[] vehicles;
    }

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    private class VehicleUseArray
    {
        public VehicleUseData[] vehicles;

        public class VehicleUseData
        {
            public int numUses;
            public string name;
            public int rank;
        }
    }

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    private class UpgradeList
    {
        public Upgrade[] upgrades;
    }

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    private class UnlockedUpgradeList
    {
        public UnlockedUpgrade[] upgrades;
    }

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    private class UnlockResponseArray
    {
        public UnlockResponse[] responses;
        public ResponseError error;
    }

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    private class UnlockResponse
    {
        public int upgradeId;
        public bool success;
    }

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    private class ReplenishResponseArray
    {
        public ReplenishFirstTimeResponse[] responses;
        public ResponseError error;
    }

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    private class ReplenishFirstTimeResponse
    {
        public UnlockResponse ReplenishTicketsFirstTime;
    }

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    private class FriendsWhoPlayResponseArray
    {
        public FriendsWhoPlayResponse[] responses;
        public ResponseError error;
    }

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    private class FriendsWhoPlayResponse
    {
        public string friendsWhoPlay;
        public string friendsWhoPlayRecently;
    }

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class DonateTicketsData
    {
        public int tickets;
        public string sender;
        public string receiver;
    }

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public enum MessageType
    {
        /// <summary>
        /// The values that follow count up from 0, so TOOLTIP is 1 and STARTUP_NEWS_POPUP is 2;
        /// these are the numbers that appear in message JSON.
        /// </summary>
        NEWS_SCROLL = 0,
        TOOLTIP,
        STARTUP_NEWS_POPUP
    }

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class MessageData
    {
        public MessageType messageType;

        public string text;
        public string image;
        public string title;
    }

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class MessageDataList
    {
        public MessageData[] Messages;
    }

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class ProxyData
    {
        public string ip;
    }

    #endregion Response Objects

    #region Messaging

    /// <summary>
    /// This is an iterator, so it runs only when started as a coroutine. The messaging component is
    /// added the first time only and reused after that.
    /// </summary>
    private IEnumerator SetupPlayerMessaging(string userId = null, string accessToken = null)
    {
        if (messaging == null)
        {
            messaging = gameObject.AddComponent<NetworkPlayerMessaging>();
        }

        // With no user given, it waits one frame at a time until PrimaryUserId is set and then
        // uses the primary user's JSON-encoded access token. A user passed in with no token keeps
        // a null token.
        if (userId == null)
        {
            // wait until the primary user is known
            while (string.IsNullOrEmpty(PrimaryUserId))
            {
                Logger.AddMessage("SetupPlayerMessaging: Waiting for facebookUser to be set!", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
                yield return null;
            }

            userId = PrimaryUserId;
            accessToken = PrimaryAccessTokenJsonEncoded;
        }

        // The subscription is logged only outside the production environment, so the user id does
        // not appear in production logs.
        if (OOB.environment != OOB.Environment.PROD)
        {
            Logger.AddMessage("SetupPlayerMessaging: subscribing to incoming private channel with id " + userId, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
        }

        // Hands the user, token, this profile and the PubNub subscribe key to the messaging
        // component.
        messaging.SetUser(userId, accessToken, this, PlayerProfileData.oobmsgPubnubSubKey);
    }

    #endregion Messaging

    #region Delegates & Events

    public delegate void FriendsListChangedHandler();
    public delegate void RaceStartedDelegate(RaceStartData startData);
    public delegate void RequestFriendsWhoPlayGameResponseDelegate (string friendsWhoOwnGame, string error);
    public delegate void DonateTicketsDelegate(DonateTicketsData donateTicketsData);

    #endregion Delegates & Events
}

[System.Reflection.ObfuscationAttribute(Exclude = true)]
public class Vehicle
{
    /// <summary>
    /// Vehicle appearance as stored by the server: the id plus integer indices for colors, stripe,
    /// decal and paint finish.
    /// </summary>
    public int id;
    public int colorPrimary;
    public int colorSecondary;
    public int stripe;
    public int colorStripe;
    public int decal;
    public int colorDecal;
    public int paintFinish;
}

[System.Reflection.ObfuscationAttribute(Exclude = true)]
public class Upgrade
{
    public string name;
    public string description;
    public string assetName;
    public int id;
    public eUpgradeType type;
    public int prerequisiteId;

    /// <summary>
    /// JsonFx checks the named Has property to decide whether to write this field, so a zero cost
    /// or a false flag is left out of the JSON output.
    /// </summary>
    [JsonSpecifiedProperty("HasUnlockCost")]
    public int unlockCost;

    [JsonSpecifiedProperty("HasPurchaseCost")]
    public int purchaseCost;

    [JsonSpecifiedProperty("HasHardCashCost")]
    public int hardCashCost;

    [JsonSpecifiedProperty("HasTicketCost")]
    public int ticketCost;

    public int vehicleId;

    [JsonSpecifiedProperty("HasLifespan")]
    public int lifespan;

    [JsonSpecifiedProperty("HasNewer")]
    public bool newer;

    [JsonSpecifiedProperty("HasCreationTime")]
    public long creationTime;

    [JsonSpecifiedProperty("HasRfg")]
    public bool rfg;

    [JsonSpecifiedProperty("HasInviteCost")]
    public int inviteCost;

    [JsonSpecifiedProperty("HasGoalCost")]
    public int goalCost;

    #region Helpers

    /// <summary>
    /// Each Has helper treats zero or false as not set. That is also why a real cost of 0 cannot be
    /// told apart from a missing cost.
    /// </summary>
    [JsonIgnore]
    public bool HasUnlockCost
    {
        get
        {
            return unlockCost != 0;
        }
    }

    [JsonIgnore]
    public bool HasPurchaseCost
    {
        get
        {
            return purchaseCost != 0;
        }
    }

    [JsonIgnore]
    public bool HasHardCashCost
    {
        get
        {
            return hardCashCost != 0;
        }
    }

    [JsonIgnore]
    public bool HasTicketCost
    {
        get
        {
            return ticketCost != 0;
        }
    }

    [JsonIgnore]
    public bool HasLifespan
    {
        get
        {
            return lifespan != 0;
        }
    }

    [JsonIgnore]
    public bool HasNewer
    {
        get
        {
            return newer;
        }
    }

    [JsonIgnore]
    public bool HasCreationTime
    {
        get
        {
            return creationTime != 0;
        }
    }

    [JsonIgnore]
    public bool HasRfg
    {
        get
        {
            return rfg;
        }
    }

    [JsonIgnore]
    public bool HasInviteCost
    {
        get
        {
            return inviteCost != 0;
        }
    }

    [JsonIgnore]
    public bool HasGoalCost
    {
        get
        {
            return goalCost != 0;
        }
    }

    #endregion Helpers
}

[System.Reflection.ObfuscationAttribute(Exclude = true)]
public class UnlockedUpgrade
{
    public int id;
    public int vehicleId;
    public bool isPurchased;

    [JsonSpecifiedProperty("HasTimeExpiration")]
    public int expiresIn;

    [JsonSpecifiedProperty("HasExpirationRaceCount")]
    public int expirationRaceCount;

    /// <summary>
    /// Left out of JSON in both directions, so it is null after parsing until something sets it.
    /// </summary>
    [JsonIgnore]
    public Upgrade upgrade;

    #region Helpers

    [JsonIgnore]
    public bool HasExpirationRaceCount
    {
        get
        {
            return expirationRaceCount != 0;
        }
    }

    /// <summary>
    /// A negative race count means the race allowance is used up, so the upgrade no longer counts
    /// as purchased even when isPurchased is true.
    /// </summary>
    public bool IsPurchased()
    {
        return isPurchased && expirationRaceCount >= 0;
    }

    /// <summary>
    /// Purchased with neither a time limit nor a race limit, for example expiresIn 0 and
    /// expirationRaceCount 0.
    /// </summary>
    public bool IsPurchasedForever()
    {
        return isPurchased && expiresIn == 0 && expirationRaceCount == 0;
    }

    /// <summary>
    /// Makes the same test as HasExpirationRaceCount, but as a method, so JSON does not treat it as
    /// a property.
    /// </summary>
    public bool HasRaceExpiration()
    {
        return expirationRaceCount != 0;
    }

    [JsonIgnore]
    public bool HasTimeExpiration
    {
        get
        {
            return expiresIn != 0;
        }
    }

    /// <summary>
    /// True while races remain or while a time limit still has seconds left. A record with no
    /// limits gives -1 seconds, so it returns false.
    /// </summary>
    public bool WillExpire()
    {
        return expirationRaceCount > 0 || CalculateSecondsUntilExpiration() > 0;
    }

    /// <summary>
    /// Expired when the race count has gone negative or a time limit has reached zero. A record
    /// with no time limit gives -1 and so never expires by time.
    /// </summary>
    public bool HasExpired()
    {
        return expirationRaceCount < 0 || CalculateSecondsUntilExpiration() == 0;
    }

    /// <summary>
    /// expiresIn is read as a point in seconds since the app started, measured against
    /// Time.realtimeSinceStartup. For example, expiresIn 600 at 450 seconds gives 150, and at 700
    /// seconds the result is held at 0.
    /// </summary>
    public int CalculateSecondsUntilExpiration()
    {
        if (expiresIn > 0)
        {
            int ret = expiresIn - (int)Time.realtimeSinceStartup;
            if (ret < 0)
            {
                ret = 0;
            }
            return ret;
        }
        
        // -1 means there is no time limit, which keeps it apart from 0, meaning the time is up.
        return -1;
    }

    #endregion Helpers
}
