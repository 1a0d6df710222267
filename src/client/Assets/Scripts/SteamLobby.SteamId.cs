/*
 * Gives SteamLobby its Steam id conversion by handing the string to
 * SteamAvatarLoader.ConvertToSteamID.
 */
using SteamTypes = ManagedSteam.SteamTypes;

public partial class SteamLobby
{
    static bool ConvertToSteamID(string id, out SteamTypes.SteamID steamId)
    {
        return SteamAvatarLoader.ConvertToSteamID(id, out steamId);
    }
}
