/*
 * Until taskQuitTime passes, steers toward a target racer's lane by copying target.raceSplineU
 * into desiredSplineCenterBias. Without a target, the bias stays at Reset's zero. Process returns
 * false after the deadline, and Merge forwards only the bias.
 */
using UnityEngine;

public class AITaskStrategyTrackTarget : AITaskStrategy
{
	public Racer target;
	private float taskQuitTime;

	public AITaskStrategyTrackTarget()
	{
	}

	public override void OnStart(AIBrain parentBrain)
	{
		base.OnStart(parentBrain);

		// Track target for 5 seconds then allow AI to do some other task
		taskQuitTime = Time.time + 5.0f;
	}

	public override bool Process(AIBrain parentBrain, Racer racer, IAITaskInput input, IAITaskOutput output)
	{
		AITaskStrategyOutput strategyOutput = (AITaskStrategyOutput)output;
		strategyOutput.Reset();

		if (target)
		{
			strategyOutput.desiredSplineCenterBias = target.raceSplineU;

		}

		return Time.time < taskQuitTime;
	}

	public override void Merge(IAITaskOutput output, int numTasks, IAITaskOutput combinedOutput)
	{
		AITaskStrategyOutput strategyOutput = (AITaskStrategyOutput)output;
		AITaskStrategyOutput combined = (AITaskStrategyOutput)combinedOutput;

		combined.desiredSplineCenterBias = strategyOutput.desiredSplineCenterBias;
	}
}
