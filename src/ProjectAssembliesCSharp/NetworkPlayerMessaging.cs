using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// 
/// <para>This is meant to be put on the same game object as NetworkManager.</para>
/// <para>It is important that NetworkPlayerMessaging be placed AFTER PlayerProfileData in Unity's script menu
/// so that it gets created after PlayerProfileData--the script menu number is added to the base priority to
/// determine construction order.</para>
/// 
/// </summary>
public class NetworkPlayerMessaging : MonoBehaviour
{
    public enum PingFriendsMode
    {
        PING_ONLY,
        PING_AND_PONG
    }

    // private instance vars
    private UnityPubNub generalGameInfoChannel = null;
    private UnityPubNub privateIncomingChannel = null;
    private PlayerProfileData playerProfileData = null;
    
    private string userId = null;		// not all subscribers might have an id at subscription time, but they should get one very soon after
    private string accessToken = null;

    public void SubscribeGeneralChannel()
    {
        if (null == generalGameInfoChannel)
        {
            generalGameInfoChannel = ScriptableObject.CreateInstance<UnityPubNub>();
            generalGameInfoChannel.Init("oob");
            StartCoroutine(generalGameInfoChannel.Subscribe(this.IncomingPublicMessage));
        }
    }

    // sets the players id when it's known
    public void SetUser(string userId, string accessToken, PlayerProfileData ppd, string pubnubSubscriptionKey)
    {
        // we keep this reference always up to date in case it changes underneath us
        playerProfileData = ppd;

        // if the user and token haven't changed, we don't have to re-register
        if (this.userId == userId && this.accessToken == accessToken) return;
        else
        {
            this.userId = userId;
            this.accessToken = accessToken;

            // get ride of the old channel, if there was one
            if (privateIncomingChannel)
            {
                privateIncomingChannel.KillSubscription();
                DestroyObject(privateIncomingChannel);
            }

            // subscribe to our private channel
            privateIncomingChannel = ScriptableObject.CreateInstance<UnityPubNub>();

            privateIncomingChannel.Init(userId + "_in", "none", pubnubSubscriptionKey);
            StartCoroutine(privateIncomingChannel.Subscribe(this.IncomingPrivateMessage));
        }
    }

    #region Outgoing messages:
    /// <summary>
    /// Sends a ping/pong message to my facebook friends
    /// </summary>
    /// <param name="friends"></param>
    public void PingFriends(Dictionary<string, PlayerFacebookFriend> friends, PingFriendsMode pingMode = PingFriendsMode.PING_AND_PONG)
    {
        if (null == friends || friends.Count == 0)
        {
            print("No friends to ping");
            return;
        }

        // use this to give friends a heads up that we are playing
        string friendsList = string.Empty;

        foreach (var f in friends)
        {
            if (pingMode == PingFriendsMode.PING_AND_PONG || f.Value.IsInGame())
            {
                friendsList += f.Key + " ";
            }
        }

        if (string.IsNullOrEmpty(friendsList))
        {
            print("No friends ready for pinging");
            return;
        }

        print((pingMode == PingFriendsMode.PING_AND_PONG ? "ping-ponging" : "pinging") + " friends:" + friendsList);

        string command = pingMode == PingFriendsMode.PING_AND_PONG ? "SendGreetings" : "SendStatusUpdate";

        // create the whole JSON string for this request (can't be encoded with URLEncode because of the embedded single quotes)
        string jsonMessage = "{\"signed_request\":" + accessToken + ", \"id\":\"" + userId + "\",\"commands\":[" +
            "{\"command\" : \"" + command + "\",\"id\":\"" + userId + "\",\"friends\":\"" + friendsList.TrimEnd(' ') + "\"}]}";

        StartCoroutine(DoJsonMessageRequest(jsonMessage));
    }


    /// <summary>
    /// pings a single friend
    /// </summary>
    /// <param name="friend"></param>
    public void PingFriend(PlayerFacebookFriend friend, PingFriendsMode pingMode = PingFriendsMode.PING_AND_PONG)
    {
        if (null == friend)
        {
            print("No friend to ping");
            return;
        }

        print((pingMode == PingFriendsMode.PING_AND_PONG ? "ping-ponging" : "pinging") + " friend: " + friend.facebookId);

        string pinger = userId;
        string pingee = friend.facebookId;
        string command = pingMode == PingFriendsMode.PING_AND_PONG ? "SendGreetings" : "SendStatusUpdate";

        string jsonMessage = "{\"signed_request\":" + accessToken + ", \"id\":\"" + userId + "\",\"commands\":[" +
            "{\"command\" : \"" + command + "\",\"id\":\"" + pinger + "\",\"friends\":\"" + pingee + "\"}]}";

        StartCoroutine(DoJsonMessageRequest(jsonMessage));
    }

    /// <summary>
    /// Invite a friend 
    /// </summary>
    public void SendRaceInvite(string invitee, string sessionId, int ticketCost = 5)
    {
        string jsonMessage = "{\"signed_request\":" + accessToken + ", \"id\":\"" + userId + "\",\"commands\":[" +
            "{\"command\" : \"SendRaceInvite\",\"id\":\"" + userId + "\",\"invitee\":\"" + invitee + "\",\"session\":\"" + sessionId + "\",\"ticketCost\":\"" + ticketCost + "\"}]}";

        StartCoroutine(DoJsonMessageRequest(jsonMessage));
    }
    #endregion


    #region Incomings messages:

