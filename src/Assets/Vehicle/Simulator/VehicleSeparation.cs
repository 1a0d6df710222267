using UnityEngine;

// Keeps a car that is out of bounds or just portaled from getting stuck inside another car:
// once activated, it pushes apart the cars that it overlaps.
public class VehicleSeparation : MonoBehaviour
{
	public float separationSpeed = 2.0f;

	private bool m_active = false;

	public void Reset()
	{
		m_active = false;
	}

	public void Activate()
	{
		m_active = true;
	}

	void OnTriggerStay(Collider other)
	{
		if (!m_active || other.attachedRigidbody == null || other.GetComponent<CarSim>() == null)
		{
			return;
		}

		Vector3 away = other.transform.position - transform.position;
		away.y = 0.0f;
		if (away.sqrMagnitude < 0.0001f)
		{
			away = transform.right;
		}
		other.attachedRigidbody.velocity += away.normalized * separationSpeed * Time.deltaTime;
	}
}
