/*
 * Holds each racer's upgrade state and turns it into the numbers weapon code reads.
 * WeaponUpgradeFlags keeps 56 boolean weapon upgrades. It can pack them into a 64-bit mask and
 * unpack them again by reflection, grant them in tiers from the count of completed goals, and
 * report them as 0–2 levels or one-hot Vector4s. PlayerUpgradeFlags keeps general player upgrades.
 * RacerPlayerGameData owns one of each plus a RacerAbilityPoints, and recreates all three in
 * Awake. Each frame it feeds out-of-bounds state and permission to charge into the ability points.
 */
using UnityEngine;
using System;
using System.Reflection;

/// <summary>
/// Serializable set of weapon upgrade toggles. Most upgrades come in Lvl1/Lvl2 or Lvl2/Lvl3 pairs,
/// and the getters below collapse each pair into one level, with the higher flag taking priority.
/// </summary>
[System.Serializable]
public class WeaponUpgradeFlags
{
	/// <summary>
	/// The order of these public bool fields, as GetFields returns it, fixes each flag's bit in
	/// GetAsBitmask and SetFromBitmask. Adding, removing or reordering a field shifts the bits and
	/// changes what every stored mask means.
	/// </summary>
	public bool	bombSplashRadiusLvl1;	// bomb capacity level 2 (2)
	public bool bombSplashRadiusLvl2;	// splash/blast radius +1 (2)
	public bool allowMultipleBombs;	// pick up capacity level 2 (5)
	public bool isBombLvl2;			// bomb level 2
	public bool isBombLvl3;				// bomb level 3
	public bool bombSpeedIncreaseLvl1;// blast speed +1 (2)
	public bool bombSpeedIncreaseLvl2;// blast speed +2 (5)
	public bool bombfuseDecreaseLvl1;	// 3 second bomb (1)
	public bool bombfuseDecreaseLvl2;	// 2 second bomb (3)
	public bool allowDropTimeBomb;	// drop 2 bombs (bomb level 3) (4)
	public bool	isRocketLvl2;		// rocket level 2 (1)
	public bool isRocketLvl3;		// rocket level 3 (2)
	public bool allowMultipleRockets;	// pick up capacity level 3 (3)
	public bool rocketDurationIncreaseLvl1;//rocket duration +3s (3)
	public bool rocketDurationIncreaseLvl2;//rocket duration +6s (5)
	public bool rocketSpeedIncreaseLvl1;		//rocket speed+1 (3)
	public bool rocketSpeedIncreaseLvl2;		//rocket speed+2 (6)
	public bool allowDropRocket;		// drop 2 rockets (rocket level 3) (6)
	public bool rocketImpactIncrease;	// rocket impact+1, CAN bypass the dissipator
	public bool flameSlowdownUpgrade; // flamethrower dragging every car hit by flames
	public bool flameDistanceIncreaseLvl1;//+15m(2); 
	public bool flameDistanceIncreaseLvl2;//+30m(4); 
	public bool	isFlameLvl2;		// flamethrower level2
	public bool isFlameLvl3;		// flamethrower level3		
	public bool flameDurationIncreaseLvl1;		// flame duration +3s(3)
	public bool flameDurationIncreaseLvl2;		// flame duration +6s(5)
	public bool allowDropFlameThrower; // drop 2 flameThrower(flameLvl3)
	public bool flameTrackWidthLvl1;	// flamethrower track width +1
	public bool flameTrackWidthLvl2;	// flamethrower track width +2
	public bool allowMultipleRail;	// pick up capacity level 2 (3)
	public bool	isRailLvl2;			// railgun level 2 (2)
	public bool isRailLvl3;			// railgun level 3	(4)
	public bool railStripPowerIncreaseLvl1;	// Siphon strip power +1 (2)
	public bool railStripPowerIncreaseLvl2;	// Siphon strip power +2 (4)
	public bool railTargetDistanceIncreaseLvl1;	// Siphon targeting distance +15m (2)
	public bool railTargetDistanceIncreaseLvl2;	// Siphon targeting distance +30m (4)
	public bool railGunDragIncrease;	// Siphon slows down additionally (5)
	public bool allowDropRailgun;		// drop 2 rails (rail level 3) (6)
	public bool portalAoEIncreaselvl1;	// warpgun AOE Increase ( 3 )
	public bool portalAoEIncreaselvl2;	// warpgun AOE  Increase ( 6 )
	public bool allowDropPortal;		// drop 2 portals (power up, 6)
	public bool portalSlowEffectIncreaseLvl1;	// portal+1//2
	public bool portalSlowEffectIncreaseLvl2;	// portal+2//3
	public bool	isPortalLvl2;			// portal level 2	(1)
	public bool isPortalLvl3;			// portal level 3	(3)
	public bool portalDurationInceaseLvl1;	// portal duration +6s	(2)
	public bool portalDurationInceaseLvl2;	// portalduration +12s 	(4)
	public bool isDissipatorLvl2;			// dissipator level 2 (3)
	public bool isDissipatorLvl3;	 		// dissipator level 3	(5)
	public bool dissipatorDurationIncreaseLvl1;//Lvl1 dissipator duration; (2)
	public bool dissipatorDurationIncreaseLvl2;//lvl2 dissipator duration; (3)
	public bool dissipatorCanSpark;			// unlock Dissipator sparking (3)
	public bool dissipatorSparkRadiusLvl1;		// radius lvl 1 dissipator ( 5 )
	public bool dissipatorSparkRadiusLvl2;		// radius lvl2 dissipator ( 7 )
	public bool dissipatorCanAsorb;			// unlock Dissipator Asorbing ( 4 )
	public bool allowDropDissipator;		// drop 2 dissipators (lvl3)(6)
	/// <summary>
	/// Leaves every flag false, which gives a mask of 0.
	/// </summary>
	public WeaponUpgradeFlags()
	{
	}
	/// <summary>
	/// Rebuilds the flags from a mask that GetAsBitmask produced.
	/// </summary>
	public WeaponUpgradeFlags(ulong bitmask)
	{
		SetFromBitmask(bitmask);
	}
	
