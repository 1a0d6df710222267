using UnityEngine;

public class AITaskControlShootVehicle : AITaskControl
{
	public Racer target;

	private float firePreTime;

	private float taskQuitTime; // failsafe time in case the requested shoot fails with ! do not fire conditions

	public AITaskControlShootVehicle()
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

		if (Time.time > firePreTime && target)
		{
			Vector3 targetPos = target.Position;
			Vector3 shooterPos = racer.Position;
			Vector3 vecToTarget = (targetPos - shooterPos).normalized;
			float dot = Vector3.Dot(racer.Direction, vecToTarget);

			if (dot > 0.95f)
			{
				controlOutput.Fire = true; // only one frame
				firePreTime = Time.time + 100; // hack to stop the fire assert
			}
			else if (dot > 0.1f && racer.VehicleInstance.nPowerUpLevel > 0)
			{
				controlOutput.Fire = true; // only one frame
				firePreTime = Time.time + 100; // hack to stop the fire assert
			}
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
