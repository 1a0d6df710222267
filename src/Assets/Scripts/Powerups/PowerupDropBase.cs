using UnityEngine;

/*
 Base of the weapons dropped behind a car: they lie on the ground until a car drives into them.
 */
public abstract class PowerupDropBase : PowerupBase
{
	protected override void Awake()
	{
		base.Awake();
	}

	public virtual void SetUpDropUpgrades(GameObject dropOwner)
	{
		owner = dropOwner;

		CarSim ownerCarSim = dropOwner ? dropOwner.GetComponent<CarSim>() : null;
		if (ownerCarSim && ownerCarSim.Racer && ownerCarSim.Racer.VehicleInstance)
		{
			level = ownerCarSim.Racer.VehicleInstance.nPowerUpLevel;
		}
	}

	// a drop that fell (or was dropped in the air) stops on the ground it touched
	protected void SnapPowerUpToGround()
	{
		if (gameObject.rigidbody)
		{
			gameObject.rigidbody.useGravity = false;
			gameObject.rigidbody.velocity = Vector3.zero;
			gameObject.rigidbody.isKinematic = true;
		}

		RaycastHit hit;
		if (Physics.Raycast(gameObject.transform.position + Vector3.up, -Vector3.up, out hit, 5.0f))
		{
			gameObject.transform.position = hit.point;
		}
	}

	protected override void OnRaceCleanup()
	{
		SyncedDestroy();
	}
}
