/*
 * Drives a race scene from loading to cleanup as a state machine. Update switches on currentState
 * each frame, and the Begin and Run methods move it on: from PRE_INIT and INIT through the
 * pre-race screens, COUNTDOWN, ENABLECAR and MAINRACELOOP, then to the end-of-race and network
 * lobby states, and finally RACECLEANUP. Awake and Start create helper managers under systemObj,
 * gather splines and checkpoints, and build racerListData. That is the per-racer slot array that
 * every stage reads and writes, up to numRacers. The main loop turns reported checkpoint hits into
 * lap progress and ranks racers every frame. Network races add synced racer data, host RPCs, a
 * seeded start grid and late joiners.
 */
#define DEBUG

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Unity adds a PauseGame component to the same object when this one is attached, and will not let
/// it be removed while RaceLogic is on the object.
/// </summary>
[RequireComponent(typeof(PauseGame))]
public class RaceLogic : MonoBehaviour
{
	#region MemberData

	// - Constants ---------------------------------------------------------------

	public const float COUNTDOWN_SECONDS = 3.0f;
	/// <summary>
	/// Seconds that DoNetworkEndRaceTransition keeps the networked rewards panel up after showing
	/// the rank. After that it dismisses the panel and moves to the end-race lobby.
	/// </summary>
	public const float REWARDS_PANEL_TIME = 12.0f;
	public const float tuneNetSecondsToWaitForLoaders = 20f;

	// - RaceLogic -----------------------------------------------------------------

	public static RaceLogic Instance;
	/// <summary>
	/// Alternate names for three RACESTATE values. Code written against BEGIN_PRERACE,
	/// POST_PRERACE_SIMULATE_START or READY compares against INIT, COUNTDOWN and MAINRACELOOP, the
	/// same values Update switches on.
	/// </summary>
	public static class eRaceState { public const RACESTATE BEGIN_PRERACE = RACESTATE.INIT, POST_PRERACE_SIMULATE_START = RACESTATE.COUNTDOWN, READY = RACESTATE.MAINRACELOOP; }

	/// <summary>
	/// Count of live slots in racerListData; loops run to this value rather than to the array
	/// length. A local race takes it from RaceConfig, and a network race takes it from the gathered
	/// racers. It grows by one when a late joiner is given a brand new slot.
	/// </summary>
	public int numRacers = 1;
	/// <summary>
	/// lapCounter starts at 1, and a racer finishes when the counter goes past this value. With
	/// maxLaps 3, the third crossing of the final checkpoint makes the counter 4, and IsLastLap
	/// returns true. A value of 1 also makes Update pass true as visable to UpdateLapCounter, which
	/// hides the HUD lap text.
	/// </summary>
	public int maxLaps = 1;
	/// <summary>
	/// When set, RunCountdown leaves the countdown on its first frame, and BeginCountdown starts no
	/// countdown music or broadcast. Outside a tutorial, BeginCountdown logs an error about it.
	/// </summary>
	public bool skipCountdown = false;
	public bool isTutorial = false;
	/// <summary>
	/// InitRacerListDataSlot resets every racer's raceSpline to this spline and looks up checkpoint
	/// 0 on it for the racer's first posOfNextCheckpoint.
	/// </summary>
	public Spline startSpline = null;

	// - Other? ------------------------------------------------------------------

	public static GameObject systemObj;

	/// <summary>
	/// Receives every camera push: flyby, countdown, vehicle and post-race. Its debug camera checks
	/// also drive the screenshot mode in RunMainRaceLoop.
	/// </summary>
	private CameraManager cameraManager;
	/// <summary>
	/// Follows whatever transform is assigned to its target. Start adds the shader warmer Camera to
	/// its game object. InitRacerListDataSlot deep-copies the local player's vehicle camera tunings
	/// into it.
	/// </summary>
	private VehicleCameraBase vehicleCamera;

	// - PreRace -----------------------------------------------------------------

	public bool bPreRaceFlyByCamInit = false;
	/// <summary>
	/// Start pauses this flyby, and InitRace pushes it. It then runs in UpdatePreRaceFlybyCamera or
	/// UpdateGoalScreen until its SplineAnimatorCamera passedTime reaches 1 or the player skips.
	/// </summary>
	public Transform preRaceFlybyCamera = null;
	/// <summary>
	/// Shown by DoEndRaceTransition only when a camera manager exists. The vehicle camera's target
	/// is cleared first, so it stops following the car.
	/// </summary>
	public Transform postRaceFlybyCamera = null;
	/// <summary>
	/// Entry 0 is pushed when the countdown begins. At each beep, RunCountdown then pushes the
	/// entry at 2 minus the remaining whole second. With a 3 second countdown, the beeps at seconds
	/// 2, 1 and 0 show entries 0, 1 and 2, for those entries that exist.
	/// </summary>
	public List<Transform> preRaceCountdownCameras = null;
	private Screenshotter screenshotter;
	/// <summary>
	/// Slot whose vehicle the camera follows in screenshot mode. Tab moves it on, and it wraps to 0
	/// past the last slot or at a slot without a vehicle.
	/// </summary>
	private int debugCameraIndex;
	/// <summary>
	/// Extra camera that renders the scene into shaderWarmerRT so race shaders get used before the
	/// race. Update disables it and drops the reference on the first WAITFORLOADCOMPLETE frame of a
	/// local race.
	/// </summary>
	private Camera preraceShaderWarmer = null;
	/// <summary>
	/// 16 by 16 render target for the shader warmer. It is marked DontSave and released with
	/// DestroyImmediate in OnDestroy.
	/// </summary>
	private RenderTexture shaderWarmerRT = null;

	// - Music -------------------------------------------------------------------

	private RaceMusic musicComponent;

	// - Audio -------------------------------------------------------------------

	private AudioSource countdownAudioSource;
	/// <summary>
	/// Plays once when the countdown runs out, in the same frame the state switches to ENABLECAR.
	/// </summary>
	private AudioSource goAudioSource;
	public AudioClip countdownSoundClip;
	public AudioClip goSoundClip;
	/// <summary>
	/// Whole second of the countdown whose beep last played; RunCountdown beeps whenever the
	/// truncated timer differs from it. BeginCountdown starts it at 3, so the first beep sounds as
	/// soon as the timer drops below 3 seconds.
	/// </summary>
	private int currentCountdownSound;

	// - RaceState ---------------------------------------------------------------

	private int _playerIndex = 0;
	/// <summary>
	/// One entry per racer slot. Each holds progress (lap, checkpoint, finish time, position) and
	/// cached references to the racer, its vehicle and its CarSim. Slot order is the order racers
	/// were gathered: in a local race slot 0 is the player, and in a network race local players
	/// come first. That is why playerIndex stays 0.
	/// </summary>
	private RaceStruct[] _racerListData = null;
	/// <summary>
	/// Set by CreatePlayerAndAIConfigForRace, and also forced on for the first challenge race in
	/// SetupRacerList. It selects the challenge pre-race panel and skips player game data setup
	/// when the countdown ends.
	/// </summary>
	private bool _isChallengeRace = false;
	/// <summary>
	/// Read once in Awake from NetworkManager. From then on it chooses between synced and local
	/// timing, progress and UI paths.
	/// </summary>
	private bool _isNetworkRace = false;
	/// <summary>
	/// True only in a network race that NetworkManager reports as joined late. It zeroes the local
	/// racer's countdown and keeps remote racers forced into view until the race is over. It is
	/// cleared if this client becomes host after the start.
	/// </summary>
	private bool _joinedLate = false;

	/// <summary>
	/// Checkpoints whose index is not -1, sorted by index. Several entries can share one index when
	/// they lie on different splines, so a position in this list and a checkpoint index are not the
	/// same thing.
	/// </summary>
	[NonSerialized] public List<RaceCheckpoint> CheckpointList = null;
	/// <summary>
	/// Number of consecutive checkpoint indices from 0 found in Start; indices after a gap are not
	/// counted. A currentCheckpoint that reaches this value means the racer is past the finish.
	/// </summary>
	[NonSerialized] public int checkpointCount = 0;
	/// <summary>
	/// RacePrefabProp children of the Props object; each is Reset when all slots finish
	/// initialising.
	/// </summary>
	private List<RacePrefabProp> propList = null;
	/// <summary>
	/// SplineAnimator children of Props. Their passedTime returns to 0 when initialisation
	/// completes and again when the countdown begins.
	/// </summary>
	private List<SplineAnimator> splinePropList = null;
	/// <summary>
	/// Every Spline under the Race object. Synced raceSplineIndex values from other clients index
	/// into this set.
	/// </summary>
	private Splines _splines = null;
	/// <summary>
	/// Vehicle type per slot in a local race. ClearPickedCars sizes it to numRacers, and
	/// SetPickedCar fills it.
	/// </summary>
	private string[] pickedCarTypes = null;
	
	// Don't set this directly, use the 'currentState' property as the setter
	// logs state changes and resets the state timer.
	private RACESTATE _currentState = RACESTATE.PRE_INIT;
	
	// - RaceToNextRaceSynchronization Sequence ----------------------------------

	private bool loadingNewRace = false;

	// - Network -----------------------------------------------------------------

	private static float _tuneNetSecondsToWaitForRaceStart = 3.0f;
	/// <summary>
	/// Force-end delay the server sends to everyone after a finish is processed.
	/// </summary>
	private static float _tuneNetSecondsToWaitForRaceEnd = 30.0f;
	/// <summary>
	/// Post-race lobby length the server sends once nobody is still racing or the force-end
	/// countdown reaches zero.
	/// </summary>
	private static float _tuneNetMinimumSecondsForRaceResultScreen = 26.0f;
	/// <summary>
	/// Spline and pickup layout. It is handed to every racer as raceLayoutData, and EnableRacer
	/// also uses it to turn on race boosters.
	/// </summary>
	private RaceObjects raceObjects = null;
	public bool isTutorialRace = false;
	/// <summary>
	/// Set true on every InitRace pass and false by DoEndRaceTransition.
	/// </summary>
	public bool updateRaceTimer = false;

	/// <summary>
	/// Raised when the local player completes a lap or a teleport sets a lap. Update then calls
	/// UpdateLapCounter, which clears it again.
	/// </summary>
	private bool shouldUpdateLapCounter = false;
	/// <summary>
	/// Lap last written to the HUD. -1 forces the next UpdateLapCounter call to redraw, which
	/// BeginCountdown relies on.
	/// </summary>
	private int lastCurrentLap = -1;
	/// <summary>
	/// Set in FixedUpdate once start grid positions are applied. RunNetWaitingForRaceStartTime will
	/// not begin the countdown before that, and SetupRacerList clears it for each race.
	/// </summary>
	private bool networkStartGridSetup = false;
	/// <summary>
	/// Hashed network view IDs in start grid order. The host builds it in
	/// DetermineInitialNetworkStartGrid; SetInitialStartGridConfigFromString rebuilds it from the
	/// host's string.
	/// </summary>
	private List<int> initialNetworkStartGridConfig = null;
	/// <summary>
	/// Network.time when the network pre-race panel appeared. A late joiner keeps its panel up
	/// until 3 seconds after this.
	/// </summary>
	private double preraceNetworkPanelStartTime = 0.0;

	/// <summary>
	/// Backing field for the lazily found endRaceLobby property; stays null until the lobby object
	/// is found.
	/// </summary>
	private oobUIEndRaceLobby _endRaceLobby = null;

	// - Join Late ---------------------------------------------------------------

	private MessageFxDisplayer msgFxDisplayer;
	/// <summary>
	/// Effect loaded once by SetupRacerList when this client joined a network race late.
	/// </summary>
	private GameObject m_JoinedLateMsgFx = null;

	/// <summary>
	/// Remote racers flagged joinedLate. InsertLateJoiners refreshes it on every main loop frame.
	/// </summary>
	private List<Racer> lateJoinList = new List<Racer>();
	public float SECONDS_TO_SHOW_JOINED_LATE_MSG = 6.0f; //show msg for 6 secs, can be changed in editor

	// - Misc --------------------------------------------------------------------

	public bool demo_EndlessRace = false;
	/// <summary>
	/// While set, every InitRace pass shows the pre-race UI again. RunEnableCar passes it to
	/// SinglePlayer.RaceStarted and then clears it.
	/// </summary>
	public bool isRestartedRace = false;
	/// <summary>
	/// Stops RunRaceOver from broadcasting OnRaceOver more than once per race; RunEnableCar clears
	/// it for the next race.
	/// </summary>
	private bool m_haveRunRaceOverAlready = false;
	/// <summary>
	/// Found in Start, and null when the scene has no PlayerProfileData object. Most uses check for
	/// null; ShowPreRaceUI's challenge path does not.
	/// </summary>
	private PlayerProfileData playerProfileData;
	/// <summary>
	/// Realtime at which a client stuck waiting for the race start logs its state and queries the
	/// host. It is null whenever no such wait is pending.
	/// </summary>
	private float? nextTimeToQueryHostsState;

	/// <summary>
	/// TutorialManager found by the tutorial message helpers. The tutorial wait states in Update
	/// poll its printMsg flag.
	/// </summary>
	private TutorialManager msgManager = null;

	#endregion // MemberData

	//- MemberProperties ----------------------------------------------------------------
	public float raceTimer { get; protected set; }

	/// <summary>
	/// Sets the race clock directly. In a network race, UpdateRaceTimer overwrites it from the
	/// synced start time on every main loop frame.
	/// </summary>
	public void SetRaceTimer(float time)
	{
		raceTimer = time;
	}

	/// <summary>
	/// Seconds since the last real state change. Update adds deltaTime every frame, the
	/// currentState setter resets it, and UpdatePreRaceFlybyCamera resets it for its repeating
	/// hint.
	/// </summary>
	public float stateTimer { get; protected set; }

	/// <summary>
	/// Read-only views of the static tuning delays sent in the race start, force-end and post-race
	/// lobby RPCs.
	/// </summary>
	public float tuneNetSecondsToWaitForRaceStart
	{
		get 
		{ 
			return RaceLogic._tuneNetSecondsToWaitForRaceStart; 
		}
	}

	public float tuneNetSecondsToWaitForRaceEnd
	{
		get { return RaceLogic._tuneNetSecondsToWaitForRaceEnd; }
	}

	public float tuneNetMinimumSecondsForRaceResultScreen
	{
		get { return RaceLogic._tuneNetMinimumSecondsForRaceResultScreen; }
	}

	public int playerIndex
	{
		get { return _playerIndex; }
		private set { _playerIndex = value; }
	}

	public RaceStruct[] racerListData
	{
		get { return _racerListData; }
		private set { _racerListData = value; }
	}

	public bool isChallengeRace
	{
		get { return _isChallengeRace; }
		private set { _isChallengeRace = value; }
	}

	public bool isNetworkRace
	{
		get { return _isNetworkRace; }
		private set { _isNetworkRace = value; }
	}

	public bool joinedLate
	{
		get { return _joinedLate; }
		set { _joinedLate = value; }
	}

	public string raceSceneName { get; protected set; }

	/// <summary>
	/// The current high-level race state.
	/// The setter logs state changes and resets 'stateTimer'
	/// </summary>
	public RACESTATE currentState
	{
		get { return _currentState; }
		set	
		{
			// Assigning the value it already holds does nothing. The state timer keeps counting
			// and no log line is written, so repeated assignments per frame are harmless.
			if( _currentState != value )
			{
				Logger.AddMessage("RaceLogic state changed: " + _currentState + " --> " + value, Logger_Message.eRemoteLog.YES);
				_currentState = value;
				stateTimer = 0.0f;
			}
		}
	}

	public Splines splines
	{
		get { return _splines; }
		private set { _splines=value; }
	}

	private oobUIEndRaceLobby endRaceLobby
	{
		get
		{
			// The scene is searched again on every access until the lobby object is found. In a
			// network race, each failed search logs an error.
			if( _endRaceLobby == null )
			{
				GameObject obj = GameObject.Find("oobUIEndRaceLobby");
				if( obj )
				{
					_endRaceLobby = obj.GetComponent<oobUIEndRaceLobby>();
				}
				
				if( isNetworkRace && !_endRaceLobby )
				{
					Debug.LogError("No end race lobby object??");
				}
			}
			return _endRaceLobby;
		}
	}

	public void SetCurrentCheckpoint(RaceStruct racer)
	{
		// Caches the checkpoint object for the racer's current checkpoint, using currentCheckpoint
		// as a position in CheckpointList. An index at or past checkpointCount leaves the previous
		// node in place.
		if (racer.currentCheckpoint < checkpointCount)
		{
			racer.currentCheckpointNode = CheckpointList[racer.currentCheckpoint].gameObject;
		}
	}

	public bool IsRacerFinished(Racer ourRacer)
	{
		// Linear search over the live slots; a racer that is not in the list reports false.
		for (int i = 0; i < numRacers; ++i)
		{
			if (racerListData[i].racer == ourRacer)
			{
				return racerListData[i].finished;
			}
		}
		return false;
	}
	
	public Spline GetCurrentCheckpointSpline(Racer ourRacer)
	{
		// For the racer's current checkpoint index, it first looks for the checkpoint that lies on
		// the racer's own raceSpline. Failing that, it takes the first main-path checkpoint with
		// that index. If neither exists, it logs a synced failure and falls through to null; a
		// racer not in the list also gets null.
		for (int i = 0; i < numRacers; ++i)
		{
			if (racerListData[i].racer == ourRacer)
			{
				// Find the checkpoint on the racer's current spline.
				Spline mainPathSpline = null;
				foreach (RaceCheckpoint checkpoint in CheckpointList)
				{
					if (checkpoint.index == racerListData[i].currentCheckpoint)
					{
						if (checkpoint.checkpointSpline == racerListData[i].racer.raceSpline)
						{
							return checkpoint.checkpointSpline;
						}
						
						// If we couldn't find the racer's spline in the checkpoints, 
						// let's use the main race checkpoint path spline as a backup.
						if (checkpoint.isMainRacePath && mainPathSpline == null)
						{
							mainPathSpline = checkpoint.checkpointSpline;
						}
					}
				}
				
				if (mainPathSpline != null)
				{
					return mainPathSpline;
				}
				
				NetworkManager.Instance.LogSyncedFailmark ("could not find checkpoint spline for death reset", false);
			}
		}
		return null;
	}
	
	private bool IsCheckpointHit(RaceStruct racer)
	{
		// Flag set by UpdateCheckpointHit and cleared by RunMainRaceLoop after the hit is
		// processed.
		return racer.hitCheckpoint;
	}

	private bool IsLapFinished(RaceStruct racer)
	{
		// Set together with hitCheckpoint when the crossed checkpoint is the finish line.
		return racer.finalCheckpoint;
	}

	private bool IsFastestLap(RaceStruct racer)
	{
		// -1 means no lap has been recorded yet, so the first completed lap always counts.
		// Example: raceTimer 95 with lapStartTime 60 gives a 35 second lap, which replaces a
		// fastestLap of 38 but not one of 33.
		float lapTime = raceTimer - racer.lapStartTime;
		
		if (racer.fastestLap == -1)
		{
			return true;
		}

		if (lapTime < racer.fastestLap)
		{
			return true;
		}

		return false;
	}
	
	private bool IsLastLap(int currentLap)
	{
		// Called with lapCounter after it has been incremented, so true means the counter passed
		// maxLaps. With maxLaps 2, a counter of 3 ends the race.
		if (currentLap > maxLaps)
		{
			return true;
		}		
		return false;		
	}

	// Find the specific racer that ran over a specific checkpoint
	public bool UpdateCheckpointHit(GameObject racer, int nIndex, bool bFinal)
	{
		// Records a hit only when nIndex equals the racer's current checkpoint, so checkpoints
		// crossed out of order, or crossed again, are ignored. bFinal marks the finish checkpoint.
		// RunMainRaceLoop reads both flags on its next pass and clears them. Returns true once the
		// matching racer is updated and false otherwise.
		for (int i = 0; i < numRacers; ++i)
		{
			if (racerListData[i].propVehicle == racer)
			{
				if (racerListData[i].currentCheckpoint == nIndex) {
					Racer ourRacer = racer.GetComponent<CarSim>().Racer;
					racerListData[i].hitCheckpoint = true;
					racerListData[i].finalCheckpoint = bFinal;
					return true;	// this so we can stop the loop
				}
			}
		}
		return false; // this so we keep going
	}

	public bool FindIfTargetVehicleIsClose(GameObject projectile, GameObject target, float maxDistance)
	{
		// True only when target is a racer's vehicle that is in front of the projectile and within
		// maxDistance. In front means the dot product of the projectile's forward vector and the
		// offset to the target is not negative. A null target, a target behind, or one not in the
		// list gives false.
		if (target == null)
		{
			return false;
		}
		for (int i=0; i< numRacers; i++)
		{
			if (racerListData[i].propVehicle == target)
			{
				// skip behind
				Vector3 projectileFwd = projectile.transform.forward;
				Vector3 toTarget = racerListData[i].propVehicle.transform.position - projectile.transform.position;
				if ( Vector3.Dot(projectileFwd, toTarget) < 0)
				{
					continue;
				}

				if (Vector3.Distance (projectile.transform.position, target.transform.position) < maxDistance)
				{
					return true;
				}
			}
		}
		return false;
	}
	
