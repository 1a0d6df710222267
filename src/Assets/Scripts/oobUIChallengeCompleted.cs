/*
 * Shows the player's completed challenges one at a time, each with a header and up to three
 * leaderboard rows. ShowUI stores the profile, resets the index, blanks the rows and starts a
 * leaderboard request for the current challenge as a coroutine. PopulateLeaderboard receives the
 * result later as a callback and fills the rows, names, times, rewards and profile images. The
 * next and previous handlers step through the list with wraparound and repeat the same request,
 * and HideUI dismisses the panel and clears the profile's completed challenges. Start must have
 * found the three row objects before ClearDisplay runs.
 */
using UnityEngine;

public class oobUIChallengeCompleted : MonoBehaviour 
{
	//Screen Objects
	public UIButton closeButton;
	
	//Buttons
	public UIButton nextButton;
	public UIButton prevButton;
	
	public bool showing
	{
		get ; protected set ;
	}
	
	/// <summary>
	/// Index into profileData.completedChallenges; ShowUI resets it to 0, overriding the 1 set in
	/// Awake.
	/// </summary>
	private int currentChallenge;
	private int totalNumberOfChallenges;
	
	//Header
	public SpriteText raceName;
	public SpriteText hostName;
	public SpriteText dateFinished;
	
	// host image
	public UISpriteButton hostImageFb;
	public UISpriteButton hostImageSteam;
	public UISpriteButton hostImageGameCenter;
	// player 1 image
	public UISpriteButton p1_ImageFb;
	public UISpriteButton p1_ImageSteam;
	public UISpriteButton p1_ImageGameCenter;
	// player 2 image
	public UISpriteButton p2_ImageFb;
	public UISpriteButton p2_ImageSteam;
	public UISpriteButton p2_ImageGameCenter;
	// player 3 image
	public UISpriteButton p3_ImageFb;
	public UISpriteButton p3_ImageSteam;
	public UISpriteButton p3_ImageGameCenter;	
	
	// host image
	private PlatformProfileImage hostPlayerImage;
	// player 1 image
	private PlatformProfileImage player1Image;
	// player 2 image
	private PlatformProfileImage player2Image;
	// player 3 image
	private PlatformProfileImage player3Image;
	
	//Background blocker
	public UIButton blocker;
	private GameObject playerOne;
	private GameObject playerTwo;
	private GameObject playerThree;
	
	// Currently, we support only 3 display lines, but this can be changes if we want more/fewer
	private int maxDisplayLines = 3;
	/// <summary>
	/// When set and the player is not in the visible rows, the last visible row is replaced by the
	/// player's own entry if it appears further down the list.
	/// </summary>
	public bool	alwaysShowPlayer = false;

	public LeaderboardData leaderboardData = null;

	/// <summary>
	/// Found in Start from the scene and used for leaderboard data and reward lookups, while
	/// profileData is whatever ShowUI was given.
	/// </summary>
	private PlayerProfileData ppd = null;
	//Variables
	private PlayerProfileData profileData;

	private oobUILeaderboardChallengeList challengeLeaderboardList;

	void Awake() 
	{	
		//Setup screen objects
		currentChallenge = 1;
		
		// Only closeButton gets a method name here; nextButton and prevButton get this script as
		// target, and the method they invoke is not assigned in this script.
		nextButton.scriptWithMethodToInvoke = this;
		prevButton.scriptWithMethodToInvoke = this;
		closeButton.scriptWithMethodToInvoke = this;
		closeButton.methodToInvoke = "HideUI";

		challengeLeaderboardList = GameObject.Find("oobUILeaderboardChallengeList").GetComponent<oobUILeaderboardChallengeList>();

		// Four separate PlatformProfileImage components are added to this object, one per face,
		// each bound to its three platform sprites.
		hostPlayerImage = gameObject.AddComponent<PlatformProfileImage>();
		hostPlayerImage.Init( hostImageFb, hostImageSteam, hostImageGameCenter );

		player1Image = gameObject.AddComponent<PlatformProfileImage>();
		player1Image.Init( p1_ImageFb, p1_ImageSteam, p1_ImageGameCenter );

		player2Image = gameObject.AddComponent<PlatformProfileImage>();
		player2Image.Init( p2_ImageFb, p2_ImageSteam, p2_ImageGameCenter );

		player3Image = gameObject.AddComponent<PlatformProfileImage>();
		player3Image.Init( p3_ImageFb, p3_ImageSteam, p3_ImageGameCenter );
	}
	
