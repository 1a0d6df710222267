/*
 * Carries the vehicle state and a single target point with its speed into the control layer.
 */
using UnityEngine;

public class AITaskControlInput : AITaskInput
{
	public Vector3 VehiclePosition;
	public Vector3 VehicleDirection;
	public Vector3 VehicleVelocity;
	public Vector3 TargetPoint;
	public float TargetSpeed;

	private void Reset()
	{
		VehiclePosition = Vector3.zero;
		VehicleDirection = Vector3.zero;
		VehicleVelocity = Vector3.zero;
	}

	/// <summary>
	/// Only the first navigation target point is used. With no points, TargetPoint stays zero and
	/// TargetSpeed stays 0, which makes AITaskControlCar brake and bail out.
	/// </summary>
	public static explicit operator AITaskControlInput(AITaskNavigationOutput mo)
	{
		AITaskControlInput o = new AITaskControlInput();
		if (mo.NumTargetPoints > 0)
		{
			o.TargetPoint = mo.TargetPoints[0].Point;
			o.TargetSpeed = mo.TargetPoints[0].MaxSpeed;
		}
		o.VehicleDirection = mo.VehicleDirection;
		o.VehiclePosition = mo.VehiclePosition;
		o.VehicleVelocity = mo.VehicleVelocity;
		return o;
	}
}
