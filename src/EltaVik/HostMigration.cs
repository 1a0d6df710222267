/*
 * Recovers a race session after its network host leaves, by choosing a new host among the
 * remaining human racers. StartMigration builds an ordered candidate list, frees the old host's
 * racers, disconnects and pauses play. Update then polls UpdateInProgressMigration, which waits
 * out delays and timers and then hosts a new session locally or joins the list head, directly or
 * through a proxy address fetched by a web request. FailedToConnect retries the current candidate
 * or drops it and moves to the next. The new host waits for its server, master server registration
 * and remote reconnects, then sends the HostMigrationCompleted RPC, which gives every receiver a
 * shared syncedResumePlayTime on the network clock; play resumes when Network.time reaches it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;

public class HostMigration : MonoBehaviour
{
	public bool inProgress
	{
		get { return _inProgress; }
		protected set { _inProgress = value; }
	}

	public float reconnectTimer
	{
		get { return _reconnectTimer; }
		protected set { _reconnectTimer = value; }
	}

	public float migrationStartTime
	{
		get { return _migrationStartTime; }
		protected set { _migrationStartTime = value; }
	}

	public double syncedResumePlayTime
	{
		get { return _syncedResumePlayTime; }
		protected set { _syncedResumePlayTime = value; }
	}

	/// <summary>
	/// Zero in syncedResumePlayTime means no resume time is known yet, so this is true only after
	/// the completion RPC arrives and before EndMigration clears inProgress.
	/// </summary>
	public bool ending { get { return inProgress && syncedResumePlayTime!=0; } }

	public Racer hostCandidateRacer { get; protected set; }


	// Public methods

	public void StartMigration()
	{
		// Start time uses real time because timeScale is set to zero while the dialog is up, and
		// game time would stop advancing.
		inProgress = true;
		migrationStartTime = Time.realtimeSinceStartup;
		reconnectTimer = 0;
		syncedResumePlayTime = 0;
		localServerInitialized = false;
		joiningViaProxy = false;

		// The candidate list is read from the racers as they stand before the old host's racers
		// are freed and the network is dropped.
		CreateHostCandidateList();
	    hostCandidateRacer = null;
		hostCandidateGuid = null;
	    hostCandidateProxyAddress = null;

	    PrintDebug("Freeing racers with host's guid " + NetworkManager.Instance.hostGuid, Logger_Message.eRemoteLog.YES);
		RacerManager.GetInstance().SyncedFreeRacersByNetworkGuid(NetworkManager.Instance.hostGuid);
        
		Network.Disconnect();

		// While a race is loading the dialog is deferred; OnLevelWasLoaded shows it once the level
		// is up if the migration is still running.
		if (!NetworkManager.Instance.loadingRace)
		{
			ShowMigrationDialog();
		}


		DestroyOldNetworkViews();

		// NetworkManager is paused here and unpaused by EndMigration or CancelMigration, so every
		// start must be matched by one of those.
		NetworkManager.Instance.Pause();

		OOB.BroadcastAll("OnMigrateHostBegin");
	}

	/// <summary>
	/// Both this and EndMigration check inProgress, so a repeated call does nothing.
	/// </summary>
	public void CancelMigration()
	{
		if (inProgress)
		{
			PrintDebug("HostMigration cancelled!", Logger_Message.eRemoteLog.YES);
			HideMigrationDialog();
			NetworkManager.Instance.Unpause();
			inProgress = false;
		}
	}

	protected void EndMigration()
	{
		if (inProgress)
		{
			HideMigrationDialog();
			NetworkManager.Instance.Unpause();
			inProgress = false;
		}
	}

	/// <summary>
	/// Only marks the migration as running and pauses; none of the candidate, timer or start-time
	/// state that StartMigration sets up is touched here.
	/// </summary>
	public void JoinMigrationInProgress()
	{
		inProgress = true;
		NetworkManager.Instance.Pause();
	}

	public void PlayerConnected(NetworkPlayer player)
	{
		// A player who connects once the resume time is fixed gets its own completion RPC, so it
		// resumes at the same network time as everyone else.
		if (inProgress && syncedResumePlayTime != 0)
		{
			SendHostMigrationCompleted(player);
		}
	}

	/// <summary>
	/// Returns true only when the player's guid matches a host candidate and no resume time is set
	/// yet; a candidate arriving after the cut-off is logged and gets false, as does any player who
	/// is not a candidate.
	/// </summary>
	public bool IsMigratingPlayer(NetworkPlayer player)
	{
		bool isMigratingPlayer = false;

		if (inProgress)
		{
			foreach (Racer racer in hostCandidates)
			{
				if (racer.networkId.Guid == player.guid) {

					if (syncedResumePlayTime == 0) {
                        PrintDebug("Racer " + racer.Name + " migrated successfully!", Logger_Message.eRemoteLog.YES);
						isMigratingPlayer = true;
					} else {
                        PrintDebug("Racer " + racer.Name + " migrated but missed the cut-off!", Logger_Message.eRemoteLog.YES);
					}

					break;
				}
			}

		}


		return isMigratingPlayer;
	}

	public void FailedToHost()
	{
		EndMigration();
		NetworkManager.Instance.ShowDialog_WWWRequestFailed("HostMigration FailedToHost");
	}

	/// <summary>
	/// Every failure is charged to hostCandidates[0], the candidate currently being tried.
	/// </summary>
	public void FailedToConnect(NetworkConnectionError error)
	{
	    Racer racer = hostCandidates[0];

        PrintDebug("Failed to connect to host candidate: " + racer.Name + ",  error=" + error + ", retries left=" + connectRetryCount , Logger_Message.eRemoteLog.YES);

		// A NAT punch-through failure switches to a proxy join for the same candidate; the retry
		// count is set to zero, so one more failure with that candidate removes it.
		if (error == NetworkConnectionError.NATPunchthroughFailed)
		{
			StartJoinViaProxy();
			connectRetryCount = 0;
			return;
		}

		// Post-decrement tests the old value: starting at 2, failures see 2, 1 and 0, so the third
		// failure removes the candidate and resets the count for the next one.
		if(connectRetryCount-- <= 0) {
	        PrintDebug("No connect retries left for host candidate: " + racer.Name + ", removing from candidate list", Logger_Message.eRemoteLog.YES);

	        PrintDebug("Freeing racers with host candidate's guid: " + racer.networkId.Guid, Logger_Message.eRemoteLog.NO);
            RacerManager.GetInstance().SyncedFreeRacersByNetworkGuid(racer.networkId.Guid);
	        hostCandidates.RemoveAt(0);
			connectRetryCount = MIGRATION_CONNECT_RETRIES_PER_HOST;
		}

		
        
		// hostCandidateGuid is left set, so the next pass takes the timer-expired branch and
		// GetNextHost reads the new list head; a local head gets a timer of zero and is tried at
		// once.
		if (hostCandidates.Count > 0)
		{
		    if (hostCandidates[0].IsLocalPlayer())
		    {
                PrintDebug("We will try hosting next", Logger_Message.eRemoteLog.YES);
                reconnectTimer = 0;
		    }
		    else
		    {
                PrintDebug("Will try host " + hostCandidates[0].Name + " in " + MIGRATION_CONNECT_RETRY_DELAY + " seconds", Logger_Message.eRemoteLog.YES);  
        		reconnectTimer = Time.realtimeSinceStartup + MIGRATION_CONNECT_RETRY_DELAY;
		    }
		}
		else
		{
	        PrintDebug("No host candidates left, disconnecting!", Logger_Message.eRemoteLog.YES);

            EndMigration(); //prevents possible infinite recursion

			NetworkManager.Instance.ShowHostQuitDialog();
			NetworkManager.Instance.Reset();
			OOB.BroadcastAll("NetworkDisconnected");
		}
	}

    public void FailedToJoinInTime()
    {
        PrintDebug("Managed to rejoin but we missed the migration cut-off! Disconnecting from session.", Logger_Message.eRemoteLog.YES);
        EndMigration();

        NetworkManager.Instance.ShowDialog_HostMigrationFailed();
        NetworkManager.Instance.Disconnect();
    }


    // Private methods
    protected void Awake()
	{
	}

	protected void Update()
	{
		if (showingDialog) {

            // The popup can ask to close itself, which ends the migration early.
            if (popupBox.shouldCloseBox)
            {
                EndMigration();
            }
            else if (syncedResumePlayTime != 0)
            {
                // Seconds left are rounded up: 2.3 shows as 3, 0.01 as 1. The popup text is
                // rewritten only when that whole number changes.
                double ts = syncedResumePlayTime - Network.time;
                int iTimeLeft = (int) (ts + .999f);

                if (iTimeLeft != dialogSecondsShown)
                {
                    PrintDebug("iTimeLeft = " + iTimeLeft);
                    dialogSecondsShown = iTimeLeft;

                    string body = Language.Get("DLG_BODY_MIGRATING_HOST_RESUME");
                    popupBox.SetText( body.Replace("{1}", dialogSecondsShown.ToString()) );
                }
            }
		}




		if (inProgress) {
			UpdateInProgressMigration();
		}
	}

    protected void OnLevelWasLoaded()
    {
        if (inProgress && !showingDialog)
        {
            ShowMigrationDialog();
        }
    }

    /// <summary>
    /// Checks run in a fixed order each frame: wait for a pending join, handle the resume phase,
    /// hold for the initial delay, act as the new host, wait while connected as a client, poll a
    /// proxy lookup, and only then pick or join a candidate.
    /// </summary>
    protected void UpdateInProgressMigration()
	{
		if (NetworkManager.Instance.joinMatchPending)
		{
			return;
		}


		// Once a resume time is known, the only work left is to wait for the network clock to
		// reach it.
		if (syncedResumePlayTime != 0)
		{
			if (Network.time >= syncedResumePlayTime)
			{
				PrintDebug("migration all done, time to resume play!", Logger_Message.eRemoteLog.YES);

				EndMigration();

				GameObject raceController = GameObject.Find("Race");
				if (raceController)
				{
					RaceLogic raceLogic = raceController.GetComponent<RaceLogic>();
					if (raceLogic != null)
					{
						PrintDebug("our new racer list is:");

						raceLogic.DebugPrintAllRacerPositions();
                    }
				}
			}

			return;
		}

		// Example: a migration started at real time 100 does nothing until 110, which gives the
		// old session time to close.
		float migrationTime = Time.realtimeSinceStartup - migrationStartTime;
		if (migrationTime < MIGRATION_INITIAL_DELAY)
		{
			PrintDebug("initial start delay period to give time to fully disconnect from last session");
			return;
		}

		if (NetworkManager.IsServer()) {
			UpdateHostMigrationNewHost();
			return;
		}


		// A connected client only waits here for the completion RPC from the new host.
		if (NetworkManager.IsConnected()) {
			return;
		}


		if (joiningViaProxy)
		{
			PrintDebug("joiningViaProxy...");
			UpdateJoinViaProxy();
			return;
		}

        // On the first pass both flags are true because the guid was cleared and the timer is
        // zero. GetNextHost fills the guid, and bSearching, read before that, selects the branch
        // that arms a 3.5 s timer. On the next expired pass the join is made, so with a start at
        // 100 the join comes near 113.5.
        bool bSearching = hostCandidateGuid == null;
        bool bTimerExpired = reconnectTimer < Time.realtimeSinceStartup;

        //Search for new candidate if timer has expired, or if we're actively searching for one
        if (bTimerExpired || bSearching)
        {
            Racer nextHostRacer;
            if (!GetNextHost(out nextHostRacer, out hostCandidateGuid, out hostCandidateGameName))
            {
                PrintDebug("No host candidates left, disconnecting!", Logger_Message.eRemoteLog.YES);

                EndMigration(); //prevents possible infinite recursion

                NetworkManager.Instance.ShowDialog_HostMigrationFailed();
                NetworkManager.Instance.Reset();
                OOB.BroadcastAll("NetworkDisconnected");

                return;
            }

            hostCandidateRacer = nextHostRacer;
        }

		// The local player heads the list: it hosts a match of the same type; if hosting fails,
		// migration simply ends.
		if (hostCandidateGuid == Network.player.guid)
		{
			PrintDebug("Local player wants to be the new host! guid: " + hostCandidateGuid, Logger_Message.eRemoteLog.YES);
	
			bool hostSuccess = false;
			if (NetworkManager.Instance.matchType == NetworkManager.eMatchType.FriendsMatch) {
				hostSuccess = NetworkManager.Instance.HostFriendsMatch();
			} else {
				hostSuccess = NetworkManager.Instance.HostQuickMatch();
			}
  
            if (!hostSuccess) {
                EndMigration();
            }
		} else if (bSearching) {
            //Only use the initial delay when the first starting to search for a new host. Subsequent candidate swaps use the retry delay.
			reconnectTimer = Time.realtimeSinceStartup + MIGRATION_INITIAL_CONNECT_DELAY;
            PrintDebug("Connect to new host in " + MIGRATION_INITIAL_CONNECT_DELAY + " seconds", Logger_Message.eRemoteLog.YES);
		} else if (bTimerExpired) {
            PrintDebug("Joining new host: " + hostCandidateGuid, Logger_Message.eRemoteLog.YES);
            NetworkManager.Instance.JoinMatchByGuid(hostCandidateGuid, hostCandidateGameName);
		}
	}

	/// <summary>
	/// localServerInitialized is set by OnServerInitialized, so nothing happens until the new
	/// server is up and registered with the master server.
	/// </summary>
	protected void UpdateHostMigrationNewHost()
	{
		if (!localServerInitialized)
		{
			PrintDebug("We are new host, waiting for server initialization", Logger_Message.eRemoteLog.YES);
			return;
		}

		if (!NetworkManager.Instance.masterServerRegistrationSucceeded) {
			PrintDebug("We are new host, waiting for master server registration", Logger_Message.eRemoteLog.YES);
			return;
		}

		float deltaTime = Time.realtimeSinceStartup - migrationStartTime;

		// Within 30 s of the start, or while waitForReconnects is set, completion is sent early
		// only once every non-null remote racer has a valid connection. After that it is sent
		// regardless. The RPC to all also runs on this host and sets syncedResumePlayTime, so
		// later frames take the resume branch and never reach this method again.
		if (deltaTime < MIGRATION_MAX_TIME_TO_WAIT_FOR_RECONNECTS || NetworkManager.Instance.waitForReconnects)
		{
			bool bAllRemotePlayersReconnected = true;

			foreach (RacerRemote racerRemote in RacerManager.GetInstance().GetRemoteRacerPlayers())
			{
				if (racerRemote == null) {
					continue;
				}

				if (racerRemote.networkConnectionValid)
				{
					continue;
				}

				PrintDebug("Waiting for " + racerRemote.Name + " to reconnect (time elapsed = " + deltaTime + ")");
				bAllRemotePlayersReconnected = false;
				break;
			}
			if (bAllRemotePlayersReconnected && !NetworkManager.Instance.waitForReconnects)
			{
				PrintDebug("Everyone reconnected!", Logger_Message.eRemoteLog.YES);
				SendHostMigrationCompleted();
			}
		}
		else
		{
			if (syncedResumePlayTime == 0)
			{
				SendHostMigrationCompleted();
			}
		}
	}

	/// <summary>
	/// Clears both result fields before the coroutine starts, so UpdateJoinViaProxy keeps polling
	/// until the lookup sets one of them.
	/// </summary>
	protected void StartJoinViaProxy()
	{
		joiningViaProxy = true;
		hostCandidateProxyAddress = null;
		joinViaProxyError = null;

		StartCoroutine(LookupMigratingHost(hostCandidateGuid));
	}

	/// <summary>
	/// joiningViaProxy is cleared before each outcome is handled, so a further failure goes through
	/// the normal retry path rather than back into the proxy wait; a lookup error counts as
	/// ConnectionFailed.
	/// </summary>
	protected void UpdateJoinViaProxy()
	{
		if (hostCandidateProxyAddress != null)
		{
			joiningViaProxy = false;

			NetworkConnectionError err = NetworkManager.Instance.JoinProxiedHost(hostCandidateProxyAddress, hostCandidateGuid);
			if (err != NetworkConnectionError.NoError)
			{
				FailedToConnect(err);
			}

		}
		else if(joinViaProxyError != null)
		{
			joiningViaProxy = false;
			FailedToConnect(NetworkConnectionError.ConnectionFailed);
		}
		else
		{
			PrintDebug("Looking up host proxy info...");
		}
	}

	protected float GetRaceTimer()
	{
		// -1 stands for no Race object or no RaceLogic on it; receivers then skip the timer sync.
		float time = -1f;

		GameObject raceController = GameObject.Find("Race");
		if (raceController)
		{
			RaceLogic raceLogic = raceController.GetComponent<RaceLogic>();
			if (raceLogic != null) {
				time = raceLogic.raceTimer;
			}
		}

		return time;
	}

	/// <summary>
	/// -1 means no resume time is set, and 0 means it has passed. Example: resume at 205.0 with
	/// Network.time 203.4 gives 1.6.
	/// </summary>
	protected float SecondsUntilResumePlay()
	{
		if (syncedResumePlayTime == 0) {
			return -1f;
		}

		if (syncedResumePlayTime > Network.time) {
			return (float)(syncedResumePlayTime - Network.time);
		}

		return 0f;
	}

    //Used when someone has connected after the migration completed - do not do any
    //clock syncing stuff here, this is not a normal migration event
	protected void SendHostMigrationCompleted(NetworkPlayer player)
	{
		// A late joiner gets the seconds still left, so its resume time, set from the message
		// timestamp plus this delay, matches everyone else's.
		float resumePlayDelay;
		if (syncedResumePlayTime == 0) {
			resumePlayDelay = MIGRATION_RESUME_PLAY_DELAY;
		} else {
			resumePlayDelay = SecondsUntilResumePlay();
		}


		networkView.RPC(
			"HostMigrationCompleted",
			player,
			GetRaceTimer(),
			resumePlayDelay
			);
	}

    //Inform everyone that we are ready to begin playing again - play resumes after a short delay
	protected void SendHostMigrationCompleted()
	{
		float resumePlayDelay;
		// The first broadcast uses the full 2.999 s delay; any later one passes the seconds left
		// so the shared resume time does not move.
		if (syncedResumePlayTime == 0) {
			resumePlayDelay = MIGRATION_RESUME_PLAY_DELAY;
		} else {
			resumePlayDelay = SecondsUntilResumePlay();
		}

		networkView.RPC(
			"HostMigrationCompleted",
			RPCMode.All,
			GetRaceTimer(),
			resumePlayDelay
			);
	}

    //Sent from the new host to its clients when they should start playing again.
    //Also tells everyone the race timer, so our new host can sync it up to be as
    //close to the old host's as possible.
	[RPC]
	protected void HostMigrationCompleted(float raceTimer, float resumePlayDelay, NetworkMessageInfo msgInfo)
	{
		//Assumes synced clock
		syncedResumePlayTime = NetworkManager.ClampTimestamp(msgInfo.timestamp, NetworkManager.Instance.IsConnectedViaProxy()) + resumePlayDelay;

		// Example: a message stamped 200.0 with a 2.999 s delay gives a resume time of 202.999.
		// Once nonzero, it switches UpdateInProgressMigration to its resume branch and makes
		// PlayerConnected forward the time to late joiners.
		PrintDebug("HostMigrationCompleted: syncedResumePlayTime = " + syncedResumePlayTime + " (" +(syncedResumePlayTime - Network.time)+ " seconds from now), raceTimer=" + raceTimer, Logger_Message.eRemoteLog.YES);
		OOB.BroadcastAll("OnMigrateHostComplete");

		//Make sure anyone who missed the cutoff is detected and freed before syncing the race timer.
        List<RacerRemote> racersThatMissedTheCutoff = new List<RacerRemote>();
		// Racers without a valid connection are gathered first and freed in a second loop, so no
		// freeing happens while the remote racer list is being enumerated.
		foreach (RacerRemote racerRemote in RacerManager.GetInstance().GetRemoteRacerPlayers())
		{
            if (racerRemote == null)
            {
                continue;
            }

            if (racerRemote.networkConnectionValid)
            {
                continue;
            }

            PrintDebug(racerRemote.Name + " missed the migration cut-off! Freeing his racers...", Logger_Message.eRemoteLog.YES);
            racersThatMissedTheCutoff.Add(racerRemote);
		}

        foreach (RacerRemote racerRemote in racersThatMissedTheCutoff)
        {
            RacerManager.GetInstance().SyncedFreeRacersByNetworkGuid(racerRemote.networkId.Guid);
        }

		GameObject raceController = GameObject.Find("Race");
		if (raceController)
		{
			RaceLogic raceLogic = raceController.GetComponent<RaceLogic>();
			// A negative timer means the sender had no race running, so the local timer is left
			// alone.
			if (raceLogic != null && raceTimer >= 0f)
			{
				PrintDebug("Syncing race timer to match new host: " + raceTimer);
				raceLogic.SetRaceTimer(raceTimer);
			}
		}
	}

	protected void ShowMigrationDialog()
	{
		if (!showingDialog)
		{
			showingDialog = true;

            // paused is tracked apart from showingDialog so time scale and volume are saved only
            // once and HideMigrationDialog restores exactly those values.
            if (!paused)
            {
                PrintDebug("pausing game for host migration", Logger_Message.eRemoteLog.YES);
                savedTimeScale = Time.timeScale;
                OOB.ToggleCloth(false);
                Time.timeScale = 0f;
                savedSfxVolume = AudioListener.volume;
                AudioListener.volume = 0f;
                paused = true;
            }

		    Object loadedResource = SystemAssets.Load("UI/Common/oobUIPopup");
            GameObject boxObj     = Instantiate(loadedResource, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
            boxObj.name           = "oobUIPopup";
            popupBox              = boxObj.GetComponent<oobUIPopup>();

            popupBox.SetupComponents(oobUIPopup.BUTTON_CONFIG.NO_BUTTONS, true);

            migrationDialogTitle = Language.Get("DLG_TITLE_MIGRATING_HOST");
            popupBox.SetTitle(migrationDialogTitle);
            popupBox.SetTextFromKey("DLG_BODY_MIGRATING_HOST");

            popupBox.AnimateTitle();
            // -1 ensures the first countdown value Update computes differs, so the resume text is
            // written on that frame.
            dialogSecondsShown = -1;

            numDotsShown = 0;
            animationTimer = 0.2f;
		}
	}

	protected void HideMigrationDialog()
	{
		if (showingDialog)
		{
			showingDialog = false;

			if (paused) {
				PrintDebug("migration complete, resuming game", Logger_Message.eRemoteLog.YES);

				paused = false;
                Time.timeScale = savedTimeScale;
                OOB.ToggleCloth(true);
                AudioListener.volume = savedSfxVolume;
			}

            popupBox.CloseBox();
		}
	}

    private void AnimateMigrationDialog()
    {
        animationTimer -= Time.fixedDeltaTime;
        if (animationTimer <= 0)
        {
            animationTimer = 0.2f;
            numDotsShown++;
            if (numDotsShown > 4) {
                numDotsShown = 0;
            }

            string s = migrationDialogTitle;
            for (int i=0; i<numDotsShown; i++) {
                s += '.';
            }

            popupBox.SetTitle(s);
        }
    }



	/// <summary>
	/// Clearing the sync timestamps and destroying the old-session network view components prepares
	/// each racer for view IDs from the session it joins or hosts next.
	/// </summary>
	protected void DestroyOldNetworkViews()
	{
        foreach (Racer racer in RacerManager.GetInstance().racers)
        {
            //clear last known timestamps (so interpolators will know they can resume using extrapolation)
            racer.unreliableSyncData.rawTimestamp = null;
            racer.unreliableSyncData.timestamp = null;

            //Destroy our racers' network views, because they will have a wrong viewID (created on our old session, not the new one)
            if (racer.unreliableNetworkView != null)
            {
                PrintDebug("Destroying " + racer.Name + "'s unreliable networkview: " + racer.unreliableNetworkView.viewID);
                Destroy(racer.unreliableNetworkView);
            }

            if (racer.reliableNetworkView != null)
            {
                PrintDebug("Destroying " + racer.Name + "'s reliable networkview: " + racer.reliableNetworkView.viewID);
                Destroy(racer.reliableNetworkView);
            }

            //clear the bike's networkview id
            if (racer.VehicleInstance != null)
            {
                racer.VehicleInstance.setVehicleNetworkViewID(NetworkViewID.unassigned);
            }
        }
	}

    /// <summary>
    /// Builds hostCandidates by insertion sort over the human racers with a valid guid that is not
    /// the old host's. Racers in INIT or NET_LOADNEXTRACE go after all others; within a group,
    /// lower natRank comes first, then lower networkPlayerId. Example: A (rank 1, id 5, racing),
    /// then B (rank 0, INIT), then C (rank 1, id 3, racing) gives C, A, B.
    /// </summary>
    protected void CreateHostCandidateList()
    {
        hostCandidates = new List<Racer>(RacerManager.GetInstance().racers.Count - 1); //since racers will include the local player too
		connectRetryCount = MIGRATION_CONNECT_RETRIES_PER_HOST;


		//Iterate through all racers, and order them sorted by natRank (INSERT BASED ON SORT!)
		foreach (Racer racer in RacerManager.GetInstance().racers)
		{
		    if (!racer)
		    {
                PrintDebug("CreateHostCandidateList(): skipping null racer", Logger_Message.eRemoteLog.NO);
		        continue;
		    }

			if (racer.IsAI())
			{
			    PrintDebug("CreateHostCandidateList(): skipping AI racer " + racer.Name, Logger_Message.eRemoteLog.NO);
				continue; //AI
			}

			if (string.IsNullOrEmpty(racer.networkId.Guid))
			{
                PrintDebug("CreateHostCandidateList(): skipping racer with null/empty networkId.Guid " + racer.Name, Logger_Message.eRemoteLog.NO);
				continue; //Invalid 
			}

			//Don't add old host instances. This wont happen on the new host, but we may be running this on the next candidate client
			if (NetworkManager.Instance.IsHostGuid(racer.networkId.Guid))
			{
                PrintDebug("CreateHostCandidateList(): skipping host racer " + racer.Name, Logger_Message.eRemoteLog.NO);
				continue;
			}

			// Racers with rank 4 or higher are left off the list entirely, not just placed last.
			if (racer.natRank >= 4)
			{
				PrintDebug("CreateHostCandidateList(): ignoring racer with awful NAT rank="+ racer.natRank +" (cellular?) " + racer.Name, Logger_Message.eRemoteLog.YES);
				continue;
			}

			//At this point, we know everything about this racer is valid. Sort him in by natRank
            bool isRacerPrivateRaceState = racer.reliableSyncData.raceState == RACESTATE.INIT || racer.reliableSyncData.raceState == RACESTATE.NET_LOADNEXTRACE;
			int iIndex = 0;
			foreach (Racer candidate in hostCandidates)
			{
                bool isCandidatePrivateRaceState = candidate.reliableSyncData.raceState == RACESTATE.INIT || candidate.reliableSyncData.raceState == RACESTATE.NET_LOADNEXTRACE;

                //If racer is "busy" then don't sort him amongst the candidates
                if (!isRacerPrivateRaceState && isCandidatePrivateRaceState)
                {
                    // A racer who is not busy goes in ahead of the first busy candidate.
                    break;
                }

                if (isRacerPrivateRaceState && !isCandidatePrivateRaceState)
                {
                    iIndex++;
                    continue;
                }



				if (racer.natRank < candidate.natRank)
				{
					break;
				}

				if (racer.natRank > candidate.natRank)
				{
					iIndex++;
					continue;
				}

				//nat ranks are equal - tiebreak by ticket number
				if (racer.networkPlayerId < candidate.networkPlayerId)
				{
					break;
				}

				// Equal rank and equal or higher id place the racer after this candidate, so ties
				// keep insertion order.
				iIndex++;
			}
            
            
			hostCandidates.Insert(iIndex, racer);
		}



		//print out host migration order
        string sText = "Host Candidate List";
		int i = 0;
		foreach (Racer candidate in hostCandidates)
		{
			sText += "\n";
            sText += "[host_migration] Candidate "+ (i++) +": " + candidate.networkPlayerId + " " + candidate.Name + " " + candidate.networkId.Guid + " NAT=" + candidate.natRank;
		}
		PrintDebug(sText, Logger_Message.eRemoteLog.YES);
    }


    /// <summary>
    /// Reads the list head without removing it; candidates are removed only in FailedToConnect. A
    /// friends match appends the candidate's PlatformUid to the base game name, and a quick match
    /// uses the base name alone.
    /// </summary>
    protected bool GetNextHost(out Racer nextHostRacer, out string nextHostGuid, out string nextHostGameName)
    {
        PrintDebug("GetNextHost(): There are " + hostCandidates.Count + " host candidates left", Logger_Message.eRemoteLog.YES);
        if (hostCandidates.Count == 0)
        {
            nextHostRacer = null;
            nextHostGuid = null;
            nextHostGameName = null;
            return false;
        }

        PrintDebug("GetNextHost(): Current candidate is " + hostCandidates[0].Name + ", guid=" + hostCandidates[0].networkId.Guid, Logger_Message.eRemoteLog.YES);
        nextHostRacer = hostCandidates[0];
        nextHostGuid = hostCandidates[0].networkId.Guid;
        if (NetworkManager.Instance.matchType == NetworkManager.eMatchType.FriendsMatch)
        {
            nextHostGameName = NetworkManager.Instance.BaseGameNameFriendsMatch + hostCandidates[0].networkId.PlatformUid;
        }
        else
        {
            nextHostGameName = NetworkManager.Instance.BaseGameNameQuickMatch;
        }
        return true;
    }


	/// <summary>
	/// Acts only during a migration. When a proxy is used, it posts this player's guid with the
	/// proxy IP and port so clients can find it through LookupMigratingHost.
	/// </summary>
	protected void OnServerInitialized(NetworkPlayer player)
	{
		if (inProgress)
		{
			localServerInitialized = true;

			if (Network.useProxy) {

				string registerProxiedHostCommand = "{\"commands\" : [{\"command\" : \"RegisterMigratingHost\", \"guid\":\"" + Network.player.guid + "\", \"payload\":\"proxy:" + player.ipAddress + ":" + player.port + "\"}]}";
				
				PrintDebug (registerProxiedHostCommand);
				PlayerProfileData.WWWPostJson(registerProxiedHostCommand);
			}


            PrintDebug("Successfully hosted new session", Logger_Message.eRemoteLog.YES);
			OOB.BroadcastAll("OnMigrateBecomeHost");
		}
	}

	/// <summary>
	/// Reports its result only through hostCandidateProxyAddress or joinViaProxyError, which
	/// UpdateJoinViaProxy polls. The first response with a LookupMigratingHost entry wins; a parse
	/// failure or no such entry gives the "HostNotRegistered" error.
	/// </summary>
	protected IEnumerator LookupMigratingHost(string hostGuid)
	{
		string lookupHostCommand = "{\"commands\" : [{\"command\" : \"LookupMigratingHost\", \"guid\":\"" + hostGuid + "\"}]}";
		
		WWW request = PlayerProfileData.WWWPostJson(lookupHostCommand);
		yield return request;
		if(request.error != null) 
		{
			Debug.LogError("[WWW] LookupMigratingHost error: " + request.error);
			joinViaProxyError = request.error;
			
			request.Dispose();
			request = null;
			
		} else {
			
			PrintDebug("LookupMigratingHost returned data " + request.text);
			hostCandidateProxyAddress = null;

			JsonReader reader = new JsonReader(request.text);
			
			request.Dispose();
			request = null;
			
			ResponseArray arrResponse = null;
			try {
				arrResponse = (ResponseArray) reader.Deserialize(typeof(ResponseArray));
			} catch (System.Exception e) {
				PrintError("LookupMigratingHost parse error: " + e.Message);
			}
			if (arrResponse != null && arrResponse.responses != null)
			foreach (Response response in arrResponse.responses)
			{		
				if (response.LookupMigratingHost != null) {
					hostCandidateProxyAddress = response.LookupMigratingHost.data;
					
					PrintDebug("hostCandidateProxyAddress = " + hostCandidateProxyAddress);
					break;
				}
			}

			if (hostCandidateProxyAddress == null) {
				joinViaProxyError = "HostNotRegistered";
			}
		}
	}

	/// <summary>
	/// Every line is prefixed with the network time to two decimals; YES also passes the text to
	/// Logger for remote logging.
	/// </summary>
	public static void PrintDebug(string message, Logger_Message.eRemoteLog remoteLog = Logger_Message.eRemoteLog.NO)
	{
        string sPrintMsg = "[host_migration@" + Network.time.ToString("F2") + "] " + message;
        Debug.Log(sPrintMsg);

        if (remoteLog == Logger_Message.eRemoteLog.YES) {
            Logger.AddTestFlightMessage(sPrintMsg);
        }
    }

	public static void PrintError(string message)
	{
        Debug.LogError("[host_migration@" + Network.time.ToString("F2") + "] " + message);
    }

    public static void PrintWarning(string message)
    {
        Debug.LogWarning("[host_migration@" + Network.time.ToString("F2") + "] " + message);
    }

    private bool _inProgress;
	private float _reconnectTimer;
	private float _migrationStartTime;
	private double _syncedResumePlayTime;



    /// <summary>
    /// All times are in seconds: a 10 s hold after the start, 3.5 s before the first join, 1.5 s
    /// between candidates, 2.999 s before play resumes and 30 s to wait for reconnects.
    /// </summary>
    protected const int MIGRATION_CONNECT_RETRIES_PER_HOST = 2;
    protected const float MIGRATION_INITIAL_DELAY = 10f;
	protected const float MIGRATION_INITIAL_CONNECT_DELAY = 3.5f;
	protected const float MIGRATION_CONNECT_RETRY_DELAY = 1.5f;
	protected const float MIGRATION_RESUME_PLAY_DELAY = 2.999f;	//we need to delay at least one full step to guarantee all clients
															//preform a timestamp adjustment to match our clock before
															//the game timers get reset, otherwise their clocks will be 
															//off for the duration of the race.
	protected const float MIGRATION_MAX_TIME_TO_WAIT_FOR_RECONNECTS = 30f;


	protected string migrationDialogTitle;
	private float animationTimer;
	private int numDotsShown;
    /// <summary>
    /// Ordered best candidate first; the head is always the current host target.
    /// </summary>
    protected List<Racer> hostCandidates;
    protected int connectRetryCount;
    /// <summary>
    /// Null means no candidate has been picked yet, which UpdateInProgressMigration treats as still
    /// searching.
    /// </summary>
    protected string hostCandidateGuid;
    protected string hostCandidateGameName;
    protected string hostCandidateProxyAddress;
	protected bool joiningViaProxy;
	protected string joinViaProxyError;

	protected oobUIPopup popupBox;

	protected bool showingDialog;
	protected float savedTimeScale;
	protected float savedSfxVolume;
	protected bool paused;
	protected int dialogSecondsShown;

	protected bool localServerInitialized;


	/// <summary>
	/// JSON reply shapes for the lookup request; field names must match the reply's keys for
	/// deserialization to fill them.
	/// </summary>
	private class ResponseArray
	{
		public Response[] responses;
		public ResponseError error;
	}

	private class Response
	{
		public LookupMigratingHostResponse LookupMigratingHost;
	}

	private class LookupMigratingHostResponse
	{
		public string guid;
		public string data;
	}
}
