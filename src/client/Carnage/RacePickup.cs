/*
 * Runs a race pickup box and builds the weapon launchers that a pickup gives to a car. A coroutine
 * started in Start measures the distance to the camera and switches the sparkle, near and far
 * particle objects by LOD mode, rechecking every 0.1 s, or about once a second when far away.
 * MakeVisible and EnablePickup apply the same mode when the box is hidden or re-enabled. Trigger
 * callbacks send a touching CarSim into HitPickUpBox, which hides the box, schedules RespawnDelay,
 * and either levels up the held powerup or rolls a new one through the roll tables and
 * SetUiForPowerup. The static Pickup methods mount launchers on car bones, mostly from holsters
 * that PreloadAssets must fill first, then skin them and pass them to VehicleAnimManager.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Each box keeps its own state in the instance fields, while the static launcher code shares only
/// the preloaded holster table and the model path strings.
/// </summary>
public class RacePickup : MonoBehaviour
{
    /// <summary>
    /// True while the box can be collected; HitPickUpBox checks it so that repeated trigger calls
    /// during one overlap grant only once, and it decides whether near and far particles are shown.
    /// </summary>
    public bool m_visible;
    public bool m_culled;
    
    /// <summary>
    /// When not -1, HitPickUpBox replaces a fresh roll with this value; for example 45 falls in the
    /// first row whose threshold is at least 45.
    /// </summary>
    public int loadedRoll = -1;

    /// <summary>
    /// Loaded in Start and instantiated by SpawnBreakSound; it stays null until Start has run.
    /// </summary>
    private GameObject breakEffect;
    /// <summary>
    /// Cleared both when the box is collected and when it respawns; nothing in this class sets it
    /// to true.
    /// </summary>
    public bool isAIPickingUp;

    /// <summary>
    /// Set by EnablePickup; RespawnDelay only reshows the box while this is true, and in near mode
    /// the sparkle follows it.
    /// </summary>
    private bool m_pickupAllowed;
    /// <summary>
    /// LOD mode from 0 to 3 that was last applied; it starts at 0, so the loop only switches
    /// renderers once the computed mode differs from 0.
    /// </summary>
    private int m_cullingMode;

    /// <summary>
    /// Found by child object name in Awake; EnablePickup touches the renderers only when all three
    /// were found.
    /// </summary>
    private ParticleRenderer m_fxPickupSparkleRenderer;
    private ParticleRenderer m_fxPickupNearRenderer;
    private ParticleRenderer m_fxPickupFarRenderer;

    // 1st is the standard roll table: {highest roll, powerup type}
    int[,] standardRolltable = new int[,] {
        {-1, 5},    // never rolled
        {20, 4}, 	// OOB_POWERUPTYPE_RAILGUN
        {40, 3},   	// OOB_POWERUPTYPE_FLAMETHROWER
        {60, 2}, 	// OOB_POWERUPTYPE_TIMEBOMB
        {80, 1}, 	// OOB_POWERUPTYPE_ROCKET
        {100, 0}, 	// OOB_POWERUPTYPE_PORTAL
    };
    
    // 2nd is the 'loaded' roll table, weighted towards the portal
    int[,] loadedRolltable = new int[,] {
        {-1, 5},    // never rolled
        {2, 4}, 	// OOB_POWERUPTYPE_RAILGUN
        {10, 3},   	// OOB_POWERUPTYPE_FLAMETHROWER
        {25, 2}, 	// OOB_POWERUPTYPE_TIMEBOMB
        {50, 1}, 	// OOB_POWERUPTYPE_ROCKET
        {100, 0}, 	// OOB_POWERUPTYPE_PORTAL
    };

    /// <summary>
    /// Seconds that RespawnDelay waits after a hit before showing the box again.
    /// </summary>
    public float respawnTime = 1.25f;

    /*
		  * LOD LEVELS (by distance to the camera)
		  * 0.  Near: sparkle and near particles
		  * 1.  Normal: farther than 100 - near particles only
		  * 2.  Middle: farther than 150 - far particles only
		  * 3.  Crowd: farther than 250 - far particles only, rechecked less often
		  * */

    void Awake()
    {
        // show immediately - culling will decide when there's some time
        m_visible = true;
        m_culled = false;
        m_pickupAllowed = true;

        // NameToLayer returns -1 if this layer name is not defined in the project.
        gameObject.layer = LayerMask.NameToLayer("Pickup-Racebooster");


        // Direct object references for better performance
        ParticleRenderer[] ps = gameObject.GetComponentsInChildren<ParticleRenderer>(true);

        // Every child ParticleRenderer, inactive ones included, is sorted by its object name;
        // anything that matches neither the sparkle name nor the far name counts as near, so with
        // several such children the last one found wins.
        foreach (ParticleRenderer p in ps)
        {
            if (p.gameObject.name.Contains("fx_Pickup_Sparkle"))
            {
                m_fxPickupSparkleRenderer = p;
            }
            else if (p.gameObject.name.Contains("fx_Powerup_Pickup_far"))
            {
                m_fxPickupFarRenderer = p;
            }
            else
            {
                m_fxPickupNearRenderer = p;
            }
        }
    }

    void Start()
    {
        // prebake some references
        breakEffect = (GameObject)SystemAssets.Load("Audio/Weapon/PickupBoxBreak");

        // The loop runs for the life of this component and reads the renderer fields that Awake
        // filled.
        StartCoroutine(VisibilityUpdateLoop());

    }



    /// <summary>
    /// Each pass picks a mode from the camera distance, applies it only when it changes, then waits
    /// for the chosen period.
    /// </summary>
    IEnumerator VisibilityUpdateLoop()
    {

        // periodically run the visibilty check
        while (true)
        {

            // Without a main camera the loop tries again on the next frame instead of waiting a
            // period.
            if (Camera.mainCamera != null)
            {
                float distToCamera = Vector3.Distance(Camera.mainCamera.transform.position, transform.position);

                // find out LOD state - huge distances are easy to parse
                int cullingMode;
                // The thresholds are strict: at exactly 150 units mode 1 is chosen, and at 151
                // units mode 2.
                if (distToCamera > 250.0f)
                {
                    cullingMode = 3;
                }
                else if (distToCamera > 150.0f)
                {
                    cullingMode = 2;
                }
                else if (distToCamera > 100.0f)
                {
                    cullingMode = 1;
                }
                else
                {
                    cullingMode = 0;
                }


                // choose a period for rechecking 
                float period;

                // Modes 0 to 2 are rechecked ten times a second.
                if (cullingMode < 3)
                {
                    period = 0.1f;
                }
                else
                {
                    // if its culled it just needs an infrequent update - choose a randomish time to avoid sync checking between many pickups
                    period = UnityEngine.Random.Range(1.0f, 1.1f);
                }



                // Applying the mode only when it changes keeps SetActive calls out of most passes;
                // visibility changes in between are handled by MakeVisible and EnablePickup.
                if (cullingMode != m_cullingMode)
                {
                    m_cullingMode = cullingMode;
                    if (m_cullingMode == 0) // close
                    {
                        // The sparkle follows whether pickup is allowed, and the near particles
                        // follow whether the box is currently shown.
                        m_fxPickupSparkleRenderer.gameObject.SetActive(m_pickupAllowed); //sparkle needs
                        m_fxPickupNearRenderer.gameObject.SetActive(m_visible);
                        m_fxPickupFarRenderer.gameObject.SetActive(false);
                    }
                    else if (m_cullingMode == 1) // normal
                    {
                        m_fxPickupSparkleRenderer.gameObject.SetActive(false); //no sparkle
                        m_fxPickupNearRenderer.gameObject.SetActive(m_visible);
                        m_fxPickupFarRenderer.gameObject.SetActive(false);
                    }
                    else if (m_cullingMode == 2) // middle
                    {
                        m_fxPickupSparkleRenderer.gameObject.SetActive(false); //none
                        m_fxPickupNearRenderer.gameObject.SetActive(false); //none
                        m_fxPickupFarRenderer.gameObject.SetActive(m_visible);
                    }
                    else // if(m_cullingMode == 3) // distant
                    {
                        // Modes 2 and 3 show the same objects; mode 3 differs only in its slower
                        // recheck.
                        m_fxPickupSparkleRenderer.gameObject.SetActive(false); //none
                        m_fxPickupNearRenderer.gameObject.SetActive(false); //none
                        m_fxPickupFarRenderer.gameObject.SetActive(m_visible);
                    }
                }
                yield return new WaitForSeconds(period);
            }
            else
            {
                yield return null;
            }

        }
    }


    /// <summary>
    /// Copies the vehicle's colors onto every renderer under the weapon so that a launcher matches
    /// its car; it returns quietly if the racer, the weapon, the vehicle instance, its vehicle or
    /// the CarLighting is missing.
    /// </summary>
    public static void CopyCarColorsToWeapon(Racer racer, GameObject weapon)
    {
        if (racer == null || weapon == null || racer.VehicleInstance == null || racer.VehicleInstance.Vehicle == null)
            return;
        CarLighting carLighting = racer.VehicleInstance.Vehicle.GetComponentInChildren<CarLighting>();
        if (carLighting)
        {
            Renderer[] weaponRenderArray = weapon.GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in weaponRenderArray)
            {
                carLighting.CopyCarColorsTo(renderer); 
            }
        }
    }
    /// <summary>
    /// Places a fake projectile in a launcher by loading the weapon model through the sim and
    /// parenting it at the named bone with zero local offset. It returns null if the launcher or
    /// bone name is null, if the bone is absent, or if loading fails.
    /// </summary>
    public static GameObject SpawnFakeWeapon(PowerUpType type, GameObject launcher, string attachBoneName, CarSim sim)
    {
        GameObject result = null;
        if ((launcher == null) || (attachBoneName == null))
            return null;
        Transform bone = OOB.FindBone(launcher.transform, attachBoneName);
        if (bone == null)
        {
            Debug.Log("ERROR: SpawnFakeWeapon can't find the '" + attachBoneName + "' bone in the weapon launcher");
        }
        else
        {
            result = sim.LoadWeaponModel(type, launcher.transform.position, true);
            if (result)
            {
                // Setting the parent keeps the world transform and so rewrites localScale; saving
                // and restoring the scale keeps the model's own local scale relative to the bone.
                Vector3 localScale = result.transform.localScale;
                result.transform.parent = bone;
                result.transform.localScale = localScale;
                result.transform.localPosition = Vector3.zero;
            }
        }
        return result;
    }

    /// <summary>
    /// Instantiates the preloaded holster for this powerup and side, fixes it to the car bone,
    /// colors it and finds its model. Rockets and timebombs also get a fake projectile, and
    /// flamethrowers get tanks, nozzles and a skin driven by upgrades. It returns false with all
    /// outputs null when the car bone is missing, and true otherwise.
    /// </summary>
    private static bool LoadWeaponLauncher(CarSim sim, PowerUpType powerupType, int side, string prefabName, string modelName, string attachBoneName, out GameObject prefab, out GameObject model, out GameObject fakeWeapon)
    {
        prefab = null;
        model = null;
        fakeWeapon = null;

        Transform attachBone = OOB.FindBone(sim.gameObject.transform, attachBoneName);
        if (attachBone == null)
        {
            Debug.LogError("ERROR: LoadWeaponLauncher could not find the bone '" + attachBoneName + "' in the car");
            return false;
        }

        // The slot must have been filled by PreloadAssets; side is 0 or 1, the second index of the
        // table.
        GameObject preloadedAsset = sm_PreloadedWeaponHolsters[(int)powerupType, side];
        prefab = Instantiate(preloadedAsset, Vector3.zero, Quaternion.identity) as GameObject;
        prefab.transform.parent = attachBone;
        prefab.transform.localPosition = Vector3.zero;
        prefab.transform.localRotation = Quaternion.identity;

        CopyCarColorsToWeapon(sim.Racer, prefab);

        model = FindLauncherModel(prefab, modelName);

        switch (powerupType)
        {
            case PowerUpType.OOB_POWERUPTYPE_ROCKET:
                fakeWeapon = SpawnFakeWeapon(powerupType, prefab, "Projectile01", sim);
                break;
            case PowerUpType.OOB_POWERUPTYPE_TIMEBOMB:
                fakeWeapon = SpawnFakeWeapon(powerupType, prefab, "Projectile01", sim);
                if (fakeWeapon == null)
                    Debug.Log("You are seeing this error because the right-side timebomb launcher doesn't have a bone called 'Projectile01'.  Guess what?  It has a bone called 'Projectile' though.");
                break;
            case PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER:
                FlamethrowerController flamer = prefab.GetComponentInChildren<FlamethrowerController>();
                if (flamer != null)
                {
                    // Duration level 0 shows no tanks, 1 shows the first, and 2 shows the second
                    // and third; any other value leaves the tanks as the prefab has them.
                    int durationLevel = sim.Racer.playerGameData.weaponUpgrades.GetFireDurationLevel();
                    switch (durationLevel)
                    {
                        case 0: flamer.TurnOnTanks(false, false, false); break;
                        case 1: flamer.TurnOnTanks(true, false, false); break;
                        case 2: flamer.TurnOnTanks(false, true, true); break;
                    }

                    int fireWidthLevel = sim.Racer.playerGameData.weaponUpgrades.GetFireTrackWidth();
                    int speedUpgrade = sim.Racer.playerGameData.weaponUpgrades.GetFlameSlowdown();
                    // Width levels 0 and 1 both use the first nozzle and level 2 uses the other
                    // two; the slowdown level is passed through in both cases.
                    switch (fireWidthLevel)
                    {
                        case 0:
                        case 1: flamer.TurnOnNozzles(true, false, false, speedUpgrade); break;
                        case 2: flamer.TurnOnNozzles(false, true, true, speedUpgrade); break;
                    }

                    int distLevel = sim.Racer.playerGameData.weaponUpgrades.GetFlameDistanceLevel();
                    SetFlamegunSkin(prefab, distLevel);
                }
                break;
            default:
                break;
        }

        // Any fake from the rocket or timebomb case is flagged through its PowerupProjectile
        // before the caller receives it.
        if (fakeWeapon != null)
        {
            PowerupProjectile fakeProjectile = fakeWeapon.GetComponent<PowerupProjectile>();
            if (fakeProjectile != null) fakeProjectile.YouAreFake();
        }

        return true;
    }
    /// <summary>
    /// Builds the left rocket launcher when the car has L_Weapon02, and the right one only with the
    /// multiple-rockets upgrade and R_Weapon02. It then plays a launcher sound, attaches both sides
    /// to the animation manager and shows the pickup message.
    /// </summary>
    public static void PickupRocketLauncher(CarSim sim)
    {
        Transform[] bones = new Transform[2];
        bones[0] = OOB.FindBone(sim.gameObject.transform, "L_Weapon02");
        bones[1] = OOB.FindBone(sim.gameObject.transform, "R_Weapon02");
        GameObject left = null;
        GameObject right = null;
        GameObject leftModel = null;
        GameObject rightModel = null;
        GameObject leftFake = null;
        GameObject rightFake = null;
        bool playRightSound = false;
        if (bones[0])
        {
            string prefab = rocketModelPath + rocketModelNameLeft;
            LoadWeaponLauncher(sim, PowerUpType.OOB_POWERUPTYPE_ROCKET, 0, prefab, rocketModelNameLeft, "L_Weapon02", out left, out leftModel, out leftFake);
            // Applied after LoadWeaponLauncher has zeroed the local pose: 0.3 units along local X
            // and 312 degrees about Z; the right side mirrors both values with -0.3 and -312.
            left.transform.localPosition = new Vector3(0.3f, 0.0f, 0.0f);
            left.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 312f);
        }
        if (sim.Racer.playerGameData.weaponUpgrades.allowMultipleRockets && bones[1])
        {
            string prefab = rocketModelPath + rocketModelNameRight;
            LoadWeaponLauncher(sim, PowerUpType.OOB_POWERUPTYPE_ROCKET, 1, prefab, rocketModelNameRight, "R_Weapon02", out right, out rightModel, out rightFake);
            right.transform.localPosition = new Vector3(-0.3f, 0.0f, 0.0f);
            right.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, -312f);
        }

        if (playRightSound)
        {
            AudioSource audioSource = right.GetComponent<AudioSource>();
            if (audioSource && !audioSource.playOnAwake)
                audioSource.Play();
            else
                playRightSound = false;
        }

        // Sources set to play on awake are left alone, since they start by themselves when the
        // launcher is instantiated.
        if (!playRightSound && left)
        {
            AudioSource audioSource = left.GetComponent<AudioSource>();
            if (audioSource && !audioSource.playOnAwake)
                audioSource.Play();
        }
        VehicleAnimManager animManager = sim.gameObject.GetComponent<VehicleAnimManager>();
        if (animManager)
        {
            // Null right-side objects are passed when only one launcher exists, and the second
            // deploy flag follows the same upgrade.
            animManager.AttachObjects(left, right, leftModel, rightModel, leftFake, rightFake, PowerUpType.OOB_POWERUPTYPE_ROCKET);
            if (sim.Racer.playerGameData.weaponUpgrades.allowMultipleRockets)
                animManager.PlayDeployAnimation(true, true);
            else
                animManager.PlayDeployAnimation(true, false);
        }
        sim.DisplayPowerUpPickupMessage(PowerUpType.OOB_POWERUPTYPE_ROCKET);
    }

    /// <summary>
    /// Adds a WeaponColorizer if it is missing and feeds it the warpgun flags for the current
    /// powerup level, the drag and area flags, the drag color, and the charge-rate material, all
    /// taken from the racer's game data and PowerupColors.
    /// </summary>
    public static void SetWarpgunSkin(GameObject warpgun, CarSim sim)
    {
        PowerupColors powerupColors = PowerupColors.GetInstance();
        WeaponColorizer weaponColor = warpgun.GetComponent<WeaponColorizer>();
        if (weaponColor == null)
            weaponColor = warpgun.AddComponent<WeaponColorizer>();
        int level = sim.Racer.VehicleInstance.nPowerUpLevel;
        Vector4 warpgunLevelFlags = sim.Racer.playerGameData.weaponUpgrades.GetWarpgunLevelFlags(level);
        Vector4 warpgunDragFlags = sim.Racer.playerGameData.weaponUpgrades.GetWarpgunDragFlags();
        Vector4 warpgunAOEFlags = sim.Racer.playerGameData.weaponUpgrades.GetWarpgunAOEFlags();
        Vector4 color = powerupColors.GetWarpgunDragColor(sim.Racer.playerGameData);
        weaponColor.SetWarpgunUpgrades(warpgunLevelFlags, warpgunDragFlags, warpgunAOEFlags, color);

        Material warpgunMaterial = powerupColors.GetWarpgunChargeRateMaterial(sim.Racer.playerGameData);
        weaponColor.SetChargeRateMaterial(warpgunMaterial);
    }
    /// <summary>
    /// Distance levels 2 and 1 pick their own materials; 0 and any other value fall back to the
    /// level-0 material.
    /// </summary>
    static void SetFlamegunSkin(GameObject flametank, int distanceLevel)
    {
        Material flameMat;
        PowerupColors powerupColors = PowerupColors.GetInstance();
        WeaponColorizer weaponColor = flametank.GetComponent<WeaponColorizer>();
        if (weaponColor == null)
            weaponColor = flametank.AddComponent<WeaponColorizer>();
        switch (distanceLevel)
        {
            case 2: flameMat = powerupColors.flamegunDistanceLevel2; break;
            case 1: flameMat = powerupColors.flamegunDistanceLevel1; break;
            case 0:
            default: flameMat = powerupColors.flamegunDistanceLevel0; break;
        }
        weaponColor.SetWeaponMaterials(flameMat);
    }

    /// <summary>
    /// Mounts the single portal launcher on Top_Weapon01 using holster side 0, skins it, starts its
    /// deploy and idle animations, shows the pickup message and adds idle fx.
    /// </summary>
    public static void PickupPortalGenerator(CarSim sim)
    {
        GameObject launcher = null;
        GameObject launcherModel = null;
        GameObject launcherFake = null;
        string prefab = portalModelPath + portalModelName;
        LoadWeaponLauncher(sim, PowerUpType.OOB_POWERUPTYPE_PORTAL, 0, prefab, portalModelName, "Top_Weapon01", out launcher, out launcherModel, out launcherFake);
        // LoadWeaponLauncher leaves launcher null when the bone is missing, and in that case
        // skinning is skipped.
        if(launcher != null)
            SetWarpgunSkin(launcher, sim);
        VehicleAnimManager animManager = sim.gameObject.GetComponent<VehicleAnimManager>();
        if (animManager)
        {
            animManager.AttachObjects(launcher, null, launcherModel, null, launcherFake, null, PowerUpType.OOB_POWERUPTYPE_PORTAL);
            animManager.PlayDeployAnimation(true, false);
            animManager.PlayIdleAnimation();
        }
        sim.DisplayPowerUpPickupMessage(PowerUpType.OOB_POWERUPTYPE_PORTAL);

        if (sim.m_racerFx)
        {
            sim.m_racerFx.CreateWarpgunIdleFx(launcher);
        }
    }

    /// <summary>
    /// Picks the object that animations should drive: the launcher itself if it has an Animation
    /// component, otherwise its child named modelName, otherwise the launcher again; the result is
    /// null only for a null parent.
    /// </summary>
    public static GameObject FindLauncherModel(GameObject parent, string modelName)
    {
        if (parent == null)
            return null;
        if (parent.animation != null) // an animated launcher is its own model
            return parent;
        Transform modelBone = OOB.FindBone(parent.transform, modelName);
        if (modelBone != null)
            return modelBone.gameObject;
        return parent;
    }

    /// <summary>
    /// The left timebomb thrower always goes on L_Weapon02, and the right one goes on R_Weapon02
    /// only with the multiple-bombs upgrade.
    /// </summary>
    public static void PickupTimeBomb(CarSim sim)
    {
        GameObject left = null;
        GameObject right = null;
        GameObject leftModel = null;
        GameObject rightModel = null;
        GameObject leftFake = null;
        GameObject rightFake = null;
        string prefab = timebombModelPath + timebombModelNameLeft;
        LoadWeaponLauncher(sim, PowerUpType.OOB_POWERUPTYPE_TIMEBOMB, 0, prefab, timebombModelNameLeft, "L_Weapon02", out left, out leftModel, out leftFake);
        if (sim.Racer.playerGameData.weaponUpgrades.allowMultipleBombs)
        {
            prefab = timebombModelPath + timebombModelNameRight;
            LoadWeaponLauncher(sim, PowerUpType.OOB_POWERUPTYPE_TIMEBOMB, 1, prefab, timebombModelNameRight, "R_Weapon02", out right, out rightModel, out rightFake);
        }
        VehicleAnimManager animManager = sim.gameObject.GetComponent<VehicleAnimManager>();
        if (animManager)
        {
            animManager.AttachObjects(left, right, leftModel, rightModel, leftFake, rightFake, PowerUpType.OOB_POWERUPTYPE_TIMEBOMB);
            if (sim.Racer.playerGameData.weaponUpgrades.allowMultipleBombs)
                animManager.PlayDeployAnimation(true, true);
            else
                animManager.PlayDeployAnimation(true, false);
        }
        sim.DisplayPowerUpPickupMessage(PowerUpType.OOB_POWERUPTYPE_TIMEBOMB);
    }

    /// <summary>
    /// The rear flamethrower is always mounted on Rear_Weapon01 as side 0, and the drop upgrade
    /// adds a second launcher on L_Weapon02 as side 1. No fakes reach the animation manager, and
    /// deploy is called with both flags true.
    /// </summary>
    public static void PickupFlameThrower(CarSim sim)
    {
        GameObject rear = null;
        GameObject front = null;
        GameObject rearFake = null;
        GameObject rearModel = null;
        GameObject frontModel = null;

        string launcher = flamethrowerModelNameRear;
        string prefab = flamethrowerModelPath + launcher;
        LoadWeaponLauncher(sim, PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER, 0, prefab, launcher, "Rear_Weapon01", out rear, out rearModel, out rearFake);

        if (sim.Racer.playerGameData.weaponUpgrades.allowDropFlameThrower)
        {
            launcher = flamethrowerModelNameFront;
            prefab = flamethrowerModelPath + launcher;
            LoadWeaponLauncher(sim, PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER, 1, prefab, launcher, "L_Weapon02", out front, out frontModel, out rearFake);
        }

        VehicleAnimManager animManager = sim.gameObject.GetComponent<VehicleAnimManager>();
        if (animManager)
        {
            animManager.AttachObjects(rear, front, rearModel, frontModel, null, null, PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER);
            animManager.PlayDeployAnimation(true, true);
            animManager.PlayIdleAnimation();
        }
        sim.DisplayPowerUpPickupMessage(PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER);
    }
    /// <summary>
    /// Holster prefabs indexed by (int)PowerUpType and side 0 or 1; only PreloadAssets fills this
    /// table, and the portal's side 1 stays null.
    /// </summary>
    static GameObject[,] sm_PreloadedWeaponHolsters = new GameObject[6, 2]; // powerup, side

    /// <summary>
    /// Each resource path is a folder path plus a model name, and FindLauncherModel also searches
    /// for the model name as a child bone.
    /// </summary>
    private static string rocketModelPath = "powerup/PowerupRocket/";
    private static string rocketModelNameLeft = "Wpn_RLauncher01L";
    private static string rocketModelNameRight = "Wpn_RLauncher01R";

    private static string timebombModelPath = "powerup/PowerupTimeBomb/";
    private static string timebombModelNameLeft = "Wpn_TBThrower01L";
    private static string timebombModelNameRight = "Wpn_TBThrower01R";

    private static string portalModelPath = "powerup/PowerupPortal/";
    private static string portalModelName = "Wpn_PGenerator02";

    private static string railgunModelPath = "powerup/PowerupRailgun/";
    private static string railgunModelNameLeft = "Wpn_Railgun01L";
    private static string railgunModelNameRight = "Wpn_Railgun01R";

    private static string flamethrowerModelPath = "powerup/PowerupFlameThrower/";
    private static string flamethrowerModelNameRear = "Wpn_FThrowerRear01";
    private static string flamethrowerModelNameFront = "Wpn_FThrower01L";

    /// <summary>
    /// Loads one holster per frame, yielding between loads to spread the cost; it must run to
    /// completion as a coroutine before any Pickup method that goes through LoadWeaponLauncher.
    /// </summary>
    public static IEnumerator PreloadAssets()
    {
        sm_PreloadedWeaponHolsters[(int)PowerUpType.OOB_POWERUPTYPE_ROCKET, 0] = OOB.PreloadAsset(rocketModelPath + rocketModelNameLeft);
        yield return null;
        sm_PreloadedWeaponHolsters[(int)PowerUpType.OOB_POWERUPTYPE_ROCKET, 1] = OOB.PreloadAsset(rocketModelPath + rocketModelNameRight);
        yield return null;

        sm_PreloadedWeaponHolsters[(int)PowerUpType.OOB_POWERUPTYPE_TIMEBOMB, 0] = OOB.PreloadAsset(timebombModelPath + timebombModelNameLeft);
        yield return null;
        sm_PreloadedWeaponHolsters[(int)PowerUpType.OOB_POWERUPTYPE_TIMEBOMB, 1] = OOB.PreloadAsset(timebombModelPath + timebombModelNameRight);
        yield return null;

        sm_PreloadedWeaponHolsters[(int)PowerUpType.OOB_POWERUPTYPE_PORTAL, 0] = OOB.PreloadAsset(portalModelPath + portalModelName);
        yield return null;

        // Railgun holsters are stored here too, but PickupRailGun loads its prefabs through
        // Resources.Load.
        sm_PreloadedWeaponHolsters[(int)PowerUpType.OOB_POWERUPTYPE_RAILGUN, 0] = OOB.PreloadAsset(railgunModelPath + railgunModelNameLeft);
        yield return null;
        sm_PreloadedWeaponHolsters[(int)PowerUpType.OOB_POWERUPTYPE_RAILGUN, 1] = OOB.PreloadAsset(railgunModelPath + railgunModelNameRight);
        yield return null;

        sm_PreloadedWeaponHolsters[(int)PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER, 0] = OOB.PreloadAsset(flamethrowerModelPath + flamethrowerModelNameRear);
        yield return null;
        sm_PreloadedWeaponHolsters[(int)PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER, 1] = OOB.PreloadAsset(flamethrowerModelPath + flamethrowerModelNameFront);
    }


    /// <summary>
    /// Adds a WeaponColorizer if it is missing, then applies the skin, glow color and booster
    /// textures from PowerupColors, sizes the glow bones by the distance upgrade, sets the blink
    /// style, and calls MakeRailgunOOB when the powerup level is 2.
    /// </summary>
    public static void SetRailgunSkin(GameObject railgun, CarSim sim)
    {
        PowerupColors powerupColors = PowerupColors.GetInstance();
        WeaponColorizer weaponColor = railgun.GetComponent<WeaponColorizer>();
        if (weaponColor == null)
            weaponColor = railgun.AddComponent<WeaponColorizer>();

        WeaponSkin weaponSkin = powerupColors.GetRailgunWeaponSkin(sim.Racer.playerGameData);
        weaponColor.SetWeaponMaterials(weaponSkin);

        Vector4 color = powerupColors.GetRailgunBoosterGlowCardColor(sim.Racer.playerGameData);
        weaponColor.SetWeaponColor(color);

        Texture2D boosterColor = powerupColors.GetRailgunBoosterColorTex(sim.Racer.playerGameData);
        Texture2D boosterGlow = powerupColors.GetRailgunBoosterGlowTex(sim.Racer.playerGameData);
        weaponColor.SetRailgunBoosterTextures(boosterGlow, boosterColor);

        int distLevel = sim.Racer.playerGameData.weaponUpgrades.GetRailgunDistanceLevel();
        Transform glow01 = OOB.FindBone(railgun.transform, "Glow_01");
        Transform glow02 = OOB.FindBone(railgun.transform, "Glow_02");
        Transform glow03 = OOB.FindBone(railgun.transform, "Glow_03");
        // Glows are hidden by zero scale: level 0 shows Glow_01, level 1 shows Glow_02 and
        // Glow_03, and level 2 shows all three; other levels leave the scales untouched, and
        // missing bones are skipped.
        switch (distLevel)
        {
            case 0:
                if (glow01)
                {
                    glow01.localScale = Vector3.one;
                }
                if (glow02)
                {
                    glow02.localScale = Vector3.zero;
                }
                if(glow03)
                {
                    glow03.localScale = Vector3.zero;
                }
                break;
            case 1:
                if (glow01)
                {
                    glow01.localScale = Vector3.zero;
                }
                if (glow02)
                {
                    glow02.localScale = Vector3.one;
                }
                if (glow03)
                {
                    glow03.localScale = Vector3.one;
                }
                break;
            case 2:
                if (glow01)
                {
                    glow01.localScale = Vector3.one;
                }
                if (glow02)
                {
                    glow02.localScale = Vector3.one;
                }
                if (glow03)
                {
                    glow03.localScale = Vector3.one;
                }
                break;
        }
        weaponColor.SetWeaponAutoBlink(WeaponColorizer.PowerupBlinkStyle.RAILGUN_STYLE);
        int level = sim.Racer.VehicleInstance.nPowerUpLevel;
        if (level == 2 && weaponColor != null)
        {
            weaponColor.MakeRailgunOOB();
        }
    }
    /// <summary>
    /// Unlike the other pickups this instantiates the railgun prefabs directly, at L_Weapon01 and,
    /// with the multiple-rail upgrade, at R_Weapon01. It stops all idle fx first and then adds one
    /// railgun idle fx per side.
    /// </summary>
    public static void PickupRailGun(CarSim sim)
    {
        Transform[] bones = new Transform[2];
        bones[0] = OOB.FindBone(sim.gameObject.transform, "L_Weapon01");
        bones[1] = OOB.FindBone(sim.gameObject.transform, "R_Weapon01");
        GameObject left = null;
        GameObject right = null;

        if (sim.m_racerFx)
        {
            sim.m_racerFx.StopAllIdleFx(); 
        }
        if (bones[0])
        {
            string prefab = railgunModelPath + railgunModelNameLeft;
            left = Instantiate(Resources.Load(prefab), bones[0].position, bones[0].rotation) as GameObject;
            left.transform.parent = bones[0];
            left.transform.localPosition = Vector3.zero;
            left.transform.localRotation = Quaternion.identity;

            CopyCarColorsToWeapon(sim.Racer, left);

            if (sim.m_racerFx)
            {
                // Index 0 or 1 selects the side, and the offsets mirror in X: -0.5 on the left and
                // 0.5 on the right.
                sim.m_racerFx.CreateRailgunIdleFx(0, left.transform, new Vector3(-0.5f, 0.35f, -0.5f));
            }

            SetRailgunSkin(left, sim);
        }
        if (sim.Racer.playerGameData.weaponUpgrades.allowMultipleRail && bones[1])
        {
            string prefab = railgunModelPath + railgunModelNameRight;
            right = Instantiate(Resources.Load(prefab), bones[1].position, bones[1].rotation) as GameObject;
            right.transform.parent = bones[1];
            right.transform.localPosition = Vector3.zero;
            right.transform.localRotation = Quaternion.identity;

            CopyCarColorsToWeapon(sim.Racer, right);

            if (sim.m_racerFx)
            {
                sim.m_racerFx.CreateRailgunIdleFx(1, right.transform, new Vector3(0.5f, 0.35f, -0.5f));
            }

            SetRailgunSkin(right, sim);
        }

        VehicleAnimManager animManager = sim.gameObject.GetComponent<VehicleAnimManager>();
        if (animManager)
        {
            // Each railgun serves as its own model, and there are no fake projectiles.
            animManager.AttachObjects(left, right, left, right, null, null, PowerUpType.OOB_POWERUPTYPE_RAILGUN);
            if (sim.Racer.playerGameData.weaponUpgrades.allowMultipleRail)
                animManager.PlayDeployAnimation(true, true);
            else
                animManager.PlayDeployAnimation(true, false);
        }

        sim.DisplayPowerUpPickupMessage(PowerUpType.OOB_POWERUPTYPE_RAILGUN);
    }
    public static void PickupDissipator(CarSim sim)
    {
    }
    #region hit pickup
    // returns true if the current power up can be leveled up.
    bool CanUpgradePowerup(Racer racerPlayer)
    {
        // Level 0 asks the level-2 unlock and level 1 asks the level-3 unlock for the held type;
        // level 2 or more, or a type without a case, gives false. For example, a rocket at level 1
        // returns isRocketLvl3.
        PowerUpType currPowerup = racerPlayer.VehicleInstance.currentPowerUp;
        int powerUpLevel = racerPlayer.VehicleInstance.nPowerUpLevel;

        switch (currPowerup)
        {
            case PowerUpType.OOB_POWERUPTYPE_PORTAL:
                if (powerUpLevel == 0)
                {
                    return racerPlayer.playerGameData.weaponUpgrades.isPortalLvl2;
                }
                else if (powerUpLevel == 1)
                {
                    return racerPlayer.playerGameData.weaponUpgrades.isPortalLvl3;
                }
                break;
            case PowerUpType.OOB_POWERUPTYPE_ROCKET:
                if (powerUpLevel == 0)
                {
                    return racerPlayer.playerGameData.weaponUpgrades.isRocketLvl2;
                }
                else if (powerUpLevel == 1)
                {
                    return racerPlayer.playerGameData.weaponUpgrades.isRocketLvl3;
                }
                break;
            case PowerUpType.OOB_POWERUPTYPE_TIMEBOMB:
                if (powerUpLevel == 0)
                {
                    return racerPlayer.playerGameData.weaponUpgrades.isBombLvl2;
                }
                else if (powerUpLevel == 1)
                {
                    return racerPlayer.playerGameData.weaponUpgrades.isBombLvl3;
                }
                break;
            case PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER:
                if (powerUpLevel == 0)
                {
                    return racerPlayer.playerGameData.weaponUpgrades.isFlameLvl2;
                }
                else if (powerUpLevel == 1)
                {
                    return racerPlayer.playerGameData.weaponUpgrades.isFlameLvl3;
                }
                break;
            case PowerUpType.OOB_POWERUPTYPE_RAILGUN:
                if (powerUpLevel == 0)
                {
                    return racerPlayer.playerGameData.weaponUpgrades.isRailLvl2;
                }
                else if (powerUpLevel == 1)
                {
                    return racerPlayer.playerGameData.weaponUpgrades.isRailLvl3;
                }
                break;
            case PowerUpType.OOB_POWERUPTYPE_DISSIPATOR:
                if (powerUpLevel == 0)
                {
                    return racerPlayer.playerGameData.weaponUpgrades.isDissipatorLvl2;
                }
                else if (powerUpLevel == 1)
                {
                    return racerPlayer.playerGameData.weaponUpgrades.isDissipatorLvl3;
                }
                break;
        }

        return false;
    }

    /// <summary>
    /// Both trigger entry and trigger stay end up here; only colliders whose own object carries a
    /// CarSim count.
    /// </summary>
    void HitPickUpBoxCollider(Collider other)
    {
        CarSim carSim = other.gameObject.GetComponent<CarSim>();
        if ((bool)carSim)
        {
            HitPickUpBox(carSim);
        }
    }
    /// <summary>
    /// Requests the pickup explosion fx at the location, lifts it 1.2 units and faces it along
    /// world +Z; nothing happens if FxManager returns no object.
    /// </summary>
    public static void PickupExplode(Vector3 location)
    {
        FxManager fm = FxManager.GetInstance();
        GameObject fx = fm.RequestFx(fm.m_pickupExplode, location);
        if (fx)
        {
            Vector3 updatePosition = location + new Vector3(0.0f, 1.2f, 0.0f);
            fx.transform.localPosition = updatePosition;
            fx.transform.position = updatePosition;
            fx.transform.forward = new Vector3(0.0f, 0.0f, 1.0f);
        }
    }
    /// <summary>
    /// Stores the flag and reapplies only the near and far particles for the current mode: near in
    /// modes 0 and 1, far only in mode 2, and off otherwise. The sparkle keeps its state.
    /// </summary>
    void MakeVisible(bool visible)
    {
        m_visible = visible;

        // only turn on the fx based on culling mode
        if (m_fxPickupNearRenderer)
        {
            if (m_cullingMode == 0 || m_cullingMode == 1)
            {
                m_fxPickupNearRenderer.gameObject.SetActive(visible);
            }
            else
            {
                m_fxPickupNearRenderer.gameObject.SetActive(false);
            }
        }

        if (m_fxPickupFarRenderer)
        {
            if (m_cullingMode == 2)
            {
                m_fxPickupFarRenderer.gameObject.SetActive(visible);
            }
            else
            {
                m_fxPickupFarRenderer.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Switches all three effects for the current mode and then stores the allowed state as both
    /// the pickup permission and the visibility. A disabled box stays hidden because RespawnDelay
    /// will not reshow it, and re-enabling runs MakeVisible at once.
    /// </summary>
    public void EnablePickup(bool allowed)
    {
        // only turn on the fx based on culling mode
        if (m_fxPickupSparkleRenderer && m_fxPickupNearRenderer && m_fxPickupFarRenderer)
        {
            if (m_cullingMode == 0)
            {
                m_fxPickupSparkleRenderer.gameObject.SetActive(allowed);
                m_fxPickupNearRenderer.gameObject.SetActive(allowed);
                m_fxPickupFarRenderer.gameObject.SetActive(false);
            }
            else if (m_cullingMode == 1)
            {
                m_fxPickupSparkleRenderer.gameObject.SetActive(false);
                m_fxPickupNearRenderer.gameObject.SetActive(allowed);
                m_fxPickupFarRenderer.gameObject.SetActive(false);
            }
            else if (m_cullingMode == 2)
            {
                m_fxPickupSparkleRenderer.gameObject.SetActive(false);
                m_fxPickupNearRenderer.gameObject.SetActive(false);
                m_fxPickupFarRenderer.gameObject.SetActive(allowed);
            }
            else
            {
                m_fxPickupSparkleRenderer.gameObject.SetActive(false);
                m_fxPickupNearRenderer.gameObject.SetActive(false);
                m_fxPickupFarRenderer.gameObject.SetActive(false);
            }
        }
        m_pickupAllowed = allowed;
        m_visible = allowed;
        if (allowed)
        {
            this.MakeVisible(true);
        }
    }
   
    /// <summary>
    /// After the delay the box reappears only if pickup is still allowed, so calling
    /// EnablePickup(false) during the wait keeps it hidden.
    /// </summary>
    IEnumerator RespawnDelay(float respawnTime)
    {
        yield return new WaitForSeconds(respawnTime);
        if (m_pickupAllowed)
        {
            isAIPickingUp = false;
            this.MakeVisible(true);
        }
    }

    /// <summary>
    /// Runs on every trigger callback; the m_visible check makes one overlap count only once, until
    /// the respawn delay shows the box again.
    /// </summary>
    private void HitPickUpBox(CarSim carSim)
    {

        // remote cars only hide the box until it respawns
        if(carSim.IsRemote())
        {
            // Remote cars hide the box and start the respawn timer, but no powerup or UI change
            // happens here for them.
            if(m_visible)
            {
                StartCoroutine(RespawnDelay(respawnTime));
                MakeVisible(false);
            }
            return;
        }

        Racer racerPlayer = carSim.Racer;
        bool isLevel2Active = racerPlayer.VehicleInstance.GetCarConfig().Upgrade_special_Level2Now;
        VehicleInstance vehicleInst = racerPlayer.VehicleInstance;

        if (m_visible && vehicleInst)
        {
            // Hiding first means that later trigger calls during this overlap fail the visibility
            // check.
            this.MakeVisible(false);

            PickupExplode(transform.position);
            isAIPickingUp = false;
            StartCoroutine(RespawnDelay(respawnTime));

            // The speedster boost scales with current speed; for example 20 units per second times
            // a coefficient of 0.5 gives 10.
            if (carSim.carSimTuneValues.isSpeedster)
            {
                OOB.GiveSpeedBoost(carSim, carSim.rigidbody.velocity.magnitude * carSim.carSimTuneValues.wbBoostCoeffiecient);
            }

            // Integer Random.Range excludes its upper bound, so the roll is 0 through 98.
            int powerUpRoll = Random.Range(0, 99);
            if (vehicleInst.currentPowerUp != PowerUpType.OOB_POWERUPTYPE_NONE)
            {
                // A held powerup is raised at most to level 2; when it cannot be raised, the
                // BoxToMeter upgrade adds 5 ability points instead.
                if (vehicleInst.nPowerUpLevel < 2 && CanUpgradePowerup(racerPlayer))
                {
                    print("level up the power up");

                    vehicleInst.nPowerUpLevel++;
                    carSim.UpdatePowerupGraphicSynced((int)vehicleInst.currentPowerUp); // turn on level 2 visual...

                    // Ui Management - message  
                    if (racerPlayer is RacerPlayer)
                        oobUIPowerUpPanel.LevelUpPowerup();
                }
                else
                {
                    if (racerPlayer.VehicleInstance.GetCarConfig().Upgrade_special_BoxToMeter)
                        racerPlayer.playerGameData.abilityPoints.currentValue += 5.0f;
                }
            }
            else
            {
                // use debugged roll values
                if (loadedRoll != -1)
                {
                    // clear it from the racer
                    racerPlayer.useLoadedRollForPowerups = false;
                    // Because the racer's flag is cleared just before this, the loop below looks
                    // this value up in the standard table.
                    powerUpRoll = loadedRoll;
                }

                int j = 0;
                PowerUpType powerupType = PowerUpType.OOB_POWERUPTYPE_NONE;
                // Rows are scanned in order, and the first row with roll at or below its threshold
                // wins. Standard example: roll 37 skips -1 and 20 and stops at 40, giving type 3;
                // in the loaded table the same roll stops at 50, giving type 1. The -1 row matches
                // only a negative roll.
                for (j = 0; j < 6; j++)
                {
					if(racerPlayer.useLoadedRollForPowerups)
					{
	                    if (powerUpRoll <= loadedRolltable[j, 0])
	                    {
	                        powerupType = (PowerUpType)loadedRolltable[j, 1];
	                        break;
	                    }
					}
					else
					{
	                    if (powerUpRoll <= standardRolltable[j, 0])
	                    {
	                        powerupType = (PowerUpType)standardRolltable[j, 1];
	                        break;
	                    }
					}
                }

                // During play, a configured forced pickup overrides whatever the roll chose.
                if (Application.isPlaying && CarnageConfig.forceThisPickup != PowerUpType.OOB_POWERUPTYPE_NONE)
                {
                    powerupType = CarnageConfig.forceThisPickup;
                }


                // This sets currentPowerUp before pid is read, so pid is the new type whenever
                // that type has a case in SetUiForPowerup.
                SetUiForPowerup(carSim, powerupType);

                int pid = (int)vehicleInst.currentPowerUp;
                // With the level-2 car upgrade active, a fresh powerup can be raised one level
                // immediately.
                if (isLevel2Active && CanUpgradePowerup(racerPlayer))
                {
                    print("level up the power up");
                    vehicleInst.nPowerUpLevel++;

                    // Ui Management - message   
                    if (racerPlayer is RacerPlayer)
                        oobUIPowerUpPanel.LevelUpPowerup();
                }

                // Both synced calls receive pid, but the graphic update runs only when level 2 is
                // active.
                carSim.HitPickupBoxSynced(pid);
                if (isLevel2Active)
                {
                    carSim.UpdatePowerupGraphicSynced(pid);
                }
            }

            // Only a RacerPlayer hears the break sound.
            if (racerPlayer is RacerPlayer)
            {
                SpawnBreakSound();
            }
        }
    }

    /// <summary>
    /// For each handled type it stores the type on the vehicle and, for a RacerPlayer, shows it in
    /// the panel at level 1 with its maximum level and drop permission. A type without a case, such
    /// as NONE, leaves currentPowerUp unchanged.
    /// </summary>
    public static void SetUiForPowerup(CarSim carSim, PowerUpType type)
    {
        Racer racerPlayer = carSim.Racer;
        VehicleInstance vehicleInst = racerPlayer.VehicleInstance;

        switch (type)
        {
            case PowerUpType.OOB_POWERUPTYPE_PORTAL:
                vehicleInst.currentPowerUp = PowerUpType.OOB_POWERUPTYPE_PORTAL;

                if (racerPlayer is RacerPlayer)
                    oobUIPowerUpPanel.SetPowerup(PowerUpType.OOB_POWERUPTYPE_PORTAL, 1,
                        racerPlayer.playerGameData.GetMaxUpgradeLevelForPowerup(vehicleInst.currentPowerUp), carSim.AllowedToDropPowerup(vehicleInst.currentPowerUp));
                break;
            case PowerUpType.OOB_POWERUPTYPE_ROCKET:
                vehicleInst.currentPowerUp = PowerUpType.OOB_POWERUPTYPE_ROCKET;

                if (racerPlayer is RacerPlayer)
                    oobUIPowerUpPanel.SetPowerup(PowerUpType.OOB_POWERUPTYPE_ROCKET, 1,
                        racerPlayer.playerGameData.GetMaxUpgradeLevelForPowerup(vehicleInst.currentPowerUp), carSim.AllowedToDropPowerup(vehicleInst.currentPowerUp));
                break;
            case PowerUpType.OOB_POWERUPTYPE_TIMEBOMB:
                vehicleInst.currentPowerUp = PowerUpType.OOB_POWERUPTYPE_TIMEBOMB;

                if (racerPlayer is RacerPlayer)
                    oobUIPowerUpPanel.SetPowerup(PowerUpType.OOB_POWERUPTYPE_TIMEBOMB, 1,
                        racerPlayer.playerGameData.GetMaxUpgradeLevelForPowerup(vehicleInst.currentPowerUp), carSim.AllowedToDropPowerup(vehicleInst.currentPowerUp));
                break;
            case PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER:
                vehicleInst.currentPowerUp = PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER;

                if (racerPlayer is RacerPlayer)
                    oobUIPowerUpPanel.SetPowerup(PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER, 1,
                        racerPlayer.playerGameData.GetMaxUpgradeLevelForPowerup(vehicleInst.currentPowerUp), carSim.AllowedToDropPowerup(vehicleInst.currentPowerUp));
                break;
            case PowerUpType.OOB_POWERUPTYPE_RAILGUN:
                vehicleInst.currentPowerUp = PowerUpType.OOB_POWERUPTYPE_RAILGUN;

                if (racerPlayer is RacerPlayer)
                    oobUIPowerUpPanel.SetPowerup(PowerUpType.OOB_POWERUPTYPE_RAILGUN, 1,
                        racerPlayer.playerGameData.GetMaxUpgradeLevelForPowerup(vehicleInst.currentPowerUp), carSim.AllowedToDropPowerup(vehicleInst.currentPowerUp));
                break;
            case PowerUpType.OOB_POWERUPTYPE_DISSIPATOR:
                vehicleInst.currentPowerUp = PowerUpType.OOB_POWERUPTYPE_DISSIPATOR;

                if (racerPlayer is RacerPlayer)
                    oobUIPowerUpPanel.SetPowerup(PowerUpType.OOB_POWERUPTYPE_DISSIPATOR, 1,
                        racerPlayer.playerGameData.GetMaxUpgradeLevelForPowerup(vehicleInst.currentPowerUp), carSim.AllowedToDropPowerup(vehicleInst.currentPowerUp));
                break;
        }
    }

    #endregion

    /// <summary>
    /// Handling Stay as well as Enter means that a box which respawns while a car is still inside
    /// it is picked up without the car having to leave first.
    /// </summary>
    void OnTriggerStay(Collider other)
    {
        HitPickUpBoxCollider(other);
    }

    void OnTriggerEnter(Collider other)
    {
        HitPickUpBoxCollider(other);
    }

    /// <summary>
    /// Spawns the break sound object at the box position; nothing is spawned if the effect was not
    /// loaded.
    /// </summary>
    void SpawnBreakSound()
    {
        if (breakEffect != null)
        {
            GameObject parentBreakSound = Instantiate(breakEffect) as GameObject;
            parentBreakSound.transform.position = gameObject.transform.position;
        }
    }
}
