/*
 * Drives the shortcut-portal tutorial race by watching the race state and the player's ability
 * meter every frame and showing prompts that fit the current control scheme. Awake finds the
 * tutorial manager, the profile data and the race logic, loads the tutorial message box, and loads
 * a localized in-world warp material for non-English languages. Start hides the two HUD bubbles,
 * anchors them to the ability meter and positions them for the controls in use. LateUpdate then
 * walks through countdown, pre-race and main-loop branches, using the flags that ResetVariables
 * clears when OnTutorialRestart replays the tutorial. Bubbles leave through a "Dismiss Forward"
 * transition, and a temporary delegate deactivates them once it ends.
 */
using UnityEngine;

public class TutorialShortcutPortal : MonoBehaviour {
    /// <summary>
    /// The player racer is looked up in Awake and looked up again in LateUpdate while it is still
    /// missing.
    /// </summary>
    RacerPlayer Racer;
    RaceLogic   gameLogic;
    PlayerProfileData ppd;
    /// <summary>
    /// Found by name in Awake, so it stays null when the scene has no object called "msgManager".
    /// </summary>
    TutorialManager msgManager;

    /// <summary>
    /// The plain intro message is used for every control type except keyboard and controller, and
    /// also when no profile data was found.
    /// </summary>
    public TutorialInfo introMessage;
    public TutorialInfo introMessageKeyboard;
    public TutorialInfo introMessageController;

    public TutorialInfo endOfRaceMsg;

    /// <summary>
    /// These four flags are each set once per run and cleared again by ResetVariables.
    /// </summary>
    bool introShown = false;
    bool activateAbilityShown = false;
    bool droveThroughPortal = false;
    bool warpMeterShown = false;
    /// <summary>
    /// Once the intro is shown, timer counts up to 3.5 seconds between hints, and msgIndex picks
    /// which of the three hints comes next.
    /// </summary>
    float timer    = 0.0f;
    int   msgIndex = 0;

    public GameObject shortcutRockGo;
    /// <summary>
    /// The pre-race top-up level, applied only while the racer holds no canister.
    /// </summary>
    public float INITIAL_ABILIITY_METER_CHARGE  = 95.0f;
    /// <summary>
    /// The floor the meter is raised to during the main race until the first portal has been used,
    /// applied only while no canister is held.
    /// </summary>
    public float MIN_ABILIITY_METER_CHARGE      = 70.0f;
    public float SECONDS_TO_SHOW_KEEP_GOING     = 3.0f;
    public float SECONDS_TO_SHOW_TRY_AGAIN      = 2.0f;
    /// <summary>
    /// Passed as the display duration of the "press to shift" prompt, so the prompt stays up until
    /// the end of LateUpdate hides it.
    /// </summary>
    public float SECONDS_TO_SHOW_PRESS_G        = 1000000000.0f;
    public float SECONDS_BEFORE_MESSAGE_REPEATS = 10.0f;
    /// <summary>
    /// The largest world-space distance between the rock and the racer at which the shift prompt
    /// may appear.
    /// </summary>
    public float MAX_DIST_TO_ROCK_FOR_PRESS_G   = 200.0f;

    private oobUITutorialMessageBox messageBox;
    public GameObject m_WarpMeterHudText;
    public GameObject m_WarpReadyHudText;

    /// <summary>
    /// Loaded in Awake for non-English languages only, and copied onto the in-world effect by
    /// TranslateInWorldTextures.
    /// </summary>
    Material inWorldPhaseWarpMaterial;

    /// <summary>
    /// showGO makes the skip-to-go panel show on the first main-loop frame only, and
    /// psdisplaytexttimer times how long the warp meter bubble stays up.
    /// </summary>
    bool showGO = true;
    float psdisplaytexttimer = 0.0f;

