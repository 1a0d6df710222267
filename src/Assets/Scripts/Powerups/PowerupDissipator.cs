/*
 * Raises the protection flag on the owner racer's game data when Activate runs, and clears it when
 * the time runs out, when the owner is gone, on destroy or on race cleanup. Update does nothing
 * until Activate runs. BlockAttack itself blocks nothing: it only logs the attack and plays
 * sparks.
 */
using UnityEngine;

/*
 The dissipator: a shield around its owner's car for a while; the weapons that hit the car meanwhile are blocked.
 */
public class PowerupDissipator : PowerupBase
{
	private static float[] DURATION = new float[] { 5.0f, 7.5f, 10.0f };

	private float timer;
	private float duration;
	private bool active = false;

	public override PowerUpType GetPowerUpType()
	{
		return PowerUpType.OOB_POWERUPTYPE_DISSIPATOR;
	}

	public void Activate(GameObject ownerCar, int powerupLevel)
	{
		owner = ownerCar;
		level = powerupLevel;
		timer = 0.0f;
		duration = DURATION[0];

		CarSim ownerSim = ownerCar.GetComponent<CarSim>();
		if (ownerSim && ownerSim.Racer)
		{
			// The duration level must be 0 to 2; for example, level 2 gives 10 seconds. Without a
			// racer, the 5-second default stays.
			duration = DURATION[ownerSim.Racer.playerGameData.weaponUpgrades.GetDissipatorDurationLevel()];
			ownerSim.Racer.playerGameData.isProtectedByDissipator = true;
		}
		active = true;
	}

	// the owner's car was hit while the shield is up
	public void BlockAttack(PowerUpType type)
	{
		Debug.Log("Dissipator blocked " + type);

		FxManager fxManager = FxManager.GetInstance();
		if (fxManager != null)
		{
			fxManager.RequestFx(fxManager.m_collisionSparksFx, gameObject.transform.position);
		}
	}

	void Update()
	{
		if (!active)
		{
			return;
		}

		timer += Time.deltaTime;
		if (timer > duration || owner == null)
		{
			Deactivate();
			Destroy(gameObject);
		}
	}

	private void Deactivate()
	{
		if (active && owner != null)
		{
			CarSim ownerSim = owner.GetComponent<CarSim>();
			if (ownerSim && ownerSim.Racer)
			{
				ownerSim.Racer.playerGameData.isProtectedByDissipator = false;
			}
		}
		// Deactivate runs from Update and then again from OnDestroy. Clearing active makes the
		// later call leave the flag alone.
		active = false;
	}

	void OnDestroy()
	{
		Deactivate();
	}

	protected override void OnRaceCleanup()
	{
		Deactivate();
	}
}
