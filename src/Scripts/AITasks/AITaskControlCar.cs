/*
 * Steers and throttles the car toward the control input's target point. It fits a circle through
 * the vehicle and the target to get a steering amount and a cornering speed limit. It then
 * accelerates or brakes against that limit, and adds a three-point-turn task when the target lies
 * well behind.
 */
using System;
using UnityEngine;

public class AITaskControlCar : AITaskControl
{
	/// <summary>
	/// One instance is created per task and reused, so it is only added while it is not already
	/// Active.
	/// </summary>
	private AITaskControlThreePointTurn threePointTurnTask;

	public AITaskControlCar() : base()
	{
		threePointTurnTask = ScriptableObject.CreateInstance<AITaskControlThreePointTurn>();
	}

	/// <summary>
	/// Ending this task also ends its turn helper, so the helper never outlives the car task in the
	/// control list.
	/// </summary>
	public override void OnEnd(AIBrain parentBrain)
	{
		base.OnEnd(parentBrain);
		if (threePointTurnTask.Active)
		{
			parentBrain.RemoveControlTask(threePointTurnTask);
		}
	}

	public override bool Process(AIBrain parentBrain, Racer racer, IAITaskInput input, IAITaskOutput output)
	{
		AITaskControlInput controlInput = (AITaskControlInput)input;
		AITaskControlOutput controlOutput = (AITaskControlOutput)output;
		controlOutput.Reset();
		// A target speed of zero or below, or a target within 1 unit, counts as nothing to follow.
		// The car brakes fully only if its squared speed is above 1, then keeps the task running.
		if (controlInput.TargetSpeed <= 0 || Vector3.Distance(controlInput.VehiclePosition, controlInput.TargetPoint) < 1f)
		{
			if (controlInput.VehicleVelocity.sqrMagnitude > 1)
				controlOutput.Brake = 1;
			return true; // Empty path, nothing to do, bail
		}

		// Without a vehicle the output stays reset, so the merged control does nothing this frame.
		if (racer.VehicleInstance == null
			|| racer.VehicleInstance.Vehicle == null)
			return true; // if we don't have the vehicle, we can't actally do anything anyway
		CarSim controller = (CarSim)racer.VehicleInstance.Vehicle.GetComponent(typeof(CarSim));

		// The height component is dropped from both the target vector and the heading, so all
		// angles are measured on the ground plane.
		Vector3 vecToTarget = (controlInput.TargetPoint - controlInput.VehiclePosition);
		vecToTarget.y = 0; Vector3 dirToTarget = vecToTarget.normalized;
		Vector3 vehicleDirection = controlInput.VehicleDirection;
		vehicleDirection.y = 0; vehicleDirection.Normalize();
		float dot = Vector3.Dot(vehicleDirection, dirToTarget);
		Vector3 Cross = Vector3.Cross(vehicleDirection, dirToTarget);
		float speed = controlInput.VehicleVelocity.magnitude;
		Vector3 vecMoveDirection = controlInput.VehicleVelocity.normalized;
		float moveDirDot = Vector3.Dot(vecMoveDirection, dirToTarget);

		// calculate speed to "clamp" to
		float maxSpeed = 1000;

		// When dot is near ±1 the sine of the angle is near 0, and the radius below would divide
		// by almost zero. Nearly straight-ahead and straight-behind targets therefore drive
		// straight.
		if (dot < 0.999f && dot > -0.999f)
		{
			// http://mathworld.wolfram.com/Circle-LineIntersection.html
			float turningCircleRadius = (0.5f * vecToTarget.magnitude) / Mathf.Sin(Mathf.Acos(dot));
			float steerAngle = controller.WheelBase / (turningCircleRadius - controller.WheelTrack_half);
			steerAngle = Mathf.Clamp(steerAngle, -1.0f, 1.0f);
			racer.DebugOutSteerAngle = Mathf.Asin(steerAngle);
			float scaledSteerAngle = steerAngle * racer.TuneSteerAngleToInput;
			// The magnitude is held to 0..1 here, and the sign is applied afterwards from the
			// cross product.
			scaledSteerAngle = Mathf.Clamp01(scaledSteerAngle);
			// In Unity's left-handed frame, a positive y in the cross product means the target
			// lies to the right of the heading.
			controlOutput.Steering = Cross[1] > 0.0f ? scaledSteerAngle : -scaledSteerAngle;

			// Corner speed.
			maxSpeed = CornerRadiusToSpeed(turningCircleRadius, racer.TuneCornerCoefFriction);
		}
		else
		{
			// drive straight
			controlOutput.Steering = 0;
		}

		// if close to straight, drive full out.  Otherwise slow down to corner
		if (speed < racer.TuneManoveringLowSpeed)
		{
			// Below the manoeuvring speed, throttle follows how well the motion lines up with the
			// target, with a floor of 0.1, so the car always creeps forward.
			controlOutput.Accelerator = (moveDirDot > 0.1f) ? moveDirDot : 0.1f;
		}
		else if (speed > maxSpeed)
		{
			// For example, at speed 16 against a limit of 14 the brake is 0.5 × 2 = 1. Any excess
			// of 2 or more means full braking.
			controlOutput.Brake = Mathf.Clamp01(0.5f * (speed - maxSpeed));
		}
		else
		{
			controlOutput.Accelerator = Mathf.Clamp01(0.5f * (maxSpeed - speed));
		}

		// if we are targeting a point that's behind us adding a three point turn task to get the direction going the way we want
		if (dot < -0.3f)
		{
			if (!threePointTurnTask.Active)
			{
				parentBrain.AddControlTask(threePointTurnTask);
			}
		}

		racer.DebugOutAccel = controlOutput.Accelerator;
		racer.DebugOutBrake = controlOutput.Brake;
		racer.DebugOutSteering = controlOutput.Steering;
		return true;
	}
	private float CornerRadiusToSpeed(float radius, float coefFrict)
	{
		return Mathf.Sqrt(radius * coefFrict * 9.8f);
	}
}
