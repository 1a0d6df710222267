/*
 * Chooses which subtasks an AI car's brain runs. OnStart registers track-spline navigation, car
 * control and the pre-race strategy. Each Process call then copies the vehicle state into the
 * output and, in a fixed order, considers avoiding a nearby racer, seeking a pickup or paid
 * booster, using the held power-up, handling air time, trying a shortcut spline and reversing when
 * stuck, adding the matching task to the AIBrain. Most of these checks first test Active flags so
 * that a running task is left alone. OnEnd removes the base tasks and whichever others are still
 * Active.
 */
using System.Diagnostics;
using UnityEngine;

public class AITaskStrategyCarDefault : AITaskStrategy
{
    /// <summary>
    /// Behaviour switches read by OnStart and Process. All default to false, and the constructor
    /// turns on only allowAvoidStrat.
    /// </summary>
    public bool allowPickStrat = false;
    public bool allowWeaponStrat = false; 
    public bool allowAvoidStrat = false;
    public bool allowShortcutStrat = false; 
    public bool allowPreraceStrat = false ; 
    public bool allowPaidRaceBoost = false ;

    /// <summary>
    /// Distance thresholds that the weapon helpers compare with the distance stored in
    /// closestRacers entries.
    /// </summary>
    const float MAX_SHOOT_ATTEMPT_DISTANCE = 40f;
    const float MAX_DROP_DISTANCE = 50f;
    const float MIN_DROP_DISTANCE = 15f;
    /// <summary>
    /// Used only as the starting minimum in AvoidRacerStrategy; because it exceeds
    /// MIN_AVOID_DISTANCE, any candidate under 75 replaces it.
    /// </summary>
    const float LOSING_BADLY_DISTANCE = 100f;

    const float MIN_SHOOT_ATTEMPT_DISTANCE = 20f;
	private const float MIN_AVOID_DISTANCE = 75.0f;

	private AITask navigationTask;
	private AITask carControlTask;

	/// <summary>
	/// Each subtask object is created once and reused on every add, so fields such as target,
	/// pickupData and boostData are overwritten just before the task is added again.
	/// </summary>
	private AITaskControlShootVehicle carShootTask;
    private AITaskControlShootImmediately carShootNowTask;
    private AITaskControlDropWeapon dropWeaponTask;
    private AITaskControlInAir inAirTask;
    private AITaskControlPreRaceBoost preRaceBoostTask;
    private AITaskControlReverse reverseTask;

	private AITaskStrategyPreRace preRaceStrategyTask;
	private AITaskStrategyGetPickup pickupStrategyTask;
    private AITaskStrategyHitRaceBooster boosterStrategyTask;
	private AITaskStrategyTrackTarget trackTargetTask;
    private AITaskStrategyAvoidTarget avoidTargetTask;
    private AITaskStrategyShortcutSpline shortcutSplineTask;
    /// <summary>
    /// Time.time of the last Process call in which no power-up was held; WeaponStrategy measures
    /// how long the current power-up has been kept from this value.
    /// </summary>
    private float dropTimeStamp;

	public AITaskStrategyCarDefault()
	{
		navigationTask = ScriptableObject.CreateInstance(typeof(AITaskNavigationTrackSpline)) as AITaskNavigationTrackSpline;
		carControlTask = ScriptableObject.CreateInstance(typeof(AITaskControlCar)) as AITaskControlCar;

		carShootTask = ScriptableObject.CreateInstance<AITaskControlShootVehicle>();
        carShootNowTask = ScriptableObject.CreateInstance<AITaskControlShootImmediately>();
        dropWeaponTask = ScriptableObject.CreateInstance<AITaskControlDropWeapon>();
        inAirTask = ScriptableObject.CreateInstance<AITaskControlInAir>();
        preRaceBoostTask = ScriptableObject.CreateInstance<AITaskControlPreRaceBoost>();
        reverseTask = ScriptableObject.CreateInstance<AITaskControlReverse>();

		preRaceStrategyTask = ScriptableObject.CreateInstance<AITaskStrategyPreRace>();
		pickupStrategyTask = ScriptableObject.CreateInstance<AITaskStrategyGetPickup>();
        boosterStrategyTask = ScriptableObject.CreateInstance<AITaskStrategyHitRaceBooster>();
        trackTargetTask = ScriptableObject.CreateInstance<AITaskStrategyTrackTarget>();
        avoidTargetTask = ScriptableObject.CreateInstance<AITaskStrategyAvoidTarget>();
        shortcutSplineTask = ScriptableObject.CreateInstance<AITaskStrategyShortcutSpline>();

        allowAvoidStrat = true;
	}

