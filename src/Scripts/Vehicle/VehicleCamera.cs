/*
 * Follow camera that each frame places itself zOffset behind and yOffset above its target along
 * the target's forward axis, and looks at the raised point. While teleporting, the target's
 * position and forward are first mapped through exitToEntranceTransform.
 */
using UnityEngine;

public class VehicleCamera : VehicleCameraBase
{
	public float yOffset = 2, zOffset = 8;
	
	protected override void Start()
	{
		base.Start();
	}
	
	void Update()
	{
		if( target == null ) return;
		
		Vector3 fwd = target.transform.forward;
		Vector3 targetPosition = target.position;
		
		if( teleporting )
		{
			fwd = exitToEntranceTransform.MultiplyVector( fwd );
			targetPosition = exitToEntranceTransform.MultiplyPoint3x4( targetPosition );
		}
		
		//fudge the camera.  Move the camera up a little bit and further back.
		Vector3 lookAtPoint = targetPosition + ( Vector3.up ) * yOffset;
		// Example: a target at the origin facing +z gives a look point of (0, 2, 0) and a camera
		// at (0, 2, -8).
		Vector3 newPos = lookAtPoint - fwd * zOffset;
		
		transform.position = newPos;
		transform.LookAt( lookAtPoint );
	}
}
