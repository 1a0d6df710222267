using UnityEngine;

public partial class PlayerProfileData : MonoBehaviour
{
    // The Steam build's sign-in, as SetNonGameCenterUserIOS is the iOS one: the Steam user becomes the primary user,
    // which loads that user's savegame from the Steam Cloud (or starts a new one) and logs in to the game server.
    public void SetSteamUser()
    {
        string id = Steamworks.SteamInterface.User.GetSteamID().ToString();
        string name = Steamworks.SteamInterface.Friends.GetPersonaName();
        SetFacebookUserNameAndPicture(name + ",");
        SetFacebookUserAndAccessToken(id + " s:" + id);
        SetPageParams("");
        SetUserCurrencyConversion("USD,0.1,100");
    }
}