	public override void OnStart(AIBrain parentBrain)
	{
		base.OnStart(parentBrain);

		// Base tasks for the whole run; OnEnd removes these two without checking Active.
		parentBrain.AddNavigationTask(navigationTask);
		parentBrain.AddControlTask(carControlTask);

		parentBrain.AddStrategyTask(preRaceStrategyTask);

		// The flag is read only here, so changing allowPreraceStrat after OnStart does not add the
		// boost task for that run.
		if (allowPreraceStrat)
		{
			parentBrain.AddControlTask(preRaceBoostTask);
		}
	}

	public override void OnEnd(AIBrain parentBrain)
	{
		parentBrain.RemoveControlTask(carControlTask);
		parentBrain.RemoveNavigationTask(navigationTask);

		// The optional tasks may never have been added, so each one is removed only when its
		// Active flag is set.
		if(preRaceBoostTask.Active)
		{
			parentBrain.RemoveControlTask(preRaceBoostTask);
		}

		if(preRaceStrategyTask.Active)
		{
			parentBrain.RemoveStrategyTask(preRaceStrategyTask);
		}

        if (shortcutSplineTask.Active)
        {
            parentBrain.RemoveStrategyTask(shortcutSplineTask);
        }
		
		if(carShootTask.Active)
		{
			parentBrain.RemoveControlTask(carShootTask);
		}

        if (carShootNowTask.Active)
        {
            parentBrain.RemoveControlTask(carShootNowTask);
        }

        if (dropWeaponTask.Active)
        {
            parentBrain.RemoveControlTask(dropWeaponTask);
        }

        if (inAirTask.Active)
        {
            parentBrain.RemoveControlTask(inAirTask);
        }

        if (reverseTask.Active)
        {
            parentBrain.RemoveControlTask(reverseTask);
        }

		if (pickupStrategyTask.Active)
		{
			parentBrain.RemoveStrategyTask(pickupStrategyTask);
		}

        if (boosterStrategyTask.Active)
        {
            parentBrain.RemoveStrategyTask(boosterStrategyTask);
        }

        if (trackTargetTask.Active)
        {
            parentBrain.RemoveStrategyTask(trackTargetTask);
        }

        if (avoidTargetTask.Active)
        {
            parentBrain.RemoveStrategyTask(avoidTargetTask);
        }

        if (shortcutSplineTask.Active)
        {
            parentBrain.RemoveStrategyTask(shortcutSplineTask);
        }

		base.OnEnd(parentBrain);
	}

