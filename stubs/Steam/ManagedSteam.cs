// Stand-in for the ManagedSteam plug-in and its Steamworks entry (Steamworks.SteamInterface): a local sign-in/platform service.
// User id and name from settings (env GAME_STEAM_USER_ID, GAME_STEAM_USER_NAME), Cloud files in <persistentDataPath>/SteamCloud/<user id>,
// no friends online, no avatars, lobbies exist only in this process, overlays do nothing, micro-transactions are never authorised.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using ManagedSteam;
using ManagedSteam.CallbackStructures;
using ManagedSteam.SteamTypes;

public static class Steamworks
{
    private static Steam instance;

    public static Steam SteamInterface
    {
        get
        {
            if (instance == null) instance = new Steam();
            return instance;
        }
    }
}

namespace ManagedSteam
{
    public interface IFriends
    {
        event CallbackEvent<ManagedSteam.CallbackStructures.PersonaStateChange> PersonaStateChange;
        event CallbackEvent<ManagedSteam.CallbackStructures.GameLobbyJoinRequested> GameLobbyJoinRequested;
        string GetPersonaName();
        ImageHandle GetMediumFriendAvatar(SteamID steamIDFriend);
        bool RequestUserInformation(SteamID steamIDUser, bool requireNameOnly);
        void ActivateGameOverlay(OverlayDialog dialog);
    }

    public interface IUtils
    {
        UtilsGetImageSizeResult GetImageSize(ImageHandle image);
        bool GetImageRGBA(ImageHandle image, IntPtr dest, int destBufferSize);
    }

    public interface ICloud
    {
        bool Exists(string fileName);
        int GetSize(string fileName);
        int Read(string fileName, IntPtr data, int dataSize);
        bool Write(string fileName, IntPtr data, int dataSize);
        bool Delete(string fileName);
    }

    public interface IUser
    {
        event CallbackEvent<ManagedSteam.CallbackStructures.MicroTxnAuthorizationResponse> MicroTxnAuthorizationResponse;
        SteamID GetSteamID();
    }

    public interface IStats
    {
        bool ResetAllStats(bool achievementsToo);
        bool StoreStats();
    }

    public interface IMatchmaking
    {
        event CallbackEvent<ManagedSteam.CallbackStructures.LobbyInvite> LobbyInvite;
        event ResultEvent<ManagedSteam.CallbackStructures.LobbyCreated> LobbyCreatedResult;
        event CallbackEvent<ManagedSteam.CallbackStructures.LobbyDataUpdate> LobbyDataUpdate;
        event ResultEvent<ManagedSteam.CallbackStructures.LobbyEnter> LobbyEnterResult;
        void CreateLobby(LobbyType lobbyType, int maxMembers);
        void JoinLobby(SteamID steamIDLobby);
        void LeaveLobby(SteamID steamIDLobby);
        bool InviteUserToLobby(SteamID steamIDLobby, SteamID steamIDInvitee);
        bool SetLobbyData(SteamID steamIDLobby, string key, string value);
        string GetLobbyData(SteamID steamIDLobby, string key);
        bool RequestLobbyData(SteamID steamIDLobby);
    }

    public class Steam
    {
        public const ulong DefaultUserId = 76561190000000001UL;

        public SteamID UserId;
        public string UserName;
        public string CloudFolder;

        private readonly LocalFriends friends;
        private readonly LocalCloud cloud;
        private readonly LocalUser user;
        private readonly LocalStats stats;
        private readonly LocalMatchmaking matchmaking;
        private readonly LocalUtils utils;

        public Steam()
        {
            ulong id;
            string idSetting = Environment.GetEnvironmentVariable("GAME_STEAM_USER_ID");
            if (string.IsNullOrEmpty(idSetting) || !ulong.TryParse(idSetting, NumberStyles.Integer, CultureInfo.InvariantCulture, out id)) id = DefaultUserId;
            UserId = new SteamID(id);
            string name = Environment.GetEnvironmentVariable("GAME_STEAM_USER_NAME");
            UserName = string.IsNullOrEmpty(name) ? "Player" : name;
            friends = new LocalFriends(this);
            cloud = new LocalCloud(this);
            user = new LocalUser(this);
            stats = new LocalStats();
            matchmaking = new LocalMatchmaking(this);
            utils = new LocalUtils();
        }

