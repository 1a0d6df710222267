/*
 * Simulates one racer's car and its weapons in Unity. It turns wheel transforms into
 * WheelColliders and derives gear speeds and engine force bands from tuned values. Each frame
 * Update runs input, damage, gears, handbrake, weapon firing, skid and status, and each physics
 * step FixedUpdate runs anti-roll, friction, drag, engine power, throttle, steering and air
 * tricks. Update, FixedUpdate and LateUpdate do nothing until the Init coroutine sets initialized;
 * Init needs CarSimData on the same object and, for upgrade-aware speeds, an assigned Racer.
 * Weapon and hit actions share one network pattern: a Fire or Synced method allocates a
 * NetworkViewID when connected, sends the matching RPC to the other peers and runs the same RPC
 * method locally, so every peer spawns or applies the same thing. Shared state lives in fields
 * such as throttle, handbrake, the friction curves, dragMultiplier on the tune values and the
 * racer's playerGameData flags.
 */
using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// Only RacerFx is added by this component, in Awake. The Rigidbody, NetworkView, CarSimData,
/// VehicleAnimManager and VehicleWeapon are fetched from the same GameObject and never added, so
/// they must already be on it.
/// </summary>
public class CarSim : MonoBehaviour
{
    private Racer racer;
    /// <summary>
    /// Assigning a racer also caches its VehicleInstance, while assigning null keeps the
    /// VehicleInstance cached before. The CarLighting lookup runs only while carlightingScript is
    /// still unset, so it stops once one is found.
    /// </summary>
    public Racer Racer
    {
        get
        {
            return racer;
        }
        set
        {
            racer = value;
			if (racer)
			{
				VehicleInstance = racer.VehicleInstance;
			}

            if (carlightingScript == null)
            {
                carlightingScript = GetComponentInChildren<CarLighting>();
            }
        }
    }

    /// <summary>
    /// Filled from the CarSimData component in Awake and then changed at runtime. SetUpTopSpeed
    /// rewrites topSpeed from miles per hour into metres per second, the handbrake scales
    /// dragMultiplier.x and flame hits raise dragMultiplier.z. This is the component itself, so
    /// every script that reads it sees these live values.
    /// </summary>
    [NonSerialized]
    public CarSimData carSimTuneValues;
    /// <summary>
    /// Seconds of unbroken body or roof contact, counted by resetTimer in UpdateDamage, before
    /// FlipCar puts the car back on the track. The local crash debris also uses it as its secondary
    /// lifetime.
    /// </summary>
    private const float RESET_TIME = 1.25f;
    /// <summary>
    /// Extra seconds allowed when the blocking contact is at the nose, so a nose-in car waits 1.25
    /// + 1.0 = 2.25 s before it is flipped.
    /// </summary>
    private const float RESET_NOSE_TIME_ADDITION = 1.0f;
    
    /// <summary>
    /// Length of the justBeenHit window started by AddJustBeenHit. During it further explosions add
    /// no force or damage, the stuck timer stays at zero and air controls are switched off.
    /// </summary>
    private const float BEENHIT_DURATION = 0.5f;
    /// <summary>
    /// Seconds in the just-portaled state after which UpdateCarStatus starts activating
    /// VehicleSeparation on every frame.
    /// </summary>
    public const float JUST_PORTALED_DURATION = 1.0f;
    /// <summary>
    /// Seconds a local player may drive the wrong way, with throttle applied and above a crawl,
    /// before WrongeWayFx calls FlipCar.
    /// </summary>
    private const float PLAYER_WRONG_WAY_RESET_TIME = 3.0f;

	/// <summary>
	/// Copied from the racer in the Racer setter. It carries the damage value and the held power-up
	/// type and level used throughout the weapon code.
	/// </summary>
	private VehicleInstance VehicleInstance;

    /// <summary>
    /// Seconds a power-up has been held while a message queue exists. Past 5 s, with an empty queue
    /// and input allowed, a reminder is queued and the timer starts again.
    /// </summary>
    private float displayFireMsgTimer;
    /// <summary>
    /// Same reminder timer, but for a ready Phase Shift ability.
    /// </summary>
    private float displayAbilityMsgTimer;
    /// <summary>
    /// Found in SetupAudio. Most callers test it before use, so a car without DratanoCarAudio still
    /// simulates.
    /// </summary>
    private DratanoCarAudio carAudio;
    /// <summary>
    /// Seconds spent airborne, reset to zero on the ground. It scales the landing sound and drives
    /// the wind filter ramp in UpdateCarStatus.
    /// </summary>
    private float AirbornTimer;
    /// <summary>
    /// Last frame's isAirborne, compared with the current value to catch the landing edge exactly
    /// once.
    /// </summary>
    private bool OldAirborn;
    /// <summary>
    /// Set to 1 s on contact with another car. While it is positive, FixedUpdate caps upward speed
    /// at 10 m/s. Once Update counts it below zero, angular drag returns to 0.05 and every wheel
    /// gets the base sideways curve back.
    /// </summary>
    private float remoteVehicleImpactTimer;
    /// <summary>
    /// Arms that countdown in Update. It is cleared after the restore has run, so the restore
    /// happens once per contact.
    /// </summary>
    private bool startRemoveVehicleImpactTimer;
    /// <summary>
    /// Latches that must see steering return to neutral after leaving the ground before spin input
    /// acts; the flip latch does the same for throttle. Both are cleared whenever the car is not in
    /// free flight, so a stick already held at takeoff does not start a trick.
    /// </summary>
    private bool inAirSpinButtonReleased;
    public bool inAirFlipButtonReleased;
    /// <summary>
    /// Barrel roll state: 0 is idle, 1 or -1 is rolling right or left, 2 or -2 means the roof has
    /// passed the bottom, and 3 is recovered. States 0 and 3 accept a new double tap or trigger
    /// request.
    /// </summary>
    private int barrelRollActive;
    /// <summary>
    /// Recomputed on every FixedUpdate by ApplyInAirControls. When it ends the step false, the car
    /// is levelled automatically. While it is true, isCarDoingTricks counts the car as tricking.
    /// </summary>
    public bool isPerformingInAirControls;
    /// <summary>
    /// Raised while spin or flip input is active in the air, and cleared when the car is grounded
    /// or blocked.
    /// </summary>
    public bool ignoreCameraDirectionBias;
    /// <summary>
    /// Contact flags. OnCollisionStay sets isCollidingWithBody on non-wheel contact with anything
    /// that is not another CarSim, and sets isNoseCollision when that contact lies within about 60
    /// degrees of the nose. OnCollisionExit clears both.
    /// </summary>
    public bool isCollidingWithRoof;
    public bool isCollidingWithBody;
    public bool isNoseCollision;

    /// <summary>
    /// Speed in miles per hour, recomputed in Update and pushed to the car audio.
    /// </summary>
    [NonSerialized]
    public float carVelocityMph;
    public Material brakeLights;
    /// <summary>
    /// Accelerator minus brake from VehicleInputs, so a positive value drives forward and a
    /// negative one brakes or reverses. UpdateSkidToStop may overwrite it after the finish, and
    /// FixedUpdate uses whatever value the last Update left.
    /// </summary>
    [NonSerialized]
    public float throttle;
    /// <summary>
    /// Processed steering from VehicleInputs. In the critical damage state GetInput adds a wobble
    /// on top.
    /// </summary>
    [NonSerialized]
    public float steer;
    /// <summary>
    /// Unprocessed steering value, used only to detect barrel-roll double taps.
    /// </summary>
    [NonSerialized]
    public float steerRaw;

    /// <summary>
    /// Raw handbrake button for this frame. The handbrake field below is the latched state, which
    /// UpdateHandbrake turns on at the press and off at the release.
    /// </summary>
    private bool handbrakeInput;
    private bool handbrake;
    /// <summary>
    /// Action inputs, refreshed only for non-remote racers while time is running. For remote racers
    /// they keep whatever they last held.
    /// </summary>
    private bool fire;
    private bool drop;
    private bool fireAbility;
    /// <summary>
    /// Debug shortcuts, read only when RacerPlayer.ALLOW_DEBUG_KEYS is set. UpdateDebugFire checks
    /// them as one if/else chain, so at most one acts per frame.
    /// </summary>
    private bool debugShortcutBoostFire;
    private bool debugPortalPowerupFire;
    private bool debugPortalPowerupDrop;
    private bool debugRocketPowerupFire;
    private bool debugRocketPowerupDrop;
    private bool debugTimeBombPowerupFire;
    private bool debugFlameThrowerPowerupFire;
    private bool debugFlameThrowerPowerupDrop;
    private bool debugRailGunPowerupFire;
    private bool debugRailGunPowerupDrop;
    private bool debugDissipatorPowerupFire;
    private bool debugDissipatorPowerupDrop;
    private bool debugTimeBombPowerupDrop;
    private bool debugUpgradePowerup;
    /// <summary>
    /// Free reload bookkeeping. A successful roll (49 chances in 100) sets both flags, and the next
    /// fire or drop clears them, so two reloads never happen back to back.
    /// </summary>
    private bool reloadedWeaponAlready;
    private bool reloadWeapon;
    private bool _facingWrongWay;

    /// <summary>
    /// Its localPosition is copied to rigidbody.centerOfMass on every SetupPhysics call.
    /// AddExplosionImpulse also uses its world position, so explosions need it assigned.
    /// </summary>
    public Transform centerOfMass;
    /// <summary>
    /// Wheel graphics, listed left then right for each axle. SetupWheelColliders marks an even
    /// overall index as left, UpdateAntiRoll pairs indices i and i+1, and ApplySteering reads
    /// frontWheels[0] and [1]. The code therefore works with two entries per axle in left/right
    /// order.
    /// </summary>
    public Transform[] frontWheels;
    public Transform[] rearWheels;
    /// <summary>
    /// Grounded wheels, counted in CalculateAirborne. Each wheel is either a steer (front) or a
    /// drive (rear) wheel, so on a four-wheel car this runs from 0 to 4, and 4 means fully planted.
    /// </summary>
    public int wheelsOnGround;
    /// <summary>
    /// Number of drive (rear) wheels, counted once in SetupWheelColliders.
    /// </summary>
    private int drivingWheelCount;
    private bool _isAirborne;
    /// <summary>
    /// Accelerometer reading captured at takeoff on mobile, turned 90 degrees one way or the other
    /// depending on the landscape orientation.
    /// </summary>
    public Vector3 mobileAirStartPoint;
    /// <summary>
    /// Set from outside to start a roll without the double tap. Cleared when the roll recovers or
    /// the car lands.
    /// </summary>
    public bool forceBarrelrollLeft;
    public bool forceBarrelrollRight;
    public float debugturnSpeed;
    public float debugMinMaxTurn;

    /// <summary>
    /// All wheels in setup order: front wheels first, then rear.
    /// </summary>
    private Wheel[] wheels;
    /// <summary>
    /// Working friction curve. WheelFrictionCurve is a struct, so each assignment to a collider
    /// copies the current values, and later edits reach a collider only when assigned again.
    /// </summary>
    private WheelFrictionCurve wfc;
    /// <summary>
    /// Copy of the base curve with extremum and asymptote values of 1, giving almost no sideways
    /// grip. Built in Reset and swapped onto the wheels on one side while sliding or after being
    /// bashed.
    /// </summary>
    private WheelFrictionCurve wfcAntiRollSlippy;
    /// <summary>
    /// Seconds the car has been stuck in body contact. UpdateDamage compares it with RESET_TIME,
    /// and FlipCar sets it back to zero.
    /// </summary>
    private float resetTimer;
    /// <summary>
    /// Per-gear power bounds built in SetupGears as gear speed squared times a reference
    /// acceleration. CalculateEnginePower clamps currentEnginePower between neighbouring entries.
    /// </summary>
    private float[] engineForceValues;
    /// <summary>
    /// Cumulative top speed of each gear in metres per second, rising towards topSpeed without ever
    /// reaching it.
    /// </summary>
    private float[] gearSpeeds;
    /// <summary>
    /// Index of the highest gear whose threshold the forward speed has passed, chosen on every
    /// Update.
    /// </summary>
    public int currentGear;
    /// <summary>
    /// Built-up drive strength. ApplyThrottle multiplies it by mass, and CalculateEnginePower
    /// raises or lowers it.
    /// </summary>
    public float currentEnginePower;
    /// <summary>
    /// Largest sideways share of any wheel's ground velocity this frame; it is 0 when sliding is
    /// not evaluated.
    /// </summary>
    public float currentSkidAmount;
    /// <summary>
    /// Set by an explosion so the next EngageAutoHandbrake does not zero the velocity the blast
    /// just added. That call clears it again.
    /// </summary>
    public bool disableAutoHandbrakeThisFrame;
    /// <summary>
    /// Time.time at the handbrake press. The held duration, capped at 5 s, becomes the drag
    /// recovery time.
    /// </summary>
    private float handbrakeTime;
    public bool bPortalTeleport;
    /// <summary>
    /// True while a flame weapon is active. Firing and dropping are refused, and a free reload does
    /// not re-grant, while it is set.
    /// </summary>
    public bool isFlameThrowerSpraying;
    /// <summary>
    /// Burning state. A flame hit adds to dragMultiplier.z and starts onFireTimer, and
    /// UpdateCarStatus sets z back to 0.8 after ON_FIRE_DURATION. isOnFireFake shares the timer and
    /// also blocks a new flame hit.
    /// </summary>
    public bool isOnFire;
    public bool isOnFireFake;
    public float onFireTimer;
    public float repairTireTimer;
    /// <summary>
    /// Set by railgun hits at level index 1 and above, and cleared after HITBYRAILGUN_DURATION.
    /// </summary>
    public bool isHitByRailgun;
    public float hitByRailgunTimer;
    /// <summary>
    /// Hit-immunity window; see BEENHIT_DURATION.
    /// </summary>
    public bool justBeenHit;
    public float beenHitCountdown;
    /// <summary>
    /// Random delay after the finish before UpdateSkidToStop starts braking. It is drawn as 2.5 to
    /// 5 s in Awake and 1 to 3 s in Reset.
    /// </summary>
    private float waitToSkidCountDown;
    /// <summary>
    /// Phase Shift countdown and its starting length. When the countdown passes zero,
    /// UpdateCarStatus activates VehicleSeparation instead of calling the racer's out-of-bounds
    /// update.
    /// </summary>
    public float outOfBoundsTimer;
    public float outOfBoundsDuration;
    /// <summary>
    /// Exit handshake for the out-of-bounds and just-portaled states. Once okToLeaveOutofBounds
    /// becomes true, UpdateCarStatus ends the active state; each enter and exit method sets both
    /// flags back to false.
    /// </summary>
    public bool requestOutofBoundsExit;
    public bool okToLeaveOutofBounds;
    /// <summary>
    /// Seconds since the car entered the just-portaled state.
    /// </summary>
    public float justPortaledTimer;
    /// <summary>
    /// Added in Awake, so it exists before any other member runs.
    /// </summary>
    public RacerFx m_racerFx;
    /// <summary>
    /// Found by name in RestartRace. WrongeWayFx reads it for local players, so RestartRace has to
    /// run before the race starts.
    /// </summary>
    private GameObject mainCamera;
    private PostFXCameraScript postFX;
    private CarLighting carlightingScript;
    private bool exhaustFlames;
    private float exhaustFlamesTimeout;
    /// <summary>
    /// Wrong-way particle object from FxManager. It is kept while the player faces backwards and
    /// destroyed once they face clearly forward or CleanUpGFX runs.
    /// </summary>
    private GameObject wrongWayFx;
    /// <summary>
    /// A collision records a crash here, and the next LateUpdate consumes it exactly once.
    /// </summary>
    private bool m_createCrashFx;
    private Vector3 m_crashPoint;
    /// <summary>
    /// Velocity at the start of each FixedUpdate. It is compared with the current velocity to
    /// measure how much speed a crash took away.
    /// </summary>
    private Vector3 m_beforecrashVelocity;
    /// <summary>
    /// Wrong-way seconds, used by both the player rule and the AI rule. timeOffTheSpline counts the
    /// seconds an AI spends without a race spline.
    /// </summary>
    private float timeDrivingWrongWay;
    public float timeOffTheSpline;
    public bool debugWrongWayFx;
    /// <summary>
    /// RaceLogic from the object named Race, found in RestartRace. Rocket and time bomb firing do
    /// nothing while it is null.
    /// </summary>
    private RaceLogic raceLogic;
    /// <summary>
    /// Set on each step by CalculateAirborne: any grounded front wheel allows steering, and any
    /// grounded rear wheel allows drive.
    /// </summary>
    private bool canSteer;
    private bool canDrive;
    /// <summary>
    /// RUNNING normally, CRITICAL once damage reaches 1 without being fatal, and DAMAGEDOUT during
    /// the four-second lockout.
    /// </summary>
    private DamageOutState damageOutState;
    public Vector3 portalExitPosition;
    public Quaternion portalExitRotation;
    /// <summary>
    /// Velocity forced onto the body for a few airborne physics steps after a teleport; see
    /// FixedUpdate.
    /// </summary>
    public Vector3 portalExitVelocity;
    /// <summary>
    /// Teleport follow-up flag, and the number of steps it has been applied so far.
    /// </summary>
    public bool updateFrameAfterTeleport;
    private int updateAfterTeleportCounter;
    /// <summary>
    /// Found by name in Start. Used for the weapon hit and drop text shown to players.
    /// </summary>
    private oobUIScoreBonusManager scoreBonusManager;
    /// <summary>
    /// Created in Awake. Its Update runs at the end of every CarSim Update.
    /// </summary>
    public DeathResetInformation resetInformation;
    /// <summary>
    /// Left by UpdateWheelGraphics as the index of the last processed wheel. It starts at -1 and
    /// rises once per wheel, so four wheels leave it at 3.
    /// </summary>
    public int wheelCount;
    /// <summary>
    /// Suspension shortening after long airtime. Once a wheel has been off the ground long enough
    /// its travel drops to 0.5, and after touchdown the normal range comes back only after 0.1 s.
    /// </summary>
    private bool bwaitToreturn;
    private float waitTimer;
    /// <summary>
    /// Increased once for each ungrounded wheel and zeroed by any grounded wheel in the same loop,
    /// so it builds up across steps only while no wheel touches the ground. With four wheels it
    /// gains 4 × deltaTime per step and passes 1 after about 0.25 s.
    /// </summary>
    private float inAirTimer;
    /// <summary>
    /// Double-tap counter for barrel rolls: +1 for each right tap and -1 for each left tap, plus
    /// the time of the last tap for the 0.5 s timeout.
    /// </summary>
    private int lastSteerCount;
    /// <summary>
    /// Re-armed when steerRaw returns to neutral, so holding the stick counts as a single tap.
    /// </summary>
    private bool allowBarrelRoll;
    private float steerCountTimeStamp;
    /// <summary>
    /// Set once a spin or flip has turned about half way; the trick completes only after that mark.
    /// Spins and flips share this flag.
    /// </summary>
    private bool isHalfwayAround;
    /// <summary>
    /// Radius used for wheel graphics and tire spin. Each SetupWheel call overwrites it, so after
    /// setup it holds the radius of the last wheel built, which is a rear one.
    /// </summary>
    private float wheelRadius = 0.4f;
    public float rearWheelRadius = 0.5f;
    public float frontWheelRadius = 0.5f;
    /// <summary>
    /// Distance between the axles. ApplySteering pivots from a point half of it ahead of the
    /// transform.
    /// </summary>
    public float WheelBase = 2.7f;
    public float WheelTrack_half = 0.86f;
    /// <summary>
    /// Friction values that every wheel receives on each FixedUpdate through UpdateFriction.
    /// </summary>
    public float extremumValue = 2000.0f;
    public float asymptoteValue = 1000.0f;
    /// <summary>
    /// Turn-rate limits for EvaluateSpeedToTurn. minimumSpeedTurnAngle applies when stopped and
    /// maximumSpeedTurnAngle at or above maximumSpeedTurnAngleSpeed, with a straight blend between
    /// them.
    /// </summary>
    public float maximumSpeedTurnAngle = 10.0f;
    public float minimumSpeedTurnAngle = 15.0f;
    public float maximumSpeedTurnAngleSpeed = 15.0f;
    /// <summary>
    /// Lateral drag scale while the handbrake is held: dragMultiplier.x drops to half of its
    /// starting value.
    /// </summary>
    private float handbrakeXDragFactor = 0.5f;
    /// <summary>
    /// dragMultiplier.x as it stood after Init. The handbrake code treats any smaller value as the
    /// drift state.
    /// </summary>
    private float initialDragMultiplierX = 10.0f;
    /// <summary>
    /// Runs from 1 down to 0 while StopHandbraking restores drag.
    /// </summary>
    private float handbrakeTimer = 1.0f;

    public bool facingWrongWay
    {
        get
        {
            return _facingWrongWay;
        }
        private set
        {
            _facingWrongWay = value;
        }
    }

    /// <summary>
    /// Reading this property updates a latch. The first read with no grounded wheel sets it and, on
    /// mobile, samples the accelerometer; only a read with grounded wheels clears it. Its value
    /// therefore follows wheelsOnGround from the last CalculateAirborne.
    /// </summary>
    public bool isAirborne
    {
        get
        {
            if (wheelsOnGround == 0 && !_isAirborne)
            {
                if (PlayerProfileData.mobile)
                {
                    mobileAirStartPoint = Input.acceleration;
                    // The reading is turned by -90 degrees about z for LandscapeRight and by +90
                    // degrees for any other orientation.
                    if (Screen.orientation == ScreenOrientation.LandscapeRight)
                    {
                        Quaternion rotateLeft = Quaternion.AngleAxis(-90.0f, Vector3.forward);
                        mobileAirStartPoint = rotateLeft * mobileAirStartPoint;
                    }
                    else
                    {
                        Quaternion rotateRight = Quaternion.AngleAxis(90.0f, Vector3.forward);
                        mobileAirStartPoint = rotateRight * mobileAirStartPoint;
                    }
                }
                _isAirborne = true;
            }
            else if (wheelsOnGround != 0)
            {
                _isAirborne = false;
            }
            return _isAirborne;
        }
    }

    /// <summary>
    /// Init guards: initializing blocks a second Init while one is running, and initialized gates
    /// Update, FixedUpdate and LateUpdate.
    /// </summary>
    public bool initialized
    {
        get;
        protected set;
    }

    public bool initializing
    {
        get;
        protected set;
    }

    /// <summary>
    /// Prefab paths indexed 0 to 2 by power-up level. PreloadPowerups loads them into
    /// sm_PreloadedWeapons, which is what spawning reads.
    /// </summary>
    private static string[] powerupPortalPrefabNames = new string[] {
        "powerup/PowerupPortal/PowerupPortal_lvl1",
        "powerup/PowerupPortal/PowerupPortal_lvl2",
        "powerup/PowerupPortal/PowerupPortal_lvl3"
    };

    [NonSerialized]
    public static string[] powerupRocketPrefabNames = new string[]  {
        "powerup/PowerupRocket/PowerupRocket_lvl1",
        "powerup/PowerupRocket/PowerupRocket_lvl2",
        "powerup/PowerupRocket/PowerupRocket_lvl3"
    };

    private static string[] powerupTimeBombPrefabNames = new string[] {    
        "powerup/PowerupTimeBomb/PowerupTimeBomb_lvl1",
        "powerup/PowerupTimeBomb/PowerupTimeBomb_lvl2",
        "powerup/PowerupTimeBomb/PowerupTimeBomb_lvl3"
    };

    private static string[] powerupFlameThrowerPrefabNames = new string[] {    
        "powerup/PowerupFlameThrower/PowerupFlameThrower_lvl1",
        "powerup/PowerupFlameThrower/PowerupFlameThrower_lvl2",
        "powerup/PowerupFlameThrower/PowerupFlameThrower_lvl3"
    };

    private static string[] powerupRailGunPrefabNames = new string[] {    
        "powerup/PowerupRailgun/PowerupRailgun_lvl1",
        "powerup/PowerupRailgun/PowerupRailgun_lvl2",
        "powerup/PowerupRailgun/PowerupRailgun_lvl3"
    };

    /// <summary>
    /// Weapon prefabs shared by every car, indexed by PowerUpType cast to int (which must stay
    /// below 6) and by level 0 to 2. Spawn methods instantiate from here, so PreloadPowerups must
    /// have finished before weapons are fired.
    /// </summary>
    private static GameObject[,] sm_PreloadedWeapons = new GameObject[6, 3];

    /// <summary>
    /// Drop prefabs, loaded on demand through SystemAssets.Load in DropPowerUp and the flame code.
    /// </summary>
    private static string powerupDropRocketPrefabName = "powerup/PowerupRocket/PowerupRocketDrop";
    private static string powerupDropPortalPrefabName = "powerup/PowerupPortal/PowerupPortalDrop";
    private static string powerupDropFlameThrowerPrefabName = "powerup/PowerupFlameThrower/PowerupFlameThrowerDrop";
    private static string powerupDropFlameTrackMolotovPrefabName = "powerup/PowerupFlameThrower/PowerupFlameTrackMolotov";
    private static string powerupDropTimeBombPrefabName = "powerup/PowerupTimeBomb/PowerupTimeBombDrop";
    private static string powerupDropRailGunPrefabName = "powerup/PowerupRailgun/PowerupRailgunDrop";
    private static string powerupDropDissipatorPrefabName = "powerup/PowerupDissipator/PowerupDissipatorDrop";

    /// <summary>
    /// Damage lifecycle read and written by UpdateDamage, GetInput, ProcessDamagedOut and Reset.
    /// </summary>
    enum DamageOutState
    {
        RUNNING = 0,
        CRITICAL,
        DAMAGEDOUT
    }

    /// <summary>
    /// Per-wheel record that joins a generated WheelCollider with its graphics and with the ground
    /// data gathered in UpdateWheelGraphics.
    /// </summary>
    public class Wheel
    {
        public WheelCollider collider;
        public Transform wheelGraphic;
        public Transform tireGraphic;

        public bool driveWheel;//Does it respond to acceleration
        public bool steerWheel;//Does it respond to steering
        public bool leftWheel;//left side or right side

        public int lastSkidmark;
        public Vector3 lastEmitPosition;
        public float lastEmitTime;

        //physics data
        public Vector3 wheelVelo;
        /// <summary>
        /// Contact velocity in the wheel graphic's local axes: z turns the tire and x measures
        /// skid.
        /// </summary>
        public Vector3 groundSpeed;
        public PhysicMaterial physicsMaterial;
        /// <summary>
        /// Surface type looked up from physicsMaterial. It keeps its last grounded value while the
        /// wheel is in the air.
        /// </summary>
        public GROUND_MATERIAL groundMaterial;
    }

    /// <summary>
    /// Runs before Init. It gives the car its RacerFx, reads the tune values and creates the reset
    /// helper, all of which Init and Update rely on.
    /// </summary>
    void Awake()
    {
        m_racerFx = gameObject.AddComponent<RacerFx>() as RacerFx;
        exhaustFlames = false;
        waitToSkidCountDown = UnityEngine.Random.Range(2.5f, 5.0f);

        carSimTuneValues = gameObject.GetComponent<CarSimData>();
        resetInformation = new DeathResetInformation();
    }

    /// <summary>
    /// Delayed respawn after a death. SetResetInformation arms it and restarts its timer, and
    /// CarSim.Update calls Update every frame. Once more than 0.25 s has passed, the dead car is
    /// moved to the exit object and the helper disarms itself.
    /// </summary>
    public class DeathResetInformation
    {
        public bool shouldReset = false;
        GameObject exitPosition = null;
        Spline resetSpline = null;
        bool overrideRotation = false;
        float deathTimer = 0.0f;
        CarSim deadSim = null;

        private bool IsTimeToReset()
        {
            return deathTimer > 0.25f;
        }