	public GameObject FindClosestVehicle(GameObject owner, GameObject projectile, float maxDistance)
	{
		// Returns the first slot, in slot order, whose vehicle is not the owner's, lies in front
		// of the projectile and is within maxDistance; this is not necessarily the nearest one. A
		// vehicle on a different race spline also needs a clear raycast. Null when none qualifies;
		// the owner must have a CarSim.
		RaycastHit hit = new RaycastHit();

		// Only these four layers can stop the lock-on ray; colliders on any other layer are passed
		// through.
		int layerMask = 1 << LayerMask.NameToLayer("Default");
		layerMask |= 1 << LayerMask.NameToLayer("Vehicle");
		layerMask |= 1 << LayerMask.NameToLayer("DrivableSurface");
		layerMask |= 1 << LayerMask.NameToLayer("VehicleJustPortaled");
		
		for (int i = 0; i < numRacers; ++i)
		{
			if (racerListData[i].propVehicle == null)
			{
				continue;
			}

			if (owner == racerListData[i].propVehicle)
			{
				continue;
			}

			// skip behind
			Vector3 projectileFwd = projectile.transform.forward;
			Vector3 toVehicle = racerListData[i].propVehicle.transform.position - projectile.transform.position;

			if ( Vector3.Dot(projectileFwd, toVehicle) < 0)
			{
				continue;
			}

			float distToVehicle = Vector3.Distance(projectile.transform.position, racerListData[i].propVehicle.transform.position);

			if ( distToVehicle > maxDistance )
			{	
				continue;
			}

			// the vehicle is in the correct vicinity now...
			// let's make sure they're on the same race path...

			if (owner.GetComponent<CarSim>().Racer.raceSpline != racerListData[i].racer.raceSpline )
			{
				// if they are not on the same race path then cast a ray to see if you can hit the vehicle...
				toVehicle.y += 0.5f;
				
				Debug.DrawRay(projectile.transform.position, toVehicle.normalized * distToVehicle, Color.yellow, 1f);
				
				// The ray aims half a unit above the vehicle's pivot. It is accepted only if the
				// first masked hit is that vehicle itself, so terrain or another car in between
				// blocks the lock-on.
				if (Physics.Raycast(projectile.transform.position, toVehicle.normalized, out hit, distToVehicle, layerMask))
				{
					if ( hit.transform.gameObject == racerListData[i].propVehicle )
					{
						return racerListData[i].propVehicle;
					}
				}
			}
			else
			{
				return racerListData[i].propVehicle;
			}
		}
		return null;
	}

	// Return the position of the given checkpoint
	public Vector3 GetPositionOfCheckpoint(int CheckpointToLookFor, Spline currentSpline)
	{
		// Indices past the end are clamped to the last counted checkpoint: with checkpointCount 5,
		// asking for 7 looks up index 4. The search prefers the checkpoint on currentSpline, then
		// any main-path checkpoint. Vector3.zero means neither was found.
		int nIndex = CheckpointToLookFor;

		if (nIndex >= checkpointCount)
		{
			nIndex = checkpointCount-1;
		}


		// Find the checkpoint that corresponds to the given index and spline.
		// Search by spline first...

		foreach (RaceCheckpoint checkpoint in CheckpointList)
		{
			if (checkpoint.index == nIndex && checkpoint.checkpointSpline == currentSpline)
			{
				return checkpoint.gameObject.transform.position;
			}
		}

		// If first search failed to find the checkpoint, search again where
		// the checkpoint belongs to the main race path...
		
		foreach (RaceCheckpoint checkpoint in CheckpointList)
		{
			if (checkpoint.index == nIndex && checkpoint.isMainRacePath)
			{
				return checkpoint.gameObject.transform.position;
			}
		}
		
		return Vector3.zero;
	}

	/// <summary>
	/// Updates a racer's checkpoint progress when it moves onto a new spline. A non-shortcut call
	/// sets progress directly to targetCheckpoint and at least targetLap, as after a teleport. A
	/// shortcut call keeps the current checkpoint and advances it past each checkpoint on the
	/// racer's spline that lies before pointOnSpline. Only the slot whose vehicle is owner is
	/// touched.
	/// </summary>
	public void ClearCheckpointsUpSpline(GameObject owner, float pointOnSpline, Spline transferSpline, bool isShortcut, int targetLap = 0, int targetCheckpoint = 0)
	{
		for (int i = 0; i < numRacers; ++i)
		{
			if (racerListData[i].propVehicle == owner)
			{
				Racer ourRacer = racerListData[i].racer;

				// update race path & dist since last checkpoint
				if ( transferSpline != null && ourRacer.raceSpline != transferSpline )
				{
					if (!isShortcut)
					{
						ourRacer.distSinceLastCheckpointOnPrevSpline = 0.0f;
					}
					else
					{
						// Carries the distance over the switch. The new spline's first node is
						// projected onto the old spline, and the stretch since the last checkpoint
						// is added. Example: tOfLastCheckpoint 0.2, a projected t of 0.5 and an
						// old spline 400 long add 120.
						float newT = ourRacer.raceSpline.GetClosestPoint(transferSpline.splineNodes[0].Position, 5);
						ourRacer.distSinceLastCheckpointOnPrevSpline += (newT - ourRacer.tOfLastCheckpoint) * ourRacer.raceSpline.Length;
					}
					ourRacer.raceSpline = transferSpline;
				}
				else if (isShortcut)
				{
					ourRacer.distSinceLastCheckpointOnPrevSpline = 0.0f;
				}

				if (!isShortcut)
				{
					racerListData[i].currentCheckpoint = targetCheckpoint;
					racerListData[i].hitCheckpoint = false;
					racerListData[i].finalCheckpoint = false;

					// so, find the checkpoint on racer's race path 
					foreach (RaceCheckpoint checkpoint in CheckpointList)
					{
						// Only a checkpoint on transferSpline with the target index resets the
						// distance fields and sets updateAfterTeleport. If none matches, those
						// fields keep their old values while the checkpoint index still changes.
						if (checkpoint.index == targetCheckpoint && checkpoint.checkpointSpline == transferSpline)
						{
							ourRacer.distSinceLastCheckpointOnPrevSpline = 0.0f;
							ourRacer.tOfLastCheckpoint = checkpoint.splineTLocation;

							ourRacer.posOfNextCheckpoint = GetPositionOfCheckpoint(targetCheckpoint, transferSpline);
							ourRacer.distToNextCheckpoint = Vector3.Distance(ourRacer.Position, ourRacer.posOfNextCheckpoint);
							ourRacer.updateAfterTeleport = true;
							break;
						}
					}

					// make sure you dont go beyond the current lap
					if (racerListData[i].lapCounter <= targetLap)
					{
						racerListData[i].lapCounter = targetLap;
					}
					shouldUpdateLapCounter = true;
				}
				else
				{
					// currentCheckpoint rises inside this loop, so one call can pass several
					// checkpoints. At checkpoint 2, with checkpoints 2 and 3 on this spline at t
					// 0.3 and 0.4 and pointOnSpline 0.5, the racer ends at checkpoint 4. The scan
					// starts at list position currentCheckpoint.
					for (int j = racerListData[i].currentCheckpoint; j < CheckpointList.Count; j++)
					{
						if (CheckpointList[j].checkpointSpline == ourRacer.raceSpline && pointOnSpline > CheckpointList[j].splineTLocation && CheckpointList[j].index == racerListData[i].currentCheckpoint)
						{
							ourRacer.distSinceLastCheckpointOnPrevSpline = 0.0f;
							ourRacer.tOfLastCheckpoint = CheckpointList[j].splineTLocation;
							
							racerListData[i].currentCheckpoint = CheckpointList[j].index + 1;
							ourRacer.posOfNextCheckpoint = GetPositionOfCheckpoint(racerListData[i].currentCheckpoint, ourRacer.raceSpline);
							ourRacer.distToNextCheckpoint = Vector3.Distance(ourRacer.Position, ourRacer.posOfNextCheckpoint);

							// Let's finish the race for the racer if he shortcuted to the checkpoint that 
							// would be past the finish line...
							if (racerListData[i].currentCheckpoint >= checkpointCount)
							{
								racerListData[i].hitCheckpoint = true;
								racerListData[i].finalCheckpoint = true;
							}
						}
					}					
				}

				break;
			}
		}
	}

	void ClearPickedCars()
	{
		// Called after numRacers has been read from RaceConfig, so there is one entry per slot
		// about to be built.
		pickedCarTypes = new string[numRacers];
	}

	void SetPickedCar(string type, int index)
	{
		// An index past the array logs an error and stores nothing.
		if (index >= pickedCarTypes.Length )
		{
			Debug.LogError ("SetPickedCar called with an invalid index!");
			return;
		}
		else
		{
			pickedCarTypes[index] = type;
		}
	}

	public string GetRandomVehicleName()
	{
		string typeName = string.Empty;
		const int NUM_VEHICLES = 8;
		// Random.Range with int arguments excludes the maximum, so result runs 0 to 7 and each of
		// the eight names is equally likely.
		int result = UnityEngine.Random.Range(0, NUM_VEHICLES);
		switch(result)
		{
			case 0: 
				typeName = "oob_BeachBuggy01_resource"; break;
			case 1: 
				typeName = "oob_Coupe01_resource"; break;
			case 2: 
				typeName = "oob_HotRod01_resource"; break; 
			case 3: 
				typeName = "oob_Jeep01_resource"; break; 
			case 4: 
				typeName = "oob_Muscle01_resource"; break; 
			case 5: 
				typeName = "oob_Prototype03_resource"; break; 
			case 6: 
				typeName = "oob_Prototype04_resource"; break; 
			case 7: 
				typeName = "oob_Van01_resource"; break; 
			default:
				typeName = "oob_Van01_resource"; break;
		}		
		return typeName;
	}
	/// <summary>
	/// Records a network racer's finish and reorders positions among all finishers by time. The
	/// finisher starts at 1 and drops one place for each earlier finisher with a smaller time. Each
	/// finisher with a larger time drops one place and is re-sent to the lobby. Example: A holds 1
	/// at 50 s; B at 45 s keeps 1 and pushes A to 2; C at 60 s ends third. A time of 0 or less is a
	/// DNF and keeps its position.
	/// </summary>
	private void OnNetworkRacerFinished( 
		RaceStruct[] racerList, 
		int finishedRacerIndex, 
		float finishTime)
	{
		Racer finishedRacer = racerList[finishedRacerIndex].racer;
		racerList[finishedRacerIndex].finishTime = finishTime;
		racerList[finishedRacerIndex].finished = true;
		if( finishTime > 0 )
		{
			print( finishedRacer.Name+" finished race with time of "+finishTime );
			
			if( oobUIMessageQueue.GetInstance() != null )
			{
				string racerName = finishedRacer.Name;
				string msg = Language.Get("hudmessage_racer_finished").Replace("{1}", racerName);
				oobUIMessageQueue.GetInstance().AddMessage(msg, 
					oobUIMessageQueue.DisplayMessagePriority.DISPLAY_MESSAGE_PRIORITY_LOW, 
					oobUIMessageQueue.MessageImageType.UI_MESSAGE_NONE,
					oobUIMessageQueue.eLogMessage.YES);
			}

			// Default position when you are the first player to finish 
			racerList[finishedRacerIndex].position = 1;
			
			// Determine what positions others should get...
			for (int i = 0; i < racerList.Length; i++)
			{
				if (i == finishedRacerIndex)
				{
					continue;
				}
				// Racers who have not finished, or who finished with a DNF time of 0 or less, do
				// not take part in the reordering.
				if( racerList[i].finished && racerList[i].finishTime > 0 )
				{
					if( finishTime<racerList[i].finishTime )
					{
						racerList[i].position++;
						
						print(finishedRacer.Name+" finished before "+racerList[i].racerName+"! Bumping his position up to "+racerList[i].position);
						
						if( endRaceLobby )
						{
							RaceResults resultsForOtherRacer = new RaceResults();
							
							// Update result for that other racer...
							resultsForOtherRacer.name = racerList[i].racerName;
							resultsForOtherRacer.racerNetworkId = racerList[i].racerNetworkId;
							resultsForOtherRacer.raceName = raceSceneName;
							resultsForOtherRacer.vehicle = (racerList[i].racer.VehicleInstance != null) ? racerList[i].racer.VehicleInstance.GetCarConfig().VehicleType : null;
							resultsForOtherRacer.position = racerList[i].position;
							resultsForOtherRacer.time = racerList[i].finishTime;
							
							endRaceLobby.SetRacerResults( resultsForOtherRacer );
						}
					}
					else if( finishTime==racerList[i].finishTime )
					{
						print("Dead tie between "+finishedRacer.Name+" and "+racerList[i].racerName);
					}
					else
					{
						racerList[finishedRacerIndex].position++;
					}
				}
			}
		}
		else // DNF
		{
			print(finishedRacer.Name+" DNF'ed");
		}
		
		print(finishedRacer.Name+" finished in position "+racerList[finishedRacerIndex].position);
		
		if( endRaceLobby )
		{	
			RaceResults results = new RaceResults();
			
			results.name = finishedRacer.Name;
			results.racerNetworkId = finishedRacer.networkId;
			results.raceName = raceSceneName;
			results.vehicle = (finishedRacer.VehicleInstance != null) ? finishedRacer.VehicleInstance.GetCarConfig().VehicleType : null;
			results.position = racerList[finishedRacerIndex].position;
			results.time = racerList[finishedRacerIndex].finishTime;
			
			endRaceLobby.SetRacerResults( results );
		}

		// This is the same check for human players so they can appear on the result screen
		if (NetworkManager.IsServer() 
		    && NetworkManager.Instance.SecondsUntilForceRaceEnd() < 0.0f)
		{
			NetworkManager.Instance.rpcSender.SendToAll_SetRaceForceEndTime(NetworkManager.Instance.networkView, _tuneNetSecondsToWaitForRaceEnd);
		}


		if (currentState != RACESTATE.NET_WAITINGFORPOSTRACELOBBY	//random double-finish notifications from the server means
			&& currentState != RACESTATE.NET_WAITINGFORPLAYERSTOFINISH)	//we need to make sure this code doesn't run more than once
		{
			//drop the current race cost IF this is a FRIENDS Match and WE ARE THE HOST: this way it doesn't matter if the host is the racer that finishes...
			if ( (NetworkManager.Instance.matchType == NetworkManager.eMatchType.FriendsMatch) && NetworkManager.IsServer() )
			{
				// The cost drops by one per processed finish, but only while it is above 5: 8
				// becomes 7, while 5 and 3 stay the same. The result goes to every client by RPC.
				NetworkManager.Instance.currentRaceCost = (NetworkManager.Instance.currentRaceCost > 5) ? NetworkManager.Instance.currentRaceCost - 1 : NetworkManager.Instance.currentRaceCost; 
				NetworkManager.Instance.networkView.RPC("SetCurrentRaceCost", RPCMode.All, NetworkManager.Instance.currentRaceCost);
			}
			
			currentState = RACESTATE.NET_WAITINGFORPLAYERSTOFINISH;
		}
	}
	
	private void UpdateRacerListDataFromSyncData(RaceStruct[] racerList)
	{
		// Copies synced lap, checkpoint, start grid and spline for each racer that has received
		// data and shares the local player's raceSeed. A different seed marks a different race
		// instance, so that racer is skipped. The finished check makes OnNetworkRacerFinished run
		// once per racer, however many frames report the finish.
		for (int i = 0; i < racerList.Length; ++i)
		{
			Racer racer = racerList[i].racer;
			if ( racer
				&& racer.reliableSyncData.receivedData 
				&& racer.reliableSyncData.raceSeed == racerList[playerIndex].racer.reliableSyncData.raceSeed )
			{
				// The spline is cleared first. An out-of-range index logs and leaves it null, and
				// a negative index also leaves it null.
				racer.raceSpline = null;
				if (racer.reliableSyncData.raceSplineIndex >= splines.Length)
				{
					Debug.LogError( "Exception Avoided: "+racer.Name+"'s spline index is out of range: "
					               +racer.reliableSyncData.raceSplineIndex+", max is "+(splines.Length-1) );
				}
				else if( racer.reliableSyncData.raceSplineIndex >= 0 ) {
					racer.raceSpline = splines[ racer.reliableSyncData.raceSplineIndex ];
				}
				
				racerList[i].lapCounter = racer.reliableSyncData.raceLap;
				racerList[i].currentCheckpoint = racer.reliableSyncData.raceCheckpoint;
				racerList[i].startGridPosition = racer.reliableSyncData.startGridPosition;
				
				if( !racerList[i].finished && racer.reliableSyncData.raceFinished )
				{
					OnNetworkRacerFinished( racerList, i, racer.reliableSyncData.raceFinishTime);
				}
			}
		}
	}
	
	private void UpdateRacerListDataFromSyncData()
	{
		UpdateRacerListDataFromSyncData( racerListData );
	}
	
	// Rank the racer against all other racers in the race.
	public void UpdateRacerPosition(ref RaceStruct racer)
	{
		// If the racer had already finished the race, 
		// their race positioning should be cemented and not updated.
		if( racer.finished )
		{
			// Finished racers keep the position they had when they finished.
			return;
		}

		if( racer.racer == null )
		{
			return;
		}
		
		// In a network race, a racer whose seed differs from the local player's is put last.
		if( isNetworkRace && racer.racer.reliableSyncData.raceSeed != racerListData[ playerIndex ].racer.reliableSyncData.raceSeed )
		{
			racer.position = racer.racer.racePosition = numRacers;
			return;
		}
		
		// Position is 1 plus the number of other racers judged ahead. Any finisher with a positive
		// time is ahead. Otherwise compare higher lap, then higher checkpoint index, then larger
		// raceSplineT on the same spline. Distance to the next checkpoint breaks an exact tie or
		// compares racers on different splines. Example: we are on lap 2, checkpoint 3. Racers on
		// lap 3 and on lap 2 checkpoint 4 are ahead, lap 2 checkpoint 1 is not, so we are third.
		int pos = 1;
		
		for (int i = 0; i < numRacers; ++i)
		{
			if (racer.racer == racerListData[i].racer )
			{
				// This is us so don't count
				continue;
			}
			RaceStruct otherRacer = racerListData[i];

			if( isNetworkRace
				&& otherRacer.racer != null 
				&& otherRacer.racer.reliableSyncData.raceSeed != racer.racer.reliableSyncData.raceSeed )
			{
				// Different seed = different race logic = don't bother with position
				continue;
			}

			if (racerListData[i].finished && racerListData[i].finishTime > 0)
			{
				pos++;
			}
			else
			{
				// A disconnected racer, or one without a vehicle, is never counted as ahead.
				if( otherRacer.racer == null || racerListData[i].propVehicle == null )
				{
					continue;
				}
				if (otherRacer.lapCounter > racer.lapCounter)
				{
					pos++;
				}
				else if(otherRacer.lapCounter < racer.lapCounter)
				{
					//do nothing
				}
				else if( otherRacer.currentCheckpoint > racer.currentCheckpoint )
				{
					pos++;
				}
				else if( otherRacer.currentCheckpoint < racer.currentCheckpoint )
				{
					//do nothing
				}
				else if (otherRacer.currentCheckpoint == racer.currentCheckpoint)
				{
					// we're on the same checkpoint, check their current spline point
					if( otherRacer.racer.raceSpline == racer.racer.raceSpline )
					{
						if( otherRacer.racer.raceSplineT==racer.racer.raceSplineT )
						{
							// we're on the exact same spot, fall back to checkpoint distance
							if (otherRacer.racer.distToNextCheckpoint < racer.racer.distToNextCheckpoint)
							{
								pos++;
							}
						}
						else if( otherRacer.racer.raceSplineT > racer.racer.raceSplineT )
						{
							// they are farther along on the spline
							pos++;
						}
					}
					else // e.g. different
					{
						// if our closest dist less than theirs, they are greater 
						if (otherRacer.racer.distToNextCheckpoint < racer.racer.distToNextCheckpoint)
						{
							pos++;
						}
					}
				}
			}
		}
		racer.position = pos;
		racer.racer.racePosition = pos;

		// If you are in the last third of the race positions, then
		// enable loaded roll for vehicle to decide if we should use full rolls or not
		// when using a pickup.
		if (numRacers > 2)
		{
			int last_third = numRacers / 3;
			if (racer.racer.racePosition >= (numRacers - last_third))
			{
				racer.racer.useLoadedRollForPowerups = true;
			}
			else
			{
				racer.racer.useLoadedRollForPowerups = false;
			}
		}
		else
		{
			racer.racer.useLoadedRollForPowerups = false;
		}
	}

	// Debug printing of racer positions
	public string GetDebugRacerPositionString( int i )
	{
		// One line per slot. A null racer prints a marker instead of the spline fields, so a
		// disconnected slot is visible.
		string buf = string.Empty;
		
		buf += "Racer "+i+": "+racerListData[i].racerName;
		buf += " Pos="+racerListData[i].position;
		buf += " finished="+racerListData[i].finished;
		buf += " finishTime="+racerListData[i].finishTime;
		buf += " lap="+racerListData[i].lapCounter;
		buf += " checkpoint="+racerListData[i].currentCheckpoint;
		
		if( racerListData[i].racer != null )
		{
			buf += " checkpointDistance="+racerListData[i].racer.distToNextCheckpoint;
			buf += " racer spline="+racerListData[i].racer.raceSpline+
				" racer spline T ="+racerListData[i].racer.raceSplineT;
		}
		else
		{
			buf += " (NULL Racer! disconnected?)";
		}
		
		return  buf;
	}
	
