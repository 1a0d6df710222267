// Stand-in for the ManagedSteam plug-in (value types and callback structures: ManagedSteam.SteamTypes, ManagedSteam.CallbackStructures).
using System;
using System.Globalization;
using ManagedSteam.SteamTypes;

namespace ManagedSteam.SteamTypes
{
    public struct SteamID : IEquatable<SteamID>
    {
        private readonly ulong value;

        public SteamID(ulong value) { this.value = value; }

        public ulong AsUInt64 { get { return value; } }

        public bool Equals(SteamID other) { return value == other.value; }
        public override bool Equals(object obj) { return obj is SteamID && ((SteamID)obj).value == value; }
        public override int GetHashCode() { return value.GetHashCode(); }
        public override string ToString() { return value.ToString(CultureInfo.InvariantCulture); }

        public static bool operator ==(SteamID a, SteamID b) { return a.value == b.value; }
        public static bool operator !=(SteamID a, SteamID b) { return a.value != b.value; }
    }

    public struct ImageHandle
    {
        private readonly int value;
        public ImageHandle(int value) { this.value = value; }
        public int AsInt32 { get { return value; } }
    }

    public enum LobbyType
    {
        Private = 0,
        FriendsOnly = 1,
        Public = 2,
        Invisible = 3,
    }
}

namespace ManagedSteam
{
    public delegate void CallbackEvent<T>(T value);
    public delegate void ResultEvent<T>(T value, bool ioFailure);

    public enum OverlayDialog
    {
        Friends,
        Community,
        Players,
        Settings,
        OfficialGameGroup,
        Stats,
        Achievements,
    }

    public struct UtilsGetImageSizeResult
    {
        public bool Result;
        public uint Width;
        public uint Height;
    }
}

namespace ManagedSteam.CallbackStructures
{
    public struct PersonaStateChange
    {
        public SteamID SteamID;
        public int ChangeFlags;
    }

    public struct LobbyCreated
    {
        public bool Success;
        public SteamID SteamIDLobby;
    }

    public struct LobbyEnter
    {
        public SteamID SteamIDLobby;
        public bool Locked;
    }

    public struct LobbyDataUpdate
    {
        public SteamID SteamIDLobby;
        public SteamID SteamIDMember;
        public bool Success;
    }

    public struct LobbyInvite
    {
        public SteamID SteamIDUser;
        public SteamID SteamIDLobby;
    }

    public struct GameLobbyJoinRequested
    {
        public SteamID LobbyID;
        public SteamID SteamIDFriend;
    }

    public struct MicroTxnAuthorizationResponse
    {
        public uint AppID;
        public ulong OrderID;
        public bool Authorized;
    }
}
