/*
 * Runs a three-stage air-trick tutorial (spin, flip, roll). Each frame, LateUpdate shows the intro
 * dialog once the race loop starts and reveals the HUD after it. It then maps the player's race
 * checkpoint to a trick stage and drives a message box with hints or a try-again prompt.
 * OnPlayerHitRaceBooster opens a timed window for the stage hint. The Check methods watch the
 * first racer's trick points and airborne flag, and each landed trick swaps which checkpoint
 * objects are enabled. Landing the roll ends the tutorial, and OnTutorialRestart returns
 * everything to the starting state through ResetVariables.
 */
using System;
using UnityEngine;

public class TutorialSatisfied : MonoBehaviour
{
	/// <summary>
	/// Stages follow checkpoint order; TRICK_NONE means the current checkpoint teaches nothing, so
	/// no hint text is built and no completion check runs.
	/// </summary>
	enum eAirTrick
	{
		TRICK_NONE = 0,
		TRICK_SPIN = 1,
		TRICK_FLIP = 2,
		TRICK_ROLL = 3
	}
	
	
	private RaceLogic gameLogic;
	private TutorialManager msgManager;
	public TutorialInfo msgIntro;
	public TutorialInfo msgEnd;
	private bool introMsgShown;
	private bool hudShown;
	/// <summary>
	/// Once true, LateUpdate returns right after the GO panel handling, so hints, checkpoint
	/// tracking and trick checks all stop.
	/// </summary>
	private bool bObjectiveCompleted;
	/// <summary>
	/// Accumulates frame time so the generic queued hint repeats every 3 seconds while no trick has
	/// been done.
	/// </summary>
	private float timer;
	
	private GameObject portalObj;
	private GameObject finishLineObj;
	/// <summary>
	/// Last seen checkpoint index of the first racer; a change selects a new stage and clears every
	/// attempt flag.
	/// </summary>
	private int currentCheckpoint;
	private eAirTrick currentTrick;
	
	private oobUITutorialMessageBox messageBox;
	/// <summary>
	/// True from a booster hit until messageFxTimer runs out; only inside this window is the stage
	/// hint shown and airborne time recorded.
	/// </summary>
	protected bool hitRaceBooster;
	protected bool gotAirborne;
	protected bool didTrick;
	protected bool failedTrick;
	/// <summary>
	/// Guards the landing branch of each Check method so its checkpoint swap runs once per trick.
	/// </summary>
	protected bool landedTrick;
	public float SECONDS_TO_SHOW_AIR_TRICK_MSG  = 3;
	public float SECONDS_TO_SHOW_TRY_AGAIN_MSG  = 3;
	public float SECONDS_TO_SHOW_KEEP_GOING_MSG = 3;
	public float SECONDS_BEFORE_MESSAGE_REPEATS = 10;
	/// <summary>
	/// Counts down from SECONDS_TO_SHOW_AIR_TRICK_MSG after a booster hit; with the default 3, the
	/// hint window closes about 3 seconds later.
	/// </summary>
	protected float messageFxTimer;
	
	
	/// <summary>
	/// On the first main-race-loop frame the skip-to-go panel is shown; on every later frame of
	/// that loop the panel is told to hide.
	/// </summary>
	private bool showGO = true;
    private float showGoTimer = 0;
	private PlayerProfileData ppd;
	
	
	/// <summary>
	/// Restores the spin stage: the portal goes back to its original exit and spline, loses
	/// final-checkpoint status (index -1), the finish fx is hidden, and only the spin checkpoint
	/// stays enabled. portalObj is assigned only in the roll check, so before that the portal block
	/// is skipped.
	/// </summary>
	private void ResetVariables()
	{
		introMsgShown = false;
		hudShown = false;
        bObjectiveCompleted = false;
		
		

		hitRaceBooster = false;	
		gotAirborne = false;
		didTrick = false;
		failedTrick = false;
		landedTrick = false;
		currentTrick = eAirTrick.TRICK_SPIN;
		
		currentCheckpoint = 0;
		
		if(portalObj)
		{
			PortalStaticWeaponTutorial portal = portalObj.GetComponent<PortalStaticWeaponTutorial>();
			portal.SwitchToOrginalExitAndSpline();
			
			RaceCheckpoint c = portalObj.GetComponent<RaceCheckpoint>();
			c.finalCheckpoint = false;
			c.index = -1;
		}
		
		if(finishLineObj)
		{
			finishLineObj.renderer.enabled = false;
		}
		
		GameObject checkpoint = GameObject.Find("checkpoint_flip");
		EnableDisableCheckpoint(checkpoint, false);
		checkpoint = GameObject.Find("checkpoint_roll");
		EnableDisableCheckpoint(checkpoint, false);
		checkpoint = GameObject.Find("checkpoint_spin");
		EnableDisableCheckpoint(checkpoint, true);
		
		showGO = true;
    	showGoTimer = 0;
	}
	
