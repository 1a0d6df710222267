/*
 * Runs a slot-machine style reveal of daily rewards in a popup with up to five reels, each cycling
 * through the child icons of one reward object. DoTheSetup records how many reels to use and the
 * icon index each must land on, and the first button press then calls SpinFirstTime to open the
 * doors and start spinning. Each frame Update advances every active reel through
 * GetNextActiveChild and shows only that reel's current child, while CheckButtonState moves button
 * 1 from Skip To End to Close on a half-second timer. The per-reel arrays are indexed by reel and
 * shared by all of these steps.
 */
using System;
using UnityEngine;

public class oobUIShowDailyRewardspopup : oobUIPopup {
	private bool componentsCached = false;
	
	public static bool dailyrewardtest = false;
	
    public static oobUIShowDailyRewardspopup instance = null;
    
    // spinning reels code
    private bool doorsTransitioning = false;
    private bool isSpinning = false;
    private int doorsToOpen = 0;				// always number of rewards to get!
    
    /// <summary>
    /// Per-reel state, indexed 0 to 4: spinPhase runs 0 to 3, spinTimeCurrent is time since the
    /// icon last advanced, spinTimeTotal is time spent in the current phase, and currentTimeStep is
    /// seconds per icon step.
    /// </summary>
    private bool[] spinComplete = new bool[5];
    private int[] currentActiveChild = new int[5];
    /// <summary>
    /// Icon index, 0 to 7, that each reel must stop on.
    /// </summary>
    private int[] winningChild = new int[5];
    private int[] spinPhase = new int[5];
    private float[] spinTimeCurrent = new float[5];
    private float[] spinTimeTotal = new float[5];
    private float[] currentTimeStep = new float[5];
    
    private int buttonState = 0;		// 0=nothing to do, 1=skip to end, 2=close
    private float nextButtonTimer = 0.0f;
    
    private GameObject[] Reward;						// The parent of all of the reward children
    
    private GameObject[] doorsUnlocked;
    private GameObject[] doorsLocked;
    
    private bool _showing = false;
    
    // UI references
    public AudioSource openDoorsSound;
    public AudioSource spinningReelsSound;
    public AudioSource stopReelSound;
        
    public bool showing { get { return _showing; } set { _showing = value;} }
    
public oobUIShowDailyRewardspopup() {
}

    private void Awake() {
        base.Awake();
        _showing = false;
    }

	/// <summary>
	/// Finds each reward parent and each door's locked and unlocked object by full scene path.
	/// Caching counts as done only once the first reward is found, so Update keeps retrying while
	/// Reward[0] is null.
	/// </summary>
	protected override void CacheComponents() {
		if(!componentsCached) {
			Reward[0] = GameObject.Find("Popups/oobUIDailyRewardPopup/Center/Reward1");
			Reward[1] = GameObject.Find("Popups/oobUIDailyRewardPopup/Center/Reward2");
			Reward[2] = GameObject.Find("Popups/oobUIDailyRewardPopup/Center/Reward3");
			Reward[3] = GameObject.Find("Popups/oobUIDailyRewardPopup/Center/Reward4");
			Reward[4] = GameObject.Find("Popups/oobUIDailyRewardPopup/Center/Reward5");
        
			doorsUnlocked[0] = GameObject.Find("Popups/oobUIDailyRewardPopup/Center/Door1/Unlocked");
			doorsUnlocked[1] = GameObject.Find("Popups/oobUIDailyRewardPopup/Center/Door2/Unlocked");
			doorsUnlocked[2] = GameObject.Find("Popups/oobUIDailyRewardPopup/Center/Door3/Unlocked");
			doorsUnlocked[3] = GameObject.Find("Popups/oobUIDailyRewardPopup/Center/Door4/Unlocked");
			doorsUnlocked[4] = GameObject.Find("Popups/oobUIDailyRewardPopup/Center/Door5/Unlocked");
			
			doorsLocked[0] = GameObject.Find("Popups/oobUIDailyRewardPopup/Center/Door1/Locked");
			doorsLocked[1] = GameObject.Find("Popups/oobUIDailyRewardPopup/Center/Door2/Locked");
			doorsLocked[2] = GameObject.Find("Popups/oobUIDailyRewardPopup/Center/Door3/Locked");
			doorsLocked[3] = GameObject.Find("Popups/oobUIDailyRewardPopup/Center/Door4/Locked");
			doorsLocked[4] = GameObject.Find("Popups/oobUIDailyRewardPopup/Center/Door5/Locked");
			
			componentsCached = (Reward[0] != null);
		}
    }
    
