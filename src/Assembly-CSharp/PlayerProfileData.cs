/*
 * Player-profile logic that spends and grants currencies from upgrade records, tracks which races,
 * series and goals are unlocked, builds ordered race and upgrade lists for menus, runs a
 * once-per-day crew bonus request, and stores audio and control settings. Most methods read the
 * upgrade catalogue through GetUpgrade, GetUpgradesByType and GetUpgradesByPrerequisite, check
 * ownership with FindInUnlockedUpgrades, record it with AddUnlockUpgrade, and then set
 * savegame.dirty; Update calls SaveSavegame on every frame. Races, series and goals form
 * prerequisite chains: a race's prerequisiteId names its series or a prior entry, and a goal's
 * prerequisiteId names its race. A series unlocks when the count of purchased goals reaches a
 * threshold parsed from its "career=" asset name, and that count is cached in totalGoalsCompleted
 * for the list builders.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using System.Collections.Generic;

using JsonFx;
using JsonFx.Json;
using JsonFx.IO;
using System.Security.Cryptography;

public partial class PlayerProfileData : MonoBehaviour 
{
    /// <summary>
    /// Applies an upgrade record to the player. When any of its four costs is non-zero, those
    /// amounts are added to cash, coins, xp and tickets, or subtracted when decrease is true. A
    /// one-shot reward pays only once, because it is marked purchased before paying and a later
    /// call finds it purchased. For a free upgrade, the upgrade itself is unlocked and marked
    /// purchased, or its prerequisite is when prerequisiteId is 0 or more.
    /// </summary>
    public void GiveUpgrade(Upgrade upgrade, bool decrease = false)
    {
        // if this is a morph/reward, check if its already been purchased
        // if it has been, dont reward them payout money
        if (upgrade.hardCashCost > 0 || upgrade.purchaseCost > 0 || upgrade.unlockCost > 0 || upgrade.ticketCost > 0)
        {
            // doIt stays true for every type other than REWARD_ONESHOT, so those upgrades pay out
            // on each call.
            bool doIt = true;

            if (upgrade.type == eUpgradeType.REWARD_ONESHOT)
            {
                UnlockedUpgrade unlock = FindInUnlockedUpgrades(upgrade);
                // A missing unlock record, or one not yet purchased, means this reward has not
                // paid out yet, so it is recorded as purchased before the payment below.
                if (unlock == null || !unlock.isPurchased)
                {
                    UnlockedUpgrade u = AddUnlockUpgrade(upgrade, true);
                    u.isPurchased = true;
                }
                else
                {
                    doIt = false;
                }
            }

            if (doIt)
            {
                if (decrease)
                {
                    // Amounts are subtracted without comparing them against the current balances.
                    currentPlayer.cash -= upgrade.hardCashCost;
                    currentPlayer.coins -= upgrade.purchaseCost;
                    currentPlayer.xp -= upgrade.unlockCost;
                    currentPlayer.tickets -= upgrade.ticketCost;
                }
                else
                {
                    currentPlayer.cash += upgrade.hardCashCost;
                    currentPlayer.coins += upgrade.purchaseCost;
                    currentPlayer.xp += upgrade.unlockCost;
                    currentPlayer.tickets += upgrade.ticketCost;
                }

                // Set only when balances changed, so a repeated one-shot reward leaves the save
                // flag as it was.
                savegame.dirty = true;
            }

            // Paid upgrades also unlock their prerequisite, but unlike the free branches below
            // they do not set its purchased flag here.
            if (upgrade.prerequisiteId >= 0)
            {
                AddUnlockUpgrade(GetUpgrade(upgrade.prerequisiteId), true);
            }
        }
        else if (upgrade.prerequisiteId >= 0)
        {
            // A free upgrade with a prerequisite: the prerequisite is unlocked and marked
            // purchased instead of the upgrade itself. AddUnlockUpgrade may return null, hence the
            // check.
            UnlockedUpgrade u = AddUnlockUpgrade(GetUpgrade(upgrade.prerequisiteId), true);
            if (u != null)
                u.isPurchased = true;
        }
        else
        {
            UnlockedUpgrade u = AddUnlockUpgrade(upgrade, true);
            if (u != null)
                u.isPurchased = true;
        }
    }

    /// <summary>
    /// Adds tickets directly with no upper limit; a negative count removes them.
    /// </summary>
    public void GiveTicketReward(int numTicketsToReward)
    {
        currentPlayer.tickets += numTicketsToReward;
        savegame.dirty = true;
    }

    public void RewardUpgrade(Upgrade upgrade)
    {
        GiveUpgrade(upgrade,false);
    }

    /// <summary>
    /// Runs GiveUpgrade in subtract mode. A one-shot reward that is already recorded as purchased
    /// is still skipped, so its earlier payout is not taken back.
    /// </summary>
    public void UnRewardUpgrade(Upgrade upgrade)
    {
        GiveUpgrade(upgrade,true);
    }

    /// <summary>
    /// Answers whether the coins cover a total gathered from the current vehicle's upgrades that
    /// have no unlock record. Returns false until the data is ready.
    /// </summary>
    public bool ShouldPushPlayerToUpgradeShop()
    {
        if(!isDataReady)
            return false;

        //loop through all the upgrades for the vehicle, 
        List<Upgrade> upgradesForVehicle = GetUpgradesByVehicleID(currentPlayer.currentVehicle);
        // Three cost slots in which zero means empty. The first three unowned upgrades fill the
        // slots in order, and each later one replaces the first slot that holds a higher cost.
        // Example: costs 500, 300, 200, 100 give slots 500, 300, 200, then 100 replaces slot 0, so
        // the total is 600. An upgrade costing 0 leaves its slot reading as empty.
        int[] cheapestBasicUpgradeCosts = { 0, 0, 0 };
        foreach (Upgrade upgrade in upgradesForVehicle)
        {
            UnlockedUpgrade unlockedUpgrade = FindInUnlockedUpgrades(upgrade);
            if (unlockedUpgrade == null)
            {
                // find the cheapest 3
                if (cheapestBasicUpgradeCosts[0] == 0)
                    cheapestBasicUpgradeCosts[0] = upgrade.purchaseCost;
                else if (cheapestBasicUpgradeCosts[1] == 0)
                    cheapestBasicUpgradeCosts[1] = upgrade.purchaseCost;
                else if (cheapestBasicUpgradeCosts[2] == 0)
                    cheapestBasicUpgradeCosts[2] = upgrade.purchaseCost;
                else if (cheapestBasicUpgradeCosts[0] > upgrade.purchaseCost)
                    cheapestBasicUpgradeCosts[0] = upgrade.purchaseCost;
                else if (cheapestBasicUpgradeCosts[1] > upgrade.purchaseCost)
                    cheapestBasicUpgradeCosts[1] = upgrade.purchaseCost;
                else if (cheapestBasicUpgradeCosts[2] > upgrade.purchaseCost)
                    cheapestBasicUpgradeCosts[2] = upgrade.purchaseCost;
            }
        }
        // With no unowned upgrades the sum is 0, and the cheapestUpgradeCost > 0 test below makes
        // the method return false.
        int cheapestUpgradeCost = cheapestBasicUpgradeCosts[0] + cheapestBasicUpgradeCosts[1] + cheapestBasicUpgradeCosts[2];


        // can you buy the cheapest 3?
        if (currentPlayer.coins >= cheapestUpgradeCost && cheapestUpgradeCost > 0)
            return true;

        return false;
    }

    /// <summary>
    /// Looks only in the app-friends map; returns null when that map is not built or has no entry
    /// for the id.
    /// </summary>
    public PlayerFacebookFriend GetFacebookFriendData(string friendId)
    {
        PlayerFacebookFriend friend;
        if(facebookAppFriends != null && facebookAppFriends.TryGetValue(friendId, out friend))
            return friend;

        return null;
    }

    /// <summary>
    /// The id is looked up in the all-friends, app-friends and crew maps, and the status is set on
    /// every entry found. A null map is skipped.
    /// </summary>
    public void SetFriendStatus(string friendId, PlayerFacebookFriend.FriendStatus status)
    {
        PlayerFacebookFriend friend;
        if(facebookAllFriends != null && facebookAllFriends.TryGetValue(friendId, out friend))
            friend.SetStatus(status);

        if(facebookAppFriends != null && facebookAppFriends.TryGetValue(friendId, out friend))
            friend.SetStatus(status);

        if(facebookCrew != null && facebookCrew.TryGetValue(friendId, out friend))
            friend.SetStatus(status);
    }

    /// <summary>
    /// Same three-map update as SetFriendStatus, applied to presence.
    /// </summary>
    public void SetFriendPresence(string friendId, PlayerFacebookFriend.FriendPresenceResponse presence)
    {
        PlayerFacebookFriend friend;
        if(facebookAllFriends != null && facebookAllFriends.TryGetValue(friendId, out friend))
            friend.SetPresence(presence);

        if(facebookAppFriends != null && facebookAppFriends.TryGetValue(friendId, out friend))
            friend.SetPresence(presence);

        if(facebookCrew != null && facebookCrew.TryGetValue(friendId, out friend))
            friend.SetPresence(presence);
    }

    /// <summary>
    /// Maps a vehicle id to one of three goal upgrade types; ids not listed, negatives included,
    /// return GOAL_TRICKSTER.
    /// </summary>
    public eUpgradeType GetGoalTypeByVehicleID(int id)
    {
        switch(id)
        {
        case 0: //Blingmobile
            return eUpgradeType.GOAL_SPEEDSTER;
        case 1: //Doomwagon
            return eUpgradeType.GOAL_DESTROYER;
        case 2: //Fruitcycle
            return eUpgradeType.GOAL_DESTROYER;
        case 3: //Funkybox
            return eUpgradeType.GOAL_TRICKSTER;
        case 4: //Gooberhawk
            return eUpgradeType.GOAL_TRICKSTER;
        case 5: //Hotmess
            return eUpgradeType.GOAL_SPEEDSTER;
        case 6: //Pizzatron
            return eUpgradeType.GOAL_SPEEDSTER;
        case 7: //Thingamahoo
            return eUpgradeType.GOAL_TRICKSTER;
        default:
            return eUpgradeType.GOAL_TRICKSTER;
        }
    }

    /// <summary>
    /// Same mapping, using the current player's vehicle.
    /// </summary>
    public eUpgradeType GetGoalTypeByVehicleID()
    {
        return GetGoalTypeByVehicleID(currentPlayer.currentVehicle);
    }

    /// <summary>
    /// Builds menu data for one race with up to five goal slots. It returns null when the race's
    /// tutorial status differs from getTutorials, so the same call serves both the tutorial list
    /// and the career list. Goals are taken only from GOAL_DESTROYER entries whose prerequisite is
    /// this race.
    /// </summary>
    public oobUISinglePlayerRaceInfo GenerateRaceSinglePlayerRaceInfo(Upgrade race, bool getTutorials)
    {
        //if these aren't tutorials, we need to filter out what is a tutorial
        List<Upgrade> allGoals = GetUpgradesByType(eUpgradeType.GOAL_DESTROYER);

        // The test is a case-insensitive "Tutorial_" prefix. Example: asset "tutorial_drift" with
        // getTutorials false gives true != false, so the race is dropped.
        if (race.assetName.StartsWith("Tutorial_", StringComparison.OrdinalIgnoreCase) != getTutorials)
        {
            return null;
        }

        UnlockedUpgrade raceUnlocked = FindInUnlockedUpgrades(race);

        // Fixed at five slots; a sixth matching goal would index past the arrays and throw.
        Upgrade[] goals = new Upgrade[5];
        bool[] goalsNew = new bool[5] { false, false, false, false, false };

        int goalIterator = 0;
        
        if (allGoals != null)
        {
            foreach (Upgrade goal in allGoals)
            {
                if (goal.prerequisiteId == race.id)
                {
                    UnlockedUpgrade unlocked = FindInUnlockedUpgrades(goal);

                    // A goal with no unlock record leaves a null slot, but goalIterator still
                    // advances, so each goal keeps its catalogue position. A goal that is unlocked
                    // but not purchased is flagged new.
                    if (unlocked != null)
                    {
                        goals[goalIterator] = goal;
                        if (!unlocked.isPurchased)
                        {
                            goalsNew[goalIterator] = true;
                        }
                        else
                        {
                            goalsNew[goalIterator] = false;
                        }
                    }

                    goalIterator++;
                }
            }
        }
        // The race counts as unlocked when any unlock record exists, purchased or not.
        oobUISinglePlayerRaceInfo info = new oobUISinglePlayerRaceInfo(race, raceUnlocked != null, goals, goalsNew);

        return info;
    }

    // this iterates through the races and decides whats next and whats new
    public Upgrade FindUnlockedPrevSeries(int currentRaceId)
    {
        // Goes from the race to its series and then to that series' prerequisite, and returns the
        // RACE_SERIES upgrade with that id, or null. No unlock record is consulted.
        Upgrade currentRaceUpgrade = GetUpgrade(currentRaceId);
        Upgrade theSeries = GetUpgrade(currentRaceUpgrade.prerequisiteId);

        List<Upgrade> serieses = GetUpgradesByType(eUpgradeType.RACE_SERIES);
        foreach(Upgrade series in serieses)
        {
            if (theSeries.prerequisiteId == series.id )
            {
                return series;
            }
        }
        return null;
    }
    public bool IsNextSeriesUnlocked(int currentRaceId)
    {
        // Scans series in catalogue order. After the race's own series is seen, the next series
        // alone decides the answer by whether it has an unlock record. If the loop ends, the
        // result is false only when the race's series is also the first in the list. Example: with
        // series A, B, C, a race in C returns true, and a race in A returns true only if B is
        // unlocked.
        Upgrade currentRaceUpgrade = GetUpgrade(currentRaceId);
        Upgrade theSeries = GetUpgrade(currentRaceUpgrade.prerequisiteId);

        Upgrade firstSeries = null;

        bool theSeriesFound = false;

        List<Upgrade> serieses = GetUpgradesByType(eUpgradeType.RACE_SERIES);
        foreach (Upgrade series in serieses)
        {
            if (firstSeries == null)
            {
                firstSeries = series;
            }

            if (theSeries.id == series.id)
            {
                theSeriesFound = true;
            }
            else if (theSeriesFound)
            {
                if (FindInUnlockedUpgrades(series) != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        // This is the last series in the list. Return that theres no more series unlocked.
        if (theSeries.id == firstSeries.id)
        {
            return false;
        }

        return true;
    }
    public Upgrade FindUnlockedNextSeries(int currentRaceId)
    {
        // Returns the first series whose prerequisite is the race's series and that has an unlock
        // record. Otherwise it falls back to the first series with prerequisiteId -1, or returns
        // null when the race's own series is that root.
        Upgrade currentRaceUpgrade = GetUpgrade(currentRaceId);
        Upgrade theSeries = GetUpgrade(currentRaceUpgrade.prerequisiteId);

        Upgrade firstSeries = null;

        bool theSeriesFound = false;

        List<Upgrade> serieses = GetUpgradesByType(eUpgradeType.RACE_SERIES);
        foreach (Upgrade series in serieses)
        {
            if (firstSeries == null && series.prerequisiteId == -1)
            {
                firstSeries = series;
            }

            if (theSeries.id == series.prerequisiteId && FindInUnlockedUpgrades(series) != null)
            {
                return series;
            }
        }

        // This is the last series in the list. Return the beginning of the list.
        if (theSeries.id == firstSeries.id)
        {
            return null;
        }
        else
        {
            return firstSeries; // Loop the list.
        }
    }

    public Upgrade FindUnlockedNextRace(int currentRaceId)
    {
        // Race id 0 returns null without any lookup.
        if (currentRaceId == 0)
        {
            return null;
        }

        // Walks the upgrades listed under the current race's series in list order and returns the
        // first RACE_V2 upgrade that names one of them as its prerequisite. The search is not
        // limited to successors of currentRaceId itself.
        Upgrade currentRaceUpgrade = GetUpgrade(currentRaceId);
        Upgrade theSeries = GetUpgrade(currentRaceUpgrade.prerequisiteId);

        List<Upgrade> currentSeriesRaces = GetUpgradesByPrerequisite(theSeries.id);
        foreach (Upgrade race in currentSeriesRaces)
        {
            List<Upgrade> races = GetUpgradesByPrerequisite(race.id);

            foreach (Upgrade nextRace in races)
            {
                if (nextRace.type == eUpgradeType.RACE_V2)
                {
                    return nextRace;
                }
            }
        }
        // else
        // Do nothing. You're at the end of the series.
        return null;
    }

    public Upgrade FindUnlockedPrevRace(int currentRaceId)
    {
        // Returns the first RACE_V2 upgrade listed under the series that FindUnlockedPrevSeries
        // gives for this race. Returns null for id 0, or when no such series exists.
        if (currentRaceId == 0)
        {
            return null;
        }

        Upgrade currentRaceUpgrade = GetUpgrade(currentRaceId);
        Upgrade theSeries = FindUnlockedPrevSeries(currentRaceId);

        if (theSeries == null)
        {
            return null;
        }

        List<Upgrade> prevSeriesRaces = GetUpgradesByPrerequisite(theSeries.id);
        
        foreach (Upgrade race in prevSeriesRaces)
        {
            if (race.type == eUpgradeType.RACE_V2)
            {
                return race;
            }
        }
        // else
        // Do nothing. You're at the end of the series.
        return null;
    }
    
    public int CountGoalsCompleted()
    {
        // Counts purchased goals across the three goal types. Goals that are unlocked but not
        // purchased are not counted. The total is also cached in totalGoalsCompleted, which the
        // race list builders pass to UnlockSeriesBasedOnPoints.
        int goalsAchieved = 0;
        UnlockedUpgrade unlock = null;
        
        List<Upgrade> destroyerGoals = GetUpgradesByType(eUpgradeType.GOAL_DESTROYER);
        foreach (Upgrade goal in destroyerGoals)
        {
            unlock = FindInUnlockedUpgrades(goal);
            if (unlock != null)
            {
                if (unlock.IsPurchased())
                {
                    goalsAchieved++;
                }
            }
        }
        
        List<Upgrade> speedsterGoals = GetUpgradesByType(eUpgradeType.GOAL_SPEEDSTER);
        foreach (Upgrade goal in speedsterGoals)
        {
            unlock = FindInUnlockedUpgrades(goal);
            if (unlock != null)
            {
                if (unlock.IsPurchased())
                {
                    goalsAchieved++;
                }
            }
        }
        
        List<Upgrade> tricksterGoals = GetUpgradesByType(eUpgradeType.GOAL_TRICKSTER);
        foreach (Upgrade goal in tricksterGoals)
        {
            unlock = FindInUnlockedUpgrades(goal);
            if (unlock != null)
            {
                if (unlock.IsPurchased())
                {
                    goalsAchieved++;
                }
            }
        }

        totalGoalsCompleted = goalsAchieved;

        return goalsAchieved;
    }
    public int DidUnlockNewSeries()
    {
        // Unlocks every series the current count qualifies for, then returns the id of the first
        // still-locked "career=" series whose threshold was met, or -1 when none was.
        int goalsAchieved = CountGoalsCompleted();

        List<Upgrade> serieses = GetUpgradesByType(eUpgradeType.RACE_SERIES);
        foreach (Upgrade series in serieses)
        {
            string sq = series.assetName;
            if (FindInUnlockedUpgrades(series.id) == null && sq.StartsWith("career="))
            {
                // The threshold is the text after the 7-character "career=" prefix, so "career=12"
                // yields 12. Convert.ToInt32 throws on non-numeric text.
                int goalValue = System.Convert.ToInt32(sq.Substring(7));
                if(goalsAchieved >= goalValue)
                {
                    UnlockSeriesBasedOnPoints(goalsAchieved);
                    return series.id;
                }
            }
        }

        return -1;
    }
    public Upgrade UnlockSeriesBasedOnPoints(int points)
    {
        // Unlocks every locked "career=" series whose threshold is at most points and marks it
        // purchased. It then unlocks each RACE_V2 race of that series as purchased, and gives the
        // race's goals unlock records with isPurchased false. Returns the last race that had no
        // unlock record before this call, from the last series unlocked, or null when nothing new
        // unlocked.
        Upgrade firstRace = null;

        // Callers pass totalGoalsCompleted, which is 0 until a count has run, so zero or less
        // triggers a fresh count.
        if (points <= 0)
        {
            points = CountGoalsCompleted();
        }

        List<Upgrade> serieses = GetUpgradesByType(eUpgradeType.RACE_SERIES);
        List<Upgrade> raceList = GetUpgradesByType(eUpgradeType.RACE_V2);
        bool doesItUnlock = false;
        bool checkStep = false;
        
        foreach (Upgrade series in serieses)
        {
            doesItUnlock = false;
            checkStep = false;
            // Series that already have an unlock record are skipped entirely, so their races and
            // goals are not touched again.
            if (FindInUnlockedUpgrades(series) == null)
            {
                string sq = series.assetName;
                
                if (sq.StartsWith("career="))
                {
                    int goalValue = System.Convert.ToInt32(sq.Substring(7));
                    
                    if (points >= goalValue)
                    {
                        doesItUnlock = true;
                        UnlockedUpgrade su = AddUnlockUpgrade(series, true);
                        if (su != null)
                            su.isPurchased = true;
                        checkStep = true;
                    }
                }
                
                // checkStep and doesItUnlock are always set together, so doesItUnlock is true
                // inside this block.
                if (checkStep)
                {
                    foreach (Upgrade race in raceList)
                    {
                        if (series.id == race.prerequisiteId)
                        {
                            // Checked before AddUnlockUpgrade below; after that call every race
                            // would already have a record.
                            if (doesItUnlock && FindInUnlockedUpgrades(race) == null)
                            {
                                firstRace = race;
                            }

                            UnlockedUpgrade ru = AddUnlockUpgrade(race, true);
                            if (ru != null)
                                ru.isPurchased = true;

                            List<Upgrade> goalsList = GetUpgradesByPrerequisite(race.id);

                            foreach (Upgrade goal in goalsList)
                            {
                                if (goal.type == eUpgradeType.GOAL_DESTROYER || goal.type == eUpgradeType.GOAL_TRICKSTER || goal.type == eUpgradeType.GOAL_SPEEDSTER)
                                {
                                    // Goals receive unlock records with isPurchased false, which
                                    // CountGoalsCompleted does not count as completed.
                                    UnlockedUpgrade g = AddUnlockUpgrade(goal, true);

                                    if (g != null)
                                        g.isPurchased = false;
                                        
                                }
                            }
                        }
                    }
                }
            }

        }

        return firstRace;
    }
    
    public void UnlockRacesDebug()
    {
        // Debug helper. It grants every series, unlocks all RACE_V2 races as purchased and their
        // goals as unpurchased, sets coins to 999999 and sets debugUnlockAllCars. Each call flips
        // hasFullGame, so a second call restores it.
        List<Upgrade> serieses = GetUpgradesByType(eUpgradeType.RACE_SERIES);
        foreach (Upgrade series in serieses)
        {
            if(series != null)
            {
                // GiveUpgrade pays any costs the series carries, or unlocks the series or its
                // prerequisite as purchased when it is free.
                GiveUpgrade(series);
            }
        }
        
        List<Upgrade> raceList = GetUpgradesByType(eUpgradeType.RACE_V2);
        foreach (Upgrade race in raceList)
        {
            UnlockedUpgrade u = AddUnlockUpgrade(race, true);
            if(u != null)
                u.isPurchased = true;
            
            List<Upgrade> goalsList = GetUpgradesByPrerequisite(race.id);
            foreach (Upgrade goal in goalsList)
            {
                if (goal.type == eUpgradeType.GOAL_DESTROYER || goal.type == eUpgradeType.GOAL_TRICKSTER || goal.type == eUpgradeType.GOAL_SPEEDSTER)
                {
                    UnlockedUpgrade g = AddUnlockUpgrade(goal, true);
                    if(g != null)
                        g.isPurchased = false;
                }
            }
        }
        currentPlayer.coins = 999999;
        debugUnlockAllCars = true;
        
        currentPlayer.hasFullGame = !currentPlayer.hasFullGame;
        savegame.dirty = true;
    }

    //We want to highlight career series only
    public List<oobUISinglePlayerRaceInfo> GenerateSinglePlayerRaceListForSeries(Upgrade series)
    {

        // Builds the entries for one series, ordered along their prerequisite chain, and links
        // each entry to its parent through prerequisiteRaceInfo.
        List<Upgrade> raceList = GetUpgradesByType(eUpgradeType.RACE_V2);
        List<oobUISinglePlayerRaceInfo> finalList = null;

        if (series == null)
        {
            series = GetUpgrade(15140); //The Town Square.  Jank
        }

        UnlockSeriesBasedOnPoints(totalGoalsCompleted);//Makes sure we show the newly unlocked races

        if (raceList.Count > 0)
        {
            List<oobUISinglePlayerRaceInfo> localList = new List<oobUISinglePlayerRaceInfo>(raceList.Count);

            foreach (Upgrade race in raceList)
            {
                if (race.prerequisiteId == series.id) //Only list the races in the selected series
                {
                    oobUISinglePlayerRaceInfo info = GenerateRaceSinglePlayerRaceInfo(race, false);
                    if (info != null)
                    {
                        localList.Add(info);
                    }
                }
            }

            int targetPrerequisite = -1;
            oobUISinglePlayerRaceInfo lastInfo = null;
            finalList = new List<oobUISinglePlayerRaceInfo>(localList.Count);
            oobUISinglePlayerRaceInfo theNewInfo = null;
            
            // Depth-first walk. It finds an entry whose prerequisite equals the target, appends it
            // and makes its race id the next target. When nothing matches, it steps back through
            // prerequisiteRaceInfo and looks for another child of that entry, and it stops once it
            // steps back past the first entry. Example: A(-1), B(A), C(A) gives A, B, then a miss
            // on B steps back to A and finds C, so the order is A, B, C.
            do
            {
                theNewInfo = localList.Find(r => r.race.prerequisiteId == targetPrerequisite);
                if (theNewInfo != null)
                {
                    theNewInfo.prerequisiteRaceInfo = lastInfo;
                    finalList.Add(theNewInfo);
                    localList.Remove(theNewInfo);
                    targetPrerequisite = theNewInfo.GetRaceUpgradeId();
                    lastInfo = theNewInfo;
                }
                else
                {
                    if (lastInfo != null)
                    {
                        lastInfo = lastInfo.prerequisiteRaceInfo;
                    }


                    if (lastInfo != null)
                    {
                        targetPrerequisite = lastInfo.GetRaceUpgradeId();
                    }
                    else
                    {
                        targetPrerequisite = -1;
                    }
                }
                
            } while (lastInfo != null || theNewInfo != null);
            
            
            // Entries the walk never reached, for example those whose prerequisite matched no
            // target, are appended in catalogue order.
            foreach (oobUISinglePlayerRaceInfo dandy in localList)
            {
                finalList.Add(dandy);
            }
        }
        // Null when there are no RACE_V2 upgrades at all.
        return finalList;
    }

    // We have to do this because the series aren't oriented in the right direction to use the same recursive method as the race list

    public int GetSeriesUpgradeID(int thePrereqID)
    {
        // Returns the id of the first RACE_SERIES upgrade whose prerequisite is thePrereqID, or
        // -1. This steps from one series to the series that names it as its prerequisite.
        List<Upgrade> allUpgrades = GetUpgradesByPrerequisite(thePrereqID);
        foreach (Upgrade u in allUpgrades)
        {
            if (u.type == eUpgradeType.RACE_SERIES)
            {
                return u.id;
            }
        }
        return -1;
    }

    public List<oobUISinglePlayerRaceInfo> GenerateSinglePlayerRaceList(bool getTutorials)
    {
        // Builds the full race list. Tutorials come from RACE upgrades, and the career list comes
        // from RACE_V2 upgrades after series are unlocked for the cached goal count. Ordering uses
        // the same backtracking walk as the per-series list.
        List<Upgrade> raceList;
        
        if (getTutorials)
        {
            raceList = GetUpgradesByType(eUpgradeType.RACE);
        }
        else
        {
            raceList = GetUpgradesByType(eUpgradeType.RACE_V2);
            UnlockSeriesBasedOnPoints(totalGoalsCompleted);
        }

        List<oobUISinglePlayerRaceInfo> finalList = null;
        
        if (raceList.Count > 0)
        {
            List<oobUISinglePlayerRaceInfo> localList = new List<oobUISinglePlayerRaceInfo>(raceList.Count);

            foreach (Upgrade race in raceList)
            {
                oobUISinglePlayerRaceInfo info = GenerateRaceSinglePlayerRaceInfo(race, getTutorials);
                if (info != null)
                {
                    localList.Add(info);
                }
            }
            
            int targetPrerequisite = -1;
            if (!getTutorials)
            {
                // The career walk starts at the prerequisite of the RACE_V2 upgrade named
                // race_islandintro. If several match, the last one wins; if none does, the start
                // stays -1.
                List<Upgrade> startRules = GetUpgradesByAssetName("race_islandintro");
                foreach(Upgrade u in startRules)
                {
                    if(u == null)
                    {
                        continue;
                    }
                    else if(u.type == eUpgradeType.RACE_V2)
                    {
                        targetPrerequisite = u.prerequisiteId;
                    }
                }
            }
            oobUISinglePlayerRaceInfo lastInfo = null;
            finalList = new List<oobUISinglePlayerRaceInfo>(localList.Count);
            
            oobUISinglePlayerRaceInfo theNewInfo = null;
            
            do
            {
                theNewInfo = localList.Find(r => r.race.prerequisiteId == targetPrerequisite);
                if (theNewInfo != null)
                {
                    theNewInfo.prerequisiteRaceInfo = lastInfo;
                    finalList.Add(theNewInfo);
                    localList.Remove(theNewInfo);

                    // Unlike the per-series walk, the next target after a match is the series
                    // chained after the current target, not the matched race's id. Backtracking
                    // still targets race ids, and when no further series exists the target becomes
                    // -1.
                    targetPrerequisite = GetSeriesUpgradeID(targetPrerequisite);

                    lastInfo = theNewInfo;
                }
                else
                {
                    if (lastInfo != null)
                    {
                        lastInfo = lastInfo.prerequisiteRaceInfo;
                    }

                    if (lastInfo != null)
                    {
                        targetPrerequisite = lastInfo.GetRaceUpgradeId();
                    }
                    else
                    {
                        targetPrerequisite = -1;
                    }
                }
                
            } while (lastInfo != null || theNewInfo != null);
            
            
            foreach (oobUISinglePlayerRaceInfo dandy in localList)
            {
                finalList.Add(dandy);
            }
        }

         return finalList;
    }
    
    // kind of a copy paste from the ones above, has to be different since the pre req are set up differently for car lists
    public List<Upgrade> GenerateUpgradeListBasedOnCar(eUpgradeType type, int carId = -1)
    {
        // Keeps upgrades of the given type for carId, or for the current vehicle when carId is -1,
        // then orders them as a prerequisite chain.
        List<Upgrade> upgradesOfType = GetUpgradesByType(type);
        List<Upgrade> finalList = new List<Upgrade>();

        if (upgradesOfType.Count > 0)
        {
            foreach (Upgrade upgrade in upgradesOfType)
            {
                if (carId != -1)
                {
                    if (upgrade.vehicleId == carId)
                    {
                        finalList.Add(upgrade);
                    }
                }
                else if (upgrade.vehicleId == currentPlayer.GetCurrentVehicleId())
                {
                    finalList.Add(upgrade);
                }
            }

        }
        finalList = SortByPrereqId(finalList);
        return finalList;
    }
    
    // sort them so the upgrades are next to each other in order of what needs to be bought 
    private List<Upgrade> SortByPrereqId(List<Upgrade> unsorted)
    {
        // Starts from the first upgrade with prerequisiteId -1 and repeatedly appends the first
        // upgrade whose prerequisite is the last one appended, so only a single chain is returned.
        // Example: A(-1), B(A), C(B), D(A) gives A, B, C, and D is dropped. An empty list returns
        // empty.
        List<Upgrade> sorted = new List<Upgrade>();
        
        Upgrade theNewUpgrade = null;
        foreach (Upgrade uu in unsorted)
        {
            if (uu.prerequisiteId == -1)
            {
                theNewUpgrade = uu;
                sorted.Add(theNewUpgrade);
                break;
            }
        }
        
        // breaker counts every pass, including successful ones. After 101 passes the loop logs the
        // id it was searching from and stops, whether the chain is broken or just long.
        int breaker = 0;
        int iterator = 1;
        while (iterator < unsorted.Count)
        {
            foreach (Upgrade nu in unsorted)
            {
                if (nu.prerequisiteId == theNewUpgrade.id)
                {
                    theNewUpgrade = nu;
                    sorted.Add(theNewUpgrade);
                    iterator++;
                    break;
                }
            }
            breaker++;
            if (breaker > 100)
            {
                Debug.Log("we could not find the pre req for ID : " + theNewUpgrade.id);
                break;
            }
        }
        return sorted;
    }

	/// <summary>
	/// Forwards the race count to the savegame, as do the small wrappers below.
	/// </summary>
	protected void IncrementNumRacesLocal()
	{
		savegame.IncrementNumRaces();
	}

	protected void IncrementNumRacesWonLocal()
	{
		savegame.IncrementNumRacesWon();
	}

	protected void IncrementNumRacesOnlineLocal()
	{
		savegame.IncrementNumRacesOnline();
	}

	protected void IncrementNumConsecutiveRacesLocal()
	{
		savegame.IncrementNumConsecutiveRaces();
	}

	protected void ResetNumConsecutiveRacesLocal()
	{
		savegame.ResetNumConsecutiveRaces();
	}

    protected void IncrementNumGoalsCompleted()
    {
        // Passes a fresh count of purchased goals, which also refreshes totalGoalsCompleted.
        savegame.IncrementNumGoalsCompleted(CountGoalsCompleted());
    }
    
	public void IncrementNumConsecutiveDaysPlayedLocal()
	{
		savegame.IncrementNumConsecutiveDaysPlayed();
	}

    public void ProcessFriendsBonus()
    {
        // Starts the crew bonus request at most once per calendar day. It is skipped when steam is
        // set, while a request is running, or when there is no network.
        if(steam || crewBonusRequestRunning)
            return;

        System.DateTime lastProcessTime = currentPlayer.lastCrewBonusProcessTime;
        // Both times are cut to midnight, so only calendar days are compared. Example: last run at
        // 23:50 and now 00:10 the next day gives Days of 1, and the request runs after only 20
        // minutes.
        lastProcessTime = lastProcessTime.Subtract(lastProcessTime.TimeOfDay); //Ignore anything after the 'day' in the date, we only care about day accuracy

        System.DateTime now = System.DateTime.Now;
        System.DateTime today = now.Subtract(now.TimeOfDay);
        TimeSpan differenceFromLastProcessed = today.Subtract(lastProcessTime);
        if(Application.internetReachability != NetworkReachability.NotReachable && differenceFromLastProcessed.Days > 0) //Only process Crew Bonus once per day
        {
            // Set before the coroutine starts so a second call cannot start another request; the
            // coroutine clears it on both the error path and the success path.
            crewBonusRequestRunning = true;
            StartCoroutine(_ProcessCrewBonus(now));
        }
    }

    private IEnumerator _ProcessCrewBonus(System.DateTime now)
    {
        // Sends the crew ids in a signed JSON command, then flags each crew member the server
        // lists as recently played. On success it records the day and marks the bonus unclaimed
        // even when nobody played. On error neither is changed, so a later ProcessFriendsBonus
        // call tries again.
        System.Text.StringBuilder strCrewIds = new System.Text.StringBuilder();
        foreach(PlayerFacebookFriend friend in facebookCrew)
        {
            strCrewIds.Append(friend.facebookId).Append(",");
        }
        // Example: ids a and b give "a,b"; an empty crew gives an empty string.
        string crewIds = strCrewIds.ToString().TrimEnd(new char[]{','});

        // Extra commands from GenerateAdditionalServerUpdateCommands are joined into the same JSON
        // array after this one.
        string postJson = "[ {\"command\":\"GetFriendsPlayRecently\",\"id\":\"" + PrimaryUserId + "\",\"friends\":\"" + crewIds + "\"}" + GenerateAdditionalServerUpdateCommands() + "]";

        bool changed = false;

    #region Server_Call
        WWW request = WWWPostSignedJson(postJson, true, string.Empty);

        yield return request;
    #endregion
        
        if(request.error != null)
        {
            Debug.Log("[WWW] request error: " + request.error);
            request.Dispose();
            request = null;
        }
        else
        {
            if (OOB.environment != OOB.Environment.PROD)
            {
                Debug.Log("[WWW] returned data" + request.text);
            }
            
            JsonReader myReader = new JsonReader(request.text);
            request.Dispose();
            request = null; //Do some clean up.

            // The friendsWhoPlayRecently field is read from every response in the array.
            FriendsWhoPlayResponseArray responseData = (FriendsWhoPlayResponseArray)myReader.Deserialize(typeof(FriendsWhoPlayResponseArray));

            if(responseData != null && responseData.responses != null)
            {
                foreach(FriendsWhoPlayResponse response in responseData.responses)
                {
                    string crewRecentList = response.friendsWhoPlayRecently;

                    if(crewRecentList != null && crewRecentList.Length > 0)
                    {
                        string[] crewRecentListSplit = crewRecentList.Split(new char[]{','});

                        foreach(string crew in crewRecentListSplit)
                        {
                            PlayerFacebookFriend friend;
                            if(facebookCrew.TryGetValue(crew, out friend))
                            {
                                // changed becomes true only for newly flagged crew members; flags
                                // are never cleared here.
                                if(!friend.recentlyPlayed)
                                {
                                    friend.recentlyPlayed = true;
                                    changed = true;
                                }
                            }
                        }
                    }
                }
            }
            // Stores the time the request started, not the time the response arrived.
            currentPlayer.lastCrewBonusProcessTime = now;
            currentPlayer.crewBonusUnclaimed = true;
            savegame.dirty = true;
        }
        crewBonusRequestRunning = false;

        // Listeners are notified only when a crew flag actually changed.
        if (changed)
        {
            OnPlayerDataChangedParams dataChangedParams = new OnPlayerDataChangedParams();
            dataChangedParams.crewBonusChanged = true;
            OOB.BroadcastAll("onPlayerDataChanged", dataChangedParams);
        }
        
    }

    public int GetAndClaimFriendBonus(out int rewardedMoolah)
    {
        // Pays the crew bonus at most once per processed day. With nothing unclaimed it returns -1
        // and zero moolah. Otherwise it adds the tiered coins, clears the flag and returns how
        // many crew played recently. Ten or more pay 550 each, so 12 gives 6600; below ten a fixed
        // table applies, so 3 gives 2700.
        if (!currentPlayer.crewBonusUnclaimed)
        {
            rewardedMoolah = 0;
            return -1;
        }

        int count = facebookCrew.CountRecentPlayers();
        int bonusMoolah = 0;

        //Number of recently played crew with bonus moolah
        if (count >= 10) { bonusMoolah = 550 * count; }
        else if (count >= 9) { bonusMoolah = 5400; }
        else if (count >= 8) { bonusMoolah = 5200; }
        else if (count >= 7) { bonusMoolah = 4900; }
        else if (count >= 6) { bonusMoolah = 4500; }
        else if (count >= 5) { bonusMoolah = 4000; }
        else if (count >= 4) { bonusMoolah = 3400; }
        else if (count >= 3) { bonusMoolah = 2700; }
        else if (count >= 2) { bonusMoolah = 1900; }
        else if (count >= 1) { bonusMoolah = 1000; }
        else { bonusMoolah = 0; }

        rewardedMoolah = bonusMoolah;
        currentPlayer.coins += bonusMoolah;
        currentPlayer.crewBonusUnclaimed = false;
        savegame.dirty = true;

        return count;
    }

	public int GetVehicleUseCount(string vehicleName)
	{
		return savegame.GetVehicleUseCount(vehicleName);
	}
	
	protected void IncrementVehicleUseCountsLocal(string vehicleName)
	{
		savegame.IncrementVehicleUseCounts(vehicleName);
	}

	public void UpdateTicketsLocal(int newTickets)
	{
		savegame.UpdateTickets(newTickets);
	}

	public void IncrementNumPaywallViews()
	{
		savegame.IncrementNumPaywallViews();
	}

	public void GivePlayerFullGame(bool isRestore)
	{
        //Send off a Purchase Success event if the Given Player doens't have the full game
        if (!CurrentPlayer.GetHasFullGame())
        {
            // Only a player who does not already own the game produces a purchase event, so a
            // repeated call for an owner sends none.
            this.Analytics.PaywallPurchaseSucceeded(isRestore);
        }
	    savegame.GivePlayerFullGame();
	    Upgrade buyGame = GetUpgradeByAssetName("gamePurchase_bonus");

	    if (buyGame != null)
	    {
	    	// Runs on every call, restores included. The bonus pays again each time unless it is a
	    	// one-shot reward that is already recorded as purchased.
	    	GiveUpgrade(buyGame);
	    }
	    else
	    {
	    	Debug.Log("could not find the bonus moolah upgrade");
	    }
       
        OnPlayerDataChangedParams p = new OnPlayerDataChangedParams();
        p.playerPersonalDataChanged = true;
        OOB.BroadcastAll("onPlayerDataChanged", p);
    }
    
    public void SetPlayerHasFullGameDebug()
    {
        savegame.GivePlayerFullGame();
    }

	public int GetCurrentExperience()
	{
		// Returns XP earned within the current level: total XP minus the threshold at index
		// level-1. Example: level 3 with experienceLevels[2].experience of 900 and 1000 total XP
		// gives 100. Level 0 returns the total, and without a table the threshold stays 0.
		int currentLevel = CurrentPlayer.GetXpLevel();
		int minXp = 0;

		if (experienceLevels != null)
			minXp = experienceLevels[currentLevel > 0 ? currentLevel - 1 : 0].experience;

		if (currentLevel == 0)
			return CurrentPlayer.GetXp();

        return CurrentPlayer.GetXp() - minXp;
	}

	public void SetMusicDisabled(bool disabled)
	{
		// Stored in the profile when useSavefile is set; otherwise stored in the PlayerPrefs key
		// "Music" as 0 for disabled and 1 for enabled.
		if(useSavefile)
		{
			currentPlayer.musicDisabled = disabled;
			savegame.dirty = true;
		}
		else
		{
			if (disabled)
			{
				PlayerPrefs.SetInt("Music", 0);
			}
			else
			{
				PlayerPrefs.SetInt("Music", 1);
			}
		}
	}

	public void SetSfxDisabled(bool disabled)
	{
		// Same storage split as music, using the "SFX" key.
		if(useSavefile)
		{
			currentPlayer.sfxDisabled = disabled;
			savegame.dirty = true;
		}
		else
		{
			if (disabled)
			{
				PlayerPrefs.SetInt("SFX", 0);
			}
			else
			{
				PlayerPrefs.SetInt("SFX", 1);
			}
		}
	}

	public bool GetMusicDisabled()
	{
		if(useSavefile)
		{
			return currentPlayer.musicDisabled;
		}
		else
		{
			// GetInt returns 0 for a missing key, so with no stored preference music reads as
			// disabled.
			if (PlayerPrefs.GetInt("Music") == 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}

	public bool GetSfxDisabled()
	{
		if(useSavefile)
		{
			return currentPlayer.sfxDisabled;
		}
		else
		{
			// As with music, a missing "SFX" key reads as disabled.
			if (PlayerPrefs.GetInt("SFX") == 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}

	public int CountMostCrewMembers()
	{
		return savegame.CountMostCrewMembers();
	}

	public int GetLastCrewUnlockCount()
	{
		return savegame.lastCrewUnlockCount;
	}

	public void UpdateLastCrewUnlockCount()
	{
		savegame.UpdateLastCrewUnlockCount();
	}

	public void SetControlTypeIndex(int controlEnum)
	{
		// Also raises controlTypeDirty, which stays set until SetControlDirty clears it.
		currentPlayer.controlTypeIndex = controlEnum;
		currentPlayer.controlTypeDirty = true;
		savegame.dirty = true;
	}

	public bool IsControlDirty()
	{
		return currentPlayer.controlTypeDirty;
	}

	public void SetControlDirty(bool b)
	{
		// Unlike SetControlTypeIndex, this does not flag the savegame for writing.
		currentPlayer.controlTypeDirty = b;
	}
	
	protected void Update ()
	{
		float a = Time.realtimeSinceStartup;
		// Unity calls Update once per frame, so SaveSavegame is called every frame.
		SaveSavegame();
	}

	public bool CheckTicketsForNextEvent(int ticketsForEvent, bool showBuyMenuIfNotEnoughTickets = true)
	{
		// Passes when the player has enough tickets or tickets are not required. Otherwise it can
		// broadcast OutOfTicketsOpenMenu and returns false. No tickets are spent here.
		if (CurrentPlayer.GetTickets() >= ticketsForEvent || !requireTickets)
		{
			return true;
		}

		if (showBuyMenuIfNotEnoughTickets)
		{
			OOB.BroadcastAll("OutOfTicketsOpenMenu", null);
		}
		return false;
	}
	

	private IEnumerator LoadVersionNumber(PlayerProfileData playerProfileData)
	{
		int versionMajorNumber = 0;
		int versionMinorNumber = 0;
		int netVersionMajorNumber = 0;
		int netVersionMinorNumber = 0;
		
		Debug.Log("Checking Build Version");
		string fullurl = SystemAssets.GetFullPath("BuildVersion.txt");
		fullurl = "file://" + fullurl;
		if (OOB.environment == OOB.Environment.DEV)
		{
			Debug.Log("Build Version url: " + fullurl);
		}
		
		WWW request = new WWW(fullurl);
		yield return request;
		
		if(request.error != null)
		{
			Debug.Log("Error loading BuildVersion.txt: " + request.error);
			request.Dispose();
			request = null;
		}
		else
		{
			// Splits on CRLF or LF, so either line ending parses. Int32.Parse throws on a
			// malformed number, which stops the coroutine before the strings are set.
			string[] lines = request.text.Split(new string[]{"\r\n","\n"}, StringSplitOptions.None);
			request.Dispose();
			request = null;
			
			foreach(string line in lines)
			{
				// StartsWith anchors at the line start, so NET_ lines never match the plain
				// VERSION_ branches.
				if(line.StartsWith("VERSION_MAJOR_NUMBER "))
				{
					versionMajorNumber = Int32.Parse(line.Substring("VERSION_MAJOR_NUMBER ".Length));
				}
				else if(line.StartsWith("VERSION_MINOR_NUMBER "))
				{
					versionMinorNumber = Int32.Parse(line.Substring("VERSION_MINOR_NUMBER ".Length));
				}
				else if(line.StartsWith("NET_VERSION_MAJOR_NUMBER "))
				{
					netVersionMajorNumber = Int32.Parse(line.Substring("NET_VERSION_MAJOR_NUMBER ".Length));
				}
				else if(line.StartsWith("NET_VERSION_MINOR_NUMBER "))
				{
					netVersionMinorNumber = Int32.Parse(line.Substring("NET_VERSION_MINOR_NUMBER ".Length));
				}
			}
		}
		
		playerProfileData.versionNumberString = versionMajorNumber.ToString() + "." + versionMinorNumber.ToString("D4");
		
		playerProfileData.netVersionNumberString = netVersionMajorNumber.ToString() + "." + netVersionMinorNumber.ToString("D4");
		
		Debug.Log("versionNumberString == " + versionNumberString + ", netVersionNumberString == " + netVersionNumberString);
		
		// The quick-match name puts an underscore before the network version; the friends-match
		// name appends it directly.
		oobNetworkGameNameQuickMatch = oobNetworkGameNameBaseQuickMatch + "_" + netVersionNumberString;

		oobNetworkGameNameFriendsMatch = oobNetworkGameNameBaseFriendsMatch + netVersionNumberString;
	}

    public int CountOnlineFriends()
    {
        // Counts friends that report online; null entries are skipped, and a null map gives 0.
        int onlineFriendsCount = 0;

        if (facebookAllFriends != null)
        {
            foreach (PlayerFacebookFriend friend in facebookAllFriends)
            {
                if (friend != null && friend.IsOnline())
                {
                    onlineFriendsCount ++;
                }
            }
        }

        return onlineFriendsCount;
    }

    public int CountInGameFriends()
    {
        int onlineFriendsCount = 0;

        if (facebookAllFriends != null)
        {
            foreach (PlayerFacebookFriend friend in facebookAllFriends)
            {
                if (friend != null && friend.IsInGame())
                {
                    onlineFriendsCount++;
                }
            }
        }

        return onlineFriendsCount;
    }
    
    public int CountFriends()
    {
        // Unlike the counters above, this does not check facebookAllFriends for null.
        return facebookAllFriends.Count;
    }

	public void BuyGamePressedFromPaywall()
	{
		// Calls BuyGame and then logs the confirm action with a paywall-specific label;
		// BuyGamePressed below logs a plain label.
		BuyGame();

		this.Analytics.PlayerAction("Paywall", "Purchase Confirm from paywall");
	}

	public void BuyGamePressed()
	{
		BuyGame();

		this.Analytics.PlayerAction("Paywall", "Purchase Confirm");
	}

	private void BuyGame()
	{
	}
}
