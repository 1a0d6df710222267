// A friend of the player (Facebook, public, Steam or Game Center), with the online state and the game-server presence the friends lists show.
using System.Reflection;

public class PlayerFacebookFriend
{
    public enum FriendSource
    {
        FACEBOOK,
        PUBLIC_FRIEND,
        STEAM,
        GAMECENTER,
    }

    public enum FriendStatus
    {
        OFFLINE,
        ONLINE,
        IN_GAME,
    }

    public string name;
    public string facebookId;
    public FriendSource source;
    public bool recentlyPlayed { get; set; }

    // presence reported by the game server
    public string session { get; set; }
    public string raceName;
    public int numPlayers;

    /// <summary>
    /// Starts OFFLINE and changes only through SetStatus, SetInGame and SetPresence; IsOnline
    /// counts both ONLINE and IN_GAME as online.
    /// </summary>
    protected FriendStatus status = FriendStatus.OFFLINE;

    public PlayerFacebookFriend(string facebookId, string name, FriendSource source)
    {
        this.facebookId = facebookId;
        this.name = name;
        this.source = source;
        // Session starts empty, the same value SetPresence stores when there is no session.
        session = string.Empty;
    }

    public bool IsInGame()
    {
        return status == FriendStatus.IN_GAME;
    }

    public bool IsOnline()
    {
        return status != FriendStatus.OFFLINE;
    }

    /// <summary>
    /// A friend is joinable only when IN_GAME and with a non-empty session, so an in-game friend
    /// without a session id cannot be joined.
    /// </summary>
    public bool IsJoinable()
    {
        return IsInGame() && !string.IsNullOrEmpty(session);
    }

    public void SetStatus(FriendStatus newStatus)
    {
        status = newStatus;
    }

    public void SetInGame()
    {
        status = FriendStatus.IN_GAME;
    }

    // null: the server knows of no presence for this friend
    public void SetPresence(FriendPresenceResponse presence)
    {
        // Any presence marks the friend IN_GAME, and a null session from the server is stored as
        // empty.
        if (presence != null)
        {
            status = FriendStatus.IN_GAME;
            raceName = presence.raceName;
            session = presence.session != null ? presence.session : string.Empty;
            numPlayers = presence.numPlayers;
        }
        else
        {
            // Losing presence drops an IN_GAME friend to OFFLINE, but an ONLINE status is left as
            // it was; race data is cleared in both cases.
            if (status == FriendStatus.IN_GAME)
            {
                status = FriendStatus.OFFLINE;
            }
            raceName = null;
            session = string.Empty;
            numPlayers = 0;
        }
    }

    [Obfuscation(Exclude=true)]
    public class ResponseForPresence
    {
        public FriendsPresenceResponseArray FriendsPresence;
    }

    [Obfuscation(Exclude=true)]
    public class ResponseArrayForPresence
    {
        public ResponseForPresence[] responses;
        public ResponseError error;
    }

    [Obfuscation(Exclude=true)]
    public class FriendsPresenceResponseArray
    {
        public FriendPresenceResponse[] presences;
    }

    [Obfuscation(Exclude=true)]
    public class FriendPresenceResponse
    {
        public string userId;
        public string raceName;
        public string session;
        public int numPlayers;
    }
}