	void Start() {

		GameObject go = GameObject.Find( "PlayerProfileData" );
		ppd = go.GetComponent<PlayerProfileData>();

		if (ppd) {
			leaderboardData = ppd.leaderboardData;
		}

		// Found by hierarchy path, so the rows must exist under an object named
		// oobUIChallengeCompleted.
		playerOne = GameObject.Find ("oobUIChallengeCompleted/Player1");
		playerTwo = GameObject.Find ("oobUIChallengeCompleted/Player2");
		playerThree = GameObject.Find ("oobUIChallengeCompleted/Player3");
	}
	
	// hide the UI
	private void HideUI()
	{
		gameObject.GetComponent<UIPanel>().StartTransition( "Dismiss Forward" ) ;
		blocker.Hide(true);
		showing = false;
		// Clearing the list means the next ShowUI finds no challenges unless new ones are added
		// first.
		profileData.ClearCompletedChallenges();
	}

	void GetChallengeTime( string challengeId, int rewardID ) {

		// Fallback for a call made before Start has filled leaderboardData.
		if (leaderboardData == null) {
			if (ppd == null ) {
				GameObject go = GameObject.Find( "PlayerProfileData" );
				ppd = go.GetComponent<PlayerProfileData>();
			}
			leaderboardData = ppd.leaderboardData;
		}

		// Asks for maxDisplayLines entries of the challenge table starting at 0; rewardID is
		// passed through and comes back as the data argument of PopulateLeaderboard.
		StartCoroutine( leaderboardData.StartRequest( LeaderboardData.LeaderboardTableType.CHALLENGE, challengeId, 0, maxDisplayLines, new LeaderboardData.RequestCompletedDelegate(PopulateLeaderboard), rewardID ));
	}

	
	//Show public function
	public void ShowUI( PlayerProfileData data )
	{
		showing = true;
		blocker.Hide(false);
		gameObject.GetComponent<UIPanel>().StartTransition( "Bring In Forward" );
		
		profileData = data;
		totalNumberOfChallenges = GetTotalNumberOfChallenges();
		currentChallenge = 0;
		ClearDisplay();
		
		// With no completed challenges, no request is made and the rows keep their placeholders.
		if (totalNumberOfChallenges > 0) {
			GetChallengeTime( profileData.completedChallenges[currentChallenge].challengeId, profileData.completedChallenges[currentChallenge].rewardId ) ;
			FillInChallengeHeader ();
		}
		
		if (blocker != null) {
			// The blocker is scaled to the screen's pixel size so it covers the whole view behind
			// the panel.
			blocker.transform.localScale = new Vector3( (float)Screen.width, (float)Screen.height, 1.0f ) ;
		}
	}
	
	//----------------------------
	private void LoadNextChallenge()
	{
		ClearDisplay();
		
		// Wraps forward, e.g. with 3 challenges, index 2 goes back to 0.
		if (currentChallenge < totalNumberOfChallenges - 1)	
		{
			currentChallenge++;	
		}
		else
		{
			currentChallenge = 0;
		}

		GetChallengeTime( profileData.completedChallenges[currentChallenge].challengeId, profileData.completedChallenges[currentChallenge].rewardId ) ;
		FillInChallengeHeader ();
	}
	