    // Called when a public message(info) comes in:
    private bool IncomingPublicMessage(object messageObj)
    {
        Dictionary<string, object> dictionary = (Dictionary<string, object>)messageObj;

        if (null != dictionary && dictionary.ContainsKey("infoMsg"))
        {
            string infoMessage = dictionary["infoMsg"] as string;

            if (null != infoMessage)
            {
                // see if we have valid message display queue
                oobUIMessageQueue uiMessageQueue = oobUIMessageQueue.GetInstance();

                if (uiMessageQueue)
                {
                    // just stick it in the Display Queue so the player can see
                    uiMessageQueue.AddMessage(infoMessage, oobUIMessageQueue.DisplayMessagePriority.DISPLAY_MESSAGE_PRIORITY_HIGH,
                        oobUIMessageQueue.MessageImageType.UI_MESSAGE_NONE, oobUIMessageQueue.eLogMessage.YES);
                }
            }
        }

        return true;
    }

    // Called when a private message comes in:
    private bool IncomingPrivateMessage(object messageObj)
    {
        Dictionary<string, object> dictionary = (Dictionary<string, object>)messageObj;
        if (null == dictionary) return false;

        // debug, spit out the whole thing, it's cool because PubNub puts it into a json style format
        string infos = string.Empty;
        foreach (KeyValuePair<string, object> kvp in dictionary)
        {
            if (!string.IsNullOrEmpty(infos)) infos += ", ";
            else infos = "IncomingPrivateMessage: ";
            infos += kvp.Key + ": " + kvp.Value;
        }
        print(infos);



        object data;
        // first check for the "infoMsg" tag:
        if (dictionary.TryGetValue("infoMsg", out data))
        {
            string infoMessage = data as string;
            if (null != infoMessage)
            {
                // see if we have valid message display queue
                oobUIMessageQueue uiMessageQueue = oobUIMessageQueue.GetInstance();

                if (uiMessageQueue)
                {
                    // just stick it in the Display Queue so the player can see
                    uiMessageQueue.AddMessage("private:" + infoMessage, oobUIMessageQueue.DisplayMessagePriority.DISPLAY_MESSAGE_PRIORITY_HIGH, oobUIMessageQueue.MessageImageType.UI_MESSAGE_NONE, oobUIMessageQueue.eLogMessage.YES);
                }
            }
        }
        else if (dictionary.TryGetValue("ping", out data))
        {
            // friend is playing:
            string friendId = data as string;
            if (null != friendId)
            {
                // update the friend's status
                PlayerFacebookFriend friend = playerProfileData.GetFacebookFriendData(friendId);
                if (null != friend)
                {
                    // give fb friend some props:
                    friend.SetInGame();

                    // ping back so they know we're around as well startup by only sending ping from "leaser" to all other players:
                    // create the whole JSON string for this request (can't be encoded with URLEncode because of the embedded single quotes)
                    string jsonMessage = "{\"signed_request\":" + accessToken + ", \"id\":\"" + userId + "\",\"commands\":[" +
                        "{\"command\" : \"SendGreetingAck\",\"id\":\"" + userId + "\",\"friend\":\"" + friendId + "\"}]}";

                    StartCoroutine(DoJsonMessageRequest(jsonMessage));

                    // also put a mes in the queue:
                    oobUIMessageQueue uiMessageQueue = oobUIMessageQueue.GetInstance();

                    if (uiMessageQueue)
                    {
                        // just stick it in the Display Queue so the player can see
                        string message = Language.Get("hudmessage_friend_is_playing", null).Replace("{1}", friend.name);
                        uiMessageQueue.AddMessage(message, oobUIMessageQueue.DisplayMessagePriority.DISPLAY_MESSAGE_PRIORITY_MID, oobUIMessageQueue.MessageImageType.UI_MESSAGE_NONE, oobUIMessageQueue.eLogMessage.YES);
                    }

                }
                else
                {
                    print("Got ping from " + friendId + " but not known as a friend");
                }
            }
        }
        else if (dictionary.TryGetValue("pong", out data))
        {
            // friend is playing:
            string friendId = data as string;
            if (null != friendId)
            {
                // update the friend's status
                PlayerFacebookFriend friend = playerProfileData.GetFacebookFriendData(friendId);
                if (null != friend)
                {
                    // give fb friend some props:
                    friend.SetInGame();
                }
                else
                {
                    Debug.LogWarning("received pong from non-friend: " + friendId);
                }
            }
            else
            {
                Debug.LogError("ignoring invalid 'pong' message");
            }
        } 
        else if (dictionary.TryGetValue("here", out data))
        {
            string friendId = data as string;
            if (null != friendId)
            {
                // update the friend's status
                PlayerFacebookFriend friend = playerProfileData.GetFacebookFriendData(friendId);
                if (null != friend)
                {
                    // give fb friend some props:
                    friend.SetInGame();
                }
            }
        }
        else if (dictionary.TryGetValue("joinme", out data))
        {
            string friendId = data as string;
            string sessionId = null;
            int ticketCost = 5;

            if (dictionary.TryGetValue("session", out data))
            {
                sessionId = data as string;
            }

            if (dictionary.TryGetValue("ticketCost", out data))
            {
                int.TryParse(data as string, out ticketCost);
            }
            
            if (null != friendId && null != sessionId)
            {
                // get facebook friend data and create an invite
                PlayerFacebookFriend invitee = playerProfileData.GetFacebookFriendData(friendId);

                if (null != invitee)
                {
                    NetworkManager.Instance.inviteManager.AddInvite(invitee, sessionId, ticketCost);
                }
            }
        }

        return true;
    }
    #endregion

    #region misc:

    /// <summary>
    /// This sends a message as JSON to the OOB PHP and waits for a response
    /// </summary>
    /// <param name="jsonMessage"></param>
    /// <returns></returns>
    private System.Collections.IEnumerator DoJsonMessageRequest(string jsonMessage)
    {
        WWW www = playerProfileData.WWWMessageJson(jsonMessage);

        yield return www;

        // dispose of data:
        www.Dispose();
        www = null;
    }
    #endregion
}
