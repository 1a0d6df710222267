/*
 * Drives the paywall popup: Start counts the view, picks the cheapest invite-unlockable upgrade
 * and shows the main screen. From the main screen the player can buy the game, restore purchases
 * or switch to a friend-selection screen. On that screen, choosing friends enables the send
 * button, and sending records each invite on the player profile before going back. The state
 * property tracks which screen is showing, and QuitClicked and ReturnToMainScreen use it to choose
 * between going back and dismissing. Static factory methods build the paywall and the
 * purchase-complete popup from prefabs.
 */
using UnityEngine;
using System.Collections.Generic;


public class oobUIPaywall : MonoBehaviour
{
	private PlayerProfileData ppd;

	public GameObject mainScreen;
	public GameObject friendsScreen;
	
	public GameObject facebookButton;
	
	public PlayerList playerList;
	
	public UIButton sendInvitesButton;
	public SpriteText friendsTitle;
	
	private Upgrade nextUnlockable;

    private bool nextUnlockIsMultiple;

    protected STATE _state;

    protected enum STATE
    {
        MAIN_SCREEN,
        SELECTING_FRIENDS
    }

    /// <summary>
    /// The setter logs remotely only on a real change. _state starts at MAIN_SCREEN as the enum
    /// default, so the assignment in Start logs nothing on a fresh instance.
    /// </summary>
    protected STATE state
    {
        get { return _state; }
        set
        {
            if (_state != value)
            {
                Logger.AddMessage("paywall state changed: " + _state + " --> " + value, Logger_Message.eRemoteLog.YES);
                _state = value;
            }
        }
    }

    /// <summary>
    /// Filled through the out parameter in BuildListOfUnlockableRaces and substituted for {x} in
    /// the friends title.
    /// </summary>
    protected int numCrewNeeded;

    protected PlayerFacebookFriendList selectedFriends = new PlayerFacebookFriendList();
    private bool callbackRegistered = false;

    private bool facebookLoginCallbackRegistered = false;

    void Start()
    {
        state = STATE.MAIN_SCREEN;
        OOB.SetCameraToAllChildren(this.gameObject, oobUICamera.Instance.camera);
        GetComponent<EZScreenPlacement>().PositionOnScreenRecursively();

        Transform t = transform.Find("Debug_Purchase");
        if (t)
            DestroyImmediate(t.gameObject);

        // If no PlayerProfileData object exists, ppd and nextUnlockable stay null. Handlers such
        // as BuyGameClicked and SendInvitesCompleted assume ppd was found here.
        GameObject ppdObj = GameObject.Find("PlayerProfileData");
        if (ppdObj)
        {
            ppd = ppdObj.GetComponent<PlayerProfileData>();
            ppd.IncrementNumPaywallViews();

            BuildListOfUnlockableRaces();
        }

        friendsScreen.SetActive(false);
    }


    void BuyGameClicked()
    {
        ppd.BuyGamePressedFromPaywall();
    }


    /// <summary>
    /// Acts as a back button on the friends screen. Only on the main screen does it dismiss the
    /// panel.
    /// </summary>
    void QuitClicked()
    {
        if (state == STATE.SELECTING_FRIENDS)
        {
            state = STATE.MAIN_SCREEN;
            playerList.HideUI();
            mainScreen.SetActive(true);
            friendsScreen.SetActive(false);
        }
        else if (state == STATE.MAIN_SCREEN)
        {
            GetComponent<UIPanel>().Dismiss();
            // The delegate is added after Dismiss so the object is destroyed once the exit
            // transition finishes, not mid-animation.
            GetComponent<UIPanel>().AddTempTransitionDelegate(DestroyAfterTransition);
        }
    }

    void DestroyAfterTransition(UIPanelBase panel, EZTransition trans)
    {
        Destroy(gameObject);
    }

    void PurchaseCompleted()
    {
        Debug.Log("Game has been purchased : oobUIPaywall.cs");
        // Going through QuitClicked means a purchase finished while the friends screen is open
        // only returns to the main screen.
        QuitClicked();
    }


    void Debug_PurchaseClicked()
    {
        ppd.Debug_BuyGamePressed();
        QuitClicked();
    }