	public void DebugPrintAllRacerPositions()
	{
		// Lists positions 1 to 12 in rank order, then every slot whose position falls outside that
		// range.
		if( racerListData == null )
		{
			print( "Can't print racer positions -- racerListData not initialized yet" );
			return;
		}
		
		string buf = string.Empty;
		
		// First print the top racers in order
		for( int posIndex=1; posIndex<=12; ++posIndex )
		{
			for( int i=0; i<numRacers && i<racerListData.Length; ++i )
			{
				if( racerListData[i].position == posIndex)
				{
					if( !string.IsNullOrEmpty(buf) ) buf += "\n";
					buf += GetDebugRacerPositionString(i);
				}
			}
		}
		
		// Then print the rest
		for( int i=0; i<numRacers && i<racerListData.Length; ++i )
		{
			if( racerListData[i].position < 1 || racerListData[i].position > 12 )
			{
				if( !string.IsNullOrEmpty(buf) ) buf += "\n";
				buf += GetDebugRacerPositionString(i);
			}
		}

		print( "***************** RACER POSITIONS *************\n"+buf );
	}

	void EnablePlayerComponents(GameObject racerPlayer)
	{
		// Turns gravity and CarSim back on and clears velocities, frozen rotation and constraints,
		// so the car starts from rest under physics. A null object, or one without a
		// VehicleInstance or vehicle, is left as it is.
		if (racerPlayer) 
		{
			VehicleInstance instance = racerPlayer.GetComponent<VehicleInstance>();
			
			if(instance && instance.Vehicle)
			{
				instance.Vehicle.rigidbody.useGravity = true;
				
				CarSim carSim = instance.Vehicle.GetComponent<CarSim>();
				carSim.enabled = true;
				
				Rigidbody carBody = instance.Vehicle.GetComponent<Rigidbody>();
				carBody.velocity = Vector3.zero;
				carBody.angularVelocity = Vector3.zero;
				carBody.useGravity = true;
				carBody.freezeRotation = false;
	            carBody.constraints = RigidbodyConstraints.None;
			}
		}
	}

	public int GetNumConnectedOrFinishedRacers()
	{
		// A finished racer still counts after disconnecting, so its slot stays reserved in case it
		// reconnects.
		int retVar = 0;
		if (racerListData != null)
		{
			for (int i = 0; i < numRacers; ++i)
			{
				// keep the slot open in case they reconnect
				if (racerListData[i].finishTime > 0.0f || racerListData[i].racer != null)
				{
					retVar++;
				}
			}
		}
		return retVar;
	}

	private int GetNumRacesThisVehicle(string vehType, PlayerProfileData ppd)
	{
		// -1 stands for no profile. That value is what reaches SetAIPerformanceConfig for the AI
		// slots.
		if(!ppd)
		{
			return (-1);
		}

		return (ppd.GetVehicleUseCount(vehType));
	}

	private void CreatePlayerAndAIConfigForRace(PlayerProfileData playerProfileData, CarConfig playerCarConfig, bool isChallenge)
	{
		// Builds racerListData for a local race. Slot 0 is the player, taken from an existing
		// RacerPlayer object, the profile's vehicle, or a new racer built from playerCarConfig. A
		// challenge substitutes its vehicle, customization and upgrades. Other slots are AI from
		// RaceConfig entries or, without a RaceConfig, random vehicles and colours. The player's
		// car config and race count tune every AI.
		isChallengeRace = isChallenge;
		ChallengeConfig challenge = null;
		if (isChallenge)
		{
			// file the player profile data for the challenge.
			challenge = SinglePlayer.instance.challengeConfig;
		}

		// World Tour Races (and AIR Constests, for the sake of this calc)
		//  Increment every time we load a race
		int worldRaceNum = 0;
		int nvNumRaces = 0;

		RacerManager instance = RacerManager.GetInstance();

		GameObject raceConfigGameObj = GameObject.Find("RaceConfig");
		RaceConfig raceConfig = null;

		if (raceConfigGameObj)
		{
			raceConfig = raceConfigGameObj.GetComponent<RaceConfig>();
			numRacers = raceConfig.GetNumRacers();
		}

		ClearPickedCars();

		racerListData = new RaceStruct[numRacers];
		RaceStruct tmpData = new RaceStruct(null);
		int numUpgrades = 0;

		for (int i = 0; i < numRacers; ++i)
		{
			if (i == 0)
			{
				// An existing RacerPlayer object is reused. Otherwise the profile loads one and
				// supplies the world race count that is passed to AI creation.
				GameObject racerPlayerGameObject = GameObject.Find("RacerPlayer");
				if (racerPlayerGameObject == null)
				{
					if (playerProfileData != null)
					{
						worldRaceNum = playerProfileData.CurrentPlayer.GetNumRaces();
						racerPlayerGameObject = playerProfileData.LoadPlayerVehicle().gameObject;
					}
				}

				if (racerPlayerGameObject)
				{
					tmpData.racerGameObject = racerPlayerGameObject;
					Racer racer = racerPlayerGameObject.GetComponent<Racer>();
					tmpData.racer = racer;

					if (isChallenge)
					{
						// Load ChallengeConfig Vehicle Config.
						CarConfig tmpCarConfig = new CarConfig();

						tmpCarConfig.VehicleType = challenge.vehicle;
						tmpCarConfig.SetCustomizationByChallengeArray(challenge.vehicleCustomize);

						if (challenge.vehicleConfig != null)
							foreach(int upgradeID in challenge.vehicleConfig)
								tmpCarConfig.TurnOnUpgradesByID(playerProfileData, upgradeID);

						SetPickedCar(challenge.vehicle, i);

						playerCarConfig = tmpCarConfig;

						if (racer is RacerPlayer)
						{
							racer.playerGameData.InitalizeVehicleUpgrades(playerCarConfig);

							if (challenge.vehicleConfig != null)
							{
								foreach (int v in challenge.vehicleConfig)
									racer.playerGameData.TurnOnWeaponUpgradesByID(playerProfileData, v);
							}

							playerProfileData.SetupPlayerExtras();
						}

						racer.VehicleInstance.setConfig(playerCarConfig);
					}
					else
					{
						playerCarConfig = racer.VehicleInstance.GetCarConfig();

						SetPickedCar(playerCarConfig.VehicleType, i);

						playerProfileData.SetupPlayerGameData(playerCarConfig);

						// Only this path counts performance upgrades. Elsewhere numUpgrades stays
						// 0, and any RaceConfig AI gets decreaseAITopSpeed when the count is 2 or
						// less.
						numUpgrades = playerCarConfig.CountPerformanceUpgrades();
					}

					EnablePlayerComponents(racerPlayerGameObject);
					
					if( isChallenge )
					{
						nvNumRaces = challenge.vehicleUseCount;
					}
					else
					{
						nvNumRaces = GetNumRacesThisVehicle( playerCarConfig.VehicleType, playerProfileData );
					}
				}
				else
				{		
					tmpData.racerGameObject = instance.CreateRacerPlayer(playerCarConfig);
					tmpData.racer = tmpData.racerGameObject.GetComponent<Racer>();

					SetPickedCar(playerCarConfig.VehicleType, i);

					nvNumRaces = GetNumRacesThisVehicle( playerCarConfig.VehicleType, playerProfileData );
				}

				if (vehicleCamera != null)
				{
					vehicleCamera.target = tmpData.racerGameObject.transform;
				}
			}
			else
			{
				if (raceConfig != null)
				{
					// AI config entries are numbered from 0, while AI slots start at 1 after the
					// player.
					RaceAIConfig racerAIConfig = raceConfig.GetAIConfig(i-1);

					racerAIConfig.vehicleConfig.SetAIPerformanceConfig(playerCarConfig, nvNumRaces);

					DebugAssert.Assert(racerAIConfig.vehicleConfig.VehicleType != null,
					                   "Vehicle type is not set in the ai car config");

					if (racerAIConfig.randomCarColors)
					{
						CarLighting.GenerateRandomColors(ref racerAIConfig.vehicleConfig.PaintColorPrimary, 
														 ref racerAIConfig.vehicleConfig.PaintColorSecondary,
														 ref racerAIConfig.vehicleConfig.StripeColor,
														 ref racerAIConfig.vehicleConfig.DecalColor,
														 ref racerAIConfig.vehicleConfig.ReflectionColor,
														 ref racerAIConfig.vehicleConfig.GlassTintColor,
														 ref racerAIConfig.vehicleConfig.StripeIndex,
														 ref racerAIConfig.vehicleConfig.DecalIndex,
														 ref racerAIConfig.vehicleConfig.PaintFinishIndex);
					}

					tmpData.racerGameObject = instance.CreateRacerAI(racerAIConfig, DestroyOnLoad.YES, worldRaceNum, isTutorial);
					tmpData.racer = tmpData.racerGameObject.GetComponent<Racer>();

					if (numUpgrades <= 2)
					{	
						((RacerAI)tmpData.racer).decreaseAITopSpeed = true;
					}
				}
				else
				{
					CarConfig tmpCarConfig = new CarConfig();

					tmpCarConfig.VehicleType = GetRandomVehicleName();
					CarLighting.GenerateRandomColors(ref tmpCarConfig.PaintColorPrimary, 
					                                 ref tmpCarConfig.PaintColorSecondary,
					                                 ref tmpCarConfig.StripeColor,
					                                 ref tmpCarConfig.DecalColor,
					                                 ref tmpCarConfig.ReflectionColor,
					                                 ref tmpCarConfig.GlassTintColor,
					                                 ref tmpCarConfig.StripeIndex,
					                                 ref tmpCarConfig.DecalIndex,
					                                 ref tmpCarConfig.PaintFinishIndex);
					
					tmpData.racerGameObject = instance.CreateRacerAI(tmpCarConfig, DestroyOnLoad.YES, worldRaceNum);
					tmpData.racer = tmpData.racerGameObject.GetComponent<Racer>();
				}
			}

			racerListData[i] = tmpData;
			
			print( "racerListData["+i+"]: Name="+racerListData[i].racerName+
					" "+((racerListData[i].racer.IsAI())?"(AI)":"(Player)") );
		}

		Destroy(raceConfigGameObj);
	}

	private void SetupRacerList()
	{
		// Late-join state is refreshed for every race. A network race returns early because its
		// list is built later by SetupNetworkRacerList, called from InitRace.
		joinedLate = isNetworkRace && NetworkManager.Instance.joinedLate;
		networkStartGridSetup = false;
		if (joinedLate && m_JoinedLateMsgFx == null)
		{
			m_JoinedLateMsgFx = MessageFxDisplayer.LoadFx("Particles/fx_MsgRaceInProgress");
		}

		if (isNetworkRace)
		{
			return;
		}

		CarConfig tmpCarConfig = new CarConfig();

		if (Application.isPlaying)
		{
			if (CarnageConfig.overrideCarConfig)
			{
				CarnageConfig.UpgradeCarConfig(ref tmpCarConfig);
			}
		}

		CarLighting.GenerateRandomColors( ref tmpCarConfig.PaintColorPrimary, 
		                                  ref tmpCarConfig.PaintColorSecondary,
			                              ref tmpCarConfig.StripeColor,
		                                  ref tmpCarConfig.DecalColor,
		                                  ref tmpCarConfig.ReflectionColor,
		                                  ref tmpCarConfig.GlassTintColor,
				                          ref tmpCarConfig.StripeIndex,
		                                  ref tmpCarConfig.DecalIndex,
		                                  ref tmpCarConfig.PaintFinishIndex);

		CarConfig playerCarConfig = tmpCarConfig;

		GameObject profileData = GameObject.Find("PlayerProfileData");
		PlayerProfileData ppd = null;

		if(profileData != null)
		{
			ppd = profileData.GetComponent<PlayerProfileData>();
		}

		bool challenge = false;
		// Challenge car setup applies only after the first challenge race. The first one is built
		// as a normal race and then flagged as a challenge, so ShowPreRaceUI takes the challenge
		// branch.
		if (SinglePlayer.instance && SinglePlayer.instance.challengeMode &&
		    !SinglePlayer.instance.firstChallengeModeRace)
		{
			challenge = true;
		}

		CreatePlayerAndAIConfigForRace(ppd, playerCarConfig, challenge);

		if( SinglePlayer.instance && SinglePlayer.instance.firstChallengeModeRace ) 
		{
			isChallengeRace = true;
		}
	}
	
	int GetRacerCountForNetworkedRace()
	{
		// Counts the non-null entries in RacerManager's racers; destroyed racers are skipped.
		int numRacers = 0;
		foreach( Racer racer in RacerManager.GetInstance().racers )
		{
			if( racer != null ) ++numRacers;
		}
		return numRacers;
	}
	
	private bool SetupNetworkRacerList()
	{
		// We have to wait till it's safe to start the race
		// before we even start creating the racerList!

		if( GetRacerCountForNetworkedRace() > 12 )
		{
			Logger.AddMessage("Can't setup the network racer list yet -- we have too many racers: "
				+GetRacerCountForNetworkedRace(), Logger_Message.eRemoteLog.YES );
			return false;
		}

		RacerManager instance = RacerManager.GetInstance();
		
		List<Racer> tmpRacers = new List<Racer>();
		numRacers = 0;
		bool firstLocalPlayerRacer = true;
		foreach( RacerPlayer racer in instance.GetLocalRacerPlayers() )
		{
			// Make sure our weapons are aware of the race now
			racer.VehicleInstance.Vehicle.GetComponent<VehicleWeapon>().SetupRace(this);
			EnablePlayerComponents( racer.gameObject );
			// Only the first local player is wired to the HUD and the vehicle camera.
			if( firstLocalPlayerRacer )
			{
				oobUIHUD.SetRacerPlayer(racer);
				if ( vehicleCamera )
				{
					vehicleCamera.target = racer.gameObject.transform;
				}
				firstLocalPlayerRacer = false;
			}
			tmpRacers.Add( racer );
		}
		foreach( Racer racer in instance.racers )
		{
			if( racer != null && !racer.IsLocalPlayer() )
			{
				tmpRacers.Add( racer );
			}
		}
		numRacers = tmpRacers.Count;

		Logger.AddMessage ("numRacers="+numRacers+" for networked race", Logger_Message.eRemoteLog.YES);
		
		racerListData = new RaceStruct[numRacers];
		for( int i=0; i<numRacers; ++i )
		{
			Racer racer = tmpRacers[i];
			RaceStruct raceStruct = new RaceStruct(null);
			raceStruct.racer = racer;
			raceStruct.racerGameObject = racer.gameObject;
			
			// Unreliable sync is ignored until EnableRacer turns it back on. The host opens the
			// VEHICLE sync group for each remote player's connection.
			racer.unreliableSyncData.ignoreSync = true;
			if( NetworkManager.IsServer() && racer.IsRemotePlayer() && racer.networkView != null )
			{
				print("Enabling VEHICLE group sync for racer "+racer.Name);
				Network.SetSendingEnabled( racer.networkView.owner, (int) NetworkManager.ViewSyncChannels.VEHICLE, true );
				Network.SetReceivingEnabled( racer.networkView.owner, (int) NetworkManager.ViewSyncChannels.VEHICLE, true );
			}

			racerListData[i] = raceStruct;

			Logger.AddMessage ("racerListData["+i+"]: Name="+racerListData[i].racerName+
			                   " "+(racerListData[i].racer.IsAI()?"(AI)":
			                    (racerListData[i].racer.IsLocalPlayer()?"(Local Player)":"(Remote Player)"))+
			                    " late? "+racerListData[i].racer.reliableSyncData.joinedLate, Logger_Message.eRemoteLog.YES);
			
			if( endRaceLobby )
			{
				endRaceLobby.AddRacer( racer.Name, racer.networkId );
			}
		}
		
		return true;
	}

	private void Awake()
	{
		Logger.AddMessage("RaceLogic state changed: Awake/Creating RaceLogic...  SYSTIME: " + Time.realtimeSinceStartup, Logger_Message.eRemoteLog.YES);
		FxManager.TextureReport();

		systemObj = new GameObject("System");

		// Create Portal Manager - everybody needs a portal manager
		GameObject portalManager = new GameObject("PortalManager", typeof(PortalManager));
		portalManager.transform.parent = RaceLogic.systemObj.transform;
		
		// Runs before anything else is created, on renderers under this object.
		ReplaceRaceShaders();

		if (Instance != null)
		{
			// A second RaceLogic logs an error but still replaces Instance.
			Debug.LogError("Only expecting one RaceLogic object to exist at a time!");
		}
		Instance = this;

		if (OOB.environment != OOB.Environment.PROD)
			OOB.CreateDevObjects();
		
		LoadingSpinner.Create();
		
		isNetworkRace = NetworkManager.Instance.IsStarted();
		
		raceSceneName = SystemAssetBundleTree.lastLoadedLevelName;

		// We got here by mistake -- load the race we should be in instead
		string raceName, raceOnThisDevice;
		// If the race chooser names a different race from the scene just loaded, this instance
		// steps aside. numRacers becomes 0 and the state becomes NET_LOADNEXTRACE, so Start
		// aborts. It then asks NetworkManager to load the right race and deactivates its own
		// object.
		if( isNetworkRace 
			&& NetworkManager.Instance.raceChooser.GetCurrentRace(out raceName,out raceOnThisDevice) 
			&& raceName != raceSceneName )
		{
			Logger.AddMessage("We are in the wrong race '"+raceSceneName+"'... aborting this race to load '"+
				raceName+"' instead", Logger_Message.eRemoteLog.YES);
			
			numRacers = 0;
			currentState = RACESTATE.NET_LOADNEXTRACE;
			NetworkManager.Instance.LogSyncedFailmark( "LoadedWrongRace", false );
			NetworkManager.Instance.LoadRace(raceName, raceOnThisDevice, eFirstRace.NO );
			gameObject.SetActive( false );
			return;
		}
		
		RacerPlayer racerPlayer = RacerManager.GetInstance().racerPlayer;
		
		oobUIHUD.Load( isNetworkRace );

		// Prerace starting position means wait for scripts to load before we try to setup the race. 
		currentState = RACESTATE.PRE_INIT;
	}

