using UnityEngine;

// One AI racer of a race, as set up in the race's "AIConfigs/<race>" prefab or made by code.
public class RaceAIConfig : MonoBehaviour
{
	public string Name = "AI";
	public CarConfig vehicleConfig = new CarConfig();
	public bool randomCarColors = false;
	public WeaponUpgradeFlags weaponUpgrades = new WeaponUpgradeFlags();

	public bool pickupPowerups = true;
	public bool usePreraceboost = true;
	public bool useShortcutPortals = true;
	public bool usePaidRaceBoost = false;
	public bool useWeapons = true;
}
