using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using JsonFx.Json;
/// <summary>
/// Player list tab that shows the crew and lets the player invite friends to join it.
/// </summary>
public class PlayerListTabCrew : PlayerListTab
{
	public List<PlayerPanel> playerPanelPool;
	public List<PlayerPanel> crewInvitePool;
	public UIButton sendInvitesButton;
	public UIButton facebookConnectButton;
	public Object proxyPlayerPanelResource;
	public Object playerPanelResource;
	public Object crewInvitePanelResource;
	public Object textRowResource;
        
    private bool listPopulated = false;
    private bool isListPopulating = false;
    private bool listContainsCrewInviteRows = false;
    private bool facebookPostCallbackRegistered = false;
    private bool facebookLoginCallbackRegistered = false;

    private bool connectedToFacebook = false;
    protected PlayerFacebookFriendList selectedFriends = new PlayerFacebookFriendList();
    protected PlayerFacebookFriendList crewInvitesSent = new PlayerFacebookFriendList();
    private string fbConnectId = string.Empty;

    public override IEnumerator PopulateAndBringIn(RequestPresenceUpdate doPresenceRequest)
    {
        if (isListPopulating)
        {
            Debug.Log("Ignoring PopulateAndBringIn call because we're already populating the list");
            yield break;
        }
        
        isListPopulating = true;
        LogTime("BEGIN PlayerListTabCrew.PopulateAndBringIn");
        
        // hide the list while it is being rebuilt
        if (scrollList != null)
            scrollList.gameObject.SetActive(false);
        sendInvitesButton.gameObject.SetActive(false);

        OobFacebookManager fbMgr = playerProfileData.GetComponent<OobFacebookManager>();
        connectedToFacebook = fbMgr != null && fbMgr.IsSessionValid() || playerProfileData.facebookCrew.Initialized;
        facebookConnectButton.gameObject.SetActive(!connectedToFacebook);

        if (connectedToFacebook)
        {
            // wait for the friends list to become initialized if it's not yet
            if (!playerProfileData.facebookCrew.Initialized)
            {
                messageTxt.Text = "crewlist_fbconnecting";
                messagePanel.BringIn();

                while (!playerProfileData.facebookCrew.Initialized)
                {
                    Logger.AddMessage("Waiting for crew list to be setup!", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
                    yield return null;
                }
                
                messagePanel.Dismiss();
                yield return null;
                yield return null;
                yield return null;
            }

            if (doPresenceRequest == RequestPresenceUpdate.YES)
            {
                // show SPINNING WHEEL while waiting for the FB presence server...
                messageTxt.Text = "DLG_BODY_WAITING_FOR_PLAYERS";
                messagePanel.BringIn();
                
                // request the players online/offline status from the server (will be cached in PlayerProfileData)
                LogTime("BEGIN PlayerListTabCrew.DoRequestFriendStatus");
                yield return StartCoroutine(DoRequestFriendStatus());
                LogTime("END PlayerListTabCrew.DoRequestFriendStatus");
                
                // done waiting for server, take down the animation
                messagePanel.Dismiss();
                yield return null;
                yield return null;
                yield return null;
            }
            
            // wait until the scroll list is done populating
            LogTime("BEGIN PlayerListTabCrew.RefreshFriendsList");
            yield return StartCoroutine(RefreshList(false));
            LogTime("END PlayerListTabCrew.RefreshFriendsList");

            // show the scrollListContents again
            if (scrollList != null)
                scrollList.gameObject.SetActive(true);
            
            sendInvitesButton.gameObject.SetActive(listContainsCrewInviteRows);
        }
        
        tabContainer.EnableMailButton(connectedToFacebook);
        tabContainer.EnableFacebookButton(connectedToFacebook);
        tabContainer.EnableUpArrow(connectedToFacebook);
        tabContainer.EnableDownArrow(connectedToFacebook);
        LogTime("END PlayerListTabCrew.PopulateAndBringIn");
        
        isListPopulating = false;
    }

    // *very* expensive method - cache the results aggressively
    protected override IEnumerator RefreshList(bool forceRebuildList)
    {   
        if (playerProfileData == null)
        {
            Debug.LogWarning("PlayerProfileData doesn't exist -- can't refresh player list (may be normal if not launching through garage scene)");
            yield break;
        }
        if (scrollList == null)
        {
            yield break;
        }
        
        UnityEngine.Camera unityCamera = oobUICamera.Instance.camera;
        Transform parentTransform = scrollList.transform.FindChild("Mover").transform;
        
        // if we're at a Quick Match checkpoint and creating a friend's match, then we cannot send invites as we'e already invited the friends we want.
        bool allowInvitingToJoinCrew = NetworkManager.Instance.matchType != NetworkManager.eMatchType.FriendsMatch;
        if (allowInvitingToJoinCrew != listContainsCrewInviteRows)
        {
            // we need to add or remove crew invite rows from the scroll list!
            forceRebuildList = true;
        }
        
        string lastId = fbConnectId;
        fbConnectId = OOB.IsFacebookId(playerProfileData.PrimaryUserId) ? playerProfileData.PrimaryUserId : playerProfileData.SecondaryUserId ;
        // if the facebook id has changed 
        if (lastId != fbConnectId)
        {
            crewInvitesSent.Clear();

            forceRebuildList = true;
        }
        
        int loopCount = 0;
        
        // if we're forcing a rebuild of the list or if the list hasn't been populated yet, repopulate it
        if (!listPopulated || forceRebuildList || (cachedSortedFriendIds != null && playerProfileData.facebookCrew != null && cachedSortedFriendIds.Count != playerProfileData.facebookCrew.Count))
        {
            Debug.Log("Populating the Friends Scroll List");
            
            // return elements to their pools and remove them from the scroll list
            ClearList();
            
            // first add our crew.
            if (playerProfileData.facebookCrew != null)
            {
                
                LogTime("PlayerListTabCrew.Refresh 1");
                
                // remove any Ids from cachedSortedFriendIds that are no longer in our crew
                cachedSortedFriendIds.RemoveAll((friendId) => { return !playerProfileData.facebookCrew.ContainsKey(friendId); });

                LogTime("PlayerListTabCrew.Refresh 2");

                // first add the current ordering of the previous crew list.
                for (int i = 0; i < cachedSortedFriendIds.Count; ++i)
                {
                    string friendId = cachedSortedFriendIds[i];
                    PlayerFacebookFriend friendAll;
                    if (playerProfileData.facebookAllFriends.TryGetValue(friendId, out friendAll))
                    {
                        scrollList.AddItem(CreateScrollListItem_CrewMember(friendAll, parentTransform, unityCamera));
                        if (++loopCount % 10 == 0) yield return null;
                    }
                }
                
                LogTime("PlayerListTabCrew.Refresh 3");

                if(playerProfileData.facebookCrew.Count>0){
                    // then, add any crew members that weren't previously in our crew list.
                    List<PlayerFacebookFriend> crewList = playerProfileData.facebookCrew.ToList();
                    for (int i = 0; i < crewList.Count; ++i)
                    {
                        PlayerFacebookFriend friendCrew = crewList[i];
                        if (!cachedSortedFriendIds.Contains(friendCrew.facebookId))
                        {
                            PlayerFacebookFriend friendAll;
                            // this should always exist...
                            if (playerProfileData.facebookAllFriends.TryGetValue(friendCrew.facebookId, out friendAll))
                            {
                                var panel = CreateScrollListItem_CrewMember(friendAll, parentTransform, unityCamera);
                                    
                                AddFriendToList(panel.GetComponent<PlayerPanelProxy>());

                                if (++loopCount % 10 == 0) yield return null;
                            }
                        }
                    }
                }
                
                listPopulated = true;
            }

            LogTime("PlayerListTabCrew.Refresh 4");

            // now add the separator and the 'potential new crew members' behind it.
            if (allowInvitingToJoinCrew)
            {
                int currentCrewSize = playerProfileData.facebookCrew != null ? playerProfileData.facebookCrew.Count : 0;
                int highestCrewSizeInSavegame = Mathf.Max(currentCrewSize, playerProfileData.CountMostCrewMembers());
                int numCrewNeeded;

                List<Upgrade> unlockables = playerProfileData.BuildListOfInviteUnlockableUpgrades(currentCrewSize, highestCrewSizeInSavegame, out numCrewNeeded);

                if (unlockables != null && unlockables.Count >  0)
                {
                    // Invite more Crew members to unlock crew upgrades
                    string message = Language.Get("crewlist_separator_free").Replace("{x}", numCrewNeeded.ToString());
                    scrollList.AddItem(CreateScrollListItem_TextRaw(message, parentTransform, unityCamera));
                }
                else
                {
                    // You DID IT! etc etc...
                    string message = Language.Get("crewlist_separator_purchased");
                    scrollList.AddItem(CreateScrollListItem_TextRaw(message, parentTransform, unityCamera));
                }

                LogTime("PlayerListTabCrew.Refresh 5...populate crew invite rows BEGIN");
                // then, add all other players who are not yet your crew to the bottom of the scroll list
                List<PlayerFacebookFriend> allFriends = playerProfileData.facebookAllFriends.ToList();
                for (int i = 0; i < allFriends.Count; ++i)
                {
                    PlayerFacebookFriend friendAll = allFriends[i];
                    if (friendAll.source == PlayerFacebookFriend.FriendSource.FACEBOOK && !playerProfileData.facebookCrew.ContainsKey(friendAll.facebookId))
                    {
                        GameObject playerPanel = CreateScrollListItem_InviteFriendToCrew(friendAll, parentTransform, unityCamera);
                        scrollList.AddItem(playerPanel);
                        if (++loopCount % 10 == 0) yield return null;
                    }
                }
                LogTime("PlayerListTabCrew.Refresh 6...populate crew invite rows END");
            }

            listContainsCrewInviteRows = allowInvitingToJoinCrew;

            // disable the 'send crew invites' button cause we just refreshed the list, thus invalidating our previous selection
		    sendInvitesButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
            selectedFriends.Clear();
            selectedFriends.Initialized = true;
            PrintScrollList();
        }
        LogTime("PlayerList.Refresh DONE");
    }

    // if the PlayerProfileData says the Friends List changed, we need to refresh our scroll list
    private void onPlayerDataChanged(OnPlayerDataChangedParams dataChangedParams)
    {
        if (dataChangedParams.friendslistChanged)
        {
            StartCoroutine(PopulateAndBringIn(RequestPresenceUpdate.YES));
        }
    }

    #region Private Callback Functions

    // called when the user checks UIButton.
    private void PlayerListFriendSelected(System.Object obj)
    {
        PlayerFacebookFriend friend = (PlayerFacebookFriend)obj;
        if (friend != null)
        {
            selectedFriends.AddEntry(friend);
            Debug.Log("There are " + selectedFriends.Count + " friends selected.");
            sendInvitesButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
        }
    }

    // called when the user unchecks UIButton.
    private void PlayerListFriendUnselected(System.Object obj)
    {
        PlayerFacebookFriend friend = (PlayerFacebookFriend)obj;
        if (friend != null)
        {
            selectedFriends.RemoveEntry(friend);
            Debug.Log("A friend was unselected. There are " + selectedFriends.Count + " friends selected.");
            if (selectedFriends.Count == 0)
            {
                sendInvitesButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);   
            }
        }
    }

