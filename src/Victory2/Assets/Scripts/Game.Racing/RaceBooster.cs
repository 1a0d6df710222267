using UnityEngine;

// A boost field on the track: a car driving into it is pushed up to the boost speed.
public class RaceBooster : MonoBehaviour
{
	public float boostSpeed = 40.0f;

	protected virtual bool IsBoostActive()
	{
		return enabled;
	}

	void OnTriggerEnter(Collider other)
	{
		if (!IsBoostActive())
		{
			return;
		}

		CarSim sim = other.gameObject.GetComponent<CarSim>();
		if (sim == null || sim.Racer == null)
		{
			return;
		}

		if (sim.rigidbody && sim.rigidbody.velocity.magnitude < boostSpeed)
		{
			OOB.GiveSpeedBoost(sim, boostSpeed);
		}

		if (sim.Racer.IsLocalPlayer())
		{
			GameObject race = GameObject.Find("Race");
			if (race)
			{
				race.SendMessage("OnPlayerHitRaceBooster", SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
