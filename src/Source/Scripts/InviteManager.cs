using UnityEngine;
using System;
using System.Collections.Generic;

public class InviteManager: MonoBehaviour {

    // how long to display invite before automatically deleting it, in seconds
    const double MAX_SECONDS_TO_SHOW_INVITE = 6;
    const double MAX_SECONDS_TO_SHOW_INVITE_IN_RACE = 10;

    // how long to show the invite before we "minimize it", in seconds
    const double INVITE_MINIMIZE_DELAY_SECONDS = 2.5;

    // how long to let an invite sit in the invite queue before deleting it
    const double MAX_SECONDS_TO_QUEUE_INVITE = 60;

    // maximum number of invites that can be queued before we start ignoring new invites
    const int INVITE_QUEUE_CAPACITY = 5;

    int iTimeShownOnDialog = -1;

    public struct InviteInfo 
    {
        public PlayerFacebookFriend inviter;
        public string gameName;
        public double timestamp;
        public int ticketCost;
    }
    InviteInfo invite = new InviteInfo();
    List<InviteInfo> inviteQueue;

    oobUIInviteOverlay overlay;

    protected bool inRace = false;
    protected bool joiningMatch = false;

    public void AddInvite(PlayerFacebookFriend inviter, string gameName, int ticketCost = 5)
    {
        if (!NetworkManager.Instance.IsCompatibleFriendsMatch(gameName)) {
            Debug.LogWarning("Ignoring invite to incompatible game '" + gameName + "' from " + inviter.name + ". Our BaseGameName is: " + NetworkManager.Instance.BaseGameNameFriendsMatch);
            return;
        }

        if (!string.IsNullOrEmpty(gameName) && gameName == NetworkManager.Instance.currentGameName) {
            print("Ignoring invite to game we are already in (" + gameName + ") from " + inviter.name);
            return;
        }

        if (ShowingInvite() || this.joiningMatch || IsLoading()) // special case to avoid mass flood of invite doubles cause by invite being destroyed across scenes
        {
            if (ShowingInvite() && (invite.inviter.facebookId == inviter.facebookId)) {
                print("Ignoring redundant invite from " + inviter.name);
                return; // redundant
            }
            foreach (InviteInfo queuedInvite in inviteQueue) {
                if (queuedInvite.inviter.facebookId == inviter.facebookId) {
                    print("Ignoring redundant (already queued) invite from " + inviter.name);
                    return; // redundant
                }
            }
            print("Queueing invite from " + inviter.name);
            InviteInfo newInvite = new InviteInfo();
            newInvite.inviter = inviter;
            newInvite.gameName = gameName;
            newInvite.timestamp = Network.time;
            newInvite.ticketCost = ticketCost;
            inviteQueue.Add(newInvite); // failing to receive this would be more annoying than receiving a doublet
        }
        else
        {
            this.invite.inviter = inviter;
            this.invite.gameName = gameName;
            this.invite.timestamp = Network.time;
            this.invite.ticketCost = ticketCost;

            DisplayInvite(ref invite);
        }
    }

    private void Awake()
    {
        inviteQueue = new List<InviteInfo>(INVITE_QUEUE_CAPACITY);
    }

    private void Update()
    {
        if (ShowingInvite()) {
            // nothing to do while an invite is on screen
        } else if (joiningMatch) {
            // see if the garage is loaded yet. If so, we can finally join the friends match!
            oobUIGarage garage = oobUIGarage.Instance;
            if (garage != null && garage.isSetup) {
                print("Garage is loaded... joining friends match now (gameName=" + invite.gameName + ")");
                this.joiningMatch = false;

                // if we're on Cell network (3G), pop up a warning befor going to the match
                if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork) {
                    oobUIGarage.ShowCellConnectionWarning(GoToFriendsMatch);
                    return;
                } else {
                    GoToFriendsMatch();
                }
            }
        } else if (inviteQueue.Count > 0) {
            // as soon as we have taken care of any other overlay, show the first invite in the queue
            print("Dequeue-ing invite!");
            invite = inviteQueue[0];
            inviteQueue.RemoveAt(0);

            invite.timestamp = Network.time;
            DisplayInvite(ref invite);

            // lazy delete - don't really need to delete right now, but clean up is nice
            // and we want to log it
            foreach (InviteInfo queuedInvite in inviteQueue) {
                if ((Network.time - queuedInvite.timestamp) > MAX_SECONDS_TO_QUEUE_INVITE) {
                    print ("Deleting old queued invite from " + queuedInvite.inviter.name +
                           " to gameName " + queuedInvite.gameName);
                }
            }
            inviteQueue.RemoveAll(delegate (InviteInfo invite) {
                return (Network.time - invite.timestamp) > MAX_SECONDS_TO_QUEUE_INVITE;
            });

        }

