using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Player list UI panel component
/// </summary>
public class PlayerList : MonoBehaviour, IUseCamera
{
    public int playerPanelWidth;
    public int scrollListPixelHeight;
    public int scrollListLeftScreenOffset;
    public int scrollListRightScreenOffset;
    private UIScrollList scrollList = null;
    protected int itemsVisableOnScreen;

    public List<PlayerPanel> playerPanelPool;
    public UnityEngine.Object playerPanelResource;
    public UnityEngine.Object proxyPlayerPanelResource;
    public UnityEngine.Object textRowResource;
    
    private bool listPopulated = false;
    public SpriteText title;
    public SpriteText messageTxt;
    public UIPanel messagePanel;
    public UIButton leftButton;
    public UIButton rightButton;
    public UIButton backgroundBlocker;
    public UIButton mailButton;
    public UIButton facebookButton;
    public UIMode uiMode = UIMode.NORMAL;
    
	private static PlayerList instance;
    public static bool Exists()
    {
        return instance != null;
    }
	
    public static PlayerList Instance
    {
        get
        {
            if (instance == null) { Load(); }
            return instance;
        }
    }
    
    private static PlayerList instanceViral; // hold on to this instance in case we instantiate multiple instances (viral and non-viral)
    private static List<string> cachedSortedFriendIds = new List<string>(50);
    private static List<string> friendAddAppRequestsSent = new List<string>();
    private int baseFriendIndex = 0;
    private PlayerProfileData _playerProfileData;
    void OnDestroy()
    {
        if (this == instance)
            instance = null;
        
        if (this == instanceViral)
            instanceViral = null;
    }

