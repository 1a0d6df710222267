/*
 * Runs the post-race lobby screen: up to eight racer result lines sorted by finishing time, three
 * next-race images that rise as they gain votes, and a status panel with countdowns. The panel
 * also serves as a short-lived in-race standings list shown while Tab is held. Load instantiates
 * the prefab under the HUD and pushes the camera to every child. Awake caches child objects and
 * computes the line slots, and Start loads the race textures. The Show and Hide methods set a
 * DisplayState, and Update polls each frame: it reads NetworkManager's two countdowns, changes
 * state, refreshes vote counts and rewrites the timer text. Racer entries live in a dictionary
 * keyed by network id string and in a display-order list, and their lines are taken from and
 * returned to a pool of unused lines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class oobUIEndRaceLobby : UIPanel
{
    /// <summary>
    /// Overwritten every Update with SecondsUntilForceRaceEnd, so a value set from outside lasts
    /// only until the next frame.
    /// </summary>
    public float raceEndCountdownTimer = 0.0f;
    /// <summary>
    /// Overwritten every Update with SecondsUntilPostRaceLobbyEnd. A value of zero or more is
    /// treated as "the next-race countdown has started", as in ShowEndOfRaceJip, ShowRaceOverTimer
    /// and the waiting state in Update.
    /// </summary>
    public float nextRaceCountdownTimer = 0.0f;

	/// <summary>
	/// Vertical gap between racer lines; Awake subtracts it once per line to fill lineYPositions.
	/// </summary>
	public float playerListLineHeight;
	
	/// <summary>
	/// Frame counter for the in-race list. ShowInRace sets it to 5, Update takes one off per frame
	/// in IN_RACE_LIST and hides the list at zero, and holding Tab resets it to 5. The list
	/// therefore stays up while Tab is held and closes about five frames after release.
	/// </summary>
	public int removeInRaceListDelay = 0;
	private const int numRacerResultLines = 8;
	private const int numVotableRaces = 3;
	/// <summary>
	/// raceTime values below this are finishing times, and values at or above it encode a live race
	/// position as an offset. The int AddRacer overload adds the position, so position 3 is stored
	/// as 10003 and SetRaceTimeString shows it as a position.
	/// </summary>
	private const float MAX_TIME_TO_DISPLAY = 10000f;
	/// <summary>
	/// Both timer keys are passed as the info message of the lobby status panel; Update swaps to
	/// the next-race text when the waiting state ends.
	/// </summary>
	private const string RACE_OVER_TIMER_TEXT = "LOBBY_RACE_ENDS_IN";
	private const string NEXT_RACE_TIMER_TEXT = "LOBBY_NEXT_RACE_STARTS_IN";
	/// <summary>
	/// Fetched on demand in ShowInRace from the PlayerProfileData scene object, and kept once
	/// found.
	/// </summary>
	private PlayerProfileData ppd;
	
	public UnityEngine.Texture2D defaultFacebookProfileImage = null;
	public UnityEngine.Texture2D defaultSteamProfileImage = null;
	public UnityEngine.Texture2D defaultGameCenterProfileImage = null;	
	
	// Colors for the race votes
	public Color colorRaceVotes;
	public Color colorWinningRaceVotes;
	public Color colorVoteCheckmark;
	public Color colorSelectedVoteCheckmark;

	public UIButton homeButton;

	public GameObject footer;
	
	[System.Serializable]
	public class RaceSelectionImage
	{
		public string raceName;
		public Texture2D image;
	}

    /// <summary>
    /// One entry per racer; displayLineGo comes from the unused line pool, and displayIndex mirrors
    /// the entry's index in racersInDisplayOrder.
    /// </summary>
    private class LobbyRacerEntry
    {
        public Racer.NetworkId racerNetworkId;
        public string name;
        public float raceTime;
        public int displayIndex;
        public GameObject displayLineGo;
        public EZAnimation anim;
        public PlatformProfileImage playerImage;

        /// <summary>
        /// Despite the name, this places the line at once: it stops any running animation and
        /// copies only the y of the target into the line's EZScreenPlacement.
        /// </summary>
        public void AnimateToPosition(Vector3 position)
        {
            if (anim != null)
                anim.Stop();

            EZScreenPlacement screenPlacement = displayLineGo.GetComponent<EZScreenPlacement>();
            screenPlacement.screenPos.y = position.y;
            screenPlacement.PositionOnScreen(screenPlacement.screenPos);
        }
        
        public void AnimateToPosition(float newYposition)
		{
			// Only y is read by the other overload, so the x and z here have no effect.
			Vector3 newPos = new Vector3(0.0f, newYposition, 1.0f);
			AnimateToPosition(newPos);
		}

        /// <summary>
        /// Clears the stored animation only when the finished one is still the current one, so a
        /// newer animation stays referenced.
        /// </summary>
        public void AnimFinished(EZAnimation anim)
        {
            if (this.anim == anim)
                this.anim = null;
        }
    }

    /// <summary>
    /// Keyed by NetworkId.ToString(); AddRacer, ModifyRacer and RemoveRacer all build the key the
    /// same way.
    /// </summary>
    private Dictionary<string, LobbyRacerEntry> racers;
    /// <summary>
    /// Order shown on screen; index i sits at lineYPositions[i]. Positive times are inserted before
    /// the first entry with a larger time or a time of 0, and zero or negative times are appended
    /// at the end.
    /// </summary>
    private List<LobbyRacerEntry> racersInDisplayOrder;
    /// <summary>
    /// Lines with no racer. AddRacer takes from the front, and RemoveRacer and RemoveAllRacers put
    /// lines back at the front.
    /// </summary>
    private List<GameObject> unusedRacerDisplayLines;
    /// <summary>
    /// Screen y of each of the eight slots, filled in Awake from the first line's y stepping down
    /// by playerListLineHeight.
    /// </summary>
    protected float[] lineYPositions = new float[numRacerResultLines];
    /// <summary>
    /// Last whole-second value written or announced. It is shared by the Update timer display and
    /// ShowRaceOverTimer, so each second is acted on once.
    /// </summary>
    private int timerValue;
    public float nextRacePanelPosX_Garage = 150;
    public float nextRacePanelPosX_InGame = 300;
    public float onscreenRacerListPosX = -180;

    private RaceTextureArray raceTextureArray;

    public List<RaceSelectionImage> raceSelectionImages;

    /// <summary>
    /// Index 0 to 2 of the picked race image, or -1 for none; set only through
    /// SetNextRaceSelection.
    /// </summary>
    public int nextRaceSelected = -1;
    private garsavelUIPurchaseCashPopup purchaseCashPopup = null;

    
	/// <summary>
	/// Selects what Update does each frame; the Show and Hide methods are the only places that
	/// change it, apart from the waiting-to-countdown switch inside Update.
	/// </summary>
	private enum DisplayState
	{
		HIDDEN,
		IN_RACE_LIST,
		LOBBY_WAITING_FOR_FINISHERS,
		LOBBY_COUNTDOWN_TO_NEXT_RACE,
		GARAGE_LOBBY
	}

	/// <summary>
	/// True while the lobby status panel is brought in or the race-over timer is active. Update
	/// keeps tracking the race-end countdown while it is set, even outside the waiting state.
	/// </summary>
	public bool showingRaceOverTimerPanel { get; protected set; }

	/// <summary>
	/// Last vote count applied per race slot; it decides how high each image sits.
	/// </summary>
	private int[] votes;
	/// <summary>
	/// Rest y of each race image, read once in Awake; targetYPos is this plus 20 units per vote.
	/// </summary>
	private float[] initialYPos;
	private float[] targetYPos;
	private DisplayState displayState = DisplayState.HIDDEN;
    private bool showingRaceTimesPanel = false;
	
	private GameObject[] raceImageButtons;
	private GameObject[] raceVoteButtons;
	
	private GameObject raceTimesPanelGo;
	private GameObject raceOverTimerPanelGo;
    public GameObject titleBar;
    public GameObject background;
	public GameObject inRaceListPanelGo;
	private UISpriteButton[] nextRaceImages;
	private SpriteText[] voteLabels;
	private UIPanel nextRacePanel;

	private GameObject inviteFriendsPrompt;
	
	private GameObject ticketCostButton;

	
	/// <summary>
	/// RaceTimesPanel's screen position at Awake. HideInRace returns the panel there, and
	/// ShowInRace uses it as the base for the on-screen position.
	/// </summary>
	private Vector3 offscreenRacerListPos;
	
    
    public UIPanel lobbyStatusPanel;
    public UIButton lobbyStatusPanel_Button;
    public SpriteText lobbyStatusPanel_Timer;
    public UIButton lobbyStatusPanel_Icon;
    public SpriteText lobbyStatusPanel_IconLabel;
    public SpriteText lobbyStatusPanel_InfoMessage;
    public UIButton[] nextRaceClickableRegions;

    /// <summary>
    /// Gate for the in-race list: ShowInRace refuses without it, and Update hides an open list or
    /// ignores Tab when it is false.
    /// </summary>
    public bool InRaceListAllowed { get; set; }
    
    /// <summary>
    /// Instantiating the prefab runs Awake before SetCamera, so Awake must not depend on the render
    /// camera. HideUI later finds the object by the name and parent set here.
    /// </summary>
    public static void Load(Camera camera)
    {
        GameObject uiRoot = Instantiate(SystemAssets.Load("UI/UIRace/oobUIEndRaceLobby")) as GameObject;
        uiRoot.name = "oobUIEndRaceLobby";
        // find HUD
        GameObject hud = GameObject.Find("oobUIHUD");

        // make it a child node of the HUD
        if (hud)
        {
            uiRoot.transform.parent = hud.transform;
        }

        oobUIEndRaceLobby endOfRaceUi = uiRoot.GetComponent<oobUIEndRaceLobby>();
        endOfRaceUi.SetCamera(camera);
    }

    public static void HideUI()
    {
        // The lookup path expects the panel to be parented under oobUIHUD, as Load does when the
        // HUD exists.
        GameObject oobUIendOfRaceUI = GameObject.Find("oobUIHUD/oobUIEndRaceLobby");
        oobUIendOfRaceUI.GetComponent<oobUIEndRaceLobby>().displayState = oobUIEndRaceLobby.DisplayState.HIDDEN;
        oobUIendOfRaceUI.GetComponent<oobUIEndRaceLobby>().showingRaceTimesPanel = false;
        oobUIendOfRaceUI.GetComponent<oobUIEndRaceLobby>().showingRaceOverTimerPanel = false;
        oobUIendOfRaceUI.GetComponent<oobUIEndRaceLobby>().EnableGameObjectChildren(oobUIendOfRaceUI, false);
    }
    
	private void Awake()
	{
        // Sized for eight racers. The display list has one extra slot because
        // MoveEntryInDisplayOrder inserts the moved entry before removing its old copy.
        racers = new Dictionary<string, LobbyRacerEntry>(8);
        racersInDisplayOrder = new List<LobbyRacerEntry>(8+1);
 
		raceTimesPanelGo = GameObject.Find("RaceTimesPanel");
		raceOverTimerPanelGo = GameObject.Find("RaceOverTimerPanel");
		
		// Captured before anything repositions the panel, so it serves as the off-screen rest
		// position.
		offscreenRacerListPos = raceTimesPanelGo.GetComponent<EZScreenPlacement>().screenPos;
		
		nextRaceImages = new UISpriteButton[numVotableRaces];

		nextRacePanel = GameObject.Find("NextRacePanel").GetComponent<UIPanel>();

        GameObject temp = GameObject.Find(nextRacePanel.name + "/Race1Image/Race1Image_Race");
        nextRaceImages[0] = temp.GetComponent<UISpriteButton>();
        
        temp = GameObject.Find(nextRacePanel.name + "/Race2Image/Race2Image_Race");
        nextRaceImages[1] = temp.GetComponent<UISpriteButton>();
        
        temp = GameObject.Find(nextRacePanel.name + "/Race3Image/Race3Image_Race");
        nextRaceImages[2] = temp.GetComponent<UISpriteButton>();

		// Every race starts at zero votes, so the targets equal the rest positions and nothing
		// moves yet.
		votes = new [] {0, 0, 0};
		voteLabels = new SpriteText[numVotableRaces];
		
		initialYPos = new float[numVotableRaces];
		targetYPos = new float[numVotableRaces];
		
		raceImageButtons = new GameObject[numVotableRaces];
		raceVoteButtons = new GameObject[numVotableRaces];
		
		for (int i = 0; i < numVotableRaces; i++)
		{
			// Child objects are named Race1 to Race3, so the 0-based loop index is shifted by one.
			string index = (i + 1).ToString();
		
			raceImageButtons[i] = GameObject.Find("NextRacePanel/Race" + index + "Image");
			raceVoteButtons[i] = GameObject.Find("NextRacePanel/Race" + index + "Image/Button_Vote");
			voteLabels[i] = GameObject.Find("NextRacePanel/Race" + index + "Image/Race" + index + "Image_VotesDot/Race" + index + "Image_Votes").GetComponent<SpriteText>();

			voteLabels[i].Text = votes[i].ToString();
			
			EZScreenPlacement spriteScreenPlacement = raceImageButtons[i].GetComponent<EZScreenPlacement>();
			initialYPos[i] = spriteScreenPlacement.screenPos.y;
			targetYPos[i] = spriteScreenPlacement.screenPos.y;
			
			// The target equals the current y here, so this only confirms the placement.
			UpdateRaceImagePosition(i, true);
		}
		
		ticketCostButton = GameObject.Find("RaceOverTimerPanel/Button_TicketCost");
		
		// When tickets are not required, the cost button is removed and later null checks skip it.
		if (!PlayerProfileData.requireTickets)
		{
			Destroy(ticketCostButton);
			ticketCostButton = null;
		}
		
		unusedRacerDisplayLines = new List<GameObject>(8);

        // The first line's y seeds the slots, and each next slot is one line height lower. With a
        // first y of 200 and a height of 30 the slots are 200, 170, 140 and so on.
        float firstMarker = 0;
        for (int i = 0; i < 8; i++)
        {
        	string playerId = "Player" + (i + 1).ToString();
            GameObject playerGo = gameObject.transform.FindChild("RaceTimesPanel/Player_BKG/" + playerId).gameObject;
            if (playerGo)
            {
                
                // add the entire line of text to the unused list
                unusedRacerDisplayLines.Add(playerGo);

                // calculate nominal Y positions for the lines and save them in array
                if (i == 0)
                {
                    firstMarker = playerGo.GetComponent<EZScreenPlacement>().screenPos.y;
                }
                else
                {
                    firstMarker -= playerListLineHeight;
                }
                lineYPositions[i] = firstMarker;
            }
        }

		inviteFriendsPrompt = OOB.FindComponent<UIButton>(gameObject, "InviteFriends").gameObject;
		
        displayState = DisplayState.HIDDEN;
        showingRaceTimesPanel = false;

        // Removes every child named Button_TicketCost, including inactive ones. Unity's overloaded
        // null comparison then makes the cached ticketCostButton read as null, so the later
        // guarded uses skip it.
        UIButton[] allButtons = gameObject.transform.GetComponentsInChildren<UIButton>(true);
        foreach (UIButton ubutton in allButtons) {
            if (ubutton.name == "Button_TicketCost") {
                Destroy(ubutton.gameObject);
            }
        }
	}


	// Use this for initialization
	IEnumerator Start ()
	{
		// Runs as a coroutine: it hides all direct children, then finds or downloads
		// RaceTextureArray before applying the current race choices.
		EnableGameObjectChildren(gameObject, false);

        GameObject go = GameObject.Find("RaceTextureArray");
        if (go == null)
        {
            AssetBundleRequestWrapper req = SystemAssets.LoadAsync("UI/UIFrontEnd/RaceTextureArray"
                , typeof(GameObject));

            // Waits for the asset bundle download before using the asset; until this finishes,
            // SetNextLevelImage does nothing because raceTextureArray is still null.
            yield return StartCoroutine(req.WaitForDownload());

            GameObject loadedGo = req.asset as GameObject;

            go = Instantiate(loadedGo) as GameObject;
        }

        if (go != null)
        {
            raceTextureArray = go.GetComponent<RaceTextureArray>();

            // With no race chooser the list is null, and NextRaceChoicesChanged then hides all
            // three images.
            List<string> raceChoices = NetworkManager.Instance.raceChooser != null ? NetworkManager.Instance.raceChooser.currentRaceChoices : null;
            NextRaceChoicesChanged(raceChoices);
        }
	}

	/// <summary>
	/// Assigns the render camera to the root placement and to every placement, text and button
	/// below it, inactive ones included, so objects shown later already use the right camera.
	/// </summary>
	private void SetCamera(Camera camera)
	{
        EZScreenPlacement ezscreenPlacement = gameObject.GetComponent<EZScreenPlacement>();
		ezscreenPlacement.renderCamera = camera;

		EZScreenPlacement[] ezScreenPlacements = gameObject.transform.GetComponentsInChildren<EZScreenPlacement>(true);
		foreach (EZScreenPlacement sP in ezScreenPlacements) {
			sP.renderCamera = camera;
            sP.RenderCamera = camera;
		}

		SpriteText[] spriteTexts = gameObject.transform.GetComponentsInChildren<SpriteText>(true);
		foreach (SpriteText spriteText in spriteTexts) {
			spriteText.RenderCamera = camera;
		}

		UIButton[] uiButtons = gameObject.transform.GetComponentsInChildren<UIButton>(true);
		foreach (UIButton uiButton in uiButtons) {
			uiButton.RenderCamera = camera;
		}
        
	}

    
    /// <summary>
    /// Looks up "UI_oob_Race_" plus the race name. It returns without change for a line past the
    /// three images, before the texture array has loaded, or when the texture is missing.
    /// </summary>
    public void SetNextLevelImage(int line,string racename)
    {
        if (line >= nextRaceImages.Length)
            return;
        if (raceTextureArray == null)
            return;

        Texture2D image = raceTextureArray.GetTexture("UI_oob_Race_" + racename);

        if (image != null)
            nextRaceImages[line].SetTexture(image);
    }


	/// <summary>
	/// The label text changes only when the count differs, but all three targets are recomputed and
	/// the leader colour is applied on every call. For example, 2 votes puts the target 40 units
	/// above the rest y.
	/// </summary>
	public void SetVotes(int line, int value, bool isVoteLeader)
	{
		if (votes[line] != value)
		{
			votes[line] = value;
			
			if (voteLabels != null)
			{
				voteLabels[line].Text = value.ToString();
			}
		}
		
		if (voteLabels != null)
		{
			SetTargetYValues(0);
			SetTargetYValues(1);
			SetTargetYValues(2);
			
			voteLabels[line].Color = (isVoteLeader) ? colorWinningRaceVotes : colorRaceVotes;
		}
	}

	/// <summary>
	/// Turns off the title bar, background and vote panel, slides both panels out, and clears any
	/// race pick.
	/// </summary>
	public void HideEndOfRaceCommon() {
		showingRaceTimesPanel = false;
		showingRaceOverTimerPanel = false;
	    titleBar.SetActive(false);
	    background.SetActive(false);
		nextRacePanel.gameObject.SetActive(false);
		raceTimesPanelGo.GetComponent<UIPanel>().StartTransition("Dismiss Forward");
		raceOverTimerPanelGo.GetComponent<UIPanel>().StartTransition("Dismiss Forward");
		inviteFriendsPrompt.SetActive(false);
		ResetRaceSelection();
	}

	public void UpdatePlayerBoughtTickets(Racer.NetworkId racerNetworkId) {
		for (int idx = 0; idx < racersInDisplayOrder.Count; ++idx) {
			if (racersInDisplayOrder[idx].racerNetworkId == racerNetworkId) {
			}
		}
	}

    /// <summary>
    /// Shared setup for every end-of-race and garage view; the order matters for the steps below.
    /// </summary>
    void ShowEndOfRaceCommon() {
        showingRaceTimesPanel = true;
		ResetRaceSelection();
		EnableGameObjectChildren(gameObject, true);
		
		// The invite prompt appears only for the host of a friends match.
		if (NetworkManager.IsServer() && NetworkManager.Instance.matchType == NetworkManager.eMatchType.FriendsMatch)
		{
			inviteFriendsPrompt.SetActive(true);
		}
		else
		{
			inviteFriendsPrompt.SetActive(false);
		}

        // check for empty lines and deactivate them
		foreach (GameObject line in unusedRacerDisplayLines) {
			line.SetActive(false);
		}
		
		// slide the race panel on screen
		raceTimesPanelGo.GetComponent<UIPanel>().StartTransition("Bring In Forward");
        
		// Runs after showingRaceTimesPanel is set, because NextRaceChoicesChanged activates the
		// images only while that flag is true.
		List<string> raceChoices = NetworkManager.Instance.raceChooser != null ? NetworkManager.Instance.raceChooser.currentRaceChoices : null;
		NextRaceChoicesChanged(raceChoices);
		
		// UpdateVoteCounts moves each image only one unit, so the loop below snaps them straight
		// to their targets.
		UpdateVoteCounts();

		for (int i = 0; i < numVotableRaces; ++i)
		{
			UpdateRaceImagePosition(i, true);
		}
		
		// destroy the ticket buttons
		Transform ticketsTransform = transform.Find("RaceTimesPanel/Player_BKG/Button_PlayerTicketTotal");
		if (ticketsTransform)
		{
			DestroyImmediate(ticketsTransform.gameObject);
		}
		if (ticketCostButton)
		{
			DestroyImmediate(ticketCostButton);
		}
		
        // force the racer lines to reposition themselves this insures positions are correct when a user joins in progress
		UpdateRacerPositions();

        // hide the inrace HUD
        GameObject hud = GameObject.Find("oobUIHUD");
        if (hud)
        {
            hud.GetComponent<oobUIHUD>().HideRaceUI();
        }

    }

    /// <summary>
    /// Used when the lobby is entered mid-flow: if the next-race countdown is already running, it
    /// goes straight to the countdown, otherwise it waits for finishers.
    /// </summary>
    public void ShowEndOfRaceJip()
    {
        ShowEndOfRaceCommon();
        // determine old race state or new race state
        nextRaceCountdownTimer = NetworkManager.Instance.SecondsUntilPostRaceLobbyEnd();
        if (nextRaceCountdownTimer >= 0)
        {
            displayState = DisplayState.LOBBY_COUNTDOWN_TO_NEXT_RACE;
            ShowLobbyStatusPanel(true, true, NEXT_RACE_TIMER_TEXT);
        }
        else
        {
            displayState = DisplayState.LOBBY_WAITING_FOR_FINISHERS;
            ShowLobbyStatusPanel(true, true, RACE_OVER_TIMER_TEXT);
        }
    }

    /// <summary>
    /// A racer who did not finish goes straight to the next-race countdown.
    /// </summary>
    public void ShowEndOfRaceDNF()
    {
        ShowEndOfRaceCommon();
        displayState = DisplayState.LOBBY_COUNTDOWN_TO_NEXT_RACE;
        ShowLobbyStatusPanel(true, true, NEXT_RACE_TIMER_TEXT);

    }

    /// <summary>
    /// A finisher waits for the others, and Update moves on once the race-end timer reaches 0 or
    /// the next-race countdown starts.
    /// </summary>
    public void ShowEndOfRaceFinished()
    {
        ShowEndOfRaceCommon();
        displayState = DisplayState.LOBBY_WAITING_FOR_FINISHERS;
        ShowLobbyStatusPanel(true, true, RACE_OVER_TIMER_TEXT);
    }

    public void DisableTicketAndBlueBottom() {
        // Only hides the ticket total under the in-race list panel; the object stays in place.
        Transform ticketsTransform = inRaceListPanelGo.transform.FindChild("Button_PlayerTicketTotal");
        if (ticketsTransform) {
			ticketsTransform.gameObject.SetActive(false);
		}        
    }

    /// <summary>
    /// Opens the list only if it is not already showing. Every call, including one from Update
    /// while open, refreshes the five-frame close delay.
    /// </summary>
    public void ShowInRace()
    {
        if (!InRaceListAllowed)
        {
            return;
        }

		if (!showingRaceTimesPanel)
		{
	        displayState = DisplayState.IN_RACE_LIST;
	        showingRaceTimesPanel = true;
	        EZScreenPlacement screenPlacement = raceTimesPanelGo.GetComponent<EZScreenPlacement>();
	        // Only x moves on screen; y keeps the value captured in Awake.
	        Vector3 newScreenPos = offscreenRacerListPos;
	        newScreenPos.x = onscreenRacerListPosX;
	        screenPlacement.PositionOnScreen(newScreenPos);
	        
	        inRaceListPanelGo.SetActive(true);
	
	        // deactivate any unused racer lines
	        foreach (GameObject line in unusedRacerDisplayLines) {
	            line.SetActive(false);
	        }
		    // Hide the ticket button in the lower left
	        DisableTicketAndBlueBottom();

	        if (ppd == null)
			{
				GameObject ppdObject = GameObject.Find("PlayerProfileData");
				if (ppdObject)
				{
					ppd = ppdObject.GetComponent<PlayerProfileData>();
				}			
			}
			
			UpdateVoteCounts();
			UpdateRacerPositions();
		}
		removeInRaceListDelay = 5*1;
		
    }

    /// <summary>
    /// Reverses ShowInRace and returns to HIDDEN, where Update waits for Tab again.
    /// </summary>
    private void HideInRace()
    {
		if (showingRaceTimesPanel)
		{
	        displayState = DisplayState.HIDDEN;
	        showingRaceTimesPanel = false;
	        raceTimesPanelGo.GetComponent<EZScreenPlacement>().PositionOnScreen(offscreenRacerListPos);
	        inRaceListPanelGo.SetActive(false);
		}
    }

    /// <summary>
    /// Acts only while the forced race-end countdown is running (0 or more) and the next-race
    /// countdown has not begun (below 0).
    /// </summary>
    public void ShowRaceOverTimer()
    {

        if (NetworkManager.Instance.SecondsUntilForceRaceEnd() < 0)
        {
            // exit without showing UI
            return;
        }
        if (NetworkManager.Instance.SecondsUntilPostRaceLobbyEnd() >= 0)
        {
            // exit without showing UI
            return;
        }

		raceEndCountdownTimer = NetworkManager.Instance.SecondsUntilForceRaceEnd();

        if (raceEndCountdownTimer < 0)
        {
            raceEndCountdownTimer = 0;
        }

        // check for time is closing messages
        int newValue = (int)(raceEndCountdownTimer + 0.5f);
        // Warns the score bonus manager once per new whole second from 2 up. timerValue advances
        // only when the manager exists, so without it the check repeats.
        if (newValue >= 2 && (newValue != timerValue))
        {
            GameObject scoreBonusObject = GameObject.Find("oob_ScoreBonus");
            if (scoreBonusObject)
            {
                oobUIScoreBonusManager rsManager = scoreBonusObject.GetComponent<oobUIScoreBonusManager>();
                if (rsManager)
                {
                    timerValue = newValue;
                    rsManager.NetworkRaceEnding(timerValue);
                }
            }

        }
        if (ticketCostButton != null)
        {
            ticketCostButton.SetActive(false);
        }

		showingRaceOverTimerPanel = true;
    }

    /// <summary>
    /// Sends 0 to the score bonus manager, the same call ShowRaceOverTimer makes with the seconds
    /// left.
    /// </summary>
    public void ShowTimeUp()
    {
        GameObject scoreBonusObject = GameObject.Find("oob_ScoreBonus");
        if (scoreBonusObject)
        {
            oobUIScoreBonusManager rsManager = scoreBonusObject.GetComponent<oobUIScoreBonusManager>();
            if (rsManager)
            {
                rsManager.NetworkRaceEnding(0);
            }
        }
    }

    /// <summary>
    /// Dismisses the status panel only if it was up; the flag is cleared either way.
    /// </summary>
    public void HideRaceOverTimer()
    {
		if (showingRaceOverTimerPanel)
		{
			HideLobbyStatusPanel();			
		}

		showingRaceOverTimerPanel = false;
    }

    /// <summary>
    /// Garage view of the lobby: it reuses the shared end-of-race setup, hides the home button,
    /// drops the status panel and sets GARAGE_LOBBY, where Update only refreshes votes.
    /// </summary>
    public void ShowGarageLobby()
    {
		bool isServer = NetworkManager.IsServer();

		// footer should only be destroyed if it was intended to show, otherwise this could destroy the
		// footer during the scene's initialization if the lobby is else where otherwise in the hierarchy
		if (footer)
		{
			DestroyImmediate(footer);
		}

        ShowEndOfRaceCommon();
		homeButton.gameObject.SetActive(false);
		
		// ShowEndOfRaceCommon has already set the prompt under the same rule; this repeats it
		// after the footer is removed.
		if (NetworkManager.Instance.matchType == NetworkManager.eMatchType.FriendsMatch && isServer)
		{
			inviteFriendsPrompt.SetActive(true);
		}

		HideLobbyStatusPanel();
        displayState = DisplayState.GARAGE_LOBBY;
    }

    /// <summary>
    /// Returns to HIDDEN and turns off every direct child; the racer entries and their lines are
    /// kept.
    /// </summary>
    public void HideGarageLobby()
    {
        displayState = DisplayState.HIDDEN;
        ResetRaceSelection();
        showingRaceTimesPanel = false;
        EnableGameObjectChildren(gameObject, false);
        
		
    }
    
    public void HideInviteFriendsPrompt()
    {
		inviteFriendsPrompt.SetActive(false);
	}
    
    /// <summary>
    /// Uses the final counts and final winner once the chooser has them, otherwise the live counts
    /// and the current leader. It then steps each image one unit toward its target, and because
    /// Update calls it every visible frame the images glide one unit per frame.
    /// </summary>
    private void UpdateVoteCounts()
    {
        if (NetworkManager.Instance.raceChooser)
        {
			List<int> voteCounts;
		
			if (NetworkManager.Instance.raceChooser.GetFinalVoteCounts(out voteCounts)) {
			    int finalWinningRaceIndex = NetworkManager.Instance.raceChooser.GetFinalWinningRaceIndex();
	            for (int i = 0; i < numVotableRaces; ++i)
	            {
	                // update the vote counts
	                int numVotesForTrack = voteCounts[i];
	                SetVotes(i, numVotesForTrack, i == finalWinningRaceIndex);
	            }
            } else {
				int currentlyWinningRaceIndex = NetworkManager.Instance.raceChooser.GetCurrentlyWinningRaceIndex();
	            for (int i = 0; i < numVotableRaces; ++i)
	            {
	                // update the vote counts
	                int numVotesForRace = NetworkManager.Instance.raceChooser.CountVotesForRace(i);
	                SetVotes(i, numVotesForRace, i == currentlyWinningRaceIndex);
	            }
            }
        }
        
		
	    UpdateRaceImagePosition(0, false);
		UpdateRaceImagePosition(1, false);
		UpdateRaceImagePosition(2, false);
		
    }
    
    /// <summary>
    /// Moves an image one unit per call toward its target, or jumps there when immediate is set or
    /// the gap is under 1. For example, from 100 to a target of 140 takes 40 calls.
    /// </summary>
    private void UpdateRaceImagePosition(int itemLine, bool immediate)
    {
    	EZScreenPlacement spriteScreenPlacement = raceImageButtons[itemLine].GetComponent<EZScreenPlacement>();
		float deltaY = spriteScreenPlacement.screenPos.y - targetYPos[itemLine];

		if (Mathf.Abs(deltaY) < 1)
		{
			immediate = true;
		}

		if (immediate)
		{
			if (spriteScreenPlacement.screenPos.y != targetYPos[itemLine])
			{
				spriteScreenPlacement.screenPos.y = targetYPos[itemLine];
				spriteScreenPlacement.PositionOnScreen(spriteScreenPlacement.screenPos);
			}		
		}
		else
		{
			if (spriteScreenPlacement.screenPos.y < targetYPos[itemLine])
			{
				spriteScreenPlacement.screenPos.y += 1;
				spriteScreenPlacement.PositionOnScreen(spriteScreenPlacement.screenPos);
			}
			else if (spriteScreenPlacement.screenPos.y > targetYPos[itemLine])
			{
				spriteScreenPlacement.screenPos.y -= 1;
				spriteScreenPlacement.PositionOnScreen(spriteScreenPlacement.screenPos);
			}
		}
	}
	
	/// <summary>
	/// 20 units of lift per vote: 3 votes put the image 60 units above its rest y.
	/// </summary>
	private void SetTargetYValues(int line)
	{
		targetYPos[line] = initialYPos[line] + (votes[line] * 20);
	}

    /// <summary>
    /// Per-frame driver: it refreshes both countdowns, handles state changes and Tab, refreshes
    /// votes when visible, then updates the timer text.
    /// </summary>
    void Update()
    {
        raceEndCountdownTimer = NetworkManager.Instance.SecondsUntilForceRaceEnd();
        nextRaceCountdownTimer = NetworkManager.Instance.SecondsUntilPostRaceLobbyEnd();

        switch (displayState)
        {
            case DisplayState.LOBBY_WAITING_FOR_FINISHERS:
                // The panel is already showing, so only the message changes. The race-end timer
                // must land on exactly 0 for that half of the test to pass.
                if(raceEndCountdownTimer == 0 || nextRaceCountdownTimer >= 0)
				{
					lobbyStatusPanel_InfoMessage.Text = NEXT_RACE_TIMER_TEXT;
                    displayState = DisplayState.LOBBY_COUNTDOWN_TO_NEXT_RACE;
				}
				
                break;
            case DisplayState.LOBBY_COUNTDOWN_TO_NEXT_RACE:
                if (nextRaceCountdownTimer == 0)
                {
                    nextRaceCountdownTimer = 0;
                }
                break;
            case DisplayState.GARAGE_LOBBY:

                break;
            case DisplayState.IN_RACE_LIST:
                // Counts down the close delay; holding Tab keeps the list open by resetting it.
                removeInRaceListDelay -= 1;
                if(removeInRaceListDelay <= 0 || !InRaceListAllowed)
                    HideInRace();
				else if (Input.GetKey("tab"))
					removeInRaceListDelay = 5;
                break;
            case DisplayState.HIDDEN:
                // Tab opens the in-race list only when it is allowed.
                if (Input.GetKey("tab") && InRaceListAllowed)
                    ShowInRace();

                break;

        }

        // don't bother updating display if it's off
        if (displayState != DisplayState.HIDDEN)
        {
            UpdateVoteCounts();
		}

        if (displayState == DisplayState.LOBBY_COUNTDOWN_TO_NEXT_RACE)
        {
            // Rounds to the nearest second and clamps at 0, so 4.6 shows 5 and -0.3 shows 0. The
            // text and the ticket button are touched only when the second changes.
            int newValue = Mathf.Max(0, (int)(nextRaceCountdownTimer + 0.5f));
            if (timerValue != newValue)
            {
                timerValue = newValue;
				lobbyStatusPanel_Timer.TextRaw = timerValue.ToString();
				
				if (ticketCostButton != null)
		        {
					// Shows the current race cost on the ticket button while the countdown runs.
					ticketCostButton.GetComponent<UIButton>().Text = NetworkManager.Instance.currentRaceCost.ToString();
		            ticketCostButton.SetActiveRecursively(true);
					ticketCostButton.GetComponent<UIButton>().Hide(false);
				}
				
            }
        }
        else if (displayState == DisplayState.LOBBY_WAITING_FOR_FINISHERS || showingRaceOverTimerPanel)
        {

            // The same rounding as above, applied to the forced race-end countdown.
            int newValue = Mathf.Max(0, (int)(raceEndCountdownTimer + 0.5f));
            if (timerValue != newValue)
            {
                if (displayState == DisplayState.LOBBY_WAITING_FOR_FINISHERS)
                {
                    timerValue = newValue;
                    lobbyStatusPanel_Timer.TextRaw = timerValue.ToString();
					
					if (ticketCostButton != null)
			        {
						ticketCostButton.GetComponent<UIButton>().Text = NetworkManager.Instance.currentRaceCost.ToString();
			            ticketCostButton.SetActiveRecursively(true);
						ticketCostButton.GetComponent<UIButton>().Hide(false);
					}
					
                }
                else if ((timerValue > 10 && newValue <= 10) || (timerValue > 3 && newValue <= 3))
                {
                    ShowRaceOverTimer();
                }

            }
        }
    }

    /// <summary>
    /// Re-applies each stored screenPos on all eight lines, inactive parts included, so placements
    /// are recomputed for the current camera and screen.
    /// </summary>
    private void UpdateRacerPositions()
    {
        for (int i = 1; i <= 8; i++)
        {
            GameObject racerGo = gameObject.transform.FindChild("RaceTimesPanel/Player_BKG/Player" + i.ToString()).gameObject;
            if (racerGo)
            {
                Component[] screenPlacements = racerGo.GetComponentsInChildren(typeof(EZScreenPlacement), true);
                foreach (EZScreenPlacement sP in screenPlacements)
                {
                    sP.PositionOnScreen(sP.screenPos);
                }

            }
        }
    }

    /// <summary>
    /// The picked region is disabled so it can't be clicked again, and its checkmark takes the
    /// selected colour; passing -1 returns all three to normal.
    /// </summary>
    private void SetNextRaceSelection(int selectedRace)
    {
		nextRaceSelected = selectedRace;

		for (int i = 0; i < 3; ++i)
		{
			if (raceVoteButtons[i] != null)
			{
				UIButton containerButton = nextRaceClickableRegions[i];
				UIButton iconButton = OOB.FindComponent<UIButton>(raceVoteButtons[i], "IconNormal");
				
				if (i == selectedRace)
				{
					containerButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
					iconButton.Color = colorSelectedVoteCheckmark;
				}
				else
				{
					containerButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
					iconButton.Color = colorVoteCheckmark;
				}
			}
		}
    }

    /// <summary>
    /// Each handler picks one image slot, from 0 to 2.
    /// </summary>
    void RaceSelected1()
    {
        this.SetNextRaceSelection(0);
    }

    void RaceSelected2()
    {
		this.SetNextRaceSelection(1);
    }

    void RaceSelected3()
    {
        this.SetNextRaceSelection(2);
    }

    public void ResetRaceSelection()
    {
		this.SetNextRaceSelection(-1);
    }

    /// <summary>
    /// Below 0 shows the DNF text and 0 shows "racing". A value under 10000 is a formatted time,
    /// and more than 20 above 10000 shows "waiting". Anything else is a race position, so 10003
    /// shows position 3.
    /// </summary>
    private void SetRaceTimeString(LobbyRacerEntry entry, float raceTime)
    {
        SpriteText label = entry.displayLineGo.transform.FindChild("RaceTime").GetComponent<SpriteText>();
        if (raceTime < 0)
        {
            label.Text = Language.Get("RACE_OVER_DNF");
        }
        else if (raceTime == 0)
        {
            label.Text = Language.Get("PLAYER_LIST_RACING");
        }
        else if (raceTime < MAX_TIME_TO_DISPLAY)
        {
            label.Text = SinglePlayer.RaceTimeToString(raceTime, SinglePlayer.RaceTimeToStringPrecision.Hundredths, false);
        }
        else if ((raceTime - MAX_TIME_TO_DISPLAY) > 20)
        {
           label.Text = Language.Get("PLAYER_LIST_WAITING");
        }
		else
        {
            label.Text = SinglePlayer.RacePositionToString((int)(raceTime - MAX_TIME_TO_DISPLAY));
        }
    }
    
    /// <summary>
    /// Rejects an empty name or a null id. A known id only has its time updated through
    /// ModifyRacer, which leaves the shown name unchanged.
    /// </summary>
    private void AddRacer(string name, Racer.NetworkId racerNetworkId, float raceTime)
    {
        if (string.IsNullOrEmpty(name))
        {
            Debug.LogError("Can't AddRacer with null/empty name");
            return;
        }
        if (racerNetworkId == null)
        {
            Debug.LogError("Can't AddRacer with null networkId");
            return;
        }
        
        string racerNetworkIdString = racerNetworkId.ToString();
        
        if (racers.ContainsKey(racerNetworkIdString))
        {
            // racer already exists, modify the time
            ModifyRacer(racerNetworkId, raceTime);
        }
        else
        {
            // add a new racer
            LobbyRacerEntry entry = new LobbyRacerEntry();
            entry.racerNetworkId = racerNetworkId;
            entry.name = name;
            entry.raceTime = raceTime;

            racers.Add(racerNetworkIdString, entry);

            // activate an unused line
            entry.displayLineGo = unusedRacerDisplayLines[0];
            unusedRacerDisplayLines.RemoveAt(0);
            entry.displayLineGo.SetActive(true);

            // set the name/time into the line
            SpriteText label = entry.displayLineGo.transform.FindChild("PlayerName").GetComponent<SpriteText>();
			label.TextRaw = name;
            SetRaceTimeString(entry, raceTime);

            // find where to insert it
            if (raceTime > 0)
            {
                bool inserted = false;
                for (int i = 0; i < racersInDisplayOrder.Count; ++i)
                {
                    float existingPlace = racersInDisplayOrder[i].raceTime;
                    if (!inserted)
                    {
                        if (existingPlace > raceTime || existingPlace == 0)
                        {
                            entry.displayIndex = i;
                            racersInDisplayOrder.Insert(i, entry);
                            inserted = true;
                            break;
                        }
                    }
                    else
                    {
                        racersInDisplayOrder[i].displayIndex += 1;
                    }
                }

                // No larger or zero time was found, so the entry goes in the next free slot and is
                // placed directly.
                if (!inserted)
                {
                    // just add it to the end
                    entry.displayIndex = racersInDisplayOrder.Count;
                    EZScreenPlacement screenPlacement = entry.displayLineGo.GetComponent<EZScreenPlacement>();
                    screenPlacement.screenPos.y = lineYPositions[entry.displayIndex];
                    screenPlacement.PositionOnScreen(screenPlacement.screenPos);
                    racersInDisplayOrder.Add(entry);
                }
                else
                {
                    // move the existing stuff
                    ShuffleRacerList();
                }
            
            
            }
            else
            {
                // simple, just add it to the end of the list
                entry.displayIndex = racersInDisplayOrder.Count;
                racersInDisplayOrder.Add(entry);
                EZScreenPlacement screenPlacement = entry.displayLineGo.GetComponent<EZScreenPlacement>();
                screenPlacement.screenPos.y = lineYPositions[entry.displayIndex];
                screenPlacement.PositionOnScreen(screenPlacement.screenPos);
            }

            // Lines are reused, so the profile image component may already exist. It is added only
            // when missing, then reset with the default images and loaded by the racer's platform
            // uid.
            GameObject t = entry.displayLineGo.transform.FindChild("PlayerImage").gameObject;
            if (t != null)
            {
                if (t.GetComponent<PlatformProfileImage>() == null)
                {
                    t.AddComponent<PlatformProfileImage>();
                }

                entry.playerImage = t.GetComponent<PlatformProfileImage>();
                entry.playerImage.Init(t.GetComponent<UISpriteButton>(), null);

                entry.playerImage.SetDefaultImages(defaultFacebookProfileImage, defaultSteamProfileImage, defaultGameCenterProfileImage);
                entry.playerImage.Load(racerNetworkId.PlatformUid, FacebookProfileImage.CachePolicy.CacheTemporary);
            }
        }
    }
    
    /// <summary>
    /// Returns early when the time is unchanged; otherwise it rewrites the label and moves the
    /// entry to its new place.
    /// </summary>
    private void ModifyRacer(Racer.NetworkId racerNetworkId, float raceTime)
    {
        LobbyRacerEntry entry = racers[racerNetworkId.ToString()];
        // don't bother updating if it's the same
        if (raceTime == entry.raceTime)
        {
            return;
        }
        
        
        entry.raceTime = raceTime;
        SetRaceTimeString(entry, raceTime);

        // move the entry up as needed
        if (raceTime > 0)
        {
            // Finds the first other entry that is unfinished or slower. With A at 30, B at 0 and C
            // at 0, B finishing at 25 matches A at index 0, which gives the order B, A, C.
            for (int i = 0; i < racersInDisplayOrder.Count; ++i)
            {
                if (racersInDisplayOrder[i] != entry)
                {
                    if (racersInDisplayOrder[i].raceTime <= 0 || racersInDisplayOrder[i].raceTime > raceTime)
                    {
                        if (i != entry.displayIndex)
                        {
                            // if they're not at the end  or lower positions already, move it
                            MoveEntryInDisplayOrder(entry, i);
                            return;
                        }
                    }
                }
            }
        }
        
        // in all other cases, just move it to the end
        MoveEntryInDisplayOrder(entry, racersInDisplayOrder.Count);
        
    }

    /// <summary>
    /// Inserts the entry at its new index before removing the old copy. When the old index is at or
    /// after the new one, the insert has shifted the old copy right, hence the +1.
    /// </summary>
    private void MoveEntryInDisplayOrder(LobbyRacerEntry entry, int newPosition)
    {
        racersInDisplayOrder.Insert(newPosition, entry);
        if (entry.displayIndex < newPosition)
        {
            racersInDisplayOrder.RemoveAt(entry.displayIndex);
        }
        else
        {
            racersInDisplayOrder.RemoveAt(entry.displayIndex + 1);
        }

        // animate all the ones between into new place
        int startIndex = newPosition;
        int endIndex = entry.displayIndex;

        if (startIndex > endIndex)
        {
            // swap if out of order
            int temp = startIndex;
            startIndex = endIndex;
            endIndex = temp;
        }

        if (endIndex >= racersInDisplayOrder.Count)
        {
            endIndex = racersInDisplayOrder.Count - 1;
        }
        
        // update all items from start index to end index
        for (int i = startIndex; i <= endIndex; i++)
        {
            racersInDisplayOrder[i].AnimateToPosition(lineYPositions[i]);
            racersInDisplayOrder[i].displayIndex = i;
        }

    }

    /// <summary>
    /// Renumbers every entry from 0 and snaps each line to its slot y.
    /// </summary>
    private void ShuffleRacerList()
    {
        int i = 0;
        foreach (LobbyRacerEntry racer in racersInDisplayOrder)
        {
            racer.displayIndex = i;
            racer.AnimateToPosition(lineYPositions[i]);
            i++;
        }
    }


    /// <summary>
    /// Toggles only direct children; deeper objects keep their own active flags.
    /// </summary>
    private void EnableGameObjectChildren(GameObject go, bool enable)
    {
        foreach (Transform t in go.transform) {
            t.gameObject.SetActive(enable);
        }
    }

    /// <summary>
    /// A time of 0 marks a racer still on track.
    /// </summary>
    public void AddRacer(string name, Racer.NetworkId racerNetworkId)
    {
        AddRacer(name, racerNetworkId, 0f);
    }
    /// <summary>
    /// Stores the live position as an offset above MAX_TIME_TO_DISPLAY.
    /// </summary>
    public void AddRacer(string name, Racer.NetworkId racerNetworkId, int currentPosition)
    {
		AddRacer(name, racerNetworkId, MAX_TIME_TO_DISPLAY + currentPosition);
    }
    public void AddRacer(string name, Racer.NetworkId racerNetworkId, NetworkManager.ePlatform platform)
    {
        // the player image picks its platform from the racer's user id
        AddRacer(name, racerNetworkId);
    }

    public void SetRacerResults(RaceResults results)
    {
        // A result for a racer already listed updates that racer's time and position.
        AddRacer(results.name, results.racerNetworkId, results.time);
    }

    /// <summary>
    /// The local player's line is kept even if the racer object reports leaving.
    /// </summary>
    protected void RacerLeft(object racerObj)
    {
        Racer racer = (Racer)racerObj;
        if (racer.IsLocalPlayer())
        {
            return;
        }

        RemoveRacer(racer.networkId);
    }

    /// <summary>
    /// Unknown ids are ignored. The line goes back to the front of the pool hidden, and the
    /// remaining entries close up.
    /// </summary>
    public void RemoveRacer(Racer.NetworkId racerNetworkId)
    {
        string racerNetworkIdString = racerNetworkId.ToString();
        if (!racers.ContainsKey(racerNetworkIdString))
        {
            return;
        }

        LobbyRacerEntry entry = racers[racerNetworkIdString];
        if (entry != null)
        {
            racersInDisplayOrder.Remove(entry);
            unusedRacerDisplayLines.Insert(0, entry.displayLineGo);
            entry.displayLineGo.SetActive(false);

            // shuffle the list up
            ShuffleRacerList();
			 
            racers.Remove(racerNetworkIdString);	
        }
    }
	
	/// <summary>
	/// The dictionary is only read inside the loop and cleared afterwards; every line is returned
	/// to the pool and the remaining order is renumbered.
	/// </summary>
	public void RemoveAllRacers()
	{
		foreach (string id in racers.Keys)
		{
			LobbyRacerEntry entry = racers[id];
			if (entry != null)
			{
				racersInDisplayOrder.Remove(entry);
				unusedRacerDisplayLines.Insert(0, entry.displayLineGo);
				entry.displayLineGo.SetActive(false);
			}
		}
        
		ShuffleRacerList();

        racers.Clear();
	}


    /// <summary>
    /// Takes an object so it can be used as a generic callback, and casts it to a list of race
    /// names. An image and its vote label are active only when a choice exists for that slot and
    /// the race times panel is showing.
    /// </summary>
    public void NextRaceChoicesChanged(object obj)
    {
        List<string> choices = (List<string>)obj;
        for (int i = 0; i < nextRaceImages.Length; i++)
        {
            bool showImages = choices != null && i < choices.Count;
            if (showImages)
            {
                SetNextLevelImage(i, choices[i]);
            }
            nextRaceImages[i].gameObject.SetActive(showImages && showingRaceTimesPanel);
            voteLabels[i].gameObject.SetActive(showImages && showingRaceTimesPanel);
        }
    }

    public void ShowRaceTicketPurchase() {
        purchaseCashPopup.Show(true);
    }
    
    /// <summary>
    /// Steam players get the Steam invite overlay; others get the tabbed player list.
    /// </summary>
    protected void ShowInviteFriendsPopup() {
		if (PlayerProfileData.steam)
		{
			SteamLobby.ShowLobbyInviteOverlay();
		}
		else
		{
			PlayerListTabbed.Instance.ShowUI();
		}
    }
    
    
    /// <summary>
    /// The timer and the icon pair are mutually exclusive. Sets showingRaceOverTimerPanel, so
    /// Update keeps tracking the race-end countdown.
    /// </summary>
    public void ShowLobbyStatusPanel(bool showButton, bool showTimer, string infoMessage)
    {
        showingRaceOverTimerPanel = true;
        lobbyStatusPanel.BringIn();

        lobbyStatusPanel_Button.gameObject.SetActive(showButton);
        lobbyStatusPanel_Timer.gameObject.SetActive(showTimer);
        lobbyStatusPanel_Icon.gameObject.SetActive(!showTimer);
        lobbyStatusPanel_IconLabel.gameObject.SetActive(!showTimer);

        // disable the button so that they cannot click/drag it
        lobbyStatusPanel_Button.gameObject.GetComponent<BoxCollider>().enabled = !showTimer;

        lobbyStatusPanel_InfoMessage.Text = infoMessage;

        
        
    }

    public void HideLobbyStatusPanel()
    {
        lobbyStatusPanel.Dismiss();
        showingRaceOverTimerPanel = false;
    }


    /// <summary>
    /// The status panel button calls the named method on the given script when pressed.
    /// </summary>
    public void SetStartButtonMethodToInvoke(MonoBehaviour obj, string methodToInvoke) {
        lobbyStatusPanel_Button.methodToInvoke = methodToInvoke;
        lobbyStatusPanel_Button.scriptWithMethodToInvoke = obj;
    }

    /// <summary>
    /// Outside the garage lobby it disconnects, shows the spinner and loads the garage without
    /// opening race select.
    /// </summary>
    void HomeButtonClicked() {
        if (displayState == DisplayState.GARAGE_LOBBY) {
            // don't do anything - button is disabled though anyway...
        }
        else {
            NetworkManager.Instance.Disconnect();
            LoadingSpinner.ShowIfLoaded();
            oobUIGarage.startInRaceSelect = false;
            LevelLoader.BackToGarage();
        }
    }
    
}
