/*
 * Builds the friends tab of a player list as a scroll list of proxy panels, using coroutines. A
 * friends-changed event from the profile data only sets a flag, and Update turns that flag into a
 * PopulateAndBringIn run. That run may first wait for a presence request behind a message panel,
 * then calls RefreshList while the scroll list is hidden. RefreshList rebuilds only when a rebuild
 * is needed, adding the cached sorted ids first, then the remaining app friends, then the
 * remaining public or Steam friends. isListPopulating keeps runs from overlapping, and OnDisable
 * resets it if the tab closes during a run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PlayerListTabFriends : PlayerListTab
{
    /// <summary>
    /// Passed to every created proxy panel through SetPool.
    /// </summary>
    public List<PlayerPanel> playerPanelPool;
    public Object playerPanelResource;
    /// <summary>
    /// Instantiated once for each friend row in CreateScrollListItem_Friend.
    /// </summary>
    public Object proxyPlayerPanelResource;

    /// <summary>
    /// Set only after a rebuild that had both friend lists, which lets RefreshList skip later
    /// rebuilds; OnDisable clears it when a run is cut short.
    /// </summary>
    bool listPopulated = false;
    /// <summary>
    /// True from the start to the end of PopulateAndBringIn; it rejects re-entry and stops Update
    /// from starting another run.
    /// </summary>
    bool isListPopulating = false;

    /// <summary>
    /// Cleared only inside RefreshList's rebuild branch, so while it stays set, Update keeps
    /// starting new runs.
    /// </summary>
    bool appFriendsChanged = false;

    /// <summary>
    /// Last user ids seen by RefreshList; they start null, so the first refresh with non-null
    /// profile ids forces a rebuild.
    /// </summary>
    string primaryUserId;
    string secondaryUserId;

    /// <summary>
    /// Subscribes here and unsubscribes in OnDestroy; both check playerProfileData the same way, so
    /// the pair stays balanced.
    /// </summary>
    protected void Awake()
    {
        if(playerProfileData)
        {
            playerProfileData.AppFriendsChanged += OnAppFriendsChanged;
        }
    }

    protected void OnDestroy()
    {
        if(playerProfileData)
        {
            playerProfileData.AppFriendsChanged -= OnAppFriendsChanged;
        }
    }

    /// <summary>
    /// Only sets the flag; the actual repopulate is deferred to the next Update.
    /// </summary>
    protected void OnAppFriendsChanged()
    {
        Logger.AddMessage("App Friends Have Changed!!!!!");
        appFriendsChanged = true;
    }

    protected void Update()
    {
        // Checking isListPopulating here avoids starting a coroutine that PopulateAndBringIn would
        // reject at once.
        if(appFriendsChanged && !isListPopulating)
        {
            StartCoroutine(PopulateAndBringIn(PlayerListTab.RequestPresenceUpdate.YES));
        }

        base.Update();
    }

    public override IEnumerator PopulateAndBringIn(PlayerListTab.RequestPresenceUpdate doPresenceRequest)
    {
        // A second call during a run exits at once, so only one run ever builds panels at a time.
        if (isListPopulating)
        {
            Debug.Log("Ignoring PopulateAndBringIn call because we're already populating the list");
            yield break;
        }
        isListPopulating = true;

        // Steam friends are set up before any presence request or list refresh reads the friend
        // data.
        if (PlayerProfileData.steam)
        {
            SteamFriends.Init(playerProfileData);
        }

        LogTime("BEGIN PlayerListTabFriends.PopulateAndBringIn");

        // Hides the list while it is cleared and rebuilt, so a partial list is never shown.
        if(scrollList != null)
        {
            scrollList.gameObject.SetActive(false);
        }
        
        // Only the YES path shows the waiting message and waits for DoRequestFriendStatus to
        // finish before the refresh.
        if (doPresenceRequest == RequestPresenceUpdate.YES)
        {
            messageTxt.Text = "DLG_BODY_WAITING_FOR_PLAYERS";
            messagePanel.BringIn();

            LogTime("BEGIN PlayerListTabFriends.DoRequestFriendStatus");
            yield return StartCoroutine(DoRequestFriendStatus());
            LogTime("END PlayerListTabFriends.DoRequestFriendStatus");

            messagePanel.Dismiss();
        }

        LogTime("BEGIN PlayerListTabFriends.RefreshFriendsList");
        // Passing false means a rebuild happens only if another condition in RefreshList calls for
        // it.
        yield return StartCoroutine(RefreshList(false));
        LogTime("END PlayerListTabFriends.RefreshFriendsList");

        if (scrollList != null)
        {
            scrollList.gameObject.SetActive(true);
        }

        LogTime("END PlayerListTabFriends.PopulateAndBringIn");

        // If the coroutine stops before reaching this line, the flag is reset by OnDisable
        // instead.
        isListPopulating = false;
    }

    protected override IEnumerator RefreshList(bool forceRebuildList)
    {
        if (playerProfileData == null)
        {
            Debug.LogWarning("PlayerProfileData doesn't exist -- can't refresh player list (may be normal if not launching through garage scene)");
            yield break;
        }

        // List hasn't been initialized yet (does NOT mean no friends, just that the Scroll List hasn't been hooked up yet)
        if (scrollList == null)
            yield break;

        Camera unityCamera = oobUICamera.Instance.camera;
        // Panels are parented to the Mover child of the scroll list.
        Transform parentTransform = scrollList.transform.FindChild("Mover").transform;

        // Example: the stored id is "A" and the profile now has "B", so the stored id becomes "B"
        // and the list is rebuilt.
        if (primaryUserId != playerProfileData.PrimaryUserId)
        {
            Logger.AddMessage("Force rebuild friends list becuase primary user id changed");
            primaryUserId = playerProfileData.PrimaryUserId;
            forceRebuildList = true;
        }
        if (secondaryUserId != playerProfileData.SecondaryUserId)
        {
            Logger.AddMessage("Force rebuild friends list becuase secondary user id changed");
            secondaryUserId = playerProfileData.SecondaryUserId;
            forceRebuildList = true;
        }

        PlayerFacebookFriendList appFriends = playerProfileData.facebookAppFriends;
        PlayerFacebookFriendList allFriends = playerProfileData.facebookAllFriends;

        // appFriendsChanged is tested here as well, so a pending friends change rebuilds even when
        // Update passed NO.
        if (!listPopulated || forceRebuildList || appFriendsChanged)  // only rebuild list if it doesn't already exist, or we're forcing a rebuild
        {
            appFriendsChanged = false;

            Debug.Log("Populating the Friends Scroll List");

            // The old items are removed before any check on the friend lists, so null lists leave
            // an empty list.
            ClearList();

            // If either list is null, listPopulated stays false and the next refresh tries the
            // rebuild again.
            if (appFriends != null && allFriends != null)
            {
                // Keep the cached sorted friend ids in sync and clear ids that no longer exist
                cachedSortedFriendIds.RemoveAll(friendId => !allFriends.ContainsKey(friendId));

                // Cached ids go in first and in cached order through scrollList.AddItem, while the
                // later groups use AddFriendToList.
                foreach (string friendId in cachedSortedFriendIds)
                {
                    PlayerFacebookFriend friendAll;
                    if (allFriends.TryGetValue(friendId, out friendAll))
                    {
                        GameObject playerPanel = CreateScrollListItem_Friend(friendAll, parentTransform, unityCamera);
                        scrollList.AddItem(playerPanel);
                    }
                }

                // Add all other friends to the bottom of the list

                float timeToCreateScrollListItems = 0f;
                float timeToAddFriendToList = 0f;
                float timeOverhead = 0f;
                float tStart = Time.realtimeSinceStartup;
                {
                    int numItems = 0;
                    foreach (PlayerFacebookFriend friend in appFriends)
                    {
                        {
                            // Ids already placed from the cache are skipped, so those friends are
                            // not added a second time.
                            if (!cachedSortedFriendIds.Contains(friend.facebookId))
                            {
                                // get the app friend from our superset of all friends
                                PlayerFacebookFriend friendAll;
                                // An app friend missing from allFriends gets no panel, and the
                                // panel is built from the allFriends entry, not from the app list
                                // entry.
                                if (!allFriends.TryGetValue(friend.facebookId, out friendAll))
                                    continue;
                                float t1 = Time.realtimeSinceStartup;
                                GameObject playerPanel = CreateScrollListItem_Friend(friendAll, parentTransform, unityCamera);
                                float t2 = Time.realtimeSinceStartup;
                                timeToCreateScrollListItems += t2 - t1;
                                AddFriendToList(playerPanel.GetComponent<PlayerPanelProxy>());
                                timeToAddFriendToList += Time.realtimeSinceStartup - t2;
                                ++numItems;
                            }
                        }
                    }
                    float timeTotal = Time.realtimeSinceStartup - tStart;
                    timeOverhead = timeTotal - (timeToCreateScrollListItems + timeToAddFriendToList);
                }

                timeToCreateScrollListItems = 0f;
                timeToAddFriendToList = 0f;
                timeOverhead = 0f;
                tStart = Time.realtimeSinceStartup;
                {
                    int numItems = 0;
                    foreach (PlayerFacebookFriend friend in allFriends)
                    {
                        // From the full list, only PUBLIC_FRIEND and STEAM sources are added after
                        // the app friends.
                        if (friend.source == PlayerFacebookFriend.FriendSource.PUBLIC_FRIEND || friend.source == PlayerFacebookFriend.FriendSource.STEAM)
                        {
                            if (!cachedSortedFriendIds.Contains(friend.facebookId))
                            {
                                float t1 = Time.realtimeSinceStartup;
                                GameObject playerPanel = CreateScrollListItem_Friend(friend, parentTransform, unityCamera);
                                float t2 = Time.realtimeSinceStartup;
                                timeToCreateScrollListItems += t2 - t1;
                                AddFriendToList(playerPanel.GetComponent<PlayerPanelProxy>());
                                timeToAddFriendToList += Time.realtimeSinceStartup - t2;
                                ++numItems;
                            }
                        }
                    }
                    float timeTotal = Time.realtimeSinceStartup - tStart;
                    timeOverhead = timeTotal - (timeToCreateScrollListItems + timeToAddFriendToList);
                }

                listPopulated = true;
            }

            // Runs after every rebuild attempt, including one where the friend lists were null.
            PrintScrollList();
        }
    }

    private void OnDisable()
    {
        // The checks run only when a populate was in progress. Clearing listPopulated makes the
        // next RefreshList rebuild, and the message panel is dismissed because the run can no
        // longer dismiss it.
        if(isListPopulating)
        {
            Logger.AddMessage("Tab closed mid-populate! Will need to repopulate next time.");
            isListPopulating = false;
            listPopulated = false;
            messagePanel.Dismiss();
        }
    }

    private void onPlayerDataChanged(OnPlayerDataChangedParams dataChangedParams)
    {
        if (dataChangedParams.friendslistChanged)
        {
            // Passes true, so the list is rebuilt whatever the stored ids and flags say.
            StartCoroutine(RefreshList(true));
        }
    }
    /// <summary>
    /// Creates one panel at the origin and names it after the friend. It sets the UI camera on all
    /// its children and fills in the proxy's friend, online status, crew flag and pool; the caller
    /// adds the panel to the list.
    /// </summary>
    private GameObject CreateScrollListItem_Friend(PlayerFacebookFriend friend, Transform parentTransform, Camera uiCamera)
    {
        GameObject playerPanel = Instantiate(proxyPlayerPanelResource, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        playerPanel.name = friend.name;
        playerPanel.transform.parent = parentTransform; // PlayerListTab->ScrollList->Mover
        OOB.SetCameraToAllChildren(playerPanel, uiCamera);

        PlayerPanelProxy proxy = playerPanel.GetComponent<PlayerPanelProxy>();
        proxy.friend = friend;
        proxy.RefreshOnlineStatus();
        // Crew membership is looked up by the friend's facebookId in the profile's crew table.
        proxy.isCrewMember = playerProfileData.facebookCrew.ContainsKey(friend.facebookId);
        proxy.SetPool(playerPanelPool);
        return playerPanel;
    }
}
