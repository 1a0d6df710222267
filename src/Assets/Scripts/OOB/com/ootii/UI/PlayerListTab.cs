/*
 * Abstract base for the player list tabs: each tab keeps a UIScrollList of PlayerPanelProxy rows,
 * with friend rows starting at baseFriendIndex, online friends first and offline friends after
 * them. Subclasses implement RefreshList and PopulateAndBringIn, and can call
 * DoRequestFriendStatus first, which fetches presence from the server and stores it through
 * PlayerProfileData.SetFriendPresence. AddFriendToList and SortFriendInList keep
 * cachedSortedFriendIds in the same order as the friend rows, with its indexes relative to
 * baseFriendIndex. Each frame, Update refreshes every friend row's online status and calls
 * SortFriendInList when a status flips. RemoteRacerJoined and RacerLeft update a matching panel's
 * state during a friends match.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using JsonFx.Json;

/// <summary>
/// Base class for each tab of the player list. The base class holds functionality that is general to any tab.
/// </summary>
public abstract class PlayerListTab : MonoBehaviour
{
	/// <summary>
	/// Passed to PopulateAndBringIn; in the crew tab YES runs DoRequestFriendStatus before the list
	/// is refreshed, while NO reuses the presence already stored in PlayerProfileData.
	/// </summary>
	public enum RequestPresenceUpdate
	{
		NO,
		YES
	}

    public UIScrollList scrollList;
    public UIButton tabButton;
    public SpriteText messageTxt;
    public UIPanel messagePanel;
    
    /// <summary>
    /// Scroll-list index of the first friend row; rows before it sit outside the online/offline
    /// segments. Positions in cachedSortedFriendIds are offset by this value when inserting into
    /// scrollList.
    /// </summary>
    protected int baseFriendIndex = 0;
    
    // the sorted order of 'playerFriends'. Need to remember this order when removing items from a PlayerScrollList.
    protected List<string> cachedSortedFriendIds = new List<string>(50);
    
    // reference to the base tab, which will let us access the full list of friends
    public PlayerListTabbed tabContainer;

    #region Abstract Functions

    /// <summary>
    /// Coroutine that fills scrollList; forceRebuildList asks for a full rebuild even when the
    /// cached list looks current.
    /// </summary>
    protected abstract IEnumerator RefreshList(bool forceRebuildList);
    /// <summary>
    /// Coroutine that prepares the tab for display and ends once the list is populated.
    /// </summary>
    public abstract IEnumerator PopulateAndBringIn(RequestPresenceUpdate doPresenceRequest);

    #endregion

    #region Shorthand Accessors - Sources of Player Data

    private PlayerProfileData _playerProfileData = null;
    protected PlayerProfileData playerProfileData
    {
        get
        {
            // Lazy lookup: while no "PlayerProfileData" GameObject exists the property returns
            // null, and it searches the scene again on the next access.
            if (_playerProfileData == null)
            {
                GameObject playerProfileDataHolder = GameObject.Find("PlayerProfileData");
                if (playerProfileDataHolder)
                {
                    _playerProfileData = playerProfileDataHolder.GetComponent<PlayerProfileData>();
                }
            }
            return _playerProfileData;
        }
    }

    #endregion

    #region Networking functions

    /// <summary>
    /// Coroutine that posts a signed GetFriendsPresence command and waits on it. On a transport
    /// error it logs and stops without touching stored presence. Otherwise every friend in
    /// facebookAppFriends gets SetFriendPresence, with null when the response could not be parsed
    /// or held no entry for that friend.
    /// </summary>
    protected IEnumerator DoRequestFriendStatus()
    {
        string friendIds = playerProfileData.GetFacebookFriendsToString(true);
        string queryString = "[{\"command\":\"GetFriendsPresence\",\"id\" : \"" + playerProfileData.PrimaryUserId + "\",\"friends\":\"" + friendIds + "\"}]";
        WWW request = playerProfileData.WWWPostSignedJson(queryString, true);
        // Polls once per frame; it stops as soon as either the request completes or an error is
        // reported.
        while (!request.isDone && request.error == null)
        {
                yield return null;
        }
        
        if (request.error != null)
        {
            Debug.LogError("[WWW] error fetching friend status: " + request.error);
            request.Dispose();
            request = null;
            yield break;

        }
        else
        {
            Debug.Log("[WWW] request success");
            if (OOB.environment != OOB.Environment.PROD)
            {
                // The raw response body is logged only outside the PROD environment.
                Debug.Log("[WWW] returned data" + request.text);
            }

            var reader = new JsonReader(request.text);
            // The reader has already taken the response text, so the request can be disposed
            // before parsing.
            request.Dispose();
            request = null;
            
            PlayerFacebookFriend.ResponseArrayForPresence responseData = null;
            try
            {
                responseData = reader.Deserialize<PlayerFacebookFriend.ResponseArrayForPresence>();
            }
            catch (System.Exception e)
            {
                // responseData stays null here, so the check below leaves presenceArray null and
                // every friend's presence is set to null.
                Logger.AddMessage("RequestFriendStatus deserialize exception " + e.ToString(), Logger_Message.ePriority.HIGH, Logger_Message.eRemoteLog.YES);
            }
            
            PlayerFacebookFriend.FriendPresenceResponse[] presenceArray = null;
            // Each link of the response chain is checked in turn; any missing part, or a non-null
            // error, leaves presenceArray null.
            if (responseData != null && responseData.error == null && responseData.responses != null && responseData.responses.Length > 0 && responseData.responses[0] != null && responseData.responses[0].FriendsPresence != null)
            {
                presenceArray = responseData.responses[0].FriendsPresence.presences;
            }
            
            foreach (PlayerFacebookFriend friend in playerProfileData.facebookAppFriends)
            {
                PlayerFacebookFriend.FriendPresenceResponse presenceResponse = null;
                
                if (presenceArray != null)
                {
                    // Linear search for each friend, and the first presence whose userId matches
                    // wins.
                    foreach (PlayerFacebookFriend.FriendPresenceResponse p in presenceArray)
                    {
                        if (p.userId == friend.facebookId)
                        {
                            presenceResponse = p;
                            break;
                        }
                    }
                }

                playerProfileData.SetFriendPresence(friend.facebookId, presenceResponse);
            }
        }        
    }


    #endregion
    
    #region Common list functions

    /// <summary>
    /// Finds the first active item; if it has an item above it, scrolls to that item in 0.5s.
    /// Example: items 0–2 inactive, item 3 active → ScrollToItem(2). If item 0 is active or no item
    /// is active, it scrolls to the top in 0.25s, unless it is already there.
    /// </summary>
    public void PageUp()
    {
        // return to top of list
        bool scrollToTop = true;
        for (int i = 0; i < scrollList.Count; ++i)
        {
            var currentItem = scrollList.GetItem(i);
            if (currentItem != null && currentItem.gameObject.active)
            {
                if (i - 1 >= 0)
                {
                    scrollToTop = false;
                    scrollList.ScrollToItem(i-1, .5f);
                }
                break;
            }
        }
        if (scrollToTop && scrollList.ScrollPosition > 0)
        {
            scrollList.ScrollToItem(0, .25f);
        }
    }

    /// <summary>
    /// Finds the first inactive item that comes after an active one and scrolls to it. Example:
    /// items 0–4 active, item 5 inactive → scrolls to item 5. If none is found, it jumps to the
    /// last item in 0.25s unless ScrollPosition is already 1.
    /// </summary>
    public void PageDown()
    {
        // go to bottom of list
        bool scrollToVisibleElement = false;
        bool scrollToBottom = true;
        for (int i = 0; i < scrollList.Count; ++i)
        {
            var currentItem = scrollList.GetItem(i);
            if (currentItem != null)
            {
                if (scrollToVisibleElement)
                {
                    if (!currentItem.gameObject.active)
                    {
                        scrollList.ScrollToItem(currentItem, .5f);
                        scrollToBottom = false;
                        break;
                    }
                }
                else if (currentItem.gameObject.active)
                    scrollToVisibleElement = true;
            }
        }
        
        if (scrollToBottom && scrollList.Count > 0 && scrollList.ScrollPosition < 1)
        {
            scrollList.ScrollToItem(scrollList.Count - 1, .25f);
        }
    }

    #endregion

    #region Scroll List Sorting
    
    protected void LogTime(string label)
    {
        Logger.AddMessage(label, Logger_Message.eRemoteLog.NO);
    }
    
    /// <summary>
    /// Used only in a friends match. racerObj must be a Racer, or the cast throws. Searches panels
    /// including inactive ones, and marks the first panel whose facebookId equals the racer's
    /// PlatformUid as in the current game.
    /// </summary>
    protected void RemoteRacerJoined(object racerObj)
    {
        if (NetworkManager.Instance.matchType == NetworkManager.eMatchType.FriendsMatch)
        {
            Racer racer = (Racer)racerObj;
            PlayerPanelProxy[] playerPanels = scrollList.GetComponentsInChildren<PlayerPanelProxy>(true);
            foreach (PlayerPanelProxy playerPanel in playerPanels)
            {
                if (playerPanel.friend == null) continue;

                if (playerPanel.friend.facebookId == racer.networkId.PlatformUid)
                {
                    playerPanel.friend.session = NetworkManager.Instance.currentGameName;
                    playerPanel.playerState = PlayerPanelBase.PlayerState.ONLINE_IN_MATCH;
                    break;
                }   
            }
        }
    }
    
    /// <summary>
    /// Reverses RemoteRacerJoined: clears the matching friend's session and sets the panel back to
    /// ONLINE_INVITABLE.
    /// </summary>
    protected void RacerLeft(object racerObj)
    {
        if (NetworkManager.Instance.matchType == NetworkManager.eMatchType.FriendsMatch)
        {
            Racer racer = (Racer)racerObj;
            PlayerPanelProxy[] playerPanels = scrollList.GetComponentsInChildren<PlayerPanelProxy>(true);
            foreach (PlayerPanelProxy playerPanel in playerPanels)
            {
                if (playerPanel.friend == null) continue;

                if (playerPanel.friend.facebookId == racer.networkId.PlatformUid)
                {
                    playerPanel.friend.session = string.Empty;
                    playerPanel.playerState = PlayerPanelBase.PlayerState.ONLINE_INVITABLE;
                    break;
                }   
            }
        }
    }

    /// <summary>
    /// Empties the whole scroll list. Rows without a PlayerPanelProxy, such as text rows, are
    /// cleared without any pool handling.
    /// </summary>
    protected void ClearList()
    {
        // return all the player panels to their pools - don't destroy them and re-instantiate the resource 
        // in order to skip some layout and setup calls
        for (int i = 0; i < scrollList.Count; ++i)
        {
            IUIListObject item = scrollList.GetItem(i);
            if (item == null) continue;
            
            PlayerPanelProxy playerPanel = item.gameObject.GetComponent<PlayerPanelProxy>();
            if (playerPanel)
            {
                // Each real panel goes back to its pool before the proxy's pool is detached, so
                // the later ClearList does not handle the pooled panel.
                playerPanel.ReturnRealPlayerPanel(true);
                playerPanel.SetPool(null);
            }
        }

        scrollList.ClearList(true);
    }

    // diagnostic function to print the scroll list contents
    protected void PrintScrollList()
    {
        // Builds one line per row: "null!" for rows with no proxy, ADD_FRIEND_BUTTON for proxies
        // without a friend, and otherwise the name plus an ADD ME, ONLINE or OFFLINE tag.
        string str = string.Empty;
        for (int i = 0; i < scrollList.Count; ++i)
        {
            IUIListObject item = scrollList.GetItem(i);
            if (item == null) continue;
            PlayerPanelProxy playerPanel = item.gameObject.GetComponent<PlayerPanelProxy>();
            if (!string.IsNullOrEmpty(str)) str += "\n";
            if (playerPanel == null)
            {
                str += i.ToString() + ":" + "null!";
                continue;
            }
            if (playerPanel.friend == null)
            {
                str += i.ToString() + ":" + "ADD_FRIEND_BUTTON";
                continue;
            }

            if (playerPanel.playerState == PlayerPanelBase.PlayerState.ADD_FACEBOOK_FRIEND_SPECIFIC)
            {
                str += i.ToString() + ":" + playerPanel.friend.name + "(ADD ME!)";
            }
            else
            {
                str += i.ToString() + ":" + playerPanel.friend.name + (playerPanel.IsOnline() ? "(ONLINE)" : "(OFFLINE)");
            }
        }
        print("Friend Scroll List Contents:\n" + str);
    }

    // O(N)
    protected int GetScrollListIndex(PlayerPanelProxy playerPanel)
    {
        // Compares components by reference and returns -1 for a null panel or a panel not in the
        // list.
        if (playerPanel == null) return -1;
        
        for (int i = 0; i < scrollList.Count; ++i)
        {
            IUIListObject item = scrollList.GetItem(i);
            if (item == null) continue;
            PlayerPanelProxy candidatePanel = item.gameObject.GetComponent<PlayerPanelProxy>();
            if (playerPanel == candidatePanel)
            {
                return i;
            }
        }
        return -1;     
    }

    /// <summary>
    /// Searches child proxies, inactive ones included, rather than list items, and returns the
    /// first one whose friend has the same facebookId. friend must not be null.
    /// </summary>
    protected PlayerPanelProxy GetPlayerPanel(PlayerFacebookFriend friend)
    {
        var playerPanels = scrollList.GetComponentsInChildren<PlayerPanelProxy>(true);
        foreach (var playerPanel in playerPanels)
        {
            if (playerPanel == null || playerPanel.friend == null) continue;
            if (playerPanel.friend.facebookId == friend.facebookId) return playerPanel;
        }
        return null;
    }

    // O(N)
    private bool ScrollListContainsFriend(PlayerFacebookFriend friend)
    {
        for (int i = 0; i < scrollList.Count; ++i)
        {
            IUIListObject item = scrollList.GetItem(i);
            if (item == null) continue;
            PlayerPanelProxy playerPanel = item.gameObject.GetComponent<PlayerPanelProxy>();
            // Only rows in the ADD_FACEBOOK_FRIEND_SPECIFIC state count as a match.
            if (playerPanel == null || playerPanel.friend == null || playerPanel.playerState != PlayerPanelBase.PlayerState.ADD_FACEBOOK_FRIEND_SPECIFIC) continue;
            
            if (playerPanel.friend.facebookId == friend.facebookId)
            {
                return true;
            }
        }
        return false;
    }

    #region Scroll List Sorting API


    // appends an item to the end of the list if it is not online and inserts it at the beginning if it is
    protected void AddFriendToList(PlayerPanelProxy playerPanel)
    {
	    // Removing the row first makes a repeat call move the row instead of duplicating it.
	    // GetOnlineFriendCount is therefore taken without this panel.
	    UIListItemContainer listItem = playerPanel.GetComponent<UIListItemContainer>();

        // remove the item from the list if its there already
        scrollList.RemoveItem(listItem, false);
        cachedSortedFriendIds.RemoveAll((friendId) => { return playerPanel.friend.facebookId == friendId; });


        // Add-friend rows are appended after everything else and are not recorded in
        // cachedSortedFriendIds.
        if (playerPanel.playerState == PlayerPanelBase.PlayerState.ADD_FACEBOOK_FRIEND_SPECIFIC)
        {
            scrollList.AddItem(playerPanel.gameObject);
            return;
        }


        // Online rows go to the end of the online segment. Example: baseFriendIndex 0 and 3 online
        // rows → cached index 3, scroll index 3. Offline rows are appended at the end.
        if (playerPanel.IsOnline())
        {
            int onlineFriendCount = GetOnlineFriendCount();
            cachedSortedFriendIds.Insert(onlineFriendCount, playerPanel.friend.facebookId);
            scrollList.InsertItem(listItem, baseFriendIndex + onlineFriendCount);
        }
        else
        {
            cachedSortedFriendIds.Add(playerPanel.friend.facebookId);
            scrollList.AddItem(playerPanel.gameObject);
        }
    }

    // moves an item in the sorted scroll list between its offline and online segments.
    protected void SortFriendInList(PlayerPanelProxy playerPanel)
    {
        // Relies on online rows being contiguous from baseFriendIndex, so that the online count
        // marks where the offline segment begins.
        string strFriendName = playerPanel.friend.name + (playerPanel.IsOnline() ? "(ONLINE)" : "(OFFLINE)");
        print("SortFriendInList: " + strFriendName);
        PrintScrollList();
        int scrollListIdx = GetScrollListIndex(playerPanel);
        if (scrollListIdx < 0)
        {
            Debug.LogWarning("SortFriendInList was called but the friend is not in the list already. Calling AddFriendToList instead...");
            AddFriendToList(playerPanel);
        }
        else
        {
            // This count includes playerPanel itself when it is now online.
            int onlineFriendCount = GetOnlineFriendCount();
            int offlineSegmentIdx = baseFriendIndex + onlineFriendCount;
            // the friend is already in the correct section. no need to do anything.
            if (playerPanel.IsOnline() && scrollListIdx >= baseFriendIndex && scrollListIdx < offlineSegmentIdx)
            {
                print("SortFriendInList: " + strFriendName + " is already in the ONLINE section.");
            }
            else if (!playerPanel.IsOnline() && scrollListIdx >= offlineSegmentIdx)
            {
                print("SortFriendInList: " + strFriendName + " is already in the OFFLINE section.");
            }
            else
            {
                print("SortFriendInList: Removing " + strFriendName);

                // Removes the row from both the scroll list and the id cache, so that the reinsert
                // below keeps them aligned.
                UIListItemContainer listItem = playerPanel.GetComponent<UIListItemContainer>();
                scrollList.RemoveItem(listItem, false);
                cachedSortedFriendIds.Remove(playerPanel.friend.facebookId);

                // now insert the item at the end of the online segment
                if (playerPanel.IsOnline())
                    onlineFriendCount--;

                // Example for a friend who just came online: 3 online rows counted including
                // itself, so the count drops to 2 and it is placed after the other two. A friend
                // who went offline was not counted, so it lands at the count, the first offline
                // position.
                int insertionIndex = onlineFriendCount;
                print("SortFriendInList: Reinserting " + strFriendName + " onlineFriendCount=" + onlineFriendCount + " insertionIndex=" + insertionIndex);
                cachedSortedFriendIds.Insert(insertionIndex, playerPanel.friend.facebookId);
                scrollList.InsertItem(listItem, baseFriendIndex + insertionIndex);
                PrintScrollList();
            }
        }
        print("SortFriendInList: Done sorting " + strFriendName);
    }

    /// <summary>
    /// Counts every online proxy in the list regardless of position; callers treat the result as
    /// the length of the online segment.
    /// </summary>
    protected int GetOnlineFriendCount()
    {
        int onlineFriendCount = 0;
        for (int i = 0; i < scrollList.Count; ++i)
        {
            IUIListObject item = scrollList.GetItem(i);
            if (item == null) continue;
            PlayerPanelProxy player = item.gameObject.GetComponent<PlayerPanelProxy>();
            if (player != null && player.IsOnline())
            {
                ++onlineFriendCount;
            }
        }
        return onlineFriendCount;
    }
    
    #endregion
    
    #endregion

    #region Update, OnDisable, etc

    /// <summary>
    /// The reorder depends on this per-frame pass; rows are only re-sorted on the frame their
    /// status changes.
    /// </summary>
    protected void Update()
    {
        // for each of the items in the scroll list, check their online status.
        // if our cached status and their actual status are different,
        // then sort them in the scroll list (into either online or offline segments),
        // and also update our cached status.
        if (scrollList != null)
        {
            for (int i = 0; i < scrollList.Count; ++i)
            {
                IUIListObject item = scrollList.GetItem(i);
                if (item == null) continue;
                PlayerPanelProxy player = item.gameObject.GetComponent<PlayerPanelProxy>();
                // Rows with no friend (the add-friend button) and add-friend rows are skipped
                // because they sit outside the sorted segments.
                if (player != null && player.friend != null && player.playerState != PlayerPanelBase.PlayerState.ADD_FACEBOOK_FRIEND_SPECIFIC)
                {
                    // Holds the status from before the refresh, so a change can be detected.
                    bool playerNeedsSorting = player.IsOnline();
                    player.RefreshOnlineStatus();
                    if (playerNeedsSorting != player.IsOnline())
                    {
                        SortFriendInList(player);
                    }
                }
            }
        }
    }

    #endregion
}
