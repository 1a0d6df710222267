/*
 * Runs a race with friends, on the host and on clients, through a status of Idle, then
 * Matchmaking, then DownloadingRace. HostWithFriendsLobby first checks for friends, depending on
 * the platform and config, then starts a friends match and shows the garage lobby. Once the host's
 * master-server registration succeeds, Update shows a start button. That button calls StartRace,
 * which picks a race. Update polls the race chooser on every peer and loads the race once one is
 * known. Network handlers add racers to the lobby, remove them and cancel, while Cancel tears the
 * lobby down and disconnects.
 */
using UnityEngine;
using System;

public partial class oobUIOnlineWithFriends : MonoBehaviour 
{
	public static oobUIOnlineWithFriends Instance 
	{ 
		get
		{
			return _instance;
		}
		
		protected set
		{
			_instance = value;	
		}
	}
	
	public eStatus Status 
	{ 
		get
		{
			return status;
		}
		
		protected set
		{
			status = value;
		}
	}
	
	
	protected static oobUIOnlineWithFriends _instance;
	
	public enum eStatus
	{
		// in stand-by, no active match with or without friends
		Idle,
		
		// host matchmaking till start, or client waiting for matchmaking to finish
		Matchmaking,
		
		// active race loading / in progress
		DownloadingRace,		
	}

	private eStatus status;
	oobUIEndRaceLobby endRaceLobby;
	/// <summary>
	/// This latch makes the start button appear only once per lobby. ShowWithFriendsLobby clears it
	/// so the check runs again.
	/// </summary>
	bool readyToStart;

	void Awake()
	{
		// Unlike the quick-match class, there is no check for a second instance. The newest
		// instance simply wins.
		Instance = this;
		status = eStatus.Idle;
		
		friendsLobby = false;
	}
	
	void OnDestroy()
	{
		Instance = null;
	}
	
	
	void Update()
	{
		// The start button waits for the host to be registered with the master server, and it
		// shows only if the friends lobby is up.
		if (!readyToStart && NetworkManager.IsServer() && NetworkManager.Instance.masterServerRegistrationSucceeded)
		{
			readyToStart = true;
			if (friendsLobby == true)
			{
				ShowStartButton();
			}
		}
		
		if (status == eStatus.Matchmaking)
		{
			NetworkManager networkMgr = NetworkManager.Instance;		
			string raceName, levelName;
			// Polled every frame on the host and on clients. The host's StartRace sets the race,
			// and this loop is where every peer starts loading it.
			networkMgr.raceChooser.GetCurrentRace(out raceName, out levelName);					

			// race has been decided -- make necessary preparations for race and then load it!
			if (!string.IsNullOrEmpty(raceName))
			{
				print("Time to begin loading network race " + raceName + " on level " + levelName);
				
				networkMgr.LoadRace(raceName, levelName, eFirstRace.YES);
				// Leaving Matchmaking stops the polling, so LoadRace is called once.
				status = eStatus.DownloadingRace;
				
				HideStartButton();
			}						
		}
	}
	
	public void HostWithFriendsLobby(PlayerProfileData playerProfileData)
	{
		if (status == eStatus.Idle)
		{
			// Check for online friends, show dialog prompt if no online friends
			if(CarnageConfig.allowFriendsMatchWhenNoFriendsOnline == false)
			{
				if(PlayerProfileData.steam == true)
				{
				    if(playerProfileData.CountOnlineFriends() == 0)
				    {
				    	Debug.LogError("No friends online -- can't start Race With Friends!"); 
				    	
				    	ShowNoOnlineSteamFriendsDialog();
				    	
						playerProfileData.SendPlayerActionToServer("RaceFriends", "None Online");
				    	return;
				    }
				}
			    else if(PlayerProfileData.canInviteOfflineFriends == true)
			    {
				    if(playerProfileData.CountFriends() == 0)
				    {
				    	Debug.LogError("No friends at all -- can't start Race With Friends!"); 				    	
				    	
				    	ShowNoFriendsDialog();
				    	
						playerProfileData.SendPlayerActionToServer("RaceFriends", "No Friends");
				    	return;
				    }				
			    }
			    else
			    {
				    if(playerProfileData.CountInGameFriends() == 0)
				    {
				    	Debug.LogError("No friends online -- can't start Race With Friends!"); 
				    	
				    	ShowNoInGameFriendsDialog();
				    	
						playerProfileData.SendPlayerActionToServer("RaceFriends", "None Online");
				    	return;
				    }				
			    }
		    }
			
			
			// Status stays Idle if the network manager refuses to start the match.
			if (NetworkManager.Instance.StartFriendsMatch())
			{
				print("Hosting FriendsMatch");

				ShowWithFriendsLobby();
				friendsLobby = true;
				status = eStatus.Matchmaking;
			}
		}
	}
	
	private bool friendsLobby;
	