    void Start() {
        // Clears the same flags as Awake and ResetVariables, so a fresh Start always begins with
        // the intro unplayed.
        introShown = false;
        activateAbilityShown = false;
        warpMeterShown = false;

        // dismiss some tutorial messages
        if (!UIManager.Exists()) {
            // Makes sure a UI manager exists before any HUD panel below is touched.
            oobUIManager.Load(oobUICamera.Instance.GetComponent<Camera>());
        }

        // Both bubbles start hidden: the dismiss transition plays and the delegate deactivates
        // each one when it finishes.
        m_WarpReadyHudText.GetComponent<UIPanel>().StartTransition("Dismiss Forward");
        m_WarpReadyHudText.GetComponent<UIPanel>().AddTempTransitionDelegate(DeactivatePanelDelegate);
        m_WarpMeterHudText.GetComponent<UIPanel>().StartTransition("Dismiss Forward");
        m_WarpMeterHudText.GetComponent<UIPanel>().AddTempTransitionDelegate(DeactivatePanelDelegate);

        // Anchors both bubbles to the HUD's ability meter so they follow it on screen, but only if
        // the HUD has a child named "oobUIAbilityMeter".
        oobUIHUD hud = GameObject.Find("oobUIHUD").GetComponent<oobUIHUD>();
        if (hud) {
            Transform abilityMeter = hud.transform.Find("oobUIAbilityMeter");
            if (abilityMeter) {
                EZScreenPlacement p = m_WarpReadyHudText.GetComponent<EZScreenPlacement>();
                if (p) {
                    p.relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.OBJECT;
                    p.relativeTo.vertical = EZScreenPlacement.VERTICAL_ALIGN.OBJECT;
                    p.relativeObject = abilityMeter;
                }
                p = m_WarpMeterHudText.GetComponent<EZScreenPlacement>();
                if (p) {
                    p.relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.OBJECT;
                    p.relativeTo.vertical = EZScreenPlacement.VERTICAL_ALIGN.OBJECT;
                    p.relativeObject = abilityMeter;
                }
            }
        }

        // Sets the bubble and arrow positions for the current control scheme once the anchoring
        // above is done.
        OnControlsChanged();
    }

    void SetInWorldMaterialsBasedOnLanguage() {
        // The asset path is the base path plus a language suffix, so Italian loads
        // "Particles/UI/particlemat_Shortcut_warp_Italian".
        string materialBasePath = "Particles/UI/particlemat_Shortcut_warp";
        string postfix = null;
        switch (Language.CurrentLanguage()) {
        case LanguageCode.SPANISH_SPAIN:
        case LanguageCode.SPANISH_AMERICA:
            postfix = "_Spanish";
            break;
        case LanguageCode.FRENCH:
            postfix = "_French";
            break;
        case LanguageCode.GERMAN:
            postfix = "_German";
            break;
        case LanguageCode.ITALIAN:
            postfix = "_Italian";
            break;
        // Bug 16975: Add portugese in-world asset.
        case LanguageCode.PORTUGUESE_BRAZIL:
            postfix = "_Portuguese";
            break;
        }
        // For a language with no case here, postfix stays null and C# concatenation yields just
        // the base path, so the unsuffixed material is loaded.
        inWorldPhaseWarpMaterial = SystemAssets.Load(materialBasePath + postfix) as Material;
    }

    void Awake() {
        GameObject msgManagerGo = GameObject.Find("msgManager");
        if (msgManagerGo) {
            msgManager = msgManagerGo.GetComponent<TutorialManager>();    // Needed for skipping 'you hit a power-up' messages.
        }
        GameObject ppdGo = GameObject.Find("PlayerProfileData");
        if (ppdGo) {
            ppd = ppdGo.GetComponent<PlayerProfileData>();
        }

        gameLogic = gameObject.GetComponent<RaceLogic>();
        introShown = false;

        // This can still be null at this point; LateUpdate keeps retrying until a racer exists.
        Racer = RacerManager.GetInstance().racerPlayer;
        messageBox = oobUITutorialMessageBox.Load();
        // The box stays hidden until LateUpdate finds a condition that calls for a prompt.
        messageBox.Hide();

        if (Language.CurrentLanguage() != LanguageCode.ENGLISH) {
            SetInWorldMaterialsBasedOnLanguage();
        }
    }

    void ResetVariables() {
        timer = 0.0f;
        msgIndex = 0;
        introShown = false;
        activateAbilityShown = false;
        droveThroughPortal = false;
        warpMeterShown = false;
        // Resets the racer stored in the first entry of the race logic's racer list, as well as
        // this script's own state.
        gameLogic.racerListData[0].racer.Reset();
        showGO = true;
        psdisplaytexttimer = 0.0f;
    }

