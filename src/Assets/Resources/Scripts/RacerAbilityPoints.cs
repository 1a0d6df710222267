/*
 * Holds one racer's ability meter and trick scores. UpdateGameData, called each frame, gathers air
 * and trick points while airborne and feeds driving charge into the meter. ClearOutTrickPoints
 * folds a finished jump into the race totals and puts its bonus in the meter. AddPointsToMeter
 * turns each full meter into a canister, up to maxNumCanister; firedAbility spends a canister and
 * HitByRailGun drains the partial meter.
 */
using UnityEngine;

// The racer's ability (phase shift) meter: charged by driving, drifting, air time and tricks,
// full meters become canisters that the racer fires; a railgun hit drains it.
public class RacerAbilityPoints
{
	public const float CHARGE_PER_SECOND = 4.0f;
	public const float DRIFT_CHARGE_PER_SECOND = 8.0f;
	public const float AIR_POINTS_PER_SECOND = 20.0f;
	public const float TRICK_POINTS_PER_SECOND = 100.0f;
	public const float TRICK_TO_METER_RATIO = 0.1f;

	public CarSim myCarSim = null;

	public float currentValue = 0.0f;
	public float maxValue = 100.0f;
	public int numCanisters = 0;
	public int maxNumCanister = 1;
	public bool justAddedCanister = false;
	public float upgradeAbilityCoefficient = 1.0f;

	public float speed = 0.0f;
	public bool isAirborne = false;
	public bool isDrifting = false;
	public bool isFlipping = false;
	public bool isSpinning = false;
	public bool isRolling = false;

	// points of the current jump
	public float trickAirPoints = 0.0f;
	public float trickFlipPoints = 0.0f;
	public float trickSpinPoints = 0.0f;
	public float trickRollPoints = 0.0f;
	public float trickBonusPoints = 0.0f;
	public int numberOfTricksCompleted = 0;
	public bool storeTrickPoints = false;
	public float timeStampForAbilityBarTransition = 0.0f;

	// points of the whole race
	public float raceAirPoints = 0.0f;
	public float raceFlipPoints = 0.0f;
	public float raceSpinPoints = 0.0f;
	public float raceRollPoints = 0.0f;
	public float bridgeRollPoints = 0.0f;

	public bool justHitByRailgun = false;
	public float amountOfMeterWhenHitWithRailgun = 0.0f;

	private bool isOutOfBounds = false;

	public void reset()
	{
		currentValue = 0.0f;
		numCanisters = 0;
		justAddedCanister = false;
		speed = 0.0f;
		isAirborne = false;
		isDrifting = false;
		isFlipping = false;
		isSpinning = false;
		isRolling = false;
		ClearOutTrickPoints();
		numberOfTricksCompleted = 0;
		storeTrickPoints = false;
		raceAirPoints = 0.0f;
		raceFlipPoints = 0.0f;
		raceSpinPoints = 0.0f;
		raceRollPoints = 0.0f;
		bridgeRollPoints = 0.0f;
		justHitByRailgun = false;
		amountOfMeterWhenHitWithRailgun = 0.0f;
		isOutOfBounds = false;
	}

	public void SetIsOutOfBounds(bool outOfBounds)
	{
		isOutOfBounds = outOfBounds;
	}

	public void UpdateGameData(bool canCharge, bool psTricks)
	{
		// While out of bounds nothing accrues: no trick points and no charge.
		if (isOutOfBounds)
		{
			return;
		}

		float dt = Time.deltaTime;
		if (isAirborne)
		{
			trickAirPoints += AIR_POINTS_PER_SECOND * dt;
			if (isFlipping) trickFlipPoints += TRICK_POINTS_PER_SECOND * dt;
			if (isSpinning) trickSpinPoints += TRICK_POINTS_PER_SECOND * dt;
			if (isRolling) trickRollPoints += TRICK_POINTS_PER_SECOND * dt;
			// While a canister is held and psTricks is off, the bonus keeps its last value, so
			// later tricks in the same jump add nothing to it.
			if (psTricks || numCanisters == 0)
			{
				trickBonusPoints = (trickFlipPoints + trickSpinPoints + trickRollPoints) * TRICK_TO_METER_RATIO;
			}
		}

		if (canCharge && speed > 1.0f)
		{
			// Example: drifting with a coefficient of 1 over a dt of 0.5 gives 8 * 1 * 0.5 = 4
			// points. At a speed of 1 or less no charge is given.
			float charge = (isDrifting ? DRIFT_CHARGE_PER_SECOND : CHARGE_PER_SECOND) * upgradeAbilityCoefficient * dt;
			AddPointsToMeter(charge, false);
		}
	}

	public void AddPointsToMeter(int points, bool showFx)
	{
		AddPointsToMeter((float)points, showFx);
	}

	private void AddPointsToMeter(float points, bool showFx)
	{
		// Once all canisters are full, the partial meter is held at zero and the points are
		// dropped.
		if (numCanisters >= maxNumCanister)
		{
			currentValue = 0.0f;
			return;
		}

		currentValue += points;
		// Example with maxValue 100 and one canister allowed: 90 + 30 = 120 fills a canister and
		// leaves 20, and the check below then sets the meter back to 0.
		while (currentValue >= maxValue && numCanisters < maxNumCanister)
		{
			currentValue -= maxValue;
			numCanisters++;
			justAddedCanister = true;
		}
		if (numCanisters >= maxNumCanister)
		{
			currentValue = 0.0f;
		}
	}

	// the jump is over: the trick points go to the race totals and the bonus goes into the meter
	public void ClearOutTrickPoints()
	{
		// reset also calls this, and it zeroes these totals right after the call.
		raceAirPoints += trickAirPoints;
		raceFlipPoints += trickFlipPoints;
		raceSpinPoints += trickSpinPoints;
		raceRollPoints += trickRollPoints;
		if (trickBonusPoints > 0.0f)
		{
			AddPointsToMeter(trickBonusPoints, true);
		}

		trickAirPoints = 0.0f;
		trickFlipPoints = 0.0f;
		trickSpinPoints = 0.0f;
		trickRollPoints = 0.0f;
		trickBonusPoints = 0.0f;
	}

	public bool isAbilityReady()
	{
		return numCanisters > 0;
	}

	public void firedAbility()
	{
		if (numCanisters > 0)
		{
			numCanisters--;
		}
	}

	public void HitByRailGun(float drainAmount)
	{
		// Example: a meter of 30 hit with a drain of 50 loses 30 and ends at 0. An empty meter
		// loses nothing, and justHitByRailgun stays false.
		float drained = Mathf.Min(currentValue, drainAmount);
		amountOfMeterWhenHitWithRailgun = drained;
		currentValue -= drained;
		justHitByRailgun = drained > 0.0f;
	}
}
