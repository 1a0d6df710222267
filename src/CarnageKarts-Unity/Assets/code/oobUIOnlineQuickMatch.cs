/*
 * Runs a quick-match search for one player from start to race load, with a per-frame state
 * machine: Idle, then Matchmaking, then HidingWaitingPanel, then StartingRace. StartQuickMatch
 * asks the network manager to start a match and shows a cancellable waiting popup. Update then
 * polls the race chooser each frame. The host picks a race when the lobby timer runs out or enough
 * remote players have joined, and a client reads the race the host picked. Once a race name
 * appears, the popup is closed, and the race loads only after the popup object is gone. The
 * cancel, failure and network-loss handlers all lead back to Idle through CancelQuickMatch.
 */
using UnityEngine;
using System;

public class oobUIOnlineQuickMatch : MonoBehaviour
{
	/// <summary>
	/// Seconds the host waits, counted only while connected, before it picks a race with whoever
	/// has joined.
	/// </summary>
	private const float MAX_LOBBY_WAIT_TIME = 10f;
	
	public static oobUIOnlineQuickMatch Instance { get; protected set; }

	private eStatus status;
	private oobUIPopup waitingPopupBox;
	private string waitingTitle;
	private float lobbyTimer;
	private float animationTimer;
	private int numDotsShown;
	
	void Awake()
	{
		// A second instance only logs an error and then takes over Instance.
		if (Instance != null)
		{
			Debug.LogError("Creating second instance of singleton class? " + GetType());
		}
		
		Instance = this;
		status = eStatus.Idle;	
	}
	
	void OnDestroy()
	{
		Instance = null;
	}
		
	public void StartQuickMatch()
	{
		if (status == eStatus.Idle)
		{
			print("Initiating QuickMatch");			
			// The garage panels are cleared, the timer is armed and the popup is shown only when
			// the network manager accepts the request; otherwise status stays Idle.
			if (NetworkManager.Instance.StartQuickMatch())
			{
				oobUIGarage.Instance.ClearPanelsForOnline(NetworkManager.eMatchType.QuickMatch);
				lobbyTimer = MAX_LOBBY_WAIT_TIME;
				ShowWaitingPanel();
				status = eStatus.Matchmaking;
			}
			else
			{
				Debug.LogError("Failed to Start Quick Match!");
			}
		}
	}
	
	private void CancelQuickMatch()
	{
		if (status == eStatus.Matchmaking)
		{
			// Status is set to Idle first, so a second call (for example from the popup button and
			// a network event in the same frame) does nothing.
			status = eStatus.Idle;			
			oobUIGarage.Instance.GoToMultiplayerRaceSelect();
			HideWaitingPanel();
			NetworkManager.Instance.Disconnect();
		}
	}
	
	private void MatchmakingFailed()
	{
		CancelQuickMatch();
	}

	/// <summary>
	/// These are kept as fields so the race chosen during Matchmaking is still there for LoadRace
	/// in the HidingWaitingPanel state on a later frame.
	/// </summary>
	string raceName;
	string levelName;
	
