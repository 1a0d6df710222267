/*
 * Runs a three-lap tutorial race on top of the RaceLogic component on the same object. Each frame,
 * LateUpdate finds the player racer, sets the out-of-bounds durations and the starting meter
 * value, runs the popup and HUD-bubble updaters, and then watches the lap counter. Each lap change
 * calls one of three lap setups. These set currentObjective and switch pickups, bubble groups, HUD
 * buttons and the live popup trigger. Trigger callbacks show pausing popups through the
 * TutorialManager added in Awake. For weapons and shortcuts, a coroutine waits for the popup to
 * finish before enabling HUD controls. Timers and shown-flags are shared by the per-frame updaters
 * and are all cleared together by ResetVariables on a tutorial restart.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Xml.Serialization;
using System;

/// <summary>
/// Needs RaceLogic on the same GameObject. The player racer cannot be set here; LateUpdate looks it
/// up every frame until racerListData yields one, and most per-frame methods depend on that.
/// </summary>
public class TutorialRace : MonoBehaviour
{
	//--------------
	// Public vars
	//--------------
	//Weapon
	public GameObject				popupAssets;
	public GameObject				pickupsParent;
	public GameObject				hudTextParent;
	public GameObject				pickupsHudBubbleParent;
	public GameObject				raceWarpHudBubbleParent;
	public GameObject				shortcutHudBubbleParent;
	public GameObject				shortcutRockGo;
	/// <summary>
	/// Weapon name bubble. Start anchors it to the power-up panel, OnControlsChanged positions it
	/// by control type, and UpdateWeaponText shows it only on the weapons lap while a power-up is
	/// held.
	/// </summary>
	public GameObject				m_WeaponHudText;
	//Weapon Text
	bool							isShowingWeaponFireText;
	/// <summary>
	/// Latched once the weapon bubble has been up longer than
	/// SECONDS_TO_SHOW_WEAPON_DESCRIPTION_TIMER or the objective leaves Weapons. It stops the
	/// bubble from reappearing for the same held power-up, and it is cleared only when the power-up
	/// slot is empty or on reset.
	/// </summary>
	bool							removeWeaponDescription;
	const float						SECONDS_TO_SHOW_WEAPON_DESCRIPTION_TIMER = 4.0f;
	
	public SpriteText				m_WeaponName;
	public SpriteText				m_WeaponHudActivateText;
	public Vector2					m_RocketHudPosition;
	public Vector2					m_TimeBombHudPosition;
	public Vector2					m_FlamesHudPosition;
	public Vector2					m_RailGunHudPosition;
	public Vector2					m_WarpGunHudPosition;
	
	//Controls
	bool							controlsPopupShown = false;
	bool							ticketsMessageShown = false;
	public TutorialInfo				controlsPopupTiltAutoGas;
	public TutorialInfo				controlsPopupTiltManualGas;
	public TutorialInfo				controlsPopupWheel;
	public TutorialInfo				controlsPopupController;
	public TutorialInfo				controlsPopupKeyboard;
	
	//Phase Warps
	public TutorialInfo				raceWarpsPopup;
	
	//Weapons
	public TutorialInfo				weaponsPopup;
	public TutorialInfo				weaponsPopupKeyboard;
	public TutorialInfo				weaponsPopupController;
	/// <summary>
	/// Before the race reaches READY, LateUpdate raises the ability meter to this value whenever no
	/// canister is full and the meter is below it. For example, with 99 and a meter at 40 it
	/// becomes 99, while a meter at 100 is left alone.
	/// </summary>
	public float					PS_METER_START_VALUE = 99.0f;
	/// <summary>
	/// Written every frame into both the default and the extended out-of-bounds durations of the
	/// player's CarSim, so the two always match this one value.
	/// </summary>
	public float					OUT_OF_BOUNDS_DURATION = 3.0f;
	//Shortcuts
	public TutorialInfo				shortcutsPopup;
	public TutorialInfo				shortcutsPopupKeyboard;
	public TutorialInfo				shortcutsPopupController;
	private float					MAX_DIST_TO_ROCK_FOR_PRESS_G = 100f;

	//End of race
	public TutorialInfo				endOfRaceMsg1;
	public TutorialInfo				endOfRaceMsg2;

	//Triggers
	public RaceTrigger				raceWarpsPopupTrigger;
	public RaceTrigger				shortcutsPopupTrigger;
	public RaceTrigger				weaponsPopupTrigger;
	public GameObject				phaseShiftChargeReminderMarker;

	//UI Right Side
	const float						SECONDS_TO_SHOW_INFO_DESCRIPTION_TIMER = 7.0f;
	/// <summary>
	/// Dismiss time for the fill bubble. UpdatePSFillHudText dismisses it once, on the frame its
	/// timer crosses this value.
	/// </summary>
	const float						SECONDS_TO_SHOW_FILL_DESCRIPTION_TIMER = 5.0f;
	float							weaponDescriptionTimer;
	/// <summary>
	/// Incremented each time the weapon bubble is brought in for a held power-up, not on every
	/// pickup touch. UpdateInfoBarHudText only checks that it is above zero.
	/// </summary>
	int								numberOfPickupsCollected;
	bool							haveShownRaceInfoMsg;
	float							infomsgTimer;
	public GameObject				m_WarpReadyHudText;
	public GameObject				m_PSFillHudText;
	bool							haveShownPSFillMsg;
	float							fillmsgTimer;
	const float						SECONDS_TO_SHOW_CANISTER_FULL_TIMER = 5.0f;
	/// <summary>
	/// Adds up frame time over every frame with exactly one full canister, and only ResetVariables
	/// sets it back to zero. Once it passes 5 seconds in total, the warp-ready bubble is dismissed
	/// and is not shown again until a reset.
	/// </summary>
	float							canisterFullTimer;
	
	//UI Center
	public GameObject				m_EndOfRaceMoreTutorials;
	public GameObject				m_EndOfRaceGoRace;
	/// <summary>
	/// OnScreenResize re-lays out the end-of-race panels only while this is set.
	/// </summary>
	bool							haveShownEndOfRacemsg;
	
	//UI Bottom
	public GameObject				fader;
	
	//--------------
	// Private vars
	//--------------
	private Racer					myRacer;
	private PlayerProfileData		ppd;
	private RaceLogic				gameLogic;
	private TutorialManager			msgManager;
	private bool					hudShown;
	/// <summary>
	/// Last lap counter value seen for racer 0. LateUpdate runs a lap setup only when the live
	/// counter differs from it, so each lap's setup runs once per change.
	/// </summary>
	private	int						lapCount;
	/// <summary>
	/// Set once the drag multipliers of racers 2 and 3 are raised. ResetVariables clears it so a
	/// restart applies them again.
	/// </summary>
	private bool					bDragSetup;
	/// <summary>
	/// Localized particle materials, loaded only for non-English languages.
	/// TranslateInWorldTextures skips any that are still null.
	/// </summary>
	private Material				inWorldPickUpMaterial;
	private Material				inWorldRaceWarpMaterial;
	private Material				inWorldPhaseWarpMaterial;
	/// <summary>
	/// Starts at RaceWarps and is switched by the lap setups. UpdateWeaponText and the race-warps
	/// trigger act only while it matches their lap.
	/// </summary>
	private LAP_OBJECTIVE			currentObjective = LAP_OBJECTIVE.RaceWarps;
	enum							LAP_OBJECTIVE
	{
		RaceWarps,
		Weapons,
		Shortcuts
	};
	
	//--------------
	// Private Functions
	//--------------
	void SetInWorldMaterialsBasedOnLanguage()
	{
		// Builds each resource path as a fixed base plus a language suffix. For example, German
		// gives the race-warp base followed by _German. Both Spanish variants share one suffix.
		// Any unlisted language leaves the suffix null, which string concatenation treats as
		// empty, so the plain base path is loaded.
		string	particleMatBase_raceWarp = "Particles/UI/particlemat_race_warp";
		string	particleMatBase_pickup = "Particles/UI/particlemat_EnergyPickups";
		string	particleMatBase_phase = "Particles/UI/particlemat_Shortcut_warp";
		
		string	particleMatEnd = null;
		
		switch( Language.CurrentLanguage() )
		{
		case(LanguageCode.SPANISH_SPAIN):
		case(LanguageCode.SPANISH_AMERICA):
			particleMatEnd = "_Spanish";
			break;
		case(LanguageCode.GERMAN):
			particleMatEnd = "_German";
			break;
		case(LanguageCode.ITALIAN):
			particleMatEnd = "_Italian";
			break;
		case(LanguageCode.PORTUGUESE_BRAZIL):
			particleMatEnd = "_Portuguese";
			break;
		case(LanguageCode.FRENCH):
			particleMatEnd = "_French";
			break;
		default:
			particleMatEnd = null;
			break;
		}
		inWorldRaceWarpMaterial 		= (Material)SystemAssets.Load(particleMatBase_raceWarp + particleMatEnd);
		inWorldPickUpMaterial 			= (Material)SystemAssets.Load(particleMatBase_pickup + particleMatEnd);
		inWorldPhaseWarpMaterial 		= (Material)SystemAssets.Load(particleMatBase_phase + particleMatEnd);
	}
	
	// Hide the popup assets and cache the components we need
	void Awake()
	{
		if(popupAssets)
		{
			popupAssets.SetActive(false);
		}

		// Profile data is optional. Every later use of ppd checks it first, so the tutorial runs
		// without a PlayerProfileData object and falls back to default control layouts.
		GameObject temp = GameObject.Find("PlayerProfileData");
		if (temp)
		{
			ppd = temp.GetComponent<PlayerProfileData>();
		}
		
		gameLogic = gameObject.GetComponent<RaceLogic>();
		// The manager is added here, not looked up, so this component owns the TutorialManager
		// used for every PauseAndDisplayMsg popup and for the printMsg waits in the coroutines.
		msgManager = gameObject.AddComponent<TutorialManager>();
		weaponDescriptionTimer	= 0;
		controlsPopupShown = false;
		ticketsMessageShown = false;
		numberOfPickupsCollected = 0;
		// English keeps the materials already on the effects. Other languages load replacements
		// here, and AllParticlesFound later applies them.
		if(Language.CurrentLanguage() != LanguageCode.ENGLISH)
		{
			SetInWorldMaterialsBasedOnLanguage();
		}
	}
	
	// Set us up for the start of the race, meaning reset everthing.
	void Start()
	{
		// Pickups and HUD text start switched off. Only the lap 2 and lap 3 setups switch pickups
		// back on.
		EnablePickups(false);
		EnableHudText(false);
		if (!UIManager.Exists())
		{
			oobUIManager.Load(oobUICamera.Instance.GetComponent<Camera>());
		}

		if(ppd)
		{
			// Looks up the tutorial race's upgrade entry. A null list returns from Start at once,
			// before the control layout and HUD anchoring below.
			List<Upgrade> upgrades_close = ppd.GetUpgradesByAssetName("Tutorial_race_1");
			if (upgrades_close == null) return;
			
			Upgrade upgrade_close = upgrades_close[0];
			// Find the unlocked upgrade that has that upgrade id and mark it purchased
			UnlockedUpgrade unlocked_close = ppd.FindInUnlockedUpgrades(upgrade_close);
			// Runs only while the unlocked entry is not yet purchased. The finish is reported to
			// the server, then the entry is marked purchased, so later runs skip the report and
			// the single-player goal setup.
			if (!unlocked_close.isPurchased) 
			{
				RaceResults raceResults = new RaceResults();
				raceResults.raceName = "Tutorial_race_1";
				raceResults.racerNetworkId = null;
				ppd.RaceFinishedSendToServer(raceResults, null, null, null, null, 1, 0);
				unlocked_close.isPurchased = true;
				SinglePlayer.singlePlayerMode 	= true;
				SinglePlayer.CreateIfRunningSinglePlayer();
				SinglePlayer.instance.SetUpRaceGoals( upgrade_close.id );
			}
		}

		// Places the bubbles for the current control type before they are anchored to their
		// panels.
		OnControlsChanged();
		oobUIHUD oob = GameObject.Find("oobUIHUD").GetComponent<oobUIHUD>();
		if (oob)
		{
			oob.HideRaceUI();
			Transform panel = oob.transform.Find("oobUIPowerUpPanel");
			if (panel)
			{
				// Each bubble is made relative to the HUD panel it describes: weapon text to the
				// power-up panel, and warp-ready and fill text to the ability meter. Their screen
				// positions are then measured from those panels.
				EZScreenPlacement weaponText = m_WeaponHudText.GetComponent<EZScreenPlacement>();
				if (weaponText)
				{
					weaponText.relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.OBJECT;
					weaponText.relativeTo.vertical = EZScreenPlacement.VERTICAL_ALIGN.OBJECT;
					weaponText.relativeObject = panel;
				}	
			}

			Transform abilityPanel = oob.transform.Find("oobUIAbilityMeter");
			if (abilityPanel)
			{
				EZScreenPlacement warpText = m_WarpReadyHudText.GetComponent<EZScreenPlacement>();
				if (warpText)
				{
					warpText.relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.OBJECT;
					warpText.relativeTo.vertical = EZScreenPlacement.VERTICAL_ALIGN.OBJECT;
					warpText.relativeObject = abilityPanel;						
				}	
			
				EZScreenPlacement fillText = m_PSFillHudText.GetComponent<EZScreenPlacement>();
				if (fillText)
				{
					fillText.relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.OBJECT;
					fillText.relativeTo.vertical = EZScreenPlacement.VERTICAL_ALIGN.OBJECT;
					fillText.relativeObject = abilityPanel;
				}
			}
		}
	}

	void TranslateInWorldTextures()
	{
		// Gives every renderer, including those on inactive children, a one-element material array
		// holding a new copy of the localized material. Each renderer gets its own instance, and
		// any extra material slots are dropped.
		FxManager fxManager = FxManager.GetInstance();
		List<GameObject>	inWorldPickUpEffects = fxManager.GetPickUpInWorldEffect();
		if (inWorldPickUpEffects != null && inWorldPickUpMaterial != null)
		{
			foreach(GameObject effect in inWorldPickUpEffects)
			{
				Renderer[] rendererList = effect.GetComponentsInChildren<Renderer>(true);
				foreach(Renderer renderer in rendererList)
				{
					if(renderer.materials != null)
					{
						Material[] materialList = new Material[1];
						materialList[0] = new Material(inWorldPickUpMaterial);
						renderer.materials = materialList;
					}
				}
			}
		}
		// The race-warp and shortcut-warp effects are single objects and get the same treatment.
		// Each block is skipped when its effect or its material is null.
		GameObject inWorldRaceWarp = fxManager.GetraceWarpInWorldEffect();
		if(inWorldRaceWarp != null && inWorldRaceWarpMaterial != null)
		{
			Renderer[] rendererList = inWorldRaceWarp.GetComponentsInChildren<Renderer>(true);
			foreach(Renderer renderer in rendererList)
			{
				if(renderer.materials != null)
				{
					Material[] materialList = new Material[1];
					materialList[0] = new Material(inWorldRaceWarpMaterial);
					renderer.materials = materialList;
				}
			}
		}
		GameObject inWorldPhaseWarp = fxManager.GetshortcutWarpInWorldEffect();
		if(inWorldPhaseWarp != null && inWorldPhaseWarpMaterial != null)
		{
			Renderer[] rendererList = inWorldPhaseWarp.GetComponentsInChildren<Renderer>(true);
			foreach(Renderer renderer in rendererList)
			{
				if(renderer.materials != null)
				{
					Material[] materialList = new Material[1];
					materialList[0] = new Material(inWorldPhaseWarpMaterial);
					renderer.materials = materialList;
				}
			}
		}
	}
	
	void ResetVariables()
	{
		// Returns every per-race flag and timer to its starting value. The delegate added after
		// each dismiss deactivates that panel's GameObject once its transition ends.
		fillmsgTimer = 0.0f;
		haveShownPSFillMsg = false;
		infomsgTimer = 0.0f;
		haveShownRaceInfoMsg = false;
		weaponDescriptionTimer	= 0;
		controlsPopupShown = false;
		ticketsMessageShown = false;
		numberOfPickupsCollected = 0;
		isShowingWeaponFireText = false;
		canisterFullTimer = 0.0f;
		hudShown = false;
		haveShownEndOfRacemsg = false;
		m_EndOfRaceMoreTutorials.GetComponent<UIPanel>().StartTransition( "Dismiss Forward" );
		m_EndOfRaceMoreTutorials.GetComponent<UIPanel>().AddTempTransitionDelegate( DeactivatePanelDelegate );
		m_EndOfRaceGoRace.GetComponent<UIPanel>().StartTransition( "Dismiss Forward" );
		m_EndOfRaceGoRace.GetComponent<UIPanel>().AddTempTransitionDelegate( DeactivatePanelDelegate );
		m_PSFillHudText.GetComponent<UIPanel>().StartTransition( "Dismiss Forward" );
		m_PSFillHudText.GetComponent<UIPanel>().AddTempTransitionDelegate( DeactivatePanelDelegate );
		m_WarpReadyHudText.GetComponent<UIPanel>().StartTransition( "Dismiss Forward" );
		m_WarpReadyHudText.GetComponent<UIPanel>().AddTempTransitionDelegate( DeactivatePanelDelegate );
		// Precondition: LateUpdate has already found myRacer.
		myRacer.Reset();
		// Clearing bDragSetup and lapCount lets LateUpdate apply the drag change again, and rerun
		// the lap setup when the counter next moves off 0.
		bDragSetup = false;
		EnablePickups(false);
		EnableHudText(false);
		pickupsHudBubbleParent.SetActive(false);
		raceWarpHudBubbleParent.SetActive(false);
		shortcutHudBubbleParent.SetActive(false);
		lapCount = 0;
	}
	
	//
	// Utility
	//
	// Attach a GameObject to bottom UI panel (which will keep the message on the screen in either mobile or pc)
	// and change the default screen position (if wanted)
	void AttachUIElementToBottomPanel(GameObject objectToAttach, Vector3? newScreenPos = null)
	{
		// Keeps the object's horizontal alignment but makes its vertical placement relative to the
		// bottom panel. An optional screen position replaces the placement offset before
		// PositionOnScreen applies it.
		GameObject bottomPanel = GameObject.Find("oobUIHUD/BottomPanel");
		if (bottomPanel)
		{
			objectToAttach.transform.parent = bottomPanel.transform;
			
			EZScreenPlacement objectPlacement = objectToAttach.GetComponent<EZScreenPlacement>();
			objectPlacement.ChangeParenting(objectPlacement.relativeTo.horizontal, 
											EZScreenPlacement.VERTICAL_ALIGN.OBJECT);
			objectPlacement.relativeObject = bottomPanel.transform;
			
			if(newScreenPos != null)
			{
				objectPlacement.screenPos = newScreenPos.Value;
			}

			objectPlacement.PositionOnScreen();
		}
		else
		{
			// A missing panel only logs an error. The object keeps its current parent and
			// placement.
			Debug.LogError("Could not find 'oobUIHUD/BottomPanel' for " + objectToAttach.name + " to attach to!");
		}
	}

	void DisplayControlsPopup()
	{
		// Called every frame from LateUpdate, but shows its popup only once. The flag is set only
		// after the race state reaches POST_PRERACE_SIMULATE_START, so earlier frames return and
		// try again.
		if(controlsPopupShown)
			return;
		
		RaceLogic logic = GetComponent<RaceLogic>();
		if (logic == null || logic.currentState < RaceLogic.eRaceState.POST_PRERACE_SIMULATE_START)
			return;
		
		
		if (msgManager)
		{
			// Tilt auto-gas is the fallback when there is no profile or the control index matches
			// none of the five cases.
			TutorialInfo popupData = controlsPopupTiltAutoGas;
			if (ppd)
			{
				switch((oobUISettingsMenu.CONTROL_TYPES)ppd.CurrentPlayer.GetControlIndex())
				{
				case oobUISettingsMenu.CONTROL_TYPES.TILT_AUTO:
					popupData = controlsPopupTiltAutoGas;
					break;
				case oobUISettingsMenu.CONTROL_TYPES.TILT_MANUAL:
					popupData = controlsPopupTiltManualGas;
					break;
				case oobUISettingsMenu.CONTROL_TYPES.STEER_AUTO:
					popupData = controlsPopupWheel;
					break;
				case oobUISettingsMenu.CONTROL_TYPES.CONTROLLER:
					popupData = controlsPopupController;
					break;
				case oobUISettingsMenu.CONTROL_TYPES.KEYBOARD:
					popupData = controlsPopupKeyboard;
					break;
				}
			}
			
			// Set before the popup is displayed, so later frames return at the check above.
			controlsPopupShown = true;
			
			msgManager.PauseAndDisplayMsg(popupData);
		}
		
		oobUIHUD oob = GameObject.Find("oobUIHUD").GetComponent<oobUIHUD>();
		oob.HideMobileControls(false);
	}
	
	/// <summary>
	/// Applies the materials loaded in Awake under the same language condition, once the effects
	/// they target can be obtained from FxManager.
	/// </summary>
	void AllParticlesFound()
	{
		if(Language.CurrentLanguage() != LanguageCode.ENGLISH)
		{
			TranslateInWorldTextures();
		}
	}

	void DisplayHUD()
	{
		// Shows the race UI only once, after ticketsMessageShown is set. hudShown blocks repeat
		// ShowRaceUI calls until ResetVariables clears it.
		if(ticketsMessageShown && !hudShown)
		{
			hudShown = true;
			oobUIHUD oob = GameObject.Find("oobUIHUD").GetComponent<oobUIHUD>();
			if(oob)
			{
				oob.ShowRaceUI();
				oob.HideGoalsPanel();
			}
		}
	}
	
	void UpdateWeaponText() 
	{
		// Works in two phases each frame. First, it ages a visible bubble and hides it once it has
		// expired or the lap is no longer Weapons. Then, on the weapons lap only, it shows the
		// bubble for a held power-up or re-arms it when the slot is empty.
		VehicleInstance vehicleInstance = myRacer.VehicleInstance;
		if (!vehicleInstance)
		{
			return;
		}
		if (m_WeaponHudText.active)
		{
			// At 60 fps the timer passes 4.0 after about 240 frames. removeWeaponDescription then
			// latches and the bubble is hidden on that frame.
			weaponDescriptionTimer += Time.deltaTime;
			
			// make the weapon hud off after
			if(weaponDescriptionTimer > SECONDS_TO_SHOW_WEAPON_DESCRIPTION_TIMER || currentObjective != LAP_OBJECTIVE.Weapons)
			{
				removeWeaponDescription = true;
			}
			
			if(removeWeaponDescription)
			{
				m_WeaponHudText.SetActive(false);
			}
		}
		
		//Makes sure that we are on the proper lap
		if(currentObjective != LAP_OBJECTIVE.Weapons)
			return;
		
		// Fires only while the bubble is hidden, a power-up is held and the latch is clear. An
		// expired bubble therefore stays hidden for the same power-up.
		if (m_WeaponHudText.active == false && vehicleInstance.currentPowerUp != PowerUpType.OOB_POWERUPTYPE_NONE && !removeWeaponDescription)
		{		
			Vector2 textPlacement = Vector2.zero;
			switch (vehicleInstance.currentPowerUp)
			{
			case PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER:
				m_WeaponName.Text = "Fire Tracks";
				textPlacement = m_FlamesHudPosition;
				break;
			case PowerUpType.OOB_POWERUPTYPE_PORTAL:
				m_WeaponName.Text = "Warp Gun";
				textPlacement = m_WarpGunHudPosition;
				break;
			case PowerUpType.OOB_POWERUPTYPE_RAILGUN:
				m_WeaponName.Text = "Rail Gun";
				textPlacement = m_RailGunHudPosition;
				break;
			case PowerUpType.OOB_POWERUPTYPE_ROCKET:
				m_WeaponName.Text = "Missile";
				textPlacement = m_RocketHudPosition;
				break;
			case PowerUpType.OOB_POWERUPTYPE_TIMEBOMB:
				m_WeaponName.Text = "Time Bomb";
				textPlacement = m_TimeBombHudPosition;
				break;
			default:
				break;
			}

			// The prompt depends on control type: the three touch schemes share one string, and
			// controller and keyboard each have their own. With no profile, the previous text
			// stays.
			if(ppd != null)
			{
				switch((oobUISettingsMenu.CONTROL_TYPES)ppd.CurrentPlayer.GetControlIndex())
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
			
			m_WeaponHudText.SetActive(true);
			m_WeaponHudText.GetComponent<UIPanel>().StartTransition( "Bring In Forward" );
			
			// The UI camera is set on all children before PositionOnScreenRecursively lays the
			// bubble out.
			OOB.SetCameraToAllChildren(m_WeaponHudText, oobUICamera.Instance.camera);
			m_WeaponHudText.GetComponent<EZScreenPlacement>().PositionOnScreenRecursively();
			numberOfPickupsCollected++;
		}
		else 
		if(vehicleInstance.currentPowerUp == PowerUpType.OOB_POWERUPTYPE_NONE)
		{
			// An empty slot hides the bubble and resets the timer and the latch, so the next
			// power-up gets a full 4 seconds.
			if(m_WeaponHudText.active)
			{
				m_WeaponHudText.SetActive(false);
			}
			weaponDescriptionTimer	= 0;
			
			removeWeaponDescription = false;
		}
	}

	protected bool IsRockVisible()
	{
		// Returns true if any direct child of the rock has a renderer that a camera currently
		// renders. Grandchildren are not checked, and a rock with no children gives false.
		foreach(Transform child_transform in shortcutRockGo.transform)
		{
			if (child_transform.renderer != null && child_transform.renderer.isVisible)
				return true;
		}
		
		return false;
	}
	
	private void DeactivatePanelDelegate(UIPanelBase panel, EZTransition trans)
	{
		// Callback for the end of a transition; a null or destroyed panel is ignored.
		if(panel)
		{
			panel.gameObject.SetActive(false);
		}
	}
	
	//PS Message
	void UpdatePhaseShiftMessage()
	{
		Vector3 rockToCar = shortcutRockGo.transform.position - Camera.mainCamera.transform.position;
		rockToCar.Normalize();
		
		// Chooses one of three cases each frame. With exactly one full canister, it shows
		// warp-ready until 5 seconds have accumulated and then dismisses it. While out of bounds,
		// it dismisses it. Otherwise it dismisses it when no canister is full or the time is used
		// up.
		if(myRacer.playerGameData.abilityPoints.numCanisters == 1)
		{
			// Warp-ready replaces the fill bubble, which is deactivated immediately rather than
			// transitioned out.
			if(m_WarpReadyHudText.active == false && canisterFullTimer < SECONDS_TO_SHOW_CANISTER_FULL_TIMER)
			{
				if(m_PSFillHudText.active)
				{
					m_PSFillHudText.SetActive(false);
				}
				m_WarpReadyHudText.SetActive(true);
				m_WarpReadyHudText.GetComponent<UIPanel>().StartTransition( "Bring In Forward" );
			}
			
			canisterFullTimer += Time.deltaTime;

			// For example, a timer at 4.99 plus a 0.02 frame gives 5.01, so the dismiss starts on
			// that frame. It is called again each frame until the delegate deactivates the panel.
			if(m_WarpReadyHudText.active && canisterFullTimer > SECONDS_TO_SHOW_CANISTER_FULL_TIMER)
			{
				m_WarpReadyHudText.GetComponent<UIPanel>().StartTransition( "Dismiss Forward" );
				m_WarpReadyHudText.GetComponent<UIPanel>().AddTempTransitionDelegate( DeactivatePanelDelegate );
			}
		}
		else if(myRacer.playerGameData.isOutOfBounds) 
		{
			if(m_WarpReadyHudText.active)
			{
				m_WarpReadyHudText.GetComponent<UIPanel>().StartTransition( "Dismiss Forward" );
				m_WarpReadyHudText.GetComponent<UIPanel>().AddTempTransitionDelegate( DeactivatePanelDelegate );
			}
		}
		else if((m_WarpReadyHudText.active && myRacer.playerGameData.abilityPoints.numCanisters == 0)
				|| (m_WarpReadyHudText.active && canisterFullTimer > SECONDS_TO_SHOW_CANISTER_FULL_TIMER))
		{
			m_WarpReadyHudText.GetComponent<UIPanel>().StartTransition( "Dismiss Forward" );
			m_WarpReadyHudText.GetComponent<UIPanel>().AddTempTransitionDelegate( DeactivatePanelDelegate );
		}
	}

	//
	// Game State
	//
	void LateUpdate()
	{
		// Takes the player racer from slot 0 once racerListData exists; until then LateUpdate does
		// nothing. PS charging is turned off here and stays off until ShowShortcutsPopupAndHud
		// turns it back on.
		if (!myRacer)
		{
			if (gameLogic != null && gameLogic.racerListData != null)
			{
				myRacer = gameLogic.racerListData[0].racer;
			}

			if (!myRacer)
			{
				return;
			}
			myRacer.playerGameData.disablePsCharging = true;
		}
		
		if(myRacer != null && myRacer.VehicleInstance != null && myRacer.VehicleInstance.Vehicle != null)
		{
			CarSim vehicleSim = myRacer.VehicleInstance.Vehicle.GetComponent<CarSim>();
			if(vehicleSim != null)
			{
				vehicleSim.carSimTuneValues.OUT_OF_BOUNDS_DURATION_DEFAULT = OUT_OF_BOUNDS_DURATION;
				vehicleSim.carSimTuneValues.OUT_OF_BOUNDS_DURATION_EXTENDED = OUT_OF_BOUNDS_DURATION;
			}
		}
		
		if(gameLogic.currentState < RaceLogic.eRaceState.READY && myRacer.playerGameData.abilityPoints.numCanisters == 0
			&& myRacer.playerGameData.abilityPoints.currentValue < PS_METER_START_VALUE)
		{
			myRacer.playerGameData.abilityPoints.currentValue = PS_METER_START_VALUE; 
		}
		
		// Order: the controls popup, the weapon bubble, the phase-shift bubble and the info timer
		// all run before the drag and lap checks below.
		DisplayControlsPopup();
		UpdateWeaponText();
		UpdatePhaseShiftMessage();
		UpdateInfoBarHudText();

		//Handle dragging
		if (!bDragSetup && gameLogic.currentState > RaceLogic.eRaceState.BEGIN_PRERACE)
		{
			// Make places storm a little draggy.
			if (!gameLogic.racerListData[2].propVehicle)
			{
				// Until racer 2's prop vehicle exists, this returns from LateUpdate, so the lap
				// check below is skipped on those frames.
				return;
			}
			// Racers 2 and 3 get a z drag multiplier of 1.2. Racer 3's prop vehicle and CarSim are
			// used without a check, so they must exist once racer 2's CarSim does.
			CarSim temp = gameLogic.racerListData[2].propVehicle.GetComponent<CarSim>();
			if (temp)
			{
				temp.carSimTuneValues.dragMultiplier.z = 1.2f;
				temp = gameLogic.racerListData[3].propVehicle.GetComponent<CarSim>();
				temp.carSimTuneValues.dragMultiplier.z = 1.2f;
				bDragSetup = true;
			}
		}

		//Handle lap starting
		if (gameLogic.racerListData[0].lapCounter != lapCount && gameLogic.currentState <= RaceLogic.eRaceState.READY)
		{
			// Runs only while currentState is READY or earlier. For example, a counter change from
			// 0 to 1 calls StartFirstLap once, and later frames at 1 do nothing. Values outside 1
			// to 3 only update lapCount.
			lapCount = gameLogic.racerListData[0].lapCounter;
			switch(lapCount)
			{
			case 1:
				StartFirstLap();
				break;
			case 2:
				Start2ndLap();
				break;
			case 3:
				Start3rdLap();
				break;
			default:
				break;
			}
		}
	}
	
	void UpdateInfoBarHudText()
	{
		// Once numberOfPickupsCollected goes above zero, the flag latches and the timer counts up
		// on every later frame.
		if(haveShownRaceInfoMsg)
		{
			infomsgTimer += Time.deltaTime;
			if(infomsgTimer > SECONDS_TO_SHOW_INFO_DESCRIPTION_TIMER)
			{
			}
		}
		else
		if(haveShownRaceInfoMsg == false && numberOfPickupsCollected > 0)
		{
			haveShownRaceInfoMsg = true;
		}
	}
	
	void UpdatePSFillHudText()
	{
		// Does nothing while charging is disabled. The first call with charging enabled brings the
		// fill bubble in, and later calls age it while it is active.
		if(myRacer == null || myRacer.playerGameData.disablePsCharging)
		{
			return;
		}

		if(haveShownPSFillMsg && m_PSFillHudText.active)
		{
			float prevFillTimer = fillmsgTimer;
			fillmsgTimer += Time.deltaTime;

			// Comparing the old and new timer values dismisses exactly once. For example, 4.98 to
			// 5.01 dismisses, while 5.01 to 5.03 does not.
			if(prevFillTimer < SECONDS_TO_SHOW_FILL_DESCRIPTION_TIMER
				&& fillmsgTimer >= SECONDS_TO_SHOW_FILL_DESCRIPTION_TIMER)
			{
				m_PSFillHudText.GetComponent<UIPanel>().StartTransition( "Dismiss Forward" );
				m_PSFillHudText.GetComponent<UIPanel>().AddTempTransitionDelegate( DeactivatePanelDelegate );
			}
		}
		else if(!haveShownPSFillMsg)
		{
			m_PSFillHudText.SetActive(true);
			m_PSFillHudText.GetComponent<UIPanel>().StartTransition( "Bring In Forward" );
			haveShownPSFillMsg = true;
		}
	}

	void OnTutorialRestart()
	{
		// All restart state is cleared in ResetVariables, so new per-race fields must be reset
		// there.
		ResetVariables();
	}

	// Dismiss the in-race hud bubbles
	void KillInRaceHudBubbles()
	{
		// Each panel is deactivated by DeactivatePanelDelegate when its dismiss transition ends,
		// not immediately.
		m_PSFillHudText.GetComponent<UIPanel>().StartTransition( "Dismiss Forward" );
		m_PSFillHudText.GetComponent<UIPanel>().AddTempTransitionDelegate( DeactivatePanelDelegate );
		m_WarpReadyHudText.GetComponent<UIPanel>().StartTransition( "Dismiss Forward" );
		m_WarpReadyHudText.GetComponent<UIPanel>().AddTempTransitionDelegate( DeactivatePanelDelegate );
		m_WeaponHudText.GetComponent<UIPanel>().StartTransition( "Dismiss Forward" );
		m_WeaponHudText.GetComponent<UIPanel>().AddTempTransitionDelegate( DeactivatePanelDelegate );
	}


	void OnRaceOver()
	{
		// Only the in-race bubbles are removed. Lap, objective and timer state stay until
		// ResetVariables.
		KillInRaceHudBubbles();
	}

	//
	// UI Events
	//
	void AttachHudBubblesToRaceOverButtons()
	{
	}
	
	protected void OnScreenResize()
	{
		// While the end-of-race panels are up, their running animations are stopped, and both are
		// re-placed and brought in again to fit the new screen size.
		if(haveShownEndOfRacemsg)
		{
			EZAnimator.instance.Stop(m_EndOfRaceGoRace);
			m_EndOfRaceGoRace.GetComponent<EZScreenPlacement>().PositionOnScreenRecursively();
			m_EndOfRaceGoRace.GetComponent<UIPanel>().StartTransition( "Bring In Forward" );
			
			EZAnimator.instance.Stop(m_EndOfRaceMoreTutorials);
			m_EndOfRaceMoreTutorials.GetComponent<EZScreenPlacement>().PositionOnScreenRecursively();
			m_EndOfRaceMoreTutorials.GetComponent<UIPanel>().StartTransition( "Bring In Forward" );
		}
	}

	void OnControlsChanged()
	{
		// Only mobile profiles reach the switch, so a desktop or missing profile uses the wheel
		// layouts. Tilt auto, controller and keyboard share the default layouts, and tilt manual
		// differs only in the weapon bubble.
		TutorialHudArrowData arrowData = gameObject.GetComponent<TutorialHudArrowData>();
		if (arrowData != null)
		{
			bool successfulConfig = false; // If no controller found for some reason, fallback to default controls (currently steering wheel)
			if(ppd && PlayerProfileData.mobile)
			{
				switch((oobUISettingsMenu.CONTROL_TYPES)ppd.CurrentPlayer.GetControlIndex())
				{
				case oobUISettingsMenu.CONTROL_TYPES.TILT_AUTO:
					ConfigureHudBubbleBox(m_PSFillHudText, arrowData.psMeterFillHudText, arrowData.psMeterFillHudTextArrow, arrowData.psMeterFillHudTextArrow_rot, arrowData.psMeterFillHudTextArrow_scale);
					ConfigureHudBubbleBox(m_WarpReadyHudText, arrowData.warpReadyHudText, arrowData.warpReadyHudTextArrow, arrowData.warpReadyHudTextArrow_rot, arrowData.warpReadyHudTextArrow_scale);
					ConfigureHudBubbleBox(m_WeaponHudText, arrowData.weaponHudText, arrowData.weaponHudTextArrow, arrowData.weaponHudTextArrow_rot, arrowData.weaponHudTextArrow_scale);
					successfulConfig = true;
					break;
				case oobUISettingsMenu.CONTROL_TYPES.TILT_MANUAL:
					ConfigureHudBubbleBox(m_PSFillHudText, arrowData.psMeterFillHudText, arrowData.psMeterFillHudTextArrow, arrowData.psMeterFillHudTextArrow_rot, arrowData.psMeterFillHudTextArrow_scale);
					ConfigureHudBubbleBox(m_WarpReadyHudText, arrowData.warpReadyHudText, arrowData.warpReadyHudTextArrow, arrowData.warpReadyHudTextArrow_rot, arrowData.warpReadyHudTextArrow_scale);
					ConfigureHudBubbleBox(m_WeaponHudText, arrowData.weaponHudText_manual, arrowData.weaponHudTextArrow_manual, arrowData.weaponHudTextArrow_manual_rot, arrowData.weaponHudTextArrow_manual_scale);
					successfulConfig = true;
					break;
				case oobUISettingsMenu.CONTROL_TYPES.STEER_AUTO:
					ConfigureHudBubbleBox(m_PSFillHudText, arrowData.psMeterFillHudText_wheel, arrowData.psMeterFillHudTextArrow_wheel, arrowData.psMeterFillHudTextArrow_wheel_rot, arrowData.psMeterFillHudTextArrow_wheel_scale);
					ConfigureHudBubbleBox(m_WarpReadyHudText, arrowData.warpReadyHudText_wheel, arrowData.warpReadyHudTextArrow_wheel, arrowData.warpReadyHudTextArrow_wheel_rot, arrowData.warpReadyHudTextArrow_wheel_scale);
					ConfigureHudBubbleBox(m_WeaponHudText, arrowData.weaponHudText_wheel, arrowData.weaponHudTextArrow_wheel, arrowData.weaponHudTextArrow_wheel_rot, arrowData.weaponHudTextArrow_wheel_scale);
					successfulConfig = true;
					break;
				case oobUISettingsMenu.CONTROL_TYPES.CONTROLLER:
					ConfigureHudBubbleBox(m_PSFillHudText, arrowData.psMeterFillHudText, arrowData.psMeterFillHudTextArrow, arrowData.psMeterFillHudTextArrow_rot, arrowData.psMeterFillHudTextArrow_scale);
					ConfigureHudBubbleBox(m_WarpReadyHudText, arrowData.warpReadyHudText, arrowData.warpReadyHudTextArrow, arrowData.warpReadyHudTextArrow_rot, arrowData.warpReadyHudTextArrow_scale);
					ConfigureHudBubbleBox(m_WeaponHudText, arrowData.weaponHudText, arrowData.weaponHudTextArrow, arrowData.weaponHudTextArrow_rot, arrowData.weaponHudTextArrow_scale);
					successfulConfig = true;
					break;
				case oobUISettingsMenu.CONTROL_TYPES.KEYBOARD:
					ConfigureHudBubbleBox(m_PSFillHudText, arrowData.psMeterFillHudText, arrowData.psMeterFillHudTextArrow, arrowData.psMeterFillHudTextArrow_rot, arrowData.psMeterFillHudTextArrow_scale);
					ConfigureHudBubbleBox(m_WarpReadyHudText, arrowData.warpReadyHudText, arrowData.warpReadyHudTextArrow, arrowData.warpReadyHudTextArrow_rot, arrowData.warpReadyHudTextArrow_scale);
					ConfigureHudBubbleBox(m_WeaponHudText, arrowData.weaponHudText, arrowData.weaponHudTextArrow, arrowData.weaponHudTextArrow_rot, arrowData.weaponHudTextArrow_scale);
					successfulConfig = true;
					break;		
				}
			}

			if (!successfulConfig)
			{
				ConfigureHudBubbleBox(m_PSFillHudText, arrowData.psMeterFillHudText_wheel, arrowData.psMeterFillHudTextArrow_wheel, arrowData.psMeterFillHudTextArrow_wheel_rot, arrowData.psMeterFillHudTextArrow_wheel_scale);
				ConfigureHudBubbleBox(m_WarpReadyHudText, arrowData.warpReadyHudText_wheel, arrowData.warpReadyHudTextArrow_wheel, arrowData.warpReadyHudTextArrow_wheel_rot, arrowData.warpReadyHudTextArrow_wheel_scale);
				ConfigureHudBubbleBox(m_WeaponHudText, arrowData.weaponHudText_wheel, arrowData.weaponHudTextArrow_wheel, arrowData.weaponHudTextArrow_wheel_rot, arrowData.weaponHudTextArrow_wheel_scale);
			}
		}
	}
	
	void ConfigureHudBubbleBox(GameObject hudBubble, Vector3 newBubblePos, Vector3 newArrowPos, float arrowRot, float arrowScale)
	{
		// The bubble must carry an EZScreenPlacement; the child named Arrow is optional.
		EZScreenPlacement bubbleUIQuad = hudBubble.GetComponent<EZScreenPlacement>();
		bubbleUIQuad.screenPos = newBubblePos;
		bubbleUIQuad.PositionOnScreenRecursively();
		
		Transform arrowTransform = hudBubble.transform.FindChild("Arrow");
		GameObject arrow = arrowTransform ? arrowTransform.gameObject : null;
		if(arrow)
		{
			EZScreenPlacement arrowQuad = arrow.GetComponent<EZScreenPlacement>();
			arrowQuad.screenPos = newArrowPos;
			arrowQuad.PositionOnScreenRecursively();
			
			// Only the arrow's x scale and z rotation are replaced; the other axes keep their
			// current values.
			Vector3 tempScale = arrow.transform.localScale;
			tempScale.x = arrowScale;
			arrow.transform.localScale = tempScale;

			Vector3 tempRotation = arrow.transform.localEulerAngles;
			tempRotation.z = arrowRot;
			arrow.transform.localEulerAngles = tempRotation;
		}
	}
	
	//
	// Race Start
	//
	void StartFirstLap()
	{
		// Lap 1 covers race warps only. Pickups are off, the ability meter and power-up button are
		// hidden, PS charging is off, and only the race-warps trigger is active.
		Logger.AddMessage("StartFirstLap! Race Warp bubble only.", Logger_Message.ePriority.MEDIUM);
		
		currentObjective = LAP_OBJECTIVE.RaceWarps;
		
		EnablePickups(false);
		raceWarpHudBubbleParent.SetActive(true);
		pickupsHudBubbleParent.SetActive(false);
		shortcutHudBubbleParent.SetActive(false);
		oobUIHUD.Instance.EnableAbilityMeter(false);
		oobUIHUD.Instance.EnablePowerUpButton(false);
		myRacer.playerGameData.disablePsCharging = true;
		
		raceWarpsPopupTrigger.gameObject.SetActive(true);
		weaponsPopupTrigger.gameObject.SetActive(false);
		shortcutsPopupTrigger.gameObject.SetActive(false);
	}
	void Start2ndLap()
	{
		// On lap 2, pickups come on, but the power-up button stays off until
		// ShowWeaponsPopupAndHud enables it after the weapons popup closes.
		Logger.AddMessage("Start2ndLap! Weapon pickups and firing!", Logger_Message.ePriority.MEDIUM);
		
		currentObjective = LAP_OBJECTIVE.Weapons;
		
		EnablePickups(true);
		raceWarpHudBubbleParent.SetActive(false);
		pickupsHudBubbleParent.SetActive(true);
		shortcutHudBubbleParent.SetActive(false);
		oobUIHUD.Instance.EnablePowerUpButton(false);
		oobUIHUD.Instance.EnableAbilityMeter(false);
		myRacer.playerGameData.disablePsCharging = true;
		
		raceWarpsPopupTrigger.gameObject.SetActive(false);
		weaponsPopupTrigger.gameObject.SetActive(true);
		shortcutsPopupTrigger.gameObject.SetActive(false);
	}
	void Start3rdLap()
	{
		// On lap 3, the power-up button is on, but the ability meter and PS charging stay off
		// until ShowShortcutsPopupAndHud enables them after its popup.
		Logger.AddMessage("Start3rdLap! Shortcut rocks & PS meter!", Logger_Message.ePriority.MEDIUM);
		
		currentObjective = LAP_OBJECTIVE.Shortcuts;
		
		EnablePickups(true);
		raceWarpHudBubbleParent.SetActive(false);
		pickupsHudBubbleParent.SetActive(false);
		shortcutHudBubbleParent.SetActive(true);
		oobUIHUD.Instance.EnablePowerUpButton(true);
		oobUIHUD.Instance.EnableAbilityMeter(false);
		myRacer.playerGameData.disablePsCharging = true;
		
		raceWarpsPopupTrigger.gameObject.SetActive(false);
		weaponsPopupTrigger.gameObject.SetActive(false);
		shortcutsPopupTrigger.gameObject.SetActive(true);
	}
	
	//
	// Popup triggers
	//
	void EnterTriggerRaceWarpsPopup()
	{
		Logger.AddMessage("Race Warps trigger entered!", Logger_Message.ePriority.MEDIUM);
		// Acts only on the race-warps lap. The trigger is switched off after showing; if the
		// manager or popup is missing, it stays on.
		if(msgManager != null && raceWarpsPopup != null && currentObjective == LAP_OBJECTIVE.RaceWarps)
		{
			msgManager.PauseAndDisplayMsg(raceWarpsPopup);
			raceWarpsPopupTrigger.gameObject.SetActive(false);
		}
	}
	void EnterTriggerShortcutsPopup()
	{
		Logger.AddMessage("Shortcuts popup trigger entered!", Logger_Message.ePriority.MEDIUM);
		
		// The trigger is switched off before the coroutine starts, so a second entry cannot start
		// a second one.
		shortcutsPopupTrigger.gameObject.SetActive(false);
		
		StartCoroutine(ShowShortcutsPopupAndHud());
	}
	void EnterTriggerWeaponsPopup()
	{
		Logger.AddMessage("Weapons popup trigger entered!", Logger_Message.ePriority.MEDIUM);
		
		// Uses the same one-shot pattern as the shortcuts trigger.
		weaponsPopupTrigger.gameObject.SetActive(false);
		
		StartCoroutine(ShowWeaponsPopupAndHud());
	}
	
	//
	// Popup displays
	//
	IEnumerator ShowShortcutsPopupAndHud()
	{
		// Without a profile this defaults to STEER_AUTO, which selects the general popup. Keyboard
		// and controller get their own popups.
		oobUISettingsMenu.CONTROL_TYPES controlType = oobUISettingsMenu.CONTROL_TYPES.STEER_AUTO;
		if(ppd)
		{
			controlType = (oobUISettingsMenu.CONTROL_TYPES)ppd.CurrentPlayer.GetControlIndex();
		}
		
		TutorialInfo popupData = shortcutsPopup;
		
		if( controlType == oobUISettingsMenu.CONTROL_TYPES.KEYBOARD )
		{
			popupData = shortcutsPopupKeyboard;
		}
		else
		if( controlType == oobUISettingsMenu.CONTROL_TYPES.CONTROLLER )
		{
			popupData = shortcutsPopupController;
		}
		
		if(msgManager != null && popupData != null)
		{
			msgManager.PauseAndDisplayMsg(popupData);
			
			// Waits frame by frame while the manager is still printing. If the manager or popup is
			// missing, the HUD is enabled at once.
			while(msgManager.printMsg == true)
			{
				yield return null;
			}
		}
		
		//Give player charges back. 
		oobUIHUD.Instance.EnableAbilityMeter(true);
		myRacer.playerGameData.disablePsCharging = false;
		
		yield return null;
	}
	
	IEnumerator ShowWeaponsPopupAndHud()
	{
		oobUISettingsMenu.CONTROL_TYPES controlType = oobUISettingsMenu.CONTROL_TYPES.STEER_AUTO;
		if(ppd)
		{
			controlType = (oobUISettingsMenu.CONTROL_TYPES)ppd.CurrentPlayer.GetControlIndex();
		}
		
		TutorialInfo popupData = weaponsPopup;

		if( controlType == oobUISettingsMenu.CONTROL_TYPES.KEYBOARD )
		{
			popupData = weaponsPopupKeyboard;
		}
		else
		if( controlType == oobUISettingsMenu.CONTROL_TYPES.CONTROLLER )
		{
			popupData = weaponsPopupController;
		}
		
		if(msgManager != null && popupData != null)
		{
			msgManager.PauseAndDisplayMsg(popupData);
			
			while(msgManager.printMsg == true)
			{
				yield return null;
			}
		}
		
		// The power-up button is enabled only after the weapons popup finishes, even though
		// pickups came on at the start of lap 2.
		oobUIHUD.Instance.EnablePowerUpButton(true);

		yield return null;
	}
	
	//
	// Utilities
	//
	void EnablePickups(bool bEnable)
	{
		// Includes inactive children, so pickups under disabled objects are switched as well.
		RacePickup[] pickupsArray = pickupsParent.GetComponentsInChildren<RacePickup>(true);
		foreach(RacePickup pickup in pickupsArray)
		{
			pickup.EnablePickup(bEnable);
		}
	}
	void EnableHudText(bool bEnable)
	{
		// Only direct children of hudTextParent are toggled; deeper objects follow their parent's
		// active state.
		foreach(Transform hudChild in hudTextParent.transform)
		{
			hudChild.gameObject.SetActive(bEnable);
		}
	}
}