	// Use this for initialization
	IEnumerator Start() 
	{		
		// One-time scene setup: managers under systemObj, splines, pickups, audio, cameras,
		// checkpoints, props and the racer list, then HUD hookups and asset preloads. After one
		// yielded frame it sets INIT, and Update starts calling InitRace. It aborts early when
		// Awake redirected to another race, or when the session is disconnected or quitting.
		if (currentState == RACESTATE.NET_LOADNEXTRACE)
		{
			Logger.AddMessage("RaceLogic Start, but we are already moving to next race, so abort.", Logger_Message.eRemoteLog.YES);
			yield break;
		}
		
		if (currentState == RACESTATE.NET_DISCONNECTED || currentState == RACESTATE.QUITTING_RACE)
		{
			Logger.AddMessage("RaceLogic Start, but we are disconnected or quitting, so abort.", Logger_Message.eRemoteLog.YES);
			yield break;
		}
				
		// Create a static object for helper scripts.

		if (FxManager.GetInstance() == null)
		{
			GameObject newObj = new GameObject( "FxManager" );
			newObj.AddComponent<FxManager>();
		}

		GameObject groundFxManagerObj = new GameObject( "GroundFxManager", new Type[]{typeof(GroundFxManager)} );
		groundFxManagerObj.transform.parent = RaceLogic.systemObj.transform;
		
		GameObject explosionFxManagerObj = new GameObject( "ExplosionFxManager", new Type[]{typeof(ExplosionFxManager)} );
		explosionFxManagerObj.transform.parent = RaceLogic.systemObj.transform;
		
		GameObject onscreenScoreFxObj = new GameObject( "OnscreenScoreFx", new Type[]{typeof(OnscreenScoreFx)} );
		onscreenScoreFxObj.transform.parent = RaceLogic.systemObj.transform;
		
		GameObject scorchMarkManagerObj = new GameObject( "ScorchMarkManager", new Type[]{typeof(ScorchMarkManager)} );
		scorchMarkManagerObj.transform.parent = RaceLogic.systemObj.transform;
		
		WeatherMan.Init( RaceLogic.systemObj );
		QualitySuggester.Init( RaceLogic.systemObj );
		PowerupRailgunTargeting.Init( RaceLogic.systemObj );
		PointLightManager.Init( RaceLogic.systemObj );

		GameObject powerupColorsPrefab = (GameObject)SystemAssets.Load("powerup/PowerupColors");
		GameObject powerupColorsObj = Instantiate(powerupColorsPrefab) as GameObject;
		powerupColorsObj.transform.parent = RaceLogic.systemObj.transform;

		// Create message queue
		GameObject messageQ = new GameObject ("messageQueue", new Type[]{ typeof(oobUIMessageQueue) } );
		messageQ.transform.parent = RaceLogic.systemObj.transform;
		
		raceObjects = new RaceObjects();
		
		GameObject race = GameObject.Find("Race");
		if( race )
		{
			// Every Spline component under Race is registered, and raceObjects sorts pickups and
			// paid boosters once the splines are in.
			splines = new Splines( race.GetComponentsInChildren<Spline>() );
			foreach( Spline spline in splines.splines )
			{
				raceObjects.AddSpline(spline);
			}
		}
		else
		{
			Debug.LogError("This race does not contain a \"Race\" object!");
		}
		
		raceObjects.SortPickups();
		raceObjects.SortPaidRaceBooster();
		
		// Create the challenge config, if we dont already have one.
		SinglePlayer.CreateIfRunningSinglePlayer();
				
		// Both audio sources are always added, but clip, volume and no-autoplay are set only when
		// a clip is assigned.
		countdownAudioSource = gameObject.AddComponent<AudioSource>();
		if (countdownSoundClip) 
		{
			countdownAudioSource.playOnAwake = false;
			countdownAudioSource.volume = 0.2f;
		    countdownAudioSource.pitch = 1.0f;
		    countdownAudioSource.clip = countdownSoundClip;
		}
		
		goAudioSource = gameObject.AddComponent<AudioSource>();
		if (goSoundClip) 
		{
			goAudioSource.playOnAwake = false;
			goAudioSource.volume = 0.3f;
		    goAudioSource.clip = goSoundClip;
		}
		
		raceTimer = 0f;
		playerIndex = 0;
		
		GameObject targetCamera = GameObject.Find("Main Camera");
		cameraManager = targetCamera.GetComponent<CameraManager>();
		vehicleCamera = GameObject.Find("VehicleCamera").GetComponent<VehicleCameraBase>();

		musicComponent = gameObject.GetComponentInChildren<RaceMusic>();
		
		
		// Keep the flyby camera paused until the flyby begins.
		SplineAnimatorCamera splineCam = (preRaceFlybyCamera != null) ? preRaceFlybyCamera.gameObject.GetComponent<SplineAnimatorCamera>() : null;
		if( splineCam != null ) splineCam.cameraPaused = true;

		// Render into a small offscreen target so race-specific shaders get warmed up before the race.
		if( vehicleCamera )
		{
			int layers = 1 << LayerMask.NameToLayer("UI");
			preraceShaderWarmer = vehicleCamera.gameObject.AddComponent<Camera>();
			preraceShaderWarmer.fieldOfView = 120;
		    preraceShaderWarmer.farClipPlane = 300f;
		    preraceShaderWarmer.clearFlags = CameraClearFlags.Depth;
		    preraceShaderWarmer.cullingMask &= ~(layers);
			shaderWarmerRT = new RenderTexture(16, 16, 16);
			shaderWarmerRT.name = "__ShaderWarmer";
			shaderWarmerRT.isPowerOfTwo = true;
			shaderWarmerRT.hideFlags = HideFlags.DontSave;
			shaderWarmerRT.filterMode = FilterMode.Bilinear;
			preraceShaderWarmer.targetTexture = shaderWarmerRT;
		}

		GameObject screenshotterObj = GameObject.Find ("Screenshotter");
		if (screenshotterObj != null)
		{
			screenshotter = screenshotterObj.GetComponent<Screenshotter>();
		}
		else
		{
			screenshotter = new GameObject("Screenshotter", typeof(Screenshotter), typeof(RaceRecorder))
				.GetComponent<Screenshotter>();
		}

		// we parse the children into the array
		GameObject checkpointController = GameObject.Find("Checkpoints");
		
		// Without a Checkpoints object this throws; the race relies on it existing.
		CheckpointList = new List<RaceCheckpoint>(checkpointController.transform.GetChildCount());
		
		int nCheckpointIndex = 0;
		
		// Note that, for shortcut/alternate race paths, the checkpoint index as seen in the editor doesn't need be sequential.
		// (E.g. we might have index 1 on the regular path and index 2 on the shortcut path.) So we can't use the editor-assigned 
		// index as an array index on this runtime CheckpointList -- instead we will need to sort by the editor-defined index after we
		// finish setting up all the checkpoints.

		for (int i = 0; i < checkpointController.transform.childCount; ++i)
		{
			RaceCheckpoint rc = checkpointController.transform.GetChild(i).GetComponent<RaceCheckpoint>();
			
			if (rc)
			{
				// An index of -1 leaves a checkpoint out of the race entirely.
				if (rc.index != -1) // -1 treats the checkpoint as disabled for whatever reason
				{
					CheckpointList.Add(rc);
				}
			}
		}


		// Sort the checkpoints in increasing order by the 'index' member, which in the context of the editor is the number that's typed into
		// the 'Checkpoint Index' field, e.g. in the transform of the checkpoint under the CheckpointController hierarchy.
		CheckpointList.Sort( delegate(RaceCheckpoint r1, RaceCheckpoint r2) { return r1.index.CompareTo(r2.index); } );

		// Now iterate all the checkpoints in the order they need to be computed in...
		foreach( RaceCheckpoint rc in CheckpointList )
		{
			// Note: we can't iterate sequentially by 'index' since there may be gaps, e.g. when there are two 
			// different checkpoints sharing the same exact 'index' but on different paths.

			if (nCheckpointIndex == rc.index)
			{
				checkpointCount++;
				nCheckpointIndex++;
			}

			// Calculate the distance between this checkpoint and the last checkpoint (on the same main race path or the shortcut path)
			// so we can better determine which racer is leading.
			rc.FindDistFromLastCheckpoint(CheckpointList);

			// Find the lowest common T value for all checkpoints we can get to from this checkpoint.
			rc.FindLowestCommonT(CheckpointList);
		}

		// Look for any objects in the prop list
		GameObject props = GameObject.Find("Props");
		if( props != null ) 
		{
			propList = new List<RacePrefabProp>(10);
			splinePropList = new List<SplineAnimator>(2);
			for( int i=0;
				i<props.transform.childCount;
				++i )
			{
				RacePrefabProp prop = props.transform.GetChild(i).GetComponent<RacePrefabProp>();
				if( prop != null )
				{
					propList.Add( prop );
				}
				else 
				{
					SplineAnimator splineProp = props.transform.GetChild(i).GetComponent<SplineAnimator>();
					if ( splineProp != null )
					{
						splinePropList.Add ( splineProp );
					}
				}
			}
		}

		// Runs after splines and checkpoints exist. In a local race, this is where every racer
		// object gets created.
		SetupRacerList();

		// Move the next lines before UIHUD load to get car colors, etc
		PointLightManager pointLightMgr = PointLightManager.GetInstance();
		if ( pointLightMgr != null )
		{
			pointLightMgr.ClearLights();
		}

		FxManager fxManager = FxManager.GetInstance();
		if( fxManager != null )
		{
			fxManager.PreloadResources();
			fxManager.ReTallySceneFx();
			fxManager.CacheShaders();
		}

		LightManager.Init(RaceLogic.systemObj);
		
		GameObject profileData = GameObject.Find("PlayerProfileData");
		if(profileData != null)
		{
			playerProfileData = profileData.GetComponent<PlayerProfileData>();
		}

		RacerPlayer racerPlayer = RacerManager.GetInstance().racerPlayer;
		
		msgFxDisplayer = new MessageFxDisplayer(racerPlayer);

		oobUIHUD.SetRacerPlayer( racerPlayer );

		GameObject.Find("oobUIHUD/oobUIRacePanel/raceProgress").GetComponent<oobUIRaceProgress>().InitMarkers();

		OcclusionDataSection.PatchUpAllMissingFallback();
			
		OOB.MakePreloadGroup();

		// Run the preloads to completion within this frame.
		IEnumerator preload = CarSim.PreloadPowerups();
		while( preload != null && preload.MoveNext() ) {}
		
		preload = RacePickup.PreloadAssets();
		while( preload != null && preload.MoveNext() ) {}

		// When the post-race lobby is already counting down, no pre-race UI appears. InitRace then
		// jumps straight to the late-join end screen.
		if (isNetworkRace
			&& NetworkManager.Instance.SecondsUntilPostRaceLobbyEnd() >= 0.0f )
		{
			// Loading into a race that is already ending, no pre-race UI.
		}
		else
		{	
			ShowPreRaceUI();
		}

		yield return null;

		currentState = RACESTATE.INIT;
	}

	private void ShowPreRaceUI()
	{
		// Picks the pre-race panel. Network races use the late-join variant when joinedLate and
		// record the panel time. Tutorials hide the race UI. A challenge shows its panel, except
		// that a failed invite goes back to the garage and a first challenge race without a config
		// shows nothing. Otherwise the standard panel is shown.
		if( isNetworkRace )
		{
			oobUIPreraceNetworkPanel panel = GameObject.Find("oobUIPreraceNetworkPanel").
				GetComponent<oobUIPreraceNetworkPanel>() as oobUIPreraceNetworkPanel;
			
			if( joinedLate )
			{
				panel.ShowPanelLateJoin();
			}
			else
			{
				panel.ShowPanel();
			}

			preraceNetworkPanelStartTime = Network.time;
		}
		else if (isTutorialRace || isTutorial)
		{
			oobUIHUD hud = GameObject.Find("oobUIHUD").GetComponent<oobUIHUD>();
			hud.HideRaceUI();
			
			if( oobUIPreracePanel.instance )
				oobUIPreracePanel.instance.gameObject.SetActive(false);
		}
		else if ( (SinglePlayer.instance != null) && isChallengeRace )
		{
			bool isFirstChallengeRace = SinglePlayer.instance.firstChallengeModeRace;

			if (playerProfileData.bailOutOfChallengeBecauseInviteFailed)
			{
				LevelLoader.BackToGarage();
				playerProfileData.bailOutOfChallengeBecauseInviteFailed = false;
				return;
			}

			// show first race info of challenge
			if ((isFirstChallengeRace) && (SinglePlayer.instance.challengeConfig == null))
			{
				// Skip show this if this is the first race, its for the next race, 
				// when go back to the garage it will show
				return;
			}

			oobUIPreraceChallengePanel panel = GameObject.Find("oobUIPreraceChallengePanel").
				GetComponent<oobUIPreraceChallengePanel>() as oobUIPreraceChallengePanel;

			panel.ShowPanel(isFirstChallengeRace);
		}
		else
		{
			if( oobUIPreracePanel.instance )
				oobUIPreracePanel.instance.ShowPanel();
		}
	}
	

	private void ChangeFinishLineParticle(int lapsLeft)
	{
		// lapsLeft is clamped to maxLaps minus 1. Only English shows the count on the finish line
		// effect; other languages send -1.
		if (lapsLeft >= maxLaps)
		{
			lapsLeft = maxLaps-1;
		}
	
		if (Language.CurrentLanguage() == LanguageCode.ENGLISH)
		{
			FinishLineFx.sm_LapsLeft = lapsLeft;
		}
		else
		{
			FinishLineFx.sm_LapsLeft = -1;
		}
	}


	private void UpdateLapCounter(bool visable, int currentLap, int maxLaps)
	{
		// Writes the lap text only when currentLap changed. A lap past maxLaps hides the counter
		// and returns without recording lastCurrentLap. visable goes straight into Hide, so true
		// hides the text. Example: with maxLaps 3 on lap 2, the text reads lap 2 of 3 and lapsLeft
		// 1 goes to ChangeFinishLineParticle.
		if (isTutorial)
			return;

		if (currentLap != lastCurrentLap)
		{
			GameObject lc = GameObject.Find("oobUIHUD/oobUIRacePanel/LapCounter");
			if (lc)
			{
				if (currentLap > maxLaps)
				{
					currentLap = maxLaps;
					lc.GetComponent<SpriteText>().Hide(true);
					return;
				}
				lc.GetComponent<SpriteText>().Text = Language.Get("HUD_lap_count").Replace("{1}", currentLap.ToString()).Replace("{2}", maxLaps.ToString());
		        lc.GetComponent<SpriteText>().Hide(visable);

				int lapsLeft = (maxLaps - currentLap);
				ChangeFinishLineParticle(lapsLeft);
				Debug.Log("ChangeFinishLineParticle " + lapsLeft);
				
				lastCurrentLap = currentLap;
			}
		}

		shouldUpdateLapCounter = false;
	}
	#region INIT
	private void InitRace()
	{
		// Called on every INIT frame until all slots are ready. It initialises slots whose vehicle
		// and CarSim are ready, starts CarSim.Init once for cars still loading, and counts the
		// rest. When all numRacers slots are initialised, it clears leftovers, resets camera,
		// props and power-up panel, starts the flyby and moves to WAITFORLOADCOMPLETE. A network
		// race first needs the lobby and a built racer list.
		if ( isNetworkRace )
		{
			if( endRaceLobby == null )
			{
				Debug.Log("Waiting for HUD and Lobby to be setup!");
				return;
			}
			
			if (endRaceLobby)
			{
				endRaceLobby.InRaceListAllowed = false;
			}

			if( !SetupNetworkRacerList() ) return;
		}
		
		// Joined in progress, just jump to end of race mode
		if( isNetworkRace
			&& NetworkManager.Instance.SecondsUntilPostRaceLobbyEnd() >= 0.0f )
		{
			// Loaded into a race already in its post-race lobby: InitRace skips slot
			// initialisation and shows the late-join end screen.
			print( "Loaded into race that is ending, skipping to the end race lobby, seconds left = "+NetworkManager.Instance.SecondsUntilPostRaceLobbyEnd() );
			NetworkManager.Instance.LogSyncedFailmark( "LoadedIntoEndOfRace", false );
			DoEndRaceTransition( ENDRACEMODE.LATEJOIN );
			return;
		}

		int numNotInitialized = 0;
		int numInitialized = 0;
		
		for( int i=0; i<numRacers; ++i )
		{
			Racer racer = racerListData[i].racer;
			if (racer == null)
			{
				continue;
			}
			
			if( racerListData[i].initialized )
			{
				// OK
				++numInitialized;
				continue;
			}
			
			if (racerListData[i].racer.VehicleInstance.Vehicle == null)
			{
				++numNotInitialized;
				continue;
			}

			CarSim carSim = racerListData[i].racer.VehicleInstance.Vehicle.GetComponent<CarSim>();
			if (carSim != null && !carSim.initialized)
			{
				// initializing keeps a second Init coroutine from starting while the first is
				// still running.
				if( !carSim.initializing )
				{
					StartCoroutine(carSim.Init());
				}
				++numNotInitialized;
				continue;
			}
			
			bool raceDataInitialized = InitRacerListDataSlot( i, racer );
			if( raceDataInitialized )
			{
				++numInitialized;
			}
		}
		Debug.Log("FixedUpdate waiting for "+numNotInitialized+" initialized "+numInitialized);
		
		// The flyby is pushed once per race but stays inactive until every slot is ready.
		if( preRaceFlybyCamera != null && !bPreRaceFlyByCamInit )
		{
			bPreRaceFlyByCamInit = true;
			cameraManager.PushCamera(preRaceFlybyCamera, CameraTransitionType.CUT, 2.0f);

			preRaceFlybyCamera.gameObject.active = false;
		}
		
		// While restarting, every INIT pass re-shows the pre-race UI, until RunEnableCar clears
		// isRestartedRace.
		if( isRestartedRace )
		{
			ShowPreRaceUI();
		}
		
		// A slot with a null racer is skipped above, so it never counts as initialised and keeps
		// the race in INIT.
		if( numNotInitialized == 0 && numInitialized == numRacers )
		{	
			// clear anything that may be from race restarting
			CleanUpEverything();
			
			if (vehicleCamera != null)
			{
				vehicleCamera.target = racerListData[0].propVehicle.transform;
				vehicleCamera.Reset();
			}

			GameObject powerUpPanelObj = GameObject.Find("oobUIHUD/oobUIPowerUpPanel");
			if (powerUpPanelObj != null)
			{
				oobUIPowerUpPanel powerUpPanel = powerUpPanelObj.GetComponent<oobUIPowerUpPanel>();
				powerUpPanel.ClearPowerUp();
			}
			
			// reset props
			if ( propList != null )
			{
				foreach ( RacePrefabProp prop in propList )
				{
					prop.Reset();
				}
			}

			if (splinePropList != null)
			{
				foreach (SplineAnimator splineProp in splinePropList )
				{
					splineProp.passedTime = 0.0f;
				}
			}

			if( playerProfileData != null && !isNetworkRace && !isChallengeRace )
			{
				List<Upgrade> racesInThisWorld = playerProfileData.GetUpgradesByAssetName(raceSceneName);
				
				foreach (Upgrade race in racesInThisWorld)
				{
					if (race.type == eUpgradeType.RACE_V2)
					{
						playerProfileData.idOfRaceToShowInRaceList = race.id;
					}
				}
			}

			if (musicComponent != null)
				musicComponent.StartFlyby();

			OOB.BroadcastAll("OnStartFlyby", null);
						
			if( preRaceFlybyCamera )
				preRaceFlybyCamera.gameObject.active = true;
			
			currentState = RACESTATE.WAITFORLOADCOMPLETE;
		}
		
		updateRaceTimer = true;
	}

	private bool InitRacerListDataSlot( int racerListDataIndex, Racer racer )
	{
		// Fills one slot from racer and resets its progress. It returns false when the racer or
		// its vehicle is missing, and the caller retries later. An initialised slot with the same
		// racer returns true at once. A local race places the car at startPosition_ plus the slot
		// number and shows it. A network race sets startGridPosition to -1 and leaves the car
		// hidden for later grid placement.
		int i = racerListDataIndex;
		
		if( racerListData[i].initialized && racer == racerListData[i].racer )
		{
			// OK already inited
			return true;
		}

		if( racer == null )
		{	
			return false;
		}

		// The racer is stored before the vehicle check, so the slot is claimed even when this
		// returns false.
		racerListData[i].racer = racer;

		if( racer.VehicleInstance.Vehicle == null )
		{
			return false;
		}
			
		racerListData[i].propVehicle = racer.VehicleInstance.Vehicle;		
		racerListData[i].vehicleInstance = racer.VehicleInstance;
		racerListData[i].carSim = racer.VehicleInstance.Vehicle.GetComponent<CarSim>();
		
		// Included in initialized check
		if( racer.IsLocalPlayer())
		{
			VehicleCameraBase localCam = racerListData[i].vehicleInstance.m_cameraTunings;
			if (localCam != null)
			{
				((CarCamera)vehicleCamera).DeepCopy((CarCamera)localCam);
				vehicleCamera.Reset();
			}
		}

		// Start grid index is always == racer list index if not a network race
		if (isNetworkRace == false) 
		{
			racerListData[i].startGridPosition = i;
			GameObject startPosition = GameObject.Find("startPosition_" + racerListData[i].startGridPosition);
			DebugAssert.Assert(startPosition, "could not find start position : " + racerListData[i].startGridPosition);
			
			racerListData[i].propVehicle.transform.position = startPosition.transform.position;
			racerListData[i].propVehicle.transform.rotation = startPosition.transform.rotation;
		}
		else
		{
			// Placed when network is properly seeded in FixedUpdate...
			racerListData[i].startGridPosition = -1;
		}

		// This will set up synced data
		if ( racer.IsRemote() == false )
		{
			// Racers owned by this client reset, and copy the current state into their synced data
			// so late messages about the start are not needed.
			racer.Reset();
			racer.reliableSyncData.raceState = currentState; // we can miss server start message.
			racer.reliableSyncData.joinedLate = joinedLate;
		}
        
        // Turn off the velocities after we had a chance to move the newly spawned cars.
		racerListData[i].propVehicle.rigidbody.velocity = Vector3.zero;
		// Velocities are zeroed after the car is placed, so it does not carry motion from its
		// spawn point into the grid.
		racerListData[i].propVehicle.rigidbody.angularVelocity = Vector3.zero;
		
		// Only enable the vehicles now in a local race; in a network race they
		// pop into view when the network messages indicate when they 
		// should appear in the race (or later for late joiners).
		
		if( ! isNetworkRace)
		{
			racer.VehicleInstance.ShowVehicle();
		}
		
		// Every racer restarts on startSpline, and checkpoint 0 is looked up on that spline just
		// below.
		racer.raceSpline = startSpline;
		racer.raceLayoutData = raceObjects;
		racerListData[i].countdownTimer = COUNTDOWN_SECONDS;
		
		if( racer.IsLocalPlayer() && joinedLate )
		{
			// A local late joiner gets no countdown at all.
			racerListData[i].countdownTimer = 0.0f; // No countdown after joinedLate
		}

		// Progress resets to lap 1, checkpoint 0 and position 1; fastestLap -1 means no lap has
		// been timed.
		racerListData[i].finishTime = 0;
		racerListData[i].fastestLap = -1;
		racerListData[i].lapStartTime = 0;
		racerListData[i].lapCounter = 1;
		racerListData[i].position = 1;
		racerListData[i].currentCheckpoint = 0;
		racerListData[i].hitCheckpoint = false;
		racerListData[i].finalCheckpoint = false;
		racerListData[i].finished = false;
		racerListData[i].currentCheckpointNode = null;
		
		racer.VehicleInstance.currentPowerUp = PowerUpType.OOB_POWERUPTYPE_NONE;
		racer.VehicleInstance.nPowerUpLevel = 0;

		racer.posOfNextCheckpoint = GetPositionOfCheckpoint(0, startSpline);
		racer.inputNotAllowed = true;
		
		racerListData[i].propVehicle.GetComponent<CarSim>().enabled = true;
		
		racer.FillInAllShortcutPortals();
		
		// Initalize racer's upgrades.
		racer.playerGameData.InitalizeVehicleUpgrades( racerListData[i].racer.VehicleInstance.GetCarConfig() );

		// So, weapons need to know which race they are in.
		VehicleWeapon weaponScript = racer.VehicleInstance.Vehicle.GetComponent<VehicleWeapon>();
		weaponScript.SetupRace(this);
		
		SetCurrentCheckpoint(racerListData[i]);
		
		VehicleCameraBase camera = racerListData[i].propVehicle.GetComponentInChildren<VehicleCameraBase>();
		
		if (camera != null)
		{
			// Any camera inside the vehicle prefab is destroyed; the shared vehicleCamera follows
			// the racer instead.
			Destroy(camera.gameObject);
		}

		CarSim carSim = racer.VehicleInstance.Vehicle.GetComponent<CarSim>();
		
		if (carSim != null)
		{
			carSim.RestartRace();
		
			if (racer is RacerPlayer) 
			{
				// A free canister takes precedence over the starting meter upgrade. Otherwise the
				// meter starts at 100 times meter_Start_Value: a tuning of 0.25 gives 25.
				if (racer.playerGameData.playerUpgrades.freeCanisterAtStart)
				{
					racer.playerGameData.abilityPoints.numCanisters = 1;
				}
				else if (racer.VehicleInstance.GetCarConfig().Upgrade_meter_Start)
				{
					racer.playerGameData.abilityPoints.currentValue = 100 * carSim.carSimTuneValues.meter_Start_Value;
				}

				racer.FindAllShortcutPortals();
			}
		}
		
		racerListData[i].initialized = true;
	
		return true;
	}