	//http://stackoverflow.com/questions/4533781/getting-the-bitmask-for-a-c-sharp-enum
	public ulong GetAsBitmask()
	{
		// Walks the public instance fields and gives each bool the next bit number, starting at 0.
		// For example, if only the first two declared flags are true, the mask is 3.
		ulong mask = 0;
		int bitNumber = 0;
		System.Reflection.FieldInfo[] fields = GetType().GetFields();
		foreach (System.Reflection.FieldInfo f in fields)
		{
			// Non-public and static fields are skipped so they don't use up bit numbers and shift
			// the flags after them.
			if (!f.IsPublic || f.IsStatic) {
				continue;
			}
			if (System.Type.GetTypeCode(f.FieldType) == System.TypeCode.Boolean)
			{
				bool value = (bool)f.GetValue(this);
				if (value) {
					// The modulo keeps the shift inside a ulong; with 56 bool fields the highest
					// bit used is 55.
					mask |= 1ul << (bitNumber % 64);
				}
				++bitNumber;
			}
		}
		// More than 63 bool fields would make flags wrap onto low bits and share positions.
		DebugAssert.Assert(bitNumber < 64);
		return mask;
	}
	
	//http://stackoverflow.com/questions/4533781/getting-the-bitmask-for-a-c-sharp-enum
	public void SetFromBitmask(ulong bitmask)
	{
		// Must walk the fields in the same order as GetAsBitmask. Every bool is assigned, so flags
		// whose bits are clear are set back to false, and any bits above the field count are
		// ignored.
		int bitNumber = 0;
		System.Reflection.FieldInfo[] fields = GetType().GetFields();
		foreach (System.Reflection.FieldInfo f in fields)
		{
			if (!f.IsPublic || f.IsStatic) {
				continue;
			}
			if (System.Type.GetTypeCode(f.FieldType) == System.TypeCode.Boolean)
			{
				// For example, a mask of 5 (binary 101) sets the first and third declared flags
				// and clears the rest.
				bool value = (((bitmask >> bitNumber) & 1) == 1);
				f.SetValue(this, value);
				++bitNumber;
			}
		}
	}
	
