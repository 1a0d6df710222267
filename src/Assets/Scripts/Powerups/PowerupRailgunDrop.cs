/*
 * A railgun drop left on the track that grows from zero scale to full size and carries strip and
 * slowdown values chosen from its owner's weapon upgrades. On contact with a car, it is destroyed
 * if that car's dissipator blocks railguns. Otherwise it applies a synced railgun hit, triggers
 * any attached time bomb and destroys itself. Contact with anything else snaps it to the ground.
 * SetUpDropUpgrades must run before any hit, or the hit uses the fields' default of zero.
 */
using UnityEngine;

public class PowerupRailgunDrop : PowerupDropBase
{
	private float DEFAULT_STRIPAMOUNT = 50.0f;
	private float UPGRADE_STRIPAMOUNT_LVL1 = 75.0f;
	private float UPGRADE_STRIPAMOUNT_LVL2 = 100.0f;
	
	private float DEFAULT_SLOWDOWN = 0.05f; //5% off
	private float UPGRADE_SLOWDOWN = 0.20f; // 20% off
	
	float stripAmount;
	float slowDown;

    int slownessLevel;
    int drainlevel;

	private GameObject lightningFx;
	private GameObject chargeDotsFx;
	private GameObject chargeCoreFx;
	
    Vector3 vectorIncrease = new Vector3(0.1f, 0.1f, 0.1f);

	public override PowerUpType GetPowerUpType() { return PowerUpType.OOB_POWERUPTYPE_RAILGUN; }
	
	protected override void Awake()
	{	
		lightningFx = null;
		chargeDotsFx = null;
		chargeCoreFx = null;
		
		// Start tiny
        gameObject.transform.localScale = Vector3.zero;	

        base.Awake();
	}
	
	public override void SetUpDropUpgrades(GameObject dropOwner)
	{
		base.SetUpDropUpgrades(dropOwner);
		
		Racer ownerRacer = owner.GetComponent<CarSim>().Racer;
		if (ownerRacer)
		{
			// Level 2 is checked first, so it wins when both strip flags are set.
			if(ownerRacer.playerGameData.weaponUpgrades.railStripPowerIncreaseLvl2)
			{
				stripAmount = UPGRADE_STRIPAMOUNT_LVL2;
			}
			else if(ownerRacer.playerGameData.weaponUpgrades.railStripPowerIncreaseLvl1)
			{
				stripAmount = UPGRADE_STRIPAMOUNT_LVL1;
			}
			else
			{
				stripAmount = DEFAULT_STRIPAMOUNT;
			}
			// Reset to the default first, so a drop without the drag upgrade always gets 5%.
			slowDown = DEFAULT_SLOWDOWN;
			if(ownerRacer.playerGameData.weaponUpgrades.railGunDragIncrease)
			{
				slowDown = UPGRADE_SLOWDOWN;
			}

            slownessLevel = ownerRacer.playerGameData.weaponUpgrades.GetRailgunSlownessLevel();
            drainlevel = ownerRacer.playerGameData.weaponUpgrades.GetRailgunDrainLevel();
		}
	}

    /// <summary>
    /// The three FX fields start as null in Awake and are only filled by CreateRailgunDropIdleFx,
    /// so they may still be null here.
    /// </summary>
    private void OnDestroy()
    {   
		// Destroy player-spawned FX
		FxManager instance = FxManager.GetInstance();
		instance.DestroyPersistentFx(ref lightningFx);
		instance.DestroyPersistentFx(ref chargeDotsFx);
		instance.DestroyPersistentFx(ref chargeCoreFx);
    }
	
	public void CreateRailgunDropIdleFx(Racer racer, Transform attachBone)
	{
		FxManager instance = FxManager.GetInstance();
		if(instance == null) {return;}

		Vector3 sideOffset = new Vector3(0.1678396f, 1.627517f, -0.3f);
		
		// The drain level indexes all three FX prefab arrays, so it must be within their bounds.
		int drainLevel = racer.playerGameData.weaponUpgrades.GetRailgunDrainLevel();		
		int upgradeLevel = racer.VehicleInstance.nPowerUpLevel;


		// Only the shoulder lightning depends on a power-up level above zero. The dots and core
		// are always requested.
		if(upgradeLevel >0)
		{
			// Create shoulder lightning
			lightningFx = instance.RequestPersistentFx(instance.m_railgunDropLightningFx[drainLevel]);
			if (lightningFx != null)
			{
				lightningFx.transform.parent = attachBone;
				lightningFx.transform.localRotation = Quaternion.identity;
				// The lightning takes only the x of the offset, while the dots and core use the
				// full offset.
				lightningFx.transform.localPosition = new Vector3(sideOffset.x, 0.0f, 0.0f);
			}
		}
				
		// Create charge-up dots
		chargeDotsFx = instance.RequestPersistentFx(instance.m_railgunIdleFxChargeDots[drainLevel]);
		if (chargeDotsFx != null)
		{
			chargeDotsFx.transform.parent = attachBone;
			chargeDotsFx.transform.localRotation = Quaternion.identity;
			chargeDotsFx.transform.localPosition = sideOffset;
		}
		
		// Create charge-up core
		chargeCoreFx = instance.RequestPersistentFx(instance.m_railgunIdleFxChargeCore[drainLevel]);
		if (chargeCoreFx != null)
		{
			chargeCoreFx.transform.parent = attachBone;
			chargeCoreFx.transform.localRotation = Quaternion.identity;
			chargeCoreFx.transform.localPosition = sideOffset;
		}

	}
	
	void Update()
    {
        // Each frame adds 0.1 to every axis, starting from 0 in Awake, so x passes 0.1, 0.2 and so
        // on until it reaches about 1 after roughly ten frames, and growth then stops.
        if(gameObject.transform.localScale.x < 1)
        {
            gameObject.transform.localScale = gameObject.transform.localScale + vectorIncrease;
        }
	}
	
	void OnTriggerEnter(Collider other)
    {
		CarSim otherCarSim = other.gameObject.GetComponent<CarSim>();		
		if(otherCarSim)
		{
            if (otherCarSim.CheckIfDissipatorIsOn(PowerUpType.OOB_POWERUPTYPE_RAILGUN))
			{
				SyncedDestroy();            
			}
			else
			{
                // The owner must still have a CarSim with a Racer here, because its name is read
                // at hit time.
                otherCarSim.HitByRailgunSynced(1, stripAmount, slowDown,
                    owner.GetComponent<CarSim>().Racer.Name,    /* Owner name */
                    otherCarSim.Racer.Name,                     /* Victim name */
                    4,      /* Speed multiple in seconds */ 
                    true,
                    slownessLevel,
                    drainlevel,
                    GetNetworkViewID());

                otherCarSim.TriggerTimeBombExplosionIfAttachedSynced(other.gameObject);
                SyncedDestroy();            
                UpdatePowerUpHit(otherCarSim, PowerUpType.OOB_POWERUPTYPE_RAILGUN, true);
			}
		}
		else
		{
            // Any collider without a CarSim, such as the track, reseats the drop on the ground
            // instead of hitting.
            SnapPowerUpToGround();
		}
	}
	
}
