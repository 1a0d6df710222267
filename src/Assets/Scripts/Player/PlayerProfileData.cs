/*
 * Holds the player profile's configuration and state: service endpoints and build flags as
 * constants, login identities and tokens, friend and reward data, and a set of properties that
 * read and write through to a single savegame object. Every savegame-backed setter assigns the
 * value and then sets savegame.dirty, so the flag records that unsaved changes exist. The savegame
 * field must be assigned before any of these properties or helpers run, or they throw a
 * NullReferenceException. The one-shot reward and challenge collections are cleared by setting
 * them to null, so readers must check for null.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using MiniJSON;


public partial class PlayerProfileData : MonoBehaviour
{

    private const string oobdataUrl_steamios = "https://game-server.example/oobdata/";
    private const string oobmsgUrl_steamios = "https://game-server.example/oobmsg/";
    private const string oobGraphUrl_steamios = null;
    private const string oobStorageUrl_steamios = "https://game-storage.example/";
    private const string oobUploadUrl_steamios = "http://game-upload.example/";
    private const string oobNetworkGameName_steamios = "tg_carnage_stios";
    private const string oobNetworkGameNameShort_steamios = "cs";
    private const string oobmsgPubnubSubKey_steamios = "PUBNUB_SUBSCRIBE_KEY";
    private const string oobFacebookAppId_steamios = "FACEBOOK_APP_ID";

    /// <summary>
    /// Because these are const, their values are compiled into every use site, and branches on the
    /// bool constants are fixed at build time.
    /// </summary>
    private const int kLevelUpCashReward = 50;
    public const int kTricksterUnlock = 32;
    public const int kSpeedsterUnlock = 66;
    public const int kUpgrades1Unlock = 36;
    public const int kUpgrades2Unlock = 56;
    public const int kTotalGoalsInGame = 105;
    public const string oobAppleStoreId = "APPLE_STORE_ID";
    public const bool touchScreen = false;
    public const bool compressedAssetBundles = true;
    public const bool inAppPurchases = false;

    /// <summary>
    /// A frame count and a cooldown, in the units their names give, for savegame writes;
    /// saveDirtyFameCount and lastSaveTime further down hold the matching running values.
    /// </summary>
    private const int SAVEGAME_WRITE_WAIT_DIRTY_FRAMES = 5;
    private const float SAVEGAME_WRITE_COOLDOWN = 10f;

    /// <summary>
    /// These static endpoint and key fields are shared by every instance and stay null until
    /// assigned; only the _steamios constants above carry values here.
    /// </summary>
    private static string oobdataUrl;

    private static string oobmsgUrl;

    private static string oobmsgPubnubSubKey;

    public static string oobFacebookAppId;
    public static string oobGraphUrl;
    public static string oobStorageUrl;
    public static string oobUploadUrl;
    
    protected static string oobNetworkGameNameBaseQuickMatch;
    protected static string oobNetworkGameNameBaseFriendsMatch;
    public static string oobNetworkGameNameQuickMatch;
    public static string oobNetworkGameNameFriendsMatch;

    /// <summary>
    /// Public static flags act as process-wide switches: a change made through one instance is seen
    /// by all instances.
    /// </summary>
    public static bool mobile = false;

    public static bool requireTickets;

    public static bool canInviteOfflineFriends = false;

    public bool kongregate;

    public static bool steam = true;
    public static bool useSavefile = true;
    public static bool usePrimaryUserIdForPubNubMatchInvites = true;

    private bool SendSecondaryUserIdToServer;

    /// <summary>
    /// Each event field is null while it has no subscribers.
    /// </summary>
    public event FriendsListChangedHandler AllFriendsChanged;
    public event FriendsListChangedHandler AppFriendsChanged;
    public event FriendsListChangedHandler CrewChanged;

    //OOB Login Data
    public string PrimaryUserId { get; protected set; }
    public string SecondaryUserId { get; protected set; }

    //OOB Login Data
    private string _PrimaryAccessToken;
    public string PrimaryAccessToken
    {
        get { return _PrimaryAccessToken; }
        // Assigning the token also refreshes the JSON-encoded copy, so the two never drift.
        // MiniJSON wraps a string in quotes and escapes it, so the encoded form can be placed
        // straight into JSON text.
        protected set
        {
            _PrimaryAccessToken = value;
            PrimaryAccessTokenJsonEncoded = MiniJSON.Json.Serialize(value);
        }
    }
    protected string PrimaryAccessTokenJsonEncoded { get; set; }

    public string SecondaryAccessToken { get; protected set; }
    public string PrimaryUserName { get; protected set; }
    public string SecondaryUserName { get; protected set; }

    public PlayerFacebookFriendList facebookAppFriends { get; protected set; }
    public PlayerFacebookFriendList facebookAllFriends { get; protected set; }
    public System.Collections.Generic.List<FacebookAppRequest> facebookAppRequests { get; protected set; }
    public PlayerFacebookFriendList crewAcceptedRequestFriends { get; protected set; }
    public PlayerFacebookFriendList crewInviteRequestFriends { get; protected set; }
    public PlayerFacebookFriendList facebookCrew { get; protected set; }
    public bool crewBonusRequestRunning { get; private set; }
    public string facebookCurrencyName { get; protected set; }
    public float facebookCurrencyExchangeInv { get; protected set; }
    public int facebookCurrencyOffset { get; protected set; }

    private string savegameFilename = "savegame.dat";
    public bool debugTickets = true;
    public System.Collections.Generic.Dictionary<string, string> pageParams = null;
    private bool notificationDeviceTokenUpdated = false;

    /// <summary>
    /// Reads straight from the savegame and has no setter, unlike the protected currentPlayer
    /// below.
    /// </summary>
    public Player CurrentPlayer
    {
        get {return savegame.currentPlayer;}
    }

    /// <summary>
    /// The setter swaps in a whole new list and marks the savegame dirty. Editing the returned list
    /// in place does not set the dirty flag.
    /// </summary>
    protected System.Collections.Generic.List<CarConfig> playerVehicles 
    {
        get
        {
            return savegame.playerVehicles;
        }
        private set
        {
            savegame.playerVehicles = value;
            savegame.dirty = true;
        }
    }
    protected System.Collections.Generic.Dictionary<string, int> playerVehicleUseCounts
    {
        get { return savegame.playerVehicleUseCounts; }
        private set
        {
            savegame.playerVehicleUseCounts = value;
            savegame.dirty = true;
        }
    }
    protected PlayerData currentPlayer
    {
        get { return savegame.currentPlayer; }
        private set
        {
            savegame.currentPlayer = value;
            savegame.dirty = true;
        }
    }
    protected System.Collections.Generic.List<UnlockedUpgrade> unlockedUpgrades
    {
        get { return savegame.unlockedUpgrades; }
        private set
        {
            savegame.unlockedUpgrades = value;
            savegame.dirty = true;
        }
    }

    /// <summary>
    /// These flags live in the savegame, so they persist with it. Each setter marks the savegame
    /// dirty even when the new value equals the old one.
    /// </summary>
    public bool hasGoneToGarage
    {
        get { return savegame.hasGoneToGarage; }
        set
        {
            savegame.hasGoneToGarage = value;
            savegame.dirty = true;
        }
    }
    public bool hasGoneToSinglePlayer
    {
        get { return savegame.hasGoneToSinglePlayer; }
        set
        {
            savegame.hasGoneToSinglePlayer = value;
            savegame.dirty = true;
        }
    }
    public bool hasGoneToTutorial
    {
        get { return savegame.hasGoneToTutorial; }
        set
        {
            savegame.hasGoneToTutorial = value;
            savegame.dirty = true;
        }
    }
    public bool hasGoneToMultiplayer
    {
        get { return savegame.hasGoneToMultiplayer; }
        set
        {
            savegame.hasGoneToMultiplayer = value;
            savegame.dirty = true;
        }
    }
    public bool hasGoneToTimeTrial
    {
        get { return savegame.hasGoneToTimeTrial; }
        set
        {
            savegame.hasGoneToTimeTrial = value;
            savegame.dirty = true;
        }
    }
    public bool hasGoneToUpgradeShop
    {
        get { return savegame.hasGoneToUpgradeShop; }
        set
        {
            savegame.hasGoneToUpgradeShop = value;
            savegame.dirty = true;
        }
    }
    public bool hasGoneToCustomizeShop
    {
        get { return savegame.hasGoneToCustomizeShop; }
        set
        {
            savegame.hasGoneToCustomizeShop = value;
            savegame.dirty = true;
        }
    }
    public bool hasGoneToWeaponShop
    {
        get { return savegame.hasGoneToWeaponShop; }
        set
        {
            savegame.hasGoneToWeaponShop = value;
            savegame.dirty = true;
        }
    }
    /// <summary>
    /// Changes persist through the savegame, like the flags above.
    /// </summary>
    public int lastShownGoalUnlock
    {
        get { return savegame.lastShownGoalUnlock; }
        set
        {
            savegame.lastShownGoalUnlock = value;
            savegame.dirty = true;
        }
    }
    public bool hasGoneToFriendsList
    {
        get { return savegame.hasGoneToFriendsList; }
        set
        {
            savegame.hasGoneToFriendsList = value;
            savegame.dirty = true;
        }
    }

    /// <summary>
    /// Adds the id only if it is not already present, so duplicates are ignored. The dirty flag is
    /// set only when the list actually changes; repeating an id does not set it.
    /// </summary>
    public void AddPaywallFriendInvited( string friendFacebookId )
    {
        if ( !savegame.paywallFriendsInvited.Contains( friendFacebookId ) )
        {
            savegame.paywallFriendsInvited.Add( friendFacebookId );
            savegame.dirty = true;
        }
    }
    /// <summary>
    /// Returns the savegame's own list rather than a copy, and changes made through it do not mark
    /// the savegame dirty.
    /// </summary>
    public List<string> GetPaywallFriendsInvited()
    {
        return savegame.paywallFriendsInvited;
    }
    /// <summary>
    /// Starts empty rather than null, so lookups work before anything has been recorded.
    /// </summary>
    private Dictionary<string, string> seenFriendRequests = new Dictionary<string, string>();

    /// <summary>
    /// NonSerialized keeps these public fields out of Unity's serialization, so they are not saved
    /// with the scene and not shown in the inspector.
    /// </summary>
    [NonSerialized]
    public bool isDataReady = false;
    [NonSerialized]
    public NetworkPlayerMessaging messaging;
    private int saveDirtyFameCount; // how many frames object has been dirty without a save
    private float lastSaveTime;

    private ChallengeDataStartup startupChallengeData;

    public ChallengeDataStartup StartupChallengeData
    {
        get { return startupChallengeData; }
    }

    public System.Collections.Generic.List<ChallengeData> completedChallenges { get; protected set; }

    /// <summary>
    /// Setting this to null, rather than emptying it, is how consumers mark the results as handled.
    /// A later reader sees null until the property is assigned again, and the same holds for the
    /// Clear methods below.
    /// </summary>
    public void ClearCompletedChallenges()
    {
        completedChallenges = null;
    }

    public System.Collections.Generic.List<Upgrade> dailyReward { get; protected set; }

    public void ClearDailyRewards()
    {
        dailyReward = null;
    }

    public SpinWheelData dailySpin { get; protected set; }

    public void ClearDailySpin()
    {
        dailySpin = null;
    }


    public System.Collections.Generic.List<string> inviteRewardJoinedFriends { get; protected set; }

    public void ClearInviteRewardJoinedFriends()
    {
        inviteRewardJoinedFriends = null;
    }

    public System.Collections.Generic.List<ExperienceLevelData> experienceLevels { get; protected set; }
    public System.Collections.Generic.List<MessageData> messages { get; protected set; }
    [NonSerialized]
    public LeaderboardData leaderboardData;
    

    public bool bailOutOfChallengeBecauseInviteFailed;
    public int totalGoalsCompleted;
    public bool purchaseActionPending;
    
    private RaceResults temporaryRaceResultsWhileChallengeDialogOpen;
    private PostChallengeCallback challengeCallback;
    private int lastSentVehicle = -1;

    public int idOfRaceToShowInRaceList = -1;

    /// <summary>
    /// Returns the same live list as the playerVehicles property, with the same rule about in-place
    /// edits and the dirty flag.
    /// </summary>
    public System.Collections.Generic.List<CarConfig> GetPlayerVehicles()
    {
        return savegame.playerVehicles;
    }
    private Dictionary<int, Upgrade> upgrades;

    /// <summary>
    /// Returns null while the upgrades table has not been built. Once it exists, an id that is not
    /// in the table throws KeyNotFoundException from the dictionary indexer instead of returning
    /// null.
    /// </summary>
    public Upgrade GetUpgrade( int id )
    {
        if ( upgrades == null )
        {
            return null;
        }

        return upgrades[id];
    }

    /// <summary>
    /// Looks the component up on this GameObject on every access, with no caching, and yields null
    /// if there is no Analytics component.
    /// </summary>
    public Analytics Analytics
    {
        get { return GetComponent<Analytics>(); }
    }

    /// <summary>
    /// A one-shot flag: whatever reacts to it calls ClearXpJustLevelled to reset it to false.
    /// </summary>
    public bool xpJustLevelled { get; protected set; }

    public void ClearXpJustLevelled()
    {
        xpJustLevelled = false;
    }

    public string versionNumberString { get; protected set; }
    public string netVersionNumberString { get; protected set; }

    private PlayerProfileDataSavegame savegame;

    private Dictionary<string, RentalUpgrade> rentalUpgrades;

    public bool debugUnlockAllCars;

    /// <summary>
    /// Static, so this table is shared by every instance and is null until assigned. Each string
    /// key maps to an action that applies a change to a CarConfig.
    /// </summary>
    private static Dictionary<string, Action<CarConfig>> vehicleUpgradeMapping;

    /// <summary>
    /// Works the same way as vehicleUpgradeMapping, except that the actions take
    /// RacerPlayerGameData.
    /// </summary>
    private static Dictionary<string, Action<RacerPlayerGameData>> playerUpgradeMapping;
}
