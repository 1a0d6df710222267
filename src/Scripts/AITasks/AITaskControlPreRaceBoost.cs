/*
 * Holds full throttle before the race starts, then, on the first frame after the start, applies a
 * final throttle choice and ends.
 */
using System;
using UnityEngine;

public class AITaskControlPreRaceBoost : AITaskControl
{
	public AITaskControlPreRaceBoost()
	{
	}

	public override void OnStart(AIBrain parentBrain)
	{
		base.OnStart(parentBrain);
	}

	public override bool Process(AIBrain parentBrain, Racer racer, IAITaskInput input, IAITaskOutput output)
	{
		// With no vehicle the task ends at once and leaves its output slot untouched.
		if (!racer.VehicleInstance)
		{
			return false;
		}
		if (!racer.VehicleInstance.Vehicle)
		{
			return false;
		}

		AITaskControlOutput controlOutput = (AITaskControlOutput)output;

		if (racer.raceStarted)
		{
			// Failuer for boosting
			int selector = UnityEngine.Random.Range(0, 99);
			if (selector < 20)
			{
				controlOutput.Accelerator = -0.049f;
			}
			else
			{
				controlOutput.Accelerator = 1.0f;
			}
			// Returning false ends the task after this frame, so the start-time choice lasts a
			// single frame.
			return false;
		}

		// Still in pre race boost
		controlOutput.Accelerator = 1.0f;
		return true;
	}

	public override void Merge(IAITaskOutput output, int numTasks, IAITaskOutput combinedOutput)
	{
		AITaskControlOutput myOutput = (AITaskControlOutput)output;
		AITaskControlOutput outputAll = (AITaskControlOutput)combinedOutput;
		// Only the accelerator is overwritten. Steering, brakes and buttons from earlier tasks
		// survive.
		outputAll.Accelerator = myOutput.Accelerator;
	}
}
