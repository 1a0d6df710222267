/*
 * Holds one racer's race statistics and turns them into rewards. A negative time marks a
 * did-not-finish, and races named with a "Tutorial_" prefix count as tutorials. Experience and
 * coins are a base amount scaled by a placement multiplier given in tenths. Bonus coins come from
 * air points, portals and weapon hits, and each bonus is capped. DNF pays nothing in every
 * calculation, and a tutorial pays only its fixed coin reward.
 */
using System;
using UnityEngine;

public class RaceResults
{
	public string name;
	public Racer.NetworkId racerNetworkId;
	public string raceName;
	public string vehicle;
	public float time;
	public int position;
	public int rollPoints;
	public int flipPoints;
	public int spinPoints;
	public int airPoints;
	public int opponentsHitWithWeapons;
	public int opponentsHitWithLvl2Weapons;
	public int opponentsHitWithLvl3Weapons;
	public int shortcutsTaken;
	public int portalsTaken;
	public int skillShotsTaken;
	public int specialPoints;
	
	const int baseExp = 150;
	const int baseMoney = 700;
	const int tutorialRewardCoins = 250;

	public RaceResults()
	{
	}

	public bool IsDnf()
	{
		// Zero counts as finished; only negative times are treated as not finishing.
		return time < 0;
	}

	public bool IsTutorial()
	{
		return raceName.StartsWith("Tutorial_");
	}

	public int CalculateExperienceEarnt ()
	{
		if (IsDnf()) {
			return 0;
		}

		if (IsTutorial()) {
			return 0;
		}

		int expGot;
		int placeMod = 15;
		// Positions 0 and 1 share the top multiplier, while 8 and above, or negative values, fall
		// to 14.
		switch (position) {
		case 0:
		case 1:
			placeMod = 30;
			break;
		case 2:
			placeMod = 27;
			break;
		case 3:
			placeMod = 24;
			break;
		case 4:
			placeMod = 22;
			break;
		case 5:
			placeMod = 20;
			break;
		case 6:
			placeMod = 18;
			break;
		case 7:
			placeMod = 16;
			break;
		default:
			placeMod = 14;
			break;
		}

		// The multiplier is in tenths; for example, second place gives 150 * 27 / 10 = 405.
		expGot = (int)(baseExp) * placeMod / 10;

		return expGot;
	}

	public int CalculateCoinsEarnt()
	{
		if (IsDnf()) {
			return 0;
		}

		if(IsTutorial()) {
			return tutorialRewardCoins;
		}

		int coinsGot;
		int placeMod = 10;
		switch (position) {
		case 0:
		case 1:
			placeMod = 30;
			break;
		case 2:
			placeMod = 27;
			break;
		case 3:
			placeMod = 24;
			break;
		case 4:
			placeMod = 22;
			break;
		case 5:
			placeMod = 20;
			break;
		case 6:
			placeMod = 18;
			break;
		case 7:
			placeMod = 16;
			break;
		default:
			placeMod = 14;
			break;
		}
		
		// For example, third place gives 700 * 24 / 10 = 1680, and first place gives 2100.
		coinsGot = (int)(baseMoney) * placeMod / 10;

		return coinsGot;
	}

	public int CalculateTicketsEarnt()
	{
		if(!PlayerProfileData.requireTickets) {
			return 0;
		}

		// When tickets are required the result is still 0.
		int ticketsGot=0;
		return ticketsGot;
	}

	public int CalculateBonusCoinsAirPoints()
	{
		if (IsTutorial()) {
			return 0;
		}

		if (IsDnf()) {
			return 0;
		}

		int coinsGot = 0;

		// Integer division pays per full 500 points: 1499 air points give 2 * 100 = 200. The 2000
		// cap is reached at 10000 points.
		coinsGot = (int)(airPoints / 500 ) * 100;
		if(coinsGot > 2000) {
			coinsGot = 2000;
		} else if(coinsGot < 0) {
			coinsGot = 0;
		}
		return coinsGot;
	}

	public int CalculateBonusCoinsPortalsTaken()
	{
		if (IsTutorial()) {
			return 0;
		}

		if (IsDnf()) {
			return 0;
		}

		int coinsGot = 0;
		// Pays 125 per portal, reaching 1250 at ten or more. Negative counts clamp to 0.
		if (portalsTaken < 10) {
			coinsGot = portalsTaken * 125;
		} else {
			coinsGot = 1250;
		}
		if(coinsGot < 0) {
			coinsGot = 0;
		}
		return coinsGot;
	}

	public int CalculateBonusCoinsPowerupHits()
	{
		if (IsTutorial()) {
			return 0;
		}

		if (IsDnf()) {
			return 0;
		}

		int coinsGot = 0;
		// Only the plain weapon-hit count is rewarded here; the level 2 and level 3 hit counts are
		// not used.
		if (opponentsHitWithWeapons < 10) {
			coinsGot = opponentsHitWithWeapons * 125;
		} else {
			coinsGot = 1250;
		}

		if(coinsGot < 0) {
			coinsGot = 0;
		}
		return coinsGot;
	}
}
