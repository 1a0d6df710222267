/*
 * Turns at full steering lock with low throttle until the car faces along the race spline again.
 * After five seconds it resets the car onto the track.
 */
using UnityEngine;

public class AITaskControlThreePointTurn : AITaskControl
{
	float taskQuitTime;
	float targetSplineT;
	float targetSplineU;

	public AITaskControlThreePointTurn() : base()
	{
	}

	public override void OnStart(AIBrain parentBrain)
	{
		base.OnStart(parentBrain);
		// make sure task doesn't run forever
		taskQuitTime = Time.time + 5;
		// A value of -1 marks the target's spline position as not yet found. The lookup then runs
		// once per activation, on the first Process call.
		targetSplineT = -1;
		targetSplineU = 0;
	}


	public override bool Process(AIBrain parentBrain, Racer racer, IAITaskInput input, IAITaskOutput output)
	{
		AITaskControlInput controlInput = (AITaskControlInput)input;
		AITaskControlOutput controlOutput = (AITaskControlOutput)output;
		controlOutput.Reset();
		if (racer.raceSpline == null)
			return true;
		if (targetSplineT == -1)
		{
			racer.CalculateRaceSplineTandU(controlInput.TargetPoint, out targetSplineT, out targetSplineU);
		}
		// The sign of the lateral offset picks the lock direction: a positive U gives +1, and zero
		// or negative gives -1.
		if (targetSplineU > 0)
		{
			controlOutput.Steering = 1;
		}
		else
		{
			controlOutput.Steering = -1;
		}
		// Throttle is kept low while turning.
		controlOutput.Accelerator = 0.125f;

		// This compares the facing with the spline's forward direction at the racer's own
		// position, not at the target.
		float revDot = Vector3.Dot(racer.Direction, racer.raceSpline.GetOrientationOnSpline(racer.raceSplineT) * Vector3.forward);
		// The reset is called on every frame the task is still running past five seconds.
		if (Time.time > taskQuitTime)
		{
			Debug.Log("we are suck 3 point turning maybe we should just reset");
			((RacerAI)racer).ResetCarOnTrack();
		}
		// The task ends once the facing is within about 73 degrees of the spline direction, where
		// the dot is at least 0.3.
		return revDot < 0.3f;
	}

	public override void Merge(IAITaskOutput output, int numTasks, IAITaskOutput combinedOutput)
	{
		AITaskControlOutput output_ = (AITaskControlOutput)output;
		AITaskControlOutput combinedOutput_ = (AITaskControlOutput)combinedOutput;

		// Brake and buttons are left as earlier tasks merged them.
		combinedOutput_.Steering = output_.Steering;
		combinedOutput_.Accelerator = output_.Accelerator;
	}
}
