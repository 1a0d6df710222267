using UnityEngine;

// A race warp placed in the level: a car driving into it comes out of the exit portal,
// keeping its speed, and goes on along the transfer spline.
public class PortalStatic : MonoBehaviour
{
	public GameObject exitPortal;
	public Spline transferSpline;

	void OnTriggerEnter(Collider other)
	{
		if (!enabled || exitPortal == null)
		{
			return;
		}

		CarSim cs = other.gameObject.GetComponent<CarSim>();
		if (cs == null || cs.Racer == null)
		{
			return;
		}

		float speed = cs.rigidbody ? cs.rigidbody.velocity.magnitude : 0.0f;
		cs.transform.position = exitPortal.transform.position;
		cs.transform.rotation = exitPortal.transform.rotation;
		if (cs.rigidbody)
		{
			cs.rigidbody.velocity = exitPortal.transform.forward * speed;
			cs.rigidbody.angularVelocity = Vector3.zero;
		}

		if (transferSpline)
		{
			cs.Racer.raceSpline = transferSpline;
		}
		if (cs.Racer is RacerPlayer)
		{
			((RacerPlayer)cs.Racer).numberOfSkillShotPortalsTaken++;
		}
		cs.TurnOnJustPortaled();
	}
}
