/*
 * Drives the in-race heads-up display as a single shared component built by the static Load, which
 * finds or instantiates the HUD object and then loads its sub-panels onto the UI camera. The race
 * flow calls ShowRaceUI and HideRaceUI to toggle the goal tracker, ability meter, power-up panel,
 * place and lap text, progress bar, pause buttons and mobile controls together, mostly by finding
 * children through fixed scene paths under "oobUIHUD/oobUIRacePanel". SetRacerPlayer hands the
 * player to every child, and HideMobileControls uses it to reposition the on-screen buttons. The
 * flags isNetworkRace and challengeMode decide whether the goal tracker, goal button and goal menu
 * are offered.
 */
using UnityEngine;

public class oobUIHUD : oobUIComponent
{
    /// <summary>
    /// Shared instance set by Load and cleared in OnDestroy, so a later Load builds a fresh HUD.
    /// </summary>
    static private oobUIHUD       instance;
    /// <summary>
    /// Set through SetRacerPlayer; while it is null, HideMobileControls skips repositioning the
    /// mobile buttons.
    /// </summary>
    protected     RacerPlayer     racerPlayer;

    // Components
    public        garsavelUIRacePanel  racePanel;

    public UIPanel  controlsPanel;
    public UIButton mobileJoyStick;
    public UIButton mobileGas;
    public UIButton mobileBrake;
    public UIButton pauseButton;
    public UIButton pauseGoalsButton;

    public UIButton airTricksUp;
    public UIButton airTricksDown;
    public UIButton airTricksLeft;
    public UIButton airTricksRight;

    /// <summary>
    /// Assigned on every Load call; it suppresses the goal tracker, the goals button and the goal
    /// progress menu.
    /// </summary>
    protected bool isNetworkRace = false;
    /// <summary>
    /// Set only to true in ShowRaceUI, and nothing shown here sets it back to false.
    /// </summary>
    private bool challengeMode = false;

    // property declarations
    public static oobUIHUD Instance {
        get 
        {
            if(instance == null)
            {
            }

            // Returns whatever Load stored, which is null before the first Load or after the HUD
            // is destroyed.
            return instance;
        }
    }

    /// <summary>
    /// Links both pause buttons, and their child icons, to this component, so a tap on the icon
    /// sprite acts like a tap on the button. The HUD then starts with controls and race UI hidden
    /// until ShowRaceUI runs.
    /// </summary>
    public void Start()
    {
        if (pauseButton)
        {
            pauseButton.scriptWithMethodToInvoke = this;
            // The handler is looked up by its name string, so renaming PauseButtonClicked or
            // PauseGoalsButtonClicked without changing these strings breaks the buttons without
            // any compile error.
            pauseButton.methodToInvoke = "PauseButtonClicked";

            // Assumes a child named "Pause_Icon" with a UIButton exists under the pause button;
            // without it this line throws.
            UIButton icon = pauseButton.transform.FindChild("Pause_Icon").GetComponent<UIButton>();
            icon.scriptWithMethodToInvoke = this;
            icon.methodToInvoke = "PauseButtonClicked";
        }

        if (pauseGoalsButton)
        {
            pauseGoalsButton.scriptWithMethodToInvoke = this;
            pauseGoalsButton.methodToInvoke = "PauseGoalsButtonClicked";

            UIButton icon = pauseGoalsButton.transform.FindChild("Pause_Star").GetComponent<UIButton>();
            icon.scriptWithMethodToInvoke = this;
            icon.methodToInvoke = "PauseGoalsButtonClicked";
        }

        HideControls();
        HideRaceUI();
    }