	#endregion //INIT

	#region WAITFORLOADCOMPLETE
	private void WaitForLoadingComplete()
	{
		// Waits for the HUD to exist. A network race also waits for ground, explosion and general
		// effects to finish loading, then readies the local racers. A SinglePlayer session goes to
		// the goal screen; anything else begins the countdown.
		if( GameObject.Find("oobUIHUD") ) // Let's not wait for just anything -- wait for HUD to load at least
		{
			if( isNetworkRace )
			{
				GroundFxManager grndFx = GroundFxManager.GetInstance();
				if (grndFx != null && grndFx.m_fxLoaded == false)
				{
					Logger.AddMessage("Waiting for ground fx to load!", Logger_Message.ePriority.MEDIUM);
					return;
				}

				ExplosionFxManager explosionFx = ExplosionFxManager.GetInstance();
				if (explosionFx != null && explosionFx.m_fxLoaded == false)
				{
					Logger.AddMessage("Waiting for explosionFxMgr to load!", Logger_Message.ePriority.MEDIUM);
					return;
				}

				FxManager fxManager = FxManager.GetInstance();
				if( fxManager != null && fxManager.m_fxAllLoaded == false) 
				{
					Logger.AddMessage("Waiting for fx to load!", Logger_Message.ePriority.MEDIUM);
					return;
				}

				BeginNetWaitingForReadyPlayers();
			}
			else if( SinglePlayer.instance )
			{
				BeginSinglePlayerWaitingForGoalConfirm();
			}
			else
			{
				BeginCountdown();
			}
		}
	}

	private void UpdatePreRaceFlybyCamera()
	{
		// Every 2 seconds in this state, a skip hint is queued by resetting stateTimer. The flyby
		// ends when passedTime reaches 1, on Space or Fire1, or on a panel skip flag. The flags
		// are cleared, otherwise they would end the next race's flyby at once. raceTimer resets,
		// and a network race rechecks loading while a local one begins the countdown.
		if (stateTimer > 2f)
		{
			oobUIMessageQueue messageQ = oobUIMessageQueue.GetInstance();
			if (messageQ)
			{
				string msg = Language.Get("Press SPACE to skip");
				messageQ.AddMessage(msg, 
				                    oobUIMessageQueue.DisplayMessagePriority.DISPLAY_MESSAGE_PRIORITY_LOW, 
				                    oobUIMessageQueue.MessageImageType.UI_MESSAGE_NONE, 
				                    oobUIMessageQueue.eLogMessage.NO);
			}
			stateTimer = 0f;
		}

		if (preRaceFlybyCamera)
		{
			SplineAnimatorCamera splineCam = preRaceFlybyCamera.gameObject.GetComponent<SplineAnimatorCamera>();
			if( splineCam )
			{
				splineCam.cameraPaused = false;
				
				bool skip = Input.GetKeyUp(KeyCode.Space) || Input.GetButtonDown("Fire1");
				if ( splineCam.passedTime >= 1.0f 
					|| skip
				    || oobUIPreracePanel.skip 
				    || oobUIPreraceChallengePanel.skip)
				{
					oobUIPreracePanel.skip = false;
	                oobUIPreraceChallengePanel.skip = false;
	
					splineCam.Reset();
	                bPreRaceFlyByCamInit = false;
					raceTimer = 0;
					if (isNetworkRace) 
						WaitForLoadingComplete();
					else
						BeginCountdown();
				}
			}
			else
			{
				Debug.Log("We have a preraceflybycamera set but it does not have a SplineAnimatorCamera. You have set something up wrong, check pre race fly by camera in race logic script.");
			}				
		}
		else
		{
			// If no race pre race fly by camera, just bypass to countdown
			WaitForLoadingComplete();
		}
	}

	private void UpdateGoalScreen()
	{		
		// Same end test as the flyby in UpdatePreRaceFlybyCamera, without the panel skip flags. It
		// always leads into BeginCountdown.
		if (preRaceFlybyCamera)
		{
			SplineAnimatorCamera splineCam = preRaceFlybyCamera.gameObject.GetComponent<SplineAnimatorCamera>();
			if (splineCam.passedTime >= 1.0f || Input.GetKeyUp(KeyCode.Space) || Input.GetButtonDown("Fire1"))
			{
				bPreRaceFlyByCamInit = false;
				splineCam.Reset();
				raceTimer = 0;
				BeginCountdown();
			}
		}
		else
		{
			// If no race pre race fly by camera, just bypass to countdown
			BeginCountdown();
		}
	}

	#endregion //WAITFORLOADCOMPLETE

	#region WAITFORGOALS
	private void BeginNetWaitingForReadyPlayers()
	{
		// In DEV with waitToReadyUp set, it returns without changing state, so the caller repeats
		// next frame. Otherwise it marks the local racers ready, which the host reads through
		// AreRemoteRacersReady.
		if (OOB.environment == OOB.Environment.DEV)
		{
			if (NetworkManager.Instance.waitToReadyUp)
			{
				Logger.AddMessage("Waiting to ready up!", Logger_Message.ePriority.MEDIUM);
				return;
			}
		}

		print("Setting readyToRace for local racers");
		// send ready signal
		foreach( Racer localRacer in RacerManager.GetInstance().GetLocalRacers() )
		{
			localRacer.reliableSyncData.readyToRace = true;
		}
		
		print("WaitingForReadyPlayers");
		currentState = RACESTATE.NET_WAITFORREADYPLAYERS;
	}

	private void BeginSinglePlayerWaitingForGoalConfirm()
	{
		currentState = RACESTATE.SP_WAITFORGOALSCREEN;
	}
	#endregion //WAITFORGOALS

	#region COUNTDOWN
	private void BeginCountdown()
	{
		// Starts the countdown: music and OnStartCountdown unless skipCountdown is set, then hides
		// the pre-race panel and redraws the lap counter. It pushes the first countdown camera, or
		// the vehicle camera when there are none or when joinedLate. It then resets spline props
		// and next-race votes, and lets the host reshuffle next-race choices.
		if (skipCountdown == false)
		{
			if (joinedLate) // countdown jingle will start at 1... you hear 2/3/Go
			{
				if (musicComponent != null)
					musicComponent.StartCountdown();

				OOB.BroadcastAll("OnStartCountdown", null);
				
				// Late joiners start from 0 and the others from 3. RunCountdown compares the
				// truncated timer against this to decide when the next beep plays.
				currentCountdownSound = 0;
			}
			else // countdown jingle will start at 3... you hear 3/2/1/Go.
			{
				if (musicComponent != null)
					musicComponent.StartCountdown();

				OOB.BroadcastAll("OnStartCountdown", null);

				currentCountdownSound = (int)COUNTDOWN_SECONDS;
			}
		}
		else if (!isTutorial)
		{
			Debug.LogError("skipCountdown is enabled in a non-tutorial race, this is probably an error!");
		}

		if( isNetworkRace )
		{
			oobUIPreraceNetworkPanel netPanel = GameObject.Find("oobUIPreraceNetworkPanel").
				GetComponent<oobUIPreraceNetworkPanel>() as oobUIPreraceNetworkPanel;
			
			netPanel.HideUI();
			
			oobUIHUD hud = GameObject.Find("oobUIHUD").GetComponent<oobUIHUD>();
			if(hud)
			{
				hud.ShowRaceUI();			
			}
			
			endRaceLobby.InRaceListAllowed = true;
		}
		else if ( isChallengeRace )
		{
			oobUIPreraceChallengePanel panel = GameObject.Find("oobUIPreraceChallengePanel").
				GetComponent<oobUIPreraceChallengePanel>() as oobUIPreraceChallengePanel;

			panel.HideUI();
		}
		else
		{
			if( oobUIPreracePanel.instance )
				oobUIPreracePanel.instance.HideUI();
		}
		
		if( racerListData[playerIndex].racer is RacerPlayer )
		{
			// A single-lap race passes true, which hides the lap counter.
			bool amIOnLastLap = (maxLaps > 1) ? false : true;
			lastCurrentLap = -1;
			UpdateLapCounter(amIOnLastLap, racerListData[playerIndex].lapCounter, maxLaps);
		}
		
		if (cameraManager != null)
		{
			// Push a new camera
			if( preRaceFlybyCamera )
				preRaceFlybyCamera.gameObject.active = false;
			
			CameraTransitionType transitionType = CameraTransitionType.CUT;
			if (isTutorialRace || joinedLate) 
			{
				transitionType = CameraTransitionType.CUT;
			}

			if (preRaceCountdownCameras.Count < 1 || joinedLate)
			{
				cameraManager.PushCamera(vehicleCamera.transform, transitionType, 2.0f);
			}
			else
			{
				cameraManager.PushCamera(preRaceCountdownCameras[0], transitionType, 2.0f);
			}

		}
		
		// Hide Goals..........
		if ( splinePropList != null )
		{
			foreach (SplineAnimator splineProp in splinePropList )
			{
				splineProp.passedTime = 0;
			}
		}	
		
		// Reset the next race votes
		foreach( RacerPlayer localRacer in RacerManager.GetInstance().GetLocalRacerPlayers() )
		{
			localRacer.reliableSyncData.nextRaceVote = -1;
		}
		
		if ( NetworkManager.IsServer() )
		{
			NetworkManager.Instance.raceChooser.RandomizeChoices();
		}
		// A local SinglePlayer race waits for the goal panel to leave the screen. Every other race
		// shows the start panel and counts down now.
		if( SinglePlayer.instance && !isNetworkRace )
		{
			currentState = RACESTATE.WAITFORGOALSTOBEOFFSCREEN;
		}
		else
		{
			oobUIRaceStartPanel panel = FindRaceStartPanel();
			if (panel)
			{
				if (joinedLate)
				{
					panel.showSkipToGo();
				}
				else
				{
					panel.show();
				}
			}
		
			currentState = RACESTATE.COUNTDOWN;
		}
	}
	
	private void RunCountdown()
	{
		// Slot 0's timer drives the whole countdown. With 3 seconds, the first frame truncates to
		// 2, which differs from 3, so it beeps and pushes camera 0. At 1 it pushes camera 1. At 0
		// it pushes camera 2 and lerps to the vehicle camera. At 0 or below it plays go and enters
		// ENABLECAR. An empty racer list does nothing.
		if(racerListData.Length > 0)
		{
		racerListData[0].countdownTimer -= Time.deltaTime;
		
		if (racerListData[0].countdownTimer <= 0 || skipCountdown)
		{
			oobUIRaceStartPanel panel = FindRaceStartPanel();
			if( panel != null )
				panel.hide("Dismiss Forward");

			goAudioSource.Play();
			
			if (musicComponent != null)
				musicComponent.StartRace();

			if (!isChallengeRace )
			{
				CarConfig myCarConfig = racerListData[0].racer.VehicleInstance.GetCarConfig();

				if (playerProfileData != null)
				{
					playerProfileData.SetupPlayerGameData(myCarConfig);
				}
			}

			CarSim carSim = racerListData[0].racer.VehicleInstance.Vehicle.GetComponent<CarSim>();

			// Only give the meter any value for the player
			if (racerListData[0].racer is RacerPlayer)
			{
				// Only a player in slot 0 gets the starting meter value here; AI slots are left as
				// they are.
				if (racerListData[0].racer.VehicleInstance.GetCarConfig().Upgrade_meter_Start)
				{
					racerListData[0].racer.playerGameData.abilityPoints.currentValue = 100 * carSim.carSimTuneValues.meter_Start_Value;
				}
			}

			currentState = RACESTATE.ENABLECAR;
		}
		else
		{
			int countdownSecond = (int)(racerListData[0].countdownTimer * 1f);
			
			if (countdownSecond != currentCountdownSound)
			{
				countdownAudioSource.Play();
				currentCountdownSound = countdownSecond;
				
				int currentCountdownCamera = 2 - countdownSecond;
				
				if (preRaceCountdownCameras.Count > currentCountdownCamera)
				{
					cameraManager.PushCamera(preRaceCountdownCameras[currentCountdownCamera], CameraTransitionType.CUT, 1);
				}
				
				if (countdownSecond == 0)
				{
					cameraManager.PushCamera(vehicleCamera.transform, CameraTransitionType.LERP, 1.5f);
				}
			}
		}
		}
	}
	#endregion //COUNTDOWN

	#region WAITFORGOALOFFSCREEN
	private void RunSinglePlayerWaitingForGoalsScreen()
	{
		// Waits until the challenge or standard pre-race panel stops transitioning. It then shows
		// the race start panel, except in tutorials or with the countdown skipped, and enters
		// COUNTDOWN.
		if( isChallengeRace )
		{
			GameObject panelObj = GameObject.Find("oobUIPreraceChallengePanel");
			if (panelObj)
			{
				oobUIPreraceChallengePanel panel = panelObj.GetComponent<oobUIPreraceChallengePanel>();
				if (panel.IsTransitioning == false)
				{
					oobUIRaceStartPanel startPanel = FindRaceStartPanel();
					if (startPanel)
					{
						startPanel.show();
					}
					currentState = RACESTATE.COUNTDOWN;
				}
			}
		}
		else if( oobUIPreracePanel.instance != null && !oobUIPreracePanel.instance.IsTransitioning )
		{
			if( !isTutorial && !skipCountdown) // If so, we never showed it
			{
				oobUIRaceStartPanel panel = FindRaceStartPanel();
				if (panel)
				{
					panel.show();
				}
			}	
			currentState = RACESTATE.COUNTDOWN;
			
		}
	}
	#endregion // WAITFORGOALOFFSCREEN

	#region ENABLECAR
	private void RunEnableCar()
	{
		// Releases every slot in one frame, tells SinglePlayer or NetworkManager the race started,
		// and enters MAINRACELOOP.
		for( int i = 0; i < numRacers; ++i )
		{
			EnableRacer(ref racerListData[i]);
		}
		
		if ( SinglePlayer.instance && !isNetworkRace )
		{
			SinglePlayer.instance.RaceStarted(isRestartedRace);
		}
		else if( isNetworkRace )
		{
			NetworkManager.Instance.ReportStartOfRace( raceSceneName );
		}

		isRestartedRace = false;
		m_haveRunRaceOverAlready = false;
		currentState = RACESTATE.MAINRACELOOP;
	}

	/// <summary>
	/// Starts one racer: input on, vehicle active, and unreliable sync resumed after
	/// SetupNetworkRacerList paused it. For a player with a profile, race boosters switch on,
	/// including the free boost when boost20 is unlocked. A null racer returns at once.
	/// </summary>
	private void EnableRacer(ref RaceStruct racerData)
{
		if( racerData.racer == null ) return;
		racerData.racer.raceStarted = true;
		racerData.racer.inputNotAllowed = false;
		
		if(racerData.racer is RacerPlayer)
		{
			RacerPlayerInput_mobile mobilePlayer = ((RacerPlayer)racerData.racer).platformInput as RacerPlayerInput_mobile;
			if (mobilePlayer != null)
				mobilePlayer.RefreshMobileButtons();
		}
		
		if( racerData.propVehicle )
		{	
			racerData.propVehicle.active = true;
		}
		
		racerData.racer.unreliableSyncData.ignoreSync = false;
		if( racerData.racer is RacerPlayer && playerProfileData )
		{
			// get if player has extra free boost
			bool hasFreeBoost = false;
			
			if (playerProfileData.FindInUnlockedUpgradesByAssetName("boost20") != null) 
			{
				hasFreeBoost = true;
			}

			// enable paid boost
			raceObjects.EnableRaceBoosters(hasFreeBoost);
		}

	}
	#endregion //ENABLECAR

	#region MAINRACELOOP

