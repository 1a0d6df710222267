/*
 * Suppresses all control output while the racer is airborne.
 */
using UnityEngine;

public class AITaskControlInAir : AITaskControl
{
	public AITaskControlInAir()
	{
	}

	public override bool Process(AIBrain parentBrain, Racer racer, IAITaskInput input, IAITaskOutput output)
	{
		AITaskControlOutput controlOutput = (AITaskControlOutput)output;
		controlOutput.Reset();

        // The task stays in the list only while the airborne flag is true.
        return racer.playerGameData.abilityPoints.isAirborne;
	}

	public override void Merge(IAITaskOutput output, int numTasks, IAITaskOutput combinedOutput)
	{
		AITaskControlOutput outputCombined = (AITaskControlOutput)combinedOutput;
		// This clears the whole combined output whatever this task produced. Tasks merged before
		// it are wiped, while tasks after it in the list can still write.
		outputCombined.Reset();
	}
}
