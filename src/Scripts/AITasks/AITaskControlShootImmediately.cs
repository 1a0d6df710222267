using UnityEngine;

public class AITaskControlShootImmediately : AITaskControl
{
	private float firePreTime;

	private float taskQuitTime; // failsafe time in case the requested shoot fails with ! do not fire conditions

	public AITaskControlShootImmediately()
	{
	}

	public override void OnStart(AIBrain parentBrain)
	{
		base.OnStart(parentBrain);
		firePreTime = Time.time + 0.1f;
		taskQuitTime = firePreTime + 5;
	}

	public override bool Process(AIBrain parentBrain, Racer racer, IAITaskInput input, IAITaskOutput output)
	{
		AITaskControlOutput controlOutput = (AITaskControlOutput)output;
		controlOutput.Reset();

		if (Time.time > firePreTime)
		{
			controlOutput.Fire = true; // only one frame
			firePreTime = Time.time + 100; // hack to stop the fire assert
		}
		// else do nothing

		return Time.time < taskQuitTime; // for now, failsafe quit
	}

	public override void Merge(IAITaskOutput output, int numTasks, IAITaskOutput combinedOutput)
	{
		AITaskControlOutput output_ = (AITaskControlOutput)output;
		AITaskControlOutput combinedOutput_ = (AITaskControlOutput)combinedOutput;
		combinedOutput_.Fire |= output_.Fire;
	}
}