	private void RunMainRaceLoop()
	{
		// One racing frame: clock, debug keys, late joiners in a network race, synced progress and
		// rankings. Then checkpoint and lap bookkeeping for every local or AI racer still racing.
		// Ranking runs before the bookkeeping, so a lap completed this frame shows in positions on
		// the next frame.
		UpdateRaceTimer();
		
		UpdateInstantWin();
		
		if( isNetworkRace)
		{	
			InsertLateJoiners();
			UpdateLateJoiners();
		}

		// Main race loop
		UpdateRacerListDataFromSyncData();
		
		for (int i = 0; i < numRacers; ++i)
		{
			UpdateRacerPosition(ref racerListData[i]);
		}
		
		// Change camera behind racer
		if (cameraManager.HasDebugCamera())
		{
			if(CarnageConfig.MARKETING_BUILD_SCREENSHOT_MODE)
			{
				RaceStruct racer = racerListData[playerIndex];
				RacerPlayer playerRacer = (RacerPlayer)racer.racer;
				
				if (cameraManager.IsDebugCameraMoving())
				{
					playerRacer.inputNotAllowed = true;
				}
				else
				{
					playerRacer.inputNotAllowed = false;
				}
				
				// Tab only switches the followed racer while the debug camera is still, and player
				// input is held while it moves.
				if (Input.GetKeyUp(KeyCode.Tab) && !cameraManager.IsDebugCameraMoving())
				{
					debugCameraIndex = debugCameraIndex+1;
					
					if( debugCameraIndex >= racerListData.Length || racerListData[debugCameraIndex].propVehicle == null )
						debugCameraIndex = 0;
					
					vehicleCamera.target = racerListData[debugCameraIndex].propVehicle.transform;
				}
			}
		}
		
		for (int i = 0; i < numRacers; ++i)
		{
			Racer racer = racerListData[i].racer;
			
			if( racer == null )
				continue;
			
			// Clamps the index to the last counted checkpoint, so checkpoint lookups stay in range
			// after a shortcut past the finish.
			if( racerListData[i].currentCheckpoint > checkpointCount-1 )
			{
				racerListData[i].currentCheckpoint = checkpointCount-1;
			}
			
			// Remote racers are skipped here; their lap and checkpoint come from
			// UpdateRacerListDataFromSyncData.
			if (racerListData[i].finished == false && !racer.IsRemote())
			{
				if (IsCheckpointHit(racerListData[i]) == true)
				{	
					bool lapFinished = IsLapFinished(racerListData[i]);

					// If we reached a checkpoint that is not the a final checkpoint, then we just increment the checkpoint counter.
					// If a lap is finished, then the lap counter is incremented, but nothing else is done other than notifying the user.
					// The "finish" of a race is determined by when a racer's lap counter is incremented just before we display a race
					// end notification to the user.

					if (lapFinished)
					{
						// They've just completed a lap!
						if (racerListData[i].lapCounter != maxLaps)
						{
							racerListData[i].carSim.DisplayFinishedLapMessage(racerListData[i].lapCounter);
						}
						
						// Increment this so the next few 'ifs' work correctly...
						racerListData[i].lapCounter++; 
						racerListData[i].currentCheckpoint = 0;
						racerListData[i].hitCheckpoint = false;
						racerListData[i].finalCheckpoint = false;
						
						if( racer is RacerPlayer )
						{
							shouldUpdateLapCounter = true;
						}
						
						print("we are on lap # : "+racerListData[i].lapCounter);
						if (IsFastestLap(racerListData[i]))
						{
							racerListData[i].fastestLap = raceTimer-racerListData[i].lapStartTime;
						}
						
						// An endless race never reaches the finish branch, and laps just keep
						// counting.
						bool endlessRace = demo_EndlessRace || (isNetworkRace && NetworkManager.Instance.endlessRacingMode);
						
						if( IsLastLap(racerListData[i].lapCounter) && !endlessRace )
						{
							print("finish time : "+raceTimer);
							print("finish position : "+racerListData[i].position);
							
							racerListData[i].finished = true;
							
							racerListData[i].finishTime = raceTimer;
							if( !isNetworkRace )
							{
								if( racer.IsLocalPlayer() )
								{	
									// All four tutorial scenes go to TUTORIAL_ENDMSGBOX1, which
									// Update turns straight into the tutorial race-over panel.
									if (raceSceneName == "Tutorial_race_1") 
									{
										currentState = RACESTATE.TUTORIAL_ENDMSGBOX1;
									}
									else if (raceSceneName == "Tutorial_ShortcutPortal") 
									{
										currentState = RACESTATE.TUTORIAL_ENDMSGBOX1;
									}
									else if (raceSceneName == "Tutorial_race_2") 
									{
										currentState = RACESTATE.TUTORIAL_ENDMSGBOX1;
									}
									else if (raceSceneName == "Tutorial_InAir") 
									{
										currentState = RACESTATE.TUTORIAL_ENDMSGBOX1;
									}
									else 
									{
										currentState = RACESTATE.RACEOVERSCREEN;
									}
								}
							}
							else
							{
								// In a network race, the finish is ranked and reported through the
								// same path used for synced remote finishes.
								OnNetworkRacerFinished( racerListData, i, racerListData[i].finishTime );
							}

							racer.inputNotAllowed = true;
							
							racerListData[i].carSim.TurnOffOutOfBoundsSynced();
							
							// Only a player gets the screenshot, HUD cleanup and end-of-race
							// transition; an AI that finishes just loses input.
							if ( racer is RacerPlayer )
							{
							
								// ***** Finished Screenshotting...
								if (screenshotter!=null)
								{
									screenshotter.GetComponent<RaceRecorder>().PrepareForUpload(racer.positionRecord);
								}
								if (screenshotter!=null)
								{
									Transform vehicleTr = racer.VehicleInstance.Vehicle.transform;
									screenshotter.TakeHiResShot(  vehicleTr.position + vehicleTr.forward*7.0f + vehicleTr.up*2.0f,
		                                                     vehicleTr.position + vehicleTr.up*2.0f);
								}

								
								racerListData[i].carSim.ClearCurrentPowerUp();
								
								GameObject currPowerupPanelObj = GameObject.Find ("oobUIHUD/oobUIPowerUpPanel");
								if (currPowerupPanelObj!=null)
								{
									oobUIPowerUpPanel powerupPanel = currPowerupPanelObj.GetComponent<oobUIPowerUpPanel>(); 
									powerupPanel.ClearPowerUp();
								}
								
								(racer as RacerPlayer).HideAbilityCounter();

								GameObject hudbonus = GameObject.Find("oobUIHUD/oobUIRacePanel/oob_ScoreBonus");
								if (hudbonus)
								{
									hudbonus.GetComponent<oobUIScoreBonusManager>().Hide();
								}

								DoEndRaceTransition(ENDRACEMODE.FINISHED);
								
								OnscreenScoreFx scoreFx = OnscreenScoreFx.GetInstance();
								if(scoreFx)
								{
									scoreFx.RestartRace();
								}
							}	
						}
						else
						{
							// A lap that is not the last starts the next lap's timing from now.
							racerListData[i].lapStartTime = raceTimer;
						}
					}
					else
					{
						// A mid-lap checkpoint just advances the index and clears the hit flag, so
						// the next checkpoint can be accepted.
						racerListData[i].currentCheckpoint++;
						racerListData[i].hitCheckpoint = false;
						SetCurrentCheckpoint(racerListData[i]);
					}
				}
			}
		}
	}
	#endregion //MAINRACELOOP
	
	
	#region RACEOVERSCREEN
	private void DoEndRaceTransition(ENDRACEMODE mode)
	{
		// Ends the race for the slot at playerIndex, whose racer must be a RacerPlayer. It builds
		// RaceResults from that slot and the player's counters, reports to SinglePlayer and fills
		// the result panels. A network race moves to waiting for others on FINISHED or INSTAWIN,
		// or to the post-race lobby on DNF or LATEJOIN, and shows its panels from a coroutine.
		print("finished... DoEndRaceTransition: "+mode);
		
		if( endRaceLobby )
		{
			endRaceLobby.HideRaceOverTimer();
		}
		
		// Populate results struct
		RaceStruct racer = racerListData[playerIndex];
		RacerPlayer racerPlayer = (RacerPlayer)racer.racer;
		RaceResults results = new RaceResults();

		results.raceName = raceSceneName;
		results.vehicle = (racerPlayer.VehicleInstance != null) ? racerPlayer.VehicleInstance.GetCarConfig().VehicleType : null;
		results.position = racer.position;
		results.time = racer.finishTime;
		results.racerNetworkId = racerPlayer.networkId;
		results.name = racerPlayer.Name;
		
		results.flipPoints = (int) racerPlayer.playerGameData.abilityPoints.raceFlipPoints;
		results.spinPoints = (int) racerPlayer.playerGameData.abilityPoints.raceSpinPoints;
		results.rollPoints = (int) racerPlayer.playerGameData.abilityPoints.raceRollPoints;
		// Air points include the flip, spin and roll points. Raw air 120 with 10, 20 and 30 gives
		// 180.
		results.airPoints = (int) (racerPlayer.playerGameData.abilityPoints.raceAirPoints + results.flipPoints + results.spinPoints + results.rollPoints);
		results.shortcutsTaken = racerPlayer.numberOfShortcutPortalsUsed;
		results.skillShotsTaken = racerPlayer.numberOfSkillShotPortalsTaken;
		// portalsTaken counts portal power-ups plus the shortcuts already in shortcutsTaken.
		results.portalsTaken = racerPlayer.numberOfPortalPowerupsTaken + results.shortcutsTaken;
		results.opponentsHitWithWeapons = racerPlayer.numberOfPowerupHits;
		results.opponentsHitWithLvl2Weapons = racerPlayer.numberOfPowerupHitsLvl2;
		results.opponentsHitWithLvl3Weapons = racerPlayer.numberOfPowerupHitsLvl3;

		results.specialPoints = (int) racerPlayer.playerGameData.abilityPoints.bridgeRollPoints;
		
		updateRaceTimer = false;
		
		if( !isNetworkRace && SinglePlayer.instance != null )
		{
			SinglePlayer.instance.RaceFinished(results);

			if (isTutorial == false)
			{
				// report leaderboards
				GameCenterSingleton.Instance.ReportLeaderboardTime(results.raceName, results.time);
			}
		}
		msgFxDisplayer.TurnOffScreenMessage();
		
		if( isNetworkRace )
		{
			oobUIPreraceNetworkPanel netPanel = GameObject.Find("oobUIPreraceNetworkPanel").
					GetComponent<oobUIPreraceNetworkPanel>() as oobUIPreraceNetworkPanel;
			
			netPanel.HideUI();

			if (mode != ENDRACEMODE.LATEJOIN && oobUIRaceOverPanel.instance != null)
			{
				oobUIRaceOverPanel.instance.PopulateResults( results );
			}

			if (mode == ENDRACEMODE.FINISHED || mode == ENDRACEMODE.INSTAWIN)
			{
				currentState = RACESTATE.NET_WAITINGFORPLAYERSTOFINISH;
			}
			else
			{
				currentState = RACESTATE.NET_WAITINGFORPOSTRACELOBBY;
			}
		}
		else if( isTutorialRace )
		{	
			oobUIRaceOverTutorialPanel.instance.PopulateResults( results );
			oobUIRaceOverTutorialPanel.instance.SetReward(results.CalculateCoinsEarnt());
		}
		else if( oobUIRaceOverPanel.instance != null )
		{	
			oobUIRaceOverPanel.instance.PopulateResults( results );
		}
		
		
		if( musicComponent != null )
		{
			musicComponent.EndOfRace();
		}
		
		racerPlayer.inputNotAllowed = true;
		
		if (postRaceFlybyCamera != null && cameraManager!=null)
		{
			if (vehicleCamera)
				vehicleCamera.target = null;

			// Push up RACEOVERSCREEN camera (the actual data and "panel" is another thing)
			postRaceFlybyCamera.gameObject.active = true;
			cameraManager.PushCamera(postRaceFlybyCamera, CameraTransitionType.LERP, 2);
			
			SplineAnimatorCamera splineCam = postRaceFlybyCamera.gameObject.GetComponent<SplineAnimatorCamera>();
			if( splineCam )
			{
				splineCam.Reset();
			}
		}
		
		if( isNetworkRace ) // If network race, lets delay a little before showing stuff
		{
			StartCoroutine( DoNetworkEndRaceTransition( mode, results ) );
		}
		else
		{
			if (isTutorialRace)
			{
				// The tutorial race over panel is shown by the tutorial states.
			}
			else if( oobUIRaceOverPanel.instance )
			{
				oobUIRaceOverPanel.instance.ShowPanel();
			}
		}
	}
	
	IEnumerator DoNetworkEndRaceTransition(ENDRACEMODE mode, RaceResults results )
	{
		// This flag prevents people who finished from getting to fast of pats on the 
		// back for beating other folks to the finish line...
		endRaceLobby.InRaceListAllowed = false;
		
		oobUIRaceOverPanel raceOverPanel = oobUIRaceOverPanel.instance;
		if (mode != ENDRACEMODE.LATEJOIN && raceOverPanel != null)
		{	
			if( mode == ENDRACEMODE.DNF && endRaceLobby != null )
			{
				endRaceLobby.ShowTimeUp();
				yield return new WaitForSeconds( 0.95f + 0.15f );
			}
			
			raceOverPanel.ShowPanelForNetworkRace( mode );
			
			yield return new WaitForSeconds( 1.10f + 0.15f );
			
			// Finishes processed after ours with earlier times can push our position down, so the
			// results are refreshed before the rank is shown.
			if( results.position != racerListData[playerIndex].position )
			{
				print("Local player's position changed since he finished! "
				      +results.position+" --> "+racerListData[playerIndex].position );
				results.position = racerListData[playerIndex].position;
				raceOverPanel.PopulateResults(results);
			}
			
			// shows rank and stars
			raceOverPanel.ShowNetworkedRank( results );
			
			// Keep rewards Panel on screen for some time to diplay rewards..
			yield return new WaitForSeconds( REWARDS_PANEL_TIME );

			raceOverPanel.StartTransition("Dismiss Forward");

			yield return new WaitForSeconds( 0.5f );
		}

		oobUIEndRaceLobby raceLobbyPanel = GameObject.Find("oobUIEndRaceLobby").GetComponent<oobUIEndRaceLobby>();
		
		raceLobbyPanel.SetRacerResults( results );

		switch(mode)
		{
		case ENDRACEMODE.FINISHED:
			raceLobbyPanel.ShowEndOfRaceFinished();
			break;
		case ENDRACEMODE.DNF:
			raceLobbyPanel.ShowEndOfRaceDNF();
			break;
		case ENDRACEMODE.LATEJOIN:
			raceLobbyPanel.ShowEndOfRaceJip();
			break;
		case ENDRACEMODE.INSTAWIN:
			raceLobbyPanel.ShowEndOfRaceFinished();
			break;
		}
		
		if (mode != ENDRACEMODE.INSTAWIN && mode != ENDRACEMODE.LATEJOIN)
		{
            NetworkManager.Instance.ReportEndOfRaceResults(results, raceOverPanel.BringInRaceStreakForNetworking);
		}
	}
	
	private void RunRaceOver(bool reallydone = false)
	{
		// Only run once
		if( m_haveRunRaceOverAlready )
		{
			return;
		}
		
		for(int i = 0; i < numRacers; ++i)
		{
			if( racerListData[i].finished || reallydone )
			{
				if (racerListData[i].racer is RacerPlayer)
				{
					OOB.BroadcastAll("OnRaceOver", null);
					m_haveRunRaceOverAlready = true;
				}				
			}
		}
	}
	
	private void ResetTutorials()
	{
		// Broadcasts a tutorial restart, hides the race UI and resets every TutorialCheckpoint
		// under Checkpoints.
		GameObject checkpointController = GameObject.Find("Checkpoints");
		
		OOB.BroadcastAll("OnTutorialRestart", null);
		
		oobUIHUD hud = GameObject.Find("oobUIHUD").GetComponent<oobUIHUD>();
		if(hud)
		{
			hud.HideRaceUI();
		}
		
		if( checkpointController )
		{
			for (int i = 0; i < checkpointController.transform.childCount; ++i)
			{
				TutorialCheckpoint tc = checkpointController.transform.GetChild(i).GetComponent<TutorialCheckpoint>();
				
				if (tc)
				{
					tc.Reset();
				}
			}
		}
	}

	private void RunRaceCleanup()
	{
		// Tears down a finished race: effects and music stop, every slot is marked uninitialised,
		// and vehicles are hidden and deactivated. In a network race, owned racers' synced data
		// and all slot data reset. The next state is NET_LOADNEXTRACE when a next race is chosen,
		// INIT to restart, or PRE_INIT when the list was never built.
		CleanUpGFX();
        if( musicComponent != null )
        {
            musicComponent.Stop();
        }

		if ( isNetworkRace )
		{
			if( !loadingNewRace )
			{
				SetupRacerList();

				oobUIHUD hud = GameObject.Find("oobUIHUD").GetComponent<oobUIHUD>();
				if(hud && !isTutorial)
				{
					hud.ShowRaceUI();
				}
			}
		}
		
		if( racerListData != null )
		{
			for (int i = 0; i < numRacers; ++i)
			{
				// Clearing initialized makes InitRace run InitRacerListDataSlot again for every
				// slot.
				racerListData[i].initialized = false; // force reinitialize
				if( racerListData[i].racer )
				{
					VehicleInstance vehicleInstance = racerListData[i].racer.GetComponent<VehicleInstance>();
					if( vehicleInstance )
					{
						vehicleInstance.HideVehicle();
					}
					
					if( racerListData[i].propVehicle == null )
					{
						racerListData[i].propVehicle = racerListData[i].racer.VehicleInstance.Vehicle;
					}
					racerListData[i].propVehicle.active = false;
					
					racerListData[i].racer.raceStarted = false;
					racerListData[i].racer.inputNotAllowed = false;
					print ("inputnotallowed is : " + racerListData[i].racer.inputNotAllowed);
					
					// Turn off animations
					if( vehicleInstance )
					{
						VehicleAnimManager _baseVehicleAnimManager = vehicleInstance.Vehicle.GetComponent<VehicleAnimManager>();
						
						if ( _baseVehicleAnimManager )
						{
							_baseVehicleAnimManager.CleanUp();
						}
					}
					
					RacerFx racerFx = racerListData[i].propVehicle.GetComponent<CarSim>().m_racerFx;
					
					if (racerFx)
					{
						racerFx.StopAllIdleFx();
					}
					
					if( isNetworkRace )
					{
						// Reset synced state for racers we own
						if( racerListData[i].racer != null
						    && !racerListData[i].racer.IsRemote() )
						{
							// Reset Racer State
							racerListData[i].racer.reliableSyncData.Reset();
							racerListData[i].racer.reliableSyncData.raceState = currentState;
							racerListData[i].racer.raceSpline = null;
							
							if( racerListData[i].racer.IsAI() )
								racerListData[i].racer.Reset(); // for ai adjust and partner unregister.
						}
						
						racerListData[i].ResetRaceData();
					}
				}
			}
		}
		
		raceTimer = 0f;
		
		ResetTutorials();

		OOB.BroadcastAll("OnRaceCleanup", null);

		bPreRaceFlyByCamInit = false;

		msgFxDisplayer.TurnOffScreenMessage();
		
		if( loadingNewRace )
		{
			string raceName;
			string raceOnThisDevice;
			if( NetworkManager.Instance.raceChooser.GetWinner( out raceName, out raceOnThisDevice ) )
			{
				// Move into the next race
				currentState = RACESTATE.NET_LOADNEXTRACE;
				NetworkManager.Instance.LoadRace(raceName, raceOnThisDevice, eFirstRace.NO );
			}
			else
			{
				Debug.LogError( "We were told to load the next race, but we don't have a next race to load? "
				               +"This is probably broken. Restarting current race..." );
				currentState = RACESTATE.INIT;
			}
		}
		else if( racerListData != null ) 
		{
			// Reinit the race now
			currentState = RACESTATE.INIT;
		}
		else
		{
			// this happens when we receive race restart message while
			// we haven't even finished initializing the race!
			Logger.AddMessage("Restarting current race before we even finished initializing the racerlist!!!", Logger_Message.eRemoteLog.YES);
			currentState = RACESTATE.PRE_INIT;
		}
	}
	#endregion //RACEOVERSCREEN

	// This happens when a player is AFK and isn't playing the race for some reason
	// we dont want them anymore.
	private void OnPlayerAFK()
	{
		// Only a network race acts on inactivity, by showing the kick dialog.
		if( isNetworkRace )
		{
			Debug.Log( "Player is AFK in network race. Booting to FE!" );
			NetworkManager.Instance.ShowDialog_KickedForInactivity();
		}
	}

	public void QuitRaceToFrontend()
	{
		// The state check makes repeat calls harmless: the disconnect and garage load happen once.
		if( currentState != RACESTATE.QUITTING_RACE )
		{
			currentState = RACESTATE.QUITTING_RACE;
			
			if( isNetworkRace )
			{
				NetworkManager.Instance.Disconnect();
			}
			
			LoadingSpinner.ShowIfLoaded();
			
			LevelLoader.BackToGarage();
		}
	}

	public bool AreRemoteRacersReady()
	{
		// A remote racer counts as ready when readyToRace or joinedLate is set, and null entries
		// are skipped. With no remote racers this is true.
		foreach( RacerRemote remote in RacerManager.GetInstance().GetRemoteRacerPlayers() )
		{
			if( remote != null && !remote.reliableSyncData.readyToRace
				&& !remote.reliableSyncData.joinedLate )
			{
				return false;
			}
		}
		return true;
	}

	private void RunNetWaitingForReadyPlayers()
	{
		// The host waits out a host migration, then waits until remote racers are ready or the
		// force-start time passes; a missing force-start time also lets it proceed. It then builds
		// the start grid from the race seed and sends start time, seed and grid. Clients skip to
		// NET_WAITFORRACESTARTTIME at once.
		if( NetworkManager.IsServer() )
		{
			if( NetworkManager.Instance.hostMigration.inProgress ) {
				Logger.AddMessage("Waiting to proceed -- migration in progress", Logger_Message.ePriority.MEDIUM);
				return;
			}
			
			if( !AreRemoteRacersReady() )
			{
				if( NetworkManager.Instance.raceForceStartCountdownTime != null
					&& NetworkManager.Instance.networkTime < NetworkManager.Instance.raceForceStartCountdownTime.Value )
				{
					return;
				}
				else
				{
					Debug.LogWarning("Some racers are taking too long to load. We'll just start without them!");
				}
			}

			// We'll use the raceRandomSeed with all connected player synced racer-id's to determine 
			// the in-race start grid positions for everyone else in the race, since this is deterministic!
			int raceRandomSeed = NetworkManager.Instance.raceChooser.raceRandomSeed;
			
			DetermineInitialNetworkStartGrid( raceRandomSeed, out initialNetworkStartGridConfig );

			// The grid becomes space-separated view-ID hashes: hashes 101, 57 and 230 give "101 57
			// 230", which clients parse back with SetInitialStartGridConfigFromString.
			string initialStartGridConfig = String.Empty;
			foreach( int racerViewId in initialNetworkStartGridConfig )
			{
				if( !String.IsNullOrEmpty(initialStartGridConfig) ) initialStartGridConfig += " ";
				initialStartGridConfig += racerViewId.ToString();
			}

			// Tell everyone to start
			NetworkManager.Instance.rpcSender.SendToAll_SetRaceStartTime(NetworkManager.Instance.networkView, _tuneNetSecondsToWaitForRaceStart, raceRandomSeed,  initialStartGridConfig);
		}

		// Racer vehicle will set itself into position in FixedUpdate and start racing when the start time comes
		currentState = RACESTATE.NET_WAITFORRACESTARTTIME;
	}
	
	// Host only
	private void OnMigrateBecomeHost()
	{
		// If this client becomes host while waiting for a start time that was never set, it
		// returns to NET_WAITFORREADYPLAYERS so that it sends the start itself. Past
		// NET_WAITFORRACESTARTTIME, in enum order, its late-join flags are cleared.
		if( currentState == RACESTATE.NET_WAITFORRACESTARTTIME )
		{
			if (NetworkManager.Instance.raceStartTime == null)
			{
				Logger.AddMessage("Became host before race start was established...need to set the race start time!", Logger_Message.ePriority.MEDIUM);
				currentState = RACESTATE.NET_WAITFORREADYPLAYERS;
				return;
			}
		}
		
		if (joinedLate && currentState > RACESTATE.NET_WAITFORRACESTARTTIME)
		{
			Logger.AddMessage("RaceLogic: We joined late and then became host! Need to clear our joined late flag or the next race will hang.", Logger_Message.ePriority.MEDIUM);
			joinedLate = false;
			racerListData[playerIndex].racer.reliableSyncData.joinedLate = false;
		}
	}

	private void RunNetWaitingForRaceStartTime()
	{
		// Begins the countdown once the start time has come and the grid is placed. A late joiner
		// instead keeps its own car shown until 3 seconds after the panel appeared. While stuck,
		// it logs its full state every 30 realtime seconds and sends QueryPlayerStuckState to the
		// server.
		if( NetworkManager.Instance.IsTimeToStartRace() && networkStartGridSetup == true )
		{
			if( joinedLate
				&& Network.time-preraceNetworkPanelStartTime < 3.0 )
			{
				// Late joiners keep the prerace network panel up for a few seconds.
				TurnOnJustPortaledForRacer( ref racerListData[playerIndex] );
			}
			else
			{
				BeginCountdown();
				nextTimeToQueryHostsState = null;
			}
		}
		else
		{
			if( nextTimeToQueryHostsState == null ) nextTimeToQueryHostsState = Time.realtimeSinceStartup + 30.0f;
			if( nextTimeToQueryHostsState != null && Time.realtimeSinceStartup >= nextTimeToQueryHostsState.Value )
			{
				Logger.AddMessage( "We are stuck waiting for race to start?", Logger_Message.ePriority.MEDIUM );
				
				string buf = String.Empty;
				string prefix = "STUCK_WAITING("+stateTimer+") ";
				buf += prefix+"Local Current realtime is: "+Time.realtimeSinceStartup+" Network.time is: "+Network.time;
				buf += "\n"+prefix+"Local TimeToStartRace? "+NetworkManager.Instance.IsTimeToStartRace();
				buf += "\n"+prefix+"Local StartGridSetup? "+networkStartGridSetup;
				buf += "\n"+prefix+"Local AreRemoteRacersReady? "+AreRemoteRacersReady();
				buf += "\n"+prefix+"Local joinedLate? "+joinedLate+" RaceState? "+currentState;
				buf += "\n"+prefix+"Local raceStartTime="+NetworkManager.Instance.raceStartTime;
				buf += "\n"+prefix+"Local raceForceEndTime="+NetworkManager.Instance.raceForceEndTime;
				buf += "\n"+prefix+"Local postRaceLobbyEndTime="+NetworkManager.Instance.postRaceLobbyEndTime;
				foreach( Racer racer in RacerManager.GetInstance().racers )
				{
					buf += "\n"+prefix+"Racer=";
					if( racer != null ) 
						buf += racer.Name+((racer.IsAI())?" BOT":" HUM")+
							((racer.IsRemote())?" Remote":" Local")+" raceState="+racer.reliableSyncData.raceState+
							" ready?"+racer.reliableSyncData.readyToRace+" late?"+racer.reliableSyncData.joinedLate;
					else buf += "NULL ?!?!";
				}
				Logger.AddMessage(buf, Logger_Message.ePriority.MEDIUM );
				
				NetworkManager.Instance.networkView.RPC("QueryPlayerStuckState", RPCMode.Server );
				nextTimeToQueryHostsState += 30.0f;
			}
		}
	}
	