    /// <summary>
    /// Puts all five reels back in phase 0 at 0.1 seconds per step. Reel i starts its total at
    /// -0.2*i, so reel 3 starts at -0.6, and GetNextActiveChild raises any negative total to zero
    /// before adding time.
    /// </summary>
    private void InitVariables() {
		nextButtonTimer = 0.0f;
		buttonState = 0;
		for (int i=0; i<5; i++) {
			spinComplete[i] = false;
			spinPhase[i] = 0;
			currentActiveChild[i] = 0;
			currentTimeStep[i]  = 0.1f;
			spinTimeCurrent[i] = 0.0f;
			spinTimeTotal[i] = (float) 0.2f * i * (-1);
		}
    }
    
    private void Start() {
		InitVariables();
	
		// CacheComponents writes into these arrays, so they must exist before it runs.
		Reward = new GameObject[5];
		doorsUnlocked = new GameObject[5];
		doorsLocked = new GameObject[5];
	
        CacheComponents();
        SetActiveDoors();
    }
    
	/// <summary>
	/// Doors below doorsToOpen keep only their unlocked object and the rest keep only their locked
	/// one. With doorsToOpen of 2, doors 0 and 1 show unlocked and doors 2 to 4 show locked.
	/// </summary>
	private void SetActiveDoors() {
		for (int i=0; i<5; i++) {
			if (i < doorsToOpen) {
				doorsLocked[i].SetActiveRecursively(false);
			} else {
				doorsUnlocked[i].SetActiveRecursively(false);
			}
		}
	}
    
    protected override void ButtonOneClicked() {
    }
    
    /// <summary>
    /// Dismisses the shown rewards, draws a new random stop per reel and closes the doors. Closing
    /// clears doorsTransitioning, so reel 0 reopens the doors once its phase time passes 1.5
    /// seconds.
    /// </summary>
    private void SpinAgain() {
    
        // play sounds
        openDoorsSound.Play();
        spinningReelsSound.Play();
        
        for (int i=0; i<doorsToOpen; i++) {
			UIPanel panel = (UIPanel) Reward[i].GetComponent<UIPanel>();
			panel.StartTransition("Dismiss Forward");					// Force the rewards off the screen
			winningChild[i] = UnityEngine.Random.Range(0, 8);		// where to stop the reward
		}
		
		isSpinning = true;
		
		InitVariables();
		TransitionGarageDoors(false);
		
		buttonState = 1;	// Allow skipping from now on
	}
    
    private void CloseDailyRewards() {
		_showing = false;
		CloseBox();
    }
    
    /// <summary>
    /// Opening the doors here sets doorsTransitioning, so GetNextActiveChild does not open them
    /// again. Button 1 stays disabled until CheckButtonState enables Skip To End.
    /// </summary>
    private void SpinFirstTime() {
        // play sounds
        openDoorsSound.Play();
        spinningReelsSound.Play(22050);
        
		isSpinning = true;
		InitVariables();
	
		TransitionGarageDoors(true);
		buttonState = 1;
			
		EnableDisableButton(1, false);
	}

	/// <summary>
	/// Maps an upgrade's asset name to a stop index by substring, so a name containing coin03 gives
	/// 2. The first matching check wins. A name that matches none is logged and gets 0, so the reel
	/// still has a stop.
	/// </summary>
	public int DecipherUpgrade(Upgrade theReward) {
		if(theReward.assetName.Contains("coin01")) {
			return 0;
		} 
		if(theReward.assetName.Contains("coin02")) {
			return 1;
		} 
		if(theReward.assetName.Contains("coin03")) {
			return 2;
		}
		if(theReward.assetName.Contains("coin04")) {
			return 3;
		}
		if(theReward.assetName.Contains("coin05")) {
			return 4;
		}
		if(theReward.assetName.Contains("coin06")) {
			return 5;
		}
		if(theReward.assetName.Contains("coin07")) {
			return 6;
		}
		if(theReward.assetName.Contains("coin08")) {
			return 7;
		}
		
		Debug.Log("DAILY REWARD ERROR! WOULD HAVE CONTINUOUSLY SPUN");	// Could also just have default be first reward
		
		string s = "Reward name is: ";
		s += theReward.name;
		Debug.Log(s);
		return 0;
	}
	