        // Debug: press keypad *
        if (Input.GetKeyDown(KeyCode.KeypadMultiply) && OOB.environment == OOB.Environment.DEV) {
            InviteInfo newInvite = new InviteInfo();
            newInvite.gameName = NetworkManager.Instance.BaseGameNameFriendsMatch;
            newInvite.ticketCost = 5;
            newInvite.timestamp = Network.time;
            PlayerProfileData playerProfileData = GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>();
            int roll = UnityEngine.Random.Range(0, playerProfileData.facebookAppFriends.Count);
            foreach (PlayerFacebookFriend ff in playerProfileData.facebookAppFriends) {
                if (roll == 0) {
                    newInvite.inviter = ff;
                    break;
                }
                roll--;
            }
            AddInvite(newInvite.inviter, newInvite.gameName, newInvite.ticketCost);
        }
    }

    private void GoToFriendsMatch()
    {
        if (NetworkManager.Instance.JoinFriendsMatch(invite.gameName)) {
            oobUIPopup.DestroyAllPopups();
            oobUIGarage.Instance.ClearPanelsForOnline(NetworkManager.eMatchType.FriendsMatch);
        }
    }

    private void DisplayInvite(ref InviteInfo invite)
    {
        this.inRace = GameObject.Find("Race") != null;
        if (this.inRace)
        {

            DisplayInRaceInvite(ref invite);
        }
        else
        {
            DisplayFrontendInvite(ref invite);
        }
    }

    private void DisplayInRaceInvite(ref InviteManager.InviteInfo invite) {
        overlay = oobUIInviteOverlay.Instantiate();
        overlay.Show(ref invite, AcceptInvite, (float)MAX_SECONDS_TO_SHOW_INVITE_IN_RACE, 2f);
    }

    private void DisplayFrontendInvite(ref InviteManager.InviteInfo invite) {
        overlay = oobUIInviteOverlay.Instantiate();
        overlay.Show(ref invite, AcceptInvite, (float)MAX_SECONDS_TO_SHOW_INVITE, null);
    }

    public void AcceptInvite() {
        //if the garage hasn't finished its initial flow and no race is loaded
        //don't try to set all the jazz yet
        if (oobUIGarage.Instance == null || oobUIGarage.Instance.isInitalFlowDone == false) {
            if (RaceLogic.Instance == null) {  //trying to accept an invite before a game is loaded
                Debug.Log("Accepted an invite before game was loaded from " + (invite.inviter != null ? invite.inviter.name : "unknown") + " to match " + invite.gameName);
                //set the end of flow action to this function, it will be fired off when we are done loading
                oobUIGarage.postInitialFlowAction = AcceptInvite;
                return;
            }
        }

        print("accepted the invite to game " + invite.gameName + " from " + (invite.inviter != null ? invite.inviter.name : "unknown"));
        joiningMatch = true;
        inviteQueue.Clear();    //don't need it anymore

        //leave the game we were just in, to be sure
        if (NetworkManager.Instance.IsStarted()) {
            NetworkManager.Instance.Disconnect();
        }

        if (RaceLogic.Instance) {
            // respring into garage
            LoadingSpinner.ShowIfLoaded(); // respring will reenable it
            LevelLoader.BackToGarage(); // this respring also removes any invite display overlay
        }
    }

    // A GameCenter friends match has been accepted, but it wasn't through us.
    // Approach it set an invite with the current base game name + player id whom to join
    public void AcceptGameCenterInvite(string inviterID) {
        Logger.AddMessage("Accepting GameCenter Invite from " + inviterID, Logger_Message.eRemoteLog.YES);
        invite.inviter = null;
        invite.gameName = NetworkManager.Instance.BaseGameNameFriendsMatch + inviterID;
        invite.timestamp = Network.time;
        invite.ticketCost = 0;
        AcceptInvite();
    }

    // ADMIN USE ONLY
    public void JoinFriendsSession(string sessionName) {
        invite.inviter = null;
        invite.gameName = sessionName;
        invite.timestamp = Network.time;
        invite.ticketCost = 0;
        AcceptInvite();
    }

    private bool IsLoading() {
        GameObject loadingSpinner = GameObject.Find("LoadingSpinner");
        if (loadingSpinner) {
            LoadingSpinner loadingScript = loadingSpinner.GetComponent<LoadingSpinner>();
            if (loadingScript != null && loadingScript.showing) {
                return loadingScript.showing;
            }
        }

        return false;
    }

    private bool ShowingInvite() {
        return overlay != null;
    }
}
