using UnityEngine;

// The pre- and post-race flyby camera: moves along its spline once (passedTime from 0 to 1) unless paused.
public class SplineAnimatorCamera : SplineAnimator
{
	public bool cameraPaused = false;

	protected override void Update()
	{
		if (cameraPaused)
		{
			return;
		}
		base.Update();
	}

	public void Reset()
	{
		passedTime = 0.0f;
	}
}