	/// <summary>
	/// Counts the true flags in racerPlayer's own weaponUpgrades, not in this instance. All 56
	/// flags are checked once each, so the result runs from 0 to 56.
	/// </summary>
	private int CountPlayerWeaponUpgrades(RacerPlayer racerPlayer)
	{
		int points = 0;
		
		// A missing player counts as having spent nothing.
		if(racerPlayer == null)
		{
			return 0;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.bombSplashRadiusLvl1 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.bombSplashRadiusLvl2 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.allowMultipleBombs == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.isBombLvl2 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.isBombLvl3 == true)
		{
			points++;
		}

		if(racerPlayer.playerGameData.weaponUpgrades.bombSpeedIncreaseLvl1 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.bombSpeedIncreaseLvl2 == true)
		{
			points++;
		}

		if(racerPlayer.playerGameData.weaponUpgrades.bombfuseDecreaseLvl1 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.bombfuseDecreaseLvl2 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.allowDropTimeBomb == true)
		{
			points++;
		}

		if(racerPlayer.playerGameData.weaponUpgrades.flameSlowdownUpgrade == true)
		{
			points++;
		}

		if(racerPlayer.playerGameData.weaponUpgrades.flameDistanceIncreaseLvl1 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.flameDistanceIncreaseLvl2 == true)
		{
			points++;
		}

		if(racerPlayer.playerGameData.weaponUpgrades.isFlameLvl2 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.isFlameLvl3 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.flameDurationIncreaseLvl1 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.flameDurationIncreaseLvl2 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.allowDropFlameThrower == true)
		{
			points++;
		}

		if(racerPlayer.playerGameData.weaponUpgrades.flameTrackWidthLvl1 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.flameTrackWidthLvl2 == true)
		{
			points++;
		}


		if(racerPlayer.playerGameData.weaponUpgrades.isRocketLvl2 == true)
		{
			points++;
		}

		if(racerPlayer.playerGameData.weaponUpgrades.isRocketLvl3 == true)
		{
			points++;
		}

		if(racerPlayer.playerGameData.weaponUpgrades.allowMultipleRockets == true)
		{
			points++;
		}

		if(racerPlayer.playerGameData.weaponUpgrades.rocketDurationIncreaseLvl1 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.rocketDurationIncreaseLvl2 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.rocketSpeedIncreaseLvl1 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.rocketSpeedIncreaseLvl2 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.allowDropRocket == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.rocketImpactIncrease == true)
		{
			points++;
		}

		if(racerPlayer.playerGameData.weaponUpgrades.portalAoEIncreaselvl1 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.portalAoEIncreaselvl2 == true)
		{
			points++;
		}

		if(racerPlayer.playerGameData.weaponUpgrades.allowDropPortal == true)
		{
			points++;
		}

		if(racerPlayer.playerGameData.weaponUpgrades.portalSlowEffectIncreaseLvl1 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.portalSlowEffectIncreaseLvl2 == true)
		{
			points++;
		}

		if(racerPlayer.playerGameData.weaponUpgrades.isPortalLvl2 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.isPortalLvl3 == true)
		{
			points++;
		}

		if(racerPlayer.playerGameData.weaponUpgrades.portalDurationInceaseLvl1 == true)
		{
			points++;
		}

		if(racerPlayer.playerGameData.weaponUpgrades.portalDurationInceaseLvl2 == true)
		{
			points++;
		}

	
			
		if(racerPlayer.playerGameData.weaponUpgrades.allowMultipleRail == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.isRailLvl2 == true)
		{
			points++;
		}

		if(racerPlayer.playerGameData.weaponUpgrades.isRailLvl3 == true)
		{
			points++;
		}

		if(racerPlayer.playerGameData.weaponUpgrades.railStripPowerIncreaseLvl1 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.railStripPowerIncreaseLvl2 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.railTargetDistanceIncreaseLvl1 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.railTargetDistanceIncreaseLvl2 == true)
		{
			points++;
		}

		if(racerPlayer.playerGameData.weaponUpgrades.railGunDragIncrease == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.allowDropRailgun == true)
		{
			points++;
		}


		if(racerPlayer.playerGameData.weaponUpgrades.isDissipatorLvl2 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.isDissipatorLvl3 == true)
		{
			points++;
		}

		
		if(racerPlayer.playerGameData.weaponUpgrades.dissipatorDurationIncreaseLvl1 == true)
		{
			points++;
		}

		if(racerPlayer.playerGameData.weaponUpgrades.dissipatorDurationIncreaseLvl2 == true)
		{
			points++;
		}

		if(racerPlayer.playerGameData.weaponUpgrades.dissipatorCanSpark == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.dissipatorSparkRadiusLvl1 == true)
		{
			points++;
		}
		
		if(racerPlayer.playerGameData.weaponUpgrades.dissipatorSparkRadiusLvl2 == true)
		{
			points++;
		}

		if(racerPlayer.playerGameData.weaponUpgrades.dissipatorCanAsorb == true)
		{
			points++;
		}

		if(racerPlayer.playerGameData.weaponUpgrades.allowDropDissipator == true)
		{
			points++;
		}
		
		return points;

	}


