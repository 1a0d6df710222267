/*
 * Lists online match choices and starts the chosen one. PopulateAndBringInForward clears the list,
 * shows the panel and runs a coroutine that first requests friend presence and then calls
 * GotFriendPresence. GotFriendPresence adds a race-the-world entry, a host entry and one entry per
 * joinable friend, then selects a starting entry. RaceSelected and RaceDeselected keep
 * selectedRaceItem in step with the list, and PlayButtonPressed checks tickets and then hosts,
 * quick-matches or joins according to the type of that data.
 */
using UnityEngine;
using System.Collections;

public class oobUIMultiplayerMatchSelectPanel : UIPanel
{


	/// <summary>
	/// Data of the selected list item, or null when nothing is selected.
	/// </summary>
	private IUIRaceInfoData selectedRaceItem;

	private	oobUIHorizontalRaceList raceSelectList;
	private	SpriteText raceNameText;
	private SpriteText raceDescriptionText;
	private PlatformProfileImage playerImage;	

	private RaceConfig raceOneConfig;
	private bool startWithRaceTheWorldSelected;

	void Awake()
	{
		raceSelectList = gameObject.GetComponentInChildren<oobUIHorizontalRaceList>();
	}


	public void PopulateAndBringInForward()
	{
		// Read before RaceSelected(null) clears the selection, so a reopened panel can keep race
		// the world as its starting choice.
		startWithRaceTheWorldSelected = false;
		if(selectedRaceItem != null && selectedRaceItem is oobUIFriendsMatchRaceTheWorld)
		{
			startWithRaceTheWorldSelected = true;
		}

		raceSelectList.ClearRaceList();
		this.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
		RaceSelected(null);
		StartCoroutine(StartFriendsPresenceListRequest());
	}


	System.Collections.IEnumerator StartFriendsPresenceListRequest()
	{
		GameObject go = GameObject.Find("PlayerProfileData");
		if(go != null)
		{
			PlayerProfileData playerProfileData = go.GetComponent<PlayerProfileData>();
			string friendIds = playerProfileData.GetFacebookFriendsToString(false);  // IDs are joined with a comma
			// With no friend IDs the presence request is skipped, but the list is still built.
			if(!string.IsNullOrEmpty(friendIds))
			{
				// Waits for the presence request to finish so friends' joinable state is current
				// when entries are built.
				yield return StartCoroutine(PlayerList.DoRequestFriendStatus(playerProfileData, friendIds));		
			}
		}
			
		GotFriendPresence();
	}

