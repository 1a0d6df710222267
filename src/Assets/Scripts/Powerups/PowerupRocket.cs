/*
 * Launch takes the speed, duration and homing from the owner's upgrades and car config, then hands
 * them to the base launch. On the owning machine, a car hit gets a synced explosion force unless
 * its dissipator stops rockets and the owner lacks the impact upgrade. The rocket then explodes on
 * that car, or at its own position if it hit anything else. Homing blink effects are persistent
 * and are freed on explode and on destroy.
 */
using UnityEngine;

/*
 The rocket: flies down the race spline; a homing rocket (level 2 and 3) seeks the closest car ahead.
 Hitting a car blows it up; hitting anything else just explodes.
 */
public class PowerupRocket : PowerupProjectile
{
	private const float EXPLOSIVE_FORCE = 15000.0f;
	private const float EXPLOSIVE_FORCE_UPGRADE = 5000.0f;
	private const float EXPLOSIVE_RADIUS = 5.0f;
	private const float EXPLOSIVE_UPWARDS_MODIFIER = 1.0f;
	private const int NUM_HOMING_BLINKS = 4;

	private GameObject[] homingBlinks = new GameObject[NUM_HOMING_BLINKS];

	public override PowerUpType GetPowerUpType()
	{
		return PowerUpType.OOB_POWERUPTYPE_ROCKET;
	}

	public void Launch(GameObject rocketOwner, int powerupLevel, bool playLaunchSound, bool debugFire)
	{
		float speed = DEFAULT_VELOCITY;
		float duration = DEFAULT_DURATION;

		CarSim ownerSim = rocketOwner ? rocketOwner.GetComponent<CarSim>() : null;
		if (ownerSim && ownerSim.Racer)
		{
			WeaponUpgradeFlags upgrades = ownerSim.Racer.playerGameData.weaponUpgrades;
			// Only levels 1 and 2 add speed; any other level keeps DEFAULT_VELOCITY.
			switch (upgrades.GetRocketSpeedLevel())
			{
				case 2: speed += UPGRADE_VELOCITY_LVL2; break;
				case 1: speed += UPGRADE_VELOCITY_LVL1; break;
			}
			// The duration value is treated as a level in the same way: 1 or 2 adds time, anything
			// else adds nothing.
			switch (upgrades.GetRocketDuration())
			{
				case 2: duration += UPGRADE_DURATION_LVL2; break;
				case 1: duration += UPGRADE_DURATION_LVL1; break;
			}

			// Only sets forceHoming and never clears it.
			if (ownerSim.Racer.VehicleInstance && ownerSim.Racer.VehicleInstance.GetCarConfig().Upgrade_special_HomingMissiles)
			{
				forceHoming = true;
			}
		}

		Launch(rocketOwner, speed, duration, powerupLevel, playLaunchSound, debugFire);
	}

	// the blinking lights on a homing rocket
	public void CreateHomingBlink(Transform parent, Vector3 offset, int index)
	{
		FxManager fxManager = FxManager.GetInstance();
		// An index outside 0 to 3 is ignored.
		if (fxManager == null || index < 0 || index >= NUM_HOMING_BLINKS)
		{
			return;
		}

		// The old effect in a slot is freed first, so each of the four slots holds at most one.
		if (homingBlinks[index] != null)
		{
			fxManager.DestroyPersistentFx(ref homingBlinks[index]);
		}
		homingBlinks[index] = fxManager.RequestPersistentFx(fxManager.m_rocketBlinking);
		if (homingBlinks[index] != null)
		{
			homingBlinks[index].transform.parent = parent;
			homingBlinks[index].transform.localPosition = offset;
			homingBlinks[index].transform.localRotation = Quaternion.identity;
		}
	}

	protected override int GetDamageUpgradeLevel()
	{
		// Returns 0 when there is no owner, CarSim or racer.
		if (owner && owner.GetComponent<CarSim>() && owner.GetComponent<CarSim>().Racer)
		{
			return owner.GetComponent<CarSim>().Racer.playerGameData.weaponUpgrades.GetRocketDamageLevel();
		}
		return 0;
	}

	void OnTriggerEnter(Collider other)
	{
		if (isRemote || dead || owner == null || projectileDuration == -1)
		{
			return;
		}
		if (other.gameObject == owner || other.transform.IsChildOf(owner.transform))
		{
			return;
		}

		CarSim hitCarSim = other.gameObject.GetComponent<CarSim>();
		if (hitCarSim == null && other.transform.parent)
		{
			hitCarSim = other.transform.parent.gameObject.GetComponent<CarSim>();
		}

		if (hitCarSim)
		{
			CarSim ownerSim = owner.GetComponent<CarSim>();
			// With rocketImpactIncrease, the rocket goes through a dissipator.
			bool bypassDissipator = ownerSim.Racer.playerGameData.weaponUpgrades.rocketImpactIncrease;
			if (!hitCarSim.CheckIfDissipatorIsOn(PowerUpType.OOB_POWERUPTYPE_ROCKET) || bypassDissipator)
			{
				// Example: any damage level above 0 gives 15000 + 5000 = 20000. Higher levels add
				// nothing more.
				float force = EXPLOSIVE_FORCE + (GetDamageUpgradeLevel() > 0 ? EXPLOSIVE_FORCE_UPGRADE : 0.0f);
				hitCarSim.AddSyncedExplosionRocket(force, EXPLOSIVE_RADIUS, EXPLOSIVE_UPWARDS_MODIFIER,
					ownerSim.Racer.Name, hitCarSim.Racer.Name, (int)PowerUpType.OOB_POWERUPTYPE_ROCKET, false, GetNetworkViewID());
				hitCarSim.TriggerTimeBombExplosionIfAttachedSynced(hitCarSim.gameObject);
				UpdatePowerUpHit(hitCarSim, PowerUpType.OOB_POWERUPTYPE_ROCKET, false);
			}
			// Explodes on the car even when a dissipator blocked the force.
			SyncedExplodeOnObject(hitCarSim.gameObject);
		}
		else
		{
			SyncedExplodeAt(gameObject.transform.position);
		}
	}

	protected override void OnExplode()
	{
		DestroyHomingBlinks();
	}

	void OnDestroy()
	{
		DestroyHomingBlinks();
	}

	private void DestroyHomingBlinks()
	{
		FxManager fxManager = FxManager.GetInstance();
		// Without an FxManager, the blinks are left in place.
		if (fxManager == null)
		{
			return;
		}
		for (int i = 0; i < NUM_HOMING_BLINKS; i++)
		{
			if (homingBlinks[i] != null)
			{
				fxManager.DestroyPersistentFx(ref homingBlinks[i]);
			}
		}
	}
}