	//based on number of goals completed, return how 'powerful' I should make the cars.
	public void SetWeaponUpgradesBasedOnRaces( int numRaces, RacerPlayer racerPlayer)
	{
		// Grants upgrades to this instance in tiers keyed on completed goals, and stops once the
		// granted cost runs more than 5 ahead of the upgrades racerPlayer has bought. It needs a
		// scene object named PlayerProfileData to read the goal count.
		PlayerProfileData playerData = null;
		GameObject profileData = GameObject.Find("PlayerProfileData");
		
		if(profileData)
		{
			playerData = profileData.GetComponent<PlayerProfileData>();
		}
		else
		{

			// Without the profile object no flags are changed.
			return;
		}

		int numGoals = playerData.CountGoalsCompleted();

		// This is used as the player's spent points: how many upgrades the player has switched on.
		int pointsSpent = CountPlayerWeaponUpgrades(racerPlayer);
		// Running total of tier costs granted so far. Most tiers add one point per flag they
		// switch on.
		int costToPowerUp = 0;

		//  1 - low easy upgrades
		if(numGoals > 4)
		{
			
			// Tiers only ever set flags to true. Flags already set on this instance stay set, so
			// repeated calls accumulate.
			bombSplashRadiusLvl1 = true;

			rocketSpeedIncreaseLvl1 = true;

			allowDropPortal = true;

			costToPowerUp = 3;

		}


		if(numGoals > 8)
		{
			allowDropRocket = true;
			portalSlowEffectIncreaseLvl1 = true;
			
			flameDurationIncreaseLvl1 = true;
			costToPowerUp += 3;
		}


		// The check runs after a tier is applied, so the tier that pushes the total over stays
		// granted and only the later tiers are held back. With 20 goals and 0 points spent, the
		// cost reaches 6 and 6 - 0 > 5, so the >15 tier is skipped. With 2 points spent, 6 - 2 =
		// 4, so that tier goes ahead.
		if(costToPowerUp - pointsSpent > 5)
		{
			return;  // no more weapon upgrades, we need to start spending points increasing it somewhere
		} 


		// Each tier needs strictly more goals than its threshold, so exactly 16 goals passes this
		// test and 15 does not.
		if(numGoals > 15)
		{
			allowMultipleRockets = true;
			bombSpeedIncreaseLvl1 = true;

			isFlameLvl2 = true;

			isPortalLvl2 = true;
		

			costToPowerUp += 4;  // 4
		}
		if(costToPowerUp - pointsSpent > 5)
		{
			return;  // no more weapon upgrades, we need to start spending points increasing it somewhere
		} 
		
		
		if(numGoals > 22)
		{
			allowDropFlameThrower = true;
		
			isRocketLvl2 = true;
			railTargetDistanceIncreaseLvl1 = true;
			rocketDurationIncreaseLvl1 = true;
			allowMultipleBombs = true;

			costToPowerUp += 5;
		}

		
		if(costToPowerUp - pointsSpent > 5)
		{
			return;  // no more weapon upgrades, we need to start spending points increasing it somewhere
		} 
		
		
		if(numGoals > 30)
		{
			allowDropRailgun = true;
			bombfuseDecreaseLvl1 = true;
			
			isBombLvl2 = true; 
			flameTrackWidthLvl1 = true;
			flameSlowdownUpgrade = true;
			costToPowerUp += 5;
		}

		
		if(costToPowerUp - pointsSpent > 5)
		{
			return;  // no more weapon upgrades, we need to start spending points increasing it somewhere
		} 
		
		
		if(numGoals > 38)
		{
			allowDropTimeBomb = true;
			allowMultipleRail = true;
			railTargetDistanceIncreaseLvl2 = true;
			flameDistanceIncreaseLvl1 = true;
			portalDurationInceaseLvl1 = true;
			costToPowerUp += 5;
		}
		
		
		if(costToPowerUp - pointsSpent > 5)
		{
			return;  // no more weapon upgrades, we need to start spending points increasing it somewhere
		} 
		
		if(numGoals > 46)
		{
			rocketImpactIncrease = true;
			
			railGunDragIncrease = true;
					
			isRailLvl2 = true;

			flameTrackWidthLvl2 = true;		
			railStripPowerIncreaseLvl1 = true;
			costToPowerUp += 5;
		}
		
		
		if(costToPowerUp - pointsSpent > 5)
		{
			return;  // no more weapon upgrades, we need to start spending points increasing it somewhere
		} 
		
		if(numGoals > 54)
		{
			portalSlowEffectIncreaseLvl2 = true;
			flameDurationIncreaseLvl2 = true;
			
			isFlameLvl3 = true;
			flameDistanceIncreaseLvl2 = true;

			costToPowerUp += 4;
		}
		

		
		if(costToPowerUp - pointsSpent > 5)
		{
			return;  // no more weapon upgrades, we need to start spending points increasing it somewhere
		} 
		
		
		if(numGoals > 62)
		{
			isPortalLvl3 = true;
			portalAoEIncreaselvl1 = true;
			
			railStripPowerIncreaseLvl2 = true;
			isRailLvl3 = true;
			
			costToPowerUp += 4;
		}
		
		if(costToPowerUp - pointsSpent > 5)
		{
			return;  // no more weapon upgrades, we need to start spending points increasing it somewhere
		} 
		
		
		if(numGoals > 70)
		{
			
			isBombLvl3 = true;
			portalDurationInceaseLvl2 = true;
			
			bombSpeedIncreaseLvl2 = true;
			bombSplashRadiusLvl2 = true;
			bombfuseDecreaseLvl2 = true;
			
			costToPowerUp += 5;
		}
		
		if(costToPowerUp - pointsSpent > 5)
		{
			return;  // no more weapon upgrades, we need to start spending points increasing it somewhere
		} 
		
		// The last tier has no cap check after it, so with more than 80 goals it applies whenever
		// the checks before it passed.
		if(numGoals > 80)
		{
			portalAoEIncreaselvl2 = true;
			isRocketLvl3 = true;
			
			rocketDurationIncreaseLvl2 = true;
			rocketSpeedIncreaseLvl2 = true;
			
			costToPowerUp += 5;
		}
		
	}


