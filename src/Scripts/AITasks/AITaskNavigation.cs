/*
 * Gives navigation tasks a default merge that copies the target points and vehicle state into the
 * combined output.
 */
using UnityEngine;

public abstract class AITaskNavigation : AITask
{
	public override void Merge(IAITaskOutput input, int numTasks, IAITaskOutput combinedOutput)
	{
		AITaskNavigationOutput pathOut = (AITaskNavigationOutput)input;
		AITaskNavigationOutput outputAll = (AITaskNavigationOutput)combinedOutput;

		outputAll.NumTargetPoints = pathOut.NumTargetPoints;
		// This assigns the array reference, so the combined output shares the task's target point
		// storage rather than holding a copy.
		outputAll.TargetPoints = pathOut.TargetPoints;
		outputAll.VehicleDirection = pathOut.VehicleDirection;
		outputAll.VehiclePosition = pathOut.VehiclePosition;
		outputAll.VehicleVelocity = pathOut.VehicleVelocity;
	}

	protected AITaskNavigation() : base() { }
}
