using UnityEngine;

public class AITaskControlDropWeapon : AITaskControl
{
	private const float timeToDropPowerup = 0.5f;

	public Racer target;

	private float firePreTime;

	private float taskQuitTime; // failsafe time in case the requested shoot fails with ! do not fire conditions

	public AITaskControlDropWeapon()
	{
	}

	public override void OnStart(AIBrain parentBrain)
	{
		base.OnStart(parentBrain);
		firePreTime = Time.time + 0.1f + timeToDropPowerup;
		taskQuitTime = firePreTime + 5;
	}

	public override bool Process(AIBrain parentBrain, Racer racer, IAITaskInput input, IAITaskOutput output)
	{
		AITaskControlOutput controlOutput = (AITaskControlOutput)output;
		controlOutput.Reset();

		if (Time.time > firePreTime)
		{
			controlOutput.DropBehind = true; // only one frame
			firePreTime = Time.time + 100; // hack to stop the fire assert
		}

		return Time.time < taskQuitTime; // for now, failsafe quit
	}

	public override void Merge(IAITaskOutput output, int numTasks, IAITaskOutput combinedOutput)
	{
		AITaskControlOutput output_ = (AITaskControlOutput)output;
		AITaskControlOutput combinedOutput_ = (AITaskControlOutput)combinedOutput;
		combinedOutput_.DropBehind |= output_.DropBehind;
	}
}