	//---
	private void LoadPrevChallenge()
	{
		ClearDisplay();
		if (currentChallenge > 0)
		{
			currentChallenge--;
		}
		else
		{
			// Wraps backward, e.g. with 3 challenges, index 0 goes to 2.
			currentChallenge = totalNumberOfChallenges - 1;
		}
		GetChallengeTime( profileData.completedChallenges[currentChallenge].challengeId, profileData.completedChallenges[currentChallenge].rewardId) ;
		FillInChallengeHeader ();
	}

	//---
	public void SetFacebookUserId( string facebookUserId, PlatformProfileImage image ) {
		image.Load( facebookUserId, FacebookProfileImage.CachePolicy.CacheTemporary ) ;
	}

	public void SetFacebookUserId( string facebookUserId ) {
		hostPlayerImage.Load( facebookUserId, FacebookProfileImage.CachePolicy.CacheTemporary ) ;
	}
	
	private void FillInChallengeHeader()
	{
		ChallengeData thisChallenge = profileData.completedChallenges[currentChallenge];

		// The race name shown is the localized name of the first upgrade matching the challenge's
		// race asset name.
		raceName.TextRaw = Language.Get(profileData.GetUpgradesByAssetName(thisChallenge.raceName)[0].name);
		 
		// The host line is the same in both branches; only the date is left empty when no
		// formatted time exists.
		if (thisChallenge.niceTime != null) {
			hostName.TextRaw = Language.Get("Host") + thisChallenge.userName;
			dateFinished.TextRaw = Language.Get("Date Finished") + thisChallenge.niceTime;
		} else {
			hostName.TextRaw = Language.Get("Host") + thisChallenge.userName;
			dateFinished.Text = string.Empty;
		}
		SetFacebookUserId( thisChallenge.userId ) ;
	}

	private void UpdateChallengeNumberText(){
	}
	
	//----------------------------
	void Update ()
	{
		
	} 
	
	//count of the completed challenges
	//----------------------------
	private int GetTotalNumberOfChallenges()
	{
		return profileData.completedChallenges.Count;
	}

	//guarantees that the screen is blacked out
	//regardless of changes in color;
	//----------------------------
	void LateUpdate() 
	{
		// Runs after every Update so the blocker colour is reapplied each frame.
		oobUIPopup.OverrideBlockerColorNoFade( blocker ) ;
	}
	
	public void ClearDisplay() {

		// Resets each row to placeholders, e.g. row 0 reads "1. -------", time "00:00:00" and
		// reward "0".
		for (int j = 0; j < maxDisplayLines; j++) {
			GameObject row = null;
			if ( j==0 ) {
				row = playerOne;
			} else if ( j==1 ) {
				row = playerTwo;
			} else if ( j==2 ) {
				row = playerThree;
			}
			// Labels are optional; a row missing one of these children just skips it.
			Transform playerName = row.transform.FindChild("Label_PlayerName") ;
			Transform reward = row.transform.FindChild("Label_RewardAmount") ;
			Transform time = row.transform.FindChild("Label_Time") ;
			if (playerName) {
				SpriteText scoreTextSprite = playerName.GetComponent<SpriteText>() ;
				scoreTextSprite.TextRaw = (j+1) + ". -------";
			}
			if (time) {
				SpriteText scoreTextSprite = time.GetComponent<SpriteText>() ;
				scoreTextSprite.TextRaw = "00:00:00";
			}
			if (reward) {
				SpriteText scoreTextSprite = reward.GetComponent<SpriteText>() ;
				scoreTextSprite.TextRaw = "0";
			}
		}
	}
	
