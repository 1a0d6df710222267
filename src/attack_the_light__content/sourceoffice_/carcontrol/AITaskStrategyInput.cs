/*
 * Holds the vehicle position, direction and velocity that strategy tasks read; the private Reset
 * points direction along +Z.
 */
using UnityEngine;

public class AITaskStrategyInput : AITaskInput
{
	public Vector3 VehiclePosition;
	public Vector3 VehicleDirection;
	public Vector3 VehicleVelocity;

	public AITaskStrategyInput()
	{
	}

	private void Reset()
	{
		VehiclePosition = Vector3.zero;
		VehicleDirection = new Vector3(0, 0, 1);
		VehicleVelocity = Vector3.zero;
	}
}
