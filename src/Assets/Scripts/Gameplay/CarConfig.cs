/*
 * Holds one car's loadout: 32 boolean upgrade flags and nine integer values for paint, stripe,
 * decal and finish. The flags pack into a 64-bit mask and unpack again by reflecting over the
 * class's public boolean fields. The constructor that takes a mask uses that same unpacking, so
 * any public bool added to the class changes the bit layout. Other methods copy flags from another
 * config, either outright or per flag by a chance tied to the player's completed goals. They also
 * count set flags and move the customization values to and from a comma string or an integer
 * array.
 */
using UnityEngine;
using System;
using System.Reflection;
using JsonFx.Json;

[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
[System.Serializable]
public class CarConfig {
    /// <summary>
    /// Marked JsonIgnore, so JsonFx leaves it out when writing or reading this object as JSON; the
    /// same holds for every upgrade flag and for the reflection and glass colors.
    /// </summary>
    [JsonIgnore]
    public string VehicleType;

    /// <summary>
    /// Hidden in the Unity inspector, though it stays a public serialized field.
    /// </summary>
    [HideInInspector]
    public int id;
	
	//Upgrades
	//SPEED
	[JsonIgnore]
	public bool Upgrade_speed_Weight;
	[JsonIgnore]
	public bool Upgrade_speed_Engine;
	[JsonIgnore]
	public bool Upgrade_speed_Exhaust;
	[JsonIgnore]
	public bool Upgrade_speed_Headers;
	// ACCEL
	[JsonIgnore]
	public bool Upgrade_accel_Gearbox;
	[JsonIgnore]
	public bool Upgrade_accel_Intake;
	[JsonIgnore]
	public bool Upgrade_accel_Chip;
	[JsonIgnore]
	public bool Upgrade_accel_StopGo;
	//WEAPON METER
	[JsonIgnore]
	public bool Upgrade_meter_AbilityCapacity1;
	[JsonIgnore]
	public bool Upgrade_meter_AbilityCapacity2;
	[JsonIgnore]
	public bool Upgrade_meter_ChargeRate;
	[JsonIgnore]
	public bool Upgrade_meter_Start;
	[JsonIgnore]
	public bool Upgrade_meter_ComboBonus;
	[JsonIgnore]
	public bool Upgrade_meter_WeaponHit;
	// PULSESTACK 
	[JsonIgnore]
	public bool Upgrade_special_Slowdown;
	[JsonIgnore]
	public bool Upgrade_special_Slowdown2;
	[JsonIgnore]
	public bool Upgrade_special_PSPlus1;
	[JsonIgnore]
	public bool Upgrade_special_MorePSWhilePS;
	[JsonIgnore]
	public bool Upgrade_special_Level2Now;
	[JsonIgnore]
	public bool Upgrade_special_PhaseWeapons;
	[JsonIgnore]
	public bool Upgrade_special_Reload;
	[JsonIgnore]
	public bool Upgrade_special_HomingMissiles;
	[JsonIgnore]
	public bool Upgrade_special_CloseWarp;
	[JsonIgnore]
	public bool Upgrade_special_FastWarpWeapon;
	[JsonIgnore]
	public bool Upgrade_special_BoxToMeter;
	[JsonIgnore]
	public bool Upgrade_special_BigBombs;
	[JsonIgnore]
	public bool Upgrade_special_HomingBombs;
	[JsonIgnore]
	public bool Upgrade_special_NoSlow;
	[JsonIgnore]
	public bool Upgrade_special_WarpBomb;
	[JsonIgnore]
	public bool Upgrade_special_RailMe;
	[JsonIgnore]
	public bool Upgrade_special_PSSteal;
	[JsonIgnore]
	public bool Upgrade_special_AOEMissile;
	
	/// <summary>
	/// Unlike the flags, these customization values are written to JSON, except ReflectionColor and
	/// GlassTintColor.
	/// </summary>
	public int PaintColorPrimary;
	public int PaintColorSecondary;
	[JsonIgnore]
	public int ReflectionColor;
	[JsonIgnore]
	public int GlassTintColor;
	public int StripeColor;
	public int DecalColor;
	public int StripeIndex;
	public int DecalIndex;
	public int PaintFinishIndex;
	
	public CarConfig(string VehicleType, int id, ulong upgradesBitmask, 
	                 int PaintColorPrimary, int PaintColorSecondary,
	                 int ReflectionColor, int GlassTintColor,
	                 int StripeColor, int DecalColor,
	                 int StripeIndex, int DecalIndex,
	                 int PaintFinishIndex)
	{
		this.VehicleType = VehicleType;
		this.id = id;
		this.PaintColorPrimary = PaintColorPrimary;
		this.PaintColorSecondary = PaintColorSecondary;
		this.ReflectionColor = ReflectionColor;
		this.GlassTintColor = GlassTintColor;
		this.StripeColor = StripeColor;
		this.DecalColor = DecalColor;
		this.StripeIndex = StripeIndex;
		this.DecalIndex = DecalIndex;
		this.PaintFinishIndex = PaintFinishIndex;
		// Unpacks the mask after the plain fields are set. With a mask of 5, the first and third
		// flags in field order are set and every other flag is cleared.
		SetUpgradesFromBitmask(upgradesBitmask);
	}
	/// <summary>
	/// Leaves every flag false, every integer 0 and VehicleType null.
	/// </summary>
	public CarConfig() {
	}
	
    /// <summary>
    /// Gives numRaces / 4 rounded down, capped at 16: 13 races gives 3, 64 or more gives 16, and
    /// any negative count gives 0.
    /// </summary>
    public int GetTargetPerformanceLevel(int numRaces)
    {
        if (numRaces < 4) return 0;
        if (numRaces < 8) return 1;
        if (numRaces < 12) return 2;
        if (numRaces < 16) return 3;
        if (numRaces < 20) return 4;
        if (numRaces < 24) return 5;
        if (numRaces < 28) return 6;
        if (numRaces < 32) return 7;
        if (numRaces < 36) return 8;
        if (numRaces < 40) return 9;
        if (numRaces < 44) return 10;
        if (numRaces < 48) return 11;
        if (numRaces < 52) return 12;
        if (numRaces < 56) return 13;
        if (numRaces < 60) return 14;
        if (numRaces < 64) return 15;
        return 16;
    }

    /// <summary>
    /// Copies flags from c using the goal-based chance in CopyPerformanceUpgradesPercentageChance;
    /// the numRaces value is not passed on to it.
    /// </summary>
    public void SetAIPerformanceConfig(CarConfig c, int numRaces)
    {
        numRaces = 0;
        CopyPerformanceUpgradesPercentageChance(c);
    }

    private void CopyPerformanceUpgradesPercentageChance(CarConfig c)
    {
        // Chance threshold kept when no object named PlayerProfileData is found in the scene.
        int numRaces = 50;
        PlayerProfileData profileData = null;


        GameObject pp = GameObject.Find("PlayerProfileData");
        if (pp)
        {
            profileData = pp.GetComponent<PlayerProfileData>();
            int goalCount = profileData.CountGoalsCompleted();
            // Fewer than 9 completed goals copies nothing, leaving this config's flags as they
            // were.
            if (goalCount < 9)
                return;
            if (goalCount <= 25)
            {
                // 9 goals gives a threshold of 27, and 25 goals gives 75; above 25 goals the
                // threshold is fixed at 80.
                numRaces = goalCount*3;
            }
            else
            {
                numRaces = 80;
            }
        }
        // Each flag rolls separately. Random.Range(1, 100) with ints returns 1 to 99, so a
        // threshold of 27 copies a flag when the roll is 1 to 26, which is 26 chances in 99. A
        // failed roll keeps this config's own value, and a successful one copies c's value even
        // when that value is false.
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_speed_Weight = c.Upgrade_speed_Weight;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_speed_Engine = c.Upgrade_speed_Engine;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_speed_Exhaust = c.Upgrade_speed_Exhaust;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_speed_Headers = c.Upgrade_speed_Headers;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_accel_Gearbox = c.Upgrade_accel_Gearbox;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_accel_Intake = c.Upgrade_accel_Intake;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_accel_Chip = c.Upgrade_accel_Chip;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_accel_StopGo = c.Upgrade_accel_StopGo;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_meter_AbilityCapacity1 = c.Upgrade_meter_AbilityCapacity1;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_meter_AbilityCapacity2 = c.Upgrade_meter_AbilityCapacity2;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_meter_ChargeRate = c.Upgrade_meter_ChargeRate;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_meter_Start = c.Upgrade_meter_Start;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_meter_ComboBonus = c.Upgrade_meter_ComboBonus;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_meter_WeaponHit = c.Upgrade_meter_WeaponHit;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_special_Slowdown = c.Upgrade_special_Slowdown;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_special_Slowdown2 = c.Upgrade_special_Slowdown2;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_special_PSPlus1 = c.Upgrade_special_PSPlus1;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_special_MorePSWhilePS = c.Upgrade_special_MorePSWhilePS;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_special_Level2Now = c.Upgrade_special_Level2Now;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_special_PhaseWeapons = c.Upgrade_special_PhaseWeapons;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_special_Reload = c.Upgrade_special_Reload;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_special_HomingMissiles = c.Upgrade_special_HomingMissiles;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_special_CloseWarp = c.Upgrade_special_CloseWarp;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_special_FastWarpWeapon = c.Upgrade_special_FastWarpWeapon;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_special_BoxToMeter = c.Upgrade_special_BoxToMeter;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_special_BigBombs = c.Upgrade_special_BigBombs;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_special_HomingBombs = c.Upgrade_special_HomingBombs;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_special_NoSlow = c.Upgrade_special_NoSlow;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_special_WarpBomb = c.Upgrade_special_WarpBomb;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_special_RailMe = c.Upgrade_special_RailMe;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_special_PSSteal = c.Upgrade_special_PSSteal;
        if (numRaces >= 100 || UnityEngine.Random.Range(1, 100) < numRaces) Upgrade_special_AOEMissile = c.Upgrade_special_AOEMissile;
    }

    // Copies over a performance upgrade config from "c"
    // Does NOT copy over any customization
    public void CopyPerformanceUpgrades(CarConfig c)
    {
        // Assigns every flag unconditionally, so a flag set here but clear in c becomes false.
        Upgrade_speed_Weight = c.Upgrade_speed_Weight;
        Upgrade_speed_Engine = c.Upgrade_speed_Engine;
        Upgrade_speed_Exhaust = c.Upgrade_speed_Exhaust;
        Upgrade_speed_Headers = c.Upgrade_speed_Headers;
        Upgrade_accel_Gearbox = c.Upgrade_accel_Gearbox;
        Upgrade_accel_Intake = c.Upgrade_accel_Intake;
        Upgrade_accel_Chip = c.Upgrade_accel_Chip;
        Upgrade_accel_StopGo = c.Upgrade_accel_StopGo;
        Upgrade_meter_AbilityCapacity1 = c.Upgrade_meter_AbilityCapacity1;
        Upgrade_meter_AbilityCapacity2 = c.Upgrade_meter_AbilityCapacity2;
        Upgrade_meter_ChargeRate = c.Upgrade_meter_ChargeRate;
        Upgrade_meter_Start = c.Upgrade_meter_Start;
        Upgrade_meter_ComboBonus = c.Upgrade_meter_ComboBonus;
        Upgrade_meter_WeaponHit = c.Upgrade_meter_WeaponHit;
        Upgrade_special_Slowdown = c.Upgrade_special_Slowdown;
        Upgrade_special_Slowdown2 = c.Upgrade_special_Slowdown2;
        Upgrade_special_PSPlus1 = c.Upgrade_special_PSPlus1;
        Upgrade_special_MorePSWhilePS = c.Upgrade_special_MorePSWhilePS;
        Upgrade_special_Level2Now = c.Upgrade_special_Level2Now;
        Upgrade_special_PhaseWeapons = c.Upgrade_special_PhaseWeapons;
        Upgrade_special_Reload = c.Upgrade_special_Reload;
        Upgrade_special_HomingMissiles = c.Upgrade_special_HomingMissiles;
        Upgrade_special_CloseWarp = c.Upgrade_special_CloseWarp;
        Upgrade_special_FastWarpWeapon = c.Upgrade_special_FastWarpWeapon;
        Upgrade_special_BoxToMeter = c.Upgrade_special_BoxToMeter;
        Upgrade_special_BigBombs = c.Upgrade_special_BigBombs;
        Upgrade_special_HomingBombs = c.Upgrade_special_HomingBombs;
        Upgrade_special_NoSlow = c.Upgrade_special_NoSlow;
        Upgrade_special_WarpBomb = c.Upgrade_special_WarpBomb;
        Upgrade_special_RailMe = c.Upgrade_special_RailMe;
        Upgrade_special_PSSteal = c.Upgrade_special_PSSteal;
        Upgrade_special_AOEMissile = c.Upgrade_special_AOEMissile;
    }

    public CarConfig ShallowCopy()
    {
        // All fields are value types or strings, so the clone shares no mutable state with this
        // object.
        return (CarConfig)this.MemberwiseClone();
    }

    public int CountPerformanceUpgrades()
    {
        // Result ranges from 0 to 32, one per set flag.
        int num = 0;
        if (Upgrade_speed_Weight) num++;
        if (Upgrade_speed_Engine) num++;
        if (Upgrade_speed_Exhaust) num++;
        if (Upgrade_speed_Headers) num++;
        if (Upgrade_accel_Gearbox) num++;
        if (Upgrade_accel_Intake) num++;
        if (Upgrade_accel_Chip) num++;
        if (Upgrade_accel_StopGo) num++;
        if (Upgrade_meter_AbilityCapacity1) num++;
        if (Upgrade_meter_AbilityCapacity2) num++;
        if (Upgrade_meter_ChargeRate) num++;
        if (Upgrade_meter_Start) num++;
        if (Upgrade_meter_ComboBonus) num++;
        if (Upgrade_meter_WeaponHit) num++;
        if (Upgrade_special_Slowdown) num++;
        if (Upgrade_special_Slowdown2) num++;
        if (Upgrade_special_PSPlus1) num++;
        if (Upgrade_special_MorePSWhilePS) num++;
        if (Upgrade_special_Level2Now) num++;
        if (Upgrade_special_PhaseWeapons) num++;
        if (Upgrade_special_Reload) num++;
        if (Upgrade_special_HomingMissiles) num++;
        if (Upgrade_special_CloseWarp) num++;
        if (Upgrade_special_FastWarpWeapon) num++;
        if (Upgrade_special_BoxToMeter) num++;
        if (Upgrade_special_BigBombs) num++;
        if (Upgrade_special_HomingBombs) num++;
        if (Upgrade_special_NoSlow) num++;
        if (Upgrade_special_WarpBomb) num++;
        if (Upgrade_special_RailMe) num++;
        if (Upgrade_special_PSSteal) num++;
        if (Upgrade_special_AOEMissile) num++;
        return num;
    }

    public int GetPerformanceUpgradePercentage()
    {
        int numTotalUpgrades = CountPerformanceUpgrades();
        // Divides by 16: 8 set flags give 50, 16 give 100, and 20 give 125, since nothing caps the
        // result.
        int numAllUpgrades = 16;
        int result = (int)(100f * ((float)numTotalUpgrades / (float)numAllUpgrades));
        return result;
    }

    public void SetPaintFinish(CarPaintFinishTable.PaintFinishes finish)
    {
        // Stores the enum's underlying integer; GetPaintFinish casts it back without a range
        // check, so a stored index outside the enum comes back as an unnamed enum value.
        PaintFinishIndex = (int)finish;
    }

    public CarPaintFinishTable.PaintFinishes GetPaintFinish()
    {
        return (CarPaintFinishTable.PaintFinishes)PaintFinishIndex;
    }

    public void TurnOnUpgradesByID(PlayerProfileData data, int id) {
        // Resolves the id through the profile data, then passes the upgrade's asset name and this
        // config to SetConfigUpgradeByAssetName.
        Upgrade upgrade = data.GetUpgrade (id);
        if (upgrade != null) {
            string upgradeAssetName = upgrade.assetName;
            data.SetConfigUpgradeByAssetName (upgradeAssetName, this);
        } else {
            // An unknown id only logs; this method changes nothing on the config in that case.
            Debug.Log ("UPGRADE ID : " + id + " not found");
        }
    }

    public string GetCustomizationAsString() {
        // Nine values joined by commas in a fixed order, for example 3,1,0,0,2,5,1,4,0. The order
        // matches the indexes read by SetCustomizationByChallengeArray, so the string includes the
        // two colors that JSON skips.
        string str =
            PaintColorPrimary.ToString() + "," +
            PaintColorSecondary.ToString() + "," +
            ReflectionColor.ToString() + "," +
            GlassTintColor.ToString() + "," +
            StripeColor.ToString() + "," + 
            DecalColor.ToString() + "," +
            StripeIndex.ToString() + "," +
            DecalIndex.ToString() + "," +
            PaintFinishIndex.ToString();
        return str;
    }

    public void SetCustomizationByChallengeArray(int[] customizeList) {
        // A null array leaves the customization unchanged. A non-null array needs at least 9
        // elements or indexing throws, and any elements after index 8 are ignored.
        if (customizeList == null) return;
        PaintColorPrimary = customizeList[0];
        PaintColorSecondary = customizeList[1];
        ReflectionColor = customizeList[2];
        GlassTintColor = customizeList[3];
        StripeColor = customizeList[4];
        DecalColor = customizeList[5];
        StripeIndex = customizeList[6];
        DecalIndex = customizeList[7];
        PaintFinishIndex = customizeList[8];
    }

    public ulong GetUpgradesAsBitmask() {
        ulong bitmask = 0;
        int i = 0;
        // GetFields returns public instance and static fields; the checks below narrow them to
        // instance booleans, so the counter i numbers only the upgrade flags.
        FieldInfo[] fields = GetType().GetFields();
        foreach (FieldInfo field in fields) {
            if (!field.IsPublic || field.IsStatic)
                continue;  // Skip non-public or static fields.
            if (Type.GetTypeCode(field.FieldType) == TypeCode.Boolean) {
                bool flag = (bool)field.GetValue(this);
                if (flag) {
                    // Masking the index with 0x3F keeps the shift between 0 and 63; for i = 3 a
                    // set flag adds bit value 8.
                    bitmask |= ((ulong)1 << (i & 0x3F));
                }
                i++;
            }
        }
        
        // Checks that every flag fits in the 64-bit mask; with the 32 flags declared here, i ends
        // at 32.
        DebugAssert.Assert(i < 64);
        return bitmask;
    }

    public void SetUpgradesFromBitmask(ulong bitmask) {
        int i = 0;
        // Walks the fields with the same filter and counter as GetUpgradesAsBitmask, so unpacking
        // a mask produced by that method restores the same flags.
        FieldInfo[] fields = GetType().GetFields();
        foreach (FieldInfo field in fields) {
            if (!field.IsPublic || field.IsStatic)
                continue;  // Skip non-public or static fields.
            if (Type.GetTypeCode(field.FieldType) == TypeCode.Boolean) {
                // Every flag is assigned, so a 0 bit clears its flag. A mask of 0 clears all
                // upgrades, and bits above the flag count are never read.
                bool flag = ((bitmask >> i) & 1) == 1;
                field.SetValue(this, flag);
                i++;
            }
        }
    }
}