	/// <summary>
	/// This must run before the first spin because it sets doorsToOpen and winningChild. Test mode
	/// uses five random stops; otherwise each entry of data.dailyReward gives one reel, in order.
	/// </summary>
	public void DoTheSetup(PlayerProfileData data, bool test = false) {
		
		_showing = true;
		
		if (test) {
			doorsToOpen = 5;
			for (int i=0; i<doorsToOpen; i++) {
				winningChild[i] = UnityEngine.Random.Range(0, 8);		// where to stop the reward
			}
		} else {
			doorsToOpen = data.dailyReward.Count;
			for (int i=0; i<doorsToOpen; i++) {
				winningChild[i] = DecipherUpgrade(data.dailyReward[i]); // data will already be set by this point
			}
		}
		
		// The stops are already copied into winningChild, so clearing the profile's list does not
		// change the spin.
		data.ClearDailyRewards();	// remove daily rewards since it's already given the player them
		
        SetupComponents(BUTTON_CONFIG.TWO_BUTTONS, true);
        EnableDisableButton(2, false);
        SetButton1Action(SpinFirstTime);
	}
    
	/// <summary>
	/// doorsTransitioning reflects only the last door call, and GetNextActiveChild reads it to
	/// decide whether reel 0 should open the doors.
	/// </summary>
	private void TransitionGarageDoor(int index, bool open) {
	
		UIPanel unlocked = (UIPanel) doorsUnlocked[index].GetComponent<UIPanel>();
    		
    	if (open) {
			doorsTransitioning = true;
			unlocked.StartTransition("Bring In Forward");
		} else {
			doorsTransitioning = false;
			unlocked.StartTransition("Dismiss Forward");
		}
	}
	
	private void TransitionGarageDoors(bool open) {
    	for (int i=0; i<doorsToOpen; i++) {
			TransitionGarageDoor(i, open);
		}
	}
	
	/// <summary>
	/// A reel enters its slow final phase only when it is exactly four icons from its target. With
	/// a target of 6 and a current icon of 2, the difference is 4, and four 0.4-second steps then
	/// land it. A target of 1 from 5 gives -4 and wraps through 6, 7, 0 and 1.
	/// </summary>
	private bool ShouldStopSpinning(int index) {
		int dif = winningChild[index] - currentActiveChild[index];
		if ( dif == 4 || dif == -4 ) return true;
		return false;
	}
	
	/// <summary>
	/// Phases 0 and 1 end once their time passes 1.5 seconds, stepping every 0.1 and 0.2 seconds.
	/// Phase 2 steps every 0.3 seconds and brings the reward icon in. It ends only after 1.5
	/// seconds and only when ShouldStopSpinning allows it.
	/// </summary>
	private void GetNextActiveChild(int index, float timeStep) {
		
		if (spinTimeTotal[index] < 0) {
			spinTimeTotal[index] = 0.0f;
		}
		if (spinTimeCurrent[index] < 0) {
			spinTimeCurrent[index] = 0.0f;
		}
		spinTimeCurrent[index] += timeStep;
		spinTimeTotal[index] += timeStep;
		
		// This check runs before the phase switch resets the total, so it sees the same time that
		// triggers the phase change.
		if (index==0 && spinTimeTotal[index]>1.5f && !doorsTransitioning) {
			openDoorsSound.Play();
			TransitionGarageDoors(true);
		}
		
		// move to the next spin phase
		if (spinTimeTotal[index] > 1.5f) {
			switch (spinPhase[index]) {
				case 0:
					spinTimeTotal[index] = 0.0f;
					spinPhase[index]++;
					currentTimeStep[index] = 0.2f;
					break;
				case 1:
					spinTimeTotal[index] = 0.0f;
					spinPhase[index]++;
					currentTimeStep[index] = (float) 0.3f;
					TransitionRewardIcon(index,true);
					break;
				case 2:
					if (ShouldStopSpinning(index)) {
						spinTimeTotal[index] = 0.0f;
						spinPhase[index]++;			// go to last stage
						currentTimeStep[index] = (float) 0.4f;
					}
					break;
				case 3:	// do nothing!
					break;
				default:
					break;
			}
		}		
		
		// In phase 3 the reel stops advancing on its target. The spinComplete check plays the stop
		// sound only on the first frame of landing.
		if ( spinTimeCurrent[index] > currentTimeStep[index] ) {
			if (spinPhase[index] == 3 && currentActiveChild[index] == winningChild[index]) {	// final stage of total spinning, done!
				if (!spinComplete[index]) {
					stopReelSound.Play();
				}
				spinComplete[index] = true;
				return;
			}
			currentActiveChild[index]++;
			// The icon index wraps after eight, so 7 steps to 0.
			if (currentActiveChild[index] >= 8) {
				currentActiveChild[index] = 0;
			}
			spinTimeCurrent[index] = 0.0f;
		}
	}
	
