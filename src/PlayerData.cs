/*
 * Extends Player with progress, currency, settings and streak fields, and adds getters that return
 * each field unchanged. JsonFx attributes shape the serialized form. tickets is tied through
 * JsonSpecifiedProperty to GameSupportsTickets, which reads the static
 * PlayerProfileData.requireTickets, so tickets is written only when that flag is true.
 * GameSupportsTickets and controlTypeDirty are excluded from JSON.
 */
using System;
using System.Reflection;
using JsonFx.Json;

[Obfuscation(Exclude = true)]
public class PlayerData : Player {
	public string fullname;
	public int xp;
	public int xpLevel;
	public int coins;
	public int cash;
	
	[JsonSpecifiedProperty("GameSupportsTickets")]
	public int tickets;
	
	[JsonIgnore]
	public bool GameSupportsTickets {
		get { return PlayerProfileData.requireTickets; }
	}

	public int currentVehicle;
	public int numRaces;
	public bool liked;
	public bool hasFullGame;
	public string proxy;
	public string locale;
	public long lastUpdated;
	public int controlTypeIndex;
	/// <summary>
	/// Because this flag is excluded from JSON, it never round-trips: a freshly deserialized
	/// PlayerData always starts with false.
	/// </summary>
	[JsonIgnore]
	public bool controlTypeDirty;
	public bool musicDisabled;
	public bool sfxDisabled;
	public int numRaceWins;
	public int numOnlineRaces;
	public bool wonLastRace;
	public int numConsecutiveWins;
	public int numConsecutiveDaysPlayed;
	/// <summary>
	/// Both DateTime fields default to DateTime.MinValue when no value is ever assigned.
	/// </summary>
	public DateTime playedStreakDateStart;
	public DateTime lastCrewBonusProcessTime;
	public bool crewBonusUnclaimed;
	public int numPaywallViews;

	public string GetProxy() { return proxy; }
	public int GetXp() { return xp; }
	public int GetXpLevel() { return xpLevel; }
	public int GetCoins() { return coins; }
	public int GetCash() { return cash; }
	public int GetTickets() { return tickets; }
	public int GetCurrentVehicleId() { return currentVehicle; }
	public int GetNumRaces() { return numRaces; }
	public int GetNumOnlineRaces() { return numOnlineRaces; }
	public int GetNumPaywallViews() { return numPaywallViews; }
	public bool GetLiked() { return liked; }
	public bool GetHasFullGame() { return hasFullGame; }
	public long GetLastUpdated() { return lastUpdated; }
	public int GetControlIndex() { return controlTypeIndex; }	
}