    static public void CreatePaywallPopup()
    {
        Object prefab;

        // Chooses the layout by width. For example, 2048 or 1024 loads the iPad4 prefab, 1136
        // loads iPhone5, and any other width falls back to iPhone4.
        if (Screen.currentResolution.width == 2048 || Screen.currentResolution.width == 1024)
            prefab = SystemAssets.Load("UI/Common/oobUIPayWallIpad4");
        else if (Screen.currentResolution.width == 1136)
            prefab = SystemAssets.Load("UI/Common/oobUIPayWallIphone5");
        else
            prefab = SystemAssets.Load("UI/Common/oobUIPayWallIphone4");

        GameObject obj = Instantiate(prefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        obj.name = "paywall";

        obj.GetComponent<UIPanel>().BringIn();

    }

    static public void CreatePurchaseCompletedPopup()
    {
        Object prefab = SystemAssets.Load("UI/Common/oobUIPopupFemale");
        GameObject obj = Instantiate(prefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        obj.name = "oobUIPurchaseComplete";

        oobUIPopup popup = obj.GetComponent<oobUIPopup>();
        popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, false);
        popup.SetButton1LabelFromKey("Continue");
        // The popup closes itself on click; nothing here keeps a reference to it.
        popup.closeWhenClicked = true;
        popup.SetTitleFromKey("PurchaseComplete_Title");
        popup.SetTextFromKey("PurchaseComplete_Text");

    }


    void RestoreInAppPurchases()
    {
        Debug.Log("In RestoreInAppPurchases");
        ppd.GivePlayerFullGame(true);
        QuitClicked();
    }

    void FacebookButtonClicked()
    {
    }

    void ShowInviteFriendsForFreeRaces()
    {
        // Each visit starts with an empty selection and the send button disabled.
        state = STATE.SELECTING_FRIENDS;
        mainScreen.SetActive(false);
        friendsScreen.SetActive(true);

        selectedFriends.Clear();
        selectedFriends.Initialized = true;

        // A null upgrade blanks the title, and RACE_V2 picks the plural or singular key.
        // REWARD_ONESHOT builds the key from the upgrade's name. Any other type leaves the
        // previous text. With numCrewNeeded = 3, {x} becomes "3".
        if (nextUnlockable == null)
        {
            friendsTitle.TextRaw = string.Empty;

        }
        else if (nextUnlockable.type == eUpgradeType.RACE_V2)
        {
            if (nextUnlockIsMultiple)
                friendsTitle.TextRaw = Language.Get("paywall_invite_header_races").Replace("{x}", numCrewNeeded.ToString());
            else
                friendsTitle.TextRaw = Language.Get("paywall_invite_header_race").Replace("{x}", numCrewNeeded.ToString());
        }
        else if (nextUnlockable.type == eUpgradeType.REWARD_ONESHOT)
        {
            friendsTitle.TextRaw = Language.Get("paywall_invite_header_" + nextUnlockable.name).Replace("{x}", numCrewNeeded.ToString());
        }

        sendInvitesButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);

        playerList.ShowUI(null);


    }

    void PlayerListFriendSelected(object obj)
    {
        // A null obj passes the cast and is ignored, while an object of another type throws
        // InvalidCastException here.
        PlayerFacebookFriend friend = (PlayerFacebookFriend)obj;

        if (friend != null)
        {
            selectedFriends.AddEntry(friend);
            Debug.Log("There are " + selectedFriends.Count + " friends selected.");
            sendInvitesButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
        }

    }

    void PlayerListFriendUnselected(object obj)
    {
        PlayerFacebookFriend friend = (PlayerFacebookFriend)obj;

        if (friend != null)
        {
            selectedFriends.RemoveEntry(friend);
            Debug.Log("A friend was unselected. There are " + selectedFriends.Count + " friends selected.");
            // The button is disabled only when the count reaches zero, so unselecting one of two
            // friends keeps it enabled.
            if (selectedFriends.Count == 0)
                sendInvitesButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
        }
    }

    void SendInvitesClicked()
    {
        // In this code, sending consists of recording each selected friend's id on the profile.
        SendInvitesCompleted();
    }

    protected void SendInvitesCompleted()
    {
        foreach (PlayerFacebookFriend friend in selectedFriends)
        {
            if (friend == null)
            {
                continue;
            }
            Logger.AddMessage("FB invite sent to: " + friend.name + " (" + friend.facebookId + ")", Logger_Message.eRemoteLog.YES);
            ppd.AddPaywallFriendInvited(friend.facebookId);
        }
        ReturnToMainScreen();
    }

    /// <summary>
    /// Unity calls this on pause. On the main screen, ReturnToMainScreen does nothing.
    /// </summary>
    protected void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            ReturnToMainScreen();
        }
    }

    protected void ReturnToMainScreen()
    {
        if (state == STATE.SELECTING_FRIENDS)
        {
            playerList.HideUI();
            friendsScreen.SetActive(false);
            state = STATE.MAIN_SCREEN;
            mainScreen.SetActive(true);
        }
    }

    protected void BuildListOfUnlockableRaces()
    {
        // A null crew list counts as 0. numMaxCrew is at least numCrewMissing; for example, a crew
        // of 2 with CountMostCrewMembers returning 5 gives 5.
        int numCrewMissing = ppd.facebookCrew == null ? 0 : ppd.facebookCrew.Count;
        int numMaxCrew = Mathf.Max(numCrewMissing, ppd.CountMostCrewMembers());

        List<Upgrade> unlockableUpgrades = ppd.BuildListOfInviteUnlockableUpgrades(numCrewMissing, numMaxCrew, out numCrewNeeded);

        if (unlockableUpgrades == null || unlockableUpgrades.Count == 0)
        {
            nextUnlockable = null;
            facebookButton.SetActive(false);
        }
        else
        {
            nextUnlockIsMultiple = false;

            // Keeps the lowest inviteCost and flags a tie with it. Costs 5, 3, 3 select the first
            // 3 with the flag set. Costs 3, 3, 2 select 2 with the flag cleared, and a higher cost
            // later changes nothing.
            foreach (Upgrade u in unlockableUpgrades)
            {
                if (nextUnlockable == null)
                {
                    nextUnlockable = u;
                    continue;
                }

                if (u.inviteCost < nextUnlockable.inviteCost)
                {
                    nextUnlockable = u;
                    nextUnlockIsMultiple = false;
                    continue;
                }

                if (u.inviteCost == nextUnlockable.inviteCost)
                {
                    nextUnlockIsMultiple = true;
                    continue;
                }
            }
        }


    }
}
