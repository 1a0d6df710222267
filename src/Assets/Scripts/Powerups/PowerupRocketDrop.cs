/*
 * A rocket that lies on the track as a trigger. When a car's collider enters it, the local copy
 * that has an owner explodes it on that car, sets off any time bomb stuck to the car and records
 * the hit, unless the car's dissipator blocks rockets. It then shows explosion effects and removes
 * itself on all machines. Any other collider only makes it snap to the ground.
 */
using UnityEngine;

/*
 A rocket dropped behind the car: it lies on the track and blows up the first car that drives into it.
 */
public class PowerupRocketDrop : PowerupDropBase
{
	private const float EXPLOSIVE_FORCE = 15000.0f;
	private const float EXPLOSIVE_RADIUS = 5.0f;
	private const float EXPLOSIVE_UPWARDS_MODIFIER = 1.0f;

	public override PowerUpType GetPowerUpType()
	{
		return PowerUpType.OOB_POWERUPTYPE_ROCKET;
	}

	void OnTriggerEnter(Collider other)
	{
		CarSim otherCarSim = other.gameObject.GetComponent<CarSim>();
		if (otherCarSim)
		{
			// Remote copies and drops without an owner neither explode nor remove themselves here.
			if (isRemote || owner == null)
			{
				return;
			}

			if (!otherCarSim.CheckIfDissipatorIsOn(PowerUpType.OOB_POWERUPTYPE_ROCKET))
			{
				otherCarSim.AddSyncedExplosionRocket(EXPLOSIVE_FORCE, EXPLOSIVE_RADIUS, EXPLOSIVE_UPWARDS_MODIFIER,
					owner.GetComponent<CarSim>().Racer.Name,    /* Owner name */
					otherCarSim.Racer.Name,                     /* Victim name */
					(int)PowerUpType.OOB_POWERUPTYPE_ROCKET, true, GetNetworkViewID());
				otherCarSim.TriggerTimeBombExplosionIfAttachedSynced(other.gameObject);
				UpdatePowerUpHit(otherCarSim, PowerUpType.OOB_POWERUPTYPE_ROCKET, true);
			}

			// The effects and SyncedDestroy run even when the dissipator blocked the damage.
			ExplosionFxManager explosionFxMgr = ExplosionFxManager.GetInstance();
			if (explosionFxMgr)
			{
				explosionFxMgr.CreateExplosion(gameObject.transform.position, level);
			}
			SyncedDestroy();
		}
		else
		{
			SnapPowerUpToGround();
		}
	}
}
