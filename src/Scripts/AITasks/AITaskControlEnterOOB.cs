/*
 * Presses the ability button for exactly one frame, then ends.
 */
using UnityEngine;

public class AITaskControlEnterOOB : AITaskControl
{
	public AITaskControlEnterOOB()
	{
	}

	public override bool Process(AIBrain parentBrain, Racer racer, IAITaskInput input, IAITaskOutput output)
	{
		AITaskControlOutput controlOutput = (AITaskControlOutput)output;
		controlOutput.Reset();

		controlOutput.FireAbility = true;

		// Returning false makes the list end and remove this task right after the merge, so
		// FireAbility is set only once.
		return false;
	}

	public override void Merge(IAITaskOutput output, int numTasks, IAITaskOutput combinedOutput)
	{
		AITaskControlOutput output_ = (AITaskControlOutput)output;
		AITaskControlOutput combinedOutput_ = (AITaskControlOutput)combinedOutput;
		// The flag is OR-ed in so that it does not clear a FireAbility set by another task.
		combinedOutput_.FireAbility |= output_.FireAbility;
	}
}