	private void GotFriendPresence()
	{

		oobUIRacelistItem firstSelectedItem = null;
		
		GameObject playerProfileData = GameObject.Find("PlayerProfileData");
		GameObject raceTextureArrayObj = GameObject.Find("RaceTextureArray");
		// If either object is missing the list stays empty and nothing is selected.
		if(playerProfileData != null && raceTextureArrayObj != null)
		{			
			RaceTextureArray raceTextureArray = raceTextureArrayObj.GetComponent<RaceTextureArray>();
			PlayerProfileData theProfileData = playerProfileData.GetComponent<PlayerProfileData>();

			// add race the world!
			oobUIOnlineRaceListItem newRace = (oobUIOnlineRaceListItem)raceSelectList.AddRace(new oobUIFriendsMatchRaceTheWorld(), raceTextureArray.GetTexture("UI_oob_Race_race_racetheworld") , null);		 			
			newRace.detailsTitle = Language.Get("FirstTime_Title_RaceTheWorld");
			
			newRace.detailsDescription = Language.Get("FirstTime_Text_RaceTheWorld");
			newRace.requiresFullGame = false;
			// Race the world is the default starting selection.
			firstSelectedItem = newRace;

			
			// host a match
			newRace = (oobUIOnlineRaceListItem)raceSelectList.AddRace(new oobUIFriendsMatchHostRaceInfo(), raceTextureArray.GetTexture("UI_oob_Race_race_racewithfriends") , null);		 			
			newRace.detailsTitle = Language.Get("host_friends_match_title");
			newRace.detailsDescription = Language.Get("host_friends_match_description");			
			bool needsUpgrade = false;
			Upgrade hostFriendsUpgrade = theProfileData.GetUpgradeByAssetName("race_racewithfriends");						
			//Without the full game this match needs the upgrade, unless enough crew members cover its invite cost
			if( hostFriendsUpgrade != null && hostFriendsUpgrade.rfg && !theProfileData.CurrentPlayer.GetHasFullGame())
			{
				// Example: inviteCost 3 with 2 crew members needs the upgrade; with 3 crew it does
				// not.
				if(!hostFriendsUpgrade.HasInviteCost || hostFriendsUpgrade.inviteCost > theProfileData.CountMostCrewMembers())
				{
					needsUpgrade = true;
				}
			}
			// The same flag is applied to every friend entry below.
			newRace.requiresFullGame = needsUpgrade;
			
			if (theProfileData.facebookAppFriends != null)
			{
				foreach (PlayerFacebookFriend friend in theProfileData.facebookAppFriends)
				{
					if (friend.IsJoinable())
					{
						string textureName = "UI_oob_Race_" + (!string.IsNullOrEmpty(friend.raceName) ? friend.raceName : "race_racewithfriendsjoin"); //UI_oob_Race_race_racetrain
					    Texture2D raceTexture = raceTextureArray.GetTexture(textureName); //custom
						
						oobUIFriendsMatchRaceInfo info = CreateFriendsMatchRaceInfo(friend);
						
						if(info != null)
						{						
							// If the friend's race texture is not found, the generic join texture
							// is used.
							if(raceTexture != null)
							{
								newRace = (oobUIOnlineRaceListItem)raceSelectList.AddRace(info, raceTexture, friend.facebookId);													
							}
							else
							{
								newRace = (oobUIOnlineRaceListItem)raceSelectList.AddRace(info, raceTextureArray.GetTexture("UI_oob_Race_race_racewithfriendsjoin"), friend.facebookId);																
							}						
							newRace.requiresFullGame = needsUpgrade;
							
							//populate the race details panel
							newRace.detailsTitle = Language.Get("join_friends_match_title");
							newRace.detailsDescription = Language.Get("join_friends_match_description");
							newRace.detailsTotalPlayers = Language.Get("Total Players") + " " + friend.numPlayers;
														
						    //add facebook friends that are in the same session
							newRace.detailsFriends.Add(friend);
							// Lists the other friends in the same session alongside the friend
							// already added.
							foreach (PlayerFacebookFriend friend2 in theProfileData.facebookAppFriends)
							{
								if(friend != friend2)
								{					
									if(friend.session == friend2.session) 
									{
										newRace.detailsFriends.Add(friend2);
									}
								}
							}
							
							// The first friend entry that needs no full game replaces race the
							// world as the starting choice, unless race the world was selected
							// before; later friends don't replace it.
							if(!(firstSelectedItem.Data is oobUIFriendsMatchRaceInfo) && !startWithRaceTheWorldSelected && !newRace.requiresFullGame)
							{
								firstSelectedItem = newRace;
							}
						}						
					}
				}				
			}
		}

		
		if(firstSelectedItem != null) 
		{
			raceSelectList.RaceSelectedNew(firstSelectedItem);			
		}
	}
	
	private oobUIFriendsMatchRaceInfo CreateFriendsMatchRaceInfo(PlayerFacebookFriend friend)
	{					
		oobUIFriendsMatchRaceInfo joinGameInfo = null;
		if(friend != null)
		{
			joinGameInfo = new oobUIFriendsMatchRaceInfo(friend);
		}
		return joinGameInfo;
	}	

	private void RaceDeselected(oobUIRacelistItem deselectedItem)
	{
		RaceSelected(null);
	}
	
	private void RaceSelected(oobUIRacelistItem selectedItem)
	{
		//just track the current state in this case
		if(selectedItem != null)
		{
			selectedRaceItem = selectedItem.Data;
		}
		else
		{
			selectedRaceItem = null;
			
		}		
	}

	public void PlayButtonPressed()
	{
		// The PlayerProfileData object must exist, since the lookup result is used directly.
		PlayerProfileData playerProfileData =  GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>();
		
		if(playerProfileData && selectedRaceItem != null)
		{
			// Nothing starts unless the ticket check for joining a friends match passes.
			if(playerProfileData.CheckTicketsForNextEvent((int)CheckTicketData.eTicketCheckType.JOIN_FRIENDS_MATCH, true))
			{
				if(selectedRaceItem is oobUIFriendsMatchHostRaceInfo)
				{
					oobUIOnlineWithFriends.Instance.HostWithFriendsLobby(playerProfileData);										
				}
				else if(selectedRaceItem is oobUIFriendsMatchRaceTheWorld)
				{
					oobUIOnlineQuickMatch.Instance.StartQuickMatch();
				}
				else if(selectedRaceItem is oobUIFriendsMatchRaceInfo)
				{
					oobUIFriendsMatchRaceInfo info = (oobUIFriendsMatchRaceInfo)selectedRaceItem;
					Logger.AddMessage("Joining friends match from race poster! friend:" + info.friend.name + " session:" + info.friend.session , Logger_Message.eRemoteLog.YES);
					NetworkManager.Instance.JoinFriendsMatch(info.friend.session);
				}
			}
		}
	}

}
