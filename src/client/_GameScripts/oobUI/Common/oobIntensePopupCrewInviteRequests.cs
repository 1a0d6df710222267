/*
 * Shows a panel of friends who sent crew invite requests and preselects them all. On accept it
 * removes each selected friend's Facebook app requests from the profile and passes each one to the
 * Facebook manager for deletion. Both accept and quit close the panel, clear the pending request
 * list and then call doneDelegate.
 */
using UnityEngine;

public class oobUICrewInviteRequests : MonoBehaviour
{

    public PlayerList playerList;
    public UIButton sendInvitesButton;
    public SpriteText friendsTitle;

    private bool callbackRegistered = false;

    private PlayerProfileData ppd;


    protected PlayerFacebookFriendList selectedFriends = new PlayerFacebookFriendList();

    public delegate void ButtonDelegate();

    /// <summary>
    /// Callers set this; only this class and subclasses can read it, and it runs after the panel
    /// has closed.
    /// </summary>
    public ButtonDelegate doneDelegate
    {
        protected get;
        set;
    }

    private void Awake()
    {
        // ppd stays null if no PlayerProfileData object exists, and every later method uses it
        // without a check.
        GameObject gameObject = GameObject.Find("PlayerProfileData");
        if (gameObject)
        {
            ppd = gameObject.GetComponent<PlayerProfileData>();
        }
    }

    public void BringIn()
    {
        // Order matters: the selection is cleared and the send button disabled before each pending
        // requester is added, so the button ends up enabled only if at least one friend was
        // selected.
        selectedFriends.Clear();
        
        this.GetComponent<UIPanel>().BringIn();

        sendInvitesButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
        playerList.ShowUI(null);
        foreach (PlayerFacebookFriend f in ppd.crewInviteRequestFriends)
        {
            PlayerListFriendSelected(f);
        }

        selectedFriends.Initialized = true;
    }

    public void Dismiss()
    {
        playerList.HideUI();
        GetComponent<UIPanel>().Dismiss();
    }

    protected void QuitClicked()
    {
        ContinueClicked();
    }

    protected void ContinueClicked()
    {
        Dismiss();

        // Pending requests are cleared on both quit and accept, before the done callback runs.
        ppd.crewInviteRequestFriends.Clear();

        if (doneDelegate != null)
        {
            doneDelegate();
        }
    }

    private void PlayerListFriendSelected(object obj)
    {
        PlayerFacebookFriend friend = (PlayerFacebookFriend)obj;
        if (friend != null)
        {
            selectedFriends.AddEntry(friend);

            if (selectedFriends.Count > 0)
            {
                sendInvitesButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
            }
            else
            {
                sendInvitesButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
            }
        }
    }

    private void PlayerListFriendUnselected(object obj)
    {
        PlayerFacebookFriend friend = (PlayerFacebookFriend)obj;

        if (friend != null)
        {
            selectedFriends.RemoveEntry(friend);

            if (selectedFriends.Count > 0)
            {
                sendInvitesButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
            }
            else
            {
                sendInvitesButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
            }
        }
    }

    private void SendInvitesClicked()
    {
        SendInvitesCompleted();
    }

    protected void SendInvitesCompleted()
    {
        // For each selected friend, every app request from that friend's id is dropped from the
        // profile list; the predicate also deletes each match through the Facebook manager.
        foreach (PlayerFacebookFriend friend in selectedFriends)
        {
            if (friend == null)
            {
                continue;
            }
            Logger.AddMessage("FB invite accept to: " + friend.name + " (" + friend.facebookId + ")",
                              Logger_Message.eRemoteLog.YES);
            
            ppd.facebookAppRequests.RemoveAll((FacebookAppRequest req) =>
                                              {return DeleteRequestIfFromIdMatches(req, friend.facebookId);});
        }

        ContinueClicked();
    }

    bool DeleteRequestIfFromIdMatches(FacebookAppRequest req, string friendFacebookId)
    {
        // fromId must be non-null here; a match is handed to DeleteAppRequest when the profile
        // object has a manager, and is returned true so RemoveAll drops it from the list.
        bool removeReq = req.fromId.Equals(friendFacebookId);
        if (removeReq)
        {
            OobFacebookManager fbm = ppd.GetComponent<OobFacebookManager>();
            if (fbm != null)
            {
                fbm.DeleteAppRequest(req);
            }
        }

        return removeReq;
    }
  }
