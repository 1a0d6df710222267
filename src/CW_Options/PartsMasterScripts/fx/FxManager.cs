/*
 * Loads and caches the shared particle prefabs, textures, materials and shaders, picking
 * device-tier variants, and decides which scene particle effects run based on their distance from
 * the camera. One instance registers itself as a static singleton in Awake and survives scene
 * loads, while a separate "FX" root object parents the effects it instantiates unless they are
 * reattached elsewhere. After a scene loads, ReTallySceneFx scans it for particle emitters,
 * heat-haze locators and shadow zones and records the camera. ManualUpdate then sweeps the
 * registered persistent effects in batches, enabling those within their per-name distance and
 * disabling the rest. The Request and Destroy methods add to and remove from that same persistent
 * array, which ManualUpdate and CleanupPersistentFxList also compact.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FxManager : MonoBehaviour
{
	/// <summary>
	/// Ceiling for m_numServed: once that many effects have been served in the current pass,
	/// FxAllowed refuses every effect, one-shot or persistent.
	/// </summary>
	private const int MAX_PARTICLE_FX = 1200;
	/// <summary>
	/// Length of m_persistentFx; once it is reached, registration is refused or logged.
	/// </summary>
	private const int MAX_PERSISTENT_FX = 1000;
	private const int MAX_DYING_FX = 10;
	/// <summary>
	/// Lengths of m_HeatHaze and m_ShadowZone; locators found beyond these counts are logged and
	/// dropped.
	/// </summary>
	private const int MAX_HEAT_HAZE = 10;
	private const int MAX_SHADOW_ZONES = 20;
	/// <summary>
	/// Fallback visibility distance in world units. It is used for any effect name missing from
	/// m_fxImportance, for heat locators without a SphereCollider, and as the explicit distance for
	/// the flamethrower, on-fire and fire-track names.
	/// </summary>
	private const float GENERAL_MAX_FX_DISTANCE = 100.0f;

	/// <summary>
	/// Private and false, so the verbose registration and served-count logs it guards appear only
	/// after a code change.
	/// </summary>
	private bool LOG_OUTPUT = false;

	/// <summary>
	/// When true, both FxAllowed overloads refuse everything, so ManualUpdate switches off each
	/// persistent effect it visits and RequestFx returns null.
	/// </summary>
	public bool m_noParticles = false;
	public bool m_noPortalRendering = false;

	/// <summary>
	/// Public mirrors of m_numServed and m_numPersistentFx, written at the end of each
	/// ManualUpdate.
	/// </summary>
	public int m_totalParticleCount = 0;
	public int m_persistentFxCount = 0;

	/// <summary>
	/// Indexes m_defaultCarShaderNames and m_regularShaders. NUM_CAR_MATERIALS is the count, so a
	/// new material must be added before it.
	/// </summary>
	public enum CarMaterials
	{
		CAR_BODY = 0,
		CAR_BRAKE,
		CAR_GLASS,
		CAR_PAINT,
		CAR_BADGE,
		NUM_CAR_MATERIALS
	};

	/// <summary>
	/// Root object under which instantiated effects are parented. It is static, it is recreated in
	/// OnLevelWasLoaded when missing, and it is destroyed in OnDestroy.
	/// </summary>
	public static GameObject sm_FXGroup;

	/// <summary>
	/// Registered persistent effects. Only indices below m_numPersistentFx are live, and removal
	/// swaps the last live entry into the freed slot, so order is not preserved.
	/// </summary>
	private PersistentFx[] m_persistentFx = new PersistentFx[MAX_PERSISTENT_FX];

	[System.NonSerialized]
	public string[] m_defaultCarShaderNames = new string[(int)CarMaterials.NUM_CAR_MATERIALS];

	/// <summary>
	/// Maps an effect name to its maximum camera distance. SetFxImportances fills it once in Awake,
	/// and GetFxMaxDistance reads it.
	/// </summary>
	private Dictionary<string, FxImportance>	m_fxImportance;

	private int m_numServedPrevious = 0;
	private GameObject m_mainCamera;
	/// <summary>
	/// Set after the first "array full" log from the persistent request methods so that log appears
	/// once. Only Awake clears it; ForgetSceneFx does not.
	/// </summary>
	private bool m_toldem = false;
	/// <summary>
	/// Effects counted as served in the current ManualUpdate pass. RequestFx and each newly enabled
	/// persistent emitter increment it, and it resets to zero whenever a pass wraps.
	/// </summary>
	private int m_numServed = 0;

	/// <summary>
	/// Read by PreloadResources to choose between loading the game particle resources and unloading
	/// them.
	/// </summary>
	public bool			m_inGarage = false;
	
	/// <summary>
	/// Set true when LoadParticleResources finishes; UnloadGameResources does not reset it.
	/// </summary>
	public bool m_fxAllLoaded { get; protected set; }

	/// <summary>
	/// Count of live entries at the front of m_persistentFx.
	/// </summary>
	private int	m_numPersistentFx = 0;
	/// <summary>
	/// Index where the next ManualUpdate batch starts when 60 or more persistent effects are
	/// registered.
	/// </summary>
	private int m_StartProcessedPersistantFx = 0;

	private int m_numHeatHaze = 0;
	private int m_numRequestedHeatHaze = 0;
	/// <summary>
	/// Heat override from SetHeatAmount. GetHeatAmount never returns less than this, and
	/// ForgetSceneFx resets it to zero.
	/// </summary>
	private float m_internalHeatAmount = 0.0f;
	private int m_numShadowZones = 0;
	private int m_numRequestedShadowZones = 0;
	/// <summary>
	/// Only the first m_numHeatHaze and m_numShadowZones entries are meaningful; the Find methods
	/// fill them from index 0.
	/// </summary>
	private HeatLocator[] m_HeatHaze = new HeatLocator[MAX_HEAT_HAZE];
	private ShadowZone[] m_ShadowZone = new ShadowZone[MAX_SHADOW_ZONES];

	/// <summary>
	/// Set by FindAllWorldParticles to the last scene object found with that name. ForgetSceneFx
	/// does not clear these two fields.
	/// </summary>
	private GameObject	m_raceWarpInWorldEffect = null;
	private GameObject	m_shortcutWarpInWorldEffect = null;
	/// <summary>
	/// Scene objects named fx_energy_pickup, collected by FindAllWorldParticles. ForgetSceneFx
	/// replaces the list rather than clearing it, so a list returned earlier by
	/// GetPickUpInWorldEffect keeps its old contents.
	/// </summary>
	private List<GameObject>  m_pickUpInWorldEffectList = null;

	// shader replacement for powerups
	[System.NonSerialized]
	public FxCarPaintShaderList m_carPaintShaderList = null;
	[System.NonSerialized]
	public Shader[] m_regularShaders = new Shader[(int)CarMaterials.NUM_CAR_MATERIALS];
	[System.NonSerialized]
	public Shader m_oldOOBShader = new Shader();
	[System.NonSerialized]
	public Shader[] m_weaponShaders = new Shader[(int)WeaponColorizer.PowerupShaders.COUNT];
	private bool m_replaceWeaponShaders = false;

	// Cars
	[System.NonSerialized]
	public ParticleBlender m_exhaustFirePuffs=null;
	[System.NonSerialized]
	public ParticleBlender m_exhaustFlames=null;
	[System.NonSerialized]
	public ParticleBlender m_exhaustGlow=null;
	[System.NonSerialized]
	public ParticleBlender m_tireSmokeBlender=null;
	[System.NonSerialized]
	public ParticleBlender[] m_fireTracksFx= new ParticleBlender[2];
	[System.NonSerialized]
	public Material[] m_fireTracksMaterial= new Material[2];

	// Flamethrower resources.
	[System.NonSerialized]
	public ParticleBlender m_flamethrowerBase=null;
	[System.NonSerialized]
	public ParticleBlender m_flamethrowerFirePuffs=null;
	[System.NonSerialized]
	public ParticleBlender m_flamethrowerFlames=null;
	[System.NonSerialized]
	public ParticleBlender m_flamethrowerEmbers=null;
	[System.NonSerialized]
	public ParticleBlender m_scorchMarkFire=null;
	[System.NonSerialized]
	public GameObject[] m_flamegunPilotLight = new GameObject[2];
	[System.NonSerialized]
	public GameObject[] m_flamegunFireSpray1 = new GameObject[2];
	[System.NonSerialized]
	public GameObject[] m_flamegunFireSpray2 = new GameObject[2];

	// Wrong way warning resources.
	[System.NonSerialized]
	public GameObject m_wrongWayFx=null;

	// Warp in effect
	[System.NonSerialized]
	public GameObject m_warpExitGlowFx=null;
	[System.NonSerialized]
	public GameObject m_warpExitShineFx=null;

	// Time bomb
	[System.NonSerialized]
	public GameObject m_timeBombGlowFx=null;
	[System.NonSerialized]
	public GameObject m_timeBombAOE=null;
	[System.NonSerialized]
	public GameObject m_warpgunAOE=null;
	[System.NonSerialized]
	public GameObject m_timeBombFlashing=null;
	[System.NonSerialized]
	public GameObject m_timeBombFlashingFrantic=null;

	// Collision Sparks
	[System.NonSerialized]
	public GameObject m_collisionSparksFx=null;

	[System.NonSerialized]
	public GameObject m_flamethrowerGlow=null;
	[System.NonSerialized]
	public GameObject m_OnFireRes1 = null;
	[System.NonSerialized]
	public GameObject m_OnFireRes2 = null;
	[System.NonSerialized]
	public GameObject m_OnFireRes3 = null;
	[System.NonSerialized]
	public GameObject m_OnFireRes4 = null;
	[System.NonSerialized]
	public GameObject m_OnFireEmbers = null;

	[System.NonSerialized]
	public GameObject[] m_railgunBeam= new GameObject[3];
	[System.NonSerialized]
	public GameObject[] m_railgunBeamSparkles= new GameObject[3];
	[System.NonSerialized]
	public GameObject[] m_railgunLaunchFxGlow= new GameObject[3];
	
	// Hit fx: either fx will be played, resulting effect looks different
	[System.NonSerialized]
	public GameObject m_railgunHitFxGlow;
	[System.NonSerialized]
	public GameObject[] m_railgunHitFxLightning= new GameObject[3];
	[System.NonSerialized]
	public GameObject m_railgunHitFxSparks;
	[System.NonSerialized]
	public GameObject m_railgunHitFxSparkle;
	[System.NonSerialized]
	public GameObject[] m_railgunHitFxSmoke=new GameObject[2];

	// Railgun idle: idle fx + 3 phases of charging
	[System.NonSerialized]
	public  GameObject[]  m_railgunIdleFxLightning = new GameObject[3];
	[System.NonSerialized]
	public  GameObject[] m_railgunIdleFxChargeDots = new GameObject[3];
	[System.NonSerialized]
	public  GameObject[] m_railgunIdleFxChargeCore = new GameObject[3];
	
	// Lightning fxs for railgun drop
	[System.NonSerialized]
	public  GameObject[] m_railgunDropLightningFx = new GameObject[3];

	// Rocket launch
	[System.NonSerialized]
	public GameObject[] m_rocketLaunchFx_Glow = new GameObject[3];

	// Rocket
	[System.NonSerialized]
	public GameObject[] m_rocketFx_Exhaust=new GameObject[3];
	[System.NonSerialized]
	public GameObject[] m_rocketFx_FirePuffs=new GameObject[3];
	[System.NonSerialized]
	public GameObject[] m_rocketFx_Smoke=new GameObject[3];
	[System.NonSerialized]
	public GameObject m_rocketBlinking=null;
  

	[System.NonSerialized]
	public GameObject m_staticPortalFx = null;

	[System.NonSerialized]
	public GameObject	m_warpHitFx=null;
	[System.NonSerialized]
	public GameObject	m_warpgunLaunchFxChargeDots=null;
	[System.NonSerialized]
	public GameObject	m_warpgunLaunchFxChargeSparks=null;
	[System.NonSerialized]
	public GameObject	m_warpgunIdleFxElectricity=null;
	[System.NonSerialized]
	public GameObject	m_warpgunIdleFxSparks;
	[System.NonSerialized]
	public GameObject	m_warpgunSplashFx=null;
	[System.NonSerialized]
	public GameObject	m_warpgunSplashFxGlow=null;

	// Textures.
	[System.NonSerialized]
	public Texture m_microflakesTex=null;
	[System.NonSerialized]
	public Texture m_charredDissolveTex=null;
	[System.NonSerialized]
	public Texture m_furTex=null;
	[System.NonSerialized]
	public Material m_hullCharredMaterial=null;
	[System.NonSerialized]
	public Material m_hullPhasedMaterial=null;

	// Ground explosions
	[System.NonSerialized]
	public GameObject	m_groundExplosionSand = null;
	[System.NonSerialized]
	public GameObject	m_groundExplosionDirt = null;
	[System.NonSerialized]
	public GameObject	m_groundExplosionWater = null;

	// Debris
	[System.NonSerialized]
	public GameObject m_debrisFire=null;
	[System.NonSerialized]
	public GameObject m_debrisSmoke=null;

	// OOB
	[System.NonSerialized]
	public GameObject m_oobEmbers=null;
	[System.NonSerialized]
	public GameObject m_oobGlow=null;

	// Pickup
	[System.NonSerialized]
	public GameObject m_pickupExplode = null;

	// Pop-up score
	[System.NonSerialized]
	public GameObject	m_popupScoreFx1 = null;
	[System.NonSerialized]
	public GameObject	m_popupScoreFx2 = null;
	[System.NonSerialized]
	public GameObject	m_popupScoreFx3 = null;

	// Add Canister
	[System.NonSerialized]
	public GameObject	m_addCanisterSplash = null;
	[System.NonSerialized]
	public GameObject	m_addCanisterChurn = null;
	[System.NonSerialized]
	public GameObject	m_addCanisterChurnShimmer = null;

	// White bar
	[System.NonSerialized]
	public GameObject	m_whiteBarFx = null;

	// Air trick
	[System.NonSerialized]
	public GameObject	m_airTrickSplash = null;
	[System.NonSerialized]
	public GameObject	m_airTrickSplashShimmer = null;

	// Race over
	[System.NonSerialized]
	public GameObject	m_raceOverParticles = null;

	// Air contrails
	[System.NonSerialized]
	public GameObject m_airContrailsPrefab = null;

	/// <summary>
	/// Read once in Awake. The loaders, shader caches and importance table all branch on it, so it
	/// fixes the device tier for the manager's lifetime.
	/// </summary>
	private OOB.DeviceGfxPerformance m_deviceGfxPerformance;

	[System.NonSerialized]
	public GameObject m_portalRockFx = null;
	/// <summary>
	/// Overwritten by each Awake and cleared in OnDestroy.
	/// </summary>
	private static FxManager sm_Instance = null;

	// StaticCam when entering the garage
	public static int sm_becameVisible = 0;
	public static int sm_becameInvisible = 0;
	private int m_becameVisible2 = 0;
	private int m_becameInvisible2 = 0;

	#region Singleton
	/// <summary>
	/// Returns null before any Awake has run and after OnDestroy.
	/// </summary>
	public static FxManager GetInstance()
	{
		return sm_Instance;	
	}

	/// <summary>
	/// Resets the per-scene counters, then reads the device tier. The tier must be read before
	/// SetFxImportances, CacheCarShaders and CacheWeaponShaders, because all three switch on
	/// m_deviceGfxPerformance.
	/// </summary>
	protected void Awake()
	{
		sm_Instance = this;
		m_numPersistentFx = 0;
		m_numServed = 0;
		m_numServedPrevious = 0;
		m_numHeatHaze = 0;
		m_numShadowZones = 0;
		m_internalHeatAmount = 0.0f;
		m_numRequestedHeatHaze = 0;
		m_toldem = false;

		m_deviceGfxPerformance = OOB.GetDeviceGfxPerformance();
		SetFxImportances();

		// These names must be filled before CacheShaders, because CacheCarShaders passes them to
		// Shader.Find.
		m_defaultCarShaderNames[(int)CarMaterials.CAR_BODY] = "Carnage/Car/Car body";
		m_defaultCarShaderNames[(int)CarMaterials.CAR_BRAKE] = "Carnage/Car/Car brake";
		m_defaultCarShaderNames[(int)CarMaterials.CAR_GLASS] = "Carnage/Car/Car glass";
		m_defaultCarShaderNames[(int)CarMaterials.CAR_PAINT] = "Carnage/Car/Car paint";
		m_defaultCarShaderNames[(int)CarMaterials.CAR_BADGE] = "Carnage/Car/Car badge";

		CacheShaders();

		// Created as an ordinary scene root object, unlike this component, which DontDestroyOnLoad
		// below keeps alive.
		sm_FXGroup = new GameObject("FX");

		m_pickUpInWorldEffectList = new List<GameObject>();

		// Keeps the manager and its cached resources across scene loads; the FX root is not
		// protected this way.
		DontDestroyOnLoad((Object)this);
	}

	private void OnLevelWasLoaded()
	{
		// safe? should we worry about this being somewhere else presently?
		if(sm_FXGroup == null)
		{
			// A normal scene load destroys the old FX root along with its parented effects, so a
			// fresh root is made here.
			sm_FXGroup = new GameObject("FX");
		}
		// Only clears bookkeeping. FxAllowed rejects every effect until ReTallySceneFx rescans the
		// scene and records a camera.
		ForgetSceneFx();
	}

	#endregion

	private void Start()
	{
	}

	/// <summary>
	/// Outside the garage it loads the game resources through LoadParticleResources. That coroutine
	/// reaches no yield before its final yield break, so StartCoroutine runs it to completion
	/// before returning and m_fxAllLoaded is already true afterwards. In the garage it clears scene
	/// bookkeeping and destroys the game resources instead. In both cases the microflakes texture
	/// is loaded only the first time.
	/// </summary>
	public void PreloadResources()
	{
		// I don't do a lot of work here, coroutine is necessary--not at awake and not at startme
		if (!m_inGarage)
		{
			UnloadGarageResources();
			StartCoroutine(LoadParticleResources());
		}
		else
		{
			ForgetSceneFx();
			UnloadGameResources();
			LoadGarageParticleResources();
		}

		if (m_microflakesTex == null)
		{
			m_microflakesTex = (Texture)SystemAssets.Load("Textures/Microflakes");
		}
	}

	#region FxImportance
	/*
	 * Sets up the list of context sensitive fx (set by name) which are managed 
	 * as a global collection.
	 */

	private void SetFxImportances()
	{
		// default for device
		m_fxImportance = new Dictionary<string, FxImportance>(70);
		// Tier-specific entries are added first, then the shared list. Q0 gets no scene-specific
		// entries, so those names fall back to GENERAL_MAX_FX_DISTANCE there. PC gets long
		// distances for the water and lava effects, and other tiers get a single entry. Each name
		// can be added only once, because SetFxImportance uses Dictionary.Add, which throws on a
		// duplicate key. The Sinny name appears twice in the switch, which works only because just
		// one branch runs.
		switch (m_deviceGfxPerformance){
		case OOB.DeviceGfxPerformance.Q5_PC:
			SetFxImportance("fx_WaterFog", 200.0f);
			SetFxImportance("fx_Waterfall_Splashes", 500.0f);
			SetFxImportance("fx_Waterfall", 500.0f);
			SetFxImportance("fx_Lava_Glow", 500.0f);
			SetFxImportance("fx_Lava_Drips", 500.0f);
			SetFxImportance("fx_Lava_Fire", 250.0f);
			SetFxImportance("fx_Fire_Glow", 150.0f);
			SetFxImportance("fx_Aztec_Fire", 300.0f);

			SetFxImportance("fx_Lava_DrippyFall_1", 300.0f);
			SetFxImportance("fx_Lava_DrippyFall_2", 300.0f);
			SetFxImportance("fx_Lava_DrippyFall_3", 300.0f);
			SetFxImportance("fx_Lava_DrippyFall_3_Sinny", 300.0f);
			SetFxImportance("fx_Lava_Splash_1", 300.0f);
			break;
		case OOB.DeviceGfxPerformance.Q0_Low_NonRetina:
			break;
		default:
			SetFxImportance("fx_Lava_DrippyFall_3_Sinny", 200.0f);
			break;
		}

		// OOB level specific fx
		SetFxImportance("fx_Pickup_Sparkle", 50.0f);
		SetFxImportance("fx_Powerup_Pickup", 250.0f);
		SetFxImportance("fx_Explosion_Fire", 250.0f);
		SetFxImportance("fx_Explosion_Dots", 150.0f);
		SetFxImportance("fx_Explosion_Sparks", 150.0f);
		SetFxImportance("fx_Explosion_Glow", 150.0f);
		SetFxImportance("fx_Exhaust_FirePuffs(low)", 50.0f);
		SetFxImportance("fx_Exhaust_Flames(low)", 50.0f);
		SetFxImportance("fx_TireSmoke(low)", 50.0f);
		SetFxImportance("fx_Rocket_Smoke", 250.0f);
		SetFxImportance("fx_Rocket_Smoke 2", 250.0f);
		SetFxImportance("fx_Rocket_Smoke 3", 250.0f);
		SetFxImportance("fx_Flamethrower_Base", GENERAL_MAX_FX_DISTANCE);
		SetFxImportance("fx_Flamethrower_Base_Long", GENERAL_MAX_FX_DISTANCE);
		SetFxImportance("fx_Flamethrower_Embers", GENERAL_MAX_FX_DISTANCE);
		SetFxImportance("fx_Flamethrower_Embers_Fast", GENERAL_MAX_FX_DISTANCE);
		SetFxImportance("fx_Flamethrower_FirePuffs", GENERAL_MAX_FX_DISTANCE);
		SetFxImportance("fx_Flamethrower_FirePuffs_Long", GENERAL_MAX_FX_DISTANCE);
		SetFxImportance("fx_Flamethrower_Flames", GENERAL_MAX_FX_DISTANCE);
		SetFxImportance("fx_Flamethrower_Flames_Fast", GENERAL_MAX_FX_DISTANCE);
		SetFxImportance("fx_Flamethrower_Glow", GENERAL_MAX_FX_DISTANCE);
		SetFxImportance("fx_OnFire",GENERAL_MAX_FX_DISTANCE);
		SetFxImportance("fx_OnFire 2",GENERAL_MAX_FX_DISTANCE);	
		SetFxImportance("fx_OnFire 3",GENERAL_MAX_FX_DISTANCE);	
		SetFxImportance("fx_OnFire 4",GENERAL_MAX_FX_DISTANCE);
		SetFxImportance("fx_OnFire_Embers", GENERAL_MAX_FX_DISTANCE);
		SetFxImportance("fx_Fire_Tracks", GENERAL_MAX_FX_DISTANCE);
		SetFxImportance("fx_Railgun_IdleFx_ChargeDots Drain 1",150.0f);
		SetFxImportance("fx_Railgun_IdleFx_ChargeDots Drain 2",150.0f);
		SetFxImportance("fx_Railgun_IdleFx_ChargeDots Drain 3",150.0f);
		SetFxImportance("fx_Railgun_HitFx_Smoke Slow 1",500.0f);
		SetFxImportance("fx_Railgun_HitFx_Smoke Slow 2",500.0f);
		SetFxImportance("fx_Railgun_HitFx_Lightning Drain 1",500.0f);
		SetFxImportance("fx_Railgun_HitFx_Lightning Drain 2",500.0f);
		SetFxImportance("fx_Railgun_HitFx_Lightning Drain 3",500.0f);
		SetFxImportance("fx_Railgun_Drop_Lightning1",500.0f);
		SetFxImportance("fx_Railgun_Drop_Lightning2",500.0f);
		SetFxImportance("fx_Railgun_Drop_Lightning3",500.0f);

		{
			// fx_race_warp_text, fx_energy_pickup, fx_shortcut_warp and fx_finish are also matched
			// by name in FindAllWorldParticles. That method destroys fx_finish objects instead of
			// registering them.
			SetFxImportance("fx_arrow", 500.0f);					// arrows
			SetFxImportance("fx_race_warp_text", 500.0f);			// Main racing effect
			SetFxImportance("fx_energy_pickup", 500.0f);			// Main racing effect
			SetFxImportance("fx_shortcut_warp", 500.0f);			// Main racing effect
			SetFxImportance("fx_finish", 500.0f);					// Main racing effect
		}

		// These very large distances pass the camera-distance test everywhere in practice, so
		// these effects stay enabled whenever the other FxAllowed conditions hold.
		SetFxImportance("fx_PortalRock_Dust", 100000f); // Portal Rocks - showing whole the time
		SetFxImportance("fx_PortalRock_Shine", 10000f); // Portal Rocks - showing whole the time
	}

	/// <summary>
	/// Clears the singleton and destroys the FX root, which also destroys every effect still
	/// parented under it.
	/// </summary>
	void OnDestroy()
	{
		sm_Instance = null;
	
		if (sm_FXGroup != null)
		{
			MonoBehaviour.Destroy(sm_FXGroup);
		}
		sm_FXGroup = null;
	}

	#endregion

	/// <summary>
	/// Refills both shader tables. It relies on m_deviceGfxPerformance and m_defaultCarShaderNames,
	/// which Awake sets before calling it.
	/// </summary>
	public void CacheShaders()
	{
		CacheCarShaders();
		CacheWeaponShaders();
	}

	private void CacheCarShaders()
	{
		// Mobile tiers load dedicated body, glass and badge shaders from assets. Q0 uses its own
		// body and glass shaders but the Q1 badge, and brake and paint come from Shader.Find on
		// the default names. PC and unlisted tiers take all five shaders by name. Shader.Find
		// yields null for an unknown name, so a missing shader leaves a null slot.
		switch (m_deviceGfxPerformance)
		{
		case OOB.DeviceGfxPerformance.Q0_Low_NonRetina:
			m_regularShaders[(int)CarMaterials.CAR_BODY] = (Shader)SystemAssets.Load("Shaders/iOS/Car body Q0");
			m_regularShaders[(int)CarMaterials.CAR_GLASS] = (Shader)SystemAssets.Load("Shaders/iOS/Car glass Q0");
			m_regularShaders[(int)CarMaterials.CAR_BRAKE] = Shader.Find(m_defaultCarShaderNames[(int)CarMaterials.CAR_BRAKE]);
			m_regularShaders[(int)CarMaterials.CAR_PAINT] = Shader.Find(m_defaultCarShaderNames[(int)CarMaterials.CAR_PAINT]);
			m_regularShaders[(int)CarMaterials.CAR_BADGE] = (Shader)SystemAssets.Load("Shaders/iOS/Car badge Q1");
			break;
		case OOB.DeviceGfxPerformance.Q1_Medium_NonRetina:
		case OOB.DeviceGfxPerformance.Q2_Medium_Retina:
		case OOB.DeviceGfxPerformance.Q3_High_Retina:
		case OOB.DeviceGfxPerformance.Q4_High_NonRetina:
			m_regularShaders[(int)CarMaterials.CAR_BODY] = (Shader)SystemAssets.Load("Shaders/iOS/Car body Q1");
			m_regularShaders[(int)CarMaterials.CAR_GLASS] = (Shader)SystemAssets.Load("Shaders/iOS/Car glass Q1");
			m_regularShaders[(int)CarMaterials.CAR_BRAKE] = Shader.Find(m_defaultCarShaderNames[(int)CarMaterials.CAR_BRAKE]);
			m_regularShaders[(int)CarMaterials.CAR_PAINT] = Shader.Find(m_defaultCarShaderNames[(int)CarMaterials.CAR_PAINT]);
			m_regularShaders[(int)CarMaterials.CAR_BADGE] = (Shader)SystemAssets.Load("Shaders/iOS/Car badge Q1");
			break;
		case OOB.DeviceGfxPerformance.Q5_PC:
		default:
			for(int itr = 0; itr < (int)CarMaterials.NUM_CAR_MATERIALS;++itr)
			{
				m_regularShaders[itr] = Shader.Find(m_defaultCarShaderNames[itr]);
			}
			break;
		}

		// The legacy body shader is looked up on every tier. The paint shader list is loaded only
		// the first time.
		m_oldOOBShader = Shader.Find("OOB/OOB Car body");

		if(m_carPaintShaderList == null)
		{
			m_carPaintShaderList = FxCarPaintShaderList.Load();
		}
	}

	/// <summary>
	/// Clears every slot first. Only mobile tiers then fill the clay, railgun and warpgun slots and
	/// turn replacement on. On PC or unlisted tiers, m_replaceWeaponShaders keeps its previous
	/// value, which starts as false.
	/// </summary>
	private void CacheWeaponShaders()
	{
		// no replacements by default
		for (int itr = 0; itr < (int)WeaponColorizer.PowerupShaders.COUNT; ++itr)
		{
			m_weaponShaders[itr] = null;
		}

		switch (m_deviceGfxPerformance)
		{
		case OOB.DeviceGfxPerformance.Q0_Low_NonRetina:
		case OOB.DeviceGfxPerformance.Q1_Medium_NonRetina:
		case OOB.DeviceGfxPerformance.Q2_Medium_Retina:
		case OOB.DeviceGfxPerformance.Q3_High_Retina:
		case OOB.DeviceGfxPerformance.Q4_High_NonRetina:
			m_weaponShaders[(int)WeaponColorizer.PowerupShaders.CLAY_SHADER] = (Shader)SystemAssets.Load("Shaders/iOS/Weapons/Weapon shader Q1");
			m_weaponShaders[(int)WeaponColorizer.PowerupShaders.RAILGUN_SHADER] = (Shader)SystemAssets.Load("Shaders/iOS/Weapons/Railgun shader Q1");
			m_weaponShaders[(int)WeaponColorizer.PowerupShaders.WARPGUN_SHADER] = (Shader)SystemAssets.Load("Shaders/iOS/Weapons/Warpgun Weapon shader Q1");
			m_replaceWeaponShaders = true;
			break;
		}
	}

	/// <summary>
	/// Returns null when replacement is off. Otherwise it returns the slot for Id, which is null
	/// for any id other than the three that CacheWeaponShaders fills.
	/// </summary>
	public Shader GetWeaponReplacementShader(WeaponColorizer.PowerupShaders Id)
	{
		if (!m_replaceWeaponShaders)
		{
			return null;
		}

		return m_weaponShaders[(int)Id];
	}
	
	/*
	 * Resources for garage are loaded/unloaded all at once (reloading is just replacing all of them.)
	 */
	private void LoadGarageParticleResources()
	{
	}



	/*
	 * This removes pointers to the resources in the scripts.  This allows the next garage to load its own replacements.
	 */
	public void UnloadGarageResources()
	{
	}

	/// <summary>
	/// Destroys each cached game resource that LoadParticleResources loads. The fields up to
	/// m_warpgunSplashFxGlow are also set to null. The fields after that keep their references, so
	/// LoadParticleResources reloads them only once Unity's overloaded == reports the destroyed
	/// object as null.
	/// </summary>
	public void UnloadGameResources()
	{
		if (m_exhaustFlames != null)
		{
			Destroy(m_exhaustFlames);
		}
		m_exhaustFlames=null;
		if (m_exhaustFirePuffs != null)
		{
			Destroy(m_exhaustFirePuffs);
		}
		m_exhaustFirePuffs = null;
		if (m_exhaustGlow)
		{
			Destroy(m_exhaustGlow);
		}
		m_exhaustGlow = null;
		if (m_tireSmokeBlender != null)
		{
			Destroy(m_tireSmokeBlender);
		}
		m_tireSmokeBlender = null;
		if (m_flamethrowerBase != null)
		{
			Destroy(m_flamethrowerBase);
		}
		m_flamethrowerBase = null;
		if (m_flamethrowerFirePuffs != null)
		{
			Destroy(m_flamethrowerFirePuffs);
		}
		m_flamethrowerFirePuffs = null;
		if (m_flamethrowerFlames != null)
		{
			Destroy(m_flamethrowerFlames);
		}
		m_flamethrowerFlames = null;
		if (m_flamethrowerEmbers != null)
		{
			Destroy(m_flamethrowerEmbers);
		}
		m_flamethrowerEmbers = null;
		if (m_scorchMarkFire != null)
		{
			Destroy(m_scorchMarkFire);
		}
		m_scorchMarkFire = null;
		// Fire-track blenders and materials use index 0 for the normal variant and 1 for the hot
		// one, matching the load order in LoadParticleResources.
		if(m_fireTracksFx[1] != null)
		{
			Destroy(m_fireTracksFx[1]);
		}
		m_fireTracksFx[1] = null;
		if(m_fireTracksFx[0] != null)
		{
			Destroy(m_fireTracksFx[0]);
		}
		m_fireTracksFx[0] = null;
		if (m_wrongWayFx != null)
		{
			Destroy(m_wrongWayFx);
		}
		m_wrongWayFx = null;
		if (m_warpExitGlowFx != null)
		{
			Destroy(m_warpExitGlowFx);
		}
		m_warpExitGlowFx = null;
		if (m_warpExitShineFx != null)
		{
			Destroy(m_warpExitShineFx);
		}
		m_warpExitShineFx = null;
		if (m_warpHitFx != null)
		{
			Destroy(m_warpHitFx);
		}
		m_warpHitFx = null;
		if (m_warpgunLaunchFxChargeDots != null)
		{
			Destroy(m_warpgunLaunchFxChargeDots);
		}
		m_warpgunLaunchFxChargeDots = null;
		if (m_warpgunLaunchFxChargeSparks != null)
		{
			Destroy(m_warpgunLaunchFxChargeSparks);
		}
		m_warpgunLaunchFxChargeSparks = null;
		if (m_warpgunIdleFxElectricity != null)
		{
			Destroy(m_warpgunIdleFxElectricity);
		}
		m_warpgunIdleFxElectricity = null;
		if (m_warpgunIdleFxSparks != null)
		{
			Destroy(m_warpgunIdleFxSparks);
		}
		m_warpgunIdleFxSparks = null;
		if (m_warpgunSplashFx != null)
		{
			Destroy(m_warpgunSplashFx);
		}
		m_warpgunSplashFx = null;
		if (m_warpgunSplashFxGlow != null)
		{
			Destroy(m_warpgunSplashFxGlow);
		}
		m_warpgunSplashFxGlow = null;
		if (m_timeBombGlowFx != null)
		{
			Destroy(m_timeBombGlowFx);
		}
		if (m_timeBombFlashing != null)
		{
			Destroy(m_timeBombFlashing);
		}
		if (m_timeBombFlashingFrantic != null)
		{
			Destroy(m_timeBombFlashingFrantic);
		}
		if (m_collisionSparksFx != null)
		{
			Destroy(m_collisionSparksFx);
		}
		if (m_flamethrowerGlow != null)
		{
			Destroy(m_flamethrowerGlow);
		}
		if (m_flamegunPilotLight[0] != null)
		{
			Destroy(m_flamegunPilotLight[0]);
		}
		if (m_flamegunPilotLight[1] != null)
		{
			Destroy(m_flamegunPilotLight[1]);
		}
		if (m_flamegunFireSpray1[0] != null)
		{
			Destroy(m_flamegunFireSpray1[0]);
		}
		if (m_flamegunFireSpray2[0] != null)
		{
			Destroy(m_flamegunFireSpray2[0]);
		}
		if (m_flamegunFireSpray1[1] != null)
		{
			Destroy(m_flamegunFireSpray1[1]);
		}
		if (m_flamegunFireSpray2[1] != null)
		{
			Destroy(m_flamegunFireSpray2[1]);
		}

		if (m_OnFireRes1 != null)
		{
			Destroy(m_OnFireRes1);
		}
		if (m_OnFireRes2 != null)
		{
			Destroy(m_OnFireRes2);
		}
		if (m_OnFireRes3 != null)
		{
			Destroy(m_OnFireRes3);
		}
		if (m_OnFireRes4 != null)
		{
			Destroy(m_OnFireRes4);
		}
		if (m_OnFireEmbers != null)
		{
			Destroy(m_OnFireEmbers);
		}

		if (m_timeBombAOE != null)
		{
			Destroy(m_timeBombAOE);
		}
		if (m_warpgunAOE != null)
		{
			Destroy(m_warpgunAOE);
		}
		if (m_railgunBeam[0] != null)
		{
			Destroy(m_railgunBeam[0]);
		}
		if (m_railgunBeam[1] != null)
		{
			Destroy(m_railgunBeam[1]);
		}
		if (m_railgunBeam[2] != null)
		{
			Destroy(m_railgunBeam[2]);
		}
		if (m_railgunBeamSparkles[0] != null)
		{
			Destroy(m_railgunBeamSparkles[0]);
		}
		if (m_railgunBeamSparkles[1] != null)
		{
			Destroy(m_railgunBeamSparkles[1]);
		}
		if (m_railgunBeamSparkles[2] != null)
		{
			Destroy(m_railgunBeamSparkles[2]);
		}
		if (m_railgunLaunchFxGlow[0] != null)
		{
			Destroy(m_railgunLaunchFxGlow[0]);
		}
		if (m_railgunLaunchFxGlow[1] != null)
		{
			Destroy(m_railgunLaunchFxGlow[1]);
		}
		if (m_railgunLaunchFxGlow[2] != null)
		{
			Destroy(m_railgunLaunchFxGlow[2]);
		}
		if (m_railgunHitFxGlow != null)
		{
			Destroy(m_railgunHitFxGlow);
		}
		if (m_railgunHitFxLightning[0] != null)
		{
			Destroy(m_railgunHitFxLightning[0]);
		}
		if (m_railgunHitFxLightning[1] != null)
		{
			Destroy(m_railgunHitFxLightning[1]);
		}
		if (m_railgunHitFxLightning[2] != null)
		{
			Destroy(m_railgunHitFxLightning[2]);
		}
		if (m_railgunHitFxSparks != null)
		{
			Destroy(m_railgunHitFxSparks);
		}
		if (m_railgunHitFxSparkle != null)
		{
			Destroy(m_railgunHitFxSparkle);
		}
		if (m_railgunHitFxSmoke[0] != null)
		{
			Destroy(m_railgunHitFxSmoke[0]);
		}
		if (m_railgunHitFxSmoke[1] != null)
		{
			Destroy(m_railgunHitFxSmoke[1]);
		}
		if (m_railgunIdleFxLightning[0] != null)
		{
			Destroy(m_railgunIdleFxLightning[0]);
		}
		if (m_railgunIdleFxLightning[1] != null)
		{
			Destroy(m_railgunIdleFxLightning[1]);
		}
		if (m_railgunIdleFxLightning[2] != null)
		{
			Destroy(m_railgunIdleFxLightning[2]);
		}
		if (m_railgunIdleFxChargeDots[0] != null)
		{
			Destroy(m_railgunIdleFxChargeDots[0]);
		}
		if (m_railgunIdleFxChargeDots[1] != null)
		{
			Destroy(m_railgunIdleFxChargeDots[1]);
		}
		if (m_railgunIdleFxChargeDots[2] != null)
		{
			Destroy(m_railgunIdleFxChargeDots[2]);
		}
		if (m_railgunIdleFxChargeCore[0] != null)
		{
			Destroy(m_railgunIdleFxChargeCore[0]);
		}
		if (m_railgunIdleFxChargeCore[1] != null)
		{
			Destroy(m_railgunIdleFxChargeCore[1]);
		}
		if (m_railgunIdleFxChargeCore[2] != null)
		{
			Destroy(m_railgunIdleFxChargeCore[2]);
		}
		if (m_railgunDropLightningFx[0] != null)
		{
			Destroy(m_railgunDropLightningFx[0]);
		}
		if (m_railgunDropLightningFx[1] != null)
		{
			Destroy(m_railgunDropLightningFx[1]);
		}
		if (m_railgunDropLightningFx[2] != null)
		{
			Destroy(m_railgunDropLightningFx[2]);
		}

		if (m_rocketLaunchFx_Glow[0] != null)
		{
			Destroy(m_rocketLaunchFx_Glow[0]);
		}
		if (m_rocketLaunchFx_Glow[1] != null)
		{
			Destroy(m_rocketLaunchFx_Glow[1]);
		}
		if (m_rocketLaunchFx_Glow[2] != null)
		{
			Destroy(m_rocketLaunchFx_Glow[2]);
		}
		if (m_rocketFx_Exhaust[0] != null)
		{
			Destroy(m_rocketFx_Exhaust[0]);
		}
		if (m_rocketFx_Exhaust[1] != null)
		{
			Destroy(m_rocketFx_Exhaust[1]);
		}
		if (m_rocketFx_Exhaust[2] != null)
		{
			Destroy(m_rocketFx_Exhaust[2]);
		}
		if (m_rocketFx_FirePuffs[0] != null)
		{
			Destroy(m_rocketFx_FirePuffs[0]);
		}
		if (m_rocketFx_FirePuffs[1] != null)
		{
			Destroy(m_rocketFx_FirePuffs[1]);
		}
		if (m_rocketFx_FirePuffs[2] != null)
		{
			Destroy(m_rocketFx_FirePuffs[2]);
		}
		if (m_rocketFx_Smoke[0] != null)
		{
			Destroy(m_rocketFx_Smoke[0]);
		}
		if (m_rocketFx_Smoke[1] != null)
		{
			Destroy(m_rocketFx_Smoke[1]);
		}
		if (m_rocketFx_Smoke[2] != null)
		{
			Destroy(m_rocketFx_Smoke[2]);
		}
		if (m_rocketBlinking != null)
		{
			Destroy(m_rocketBlinking);
		}

		if (m_groundExplosionSand != null)
		{
			Destroy(m_groundExplosionSand);
		}
		if(m_groundExplosionDirt != null)
		{
			Destroy(m_groundExplosionDirt);
		}
		if(m_groundExplosionWater != null)
		{
			Destroy(m_groundExplosionWater);
		}
		if (m_debrisFire != null)
		{
			Destroy(m_debrisFire);
		}
		if (m_debrisSmoke != null)
		{
			Destroy(m_debrisSmoke);
		}
		if (m_oobEmbers != null)
		{
			Destroy(m_oobEmbers);
		}
		if (m_oobGlow != null)
		{
			Destroy(m_oobGlow);
		}
		if (m_pickupExplode != null)
		{
			Destroy(m_pickupExplode);
		}

		if (m_popupScoreFx1 != null)
		{
			Destroy(m_popupScoreFx1);
		}
		if (m_popupScoreFx2 != null)
		{
			Destroy(m_popupScoreFx2);
		}
		if (m_popupScoreFx3 != null)
		{
			Destroy(m_popupScoreFx3);
		}

		if (m_addCanisterSplash != null)
		{
			Destroy(m_addCanisterSplash);
		}
		if (m_addCanisterChurn != null)
		{
			Destroy(m_addCanisterChurn);
		}
		if (m_addCanisterChurnShimmer != null)
		{
			Destroy(m_addCanisterChurnShimmer);
		}
		if (m_whiteBarFx != null)
		{
			Destroy(m_whiteBarFx);
		}

		if (m_airTrickSplash != null)
		{
			Destroy(m_airTrickSplash);
		}
		if (m_airTrickSplashShimmer != null)
		{
			Destroy(m_airTrickSplashShimmer);
		}

		if (m_raceOverParticles != null)
		{
			Destroy(m_raceOverParticles);
		}

		if (m_airContrailsPrefab != null)
		{
			Destroy(m_airContrailsPrefab);
		}

		if (m_charredDissolveTex != null)
		{
			Destroy(m_charredDissolveTex);
		}
		if (m_hullCharredMaterial != null)
		{
			Destroy(m_hullCharredMaterial);
		}
		if (m_hullPhasedMaterial != null)
		{
			Destroy(m_hullPhasedMaterial);
		}

		if(m_fireTracksMaterial[1] != null)
		{
			Destroy(m_fireTracksMaterial[1]);
		}
		if(m_fireTracksMaterial[0] != null)
		{
			Destroy(m_fireTracksMaterial[0]);
		}

		if (m_portalRockFx != null)
		{
			Destroy(m_portalRockFx);
		}

		if (m_staticPortalFx != null)
		{
			Destroy(m_staticPortalFx);
		}

	}

	/// <summary>
	/// Maps an effect name to a tier-specific asset path. For example, fx_OnFire becomes
	/// Particles/IOS/fx_OnFire_IOS on any mobile tier and Particles/fx_OnFire on PC or unlisted
	/// tiers.
	/// </summary>
	private string DeviceResourceName(string name)
	{
		switch (m_deviceGfxPerformance)
		{
		case OOB.DeviceGfxPerformance.Q0_Low_NonRetina:
		case OOB.DeviceGfxPerformance.Q1_Medium_NonRetina:
		case OOB.DeviceGfxPerformance.Q2_Medium_Retina:
		case OOB.DeviceGfxPerformance.Q3_High_Retina:
		case OOB.DeviceGfxPerformance.Q4_High_NonRetina:
			return "Particles/IOS/" + name + "_IOS";
		default: 
			return "Particles/" + name; 
		}
	}


	/// <summary>
	/// Each field is loaded only when it is null, so a repeat call reloads just the entries that
	/// are missing. UI, air-contrail, hull, fire-track material and portal resources use fixed
	/// paths that bypass DeviceResourceName, so every tier loads the same asset for them.
	/// </summary>
	private IEnumerator LoadParticleResources()
	{
		if (m_exhaustFlames == null)
		{
			// Each ParticleBlender receives a pair of resource names: a low and high variant, or a
			// normal variant with a long, fast or hot counterpart.
			m_exhaustFlames = new ParticleBlender(DeviceResourceName("fx_Exhaust_Flames(low)"),
			                                                       DeviceResourceName("fx_Exhaust_Flames(high)"));
		}
		if (m_exhaustFirePuffs == null)
		{
			m_exhaustFirePuffs = new ParticleBlender(DeviceResourceName("fx_Exhaust_FirePuffs(low)"), 
			                                                          DeviceResourceName("fx_Exhaust_FirePuffs(high)"));
		}
		if (m_exhaustGlow == null)
		{
			m_exhaustGlow = new ParticleBlender(DeviceResourceName("fx_Exhaust_Glow(low)"), 
			                                                     DeviceResourceName("fx_Exhaust_Glow(high)"));
		}
		if (m_tireSmokeBlender == null)
		{
			m_tireSmokeBlender = new ParticleBlender(DeviceResourceName("fx_TireSmoke(low)"), 
			                                                       DeviceResourceName("fx_TireSmoke(high)"));
		}

		if (m_flamethrowerBase == null)
		{
			m_flamethrowerBase = new ParticleBlender(DeviceResourceName("fx_Flamethrower_Base"), 
			                                                          DeviceResourceName("fx_Flamethrower_Base_Long"));
		}
		if (m_flamethrowerFirePuffs == null)
		{
			m_flamethrowerFirePuffs = new ParticleBlender(DeviceResourceName("fx_Flamethrower_FirePuffs"), 
			                                                               DeviceResourceName("fx_Flamethrower_FirePuffs_Long"));
		}
		if (m_flamethrowerFlames == null)
		{
			m_flamethrowerFlames = new ParticleBlender(DeviceResourceName("fx_Flamethrower_Flames"), 
			                                                            DeviceResourceName("fx_Flamethrower_Flames_Fast"));
		}
		if (m_flamethrowerEmbers == null)
		{
			m_flamethrowerEmbers = new ParticleBlender(DeviceResourceName("fx_Flamethrower_Embers"), 
			                                                            DeviceResourceName("fx_Flamethrower_Embers_Fast"));
		}
		if (m_flamethrowerGlow == null)
		{
			// The (GameObject) casts throw InvalidCastException on an asset of another type,
			// whereas the "as" loads further down yield null.
			m_flamethrowerGlow = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Flamethrower_Glow"));
		}
		if (m_scorchMarkFire == null)
		{
			m_scorchMarkFire = new ParticleBlender(DeviceResourceName("fx_ScorchMark_Fire"),
			                                                        DeviceResourceName("fx_ScorchMark_Fire_Low"));
		}
		if(m_fireTracksFx[0] == null)
		{
			m_fireTracksFx[0] = new ParticleBlender(DeviceResourceName("fx_Fire_Tracks"),
			                                        DeviceResourceName("fx_Fire_Tracks_Fast"));
		}
		if(m_fireTracksFx[1] == null)
		{
			m_fireTracksFx[1] = new ParticleBlender(DeviceResourceName("fx_Fire_Tracks_Hot"),
			                                        DeviceResourceName("fx_Fire_Tracks_Hot_And_Fast"));
		}
		if (m_wrongWayFx == null)
		{
			m_wrongWayFx = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Wrong_Way"));
		}

		if (m_warpExitGlowFx == null)
		{
			m_warpExitGlowFx = (GameObject)SystemAssets.Load(DeviceResourceName("fx_PortalExit_Glow"));
		}
		if (m_warpExitShineFx == null)
		{
			m_warpExitShineFx = (GameObject)SystemAssets.Load(DeviceResourceName("fx_PortalExit_Shine"));
		}
		if (m_warpHitFx == null)
		{
			m_warpHitFx = (GameObject)SystemAssets.Load(DeviceResourceName("fx_PortalHitFx_Splash"));
		}
		if (m_warpgunLaunchFxChargeDots == null)
		{
			m_warpgunLaunchFxChargeDots = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Portalgun_Launch_ChargeDots"));
		}
		if (m_warpgunLaunchFxChargeSparks == null)
		{
			m_warpgunLaunchFxChargeSparks = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Portalgun_Launch_ChargeSparks"));
		}
		if (m_warpgunIdleFxElectricity == null)
		{
			m_warpgunIdleFxElectricity = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Portalgun_Idle_Electricity"));
		}
		if (m_warpgunIdleFxSparks == null)
		{
			m_warpgunIdleFxSparks = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Portalgun_Idle_Sparks"));
		}
		if (m_warpgunSplashFx == null)
		{
			m_warpgunSplashFx = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Portalgun_Open_Splash"));
		}
		if (m_warpgunSplashFxGlow == null)
		{
			m_warpgunSplashFxGlow = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Portalgun_Open_Glow"));
		}
		if (m_timeBombGlowFx == null)
		{
			m_timeBombGlowFx = (GameObject)SystemAssets.Load(DeviceResourceName("fx_TimeBomb_Launch"));
		}
		if (m_timeBombFlashing == null)
		{
			m_timeBombFlashing = (GameObject)SystemAssets.Load(DeviceResourceName("fx_TimeBomb_Flashing"));
		}
		if (m_timeBombFlashingFrantic == null)
		{
			m_timeBombFlashingFrantic = (GameObject)SystemAssets.Load(DeviceResourceName("fx_TimeBomb_Flashing_Frantic"));
		}
		if (m_collisionSparksFx == null)
		{
			m_collisionSparksFx = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Collision_Sparks"));
		}
		// Flamegun arrays use index 0 for the normal effect and 1 for the hot one.
		// UnloadGameResources destroys the same indices.
		if (m_flamegunPilotLight[0] == null)
		{
			m_flamegunPilotLight[0] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Flamegun_PilotLight"));
		}
		if (m_flamegunPilotLight[1] == null)
		{
			m_flamegunPilotLight[1] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Flamegun_PilotLight_Hot"));
		}
		if (m_flamegunFireSpray1[0] == null)
		{
			m_flamegunFireSpray1[0] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Flamegun_FireSpray"));
		}
		if (m_flamegunFireSpray2[0] == null)
		{
			m_flamegunFireSpray2[0] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Flamegun_FireSprayCore"));
		}
		if (m_flamegunFireSpray1[1] == null)
		{
			m_flamegunFireSpray1[1] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Flamegun_FireSpray_Hot"));
		}
		if (m_flamegunFireSpray2[1] == null)
		{
			m_flamegunFireSpray2[1] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Flamegun_FireSprayCore_Hot"));
		}
		
		if (m_OnFireRes1 == null)
		{
			m_OnFireRes1 = (GameObject)SystemAssets.Load(DeviceResourceName("fx_OnFire"));
		}
		if (m_OnFireRes2 == null)
		{
			m_OnFireRes2 = (GameObject)SystemAssets.Load(DeviceResourceName("fx_OnFire 2"));
		}
		if (m_OnFireRes3 == null)
		{
			m_OnFireRes3 = (GameObject)SystemAssets.Load(DeviceResourceName("fx_OnFire 3"));
		}
		if (m_OnFireRes4 == null)
		{
			m_OnFireRes4 = (GameObject)SystemAssets.Load(DeviceResourceName("fx_OnFire 4"));
		}
		if (m_OnFireEmbers == null)
		{
			m_OnFireEmbers = (GameObject)SystemAssets.Load(DeviceResourceName("fx_OnFire_Embers"));
		}

		if (m_timeBombAOE == null)
		{
			m_timeBombAOE = (GameObject)SystemAssets.Load(DeviceResourceName("fx_TimeBomb_Dust_AOE"));
		}
		
		if (m_warpgunAOE == null)
		{
			m_warpgunAOE = (GameObject)SystemAssets.Load(DeviceResourceName("fx_WarpGun_AOE"));
		}

		// The three-slot railgun arrays hold the Drain 1, 2 and 3 variants in order, so code
		// indexing them must stay within 0 to 2.
		if (m_railgunBeam[0] == null)
		{
			m_railgunBeam[0] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_Beam Drain 1"));
		}
		if (m_railgunBeam[1] == null)
		{
			m_railgunBeam[1] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_Beam Drain 2"));
		}
		if (m_railgunBeam[2] == null)
		{
			m_railgunBeam[2] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_Beam Drain 3"));
		}
		if (m_railgunBeamSparkles[0] == null)
		{
			m_railgunBeamSparkles[0] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_Beam_Sparkles Drain 1"));
		}
		if (m_railgunBeamSparkles[1] == null)
		{
			m_railgunBeamSparkles[1] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_Beam_Sparkles Drain 2"));
		}
		if (m_railgunBeamSparkles[2] == null)
		{
			m_railgunBeamSparkles[2] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_Beam_Sparkles Drain 3"));
		}
		if (m_railgunLaunchFxGlow[0] == null)
		{
			m_railgunLaunchFxGlow[0] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_LaunchFx_Glow1"));
		}
		if (m_railgunLaunchFxGlow[1] == null)
		{
			m_railgunLaunchFxGlow[1] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_LaunchFx_Glow2"));
		}
		if (m_railgunLaunchFxGlow[2] == null)
		{
			m_railgunLaunchFxGlow[2] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_LaunchFx_Glow3"));
		}
		if (m_railgunHitFxGlow == null)
		{
			m_railgunHitFxGlow = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_HitFx_Glow"));
		}
		if (m_railgunHitFxLightning[0] == null)
		{
			m_railgunHitFxLightning[0] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_HitFx_Lightning Drain 1"));
		}
		if (m_railgunHitFxLightning[1] == null)
		{
			m_railgunHitFxLightning[1] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_HitFx_Lightning Drain 2"));
		}
		if (m_railgunHitFxLightning[2] == null)
		{
			m_railgunHitFxLightning[2] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_HitFx_Lightning Drain 3"));
		}
		if (m_railgunHitFxSparks == null)
		{
			m_railgunHitFxSparks = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_HitFx_Sparks"));
		}
		if (m_railgunHitFxSparkle == null)
		{
			m_railgunHitFxSparkle = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_HitFx_Sparkle"));
		}
		if (m_railgunHitFxSmoke[0] == null)
		{
			m_railgunHitFxSmoke[0] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_HitFx_Smoke Slow 1"));
		}
		if (m_railgunHitFxSmoke[1] == null)
		{
			m_railgunHitFxSmoke[1] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_HitFx_Smoke Slow 2"));
		}
		if (m_railgunIdleFxLightning[0] == null)
		{
			m_railgunIdleFxLightning[0] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_IdleFx_Lightning Drain 1"));
		}
		if (m_railgunIdleFxLightning[1] == null)
		{
			m_railgunIdleFxLightning[1] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_IdleFx_Lightning Drain 2"));
		}
		if (m_railgunIdleFxLightning[2] == null)
		{
			m_railgunIdleFxLightning[2] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_IdleFx_Lightning Drain 3"));
		}
		if (m_railgunIdleFxChargeDots[0] == null)
		{
			m_railgunIdleFxChargeDots[0] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_IdleFx_ChargeDots Drain 1"));
		}
		if (m_railgunIdleFxChargeDots[1] == null)
		{
			m_railgunIdleFxChargeDots[1] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_IdleFx_ChargeDots Drain 2"));
		}
		if (m_railgunIdleFxChargeDots[2] == null)
		{
			m_railgunIdleFxChargeDots[2] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_IdleFx_ChargeDots Drain 3"));
		}
		if (m_railgunIdleFxChargeCore[0] == null)
		{
			m_railgunIdleFxChargeCore[0] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_IdleFx_Core Drain 1"));
		}
		if (m_railgunIdleFxChargeCore[1] == null)
		{
			m_railgunIdleFxChargeCore[1] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_IdleFx_Core Drain 2"));
		}
		if (m_railgunIdleFxChargeCore[2] == null)
		{
			m_railgunIdleFxChargeCore[2] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_IdleFx_Core Drain 3"));
		}
		if (m_railgunDropLightningFx[0] == null)
		{
			m_railgunDropLightningFx[0] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_Drop_Lightning1"));
		}
		if (m_railgunDropLightningFx[1] == null)
		{
			m_railgunDropLightningFx[1] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_Drop_Lightning2"));
		}
		if (m_railgunDropLightningFx[2] == null)
		{
			m_railgunDropLightningFx[2] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Railgun_Drop_Lightning3"));
		}

		if (m_rocketLaunchFx_Glow[0] == null)
		{
			m_rocketLaunchFx_Glow[0] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_RocketLaunch_Glow"));
		}
		if (m_rocketLaunchFx_Glow[1] == null)
		{
			m_rocketLaunchFx_Glow[1] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_RocketLaunch_Glow_2"));
		}
		if (m_rocketLaunchFx_Glow[2] == null)
		{
			m_rocketLaunchFx_Glow[2] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_RocketLaunch_Glow_3"));
		}
		if (m_rocketFx_Exhaust[0] == null)
		{
			m_rocketFx_Exhaust[0] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Rocket_Exhaust"));
		}
		if (m_rocketFx_Exhaust[1] == null)
		{
			m_rocketFx_Exhaust[1] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Rocket_Exhaust_2"));
		}
		if (m_rocketFx_Exhaust[2] == null)
		{
			m_rocketFx_Exhaust[2] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Rocket_Exhaust_3"));
		}
		if (m_rocketFx_FirePuffs[0] == null)
		{
			// All three rocket fire-puff slots load the same asset.
			m_rocketFx_FirePuffs[0] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_RocketExhaust_Glow"));
		}
		if (m_rocketFx_FirePuffs[1] == null)
		{
			m_rocketFx_FirePuffs[1] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_RocketExhaust_Glow"));
		}
		if (m_rocketFx_FirePuffs[2] == null)
		{
			m_rocketFx_FirePuffs[2] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_RocketExhaust_Glow"));
		}
		if (m_rocketFx_Smoke[0] == null)
		{
			m_rocketFx_Smoke[0] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Rocket_Smoke"));
		}
		if (m_rocketFx_Smoke[1] == null)
		{
			m_rocketFx_Smoke[1] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Rocket_Smoke 2"));
		}
		if (m_rocketFx_Smoke[2] == null)
		{
			m_rocketFx_Smoke[2] = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Rocket_Smoke 3"));
		}
		if (m_rocketBlinking == null)
		{
			m_rocketBlinking = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Rocket_Blinking"));
		}

		if (m_groundExplosionSand == null)
		{
			m_groundExplosionSand = (GameObject)SystemAssets.Load(DeviceResourceName("fx_GroundExplosion_Sand"));
		}
		if (m_groundExplosionDirt == null)
		{
			m_groundExplosionDirt = (GameObject)SystemAssets.Load(DeviceResourceName("fx_GroundExplosion_Dirt"));
		}
		if (m_groundExplosionWater == null)
		{
			m_groundExplosionWater = (GameObject)SystemAssets.Load(DeviceResourceName("fx_GroundExplosion_Water"));
		}
		if (m_debrisFire == null)
		{
			m_debrisFire = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Debris_Fire"));
		}
		if (m_debrisSmoke == null)
		{
			m_debrisSmoke = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Debris_Smoke"));
		}
		if (m_oobEmbers == null)
		{
			m_oobEmbers = (GameObject)SystemAssets.Load(DeviceResourceName("fx_OOB_Embers"));
		}
		if (m_oobGlow == null)
		{
			m_oobGlow = (GameObject)SystemAssets.Load(DeviceResourceName("fx_OOB_Glow"));
		}
		if (m_pickupExplode == null)
		{
			m_pickupExplode = (GameObject)SystemAssets.Load(DeviceResourceName("fx_Pickup_Explode"));
		}

		// UI effects load from a fixed path for every device tier.
		if (m_popupScoreFx1 == null)
		{
			m_popupScoreFx1 = (GameObject)SystemAssets.Load("Particles/UI/fx_PopUp_Score 1");
		}
		if (m_popupScoreFx2 == null)
		{
			m_popupScoreFx2 = (GameObject)SystemAssets.Load("Particles/UI/fx_PopUp_Score 2");
		}
		if (m_popupScoreFx3 == null)
		{
			m_popupScoreFx3 = (GameObject)SystemAssets.Load("Particles/UI/fx_PopUp_Score 3");
		}

		if (m_addCanisterSplash == null)
		{
			m_addCanisterSplash = (GameObject)SystemAssets.Load("Particles/UI/fx_Meter_AddCanister_Splash");
		}
		if (m_addCanisterChurn == null)
		{
			m_addCanisterChurn = (GameObject)SystemAssets.Load("Particles/UI/fx_Meter_AddCanister_Churn");
		}
		if (m_addCanisterChurnShimmer == null)
		{
			m_addCanisterChurnShimmer = (GameObject)SystemAssets.Load("Particles/UI/fx_Meter_AddCanister_Churn_Shimmer");
		}
		if (m_whiteBarFx == null)
		{
			m_whiteBarFx = (GameObject)SystemAssets.Load("Particles/UI/fx_Meter_WhiteBar");
		}

		if (m_airTrickSplash == null)
		{
			m_airTrickSplash = (GameObject)SystemAssets.Load("Particles/UI/fx_AirTrick_Splash");
		}
		if (m_airTrickSplashShimmer == null)
		{
			m_airTrickSplashShimmer = (GameObject)SystemAssets.Load("Particles/UI/fx_AirTrick_Splash_Shimmer");
		}

		if (m_raceOverParticles == null)
		{
			m_raceOverParticles = (GameObject)SystemAssets.Load("Particles/UI/fx_RaceOver_Particles");
		}

		if (m_airContrailsPrefab == null)
		{
			m_airContrailsPrefab = (GameObject)SystemAssets.Load("AirTricks/AirContrail1");
		}

		if (m_charredDissolveTex == null)
		{
			m_charredDissolveTex = (Texture)SystemAssets.Load("Textures/CharredDissolve");
		}
		if (m_hullCharredMaterial == null)
		{
			m_hullCharredMaterial = SystemAssets.Load("HullFx/CharredHullMat") as Material;
		}
		if (m_hullPhasedMaterial == null)
		{
			m_hullPhasedMaterial = SystemAssets.Load("HullFx/PhasedHullMat") as Material;
		}
		if(m_fireTracksMaterial[0] == null)
		{
			m_fireTracksMaterial[0] = SystemAssets.Load("FireTracks/mat_FireTracks") as Material;
		}
		if(m_fireTracksMaterial[1] == null)
		{
			m_fireTracksMaterial[1] = SystemAssets.Load("FireTracks/mat_FireTracks_Hot") as Material;
		}

		if (m_portalRockFx == null)
		{
			m_portalRockFx = SystemAssets.Load("portal/PortalRockFx") as GameObject;
		}

		if (m_staticPortalFx == null)
		{
			m_staticPortalFx = SystemAssets.Load("portal/StaticPortalFx") as GameObject;
		}


		// Set only after every field above has been attempted. It does not show whether each load
		// found its asset.
		m_fxAllLoaded = true;
		yield break;
	}


	/*
	 * This could use better error detection.  Basically, I never found a way to get the actual name of the
	 * asset I was using.  The more I looked around, the less I could figure out how it is even possible.
	 */
	private void SetFxImportance(string name, float maxDistance)
	{
		// Dictionary.Add throws ArgumentException on a repeated name, so each name can be
		// registered once per dictionary. SetFxImportances builds a new dictionary before adding
		// entries.
		FxImportance fxImportance = new FxImportance( name, maxDistance );
		m_fxImportance.Add(name, fxImportance);
	}



	/* 
	 * When a scene is loaded, all of the cached offers are forgotten.
	 */
	public void ForgetSceneFx()
	{
		// Resets only counts, the camera and the pickup list. Entries above the new zero count
		// stay in m_persistentFx until they are overwritten, and no effect object is destroyed or
		// disabled here.
		m_numPersistentFx = 0;
		m_numHeatHaze = 0;
		m_internalHeatAmount = 0.0f;
		m_numRequestedHeatHaze = 0;
		m_numShadowZones = 0;
		m_numRequestedShadowZones = 0;
		m_numServed = 0;
		m_numServedPrevious = 0;
		m_mainCamera = null;
		m_pickUpInWorldEffectList = new List<GameObject>();
	}

	/* 
	 * When a scene is loaded, all of the cached offers are forgotten.
	 */
	public void ReTallySceneFx()
	{
		// Forgets first so the scans start from zero counts and an empty pickup list. It then
		// registers emitters, heat locators and shadow zones, and only then looks up the camera,
		// falling back to vehicleCameraA. GameObject.Find returns only active objects, so an
		// inactive Main Camera is skipped.
		ForgetSceneFx();

		if (LOG_OUTPUT)
		{
			Debug.Log("Resetting all persistent fx");
		}

		FindAllWorldParticles();
		FindAllHeatHaze();
		FindAllShadowZones();

		m_mainCamera = GameObject.Find("Main Camera");
		if (m_mainCamera == null)
		{
			m_mainCamera = GameObject.Find("vehicleCameraA");
		}
	}

	/// <summary>
	/// May still refer to an object from a previous scene, because ForgetSceneFx leaves these
	/// fields alone.
	/// </summary>
	public GameObject GetraceWarpInWorldEffect()
	{
		return m_raceWarpInWorldEffect;
	}

	public GameObject GetshortcutWarpInWorldEffect()
	{
		return m_shortcutWarpInWorldEffect;
	}

	/// <summary>
	/// Returns the live list, not a copy.
	/// </summary>
	public List<GameObject> GetPickUpInWorldEffect()
	{
		return m_pickUpInWorldEffectList;
	}

	/*
	 * The major intent is to find all of the particle emitters in the scene
	 * and force them to be managed in one global collection.  To automatically
	 * accomplish this task, changes to these particle emitters and any scripts
	 * that may be controlling when/how they are needed are required.
	 */
	private void FindAllWorldParticles()
	{
		// FindObjectsOfType returns only active objects, so emitters on inactive objects are not
		// registered.
		ParticleEmitter[] fxResource = FindObjectsOfType(typeof(ParticleEmitter)) as ParticleEmitter[];
		if (fxResource != null  &&  fxResource.Length > 0)
		{
			for (int itr = 0; itr < fxResource.Length; itr++)
			{
				// Once the array is full, every remaining emitter is skipped with its own log
				// line.
				if (m_numPersistentFx < MAX_PERSISTENT_FX)
				{
					bool  acceptAsManagedFx = true;

					// Patched. Dont manage any FX with auto-destruct.
					// Check for auto destruct, no need to manage!
					ParticleAnimator animation = fxResource[itr].gameObject.GetComponent("ParticleAnimator") as ParticleAnimator;
					// An auto-destructing effect removes itself, which would leave a null entry
					// for ManualUpdate to report. Such effects are left unmanaged.
					if (animation != null  &&  animation.autodestruct)
					{
						Debug.Log("The world contains a particle effect set to auto destruct!  Not managing this one: " + fxResource[itr].gameObject.name);
						acceptAsManagedFx = false;
					}

					if (acceptAsManagedFx)
					{
						// Names are compared case-insensitively but exactly, so an object named
						// "fx_finish(Clone)" does not match.
						if (string.Compare(fxResource[itr].gameObject.name, "fx_finish", true) == 0)
						{
							acceptAsManagedFx = false;//Destroy by each level itself
							Destroy(fxResource[itr].gameObject);	// Destroy the ones in this level
						}
						if (string.Compare(fxResource[itr].gameObject.name, "fx_energy_pickup", true) == 0)
						{
							// Pickup, race warp and shortcut warp objects are recorded here and
							// also remain registered as managed effects.
							m_pickUpInWorldEffectList.Add(fxResource[itr].gameObject);
						}
						if (string.Compare(fxResource[itr].gameObject.name, "fx_race_warp_text", true) == 0)
						{
							m_raceWarpInWorldEffect = fxResource[itr].gameObject;
						}
						if (string.Compare(fxResource[itr].gameObject.name, "fx_shortcut_warp", true) == 0)
						{
							m_shortcutWarpInWorldEffect = fxResource[itr].gameObject;
						}
					}

					if (acceptAsManagedFx)
					{
						// The distance is looked up once and cached in the entry, so later changes
						// to m_fxImportance do not affect it.
						m_persistentFx[m_numPersistentFx].fx = fxResource[itr].gameObject;
						m_persistentFx[m_numPersistentFx].maxDistance = GetFxMaxDistance(fxResource[itr]);
						m_numPersistentFx++;
	
						if (LOG_OUTPUT)
						{
							Debug.Log("+Persistent fx: " + itr + " " + fxResource[itr].gameObject.name + "   (total " + m_numPersistentFx + ")");
						}
					}
				}
				else
				{
					Debug.Log("Tell Morgan to increase the size of MAX_PARTICLE_FX - there are more scene fx than this!");
				}
			}
		}

		// Broadcast after every emitter has been considered, so the message arrives with the
		// persistent array already filled.
		OOB.BroadcastAll("AllParticlesFound", null);
		Debug.Log("Number of persistent fx in this world: " + m_numPersistentFx);
	}


	/*
	 * The major intent is to find all of the HeatHaze Game Objects in the scene
	 * and setup the heat locators.  For convenience in setting up the levels,
	 * the sphere colliders on the heat objects will determine the distance the
	 * heat will be visible from.  This allows level designers to adjust the
	 * perception of heat haze at small vs. large distances.
	 */
	private void FindAllHeatHaze()
	{
		// Every active object named Heat, matched case-insensitively, is a container. Each of its
		// descendants, not only its direct children, becomes one locator.
		m_numRequestedHeatHaze=0;
		m_numHeatHaze=0;
			
		GameObject[] heatResource = FindObjectsOfType(typeof(GameObject)) as GameObject[];
		foreach (GameObject heatResourceTemp in heatResource)
		{
			if (string.Compare(heatResourceTemp.name, "Heat", true) == 0)
			{
				Transform[] heatTransform = heatResourceTemp.GetComponentsInChildren<Transform>();
				// GetComponentsInChildren includes the container's own transform at index 0, hence
				// the start at 1 and the Length > 1 check. A container with no descendants adds
				// nothing.
				if (heatTransform != null  &&  heatTransform.Length > 1)
				{
					// Always skip the transform for the heat parent
					for (int itr = 1; itr < heatTransform.Length; itr++)
					{
						// Counts every requested locator, including those past MAX_HEAT_HAZE, so
						// the log reports the size that would fit them all.
						m_numRequestedHeatHaze++;
						if (m_numHeatHaze < MAX_HEAT_HAZE)
						{
							m_HeatHaze[m_numHeatHaze].position = heatTransform[itr].position;
							if (heatTransform[itr].GetComponent(typeof(SphereCollider)) != null)
							{
								SphereCollider sc = heatTransform[itr].GetComponent(typeof(SphereCollider)) as SphereCollider;
								// Uses the collider's radius field as a world distance without
								// applying the transform's scale. Without a collider, the locator
								// reaches GENERAL_MAX_FX_DISTANCE.
								m_HeatHaze[m_numHeatHaze].radius = sc.radius;
							}
							else
							{
								m_HeatHaze[m_numHeatHaze].radius = GENERAL_MAX_FX_DISTANCE;
							}
							m_numHeatHaze++;
							// Deactivating the marker hides it. GetComponentsInChildren skips
							// inactive objects by default, so a repeated scan of the same scene
							// will not find these locators again.
							heatTransform[itr].gameObject.active = false;
						}
						else
						{
							Debug.Log("This level has more heat zones than we were expecting!  Increase FxManager's MAX_HEAT_HAZE to " + m_numRequestedHeatHaze);
						}
					}
				}
			}
		}
	}


	/// <summary>
	/// Uses the same container scheme as heat haze, but for SHADOWZONE containers. A descendant is
	/// accepted only if it has a SphereCollider, and its transform is stored rather than a
	/// position, so a zone follows later moves of its object. Accepted markers have their renderer
	/// disabled rather than being deactivated.
	/// </summary>
	private void FindAllShadowZones()
	{
		m_numShadowZones = 0;
		m_numRequestedShadowZones = 0;

		GameObject[] fxResource = FindObjectsOfType(typeof(GameObject)) as GameObject[];
		foreach (GameObject fxResourceTemp in fxResource)
		{
			if (string.Compare(fxResourceTemp.name, "SHADOWZONE", true) == 0)
			{
				Transform[] children = fxResourceTemp.GetComponentsInChildren<Transform>();
				if (children != null && children.Length > 1)
				{
					// Always skip the transform for the parent
					for (int itr = 1; itr < children.Length; itr++)
					{
						m_numRequestedShadowZones++;
						if (m_numShadowZones < MAX_SHADOW_ZONES)
						{
							// The collider only qualifies the marker; its radius is never read,
							// because InShadowZone uses a fixed local radius.
							SphereCollider sc = children[itr].GetComponent(typeof(SphereCollider)) as SphereCollider;
							if (sc != null)
							{
								m_ShadowZone[m_numShadowZones].transform = children[itr].transform;
								m_numShadowZones++;
								children[itr].renderer.enabled = false;
							}
							else
							{
								Debug.Log("Only sphere colliders can be used for shadow zones.");
							}
						}
						else
						{
							Debug.Log("This level has more shadow zones than we were expecting!  Increase FxManager's MAX_SHADOW_ZONES to " + m_numRequestedShadowZones);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// InverseTransformPoint maps the position into the zone's local space, including its scale, so
	/// the test is a sphere of local radius 0.5. For example, a zone scaled uniformly to 8 under an
	/// unscaled parent covers points within 4 world units of its centre. Returns false when no
	/// zones are registered.
	/// </summary>
	public bool InShadowZone(Vector3 position)
	{
		for (int itr = 0; itr < m_numShadowZones; itr++)
		{
			Vector3 difference = m_ShadowZone[itr].transform.InverseTransformPoint(position);
			float magnitude = difference.magnitude;
			if (magnitude < 0.5f)
			{
				return true;
			}
		}
		return false;
	}



	/*
	 * Gets the max distance for a potentially particular particle by matching the key words
	 * in the FxImportant list.
	 */
	private float GetFxMaxDistance(ParticleEmitter resource)
	{
		// Drops everything from the first '(' onward. An instance named fx_Rocket_Smoke(Clone)
		// therefore looks up fx_Rocket_Smoke and gets 250. A name with no '(' is used whole, and a
		// name missing from the dictionary gets 100. The resource must be non-null, because its
		// name is read directly.
		float maxDistance = GENERAL_MAX_FX_DISTANCE;
		string lookup = resource.name;
		lookup = lookup.Split(new[] { '(' }, 2)[0];
		FxImportance fxImportanct;
		if(m_fxImportance.TryGetValue(lookup, out fxImportanct))
		{
			maxDistance = fxImportanct.m_maxDistance;
		}
		return maxDistance;
	}
	
		
	/// <summary>
	/// Returns 0 when no camera is recorded, which a caller cannot tell apart from a point at the
	/// camera.
	/// </summary>
	public float DistanceToCamera(Vector3 location)
	{
		float distance = 0.0f;
		if (m_mainCamera)
		{
			distance = (location - m_mainCamera.transform.position).magnitude;
		}
		return distance;
	}

	/// <summary>
	/// A negative dot product between the camera's forward vector and the unit direction to the
	/// point means the point is behind. With no camera, or a point exactly at the camera, the dot
	/// product stays 0 and the result is false. A point exactly to the side also counts as not
	/// behind.
	/// </summary>
	public bool IsBehindCamera(Vector3 location)
    {
        float dot = 0.0f;
        if (m_mainCamera)
        {
            Vector3 direction = Vector3.Normalize(location - m_mainCamera.transform.position);
            Vector3 cameraDir = m_mainCamera.transform.forward;
            dot = Vector3.Dot(cameraDir, direction);
        }
        return dot < 0.0f;
    }

	/// <summary>
	/// Allows an effect only when particles are switched on, a camera is recorded, fewer than
	/// MAX_PARTICLE_FX effects have been served this pass, and the camera distance is strictly
	/// below the effect's maximum. For example, a flamethrower effect at 100 units is refused,
	/// while one at 99.9 is allowed. This overload looks the distance up by name on every call.
	/// </summary>
	private bool FxAllowed(ParticleEmitter resource, Vector3 location)
	{
		// Optimization debugging switch
		if (m_noParticles)
		{
			return false;
		}
		if (m_mainCamera  &&  m_numServed < MAX_PARTICLE_FX) // forcing this limit -- it should never go this high
		{
			Vector3 difference = location - m_mainCamera.transform.position;
			float maxDistance = GetFxMaxDistance(resource);
			return (difference.magnitude < maxDistance) ? true : false;
		}
		return false;
	}

	/// <summary>
	/// Applies the same rules with the distance supplied directly. ManualUpdate calls it with each
	/// entry's cached distance.
	/// </summary>
	private bool FxAllowed(float maxDistance, Vector3 location)
	{
		// Optimization debugging switch
		if (m_noParticles)
		{
			return false;
		}

		if (m_mainCamera  &&  m_numServed < MAX_PARTICLE_FX) // forcing this limit -- it should never go this high
		{
			Vector3 difference = location - m_mainCamera.transform.position;
			return (difference.magnitude < maxDistance) ? true : false;
		}
		return false;
	}

	/// <summary>
	/// Spawns a one-shot effect at location with no rotation and does not register it, so
	/// ManualUpdate never toggles it and the caller must destroy it. It still counts toward
	/// m_numServed. Returns null for a null resource or when FxAllowed refuses, which includes any
	/// call made before a camera is known. The resource must carry a ParticleEmitter, because
	/// GetFxMaxDistance reads its name.
	/// </summary>
	public GameObject	RequestFx(GameObject resource, Vector3 location)
	{
		GameObject newFx = null;

		if (resource == null)
		{
			return null;
		}
		
		if (FxAllowed(resource.particleEmitter, location))
		{
			newFx = (GameObject)Instantiate(resource, location, Quaternion.identity);
			if (sm_FXGroup != null)
			{
				newFx.transform.parent = sm_FXGroup.transform;
			}
			m_numServed++;
		}
		return newFx;
	}

	/// <summary>
	/// Instantiates a copy at the prefab's own position and rotation and registers it with its
	/// cached distance, without any distance check; ManualUpdate enables or disables it later. When
	/// the array is full it returns null and logs only once in the manager's lifetime.
	/// </summary>
	public GameObject RequestPersistentFx(GameObject resource)
	{
		GameObject newFx = null;

		if (resource == null)
		{
			return null;
		}

		if (m_numPersistentFx < MAX_PERSISTENT_FX)
		{
			newFx = (GameObject)Instantiate(resource);
			if (sm_FXGroup != null)
			{
				newFx.transform.parent = sm_FXGroup.transform;
			}
			m_persistentFx[m_numPersistentFx].fx = newFx;
			m_persistentFx[m_numPersistentFx].maxDistance = GetFxMaxDistance(newFx.particleEmitter);
			m_numPersistentFx++;
			
			if (LOG_OUTPUT)
			{
				int lastFx = m_numPersistentFx-1;
				Debug.Log("+Persistent fx: " + lastFx + " " + newFx.name + "   (total " + m_numPersistentFx + ")");
			}
		}
		else if (!m_toldem)
		{
			Debug.Log("Tell Morgan to increase MAX_PARTICLE_FX!");
			m_toldem = true;
		}

		return newFx;
	}

	/// <summary>
	/// Registers an existing object as it is, without instantiating or reparenting it. Pair it with
	/// DestroyPersistentPrefabFx, which unregisters without destroying. The resource must be
	/// non-null, and the method returns false when the array is full.
	/// </summary>
	public bool RequestPersistentPrefabFx(GameObject resource)
	{
		bool enabled = true;

		if (m_numPersistentFx < MAX_PERSISTENT_FX)
		{
			m_persistentFx[m_numPersistentFx].fx = resource;
			m_persistentFx[m_numPersistentFx].maxDistance = GetFxMaxDistance(resource.particleEmitter);
			m_numPersistentFx++;

			if (LOG_OUTPUT)
			{
				int lastFx = m_numPersistentFx - 1;
				Debug.Log("+Persistent fx: " + lastFx + " " + resource.name + "   (total " + m_numPersistentFx + ")");
			}
		}
		else
		{
			if (!m_toldem)
			{
				Debug.Log("Tell Morgan to increase MAX_PARTICLE_FX!");
				m_toldem = true;
			}
			enabled = false;
		}

		return enabled;
	}

	/// <summary>
	/// Skips the distance, budget and registration checks.
	/// </summary>
	public GameObject RequestUIFx(GameObject resource)
	{
		GameObject newFx = null;

		if (resource == null)
		{
			return null;
		}

		// UI fx should always be on
		newFx = (GameObject)Instantiate(resource);
		if (sm_FXGroup != null)
		{
			newFx.transform.parent = sm_FXGroup.transform;
		}
		// A zero local position places the effect at the FX root's position, or at the world
		// origin when there is no root.
		newFx.transform.localPosition = Vector3.zero;

		return newFx;
	}

	/// <summary>
	/// Sets the caller's variable to null, so a second call does nothing. Unity's implicit bool
	/// also treats an already destroyed object as false.
	/// </summary>
	public void DestroyUIFx(ref GameObject fx)
	{
		if (fx)
		{
			Destroy(fx);
			fx = null;
		}
	}

	// This is the helper function that does all the work
	// NOTE: order of PersistentFX[] is undefined after this call!
	private void DestroyPersistentFx(int index, bool destroyEffect)
	{
		// Removes by swapping: the last live entry moves into index, and the removed entry moves
		// to the slot just past the new count. For example, with five entries, removing index 1
		// moves entry 4 to index 1 and the count drops to 4. index must be below
		// m_numPersistentFx. With destroyEffect false, the object survives and its reference
		// remains in the vacated slot.
		if (destroyEffect)
		{
			if (m_persistentFx[index].fx != null)
			{
				Destroy(m_persistentFx[index].fx);
			}
			m_persistentFx[index].fx = null;
		}
			
		// When index is already the last live entry, no swap is needed; decrementing the count
		// alone drops it.
		if (index < m_numPersistentFx - 1)
		{
			// move last element of array to current position
			PersistentFx temp = m_persistentFx[index];
			m_persistentFx[index] = m_persistentFx[m_numPersistentFx - 1];
			m_persistentFx[m_numPersistentFx - 1] = temp;
		}

		// indexing is 1 based, so the for loop typically terminated as equals...just reducing count is effectively a pop()
		m_numPersistentFx--;
	}

	/// <summary>
	/// Searches linearly by reference and removes only the first match. A miss is logged and
	/// returns false; a null resource returns false without a log.
	/// </summary>
	public bool DestroyPersistentFx(GameObject resource, bool destroyEffect)
	{
		bool destroyed = false;
		if (resource == null)
		{
			return false;
		}
		if (LOG_OUTPUT)
		{
			Debug.Log("-Persistent fx: " + resource.name);
		}

		for (int itr = 0; itr < m_numPersistentFx; itr++)
		{
			if (m_persistentFx[itr].fx == resource)
			{
				DestroyPersistentFx(itr, destroyEffect);
				destroyed = true;
				break;
			}
		}
		if (!destroyed)
		{
			Debug.Log("ERROR: DestroyPersistentFx tried to destroy an invalid effect!");
		}
		return destroyed;
	}

	/// <summary>
	/// Unregisters without destroying, matching RequestPersistentPrefabFx.
	/// </summary>
	public bool DestroyPersistentPrefabFx(GameObject resource)
	{
		return DestroyPersistentFx(resource, false);
	}

	public bool DestroyPersistentFx(GameObject resource)
	{
		return DestroyPersistentFx(resource, true);
	}

	/// <summary>
	/// Sets the caller's reference to null whether or not the effect was found.
	/// </summary>
	public bool DestroyPersistentFx(ref GameObject resource)
	{
		bool destroyed = DestroyPersistentFx(resource);
		resource = null;
		return destroyed;
	}

	// While I would prefer to know list of LevelHeatHaze transforms, sphere colliders, etc, instead of repeatedly looking them up...
	//  The track manager lives as a singleton, and this class is unrelated.
	public float GetHeatAmount()
	{
		// Takes the strongest heat across locators. Each value comes from OOB.Smoothstep with the
		// locator's radius and three quarters of it as edges and the camera distance as input; for
		// example, a radius of 40 gives edges 40 and 30. Without a camera only the override
		// counts, and the result is never below m_internalHeatAmount.
		float strongestHeat = 0.0f;
		if (m_mainCamera != null)
		{
			Vector3 cameraPosition = m_mainCamera.transform.position;
			for (int itr = 0; itr < m_numHeatHaze; itr++)
			{
				Vector3 magnitude = m_HeatHaze[itr].position - cameraPosition;
				float heat = OOB.Smoothstep(m_HeatHaze[itr].radius, (m_HeatHaze[itr].radius * 0.75f) , magnitude.magnitude);

				if (heat > strongestHeat)
				{
					strongestHeat = heat;
				}
			}
		}
		strongestHeat = Mathf.Max(strongestHeat, m_internalHeatAmount);

		return strongestHeat;
	}

	/* 
	 * This can override the HeatLevel in the world (so the player's ridesettings can change the level). 
	 */
	public void SetHeatAmount(float amount)
	{
		// Raises the floor that GetHeatAmount returns. ForgetSceneFx sets it back to 0 on each
		// scene change.
		m_internalHeatAmount = amount;
	}

	/* 
	 * This CAN BE SLOW.  Only called when particles are artificially destroyed.
	 */
	public void CleanupPersistentFxList()
	{
		// Remove any destroyed fx from the managed list.
		for (int itr = 0; itr < m_numPersistentFx; itr++)
		{
			// Drops entries whose object was destroyed or lost its emitter. Removal swaps the last
			// entry into itr, so itr steps back to re-examine that slot; if the removed entry was
			// the last one, the loop ends instead. For example, with entries A, null, C, removing
			// index 1 moves C there, and C is checked next.
			if ((m_persistentFx[itr].fx == null)  ||  (m_persistentFx[itr].fx.particleEmitter == null))
			{
				// Remove any instance of this null fx from the managed list.
				DestroyPersistentFx(itr, true);
				// Because we messed with the values of the list, we need to reexamine this position.
				if (itr < m_numPersistentFx)
				{
					itr--;
				}
			}
		}
	}

	/// <summary>
	/// Asks LightManager to choose the main light for a point 30 units ahead of the camera. It does
	/// nothing when there is no LightManager instance or no camera.
	/// </summary>
	private void UpdateLighting()
	{
		// this will cause cars to change lights if far away...maybe another place?
		LightManager lmgr = LightManager.GetInstance();
		if (lmgr != null && m_mainCamera != null)
		{
			Vector3 somePointInFrontOfCamera = m_mainCamera.transform.position + (m_mainCamera.transform.forward * 30.0f);
			lmgr.PickMainLight(somePointInFrontOfCamera);
		}

	}

	/*
	 * Create an effect and attach it to some transform (effects will be deactivated when 
	 * outside of range, and will be destroyed with its parent).
	 */
	public void PlayAndAttachFx(Transform attachpoint, GameObject fxResource, Vector3 offset)
	{
		// Does nothing for a null attach point or when RequestPersistentFx returns null. The
		// effect stays registered, so destroying its new parent leaves a null entry, which
		// ManualUpdate logs and then removes through CleanupPersistentFxList.
		if (attachpoint == null)
		{
			return;
		}

		GameObject exhaustFxInstance = RequestPersistentFx(fxResource);
		if (exhaustFxInstance == null)
		{
			return;
		}

		// Setting the parent preserves world scale by rewriting localScale. Saving and restoring
		// the prefab's local scale makes the effect scale with the attach point instead.
		Vector3 scale = exhaustFxInstance.transform.localScale;
		exhaustFxInstance.transform.parent = attachpoint;
		exhaustFxInstance.transform.localScale = scale;	// particle size is now related to the frame of reference.
		exhaustFxInstance.transform.position = Vector3.zero;
		// The final placement is at offset in the attach point's local space, facing the attach
		// point's forward direction.
		exhaustFxInstance.transform.localPosition = offset;
		exhaustFxInstance.transform.forward = attachpoint.forward;
	}

	/// <summary>
	/// Visits at most 60 persistent entries per call. Below 60 entries it visits all of them on
	/// every call; otherwise it resumes at m_StartProcessedPersistantFx. For example, with 150
	/// entries successive calls cover 0 to 59, 60 to 119 and 120 to 149, then wrap to 0. Each
	/// visited entry is enabled and activated, or disabled, cleared and deactivated, and entries
	/// already in the wanted state are left untouched.
	/// </summary>
	public void  ManualUpdate()
	{
		bool fxLost = false;

		int max;
		// With fewer than 60 entries, every call restarts at zero and clears the served count.
		if (m_numPersistentFx < 60)
		{
			m_StartProcessedPersistantFx = 0;
			max = m_numPersistentFx;
			m_numServed = 0;
		}
		else
		{
			max = System.Math.Min(m_numPersistentFx, m_StartProcessedPersistantFx + 60);
		}

		for (int itr = m_StartProcessedPersistantFx; itr < max; itr++)
		{
			if (m_persistentFx[itr].fx == null)
			{
				Debug.Log("ERROR: A managed particle effect went NULL! #" + itr);
				fxLost = true;
			}
			else if (m_persistentFx[itr].fx.particleEmitter == null)
			{
				Debug.Log("ERROR: A managed particle effect went NULL! #" + itr);
				fxLost = true;
			}
			else  if (FxAllowed(m_persistentFx[itr].maxDistance, m_persistentFx[itr].fx.transform.position))
			{
				if (!m_persistentFx[itr].fx.particleEmitter.enabled)
				{
					m_persistentFx[itr].fx.particleEmitter.enabled = true;
					m_persistentFx[itr].fx.active = true;
					// Only an emitter that is newly switched on and set to emit adds to
					// m_numServed. Effects already running are not counted again.
					if (m_persistentFx[itr].fx.particleEmitter.emit)
					{
						m_numServed++;
					}
				}
			}
			else if (m_persistentFx[itr].fx.particleEmitter.enabled)
			{
				m_persistentFx[itr].fx.particleEmitter.enabled = false;
				// Clearing means that when the effect is re-enabled later, it starts with no
				// particles left over from before.
				m_persistentFx[itr].fx.particleEmitter.ClearParticles();
				m_persistentFx[itr].fx.active = false;
			}
		}

		// When the window reaches the end, the next call starts over at 0 and the served budget
		// resets. MAX_PARTICLE_FX therefore limits one full sweep rather than one call.
		m_StartProcessedPersistantFx = max;

		if (m_StartProcessedPersistantFx >= m_numPersistentFx)
		{
			m_StartProcessedPersistantFx = 0;
			m_numServed = 0;
		}

        if (LOG_OUTPUT  &&  m_numServedPrevious != m_numServed)
		{
			Debug.Log("Active fx: " + m_numServed);
		}

		// Records the count after any wrap reset has already been applied.
		m_totalParticleCount = m_numServed;
		m_persistentFxCount = m_numPersistentFx;
		m_numServedPrevious = m_numServed;

		// Cleanup runs after the loop because it reorders the array, which would disturb the
		// indices the loop walks.
		if (fxLost)
		{
			CleanupPersistentFxList();
		}

		UpdateLighting();
		
	}


	public static void TextureReport()
	{
	}
	
}
