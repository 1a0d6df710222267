/*
 * Base class for vehicle cameras that keeps the follow target, a field of view, and portal state
 * that subclasses read in their own updates. SetWorldPortalTransform is the only writer of the
 * portal matrices and fudge values, and Reset only clears the teleporting flag.
 */
using UnityEngine;

public class VehicleCameraBase : MonoBehaviour
{
	public Transform target = null;
	
    public float fieldOfView = 55.0f;
	
	protected Matrix4x4 exitToEntranceTransform = new Matrix4x4();		// transform back to exit
	protected Matrix4x4 entranceToExitTransform = new Matrix4x4();		// transform to entrance
	protected bool teleporting = false;
	protected bool m_dontSmooth = false;
	
	protected Vector3 m_positionFudge = new Vector3();
	protected Quaternion m_rotationFudge = new Quaternion();
	
	protected virtual void Start()
	{
		return;
	}
	
	public virtual void Reset()
	{
		teleporting = false;
		return;
	}
	
	void Update()
	{
		return;
	}
	
	public virtual void SetWorldPortalTransform( Matrix4x4 exitToEntrance, Matrix4x4 entranceToExit, 
									bool bTeleport, Vector3 positionFudge, Quaternion rotationFudge, bool dontSmooth = false )
	{
		teleporting = bTeleport;
		
		// When bTeleport is false only the flag changes; the earlier matrices, fudges and
		// smoothing flag stay as they were.
		if( teleporting )
		{
			exitToEntranceTransform = exitToEntrance;
			entranceToExitTransform = entranceToExit;
			
			m_positionFudge = positionFudge;
			m_rotationFudge = rotationFudge;
			
			m_dontSmooth = dontSmooth;
			
			// Hack for screen smoothing bug.
			if( Application.platform == RuntimePlatform.OSXEditor
				|| Application.platform == RuntimePlatform.OSXPlayer
				|| Application.platform == RuntimePlatform.OSXWebPlayer
				|| Application.platform == RuntimePlatform.OSXDashboardPlayer )
			{
				// On these macOS platforms smoothing is turned off for every teleport, whatever
				// dontSmooth was passed.
				m_dontSmooth = true;
			}
		}
	}
}