    public override bool Process(AIBrain parentBrain, Racer racer, IAITaskInput input, IAITaskOutput output)
	{
		AITaskStrategyInput strategyInput = (AITaskStrategyInput)input;
		AITaskStrategyOutput strategyOutput = (AITaskStrategyOutput)output;

		// Passed through unchanged so that Merge can hand the vehicle state on in the combined
		// output.
		strategyOutput.VehiclePosition = strategyInput.VehiclePosition;
		strategyOutput.VehicleDirection = strategyInput.VehicleDirection;
		strategyOutput.VehicleVelocity = strategyInput.VehicleVelocity;

        // Example: with allowShortcutStrat true, racePosition 3 and 2 canisters this gives true;
        // the leader, or a car with 0 canisters, gets false.
        strategyOutput.okToTakePortalShortcut = allowShortcutStrat && (racer.racePosition != 1) && racer.playerGameData.abilityPoints.numCanisters > 0 ? true : false;

        AvoidRacerStrategy(parentBrain, racer);
        

		PickupData pickupData;
        // Pickup seeking needs the race started, checkpoint 1 reached, no pickup or avoid task
        // running, and a pickup found by the layout data. The found data is stored in the reused
        // task before it is added.
        if (racer.raceStarted && allowPickStrat && racer.reliableSyncData.raceCheckpoint >= 1 && !pickupStrategyTask.Active && !avoidTargetTask.Active && racer.raceLayoutData.FindNextClosestPickUp(racer.Position, racer.raceSplineU, racer.raceSpline, racer.raceSplineT, out pickupData) == true)
		{
			pickupStrategyTask.pickupData = pickupData;
			parentBrain.AddStrategyTask(pickupStrategyTask);
		}

        RaceBoostData boosterData;
        // Paid boosters use the same gates, except that an active avoid task does not block them.
        if (racer.raceStarted && allowPaidRaceBoost && racer.reliableSyncData.raceCheckpoint >= 1 && !boosterStrategyTask.Active && racer.raceLayoutData.FindNextClosestPaidBooster(racer.Position, racer.raceSplineU, racer.raceSpline, racer.raceSplineT, out boosterData) == true)
        {
            boosterStrategyTask.boostData = boosterData;
            parentBrain.AddStrategyTask(boosterStrategyTask);
        }

		WeaponStrategy(parentBrain, racer);

		if(racer.playerGameData.abilityPoints.isAirborne && !inAirTask.Active)
		{
			parentBrain.AddControlTask(inAirTask);
		}

        // Added whenever the current spline is a RaceSpline; AITaskStrategyShortcutSpline itself
        // returns false when that spline does not lead to a shortcut portal.
        if (racer.raceSpline is RaceSpline && !shortcutSplineTask.Active)
        {
            parentBrain.AddStrategyTask(shortcutSplineTask);
        }

		// Stuck test: speed below 1 with more than 10 continuous collisions. The cast throws
		// InvalidCastException if racer is not a RacerAI.
		if(strategyOutput.VehicleVelocity.magnitude < 1.0f && ((RacerAI)racer).numberOfContinuiousCollisions > 10)
		{
            RaycastHit hitInfo;

            // Takes the bit for the Vehicle layer and inverts it, so the ray below ignores cars
            // and can hit everything else.
            int layerMask = 1 << LayerMask.NameToLayer("Vehicle");
            layerMask = ~layerMask;

            UnityEngine.Debug.DrawRay(strategyOutput.VehiclePosition + Vector3.up * 1f, strategyInput.VehicleDirection * -6f, Color.cyan, 1.0f);
            // Probes 3 units straight behind, from 1 unit up. If something blocks the rear, no
            // reverse task is added this call.
            if (Physics.Raycast(strategyOutput.VehiclePosition + Vector3.up * 1f, strategyInput.VehicleDirection * -1f, out hitInfo, 3.0f, layerMask))
            {
                return true;
            }

			if(!reverseTask.Active)
			{
				parentBrain.AddControlTask(reverseTask);
			}
		}

        return true;
    }

	/// <summary>
	/// Forwards the vehicle state and the shortcut permission, and leaves desiredSplineCenterBias
	/// to the other strategy tasks whose Merge sets it.
	/// </summary>
	public override void Merge(IAITaskOutput output, int numTasks, IAITaskOutput combinedOutput)
	{
		AITaskStrategyOutput strategyOutput = (AITaskStrategyOutput)output;
		AITaskStrategyOutput combined = (AITaskStrategyOutput)combinedOutput;

		combined.VehiclePosition = strategyOutput.VehiclePosition;
		combined.VehicleDirection = strategyOutput.VehicleDirection;
		combined.VehicleVelocity = strategyOutput.VehicleVelocity;
        combined.okToTakePortalShortcut = strategyOutput.okToTakePortalShortcut;
	}

