/*
 * Drives the locally controlled racer. Each frame it looks up any HUD objects it has not yet
 * found, feeds player input into the vehicle through the platformInput abstraction, keeps a
 * reflection generator on the vehicle that matches the current quality level, and toggles
 * shortcut-portal rock effects when the canister count changes. Airborne play runs through the
 * state machine in UpdateAirborneState, which shows the air-points counter while airborne, judges
 * the landing within a short window, and on a good landing gives a speed boost, a shockwave and a
 * point tally before returning to idle. The state machine and the HUD helpers share abilCounter,
 * landedPanel, isAirPointsShowing and landingTimeStamp. The class also counts per-race powerup
 * hits, reports them to the score bonus panel, picks railgun targets from nearby racers and
 * publishes the next-race vote. Portal effects only update after FindAllShortcutPortals has filled
 * the portal list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RacerPlayer : Racer {

    /// <summary>
    /// Awake ORs this with Debug.isDebugBuild, so once it is true it stays true for the rest of the
    /// session.
    /// </summary>
    public static bool ALLOW_DEBUG_KEYS = false;
    const float timeToDropPowerup = 0.5f;   //The amnount of time the player has to hold the drop key/button before the powerup is dropped.  Otherwise the powerup is launched
    CarSim sim;                             //shortcut to the car sim
    float dropTimer;
    float dropShootDelayTimer;              //the amount of time you must wait after a shot before you can shoot again

    public int numberOfPowerupHits;             //total powerup hits
    /// <summary>
    /// IncreasePowerupHit increments this when powerupLevel is 1, and increments
    /// numberOfPowerupHitsLvl3 when powerupLevel is 2.
    /// </summary>
    public int numberOfPowerupHitsLvl2;         //level 1 powerup hits
    public int numberOfPowerupHitsLvl3;         //level 2 powerup hits
    public int numberOfShortcutPortalsUsed;     //number of shortcut portals used
    public int numberOfPortalPowerupsTaken;     //number of powerup portals touched
    public int numberOfAirPoints;               //number of points earned while in the air
    public int numberOfSkillShotPortalsTaken;   //number of skill shot portals taken
    
    const float TIME_FOR_GOOD_LANDING = 0.2f;       //the amount of time to wait before trying a good landing
    const float TIME_FOR_BAD_LANDING_KILL = 0.2f;   //the amount of time to wait for the kill animation
    /// <summary>
    /// Set on touchdown, again on a good landing, again when the tally starts and again when the
    /// bad-landing wait starts. Each air state measures its own wait against this value.
    /// </summary>
    float landingTimeStamp;                         //the timestamp for the landing state stuff
    const float TIME_WAIT_FOR_GOOD_LANDING_TALLY = 0.25f;   //the amount of time to wait before tallying up points
    const float TIME_FOR_GOOD_LANDING_TALLY = 0.2f;        //the amount of time to tally up points
    public bool forceBadLanding = false;                            //force a bad landing !!!HACK!!!

    /// <summary>
    /// True while the air-points counter has been brought in and not yet dismissed.
    /// WriteAbilityPointString sets it and HideAbilityCounter clears it, so the panel transitions
    /// run once per show or hide.
    /// </summary>
    bool isAirPointsShowing;
    GameObject endRaceLobbyObj;
    GameObject abilCounter;
    GameObject landedPanel;
    GameObject abilCounterTxt;

    public PowerupRailgunTargeting rgTargetIcon = null;
    public RacerPlayerInput platformInput;              //the controll abstraction input
    oobUIScoreBonusManager scoreBonusManager;           //points system gui showing bonus points

    // Dynamic reflectors variables
    GameObject m_reflectionGenerator = null;
    /// <summary>
    /// Static, so one flag is shared by every instance. It is set to true only when a reflection
    /// generator is actually instantiated, and DestroyReflector clears it.
    /// </summary>
    public static bool sm_dynamicReflections = false;
    /// <summary>
    /// -1 never matches a real quality level, so the first UpdateDynamicReflections call always
    /// treats the quality as changed.
    /// </summary>
    int m_lastQualityLevel = -1;

    // Movie mode hide/show coffee can fx management
    int m_numCanisters;
    PortalShortcut[] m_shortcutPortalList = null;    

	/// <summary>
	/// This class always reports itself as local. The IsLocalPlayer guards below therefore pass for
	/// a RacerPlayer.
	/// </summary>
	public override bool IsLocalPlayer()
	{
		return true;
	}

	/// <summary>
	/// The base reset runs first, then every per-race stat counter of this class is zeroed, so a
	/// new race starts from no hits, portals or air points.
	/// </summary>
	public override void Reset()
	{

        base.Reset();

        numberOfPowerupHits = 0;
        numberOfPowerupHitsLvl2 = 0;
        numberOfPowerupHitsLvl3 = 0;
        numberOfShortcutPortalsUsed = 0;
        numberOfPortalPowerupsTaken = 0;
        numberOfAirPoints = 0;
        numberOfSkillShotPortalsTaken = 0;
    }

    /// <summary>
    /// Forwards only when the input is the mobile variant. With keyboard input this call does
    /// nothing.
    /// </summary>
    public void PositionAllMobileButtons()
    {
        if (platformInput is RacerPlayerInput_mobile)
        {
            ((RacerPlayerInput_mobile)platformInput).PositionAllMobileButtons();
        }
    }

    /// <summary>
    /// Like PositionAllMobileButtons, this does nothing unless the input is the mobile variant.
    /// </summary>
    public void RefreshMobileButtons()
    {
        if (platformInput is RacerPlayerInput_mobile)
        {
            ((RacerPlayerInput_mobile)platformInput).RefreshMobileButtons();
        }
    }

    //check for the closest spline to the player
    IEnumerator UpdateToClosestSpline()
    {
        // Runs as a coroutine and repeats every two seconds until it is stopped, each pass
        // choosing the spline whose nearest node is closest to the racer.
        while (true)
        {
            GameObject splineNode = GameObject.Find("RaceSplines");
            if (splineNode)
            {
                // The list is rebuilt on every pass, so splines added or removed under RaceSplines
                // are picked up on the next pass.
                List<Spline> splineList = new List<Spline>(splineNode.transform.GetChildCount());
                for (int i = 0; i < splineNode.transform.GetChildCount(); ++i)
                {
                    Spline tempSpline = splineNode.transform.GetChild(i).GetComponent<Spline>();
                    splineList.Add(tempSpline);
                }

                int closestSplineIdx = 0;
                // -1 marks "no distance recorded yet", so the first node seen always becomes the
                // current best. Distances are never negative, so the marker cannot clash with a
                // real distance.
                float closestDistance = -1.0f;
                for (int i = 0; i < splineList.Count; ++i)
                {
                    for (int j = 0; j < splineList[i].splineNodes.Length; ++j)
                    {
                        // Only node positions are compared, not points between nodes. A spline
                        // with a node 3 units away beats one whose nearest node is 5 units away,
                        // even if the second spline's curve passes closer.
                        float tempDist = Vector3.Distance(Position, splineList[i].splineNodes[j].nodeTransform.position);

                        if (closestDistance == -1.0f)
                        {
                            closestDistance = tempDist;
                            closestSplineIdx = i;
                        }
                        else if (tempDist < closestDistance)
                        {
                            closestDistance = tempDist;
                            closestSplineIdx = i;
                        }
                    }
                }

                // Takes the index of the spline that owns the single nearest node across all
                // splines.
                raceSpline = splineList[closestSplineIdx];
                print("the spline that was closest is :" + splineList[closestSplineIdx]);
            }
            yield return new WaitForSeconds(2.0f);
        }
    }

    /**
    * called when the module is loaded
    */
    protected override void Awake()
    {
        // Debug builds always enable the debug keys. A true value set elsewhere before Awake is
        // kept.
        ALLOW_DEBUG_KEYS |= Debug.isDebugBuild;

        base.Awake();

        // When the profile object exists, the racer's display name and network identity are copied
        // from the primary user and the current network player.
        GameObject go = GameObject.Find("PlayerProfileData");
        if (go)
        {
            PlayerProfileData pf = go.GetComponent<PlayerProfileData>();
            Name = pf.PrimaryUserName;
            networkId.PlatformUid = pf.PrimaryUserId;
            networkId.Guid = Network.player.guid;
        }

        endRaceLobbyObj = GameObject.Find("oobUIEndRaceLobby");
        abilCounter = GameObject.Find("oobUIHUD/AirPanel");
        landedPanel = GameObject.Find("oobUIHUD/AirPanel/LandedPanel");
        abilCounterTxt = GameObject.Find("oobUIHUD/AirPanel/pointOverlay/ability_text");

        // Every child panel under the air panel is dismissed except the air panel itself and the
        // landed panel, so the trick overlays start hidden.
        if (abilCounter)
        {
            UIPanel[] allPanels = abilCounter.GetComponentsInChildren<UIPanel>();
            foreach (UIPanel temp in allPanels)
            {
                if (temp.gameObject != abilCounter && temp.gameObject != landedPanel)
                {
                    temp.StartTransition("Dismiss Back");
                }
            }
        }

        // Input always starts as keyboard input here. The casts elsewhere to the mobile type
        // depend on platformInput being replaced with that type.
        platformInput = new RacerPlayerInput_KeyBoard();
        platformInput.ConfigControls(this);

        // Clears the static reflection flag left by any previous instance. The -1 quality level
        // forces a fresh reflector decision on the first Update.
        sm_dynamicReflections = false;
        m_lastQualityLevel = -1;
    }

    void Start()
    {
        // Seeds the cached canister count so UpdatePortalFx does not react on its first frame to a
        // count that has not changed.
        m_numCanisters = playerGameData.abilityPoints.numCanisters;
    }

    /// <summary>
    /// Find all portals of type shortcut.
    /// </summary>
	public override void FindAllShortcutPortals()
	{
		// Caches every PortalShortcut in the scene and loads its rock effect. Until this runs the
		// list is null and UpdatePortalFx does nothing.
		m_shortcutPortalList = FindObjectsOfType(typeof(PortalShortcut)) as PortalShortcut[];
        for (int i = 0; i < m_shortcutPortalList.Length; i++)
        {
            m_shortcutPortalList[i].LoadPortalRockFx();
        }
	}

    /**
    * called when race code has shut down race state
    */
    void OnRaceCleanup()
    {
        if (abilCounter != null)
        {
            // Dismisses only the root air panel. Its children keep whatever state they were in.
            abilCounter.GetComponent<UIPanel>().StartTransition("Dismiss Back");
        }
    }

    void OnDestroy()
    {
        // Removes the reflector attached to the vehicle and clears the static flag, so a later
        // instance starts with it false.
        DestroyReflector();
    }

    /// <summary>
    /// Dispatches on the concrete input type. Input types other than mobile and keyboard ignore the
    /// button.
    /// </summary>
    public void SetWeaponButtonPosition(UIButton b)
    {
        if (platformInput is RacerPlayerInput_mobile)
        {
            ((RacerPlayerInput_mobile)platformInput).SetWeaponButtonPosition(b);
        }
        else if (platformInput is RacerPlayerInput_KeyBoard)
        {
            ((RacerPlayerInput_KeyBoard)platformInput).SetWeaponButtonPosition(b);
        }
    }

    public void SetAbilityButtonPosition(UIButton b)
    {
        if (platformInput is RacerPlayerInput_mobile)
        {
            ((RacerPlayerInput_mobile)platformInput).SetAbilityButtonPosition(b);
        }
        else if (platformInput is RacerPlayerInput_KeyBoard)
        {
            ((RacerPlayerInput_KeyBoard)platformInput).SetAbilityButtonPosition(b);
        }
    }

    /// <summary>
    /// Both the instance and the shared static flag are reset, so later code sees that no reflector
    /// exists.
    /// </summary>
    private void DestroyReflector()
    {
        if (m_reflectionGenerator != null)
        {
            Destroy(m_reflectionGenerator);
            m_reflectionGenerator = null;
        }
        sm_dynamicReflections = false;
    }
    
    /// <summary>
    /// Called every frame. It creates a reflector when none exists, and rebuilds it whenever the
    /// quality level differs from the one it was made for.
    /// </summary>
    private void UpdateDynamicReflections()
    {
        bool needToCreateReflector = false;
        int qualityLevel = QualitySettings.GetQualityLevel();

        if (m_reflectionGenerator == null)
        {
            needToCreateReflector = true;
        }

        // A quality change always destroys the current reflector first, even when the new level
        // then yields none. Levels 0 and 1 end up with no reflector.
        if (qualityLevel != m_lastQualityLevel) // Delete old reflector if any and create new reflector for new Quality setting if needed.
        {
            DestroyReflector();
            needToCreateReflector = true;
            m_lastQualityLevel = qualityLevel;
        }

        if (needToCreateReflector)
        {
            // Returns without recording failure, so while no reflector exists this check repeats
            // every frame and a reflector can appear once quality becomes sufficient.
            if (!CubemapMaker.IsQualitySufficient()) // Do one last test before we create it
            {
                return;
            }
            // A reflector is only made once this racer has a spawned vehicle to parent it to.
            // Until then the attempt repeats each frame.
            if (this.VehicleInstance && this.VehicleInstance.Vehicle) // We should make sure we don't display others players reflectors
            {
                string reflectorAssetName = null;
                // Only quality levels 4, 3 and 2 map to a prefab. Any other level leaves the name
                // null and no reflector is made.
                switch (qualityLevel)
                {
                    case 4: reflectorAssetName = "GFX/CubeReflector1Highest"; break;
                    case 3: reflectorAssetName = "GFX/CubeReflector2High"; break;
                    case 2: reflectorAssetName = "GFX/CubeReflector3Normal"; break;
                }
                if (reflectorAssetName != null)
                {
                    GameObject reflectorPrefab = (GameObject)SystemAssets.Load(reflectorAssetName);
                    if (reflectorPrefab != (GameObject)null)
                    {
                        m_reflectionGenerator = Instantiate(reflectorPrefab, Vector3.zero, Quaternion.identity) as GameObject;
                        if (m_reflectionGenerator != null)
                        {
                            // Parented to the vehicle at 2 units above its origin, so it follows
                            // the car and is destroyed along with it.
                            m_reflectionGenerator.transform.parent = this.VehicleInstance.Vehicle.transform;
                            m_reflectionGenerator.transform.localPosition = new Vector3(0f, 2.0f, 0f);
                            sm_dynamicReflections = true;
                        }
                    }
                }
            }
        }
    }

    /**
	 * Main game loop
	 */
    protected override void Update()
    {
        // HUD objects may not exist when Awake runs, so each missing reference is searched for
        // again every frame until it is found.
        if (endRaceLobbyObj == null && NetworkManager.IsConnected())
        {
            endRaceLobbyObj = GameObject.Find("oobUIEndRaceLobby");
        }

        if (abilCounter == null)
        {
            abilCounter = GameObject.Find("oobUIHUD/AirPanel");

            // When the air panel is found late, it gets the same child-panel dismissal that Awake
            // does, so its overlays start hidden.
            if (((object)this is RacerPlayer) && abilCounter)
            {
                UIPanel[] allPanels = abilCounter.GetComponentsInChildren<UIPanel>();
                foreach (UIPanel temp in allPanels)
                {
                    if (temp.gameObject != abilCounter && temp.gameObject != landedPanel)
                    {
                        temp.StartTransition("Dismiss Back");
                    }
                }
            }
        }

        if (abilCounterTxt == null)
        {
            abilCounterTxt = GameObject.Find("oobUIHUD/AirPanel/pointOverlay/ability_text");
        }

        if (landedPanel == null)
        {
            landedPanel = GameObject.Find("oobUIHUD/AirPanel/LandedPanel");
        }

        // The CarSim reference is cached once the vehicle exists. IncreasePowerupHit and
        // FindRailgunTarget read this field.
        if (sim == null && this.VehicleInstance && this.VehicleInstance.Vehicle)
        {
            sim = this.VehicleInstance.Vehicle.GetComponent<CarSim>();
        }

        UpdateDynamicReflections();

        // Runs after the HUD lookups and reflection update, so base logic sees the HUD references
        // found this frame.
        base.Update();
        if (!inputNotAllowed)
        {
            UpdateVehicleInputs();
        }
        else
        {
            // While input is blocked the vehicle inputs are cleared every frame. The HUD buttons
            // are searched for again and the air UI is kept dismissed.
            ResetVehicleInputs();
            if (PlayerProfileData.mobile)
            {
                ((RacerPlayerInput_mobile)platformInput).FindHudButtons();
            }
            if (abilCounter != null)
            {
                abilCounter.GetComponent<UIPanel>().StartTransition("Dismiss Back");
            }
            if (VirtualJoystickRegion.GetInstance())
            {
                VirtualJoystickRegion.GetInstance().DismissAirButtons();
            }
        }

        // Runs every frame, including while input is blocked.
        UpdatePortalFx();
    }

	private void UpdatePortalFx()
	{
		if (m_shortcutPortalList != null)
		{
			// Effects are toggled only when the canister count changes. Going from 2 to 1 changes
			// nothing visible, but going from 1 to 0 turns every portal's rock effect off.
			if (playerGameData.abilityPoints.numCanisters != m_numCanisters)
			{
				m_numCanisters = playerGameData.abilityPoints.numCanisters;
				bool doPortalRockEffect = (m_numCanisters > 0);
				
				for (int i = 0; i < m_shortcutPortalList.Length; i++)
				{
					m_shortcutPortalList[i].EnablePortalRockFx(doPortalRockEffect);
				}
			}
		}
	}

    void UpdateVehicleInputs()
    {
        // platformInput writes this frame's control state into VehicleInputs.
        platformInput.Update(VehicleInputs);
    }

    protected override void UpdateLocalReliableSyncData()
    {
        //auto generated network variables
        base.UpdateLocalReliableSyncData();

        //do not update if were the remote player
        if (IsRemote())
        {
            return;
        }
        if (IsLocalPlayer())
        {
            if (raceLogic == null)
            {
                // The vote is the end-race lobby's selected race, or -1 when the lobby object has
                // not been found. Update keeps looking for the lobby while a network connection
                // exists.
                reliableSyncData.nextRaceVote = (endRaceLobbyObj) ? endRaceLobbyObj.GetComponent<oobUIEndRaceLobby>().nextRaceSelected : -1;
            }
            else if (raceLogic.currentState != RACESTATE.MAINRACELOOP)    //once the player finishes we will find the new voting object
            {
                //auto generated network variables
                reliableSyncData.nextRaceVote = (endRaceLobbyObj) ? endRaceLobbyObj.GetComponent<oobUIEndRaceLobby>().nextRaceSelected : -1;
            }
        }

    }

    /// <summary>
    /// Called when this racer's powerup hits someone. Hits after the racer has finished the race
    /// are ignored entirely, including points and UI.
    /// </summary>
    public void IncreasePowerupHit(string attackerName, string victimName, PowerUpType weaponUsed, bool isDrop, bool amIAttacker = true, int powerupLevel = 0)
    {
        if (reliableSyncData.raceFinished)
        {
            return;
        }

        // powerupLevel 0 counts only toward the total, 1 also counts toward the Lvl2 counter, and
        // 2 also counts toward the Lvl3 counter.
        if (powerupLevel == 1)
        {
            numberOfPowerupHitsLvl2++;
        }
        else if(powerupLevel == 2)
        {
            numberOfPowerupHitsLvl3++;
        }
        numberOfPowerupHits++;
        // The score bonus manager is looked up by HUD path on first use and cached. If the lookup
        // fails, the UI notice for this hit is skipped and the next call tries again.
        if (scoreBonusManager != null)
        {
            scoreBonusManager.PowerupHit(attackerName, victimName, weaponUsed, isDrop, amIAttacker);
        }
        else
        {
            //find the ui element in the scene
            GameObject obj = GameObject.Find("oobUIHUD/oobUIRacePanel/oob_ScoreBonus");
            if (obj)
            {
                scoreBonusManager = obj.GetComponent<oobUIScoreBonusManager>();
            }
            if (scoreBonusManager != null)
                scoreBonusManager.PowerupHit(attackerName, victimName, weaponUsed, isDrop, amIAttacker);
        }

        // Uses the cached sim field set in Update. Destroyer-tuned cars earn ability meter points
        // for every counted hit.
        if (sim.carSimTuneValues.isDestroyer)
        {
            playerGameData.abilityPoints.AddPointsToMeter(sim.carSimTuneValues.POWERUP_HIT_ABILITY_POINTS, true);
        }

    }

    /// <summary>
    /// Uses the same lazy lookup as IncreasePowerupHit to report a portal powerup that found no
    /// target.
    /// </summary>
    public void PortalDidNotFindTarget()
    {
        if (scoreBonusManager != null)
        {
            scoreBonusManager.PortalDidNotHit();
        }
        else
        {
            //find the ui element in the scene
            GameObject obj = GameObject.Find("oobUIHUD/oobUIRacePanel/oob_ScoreBonus");
            if (obj)
            {
                scoreBonusManager = obj.GetComponent<oobUIScoreBonusManager>();
            }
            if (scoreBonusManager != null)
                scoreBonusManager.PortalDidNotHit();
        }
    }

    private Transform GetAttachPoint(CarSim theSim)
    {
        // The nozzle is searched for under the weapon bone. The method returns null when the car
        // has no weapon bone, and otherwise returns whatever the nozzle search finds.
        Transform[] attachPoint = new Transform[1]{OOB.FindBone(theSim.gameObject.transform, "L_Weapon01")};
        if(attachPoint[0])
        {
            return OOB.FindBone(attachPoint[0], "Fx_Nozzle");
        }
        return null;
    }
    
    public Racer FindRailgunTarget(int powerUpLevel)
    {

        // Without a nozzle transform nothing can be aimed, so the method returns with no target.
        Transform[] attachPoint = new Transform[1] { GetAttachPoint(sim) };

        if (attachPoint[0] == null)
        {
            return null;
        }

        GameObject temp = null;
        Vector3 Forward = this.VehicleInstance.Vehicle.gameObject.transform.forward;

        float minTargetingAngle = 130.0f;
        float maxTargetingAngle = 200.0f;
        // The base range is 100 units. Each railgun distance upgrade adds 75, so a racer with both
        // upgrades can target up to 250 units away.
        float maxTargetingDistance = 100.0f;

        int layerMask = 1 << LayerMask.NameToLayer("Vehicle");
        layerMask |= 1 << (LayerMask.NameToLayer("VehicleJustPortaled") & 31);

        RacerPlayerGameData playerData = this.playerGameData;
        if (playerData.weaponUpgrades.railTargetDistanceIncreaseLvl2)
        {
            maxTargetingDistance += 75.0f;
        }
        if (playerData.weaponUpgrades.railTargetDistanceIncreaseLvl1)
        {
            maxTargetingDistance += 75.0f;
        }

        // Walks the base class's closestRacers list in order and returns the first racer that
        // passes the checks.
        for (int closestRacerIdx = 0; closestRacerIdx < closestRacers.Count; ++closestRacerIdx)
        {
            Vector3 Forward2 = attachPoint[0].forward;
            // This vector runs from the candidate to the nozzle, so a racer ahead of the nozzle
            // gives a negative dot product with the nozzle's forward vector.
            Vector3 ToTarget = attachPoint[0].position - closestRacers[closestRacerIdx].racer.Position;

            float dot = Vector3.Dot(ToTarget, Forward2);
            // A positive dot means the candidate is behind the nozzle, so it is skipped before any
            // angle is computed.
            if (Vector3.Dot(ToTarget, Forward2) > 0)
            {
                continue;
            }

            // The cosine of the angle between the nozzle's forward and the candidate-to-nozzle
            // vector. Acos and the conversion turn it into degrees in the range 0 to 180.
            float angle = (dot) / (Forward2.magnitude * ToTarget.magnitude);
            angle = Mathf.Acos(angle);
            angle = angle * 180.0f / Mathf.PI;

            // A racer dead ahead gives 180 degrees. Because Acos cannot exceed 180, only the 130
            // bound filters, which means the target must lie within 50 degrees of the nozzle's
            // aim. The distance check uses the precomputed distance stored in closestRacers.
            if (angle > minTargetingAngle && angle < maxTargetingAngle)
            {
                if (closestRacers[closestRacerIdx].distance < maxTargetingDistance)
                {
                    temp = closestRacers[closestRacerIdx].racer.VehicleInstance.Vehicle;
                }
            }

            if (powerUpLevel == 2)
            {
                layerMask = layerMask | 1 << (LayerMask.NameToLayer("VehicleOutOfBounds") & 31);
            }

            Debug.DrawRay(attachPoint[0].position, Forward * 100, Color.yellow, .2f);

            if (temp)
            {
                CarSim tempSim = temp.GetComponent<CarSim>();
                // Rejects a candidate whose vehicle has no CarSim, or whose CarSim is this racer's
                // own.
                if (tempSim && tempSim != sim)
                {
                    return closestRacers[closestRacerIdx].racer;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Advances one step of the air and landing sequence per call. Non-local racers, and racers
    /// whose air panel has not been found, skip it.
    /// </summary>
    protected override void UpdateAirborneState()
    {
        if (!IsLocalPlayer() || abilCounter == null)
        {
            return;
        }
        switch (airborneState)
        {
            // While idle, the counter is cleared each frame. Air mode starts only once the racer
            // is airborne and has more than 300 action points.
            case AIRBORNE_STATE.NONE:
                ClearOutAbilityCounter();
                if (playerGameData.abilityPoints.isAirborne && GetTotalPointsByAction() > 300)
                {
                    abilCounter.audio.Play();
                    abilCounter.GetComponent<oobUIAirTricksAudioManager>().PlayClip(oobUIAirTricksAudioManager.AIR_CLIP_ENUM.AIRSHOWSCLIP);
                    airborneState = AIRBORNE_STATE.AIRBORNE;
                }
                break;
            case AIRBORNE_STATE.AIRBORNE:
                // Touchdown leads to STARTLANDING and starts the 0.2 second landing window. While
                // still airborne, the counter text is refreshed.
                if (!playerGameData.abilityPoints.isAirborne)
                {
                    abilCounter.audio.Stop();
                    airborneState = AIRBORNE_STATE.STARTLANDING;
                    landingTimeStamp = Time.time;
                }
                else
                {
                    UpdateAbilityPointCounterInAir();
                }
                break;
            case AIRBORNE_STATE.STARTLANDING:
                // Fetches the CarSim afresh into a local variable that hides the field of the same
                // name within this case.
                CarSim sim = this.VehicleInstance.Vehicle.GetComponent<CarSim>();

                // A good landing can only be judged inside the 0.2 second window. Until every
                // condition holds the state stays here and is checked again next frame, and after
                // the window expires the landing is judged bad.
                if (landingTimeStamp + TIME_FOR_GOOD_LANDING > Time.time && !forceBadLanding)               // should we try to do a good landing
                {
                    // A good landing needs all four wheels on the ground, no recent hit, at least
                    // one trick performed, and the facing direction within about 25.8 degrees of
                    // the velocity (cosine above 0.9).
                    if (sim.wheelsOnGround == 4 && !sim.justBeenHit )
                    {
                        if (Vector3.Dot(Direction.normalized, sim.rigidbody.velocity.normalized) > 0.9f && comboSystem.numberOfTricksPerformed > 0)
                        {
                            comboSystem.goodLanding = true;

                            playerGameData.abilityPoints.numberOfTricksCompleted = comboSystem.numberOfTricksPerformed;

                            landingTimeStamp = Time.time;
                            airborneState = AIRBORNE_STATE.GOODLANDINGTALLYPOINTS;
                            //set the angular velocity to 0 on landing so we don't fling ourselves off the track
                            sim.rigidbody.angularVelocity = Vector3.zero;

                            //apply a speed boost for landing nicely.  
                            float boost = 0.1f * comboSystem.numberOfTricksPerformed + 1.0f;
                            // The boost target is the current speed scaled by 1 + 0.1 per trick.
                            // For example, 3 tricks at 40 units/s gives 40 × 1.3 = 52.
                            OOB.GiveSpeedBoost(sim, sim.rigidbody.velocity.magnitude * boost);

                            //transition the scores out
                            abilCounter.renderer.enabled = false;
                            // The point counter's renderer is switched off and the landed panel is
                            // shown in its place. WriteAbilityPointString reverses both the next
                            // time points are shown.
                            landedPanel.active = true;
                            landedPanel.GetComponent<UIPanel>().BringIn();

                            MakeAirLandEffect(sim);
                            abilCounter.GetComponent<oobUIAirTricksAudioManager>().PlayClip(oobUIAirTricksAudioManager.AIR_CLIP_ENUM.GOODLANDINGCLIP);

                            HideAbilityCounter();

                        }
                    }
                }
                else            //bad landing
                {
                    // A bad landing discards the combo, reports zero completed tricks, and
                    // consumes the forceBadLanding flag so that it applies to one landing only.
                    HideAbilityCounter();

                    comboSystem.BadLanding();

                    playerGameData.abilityPoints.numberOfTricksCompleted = 0;

                    forceBadLanding = false;
                    airborneState = AIRBORNE_STATE.BADLANDINGKILLPOINTS;
                }
                break;

            case AIRBORNE_STATE.GOODLANDINGTALLYPOINTS:
                // HideAbilityCounter is called every frame here, because it returns early while
                // any child panel is still transitioning.
                HideAbilityCounter();

                // After 0.25 seconds the counters start counting, the timestamp is reset, and the
                // looping counter audio restarts.
                if (landingTimeStamp + TIME_WAIT_FOR_GOOD_LANDING_TALLY < Time.time)
                {
                    TallyUpComboStylePoints(GetTotalPointsByAction(), comboSystem.totalComboPoints);
                    landingTimeStamp = Time.time;
                    abilCounter.audio.Play();
                    airborneState = AIRBORNE_STATE.GOODLANDINGWAITFORTALLYTOBEDONE;
                }
                break;
            case AIRBORNE_STATE.GOODLANDINGWAITFORTALLYTOBEDONE:
                // Moves on once 0.2 more seconds have passed and the counter audio is playing. The
                // audio is not stopped here.
                if (landingTimeStamp + TIME_FOR_GOOD_LANDING_TALLY < Time.time && abilCounter.audio.isPlaying)
                {
                    airborneState = AIRBORNE_STATE.TOTALPOINTS;
                }
                break;
            case AIRBORNE_STATE.BADLANDINGKILLPOINTS:
                // Stamps the time one frame after the bad landing was judged, so the 0.2 second
                // wait starts from here.
                landingTimeStamp = Time.time;
                airborneState = AIRBORNE_STATE.BADLANDINGWAITFORKILL;
                break;
            case AIRBORNE_STATE.BADLANDINGWAITFORKILL:
                if (landingTimeStamp + TIME_FOR_BAD_LANDING_KILL < Time.time)
                {
                    airborneState = AIRBORNE_STATE.TOTALPOINTS;
                }
                break;
            case AIRBORNE_STATE.TOTALPOINTS:
                // Both landing paths pass through TOTALPOINTS and FINISHLANDING, so trick points
                // are banked and the combo markers are cleared before the state returns to idle.
                TotalUpAbilityPointCounter();
                airborneState = AIRBORNE_STATE.FINISHLANDING;
                break;
            case AIRBORNE_STATE.FINISHLANDING:
                airborneState = AIRBORNE_STATE.NONE;
                comboSystem.ClearComboMarkers();
                break;
        }
    }

    //update ability point counting code
    void UpdateAbilityPointCounterInAir()
    {
        // Updates the counter text only while the racer is actually airborne.
        if (!IsLocalPlayer())
        {
            return;
        }

        if (playerGameData.abilityPoints.isAirborne)
        {
            WriteAbilityPointString();
        }
    }

    //clear outand hide the ability counter
    void ClearOutAbilityCounter()
    {
        if (!abilCounter)
        {
            return;
        }

        UIPanel abilCounterUIPanel = abilCounter.GetComponent<UIPanel>();
        // If the counter is showing, it is hidden through HideAbilityCounter, which may postpone
        // the hide to a later frame. Otherwise the text alone is hidden, but only while the panel
        // is not transitioning.
        if (isAirPointsShowing)
        {
            HideAbilityCounter();
        }
        else if (!abilCounterUIPanel.IsTransitioning && abilCounterTxt != null)
        {
            SpriteText abilCounterText = abilCounterTxt.GetComponent<SpriteText>();
            if (!abilCounterText.IsHidden())
            {
                abilCounterText.Hide(true);
            }
        }
    }

    /// <summary>
    /// The main counter counts up from startingPoints to startingPoints + comboPoints, while the
    /// combo text counts down from comboPoints to 0, both over 0.25 seconds. For example, 500 and
    /// 200 animate 500→700 and 200→0.
    /// </summary>
    private void TallyUpComboStylePoints(int startingPoints, int comboPoints)
    {
        // Assumes the ability text object has been found. This runs only from the good-landing
        // tally state.
        oobUICounter counter = abilCounterTxt.GetComponent<oobUICounter>();
        if (counter)
        {
            counter.SetStartValue(startingPoints);
            counter.SetTargetCountup(startingPoints + comboPoints, TIME_WAIT_FOR_GOOD_LANDING_TALLY);
        }

        GameObject comboText = GameObject.Find("oobUIHUD/AirPanel/comboOverlay/comboText");
        if (comboText)
        {
            counter = comboText.GetComponent<oobUICounter>();
            if (counter)
            {
                counter.SetStartValue(comboPoints);
                counter.SetTargetCountup(0, TIME_WAIT_FOR_GOOD_LANDING_TALLY);
            }
        }
    }

    /// <summary>
    /// Trick points are cleared and the store flag is raised with a timestamp. The ability bar
    /// transition depends on both.
    /// </summary>
    private void TotalUpAbilityPointCounter()
    {
        playerGameData.abilityPoints.ClearOutTrickPoints();
        playerGameData.abilityPoints.storeTrickPoints = true;
        playerGameData.abilityPoints.timeStampForAbilityBarTransition = Time.time;
    }

    //wasteland shockwave!!!
    //clears the track on landing from an air show
    private void MakeAirLandEffect(CarSim sim)
    {
        // Does nothing when no effects manager exists or no effect is returned.
        FxManager fx = FxManager.GetInstance();
        if (fx == null)
        {
            return;
        }
        Vector3 targetPosition = sim.Racer.Position;
        GameObject alEmit = fx.RequestFx(fx.m_timeBombAOE, targetPosition);
        if (alEmit != null)
        {
            // A push component with a 3 unit radius is added to the emitted effect. Its particles
            // take this racer's velocity so they move along with the car.
            ParticleAOEPush alEffect = alEmit.AddComponent<ParticleAOEPush>();
            if (alEffect != null)
            {
                float blastRadius = 3.0f;
                alEffect.SetBlastRadius(blastRadius);
            }
            alEmit.particleEmitter.worldVelocity = RigidBody.velocity;
        }
    }

    /// <summary>
    /// The overwritePoints and newPoints parameters are not read here. The text always shows
    /// GetTotalPointsByAction.
    /// </summary>
    protected void WriteAbilityPointString(bool overwritePoints = false, int newPoints = 0)
    {
        if (!IsLocalPlayer())
        {
            return;
        }

        if (abilCounter)
        {
            UIPanel abilCounterUIPanel = abilCounter.GetComponent<UIPanel>();
            UIPanel[] panelList = abilCounter.GetComponentsInChildren<UIPanel>();

            int points = GetTotalPointsByAction();

            // The counter appears only after more than 300 air points, or as soon as any trick
            // points exist.
            if (GetTotalAirPoints() > 300 || GetTotalTrickPoints() > 0)
            {
                if (!abilCounter.renderer.enabled)
                {
                    abilCounter.renderer.enabled = true;
                }
                if (landedPanel.active)
                {
                    landedPanel.active = false;
                }

                string abilPointString = points.ToString();
                if (abilCounterTxt != null)
                {
                    SpriteText abilCounterText = abilCounterTxt.GetComponent<SpriteText>();
                    if (abilCounterText.IsHidden())
                    {
                        abilCounterText.Hide(false);
                    }
                    abilCounterText.Text = abilPointString;
                }

                // The bring-in and re-centering run only once per show. isAirPointsShowing blocks
                // repeats until HideAbilityCounter clears it, and a panel that is mid-transition
                // delays the bring-in to a later frame.
                if (!isAirPointsShowing && !abilCounterUIPanel.IsTransitioning)
                {
                    isAirPointsShowing = true;
                    abilCounter.GetComponent<EZScreenPlacement>().ChangeParenting(EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_CENTER, EZScreenPlacement.VERTICAL_ALIGN.SCREEN_CENTER);
                    abilCounterUIPanel.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    // The true argument includes inactive children, so hidden sub-panels are also
                    // repositioned for the centered layout.
                    EZScreenPlacement[] panels = abilCounterUIPanel.GetComponentsInChildren<EZScreenPlacement>(true);
                    foreach (EZScreenPlacement placementPanel in panels)
                    {
                        placementPanel.PositionOnScreenRecursively();
                    }

                    abilCounterUIPanel.StartTransition("Bring In Forward");

                    // Before any trick is performed, every child panel is dismissed, so only the
                    // bare point counter shows.
                    if (comboSystem.numberOfTricksPerformed == 0)
                    {
                        foreach (UIPanel temp in panelList)
                        {
                            if (temp != abilCounterUIPanel)           //don't trigger the above panel (itself)
                            {
                                temp.StartTransition("Dismiss Back");
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Written by SetUpTrickSplashStarburst and read by AddAirTrickSplashEffect when a panel
    /// transition fires. The splash therefore uses whichever color was set last before that point.
    /// </summary>
    private Color globalColorThisFrame;
    /// <summary>
    /// Transition delegate that adds an on-screen splash at the transitioning panel, if the score
    /// effect instance exists.
    /// </summary>
    private void AddAirTrickSplashEffect(UIPanelBase panel, EZTransition trans)
    {
        OnscreenScoreFx scoreinstance = OnscreenScoreFx.GetInstance();
        if (scoreinstance)
        {
            scoreinstance.AddAirTrickSplash(panel.gameObject, globalColorThisFrame);

        }        
    }
    /// <summary>
    /// Brings in one starburst panel, adds a one-time splash delegate to its transition, tints its
    /// button, and records the tint for the splash.
    /// </summary>
    private void SetUpTrickSplashStarburst(GameObject starburst, Color changeColor)
    {
        UIPanel trickPanel = starburst.GetComponent<UIPanel>();

         trickPanel.BringIn();
         //add a splish effect
         trickPanel.AddTempTransitionDelegate(AddAirTrickSplashEffect);
         UIButton trickButton = starburst.GetComponent<UIButton>();
         if (trickButton)
         {
             trickButton.GetComponent<UIButton>().Color = changeColor;
         }
         globalColorThisFrame = changeColor;
    }

    /// <summary>
    /// Shows the description, sound, combo overlay and starbursts for a trick count. Non-local
    /// racers, and racers without the air panel, are ignored.
    /// </summary>
    public void WriteAirDescriptionText(int numberOfTricks)
    {
        if (!IsLocalPlayer() || abilCounter == null)
        {
            return;
        }

        GameObject obj = null;
        oobUIAirTricksAudioManager.AIR_CLIP_ENUM clip = oobUIAirTricksAudioManager.AIR_CLIP_ENUM.HUGESHOWSCLIP;
        GameObject obj2 = null;
        GameObject comboTextObj = null;

        GameObject trickOneStarburst = null;
        GameObject trickTwoStarburst = null;
        GameObject trickThreeStarburst = null;
        GameObject trickFourStarburst = null;

        // The default blue and the first starburst apply to any count other than 2, 3 or 4. Such a
        // count shows one starburst and no description, sound or combo overlay.
        Color changeColor = new Color(0.2f, 0.43f, 0.58f);
        trickOneStarburst = abilCounter.transform.FindChild("trickStarbursts/trickOnePanel").gameObject;

        // Each count from 2 to 4 selects its own description panel, sound clip and tint, and
        // lights that many starbursts. For example, 3 gives the Massive panel, a pale yellow tint
        // and starbursts one to three.
        switch (numberOfTricks)
        {
            case 2:
                obj = abilCounter.transform.FindChild("descriptionText/HugePanel").gameObject;
                clip = oobUIAirTricksAudioManager.AIR_CLIP_ENUM.HUGESHOWSCLIP;
                obj2 = abilCounter.transform.FindChild("comboOverlay").gameObject;
                comboTextObj = obj2.transform.FindChild("comboText").gameObject;
                changeColor = new Color(1.0f, 0.4f, 0.0f);

                trickOneStarburst = abilCounter.transform.FindChild("trickStarbursts/trickOnePanel").gameObject;
                trickTwoStarburst = abilCounter.transform.FindChild("trickStarbursts/trickTwoPanel").gameObject;
                break;
            case 3:
                obj = abilCounter.transform.FindChild("descriptionText/MassivePanel").gameObject;
                clip = oobUIAirTricksAudioManager.AIR_CLIP_ENUM.MASSIVESHOWSCLIP;
                obj2 = abilCounter.transform.FindChild("comboOverlay").gameObject;
                changeColor = new Color(1.0f, 1.0f, 0.6f);

                trickOneStarburst = abilCounter.transform.FindChild("trickStarbursts/trickOnePanel").gameObject;
                trickTwoStarburst = abilCounter.transform.FindChild("trickStarbursts/trickTwoPanel").gameObject;
                trickThreeStarburst = abilCounter.transform.FindChild("trickStarbursts/trickThreePanel").gameObject;
                break;
            case 4:
                obj = abilCounter.transform.FindChild("descriptionText/EpicPanel").gameObject;
                clip = oobUIAirTricksAudioManager.AIR_CLIP_ENUM.EPICSHOWSCLIP;
                obj2 = abilCounter.transform.FindChild("comboOverlay").gameObject;
                changeColor = Color.white;

                trickOneStarburst = abilCounter.transform.FindChild("trickStarbursts/trickOnePanel").gameObject;
                trickTwoStarburst = abilCounter.transform.FindChild("trickStarbursts/trickTwoPanel").gameObject;
                trickThreeStarburst = abilCounter.transform.FindChild("trickStarbursts/trickThreePanel").gameObject;
                trickFourStarburst = abilCounter.transform.FindChild("trickStarbursts/trickFourPanel").gameObject;
                break;
        }
        if (obj)
        {
            UIPanel descPanel = obj.GetComponent<UIPanel>();

            descPanel.BringIn();

            abilCounter.GetComponent<oobUIAirTricksAudioManager>().PlayClip(clip);
        }
        if (obj2)
        {
            UIPanel comboPanel = obj2.GetComponent<UIPanel>();
            comboPanel.BringIn();
            UIButton comboButton = obj2.GetComponent<UIButton>();
            // The combo overlay takes the same tint as the starbursts.
            comboButton.GetComponent<UIButton>().Color = changeColor;
            
        }


        if (trickOneStarburst)
        {
            SetUpTrickSplashStarburst(trickOneStarburst, changeColor);
        }

        if (trickTwoStarburst)
        {
            SetUpTrickSplashStarburst(trickTwoStarburst, changeColor);
        }

        if (trickThreeStarburst)
        {
            SetUpTrickSplashStarburst(trickThreeStarburst, changeColor);
        }

        if (trickFourStarburst)
        {
            SetUpTrickSplashStarburst(trickFourStarburst, changeColor);
        }
    }

    /// <summary>
    /// Only acts when the counter is showing. If any child panel is mid-transition it returns
    /// without changes and leaves the flag set, so that callers running every frame retry until the
    /// dismissal can start.
    /// </summary>
    public void HideAbilityCounter()
    {
        if (!IsLocalPlayer())
        {
            return;
        }

        if (!isAirPointsShowing)
        {
            return;
        }

        UIPanel[] panelList = abilCounter.GetComponentsInChildren<UIPanel>();

        foreach (UIPanel temp in panelList)
        {
            if (temp.IsTransitioning)
            {
                return;
            }
        }

        // Every panel under the air panel is dismissed forward, including the air panel itself,
        // before the flag is cleared.
        foreach (UIPanel temp in panelList)
        {
            temp.StartTransition("Dismiss Forward");
        }
        isAirPointsShowing = false;
        return;
    }
}
