/*
 * Shows the single-player pre-race goal list: the race title, up to five goal lines with icons,
 * and per-goal stars and background colors that show purchased status. Load creates the one
 * instance under the root name "oobUIPreracePanel", which Start relies on because it finds the
 * goal labels by absolute path. ShowPanel runs Start itself, fills the goals and hides the race
 * HUD, and in single player it also colors the goal stars; HideUI brings the HUD back. In
 * challenge mode the goal area instead shows a best time from a leaderboard coroutine, whose
 * callback stores it in challengeBestRaceTime.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class oobUIPreracePanel : UIPanel 
{
	public static oobUIPreracePanel instance = null;

	/// <summary>
	/// Five labels cached in Start, one per goal line; index 0 also serves as the challenge
	/// best-time line.
	/// </summary>
	SpriteText[] goalLabels; 

	PlayerProfileData playerData;

	public static RaceLogic raceLogic = null;
	/// <summary>
	/// Static flag set true on Awake and ShowPanel and false on HideUI.
	/// </summary>
	public static bool showingGoals = false;

	/// <summary>
	/// Cleared when the panel is shown through show and set by the skip button handler.
	/// </summary>
	public static bool skip = false;

	public UIButton goal1Icon;
	public UIButton goal2Icon;
	public UIButton goal3Icon;
	public UIButton goal4Icon;
	public UIButton goal5Icon;

	public GameObject goalStar1;
	public GameObject goalStar2;
	public GameObject goalStar3;
	public GameObject goalStar4;
	public GameObject goalStar5;

	public ButtonScalingHelper bkgGoal1;
	public ButtonScalingHelper bkgGoal2;
	public ButtonScalingHelper bkgGoal3;
	public ButtonScalingHelper bkgGoal4;
	public ButtonScalingHelper bkgGoal5;

	LeaderboardData leaderboardData;
	float personalBestRaceTime = 0f;
	float challengeBestRaceTime = 0f;
	/// <summary>
	/// True once FillInChallengeBest has run; reset on show and hide so each showing sends one
	/// challenge request.
	/// </summary>
	bool requestRecieved = false;
	
	public static void Load( Camera camera )
	{
		// For testing, since you're likely to load first and not the real begin function
		if(instance == null)
		{
			UnityEngine.Object prefab = SystemAssets.Load("UI/UIRace/oobUIPreracePanel");
			GameObject go = Instantiate(prefab, new Vector3(0,0,0), Quaternion.identity) as GameObject;
			go.name = "oobUIPreracePanel";
			instance = go.GetComponent<oobUIPreracePanel>();
		}

		raceLogic = (GameObject.Find("Race")).GetComponent<RaceLogic>();
	}

	public void HideUI()
	{
		StartTransition("Dismiss Forward");

		requestRecieved = false;
		oobUIHUD hud = (GameObject.Find ("oobUIHUD")).GetComponent<oobUIHUD>();
		// The race HUD is not restored during a tutorial race.
		if(hud && !raceLogic.isTutorial)
		{
			hud.ShowRaceUI();
		}

		showingGoals = false;
	}

	void Awake()
	{
		showingGoals = true;
	}

	void Start()
	{
		// Returns early when m_started is set, which lets ShowPanel call Start directly before
		// Unity does.
		if (m_started)
			return;
		base.Start();
	
		goalLabels = new SpriteText[5];
		// These paths assume the panel is a root object named "oobUIPreracePanel", as Load names
		// it; each label's text is on its "control_text" child.
		goalLabels[0] = GameObject.Find("oobUIPreracePanel/Line_Goal1/Goal1Label").transform.FindChild("control_text").GetComponent<SpriteText>();
		goalLabels[1] = GameObject.Find("oobUIPreracePanel/Line_Goal2/Goal2Label").transform.FindChild("control_text").GetComponent<SpriteText>();
		goalLabels[2] = GameObject.Find("oobUIPreracePanel/Line_Goal3/Goal3Label").transform.FindChild("control_text").GetComponent<SpriteText>();
		goalLabels[3] = GameObject.Find("oobUIPreracePanel/Line_Goal4/Goal4Label").transform.FindChild("control_text").GetComponent<SpriteText>();
		goalLabels[4] = GameObject.Find("oobUIPreracePanel/Line_Goal5/Goal5Label").transform.FindChild("control_text").GetComponent<SpriteText>();

		requestRecieved = false;
	
		GameObject obj = GameObject.Find("PlayerProfileData");
		if(obj)
		{
			playerData = obj.GetComponent<PlayerProfileData>();
			// playerData and leaderboardData stay null if no PlayerProfileData object exists, and
			// ShowPanel then skips the title and stars.
			leaderboardData = playerData.leaderboardData;
		}
	}

	public void ShowPanel()
	{
		// Called here so the labels are cached even if the panel is shown before Unity's own
		// Start.
		Start();
		requestRecieved = false;
		PopulateGoals();

		StartTransition("Bring In Forward");

		oobUIHUD hud = (GameObject.Find ("oobUIHUD")).GetComponent<oobUIHUD>();
		if(hud)
		{
			hud.HideRaceUI();
		}

		SpriteText titleText = GameObject.Find("oobUIPreracePanel/Label_RaceName").GetComponent<SpriteText>();
		if(playerData != null)
		{
			List<Upgrade> raceList = playerData.GetUpgradesByAssetName(raceLogic.raceSceneName);

			int raceID =  -1;

			// Placeholder that stays if no RACE_V2 upgrade matches the scene; with several matches
			// the last one sets both the title and raceID.
			titleText.Text = "NAME";
			foreach(Upgrade up in raceList)
			{
				if(up != null && up.type == eUpgradeType.RACE_V2)
				{
					titleText.TextRaw = Language.Get(up.name);
					raceID = up.id;
				}
			}

			if(SinglePlayer.instance) //make sure the current mode is correct, too
			{
				// raceID is still -1 here when no race upgrade was found.
				TurnOnGoalStars(raceID);
			}
		}

		showingGoals = true;
	}
	void show()
	{
		print("showing pre race panel");
		ShowPanel();
		skip = false;
	}

	private void DoSkipButtonPress()
	{
		skip = true;
	}

	private void ChangeBackgroundColor(ButtonScalingHelper bsh, bool purchased)
	{
		// Channel values are given in 0 to 255 and divided by 255 for Unity's 0 to 1 range, so 118
		// becomes about 0.46. This first color marks purchased goals, and the one set below marks
		// unpurchased goals.
		Color c = new Color(118/255.0f,164/255.0f, 31.0f/255.0f); 
		if(!purchased)
		{
			c.r = 184.0f/255.0f;
			c.g = 66/255.0f;
			c.b = 31.0f/255.0f;
		}

		bsh.Color = c; 

		// The same color goes to every UIButton under the background so the whole goal line
		// matches.
		UIButton[] buttons = bsh.gameObject.GetComponentsInChildren<UIButton>();
		foreach(UIButton b in buttons)
		{
			b.Color = c;

		}
	}

	private void TurnOffAllGoalStars(GameObject go)
	{
		if(go == null)
			return;

		UIButton[] starButtons = go.GetComponentsInChildren<UIButton>();

		foreach(UIButton b in starButtons)
		{
			// Hiding and disabling each star clears the previous state before TurnOnGoalStars
			// shows the one that applies.
			b.Hide(true);
			b.enabled = false;
		}
	}

	private void TurnOnGoalStars(int raceID)
	{
		GameObject currGoalStar = null;
		ButtonScalingHelper currBackground = null;

		int raceInc = 0;

		if(playerData != null)
		{
			int id = raceID;

			// Goals are upgrades whose prerequisite is this race; only GOAL_DESTROYER ones take a
			// slot, in list order, so the first such goal uses slot 1.
			List<Upgrade> goals = playerData.GetUpgradesByPrerequisite(id);
			
			foreach(Upgrade up in goals)
			{
				if(up != null && up.type == eUpgradeType.GOAL_DESTROYER)
				{
					if(raceInc == 0)
					{
						currBackground = bkgGoal1;
						currGoalStar = goalStar1;
					}
					else if(raceInc == 1)
					{
						currBackground = bkgGoal2;
						currGoalStar = goalStar2;
					}
					else if(raceInc == 2)
					{
						currBackground = bkgGoal3;
						currGoalStar = goalStar3;
					}
					else if(raceInc == 3)
					{
						currBackground = bkgGoal4;
						currGoalStar = goalStar4;
					}
					else if(raceInc == 4)
					{
						currBackground = bkgGoal5;
						currGoalStar = goalStar5;
					}

					TurnOffAllGoalStars(currGoalStar);

					UnlockedUpgrade u = playerData.FindInUnlockedUpgrades(up);
					// A goal that is not unlocked keeps its stars hidden and its background color
					// unchanged.
					if(u != null)
					{
						Transform starTrans = null;
						if(u.IsPurchased())
						{
							ChangeBackgroundColor(currBackground, true);
							// Purchased goals show the "small_on" star, others the "small_off"
							// star.
							starTrans = currGoalStar.transform.FindChild("small_on");
						}
						else
						{
							ChangeBackgroundColor(currBackground, false);
							starTrans = currGoalStar.transform.FindChild("small_off");
						}
						UIButton starButton = starTrans.gameObject.GetComponent<UIButton>();
						starButton.Hide(false);
						starButton.enabled = true;
					}
					raceInc++;
				}
			}
		}
	}

	public void PopulateGoals()
	{
		if(SinglePlayer.instance != null)
		{
			UnlockedUpgrade[] currGoals = SinglePlayer.instance.GetCurrentRaceGoals();

			// Challenge runs, including the first one, show a single best-time line instead of the
			// goal list.
			if(SinglePlayer.instance.challengeMode || SinglePlayer.instance.firstChallengeModeRace)
			{
				goalLabels[1].Hide(true);
				goalLabels[0].Hide(false);

				// Only one request goes out per showing; the callback sets requestRecieved.
				if(!requestRecieved)
				{
					leaderboardData.ClearQueryCache();
					StartCoroutine( leaderboardData.StartRequest( LeaderboardData.LeaderboardTableType.CHALLENGE, SinglePlayer.instance.challengeConfig.challengeId, 0, 1, FillInChallengeBest) );
				}

				// The label takes challengeBestRaceTime as stored at this moment, formatted to
				// hundredths; the request's callback only updates the field.
				goalLabels[0].TextRaw = SinglePlayer.RaceTimeToString( challengeBestRaceTime, SinglePlayer.RaceTimeToStringPrecision.Hundredths );
			}
			else
			{
				int index = 0;
				// Null goals and missing labels are skipped without advancing index, so shown
				// goals fill lines from the top with no gaps.
				foreach(UnlockedUpgrade u in currGoals)
				{
					if(u == null)
						continue;

					if(goalLabels[index] == null)
						continue;

					SetGoalImage(index, u);
					goalLabels[index].Hide(false);
					goalLabels[index].TextRaw = oobUIGoalTracker.LocalizeGoalDescription (u.upgrade);
					index ++;
				}
			}
		}
	}

	private void FillInPersonalBestIphone(bool result)
	{
		Debug.Log("trying to find the users personal best");
		UnityEngine.SocialPlatforms.ILeaderboard board = GameCenterSingleton.Instance.lastLoadedLeaderboard;
		personalBestRaceTime = 0;
		if(board!= null)
		{
			Debug.Log("user personal best is : " + GameCenterSingleton.Instance.lastLoadedLeaderboard.localUserScore);
			// The long score is divided by 100 before conversion to float, so a stored 12345 gives
			// 123.
			personalBestRaceTime = GameCenterSingleton.Instance.lastLoadedLeaderboard.localUserScore.value / 100;
		}
		else
		{
			Debug.Log("DBG - CURRENT LEADERBOARD IS NULL");
		}
	}

	public void FillInPersonalBest(LeaderboardData.LeaderboardTimeList leaderboardTimeList, object data)
	{
		// Takes the first returned entry's score, or stores 0 for a null or empty result.
		if (leaderboardTimeList != null && leaderboardTimeList.times.Length > 0) {
			personalBestRaceTime = leaderboardTimeList.times[0].score;
		} else {
			personalBestRaceTime = 0;
		}
	}

	public void FillInChallengeBest(LeaderboardData.LeaderboardTimeList leaderboardTimeList, object data)
	{
		// Same rule as FillInPersonalBest, then marks the challenge request as answered.
		if (leaderboardTimeList != null && leaderboardTimeList.times.Length > 0) {
			challengeBestRaceTime = leaderboardTimeList.times[0].score;
		} else {
			challengeBestRaceTime = 0;
		}
		requestRecieved = true;
	}

	void Update()
	{
		if(requestRecieved && SinglePlayer.instance && SinglePlayer.instance.challengeMode)
		{
		}
	}

	private void SetTextColor (int index, int r, int g, int b)
	{
	}

	public void SetGoalImage(int index, UnlockedUpgrade goal)
	{
		// Icons come from the HUD's texture array, and nothing changes if that object is absent.
		GameObject texArray = GameObject.Find("oobUIHUD/IconTextureArray");
		if(texArray != null)
		{
			RaceTextureArray raceTex = texArray.GetComponent<RaceTextureArray>();

			string texAsset = null;
			int starInc = 0;
			UIButton goalButton = null;
			
			// Index 0 to 4 selects the matching goal icon button.
			if(index == 0)
				goalButton = goal1Icon;
			else if(index == 1)
				goalButton = goal2Icon;
			else if(index == 2)
				goalButton = goal3Icon;
			else if(index == 3)
				goalButton = goal4Icon;
			else if(index == 4)
				goalButton = goal5Icon;
			
			string assetName = goal.upgrade.assetName;
			
			// The goal type is read from the prefix of the upgrade's asset name; for example
			// "time=" selects the icon looked up as "NUI_Goal_Time".
			if(assetName.StartsWith("place="))
			{
				texAsset = "Finish_Position";
			}
			
			else if(assetName.StartsWith("lvl2="))
			{
				texAsset = "Weapon_Hits2";
			}
			
			else if(assetName.StartsWith("lvl3="))
			{
				texAsset = "Weapon_Hits3";
			}
			
			else if(assetName.StartsWith("time="))
			{
				texAsset = "Time";
			}
			
			else if(assetName.StartsWith("flip="))
			{
				texAsset = "Flip_Points";
			}
			
			else if(assetName.StartsWith("spin="))
			{
				texAsset = "Spin_Points";
			}
			
			else if(assetName.StartsWith("roll="))
			{
				texAsset = "Roll_Points";
			}
			
			else if(assetName.StartsWith("air="))
			{
				texAsset = "Trick_Points";
			}
			
			else if(assetName.StartsWith("shortcuts="))
			{
				texAsset = "Warps_Taken";
			}
			
			else if(assetName.StartsWith("hits="))
			{
				texAsset = "Weapon_Hits";
			}
			
			else if(assetName.StartsWith("skill="))
			{
				texAsset = "Skill_Shot";
			}
			
			else if(assetName.StartsWith("bridge="))
			{
				texAsset = "Roll_Off_Bridge";
			}
			
			if(raceTex != null)
			{
				Texture2D tex = raceTex.GetTexture("NUI_Goal_" + texAsset);
				if(tex != null)
				{
					goalButton.gameObject.GetComponent<UISpriteButton>().SetTexture(tex);
				}
			}
		}
	}
}
