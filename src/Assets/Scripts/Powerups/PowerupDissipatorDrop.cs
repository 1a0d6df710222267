using UnityEngine;

/*
 A dissipator dropped behind the car: it stops the first projectile that flies into it.
 */
public class PowerupDissipatorDrop : PowerupDropBase
{
	public override PowerUpType GetPowerUpType()
	{
		return PowerUpType.OOB_POWERUPTYPE_DISSIPATOR;
	}

	void OnTriggerEnter(Collider other)
	{
		PowerupProjectile projectile = other.gameObject.GetComponent<PowerupProjectile>();
		if (projectile)
		{
			if (isRemote)
			{
				return;
			}
			projectile.SyncedDestroy();
			SyncedDestroy();
		}
		else if (other.gameObject.GetComponent<CarSim>() == null)
		{
			SnapPowerUpToGround();
		}
	}
}