	void Update()
	{
		if (status == eStatus.Matchmaking)
		{
			NetworkManager networkMgr = NetworkManager.Instance;
		
			// we can't start a race until the game's been initiated...
			
			if (NetworkManager.IsConnected())
			{
				lobbyTimer -= Time.deltaTime;
			}
			
			if (NetworkManager.IsServer())
			{		
				// With minQuickMatchPlayers of 4, the host stops waiting once 3 remote racers have
				// joined, since the host is the fourth.
				if ((lobbyTimer <= 0) || (RacerManager.GetInstance().GetRemoteRacerPlayerCount() >= (networkMgr.minQuickMatchPlayers - 1)))				
				{
					// SelectWinner runs again every frame until it yields a race name, which the
					// check below picks up.
					if (networkMgr.hostMatchPending == false)
					{					
						networkMgr.UpdateQuickMatchAIPopulation(NetworkManager.eNewPlayerJoining.NO);
						networkMgr.raceChooser.SelectWinner(out raceName, out levelName);
					}
					else
					{
						print("QuickMatch: Waiting for server init");
					}
				}
			}
			else
			if (NetworkManager.IsClient())
			{
				networkMgr.raceChooser.GetCurrentRace(out raceName, out levelName);					
			}
			
			// race has been decided -- make necessary preparations for race and then load it!
			if (!string.IsNullOrEmpty(raceName))
			{
				print("Time to begin loading network race " + raceName + " on level " + levelName);
				HideWaitingPanel();
				status = eStatus.HidingWaitingPanel;
			}						
		}
		else if (status == eStatus.HidingWaitingPanel)
		{
			// The popup reference compares as null once Unity has destroyed its object, so the
			// race loads only after the popup has fully closed.
			if (waitingPopupBox == null)
			{
				NetworkManager.Instance.LoadRace(raceName, this.levelName, eFirstRace.YES);				
				status = eStatus.StartingRace;
			}
		}
	}
	
	private void ShowWaitingPanel()
	{
	    UnityEngine.Object popupBoxPrefab = SystemAssets.Load("UI/Common/oobUIPopup");
			
		waitingTitle = Language.Get("DLG_TITLE_WAITING_FOR_PLAYERS");
        GameObject popupBoxGO = (GameObject)Instantiate(popupBoxPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
        popupBoxGO.name = "oobUIPopup_Waiting";
		waitingPopupBox = popupBoxGO.GetComponent<oobUIPopup>();		
					
		waitingPopupBox.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
		waitingPopupBox.SetTitle(waitingTitle);
		waitingPopupBox.SetTextFromKey("DLG_BODY_WAITING_FOR_PLAYERS");
		waitingPopupBox.SetButton1Action(CancelQuickMatch);
		waitingPopupBox.SetButton1LabelFromKey("Cancel");
		waitingPopupBox.AnimateTitle();
		numDotsShown = 0;
		// Drives the dot animation in UpdateWaitingMessage, which advances one step every 0.2
		// seconds.
		animationTimer = 0.2f;	
		waitingPopupBox.SetButton1Colors_Cancel();
	}
	
	private void HideWaitingPanel()
	{
		if (waitingPopupBox)	
		{
			waitingPopupBox.CloseBox();
		}
	}
	
	private void UpdateWaitingMessage()
	{
		animationTimer -= Time.deltaTime;
		
		if (animationTimer <= 0)
		{
			animationTimer = 0.2f;
			numDotsShown++;
		
			// The dots cycle through 0, 1, 2, 3, 4 and back to 0. Each step rebuilds the title
			// from waitingTitle, so dots never pile up.
			if (numDotsShown > 4)
			{
				numDotsShown = 0;
			}
				
			// add animation dots...			
			string title = waitingTitle;		
			for (int i = 0; i < numDotsShown; i++)
			{
				title += ".";
			}
			waitingPopupBox.SetTitle(title);
		}
		
	}
	
	private void NetworkDisconnected()
	{
		// Only a client cancels here. The host's own disconnect is not treated as the other side
		// leaving.
		if ((status == eStatus.Matchmaking) && !NetworkManager.IsServer())
		{
			print("host quit??");
			CancelQuickMatch();
		}
	}
	
	private void NetworkUnreachable()
	{
		// CancelQuickMatch acts only in Matchmaking, so in the later states only the error log and
		// the dialog run.
		if (status != eStatus.Idle)
		{
			Debug.LogError("Network unreachable! Canceling quick match.");
			CancelQuickMatch();
			NetworkManager.Instance.ShowDialog_KickedForEnteringBackgroundMode();
		}		
	}
	
	private enum eStatus
	{
		// in stand-by, no active match with or without friends
		Idle,
		
		// active search for quick match
		Matchmaking,
		
		// closing the waiting panel as level prepares to start loading
		HidingWaitingPanel,
		
		// active race loading / in progress
		StartingRace,		
	}
}
