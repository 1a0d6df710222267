/*
 * Carries the vehicle state plus the strategy layer's preferences into the navigation layer.
 */
using UnityEngine;

public class AITaskNavigationInput : AITaskInput
{

	public Vector3 VehiclePosition;
	public Vector3 VehicleDirection;
	public Vector3 VehicleVelocity;

	/// <summary>
	/// The navigation task doubles this value and subtracts the racer's current spline U to get its
	/// lateral target offset.
	/// </summary>
	public float desiredSplineCenterBias;
	public bool okToTakePortalShortcut;

	private void Reset()
	{
		VehiclePosition = Vector3.zero;
		VehicleDirection = Vector3.zero;
		VehicleDirection = Vector3.zero;
		desiredSplineCenterBias = 0;
		okToTakePortalShortcut = false;
	}

	/// <summary>
	/// A new object is built on each conversion, copying the five strategy fields.
	/// </summary>
	public static explicit operator AITaskNavigationInput(AITaskStrategyOutput strategyOut)
	{
		AITaskNavigationInput navInput = new AITaskNavigationInput();
		navInput.VehiclePosition = strategyOut.VehiclePosition;
		navInput.VehicleDirection = strategyOut.VehicleDirection;
		navInput.VehicleVelocity = strategyOut.VehicleVelocity;
		navInput.desiredSplineCenterBias = strategyOut.desiredSplineCenterBias;
		navInput.okToTakePortalShortcut = strategyOut.okToTakePortalShortcut;
		return navInput;
	}
}
