// A Steam player's summary, as the game server's GetSteamPlayerInfo command returns it.
public class SteamPlayerInfo
{
    public string avatarMedium;
}
