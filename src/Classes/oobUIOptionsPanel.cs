/*
 * Runs the in-race options menu. Awake wires each child button's UIButton to call a method here by
 * name, finds the profile and RaceLogic, and fits the restart and next-race buttons to the race
 * type. Opening the menu slides the panel in, pauses offline races and rewires the options button
 * to close it; closing undoes each of these. Toggle buttons such as Controls and Stats swap the
 * method name their UIButton calls, so clicks alternate between an open handler and a close
 * handler. Hiding a button shifts the others sideways through AdjustButtons, and the
 * nextraceshowing flag keeps those shifts from repeating.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class oobUIOptionsPanel : MonoBehaviour
{
    /// <summary>
    /// The UIButton on this object; its methodToInvoke is switched between OptionsMenuPopOut and
    /// OptionsMenuPopIn, so the same button both opens and closes the menu.
    /// </summary>
    private UIButton optionsButton;

    public RaceLogic raceLogic;

    private bool showingReadme;

    private string readmeText;

    private Vector2 scrollPosition = Vector2.zero;

    public int BORDER = 264;

    public int MENU_LABEL_WIDTH = 1600;

    public int MENU_LABEL_HEIGHT = 70;

    private float buttonAlpha;

    public GUIStyle buttonOverStyle;

    public GUIStyle buttonNormalStyle;

    private RaceMusic musicComponent;

    private PlayerProfileData playerProfileData;

    /// <summary>
    /// Seeded from the player profile in Awake when PlayerProfileData exists; otherwise it keeps
    /// its default of false.
    /// </summary>
    public bool isMusicDisabled;

    public bool isSoundDisabled;

    /// <summary>
    /// True while the next-race button is shown and the row is laid out for it.
    /// CheckNextRaceAndRestartRace only hides or reshows the button when the flag disagrees with
    /// what is needed, so each 64-unit shift happens once per change.
    /// </summary>
    private bool nextraceshowing;

    /// <summary>
    /// Set true by OptionsMenuPopOut and false by OptionsMenuPopIn and at the end of Awake.
    /// </summary>
    public bool isOpen;

    /// <summary>
    /// Child names that CheckNextRaceAndRestartRace and ToggleRestartRaceButton use to find the
    /// restart and next-race buttons; they stay empty until Awake assigns them.
    /// </summary>
    private string restartRaceGOString = string.Empty;

    private string nextRaceGOString = string.Empty;

    private void Awake()
    {
        // The profile lookup is optional: without it the sound flags keep their defaults and the
        // restart handler skips its ticket check.
        GameObject ppdGO = GameObject.Find("PlayerProfileData");
        if (ppdGO != null)     
        {
            playerProfileData = ppdGO.GetComponent<PlayerProfileData>();
        }

        if (playerProfileData)
        {
            this.isMusicDisabled = playerProfileData.GetMusicDisabled();
            this.isSoundDisabled = playerProfileData.GetSfxDisabled();
        }

        // UIButton calls the named method on scriptWithMethodToInvoke, so each binding below
        // depends on a method-name string matching a method in this class.
        optionsButton = this.GetComponent<UIButton>() as UIButton;
        optionsButton.scriptWithMethodToInvoke = this;
        optionsButton.methodToInvoke = "OptionsMenuPopOut";

        GameObject tempGo = transform.FindChild("RestartRaceButton_noTickets").gameObject;
        UIButton tempButton = tempGo.GetComponent<UIButton>() as UIButton;
        tempButton.scriptWithMethodToInvoke = this;
        tempButton.methodToInvoke = "PauseMenuRestartButtonClicked";

        tempGo = transform.FindChild("NextRaceButton_noTickets").gameObject;
        tempButton = tempGo.GetComponent<UIButton>() as UIButton;
        tempButton.scriptWithMethodToInvoke = this;
        tempButton.methodToInvoke = "PauseMenuNextButtonClicked";

        // These names must be set before CheckNextRaceAndRestartRace runs at the end of Awake,
        // because that method finds the buttons by them.
        restartRaceGOString = "RestartRaceButton_noTickets";
        nextRaceGOString = "NextRaceButton_noTickets";

        tempGo = transform.FindChild("GarageButton").gameObject;
        tempButton = tempGo.GetComponent<UIButton>() as UIButton;
        tempButton.scriptWithMethodToInvoke = this;
        tempButton.methodToInvoke = "PauseMenuGarageButtonClicked";

        tempGo = transform.FindChild("ControlsButton").gameObject;
        tempButton = tempGo.GetComponent<UIButton>() as UIButton;
        tempButton.scriptWithMethodToInvoke = this;
        tempButton.methodToInvoke = "PauseMenuControlsButtonClickedOpen";

        tempGo = transform.FindChild("StatsButton").gameObject;
        tempButton = tempGo.GetComponent<UIButton>() as UIButton;
        tempButton.scriptWithMethodToInvoke = this;
        tempButton.methodToInvoke = "PauseMenuStatsButtonClickedOpen";

        tempGo = transform.FindChild("SettingsButton").gameObject;
        tempButton = tempGo.GetComponent<UIButton>() as UIButton;
        tempButton.scriptWithMethodToInvoke = this;
        tempButton.methodToInvoke = "PauseMenuSettingsButtonClicked";

        // raceLogic has to be found here, before CheckNextRaceAndRestartRace, because that method
        // reads raceLogic.isNetworkRace.
        GameObject raceGO = GameObject.Find("Race");
        if (raceGO)
        {
            raceLogic = raceGO.GetComponent<RaceLogic>();
        }

        if (raceLogic)
        {
            this.musicComponent = raceLogic.GetComponentInChildren<RaceMusic>();
        }
        
        // With the flag starting true, the first check hides the button and shifts the row by 64
        // when no next race exists, and leaves it alone otherwise.
        nextraceshowing = true;
        CheckNextRaceAndRestartRace();

        isOpen = false;
    }

    /// <summary>
    /// Points the panel's EZScreenPlacement at the given camera, so its screen position is computed
    /// against that camera. The panel is found by its full hierarchy path.
    /// </summary>
    static public void Load(Camera camera)
    {
        GameObject panel = GameObject.Find("oobUIHUD/BottomPanel/oobUIOptionsPanel");
        EZScreenPlacement screenPlacement = panel.GetComponent<EZScreenPlacement>();
        screenPlacement.renderCamera = camera;
    }

    /// <summary>
    /// Moves the button row by amt. The first animation parameter of the Bring In Forward
    /// transition has amt subtracted from its x, and each child with an EZScreenPlacement has amt
    /// added to its screenPos.x. For example, amt 64 lowers the transition x by 64 and raises every
    /// child's x by 64, and a later call with -64 restores both.
    /// </summary>
    private void AdjustButtons(float amt)
    {
        EZTransition t = ( this.gameObject.GetComponent(typeof(UIPanel)) as UIPanel ).GetTransition("Bring In Forward");
        float adjustAmount = amt;
        t.animParams[0].vec = new Vector3(t.animParams[0].vec.x - adjustAmount, t.animParams[0].vec.y, t.animParams[0].vec.z);

        for (int i=0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            EZScreenPlacement screenPlacement = child.GetComponent<EZScreenPlacement>();
            if (screenPlacement)
            {
                screenPlacement.PositionOnScreen(new Vector3(screenPlacement.screenPos.x + adjustAmount, screenPlacement.screenPos.y, screenPlacement.screenPos.z));
            }
        }
    }

    /// <summary>
    /// Hides buttons that cannot be used in this race and shifts the row to close the gap. In a
    /// network race both restart and next-race are hidden. In single player, next-race is hidden
    /// when no next race is unlocked or a challenge mode is active.
    /// </summary>
    public void CheckNextRaceAndRestartRace()
    {
        GameObject tempGo = transform.FindChild(restartRaceGOString).gameObject;
        UIButton restartRaceButton = tempGo.GetComponent<UIButton>() as UIButton;
        tempGo = transform.FindChild(nextRaceGOString).gameObject;
        UIButton nextRaceButton = tempGo.GetComponent<UIButton>() as UIButton;
         
        if (raceLogic.isNetworkRace)
        {
            ( restartRaceButton as AutoSpriteControlBase).Hide(true);
            (nextRaceButton as AutoSpriteControlBase).Hide(true);
            print("restartRaceButton.width: " + restartRaceButton.width);
            print("nextRaceButton.width: " + nextRaceButton.width);

            // Two buttons are hidden, so the row shifts by two 64-unit steps.
            AdjustButtons(128f);
        }
        else if (SinglePlayer.instance)
        {
            Upgrade nextRace = null;
            if (raceLogic.isTutorial || raceLogic.isTutorialRace)
            {
                // Tutorials find their successor through SinglePlayer, while ordinary races ask
                // the profile for the next unlocked race.
                nextRace = SinglePlayer.instance.FindUnlockedNextTutorial(SinglePlayer.currentRaceId);
            }
            else
            {
                nextRace = playerProfileData.FindUnlockedNextRace(SinglePlayer.currentRaceId);
            }

            if (nextRace == null || SinglePlayer.instance.challengeMode || SinglePlayer.instance.firstChallengeModeRace)
            {
                if (nextraceshowing)
                {
                    (nextRaceButton as AutoSpriteControlBase).Hide(true);
                    print("nextRaceButton.width: " + nextRaceButton.width);

                    AdjustButtons(64f);

                    nextraceshowing = false;
                }
            }
            else
            {
                if (!nextraceshowing)
                {
                    (nextRaceButton as AutoSpriteControlBase).Hide(false);
                    AdjustButtons(-64f);
                    nextraceshowing = true;
                    BoxCollider boxCollider = tempGo.GetComponent<BoxCollider>();
                    boxCollider.size = new Vector3(64, 64, 0f);
                }
            }
        }
    }

    /// <summary>
    /// Enabling also shows the restart button and disabling also hides it, so its visibility and
    /// clickability stay in step.
    /// </summary>
    public void ToggleRestartRaceButton(bool enabled)
    {
        GameObject tempGo = transform.FindChild(restartRaceGOString).gameObject;
        UIButton restartRaceButton = tempGo.GetComponent<UIButton>() as UIButton;
        restartRaceButton.enabled = enabled;
        (restartRaceButton as AutoSpriteControlBase).Hide(!enabled);
    }

    /// <summary>
    /// Lets static code close the options menu and hide the player's ability counter; it returns at
    /// once if the panel is not in the scene.
    /// </summary>
    static public void HideUI()
    {
        GameObject oobUIHUDPanel = GameObject.Find("oobUIHUD/BottomPanel/oobUIOptionsPanel");
        if (!oobUIHUDPanel)
        {
            return;
        }

        oobUIOptionsPanel instance = oobUIHUDPanel.GetComponent<oobUIOptionsPanel>();
        instance.OptionsMenuPopIn();

        GameObject racerPlayerGO = GameObject.Find("RacerPlayer");
        RacerPlayer racerPlayer = racerPlayerGO.GetComponent<RacerPlayer>();
        racerPlayer.HideAbilityCounter();
    }

    /// <summary>
    /// Restart is refused in network races. Otherwise, when there is no profile or the ticket check
    /// passes, the menus are hidden and RaceLogic is put into RACECLEANUP with isRestartedRace set,
    /// leaving the restart itself to RaceLogic.
    /// </summary>
    public void PauseMenuRestartButtonClicked()
    {
        if (raceLogic.isNetworkRace)
        {
            UnityEngine.Debug.LogError("Ignoring request to restart race since we are networked");
            return;
        }
        
        if (playerProfileData == null || playerProfileData.CheckTicketsForNextEvent(3, true))
        {
			HideUI();
            oobUIRaceOverPanel.HideUI();
            oobUIRaceOverPanel.HideAllNavigationButtons();
            this.raceLogic.currentState = RACESTATE.RACECLEANUP;
            this.raceLogic.isRestartedRace = true;
        }
    }

    private void PauseMenuNextButtonClicked()
    {
        if (raceLogic.isNetworkRace)
        {
            UnityEngine.Debug.LogError("Ignoring request to restart race since we are networked");
            return;
        }

        if (this.playerProfileData.CheckTicketsForNextEvent(5, true))
        {
            // Falls back to the garage when there is no SinglePlayer or when starting the next
            // tutorial or the next race series returns false.
            if (!SinglePlayer.instance || ((this.raceLogic.isTutorial || this.raceLogic.isTutorialRace) ? !SinglePlayer.instance.StartNextTutorialRace() : !SinglePlayer.instance.StartNextRaceSeries()))
            {
                LevelLoader.BackToGarage();
            }
        }
    }

    /// <summary>
    /// In network races the connection is dropped before leaving, and the loading spinner is shown
    /// before the garage level loads.
    /// </summary>
    private void PauseMenuGarageButtonClicked()
    {
        UIPanel panel = (UIPanel)base.GetComponent<UIPanel>();
        panel.StartTransition ("Dismiss Forward");

        if (raceLogic.isNetworkRace)
        {
            NetworkManager.Instance.Disconnect();
        }

		LoadingSpinner.ShowIfLoaded();  
        LevelLoader.BackToGarage();
    }

    /// <summary>
    /// Opening the controls also resets the Stats button to its open handler, so only one of the
    /// two is in its opened state. The Controls button is then rewired to close on its next click.
    /// </summary>
    private void PauseMenuControlsButtonClickedOpen()
    {
        if (oobUIHUD.Instance)
        {
            oobUIHUD.Instance.ShowControls ();
        }
        PauseMenuStatsButtonClickedClose();
        GameObject tempGo = transform.FindChild("ControlsButton").gameObject;
        UIButton tempButton = tempGo.GetComponent<UIButton>() as UIButton;
        tempButton.methodToInvoke = "PauseMenuControlsButtonClickedClose";
    }

    public void PauseMenuControlsButtonClickedClose()
    {
        if (oobUIHUD.Instance)
        {
            oobUIHUD.Instance.HideControls ();
        }
        GameObject tempGo = transform.FindChild("ControlsButton").gameObject;
        UIButton tempButton = tempGo.GetComponent<UIButton>() as UIButton;
        tempButton.methodToInvoke = "PauseMenuControlsButtonClickedOpen";
    }

    /// <summary>
    /// Works like the controls handler: it closes the controls first, then rewires Stats so its
    /// next click runs the close handler.
    /// </summary>
    private void PauseMenuStatsButtonClickedOpen()
    {
        PauseMenuControlsButtonClickedClose();
        GameObject tempGo = transform.FindChild("StatsButton").gameObject;
        UIButton tempButton = tempGo.GetComponent<UIButton>() as UIButton;
        tempButton.scriptWithMethodToInvoke = this;
        tempButton.methodToInvoke = "PauseMenuStatsButtonClickedClose";
    }

    public void PauseMenuStatsButtonClickedClose()
    {
        GameObject tempGo = transform.FindChild("StatsButton").gameObject;
        UIButton tempButton = tempGo.GetComponent<UIButton>() as UIButton;
        tempButton.scriptWithMethodToInvoke = this;
        tempButton.methodToInvoke = "PauseMenuStatsButtonClickedOpen";
    }


    /// <summary>
    /// Does nothing while any popup is open.
    /// </summary>
    public void OptionsMenuPopOut()
    {
        if (oobUIPopup.AnyPopupsOpen())
        {
            return;
        }

        UIPanel panel = (UIPanel)base.GetComponent<UIPanel>();
        panel.StartTransition ("Bring In Forward");     

        optionsButton.scriptWithMethodToInvoke = this;
        optionsButton.methodToInvoke = "OptionsMenuPopIn";
        // Restart is offered only in the middle of an offline race; in every other state
        // ToggleRestartRaceButton hides and disables it.
        if (raceLogic.currentState == RACESTATE.MAINRACELOOP && !raceLogic.isNetworkRace)
        {
            ToggleRestartRaceButton(true);
        }
        else
        {
            ToggleRestartRaceButton(false);
        }

        // Network races keep running while the menu is open, because PauseGame is only used
        // offline.
        if (!raceLogic.isNetworkRace)
        {
            raceLogic.GetComponent<PauseGame>().Pause();
        }
        this.isOpen = true;
    }

    public void OptionsMenuPopIn()
    {
        UIPanel panel = (UIPanel)base.GetComponent<UIPanel>();
        panel.StartTransition("Dismiss Forward"); 

        // Closing the menu resets both toggle buttons, which also hides the controls, so the next
        // opening starts with both closed.
        PauseMenuStatsButtonClickedClose();
        PauseMenuControlsButtonClickedClose();

        optionsButton.scriptWithMethodToInvoke = this;
        optionsButton.methodToInvoke = "OptionsMenuPopOut";
        // Unpauses only when paused, so closing a menu that was opened during a network race
        // leaves the game state alone.
        if (raceLogic.GetComponent<PauseGame>().isGamePaused)
        {
            raceLogic.GetComponent<PauseGame>().Unpause(true);
        }

        this.isOpen = false;
    }

    public void PauseMenuSettingsButtonClicked()
    {
        oobUISettingsMenu.GetInstance().OpenPauseMenu();
    }

    IEnumerator DownloadReadme() {
        string fullurl = SystemAssets.GetFullPath("README.txt");
        WWW request = new WWW(fullurl);
        yield return request;

        if (request.error != null)
        {
            Debug.Log(request.error);
            yield break;
        }
        readmeText = request.text;
        showingReadme = true;
    }

    /// <summary>
    /// While the readme is shown, draws it in a scroll view 200 pixels high, with a content area
    /// 2000 pixels tall and 220 pixels narrower than the screen.
    /// </summary>
    void OnGUI () {
        if (showingReadme)
        {
            Rect scrollerPanelRect = new Rect(0, 0, Screen.width - 220, 2000);
            scrollPosition = GUI.BeginScrollView(new Rect(150, 10, Screen.width - 200, 200), scrollPosition, scrollerPanelRect);
            GUI.TextArea(scrollerPanelRect, readmeText);
            GUI.EndScrollView();
        }
    }
}
