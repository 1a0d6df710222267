/*
 * Shows race leaderboards in a panel that switches between a friends list and a global top-times
 * list. Show stores the race upgrade, brings the panel in and opens on friend times. Each tab
 * handler dismisses the other list, asks its own list for times by the current race's asset name,
 * swaps which tab button is disabled and refreshes the race title. The arrow handlers step
 * currentRaceUpgrade to the previous or next unlocked race from the PlayerProfileData object and
 * rerun whichever tab showingFriends names. Dismiss hides the panel and destroys the object once
 * the transition ends.
 */
using System.Xml.XPath;
using UnityEngine;

public class oobUILeaderboards : MonoBehaviour 
{
	private string currentRace = null;
	private Upgrade currentRaceUpgrade = null;

	public UIButton blocker;
	
	private UIPanel leaderboardPanel = null;
	public oobUILeaderboardList friendsLeaderboardList = null;
	public oobUILeaderboardList globalLeaderboardList = null;
	
	public UIButton friendsLeaderboardButton = null;
	public UIButton globalLeaderboardButton = null;
	public SpriteText raceName = null;

	/// <summary>
	/// Records the active tab so that arrow navigation reloads the same kind of list; it starts
	/// true because Show opens on friends.
	/// </summary>
	bool showingFriends = true;

	public void Awake()
	{
		leaderboardPanel = GetComponent<UIPanel>();

		// default race
		currentRace = "race_islandintro";

		// A placeholder entry object, if present as a child, is removed with DestroyImmediate, so
		// it is gone within this call rather than at the end of the frame.
		Transform dummyLocation = transform.Find("oobUILeaderboardRacerEntry");
		if (dummyLocation)
		{
			DestroyImmediate(dummyLocation.gameObject);
		}
	}

	public void Start()
	{			
	}

	private void GetLeaderboardTimes(bool friends)
	{
		if (friends)
		{
			// Depends on currentRaceUpgrade being set, which Show or an arrow handler does first.
			friendsLeaderboardList.GetFriendTimes(currentRaceUpgrade.assetName); 
		}
		else
		{
			globalLeaderboardList.GetTopTimes(currentRaceUpgrade.assetName);
		}
	}

	public void friendTimesSelected()
	{
		globalLeaderboardList.Dismiss();

		GetLeaderboardTimes(true);
		
		// The active tab's button is disabled so it can't be pressed again, while the other tab's
		// button is set back to normal.
		friendsLeaderboardButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		globalLeaderboardButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);		

		showingFriends = true;

		raceName.Text = Language.Get(currentRaceUpgrade.name);
	}

	public void topTimesSelected()
	{
		friendsLeaderboardList.Dismiss();

		GetLeaderboardTimes(false);
		
		friendsLeaderboardButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		globalLeaderboardButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);

		showingFriends = false;

		raceName.Text = Language.Get(currentRaceUpgrade.name);
	}	
	
	public void Show(Upgrade raceUpgrade)
	{
		// get rid of any old dummy location
		Transform dummyLocation = transform.Find("oobUILeaderboardRacerEntry");
		if (dummyLocation)
		{
			DestroyImmediate(dummyLocation);
		}

		if(blocker != null)
		{
			blocker.Hide(false);
		}

		if(blocker != null)
		{
			// Scales the blocker to the screen's pixel size so that it covers the whole view
			// behind the panel.
			blocker.transform.localScale = new Vector3(Screen.width, Screen.height, 1f);
		}

		currentRaceUpgrade = raceUpgrade;
		currentRace = raceUpgrade.assetName;
				
		leaderboardPanel.BringIn();

		// raceUpgrade must not be null, because friendTimesSelected reads its name straight away.
		friendTimesSelected();
	}

	private void DestroyAfterTransition(UIPanelBase panel, EZTransition trans)
	{
		Destroy(gameObject);
	}
	
	public void Dismiss()
	{
		leaderboardPanel.Dismiss();
		// The delegate runs when the dismiss transition finishes and then destroys the whole game
		// object.
		leaderboardPanel.AddTempTransitionDelegate(DestroyAfterTransition);
	}

	private void LeftArrowPressed()
	{
		GameObject profileObj = GameObject.Find("PlayerProfileData");
		if (profileObj != null)
		{
			PlayerProfileData pp = profileObj.GetComponent<PlayerProfileData>();
			if (pp)
			{
				// A null result means there is no unlocked earlier race, and then nothing changes.
				Upgrade raceUpgrade = pp.FindUnlockedPrevRace(currentRaceUpgrade.id);

				if (raceUpgrade != null)
				{
					this.currentRaceUpgrade = raceUpgrade;
					if ( this.showingFriends )
						this.friendTimesSelected();			
					else
						this.topTimesSelected();
				}
			}
		}
	}

	private void RightArrowPressed()
	{
		GameObject profileObj = GameObject.Find("PlayerProfileData");
		if (profileObj != null)
		{
			PlayerProfileData pp = profileObj.GetComponent<PlayerProfileData>();
			if (pp)
			{
				Upgrade raceUpgrade = pp.FindUnlockedNextRace(currentRaceUpgrade.id);

				if (raceUpgrade != null)
				{
					this.currentRaceUpgrade = raceUpgrade;
					if (this.showingFriends)
						this.friendTimesSelected();						
					else
						this.topTimesSelected();
				}
			}
		}
	}
}
