/*
 * Builds JSON command batches for the game server, posts them over Unity's WWW, and folds the
 * replies back into the player profile state. Most public methods assemble a JSON array of
 * commands by string concatenation and append GenerateAdditionalServerUpdateCommands(). They then
 * start a coroutine that calls WWWPostSignedJson, waits on the request, and deserializes the reply
 * with JsonFx into a response array type. Successful replies update shared fields such as
 * currentPlayer, unlockedUpgrades, playerVehicles and startupChallengeData, or are handed to
 * caller-supplied delegates. Transport failures usually surface through
 * NetworkManager.ShowDialog_WWWRequestFailed. Refresh is the central merge step and ends by
 * broadcasting onPlayerDataChanged with flags telling listeners what changed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;


using JsonFx.Json;
using MiniJSON;

public partial class PlayerProfileData: MonoBehaviour
{
    /// <summary>
    /// Invoked with the outcome of sending challenge invites. It needs race results stored while
    /// the challenge dialog is open. If those are missing or the result string is null or empty, it
    /// only raises the bail-out flag and skips the callback.
    /// </summary>
    public void PostNewChallengeInvitesSent(string requestResults)
    {
        if (temporaryRaceResultsWhileChallengeDialogOpen == null  || string.IsNullOrEmpty(requestResults))
        {
            bailOutOfChallengeBecauseInviteFailed = true;
            return;
        }

        if (OOB.environment != OOB.Environment.PROD)
        {
            print("PostNewChallengeInvitesSent requestResults: " + requestResults);
        }
        
        //there was a race callback indicating that the new challenges are complete, now the callback for when the poup closes

        Debug.Log("Checking if the callback is null");
        // The callback is optional, so a null callback just ends the invite flow without further
        // action.
        if (challengeCallback != null)
        {
            Debug.Log("Call the challenge callback");
            challengeCallback();
        }
    }

	/// <summary>
	/// Sends a CreateChallenge command built from a finished race. The invitees are the given list,
	/// or every Facebook app friend when the list is null. The post goes out through
	/// PostCreateChallenge, which also opens the friend selector when the server accepts the
	/// challenge.
	/// </summary>
	public void PostNewChallengeToServer(RaceResults results, string[] inviteList)
    {
		// The vehicle id comes from the first upgrade whose asset name matches the raced vehicle,
		// and becomes -1 when the lookup returns null.
		List<Upgrade> vehicles=GetUpgradesByAssetName(results.vehicle);
		int vehicleId = vehicles != null ? vehicles[0].id : -1;
        if (vehicleId == -1)
        {
            Debug.LogError("VEHICLE ID SHOULD NOT BE -1");
        }
		string configs=null;
		 // Collects the ids of purchased upgrades unlocked for this vehicle as a comma list. For
		 // ids 4 and 9 this gives "4,9," before trimming.
		 foreach (UnlockedUpgrade u in unlockedUpgrades)
        {
            if (u.vehicleId == vehicleId && u.isPurchased)
            {
                configs += u.id + ",";
            }
        }
		  string customization=null;
		// When several configs share the id, the last match wins. If none match, customization
		// stays null, and concatenating null yields an empty "vehicleCustomize":[] array.
		if (playerVehicles!=null){
        foreach (CarConfig c in playerVehicles)
        {
            if (c.id == vehicleId)
            {
                customization = c.GetCustomizationAsString();
            }
        }
		}
        // Trailing commas and spaces are stripped, so "4,9," becomes "4,9" and the JSON array
        // stays valid.
        char[] trim = new char[] { ',', ' ' };
        if (configs != null)
        {
            configs = configs.TrimEnd(trim);
        }

        string invites=null;

        // Each invitee is quoted and comma-terminated, e.g. a and b become "a","b",. The trailing
        // comma is trimmed when the array is written. With no invitees, invites stays null and the
        // "invites" key is omitted.
        if (inviteList != null)
        {
            foreach (string s in inviteList)
            {
                invites += "\""+s+"\",";
            }
        }
        else
        {
            foreach (PlayerFacebookFriend ff in facebookAppFriends)
            {
                invites += "\""+ff.facebookId+"\",";
            }
        }

        // The secondary id and token pair is added only when SecondaryUserId is set. The time is
        // formatted with the invariant culture so the decimal separator is always a dot, whatever
        // the device locale. Any extra commands are spliced in after the closing brace and before
        // the closing bracket.
        string postData = "[{\"command\":\"CreateChallenge\"," +
                "\"id\":\"" + PrimaryUserId + "\"" +
                ((SecondaryUserId!=null)?(",\"signed_request2\":\""+SecondaryAccessToken+"\",\"id2\":\""+SecondaryUserId + "\""):string.Empty)+","+
                "\"race\":\"" + results.raceName + "\"," +
                "\"username\":" + Json.Serialize(PrimaryUserName) + "," +
				"\"vehicle\":\"" + results.vehicle + "\"," +
                "\"shortcutsUsed\":" + results.shortcutsTaken + "," +
                "\"portalsTaken\":" + results.portalsTaken + "," +
                "\"opponentsHit\":" + results.opponentsHitWithWeapons + "," +
                "\"oppLvl2Hit\":" + results.opponentsHitWithLvl2Weapons + "," +
                "\"oppLvl3Hit\":" + results.opponentsHitWithLvl3Weapons + "," +
                "\"flip\":" + results.flipPoints + "," +
                "\"spin\":" + results.spinPoints + "," +
                "\"roll\":" + results.rollPoints + "," +
                "\"air\":" + results.airPoints + (invites==null?string.Empty:(",\"invites\":["+invites.TrimEnd(new char[]{','})+"]")) +
                ",\"vehicleCustomize\":["+customization+"]"+
                ",\"vehicleConfig\":["+configs+"]"+
                ",\"vehicleUseCount\":" + GetVehicleUseCount(results.vehicle) + "," +
                "\"time\":" + results.time.ToString(System.Globalization.CultureInfo.InvariantCulture) + "}" + 
                GenerateAdditionalServerUpdateCommands() +
                "]";

        StartCoroutine(PostCreateChallenge(results, postData, true));
    }

    /// <summary>
    /// Waits for the CreateChallenge reply. On success it marks a live challenge, optionally opens
    /// the friend selector with the new challenge id, and notifies a NotificationManager on the
    /// same GameObject if one exists.
    /// </summary>
    IEnumerator PostCreateChallenge(RaceResults results, string data, bool openFacebookPost) {
        WWW request = WWWPostSignedJson(data);
        // Yielding the WWW object suspends the coroutine until the request finishes.
        yield return request;

        // On a transport error the dialog names the command, and nothing else in the profile is
        // changed.
        if (request.error != null)
        {
            Debug.Log("[WWW] request error: " + request.error);
            NetworkManager.Instance.ShowDialog_WWWRequestFailed("Create Challenge " + request.error);

            request.Dispose();
            request = null;
        }
        else
        {
            Debug.Log("[WWW] request success");

            if (OOB.environment != OOB.Environment.PROD)
            {
                Debug.Log("[WWW] returned data" + request.text);
            }

            // The reply text is read into the JsonReader before the request is disposed, so the
            // deserialization below no longer depends on the WWW object.
            JsonReader reader = new JsonReader(request.text);
            request.Dispose();
            request = null;

            ResponseArray responseData = (ResponseArray)reader.Deserialize(typeof(ResponseArray));

            CreateChallenge newChallenge = null;
            // All four levels must be present before the CreateChallenge payload is read. The
            // else-if chain below reports exactly which level was missing.
            if (responseData != null && responseData.responses != null && responseData.responses.Length > 0 && responseData.responses[0].CreateChallenge != null)
            {
                newChallenge = responseData.responses[0].CreateChallenge;
                if (newChallenge.success)
                {
                    startupChallengeData.liveChallenge = true;
                    if (openFacebookPost)
                    {
                        Debug.Log("calling post new challenge and sending the deleage for turn off wait for popup");
						PostNewChallengeOpenFriendSelector(results, newChallenge.challengeId, null);
                    }

                    NotificationManager notMan = this.GetComponent(typeof(NotificationManager)) as NotificationManager;
                    if (notMan != null)
                    {
                        notMan.CreatedTimeTrial();
                    }
                }
            }
            else if (responseData == null)
            {
                NetworkManager.Instance.ShowDialog_WWWRequestFailed("Create Challenge issue with responseArray");
            }
            else if (responseData.responses == null)
            {
                NetworkManager.Instance.ShowDialog_WWWRequestFailed("Create Challenge issue with responseArray.responses");
            }
            else if (responseData.responses.Length == 0)
            {
                NetworkManager.Instance.ShowDialog_WWWRequestFailed("Create Challenge issue with responseArray.responses.Length");
            }
            else if (responseData.responses[0].CreateChallenge == null)
            {
                NetworkManager.Instance.ShowDialog_WWWRequestFailed("Create Challenge issue with responseArray.responses[0].CreatedChallenge");
            }

            // This check runs for every reply that arrived without a transport error. A challenge
            // that came back with success false also reaches the generic failure dialog.
            if (newChallenge != null && newChallenge.success)
            {
                SendPlayerActionToServer("Garage", "ChallengeNewRacePosted");
                // The new challenge id becomes the active challenge configuration for the
                // single-player race, and the other constructor arguments are left null or zero.
                SinglePlayer.instance.challengeConfig = new ChallengeConfig(newChallenge.challengeId, null, null, null, 0);
            }
            else
            {
                NetworkManager.Instance.ShowDialog_WWWRequestFailed("Create Challenge, issue creating new challengeConfig");
            }
        }
    }
    
	/// <summary>
	/// Reports a race start as a SetRaceStart command. Optional fields are added only when their
	/// parameter differs from its default. The reply is delivered to startDelegate through
	/// PostRaceStart.
	/// </summary>
	public void RaceStartedSendToServer(string racename, int[] currentRaceGoalId, int raceWithFriendsTicketCost = -1, string session = null, RaceStartedDelegate startDelegate = null, bool isRestart = false, string challengeId = null, string donorId = null, int numPlayers = 1)
    {
        string postData = "[ {\"command\":\"SetRaceStart\",\"id\":\"" + PrimaryUserId + "\",\"race\":\"" + racename + "\"";
        // When the goal array is given, it must hold at least five entries. Negative entries are
        // skipped, so {12,-1,7,-1,-1} sends only goal1:12 and goal3:7.
        if (currentRaceGoalId != null)
        {
            if (currentRaceGoalId[0] >= 0)
            {
                postData += ",\"goal1\":" + currentRaceGoalId[0];
            }
            if (currentRaceGoalId[1] >= 0)
            {
                postData += ",\"goal2\":" + currentRaceGoalId[1];
            }
            if (currentRaceGoalId[2] >= 0)
            {
                postData += ",\"goal3\":" + currentRaceGoalId[2];
            }
            if (currentRaceGoalId[3] >= 0)
            {
                postData += ",\"goal4\":" + currentRaceGoalId[3];
            }
            if (currentRaceGoalId[4] >= 0)
            {
                postData += ",\"goal5\":" + currentRaceGoalId[4];
            }
        }

        // numPlayers is sent only together with a session; without a session the player count is
        // omitted.
        if (session != null)
        {
            postData += ",\"session\":\"" + session + "\"";
            postData += ",\"numPlayers\":" + numPlayers;
        }

        if (challengeId != null)
        {
            postData += ",\"challenge\":\"" + challengeId + "\"";
        }

		if (isRestart)
		{
			postData += ",\"restart\":true";
		}

        // The default of -1 means no ticket cost, so cost 0 is still sent but -1 is not.
        if (raceWithFriendsTicketCost >= 0)
        {
            postData += ",\"cost\":" + raceWithFriendsTicketCost;
        }

        if (donorId != null)
        {
            postData += ",\"donor\":\"" + donorId + "\"";
        }

        // When ticket debugging is on, the client's current ticket count is reported alongside the
        // start.
        if (debugTickets)
        {
            postData += ",\"debugT\":" + CurrentPlayer.GetTickets();
        }

        if (currentPlayer != null && currentPlayer.hasFullGame)
        {
            postData += ",\"hasFullGame\":true";
        }

        postData += "}" + GenerateAdditionalServerUpdateCommands() +
            "]";

        // Analytics records the start before the post is made, so the event is logged even if the
        // request later fails.
        Analytics.RaceStarted(racename, session, isRestart, challengeId, numPlayers);

        StartCoroutine(PostRaceStart(postData, startDelegate));
    }

    /// <summary>
    /// Delivers the RaceStart payload to startDelegate when one is parsed. In save-file mode the
    /// delegate receives null on any failure, so the caller can continue offline. The error dialog
    /// appears only outside save-file mode.
    /// </summary>
    IEnumerator PostRaceStart(string raceStartData, RaceStartedDelegate startDelegate)
    {
        ResponseArray responseData = null;
        WWW request = WWWPostSignedJson(raceStartData);
        yield return request;

        if (request.error == null)
        {
            if (OOB.environment != OOB.Environment.PROD)
            {
                Debug.Log("[WWW] returned data" + request.text);
            }

            JsonReader reader = new JsonReader(request.text);

            // Deserialization failures are logged remotely at high priority instead of thrown.
            // responseData then stays null and the failure branch runs.
            try
            {
                responseData = (ResponseArray)reader.Deserialize(typeof(ResponseArray));
            }
            catch (Exception ex)
            {
                Logger.AddMessage("PlayerProfileData.PostRaceStart deserialize exception " + ex.ToString(), Logger_Message.ePriority.HIGH, Logger_Message.eRemoteLog.YES);
            }
        }

        if (responseData != null && responseData.responses != null && responseData.responses.Length > 0 && responseData.responses[0].RaceStart != null)
        {
            if (startDelegate != null)
            {
                startDelegate(responseData.responses[0].RaceStart);
            }
        }
        else
        {
            if (request.error != null)
            {
                Debug.Log("[WWW] request error: " + request.error);
                if (!PlayerProfileData.useSavefile)
                {
                    NetworkManager.Instance.ShowDialog_WWWRequestFailed("PostRaceStart " + request.error);
                }
            }
            
            // Outside save-file mode, a failed start never invokes the delegate.
            if (PlayerProfileData.useSavefile && startDelegate != null)
            {
                startDelegate(null);
            }
        }

        // Disposal is deferred to the end because request.error and request.text are read in both
        // branches above.
        request.Dispose();
        request = null;
    }

    /// <summary>
    /// Asks the server for a first-time ticket replenish. The callback fires once for each reply
    /// entry that grants a ticket upgrade.
    /// </summary>
    public void RequestTicketReplenish(ReturnRequestTicket ticketRequest)
    {
        string postData = "[{\"command\":\"ReplenishTicketsFirstTime\",\"id\":\"" + PrimaryUserId + "\"}]";
        StartCoroutine(RequestTicketReplenishPost(postData, ticketRequest));
    }

    IEnumerator RequestTicketReplenishPost(string postJson, ReturnRequestTicket ticketRequest)
    {
        WWW request = WWWPostSignedJson(postJson);
        yield return request;

        if (request.error != null)
        {
            Debug.Log("[WWW] request error: " + request.error);
            NetworkManager.Instance.ShowDialog_WWWRequestFailed("Tickets " + request.error);

            request.Dispose();
            request = null;

            // A failed replenish falls back to the default local data after the error dialog.
            SetupDefaultData();
        }
        else
        {
            Debug.Log("[WWW] request success");

            if (OOB.environment != OOB.Environment.PROD)
            {
                Debug.Log("[WWW] returned data" + request.text);
            }

            JsonReader reader = new JsonReader(request.text);
            request.Dispose();
            request = null;

            ReplenishResponseArray responseData = (ReplenishResponseArray)reader.Deserialize(typeof(ReplenishResponseArray));
            if (responseData != null)
            {
                // An entry counts only when it reports success with an upgrade id above zero. That
                // upgrade is granted locally before the callback runs.
                foreach (ReplenishFirstTimeResponse response in responseData.responses)
                {
                    if (response.ReplenishTicketsFirstTime != null && response.ReplenishTicketsFirstTime.success && response.ReplenishTicketsFirstTime.upgradeId > 0) 
                    {
                        Upgrade tickets = GetUpgrade(response.ReplenishTicketsFirstTime.upgradeId);
                        RewardUpgrade(tickets);
                        ticketRequest();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sends a DonateTickets command for the given receiver and count. The parsed DonateTickets
    /// payload goes to the delegate.
    /// </summary>
    public void DonateTicketsSendToServer(string receiverId, int numTickets, DonateTicketsDelegate donateResponseDelegate)
    {
        string postData = "[ {\"command\":\"DonateTickets\",\"id\":\"" + PrimaryUserId + "\",\"receiver\":\"" + receiverId + "\",\"tickets\":" + numTickets + "}" + GenerateAdditionalServerUpdateCommands() +
            "]";

        StartCoroutine(PostDonateTickets(postData, donateResponseDelegate));
    }

    IEnumerator PostDonateTickets(string raceStartData, DonateTicketsDelegate donateResponseDelegate)
    {
        WWW request = WWWPostSignedJson(raceStartData);
        yield return request;

        if (request.error != null)
        {
            Debug.Log("[WWW] request error: " + request.error);
            NetworkManager.Instance.ShowDialog_WWWRequestFailed("DonateTickets " + request.error);

            request.Dispose();
            request = null;
        }
        else
        {
            if (OOB.environment != OOB.Environment.PROD)
            {
                Debug.Log("[WWW] returned data" + request.text);
            }

            JsonReader reader = new JsonReader(request.text);
            request.Dispose();
            request = null;

            ResponseArray responseData = (ResponseArray)reader.Deserialize(typeof(ResponseArray));

            // When the reply lacks a DonateTickets entry, the delegate is not invoked at all, so
            // callers get no signal for that case.
            if (responseData != null && responseData.responses != null && responseData.responses.Length > 0 && responseData.responses[0].DonateTickets != null)
            {
                if (donateResponseDelegate != null)
                {
                    donateResponseDelegate(responseData.responses[0].DonateTickets);
                }
            }
        }
    }

    /// <summary>
    /// Converts premium cash to coins on the server and updates the local balances right away,
    /// without waiting for the reply.
    /// </summary>
    public void ConvertCashToCoins(int cashToConvert)
    {
        string postString = "[ {\"command\":\"ConvertCashToCoins\"," +
            "\"id\":\"" + PrimaryUserId + "\"," +
            "\"cash\":" + cashToConvert +
            "} ]";

        // The returned request is not awaited. Only an error present when the request is created
        // can raise the dialog, because ignoreErrors is false here.
        WWWPostSignedJson(postString, false, "ConvertCashToCoins");

        // Each unit of cash gives 1000 coins, so converting 3 cash adds 3000 coins and subtracts 3
        // cash.
        int coinsToAdd = cashToConvert * 1000;
        
        currentPlayer.coins += coinsToAdd;
        currentPlayer.cash -= cashToConvert;
        // Marking the save game dirty lets the changed balances be persisted. The broadcast then
        // tells listeners to redraw the player's personal data.
        savegame.dirty = true;

        OnPlayerDataChangedParams dataChangedParams = new OnPlayerDataChangedParams();
        dataChangedParams.playerPersonalDataChanged = true;
        OOB.BroadcastAll("onPlayerDataChanged", dataChangedParams);
    }
	
	/// <summary>
	/// The category and action are passed only to Analytics; nothing is posted to the game server
	/// here.
	/// </summary>
	public void SendPlayerActionToServer(string category, string action)
	{
		Analytics.PlayerAction(category, action);
	}

    /// <summary>
    /// Sends a Liked command for the primary user. The javascriptParam argument is not read.
    /// </summary>
    public void Liked(string javascriptParam)
    {
        string postData = "[{\"command\" : \"Liked\", \"id\" : \"" + PrimaryUserId + "\"}" +
                GenerateAdditionalServerUpdateCommands() +
            "]";
        

        StartCoroutine(PostLiked(postData));
    }

    IEnumerator PostLiked(string data)
    {
        WWW request = WWWPostSignedJson(data);
        yield return request;

        if (request.error != null)
        {
            Debug.Log("[WWW] request error: " + request.error);

            request.Dispose();
            request = null;
        }
        else
        {
            Debug.Log("[WWW] request success");

            if (OOB.environment != OOB.Environment.PROD)
            {
                Debug.Log("[WWW] returned data" + request.text);
            }

            JsonReader reader = new JsonReader(request.text);
            request.Dispose();
            request = null;

            ResponseArray responseData = (ResponseArray)reader.Deserialize(typeof(ResponseArray));
            // A reward id above zero is granted as an upgrade, and ticket displays are refreshed
            // through the UpdateTicketCount broadcast.
            if (responseData != null && responseData.responses != null && responseData.responses.Length > 0
                && responseData.responses[0].Liked != null)
            {
                int newRewardId = responseData.responses[0].Liked.rewardId;
                if (newRewardId > 0)
                {
                    Upgrade tickets = GetUpgrade(newRewardId);
                    RewardUpgrade(tickets);
                    OOB.BroadcastAll("UpdateTicketCount");
                }
            }
        }
    }

    /// <summary>
    /// Starts the coroutine that asks which of the given friends play the game.
    /// </summary>
    public void RequestFriendsWhoPlayGame(string friends, RequestFriendsWhoPlayGameResponseDelegate gotFriendWhoOwnGame)
    {
        StartCoroutine(_RequestFriendsWhoPlayGame(friends, gotFriendWhoOwnGame));
    }
       
    /// <summary>
    /// The callback gets (null, error) on a transport error. On success it gets (list, null) once
    /// for each reply entry with a friend list. If nothing parses, it is never called.
    /// </summary>
    IEnumerator _RequestFriendsWhoPlayGame(string friends, RequestFriendsWhoPlayGameResponseDelegate gotFriendWhoOwnGame)
    {
        string postJson =
                "[ {\"command\":\"GetFriendsWhoPlay\"," +
                "\"id\":\"" + PrimaryUserId + "\"," +
                "\"friends\":\"" + friends + "\"}" +
            GenerateAdditionalServerUpdateCommands() +
            "]";

        WWW request = WWWPostSignedJson(postJson);
        yield return request;

        if (request.error != null)
        {
            Debug.LogError("[WWW] request error: " + request.error);
            gotFriendWhoOwnGame(null, request.error);

            request.Dispose();
            request = null;
        }
        else
        {
            if (OOB.environment != OOB.Environment.PROD)
            {
                Debug.Log("[WWW] returned data" + request.text);
            }

            JsonReader reader = new JsonReader(request.text);
            request.Dispose();
            request = null;

            FriendsWhoPlayResponseArray responseData = (FriendsWhoPlayResponseArray)reader.Deserialize(typeof(FriendsWhoPlayResponseArray));

            if (responseData != null && responseData.responses != null)
            {
                foreach (FriendsWhoPlayResponse response in responseData.responses)
                {
                    if (response.friendsWhoPlay != null)
                    {
                        gotFriendWhoOwnGame(response.friendsWhoPlay, null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the current vehicle locally and lets the save game validate it against the known
    /// upgrades. With setDirtyFlag false, the dirty flag is restored afterwards, undoing any change
    /// the verification made to it.
    /// </summary>
    public void SetCurrentVehicleIdLocal(int newCurrentVehicleId, bool setDirtyFlag=true)
    {
        // The dirty state is captured before any change so it can be put back at the end.
        bool wasDirty = savegame.dirty;

        if (currentPlayer.currentVehicle != newCurrentVehicleId)
        {
            currentPlayer.currentVehicle = newCurrentVehicleId;
            if (setDirtyFlag)
            {
                savegame.dirty = true;
            }
        }

        savegame.VerifyPlayerCurrentVehicle(upgrades);

        if (!setDirtyFlag)
        {
            savegame.dirty = wasDirty;
        }
    }

    /// <summary>
    /// Changes the current vehicle and tells the server, but only for a vehicle that is unlocked
    /// and purchased. Other ids return without any change.
    /// </summary>
    public void SendCurrentVehicleChangeToServer(int newCurrentVehicleId)
    {
        UnlockedUpgrade unlockedUpdate = FindInUnlockedUpgrades(newCurrentVehicleId);
        bool isPurchased = unlockedUpdate != null && unlockedUpdate.isPurchased;
        if (!isPurchased)
        {
            return;
        }

        SetCurrentVehicleIdLocal(newCurrentVehicleId);

        // The command goes out only when the verified current vehicle differs from the last one
        // sent. The value compared is read after verification, so it may differ from the requested
        // id.
        if (lastSentVehicle != currentPlayer.currentVehicle)
        {
            lastSentVehicle = currentPlayer.currentVehicle;
            savegame.dirty = true;

            string data = "[ {\"command\":\"ChangeCurrentVehicle\"," +
                "\"id\":\"" + PrimaryUserId + "\"," +
                "\"vehicleId\":" + currentPlayer.currentVehicle +
                "}" +
                GenerateAdditionalServerUpdateCommands() +
            "]";

            // Sent without waiting for a reply; only an error present at request creation shows a
            // dialog.
            WWWPostSignedJson(data, false, "ChangeCurrentVehicle");
        }
    }

    /// <summary>
    /// Unlocks the first vehicle with its paint colours. In the same batch it fetches the unlocked
    /// upgrades and player vehicles, so Refresh can replace both lists from the reply.
    /// </summary>
    public void SendInitialCarSelectedToServer(
        int selectedVehicleId,
        int primaryPaintColor,
        int secondaryPaintColor,
        int defaultStripeColor)
    {
        string refreshString = "[ {\"command\":\"UnlockFirstVehicle\"," +
            "\"id\":\"" + PrimaryUserId + "\"," +
            "\"vehicleId\":" + selectedVehicleId + "," +
            "\"primaryColor\":" + primaryPaintColor + "," +
            "\"secondaryColor\":" + secondaryPaintColor + "," +
            "\"stripeColor\":" + defaultStripeColor + "}," +
            "{\"command\" : \"GetUnlockedUpgrades\", \"id\" : \"" + PrimaryUserId + "\"}," +
            "{\"command\" : \"GetPlayerVehicles\", \"id\" : \"" + PrimaryUserId + "\"}]";

        // loginChanged is false, so this refresh does not signal a login change and, if parsing
        // fails, does not fall back to default data.
        StartCoroutine(Refresh(refreshString, false));
    }

    /// <summary>
    /// Posts a batch of commands and merges each returned section into the profile. Afterwards it
    /// always broadcasts onPlayerDataChanged with flags naming the sections that were replaced,
    /// including after a transport error.
    /// </summary>
    IEnumerator Refresh(string postJson, bool loginChanged)
    {
        bool upgradesChanged = false;
        bool vehicleDataChanged = false;
        // A login change counts as a personal data change even if no PrivatePlayer section comes
        // back.
        bool playerPersonalDataChanged = loginChanged;
        bool messageDataChanged = false;
        bool challengeDataChanged = false;

        WWW request = WWWPostSignedJson(postJson);
        yield return request;

        if (request.error != null)
        {
            Debug.LogError("[WWW] request error: " + request.error);

            // In save-file mode transport errors are silent; otherwise the user sees a dialog and
            // the profile resets to defaults.
            if (!PlayerProfileData.useSavefile)
            {
                NetworkManager.Instance.ShowDialog_WWWRequestFailed("Refresh " + request.error);
                SetupDefaultData();
            }
            
            request.Dispose();
            request = null;
        }
        else
        {
            Debug.Log("[WWW] request success");

            if (OOB.environment != OOB.Environment.PROD)
            {
                Debug.Log("[WWW] returned data" + request.text);
            }

            JsonReader reader = new JsonReader(request.text);
            
            request.Dispose();
            request = null;

            ResponseArray responseData = null;
            try
            {
                responseData = (ResponseArray)reader.Deserialize(typeof(ResponseArray));
            }
            catch (Exception ex)
            {
                Logger.AddMessage("PlayerProfileData.Refresh deserialize exception " + ex.ToString(), Logger_Message.ePriority.HIGH, Logger_Message.eRemoteLog.YES);
            }
            
            // Reaching the inner authError check implies the error object is non-null, since
            // responseData is non-null there. A Steam auth error changes nothing. Other errors
            // reset to defaults only outside save-file mode and on a login change.
            if (responseData == null || responseData.error != null)
            {
                if (responseData != null && responseData.error.authError)
                {
                    if (PlayerProfileData.steam)
                    {
                        //Steam came back with an authError and the full user data refresh failed.
                    }
                }
                else
                {
                    if (!PlayerProfileData.useSavefile && loginChanged)
                    {
                        SetupDefaultData();
                    }
                }
            }
            else
            {
                
                Debug.Log("Responses " + responseData.responses.Length);
                // Sections are processed per reply entry in order. UnlockedUpgrades reads the
                // upgrades table and currentPlayer.numRaces, so Upgrades and PrivatePlayer must
                // arrive earlier in the batch or already be loaded.
                foreach (Response response in responseData.responses)
                {
                    if (response.PrivatePlayer != null)
                    {
                        Debug.Log("Player: " + response.PrivatePlayer.fullname);
                        
                        currentPlayer = response.PrivatePlayer;

                        playerPersonalDataChanged = true;

                        // A configured ticket override replaces the server's ticket count before
                        // listeners are told to update.
                        if (CarnageConfig.overridePlayerTickets != null)
                        {
                            currentPlayer.tickets = (int) CarnageConfig.overridePlayerTickets;
                        }
                        OOB.BroadcastAll("UpdateTicketCount");
                    }
                    if (response.Upgrades != null)
                    {
                        SetupUpgrades(response.Upgrades);

                        upgradesChanged = true;
                    }
                    if (response.UnlockedUpgrades != null)
                    {
                        unlockedUpgrades = new List<UnlockedUpgrade>(response.UnlockedUpgrades.upgrades);
                        foreach (UnlockedUpgrade unlockedUpgrade in unlockedUpgrades)
                        {
                            Upgrade unlockUpgrade;
                            if (upgrades.TryGetValue(unlockedUpgrade.id, out unlockUpgrade))
                            {
                                unlockedUpgrade.upgrade = unlockUpgrade;
                                if (unlockedUpgrade.expiresIn > 0)
                                {
                                    // Minutes from the server become an absolute time in seconds
                                    // since startup. expiresIn 5 at 100.7 seconds gives 300 + 100
                                    // = 400.
                                    unlockedUpgrade.expiresIn = (unlockedUpgrade.expiresIn * 60) + (int) Time.realtimeSinceStartup;
                                }
                                if (unlockedUpgrade.expirationRaceCount > 0)
                                {
                                    // The race count becomes races remaining. A limit of 10 with 4
                                    // races played leaves 6; with 12 played it drops to -2, the
                                    // upgrade link is cleared, and the entry is removed below.
                                    unlockedUpgrade.expirationRaceCount -= currentPlayer.numRaces;
                                    if (unlockedUpgrade.expirationRaceCount <= 0)
                                    {
                                        unlockedUpgrade.upgrade = null;
                                    }
                                }

                                // Upgrades whose asset name has a rental entry are also registered
                                // with that rental record.
                                if (rentalUpgrades.ContainsKey(unlockUpgrade.assetName))
                                {
                                    rentalUpgrades[unlockUpgrade.assetName].AddUnlocked(unlockUpgrade, unlockedUpgrade);
                                }                               
                            }
                            else
                            {
                                print("unknown upgrade : " + unlockedUpgrade.id);                                
                            }
                            
                        }
                        // Removes entries with no known upgrade and entries whose race limit is
                        // used up.
                        unlockedUpgrades.RemoveAll(uu => uu.upgrade == null);

                        upgradesChanged = true;
                    }
                    if (response.PlayerVehicles != null)
                    {
                        int vehicleCount = response.PlayerVehicles.vehicles.Length;
                        List<CarConfig> playerVehicles = new List<CarConfig>(vehicleCount);
                        for (int i = 0; i < vehicleCount; ++i)
                        {
                            CarConfig newConfig = new CarConfig();
                            // should we just parse the strings now and store everything here?
                            SetupCarConfig(newConfig, response.PlayerVehicles.vehicles[i]);
                            playerVehicles.Add(newConfig);
                        }
                        // Assigned only after every config is built, so the field always holds a
                        // complete list.
                        this.playerVehicles = playerVehicles;

                        vehicleDataChanged = true;
                    }
                    if (response.VehicleUse != null)
                    {
                        Dictionary<string, int> playerVehicleUseCounts = new Dictionary<string, int>(response.VehicleUse.vehicles.Length);
                        foreach (VehicleUseArray.VehicleUseData vehicle in response.VehicleUse.vehicles)
                        {
                            // Dictionary.Add throws on a repeated vehicle name, so each name may
                            // appear once in the section.
                            playerVehicleUseCounts.Add(vehicle.name, vehicle.numUses);
                        }
                        this.playerVehicleUseCounts = playerVehicleUseCounts;
                    }
                    if (response.CompletedChallenges != null)
                    {                        
                        completedChallenges = new List<ChallengeData>(response.CompletedChallenges.challenges.Length);

						// Completed challenges are kept, and their rewards granted, only in
						// save-file mode. Otherwise the list stays empty, but challengeDataChanged
						// is still set.
						if (useSavefile){
							foreach (ChallengeData challenge in response.CompletedChallenges.challenges)
							{
								completedChallenges.Add(challenge);
								if (challenge.rewardId > 0)
								{
									GiveUpgrade(GetUpgrade(challenge.rewardId), false);
								}
							}
						}

                        challengeDataChanged = true;
                    }
                    if (response.DailyReward != null)
                    {
                        dailyReward = new List<Upgrade>(response.DailyReward.rewardIds.Length);
                        foreach (int rewardId in response.DailyReward.rewardIds)
                        {
                            Upgrade reward = GetUpgrade(rewardId);
                            dailyReward.Add(reward);
                        }
                    }
                    if (response.DailySpin != null)
                    {
                        dailySpin = response.DailySpin;
                    }
                    if (response.InviteReward != null && response.InviteReward.joinedFriendIds != null)
                    {
                        inviteRewardJoinedFriends = new List<string>(response.InviteReward.joinedFriendIds);
                    }
                    if (response.ChallengeDataStartup != null)
                    {
                        startupChallengeData = response.ChallengeDataStartup;
                        challengeDataChanged = true;
                    }
                    if (response.Experiences != null)
                    {
                        SetupExperienceLevels(response.Experiences);
                    }
                    if(response.Messages != null)
                    {
                        messages = new List<MessageData>(response.Messages.Messages.Length);
                        foreach(MessageData message in response.Messages.Messages)
                        {
                            messages.Add(message);
                        }
                        messageDataChanged = true;
                    }
                    // The proxy address is stored only when both the save game and its player
                    // exist.
                    if (response.Proxy != null && response.Proxy.ip != null && savegame != null && savegame.currentPlayer != null)
                    {
                        savegame.currentPlayer.proxy = response.Proxy.ip;
                    }

                }           
            }

			Debug.Log("Done handling responses");
        }
		


        // Any change to vehicles, personal data or upgrades may invalidate the current vehicle, so
        // it is checked again against the upgrade table.
        if (vehicleDataChanged || playerPersonalDataChanged || upgradesChanged)
        {
			Debug.Log("Verifying player current vehicle");
            savegame.VerifyPlayerCurrentVehicle(upgrades);
        }

        if (!PlayerProfileData.useSavefile)
        {
            // In save-file mode readiness is not set here.
            isDataReady = true;
        }

        OnPlayerDataChangedParams dataChangedParams = new OnPlayerDataChangedParams();
        dataChangedParams.loginChanged = loginChanged;
        dataChangedParams.upgradesChanged = upgradesChanged;
        dataChangedParams.vehicleDataChanged = vehicleDataChanged;
        dataChangedParams.playerPersonalDataChanged = playerPersonalDataChanged;
        dataChangedParams.messageDataChanged = messageDataChanged;
        dataChangedParams.challengeDataChanged = challengeDataChanged;

        // Config overrides are applied to the profile before listeners receive the broadcast, so
        // they see the overridden values.
        CarnageConfig.OverridePlayerProfileData(this, dataChangedParams);

        OOB.BroadcastAll("onPlayerDataChanged", dataChangedParams);
    }

    /// <summary>
    /// Posts a raw, unsigned JSON body to the data URL as UTF-8 and returns the in-flight request
    /// for the caller to wait on.
    /// </summary>
    public static WWW WWWPostJson(string postJson, bool ignoreErrors=true, string actionDescription = "")
    {
        if (OOB.environment != OOB.Environment.PROD)
        {
            print("[WWW] JsonPost to \"" + oobdataUrl + "\"  payload: " + postJson);
        }

        UTF8Encoding encoding = new UTF8Encoding();
        WWW request = new WWW(oobdataUrl, encoding.GetBytes(postJson));
        if (request.error != null && !ignoreErrors)
        {
            NetworkManager.Instance.ShowDialog_WWWRequestFailed("WWWPostJson " + actionDescription + ": " + request.error);
        }

        return request;
    }

    /// <summary>
    /// Wraps the command array in an envelope with the primary signed request and id, plus the
    /// secondary token and id when present. It posts the envelope as UTF-8 and returns the request
    /// without waiting for it.
    /// </summary>
    public WWW WWWPostSignedJson(string postJsonCommands, bool ignoreErrors = true, string actionDescription = "")
    {
        string instanceJson = "{\"signed_request\":" + PrimaryAccessTokenJsonEncoded
                + ", \"id\":\"" + PrimaryUserId + (SecondaryUserId!=null ? ("\",\"signed_request2\":\""+SecondaryAccessToken+"\",\"id2\":\""+SecondaryUserId) : String.Empty)+"\",\"commands\":"+postJsonCommands+"}";

        if (OOB.environment != OOB.Environment.PROD)
        {
            print("[WWW] MsgSignedJson: " + postJsonCommands);
        }

        UTF8Encoding encoding = new UTF8Encoding();
        WWW request = new WWW(oobdataUrl, encoding.GetBytes(instanceJson));
        // The error is checked right after creating the request, so this dialog covers only errors
        // present at that moment. Later failures must be checked by the caller after yielding.
        if (request.error != null && !ignoreErrors)
        {
            NetworkManager.Instance.ShowDialog_WWWRequestFailed("WWWPostJson " + actionDescription + ": " + request.error);
        }
        return request;
    }

    /// <summary>
    /// Returns an IEnumerable, so the caller must iterate it to drive the request, for example by
    /// passing its enumerator to StartCoroutine. Results are written into the supplied object,
    /// which is cleared first so a transport failure leaves responses and error null.
    /// </summary>
    public IEnumerable WWWPostSignedJson_withretry<TResponse>(string postJsonCommands, ResponseArrayGeneric<TResponse> results)
    {
        results.responses = null;
        results.error = null;
        bool authErrorRetry = false;
        int retryCount = 0;

        // At most two attempts: an auth error on the first pass sets authErrorRetry, retryCount
        // becomes 1 and 1 < 2 loops once more. On the second pass retryCount is 1, so no retry is
        // flagged and the loop ends.
        do
        {
            authErrorRetry = false;

            // The envelope is rebuilt on each pass, so a retry reads the token and ids as they are
            // at that moment.
            string instanceJson = "{\"signed_request\":" + PrimaryAccessTokenJsonEncoded
                + ", \"id\":\"" + PrimaryUserId + (SecondaryUserId!=null ? ("\",\"signed_request2\":\""+SecondaryAccessToken+"\",\"id2\":\""+SecondaryUserId) : String.Empty)+ "\",\"commands\":"+postJsonCommands+"}";

            if (OOB.environment != OOB.Environment.PROD)
            {
                print("[WWW] MsgSignedJson: " + postJsonCommands);
            }

            UTF8Encoding encoding = new UTF8Encoding();
            WWW request = new WWW(oobdataUrl, encoding.GetBytes(instanceJson));
            yield return request;

            if (request.error != null)
            {
                Debug.Log("[WWW] request error: " + request.error);

                request.Dispose();
                request = null;
            }
            else
            {
                if (OOB.environment != OOB.Environment.PROD)
                {
                    Debug.Log("[WWW] returned data" + request.text);
                }

                JsonReader reader = new JsonReader(request.text);
                request.Dispose();
                request = null;

                ResponseArrayGeneric<TResponse> responseData = (ResponseArrayGeneric<TResponse>)reader.Deserialize(typeof(ResponseArrayGeneric<TResponse>));
                if (responseData != null)
                {
                    if (responseData.error != null && responseData.error.authError && retryCount == 0)
                    {
                        authErrorRetry = true;
                    }

                    // Each parsed reply overwrites the results, so after a retry they hold the
                    // second attempt's responses and error.
                    results.responses = responseData.responses;
                    results.error = responseData.error;
                }
            }

            ++retryCount;
        }
        while (authErrorRetry && retryCount < 2);
    }
}
