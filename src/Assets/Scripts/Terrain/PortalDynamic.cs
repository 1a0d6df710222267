/*
 * Shortcut portal that sends one owning racer to an exit portal at a given or preserved speed. It
 * advances that racer's checkpoints along a transfer spline and can remove itself after a timer.
 */
using UnityEngine;

class DynamicPortalClass
{
	public GameObject portal;
	public PortalDynamic portalScript;
	public bool opened;
}

// The shortcut portal that a racer opens (Racer.ActivatePortal): it takes that racer, and only that racer,
// to the exit portal and on along the transfer spline. A negative duration keeps it open until cleaned up.
public class PortalDynamic : MonoBehaviour
{
	public float duration = -1.0f;

	private Racer m_owner;
	private GameObject m_exitPortal;
	private Collider m_entrance;
	private float m_transferPointTValue;
	private Spline m_transferSpline;
	private float m_exitVelocity;
	private bool m_overwritePosition;
	private bool m_overwriteRotation;

	/// <summary>
	/// Must run before the portal does anything, since OnTriggerEnter ignores every car while no
	/// owner is set.
	/// </summary>
	public void SetUpDynamicShortcutPortal(Racer owner, GameObject exitPortal, Collider entrance, float transferPointTValue, Spline transferSpline, float exitVelocity, bool overwritePosition, bool overwriteRotation)
	{
		m_owner = owner;
		m_exitPortal = exitPortal;
		m_entrance = entrance;
		m_transferPointTValue = transferPointTValue;
		m_transferSpline = transferSpline;
		m_exitVelocity = exitVelocity;
		m_overwritePosition = overwritePosition;
		m_overwriteRotation = overwriteRotation;
	}

	public void CleanUpShortcutPortal(Racer owner)
	{
		// Another racer's cleanup call leaves this portal's owner untouched.
		if (owner == m_owner)
		{
			m_owner = null;
		}
	}

	void Update()
	{
		// The timer runs only for a positive duration, and the object is destroyed in the frame it
		// reaches zero: a duration of 3 lasts about three seconds.
		if (duration > 0.0f)
		{
			duration -= Time.deltaTime;
			if (duration <= 0.0f)
			{
				Destroy(gameObject);
			}
		}
	}

	void OnTriggerEnter(Collider other)
	{
		CarSim cs = other.gameObject.GetComponent<CarSim>();
		if (cs == null || m_owner == null || cs.Racer != m_owner || m_exitPortal == null)
		{
			return;
		}

		// The car's current speed carries through unless a positive exit velocity replaces it: a
		// car at 30 with exit velocity 0 leaves at 30.
		float speed = cs.rigidbody ? cs.rigidbody.velocity.magnitude : 0.0f;
		if (m_exitVelocity > 0.0f)
		{
			speed = m_exitVelocity;
		}
		if (m_overwritePosition)
		{
			cs.transform.position = m_exitPortal.transform.position;
		}
		if (m_overwriteRotation)
		{
			cs.transform.rotation = m_exitPortal.transform.rotation;
		}
		if (cs.rigidbody)
		{
			// Applied after any rotation overwrite, so the car moves along its new facing and
			// stops any spin.
			cs.rigidbody.velocity = cs.transform.forward * speed;
			cs.rigidbody.angularVelocity = Vector3.zero;
		}

		if (RaceLogic.Instance && m_transferSpline)
		{
			RaceLogic.Instance.ClearCheckpointsUpSpline(cs.gameObject, m_transferPointTValue, m_transferSpline, true, 0, 0);
		}
		if (cs.Racer is RacerPlayer)
		{
			((RacerPlayer)cs.Racer).numberOfShortcutPortalsUsed++;
		}
		cs.TurnOnJustPortaled();
	}
}
