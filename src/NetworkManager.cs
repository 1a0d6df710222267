/*
 * Runs multiplayer for a racing game as one persistent MonoBehaviour. It decides whether to search
 * for, join or host a quick or friends match, then drives that decision through a matchmaking
 * state machine that Update polls every frame. Unity network callbacks and scraped error log lines
 * become flags, retries or failure dialogs. Once connected, it assigns racer slots and relays race
 * start, force-end and lobby deadlines as Network.time values that survive local pauses. It also
 * scales send rates on the host and on clients from measured sync delays. Initialize must run
 * before Update or OnGUI do anything, and Reset returns everything to idle between sessions.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;

/// <summary>
/// This singleton class is the abstraction layer for the network systems.
/// It is not meant to perform gameplay logic, but rather to act as the
/// abstraction layer for all network-facing code, isolating it from the
/// parts that actually need to know where they are on the track and how
/// to drive.
///
/// It handles choosing how to connect to and how to host a server, tracks
/// client slots as they come and go, and throttles the network send rates.
///
/// It also can be queried by the racer code for the client's racer ID, used
/// to address network calls to the correct racer objects.
/// </summary>
public class NetworkManager : MonoBehaviour
{
    // If the matchmaking search doesn't complete in time, we give up after this many seconds.
    private const float secondsToWaitForMatchmakingSearch = 10f;
    /// <summary>
    /// Limit in seconds for a pending join. Once joinMatchTimer reaches it, UpdateMatchmaking
    /// treats the attempt as ConnectionFailed and runs the same recovery path as a failure that
    /// Unity reported.
    /// </summary>
    private const float secondsToWaitForJoinMatchPending = 15f;

    /// <summary>
    /// The value UnpauseTime restores. PauseTime and the failmark pause both set Time.timeScale to
    /// zero.
    /// </summary>
    protected const float normalTimeScale = 1f;

    /// <summary>
    /// Target racer count for a quick match. UpdateQuickMatchAIPopulation caps it by maxPlayers;
    /// with maxPlayers at 8 the cap has no effect, so AI racers fill a match up to five.
    /// </summary>
    private const int MIN_RACERS_IN_QUICK_MATCH = 5;

    // network sendrate guidelines
    public const float MAX_NETWORK_SEND_RATE = 15f;
    /// <summary>
    /// Bounds in packets per second for UpdateNetworkSendRate. Two or fewer active racers get the
    /// maximum, eight or more get the minimum, and counts in between are interpolated. Reset copies
    /// both bounds into maxSendRate and minSendRate.
    /// </summary>
    public const float MIN_NETWORK_SEND_RATE = 8f;
    /// <summary>
    /// Throttle multipliers. Coarse steps cut by 40% and raise by 10%. Once a throttle has been
    /// raised after a cut, fine steps of 10% down and 5% up take over, so the throttle settles near
    /// the highest rate a link tolerates.
    /// </summary>
    private const float SEND_RATE_DECREASE_FACTOR_COARSE = 0.6f;
    private const float SEND_RATE_INCREASE_FACTOR_COARSE = 1.1f;
    private const float SEND_RATE_DECREASE_FACTOR_FINE = 0.9f;
    private const float SEND_RATE_INCREASE_FACTOR_FINE = 1.05f;

    // Network options
    public float sendRate = 10.0f;
    /// <summary>
    /// When true, hosting first resolves a proxy address through FetchProxyIP and starts the server
    /// with proxy support, as long as that fetch did not fail.
    /// </summary>
    public bool hostUseProxy = true;
    /// <summary>
    /// Awake overwrites this from Debug.isDebugBuild, and OnSerializeNetworkView then syncs it
    /// between peers together with the other debug flags.
    /// </summary>
    public bool DEBUG_GUI_FULL = true;
    /// <summary>
    /// Applied only when usePassword is true: as Network.incomingPassword when hosting, and as the
    /// connect password when joining.
    /// </summary>
    public string password = "changeme";
    /// <summary>
    /// Local port passed to Network.InitializeServer by both hosting paths.
    /// </summary>
    public int serverPort = 25000;
    /// <summary>
    /// Port used with a proxy address given directly in the player's profile. Load balancer
    /// responses carry their own port.
    /// </summary>
    protected int defaultProxyPort = 10746;
    /// <summary>
    /// Static so it can be set before Initialize. InitBackendServerIps points both the master
    /// server and the NAT facilitator at this host, and IsInternetAvailable resolves it by DNS.
    /// </summary>
    public static string backendServerIP = "127.0.0.1"; // master server, NAT facilitator and internet check host: this machine
    // matchmaking options
    public int minQuickMatchPlayers = 2; // min human players total
    // For debug info
    public Color failmarkColorA = Color.red;
    /// <summary>
    /// DrawDebug fades failmark labels back and forth between failmarkColorA and this colour.
    /// </summary>
    public Color failmarkColorB = Color.white;

    //Is initialize has been run?
    public bool initialized { get; protected set; }
    /// <summary>
    /// Guards InitBackendServerIps so the master server and facilitator addresses are assigned once
    /// per run.
    /// </summary>
    protected bool initializedBackendServerIps = false;

    // max AVAILABLE network clients
    public int maxPlayers { get; protected set; }

    // use this for when we need to autocorrect controllers out of sync but dont officially reset the race
    public bool waitForReconnects = false;

    // Use this to skip the ready up process for debugging
    public bool waitToReadyUp = false;
    /// <summary>
    /// Set by the first Awake. Every later NetworkManager destroys itself. The volatile modifier
    /// and lockObject support the lazy creation in Instance.
    /// </summary>
    static private volatile NetworkManager _instance;

    /// <summary>
    /// When set, quick match polling never joins or hosts. Each host list that arrives is sorted
    /// and printed, and the list is polled again ten seconds later.
    /// </summary>
    public bool justKeepPolling = false;
    /// <summary>
    /// Toggled with the comma key in DEV environments and shown in the debug overlay.
    /// </summary>
    public bool constaload = false;
    /// <summary>
    /// Makes StartQuickMatch skip the host search and go straight to hosting once the connection
    /// test is done.
    /// </summary>
    public bool skipQuickMatchSearch = false;

    // fetching the proxy ip from load balancer
    protected bool fetchedProxyIP = false;
    /// <summary>
    /// Non-null after a failed load balancer fetch. Hosting then stops waiting for a proxy, and
    /// Network.useProxy comes out false. CommonStart clears it for each new session.
    /// </summary>
    protected string errorFetchingProxyIP = null;

    /// <summary>
    /// Captured in Initialize from Network.player.guid. OnServerInitialized copies it into
    /// hostGuid, so IsHostGuid recognises the local player while hosting.
    /// </summary>
    public string localHostGuid;
    /// <summary>
    /// Shows only the connection test and proxy lines of the debug overlay. Awake sets it from
    /// Debug.isDebugBuild.
    /// </summary>
    public bool DEBUG_GUI_NAT_ONLY;
    /// <summary>
    /// Synced from the host in OnSerializeNetworkView. The overlay shows whether debug keys are
    /// allowed.
    /// </summary>
    public bool ALLOW_DEBUG_KEYS = false;
    /// <summary>
    /// Synced from the host. ActivateEndlessRacingMode turns it on in non-production environments.
    /// </summary>
    public bool endlessRacingMode = false;
    /// <summary>
    /// Game type name used to register, search and report matches. Friends matches use base name
    /// plus user id; quick matches use the base name, optionally with an upgrade suffix.
    /// </summary>
    public string currentGameName = null;
    public string currentHostComment = null; // used to store proxy info, etc when hosting (so we can reopen hosting in other ways)
    /// <summary>
    /// Reset and CommonStart set this to 5. A client receives the host's value through
    /// SetCurrentRaceCost, and ReportStartOfRace sends it to the backend.
    /// </summary>
    public int currentRaceCost;
    /// <summary>
    /// Sent with the next ReportStartOfRace, then cleared.
    /// </summary>
    public string ticketDonorId = null;
    /// <summary>
    /// When true, password is applied when hosting and when connecting.
    /// </summary>
    public bool usePassword = false;
    /// <summary>
    /// Set by OnMasterServerEvent. If a host is still unregistered ten seconds after reaching
    /// ConnectedAsHost, matchmaking fails. Disconnect unregisters the host only when this is set.
    /// </summary>
    public bool masterServerRegistrationSucceeded = false;

    /// <summary>
    /// Cache behind playerProfileData.
    /// </summary>
    private PlayerProfileData _playerProfileData;
    /// <summary>
    /// Finds the PlayerProfileData object by name on first use and caches its component. While no
    /// such object exists, the field stays null and every access searches again.
    /// </summary>
    protected PlayerProfileData playerProfileData {
      get {
        if( _playerProfileData == null ) {
          GameObject playerProfileDataObject = GameObject.Find( "PlayerProfileData" );

          if ( playerProfileDataObject )
            _playerProfileData = playerProfileDataObject.GetComponent<PlayerProfileData>();
        }
        return _playerProfileData;
      }
    }

    /// <summary>
    /// CommonStart stores Application.runInBackground here before forcing it on for the session,
    /// and Reset writes it back.
    /// </summary>
    private bool runInBackgroundSaved;

    /// <summary>
    /// Base game names for matchmaking, read from PlayerProfileData.
    /// </summary>
    public string BaseGameNameQuickMatch {
      get { return PlayerProfileData.oobNetworkGameNameQuickMatch; }
    }
    public string BaseGameNameFriendsMatch {
      get { return PlayerProfileData.oobNetworkGameNameFriendsMatch; }
    }

    /// <summary>
    /// Prefix test. A name carrying the _upgraded50 suffix added by StartQuickMatch still passes
    /// against the plain quick match base name.
    /// </summary>
    public bool IsCompatibleQuickMatch(string gameName) {
      return gameName.StartsWith(BaseGameNameQuickMatch);
    }
    /// <summary>
    /// Prefix test against the friends base name. It accepts any user id appended by
    /// GetLocalPlayerFriendsMatchName.
    /// </summary>
    public bool IsCompatibleFriendsMatch(string gameName) {
      return gameName.StartsWith(BaseGameNameFriendsMatch);
    }

    /// <summary>
    /// The host's player racer. OnServerInitialized sets it to the local player when hosting, and
    /// AddRemoteRacer sets it when a host-owned player racer arrives on a client.
    /// </summary>
    public Racer hostRacer;
    /// <summary>
    /// Guid of the host we connected to or are hosting as. Set only after a connect call succeeds,
    /// and cleared by Reset.
    /// </summary>
    public string hostGuid;

    /// <summary>
    /// A null or empty guid never matches, even when hostGuid is also null after Reset.
    /// </summary>
    public bool IsHostGuid(string networkGuid) {
      return !string.IsNullOrEmpty(networkGuid) && networkGuid == hostGuid;
    }

    /// <summary>
    /// Network.time as seen in the previous Update. It is compared each frame to log time going
    /// backwards or jumping more than a second.
    /// </summary>
    public double? _networkTime;              // for logging Network.time speed-ups
    /// <summary>
    /// Frozen Network.time while paused. Null when not paused.
    /// </summary>
    protected double? _pausedNetworkTime;

    /// <summary>
    /// Always the live Network.time, even while paused. Deadline readers switch to
    /// pausedNetworkTime themselves.
    /// </summary>
    public double networkTime {
      get { return Network.time; }
    }

    /// <summary>
    /// Setter is protected so only Pause and Unpause move it between null and a value.
    /// </summary>
    public double? pausedNetworkTime {
      get { return _pausedNetworkTime; }
      protected set { _pausedNetworkTime = value; }
    }

    /// <summary>
    /// "Paused" only means a moment is recorded. Network.time keeps running, and the deadline
    /// readers below substitute the frozen value while it is set.
    /// </summary>
    public bool IsPaused() {
      return pausedNetworkTime.HasValue;
    }
    /// <summary>
    /// Repeated calls are ignored, so the first pause moment is kept.
    /// </summary>
    public void Pause() {
      if (!IsPaused()) {
        pausedNetworkTime = networkTime;
        print((hostMigration.inProgress ? "[host_migration] " : string.Empty) + "Pausing network time at = " + pausedNetworkTime);
      }
    }
    /// <summary>
    /// The three deadline shifts must run before pausedNetworkTime is cleared, because each one
    /// measures remaining time against the frozen value. Example: force end at 100 and paused at 90
    /// leaves 10 seconds, so unpausing at 130 moves the end to 140.
    /// </summary>
    public void Unpause() {
      if (IsPaused()) {
        print((hostMigration.inProgress ? "[host_migration] " : string.Empty) + "Unpausing network time at = " + Network.time);
        UnpausePostRaceLobbyEndTime();
        UnpauseRaceForceEndTime();
        UnpauseRaceTimer();
        pausedNetworkTime = null;
      }
    }

    /// <summary>
    /// Cleared only by Reset.
    /// </summary>
    public bool didDonate = false;

    //
    // Matchmaking and race set up helper flags, fields, and properties.
    //

    public bool started = false;
    /// <summary>
    /// Set by LoadRace. OnPlayerConnected treats any connection after it as a mid-race join.
    /// </summary>
    public bool startedFirstRace = false;
    /// <summary>
    /// Set during a deliberate disconnect so OnDisconnectedFromServer does not start a host
    /// migration. While set, the quick match Joining state also waits.
    /// </summary>
    public bool disconnecting = false;
    /// <summary>
    /// Records whether the pending connection already used NAT punchthrough, so OnFailedToConnect
    /// forces a NAT retry only when it has not.
    /// </summary>
    private bool joinUsedNat = false;
    /// <summary>
    /// One-shot requests that OnFailedToConnect makes for the next JoinFoundMatch call. That method
    /// clears both after every attempt, successful or not.
    /// </summary>
    private bool joinForceUseNat = false;
    /// <summary>
    /// Set by OnFailedToConnect after a NAT error, and by JoinFoundMatch for hosts that advertise
    /// :Cellular. Makes the next attempt go through the host's proxy.
    /// </summary>
    private bool joinViaProxy = false;
    /// <summary>
    /// These caught flags are set by LogHandler from Unity error log text, because these failures
    /// surface only as log lines. UpdateMatchmaking and OnFailedToConnect act on them.
    /// </summary>
    private bool caughtServerReconnectError = false;
    private bool caughtMasterServerConnectError = false;
    private bool caughtNATPunchthroughError = false;
    private bool caughtProxyServerConnectError = false;
    private bool caughtUnresponsiveNATTargetError = false;

    /// <summary>
    /// Realtime of the last RequestHostList. Polling measures the host list timeout from here.
    /// </summary>
    public float lastHostListRequest = 0f;
    /// <summary>
    /// Start of the whole quick match search. Retries do not move it, so it measures total time
    /// against minQuickMatchSearchTime.
    /// </summary>
    public float timeQuickMatchSearchStarted = 0f;
    /// <summary>
    /// Realtime at which WaitingToPollAgain requests a fresh host list.
    /// </summary>
    public float timeToPollAgain = 0f;
    /// <summary>
    /// Cleared by SearchForMatches and set when the master server reports HostListReceived.
    /// </summary>
    public bool hostListReceived = false;
    /// <summary>
    /// Polled host list ordered by advertised NAT rank. JoinFoundMatch indexes into it with
    /// matchHostListIndex.
    /// </summary>
    private HostData[] sortedHostList;
    /// <summary>
    /// Minimum total search time before giving up and hosting, derived from our NAT rank in
    /// SearchForQuickMatch. Null means keep retrying.
    /// </summary>
    private float? minQuickMatchSearchTime = null;
    /// <summary>
    /// Index of the host last tried. SearchForMatches resets it to -1, so the first JoinQuickMatch
    /// step tries index 0.
    /// </summary>
    public int matchHostListIndex;

    public enum eMatchType { None, QuickMatch, FriendsMatch };
    /// <summary>
    /// Selects which update routine UpdateMatchmaking runs. None stops matchmaking.
    /// </summary>
    public eMatchType matchType = eMatchType.None;

    public enum eConnectionType { None, Direct, Proxy };
    public enum ViewSyncChannels { VEHICLE = 1 }; // network view group of the racers' vehicle sync
    public enum ePlatform { Steam };
    /// <summary>
    /// Proxy makes IsConnectedViaProxy true, which loosens ClampTimestamp and is reported in
    /// LogConnectedToMatch.
    /// </summary>
    public eConnectionType connectionTypeToHost = eConnectionType.None;

    /// <summary>
    /// Client-side state for UpdateConnectionToHostOverloadStatus. It lets the overloaded and ok
    /// RPCs fire only on transitions.
    /// </summary>
    private bool connectionToHostOverloaded = false;

    /// <summary>
    /// Realtime when the app was paused. OnApplicationPause uses it to measure the pause on resume.
    /// </summary>
    private float? realtimeWhenAppPaused = null;

    public enum eMatchmakingStatus {
      Idle,
      TestingConnectionSearch,      // waiting for test to be complete before matchmaking, etc
      TestingConnectionHost,        // waiting for test to be complete before starting to host
      FetchingProxyIP,              // for hosting, we fetch the proxy ip first
      Polling,
      WaitingToPollAgain,
      Hosting,
      Joining,
      ConnectedAsHost,
      ConnectedAsClient,
      Failed,                       // all recovery methods have been exhausted, game cannot proceed
    }
    private eMatchmakingStatus _matchmakingStatus = eMatchmakingStatus.Idle;
    /// <summary>
    /// Only a real change resets matchmakingStateTimer and logs. Assigning the current state each
    /// frame therefore does not restart the ConnectedAsHost registration timeout.
    /// </summary>
    public eMatchmakingStatus matchmakingStatus {
      get { return _matchmakingStatus; }
      set {
        if (_matchmakingStatus != value) {
          _matchmakingStatus = value;
          matchmakingStateTimer = 0f;
          Logger.AddMessage("matchmakingStatus = " + matchmakingStatus, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.YES);
        }
      }
    }

    /// <summary>
    /// Advanced by Update each frame.
    /// </summary>
    private float matchmakingStateTimer;        // used to keep track of how long we've been in a matchmaking state

    /// <summary>
    /// joinMatchPending and its timer.
    /// </summary>
    private bool _joinMatchPending = false;
    private float joinMatchTimer = 0f;
    /// <summary>
    /// A real change resets joinMatchTimer, and Update advances the timer only while this is true.
    /// The join timeout therefore counts from the moment a connect call succeeded.
    /// </summary>
    public bool joinMatchPending {
      get { return _joinMatchPending; }
      set {
        if (_joinMatchPending != value) {
          _joinMatchPending = value;
          joinMatchTimer = 0f;
        }
      }
    }

    /// <summary>
    /// hostMatchPending and its timer.
    /// </summary>
    private bool _hostMatchPending = false;
    private float hostMatchTimer = 0f;
    /// <summary>
    /// True from a hosting call until OnServerInitialized. Hosting states wait on it so
    /// InitializeServer is not called twice.
    /// </summary>
    public bool hostMatchPending {
      get { return _hostMatchPending; }
      set {
        if (_hostMatchPending != value) {
          _hostMatchPending = value;
          hostMatchTimer = 0f;
        }
      }
    }

    //
    // Data about other connected clients (this object is the client on this side).
    //

    public int myRacerId = -1; // id used to lookup the racer

    /// <summary>
    /// Tells UpdateQuickMatchAIPopulation to count a connecting player who does not have a racer
    /// yet.
    /// </summary>
    public enum eNewPlayerJoining {
      NO,
      YES,
    }

    //
    // Race state and set up
    //

    public struct PlayerSlot {
      /// <summary>
      /// On the host, each locked slot index doubles as the racer id given to that player. A client
      /// uses only slot 0, for its host connection.
      /// </summary>
      public bool available;
      public NetworkPlayer player;
      public bool connectionOverloaded;

      /// <summary>
      /// Ceiling on the host's own throttle as learned from this client. UpdateHostNetworkSendRate
      /// lowers it to 95% of the throttle at which the client reported overload, and raises it to
      /// the current throttle while the client is fine.
      /// </summary>
      public float maxHostSendRateThrottle;

      // for detecting disconnected clients who's apps crashed, etc
      public bool remoteAppPaused;
      /// <summary>
      /// Realtime when this remote app reported a pause. CheckForTimeOuts closes the connection
      /// after five seconds.
      /// </summary>
      public float realtimeWhenAppPaused;

      /// <summary>
      /// Used both when freeing a slot and just before locking one, so no overload or pause state
      /// carries over to the next player.
      /// </summary>
      public void Reset() {
        available = true;
        connectionOverloaded = false;
        maxHostSendRateThrottle = 1f;
        remoteAppPaused = false;
        realtimeWhenAppPaused = 0f;
      }
    };
    /// <summary>
    /// Sized 12 in Initialize, but LockFirstAvailablePlayerSlot only hands out indices below
    /// maxPlayers.
    /// </summary>
    public PlayerSlot[] playerSlots;

    /// <summary>
    /// Deadlines as absolute Network.time values. The RPCs that set them receive relative seconds
    /// and rebase them on the message timestamp. Null means unset.
    /// </summary>
    protected double? _raceStartTime = null;
    /// <summary>
    /// LoadRace and RestartRace set this to now plus 20 seconds.
    /// </summary>
    protected double? _raceForceStartCountdownTime = null;
    protected double? _raceForceEndTime = null;
    protected double? _postRaceLobbyEndTime = null;

    /// <summary>
    /// The race actually begins three seconds after this moment, according to
    /// SecondsSinceRaceStart.
    /// </summary>
    public double? raceStartTime {
      get { return _raceStartTime; }
      protected set {
        print("raceStartTime changed: " + _raceStartTime + " --> " + value);
        _raceStartTime = value;
      }
    }
    public double? raceForceStartCountdownTime {
      get { return _raceForceStartCountdownTime; }
      protected set {
        print("raceForceStartCountdownTime changed: " + _raceForceStartCountdownTime + " --> " + value);
        _raceForceStartCountdownTime = value;
      }
    }
    public double? raceForceEndTime {
      get { return _raceForceEndTime; }
      protected set {
        print("raceForceEndTime changed: " + _raceForceEndTime + " --> " + value);
        _raceForceEndTime = value;
      }
    }
    public double? postRaceLobbyEndTime {
      get { return _postRaceLobbyEndTime; }
      protected set {
        print("postRaceLobbyEndTime changed: " + _postRaceLobbyEndTime + " --> " + value);
        _postRaceLobbyEndTime = value;
      }
    }

    /// <summary>
    /// True when we connected mid-race or missed the start grid. Cleared by SetPostRaceLobbyEndTime
    /// when enough lobby time remains, or by OnMigrateBecomeHost.
    /// </summary>
    private bool _joinedLate = false;
    public bool joinedLate { get { return _joinedLate; } private set { _joinedLate = value; } }
    /// <summary>
    /// True from LoadRace until OnLevelWasLoaded. A race start time that arrives in that window
    /// marks us as joined late.
    /// </summary>
    public bool loadingRace { get; private set; }

    /// <summary>
    /// Delegates to ConnectionTester. The rank steers search time, host sorting and the host
    /// comment.
    /// </summary>
    public int GetNATRank() {
      return connectionTester.GetNATRank();
    }

    /// <summary>
    /// Set by the blocking error dialogs and cleared by ReloadWebPage. While set, most dialogs
    /// return early and Update stops running the connection test.
    /// </summary>
    public bool internetFailed { get; protected set; }

    /// <summary>
    /// Changes timeScale only when it is not already zero.
    /// </summary>
    public void PauseTime() {
      if (Time.timeScale != 0f) {
        Time.timeScale = 0f;
      }
    }

    /// <summary>
    /// Restores the scale only from zero, so a scale set elsewhere is left alone.
    /// </summary>
    public void UnpauseTime() {
      if (Time.timeScale == 0f) {
        Time.timeScale = normalTimeScale;
      }
    }

    // random seed that is the same for all players, used to choose the track
    public int synchronizedRandomSeed = 0;

    //
    // Helper components
    //

    private ConnectionTester connectionTester = null;

    /// <summary>
    /// Found among the children during Initialize. Reset and CommonStart reset it, and
    /// OnServerInitialized randomizes its choices.
    /// </summary>
    public NetworkRaceChooser raceChooser = null;

    /// <summary>
    /// Found among the children during Initialize. Sends the acknowledged RPCs such as
    /// PlayerJoinResponse and the race time updates.
    /// </summary>
    public RPCSender rpcSender;

    /// <summary>
    /// Created on its own child object during Initialize.
    /// </summary>
    public InviteManager inviteManager;

    /// <summary>
    /// Added during Initialize. While a migration is in progress, send rate logic and matchmaking
    /// updates are suspended.
    /// </summary>
    public HostMigration hostMigration;

    //
    // Failmark info
    //

    [Serializable]
    public struct FailmarkInfo {
      /// <summary>
      /// A debug marker that a player logs and that is synced to all peers, carrying that player's
      /// racer position and spline.
      /// </summary>
      public string label;
      public int id;
      public double timestamp;
      public int racerId;
      public string racerName;
      public Vector3 racerPos;
      public string splineName;
      public NetworkPlayer sender;

      /// <summary>
      /// When label is empty, the label and its colon are left out of the header.
      /// </summary>
      public override string ToString() {
        if (string.IsNullOrEmpty(label)) {
          return "***FAILMARK(" + id + ") Logged by: " + racerName + " racerId = " + racerId + " @time = " + timestamp + " pos = " + racerPos + " spline = " + splineName;
        } else {
          return "***FAILMARK(" + label + ":" + id + ") Logged by: " + racerName + " racerId = " + racerId + " @time = " + timestamp + " pos = " + racerPos + " spline = " + splineName; 
        }
      }
    };
    /// <summary>
    /// timestamp stays 0 until the first failmark is logged, and DrawDebug relies on that to decide
    /// whether to show it.
    /// </summary>
    public FailmarkInfo lastFailmark;
    /// <summary>
    /// The pause marker currently in effect. Its sender is the only peer allowed to resume.
    /// </summary>
    public FailmarkInfo lastFailmarkPause;
    /// <summary>
    /// True between LogFailmarkPause and LogFailmarkResume.
    /// </summary>
    private bool failmarkPaused = false;
    /// <summary>
    /// Time.timeScale saved before a failmark pause zeroes it, and restored on resume.
    /// </summary>
    private float failmarkPauseSavedTimeScale;

    //
    // Data sync variables
    //
    private float sendRateThrottle = 1f;

    /// <summary>
    /// When true, CommonStart acts as if the internet is unreachable.
    /// </summary>
    public bool fakeUnreachable = false;

    /// <summary>
    /// Loaded on first use by ShowJoinedInProgress and then reused.
    /// </summary>
    private oobUIMessageBox jipMsgBox = null;

    /// <summary>
    /// Set on application quit and by the kick dialogs. It mutes the OnDestroy warning and later
    /// dialogs, and ReloadWebPage clears it.
    /// </summary>
    private static bool quittingApplication = false;

    void Awake() {
      // Any second NetworkManager, including one that arrives with a newly loaded scene, destroys
      // itself at once so only the first survives.
      if ( _instance != null ) {
        GameObject.DestroyImmediate( gameObject );
        return;
      }

      // CreateNetworkManager sets devMode before instantiating the prefab, so its "(Clone)" object
      // passes this check. Other clones are destroyed.
      if ( !devMode && gameObject.name.Contains( "(Clone)" ) ) {
        print( "Destroying evil Clone NetworkManager." );
        GameObject.DestroyImmediate( gameObject );
        return;
      }

      // Registers this component as the singleton and keeps it alive across scene loads.
      _instance = gameObject.GetComponent<NetworkManager>();
      gameObject.AddComponent<DontDestroyOnLoad>();

      // Debug overlays are on in debug builds and off otherwise.
      DEBUG_GUI_FULL = Debug.isDebugBuild;
      DEBUG_GUI_NAT_ONLY = Debug.isDebugBuild;

      //data structures to keep track of gui type settings for debug only
      debugGuiStyle = null;
      // Both GUI styles are rebuilt lazily in OnGUI, because GUI.skin is only usable there.
      debugGuiStyleDropShadow = null;

      if ( CarnageConfig.alwaysRunInBackground ) {
        Logger.AddMessage("Run in background enabled", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
        Application.runInBackground = true;
      }

      // Baseline restored by Reset if Reset runs before any CommonStart.
      runInBackgroundSaved = Application.runInBackground;
    }

    private static object lockObject = new System.Object();  //lock to create the singleton
    public static bool devMode = false; // This is set to true when we'll create our own scene in the editor
    /// <summary>
    /// Returns the existing instance. When none is set and no object named NetManager exists, it
    /// instantiates the prefab. If a NetManager object exists but its Awake has not run yet, the
    /// result is null.
    /// </summary>
    public static NetworkManager Instance {
      get {
        if( _instance == null ) {
          lock(lockObject) {
            GameObject netmgr = GameObject.Find("NetManager");
            if(netmgr == null) {
              _instance = CreateNetworkManager();
            }
          }
        }
        return _instance;
      }
    }

    /// <summary>
    /// Instantiates the NetManager prefab from SystemAssets. Setting devMode first lets Awake keep
    /// the clone and register it as the instance.
    /// </summary>
    private static NetworkManager CreateNetworkManager() {
      print( "Creating network manager manually, since it's not in the current scene!" );
      //place a copy of the prefab into our scene
      devMode = true;
      GameObject tempNetmgrObject = Instantiate(SystemAssets.Load("NetManager")) as GameObject;
      tempNetmgrObject.AddComponent<DontDestroyOnLoad>();

      return tempNetmgrObject.GetComponent<NetworkManager>();
    }

    /// <summary>
    /// Unlike Instance, this never creates a manager.
    /// </summary>
    public static bool Exists() {
      return _instance != null;
    }

    /// <summary>
    /// Called from CommonStart, so the addresses are set just before the first session. Later calls
    /// return at once.
    /// </summary>
    public void InitBackendServerIps() {
      if (initializedBackendServerIps) {
        return;
      }
      initializedBackendServerIps = true;

      Logger.AddMessage("Setting MasterServer ip address", Logger_Message.eRemoteLog.YES);
      MasterServer.ipAddress = backendServerIP;
      MasterServer.port = 23466;

      Logger.AddMessage("Setting Facilitator ip address", Logger_Message.eRemoteLog.YES);
      Network.natFacilitatorIP = backendServerIP;
      Network.natFacilitatorPort = 50005;
      
      Logger.AddMessage("MasterServer and Facilitator ip addresses have been set", Logger_Message.eRemoteLog.YES);
    }

    //initialize server prefs
    public void Initialize() {
      // Runs once, and later calls return at once. Order matters: raceChooser must be found before
      // Reset calls raceChooser.Reset, and hostMigration must exist before the coroutines that
      // read it start.
      if (initialized) {
        return;
      }
      initialized = true;

      Logger.AddMessage("Initializing Networking now", Logger_Message.eRemoteLog.YES);

      // Racer count including the host. Hosting paths derive the server connection limit from it.
      maxPlayers = 8;
      
      print("serverPort = " + serverPort);
      print("Local Network.time = " + Network.time);

      // Initial basic networking setup
      Network.sendRate = sendRate;
      print("Network.sendRate = " + Network.sendRate);

      // No racer id until PlayerJoinResponse assigns one.
      myRacerId = -1;

      // Makes Unity call OnSerializeNetworkView on this component for state sync.
      networkView.observed = this;

      playerSlots = new PlayerSlot[12];
      // Marks every slot available before any connection arrives.
      ResetPlayerSlots();

      raceStartTime = null;
      raceForceEndTime = null;
      postRaceLobbyEndTime = null;

      if( Network.HavePublicAddress() )
        Debug.Log( "This machine has a public IP address: " + Network.player.ipAddress );
      else
        Debug.Log( "This machine has a private IP address: " + Network.player.ipAddress );

      // Kept so OnServerInitialized can set hostGuid to ourselves.
      localHostGuid = Network.player.guid;

      // Update calls TestConnection on it each frame; its doneTesting flag gates searching and
      // hosting.
      connectionTester = gameObject.AddComponent<ConnectionTester>();

      raceChooser = gameObject.GetComponentInChildren<NetworkRaceChooser>();

      rpcSender = gameObject.GetComponentInChildren<RPCSender>();

      GameObject invManObj = new GameObject("InviteManager");
      inviteManager = invManObj.AddComponent<InviteManager>();
      invManObj.transform.parent = transform;

      hostMigration = gameObject.AddComponent<HostMigration>();

      if( PlayerProfileData.steam )
        SteamLobby.Init();

      // Needed for the caught flags. Without it, master server, NAT and proxy failures that appear
      // only in the log would never reach matchmaking.
      Logger.Instance.RegisterLogHandler(new Application.LogCallback(LogHandler));

      Reset();

      // The DNS check is skipped on mobile and in devMode. Elsewhere, a failure shows the blocking
      // internet dialog.
      if (!PlayerProfileData.mobile && !IsInternetAvailable() && !devMode) {
        ShowDialog_InternetConnectionRequired();
      }

      // Network time is printed every ten seconds during a session (the search timeout constant is
      // reused as the period), and presence is sent every eight minutes.
      StartCoroutine(PrintNetworkTimePeriodically(secondsToWaitForMatchmakingSearch));
      StartCoroutine(UpdatePresencePeriodically(8 * 60f));

      Logger.AddMessage("Networking intialized", Logger_Message.eRemoteLog.YES);
    }

    /// <summary>
    /// Fetches proxyip.html from the given host and expects a body containing proxy:IP:PORT.
    /// Success sets Network.proxyIP and proxyPort; failure sets errorFetchingProxyIP.
    /// </summary>
    IEnumerator GetProxyIPFromLoadBalancer(string loadBalancerIP) {
      fetchedProxyIP = false;

      WWW request = new WWW("http://" + loadBalancerIP + "/proxyip.html");

      yield return request;

      if (!string.IsNullOrEmpty(request.error)) {
        print("Error fetching proxy ip from load balancer: " + request.error);
        errorFetchingProxyIP = request.error;
      }
      else {
        string proxyIP = null;
        int proxyPort = 0;
        if (!GetProxyFromString(request.text, out proxyIP, out proxyPort)) {
          errorFetchingProxyIP = "Failed parsing load balancer response: " + request.text;
          Debug.LogError("Failed to get proxy ip from string: " + request.text);
        }
        else {
          Network.proxyIP = proxyIP;
          Network.proxyPort = proxyPort;
          print("Our load balanced proxy will be: " + Network.proxyIP + ":" + Network.proxyPort);
        }
      }

      // fetchedProxyIP is set true even after an error, so the FetchingProxyIP state always moves
      // on. The recorded error then makes hosting start without the proxy.
      request.Dispose();
      request = null;

      fetchedProxyIP = true;
    }

    /// <summary>
    /// Logs once when a session starts, because nextTimeToPrint is still 0. It then logs every
    /// period while started, and once more with the duration when the session ends. Resetting
    /// nextTimeToPrint makes the next session print at once. Example: a session started at 100 and
    /// ended at 160 logs "ended after 60 seconds".
    /// </summary>
    IEnumerator PrintNetworkTimePeriodically(float period) {
      float nextTimeToPrint = 0f;
      float sessionStartTime = 0f;
      bool wasStarted = false;
      while (true) {
        float currentTimeSinceStartup = Time.realtimeSinceStartup;
        bool printNow = false;
        if (IsStarted()) {
          if (!wasStarted) {
            sessionStartTime = currentTimeSinceStartup;
          }
          if (currentTimeSinceStartup >= nextTimeToPrint) {
            printNow = true;
            nextTimeToPrint = currentTimeSinceStartup + period;
          }
          wasStarted = true;
        } else {
          if (wasStarted) {
            printNow = true;
            print("Network session ended after " + (currentTimeSinceStartup - sessionStartTime) + " seconds");
            nextTimeToPrint = 0f;
          }
          wasStarted = false;
        }
        if (printNow) {
          print("Local Network.time is now " + Network.time + (failmarkPaused ? " FAILMARK" : string.Empty) + (IsPaused() ? " PAUSED" : string.Empty) + (hostMigration.inProgress ? " MIGRATING" : string.Empty));
        }
        yield return null;
      }
    }

    /// <summary>
    /// Shared with RequestPresenceUpdate, which can pull it earlier.
    /// </summary>
    float nextTimeToUpdatePresence = 0;

    /// <summary>
    /// Waits for SendPresenceUpdate to finish before scheduling the next one, one period after the
    /// frame that triggered it. Nothing is sent while no profile object exists.
    /// </summary>
    IEnumerator UpdatePresencePeriodically(float period) {
      nextTimeToUpdatePresence = Time.realtimeSinceStartup + period;
      while (true) {
        float currentTimeSinceStartup = Time.realtimeSinceStartup;
        if (currentTimeSinceStartup >= nextTimeToUpdatePresence && playerProfileData) {
          yield return StartCoroutine(SendPresenceUpdate());
          nextTimeToUpdatePresence = currentTimeSinceStartup + period;
        }
        yield return null;
      }
    }

    /// <summary>
    /// Posts the signed presence request and logs any error. The response body is not read.
    /// </summary>
    IEnumerator SendPresenceUpdate() {
      if (playerProfileData) {
        WWW request = PlayerProfileData.WWWPostJson(playerProfileData.GetSetPresenceSignedRequest(), true, string.Empty);
        yield return request;
        if (request.error != null) {
          Debug.LogError("[WWW] request error: " + request.error);
        }
        request.Dispose();
        request = null;
      }
    }

    /// <summary>
    /// Can only bring the next update forward, never delay it. Example: next update due at 500, now
    /// 100, maxDelay 10, so it becomes 110.
    /// </summary>
    public void RequestPresenceUpdate(float maxDelay) {
      nextTimeToUpdatePresence = Mathf.Min(nextTimeToUpdatePresence, Time.realtimeSinceStartup + maxDelay);
    }

    //used by unity for networkview synchronization of messages
    void OnSerializeNetworkView( BitStream stream, NetworkMessageInfo info ) {
      // BitStream.Serialize writes when sending and reads when receiving, so the order of these
      // four calls is the wire format and must stay identical on every peer.
      stream.Serialize( ref ALLOW_DEBUG_KEYS );

      stream.Serialize( ref CarnageConfig.allowInstaWinOnline );

      stream.Serialize( ref DEBUG_GUI_FULL );

      // Captured before the read so the message is logged only on a false-to-true change.
      bool wasEndlessRacing = endlessRacingMode;
      stream.Serialize( ref endlessRacingMode );
      if( !wasEndlessRacing && endlessRacingMode ) {
        Logger.AddMessage("Endless Racing Mode Activated", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
      }
    }

    /// <summary>
    /// The manager is meant to live for the whole run, so destruction is logged unless the
    /// application is quitting.
    /// </summary>
    void OnDestroy() {
      if ( quittingApplication )
        return;

      print( "NETWORKMANAGER ONDESTROY - THIS IS BAD!" );
    }

    /// <summary>
    /// Resolves backendServerIP through DNS. An exception or an empty address list counts as no
    /// internet.
    /// </summary>
    static private bool IsInternetAvailable() {
      try {
        IPHostEntry ipHostInfo = Dns.GetHostByName(backendServerIP);
        if (ipHostInfo == null || ipHostInfo.AddressList.Length < 1) {
          print("Failed to get google's Dns entry. This is a bad sign.");
          return false;
        }
      } catch (Exception e) {
        print("exception accessing google.com: " + e);
        return false;
      }
      return true;
    }

    void Update() {
      // Nothing runs until Initialize has created the slots and helpers.
      if (!initialized) {
        return;
      }

      // Send rate and overload logic run only while connected and not migrating. The host-only and
      // client-only variants return early for the other peer type.
      if (IsStarted() && IsConnected() && !hostMigration.inProgress) {
        UpdateNetworkSendRate();
        UpdateClientNetworkSendRates();
        UpdateHostNetworkSendRate();
        UpdateConnectionToHostOverloadStatus();
        CheckForTimeOuts();
      }

      // Network.time should only move forward, so a backward step logs an error and a gap over one
      // second logs a warning.
      if ( _networkTime != null ) {
        if ( _networkTime > Network.time ) {
          Debug.LogError( "Network.time seems to have gone backwards. This shouldn't happen! last frame=" + _networkTime + " now=" + Network.time );
        } else if ( Network.time - _networkTime > 1f ) {
          Debug.LogWarning( "Long gap in network time: " + (Network.time - _networkTime) );
        }
      }
      _networkTime = Network.time;

      // The connection test is driven every frame until an internet failure dialog is up.
      if ((connectionTester != null) && !internetFailed)
        connectionTester.TestConnection();

      // Timers advance before UpdateMatchmaking so its timeouts see this frame's elapsed time.
      matchmakingStateTimer += Time.deltaTime;
      if (joinMatchPending) {
        joinMatchTimer += Time.deltaTime;
      }
      if (hostMatchPending) {
        hostMatchTimer += Time.deltaTime;
      }
      UpdateMatchmaking();

      // DEV-only keys. L logs a failmark; Pause or semicolon pauses or resumes with a failmark;
      // comma toggles constaload.
      if (OOB.environment == OOB.Environment.DEV) {
          
          if (Input.GetKeyDown("l")) {
              LogSyncedFailmark(string.Empty, false);
          }
          // pause key or semicolon
          if (Input.GetKeyDown(KeyCode.Pause) || Input.GetKeyDown(KeyCode.Semicolon)) {
              LogSyncedFailmark("PAUSE", true);
          }
          if ( Input.GetKeyDown(",") ) {
              constaload = !constaload;
              Logger.AddMessage("Constaload turned " + (constaload ? "ON" : "OFF"), Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
          }
      }

      // Clients ask the host by RPC, and the host sets the flag, which OnSerializeNetworkView then
      // carries to every peer.
      if ( OOB.environment != OOB.Environment.PROD ) {
        if ( Input.GetKeyDown( KeyCode.U ) ) {
          if ( IsServer() ) {
            ActivateEndlessRacingMode();
          } else {
            networkView.RPC( "ActivateEndlessRacingMode", RPCMode.Server );
          }
        }
      }
    }

    private void UpdateMatchmaking() {
      if (matchType != eMatchType.None) {
        // Priority order: a master server failure ends matchmaking with a dialog. NAT errors and
        // the join timeout count only while a join is pending, and go through OnFailedToConnect as
        // if Unity had reported them.
        if (caughtMasterServerConnectError) {
          ShowDialog_MasterServerConnectFailed();
          SignalMatchmakingFailed();
        } else if (joinMatchPending && caughtNATPunchthroughError) {
          OnFailedToConnect(NetworkConnectionError.NATPunchthroughFailed);
        } else if (joinMatchPending && caughtUnresponsiveNATTargetError) {
          OnFailedToConnect(NetworkConnectionError.NATTargetNotConnected);
        } else if (joinMatchPending && joinMatchTimer >= secondsToWaitForJoinMatchPending) {
          OnFailedToConnect(NetworkConnectionError.ConnectionFailed);
        }
      }

      // Matchmaking is not updated during host migration.
      if (!hostMigration.inProgress) {
        // Dispatches one step of the state machine for the active match type.
        switch (matchType) {
          case eMatchType.None:
            break;
          case eMatchType.QuickMatch:
            UpdateQuickMatch();
            break;
          case eMatchType.FriendsMatch:
            UpdateFriendsMatch();
            break;
        }
      }

      // always clean up any caught exceptions
      caughtMasterServerConnectError = false;
      // Cleared every frame, so only errors logged since the last frame are acted on.
      caughtNATPunchthroughError = false;
      caughtUnresponsiveNATTargetError = false;
    }

    // returns count of host data that lists an open match, excluding matches that are closed
    private int NumJoinableHosts(HostData[] hosts) {
      // Closed hosts re-register with gameName "closed" while paused. A null list gives 0.
      int joinableHosts = 0;
      if (hosts != null) {
        foreach (HostData hostData in hosts) {
          if (hostData.gameName != "closed") {
            joinableHosts++;
          }
        }
      }
      return joinableHosts;
    }

    /// <summary>
    /// One step of the quick match state machine. Search leads to Polling, which either joins,
    /// retries or falls back to hosting; hosting may first wait for the connection test or the
    /// proxy address.
    /// </summary>
    private void UpdateQuickMatch() {
      switch (matchmakingStatus) {
        case eMatchmakingStatus.Idle:
          break;
        // Calling SearchForQuickMatch again now takes its polling branch, because the test is
        // done.
        case eMatchmakingStatus.TestingConnectionSearch:
          if (connectionTester.doneTesting) {
            SearchForQuickMatch();
          }
          break;
        case eMatchmakingStatus.TestingConnectionHost:
          // Goes through Hosting rather than hosting directly, so the Hosting state makes the call
          // on a later frame.
          if (connectionTester.doneTesting) {
            matchmakingStatus = eMatchmakingStatus.Hosting;
          }
          break;
        case eMatchmakingStatus.FetchingProxyIP:
          // hosting, only need to fetch proxy ip if we're hosting and want to
          if (!hostUseProxy || fetchedProxyIP) {
            HostQuickMatch();
          } else {
            Logger.AddMessage("Fetching proxy ip...", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
          }
          break;
        case eMatchmakingStatus.Polling:
          // totalSearchTime runs from the first request; timeSinceLastSearch runs from the latest
          // retry.
          float timeSinceLastSearch = Time.realtimeSinceStartup - lastHostListRequest;
          float totalSearchTime = Time.realtimeSinceStartup - timeQuickMatchSearchStarted;
          // Any joinable host leads to Joining at once. Otherwise we retry every 2 seconds until
          // the NAT-based minimum search time passes, then host. Example: rank 2 gives a 5-second
          // minimum, so two or three empty lists are polled before hosting.
          if (hostListReceived) {
            HostData[] hosts = MasterServer.PollHostList();
            if (justKeepPolling) {
              SortPolledHostList();
              DebugPrintHostList();
              matchmakingStatus = eMatchmakingStatus.WaitingToPollAgain;
              timeToPollAgain = Time.realtimeSinceStartup + secondsToWaitForMatchmakingSearch;
            }
            else if (NumJoinableHosts(hosts) > 0) {
              print("QuickMatch: Found matches after " + timeSinceLastSearch + " seconds. Connecting...");
              SortPolledHostList();
              DebugPrintHostList();
              matchmakingStatus = eMatchmakingStatus.Joining;
            } else {
              // A null minimum keeps this branch retrying, while a minimum of 0 hosts on the first
              // empty list.
              if (minQuickMatchSearchTime == null || totalSearchTime < minQuickMatchSearchTime) {
                print("QuickMatch: No joinable matches found yet, retrying in 2 seconds (totalSearchTime=" + totalSearchTime + ", minSearchTime=" + minQuickMatchSearchTime + ")");
                matchmakingStatus = eMatchmakingStatus.WaitingToPollAgain;
                timeToPollAgain = Time.realtimeSinceStartup + 2f;
              }
              else {
                print("QuickMatch: No matches were found, starting new match... (waited for " + timeSinceLastSearch + " seconds)");
                matchmakingStatus = eMatchmakingStatus.Hosting;
              }
            }
          } else if (timeSinceLastSearch > secondsToWaitForMatchmakingSearch) {
            print("QuickMatch: Search timed out, starting new match... (waited for " + timeSinceLastSearch + " seconds)");
            matchmakingStatus = eMatchmakingStatus.Hosting;
          }
          break;
        case eMatchmakingStatus.WaitingToPollAgain:
          // SearchForMatches switches back to Polling but leaves timeQuickMatchSearchStarted, so
          // total search time keeps growing.
          if (Time.realtimeSinceStartup >= timeToPollAgain) {
            SearchForMatches(currentGameName);
            Debug.Log("QuickMatch polling retried at " + lastHostListRequest);
          }
          break;
        case eMatchmakingStatus.Hosting:
          // HostQuickMatch returns false only when InitializeServer fails, and it has already
          // shown a dialog.
          if (!hostMatchPending) {
            if (!HostQuickMatch()) {
              SignalMatchmakingFailed();
            }
          }
          break;
        case eMatchmakingStatus.Joining:
          // Waits while a connect is pending. A failure sends OnFailedToConnect back to this state
          // with joinMatchPending cleared, so the next host is tried.
          if (!joinMatchPending && !disconnecting) {
            if (!JoinQuickMatch()) {
              // Every remaining host was full, closed, incompatible or refused a connect call, so
              // we fall back to hosting and drop any half-open connection.
              Debug.LogWarning("QuickMatch: Failed to find any hosts with available slots, or failed to join them all. Hosting locally...");
              matchmakingStatus = eMatchmakingStatus.Hosting;
              Network.Disconnect();
            }
          }
          break;
        case eMatchmakingStatus.ConnectedAsHost:
          // Registration normally arrives through OnMasterServerEvent. Ten seconds in
          // ConnectedAsHost without it counts as a matchmaking server error.
          if (!masterServerRegistrationSucceeded && matchmakingStateTimer >= secondsToWaitForMatchmakingSearch) {
            Debug.LogError("timed out waiting for master server registration!");
            ShowDialog_MatchmakingServerError();
            SignalMatchmakingFailed();
          }
          break;
        case eMatchmakingStatus.ConnectedAsClient:
          break;
        case eMatchmakingStatus.Failed:
          break;
      }
    }

    /// <summary>
    /// Host-only. Adds or removes AI racers so that humans plus AI equal
    /// min(MIN_RACERS_IN_QUICK_MATCH, maxPlayers). Example: 2 humans, 1 AI and a joining player
    /// make 4 of a desired 5, so one AI is created.
    /// </summary>
    public void UpdateQuickMatchAIPopulation(eNewPlayerJoining playerJoining) {
      if (!IsServer()) {
        Debug.LogError("UpdateQuickMatchAIPopulation should only be called on the server.");
        return;
      }

      int desiredPopulation = Mathf.Min(MIN_RACERS_IN_QUICK_MATCH, maxPlayers);

      // Create or delete random AI racers to top off a quick match.
      // The AI copies the local player's current vehicle config.
      int numHumanRacers = 0;
      int numAIRacers = 0;
      int currentActivePopulation = 0;

      RacerManager mgr = RacerManager.GetInstance();

      // get the current counts for humans and ai racers
      foreach (Racer r in mgr.racers) {
        if (r == null) {
          continue;
        }
        // Null entries are skipped; racers that are neither player nor AI are not counted.
        if (r.IsPlayer()) {
          numHumanRacers++;
        } else if (r.IsAI()) {
          numAIRacers++;
        }
      }
      currentActivePopulation = numHumanRacers + numAIRacers;
      // The connecting player has no racer yet, so they are counted here so their slot is not
      // filled by AI.
      if (playerJoining == eNewPlayerJoining.YES) {
        currentActivePopulation++;
      }
      print("UpdateQuickMatchAIPopulation: Current active population totals: human=" + numHumanRacers + " AI=" + numAIRacers + " playerJoining? " + playerJoining);

      // if the human population is too low, add in some AI to give the impression of other racers
      if (currentActivePopulation < desiredPopulation) {
        int AIToCreate = desiredPopulation - currentActivePopulation;
        // Each AI copies the local player's car config and weapon upgrades, with a random vehicle
        // type and random colours. If the local player or its vehicle is missing, the whole top-up
        // stops.
        while (AIToCreate-- > 0) {
          //only create AI if the local player and his vehicle are active
          RacerPlayer playerToCopy = mgr.racerPlayer;
          if (playerToCopy != null && playerToCopy.VehicleInstance != null && playerToCopy.VehicleInstance.GetCarConfig() != null) {
            // generate a unique AI name
            string newBotName = GetUnusedBotName();

            print("UpdateQuickMatchAIPopulation: Creating AI racer: " + newBotName);

            // create them and register them on the network
            GameObject tempRacerConfigObject = new GameObject();
            RaceAIConfig aiConfig = tempRacerConfigObject.AddComponent<RaceAIConfig>();

            aiConfig.Name = newBotName;
            aiConfig.vehicleConfig = playerToCopy.VehicleInstance.GetCarConfig().ShallowCopy();
            aiConfig.vehicleConfig.VehicleType = GetRandomVehicleName();
            aiConfig.weaponUpgrades = playerToCopy.playerGameData.weaponUpgrades;
            aiConfig.randomCarColors = true;

            // the host is going to drive the AI for everyone
            aiConfig.pickupPowerups = true;
            aiConfig.usePreraceboost = true;
            aiConfig.useShortcutPortals = true;
            aiConfig.usePaidRaceBoost = true;
            // The host creates the AI and drives it for everyone, then registers it with all other
            // peers.
            GameObject newSyncedRacer = mgr.CreateRacerAI(
              aiConfig,
              DestroyOnLoad.NO,
              0 /*racerIndex*/,
              false /*useSyncedRaceLogicConfig*/);

            // cleanup
            GameObject.Destroy(tempRacerConfigObject);

            // register ai racer with the other clients
            Racer ai = newSyncedRacer.GetComponent<Racer>();
            mgr.RegisterLocalRacerWithNetwork(ai, eMigrated.NO, RPCMode.Others);
          } else {
            Debug.LogError("UpdateQuickMatchAIPopulation: Could not create AI racer because local player or his vehicle is invalid.");
            return;
          }
        }
      } else if (currentActivePopulation > desiredPopulation) {
        // too many racers, remove AI
        int numAIToFree = currentActivePopulation - desiredPopulation;
        int numAIFreed = 0;

        // walk the list backwards and free the last added AI racers until we're back at the desired level
        List<Racer> reversedRacerList = new List<Racer>(mgr.GetLocalRacers());
        reversedRacerList.Reverse();
        foreach (Racer r in reversedRacerList) {
          if (r.IsAI() && numAIFreed < numAIToFree) {
            print("UpdateQuickMatchAIPopulation: Removing excess AI: " + r.Name + " " + r.networkView.viewID);
            // Freed through the unreliable view id, the key SyncedFreeRacerByViewID expects for
            // racers.
            RacerManager.GetInstance().SyncedFreeRacerByViewID(r.unreliableNetworkView.viewID);
            numAIFreed++;
          }
        }
      }
    }

    /// <summary>
    /// Draws names until one matches no existing AI racer. Human racer names are not checked.
    /// </summary>
    private string GetUnusedBotName() {
      string newBotName = null;
      RacerManager rm = RacerManager.GetInstance();
      while (newBotName == null) {
        newBotName = GenerateBotName();

        foreach (Racer r in rm.racers) {
          if (r != null && r.IsAI() && r.Name == newBotName) {
            newBotName = null;
            break;
          }
        }
      }
      return newBotName;
    }

    private string GenerateBotName() {
      // Random.Range with int arguments excludes the upper bound, so 0 to 16 map one-to-one onto
      // the 17 cases.
      int choice = UnityEngine.Random.Range(0, 17);
      string botName = null;
      switch (choice) {
        case 0:
          botName = "Mike";
          break;
        case 1:
          botName = "Chris";
          break;
        case 2:
          botName = "Jay";
          break;
        case 3:
          botName = "Mark";
          break;
        case 4:
          botName = "Juan";
          break;
        case 5:
          botName = "Fred";
          break;
        case 6:
          botName = "Scott";
          break;
        case 7:
          botName = "Pete";
          break;
        case 8:
          botName = "George";
          break;
        case 9:
          botName = "Bill";
          break;
        case 10:
          botName = "Gabriel";
          break;
        case 11:
          botName = "Rafael";
          break;
        case 12:
          botName = "Eduardo";
          break;
        case 13:
          botName = "Steve";
          break;
        case 14:
          botName = "Ana";
          break;
        case 15:
          botName = "Tiago";
          break;
        case 16:
          botName = "Daniela";
          break;
      }
      return botName;
    }

    /// <summary>
    /// Friends match counterpart of UpdateQuickMatch. The game name is specific to one host, so
    /// there is no retry or fallback to hosting: a missing or failed match shows a dialog and fails
    /// matchmaking.
    /// </summary>
    private void UpdateFriendsMatch() {
      switch (matchmakingStatus) {
        case eMatchmakingStatus.Idle:
          break;
        case eMatchmakingStatus.TestingConnectionSearch:
          if (connectionTester.doneTesting) {
            SearchForFriendsMatch(currentGameName);
          }
          break;
        case eMatchmakingStatus.TestingConnectionHost:
          // Hosts directly after the test instead of passing through Hosting as quick match does.
          if (connectionTester.doneTesting) {
            HostFriendsMatch();
          }
          break;
        case eMatchmakingStatus.FetchingProxyIP:
          // hosting, only need to fetch proxy ip if we're hosting and want to
          if (!hostUseProxy || fetchedProxyIP) {
            HostFriendsMatch();
          }
          else {
            Logger.AddMessage("Fetching proxy ip...", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
          }
          break;
        case eMatchmakingStatus.Polling:
          float timeSinceLastSearch = Time.realtimeSinceStartup - lastHostListRequest;
          if (hostListReceived) {
            HostData[] hosts = MasterServer.PollHostList();
            // The name already names one host, so any entry counts as the match.
            if (hosts.Length > 0) {
              // Do we have one or more hosts in the server list?
              print("FriendsMatch: Found match after " + timeSinceLastSearch + " seconds. Connecting...");
              SortPolledHostList();
              matchmakingStatus = eMatchmakingStatus.Joining;
            } else {
              Debug.LogError("FriendsMatch: Match doesn't exist or is no longer available! Need to show a dialog or something...");
              ShowDialog_FindFriendFail();
              SignalMatchmakingFailed();
            }
          } else if (timeSinceLastSearch > secondsToWaitForMatchmakingSearch) {
            Debug.LogError("FriendsMatch: Failed to find requested game (" + currentGameName + ")!  Need to show a dialog or something...");
            ShowDialog_FindFriendFail();
            SignalMatchmakingFailed();
          }
          break;
        case eMatchmakingStatus.WaitingToPollAgain:
          // Friends searches never schedule a re-poll, so this state means something went wrong.
          Debug.LogError("WaitingToPollAgain state is not implemented for friends match searches!");
          ShowDialog_JoinFriendFail();
          SignalMatchmakingFailed();
          break;
        case eMatchmakingStatus.Hosting:
          if (!hostMatchPending) {
            if (!HostFriendsMatch()) {
              SignalMatchmakingFailed();
            }
          }
          break;
        case eMatchmakingStatus.Joining:
          if (!joinMatchPending) {
            // Only the first listed host is tried. A full match gets its own dialog.
            NetworkConnectionError e = JoinFoundMatch(0);
            if (e != NetworkConnectionError.NoError) {
              Debug.LogError("FriendsMatch: Failed to join friends match (" + currentGameName + ")!  Need to show a dialog or something...");
              if (e == NetworkConnectionError.TooManyConnectedPlayers) {
                ShowDialog_JoinFriendFailMatchFull();
              }
              else {
                ShowDialog_JoinFriendFail();
              }
              SignalMatchmakingFailed();
            }
          }
          break;
        case eMatchmakingStatus.ConnectedAsHost:
          // Same ten-second master server registration timeout as in quick match.
          if (!masterServerRegistrationSucceeded && matchmakingStateTimer >= secondsToWaitForMatchmakingSearch) {
            Debug.LogError("timed out waiting for master server registration!");
            ShowDialog_MatchmakingServerError();
            SignalMatchmakingFailed();
          }
          break;
        case eMatchmakingStatus.ConnectedAsClient:
          break;
        case eMatchmakingStatus.Failed:
          break;
      }
    }

    // Tasks that are common to all types of network game starts
    private bool CommonStart() {
      // Shared setup for every session start. Returns false without changing state when already
      // started or when the internet is unreachable.
      if (IsStarted()) {
        Debug.LogError("Can't start networking, it's already started.");
        return false;
      }

      // fakeUnreachable makes this test fail on purpose.
      if (Application.internetReachability == NetworkReachability.NotReachable || fakeUnreachable) {
        Logger.AddMessage("Network start aborted -- not reachable!", Logger_Message.eRemoteLog.YES);
        oobUIGarage.ShowWifiOrCableRequiredDialog();
        return false;
      }

      Logger.AddMessage("Starting networking! BaseGameNameQuickMatch=" + BaseGameNameQuickMatch + " internet = " + Application.internetReachability, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.YES);
      Logger.AddMessage("BaseGameNameFriendsMatch=" + BaseGameNameFriendsMatch, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.YES);

      InitBackendServerIps();

      // store current setting for restoration when disconnected
      runInBackgroundSaved = Application.runInBackground;
      // Forced on so the session keeps running without focus. Reset restores the saved value.
      Application.runInBackground = true;

      // Clears per-session values, including the proxy fetch result and error, so a previous
      // failure does not keep this session off the proxy.
      currentRaceCost = 5;
      started = true;
      startedFirstRace = false;
      disconnecting = false;
      joinForceUseNat = false;
      joinViaProxy = false;
      ResetPlayerSlots();
      synchronizedRandomSeed = 0;
      raceStartTime = null;
      raceForceEndTime = null;
      postRaceLobbyEndTime = null;
      raceChooser.Reset();
      errorFetchingProxyIP = null;
      fetchedProxyIP = false;

      // Loads the player's vehicle and blocks its input while matchmaking. An AFK detector is
      // added if missing, then reset and enabled.
      if (playerProfileData) {
        // Block driving while searching for a match
        Racer racerPlayer = playerProfileData.LoadPlayerVehicle();
        if (racerPlayer != null) {
          racerPlayer.inputNotAllowed = true;
          racerPlayer.reliableSyncData.Reset();
          if (racerPlayer.GetComponent<AFKDetector>() == null) {
            racerPlayer.gameObject.AddComponent<AFKDetector>();
          }
          racerPlayer.GetComponent<AFKDetector>().Reset();
          racerPlayer.GetComponent<AFKDetector>().enabled = true;
        }
      }

      return true;
    }

    /// <summary>
    /// Returns true only when the proxy is ready immediately. A profile value starting with
    /// "proxylb" is treated as a load balancer host and fetched asynchronously; anything else is
    /// used as the proxy address with defaultProxyPort.
    /// </summary>
    protected bool FetchProxyIP() {
      fetchedProxyIP = false;
      PlayerProfileData playerData = playerProfileData;
      if (hostUseProxy) {
        string proxyInfo = playerData.CurrentPlayer.GetProxy();
        if (proxyInfo.StartsWith("proxylb")) {
          Logger.AddMessage("Fetching proxy from load balancer: " + proxyInfo, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
          StartCoroutine(GetProxyIPFromLoadBalancer(proxyInfo)); // sets fetchedProxyIP when it returns
        } else {
          Network.proxyIP = proxyInfo;
          Network.proxyPort = defaultProxyPort;
          Logger.AddMessage("Player's proxy = " + Network.proxyIP + ":" + Network.proxyPort, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
          fetchedProxyIP = true;
        }
      }
      return fetchedProxyIP;
    }

    /// <summary>
    /// Friends games are named by appending the host's primary user id to the friends base name. A
    /// missing id, or "0", gets a fixed suffix instead.
    /// </summary>
    protected string GetLocalPlayerFriendsMatchName() {
      string friendsMatchName = null;
      string primaryUserId = playerProfileData ? playerProfileData.PrimaryUserId : null;
      if (!string.IsNullOrEmpty(primaryUserId) && primaryUserId != "0") {
        friendsMatchName = BaseGameNameFriendsMatch + primaryUserId;
      } else {
        friendsMatchName = BaseGameNameFriendsMatch + "1234567890"; // For client developers without primary user ids
      }

      return friendsMatchName;
    }

    /// <summary>
    /// Returns false only if CommonStart refused. Otherwise it hosts now or waits for the
    /// connection test, and the AFK detector is turned off for the friends lobby.
    /// </summary>
    public bool StartFriendsMatch() {
      if (!CommonStart()) {
        return false;
      }

      matchType = eMatchType.FriendsMatch;

      if (RacerManager.GetInstance().racerPlayer && RacerManager.GetInstance().racerPlayer.GetComponent<AFKDetector>())
        RacerManager.GetInstance().racerPlayer.GetComponent<AFKDetector>().enabled = false;

      if (connectionTester.doneTesting) {
        return HostFriendsMatch();
      } else {
        print("FriendsMatch: Host waiting for connection test...");
        matchmakingStatus = eMatchmakingStatus.TestingConnectionHost;
      }

      return true;
    }

    /// <summary>
    /// The first call starts a proxy fetch and returns true while waiting. Later calls from the
    /// FetchingProxyIP state return early until the address or an error arrives, and then actually
    /// start the server.
    /// </summary>
    public bool HostFriendsMatch() {
      if (hostUseProxy && !fetchedProxyIP && string.IsNullOrEmpty(errorFetchingProxyIP)) {
        if (matchmakingStatus == eMatchmakingStatus.FetchingProxyIP || !FetchProxyIP()) {
          matchmakingStatus = eMatchmakingStatus.FetchingProxyIP;
          return true; // started ok but waiting for proxy ip ...
        }
      }

      TestFlightCheckpoints.RaceWithFriends_Host();

      matchmakingStatus = eMatchmakingStatus.Hosting;
      hostMatchPending = true;

      currentGameName = GetLocalPlayerFriendsMatchName();
      Network.incomingPassword = usePassword ? password : string.Empty;
      bool useNat = connectionTester.useNat;
      // Punchthrough is pointless on a carrier data network, so NAT is turned off there.
      if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork) {
        Logger.AddMessage("No point using NAT facilitator since we're on cellular network, punchthrough won't work", Logger_Message.eRemoteLog.YES);
        useNat = false;
      }

      // The proxy is used only when requested, when no fetch error was recorded, and when a usable
      // address and port are set.
      Network.useProxy = hostUseProxy && string.IsNullOrEmpty(errorFetchingProxyIP) && !string.IsNullOrEmpty(Network.proxyIP) && Network.proxyPort > 0;
      Logger.AddMessage("FriendsMatch: Hosting, useNat = " + useNat + " useProxy = " + Network.useProxy, Logger_Message.eRemoteLog.YES);

      Network.InitializeSecurity();
      // With a proxy, maxPlayers connections are allowed, because the proxy itself takes one
      // (JoinFoundMatch subtracts it as well). Without one, 7 clients plus the host make 8.
      NetworkConnectionError error = Network.InitializeServer(Network.useProxy ? maxPlayers : maxPlayers - 1, serverPort, useNat);
      if (error == NetworkConnectionError.NoError) {
        return true;
      }
      // Unlike HostQuickMatch, this path signals matchmaking failure itself.
      Debug.LogWarning("FriendsMatch: Failed to host (error = " + error.ToString() + ")...");
      ShowDialog_FailedToHost(error);
      SignalMatchmakingFailed();
      hostMatchPending = false;
      return false;
    }

    /// <summary>
    /// Any current connection is dropped first so CommonStart does not refuse. The search then runs
    /// now or after the connection test.
    /// </summary>
    public bool JoinFriendsMatch(string friendsGameName) {
      if( IsConnected() )
        Disconnect();

      if (!CommonStart()) {
        return false;
      }

      currentGameName = friendsGameName;
      matchType = eMatchType.FriendsMatch;

      // Make sure we turn off AFK tracking while needed
      if (RacerManager.GetInstance().racerPlayer && RacerManager.GetInstance().racerPlayer.GetComponent<AFKDetector>())
        RacerManager.GetInstance().racerPlayer.GetComponent<AFKDetector>().enabled = false;

      // Show the friends lobby page
      if ( oobUIOnlineWithFriends.Instance )
        oobUIOnlineWithFriends.Instance.ShowWithFriendsLobby();

      if (!connectionTester.doneTesting) {
        connectionTester.UpdateNetworkReachability();
        matchmakingStatus = eMatchmakingStatus.TestingConnectionSearch;
        Debug.Log("FriendsMatch waiting for network test completion");
      }
      else {
        SearchForFriendsMatch(currentGameName);
      }

      return true;
    }

    /// <summary>
    /// Starts a host list request for the friend's specific game name.
    /// </summary>
    private void SearchForFriendsMatch(string matchName) {
      SearchForMatches(matchName);
      Debug.Log("FriendsMatch polling started at " + lastHostListRequest);
    }

    /// <summary>
    /// Clearing the stale list before the request stops Polling from reading old hosts.
    /// hostListReceived stays false until OnMasterServerEvent reports the new list.
    /// </summary>
    private void SearchForMatches(string gameTypeName) {
      Logger.AddMessage("SearchForMatches: gameTypeName=" + gameTypeName, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.YES);
      matchmakingStatus = eMatchmakingStatus.Polling;
      MasterServer.ClearHostList(); // clean out the stale hosts no longer available
      MasterServer.RequestHostList(gameTypeName);
      lastHostListRequest = Time.realtimeSinceStartup;
      hostListReceived = false;
      matchHostListIndex = -1;
    }

    /// <summary>
    /// Vehicles with at least 50% performance upgrades search and host under a separate name.
    /// Example: at 60% the game name gets the _upgraded50 suffix and only matches of that name are
    /// listed.
    /// </summary>
    public bool StartQuickMatch() {
      if (!CommonStart()) {
        return false;
      }

      // Determine which quickmatch games to join/host based on whether the vehicle is considered upgraded
      if (RacerManager.GetInstance().racerPlayer.VehicleInstance.GetCarConfig().GetPerformanceUpgradePercentage() >= 50) {
        currentGameName = BaseGameNameQuickMatch + "_upgraded50";
      }
      else {
        currentGameName = BaseGameNameQuickMatch;
      }

      matchType = eMatchType.QuickMatch;

      if (skipQuickMatchSearch) {
        matchmakingStatus = eMatchmakingStatus.TestingConnectionHost;
      }
      else {
        SearchForQuickMatch();
      }

      return true;
    }

    /// <summary>
    /// Same flow as HostFriendsMatch, but on failure it only shows the dialog and returns false.
    /// The Hosting state then signals the failure.
    /// </summary>
    public bool HostQuickMatch() {
      if (hostUseProxy && !fetchedProxyIP && string.IsNullOrEmpty(errorFetchingProxyIP)) {
        if (matchmakingStatus == eMatchmakingStatus.FetchingProxyIP || !FetchProxyIP()) {
          matchmakingStatus = eMatchmakingStatus.FetchingProxyIP;
          return true; // started ok but waiting for proxy ip ...
        }
      }

      TestFlightCheckpoints.RaceTheWorld_Host();

      matchmakingStatus = eMatchmakingStatus.Hosting;
      hostMatchPending = true;
      Network.incomingPassword = usePassword ? password : string.Empty;
      bool useNat = connectionTester.useNat;
      if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork) {
        Logger.AddMessage("No point using NAT facilitator since we're on cellular network, punchthrough won't work", Logger_Message.eRemoteLog.YES);
        useNat = false;
      }
      Network.useProxy = hostUseProxy && string.IsNullOrEmpty(errorFetchingProxyIP) && !string.IsNullOrEmpty(Network.proxyIP) && Network.proxyPort > 0;
      Logger.AddMessage("QuickMatch: Hosting, useNat = " + useNat + " useProxy = " + Network.useProxy, Logger_Message.eRemoteLog.YES);

      Network.InitializeSecurity();
      NetworkConnectionError error = Network.InitializeServer(Network.useProxy ? maxPlayers : maxPlayers - 1, serverPort, useNat);
      if (error == NetworkConnectionError.NoError) {
        return true;
      }
      Debug.LogWarning("QuickMatch: Failed to host (error = " + error.ToString() + ")...");
      ShowDialog_FailedToHost(error);
      hostMatchPending = false;
      return false;
    }

    /// <summary>
    /// After a forced NAT or proxy retry, the same host is tried again first. Otherwise it walks
    /// forward from matchHostListIndex, skipping closed hosts, and returns true on the first
    /// connect call that succeeds.
    /// </summary>
    private bool JoinQuickMatch() {
      matchmakingStatus = eMatchmakingStatus.Joining;

      // Retry the current host if we are forcing NAT or proxy after a failed connection, otherwise go through the regular host picking loop
      if (joinForceUseNat || joinViaProxy) {
        if (matchHostListIndex >= 0) {
          if (JoinFoundMatch(matchHostListIndex) == NetworkConnectionError.NoError) {
            return true;
          }
        }
      }

      HostData[] hosts = MasterServer.PollHostList();
      while ((matchHostListIndex += 1) < hosts.Length) {
        if (sortedHostList[matchHostListIndex].gameName == "closed") { // don't join games that are closed
          Logger.AddMessage("Ignoring closed match", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
          continue;
        }
        if (JoinFoundMatch(matchHostListIndex) == NetworkConnectionError.NoError) {
          return true;
        }
      }

      return false;
    }

    // return true if proxyInfo seems to be valid
    public bool GetProxyFromString(string proxyInfo, out string ip, out int port) {
      ip = string.Empty;
      port = 0;
      string[] strings = proxyInfo.Split(':');
      for (int i = 0; i < strings.Length; ++i) {
        if (strings[i] == "proxy") {
          if (i + 2 < strings.Length) {
            ip = strings[i + 1];
            int.TryParse(strings[i + 2], out port);
          }
          break;
        }
      }
      return !string.IsNullOrEmpty(ip) && port > 0;
    }


    // Hosts advertise their NAT rank in the host comment. Return true if we were able to parse it.
    public bool GetNATFromString(string hostComment, out int natRank) {
      natRank = 0;
      string[] strings = hostComment.Split(':');
      for (int i = 0; i < strings.Length; ++i) {
        if (strings[i] == "NAT") {
          if (i + 1 < strings.Length) {
            return int.TryParse(strings[i + 1], out natRank);
          }
          break;
        }
      }
      return false;
    }

    /// <summary>
    /// Connects to the proxy address advertised in the host comment. On success, it marks the join
    /// pending and records that NAT was not used, so a later failure will not retry with NAT.
    /// </summary>
    public NetworkConnectionError JoinProxiedHost(string proxyInfo, string hostGuid) {
      NetworkConnectionError e = NetworkConnectionError.NoError;
      connectionTypeToHost = eConnectionType.Proxy;
      int port;
      string ip;
      if (GetProxyFromString(proxyInfo, out ip, out port)) {
        Logger.AddMessage("Host has proxy setup. Connecting via proxy server: " + ip + ":" + port, Logger_Message.eRemoteLog.YES);
        e = usePassword ? Network.Connect(ip, port, password) : Network.Connect(ip, port);
      } else {
        Debug.LogError("Host doesn't have proxy setup. Giving up.");
        e = NetworkConnectionError.ConnectionFailed;
      }

      // mark that we are waiting to be connected
      if (e == NetworkConnectionError.NoError) {
        joinMatchPending = true;
        this.hostGuid = hostGuid;
        joinUsedNat = false;
      }
      return e;
    }

    /// <summary>
    /// Tries one host from sortedHostList. The order of checks is: compatibility, then free
    /// capacity, then connect by proxy, by guid with forced NAT, or by host data.
    /// </summary>
    private NetworkConnectionError JoinFoundMatch(int matchIndex) {//Takes an element from the hostlist of available matches and joins it
      if (matchType == eMatchType.QuickMatch)
        TestFlightCheckpoints.RaceTheWorld_Join();
      else
        TestFlightCheckpoints.RaceWithFriends_Join();

      NetworkConnectionError error = NetworkConnectionError.NoError;
      matchmakingStatus = eMatchmakingStatus.Joining;
      matchHostListIndex = matchIndex;

      HostData hostToJoin = sortedHostList[matchHostListIndex];
      // A proxy-enabled host loses one slot to the proxy connection. Example: limit 8 with a proxy
      // allows 7 connected players.
      int maxConnectedPlayers = hostToJoin.playerLimit;
      int dummyPort;
      string dummyIp;
      if (GetProxyFromString(hostToJoin.comment, out dummyIp, out dummyPort)) {
        maxConnectedPlayers--; // proxy counts as a connection that we can't use
      }

      // Hosts on cellular cannot be punched through, so the connection always goes through their
      // proxy.
      if (hostToJoin.comment.Contains(":Cellular")) {
        Logger.AddMessage("JoinFoundMatch: Host is using cellular network -- force proxy connection", Logger_Message.eRemoteLog.YES);
        joinViaProxy = true;
      }

      string info = string.Format("JoinFoundMatch: host[{0}] info: {1}:{2}, password?={3}, useNat?={4}, players={5}/{6}, comment={7}, guid={8}",
                                    matchHostListIndex, hostToJoin.ip[0], hostToJoin.port, hostToJoin.passwordProtected, hostToJoin.useNat, hostToJoin.connectedPlayers, maxConnectedPlayers, hostToJoin.comment, hostToJoin.guid);
      Logger.AddMessage(info, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.YES);

      if (matchType == eMatchType.FriendsMatch && !IsCompatibleFriendsMatch(hostToJoin.gameType)) {
        Debug.LogError("JoinFoundMatch: Can't join incompatible host. Their game name is " + hostToJoin.gameType + ", our BaseGameName is " + BaseGameNameFriendsMatch);
        error = NetworkConnectionError.IncorrectParameters; // just some generic non-conflicting error enum
      } else if (matchType == eMatchType.QuickMatch && !IsCompatibleQuickMatch(hostToJoin.gameType)) {
        Debug.LogError("JoinFoundMatch: Can't join incompatible host. Their game name is " + hostToJoin.gameType + ", our BaseGameName is " + BaseGameNameQuickMatch);
        error = NetworkConnectionError.IncorrectParameters; // just some generic non-conflicting error enum
      } else if (hostToJoin.connectedPlayers < maxConnectedPlayers) {
        Network.useProxy = false;
        if (joinViaProxy) {
          error = JoinProxiedHost(hostToJoin.comment, hostToJoin.guid);
        } else if (joinForceUseNat) {
          connectionTypeToHost = eConnectionType.Direct;
          error = usePassword ? Network.Connect(hostToJoin.guid, password) : Network.Connect(hostToJoin.guid);
        } else {
          connectionTypeToHost = eConnectionType.Direct;
          error = usePassword ? Network.Connect(hostToJoin, password) : Network.Connect(hostToJoin);
        }
        if (error != NetworkConnectionError.NoError) {
          Debug.LogWarning("JoinFoundMatch: Failed to connect to host  (error = " + error.ToString() + ")...");
        } else {
          joinMatchPending = true;  // now mark that we are waiting to be connected          
          this.hostGuid = hostToJoin.guid;
          joinUsedNat = hostToJoin.useNat || joinForceUseNat;
        }
      } else {
        Debug.LogWarning("JoinFoundMatch: Can't connect to host, match is full...");
        error = NetworkConnectionError.TooManyConnectedPlayers;
      }
      // Both one-shot retry flags are cleared whatever the outcome, so they affect a single
      // attempt.
      joinForceUseNat = false;
      joinViaProxy = false;
      return error;
    }

    /// <summary>
    /// Joins by guid, for example from an invite, without a host list. The index of -1 stops
    /// OnFailedToConnect from attempting a proxy retry for it.
    /// </summary>
    public NetworkConnectionError JoinMatchByGuid(string hostGuid, string hostGameName) {
      matchmakingStatus = eMatchmakingStatus.Joining;
      Network.useProxy = false;
      connectionTypeToHost = eConnectionType.Direct;
      matchHostListIndex = -1; // won't be easily available
      NetworkConnectionError error = usePassword ? Network.Connect(hostGuid, password) : Network.Connect(hostGuid);
      if (error != NetworkConnectionError.NoError) {
        Debug.LogWarning("JoinMatchByGuid: Failed to connect to hostGuid " + hostGuid + " (error = " + error.ToString() + ")...");
      } else {
        joinMatchPending = true;  // now mark that we are waiting to be connected
        this.hostGuid = hostGuid;
        currentGameName = hostGameName;
        joinUsedNat = true; // connecting by guid always uses nat
      }
      return error;
    }

    /// <summary>
    /// Maps NAT rank to the minimum search time before hosting: rank 0 or 1 hosts at the first
    /// empty list, rank 2 waits 5 seconds, rank 3 waits 10, and any higher rank keeps searching.
    /// </summary>
    private void SearchForQuickMatch() {
      TestFlightCheckpoints.RaceTheWorld_Search();

      int natRank = GetNATRank();

      if (natRank <= 1) {
        minQuickMatchSearchTime = 0f;
      }
      else if (natRank == 2) {
        minQuickMatchSearchTime = 5f;
      }
      else if (natRank == 3) {
        minQuickMatchSearchTime = secondsToWaitForMatchmakingSearch;
      }
      else {
        minQuickMatchSearchTime = null;
      }

      // The connection test must finish first. UpdateQuickMatch calls back here once it is done.
      if (!connectionTester.doneTesting) {
        connectionTester.UpdateNetworkReachability();
        matchmakingStatus = eMatchmakingStatus.TestingConnectionSearch;
        Debug.Log("QuickMatch waiting for network test completion");
      } else {
        SearchForMatches(currentGameName);
        Debug.Log("QuickMatch polling started at " + lastHostListRequest);
        // Marks the start of total search time for Polling.
        timeQuickMatchSearchStarted = lastHostListRequest;
      }
    }

    public void Disconnect() {
      // Does nothing unless started. disconnecting is set before Network.Disconnect so the
      // resulting OnDisconnectedFromServer does not try to migrate.
      if (IsStarted()) {
        started = false;
        disconnecting = true;

        if (masterServerRegistrationSucceeded) {
          MasterServer.UnregisterHost();
        }

        Network.Disconnect();

        // Reset runs before the broadcast so listeners see cleared state.
        Reset(); // do this before BroadcastAll to let things unlink if they want

        if (hostMigration.inProgress) {
          hostMigration.CancelMigration();
        }

        if( PlayerProfileData.steam )
          SteamLobby.Leave();

        Logger.AddMessage("NetworkManager disconnected", Logger_Message.eRemoteLog.YES);

        OOB.BroadcastAll("NetworkDisconnected", null);
      }
    }

    /// <summary>
    ///  This is called when a race is exited and the NetworkManager needs to be reset for the next race
    /// </summary>
    public void Reset() {
      // Returns matchmaking, connection and send rate state to idle. The saved background setting
      // is restored last.
      print("NetworkManager reset");

      didDonate = false;
      started = false;
      startedFirstRace = false;
      joinMatchPending = false;
      hostMatchPending = false;
      matchmakingStatus = eMatchmakingStatus.Idle;
      matchType = eMatchType.None;
      masterServerRegistrationSucceeded = false;
      caughtMasterServerConnectError = false;
      caughtNATPunchthroughError = false;
      caughtProxyServerConnectError = false;
      caughtServerReconnectError = false;
      connectionTypeToHost = eConnectionType.None;
      myRacerId = -1;
      currentRaceCost = 5;
      ticketDonorId = null;

      // Send rate bounds, throttle and adjustment history start over for the next session.
      maxSendRate = MAX_NETWORK_SEND_RATE;
      minSendRate = MIN_NETWORK_SEND_RATE;
      sendRateThrottle = 1f;
      lastHostSendRateDecrease = null;
      lastHostSendRateIncrease = null;
      hostSendRateAdjustFine = false;

      GameObject race = GameObject.Find("Race");
      // If we are performing a general reset, but are in the Frontend, remove any remote/ai RacerControllers
      // Can't do this in a race because it's up to the race logic when to do this on a clean up state.
      if (race == null) {
        RacerManager.GetInstance().FreeRemoteRacers();
        RacerManager.GetInstance().FreeLocalRacers();
      }

      // Every remaining racer has its reliable sync data reset, and the local player's AFK
      // detector is reset and disabled.
      foreach (Racer r in RacerManager.GetInstance().racers) {
        if (r != null) {
          r.reliableSyncData.Reset();
          if (r.IsLocalPlayer() && r.GetComponent<AFKDetector>() != null) {
            r.GetComponent<AFKDetector>().Reset();
            r.GetComponent<AFKDetector>().enabled = false;
          }
        }
      }

      raceChooser.Reset();

      // Clear anything that is stored in network manager that may still be alive
      currentGameName = string.Empty;
      // Clears host identity so IsHostGuid and the debug overlay stop pointing at the old host.
      hostGuid = null;
      hostRacer = null;
      Application.runInBackground = runInBackgroundSaved;
    }

    /// <summary>
    /// Proxied players cannot be dropped with CloseConnection, so they are sent a short ProxyMsg
    /// built character by character. Others are closed directly.
    /// </summary>
    public void CloseConnectionTo(NetworkPlayer player, bool sendDisconnectSignal) {
      if (Instance.IsProxiedPlayer(player)) {
        StringBuilder sb = new StringBuilder(4);
        // optimized for gc allocation
        sb.Append('k');
        sb.Append('i');
        sb.Append('l');
        sb.Append('l');
        networkView.RPC("ProxyMsg", player, sb.ToString());
      } else {
        Network.CloseConnection(player, sendDisconnectSignal);
      }
    }

    /// <summary>
    /// True from CommonStart until Disconnect or Reset.
    /// </summary>
    public bool IsStarted() {
      return started;
    }

    /// <summary>
    /// Derived from Unity's peer type. Disconnected or connecting peers return false.
    /// </summary>
    public static bool IsConnected() {
      return Network.peerType == NetworkPeerType.Server || Network.peerType == NetworkPeerType.Client;
    }

    public static bool IsClient() {
      return Network.peerType == NetworkPeerType.Client;
    }

    public static bool IsServer() {
      return Network.peerType == NetworkPeerType.Server;
    }

    public static int GetConnectionCount() {
      return Network.connections.Length;
    }

    /// <summary>
    /// Averages only connections that report a non-negative ping; returns -1 when none do. Integer
    /// division truncates: pings 40, -1 and 61 give 50.
    /// </summary>
    public static int GetPingAverageForAllConnections() {
      int numConnections = 0, averagePingTimeSum = 0, averagePingTime = -1;

      foreach (NetworkPlayer player in Network.connections) {
        int thisPingTime = Network.GetAveragePing(player);
        if (thisPingTime >= 0) {
          numConnections++;
          averagePingTimeSum += thisPingTime;
        }
      }
      if (numConnections > 0) {
        averagePingTime = averagePingTimeSum / numConnections;
      }
      return averagePingTime;
    }

    /// <summary>
    /// Averages time between sync packets, in milliseconds, over remote players whose averager
    /// window is full. Returns -1 when none qualify.
    /// </summary>
    public static int GetAverageSyncPacketTimeForAllConnections() {
      int numConnections = 0, averageSyncPacketTimeSum = 0, averageSyncPacketTime = -1;

      foreach (RacerRemote r in RacerManager.GetInstance().GetRemoteRacerPlayers()) {
        if (r.unreliableSyncData.timeSinceAverager.IsFull()) {
          int thisSyncPacketTime = (int)(r.unreliableSyncData.timeSinceAverager.average * 1000d);
          numConnections++;
          averageSyncPacketTimeSum += thisSyncPacketTime;
        }
      }
      if (numConnections > 0) {
        averageSyncPacketTime = averageSyncPacketTimeSum / numConnections;
      }
      return averageSyncPacketTime;
    }

    /// <summary>
    /// Same measure for one player's racer. Returns -1 if the player has no racer or the window is
    /// not full.
    /// </summary>
    public static int GetAverageSyncPacketTimeForConnection(NetworkPlayer player) {
      foreach(RacerRemote r in RacerManager.GetInstance().GetRemoteRacerPlayers()) {
        if (r.networkView.owner == player) {
          if (r.unreliableSyncData.timeSinceAverager.IsFull()) {
            int averageSyncPacketTime = (int)(r.unreliableSyncData.timeSinceAverager.average * 1000d);
            return averageSyncPacketTime;
          }
        }
      }
      return -1;
    }

    // Networking functions
    public int GetMyRacerId() {
        return myRacerId;
    }

    /// <summary>
    /// Uses the live Network.time even while paused.
    /// </summary>
    public bool IsTimeToStartRace() {
      return raceStartTime != null && Network.time >= raceStartTime;
    }
    public float SecondsSinceRaceStart() {
      // Play starts three seconds after raceStartTime. Returns -1 when unset and 0 before that
      // point. Example: start 100, now 105 gives 2.
      double currentTime = IsPaused() ? pausedNetworkTime.Value : networkTime;

      if (raceStartTime == null) {
        return -1;
      }
      double raceActualStartTime = (double)raceStartTime + 3d;
      return (float)(currentTime > raceActualStartTime ? currentTime - raceActualStartTime : 0);
    }

    public bool IsTimeToForceEndRace() {
      // While paused, the frozen time keeps the deadline from passing.
      double currentTime = IsPaused() ? pausedNetworkTime.Value : Network.time;

      return raceForceEndTime != null && currentTime >= raceForceEndTime;
    }
    public float SecondsUntilForceRaceEnd() {
      // Returns -1 when unset and 0 once the deadline has passed.
      double currentTime = IsPaused() ? pausedNetworkTime.Value : Network.time;

      if (raceForceEndTime == null) {
        return -1;
      }
      return (float)(raceForceEndTime > currentTime ? raceForceEndTime - currentTime : 0);
    }
    public float SecondsUntilPostRaceLobbyEnd() {
      // Same rules as SecondsUntilForceRaceEnd, for the post-race lobby.
      double currentTime = IsPaused() ? pausedNetworkTime.Value : Network.time;

      if (postRaceLobbyEndTime == null) {
        return -1;
      }
      return (float)(postRaceLobbyEndTime > currentTime ? postRaceLobbyEndTime - currentTime : 0);
    }

    /// <summary>
    /// Runs on the host once InitializeServer completes. It registers with the master server and
    /// takes a slot for itself by running PlayerJoinResponse locally.
    /// </summary>
    private void OnServerInitialized(NetworkPlayer player) {
      Debug.Log("Server initialized and ready");
      masterServerRegistrationSucceeded = false;
      hostMatchPending = false;

      if (Network.useProxy) {
        // A zero port from the proxy means it is unusable, so the match continues without a proxy.
        if (player.port > 0) {
          Logger.AddMessage("Successfully started server with proxy support. We are connectable through " + player.ipAddress + ":" + player.port, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
        } else {
          string logMsg = "Proxy server returned invalid port: " + player.port + ". Proxy support disabled for this match.";
          Debug.LogWarning(logMsg);
          Network.useProxy = false;
        }
      }

      // Host comment format read by clients: optional "proxy:IP:PORT", then ":NAT:rank", then
      // ":Cellular" on carrier data. Without a proxy it starts with ":NAT:".
      currentHostComment = Network.useProxy ? "proxy:" + player.ipAddress + ":" + player.port.ToString() : string.Empty;
      currentHostComment = currentHostComment + ":NAT:" + GetNATRank();
      if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork) {
        currentHostComment += ":Cellular";
      }

      // Registers with gameName "open". OnApplicationPause re-registers as "closed" while the host
      // is paused.
      MasterServer.RegisterHost(currentGameName, "open", currentHostComment);
      Logger.AddMessage("Registering host with game name = " + currentGameName + ", comment=" + currentHostComment, Logger_Message.eRemoteLog.YES);

      if (matchmakingStatus == eMatchmakingStatus.Hosting) { // we might have waited for proxy ip
        matchmakingStatus = eMatchmakingStatus.ConnectedAsHost;
      }

      hostGuid = localHostGuid;
      hostRacer = RacerManager.GetInstance().racerPlayer;

      // The host locks the first free slot, normally 0, and that index becomes its racer id.
      int assignedRacerId = LockFirstAvailablePlayerSlot(maxPlayers, Network.player);
      string primaryUserId = playerProfileData.PrimaryUserId;
      PlayerJoinResponse(null, assignedRacerId, false, hostMigration.inProgress, hostMigration.ending, primaryUserId, GetNATRank());

      // if this is a host migration to a new host we don't want to reset the race choices, because the clients already have the current ones.
      if (!hostMigration.inProgress) {
        raceChooser.RandomizeChoices();
      }

      OOB.BroadcastAll("NetworkConnected", null);
    }

    /// <summary>
    /// Runs on the host for each new client. Assigns a slot or refuses a full match, then sends
    /// join data, ticket cost, Steam lobby, race timings and existing AI racers.
    /// </summary>
    void OnPlayerConnected(NetworkPlayer player) {
      Logger.AddMessage("Player " + player + " connected from " + player.ipAddress + ":" + player.port + " guid=" + player.guid, Logger_Message.eRemoteLog.YES);

      // A client connected, so we need to determine the ID of this client.
      int assignedRacerId = LockFirstAvailablePlayerSlot(maxPlayers, player);
      // if the match is already full when they connect then don't accept them
      if (assignedRacerId < 0) {
        Debug.LogWarning("Rejecting Player connect request, match is full!");
        networkView.RPC("ConnectionDeniedMatchFull", player);
        return;
      }

      // Any connection after the first race was loaded counts as joining mid race.
      bool joinedMidRace = startedFirstRace;

      Logger.AddMessage("Sending PlayerJoinResponse: racerId = " + assignedRacerId + ", jip = " + joinedMidRace + ", hostMigrating = " + hostMigration.inProgress + ", migrationEnding = " + hostMigration.ending, Logger_Message.eRemoteLog.YES);

      string primaryUserId = RacerManager.GetInstance().racerPlayer.networkId.PlatformUid;

      rpcSender.SendToPlayer_PlayerJoinResponse(networkView, player, assignedRacerId, joinedMidRace, hostMigration.inProgress, hostMigration.ending, primaryUserId, GetNATRank());

      // inform them of the hosts race cost
      if (PlayerProfileData.requireTickets) {
        Instance.networkView.RPC("SetCurrentRaceCost", player, Instance.currentRaceCost);
      }

      if( PlayerProfileData.steam ) {
        if( SteamLobby.lobbyId != null )
          Instance.networkView.RPC("JoinSteamShadowLobby", player, SteamLobby.lobbyId.Value.ToString());
      }

      if (joinedMidRace) {
        // also send join mid race info
        if (raceStartTime != null) {
          // Sent as seconds relative to now; the client adds them to its clamped message
          // timestamp. The value may be negative once the race has started.
          float secondsToStart = (float)(raceStartTime.Value - Network.time);
          rpcSender.SendToPlayer_SetRaceStartTime(networkView, player, secondsToStart, synchronizedRandomSeed, string.Empty);
        }

        if (SecondsUntilForceRaceEnd() >= 0) {
          rpcSender.SendToPlayer_SetRaceForceEndTime(networkView, player, SecondsUntilForceRaceEnd());
        }

        if (SecondsUntilPostRaceLobbyEnd() >= 0) {
          rpcSender.SendToPlayer_SetPostRaceLobbyEndTime(networkView, player, SecondsUntilPostRaceLobbyEnd());
        }
      }

      // AI are rebalanced here only outside a race. In a race, late joiners take AI slots through
      // FindRacerListSlotForLateJoiner.
      if (matchType == eMatchType.QuickMatch && joinedMidRace && RaceLogic.Instance == null) {
        UpdateQuickMatchAIPopulation(eNewPlayerJoining.YES);
      }

      // send AIs to new player
      foreach (Racer r in RacerManager.GetInstance().GetLocalRacers()) {
        if (r.IsAI()) {
          RacerManager.GetInstance().SendAddRemoteRacerRPC(r, player);
        }
      }

      hostMigration.PlayerConnected(player);
    }

    /// <summary>
    /// Frees the player's racers, buffered RPCs, network objects and slot. A failmark pause owned
    /// by that player is resumed so the game cannot stay frozen.
    /// </summary>
    void OnPlayerDisconnected(NetworkPlayer player) {
      Logger.AddMessage("OnPlayerDisconnected: Clean up after player " + player, Logger_Message.eRemoteLog.YES);
      RacerManager.GetInstance().SyncedFreeRacersOwnedByPlayer(player);
      Network.RemoveRPCs(player);
      Network.DestroyPlayerObjects(player);
      FreePlayerSlot(player);

      if (failmarkPaused && player == lastFailmarkPause.sender) {
        Debug.Log("Disconnected player had paused the game -- resuming...");
        if (IsConnected()) {
          networkView.RPC("LogFailmarkResume", RPCMode.All);
        } else {
          LogFailmarkResume(Network.player);
        }
      }
    }

    //this happens on client
    private void OnConnectedToServer() {
      // Runs on a client when the connection to the host completes.
      Debug.Log("Connected to host");

      // Only a join we started moves the state to ConnectedAsClient.
      if (joinMatchPending) {
        matchmakingStatus = eMatchmakingStatus.ConnectedAsClient;
        joinMatchPending = false;
        if (hostMigration.inProgress) {
          HostMigration.PrintDebug("Successfully connected to new host: " + hostGuid, Logger_Message.eRemoteLog.NO);
        }
      }

      // On a client, slot 0 holds the connection to the host
      playerSlots[0].Reset();
      // On a client, Network.connections holds just the server, so its first entry is the host.
      playerSlots[0].available = false;
      playerSlots[0].player = Network.connections[0];

      OOB.BroadcastAll("NetworkConnected", null);
    }

    /// <summary>
    /// Posts a connection report and a presence command in one signed JSON batch. Only the host id
    /// goes through MiniJSON, which adds its own quotes.
    /// </summary>
    protected void LogConnectedToMatch(string hostProfileId, int hostNAT, bool migration) {
      RacerPlayer myPlayer = RacerManager.GetInstance().racerPlayer;
      string myPlayerProfileId = myPlayer != null ? myPlayer.networkId.PlatformUid : "(null racer)";
      string myPlayerNAT = myPlayer != null ? myPlayer.natRank.ToString() : "(null racer)";
      string jsonMessage = "{\"signed_request\":\"" + playerProfileData.PrimaryAccessToken + "\", " +
          "\"id\":\"" + playerProfileData.PrimaryUserId + "\"," +
          "\"commands\":[" +
          "{\"command\" : \"LogConnectedToMatch\"," +
          "\"gameName\":\"" + currentGameName + "\"," +
          "\"matchType\":\"" + matchType + "\"," +
          "\"host\":" + MiniJSON.Json.Serialize(hostProfileId ?? string.Empty) + "," +
          "\"hostNAT\":\"" + hostNAT + "\"," +
          "\"client\":\"" + myPlayerProfileId + "\"," +
          "\"clientNAT\":\"" + myPlayerNAT + "\"," +
          "\"usingProxy\":\"" + IsConnectedViaProxy() + "\"," +
          "\"migration\":\"" + migration + "\"}, " +
          playerProfileData.GetSetPresenceCommand() + "]}";

      StartCoroutine(DoJsonMessageRequest(jsonMessage));
    }

    /// <summary>
    /// Fire-and-forget: the response is disposed without being read.
    /// </summary>
    private IEnumerator DoJsonMessageRequest(string jsonMessage) {
      WWW w = PlayerProfileData.WWWPostJson(jsonMessage, true, string.Empty);
      yield return w;
      w.Dispose();
      w = null;
    }

    // Joining game failed
    void OnFailedToConnect(NetworkConnectionError error) {
      // Handles connect failures for both roles: host proxy failures, migration failures and, on
      // clients, a retry chain of NAT, then proxy, then the next host.
      Debug.LogError("Could not connect to host: " + error);

      bool couldBeNATError =
        error == NetworkConnectionError.NATPunchthroughFailed ||
        error == NetworkConnectionError.NATTargetConnectionLost ||
        error == NetworkConnectionError.NATTargetNotConnected;

      // When the reconnect error was caught from the log, this error is ignored and the flag
      // cleared.
      if (error == NetworkConnectionError.AlreadyConnectedToServer && caughtServerReconnectError) {
        Debug.LogError("AlreadyConnected error -- and yes we are already Connected. What the hell Unity. Can we ignore this?");
        caughtServerReconnectError = false;
        return;
      }

      if (IsServer()) {
        // A failed proxy connection drops the server and returns to Hosting with the proxy address
        // cleared, so the next attempt hosts without it.
        if (caughtProxyServerConnectError) {
          Debug.LogError("Failed to connect to proxy server! Hosting without it.");
          Network.Disconnect();
          matchmakingStatus = eMatchmakingStatus.Hosting;
          hostMatchPending = false;
          Network.proxyIP = string.Empty;
          Network.proxyPort = 0;
        } else if (couldBeNATError) { // we're the server
          Debug.LogWarning("We are the host, so ignoring this NAT error " + error + ". SOMEONE failed to connect with us or an existing connection went bad? Not sure what this means. Happens after some migrations?");
        } else if (hostMigration.inProgress) {
          hostMigration.FailedToHost();
        } else {
          ShowDialog_WWWRequestFailed("Server OnFailedToConnect");
        }
      } else { // we're a client

        if (hostMigration.inProgress) {
          hostMigration.FailedToConnect(error);
        } 
        else {
          // First fallback: a plain connection that failed gets one retry with forced NAT to the
          // same host.
          if (!joinUsedNat && 
              ((int)error == -5 ||
                error == NetworkConnectionError.ConnectionFailed)) {
            Debug.Log("Trying to connect again using NAT punchthrough...");
            matchmakingStatus = eMatchmakingStatus.Joining;
            joinForceUseNat = true;
          } else if (couldBeNATError && error != NetworkConnectionError.NATTargetNotConnected && matchHostListIndex >= 0 && matchHostListIndex < MasterServer.PollHostList().Length) {
            // force proxy
            Debug.Log("NAT punchthrough failed, trying to connect again via proxy (if supported)...");
            matchmakingStatus = eMatchmakingStatus.Joining;
            joinViaProxy = true;
          } else if (matchType == eMatchType.QuickMatch) {
            matchmakingStatus = eMatchmakingStatus.Joining; // try the next host
          } else if (matchType == eMatchType.FriendsMatch) {
            if (error == NetworkConnectionError.TooManyConnectedPlayers) {
              ShowDialog_JoinFriendFailMatchFull();
            } else {
              ShowDialog_JoinFriendFail();
            }
            SignalMatchmakingFailed();
          }
        }
        // Cleared after the state change so the Joining state can act on the next frame.
        joinMatchPending = false;
      }
    }

    /// <summary>
    /// Separates expected disconnects from a host quitting. Clients that lose the host unexpectedly
    /// start a host migration, except in the friends lobby, where the session just ends.
    /// </summary>
    void OnDisconnectedFromServer(NetworkDisconnection info) {
      if (Network.isServer) {
        Debug.Log("Local server connection disconnected");
      } else if (info == NetworkDisconnection.LostConnection) {
        Debug.Log("Lost connection to the server");
      } else {
        Debug.Log("Successfully diconnected from the server");
      }

      if( PlayerProfileData.steam )
        SteamLobby.Leave();

      // disconnecting marks our own Disconnect or a refused join, which must not start a
      // migration.
      if (!disconnecting && Network.isClient) {
        if (oobUIOnlineWithFriends.Instance != null && oobUIOnlineWithFriends.Instance.Status == oobUIOnlineWithFriends.eStatus.Matchmaking) {
          print("Host quit on us during With Friends Lobby... no migration, just bail");
          ShowDialog_HostQuitFriendsMatchLobby();
          Reset();
          OOB.BroadcastAll("NetworkDisconnected", null);
        } else if (!hostMigration.inProgress) {
          HostMigration.PrintDebug("Host quit on us? Let's try a host migration.", Logger_Message.eRemoteLog.NO);
          DebugAssert.Assert(matchmakingStatus == eMatchmakingStatus.ConnectedAsClient, "Client in unexpected state during host migration: " + matchmakingStatus);
          TestFlightCheckpoints.HostMigration();

          hostMigration.StartMigration();

          // Returns before clearing disconnecting; the flag is already false on this path.
          return;
        }
      }
      disconnecting = false;
    }

    /// <summary>
    /// Schedules a presence update within one second.
    /// </summary>
    private void NetworkDisconnected() {
      RequestPresenceUpdate(1f);
    }

    // Called whenever a create or list request has completed
    void OnMasterServerEvent(MasterServerEvent msEvent) {
      print("MasterServerEvent: " + msEvent);
      // The host list flag lets the Polling states read the list.
      if (msEvent == MasterServerEvent.HostListReceived) {
        hostListReceived = true;
        print("HostListReceived: number of matches = " + MasterServer.PollHostList().Length);
      } else if (msEvent == MasterServerEvent.RegistrationSucceeded) {
        // Only the first registration of a friends match host on Steam creates a Steam lobby;
        // repeated registrations from pause and resume do not.
        if (PlayerProfileData.steam && matchType == eMatchType.FriendsMatch && IsServer() && !masterServerRegistrationSucceeded) {
          SteamLobby.Create(maxPlayers);
        }
        masterServerRegistrationSucceeded = true;
      }
    }

    /// <summary>
    /// A late joiner that became host clears the flag so its next race does not stall.
    /// </summary>
    void OnMigrateBecomeHost() {
      if (joinedLate) {
        Logger.AddMessage("NetworkManager: We joined late and then became host! Need to clear our joined late flag or the next race will hang.", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
        joinedLate = false;
      }
    }

    /// <summary>
    /// Array.Sort with keys sorts the hosts by ascending NAT rank from their comments. Unparsed
    /// ranks count as 0. Example: ranks 3, 1, 2 give the order 1, 2, 3. Lists of zero or one host
    /// are stored as polled.
    /// </summary>
    private void SortPolledHostList() {
      HostData[] originalList = MasterServer.PollHostList();
      if (originalList.Length > 1) {
        int[] naths = new int[originalList.Length];
        for (int i = 0; i < originalList.Length; ++i) {
          GetNATFromString(originalList[i].comment, out naths[i]);
        }
        Array.Sort(naths, originalList);
      }
      sortedHostList = originalList;
    }

    /// <summary>
    /// Logs every sorted host with a 1-based index and its usable player limit.
    /// </summary>
    private void DebugPrintHostList() {
      HostData[] hosts = sortedHostList;
      int index = 1;
      foreach (HostData hostData in hosts) {
        string ip;
        int port;
        int maxConnectedPlayers = hostData.playerLimit;
        if (GetProxyFromString(hostData.comment, out ip, out port)) {
          maxConnectedPlayers--; // proxy counts as a connection that we can't use
        }
        string info = string.Format("Found Match: host[{0}] info: {1}:{2}, password?={3}, useNat?={4}, players={5}/{6}, comment={7}, guid={8} name={9}",
                                      index, hostData.ip[0], hostData.port, hostData.passwordProtected, hostData.useNat, hostData.connectedPlayers, maxConnectedPlayers, hostData.comment, hostData.guid, hostData.gameName);
        Logger.AddMessage(info, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
        index++;
      }
    }

    /// <summary>
    /// Three modes: a plain failmark logged everywhere, a pause that freezes every peer, or a
    /// resume, allowed only for the peer that owns the pause. Pausing is turned into a plain log
    /// outside debug builds.
    /// </summary>
    public void LogSyncedFailmark(string label, bool pause) {
      if (!Debug.isDebugBuild) {
        pause = false;
      }
      RacerPlayer racerPlayer = RacerManager.GetInstance().racerPlayer;
      Vector3 racerPos = Vector3.zero;
      string racerName = "(null)";
      string splineName = "(null)";
      if (racerPlayer) {
        racerPlayer.GetVehiclePosition(out racerPos);
        racerName = racerPlayer.Name;
        if (racerPlayer.raceSpline != null) {
          splineName = racerPlayer.raceSpline.name;
        }
      }
      // The id is network time modulo 10000, truncated. Example: 12345.6 gives 2345.
      int failmarkId = (int)(networkTime % 10000);
      if (!pause) {
        if (IsConnected()) {
          rpcSender.SendToAll_LogFailmark(networkView, label, failmarkId, GetMyRacerId(), racerName, racerPos, splineName, Network.player);
        } else {
          LogFailmark(label, failmarkId, networkTime, GetMyRacerId(), racerName, racerPos, splineName, Network.player);
        }
      } else if (!failmarkPaused) {
        if (IsConnected()) {
          networkView.RPC("LogFailmarkPause", RPCMode.All, label, failmarkId, GetMyRacerId(), racerName, racerPos, splineName, Network.player);
        } else {
          LogFailmarkPause(label, failmarkId, networkTime, GetMyRacerId(), racerName, racerPos, splineName, Network.player);
        }
      } else if (lastFailmarkPause.sender == Network.player) {
        // we own the current pause, so resume
        if (IsConnected()) {
          networkView.RPC("LogFailmarkResume", RPCMode.All);
        } else {
          LogFailmarkResume(Network.player);
        }
      } else {
        Debug.LogError("Can't failmark unpause since we don't own the current pause!");
      }
    }

    [RPC]
    private void SetCurrentRaceCost(int cost) {
      currentRaceCost = cost;
      Racer localRacer = RacerManager.GetInstance().racerPlayer;
      // Also, tell the local player's racer how many tickets they need
      // so that the end of race lobby knows if the player can afford to participate
      PlayerProfileData playerData = playerProfileData;
      if (playerData != null) {
        int ticketsNeeded = Instance.currentRaceCost - playerData.CurrentPlayer.GetTickets();
        if (ticketsNeeded <= 0) {
          localRacer.reliableSyncData.ticketsNeeded = 0;
        }
        else {
          localRacer.reliableSyncData.ticketsNeeded = ticketsNeeded;
        }
      } else {
        localRacer.reliableSyncData.ticketsNeeded = 0;
      }
    }

    [RPC]
    private void JoinSteamShadowLobby( string lobbyId ) {
      if (PlayerProfileData.steam)
        SteamLobby.JoinSteamShadowLobby(lobbyId);
    }

    [RPC]
    private void LogFailmark(string rpcAckId, string label, int failmarkId, int racerId, string racerName, Vector3 racerPos, string splineName, NetworkPlayer sender, NetworkMessageInfo info) {
      LogFailmark(label, failmarkId, info.timestamp, racerId, racerName, racerPos, splineName, sender);
      rpcSender.SendAck(rpcAckId);
    }
    private void LogFailmark(string label, int failmarkId, double timestamp, int racerId, string racerName, Vector3 racerPos, string splineName, NetworkPlayer sender) {
      // Logged as an error so it stands out in logs; DrawDebug shows it for fifteen seconds.
      lastFailmark.label = label;
      lastFailmark.id = failmarkId;
      lastFailmark.timestamp = timestamp;
      lastFailmark.racerId = racerId;
      lastFailmark.racerName = racerName;
      lastFailmark.racerPos = racerPos;
      lastFailmark.splineName = splineName;
      lastFailmark.sender = sender;
      Debug.LogError(lastFailmark);
    }

    [RPC]
    private void LogFailmarkPause(string label, int failmarkId, int racerId, string racerName, Vector3 racerPos, string splineName, NetworkPlayer sender, NetworkMessageInfo info) {
      LogFailmarkPause(label, failmarkId, info.timestamp, racerId, racerName, racerPos, splineName, sender);
    }
    private void LogFailmarkPause(string label, int failmarkId, double timestamp, int racerId, string racerName, Vector3 racerPos, string splineName, NetworkPlayer sender) {
      FailmarkInfo failmarkPause;
      failmarkPause.label = label;
      failmarkPause.id = failmarkId;
      failmarkPause.timestamp = timestamp;
      failmarkPause.racerId = racerId;
      failmarkPause.racerName = racerName;
      failmarkPause.racerPos = racerPos;
      failmarkPause.splineName = splineName;
      failmarkPause.sender = sender;
      Debug.LogError(failmarkPause);
      // Only the first pause freezes time and records the owner; later pause messages are only
      // logged.
      if (!failmarkPaused) {
        // Pause everything (also works for the frontend, which just doesn't have a RaceLogic object)
        Pause();
        failmarkPauseSavedTimeScale = Time.timeScale;
        Time.timeScale = 0;
        failmarkPaused = true;
        lastFailmarkPause = failmarkPause;
        GameObject raceGameObject = GameObject.Find("Race");
        if (raceGameObject) {
          raceGameObject.GetComponent<RaceLogic>().DebugPrintAllRacerPositions();
        }
      }
    }

    [RPC]
    private void LogFailmarkResume(NetworkMessageInfo info) {
      LogFailmarkResume(info.sender);
    }
    private void LogFailmarkResume(NetworkPlayer sender) {
      Debug.Log("FAILMARK RESUME");
      if (failmarkPaused) {
        Unpause();
        Time.timeScale = failmarkPauseSavedTimeScale;
        failmarkPaused = false;
      }
    }

    [RPC]
    void ActivateEndlessRacingMode() {
      if( OOB.environment != OOB.Environment.PROD ) {
        Logger.AddMessage("Endless Racing Mode Activated", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
        endlessRacingMode = true;
      }
    }

    [RPC]
    private void AddRemoteRacer(int playerId, string networkGuid, int natRank, NetworkViewID racerViewID, NetworkViewID reliableViewID, NetworkViewID vehicleViewID, string VehicleType, int VehicleTypeId, int carUpgradesBitmaskLower, int carUpgradesBitmaskUpper, int PaintColorPrimary, int PaintColorSecondary, int ReflectionColor, int GlassTintColor, int StripeColor, int DecalColor, int StripeIndex, int DecalIndex, int PaintFinishIndex, int weaponUpgradesBitmaskLower, int weaponUpgradesBitmaskUpper, bool migrated, bool joinedLate, bool isAI, string name, string facebookUser, bool proxyConnection, NetworkMessageInfo info) {
      print("AddRemoteRacer: " + name + " sent " + (Network.time - info.timestamp) + " seconds ago, time sent: " + info.timestamp + " time now: " + Network.time);

      ulong carUpgradesBitmask = (ulong)carUpgradesBitmaskLower;
      carUpgradesBitmask |= ((ulong)carUpgradesBitmaskUpper) << 32;
      CarConfig vehicleConfig = new CarConfig(VehicleType, VehicleTypeId, carUpgradesBitmask, PaintColorPrimary, PaintColorSecondary, ReflectionColor, GlassTintColor, StripeColor, DecalColor, StripeIndex, DecalIndex, PaintFinishIndex);

      ulong weaponUpgradesBitmask = (ulong)weaponUpgradesBitmaskLower;
      weaponUpgradesBitmask |= ((ulong)weaponUpgradesBitmaskUpper) << 32;
      WeaponUpgradeFlags weaponUpgrades = new WeaponUpgradeFlags(weaponUpgradesBitmask);

      GameObject remoteRacerObject = RacerManager.GetInstance().CreateRacerRemote(playerId, networkGuid, natRank, racerViewID, vehicleConfig, weaponUpgrades, reliableViewID, vehicleViewID, migrated ? eMigrated.YES : eMigrated.NO, isAI, name, facebookUser, proxyConnection);
      Racer racer = remoteRacerObject.GetComponent<Racer>();
      // On clients, this records which racer belongs to the host.
      if (racer.IsHostOwned() && racer.IsPlayer()) {
        hostRacer = racer;
      }

      // a late joiner into a race, we should look for AI to swap out
      if (IsServer() && RaceLogic.Instance && joinedLate) {
        RaceLogic.Instance.FindRacerListSlotForLateJoiner(racer);
      }


      if (racer.IsPlayer() && matchType == eMatchType.FriendsMatch) {
        // Friends match presence is refreshed immediately when the match fills, otherwise within
        // ten seconds.
        if (RacerManager.GetInstance().racers.Count == maxPlayers) { // hit max player count
          RequestPresenceUpdate(0f);
        } else {
          RequestPresenceUpdate(secondsToWaitForMatchmakingSearch);
        }
      }
    }

    void RacerLeft(System.Object msg) {
      // Presence refresh when a racer leaves a friends match.
      if (matchType == eMatchType.FriendsMatch) { // tell us when someone leaves
        RequestPresenceUpdate(secondsToWaitForMatchmakingSearch);
      }
    }

    [RPC]
    private void RemoveRacer(NetworkViewID racerViewID) {
      RacerManager.GetInstance().SyncedFreeRacerByViewID(racerViewID);
    }

    [RPC]
    private void RemoveRacersByGuid(string guid) {
      RacerManager.GetInstance().SyncedFreeRacersByNetworkGuid(guid);
    }

    [RPC]
    void PlayerJoinResponse(string rpcAckId, int assignedRacerId, bool joinedMidRace, bool hostMigrating, bool migrationEnding, string hostProfileId, int hostNAT) {
      print("PlayerJoinResponse: myRacerId = " + assignedRacerId + ", joinedMidRace = " + joinedMidRace + ", hostMigrating = " + hostMigrating + ", migrationEnding = " + migrationEnding + ", host profile id=" + hostProfileId);
      // Still migrating means both sides are migrating and the host has not begun ending it.
      bool wasMigrating = hostMigration.inProgress && hostMigrating && !migrationEnding;
      bool weMigrated = hostMigration.inProgress;
      if (wasMigrating) {
        if (IsClient()) {
          HostMigration.PrintDebug("Woot! We migrated successfully and did not miss the cut-off!", Logger_Message.eRemoteLog.NO);
        }
      } else {
        // We are migrating but the host's migration already ended, so we are too late.
        if (hostMigration.inProgress && !wasMigrating) {
          hostMigration.FailedToJoinInTime();
          return;
        } else if (!hostMigration.inProgress && hostMigrating) {
          HostMigration.PrintDebug("Joined a game that is migrating to new host, so we must enter migration mode...", Logger_Message.eRemoteLog.NO);
          hostMigration.JoinMigrationInProgress();
        }
      }

      myRacerId = assignedRacerId;

      // During a successful migration, the join flag from before the migration is kept.
      if (!wasMigrating) {
        joinedLate = joinedMidRace;
      }

      // Tell the host about our racer(s)
      RacerManager.GetInstance().RegisterAllLocalRacersWithNetwork(wasMigrating ? eMigrated.YES : eMigrated.NO);

      LogConnectedToMatch(hostProfileId, hostNAT, weMigrated);

      // Only clients acknowledge, because the host's own call has no ack id.
      if (Network.isClient) {
        rpcSender.SendAck(rpcAckId);
      }
    }

    [RPC]
    void ConnectionDeniedMatchFull() {
      print("Connection denied by the host! Match was full?");
      disconnecting = true;
      Network.Disconnect();
      RacerManager.GetInstance().FreeRemoteRacers();
      OnFailedToConnect(NetworkConnectionError.TooManyConnectedPlayers);
    }

    // clamp timestamps in case of packetloss in out of order packet situations.
    public static double ClampTimestamp(double msgTimestamp, bool proxyConnection) {
      // Guards against timestamps from the future or, over a proxy, older than three seconds.
      // Example: over a proxy, a message stamped 5 seconds ago becomes now minus 0.25; directly, a
      // future stamp becomes now minus 0.01.
      double timestamp = msgTimestamp;

      // Proxy connections have more overhead.
      double timestampOffset = Network.time - msgTimestamp;
      if (proxyConnection) {
        if (timestampOffset < 0 || timestampOffset > 3) {
          timestamp = Network.time - 0.25;
        }
      } else {
        if (timestampOffset < 0) {
          timestamp = Network.time - 0.01f;
        }
      }

      return timestamp;
    }

    [RPC]
    private void SetRaceStartTime(string rpcAckId, float secondsToWait, int randomSeed, string strInitialStartGridConfig, NetworkMessageInfo msgInfo) {
      raceStartTime = ClampTimestamp(msgInfo.timestamp, IsConnectedViaProxy()) + secondsToWait;
      synchronizedRandomSeed = randomSeed;
      Logger.AddMessage("SetRaceStartTime: raceStartTime = " + raceStartTime + " (" + (raceStartTime - networkTime) + " seconds from now)", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
      print("SetRaceStartTime: synchronizedRandomSeed = " + synchronizedRandomSeed);

      raceForceEndTime = null;
      postRaceLobbyEndTime = null;

      // A start time that arrives while we are still loading means the race starts without us.
      if (loadingRace && !joinedLate) {
        Debug.LogWarning("We are taking too long to load. Host is starting the race without us!");
        joinedLate = true;
      } else {
        // Set grid start order, and check if we have a start grid position
        if (RaceLogic.Instance) {
          List<int> gridOrder = RaceLogic.Instance.SetInitialStartGridConfigFromString(strInitialStartGridConfig);
          // Grid entries are view id hashes. Missing from the list marks us late in three places.
          if (gridOrder == null || !gridOrder.Contains(RacerManager.GetInstance().racerPlayer.unreliableNetworkView.viewID.GetHashCode())) {
            Debug.LogWarning("No grid position assigned to us! Guess we took a little too long to load.");
            joinedLate = true;
            RaceLogic.Instance.joinedLate = true;
            RacerManager.GetInstance().racerPlayer.reliableSyncData.joinedLate = true;
          }
        }
      }
      rpcSender.SendAck(rpcAckId);
    }

    /// <summary>
    /// Shifts the start time by the whole pause length. Example: paused 4 seconds moves a start at
    /// 100 to 104, and the race timer is refreshed.
    /// </summary>
    public void UnpauseRaceTimer() {
      if (raceStartTime != null && IsPaused()) {
        double pauseDuration = Network.time - (double)pausedNetworkTime;

        if (pauseDuration > 0) {
          Logger.AddMessage("game was paused locally for " + pauseDuration + " seconds...add that to raceStartTime", Logger_Message.ePriority.TOP, Logger_Message.eRemoteLog.NO);
          raceStartTime += pauseDuration;
          GameObject raceGameObject = GameObject.Find("Race");
          if (raceGameObject) {
            raceGameObject.GetComponent<RaceLogic>().UpdateRaceTimer();
          }
        }
      }
    }

    [RPC]
    private void SetRaceForceEndTime(string rpcAckId, float secondsToWait, NetworkMessageInfo msgInfo) {
      raceForceEndTime = IsPaused() ? ((double)pausedNetworkTime + secondsToWait) : (ClampTimestamp(msgInfo.timestamp, IsConnectedViaProxy()) + secondsToWait);
      print("SetRaceForceEndTime: raceForceEndTime = " + raceForceEndTime + " (" + SecondsUntilForceRaceEnd() + " seconds from now)");
      if (oobUIHUD.Instance) {
        oobUIHUD.Instance.racePanel.showRaceOverTimer();
      }
      rpcSender.SendAck(rpcAckId);
    }

    public void UnpauseRaceForceEndTime() {
      // Re-bases the remaining time onto the live clock; see Unpause for the order this needs.
      if (SecondsUntilForceRaceEnd() >= 0) {
        print("UnpauseRaceForceEndTime: OLD raceForceEndTime = " + raceForceEndTime + " (" + SecondsUntilForceRaceEnd() + " seconds from now)");
        raceForceEndTime = Network.time + SecondsUntilForceRaceEnd();
        print("UnpauseRaceForceEndTime: NEW raceForceEndTime = " + raceForceEndTime + " (" + (raceForceEndTime - Network.time) + " seconds from now)");
      }
    }

    [RPC]
    private void SetPostRaceLobbyEndTime(string rpcAckId, float secondsToWait, NetworkMessageInfo msgInfo) {
      postRaceLobbyEndTime = IsPaused() ? ((double)pausedNetworkTime + secondsToWait) : (ClampTimestamp(msgInfo.timestamp, IsConnectedViaProxy()) + secondsToWait);
      print("SetPostRaceLobbyEndTime: postRaceLobbyEndTime = " + postRaceLobbyEndTime + " (" + SecondsUntilPostRaceLobbyEnd() + " seconds from now)");

      foreach (RacerPlayer r in RacerManager.GetInstance().GetLocalRacerPlayers()) {
        print("Lobby ending shortly, clearing readyToRace for local player");
        r.reliableSyncData.readyToRace = false;
      }

      // If we joined late, we may still be in time for the next race.
      if (joinedLate) {
        if (SecondsUntilPostRaceLobbyEnd() > 5f) {
          print("SetPostRaceLobbyEndTime: Clearing joinedLate flag");
          joinedLate = false;
        } else {
          print("SetPostRaceLobbyEndTime: Missed the next race join cut-off! Must join at least 5 seconds before the post race lobby ends.");
        }
      }
      rpcSender.SendAck(rpcAckId);
    }

    /// <summary>
    /// Same re-basing as UnpauseRaceForceEndTime.
    /// </summary>
    public void UnpausePostRaceLobbyEndTime() {
      if (SecondsUntilPostRaceLobbyEnd() >= 0) {
        print("UnpausePostRaceLobbyEndTime: OLD postRaceLobbyEndTime = " + postRaceLobbyEndTime + " (" + SecondsUntilPostRaceLobbyEnd() + " seconds from now)");
        postRaceLobbyEndTime = Network.time + SecondsUntilPostRaceLobbyEnd();
        print("UnpausePostRaceLobbyEndTime: NEW postRaceLobbyEndTime = " + postRaceLobbyEndTime + " (" + (postRaceLobbyEndTime - Network.time) + " seconds from now)");
      }
    }

    [RPC]
    private void RestartRace(string rpcAckId, NetworkMessageInfo msgInfo) {
      Logger.AddMessage("Restart current race!", Logger_Message.eRemoteLog.YES);

      GameObject race = GameObject.Find("Race");
      if (race != null && race.GetComponent<RaceLogic>() != null) {

        RaceLogic raceLogic = race.GetComponent<RaceLogic>();
        if (raceLogic.currentState == RACESTATE.RACEOVERSCREEN) {
          oobUIRaceOverPanel.HideUI();
          oobUIRaceOverPanel.HideAllNavigationButtons();
        } else if (raceLogic.currentState == RACESTATE.NET_WAITINGFORPOSTRACELOBBY || raceLogic.currentState == RACESTATE.NET_LOADNEXTRACE) {
          oobUIEndRaceLobby.HideUI();
        }

        GameObject endRaceLobby = GameObject.Find("oobUIEndRaceLobby");
        if (endRaceLobby) {
          endRaceLobby.GetComponent<oobUIEndRaceLobby>().ResetRaceSelection();
          endRaceLobby.GetComponent<oobUIEndRaceLobby>().RemoveAllRacers();
        }

        raceLogic.currentState = RACESTATE.RACECLEANUP;
      } else {
        LogSyncedFailmark("RestartRaceNoRaceObj", false);
      }

      raceStartTime = null;
      synchronizedRandomSeed = 0;
      raceForceEndTime = null;
      postRaceLobbyEndTime = null;
      raceForceStartCountdownTime = networkTime + 20d;
      rpcSender.SendAck(rpcAckId);
    }

    /// <summary>
    /// Clears old deadlines only when the seed for the new race differs from the synchronized one,
    /// so a start time already received for this race survives.
    /// </summary>
    public void LoadRace(string raceName, string levelName, eFirstRace firstRace) {
      print("LoadRace: " + raceName + " on " + (levelName != null ? levelName : "(null") + ", firstRace = " + firstRace);

      // If we are loading a new race, then clear out previous times and the random seed
      if (synchronizedRandomSeed != raceChooser.raceRandomSeed) {
        print("LoadRace current random seed (" + synchronizedRandomSeed + ") doesn't match the seed  (" + raceChooser.raceRandomSeed + ") for race we are loading. Clearing old raceStartTimes, etc.");
        raceStartTime = null;
        synchronizedRandomSeed = 0;
        raceForceEndTime = null;
        postRaceLobbyEndTime = null;
      }
      raceForceStartCountdownTime = networkTime + 20d;

      foreach (Racer r in RacerManager.GetInstance().GetLocalRacers()) {
        if (r.reliableSyncData.readyToRace) {
          print("Loading new race, clearing readyToRace for local racer: " + r.Name);
          r.reliableSyncData.readyToRace = false;
        }
      }

      // Marks the first race as loaded for late join detection, and sets loadingRace until
      // OnLevelWasLoaded.
      startedFirstRace = true;
      loadingRace = true;
      LoadingSpinner.ShowIfLoaded();
      LevelLoader.LoadRaceWithLoadingScreen(raceName, false);
    }

    /// <summary>
    /// Unity calls this after each level load, ending the loading window.
    /// </summary>
    protected void OnLevelWasLoaded() {
      loadingRace = false;
    }

    /// <summary>
    /// The match is identified by the friends game name or by the host guid. The player count is
    /// remote players plus ourselves.
    /// </summary>
    public void ReportStartOfRace(string raceName) {
      if( playerProfileData != null ) {
        string currentScreenName = Instance.matchType == eMatchType.FriendsMatch ? currentGameName : hostGuid;
        int numPlayers = RacerManager.GetInstance().GetRemoteRacerPlayerCount() + 1;
        playerProfileData.RaceStartedSendToServer( raceName, null, currentRaceCost, currentScreenName, RaceStartedDelegateMultiplayer, false, null, ticketDonorId, numPlayers );
        ticketDonorId = null; // only valid for the immediate race
      }
    }

    /// <summary>
    /// Callback for RaceStartedSendToServer; the start data is not used.
    /// </summary>
    private void RaceStartedDelegateMultiplayer( RaceStartData startData ) {
    }

    public delegate void RaceFinishedDelegate();
    /// <summary>
    /// Reports results with the same match identification and player count as ReportStartOfRace.
    /// </summary>
    public void ReportEndOfRaceResults(RaceResults results, RaceFinishedDelegate raceOverDelegate = null) {
      if( playerProfileData != null ) {
        string currentScreenName = matchType == eMatchType.FriendsMatch ? currentGameName : hostGuid;
        int numPlayers = RacerManager.GetInstance().GetRemoteRacerPlayerCount() + 1;
        playerProfileData.RaceFinishedSendToServer( results, null, null, currentScreenName, raceOverDelegate, numPlayers, 0 );
      }
    }

    /// <summary>
    /// Returns every slot to its available default.
    /// </summary>
    private void ResetPlayerSlots() {
      for (int i = 0; i < playerSlots.Length; ++i) {
        playerSlots[i].Reset();
      }
    }

    // Returns player slot index or -1 if no slot remaining.
    private int LockFirstAvailablePlayerSlot(int maxRacers, NetworkPlayer player) {
      // Only indices below maxRacers are considered, so slots at or above maxPlayers are never
      // locked here.
      for (int i = 0; i < maxRacers && i < playerSlots.Length; ++i) {
        if (playerSlots[i].available) {
          playerSlots[i].Reset();
          playerSlots[i].available = false;
          playerSlots[i].player = player;
          return i;
        }
      }
      return -1;
    }

    // Returns player's slot or -1 if not found.
    private int GetPlayerSlot(NetworkPlayer player) {
      // Matches only locked slots, so freed slots with stale player values are ignored.
      for (int i = 0; i < playerSlots.Length; ++i) {
        if (!playerSlots[i].available && player == playerSlots[i].player) {
          return i;
        }
      }
      return -1;
    }

    // Returns player's freed slot or -1 if not found.
    private int FreePlayerSlot(NetworkPlayer player) {
      // Same lookup as GetPlayerSlot, then resets the slot.
      for (int i = 0; i < playerSlots.Length; ++i) {
        if (!playerSlots[i].available && player == playerSlots[i].player) {
          playerSlots[i].Reset();
          return i;
        }
      }
      return -1;
    }

    /// <summary>
    /// Listeners react to the broadcast; the Failed state stops both update routines from doing
    /// anything.
    /// </summary>
    private void SignalMatchmakingFailed() {
      print("Matchmaking failed");
      matchmakingStatus = eMatchmakingStatus.Failed;
      OOB.BroadcastAll("MatchmakingFailed", null);
    }

    /// <summary>
    /// Looks up the racer owned by the player; a player with no racer counts as not proxied.
    /// </summary>
    public bool IsProxiedPlayer(NetworkPlayer player) {
      foreach (Racer r in RacerManager.GetInstance().racers) {
        if (r == null || r.networkView == null) {
          continue;
        }
        if (r.networkView.owner == player) {
          return r.proxyConnection;
        }
      }
      return false;
    }

    /// <summary>
    /// True only when we joined through a host's proxy.
    /// </summary>
    public bool IsConnectedViaProxy() {
      return connectionTypeToHost == eConnectionType.Proxy;
    }

    /// <summary>
    /// The message box is loaded and hidden once, then shown for 7 seconds on each call.
    /// </summary>
    public void ShowJoinedInProgress() {
      if (jipMsgBox == null) {
        jipMsgBox = oobUIMessageBox.Load();
        jipMsgBox.Hide();
      }
      jipMsgBox.Display("race_in_progress_message", 7f, 0f);
    }

    public void HideJoinedInProgress() {
      if (jipMsgBox) {
        jipMsgBox.Hide();
      }
    }

    /// <summary>
    /// Displays the popup message and initialized buttons for a Host Quit being detected.
    /// </summary>
    public void ShowHostQuitDialog() {
      // Each popup below returns early while an internet failure dialog is up, so that dialog
      // stays in front.
      if( internetFailed )
        return;

      oobUIPopup.DestroyAllPopups();
      UnityEngine.Object popupResource = SystemAssets.Load("UI/Common/garsavelUIPopup");
      GameObject popupObject = (GameObject)GameObject.Instantiate(popupResource, new Vector3(0, 0, 0), Quaternion.identity);
      popupObject.name = "garsavelUIPopup";
      oobUIPopup popup = popupObject.GetComponent<oobUIPopup>();
      popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
      popup.SetTitleFromKey("DLG_TITLE_CONNECTION_LOST");
      popup.SetTextFromKey("DLG_BODY_HOST_CONNECTION_LOST");
      popup.SetButton1LabelFromKey("DLG_BUTTON_OK");
      popup.SetButton1Action(popup.CloseBox);
    }

    /// <summary>
    /// Displays the popup message and initialized buttons for a Host Quit being detected in a Friends Match lobby.
    /// It is called when no migration is attempted.
    /// </summary>
    private void ShowDialog_HostQuitFriendsMatchLobby() {
      if( internetFailed )
        return;

      oobUIPopup.DestroyAllPopups();
      UnityEngine.Object popupResource = SystemAssets.Load("UI/Common/garsavelUIPopup");
      GameObject popupObject = (GameObject)GameObject.Instantiate(popupResource, new Vector3(0, 0, 0), Quaternion.identity);
      popupObject.name = "garsavelUIPopup";
      oobUIPopup popup = popupObject.GetComponent<oobUIPopup>();
      popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
      popup.SetTitleFromKey("DLG_TITLE_CONNECTION_LOST");
      popup.SetTextFromKey("DLG_BODY_FRIENDS_CONNECTION_LOST");
      popup.SetButton1LabelFromKey("DLG_BUTTON_OK");
      popup.SetButton1Action(popup.CloseBox);
    }

    /// <summary>
    ///  Displays a popup with something generic about host migration failing.
    /// </summary>
    public void ShowDialog_HostMigrationFailed() {
      if( internetFailed )
        return;

      oobUIPopup.DestroyAllPopups();
      UnityEngine.Object popupResource = SystemAssets.Load("UI/Common/garsavelUIPopup");
      GameObject popupObject = (GameObject)GameObject.Instantiate(popupResource, new Vector3(0, 0, 0), Quaternion.identity);
      // Named so OnDismissMigrationFailedDialog can find and close it.
      popupObject.name = "MigrationFailedPopup";
      oobUIPopup popup = popupObject.GetComponent<oobUIPopup>();
      popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
      popup.SetTitleFromKey("DLG_TITLE_CONNECTION_LOST");
      popup.SetTextFromKey("DLG_BODY_FAILED_TO_RECONNECT");
      popup.SetButton1LabelFromKey("DLG_BUTTON_OK");
      popup.SetButton1Action(OnDismissMigrationFailedDialog);
    }

    /// <summary>
    /// Closes the popup and, if a race is loaded, returns to the garage.
    /// </summary>
    private void OnDismissMigrationFailedDialog() {
      if( internetFailed )
        return;

      oobUIPopup.DestroyAllPopups();
      HostMigration.PrintDebug("Migration failed dialog dismissed", Logger_Message.eRemoteLog.NO);
      GameObject popupObject = GameObject.Find("MigrationFailedPopup");
      if (popupObject) {
        popupObject.GetComponent<oobUIPopup>().CloseBox();
      }

      GameObject raceObject = GameObject.Find("Race");
      if (raceObject) {
        HostMigration.PrintDebug("Cleaning up race and loading garage", Logger_Message.eRemoteLog.NO);
        LevelLoader.BackToGarage();
      }
    }

    private void ShowDialog_FindFriendFail() {
      if( internetFailed )
        return;

      oobUIPopup.DestroyAllPopups();
      UnityEngine.Object popupResource = SystemAssets.Load("UI/Common/garsavelUIPopup");
      GameObject popupObject = (GameObject)GameObject.Instantiate(popupResource, new Vector3(0, 0, 0), Quaternion.identity);
      popupObject.name = "garsavelUIPopup";
      oobUIPopup popup = popupObject.GetComponent<oobUIPopup>();
      popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
      popup.SetTitleFromKey("DLG_TITLE_JOIN_FAILED");
      popup.SetTextFromKey("DLG_BODY_FRIENDS_MATCH_NOT_FOUND");
      popup.SetButton1LabelFromKey("DLG_BUTTON_OK");
      popup.SetButton1Action(popup.CloseBox);
    }

    private void ShowDialog_JoinFriendFail() {
      if( internetFailed )
        return;

      oobUIPopup.DestroyAllPopups();
      UnityEngine.Object popupResource = SystemAssets.Load("UI/Common/garsavelUIPopup");
      GameObject popupObject = (GameObject)GameObject.Instantiate(popupResource, new Vector3(0, 0, 0), Quaternion.identity);
      popupObject.name = "garsavelUIPopup";
      oobUIPopup popup = popupObject.GetComponent<oobUIPopup>();
      popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
      popup.SetTitleFromKey("DLG_TITLE_JOIN_FAILED");
      popup.SetTextFromKey("DLG_BODY_FRIENDS_MATCH_JOIN_FAILED");
      popup.SetButton1LabelFromKey("DLG_BUTTON_OK");
      popup.SetButton1Action(popup.CloseBox);
    }

    private void ShowDialog_JoinFriendFailMatchFull() {
      if( internetFailed )
        return;

      oobUIPopup.DestroyAllPopups();
      UnityEngine.Object popupResource = SystemAssets.Load("UI/Common/garsavelUIPopup");
      GameObject popupObject = (GameObject)GameObject.Instantiate(popupResource, new Vector3(0, 0, 0), Quaternion.identity);
      popupObject.name = "garsavelUIPopup";
      oobUIPopup popup = popupObject.GetComponent<oobUIPopup>();
      popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
      popup.SetTitleFromKey("DLG_TITLE_JOIN_FAILED");
      popup.SetTextFromKey("DLG_BODY_FRIENDS_MATCH_FULL");
      popup.SetButton1LabelFromKey("DLG_BUTTON_OK");
      popup.SetButton1Action(popup.CloseBox);
    }

    /// <summary>
    /// The localized body contains {1}, replaced with the error name.
    /// </summary>
    private void ShowDialog_FailedToHost(NetworkConnectionError error) {
      if( internetFailed )
        return;

      oobUIPopup.DestroyAllPopups();
      UnityEngine.Object popupResource = SystemAssets.Load("UI/Common/garsavelUIPopup");
      GameObject popupObject = (GameObject)GameObject.Instantiate(popupResource, new Vector3(0, 0, 0), Quaternion.identity);
      popupObject.name = "garsavelUIPopup";
      oobUIPopup popup = popupObject.GetComponent<oobUIPopup>();
      popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
      popup.SetTitleFromKey("DLG_TITLE_CREATE_MATCH_FAILED");
      string body = Language.Get("DLG_BODY_CREATE_MATCH_FAILED");
      popup.SetText(body.Replace("{1}", error.ToString()));
      popup.SetButton1LabelFromKey("DLG_BUTTON_OK");
      popup.SetButton1Action(popup.CloseBox);
    }

    /// <summary>
    /// The body's {1} is replaced with the server name.
    /// </summary>
    public void ShowServerConnectionErrorDialog(string serverName) {
      if( internetFailed )
        return;

      oobUIPopup.DestroyAllPopups();
      UnityEngine.Object popupResource = SystemAssets.Load("UI/Common/garsavelUIPopup");
      GameObject popupObject = (GameObject)GameObject.Instantiate(popupResource, new Vector3(0, 0, 0), Quaternion.identity);
      popupObject.name = "garsavelUIPopup";
      oobUIPopup popup = popupObject.GetComponent<oobUIPopup>();
      popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
      popup.SetTitleFromKey("DLG_TITLE_NETWORK_ERROR");
      string body = Language.Get("DLG_BODY_SERVER_CONNECT_ERROR");
      popup.SetText(body.Replace("{1}", serverName));
      popup.SetButton1LabelFromKey("DLG_BUTTON_OK");
      popup.SetButton1Action(popup.CloseBox);
      popup.SetButton1Colors_Cancel();
    }

    private void ShowDialog_MatchmakingServerError() {
      if( internetFailed )
        return;

      oobUIPopup.DestroyAllPopups();
      UnityEngine.Object popupResource = SystemAssets.Load("UI/Common/garsavelUIPopup");
      GameObject popupObject = (GameObject)GameObject.Instantiate(popupResource, new Vector3(0, 0, 0), Quaternion.identity);
      popupObject.name = "garsavelUIPopup";
      oobUIPopup popup = popupObject.GetComponent<oobUIPopup>();
      popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
      popup.SetTitleFromKey("DLG_TITLE_NETWORK_ERROR");
      popup.SetTextFromKey("DLG_BODY_MATCHMAKING_SERVER_ERROR");
      popup.SetButton1LabelFromKey("DLG_BUTTON_OK");
      popup.SetButton1Action(popup.CloseBox);
    }

    /// <summary>
    /// Sets internetFailed first so repeated calls show nothing. Any session is disconnected.
    /// Outside Steam, a reload popup appears and time is frozen.
    /// </summary>
    public void ShowDialog_InternetConnectionRequired() {
      // Only show if we aren't already displaying the dialog
      if (internetFailed) {
        return;
      }
      internetFailed = true;

      if( IsStarted() ) {
        Debug.Log( "Internet failed while connected to a session -- disconnecting/cleaning up" );
        Disconnect();
      }

      oobUIPopup.DestroyAllPopups();

      if( !PlayerProfileData.steam ) {
        UnityEngine.Object popupResource = SystemAssets.Load("UI/Common/garsavelUIPopup");
        GameObject popupObject = (GameObject)GameObject.Instantiate(popupResource, new Vector3(0, 0, 0), Quaternion.identity);
        popupObject.AddComponent<DontDestroyOnLoad>();
        popupObject.name = "garsavelUIPopup";
        oobUIPopup popup = popupObject.GetComponent<oobUIPopup>();
        popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
        popup.SetTitleFromKey("DLG_TITLE_NETWORK_ERROR");
        popup.SetTextFromKey("DLG_BODY_INTERNET_CONNECTION_ERROR");
        popup.SetButton1LabelFromKey("DLG_BUTTON_RELOAD");
        popup.SetButton1Action(Instance.ReloadWebPage);

        PauseTime();
      }

      OOB.BroadcastAll("OnInternetFailed", null);
    }

    /// <summary>
    /// During shutdown nothing is shown. Before any UI exists, the dialog is deferred to the
    /// garage's first frame; otherwise the session is disconnected and a reload popup shows the
    /// error.
    /// </summary>
    public void ShowDialog_WWWRequestFailed(string error) {
      if ( quittingApplication ) {
        Debug.Log("Not showing Network Error dialog because we're shutting down! WWW Request Failed: " + error);
        return;
      }

      // Only show if we aren't already displaying the dialog
      if (internetFailed) {
        return;
      }
      internetFailed = true;

      if( oobUIGarage.Instance == null && RaceLogic.Instance == null ) {
        // We don't yet have a UI!
        Debug.Log( "WWW Network Error during startup? Show an error when garage finishes loading." );

        oobUIGarage.firstFrameAction = ShowDialog_GarageNetworkError;
        return;
      }

      if (IsStarted()) {
        Debug.Log("A WWW Request failed while connected to a session -- disconnecting!!!" );
        Disconnect();
      }

      oobUIPopup.DestroyAllPopups();

      Debug.LogError("Network Error dialog, WWW Request Failed: " + error );
      UnityEngine.Object popupResource = SystemAssets.Load("UI/Common/garsavelUIPopup");
      if (popupResource) {
        GameObject popupObject = (GameObject)GameObject.Instantiate(popupResource, new Vector3(0, 0, 0), Quaternion.identity);
        popupObject.AddComponent<DontDestroyOnLoad>();
        popupObject.name = "garsavelUIPopup";
        oobUIPopup popup = popupObject.GetComponent<oobUIPopup>();
        popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
        popup.SetTitleFromKey("DLG_TITLE_NETWORK_ERROR");
        string body = Language.Get("DLG_BODY_INTERNET_OR_BACKEND_CONNECTION_ERROR_DETAILED");
        popup.SetText(body.Replace("{1}", error));
        popup.SetButton1LabelFromKey("DLG_BUTTON_RELOAD");
        popup.SetButton1Action(Instance.ReloadWebPage);
        PauseTime();
      } else {
        Debug.LogError("Failed to find the popup dialog resource! Not loaded yet?");
      }
    }

    /// <summary>
    /// Hides the garage behind a network error popup. On Steam its button quits the application;
    /// elsewhere it reloads.
    /// </summary>
    protected void ShowDialog_GarageNetworkError() {
      oobUIPopup.DestroyAllPopups();

      Debug.LogError("Garage Network Error dialog (a WWW Request Failed earlier?)" );
      oobUIGarage.Instance.gameObject.active = false;
      UnityEngine.Object popupResource = SystemAssets.Load("UI/Common/garsavelUIPopup");
      if (popupResource) {
        GameObject popupObject = (GameObject)GameObject.Instantiate(popupResource, new Vector3(0, 0, 0), Quaternion.identity);
        popupObject.AddComponent<DontDestroyOnLoad>();
        popupObject.name = "garsavelUIPopup";
        oobUIPopup popup = popupObject.GetComponent<oobUIPopup>();
        popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
        popup.SetTitleFromKey("DLG_TITLE_NETWORK_ERROR");
        if( PlayerProfileData.steam ) {
          popup.SetTextFromKey("DLG_BODY_INTERNET_OR_BACKEND_CONNECTION_ERROR_STEAM");
          popup.SetButton1LabelFromKey("DLG_BUTTON_OK");
          popup.SetButton1Action(Application.Quit);
        } else {
          popup.SetTextFromKey("DLG_BODY_INTERNET_OR_BACKEND_CONNECTION_ERROR");
          popup.SetButton1LabelFromKey("DLG_BUTTON_RELOAD");
          popup.SetButton1Action(Instance.ReloadWebPage);
        }
      } else {
        Debug.LogError("Failed to find the popup dialog resource! Not loaded yet?");
      }
    }

    /// <summary>
    /// Same blocking reload popup as the internet dialog, raised when the master server or
    /// facilitator cannot be reached.
    /// </summary>
    public void ShowDialog_MasterServerConnectFailed() {
      // Only show if we aren't already displaying the dialog
      if (internetFailed) {
        return;
      }
      internetFailed = true;

      if( IsStarted() ) {
        Debug.Log("MasterServerConnect failed while connected to a session -- disconnecting!!!" );
        Disconnect();
      }

      oobUIPopup.DestroyAllPopups();

      Debug.LogError("Network Error dialog, MasterServerConnectFailed" );
      UnityEngine.Object popupResource = SystemAssets.Load("UI/Common/garsavelUIPopup");
      GameObject popupObject = (GameObject)GameObject.Instantiate(popupResource, new Vector3(0, 0, 0), Quaternion.identity);
      popupObject.AddComponent<DontDestroyOnLoad>();
      popupObject.name = "garsavelUIPopup";
      oobUIPopup popup = popupObject.GetComponent<oobUIPopup>();
      popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
      popup.SetTitleFromKey("DLG_TITLE_NETWORK_ERROR");
      popup.SetTextFromKey("DLG_BODY_INTERNET_OR_BACKEND_CONNECTION_ERROR");
      popup.SetButton1LabelFromKey("DLG_BUTTON_RELOAD");
      popup.SetButton1Action(Instance.ReloadWebPage);

      PauseTime();
    }

    /// <summary>
    /// Broadcasts so the ticket menu opens wherever it listens.
    /// </summary>
    public void ShowOutOfTicketsMenu() {
      OOB.BroadcastAll( "OutOfTicketsOpenMenu", null ); 
    }

    /// <summary>
    /// Sets quittingApplication so no other dialog replaces this one. Its button reloads.
    /// </summary>
    public void ShowDialog_KickedForInactivity() {
      // Only show if we aren't already displaying the dialog
      
      if (quittingApplication) {
        Debug.Log("Not showing Kicked For Inactivity Dialog because we're shutting down!");
        return;
      }

      if( internetFailed )
        return;

      quittingApplication = true;

      if ( IsStarted() )
        Disconnect();

      oobUIPopup.DestroyAllPopups();

      Debug.LogError("ShowDialog_KickedForInactivity" );
      UnityEngine.Object popupResource = SystemAssets.Load("UI/Common/garsavelUIPopup");
      if (popupResource) {
        GameObject popupObject = (GameObject)GameObject.Instantiate(popupResource, new Vector3(0, 0, 0), Quaternion.identity);
        popupObject.AddComponent<DontDestroyOnLoad>();
        popupObject.name = "garsavelUIPopup";
        oobUIPopup popup = popupObject.GetComponent<oobUIPopup>();
        popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
        popup.SetTitleFromKey("DLG_TITLE_KICK_INACTIVE_PLAYER");
        popup.SetTextFromKey("DLG_BODY_KICK_INACTIVE_PLAYER");
        popup.SetButton1LabelFromKey("DLG_BUTTON_OK");
        popup.SetButton1Action( ReloadWebPage );
        PauseTime();
      } else {
        Debug.LogError("Failed to find the popup dialog resource! Not loaded yet?");
      }
    }

    /// <summary>
    /// Sets both blocking flags; its button reloads.
    /// </summary>
    public void ShowDialog_LostWiFi() {
      // Only show if we aren't already displaying the dialog
      
      if ( quittingApplication ) {
        Debug.Log( "Not showing Lost WiFi Dialog because we're shutting down!" );
        return;
      }

      if ( internetFailed )
        return;

      internetFailed = true;
      quittingApplication = true;

      if ( IsStarted() )
        Disconnect();

      oobUIPopup.DestroyAllPopups();

      Debug.LogError("ShowLostWiFiDialog" );
      UnityEngine.Object popupResource = SystemAssets.Load("UI/Common/garsavelUIPopup");
      if( popupResource ) {
        GameObject popupObject = (GameObject)GameObject.Instantiate(popupResource, new Vector3(0, 0, 0), Quaternion.identity);
        popupObject.AddComponent<DontDestroyOnLoad>();
        popupObject.name = "garsavelUIPopup";
        oobUIPopup popup = popupObject.GetComponent<oobUIPopup>();
        popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
        popup.SetTitleFromKey("DLG_TITLE_KICK_LOST_WIFI");
        popup.SetTextFromKey("DLG_BODY_KICK_LOST_WIFI");
        popup.SetButton1LabelFromKey("DLG_BUTTON_OK");
        popup.SetButton1Action(ReloadWebPage);
        PauseTime();
      } else {
        Debug.LogError("Failed to find the popup dialog resource! Not loaded yet?");
      }
    }

    /// <summary>
    /// In the garage outside a race, this only informs the player. Elsewhere the button reloads and
    /// time is frozen.
    /// </summary>
    public void ShowDialog_KickedForEnteringBackgroundMode() {
      // Only show if we aren't already displaying the dialog
      if (quittingApplication) {
        Debug.Log("Not showing Kicked For Entering Background Mode Dialog because we're shutting down!");
        return;
      }

      if (internetFailed) {
        return;
      }

      if( IsStarted() )
        Disconnect();

      oobUIPopup.DestroyAllPopups();

      Debug.LogError("ShowKickedForEnteringBackgroundMode" );
      UnityEngine.Object popupResource = SystemAssets.Load("UI/Common/garsavelUIPopup");
      if (popupResource) {
        GameObject popupObject = (GameObject)GameObject.Instantiate(popupResource, new Vector3(0, 0, 0), Quaternion.identity);
        popupObject.AddComponent<DontDestroyOnLoad>();
        popupObject.name = "garsavelUIPopup";
        oobUIPopup popup = popupObject.GetComponent<oobUIPopup>();
        popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
        popup.SetTitleFromKey("DLG_TITLE_KICK_APP_ENTERED_BACKGROUND_MODE");
        popup.SetTextFromKey("DLG_BODY_KICK_APP_ENTERED_BACKGROUND_MODE");
        popup.SetButton1LabelFromKey("DLG_BUTTON_OK");
        popup.SetButton1Action(popup.CloseBox);
        popup.SetButton1Colors_Cancel();

        // In the garage this is just to let them know; otherwise reload
        if (oobUIGarage.Instance == null  || RaceLogic.Instance != null) {
            popup.SetButton1Action( ReloadWebPage );
            PauseTime();
        }
      } else {
        Debug.LogError("Failed to find the popup dialog resource! Not loaded yet?");
      }
    }

    /// <summary>
    /// Leaves the race or returns to the garage, then clears both blocking flags, removes popups
    /// and restores the time scale.
    /// </summary>
    private void ReloadWebPage() {
      print( "ReloadWebPage()..." );

      if( RaceLogic.Instance ) {
        RaceLogic.Instance.QuitRaceToFrontend();
      } else {
        LoadingSpinner.ShowIfLoaded();
        LevelLoader.BackToGarage();
      }

      quittingApplication = false;
      internetFailed = false;
      oobUIPopup.DestroyAllPopups();
      UnpauseTime();
    }

    private string[] vehicleNames = new string[] { "oob_Jeep01_resource", "oob_Muscle01_resource", "oob_Prototype03_resource", "oob_Prototype04_resource", "oob_Van01_resource" };

    /// <summary>
    /// Random.Range excludes the upper bound, so every name can be picked.
    /// </summary>
    private string GetRandomVehicleName() {
      int randomIndex = UnityEngine.Random.Range(0,vehicleNames.Length);
      return vehicleNames [randomIndex];
    }

    float maxSendRate = MAX_NETWORK_SEND_RATE;
    float minSendRate = MIN_NETWORK_SEND_RATE;

    /// <summary>
    /// Turns Unity network error log lines into the caught flags. Matching is by message prefix and
    /// by the configured proxy, facilitator or master server address in the text.
    /// </summary>
    private void LogHandler(string logString, string stackTrace, LogType type) {
      if (type == LogType.Error) {
        // Catch logs for connection diagnostics steps.
        if (logString.StartsWith("Failed to connect to master server")) {
          caughtMasterServerConnectError = true;
        } else if (logString.StartsWith("Failed to request view id batch")) {
          // no need to do anything here
        } else if (logString.StartsWith("The connection request to ") && logString.Contains("failed")) {
          // e.g. "The connection request to 127.0.0.1:31000 failed. Is the server running and do you have the correct IP and port?"
          if (Network.useProxy && logString.Contains(Network.proxyIP + ":" + Network.proxyPort)) {
            Logger.AddMessage("Caught proxy server connection failure error!", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
            caughtProxyServerConnectError = true;
          } else if (logString.Contains(Network.natFacilitatorIP)) {
            Logger.AddMessage("Caught facilitator connection failure!", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
            caughtMasterServerConnectError = true;
          } else if (logString.Contains(MasterServer.ipAddress + ":" + MasterServer.port)) {
            Logger.AddMessage("Caught master server connection failure!", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
            caughtMasterServerConnectError = true;
          } else {
            Logger.AddMessage("Caught a 'connection request to' error but didn't match anything!", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
          }
        } else if (logString.StartsWith("Receiving NAT punchthrough") && logString.Contains("failed")) {
          Logger.AddMessage("Caught NAT punchthrough failure: receiving punchthrough failed!", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
          caughtNATPunchthroughError = true;
        } else if (logString.StartsWith("Unhandled message") && logString.Contains(Network.natFacilitatorIP)) {
          Logger.AddMessage("Caught NAT punchthrough failure: unresponsive NAT target!", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
          caughtUnresponsiveNATTargetError = true;
        } else if (logString.StartsWith("Failed to connect to") && logString.Contains("because this system is already connected.") && logString.Contains(MasterServer.ipAddress)) {
          Logger.AddMessage("caughtServerReconnectError (masterserver or NAT)!", Logger_Message.eRemoteLog.YES);
          caughtServerReconnectError = true;
        }
      }
    }

    private void OnApplicationFocus(bool hasFocus) {
      Logger.AddMessage("OnApplicationFocus: " + hasFocus, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
    }

    /// <summary>
    /// Pausing tells the peers and, on the host, re-registers the match as closed. Resuming within
    /// 5 seconds reopens it; a longer pause kicks us with a dialog.
    /// </summary>
    private void OnApplicationPause(bool paused) {
      if (paused) {
        realtimeWhenAppPaused = Time.realtimeSinceStartup;
        Logger.AddMessage("App paused at " + realtimeWhenAppPaused, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
        if (IsConnected()) {
          networkView.RPC("RemotePlayerPausedApp", IsServer() ? RPCMode.Others : RPCMode.Server);
          if (IsServer()) {
            Logger.AddMessage("marking game as closed since host is paused", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
            MasterServer.RegisterHost(currentGameName, "closed", currentHostComment);
          }
        }
      } else {
        if (realtimeWhenAppPaused != null) {
          float pauseDurationRealtime = Time.realtimeSinceStartup - (float)realtimeWhenAppPaused;
          Logger.AddMessage("App UN-paused, was paused for " + pauseDurationRealtime + "(realtime) ", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
          if (IsConnected()) {
            if (pauseDurationRealtime > 5) {
              ShowDialog_KickedForEnteringBackgroundMode();
            } else {
              networkView.RPC("RemotePlayerResumedApp", IsServer() ? RPCMode.Others : RPCMode.Server);
              if (IsServer()) {
                Logger.AddMessage("marking game as open since host resumed in time", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
                MasterServer.RegisterHost(currentGameName, "open", currentHostComment);
              }
            }
          }
          realtimeWhenAppPaused = null;
        }
      }
    }

    private void OnApplicationQuit() {
      quittingApplication = true;
    }

    [RPC]
    public void UpdateTicketsNeeded( string racerGuid ) {
      // Refresh the end of race lobby gui
      GameObject lobby = GameObject.Find("oobUIEndRaceLobby");
      if( lobby ) {
        Racer r = RacerManager.GetInstance().GetRacerByNetworkGuid(racerGuid);
        if( r != null )
          lobby.GetComponent<oobUIEndRaceLobby>().UpdatePlayerBoughtTickets(r.networkId);
      }
    } 

    [RPC]
    void QueryPlayerStuckState(NetworkMessageInfo msgInfo) {
      Logger.AddMessage(msgInfo.sender + " is stuck waiting for race start...", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
      RacerPlayer racerPlayer = RacerManager.GetInstance().racerPlayer;
      string racerPlayerName = "(null)";
      if (racerPlayer) {
        racerPlayerName = racerPlayer.Name;
      }
      string response = string.Empty;
      string prefix = "STUCK_WAITING response " + (IsServer() ? "HOST " : string.Empty) + racerPlayerName + ": ";
      response += prefix + "Current realtime is: " + Time.realtimeSinceStartup + " Network.time is: " + Network.time;
      response += "\n" + prefix + "TimeToStartRace? " + IsTimeToStartRace();
      response += "\n" + prefix + "joinedLate? " + joinedLate;
      if (RaceLogic.Instance) {
        response += "\n" + prefix + "race name=" + RaceLogic.Instance.raceSceneName;
        response += "\n" + prefix + "AreRemoteRacersReady? " + RaceLogic.Instance.AreRemoteRacersReady();
        response += "\n" + prefix + "RaceState? " + RaceLogic.Instance.currentState + " stateTimer=" + RaceLogic.Instance.stateTimer;
        response += "\n" + prefix + "raceTimer=" + RaceLogic.Instance.raceTimer;
      } else {
        response += "\n" + prefix + "RaceLogic is NULL!";
      }
      response += "\n" + prefix + "raceStartTime=" + raceStartTime;
      response += "\n" + prefix + "raceForceEndTime=" + raceForceEndTime;
      response += "\n" + prefix + "postRaceLobbyEndTime=" + postRaceLobbyEndTime;
      response += "\n" + prefix + "migration? " + Instance.hostMigration.inProgress;
      if (racerPlayer != null && racerPlayer.GetComponent<AFKDetector>() != null) {
        response += "\n" + prefix + "AFKTime=" + racerPlayer.GetComponent<AFKDetector>().GetAFKTime();
      }
      foreach (Racer r in RacerManager.GetInstance().racers) {
        response += "\n" + prefix + "Racer=";
        if (r) {
          response += r.Name + (r.IsAI() ? " BOT" : " HUM") + (r.IsRemote() ? " Remote" : " Local") + " raceState=" + r.reliableSyncData.raceState + " ready?" + r.reliableSyncData.readyToRace + " late?" + r.reliableSyncData.joinedLate;
        } else {
          response += "NULL ?!?!";
        }
      }
      Instance.networkView.RPC("RespondPlayerStuckState", msgInfo.sender, response);
    }

    /// <summary>
    /// Asset download failures show the network error dialog.
    /// </summary>
    void AssetDownloadFailed( WWW failedRequest ) {
      ShowDialog_WWWRequestFailed( "AssetDownloadFailed" );
    }

    // Scale the send rate down as the number of active racers goes up.
    private void UpdateNetworkSendRate() {
      // Counts local racers plus remote ones with a valid connection. Example: 5 racers gives f =
      // 0.5, so lerp(15, 8) = 11.5; with throttle 0.6, Network.sendRate becomes 6.9.
      int numNonStaleRacers = 0;
      foreach (Racer r in RacerManager.GetInstance().racers) {
        if (r != null) {
          if (!r.IsRemote() || r.networkConnectionValid) {
            numNonStaleRacers++;
          }
        }
      }

      if (numNonStaleRacers <= 2) {
        sendRate = maxSendRate;
      } else if (numNonStaleRacers >= 8) {
        sendRate = minSendRate;
      } else {
        float f = (numNonStaleRacers - 2) / 6f;
        sendRate = Mathf.Lerp(maxSendRate, minSendRate, f);
      }

      float rateWithThrottle = sendRate * sendRateThrottle;

      // Written only on change, which also keeps the log quiet.
      if (Network.sendRate != rateWithThrottle) {
        Network.sendRate = rateWithThrottle;
        Logger.AddMessage("Network.sendRate = " + Network.sendRate + " numRacers = " + numNonStaleRacers + " throttle = " + sendRateThrottle, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
      }
    }

    /// <summary>
    /// Host-only. Tunes each client's throttle from its average sync interval and sends the new
    /// value by RPC.
    /// </summary>
    private void UpdateClientNetworkSendRates() {
      // Only applies to host processes
      if (IsClient()) {
        return;
      }
      foreach (Racer r in RacerManager.GetInstance().racers) {
        if (r != null && r.IsRemote() && r.networkConnectionValid) {
          // Did a client get overloaded?
          if (r.unreliableSyncData.timeSinceAverager.IsFull() && r.unreliableSyncData.timeSinceAverager.GetAverage() >= 0.6f) {
            if (r.unreliableSyncData.lastSendRateDecrease != null && UnityEngine.Network.time - r.unreliableSyncData.lastSendRateDecrease <= 10f) {
              continue; // keep waiting a little before adjusting more
            }
            float factor = SEND_RATE_DECREASE_FACTOR_COARSE;
            // A previous increase switches to fine steps for this client.
            if (r.unreliableSyncData.lastSendRateIncrease != null) {
              // If we are adjusting the send rate up and down, then find a rate with a tighter tolerance
              r.unreliableSyncData.sendRateAdjustFine = true;
              factor = SEND_RATE_DECREASE_FACTOR_FINE;
            }
            // A cut is applied only if it stays above 0.2. badSendRate becomes 95% of the pre-cut
            // throttle and caps later increases. Example: 1.0 becomes 0.6 with a cap of 0.95.
            if (r.unreliableSyncData.sendRateThrottle * factor > 0.2f) {
              r.unreliableSyncData.badSendRate = r.unreliableSyncData.sendRateThrottle * 0.95f;
              r.unreliableSyncData.sendRateThrottle *= factor;
              r.unreliableSyncData.lastSendRateDecrease = Network.time;
              Logger.AddMessage("[sendrate@" + Network.time.ToString("F3") + "] " + r.Name + " seems overloaded! Avg sync time = " + r.unreliableSyncData.timeSinceAverager.GetAverage().ToString("F3") + ". Lower throttle to " + r.unreliableSyncData.sendRateThrottle.ToString("F3") + ", New bad rate = " + r.unreliableSyncData.badSendRate.ToString("F3"), Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
              networkView.RPC("SetSendRateThrottle", r.networkView.owner, r.unreliableSyncData.sendRateThrottle);
            }
          }
          // Is a client not overloaded and able to increase their send rate?
          else if (r.unreliableSyncData.timeSinceAverager.average < 0.5f) {
            if (r.unreliableSyncData.lastSendRateDecrease != null && UnityEngine.Network.time - r.unreliableSyncData.lastSendRateDecrease > 10f) {
              // Only try to increase send rates after 10 seconds have passed since we decreased them
              if (r.unreliableSyncData.lastSendRateIncrease != null && UnityEngine.Network.time - r.unreliableSyncData.lastSendRateIncrease <= 10f) {
                continue; // keep waiting a little before adjusting more
              }
              float factorUndo = r.unreliableSyncData.sendRateAdjustFine ? SEND_RATE_INCREASE_FACTOR_FINE : SEND_RATE_INCREASE_FACTOR_COARSE;
              // Example: 0.6 times 1.1 gives 0.66, allowed because it is below the 0.95 cap.
              if (r.unreliableSyncData.sendRateThrottle * factorUndo < r.unreliableSyncData.badSendRate) {
                r.unreliableSyncData.sendRateThrottle *= factorUndo;
                r.unreliableSyncData.lastSendRateIncrease = Network.time;
                Logger.AddMessage("[sendrate@" + Network.time.ToString("F3") + "] " + r.Name + " seems OK! Avg sync time = " + r.unreliableSyncData.timeSinceAverager.GetAverage().ToString("F3") + ". Upping throttle to " + r.unreliableSyncData.sendRateThrottle.ToString("F3"), Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
                networkView.RPC("SetSendRateThrottle", r.networkView.owner, r.unreliableSyncData.sendRateThrottle);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// History for host throttle changes. Null means no change since the last reset.
    /// </summary>
    private double? lastHostSendRateIncrease;
    private double? lastHostSendRateDecrease;
    private bool hostSendRateAdjustFine = false;

    /// <summary>
    /// Host-only. Cuts its own throttle while any client reports overload, raises it once all are
    /// fine, and never exceeds the lowest per-client cap.
    /// </summary>
    private void UpdateHostNetworkSendRate() {
      if (IsClient()) {
        return;
      }

      int totalClientCount = 0;
      int numClientsOverloaded = 0;
      float minMaxSendRateAllowed = 1f;
      for (int i = 0; i < playerSlots.Length; ++i) {
        // Counts locked slots other than our own. Healthy clients raise their cap to the current
        // throttle.
        if (!playerSlots[i].available && playerSlots[i].player != Network.player) {
          totalClientCount++;
          if (playerSlots[i].connectionOverloaded) {
            numClientsOverloaded++;
          }
          else {
            playerSlots[i].maxHostSendRateThrottle = Mathf.Max(this.sendRateThrottle, playerSlots[i].maxHostSendRateThrottle);
          }
          minMaxSendRateAllowed = Mathf.Min(minMaxSendRateAllowed, playerSlots[i].maxHostSendRateThrottle);
        }
      }

      if (numClientsOverloaded > 0) {
        // keep waiting a little after a decrease before adjusting more
        if (lastHostSendRateDecrease == null || UnityEngine.Network.time - lastHostSendRateDecrease > 10f) {
          float factor = SEND_RATE_DECREASE_FACTOR_COARSE;
          if (lastHostSendRateIncrease != null) {
            hostSendRateAdjustFine = true;
            factor = SEND_RATE_DECREASE_FACTOR_FINE;
          }
          // Overloaded clients' caps drop to 95% of the current throttle. The new throttle has a
          // floor of 0.2 and is limited by the lowest cap. Example: 1.0 with a coarse cut gives
          // 0.6.
          if (sendRateThrottle > 0.2f) {
            const float maxThrottle = 0.2f;
            for (int i = 0; i < playerSlots.Length; ++i) {
              if (!playerSlots[i].available && playerSlots[i].connectionOverloaded) {
                playerSlots[i].maxHostSendRateThrottle = Mathf.Min(0.95f * sendRateThrottle, playerSlots[i].maxHostSendRateThrottle);
              }
            }
            sendRateThrottle = Mathf.Max(sendRateThrottle * factor, maxThrottle);
            sendRateThrottle = Mathf.Min(sendRateThrottle, minMaxSendRateAllowed);
            lastHostSendRateDecrease = Network.time;
            Logger.AddMessage("[hostsendrate@" + Network.time.ToString("F3") + "] " + numClientsOverloaded + " client(s) overloaded!. Lower throttle to " + sendRateThrottle.ToString("F3"), Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
          }
        }
      } else if (lastHostSendRateDecrease != null && UnityEngine.Network.time - lastHostSendRateDecrease > 10f) {
        // Only try to increase send rates after 10 seconds have passed since we decreased them
        if (lastHostSendRateIncrease == null || UnityEngine.Network.time - lastHostSendRateIncrease > 10f) {
          float factorUndo = hostSendRateAdjustFine ? SEND_RATE_INCREASE_FACTOR_FINE : SEND_RATE_INCREASE_FACTOR_COARSE;
          if (sendRateThrottle < minMaxSendRateAllowed) {
            sendRateThrottle = Mathf.Min(sendRateThrottle * factorUndo, minMaxSendRateAllowed);
            lastHostSendRateIncrease = Network.time;
            Logger.AddMessage("[hostsendrate@" + Network.time.ToString("F3") + "] All clients seem OK!. Upping throttle to " + sendRateThrottle.ToString("F3"), Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
          }
        }
      }

      float increaseTime = lastHostSendRateIncrease != null ? (float)((double)UnityEngine.Network.time - lastHostSendRateIncrease) : float.MaxValue;
      float decreaseTime = lastHostSendRateDecrease != null ? (float)((double)UnityEngine.Network.time - lastHostSendRateDecrease) : float.MaxValue;
      float lastRateHostSendAdjust = Mathf.Min(decreaseTime, increaseTime);
      // With no clients, or 30 seconds since the last adjustment, step size and history reset;
      // with no clients, the throttle returns to 1.
      if ((sendRateThrottle < 1f && totalClientCount == 0) || (lastRateHostSendAdjust != float.MaxValue && lastRateHostSendAdjust > 30f)) {
        Logger.AddMessage("[hostsendrate@" + Network.time.ToString("F3") + "] No clients, or clients all stablized. Resetting send rate adjustment timers/factors.", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
        hostSendRateAdjustFine = false;
        lastHostSendRateDecrease = null;
        lastHostSendRateIncrease = null;
        if (totalClientCount == 0) {
          sendRateThrottle = 1f;
        }
      }
    }

    [RPC]
    void SetSendRateThrottle(float throttle) {
      sendRateThrottle = throttle;
      Logger.AddMessage("[sendrate@" + Network.time.ToString("F3") + "] SetSendRateThrottle: throttle = " + throttle + " (new rate = " + (sendRate * throttle) + ")", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
    }

    /// <summary>
    /// Client-only hysteresis: reports overload above 600 ms and recovery below 500 ms, each only
    /// on a change.
    /// </summary>
    private void UpdateConnectionToHostOverloadStatus() {
      // Only clients need to worry about this
      if (IsServer()) {
        return;
      }
      int averageSyncTime = GetAverageSyncPacketTimeForAllConnections();
      if (averageSyncTime > 600 && !connectionToHostOverloaded) {
        Logger.AddMessage("I'm overloaded! sync time average is: " + averageSyncTime, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
        networkView.RPC("SetConnectionIsOverloaded", RPCMode.Server);
        connectionToHostOverloaded = true;
      } else if (averageSyncTime < 500 && connectionToHostOverloaded) {
        Logger.AddMessage("I'm OK now! sync time average is: " + averageSyncTime, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
        networkView.RPC("SetConnectionIsOk", RPCMode.Server);
        connectionToHostOverloaded = false;
      }
    }

    [RPC]
    void SetConnectionIsOverloaded(NetworkMessageInfo msgInfo) {
      if (IsServer()) {
        Logger.AddMessage("Player " + msgInfo.sender + " is overloaded!", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
        int playerSlot = GetPlayerSlot(msgInfo.sender);
        if (playerSlot >= 0 && playerSlot < playerSlots.Length) {
          playerSlots[playerSlot].connectionOverloaded = true;
        }
      }
    }

    [RPC]
    void SetConnectionIsOk(NetworkMessageInfo msgInfo) {
      if (IsServer()) {
        Logger.AddMessage("Player " + msgInfo.sender + " is OK!", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
        int playerSlot = GetPlayerSlot(msgInfo.sender);
        if (playerSlot >= 0 && playerSlot < playerSlots.Length) {
          playerSlots[playerSlot].connectionOverloaded = false;
        }
      }
    }

    [RPC]
    void RespondPlayerStuckState(string response, NetworkMessageInfo msgInfo) {
      Logger.AddMessage("STUCK_WAITING: QueryPlayerStuckState response: " + response, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
    }
    [RPC]
    public void RemotePlayerPausedApp(NetworkMessageInfo msgInfo) {
      Logger.AddMessage("RemotePlayerPausedApp: " + msgInfo.sender, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
      for (int i = 0; i < playerSlots.Length; ++i) {
        if (msgInfo.sender == playerSlots[i].player) {
          playerSlots[i].remoteAppPaused = true;
          playerSlots[i].realtimeWhenAppPaused = Time.realtimeSinceStartup;
        }
      }
    }
    [RPC]
    public void RemotePlayerResumedApp(NetworkMessageInfo msgInfo) {
      Logger.AddMessage("RemotePlayerResumedApp: " + msgInfo.sender, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
      for (int i = 0; i < playerSlots.Length; ++i) {
        if (msgInfo.sender == playerSlots[i].player) {
          playerSlots[i].remoteAppPaused = false;
          playerSlots[i].realtimeWhenAppPaused = 0;
        }
      }
    }

    /// <summary>
    /// Closes the connection of any slot whose remote app has been paused over 5 seconds. The flag
    /// is cleared first so it fires once.
    /// </summary>
    protected void CheckForTimeOuts() {
      for (int i = 0; i < playerSlots.Length; ++i) {
        if (playerSlots[i].remoteAppPaused && Time.realtimeSinceStartup - playerSlots[i].realtimeWhenAppPaused > 5) {
          playerSlots[i].remoteAppPaused = false;
          ConnectionTimedOut(playerSlots[i].player);
        }
      }
    }

    /// <summary>
    /// Host closes the client; a client closes its host connection.
    /// </summary>
    protected void ConnectionTimedOut(NetworkPlayer player) {
      if (IsServer()) {
        Logger.AddMessage("Connection to client player " + player + " timed out (RemotePlayerPaused)! Closing connection.", Logger_Message.eRemoteLog.YES);
        Instance.CloseConnectionTo(player, false);
      } else if (IsClient()) {
        Logger.AddMessage("Connection to host timed out (RemotePlayerPaused)! Closing connection.", Logger_Message.eRemoteLog.YES);
        Instance.CloseConnectionTo(player, false);
      }
    }

    // debug stuff
    #region debug
    private GUIStyle debugGuiStyle;
    private GUIStyle debugGuiStyleDropShadow;

    /// <summary>
    /// Top edge of the debug overlay in pixels.
    /// </summary>
    public float debugGUIStartY = 55.5f;

    private GUIStyle failmarkGuiLabelStyle;
    private Rect debugGuiLabelRect = new Rect();

    /// <summary>
    /// Draws the overlay twice: black shifted by one pixel as a drop shadow, then white on top.
    /// </summary>
    void OnGUI() {
      if (!initialized) {
        return;
      }
      Vector2 offset = Vector2.zero;
      if (debugGuiStyleDropShadow == null) {
        debugGuiStyleDropShadow = new GUIStyle(GUI.skin.label);
        debugGuiStyleDropShadow.normal.textColor = Color.black;
        debugGuiStyleDropShadow.alignment = TextAnchor.UpperRight;
      }
      offset.Set(1, 1);
      DrawDebug(debugGuiStyleDropShadow, offset);
      if (debugGuiStyle == null) {
        debugGuiStyle = new GUIStyle(GUI.skin.label);
        debugGuiStyle.normal.textColor = Color.white;
        debugGuiStyle.alignment = TextAnchor.UpperRight;
      }
      offset.Set(0, 0);
      DrawDebug(debugGuiStyle, offset);
    }

    /// <summary>
    /// Stacks right-aligned 24-pixel labels down from debugGUIStartY. Each shown label moves the
    /// next one down.
    /// </summary>
    private void DrawDebug(GUIStyle style, Vector2 offset) {
      if (DEBUG_GUI_FULL || DEBUG_GUI_NAT_ONLY) {
        debugGuiLabelRect.width = 400;
        debugGuiLabelRect.height = 24;
        debugGuiLabelRect.x = Screen.width - (debugGuiLabelRect.width + 4) + offset.x;
        debugGuiLabelRect.y = debugGUIStartY + offset.y;

        if ((Instance != null) && Instance.IsStarted()) 
        {
          GUI.Label(debugGuiLabelRect, connectionTester.connectionTestResult.ToString(), style);
          debugGuiLabelRect.y += debugGuiLabelRect.height;

          if (IsConnected() && IsClient() && IsConnectedViaProxy()) {
            GUI.Label(debugGuiLabelRect, "Connected via Proxy", style);
            debugGuiLabelRect.y += debugGuiLabelRect.height;
          }
          if (IsConnected() && IsServer() && Network.useProxy) {
            GUI.Label(debugGuiLabelRect, "My Proxy is " + Network.proxyIP, style);
            debugGuiLabelRect.y += debugGuiLabelRect.height;
          }
        }

        // we are going to print everything below if DEBUG_GUI_FULL is true
        if (!DEBUG_GUI_FULL) {
          return;
        }

        // lastFailmark.timestamp is 0 until a failmark is logged
        if (lastFailmark.timestamp != 0 && (networkTime - lastFailmark.timestamp) <= 15) {
          Rect failmarkRect = debugGuiLabelRect;
          failmarkRect.width = Screen.width;
          failmarkRect.x = Screen.width - failmarkRect.width;

          if (failmarkGuiLabelStyle == null) {
            failmarkGuiLabelStyle = new GUIStyle(GUI.skin.label);
          }
          failmarkGuiLabelStyle.alignment = TextAnchor.UpperRight;
          // The sine oscillates the blend between 0 and 1 about 0.8 times a second, making the
          // label blink.
          float factor = ((Mathf.Sin(5f * (float)networkTime) + 1) / 2);
          failmarkGuiLabelStyle.normal.textColor = Color.Lerp(failmarkColorA, failmarkColorB, factor);
          GUI.Label(failmarkRect, lastFailmark.ToString(), failmarkGuiLabelStyle);
          debugGuiLabelRect.y += debugGuiLabelRect.height;
        }

        if (failmarkPaused) {
          Rect failmarkPauseRect = debugGuiLabelRect;
          failmarkPauseRect.width = Screen.width;
          failmarkPauseRect.x = Screen.width - failmarkPauseRect.width;

          if (failmarkGuiLabelStyle == null) {
            failmarkGuiLabelStyle = new GUIStyle(GUI.skin.label);
          }
          failmarkGuiLabelStyle.alignment = TextAnchor.UpperRight;
          float factor = ((Mathf.Sin(5f * (float)networkTime) + 1) / 2);
          failmarkGuiLabelStyle.normal.textColor = Color.Lerp(failmarkColorA, failmarkColorB, factor);
          GUI.Label(failmarkPauseRect, lastFailmarkPause.ToString(), failmarkGuiLabelStyle);
          debugGuiLabelRect.y += debugGuiLabelRect.height;
        }
        
        if (IsConnected() || (matchmakingStatus != eMatchmakingStatus.Idle)) {
          GUI.Label(debugGuiLabelRect, currentGameName + ", " + matchmakingStatus, style);
          debugGuiLabelRect.y += debugGuiLabelRect.height;
        }

        string activeHostName = "????";
        if (hostRacer) {
          activeHostName = hostRacer.Name;
        }
        if (hostMigration.inProgress) {
          if (joinMatchPending) {
            if (hostMigration.hostCandidateRacer) {
              activeHostName = hostMigration.hostCandidateRacer.Name;
            }
            GUI.Label(debugGuiLabelRect, "Host Migration, connecting to: " + activeHostName, style);
          } else if (hostMigration.syncedResumePlayTime != 0) {
            GUI.Label(debugGuiLabelRect, "Host Migration, resuming play in: " + ((hostMigration.syncedResumePlayTime - networkTime).ToString("F2")), style);
          } else if (hostMigration.reconnectTimer >= Time.realtimeSinceStartup) {
            GUI.Label(debugGuiLabelRect, "Host Migration, reconnect timer: " + (hostMigration.reconnectTimer - Time.realtimeSinceStartup).ToString("F2"), style);
          } else if (IsConnected()) {
            GUI.Label(debugGuiLabelRect, "Host Migration, reconnected, total time: " + (Time.realtimeSinceStartup - hostMigration.migrationStartTime).ToString("F2"), style);
          }
          debugGuiLabelRect.y += debugGuiLabelRect.height;
        } else if (IsConnected()) {
          GUI.Label(debugGuiLabelRect, matchType + " Host: " + activeHostName, style);
          debugGuiLabelRect.y += debugGuiLabelRect.height;
        }

        if (IsServer()) { // host
          if (!masterServerRegistrationSucceeded) {
            GUI.Label(debugGuiLabelRect, "Awaiting master server registration", style);
            debugGuiLabelRect.y += debugGuiLabelRect.height;
          }
        } else if (matchmakingStatus == eMatchmakingStatus.TestingConnectionSearch) { // client
          GUI.Label(debugGuiLabelRect, matchType + ": Testing Connection...", style);
          debugGuiLabelRect.y += debugGuiLabelRect.height;
        } else if (matchmakingStatus == eMatchmakingStatus.Polling ||
                  matchmakingStatus == eMatchmakingStatus.WaitingToPollAgain) {
          GUI.Label(debugGuiLabelRect, matchType + ": Searching for Match...", style);
          debugGuiLabelRect.y += debugGuiLabelRect.height;
        }

        if (IsConnected()) {
          GUI.Label(debugGuiLabelRect, "PlayerId = " + Network.player + " RacerId = " + GetMyRacerId(), style);
          debugGuiLabelRect.y += debugGuiLabelRect.height;

          int numRacers = 0;
          foreach (Racer r in RacerManager.GetInstance().racers) {
            if (r != null) {
              numRacers++;
            }
          }
          GUI.Label(debugGuiLabelRect, "NumRacers = " + numRacers, style);
          debugGuiLabelRect.y += debugGuiLabelRect.height;

          if (ALLOW_DEBUG_KEYS) {
            GUI.Label(debugGuiLabelRect, "Cheating OK", style);
          } else {
            GUI.Label(debugGuiLabelRect, "NO CHEATING!", style);
          }
          debugGuiLabelRect.y += debugGuiLabelRect.height;
        }

        GameObject raceGameObject = GameObject.Find("Race");
        if (raceGameObject) {
          RaceLogic raceLogic = raceGameObject.GetComponent<RaceLogic>();
          if (raceLogic.isNetworkRace) {
            GUI.Label(debugGuiLabelRect, "Race: " + SystemAssetBundleTree.lastLoadedLevelName, style);
            debugGuiLabelRect.y += debugGuiLabelRect.height;
            if (raceLogic.racerListData != null) {
              int numInRace = raceLogic.racerListData.Length;
              GUI.Label(debugGuiLabelRect, "NumInRace = " + numInRace, style);
              debugGuiLabelRect.y += debugGuiLabelRect.height;
            }
            GUI.Label(debugGuiLabelRect, "RaceState: " + raceLogic.currentState, style);
            debugGuiLabelRect.y += debugGuiLabelRect.height;
            GUI.Label(debugGuiLabelRect, "ForceEndIn: " + (int)SecondsUntilForceRaceEnd() + " LobbyEndIn: " + (int)SecondsUntilPostRaceLobbyEnd(), style);
            debugGuiLabelRect.y += debugGuiLabelRect.height;
            GUI.Label(debugGuiLabelRect, "RaceTimer: " + raceLogic.raceTimer.ToString("F2"), style);
            debugGuiLabelRect.y += debugGuiLabelRect.height;
            if (raceLogic.joinedLate) {
              GUI.Label(debugGuiLabelRect, "Joined Late!", style);
              debugGuiLabelRect.y += debugGuiLabelRect.height;
            }
          }
        }

        // One letter per racer: D invalid connection, A AI, L late, R ready, N not ready.
        if (IsConnected()) {
          string racerStatuses = string.Empty;
          foreach (Racer r in RacerManager.GetInstance().racers) {
            if (r == null) {
              continue;
            }
            if (!r.networkConnectionValid) {
              racerStatuses += "D";
            } else if (r.IsAI()) {
              racerStatuses += "A";
            } else if (r.reliableSyncData.joinedLate) {
              racerStatuses += "L";
            } else if (r.reliableSyncData.readyToRace) {
              racerStatuses += "R";
            } else {
              racerStatuses += "N";
            }
          }
          GUI.Label(debugGuiLabelRect, racerStatuses, style);
          debugGuiLabelRect.y += debugGuiLabelRect.height;

          string racerIgnoredStatuses = string.Empty;
          foreach (Racer r in RacerManager.GetInstance().racers) {
            if (r == null) {
              continue;
            }
            if (r.unreliableSyncData.ignoreSync) {
              racerIgnoredStatuses += "I";
            } else {
              racerIgnoredStatuses += "-";
            }
          }
          GUI.Label(debugGuiLabelRect, racerIgnoredStatuses, style);
          debugGuiLabelRect.y += debugGuiLabelRect.height;

          GUI.Label(debugGuiLabelRect, "Avg Sync: " + GetAverageSyncPacketTimeForAllConnections(), style);
          debugGuiLabelRect.y += debugGuiLabelRect.height;

          GUI.Label(debugGuiLabelRect, "Send Rate: " + Network.sendRate, style);
          debugGuiLabelRect.y += debugGuiLabelRect.height;
        }

        if (loadingRace) {
          GUI.Label(debugGuiLabelRect, "Loading race...", style);
          debugGuiLabelRect.y += debugGuiLabelRect.height;
        }

        if( constaload ) {
          GUI.Label(debugGuiLabelRect, "Constaload ENABLED!!! Press comma to toggle off.", style );
          debugGuiLabelRect.y += debugGuiLabelRect.height;
        }
      }
    }
    #endregion
}
