/*
 * Describes races for the challenge screens through IUIRaceInfoData. oobUIChallengeRaceInfo wraps
 * a race Upgrade together with the challenge's owner, expiry, entrant count, reward and vehicle
 * setup, and takes its asset name and id from that race Upgrade. oobUIChallengeRandomAddRaceInfo
 * stands for a random pick and answers "Random" with id -1. Both report themselves as unlocked.
 */
using UnityEngine;

public class oobUIChallengeRaceInfo : IUIRaceInfoData
{
	public readonly Upgrade race;
	public readonly string challengeId;
	public readonly string ownerId;
	public readonly string ownerName;
	public int expiresIn;
	public readonly int numEntrants;
	public readonly Upgrade reward;
	public readonly Upgrade vehicle;
	public int[] vehicleUpgrades;
	public int[] vehicleCustomize;
	public int vehicleUseCount;

	/// <summary>
	/// The array arguments come customize first and upgrades second. They are stored as the same
	/// array references, not copied, and expiresInMinutes is kept in minutes.
	/// </summary>
	public oobUIChallengeRaceInfo(Upgrade race, string challengeId, string ownerId, string ownerName, int expiresInMinutes, int numEntrants, Upgrade reward, Upgrade vehicle, int[] carCustomize, int[] carUpgrades, int useCount)
	{
		this.race = race;
		this.challengeId = challengeId;
		this.ownerId = ownerId;
		this.ownerName = ownerName;
		this.expiresIn = expiresInMinutes;
		this.numEntrants = numEntrants;
		this.reward = reward;
		this.vehicle = vehicle;
		this.vehicleUpgrades = carUpgrades;
		this.vehicleCustomize = carCustomize;
		vehicleUseCount = useCount;
	}

	#region IUIRaceInfoData

	public string GetRaceAssetName()
	{
		return race.assetName;
	}

	public int GetRaceUpgradeId()
	{
		return race.id;
	}
	
	public bool GetUnlocked()
	{
		return true;
	}
	
	#endregion
}

public class oobUIChallengeRandomAddRaceInfo : IUIRaceInfoData
{
	public oobUIChallengeRandomAddRaceInfo()
	{
	}

	#region IUIRaceInfoData

	public string GetRaceAssetName()
	{
		return "Random";
	}

	public int GetRaceUpgradeId()
	{
		return -1;
	}
	
	public bool GetUnlocked()
	{
		return true;
	}
	#endregion
}
