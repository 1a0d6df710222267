/*
 * Steers an AI racer toward one pickup: Process resets the strategy output and sets its desired
 * spline center bias to the pickup's splineU, and Merge copies that bias into the combined output,
 * replacing any earlier value.
 */
using UnityEngine;

public class AITaskStrategyGetPickup : AITaskStrategy
{
	public PickupData pickupData;

	public AITaskStrategyGetPickup()
	{
	}

    public override bool Process(AIBrain parentBrain, Racer racer, IAITaskInput input, IAITaskOutput output)
	{
		AITaskStrategyInput strategyInput = (AITaskStrategyInput)input;
		AITaskStrategyOutput strategyOutput = (AITaskStrategyOutput)output;

		strategyOutput.Reset();
		strategyOutput.desiredSplineCenterBias = pickupData.splineU;

		Vector3 pos = pickupData.pickup.transform.position;
		Debug.DrawLine(strategyInput.VehiclePosition, pos, Color.magenta);
		

		if (pickupData.splineT < racer.raceSplineT)
		{
			return false;
		}


		if(pickupData.pickup.m_visible == false)
		{
			return false;
		}

		bool taskCompleted = true;
		// Returns true only while the pickup is ahead on the spline, visible and at least 2 units
		// away; at 1.5 units the result is false.
		if(Vector3.Distance(strategyInput.VehiclePosition, pickupData.pickup.transform.position) < 2.0f)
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