	/// <summary>
	/// Picks a racer to steer around and starts avoidTargetTask with it; does nothing while
	/// tracking or already avoiding, or when avoidance is off.
	/// </summary>
	private void AvoidRacerStrategy(AIBrain parentBrain, Racer racer)
	{
		if(trackTargetTask.Active || avoidTargetTask.Active || !allowAvoidStrat)
		{
			return;
		}

		// If we were going to avoid a player do that instead..
		Racer.RacerDistancePair closestRacer = new Racer.RacerDistancePair();
		closestRacer.racer = null;
		Racer player = null;
		float minRacerDistance = LOSING_BADLY_DISTANCE;

		// The scan stops at the first entry 75 or more away, so player is only found among the
		// entries visited. A racer within 75 and under 5 apart in raceSplineU counts: a player is
		// taken at once, and otherwise the nearest such AI racer is kept.
		foreach(Racer.RacerDistancePair cr in racer.closestRacers)
		{
			if (cr.racer is RacerPlayer)
				player = cr.racer;

			if(cr.distance < MIN_AVOID_DISTANCE)
			{
				float distanceFromCenter = Mathf.Abs(racer.raceSplineU - cr.racer.raceSplineU);

				if(distanceFromCenter < 5.0f)
				{
					if (cr.racer is RacerPlayer) {
						closestRacer = cr;
						break;
					}
                    else if (cr.distance < minRacerDistance)
                    {
                        closestRacer = cr;
                        minRacerDistance = cr.distance;
                    }
				}
			}
			else
			{
				break;
			}
		}

		// A chosen player is always avoided, but an AI racer only when it is ahead. For example,
		// an AI racer at T 0.42 against this racer's 0.40 is avoided, while one at 0.38 is not.
		if (closestRacer.racer != null)
		{
			if (closestRacer.racer is RacerPlayer) {
				avoidTargetTask.target = closestRacer.racer;
                avoidTargetTask.thePlayer = player;
				parentBrain.AddStrategyTask(avoidTargetTask);
			}
            else if (closestRacer.racer.raceSplineT > racer.raceSplineT)
            {
				avoidTargetTask.target = closestRacer.racer;
                avoidTargetTask.thePlayer = player;
				parentBrain.AddStrategyTask(avoidTargetTask);
            }
		}
	}

	/// <summary>
	/// Needs a shoot task instance, at least one nearby racer (so closestRacers[0] is valid in the
	/// helpers), no shoot or drop task running, and weapons enabled.
	/// </summary>
	private void WeaponStrategy(AIBrain parentBrain, Racer racer)
	{
		if (!carShootTask || racer.closestRacers.Count == 0 || carShootTask.Active || dropWeaponTask.Active || carShootNowTask.Active || !allowWeaponStrat)
		{
			return;
		}

		VehicleInstance myInstance = racer.VehicleInstance;

        // While no power-up is held, the stamp follows Time.time, so it stays close to the moment
        // a power-up was gained.
        if (myInstance.currentPowerUp == PowerUpType.OOB_POWERUPTYPE_NONE)
        {
            dropTimeStamp = Time.time;

            return;
        }

		// A power-up held for more than 10 seconds is dropped when CarSim allows it. For example,
		// gained at 30.0 s and still held at 40.5 s gives 10.5 > 10, so dropWeaponTask is added
		// instead of running a type-specific strategy.
		if (Time.time - dropTimeStamp > 10f && 
				myInstance.Vehicle.GetComponent<CarSim>().AllowedToDropPowerup(myInstance.currentPowerUp))
		{
			parentBrain.AddControlTask(dropWeaponTask);
			return;
		}

		switch(myInstance.currentPowerUp)
		{
			case PowerUpType.OOB_POWERUPTYPE_PORTAL :
				PortalWeaponStrat(parentBrain, racer);
				break;

			case PowerUpType.OOB_POWERUPTYPE_ROCKET :
				RocketWeaponStrat(parentBrain, racer);
				break;

			case PowerUpType.OOB_POWERUPTYPE_TIMEBOMB :
				TimeBombWeaponStrat(parentBrain, racer);
				break;

			case PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER :
				FlamethrowerWeaponStrat(parentBrain, racer);
				break;

			case PowerUpType.OOB_POWERUPTYPE_RAILGUN :
				RailgunWeaponStrat(parentBrain, racer);
				break;
		}
	}

