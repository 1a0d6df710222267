using UnityEngine;

// Keeps a car that is out of bounds or just portaled from getting stuck inside another car:
// once activated, it asks for the exit, pushes apart the cars that it overlaps and lets the car leave when none does.
public class VehicleSeparation : MonoBehaviour
{
	public float separationSpeed = 2.0f;

	private bool m_active = false;
	private bool m_overlapping = false;

	public void Reset()
	{
		m_active = false;
	}

	public void Activate()
	{
		m_active = true;
	}

	void FixedUpdate()
	{
		if (m_active)
		{
			CarSim sim = GetComponentInParent<CarSim>();
			sim.requestOutofBoundsExit = true;
			sim.okToLeaveOutofBounds = !m_overlapping;
			// The car stays active while a car overlapped it in the last physics step. On the
			// first clear step, leaving is allowed and it deactivates.
			m_active = m_overlapping;
		}
		// This is cleared every step, and OnTriggerStay sets it again in the next physics step if
		// a car still overlaps. So the flag only ever covers the latest step.
		m_overlapping = false;
	}

	void OnTriggerStay(Collider other)
	{
		// Only a collider with a rigidbody and its own CarSim counts as a car. Other triggers
		// neither block leaving nor get pushed.
		if (other.attachedRigidbody == null || other.GetComponent<CarSim>() == null)
		{
			return;
		}
		m_overlapping = true;
		if (!m_active)
		{
			return;
		}

		Vector3 away = other.transform.position - transform.position;
		away.y = 0.0f;
		// When the cars are under 0.01 apart on the ground plane, the other car goes to this car's
		// right rather than in a zero direction.
		if (away.sqrMagnitude < 0.0001f)
		{
			away = transform.right;
		}
		// Only the other car is pushed, gaining separationSpeed per second: with a 0.02 s step,
		// that is 2 × 0.02 = 0.04 per step.
		other.attachedRigidbody.velocity += away.normalized * separationSpeed * Time.deltaTime;
	}
}
