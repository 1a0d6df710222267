/*
 * Tracks acknowledgements for server RPCs. Each send method registers the RPC under a new numeric
 * ack id and then calls NetworkView.RPC with that id as the first argument. Receiving clients pass
 * the id back through SendAck, which reaches ReceiveAck on the server. ReceiveAck removes the
 * sender from the RPC's pending player list and records the round-trip time in a rolling
 * per-player average. Update expires entries older than ackTimeout, reports each unresponsive
 * player to a web service and closes its connection, while the disconnect handlers purge that
 * player's state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class RPCSender : MonoBehaviour
{
    /// <summary>
    /// Defaults are set here. The timeout is 60 seconds of real time, and ids start at 1, so a
    /// registered RPC never gets the empty id that marks an untracked message.
    /// </summary>
    public RPCSender()
    {
        ackTimeout = 60f;
        nextRPCUniqueId = 1;
        unackedRPCs = new Dictionary<string, RPCInfo>(100);
        averageAckTimes = new Dictionary<string, AckTimeAverager>();
    }

    void Start()
    {
    }

    // Entry points for sending RPCs
    public void SendToAll_SetRaceStartTime(NetworkView targetView, float secondsToWait, int randomSeed, string strInitialStartGridConfig)
    {
        // Every send method uses the same order. It registers first so the ack id exists before
        // the message goes out, then passes the id as the first RPC argument. When nothing was
        // registered, the id is empty and the receiver's SendAck drops it.
        string rpcName = "SetRaceStartTime";
        string ackId = AddUnackedRpcForAllPlayers(rpcName);
        // RPCMode.All also runs the method on the server itself. The pending list holds only
        // Network.connections, and SendAck returns early on the server, so the server's own copy
        // is never waited on.
        targetView.RPC(rpcName, RPCMode.All, new object[] { ackId, secondsToWait, randomSeed, strInitialStartGridConfig });
    }

    public void SendToPlayer_SetRaceStartTime(NetworkView targetView, NetworkPlayer targetPlayer, float secondsToWait, int randomSeed, string strInitialStartGridConfig)
    {
        string rpcName = "SetRaceStartTime";
        // If targetPlayer is the server itself, no entry is made and the id passed along is empty.
        string ackId = AddUnackedRpcForPlayer(rpcName, targetPlayer);
        targetView.RPC(rpcName, targetPlayer, new object[] { ackId, secondsToWait, randomSeed, strInitialStartGridConfig });
    }

    public void SendToAll_SetRaceForceEndTime(NetworkView targetView, float secondsToWait)
    {
        string rpcName = "SetRaceForceEndTime";
        string ackId = AddUnackedRpcForAllPlayers(rpcName);
        targetView.RPC(rpcName, RPCMode.All, new object[] { ackId, secondsToWait });
    }

    public void SendToPlayer_SetRaceForceEndTime(NetworkView targetView, NetworkPlayer targetPlayer, float secondsToWait)
    {
        string rpcName = "SetRaceForceEndTime";
        string ackId = AddUnackedRpcForPlayer(rpcName, targetPlayer);
        targetView.RPC(rpcName, targetPlayer, new object[] { ackId, secondsToWait });
    }

    public void SendToAll_SetPostRaceLobbyEndTime(NetworkView targetView, float secondsToWait)
    {
        string rpcName = "SetPostRaceLobbyEndTime";
        string ackId = AddUnackedRpcForAllPlayers(rpcName);
        targetView.RPC(rpcName, RPCMode.All, new object[] { ackId, secondsToWait });
    }

    public void SendToPlayer_SetPostRaceLobbyEndTime(NetworkView targetView, NetworkPlayer targetPlayer, float secondsToWait)
    {
        string rpcName = "SetPostRaceLobbyEndTime";
        string ackId = AddUnackedRpcForPlayer(rpcName, targetPlayer);
        targetView.RPC(rpcName, targetPlayer, new object[] { ackId, secondsToWait });
    }

    public void SendToPlayer_SetStartGridPosition(NetworkView targetView, NetworkPlayer targetPlayer, int startGridPosition)
    {
        string rpcName = "SetStartGridPosition";
        string ackId = AddUnackedRpcForPlayer(rpcName, targetPlayer);
        targetView.RPC(rpcName, targetPlayer, new object[] { ackId, startGridPosition });
    }

    public void SendToAll_RestartRace(NetworkView targetView)
    {
        string rpcName = "RestartRace";
        string ackId = AddUnackedRpcForAllPlayers(rpcName);
        targetView.RPC(rpcName, RPCMode.All, new object[] { ackId });
    }

    public void SendToAll_LogFailmark(NetworkView targetView, string label, int failmarkId, int racerId, string racerName, Vector3 racerPos, string splineName, NetworkPlayer sender)
    {
        string rpcName = "LogFailmark";
        string ackId = AddUnackedRpcForAllPlayers(rpcName);
        targetView.RPC(rpcName, RPCMode.All, new object[] { ackId, label, failmarkId, racerId, racerName, racerPos, splineName, sender });
    }

    public void SendToPlayer_PlayerJoinResponse(NetworkView targetView, NetworkPlayer targetPlayer, int assignedRacerId, bool joinedMidRace, bool hostMigrating, bool migrationEnding, string hostProfileId, int hostNAT)
    {
        string rpcName = "PlayerJoinResponse";
        string ackId = AddUnackedRpcForPlayer(rpcName, targetPlayer);
        targetView.RPC(rpcName, targetPlayer, new object[] { ackId, assignedRacerId, joinedMidRace, hostMigrating, migrationEnding, hostProfileId, hostNAT });
    }

    // Entry points for receiving ACKs
    public void SendAck(string ackId)
    {
        // Clients call this with the id they received as an RPC's first argument. On the server,
        // or for an empty id, nothing is sent.
        if (Network.isServer || string.IsNullOrEmpty(ackId))
            return;

        // This goes to the server only, where Unity adds the NetworkMessageInfo that ReceiveAck
        // uses to identify the sender.
        networkView.RPC("ReceiveAck", RPCMode.Server, ackId);
    }

    [RPC]
    protected void ReceiveAck(string ackId, NetworkMessageInfo msgInfo)
    {
        RPCInfo rpc;
        // Unknown ids are ignored silently. These are ids that already expired, were fully acked
        // or were cleared on disconnect.
        if (unackedRPCs.TryGetValue(ackId, out rpc))
        {
            // Round trip is measured from registration. For example, an RPC sent at 12.0 s and
            // acked at 12.3 s gives 0.3 s.
            float ackTime = currentTime - rpc.timeSent;
            string senderStr = msgInfo.sender.ToString();
            // RPCInfo is a struct copy, but targetPlayers is a shared List reference, so this
            // Remove updates the stored entry. A repeated ack from the same player removes nothing
            // more.
            rpc.targetPlayers.Remove(msgInfo.sender);
            // An entry stays until every targeted player has acked it.
            if (rpc.targetPlayers.Count == 0)
            {
                unackedRPCs.Remove(ackId);
            }

            // Averages are keyed by the player's string form. Update, LogUnresponsivePlayer and
            // OnPlayerDisconnected use the same key.
            if (!averageAckTimes.ContainsKey(senderStr))
            {
                averageAckTimes.Add(senderStr, new AckTimeAverager());
            }

            AckTimeAverager aa;
            if (averageAckTimes.TryGetValue(senderStr, out aa))
            {
                aa.AddTime(ackTime);
            }

            Logger.AddMessage(
                string.Concat(
                    "Received ackId ",
                    ackId,
                    " from ",
                    senderStr,
                    " for message ",
                    rpc.rpcName,
                    " roundtrip secs=",
                    ackTime,
                    " avg. time=",
                    aa.GetAverage()),
                Logger_Message.ePriority.MEDIUM,
                Logger_Message.eRemoteLog.NO);
        }
    }

    [RPC]
    void ProxyMsg(string msg)
    {
        // Outside the DEV environment the message is dropped.
        if (OOB.environment != OOB.Environment.DEV)
            return;
        Logger.AddMessage("ProxyMsg: " + msg, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
    }
    // End entry points for ACKs

    protected void Update()
    {
        List<string> removeIds = null;
        List<string> logged = null;
        List<UnresponsivePlayerInfo> playersToLog = null;
        // Expired ids are collected and removed after the loop, because changing a Dictionary
        // while enumerating it throws.
        foreach (KeyValuePair<string, RPCInfo> unacked in unackedRPCs)
        {
            // Expiry example: with a send time of 100.0 s and a 60 s timeout, the entry expires on
            // the first frame where currentTime exceeds 160.0.
            if (unacked.Value.timeSent + ackTimeout < currentTime)
            {
                if (removeIds == null)
                {
                    removeIds = new List<string>();
                }

                removeIds.Add(unacked.Key);
                for (int i = 0; i < unacked.Value.targetPlayers.Count; ++i)
                {
                    NetworkPlayer targetPlayer = unacked.Value.targetPlayers[i];
                    Debug.LogWarning("Unacked RPC! Id=" + unacked.Key + " " + unacked.Value.rpcName + " " + targetPlayer);
                    if (playersToLog == null)
                    {
                        playersToLog = new List<UnresponsivePlayerInfo>();
                        logged = new List<string>();
                    }

                    // A player who missed several RPCs is reported only once per frame, with the
                    // name of the first expired RPC found for them. The warning above still fires
                    // for every missed RPC.
                    if (!logged.Contains(targetPlayer.ToString()))
                    {
                        UnresponsivePlayerInfo pInfo = new UnresponsivePlayerInfo();
                        pInfo.player = targetPlayer;
                        pInfo.rpcName = unacked.Value.rpcName;
                        playersToLog.Add(pInfo);
                        logged.Add(targetPlayer.ToString());
                    }
                }
            }
        }

        if (removeIds != null)
        {
            foreach (string item in removeIds)
            {
                unackedRPCs.Remove(item);
            }
        }
        
        if (playersToLog != null)
        {
            foreach (UnresponsivePlayerInfo playerInfo in playersToLog)
            {
                LogUnresponsivePlayer(playerInfo);
                // The player's other pending entries are cleared before closing, so they don't
                // expire later and get the player reported again.
                ClearUnackedRPCsForPlayer(playerInfo.player);
                NetworkManager.Instance.CloseConnectionTo(playerInfo.player, true);
            }
        }
    }

    protected void OnPlayerDisconnected(NetworkPlayer player)
    {
        ClearUnackedRPCsForPlayer(player);
        // This drops the player's round-trip history along with every entry still waiting on them.
        averageAckTimes.Remove(player.ToString());
    }

    protected void ClearUnackedRPCsForPlayer(NetworkPlayer player)
    {
        List<string> removeIds = new List<string>();
        foreach (KeyValuePair<string, RPCInfo> unacked in unackedRPCs)
        {
            // Remove returns false when the player wasn't a target, so only entries that actually
            // shrank are checked for being empty. Dictionary removal waits until after the loop.
            if (unacked.Value.targetPlayers.Remove(player))
            {
                if (unacked.Value.targetPlayers.Count == 0)
                {
                    removeIds.Add(unacked.Key);
                }
            }
        }

        foreach (string removeId in removeIds)
        {
            unackedRPCs.Remove(removeId);
        }
    }

    protected void NetworkDisconnected()
    {
        unackedRPCs.Clear();
        averageAckTimes.Clear();
    }

    protected float currentTime
    {
        get
        {
            // Real time since startup ignores Time.timeScale, so timeouts and round trips measure
            // wall-clock seconds.
            return Time.realtimeSinceStartup;
        }
    }

    protected string GetNextUniqueId()
    {
        // Post-increment means the first call returns "1" and the next returns "2".
        uint uid = nextRPCUniqueId++;
        return uid.ToString();
    }

    protected string AddUnackedRpcForAllPlayers(string rpcName)
    {
        string ackId = string.Empty;
        // Nothing is tracked unless this is the server with at least one connection; otherwise the
        // returned id is empty. The pending list is a snapshot of the connections at send time, so
        // players who join later are not waited on.
        if (Network.isServer && Network.connections.Length > 0)
        {
            RPCInfo rpc = new RPCInfo();
            rpc.rpcName = rpcName;
            rpc.timeSent = currentTime;
            rpc.targetPlayers = new List<NetworkPlayer>(Network.connections);
            ackId = GetNextUniqueId();
            unackedRPCs.Add(ackId, rpc);
        }

        return ackId;
    }

    protected string AddUnackedRpcForPlayer(string rpcName, NetworkPlayer targetPlayer)
    {
        string ackId = string.Empty;
        if (Network.isServer && targetPlayer != Network.player)
        {
            RPCInfo rpc = new RPCInfo();
            rpc.rpcName = rpcName;
            rpc.targetPlayers = new List<NetworkPlayer>(1);
            rpc.targetPlayers.Add(targetPlayer);
            rpc.timeSent = currentTime;

            ackId = GetNextUniqueId();
            unackedRPCs.Add(ackId, rpc);
        }

        return ackId;
    }

    protected void LogUnresponsivePlayer(UnresponsivePlayerInfo playerInfo)
    {
        // The local profile object is found by its scene name. A report goes out only for a remote
        // racer whose NetworkView belongs to the unresponsive player, and the break means only the
        // first such racer is used.
        PlayerProfileData profileData = GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>();
        RacerPlayer thePlayer = RacerManager.GetInstance().racerPlayer;
        List<Racer> remoteRacers = new List<Racer>(RacerManager.GetInstance().GetRemoteRacers());
        foreach (Racer r in remoteRacers)
        {
            if (r.networkView != null && r.networkView.owner == playerInfo.player)
            {
                Logger.AddMessage("Client " + r.Name + " is not responding to RPC: " + playerInfo.rpcName, Logger_Message.eRemoteLog.YES);
                // A value of -1 means no ack samples exist; after the ×1000 conversion below it is
                // sent as "-1000".
                float avgAckTime = -1f;
                float lastAckTime = -1f;
                AckTimeAverager aa;
                if (averageAckTimes.TryGetValue(playerInfo.player.ToString(), out aa))
                {
                    avgAckTime = aa.GetAverage();
                    lastAckTime = aa.GetLast();
                }

                // Ack times are sent as whole milliseconds. For example, 0.2346 s becomes "235"
                // after ×1000 and F0 rounding.
                string data =
                    "{\"signed_request\":\"" + profileData.PrimaryAccessToken + "\", \"id\":\"" + profileData.PrimaryUserId + "\""
                    +",\"commands\":[{\"command\" : \"LogUnresponsivePlayer\",\"host\":\"" + thePlayer.networkId.PlatformUid + "\""
                    +",\"hostNAT\":\"" + thePlayer.natRank + "\",\"client\":\"" + r.networkId.PlatformUid + "\""
                    +",\"clientNAT\":\"" + r.natRank + "\",\"usingProxy\":\"" + r.proxyConnection + "\""
                    +",\"rpcName\":\"" + playerInfo.rpcName + "\",\"lastPing\":\"" + Network.GetLastPing(playerInfo.player)+ "\""
                    +",\"avgPing\":\"" + Network.GetAveragePing(playerInfo.player)+ "\",\"avgPingToAll\":\"" + NetworkManager.GetPingAverageForAllConnections() + "\""
                    +",\"lastAckTime\":\"" + (lastAckTime*1000f).ToString("F0")
                    +"\",\"avgAckTime\":\"" + (avgAckTime*1000f).ToString("F0") + "\"}]}";
                StartCoroutine(DoJsonMessageRequest(data));
                break;
            }
        }
    }

    IEnumerator DoJsonMessageRequest(string jsonMessage)
    {
        // The coroutine waits for the post to complete and then disposes it; the response is not
        // read.
        WWW wwwPost = PlayerProfileData.WWWPostJson(jsonMessage, true, string.Empty);
        yield return wwwPost;
        wwwPost.Dispose();
        wwwPost = null;
    }

    /// <summary>
    /// Seconds after sending before a still-pending entry counts as unacked.
    /// </summary>
    protected float ackTimeout;
    protected uint nextRPCUniqueId;
    /// <summary>
    /// Pending RPCs keyed by ack id; each entry holds the players that still owe an ack.
    /// </summary>
    protected Dictionary<string, RPCInfo> unackedRPCs;
    protected Dictionary<string, AckTimeAverager> averageAckTimes;
    protected struct RPCInfo
    {
        public string rpcName;
        public float timeSent;
        public List<NetworkPlayer> targetPlayers;
    }

    protected struct UnresponsivePlayerInfo
    {
        public NetworkPlayer player;
        public string rpcName;
    }

    /// <summary>
    /// Keeps the last MAX_TIMES round-trip times for one player, in seconds. After 11 acks the
    /// first is dropped, so GetAverage covers acks 2 to 11. With no samples, both getters return 0.
    /// </summary>
    protected class AckTimeAverager
    {
        public AckTimeAverager()
        {
            ackTimes = new List<float>(MAX_TIMES);
        }

        public void Reset()
        {
            ackTimes.Clear();
        }

        public void AddTime(float ackTime)
        {
            if (ackTimes.Count >= MAX_TIMES)
            {
                ackTimes.RemoveAt(0);
            }

            ackTimes.Add(ackTime);
        }

        public float GetAverage()
        {
            if (ackTimes.Count == 0)
            {
                return 0;
            }

            float valueSum = 0f;
            foreach (float f in ackTimes)
            {
                valueSum += f;
            }

            return valueSum / ackTimes.Count;
        }

        public float GetLast()
        {
            return ackTimes.Count > 0 ? ackTimes[ackTimes.Count - 1] : 0;
        }

        protected const int MAX_TIMES = 10;
        protected List<float> ackTimes;
    }
}