	/// <summary>
	/// Portal: the leader drops it if allowed and otherwise fires at once. When the closest racer
	/// is ahead, the car fires only if that racer is more than 20 away; when it is not ahead, the
	/// car fires at once.
	/// </summary>
	private void PortalWeaponStrat(AIBrain parentBrain, Racer racer)
	{
		Racer.RacerDistancePair closestRacer = racer.closestRacers[0];
		VehicleInstance myInstance = racer.VehicleInstance;

		if (racer.racePosition == 1)
		{
			if(myInstance.Vehicle.GetComponent<CarSim>().AllowedToDropPowerup(myInstance.currentPowerUp))
			{
				parentBrain.AddControlTask(dropWeaponTask);
			}
			else
			{
				parentBrain.AddControlTask(carShootNowTask);
			}
		}
		else if (closestRacer.racer.raceSplineT > racer.raceSplineT)
		{
			if (closestRacer.distance > MIN_SHOOT_ATTEMPT_DISTANCE)
			{
				parentBrain.AddControlTask(carShootNowTask);
			}
		}
		else
		{
			parentBrain.AddControlTask(carShootNowTask);
		}
	}

	/// <summary>
	/// Rocket, chosen by nPowerUpLevel. At level 0 the leader drops it if allowed; any other car
	/// aims at and tracks the closest racer when that racer is ahead and within 40. Level 1 fires
	/// at once only at a racer ahead beyond 40, and higher levels always fire at once.
	/// </summary>
	private void RocketWeaponStrat(AIBrain parentBrain, Racer racer)
	{
		Racer.RacerDistancePair closestRacer = racer.closestRacers[0];
		VehicleInstance myInstance = racer.VehicleInstance;

		if (racer.racePosition == 1 && myInstance.nPowerUpLevel == 0)
		{
            if (myInstance.Vehicle.GetComponent<CarSim>().AllowedToDropPowerup(myInstance.currentPowerUp))
			{
				parentBrain.AddControlTask(dropWeaponTask);
			}
		}
		// if powerup is level 0, shoot at anyone who has a lower racePosition withenn MAX_SHOOT_ATTEMPT_DISTANCE
		else if(myInstance.nPowerUpLevel == 0)
		{		
			// Dont shoot the player if they are 5th or lower
			if((closestRacer.racer as RacerPlayer) != null && closestRacer.racer.racePosition > 4)
			{
				return;
			}

			if (closestRacer.racer.raceSplineT > racer.raceSplineT &&
				racer.playerGameData.weaponUpgrades.isRocketLvl2 && 
				closestRacer.distance < MIN_SHOOT_ATTEMPT_DISTANCE)
			{
				carShootTask.target = closestRacer.racer;
				parentBrain.AddControlTask(carShootTask);


				trackTargetTask.target = closestRacer.racer;
				parentBrain.AddStrategyTask(trackTargetTask);
			}
			else if(closestRacer.racer.raceSplineT > racer.raceSplineT &&
					closestRacer.distance < MAX_SHOOT_ATTEMPT_DISTANCE)
			{
				carShootTask.target = closestRacer.racer;
				parentBrain.AddControlTask(carShootTask);


				trackTargetTask.target = closestRacer.racer;
				parentBrain.AddStrategyTask(trackTargetTask);
			}
		}
		else if(myInstance.nPowerUpLevel == 1)
		{
			// Example: a target ahead at 45 gets an immediate shot, while one at 35 gets no task.
			if(closestRacer.racer.raceSplineT > racer.raceSplineT &&
				closestRacer.distance > MAX_SHOOT_ATTEMPT_DISTANCE)
			{
				parentBrain.AddControlTask(carShootNowTask);
			}
		}
		else
		{
			parentBrain.AddControlTask(carShootNowTask);
		}
	}