	public void ShowWithFriendsLobby()
	{
		print("Showing Friends Match Lobby");
		
		// clear bg
		oobUIGarage.Instance.ClearPanelsForOnline(NetworkManager.eMatchType.FriendsMatch);
		
		// hide UI		
		HideOtherUI();
		
		//show lobby		
		if (endRaceLobby == null)
		{
			// The lobby is looked up by name once and then cached. Cancel and the start-button
			// methods use this reference, and Matchmaking is set only alongside this lookup.
			endRaceLobby = UnityEngine.GameObject.Find("oobUIEndRaceLobby").GetComponent<oobUIEndRaceLobby>();
		}

		endRaceLobby.RemoveAllRacers();

        // Hide Ticket stuff when requireTickets=false
        if(!PlayerProfileData.requireTickets)
        {
            Transform playerTicketTotal = endRaceLobby.transform.Find("RaceTimesPanel/Player_BKG/Button_PlayerTicketTotal");
            // DestroyImmediate removes the ticket widgets at once. Later calls find nothing and
            // skip them, which is why each find result is checked.
            if (playerTicketTotal)
            {
                DestroyImmediate(playerTicketTotal.gameObject);
            }
            Transform buttonTicketCost = endRaceLobby.transform.Find("onlineStartButton_Lobby/Button_TicketCost");
            if (buttonTicketCost)
            {
                DestroyImmediate(buttonTicketCost.gameObject);
            }
        }
        
        friendsLobby = true;		
        
        if((bool)oobUIGarage.Instance)
        	oobUIGarage.Instance.ShowFriendsBar();
        
        // Resets the latch so Update shows the start button again once the host is registered.
        readyToStart = false;
			
		status = eStatus.Matchmaking;		
	}
	
	public void HideWithFriendsLobby()
	{
		Cancel();
	}
		
	void HideOtherUI()
	{
		UIPanel[] panels = (UIPanel[]) FindObjectsOfType(typeof(UIPanel));
		foreach (UIPanel panel in panels)
		{
			// Non-camera panels are dismissed if they are active, except playerListAnchor. A
			// MainCamera-tagged panel is dismissed only while the car select is active, and
			// clearing isActive means any later camera panel is left alone.
			if (panel.tag != "MainCamera")
			{
				if (panel.name != "playerListAnchor")
				{
					if (panel.gameObject.activeSelf == true)
					{
						panel.StartTransition("Dismiss Forward");
					}
				}
			}
			else
			{
				// only need to worry about the internal camera (garage) car select panel
				garsavelUICarSelect ucs = UnityEngine.GameObject.Find("oobUIVehicles").GetComponent<garsavelUICarSelect>();
				if (ucs.isActive)
				{
					ucs.isActive = false;
					panel.StartTransition("Dismiss Forward");
				}
			}
		}
	}
	
	
	void StartRace()
	{
		print("User clicked Start!");
		
		// Invoked by name from the lobby start button. Picking the race is left to the host, in
		// Matchmaking only.
		if (NetworkManager.IsServer() == false)
		{
			Debug.LogError("Only the host should be able to click the Start button!");
			return;
		}
		
		if (status != eStatus.Matchmaking)
		{
			Debug.LogError("Can only Start from the Matchmaking state. Current state is: " + status);
			return;
		}

		NetworkManager networkMgr = NetworkManager.Instance;
		string raceName = null;
		string levelName = null;				
		// The output values are discarded here. Every peer, this one included, finds the chosen
		// race through GetCurrentRace in Update.
		networkMgr.raceChooser.SelectWinner(out raceName, out levelName);
	}
	
	// leave the lobby and return to main menu
	void Cancel()
	{		
		// Status is set to Idle first, so repeated cancels from the network, failure and login
		// events do nothing.
		if (status == eStatus.Matchmaking)
		{
			status = eStatus.Idle;			
			HideStartButton();
			endRaceLobby.HideGarageLobby();
			ShowGarageMainMenu();
			NetworkManager.Instance.Disconnect();
		}
	}
	
	//
	// UI controls
	void ShowStartButton()
	{
		endRaceLobby.ShowLobbyStatusPanel(true, false, "LOBBY_PRESS_TO_START");
		// Binds the button to StartRace by name, so that method must keep its name.
		endRaceLobby.SetStartButtonMethodToInvoke(this, "StartRace");
	}
	
	void HideStartButton()
	{
		endRaceLobby.HideLobbyStatusPanel();
	}

	#region Network Break Points

	void RemoteRacerJoined(object racerObj)
	{
		// A direct cast: a null argument is skipped by the check below, while an object of another
		// type throws.
		Racer racer = (Racer) racerObj;
		
		if ((endRaceLobby != null) && (racer != null))
		{
			// Every joining racer is added with the Steam platform, whatever the actual platform.
			endRaceLobby.AddRacer(racer.Name, racer.networkId, NetworkManager.ePlatform.Steam);	
		}					
	}
	
	void RacerLeft(object racerObj)
	{
		Racer racer = (Racer) racerObj;
		
		if ((endRaceLobby != null) && (racer != null))
		{
			endRaceLobby.RemoveRacer(racer.networkId);
		}							
	}
	