	/// <summary>
	/// With doorsToOpen of zero there is no reel to wait for, and this returns true.
	/// </summary>
	private bool IsSpinDone() {
		for (int i=0; i<doorsToOpen; i++) {
			if (!spinComplete[i]) {
				return false;
			}
		}

		return true;
	}
	
	private void TransitionRewardIcon(int index, bool forward) {
		UIPanel rewardPanel = Reward[index].GetComponent<UIPanel>();
		if (forward) {
			rewardPanel.StartTransition("Bring In Forward");
		} else {
			rewardPanel.StartTransition("Dismiss Forward");
		}
	}
	
	private void TransitionRewardIcons(bool forward) {
		for (int i=0; i<doorsToOpen; i++) {
			TransitionRewardIcon(i, forward);
		}
	}
	
	/// <summary>
	/// Skip action: every reel lands at once and the button timer restarts. CheckButtonState,
	/// already in state 2, offers Close half a second later because isSpinning is now false.
	/// </summary>
	private void FinishTheSpin() {
		SkipToEnd();
		spinningReelsSound.Stop();
		audio.Stop();
		stopReelSound.Play();
		EnableDisableButton(1, false);
		
		nextButtonTimer = 0.0f;
		
		isSpinning = false;
	}
	
	// if somebody wants to skip to the end
	private void SkipToEnd() {
		for (int i=0; i<doorsToOpen; i++) {
			spinComplete[i] = true;
			currentActiveChild[i] = winningChild[i];
			TransitionRewardIcon(i,true);
			
			int j = 0;
			foreach (Transform child in Reward[i].transform) {
				if (j == currentActiveChild[i]) {
					child.gameObject.SetActiveRecursively(true);
				} else {
					child.gameObject.SetActiveRecursively(false);
				}
				j++;
			}
		}
	}

	// The button states are about pushing buttons
	// 1 means it's okay to skip to the end
	// 2 means it's okay to close
	private void CheckButtonState() {	
		// State 0 leaves the timer still; states 1 and 2 add frame time and act only after more
		// than 0.5 seconds.
		if (buttonState == 0) return;
		nextButtonTimer += Time.deltaTime;
		if (nextButtonTimer > 0.5f) {
			if (buttonState == 1) {
				SetButton1LabelFromKey("Skip To End");
				EnableDisableButton(1, true);
				SetButton1Action(FinishTheSpin);
				nextButtonTimer = 0.0f;
				buttonState = 2;
			} else if ( buttonState == 2 &&! isSpinning ) {
				SetButton1LabelFromKey("Close");
				EnableDisableButton(1, true);
				SetButton1Action(CloseDailyRewards);
			}
		}
	}
    
    private void Update() {
    
		// No other per-frame work runs until the scene objects are found.
		if (Reward[0] == null) {
			CacheComponents();
			return;
		}
		
    	CheckButtonState();
    
    	if (!isSpinning) return;
    
    	// When every reel has landed by itself, Close is offered at once without going through the
    	// skip path.
    	if (IsSpinDone()) {
			isSpinning = false;
			
			SetButton1Label("Close");
			EnableDisableButton(1, true);
			SetButton1Action(CloseDailyRewards);
			
			spinningReelsSound.Stop();
			audio.Stop();
    	} else {
			for (int i=0; i<doorsToOpen; i++) {	// for each door/spinning wheel
				GetNextActiveChild(i,Time.deltaTime);
				
				int j = 0;
				foreach (Transform child in Reward[i].transform) {
					if (j == currentActiveChild[i]) {
						child.gameObject.SetActiveRecursively(true);
					} else {
						child.gameObject.SetActiveRecursively(false);
					}
					j++;
				}
			}
    	}
    }
}