	// Use this for initialization
	void Awake()
	{
		GameObject managerObj = GameObject.Find("msgManager");
		if(managerObj)
		{
			msgManager = managerObj.GetComponent<TutorialManager>();
		}
		
		// RaceLogic must sit on the same GameObject; LateUpdate reads its state and racer list
		// every frame.
		gameLogic = gameObject.GetComponent<RaceLogic>();
		
		messageBox = oobUITutorialMessageBox.Load();
        messageBox.Hide();
		
		finishLineObj = GameObject.Find("Popup Fx/fx_finish");
		
		// Runs after finishLineObj is found, so the finish fx starts hidden.
		ResetVariables();
	}
	
	void Start()
	{
		// Caches the profile used to pick control-specific hint texts; if it is not found,
		// LateUpdate falls back to keyboard texts.
		GameObject playerProfileObject = GameObject.Find("PlayerProfileData");
		if(playerProfileObject)
		{
			ppd = playerProfileObject.GetComponent<PlayerProfileData>();
		}
	}
	
	/// <summary>
	/// Builds a plain hint for the current stage, localizes it with Language.Get and queues it at
	/// low priority; TRICK_NONE leaves the text null, so nothing is queued.
	/// </summary>
	protected void DisplayTutorialMessage()
	{
		oobUIMessageQueue messageQueue = oobUIMessageQueue.GetInstance();
		if(messageQueue)
		{
			string s = null;
			switch(currentTrick)
			{
			case eAirTrick.TRICK_SPIN:
				s = "Steer left or right to spin your car";
				break;
			case eAirTrick.TRICK_FLIP:
				s = "Use Gas or Brake to do a flip";
				break;
			case eAirTrick.TRICK_ROLL:
				s = "Double tap left or right to do a roll";
				break;
			}
				
			
			if (s != null)
			{
				s = Language.Get(s);
				messageQueue.AddMessage(s, oobUIMessageQueue.DisplayMessagePriority.DISPLAY_MESSAGE_PRIORITY_LOW, oobUIMessageQueue.MessageImageType.UI_MESSAGE_NONE);
			}
		}
	}
	
	/// <summary>
	/// Toggles the RaceCheckpoint and, if present, the TutorialCheckpoint; an object without a
	/// RaceCheckpoint is left untouched even if it has a TutorialCheckpoint.
	/// </summary>
	void EnableDisableCheckpoint(GameObject obj, bool enable)
	{
		RaceCheckpoint c = obj.GetComponent<RaceCheckpoint>();
		if(c)
		{
			c.enabled = enable;
			TutorialCheckpoint tc = obj.GetComponent<TutorialCheckpoint>();
			if(tc)
			{
				tc.enabled = enable;
			}
		}
	}
	
	
	
