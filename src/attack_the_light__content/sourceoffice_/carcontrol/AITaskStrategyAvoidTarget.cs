/*
 * Steers an AI racer sideways around a target racer on the same spline by setting
 * desiredSplineCenterBias, a raceSplineU value, in an output that Process first Resets.
 * AITaskStrategyCarDefault sets target and thePlayer before adding the task. Every early return
 * gives false, and otherwise Process returns true. Merge forwards only the bias.
 */
using UnityEngine;

public class AITaskStrategyAvoidTarget : AITaskStrategy
{
	private const float MIN_AVOID_DISTANCE = 75.0f;

	public Racer target;
	public Racer thePlayer;

	public AITaskStrategyAvoidTarget()
	{
	}

	public override void OnStart(AIBrain parentBrain)
	{
		base.OnStart(parentBrain);	
	}

    public override bool Process(AIBrain parentBrain, Racer racer, IAITaskInput input, IAITaskOutput output)
	{
		AITaskStrategyInput strategyInput = (AITaskStrategyInput)input;
		AITaskStrategyOutput strategyOutput = (AITaskStrategyOutput)output;

		bool taskCompleted = false;

		strategyOutput.Reset();

		if (racer.reliableSyncData.raceCheckpoint <= 1)
		{
			strategyOutput.desiredSplineCenterBias = racer.raceSplineU;
			return false;
		}

		// A player within 75 and under 5 apart in raceSplineU replaces the target. For example, U
		// 2 against the player's -1 gives a gap of 3, so the player becomes the target.
		if (thePlayer && target != thePlayer)
		{
			float distance = Vector3.Distance(thePlayer.Position, racer.Position);
			if (distance < MIN_AVOID_DISTANCE)
			{
				float distanceFromCenter = Mathf.Abs(racer.raceSplineU - thePlayer.raceSplineU);

				if (distanceFromCenter < 5.0f)
				{
					target = thePlayer;
				}
			}
		}

		if (target)
		{
			if (!racer.raceSpline || target.raceSpline != racer.raceSpline)
				return false;

			// Dont try to avoid target until close to him
			float distance = Vector3.Distance(target.Position, racer.Position);
			if (distance > MIN_AVOID_DISTANCE)
				return false;

			// Dont avoid car unless going faster
			float speedDiff = racer.Velocity.magnitude - target.Velocity.magnitude;
			// The lane is held when this racer is ahead (greater raceSplineT) and at least 2.5
			// faster, or when it is behind and at most 2.5 faster. For example, behind at speed 20
			// against 18 holds the lane.
			if (racer.raceSplineT > target.raceSplineT)
			{
				if (speedDiff >= 2.5f)
				{
					strategyOutput.desiredSplineCenterBias = racer.raceSplineU;
					return false;
				}
			}
			else
			{
				if (speedDiff <= 2.5f)
				{
					strategyOutput.desiredSplineCenterBias = racer.raceSplineU;
					return false;
				}
			}
			// km is the x of the spline scale at this T; the offset applies only while
			// |raceSplineU| is below it.
			float km = racer.raceSpline.GetScaleOnSpline(racer.raceSplineT).x;

			if (km > Mathf.Abs(racer.raceSplineU))
			{
				float diff = racer.raceSplineU - target.raceSplineU;

				// Moves further to the side already away from the target: U 2 against 1 gives 2 +
				// 2.5 = 4.5, and U 1 against 2 gives 1 - 2.5 = -1.5.
				if (diff >= 0.0f)
				{
					strategyOutput.desiredSplineCenterBias = racer.raceSplineU + (diff + 1.5f);
				}
				else
				{
					strategyOutput.desiredSplineCenterBias = racer.raceSplineU + (diff - 1.5f);
				}
			}
			else
			{
				strategyOutput.desiredSplineCenterBias = racer.raceSplineU;
			}

			Vector3 pos = strategyInput.VehiclePosition;
			pos.y += 1.0f;

			Vector3 tPos = target.Position;
			tPos.y += 1.0f;

			Debug.DrawLine(pos, tPos, Color.yellow);
		}

		return !taskCompleted;
	}

	public override void Merge(IAITaskOutput output, int numTasks, IAITaskOutput combinedOutput)
	{
		AITaskStrategyOutput strategyOutput = (AITaskStrategyOutput)output;
		AITaskStrategyOutput combined = (AITaskStrategyOutput)combinedOutput;

		combined.desiredSplineCenterBias = strategyOutput.desiredSplineCenterBias;
	}
}
