using UnityEngine;

/*
 A time bomb dropped behind the car: the first car that drives into it gets a bomb stuck on it.
 */
public class PowerupTimeBombDrop : PowerupDropBase
{
	public override PowerUpType GetPowerUpType()
	{
		return PowerUpType.OOB_POWERUPTYPE_TIMEBOMB;
	}

	void OnTriggerEnter(Collider other)
	{
		CarSim otherCarSim = other.gameObject.GetComponent<CarSim>();
		if (otherCarSim)
		{
			if (isRemote || owner == null)
			{
				return;
			}

			if (!otherCarSim.CheckIfDissipatorIsOn(PowerUpType.OOB_POWERUPTYPE_TIMEBOMB))
			{
				otherCarSim.AttachTimeBomb(owner);
			}
			SyncedDestroy();
		}
		else
		{
			SnapPowerUpToGround();
		}
	}
}
