/*
 * Runs a single-player race session as one persistent Unity object. Static fields hold the chosen
 * race and up to five goal ids, and the instance resolves these against the player profile. Static
 * start methods set those ids, create the instance if needed, check the paywall and load the race
 * scene. After a race, each goal's encoded condition is judged against the results, follow-on
 * races are unlocked when the first two goals are purchased or the race is a tutorial, and the
 * outcome is reported to the server. Challenge races skip goal judging and report under a
 * challenge id or post a new challenge. Helpers walk the prerequisite tree to find the next race,
 * series or tutorial, and format places and times for display.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class SinglePlayer : MonoBehaviour
{
    public enum RaceTimeToStringPrecision { Seconds, Hundredths };
    
    /// <summary>
    /// Set only by CreateIfRunningSinglePlayer and cleared only by Destroy, so at most one instance
    /// is tracked at a time.
    /// </summary>
    public static SinglePlayer instance { get; private set; }
	/// <summary>
	/// Kept static so they can be set before the instance exists: Awake reads them when the object
	/// is created. A goal id below zero means that slot has no goal.
	/// </summary>
	public static int currentRaceId = 0;
    public static int[] currentRaceGoalId = new int[5];
    /// <summary>
    /// CreateIfRunningSinglePlayer does nothing while this is false;
    /// StartSinglePlayerRaceByRaceInfo sets it before creating the instance.
    /// </summary>
    public static bool singlePlayerMode = false;

    private PlayerProfileData playerProfileData;
    /// <summary>
    /// goals and goalsUnlocked are parallel arrays of five slots. They are allocated only in Awake
    /// when a PlayerProfileData object is found, and SetUpRaceGoals refills them in place.
    /// </summary>
    private Upgrade race;
    private Upgrade[] goals;
    private UnlockedUpgrade[] goalsUnlocked;

    /// <summary>
    /// Set by SetUpChallengeGoals and cleared by SetUpRaceGoals. When either flag is set,
    /// RaceFinished takes the challenge path and judges no goals.
    /// </summary>
    public bool challengeMode = false;
    public bool firstChallengeModeRace = false;
	public ChallengeConfig challengeConfig;

    /// <summary>
    /// Holds goals that went from not purchased to purchased during the current race. Its count is
    /// sent to the server, and RestartRace empties it.
    /// </summary>
    private List<UnlockedUpgrade> goalsCompletedThisRace;
    /// <summary>
    /// Filled by RaceFinished with race-type upgrades it unlocked, for the results screen to read
    /// through GetRacesUnlockedThisRace.
    /// </summary>
    private List<UnlockedUpgrade> racesUnlockedThisRace;
	
	private oobUIPopup popupBox;
	
	/// <summary>
	/// Reset to false in Awake; nothing else in this class sets it.
	/// </summary>
	public bool hasNewPersonalBestTimes=false;

    // Get a list of the goals for the current race.
    public UnlockedUpgrade[] GetCurrentRaceGoals() { return goalsUnlocked; }
    /// <summary>
    /// True only for goals that CompleteGoal recorded since the last Awake or RestartRace.
    /// </summary>
    public bool IsJustCompleted(UnlockedUpgrade goal) { return goalsCompletedThisRace.Contains(goal); }
    public List<UnlockedUpgrade> GetRacesUnlockedThisRace() { return racesUnlockedThisRace; }
	public string GetRaceName() { return race.name; }
	public string GetRaceAssetName() { return race.assetName; }
 
    public static void CreateIfRunningSinglePlayer()
    {
        if (singlePlayerMode && instance == null)
        {
            GameObject spobj = new GameObject("SinglePlayer");
            instance = spobj.AddComponent<SinglePlayer>();
        }
    }
 
    /// <summary>
    /// The instance field is cleared before the object is destroyed, so a following
    /// CreateIfRunningSinglePlayer call builds a fresh instance rather than reusing the dying one.
    /// </summary>
    public static void Destroy()
    {
        if (instance != null)
        {
            GameObject spobj = instance.gameObject;
            instance = null;
            DestroyObject(spobj);
        }
    }
 
    void Awake()
    {
        gameObject.AddComponent<DontDestroyOnLoad>();
 
        // The profile is found by object name. If it is absent, race, goals and goalsUnlocked all
        // stay null.
        GameObject profile = GameObject.Find("PlayerProfileData");
        if (profile != null)
        {
            playerProfileData = profile.GetComponent<PlayerProfileData>();
            race = playerProfileData.GetUpgrade(currentRaceId);
            goals = new Upgrade[5];
            goalsUnlocked = new UnlockedUpgrade[5];
			for (int i = 0; i < 5; i ++)
				{
                    // Example: with currentRaceGoalId {12, -1, -1, -1, -1}, slot 0 gets
                    // GetUpgrade(12) and slots 1 to 4 stay null.
                    goals[i] = currentRaceGoalId[i] >= 0 ? playerProfileData.GetUpgrade(currentRaceGoalId[i]) : null;
					// This holds the player's unlocked record for the goal, which can be null.
					// RaceFinished skips null slots.
					goalsUnlocked[i] = goals[i] != null ? playerProfileData.FindInUnlockedUpgrades(goals[i]) : null;
				}
        }
		
			hasNewPersonalBestTimes = false;
        goalsCompletedThisRace = new List<UnlockedUpgrade>();
        racesUnlockedThisRace = new List<UnlockedUpgrade>();
    }
 
    /// <summary>
    /// Only the per-race lists are cleared; goals already marked purchased stay purchased.
    /// </summary>
    public void RestartRace()
    {
        goalsCompletedThisRace.Clear();
        racesUnlockedThisRace.Clear();
    }

    public void RaceStarted(bool isRestart = false)
    {
        string vehicleString = (race == null) ? "noname" : race.assetName;
        // The challenge id sent is null for a normal race, empty for a first challenge race, and
        // the config's id for a running challenge.
        string challengeIdString = null;
        if (firstChallengeModeRace)
        {
            challengeIdString = string.Empty;
        }
        else if (challengeMode && challengeConfig != null)
        {
            challengeIdString = challengeConfig.challengeId;
        }

        playerProfileData.RaceStartedSendToServer(vehicleString, currentRaceGoalId, -1, null,
            new PlayerProfileData.RaceStartedDelegate(RaceStartedDelegate),isRestart,challengeIdString,null,1);
    }

    private void RaceStartedDelegate(RaceStartData startData)
    {
		if (PlayerProfileData.requireTickets)
		{
		}
    }

	/// <summary>
	/// Closes the popup if one is open, then returns to the garage.
	/// </summary>
	private void TicketMismatchDialogOk()
	{
		if (popupBox) {popupBox.CloseBox();popupBox=null;}
		LevelLoader.BackToGarage();
	}

    public void RaceFinished(RaceResults results)
    {
        // Challenge races return early, so no goals are judged and no races are unlocked.
        if (challengeMode ||firstChallengeModeRace)
        {
            if (challengeConfig != null)
            {
                // If the config has an id, the result is reported against that challenge with
                // DoRaceOverChallengeList as the callback. A null id posts the result as a new
                // challenge instead.
                if (challengeConfig.challengeId != null)
                {
                    playerProfileData.RaceFinishedSendToServer(results, null, challengeConfig.challengeId, null,
                        new NetworkManager.RaceFinishedDelegate(playerProfileData.DoRaceOverChallengeList),1,0);
                }
                else
                {
                    playerProfileData.PostNewChallengeToServer(results, null);
                }
            }
            else
            {
                // With no config at all, the result is reported with an empty challenge id.
                playerProfileData.RaceFinishedSendToServer(results, null, string.Empty, null, null, 1, 0);
            }
            return;
        }

        // Each goal's asset name encodes "prefix=threshold". The prefix picks a stat from the
        // results, and the text after it is parsed as the threshold.
        foreach (UnlockedUpgrade goal in goalsUnlocked)
        {
            if (goal == null) continue;
            Upgrade goalUpgrade = goal.upgrade;
            string code = goalUpgrade.assetName;
            // Example: "place=3" completes for positions 1, 2 or 3. Position 0 never completes
            // because of the greater-than-zero check.
            if (code.StartsWith("place="))
            {
                // Substring(6) drops "place=". Convert.ToInt32 throws a FormatException if the
                // rest is not a number.
                int maxPlace = System.Convert.ToInt32(code.Substring(6));
                if (results.position <= maxPlace && results.position > 0)
                {
                    CompleteGoal(goal);
                }
            }
            else if (code.StartsWith("time="))
            {
                // Parsed with the invariant culture, so "time=65.5" reads as 65.5 in the units of
                // results.time. A time of zero or less never completes.
                float maxTime = System.Convert.ToSingle(code.Substring(5), System.Globalization.CultureInfo.InvariantCulture);
                if (results.time <= maxTime && results.time > 0)
                {
                    CompleteGoal(goal);
                }
            }
            else if (code.StartsWith("flip="))
            {
                // Flip, spin, roll, air, shortcut, hit, skill and bridge goals are all minimums:
                // the stat must reach or pass the threshold.
                int minFlips = System.Convert.ToInt32(code.Substring(5));
                if (results.flipPoints >= minFlips)
                {
                    CompleteGoal(goal);
                }
            }
            else if (code.StartsWith("spin="))
            {
                int minSpins = System.Convert.ToInt32(code.Substring(5));
                if (results.spinPoints >= minSpins)
                {
                    CompleteGoal(goal);
                }
            }
            else if (code.StartsWith("roll="))
            {
                int minRolls = System.Convert.ToInt32(code.Substring(5));
                if (results.rollPoints >= minRolls)
                {
                    CompleteGoal(goal);
                }
            }
            else if (code.StartsWith("air="))
            {
                int minAir = System.Convert.ToInt32(code.Substring(4));
                if (results.airPoints >= minAir)
                {
                    CompleteGoal(goal);
                }
            }
            else if (code.StartsWith("shortcuts="))
            {
                int minShortcuts = System.Convert.ToInt32(code.Substring(10));
                if (results.shortcutsTaken >= minShortcuts)
                {
                    CompleteGoal(goal);
                }
            }
            else if (code.StartsWith("hits="))
            {
                int minHits = System.Convert.ToInt32(code.Substring(5));
                if (results.opponentsHitWithWeapons >= minHits)
                {
                    CompleteGoal(goal);
                }
            }
            else if (code.StartsWith("lvl2="))
            {
                int minHits = System.Convert.ToInt32(code.Substring(5));
                if (results.opponentsHitWithLvl2Weapons >= minHits)
                {
                    CompleteGoal(goal);
                }
            }
            else if (code.StartsWith("lvl3="))
            {
                int minHits = System.Convert.ToInt32(code.Substring(5));
                if (results.opponentsHitWithLvl3Weapons >= minHits)
                {
                    CompleteGoal(goal);
                }
            }
            else if (code.StartsWith("skill="))
            {
                int minSkill = System.Convert.ToInt32(code.Substring(6));
                if (results.skillShotsTaken >= minSkill)
                {
                    CompleteGoal(goal);
                }
            }
            else if (code.StartsWith("bridge="))
            {
                int minBridge = System.Convert.ToInt32(code.Substring(7));
                // The bridge goal is measured with results.specialPoints.
                if (results.specialPoints >= minBridge)
                {
                    CompleteGoal(goal);
                }
            }
        }
        // The && operators bind tighter than ||. Races unlock when goal slots 0 and 1 both exist
        // and are purchased, whether just now or earlier, or whenever the race is a tutorial.
        if (goalsUnlocked.Length >= 2 && goalsUnlocked[0] != null && goalsUnlocked[0].isPurchased && goalsUnlocked[1] != null && goalsUnlocked[1].isPurchased ||
            results.IsTutorial())
        {            
            // Every upgrade whose prerequisite is this race is unlocked, but only non-null results
            // of type RACE are listed for display.
            List<Upgrade> nextRaces = playerProfileData.GetUpgradesByPrerequisite(race.id);                        
            foreach (Upgrade raceUpgrade in nextRaces)
            {     
                UnlockedUpgrade unlocked = playerProfileData.AddUnlockUpgrade(raceUpgrade, true);
                if (unlocked != null && raceUpgrade.type == eUpgradeType.RACE)
                {
                    racesUnlockedThisRace.Add(unlocked);
                }
            }            
        }
        // A tutorial marks its own race record as purchased.
        if (results.IsTutorial())
        {
            UnlockedUpgrade current_race_unlocked = playerProfileData.FindInUnlockedUpgrades(race);
            current_race_unlocked.isPurchased = true;
        }
        // Sends the goal ids and the number of goals newly completed this race.
        playerProfileData.RaceFinishedSendToServer(results, currentRaceGoalId, null, null, null, 1, goalsCompletedThisRace.Count);
    }
 
    /// <summary>
    /// Goals that were already purchased are not re-added, so repeat completions do not raise the
    /// count that RaceFinished reports.
    /// </summary>
    private void CompleteGoal(UnlockedUpgrade unlocked)
    {
        if (!unlocked.isPurchased)
        {
            unlocked.isPurchased = true;
            goalsCompletedThisRace.Add(unlocked);
        }
    }
 
    /// <summary>
    /// Does nothing in challenge mode.
    /// </summary>
    public void PostNewChallenge(RaceResults results)
    {
        if (challengeMode) return;
        playerProfileData.PostNewChallengeToServer(results, null);
    }
 
    /// <summary>
    /// Returns what the player achieved in the stat behind the goal's prefix, using the same
    /// prefixes as RaceFinished. For example, "time=" gives the race time as mm:ss.hh. An
    /// unrecognised prefix returns "Unknown Goal".
    /// </summary>
    public string GenerateGoalAttemptText(Upgrade goal, RaceResults results)
    {  
        string code = goal.assetName;
        if (code.StartsWith("place="))
        {
            return SinglePlayer.RacePositionToString(results.position);
        }
        else if (code.StartsWith("time="))
        {
            return SinglePlayer.RaceTimeToString(results.time, RaceTimeToStringPrecision.Hundredths, false);
        }
        else if (code.StartsWith("flip="))
        {
            return results.flipPoints.ToString();
        }
        else if (code.StartsWith("spin="))
        {
            return results.spinPoints.ToString();
        }
        else if (code.StartsWith("roll="))
        {
            return results.rollPoints.ToString();
        }
        else if (code.StartsWith("air="))
        {
            return results.airPoints.ToString();
        }
        else if (code.StartsWith("shortcuts="))
        {
            return results.shortcutsTaken.ToString();
        }
        else if (code.StartsWith("hits="))
        {
            return results.opponentsHitWithWeapons.ToString();
        }
        else if (code.StartsWith("lvl2="))
        {
            return results.opponentsHitWithLvl2Weapons.ToString();
        }
        else if (code.StartsWith("lvl3="))
        {
            return results.opponentsHitWithLvl3Weapons.ToString();
        }
        else if (code.StartsWith("skill="))
        {
            return results.skillShotsTaken.ToString();
        }
        else if (code.StartsWith("bridge="))
        {
            return results.specialPoints.ToString();
        }
        return "Unknown Goal";
    }
 
    /// <summary>
    /// Writes the static ids and re-resolves the race and goals. It relies on the arrays allocated
    /// in Awake, and it clears all challenge state.
    /// </summary>
    public void SetUpRaceGoals(int raceId, int goal1Id = -1, int goal2Id = -1, int goal3Id = -1, int goal4Id = -1, int goal5Id = -1)
    {
        currentRaceId = raceId;
        currentRaceGoalId[0] = goal1Id;
        currentRaceGoalId[1] = goal2Id;
        currentRaceGoalId[2] = goal3Id;
        currentRaceGoalId[3] = goal4Id;
        currentRaceGoalId[4] = goal5Id;
        race = playerProfileData.GetUpgrade(currentRaceId);
        for (int i = 0; i < 5; i++)
        {
            goals[i] = currentRaceGoalId[i] >= 0 ? playerProfileData.GetUpgrade(currentRaceGoalId[i]) : null;
            goalsUnlocked[i] = goals[i] != null ? playerProfileData.FindInUnlockedUpgrades(goals[i]) : null;
        }

        challengeMode = false;
        firstChallengeModeRace = false;
        challengeConfig = null;
    }

    public void SetUpChallengeGoals(oobUIChallengeRaceInfo challengeRaceInfo)
    {
        // Called first because it clears the challenge flags; they are set again afterwards.
        SetUpRaceGoals(challengeRaceInfo.GetRaceUpgradeId(), -1, -1, -1, -1, -1);
        challengeMode = true;
        challengeConfig = new ChallengeConfig(challengeRaceInfo.challengeId, challengeRaceInfo.vehicle.assetName, challengeRaceInfo.vehicleCustomize,
            challengeRaceInfo.vehicleUpgrades, challengeRaceInfo.vehicleUseCount);
    }
 
    //no redundancy, only need to search seasonal races
    public Upgrade FindUnlockedNextRaceInSeries(int currentRaceId)
    {
        // A race's series is its prerequisite upgrade.
        Upgrade currentRace = playerProfileData.GetUpgrade(currentRaceId);
        Upgrade currentSeries = playerProfileData.GetUpgrade(currentRace.prerequisiteId);
        return FindUnlockedNextRaceInSeries(currentSeries);
    }
 
    //no redundancy, only need to search seasonal races
    public Upgrade FindUnlockedNextRaceInSeries(Upgrade currentSeries)
    { 
        // Reads the current race from the static field. It walks the series' RACE_V2 children in
        // list order and returns the first one after the current race. If the current race is last
        // or absent, it returns the first RACE_V2 child. Example: with children A, B, C and
        // current B, it returns C; with current C, it returns A. Unlock state is not checked here.
        Upgrade currentRace = playerProfileData.GetUpgrade(currentRaceId);
        Upgrade soonestLockedRace = null;
        bool foundCurrent = false;        
        List<Upgrade> nextRaces = playerProfileData.GetUpgradesByPrerequisite(currentSeries.id);
        foreach (Upgrade raceUpgrade in nextRaces)
        {
            if (raceUpgrade.type == eUpgradeType.RACE_V2)
            {       
                if (soonestLockedRace == null) soonestLockedRace = raceUpgrade;
                if (currentRace.id == raceUpgrade.id)
                {                    
                    foundCurrent = true;
                }
                else if (foundCurrent)
                {
                    return raceUpgrade;
                }
            }
        }
        
        return soonestLockedRace;                       
    }
    
    //RECURSIVE METHOD, starts at the series of the given race
    public Upgrade FindNextLockedRaceSeries(int currentRaceId)
    {
		// A race id of 0 means no race is chosen, and the method returns null.
		if (currentRaceId != 0)
		{	//zero (0) is default value for current race id, if its missing right now, get out before you break things hard!
			Upgrade currentRace = playerProfileData.GetUpgrade(currentRaceId);
			Upgrade currentSeries = playerProfileData.GetUpgrade(currentRace.prerequisiteId);
			//first check an return any locked ones.
			List<Upgrade> nextSeries = playerProfileData.GetUpgradesByPrerequisite(currentSeries.id);
			// Looks at the series whose prerequisite is the current series. Within the first such
			// series that has a RACE_V2 child, only that first child decides: if it is not
			// unlocked, that series is returned; otherwise the search restarts from that race's
			// series. Later series in the list are not examined.
			foreach (Upgrade seriesUpgrade in nextSeries)
			{
				if (seriesUpgrade == null)
					continue;
				//only look at races
				List<Upgrade> nextRaces = playerProfileData.GetUpgradesByPrerequisite(seriesUpgrade.id);
				foreach (Upgrade raceUpgrade in nextRaces)
				{
					if (raceUpgrade.type == eUpgradeType.RACE_V2)
					{		
						UnlockedUpgrade unlocked = playerProfileData.FindInUnlockedUpgrades(raceUpgrade.id);
						if (unlocked == null)
						{
							return seriesUpgrade;
						}
						else
						{	//if not locked, go to the next series and check it.
							// Each recursion moves one series forward, so the depth equals the
							// number of consecutive series whose first race is unlocked.
							return FindNextLockedRaceSeries(raceUpgrade.id);
						}
					}
					//ignore these if they aren't races
				}
				//if we haven't found one yet, just keep going
			}
		}
        return null;
    }
    
    public Upgrade FindUnlockedNextTutorial(int currentRaceId)
    {
        // Ids of zero or less return null. Otherwise unlocked RACE children of the current race
        // come first, then unlocked RACE siblings that come after the current race in list order.
        if (currentRaceId > 0)
        {
            List<Upgrade> nextRaces = playerProfileData.GetUpgradesByPrerequisite(currentRaceId);
            foreach (Upgrade raceUpgrade in nextRaces)
            {
                if (raceUpgrade.type == eUpgradeType.RACE && playerProfileData.FindInUnlockedUpgrades(raceUpgrade) != null)
                {
                    return raceUpgrade;
                }
            }
            Upgrade currentRace = playerProfileData.GetUpgrade(currentRaceId);
            List<Upgrade> allTutorials = playerProfileData.GetUpgradesByPrerequisite(currentRace.prerequisiteId);
            bool foundCurrent = false;            
            foreach (Upgrade tutorialUpgrade in allTutorials)
            {
                if (tutorialUpgrade.type == eUpgradeType.RACE)
                {
                    if (tutorialUpgrade.id == currentRaceId)
                    {
                        foundCurrent = true;
                    }
                    else if (foundCurrent && playerProfileData.FindInUnlockedUpgrades(tutorialUpgrade) != null)
                    {
                        return tutorialUpgrade;   
                    }
                }
            }
        }   
        return null;
    }
 
    /// <summary>
    /// Regenerates the goal ids for the current race from the profile, applies them, and clears the
    /// per-race lists.
    /// </summary>
    public void ReEvaluateRaceGoals()
    {
        oobUISinglePlayerRaceInfo raceInfo = playerProfileData.GenerateRaceSinglePlayerRaceInfo(race, false);
        SetUpRaceGoals(currentRaceId, raceInfo.GetRaceGoalId(0), raceInfo.GetRaceGoalId(1), raceInfo.GetRaceGoalId(2), raceInfo.GetRaceGoalId(3), raceInfo.GetRaceGoalId(4));
        instance.RestartRace();
    }
	
	/// <summary>
	/// Searches the RACE_SERIES upgrades by id and starts the first match. It returns false if
	/// there is no match or no race can be started.
	/// </summary>
	public bool StartRaceSeriesMatchingID(int seriesID)
	{
        List<Upgrade> seasonSeries = playerProfileData.GetUpgradesByType(eUpgradeType.RACE_SERIES);
        foreach (Upgrade seriesUpgrade in seasonSeries)
        {
            if (seriesUpgrade.id == seriesID)
            {
				return StartRaceSeriesByUpgrade(seriesUpgrade);
            }
        }
		return false;
	}
	
    public bool StartRaceSeriesByUpgrade(Upgrade series)
    {
        if (series != null)
        {
            Upgrade nextRace = FindUnlockedNextRaceInSeries(series);
            if (nextRace != null)
            {	//Start next race in found series
				// The goal ids are reset here; the goals from the generated race info are applied
				// later through SetUpRaceGoals.
				currentRaceGoalId[0] = -1;
                currentRaceGoalId[1] = -1;
                currentRaceGoalId[2] = -1;
                currentRaceGoalId[3] = -1;
                currentRaceGoalId[4] = -1;
                currentRaceId = nextRace.id;
                oobUISinglePlayerRaceInfo nextRaceInfo = playerProfileData.GenerateRaceSinglePlayerRaceInfo(nextRace,false);
                StartSinglePlayerRaceByRaceInfo(nextRaceInfo);
                return true;
            }            
        }
        return false;
    }
 
    /// <summary>
    /// Does nothing when the race has no asset name. Otherwise it makes sure the instance exists,
    /// and for challenge races it first removes any RacerPlayer object.
    /// </summary>
    public static void StartSinglePlayerRaceByRaceInfo(oobUISinglePlayerRaceInfo info)
    {
        string assetId = info.GetRaceAssetName();
        if (assetId != null)
        {
            singlePlayerMode = true;
            CreateIfRunningSinglePlayer();
            if (instance.challengeMode || instance.firstChallengeModeRace)
            {
                GameObject racerPrefab = GameObject.Find("RacerPlayer");
                if (racerPrefab)
                {
                    Destroy(racerPrefab);
                }
            }
        
            GameObject profile = GameObject.Find("PlayerProfileData");
            if (profile)
            {
                PlayerProfileData data = profile.GetComponent<PlayerProfileData>();                    
                if (data)                    
                {
                    bool paywall = false;
                    // The paywall applies only to rfg races when the player lacks the full game,
                    // and an invite cost can waive it. Example: with inviteCost 3, a crew count of
                    // 3 or more starts the race and 2 shows the paywall. With no invite cost, the
                    // paywall always shows.
                    if (info.race.rfg && !data.CurrentPlayer.GetHasFullGame())
                    {
                        if (!info.race.HasInviteCost || info.race.inviteCost > data.CountMostCrewMembers())
                        {    //Activate upsell for the big game here!
                            paywall = true;
                        }
                    }
                    if (paywall)
                    {
                        oobUIPaywall.CreatePaywallPopup();
                    }
                    else
                    {
                        instance.SetUpRaceGoals(info.GetRaceUpgradeId(), info.GetRaceGoalId(0), info.GetRaceGoalId(1), info.GetRaceGoalId(2), info.GetRaceGoalId(3), info.GetRaceGoalId(4));                        
                        LoadRaceWithLoadingScreen(assetId);
                        LoadingSpinner.ShowIfLoaded();
                        //spinner eventuall will dissappear by loadscreen
                    }
                }
            }
        }
    }
 
    // Activate the next series, given the raceId of the current race.
    public bool StartNextRaceSeries()
    {
        // The profile picks the next unlocked series; a null series makes StartRaceSeriesByUpgrade
        // return false.
        Upgrade nextSeries = playerProfileData.FindUnlockedNextSeries(currentRaceId);
        return StartRaceSeriesByUpgrade(nextSeries);
    }
 
    // Activate the next race given the upgrade of the next race.
    public bool StartNewRace(Upgrade nextRace)
    {
        if (nextRace != null)
        {
            currentRaceGoalId[0] = -1;
            currentRaceGoalId[1] = -1;
            currentRaceGoalId[2] = -1;
            currentRaceGoalId[3] = -1;
            currentRaceGoalId[4] = -1;
            currentRaceId = nextRace.id;
            oobUISinglePlayerRaceInfo nextRaceInfo = playerProfileData.GenerateRaceSinglePlayerRaceInfo(nextRace,false);
            StartSinglePlayerRaceByRaceInfo(nextRaceInfo);            
            return true;
        }
        return false;
    }
 
    // Activate the next race given the raceId of the current race.
    public bool StartNextRace()
    {
        Upgrade nextRace = playerProfileData.FindUnlockedNextRace(currentRaceId);
        return StartNewRace(nextRace);
    }
 
    /// <summary>
    /// Tutorials skip race info and the paywall check, and clear all goal slots.
    /// </summary>
    public bool StartNextTutorialRace()
    {
        Upgrade nextTutorial = FindUnlockedNextTutorial(currentRaceId);
        if (nextTutorial != null)
        {
            SetUpRaceGoals(nextTutorial.id, -1, -1, -1, -1, -1); // No goals to complete for tutorial.
            LoadRaceWithLoadingScreen(nextTutorial.assetName);
            LoadingSpinner.ShowIfLoaded();
            return true;
        }
        return false;
    }
 
    /// <summary>
    /// Positions 1 to 8 have fixed suffixes; every other value gets "th", so 11 gives "11th", 21
    /// gives "21th" and 0 gives "0th".
    /// </summary>
    public static string RacePositionToString(int position)
    {
        string str = null;
        switch (position)
        {
            case 1:
                str = "1st";
                break;
            case 2:
                str = "2nd";
                break;
            case 3:
                str = "3rd";
                break;
            case 4:
                str = "4th";
                break;
            case 5:
                str = "5th";
                break;
            case 6:
                str = "6th";
                break;
            case 7:
                str = "7th";
                break;
            case 8:
                str = "8th";
                break;
            default:
                str = position.ToString() + "th";
                break;
        }
        return str;
    }
 
    /// <summary>
    /// Positive times are converted to whole hundredths, with alreadyInMil meaning the value is
    /// already in that unit. Example: 83.456 becomes 8345, which is 1 minute, 23 seconds and 45
    /// hundredths, giving "01:23.45". A negative time gives the localized DNF text, and zero gives
    /// dashes.
    /// </summary>
    public static string RaceTimeToString(float time, RaceTimeToStringPrecision precision = RaceTimeToStringPrecision.Hundredths, bool alreadyInMil = false)
    {
        if (time > 0.0f)
        {
            int mil;
            if (alreadyInMil)
            {
                mil = (int)time;
            }
            else
            {
                 // The cast truncates instead of rounding, so 1.999 becomes 199 hundredths.
                 mil= (int)(time * 100.0f);
            }

            int minutes = mil / 6000;
            int seconds = (mil % 6000) / 100;
            if (precision == RaceTimeToStringPrecision.Hundredths)
            {
                int hundredths = mil % 100;
                return new StringBuilder(20).Append(minutes.ToString("D2")).Append(":").Append(seconds.ToString("D2")).Append(".").Append(hundredths.ToString("D2")).ToString();
            }
            else
            {
                return minutes.ToString("D2") + ":" + seconds.ToString("D2");
            }
        }
        else if (time < 0)
        {
            return Language.Get("RACE_OVER_DNF");
        }
        else
        {
            if (precision == RaceTimeToStringPrecision.Hundredths)
            {
                return "--:--.--";
            }
            else
            {
                return "--:--";
            }
        }
    }

    public static void LoadRaceWithLoadingScreen(string assetName)
    {
        LevelLoader.LoadRaceWithLoadingScreen(assetName,true);
    }
 
    /// <summary>
    /// Waits for the download to finish, builds the AI config, waits for the load screen, then
    /// loads the level, in that order.
    /// </summary>
    public IEnumerator DownloadingRace(SystemAssetBundleTree raceDownload, string raceName)
    {
        Debug.Log("SinglePlayer: Waiting for everything to download");
        yield return StartCoroutine(raceDownload.WaitForDownload());
 
        CreateAIForRace(raceName);
        Debug.Log("SinglePlayer: Wait for load screen");
        yield return StartCoroutine(LevelLoader.WaitForLoadScreen());
        Debug.Log("SinglePlayer: load level!");
        yield return StartCoroutine(raceDownload.LoadLevelAsync());
    }
 
    /// <summary>
    /// Loads "AIConfigs/" plus the race name and instantiates it. Any existing RaceConfig object is
    /// destroyed and replaced with a new one, and each RaceAIConfig in the instance is moved under
    /// it and registered as a racer. If the asset is not found, nothing happens.
    /// </summary>
    public void CreateAIForRace(string raceName)
    {
        Object aiobj = SystemAssets.Load("AIConfigs/" + raceName);

        if (aiobj)
        {
            GameObject raceGO = Instantiate(aiobj, Vector3.zero, Quaternion.identity) as GameObject;
            if (raceGO)
            {
                GameObject oldRaceConfig = GameObject.Find("RaceConfig");
                if (oldRaceConfig)
                {
                    Destroy(oldRaceConfig);
                }
				
				oldRaceConfig = new GameObject();
				oldRaceConfig.name = "RaceConfig";
				RaceConfig raceConfig = oldRaceConfig.AddComponent<RaceConfig>();
				RaceAIConfig[] raceList = raceGO.GetComponentsInChildren<RaceAIConfig>();
                foreach (RaceAIConfig curRace in raceList)
                {
					curRace.gameObject.transform.parent = oldRaceConfig.transform;
					curRace.gameObject.AddComponent<DontDestroyOnLoad>();
					raceConfig.AddRacer(curRace);
                }
				oldRaceConfig.AddComponent<DontDestroyOnLoad>();
            }
            else
            {
                print("could not find config data, just going to do this the old way");
            }
        }
    }
}
