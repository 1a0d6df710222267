/*
 * Fires an instant-hit railgun at the nearest eligible racer in front of the shooter. Shooter
 * upgrades raise range, strip power and slowdown. The hit itself, the ability-point steal,
 * time-bomb triggering and the light flash are then applied to the victim. The powerup object
 * removes itself after firing unless it waits for audio.
 */
using UnityEngine;

public class PowerupRailgun : PowerupBase
{
    private float DEFAULT_FIREDISTANCE = 100.0f;

	/// <summary>
	/// Both range upgrades add on top of each other: 100 + 75 + 75 = 250 units with both owned.
	/// </summary>
	private float UPGRADE_FIREDISTANCE_LVL1 = 75.0f;
	private float UPGRADE_FIREDISTANCE_LVL2 = 75.0f;
	   
    private float DEFAULT_STRIPAMOUNT = 50.0f;
	private float UPGRADE_STRIPAMOUNT_LVL1 = 75.0f;
	private float UPGRADE_STRIPAMOUNT_LVL2 = 100.0f;
	
    private float DEFAULT_SLOWDOWN = 0.05f; //5% off
	private float UPGRADE_SLOWDOWN = 0.20f; // 20% off
	
	float fireDistance;
	float stripAmount;
	float slowDown;
	int layerMask;

	public override PowerUpType GetPowerUpType()
	{
		return PowerUpType.OOB_POWERUPTYPE_RAILGUN;
	}

	protected override void Awake()
    {
		// Covers vehicles and vehicles that just portaled. Level 2 also adds out-of-bounds
		// vehicles inside Fire.
		layerMask = 1 << LayerMask.NameToLayer("Vehicle");
		layerMask |= 1 << (LayerMask.NameToLayer("VehicleJustPortaled") & 31);
		base.Awake();
	}

	public PowerupRailgun ()
	{
	}

