/*
 * Gives control tasks a default merge that copies every control field into the combined output.
 */
using UnityEngine;

public abstract class AITaskControl : AITask
{
	/// <summary>
	/// Merges run in list order, so with this default the last control task in the list sets every
	/// field. Subclasses that override Merge copy only the fields they care about.
	/// </summary>
	public override void Merge(IAITaskOutput output, int numTasks, IAITaskOutput combinedOutput)
	{
		AITaskControlOutput controlOutput = (AITaskControlOutput)output;
		AITaskControlOutput outputCombined = (AITaskControlOutput)combinedOutput;
		outputCombined.Accelerator = controlOutput.Accelerator;
		outputCombined.Brake = controlOutput.Brake;
		outputCombined.Steering = controlOutput.Steering;
		outputCombined.Fire = controlOutput.Fire;
		outputCombined.HandBrake = controlOutput.HandBrake;
		outputCombined.DropBehind = controlOutput.DropBehind;
		outputCombined.FireAbility = controlOutput.FireAbility;
		outputCombined.Fire = controlOutput.Fire;
	}

	protected AITaskControl() : base() { }
}
