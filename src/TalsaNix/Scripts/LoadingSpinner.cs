/*
 * Shows a full-screen loading overlay with a spinner, a progress bar, a rotating tip and an
 * animated title, and hides it again. Show records how much SystemAssets has left to load as a
 * baseline, and each Update while showing turns the current remaining amount into a percentage of
 * that baseline. Tips are gathered once in Awake and redrawn every ten seconds unless a one-off
 * special message pins the tip. The static ShowIfLoaded and HideIfLoaded helpers reach the
 * instance through a scene object named "LoadingSpinner".
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class shows the spinner when loading stuff, and hides it when done.
/// Works by taking a ratio of the amount loaded from the last time SystemAssets knew how much was left to load, it works decently.
/// </summary>
public class LoadingSpinner : UIPanel
{
	/// <summary>
	/// Language key for a tip to show on the next Show instead of a random one; it is cleared once
	/// used, so it applies to a single showing.
	/// </summary>
	public static string specialMessage;
	
	const float LOADINGTIP_SWITCH_TIMER = 10.0f;
	const int MAX_TIPS = 28;
	
	public bool showOnStart = false;
	float animationTimer = .2f;

	private UIPanel spinner; //The spinner is just a panel now
	private UIProgressBar loadingProgressBar;  // Progress bar to represent percentage loaded of all assets currently requested for loading

	/// <summary>
	/// Baseline for the progress ratio; it only grows, so assets queued after Show extend the bar
	/// rather than push it below zero.
	/// </summary>
	float initialAssetsAmountRemaining;
	float percentageLoaded;

	private UIButton blocker; // Used to block all inputs until the loading spinner is gone
	private SpriteText loadingTipText;
	private SpriteText loadingTipTitle;
	protected bool disableTipSwitch = false;
	private float loadingTipSwitchCounter;
	private int lastLoadingTipNumber = 0;
	private bool showLoadingTip = false;
	private List<string> loadingTips;
	int numDotsShown = 0;
	string originalTitle = "";

    public bool showing { get; protected set; }

	public static void ShowIfLoaded()
	{
		// GameObject.Find only returns active objects, so nothing happens if the spinner object is
		// absent or inactive.
		GameObject loadingSpinner = GameObject.Find("LoadingSpinner");
        if( loadingSpinner )
		    loadingSpinner.GetComponent<LoadingSpinner>().Show();
  	}
	
	public static void HideIfLoaded()
	{
		GameObject loadingSpinner = GameObject.Find("LoadingSpinner");
        if( loadingSpinner )
		    loadingSpinner.GetComponent<LoadingSpinner>().Hide();
	}
	
	public static void Create()
	{
	}
	
	public void Awake()
	{
		// Every child is optional; a missing child leaves its field null and the matching feature
		// is skipped later.
		Transform spinnerObject = transform.FindChild("Spinner");
		if(spinnerObject != null)
        {
			spinner = spinnerObject.GetComponent<UIPanel>();
        }

		spinnerObject = transform.FindChild("LoadingBar");
		if(spinnerObject != null)
		{
            GameObject loadingBar = spinnerObject.gameObject;
            loadingProgressBar = loadingBar.GetComponent<UIProgressBar>();
		}
		
		spinnerObject = transform.FindChild("LoadingTip");
		if(spinnerObject != null)
		{
            GameObject loadingTip = spinnerObject.gameObject;
            loadingTipText = loadingTip.GetComponent<SpriteText>();
            loadingTipText.removeUnsupportedCharacters = true;
            showLoadingTip = true;
		}

		spinnerObject = transform.FindChild("Loading");
		if(spinnerObject != null)
		{
			loadingTipTitle = spinnerObject.GetComponent<SpriteText>();
			originalTitle = loadingTipTitle.Text;
		}
		
		spinnerObject = transform.FindChild("blocker");
		if(spinnerObject != null)
		{
			blocker = spinnerObject.GetComponent<UIButton>();
		}

        loadingTips = new List<string>();
        // Only the first matching flag picks the tip set, checked in the order tickets, steam,
        // mobile, then the general set.
        if (PlayerProfileData.requireTickets) {
            Language.LoopThroughStringKeys( "loadingTips", "_tickets", ref loadingTips );
        } else if (PlayerProfileData.steam) {
            Language.LoopThroughStringKeys("loadingTips", "_steam", ref loadingTips);
        }
        else if( PlayerProfileData.mobile ) {
            Language.LoopThroughStringKeys( "loadingTips", "_mobile", ref loadingTips );
        }
        else {
            Language.LoopThroughStringKeys( "loadingTips", "_all", ref loadingTips );
        }
	}
	
	public void Start()
	{
		if(showOnStart)
			Show();
	}
	
	public void Show(bool showTip = true)
	{
		// Returning early keeps a second Show from resetting the progress baseline and the tip
		// mid-load.
		if( showing )
			return;
		
		if( spinner != null )
			spinner.BringIn();

        if (blocker != null)
            blocker.Hide(false);

		BringIn();

		initialAssetsAmountRemaining = SystemAssets.GetAmountToRemainingToLoad();
		percentageLoaded = 0;
		// Set before SetRandomLoadingTip, so passing false clears the tip text instead of choosing
		// one.
		showLoadingTip = showTip;
		if(specialMessage != null)
		{
			loadingTipText.TextRaw = Language.Get(specialMessage);
			// Leave this one on without changing it.
			disableTipSwitch = true;
			specialMessage = null;
		}
		else
		{
			SetRandomLoadingTip();
			// Let it cycle through all tips.
			disableTipSwitch = false;
		}

        showing = true;

        // Set this blocker really big so it blocks everything
        if (blocker != null)
        {
            // Scaling by the screen size in pixels makes the blocker cover every input for as long
            // as the spinner is up.
            blocker.transform.localScale = new Vector3(Screen.width, Screen.height, 1);
        }
    }
	
	private void Update() {
        if (showing) {
            float amountToLoad = SystemAssets.GetAmountToRemainingToLoad();
            if( amountToLoad > initialAssetsAmountRemaining )
                initialAssetsAmountRemaining = amountToLoad;
			
			if( initialAssetsAmountRemaining > 0 )
				percentageLoaded = 100.0f - ( 100*(amountToLoad/((float)initialAssetsAmountRemaining)));
			else
				percentageLoaded = 0;
			
			if(loadingProgressBar != null) {
				loadingProgressBar.Value = percentageLoaded * .01f;
			}
			
			if(!disableTipSwitch)
			{
				// The counter runs on unscaled frame deltas and is not reset by Show, so the first
				// switch after showing can come early.
				if(loadingTipSwitchCounter > LOADINGTIP_SWITCH_TIMER)
				{
					SetRandomLoadingTip();
					loadingTipSwitchCounter = 0;
				}
				else
				{
					loadingTipSwitchCounter += Time.deltaTime;
				}
			}

			UpdateWaitingMessage();
        }
    }

	void UpdateWaitingMessage()
	{
		animationTimer -= Time.deltaTime;
		// Every 0.2 s the dot count steps 1, 2, 3, 4, 0, so the title cycles through zero to four
		// trailing dots once per second.
		if(animationTimer <= 0)
		{
			animationTimer = .2f;
			numDotsShown++;
			if(numDotsShown > 4)
			{
				numDotsShown = 0;
			}

			string updatedMessage = originalTitle;
			for(int i = 0; i < numDotsShown; i++)
			{
				updatedMessage += '.';
			}

			loadingTipTitle.TextRaw = updatedMessage;
		}
	}

    public void Hide()
    {
        showing = false;
		if( spinner != null )
			spinner.Dismiss();
        if (blocker != null)
            blocker.Hide(true);

		Dismiss();
    }
	
	void SetRandomLoadingTip()
	{
		if(loadingTipText == null)
			return;
	
		if(showLoadingTip == false)
		{
			loadingTipText.Text = string.Empty;
			return;
		}
		
		int randomIndex = UnityEngine.Random.Range(0, loadingTips.Count);
		// Bumping a repeat to the next index and wrapping avoids showing the same tip twice in a
		// row; with 28 tips, a repeat of 27 becomes 0.
		if(randomIndex == lastLoadingTipNumber)
		{
			randomIndex++;
			if(randomIndex >= loadingTips.Count)
				randomIndex = 0;
		}
		
		string randomTip = loadingTips[randomIndex];
		lastLoadingTipNumber = randomIndex;
		
		// Set the message.
		loadingTipText.Text = randomTip;
	}
	
	void LateUpdate()
	{
		if ( blocker != null ) {
			// Runs after every Update, so the blocker colour is reapplied each frame.
			oobUIPopup.OverrideBlockerColor( blocker );
		}
	}
}