    void TranslateInWorldTextures() {
        FxManager fxManager = FxManager.GetInstance();
        GameObject effectGo = fxManager.GetshortcutWarpInWorldEffect();
        if (effectGo != null && inWorldPhaseWarpMaterial != null) {
            // Passing true also collects renderers on inactive children, so parts of the effect
            // that are switched off get translated too.
            Renderer[] renderers = effectGo.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer r in renderers) {
                if (r.materials != null) {
                    // Each renderer gets its own new copy of the localized material, which
                    // replaces its whole material array with a single entry.
                    r.materials = new Material[]{ new Material(inWorldPhaseWarpMaterial) };
                }
            }
        }
    }

    void AllParticlesFound() {
        // Uses the same language check as Awake, because the localized material is loaded only for
        // non-English languages.
        if (Language.CurrentLanguage() != LanguageCode.ENGLISH) {
            TranslateInWorldTextures();
        }
    }

    void DisplayTutorialMessage() {
        string message = null;
        oobUIMessageQueue mq = oobUIMessageQueue.GetInstance();
        if (mq) {
            // Indexes 0 to 2 each pick one hint; any other index leaves message null, and nothing
            // is queued.
            if (msgIndex == 0) {
                 message = "Charge the PS meter by driving fast.";
            } else if (msgIndex == 1) {
                 message = "When charged, press SPACE to Shift.";
            } else if (msgIndex == 2) {
                 message = "While Shifted, weapons won't hurt you.";
            }

            if (message != null) {
                // The English text works as a lookup key, and the translated string is what gets
                // queued at low priority.
                message = Language.Get(message);
                mq.AddMessage(message,
                    oobUIMessageQueue.DisplayMessagePriority.DISPLAY_MESSAGE_PRIORITY_LOW,
                    oobUIMessageQueue.MessageImageType.UI_MESSAGE_NONE,
                    oobUIMessageQueue.eLogMessage.NO);
            }
        }
    }

    //
    // Turn Checkpoints on and off as needed to trigger SWOOSH in/out of Phase Shift
    //
    void EnableDisableCheckpoint(GameObject obj, bool enable) {
        // The tutorial checkpoint is switched only on objects that also carry a race checkpoint,
        // so both are always toggled together.
        RaceCheckpoint cp = obj.GetComponent<RaceCheckpoint>();
        if (cp) {
            cp.enabled = enable;
            TutorialCheckpoint tutCp = obj.GetComponent<TutorialCheckpoint>();
            if (tutCp) {
                tutCp.enabled = enable;
            }
        }
    }

    void LateUpdate() {
        if (!Racer) {
            Racer = RacerManager.GetInstance().racerPlayer;
            if (!Racer) {
                return;
            }
        }

        // After the intro, a hint is queued every 3.5 seconds and msgIndex cycles 0, 1, 2, 0; for
        // example, the third hint shows at index 2, and the index then wraps to 0.
        if (introShown) {
            timer += Time.deltaTime;
            if (timer > 3.5f) {
                DisplayTutorialMessage();
                timer = 0;
                ++msgIndex;
                if (msgIndex > 2) msgIndex = 0;
            }
        }
        // Set by any branch below that displays a prompt this frame; if none does, the message box
        // is hidden, so prompts stay up only while their condition holds.
        bool hasMsgOnTrigger = false;
        if (gameLogic.currentState == RACESTATE.MAINRACELOOP) {
            psdisplaytexttimer += Time.deltaTime;
            // On the first main-loop frame, the first race start panel under the HUD shows its
            // skip-to-go display; on every later frame that panel is dismissed.
            if (showGO) {
                GameObject uiHUD = GameObject.Find("oobUIHUD");
                if (uiHUD) {
                    oobUIRaceStartPanel[] panels = uiHUD.GetComponentsInChildren<oobUIRaceStartPanel>(true);
                    if (panels != null) {
                        panels[0].showSkipToGo();
                    }
                }
                showGO = false;
            } else {
                GameObject uiHUD = GameObject.Find("oobUIHUD");
                if (uiHUD) {
                    oobUIRaceStartPanel[] panels = uiHUD.GetComponentsInChildren<oobUIRaceStartPanel>(true);
                    if (panels != null) {
                        panels[0].hide("Dismiss Forward");
                    }
                }
            }
            psdisplaytexttimer += Time.deltaTime;
            // Dismisses the warp meter bubble once the timer passes 3 seconds into the main race
            // loop.
            if (m_WarpMeterHudText.active && psdisplaytexttimer > 3.0f) {
                m_WarpMeterHudText.GetComponent<UIPanel>().StartTransition("Dismiss Forward");
                m_WarpMeterHudText.GetComponent<UIPanel>().AddTempTransitionDelegate(DeactivatePanelDelegate);
            }
        }
        // Runs only once per run, because introShown is set true below; later countdown frames
        // fall through to the pre-race branch.
        if (gameLogic.currentState == RACESTATE.COUNTDOWN && !introShown) {
            // show some relevant messages
            if (!warpMeterShown) {
                warpMeterShown = true;
                // Shows the bubble that explains the meter and reveals the ability meter, pause
                // button and mobile controls for the race.
                m_WarpMeterHudText.SetActiveRecursively(true);
                m_WarpMeterHudText.GetComponent<UIPanel>().StartTransition("Bring In Forward");
                oobUIHUD hud = GameObject.Find("oobUIHUD").GetComponent<oobUIHUD>();
                if (hud) {
                    hud.ShowAbilityMeter(true);
                    hud.ShowPauseButton(true);
                    hud.HideMobileControls(false);
                }
            }

            // Defaults to tilt when no profile data exists, which selects the plain intro message.
            oobUISettingsMenu.CONTROL_TYPES currentControlType = oobUISettingsMenu.CONTROL_TYPES.TILT_AUTO;
            TutorialInfo msgToPlay = introMessage;
            if (ppd) {
                currentControlType = (oobUISettingsMenu.CONTROL_TYPES)ppd.CurrentPlayer.GetControlIndex();
            }
            if (currentControlType == oobUISettingsMenu.CONTROL_TYPES.KEYBOARD) {
                msgToPlay = introMessageKeyboard;
            }
            else if (currentControlType == oobUISettingsMenu.CONTROL_TYPES.CONTROLLER) {
                msgToPlay = introMessageController;
            }

            introShown = true;
            if (msgToPlay) {
                // The message is sent only when one is assigned for the chosen control type.
                msgManager.PauseAndDisplayMsg(msgToPlay, true);
            }
        } else if (gameLogic.currentState < RACESTATE.MAINRACELOOP) { // all the pre-race countdown states
            // Keeps the meter nearly full before the start: with no canister and a value of 40,
            // the meter is raised to 95.
            if (Racer.playerGameData.abilityPoints.numCanisters == 0 &&
                Racer.playerGameData.abilityPoints.currentValue < this.INITIAL_ABILIITY_METER_CHARGE) {
                Racer.playerGameData.abilityPoints.currentValue = this.INITIAL_ABILIITY_METER_CHARGE;
            }
        } else if (gameLogic.currentState == RACESTATE.MAINRACELOOP) {
            // Until the racer has gone through a shortcut portal, the tutorial steers them toward
            // shifting at the rock.
            if (Racer.numberOfShortcutPortalsUsed < 1) {
                // With no canister and a value below 70, the meter is raised to 70 so that driving
                // fast can still fill it; no prompt appears on that frame.
                if (Racer.playerGameData.abilityPoints.numCanisters == 0 &&
                    Racer.playerGameData.abilityPoints.currentValue < MIN_ABILIITY_METER_CHARGE) {
                    Racer.playerGameData.abilityPoints.currentValue = this.MIN_ABILIITY_METER_CHARGE;
                } else if (Racer.playerGameData.abilityPoints.numCanisters == 1) {
                    if (!m_WarpReadyHudText.active) {
                        m_WarpReadyHudText.SetActiveRecursively(true);
                        m_WarpReadyHudText.GetComponent<UIPanel>().StartTransition("Bring In Forward");
                    }
                    // check that rock is facing us.
                    Vector3 dirPlayerToRock = shortcutRockGo.transform.position - Camera.mainCamera.transform.position;
                    dirPlayerToRock.Normalize();
                    // A dot product above 0.4 means the rock lies within about 66 degrees of the
                    // camera's forward direction; the rock must also be rendered and within range.
                    if (IsRockVisible() &&
                        Vector3.Dot(Camera.mainCamera.transform.forward, dirPlayerToRock) > 0.4f &&
                        Vector3.Distance(shortcutRockGo.transform.position, Racer.Position) <= MAX_DIST_TO_ROCK_FOR_PRESS_G) {
                        // Recording that the prompt was shown allows "try again" to appear later
                        // if the canister is spent without a portal being used.
                        activateAbilityShown = true;
                        oobUISettingsMenu.CONTROL_TYPES currentControlType = oobUISettingsMenu.CONTROL_TYPES.TILT_AUTO;
                        if (ppd) {
                            currentControlType = (oobUISettingsMenu.CONTROL_TYPES)ppd.CurrentPlayer.GetControlIndex();
                        }
                        if (currentControlType == oobUISettingsMenu.CONTROL_TYPES.KEYBOARD) {
                            messageBox.Display("tutorial keyboard to phase shift",
                                               SECONDS_TO_SHOW_PRESS_G,
                                               SECONDS_BEFORE_MESSAGE_REPEATS);

                        } else if (currentControlType == oobUISettingsMenu.CONTROL_TYPES.CONTROLLER) {
                            messageBox.Display("tutorial controller to phase shift",
                                               SECONDS_TO_SHOW_PRESS_G,
                                               SECONDS_BEFORE_MESSAGE_REPEATS);

                        } else {
                            messageBox.Display("tutorial tap icon to phase shift",
                                               SECONDS_TO_SHOW_PRESS_G,
                                               SECONDS_BEFORE_MESSAGE_REPEATS);
                        }
                        hasMsgOnTrigger = true;
                    }
                } else if (activateAbilityShown &&
                           Racer.playerGameData.abilityPoints.numCanisters == 0 &&
                           !Racer.playerGameData.isOutOfBounds) {
                    messageBox.Display("tutorial try again",
                                       SECONDS_TO_SHOW_TRY_AGAIN,
                                       SECONDS_BEFORE_MESSAGE_REPEATS);
                    hasMsgOnTrigger = true;
                }
            } else {
                // Once at least one portal has been used, the racer is told to keep going on every
                // main-loop frame.
                if (!droveThroughPortal) {
                    droveThroughPortal = true;
                }
                messageBox.Display("tutorial keep going to finish",
                                   SECONDS_TO_SHOW_KEEP_GOING,
                                   SECONDS_BEFORE_MESSAGE_REPEATS);
                hasMsgOnTrigger = true;
            }
        }

        if (!hasMsgOnTrigger) {
            messageBox.Hide();
        }

        // Whatever the race state, the warp-ready bubble is dismissed once the canister is gone,
        // meaning the player has shifted.
        if (m_WarpReadyHudText.active && Racer.playerGameData.abilityPoints.numCanisters == 0) {
            // dismiss Warp Ready message if we've shifted.
            m_WarpReadyHudText.GetComponent<UIPanel>().StartTransition("Dismiss Forward");
            m_WarpReadyHudText.GetComponent<UIPanel>().AddTempTransitionDelegate(DeactivatePanelDelegate);
        }
    }

    protected bool IsRockVisible() {
        // We used to do a test where we instantiated a detector, had it drive towards
        // the rock and warp wall and then stop when the rock and wall were visible.
        // Since the rock and its visible children should have renderers and should
        // be entirely world facing the camera, the code will be much more performant
        // and basically do the same thing.
        foreach( Transform t in shortcutRockGo.transform ) {
            // Renderer.isVisible is true when any camera renders the object, not only the main
            // camera.
            if( t.renderer != null && t.renderer.isVisible ) {
                return true;
            }
        }
        return false;
    }

    private void DeactivatePanelDelegate(UIPanelBase panel, EZTransition trans) {
        // Registered as a temporary transition delegate, so it deactivates the panel and all its
        // children only after the dismiss transition ends.
        panel.gameObject.SetActiveRecursively(false);
    }

    // This message is specifically triggered from TutorialManager to allow the tutorial replay to
    // function properly.
    void OnTutorialRestart() {
        // Hides the race HUD elements again, so the countdown branch can bring them back on
        // replay.
        oobUIHUD hud = GameObject.Find("oobUIHUD").GetComponent<oobUIHUD>();
        if (hud) {
            hud.ShowAbilityMeter(false);
            hud.ShowPowerUpButton(false);
            hud.HideMobileControls(true);
        }

        ResetVariables();

        // The bubbles are switched off at once and their animations stopped, so no pending dismiss
        // transition can act on them after the reset.
        m_WarpMeterHudText.SetActiveRecursively(false);
        EZAnimator.instance.Stop(m_WarpMeterHudText);
        m_WarpReadyHudText.SetActiveRecursively(false);
        EZAnimator.instance.Stop(m_WarpReadyHudText);
        if (messageBox != null) {
            messageBox.Hide();
        }
    }

    private void AttachUIElementToBottomPanel(GameObject objectToAttach,
                                              Vector3? newScreenPos = null) {
        // Reparents the element under the HUD's bottom panel, aligns it vertically to that panel,
        // applies the optional new screen position, and repositions it; if the panel is missing,
        // it only logs an error.
        GameObject parent = GameObject.Find("oobUIHUD/BottomPanel");
        if (parent) {
            objectToAttach.transform.parent = parent.transform;
            EZScreenPlacement screenPlacement = objectToAttach.GetComponent<EZScreenPlacement>();
            screenPlacement.ChangeParenting(
                screenPlacement.relativeTo.horizontal,
                EZScreenPlacement.VERTICAL_ALIGN.OBJECT);
            screenPlacement.relativeObject = parent.transform;
            if (newScreenPos != null) {
                screenPlacement.screenPos = (Vector3)newScreenPos;
            }
            screenPlacement.PositionOnScreenRecursively();
        } else {
            Debug.LogError("Could not find 'oobUIHUD/BottomPanel' for " + objectToAttach.name + " to attach to!");
        }
    }

    private void OnScreenResize() {
        // A bring-in transition that is running is stopped before repositioning and started again
        // afterwards, so it animates toward the position for the new screen size.
        bool inTransition = m_WarpMeterHudText.GetComponent<UIPanel>().GetTransition("Bring In Forward").IsRunningAtAll();
        if (inTransition) {
            EZAnimator.instance.Stop(m_WarpMeterHudText);
        }
        m_WarpMeterHudText.GetComponent<EZScreenPlacement>().PositionOnScreenRecursively();
        if (inTransition) {
            m_WarpMeterHudText.GetComponent<UIPanel>().StartTransition("Bring In Forward");
        }
        inTransition = m_WarpReadyHudText.GetComponent<UIPanel>().GetTransition("Bring In Forward").IsRunningAtAll();
        if (inTransition) {
            EZAnimator.instance.Stop(m_WarpReadyHudText);
        }
        m_WarpReadyHudText.GetComponent<EZScreenPlacement>().PositionOnScreenRecursively();
        if (inTransition) {
            m_WarpReadyHudText.GetComponent<UIPanel>().StartTransition("Bring In Forward");
        }
    }

    void KillInRaceHudBubbles() {
        // Uses the same dismiss-then-deactivate sequence as Start, so both bubbles leave the
        // screen when the race ends.
        m_WarpReadyHudText.GetComponent<UIPanel>().StartTransition("Dismiss Forward");
        m_WarpReadyHudText.GetComponent<UIPanel>().AddTempTransitionDelegate(DeactivatePanelDelegate);
        m_WarpMeterHudText.GetComponent<UIPanel>().StartTransition("Dismiss Forward");
        m_WarpMeterHudText.GetComponent<UIPanel>().AddTempTransitionDelegate(DeactivatePanelDelegate);
    }

    void OnRaceOver() {
        KillInRaceHudBubbles();
    }

    private void OnControlsChanged() {
        TutorialHudArrowData arrowData = gameObject.GetComponent<TutorialHudArrowData>();
        if (arrowData != null) {
            bool configured = false;
            // Only mobile players with profile data get the non-wheel tilt layout; tilt auto and
            // tilt manual use the same data.
            if (ppd && PlayerProfileData.mobile) {
                switch ((oobUISettingsMenu.CONTROL_TYPES)ppd.CurrentPlayer.GetControlIndex()) {
                    case oobUISettingsMenu.CONTROL_TYPES.TILT_AUTO:
                        ConfigureHudBubbleBox(
                            m_WarpMeterHudText,
                            arrowData.psMeterFillHudText,
                            arrowData.psMeterFillHudTextArrow,
                            arrowData.psMeterFillHudTextArrow_rot,
                            arrowData.psMeterFillHudTextArrow_scale);
                        ConfigureHudBubbleBox(
                            m_WarpReadyHudText,
                            arrowData.warpReadyHudText,
                            arrowData.warpReadyHudTextArrow,
                            arrowData.warpReadyHudTextArrow_rot,
                            arrowData.warpReadyHudTextArrow_scale);
                        configured = true;
                        break;
                    case oobUISettingsMenu.CONTROL_TYPES.TILT_MANUAL:
                        ConfigureHudBubbleBox(
                            m_WarpMeterHudText,
                            arrowData.psMeterFillHudText,
                            arrowData.psMeterFillHudTextArrow,
                            arrowData.psMeterFillHudTextArrow_rot,
                            arrowData.psMeterFillHudTextArrow_scale);
                        ConfigureHudBubbleBox(
                            m_WarpReadyHudText,
                            arrowData.warpReadyHudText,
                            arrowData.warpReadyHudTextArrow,
                            arrowData.warpReadyHudTextArrow_rot,
                            arrowData.warpReadyHudTextArrow_scale);
                        configured = true;
                        break;
                    case oobUISettingsMenu.CONTROL_TYPES.STEER_AUTO:
                        ConfigureHudBubbleBox(
                            m_WarpMeterHudText,
                            arrowData.psMeterFillHudText_wheel,
                            arrowData.psMeterFillHudTextArrow_wheel,
                            arrowData.psMeterFillHudTextArrow_wheel_rot,
                            arrowData.psMeterFillHudTextArrow_wheel_scale);
                        ConfigureHudBubbleBox(
                            m_WarpReadyHudText,
                            arrowData.warpReadyHudText_wheel,
                            arrowData.warpReadyHudTextArrow_wheel,
                            arrowData.warpReadyHudTextArrow_wheel_rot,
                            arrowData.warpReadyHudTextArrow_wheel_scale);
                        configured = true;
                        break;
                }
            }
            // Desktop players, missing profile data and any mobile control type not listed above
            // all fall back to the wheel layout.
            if (!configured) {
                ConfigureHudBubbleBox(
                    m_WarpMeterHudText,
                    arrowData.psMeterFillHudText_wheel,
                    arrowData.psMeterFillHudTextArrow_wheel,
                    arrowData.psMeterFillHudTextArrow_wheel_rot,
                    arrowData.psMeterFillHudTextArrow_wheel_scale);
                ConfigureHudBubbleBox(
                    m_WarpReadyHudText,
                    arrowData.warpReadyHudText_wheel,
                    arrowData.warpReadyHudTextArrow_wheel,
                    arrowData.warpReadyHudTextArrow_wheel_rot,
                    arrowData.warpReadyHudTextArrow_wheel_scale);
            }
        }
    }

    void ConfigureHudBubbleBox(
        GameObject hudBubble,
        Vector3 newBubblePos,
        Vector3 newArrowPos,
        float arrowRot,
        float arrowScale) {
        EZScreenPlacement ezsp = hudBubble.GetComponent<EZScreenPlacement>();
        // The bubble's screen position is replaced outright by the new value and then applied to
        // it and its children.
        Vector3 newPos = ezsp.screenPos;
        newPos = newBubblePos;
        ezsp.screenPos = newPos;
        ezsp.PositionOnScreenRecursively();

        // Looks for a direct child named "Arrow" and places it the same way as the bubble.
        GameObject arrowObj = hudBubble.transform.FindChild("Arrow").gameObject;
        if (arrowObj) {
            EZScreenPlacement arrowEzsp = arrowObj.GetComponent<EZScreenPlacement>();
            Vector3 arrowNewPos = arrowEzsp.screenPos;
            arrowNewPos = newArrowPos;
            arrowEzsp.screenPos = arrowNewPos;
            arrowEzsp.PositionOnScreenRecursively();

            // Only the x scale changes and y and z are kept, so an arrowScale of -1 would mirror
            // the arrow horizontally.
            arrowNewPos = arrowObj.transform.localScale;
            arrowNewPos.x = arrowScale;
            arrowObj.transform.localScale = arrowNewPos;

            // Only the z Euler angle is set, which rotates the arrow within the screen plane while
            // leaving its other rotation angles as they were.
            arrowNewPos = arrowObj.transform.localEulerAngles;
            arrowNewPos.z = arrowRot;
            arrowObj.transform.localEulerAngles = arrowNewPos;
        }
    }

}
