/*
 * Holds the brake with no throttle and no steering for about one second.
 */
using UnityEngine;

public class AITaskControlReverse : AITaskControl
{
	float taskQuitTime;

	public AITaskControlReverse() : base()
	{
	}

	public override void OnStart(AIBrain parentBrain)
	{
		base.OnStart(parentBrain);
		// make sure task doesn't run forever
		taskQuitTime = Time.time + 1;
	}


	public override bool Process(AIBrain parentBrain, Racer racer, IAITaskInput input, IAITaskOutput output)
	{
		AITaskControlOutput controlOutput = (AITaskControlOutput)output;
		controlOutput.Reset();
		controlOutput.Steering = 0;
		controlOutput.Accelerator = 0;
		controlOutput.Brake = 1;

		// The task ends on the first frame at or past the quit time.
		return Time.time < taskQuitTime;
	}

	public override void Merge(IAITaskOutput output, int numTasks, IAITaskOutput combinedOutput)
	{
		AITaskControlOutput output_ = (AITaskControlOutput)output;
		AITaskControlOutput combinedOutput_ = (AITaskControlOutput)combinedOutput;
		// The fire and ability buttons are left as earlier tasks merged them.
		combinedOutput_.Steering = output_.Steering;
		combinedOutput_.Accelerator = output_.Accelerator;
		combinedOutput_.Brake = output_.Brake;
	}
}