	private void RunNetWaitingForPlayersToFinish()
	{
		// On the host, every frame where nobody is still racing or the force-end countdown is at
		// zero sends the post-race lobby end time. Once that time is running, unfinished racers
		// this client owns become DNF with -1, the local player gets the DNF transition, and the
		// state moves on.
		if( NetworkManager.IsServer() )
		{
			bool anyoneStillRacing = false;
			for( int i=0; i<racerListData.Length; ++i )
			{
				if( racerListData[i].racer == null )
				{
					continue;
				}
				
				if( !racerListData[i].finished )
				{
					anyoneStillRacing = true;
					break;
				}
			}
			
			if( !anyoneStillRacing || NetworkManager.Instance.SecondsUntilForceRaceEnd() == 0.0f )
			{
				NetworkManager.Instance.rpcSender.SendToAll_SetPostRaceLobbyEndTime(NetworkManager.Instance.networkView, _tuneNetMinimumSecondsForRaceResultScreen );
			}
		}
		
		if( NetworkManager.Instance.SecondsUntilPostRaceLobbyEnd() >= 0.0f )
		{
			// It's time to wrap up this race!
			
			// Mark all remaining racers as DNF...
			for( int i=0; i<racerListData.Length; ++i )
			{
				if( !racerListData[i].finished
					&& racerListData[i].racer != null
					&& !racerListData[i].racer.IsRemote() ) // other cars will take their cue from the host
				{
					OnNetworkRacerFinished( racerListData, i, -1.0f );
					if( racerListData[i].racer.IsLocalPlayer() )
					{
						DoEndRaceTransition( ENDRACEMODE.DNF );
					}
				}
			}
			
			currentState = RACESTATE.NET_WAITINGFORPOSTRACELOBBY;
		}
		else if( !racerListData[playerIndex].finished && endRaceLobby != null && !endRaceLobby.showingRaceOverTimerPanel )
		{
			// Show the race over timer while the local player is still racing
			endRaceLobby.ShowRaceOverTimer();
		}
	}
	
	private void RunNetWaitingForPostRaceLobbyEnd()
	{
		// Keeps pulling synced finishes while the lobby counts down. At zero, if the winning race
		// is this scene, the host tells everyone to restart. A different race sets loadingNewRace
		// and goes to RACECLEANUP. With no winner yet, the host refreshes quick-match AI and picks
		// one.
		UpdateRacerListDataFromSyncData();
		if( NetworkManager.Instance.SecondsUntilPostRaceLobbyEnd() == 0.0f )
		{
			string raceName;
			string race;
			if( NetworkManager.Instance.raceChooser.GetWinner( out raceName, out race ) )
			{
				if( raceName == raceSceneName )
				{
					print( "lobby should go away soon and restart the current race: "+raceName+" on "+((race!=null)?race:"(null)") );
					// The host can tell everyone else to restart right away...
					if( NetworkManager.IsServer() )
					{
						NetworkManager.Instance.rpcSender.SendToAll_RestartRace(NetworkManager.Instance.networkView);
					}
				}
				else
				{
					print( "lobby should go away soon and load the next race: "+raceName+" on "+((race!=null)?race:"(null)") );
					loadingNewRace = true;
					currentState = RACESTATE.RACECLEANUP;
				}
			}
			else // Failsafe, race should be set by now
			{
				if( NetworkManager.IsServer() )
				{
					if( NetworkManager.Instance.matchType == NetworkManager.eMatchType.QuickMatch )
					{
						NetworkManager.Instance.UpdateQuickMatchAIPopulation( NetworkManager.eNewPlayerJoining.NO );
					}
					NetworkManager.Instance.raceChooser.SelectWinner( out raceName, out race );
					print( "the winning race is: "+raceName+" on "+race );
				}
			}
		}
	}
	
	private void RunNetLoadNextRace()
	{
		print ("waiting for next race to load...");
	}
	
	private void CleanUpGFX()
	{
		// Clears each car's effects and out-of-bounds state, then scorch marks, tire tracks and
		// fire tracks.
		if( racerListData != null )
		{
			for (int i = 0; i < numRacers; ++i)
			{
				if( racerListData[i].propVehicle == null )
				continue;
				
				CarSim carSim = racerListData[i].propVehicle.GetComponent<CarSim>();
				
				if (carSim!=null)
				{
					carSim.CleanUpGFX();
					carSim.TurnOffOutOfBoundsSynced();
				}
			}	
		}	
		
		// Cleanup any left-over scorchmarks
		ScorchMarkManager markMgr = ScorchMarkManager.GetInstance();
		if (markMgr != null)
		{
			markMgr.ClearScorchMarks();
		}
		TireTracksFx.CleanupGFX();
		FireTracksFx.CleanupGFX();
	}
	
	private void CleanUpEverything()
	{
		// Also stops idle effects, cleans vehicle animations, and destroys any time bomb under an
		// Attach_TimeBomb bone through SyncedDestroy.
		CleanUpGFX();
		
		if( racerListData == null ) return;
		
		// reset each cars vis states to clean up any left over changed states
		for (int i = 0; i < numRacers; ++i)
		{
			GameObject propVehicle = racerListData[i].propVehicle;
			CarSim carSim = propVehicle != null ? propVehicle.GetComponent<CarSim>() : null;
			if (carSim != null && carSim.m_racerFx)
			{
				carSim.m_racerFx.StopAllIdleFx();
			}
			if ( propVehicle != null )
			{
				// Turn off animations
				VehicleAnimManager _baseVehicleAnimManager = propVehicle.GetComponent<VehicleAnimManager>();
				if ( _baseVehicleAnimManager )
				{
					_baseVehicleAnimManager.CleanUp();
				}
				
				//Find and destroy time bomb
				Transform[] arrayOfAttachBones = new Transform[1];
				arrayOfAttachBones[0] = OOB.FindBone( propVehicle.transform, "Attach_TimeBomb" );
				if ( arrayOfAttachBones[0] )
				{
					PowerupTimeBomb[] timeBombs = arrayOfAttachBones[0].GetComponentsInChildren< PowerupTimeBomb >();
					foreach ( PowerupTimeBomb tb in timeBombs )
					{
						tb.SyncedDestroy();
					}
				}
			}
		}
	}
	
	protected void OnDestroy()
	{
		// Skipped while the application quits. After a network session ends without a migration,
		// racers are freed, and the warmer texture is released.
		if( quittingApplication )
		{
			// No point in cleaning up anything while quitting?
			print( "Quitting application, so we'll skip RaceLogic cleanup!" );
			return;
		}
		
		print ("RaceLogic.OnDestroy cleaning up! numRacers = "+numRacers );
		CleanUpEverything();
		
		if( isNetworkRace && !NetworkManager.IsConnected()
			&& NetworkManager.Exists() && !NetworkManager.Instance.hostMigration.inProgress ) // Some messages show up very very late e.g. network was disconnected
		{
			print( "RaceLogic: Freeing up racers after end of network session" );
			RacerManager.GetInstance().FreeRemoteRacers(); // If we started from multiple scenes, this might free up racers from frontend 
			RacerManager.GetInstance().FreeLocalRacers();
		}
		
		if( shaderWarmerRT != null )
			DestroyImmediate(shaderWarmerRT);
		shaderWarmerRT = null;
	}

	// -------------------------------------------------------------------------
	private void LateUpdate() 
	{
		// Effects update manually once the race has left PRE_INIT.
		if (currentState != RACESTATE.PRE_INIT)
		{
			FxManager fxManager = FxManager.GetInstance();
			
			if( fxManager != null )
			{
				fxManager.ManualUpdate();
			}
		}
	}

	// Cheat keys and debug stuff goes here
	private void UpdateInstantWin()
	{
		if (OOB.environment == OOB.Environment.PROD)
		{
			return;
		}
		if (isNetworkRace && !CarnageConfig.allowInstaWinOnline)
		{
			return;
		}
		if (!Application.isEditor && !isNetworkRace)
		{
			return;
		}
		if( racerListData[playerIndex].finished )
		{
			return;
		}
		
		if (Input.GetKeyUp(KeyCode.I))
		{
			print("Insta-Win! finish time : "+raceTimer);
			racerListData[playerIndex].finished = true;
		    racerListData[playerIndex].finishTime = raceTimer;
			
			if( !isNetworkRace )
			{
				currentState = RACESTATE.RACEOVERSCREEN;
			}
			else
			{
				OnNetworkRacerFinished( racerListData, playerIndex, raceTimer );
			}

			DoEndRaceTransition(ENDRACEMODE.INSTAWIN);
		}
		// Force restart for network
		if (Input.GetKeyUp(KeyCode.R) && NetworkManager.IsServer()) 
		{
			print("Network Restart Race Debug Key Pressed (R)!");
			NetworkManager.Instance.networkView.RPC("RestartRace", RPCMode.All);
		}
	}

	// This means we're no longer connected to the server!
	private void NetworkDisconnected()
	{
		// We are now in a state where any input or connect/ready/join in lobby... does NOTHING. 
		if( isNetworkRace && currentState != RACESTATE.NET_DISCONNECTED )
		{
			// In a network race, the state becomes NET_DISCONNECTED once, and Update does nothing
			// in that state.
			print( "Network disconnected mid-race!" );
			currentState = RACESTATE.NET_DISCONNECTED;
		}
	}
	
	// Mark racer as DNF if they left the race
	protected void RacerLeft(object racerObj)
	{
		// A leaving racer becomes finished with -1, a DNF. Its position freezes, and others do not
		// count it as ahead. A remote leaver is also sent to the lobby.
		if( racerListData == null )
		{
			return;
		}
		
		Racer racer = (Racer)racerObj;
		for( int i=0; i<racerListData.Length; ++i )
		{
			if ( racerListData[i].racer == racer && !racerListData[i].finished )
			{
				print( "Racer "+racer.Name+" left mid-race, setting as DNF" );
				racerListData[i].finished = true;
				racerListData[i].finishTime = -1.0f;
				
				if( !racer.IsLocalPlayer() && endRaceLobby )
				{
					RaceResults results = new RaceResults();	
					results.name = racer.Name;
					results.racerNetworkId = racer.networkId;
					results.raceName = raceSceneName;
					results.position = racerListData[i].position;
					results.time = racerListData[i].finishTime;
					
					endRaceLobby.SetRacerResults( results );
				}
				
				break;
			}
		}
	}
	
	protected void DetermineInitialNetworkStartGrid(
	   int synchronizedRandomSeed,
	   out List<int> racerViewIdsInGridOrder )
	{
		// Host-side grid shuffle over racers with an unreliable view, a valid connection,
		// readyToRace set and not joinedLate; every slot's grid position resets to -1. Seeding
		// Unity's global Random makes the picks repeat for the same seed and racer order, and
		// later Random calls continue from that state. With 3 racers, it picks from 0 to 2, then 0
		// to 1, then the last.
		List<Racer> racersWithoutPositions = new List<Racer>( racerListData.Length );
		
		for( int i=0; i<racerListData.Length; ++i )
		{
			racerListData[i].startGridPosition = -1;
			if( racerListData[i].racer && racerListData[i].racer.unreliableNetworkView )
			{
				if( !racerListData[i].racer.networkConnectionValid )
				{
					continue;
				}
				
				if( !racerListData[i].racer.reliableSyncData.joinedLate
					&& racerListData[i].racer.reliableSyncData.readyToRace )
				{
					racersWithoutPositions.Add(racerListData[i].racer);
				}
			}
		}
		
		UnityEngine.Random.seed = synchronizedRandomSeed;
		racerViewIdsInGridOrder = new List<int>(racersWithoutPositions.Count);
		while( racersWithoutPositions.Count > 0 )
		{
			Racer racer = racersWithoutPositions[ UnityEngine.Random.Range(0,racersWithoutPositions.Count) ];
			racersWithoutPositions.Remove(racer);
		
			racerViewIdsInGridOrder.Add( racer.unreliableNetworkView.viewID.GetHashCode() );
		}
	}

    public List<int> SetInitialStartGridConfigFromString( string strInitialStartGridConfig )
    {
        // Parses the host's space-separated list into initialNetworkStartGridConfig and returns
        // it. An empty string clears it and returns null. A token that fails to parse is logged
        // and stored as 0, since int.TryParse sets its out value to 0 on failure.
        initialNetworkStartGridConfig = null;
        if( String.IsNullOrEmpty(strInitialStartGridConfig) ) 
        { 
            return null; 
        }
				

		string[] tokens = strInitialStartGridConfig.Split(new char[]{' '});
        if( tokens.Length == 0 ) 
        {
            Debug.LogError("Received an invalid / empty start grid config string: "+strInitialStartGridConfig);
            return null; 
        }
			
        initialNetworkStartGridConfig = new List<int>(tokens.Length);
        for( int i=0; i<tokens.Length; ++i )
        {
            int val = -1;
            if( !int.TryParse( tokens[i], out val ) )
            { 
            	Debug.LogError( "Received a non-int token in start grid config string: '"+tokens[i]
               	               +"' from string: "+strInitialStartGridConfig );
			}
			initialNetworkStartGridConfig.Add(val);
        }
        
        return initialNetworkStartGridConfig;
    }
    
	// Helper that sets each remote racer into the correct start grid position
	// can be called multiple times if the racerViewIds don't exist yet
	protected void PositionNetworkRacersOnStartGrid( 
	    int synchronizedRandomSeed, 
	    List<int> racerViewIdsInGridOrder )
	{
		// For each view ID in order, finds the slot with the matching hash, records the grid index
		// there and in synced data, and moves the car. The index advances even when no slot
		// matches, so positions keep the host's order. A null list moves only the local player's
		// car, to position 0.
		int startGridIndex = 0;
		
		if( racerViewIdsInGridOrder == null )
		{
			Logger.AddMessage("No grid positions assigned? We will at least position ourselves.", Logger_Message.ePriority.MEDIUM);
			if( racerListData[playerIndex].racer != null && racerListData[playerIndex].startGridPosition < 0 )
			{
				racerListData[playerIndex].startGridPosition = startGridIndex;
				racerListData[playerIndex].racer.reliableSyncData.startGridPosition = startGridIndex;
			}
			MoveVehicleToStartGridPosition( racerListData[playerIndex].racer.VehicleInstance, startGridIndex );
			return;
		}

		string dbgMsg = "StartingGrid Positions (seed = "+synchronizedRandomSeed+", racer count = "+racerViewIdsInGridOrder.Count+"):\n";
		
		foreach( int viewId in racerViewIdsInGridOrder )
		{
			Racer racer = null;
			
			for( int i=0; i<racerListData.Length; ++i )
			{
				if( racerListData[i].racer != null && racerListData[i].racer.unreliableNetworkView != null )
				{
					NetworkViewID networkViewId = racerListData[i].racer.unreliableNetworkView.viewID;
					if( networkViewId.GetHashCode() == viewId )
					{
						racer = racerListData[i].racer;
						racerListData[i].startGridPosition = startGridIndex;
						racer.reliableSyncData.startGridPosition = startGridIndex;
						MoveVehicleToStartGridPosition( racer.VehicleInstance, startGridIndex );
						dbgMsg += "Position "+startGridIndex+": "+racer.Name+", networkViewId = "+viewId+"\n";
						break;
					}
				}
			}
			
			if( racer == null )
			{
				dbgMsg += "Position "+startGridIndex+": RACER NOT FOUND!!! for networkViewId = "+viewId+"\n";
			}
			
			startGridIndex++;
		}

		print( dbgMsg );
	}

	protected void MoveVehicleToStartGridPosition( VehicleInstance vehicleInstance, int startGridIndex )
	{
		// Places the car at startPosition_ plus the index, zeroes its velocities and shows it. A
		// missing start position fails the assert.
		string startGridName = "startPosition_" + startGridIndex;
		GameObject startPosition = GameObject.Find( startGridName );
		DebugAssert.Assert(startPosition, "could not find start position "+startGridName);
		
		vehicleInstance.Vehicle.transform.position = startPosition.transform.position;
		vehicleInstance.Vehicle.transform.rotation = startPosition.transform.rotation;

		vehicleInstance.Vehicle.rigidbody.velocity = Vector3.zero;
		vehicleInstance.Vehicle.rigidbody.angularVelocity = Vector3.zero;
		
		vehicleInstance.ShowVehicle();
	}

	protected int FindUnusedStartGridPositionForLateJoiner( Racer lateJoiner )
	{
		// Returns the lowest grid index below maxPlayers that no other racer still in RacerManager
		// holds. Racers gone from the manager release their index, and -1 means every index is
		// taken.
		for( int i=0; i<NetworkManager.Instance.maxPlayers; ++i )
		{
			bool positionIndexOccupied = false;
			
			// Check to see if this index is in use?
			for( int j=0; j<racerListData.Length; ++j )
			{
				if( racerListData[j].racer != null && RacerManager.GetInstance().racers.Contains(racerListData[j].racer)
					&& racerListData[j].startGridPosition == i
					&& racerListData[j].racer != lateJoiner )
				{
					positionIndexOccupied = true;
				}
			}
			
			if( positionIndexOccupied == false ) return i;
		}
		
		// Shouldn't return -1, but we will client side
		Debug.LogError( "FindUnusedStartGridPositionForLateJoiner: No start grid index available for"+lateJoiner.Name );
		return -1;
	}
	
	// Returns -1 if we couldn't find an open slot
	public int FindRacerListSlotForLateJoiner( Racer lateJoiner )
	{
		// Slot search order: the racer's existing slot; an empty slot with the same networkId, for
		// a rejoin; a new slot while below maxPlayers; a disconnected unfinished slot; an
		// unfinished AI slot, which is freed; a finished slot that is empty or AI. The claimed
		// slot is marked uninitialised, and a different previous holder is removed from the lobby.
		// -1 means no slot.
		if( racerListData == null )
		{
			// This typically happens due to the FixedUpdate method's check whether the race configuration is ready on the host
			Debug.LogWarning("FindRacerListSlotForLateJoiner: But racer list hasn't been created yet!");
			return -1;
		}
		
		int openSlot = -1;
		
		// If we are joining an existing race, it may take a bit for the host to sync us up with the remote racer list
		// because we may join BEFORE the remote players on the server/host.
		for( int i=0; i<racerListData.Length; ++i )
		{
			// Already exists:
			if( racerListData[i].racer == lateJoiner )
			{
				openSlot = i;
				return openSlot;
			}
			
			// Or we are a pre-game leave and re-join
			if( racerListData[i].racer == null && racerListData[i].racerNetworkId == lateJoiner.networkId )
			{
				Logger.AddMessage( "Late Joiner "+lateJoiner.Name+" rejoining in racerListData slot "+i
				                  , Logger_Message.ePriority.MEDIUM );
				
				openSlot = i;
				break;
			}
		}
		
		if( openSlot == -1 )
		{
			Logger.AddMessage( "Finding racerListData slot for late joiner "+lateJoiner.Name+"....", Logger_Message.ePriority.MEDIUM );
			
			// Try to active another open slot
			if( numRacers < NetworkManager.Instance.maxPlayers )
			{
				openSlot = numRacers;
				// Array.Resize needs the backing field, because the property cannot be passed by
				// ref; the new slot starts with default values.
				System.Array.Resize(ref _racerListData, numRacers+1);
				numRacers++;
				
				Logger.AddMessage( "Allocated new slot for late joiner "+lateJoiner.Name
				                  +", numRacers is now "+numRacers,
				                  Logger_Message.ePriority.MEDIUM );
			}
			else // No open slots
			{
				// Check for racers who disconnected
				for( int i=0; i<numRacers && openSlot==-1; ++i )
				{
					if( racerListData[i].racer == null && racerListData[i].finishTime <= 0.0f )
					{
						Logger.AddMessage("Late Joiner replacing disconnected unfinished racer: "+racerListData[i].racerName,
						                  Logger_Message.ePriority.MEDIUM );
						openSlot = i;
					}
				}
				
				// Unfinished bots give up their slot
				for( int i=0; i<numRacers && openSlot==-1; ++i )
				{
					if( racerListData[i].racer != null && racerListData[i].finishTime <= 0.0f
						&& racerListData[i].racer.IsAI() )
					{
						Logger.AddMessage("Late Joiner replacing unfinished bot racer: "+racerListData[i].racerName,
						                  Logger_Message.ePriority.MEDIUM );
						
						openSlot = i;
						RacerManager.GetInstance().SyncedFreeRacerByViewID( racerListData[i].racer.unreliableNetworkView.viewID );
					}	
				}
				
				// And then just check for anyone in a finished race state (so they don't mind being replaced)
				for( int i=0; i<numRacers && openSlot==-1; ++i )
				{
					if( racerListData[i].finishTime > 0.0f )
					{
						if( racerListData[i].racer == null || racerListData[i].racer.IsAI() )
						{
							Logger.AddMessage( "Late Joiner replacing finished racer: "+racerListData[i].racerName,
							                  Logger_Message.ePriority.MEDIUM );
							
							openSlot = i;
							// Bot may be occupying this slot still
							if( racerListData[i].racer != null ) RacerManager.GetInstance().SyncedFreeRacerByViewID( racerListData[i].racer.unreliableNetworkView.viewID );
						}
					}
				}
			}
		}
		
		if( openSlot != -1 )
		{
			Logger.AddMessage ("Slot "+openSlot+" reserved for late joiner "+lateJoiner.Name, Logger_Message.ePriority.MEDIUM );
			
			if( racerListData[openSlot].racerNetworkId != null
				&& !racerListData[openSlot].racerNetworkId.Equals(lateJoiner.networkId) )
			{
				endRaceLobby.RemoveRacer( racerListData[openSlot].racerNetworkId );
			}
			
			racerListData[openSlot].initialized = false; // Need to initalize this later
			racerListData[openSlot].racer = lateJoiner;
		}

		return openSlot;
	}
	
