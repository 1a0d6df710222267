/*
 * Picks the next race for a networked session and syncs that choice to the other peers. Awake
 * builds allRaces from the player's race upgrades. RandomizeChoices then offers up to three of
 * them and pushes the list through a buffered RPC. SelectWinner tallies each racer's nextRaceVote
 * against those choices, fixes the winner and a seed, and sends them to the other peers through
 * SetWinningRace. RandomizeChoices must run before SelectWinner, which indexes currentRaceChoices.
 * OnMigrateBecomeHost re-sends whichever of these states already exists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class NetworkRaceChooser : MonoBehaviour
{
    /// <summary>
    /// Default pool, kept only when no "PlayerProfileData" object is found. Otherwise
    /// onPlayerDataChanged replaces it in Awake.
    /// </summary>
    public List<string> allRaces = new List<string>(new string[]
	{
		"Rowan_GB_Race_1",
		"Rowan_GB_Race_2",
        "Rowan_GB_Race_3",
        "Rowan_GB_Race_5"
	});
    public bool reshuffle = false;
    public List<string> currentRaceChoices = null;
    public List<int> finalVoteCounts = null;
    /// <summary>
    /// True when the winner equals the previous currentRace. The next RandomizeChoices then leaves
    /// that race out of the pool entirely.
    /// </summary>
    public bool replayedLastRace = false;
    public string winningRace = string.Empty;
    public string currentLevel = "Level_Island";
    public string currentRace = string.Empty;

    public const int MAX_CHOICES = 3;

    /// <summary>
    /// Zero only after Reset, because SelectWinner never stores zero.
    /// </summary>
    protected int _raceRandomSeed = 0;
    public int raceRandomSeed
    {
        get { return _raceRandomSeed; }
        protected set
        {
            print("raceRandomSeed changed: " + _raceRandomSeed + " --> " + value);
            _raceRandomSeed = value;
        }
    }

    #region Unity messages:
    private void Awake()
    {
        // NOTE: For Network.InitializeSecurity() to work, we need the same number of componenets on both sides.
        //  Initialize this early (before Network.InitializeSecurity gets called) to make sure we are able to setup
        //  the same number of components on client and server.
        networkView.observed = this;

        // Clears state before the race list is rebuilt.
        Reset();

        // Built locally with upgradesChanged set, so the race list is loaded once at startup
        // without waiting for a real data-change notification.
        OnPlayerDataChangedParams args = new OnPlayerDataChangedParams();
        args.upgradesChanged = true;

        onPlayerDataChanged(args);
    }

    public void Reset()
    {
        currentRaceChoices = null;
        currentRace = string.Empty;
        replayedLastRace = false;
        winningRace = string.Empty;
        raceRandomSeed = 0;
    }

    protected void onPlayerDataChanged(OnPlayerDataChangedParams dataChangedParams)
    {
        if (dataChangedParams.upgradesChanged)
        {
            GameObject ppdObject = GameObject.Find("PlayerProfileData");

            if (ppdObject != null)
            {
                PlayerProfileData playerProfileData = ppdObject.GetComponent<PlayerProfileData>();

                // The order of the upgrades becomes the order of allRaces, which RandomizeChoices
                // walks by index.
                List<Upgrade> raceList = playerProfileData.GetUpgradesByType(eUpgradeType.RACE_V2);

                // Rebuilt from empty. If no upgrade passes the filters, allRaces ends empty and
                // RandomizeChoices can offer at most currentRace.
                allRaces = new List<string>(raceList.Count);

                string racesAdded = string.Empty;

                foreach (Upgrade upgrade in raceList)
                {
                    string assetName = upgrade.assetName;

                   // exclude tutorials & duplicates
                   if (assetName.StartsWith("Tutorial_", StringComparison.OrdinalIgnoreCase))
                       continue;
                   else if (allRaces.Contains(assetName))
                   {
                       Debug.LogError("skipping duplicate race assetName in profile data: " + assetName + " desc=" + upgrade.description + " id=" + upgrade.id);
                       continue;
                   }

                   racesAdded += upgrade.assetName + ", ";
                   allRaces.Add(assetName);
                }

                print("race list = " + racesAdded);
            }
        }
    }
    #endregion

    #region public interface:
    public void RandomizeChoices()
    {
        winningRace = string.Empty;
        currentRaceChoices = new List<string>(MAX_CHOICES);

        // track how many we have left to choose from:
        int remainingRaces = allRaces.Count;
        // Matches MAX_CHOICES.
        int choicesLeft = 3;

        // A replayed race is removed from the pool without being offered. A race that was not
        // replayed is offered again as the first choice, which uses up one slot and one pool
        // entry.
        if (replayedLastRace)
        {
            remainingRaces--;
        }
        else if (!string.IsNullOrEmpty(currentRace))
        {
            // if we are not repeating a race, always add it to the list:
            currentRaceChoices.Add(currentRace);

            remainingRaces--;
            choicesLeft--;
        }

        // just pick from the list based on a random number and walk along the lits subtracting:
        while (choicesLeft-- > 0 && remainingRaces > 0)
        {
            // Range excludes its upper bound, so this picks a position among the still-eligible
            // races. The post-decrement shrinks the pool for the next round. Example: allRaces has
            // four races, currentRace is the second and not replayed, so remainingRaces is 3.
            // Range(0,3) returns 1; the walk counts the first race as 1→0, skips the second, and
            // adds the third.
            int raceToChoose = UnityEngine.Random.Range(0, remainingRaces--);

            for (int i = 0; i < allRaces.Count; ++i)
            {
                // skip races we've just done
                if (replayedLastRace && allRaces[i] == currentRace)
                {
                    continue;
                }

                // fixes super rare bug: make sure we don't add the same race twice:
                if (currentRaceChoices.Contains(allRaces[i]))
                {
                    continue;
                }

                // Counts down only over entries not skipped above, so the position stays in step
                // with remainingRaces.
                if (raceToChoose-- == 0)
                {
                    currentRaceChoices.Add(allRaces[i]);
                    break;
                }
            }
        }

        // let everyone know what the options are:
        SendRaceChoices();
    }

    /// <summary>
    /// Reads live votes. The strict greater-than means ties go to the lowest index.
    /// </summary>
    public int GetCurrentlyWinningRaceIndex()
    {
        if (null == currentRaceChoices)
        {
            return -1;
        }

        // Starting below zero lets a choice with zero votes still win.
        int topVoteCount = -1;
        int topChoiceIndex = 0;

        for (int i = 0; i < currentRaceChoices.Count; ++i)
        {
            int votes = CountVotesForRace(i);
            if (votes > topVoteCount)
            {
                topVoteCount = votes;
                topChoiceIndex = i;
            }
        }

        return topChoiceIndex;
    }

    /// <summary>
    /// Same rule over the frozen tally. It returns 0 when finalVoteCounts is null.
    /// </summary>
    public int GetFinalWinningRaceIndex()
    {
        int topVoteCount = -1;
        int topChoiceIndex = 0;

        if (null != finalVoteCounts)
        {
            for (int i = 0; i < finalVoteCounts.Count; ++i)
            {
                if (finalVoteCounts[i] > topVoteCount)
                {
                    topVoteCount = finalVoteCounts[i];
                    topChoiceIndex = i;
                }
            }
        }

        return topChoiceIndex;
    }


    public void SelectWinner(out string raceName, out string levelName)
    {
        // Freezes the votes. Index i here is the same choice as currentRaceChoices[i].
        finalVoteCounts = new List<int>(MAX_CHOICES);

        for (int i = 0; i < currentRaceChoices.Count; ++i)
        {
            int voteCount = CountVotesForRace(i);
            finalVoteCounts.Add(voteCount);

            print("race " + i + " " + currentRaceChoices[i] + " has " + voteCount + " votes");
        }

        // Requires a non-empty currentRaceChoices. Example: tally [1,3,3] gives index 1.
        winningRace = currentRaceChoices[GetFinalWinningRaceIndex()];
        // Computed before currentRace is overwritten, so it compares against the race just played.
        replayedLastRace = winningRace == currentRace;
        currentRace = winningRace;

        raceName = winningRace;
        levelName = currentLevel;

        // Frame 0 is mapped to 1 so the seed stays nonzero.
        raceRandomSeed = Time.frameCount == 0 ? 1 : Time.frameCount;	// can't ever be zero

        print("next race chosen is " + winningRace + (replayedLastRace ? " (REPLAY)" : string.Empty) + " raceRandomSeed = " + raceRandomSeed);

		// clear any previous rpc's we've sent (important for client-server, after 1st race, you don't want there to be 2 next races)
		Network.RemoveRPCs(networkView.viewID);

        SendWinningRace();
    }

    /// <summary>
    /// True only after SelectWinner or SetWinningRace. RandomizeChoices and SetRaceChoices clear
    /// winningRace back to empty.
    /// </summary>
    public bool GetWinner(out string raceName, out string levelName)
    {
        raceName = null;
        levelName = null;

        if (!string.IsNullOrEmpty(winningRace))
        {
            raceName = winningRace;
            levelName = currentLevel;

            return true;
        }

        return false;
    }

    /// <summary>
    /// The out parameter has the same name as the field, so this.finalVoteCounts is the field.
    /// </summary>
    public bool GetFinalVoteCounts(out List<int> finalVoteCounts)
    {
        finalVoteCounts = null;
        if (!string.IsNullOrEmpty(winningRace))
        {
            finalVoteCounts = this.finalVoteCounts;
            return true;
        }

        return false;
    }

    public bool GetCurrentRace(out string raceName, out string levelName)
    {
        raceName = null;
        levelName = null;

        if (!string.IsNullOrEmpty(currentRace))
        {
            raceName = currentRace;
            levelName = currentLevel;

            return true;
        }

        return false;
    }

    /// <summary>
    /// raceNumber is an index into currentRaceChoices, matched against each racer's nextRaceVote.
    /// Null racers are skipped.
    /// </summary>
    public int CountVotesForRace(int raceNumber)
    {
        int votes = 0;
        RacerManager racerManager = RacerManager.GetInstance();
        foreach (Racer racer in racerManager.racers)
        {
            if (null == racer)
            {
                continue;
            }
            else if (racer.reliableSyncData.nextRaceVote == raceNumber)
            {
                votes++;
            }
        }
        return votes;
    }
    #endregion

    #region private 'helpers':
    // this can only be called by the server (the client side code is in SetRaceChoices)
    void SendRaceChoices()
    {
        // send the choices to everyone
        string choices = string.Empty;
        // Joined with ';', which SetRaceChoices splits on. A race name containing ';' would split
        // into extra choices on receipt.
        foreach (string s in currentRaceChoices)
        {
            if (!string.IsNullOrEmpty(choices))
            {
                choices += ";";
            }
            choices += s;
        }

        print("next race options are: " + choices);

        // AllBuffered also runs SetRaceChoices on the sender and replays it to peers that connect
        // later.
        networkView.RPC("SetRaceChoices", RPCMode.AllBuffered, new object[] { choices });
    }

    // this can only be called by the server (the client side code is in SetWinningRace)
    void SendWinningRace()
    {
        // Same ';' joining, split again in SetWinningRace.
        string szfinalVoteCounts = string.Empty;
        foreach (int count in finalVoteCounts)
        {
            if (!string.IsNullOrEmpty(szfinalVoteCounts))
            {
                szfinalVoteCounts += ";";
            }
            szfinalVoteCounts += count.ToString();
        }

        print("final vote counts were: " + szfinalVoteCounts);

        // send the choices to everyone
        networkView.RPC("SetWinningRace", RPCMode.OthersBuffered, new object[] { winningRace, currentRace, replayedLastRace, szfinalVoteCounts, raceRandomSeed });
    }
    #endregion

    #region RPCs
    /// <summary>
    /// Receiving the list clears any earlier winner, so GetWinner reports false until the next
    /// SetWinningRace.
    /// </summary>
    [RPC]
    private void SetRaceChoices(string raceList)
    {
        print("next race options are: " + raceList);

        string[] choices = raceList.Split(';');
        currentRaceChoices = new List<string>(choices);

        winningRace = string.Empty;

        OOB.BroadcastAll("NextRaceChoicesChanged", currentRaceChoices);
    }

    /// <summary>
    /// Overwrites the local state with the values chosen by the sender.
    /// </summary>
    [RPC]
    private void SetWinningRace(string winningRace, string currentRace, bool replayedLastRace, string szfinalVoteCounts, int raceRandomSeed)
    {
        print("next race chosen is " + winningRace + (replayedLastRace ? " (REPLAY)" : string.Empty) + " raceRandomSeed = " + raceRandomSeed);
        this.winningRace = winningRace;
        this.currentRace = currentRace;
        this.replayedLastRace = replayedLastRace;
        this.raceRandomSeed = raceRandomSeed;

        // parse the vote counts:
        print("final vote counts were: " + szfinalVoteCounts);

        // An empty string splits into one empty entry, which fails to parse and is stored as 0.
        string[] voteCounts = szfinalVoteCounts.Split(';');
        finalVoteCounts = new List<int>(voteCounts.Length);

        foreach (string voteCount in voteCounts)
        {
            int count = 0;
            if (!int.TryParse(voteCount, out count))
            {
                Debug.LogError("Failed to parse final vote count (not a valid int): " + voteCount);
            }
            // Unparseable counts are still added as 0, so positions stay aligned with
            // currentRaceChoices.
            finalVoteCounts.Add(count);
        }
    }

    /// <summary>
    /// Lets the new host re-send its state. The buffered RPCs from the previous host are not relied
    /// on here.
    /// </summary>
    private void OnMigrateBecomeHost()
    {
        // make sure we re-send our goods from master to clients
        HostMigration.PrintDebug("OnMigrateBecomeHost -- syncing race chooser", Logger_Message.eRemoteLog.NO);

        // only send the race choices if we haven't selected one yet.  sending winningRace
        //  should overwrite currentRaceChoices anyway.
        if (string.IsNullOrEmpty(winningRace))
        {
            // Only while no winner is chosen. If a winner exists, SendWinningRace below carries it
            // instead.
            SendRaceChoices();
        }

        if (null != finalVoteCounts)
        {
            SendWinningRace();
        }
    }
    #endregion

    #region TEMP/DEBUG
    /// <summary>
    /// Runs every frame while reshuffle is set, because nothing here clears the flag. SelectWinner
    /// needs currentRaceChoices already filled.
    /// </summary>
    void Update()
    {
        if (reshuffle)
        {
            // hack for testing
            string raceName, levelName;
            SelectWinner(out raceName, out levelName);
            // end hack

            RandomizeChoices();

            // Fewer than three choices come back when fewer than three races are eligible, for
            // example when allRaces holds three races and the last one was replayed.
            DebugAssert.Assert(currentRaceChoices.Count == MAX_CHOICES, "got " + currentRaceChoices.Count + " race choices, but expected to get " + MAX_CHOICES);
        }
    }
    #endregion
}