	//Bomb
	public int GetTimebombLevelCapacity()
	{
		// Returns 2 for bomb level 3 and 1 for level 2, otherwise 0. Level 3 wins when both flags
		// are set.
		int timeBombCapacityLevel = 0;
		
		if( isBombLvl3 == true)
		{
			timeBombCapacityLevel = 2;
		}
		else if( isBombLvl2 == true)
		{
			timeBombCapacityLevel = 1;
		}
		
		return timeBombCapacityLevel;
		
	}
	
	public int GetTimebombShortFuseLevel()
	{
		// Follows the shared pattern: 2 if the Lvl2 flag is set, else 1 if the Lvl1 flag is set,
		// else 0.
		int timeBombShortFuseLevel = 0;
		
		if( bombfuseDecreaseLvl2 == true)
		{
			timeBombShortFuseLevel = 2;
		}
		else if( bombfuseDecreaseLvl1 == true)
		{
			timeBombShortFuseLevel = 1;
		}
		
		return timeBombShortFuseLevel;
	}
	
	public int GetTimebombDamageLevel()
	{
		// Reads the same splash radius flags as GetTimebombBlastRadiusLevel, so the two return the
		// same value.
		int timeBombDamageLevel = 0;
		
		if( bombSplashRadiusLvl2 == true)
		{
			timeBombDamageLevel = 2;
		}
		else if( bombSplashRadiusLvl1 == true)
		{
			timeBombDamageLevel = 1;
		}
		
		return timeBombDamageLevel;
	}

	public int GetTimebombBlastRadiusLevel()
	{
		int timeBombBlastRadiusLevel = 0;
		
		if( bombSplashRadiusLvl2 == true)
		{
			timeBombBlastRadiusLevel = 2;
		}
		else if( bombSplashRadiusLvl1 == true)
		{
			timeBombBlastRadiusLevel = 1;
		}

		return timeBombBlastRadiusLevel;
	}


	public int GetTimebombSpeedLevel()
	{
		int timeBombSpeedLevel = 0;
		
		if( bombSpeedIncreaseLvl2 == true)
		{
			timeBombSpeedLevel = 2;
		}
		else if( bombSpeedIncreaseLvl1 == true)
		{
			timeBombSpeedLevel = 1;
		}

		return timeBombSpeedLevel;
	}
	// rocket
	public int GetRocketLevel()
	{
		// Gives 0–2 from the Lvl2/Lvl3 flags, whereas GetMaxUpgradeLevelForPowerup gives 1–3 from
		// the same flags.
		int rocketLevel = 0;
		
		if( isRocketLvl3 == true)
		{
			rocketLevel = 2;
		}
		
		else if( isRocketLvl2 == true)
		{
			rocketLevel = 1;
		}
		
		return rocketLevel;
	}
	
	public int GetRocketDamageLevel()
	{
		// A single flag maps straight to 2, so this never returns 1.
		int rocketDamageLevel = 0;
		
		if( rocketImpactIncrease == true)
		{
			rocketDamageLevel = 2;
		}
		
		return rocketDamageLevel;
		
	}



	//Portal specific Ugprade information 

	public int GetPortalChargeLevel()
	{
		// 0–2 from the portal duration flags, with Lvl2 taking priority.
		int portalChargeLengthLevel = 0;
		
		if( portalDurationInceaseLvl2 == true)
		{
			portalChargeLengthLevel = 2;
		}
		else if( portalDurationInceaseLvl1 == true)
		{
			portalChargeLengthLevel = 1;
		}
		
		return portalChargeLengthLevel;
	}

	public float GetPortalChargeTime(CarConfig config)
	{
		// The level, 0 to 2, and the vehicle config are handed to PowerupPortal, which turns them
		// into seconds.
		int portalChargeLengthLevel = GetPortalChargeLevel();
	
		float timeToCharge = PowerupPortal.GetPortalChargeTime( portalChargeLengthLevel, config);

		return timeToCharge;
	}

	public int GetRocketDuration()
	{
		// 0–2 from the rocket duration flags.
		int rocketDurationLevel = 0;
		
		if( rocketDurationIncreaseLvl2 == true)
		{
			rocketDurationLevel = 2;
		}
		else if( rocketDurationIncreaseLvl1 == true)
		{
			rocketDurationLevel = 1;
		}
		
		return rocketDurationLevel;
	}
	