	/// <summary>
	/// Callback for the request from GetChallengeTime; data is the reward id passed there, boxed as
	/// an int.
	/// </summary>
	private void PopulateLeaderboard( LeaderboardData.LeaderboardTimeList leaderboardTimeList, object data ) {
		ClearDisplay() ;

		// A null or empty result leaves the placeholders from ClearDisplay.
		if ( leaderboardTimeList!=null && leaderboardTimeList.times.Length > 0 ) {

			// For example, 5 returned times with maxDisplayLines 3 fill only 3 rows.
			int displayCount = leaderboardTimeList.times.Length ;
			
			if (displayCount > maxDisplayLines) {
				displayCount = maxDisplayLines ;
			}
			
			bool playerIsInList = false ;
			
			for ( int i=0; i<displayCount; i++ ) {
				LeaderboardData.LeaderboardTime leaderboardTime = leaderboardTimeList.times[i] ;
				if (leaderboardData.BelongsToPlayer( leaderboardTime )) {
					playerIsInList = true;
				} else if (this.alwaysShowPlayer && !playerIsInList && i==displayCount-1) {
					// in the particular case that the player is absent from the top somethings, we want to display his score
					// so we'll look for it in the rest of the list, it might not be there, but then we just won't
					// display anything...
					
					for ( int j=i; j< leaderboardTimeList.times.Length; j++ ) {
						if (leaderboardData.BelongsToPlayer( leaderboardTimeList.times[j] )) {
							leaderboardTime = leaderboardTimeList.times[j] ;
							break ;
						}
					} // end-for all subsequent entries
				} // end-else
				

				if (i < leaderboardTimeList.times.Length) {
					GameObject row = null;
					if ( i==0 ) {
						// Each row's profile image is loaded from the user id of the entry at that
						// row's index.
						SetFacebookUserId( leaderboardTimeList.times[0].userId, player1Image );
						row = playerOne;
					} else if ( i==1 ) {
						SetFacebookUserId( leaderboardTimeList.times[1].userId, player2Image );
						row = playerTwo;
					} else if ( i==2 ) {
						SetFacebookUserId( leaderboardTimeList.times[2].userId, player3Image );
						row = playerThree;
					}
					Transform playerName = row.transform.FindChild("Label_PlayerName") ;
					Transform reward = row.transform.FindChild("Label_RewardAmount") ;
					Transform time = row.transform.FindChild("Label_Time") ;
					if (playerName) {
						SpriteText scoreTextSprite = playerName.GetComponent<SpriteText>() ;
						// The number shown is the row position i+1, not the entry's rank field.
						scoreTextSprite.TextRaw = (i+1) + ". " + leaderboardTime.name ;
					}
					if (time) {
						SpriteText scoreTextSprite = time.GetComponent<SpriteText>() ;
						scoreTextSprite.TextRaw = SinglePlayer.RaceTimeToString( leaderboardTime.score, SinglePlayer.RaceTimeToStringPrecision.Hundredths, false ) ;
					}
					if (reward) {
						SpriteText scoreTextSprite = reward.GetComponent<SpriteText>() ;
						// The reward id is the base id plus the row index, e.g. a base of 40 gives
						// 40, 41 and 42 for rows 1 to 3.
						SetRewardForEntry( scoreTextSprite, (int)data+i, leaderboardTime.rank );
					}
				} else {
					if (i == 0) {
						player1Image.Hide();
					} else if (i == 1) {
						player2Image.Hide();
					} else if (i == 2) {
						player3Image.Hide();
					}
				}

			} // end-for all display lines

		} // end-non-null results

	} // end PopulateLeaderboard

	private void SetRewardForEntry( SpriteText rewardAmount, int rewardId, int rank)
	{
		// Ranks above 3 and negative reward ids show 0 without looking up an upgrade.
		if ( rank > 3 || rewardId < 0 ) {
			rewardAmount.TextRaw = "0" ;
			return ;
		}

		Upgrade rewardForId = ppd.GetUpgrade( rewardId ) ;
		bool rewardFound = false ;

		// The reward shown is the upgrade's purchase cost; a cost of 0 or less shows 0.
		if (rewardForId.purchaseCost > 0) {
			rewardAmount.TextRaw = rewardForId.purchaseCost.ToString() ;
			rewardFound = true;
		} else {	// this will be true if the challenge is completed but no reward is collected, yet.
			rewardAmount.TextRaw = "0" ;
		}
	}
}
