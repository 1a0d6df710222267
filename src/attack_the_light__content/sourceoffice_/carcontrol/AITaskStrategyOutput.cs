/*
 * Carries vehicle state, a desired lateral spline bias and a portal-shortcut flag out of strategy
 * tasks; Reset zeroes all of them except direction, which becomes +Z.
 */
using UnityEngine;

public class AITaskStrategyOutput : AITaskOutput
{
    public Vector3 VehiclePosition;
    public Vector3 VehicleDirection;
    public Vector3 VehicleVelocity;
	public float desiredSplineCenterBias;
    public bool okToTakePortalShortcut;

	public AITaskStrategyOutput()
	{
	}

	public override void Reset()
    {
        VehiclePosition = Vector3.zero;
        VehicleDirection = new Vector3(0, 0, 1);
        VehicleVelocity = Vector3.zero;
		desiredSplineCenterBias = 0.0f;
        okToTakePortalShortcut = false;
	}
}