	public int GetRocketSpeedLevel()
	{
		// 0–2 from the rocket speed flags.
		int rocketSpeedLevel = 0;
		
		if( rocketSpeedIncreaseLvl2 == true)
		{
			rocketSpeedLevel = 2;
		}
		else if( rocketSpeedIncreaseLvl1 == true)
		{
			rocketSpeedLevel = 1;
		}
		
		return rocketSpeedLevel;
	}

	//Railgun Ugprades
	public int GetRailgunDrainLevel()
	{
		// 0–2 from the strip power flags.
		int railgunDrainLevel = 0;
		
		if( railStripPowerIncreaseLvl2 == true)
		{
			railgunDrainLevel = 2;
		}
		else if( railStripPowerIncreaseLvl1 == true)
		{
			railgunDrainLevel = 1;
		}
		
		return railgunDrainLevel;
	}


	public int GetRailgunSlownessLevel()
	{
		// One flag gives a level of 0 or 1.
		int railgunSlownessLevel = 0;
		
		if( railGunDragIncrease == true)
		{
			railgunSlownessLevel = 1;
		}
		
		return railgunSlownessLevel;
	}


	public int GetRailgunLevelCapacity()
	{
		// 2 for rail level 3 and 1 for level 2, otherwise 0.
		int railgunCapacityLevel = 0;

		if( isRailLvl3 == true)
		{
			railgunCapacityLevel = 2;
		}
		else if( isRailLvl2 == true)
		{
			railgunCapacityLevel = 1;
		}

		return railgunCapacityLevel;
	}

	public int GetRailgunDistanceLevel()
	{
		// 0–2 from the target distance flags.
		int railgunTargetDistanceLevel = 0;
		
		if( railTargetDistanceIncreaseLvl2 == true)
		{
			railgunTargetDistanceLevel = 2;
		}
		else if( railTargetDistanceIncreaseLvl1 == true)
		{
			railgunTargetDistanceLevel = 1;
		}
		
		return railgunTargetDistanceLevel;
	}


	public int GetFireDurationLevel()
	{
		// 0–2 from the flame duration flags.
		int fireDurationLevel = 0;
		
		if( flameDurationIncreaseLvl2 == true)
		{
			fireDurationLevel = 2;
		}
		else if( flameDurationIncreaseLvl1 == true)
		{
			fireDurationLevel = 1;
		}
		
		return fireDurationLevel;
	}

	public int GetFireTrackWidth()
	{
		// 0–2 from the track width flags.
		int fireTrackWidth = 0;
		
		if( flameTrackWidthLvl2 == true)
		{
			fireTrackWidth = 2;
		}
		else if( flameTrackWidthLvl1 == true)
		{
			fireTrackWidth = 1;
		}
		
		return fireTrackWidth;
	}

	public int GetFlameDistanceLevel()
	{
		// 0–2 from the flame distance flags.
		int flameDistanceTo = 0;
		
		if( flameDistanceIncreaseLvl2 == true)
		{
			flameDistanceTo = 2;
		}
		else if( flameDistanceIncreaseLvl1 == true)
		{
			flameDistanceTo = 1;
		}
		
		return flameDistanceTo;
		
	}

	public int GetWarpgunDragLevel()
	{
		// 0–2 from the portal slow effect flags. GetWarpgunDragFlags turns this into a Vector4.
		int slowEffectLevel = 0;
		
		if( portalSlowEffectIncreaseLvl2 == true)
		{
			slowEffectLevel = 2;
		}
		else if( portalSlowEffectIncreaseLvl1 == true)
		{
			slowEffectLevel = 1;
		}
		
		return slowEffectLevel;
	}

	public int GetWarpgunAOELevel()
	{
		// 0–2 from the portal AoE flags. The local name is reused from the drag getter, but the
		// value here is the AoE level.
		int slowEffectLevel = 0;
		
		if( portalAoEIncreaselvl2 == true)
		{
			slowEffectLevel = 2;
		}
		else if( portalAoEIncreaselvl1 == true)
		{
			slowEffectLevel = 1;
		}
		
		return slowEffectLevel;
	}

	// Dissipator Ugrades
	public int GetDissipatorSparkRadiusLevel()
	{
		// 0–2 from the spark radius flags. dissipatorCanSpark itself is not consulted.
		int dissipatorCanSparkUpgrade = 0;
		
		if( dissipatorSparkRadiusLvl2 == true)
		{
			dissipatorCanSparkUpgrade = 2;
		}
		else if( dissipatorSparkRadiusLvl1 == true)
		{
			dissipatorCanSparkUpgrade = 1;
		}
		
		return dissipatorCanSparkUpgrade;
	}
	
	public int GetDissipatorDurationLevel()
	{
		// 0–2 from the dissipator duration flags.
		int durationLevel = 0;
		
		if( dissipatorDurationIncreaseLvl2== true)
		{
			durationLevel= 2;
		}
		else if( dissipatorDurationIncreaseLvl1== true)
		{
			durationLevel= 1;
		}
		
		return durationLevel;
		
	}

