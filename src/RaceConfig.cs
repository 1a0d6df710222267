/*
 * Keeps a race's AI racer configs in one list. Awake resets it, CreateDefaultAI and AddRacer
 * append to it, and the index getters read entries back by position, so indices follow insertion
 * order.
 */
using System.Collections.Generic;
using UnityEngine;

public class RaceConfig : MonoBehaviour {
	public List<RaceAIConfig> aiRacers;
	
	void Awake() {
		// Replaces any list set before Awake, such as one assigned in the Inspector, so racers
		// must be added after Awake runs; the capacity of 4 only presizes the list.
		aiRacers = new List<RaceAIConfig>(4);
	}
	
	// returns ai + player
	public int GetNumRacers() {
		return aiRacers.Count + 1;
	}
	
	public void CreateDefaultAI() {
		RaceAIConfig rc = new RaceAIConfig();
		rc.weaponUpgrades.allowDropPortal = true;
		rc.weaponUpgrades.allowMultipleBombs = true;
		rc.weaponUpgrades.allowMultipleRockets = true;
		aiRacers.Add(rc);
	}
	
	public void AddRacer(RaceAIConfig ai) {
		aiRacers.Add(ai);
	}

	public RaceAIConfig GetAIConfig(int idx) {
		DebugAssert.Assert(idx < aiRacers.Count, "Idx out of range, GetAIConfig()");
		return aiRacers[idx];
	}
	
	public WeaponUpgradeFlags GetAIWeaponUpgradeFlags(int idx) {
		DebugAssert.Assert(idx < aiRacers.Count, "Idx out of range, GetAIWeaponUpgradeFlags()");
		return aiRacers[idx].weaponUpgrades;
	}
	
	
	public CarConfig GetAICarConfig(int idx) {
		DebugAssert.Assert(idx < aiRacers.Count, "Idx out of range, GetAICarConfig()");
		return aiRacers[idx].vehicleConfig;
	}
}