	/// <summary>
	/// Two-phase check: the spin counts as done once spin points exceed 200, and as landed on that
	/// or a later call where the racer is not airborne. Landing enables the flip checkpoint and
	/// disables the spin one.
	/// </summary>
	void CheckForSpinComplete()
	{
		if (currentTrick == eAirTrick.TRICK_SPIN)
		{
			if(didTrick == false && gameLogic.racerListData[0].racer.playerGameData.abilityPoints.trickSpinPoints > 200.0f)
			{
				
				didTrick = true;
				landedTrick = false;
				Logger.AddMessage("didTrick SPIN!", Logger_Message.ePriority.MEDIUM);
			}
			
			if(didTrick == true && gameLogic.racerListData[0].racer.playerGameData.abilityPoints.isAirborne == false && landedTrick == false)
			{
				Logger.AddMessage("landed trick SPIN! enabling flip checkpoint", Logger_Message.ePriority.MEDIUM);
				landedTrick = true;
				GameObject checkpoint = GameObject.Find("checkpoint_flip");
				EnableDisableCheckpoint(checkpoint, true);
				checkpoint = GameObject.Find("checkpoint_spin");
				EnableDisableCheckpoint(checkpoint, false);
			}
		}
	}
	
	/// <summary>
	/// Same pattern as the spin with flip points; landing hands over from the flip checkpoint to
	/// the roll checkpoint.
	/// </summary>
	void CheckForFlipComplete()
	{
		if(currentTrick == eAirTrick.TRICK_FLIP)
		{
			if(didTrick == false && gameLogic.racerListData[0].racer.playerGameData.abilityPoints.trickFlipPoints > 200.0f)
			{
				didTrick = true;
				landedTrick = false;
				Logger.AddMessage("didTrick FLIP!", Logger_Message.ePriority.MEDIUM);
			}
			
			if(didTrick == true && gameLogic.racerListData[0].racer.playerGameData.abilityPoints.isAirborne == false && landedTrick == false)
			{
				Logger.AddMessage("landed trick FLIP! enabling roll checkpoint", Logger_Message.ePriority.MEDIUM);
				landedTrick = true;
				GameObject checkpoint = GameObject.Find("checkpoint_roll");
				EnableDisableCheckpoint(checkpoint, true);
				checkpoint = GameObject.Find("checkpoint_flip");
				EnableDisableCheckpoint(checkpoint, false);
			}
		}
	}
	
	void CheckForRollComplete()
	{
		if(currentTrick == eAirTrick.TRICK_ROLL)
		{
			// Roll uses a lower threshold (over 15 points) and acts as soon as the trick is done,
			// before landing: it shows the finish fx and reroutes portal_1 to its second exit as
			// the final checkpoint with index 3.
			if(didTrick == false && gameLogic.racerListData[0].racer.playerGameData.abilityPoints.trickRollPoints > 15.0f)
			{
				didTrick = true;
				landedTrick = false;
				Logger.AddMessage("didTrick ROLL!", Logger_Message.ePriority.MEDIUM);
				if(finishLineObj)
				{
					finishLineObj.renderer.enabled = true;
				}
				
				portalObj = GameObject.Find("portal_1");
				if(portalObj)
				{
					PortalStaticWeaponTutorial portal = portalObj.GetComponent<PortalStaticWeaponTutorial>();
					portal.SwitchToSecondExitAndSpline();
					
					RaceCheckpoint c = portalObj.GetComponent<RaceCheckpoint>();
					c.finalCheckpoint = true;
					c.index = 3;
				}
			}
			
			// Landing the roll turns off its checkpoint and sets bObjectiveCompleted, which stops
			// all further tutorial logic in LateUpdate.
			if(didTrick == true && gameLogic.racerListData[0].racer.playerGameData.abilityPoints.isAirborne == false && landedTrick == false)
			{
				Logger.AddMessage("landed trick ROLL! enabling finish line", Logger_Message.ePriority.MEDIUM);
				landedTrick = true;
				GameObject checkpoint = GameObject.Find("checkpoint_roll");
				EnableDisableCheckpoint(checkpoint, false);
				
				bObjectiveCompleted = true;
			}
		}
	}
	
	
	/// <summary>
	/// Runs once, at the first call in MAINRACELOOP. A device suffix is picked from the control
	/// index (2 wheel, 4 keyboard, 3 controller, otherwise none); index 4 gives
	/// msgIntro.tutorialMsg + "_keyboard". The manager is then asked to pause and show it.
	/// </summary>
	void DisplayIntroMessage()
	{
		if(introMsgShown == false)
		{
			if(gameLogic.currentState == RACESTATE.MAINRACELOOP)
			{
				string device = string.Empty;
				GameObject playerProfileObject = GameObject.Find("PlayerProfileData");
				if(playerProfileObject)
				{
					PlayerProfileData ppd = playerProfileObject.GetComponent<PlayerProfileData>();
					if(ppd)
					{
						if(ppd.CurrentPlayer.GetControlIndex() == 2) device = "_wheel";
						else if(ppd.CurrentPlayer.GetControlIndex() == 2) device = "_wheel";
						else if(ppd.CurrentPlayer.GetControlIndex() == 4) device = "_keyboard";
						else if(ppd.CurrentPlayer.GetControlIndex() == 3) device = "_controller";
						else device = string.Empty;
					}
				}
				introMsgShown = true;
				string tutorialMsg =  msgIntro.tutorialMsg + device;
				msgManager.PauseAndDisplayMsg(msgIntro.msgTitle, tutorialMsg);
			}
		}
	}
	