        public IFriends Friends { get { return friends; } }
        public IUtils Utils { get { return utils; } }
        public ICloud Cloud { get { return cloud; } }
        public IUser User { get { return user; } }
        public IStats Stats { get { return stats; } }
        public IMatchmaking Matchmaking { get { return matchmaking; } }

        internal string CloudPath
        {
            get
            {
                if (!string.IsNullOrEmpty(CloudFolder)) return CloudFolder;
                return Path.Combine(UnityEngine.Application.persistentDataPath, "SteamCloud", UserId.ToString());
            }
        }
    }

    internal class LocalFriends : IFriends
    {
        private readonly Steam steam;
        public LocalFriends(Steam steam) { this.steam = steam; }

        public event CallbackEvent<ManagedSteam.CallbackStructures.PersonaStateChange> PersonaStateChange;
        public event CallbackEvent<ManagedSteam.CallbackStructures.GameLobbyJoinRequested> GameLobbyJoinRequested;

        public string GetPersonaName() { return steam.UserName; }

        // no avatars here
        public ImageHandle GetMediumFriendAvatar(SteamID steamIDFriend) { return new ImageHandle(0); }

        // nothing to fetch: the answer is final, no PersonaStateChange follows
        public bool RequestUserInformation(SteamID steamIDUser, bool requireNameOnly) { return false; }

        public void ActivateGameOverlay(OverlayDialog dialog) { }
    }

    internal class LocalUtils : IUtils
    {
        public UtilsGetImageSizeResult GetImageSize(ImageHandle image) { return new UtilsGetImageSizeResult(); }
        public bool GetImageRGBA(ImageHandle image, IntPtr dest, int destBufferSize) { return false; }
    }

    internal class LocalCloud : ICloud
    {
        private readonly Steam steam;
        public LocalCloud(Steam steam) { this.steam = steam; }

        private string PathOf(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || fileName.IndexOfAny(new char[] { '/', '\\' }) >= 0 || fileName == "." || fileName == "..")
                return null;
            return Path.Combine(steam.CloudPath, fileName);
        }

        public bool Exists(string fileName)
        {
            string p = PathOf(fileName);
            return p != null && File.Exists(p);
        }

        public int GetSize(string fileName)
        {
            string p = PathOf(fileName);
            if (p == null || !File.Exists(p)) return 0;
            return (int)new FileInfo(p).Length;
        }

        public int Read(string fileName, IntPtr data, int dataSize)
        {
            string p = PathOf(fileName);
            if (p == null || !File.Exists(p) || data == IntPtr.Zero || dataSize <= 0) return 0;
            byte[] bytes;
            try { bytes = File.ReadAllBytes(p); }
            catch (IOException) { return 0; }
            int n = Math.Min(bytes.Length, dataSize);
            Marshal.Copy(bytes, 0, data, n);
            return n;
        }

