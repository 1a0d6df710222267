/*
 * Takes its slowdown from the owner's warp drag upgrade when the drop is set up. On the owning
 * machine, it slows the first car that touches it unless that car's dissipator stops warps.
 * Touching anything other than a car snaps it to the ground instead.
 */
using UnityEngine;

/*
 A warp ball dropped behind the car: the first car that drives into it is slowed down.
 */
public class PowerupPortalDrop : PowerupDropBase
{
	private static float[] SLOWDOWN = new float[] { 0.25f, 0.35f, 0.5f };

	private float slowdown = SLOWDOWN[0];

	public override PowerUpType GetPowerUpType()
	{
		return PowerUpType.OOB_POWERUPTYPE_PORTAL;
	}

	public override void SetUpDropUpgrades(GameObject dropOwner)
	{
		base.SetUpDropUpgrades(dropOwner);

		// Needs an owner with a CarSim; the base call sets owner first. Without a racer,
		// SLOWDOWN[0] stays.
		Racer ownerRacer = owner.GetComponent<CarSim>().Racer;
		if (ownerRacer)
		{
			slowdown = SLOWDOWN[ownerRacer.playerGameData.weaponUpgrades.GetWarpgunDragLevel()];
		}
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

			if (!otherCarSim.CheckIfDissipatorIsOn(PowerUpType.OOB_POWERUPTYPE_PORTAL))
			{
				otherCarSim.AddSyncedPortalBoostSlowDown(slowdown,
					owner.GetComponent<CarSim>().Racer.Name,    /* Owner name */
					otherCarSim.Racer.Name,                     /* Victim name */
					(int)PowerUpType.OOB_POWERUPTYPE_PORTAL, true, GetNetworkViewID());
				otherCarSim.TriggerTimeBombExplosionIfAttachedSynced(other.gameObject);
				UpdatePowerUpHit(otherCarSim, PowerUpType.OOB_POWERUPTYPE_PORTAL, true);
			}
			// The drop is used up even when a dissipator blocks the slowdown.
			SyncedDestroy();
		}
		else
		{
			SnapPowerUpToGround();
		}
	}
}