	/// <summary>
	/// Waits until the intro has been shown and the manager reports printMsg false, then turns on
	/// the ability meter, pause button and mobile controls once.
	/// </summary>
	void DisplayHud()
	{
		if(introMsgShown && msgManager.printMsg == false && hudShown == false)
		{
			GameObject hudObj = GameObject.Find("oobUIHUD");
			oobUIHUD hud = hudObj.GetComponent<oobUIHUD>();
			if(hud)
			{
				hud.ShowAbilityMeter(true);
				hud.ShowPauseButton(true);
                hud.HideMobileControls(false);
			}
			hudShown = true;
		}
	}
	
	/// <summary>
	/// Intro and HUD steps come first, so the race-loop state is checked before any hint logic runs
	/// in the same frame.
	/// </summary>
	void LateUpdate()
	{
		DisplayIntroMessage();
		DisplayHud();
		bool showMessage = false;
		
		if(gameLogic.currentState == RACESTATE.MAINRACELOOP)
        {
			showGoTimer += Time.deltaTime;

			if(showGO)
			{
	            GameObject go = GameObject.Find("oobUIHUD");
	            if(go)
				{

	                oobUIRaceStartPanel[] raceStart = go.GetComponentsInChildren<oobUIRaceStartPanel>(true);
	                if (raceStart != null)
					{
						raceStart[0].showSkipToGo();
					}
				}
				showGO = false;
			}
			else{
				GameObject go = GameObject.Find("oobUIHUD");
	            if(go)
				{
	                oobUIRaceStartPanel[] raceStart = go.GetComponentsInChildren<oobUIRaceStartPanel>(true);
	                if (raceStart != null)
					{
							raceStart[0].hide("Dismiss Forward");
					}
				}
			}

		}
		
		
		// After completion only the message box is hidden; the hint timer, stage tracking and
		// failure test below never run again until a restart.
		if(bObjectiveCompleted == true)
		{
			messageBox.Hide();
			return;
		}
		
		
		timer += Time.deltaTime;
		if(timer > 3)
		{
			if(didTrick == false)
			{
				DisplayTutorialMessage();
			}
			timer = 0;
		}
		
		
		// Stage comes from RacerManager's player checkpoint: 1 spin, 2 flip, 3 roll, anything else
		// none. Clearing hitRaceBooster here also closes any open hint window.
		if(currentCheckpoint != gameLogic.racerListData[0].racer.reliableSyncData.raceCheckpoint)
		{
			currentCheckpoint = gameLogic.racerListData[0].racer.reliableSyncData.raceCheckpoint;
			if(RacerManager.GetInstance().racerPlayer.reliableSyncData.raceCheckpoint == 1)
			{
				currentTrick = eAirTrick.TRICK_SPIN;
			}
			else if(RacerManager.GetInstance().racerPlayer.reliableSyncData.raceCheckpoint == 2)
			{
				currentTrick = eAirTrick.TRICK_FLIP;
			}
			else if(RacerManager.GetInstance().racerPlayer.reliableSyncData.raceCheckpoint == 3)
			{
				currentTrick = eAirTrick.TRICK_ROLL;
			}
			else
			{
				currentTrick = eAirTrick.TRICK_NONE;
			}
			didTrick = false;
			failedTrick = false;
			gotAirborne = false;
			landedTrick = false;
			hitRaceBooster = false;
		}
		
		if(hitRaceBooster)
		{
			if(currentTrick != eAirTrick.TRICK_NONE && didTrick == false)
			{
				showMessage = true;
				
				// Without a profile the keyboard texts are used; otherwise the control index is
				// cast straight to CONTROL_TYPES, and any type other than STEER_AUTO, KEYBOARD or
				// CONTROLLER gets the tilt text.
				oobUISettingsMenu.CONTROL_TYPES controlType = (ppd == null) ? oobUISettingsMenu.CONTROL_TYPES.KEYBOARD : (oobUISettingsMenu.CONTROL_TYPES)ppd.CurrentPlayer.GetControlIndex();
				switch(currentTrick)
				{
				case eAirTrick.TRICK_SPIN:
					
					if(controlType == oobUISettingsMenu.CONTROL_TYPES.STEER_AUTO)
                    {
					    messageBox.Display("tutorial spin using wheel", SECONDS_TO_SHOW_AIR_TRICK_MSG, SECONDS_BEFORE_MESSAGE_REPEATS);
                    }
                    else if(controlType == oobUISettingsMenu.CONTROL_TYPES.KEYBOARD)
                    {
                        messageBox.Display("tutorial spin using keyboard", SECONDS_TO_SHOW_AIR_TRICK_MSG, SECONDS_BEFORE_MESSAGE_REPEATS);
                    }
                    else if(controlType == oobUISettingsMenu.CONTROL_TYPES.CONTROLLER)
                    {
                        messageBox.Display("tutorial spin using controller", SECONDS_TO_SHOW_AIR_TRICK_MSG, SECONDS_BEFORE_MESSAGE_REPEATS);
                    }
                    else
                    {
                        messageBox.Display("tutorial spin using tilt", SECONDS_TO_SHOW_AIR_TRICK_MSG, SECONDS_BEFORE_MESSAGE_REPEATS);
                    }
					break;
				case eAirTrick.TRICK_FLIP:
						
					if(controlType == oobUISettingsMenu.CONTROL_TYPES.STEER_AUTO)
                    {
					    messageBox.Display("tutorial flip using wheel", SECONDS_TO_SHOW_AIR_TRICK_MSG, SECONDS_BEFORE_MESSAGE_REPEATS);
                    }
                    else if(controlType == oobUISettingsMenu.CONTROL_TYPES.KEYBOARD)
                    {
                        messageBox.Display("tutorial flip using keyboard", SECONDS_TO_SHOW_AIR_TRICK_MSG, SECONDS_BEFORE_MESSAGE_REPEATS);
                    }
                    else if(controlType == oobUISettingsMenu.CONTROL_TYPES.CONTROLLER)
                    {
                        messageBox.Display("tutorial flip using controller", SECONDS_TO_SHOW_AIR_TRICK_MSG, SECONDS_BEFORE_MESSAGE_REPEATS);
                    }
                    else
                    {
                        messageBox.Display("tutorial flip using tilt", SECONDS_TO_SHOW_AIR_TRICK_MSG, SECONDS_BEFORE_MESSAGE_REPEATS);
                    }
					break;
				case eAirTrick.TRICK_ROLL:
					if(controlType == oobUISettingsMenu.CONTROL_TYPES.STEER_AUTO)
                    {
					    messageBox.Display("tutorial roll using wheel", SECONDS_TO_SHOW_AIR_TRICK_MSG, SECONDS_BEFORE_MESSAGE_REPEATS);
                    }
                    else if(controlType == oobUISettingsMenu.CONTROL_TYPES.KEYBOARD)
                    {
                        messageBox.Display("tutorial roll using keyboard", SECONDS_TO_SHOW_AIR_TRICK_MSG, SECONDS_BEFORE_MESSAGE_REPEATS);
                    }
                    else if(controlType == oobUISettingsMenu.CONTROL_TYPES.CONTROLLER)
                    {
                        messageBox.Display("tutorial roll using controller", SECONDS_TO_SHOW_AIR_TRICK_MSG, SECONDS_BEFORE_MESSAGE_REPEATS);
                    }
                    else
                    {
                        messageBox.Display("tutorial roll using tilt", SECONDS_TO_SHOW_AIR_TRICK_MSG, SECONDS_BEFORE_MESSAGE_REPEATS);
                    }
					break;
				}
			}
			
			// When this reaches zero the window closes; from then on no hint is requested, so the
			// box is hidden unless try-again applies.
			messageFxTimer -= Time.deltaTime;
			if(messageFxTimer <= 0)
			{
				hitRaceBooster = false;
			}
			
			// Airborne time is only recorded inside the booster window, so a jump without a
			// booster never counts as a failed attempt.
			if(gameLogic.racerListData[0].racer.playerGameData.abilityPoints.isAirborne == true)
			{
				gotAirborne = true;
			}
		}
		
		// Runs before the failure test, so a trick detected this frame sets didTrick in time to
		// prevent a try-again.
		CheckForTrickCompletion();

		// && binds tighter than ||: the prompt fires when the racer went airborne in a window, is
		// grounded now, did no trick and the window has closed, or when failedTrick is already
		// set. It then repeats every frame until a booster hit, checkpoint change or restart
		// clears failedTrick.
		if(gotAirborne == true && gameLogic.racerListData[0].racer.playerGameData.abilityPoints.isAirborne == false && didTrick == false && hitRaceBooster == false || failedTrick == true)
		{
			failedTrick = true;
			
            messageBox.Display("tutorial try again", SECONDS_TO_SHOW_TRY_AGAIN_MSG, SECONDS_BEFORE_MESSAGE_REPEATS);
			showMessage = true;
		}
		
		// The box is hidden on any frame where neither a hint nor the try-again prompt was
		// requested.
		if(showMessage == false)
		{
			messageBox.Hide();
		}
	}

