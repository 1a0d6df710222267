/*
 * Runs a fixed sequence of crew screens on one shared panel: first the accepted crew requests,
 * then one popup for each item unlocked by crew size, then the received invite requests, and
 * finally it dismisses and destroys itself. Start sets both screens' done delegates to NextState,
 * so one state machine advances whether a screen finishes or a step has nothing to show. GotoState
 * either brings a screen in and waits for its delegate, or moves on at once when there is nothing
 * to show. Unlock popups come from a queue, and each Continue press schedules the next one. Race
 * textures load in a coroutine at the same time; until it finishes, popups appear without a race
 * image.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The Crew Request Panel combines the Crew Invite Request screen and the Crew Accepted Request screen into a single
/// entity, sharing the same background panel.
/// </summary>
public class oobUICrewResponsePanel : MonoBehaviour 
{
    // other objects on the panel
    private PlayerProfileData ppd;
    public oobUICrewAcceptedRequests acceptedRequestsScreen;
    public oobUICrewInviteRequests recievedRequestsScreen;

    /// <summary>
    /// The order of these values is the order NextState walks through them.
    /// </summary>
    protected enum STATE
    {
        STARTUP,
        ACCEPTED_REQUESTS,
        SHOWING_NEW_RACE_POPUPS,
        RESPONDING_TO_REQUESTS,
        DONE
    }

    /// <summary>
    /// Starts at STARTUP, the enum's default first member, so the first NextState call moves to
    /// ACCEPTED_REQUESTS.
    /// </summary>
    protected STATE _state;
    protected RaceTextureArray raceTextureArray;

    /// <summary>
    /// The setter logs only real changes, so each step that GotoState passes through logs one line.
    /// </summary>
    protected STATE state
    {
        get
        {
            return _state;
        }
        set
        {
            if (_state != value)
            {
                Logger.AddMessage("crew response state changed: " + _state + " --> " + value, Logger_Message.eRemoteLog.YES);
                _state = value;
            }
        }
    }

    protected oobUINewRaceUnlockedPopup newRacePopup;
    /// <summary>
    /// Built once in Start from the profile and read when SHOWING_NEW_RACE_POPUPS is entered.
    /// </summary>
    private List<Upgrade> itemsAvailableForUnlocking;
    /// <summary>
    /// Used as a queue: ShowNewItemAvailable removes from the front, and ReturnFromNewRacePopup
    /// checks whether any items remain.
    /// </summary>
    private List<Upgrade> itemsUnlocked;

    void Start () 
    {
        OOB.SetCameraToAllChildren(this.gameObject, oobUICamera.Instance.camera);

        GetComponent<EZScreenPlacement>().PositionOnScreenRecursively();

        GameObject gameObject = GameObject.Find("PlayerProfileData");
        if (gameObject)
        {
            ppd = gameObject.GetComponent<PlayerProfileData>();

            // Must run before NextState at the end of Start, because the popup step reads the list
            // built here.
            BuildListOfUnlockableRaces();
        }

        // we start with everything dismissed, and we'll bring in sequentially
        recievedRequestsScreen.Dismiss();
        acceptedRequestsScreen.Dismiss();

        // Set before the first NextState call, so any screen brought in can advance the sequence
        // when it finishes.
        acceptedRequestsScreen.doneDelegate = NextState;
        recievedRequestsScreen.doneDelegate = NextState;
        // Not awaited; the sequence goes on while textures load, and SetUnlockedRaceImage copes
        // with the array still being null.
        StartCoroutine(LoadRaceTextureArray());

        NextState();
    }

    private void NextState()
    {
        // DONE has no case, so any NextState call after the sequence finishes does nothing.
        switch (state)
        {
            case STATE.STARTUP:
                GotoState(STATE.ACCEPTED_REQUESTS);
                break;

            case STATE.ACCEPTED_REQUESTS:
                GotoState(STATE.SHOWING_NEW_RACE_POPUPS);
                break;
            
            case STATE.SHOWING_NEW_RACE_POPUPS:
                {
                    GotoState(STATE.RESPONDING_TO_REQUESTS);
                }
                break;

            case STATE.RESPONDING_TO_REQUESTS:
                GotoState(STATE.DONE);
                break;

        }
    }

    private void GotoState(STATE newstate)
    {
        // Set before the switch, so a later NextState call from a screen delegate sees the state
        // just entered.
        state = newstate;
        switch (newstate)
        {
            case STATE.ACCEPTED_REQUESTS:
                // With no accepted friends the screen is never shown, and GotoState calls itself
                // to move straight to the next step.
                if (ppd.crewAcceptedRequestFriends.Count > 0)
                {
                    acceptedRequestsScreen.BringIn();
                    // screen's done delegate will call NextState()
                }
                else
                {
                    GotoState(STATE.SHOWING_NEW_RACE_POPUPS);
                }
                break;

            case STATE.SHOWING_NEW_RACE_POPUPS:
                {
                    // Entered either from the accepted screen's delegate or by skipping that
                    // screen, so it is dismissed here in both cases.
                    acceptedRequestsScreen.Dismiss();

                    itemsUnlocked = new List<Upgrade>();
                    foreach (Upgrade upgrade in itemsAvailableForUnlocking)
                    {
                        // Example: with 6 crew members, an upgrade costing 5 qualifies and one
                        // costing 7 does not.
                        if (upgrade.inviteCost <= ppd.CountMostCrewMembers())
                        {
                            Logger.AddMessage("New item available because of FB invites: " + upgrade.name,
                                              Logger_Message.eRemoteLog.YES);
                            itemsUnlocked.Add(upgrade);
                        }
                    }

                    // Called after the check, whether or not any item qualified.
                    ppd.UpdateLastCrewUnlockCount();

                    if (itemsUnlocked.Count > 0)
                    {
                        // Shows only the first queued item; each Continue press brings up the next
                        // through ReturnFromNewRacePopup.
                        ShowNewItemAvailable();
                    }
                    else
                    {
                        GotoState(STATE.RESPONDING_TO_REQUESTS);
                    }

                }
                break;

            case STATE.RESPONDING_TO_REQUESTS:
                if (ppd.crewInviteRequestFriends.Count > 0)
                {
                    recievedRequestsScreen.BringIn();
                    // screen's done delegate will call NextState()
                }
                else
                {
                    GotoState(STATE.DONE);
                }
                break;

            case STATE.DONE:
                recievedRequestsScreen.Dismiss();
                acceptedRequestsScreen.Dismiss();

                GetComponent<UIPanel>().Dismiss();
                // Destruction waits for the panel's dismiss transition, so the panel can play it
                // before the object is removed.
                GetComponent<UIPanel>().AddTempTransitionDelegate(DestroyAfterTransition);

                break;
        }
    }

    private void BuyGameClicked()
    {
        ppd.BuyGamePressedFromPaywall();
    }

    private void QuitClicked()
    {
        // Advances one step, the same as a screen's done delegate.
        NextState();
    }

    private void DestroyAfterTransition(UIPanelBase panel, EZTransition trans)
    {
        Destroy(gameObject);
    }

    #region creating this panel

    /// <summary>
    /// Loads the prefab, creates it at the origin and brings it in; Start on the new component then
    /// begins the sequence.
    /// </summary>
    public static oobUICrewResponsePanel CreateCrewResponsePanel()
    {
        Object prefab = SystemAssets.Load("UI/Common/oobUICrewResponsePanel");
        GameObject panel = Instantiate(prefab, new Vector3(0,0,0), Quaternion.identity) as GameObject;
        panel.name = ("oobUICrewResponsePanel");
        panel.GetComponent<UIPanel>().BringIn();

        return panel.GetComponent<oobUICrewResponsePanel>();
    }

    #endregion

    #region Item unlocked for number of crew members

    protected void ShowNewItemAvailable()
    {
        // Taking from the front shows popups in the order the unlock check added them.
        Upgrade item = itemsUnlocked[0];
        itemsUnlocked.RemoveAt(0);

        Object assetResource = SystemAssets.Load("UI/Common/Unlocked_New_Race_Panel_Paywall");
        GameObject unlockPopup =
            Instantiate(assetResource, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        unlockPopup.name = ("Unlocked_New_Race_Panel_Paywall");

        newRacePopup = unlockPopup.GetComponent<oobUINewRaceUnlockedPopup>();
        newRacePopup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
        newRacePopup.SetButton1LabelFromKey("Continue");
        // Closing the popup resumes the queue through a coroutine, not by a direct call.
        newRacePopup.SetBoxClosingCallback(NewRacePopupContinue);
        ShowNewRacePanel(newRacePopup.gameObject, item);
    }

    protected void ShowNewRacePanel(GameObject unlockPopup, Upgrade newlyUnlockedItem)
    {
        SetUnlockedRaceImage(unlockPopup, newlyUnlockedItem.assetName);

        // race name
        Transform textEntities = unlockPopup.transform.FindChild("Label_RaceName");
        if (textEntities != null)
        {
            textEntities.GetComponent<SpriteText>().Text = Language.Get(newlyUnlockedItem.name);
        }

        // congrats
        textEntities = unlockPopup.transform.FindChild("Label_Congrats");
        if (textEntities != null)
        {
            textEntities.GetComponent<SpriteText>().Text = Language.Get("crew_reward_title");
        }

        // new race. hide this for cars
        textEntities = unlockPopup.transform.FindChild("Label_NewRaceUnlocked");
        // For RACE_V2 items this label's text is never set, so it keeps whatever the prefab holds.
        if (textEntities != null && newlyUnlockedItem.type != eUpgradeType.RACE_V2)
        {
            textEntities.GetComponent<SpriteText>().Text = Language.Get("crew_reward_content_available");
        }

        // hint
        textEntities = unlockPopup.transform.FindChild("Label_Hint");
        if (textEntities != null)
        {
            textEntities.GetComponent<SpriteText>().Text = Language.Get("crew_reward_hint");
            // Hide(false) makes the hint visible once its text is set.
            textEntities.GetComponent<SpriteText>().Hide(false);
        }

        unlockPopup.GetComponent<UIPanel>().StartTransition("Bring In Forward");
    }

    protected void SetUnlockedRaceImage(GameObject nrp, string racename)
    {
        if (raceTextureArray != null)
        {
            // The texture name is built from the asset name; for example, "Canyon" looks up
            // "UI_oob_Race_Canyon". A missing texture leaves the popup's image unchanged.
            Texture2D t2d = raceTextureArray.GetTexture("UI_oob_Race_" + racename);

            if (t2d != null)
            {
                UISpriteButton racePreview = nrp.transform.FindChild("Button_UnlockedRaceImage").GetComponent<UISpriteButton>();
                racePreview.SetTexture(t2d);
            }
        }
    }

    protected IEnumerator LoadRaceTextureArray()
    {
        // Reuses an object already in the scene so the array is not loaded twice.
        GameObject raceTextureArrayGo = GameObject.Find("RaceTextureArray");

        // if there already is this object in the scene, use it;
        //   otherwise we need to load it.
        if (raceTextureArrayGo == null)
        {
            AssetBundleRequestWrapper loadRequest = SystemAssets.LoadAsync("UI/UIFrontEnd/RaceTextureArray", typeof(GameObject));
            // Waits for the download before the asset is read and copied.
            yield return StartCoroutine(loadRequest.WaitForDownload());

            GameObject raceTextureArrayOrigGo = (GameObject)loadRequest.asset;
            raceTextureArrayGo = (GameObject)Instantiate(raceTextureArrayOrigGo);
        }

        if (raceTextureArrayGo != null)
        {
            raceTextureArray = raceTextureArrayGo.GetComponent<RaceTextureArray>();
        }
    }

    private IEnumerator ReturnFromNewRacePopup()
    {
        if (itemsUnlocked.Count > 0)
        {
            // Waits a short time before opening the next popup.
            yield return new WaitForSeconds(0.1f);
            ShowNewItemAvailable();
        }
        else
        {
            // Sent only after the last popup closes; the sequence then moves on to
            // RESPONDING_TO_REQUESTS.
            OOB.BroadcastAll("NewRacesAvailable", null);
            NextState();
        }
    }

    protected void NewRacePopupContinue()
    {
        StartCoroutine(ReturnFromNewRacePopup());
    }

    protected void BuildListOfUnlockableRaces()
    {
        int numTotalUnlockedItems;
        // Passes the last crew unlock count for both arguments and ignores the total count
        // returned in the out parameter.
        itemsAvailableForUnlocking = ppd.BuildListOfInviteUnlockableUpgrades(ppd.GetLastCrewUnlockCount(),
                                                                             ppd.GetLastCrewUnlockCount(),
                                                                             out numTotalUnlockedItems);
    }

    #endregion
}
