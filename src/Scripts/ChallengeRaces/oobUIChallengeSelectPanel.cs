/*
 * Shows the challenge race selection panel. It asks the server for the challenges visible to the
 * player and friends, turns each entry of the reply into an item in raceSelectList, and keeps the
 * detail texts, reward icons and leaderboard in step with the selected entry. Data flows from
 * StartChallengeListRequest through JSON parsing into GotChallengeList, which fills
 * raceInfoByChallengeId and the list and then selects the first item. Selection goes through three
 * RaceSelected overloads: by challenge id, by list item (which dresses the item itself), and by
 * race data (which fills the panel texts). selectedRaceItem holds what PlayButtonPressed will
 * start: either a known challenge or a request to join a random one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;

public class oobUIChallengeSelectPanel : UIPanel
{
    public SpriteText goal1Progress;
    public SpriteText goal2Progress;
    /// <summary>
    /// All four reward buttons are switched off on every reward update, and SetRewardForChallenge
    /// switches only the coin, xp and hard cash ones back on, so ticketRewardButton stays hidden.
    /// </summary>
    public UIButton coinRewardButton;
    public UIButton xpRewardButton;
    public UIButton hardCashRewardButton;
    public UIButton ticketRewardButton;
    /// <summary>
    /// May be left unassigned; RaceSelected(IUIRaceInfoData) checks it for null before asking it
    /// for challenge times.
    /// </summary>
    public oobUILeaderboardList leaderboard;

    /// <summary>
    /// Shape of one entry in the server's responses array; JsonReader fills Challenges from the key
    /// of the same name.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    private class Response
    {
        public ChallengeDataList Challenges;
    }

    /// <summary>
    /// Top-level reply object; both request coroutines deserialize the response text into it.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    private class ResponseArray
    {
        public Response[] responses;
        public ResponseError error;
    }
        
    /// <summary>
    /// Stays null until the first challenge list arrives, so a non-null value means the list has
    /// loaded; SetInitiallySelectedChallenge and RaceSelected(string) rely on that.
    /// </summary>
    private Dictionary<string, oobUIChallengeRaceInfo> raceInfoByChallengeId;
    /// <summary>
    /// A challenge id that arrived before the list; GotChallengeList applies it and then clears it.
    /// </summary>
    private string initiallySelectedChallenge;
    
    /// <summary>
    /// Id whose details are on screen; RaceSelected(IUIRaceInfoData) skips redrawing when the same
    /// id comes again, and deselecting sets it to null to force a redraw.
    /// </summary>
    private string currentChallengeId;

    /// <summary>
    /// What PlayButtonPressed starts; null sends Play to the offline challenge screen instead.
    /// </summary>
    private IUIRaceInfoData selectedRaceItem;
    
    /// <summary>
    /// False until PopulateAndBringInForward runs, and gates the random-join entry at the end of
    /// the list.
    /// </summary>
    bool canAddRandomChallenge = false;
    
    oobUIHorizontalRaceList raceSelectList;
    private SpriteText raceNameText;
    private SpriteText raceDescriptionText;
    private PlatformProfileImage playerImage;

    RaceConfig raceOneConfig;

    private float personalBestRaceTime;

    void Awake()
    {
        // Every other method uses this list without a null check, so the panel expects it among
        // its children.
        this.raceSelectList = gameObject.GetComponentInChildren<oobUIHorizontalRaceList>();
    }
    
    public void PopulateAndBringInForward()
    {
        // Cleared first, because GotChallengeList only appends, so reopening the panel would
        // otherwise stack items from the previous fetch.
        this.raceSelectList.ClearRaceList();
        
        GameObject playerProfileObject = GameObject.Find("PlayerProfileData");
        // Without the profile object, nothing is shown or requested, but the flag below is still
        // set.
        if (playerProfileObject != null)
        {
            this.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
            // A null item resets currentChallengeId and selectedRaceItem, so an old choice cannot
            // be played and the next data selection always redraws.
            RaceSelected((oobUIRacelistItem)null);

            PlayerProfileData playerProfileData = playerProfileObject.GetComponent<PlayerProfileData>();
            // The coroutine runs only up to its first yield on the WWW, so GotChallengeList runs
            // on a later frame, after canAddRandomChallenge has been set below.
            StartCoroutine(StartChallengeListRequest(playerProfileData));
        }
        
        this.canAddRandomChallenge = true;
    }
    
    public void SetInitiallySelectedChallenge(string challenge)
    {
        // If the list has already loaded, the challenge is selected now; otherwise the id waits
        // for GotChallengeList.
        if (this.raceInfoByChallengeId != null)
        {
            RaceSelected(challenge);
        }
        else
        {
            this.initiallySelectedChallenge = challenge;
        }
    }

    private IEnumerator StartChallengeListRequest(PlayerProfileData playerProfileData)
    {
        // construct the friends param
        string friendIds = playerProfileData.PrimaryUserId;
        // The list begins with the player's own id, and each friend id is added after a space:
        // primary id A with friends B and C gives "A B C".
        foreach (PlayerFacebookFriend friend in playerProfileData.facebookAppFriends)
        {
            friendIds = friendIds + " " + friend.facebookId;
        }
        // Built by string concatenation, so the ids go into the JSON text as they are, inside a
        // one-element array holding a GetChallenges command.
        string commandString = "[{\"command\":\"GetChallenges\",\"id\" : \"" + playerProfileData.PrimaryUserId +
            "\",\"friends\":\"" + friendIds + "\"}]";

        WWW request = playerProfileData.WWWPostSignedJson(commandString, true, string.Empty);
        yield return request; // Wait until the download is done
        // On a transport error, raceInfoByChallengeId stays null, so any pending initial selection
        // stays queued.
        if (request.error != null) 
        {
            Debug.Log("[WWW] request error: " + request.error);
            ShowDialog_GetChallengeListServerError();
            request.Dispose();
            request = null;
        } 
        else 
        {
            Debug.Log("[WWW] request success");
            Debug.Log("[WWW] returned data" + request.text);

            // process the JSON
            JsonReader reader = new JsonReader(request.text);
            ResponseArray responseArray = (ResponseArray)reader.Deserialize(typeof(ResponseArray));
            request.Dispose();
            request = null;

            // Only the first response is read; a missing or null challenge list is treated the
            // same as a server error.
            if(responseArray != null && 
               responseArray.responses != null && 
               responseArray.responses.Length > 0 && 
               responseArray.responses[0].Challenges != null)
            {
                ChallengeDataList challengeList = responseArray.responses[0].Challenges;			
                GotChallengeList(challengeList);
            }
            else
            {
                ShowDialog_GetChallengeListServerError();
            }
        }
    }
    
    /// <summary>
    /// Builds a new dictionary on every call, and items are added in this order: a placeholder for
    /// the player if they host no challenge, then each challenge whose race is known, then the
    /// random-join entry.
    /// </summary>
    public void GotChallengeList(ChallengeDataList challengeList)
    {
        oobUIRacelistItem firstRaceItem = null;
        this.raceInfoByChallengeId = new Dictionary<string, oobUIChallengeRaceInfo>();

        GameObject playerProfileObject = GameObject.Find("PlayerProfileData");
        GameObject raceTextureArrObj = GameObject.Find("RaceTextureArray");
        if (playerProfileObject != null && raceTextureArrObj != null)
        {
            RaceTextureArray raceTextureArr = raceTextureArrObj.GetComponent<RaceTextureArray>();
            PlayerProfileData playerProfileData = playerProfileObject.GetComponent<PlayerProfileData>();
            
            ChallengeData playerChallengeData = null;
            foreach(ChallengeData challenge in challengeList.challenges)
            {
                // If several entries carry the player's id, the last one wins.
                if (challenge.userId.Equals(playerProfileData.PrimaryUserId))
                {
                    playerChallengeData = challenge;
                }
            }
            
            // If the player doesn't have a challenge created yet, add one for them.
            if(playerChallengeData == null)
            {
                // This placeholder has null data, which RaceSelected(oobUIRacelistItem) treats as
                // the player's hosting slot; being added first, it is the first item selected.
                oobUIRacelistItem race = this.raceSelectList.AddRace(
                    null, raceTextureArr.GetTexture("UI_oob_Race_race_friendchallenges"), playerProfileData.PrimaryUserId);
                firstRaceItem = race;
            }

            foreach(ChallengeData challenge in challengeList.challenges)
            {
                // A null texture is taken below to mean the race has no UI entry.
                Texture2D bgTex = raceTextureArr.GetTexture("UI_oob_Race_"+challenge.raceName);

                oobUIChallengeRaceInfo raceInfo = CreateChallengeRaceInfo(playerProfileData, challenge);
                
                // CreateChallengeRaceInfo returns null for races with no matching upgrade, and
                // such challenges get no list item and no dictionary entry.
                if(raceInfo != null)
                {
                    oobUIChallengeListItem challengeListItem;
                    if (bgTex != null)
                    {
                        // the returned race is a true race, because we have an entry in the RaceTextureArray for it
                        challengeListItem = (oobUIChallengeListItem) raceSelectList.AddRace(
                            raceInfo, bgTex, challenge.userId);
                    }
                    else
                    {
                        // for some reason there is a race in the list, but we don't have a UI entry for it. Use Tutorial_race as a fallback
                        challengeListItem = (oobUIChallengeListItem) raceSelectList.AddRace(
                            raceInfo, raceTextureArr.GetTexture("UI_oob_Race_Tutorial_race_1"), challenge.userId);
                    }
                    
                    // Dictionary.Add throws on a repeated challengeId, which ends the loop, so
                    // later challenges are not added.
                    raceInfoByChallengeId.Add(challenge.challengeId, raceInfo);
                    if (firstRaceItem == null)
                    {
                        firstRaceItem = challengeListItem;
                    }
                    
                    // Compared by reference against the entry picked above, so only that exact
                    // object gets the host icon.
                    if(challenge == playerChallengeData)
                    {
                        // when race represents a challenge created by the current player, show the host icon
                        challengeListItem.EnableHostingImage();
                    }
                }
            }
            
            // The random-join entry always comes last; its oobUIChallengeRandomAddRaceInfo data
            // routes it to the random branches in RaceSelected and PlayButtonPressed.
            if(this.canAddRandomChallenge)
            {
                oobUIRacelistItem raceItem = this.raceSelectList.AddRace(new oobUIChallengeRandomAddRaceInfo(), raceTextureArr.GetTexture("UI_oob_Race_race_randomchallenges"), null);
            }
        }

        // If the profile or texture object was missing, firstRaceItem is null and nothing is
        // selected.
        if(firstRaceItem != null)
        {
            raceSelectList.RaceSelectedNew(firstRaceItem);
        }
        // Applied after the default first selection, so a pending id overrides it; it is cleared
        // afterwards whether or not it matched.
        if (this.initiallySelectedChallenge != null)
        {
            RaceSelected(this.initiallySelectedChallenge);
        }
        this.initiallySelectedChallenge = null;
    }

    private void ShowDialog_GetChallengeListServerError()
    {
        Debug.LogError("ShowDialog_GetChallengeListServerError()!");

        bool isMale = true;
        UnityEngine.Object prefabToLoad;
        if (isMale)
        {
            prefabToLoad = SystemAssets.Load("UI/Common/oobUIPopupMale");
        }
        else
        {
            prefabToLoad = SystemAssets.Load("UI/Common/oobUIPopupFemale");
        }

        GameObject popup = Instantiate(prefabToLoad, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        oobUIPopup popupScript = popup.GetComponent<oobUIPopup>();
        popupScript.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, false);
        popupScript.SetButton1LabelFromKey("DLG_BUTTON_OK");
        popupScript.SetTitleFromKey("DLG_TITLE_NETWORK_ERROR");
        popupScript.SetTextFromKey("DLG_BODY_TIME_TRIAL_SERVER_ERROR");
        // The OK button runs the garage's back action, so the player leaves the panel after a
        // failed fetch.
        popupScript.SetButton1Action(oobUIGarage.Instance.BackButtonClicked);
        popupScript.closeWhenClicked = true;
    }

    /// <summary>
    /// Returns null unless challenge.raceName matches at least one upgrade, and then uses the first
    /// match. Reward and vehicle stay null when they cannot be resolved.
    /// </summary>
    private oobUIChallengeRaceInfo CreateChallengeRaceInfo(PlayerProfileData profileData, ChallengeData challenge)
    {
        oobUIChallengeRaceInfo raceInfo = null;
        
        List<Upgrade> races = profileData.GetUpgradesByAssetName(challenge.raceName);
        Upgrade rewardUpgrade = null;
        try
        {
            // A negative rewardId means no reward, so the lookup is skipped; an unknown id raises
            // KeyNotFoundException, which is caught below and leaves the reward null.
            if (challenge.rewardId >= 0)
            {
                rewardUpgrade = profileData.GetUpgrade(challenge.rewardId);
            }
        }
        catch(System.Collections.Generic.KeyNotFoundException)
        {
            // The UpgradeData xml is out of sync with the database
        }
        
        List<Upgrade> vehicles = profileData.GetUpgradesByAssetName(challenge.vehicle);
        // The first upgrade with the vehicle's asset name is used, or null if none exists.
        Upgrade vehicle = (vehicles != null && vehicles.Count >= 1) ? vehicles[0] : null;
        
        if(races != null && races.Count > 0)
        {
            // this challenge is in the database and in the race texture arr
            raceInfo = new oobUIChallengeRaceInfo(races[0], 
                                              challenge.challengeId, challenge.userId, challenge.userName, 
                                              challenge.endTime, challenge.numEntrants, 
                                              rewardUpgrade,
                                              vehicle, 
                                              challenge.vehicleCustomize, challenge.vehicleConfig, 
                                              challenge.vehicleUseCount);
        }
        
        return raceInfo;
    }
    
    private void RaceDeselected(oobUIRacelistItem deselectedItem)
    {
        // Deselecting reuses the null-item path, which clears the current selection.
        RaceSelected((oobUIRacelistItem)null);
    }
    
    /// <summary>
    /// Tries the exact key first. Otherwise, any key that starts with the id plus an underscore
    /// replaces it: "42" finds "42_7". If several keys match, the last one the enumeration reaches
    /// wins. The method does nothing if the list has not loaded or nothing matches.
    /// </summary>
    private void RaceSelected(string challengeId)
    {
        oobUIChallengeRaceInfo raceInfo = null;
        if(this.raceInfoByChallengeId != null)
        {
            if(raceInfoByChallengeId.TryGetValue(challengeId, out raceInfo))
            {
                RaceSelected((IUIRaceInfoData)raceInfo);
            }
            else
            {
                foreach(string key in raceInfoByChallengeId.Keys)
                {
                    if(key.StartsWith(challengeId + "_"))
                    {
                        challengeId = key;
                    }
                }
                
                if(raceInfoByChallengeId.TryGetValue(challengeId, out raceInfo))
                {
                    RaceSelected((IUIRaceInfoData)raceInfo);
                }
            }
        }
    }
    
    /// <summary>
    /// Dresses the list item according to its Data: null is the host slot,
    /// oobUIChallengeRandomAddRaceInfo is the random entry, and oobUIChallengeRaceInfo shows the
    /// full challenge. A null item clears the selection.
    /// </summary>
    private void RaceSelected(oobUIRacelistItem selectedItem)
    {
        if(selectedItem != null)
        {
            IUIRaceInfoData raceInfo = selectedItem.Data;
            // Optional; without it the silhouette stays null.
            GameObject menuTargetsObject = GameObject.Find("VehicleSelect");
            if(raceInfo == null)
            {
                // then this is the current players spot, which might be filled already, not needed, or available for the player to set a challenge
                // the expected fields at this point are:
                // (oobUIRacelistItem) selectedItem.raceNameText
                // (oobUIRacelistItem) selectedItem.hostedImage
                // (oobUIChallengeListItem) selectedItem.raceHostName
                // (oobUIChallengeListItem) selectedItem.facebookImageWrapper
                // (oobUIChallengeListItem) selectedItem.oobTeamLogoHostIcon
                // (oobUIChallengeListItem) selectedItem.hostImageBackground
                // (oobUIChallengeListItem) selectedItem.vehicleSilhouette
                // (oobUIChallengeListItem) selectedItem.challengeType = PANEL_TYPE.HOST
                (selectedItem as oobUIChallengeListItem).challengeType = oobUIChallengeListItem.PANEL_TYPE.HOST;
                
                GameObject vehicleTexturesObj = GameObject.Find("VehicleIconTextureArray");
                if(vehicleTexturesObj)
                {
                    RaceTextureArray vehicleTextureArr = vehicleTexturesObj.GetComponent<RaceTextureArray>();
                    PlayerProfileData playerProfileData = GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>();
                    // The host slot shows the player's current vehicle logo, with the silhouette
                    // taken from the vehicle currently shown in the vehicle select screen.
                    Upgrade vehicle = playerProfileData.GetUpgrade(playerProfileData.CurrentPlayer.GetCurrentVehicleId());
                    Texture2D vehicleTex = vehicleTextureArr.GetTexture("UI_logo_" + vehicle.assetName);
                    
                    Texture2D silhouette = null;
                    if(menuTargetsObject)
                    {
                        silhouette = menuTargetsObject.GetComponent<oobUIMenuVehicleSelect>().vehicleSilhouettes[menuTargetsObject.GetComponent<oobUIMenuVehicleSelect>().shownVehicleIndex];
                    }
                    (selectedItem as oobUIChallengeListItem).SetHostTexture(vehicleTex, silhouette);
                }
                
                // Set text for the message
                selectedItem.raceNameText.Text = "post_timetrial_title";
                // Clears the prerace panel's challenge so it does not keep the one shown before.
                oobUIPreraceChallengePanel.SetChallengeRaceInfo(null);
            }
            else if(raceInfo.GetType() == typeof(oobUIChallengeRandomAddRaceInfo))
            {
                // then it's a random race, and we need to show the random race post
                // the expected fields at this point are:
                // (oobUIRacelistItem) selectedItem.raceNameText
                // (oobUIRacelistItem) selectedItem.hostedImage
                // (oobUIChallengeListItem) selectedItem.raceHostName
                // (oobUIChallengeListItem) selectedItem.facebookImageWrapper
                // (oobUIChallengeListItem) selectedItem.oobTeamLogoHostIcon
                // (oobUIChallengeListItem) selectedItem.hostImageBackground
                // (oobUIChallengeListItem) selectedItem.vehicleSilhouette
                (selectedItem as oobUIChallengeListItem).challengeType = oobUIChallengeListItem.PANEL_TYPE.RANDOM;
                
                // Set text for the message
                selectedItem.raceNameText.Text = "random_timetrial_title";
                // Stores the item's own data instance, whereas RaceSelected(IUIRaceInfoData)
                // creates a new one; both pass the type test in PlayButtonPressed.
                selectedRaceItem = (oobUIChallengeRandomAddRaceInfo)raceInfo;
            }
            else if(raceInfo.GetType() == typeof(oobUIChallengeRaceInfo))
            {
                // then it's a challenge race, and we need to show the challenge race post
                // the expected fields at this point are:
                // (oobUIRacelistItem) selectedItem.raceNameText
                // (oobUIRacelistItem) selectedItem.hostedImage
                // (oobUIChallengeListItem) selectedItem.raceHostName
                // (oobUIChallengeListItem) selectedItem.facebookImageWrapper
                // (oobUIChallengeListItem) selectedItem.oobTeamLogoHostIcon
                // (oobUIChallengeListItem) selectedItem.hostImageBackground
                // (oobUIChallengeListItem) selectedItem.vehicleSilhouette
                (selectedItem as oobUIChallengeListItem).challengeType = oobUIChallengeListItem.PANEL_TYPE.CHALLENGE;
                oobUIChallengeRaceInfo challengeRaceInfo = (oobUIChallengeRaceInfo)raceInfo;

                this.selectedRaceItem = challengeRaceInfo;
                
                // Set text for the message
                selectedItem.raceNameText.Text = challengeRaceInfo.race.name;
                (selectedItem as oobUIChallengeListItem).raceHostName.TextRaw = challengeRaceInfo.ownerName;
                (selectedItem as oobUIChallengeListItem).SetFacebookUserId(challengeRaceInfo.ownerId);

                GameObject vehicleTexturesObj = GameObject.Find("VehicleIconTextureArray");
                // Without a vehicle upgrade, no logo, silhouette or upgrade id is set on the item.
                if(vehicleTexturesObj && challengeRaceInfo.vehicle != null)
                {
                    RaceTextureArray vehicleTextureArr = vehicleTexturesObj.GetComponent<RaceTextureArray>();
                    Upgrade vehicle = challengeRaceInfo.vehicle;
                    Texture2D vehicleTex = vehicleTextureArr.GetTexture("UI_logo_" + vehicle.assetName);
                    
                    Texture2D silhouette = null;
                    if(menuTargetsObject)
                    {
                        oobUIMenuVehicleSelect vehicleSelectUI = menuTargetsObject.GetComponent<oobUIMenuVehicleSelect>();
                        // The vehicle id doubles as an index into the silhouettes; an id out of
                        // range leaves the silhouette null.
                        if (vehicle.id < vehicleSelectUI.vehicleSilhouettes.Length)
                        {
                            silhouette = vehicleSelectUI.vehicleSilhouettes[vehicle.id];
                        }
                    }
                    (selectedItem as oobUIChallengeListItem).SetHostTexture(vehicleTex, silhouette);
                    (selectedItem as oobUIChallengeListItem).challengeVehicleUpgradeId = vehicle.id;
                    (selectedItem as oobUIChallengeListItem).gameObject.name = "newUpgradeIdOne";
                }
                
                // Hands the chosen challenge to the prerace panel so that later race setup sees
                // it.
                oobUIPreraceChallengePanel.SetChallengeRaceInfo(challengeRaceInfo);
                
                (selectedItem as oobUIChallengeListItem).SetChallengeId(challengeRaceInfo.challengeId);
                // Only purchaseCost goes into the item's reward text.
                if(challengeRaceInfo.reward != null)
                {
                    (selectedItem as oobUIChallengeListItem).rewardText.Text = challengeRaceInfo.reward.purchaseCost.ToString();
                }
                string expireString = null;
                // Integer division by 60: expiresIn 150 gives mins 2 and the text "2" plus the
                // HOURS string, while 45 gives mins 0 and the text "45" plus the MINUTES string.
                int mins = challengeRaceInfo.expiresIn/60;
                if(mins > 0)
                {
                    expireString = mins.ToString() + " " + Language.Get("HOURS");
                }
                else
                {
                    expireString = challengeRaceInfo.expiresIn.ToString() + " " + Language.Get("MINUTES");
                }
                (selectedItem as oobUIChallengeListItem).expiresText.TextRaw = expireString;
            }
        }
        else
        {
            // Clearing both fields means the next data selection redraws even if it has the same
            // id.
            currentChallengeId = null;
            selectedRaceItem = null;
        }
    }
    
    /// <summary>
    /// Updates the panel side: the ticket cost button is hidden for the host slot and shown for
    /// random and challenge entries. Challenge details are redrawn only when the id differs from
    /// currentChallengeId.
    /// </summary>
    private void RaceSelected(IUIRaceInfoData raceInfo)
    {
        GameObject ticketCost = GameObject.Find("oobUIGarage/MainMenuButtons/oobUIStartRacesButton/Button_TicketCost");
        // This branch leaves selectedRaceItem as it was.
        if(raceInfo == null)
        {
            // then this is the current players spot, which might be filled already, not needed, or available for the player to set a challenge
            if(ticketCost != null)
            {
                ticketCost.GetComponent<UIButton>().Hide(true);
            }
        }
        else if(raceInfo.GetType() == typeof(oobUIChallengeRandomAddRaceInfo))
        {
            if(ticketCost != null)
            {
                ticketCost.GetComponent<UIButton>().Hide(false);
            }
            selectedRaceItem = new oobUIChallengeRandomAddRaceInfo();
        }
        else if(raceInfo.GetType() == typeof(oobUIChallengeRaceInfo))
        {
            oobUIChallengeRaceInfo challengeRaceInfo = (oobUIChallengeRaceInfo)raceInfo;

            if(ticketCost != null)
            {
                ticketCost.GetComponent<UIButton>().Hide(false);
            }

            string challengeString = challengeRaceInfo.challengeId;
            
            // Reselecting the same challenge does not redraw the texts or fetch the leaderboard
            // times again.
            if(this.currentChallengeId == null || !this.currentChallengeId.Equals(challengeString))
            {
                this.currentChallengeId = challengeString;
                
                this.selectedRaceItem = challengeRaceInfo;
                
                string expireString = string.Empty;
                int mins = challengeRaceInfo.expiresIn/60;
                if(mins > 0)
                {
                    expireString = mins.ToString() + " " + Language.Get("HOURS");
                }
                else
                {
                    expireString = challengeRaceInfo.expiresIn.ToString() + " " + Language.Get("MINUTES");
                }
                
                // Three lines, for host, vehicle name (empty when there is no vehicle) and expiry.
                raceDescriptionText.TextRaw =  
                    Language.Get("HOST") + ": " + challengeRaceInfo.ownerName + "\n" + 
                    Language.Get("VEHICLE") + ": " + ((challengeRaceInfo.vehicle != null) ? challengeRaceInfo.vehicle.name : string.Empty) + "\n" + 
                    Language.Get("EXPIRES") + ": " + expireString;
                
                SetRewardForChallenge(challengeRaceInfo.reward);

                // numEntrants 3 gives "(3 " plus the plural string; 0 or 1 both show the singular
                // "(1 ...)" form.
                if(challengeRaceInfo.numEntrants > 1)
                {
                    goal2Progress.TextRaw = "(" + challengeRaceInfo.numEntrants + " " + Language.Get("PLAYERS COMPETING") + ")";
                }
                else
                {
                    goal2Progress.TextRaw = "(1 " + Language.Get("PLAYER COMPETING") + ")";
                }
                if (this.leaderboard != null)
                {
                    leaderboard.GetChallengeTime(challengeString);
                }
            }
        }
    }
    
    /// <summary>
    /// There are three outcomes. A known challenge loads its race in single-player mode, the random
    /// entry starts EnterAndStartRandomChallenge, and no selection dismisses the panel and opens
    /// the garage's offline challenge. Both race paths first need CheckTicketsForNextEvent(5, true)
    /// to return true; otherwise nothing happens here.
    /// </summary>
    public void PlayButtonPressed()
    {
        PlayerProfileData playerProfileData = GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>();
        if(playerProfileData)
        {
            if (this.selectedRaceItem != null)
            {
                if (playerProfileData.CheckTicketsForNextEvent(5, true))
                {
                    if (this.selectedRaceItem is oobUIChallengeRaceInfo)
                    {
                        oobUIChallengeRaceInfo selectedRaceInfo = this.selectedRaceItem as oobUIChallengeRaceInfo;
                        string assetName = selectedRaceInfo.GetRaceAssetName();
                        // With a null asset name, nothing starts and no message is shown.
                        if (assetName != null)
                        {
                            // SetUpChallengeGoals is called on SinglePlayer.instance, so it
                            // follows CreateIfRunningSinglePlayer, and the race load comes last.
                            SinglePlayer.singlePlayerMode = true;
                            SinglePlayer.CreateIfRunningSinglePlayer();
                            SinglePlayer.instance.SetUpChallengeGoals(selectedRaceInfo);

                            SinglePlayer.LoadRaceWithLoadingScreen(assetName);
                            LoadingSpinner.ShowIfLoaded();
                            
                            GameObject gameDataObj = GameObject.Find("PlayerProfileData");
                            PlayerProfileData data = gameDataObj.GetComponent<PlayerProfileData>();
                            // Tells the server the challenge was accepted, after the race load has
                            // been requested.
                            data.SendPlayerActionToServer("Garage", "ChallengeAcceptStart");
                        }
                    }
                    else if (this.selectedRaceItem is oobUIChallengeRandomAddRaceInfo)
                    {
                        StartCoroutine(this.EnterAndStartRandomChallenge(playerProfileData.PrimaryUserId));
                    }
                }
            }
            else if (oobUIGarage.Instance != null)
            {
                this.Dismiss();
                if(oobUIGarage.Instance)
                {
                    oobUIGarage.Instance.OfflineChallengeButtonClicked();
                }
            }
        }
    }
    
    // Assumes all the goodies in upgrade are added as rewards (no hard cash reward and xp reward)
    private void SetRewardForChallenge(Upgrade reward)
    {
        // Each positive cost turns its own button on and overwrites goal1Progress, so with several
        // positive costs every matching icon shows but the text is the last one: unlockCost 100
        // and hardCashCost 5 show the coin and hard cash icons with the text "5". If no cost is
        // positive, the description is shown.
        xpRewardButton.gameObject.active = false;
        coinRewardButton.gameObject.active = false;
        hardCashRewardButton.gameObject.active = false;
        ticketRewardButton.gameObject.active = false;
        
        Color fullyVisible = new Color(1f, 1f, 1f, 1f);
        
        bool showIcon = false;
        
        // A null reward returns early, leaving every reward icon off.
        if (reward == null)
        {
            goal1Progress.Text = "Invite friends for more rewards";
            return;
        }
        if(reward.unlockCost > 0)
        {
            goal1Progress.Text = reward.unlockCost.ToString();
            coinRewardButton.gameObject.active = true;
            coinRewardButton.Color = fullyVisible;
            showIcon = true;
        }
        if(reward.purchaseCost > 0)
        {
            goal1Progress.Text = reward.purchaseCost.ToString();
            xpRewardButton.gameObject.active = true;
            xpRewardButton.Color = fullyVisible;
            showIcon = true;
        }
        if(reward.hardCashCost > 0)
        {
            goal1Progress.Text = reward.hardCashCost.ToString();
            hardCashRewardButton.gameObject.active = true;
            hardCashRewardButton.Color = fullyVisible;
            showIcon = true;
        }
        
        if (!showIcon)
        {
            goal1Progress.Text = reward.description;
        }
    }
    
    public void SetFacebookUserId(string facebookUserId)
    {
        // Null hides the image; otherwise the profile image loads with temporary caching.
        if(facebookUserId == null)
        {
            playerImage.Hide();
        }
        else
        {
            playerImage.Load(facebookUserId, FacebookProfileImage.CachePolicy.CacheTemporary);
        }
    }

    /// <summary>
    /// Sends EnterRandomChallenge and, on success, scans each response for the challenge whose id
    /// equals randomChallengeId, then builds its race info and loads the race. The spinner stays
    /// visible only when a race was started.
    /// </summary>
    private IEnumerator EnterAndStartRandomChallenge(string facebookUserId)
    {
        // These events don't show the loading spinner normally, so force it here.
        LoadingSpinner.ShowIfLoaded();

        string msg = "[{\"command\":\"EnterRandomChallenge\",\"id\":\""+facebookUserId+"\"}]";

        GameObject go = GameObject.Find("PlayerProfileData");
        PlayerProfileData playerProfileData = go.GetComponent<PlayerProfileData>();
        WWW request = playerProfileData.WWWPostSignedJson(msg, true, string.Empty);
        yield return request; // Wait until the download is done

        if (request.error != null)
        {
            LoadingSpinner.HideIfLoaded();
            Debug.Log("[WWW] request error: " + request.error);
            NetworkManager.Instance.ShowDialog_WWWRequestFailed("Challenge " + request.error);
            request.Dispose();
            request = null;
        }
        else
        {
            Debug.Log("[WWW] request success");

            // The raw reply is logged only outside production.
            if (OOB.environment != OOB.Environment.PROD)
            {
                Debug.Log("[WWW] returned data" + request.text);
            }

            // Process JSON
            JsonReader reader = new JsonReader(request.text);
            ResponseArray responseData = (ResponseArray)reader.Deserialize(typeof(ResponseArray));
            request.Dispose();
            request = null;

            bool done = false;
            
            // A null reply or response list shows the generic failure dialog, and done stays false
            // so the spinner is hidden.
            if (responseData == null || responseData.responses == null)
            {
                NetworkManager.Instance.ShowDialog_WWWRequestFailed("Challenge");
            }
            else foreach (Response response in responseData.responses)
            {
                // Each response without randomChallengeId opens its own popup.
                if (response.Challenges != null && response.Challenges.randomChallengeId != null)
                {
                    foreach (ChallengeData challenge in response.Challenges.challenges)
                    {
                        if (challenge.challengeId.Equals(response.Challenges.randomChallengeId))
                        {
                            oobUIChallengeRaceInfo raceInfo = this.CreateChallengeRaceInfo(playerProfileData, challenge);
                            if (raceInfo == null)
                            {
                                // When the race is unknown locally, nothing is loaded; break
                                // leaves only the inner loop, so the outer loop goes on to the
                                // next response.
                                break;
                            }
                            
                            oobUIPreraceChallengePanel.SetChallengeRaceInfo(raceInfo);                    

                            SinglePlayer.singlePlayerMode = true;
                            SinglePlayer.CreateIfRunningSinglePlayer();
                            SinglePlayer.instance.SetUpChallengeGoals(raceInfo);

                            SinglePlayer.LoadRaceWithLoadingScreen(raceInfo.race.assetName);
                            // Marks that a race is loading, so the spinner is not hidden below.
                            done = true;
                            break;
                        }
                    }
                }
                else
                {
                    // show popup "Could not join random challengedialog"
                    UnityEngine.Object prefabToLoad = SystemAssets.Load("UI/Common/oobUIPopup");
                    GameObject popup = Instantiate(prefabToLoad, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                    popup.name = "oobUIPopup";
                    oobUIPopup popupBox = popup.GetComponent<oobUIPopup>();
                    popupBox.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
                    popupBox.closeWhenClicked = true;
                    popupBox.SetTitleFromKey("CHALLENGE_NO_RANDOM_TITLE");
                    popupBox.SetTextFromKey("CHALLENGE_NO_RANDOM_DESC");
                    popupBox.SetButton1Colors_Cancel();
                }
            }
            if (!done)
            {
                LoadingSpinner.HideIfLoaded();
            }
        }
    }
}
