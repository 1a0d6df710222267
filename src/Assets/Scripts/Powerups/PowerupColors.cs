using UnityEngine;

/*
 The colours, materials and skins of the weapons by their owner's weapon upgrades.
 Lives on the "powerup/PowerupColors" prefab that RaceLogic puts in the race; the values are set on the prefab.
 */
public class PowerupColors : MonoBehaviour
{
	// by railgun drain level
	public Color[] railgunPointLightColors = new Color[] { new Color(0.3f, 0.6f, 1.0f, 1.0f), new Color(0.5f, 0.3f, 1.0f, 1.0f), new Color(1.0f, 0.3f, 0.8f, 1.0f) };
	public WeaponSkin[] railgunWeaponSkins = new WeaponSkin[3];

	// by railgun slowness level
	public Color[] railgunBoosterGlowCardColors = new Color[] { new Color(0.3f, 0.6f, 1.0f, 1.0f), new Color(1.0f, 0.5f, 0.2f, 1.0f) };
	public Texture2D[] railgunBoosterColorTex = new Texture2D[2];
	public Texture2D[] railgunBoosterGlowTex = new Texture2D[2];

	// by time bomb damage level
	public Color[] timebombColors = new Color[] { new Color(1.0f, 0.2f, 0.1f, 1.0f), new Color(1.0f, 0.5f, 0.1f, 1.0f), new Color(1.0f, 0.9f, 0.2f, 1.0f) };

	// by warp gun drag level
	public Color[] warpgunDragColors = new Color[] { new Color(0.2f, 1.0f, 0.4f, 1.0f), new Color(0.2f, 0.8f, 1.0f, 1.0f), new Color(0.8f, 0.2f, 1.0f, 1.0f) };
	// by warp gun charge level
	public Material[] warpgunChargeRateMaterials = new Material[3];

	// by flamethrower distance level
	public Material flamegunDistanceLevel0;
	public Material flamegunDistanceLevel1;
	public Material flamegunDistanceLevel2;

	private static PowerupColors sm_Instance = null;
	public static PowerupColors GetInstance()
	{
		return sm_Instance;
	}

	void Awake()
	{
		sm_Instance = this;
	}

	void OnDestroy()
	{
		if (sm_Instance == this)
		{
			sm_Instance = null;
		}
	}

	private static T ByLevel<T>(T[] values, int level)
	{
		if (values == null || values.Length == 0)
		{
			return default(T);
		}
		return values[Mathf.Clamp(level, 0, values.Length - 1)];
	}

	public Vector4 GetRailgunPointLightColor(int drainLevel)
	{
		return ByLevel(railgunPointLightColors, drainLevel);
	}

	public WeaponSkin GetRailgunWeaponSkin(RacerPlayerGameData gameData)
	{
		return ByLevel(railgunWeaponSkins, gameData.weaponUpgrades.GetRailgunDrainLevel());
	}

	public Vector4 GetRailgunBoosterGlowCardColor(RacerPlayerGameData gameData)
	{
		return ByLevel(railgunBoosterGlowCardColors, gameData.weaponUpgrades.GetRailgunSlownessLevel());
	}

	public Texture2D GetRailgunBoosterColorTex(RacerPlayerGameData gameData)
	{
		return ByLevel(railgunBoosterColorTex, gameData.weaponUpgrades.GetRailgunSlownessLevel());
	}

	public Texture2D GetRailgunBoosterGlowTex(RacerPlayerGameData gameData)
	{
		return ByLevel(railgunBoosterGlowTex, gameData.weaponUpgrades.GetRailgunSlownessLevel());
	}

	public Vector4 GetTimebombColor(RacerPlayerGameData gameData)
	{
		return ByLevel(timebombColors, gameData.weaponUpgrades.GetTimebombDamageLevel());
	}

	public Vector4 GetWarpgunDragColor(RacerPlayerGameData gameData)
	{
		return ByLevel(warpgunDragColors, gameData.weaponUpgrades.GetWarpgunDragLevel());
	}

	public Material GetWarpgunChargeRateMaterial(RacerPlayerGameData gameData)
	{
		return ByLevel(warpgunChargeRateMaterials, gameData.weaponUpgrades.GetPortalChargeLevel());
	}
}