	public Vector4 ConvertIntToFlags( int number)
	{
		// Turns a level into a one-hot Vector4, putting 0 in x, 1 in y, 2 in z and 3 in w, so
		// shader-style code can select a level by component.
		Vector4 flags;
		switch(number)
		{
		case 0:
			flags = new Vector4(1.0f,0.0f,0.0f,0.0f);	//max will = 1.0
			break;
		case 1:
			flags = new Vector4(0.0f,1.0f,0.0f,0.0f);	//max will = 0.66
			break;
		case 2:
			flags = new Vector4(0.0f,0.0f,1.0f,0.0f);	//max will = 0.55
			break;
		case 3:
		// Any value outside 0–2, including negatives, falls through to the w component.
		default:
			flags = new Vector4(0.0f,0.0f,0.0f,1.0f);	//max will = 0.50
			break;
		}
		return flags;
	}

	public Vector4 GetWarpgunLevelFlags(int level)
	{
		// The level is passed through unchanged, so a 1-based level of 3 selects w while level 0
		// selects x.
		return ConvertIntToFlags(level);
	}

	public Vector4 GetWarpgunDragFlags()
	{
		// For example, with only portalSlowEffectIncreaseLvl1 set the level is 1, giving
		// (0,1,0,0).
		int effectLevel = GetWarpgunDragLevel();
		
		return ConvertIntToFlags(effectLevel);
		
	}

	public Vector4 GetWarpgunAOEFlags()
	{
		// Same conversion for the AoE level; with both AoE flags set the result is (0,0,1,0).
		int effectLevel = GetWarpgunAOELevel();
		
		return ConvertIntToFlags(effectLevel);
		
	}

	public int GetFlameSlowdown()
	{
		// Gives 1 when the flame slowdown upgrade is on, otherwise 0.
		int flameSlowFlags = 0;
		
		if( flameSlowdownUpgrade == true)
		{
			flameSlowFlags= 1;
		}
		else
		{
			flameSlowFlags= 0;
		}

		return flameSlowFlags;
	}

}


/// <summary>
/// Serializable toggles for upgrades that are not tied to one weapon. Of these, only psTricks is
/// read in this class, which passes it to the ability points every frame.
/// </summary>
[Serializable] 
public class PlayerUpgradeFlags
{
	public bool oobDuration;				// OOB powerups last longer
	public bool pickupLevel2Upgrade;		// Get upgraded powerups, instead of one level powerups
	public bool freeWeaponReload;			// Free physical powerup items (hunter, splitter, etc.)
	public bool freeWeaponDrop;				// Free physical powerup items when the player gets hit (target, apex, brainiac, etc.)
	public bool freeCanisterAtStart;		// All racers have at least one AP canister at the start of race
	public bool freeRaceStartBoost;			// Pressing the accelerator at the start of the race results in larger acceleration for brief time
	public bool	psTricks;					// enable PS tricks that cannister can gift
	public PlayerUpgradeFlags()
	{}
}

/// <summary>
/// Per-racer component that carries the racer's upgrade flags and ability points, and refreshes the
/// ability points each frame from the racer's car state.
/// </summary>
public class RacerPlayerGameData : MonoBehaviour {
	
	public Racer ourRacer;
	
	public RacerAbilityPoints abilityPoints;
	public bool isOutOfBounds;
	public bool isProtectedByDissipator;
	public bool justPortaled;
	public bool justDeathReset;
	
	/// <summary>
	/// Awake replaces both flag objects, so any values set before Awake are lost. Upgrades have to
	/// be applied afterwards, for example through TurnOnWeaponUpgradesByID.
	/// </summary>
	public WeaponUpgradeFlags weaponUpgrades;
	public PlayerUpgradeFlags playerUpgrades;
	// disable ap charging in 'ram' and 'warner' assets
	public bool disablePsCharging;
	
	/// <summary>
	/// Clears the per-race state flags and creates fresh ability points and empty upgrade flags.
	/// </summary>
	public void Awake()
	{
		isOutOfBounds = false;
		isProtectedByDissipator = false;
		justPortaled = false;
		justDeathReset = false;
		
		abilityPoints = new RacerAbilityPoints();
	
		weaponUpgrades = new WeaponUpgradeFlags();
		playerUpgrades = new PlayerUpgradeFlags();
	}
	