	/// <summary>
	/// Runs only on the local copy. It scans the shooter's closestRacers in list order and stops at
	/// the first racer that qualifies and is in range.
	/// </summary>
	public void Fire(GameObject attacker, Transform firePoint, int powerUpLevel)
	{
        if (isRemote)
        {
            return;
        }

		GameObject closestTarget = null;
		owner = attacker;
		CarSim ownCarSim = owner.GetComponent<CarSim>();
		Racer racerScript = null;
		if (ownCarSim)
		{
			racerScript = ownCarSim.Racer;
		}
		Vector3 fireDirection = gameObject.transform.forward; 

		float fireMinAngle = 130f;
		float fireMaxAngle = 200f;

		fireDistance = DEFAULT_FIREDISTANCE;
		stripAmount = DEFAULT_STRIPAMOUNT;
		slowDown = DEFAULT_SLOWDOWN;
		level = powerUpLevel;

		if (racerScript)
		{	
			RacerPlayerGameData gameData = racerScript.playerGameData;			
			if(gameData.weaponUpgrades.railTargetDistanceIncreaseLvl2)
			{
				fireDistance += UPGRADE_FIREDISTANCE_LVL2;
			}				
			if(gameData.weaponUpgrades.railTargetDistanceIncreaseLvl1)
			{
				fireDistance += UPGRADE_FIREDISTANCE_LVL1;
			}			
			if(gameData.weaponUpgrades.railStripPowerIncreaseLvl2)
			{
				stripAmount += UPGRADE_STRIPAMOUNT_LVL2;
			}
			if(gameData.weaponUpgrades.railStripPowerIncreaseLvl1)
			{
				stripAmount += UPGRADE_STRIPAMOUNT_LVL1;
			}
			if(gameData.weaponUpgrades.railGunDragIncrease)
			{
				slowDown = UPGRADE_SLOWDOWN;
			}

            // Need to get the upgrade slowness and drain levels to send to all clients
            int slownessLevel = gameData.weaponUpgrades.GetRailgunSlownessLevel();
            int drainLevel = gameData.weaponUpgrades.GetRailgunDrainLevel();

            for (int n = 0; n < racerScript.closestRacers.Count; n++)//not sorted
			{
				Vector3 fireVector = gameObject.transform.forward;				
				Vector3 racerVector = gameObject.transform.position - racerScript.closestRacers[n].racer.Position;
				float dot = Vector3.Dot(racerVector,fireVector);
				// racerVector points from the racer to the shooter, so a positive dot means the
				// racer is behind.
				if (Vector3.Dot(racerVector,fireVector) > 0) //positive dot product means were behind the player
					continue;
				// Acos yields 0 to 180 degrees, so only the 130 bound filters here: the racer must
				// lie within 50 degrees of the fire direction.
				float cosAngle = dot/(fireVector.magnitude*racerVector.magnitude);
				float radiansAngle = Mathf.Acos(cosAngle);
				float angle = radiansAngle* Mathf.Rad2Deg;

				if (angle > fireMinAngle && angle < fireMaxAngle) 
				{	
					if (racerScript.closestRacers[n].distance < fireDistance) 
					{
						closestTarget = racerScript.closestRacers[n].racer.VehicleInstance.Vehicle;
					}					
				}

                if (powerUpLevel == 2)
                {
                    layerMask |= 1 << (LayerMask.NameToLayer("VehicleOutOfBounds") & 31);
                }


				Debug.DrawRay(firePoint.position, fireDirection*10, Color.cyan, 5f);

				//someone finna get hit
				if (closestTarget)
				{
					CarSim closestCarSim = closestTarget.GetComponent<CarSim>();

					//make sure it's not the person shooting

					if (closestCarSim && closestCarSim != ownCarSim && !closestCarSim.CheckIfDissipatorIsOn(PowerUpType.OOB_POWERUPTYPE_RAILGUN)
						&& !closestCarSim.Racer.playerGameData.isOutOfBounds)
					{
                        // Victims are skipped if they are the shooter, are protected by a
                        // dissipator against railguns, or are out of bounds.
                        int finalSpeedModifier = closestCarSim.HitByRailgunSynced(powerUpLevel, stripAmount, slowDown,
                            owner.GetComponent<CarSim>().Racer.Name,    /* Owner name */
                            closestCarSim.Racer.Name,                   /* Victim name */
                            4,      /* Speed multiple in seconds */ 
                            false, 
                            slownessLevel,
                            drainLevel,
                            GetNetworkViewID());

                        // With the steal upgrade, the shooter gains a quarter of the returned
                        // speed modifier. For example, 40 gives 10 meter points.
                        if (racerScript.VehicleInstance.GetCarConfig().Upgrade_special_PSSteal)
                        {
                            racerScript.playerGameData.abilityPoints.AddPointsToMeter((int)(finalSpeedModifier * 0.25f), false);
                        }

                        closestCarSim.TriggerTimeBombExplosionIfAttachedSynced(closestCarSim.gameObject);
						UpdatePowerUpHit(closestCarSim,PowerUpType.OOB_POWERUPTYPE_RAILGUN, false);
						CreateLight(closestTarget.transform.position, drainLevel);
					}
				}
				else
				{
					Debug.Log("Our Dot was " + dot + " and our angle was " + angle);
					Debug.Log("we did not have a target");
				}

				if (closestTarget) break;
			}
		}
		
		if(ownCarSim.m_racerFx)
		{
			ownCarSim.m_racerFx.FireRailGun(gameObject.transform.position,fireDirection, fireDistance);	
			ownCarSim.m_racerFx.StopAllIdleFx();
		}

		// An object carrying DestroyOnAudioStopped is left alive so its sound can finish.
		if (gameObject.GetComponent<DestroyOnAudioStopped>() == null)
		{
			Destroy(gameObject);
		}
	}
    protected override void SpawnRemotely(CarSim ownerCarSim, NetworkPlayer remotePlayer)
    {

    }

    #region Fire Effect Functions

    /// <summary>
    /// Raises the light 2 units above the hit vehicle and tints it by drain level. The color
    /// override is skipped if the light has no PointLightObject.
    /// </summary>
    private void CreateLight(Vector3 location, int drainLevel)
    {
        PointLightManager lightManager = PointLightManager.GetInstance();
        PowerupColors colorManager = PowerupColors.GetInstance();
        if (lightManager != null && colorManager != null)
        {
            PointLightManager.PointLightType lightType = PointLightManager.PointLightType.RAILGUN_BLAST;
			
			// Vehicle's origin is at the wheels; adjust up a bit
			location += new Vector3(0.0f, 2.0f, 0.0f);
            GameObject lightNode = lightManager.CreatePointLight(lightType, location);
            PointLightObject lightScript = lightNode.GetComponent<PointLightObject>();
            Vector4 lightColor = colorManager.GetRailgunPointLightColor(drainLevel);
            if (lightScript != null)
            {
                lightScript.OverrideColor(ref lightColor);
            }
            
        }


    }

    #endregion

};