        /// <summary>
        /// Stores where and how to respawn. Calling it again while armed replaces the target and
        /// restarts the 0.25 s delay.
        /// </summary>
        public void SetResetInformation(GameObject exitPos, Spline splineToRestOn, bool overrideRot, CarSim resetSim)
        {
            exitPosition = exitPos;
            resetSpline = splineToRestOn;
            overrideRotation = overrideRot;
            deadSim = resetSim;

            shouldReset = true;
            deathTimer = 0.0f;
        }
        public void Update()
        {
            if (shouldReset == true)
            {
                deathTimer += Time.deltaTime;

                if (IsTimeToReset())
                {
                    bool isAlreadyFinished = false;

                    if (deadSim != null)
                    {
                        if (deadSim.raceLogic != null)
                        {
                            RaceLogic raceLogic = deadSim.raceLogic;
                            // When raceLogic exists, the spline given to SetResetInformation is
                            // replaced by the spline of the racer's current checkpoint.
                            resetSpline = raceLogic.GetCurrentCheckpointSpline(deadSim.Racer);
                            isAlreadyFinished = raceLogic.IsRacerFinished(deadSim.Racer);
                            if (!isAlreadyFinished)
                            {
                                // The car is moved only during the main race loop or while waiting
                                // for network players to finish; a finished racer is left where it
                                // is.
                                if (raceLogic.currentState == RACESTATE.MAINRACELOOP ||
                                    raceLogic.currentState == RACESTATE.NET_WAITINGFORPLAYERSTOFINISH)
                                {
                                    deadSim.transform.position = exitPosition.transform.position;
                                    // Orientation comes from the spline at the racer's
                                    // raceSplineT. If rotation is overridden or there is no
                                    // spline, the exit object's rotation turned 180 degrees about
                                    // up is used instead.
                                    if (resetSpline != null && !overrideRotation)
                                    {
                                        deadSim.transform.rotation = resetSpline.GetOrientationOnSpline(deadSim.Racer.raceSplineT);
                                    }
                                    else
                                    {
                                        deadSim.transform.rotation = exitPosition.transform.rotation * Quaternion.AngleAxis(180.0f, Vector3.up);
                                    }
                                    // Both velocities are cleared so the respawned car starts at
                                    // rest.
                                    deadSim.rigidbody.velocity = Vector3.zero;
                                    deadSim.rigidbody.angularVelocity = Vector3.zero;

                                    if (resetSpline != null)
                                    {
                                        deadSim.Racer.raceSpline = resetSpline;
                                    }

                                    // Enters the just-portaled ghost state unless the car is
                                    // already out of bounds.
                                    deadSim.TurnOnJustDeathReset();

                                    if (raceLogic != null && resetSpline != null)
                                    {
                                        // Passes RaceLogic the spline point nearest the exit
                                        // position as the start for clearing checkpoints up that
                                        // spline.
                                        raceLogic.ClearCheckpointsUpSpline(deadSim.gameObject, resetSpline.GetClosestPoint(exitPosition.transform.position, 5), resetSpline, true);
                                    }

                                    if ((deadSim.Racer is RacerPlayer) == true)
                                    {
                                        ((RacerPlayer)deadSim.Racer).forceBadLanding = true;
                                    }
                                }
                            }
                        }
                    }
                    // Disarms even when nothing was moved, so a respawn outside the allowed states
                    // is dropped rather than retried.
                    shouldReset = false;
                }
            }
        }

    }

    /// <summary>
    /// Builds the car in stages across frames and may be started by other code or by Start. A call
    /// made while one is running, or after it has finished, returns at once. Each yield is followed
    /// by a check for destruction.
    /// </summary>
    public IEnumerator Init()
    {
        if (initialized || initializing)
            yield break;

        initializing = true;
        yield return null;//delay one frame

        // Unity's overloaded equality reports a destroyed component as null, so this catches the
        // car being destroyed during the yield.
        if (this == null)
        {
            Debug.LogError("CarSim deleted while running the Init coroutine! (part 1)");
            yield break;
        }

        // The order matters. Wheels need the tune values read in Awake, SetUpTopSpeed must turn
        // topSpeed into metres per second before SetupGears divides it into gears, and
        // initialDragMultiplierX is sampled before any handbrake change.
        SetupWheelColliders();
        SetupPhysics();
        SetUpTopSpeed();
        SetupGears();


        // Baseline lateral drag. The handbrake halves dragMultiplier.x relative to this value, and
        // StopHandbraking restores it.
        initialDragMultiplierX = carSimTuneValues.dragMultiplier.x;

        m_createCrashFx = false;

        timeDrivingWrongWay = 0.0f;
        timeOffTheSpline = 0.0f;

        yield return null;//delay one frame

        if (this == null)
        {
            Debug.LogError("CarSim deleted while running the Init coroutine! (part 2)");
            yield break;
        }

        // With no racer assigned, the audio is set up as a non-player engine.
        SetupAudio();

        initialized = true;
        initializing = false;
    }

    /// <summary>
    /// Unity runs this Start as a coroutine. If Init has not been started elsewhere, it is pumped
    /// step by step, one outer frame for each inner yield. If Init is already running from
    /// elsewhere, Start does not wait for it.
    /// </summary>
    IEnumerator Start()
    {
        if (!initialized && !initializing)
        {
            IEnumerator e = Init();
            while (e != null && e.MoveNext())
                yield return null;
        }

        if (this == null)
        {
            Debug.LogError("CarSim deleted while running the Start coroutine!");
            yield break;
        }

        // This local variable hides the component's gameObject property.
        GameObject gameObject = GameObject.Find("oob_ScoreBonus");

        if (gameObject != null)
        {
            scoreBonusManager = gameObject.GetComponent<oobUIScoreBonusManager>();
        }
    }

    /// <summary>
    /// Switches off every collider on this object and its active children.
    /// </summary>
    private void FindColliders()
    {
        Collider[] allColliders = gameObject.GetComponentsInChildren<Collider>();
        foreach (Collider c in allColliders)
        {
            c.enabled = false;
        }
    }

    /// <summary>
    /// Loads the weapon prefabs for all three levels into sm_PreloadedWeapons, one asset per frame,
    /// and then preloads the explosion and drop assets as well. It is static, so one run serves
    /// every car.
    /// </summary>
    public static System.Collections.IEnumerator PreloadPowerups()
    {
        for (int i = 0; i < 3; i++)
        {
            sm_PreloadedWeapons[(int)PowerUpType.OOB_POWERUPTYPE_ROCKET, i] = OOB.PreloadAsset(powerupRocketPrefabNames[i]);
            yield return null;
            sm_PreloadedWeapons[(int)PowerUpType.OOB_POWERUPTYPE_TIMEBOMB, i] = OOB.PreloadAsset(powerupTimeBombPrefabNames[i]);
            yield return null;
            sm_PreloadedWeapons[(int)PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER, i] = OOB.PreloadAsset(powerupFlameThrowerPrefabNames[i]);
            yield return null;
            sm_PreloadedWeapons[(int)PowerUpType.OOB_POWERUPTYPE_RAILGUN, i] = OOB.PreloadAsset(powerupRailGunPrefabNames[i]);

            yield return null;
            // keep this in the loop so all the others get loaded up front
            sm_PreloadedWeapons[(int)PowerUpType.OOB_POWERUPTYPE_PORTAL, i] = OOB.PreloadAsset(powerupPortalPrefabNames[i]);
            yield return null;
        }

        // The returned objects are not kept here.
        OOB.PreloadAsset("Particles/fx_Explosion_Fire");
        yield return null;

        // Drops
        OOB.PreloadAsset(powerupDropRocketPrefabName);
        yield return null;
        OOB.PreloadAsset(powerupDropPortalPrefabName);
        yield return null;
        OOB.PreloadAsset(powerupDropFlameThrowerPrefabName);
        yield return null;
        OOB.PreloadAsset(powerupDropFlameTrackMolotovPrefabName);
        yield return null;
        OOB.PreloadAsset(powerupDropTimeBombPrefabName);
        yield return null;
        OOB.PreloadAsset(powerupDropRailGunPrefabName);
    }

    /// <summary>
    /// Falls back to the race spline once the car drops below y = -100. Position and orientation
    /// are taken from the spline at raceSplineT, and velocity is left unchanged.
    /// </summary>
    private void CheckHardDeck()
    {
        float hardDeck = -100.0f;

        if (transform.position.y < hardDeck && Racer != null && Racer.raceSpline != null)
        {
            float raceSplineT = Racer.raceSplineT;
            transform.rotation = racer.raceSpline.GetOrientationOnSpline(raceSplineT);
            transform.position = racer.raceSpline.GetPositionOnSpline(raceSplineT);
        }
    }

    /// <summary>
    /// Graphics run in LateUpdate, after Update and after this frame's physics steps.
    /// </summary>
    void LateUpdate()
    {
        if (!initialized)
            return;

        UpdateGFX();
    }

    /// <summary>
    /// Per-frame pipeline. GetInput goes first so every later step sees this frame's throttle and
    /// steer.
    /// </summary>
    void Update()
    {
        if (!initialized)
            return;

		// Local velocity has the same length as world velocity, so this is plain speed. The factor
		// 2.23 turns metres per second into miles per hour; for example, 20 m/s gives 44.6 mph.
		Vector3 relativeVelocity = transform.InverseTransformDirection(rigidbody.velocity);
        carVelocityMph = relativeVelocity.magnitude;
        carVelocityMph *= 2.23f;

        if (carAudio)
        {
            carAudio.SetMph(carVelocityMph);
        }

        // End of the one-second car impact window. Angular drag drops back from 4 to 0.05 and
        // every wheel regains the base sideways curve, undoing CarJustGotBashed.
        if (startRemoveVehicleImpactTimer)
        {
            remoteVehicleImpactTimer -= Time.deltaTime;

            if (remoteVehicleImpactTimer < 0.0f)
            {
                rigidbody.angularDrag = 0.05f;

                var wheels = this.wheels;
                int wheelCount = wheels.Length;
                for (int i = 0; i < wheelCount; ++i)
                {
                    wheels[i].collider.sidewaysFriction = wfc;
                }

                startRemoveVehicleImpactTimer = false;
            }
        }

        GetInput(relativeVelocity);
        UpdateDamage();
        UpdateWheelGraphics(relativeVelocity);
        UpdateGear(relativeVelocity);
        UpdateHandbrake();
        UpdatePowerUpFire();
        UpdateDebugFire();
        UpdateSkidding(relativeVelocity);
        UpdateCarStatus();
        CheckHardDeck();

        // After the finish, UpdateSkidToStop may replace throttle. That value stays in force for
        // the physics steps until the next GetInput.
        if (Racer != null)
        {
            if (Racer.reliableSyncData.raceFinished == true)
            {
                UpdateSkidToStop();
            }
        }

        // Checked every frame, so a death reset fires shortly after the 0.25 s delay.
        resetInformation.Update();

    }

    /// <summary>
    /// Physics pipeline, run on each fixed step once the init gate is passed.
    /// </summary>
    void FixedUpdate()
    {
        if (!initialized)
            return;

        // Reapplied on every step so that a Racer assigned after Init still gets the right
        // collision detection mode and centre of mass.
        SetupPhysics();

        // Recorded before this step's forces and before collisions change the velocity, so
        // UpdateGFX can measure crash severity.
        m_beforecrashVelocity = rigidbody.velocity;

        // After a portal teleport, the exit velocity is forced onto the body and angular velocity
        // is zeroed while airborne. This lasts at most six steps (the counter must pass 5), and
        // touching the ground ends it at once.
        if (updateFrameAfterTeleport)
        {
            if (isAirborne)
            {
                gameObject.rigidbody.angularVelocity = Vector3.zero;
                gameObject.rigidbody.velocity = this.portalExitVelocity;

                updateAfterTeleportCounter++;
                if (updateAfterTeleportCounter > 5)
                {
                    updateFrameAfterTeleport = false;
                    updateAfterTeleportCounter = 0;
                }
            }
            else
            {
                updateFrameAfterTeleport = false;
                updateAfterTeleportCounter = 0;
            }
        }

        // Runs before the local velocity is read, so the clamped vertical speed feeds the rest of
        // the step.
        UpdateRemoteVehicleImpact();

		Vector3 relativeVelocity = transform.InverseTransformDirection(rigidbody.velocity);

        // Has to come before the steps below, which read canDrive, canSteer, wheelsOnGround and
        // isAirborne.
        CalculateAirborne();

        EngageAutoHandbrake();
        UpdateAntiRoll();
        UpdateFriction(relativeVelocity);
        UpdateDrag(relativeVelocity);
		CalculateEnginePower(relativeVelocity);
		ApplyThrottle(canDrive, relativeVelocity);
		ApplySteering(canSteer, relativeVelocity);
        ApplyInAirControls(relativeVelocity);
    }

    /// <summary>
    /// Stops all racer effects and destroys the wrong-way indicator.
    /// </summary>
    public void CleanUpGFX()
    {
        if (m_racerFx)
        {
            m_racerFx.StopAllRacerFx();
        }

        if (wrongWayFx != null)
        {
            GameObject.Destroy(wrongWayFx);
            wrongWayFx = null;
        }
    }

    /// <summary>
    /// Passes the vehicle object and this simulator to RacerFx.
    /// </summary>
    public void SetVehicle(GameObject vehicle)
    {
        if (m_racerFx)
        {
            m_racerFx.SetVehicle(vehicle);
            m_racerFx.SetCarsim(this);
        }
    }

    /// <summary>
    /// Wrong-way check. For the local player, the camera's forward direction is compared with the
    /// spline tangent at the racer's position. A negative dot product means facing backwards, and
    /// three seconds of such driving with throttle triggers FlipCar. AI racers use their own
    /// Direction and are reset after 15 s.
    /// </summary>
    private void WrongeWayFx(bool localPlayer)
    {
        if (localPlayer && Racer.raceSpline != null && Racer.inputNotAllowed == false)
        {
            Vector3 cameraForward = mainCamera.transform.forward;

            facingWrongWay = false;
            float dotValue = 1.0f;
            float raceSplineT = Racer.raceSplineT;
            Vector3 tangent = Vector3.Normalize(Racer.raceSpline.GetTangentToSpline(raceSplineT));
            dotValue = Vector3.Dot(cameraForward, tangent);

            if (debugWrongWayFx)
            {
                Debug.DrawLine(mainCamera.transform.position, mainCamera.transform.position + cameraForward * 5.0f, Color.white);
                Debug.DrawLine(mainCamera.transform.position, mainCamera.transform.position + tangent * 5.0f, Color.cyan);
                Vector3 spline = Racer.raceSpline.GetPositionOnSpline(raceSplineT);

                Debug.DrawLine(mainCamera.transform.position, spline, Color.yellow);
            }

            // Time counts only while throttle is positive and speed is above about 3.2 m/s
            // (squared speed over 10). Coasting or crawling the wrong way sets it back to zero.
            if (dotValue < 0.0f)
            {
                facingWrongWay = true;
                //Adding in a velocity check, because if you are going along the drag zone, it can look like
                //you are facing the wrong way even though you are going with the track. MANZI-345
                if (throttle > 0.0f)
                {
                    if (this.rigidbody.velocity.sqrMagnitude > 10.0f)
                    {
                        timeDrivingWrongWay += Time.deltaTime;
                    }
                    else//Resetting the timer if you are going wrong way but not going fast enough.
                    {
                        timeDrivingWrongWay = 0.0f;
                    }
                }
                else
                {
                    timeDrivingWrongWay = 0.0f;
                }
                FxManager fxmanager = FxManager.GetInstance();

                if (fxmanager != null)
                {
                    // The indicator is placed 2.5 m along the racer direction, 7.5 m back along
                    // the track tangent and 4 m up from the racer.
                    Vector3 position = Racer.Position + Racer.Direction * 5.0f * 0.5f + -tangent * 15.0f * 0.5f + new Vector3(0.0f, 4.0f, 0.0f);

                    if (wrongWayFx == null)
                    {
                        wrongWayFx = fxmanager.RequestFx(fxmanager.m_wrongWayFx, position);
                    }

                    if (wrongWayFx != null)
                    {
                        wrongWayFx.transform.parent = null;
                        wrongWayFx.transform.localPosition = Vector3.zero;
                        wrongWayFx.transform.position = position;
                        wrongWayFx.transform.forward = new Vector3(0.0f, 0.0f, 1.0f);
                        wrongWayFx.particleEmitter.emit = true;
                    }
                }
                else
                {
                    wrongWayFx.particleEmitter.emit = true;
                }
            }

            // Uses hysteresis. Facing forward stops emission, and the object is destroyed only
            // once the dot product passes 0.5, about 60 degrees from the track direction.
            if (facingWrongWay == false)
            {
                timeDrivingWrongWay = 0.0f;

                if (wrongWayFx != null)
                {

                    if (dotValue > 0.5f)
                    {
                        GameObject.Destroy(wrongWayFx);
                        wrongWayFx = null;
                    }
                    else
                    {
                        wrongWayFx.particleEmitter.emit = false;
                    }
                }
            }
            else
            {
                if (timeDrivingWrongWay > PLAYER_WRONG_WAY_RESET_TIME)
                {
                    FlipCar();
                }
            }
        }
        else if (Racer.IsAI() && !Racer.IsRemote())
        {
            // Without a spline the AI builds up timeOffTheSpline. With a spline it compares its
            // direction with the tangent.
            if (Racer.raceSpline != null)
            {
                Vector3 racerDirection = Racer.Direction;
                float raceT = Racer.raceSplineT;
                Vector3 tangent = Vector3.Normalize(Racer.raceSpline.GetTangentToSpline(raceT));
                float dotValue = Vector3.Dot(racerDirection, tangent);

                if (dotValue < 0.0f)
                {
                    timeDrivingWrongWay += Time.deltaTime;
                }
                else
                {
                    timeDrivingWrongWay = 0.0f;
                }

                timeOffTheSpline = 0.0f;
            }
            else
            {
                timeOffTheSpline += Time.deltaTime;
            }

            // After 15 s of wrong-way AI driving, RacerAI.ResetCarOnTrack is called.
            if (timeDrivingWrongWay > 15.0f)
            {
                Debug.Log("Hey Alex, an AI car in has been driving the wrong way down a spline for over 5 seconds!");
                ((RacerAI)Racer).ResetCarOnTrack();
            }


            // The off-spline case only logs; nothing here moves the car.
            if (timeOffTheSpline > 5.0f)
            {
                Debug.Log("Hey Alex, an AI car has been off the spline for over 5 seconds!  (Is it going the wrong way?)");
            }
        }
    }

