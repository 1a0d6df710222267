/*
 * Runs the weapon tutorial track as a frame-driven state machine over five sections (rocket, time
 * bomb, flames, rail gun and warp gun), tracked by the fields loop and stage. Start finds the
 * section portals and pickup groups and enables only section 00. Update then waits for the player
 * to portal in, shows the section's message, and waits for a power-up hit, or on the flames
 * section for a deployed flamethrower; it then swaps that section's portal to its second exit and
 * enables the next section. Once loop reaches END, the last portal becomes the final checkpoint.
 * LateUpdate picks the message-box hint, and OnTutorialRestart puts every portal, pickup and
 * checkpoint back through ResetVariables.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TutorialUpgradePickup : MonoBehaviour
{
    /// <summary>
    /// Sections in play order. The integer values build the two-digit scene object names, so ROCKET
    /// is section_00 and WARPGUN is section_04. END is one past the last section and marks that
    /// every section is done.
    /// </summary>
    enum eSection
    {
        ROCKET = 0,
        TIMEBOMB,
        FLAMES,
        RAILGUN,
        WARPGUN,

        END
    }

    const int NUM_LOOPS = 5;
    /// <summary>
    /// FIRST_LOOP and LAST_LOOP bound every loop over sections, inclusive at both ends.
    /// </summary>
    const eSection FIRST_LOOP = eSection.ROCKET;
    const eSection LAST_LOOP = eSection.WARPGUN;

    /// <summary>
    /// Found in Awake: RaceLogic on this same object, and the tutorial manager and profile data by
    /// scene object name. msgManager and ppd stay null if those objects are missing.
    /// </summary>
    RaceLogic gameLogic = null;
    TutorialManager msgManager = null;
    PlayerProfileData ppd = null;

    /// <summary>
    /// Per-section messages chosen by ShowMessage; the ROCKET section gets none of them.
    /// </summary>
    public TutorialInfo msgPowerUpRailgun=null;
    public TutorialInfo msgPowerUpFlame=null;
    public TutorialInfo msgPowerUpBomb=null;
    public TutorialInfo msgPowerUpMissile=null;
    public TutorialInfo msgPowerUpPortal=null;

    /// <summary>
    /// DisplayIntroMessage picks one of the first three by control type, and msgIntro2 follows it.
    /// If msgIntro2 is null it is skipped, and the HUD waits only for the first.
    /// </summary>
    public TutorialInfo msgIntro = null;
    public TutorialInfo msgIntroKeyboard = null;
    public TutorialInfo msgIntroController = null;
    public TutorialInfo msgIntro2 = null;

    public TutorialInfo msgEnd = null;

    /// <summary>
    /// Set once the current section's message has gone out, so ShowMessage sends it at most once
    /// per section; cleared when a section is passed.
    /// </summary>
    bool msgShown = false;
    /// <summary>
    /// Step within the current section: 0 waits for a portal jump, 1 waits 0.8 seconds, 2 waits for
    /// the section's goal, and 3 waits 2 seconds before going back to 0.
    /// </summary>
    int stage = 0;

    bool introMsgShown = false;
    bool introMsg2Shown = false;

    /// <summary>
    /// Seconds counted in stages 1 and 3; zeroed on every stage change.
    /// </summary>
    float timer = 0f;

    /// <summary>
    /// The time bomb, warp and keep-going durations and the repeat delay are passed to
    /// messageBox.Display in LateUpdate.
    /// </summary>
    public float SECONDS_TO_SHOW_SPACEBAR_TO_FIRE = 3f;
    public float SECONDS_TO_SHOW_TRY_AGAIN = 3f;
    public float SECONDS_TO_SHOW_WARP_TO_NEXT_AREA = 3f;
    public float SECONDS_TO_SHOW_KEEP_GOING = 3f;
    public float SECONDS_TO_SHOW_TIME_BOMB_ATTACH = 3f;
    public float SECONDS_BEFORE_MESSAGE_REPEATS = 10f;

    /// <summary>
    /// Flames-section progress. The first flag is set when the flamethrower is seen in the power-up
    /// slot; the second is set when the slot later reads empty, which counts as deployed.
    /// </summary>
    bool bPickedUpFlameThrower = false;
    bool bDeployedFlameThrower = false;

    /// <summary>
    /// Current section. It advances by one, clamped to END, each time a section's goal is met.
    /// </summary>
    eSection loop;

    /// <summary>
    /// Found by name in Start. Portals 0 to 4 belong to sections ROCKET to WARPGUN, and portal 5
    /// also carries the RaceCheckpoint that is turned into the finish.
    /// </summary>
    GameObject finishLineObj;
    GameObject portalObj_0_loop;
    GameObject portalObj_1_loop;
    GameObject portalObj_2_loop;
    GameObject portalObj_3_loop;
    GameObject portalObj_4_loop;
    GameObject portalObj_5_loop;

    /// <summary>
    /// Weapon hint bubble shown while the player holds a power-up. Its placement comes from
    /// OnControlsChanged and its text from Update.
    /// </summary>
    public GameObject m_WeaponHudText;
    public SpriteText m_WeaponName;
    public SpriteText m_WeaponHudActivateText;
    public Vector2 m_RocketHudPosition;
    public Vector2 m_TimeBombHudPosition;
    public Vector2 m_FlamesHudPosition;
    public Vector2 m_RailGunHudPosition;
    public Vector2 m_WarpGunHudPosition;

    /// <summary>
    /// Player racer, taken from racerListData[0] in Update and retried each frame until it is set.
    /// </summary>
    Racer myRacer = null;
    oobUITutorialMessageBox messageBox;
    /// <summary>
    /// The player's power-up hit count saved when the section message is shown; a higher live count
    /// means a hit in this section.
    /// </summary>
    int pUpHitCount = 0;
    bool bDragSetup = false;
    bool hudShown = false;
    /// <summary>
    /// The index the portal 5 checkpoint had at Start, restored by ResetVariables after
    /// EnableFinalCheckpoint has changed the checkpoint.
    /// </summary>
    int originalFinalCheckpointIndex = 0;
    /// <summary>
    /// showGO stays true until the first race-loop frame, where the skip prompt is shown; each
    /// later race-loop frame hides it.
    /// </summary>
    bool showGO = true;
    float showGoTimer = 0.0f;

    /// <summary>
    /// Returns the tutorial to its start state for a restart: ROCKET and stage 0, every portal on
    /// its first exit, only section 00's pickups and popups enabled, weapon hint and finish line
    /// hidden, and portal 5 no longer final with its saved index back. It needs Start to have run
    /// first, since it uses the portals and originalFinalCheckpointIndex found there. myRacer is
    /// kept, but bDragSetup is cleared, so Update applies the follower drag again.
    /// </summary>
    void ResetVariables()
    {
        msgShown = false;
        stage = 0;
        loop = eSection.ROCKET;
        timer = 0f;
        pUpHitCount = 0;

        introMsgShown = false;
        introMsg2Shown = false;

        bPickedUpFlameThrower = false;
        bDeployedFlameThrower = false;
        bDragSetup = false;

        SwapPortalExitToOrginal(portalObj_0_loop);
        SwapPortalExitToOrginal(portalObj_1_loop);
        SwapPortalExitToOrginal(portalObj_2_loop);
        SwapPortalExitToOrginal(portalObj_3_loop);
        SwapPortalExitToOrginal(portalObj_4_loop);
        SwapPortalExitToOrginal(portalObj_5_loop);

        // D2 pads to two digits, so i = 3 gives section_03 and energyPickup_03; only i == 0 is
        // switched on.
        for (int i = (int)FIRST_LOOP; i <= (int)LAST_LOOP; ++i)
        {
            EnableDisablePowerupsForSection("section_" + i.ToString("D2"), i == (int)FIRST_LOOP);
            EnableDisableBalloonPopupsForSection("energyPickup_" + i.ToString("D2"), i == (int)FIRST_LOOP);

        }

        m_WeaponHudText.SetActiveRecursively(false);
        hudShown = false;

        if ( finishLineObj )
        {
            finishLineObj.renderer.enabled = false;
        }

        RaceCheckpoint rc = portalObj_5_loop.GetComponent<RaceCheckpoint>();
        rc.finalCheckpoint = false;
        rc.index = originalFinalCheckpointIndex;

        showGO = true;
        showGoTimer = 0.0f;
    }

    /// <summary>
    /// Language-specific pickup material loaded in Awake and copied onto in-world pickup effects by
    /// TranslateInWorldTextures.
    /// </summary>
    Material inWorldPickUpMaterial;

    /// <summary>
    /// Builds the material path from a fixed root and a language suffix; for example, GERMAN loads
    /// particlemat_EnergyPickups_German. Both Spanish codes share one suffix. English, or any
    /// language not listed, keeps the empty suffix and loads the root material itself.
    /// </summary>
    void SetInWorldMaterialsBasedOnLanguage()
    {
        string materialRootName = @"Particles/UI/particlemat_EnergyPickups";

        string materialPostFix = String.Empty;

        switch ( Language.CurrentLanguage() )
        {
            case LanguageCode.SPANISH_SPAIN:
            case LanguageCode.SPANISH_AMERICA:
                {
                    materialPostFix = "_Spanish";
                }
                break;

            case LanguageCode.GERMAN:
                {
                    materialPostFix = "_German";
                }
                break;

            case LanguageCode.ITALIAN:
                {
                    materialPostFix = "_Italian";
                }
                break;

            case LanguageCode.PORTUGUESE_BRAZIL:
                {
                    materialPostFix = "_Portuguese";
                }
                break;

            case LanguageCode.FRENCH:
                {
                    materialPostFix = "_French";
                }
                break;
        }

        // Loaded through SystemAssets; TranslateInWorldTextures checks the result for null before
        // using it.
        inWorldPickUpMaterial = (Material)SystemAssets.Load(materialRootName + materialPostFix);
    }

    /// <summary>
    /// Caches scene services and sets the start state, but does not touch the section objects,
    /// which Start finds and configures. The message box is loaded and hidden here so LateUpdate
    /// has one from the first frame.
    /// </summary>
    void Awake()
    {
        GameObject msgObj = GameObject.Find("msgManager");
        if (msgObj)
            msgManager = msgObj.GetComponent<TutorialManager>();

        GameObject obj = GameObject.Find("PlayerProfileData");
        if (obj)
        {
            ppd = obj.GetComponent<PlayerProfileData>();
        }

        gameLogic = gameObject.GetComponent<RaceLogic>();

        msgShown = false;
        stage = 0;
        loop = eSection.ROCKET;

        timer = 0f;
        pUpHitCount = 0;

        introMsgShown = false;
        introMsg2Shown = false;

        messageBox = oobUITutorialMessageBox.Load();
        messageBox.Hide();


        SetInWorldMaterialsBasedOnLanguage();
    }

    /// <summary>
    /// Seeds each section's pickups with a fixed loadedRoll, finds the six portals, and enables
    /// only section 00. It then hides the finish line, saves portal 5's checkpoint index, and
    /// anchors the weapon hint to the HUD's power-up panel before applying the control-dependent
    /// layout.
    /// </summary>
    void Start()
    {
        // The sections are listed out of order, but each gets its own value; ChangeLoadedRoll sets
        // it on the RacePickup under every child of the named group.
        ChangeLoadedRoll("section_03", 19);
        ChangeLoadedRoll("section_02", 39);
        ChangeLoadedRoll("section_01", 59);
        ChangeLoadedRoll("section_00", 79);
        ChangeLoadedRoll("section_04", 99);

        bPickedUpFlameThrower = false;
        bDeployedFlameThrower = false;

        portalObj_0_loop = GameObject.Find("portal_0_loop");
        portalObj_1_loop = GameObject.Find("portal_1_loop");
        portalObj_2_loop = GameObject.Find("portal_2_loop");
        portalObj_3_loop = GameObject.Find("portal_3_loop");
        portalObj_4_loop = GameObject.Find("portal_4_loop");
        portalObj_5_loop = GameObject.Find("portal_5_loop");

        for (int i = (int)FIRST_LOOP; i <= (int)LAST_LOOP; ++i)
        {
            EnableDisablePowerupsForSection("section_" + i.ToString("D2"), i == (int)FIRST_LOOP);
            EnableDisableBalloonPopupsForSection("energyPickup_" + i.ToString("D2"), i == (int)FIRST_LOOP);
        }

        finishLineObj = GameObject.Find("Popup Fx/fx_finish");
        if (finishLineObj)
        {
            finishLineObj.renderer.enabled = false;
        }

        // Saved before anything changes it, so ResetVariables can restore it.
        RaceCheckpoint rc = portalObj_5_loop.GetComponent<RaceCheckpoint>();
        originalFinalCheckpointIndex = rc.index;

        m_WeaponHudText.SetActiveRecursively(false);

        oobUIHUD src = GameObject.Find("oobUIHUD").GetComponent<oobUIHUD>();
        if (src)
        {
            // The race UI starts hidden; DisplayHud turns the power-up and pause buttons and
            // mobile controls back on after the intro messages.
            src.HideRaceUI();
            Transform powerUpPanel = src.transform.Find("oobUIPowerUpPanel");

            // Set "m_WeaponHudText" alignment to be relative to this powerup panel.
            if (powerUpPanel)
            {
                EZScreenPlacement placement = m_WeaponHudText.GetComponent<EZScreenPlacement>();
                if (placement )
                {
                    placement.relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.OBJECT;
                    placement.relativeTo.vertical = EZScreenPlacement.VERTICAL_ALIGN.OBJECT;
                    placement.relativeObject = powerUpPanel;
                }
            }
        }

        // Run once here to place the bubble and arrow for the current controls.
        OnControlsChanged();
    }

    /// <summary>
    /// Gives every renderer under each in-world pickup effect, inactive ones included, a
    /// one-element materials array holding a new copy of inWorldPickUpMaterial, so each renderer
    /// owns its own instance. Does nothing when the effect list or the loaded material is null.
    /// </summary>
    void TranslateInWorldTextures()
    {
        FxManager fxm = FxManager.GetInstance();

        List<GameObject> particlesInWorld = fxm.GetPickUpInWorldEffect();

        if (particlesInWorld != null && inWorldPickUpMaterial != null)
        {
            foreach ( GameObject go in particlesInWorld )
            {
                foreach ( Renderer index in go.GetComponentsInChildren<Renderer>(  true ) )
                {
                    if (index.materials != null)
                    {
                        Material[] materials = new Material[1];
                        materials[0] = new Material(inWorldPickUpMaterial);
                        index.materials = materials;
                    }
                }
            }
        }
    }

    void AllParticlesFound()
    {
        //We need to translate the powerup frames
        if ( Language.CurrentLanguage() != LanguageCode.ENGLISH )
        {
            // English keeps the effects' existing materials; every other language gets the loaded
            // replacement.
            TranslateInWorldTextures();
        }
    }

    /// <summary>
    /// Shows the first intro once, in the main race loop. With no profile data the tilt default
    /// leaves msgIntro, while keyboard and controller players get their own versions. introMsgShown
    /// is set even when the chosen message is null, so a missing message is skipped rather than
    /// retried each frame.
    /// </summary>
    void DisplayIntroMessage()
    {
        if (introMsgShown)
            return;

        if (gameLogic.currentState != RACESTATE.MAINRACELOOP)
            return;

        oobUISettingsMenu.CONTROL_TYPES controlStyle = oobUISettingsMenu.CONTROL_TYPES.TILT_AUTO;

        TutorialInfo msg = msgIntro;
        if (ppd)
        {
            controlStyle = (oobUISettingsMenu.CONTROL_TYPES)ppd.CurrentPlayer.GetControlIndex();
        }

        if (controlStyle == oobUISettingsMenu.CONTROL_TYPES.KEYBOARD)
            msg = msgIntroKeyboard;
        else if (controlStyle == oobUISettingsMenu.CONTROL_TYPES.CONTROLLER)
            msg = msgIntroController;

        introMsgShown = true;
        if (msg)
            msgManager.PauseAndDisplayMsg(msg, true);
    }

    /// <summary>
    /// Shows the second intro once, only after the first is marked shown and only while the
    /// tutorial manager's printMsg is false.
    /// </summary>
    void DisplayIntroMessage2()
    {
        if (msgIntro2 == null)
            return;

        if (introMsg2Shown)
            return;

        if (introMsgShown == false)
            return;

        if (msgManager.printMsg == true)
            return;

        if (gameLogic.currentState != RACESTATE.MAINRACELOOP)
            return;

        introMsg2Shown = true;
        msgManager.PauseAndDisplayMsg(msgIntro2, true);
    }

    /// <summary>
    /// Turns on the power-up and pause buttons and mobile controls once, after the intro messages
    /// and once printMsg is false. hudShown stops it repeating until ResetVariables clears it.
    /// </summary>
    void DisplayHud()
    {
        if (!introMsgShown)
            return;

        if (msgIntro2 != null && introMsg2Shown == false)
            return;

        if (msgManager.printMsg == true)
            return;

        if (hudShown == true)
            return;

        hudShown = true;

        // show the controls
        oobUIHUD hud = GameObject.Find("oobUIHUD").GetComponent<oobUIHUD>();
        if (hud)
        {
            hud.ShowAbilityMeter(false);
            hud.ShowPowerUpButton(true);
            hud.ShowPauseButton(true);
            hud.HideMobileControls(false);
        }
    }

    /// <summary>
    /// Sets loadedRoll on the first RacePickup found under each direct child of the named group.
    /// The group must exist, and each child must have a RacePickup somewhere beneath it.
    /// </summary>
    void ChangeLoadedRoll(string parentName, int rollNumber)
    {
        GameObject pickUp = GameObject.Find(parentName);
        
        for (int i = 0; i < pickUp.transform.childCount; ++i )
        {
            Transform child = pickUp.transform.GetChild(i);
            if (child)
            {
                RacePickup rp = child.GetComponentInChildren<RacePickup>();
                rp.loadedRoll = rollNumber;
            }
        }
    }

    /// <summary>
    /// Switches the ParticleRenderer on each direct child of the named energyPickup group; children
    /// without one are skipped.
    /// </summary>
    void EnableDisableBalloonPopupsForSection( string parentName, bool active )
    {
        GameObject pickUp = GameObject.Find(parentName);

        for (int i = 0; i < pickUp.transform.childCount; ++i)
        {
            Transform child = pickUp.transform.GetChild(i);
            if (child && child.GetComponent<ParticleRenderer>() )
            {
                child.GetComponent<ParticleRenderer>().enabled = active;
            }
        }
    }

    /// <summary>
    /// Calls EnablePickup on the RacePickup of each direct child of the named section group. Unlike
    /// ChangeLoadedRoll, only the child itself is checked, not its descendants.
    /// </summary>
    void EnableDisablePowerupsForSection( string parentName, bool active )
    {
        GameObject pickUp = GameObject.Find(parentName);

        for (int i = 0; i < pickUp.transform.childCount; ++i)
        {
            Transform child = pickUp.transform.GetChild(i);
            RacePickup rp = child.GetComponent<RacePickup>();
            if ( rp )
            {
                rp.EnablePickup(active);
            }
        }
    }

    /// <summary>
    /// Sends the current section's message through the tutorial manager once per section. ROCKET
    /// gets no message: its else branch sets msgShown so nothing is sent, and END takes that same
    /// branch.
    /// </summary>
    void ShowMessage()
    {
        TutorialInfo msg = msgPowerUpRailgun;
        if (loop == eSection.TIMEBOMB)
            msg = msgPowerUpBomb;
        else if (loop == eSection.FLAMES)
            msg = msgPowerUpFlame;
        else if (loop == eSection.RAILGUN)
            msg = msgPowerUpRailgun;
        else if (loop == eSection.WARPGUN)
            msg = msgPowerUpPortal;
        else
            msgShown = true;

        if (msgShown == false)
        {
            msgManager.PauseAndDisplayMsg(msg, true);
            msgShown = true;
        }
    }

    /// <summary>
    /// Needs the portal to carry PortalStaticWeaponTutorial; this moves it to its second exit and
    /// spline, and SwapPortalExitToOrginal moves it back to the first.
    /// </summary>
    void SwapPortalExit(GameObject portal)
    {
        PortalStaticWeaponTutorial targetPortal = portal.GetComponent<PortalStaticWeaponTutorial>();
        targetPortal.SwitchToSecondExitAndSpline();
    }

    void SwapPortalExitToOrginal(GameObject portal)
    {
        PortalStaticWeaponTutorial targetPortal = portal.GetComponent<PortalStaticWeaponTutorial>();
        targetPortal.SwitchToOrginalExitAndSpline();
    }

    /// <summary>
    /// Turns portal 5 into the finish. The first call shows the finish line, lets racer 4 drive
    /// again and launches it at 35 units per second along its forward direction. Every call,
    /// including the per-frame ones from Update, sets each racer's current checkpoint to portal 5's
    /// index.
    /// </summary>
    void EnableFinalCheckpoint()
    {
        RaceCheckpoint rc = portalObj_5_loop.GetComponent<RaceCheckpoint>();

        if (!rc.finalCheckpoint)
        {
            rc.finalCheckpoint = true;

            if (finishLineObj)
            {
                finishLineObj.renderer.enabled = true;
            }

            // Index 4 is the racer SendAIToFinalSection parked at portal 5's exit; this needs at
            // least five racers in the list.
            gameLogic.racerListData[4].racer.inputNotAllowed = false;
            Vector3 fVel = gameLogic.racerListData[4].propVehicle.transform.forward;
            fVel *= 35f;
            gameLogic.racerListData[4].propVehicle.rigidbody.velocity = fVel;
        }

        for (int i = 0; i < gameLogic.numRacers; ++i)
        {
            gameLogic.racerListData[i].currentCheckpoint = rc.index;
        }
    }

    /// <summary>
    /// This is the exact opposite of EnableFinalCheckpoint. When the player is running the 
    /// tutorial stages, any cpu player should stay out of the way.
    /// </summary>
    void SendAIToFinalSection()
    {
        PortalStaticWeaponTutorial targetPortal = portalObj_5_loop.GetComponent<PortalStaticWeaponTutorial>();
        GameObject exitPortal = targetPortal.exitPortal;
        Spline spline = targetPortal.transferSpline;

        // Starts at 1 to skip the player. Racer 4 is placed at portal 5's exit on its transfer
        // spline with lap 3 while the player is put on lap 2, and the other AI drop to lap 1.
        // Every AI has its input locked; racer 4 is released again in EnableFinalCheckpoint.
        for (int i = 1; i < gameLogic.numRacers; ++i)
        {
            // Move AI Racers right in front of the Orange player after the RailGun. 
            // Give them a bit of a head start so they are out of the way.
            GameObject obj = gameLogic.racerListData[i].propVehicle;
            if (i == 4)
            {
                obj.transform.position = exitPortal.transform.position;
                obj.transform.rotation = exitPortal.transform.rotation;
                gameLogic.racerListData[i].racer.raceSpline = spline;
                gameLogic.racerListData[i].lapCounter = 3;
                gameLogic.racerListData[0].lapCounter = 2;
            }
            else
            {
                gameLogic.racerListData[i].lapCounter = 1;
            }
            gameLogic.racerListData[i].racer.inputNotAllowed = true;
        }   
    }

    /// <summary>
    /// Per-frame driver. It returns early until the player racer and its vehicle exist, then
    /// applies follower drag once, runs the intro and HUD steps, handles the skip prompt, advances
    /// the section state machine, and shows or hides the weapon hint.
    /// </summary>
    void Update()
    {
        if (!myRacer)
        {
            myRacer = gameLogic.racerListData[0].racer;
            if (!myRacer)
                return;

            // Set only when myRacer is first found, and not cleared anywhere here.
            myRacer.playerGameData.disablePsCharging = true;
        }

        VehicleInstance vehicleInstance = myRacer.VehicleInstance;
        if (!vehicleInstance)
            return;

        // Runs until racer 1 has a CarSim; racer 1 then gets drag z 1.0 and racer 2 gets 1.2. If
        // racer 1's vehicle is missing, the whole frame is skipped, not just this step.
        if (!bDragSetup)
        {
            if (!gameLogic.racerListData[1].propVehicle)
                return;

            CarSim follow_carSim = gameLogic.racerListData[1].propVehicle.GetComponent<CarSim>();
            if (follow_carSim)
            {
                follow_carSim.carSimTuneValues.dragMultiplier.z = 1.0f;

                follow_carSim = gameLogic.racerListData[2].propVehicle.GetComponent<CarSim>();
                follow_carSim.carSimTuneValues.dragMultiplier.z = 1.2f;

                bDragSetup = true;
            }
        }

        // The last racer's input is locked every frame before the warp gun section; from then on
        // this line no longer locks it.
        int lastIndex = gameLogic.racerListData.Length - 1;
        if (lastIndex >= 0)
        {
            if (loop < eSection.WARPGUN)
                gameLogic.racerListData[lastIndex].racer.inputNotAllowed = true;
        }

        // Order matters: the second intro and the HUD each wait on flags set by the step before
        // them.
        DisplayIntroMessage();
        DisplayIntroMessage2();
        DisplayHud();

        if (gameLogic.currentState == RACESTATE.MAINRACELOOP)
        {
            showGoTimer += Time.deltaTime;

            // Only the first race-loop frame shows the skip prompt; every later race-loop frame
            // calls hide on the panel.
            if (showGO)
            {
                GameObject obj = GameObject.Find("oobUIHUD");

                if (obj)
                {
                    //Show "Touch to Skip"
                    oobUIRaceStartPanel[] startPanel = obj.GetComponentsInChildren<oobUIRaceStartPanel>(true);
                    if (startPanel != null)
                    {
                        startPanel[0].showSkipToGo();
                    }
                }

                showGO = false;
            }
            else
            {
                GameObject obj = GameObject.Find("oobUIHUD");
                if (obj)
                {
                    // Hide "Touch to Skip"
                    oobUIRaceStartPanel[] startPanel = obj.GetComponentsInChildren<oobUIRaceStartPanel>(true);
                    if (startPanel != null)
                    {
                        startPanel[0].hide("Dismiss Forward");
                    }
                }
            }
        }

        switch (stage)
        {
            case 0:
                // Leaves stage 0 after a portal jump that was not a death reset, or at once on the
                // first section, where the player starts without portaling.
                if ((myRacer.playerGameData.justPortaled == true && myRacer.playerGameData.justDeathReset == false) || loop == FIRST_LOOP)
                {
                    stage = 1;
                    timer = 0f;
                }
                break;

            case 1:
                timer += Time.deltaTime;
                // After 0.8 seconds the message goes out and the current hit count becomes the
                // baseline; for example, with 4 hits so far, the section needs the count to reach
                // 5.
                if (timer >= 0.8f)
                {
                    timer = 0f;
                    stage = 2;
                    ShowMessage();
                    pUpHitCount = myRacer.GetComponent<RacerPlayer>().numberOfPowerupHits;
                }
                break;

            case 2:
                // If the live count drops below the baseline, the baseline follows it down so the
                // next hit still shows as a rise. For example, a baseline of 5 and a count reset
                // to 0 gives a baseline of 0, and then a count of 1 passes.
                if (pUpHitCount > myRacer.GetComponent<RacerPlayer>().numberOfPowerupHits)
                {
                    pUpHitCount = myRacer.GetComponent<RacerPlayer>().numberOfPowerupHits;
                }

                //NOTE:  FIRE TRACKS -  This section of code handles the need for FIRE Tracks to be deployed no matter what weapon is needed to complete it.

                if (loop == eSection.FLAMES) //Flame Thrower passes the stage once it has been deployed.
                {
                    //Detect FlameThrower pickup so we know it has been picked up
                    if (vehicleInstance.currentPowerUp == PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER)
                        bPickedUpFlameThrower = true;

                    //Detect the FlameThrower is deployed
                    if (bPickedUpFlameThrower && vehicleInstance.currentPowerUp == PowerUpType.OOB_POWERUPTYPE_NONE)
                        bDeployedFlameThrower = true;
                }

                // Passes the section on a new hit, or on the flames section once the flamethrower
                // was deployed.
                if ((loop == eSection.FLAMES && bDeployedFlameThrower) || pUpHitCount < myRacer.GetComponent<RacerPlayer>().numberOfPowerupHits)
                {
                    //Swap the portals
                    switch (loop)
                    {
                        // Each section swaps its own portal to the second exit, and all but FLAMES
                        // also clear the held power-up. After the rail gun the AI are sent ahead,
                        // and the warp gun also swaps portal 5.
                        case eSection.ROCKET:
                            SwapPortalExit(portalObj_0_loop);
                            RemovePowerup();
                            break;

                        case eSection.TIMEBOMB:
                            SwapPortalExit(portalObj_1_loop);
                            RemovePowerup();
                            break;

                        case eSection.FLAMES:
                            SwapPortalExit(portalObj_2_loop);
                            break;

                        case eSection.RAILGUN:
                            SwapPortalExit(portalObj_3_loop);
                            RemovePowerup();
                            SendAIToFinalSection();
                            break;

                        case eSection.WARPGUN:
                            SwapPortalExit(portalObj_4_loop);
                            SwapPortalExit(portalObj_5_loop);
                            break;
                    }

                    // The finished section's pickups and popups are switched off before loop moves
                    // on.
                    if ( loop <= LAST_LOOP)
                    {
                        EnableDisablePowerupsForSection("section_" + ((int)loop).ToString("D2"), false);
                        EnableDisableBalloonPopupsForSection("energyPickup_" + ((int)loop).ToString("D2"), false);
                    }

                    msgShown = false;

                    stage = 3;
                    // The clamp keeps loop at END once it is reached: WARPGUN (4) + 1 gives END
                    // (5), and END + 1 stays 5.
                    loop = (eSection)(Mathf.Clamp((int)(loop + 1), (int)FIRST_LOOP, (int)eSection.END));

                    //next loop
                    if (loop <= eSection.WARPGUN)
                    {
                        EnableDisablePowerupsForSection("section_" + ((int)loop).ToString("D2"), true);
                        EnableDisableBalloonPopupsForSection("energyPickup_" + ((int)loop).ToString("D2"), true);
                    }
                }

                // Once every section is done, the final checkpoint is applied each frame from
                // stage 2 and stage 3.
                if (loop >= eSection.END)
                {
                    EnableFinalCheckpoint();
                }
                break;

            case 3:
                timer += Time.deltaTime;

                if (loop >= eSection.END)
                {
                    EnableFinalCheckpoint();
                }

                //loop going off to next section
                if (timer >= 2f)
                {
                    // Back to stage 0, which for every section after the first waits for the next
                    // portal jump.
                    timer = 0f;
                    stage = 0;
                }
                break;
        }

        // Shows the weapon hint once per held power-up: it activates only while the hint is hidden
        // and the slot is filled, and the block at the end hides it when the slot empties.
        if (!m_WeaponHudText.active && vehicleInstance.currentPowerUp != PowerUpType.OOB_POWERUPTYPE_NONE)
        {
            Vector2 weaponPosition = Vector2.zero;

            switch (vehicleInstance.currentPowerUp)
            {
                case PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER:
                    m_WeaponName.Text = "Fire Tracks";
                    weaponPosition = m_FlamesHudPosition;
                    break;
                case PowerUpType.OOB_POWERUPTYPE_PORTAL:
                    m_WeaponName.Text = "Warp Gun";
                    weaponPosition = m_WarpGunHudPosition;
                    break;
                case PowerUpType.OOB_POWERUPTYPE_RAILGUN:
                    m_WeaponName.Text = "Rail Gun";
                    weaponPosition = m_RailGunHudPosition;
                    break;
                case PowerUpType.OOB_POWERUPTYPE_ROCKET:
                    m_WeaponName.Text = "Missile";
                    weaponPosition = m_RocketHudPosition;
                    break;
                case PowerUpType.OOB_POWERUPTYPE_TIMEBOMB:
                    {
                        m_WeaponName.Text = "Time Bomb";
                        weaponPosition = m_TimeBombHudPosition;
                    }
                    break;
                default:
                    break;
            }

            if (ppd != null)
            {
                // The activate text is set to a key string by control type, and all three touch
                // types share one key. With no profile data the text is left as it was.
                switch ((oobUISettingsMenu.CONTROL_TYPES)ppd.CurrentPlayer.GetControlIndex())
                {
                    case oobUISettingsMenu.CONTROL_TYPES.TILT_AUTO:
                        m_WeaponHudActivateText.Text = "tutorial_tap_to_fire";
                        break;
                    case oobUISettingsMenu.CONTROL_TYPES.TILT_MANUAL:
                        m_WeaponHudActivateText.Text = "tutorial_tap_to_fire";
                        break;
                        
                    case oobUISettingsMenu.CONTROL_TYPES.STEER_AUTO:
                        m_WeaponHudActivateText.Text = "tutorial_tap_to_fire";
                        break;

                    case oobUISettingsMenu.CONTROL_TYPES.CONTROLLER:
                        m_WeaponHudActivateText.Text = "tutorial_tap_to_fire_controller";
                        break;

                    case oobUISettingsMenu.CONTROL_TYPES.KEYBOARD:
                        m_WeaponHudActivateText.Text = "tutorial_tap_to_fire_keyboard";
                        break;
                }
            }

            m_WeaponHudText.SetActiveRecursively(true);
            OOB.SetCameraToAllChildren(m_WeaponHudText, oobUICamera.Instance.camera);
            m_WeaponHudText.GetComponent<EZScreenPlacement>().PositionOnScreenRecursively();
            m_WeaponHudText.GetComponent<UIPanel>().StartTransition("Bring In Forward");
        }

        if (m_WeaponHudText.active && vehicleInstance.currentPowerUp == PowerUpType.OOB_POWERUPTYPE_NONE)
        {
            m_WeaponHudText.SetActiveRecursively(false);
        }
    }

    /// <summary>
    /// Retracts the weapon on the player's vehicle if it has a VehicleAnimManager, empties the
    /// power-up slot, and clears the power-up panel.
    /// </summary>
    void RemovePowerup()
    {
        GameObject vehicle = myRacer.VehicleInstance.Vehicle;
        VehicleAnimManager vehicleAnim = vehicle.GetComponent<VehicleAnimManager>();

        if (vehicleAnim)
        {
            vehicleAnim.PlayRetractAnimation();
        }


        myRacer.VehicleInstance.currentPowerUp = PowerUpType.OOB_POWERUPTYPE_NONE;
        oobUIPowerUpPanel pup = oobUIPowerUpPanel.GetInstance();
        if (pup)
        {
            pup.ClearPowerUp();
        }
    }

    /// <summary>
    /// Chooses one hint for the message box each frame in priority order and hides the box when
    /// none applies. Nothing is shown outside the main race loop. Next comes a time bomb stuck on a
    /// target during the time bomb section. Then, with an empty slot, it shows keep going after the
    /// last section, or warp on while in stage 0 or 3.
    /// </summary>
    void LateUpdate()
    {
        if (!myRacer)
            return;

        VehicleInstance vehicleInstance = myRacer.VehicleInstance;

        if (!vehicleInstance)
            return;

        bool messageDisplayed = false;

        if (gameLogic.currentState != RACESTATE.MAINRACELOOP)
        { 
            // nothing to show; the message box gets hidden below
        }
        else if (stage == 2 && loop == eSection.TIMEBOMB && DidAnyTimeBombHitTarget(myRacer))
        {
            // Tell the user the target was hit by a time bomb and enable the rest of the Parkville visuals/powerups.
            messageBox.Display("tutorial target hit!", SECONDS_TO_SHOW_TIME_BOMB_ATTACH, SECONDS_BEFORE_MESSAGE_REPEATS);
            messageDisplayed = true;
            // The time bomb section's pickups and popups are switched off here as soon as the bomb
            // sticks, before Update advances the section.
            EnableDisablePowerupsForSection("section_" + ((int)loop).ToString("D2"), false);
            EnableDisableBalloonPopupsForSection("energyPickup_" + ((int)loop).ToString("D2"), false);
        }

        else if (vehicleInstance.currentPowerUp == PowerUpType.OOB_POWERUPTYPE_NONE)
        { 
            if ( loop >= eSection.END )
            {
                messageBox.Display("tutorial keep going to finish", SECONDS_TO_SHOW_KEEP_GOING, SECONDS_BEFORE_MESSAGE_REPEATS);
                messageDisplayed = true;
            }
            else if (stage == 0 || stage == 3)
            {
                if (loop <= eSection.WARPGUN)
                {
                    messageBox.Display("tutorial warp to next area", SECONDS_TO_SHOW_WARP_TO_NEXT_AREA, SECONDS_BEFORE_MESSAGE_REPEATS);
                    messageDisplayed = true;
                }
            }
        }

        if (!messageDisplayed)
            messageBox.Hide();
    }

    void OnTutorialRestart()
    {
        oobUIHUD hud = GameObject.Find("oobUIHUD").GetComponent<oobUIHUD>();
        if (hud)
        {
            hud.ShowAbilityMeter(false);
            hud.ShowPowerUpButton(false);
            // ResetVariables clears hudShown, so DisplayHud shows these controls again once the
            // intro flags allow it.
            hud.HideMobileControls(true);
        }

        ResetVariables();

        if (messageBox)
        {
            messageBox.Hide();
        }
    }

    /// <summary>
    /// Searches the time bombs and determines if one has hit the owner and is attached and moving up and down.
    /// </summary>
    /// <param name="owner">the racer that is wanting to hit this target</param>
    /// <returns>true if the specified racer has a time bomb stuck to it, false otherwise</returns>
    protected bool DidAnyTimeBombHitTarget(Racer owner)
    {
        if (owner == null || owner.VehicleInstance == null || owner.VehicleInstance.Vehicle == null)
            return false;

        CarSim vehicle = owner.VehicleInstance.Vehicle.GetComponent<CarSim>();
        if (vehicle == null)
            return false;

        // Scans every PowerupTimeBomb in the scene on each call. A match is a bomb whose owner is
        // this racer's vehicle object and whose stuckOnTarget is set, so this reports the racer's
        // own bomb sticking to a target.
        PowerupTimeBomb[] prefabs = (PowerupTimeBomb[]) FindObjectsOfType(typeof(PowerupTimeBomb));
        // Find out if it is something I want to attach to.
        foreach (PowerupTimeBomb prefab in prefabs)
        {
            if (prefab.owner == vehicle.gameObject && prefab.stuckOnTarget == true)
            {
                return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// Rebinds the weapon hint and its children to the UI camera found by scene object name.
    /// </summary>
    void OnScreenResize()
    {
        OOB.SetCameraToAllChildren(m_WeaponHudText, GameObject.Find("oobUICamera").camera);
    }

	/// <summary>
	/// Places the weapon hint for the control type, and does nothing without TutorialHudArrowData
	/// on this object. On mobile, the three touch types each use their own bubble and arrow data,
	/// and keyboard or controller leave it unchanged. Off mobile, or without profile data, the
	/// wheel layout is used.
	/// </summary>
	void OnControlsChanged()
	{
		TutorialHudArrowData hudArrowData = gameObject.GetComponent<TutorialHudArrowData>();
		if (hudArrowData != null)
		{
			if (ppd && PlayerProfileData.mobile)
			{
	            switch((oobUISettingsMenu.CONTROL_TYPES)ppd.CurrentPlayer.GetControlIndex())
	            {
	            case oobUISettingsMenu.CONTROL_TYPES.TILT_AUTO:
					ConfigureHudBubbleBox(m_WeaponHudText,hudArrowData.weaponHudText,hudArrowData.weaponHudTextArrow,
						hudArrowData.weaponHudTextArrow_rot,hudArrowData.weaponHudTextArrow_scale);
	                    break;
	            case oobUISettingsMenu.CONTROL_TYPES.TILT_MANUAL:
					ConfigureHudBubbleBox(m_WeaponHudText,hudArrowData.weaponHudText_manual,hudArrowData.weaponHudTextArrow_manual,
						hudArrowData.weaponHudTextArrow_manual_rot,hudArrowData.weaponHudTextArrow_manual_scale);
	                    break;
	            case oobUISettingsMenu.CONTROL_TYPES.STEER_AUTO:
					ConfigureHudBubbleBox(m_WeaponHudText,hudArrowData.weaponHudText_wheel,hudArrowData.weaponHudTextArrow_wheel,
						hudArrowData.weaponHudTextArrow_wheel_rot,hudArrowData.weaponHudTextArrow_wheel_scale);
	                    break;
	            } // end>switch
			}
			else
			{
				ConfigureHudBubbleBox(m_WeaponHudText,hudArrowData.weaponHudText_wheel,hudArrowData.weaponHudTextArrow_wheel,
					hudArrowData.weaponHudTextArrow_wheel_rot,hudArrowData.weaponHudTextArrow_wheel_scale);
			}
		}
	}
	/// <summary>
	/// Moves the bubble to newBubblePos and re-places it. If it has an Arrow child, that arrow is
	/// placed at newArrowPos, its x scale is set to arrowScale (a negative value mirrors it), and
	/// its z rotation is set to arrowRot.
	/// </summary>
	void ConfigureHudBubbleBox(GameObject hudBubble, Vector3 newBubblePos, Vector3 newArrowPos, float arrowRot, float arrowScale)
	{
		EZScreenPlacement placementBubble = hudBubble.GetComponent<EZScreenPlacement>();
		Vector3 screenPos = placementBubble.screenPos;
		screenPos = newBubblePos;
		placementBubble.screenPos = screenPos;
		placementBubble.PositionOnScreenRecursively();

		// pin arrow in right spot
		GameObject textArrow= hudBubble.transform.FindChild("Arrow").gameObject;
		if (textArrow)
		{
			EZScreenPlacement placementArrow = textArrow.GetComponent<EZScreenPlacement>();
			Vector3 arrowScreenPos = placementArrow.screenPos;
			arrowScreenPos = newArrowPos;
			placementArrow.screenPos = arrowScreenPos;
			placementArrow.PositionOnScreenRecursively();
	
			// show correct direction
			Vector3 scale = textArrow.transform.localScale;
			scale.x = arrowScale;
			textArrow.transform.localScale = scale;
			Vector3 arrowRotation = textArrow.transform.localEulerAngles;
			arrowRotation.z = arrowRot;
			textArrow.transform.localEulerAngles = arrowRotation;
		}
	}
}