	void Update()
	{
		// The Racer is looked up again every frame rather than cached once.
		ourRacer = gameObject.GetComponent<Racer>();

		GameObject vehicle = ourRacer.VehicleInstance.Vehicle;
		CarSim carSim = null;
		if(vehicle)
		{
		    carSim = vehicle.GetComponent<CarSim>();
			
			// Only the first CarSim found is kept. If the vehicle is replaced later, myCarSim
			// keeps pointing at the earlier one.
			if(abilityPoints.myCarSim == null)
			{
				abilityPoints.myCarSim = carSim;
			}
		}

		// While input is not allowed, the ability points get no out-of-bounds or charging updates.
		if(ourRacer && ourRacer.inputNotAllowed == false)
		{
			abilityPoints.SetIsOutOfBounds( isOutOfBounds );
			//reset data per frame
			if(carSim)
			    // stop AP charging (psCharge && psTricks) while railgunned,
				// and in 'ram' and 'warner' assets
			    abilityPoints.UpdateGameData( (carSim.isHitByRailgun == false) && (disablePsCharging == false), 
			                                  playerUpgrades.psTricks ); 
			
		}
		// justAddedCanister works as a short pulse: it is cleared at the end of this Update, after
		// UpdateGameData has run, so readers see it as true only until then.
		if( abilityPoints.justAddedCanister == true )
		{
			abilityPoints.justAddedCanister = false;
		}
	}

	//added for dev purposes, allow me to turn- on/-off weapon upgrades by index
	public void TurnOnWeaponUpgradesByID( PlayerProfileData data, int id)  
	{
		// Looks the upgrade up by its id in the profile and applies it through its asset name. An
		// unknown id only logs a message.
		Upgrade upgrade = data.GetUpgrade( id  );
		if( upgrade != null)
		{
			string assetName = upgrade.assetName;
			data.SetWeaponUpgradeByAssetName( assetName , this );
		}
		else
		{
			Debug.Log("UPGRADE ID : " + id + " not found");
		}
	}

	public void InitalizeVehicleUpgrades( CarConfig vehicleConfig)
	{
		// Without the charge rate upgrade the coefficient keeps whatever value it already had.
		if(vehicleConfig.Upgrade_meter_ChargeRate == true)
		{
			abilityPoints.upgradeAbilityCoefficient = 1.1f;
		}
		// The canister cap starts at 1 and gains 1 for each capacity upgrade, so it ranges from 1
		// to 3; both upgrades give 3.
		abilityPoints.maxNumCanister =1;
		if(vehicleConfig.Upgrade_meter_AbilityCapacity2 == true)
		{
			abilityPoints.maxNumCanister +=1;
		}
		if(vehicleConfig.Upgrade_meter_AbilityCapacity1 == true)
		{
			abilityPoints.maxNumCanister +=1;
		}
	}

	public int GetMaxUpgradeLevelForPowerup(PowerUpType type)
	{
		// A powerup type that is not listed keeps the base level of 1. Listed types return 3 or 2
		// from their Lvl3 or Lvl2 flag, with Lvl3 taking priority.
		int maxLevel = 1;
		switch( type)
		{
		case PowerUpType.OOB_POWERUPTYPE_PORTAL:
			if(weaponUpgrades.isPortalLvl3)
			{
				maxLevel = 3;
			}
			else if(weaponUpgrades.isPortalLvl2)
			{
				maxLevel = 2;
			}
			else
			{
				maxLevel = 1;
			}
			break;
		case PowerUpType.OOB_POWERUPTYPE_ROCKET:
			if(weaponUpgrades.isRocketLvl3)
			{
				maxLevel = 3;
			}
			else if(weaponUpgrades.isRocketLvl2)
			{
				maxLevel = 2;
			}
			else
			{
				maxLevel = 1;
			}
			break;
		case PowerUpType.OOB_POWERUPTYPE_TIMEBOMB:
			if(weaponUpgrades.isBombLvl3)
			{
				maxLevel = 3;
			}
			else if(weaponUpgrades.isBombLvl2)
			{
				maxLevel = 2;
			}
			else
			{
				maxLevel = 1;
			}
			break;
		case PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER:
			if(weaponUpgrades.isFlameLvl3)
			{
				maxLevel = 3;
			}
			else if(weaponUpgrades.isFlameLvl2)
			{
				maxLevel = 2;
			}
			else
			{
				maxLevel = 1;
			}
			break;
		case PowerUpType.OOB_POWERUPTYPE_RAILGUN:
			if(weaponUpgrades.isRailLvl3)
			{
				maxLevel = 3;
			}
			else if(weaponUpgrades.isRailLvl2)
			{
				maxLevel = 2;
			}
			else
			{
				maxLevel = 1;
			}
			break;
		case PowerUpType.OOB_POWERUPTYPE_DISSIPATOR:
			if(weaponUpgrades.isDissipatorLvl3)
			{
				maxLevel = 3;
			}
			else if(weaponUpgrades.isDissipatorLvl2)
			{
				maxLevel = 2;
			}
			else
			{
				maxLevel = 1;
			}
			break;
		}
		
		return maxLevel;
	}
	
	/// <summary>
	/// Clears the ability points when the race ends, so nothing carries into the next race.
	/// </summary>
	private void OnRaceOver()
	{
		abilityPoints.reset();
	}
}
