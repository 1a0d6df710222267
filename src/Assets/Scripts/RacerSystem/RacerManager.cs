/*
 * Keeps the racers of a session in a singleton that survives scene loads. It builds local player,
 * AI and remote racers as GameObjects, each with game data, a VehicleInstance and, for networked
 * racers, one reliable and one unreliable NetworkView. Local racers are announced to peers through
 * the AddRemoteRacer RPC on NetworkManager's view, and CreateRacerRemote builds or repairs a
 * remote racer from the same kind of fields that RPC carries. Removal has two steps:
 * RequestDestroyRacer tears an object down, then the calling Free method removes its entries from
 * racers, and the Synced variants also send a removal RPC when this peer is the server. Every
 * frame, Update recomputes each vehicle-owning racer's list of other racers sorted by distance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RacerManager : MonoBehaviour {
    /// <summary>
    /// Sets the size of the scratch distance tables and of the positions buffer, so at most this
    /// many racers with vehicles can be collected per frame.
    /// </summary>
    public const int kMAX_RACERS = 12;
    public const int kMAX_NETWORK_RACERS = 12;

    /// <summary>
    /// Snapshot of one racer and its position, taken at the start of CalculateRelativePositions so
    /// that every pair distance in a frame uses the same positions.
    /// </summary>
    private struct RacerPositionPair {
        public Racer racer;
        public Vector3 position;
    }

    /// <summary>
    /// Row i holds Vector3.Distance values from the i-th collected racer to each other racer, in
    /// columns 0 to n-2. Unused cells keep the -1 written at the start of each pass.
    /// </summary>
    private float[,]				scratchSquaredDistanceArray;
    /// <summary>
    /// Parallel to the distance table: each cell holds the index into positions of the racer whose
    /// distance sits in the same cell, and the insertion sort moves both tables together.
    /// </summary>
    private int[,]					sortOrder;
    private RacerPositionPair[]		positions;

    /// <summary>
    /// Every created racer is appended here. Entries can become null once their objects are
    /// destroyed, so each loop skips null and OnLevelWasLoaded prunes them.
    /// </summary>
    public List<Racer>				racers;
    public RacerPlayer              racerPlayer;

    /// <summary>
    /// volatile makes the unlocked null check in GetInstance read the latest published instance.
    /// </summary>
    private static volatile RacerManager _instance;
    private static System.Object lockObject					= new System.Object();

    public static RacerManager GetInstance()
    {
        // Double-checked locking: the outer check skips the lock once the instance exists, and the
        // inner check stops two callers that both saw null from creating two managers.
        if( _instance == null )
        {
            lock( lockObject )
            {
                if( _instance == null )
                {
                    // AddComponent runs Awake at once, before _instance is assigned below, so
                    // Awake sees null and allocates the buffers for this new instance.
                    GameObject racerManager = new GameObject( "RacerManager" );
                    racerManager.AddComponent<DontDestroyOnLoad>();
                    _instance = racerManager.AddComponent<RacerManager>();
                }
            }
        }

        return _instance;
    }

    protected void Awake()
    {
	    // Any extra RacerManager added after the singleton exists removes only its own component
	    // and skips buffer allocation.
	    if (_instance != null) 
	    {
            GameObject.DestroyImmediate( this );
		    return;
	    }

        scratchSquaredDistanceArray     = new float[kMAX_RACERS,kMAX_RACERS];
        sortOrder                       = new int[kMAX_RACERS,kMAX_RACERS];
        positions                       = new RacerPositionPair[kMAX_RACERS];
        racers                          = new List<Racer>(kMAX_RACERS);
    }

    void OnDestroy()
    {
        // Clears the singleton only when the registered instance is destroyed, so the next
        // GetInstance call builds a fresh one. Extra copies removed in Awake leave it alone.
        if( this == _instance )
        {
            lock( lockObject )
            {
                if( this == _instance )
                {
                    _instance = null;
                }
            }
        }
    }

    void Update()
    {
        // Runs every frame, so closestRacers lists reflect the positions of the current frame.
        CalculateRelativePositions();
    }

    //------------------- CREATE RACER -------------------

    public GameObject CreateRacerPlayer(CarConfig vehicleConfig)
    {
        print("Creating racer player!");

        // Creates the local human racer, stores it in racerPlayer (the AI weapon setup reads that
        // field), and registers it with the network when connected.
        var racerPlayerObj      = new GameObject("RacerPlayer");
        racerPlayer             = racerPlayerObj.AddComponent<RacerPlayer>();
        var racerGameData       = racerPlayerObj.AddComponent<RacerPlayerGameData>();
        racerGameData.InitalizeVehicleUpgrades(vehicleConfig);
        racerPlayer.playerGameData = racerGameData;

        // Room servers have a different object structure - don't want to add a DontDestroyOnLoad directly
        bool isConnected = NetworkManager.Instance.IsStarted();
        // Persistence is chosen by NetworkManager.IsStarted(), while the registration below checks
        // IsConnected(). The two calls are separate checks.
        if (isConnected)
        {
            racerPlayerObj.AddComponent<DontDestroyOnLoad>();
        }

        // Passing false for dontLoadHighLod means the local player's vehicle never skips high
        // LODs, whatever the quality level.
        VehicleInstance carInstance     = RacerManager.CreateVehInstance(racerPlayerObj, vehicleConfig, false);
        if (carInstance)
        {
            carInstance.setRacer(racerPlayer);
            // When the network is started, the car survives scene loads together with the
            // DontDestroyOnLoad component added above. Otherwise it is destroyed on load.
            carInstance.destroyOnLoad = !isConnected;
            racerPlayer.VehicleInstance = carInstance;
        }

        racers.Add(racerPlayer);

        // Uses OthersBuffered so peers that join later also receive this racer's AddRemoteRacer
        // call.
        if (NetworkManager.IsConnected())
            RegisterLocalRacerWithNetwork(racerPlayer, eMigrated.NO, RPCMode.OthersBuffered);

        return racerPlayerObj;
    }


    /// <summary>
    /// Returns true only for quality levels 3 and 4. Callers invert it into dontLoadHighLods, so at
    /// level 2 or level 5 AI and remote vehicles skip high LODs.
    /// </summary>
    private bool AllowBlobShadows()
    {
        bool allowBlobShadows = false;
        int qualityLevel = QualitySettings.GetQualityLevel();
        if (qualityLevel >= 3 && qualityLevel <= 4)
        {
            allowBlobShadows = true;
        }
        return allowBlobShadows;
    }

    /// <summary>
    /// Builds an AI racer from a bare car config. The RaceAIConfig overload wraps this and then
    /// sets name, ids and behaviour flags.
    /// </summary>
    public GameObject CreateRacerAI(CarConfig vehicleConfig, DestroyOnLoad destroyOnLoad = DestroyOnLoad.YES, int numRaces = 0)
    {
        var racerAIObj = new GameObject("RacerAI");
        // The component is added by type name and cast to Racer; the other overload later fetches
        // it back as RacerAI.
        var racerAI = racerAIObj.AddComponent("RacerAI") as Racer;

        var racerGameData = racerAIObj.AddComponent<RacerPlayerGameData>();
        // Weapon upgrades scale with numRaces relative to the current local player. If
        // CreateRacerPlayer has not run yet, racerPlayer may be null or a freed player's field may
        // already be cleared.
        racerGameData.weaponUpgrades.SetWeaponUpgradesBasedOnRaces(numRaces, racerPlayer);
        racerGameData.InitalizeVehicleUpgrades(vehicleConfig);
        racerAI.playerGameData = racerGameData;

        bool dontLoadHighLods = !AllowBlobShadows();
        
        VehicleInstance carInstance = RacerManager.CreateVehInstance(racerAIObj, vehicleConfig, dontLoadHighLods);
        if( carInstance )
        {
            carInstance.setRacer(racerAI);
            // The enum decides both the vehicle's destroyOnLoad flag and, below, whether the
            // object gets a DontDestroyOnLoad component. The two always agree.
            carInstance.destroyOnLoad = (destroyOnLoad == DestroyOnLoad.YES);
            racerAI.VehicleInstance = carInstance;
        }


        racers.Add(racerAI);

        if (destroyOnLoad == DestroyOnLoad.NO) {
            racerAIObj.AddComponent<DontDestroyOnLoad>();
        }

        return racerAIObj;
    }
	
    /// <summary>
    /// Applies a RaceAIConfig on top of the CarConfig overload. Colour generation has to happen
    /// first, because the config is handed to the car when the vehicle instance is created.
    /// </summary>
    public GameObject CreateRacerAI( RaceAIConfig aiConfig, DestroyOnLoad destroyOnLoad = DestroyOnLoad.YES, int numRaces = 0, bool isTutorial = false )
    {
        CarConfig config = aiConfig.vehicleConfig;

        // if we're using random colors, generate them here
        if( aiConfig.randomCarColors )
        {
            CarLighting.GenerateRandomColors( ref config.PaintColorPrimary, ref config.PaintColorSecondary, ref config.StripeColor, ref config.DecalColor, ref config.ReflectionColor, ref config.GlassTintColor,
                                                ref config.StripeIndex, ref config.DecalIndex, ref config.PaintFinishIndex );
        }

        // Builds the object through the other overload, so weapon upgrades are first set from
        // numRaces and may be replaced below for tutorials.
        var racerAIObj = CreateRacerAI( config, destroyOnLoad, numRaces );

        RacerAI racerAI = racerAIObj.GetComponent<RacerAI>();
        racerAI.Name = aiConfig.Name;
        // BotId carries the AI's name, matching how CreateRacerRemote fills BotId for remote AI
        // racers.
        racerAI.networkId.BotId = aiConfig.Name;

        GameObject profileObj = GameObject.Find( "PlayerProfileData" );
        if( profileObj )
        {
            var profileData = profileObj.GetComponent<PlayerProfileData>();
            // Only when a PlayerProfileData object exists does the AI get a platform id, made from
            // the local primary user id plus its name, so AIs hosted by different users get
            // different ids. Otherwise the id is left as initialised.
            racerAI.networkId.PlatformUid = profileData.PrimaryUserId + "_" + aiConfig.Name;
        }

        if( isTutorial )
        {
            // Tutorial AIs drop the race-count-based upgrades and use the exact upgrades from the
            // config.
            racerAI.playerGameData.weaponUpgrades = aiConfig.weaponUpgrades;
        }

        racerAI.SetAICanUsePickups( aiConfig.pickupPowerups );
        racerAI.SetAICanUsePreraceBoost( aiConfig.usePreraceboost );
        racerAI.SetAICanUseShortcuts( aiConfig.useShortcutPortals );
        racerAI.SetAICanUsePaidRaceBoost( aiConfig.usePaidRaceBoost );
        racerAI.SetAICanUseWeapons( aiConfig.useWeapons );

        return racerAIObj;
    }

    /// <summary>
    /// Handles an incoming racer announcement. A racer already in the list with the same guid and
    /// name is either freed and rebuilt (when migrated is NO) or kept, with its network views
    /// rebound to the new view ids. Otherwise a new persistent RacerRemote is built.
    /// </summary>
    public GameObject CreateRacerRemote(int playerId, string networkGuid, int natRank, NetworkViewID viewID, CarConfig vehicleConfig, WeaponUpgradeFlags weaponUpgrades, NetworkViewID reliableViewID, NetworkViewID vehicleViewID, eMigrated migrated, bool isAI, string name, string facebookUser, bool proxyConnection)
    {
        // Check if we have already created a remote racer object
        foreach (var racer in GetInstance().racers)
        {
            // A match needs both guid and name to be equal, since the same network guid can also
            // belong to AI racers hosted by that peer.
            if (racer == null) continue;
            if (racer.networkId.Guid == networkGuid && racer.Name == name)
            {
                // Did he migrate properly?
                if (migrated == eMigrated.NO)
                {
                    // FreeRacer removes the racer from the list being iterated, so the loop must
                    // break right after, because advancing the enumerator after the change would
                    // throw.
                    HostMigration.PrintDebug("CreateRacerRemote: We already have a remote racer '"+racer.Name+"' with this guid, but he says he did not migrate successfully. Need to destroy this racer first and recreate him.");

                    // Kill current racer and recreate below
                    FreeRacer( racer );
                    // Continue below to create the racer again
                    break;
                }
                else
                {
                    // This behavior should be removed. The caller should check whether the racer already exists first.
                    HostMigration.PrintDebug("CreateRacerRemote: We already have a remote racer '" + racer.Name + "' with this guid. Fixing the NetworkViews instead of creating a new racer.");

                    HostMigration.PrintDebug(racer.Name + "'s new view ids: viewID = " + viewID + ", relViewID = " + reliableViewID + ", vehViewId = " + vehicleViewID + ", proxy="+proxyConnection);

                    // Keeps the existing object and its game data and refreshes only the
                    // connection fields and the views, which have to carry the view ids the peer
                    // has just allocated.
                    racer.networkPlayerId = playerId;
                    racer.networkConnectionValid = true;
                    racer.natRank = natRank;
                    racer.proxyConnection = proxyConnection;

                    // Update the unreliable view
                    if (racer.unreliableNetworkView) GameObject.Destroy(racer.unreliableNetworkView);
                    // The old view is destroyed before a new one is added with the received id.
                    // The unreliable view uses UnreliableDeltaCompressed and the reliable one
                    // ReliableDeltaCompressed; both observe the racer.
                    racer.unreliableNetworkView = racer.gameObject.AddComponent<NetworkView>();
                    racer.unreliableNetworkView.observed = racer;
                    racer.unreliableNetworkView.viewID = viewID;
                    racer.unreliableNetworkView.stateSynchronization = NetworkStateSynchronization.UnreliableDeltaCompressed;

                    // Update the reliable view
                    if (racer.reliableNetworkView) GameObject.Destroy(racer.reliableNetworkView);
                    racer.reliableNetworkView = racer.gameObject.AddComponent<NetworkView>();
                    racer.reliableNetworkView.observed = racer;
                    racer.reliableNetworkView.viewID = reliableViewID;
                    racer.reliableNetworkView.stateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;

                    // Have to reset the vehicle's network view
                    racer.VehicleInstance.setVehicleNetworkViewID(vehicleViewID);

                    if (NetworkManager.IsServer())
                    {
                        // inRace is true when no GameObject named Race is found. Only then does
                        // the server stop group 1 traffic for the view's owner.
                        bool inRace = (null == GameObject.Find("Race"));
                        if (inRace)
                        {
                            HostMigration.PrintDebug("CreateRacerRemote: Disabling VEHICLE group sync of migrated racer "+racer.Name+" (we're not racing yet)");
                            // Turn off sending/receiving vehicle updates (turn on again when we get into the race)
                            Network.SetSendingEnabled(viewID.owner, 1, false);
                            // Group 1 carries vehicle updates. Sending and receiving for this
                            // owner are turned off until the race turns them back on.
                            Network.SetReceivingEnabled(viewID.owner, 1, false);
                        }
                    }

                    // Returns the existing object, so the caller gets a usable racer either way.
                    return racer.gameObject;
                }
            }
        }

        if (isAI)
        {
            print("Player " + playerId + " creating remote AI racer: Name = " + name + ", FacebookUser = " + facebookUser + ", NetworkGuid = " + networkGuid +
                    ", viewID = " + viewID + ", relViewID = " + reliableViewID + ", vehViewId = " + vehicleViewID);
        }
        else
        {
            print("Player " + playerId + " creating remote player racer: Name = " + name + ", FacebookUser = " + facebookUser + ", NetworkGuid = " + networkGuid +
                    ", viewID = " + viewID + ", relViewID = " + reliableViewID + ", vehViewId = " + vehicleViewID + ", proxy="+proxyConnection);
        }

        // Remote racers always persist across scene loads, unlike local AI, whose persistence is
        // chosen by the caller.
        var racerRemoteObj = isAI ? new GameObject("RacerRemote AI") : new GameObject("RacerRemote");

        racerRemoteObj.AddComponent<DontDestroyOnLoad>();

        RacerRemote racerRemote     = racerRemoteObj.AddComponent<RacerRemote>();
        racerRemote.networkPlayerId = playerId;

        racerRemote.networkId.PlatformUid  = facebookUser;
        racerRemote.networkId.Guid         = networkGuid;
        // Only AI racers get a BotId; human remote racers get an empty one, so the name is the
        // only per-bot id on that side.
        racerRemote.networkId.BotId        = isAI ? name : string.Empty;
        
        racerRemote.natRank         = natRank;
        racerRemote.networkConnectionValid  = true;
        racerRemote.isAI = isAI;
        racerRemote.proxyConnection = proxyConnection;

        var unreliableView          = racerRemoteObj.AddComponent<NetworkView>();
        unreliableView.observed     = racerRemote;
        unreliableView.viewID       = viewID;
        unreliableView.stateSynchronization = NetworkStateSynchronization.UnreliableDeltaCompressed;
        racerRemote.unreliableNetworkView = unreliableView;

        var reliableView            = racerRemoteObj.AddComponent<NetworkView>();
        reliableView.observed       = racerRemote;
        reliableView.viewID         = reliableViewID;
        reliableView.stateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;
        racerRemote.reliableNetworkView = reliableView;

        var racerGameData               = racerRemoteObj.AddComponent<RacerPlayerGameData>();
        racerGameData.InitalizeVehicleUpgrades(vehicleConfig);
        racerRemote.playerGameData      = racerGameData;
        // Weapon upgrades come straight from the sender's flags, replacing whatever the game data
        // component set up when it was added.
        racerRemote.playerGameData.weaponUpgrades = weaponUpgrades;
        racerRemote.Name = name;

        bool dontLoadHighLods = !AllowBlobShadows();
        // High LODs follow the same quality rule as local AI, through AllowBlobShadows.
        VehicleInstance carInstance     = RacerManager.CreateVehInstance(racerRemoteObj, vehicleConfig, dontLoadHighLods);
        if (carInstance)
        {
            carInstance.setRacer(racerRemote);
            carInstance.setVehicleNetworkViewID(vehicleViewID);
            racerRemote.VehicleInstance = carInstance;
        }

        // Added to racers before the HUD message and broadcast, so handlers of RemoteRacerJoined
        // already find it in the list.
        racers.Add(racerRemote);

        if ((racerRemote.IsHostOwned()))
        {
            print( racerRemote.Name + " is host owned");
        }
        else
        {
            print( racerRemote.Name + " is NOT host owned");
        }

        oobUIMessageQueue instance = oobUIMessageQueue.GetInstance();
        // Only remote human players trigger the joined message; remote AI racers join without one.
        // The {1} placeholder in the localised text is replaced by the racer's name.
        if (racerRemote.IsRemotePlayer() && instance)
        {
            string racerJoinedMsg = Language.Get("hudmessage_racer_joined");
            racerJoinedMsg = racerJoinedMsg.Replace("{1}", racerRemote.Name);
            oobUIMessageQueue.GetInstance().AddMessage(racerJoinedMsg, oobUIMessageQueue.DisplayMessagePriority.DISPLAY_MESSAGE_PRIORITY_LOW, oobUIMessageQueue.MessageImageType.UI_MESSAGE_NONE, oobUIMessageQueue.eLogMessage.YES);
        }

        // A new remote racer on the server starts with vehicle group 1 traffic disabled for its
        // owner, the same as the migration path above.
        if (NetworkManager.IsServer())
        {
            print("Disabling VEHICLE group sync for racer " + racerRemote.Name);
            
            // Turn off sending/receiving vehicle updates (turn on again when we get into the race)
            Network.SetSendingEnabled(viewID.owner, 1, false);
            Network.SetReceivingEnabled(viewID.owner, 1, false);
        }

        OOB.BroadcastAll("RemoteRacerJoined", racerRemote);

        return racerRemoteObj;
    }

    /// <summary>
    /// Gives a local racer fresh network views with newly allocated ids, allocates a vehicle view
    /// id, and sends all of it with the car config and upgrades to peers. The AddRemoteRacer
    /// argument order must match the receiver's parameter list exactly.
    /// </summary>
    public void RegisterLocalRacerWithNetwork( Racer racer, eMigrated migrated, RPCMode rpcMode ) {
        //	Non-host racers need AddRemoteRacer called on them.
        print("RegisterLocalRacerWithNetwork: " + racer.Name + ", migrated = " + migrated);

        // Any earlier views are destroyed first, so after host migration the racer ends up with
        // one view pair bound to ids allocated by this peer.
        if (racer.unreliableNetworkView != null)
            GameObject.Destroy( racer.unreliableNetworkView );

        racer.unreliableNetworkView = racer.gameObject.AddComponent<NetworkView>();
        racer.unreliableNetworkView.viewID = Network.AllocateViewID();
        racer.unreliableNetworkView.observed = racer;
        racer.unreliableNetworkView.stateSynchronization = NetworkStateSynchronization.UnreliableDeltaCompressed;

        if (racer.reliableNetworkView != null)
            GameObject.Destroy( racer.reliableNetworkView );

        racer.reliableNetworkView = racer.gameObject.AddComponent<NetworkView>();
        racer.reliableNetworkView.viewID = Network.AllocateViewID();
        racer.reliableNetworkView.observed = racer;
        racer.reliableNetworkView.stateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;

        // Allocated even when there is no vehicle, so the RPC always carries a valid id.
        NetworkViewID vehicleViewID = Network.AllocateViewID();
        CarConfig carConfig;
        // Without a vehicle a default CarConfig is sent and an error is logged, since peers would
        // otherwise build the car with default settings.
        if (racer.VehicleInstance) {
            racer.VehicleInstance.setVehicleNetworkViewID(vehicleViewID);
            carConfig = racer.VehicleInstance.GetCarConfig();
        } else {
            carConfig = new CarConfig();
            Debug.LogError("Registering local player before his car config is known, probably not desired!");
        }

        ulong weaponsBitmask = racer.playerGameData.weaponUpgrades.GetAsBitmask();
        // Splits the 64-bit mask into two ints for the RPC: 0x0000000500000003 gives 3 and 5.
        // Halves with the top bit set become negative, so 0xFFFFFFFF becomes -1, and the receiver
        // has to reassemble them as unsigned.
        int  weaponUpgrades0 = (int) (weaponsBitmask & 0xFFFFFFFF);
        int  weaponUpgrades1 = (int) (weaponsBitmask >> 32);

        // The player id is parsed from NetworkPlayer's string form, which is the numeric player
        // index.
        racer.networkPlayerId = int.Parse(Network.player.ToString());

        racer.natRank = NetworkManager.Instance.GetNATRank();
        racer.networkConnectionValid   = true;
        racer.proxyConnection = (NetworkManager.Instance.connectionTypeToHost == NetworkManager.eConnectionType.Proxy);

        print("Registering local " + (racer.IsAI() ? "AI" : "player") + " racer: " +
            "Name = " + racer.Name + ", " +
            "PlatformUid = " + racer.networkId.PlatformUid + ", " +
            "NetworkGuid = " + racer.networkId.Guid + ", " +
            "natRank = " + NetworkManager.Instance.GetNATRank() + ", " +
            "viewID = " + racer.unreliableNetworkView.viewID + 
            ", relViewID = " + racer.reliableNetworkView.viewID + ", " +
            "vehViewId = " + vehicleViewID + ", proxy="+racer.proxyConnection);

        // The garage upgrades use the same low and high split as the weapon mask.
        ulong upgradesBitmask   = carConfig.GetUpgradesAsBitmask();
        int upgrades0           = (int) (upgradesBitmask & 0xFFFFFFFF);
        int upgrades1           = (int) (upgradesBitmask >> 32);

        // Serialize garage upgrade bitmask
        NetworkManager.Instance.networkView.RPC("AddRemoteRacer",
                                rpcMode,
                                racer.networkPlayerId,
                                racer.networkId.Guid,
                                NetworkManager.Instance.GetNATRank(),
                                racer.unreliableNetworkView.viewID,
                                racer.reliableNetworkView.viewID,
                                (NetworkViewID) vehicleViewID,
                                carConfig.VehicleType,
                                carConfig.id,
                                upgrades0,
                                upgrades1,
                                carConfig.PaintColorPrimary,
                                carConfig.PaintColorSecondary,
                                carConfig.ReflectionColor,
                                carConfig.GlassTintColor,
                                carConfig.StripeColor,
                                carConfig.DecalColor,
                                carConfig.StripeIndex,
                                carConfig.DecalIndex,
                                carConfig.PaintFinishIndex,
                                weaponUpgrades0,
                                weaponUpgrades1,
                                (migrated == eMigrated.YES),
                                NetworkManager.Instance.joinedLate,
                                racer.IsAI(),
                                racer.Name,
                                racer.networkId.PlatformUid,
                                racer.proxyConnection
                                );
    }
    //
    //	This one can be directed at a single player.
    //	Used when a player joins mid-match.
    //
    public void SendAddRemoteRacerRPC(Racer racer, NetworkPlayer recevingPlayer)
    {
        // Sends one racer to a single player, usually one who joined mid-match. Unlike
        // RegisterLocalRacerWithNetwork it reuses the existing view ids instead of allocating new
        // ones, so the new player gets the same ids the other peers already have.
        DebugAssert.Assert( racer.VehicleInstance != null, "Can't register a racer without a VehicleInstance");

        print("Sending local " +
              (racer.IsAI() ? "AI" : "player") + " racer: " +
            "Name = " + racer.Name + ", " +
            "viewID = " + racer.unreliableNetworkView.viewID + 
            ", relViewID = " + racer.reliableNetworkView.viewID + ", " +
            "vehViewId = " + racer.VehicleInstance.VehicleViewID + " to player " + recevingPlayer);

 		// Figure out if we need to set the migrate flag
        eMigrated hostMigrate = eMigrated.NO;

        // The migrated argument below is always false here, because hostMigrate is never changed
        // from NO.
        NetworkViewID vehicleViewID = racer.VehicleInstance.VehicleViewID;
        CarConfig carConfig = racer.VehicleInstance.GetCarConfig();

        // The weapon and upgrade masks are split the same way as in RegisterLocalRacerWithNetwork,
        // low 32 bits first.
        ulong weaponsBitmask = racer.playerGameData.weaponUpgrades.GetAsBitmask();
        int  weaponUpgrades0 = (int) (weaponsBitmask & 0xFFFFFFFF);
        int  weaponUpgrades1 = (int) (weaponsBitmask >> 32);

        ulong upgradesBitmask   = carConfig.GetUpgradesAsBitmask();
        int upgrades0           = (int) (upgradesBitmask & 0xFFFFFFFF);
        int upgrades1           = (int) (upgradesBitmask >> 32);

        // Serialize garage upgrade bitmask
        NetworkManager.Instance.networkView.RPC("AddRemoteRacer",
                                recevingPlayer,
                                racer.networkPlayerId,
                                racer.networkId.Guid,
                                NetworkManager.Instance.GetNATRank(),
                                racer.unreliableNetworkView.viewID,
                                racer.reliableNetworkView.viewID,
                                (NetworkViewID) vehicleViewID,
                                carConfig.VehicleType,
                                carConfig.id,
                                upgrades0,
                                upgrades1,
                                carConfig.PaintColorPrimary,
                                carConfig.PaintColorSecondary,
                                carConfig.ReflectionColor,
                                carConfig.GlassTintColor,
                                carConfig.StripeColor,
                                carConfig.DecalColor,
                                carConfig.StripeIndex,
                                carConfig.DecalIndex,
                                carConfig.PaintFinishIndex,
                                weaponUpgrades0,
                                weaponUpgrades1,
                                (hostMigrate == eMigrated.YES),
                                NetworkManager.Instance.joinedLate,
                                racer.IsAI(),
                                racer.Name,
                                racer.networkId.PlatformUid,
                                racer.proxyConnection
                                );
    }

    //------------------- CREATE VEHICLE INSTANCE -------------------

    public static VehicleInstance CreateVehInstance(GameObject racerObj, CarConfig newConfig, bool dontLoadHighLod)
    {
        // Adds the vehicle component to the racer object. dontLoadHighLod is set before setConfig
        // so the flag is already in place when the configuration is applied.
        VehicleInstance carInstance     = racerObj.AddComponent<VehicleInstance>();
        if( carInstance )
        {
            carInstance.dontLoadHighLod = dontLoadHighLod;
            carInstance.setConfig(newConfig);
        }

        return carInstance;
    }

    //------------------- GET RACERS -------------------
    //
    //	Used after host migration to set up all the network views.
    public void RegisterAllLocalRacersWithNetwork(eMigrated migrated)
    {
        // The lazy GetLocalRacers sequence is copied into a list to get a count for the log and to
        // fix the set of racers before the loop registers each one.
        List<Racer> localRacerList = new List<Racer>( GetLocalRacers() );
        print("RegisterAllLocalRacersWithNetwork " + localRacerList.Count);

        foreach (var racer in localRacerList) {

            // Remote racers are already registered, but we need to update
            // players using #if FAKE_GUEST_LOGIN
            if (racer.IsLocalPlayer()) {
                // For local players the identity is rebuilt before registering, so the RPC carries
                // the current profile or guest values.
                var profileObject = GameObject.Find("PlayerProfileData");
                
                string facebookId = (profileObject) ? profileObject.GetComponent<PlayerProfileData>().PrimaryUserId : null;
                // An empty id or "0" counts as a guest. The guest branch builds name and platform
                // id from myRacerId, so two guests with different racer ids still differ.
                if (!string.IsNullOrEmpty(facebookId) && facebookId != "0") {
                    // Not a guest
                    racer.Name = profileObject.GetComponent<PlayerProfileData>().PrimaryUserName;
                    racer.networkId.PlatformUid = profileObject.GetComponent<PlayerProfileData>().PrimaryUserId;
                    racer.networkId.Guid = Network.player.guid;
                } else {
                    // Guest login to host in editor for PC build testing
                    racer.Name = "Player " + NetworkManager.Instance.myRacerId;
                    racer.networkId.PlatformUid = "FakeFacebookUser" + NetworkManager.Instance.myRacerId;
                    racer.networkId.Guid        = Network.player.guid;
                }
            }

            // AI should NOT be buffered - they may not exist after becoming host
            RegisterLocalRacerWithNetwork(racer, migrated, racer.IsAI() ? RPCMode.Others : RPCMode.OthersBuffered);
        }
    }

    /// <summary>
    /// Linear search that returns the first racer whose PlatformUid matches, or null if none does.
    /// Null entries are skipped.
    /// </summary>
    public Racer GetRacerByFacebookId(string platformUid)
    {
        foreach(var racer in racers )
        {
            if (racer == null) continue;
            if (racer.networkId.PlatformUid == platformUid)
            {
                return racer;
            }
        }
        
        return null;
    }
    
    /// <summary>
    /// Same first-match search as above, keyed on the network guid. Several racers can share a
    /// guid, so only the first in list order is returned.
    /// </summary>
    public Racer GetRacerByNetworkGuid(string networkGuid)
    {
        foreach(var racer in racers )
        {
            if (racer == null) continue;
            if (racer.networkId.Guid == networkGuid)
            {
                return racer;
            }
        }
        
        return null;
    }

    /// <summary>
    /// Lazy iterator over racers. Callers must not add to or remove from racers while enumerating
    /// it, or the enumerator throws. The Free methods destroy first and call RemoveAll only after
    /// the loop.
    /// </summary>
    public IEnumerable<Racer> GetLocalRacers()
    {
        foreach(var racer in racers )
        {
            if (racer == null || racer.IsRemote()) continue;
            yield return racer;
        }
    }

    public IEnumerable<Racer> GetRemoteRacers()
    {
        foreach(var racer in racers )
        {
            if (racer == null || !racer.IsRemote()) continue;
            yield return racer;
        }
    }

    public IEnumerable<RacerPlayer> GetLocalRacerPlayers()
    {
        foreach (var racer in racers)
        {
            if (racer == null) continue;
            if (racer.IsLocalPlayer())
            {
                // The cast assumes every racer reporting IsLocalPlayer is a RacerPlayer; any other
                // type would throw InvalidCastException here.
                yield return (RacerPlayer)racer;
            }
        }
    }

    public IEnumerable<RacerRemote> GetRemoteRacerPlayers()
    {
        foreach (var racer in racers)
        {
            if (racer == null) continue;
            if (racer.IsRemotePlayer())
            {
                // Likewise, the cast assumes IsRemotePlayer holds only for RacerRemote objects.
                yield return (RacerRemote)racer;
            }
        }
    }

    /// <summary>
    /// Counts the same racers GetRemoteRacerPlayers yields, without building an iterator.
    /// </summary>
    public int GetRemoteRacerPlayerCount()
    {
        int count = 0;
        foreach (var racer in racers)
        {
            if (racer == null) continue;
            if (racer.IsRemotePlayer())
            {
                count++;
            }
        }
        return count;
    }

    //------------------- FREE RACERS -------------------
    //If an unsynced free is called when a time out is in place the game hangs
    // waiting for the other player's RPC to go through.
    //Because of this, bots now use an unsynced freeing.
    public void FreeRacer(Racer racer)
    {
        // Unsynced: no RPC is sent, so each peer has to free the racer itself, which avoids the
        // hang described above.
        RequestDestroyRacer(racer);
        racers.Remove(racer);
    }

    /// <summary>
    /// Frees every racer whose object's networkView belongs to the given player. The server also
    /// tells the other peers to remove each of them with one RemoveRacer RPC per racer.
    /// </summary>
    public void SyncedFreeRacersOwnedByPlayer(NetworkPlayer player)
    {
        foreach (var racer in racers)
        {
            if (racer == null) continue;

            if (racer.networkView && racer.networkView.owner == player)
            {
                RequestDestroyRacer(racer);
                if (NetworkManager.IsServer())
                {
                    // The unreliable view id identifies the racer to peers, matching
                    // SyncedFreeRacerByViewID on their side.
                    NetworkManager.Instance.networkView.RPC("RemoveRacer", RPCMode.Others, racer.unreliableNetworkView.viewID);
                }
            }
        }

        // Removal happens after the loop so the list is not changed during enumeration. Destroy is
        // delayed, so the destroyed racers still compare non-null here and match the same
        // predicate.
        racers.RemoveAll(
            delegate(Racer racer)
        {
            return (racer != null && racer.networkView != null && racer.networkView.owner == player);
        }
        );
    }

    public void SyncedFreeRacerByViewID(NetworkViewID racerUnreliableViewID)
    {
        foreach (var racer in racers)
        {
            if (racer == null) continue;

            // Matches on the unreliable view id, the id that RemoveRacer RPCs carry.
            if (racer.unreliableNetworkView && racer.unreliableNetworkView.viewID == racerUnreliableViewID)
            {
                RequestDestroyRacer(racer);
                if (NetworkManager.IsServer())
                {
                    NetworkManager.Instance.networkView.RPC("RemoveRacer", RPCMode.Others, racer.unreliableNetworkView.viewID);
                }
            }
        }

        racers.RemoveAll(
            delegate(Racer racer)
        {
            return (racer != null && racer.unreliableNetworkView != null && racer.unreliableNetworkView.viewID == racerUnreliableViewID);
        }
        );
    }

    /// <summary>
    /// Frees all racers sharing one network guid, for example a peer's human racer and its AI
    /// racers, and sends only one RemoveRacersByGuid RPC for all of them.
    /// </summary>
    public void SyncedFreeRacersByNetworkGuid(string networkGuid)
    {
        bool freedRacers = false;
        foreach (var racer in racers)
        {
            if (racer == null) continue;

            if (racer.networkId.Guid == networkGuid)
            {
                freedRacers = true;
                RequestDestroyRacer(racer);
            }
        }

        // The RPC goes out only if at least one racer matched and this peer is the server, so an
        // unknown guid sends nothing.
        if (freedRacers && NetworkManager.IsServer())
        {
            NetworkManager.Instance.networkView.RPC("RemoveRacersByGuid", RPCMode.Others, networkGuid);
        }

        racers.RemoveAll(
            delegate(Racer racer)
        {
            return (racer != null && racer.networkId.Guid == networkGuid);
        }
        );
    }

    //	Used by host client to "don't destroy" remote racers moving to the new scene.
    //	When running in a room server, each racer will really do the Destroy actions.
    public void FreeRemoteRacers()
    {
        // GetRemoteRacers already skips null entries, so the null check here never removes
        // anything.
        foreach( var racer in GetRemoteRacers() )
        {
            if (racer == null) continue;
            RequestDestroyRacer(racer);
        }

        // Runs after enumeration for the same reason as in SyncedFreeRacersOwnedByPlayer.
        // Destroyed racers are still non-null here, so the IsRemote test matches them again.
        racers.RemoveAll(
            delegate(Racer racer)
            {
                return ( racer != null && racer.IsRemote() );
            }
        );
    }

    public void FreeLocalRacers() 
    {
        // Also frees local AI and clears racerPlayer through RequestDestroyRacer when the local
        // player is among them.
        foreach( var racer in GetLocalRacers() )
        {
            if (racer == null) continue;
            RequestDestroyRacer(racer);
        }

        racers.RemoveAll(
            delegate(Racer racer)
            {
                return ( racer != null && !racer.IsRemote() );
            }
        );
    }
    
    /// <summary>
    /// Tears down one racer but leaves it in racers. Every caller removes it afterwards, so it
    /// should not be called without a matching removal.
    /// </summary>
    private void RequestDestroyRacer( Racer racer ) 
    {
        print("Destroying racer: " + racer.Name);
        
        // RacerLeft is broadcast before teardown, while the racer's fields and vehicle are still
        // intact for listeners.
        if (NetworkManager.IsConnected())
        {
            OOB.BroadcastAll("RacerLeft", racer);
        }
        
        // Done before Object.Destroy(), because the destroy is delayed
        if (racer.VehicleInstance)
        {
            // Clearing the vehicle view id and setting a config with a null VehicleType must
            // happen now, because the object destroy below only takes effect later.
            racer.VehicleInstance.setVehicleNetworkViewID(NetworkViewID.unassigned);

            // Dereference the vehicle instance so that its OnDestroy callback is triggered
            CarConfig newConfig = new CarConfig();
            newConfig.VehicleType = null;
            racer.VehicleInstance.setConfig(newConfig);
        }
        
        oobUIMessageQueue instance = oobUIMessageQueue.GetInstance();
        if (NetworkManager.IsConnected() && !racer.IsLocalPlayer() && instance)
        {
            string racerLeftMsg = Language.Get("hudmessage_racer_left");
            racerLeftMsg = racerLeftMsg.Replace("{1}", racer.Name);
            oobUIMessageQueue.GetInstance().AddMessage(racerLeftMsg, oobUIMessageQueue.DisplayMessagePriority.DISPLAY_MESSAGE_PRIORITY_LOW, oobUIMessageQueue.MessageImageType.UI_MESSAGE_NONE, oobUIMessageQueue.eLogMessage.YES);
        }
        
        // DestroyObject is delayed, so the object is also made inactive at once to stop it from
        // acting for the rest of the frame.
        GameObject.DestroyObject(racer.gameObject);
        racer.gameObject.active = false;
        
        // Clears racerPlayer when the local player is freed, so the AI creation path no longer
        // reads a destroyed player.
        if (racer == racerPlayer)
        {
            racerPlayer = null;
        }
    }
	
    //------------------- RELATIVE POSITIONS -------------------
	
    void CalculateRelativePositions()
    {
        // Resets both tables to -1 each pass, so cells beyond the current racer count never carry
        // values from an earlier frame with more racers.
        for (int i = 0; i < kMAX_RACERS; ++i)
        {
            for (int j = 0; j < kMAX_RACERS; ++j)
            {
                scratchSquaredDistanceArray[i,j] = -1.0f;
                sortOrder[i,j] = -1;
            }
        }

        // Only racers with a VehicleInstance get a slot. Racers without one keep their old
        // closestRacers list and never appear in anyone else's.
        int numRacers = 0;
        foreach (var racer in racers)
        {
            if (racer == null) continue;
            if (racer.VehicleInstance)
            {
                positions[numRacers].position = racer.Position;
                positions[numRacers].racer    = racer;
                numRacers++;
            }
        }

        int totalRacers = numRacers;
        for (int i = 0; i < totalRacers - 1; ++i)
        {
            Vector3 pos = positions[i].position;
            for (int j = i + 1; j < totalRacers; ++j)
            {
                float dist = Vector3.Distance(pos, positions[j].position);
                // Each unordered pair is measured once and written into both racers' rows. Row i
                // stores racer c in column c when c < i, and in column c-1 when c > i. With three
                // racers A, B and C the rows are A: [AB, AC], B: [AB, BC] and C: [AC, BC].
                scratchSquaredDistanceArray[i,j - 1] = dist;
                scratchSquaredDistanceArray[j,i] = dist;
                sortOrder[i, j - 1] = j;
                sortOrder[j, i] = i;
            }
        }

        // Insertion sort
        for (int i = 0; i < totalRacers; ++i)
        {
            // Sorts columns 0 to n-2 of each row in ascending order; column 0 is already a sorted
            // run of length one, so j starts at 1. With n of 0 or 1 nothing runs.
            for (int j = 1; j < totalRacers - 1; ++j)
            {
                int k = j;
                float currDist = scratchSquaredDistanceArray[i, k];
                int currSortOrder = sortOrder[i, k];
                // The strict less-than keeps equal distances in their original column order. Row A
                // [5, 3] with order [B, C] becomes [3, 5] with order [C, B].
                for( ; (k > 0) && (currDist < scratchSquaredDistanceArray[i, k - 1]); --k )
                {
                    scratchSquaredDistanceArray[i, k] = scratchSquaredDistanceArray[i, k - 1];
                    sortOrder[i, k] = sortOrder[i, k - 1];
                }

                // The value is written back only if it moved; when k equals j, it is still in
                // place.
                if( k != j)
                {
                    scratchSquaredDistanceArray[i, k] = currDist;
                    sortOrder[i, k] = currSortOrder;
                }

            }
        }

        for (int i = 0; i < totalRacers; ++i)
        {
            Racer currRacer = positions[i].racer;
            List<Racer.RacerDistancePair> closestRacerList = currRacer.closestRacers;
            // The list object is reused and refilled each frame, so code holding a reference sees
            // it change in place.
            closestRacerList.Clear();
            // Each racer gets exactly n-1 pairs, nearest first. A lone racer with a vehicle ends
            // up with an empty list.
            for (int j = 0; j < totalRacers - 1; ++j)
            {
                Racer.RacerDistancePair pair;
                // sortOrder maps the sorted column back to a slot in positions, so the pair refers
                // to the actual racer rather than a column index.
                pair.racer = positions[sortOrder[i, j]].racer;			
                pair.distance = scratchSquaredDistanceArray[i, j];
                closestRacerList.Add( pair );
            }
        }
    }

    protected void OnLevelWasLoaded()
    {
        // After a scene load, racers whose objects were destroyed compare equal to null, so they
        // are pruned and only surviving racers stay in the list.
        racers.RemoveAll(
            delegate(Racer racer)
            {
                return ( racer == null );
            }
        );
    }
}
