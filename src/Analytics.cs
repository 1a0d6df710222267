/*
 * Builds string-keyed parameter dictionaries for game events and passes each one, with an event
 * name, to the private logEvent, logEventWithParameters or endTimedEvent methods. Those events
 * cover first run, race start, finish and quit, purchases, the rating popup, the paywall and
 * in-app items. Awake caches the locale once. Most event methods read the current player's stats
 * through GetComponent<PlayerProfileData>(), so that component must sit on the same GameObject.
 * RaceStarted opens a timed "Race" event, and RaceFinished closes it before logging "Race End".
 * All three race methods share DetermineRaceType to label the mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;

public class Analytics : MonoBehaviour {

	/// <summary>
	/// Set once in Awake and read by most event methods; it is null if an event method runs before
	/// Awake.
	/// </summary>
	private string locale;
	
	private void Awake() {
		// Culture name with hyphens swapped for underscores, e.g. "en-US" becomes "en_US".
		this.locale = ApplicationUtils.GetLocale();

		// Writes 1 only while the key is absent or 0, so every later launch finds it already set.
		if (PlayerPrefs.GetInt("analy_inst", 0) == 0) PlayerPrefs.SetInt("analy_inst", 1);
	}
	
	private void OnDestroy() {
	}

	public void GameFirstRun() {
		PlayerProfileData playerProfileData = GetComponent<PlayerProfileData>();

		Dictionary<string,string> parameters = new Dictionary<string, string> { 
			{ "locale", this.locale },
			{ "lang", Language.PreferredLanguage().ToString() }
		};
		// Untimed, and carries only locale and language.
		logEventWithParameters("FirstRun", parameters, false);
	}
	
	public void RaceStarted(string raceName, string session = null, bool isRestart = false, string challengeId = null, int numPlayers = 1) {
		// Stays "unknown" when the stored index matches none of the five listed control types.
		string controls = "unknown";
		PlayerProfileData playerProfileData = GetComponent<PlayerProfileData>();
		// GetControlIndex returns the raw int field, so each enum case is cast to int for the
		// comparison.
		switch (playerProfileData.CurrentPlayer.GetControlIndex()) {
		case(int)eControlType.TILT_AUTO:
			controls = "Tilt Auto"; break;
		case(int)eControlType.TILT_MANUAL:
			controls = "Tilt Manual"; break;
		case(int)eControlType.TOUCH:
			controls = "Touch"; break;
		case(int)eControlType.KEYBOARD:
			controls = "Keyboard"; break;
		case(int)eControlType.CONTROLLER:
			controls = "Controller"; break;
		}
		string mode = DetermineRaceType(raceName, challengeId, session);
		
		// "restart" is written as lowercase "true"/"false", while "fullgame" uses bool.ToString()
		// and so gives "True"/"False".
		Dictionary<string,string> parameters = new Dictionary<string, string> { 
			{ "race", raceName },
			{ "mode", mode },
			{ "restart", isRestart ? "true" : "false" },
			{ "controls", controls },
			{ "fullgame", playerProfileData.CurrentPlayer.GetHasFullGame().ToString() },
			{ "locale", this.locale },
			{ "lang", Language.PreferredLanguage().ToString() }
		};
		// timed is true here, which marks the start of the "Race" event that RaceFinished later
		// ends through endTimedEvent("Race").
		logEventWithParameters("Race", parameters, true);
	}
	
	public void RaceFinished(RaceResults results, string challengeOwnerId, string session, int coinsEarnt, int goalsUnlocked) {
		PlayerProfileData playerProfileData = GetComponent<PlayerProfileData>();
		// challengeOwnerId fills the challengeId slot, so any non-null owner labels the race "time
		// trial".
		string mode = DetermineRaceType(results.raceName, challengeOwnerId, session);
		// Completed-goal count at call time, reused in both dictionaries below.
		int goalsTotal = playerProfileData.CountGoalsCompleted();
		
		Dictionary<string,string> parameters = new Dictionary<string, string> { 
			{ "race", results.raceName },
			{ "mode", mode },
			{ "vehicle", results.vehicle },
			{ "time", results.time.ToString() },
			{ "position", results.position.ToString() },
			{ "coins earnt", coinsEarnt.ToString() },
			{ "goals total", goalsTotal.ToString() },
			{ "fullgame", playerProfileData.CurrentPlayer.GetHasFullGame().ToString() },
			{ "goals unlocked", goalsUnlocked.ToString() }
		};
			
		// The timed "Race" event is ended first, then "Race End" is logged with the same
		// dictionary, which has no locale or lang keys.
		endTimedEvent("Race", parameters);
		logEventWithParameters("Race End", parameters, false);
		
		// The "Goals" event fires only when at least one goal was unlocked. parameters is
		// reassigned to a new dictionary, so the one already passed above is left as it was.
		if (goalsUnlocked > 0) {
			parameters = new Dictionary<string, string> { 
				{ "goals total", goalsTotal.ToString() }
			};
			logEventWithParameters("Goals", parameters, false);
		}
	}
	
	public void RaceQuitToHome(string raceName, float raceTime, int position, string challengeOwnerId, string session) {
		PlayerProfileData playerProfileData = GetComponent<PlayerProfileData>();
		string mode = DetermineRaceType(raceName, challengeOwnerId, session);
		
		Dictionary<string,string> parameters = new Dictionary<string, string> { 
			{ "race", raceName },
			{ "mode", mode },
			{ "time", raceTime.ToString() },
			{ "position", position.ToString() },
			{ "fullgame", playerProfileData.CurrentPlayer.GetHasFullGame().ToString() },
			{ "locale", this.locale },
			{ "lang", Language.PreferredLanguage().ToString() }
		};
		logEventWithParameters("Race Quit", parameters, false);
	}
	
	/// <summary>
	/// Checks run in priority order: challengeId, then session, then the raceName prefix. With
	/// challengeId null, session "a_b" gives "online friends" and session "ab" gives "online
	/// world". With both null, "tutorial_1" gives "tutorial" and anything else gives "career". A
	/// null raceName with both null throws at StartsWith.
	/// </summary>
	private string DetermineRaceType(string raceName, string challengeId, string session) {
		string mode;
		
		if (challengeId != null) {
			mode = "time trial"; 
		} else if (session != null) {
			if (session.Contains("_")) {
				mode = "online friends";
			} else {
				mode = "online world";
			}
		} else if (raceName.StartsWith("tutorial")) {
			mode = "tutorial";
		} else {
			mode = "career";
		}
		
		return mode;
	}

	/// <summary>
	/// The ordinals 0 to 3 turn numeric button strings into names, and LAST (4) is the exclusive
	/// upper bound checked in RatingPopupButton.
	/// </summary>
	private enum RatingPopupButtons {
		Later,
		Rate,
		NeverAgain,
		Report,

		LAST
	}

	public void PlayerAction(string category, string action) {
		PlayerProfileData playerProfileData = GetComponent<PlayerProfileData>();			
		Dictionary<string,string> parameters = new Dictionary<string, string> { 
			{ "offline races", playerProfileData.CurrentPlayer.GetNumRaces().ToString() },
			{ "online races", playerProfileData.CurrentPlayer.GetNumOnlineRaces().ToString() },
			{ "goals", playerProfileData.CountGoalsCompleted().ToString() },
			{ "fullgame", playerProfileData.CurrentPlayer.GetHasFullGame().ToString() },
			{ "locale", this.locale },
			{ "lang", Language.PreferredLanguage().ToString() }
		};
		// The event name joins both parts, e.g. ("PlayerList", "Sent Email") becomes "PlayerList -
		// Sent Email".
		logEventWithParameters(category + " - " + action, parameters, false);
	}

	public void UpgradePurchase(Upgrade upgrade) {
		// Vehicle upgrades go to VehiclePurchase, so they log under "Vehicle Purchase" rather than
		// "Upgrade Purchase".
		if (upgrade.type == eUpgradeType.VEHICLE) {
			VehiclePurchase(upgrade);
		} else {
			PlayerProfileData playerProfileData = GetComponent<PlayerProfileData>();
			Dictionary<string,string> parameters = new Dictionary<string, string> { 
				{ "upgrade", upgrade.name },
				{ "fullgame", playerProfileData.CurrentPlayer.GetHasFullGame().ToString() },
				{ "locale", this.locale },
				{ "lang", Language.PreferredLanguage().ToString() }
			};
			
			// A negative vehicleId skips the lookup. The "vehicle" key is added only when
			// GetUpgrade returns a non-null upgrade.
			if (upgrade.vehicleId >= 0) {
				Upgrade vehicle = playerProfileData.GetUpgrade(upgrade.vehicleId);
				if (vehicle != null) {
					parameters.Add("vehicle", vehicle.name);
				}
			}
			logEventWithParameters("Upgrade Purchase", parameters, false);
		}
	}
	
	private void VehiclePurchase(Upgrade upgrade) {
		PlayerProfileData playerProfileData = GetComponent<PlayerProfileData>();
		Dictionary<string,string> parameters = new Dictionary<string, string> { 
			{ "vehicle", upgrade.name },
			{ "fullgame", playerProfileData.CurrentPlayer.GetHasFullGame().ToString() },
			{ "locale", this.locale },
			{ "lang", Language.PreferredLanguage().ToString() }
		};
		logEventWithParameters("Vehicle Purchase", parameters, false);
	}
	
	public void GarageCustomizationPurchased(string vehicle, int finish, int stripe, int decal, int cost) {
		PlayerProfileData playerProfileData = GetComponent<PlayerProfileData>();
		// stripe and decal keep only their low byte, e.g. 515 (0x203) is logged as 3. finish is
		// logged unmasked.
		Dictionary<string,string> parameters = new Dictionary<string, string> { 
			{ "finish", finish.ToString() },
			{ "stripe", (stripe & 0xff).ToString() },
			{ "decal", (decal & 0xff).ToString() },
			{ "cost", cost.ToString() },
			{ "fullgame", playerProfileData.CurrentPlayer.GetHasFullGame().ToString() },
			{ "locale", this.locale },
			{ "lang", Language.PreferredLanguage().ToString() }
		};
		logEventWithParameters("Customization Purchase", parameters, false);
	}
	
	private void EmailSent() {
		// Routed through PlayerAction, so the event name becomes "PlayerList - Sent Email" with
		// the player stat parameters.
		PlayerAction("PlayerList", "Sent Email");
	}

	public void RatingPopupButton(string button) {
		PlayerProfileData playerProfileData = GetComponent<PlayerProfileData>();	
		Dictionary<string,string> parameters = new Dictionary<string, string> { 
			{ "offline races", playerProfileData.CurrentPlayer.GetNumRaces().ToString() },
			{ "online races", playerProfileData.CurrentPlayer.GetNumOnlineRaces().ToString() },
			{ "goals", playerProfileData.CountGoalsCompleted().ToString() },
			{ "paywall views", playerProfileData.CurrentPlayer.GetNumPaywallViews().ToString() },
			{ "fullgame", "true" },
			{ "locale", this.locale },
			{ "lang", Language.PreferredLanguage().ToString() }
		};
		int buttonIndex;

		// Only an integer from 0 to 3 is replaced by its enum name, e.g. "2" becomes "NeverAgain".
		// Strings such as "7", "-1" or "Later" pass through unchanged.
		if (int.TryParse(button, out buttonIndex) && buttonIndex >= 0 && buttonIndex < (int)RatingPopupButtons.LAST) {
			button = ((RatingPopupButtons)buttonIndex).ToString();
		}
		logEventWithParameters("Rate Popup - " + button, parameters, false);
	}
	
	public void PaywallPurchaseSucceeded(bool isRestore) {
		// A restore logs a bare event with no parameters. A new purchase logs the player's race,
		// goal and paywall-view counts.
		if (isRestore) {
			this.logEvent("Paywall - Restore");
		} else {
			PlayerProfileData playerProfileData = GetComponent<PlayerProfileData>();	
			Dictionary<string,string> parameters = new Dictionary<string, string> { 
				{ "offline races", playerProfileData.CurrentPlayer.GetNumRaces().ToString() },
				{ "online races", playerProfileData.CurrentPlayer.GetNumOnlineRaces().ToString() },
				{ "goals", playerProfileData.CountGoalsCompleted().ToString() },
				{ "paywall views", playerProfileData.CurrentPlayer.GetNumPaywallViews().ToString() },
				{ "fullgame", "true" },
				{ "locale", this.locale },
				{ "lang", Language.PreferredLanguage().ToString() }
			};
			this.logEventWithParameters("Paywall - Purchased", parameters, false);
		}
	}
	
	public void InAppPurchaseClicked(string productId, string currency, string cost) {
		PlayerProfileData playerProfileData = GetComponent<PlayerProfileData>();
		Dictionary<string,string> parameters = new Dictionary<string, string> {
			{ "productId", productId },
			{ "currency", currency },
			{ "price", cost },
			{ "fullgame", playerProfileData.CurrentPlayer.GetHasFullGame().ToString() },
			{ "locale", this.locale },
			{ "lang", Language.PreferredLanguage().ToString() }
		};
		this.logEventWithParameters("InApp - Item Selected", parameters, false);
	}
	
	public void InAppPurchaseSucceeded(int moolah, string productId) {
		PlayerProfileData playerProfileData = GetComponent<PlayerProfileData>();
		Dictionary<string,string> parameters = new Dictionary<string, string> {
			{ "productId", productId },
			{ "moolah", moolah.ToString() },
			{ "offline races", playerProfileData.CurrentPlayer.GetNumRaces().ToString() },
			{ "online races", playerProfileData.CurrentPlayer.GetNumOnlineRaces().ToString() },
			{ "goals", playerProfileData.CountGoalsCompleted().ToString() },
			{ "fullgame", playerProfileData.CurrentPlayer.GetHasFullGame().ToString() },
			{ "locale", this.locale },
			{ "lang", Language.PreferredLanguage().ToString() }
		};
		this.logEventWithParameters("InApp - Item Purchased", parameters, false);
	}

	private void logEvent(string e) {
	}

	private void logEventWithParameters(string e, Dictionary<string, string> parameters, bool timed) {
	}

	private void endTimedEvent(string e, Dictionary<string, string> parameters) {
	}
}
