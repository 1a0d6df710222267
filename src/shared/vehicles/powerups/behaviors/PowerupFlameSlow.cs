using UnityEngine;

/*
 A patch of fire left by the flame tracks or a molotov: a car driving through it is set on fire (and slowed)
 until the patch burns out.
 */
public class PowerupFlameSlow : MonoBehaviour
{
	public float lifeTime;
	public GameObject owner;
	public int level;
	public float slowdownAmount;

	private float lifeTimer;

	void Update()
	{
		lifeTimer += Time.deltaTime;
		if (lifeTimer > lifeTime)
		{
			Destroy(gameObject);
		}
	}

	// keep the fire patches with the other powerups in the scene
	public void setFlameParent()
	{
		GameObject hierarchyObject = GameObject.Find("Powerups");
		if (hierarchyObject == null)
		{
			hierarchyObject = new GameObject();
			hierarchyObject.name = "Powerups";
		}
		gameObject.transform.parent = hierarchyObject.transform;
	}

	void updateCarHitWithFire(Collider other)
	{
		if (owner == null)
		{
			return;
		}

		CarSim ownerCarSim = owner.GetComponent<CarSim>();
		CarSim hitCar = other.GetComponent<CarSim>();
		if (ownerCarSim == null || ownerCarSim.IsRemote() || hitCar == null || hitCar == ownerCarSim)
		{
			return;
		}

		if (!hitCar.isOnFire && !hitCar.isOnFireFake)
		{
			if (hitCar.CheckIfDissipatorIsOn(PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER))
			{
				hitCar.isOnFireFake = true;
			}
			else
			{
				NetworkViewID viewID = ownerCarSim.networkView ? ownerCarSim.networkView.viewID : NetworkViewID.unassigned;
				hitCar.AddSyncedCarOnFire(slowdownAmount, ownerCarSim.Racer.Name, hitCar.Racer.Name, (int)PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER, true, viewID);
				hitCar.TriggerTimeBombExplosionIfAttachedSynced(other.gameObject);

				RacerPlayer attacker = ownerCarSim.Racer as RacerPlayer;
				if (attacker)
				{
					attacker.IncreasePowerupHit(attacker.Name, hitCar.Racer.Name, PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER, true, true, level);
				}
			}
		}
		else
		{
			hitCar.onFireTimer = 0f;
		}
	}

	void OnTriggerEnter(Collider other)
	{
		updateCarHitWithFire(other);
	}

	void OnTriggerStay(Collider other)
	{
		updateCarHitWithFire(other);
	}
}