	private void NetworkConnected()
	{
		if (NetworkManager.Instance.matchType == NetworkManager.eMatchType.FriendsMatch)
		{		
			ShowLobby();
			
			// Only the host is asked to invite friends, through the Steam overlay or else through
			// the in-game player list.
			if (NetworkManager.IsServer())
			{
				if(PlayerProfileData.steam == true)
				{
					SteamLobby.ShowLobbyInviteOverlay();
				}
				else
				{
					PlayerListTabbed.Instance.ShowUI();
				}
			}
		}
	}
	
	private void NetworkDisconnected()
	{
		// Only a client treats a disconnect as the host leaving and cancels.
		if ((status == eStatus.Matchmaking) && !NetworkManager.IsServer())
		{
			print("host quit??");
			Cancel();
		}
	}
	
	private void NetworkUnreachable()
	{
		// Cancel acts only in Matchmaking, so during DownloadingRace only the error log and the
		// dialog run.
		if (status != eStatus.Idle)
		{
			Debug.LogError("Network unreachable! Canceling friends match.");
			Cancel();
			NetworkManager.Instance.ShowDialog_KickedForEnteringBackgroundMode();
		}		
	}

	#endregion

	private void MatchmakingFailed()
	{
		Cancel();
	}
	
	private void ShowGarageMainMenu()
	{
		oobUIGarage.Instance.ShowGarageButtons();
	}

	/// <summary>
	/// When this peer becomes host during matchmaking, the start button it lacked as a client is
	/// shown.
	/// </summary>
	private void OnMigrateBecomeHost()
	{
		// if we're in the matchmaking process, show the START button
		if (status == eStatus.Matchmaking)
		{
			ShowStartButton();
		}	
	}

	public void onPlayerDataChanged(OnPlayerDataChangedParams dataChangedParam)
	{
		// A login change cancels any lobby in progress, since Cancel acts only in Matchmaking.
		if (dataChangedParam.loginChanged)
		{
			Cancel();
		}
	}

	private void ShowNoFriendsDialog()
	{
        // The three no-friends dialogs build the same one-button popup and differ only in their
        // text keys. The button closes the popup itself and starts nothing.
        UnityEngine.Object popupBoxPrefab = SystemAssets.Load("UI/Common/oobUIPopup");
       
        GameObject popupBoxGO = (GameObject)Instantiate(popupBoxPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
        popupBoxGO.name = "oobUIPopup";
		oobUIPopup popupBox = popupBoxGO.GetComponent<oobUIPopup>();
					
		popupBox.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
   
		popupBox.SetTitleFromKey("DLG_TITLE_NO_GAME_CENTER_FRIENDS_FOR_FRIENDS_MATCH");
		popupBox.SetTextFromKey("DLG_BODY_NO_GAME_CENTER_FRIENDS_FOR_FRIENDS_MATCH");
		popupBox.SetButton1LabelFromKey("DLG_BUTTON_BACK");
		popupBox.SetButton1Action(popupBox.CloseBox);
		popupBox.SetButton1Colors_Cancel();
	}

	private void ShowNoOnlineSteamFriendsDialog()
	{
        UnityEngine.Object popupBoxPrefab = SystemAssets.Load("UI/Common/oobUIPopup");
       
        GameObject popupBoxGO = (GameObject)Instantiate(popupBoxPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
        popupBoxGO.name = "oobUIPopup";
		oobUIPopup popupBox = popupBoxGO.GetComponent<oobUIPopup>();
					
		popupBox.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
   
		popupBox.SetTitleFromKey("DLG_TITLE_NO_FRIENDS_ONLINE_FOR_FRIENDS_MATCH");
		popupBox.SetTextFromKey("DLG_BODY_NO_FRIENDS_ONLINE_FOR_FRIENDS_MATCH");
		popupBox.SetButton1LabelFromKey("DLG_BUTTON_BACK");
		popupBox.SetButton1Action(popupBox.CloseBox);
		popupBox.SetButton1Colors_Cancel();
	}

	private void ShowNoInGameFriendsDialog()
	{
        UnityEngine.Object popupBoxPrefab = SystemAssets.Load("UI/Common/oobUIPopup");
       
        GameObject popupBoxGO = (GameObject)Instantiate(popupBoxPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
        popupBoxGO.name = "oobUIPopup";
		oobUIPopup popupBox = popupBoxGO.GetComponent<oobUIPopup>();
					
		popupBox.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
   
		popupBox.SetTitleFromKey("DLG_TITLE_NO_FRIENDS_ONLINE_FOR_FRIENDS_MATCH");
		popupBox.SetTextFromKey("DLG_BODY_NO_FRIENDS_INGAME_FOR_FRIENDS_MATCH");
		popupBox.SetButton1LabelFromKey("DLG_BUTTON_BACK");
		popupBox.SetButton1Action(popupBox.CloseBox);
		popupBox.SetButton1Colors_Cancel();
	}

}