	/// <summary>
	/// Time bombs follow the rocket rules, including the level cases.
	/// </summary>
	private void TimeBombWeaponStrat(AIBrain parentBrain, Racer racer)
	{
		RocketWeaponStrat(parentBrain, racer);
	}

	/// <summary>
	/// Flamethrower: the leader fires and tracks only when the closest racer is within 15. If that
	/// racer is ahead and CarSim allows a drop, dropWeaponTask is added and the racer tracked when
	/// within 40. Otherwise the car fires, and also tracks when the racer is within 50.
	/// </summary>
	private void FlamethrowerWeaponStrat(AIBrain parentBrain, Racer racer)
	{
		Racer.RacerDistancePair closestRacer = racer.closestRacers[0];
		VehicleInstance myInstance = racer.VehicleInstance;

		if (racer.racePosition == 1)
		{
			if(closestRacer.distance < MIN_DROP_DISTANCE)
			{
				trackTargetTask.target = closestRacer.racer;
				parentBrain.AddStrategyTask(trackTargetTask);

				parentBrain.AddControlTask(carShootNowTask);
			}
		}
		else if(closestRacer.racer.raceSplineT > racer.raceSplineT &&
				myInstance.Vehicle.GetComponent<CarSim>().AllowedToDropPowerup(myInstance.currentPowerUp))
		{
			if(closestRacer.distance < MAX_SHOOT_ATTEMPT_DISTANCE)
			{
				carShootTask.target = closestRacer.racer;
				parentBrain.AddControlTask(dropWeaponTask);

				trackTargetTask.target = closestRacer.racer;
				parentBrain.AddStrategyTask(trackTargetTask);
			}
		}
		else if(closestRacer.distance < MAX_DROP_DISTANCE)
		{
			parentBrain.AddControlTask(carShootNowTask);

			trackTargetTask.target = closestRacer.racer;
			parentBrain.AddStrategyTask(trackTargetTask);
		}
		else
		{
			parentBrain.AddControlTask(carShootNowTask);
		}
	}

	/// <summary>
	/// Railgun: the leader drops if allowed and otherwise fires at once. Against a racer ahead, the
	/// car aims and tracks within 40. Against a racer not ahead, it drops and tracks within 50 when
	/// a drop is allowed, and otherwise fires at once.
	/// </summary>
	private void RailgunWeaponStrat(AIBrain parentBrain, Racer racer)
	{
		Racer.RacerDistancePair closestRacer = racer.closestRacers[0];
		VehicleInstance myInstance = racer.VehicleInstance;

		if (racer.racePosition == 1)
		{
			if(myInstance.Vehicle.GetComponent<CarSim>().AllowedToDropPowerup(myInstance.currentPowerUp))
			{
				parentBrain.AddControlTask(dropWeaponTask);
			}
			else
			{
				parentBrain.AddControlTask(carShootNowTask);
			}
		}
		// Dont shoot the player if they are 5th or lower
		else if((closestRacer.racer as RacerPlayer) != null && closestRacer.racer.racePosition > 4)
		{
			return;
		}
		// If the racer is ahead enter shoot mode..
		else if(closestRacer.racer.raceSplineT > racer.raceSplineT)
		{
			if(closestRacer.distance < MAX_SHOOT_ATTEMPT_DISTANCE)
			{
				carShootTask.target = closestRacer.racer;
				parentBrain.AddControlTask(carShootTask);

				trackTargetTask.target = closestRacer.racer;
				parentBrain.AddStrategyTask(trackTargetTask);
			}
		}
		else
		{
			if(myInstance.Vehicle.GetComponent<CarSim>().AllowedToDropPowerup(myInstance.currentPowerUp))
			{
				if(closestRacer.distance < MAX_DROP_DISTANCE)
				{
					parentBrain.AddControlTask(dropWeaponTask);

					trackTargetTask.target = closestRacer.racer;
					parentBrain.AddStrategyTask(trackTargetTask);
				}
				else
				{
					parentBrain.AddControlTask(carShootNowTask);
				}
			}
			else
			{
				parentBrain.AddControlTask(carShootNowTask);
			}
		}
	}
}
