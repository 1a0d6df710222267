/*
 * Steers an AI racer over one race booster: Process resets the strategy output and sets the
 * desired spline center bias to the booster's splineU, and Merge copies that bias into the
 * combined output.
 */
using UnityEngine;

public class AITaskStrategyHitRaceBooster : AITaskStrategy
{
	public RaceBoostData boostData;

	public AITaskStrategyHitRaceBooster()
	{
	}

	public override bool Process(AIBrain parentBrain, Racer racer, IAITaskInput input, IAITaskOutput output)
	{
		AITaskStrategyInput strategyInput = (AITaskStrategyInput)input;
		AITaskStrategyOutput strategyOutput = (AITaskStrategyOutput)output;

		strategyOutput.Reset();
		strategyOutput.desiredSplineCenterBias = boostData.splineU;

		Vector3 pos = boostData.booster.transform.position;
		Debug.DrawLine(strategyInput.VehiclePosition, pos, Color.magenta);

		if (boostData.splineT < racer.raceSplineT)
		{
			return false;
		}


		// No visibility test here, so true is returned only while the booster is ahead on the
		// spline and at least 1 unit away; at 0.8 units it is false.
		bool taskCompleted = true;
		if(Vector3.Distance(strategyInput.VehiclePosition, boostData.booster.transform.position) < 1.0f)
		{
			taskCompleted = false;
		}

		return taskCompleted;
	}

	public override void Merge(IAITaskOutput output, int numTasks, IAITaskOutput combinedOutput)
	{
		AITaskStrategyOutput strategyOutput = (AITaskStrategyOutput)output;
		AITaskStrategyOutput combined = (AITaskStrategyOutput)combinedOutput;

		combined.desiredSplineCenterBias = strategyOutput.desiredSplineCenterBias;
	}
}