    private void PauseGoalsButtonClicked()
    {
        // Goal progress is not offered in challenge or network races, so the tap is ignored there.
        if (challengeMode || isNetworkRace)
        {
            return;
        }
        // Each accepted tap instantiates a new goal progress menu at the origin and shows it.
        Object prefab = SystemAssets.Load( "UI/Common/oobUIGoalProgressMenu" );
        GameObject go = Object.Instantiate(prefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        go.name = "oobUIGoalProgressMenu";

        oobUIGoalProgressMenu goalProgress = go.GetComponent<oobUIGoalProgressMenu>();
        goalProgress.Show();
    }


    private void PauseButtonClicked()
    {
        oobUISettingsMenu settingsMenu = oobUISettingsMenu.GetInstance();

        if (settingsMenu)
        {
            settingsMenu.OpenPauseMenu();
        }
    }


    /// <summary>
    /// Hides everything ShowRaceUI shows. The last step, HideElementsForTutorial, also covers the
    /// place text, progress bar and lap counter, which are not hidden anywhere else in this method.
    /// </summary>
    public void HideRaceUI()
    {
        // hide goal tracker
        GameObject tracker = GameObject.Find("oobUIHUD/oobUIRacePanel/GoalTracker");
        if (tracker)
        {
            tracker.GetComponent<oobUIGoalTracker>().hide();
        }

        // hide ability meter
        ShowAbilityMeter(false);

        // hide power up button
        ShowPowerUpButton(false);


        // hide place button
        GameObject placeButton = GameObject.Find("oobUIHUD/oobUIRacePanel/RaceTickets");
        // The RaceTickets object may have been destroyed in SetupComponents when tickets are not
        // required, so the lookup can return null.
        if (placeButton)
        {
            UIButton button = placeButton.GetComponent<UIButton>();
            button.Hide(true);
            button.enabled = false;

            SpriteText text = placeButton.GetComponentInChildren<SpriteText>();
            text.Hide(true);
            text.enabled = false;
        }

        // hide mobile controls
        HideMobileControls(true);

        // hide pause button
        if (pauseButton)
        {
            pauseButton.Hide(true);
            pauseButton.enabled = false;
        }

        HideGoalsPanel();

        
        HideElementsForTutorial();
    }


    public void HideGoalsPanel()
    {
        if (pauseGoalsButton)
        {
            pauseGoalsButton.Hide(true);
            pauseGoalsButton.enabled = false;                
        }
    }

    /// <summary>
    /// Shows the race widgets for the current mode and works out which goal elements stay hidden.
    /// </summary>
    public void ShowRaceUI()
    {
        // show goal tracker
        GameObject tracker = GameObject.Find("oobUIHUD/oobUIRacePanel/GoalTracker");
        // A first challenge-mode race counts as challenge mode for hiding goals, the same as a
        // regular challenge race.
        if (SinglePlayer.instance)
        {
            if (SinglePlayer.instance.challengeMode)
            {
                challengeMode = true;    
            }
            else if (SinglePlayer.instance.firstChallengeModeRace)
            {
                challengeMode = true;
            }
        }

        bool hideGoalTracker = isNetworkRace || RaceLogic.Instance.isTutorialRace ||
                               challengeMode;
        // The goals button has one more reason to hide than the tracker. For example, with
        // isTutorial true while isTutorialRace, network and challenge mode are all false,
        // hideGoalTracker is false but hideGoalPanel is true, so the tracker shows and the goals
        // button stays hidden.
        bool hideGoalPanel   = hideGoalTracker || RaceLogic.Instance.isTutorial;

        if (tracker)
        {
            tracker.GetComponent<oobUIGoalTracker>().show(hideGoalTracker);
        }

        // show ability meter
        ShowAbilityMeter(true);

        // show power up button
        ShowPowerUpButton(true);
        
        // show/hide place text
        GameObject placeText = GameObject.Find("oobUIHUD/oobUIRacePanel/RacePosition");
        if (placeText)
        {
            SpriteText[] placeTextArray = placeText.GetComponentsInChildren<SpriteText>();

            foreach (SpriteText placeTextNext in placeTextArray)
            {
                placeTextNext.Hide(false);
                placeTextNext.enabled = true;
            }
        }

        // show pause button
        if (pauseButton)
        {
            pauseButton.Hide(false);
            pauseButton.enabled = true;
        }
        else
        {
            // When the field is unassigned, the button is fetched by scene path and cached so that
            // later calls and ShowPauseButton can toggle it; this call does not change its
            // visibility.
            pauseButton = GameObject.Find("oobUIHUD/oobUIRacePanel/Pause_Button").GetComponent<UIButton>();
        }

        // show goals button
        if (pauseGoalsButton)
        {
            if (hideGoalPanel)
            {
                HideGoalsPanel();
            }
            else
            {
                pauseGoalsButton.Hide(false);
                pauseGoalsButton.enabled = true;                
            }
        }

        // show race progress bar
        oobUIRaceProgress progressBar = GameObject.Find("oobUIHUD/oobUIRacePanel/raceProgress").GetComponent<oobUIRaceProgress>();
        if (progressBar)
        {
            progressBar.EnableMarkers();
            progressBar.EnableBar(true);
        }

        // The lap counter is shown only for multi-lap races. With maxLaps equal to 1 it keeps the
        // hidden state set by HideElementsForTutorial.
        if (racePanel.raceLogic.maxLaps > 1)
        {
            // show lap counter
            GameObject lapCounter = GameObject.Find("oobUIHUD/oobUIRacePanel/LapCounter");
            if (lapCounter)
            {
                SpriteText lapCounterText = lapCounter.GetComponent<SpriteText>();

                lapCounterText.Hide(false);
                lapCounterText.enabled = true;
            }
        }

        // show place button
        GameObject placeButton = GameObject.Find("oobUIHUD/oobUIRacePanel/RaceTickets");
        if (placeButton)
        {
            UIButton button = placeButton.GetComponent<UIButton>();
            button.Hide(false);
            button.enabled = true;

            SpriteText text = placeButton.GetComponentInChildren<SpriteText>();
            text.Hide(false);
            text.enabled = true;
        }

        HideMobileControls(false);
    }


    /// <summary>
    /// Has an effect only on mobile; on other platforms the MobileControls object is destroyed in
    /// SetupComponents, so these button fields are not touched there.
    /// </summary>
    public void HideMobileControls(bool hide)
    {
        if(PlayerProfileData.mobile)
        {
            GameObject playerProfileData = GameObject.Find("PlayerProfileData");
            // Showing depends on the player's control scheme. Hiding, or showing when no
            // PlayerProfileData object is found, toggles every mobile button together.
            if( playerProfileData && !hide )
            {
                PlayerProfileData profile = playerProfileData.GetComponent<PlayerProfileData>();

                // Index 0 shows only brake, index 1 shows brake and gas, and index 2 shows
                // joystick, brake and the four air-trick buttons. Any other index shows nothing,
                // and buttons outside the chosen scheme keep their earlier state, which is hidden
                // after HideRaceUI.
                switch (profile.CurrentPlayer.GetControlIndex() )
                {
                case 0:
                    mobileBrake.Hide(hide);
                    mobileBrake.enabled = !hide;
                    break;
                case 1:
                    mobileBrake.Hide(hide);
                    mobileBrake.enabled = !hide;
                    mobileGas.Hide(hide);
                    mobileGas.enabled = !hide;
                    break;
                case 2:
                    mobileJoyStick.Hide(hide);
                    mobileJoyStick.enabled = !hide;
                    
                    mobileBrake.Hide(hide);
                    mobileBrake.enabled = !hide;
                    
                    airTricksUp.Hide(hide);
                    airTricksUp.enabled = !hide;
                    airTricksDown.Hide(hide);
                    airTricksDown.enabled = !hide;
                    airTricksLeft.Hide(hide);
                    airTricksLeft.enabled = !hide;
                    airTricksRight.Hide(hide);
                    airTricksRight.enabled = !hide;
                    break;
                }
            }
            else
            {
                mobileJoyStick.Hide(hide);
                mobileJoyStick.enabled = !hide;
                
                mobileBrake.Hide(hide);
                mobileBrake.enabled = !hide;
                mobileGas.Hide(hide);
                mobileGas.enabled = !hide;

                airTricksUp.Hide(hide);
                airTricksUp.enabled = !hide;
                airTricksDown.Hide(hide);
                airTricksDown.enabled = !hide;
                airTricksLeft.Hide(hide);
                airTricksLeft.enabled = !hide;
                airTricksRight.Hide(hide);
                airTricksRight.enabled = !hide;
            }

            // Buttons are laid out again after any visibility change, once a player has been set.
            if (racerPlayer != null)
                racerPlayer.PositionAllMobileButtons();
        }
    }

    public void ShowControls()
    {
        // Unlike HideControls, this does not check controlsPanel, so it requires the panel to be
        // assigned.
        controlsPanel.BringIn();
    }

    public void HideControls()
    {
        if (controlsPanel)
        {
            controlsPanel.Dismiss();
        }
    }

    /// <summary>
    /// Hides the place text, progress bar with its markers, goals button and lap counter;
    /// HideRaceUI also calls it.
    /// </summary>
    public void HideElementsForTutorial()
    {
        // show/hide place text
        GameObject placeText = GameObject.Find("oobUIHUD/oobUIRacePanel/RacePosition");
        if (placeText)
        {
            SpriteText[] placeTextArray = placeText.GetComponentsInChildren<SpriteText>();

            foreach (SpriteText placeTextNext in placeTextArray)
            {
                placeTextNext.Hide(true);
                placeTextNext.enabled = false;
            }
        }

        // hide race progress bar
        oobUIRaceProgress progressBar = GameObject.Find("oobUIHUD/oobUIRacePanel/raceProgress").GetComponent<oobUIRaceProgress>();
        if (progressBar)
        {
            progressBar.DisableMarkers();
            progressBar.EnableBar(false);
        }

        // hide goal panel
        HideGoalsPanel();

        GameObject lapCounter = GameObject.Find("oobUIHUD/oobUIRacePanel/LapCounter");
        if (lapCounter)
        {
            SpriteText lapCounterText = lapCounter.GetComponent<SpriteText>();

            lapCounterText.Hide(true);
            lapCounterText.enabled = false;
        }
    }

    public void ShowAbilityMeter(bool bShow)
    {
        oobUIAbilityMeter meter = oobUIAbilityMeter.GetInstance();
        
        if (meter)
        {        
			// Meter values are reset whether the meter is being shown or hidden.
			meter.ResetMeterValues();
            meter.HideAbilityMeter(!bShow);
        }
    }

    /// <summary>
    /// Changes the meter object's active state first, then its visibility, so disabling also hides
    /// it and resets its values.
    /// </summary>
    public void EnableAbilityMeter(bool bEnable)
    {
        oobUIAbilityMeter meter = oobUIAbilityMeter.GetInstance();
        
        if (meter)
        {        
            meter.gameObject.SetActive(bEnable);
            ShowAbilityMeter(bEnable);
        }
    }

    public void ShowPauseButton(bool bShow)
    {
        if(pauseButton)
        {
            pauseButton.Hide(!bShow);
            pauseButton.enabled = bShow;
        }
    }

    public void ShowPowerUpButton(bool bShow)
    {
        oobUIPowerUpPanel panel = oobUIPowerUpPanel.GetInstance();

        if( panel )
        {
            panel.ShowPowerUpPanel(bShow);
        }
    }

    /// <summary>
    /// Follows the same pattern as EnableAbilityMeter: it sets the panel's active state, then shows
    /// or hides it to match.
    /// </summary>
    public void EnablePowerUpButton(bool bEnable)
    {
        oobUIPowerUpPanel panel = oobUIPowerUpPanel.GetInstance();

        if( panel )
        {
            panel.gameObject.SetActive(bEnable);
            ShowPowerUpButton(bEnable);
        }
    }

    // Load the object from the item prefab and return the script
    public static oobUIHUD Load(bool isNetworkMode)
    {
        // An existing "oobUIHUD" object in the scene is reused before falling back to the prefab,
        // and either way SetupComponents runs once per new instance.
        if(instance == null)
        {
            GameObject go;
            if (!(go = GameObject.Find("oobUIHUD")))
            {
                // no, load it from the prefab
                Object prefab = SystemAssets.Load( "UI/UIRace/oobUIHUD" );
                go = Object.Instantiate(prefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
                go.name = "oobUIHUD";
    
                instance = go.GetComponent<oobUIHUD>();
                instance.SetupComponents(isNetworkMode);
            }
            else
            {
                instance = go.GetComponent<oobUIHUD>();
		        instance.SetupComponents(isNetworkMode);
            }
        }
        
        if(instance != null)
        {
            // Runs even when the instance already existed, so a later Load with a different flag
            // changes goal behavior but does not reload the panels chosen for the first mode.
            instance.isNetworkRace = isNetworkMode;
        }
    
        return instance;
    }


    void OnDestroy()
    {
        instance = null;
    }
    
    /// <summary>
    /// Requires a prior Load, because it reads the shared instance directly. The player is also
    /// given the railgun target icon and then broadcast to every child that handles SetRacerPlayer.
    /// </summary>
    public static void SetRacerPlayer(RacerPlayer racerPlayer)
    {
        instance.racerPlayer = racerPlayer;
        instance.racerPlayer.rgTargetIcon = PowerupRailgunTargeting.instance;
        OOB.BroadcastChildren(instance.gameObject, "SetRacerPlayer", racerPlayer);
    }
    
    void  SetupComponents(bool isNetworkMode)
    {     
        // set up panels
        Camera camera = oobUICamera.Instance.gameObject.GetComponent<Camera>();
        
        // Set up orthographic projection
        camera.orthographicSize = Screen.height * 0.5f;

        oobUIManager.Load(camera);
        
        oobUIGoalTracker.Load(camera, isNetworkMode);
        
        oobUIAbilityMeter.Load(camera);
        
        racePanel = garsavelUIRacePanel.Load(camera);

        // Only one prerace panel is loaded: the network panel, the challenge panel for challenge
        // or first-challenge races, or the standard panel, which also adds the tutorial race-over
        // panel in tutorials.
        if(isNetworkMode)
        {
            oobUIEndRaceLobby.Load(camera);
            oobUIPreraceNetworkPanel.Load(camera);
        }
        else
        {
            if( SinglePlayer.instance && SinglePlayer.instance.challengeMode )
            {
                oobUIPreraceChallengePanel.Load(camera);
            }
            else if( SinglePlayer.instance && SinglePlayer.instance.firstChallengeModeRace)
            {
                oobUIPreraceChallengePanel.Load(camera);
            }
            else
            {
                oobUIPreracePanel.Load(camera);

                if (racePanel.raceLogic.isTutorialRace || racePanel.raceLogic.isTutorial)
                {
                    oobUIRaceOverTutorialPanel.Load(camera);
                }
            }
        }

        oobUIRaceOverPanel.Load(camera);
        
        // send the camera to every other component in the scene using this camera
        OOB.SetCameraToAllSceneIUseCameras(camera);

        if( !PlayerProfileData.requireTickets )
        {
            GameObject gm = GameObject.Find( "oobUIHUD/oobUIRacePanel/RaceTickets" );
            // DestroyImmediate removes the object at once, so GameObject.Find calls later in the
            // same frame, such as in ShowRaceUI and HideRaceUI, return null and skip it.
            if( gm )
                GameObject.DestroyImmediate( gm );
        }
        
        if( !PlayerProfileData.mobile ) 
        {
            GameObject o = GameObject.Find("MobileControls");
            if( o)
                Object.DestroyImmediate( o );
        }
    }

    void Update()
    {        
        // Outside the PROD environment, pressing H switches the whole UI camera object on or off,
        // which hides or shows the HUD.
        if ( OOB.environment != OOB.Environment.PROD )
        {
            if( Input.GetKeyDown( KeyCode.H) )
            {
                if(oobUICamera.Instance)
                {
                    oobUICamera.Instance.gameObject.active = !oobUICamera.Instance.gameObject.active;
                }
            }
        }
    }
}