	void CheckForTrickCompletion()
	{
		switch(currentTrick)
		{
		case eAirTrick.TRICK_SPIN:
			CheckForSpinComplete();
			break;
		case eAirTrick.TRICK_FLIP:
			CheckForFlipComplete();
			break;
		case eAirTrick.TRICK_ROLL:
			CheckForRollComplete();
			break;
		}
	}
	
	/// <summary>
	/// Hides the ability meter and mobile controls, then resets; because hudShown and introMsgShown
	/// are cleared, the intro dialog and HUD reveal run again once the race loop restarts.
	/// </summary>
	void OnTutorialRestart()
	{
		GameObject hudObj = GameObject.Find("oobUIHUD");
		oobUIHUD hud = hudObj.GetComponent<oobUIHUD>();
		if(hud)
		{
			hud.ShowAbilityMeter(false);
            hud.HideMobileControls(true);
		}
		ResetVariables();
		if(messageBox)
		{
			messageBox.Hide();
		}
	}
	
	/// <summary>
	/// Opens a hint window of SECONDS_TO_SHOW_AIR_TRICK_MSG and clears attempt flags, so a fresh
	/// attempt replaces a failed one; landedTrick is left as it is.
	/// </summary>
	void OnPlayerHitRaceBooster()
	{
		hitRaceBooster = true;
		gotAirborne = false;
		failedTrick = false;
		didTrick = false;
		messageFxTimer = SECONDS_TO_SHOW_AIR_TRICK_MSG;
	}
}
