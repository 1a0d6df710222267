/*
 * Part of the player profile component that takes login, friend, request and page data handed in
 * as strings from the page or platform layer, and turns it into profile state and batched server
 * calls. Most server work is a JSON array of commands built by concatenation and posted by a
 * coroutine; most of these arrays end with the result of GenerateAdditionalServerUpdateCommands. A
 * change of user, friends or crew is announced through OOB.BroadcastAll("onPlayerDataChanged") and
 * C# events. When a race ends, rewards, level-ups and local stats are applied first, then the
 * SetRaceTime command is posted. A failed post shows a dialog only when useSavefile is off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using MiniJSON;
using UnityEngine;

public partial class PlayerProfileData : MonoBehaviour
{
    /// <summary>
    /// Waits for login data to arrive from outside; if none has come, it runs the usual setup calls
    /// itself with placeholder values so the game can continue.
    /// </summary>
    IEnumerator JavascriptNoResponseTimeout()
    {
        yield return new WaitForSeconds(5.0f);
        // A non-null PrimaryUserId means SetFacebookUserAndAccessToken already ran, so the
        // fallback is skipped.
        if (PrimaryUserId == null)
        {
            //As an awful fail safe, lets just fake the user and see how far we get
            SetFacebookUserNameAndPicture("Developer,");
            // "0 noauth" gives user id "0" and token "noauth" after the split on space; this call
            // also starts the login refresh.
            SetFacebookUserAndAccessToken("0 noauth");
            SetFacebookAppFriends("");
            // Sets challenge to 0 and adds no locale key, so the language is not changed here.
            SetPageParams("challenge=0");
            SetupDefaultData();
        }
    }

    void OnDestroy()
    {
        
    }

    /// <summary>
    /// Expects "userId accessToken" separated by one space; a string without a space leaves tokens
    /// with one entry, and the tokens[1] reads below throw. When the id and token both match the
    /// stored ones, nothing happens, so repeated calls with the same login do no work.
    /// </summary>
    public void SetFacebookUserAndAccessToken(string token)
    {
        string[] tokens = token.Split(new Char[] { ' ' });

        // Ids are logged only outside PROD.
        if (OOB.environment != OOB.Environment.PROD)
        {
            Debug.Log("Primary User   : " + tokens[0]);
            print("Primary Access_token received");
        }


        bool userChanged = false;

        // Either a new id or a new token counts as a change; both are replaced together below.
        if (PrimaryUserId == null || !PrimaryUserId.Equals(tokens[0]))
        {
            userChanged = true;
        }

        if (PrimaryAccessToken == null || !PrimaryAccessToken.Equals(tokens[1]))
        {
            userChanged = true;
        }

        if (!userChanged)
        {
            return;
        }


        PrimaryUserId = tokens[0];
        PrimaryAccessToken = tokens[1];

        // A token starting with "k:" sets the kongregate flag.
        if (PrimaryAccessToken.StartsWith("k:"))
        {
            kongregate = true;
        }

        // In savefile mode the change is broadcast at once, before any server reply; LoadSavegame
        // runs only when steam is also set.
        if (useSavefile)
        {
            //Load Last Local Savefile
            if (steam) LoadSavegame();

            //Send an event off to say the player data has been recalculated
            var onPlayerDataChangedParams = new OnPlayerDataChangedParams();
            onPlayerDataChangedParams.loginChanged = true;

            // CarnageConfig gets a chance to adjust this profile before listeners see the event.
            CarnageConfig.OverridePlayerProfileData(this, onPlayerDataChangedParams);

            OOB.BroadcastAll("onPlayerDataChanged", onPlayerDataChangedParams);
        }

        string json =
            "[";

        // The upgrade, level, player, vehicle and unlock commands are only requested when not
        // using a savefile; challenges, messages, presence and proxy are requested in both modes.
        if (!useSavefile)
        {
            json += 
            "{\"command\" : \"GetUpgrades\", \"steam\" : " + (steam ? "true" : "false") + "},"
            + "{\"command\" : \"GetExperienceLevels\"},"
            + "{\"command\" : \"GetPrivatePlayer\", \"id\" : \"" + PrimaryUserId + "\", \"CalcDailyRewards\":true},"
            + "{\"command\" : \"GetUnlockedUpgrades\", \"id\" : \"" + PrimaryUserId + "\"},"
            + "{\"command\" : \"GetPlayerVehicles\", \"id\" : \"" + PrimaryUserId + "\"},"
            + "{\"command\" : \"GetVehicleUse\", \"id\" : \"" + PrimaryUserId + "\"},";
        }

        // GetSetPresenceCommand returns one object with no trailing comma, so the GetProxy command
        // below adds its own leading comma.
        json +=
            "{\"command\" : \"GetCompletedChallenges\", \"id\" : \"" + PrimaryUserId + "\", \"language\" : \"" + Language.CurrentLanguage() + "\"},"
            + "{\"command\" : \"GetMessages\", \"language\" : \"" + Language.CurrentLanguage() + "\"},"
            + GetSetPresenceCommand();

        json += ",{\"command\" : \"GetProxy\"}";

        json +=
            "]";

        // Passes true to Refresh here; the reload methods further down pass false.
        StartCoroutine(Refresh(json, true));

        // Messaging is started from the primary login only when this flag is set;
        // SetSecondaryUserAndAccessToken starts it with the secondary login when the flag is
        // clear.
        if (usePrimaryUserIdForPubNubMatchInvites)
        {
            StartCoroutine(SetupPlayerMessaging());
        }
    }
     
    /// <summary>
    /// Same change test as the primary login, on id and token; the user name alone changing does
    /// not count and is not stored if nothing else changed.
    /// </summary>
    public void SetSecondaryUserAndAccessToken(string userId, string userName, string token)
    {
        if (OOB.environment != OOB.Environment.PROD)
        {
            Debug.Log("Secondary User   : " + userId);
            Debug.Log("Secondary User Name : " + userName);
            print("Secondary Access_token received");
        }

        bool userChanged = false;

        if (SecondaryUserId == null || !SecondaryUserId.Equals(userId))
        {
            userChanged = true;
        }

        if (SecondaryAccessToken == null || !SecondaryAccessToken.Equals(token))
        {
            userChanged = true;
        }

        if (!userChanged)
        {
            return;
        }

        SecondaryUserId = userId;
        SecondaryAccessToken = token;
        SecondaryUserName = userName;

        // Sets the SendSecondaryUserIdToServer flag after a change of secondary login.
        SendSecondaryUserIdToServer = true;

        //Send an event off to say the player data has been recalculated
        var onPlayerDataChangedParams = new OnPlayerDataChangedParams();
        onPlayerDataChangedParams.secondaryUserChanged = true;

        CarnageConfig.OverridePlayerProfileData(this, onPlayerDataChangedParams);

        OOB.BroadcastAll("onPlayerDataChanged", onPlayerDataChangedParams);

        if (!usePrimaryUserIdForPubNubMatchInvites)
        {
            StartCoroutine(SetupPlayerMessaging(SecondaryUserId, SecondaryAccessToken));
        }

    }

    /// <summary>
    /// Builds one SetPresence command. race is empty when no RaceLogic exists; session is the game
    /// name for friends matches, the host guid for quick matches, and empty otherwise.
    /// </summary>
    public string GetSetPresenceCommand()
    {
        Logger.AddMessage("Updating presence!", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);

        string race = string.Empty;

        if (RaceLogic.Instance)
        {
            race = RaceLogic.Instance.raceSceneName;
        }

        string session = string.Empty;

        if (NetworkManager.Instance.matchType == NetworkManager.eMatchType.FriendsMatch)
        {
            session = NetworkManager.Instance.currentGameName;
        }
        else if (NetworkManager.Instance.matchType == NetworkManager.eMatchType.QuickMatch)
        {
            session = NetworkManager.Instance.hostGuid;
        }

        // Adds one for the local player, so a solo race sends 1 and a race with three remote
        // racers sends 4.
        int numPlayers = RacerManager.GetInstance().GetRemoteRacerPlayerCount() + 1;

        // id2 is only included when a secondary user is set.
        return "{\"command\" : \"SetPresence\", \"id\" : \"" + PrimaryUserId + "\""
                                + (SecondaryUserId != null ? ",\"id2\" : \"" + SecondaryUserId + "\"" : string.Empty) + ", \"race\" : \"" + race + "\", \"session\": \"" + session + "\", \"numPlayers\" : " + numPlayers + "}";

    }

    /// <summary>
    /// Wraps the presence command in the signed envelope. PrimaryAccessTokenJsonEncoded is inserted
    /// without added quotes, so it must already be a JSON string literal. The closing quote after
    /// the id (or after id2 when a secondary user exists) comes from the trailing "\",".
    /// </summary>
    public string GetSetPresenceSignedRequest()
    {
        string content = "{\"signed_request\":" + PrimaryAccessTokenJsonEncoded + ",\"id\":\"" + PrimaryUserId +
                         (SecondaryUserId != null ? "\",\"signed_request2\":\"" + SecondaryAccessToken + "\",\"id2\":\"" + SecondaryUserId : string.Empty) + "\"," +
                         "\"commands\":[ " + GetSetPresenceCommand() + "]}";
        return content;
    	
    }

    /// <summary>
    /// Only the text before the first comma is kept as the user name; "Developer," gives
    /// "Developer".
    /// </summary>
    public void SetFacebookUserNameAndPicture(string token)
    {
        string[] tokens = token.Split(new char[] { ',' });
        PrimaryUserName = tokens[0];

        print("UserName: " + PrimaryUserName);


    }

    public void SetFacebookAllFriends(string fbdata)
    {
        AddFacebookAllFriends(fbdata, PlayerFacebookFriend.FriendSource.FACEBOOK);
    }

    /// <summary>
    /// The AllFriendsChanged event fires only when the list reports that the add changed it; the
    /// return value passes that result on.
    /// </summary>
    public bool AddFacebookAllFriends(string fbdata, PlayerFacebookFriend.FriendSource source)
    {
        if (OOB.environment != OOB.Environment.PROD)
        {
            Debug.Log("Setting facebook ALL Friends --" + fbdata);
        }
        bool changed = facebookAllFriends.Add(fbdata, source);
        if (changed && AllFriendsChanged != null)
        {
            AllFriendsChanged();
        }
        return changed;
    }

    /// <summary>
    /// Clearing goes through the same Add call with null data for the given source, so the event
    /// rule is the same as for adding.
    /// </summary>
    public bool ClearFacebookAllFriends(PlayerFacebookFriend.FriendSource source)
    {
        bool changed = false;
        changed = facebookAllFriends.Add(null,source);
        
        if (changed && AllFriendsChanged != null)
        {
            AllFriendsChanged();
        }
        return changed;
    }

    public void SetFacebookAppFriends(string fbdata)
    {
        AddFacebookAppFriends(fbdata, PlayerFacebookFriend.FriendSource.FACEBOOK);
    }

    /// <summary>
    /// Unlike the all-friends version, onPlayerDataChanged with friendslistChanged is broadcast on
    /// every call, even when nothing changed; AppFriendsChanged fires only on a change.
    /// </summary>
    public bool AddFacebookAppFriends(string fbdata, PlayerFacebookFriend.FriendSource source)
    {
        if (OOB.environment != OOB.Environment.PROD)
        {
            Debug.Log("Setting facebook APP Friends --" + fbdata);
        }
        bool changed = facebookAppFriends.Add(fbdata, source);

        //Send an event off to say the player data has been changed
        var onPlayerDataChangedParams = new OnPlayerDataChangedParams();
        onPlayerDataChangedParams.friendslistChanged = true;

        OOB.BroadcastAll("onPlayerDataChanged", onPlayerDataChangedParams);

        if (changed && AppFriendsChanged != null)
        {
            AppFriendsChanged();
        }
        return changed;
    }

    /// <summary>
    /// Clearing app friends raises only AppFriendsChanged on a change; no onPlayerDataChanged
    /// broadcast is sent here.
    /// </summary>
    public bool ClearFacebookAppFriends(PlayerFacebookFriend.FriendSource source)
    {
        bool changed = facebookAppFriends.Add(null,source);

        if (changed && AppFriendsChanged != null)
        {
            AppFriendsChanged();
        }
        return changed;
    }

    /// <summary>
    /// Rebuilds the crew from the ids saved for this user, keeping only ids that are also app
    /// friends; saved ids with no matching app friend are dropped from the in-memory crew.
    /// Initialized is set even when the save has no crew list.
    /// </summary>
    public void SetupFacebookCrewMembers(string facebookId)
    {
        facebookCrew.Clear();
        List<String> crewMemberIds = savegame.GetCrewMembers(facebookId);

        if (crewMemberIds != null)
        {
            foreach (string crewMemberId in crewMemberIds)
            {
                PlayerFacebookFriend friend;
                if (facebookAppFriends.TryGetValue(crewMemberId, out friend))
                {
                    facebookCrew.AddEntry(friend);
                }
            }
        }

        facebookCrew.Initialized = true;
        OnPlayerDataChangedParams onPlayerDataChangedParams = new OnPlayerDataChangedParams();
        onPlayerDataChangedParams.friendslistChanged = true;
        OOB.BroadcastAll("onPlayerDataChanged", onPlayerDataChangedParams);

        if (CrewChanged != null)
        {
            CrewChanged();
        }

        
    }

    //testing
    public void TestSetCrewMembers(string[] crew, bool showUnlocks)
    {
        // Does not clear the crew first, so entries add to what is already there; each match is
        // also saved under owner id "0".
        if (crew != null)
        {
            foreach (string crewMemberId in crew)
            {
                PlayerFacebookFriend friend;
                if (facebookAppFriends.TryGetValue(crewMemberId, out friend))
                {
                    facebookCrew.AddEntry(friend);
                    savegame.AddCrewMember("0", friend.facebookId);
                }
            }
            // Setting lastCrewUnlockCount to the current crew size makes the new members count as
            // already shown.
            if (showUnlocks == false)
            {
                //hiding the unlocks
                savegame.lastCrewUnlockCount = facebookCrew.Count;
            }
        }
        facebookCrew.Initialized = true;
        
    
        if (CrewChanged != null)
        {
            CrewChanged();
        }        
    }

    //testing
    public void ClearCrewMembers()
    {
        facebookCrew.Clear();
        if (CrewChanged != null)
        {
            CrewChanged();
        }
    }

    //testing
    public void ClearCrewDebug()
    {
        // Resets the saved crew and rebuilds the in-memory crew from the primary user's saved ids.
        savegame.ResetCrewMembersDebug();
        SetupFacebookCrewMembers(PrimaryUserId);
        if (CrewChanged != null)
        {
            CrewChanged();
        }
    }

    /// <summary>
    /// Builds a space-separated list of app-friend ids. With friends 11 and 22 it returns "11 22 "
    /// plus the player's own id when includeYourself is true, otherwise "11 22" with the trailing
    /// space trimmed.
    /// </summary>
    public string GetFacebookFriendsToString( bool includeYourself)
    {
        string facebookCrewString = "";

        if (facebookAppFriends != null)
        {
            foreach (PlayerFacebookFriend friend in facebookAppFriends)
            {
                facebookCrewString = facebookCrewString + friend.facebookId + " ";
            }
        }

        if (includeYourself)
        {
            return facebookCrewString + PrimaryUserId;
        }
        else
        {
            return facebookCrewString.TrimEnd(new Char[] { ' ' });
        }
    }

    /// <summary>
    /// Parses a JSON object with a data array of requests and converts each entry; if parsing gives
    /// null or no data, nothing is replaced and the previous requests stay in place.
    /// </summary>
    public void SetFacebookAppRequests(string jsonResult)
    {
        JsonReader jsonReader = new JsonReader(jsonResult);
        FacebookAppRequestArrayJson appRequestJson =
            (FacebookAppRequestArrayJson)jsonReader.Deserialize(typeof(FacebookAppRequestArrayJson));

        if (appRequestJson != null && appRequestJson.data != null)
        {
            List<FacebookAppRequest> parsedAppRequests = new List<FacebookAppRequest>(appRequestJson.data.Length);

            foreach (FacebookAppRequestJson appRequest in appRequestJson.data)
            {
                FacebookAppRequest appRequestTemp = new FacebookAppRequest();
                appRequestTemp.SetValues(appRequest);
                parsedAppRequests.Add(appRequestTemp);
            }
            SetFacebookAppRequests(parsedAppRequests);
        }
    }

    /// <summary>
    /// Splits the requests by their data field. "crewaccept" requests from a known friend add that
    /// friend to the crew and to the saved crew; "crewinvite" requests build a fresh invite list. A
    /// crewaccept is queued for deletion even when the sender is not found among all friends.
    /// </summary>
    public void SetFacebookAppRequests(List<FacebookAppRequest> appRequests)
    {
        facebookAppRequests = appRequests;

        //Check for Crew members
        bool somethingChanged = false;
        // The accepted list is rebuilt on every call, so it holds only accepts found in this
        // batch.
        crewAcceptedRequestFriends.Clear();
        PlayerFacebookFriendList newCrewInviteFriends = new PlayerFacebookFriendList();

        List<FacebookAppRequest> requestsToDelete = new List<FacebookAppRequest>();
        foreach (FacebookAppRequest appRequest in facebookAppRequests)
        {
            // crewaccept needs a toId because it is used as the owner when saving the crew member;
            // crewinvite does not.
            if (appRequest.data != null && appRequest.fromId != null && appRequest.toId != null && appRequest.data.Equals("crewaccept"))
            {
                PlayerFacebookFriend friend;
                if (facebookAllFriends.TryGetValue(appRequest.fromId, out friend))
                {
                    // A sender already in the crew is not added or reported again, but the save
                    // call below still runs.
                    if (!facebookCrew.ContainsKey(friend.facebookId))
                    {
                        crewAcceptedRequestFriends.AddEntry(friend);
                        facebookCrew.AddEntry(friend);
                        //Make sure this guy is in nearby
                        friend.recentlyPlayed = true;
                        somethingChanged = true;
                    }
                    //Make absolutely sure the request is in the database
                    savegame.AddCrewMember(appRequest.toId, appRequest.fromId);
                }
                requestsToDelete.Add(appRequest);
            }
            else if (appRequest.data != null && appRequest.fromId != null && appRequest.data.Equals("crewinvite"))
            {
                PlayerFacebookFriend friend;
                if (facebookAllFriends.TryGetValue(appRequest.fromId, out friend))
                {
                    // seenFriendRequests keeps every sender seen on earlier calls, so an invite
                    // from the same sender enters the new list only the first time it is seen.
                    if (!seenFriendRequests.ContainsKey(appRequest.fromId))
                    {
                        seenFriendRequests.Add(appRequest.fromId, appRequest.fromId);
                        newCrewInviteFriends.AddEntry(friend);
                        // An invite only counts as a change when the sender was not in the
                        // previous invite list.
                        if (!crewInviteRequestFriends.ContainsKey(friend.facebookId))
                        {
                            somethingChanged = true;
                        }
                    }
                }
            }
        }

        // delete all the crew accept requests
        OobFacebookManager fbm = GetComponent<OobFacebookManager>();
        // Deletion needs an OobFacebookManager on this same GameObject; without one the crewaccept
        // requests are not deleted here.
        if (fbm)
        {
            foreach (FacebookAppRequest appRequest in requestsToDelete)
            {
                fbm.DeleteAppRequest(appRequest);
            }
        }

        crewAcceptedRequestFriends.Initialized = true;
        // The invite list is replaced, not merged, so it holds only the senders first seen in this
        // batch.
        crewInviteRequestFriends = newCrewInviteFriends;
        crewInviteRequestFriends.Initialized = true;

        if (somethingChanged)
        {
            //Send an event off to say the player data has been changed
            var onPlayerDataChangedParams = new OnPlayerDataChangedParams();
            onPlayerDataChangedParams.crewDataChanged = true;
            OOB.BroadcastAll("onPlayerDataChanged", onPlayerDataChangedParams);
        }
    }
    
    /// <summary>
    /// Expects "name,rate,offset", for example "USD,0.1,2". With fewer than three parts it falls
    /// back to CR, rate 1 and offset 1. The rate is parsed with the invariant culture so "0.1"
    /// reads the same everywhere; int.Parse uses the current culture and throws on a part that is
    /// not a whole number.
    /// </summary>
    public void SetUserCurrencyConversion(string fbData)
    {
        string[] fbDataRates = fbData.Split(new char[]{','});
        if (fbDataRates.Length >= 3)
        {
            facebookCurrencyName = fbDataRates[0];
            facebookCurrencyExchangeInv = float.Parse(fbDataRates[1], System.Globalization.CultureInfo.InvariantCulture);
            facebookCurrencyOffset = int.Parse(fbDataRates[2]);
        }
        else
        {
            facebookCurrencyName = "CR";
            facebookCurrencyExchangeInv = 1.0f;
            facebookCurrencyOffset = 1;
        }
    }

    /// <summary>
    /// Parses "key=value&amp;key=value" into a new dictionary that replaces the old one.
    /// Dictionary.Add throws if a key is repeated in the string.
    /// </summary>
    public void SetPageParams(string pageParamsEncoded)
    {
        pageParams = new Dictionary<string, string>();

        if (pageParams!= null)
        {
            string[] splitPageParams = pageParamsEncoded.Split(new char[] { '&' });

            foreach (String pageParam in splitPageParams)
            {
                // Splitting into at most two parts keeps any '=' inside a value; a part with no
                // '=' is stored with a null value.
                string[] paramKeyValue = pageParam.Split(new char[] { '=' }, 2);
                pageParams.Add(paramKeyValue[0], paramKeyValue.Length > 1 ? paramKeyValue[1] : null);

                // A locale entry such as locale=fr_FR switches the game language as it is read.
                if ((paramKeyValue[0] == "locale") && (paramKeyValue.Length > 1))
                {
                    Debug.Log("Got locale from page params = " + paramKeyValue[1]);
                    SetLanguage(paramKeyValue[1]);
                }
            }
        }
    }

    /// <summary>
    /// A configured override language takes precedence over the page locale.
    /// </summary>
    private void SetLanguage(string langAndRegionCode)
    {
        if (CarnageConfig.overrideLanguage != null)
        {
            Debug.Log("Overriding language to: " + CarnageConfig.overrideLanguage);
            Language.SwitchLanguage(CarnageConfig.overrideLanguage.Value);
            return;
        }

        string langCode = "EN";
        string regionCode = "US";

        // "fr_FR" gives langCode fr and regionCode FR; "de" keeps the default region US.
        string[] langParams = langAndRegionCode.Split(new char[] { '_' });
        if (langParams.Length > 0) langCode = langParams[0];
        if (langParams.Length > 1) regionCode = langParams[1];

        Debug.Log("Setting language using langCode=" + langCode + " regionCode=" + regionCode);

        Language.SwitchLanguage(langCode, regionCode);
    }

    public void ExportScreenshot()
    {
        StartCoroutine(ExportScreenshot_internal());
    }

    /// <summary>
    /// Waits for the end of the frame so the screen has been fully drawn before its pixels are
    /// read.
    /// </summary>
    private IEnumerator ExportScreenshot_internal()
    {
        yield return new WaitForEndOfFrame();

        int scaleFactor = 16;

        var width = Screen.width;
        var height = Screen.height;
        var tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        // Read screen contents into the texture
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        // Integer division drops the remainder, so a 1920x1080 screen gives a 120x67 image.
        width = width / scaleFactor;
        height = height / scaleFactor;

        var texscaled = new Texture2D(width, height, TextureFormat.RGB24, false);

        // Nearest sampling: each output pixel copies the source pixel at 16 times its coordinates,
        // with no averaging.
        for (int y = 0, yo = 0; y < height; ++y, yo += scaleFactor)
        {
            for (int x = 0, xo = 0; x < width; ++x, xo += scaleFactor)
            {
                texscaled.SetPixel(x, y, tex.GetPixel(xo, yo));
            }
        }

        texscaled.Apply();

        // Encode texture into PNG
        var bytes = texscaled.EncodeToPNG();
        // The PNG is passed to the page as base64 text, since ExternalCall carries strings.
        string base64data = Convert.ToBase64String(bytes);
        Application.ExternalCall("displayUnityScreenshot", base64data);

        Destroy(tex);
    }

    #region unlockUpgradeRequest

    /// <summary>
    /// The reload methods each post a fixed command list followed by
    /// GenerateAdditionalServerUpdateCommands, which is appended straight after the last object; it
    /// must therefore return either nothing or text that begins with a comma.
    /// </summary>
    public void ReloadPlayerUpgrades()
    {
        String json =
            "[{\"command\" : \"GetUnlockedUpgrades\", \"id\" : \"" + PrimaryUserId + "\"}," +
            "{\"command\" : \"GetPlayerVehicles\", \"id\" : \"" + PrimaryUserId + "\"}" +
            GenerateAdditionalServerUpdateCommands() +
            "]";

        StartCoroutine(Refresh(json, false));
    }

    public void ReloadPlayerData()
    {
        String json =
            "[{\"command\" : \"GetPrivatePlayer\", \"id\" : \"" + PrimaryUserId + "\", \"CalcDailyRewards\":false}" +
            GenerateAdditionalServerUpdateCommands() +
            "]";

        StartCoroutine(Refresh(json, false));
    }

    public void ReloadPostFacebookPurchaseItem()
    {
        String json =
            "[{\"command\" : \"GetPrivatePlayer\", \"id\" : \"" + PrimaryUserId + "\", \"CalcDailyRewards\":false}," +
            "{\"command\" : \"GetUnlockedUpgrades\", \"id\" : \"" + PrimaryUserId + "\"}" +
            GenerateAdditionalServerUpdateCommands() +
            "]";
        StartCoroutine(Refresh(json, false));
    }

    public void RequestUnlockUpgrade(Upgrade upgrade)
    {
        // upgrade.id is written without quotes, so the server receives it as a number.
        string json =
            "[{\"command\" : \"UnlockUpgrade\", \"id\" : \"" + PrimaryUserId + "\", \"upgradeId\" :" + upgrade.id + "}" +
            GenerateAdditionalServerUpdateCommands() +
            "]";

        StartCoroutine(DoUnlockRequest(json, upgrade));
    }

    public void ReloadPostFacebookSubscriptionChange(string subscriptionId)
    {
        String json =
                    "[{\"command\":\"UpdateSubscription\",\"id\":\"" + PrimaryUserId + "\",\"subscription\":\"" + subscriptionId + "\"},"
                    + "{\"command\" : \"GetPrivatePlayer\", \"id\" : \"" + PrimaryUserId + "\", \"CalcDailyRewards\":false},"
                    + "{\"command\" : \"GetUnlockedUpgrades\", \"id\" : \"" + PrimaryUserId + "\"}" +
                    GenerateAdditionalServerUpdateCommands() +
                    "]";
        StartCoroutine(Refresh(json, false));
    }

    private void RequestPurchaseUpgrade(Upgrade upgrade, bool cashPurchase)
    {
        string json =
            "[{\"command\" : \"PurchaseUpgrade\", \"id\" : \"" + PrimaryUserId + "\", \"upgradeId\" :" + upgrade.id + ",\"cashPurchase\":" + (cashPurchase ? "true" : "false") + "}" +
            GenerateAdditionalServerUpdateCommands() +
            "]";
        StartCoroutine(DoUnlockRequest(json, upgrade));
    }

    private void RequestPurchaseConsumable(Upgrade upgrade, bool cashPurchase)
    {
        string json =
            "[{\"command\" : \"PurchaseConsumable\", \"id\" : \"" + PrimaryUserId + "\", \"upgradeId\" :" + upgrade.id + ",\"cashPurchase\":" + (cashPurchase ? "true" : "false") + "}" +
            GenerateAdditionalServerUpdateCommands() +
            "]";
        StartCoroutine(DoUnlockRequest(json, upgrade));
    }

    /// <summary>
    /// Posts an unlock or purchase. On success the reply is only logged, not parsed here. On
    /// failure a dialog is shown only when not in savefile mode, and the request is disposed.
    /// </summary>
    private IEnumerator DoUnlockRequest(string postJson, Upgrade upgrade)
    {
        WWW request = WWWPostSignedJson(postJson, ignoreErrors: true);

        yield return request;

        if (request.error != null)
        {
            Debug.Log("[WWW] request error: " + request.error);
            if (!useSavefile)
            {
                NetworkManager.Instance.ShowDialog_WWWRequestFailed("DoUnlockRequest " + request.error);
            }
            request.Dispose();
            request = null;
        }
        else
        {
            Debug.Log("[WWW] unlock request success");
            if (OOB.environment != OOB.Environment.PROD)
            {
                Debug.Log("[WWW] returned data" + request.text);
            }
        }
    }

    /// <summary>
    /// Returns the remaining race count of the first unlocked upgrade with this id that still has
    /// races left; -1 means no unlock with this id has a positive count.
    /// </summary>
    public int GetRacesTilExpiration(int upgradeID)
    {
        foreach (UnlockedUpgrade item in unlockedUpgrades)
        {
            if (item.expirationRaceCount > 0 && item.id ==upgradeID)
            {
                return item.expirationRaceCount;
            }
        }
        return -1;
    }

    /// <summary>
    /// Collects race and one-shot reward upgrades whose invite cost is above highestCrewCount, and
    /// reports how many more crew are needed for the cheapest one. For example, with a current crew
    /// of 2, a cost 5 upgrade and a cost 8 upgrade, numCrewNeeded is min(5-2, 8-2) = 3. A full-game
    /// player always gets an empty list and 0.
    /// </summary>
    public List<Upgrade> BuildListOfInviteUnlockableUpgrades(int currentPlayerCrewCount, int highestCrewCount, out int numCrewNeeded)
    {
        List<Upgrade> inviteUnlockableUpgrades = new List<Upgrade>();

        if (currentPlayer.hasFullGame)
        {
            numCrewNeeded = 0;
            return inviteUnlockableUpgrades;
        }

        // Starts at int.MaxValue so the first candidate always sets the minimum; it is reset to 0
        // below when no candidate exists.
        numCrewNeeded = int.MaxValue;

        List<Upgrade> racesAndRewards = GetUpgradesByType(eUpgradeType.RACE_V2);
        racesAndRewards.AddRange(GetUpgradesByType(eUpgradeType.REWARD_ONESHOT));
        foreach (Upgrade upgrade in racesAndRewards)
        {
            if (upgrade.HasInviteCost && upgrade.inviteCost > highestCrewCount)
            {
                inviteUnlockableUpgrades.Add(upgrade);
                numCrewNeeded = Mathf.Min(upgrade.inviteCost - currentPlayerCrewCount, numCrewNeeded);
            }
        }

        if (inviteUnlockableUpgrades.Count == 0)
        {
            Logger.AddMessage("No races left to unlock through FB invites", Logger_Message.eRemoteLog.YES);
            numCrewNeeded = 0;
        }
        else
        {
            Logger.AddMessage(numCrewNeeded + " FB invites needed for next race unlock", Logger_Message.eRemoteLog.YES);
        }

        return inviteUnlockableUpgrades;
    }

    /// <summary>
    /// Each race counts for five goals. A full-game player gets every race; otherwise a race counts
    /// if it has no invite cost or its cost is within the largest crew count, so 3 counted races
    /// out of 4 give 15.
    /// </summary>
    public int CalculateNumberPotentialGoals()
    {
        int maxCrewMembers = CountMostCrewMembers();

        int numberGoals = 0;
        List<Upgrade> races = GetUpgradesByType(eUpgradeType.RACE_V2);

        if (currentPlayer.hasFullGame)
        {
            return races.Count * 5;
        }

        foreach (Upgrade race in races)
        {
            if (!race.HasInviteCost || (race.inviteCost <= maxCrewMembers))
            {
                numberGoals++;
            }
        }

        return numberGoals*5;
    }

    #endregion

    /// <summary>
    /// Requests the challenge leaderboard for the current challenge, with FillInYourChallengeTime
    /// as the callback. This only happens when both leaderboardData and the race-over panel exist.
    /// The coroutine runs on OOB's runner, not on this component.
    /// </summary>
    public void DoRaceOverChallengeList()
    {
        if (leaderboardData)
        {
            oobUIRaceOverPanel instance = oobUIRaceOverPanel.instance;
            if (instance)
            {
                OOB.GetCoroutineRunner().StartCoroutine(leaderboardData.StartRequest(
                    LeaderboardData.LeaderboardTableType.CHALLENGE,
                    SinglePlayer.instance.challengeConfig.challengeId,
                    0,
                    8,
                    instance.FillInYourChallengeTime,
                    null
                ));
            }
        }
    }

    /// <summary>
    /// Applies the race result locally (rewards, bonuses, stats, level-up, unlock expiry), marks
    /// the savegame dirty, then posts SetRaceTime and its extra commands. When currentRaceGoalId is
    /// given it must hold at least five entries; negative ids are left out of the post.
    /// </summary>
    public void RaceFinishedSendToServer(RaceResults results, int[] currentRaceGoalId = null, string challengeOwnerId = null, string session = null, NetworkManager.RaceFinishedDelegate raceOverDelegate = null, int numPlayers = 1, int goalsCompletedThisRace = 0)
    {
        bool isDnf = results.IsDnf();
        int experienceEarnt = results.CalculateExperienceEarnt();
        int coinsEarnt = results.CalculateCoinsEarnt();
        int ticketsEarnt = results.CalculateTicketsEarnt();

        // Bonus coins from air, portals and powerup hits are added before the double-coin check,
        // so doubling applies to them too.
        coinsEarnt += results.CalculateBonusCoinsAirPoints() +
                      results.CalculateBonusCoinsPortalsTaken() +
                      results.CalculateBonusCoinsPowerupHits();

        // check to see if player bought race experience
        UnlockedUpgrade doubleExperience = FindInUnlockedUpgradesByAssetName("rentxp");
        if ((doubleExperience != null) && doubleExperience.IsPurchased())
        {
            oobUIRaceOverPanel.SetDoubleExperience(true);
            // Adds half rather than doubling: 100 xp becomes 150, and 101 becomes 151 because of
            // integer division.
            experienceEarnt += experienceEarnt / 2;
        }
        else
        {
            oobUIRaceOverPanel.SetDoubleExperience(false);
        }

        // Tutorial races change no race counts or goals, but the consecutive-days count below is
        // updated for every race.
        if (!results.IsTutorial())
        {
            if (challengeOwnerId == null && !isDnf)
            {
                // Vehicle use is counted only for finished races that are not challenges.
                IncrementVehicleUseCountsLocal(results.vehicle);
            }
            IncrementNumRacesLocal();

            if (results.position == 1)
            {
                IncrementNumRacesWonLocal();
                IncrementNumConsecutiveRacesLocal();

                // The rate-app prompt is only triggered by a win with no online session.
                if (session == null)
                {
                    var notificationManager = GetComponent<NotificationManager>();
                    if (notificationManager != null)
                        notificationManager.RateAppRaceFinished();
                }
            }
            else
            {
                ResetNumConsecutiveRacesLocal();
            }

            if (session != null)
            {
                IncrementNumRacesOnlineLocal();
            }            

            IncrementNumGoalsCompleted();
        }

        IncrementNumConsecutiveDaysPlayedLocal();

        // check to see if player bought double coins
        UnlockedUpgrade doubleCoins = FindInUnlockedUpgradesByAssetName("rentcoin");
        if ((doubleCoins != null) && doubleCoins.IsPurchased())
        {
            oobUIRaceOverPanel.SetDoubleCoin(true);
            coinsEarnt += coinsEarnt / 2;
        }
        else
        {
            oobUIRaceOverPanel.SetDoubleCoin(false);
        }

        // giv em their money
        currentPlayer.xp += experienceEarnt;
        currentPlayer.coins += coinsEarnt;
        currentPlayer.tickets += ticketsEarnt;

        // ding!
        xpJustLevelled = false;
        int oldXpLevel = currentPlayer.xpLevel;
        int newXpLevel = oldXpLevel;
        int xp = currentPlayer.xp;
        // Moves newXpLevel up while the next threshold has been reached, stopping at the last
        // level. For example, thresholds [100, 250, 500] with level 0 and 300 xp stop at level 2.
        for (; newXpLevel < (experienceLevels.Count - 1) && experienceLevels[newXpLevel].experience <= xp; newXpLevel++)
        {
            // loop to increment newXpLevel as far as we can go
        }

        int numLevelsJustGained = newXpLevel - currentPlayer.xpLevel;

        if (numLevelsJustGained > 0)
        {
            currentPlayer.xpLevel = newXpLevel;
            xpJustLevelled = true;
            // The reward is paid once per call, based on the final level, even if several levels
            // were gained: reaching level 5 pays 7000 + 3500 = 10500 coins.
            int levelUpReward = 7000 + 700 * newXpLevel;
            currentPlayer.coins += levelUpReward;
        }

        savegame.dirty = true;

        // coinsEarnt here does not include the level-up reward.
        Analytics.RaceFinished(results, challengeOwnerId, session, coinsEarnt, goalsCompletedThisRace);

        GameCenterSingleton.Instance.UploadScores();

        // lower TTL of race unlocks
        foreach (UnlockedUpgrade unlock in unlockedUpgrades)
        {
            // Only counts above zero go down; a count that reaches zero is set to -1, which
            // GetRacesTilExpiration also reports as no races left.
            if (unlock.expirationRaceCount > 0)
            {
                unlock.expirationRaceCount--;
                if (unlock.expirationRaceCount == 0)
                {
                    unlock.expirationRaceCount = -1; /// just to be safe
                }
            }
        }

        // The user name goes through MiniJSON serialization, so it arrives quoted and escaped; the
        // other text fields are placed inside literal quotes.
        String json =
            "[ {\"command\":\"SetRaceTime\",\"id\":\"" + PrimaryUserId + "\",\"position\":" + results.position + ",\"race\":\"" + results.raceName + "\",\"username\":" + MiniJSON.Json.Serialize(PrimaryUserName) + ",\"vehicle\":\"" + results.vehicle
                                                                                                               + "\",\"shortcutsUsed\":" + results.shortcutsTaken
                                                                                                               + ",\"portalsTaken\":" + results.portalsTaken
                                                                                                               + ",\"opponentsHit\":" + results.opponentsHitWithWeapons
                                                                                                               + ",\"oppLvl2Hit\":" + results.opponentsHitWithLvl2Weapons
                                                                                                               + ",\"oppLvl3Hit\":" + results.opponentsHitWithLvl3Weapons
                                                                                                               + ",\"flip\":" + results.flipPoints
                                                                                                               + ",\"spin\":" + results.spinPoints
                                                                                                               + ",\"roll\":" + results.rollPoints
                                                                                                               + ",\"air\":" + results.airPoints;

        if (currentRaceGoalId != null)
        {
            if (currentRaceGoalId[0] >= 0) json += ",\"goal1\":" + currentRaceGoalId[0];
            if (currentRaceGoalId[1] >= 0) json += ",\"goal2\":" + currentRaceGoalId[1];
            if (currentRaceGoalId[2] >= 0) json += ",\"goal3\":" + currentRaceGoalId[2];
            if (currentRaceGoalId[3] >= 0) json += ",\"goal4\":" + currentRaceGoalId[3];
            if (currentRaceGoalId[4] >= 0) json += ",\"goal5\":" + currentRaceGoalId[4];
        }

        if (challengeOwnerId != null)
        {
            json += ",\"challenge\":\"" + challengeOwnerId + "\"";
        }

        if (session != null)
        {
            json += ",\"session\":\"" + session + "\"";
            json += ",\"numPlayers\":" + numPlayers;
        }

        if (xpJustLevelled)
        {
            json += ",\"recalcXp\":true";
        }

        if (debugTickets)
        {
            json += ",\"debugT\":" + this.CurrentPlayer.GetTickets();
        }

        if (this.currentPlayer != null && this.currentPlayer.hasFullGame)
        {
            json += ",\"hasFullGame\":true";
        }

        // The time uses the invariant culture so the decimal separator is always a dot in the
        // JSON.
        json += ",\"time\":" + results.time.ToString(System.Globalization.CultureInfo.InvariantCulture) + "}" +
                GenerateAdditionalServerUpdateCommands() +
                "]";

        StartCoroutine(PostRaceResults(json, results, raceOverDelegate));
    }

    /// <summary>
    /// Posts the race result. On error, online mode shows a dialog and does not call the delegate,
    /// while savefile mode calls it so the race-over flow still goes on.
    /// </summary>
    private IEnumerator PostRaceResults(string raceFinishData, RaceResults results, NetworkManager.RaceFinishedDelegate raceOverDelegate)
    {
        WWW request = WWWPostSignedJson(raceFinishData, ignoreErrors: true);

        yield return request;

        if (request.error != null)
        {
            Debug.Log("[WWW] request error: " + request.error);
            if (!useSavefile)
            {
              NetworkManager.Instance.ShowDialog_WWWRequestFailed("PostRaceResults " + request.error);
            }
            else if (raceOverDelegate != null)
            {
                raceOverDelegate();
            }
            request.Dispose();
            request = null;
        }
        else
        {
            if (OOB.environment != OOB.Environment.PROD)
            {
                Debug.Log("[WWW] returned data" + request.text);
            }

            // The text is read into the reader before the request is disposed.
            JsonReader reader = new JsonReader(request.text);
            request.Dispose();
            request = null;

            ResponseArray responseArray = null;

            try
            {
                responseArray = (ResponseArray)reader.Deserialize(typeof(ResponseArray));
            }
            catch (System.Exception ex)
            {
                Logger.AddMessage("PlayerProfileData.PostRaceResults deserialize exception " + ex.ToString(), Logger_Message.ePriority.HIGH, Logger_Message.eRemoteLog.YES);
            }

            // Only the first response is inspected, and only when it carries RaceTime data.
            if (responseArray != null && responseArray.responses != null && responseArray.responses.Length > 0 && responseArray.responses[0].RaceTime != null)
            {
                RaceTimeData raceTimeResponse = responseArray.responses[0].RaceTime;

                //invalidate leaderboard pagination so it refreshes (new result might not be within the current data result)
                if (raceTimeResponse.fasterTime)
                {
                    leaderboardData.ClearQueryCache();
                }

                // A smaller newRank than oldRank sets challengeRankUp on the race-over panel.
                if (raceTimeResponse.oldRank > raceTimeResponse.newRank)
                {
                    oobUIRaceOverPanel.challengeRankUp = true;
                }

                // A refund from the server is added to tickets and the ticket display is told to
                // update.
                if (raceTimeResponse.refund > 0)
                {
                    currentPlayer.tickets += raceTimeResponse.refund;
                    savegame.dirty = true;
                    OOB.BroadcastAll("UpdateTicketCount", null);
                }
                // When the reply includes an upload entry, the end-of-race upload goes through a
                // RaceRecorder on the "Screenshotter" object, if that object is found.
                if (raceTimeResponse.upload != null)
                {
                    GameObject screenshotObj = GameObject.Find("Screenshotter");
                    if (screenshotObj != null)
                    {
                        RaceRecorder raceRecorder = screenshotObj.GetComponent<RaceRecorder>();
                        if (raceRecorder != null)
                        {
                            raceRecorder.UploadEndOfRace(raceTimeResponse.upload, results.time, raceTimeResponse.newRank);
                        }
                    }
                }
                if (raceOverDelegate != null)
                {
                    raceOverDelegate();
                }
            }
            else if (useSavefile)
            {
                // In savefile mode the delegate is called even when the reply has no RaceTime
                // data; online it is not.
                if (raceOverDelegate != null)
                {
                    raceOverDelegate();
                }
            }
        }
    }

    /// <summary>
    /// Keeps the results in a field, builds the invite text, and asks the page to open the friend
    /// selector. The race name comes from the first upgrade matching the race asset, or the raw
    /// race name when the lookup gives null.
    /// </summary>
    public void PostNewChallengeOpenFriendSelector(RaceResults results, string challengeId = null, PostChallengeCallback callback = null)
    {
        temporaryRaceResultsWhileChallengeDialogOpen = results;

        List<Upgrade> raceUpgrades = GetUpgradesByAssetName(results.raceName);

        string raceDescription =  raceUpgrades != null ? raceUpgrades[0].name :  results.raceName;

        string messageText = "Can you beat my time of " + SinglePlayer.RaceTimeToString(results.time, SinglePlayer.RaceTimeToStringPrecision.Hundredths, false) + " on " + raceDescription + "?";

        // A time of zero uses a message without a time.
        if (results.time == 0)
        {
            messageText = "I challenge you to a race on " + raceDescription + ", think you can beat me?";
        }

	    // Without a challengeId, "challenge" followed by the player's id is sent.
	    Application.ExternalCall("goToInviteFriendChallenge", messageText, challengeId != null ? challengeId : "challenge" + PrimaryUserId);

        Debug.Log("we are setting the call back for the ROF it is coming in as : " + callback);
        // The callback is kept in a field for use after the selector has been shown.
        challengeCallback = callback;

    }

}