        public bool Write(string fileName, IntPtr data, int dataSize)
        {
            string p = PathOf(fileName);
            if (p == null || dataSize < 0 || (data == IntPtr.Zero && dataSize > 0)) return false;
            byte[] bytes = new byte[dataSize];
            if (dataSize > 0) Marshal.Copy(data, bytes, 0, dataSize);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(p));
                string tmp = p + ".tmp";
                File.WriteAllBytes(tmp, bytes);
                File.Move(tmp, p, true);
                return true;
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }

        public bool Delete(string fileName)
        {
            string p = PathOf(fileName);
            if (p == null || !File.Exists(p)) return false;
            try { File.Delete(p); return true; }
            catch (IOException) { return false; }
        }
    }

    internal class LocalUser : IUser
    {
        private readonly Steam steam;
        public LocalUser(Steam steam) { this.steam = steam; }

        // nothing here starts a micro-transaction, so no authorisation ever arrives (it would report Authorized = false)
        public event CallbackEvent<ManagedSteam.CallbackStructures.MicroTxnAuthorizationResponse> MicroTxnAuthorizationResponse;

        public SteamID GetSteamID() { return steam.UserId; }
    }

    /// <summary>
    /// Both methods report success but store nothing, so no stat is cleared or saved; in Steamworks
    /// they clear the user's stats (and achievements too when asked) or send them to the Steam
    /// servers.
    /// </summary>
    internal class LocalStats : IStats
    {
        public bool ResetAllStats(bool achievementsToo) { return true; }
        public bool StoreStats() { return true; }
    }

    // Lobbies exist only in this process: creating one raises LobbyCreatedResult then LobbyEnterResult at once;
    // joining or asking for the data of a lobby not made here fails.
    internal class LocalMatchmaking : IMatchmaking
    {
        private const ulong LobbyIdBase = 0x0186000000000000UL;
        private readonly Steam steam;
        private readonly Dictionary<SteamID, Dictionary<string, string>> lobbies = new Dictionary<SteamID, Dictionary<string, string>>();
        private ulong nextLobby = 1;

        public LocalMatchmaking(Steam steam) { this.steam = steam; }

        public event CallbackEvent<ManagedSteam.CallbackStructures.LobbyInvite> LobbyInvite;
        public event ResultEvent<ManagedSteam.CallbackStructures.LobbyCreated> LobbyCreatedResult;
        public event CallbackEvent<ManagedSteam.CallbackStructures.LobbyDataUpdate> LobbyDataUpdate;
        public event ResultEvent<ManagedSteam.CallbackStructures.LobbyEnter> LobbyEnterResult;

        public void CreateLobby(LobbyType lobbyType, int maxMembers)
        {
            SteamID id = new SteamID(LobbyIdBase + nextLobby++);
            lobbies[id] = new Dictionary<string, string>();
            var created = LobbyCreatedResult;
            if (created != null) created(new ManagedSteam.CallbackStructures.LobbyCreated { Success = true, SteamIDLobby = id }, false);
            var entered = LobbyEnterResult;
            if (entered != null) entered(new ManagedSteam.CallbackStructures.LobbyEnter { SteamIDLobby = id }, false);
        }

        public void JoinLobby(SteamID steamIDLobby)
        {
            bool known = lobbies.ContainsKey(steamIDLobby);
            var entered = LobbyEnterResult;
            if (entered != null) entered(new ManagedSteam.CallbackStructures.LobbyEnter { SteamIDLobby = steamIDLobby }, !known);
        }

        public void LeaveLobby(SteamID steamIDLobby)
        {
            lobbies.Remove(steamIDLobby);
        }

        // nobody else is here to receive it
        public bool InviteUserToLobby(SteamID steamIDLobby, SteamID steamIDInvitee)
        {
            return lobbies.ContainsKey(steamIDLobby);
        }

        public bool SetLobbyData(SteamID steamIDLobby, string key, string value)
        {
            Dictionary<string, string> data;
            if (key == null || !lobbies.TryGetValue(steamIDLobby, out data)) return false;
            data[key] = value ?? string.Empty;
            return true;
        }

        public string GetLobbyData(SteamID steamIDLobby, string key)
        {
            Dictionary<string, string> data;
            string value;
            if (key != null && lobbies.TryGetValue(steamIDLobby, out data) && data.TryGetValue(key, out value)) return value;
            return string.Empty;
        }

        public bool RequestLobbyData(SteamID steamIDLobby)
        {
            bool known = lobbies.ContainsKey(steamIDLobby);
            var update = LobbyDataUpdate;
            if (update != null) update(new ManagedSteam.CallbackStructures.LobbyDataUpdate { SteamIDLobby = steamIDLobby, SteamIDMember = steamIDLobby, Success = known });
            return true;
        }
    }
}