    /// <summary>
    /// Drives the racer effects each frame, then plays a crash effect once if a collision flagged
    /// one.
    /// </summary>
    private void UpdateGFX()
    {
        if (Racer != null)
        {
            bool localPlayer = Racer is RacerPlayer;
            if (m_racerFx)
            {
                m_racerFx.SetLocalPlayer(localPlayer);

                // Exhaust fire is forced on until the MakeExhaustFire timeout passes.
                if (exhaustFlames && Time.time < exhaustFlamesTimeout)
                {
                    m_racerFx.SetExhaustFire(1.0f);
                }

                m_racerFx.UpdateCarFX();
            }

            // Wrong-way checks begin only once the race has started.
            if (Racer.raceStarted == true)
            {
                WrongeWayFx(localPlayer);
            }
        }

        if (m_createCrashFx)
        {
            // Cleared first, so a crash rejected by any of the checks below is not retried next
            // frame.
            m_createCrashFx = false;

            OOB.DeviceGfxPerformance gfxpermformance = OOB.GetDeviceGfxPerformance();
            // Crash effects run only on devices rated Q1_Medium_NonRetina or better.
            if (gfxpermformance >= OOB.DeviceGfxPerformance.Q1_Medium_NonRetina)
            {
                FxManager fxmanager = FxManager.GetInstance();
                ExplosionFxManager explosionManager = ExplosionFxManager.GetInstance();

                if (fxmanager == null)
                    return;

                if (explosionManager == null)
                    return;

                if (this.Racer == null)
                    return;

                if (this.Racer.raceStarted == false)
                    return;

                // Speed lost since the start of the last physics step; below 15 m/s nothing is
                // shown. For example, 30 m/s before and 12 m/s now gives 18, which passes.
                float crashMagnitude = Mathf.Abs(m_beforecrashVelocity.magnitude - rigidbody.velocity.magnitude);

                if (crashMagnitude < 15.0f)
                    return;

                Vector3 oppositeVelDirection = m_beforecrashVelocity.normalized;
                // Moves the effect point 0.25 m back against the pre-crash direction of travel.
                m_crashPoint -= oppositeVelDirection * 0.25f; //move the crash point back up the spline just a tad. 

                GameObject crashSmokeFx = fxmanager.RequestFx(fxmanager.m_collisionSparksFx, m_crashPoint);
                if (crashSmokeFx != null)
                {
                    crashSmokeFx.transform.localPosition = m_crashPoint;
                    crashSmokeFx.transform.position = m_crashPoint;
                    crashSmokeFx.transform.forward = new Vector3(0.0f, 0.0f, 1.0f);
                    crashSmokeFx.particleEmitter.worldVelocity = Vector3.zero;

                    if (FxManager.sm_FXGroup != null)
                    {
                        crashSmokeFx.transform.parent = FxManager.sm_FXGroup.transform;
                    }

                }

                GameObject crashSparksFx = fxmanager.RequestFx(explosionManager.m_FxExplosionSparks[0], m_crashPoint);

                if (crashSparksFx != null)
                {
                    crashSparksFx.transform.localPosition = m_crashPoint;
                    crashSparksFx.transform.position = m_crashPoint;
                    crashSparksFx.transform.forward = new Vector3(0.0f, 0.0f, 1.0f);
                    crashSparksFx.particleEmitter.worldVelocity = Vector3.zero;

                    if (FxManager.sm_FXGroup != null)
                    {
                        crashSparksFx.transform.parent = FxManager.sm_FXGroup.transform;
                    }

                }

                // Only the local player gets extra sparks, and the debris also needs the
                // Q3_High_Retina tier.
                if (racer.IsLocalPlayer() == true)
                {
                    float m_DebrisSpeedMinimum = 15.0f;
                    float m_DebrisSpeedMaximum = 20.0f;
                    float m_EmitTimeSpread = 0.5f;
                    float SECONDARY_DEBRIS_LIFETIME = RESET_TIME;
                    float m_ParticleLifetimeMinimum = 2.0f;
                    //Add sparks.
                    {
                        int m_DebrisCount = UnityEngine.Random.Range(10, 15);
                        int m_SparkCount = UnityEngine.Random.Range(30, 50);
                        float m_ParticleScaleMultiplier = UnityEngine.Random.Range(1.0f, 2.0f);
                        float m_SparkBaseSpeedMinimum = 15.0f;
                        // Multiplying by zero gives the sparks no inherited car velocity.
                        Vector3 m_SparkBaseVelocity = rigidbody.velocity * 0.0f;
                        float m_SparkBaseParticleLifetime = 15.0f;

                        if (gfxpermformance >= OOB.DeviceGfxPerformance.Q3_High_Retina)
                        {
                            int debrisGroundMaterialOverride = 0;
                            explosionManager.CreateDebris(m_DebrisCount, m_crashPoint, m_ParticleScaleMultiplier, debrisGroundMaterialOverride, m_EmitTimeSpread,
                                SECONDARY_DEBRIS_LIFETIME, 1.0f, m_DebrisSpeedMaximum, m_ParticleLifetimeMinimum);
                        }

                        explosionManager.CreateSparks(m_SparkCount, m_crashPoint, m_ParticleScaleMultiplier, m_SparkBaseSpeedMinimum, m_SparkBaseVelocity, m_SparkBaseParticleLifetime);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Anti-roll bars. For each axle pair (indices i and i+1, left then right) it compares how far
    /// each suspension is extended, pushes the more extended wheel down and pushes the more
    /// compressed one up. It assumes an even wheel count.
    /// </summary>
    private void UpdateAntiRoll()
    {
        if (Racer == null)
            return;

        if (Racer.raceStarted == false)
            return;

        var wheels = this.wheels;
        int wheelCount = wheels.Length;
        WheelHit wheelHit = new WheelHit();
        for (int i = 0; i < wheelCount; i += 2)
        {
            float wheelSuspensionH = 1.0f;
            float oppositeWheelSuspensionH = 1.0f;

            var b = wheels[i].collider;
            var bOpposite = wheels[i + 1].collider;

            bool bGrounded = b.GetGroundHit(out wheelHit);

            // Extension fraction: 0 with the spring fully compressed and 1 fully extended. A wheel
            // off the ground counts as 1.
            if(bGrounded)
                wheelSuspensionH = (-b.transform.InverseTransformPoint(wheelHit.point).y - b.radius) / b.suspensionDistance;

            bool bOppositeGrounded = bOpposite.GetGroundHit(out wheelHit);

            if(bOppositeGrounded)
                oppositeWheelSuspensionH = (-bOpposite.transform.InverseTransformPoint(wheelHit.point).y - bOpposite.radius) / bOpposite.suspensionDistance;

            // Example: extensions of 0.8 and 0.3 with antiRoll 2000 give 1000, so the first wheel
            // is pushed down and the second up by 1000 each. Differences of 500 or less are
            // ignored.
            float wheelTravelDif = (wheelSuspensionH - oppositeWheelSuspensionH) * carSimTuneValues.antiRoll;

            if (Mathf.Abs(wheelTravelDif) > 500.0f)
            {//Force is significant enough to bother adding
                // Only grounded wheels receive a force.
                if (bGrounded)
                {
                    rigidbody.AddForceAtPosition(Vector3.up * -wheelTravelDif, b.transform.position);
                }
                if (bOppositeGrounded)
                {
                    rigidbody.AddForceAtPosition(Vector3.up * wheelTravelDif, bOpposite.transform.position);
                }
            }
        }
    }

    /// <summary>
    /// Returns the car to a clean racing state: friction curves, damage, trick and collision flags,
    /// wrong-way timing, the skid-to-stop delay and the portal and out-of-bounds states. The two
    /// state-off calls read Racer, so a racer must be assigned.
    /// </summary>
    public void Reset()
    {
        SetupPhysics();
        SetupWheelFrictionCurve(ref wfc);
        // The slippy curve starts as a copy of the base curve. Only its two values are lowered, so
        // the slip points are kept.
        wfcAntiRollSlippy = wfc;
        wfcAntiRollSlippy.extremumValue = 1;
        wfcAntiRollSlippy.asymptoteValue = 1;

        // This resets the wheel friction curves  back to their win-state if the car is controlled during the countdown
        if (wheels != null)
        {
            foreach (Wheel wheel in wheels)
            {
                wheel.collider.sidewaysFriction = wfc;
                wheel.collider.forwardFriction = wfc;
            }
        }

        StopCoroutine("ProcessDamagedOut");

		if (VehicleInstance)
        {
            VehicleInstance.damage.Reset();
        }
        damageOutState = DamageOutState.RUNNING;
        isPerformingInAirControls = false;
        ignoreCameraDirectionBias = false;
        isCollidingWithRoof = false;
        isCollidingWithBody = false;
        isNoseCollision = false;

        isFlameThrowerSpraying = false;

        facingWrongWay = false;
        timeDrivingWrongWay = 0.0f;

        barrelRollActive = 0;

        if (racer)
        {
            racer.playerGameData.abilityPoints.isRolling = false;
        }

        // A shorter delay than the one Awake draws.
        waitToSkidCountDown = UnityEngine.Random.Range(1.0f, 3.0f);

        TurnOffJustPortaled();
        TurnOffOutOfBounds();

    }

    /// <summary>
    /// Creates one WheelCollider per wheel transform, front wheels first and then rear, and hands
    /// the list to RacerFx. Calling it again builds new collider objects and a new list.
    /// </summary>
    private void SetupWheelColliders()
    {
        print("Sim start");

        wfc = new WheelFrictionCurve();

        //Setup wheel curves
        SetupWheelFrictionCurve(ref wfc);

        int wheelCount = 0;
        drivingWheelCount = 0;
        this.wheels = new Wheel[frontWheels.Length + rearWheels.Length];

        for (int i = 0; i < frontWheels.Length; i++)//Front wheels are the turning wheels
        {
			// An even overall index marks a left wheel, so on a four-wheel car indices 0 and 2 are
			// left and 1 and 3 are right. With an odd front count, the parity carries over to the
			// rear wheels.
			this.wheels[wheelCount] = SetupWheel(frontWheels[i], true, ((wheelCount & 1) == 0) ? true : false);
            wheelCount++;
        }

        for (int i = 0; i < rearWheels.Length; i++)//Rear wheels generally the driving wheels
        {
			this.wheels[wheelCount] = SetupWheel(rearWheels[i], false, ((wheelCount & 1) == 0) ? true : false);
            wheelCount++;
        }

		var wheels = this.wheels;
        int cachedWheelCount = wheels.Length;

        // Rear wheels are the drive wheels, so this counts them.
        for (int i = 0; i < cachedWheelCount; ++i)
        {
            if (wheels[i].driveWheel)
            {
                drivingWheelCount++;
            }
        }

		if ( m_racerFx )
		{
			m_racerFx.SetWheels( wheels );
		}
    }

    /// <summary>
    /// Base curve values. The extremum and asymptote values are replaced on every FixedUpdate by
    /// UpdateFriction, so only the slip points and stiffness persist. The curve is passed by ref
    /// because it is a struct.
    /// </summary>
    private void SetupWheelFrictionCurve(ref WheelFrictionCurve wfc)
    {
        wfc.extremumSlip = 1; wfc.extremumValue = 50;
        wfc.asymptoteSlip = 2; wfc.asymptoteValue = 25;
        wfc.stiffness = 1;//Overall multiplier
    }

    /// <summary>
    /// Returns the first direct child that has a renderer; deeper descendants are not searched.
    /// </summary>
    private GameObject FindRenderMesh(GameObject obj)
    {
        if (obj == null) return null;

        foreach (Transform t in obj.transform)
        {
            if (t.renderer != null) return t.gameObject;
        }

        return null;
    }

    /// <summary>
    /// Builds the physics side of one wheel on a new child object of the car, placed at the wheel
    /// graphic. For a front wheel it also inserts a steer column object as the graphic's new
    /// parent.
    /// </summary>
    private Wheel SetupWheel(Transform wheelTransform, bool isFrontWheel, bool isLeftWheel)
    {
        //name its host
        GameObject wheelColliderHost = new GameObject(wheelTransform.name + " Collider");
        wheelColliderHost.transform.position = wheelTransform.position;
        wheelColliderHost.transform.parent = transform;
        wheelColliderHost.transform.rotation = wheelTransform.rotation;
        WheelCollider wheelCollider = wheelColliderHost.AddComponent(typeof(WheelCollider)) as WheelCollider;

        // Set up wheel suspension
        wheelCollider.suspensionDistance = carSimTuneValues.suspensionRange;
        // JointSpring is a struct, so the spring is edited on a copy and then written back.
        JointSpring js3 = wheelCollider.suspensionSpring;
        if (isFrontWheel == true)
        {
            js3.spring = carSimTuneValues.suspensionSpringFront;
        }
        else
        {
            js3.spring = carSimTuneValues.suspensionSpringRear;
        }
        js3.damper = carSimTuneValues.suspensionDamper;
        wheelCollider.suspensionSpring = js3;

        //Init the wheel data
        Wheel wheel = new Wheel();
        wheel.collider = wheelCollider;
        wheelCollider.sidewaysFriction = wfc;
        wheel.wheelGraphic = wheelTransform;

        // Set layer
        int wheelLayer = LayerMask.NameToLayer("Wheel");
        // NameToLayer returns -1 when no Wheel layer exists, and then the car's own layer is used.
        if (wheelLayer < 0) wheelLayer = gameObject.layer;
        wheelColliderHost.layer = wheelLayer;
        wheel.wheelGraphic.gameObject.layer = wheelLayer;

        // GetComponentsInChildren lists the wheel transform itself first, so index 1 is its first
        // descendant, which is taken as the tire graphic.
        var allWheels = wheelTransform.GetComponentsInChildren<Transform>(true);

        if (allWheels.Length > 1)
        {
            wheel.tireGraphic = allWheels[1];

            //Setting wheel radius
            wheelRadius = rearWheelRadius;

            wheel.tireGraphic.gameObject.layer = wheelLayer;
        }
        else
        {
            Debug.LogError("The CarSim script on " + this.name + " needs proper front and back tires set!");

            wheel.tireGraphic = null;

            wheelRadius = rearWheelRadius;
        }
        

        //Set wheel drive flags
        wheel.driveWheel = !isFrontWheel;
        wheel.steerWheel = isFrontWheel;
        wheel.leftWheel = isLeftWheel;

        // Front wheels take the front radius and are moved under a new steer column object, which
        // becomes the graphic's parent.
        if (isFrontWheel == true)
        {
            //Set wheel radius
            wheelRadius = frontWheelRadius;

            //Set up steering axis
            GameObject steerHost = new GameObject(wheelTransform.name + " Steer Column");
            steerHost.transform.position = wheelTransform.position;
            steerHost.transform.rotation = wheelTransform.rotation;
            steerHost.transform.parent = transform;
            wheelTransform.parent = steerHost.transform;
        }

		// Collider radius: frontWheelRadius for front wheels, rearWheelRadius for the rest.
		wheel.collider.radius = wheelRadius;

        // -1 marks that no skidmark has been made yet.
        wheel.lastSkidmark = -1;
        wheel.lastEmitTime = Time.time;
        return wheel;
    }

    /// <summary>
    /// Player cars use continuous dynamic collision detection. Every other car, including one with
    /// no racer yet, uses discrete detection.
    /// </summary>
    private void SetupPhysics()
    {
        if (centerOfMass != null)
        {
            rigidbody.centerOfMass = centerOfMass.localPosition;
        }

        if (Racer is RacerPlayer)
        {
            rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        }
        else
        {
            rigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
        }
    }

    /// <summary>
    /// Decides the start boost. A call made at race time above 0.2 s always disables it; otherwise
    /// it is enabled only if throttle is within ±0.05 at that moment. GetInput then turns the next
    /// accelerator press into a 2 s boost.
    /// </summary>
    public void EnableRaceStartBoost(float raceTime)
    {
        if (raceTime > 0.2f)
        {//It's too late for this time to be correct
            Racer.raceStartBoostEnabled = false;
            return;
        }

        if (throttle < 0.05f && throttle > -0.05f)
        {
            Racer.raceStartBoostEnabled = true;
        }
        else
        {
            Racer.raceStartBoostEnabled = false;
        }
    }

    /// <summary>
    /// Adds the installed speed upgrades to the tuned top speed in miles per hour and stores the
    /// result in metres per second. With no racer, nothing changes. Example: 120 mph plus a 5 mph
    /// engine upgrade gives 125 mph, stored as 55.88 m/s. AI racers flagged for it lose a further 1
    /// m/s.
    /// </summary>
    private void SetUpTopSpeed()
    {
        if (Racer)
        {
			float topSpeedInMilesPerHour = carSimTuneValues.topSpeed;
			VehicleInstance vehicle = Racer.VehicleInstance;
			if (vehicle)
			{
				CarConfig carConfig = vehicle.GetCarConfig();
				if (carConfig != null)
				{
					if (carConfig.Upgrade_speed_Engine)
					{
						topSpeedInMilesPerHour += carSimTuneValues.Engine_Speed_Increase;
					}
					if (carConfig.Upgrade_speed_Weight)
					{
						topSpeedInMilesPerHour += carSimTuneValues.Weight_Speed_Increase;
					}
					if (carConfig.Upgrade_speed_Exhaust)
					{
						topSpeedInMilesPerHour += carSimTuneValues.Exhaust_Speed_Increase;
					}
					if (carConfig.Upgrade_speed_Headers)
					{
						topSpeedInMilesPerHour += carSimTuneValues.Headers_Speed_Increase;
					}
				}
			}
			carSimTuneValues.topSpeed = Convert_Miles_Per_Hour_To_Meters_Per_Second(topSpeedInMilesPerHour);
			if ((Racer is RacerAI) == true)
            {
                if (((RacerAI)Racer).decreaseAITopSpeed == true)
                {
                    Debug.Log("slowing the AI down since we don't have any upgrades!");
                    carSimTuneValues.topSpeed -= 1.0f;
                }
            }
        }
    }

    /// <summary>
    /// Splits topSpeed into gears, each gear adding a quarter of the speed still remaining. With
    /// topSpeed 40 and four gears the thresholds are 10, 17.5, 23.125 and 27.34, so the top gear
    /// ends at topSpeed × (1 − 0.75^n). At least one gear is required, and the start boost reads
    /// index 3, so boosting needs four or more gears.
    /// </summary>
    private void SetupGears()
    {
        engineForceValues = new float[carSimTuneValues.numberOfGears];
        gearSpeeds = new float[carSimTuneValues.numberOfGears];

        float remainingTopSpeed = carSimTuneValues.topSpeed;

        for (int i = 0; i < carSimTuneValues.numberOfGears; i++)
        {
            if (i > 0)
            {
                gearSpeeds[i] = (remainingTopSpeed / 4) + gearSpeeds[i - 1];
            }
            else
            {
                gearSpeeds[i] = remainingTopSpeed / 4;
            }

            remainingTopSpeed -= (remainingTopSpeed / 4);
        }

        //calculate acceleration
        float referenceAcceleration = carSimTuneValues.topSpeed / gearSpeeds[gearSpeeds.Length - 1];

		// The reference acceleration above is topSpeed over the last gear threshold, about 1.46 in
		// the example. Acceleration upgrades add to a multiplier that starts at 1 and applies only
		// to the first three gears.
		float accelerationMod = 1.0f;


		if (Racer)
		{
			VehicleInstance vehicle = Racer.VehicleInstance;
			if (vehicle)
			{
				CarConfig carConfig = vehicle.GetCarConfig();
				if (carConfig != null)
				{
					if (carConfig.Upgrade_accel_Gearbox)
					{
						accelerationMod += carSimTuneValues.Gearbox_Acceleration_Increase;
					}
					if (carConfig.Upgrade_accel_Intake)
					{
						accelerationMod += carSimTuneValues.Intake_Acceleration_Increase;
					}
					if (carConfig.Upgrade_accel_Chip)
					{
						accelerationMod += carSimTuneValues.Chip_Acceleration_Increase;
					}
				}
			}
		}

        for (int i = 0; i < carSimTuneValues.numberOfGears; i++)
        {
            // The force bound grows with the square of the gear speed. With the example gears and
            // no upgrades, the first bound is 100 × 1.46 ≈ 146.
            float gS = gearSpeeds[i] * gearSpeeds[i];

            if (i < 3)
            {
				engineForceValues[i] = gS * (referenceAcceleration * accelerationMod);
            }
            else
            {
                engineForceValues[i] = gS * referenceAcceleration;
            }

        }
    }

    /// <summary>
    /// Player cars get the full engine model with surface sounds; other cars get the simple engine.
    /// </summary>
    private void SetupAudio()
    {
        carAudio = gameObject.GetComponent<DratanoCarAudio>();
        if (carAudio)
        {
            carAudio.isPlayer = Racer is RacerPlayer;
            carAudio.UseSimpleEngine = !(Racer is RacerPlayer);
            carAudio.UseSurfaces = (Racer is RacerPlayer);
            carAudio.Init();
        }
    }

    /// <summary>
    /// Prepares for a new race. It clears fire effects and drag, restores the lighting layer, and
    /// looks up the camera, its post effects, RaceLogic and the portal ghost by name. The wrong-way
    /// check and weapon logic depend on these lookups.
    /// </summary>
    public void RestartRace()
    {
        if (m_racerFx)
        {
            m_racerFx.RestartRace();

            if (carlightingScript != null)
            {
                carlightingScript.gameObject.layer = gameObject.layer;
                carlightingScript.RestartRace();
            }

            m_racerFx.SetOnFire(false, 0.0f);
        }
        isOnFire = false;
        isOnFireFake = false;
        onFireTimer = 0.0f;
        // 0.8 is the same forward drag value that the fire timeout restores.
        carSimTuneValues.dragMultiplier.z = 0.8f;


        if (mainCamera == null)
        {
            mainCamera = GameObject.Find("Main Camera");
        }

        if (mainCamera != null)
        {
            if (postFX == null)
            {
                postFX = mainCamera.GetComponent<PostFXCameraScript>();
            }
        }

        GameObject gameobjectRace = GameObject.Find("Race");

        if (gameobjectRace != null)
        {
            raceLogic = gameobjectRace.GetComponent<RaceLogic>();
        }
        else
        {
            raceLogic = null;
        }

        OnscreenScoreFx scoreFx = OnscreenScoreFx.GetInstance();
        if (scoreFx)
        {
            scoreFx.RestartRace();
        }
        
        PortalTransition transition = gameObject.GetComponent<PortalTransition>();
        
        if (transition != null)
        {
            transition.HideGhost();
        }


    }

	/// <summary>
	/// Copies this frame's inputs from the racer's VehicleInputs. With no racer, every input is set
	/// to zero.
	/// </summary>
	private void GetInput(Vector3 relativeVelocity)
	{
		bool autojump = false;
        if (Racer != null)
        {
            // Tested before throttle is overwritten, so it uses last frame's throttle. It is true
            // when the car is nearly stopped (speed of at most 1 m/s), was not pressing, and owns
            // the free start boost upgrade.
            if (throttle == 0.0f && Mathf.Abs(relativeVelocity.magnitude) <= 1.0f && Racer.playerGameData.playerUpgrades.freeRaceStartBoost == true)
            {
                autojump = true;
            }

            VehicleInput vehicleInput = Racer.VehicleInputs;
            throttle = vehicleInput.Accelerator - vehicleInput.Brake;
            steer = vehicleInput.Steering;
            steerRaw = vehicleInput.SteerRaw;
            handbrakeInput = vehicleInput.HandBrake;

            // Weapon and debug inputs are read only on the local side, and not while the game is
            // paused at a time scale of 0.
            if (!IsRemote() && Time.timeScale != 0.0f)
            {
                fire = vehicleInput.Fire;
                drop = vehicleInput.DropBehind;
                fireAbility = vehicleInput.FireAbility;

                if (RacerPlayer.ALLOW_DEBUG_KEYS)
                {
                    debugShortcutBoostFire = vehicleInput.DebugShortcutBoostFire;
                    debugPortalPowerupFire = vehicleInput.DebugPortalPowerupFire;
                    debugPortalPowerupDrop = vehicleInput.DebugPortalPowerupDropBehind;
                    debugRocketPowerupFire = vehicleInput.DebugRocketPowerupFire;
                    debugRocketPowerupDrop = vehicleInput.DebugRocketPowerupBehind;
                    debugTimeBombPowerupFire = vehicleInput.DebugTimeBombPowerupFire;
                    debugTimeBombPowerupDrop = vehicleInput.DebugTimeBombPowerupBehind;
                    debugFlameThrowerPowerupFire = vehicleInput.DebugFlameThrowerPowerupFire;
                    debugFlameThrowerPowerupDrop = vehicleInput.DebugFlameThrowerPowerupBehind;
                    debugRailGunPowerupFire = vehicleInput.DebugRailGunPowerupFire;
                    debugRailGunPowerupDrop = vehicleInput.DebugRailGunPowerupBehind;
                    debugDissipatorPowerupFire = vehicleInput.DebugDissipatorPowerupFire;
                    debugDissipatorPowerupDrop = vehicleInput.DebugDissipatorPowerupBehind;
                    debugUpgradePowerup = vehicleInput.DebugUpgradePowerUp;
                }

				// The first accelerator press after arming starts a 2 s start boost and disarms
				// the start boost flag.
				if (autojump || Racer.raceStartBoostEnabled)
				{
					if (vehicleInput.Accelerator > 0.0f)
					{
                        autojump = false;
						Racer.raceStartBoostEnabled = false;
						Racer.raceStartBoostTime = 2.0f;
					}
				}

                // Critical damage adds a steering wobble of up to ±0.25 that repeats about every
                // 1.57 s (sine of time × 4).
                if (damageOutState == DamageOutState.CRITICAL)
                {
                    steer += Mathf.Clamp(Mathf.Sin(Time.time * 4.0f) * 0.25f, -1.0f, 1.0f);
                }
            }
        }
        else
        {
            throttle = 0.0f;
            steer = 0.0f;
            steerRaw = 0.0f;
            handbrakeInput = false;
            fire = false;
            drop = false;
            fireAbility = false;

            debugShortcutBoostFire = false;
            debugPortalPowerupFire = false;
            debugPortalPowerupDrop = false;
            debugRocketPowerupFire = false;
            debugRocketPowerupDrop = false;
            debugTimeBombPowerupFire = false;
            debugTimeBombPowerupDrop = false;
            debugFlameThrowerPowerupFire = false;
            debugFlameThrowerPowerupDrop = false;
            debugRailGunPowerupFire = false;
            debugRailGunPowerupDrop = false;
            debugUpgradePowerup = false;



        }
    }

    /// <summary>
    /// Free flight without body contact, active air controls, or any roll, flip or spin all count
    /// as doing tricks. Reading isAirborne here can update its latch.
    /// </summary>
    private bool isCarDoingTricks()
    {
        if (isAirborne && !isCollidingWithBody ||
            isPerformingInAirControls ||
            racer.playerGameData.abilityPoints.isRolling ||
            racer.playerGameData.abilityPoints.isFlipping ||
            racer.playerGameData.abilityPoints.isSpinning)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Handles stuck-car recovery, the damage states and the hit-immunity countdown each frame.
    /// </summary>
    private void UpdateDamage()
    {
		// The stuck timer runs only while the car touches with its body or roof, is not doing
		// tricks, was not just hit and has fewer than three wheels grounded; any other frame sets
		// it to zero.
		if ((isCollidingWithBody || isCollidingWithRoof) && (isCarDoingTricks() == false) && (justBeenHit == false) && (wheelsOnGround < 3))
        {
            resetTimer += Time.deltaTime;
        }
        else
        {
            resetTimer = 0.0f;
        }

        // Example: a car stuck on its nose is flipped after 2.25 s, and any other stuck contact
        // after 1.25 s.
        if (isNoseCollision)
        {
            if (resetTimer > (RESET_TIME + RESET_NOSE_TIME_ADDITION))
            {
                FlipCar();
            }
        }
        else if (resetTimer > RESET_TIME)
        {
            FlipCar();
        }

        //Check if the car has been damaged out
        if (VehicleInstance != null && VehicleInstance.damage >= 1.0f)
        {
            // With damage at 1 or more, fatal damage enters DAMAGEDOUT and starts the lockout only
            // on the first such frame. Non-fatal damage sets CRITICAL, which ends only through the
            // lockout or Reset.
            if (VehicleInstance.damage.fatallyDamaged)
            {
                if (damageOutState != DamageOutState.DAMAGEDOUT)
                {
                    damageOutState = DamageOutState.DAMAGEDOUT;
                    StartCoroutine(ProcessDamagedOut());
                }
            }
            else
            {
                damageOutState = DamageOutState.CRITICAL;
            }
        }

        // The countdown closes the window when it drops below zero. A window whose countdown is
        // already at or below zero is closed at once.
        if (justBeenHit && beenHitCountdown > 0.0f)
        {
            beenHitCountdown -= Time.deltaTime;

            if (beenHitCountdown < 0.0f)
            {
                justBeenHit = false;
            }
        }
        else
        {
            justBeenHit = false;
        }
    }

    /// <summary>
    /// Locks input for 4 s, then clears damage and returns to RUNNING. As a coroutine on this
    /// component, it stops if the component is disabled or destroyed.
    /// </summary>
    IEnumerator ProcessDamagedOut()
    {
        Racer.inputNotAllowed = true;
        yield return new WaitForSeconds(4.0f);
        Racer.inputNotAllowed = false;
        VehicleInstance.damage.Reset();
        damageOutState = DamageOutState.RUNNING;
    }

    /// <summary>
    /// Rights a stuck car. It removes roll, moves the car to the spline point if ground lies within
    /// 10 m below that point (otherwise lowers it 0.15 m), stops it, and points it along the spline
    /// when there is one. It ends by starting a short hit immunity and the just-portaled ghost
    /// state, and it needs a racer.
    /// </summary>
    private void FlipCar()
    {
        // Keeps the forward direction and removes roll until the spline orientation below replaces
        // it.
        transform.rotation = Quaternion.LookRotation(transform.forward);

		Vector3 positionOnSpline = racer.raceSpline != null ? racer.raceSpline.GetPositionOnSpline(racer.raceSplineT) : transform.position;
		bool isGrounded = false;
		RaycastHit hit;
		if (racer.raceSpline != null && Physics.Raycast(positionOnSpline, -Vector3.up, out hit, 10.0f) == true)
		{
			isGrounded = true;
		}

		if (isGrounded == true)
		{
			transform.position = positionOnSpline;
		}
		else
		{
			transform.position -= Vector3.up * 0.15f;
		}

        rigidbody.velocity = Vector3.zero;
        rigidbody.angularVelocity = Vector3.zero;
        // Clears the stuck timer, engine power and wrong-way time so none of them triggers again
        // at once.
        resetTimer = 0.0f;
        currentEnginePower = 0.0f;

        timeDrivingWrongWay = 0.0f;

        if (racer && racer.raceSpline)
        {
            transform.rotation = racer.raceSpline.GetOrientationOnSpline(racer.raceSplineT);
        }

        AddJustBeenHit();
        TurnOnJustPortaled();
    }

    private void AddJustBeenHit()
    {
        justBeenHit = true;
        beenHitCountdown = BEENHIT_DURATION;
    }

    /// <summary>
    /// Places the wheel graphics, samples contact velocity and ground material, and spins the
    /// tires, once per frame.
    /// </summary>
    private void UpdateWheelGraphics(Vector3 relativeVelocity)
    {
        wheelCount = -1;
            
        GroundFxManager groundFxManager = GroundFxManager.GetInstance();

        var wheels = this.wheels;
        int wheelsCount = wheels.Length;
        for (int i = 0; i < wheelsCount; i++)
        {
            Wheel wheel = wheels[i];
            wheelCount++;

            WheelCollider collider = wheel.collider;

            WheelHit wheelHit = new WheelHit();

            if (collider.GetGroundHit(out wheelHit))
            {
                // The local hit height is negative below the collider, so the graphic sits one
                // wheelRadius above the contact point.
                wheel.wheelGraphic.position = collider.transform.position + collider.transform.up * (wheelRadius + collider.transform.InverseTransformPoint(wheelHit.point).y);

                wheel.wheelVelo = rigidbody.GetPointVelocity(wheelHit.point);
                // Contact velocity in the graphic's local axes: z spins the tire and x feeds skid
                // detection.
                wheel.groundSpeed = wheel.wheelGraphic.InverseTransformDirection(wheel.wheelVelo);

                wheel.physicsMaterial = wheelHit.collider.material;

                if (groundFxManager != null)
                {
                    wheel.groundMaterial = groundFxManager.GetGroundMatID(wheel.physicsMaterial);
                }
            }
            else
            {
                // In the air the graphic hangs at full suspension range. wheelVelo shrinks by 0.9
                // per frame, and for rear wheels also by (1 − throttle), so full throttle zeroes
                // it. groundSpeed keeps its last grounded value.
                wheel.wheelGraphic.position = collider.transform.position + (-collider.transform.up * carSimTuneValues.suspensionRange);
                if (wheel.steerWheel)
                {
                    wheel.wheelVelo *= 0.9f;
                }
                else
                {
                    wheel.wheelVelo *= 0.9f * (1.0f - throttle);
                }

                wheel.physicsMaterial = null;
            }

            if (wheel.steerWheel)
            {
                //Align wheel rotation to steer rotation
                Vector3 wheelColliderLocalEuler = wheel.wheelGraphic.localEulerAngles;

                // Steer wheel graphics are set back to zero local rotation every frame.
                wheelColliderLocalEuler.y = 0;
                wheelColliderLocalEuler.z = 0;
                wheelColliderLocalEuler.x = 0;

                wheel.wheelGraphic.localEulerAngles = wheelColliderLocalEuler;

                //Rotate wheelcolliders
                if (wheel.tireGraphic != null)//Just in case it doesn't have a tire graphic
                {
                    // Spin angle per frame is speed divided by radius in radians, converted to
                    // degrees. Example: 20 m/s with a 0.5 radius gives 40 rad/s, about 38 degrees
                    // per frame at 60 frames per second.
                    float wheelDeltaAngle = (wheel.groundSpeed.z / wheelRadius) * Time.deltaTime * Mathf.Rad2Deg;
                    wheel.tireGraphic.Rotate(Vector3.right * wheelDeltaAngle);
                }
            }
            else
            {
                // Rear tires stop spinning while the handbrake is held.
                if (!handbrake && wheel.driveWheel && wheel.tireGraphic != null)
                {
                    float wheelDeltaAngle = (wheel.groundSpeed.z / wheelRadius) * Time.deltaTime * Mathf.Rad2Deg;
                    wheel.tireGraphic.Rotate(Vector3.right * wheelDeltaAngle);
                }
            }

            


        }
    }

    /// <summary>
    /// Picks the gear from forward speed and feeds the engine sound. Example with thresholds 10,
    /// 17.5 and 23.125: at 20 m/s two thresholds are passed, so the gear is 2. Reversing speeds
    /// stay in gear 0.
    /// </summary>
    private void UpdateGear(Vector3 relativeVelocity)
    {
        currentGear = 0;
        for (int i = 0; i < carSimTuneValues.numberOfGears - 1; i++)
        {
            if ((relativeVelocity.z) > gearSpeeds[i])
            {
                currentGear = i + 1;
            }
        }

        if (carAudio)
        {
            // RPM rises from 500 by up to 2500 over the current gear's range. At 20 m/s in gear 2
            // this gives about 500 + 0.865 × 2500 ≈ 2662.
            float rpmRaw = 500 + Mathf.Abs(relativeVelocity.z / gearSpeeds[currentGear]) * 2500;
            carAudio.rpm = rpmRaw;
            carAudio.throttle = throttle;
            // The surface sound follows only the first wheel.
            if (isAirborne)
                carAudio.SetSurface((GROUND_MATERIAL)GROUND_MATERIAL.OOB_GMAT_AIRBORNE);
            else
                carAudio.SetSurface(wheels[0].groundMaterial);
        }

    }

    /// <summary>
    /// Estimates skid from the wheels' sideways contact velocity and marks drifting for ability
    /// points.
    /// </summary>
    private void UpdateSkidding(Vector3 relativeVelocity)
    {
        bool isDrifting = false;

        currentSkidAmount = 0.0f;

        float a = relativeVelocity.normalized.z;
		// Evaluated only above 5 m/s, and only when the velocity points more than about 18 degrees
		// away from the nose (forward share below 0.95). Otherwise skid stays 0.
		if( a < 0.95f && relativeVelocity.sqrMagnitude > 25.0f )
		{
            for (int i = 0; i < wheels.Length; ++i)
            {
                float wheelSkid = Mathf.Abs(wheels[i].groundSpeed.normalized.x);//For some reason, this only works on x

                if (currentSkidAmount < wheelSkid)//Use the most skiddy wheel
                {
                    currentSkidAmount = wheelSkid;
                }
            }
        }

        if (carAudio)
        {
            float normalizedSkid = currentSkidAmount;

            if (normalizedSkid > 1.0f)
            {
                normalizedSkid = 1.0f;
            }

            // Drifting needs a clamped skid above 0.7. It is only evaluated when car audio exists,
            // so a car without audio never reports drifting.
            if (normalizedSkid > 0.7f)
            {
                isDrifting = true;
            }

            carAudio.normalizedSkid = normalizedSkid;
        }

        if (Racer)
        {
            Racer.playerGameData.abilityPoints.isDrifting = isDrifting;
        }
    }

    /// <summary>
    /// Applies velocity-dependent drag after the race start. The force is scaled by mass and
    /// deltaTime and added as a plain force.
    /// </summary>
    private void UpdateDrag(Vector3 relativeVelocity)
    {
        if (Racer == null)
            return;

        if (Racer.raceStarted == false)
            return;

        float speed = relativeVelocity.magnitude;
        Vector3 velocity = rigidbody.velocity;

        //Drag
        if (isAirborne)
        {
            // In the air, drag opposes motion with a size of speed squared. The horizontal parts
            // use dragMultiplier.z × 0.15, and the vertical part applies only above 20 m/s.
            Vector3 dragBase = -Vector3.Normalize(velocity) * speed * speed;

            Vector3 drag;
            drag = new Vector3();
            drag.x = dragBase.x * carSimTuneValues.dragMultiplier.z * 0.15f;
            drag.z = dragBase.z * carSimTuneValues.dragMultiplier.z * 0.15f;

            if (speed < 20.0f)
            {
                drag.y = 0.0f;
            }
            else
            {
                drag.y = dragBase.y * carSimTuneValues.dragMultiplier.y;
            }

            rigidbody.AddForce(drag * rigidbody.mass * Time.deltaTime);
        }
        else
        {
            // On the ground, each local axis gets −v·|v| scaled by the matching dragMultiplier
            // component.
            Vector3 direction = new Vector3(-relativeVelocity.x * Mathf.Abs(relativeVelocity.x), -relativeVelocity.y * Mathf.Abs(relativeVelocity.y), -relativeVelocity.z * Mathf.Abs(relativeVelocity.z));

            Vector3 drag = Vector3.Scale(carSimTuneValues.dragMultiplier, direction);

            // A lowered dragMultiplier.x means handbrake drift or its recovery. Lateral drag is
            // divided by speed / (topSpeed / 2), so at topSpeed 50 and 50 m/s it is halved.
            // Forward drag is raised by up to 2× as the velocity lines up with the nose, and a
            // term proportional to velocity times the speed fraction is added.
            if(initialDragMultiplierX > carSimTuneValues.dragMultiplier.x)
            {
                drag.x /= speed / (carSimTuneValues.topSpeed / (1.0f + 2.0f * handbrakeXDragFactor));
                drag.z *= 1.0f + Mathf.Abs(Vector3.Dot(rigidbody.velocity.normalized, transform.forward));

                drag += rigidbody.velocity * Mathf.Clamp01(rigidbody.velocity.magnitude / carSimTuneValues.topSpeed);
            }
            else if (speed > 0.1f)
            {
                // Normal driving multiplies lateral drag by topSpeed / speed, so it grows as the
                // car slows; at topSpeed 50 and 25 m/s it doubles. Speeds of 0.1 or less skip
                // this.
                drag.x *= carSimTuneValues.topSpeed / speed;
            }

            // Below 5 m/s of sideways speed without the handbrake, lateral drag becomes linear in
            // the sideways speed.
            if (Mathf.Abs(relativeVelocity.x) < 5.0f && !handbrake)
                drag.x = -relativeVelocity.x * carSimTuneValues.dragMultiplier.x;

            rigidbody.AddForce(transform.TransformDirection(drag) * rigidbody.mass * Time.deltaTime);
        }
    }

    /// <summary>
    /// Sets wheel grip on each physics step and manages suspension travel around long jumps.
    /// </summary>
    private void UpdateFriction(Vector3 relativeVelocity)
    {
        float v = relativeVelocity.x * relativeVelocity.x;
        if (relativeVelocity.z < 6.0f && v < 144.0f)
        {
            wfc.extremumValue = Mathf.Clamp((144.0f - v) * 40.0f, 256.0f, 20000.0f);
            wfc.asymptoteValue = Mathf.Clamp((144.0f - v) * 20.0f, 128.0f, 10000.0f);
        }
        else
        {
            wfc.extremumValue = extremumValue;
            wfc.asymptoteValue = asymptoteValue;
        }

        // These assignments decide the curve values, so every wheel receives the public
        // extremumValue and asymptoteValue in both directions.
        wfc.extremumValue = extremumValue;
        wfc.asymptoteValue = asymptoteValue;

        foreach (Wheel w in wheels)
        {
            if (w != null)
            {
                w.collider.sidewaysFriction = wfc;
                w.collider.forwardFriction = wfc;

                // With some but not all four wheels down, the grounded wheels on the side the car
                // slides towards (negative local x is left) get the slippy sideways curve.
                if (w.collider.isGrounded && wheelsOnGround != 4)
                {
                    if (relativeVelocity.x < 0.0f)//left
                    {
                        if (w.leftWheel == true)//left wheel
                        {
                            w.collider.sidewaysFriction = wfcAntiRollSlippy;
                        }
                    }
                    else//right
                    {
                        if (w.leftWheel == false)//right wheel
                        {
                            w.collider.sidewaysFriction = wfcAntiRollSlippy;
                        }
                    }
                }

                // Once inAirTimer passes 1 (see its field), suspension travel drops to 0.5, and
                // the restore waits 0.1 s after landing.
                if (w.collider.isGrounded == false)
                {
                    inAirTimer += Time.deltaTime;
                    if (inAirTimer > 1.0f)
                    {
                        w.collider.suspensionDistance = 0.5f;
                        bwaitToreturn = true;
                        waitTimer = 0.0f;
                    }
                }
                else
                {
                    inAirTimer = 0.0f;

                    if (bwaitToreturn == true)
                    {
                        waitTimer += Time.deltaTime;
                        if (waitTimer > 0.1f)
                        {
                            bwaitToreturn = false;
                        }
                    }
                    else
                    {
                        // Normal travel comes back only when no shortened-suspension wait is
                        // pending.
                        w.collider.suspensionDistance = carSimTuneValues.suspensionRange;
                    }
                }

            }
        }
    }

    /// <summary>
    /// Updates currentEnginePower from throttle and gear. Power is zero before the start, decays in
    /// the air or without throttle, grows along a curve while accelerating and falls while braking.
    /// It is then clamped into the current gear's band.
    /// </summary>
    private void CalculateEnginePower(Vector3 relativeVelocity)
    {
        if (Racer == null)
            return;

        if (Racer.raceStarted == false)
        {
            currentEnginePower = 0.0f;
            return;
        }

        int minimumGear = 1;

        // During a start boost (the local timer, or a remote racer's synced flag), exhaust flames
        // and tire tracks run and the floor gear becomes 3.
        if (Racer.raceStartBoostTime > 0.0f || (IsRemote() && Racer.reliableSyncData.raceStartBoosting))
        {
            if (m_racerFx)
            {
                m_racerFx.SetExhaustFire(1.0f);

                m_racerFx.MakeTireTracks(0.5f);
            }

            Racer.raceStartBoostTime -= Time.deltaTime;
            minimumGear = 3;
        }
        else if (m_racerFx)
        {
            m_racerFx.SetExhaustFire(0.0f);
        }

        // Accelerating means pressing forward, or pressing in the direction already travelled.
        // Mathf.Sign(0) is 1, so at a standstill only positive throttle counts.
        bool accelerationInput = throttle > 0.0f || HaveTheSameSign(relativeVelocity.z, throttle);

        //we've lost all power, no point doing anything except exiting
        if (Mathf.Abs(throttle) < 0.00001f || isAirborne == true)//Bail
        {
            // Example: power 150 with deltaTime 0.02 loses 4 and drops to 146. The result is kept
            // between 0 and 200.
            currentEnginePower = Mathf.Clamp(currentEnginePower - (Time.deltaTime * 200.0f), 0.0f, 200.0f);
            return;
        }

        //Create power along the engine curve
        if (accelerationInput == true)
        {
            // Power as a share of half the top gear bound. EvaluateNormPower turns it into a
            // growth rate of 10 at zero power, 1 at half the top bound and 0.1 at the top bound.
            // Example: a quarter of the top bound gives 5.5, so power gains 200 × 5.5 = 1100 per
            // second.
            float normPower = currentEnginePower / engineForceValues[engineForceValues.Length - 1] * 2.0f;

            currentEnginePower += (Time.deltaTime * 200.0f) * EvaluateNormPower(normPower);
        }
        else
        {
            // Braking drains power at 300 per second down to zero and skips the clamp.
            currentEnginePower -= Time.deltaTime * 300.0f;
            currentEnginePower = Mathf.Max(0.0f, currentEnginePower);
            return;
        }

        //clamp the engine power to the eng curve
        if (currentGear == 0 && throttle <= 0.0f)
        {
            // Reversing in gear 0, with negative throttle that matches the direction of travel,
            // keeps power between bounds minimumGear − 1 and minimumGear, normally the first two.
            if (throttle != 0.0f && accelerationInput == true)
            {
                if (isAirborne == false)
                {
                    currentEnginePower = Mathf.Clamp(currentEnginePower, engineForceValues[minimumGear - 1], engineForceValues[minimumGear]);
                }
                else
                {
                    currentEnginePower = Mathf.Clamp(currentEnginePower, 0.0f, engineForceValues[0]);
                }
            }
        }
        else
        {
            // The gear is raised to the floor gear before clamping. With a floor of 1, a forward
            // start in gear 0 is clamped to the first two bounds, so power jumps to at least the
            // first bound. During a boost the band runs from bound 2 to bound 3.
            int gear = currentGear;
            if (currentGear < minimumGear && throttle != 0.0f)
            {
                gear = minimumGear;
            }

            if (accelerationInput == true)
            {
                if (isAirborne == false)
                {
                    currentEnginePower = Mathf.Clamp(currentEnginePower, engineForceValues[gear - 1], engineForceValues[gear]);
                }
                else
                {
                    currentEnginePower = Mathf.Clamp(currentEnginePower, engineForceValues[currentGear - 1], engineForceValues[currentGear]);
                }
            }
        }
    }

    /// <summary>
    /// Recounts grounded wheels and drive and steer ability on each step. OnCollisionEnter also
    /// calls it right after handling a contact.
    /// </summary>
    private void CalculateAirborne()
    {
        canDrive = false;
        canSteer = false;
        wheelsOnGround = 0;

        foreach (Wheel w in wheels)
        {
            if (w != null)
            {
                if (w.collider.isGrounded == true)
                {
                    if (w.steerWheel == true)
                    {
                        wheelsOnGround++;
                        canSteer = true;
                    }
                    if (w.driveWheel == true)
                    {
                        wheelsOnGround++;
                        canDrive = true;
                    }
                }
            }
        }

        if (Racer && Racer.playerGameData)
        {
            Racer.playerGameData.abilityPoints.isAirborne = isAirborne;
        }
    }

    /// <summary>
    /// Turns currentEnginePower and braking into a forward force on the ground, scaled by mass and
    /// deltaTime.
    /// </summary>
    private void ApplyThrottle(bool canDrive, Vector3 relativeVelocity)
    {
        if (isAirborne)
        {
            return;
        }

        if (canDrive == true)//at least one drive wheel
        {
            float engineForce = 0.0f;
            float brakePower = 0.0f;

            if (Mathf.Abs(throttle) > 0.00001f)
            {
                // Throttle in the direction of travel gives engine drive, or, with the handbrake
                // held, a force opposing the forward speed.
                if (HaveTheSameSign(relativeVelocity.z, throttle))
                {
                    if (handbrake == false)
                    {
                        engineForce = Mathf.Sign(throttle) * currentEnginePower * rigidbody.mass;
                    }
                    else
                    {
                        engineForce = -relativeVelocity.z * rigidbody.mass;
                    }
                }
                else//oppsite input direction
                {
                    // Throttle against the direction of travel gives a braking force in the
                    // throttle's direction, and pressing forward while rolling back also adds
                    // engine drive. Reversing from a standstill goes through here, because
                    // negative throttle never matches Sign(0).
                    if (handbrake == false)
                    {
                        brakePower = Mathf.Sign(throttle) * carSimTuneValues.brakePower * rigidbody.mass;

                        //allowing cars to keep accelerating if accelerator and brake are at the same time
                        if (throttle > 0.0f)
                        {
                            engineForce = currentEnginePower * rigidbody.mass;
                        }
                    }
                    else
                    {
                        engineForce = -relativeVelocity.z * rigidbody.mass;
                    }

                }

            }
            else if (Mathf.Abs(relativeVelocity.z) > 0.00001f)
            {
                // With no throttle, idle braking is proportional to forward speed.
                brakePower = -relativeVelocity.z * 0.1f * carSimTuneValues.idleBrakePower * rigidbody.mass;
            }

            // Example: mass 1200, power 100 and deltaTime 0.02 give 2400.
            float f = Time.deltaTime * (engineForce + brakePower) + 0.0f;

            //Check for restart count down before doing it
            if (Racer == null)
                return;

            if (Racer.raceStarted == false)
                return;
            
			// Forces of 1 or less are skipped.
			if( Mathf.Abs( f ) > 1.0f )	// avoid infinitesimal forces
			{
				rigidbody.AddForce( transform.forward * f );
			}
        }
    }

    /// <summary>
    /// Local steering rotates the transform directly rather than applying torque, so this method
    /// leaves velocity unchanged and drag and friction turn it afterwards. Remote cars are not
    /// steered here.
    /// </summary>
    private void ApplySteering(bool canSteer, Vector3 relativeVelocity)
    {
        if (IsRemote())
        {
            return;
        }

        if (canSteer && Mathf.Abs(steer) > float.Epsilon)
        {
            // Turning radius is 3 / cos(steer × 30°), so full lock gives about 3.46 m.
            float r = 3 / Mathf.Sin((90 - steer * 30.0f) * Mathf.Deg2Rad);
            float turnSpeed = EvaluateSpeedToTurn(rigidbody.velocity.magnitude);
            // Yaw rate is forward speed over the radius, capped at a tenth of EvaluateSpeedToTurn.
            // Example: 20 m/s at full lock gives 5.77 rad/s, capped to 1 rad/s, which is about
            // 1.15 degrees per 0.02 s step.
            float localVelo = Mathf.Clamp(relativeVelocity.z / r, -turnSpeed / 10f, turnSpeed / 10f);
            float yaw = localVelo * Mathf.Rad2Deg * Time.deltaTime * steer;

            if (Mathf.Abs(yaw) > 0.01f)
            {
                float dir = Mathf.Sign(steer);

                Vector3 offset = new Vector3(0, 0, WheelBase * 0.5f);

                // Rotates about a point r to the side, measured from half a wheelbase ahead, then
                // shifts back.
                transform.Translate(offset, Space.Self);//Apply the offset
                transform.RotateAround(transform.position + transform.right * r * dir, transform.up, yaw);
                transform.Translate(-offset, Space.Self);
            }

            Quaternion rot = Quaternion.AngleAxis(steer * 30.0f, Vector3.up);

            Debug.DrawLine(transform.position, transform.position + rot * (4 * rigidbody.transform.forward), Color.red);

            //Now do the drifting friction part
            //Determine "skidding" by calculating the resultant angle btwn car velocity and car.fwd
            if (initialDragMultiplierX > carSimTuneValues.dragMultiplier.x)
            {
                float dir = Mathf.Sign(steer);

                if (steer == 0.0f)
                {
                    if (rigidbody.angularVelocity.y < 1.0f)
                        dir = UnityEngine.Random.Range(-1.0f, 1.0f);
                    else
                        dir = rigidbody.angularVelocity.y;
                }
                
                // While drift drag is active, the car also turns around the midpoint of its first
                // two front wheels by speed × (1 − speed / topSpeed) × 2 degrees per second. At
                // topSpeed 50 and 25 m/s that is 25 degrees per second.
                Vector3 centroidOfFronWheels = 0.5f * (frontWheels[0].localPosition + frontWheels[1].localPosition);
                transform.RotateAround(transform.TransformPoint(centroidOfFronWheels), transform.up, rigidbody.velocity.magnitude * Mathf.Clamp01(1.0f - rigidbody.velocity.magnitude / carSimTuneValues.topSpeed) * dir * Time.deltaTime * 2.0f);
            }
        }
    }

    /// <summary>
    /// After the finish, once the random delay has passed, eases the car to a stop. A throttle of
    /// −0.05 while rolling forward above 1 m/s takes the braking path in ApplyThrottle; otherwise
    /// throttle is zero.
    /// </summary>
    void UpdateSkidToStop()
    {
        if (waitToSkidCountDown < 0.0f)
        {
            if (Vector3.Dot(rigidbody.velocity, this.gameObject.transform.forward) > 0.0f)
            {
                if (rigidbody.velocity.sqrMagnitude > 1.0f)
                {
                    throttle = -0.05f;
                }
                else
                {
                    throttle = 0.0f;
                }
            }
            else
            {
                throttle = 0.0f;
            }

        }
        else
        {
            waitToSkidCountDown -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Latches the handbrake on the press and releases it on the release. It also drives the brake
    /// lights from negative throttle.
    /// </summary>
    private void UpdateHandbrake()
    {
        if (handbrakeInput)
        {
            if (!handbrake)
            {
                handbrake = true;
                handbrakeTime = Time.time;
                // UpdateDrag and ApplySteering detect the drift by comparing this lowered value
                // with initialDragMultiplierX.
                carSimTuneValues.dragMultiplier.x = initialDragMultiplierX * handbrakeXDragFactor;
            }
        }
        else if (handbrake)
        {
            handbrake = false;
            // Recovery takes as long as the handbrake was held, capped at 5 s.
            StartCoroutine(StopHandbraking(Mathf.Min(5.0f, Time.time - handbrakeTime)));
        }
        if ( carlightingScript )
		{
			if( throttle < 0.0f )
			{
				carlightingScript.SetBrake( true );
			}
			else
			{
				carlightingScript.SetBrake( false );
			}
		}
    }

    /// <summary>
    /// Restores lateral drag linearly over the given seconds, one increment per physics step, and
    /// leaves the loop early if the handbrake is pulled again. Example: held for 2 s with a
    /// baseline of 10 gives a difference of 5, so drag rises by 2.5 per second.
    /// </summary>
    private IEnumerator StopHandbraking(float seconds)
    {
        // Zero seconds means the press and release happened in the same frame, so drag is restored
        // at once.
        if (seconds == 0.0f)
        {
            carSimTuneValues.dragMultiplier.x = initialDragMultiplierX;
            handbrakeTimer = 0.0f;
            yield break;
        }

        float diff = initialDragMultiplierX - carSimTuneValues.dragMultiplier.x;
        handbrakeTimer = 1.0f;
        while (carSimTuneValues.dragMultiplier.x < initialDragMultiplierX && !handbrake)
        {
            carSimTuneValues.dragMultiplier.x += diff * (Time.deltaTime / seconds);
            handbrakeTimer -= (Time.deltaTime / seconds);
            yield return new WaitForFixedUpdate ();
        }
        carSimTuneValues.dragMultiplier.x = initialDragMultiplierX;
        handbrakeTimer = 0.0f;
    }

    /// <summary>
    /// Holds a slow car still. Below 1 m/s with all four wheels down, velocity is zeroed when
    /// throttle is within ±0.1 or when input is locked. The disable flag spares a single step only.
    /// </summary>
    private void EngageAutoHandbrake()
    {
        if (Racer != null)
        {
            if (((throttle < 0.1f && throttle > -0.1f) &&
                wheelsOnGround == 4 &&
                rigidbody.velocity.sqrMagnitude < 1.0f &&
				!disableAutoHandbrakeThisFrame) ||
                (((Racer.inputNotAllowed == true) && (rigidbody.velocity.sqrMagnitude < 1.0f) && (wheelsOnGround == 4))))
            {
                rigidbody.velocity = Vector3.zero;
            }
			disableAutoHandbrakeThisFrame = false;
        }
    }

    /// <summary>
    /// Caps upward speed at 10 m/s during the car impact window.
    /// </summary>
    void UpdateRemoteVehicleImpact()
    {
        if (remoteVehicleImpactTimer > 0.0f)
        {
            if (rigidbody.velocity.y > 10.0f)
            {
				print( "[" + GetOwnerName() + "] yvel = " + rigidbody.velocity.y + " after recently colliding with a car, clamping it" );
				var velocity = rigidbody.velocity;
				velocity.y = 10.0f;
				rigidbody.velocity = velocity;
            }
        }
    }

    /// <summary>
    /// Automatic levelling in the air when no trick input is active. It cancels pitch, applies a
    /// roll-righting impulse and turns the heading towards the direction of travel.
    /// </summary>
    private void LevelOutAirControls(Vector3 relativeVelocity)
    {
        Vector3 normalizedRelativeVel = (relativeVelocity.normalized);
        Vector3 localAngularVel = transform.InverseTransformDirection(rigidbody.angularVelocity);


        // Pitch correction while moving forward without much vertical motion, with the angle
        // mapped into −180..180. Example: nose 20 degrees down and no pitch rate gives a velocity
        // change of −0.1 rad/s.
        if (normalizedRelativeVel.z > 0.0f && Mathf.Abs(normalizedRelativeVel.y) < 0.5f)
        {
            racer.playerGameData.abilityPoints.isFlipping = false;
            float carXAngle = transform.eulerAngles.x;
            if (carXAngle > 180.0f)
            {
                carXAngle = carXAngle - 360.0f;
            }
            Vector3 rollVector = new Vector3(((-carXAngle * 0.005f) - (localAngularVel.x * 0.3f)), 0, 0);
            rigidbody.AddRelativeTorque(rollVector, ForceMode.VelocityChange);
        }

        Vector3 forceOffsetPoint = new Vector3(2.0f, 0.0f, 0.0f);
        forceOffsetPoint = transform.TransformPoint(forceOffsetPoint);//Convert to world space

        // Roll righting applies only while the roll rate is under 1 rad/s. It is an impulse 2 m to
        // the right, proportional to how far the right side is tilted, and flipped when upside
        // down.
        if (Mathf.Abs(rigidbody.angularVelocity.z) < 1.0f)
        {
            float rollCoeff = (transform.right.y * Mathf.Sign(transform.up.y));

            Vector3 force = new Vector3(0f, -rollCoeff * (carSimTuneValues.rollForce * 2.0f), 0.0f);
            rigidbody.AddForceAtPosition(transform.TransformDirection(force), forceOffsetPoint, ForceMode.Impulse);
        }

        // The yaw target is twice the sideways share of velocity, and 30% of the gap is corrected
        // per step.
        if (normalizedRelativeVel.z > 0.0f && Mathf.Abs(normalizedRelativeVel.x) < 0.5f)
        {
            racer.playerGameData.abilityPoints.isSpinning = false;
            float desiredAngularVel = normalizedRelativeVel.x * 2.0f;

            Vector3 rollVector = new Vector3(0, (desiredAngularVel - localAngularVel.y) * 0.3f, 0);
            rigidbody.AddRelativeTorque(rollVector, ForceMode.VelocityChange);

        }

    }


	/// <summary>
	/// Air trick controller. Barrel rolls come from a steering double tap or a trigger, spins from
	/// steering and flips from throttle; each is registered with the combo system and completed by
	/// a geometric check. With no active input the car levels itself.
	/// </summary>
	private void ApplyInAirControls(Vector3 relativeVelocity)
	{
		isPerformingInAirControls = false;
		if (Racer == null)
			return;
	
		// Grounded, blocked, just hit or before the start: the trick latches, roll state, tap
		// counter and ability flags are cleared, and combo markers are cleared on landing.
		if (Racer.raceStarted == false || isCollidingWithBody || 
					isCollidingWithRoof ||
					isAirborne == false || 
					justBeenHit)
		{
			inAirSpinButtonReleased = false;
			inAirFlipButtonReleased = false;
			
			barrelRollActive = 0;
			forceBarrelrollLeft = false;
			forceBarrelrollRight = false;
			ignoreCameraDirectionBias = false;

			
			racer.playerGameData.abilityPoints.isRolling = false;
			racer.playerGameData.abilityPoints.isAirborne = false;

            racer.playerGameData.abilityPoints.isFlipping = false;
            racer.playerGameData.abilityPoints.isSpinning = false;

            lastSteerCount = 0;
            steerCountTimeStamp = 0.0f;
            
            carAudio.StopAirTrickSound();

            if(racer.airborneState == Racer.AIRBORNE_STATE.LANDED)
                racer.comboSystem.ClearComboMarkers();


			return;
	
		}

        if (barrelRollActive == 0 || barrelRollActive == 3)
        {
            //is the inital button request timed out?
            if (lastSteerCount != 0 && Time.time - steerCountTimeStamp > 0.5f)
            {
                // A lone tap expires if no second tap follows within 0.5 s.
                lastSteerCount = 0;
                steerCountTimeStamp = 0.0f;
            }

            // have we steered back to neutral?
            if (steerRaw <= 0.1f && steerRaw >= -0.1f)
            {
                allowBarrelRoll = true;
            }

            //did we old steer right then steer right with this update?
            if (steerRaw > 0.1f && allowBarrelRoll == true)
            {
                // Each push past ±0.1 after passing neutral counts as one tap. Right adds and left
                // subtracts, so a right tap followed by a left one cancels out.
                lastSteerCount++;
                allowBarrelRoll = false;
                steerCountTimeStamp = Time.time;
            }

            //did we hold steer left preivously and then steer left again with this update?
            else if (steerRaw < -0.1 && allowBarrelRoll == true)
            {
                lastSteerCount--;
                allowBarrelRoll = false;
                steerCountTimeStamp = Time.time;
            }

            //did we get two presses in a row of steering right or steering left
            if (lastSteerCount == 2)
            {
                // Two taps in the same direction start a roll that way.
                barrelRollActive = 1;
                lastSteerCount = 0;
                steerCountTimeStamp = 0.0f;
            }
            else if (lastSteerCount == -2)
            {
                barrelRollActive = -1;
                lastSteerCount = 0;
                steerCountTimeStamp = 0;
            }

            //did we fire a roll from a trigger volume?
            if (forceBarrelrollLeft == true)
            {
                // Trigger requests override the tap result.
                barrelRollActive = -1;
            }
            else if (forceBarrelrollRight == true)
            {
                barrelRollActive = 1;
            }
        }

        Vector3 localAngularVel = transform.InverseTransformDirection(rigidbody.angularVelocity);
        Vector3 forceOffsetPoint = new Vector3(2.0f, 0.0f, 0.0f);
        forceOffsetPoint = transform.TransformPoint(forceOffsetPoint);//Convert to world space

        if (barrelRollActive != 0)
        {
            Vector3 rollVector = new Vector3(0.0f, 0.0f, 0.0f);

            float rollDirection = barrelRollActive > 0 ? 1.0f : -1.0f;

            if (barrelRollActive == 1 || barrelRollActive == -1)
            {
                // Roll push of 0.2 × rollForce while the roll rate is under 8 rad/s. The state
                // doubles once the car's up vector points below horizontal, which is also when the
                // trick is registered.
                if (Mathf.Abs(localAngularVel.z) < 8.0f)
                {
                    rollVector.z = 0.2f * rollDirection;
                }

                if ((rigidbody.rotation * Vector3.up).y < 0.0f)
                {
                    barrelRollActive *= 2;
                    if(racer.playerGameData.abilityPoints.isRolling == false)
                    {
                        racer.playerGameData.abilityPoints.isRolling = true;
                        racer.comboSystem.CreateTrick(AirCombo.TRICK_TYPE.Roll, (int)racer.playerGameData.abilityPoints.trickRollPoints, racer);
                        carAudio.PlayAirTrickSound(true);

                    }
                }

                // The roll value is applied as opposite sideways forces above and below the
                // centre, a couple that rolls the car about its length.
                rollVector = new Vector3(rollVector.z, 0, 0);
                Vector3 topforceOffsetPoint = new Vector3(0.0f, 0.75f, 0.50f);
                Vector3 topforceOffsetPointWorld = transform.TransformPoint(topforceOffsetPoint);//Convert to world space

                rigidbody.AddForceAtPosition(transform.TransformDirection(rollVector * carSimTuneValues.rollForce), topforceOffsetPointWorld, ForceMode.Impulse);

                Vector3 bottomforceOffsetPoint = new Vector3(0.0f, -1.25f, 0.50f);
                Vector3 bottomforceOffsetPointWorld = transform.TransformPoint(bottomforceOffsetPoint);//Convert to world space

                rigidbody.AddForceAtPosition(transform.TransformDirection(-rollVector * carSimTuneValues.rollForce), bottomforceOffsetPointWorld, ForceMode.Impulse);

            }
            else
            {
                // After inversion (states ±2) and in state 3, righting starts once the world x–y
                // direction of the up vector is within about 37 degrees of vertical (y above 0.8).
                // The trick completes at that moment and the state becomes 3.
                Vector3 dot = rigidbody.rotation * Vector3.up;
                dot.z = 0.0f;
                dot.Normalize();
                
                if (dot.y > 0.8f)//Only spin back in within 30 degrees or so of upright- prevents it eating up too much control in the opposite direction.
                {
                    float desiredAngularVel = (-3.0f) * transform.right.y * Mathf.Sign(transform.up.y);

                    rollVector.z = (desiredAngularVel - localAngularVel.z) * 0.3f;
                    rigidbody.AddRelativeTorque(rollVector, ForceMode.VelocityChange);

                    if (racer.playerGameData.abilityPoints.isRolling == true)
                    {
                        racer.playerGameData.abilityPoints.isRolling = false;

                        racer.comboSystem.CompleteTrick(AirCombo.TRICK_TYPE.Roll);
                        carAudio.StopAirTrickSound();
                        lastSteerCount = 0;
                    }
                    
                    barrelRollActive = 3;
                    forceBarrelrollLeft = false;
                    forceBarrelrollRight = false;
                }
            }
        }
        else
        {
            // With no roll active, a gentle righting force applies while the roll rate is under 1
            // rad/s.
            if (Mathf.Abs(rigidbody.angularVelocity.z) < 1.0f)
            {
                float rollCoeff = (transform.right.y * Mathf.Sign(transform.up.y));

                Vector3 force = new Vector3(0f, -rollCoeff * (carSimTuneValues.rollForce * 2.0f), 0.0f);
                rigidbody.AddForceAtPosition(transform.TransformDirection(force), forceOffsetPoint, ForceMode.Force);
            }
        }

        if (inAirSpinButtonReleased == true)
        {
            Vector3 normalizedRelativeVel = (relativeVelocity.normalized);
            
            // A spin is registered once the velocity points more than about 44 degrees sideways
            // from the nose (share above 0.7) while still moving forward.
            if (normalizedRelativeVel.z > 0.0f && Mathf.Abs(normalizedRelativeVel.x) > 0.7f)
            {
                if (racer.playerGameData.abilityPoints.isSpinning == false)
                {
                    racer.playerGameData.abilityPoints.isSpinning = true;
                    carAudio.PlayAirTrickSound(false);
                    racer.comboSystem.CreateTrick(AirCombo.TRICK_TYPE.Spin, (int)racer.playerGameData.abilityPoints.trickSpinPoints, racer);
                }
                isPerformingInAirControls = true;
                ignoreCameraDirectionBias = true;
            }

            if (steer > 0.1f || steer < -0.1f)
            {
                // Steering adds yaw of steer × spinTorqueForce while the yaw rate is under 3 rad/s
                // and no roll is in progress.
                if (Mathf.Abs(localAngularVel.y) < 3.0f)
                {
                    if (barrelRollActive == 0 || barrelRollActive == 3)
                    {
                         Vector3 rollVector = new Vector3(0.0f, steer * carSimTuneValues.spinTorqueForce, 0.0f);
                        rigidbody.AddRelativeTorque(rollVector, ForceMode.VelocityChange);
                    }
                }
                isPerformingInAirControls = true;
                ignoreCameraDirectionBias = true;

                // The half-way mark is a dot product between Racer.Direction and velocity of 0.4
                // to 0.6, and the spin completes once that dot product passes 0.9.
                if (isHalfwayAround == true)
                {
                    if (Vector3.Dot(racer.Direction.normalized, rigidbody.velocity.normalized) > 0.9f)
                    {
                        racer.playerGameData.abilityPoints.isSpinning = false;
                        carAudio.StopAirTrickSound();
                        racer.comboSystem.CompleteTrick(AirCombo.TRICK_TYPE.Spin);
                        isHalfwayAround = false;
                    }
                }
                else
                {
                    float velDot = Vector3.Dot(racer.Direction.normalized, rigidbody.velocity.normalized);
                    if ((velDot > 0.4f) && (velDot < 0.6f))
                    {
                        isHalfwayAround = true;
                    }
                }
            }
            else if (normalizedRelativeVel.z > 0.0f && Mathf.Abs(normalizedRelativeVel.x) < 0.5f && (isPerformingInAirControls == true))
            {
                // With steering released, the spin flag clears and yaw is steered towards the
                // direction of travel.
                racer.playerGameData.abilityPoints.isSpinning = false;

                float desiredAngularVel = normalizedRelativeVel.x * 2.0f;
                Vector3 rollVector = new Vector3(0.0f, (desiredAngularVel - localAngularVel.y) * 0.3f, 0.0f);
                rigidbody.AddRelativeTorque(rollVector, ForceMode.VelocityChange);
            }
        }
        else if (steer < 0.1f && steer > -0.1f)
        {
            inAirSpinButtonReleased = true;
        }

        // Flips are ignored while spinning or rolling.
        if (inAirFlipButtonReleased == true && !(racer.playerGameData.abilityPoints.isSpinning || racer.playerGameData.abilityPoints.isRolling))
        {
            Vector3 normalizedRelativeVel = (relativeVelocity.normalized);
            
            // A flip is registered when velocity is mostly vertical in the car's frame (share
            // above 0.9).
            if (normalizedRelativeVel.z > 0.0f && Mathf.Abs(normalizedRelativeVel.y) > 0.9f)
            {
                //have we just begun to flip?
                if (racer.playerGameData.abilityPoints.isFlipping == false)
                {
                    racer.playerGameData.abilityPoints.isFlipping = true;
                    racer.comboSystem.CreateTrick(AirCombo.TRICK_TYPE.Flip, (int)racer.playerGameData.abilityPoints.trickFlipPoints, racer);
                    carAudio.PlayAirTrickSound(false);
                }

                isPerformingInAirControls = true;
                ignoreCameraDirectionBias = true;
            }

            if (throttle > 0.1f || throttle < -0.1f)
            {
                // Throttle pushes along the car's up axis at a point 2 m ahead, only while the
                // pitch rate is under 3 rad/s. Positive throttle pushes the nose down; negative
                // throttle lifts it with 1.25× the force.
                if (Mathf.Abs(localAngularVel.x) < 3.0f)
                {
                    forceOffsetPoint = new Vector3(0.0f, 0.0f, 2.0f);
                    forceOffsetPoint = transform.TransformPoint(forceOffsetPoint);//Convert to world space

                    float flipForce;
                    if (throttle < 0.0f)//backflip
                    {
                        flipForce = carSimTuneValues.flipForce * 1.25f;
                    }
                    else
                    {
                        flipForce = carSimTuneValues.flipForce;
                    }

                    Vector3 force = new Vector3(0, -throttle * flipForce, 0.0f);
                    rigidbody.AddForceAtPosition(transform.TransformDirection(force), forceOffsetPoint, ForceMode.Force);
                }

                isPerformingInAirControls = true;
                ignoreCameraDirectionBias = true;


                // Half way is when the up vector is level (y within ±0.1), and the flip completes
                // when it points up again (y above 0.9).
                if (isHalfwayAround == true)
                {
                    if (gameObject.transform.up.y > 0.9f)
                    {
                        racer.playerGameData.abilityPoints.isFlipping = false;


                        racer.comboSystem.CompleteTrick(AirCombo.TRICK_TYPE.Flip);
                        carAudio.StopAirTrickSound();
                        isHalfwayAround = false;
                    }
                }
                else
                {
                    float upDot = gameObject.transform.up.y;
                    if ((upDot < 0.1f) && (upDot > -0.1f))
                    {
                        isHalfwayAround = true;
                    }
                }
            }
            else if (normalizedRelativeVel.z > 0.0f && Mathf.Abs(normalizedRelativeVel.y) < 0.5f && isPerformingInAirControls == true)
            {
                // With throttle released, pitch is damped back towards level.
                racer.playerGameData.abilityPoints.isFlipping = false;

                float carXAngle = transform.eulerAngles.x;
                if (carXAngle > 180.0f)
                {
                    carXAngle = carXAngle - 360.0f;
                }

                Vector3 rollVector = new Vector3(((-carXAngle * 0.005f) - (localAngularVel.x * 0.3f)), 0, 0);
                rigidbody.AddRelativeTorque(rollVector, ForceMode.VelocityChange);

            }
        }
        else if (throttle < 0.1f && throttle > -0.1f)
        {
            inAirFlipButtonReleased = true;
        }

        // Without any active trick input, the car is levelled automatically.
        if (isPerformingInAirControls == false)
        {
            //steering will auto fix the car
            LevelOutAirControls(relativeVelocity);
        }
    }

    /// <summary>
    /// Called after every launch and drop. A player with a pending free reload keeps the power-up
    /// type at level 0 and, unless a flame weapon is active, has it granted again through
    /// HitPickupBoxSynced. Everyone else loses the power-up.
    /// </summary>
    public void ClearCurrentPowerUp()
    {
            if (Racer is RacerPlayer && reloadWeapon == true)
            {
                print("got a free weapon reload! reloading " + VehicleInstance.currentPowerUp);
                VehicleInstance.nPowerUpLevel = 0;

                oobUIPowerUpPanel.SetPowerup(VehicleInstance.currentPowerUp, 1,
                    racer.playerGameData.GetMaxUpgradeLevelForPowerup(VehicleInstance.currentPowerUp),
                    AllowedToDropPowerup(VehicleInstance.currentPowerUp));

                if (isFlameThrowerSpraying == false)
                {
                    HitPickupBoxSynced((int)VehicleInstance.currentPowerUp);
                }
            }
            else
            {
                VehicleInstance.currentPowerUp = PowerUpType.OOB_POWERUPTYPE_NONE;
                VehicleInstance.nPowerUpLevel = 0;
            }
        
    }

    /// <summary>
    /// True when a point slightly ahead on the given spline lies in front of the passed object. The
    /// spline position is taken from this CarSim's racer. No spline gives false.
    /// </summary>
    private bool isFiringForward (GameObject racer, Spline splineToCheck)
    {
        if (splineToCheck != null)
        {
            Transform heroCarTransform = racer.transform;

            Vector3 heroCarForward = heroCarTransform.forward;

            float splineT = Racer.raceSplineT;
            
            // 0.02 is added to the spline parameter to look just ahead.
            splineT += 0.02f;

            Vector3 centerOfTrack = splineToCheck.GetPositionOnSpline(splineT);
            Vector3 vectorToPointOnSpline = centerOfTrack - heroCarTransform.position;

            if (Vector3.Dot(heroCarForward, vectorToPointOnSpline) > 0)
            {
                return true;
            }
            
            return false;
        }

        return false;
    }

    /// <summary>
    /// Runs the weapon side each frame: reminder messages, the railgun target reticle, and then at
    /// most one of fire, drop or ability.
    /// </summary>
    private void UpdatePowerUpFire()
    {
        oobUIMessageQueue msg = oobUIMessageQueue.GetInstance();

        if (VehicleInstance != null)
        {
            if (VehicleInstance.currentPowerUp != PowerUpType.OOB_POWERUPTYPE_NONE && msg != null)
            {

                displayFireMsgTimer += Time.deltaTime;
                if (displayFireMsgTimer > 5.0f && msg.IsQueueEmpty() && Racer.inputNotAllowed == false)
                {
                    DisplayFirePowerupMessage();
                    displayFireMsgTimer = 0.0f;
                }
            }
            else
            {
                displayFireMsgTimer = 0.0f;
            }

        }

        if (Racer != null)
        {
            if (Racer.playerGameData.abilityPoints.isAbilityReady() && msg != null)
            {
                displayAbilityMsgTimer += Time.deltaTime;
                if (displayAbilityMsgTimer > 5.0f && msg.IsQueueEmpty() && Racer.inputNotAllowed == false)
                {
                    DisplayFireAbilityMessage();
                    displayAbilityMsgTimer = 0.0f;
                }
            }
            else
            {
                displayAbilityMsgTimer = 0.0f;
            }

        }

        if (Racer != null && Racer.IsLocalPlayer())
        {
            PowerupRailgunTargeting iconTargeter = ((RacerPlayer)Racer).rgTargetIcon;

            if (iconTargeter != null)
            {
                if (VehicleInstance.currentPowerUp == PowerUpType.OOB_POWERUPTYPE_RAILGUN)
                {
                    Racer potentialTarget = ((RacerPlayer)Racer).FindRailgunTarget(VehicleInstance.nPowerUpLevel);
                    iconTargeter.Racer = potentialTarget;
                    iconTargeter.EnableTargetReticle();
                }
                else
                {
                    iconTargeter.DisableTargetReticle();
                }
            }
        }

        bool isWeaponOkToFire = true;

        // Being out of bounds blocks firing unless the car has the PhaseWeapons upgrade.
        if ((Racer != null) && Racer.playerGameData.isOutOfBounds && !Racer.VehicleInstance.GetCarConfig().Upgrade_special_PhaseWeapons)
			isWeaponOkToFire = false;

        if (fire == true && isWeaponOkToFire && isFlameThrowerSpraying == false && !gameObject.GetComponent<VehicleAnimManager>().waitToDeploy)
        {
            print("launch our power up " + VehicleInstance.currentPowerUp + " level " + VehicleInstance.nPowerUpLevel);

            if (Racer is RacerPlayer)
            {
                UnityEngine.GameObject racerUI = UnityEngine.GameObject.Find("oobUIHUD/oobUIPowerUpPanel");

                if (racerUI != null)
                {
                    oobUIPowerUpPanel uiPanel = racerUI.GetComponent<oobUIPowerUpPanel>();

                    uiPanel.ClearPowerUp();
                }
            }
            int localPowerUpLevel = VehicleInstance.nPowerUpLevel;
            // Facing backwards fires rockets and time bombs at level 0.
            if (facingWrongWay)
            {
                if (VehicleInstance.currentPowerUp == PowerUpType.OOB_POWERUPTYPE_ROCKET || VehicleInstance.currentPowerUp == PowerUpType.OOB_POWERUPTYPE_TIMEBOMB)
                {
                    localPowerUpLevel = 0;
                }
            }

            // Free reload roll; see reloadedWeaponAlready.
            if (Racer.playerGameData.playerUpgrades.freeWeaponReload || Racer.VehicleInstance.GetCarConfig().Upgrade_special_Reload)
            {
                int randomValue = UnityEngine.Random.Range(0, 100);
                if (randomValue > 50 && !reloadedWeaponAlready)
                {
                    reloadWeapon = true;
                    reloadedWeaponAlready = true;
                }
                else
                {
                    reloadedWeaponAlready = false;
                    reloadWeapon = false;
                }

            }

            switch (VehicleInstance.currentPowerUp)
            {
                case PowerUpType.OOB_POWERUPTYPE_PORTAL:
                    FirePortalBoost(VehicleInstance.nPowerUpLevel, "L_Weapon01");
                    break;
                case PowerUpType.OOB_POWERUPTYPE_ROCKET:
                    // Rockets and time bombs need RaceLogic. Without it nothing is fired and the
                    // power-up is kept.
                    if (raceLogic)
                    {
                        // Level index 2 uses the level-three weapon when more than one racer
                        // exists. A lone racer fires it as level index 1 instead, from both sides
                        // if multiple rockets are allowed.
                        if (localPowerUpLevel == 2)
                        {
                            if (raceLogic.numRacers > 1)
                            {
                                gameObject.GetComponent<VehicleWeapon>().FireLevelThreeRockets();
                            }
                            else
                            {
                                localPowerUpLevel = 1;
                                FireRocket(localPowerUpLevel, "L_Weapon02");

                                if (Racer.playerGameData.weaponUpgrades.allowMultipleRockets)
                                {
                                    FireRocket(localPowerUpLevel, "R_Weapon02");
                                }
                            }
                        }
                        else
                        {
                            FireRocket(localPowerUpLevel, "L_Weapon02");

                            if (Racer.playerGameData.weaponUpgrades.allowMultipleRockets)
                            {
                                FireRocket(localPowerUpLevel, "R_Weapon02");
                            }
                        }
                    }
                    break;
                case PowerUpType.OOB_POWERUPTYPE_TIMEBOMB:
                    if (raceLogic)
                    {
                        if (localPowerUpLevel == 2)
                        {
                            if (raceLogic.numRacers > 1)
                            {
                                gameObject.GetComponent<VehicleWeapon>().FireLevelThreeTimeBomb();
                            }
                            else
                            {
                                localPowerUpLevel = 1;
                                FireTimeBomb(localPowerUpLevel, "L_Weapon02");

                                if (Racer.playerGameData.weaponUpgrades.allowMultipleBombs)
                                {
                                    FireTimeBomb(localPowerUpLevel, "R_Weapon02");
                                }
                            }
                        }
                        else
                        {
                            FireTimeBomb(localPowerUpLevel, "L_Weapon02");

                            if (Racer.playerGameData.weaponUpgrades.allowMultipleBombs)
                            {
                                FireTimeBomb(localPowerUpLevel, "R_Weapon02");
                            }
                        }
                    }
                    break;
                case PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER:
                    FireFlameTracks(localPowerUpLevel);
                    break;
                case PowerUpType.OOB_POWERUPTYPE_RAILGUN:
                    FireRailGun(localPowerUpLevel, "L_Weapon01");

                    if (Racer.playerGameData.weaponUpgrades.allowMultipleRail)
                    {
                        FireRailGun(localPowerUpLevel, "R_Weapon01");
                    }

                    break;
                case PowerUpType.OOB_POWERUPTYPE_DISSIPATOR:
                    FireDissipator(localPowerUpLevel);
                    break;
                // With no power-up, the message is shown and the method stops.
                case PowerUpType.OOB_POWERUPTYPE_NONE:
                    DisplayPowerupNotReadyMessage();
                    return;
                default:
                    break;
            }

        }
        else if (drop == true && AllowedToDropPowerup(VehicleInstance.currentPowerUp) && !Racer.playerGameData.isOutOfBounds && isFlameThrowerSpraying == false && !gameObject.GetComponent<VehicleAnimManager>().waitToDeploy)
        {
            // Dropping needs the drop upgrade for this power-up type, the car not being out of
            // bounds, no active flame and no pending deploy.
            print("drop a valid power up if we have one");

            if (Racer.playerGameData.playerUpgrades.freeWeaponReload || Racer.VehicleInstance.GetCarConfig().Upgrade_special_Reload)
            {
                int randomValue = UnityEngine.Random.Range(0, 100);
                if (randomValue > 50 && !reloadedWeaponAlready)
                {
                    reloadWeapon = true;
                    reloadedWeaponAlready = true;
                }
                else
                {
                    reloadedWeaponAlready = false;
                    reloadWeapon = false;
                }

            }

            DropSyncedPowerUp(VehicleInstance.currentPowerUp);
        }
        else if (fireAbility)
        {
            // The ability fires only when charged and not already out of bounds; otherwise a
            // not-ready message is shown.
            if (Racer.playerGameData && Racer.playerGameData.abilityPoints.isAbilityReady() && !Racer.playerGameData.isOutOfBounds)
            {
                TurnOnOutOfBoundsSynced();

                Racer.playerGameData.abilityPoints.firedAbility();
            }
            else
            {
                DisplayOutOfBoundsNotReadyMessage();
            }
        }
    }

    /// <summary>
    /// Maps each power-up type to its drop upgrade. No power-up and unknown types cannot be
    /// dropped.
    /// </summary>
    public bool AllowedToDropPowerup(PowerUpType powerUp)
    {
        switch (powerUp) {
            case PowerUpType.OOB_POWERUPTYPE_NONE:
                return false;
            case PowerUpType.OOB_POWERUPTYPE_PORTAL:
                return Racer.playerGameData.weaponUpgrades.allowDropPortal;
            case PowerUpType.OOB_POWERUPTYPE_ROCKET:
                return Racer.playerGameData.weaponUpgrades.allowDropRocket;
		case PowerUpType.OOB_POWERUPTYPE_TIMEBOMB:
                return Racer.playerGameData.weaponUpgrades.allowDropTimeBomb;
            case PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER:
                return Racer.playerGameData.weaponUpgrades.allowDropFlameThrower;
            case PowerUpType.OOB_POWERUPTYPE_RAILGUN:
                return Racer.playerGameData.weaponUpgrades.allowDropRailgun;
            case PowerUpType.OOB_POWERUPTYPE_DISSIPATOR:
                return Racer.playerGameData.weaponUpgrades.allowDropDissipator;
            default:
                return false;

        }
    }

    /// <summary>
    /// Owner side of a warp shot. With a network connection it allocates a view id and tells the
    /// other peers first, then spawns locally with the same id. Offline, the id stays unassigned.
    /// </summary>
    protected void FirePortalBoost(int powerupLevel, string attachName)
    {
        NetworkViewID viewId = NetworkViewID.unassigned;
        if (ShouldSync())
        {
            viewId = Network.AllocateViewID();
            networkView.RPC("SpawnPortalBoost", RPCMode.Others, powerupLevel, attachName, viewId);
        }
        SpawnPortalBoost(powerupLevel, attachName, viewId);
    }

    /// <summary>
    /// Unlike the other Fire methods, the rocket is spawned locally first and the RPC goes out only
    /// if that succeeded, so peers never get a rocket the owner failed to create.
    /// </summary>
    protected void FireRocket(int powerupLevel, string attachmentName)
    {
        NetworkViewID viewId = NetworkViewID.unassigned;
        if (ShouldSync())
        {
            viewId = Network.AllocateViewID();
        }

        bool setupSuccessful = SpawnRocket(powerupLevel, attachmentName, viewId);

        if (ShouldSync() && setupSuccessful)
        {
            this.networkView.RPC("SpawnRocket", RPCMode.Others, powerupLevel, attachmentName, viewId);
        }
    }

    protected void FireTimeBomb(int powerupLevel, string attachmentName)
    {
        NetworkViewID viewId = NetworkViewID.unassigned;
        if (ShouldSync())
        {
            viewId = Network.AllocateViewID();
            networkView.RPC("SpawnTimeBomb", RPCMode.Others, powerupLevel, attachmentName, viewId);
        }
        SpawnTimeBomb(powerupLevel, attachmentName, viewId);
    }

    /// <summary>
    /// Owner side of the flamethrower, following the same pattern as the warp shot.
    /// </summary>
    protected void FireFlameThrower(int powerupLevel)
    {
        NetworkViewID viewId = NetworkViewID.unassigned;
        if (ShouldSync())
        {
            viewId = Network.AllocateViewID();
            networkView.RPC("SpawnFlameThrower", RPCMode.Others, powerupLevel, viewId);
        }
        SpawnFlameThrower(powerupLevel, viewId);
    }

    /// <summary>
    /// No view id is allocated; each peer spawns the flame tracks through its own SpawnFlameTracks
    /// call.
    /// </summary>
    protected void FireFlameTracks(int powerupLevel)
    {
        NetworkViewID viewId = NetworkViewID.unassigned;
        if (ShouldSync())
        {
            networkView.RPC("SpawnFlameTracks", RPCMode.Others, powerupLevel, viewId);
        }
        SpawnFlameTracks(powerupLevel, viewId);
    }

    /// <summary>
    /// Spawns a bottle locally only, without any RPC, and hides the matching bottle on the car's
    /// flamethrower.
    /// </summary>
    public void FireFireBottle(Vector3 position, Vector3 velocity, int powerupLevel, int removeThisBottle)
    {
        NetworkViewID viewId = NetworkViewID.unassigned;
        SpawnFireBottle(position, velocity, powerupLevel, viewId);
        FlamethrowerController flames = Racer.VehicleInstance.Vehicle.GetComponentInChildren<FlamethrowerController>();

        if (flames != null)
        {
            flames.TurnOffBottle(removeThisBottle);
        }
    }

    protected void FireRailGun(int powerupLevel, string attachmentName)
    {
        NetworkViewID viewId = NetworkViewID.unassigned;
        if (ShouldSync())
        {
            viewId = Network.AllocateViewID();
            networkView.RPC("SpawnRailGun", RPCMode.Others, powerupLevel, attachmentName, viewId);
        }
        SpawnRailGun(powerupLevel, attachmentName, viewId);
    }

    protected void FireDissipator(int powerupLevel)
    {
        NetworkViewID viewId = NetworkViewID.unassigned;
        if (ShouldSync())
        {
            viewId = Network.AllocateViewID();
            networkView.RPC("SpawnDissipator", RPCMode.Others, powerupLevel, viewId);
        }
        SpawnDissipator(powerupLevel, viewId);
    }

    /// <summary>
    /// Groups spawned weapons under a root object named Powerups, creating that object on first
    /// use.
    /// </summary>
    public void SetPowerUpParent(GameObject powerup)
    {
        if (powerup == null) return;

        GameObject hierarchyObject = GameObject.Find("Powerups");
        if (hierarchyObject)
        {
            powerup.transform.parent = hierarchyObject.transform;
        }
        else
        {
            hierarchyObject = new GameObject();
            hierarchyObject.name = "Powerups";
            powerup.transform.parent = hierarchyObject.transform;
        }
    }

    /// <summary>
    /// RPC receiver and local spawn for the warp gun. It instantiates the preloaded prefab at the
    /// Portal_ball bone with the car's rotation, hides its renderers and collider, launches it and
    /// clears the held power-up.
    /// </summary>
    [RPC]
    protected void SpawnPortalBoost(int powerupLevel, string attachName, NetworkViewID powerupViewID)
    {
        print("SpawnPortalBoost! " + GetOwnerName() + ": powerupLevel=" + powerupLevel + ", attachName=" + attachName + ", " + powerupViewID);

        string prefabName = powerupPortalPrefabNames[powerupLevel];

        Transform[] destinationAttachPoint = new Transform[1];
        destinationAttachPoint[0] = OOB.FindBone(transform, "Portal_ball");
        if (destinationAttachPoint[0] == null)
        {
            Debug.LogError("[projectile_error] SpawnPortalBoost " + GetOwnerName() + ": Failed! portalAttach is null... " + powerupViewID);
            return;
        }

        GameObject powerup = GameObject.Instantiate(sm_PreloadedWeapons[(int)PowerUpType.OOB_POWERUPTYPE_PORTAL, powerupLevel], destinationAttachPoint[0].position, gameObject.transform.rotation) as GameObject;
        if (powerup == null)
        {
            Debug.LogError("[projectile_error] SpawnPortalBoost " + GetOwnerName() + ": Failed! powerup is null... " + powerupViewID);
            return;
        }

        if (powerup != null)
        {

            foreach (Transform child in powerup.transform)
            {
                if (child.renderer != null)
                {
                    child.renderer.enabled = false;
                }
            }

            powerup.collider.enabled = false;

        }

        PowerupPortal powerupScript = powerup.GetComponent<PowerupPortal>();
        if (powerupScript == null)
        {
            Debug.LogError("[projectile_error] SpawnPortalBoost " + GetOwnerName() + ": Failed! powerupScript is null... " + powerupViewID);
            return;
        }

        powerupScript.Launch(VehicleInstance.Vehicle, powerupLevel, false);

        // Only the owner (an unassigned id offline, or an id it owns) runs the level two and three
        // follow-up through VehicleWeapon.
        if (powerupLevel == 2 && (powerupViewID == NetworkViewID.unassigned || powerupViewID.isMine))
        {
            gameObject.GetComponent<VehicleWeapon>().FireLevelThreePortal(powerup);
        }
        else if (powerupLevel == 1 && (powerupViewID == NetworkViewID.unassigned || powerupViewID.isMine))
        {
            gameObject.GetComponent<VehicleWeapon>().FireLevelTwoPortal(powerup);
        }

        VehicleAnimManager vehicleAnimManager = gameObject.GetComponent<VehicleAnimManager>();

        vehicleAnimManager.PlayFireAnimation(true, true);
        vehicleAnimManager.PlayRetractAnimation();

        float chargeTime = Racer.playerGameData.weaponUpgrades.GetPortalChargeTime(VehicleInstance.GetCarConfig());

        if (m_racerFx)
        {
            m_racerFx.FireWarpgunFx(destinationAttachPoint[0], chargeTime);
        }

        ClearCurrentPowerUp();

        if (powerupViewID != NetworkViewID.unassigned)
        {
            powerupScript.InitNetworkView(powerupViewID, powerupScript, NetworkStateSynchronization.Unreliable);

            // Remote copies start with zero velocity.
            if (powerupScript.isRemote)
            {
                powerup.rigidbody.velocity = Vector3.zero;
            }
        }

        SetPowerUpParent(powerup);


    }

    /// <summary>
    /// Doubles the rocket mesh and attaches exhaust, fire puff and smoke effects chosen by the
    /// rocket speed upgrade level, 2.1 m behind the rocket.
    /// </summary>
    public void setUpRocketGraphics(GameObject powerup)
    {
        GameObject rocketMesh = FindRenderMesh(powerup);
        if (rocketMesh != null)
        {
            rocketMesh.transform.localScale *= 2.0f;
        }
        int effectLevel = Racer.playerGameData.weaponUpgrades.GetRocketSpeedLevel();

        FxManager fxmanager = FxManager.GetInstance();
        if (fxmanager != null)
        {
            Vector3 offset = new Vector3(0.0f, 0.0f, -2.1f);
            GameObject exhaustFx = fxmanager.m_rocketFx_Exhaust[effectLevel];
            GameObject firePuffFx = fxmanager.m_rocketFx_FirePuffs[effectLevel];
            GameObject smokeFx = fxmanager.m_rocketFx_Smoke[effectLevel];

            fxmanager.PlayAndAttachFx(powerup.transform, exhaustFx, offset);
            fxmanager.PlayAndAttachFx(powerup.transform, firePuffFx, offset);
            fxmanager.PlayAndAttachFx(powerup.transform, smokeFx, offset);

            WeaponColorizer wpnColorz = powerup.GetComponent<WeaponColorizer>();
            if (wpnColorz != null)
            {
                wpnColorz.RefreshFxList();
            }
        }
    }

    /// <summary>
    /// Spawns one rocket at the attach point with the car's rotation and returns true only when the
    /// rocket script was found and launched. A missing attach point falls back to the car itself
    /// for remote cars and fails for the owner.
    /// </summary>
    public bool setUpRocket(Transform attachpoint, string prefabName, int powerupLevel, NetworkViewID powerupViewID)
    {
        bool setupSuccessful = false;
        if (attachpoint == null)
        {
            if (IsRemote())
            {
                Debug.LogError("[projectile_warning] setUpRocket " + GetOwnerName() + ": Did not find the animated attachpoint, so we will fire from remote car's position." + powerupViewID);
                attachpoint = transform;
            }
            else
            {
                Debug.LogError("[projectile_error] setUpRocket " + GetOwnerName() + ": Failed! attachpoint is null... " + powerupViewID);
                return setupSuccessful;
            }
        }

        int effectLevel = Racer.playerGameData.weaponUpgrades.GetRocketSpeedLevel();
        GameObject powerup = GameObject.Instantiate(sm_PreloadedWeapons[(int)PowerUpType.OOB_POWERUPTYPE_ROCKET, powerupLevel], attachpoint.position, transform.rotation) as GameObject;

        if (powerup == null)
        {
            Debug.LogError("[projectile_error] setUpRocket " + GetOwnerName() + ": Failed! powerup is null... " + powerupViewID);
            return setupSuccessful;
        }

        PowerupRocket powerupScript = powerup.GetComponent<PowerupRocket>();
        if (powerupScript == null)
        {
            Debug.LogError("[projectile_error] setUpRocket " + GetOwnerName() + ": Failed! powerupScript is null... " + powerupViewID);
            GameObject.Destroy(powerup);
            return setupSuccessful;
        }

        // The third argument is true when the attach point sits on the positive local x side.
        powerupScript.Launch(VehicleInstance.Vehicle, powerupLevel, attachpoint.localPosition.x > 0.0f, false);

        //getting ready to call it a success
        setupSuccessful = true;

        setUpRocketGraphics(powerup);

        VehicleAnimManager vehicleAnimManager = gameObject.GetComponent<VehicleAnimManager>();

        if (racer.playerGameData.weaponUpgrades.allowMultipleRockets == true)
        {
            vehicleAnimManager.PlayFireAnimation(true, true);
        }
        else
        {
            vehicleAnimManager.PlayFireAnimation(true, false);
        }

        vehicleAnimManager.PlayRetractAnimation();

        ClearCurrentPowerUp();

        if (powerupViewID != NetworkViewID.unassigned)
        {
            powerupScript.InitNetworkView(powerupViewID, powerupScript, NetworkStateSynchronization.Unreliable);
        }

        if (m_racerFx)
        {
            m_racerFx.FireRocketFx(attachpoint, effectLevel);
        }

        SetPowerUpParent(powerup);

        return setupSuccessful;
    }

    /// <summary>
    /// Finds the named launcher bone and its Projectile01 child. A missing child is handled by
    /// setUpRocket; a missing launcher returns false.
    /// </summary>
    [RPC]
    protected bool SpawnRocket(int powerupLevel, string attachmentName, NetworkViewID powerupViewID)
    {
        print("SpawnRocket! " + GetOwnerName() + ": powerupLevel=" + powerupLevel + ", attachmentName=" + attachmentName + ", " + powerupViewID);

        string prefabName = powerupRocketPrefabNames[powerupLevel];
        Transform[] destinationAttachPoint = new Transform[1];
        destinationAttachPoint[0] = OOB.FindBone(gameObject.transform, attachmentName);

        if (destinationAttachPoint[0])
        {
            destinationAttachPoint[0] = OOB.FindBone(destinationAttachPoint[0], "Projectile01");
            return setUpRocket(destinationAttachPoint[0], prefabName, powerupLevel, powerupViewID);
        }

        Debug.LogError("[projectile_error] SpawnRocket! " + GetOwnerName() + ": Failed! No attach point... attachmentName=" + attachmentName + ", " + powerupViewID);
        return false;
    }

    /// <summary>
    /// Spawns one time bomb at the attach point with that point's rotation. It sets the owner,
    /// launches the bomb, plays the deploy animation and adds a glow coloured from the owner's
    /// player data.
    /// </summary>
    private void setUpTimeBomb(Transform attachpoint, string prefabName, int powerupLevel, NetworkViewID powerupViewID)
    {
        if (attachpoint == null)
        {
            if (IsRemote())
            {
                Debug.LogError("[projectile_warning] setUpTimeBomb " + GetOwnerName() + ": Did not find the animated attachpoint, so we will fire from remote car's position." + powerupViewID);
                attachpoint = transform;
            }
            else
            {
                Debug.LogError("[projectile_error] setUpTimeBomb " + GetOwnerName() + ": Failed! attachpoint is null... " + powerupViewID);
                return;
            }
        }

        if (VehicleInstance == null)
        {
            Debug.LogError("[projectile_error] setUpTimeBomb " + GetOwnerName() + ": Failed! VehicleInstance is null... " + powerupViewID);
            return;
        }

        if (VehicleInstance.Vehicle == null)
        {
            Debug.LogError("[projectile_error] setUpTimeBomb " + GetOwnerName() + ": Failed! Vehicle is null... " + powerupViewID);
            return;
        }

        GameObject powerup = GameObject.Instantiate(sm_PreloadedWeapons[(int)PowerUpType.OOB_POWERUPTYPE_TIMEBOMB, powerupLevel], attachpoint.position, attachpoint.rotation) as GameObject;

        if (powerup == null)
        {
            Debug.LogError("[projectile_error] setUpTimeBomb " + GetOwnerName() + ": Failed! powerup is null... " + powerupViewID);
            return;
        }

        PowerupTimeBomb powerupScript = powerup.GetComponent<PowerupTimeBomb>();
        if (powerupScript == null)
        {
            Debug.LogError("[projectile_error] setUpTimeBomb " + GetOwnerName() + ": Failed! powerupScript is null... " + powerupViewID);
            return;
        }

        powerupScript.SetOwner(VehicleInstance.Vehicle);
        powerupScript.Launch(VehicleInstance.Vehicle, powerupLevel, true, false);

        VehicleAnimManager vehicleAnimManager = gameObject.GetComponent<VehicleAnimManager>();

        if (racer.playerGameData.weaponUpgrades.allowMultipleBombs == true)
        {
            vehicleAnimManager.PlayFireAnimation(true, true);
        }
        else
        {
            vehicleAnimManager.PlayFireAnimation(true, false);
        }

        vehicleAnimManager.PlayRetractAnimation();

        ClearCurrentPowerUp();

        //play the deploy animation
        powerup.animation.Play("oob_Prp_TimeBomb01_Deploy");
        if (powerupViewID != NetworkViewID.unassigned)
        {
            powerupScript.InitNetworkView(powerupViewID, powerupScript, NetworkStateSynchronization.Unreliable);
        }

        FxManager fxmanager = FxManager.GetInstance();
        if (fxmanager != null)
        {
            GameObject bombGlowFx = fxmanager.RequestFx(fxmanager.m_timeBombGlowFx, attachpoint.position);
            if (bombGlowFx != null)
            {
                bombGlowFx.transform.parent = attachpoint;
                bombGlowFx.transform.localPosition = Vector3.zero;
                bombGlowFx.transform.forward = new Vector3(0.0f, 0.0f, 1.0f);

                PowerupColors pwrupClrs = PowerupColors.GetInstance();
                if (pwrupClrs != null)
                {
                    Vector4 bombColor = pwrupClrs.GetTimebombColor(racer.playerGameData);

                    WeaponColorizer wpnColorz = bombGlowFx.AddComponent<WeaponColorizer>();
                    if (wpnColorz != null)
                    {
                        wpnColorz.SetWeaponColor(bombColor);
                    }
                }
            }
        }

        SetPowerUpParent(powerup);
    }


    /// <summary>
    /// Finds the named launcher bone and its Fx_Nozzle child.
    /// </summary>
    [RPC]
    protected void SpawnTimeBomb(int powerupLevel, string attachmentName, NetworkViewID powerupViewID)
    {
        print("SpawnTimeBomb! " + GetOwnerName() + ": powerupLevel=" + powerupLevel + ", attachmentName=" + attachmentName + ", " + powerupViewID);

        string prefabName = powerupTimeBombPrefabNames[powerupLevel];
        Transform[] destinationAttachPoint = new Transform[1];
        destinationAttachPoint[0] = OOB.FindBone(gameObject.transform, attachmentName);

        if (destinationAttachPoint[0])
        {
            destinationAttachPoint[0] = OOB.FindBone(destinationAttachPoint[0], "Fx_Nozzle");
            setUpTimeBomb(destinationAttachPoint[0], prefabName, powerupLevel, powerupViewID);
        }
        else
        {
            Debug.LogError("[projectile_error] SpawnTimeBomb! " + GetOwnerName() + ": Failed! No attach point... attachmentName=" + attachmentName + ", " + powerupViewID);
        }
    }

    /// <summary>
    /// Attaches a level-0 time bomb to this car on behalf of dropOwner. Peers receive the owner's
    /// vehicle view id and look the owner up themselves.
    /// </summary>
    public void AttachTimeBomb(GameObject dropOwner)
    {
        NetworkViewID viewId = NetworkViewID.unassigned;
        if (ShouldSync())
        {
            CarSim carSimScript = dropOwner.GetComponent<CarSim>();

            viewId = Network.AllocateViewID();
            networkView.RPC("FindTimeBombOwnerAndAttach", RPCMode.Others, viewId, carSimScript.VehicleInstance.Vehicle.networkView.viewID);
        }
        SpawnAttachedTimeBomb(viewId, dropOwner);
    }

    /// <summary>
    /// Linear search for the racer whose vehicle view id matches. If none matches, the bomb gets a
    /// null owner.
    /// </summary>
    [RPC]
    protected void FindTimeBombOwnerAndAttach(NetworkViewID powerupViewID, NetworkViewID ownerViewId)
    {
        GameObject dropOwner = null;
        foreach (var racer in RacerManager.GetInstance().racers)
        {
            if (racer == null) continue;

            if (racer.VehicleInstance.Vehicle.networkView.viewID == ownerViewId)
            {
                dropOwner = racer.VehicleInstance.Vehicle;
                break;
            }
        }
        SpawnAttachedTimeBomb(powerupViewID, dropOwner);
    }

    /// <summary>
    /// Always uses level index 0. The bomb is placed at this car, starts from the activation
    /// animation and is attached to this car with its message suppressed; its network view has
    /// synchronisation turned off.
    /// </summary>
    protected void SpawnAttachedTimeBomb(NetworkViewID powerupViewID, GameObject owner)
    {
        int powerupLevel = 0; // this shouldnt depend on the upgrades since it is dropping a level 1 bomb.
        
        string prefabName = powerupTimeBombPrefabNames[powerupLevel];
        GameObject powerup = GameObject.Instantiate(sm_PreloadedWeapons[(int)PowerUpType.OOB_POWERUPTYPE_TIMEBOMB, powerupLevel],
            gameObject.transform.position,
            gameObject.transform.rotation) as GameObject;

        if (powerup)
        {
            powerup.animation.Play("oob_Prp_TimeBomb01_Activation");

            PowerupTimeBomb powerupScript = powerup.GetComponent<PowerupTimeBomb>();

            //We did not trigger the explosion but had to attach it, so let them know who owns the bomb
            powerupScript.owner = owner;

            powerupScript.SyncedAttachToTarget(gameObject);

            powerupScript.showMsg = false;

            if (powerupViewID != NetworkViewID.unassigned)
            {
                powerupScript.InitNetworkView(powerupViewID, null, NetworkStateSynchronization.Off);
            }
        }
    }

    /// <summary>
    /// Mounts the flame prefab on the attach point with zero offset, activates it and marks the car
    /// as spraying. The held power-up is not cleared here.
    /// </summary>
    private void setUpFlameThrower(Transform attachpoint, GameObject asset, int powerupLevel, NetworkViewID powerupViewID)
    {
        if (attachpoint == null)
        {
            if (IsRemote())
            {
                Debug.LogError("[projectile_warning] setUpFlameThrower " + GetOwnerName() + ": Did not find the animated attachpoint, so we will fire from remote car's position." + powerupViewID);
                attachpoint = transform;
            }
            else
            {
                Debug.LogError("[projectile_error] setUpFlameThrower " + GetOwnerName() + ": Failed! attachpoint is null... " + powerupViewID);
                return;
            }
        }

        GameObject powerup = GameObject.Instantiate(asset, attachpoint.position, attachpoint.rotation) as GameObject;

        if (powerup == null)
        {
            Debug.LogError("[projectile_error] setUpFlameThrower " + GetOwnerName() + ": Failed! powerup is null... " + powerupViewID);
            return;
        }

        PowerupFlameThrower powerupscript = powerup.GetComponent<PowerupFlameThrower>();
        if (powerupscript == null)
        {
            Debug.LogError("[projectile_error] setUpFlameThrower " + GetOwnerName() + ": Failed! powerupScript is null... " + powerupViewID);
            return;
        }

        powerup.transform.parent = attachpoint;
        powerup.transform.localPosition = Vector3.zero;
        powerup.transform.localRotation = Quaternion.identity;

        powerupscript.Activate(gameObject, powerupLevel);

        isFlameThrowerSpraying = true;

        if (powerupViewID != NetworkViewID.unassigned)
        {
            powerupscript.InitNetworkView(powerupViewID, powerupscript, NetworkStateSynchronization.Unreliable);
        }

        SetPowerUpParent(powerup);

    }


    /// <summary>
    /// Uses the Fx_Nozzle bone directly.
    /// </summary>
    [RPC]
    protected void SpawnFlameThrower(int powerupLevel, NetworkViewID powerupViewID)
    {
        print("SpawnFlameThrower! " + GetOwnerName() + ": powerupLevel=" + powerupLevel + ", " + powerupViewID);

        GameObject asset = sm_PreloadedWeapons[(int)PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER, powerupLevel];
        string attachmentName = "Fx_Nozzle"; //since this weapon is no longer animated, the attach point is on the turret barrel now. 
        Transform[] destinationAttachPoint = new Transform[1];
        destinationAttachPoint[0] = OOB.FindBone(gameObject.transform, attachmentName);


        if (destinationAttachPoint[0])
        {
            setUpFlameThrower(destinationAttachPoint[0], asset, powerupLevel, powerupViewID);
        }
        else
        {
            Debug.LogError("[projectile_error] SpawnFlameThrower! " + GetOwnerName() + ": Failed! No attach point... attachmentName = " + attachmentName + ", " + powerupViewID);
        }
    }

    /// <summary>
    /// Drops flame tracks behind the car at 0.75 × powerUpZOffset, starts them and clears the
    /// power-up. The car's spray pattern comes from the fire track width upgrade: widths 0 and 1
    /// use one pattern, 2 uses the other, and any other width sprays nothing.
    /// </summary>
    [RPC]
    protected void SpawnFlameTracks(int powerupLevel, NetworkViewID powerupViewID)
    {
        print("SpawnFlameTracks! " + GetOwnerName() + ": powerupLevel=" + powerupLevel + ", " + powerupViewID);

        GameObject flameDropprefab = SystemAssets.Load(powerupDropFlameThrowerPrefabName) as GameObject;

        GameObject drop = GameObject.Instantiate(flameDropprefab, transform.position - (transform.forward * (carSimTuneValues.powerUpZOffset) * 0.75f), Quaternion.identity) as GameObject;

        PowerupFlameThrowerDrop powerup = drop.GetComponent<PowerupFlameThrowerDrop>();

        powerup.StartDroppingFlame(VehicleInstance.Vehicle, powerupLevel);

        isFlameThrowerSpraying = true;

        ClearCurrentPowerUp();

        SetPowerUpParent(drop);

        FlamethrowerController flames = Racer.VehicleInstance.Vehicle.GetComponentInChildren<FlamethrowerController>();

        if (flames != null)
        {
            int width = Racer.playerGameData.weaponUpgrades.GetFireTrackWidth();
            int slowdown = Racer.playerGameData.weaponUpgrades.GetFlameSlowdown();
			switch( width )
			{
				case 0:
				case 1:
					flames.SprayFire(true, false, false, slowdown);
					break;
				case 2:
					flames.SprayFire(false, true, true, slowdown);
					break;
			}
        }
    }

    /// <summary>
    /// Creates a burning bottle with the given velocity. The same vector is also used as its
    /// angular velocity.
    /// </summary>
    public void SpawnFireBottle(Vector3 position, Vector3 velocity, int powerupLevel, NetworkViewID powerupViewID)
    {
        print("SpawnFireBottle! " + GetOwnerName() + ": " + powerupViewID);

        GameObject flameDropprefab = SystemAssets.Load(powerupDropFlameTrackMolotovPrefabName) as GameObject;
        GameObject bottle = GameObject.Instantiate(flameDropprefab, position, gameObject.transform.rotation) as GameObject;
        bottle.GetComponent<PowerupMolotov>().owner = gameObject;
        bottle.GetComponent<PowerupMolotov>().level = powerupLevel;
        bottle.rigidbody.velocity = velocity;
        bottle.rigidbody.angularVelocity = velocity;

    }


    /// <summary>
    /// Mounts the railgun on the attach point, fires it, plays the animations and clears the
    /// power-up.
    /// </summary>
    private void setUpRailGun(Transform attachpoint, string prefabName, int powerupLevel, NetworkViewID powerupViewID)
    {
        if (attachpoint == null)
        {
            if (IsRemote())
            {
                Debug.LogError("[projectile_warning] setUpRailGun " + GetOwnerName() + ": Did not find the animated attachpoint, so we will fire from remote car's position." + powerupViewID);
                attachpoint = transform;
            }
            else
            {
                Debug.LogError("[projectile_error] setUpRailGun " + GetOwnerName() + ": Failed! attachpoint is null... " + powerupViewID);
                return;
            }
        }

        GameObject powerup = GameObject.Instantiate(sm_PreloadedWeapons[(int)PowerUpType.OOB_POWERUPTYPE_RAILGUN, powerupLevel], attachpoint.position, attachpoint.rotation) as GameObject;

        if (powerup == null)
        {
            Debug.LogError("[projectile_error] setUpRailGun " + GetOwnerName() + ": Failed! powerup is null... " + powerupViewID);
            return;
        }

        PowerupRailgun powerupScript = powerup.GetComponent<PowerupRailgun>();

        if (powerupScript == null)
        {
            Debug.LogError("[projectile_error] setUpRailGun " + GetOwnerName() + ": Failed! powerupScript is null... " + powerupViewID);
            return;
        }

        powerup.transform.parent = attachpoint;
        powerup.transform.localPosition = Vector3.zero;
        powerup.transform.localRotation = Quaternion.identity;

        powerupScript.Fire(gameObject, attachpoint, powerupLevel);

        VehicleAnimManager vehicleAnimManager = gameObject.GetComponent<VehicleAnimManager>();

        if (racer.playerGameData.weaponUpgrades.allowMultipleRail == true)
        {
            vehicleAnimManager.PlayFireAnimation(true, true);
        }
        else
        {
            vehicleAnimManager.PlayFireAnimation(true, false);
        }

        vehicleAnimManager.PlayRetractAnimation();

        ClearCurrentPowerUp();

        if (powerupViewID != NetworkViewID.unassigned)
        {
            powerupScript.InitNetworkView(powerupViewID, powerupScript, NetworkStateSynchronization.Unreliable);
        }
    }

    /// <summary>
    /// Finds the named launcher bone and its Fx_Nozzle child.
    /// </summary>
    [RPC]
    protected void SpawnRailGun(int powerupLevel, string attachmentName, NetworkViewID powerupViewID)
    {
        print("SpawnRailGun! " + GetOwnerName() + ": powerupLevel=" + powerupLevel + ", attachName=" + attachmentName + ", " + powerupViewID);

        string prefabName = powerupRailGunPrefabNames[powerupLevel];
        Transform[] destinationAttachPoint = new Transform[1];
        destinationAttachPoint[0] = OOB.FindBone(gameObject.transform, attachmentName);

        if (destinationAttachPoint[0])
        {
            destinationAttachPoint[0] = OOB.FindBone(destinationAttachPoint[0], "Fx_Nozzle");
            setUpRailGun(destinationAttachPoint[0], prefabName, powerupLevel, powerupViewID);
        }
        else
        {
            Debug.LogError("[projectile_error] SpawnRailGun! " + GetOwnerName() + ": Failed! No attach point... attachmentName=" + attachmentName + ", " + powerupViewID);
        }
    }

    /// <summary>
    /// Loads the dissipator by path, parents it to the car at zero offset, activates it and clears
    /// the power-up.
    /// </summary>
    protected void setUpDissipator( string prefabName, int powerupLevel, NetworkViewID powerupViewID)
    {
        GameObject asset = (GameObject)SystemAssets.Load(prefabName);
        GameObject powerup = GameObject.Instantiate(asset, Vector3.zero, Quaternion.identity) as GameObject;

        if (powerup == null)
        {
            Debug.LogError("[powerup_error] setUpDissipator " + GetOwnerName() + ": Failed! powerup is null... " + powerupViewID);
            return;
        }

        PowerupDissipator powerupScript = powerup.GetComponent<PowerupDissipator>();
        if (powerupScript == null)
        {
            Debug.LogError("[powerup_error] setUpDissipator " + GetOwnerName() + ": Failed! powerupScript is null... " + powerupViewID);
            return;
        }

        powerup.transform.parent = gameObject.transform;
        powerup.transform.localPosition = Vector3.zero;
        powerup.transform.localRotation = Quaternion.identity;


        powerupScript.Activate(gameObject, powerupLevel);

        ClearCurrentPowerUp();
    }

    [RPC]
    protected void SpawnDissipator(int powerupLevel, NetworkViewID powerupViewID)
    {
    }

    /// <summary>
    /// Post-process hit flash, for the local player only.
    /// </summary>
    private void GotHit()
    {
        if (racer.IsLocalPlayer())
        {
            PostFXCameraScript postFxCameraScript = PostFXCameraScript.GetInstance();

            if (postFxCameraScript != null)
            {
                postFxCameraScript.GotHit();
            }
        }
    }

    /// <summary>
    /// Applies a blast hit. Force and damage apply only outside the hit-immunity window, but the
    /// hit message is shown every time.
    /// </summary>
    [RPC]
    protected void AddExplosionImpulse(float explosiveForce, float explosiveRadius, float upwardsModifier, string attackerName, string victimName, int powerUpType, bool isDrop, NetworkViewID networkViewID)
    {
        print("AddExplosionImpulse: attacker=" + attackerName + ", victim=" + victimName + ", powerUpType=" + (PowerUpType)powerUpType + ", isDrop=" + isDrop + " (justBeenHit=" + justBeenHit + ")");

        if (justBeenHit == false)
        {
            AddJustBeenHit();

            if (isAirborne == true)
            {
                //Add less upwards force in the air
                explosiveForce = (explosiveForce * 0.5f);
            }
            // Upward velocity change of explosiveForce / 3000, so 30000 gives 10 m/s (halved in
            // the air). It is applied 0.5 m behind and slightly left of the centre of mass, raised
            // by upwardsModifier, so the car also pitches.
            rigidbody.AddForceAtPosition(new Vector3(0.0f, explosiveForce / 3000.0f, 0.0f), centerOfMass.position - 0.5f * (transform.rotation * (new Vector3(0.1f, 0.0f, 1.0f))) + new Vector3(0, upwardsModifier, 0.0f), ForceMode.VelocityChange);
            disableAutoHandbrakeThisFrame = true;

            // Explosion damage. Several hits inside one immunity window count once.
            VehicleInstance.damage.Add(VehicleDamage.Type.EXPLOSION);

            // Charred lighting and fire effects appear only when the lighting script exists.
            if (carlightingScript)
            {
                carlightingScript.SetCharred(true, 4.0f);
                if (m_racerFx)
                {
                    m_racerFx.SetOnFire(true, 3.0f);
                }
            }
            GotHit();
        }

        DisplayPowerUpHitMessage(attackerName, victimName, (PowerUpType)powerUpType, isDrop, networkViewID);
    }

    /// <summary>
    /// Rocket hit, the same as a plain synced blast.
    /// </summary>
    public void AddSyncedExplosionRocket(float explosiveForce, float explosiveRadius, float upwardsModifier, string attackerName, string victimName,
        int powerUpType, bool isDrop, NetworkViewID networkViewID)
    {
        AddSyncedExplosionImpulse(explosiveForce, explosiveRadius, upwardsModifier, attackerName, victimName, powerUpType, isDrop, networkViewID);
    }

    /// <summary>
    /// Time bomb hit. The explosion sound plays only on this peer.
    /// </summary>
    public void AddSyncedExplosionTimeBomb(float explosiveForce, float explosiveRadius, float upwardsModifier, string attackerName, string victimName,
        int powerUpType, bool isDrop, NetworkViewID networkViewID)
    {

        AddSyncedExplosionImpulse(explosiveForce, explosiveRadius, upwardsModifier, attackerName, victimName, powerUpType, isDrop, networkViewID);
        if (carAudio)
        {
            carAudio.TimeBombExplode();
        }
    }

    /// <summary>
    /// Sends the blast to the other peers and applies it here.
    /// </summary>
    public void AddSyncedExplosionImpulse(float explosiveForce, float explosiveRadius, float upwardsModifier, string attackerName, string victimName,
        int powerUpType, bool isDrop, NetworkViewID networkViewID)
    {
        if (ShouldSync())
        {
            networkView.RPC("AddExplosionImpulse", RPCMode.Others, explosiveForce, explosiveRadius, upwardsModifier, attackerName, victimName, powerUpType, isDrop, networkViewID);
        }

        AddExplosionImpulse(explosiveForce, explosiveRadius, upwardsModifier, attackerName, victimName, powerUpType, isDrop, networkViewID);
    }

    /// <summary>
    /// Starts burning unless the car is already burning. The added drag raises forward drag until
    /// UpdateCarStatus sets it back to 0.8. Example: 0.8 plus 0.4 gives 1.2 for ON_FIRE_DURATION.
    /// </summary>
    [RPC]
    protected void FlameThrowerHitCar(float drag, string attackerName, string victimName, int powerUpType, bool isDrop, NetworkViewID networkViewID)
    {
        if (isOnFire == false && isOnFireFake == false)
        {
            carSimTuneValues.dragMultiplier.z += drag;
            isOnFire = true;
            onFireTimer = 0.0f;

            if (m_racerFx)
            {
                m_racerFx.SetOnFire(true, carSimTuneValues.ON_FIRE_DURATION);
            }

            carlightingScript.SetCharred(true, carSimTuneValues.ON_FIRE_DURATION);

            if (carAudio)
            {
                carAudio.FlameHit();
            }

            DisplayPowerUpHitMessage(attackerName, victimName, (PowerUpType)powerUpType, isDrop, networkViewID);
            GotHit();
        }
    }

    /// <summary>
    /// Sends the flame hit to the other peers and applies it here.
    /// </summary>
    public void AddSyncedCarOnFire(float drag, string attackerName, string victimName, int powerUpType, bool isDrop, NetworkViewID networkViewID)
    {
        if (ShouldSync())
        {
            networkView.RPC("FlameThrowerHitCar", RPCMode.Others, drag, attackerName, victimName, powerUpType, isDrop, networkViewID);
        }
        FlameThrowerHitCar(drag, attackerName, victimName, powerUpType, isDrop, networkViewID);
    }

    /// <summary>
    /// Warp hit: slows the car by the upgrade-adjusted share and shows the message and effects.
    /// </summary>
    [RPC]
    protected void AddPortalBoostSlowDown(float speedDecrease, string attackerName, string victimName, int powerUpType, bool isDrop, NetworkViewID networkViewID)
    {
		DebugAssert.Assert( rigidbody, "the car we hit does not have a rigidbody?!" );

	    CarConfig carConfig = VehicleInstance.GetCarConfig();
	
		ApplySlowDownAmountBasedOnUpgrades(speedDecrease);

        DisplayPowerUpHitMessage(attackerName, victimName, (PowerUpType)powerUpType, isDrop, networkViewID);

        if (m_racerFx)
        {
            m_racerFx.CreateWarpHitFx();
        }

        GotHit();
    }

    /// <summary>
    /// Sends the warp slowdown to the other peers and applies it here.
    /// </summary>
    public void AddSyncedPortalBoostSlowDown(float speedDecrease, string attackerName, string victimName, int powerUpType, bool isDrop, NetworkViewID networkViewID)
    {
        if (ShouldSync())
        {
            networkView.RPC("AddPortalBoostSlowDown", RPCMode.Others, speedDecrease, attackerName, victimName, powerUpType, isDrop, networkViewID);
        }
        AddPortalBoostSlowDown(speedDecrease, attackerName, victimName, powerUpType, isDrop, networkViewID);
    }


    /// <summary>
    /// Owner side of a drop. It clears the player's UI and finds a spot 0.75 × powerUpZOffset
    /// behind the car and powerUpYOffset up. That spot is projected onto ground up to 10 m below
    /// along the car's down axis, and the result is sent to peers before spawning locally.
    /// </summary>
    protected void DropSyncedPowerUp(PowerUpType powerupType)
    {
        print("local racer dropped power up: " + powerupType);

        if (Racer is RacerPlayer)
        {
            oobUIPowerUpPanel uiPanel = oobUIPowerUpPanel.GetInstance();

            if (uiPanel != null)
            {
                uiPanel.ClearPowerUp();
            }

            if (scoreBonusManager != null)
            {
                scoreBonusManager.ShowDroppedWeaponString(powerupType);
            }
        }

        Vector3 spawnForward = transform.rotation * Vector3.forward;
        Quaternion rotation = new Quaternion();
		rotation.SetLookRotation(spawnForward);

		Vector3 spawnPoint = -transform.forward * (carSimTuneValues.powerUpZOffset * 0.75f);
        spawnPoint.y += carSimTuneValues.powerUpYOffset;

        bool isInAir = false;
        RaycastHit hit;
        if (Physics.Raycast(transform.position + spawnPoint, -transform.up, out hit, 10.0f))
        {

            spawnPoint = hit.point;
        }
        else
        {
            // With no ground found, the drop spawns in the air and DropPowerUp turns on its
            // gravity.
            isInAir = true;
            spawnPoint = transform.position + spawnPoint;
        }

        NetworkViewID viewId = NetworkViewID.unassigned;
        if (ShouldSync())
        {
            viewId = Network.AllocateViewID();

            networkView.RPC("DropPowerUp", RPCMode.Others, (int)powerupType, spawnPoint, rotation, isInAir, viewId, false);
        }

        DropPowerUp((int)powerupType, spawnPoint, rotation, isInAir, viewId, false);
    }

    /// <summary>
    /// Spawns a dropped power-up of the given type on this peer. A flamethrower drop creates no
    /// object: only the owner fires it, and peers receive it through the owner's SpawnFlameThrower
    /// RPC. Late-join calls skip the animation and the power-up clear.
    /// </summary>
    [RPC]
    protected void DropPowerUp(int powerupTypeAsInt, Vector3 position, Quaternion rotation, bool isInAir, NetworkViewID powerupViewID, bool lateJoin)
    {
        PowerUpType powerupType = (PowerUpType)powerupTypeAsInt;
        print("DropPowerUp " + GetOwnerName() + ": " + powerupType + " ViewID = " + powerupViewID);

        GameObject pwrUp = null;
        PowerupDropBase pwrUpScript = null;
        switch (powerupType)
        {
            case PowerUpType.OOB_POWERUPTYPE_NONE:
                print("can't drop powerup of type " + powerupType);
                return;
            case PowerUpType.OOB_POWERUPTYPE_PORTAL:
                pwrUp = GameObject.Instantiate(SystemAssets.Load(powerupDropPortalPrefabName), position, rotation) as GameObject;
                pwrUpScript = pwrUp.GetComponent<PowerupPortalDrop>();
                break;
            case PowerUpType.OOB_POWERUPTYPE_ROCKET:
                pwrUp = GameObject.Instantiate(SystemAssets.Load(powerupDropRocketPrefabName), position, rotation) as GameObject;
                pwrUpScript = pwrUp.GetComponent<PowerupRocketDrop>();
                break;
            case PowerUpType.OOB_POWERUPTYPE_TIMEBOMB:
                pwrUp = GameObject.Instantiate(SystemAssets.Load(powerupDropTimeBombPrefabName), position, rotation) as GameObject;
                pwrUpScript = pwrUp.GetComponent<PowerupTimeBombDrop>();
                break;
            case PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER:
                int localPowerUpLevel = VehicleInstance.nPowerUpLevel;
                if (powerupViewID == NetworkViewID.unassigned || powerupViewID.isMine)
                {
                    FireFlameThrower(localPowerUpLevel);
                }
                break;
            case PowerUpType.OOB_POWERUPTYPE_RAILGUN:
                pwrUp = GameObject.Instantiate(SystemAssets.Load(powerupDropRailGunPrefabName), position, rotation) as GameObject;
                pwrUpScript = pwrUp.GetComponent<PowerupRailgunDrop>();

                if (m_racerFx)
                {
                    m_racerFx.StopAllIdleFx();
                }

                RacePickup.CopyCarColorsToWeapon(Racer, pwrUp);
                RacePickup.SetRailgunSkin(pwrUp, this);

                PowerupRailgunDrop script = (PowerupRailgunDrop) pwrUpScript;
                script.CreateRailgunDropIdleFx(Racer, pwrUp.transform);
                break;
            case PowerUpType.OOB_POWERUPTYPE_DISSIPATOR:
                pwrUp = GameObject.Instantiate(SystemAssets.Load(powerupDropDissipatorPrefabName), position, rotation) as GameObject;
                pwrUpScript = pwrUp.GetComponent<PowerupDissipatorDrop>();
                break;
            default:
                break;
        }

        // Modify it by our current upgrades
        if (pwrUpScript != null)
        {
            // Applies the owner's upgrades to the drop.
            pwrUpScript.SetUpDropUpgrades(VehicleInstance.Vehicle);
        }

        if (pwrUp && isInAir && pwrUp.rigidbody)
        {
            pwrUp.rigidbody.useGravity = true;
        }

        if (lateJoin == false)
        {
            if (Racer && powerupType != PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER)
            {
                gameObject.GetComponent<VehicleAnimManager>().PlayRetractAnimation();
            }

            //fire dropped
            ClearCurrentPowerUp();
        }

        if (powerupViewID != NetworkViewID.unassigned && pwrUpScript != null)
        {
            pwrUpScript.InitNetworkView(powerupViewID, null, NetworkStateSynchronization.Off);
        }

        // SetPowerUpParent ignores a null object, as left by a flamethrower drop.
        SetPowerUpParent(pwrUp);
    }

    /// <summary>
    /// Moves a power-up's network view to a new id after host migration. The first power-up that
    /// accepts the old id wins.
    /// </summary>
    [RPC]
    private void MigratePowerup(NetworkViewID oldViewID, NetworkViewID newViewID)
    {
        PowerupBase[] powerups = (PowerupBase[])FindObjectsOfType(typeof(PowerupBase));
        foreach (PowerupBase powerupBase in powerups)
        {
            if (powerupBase == null)
            {
                continue;
            }

            if (powerupBase.FinishNetworkViewMigration(oldViewID, newViewID))
            {
                HostMigration.PrintDebug("MigratePowerup succeeded: " + powerupBase.name + ", " + oldViewID + " --> " + newViewID, Logger_Message.eRemoteLog.NO);
                return;
            }
        }

        HostMigration.PrintError("MigratePowerup failed to find object with " + oldViewID);
    }

    /// <summary>
    /// Debug firing. Each key bypasses the normal checks and uses nDebugPowerUpLevel; when a weapon
    /// bone is missing, the weapon is granted through HitPickupBoxSynced instead.
    /// </summary>
    private void UpdateDebugFire()
    {
        if (debugShortcutBoostFire)
        {
			if (! Racer.playerGameData.isOutOfBounds)
			{
				TurnOnOutOfBoundsSynced();
			}
        }
        else if (debugPortalPowerupFire == true)
        {
            // Firing against the track direction sets the debug level back to 0.
            if (!isFiringForward(gameObject, Racer.raceSpline))
            {
                VehicleInstance.nDebugPowerUpLevel = 0;
            }

			Transform portalAttach = OOB.FindBone(gameObject.transform, "Portal_Gun");
			bool bSuccess = portalAttach != null;
			if( bSuccess )
			{
                FirePortalBoost(VehicleInstance.nDebugPowerUpLevel, "L_Weapon01");
            }
            else
            {
                HitPickupBoxSynced(0);
            }
        }
        else if (debugPortalPowerupDrop == true)
        {
            DropSyncedPowerUp(PowerUpType.OOB_POWERUPTYPE_PORTAL);
        }
        else if (debugRocketPowerupFire == true)
        {
            if (!isFiringForward(gameObject, Racer.raceSpline))
            {
                VehicleInstance.nDebugPowerUpLevel = 0;
            }

            Transform[] destinationAttachPoint = new Transform[1];
            destinationAttachPoint[0] = OOB.FindBone(gameObject.transform, "Fx_Nozzle");
            if (destinationAttachPoint[0])
            {
                if (VehicleInstance.nDebugPowerUpLevel == 2)
                {
                    gameObject.GetComponent<VehicleWeapon>().FireLevelThreeRockets();
                }
                else
                {
                    FireRocket(VehicleInstance.nDebugPowerUpLevel, "L_Weapon02");

                    if (Racer.playerGameData.weaponUpgrades.allowMultipleRockets == true)
                    {
                        FireRocket(VehicleInstance.nDebugPowerUpLevel, "R_Weapon02");
                    }
                }
            }
            else
            {
                HitPickupBoxSynced(1 /* 1 for rocket */);
            }
        }
        else if (debugRocketPowerupDrop == true)
        {
            DropSyncedPowerUp(PowerUpType.OOB_POWERUPTYPE_ROCKET);
        }
        else if (debugTimeBombPowerupFire == true)
        {
            if (!isFiringForward(gameObject, Racer.raceSpline))
            {
                VehicleInstance.nDebugPowerUpLevel = 0;
            }

            Transform[] destinationAttachPoint = new Transform[1];
            destinationAttachPoint[0] = OOB.FindBone(gameObject.transform, "Fx_Nozzle");
            if (destinationAttachPoint[0])
            {
                if (VehicleInstance.nDebugPowerUpLevel == 2)
                {
                    gameObject.GetComponent<VehicleWeapon>().FireLevelThreeTimeBomb();
                }
                else
                {
                    FireTimeBomb(VehicleInstance.nDebugPowerUpLevel, "L_Weapon02");

                    if (Racer.playerGameData.weaponUpgrades.allowMultipleBombs == true)
                    {
                        FireTimeBomb(VehicleInstance.nDebugPowerUpLevel, "R_Weapon02");
                    }
                }
            }
            else
            {
                HitPickupBoxSynced(2 /* 2 for timebomb */);
            }
        }
        else if (debugTimeBombPowerupDrop == true)
        {
            print("we would drop a timebomb us right now");
            DropSyncedPowerUp(PowerUpType.OOB_POWERUPTYPE_TIMEBOMB);
        }
        else if (debugFlameThrowerPowerupFire == true)
        {
            Transform[] destinationAttachPoint = new Transform[1];
            destinationAttachPoint[0] = OOB.FindBone(gameObject.transform, "Nozzle_01");
            if (destinationAttachPoint[0])
            {
                FireFlameTracks(VehicleInstance.nDebugPowerUpLevel);
            }
            else
            {
                HitPickupBoxSynced(3 /* 3 for Flame */);
            }
        }
        else if (debugFlameThrowerPowerupDrop == true)
        {

            print("we would drop a flameTrail us right now");
            Transform[] destinationAttachPoint = new Transform[1];
            destinationAttachPoint[0] = OOB.FindBone(gameObject.transform, "Fx_Nozzle");
            if (destinationAttachPoint[0])
            {
                FireFlameThrower(VehicleInstance.nDebugPowerUpLevel);
            }
            else
            {
                HitPickupBoxSynced(3 /* 3 for Flame */);
            }
        }
        else if (debugRailGunPowerupFire == true)
        {
            Transform[] destinationAttachPoint = new Transform[1];
            destinationAttachPoint[0] = OOB.FindBone(gameObject.transform, "Fx_Nozzle");
            if (destinationAttachPoint[0])
            {
                FireRailGun(VehicleInstance.nDebugPowerUpLevel, "L_Weapon01");

                if (Racer.playerGameData.weaponUpgrades.allowMultipleRail == true)
                {
                    FireRailGun(VehicleInstance.nDebugPowerUpLevel, "R_Weapon01");
                }

            }
            else
            {
                HitPickupBoxSynced(4 /* 4 for RailGun */);
            }
        }
        else if (debugRailGunPowerupDrop == true)
        {
            print("we would drop a rail gun behind us right now");
            DropSyncedPowerUp(PowerUpType.OOB_POWERUPTYPE_RAILGUN);
        }
        else if (debugDissipatorPowerupFire == true)
        {
            if (VehicleInstance.currentPowerUp == PowerUpType.OOB_POWERUPTYPE_DISSIPATOR)
            {
                FireDissipator(VehicleInstance.nDebugPowerUpLevel);
            }
            else
            {
                HitPickupBoxSynced(5 /* 5 for Dissipator */);
            }
        }
        else if (debugDissipatorPowerupDrop == true)
        {
            DropSyncedPowerUp(PowerUpType.OOB_POWERUPTYPE_DISSIPATOR);
        }
        else if (debugUpgradePowerup == true)
        {
            // Cycles the debug level through 0, 1, 2 and back to 0.
            if (VehicleInstance.nDebugPowerUpLevel >= 2)
            {
                VehicleInstance.nDebugPowerUpLevel = 0;
            }
            else
            {
                VehicleInstance.nDebugPowerUpLevel++;
            }
            print("our debug powerup level is at :" + VehicleInstance.nDebugPowerUpLevel);
        }
    }

    public void RaceBoostHit(bool paid)
    {
        if (carAudio)
        {
            carAudio.SpeedBoostHit(paid);
        }
    }

    private void CreateCrashFx(Vector3 position, Vector3 velocity)
    {
        m_createCrashFx = true;
        m_crashPoint = position;
    }

    private void ClearOutAirTrickFlags()
    {
        racer.playerGameData.abilityPoints.isAirborne = false;
        racer.playerGameData.abilityPoints.isFlipping = false;
        racer.playerGameData.abilityPoints.isSpinning = false;
        racer.playerGameData.abilityPoints.isRolling = false;
        isPerformingInAirControls = false;
    }

    private void CarJustGotBashed()
    {
        remoteVehicleImpactTimer = 1.0f;
        startRemoveVehicleImpactTimer = true;

        Vector3 relativeVelocity = transform.InverseTransformDirection(rigidbody.velocity);
        foreach (Wheel w in wheels)
        {
            if (w != null)
            {
                if (relativeVelocity.x < 0.0f)//left
                {
                    if (w.leftWheel == true)
                    {
                        w.collider.sidewaysFriction = wfcAntiRollSlippy;
                    }
                }
                else if (w.leftWheel == false)//right
                {
                    w.collider.sidewaysFriction = wfcAntiRollSlippy;
                }
            }
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (racer == null)
        {
            return;
        }

        //Remote cars dont hit world geo, they are told to teleport when that happens.
        if (racer.IsRemote())
        {
            return;
        }

        bool isPlayer = racer is RacerPlayer ? true : false;

        bool hitBody = false;
        Vector3 impactForce = collision.impactForceSum;
        Vector3 contactPoint = Vector3.zero;

        if (isPlayer == true)
        {
            ClearOutAirTrickFlags();
        }

        float contactCount = 0.0f;
        float totalImpactMagnitude = 0.0f;
        string contactPointNames = string.Empty;
        foreach (ContactPoint contact in collision.contacts)
        {
            contactCount += 1.0f;

            float impact = impactForce.magnitude;
            totalImpactMagnitude += impact;
            contactPoint = contact.point;

            if (!IsWheelCollision(contact))
            {
                if (isPlayer == true)
                {
                    DoCollisionFx(collision, contactPoint, impact, true);
                }
                else
                {
                    Vector3 delta = gameObject.transform.position - contactPoint;
                    float dotResult = Vector3.Dot(delta, gameObject.transform.forward);
                    if (dotResult < 0.0f && racer.inputNotAllowed == false)
                    {
                        ((RacerAI)racer).numberOfContinuiousCollisions++;
                    }
                }

                hitBody = true;
            }

            if (!contact.thisCollider.enabled)
            {
                Debug.LogError("Collided with inactive collider??? WTF. " + contact.thisCollider.name);
            }
            contactPointNames += contact.thisCollider.name + ",";
        }

        totalImpactMagnitude /= contactCount;
        CarSim otherCarsim = collision.gameObject.GetComponent<CarSim>();

        if (otherCarsim != null)
        {
            if (raceLogic == null || raceLogic.currentState <= RACESTATE.MAINRACELOOP)
            {
                Debug.LogError("Car collision outside of a race? Contact points=" + contactPointNames);
            }

            if (otherCarsim.carSimTuneValues.isDestroyer)
            {
                CarJustGotBashed();
            }
            else
            {
                remoteVehicleImpactTimer = 1.0f;
                startRemoveVehicleImpactTimer = true;
                rigidbody.angularDrag = 4.0f;
            }
        }

        if (isPlayer == true && hitBody == true)
        {
            if (totalImpactMagnitude > 8.0f)
            {
                Rigidbody otherRigidbody = collision.gameObject.rigidbody;
                if (otherRigidbody == null)
                {
                    if (totalImpactMagnitude > 35.0f)
                    {
                        VehicleInstance.damage.Add(VehicleDamage.Type.FAST_WORLD_COLLISION);
                    }
                    else
                    {
                        VehicleInstance.damage.Add(VehicleDamage.Type.SLOW_WORLD_COLLISION);
                    }

                    CreateCrashFx(contactPoint, rigidbody.velocity);
                    GROUND_MATERIAL material = GROUND_MATERIAL.MAX_GROUND_MATERIALS;
                    GroundFxManager groundFxManager = GroundFxManager.GetInstance();
                    if (groundFxManager != null)
                    {
                        material = groundFxManager.GetGroundMatID(collision.collider.material);
                    }
                    if (carAudio)
                    {
                        carAudio.WorldHit(material);
                    }
                }
                else if (otherCarsim)
                {
                    VehicleInstance.damage.Add(VehicleDamage.Type.SLOW_VEHICLE_COLLISION);
                    CreateCrashFx(contactPoint, rigidbody.velocity);

                    if (carAudio)
                    {
                        carAudio.CarHit(totalImpactMagnitude);
                    }
                }
            }
        }

        CalculateAirborne();

    }

    void OnCollisionStay(Collision collision)
    {
        if (Time.timeScale <= 0.0f)
        {
            return;
        }

        if (racer == null)
        {
            return;
        }

        //Remote cars dont hit world geo, they are told to teleport when that happens.
        if (racer.IsRemote())
        {
            return;
        }

        bool isPlayer = racer is RacerPlayer ? true : false;

        bool hitBody = false;

        Vector3 impactForce = collision.impactForceSum;
        Vector3 contactPoint = Vector3.zero;

        float contactCount = 0.0f;
        float totalImpactMagnitude = impactForce.magnitude;

        if (isPlayer == true)
        {
            ClearOutAirTrickFlags();
        }

        foreach (ContactPoint contact in collision.contacts)
        {
            contactCount += 1.0f;
            contactPoint = contact.point;

            if (!IsWheelCollision(contact))
            {
                Vector3 delta = gameObject.transform.position - contactPoint;
                float dotResult = Vector3.Dot(delta.normalized, gameObject.transform.forward);
                if (isPlayer == true)
                {
                    DoCollisionFx(collision, contactPoint, totalImpactMagnitude, false);
                }
                else if (dotResult < 0.0f && racer.inputNotAllowed == false)
                {
                    ((RacerAI)racer).numberOfContinuiousCollisions++;
                }


                if (dotResult < -0.5f)
                {
                    isNoseCollision = true;
                }

                hitBody = true;
            }
        }


        if (hitBody == true)
        {
            CarSim otherCarsim = collision.gameObject.GetComponent<CarSim>();

            if (otherCarsim != null && otherCarsim.carSimTuneValues.isDestroyer)
            {
                CarJustGotBashed();
            }

            if (otherCarsim == null)
            {
                isCollidingWithBody = true;
            }
        }
    }

    void OnCollisionExit(Collision collision)
    {
        if (racer == null)
        {
            return;
        }

        //Remote cars dont hit world geo, they are told to teleport when that happens.
        if (racer.IsRemote())
        {
            return;
        }

        if (racer is RacerAI)
        {
            ((RacerAI)racer).numberOfContinuiousCollisions = 0;
        }
        isCollidingWithBody = false;
        isNoseCollision = false;
    }


    private bool IsWheelCollision(ContactPoint c)
    {
        return (c.otherCollider is WheelCollider || c.thisCollider is WheelCollider);
    }

    private void WorldCollisionFx(Collision collision, Vector3 impactPoint, bool firstContact)
    {
        const bool doDebris = true;

        ExplosionFxManager explosionManager = ExplosionFxManager.GetInstance();
        if (explosionManager == null)
        {
            return;
        }

        GroundFxManager groundFxManager = GroundFxManager.GetInstance();
        if (groundFxManager == null)
        {
            return;
        }

        FxManager fxmanager = FxManager.GetInstance();
        if (fxmanager == null)
        {
            return;
        }

        PhysicMaterial m_ground = collision.collider.material;
        GROUND_MATERIAL groundMaterial = groundFxManager.GetGroundMatID(m_ground);

        if (groundMaterial != GROUND_MATERIAL.WALL)
        {
            return;
        }


        float impactMagnitude = rigidbody.velocity.magnitude;
        bool createSparks = impactMagnitude > 10.0f;

        if (doDebris == true)
        {

            float debrisSpeedMinimum = 0.5f;
            float debrisSpeedMaximum = 1.2f;
            int debrisCount = UnityEngine.Random.Range(2, 3);
            if (UnityEngine.Random.Range(1, 20) == 1)
            {
                debrisSpeedMinimum *= 2.0f;
                debrisSpeedMaximum *= 2.0f;
            }

            const float DEBRIS_LIFETIME = 0.5f;
            const float DEBRIS_TIME_MIN = 5.0f;
            const float DEBRIS_TIME_MAX = 1.0f;

            if (firstContact == true)
            {
                debrisCount *= 2;
            }

            var random = OOB.Smoothstep(5.0f, 40.0f, impactMagnitude);

            if (UnityEngine.Random.Range(0.0f, 1.0f) < random)
            {
                float debrisScale = UnityEngine.Random.Range(0.2f, 1.0f);
                int debrisGroundMaterialOverride = 0;

                explosionManager.CreateDebris(debrisCount, impactPoint, debrisScale, debrisGroundMaterialOverride,
                    debrisSpeedMinimum, debrisSpeedMaximum, DEBRIS_LIFETIME, DEBRIS_TIME_MIN, DEBRIS_TIME_MAX);
            }
        }

        if (createSparks == true)
        {
            const float SPARK_SPEED_MINIMUM = 1.0f;
            int sparkCount = firstContact == true ? 5 : 1;

            float sparkScale = UnityEngine.Random.Range(0.2f, 1.0f);
            float sparkBaseSpeed = UnityEngine.Random.Range(SPARK_SPEED_MINIMUM, 10.0f);
            Vector3 velocity = rigidbody.velocity * 0.5f;
            float sparkBaseLifetime = 2.0f;

            explosionManager.CreateSparks(sparkCount, impactPoint, sparkScale, sparkBaseSpeed, velocity, sparkBaseLifetime);
        }

        bool createMetalSparks = UnityEngine.Random.Range(1, 4) == 1;

        if (createMetalSparks == true)
        {
            GameObject asset = groundFxManager.GetCollisionFx(groundMaterial);
            GameObject collisionSparks = fxmanager.RequestFx(asset, impactPoint);

            if (collisionSparks != null)
            {
                collisionSparks.transform.position = impactPoint;
                collisionSparks.transform.localPosition = impactPoint;
                collisionSparks.transform.forward = new Vector3(0.0f, 0.0f, 1.0f);
            }
        }
    }
    private void CarCollisionFx(Collision collision, Vector3 impactPoint, bool firstContact)
    {
        ExplosionFxManager explosionManager = ExplosionFxManager.GetInstance();
        if (explosionManager == null)
        {
            return;
        }

        float impactMagnitude = rigidbody.velocity.magnitude;
        bool createSparks = impactMagnitude > 10.0f;

        if (createSparks == true)
        {
            const float SPARK_SPEED_MINIMUM = 2.0f;
            int sparkCount = firstContact == true ?
                15 : UnityEngine.Random.Range(1, 5);

            float sparkScale = UnityEngine.Random.Range(0.5f, 1.0f);
            float sparkBaseSpeed = UnityEngine.Random.Range(0.0f, SPARK_SPEED_MINIMUM);
            Vector3 velocity = rigidbody.velocity * 0.5f;
            float sparkBaseLifetime = UnityEngine.Random.Range(1.0f, 2.0f);

            explosionManager.CreateSparks(sparkCount, impactPoint, sparkScale, sparkBaseSpeed, velocity, sparkBaseLifetime);
        }
    }

    private void ExtraMetalSparks()
    {
    }

    private void DoCollisionFx(Collision collision, Vector3 impactPoint, float impactMagnitude, bool firstContact)
    {
        OOB.DeviceGfxPerformance gfxPerfomance = OOB.GetDeviceGfxPerformance();
        if (gfxPerfomance < OOB.DeviceGfxPerformance.Q1_Medium_NonRetina)
        {
            return;
        }

        if (Racer == null)
        {
            return;
        }

        if (Racer.raceStarted == false)
        {
            return;
        }

        if (impactMagnitude <= 0.3f)
        {
            return;
        }

        Rigidbody otherRigidBody = collision.gameObject.rigidbody;
        if (otherRigidBody == null)
        {
            WorldCollisionFx(collision, impactPoint, firstContact);
        }
        else if (otherRigidBody.GetComponent<CarSim>() != null)
        {
            CarCollisionFx(collision, impactPoint, firstContact);
        }
    }

    // OOB
    private void UpdateDamageOut()
    {
    }

    private void EnableOOBShading(bool enabled)
    {
        if (carlightingScript)
        {
            carlightingScript.SetOOB(enabled);
        }

		if (m_racerFx)
		{
			m_racerFx.SetOOB(enabled);
		}
    }
    // OOB
    [RPC]
    private void TurnOnOutOfBounds()
    {
        print("TurnOnOutOfBounds() " + GetOwnerName());
        Racer.playerGameData.isOutOfBounds = true;
		Racer.playerGameData.justPortaled = false;

        okToLeaveOutofBounds = false;
        requestOutofBoundsExit = false;
        CarConfig carConfig = VehicleInstance.GetCarConfig();

        if (carConfig.Upgrade_special_PSPlus1)
        {
            outOfBoundsTimer = carSimTuneValues.OUT_OF_BOUNDS_DURATION_EXTENDED;
            outOfBoundsDuration = carSimTuneValues.OUT_OF_BOUNDS_DURATION_EXTENDED;

        }
        else
        {
            outOfBoundsTimer = carSimTuneValues.OUT_OF_BOUNDS_DURATION_DEFAULT;
            outOfBoundsDuration = carSimTuneValues.OUT_OF_BOUNDS_DURATION_DEFAULT;
        }

        VehicleSeparation vehicleSeparation = gameObject.GetComponentInChildren<VehicleSeparation>();

        if (vehicleSeparation)
            vehicleSeparation.Reset();

        OOB.SetObjectLayerToType(gameObject, "VehicleOutOfBounds");
        
        if (Racer is RacerPlayer)
        {
            if (postFX != null)
            {
                postFX.SetOOB(true);
            }
            else
            {
                DebugAssert.Assert(false, "Call Jordan maybe.  PostFX isn't initialized (?)");
            }
        }

        EnableOOBShading(true);
        DisplayOutOfBoundsMessage();

		Transform bombAttach = OOB.FindBone( this.gameObject.transform, "Attach_TimeBomb" );
		if ( bombAttach != null )
		{
			PowerupTimeBomb[] powerups = bombAttach.gameObject.GetComponentsInChildren<PowerupTimeBomb>();
			for (int i = 0; i < powerups.Length; i++)
			{
				if (powerups[i])
				{
					powerups[i].explodeTimeBomb();
				}
			}
		}

        if(Racer is RacerPlayer)
            oobUIPowerUpPanel.GreyOutPowerup();
    }

    public void TurnOnOutOfBoundsSynced()
    {
        print("TurnOnOutOfBoundsSynced() " + GetOwnerName());
        if (ShouldSync() && networkView.isMine)
        {
            networkView.RPC("TurnOnOutOfBounds", RPCMode.Others);
        }
        TurnOnOutOfBounds();
    }

    [RPC]
    private void TurnOffOutOfBounds()
    {
        print("TurnOffOutOfBounds() " + GetOwnerName());

		Racer.DeactivateAllPortals();

        Racer.playerGameData.isOutOfBounds = false;
        okToLeaveOutofBounds = false;
        requestOutofBoundsExit = false;

        if (Racer is RacerPlayer && postFX != null)
        {
            postFX.SetOOB(false);
        }

        if (Racer.playerGameData.justPortaled == false)
        {
            EnableOOBShading(false);
            OOB.SetObjectLayerToType(gameObject, "Vehicle");
        }
        if(Racer is RacerPlayer)
            oobUIPowerUpPanel.ColorPowerup();
    }

    public void TurnOffOutOfBoundsSynced()
    {
		if (Racer != null) {
			if (Racer.playerGameData.isOutOfBounds == false) {
				return;
			}
			print ("TurnOffOutOfBoundsSynced() " + GetOwnerName ());

			if (ShouldSync () && networkView.isMine) {
				networkView.RPC ("TurnOffOutOfBounds", RPCMode.Others);
			}
			TurnOffOutOfBounds ();
		}
    }

    private void ApplySlowDownAmountBasedOnUpgrades(float slowDown)
	{
        CarConfig carConfig = VehicleInstance.GetCarConfig();
		if (carConfig.Upgrade_special_NoSlow)
            return;

		float customSlowDown = 1.0f;

        switch (carConfig.id)
		{
			case 0:
				if (carConfig.Upgrade_special_Slowdown2)
				{
					customSlowDown = .5f;
				}
				else if (carConfig.Upgrade_special_Slowdown)
				{
					customSlowDown = .75f;
				}
				break;
			case 1:
				if (carConfig.Upgrade_special_Slowdown2)
				{
					customSlowDown = .4f;
				}
				else if (carConfig.Upgrade_special_Slowdown)
				{
					customSlowDown = .7f;
				}
				break;
			case 2:
				if (carConfig.Upgrade_special_Slowdown2)
				{
					customSlowDown = .4f;
				}
				else if (carConfig.Upgrade_special_Slowdown)
				{
					customSlowDown = .7f;
				}
				break;
			case 3:
				if (carConfig.Upgrade_special_Slowdown2)
				{
					customSlowDown = .55f;
				}
				else if (carConfig.Upgrade_special_Slowdown)
				{
					customSlowDown = .8f;
				}
				break;
			case 4:
				if (carConfig.Upgrade_special_Slowdown2)
				{
					customSlowDown = .65f;
				}
				else if (carConfig.Upgrade_special_Slowdown)
				{
					customSlowDown = .85f;
				}
				break;
			case 5:
				if (carConfig.Upgrade_special_Slowdown2)
				{
					customSlowDown = .6f;
				}
				else if (carConfig.Upgrade_special_Slowdown)
				{
					customSlowDown = .8f;
				}
				break;
			case 6:
				if (carConfig.Upgrade_special_Slowdown2)
				{
					customSlowDown = .65f;
				}
				else if (carConfig.Upgrade_special_Slowdown)
				{
					customSlowDown = .85f;
				}
				break;
			case 7:
				if (carConfig.Upgrade_special_Slowdown2)
				{
					customSlowDown = .75f;
				}
				else if (carConfig.Upgrade_special_Slowdown)
				{
					customSlowDown = .5f;
				}
				break;
			default:
				break;
		}

        float newSlowDown = 1.0f - (slowDown * customSlowDown);
        Debug.Log("we are slowing down the car buy a percent of : " + customSlowDown + " for a total slowdown of = " + newSlowDown);
        rigidbody.velocity *= (newSlowDown);
    }



    [RPC]
    private int HitByRailgun(int powerupLevel, float drainAmt, float slowDown, string attackerName, string victimName, int powerUpType, bool isDrop,
        int slowLevel, int drainLevel, NetworkViewID networkViewID)
    {

        print("HitByRailgun() " + GetOwnerName());

        CarConfig carConfig = VehicleInstance.GetCarConfig();
        if (carConfig.Upgrade_special_RailMe)
            drainAmt *= 0.5f;

        Racer.playerGameData.abilityPoints.HitByRailGun(drainAmt);
        ApplySlowDownAmountBasedOnUpgrades(slowDown);

        if (powerupLevel >= 1)
        {
            isHitByRailgun = true;
            hitByRailgunTimer = 0.0f;
        }

        if (m_racerFx)
        {
            m_racerFx.RailGunHitFx(3.0f, powerupLevel, slowLevel, drainLevel);
        }
        RailGunHitLighting(3f);

        if (carAudio)
        {
            carAudio.RailgunHit(powerupLevel, isHitByRailgun);
        }

        if (powerupLevel == 2)
        {
            TurnOffOutOfBoundsSynced();
        }

        DisplayPowerUpHitMessage(attackerName, victimName, (PowerUpType)powerUpType, isDrop, networkViewID);
        GotHit();

        return (int)drainAmt;
    }

    public int HitByRailgunSynced(int powerupLevel, float drainAmt, float slowDown, string attackerName, string victimName, int powerUpType, bool isDrop, int slowLevel, int drainLevel,
        NetworkViewID networkViewID)
    {
        print("HitByRailgunSynced() " + GetOwnerName());

        if (ShouldSync() && networkView.isMine)
        {
            networkView.RPC("HitByRailgun", RPCMode.Others, powerupLevel, drainAmt, slowDown, attackerName, victimName, powerUpType, isDrop, slowLevel, drainLevel, networkViewID);
        }
        return HitByRailgun(powerupLevel, drainAmt, slowDown, attackerName, victimName, powerUpType, isDrop, slowLevel, drainLevel, networkViewID);
    }

    public void HitByDissipatorShockSynced(int newPowerupLevel, string attackerName, string victimName, int powerUpType, bool isDrop, NetworkViewID networkViewID)
    {
        print("HitByDissipatorShockSynced() " + GetOwnerName());

        if (ShouldSync())
        {
            networkView.RPC("HitByDissipatorShock", RPCMode.Others, newPowerupLevel, attackerName, victimName, powerUpType, isDrop, networkViewID);
        }
        HitByDissipatorShock(newPowerupLevel, attackerName, victimName, powerUpType, isDrop, networkViewID);
    }

    [RPC]
    public void HitByDissipatorShock(int newPowerupLevel, string attackerName, string victimName, int powerUpType, bool isDrop, NetworkViewID networkViewID)
    {
        print("HitByDissipatorShock() " + GetOwnerName());

        if (newPowerupLevel < 0)
        {
            VehicleAnimManager vehicleAnimManager = gameObject.GetComponent<VehicleAnimManager>();

            if (vehicleAnimManager)
            {
                vehicleAnimManager.PlayRetractAnimation();
            }

            if (Racer is RacerPlayer)
            {
                oobUIPowerUpPanel uiPanel = oobUIPowerUpPanel.GetInstance();

                if (uiPanel)
                {
                    uiPanel.ClearPowerUp();
                }
            }
            Racer.VehicleInstance.currentPowerUp = PowerUpType.OOB_POWERUPTYPE_NONE;
            Racer.VehicleInstance.nPowerUpLevel = 0;
        }
        else
        {
            Racer.VehicleInstance.nPowerUpLevel = newPowerupLevel;
            if (Racer is RacerPlayer)
            {
                oobUIPowerUpPanel.LevelDownPowerup(newPowerupLevel);
            }
        }

        DisplayPowerUpHitMessage(attackerName, victimName, (PowerUpType)powerUpType, isDrop, networkViewID);
    }

    public void TurnOnJustDeathReset()
    {
        Racer.playerGameData.justDeathReset = true;
        if (!racer.playerGameData.isOutOfBounds)
        {
            TurnOnJustPortaled();
        }
    }

    // Just Portaled
    public void TurnOnJustPortaled()
    {
        Racer.playerGameData.justPortaled = true;
        justPortaledTimer = 0.0f;
        OOB.SetObjectLayerToType(gameObject, "VehicleJustPortaled");
        EnableOOBShading(true);

        if (m_racerFx)
        {
            m_racerFx.JustWentThroughPortal();
        }
    }

    public void TurnOffJustPortaled()
    {
        Racer.playerGameData.justPortaled = false;
        Racer.playerGameData.justDeathReset = false;
        okToLeaveOutofBounds = false;
        requestOutofBoundsExit = false;
        
        OOB.SetObjectLayerToType(gameObject, "Vehicle");
        EnableOOBShading(false);
    }

    private void UpdateOutofBounds()
    {
        if (Racer)
        {
            Racer.UpdateOutOfBounds(this);
        }
    }

    private void UpdateCarStatus()
    {
        if (Racer)
        {
            if (Racer.playerGameData.justPortaled == true)
            {
                justPortaledTimer += Time.deltaTime;

                if (justPortaledTimer > JUST_PORTALED_DURATION && requestOutofBoundsExit == false)
                {
                    VehicleSeparation vehicleSeparation = gameObject.GetComponentInChildren<VehicleSeparation>();
                    if(vehicleSeparation)
                        vehicleSeparation.Activate();
                }

                if (okToLeaveOutofBounds == true)
                {
                    TurnOffJustPortaled();
                }
            }
            else if (Racer.playerGameData.isOutOfBounds == true)
            {
                outOfBoundsTimer -= Time.deltaTime;
                if (outOfBoundsTimer < 0.0f && requestOutofBoundsExit == false)
                {
                    VehicleSeparation vehicleSeparation = this.gameObject.GetComponentInChildren<VehicleSeparation>();
                    if(vehicleSeparation)
                        vehicleSeparation.Activate();
                }
                else
                {
                    UpdateOutofBounds();
                }

                if (okToLeaveOutofBounds == true)
                {
                    TurnOffOutOfBoundsSynced();
                }
            }
        }

        // Railgun            
        {
            if (isHitByRailgun)
            {
                hitByRailgunTimer += Time.deltaTime;

                if (hitByRailgunTimer > carSimTuneValues.HITBYRAILGUN_DURATION)
                {
                    isHitByRailgun = false;
                }
                if (carAudio)
                {
                    carAudio.RailgunLightningStopped();
                }
            }
        }

        // On Fire
        if (isOnFire || isOnFireFake)
        {
            onFireTimer += Time.deltaTime;

            if (Racer is RacerPlayer && isOnFire)
            {
                FxManager fxmanager = FxManager.GetInstance();
                if (fxmanager != null)
                {
                    fxmanager.SetHeatAmount(1.0f);
                }
            }

            if (onFireTimer > carSimTuneValues.ON_FIRE_DURATION)
            {
                isOnFire = false;
                isOnFireFake = false;
                carSimTuneValues.dragMultiplier.z = 0.8f;

                if (m_racerFx)
                {
                    m_racerFx.SetOnFire(false, 0.0f);
                }

                carlightingScript.SetCharred(false, 0.0f);

                onFireTimer = 0.0f;
            }
        }
        //reset the red overlay
        else if (Racer is RacerPlayer)
        {
            FxManager fxmanager = FxManager.GetInstance();
            if (fxmanager != null)
            {
                fxmanager.SetHeatAmount(0.0f);
            }
        }

        // Airborne...
        if (carAudio)
        {
            if (Racer && Racer.playerGameData.justPortaled)
            {
                carAudio.PlayPortalSound();
            }

            carAudio.airborne = isAirborne;

            if (OldAirborn && !isAirborne)
            {
                if (carAudio.isPlayer)
                {
                    DratanoAudioFilter filter = Camera.main.GetComponent<DratanoAudioFilter>();
                    if ( filter != null )
                    {
                        filter.FilterFromTo(0.0f, 0.0f, 0.0f);
                    }
                    carAudio.StopWind();
                }
                carAudio.PlayVehicleLand(Mathf.Min(1.0f, AirbornTimer / 4.0f));
            }
            OldAirborn = isAirborne;

            if (isAirborne)
            {
                AirbornTimer += Time.deltaTime;
                if (Racer is RacerPlayer)
                {
                    DratanoAudioFilter filter = Camera.main.GetComponent<DratanoAudioFilter>();
                    if ( filter != null && AirbornTimer > 0.2)
                    {
                        carAudio.StartWind();
                        if (AirbornTimer - 0.2f >= filter.FilterValue)
                        {
                            filter.FilterFromTo(AirbornTimer - 0.5f, 0.0f, 0.4f);
                        }
                    }
                }
            }
            else
            {
                AirbornTimer = 0.0f;
            }
        }
    }

    public void ChangeTopSpeedMph(float newTopSpeedInMilesPerHour)
    {
        carSimTuneValues.topSpeed = Convert_Miles_Per_Hour_To_Meters_Per_Second(newTopSpeedInMilesPerHour);
        SetupGears();
    }

    public void HitPickupBoxSynced(int powerupType)
    {
        print("HitPickupBoxSynced() " + GetOwnerName());

        bool queueIt = gameObject.GetComponent<VehicleAnimManager>().waitToDeploy;

        if (ShouldSync() && networkView.isMine)
        {
            networkView.RPC("GivePickUp", RPCMode.Others, powerupType, queueIt);
        }
        GivePickUp(powerupType, queueIt);
    }

    [RPC]
    private void GivePickUp(int powerupType, bool queueIt)
    {
        PowerUpType powerup = (PowerUpType)powerupType;

        print("GivePickUp() " + powerup + " to " + GetOwnerName() + ", queueIt=" + queueIt + ", waitToDeploy=" + gameObject.GetComponent<VehicleAnimManager>().waitToDeploy);

        if (!queueIt || !gameObject.GetComponent<VehicleAnimManager>().waitToDeploy)
        {
            if (gameObject.GetComponent<VehicleAnimManager>().waitToDeploy)
            {
                print("GivePickUp() Forcing off waitToDeploy -- " + GetOwnerName() + "'s " + powerup + " was not supposed to be queued");
                gameObject.GetComponent<VehicleAnimManager>().waitToDeploy = false;
            }

            switch (powerup)
            {
                case PowerUpType.OOB_POWERUPTYPE_ROCKET:
                    RacePickup.PickupRocketLauncher(this);
                    break;
                case PowerUpType.OOB_POWERUPTYPE_PORTAL:
                    RacePickup.PickupPortalGenerator(this);
                    break;
                case PowerUpType.OOB_POWERUPTYPE_TIMEBOMB:
                    RacePickup.PickupTimeBomb(this);
                    break;
                case PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER:
                    RacePickup.PickupFlameThrower(this);
                    break;
                case PowerUpType.OOB_POWERUPTYPE_RAILGUN:
                    RacePickup.PickupRailGun(this);
                    break;
                case PowerUpType.OOB_POWERUPTYPE_DISSIPATOR:
                    RacePickup.PickupDissipator(this);
                    break;
            }
        }
        else
        {
            print("GivePickUp() queuing " + GetOwnerName() + "'s " + powerup + " for later");
            VehicleInstance.currentPowerUp = (PowerUpType)powerupType;
        }
    }

    [RPC]
    private void GivePickUpOnLateJoin(int powerupType, int powerupLevel)
    {
        print("GivePickUpOnLateJoin: giving " + (PowerUpType)powerupType + " level=" + powerupLevel + " to " + GetOwnerName());
        GivePickUp(powerupType, false);
        VehicleInstance.currentPowerUp = (PowerUpType)powerupType;
        VehicleInstance.nPowerUpLevel = powerupLevel;
        if (powerupLevel > 0)
        {
            UpdatePowerupGraphics(powerupType);
        }
    }

    public void UpdatePowerupGraphicSynced(int powerupType)
    {
        print("UpdatePowerupGraphicSynced() " + GetOwnerName());
        if (ShouldSync() && networkView.isMine)
        {
            networkView.RPC("UpdatePowerupGraphics", RPCMode.Others, powerupType);
        }
        UpdatePowerupGraphics(powerupType);
    }

    [RPC]
    private void UpdatePowerupGraphics(int powerupType)
    {
        PowerUpType powerup = (PowerUpType)powerupType;

        switch (powerup) 
        {
            case PowerUpType.OOB_POWERUPTYPE_ROCKET:
                UpdatePowerupRocket();
                break;
            case PowerUpType.OOB_POWERUPTYPE_RAILGUN:
                UpdatePowerupRailgun();
                break;
            case PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER:
                UpdatePowerupFlameThrower();
                break;
            case PowerUpType.OOB_POWERUPTYPE_PORTAL:

                UpdatePowerupWarpgun();
                break;
            default:
                break;
        }
    }

    private void UpdatePowerupFlameThrower() 
    {
        int newPowerupLevel = Racer.VehicleInstance.nPowerUpLevel;

        FlamethrowerController flames = Racer.VehicleInstance.Vehicle.GetComponentInChildren<FlamethrowerController>();
        if (flames != null)
        {
            switch (newPowerupLevel)
            {
                case 0:
                    flames.TurnOnBottles(false, false, false);
                    break;
                case 1:
                    flames.TurnOnBottles(true, false, false);
                    break;
                case 2:
                    flames.TurnOnBottles(true, true, true);
                    break;
            }
        }
    }

    private void UpdatePowerupRocket()
    {
        VehicleAnimManager vehicleAnimManager = gameObject.GetComponent<VehicleAnimManager>();

        if (vehicleAnimManager)
        {
            for (int i = 0; i < vehicleAnimManager.GetFakeWeaponCount(); i++)
            {
                GameObject rocket = vehicleAnimManager.GetFakeWeapon(i);
                PowerupRocket rocketScriptPtr = rocket.GetComponent<PowerupRocket>();

                if (rocketScriptPtr != null)
                {
                    float offAmt = 0.15f;
                    float zAmt = -0.735f;
                    rocketScriptPtr.CreateHomingBlink(rocket.transform, new Vector3(offAmt, 0.0f, zAmt), 0);
                    rocketScriptPtr.CreateHomingBlink(rocket.transform, new Vector3(0.0f, offAmt, zAmt), 1);
                    rocketScriptPtr.CreateHomingBlink(rocket.transform, new Vector3(-offAmt, 0.0f, zAmt), 2);
                    rocketScriptPtr.CreateHomingBlink(rocket.transform, new Vector3(0.0f, -offAmt, zAmt), 3);
                }
            }
        }
    }

    private void UpdatePowerupRailgun()
    {
        int newPowerupLevel = Racer.VehicleInstance.nPowerUpLevel;
        VehicleAnimManager vehicleAnimManager = gameObject.GetComponent<VehicleAnimManager>();

        if (vehicleAnimManager)
        {
            for (int i = 0; i < vehicleAnimManager.GetLauncherCount(); i++)
            {
                GameObject launcher = vehicleAnimManager.GetLauncher(i);

                if (newPowerupLevel == 2)
                {
                    WeaponColorizer wpnColorz = launcher.GetComponent<WeaponColorizer>();
                    if (wpnColorz != null)
                    {
                        wpnColorz.MakeRailgunOOB();
                    }
                }
                if (newPowerupLevel == 1 && m_racerFx)
                {
                    m_racerFx.TurnOnRailgunIdleLightning(i);
                }
            }
        }
    }

    private void UpdatePowerupWarpgun()
    {
        VehicleAnimManager vehicleAnimManager = gameObject.GetComponent<VehicleAnimManager>();

        if (vehicleAnimManager != null)
        {
            GameObject launcher = vehicleAnimManager.GetLauncher(0);
            if (launcher != null)
            {
                RacePickup.SetWarpgunSkin(launcher, this);
            }
        }
    }

    public void RailGunHitLighting(float duration)
    {
        if (carlightingScript)
        {
            carlightingScript.RailGunHitLighting(duration);
        }
    }

    public void MakeExhaustFire(float duration)
    {
        exhaustFlames = true;
        exhaustFlamesTimeout = Time.time + duration;
    }

    public void MakeTireTracks(float duration)
    {
        if (m_racerFx)
        {
            m_racerFx.MakeTireTracks(duration);
        }
    }

    public bool CheckIfDissipatorIsOn(PowerUpType type)
    {
        if (Racer.playerGameData.isProtectedByDissipator == true)
        {
            PowerupDissipator powerupDissipator = gameObject.GetComponentInChildren<PowerupDissipator>();
            if (powerupDissipator)
            {
                powerupDissipator.BlockAttack(type);
            }
            return true;
        }

        return false;
    }

    public void DisplayPowerUpPickupMessage(PowerUpType weaponPickedUp)
    {

        oobUIMessageQueue msg = oobUIMessageQueue.GetInstance();

        if (msg && Racer is RacerPlayer)
        {
            string msgString = null;

            switch( weaponPickedUp )
            {
                case PowerUpType.OOB_POWERUPTYPE_PORTAL:
				msgString = Language.Get( "Warp gun activated" );
                msg.AddMessage(msgString, oobUIMessageQueue.DisplayMessagePriority.DISPLAY_MESSAGE_PRIORITY_HIGH, oobUIMessageQueue.MessageImageType.UI_MESSAGE_PORTAL, oobUIMessageQueue.eLogMessage.YES );
                break;
                case PowerUpType.OOB_POWERUPTYPE_ROCKET:
				msgString = Language.Get( "Rocket launcher activated" );
                msg.AddMessage(msgString, oobUIMessageQueue.DisplayMessagePriority.DISPLAY_MESSAGE_PRIORITY_HIGH, oobUIMessageQueue.MessageImageType.UI_MESSAGE_ROCKET, oobUIMessageQueue.eLogMessage.YES );
                break;
                case PowerUpType.OOB_POWERUPTYPE_TIMEBOMB:
				msgString = Language.Get( "Time bomb launcher activated" );
                msg.AddMessage(msgString, oobUIMessageQueue.DisplayMessagePriority.DISPLAY_MESSAGE_PRIORITY_HIGH, oobUIMessageQueue.MessageImageType.UI_MESSAGE_TIMEBOMB, oobUIMessageQueue.eLogMessage.YES );
                break;
                case PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER:
				msgString = Language.Get( "Flamethrower activated" );
                msg.AddMessage(msgString, oobUIMessageQueue.DisplayMessagePriority.DISPLAY_MESSAGE_PRIORITY_HIGH, oobUIMessageQueue.MessageImageType.UI_MESSAGE_FLAMETHROWER, oobUIMessageQueue.eLogMessage.YES );
                break;
                case PowerUpType.OOB_POWERUPTYPE_RAILGUN:
				msgString = Language.Get( "Railgun activated" );
                msg.AddMessage(msgString, oobUIMessageQueue.DisplayMessagePriority.DISPLAY_MESSAGE_PRIORITY_HIGH, oobUIMessageQueue.MessageImageType.UI_MESSAGE_RAILGUN, oobUIMessageQueue.eLogMessage.YES );
                break;
            }
        }
    }

    public void DisplayPowerUpHitMessage(string attackerName, string victimName, PowerUpType weaponUsed, bool isDrop, NetworkViewID networkViewID)
    {
        oobUIMessageQueue msg = oobUIMessageQueue.GetInstance();

        if (msg)
        {
            if (Racer is RacerPlayer && Racer.reliableSyncData.raceFinished == false)
            {
                if (scoreBonusManager != null)
                {
                    scoreBonusManager.FormatWeaponString(attackerName, victimName, weaponUsed, isDrop, false);
                }
                else
                {
                    Debug.Log("no score manager!!");
                }
            }
            else
            {
                NetworkviewCheckIfWeHitWithPowerup(attackerName, victimName, weaponUsed, isDrop, networkViewID);
            }
        }
    }

    private bool NetworkviewCheckIfWeHitWithPowerup(string attackerName, string victimName, PowerUpType weaponUsed, bool isDrop, NetworkViewID networkViewID)
    {
        if (networkViewID != NetworkViewID.unassigned && isDrop)
        {
            NetworkView netView = NetworkView.Find(networkViewID);
            if (netView)
            {
                GameObject dropPowerup = netView.gameObject;
                if (dropPowerup)
                {
                    PowerupBase powerupBase = dropPowerup.GetComponent<PowerupBase>();
                    if (powerupBase)
                    {
                        CarSim ownerSim = powerupBase.owner.GetComponent<CarSim>();
                        if (ownerSim && ownerSim != this)
                        {
                            Racer attacker = ownerSim.Racer;
                            if (attacker && attacker is RacerPlayer)
                            {
                                ((RacerPlayer)attacker).IncreasePowerupHit(attackerName, victimName, weaponUsed, isDrop, true);
                                return true;
                            }
                        }
                    }
                }
            }
        }

        return false;
    }

    public void DisplayFinishedLapMessage(int lapCompleted)
    {
        oobUIMessageQueue msg = oobUIMessageQueue.GetInstance();

        if (msg && Racer is RacerPlayer)
        {
			string msgString = Language.Get("hudmessage_lap_completed").Replace ("{1}", lapCompleted.ToString());
            msg.AddMessage(msgString, oobUIMessageQueue.DisplayMessagePriority.DISPLAY_MESSAGE_PRIORITY_MID, oobUIMessageQueue.MessageImageType.UI_MESSAGE_NONE, oobUIMessageQueue.eLogMessage.YES);
        }
    }

    private void DisplayOutOfBoundsMessage()
    {
        oobUIMessageQueue msg = oobUIMessageQueue.GetInstance();

        if (msg && Racer is RacerPlayer)
        {
			string msgString = Language.Get( "Phase Shift Warps active" );
            msg.AddMessage(msgString, oobUIMessageQueue.DisplayMessagePriority.DISPLAY_MESSAGE_PRIORITY_HIGH, oobUIMessageQueue.MessageImageType.UI_MESSAGE_NONE, oobUIMessageQueue.eLogMessage.YES);
        }
    }

    private void DisplayFirePowerupMessage()
    {
        oobUIMessageQueue msg = oobUIMessageQueue.GetInstance();

        if (msg && Racer is RacerPlayer)
        {
			string msgString = Language.Get("Press F to fire power up");
			msg.AddMessage(msgString, oobUIMessageQueue.DisplayMessagePriority.DISPLAY_MESSAGE_PRIORITY_LOW, oobUIMessageQueue.MessageImageType.UI_MESSAGE_NONE, oobUIMessageQueue.eLogMessage.NO );
        }
    }

    private void DisplayFireAbilityMessage()
    {
        oobUIMessageQueue msg = oobUIMessageQueue.GetInstance();

        if (msg && Racer is RacerPlayer)
        {
			string msgString = Language.Get("Press SPACE to Phase Shift");
            msg.AddMessage(msgString, oobUIMessageQueue.DisplayMessagePriority.DISPLAY_MESSAGE_PRIORITY_LOW, oobUIMessageQueue.MessageImageType.UI_MESSAGE_NONE, oobUIMessageQueue.eLogMessage.NO);
        }
    }

    private void DisplayPowerupNotReadyMessage()
    {
        oobUIMessageQueue msg = oobUIMessageQueue.GetInstance();

        if (msg && Racer is RacerPlayer)
        {
			string msgString = Language.Get("No power up to fire");
            msg.AddMessage(msgString, oobUIMessageQueue.DisplayMessagePriority.DISPLAY_MESSAGE_PRIORITY_MID, oobUIMessageQueue.MessageImageType.UI_MESSAGE_NONE, oobUIMessageQueue.eLogMessage.YES);
        }
    }

    private void DisplayOutOfBoundsNotReadyMessage()
    {
        oobUIMessageQueue msg = oobUIMessageQueue.GetInstance();

        if (msg && Racer is RacerPlayer)
        {
			string msgString = Language.Get("Phase Shift is not ready");
            msg.AddMessage(msgString, oobUIMessageQueue.DisplayMessagePriority.DISPLAY_MESSAGE_PRIORITY_MID, oobUIMessageQueue.MessageImageType.UI_MESSAGE_NONE, oobUIMessageQueue.eLogMessage.YES);
        }
    }

    public void DisplayOutOfBoundsChargedMessage()
    {
        oobUIMessageQueue msg = oobUIMessageQueue.GetInstance();

        if (msg && Racer is RacerPlayer)
        {
			string msgString = Language.Get("Phase Shift charged");
            msg.AddMessage(msgString, oobUIMessageQueue.DisplayMessagePriority.DISPLAY_MESSAGE_PRIORITY_HIGH, oobUIMessageQueue.MessageImageType.UI_MESSAGE_NONE, oobUIMessageQueue.eLogMessage.YES);
        }
    }

    public void TriggerTimeBombExplosionIfAttached(GameObject hitObject)
    {
        Transform[] destinationAttachPoint = new Transform[1];
        destinationAttachPoint[0] = OOB.FindBone(hitObject.transform, "Attach_TimeBomb");
        if (destinationAttachPoint[0])
        {
            PowerupTimeBomb[] powerups = destinationAttachPoint[0].gameObject.GetComponentsInChildren<PowerupTimeBomb>();
            foreach (PowerupTimeBomb prefab in powerups)
            {
                prefab.explodeTimeBomb();
            }
        }
    }

    public void TriggerTimeBombExplosionIfAttachedSynced(GameObject hitObject)
    {
        if (ShouldSync())
        {
            CarSim hitSim = hitObject.GetComponent<CarSim>();

            // This hack is for when we do the powerup collision offset getting first.
            if (!hitSim && hitObject.gameObject.transform.parent)
            {
                hitSim = hitObject.gameObject.transform.parent.gameObject.GetComponent<CarSim>();
            }

            networkView.RPC("FindTimeBombOwnerAndExplode", RPCMode.Others, hitSim.VehicleInstance.Vehicle.networkView.viewID);
        }
        TriggerTimeBombExplosionIfAttached(hitObject);
    }

    [RPC]
    protected void FindTimeBombOwnerAndExplode(NetworkViewID ownerViewId)
    {
        GameObject powerupVictim = null;
        foreach (var racer in RacerManager.GetInstance().racers)
        {
            if (racer == null) continue;

            if (racer.VehicleInstance.Vehicle.networkView.viewID == ownerViewId)
            {
                powerupVictim = racer.VehicleInstance.Vehicle;
                break;
            }
        }
        TriggerTimeBombExplosionIfAttached(powerupVictim);
    }

    public float Convert_Miles_Per_Hour_To_Meters_Per_Second(float value)
    {
        return value * 0.44704f;
    }

    public float Convert_Meters_Per_Second_To_Miles_Per_Hour(float value)
    {
        return value * 2.2369363f;
    }

    public GameObject LoadWeaponModel(PowerUpType weaponType, Vector3 location, bool stripFx = false)
    {
        int level = 0;
        string weaponPrefab = null;
        GameObject asset = null;

        switch (weaponType)
        {
            case PowerUpType.OOB_POWERUPTYPE_TIMEBOMB:
                level = VehicleInstance.nPowerUpLevel;
                weaponPrefab = powerupTimeBombPrefabNames[level];
                asset = sm_PreloadedWeapons[(int)weaponType, level];
                break;
            case PowerUpType.OOB_POWERUPTYPE_ROCKET:
                level = Racer.playerGameData.weaponUpgrades.GetRocketDuration();
                weaponPrefab = powerupRocketPrefabNames[level];
                asset = sm_PreloadedWeapons[(int)weaponType, level];
                break;
            default:
                Debug.Log("CarSim.LoadWeaponModel - unimplemented weapon type");
                break;
        }

        if (asset == null)
        {
            return null;
        }

        GameObject powerup = GameObject.Instantiate(asset, location, Quaternion.identity) as GameObject;
        if (powerup == null)
        {
            Debug.LogError("[projectile_error] LoadWeaponModel " + GetOwnerName() + ": Failed! Could not instantiate prefab " + weaponPrefab);
            return null;
        }

        PowerupBase powerupScript = powerup.GetComponent<PowerupBase>();
        if (powerupScript == null)
        {
            Debug.LogError("[projectile_error] LoadWeaponModel " + GetOwnerName() + ": Failed! powerupScript is null");
            return null;
        }

        powerup.rigidbody.isKinematic = true;
        powerup.collider.enabled = false;

        if (stripFx == true)
        {
            PrefabParticleRegistrator fxRegistrator = powerup.GetComponent<PrefabParticleRegistrator>();

            if (fxRegistrator != null)
            {
                fxRegistrator.RemoveAllEffects();
            }

            TrailRenderer[] trails = powerup.GetComponentsInChildren<TrailRenderer>();
            foreach (TrailRenderer trail in trails)
            {
                Destroy(trail.gameObject);
            }

        }

        powerupScript.SetOwner(VehicleInstance.Vehicle);

        return powerup;
    }

    private bool HaveTheSameSign(float first, float second)
    {
        if (Mathf.Sign(first) == Mathf.Sign(second))
            return true;
        return false;
    }

    private float EvaluateSpeedToTurn(float speed)
    {
        if (speed > maximumSpeedTurnAngleSpeed)
        {
            return maximumSpeedTurnAngle;
        }

        float t = 1 - (speed / maximumSpeedTurnAngleSpeed);
        return maximumSpeedTurnAngle + t * (minimumSpeedTurnAngle - maximumSpeedTurnAngle);
    }

    private float EvaluateNormPower(float normPower)
    {
        if (normPower < 1.0f)
        {
            return 10 - (normPower * 9);
        }
        else
        {
            return 1.9f - (normPower * 0.9f);
        }
    }

    private float GetGearState()
    {
		Vector3 vect = transform.InverseTransformDirection(rigidbody.velocity);
		float minGearSpeed = currentGear == 0 ? 0f : gearSpeeds[currentGear - 1];
		return ((vect.z - minGearSpeed) / (gearSpeeds[currentGear] - minGearSpeed)) * (1 - currentGear * 0.1f) + (currentGear * 0.1f); 
	}

    protected void RemoteRacerJoinedLate(object racerObj)
    {
        if (networkView != null && NetworkManager.IsServer() && VehicleInstance.currentPowerUp != PowerUpType.OOB_POWERUPTYPE_NONE)
        {
            Racer racer = (Racer)racerObj;
            print("RemoteRacerJoinedLate: Syncing current powerup=" + VehicleInstance.currentPowerUp + " owner=" + GetOwnerName() + " on " + networkView.viewID + " to " + racer.Name);
            networkView.RPC("GivePickUpOnLateJoin", racer.networkView.owner, (int)VehicleInstance.currentPowerUp, VehicleInstance.nPowerUpLevel);
        }
    }

    public bool IsRemote()
    {
        return Racer && Racer.IsRemote();
    }

    protected bool ShouldSync()
    {
        bool shouldSync = NetworkManager.IsConnected() && networkView;
        return shouldSync;
    }

    protected string GetOwnerName() // useful for debugging
    {
        if (Racer == null)
        {
            return "'Owner Name Unknown: null Racer'";
        }
        return Racer.Name;
    }

    public void StopAudio()
    {
        if (carAudio)
        {
            carAudio.Stop();
        }
    }
}
