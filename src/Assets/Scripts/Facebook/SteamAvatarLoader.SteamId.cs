using System;
using ManagedSteam.SteamTypes;

public partial class SteamAvatarLoader
{
    // a steam id (user or lobby) is written as its number
    public static bool ConvertToSteamID(string id, out SteamID steamId)
    {
        ulong parsedId = 0u;
        // Fails on null, empty, negative, fractional or over-range text, such as anything above
        // 18446744073709551615.
        if (UInt64.TryParse(id, out parsedId))
        {
            steamId = new SteamID(parsedId);
            return true;
        }

        // A failed parse still gives an id of 0, so callers must test the result, not the id.
        steamId = new SteamID(0u);
        return false;
    }
}
