/*
 * Connects Steam matchmaking and friends callbacks to the game's friends-session joining. Init
 * hooks the callbacks once and honours a +connect_lobby command-line argument. Create, Leave and
 * the created/enter callbacks keep lobbyId current. The host stores the game name and host guid as
 * lobby data when its lobby is created. A joiner reads that data, and if it isn't cached yet,
 * requests it and parks the lobby in lobbyIdToJoin until HandleMatchmakingLobbyDataUpdate delivers
 * it. The actual join waits for NetworkManager and checks compatibility first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ManagedSteam;
using ManagedSteam.CallbackStructures;
using SteamTypes = ManagedSteam.SteamTypes;

public partial class SteamLobby
{
    public static bool initialized
    {
        get; protected set;
    }

    public static ManagedSteam.SteamTypes.SteamID? lobbyId
    {
        get; protected set;
    }

    public static void Init()
    {
        // The guard stops handlers from being subscribed twice. The command-line scan below still
        // runs on every call, so each Init with +connect_lobby starts a join.
        if (initialized == false)
        {
            initialized = true;

            matchmaking.LobbyInvite += HandleMatchmakingLobbyInvite;
            matchmaking.LobbyCreatedResult += HandleMatchmakingLobbyCreatedResult;
            matchmaking.LobbyDataUpdate += HandleMatchmakingLobbyDataUpdate;
            matchmaking.LobbyEnterResult += HandleMatchmakingLobbyEnterResult;
            friends.GameLobbyJoinRequested += HandleFriendsGameLobbyJoinRequested;
        }

        SteamTypes.SteamID? matchmakingLobbyIdCommandLine = null;
        string[] commandLineArgs = Environment.GetCommandLineArgs();
        for (int i = 0; i < commandLineArgs.Length; ++i)
        {
            Logger.AddMessage("CommandLineArgs[" + i + "]: " + commandLineArgs[i], Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
            // The lobby arrives as "+connect_lobby <id>". If the argument appears more than once,
            // the last parsable id wins.
            if (commandLineArgs[i] == "+connect_lobby" && i + 1 < commandLineArgs.Length)
            {
                ulong parsedLobbyId = 0u;
                if (UInt64.TryParse(commandLineArgs[i + 1], out parsedLobbyId))
                {
                    matchmakingLobbyIdCommandLine = new SteamTypes.SteamID(parsedLobbyId);
                }
                else
                {
                    Debug.LogError("SteamLobby Couldn't parse the lobby id: " + commandLineArgs[i + 1]);
                }
            }
        }

        if (matchmakingLobbyIdCommandLine != null)
        {
            Logger.AddMessage(
                "SteamLobby Game launched with a lobby join request! LobbyID: " + matchmakingLobbyIdCommandLine,
                Logger_Message.ePriority.MEDIUM,
                Logger_Message.eRemoteLog.NO);

            JoinSessionFromSteamLobbyID(matchmakingLobbyIdCommandLine.Value);
        }
    }

    public static void Create(int maxPlayers)
    {
        // Already being in a lobby is only logged, and a new lobby is still requested. lobbyId is
        // set later, when the creation callback arrives.
        if (lobbyId != null)
        {
            Debug.LogError("SteamLobby Error:Creating new lobby when we're already in one! existing LobbyID: " + lobbyId);
        }

        matchmaking.CreateLobby(SteamTypes.LobbyType.FriendsOnly, maxPlayers);
    }

    public static void Leave()
    {
        if (lobbyId != null)
        {
            Logger.AddMessage("SteamLobby Leaving! LobbyID: " + lobbyId,Logger_Message.ePriority.MEDIUM,Logger_Message.eRemoteLog.NO);
            matchmaking.LeaveLobby(lobbyId.Value);
            // lobbyId is cleared right away, without waiting for any confirmation.
            lobbyId = null;
        }
    }

    public static void ShowSteamOverlay()
    {
        friends.ActivateGameOverlay(OverlayDialog.Friends);
    }

    public static void ShowLobbyInviteOverlay()
    {
        // This opens the game's own player list UI, not a Steam overlay.
        PlayerListTabbed.Instance.ShowUI();
    }

    public static void SendInvite(string userId)
    {
        SteamTypes.SteamID steamIdInviteeFriend;
        // Nothing happens when there is no current lobby or the id doesn't convert.
        if (lobbyId != null && ConvertToSteamID(userId, out steamIdInviteeFriend))
        {
            matchmaking.InviteUserToLobby(lobbyId.Value, steamIdInviteeFriend);
        }
    }

    public static void JoinSteamShadowLobby(string lobbyIdString)
    {
        SteamTypes.SteamID parsedLobbyId;
        if (ConvertToSteamID(lobbyIdString, out parsedLobbyId))
        {
            // The join is skipped only when already in this exact lobby. lobbyId changes once
            // HandleMatchmakingLobbyEnterResult reports success.
            if (lobbyId == null || lobbyId.Value != parsedLobbyId)
            {
                Logger.AddMessage("SteamLobby JoinSteamShadowLobby (for presence)! LobbyID: " + parsedLobbyId,Logger_Message.ePriority.MEDIUM,Logger_Message.eRemoteLog.NO);
                matchmaking.JoinLobby(parsedLobbyId);
            }
            else
            {
                Debug.LogWarning("SteamLobby JoinSteamShadowLobby request ignored. Already in it? LobbyID: " + parsedLobbyId);
            }
        }
    }

    static ManagedSteam.IMatchmaking matchmaking { get { return Steamworks.SteamInterface.Matchmaking; } }
    static ManagedSteam.IFriends friends { get { return Steamworks.SteamInterface.Friends; } }
    /// <summary>
    /// The lobby whose data was requested and which should be joined when that data arrives, or
    /// null. Only one can be pending, and a newer request replaces it.
    /// </summary>
    static ManagedSteam.SteamTypes.SteamID? lobbyIdToJoin;

    static void HandleMatchmakingLobbyCreatedResult(LobbyCreated value, bool ioFailure)
    {
        if (!ioFailure)
        {
            Logger.AddMessage("SteamLobby Created! LobbyID: " + value.SteamIDLobby, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
            lobbyId = value.SteamIDLobby;

            // The joining side reads these two keys in JoinSessionFromSteamLobbyID and in the
            // data-update handler.
            matchmaking.SetLobbyData(lobbyId.Value, "gamename", NetworkManager.Instance.currentGameName);
            matchmaking.SetLobbyData(lobbyId.Value, "hostguid", NetworkManager.Instance.hostGuid);
        }
        else
        {
            Debug.LogError("SteamLobby.Create failed!");
        }
    }

    static void HandleMatchmakingLobbyDataUpdate(LobbyDataUpdate value)
    {
        if (value.Success)
        {
            string gameName = matchmaking.GetLobbyData(value.SteamIDLobby, "gamename");
            string hostGuid = matchmaking.GetLobbyData(value.SteamIDLobby, "hostguid");
            Logger.AddMessage(
                "SteamLobby Got LobbyData! LobbyID: " + value.SteamIDLobby + " LobbyData { gamename: " + gameName + ", hostguid: " + hostGuid + "}",
                Logger_Message.ePriority.MEDIUM,
                Logger_Message.eRemoteLog.NO);

            // Updates for other lobbies are only logged. The pending id is cleared on both success
            // and failure, so each request triggers at most one join.
            if (lobbyIdToJoin != null && lobbyIdToJoin == value.SteamIDLobby)
            {
                JoinGameIfCompatible(gameName, lobbyIdToJoin.Value);
                lobbyIdToJoin = null;
            }
        }
        else
        {
            Debug.LogError("SteamLobby Failed to fetch lobby data! LobbyID: " + value.SteamIDLobby);
            if (lobbyIdToJoin != null && lobbyIdToJoin == value.SteamIDLobby)
            {
                lobbyIdToJoin = null;
            }
        }
    }

    static void HandleFriendsGameLobbyJoinRequested(GameLobbyJoinRequested value)
    {
        JoinSessionFromSteamLobbyID(value.LobbyID);
    }

    static void HandleMatchmakingLobbyInvite(LobbyInvite value)
    {
    }

    static void HandleMatchmakingLobbyEnterResult(LobbyEnter value, bool ioFailure)
    {
        if (!ioFailure)
        {
            Logger.AddMessage("SteamLobby LobbyEnter success! LobbyID: " + value.SteamIDLobby, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
            lobbyId = value.SteamIDLobby;
        }
        else
        {
            Debug.LogError("SteamLobby LobbyEnter failed! LobbyID: " + value.SteamIDLobby);
        }
    }

    static void JoinSessionFromSteamLobbyID(SteamTypes.SteamID requestedLobbyId)
    {
        string gameName = matchmaking.GetLobbyData(requestedLobbyId, "gamename");
        string hostGuid = matchmaking.GetLobbyData(requestedLobbyId, "hostguid");
        Logger.AddMessage(
            "SteamLobby LobbyJoinRequested! LobbyID: " + requestedLobbyId + " LobbyData { gamename: " + gameName + ", hostguid: " + hostGuid + "}",
            Logger_Message.ePriority.MEDIUM,
            Logger_Message.eRemoteLog.NO);

        // An empty game name means the lobby data isn't available locally yet. The data is then
        // requested and the join is deferred to the data-update callback.
        if (!String.IsNullOrEmpty(gameName))
        {
            JoinGameIfCompatible(gameName, requestedLobbyId);
            lobbyIdToJoin = null;
        }
        else
        {
            lobbyIdToJoin = requestedLobbyId;
            matchmaking.RequestLobbyData(requestedLobbyId);
        }
    }

    static void JoinGameIfCompatible(string gameName, SteamTypes.SteamID lobbyId)
    {
        // The class is static and can't run coroutines itself, so it uses a persistent runner that
        // survives scene loads.
        OOB.GetCoroutineRunnerDontDestroy().StartCoroutine(JoinGameIfCompatibleWhenReady(gameName, lobbyId));
    }

    static IEnumerator JoinGameIfCompatibleWhenReady(string gameName, SteamTypes.SteamID lobbyId)
    {
        // This polls once per frame until NetworkManager exists and has initialized, which covers
        // command-line joins made during startup.
        while (NetworkManager.Exists() == false || NetworkManager.Instance.initialized == false)
        {
            yield return null;
        }

        if (NetworkManager.Instance.IsCompatibleFriendsMatch(gameName))
        {
            NetworkManager.Instance.inviteManager.JoinFriendsSession(gameName);
        }
        else
        {
            Debug.LogError("SteamLobby Can't join incompatible game: " + gameName);
        }
    }
}
