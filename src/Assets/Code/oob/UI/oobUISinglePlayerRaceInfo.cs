using UnityEngine;

// Information needed to populate the race info panel that should appear when you select a particular race
public class oobUISinglePlayerRaceInfo : IUIRaceInfoData
{	
	public readonly Upgrade race;
	// Don't necessarily need this since we have the race list of goals, but we may want to pass in some different images
	public readonly Upgrade[] goals = new Upgrade[5];
	public readonly bool[] goalsCompleted = new bool[5];
	public readonly bool unlocked;
	public oobUISinglePlayerRaceInfo prerequisiteRaceInfo;

	public oobUISinglePlayerRaceInfo(Upgrade race, bool unlocked, Upgrade[] pGoals, bool[] pGoalsCompleted)
	{
		this.race = race;
		this.unlocked = unlocked;
		for (byte i = 0; i < 5; i++)
		{
			if (pGoals != null)
			{
				goals[i] = pGoals[i];
			}
			else
			{
				goals[i] = null;
			}
			if (pGoalsCompleted != null)
			{
				goalsCompleted[i] = pGoalsCompleted[i];
			}
			else
			{
				goalsCompleted[i] = false;
			}
		}
	}

	#region IUIRaceInfoData
	void Start()
	{
	}

	public string GetRaceAssetName()
	{
		return race.assetName;
	}

	public int GetRaceUpgradeId()
	{
		return race.id;
	}
	
	public int GetRacePreRequisiteId()
	{
		return race.prerequisiteId;
	}
	
	public bool GetUnlocked()
	{
		return unlocked;
	}
	
	// which is 0 based
	public int GetRaceGoalId(int which)
	{
		return goals[which] != null ? goals[which].id : -1;
	}
	#endregion
	
}
