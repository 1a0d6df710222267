using System;
using UnityEngine;

public class AITaskNavigationTrackSplineInterpolator : SplineInterpolatorExt
{
	private int lapLastFrame;

	private int _lap;
	public int lap
	{
		get
		{
			return _lap;
		}
		set
		{
			_lap = value;
			if (_lap != lapLastFrame)
			{
				lastNodeIndex = 0;
				lapLastFrame = _lap;
			}
		}
	}

	public bool okToTakePortalShortcut;

	private int _lastNodeIndex;
	protected int lastNodeIndex
	{
		get
		{
			return _lastNodeIndex;
		}
		private set
		{
			_lastNodeIndex = value;
		}
	}
	private bool takeNextShortcut;

	public void Reset()
	{
		lastNodeIndex = 0;
	}

	public override Spline spline
	{
		set
		{
			if (_spline != value)
			{
				// new/init spline
				lastNodeIndex = 0;
				base.spline = value;
			}
		}
	}

	protected override Spline ShouldTakeBranch(Transform branchingNode)
	{
		SplineNodeAdvanced node = branchingNode.gameObject.GetComponent<SplineNodeAdvanced>();
		if (node != null)
		{
			if (NodeIndex == spline.splineNodes.Length - 1)
			{ // if you are coming into this branch at the last node, we are transfering splines.
			  // This is "mandatory" so just return true even if you don't want a choice
				return node.branchSpline;
			}

			if (lastNodeIndex < NodeIndex) // okay to take one decision at each node
			{
				lastNodeIndex = NodeIndex; // make this the last node you grabbed choice
				if (node.CanBranch(lap) && !node.debugDontAllowTakeBranch)
				{
					if (node.branchHitsShortcutPortal)
					{
						// this is a shortcut branch
						// ask the okBUtton, if ok, then we take it half the time, if its false
						// then take it all the time if we took it last time (given we encountered another now allowed shortcut node)
						if ((okToTakePortalShortcut && (UnityEngine.Random.Range(0, 127) < 64))
							|| ((okToTakePortalShortcut && takeNextShortcut) || (node.debugForceAItoTakeBranch)))
						{
							takeNextShortcut = false;
							return node.branchSpline;
						}
						else
						{
							if (okToTakePortalShortcut)
								takeNextShortcut = true;
							return null;
						}
					}
					else
					{
						// this is a normal branch.  Take it half the time
						int l = UnityEngine.Random.Range(0, 127);

						if ((l < 64) || (node.debugForceAItoTakeBranch))
						{
							return node.branchSpline;
						}
						else
						{
							return null;
						}
					}
				}
			}
		}

		// this isn't a node at all, just do the base one
		return base.ShouldTakeBranch(branchingNode);
	}
}
public class AITaskNavigationTrackSpline : AITaskNavigation
{
	AITaskNavigationTrackSplineInterpolator splineIterator;
	float targetBias;

	private AITaskNavigationTrackSpline() : base()
	{
		splineIterator = new AITaskNavigationTrackSplineInterpolator();
	}

	public override void OnStart(AIBrain parentBrain)
	{
		base.OnStart(parentBrain);
		splineIterator.Reset();
	}

    public override bool Process(AIBrain parentBrain, Racer racer, IAITaskInput input, IAITaskOutput output)
	{
		const float MIN_MOVE_DISTANCE = 4f;
		const float MAX_MOVE_DISTANCE = 35f;
		const float BIAS_SPEED = 10f;

		AITaskNavigationInput inputVars = (AITaskNavigationInput)input;
		AITaskNavigationOutput outputVars = (AITaskNavigationOutput)output;
		outputVars.Reset();


		outputVars.VehiclePosition = inputVars.VehiclePosition;
		outputVars.VehicleDirection = inputVars.VehicleDirection;
		outputVars.VehicleVelocity = inputVars.VehicleVelocity;
		if (parentBrain.Spline)
		{
			splineIterator.spline = parentBrain.Spline;
			splineIterator.okToTakePortalShortcut = inputVars.okToTakePortalShortcut;
			float startT = racer.raceSplineT;
			splineIterator.T = startT;
			splineIterator.lap = racer.reliableSyncData.raceLap;	// AI already has the lap but we could use a better value if it didn't

			// calc move distance using current velocity
			float speed = inputVars.VehicleVelocity.magnitude;
			Quaternion startOrientation = splineIterator.orientation;
			float startDot = Quaternion.Dot(startOrientation, Quaternion.LookRotation(inputVars.VehicleDirection));
			float moveDistance = Mathf.Clamp(speed, MIN_MOVE_DISTANCE, MAX_MOVE_DISTANCE);
			// move spline
			splineIterator.MoveInterpolatorByDistance(moveDistance);

			// check for spline change
			if (splineIterator.spline != parentBrain.Spline)
			{
                float endT = parentBrain.Spline.GetClosestPoint(splineIterator.spline.splineNodes[0].Position, 5);
                racer.distSinceLastCheckpointOnPrevSpline += (endT - racer.tOfLastCheckpoint) * parentBrain.Spline.Length;
				racer.tOfLastCheckpoint = 0.0f;	// not used while racing?  This gets called at spline nodes to see if something has crossed over.  Reset it here.
				parentBrain.UpdateSpline(splineIterator.spline);
			}

			Vector3 targetPosition = splineIterator.position;
			Quaternion targetOrientation = splineIterator.orientation;

			// calc bias based on current offset and max half width - 1 of the Spline
			float splineHalfWidth = (racer.raceSpline.GetScaleOnSpline(splineIterator.T).x) - 1.0f; // remove one for borders
			float newTargetBias = Mathf.Clamp((inputVars.desiredSplineCenterBias * 2) - racer.raceSplineU, -splineHalfWidth, splineHalfWidth);

			targetBias = Mathf.MoveTowards(targetBias, newTargetBias, BIAS_SPEED * Time.deltaTime);
			targetPosition = (targetOrientation * Vector3.right * targetBias) + targetPosition;
			float targetDot = Quaternion.Dot(targetOrientation, Quaternion.LookRotation(inputVars.VehicleDirection));

			outputVars.NumTargetPoints = 1;
			outputVars.TargetPoints[0].Set(
				targetPosition,
				5f,
				5f,
				Mathf.Min(Mathf.Abs(startDot), Mathf.Abs(targetDot)));

            if (targetBias == 0)
                Debug.DrawLine(outputVars.VehiclePosition, targetPosition, Color.blue);
            else
                Debug.DrawLine(outputVars.VehiclePosition, targetPosition, Color.green);
		}
		return true;
	}
}
