/*
 * Runs the garage menu scene. Awake registers a static instance, prepares the shared managers and
 * looks up the panels by their scene names. Start sizes the UI camera, loads player data and
 * returns to the main menu layout. Button handlers then swap panels in and out: each dismisses the
 * panels of other modes and marks one mode button as pressed. Update steps a state machine of
 * startup popups once per frame (first-time tip, crew message, friend bonus, completed challenges,
 * news) until it reaches DONE, and player-data change notifications can restart it. Static flags
 * set before the scene loads choose which screen opens first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class oobUIGarage : oobUIComponent
{
    public const bool testCompletedChallenges = false;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so Instance is null before the garage wakes and after
    /// it is destroyed.
    /// </summary>
    static oobUIGarage instance;
    public bool isSetup = false;
    /// <summary>
    /// Set when the completed-challenges panel is brought up in the COMPLETED_CHALLENGES step, and
    /// cleared once that panel reports it is no longer showing.
    /// </summary>
    protected bool showingCompletedChallenges = false;
    protected bool showingRimOfFortune = false;
    protected bool showingShopReminder = false;
    bool testNewChallengeButton = false;
    bool testChallengeBonusButton = false;
    bool testFriendRewardButton = false;
    /// <summary>
    /// Static, so its value outlives this component. The news step shows popups only while this is
    /// false and tickets are required. It is set true once the news list has been used up and the
    /// popup closed.
    /// </summary>
    static bool alreadyShowedNewContent = true;
    /// <summary>
    /// True while a news popup is open. CheckFriendsRewardsPopup sets it and CloseNewContentBox
    /// clears it, so Update never opens a second news item while one is showing.
    /// </summary>
    bool showingNewContent = false;
    /// <summary>
    /// Ordinal of the next news item to show, counted among STARTUP_NEWS_POPUP messages only. A
    /// value of -1 means the list is used up.
    /// </summary>
    int newContentIndex = 0;
    private FacebookProfileImage fbpi = null;
    public GameObject facebookButton;
    public GameObject steamButton;

    /// <summary>
    /// These static start flags are set from outside before the garage loads, and RefreshData reads
    /// them to open a screen other than the main menu. RefreshData clears the upgrade, online and
    /// extras flags when it uses them. startInRaceSelect is cleared instead by
    /// OfflineButtonClicked.
    /// </summary>
    static public bool startInRaceSelect { protected get; set; }
    static public bool startInUpgradeScreen { protected get; set; }
    static public bool startInOnlineSelect { protected get; set; }
    static public bool startInExtrasScreen { protected get; set; }
    /// <summary>
    /// Invoked once, on the first Update, after FirstFrameSetup has been broadcast and input
    /// unblocked, and then cleared. The frame that runs it skips the startup state machine.
    /// </summary>
    static public System.Action firstFrameAction { protected get; set; }
    /// <summary>
    /// Set when the garage starts straight into online select. While true it holds back the
    /// first-time garage popup. If no network is found, it sends the player back to the main menu.
    /// MultiplayerButtonClicked reads and clears it.
    /// </summary>
    protected bool goingToMultiplayerFromTitleScreen = false;

    /// <summary>
    /// Data holders: each Response carries a challenge list, and ResponseArray pairs an array of
    /// them with an error.
    /// </summary>
    private class Response
    {
        public ChallengeDataList Challenges = null;
    }
    
    private class ResponseArray
    {
        public Response[] responses;
        public ResponseError error;
    }

    /// <summary>
    /// The first six panels are looked up by scene name in Awake without a null check. The optional
    /// selection panels further down are assigned only when their objects are found.
    /// </summary>
    private oobUISinglePlayerPanel singlePlayerPanel;
    private oobUISinglePlayerPanel tutorialRacePanel;
    private oobUIChallengeSelectPanel challengeRacePanel;
    private oobUIChallengeCompleted challengeCompletedPanel;
    private oobUIChallengeRaceSelectList challengeRaceSelectPanel;
    private oobUIMultiplayerMatchSelectPanel multiplayerRacePanel;
    private oobUIVehicleCustomizePanel vehicleCustomizePanel;
    /// <summary>
    /// Created in the FRIENDS_REWARD_SHOW step. The wait step moves on once the popup is destroyed
    /// or reports that its box is closed.
    /// </summary>
    private oobUIPopup friendBonusPopup;
    /// <summary>
    /// Created in the CREW_MESSAGE_SHOW step. The wait step ends when Unity's null comparison finds
    /// the panel destroyed.
    /// </summary>
    private oobUICrewResponsePanel crewResponsePanel;
    private UIPanel garageMainMenu;
    private UIButton newChallengeButton;
    private UIButton postChallengeButton;
    private UIButton newButtonMainMenu;
    private oobUIProfilePanel profileBarButtonPanel;
    private oobUITitleBar titleBar;
    private UIPanel currencyPanel;
    private UIPanel raceModeSelectPanel;
    private UIPanel upgradeSelectPanel;
    private UIPanel customizeSelectPanel;
    private UIPanel weaponSelectPanel;
    /// <summary>
    /// Assigned in the inspector. ClearModeSelectPanels dismisses both shops when they are active,
    /// and the Open*Shop methods bring one of them in.
    /// </summary>
    public oobUIUpgradeShop vehicleUpgradeShopPanel;
    public garsavelUIWeaponShop weaponUpgradeShopPanel;
    private oobUIMenuVehicleSelect vehicleSelect;
    private SpriteText versionNumber;
    private GameObject dailyRewardsPopup;

    /// <summary>
    /// Mode buttons assigned in the inspector. ClearRaceModeSelectButtonStates resets them to
    /// NORMAL before a handler sets one to ACTIVE_PRESSED.
    /// </summary>
    public UIButton singlePlayerRaceButton;
    public UIButton tutorialRaceButton;
    public UIButton raceWithFriendsRaceButton;
    public UIButton raceTheWorldRaceButton;
    public UIButton challengeRaceButton;
    public UIButton vehicleUpgradeBarButton;
    /// <summary>
    /// Each bar panel is the UIPanel on the same object as its bar button. Awake fetches it, and
    /// MoveVehicleOptionButtonsForMode moves the three panels together.
    /// </summary>
    private UIPanel vehicleUpgradeBarPanel;
    public UIButton weaponUpgradeBarButton;
    private UIPanel weaponUpgradeBarPanel;
    public UIButton vehicleCustomizeBarButton;
    private UIPanel vehicleCustomizeBarPanel;
    public UIPanel raceButtonPanel;
    public UIPanel startRacesButtonPanel;
    public UIButton homeButton;
    public UIPanel purchaseMoolahPanel;

    /// <summary>
    /// Null until RefreshData finds the PlayerProfileData component with its data ready. Many
    /// handlers use it without a null check, so they require the data to have loaded first.
    /// </summary>
    private PlayerProfileData playerProfileData = null;
    /// <summary>
    /// Steps of the startup popup flow, advanced by Update at most one step per frame. The usual
    /// path is START_SHOWING, first-time tip, crew message, friend reward, completed challenges,
    /// news, then DONE. On Steam the crew and friend-reward steps are skipped. COMPLETED_CHALLENGES
    /// advances with ++, so NEW_CONTENT_SHOW must stay directly after it.
    /// </summary>
    enum eLoadGarageStates
    {
        INIT_WAIT,
        START_SHOWING,
        FIRST_TIME_IN_GARAGE_SHOW,
        FIRST_TIME_IN_GARAGE_WAIT,
        WHEEL_OF_FORTUNE_SHOW,
        WHEEL_OF_FORTUNE_WAIT,
        CREW_MESSAGE_SHOW,
        CREW_MESSAGE_WAIT,
        FRIENDS_REWARD_SHOW,
        FRIENDS_REWARD_WAIT,
        COMPLETED_CHALLENGES,
        NEW_CONTENT_SHOW,
        DONE,
    };
    /// <summary>
    /// Starts as INIT_WAIT, the enum's first value and so the field's default. Update does nothing
    /// in that state until RefreshData sets START_SHOWING.
    /// </summary>
    eLoadGarageStates loadGarageState;
    /// <summary>
    /// Invoked once when the flow reaches DONE, then cleared. Because it is static it can be set
    /// before the garage exists.
    /// </summary>
    static public System.Action postInitialFlowAction { get; set; }
    /// <summary>
    /// True once the startup flow has reached DONE. A crew data or crew bonus change can send the
    /// flow back to START_SHOWING, which makes this false again.
    /// </summary>
    public bool isInitalFlowDone
    {
        get
        {
            return loadGarageState == eLoadGarageStates.DONE;
        }
    }

    public static oobUIGarage Instance
    {
        get
        {
            return instance;
        }
    }

    //----------------------------------------------------------------
    // Awake()
    //----------------------------------------------------------------
    public void Awake()
    {
        // Assigned first in Awake, so the components created further down can already reach the
        // garage through Instance.
        instance = this;
        
        if (OOB.environment != OOB.Environment.PROD)
        {
            OOB.CreateDevObjects();
        }

        OOB.SetTextureLimit(0, true);
        
        LoadingSpinner.Create();

        NetworkManager.Instance.Initialize();

        // Local racers held by an existing RacerManager are freed before the garage sets up.
        RacerManager rcMgr = RacerManager.GetInstance();
        if (rcMgr != null)
        {
            rcMgr.FreeLocalRacers();
        }
        // An existing FxManager drops its scene effects. Otherwise a new one is created, flagged
        // as being in the garage and preloaded. OnDestroy clears that flag and unloads the garage
        // resources.
        FxManager fxManager = FxManager.GetInstance();
        if (fxManager != null)
        {
            fxManager.ForgetSceneFx();
        }
        else
        {
            GameObject go = new GameObject("FxManager");
            fxManager = go.AddComponent<FxManager>();
            fxManager.m_inGarage = true;
            fxManager.PreloadResources();
        }
        // Makes sure an object named PlayerProfileData exists. SetupComponents repeats the same
        // check, and RefreshData later reads this object by name.
        GameObject temp = GameObject.Find("PlayerProfileData");
        if (temp == null)
        {
            temp = new GameObject("PlayerProfileData");
            temp.AddComponent<PlayerProfileData>();
        }
        // GameObject.Find returns only active objects. These required panels must therefore be
        // active when Awake runs, or GetComponent is called on a null result and throws.
        singlePlayerPanel = GameObject.Find("RaceSelectPanel").GetComponent<oobUISinglePlayerPanel>();
        tutorialRacePanel = GameObject.Find("TutorialSelectPanel").GetComponent<oobUISinglePlayerPanel>();
        challengeRacePanel = GameObject.Find("ChallengeSelectPanel").GetComponent<oobUIChallengeSelectPanel>();
        challengeRaceSelectPanel = GameObject.Find("ChallengeRaceSelectList").GetComponent<oobUIChallengeRaceSelectList>();
        vehicleCustomizePanel = GameObject.Find("oobUIVehicleCustomizePanel").GetComponent<oobUIVehicleCustomizePanel>();
        multiplayerRacePanel = GameObject.Find("MultiplayerMatchSelectPanel").GetComponent<oobUIMultiplayerMatchSelectPanel>();

        temp = transform.FindChild("MainMenuButtons").gameObject;
        garageMainMenu = temp.GetComponent<UIPanel>();

        currencyPanel = GameObject.Find("CurrencyPanel").GetComponent<UIPanel>();

        // Optional panels: each field stays null when its object is absent, and
        // ClearModeSelectPanels checks for null before using any of them.
        temp = GameObject.Find("RaceModeSelectPanel");
        if (temp)
            raceModeSelectPanel = temp.GetComponent<UIPanel>();

        temp = GameObject.Find("CarUpgradeSelectPanel");
        if (temp)
            upgradeSelectPanel = temp.GetComponent<UIPanel>();

        temp = GameObject.Find("CustomizeSelectPanel");
        if (temp)
            customizeSelectPanel = temp.GetComponent<UIPanel>();

        temp = GameObject.Find("WeaponUpgradeSelectPanel");
        if (temp)
            weaponSelectPanel = temp.GetComponent<UIPanel>();

        temp = GameObject.Find("VehicleSelect");
        if (temp)
            vehicleSelect = temp.GetComponent<oobUIMenuVehicleSelect>();

        newButtonMainMenu = GameObject.Find("MainMenuButtons/Button_NewMain").GetComponent<UIButton>();

        // DestroyImmediate removes the border in this frame, so later lookups in the same frame no
        // longer find it.
        GameObject mmb = GameObject.Find("MainMenuButtons/mainMenuButtonBorder");
        if (mmb)
        {
            DestroyImmediate(mmb);
        }

        // Without ticket play, the ticket cost box is destroyed so the start races panel shows no
        // price.
        if (!PlayerProfileData.requireTickets)
        {
            //Get rid of the ticket cost box from the start races button panel
            GameObject ticketCost = startRacesButtonPanel.gameObject.transform.Find("Button_TicketCost").gameObject;
            if (ticketCost)
            {
                DestroyImmediate(ticketCost);
            }
        }

        profileBarButtonPanel = transform.Find("MainMenuButtons/ProfilePanel").GetComponent<oobUIProfilePanel>();
        titleBar = transform.Find("MainMenuButtons/TitleBar").GetComponent<oobUITitleBar>();
        versionNumber = GameObject.Find("VersionNumber").GetComponent<SpriteText>();

        Camera uiCam = oobUICamera.Instance.gameObject.GetComponent<Camera>();

        //load the end race lobby here.
        oobUIEndRaceLobby.Load(uiCam);

        gameObject.AddComponent<oobUIOnlineWithFriends>();

        gameObject.AddComponent<oobUIOnlineQuickMatch>();

        Debug.Log("garage system and portal started");

        AudioSource overSound = GameObject.Find("GarageAudio/Over").GetComponent<AudioSource>();
        AudioSource selectSound = GameObject.Find("GarageAudio/Select").GetComponent<AudioSource>();
        // Gives every child of the garage the shared hover and select sounds from the GarageAudio
        // objects.
        OOB.SetOverAndClickAudioToAllChildren(gameObject, overSound, selectSound);

        // Builds a root System object with an OnscreenScoreFx child. The child's component is
        // added by its type name as a string.
        GameObject garageCore = new GameObject("System");
        GameObject garageSystem = new GameObject("OnscreenScoreFx");
        garageSystem.AddComponent("OnscreenScoreFx");
        garageSystem.transform.parent = garageCore.transform;

        newContentIndex = 0;

        vehicleUpgradeBarPanel = vehicleUpgradeBarButton.gameObject.GetComponent<UIPanel>();
        vehicleCustomizeBarPanel = vehicleCustomizeBarButton.gameObject.GetComponent<UIPanel>();
        weaponUpgradeBarPanel = weaponUpgradeBarButton.gameObject.GetComponent<UIPanel>();

        // The Steam flag chooses between the two buttons: Steam builds show only the Steam button,
        // other builds only the Facebook button. Either field may be unassigned.
        if (facebookButton != null)
        {
            facebookButton.SetActive(!PlayerProfileData.steam);
        }
        if (steamButton != null)
        {
            steamButton.SetActive(PlayerProfileData.steam);
        }
    }

    //----------------------------------------------------------------
    // Start()
    //----------------------------------------------------------------
    public void Start()
    {
        // SetupComponents sizes the cameras and loads the UI manager before any panel is brought
        // in by the calls below.
        SetupComponents();

        if (playerProfileData != null)
        {
            OobFacebookManager fb = playerProfileData.GetComponent<OobFacebookManager>();
            if (fb != null)
            {
                fb.RefreshMeAndFriends();
            }
        }
        showingRimOfFortune = false;
        showingShopReminder = false;

        SinglePlayer.singlePlayerMode = false;

        PointLightManager pointLightMgr = PointLightManager.GetInstance();
        if (pointLightMgr != null)
        {
            pointLightMgr.ClearLights();
        }
        // Runs alongside the rest of Start. isSetup becomes true only after the level loader's
        // wait has finished.
        StartCoroutine(WaitForLoadScreen());
        Debug.Log("garage fx started");

        // RefreshData must come before StartProcessingCrewBonus. RefreshData is what assigns
        // playerProfileData, and the bonus step returns early while that field is null.
        RefreshData();
        StartProcessingCrewBonus();

        FindSun();

        // This reset to the main layout runs after RefreshData. Any start screen RefreshData asked
        // for is opened by a coroutine one frame later, so this reset does not undo it.
        ClearModeSelectPanels();
        BackButtonClicked();
    }

    //----------------------------------------------------------------
    // OnDestroy()
    //----------------------------------------------------------------
    void OnDestroy()
    {
        // Undoes the garage setup of the shared FxManager, then drops the static instance.
        FxManager fxManager = FxManager.GetInstance();
        if (fxManager != null)
        {
            fxManager.UnloadGarageResources();
            fxManager.m_inGarage = false;
        }
        instance = null;
    }

    //----------------------------------------------------------------
    // SetupComponents()
    //----------------------------------------------------------------
    void SetupComponents()
    {
        // Same existence check as in Awake, so setup still finds a PlayerProfileData object if
        // none was there.
        GameObject temp = GameObject.Find("PlayerProfileData");
        if (temp == null)
        {
            temp = new GameObject("PlayerProfileData");
            temp.AddComponent<PlayerProfileData>();
        }

        Camera uiCam = oobUICamera.Instance.gameObject.GetComponent<Camera>();
        // Using half the screen height as the orthographic size gives one world unit per pixel.
        // For example, a 768-pixel-tall screen gives a size of 384.
        uiCam.orthographicSize = Screen.height * 0.5f;

        // When the garage main camera exists, it gets the same size so that both cameras frame the
        // scene alike.
        temp = GameObject.Find("oobUIGarageMainCamera");
        if (temp)
        {
            temp.camera.orthographicSize = uiCam.orthographicSize;
        }

        oobUIManager.Load(uiCam);
        OOB.SetCameraToAllSceneIUseCameras(uiCam);

        ShowFriendsBar();
        Debug.Log("Garage Components setup successfully");
    }

    //---------------------------------------------------------------- 
    // MoveVehicleOptionButtonsForMode()
    //---------------------------------------------------------------- 
    private void MoveVehicleOptionButtonsForMode(UIPanelManager.SHOW_MODE mode)
    {
        // All three vehicle option bars play the same transition, so they move as one group.
        vehicleUpgradeBarPanel.StartTransition(mode);
        vehicleCustomizeBarPanel.StartTransition(mode);
        weaponUpgradeBarPanel.StartTransition(mode);
    }

    //----------------------------------------------------------------
    // ClearModeSelectPanels()
    //----------------------------------------------------------------
    private void ClearModeSelectPanels()
    {
        // Each selection panel and shop is dismissed only when it exists and is active. Calling
        // this with nothing open changes nothing.
        if (upgradeSelectPanel != null && upgradeSelectPanel.gameObject.activeSelf)
        {
            upgradeSelectPanel.Dismiss();
        }

        if (customizeSelectPanel != null && customizeSelectPanel.gameObject.activeSelf)
        {
            customizeSelectPanel.Dismiss();
        }

        if (raceModeSelectPanel != null && raceModeSelectPanel.gameObject.activeSelf)
        {
            raceModeSelectPanel.Dismiss();
        }

        if (weaponSelectPanel != null && weaponSelectPanel.gameObject.activeSelf)
        {
            weaponSelectPanel.Dismiss();
        }

        if (vehicleUpgradeShopPanel != null && vehicleUpgradeShopPanel.gameObject.activeSelf)
        {
            vehicleUpgradeShopPanel.Dismiss();
        }

        if (weaponUpgradeShopPanel != null && weaponUpgradeShopPanel.gameObject.activeSelf)
        {
            weaponUpgradeShopPanel.Dismiss();
        }

        if (vehicleCustomizePanel != null && vehicleCustomizePanel.gameObject.activeSelf)
        {
            vehicleCustomizePanel.Dismiss();
        }
    }


    //----------------------------------------------------------------
    // ClearPanelsForRaceSelect()
    //----------------------------------------------------------------
    private void ClearPanelsForRaceSelect(bool hideTicketCost = false)
    {
        // Swaps the main menu bar for the start races panel and hides the selection panels and
        // vehicle select before a race list is shown.
        HideFriendsBar();
        startRacesButtonPanel.BringIn();
        raceButtonPanel.Dismiss();
        newButtonMainMenu.gameObject.GetComponent<UIPanel>().Dismiss();
        profileBarButtonPanel.Dismiss();
        ClearModeSelectPanels();
        vehicleSelect.Dismiss();
    }

    //----------------------------------------------------------------
    // ClearRaceModeSelectButtonStates()
    //----------------------------------------------------------------
    private void ClearRaceModeSelectButtonStates()
    {
        singlePlayerRaceButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
        tutorialRaceButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
        raceWithFriendsRaceButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
        // raceTheWorldRaceButton is the only mode button checked for null before use.
        if (raceTheWorldRaceButton != null)
        {
            raceTheWorldRaceButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
        }
        challengeRaceButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
    }

    //----------------------------------------------------------------
    // OfflineButtonClicked()
    //----------------------------------------------------------------
    public void OfflineButtonClicked()
    {
        Logger.AddTestFlightMessage("MODE SELECT: OfflineButtonClicked");
        // Without profile data the race list is not populated, but the mode panel below is still
        // brought in and the buttons are reset.
        if (playerProfileData)
        {
            if (!playerProfileData.hasGoneToSinglePlayer)
            {
                // The flag records the tip only if the popup really opened. If another popup was
                // open, the flag stays false and the tip is tried again on a later visit.
                playerProfileData.hasGoneToSinglePlayer = OpenFirstTimePopup("SinglePlayer");
            }
            // The offline race list opens only when the ticket check for the next event passes.
            if (playerProfileData.CheckTicketsForNextEvent(5, true))
            {
                ClearPanelsForRaceSelect();
                titleBar.OfflineRaceSelectMenu();
                singlePlayerPanel.PopulateAndBringInForward(false, true);
            }
        }
        raceModeSelectPanel.BringIn();
        ClearRaceModeSelectButtonStates();
        singlePlayerRaceButton.SetControlState(UIButton.CONTROL_STATE.ACTIVE_PRESSED);

        // Dismisses each active UIPanel under VehicleSelect, including VehicleSelect's own panel.
        UIPanel[] panels = GameObject.Find("VehicleSelect").GetComponentsInChildren<UIPanel>();
        foreach (UIPanel p in panels)
        {
            p.Dismiss();
        }
        if (tutorialRacePanel.gameObject.active)
        {
            tutorialRacePanel.Dismiss();
        }
        if (challengeRacePanel.gameObject.active)
        {
            challengeRacePanel.Dismiss();
        }
        if (multiplayerRacePanel.gameObject.active)
        {
            multiplayerRacePanel.Dismiss();
        }
        
        // Re-enables home and all three bar buttons, undoing a shop that had disabled its own tab.
        homeButton.controlIsEnabled = true;
        vehicleUpgradeBarButton.controlIsEnabled = true;
        weaponUpgradeBarButton.controlIsEnabled = true;
        vehicleCustomizeBarButton.controlIsEnabled = true;
        
        // Cleared here so that a later RefreshData does not open race select again.
        startInRaceSelect = false;
    }

    //----------------------------------------------------------------
    // OfflineChallengeButtonClicked()
    //----------------------------------------------------------------
    public void OfflineChallengeButtonClicked()
    {
        Logger.AddTestFlightMessage("MODE SELECT: OfflineChallengeButtonClicked");
        // With no network, only the wifi dialog appears and no panels change.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            ShowWifiOrCableRequiredDialog();
            return;
        }
        
        ClearPanelsForRaceSelect(true);
        titleBar.ChallengeRaceListSelectMenu();
        // The resize helper is added only once; the check stops later clicks from adding another.
        if (challengeRaceSelectPanel.GetComponent<ScreenResizeHelper>() == null)
            challengeRaceSelectPanel.gameObject.AddComponent<ScreenResizeHelper>();
        challengeRaceSelectPanel.PopulateAndBringInForward(true, true);

        ClearRaceModeSelectButtonStates();
        challengeRaceButton.SetControlState(UIButton.CONTROL_STATE.ACTIVE_PRESSED);
    }
    
    public void EnableStartRacesButton(bool b)
    {
        if (b)
        {
            startRacesButtonPanel.BringIn();
        }
        else
        {
            startRacesButtonPanel.Dismiss();
        }
    }

    //----------------------------------------------------------------
    // TutorialButtonClicked()
    //----------------------------------------------------------------
    private void TutorialButtonClicked()
    {
        Logger.AddTestFlightMessage("MODE SELECT: TutorialButtonClicked");
        // The tutorial tip follows the same rule as the other first-time tips: the flag is set
        // only if the popup opened.
        if (playerProfileData && !playerProfileData.hasGoneToTutorial)
        {
            playerProfileData.hasGoneToTutorial = OpenFirstTimePopup("Tutorial");
        }
        HideFriendsBar();

        startRacesButtonPanel.BringIn();
        raceButtonPanel.Dismiss();
        newButtonMainMenu.gameObject.GetComponent<UIPanel>().Dismiss();
        profileBarButtonPanel.Dismiss();
        vehicleSelect.Dismiss();
        singlePlayerPanel.Dismiss();
        challengeRaceSelectPanel.Dismiss();
        titleBar.TutorialRaceSelectMenu();
        tutorialRacePanel.PopulateAndBringInForward(false, true);
        if (playerProfileData)
        {
            // Reports entry into tutorial mode to the server.
            playerProfileData.SendPlayerActionToServer("Garage", "TutorialMode");
        }
        ClearRaceModeSelectButtonStates();
        tutorialRaceButton.SetControlState(UIButton.CONTROL_STATE.ACTIVE_PRESSED);
        // The single player panel was already dismissed above, so this check usually finds it
        // inactive. The other two race panels are dismissed only when they are active.
        if (singlePlayerPanel.gameObject.active)
        {
            singlePlayerPanel.Dismiss();
        }
        if (challengeRacePanel.gameObject.active)
        {
            challengeRacePanel.Dismiss();
        }
        if (multiplayerRacePanel.gameObject.active)
        {
            multiplayerRacePanel.Dismiss();
        }

    }

    public static void ShowWifiOrCableRequiredDialog()
    {
        // Static so other screens can call it too. It builds a one-button popup whose back button
        // closes the popup itself.
        UnityEngine.Object resource = SystemAssets.Load("UI/Common/oobUIPopup");
        GameObject go = Instantiate(resource, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        go.name = "oobUIPopup";
        oobUIPopup popup = go.GetComponent<oobUIPopup>();
        popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);

        popup.SetTitleFromKey("DLG_TITLE_WIFI_REQUIRED");
        popup.SetTextFromKey("DLG_BODY_WIFI_REQUIRED");

        popup.SetButton1LabelFromKey("DLG_BUTTON_BACK");
        popup.SetButton1Action(new oobUIPopup.PopupButtonDelegate(popup.CloseBox));
        popup.SetButton1Colors_Cancel();
    }

    /// <summary>
    /// The X-button popup calls callback when it is dismissed. MultiplayerButtonClicked passes
    /// GoToMultiplayerRaceSelect, so closing the warning continues into online select.
    /// </summary>
    public static void ShowCellConnectionWarning(oobUIPopup.PopupButtonDelegate callback)
    {
        UnityEngine.Object resource = SystemAssets.Load("UI/Common/oobUIPopup");
        GameObject go = Instantiate(resource, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        go.name = "oobUIPopup";
        oobUIPopup popup = go.GetComponent<oobUIPopup>();
        popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.X_BUTTON, true);

        popup.SetTitleFromKey("DLG_TITLE_CELL_CONNECTION_WARNING");
        popup.SetTextFromKey("DLG_BODY_CELL_CONNECTION_WARNING");

        popup.SetOnDismissDelegate(callback);
    }

    public static void ShowNotEnoughMoolahDialog()
    {
        // useMale is false, so the female popup variant is loaded. The popup closes when its
        // button is clicked.
        bool useMale = false;
        UnityEngine.Object resource = null;
        if (useMale)
        {
            resource = SystemAssets.Load("UI/Common/oobUIPopupMale");
        }
        else
        {
            resource = SystemAssets.Load("UI/Common/oobUIPopupFemale");
        }

        GameObject go = Instantiate(resource, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        go.name = "oobUIPopupNotEnoughMoolah";
        oobUIPopup popup = go.GetComponent<oobUIPopup>();
        popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, false);

        popup.SetButton1LabelFromKey("DLG_BUTTON_OK");
        popup.closeWhenClicked = true;
        popup.SetTitleFromKey("not_enough_moolah_header");
        popup.SetTextFromKey("not_enough_moolah_text");
    }

    public void ClearPanelsForOnline(NetworkManager.eMatchType matchType)
    {
        // Hides the menu bars, vehicle views and every race list before an online lobby takes over
        // the screen.
        raceButtonPanel.Dismiss();
        newButtonMainMenu.gameObject.GetComponent<UIPanel>().Dismiss();
        profileBarButtonPanel.Dismiss();
        vehicleCustomizePanel.Dismiss();
        vehicleSelect.Dismiss();
        singlePlayerPanel.Dismiss();
        challengeRaceSelectPanel.Dismiss();
        multiplayerRacePanel.Dismiss();
        // Moves the vehicle option bars to the customization layout.
        MoveVehicleOptionButtonsForMode(UIPanelManager.SHOW_MODE.HIDE_FOR_CUSTOMIZATION);

        playerProfileData.SendPlayerActionToServer("Garage", "RaceFriendsMode");

        ClearRaceModeSelectButtonStates();
        tutorialRaceButton.SetControlState(UIButton.CONTROL_STATE.ACTIVE_PRESSED);
        titleBar.Dismiss();

        homeButton.controlIsEnabled = true;

        // A quick match also hides the home button and the start races panel and closes any open
        // shop or selection panel.
        if (matchType == NetworkManager.eMatchType.QuickMatch)
        {
            homeButton.gameObject.SetActive(false);
            EnableStartRacesButton(false);
            ClearModeSelectPanels();
        }
    }

    //----------------------------------------------------------------
    // MultiplayerButtonClicked()
    //----------------------------------------------------------------
    private void MultiplayerButtonClicked()
    {
        Logger.AddTestFlightMessage("MODE SELECT: MultiplayerButtonClicked");
        // On the first visit only the tip opens. Its Continue button calls this method again, and
        // that call passes this check because the flag is now set. If the tip cannot open, the
        // flag stays false and this click does nothing.
        if (!playerProfileData.hasGoneToMultiplayer)
        {
            playerProfileData.hasGoneToMultiplayer = OpenFirstTimePopup("Multiplayer", new oobUIPopup.PopupButtonDelegate(MultiplayerButtonClicked));
            return;
        }

        // Read and cleared before the ticket check, so the title-screen case applies to this
        // attempt only.
        bool backOnCouldNotConnect = goingToMultiplayerFromTitleScreen;
        goingToMultiplayerFromTitleScreen = false;

        if (playerProfileData.CheckTicketsForNextEvent(5, true))
        {
            Logger.AddMessage("Application.internetReachability = " + Application.internetReachability, Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
            // With no network, the wifi dialog appears and a start from the title screen returns
            // to the main menu. A carrier data connection first shows a warning and continues when
            // it is dismissed. Any other reachability goes straight in.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                ShowWifiOrCableRequiredDialog();
                if (backOnCouldNotConnect)
                {
                    BackButtonClicked();
                }
                return;
            }
            else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
            {
                ShowCellConnectionWarning(GoToMultiplayerRaceSelect);
            }
            else
            {
                GoToMultiplayerRaceSelect();
            }
        }
    }

    public void GoToMultiplayerRaceSelect()
    {
        // Brings back the start races panel and home button, which a quick match in
        // ClearPanelsForOnline may have hidden.
        startRacesButtonPanel.BringIn();
        homeButton.gameObject.SetActive(true);

        MoveVehicleOptionButtonsForMode(UIPanelManager.SHOW_MODE.SHOW_FOR_MAIN_MENU);
        raceButtonPanel.Dismiss();
        newButtonMainMenu.gameObject.GetComponent<UIPanel>().Dismiss();
        profileBarButtonPanel.Dismiss();
        vehicleCustomizePanel.Dismiss();
        vehicleSelect.Dismiss();

        // Each race list is dismissed only if active, so only the multiplayer list is left to come
        // in.
        if (singlePlayerPanel.gameObject.active)
        {
            singlePlayerPanel.Dismiss();
        }
        if (challengeRaceSelectPanel.gameObject.active)
        {
            challengeRaceSelectPanel.Dismiss();
        }
        if (challengeRacePanel.gameObject.active)
        {
            challengeRacePanel.Dismiss();
        }
        if (tutorialRacePanel.gameObject.active)
        {
            tutorialRacePanel.Dismiss();
        }
        titleBar.OnlineMatchSelectMenu();
        raceModeSelectPanel.BringIn();

        ClearRaceModeSelectButtonStates();
        raceWithFriendsRaceButton.SetControlState(UIButton.CONTROL_STATE.ACTIVE_PRESSED);

        multiplayerRacePanel.PopulateAndBringInForward();
    }

    //----------------------------------------------------------------
    // ChallengeModeButtonClicked()
    //----------------------------------------------------------------
    private void ChallengeModeButtonClicked()
    {
        Logger.AddTestFlightMessage("MODE SELECT: ChallengeModeButtonClicked!");
        // A player without the full game meets the paywall when the challenge upgrade has rfg set
        // and either has no invite cost or costs more than the crew count. For example, with an
        // invite cost of 3, a crew of 2 hits the paywall and a crew of 3 passes.
        if (!playerProfileData.CurrentPlayer.GetHasFullGame())
        {
            Upgrade upgrade = playerProfileData.GetUpgradeByAssetName("race_friendchallenges");
            if (upgrade != null && upgrade.rfg)
            {
                if (!upgrade.HasInviteCost || upgrade.inviteCost > playerProfileData.CountMostCrewMembers())
                {
                    oobUIPaywall.CreatePaywallPopup();
                    return;
                }
            }
        }

        // As with multiplayer, the first visit shows only the tip, and its Continue button runs
        // this method again.
        if (!playerProfileData.hasGoneToTimeTrial)
        {
            playerProfileData.hasGoneToTimeTrial = OpenFirstTimePopup("TimeTrial",
                new oobUIPopup.PopupButtonDelegate(ChallengeModeButtonClicked));
            return;
        }
        HideFriendsBar();

        startRacesButtonPanel.BringIn();
        raceButtonPanel.Dismiss();
        newButtonMainMenu.gameObject.GetComponent<UIPanel>().Dismiss();
        profileBarButtonPanel.Dismiss();
        vehicleCustomizePanel.Dismiss();
        vehicleSelect.Dismiss();

        if (singlePlayerPanel.gameObject.active)
        {
            singlePlayerPanel.Dismiss();
        }
        if (multiplayerRacePanel.gameObject.active)
        {
            multiplayerRacePanel.Dismiss();
        }

        challengeRaceSelectPanel.Dismiss();

        titleBar.ChallengeRaceSelectMenu();
        challengeRacePanel.PopulateAndBringInForward();

        if (tutorialRacePanel.gameObject.active)
        {
            tutorialRacePanel.Dismiss();
        }
        playerProfileData.SendPlayerActionToServer("Garage", "ChallengeMode");
        // Entering challenge mode clears the unentered-challenges flag that controls the NEW
        // buttons on the main menu.
        playerProfileData.StartupChallengeData.unenteredChallenges = false;
        ClearRaceModeSelectButtonStates();
        challengeRaceButton.SetControlState(UIButton.CONTROL_STATE.ACTIVE_PRESSED);

        // Without ticket play the bonus image is destroyed, so on later clicks Find returns null
        // and nothing more happens.
        if (!PlayerProfileData.requireTickets)
        {
            GameObject go = GameObject.Find("Image_Bonus");
            if (go)
            {
                DestroyImmediate(go);
            }
        }
    }

    //----------------------------------------------------------------
    // VehicleCustomizeButtonClicked()
    //----------------------------------------------------------------
    private void VehicleCustomizeButtonClicked()
    {
        Logger.AddTestFlightMessage("MODE SELECT: VehicleCustomizeButtonClicked");
        // Switches the vehicle view to the customization layout before the customize panel opens
        // on its paint page.
        if (vehicleSelect)
        {
            vehicleSelect.TransitionToCustomizationLayout();
        }
        HideFriendsBar();
        ClearModeSelectPanels();
        titleBar.VehicleCustomizeMenu();
        vehicleCustomizePanel.PopulateAndBringInForward();
        vehicleCustomizePanel.ShowPaintPanel();
        customizeSelectPanel.BringIn();
        playerProfileData.SendPlayerActionToServer("Garage", "CustomizeVehicle");
    }

    bool CheckIfUpgradeTypeIsNew(eUpgradeType type)
    {
        // Returns false when there is no profile data or no upgrades of the type. Otherwise it
        // returns true as soon as one upgrade was created after the player's last update time.
        if (playerProfileData == null)
            return false;

        List<Upgrade> upgradeList = playerProfileData.GetUpgradesByType(type);
        foreach (Upgrade u in upgradeList)
        {
            if (u.creationTime > playerProfileData.CurrentPlayer.GetLastUpdated())
            {
                return true;
            }
        }

        return false;
    }

    //----------------------------------------------------------------
    // BackButtonClicked()
    //----------------------------------------------------------------
    public void BackButtonClicked()
    {
        Logger.AddTestFlightMessage("MODE SELECT: BackButtonClicked");
        // Returns to the main menu buttons and refreshes the GUI for the current vehicle index.
        ShowGarageButtons();
        ShowFriendsBar();
        vehicleSelect.VehicleIndexChangedUpdateGui();
        if (oobUIOnlineWithFriends.Instance != null)
        {
            oobUIOnlineWithFriends.Instance.HideWithFriendsLobby();
        }

        // Points the shared buy button back at the coin purchase on vehicleSelect. The method is
        // named by a string, so that string must match a method on vehicleSelect.
        UIButton b = vehicleSelect.buyButtonPanel.gameObject.GetComponent<UIButton>();
        if (b != null)
        {
            b.methodToInvoke = "PurchaseCoinUpgrade";
            b.scriptWithMethodToInvoke = vehicleSelect;
        }
    }

    //----------------------------------------------------------------
    // CancelOnlineButtonClicked()
    //----------------------------------------------------------------
    private void CancelOnlineButtonClicked()
    {
        Logger.AddTestFlightMessage("MODE SELECT: CancelOnlineButtonClicked");
        // Plays named transitions on the lobby cancel button and the waiting panel. These names
        // must exist as transitions on those panels.
        UIPanel buttonPanel = GameObject.Find("onlineCancelButton_Lobby").GetComponent<UIPanel>();
        buttonPanel.StartTransition("Bring In Forward");
        UIPanel waitingPanel = GameObject.Find("onlineWaitingPanel").GetComponent<UIPanel>();
        waitingPanel.StartTransition("Bring In Back");
        BackButtonClicked();
        playerProfileData.SendPlayerActionToServer("Garage", "OnlineModeCancel");
    }


    //----------------------------------------------------------------
    // OpenUpgradeShop()
    //----------------------------------------------------------------
    private void OpenUpgradeShop()
    {
        // BackButtonClicked shows the main buttons with home disabled;
        // ShowButtonBarForShopWithHome then re-enables home for the shop.
        BackButtonClicked();

        ShowButtonBarForShopWithHome();
    }

    //----------------------------------------------------------------
    // ShowButtonBarForShopWithHome()
    //----------------------------------------------------------------
    private void ShowButtonBarForShopWithHome()
    {
        startRacesButtonPanel.Dismiss();
        raceButtonPanel.BringIn();
        // The NEW main-menu button comes in only while there are unentered challenges.
        if (playerProfileData && playerProfileData.StartupChallengeData.unenteredChallenges)
        {
            newButtonMainMenu.gameObject.GetComponent<UIPanel>().BringIn();
        }

        vehicleUpgradeBarButton.controlIsEnabled = true;
        weaponUpgradeBarButton.controlIsEnabled = true;
        vehicleCustomizeBarButton.controlIsEnabled = true;
        homeButton.controlIsEnabled = true;
        if (!CheckIfUpgradeTypeIsNew(eUpgradeType.COLOR)
            && !CheckIfUpgradeTypeIsNew(eUpgradeType.FINISH)
            && !CheckIfUpgradeTypeIsNew(eUpgradeType.DECAL)
            && !CheckIfUpgradeTypeIsNew(eUpgradeType.STRIPE))
        {
        }

        // Passing false here, against true in ShowGarageButtons, is the other difference between
        // the shop bar and the main menu bar.
        profileBarButtonPanel.BringIn(false);
    }

    public void OpenVehicleUpgradeShop()
    {
        if (!playerProfileData.hasGoneToUpgradeShop)
        {
            playerProfileData.hasGoneToUpgradeShop = OpenFirstTimePopup("UpgradeShop");
        }

        OpenUpgradeShop();
        // Disables the tab of the shop now open; the other tabs stay enabled so the player can
        // switch shops.
        vehicleUpgradeBarButton.controlIsEnabled = false;

        if (vehicleSelect)
        {
            vehicleSelect.TransitionToUpgradeLayout();
        }

        // Older shops are dismissed before the upgrade panels come in, so only one shop is
        // showing.
        ClearModeSelectPanels();

        // The vehicle shop opens only if its selection panel was found in Awake. SpeedClicked
        // selects the category shown first.
        if (upgradeSelectPanel != null)
        {
            upgradeSelectPanel.BringIn();
            vehicleUpgradeShopPanel.BringIn();
            vehicleUpgradeShopPanel.SpeedClicked();
        }
    }

    public void OpenWeaponUpgradeShop()
    {
        if (!playerProfileData.hasGoneToWeaponShop)
        {
            playerProfileData.hasGoneToWeaponShop = OpenFirstTimePopup("WeaponShop");
        }

        OpenUpgradeShop();
        // Same sequence as the vehicle shop: its own tab is disabled, other shops are cleared, and
        // the first category is selected.
        weaponUpgradeBarButton.controlIsEnabled = false;

        if (vehicleSelect)
        {
            vehicleSelect.TransitionToUpgradeLayout();
        }

        ClearModeSelectPanels();

        if (weaponSelectPanel != null)
        {
            weaponSelectPanel.BringIn();
            weaponUpgradeShopPanel.BringIn();
            weaponUpgradeShopPanel.TimeBombClicked();
        }
    }

    //----------------------------------------------------------------
    // UpgradeButtonClicked()
    //----------------------------------------------------------------
    public void UpgradeButtonClicked()
    {
        OpenVehicleUpgradeShop();
    }

    public void OpenVehicleCustomizeShop()
    {
        if (playerProfileData != null && !playerProfileData.hasGoneToCustomizeShop)
        {
            // Uses the female popup with no action on Continue, so the shop opens whether or not
            // the tip was shown.
            playerProfileData.hasGoneToCustomizeShop = OpenFirstTimePopup("CustomizeShop", null, false);
        }

        BackButtonClicked();
        ShowButtonBarForShopWithHome();
        VehicleCustomizeButtonClicked();
        // Disabled after VehicleCustomizeButtonClicked, so the customize tab stays off while its
        // shop is open.
        vehicleCustomizeBarButton.controlIsEnabled = false;

        titleBar.VehicleCustomizeMenu();
    }

    //----------------------------------------------------------------
    // RaceModeSelectButtonClicked()
    //----------------------------------------------------------------
    public void RaceModeSelectButtonClicked()
    {
        Logger.AddTestFlightMessage("MODE SELECT: RaceModeSelectButtonClicked");

        bool backButton = false;
        bool raceWithFriends = false;

        // Doubles as the play button. The first active race list, checked in this order, starts
        // its race. Only when no race list is active does it show the race mode choice instead.
        if (singlePlayerPanel.gameObject.active)
        {
            singlePlayerPanel.PlayButtonPressed();
        }
        else if (tutorialRacePanel.gameObject.active)
        {
            tutorialRacePanel.PlayButtonPressed();
        }
        else if (challengeRacePanel.gameObject.active)
        {
            challengeRacePanel.PlayButtonPressed();
        }
        else if (challengeRaceSelectPanel.gameObject.active)
        {
            challengeRaceSelectPanel.PlayButtonPressed();
        }
        else if (multiplayerRacePanel.gameObject.active)
        {
            multiplayerRacePanel.PlayButtonPressed();
        }
        else
        {
            ShowFriendsBar();
            startRacesButtonPanel.Dismiss();
            raceButtonPanel.Dismiss();
            newButtonMainMenu.gameObject.GetComponent<UIPanel>().Dismiss();
            profileBarButtonPanel.Dismiss();
            ClearModeSelectPanels();
            vehicleSelect.Dismiss();
            titleBar.RaceModeSelectMenu();
            if (vehicleSelect)
            {
                vehicleSelect.Dismiss();
            }
            raceModeSelectPanel.BringIn();
            // newChallengeButton is shown while there are unentered challenges or its test flag is
            // set, and hidden and disabled otherwise.
            if (newChallengeButton != null)
            {
                if (playerProfileData.StartupChallengeData.unenteredChallenges || testNewChallengeButton)
                {
                    newChallengeButton.gameObject.GetComponent<UIPanel>().BringIn();
                    newChallengeButton.Hide(false);
                    newChallengeButton.enabled = true;
                }
                else
                {
                    newChallengeButton.Hide(true);
                    newChallengeButton.enabled = false;
                }
            }

            if (postChallengeButton != null)
            {
                // postChallengeButton is shown, with its rotation reset, when no live challenge is
                // running or its test flag is set; otherwise it is hidden and disabled.
                if (((!backButton) && (postChallengeButton != null)) 
                    && (!playerProfileData.StartupChallengeData.liveChallenge || testChallengeBonusButton))
                {
                    postChallengeButton.transform.localRotation = Quaternion.identity;
                    postChallengeButton.gameObject.GetComponent<UIPanel>().BringIn();
                    postChallengeButton.Hide(false);
                    postChallengeButton.enabled = true;
                }
                else if (postChallengeButton != null)
                {
                    postChallengeButton.Hide(true);
                    postChallengeButton.enabled = false;
                }

            }

            if (raceWithFriends)
            {
                UIButton raceWithFriendsDescription = GameObject.Find("4OnlineWithFriends/Description").GetComponent<UIButton>();
                raceWithFriendsDescription.Text = "Create Private multiplayer games with your Friends - Coming Soon";
                UIButton b = GameObject.Find("oobUIRaceFriendsButton/normalInsert").GetComponent<UIButton>();
                b.scriptWithMethodToInvoke = null;
                b.Color = new Color(0.8f, 0.8f, 0.8f, 1.0f);
            }

            // Without ticket play, the ticket stubs on all four mode entries and the bonus image
            // are removed.
            if (!PlayerProfileData.requireTickets)
            {
                RemoveRaceTickStubs("1RaceOffline/Ticket_Cost");
                RemoveRaceTickStubs("2Challenges/Ticket_Cost");
                RemoveRaceTickStubs("3Online/Ticket_Cost");
                RemoveRaceTickStubs("4OnlineWithFriends/Ticket_Cost");

                GameObject go = GameObject.Find("Image_Bonus");
                if (go)
                {
                    DestroyImmediate(go);
                }
            }
        }
    }

    private void RemoveRaceTickStubs(string objectName)
    {
        // Deactivates the object with its children rather than destroying it. An absent name is
        // skipped, and after deactivation Find no longer returns the object.
        GameObject go4 = GameObject.Find(objectName);
        if (go4)
        {
            go4.SetActiveRecursively(false);
        }
    }

    //----------------------------------------------------------------
    // ShowGarageButtons()
    //----------------------------------------------------------------
    public void ShowGarageButtons()
    {

        Debug.Log("ShowGarageButtons()");
        // Dismisses the start races panel only if it is up, then brings the main menu bar in.
        if (startRacesButtonPanel.gameObject.active)
        {
            startRacesButtonPanel.Dismiss();
        }
        raceButtonPanel.BringIn();

        if (playerProfileData && playerProfileData.StartupChallengeData.unenteredChallenges)
        {
            newButtonMainMenu.gameObject.GetComponent<UIPanel>().BringIn();
        }

        vehicleUpgradeBarButton.controlIsEnabled = true;
        weaponUpgradeBarButton.controlIsEnabled = true;
        vehicleCustomizeBarButton.controlIsEnabled = true;

        // Home stays disabled on the main menu. The shop bar and the race screens enable it again.
        homeButton.controlIsEnabled = false;
        if (!CheckIfUpgradeTypeIsNew(eUpgradeType.COLOR) 
            && !CheckIfUpgradeTypeIsNew(eUpgradeType.FINISH) 
            && !CheckIfUpgradeTypeIsNew(eUpgradeType.DECAL) 
            && !CheckIfUpgradeTypeIsNew(eUpgradeType.STRIPE))
        {
        }

        profileBarButtonPanel.BringIn(true);

        // All five race lists are dismissed if active, so none of them is left behind the main
        // menu.
        if (singlePlayerPanel.gameObject.active)
        {
            singlePlayerPanel.Dismiss();
        }
        if (challengeRaceSelectPanel.gameObject.active)
        {
            challengeRaceSelectPanel.Dismiss();
        }
        if (tutorialRacePanel.gameObject.active)
        {
            tutorialRacePanel.Dismiss();
        }
        if (challengeRacePanel.gameObject.active)
        {
            challengeRacePanel.Dismiss();
        }
        if (multiplayerRacePanel.gameObject.active)
        {
            multiplayerRacePanel.Dismiss();
        }
        ClearModeSelectPanels();
        titleBar.MainMenu();
        // Needs an object named oobUIVehicles with a garsavelUICarSelect. Its isActive flag is
        // cleared on every return to the main menu.
        garsavelUICarSelect selectedVehicleScript = GameObject.Find("oobUIVehicles").GetComponent<garsavelUICarSelect>();
        selectedVehicleScript.isActive = false;
        if (vehicleSelect)
        {
            vehicleSelect.TransitionToMainLayout();
        }
        MoveVehicleOptionButtonsForMode(UIPanelManager.SHOW_MODE.SHOW_FOR_MAIN_MENU);
    }

    //----------------------------------------------------------------
    // WaitForLoadScreen()
    //----------------------------------------------------------------
    private IEnumerator WaitForLoadScreen()
    {        
        // Waits until the level loader's own wait completes before marking the garage as set up.
        yield return StartCoroutine(LevelLoader.WaitForLoadScreen());
        isSetup = true;
    }

    //----------------------------------------------------------------
    // Update()
    //----------------------------------------------------------------
    public bool isFirstFrame = true;
    private void Update()
    {
        // Shadows are re-checked every frame, so a quality change made in the garage takes effect
        // on the next frame.
        UpdateShadows();
        if (isFirstFrame)
        {
            isFirstFrame = false;
            // The first frame broadcasts FirstFrameSetup and unblocks UI input before anything
            // else runs.
            OOB.BroadcastAll("FirstFrameSetup", null);
            UIManager.instance.blockInput = false;
            if (firstFrameAction != null)
            {
                Logger.AddTestFlightMessage("GARAGE firstFrameAction = " + firstFrameAction);
                firstFrameAction();
                firstFrameAction = null;
                // The early return skips the state machine, the leaderboard check and the settings
                // key for this one frame only.
                return;
            }
        }

        // START_SHOWING becomes the first-time step within the same frame, so setting
        // START_SHOWING restarts the whole flow.
        if (loadGarageState == eLoadGarageStates.START_SHOWING)
        {
            loadGarageState = eLoadGarageStates.FIRST_TIME_IN_GARAGE_SHOW;
        }

        switch (loadGarageState)
        {
            case eLoadGarageStates.FIRST_TIME_IN_GARAGE_SHOW:
                // The first-time tip waits until no popup, player list or paywall is up and the
                // garage is not heading into online select.
                if (!oobUIPopup.AnyPopupsOpen() && !PlayerListTabbed.Showing() && GameObject.Find("paywall") == null && !goingToMultiplayerFromTitleScreen)
                {
                    if (playerProfileData && !playerProfileData.hasGoneToGarage)
                    {
                        playerProfileData.hasGoneToGarage = OpenFirstTimePopup("Garage", null, false);

                        // Waits for the tip only if it really opened; otherwise it goes straight
                        // on to the crew message.
                        if (playerProfileData.hasGoneToGarage)
                        {
                            loadGarageState = eLoadGarageStates.FIRST_TIME_IN_GARAGE_WAIT;
                        }
                        else
                        {
                            loadGarageState = eLoadGarageStates.CREW_MESSAGE_SHOW;
                        }
                    }
                    else
                    {
                        loadGarageState = eLoadGarageStates.CREW_MESSAGE_SHOW;
                    }
                }
                break;
            case eLoadGarageStates.FIRST_TIME_IN_GARAGE_WAIT:
                if (!oobUIPopup.AnyPopupsOpen())
                {
                    loadGarageState = eLoadGarageStates.CREW_MESSAGE_SHOW;
                }
                break;
            case eLoadGarageStates.WHEEL_OF_FORTUNE_SHOW:
                loadGarageState = eLoadGarageStates.WHEEL_OF_FORTUNE_WAIT;
                break;
            case eLoadGarageStates.WHEEL_OF_FORTUNE_WAIT:
                break;
            case eLoadGarageStates.CREW_MESSAGE_SHOW:
                // On Steam the crew and friend-reward steps are skipped. Otherwise the step waits
                // for open popups to close before creating the crew panel.
                if (PlayerProfileData.steam)
                {
                    loadGarageState = eLoadGarageStates.COMPLETED_CHALLENGES;
                }
                else
                if (!oobUIPopup.AnyPopupsOpen())
                {
                    // The panel is created at most once. A null result means there is no crew
                    // message, and the flow moves on to the friend reward.
                    if (crewResponsePanel == null)
                    {
                        crewResponsePanel = oobUICrewResponsePanel.CreateCrewResponsePanel();
                    }
                    if (crewResponsePanel != null)
                    {
                        loadGarageState = eLoadGarageStates.CREW_MESSAGE_WAIT;
                    }
                    else
                    {
                        loadGarageState = eLoadGarageStates.FRIENDS_REWARD_SHOW;
                    }
                }
                break;
            case eLoadGarageStates.CREW_MESSAGE_WAIT:
                if (crewResponsePanel == null)
                {
                    loadGarageState = eLoadGarageStates.FRIENDS_REWARD_SHOW;
                }
                break;
            case eLoadGarageStates.FRIENDS_REWARD_SHOW:
                if (friendBonusPopup == null)
                {
                    int rewardedMoolah;
                    // The bonus is claimed in this step. A negative crew count means there is
                    // nothing to show. A count of zero or more opens the bonus popup with the
                    // rewarded moolah.
                    int numActiveCrew = playerProfileData.GetAndClaimFriendBonus(out rewardedMoolah);
                    if (numActiveCrew >= 0)
                    {
                        friendBonusPopup = ShowFriendBonusDataPopup(numActiveCrew, rewardedMoolah);
                    }
                }
                // A missing popup, whether none was needed or its asset failed to load, skips the
                // wait step.
                if (friendBonusPopup != null)
                {
                    loadGarageState = eLoadGarageStates.FRIENDS_REWARD_WAIT;
                }
                else
                {
                    loadGarageState = eLoadGarageStates.COMPLETED_CHALLENGES;
                }
                break;
            case eLoadGarageStates.FRIENDS_REWARD_WAIT:
                if (friendBonusPopup == null || !friendBonusPopup.boxIsOpen)
                {
                    loadGarageState = eLoadGarageStates.COMPLETED_CHALLENGES;
                }
                break;
            case eLoadGarageStates.COMPLETED_CHALLENGES:
                // When completed challenges are waiting, this brings in the panel found by name
                // and hands it the profile data.
                if (playerProfileData.completedChallenges != null && playerProfileData.completedChallenges.Count > 0 && !showingCompletedChallenges)
                {
                    challengeCompletedPanel = GameObject.Find("oobUIChallengeCompleted").GetComponent<oobUIChallengeCompleted>();
                    challengeCompletedPanel.ShowUI(playerProfileData);
                    showingCompletedChallenges = true;
                }
                else
                {
                    loadGarageState = eLoadGarageStates.NEW_CONTENT_SHOW;
                }
                if (showingCompletedChallenges && !challengeCompletedPanel.showing)
                {
                    showingCompletedChallenges = false;
                    // ++ moves the flow to NEW_CONTENT_SHOW, because that value directly follows
                    // COMPLETED_CHALLENGES in the enum.
                    loadGarageState++;
                }
                break;
            case eLoadGarageStates.NEW_CONTENT_SHOW:
                // News items are shown one at a time. For messages [news A, other, news B], index
                // 0 shows A. Its OK button raises the index to 1, which shows B; the other message
                // is not counted. After B the index is 2, no match is found and the index becomes
                // -1. The branch below then closes the popup and sets alreadyShowedNewContent, so
                // the next frame reaches DONE.
                if (!alreadyShowedNewContent && PlayerProfileData.requireTickets)
                {
                    if (newContentIndex >= 0)
                    {
                        if (!showingNewContent)
                        {
                            CheckFriendsRewardsPopup();
                        }
                    }
                    else
                    {
                        GameObject go = GameObject.Find("oobUINewContentPopup");
                        if (go)
                        {
                            oobUIPopup p = go.GetComponent<oobUIPopup>();
                            p.CloseBox();
                            alreadyShowedNewContent = true;
                        }
                    }                    

                }
                else
                {
                    loadGarageState = eLoadGarageStates.DONE;
                }
                break;
            case eLoadGarageStates.DONE:
                // Invoked once and then cleared, so staying in DONE does not run it again.
                if (postInitialFlowAction != null)
                {
                    Debug.Log("Invoking special postInitialFlowAction "+postInitialFlowAction);
                    postInitialFlowAction();
                    postInitialFlowAction = null;
                }
                break;
            case eLoadGarageStates.INIT_WAIT:
                break;
        }

        // A new personal best clears the cached leaderboard queries, so the next leaderboard view
        // queries fresh results.
        if (SinglePlayer.instance && SinglePlayer.instance.hasNewPersonalBestTimes)
        {
            SinglePlayer.instance.hasNewPersonalBestTimes = false;
            playerProfileData.leaderboardData.ClearQueryCache();
        }

        // Escape or the Start button opens the settings menu, but only when no popup is open and
        // the menu is not already showing.
        if (Input.GetKeyUp(KeyCode.Escape) || Input.GetButtonDown("Start"))
        {
            if (!oobUIPopup.AnyPopupsOpen())
            {
                oobUISettingsMenu menu = oobUISettingsMenu.GetInstance();
                if (menu && !menu.isShowing)
                {
                    menu.OpenSettingsMenu(null);
                }
            }
        }
    }

    //----------------------------------------------------------------
    // CheckDailyRewards()
    //----------------------------------------------------------------
    public void CheckDailyRewards(PlayerProfileData data, bool test = false)
    {

    }

    //----------------------------------------------------------------
    // CheckFriendsRewardsPopup()
    //----------------------------------------------------------------
    public void CheckFriendsRewardsPopup()
    {
        int index = 0;
        if (playerProfileData)
        {
            // The popup is found and reused by name, so each news item replaces the text of the
            // previous one instead of stacking popups.
            GameObject temp = GameObject.Find("oobUINewContentPopup");
            if (testFriendRewardButton)
            {
                // The test branch shows a fixed reward: 5 friends at 100 each gives "You got 500
                // cash for 5 people joining".
                int numFriendsRewarded = 5;
                int rewardForEachFriend = 100;
                {
                    if (numFriendsRewarded > 0)
                    {
                        if (temp == null)
                        {
                            UnityEngine.Object resource = SystemAssets.Load("UI/Common/oobUINewContentPopup");
                            temp = Instantiate(resource, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                            temp.name = "oobUINewContentPopup";
                        }
                        oobUIPopup popup = temp.GetComponent<oobUINewContentPopup>();
                        popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);

                        popup.SetTitle("You Were Rewarded");
                        popup.SetText("You got " + numFriendsRewarded * rewardForEachFriend + " cash for " + numFriendsRewarded + " people joining");
                        popup.SetButton1LabelFromKey("DLG_BUTTON_BACK");
                        popup.SetButton1Action(new oobUIPopup.PopupButtonDelegate(popup.CloseBox));
                        showingNewContent = true;
                    }
                }
            }
            else
            {
                // index counts only STARTUP_NEWS_POPUP messages. The first one whose count equals
                // newContentIndex is shown, and the method returns.
                foreach (PlayerProfileData.MessageData m in playerProfileData.messages)
                {
                    if (m.messageType == PlayerProfileData.MessageType.STARTUP_NEWS_POPUP)
                    {
                        if (index == newContentIndex)
                        {
                            if (temp == null)
                            {
                                UnityEngine.Object resource = SystemAssets.Load("UI/Common/oobUINewContentPopup");
                                temp = Instantiate(resource, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                                temp.name = "oobUINewContentPopup";
                            }
                            oobUINewContentPopup popup = temp.GetComponent<oobUINewContentPopup>();
                            popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);

                            // A missing title or text leaves the popup's existing value in place.
                            if (m.title != null)
                            {
                                popup.SetTitle(m.title);
                            }
                            if (m.text != null)
                            {
                                popup.SetText(m.text);
                            }
                            popup.SetButton1LabelFromKey("DLG_BUTTON_OK");
                            // The OK button goes through CloseNewContentBox, which moves the index
                            // on to the next news item.
                            popup.SetButton1Action(new oobUIPopup.PopupButtonDelegate(CloseNewContentBox));
                            showingNewContent = true;
                            return;
                        }
                        else
                        {
                            index++;
                        }
                    }
                }
                // No news message exists at the ordinal newContentIndex. -1 tells the news step to
                // close the popup and finish.
                newContentIndex = -1;
            }
        }
    }

    public void CloseNewContentBox()
    {
        // Moving the index on and clearing the flag lets the next Update show the following news
        // item.
        newContentIndex++;
        showingNewContent = false;
    }
    //----------------------------------------------------------------
    // FriendBonusData Popup()
    //----------------------------------------------------------------
    public oobUIFriendBonusPopup ShowFriendBonusDataPopup(int numActiveCrew, int rewardedMoolah)
    {
        oobUIFriendBonusPopup friendsPopup = null;
        UnityEngine.Object resource = SystemAssets.Load("UI/Common/oobUIFriendBonusPopup");
        // Returns null if the popup asset cannot be loaded. The friend-reward step then moves on
        // without waiting.
        if (resource != null)
        {
            GameObject go = Instantiate(resource, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
            go.name = "oobUIFriendBonusPopup";
            friendsPopup = go.GetComponent<oobUIFriendBonusPopup>();
            friendsPopup.DoTheSetup(numActiveCrew, rewardedMoolah);
        }
        return friendsPopup;
    }
    //----------------------------------------------------------------
    // OnPlayerDataChanged()
    //----------------------------------------------------------------
    public void onPlayerDataChanged(OnPlayerDataChangedParams dataChangedParam)
    {
        // Refreshes when any of these data kinds changed, but not when upgrades changed in the
        // same notification.
        if (dataChangedParam.loginChanged ||
            dataChangedParam.challengeDataChanged ||
            dataChangedParam.messageDataChanged ||
            dataChangedParam.vehicleDataChanged ||
            dataChangedParam.playerPersonalDataChanged)
        {
            if (!dataChangedParam.upgradesChanged)
            {
                RefreshData();
            }
        }

        // A crew change starts bonus processing again. If the flow had finished, it is sent back
        // to START_SHOWING so new crew or bonus popups can appear.
        if (dataChangedParam.crewDataChanged)
        {
            StartProcessingCrewBonus();
            if (loadGarageState == eLoadGarageStates.DONE)
            {
                loadGarageState = eLoadGarageStates.START_SHOWING;
            }
        }

        if (dataChangedParam.crewBonusChanged && loadGarageState == eLoadGarageStates.DONE)
        {
            loadGarageState = eLoadGarageStates.START_SHOWING;
        }
    }

    private void BackAndShow()
    {
        BackButtonClicked();
    }

    private void RefreshData()
    {
        Debug.Log("RefreshData()");
        GameObject temp = GameObject.Find("PlayerProfileData");
        // Does nothing until the PlayerProfileData object exists and reports its data ready. Until
        // then playerProfileData keeps its earlier value.
        if (temp)
        {
            PlayerProfileData data = temp.GetComponent<PlayerProfileData>();
            if (data && data.isDataReady)
            {
                playerProfileData = data;

                ShowGarageButtons();

                // The start target is chosen in this order: a challenge page parameter, then the
                // upgrade screen, race select, online select and the extras screen.
                if (data.pageParams != null && data.pageParams.ContainsKey("challenge"))
                {
                    string name = data.pageParams["challenge"];
                    if (name.StartsWith("challenge"))
                    {
                        name = name.Remove(0, 0);
                    }
                    // The parameter is removed so the challenge link is followed only once.
                    data.pageParams.Remove("challenge");
                    ChallengeModeButtonClicked();
                    challengeRacePanel.SetInitiallySelectedChallenge(name);
                }
                else if (startInUpgradeScreen)
                {
                    startInUpgradeScreen = false;
                    currencyPanel.BringIn();
                    // Each start screen opens from a coroutine one frame later, after Start's
                    // final BackButtonClicked has reset the menu.
                    StartCoroutine(WaitAndOpenVehicleUpgradeShop());
                }
                else if (startInRaceSelect)
                {
                    currencyPanel.BringIn();
                    StartCoroutine(WaitAndOpenRaceSelect());
                }
                else if (startInOnlineSelect)
                {
                    startInOnlineSelect = false;
                    // Marks the online start as coming from the title screen, which holds back the
                    // first-time garage tip and sends the player home if there is no network.
                    goingToMultiplayerFromTitleScreen = true;
                    currencyPanel.BringIn();
                    StartCoroutine(WaitAndOpenOnlineSelect());
                }
                else if (startInExtrasScreen)
                {
                    startInExtrasScreen = false;
                    currencyPanel.BringIn();
                    StartCoroutine(WaitAndOpenVehicleExtrasShop());
                }
                else
                {
                    currencyPanel.BringIn();
                }

                // The NEW main-menu button is enabled and shown only while there are unentered
                // challenges.
                if (playerProfileData.StartupChallengeData.unenteredChallenges)
                {
                    newButtonMainMenu.enabled = true;
                    newButtonMainMenu.Hide(false);
                }
                else
                {
                    newButtonMainMenu.enabled = false;
                    newButtonMainMenu.Hide(true);
                }
                // Every successful refresh restarts the startup flow from START_SHOWING.
                loadGarageState = eLoadGarageStates.START_SHOWING;

                //Set Version Number
                if (PlayerProfileData.steam)
                {
                    // On Steam the version string shown gets an "s" prefix.
                    versionNumber.Text = "s" + playerProfileData.versionNumberString;
                }
                else
                {
                    versionNumber.Text = playerProfileData.versionNumberString;
                }
                
            }
        }
    }

    private void StartProcessingCrewBonus()
    {
        // Returns early until RefreshData has assigned the profile data.
        if (playerProfileData == null)
        {
            return;
        }

        playerProfileData.ProcessFriendsBonus();
        
    }

    private IEnumerator WaitAndOpenRaceSelect()
    {
        // Yields one frame so that Start has finished, then opens offline race select.
        yield return null;
        OfflineButtonClicked();
    }

    private IEnumerator WaitAndOpenVehicleUpgradeShop()
    {
        yield return null;
        OpenVehicleUpgradeShop();
    }

    private IEnumerator WaitAndOpenVehicleExtrasShop()
    {
        yield return null;
    }

    private IEnumerator WaitAndOpenOnlineSelect()
    {
        yield return null;
        // After one frame, clears the active vehicle select panels and enters online select. Home
        // stays enabled so the player can leave.
        UIPanel[] panels = GameObject.Find("VehicleSelect").GetComponentsInChildren<UIPanel>();
        foreach (UIPanel p in panels)
        {
            p.Dismiss();
        }
        MultiplayerButtonClicked();
        homeButton.controlIsEnabled = true;
    }


    #region Friends Bar

    //---------------------------------------------------------
    // Function: ShowFriendsBar()
    //---------------------------------------------------------
    public void ShowFriendsBar()
    {
    }

    //---------------------------------------------------------
    // Function: HideFriendsBar()
    //---------------------------------------------------------
    public void HideFriendsBar()
    {
    }
    #endregion

    //----------------------------------------------------------------
    private void ShowSettingsMenu()
    {
        // Opens settings only when no popup is already open.
        if (!oobUIPopup.AnyPopupsOpen())
        {
            oobUISettingsMenu.GetInstance().OpenSettingsMenu(null);
        }
    }

    private void FacebookLoginPressed()
    {
        // Needs playerProfileData to be assigned. The login is passed to the Facebook manager on
        // the same object, when there is one.
        OobFacebookManager fb = playerProfileData.GetComponent<OobFacebookManager>();
        if (fb != null)
        {
            fb.FacebookLoginPressed();
        }
    }

    private void SteamButtonPressed()
    {
        SteamLobby.ShowSteamOverlay();
    }

    private Light m_sun = null;
    private void FindSun()
    {
        // Keeps an enabled directional light named Sun, compared ignoring case. When several
        // match, the last one found wins.
        foreach (object obj in GameObject.FindObjectsOfType(typeof(Light)))
        {
            Light light = (Light)obj;
            if (light.enabled && light.type == LightType.Directional && String.Compare(light.name, "Sun", true) == 0)
            {
                m_sun = light;
            }
        }
    }

    private void UpdateShadows()
    {
        if (m_sun)
        {
            int quality = QualitySettings.GetQualityLevel();
            // Quality levels below 4 turn the sun's shadows off, and 4 or above makes them soft.
            // For example, level 3 gives None and level 4 gives Soft.
            if (quality < 4)
            {
                m_sun.light.shadows = LightShadows.None;
            }
            else
            {
                m_sun.light.shadows = LightShadows.Soft;
            } 
        }
    }

    private bool OpenFirstTimePopup(string mode, oobUIPopup.PopupButtonDelegate onDismissDelegate = null, bool useMale = true)
    {
        Logger.AddTestFlightMessage("FIRST TIME POPUP: " + mode);
        // Opens a tip only when no other popup is open, and returns whether it opened. Callers
        // store that result as their seen flag.
        if (!oobUIPopup.AnyPopupsOpen())
        {
            UnityEngine.Object resource = null;
            if (useMale)
            {
                resource = SystemAssets.Load("UI/Common/oobUIPopupMale");
            }
            else
            {
                resource = SystemAssets.Load("UI/Common/oobUIPopupFemale");
            }

            GameObject go = Instantiate(resource, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
            go.name = "oobUIFirstTimePopup";
            oobUIPopup popup = go.GetComponent<oobUIPopup>();
            popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, false);

            // The button shows the Continue key and closes the popup when clicked.
            popup.SetButton1LabelFromKey("Continue");
            popup.closeWhenClicked = true;
            // Text keys are built from the mode name. For example, mode Garage gives
            // FirstTime_Title_Garage and FirstTime_Text_Garage.
            popup.SetTitleFromKey("FirstTime_Title_" + mode);
            popup.SetTextFromKey("FirstTime_Text_" + mode);
            // A delegate replaces the button action, which is how callers rerun themselves after
            // the player presses Continue.
            if (onDismissDelegate != null)
            {
                popup.SetButton1Action(onDismissDelegate);
            }
            return true;
        }
        return false;
    }

    private void OpenPurchaseMoolahMenu()
    {
    }

    private void OpenFriendsList()
    {
        // On the first visit a tip is shown, with Steam and non-Steam wording, and the list opens
        // when Continue is pressed. If the tip cannot open, the flag stays false and this click
        // shows nothing.
        if (playerProfileData != null && !playerProfileData.hasGoneToFriendsList)
        {
            if (PlayerProfileData.steam)
            {
                playerProfileData.hasGoneToFriendsList = OpenFirstTimePopup("friend_steam", OpenFriendsList_nofirsttimepopup, false);
            }
            else
            {
                playerProfileData.hasGoneToFriendsList = OpenFirstTimePopup("friend_bonus", OpenFriendsList_nofirsttimepopup, false);
            }
        }
        else
        {
            // Profile data is missing or the tip was already seen, so the list opens directly.
            OpenFriendsList_nofirsttimepopup();
        }
    }

    private void OpenFriendsList_nofirsttimepopup()
    {
        PlayerListTabbed.Instance.ShowUI();
    }
}