	protected void InsertLateJoiners()
	{
		// Each main loop frame syncs lateJoinList with the remote racers flagged joinedLate and
		// drops destroyed ones. Once a joiner is ready and has a vehicle, the host inserts it
		// while it still lacks a grid position. Clients insert it only after the host's grid
		// position arrives through sync.
		if( !isNetworkRace ) return;

		RacerManager instance = RacerManager.GetInstance();
		
		foreach( RacerRemote remote in instance.GetRemoteRacers() )
		{
			if( remote.reliableSyncData.joinedLate )
			{
				if( !lateJoinList.Contains( remote ) ) lateJoinList.Add( remote );
			}
			else
			{
				if( lateJoinList.Contains( remote ) ) lateJoinList.Remove( remote );
			}
		}
		
		// In case someone left the race
		lateJoinList.RemoveAll( (Racer racer) => { return (racer==null); } );

		foreach( Racer lateJoiner in lateJoinList )
		{
			if( lateJoiner == null ) continue;
			
			// Host waits for them to show up and then assigns them a start position!
			if( lateJoiner.reliableSyncData.readyToRace 
				&& lateJoiner.VehicleInstance.Vehicle != null )
			{
				if( NetworkManager.IsServer() )
				{
					// Must be on the server...
					if( lateJoiner.reliableSyncData.startGridPosition < 0 )
					{
						InsertLateJoiner( lateJoiner );
					}
				}
				else // Wait for server to tell us when it's happened and then insert
				{
					if( lateJoiner.reliableSyncData.startGridPosition >= 0 )
					{
						InsertLateJoiner( lateJoiner );
					}
				}
			}
		}
	}
	
	// SERVER ONLY!!! -- clients should just receive data
	protected void AssignLateJoinerStartGridPosition( Racer racer )
	{
		// Only the host may choose grid positions. The chosen index goes straight to the joining
		// player so it can place itself.
		if( !NetworkManager.IsServer() )
		{
			Debug.LogError( "AssignLateJoinerStartGridPosition can only be called on Server/Host." );
			return;
		}
		racer.reliableSyncData.startGridPosition = FindUnusedStartGridPositionForLateJoiner( racer );

		// Only send to the player in question; this also establishes initial grid position ASAP for player.
		
		NetworkManager.Instance.rpcSender.SendToPlayer_SetStartGridPosition(
			racer.networkView, racer.networkView.owner, racer.reliableSyncData.startGridPosition);
	}
	
	protected void InsertLateJoiner( Racer lateJoiner )
	{
		// Well at least try to insert the racer in someone else's slot if they left..
		int raceSlot = FindRacerListSlotForLateJoiner( lateJoiner );

		if( raceSlot == -1 )
		{
			Debug.LogError( "InsertLateJoiner: Couldn't find racerList slot for late joiner: "+lateJoiner.Name );
			return;
		}
		
		if( !racerListData[raceSlot].initialized || lateJoiner.reliableSyncData.startGridPosition < 0 )
		{
			Logger.AddMessage("Inserting late joiner "+lateJoiner.Name+" at slot "+raceSlot, Logger_Message.eRemoteLog.YES );

			// Close and re-open latejoin race slot
			racerListData[raceSlot].initialized = false; // Host now re-initalizes a remote racer slot when a late joiner comes in
			InitRacerListDataSlot(raceSlot, lateJoiner);
			
			if( lateJoiner.reliableSyncData.startGridPosition < 0 )
			{
				if( NetworkManager.IsServer() )
				{
					AssignLateJoinerStartGridPosition( lateJoiner );
					if( lateJoiner.reliableSyncData.startGridPosition < 0 )
					{
						Debug.LogError("InsertLateJoiner: Failed to assign grid position.");
						return;
					}
				}
				else
				{
					Debug.LogError("InsertLateJoiner: clients should have grid positioned assigned for this late joiner by now.");
					return;
				}
			}
			racerListData[raceSlot].startGridPosition = lateJoiner.reliableSyncData.startGridPosition;
			if ( endRaceLobby )
			{
				endRaceLobby.AddRacer( lateJoiner.Name, lateJoiner.networkId );
			}
		}
	}
	
	protected void UpdateLateJoiners()
	{
		// A late joiner that is still hidden but has a grid position is shown and enabled only
		// once its unreliableSyncData has a timestamp. The host also opens its VEHICLE sync group,
		// and RemoteRacerJoinedLate is broadcast.
		for( int i=0; i<numRacers; ++i )
		{
			if( racerListData[i].racer == null )
			{
				continue;
			}
			
			Racer racer = racerListData[i].racer;
			
			if( racer.reliableSyncData.joinedLate &&
				racer.VehicleInstance.isHidden == true &&
			    racer.reliableSyncData.startGridPosition >= 0 )
			{
				if( racer.unreliableSyncData.timestamp != null )
				{
					TurnOnJustPortaledForRacer( ref racerListData[i] );
					EnableRacer( ref racerListData[i] );

					// Set sync priorities from now...
					if( racer.networkView != null )
					{
						print("Enabling VEHICLE group sync for racer (late joiner) "+racer.Name );
						Network.SetSendingEnabled( racer.networkView.owner, (int) NetworkManager.ViewSyncChannels.VEHICLE, true );
						Network.SetReceivingEnabled( racer.networkView.owner, (int) NetworkManager.ViewSyncChannels.VEHICLE, true );
					}
					
					OOB.BroadcastAll( "RemoteRacerJoinedLate", racer );
				}
			}
		}	
	}
	
	public void UpdateRaceTimer()
	{
		// Network races derive the clock from the synced start time so every client agrees; local
		// races add deltaTime. Zero or negative frame times are tallied in RaceRecorder.
		if( isNetworkRace )
		{
			raceTimer = NetworkManager.Instance.SecondsSinceRaceStart();
		}
		else
		{
			raceTimer += Time.deltaTime;
		}
		
		
		if( Time.deltaTime <= 0.0f ) {
			RaceRecorder.badDeltaTime++;
		}
		if( Time.timeScale != 0.0f || Time.timeScale != 1.0f )
		{
			RaceRecorder.badTimeScale++;
		}
	}
	
	private void DisplayTutorialEndOfRaceMessage(int endOfTutorialMsgNumber, bool shouldPause)
	{
		// Finds the TutorialManager on each call, takes end message 1 or 2 from TutorialRace, then
		// either pauses with it or shows it as the end-of-race message.
		GameObject msgmgr = GameObject.Find("msgManager");
		if (msgmgr) {
			msgManager = msgmgr.GetComponent<TutorialManager>();
		}
		TutorialInfo endOfRaceMsg;
		if (endOfTutorialMsgNumber == 1) {
			endOfRaceMsg = gameObject.GetComponent<TutorialRace>().endOfRaceMsg1;
		}
		else {
			endOfRaceMsg = gameObject.GetComponent<TutorialRace>().endOfRaceMsg2;
		}

		if (shouldPause) {
			msgManager.PauseAndDisplayMsg(endOfRaceMsg, false);
		}
		else {
			msgManager.DisplayEndofRaceTutorialMsg(endOfRaceMsg, true);			
		}
	}

	private void DisplayTutorialShortcutPortalEndOfRaceMessage(bool shouldPause)
	{
		// Same pattern as DisplayTutorialEndOfRaceMessage, with the message taken from
		// TutorialShortcutPortal.
		GameObject msgmgr = GameObject.Find("msgManager");
		if (msgmgr) {
			msgManager = msgmgr.GetComponent<TutorialManager>();
		}

		TutorialInfo endOfRaceMsg = gameObject.GetComponent<TutorialShortcutPortal>().endOfRaceMsg;

		if (shouldPause) {
			msgManager.PauseAndDisplayMsg(endOfRaceMsg, false);
		}
		else {
			msgManager.DisplayEndofRaceTutorialMsg(endOfRaceMsg, true);			
		}
	}

	private void DisplayTutorialWeaponsEndOfRaceMessage(bool shouldPause)
	{
		// Same pattern, with the message taken from TutorialUpgradePickup.
		GameObject msgmgr = GameObject.Find("msgManager");
		if (msgmgr) {
			msgManager = msgmgr.GetComponent<TutorialManager>();
		}

		TutorialInfo endOfRaceMsg = gameObject.GetComponent<TutorialUpgradePickup>().msgEnd;

		if (shouldPause) {
			msgManager.PauseAndDisplayMsg(endOfRaceMsg, false);
		}
		else {
			msgManager.DisplayEndofRaceTutorialMsg(endOfRaceMsg, true);			
		}
	}

	private void DisplayTutorialInAirEndOfRaceMessage(bool shouldPause)
	{
		// Same pattern, with the message taken from TutorialSatisfied.
		GameObject msgmgr = GameObject.Find("msgManager");
		if (msgmgr) {
			msgManager = msgmgr.GetComponent<TutorialManager>();
		}

		TutorialInfo endOfRaceMsg = gameObject.GetComponent<TutorialSatisfied>().msgEnd;

		if (shouldPause) {
			msgManager.PauseAndDisplayMsg(endOfRaceMsg, false);
		}
		else {
			msgManager.DisplayEndofRaceTutorialMsg(endOfRaceMsg, true);			
		}
	}

	private void Update()
	{
		// stateTimer grows before dispatch, so a state entered this frame starts from zero on the
		// next. PRE_INIT and network WAITFORLOADCOMPLETE return before the late-join handling
		// below. RACEOVERSCREEN and NET_WAITINGFORPLAYERSTOFINISH keep running the main loop so
		// other racers keep progressing.
		stateTimer += Time.deltaTime;
		
		switch(currentState)
		{
		case RACESTATE.PRE_INIT:
			// Nothing do do here
			return;
		
		case RACESTATE.INIT:
			InitRace();
			break;
			
		case RACESTATE.COUNTDOWN:
			RunCountdown();
			break;
			
		case RACESTATE.WAITFORGOALSTOBEOFFSCREEN:
			RunSinglePlayerWaitingForGoalsScreen();
			break;
			
		case RACESTATE.ENABLECAR:
			RunEnableCar();
			break;
			
		case RACESTATE.MAINRACELOOP:
			if (shouldUpdateLapCounter)
			{
				UpdateLapCounter(maxLaps > 1 ? false : true, racerListData[playerIndex].lapCounter, maxLaps);
			}
			RunMainRaceLoop();
			break;
			
		case RACESTATE.RACEOVERSCREEN:
			if (shouldUpdateLapCounter)
			{
				UpdateLapCounter(maxLaps > 1 ? false : true, racerListData[playerIndex].lapCounter, maxLaps);
			}
			
			RunMainRaceLoop();
			RunRaceOver();
			break;
			
		case RACESTATE.TUTORIAL_ENDMSGBOX1:
		{
			oobUIRaceOverTutorialPanel.instance.ShowPanel();
			currentState = RACESTATE.RACEOVERSCREEN;
		}
			break;
			
			
		case RACESTATE.TUTORIAL_WAITTOACCEPT1:
			// wait until tutorial message is closed to jump to next state
			if (msgManager && !msgManager.printMsg) 
			{
				currentState = RACESTATE.TUTORIAL_ENDMSGBOX2;
			}
			break;
			
		case RACESTATE.TUTORIAL_ENDMSGBOX2:
			DisplayTutorialEndOfRaceMessage(2, false);
			
			currentState = RACESTATE.TUTORIAL_WAITTOACCEPT2;
			break;
			
		case RACESTATE.TUTORIAL_WAITTOACCEPT2:
			// wait until tutorial message is closed to jump to next state
			if (msgManager && !msgManager.printMsg) 
			{
				oobUIRaceOverTutorialPanel.instance.ShowPanel();
				currentState = RACESTATE.RACEOVERSCREEN;
			}
			
			break;
			
		case RACESTATE.TUTORIAL_SHORTCUT_PORTAL_ENDMSGBOX1:
		{
			DisplayTutorialShortcutPortalEndOfRaceMessage(false);
			currentState = RACESTATE.TUTORIAL_SHORTCUT_PORTAL_WAITTOACCEPT1;
		}
			break;
			
		case RACESTATE.TUTORIAL_SHORTCUT_PORTAL_WAITTOACCEPT1:
			// wait until tutorial message is closed to jump to next state
			if (msgManager && !msgManager.printMsg) 
			{
				oobUIRaceOverTutorialPanel.instance.ShowPanel();
				currentState = RACESTATE.RACEOVERSCREEN;
			}
			break;
			
		case RACESTATE.TUTORIAL_WEAPONS_ENDMSGBOX1:
		{
			DisplayTutorialWeaponsEndOfRaceMessage(false);
			currentState = RACESTATE.TUTORIAL_WEAPONS_WAITTOACCEPT1;
		}
			break;
			
		case RACESTATE.TUTORIAL_WEAPONS_WAITTOACCEPT1:
			// wait until tutorial message is closed to jump to next state
			if (msgManager && !msgManager.printMsg) 
			{
				oobUIRaceOverTutorialPanel.instance.ShowPanel();
				currentState = RACESTATE.RACEOVERSCREEN;
			}
			break;
			
		case RACESTATE.TUTORIAL_INAIR_ENDMSGBOX1:
		{
			DisplayTutorialInAirEndOfRaceMessage(false);
			currentState = RACESTATE.TUTORIAL_INAIR_WAITTOACCEPT1;
		}
			break;
			
		case RACESTATE.TUTORIAL_INAIR_WAITTOACCEPT1:
			// wait until tutorial message is closed to jump to next state
			if (msgManager && !msgManager.printMsg) 
			{
				oobUIRaceOverTutorialPanel.instance.ShowPanel();
				currentState = RACESTATE.RACEOVERSCREEN;
			}
			break;
			
		case RACESTATE.NET_WAITINGFORPLAYERSTOFINISH:
			if (shouldUpdateLapCounter)
			{
				UpdateLapCounter(maxLaps > 1 ? false : true, racerListData[playerIndex].lapCounter, maxLaps);
			}
			RunMainRaceLoop();
			RunRaceOver();
			RunNetWaitingForPlayersToFinish();
			break;
			
		case RACESTATE.NET_WAITINGFORPOSTRACELOBBY:
			RunRaceOver (true);
			RunNetWaitingForPostRaceLobbyEnd();
			break;
			
		case RACESTATE.RACECLEANUP:
			RunRaceCleanup();
			break;
			
			
		case RACESTATE.WAITFORLOADCOMPLETE:
			if( isNetworkRace )
			{
				WaitForLoadingComplete();
				return;
			}
			else
			{
				if( preraceShaderWarmer != null )
				{
					preraceShaderWarmer.enabled = false;
					preraceShaderWarmer = null;
				}
				UpdatePreRaceFlybyCamera();
			}
			break;
			
		case RACESTATE.NET_WAITFORREADYPLAYERS:
			RunNetWaitingForReadyPlayers();
			break;
			
		case RACESTATE.NET_WAITFORRACESTARTTIME:
			RunNetWaitingForRaceStartTime();
			break;
			
		case RACESTATE.NET_LOADNEXTRACE:
			RunNetLoadNextRace();
			break;
			
		case RACESTATE.SP_WAITFORGOALSCREEN:
			UpdateGoalScreen();
			break;
			
		case RACESTATE.NET_DISCONNECTED:
			// Nothing?
			break;
		}
		
		// Compares enum values by number, so this covers every state ordered before
		// RACEOVERSCREEN.
		if( joinedLate && (int)currentState < (int)RACESTATE.RACEOVERSCREEN )
		{
			// Flicker on the invisible racers as fast as possible
			TurnOnJustPortaledRemoteRacers();
		}
		
		if( isNetworkRace )
		{
			// The joined-in-progress banner shows only after 1.25 seconds in a racing state; every
			// other case hides it.
			if( joinedLate && stateTimer > 1.25f
			    && (currentState == RACESTATE.MAINRACELOOP || currentState == RACESTATE.NET_WAITINGFORPLAYERSTOFINISH) )
			{
				NetworkManager.Instance.ShowJoinedInProgress();
			}
			else
			{
				// No need to toggle on/off...
				NetworkManager.Instance.HideJoinedInProgress();
			}
		}
	}
	
	private void TurnOnJustPortaledRemoteRacers()
	{
		// Called every frame for a late joiner, so remote cars appear and race as soon as they
		// exist.
		if (racerListData == null)
		{
			return;
		}

		for(int i = 0; i < numRacers; ++i)
		{
			if (racerListData[i].racer && racerListData[i].racer.IsRemote() )
			{
				TurnOnJustPortaledForRacer( ref racerListData[i] );
				EnableRacer( ref racerListData[i] );
			}
		}
	}

	private void TurnOnJustPortaledForRacer( ref RaceStruct racerData )
	{
		// Shows a hidden vehicle, then puts its CarSim in the just-portaled state. Missing racer,
		// instance or vehicle does nothing.
		Racer racer = racerData.racer;
		if ( racer != null && racer.VehicleInstance != null 
		     && racer.VehicleInstance.Vehicle != null )
		{
			if( racer.VehicleInstance.isHidden )
			{
				Logger.AddMessage("Showing: "+racer.Name+
				                  " startGridPosition="+racer.reliableSyncData.startGridPosition+
				                  " timestamp="+racer.unreliableSyncData.timestamp,
				                  Logger_Message.ePriority.MEDIUM);
				racer.VehicleInstance.ShowVehicle();
			}
			
			racer.VehicleInstance.Vehicle.GetComponent<CarSim>().TurnOnJustPortaled();
		}
	}

	// For seeding of pre-race stuff in network setting since all racers must share one seed!
	private void FixedUpdate()
	{
		// Runs once per race, after the synchronized seed arrives. It stamps the seed into racers
		// this client owns. A late joiner waits for its own grid position and places only itself.
		// Everyone else places all racers from the grid list.
		if( currentState == RACESTATE.NET_WAITFORRACESTARTTIME
			&& NetworkManager.Instance.synchronizedRandomSeed != 0
			&& networkStartGridSetup == false )
		{
			// Setup initial racer start grid/seed info for race
			for( int i=0; i<numRacers; ++i )
			{
				if( racerListData[i].racer != null && !racerListData[i].racer.IsRemote() )
				{
					racerListData[i].racer.reliableSyncData.raceSeed = NetworkManager.Instance.synchronizedRandomSeed;
					// The start grid set up process now happens on the server only since 
					// it has to handle late joiners too
				}
			}

			if( NetworkManager.Instance.joinedLate )
			{
				if( racerListData[playerIndex].racer.reliableSyncData.startGridPosition >= 0 )
				{
					// Set self straight away
					racerListData[playerIndex].startGridPosition = racerListData[playerIndex].racer.reliableSyncData.startGridPosition;
					
					Logger.AddMessage( "Moving self to start grid position: "+racerListData[playerIndex].startGridPosition, Logger_Message.ePriority.MEDIUM);
					MoveVehicleToStartGridPosition(racerListData[playerIndex].racer.VehicleInstance, 
					                               racerListData[playerIndex].startGridPosition);
					TurnOnJustPortaledForRacer( ref racerListData[playerIndex] );
					
					racerListData[playerIndex].racer.unreliableSyncData.ignoreSync = false; // Enable my vehicle
					
					networkStartGridSetup = true;
				}
			}
			else
			{
				PositionNetworkRacersOnStartGrid( NetworkManager.Instance.synchronizedRandomSeed, initialNetworkStartGridConfig );
				networkStartGridSetup = true;
			}
		}
	}
	
	private void OnApplicationQuit()
	{
		// Marks the shutdown so OnDestroy skips its cleanup.
		quittingApplication = true;
	}

	/// <summary>
	/// Static, so the flag stays set for every RaceLogic destroyed during shutdown.
	/// </summary>
	private static bool quittingApplication = false;

	void ReplaceRaceShaders()
	{
		// For enabled renderers under this object, swaps each shader that the replacement list
		// maps. Editing sharedMaterials changes those materials for every renderer that uses them.
		ShaderReplacementList replaceList = ShaderReplacementList.Load();
		UnityEngine.Renderer[] renderers = gameObject.GetComponentsInChildren<UnityEngine.Renderer>();
		foreach (UnityEngine.Renderer r in renderers)
		{
			if (r.enabled)
			{
				if (r.sharedMaterials != null)
				{
					for (int i = 0; i < r.sharedMaterials.Length; i++)
					{
						Shader sh = r.sharedMaterials[i].shader;
						if (sh)
						{
							Shader replacementShader = replaceList.ReplaceThisShader(sh);
							if (replacementShader != null)
							{
								r.sharedMaterials[i].shader = replacementShader;
							}
						}
					}
				}
				else if (r.materials != null)
				{
					for (int i = 0; i < r.materials.Length; i++)
					{
						Shader sh = r.materials[i].shader;
						if (sh)
						{
							Shader replacementShader = replaceList.ReplaceThisShader(sh);
							if (replacementShader != null)
							{
								r.materials[i].shader = replacementShader;
							}
						}
					}
				}
			}
		}
	}
	
	private oobUIRaceStartPanel FindRaceStartPanel()
	{
		// Searches inactive children too and returns the first panel found, or null without a HUD.
		GameObject hudObj = GameObject.Find("oobUIHUD");
		if (hudObj)
		{
			oobUIRaceStartPanel[] panels = hudObj.GetComponentsInChildren<oobUIRaceStartPanel>(true);
			if (panels != null && panels.Length > 0)
			{
				return panels[0];
			}
		}
		return null;
	}
}