    private GameObject CreateScrollListItem_CrewMember(PlayerFacebookFriend friend, Transform parentTransform, UnityEngine.Camera uiCamera)
    {        
        // create an instance of the proxyPlayerPanelResource
        GameObject playerPanel = Instantiate(proxyPlayerPanelResource, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;

        // set the PlayerPanel name and parent
        playerPanel.name = friend.name;
        playerPanel.transform.parent = parentTransform;
        OOB.SetCameraToAllChildren(playerPanel, uiCamera);

        // setup the info of the PlayerPanelProxy
        var playerProxy = playerPanel.GetComponent<PlayerPanelProxy>();
        playerProxy.friend = friend;
        playerProxy.RefreshOnlineStatus();
        playerProxy.isCrewMember = true;
        playerProxy.SetPool(playerPanelPool);

        return playerPanel;
    }

    private GameObject CreateScrollListItem_TextRaw(string rawMessage, Transform parentTransform, UnityEngine.Camera uiCamera)
    {
        // create an instance of the textRowResource
        GameObject textRow = Instantiate(textRowResource, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        
        // set name and parent
        textRow.name = rawMessage;
        textRow.transform.parent = parentTransform;

        // find the text control inside the instance
        SpriteText spriteText = OOB.FindComponent<SpriteText>(textRow, "Text");
        if (spriteText)
        {
		    spriteText.TextRaw = rawMessage;
        }
        
        OOB.SetCameraToAllChildren(textRow, uiCamera);
        
        return textRow;
    }

    private GameObject CreateScrollListItem_InviteFriendToCrew(PlayerFacebookFriend friend, Transform parentTransform, UnityEngine.Camera uiCamera)
    {
        // create an instance of the proxyPlayerPanelResource
        GameObject playerPanel = Instantiate(proxyPlayerPanelResource, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;

        // set the PlayerPanel name and parent
        playerPanel.name = friend.name;
        playerPanel.transform.parent = parentTransform;
        OOB.SetCameraToAllChildren(playerPanel, uiCamera);

        // setup the info of the PlayerPanelProxy
        var playerProxy = playerPanel.GetComponent<PlayerPanelProxy>();
        playerProxy.friend = friend;
        playerProxy.playerState = crewInvitesSent.ContainsKey(friend.facebookId) ? PlayerPanelProxy.PlayerState.FACEBOOK_CREW_INVITE_SENT : PlayerPanelProxy.PlayerState.FACEBOOK_CREW_INVITABLE;
        playerProxy.isCrewMember = false;
        playerProxy.SetPool(crewInvitePool);
        
        return playerPanel;
    }
    #endregion

    #region UI Button Callbacks
    
    void FacebookConnectClicked()
    {
        // hide the little login button
        facebookConnectButton.gameObject.SetActive(false);  
    }
    
    void SendCrewInvitesClicked()
    {
        SendInvitesCompleted();
    }
    
    protected void SendInvitesCompleted()
    {
        foreach(PlayerFacebookFriend friend in selectedFriends)
        {
            if (friend == null) continue;

            Logger.AddMessage("Crew invite sent to: " + friend.name + " (" + friend.facebookId + ")", Logger_Message.eRemoteLog.YES);
            playerProfileData.AddPaywallFriendInvited(friend.facebookId);
            crewInvitesSent.AddEntry(friend);
            
            
            PlayerPanelProxy playerPanel = GetPlayerPanel(friend);
            if (playerPanel)
            {
                playerPanel.playerState = PlayerPanelProxy.PlayerState.FACEBOOK_CREW_INVITE_SENT;
            }
        }
        
        // clear the selected set after we've sent the invites
        sendInvitesButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
        selectedFriends.Clear();
    }

    #endregion
    
    #region Other Callback Functions

    void OnDisable()
    {
        if (isListPopulating)
        {
            Logger.AddMessage("Tab closed mid-populate! Will need to repopulate next time.", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
            isListPopulating = false;
            listPopulated = false;
            messagePanel.Dismiss();
        }
    }

    #endregion

}