    public static PlayerList Load()
    {
        if (instance == null)
        {
            GameObject go = GameObject.Find("PlayerList");
            if (go == null)
            {
                UnityEngine.Object obj = SystemAssets.Load("UI/Common/VerticalPlayerList");
                go = Instantiate(obj, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                go.name = "PlayerList";
            }
			
            instance = go.GetComponent<PlayerList>();
            instance.uiMode = UIMode.NORMAL;
            // find and attach to a camera with the 'isMainUICamera' set to true
            OOB.SetCameraToAllChildren(go, oobUICamera.Instance.camera);            
        }
		
        return instance;
    }
    
	// Called by PlayerListPayWall to create a playerlist specific for viral.
	// Viral assets are now subsituted for several assets (see 'PlayerList.prefab')
    public static PlayerList LoadViral()
    {
        if (instanceViral == null)
        {
            GameObject go = GameObject.Find("PlayerListViral");
            if (go == null)
            {
                UnityEngine.Object obj = SystemAssets.Load("UI/Common/VerticalPlayerListPayWall"); // viral
                go = Instantiate(obj, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                go.name = "PlayerListViral";
            }
			
            instanceViral = go.GetComponent<PlayerList>();
            instanceViral.uiMode = UIMode.VIRAL;
            // find and attach to a camera with the 'isMainUICamera' set to true
            OOB.SetCameraToAllChildren(go, oobUICamera.Instance.camera);            
        }
		
        return instanceViral;
    }   
	
	// is used both for viral and non-viral purpoues
	protected PlayerProfileData playerProfileData {
		get {
			if(_playerProfileData == null) {
				GameObject go = GameObject.Find( "PlayerProfileData" );
		        if ( go )
		        {
                    _playerProfileData = go.GetComponent<PlayerProfileData>();
				}
			}
			
			return _playerProfileData;
		}
	}
	
	
    private void LogTime(string label)
    {
    }

    private void Awake()
    {
        LogTime("BEGIN PlayerList.Awake");
        
            scrollList = transform.FindChild("PlayerListScrollList").GetComponent<UIScrollList>();
            if (leftButton == null)
            {
                leftButton = transform.FindChild("Left").GetComponent<UIButton>();
            }
            leftButton.scriptWithMethodToInvoke = this;
            leftButton.methodToInvoke = "PageUp";
            if (rightButton == null)
            {
                rightButton = transform.FindChild("Right").GetComponent<UIButton>();
            }
            rightButton.scriptWithMethodToInvoke = this;
            rightButton.methodToInvoke = "PageDown";
        
        if (playerPanelResource == null)
        {
            playerPanelResource = SystemAssets.Load("UI/Common/VerticalPlayerPanel");
        }
        if (backgroundBlocker != null) {
            backgroundBlocker.transform.localScale = new Vector3(Screen.width, Screen.height, 1);
        }
        // OT-8434: PlayerList doesn't persist between scene loads
        oobUIPopup uiPopup = gameObject.GetComponent<oobUIPopup>();
        if (uiPopup != null)
        {
            uiPopup.SetDestroyOnLoad(true);
        }
        // Arbitrary pool size...
        playerPanelPool = CreatePlayerPanelPool(14, playerPanelResource);
       
        LogTime("END PlayerList.Awake");
    }
    
    public List<PlayerPanel> CreatePlayerPanelPool(int poolSize,UnityEngine.Object panelResource)
    {
        
        GameObject poolMember;
        List<PlayerPanel> pool = new List<PlayerPanel>(poolSize); 
        GameObject newPoolGO = new GameObject();
        newPoolGO.name = "PlayerPanelPool";
        
        newPoolGO.transform.parent = transform;
        
        for (int i = 0; i < poolSize; i++)
        {
            poolMember = Instantiate(panelResource, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
            OOB.SetCameraToAllChildren(poolMember, oobUICamera.Instance.camera);
            
            poolMember.transform.parent = newPoolGO.transform;
            poolMember.name = "Panel" + i;
            poolMember.SetActive(false);
            pool.Add(poolMember.GetComponent<PlayerPanel>());
        }
    
        
        return pool;
    }
	
    IEnumerator PopulateAndBringIn()
    {
        LogTime("BEGIN PlayerList.PopulateAndBringIn");
        
        GetComponent<UIPanel>().BringIn();
        
        if (mailButton != null)
        {
            mailButton.scriptWithMethodToInvoke = this;
            mailButton.gameObject.SetActive(!NetworkManager.IsConnected());
        }
        if (facebookButton != null)
        {
            facebookButton.scriptWithMethodToInvoke = this;
            facebookButton.gameObject.SetActive(!NetworkManager.IsConnected() && PlayerProfileData.mobile);
        }
        
        // Hide the lists while we query
        if (scrollList != null) scrollList.gameObject.SetActive(false);
        // Only request status if we show the normal friend's list -- other lists are already determined as to friend status
        if (uiMode == UIMode.NORMAL && playerProfileData.facebookAppFriends != null && playerProfileData.facebookAppFriends.Count > 0)
        {
            string friendIds = playerProfileData.GetFacebookFriendsToString(true);
            messageTxt.Text = "DLG_BODY_WAITING_FOR_PLAYERS";
            messagePanel.BringIn();
            
            LogTime("BEGIN PlayerList.DoRequestFriendStatus");
            yield return StartCoroutine(DoRequestFriendStatus(playerProfileData, friendIds));
            LogTime("END PlayerList.DoRequestFriendStatus");
            
            // Dismiss the "waiting for players"
            messagePanel.Dismiss();
        }

        LogTime("BEGIN PlayerList.RefreshFriendsList");
        
            RefreshFriendsList(false);
        
        LogTime("END PlayerList.RefreshFriendsList");
 
        // Show the data
        if (scrollList != null) scrollList.gameObject.SetActive(true);
        
        LogTime("END PlayerList.PopulateAndBringIn");
    }

    /// <summary>
    /// Show the settings UI and repopulate the info
    /// </summary>
    public void ShowUI(string titleText = null)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            oobUIGarage.ShowWifiOrCableRequiredDialog();
            HideUI();
            return;
        }

        gameObject.SetActive(true); 			//sets the container

        if (title != null && titleText != null)
        {
            // note title might not be reset to the correct text when showing the UI from a scene that is not the Garage.
            title.Text = titleText;
        }

        StartCoroutine(PopulateAndBringIn()); 	//now set the contents to visible.
    }

    /// <summary>
    /// Hide us!
    /// </summary>
    public void HideUI()
    {
        GetComponent<UIPanel>().Dismiss();
    }

    protected void Update()
    {
        // Just update the list by checking all online status for each friend so they can sort
        // Only works for the normal list
        if (uiMode == UIMode.NORMAL && scrollList != null)
        {
            for (int i = 0; i < scrollList.Count; i++)
            {
                IUIListObject listObj = scrollList.GetItem(i);
                if (listObj != null)
                {
                    PlayerPanelProxy playerPanelProxy = listObj.gameObject.GetComponent<PlayerPanelProxy>();
                    if (playerPanelProxy != null && playerPanelProxy.friend != null && playerPanelProxy.playerState != PlayerPanelBase.PlayerState.ADD_FACEBOOK_FRIEND_SPECIFIC)
                    {
                        bool wasOnline = playerPanelProxy.IsOnline();
                        playerPanelProxy.RefreshOnlineStatus();      
                        if (wasOnline != playerPanelProxy.IsOnline()) 
                        {
                            SortFriendInList(playerPanelProxy);
                        }
                    }
                }
            }
        }
    }
    
    // This doesn't apply to the viral list
    private void onPlayerDataChanged(OnPlayerDataChangedParams dataChangedParams)
    {
        if (dataChangedParams.friendslistChanged)
        {
            RefreshFriendsList(true);
        }
    }
    
    /// <summary>
    /// Rebuilds the scroll list for the current mode.
    /// </summary>
    /// <param name="forceRebuildList">whether to rebuild list even if it already has been built</param>
    public void RefreshFriendsList(bool forceRebuildList)
    {
        if (playerProfileData == null)
        {
            Debug.LogWarning("PlayerProfileData doesn't exist -- can't refresh player list (may be normal if not launching through garage scene)");
            return;
        }
        
        if (scrollList == null)
        {
            return; // Views that don't use PlayerList (Settings)
        }

        if (playerPanelResource == null)
        {
            playerPanelResource = SystemAssets.Load("UI/Common/VerticalPlayerPanel");
        }

        Camera uiCamera = oobUICamera.Instance.camera;
        Transform parentTransform = scrollList.transform.FindChild("Mover").transform;  
				
        // Only go through this section once
        if (!listPopulated || forceRebuildList 
			|| (uiMode == UIMode.VIRAL)   // force rebuild on viral list
         // rebuild list if any friends going the normal list sans blank "add friend" entry. 
            || (cachedSortedFriendIds != null && playerProfileData.facebookAllFriends != null 
            && (cachedSortedFriendIds.Count != playerProfileData.facebookAllFriends.Count)))
        {
            Debug.Log("Populating the Friends Scroll List");
            ClearList();
			
			// Add placeholder "Add a Friend" panel always at the beginning of the list
			// Only for the normal list, so the 'add friend' button doesn't appear in viral mode
            // or on platforms other than Facebook.           
            if (uiMode == UIMode.NORMAL && !PlayerProfileData.steam && !PlayerProfileData.mobile)
            {
                scrollList.AddItem(CreateScrollListItem_GenericAddFriendButton(parentTransform, uiCamera));
                baseFriendIndex = 1;
            }             
                
            if (uiMode == UIMode.NORMAL && playerProfileData.facebookAppFriends != null  && playerProfileData.facebookAllFriends != null)
            {
                LogTime("PlayerList.Refresh 1");
                
                //Remove ids that don't exist in our new friends list
	            cachedSortedFriendIds.RemoveAll(delegate(string friendId)
	                {return !playerProfileData.facebookAllFriends.ContainsKey(friendId);});
                
                LogTime("PlayerList.Refresh 2");
                
                // Add our old list of friends
                foreach (string friendId in cachedSortedFriendIds)
                {
                    PlayerFacebookFriend friend;
                    if (playerProfileData.facebookAllFriends.TryGetValue(friendId, out friend))
                    {
                        scrollList.AddItem(CreateScrollListItem_Friend(friend, parentTransform, uiCamera));
                    }
                }
                
                LogTime("PlayerList.Refresh 3");

                // Add in the order they are in the collection -- have cache id use it's mapping for online status but still contain every friend.
                foreach (PlayerFacebookFriend friend in playerProfileData.facebookAppFriends)
                {
                    PlayerFacebookFriend f;
                    if (!cachedSortedFriendIds.Contains(friend.facebookId) && playerProfileData.facebookAllFriends.TryGetValue(friend.facebookId,out f))
                    {
                        GameObject friendGO = CreateScrollListItem_Friend(f, parentTransform, uiCamera);
                        AddFriendToList(friendGO.GetComponent<PlayerPanelProxy>());
                    }
                }
                
                listPopulated = true;
            }
            
            //adding modes for each crew state for racenet functionality
            LogTime("PlayerList.Refresh 5");
            if (uiMode == UIMode.ACCEPTED_REQUESTS )
            {
                //This is the friends from the app that have been fast tracked to crew
                foreach (PlayerFacebookFriend friend in playerProfileData.crewAcceptedRequestFriends)
                {
                    AddFriendToList(CreateScrollListItem_SpecificAddFriendButton(friend, parentTransform, uiCamera).GetComponent<PlayerPanelProxy>());
                }
			   if(playerProfileData.facebookCrew.Count > playerProfileData.crewAcceptedRequestFriends.Count)
			   {
					scrollList.AddItem(CreateScrollListItem_Text("crew_accepted_invite_separator", parentTransform, uiCamera));
					
					//This is the friends in the app that have NOT been fast tracked but are in your crew.
					foreach(PlayerFacebookFriend friend in playerProfileData.facebookCrew)
					{
						//exclude dupes
						if(!playerProfileData.crewAcceptedRequestFriends.ContainsKey(friend.facebookId))
						{
							AddFriendToList(CreateScrollListItem_SpecificAddFriendButton(friend, parentTransform, uiCamera).GetComponent<PlayerPanelProxy>());
						}
					}
			   }
                
                listPopulated = true;
            }
            else if (uiMode == UIMode.RECIEVED_REQUESTS)
            {
                foreach (PlayerFacebookFriend friend in playerProfileData.crewInviteRequestFriends)
                {
                    AddFriendToList(CreateScrollListItem_SpecificAddFriendButton(friend, parentTransform, uiCamera).GetComponent<PlayerPanelProxy>());
                }
                
                
                listPopulated = true;
            }
            else if (uiMode == UIMode.VIRAL)  
            {
                LogTime("PlayerList.Refresh 6");
                
                // We need to do some special logic for viral -- put friends not already playing the game at the top of the list
                List<PlayerFacebookFriend> nonUserFriends = new List<PlayerFacebookFriend>();
                foreach (PlayerFacebookFriend friend in playerProfileData.facebookAllFriends)
                {
                    // skip steam and mobile friends.. Mobile will NEVER have a facebook graph. Steam will only have one in a friend new message for disambiguation inviting other steam users is not allowed.
                    // otherwise viral mode will fall through causing the inivite POST to appear and sending them invites. (will popup empty friend list with followup 'no friends dialog'
                    if (friend.source != PlayerFacebookFriend.FriendSource.FACEBOOK)
                    {
                        continue;
                    }
                    // We need to skip friends that are already in the game. 
                    // Note that this is setup so that this will be false on Steam/Mobile where there are no app users.
                   if (playerProfileData.facebookCrew.ContainsKey(friend.facebookId))
                    {
                        continue;
                    }
                   nonUserFriends.Add(friend);
                }
                
                // Get up to 100 of these friends randomly
                int numFriends = Mathf.Min(100, nonUserFriends.Count);
               
                LogTime("PlayerList.Refresh 7");
                int index = UnityEngine.Random.Range(0, nonUserFriends.Count);
                for (int i = 0; i < numFriends; i++)
                {
                    PlayerFacebookFriend friend = nonUserFriends[index];
                    AddFriendToList(CreateScrollListItem_InviteFriendToCrew(friend, parentTransform, uiCamera).GetComponent<PlayerPanelProxy>());
                    index++;
                    if (index >= nonUserFriends.Count)
                    {
                        index = 0;
                    }
                }
                
                listPopulated = true;
            }
            
            LogTime("PlayerList.Refresh 8");
            PrintScrollList();
        }
        
        LogTime("PlayerList.Refresh DONE");
    }
    
	//This method is called to update the player list after someone's been invited.
    private void RefreshAddMeSection()
    {
        print("RefreshAddMeSection");
        
        Camera uiCamera = oobUICamera.Instance.camera;
        Transform parentTransform = scrollList.transform.FindChild("Mover").transform;
        if (playerProfileData.facebookAllFriends != null && 
            playerProfileData.facebookAllFriends.Count > playerProfileData.facebookAppFriends.Count)
        {
            // Go through the all friends and which ones can be added -- prune out dupes using the facebookAppFriends and friendAddAppRequestsSent lists
            List<PlayerFacebookFriend> potentialAppFriends = new List<PlayerFacebookFriend>(playerProfileData.facebookAllFriends.Count - playerProfileData.facebookAppFriends.Count);
            foreach (PlayerFacebookFriend friend in playerProfileData.facebookAllFriends)
            {
                if (!playerProfileData.facebookAppFriends.ContainsKey(friend.facebookId) 
                    && !friendAddAppRequestsSent.Contains(friend.facebookId)
                    && !this.ScrollListContainsFriend(friend))
                {
                    potentialAppFriends.Add(friend);
                }
            }
            
            // Remove the specific add friend buttons on the scroll list and pop in new ones from the list of potential friends
            for (int i = 0; i < scrollList.Count; i++)
            {
                IUIListObject listObj = scrollList.GetItem(i);
                if (listObj == null) continue;
                    
                PlayerPanelProxy playerPanelProxy = listObj.gameObject.GetComponent<PlayerPanelProxy>();
                if (playerPanelProxy == null) continue;
                if (playerPanelProxy.friend == null) continue;
                if (playerPanelProxy.playerState != PlayerPanelBase.PlayerState.ADD_FACEBOOK_FRIEND_SPECIFIC) continue;

                if (friendAddAppRequestsSent.Contains(playerPanelProxy.friend.facebookId))
                {
                    scrollList.RemoveItem(i, false);
                    if (potentialAppFriends.Count > 0)
                    {
                        int potentialFriendIndex = UnityEngine.Random.Range(0, potentialAppFriends.Count);
                        PlayerFacebookFriend friend = potentialAppFriends[potentialFriendIndex];
                        potentialAppFriends.RemoveAt(potentialFriendIndex);
                        
                        UIListItemContainer listItem = CreateScrollListItem_SpecificAddFriendButton(friend, parentTransform, uiCamera).GetComponent<UIListItemContainer>();
                        scrollList.InsertItem(listItem, i);
                    }
                    else
                    {
                        //Otherwise, back the index up by one element to prevent it from trying to remove one element too far
                        //  when the item has already been removed
                        i--;
                    }               
                }
            }
            PrintScrollList();
            ResizeScrollListOnScreen();
        }
    }

    /// <summary>
    /// Calls FB friend status API
    /// </summary>
    /// <param name="friendIds">A comma-separated list of friend ids</param>
    public static IEnumerator DoRequestFriendStatus(PlayerProfileData playerProfileData, string friendIds)
    {
        string queryString = "[{\"command\":\"GetFriendsPresence\",\"id\" : \"" + playerProfileData.PrimaryUserId + "\",\"friends\":\"" + friendIds + "\"}]";
        
        WWW request = playerProfileData.WWWPostSignedJson(queryString, true);
        while (!request.isDone && request.error == null)
        {
            yield return null;
        }
        
        if (request.error != null)
        {
            Debug.LogError("[WWW] error fetching friend status: " + request.error);
            request.Dispose();
            request = null;
        }
        else
        {
            Debug.Log("[WWW] request success");
            if (OOB.environment != OOB.Environment.PROD) Debug.Log("[WWW] returned data" + request.text);
            JsonFx.Json.JsonReader reader = new JsonFx.Json.JsonReader(request.text);
            request.Dispose();
            request = null;
            
            PlayerFacebookFriend.ResponseArrayForPresence responseData = null;
            try {
               responseData = (PlayerFacebookFriend.ResponseArrayForPresence)reader.Deserialize(typeof(PlayerFacebookFriend.ResponseArrayForPresence));
            }
            catch(Exception ex) {
                Logger.AddMessage("RequestFriendStatus deserialize exception " + ex.ToString(), 
                                  Logger_Message.ePriority.HIGH, 
                                  Logger_Message.eRemoteLog.YES);
            }
            
            PlayerFacebookFriend.FriendPresenceResponse[] presenceArray = null;
            if (responseData != null && responseData.error == null && responseData.responses != null &&
                responseData.responses.Length > 0 && responseData.responses[0] != null && responseData.responses[0].FriendsPresence != null)
            {
                presenceArray = responseData.responses[0].FriendsPresence.presences;                
            }
            
            foreach (PlayerFacebookFriend friend in playerProfileData.facebookAppFriends)
            {
                // Find this guy and update them
                PlayerFacebookFriend.FriendPresenceResponse presenceResponse = null;
                if (presenceArray != null)
                {
                    foreach (PlayerFacebookFriend.FriendPresenceResponse presence in presenceArray)
                    { 
                        if (presence.userId == friend.facebookId)
                        {
                            presenceResponse = presence;
                            break;
                        }
                    }
                }
                playerProfileData.SetFriendPresence(friend.facebookId, presenceResponse);
            }
        }
    }

    [Obfuscation(Exclude=true)]
    private class ResponseForPresence
    {
        // response data
        public FriendsPresenceResponseArray FriendsPresence;
    }
    
    [Obfuscation(Exclude=true)]
    private class ResponseArrayForPresence
    {
        public ResponseForPresence[] responses;
        public ResponseError error;
    }
    
    [Obfuscation(Exclude=true)]
    private class FriendsPresenceResponseArray
    {
        public FriendPresenceResponse[] presences;
    }
    
    [Obfuscation(Exclude=true)]
    private class FriendPresenceResponse
    {
        // response data
        public string userId;
        public string raceName;
        public string session;
        public int numPlayers;
    }    
  
    #region PlayerList IUseCamera
    
    // Implementation of IUseCamera
    public void SetCamera()
    {
        SetCamera(junkCamera);
    }

    // Implementation of IUseCamera
    public void SetCamera( Camera c )
    {
        ResizeScrollListOnScreen();

    }

    private Camera junkCamera;
    public Camera RenderCamera //used to attach to texture camera
    {
        get { return junkCamera; }
        set { SetCamera(value); }
    }
    #endregion

    /// <summary>
    /// Ensures the correct number of list items are visable on screen, only works for horizontally oriented scroll lists. 
    /// </summary>
    private void ResizeScrollListOnScreen()
    {
        if (scrollList == null) return;

        if (scrollList.orientation == UIScrollList.ORIENTATION.VERTICAL)
        {  
            return;
        }
        else
        {
            // Figure out the lesser of the screen resolution width and the max width and see how many panel fit on the screen
            // including no room for the scroll buttons
            int screenWidth = Mathf.Min(EZScreenPlacement.MAX_CLAMPED_SCREEN_WIDTH, Screen.width);
            int panelPixelWidth = (int)(this.scrollList.itemSpacing + UIManager.UIScaleFactor * this.playerPanelWidth);
            
            int maxWidth = screenWidth - (int)(UIManager.UIScaleFactor * (this.scrollListLeftScreenOffset + this.scrollListRightScreenOffset));
            itemsVisableOnScreen = maxWidth / panelPixelWidth;

            if (itemsVisableOnScreen <= 0) itemsVisableOnScreen = 1;
            else if (itemsVisableOnScreen > scrollList.Count) itemsVisableOnScreen = scrollList.Count;
            
            this.scrollList.viewableArea.x = itemsVisableOnScreen * panelPixelWidth;
            this.scrollList.SetViewableAreaPixelDimensions(GameObject.Find("oobUICamera").GetComponent<Camera>(),
                                                           itemsVisableOnScreen * panelPixelWidth,
                                                           (int)(UIManager.UIScaleFactor * this.scrollListPixelHeight));

            BoxCollider collider = this.scrollList.GetComponent<BoxCollider>();
            if (collider != null)
                collider.size = new Vector3(scrollList.viewableAreaActual.x,
                                            scrollList.viewableAreaActual.y,
                                            0.001f);
            
            bool visible = (this.scrollList.Count > this.itemsVisableOnScreen);

            this.scrollList.touchScroll = visible;
            leftButton.gameObject.active = visible;
            rightButton.gameObject.active = visible;
        }
    }
    
    private GameObject CreateScrollListItem_GenericAddFriendButton(Transform parentTransform, Camera uiCamera)
    {
        GameObject member = Instantiate(proxyPlayerPanelResource, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        member.name = "AddFriend";
        member.transform.parent = parentTransform;
        
        SpriteText spriteText = member.transform.FindChild("PlayerName").GetComponent<SpriteText>();
        spriteText.Text = "Add Friend";
        
        // This is our special child, b/c our root has a bigger physics collider for dragging
        OOB.SetCameraToAllChildren(member, uiCamera);
        
        // Wire up the FB invite functionality (for now)
        GameObject background = member.transform.FindChild("Background").gameObject;
        background.GetComponent<UIButton>().scriptWithMethodToInvoke = this;
        background.GetComponent<UIButton>().methodToInvoke = "FacebookInviteClicked";

        PlayerPanelProxy playerPanelProxy = member.GetComponent<PlayerPanelProxy>();
        playerPanelProxy.playerState = PlayerPanelBase.PlayerState.ADD_FACEBOOK_FRIEND_GENERIC;
        playerPanelProxy.SetPool(playerPanelPool);
        
        return member;
    }
    
    private GameObject CreateScrollListItem_SpecificAddFriendButton(PlayerFacebookFriend friend, Transform parentTransform, Camera uiCamera)
    {
        GameObject member = Instantiate(proxyPlayerPanelResource, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        member.name = friend.name;
        member.transform.parent = parentTransform;
        
        OOB.SetCameraToAllChildren(member, uiCamera);

        PlayerPanelProxy playerPanelProxy = member.GetComponent<PlayerPanelProxy>();
        playerPanelProxy.friend = friend;
        if (uiMode == UIMode.NORMAL)
        {
            playerPanelProxy.playerState = PlayerPanelBase.PlayerState.ADD_FACEBOOK_FRIEND_SPECIFIC;
        }
        else if (uiMode == UIMode.ACCEPTED_REQUESTS ) 
        {
            playerPanelProxy.playerState = PlayerPanelBase.PlayerState.OFFLINE;
        }
        else if (uiMode == UIMode.RECIEVED_REQUESTS)
        {
            playerPanelProxy.playerState = PlayerPanelBase.PlayerState.FACEBOOK_FRIEND_SELECTED;
        }
        else
        {
            playerPanelProxy.playerState = PlayerPanelBase.PlayerState.FACEBOOK_FRIEND_UNSELECTED;
        }
        
        playerPanelProxy.SetPool(playerPanelPool);
        return member;
    }
    private GameObject CreateScrollListItem_InviteFriendToCrew(PlayerFacebookFriend friend, Transform parentTransform, Camera uiCamera)
    {
        GameObject member = Instantiate(proxyPlayerPanelResource, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        member.name = friend.name;
        member.transform.parent = parentTransform;
        
        OOB.SetCameraToAllChildren(member, uiCamera);

        PlayerPanelProxy playerPanelProxy = member.GetComponent<PlayerPanelProxy>();
        playerPanelProxy.friend = friend;
        playerPanelProxy.playerState = PlayerPanelBase.PlayerState.FACEBOOK_FRIEND_UNSELECTED;
        playerPanelProxy.isCrewMember = false;
        playerPanelProxy.SetPool(playerPanelPool);
        return member;
    }
    
    private GameObject CreateScrollListItem_Friend(PlayerFacebookFriend friend, Transform parentTransform, Camera uiCamera)
    {
        GameObject member = Instantiate(proxyPlayerPanelResource, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        member.name = friend.name;
        member.transform.parent = parentTransform;
        
        OOB.SetCameraToAllChildren(member, uiCamera);
        
        PlayerPanelProxy playerPanelProxy = member.GetComponent<PlayerPanelProxy>();
        playerPanelProxy.friend = friend;
        playerPanelProxy.RefreshOnlineStatus();

        playerPanelProxy.isCrewMember = friend.source == PlayerFacebookFriend.FriendSource.FACEBOOK && playerProfileData.facebookCrew.ContainsKey(friend.facebookId);
        
        playerPanelProxy.SetPool(playerPanelPool);
        
        return member;
    }
    	
    private GameObject CreateScrollListItem_Text(string message, Transform parentTransform, Camera uiCamera)
    {
        GameObject member = Instantiate(textRowResource, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        member.name = message;
        member.transform.parent = parentTransform;
		
		SpriteText tmp = OOB.FindComponent<SpriteText>(member, "Text");
		if (tmp) {
	        tmp.Text = message;
		}
		
        OOB.SetCameraToAllChildren(member, uiCamera);
        
        return member;
    }
    
    protected void FacebookInviteClicked()
    {
        Application.ExternalCall("goToInviteFriend", string.Empty /*dialogMessage*/);
        ResolutionWatcher resolutionWatcher = GameObject.Find("oobUICamera").GetComponent<ResolutionWatcher>();
        resolutionWatcher.ExitFullScreen();
    }
    
    /// <summary>
    /// Scrolls the list to the left by one panels worth.
    /// </summary>
    public void LeftHit()
    {
        if (itemsVisableOnScreen < scrollList.Count)
        {
            float currentPosition = scrollList.ScrollPosition;
            currentPosition -= 1f / (scrollList.Count - itemsVisableOnScreen);
            if (currentPosition < 0f)
            {
                currentPosition = 0f;
            }
            scrollList.ScrollPosition = currentPosition;
        }
    }
    
    /// <summary>
    /// Scrolls the list to the right by one panels worth.
    /// </summary>
    public void RightHit()
    {
        if (itemsVisableOnScreen < scrollList.Count)
        {
            float currentPosition = scrollList.ScrollPosition;
            currentPosition += 1f / (scrollList.Count - itemsVisableOnScreen);
            if (currentPosition > 1f)
            {
                currentPosition = 1f;
            }
            scrollList.ScrollPosition = currentPosition;
        }
    }
    
    /// <summary>
    /// Scrolls the list to the item before the first active one, or back to the start
    /// </summary>
    public void PageUp()
    {
        bool foundActiveBeforeFirstActive = true;
        for (int i = 0; i < scrollList.Count; i++)
        {
            IUIListObject item = scrollList.GetItem(i);
            if (item != null && item.gameObject.active)
            {
                //first active element
                if (i-1 >= 0)
                {
                    foundActiveBeforeFirstActive = false;
                    scrollList.ScrollToItem(i-1,0.5f);
                }
                break;
            }
        }
        if (foundActiveBeforeFirstActive && scrollList.ScrollPosition > 0)
        {
            scrollList.ScrollToItem(0,0.25f);
        }
    }
    
    /// <summary>
    /// Scroll to the right, always placing the far left button at the last possible time
    /// </summary>
    public void PageDown()
    {
        bool foundActiveElement = false;
        
        for (int i = 0; i < scrollList.Count; i++)
        {
            IUIListObject item = scrollList.GetItem(i);
            if (item != null)
            {
                if (foundActiveElement)
                {
                    if (!item.gameObject.active)
                    {
                        scrollList.ScrollToItem(item,0.5f);
                        break;
                    }
                }
                else if (item.gameObject.active)
                {
                    foundActiveElement = true;
                }
            }
        }
    }

    protected void RemoteRacerJoined(object racerObj)
    {
        if (NetworkManager.Instance.matchType == NetworkManager.eMatchType.FriendsMatch)
        {
            Racer joinedPlayer = (Racer)racerObj;
            PlayerPanelProxy[] playerPanelProxies = scrollList.GetComponentsInChildren<PlayerPanelProxy>(true);
            foreach (PlayerPanelProxy playerPanelProxy in playerPanelProxies)
            {
                if (playerPanelProxy.friend == null) continue;
                // We don't do a name check b/c we might get someone joining before we know their facebook name
                if (playerPanelProxy.friend.facebookId == joinedPlayer.networkId.PlatformUid)
                {
                    // Mark our friend as being in a session
                    playerPanelProxy.friend.session = NetworkManager.Instance.currentGameName;
                    playerPanelProxy.playerState = PlayerPanelBase.PlayerState.ONLINE_IN_MATCH;
                    break;
                }
            }
        }
    }
    protected void RacerLeft(object racerObj)
    {
        if (NetworkManager.Instance.matchType == NetworkManager.eMatchType.FriendsMatch)
        {
            Racer joinedPlayer = (Racer)racerObj;
            PlayerPanelProxy[] playerPanelProxies = scrollList.GetComponentsInChildren<PlayerPanelProxy>(true);
            foreach (PlayerPanelProxy playerPanelProxy in playerPanelProxies)
            {
                if (playerPanelProxy.friend == null) continue;
                if (playerPanelProxy.friend.facebookId == joinedPlayer.networkId.PlatformUid)
                {
                    // Mark our friend as no longer being in a session
                    playerPanelProxy.friend.session = string.Empty;
                    playerPanelProxy.playerState = PlayerPanelBase.PlayerState.ONLINE_INVITABLE;
                    break;
                }
            }
        }   
    }
    
    protected void ClearList()
    {
        for (int i = 0; i < scrollList.Count; i++)
        {
            IUIListObject listObj = scrollList.GetItem(i);
            if (listObj == null) continue;
                
            PlayerPanelProxy playerPanelProxy = listObj.gameObject.GetComponent<PlayerPanelProxy>();
            if (playerPanelProxy != null)
            {
                playerPanelProxy.ReturnRealPlayerPanel(true);
                playerPanelProxy.SetPool(null);
            }
        }
        scrollList.ClearList(true);
    }

    protected void PrintScrollList()
    {
        string scrollListMsg = string.Empty;
        for (int i = 0; i < scrollList.Count; i++)
        {
            IUIListObject listObj = scrollList.GetItem(i);
            if (listObj == null) continue;
                
            PlayerPanelProxy playerPanelProxy = listObj.gameObject.GetComponent<PlayerPanelProxy>();
            if (!string.IsNullOrEmpty(scrollListMsg)) scrollListMsg += "\n";
            if (playerPanelProxy == null)
            {
                scrollListMsg += i.ToString() + ":null!";
            }
            else if (playerPanelProxy.friend == null)
            {
                scrollListMsg += i.ToString() + ":ADD_FRIEND_BUTTON";
            }
            else
            {
                if (playerPanelProxy.playerState == PlayerPanelBase.PlayerState.ADD_FACEBOOK_FRIEND_SPECIFIC)
                {
                    scrollListMsg += i.ToString() + ":" + playerPanelProxy.friend.name + "(ADD ME!)";
                }
                else
                {
                    scrollListMsg += i.ToString() + ":" + playerPanelProxy.friend.name + (playerPanelProxy.IsOnline() ? "(ONLINE)" : "(OFFLINE)");
                }
            }
        }

        print("Friend Scroll List Contents:\n" + scrollListMsg);
    }

    protected int GetScrollListIndex(PlayerPanelProxy playerPanel)
    {
        if (playerPanel == null) return -1;
        
        for (int i = 0; i < scrollList.Count; i++)
        {
            IUIListObject listObj = scrollList.GetItem(i);
            if (listObj == null) continue;
                
            PlayerPanelProxy playerPanelProxy = listObj.gameObject.GetComponent<PlayerPanelProxy>();
            if (playerPanel == playerPanelProxy)
            {
                return i;
            }
        }
        
        return -1;
    }
    
    private bool ScrollListContainsFriend(PlayerFacebookFriend friend)
    {
        for (int i = 0; i < scrollList.Count; i++)
        {
            IUIListObject listObj = scrollList.GetItem(i);
            if (listObj == null) continue;
                
            PlayerPanelProxy playerPanelProxy = listObj.gameObject.GetComponent<PlayerPanelProxy>();
            if (playerPanelProxy == null) continue;
            if (playerPanelProxy.friend == null) continue;
            if (playerPanelProxy.playerState != PlayerPanelBase.PlayerState.ADD_FACEBOOK_FRIEND_SPECIFIC) continue;
            if (playerPanelProxy.friend.facebookId == friend.facebookId)
            {
                return true;
            }
        }
        
        return false;
    }

    protected void AddFriendToList(PlayerPanelProxy playerPanel)
    {
        // Don't add the same list twice
        UIListItemContainer listItem = playerPanel.GetComponent<UIListItemContainer>();
        scrollList.RemoveItem(listItem, false);
        if (uiMode == UIMode.NORMAL)
           cachedSortedFriendIds.Remove(playerPanel.friend.facebookId);
        
        if (playerPanel.playerState == PlayerPanelBase.PlayerState.ADD_FACEBOOK_FRIEND_SPECIFIC)
        {
            scrollList.AddItem(playerPanel.gameObject);
        }
        else if (playerPanel.IsOnline())
        {
            int onlineFriendCount = GetOnlineFriendCount();
            // Add it to the front of the list (at the end of the online friends section)
            if (uiMode == UIMode.NORMAL)
                cachedSortedFriendIds.Insert(onlineFriendCount, playerPanel.friend.facebookId);
            scrollList.InsertItem(listItem, baseFriendIndex + onlineFriendCount);
        }
        else
        {
            // Add it to the end of the list or right before the FB button
            if (uiMode == UIMode.NORMAL) 
                cachedSortedFriendIds.Add(playerPanel.friend.facebookId);
            scrollList.AddItem(playerPanel.gameObject);
        }
    }

    protected void SortFriendInList(PlayerPanelProxy playerPanel)
    {
        string friendName = playerPanel.friend.name + (playerPanel.IsOnline() ? "(ONLINE)" : "(OFFLINE)");
        print("SortFriendInList: " + friendName);
        PrintScrollList();
        
        // Check to see of friend is online/offline and if it is not in the correct section move it, otherwise ignore it
        int listIndex = GetScrollListIndex(playerPanel); 
        if (listIndex < 0)
        {
            // Ran into problems with this being called when the friend list was still being created
            Debug.LogWarning("SortFriendInList was called but the friend is not in the list already. Calling AddFriendToList instead...");
            AddFriendToList(playerPanel);
            print("SortFriendInList: Done sorting " + friendName);
            return;
        }
        
        int onlineFriendCount = GetOnlineFriendCount();
        int friendSectionSize = baseFriendIndex + onlineFriendCount;
        if (playerPanel.IsOnline() && listIndex >= baseFriendIndex && listIndex < friendSectionSize)
        {
            // Just leave it where it is...
            print("SortFriendInList: " + friendName + " is already in the ONLINE section.");
            print("SortFriendInList: Done sorting " + friendName);
            return;
        }

        if (!playerPanel.IsOnline() && listIndex >= friendSectionSize)
        {
            // Just leave it where it is...
            print("SortFriendInList: " + friendName + " is already in the OFFLINE section.");
            print("SortFriendInList: Done sorting " + friendName);
            return;
        }
        
        print("SortFriendInList: Removing " + friendName);
        UIListItemContainer listItem = playerPanel.GetComponent<UIListItemContainer>();
        scrollList.RemoveItem(listItem, false);
        cachedSortedFriendIds.Remove(playerPanel.friend.facebookId);
    
        // Add it to the place it should be in the list...
        if (playerPanel.IsOnline())
        {
            // Account for us having already been removed from the list
            onlineFriendCount--;
        }
                
        int newPlayerInsertionIndex = onlineFriendCount;
        print("SortFriendInList: Reinserting " + friendName + " onlineFriendCount=" + onlineFriendCount + " insertionIndex=" + newPlayerInsertionIndex);

        cachedSortedFriendIds.Insert(newPlayerInsertionIndex, playerPanel.friend.facebookId);
        scrollList.InsertItem(listItem, baseFriendIndex + newPlayerInsertionIndex);
        PrintScrollList();
        print("SortFriendInList: Done sorting " + friendName);
    }
    
    public int GetOnlineFriendCount()
    {
        int onlineFriendCount = 0;
        for (int i = 0; i < scrollList.Count; i++)
        {
            IUIListObject listObj = scrollList.GetItem(i);
            if (listObj == null) continue;
                
            PlayerPanelProxy playerPanelProxy = listObj.gameObject.GetComponent<PlayerPanelProxy>();
            if (playerPanelProxy != null && playerPanelProxy.IsOnline())
            {
                onlineFriendCount++;
            }
        }
        
        return onlineFriendCount;
    }

    public void FriendRequestSent(string requestResults)
    {
        print("FriendRequestSent requestResults: " + requestResults);
        if (string.IsNullOrEmpty(requestResults)) return;

        JsonFx.Json.JsonReader reader = new JsonFx.Json.JsonReader(requestResults);

        FbAppRequestsDialogResults fbAppRequestsDialogResults = null;
        try {
            fbAppRequestsDialogResults = (FbAppRequestsDialogResults)reader.Deserialize(typeof(FbAppRequestsDialogResults));
        }
        catch(Exception ex) {
            Logger.AddMessage("PlayerList.FriendRequestSent deserialize exception " + ex.ToString(), 
                              Logger_Message.ePriority.HIGH, Logger_Message.eRemoteLog.YES);
        }
        if (fbAppRequestsDialogResults != null && fbAppRequestsDialogResults.to != null)
        {
            string recipientIds = null;
            foreach (string fbId in fbAppRequestsDialogResults.to)
            {
                friendAddAppRequestsSent.Add(fbId);
                recipientIds += "\"" + fbId.ToString() + "\",";
            }
            RefreshAddMeSection();

            // Add the appRequest to the response (note it's supposed to add on, not replace it) -- we want just the first requestId
            if (!string.IsNullOrEmpty(recipientIds))
            {
                string postRequestIdMessage = "[{\"command\":\"TrackFriendsInvited\",\"id\":\"" + playerProfileData.PrimaryUserId + "\",\"requestId\":\"" + fbAppRequestsDialogResults.request + "\",\"friends\":[" + recipientIds.TrimEnd(',') + "]}]";
                StartCoroutine(PostInvitedFriends(postRequestIdMessage, false, fbAppRequestsDialogResults.to.Length));
            }
        }
        else if (fbAppRequestsDialogResults != null && fbAppRequestsDialogResults.post_id != null)
        {
            //OT-9055: Only posting the id will avoid issues with received feed posts appearing to be directed to a specific friend rather than a list of friends.
            string postRequestIdMessage = "[{\"command\":\"TrackFriendsInvited\",\"id\":\"" + playerProfileData.PrimaryUserId + "\",\"postId\":\"" + fbAppRequestsDialogResults.post_id + "\"}]";
            StartCoroutine(PostInvitedFriends(postRequestIdMessage, true, 0));
        }
    }
    
    private IEnumerator PostInvitedFriends(string msg, bool feedPost, int invitedFriends)
    {

        WWW request = playerProfileData.WWWPostSignedJson(msg, true);
        yield return request;
        if (request.error != null)
        {
            Debug.Log("[WWW] request error: " + request.error);
            NetworkManager.Instance.ShowDialog_WWWRequestFailed("PostInvitedFriends " + request.error);
        }
        else
        {
            if (OOB.environment != OOB.Environment.PROD) Debug.Log("[WWW] returned data" + request.text);

            JsonFx.Json.JsonReader reader = new JsonFx.Json.JsonReader(request.text);
            
            ResponseArray responseArray = null;
            try {
                responseArray = (ResponseArray)reader.Deserialize(typeof(ResponseArray));
            }
            catch(Exception ex) {
                Logger.AddMessage("PlayerList.PostInvitedFriends deserialize exception " + ex.ToString(), 
                                  Logger_Message.ePriority.HIGH, 
                                  Logger_Message.eRemoteLog.YES);
            }
            if (responseArray != null)
            {
                foreach (Response response in responseArray.responses)
                {
                    if (response.TrackFriendsInvited != null)
                    {
                        int numRewards = response.TrackFriendsInvited.numRewards;
                        if (numRewards > 0 && response.TrackFriendsInvited.rewardId > 0)
                        {
                            Upgrade rewardUpgradeType = playerProfileData.GetUpgrade(response.TrackFriendsInvited.rewardId);
                            for (int i = 0; i < numRewards; i++)
                            {
                                playerProfileData.RewardUpgrade(rewardUpgradeType);
                            }
                            OOB.BroadcastAll("UpdateTicketCount");
                        }
                        print("invitedFriends: " + invitedFriends + " numRewards: " + numRewards + (feedPost ? " feedPost" : string.Empty));
                        // Only show dialog for direct message invites
                        if (invitedFriends > numRewards && !feedPost)
                        {
                            UnityEngine.Object resource = SystemAssets.Load("UI/Common/garsavelUIPopup");
                            if (resource != null)
                            {
                                GameObject popup = Instantiate(resource, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                                popup.name = "garsavelUIPopup";
                                oobUIPopup popupBox = popup.GetComponent<oobUIPopup>();
                                popupBox.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
                                string dialogTitle = Language.Get("DLG_TITLE_INVITE_MAX_REWARD");
                                popupBox.SetTitle(dialogTitle);
                                popupBox.SetTextFromKey("DLG_BODY_INVITE_MAX_REWARD");
                                popupBox.SetButton1LabelFromKey("DLG_BUTTON_OK");
                                popupBox.SetButton1Action(popupBox.CloseBox);                        
                            }
                        }
                        // Show feed post dialog whenever feed post invites are complete. OT-9055
                        // Feed post currently is only way to invite friends when all friends have been invited once by direct message invites
                        else if (numRewards == 0 && feedPost)
                        {
                            UnityEngine.Object resource = SystemAssets.Load("UI/Common/garsavelUIPopup");
                            if (resource != null)
                            {
                                GameObject popup = Instantiate(resource, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                                popup.name = "garsavelUIPopup";
                                oobUIPopup popupBox = popup.GetComponent<oobUIPopup>();
                                popupBox.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
                                string dialogTitle = Language.Get("DLG_TITLE_INVITE_FRIENDS_MAX_REWARD");
                                popupBox.SetTitle(dialogTitle);
                                popupBox.SetTextFromKey("DLG_BODY_INVITE_FRIENDS_MAX_REWARD");
                                popupBox.SetButton1LabelFromKey("DLG_BUTTON_OK");
                                popupBox.SetButton1Action(popupBox.CloseBox);                        
                            }                       
                        }
                    }
                }
            }
        }
    }
    
    private void LateUpdate() 
    {
        // use the current set button color
        oobUIPopup.OverrideBlockerColor(backgroundBlocker);
    }
    
    private void MailButtonClicked()
    {
        playerProfileData.Analytics.PlayerAction("PlayerList", "Compose Email");
        iOSEmail.PresentMailComposer( Language.Get("email_subject"), Language.Get("email_body") );
    }
    
    private void FacebookButtonClicked()
    {
        OobFacebookManager facebookManager = playerProfileData.GetComponent<OobFacebookManager>();
        if (facebookManager != null) {
            if (!facebookManager.IsSessionValid()) {
                facebookManager.StartLogin();
            } else {
                facebookManager.PostBlanketInvite();       
            }
        }
    }
    public enum UIMode
    {
        NORMAL,
        VIRAL, // For the viral paywall
        ACCEPTED_REQUESTS, // For my Accepted Cre requests
        RECIEVED_REQUESTS, // For recieved Crew requests
    }
    public class FriendsInviteResponse
    {
        public int numRewards = 0;
        public int rewardId = 0;
    }

    private class Response
    {
        // response data
        public FriendsInviteResponse TrackFriendsInvited = null;
    }

    private class ResponseArray
    {
        public Response[] responses = null;
        public ResponseError error = null;
    }
}
