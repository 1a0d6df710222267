public class CarnageConfig
{
    public const bool optimizeBuild = false;  // When true... Don't forget the define USE_SHIPPING for iOS!
    public const bool MARKETING_BUILD_MOVIE_MODE = false;  // Don't use this setting in any committed code!
    public const bool ALLOW_DEBUG_OPTIONS = false;  // Don't use this setting in any committed code - set it at "Build Settings/Conditional Symbols"!

    public static bool goDirectlyToRace = false;
    public static string goDirectlyScene = "race_beachinair";
    public static string garageScene = "oobUIGarageSceneNewUI";

    public static string forceThisVehicle = "oob_Prototype03_resource";
    public static string forceThisAIVehicle = string.Empty;
    public static PowerUpType forceThisPickup = PowerUpType.OOB_POWERUPTYPE_NONE;
    public static bool forcePaintFinish = false;
    public static bool forcePaintColors = false;
    public static int paintFinishIdx = 2;
    public static int paintColorPrimary = 0;
    public static int paintColorSecondary = 2;
    public static int decalColor = 0;
    public static int reflectionColor = 0;
    public static int glassTintColor = 0;
    public static int stripeColorPrimary = 1;
    public static int stripeIndex = 1;
    public static int decalIndex = 0;
    public static int? overridePlayerTickets = null;
    public static bool overrideCarConfig = false;

    public static bool allowInstaWinOnline = false;

    public static bool? forceEditorUseSavegame = null;
    public static float? forceEditorUIScaleFactor = null;

    // This is is the equivalent of the name of the subgame that you will connect to when doing online tournaments from the car lot. 
    //    An example might be "Rally". Since you join the main game now, the subgame is the way to differentiate the type of game you want
    //    to play in the game.
    public static string overrideNetworkGameName = null;

    public static string overrideVersionNumber = null;

    public static bool alwaysRunInBackground = false;

    public static LanguageCode? overrideLanguage = null;
    public static bool overrideEditorPlayerProfile = false;
    public static bool overrideNonEditorPlayerProfile = false;

    // Allow starting a friends match when no friends are online
    // WARNING!!!! SUBMIT WITH THIS VALUE AS FALSE!!!!!!
    public static bool allowFriendsMatchWhenNoFriendsOnline = false;

    // Allow for disabling the AFK detection when playing our online games
    // WARNING!!!!!! PLEASE BE VERY SURE TO SET TO false BEFORE SUBMITTING TO APP STORE!!!!!!
    public static bool disableAFKDetectionOnline = false;

    // PLAYER_OWNS_GAME = TRUE, MARKETING_BUILD_SCREENSHOT_MODE = FALSE when ready to release
    public static bool PLAYER_OWNS_GAME = false;

    /// <summary>
    /// set when you want to take pictures for marketing purposes
    /// </summary>
    public static bool MARKETING_BUILD_SCREENSHOT_MODE = false;

    public static void GiveDebugUpgrades(ref WeaponUpgradeFlags weaponUpgrades, ref PlayerUpgradeFlags playerUpgrades)
    {
    }

    public static void UpgradeCarConfig(ref CarConfig config)
    {
    }

    public static void OverridePlayerProfileData(PlayerProfileData ppd, OnPlayerDataChangedParams dataChangedParams)
    {
    }

    public static void SetPlayerProfileForNonEditor(PlayerProfileData ppd)
    {
        const string userId = "0";
        const string userName = "Developer";
        ppd.SetFacebookUserAndAccessToken(userId + " ACCESS_TOKEN_PLACEHOLDER");
        ppd.SetFacebookUserNameAndPicture(userName + ",");
        ppd.SetPageParams(string.Empty);                                
        ppd.SetFacebookAppFriends("100000000000001,Alpha Tester,http://profile.ak.fbcdn.net/static-ak/rsrc.php/v1/yo/r/UlIqmHJn-SK.gif;100000000000002,Bravo Tester,http://profile.ak.fbcdn.net/static-ak/rsrc.php/v1/yo/r/UlIqmHJn-SK.gif;100000000000003,Charlie Tester,http://profile.ak.fbcdn.net/static-ak/rsrc.php/v1/yo/r/UlIqmHJn-SK.gif;100000000000004,Delta Tester,http://profile.ak.fbcdn.net/static-ak/rsrc.php/v1/yo/r/UlIqmHJn-SK.gif;100000000000005,Echo Tester,http://profile.ak.fbcdn.net/static-ak/rsrc.php/v1/yo/r/UlIqmHJn-SK.gif;100000000000006,Foxtrot Tester,http://profile.ak.fbcdn.net/static-ak/rsrc.php/v1/yo/r/UlIqmHJn-SK.gif;100000000000007,Golf Tester,http://profile.ak.fbcdn.net/static-ak/rsrc.php/v1/yo/r/UlIqmHJn-SK.gif;100000000000008,Hotel Tester,http://profile.ak.fbcdn.net/static-ak/rsrc.php/v1/yo/r/UlIqmHJn-SK.gif;100000000000009,India,https://fbcdn-profile-a.akamaihd.net/static-ak/rsrc.php/v2/yo/r/UlIqmHJn-SK.gif;100000000000010,Juliet,http://profile.ak.fbcdn.net/static-ak/rsrc.php/v1/yo/r/UlIqmHJn-SK.gif;100000000000011,Kilo,http://profile.ak.fbcdn.net/static-ak/rsrc.php/v1/yo/r/UlIqmHJn-SK.gif;");
        ppd.SetUserCurrencyConversion("USD,0.1,100");
    }

    public static bool SHOW_OCCLUSION_DATA_SECTION_GRID = true;
}
