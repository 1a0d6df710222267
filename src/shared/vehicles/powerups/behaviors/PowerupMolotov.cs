/*
 * Runs a thrown firebomb that blows up on a car, on its second non-car collision, or after five
 * seconds. A car hit sets that car on fire directly. The other two cases look for ground straight
 * below and, if they find it, leave a trigger zone with a PowerupFlameSlow script that slows cars
 * for ten seconds. Every detonation ends in DestroyMolotov, which removes the object through the
 * synced destroy and spawns an explosion effect.
 */
using UnityEngine;

public class PowerupMolotov : PowerupDropBase
{
	private const float LIFE_DURATION = 5f;
	private const float BURN_DURATION = 10f;
	private const float DEFAULT_SLOWDOWN = 0.5f;
	private const float UPGRADE_SLOWDOWN = 0.65f;
    private float lifeTimer;
	private float slowdownAmount;
    private int bouncesNeededToExplode;
    private int bounceCounter;

    public override PowerUpType GetPowerUpType()
    {
        // Reports the flamethrower type, the same value PowerupFlameThrower returns.
        return PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER;
    }
	
	protected override void Awake()
	{
        gameObject.layer = LayerMask.NameToLayer("Projectile");
        // The collider starts off and Update turns it on after 0.5 seconds, so no collision can
        // happen before then.
        gameObject.collider.enabled = false;
        bouncesNeededToExplode = 1;
		
		base.Awake();
	}

    private void Update()
    {
        lifeTimer += Time.deltaTime;
        // At timeout the bomb detonates wherever it is, with a puddle only if ground is found.
        if(lifeTimer > LIFE_DURATION)
        {
            RaycastHit outCast;
            if(FindGround(out outCast))
            {
                DropAPuddle(BURN_DURATION, outCast.point);
            }
            DestroyMolotov();
        }
        else if(lifeTimer > 0.5f && !gameObject.collider.enabled)
        {
            gameObject.collider.enabled = true;
        }
    }

    private void OnCollisionEnter(Collision other)
    {
        if(other.gameObject == owner)
        {
            return;
        }

        if(other.gameObject.GetComponent<CarSim>())
        {
            CarSim hitCar = other.gameObject.GetComponent<CarSim>();

			if(hitCar)
			{
                // Direct hits always use the base slowdown, whatever the upgrades, and leave no
                // puddle.
                hitCar.AddSyncedCarOnFire(DEFAULT_SLOWDOWN, owner.GetComponent<CarSim>().Racer.Name, hitCar.Racer.Name, 3, true, GetNetworkViewID());
            }

            DestroyMolotov();
        }
        else if(bounceCounter >= bouncesNeededToExplode) //bounce before detonating and leaving a puddle
        {
            // Reached on the second non-car collision: the first only raises bounceCounter from 0
            // to 1.
            RaycastHit outCast;
            if (FindGround(out outCast))
            {
                DropAPuddle(BURN_DURATION, outCast.point);
            }

            DestroyMolotov();
        }
        else
        {
            bounceCounter++;
        }
    }

    private bool FindGround(out RaycastHit outCast)
    {
        int layerMask = 1 << LayerMask.NameToLayer("Vehicle");
        layerMask |= 1 << LayerMask.NameToLayer("Projectile");
        layerMask |= 1 << LayerMask.NameToLayer("OnlyCollideWithGround");
        layerMask |= 1 << LayerMask.NameToLayer("OnlyCollideWithVehicle");
        layerMask |= 1 << LayerMask.NameToLayer("SeekingProjectile");
        layerMask |= 1 << LayerMask.NameToLayer("Pickup-Racebooster"); //We can't drop a puddle on top of a pickup
        // Inverted, so the ray hits every layer except these.
        layerMask = ~layerMask;

        Debug.DrawRay(gameObject.transform.position, -Vector3.up * 5.0f, Color.cyan, 1.0f);

        // Looks at most 5 units straight down; with nothing in range no puddle is dropped.
        if (Physics.Raycast(gameObject.transform.position, -Vector3.up, out outCast, 5.0f, layerMask))
        {
            return true;
        }

        return false;
    }

    private void DropAPuddle(float duration, Vector3 groundPos)
    {
        GameObject slowZone = new GameObject();
        slowZone.transform.position = groundPos;
        BoxCollider slowZoneCollider = slowZone.AddComponent<BoxCollider>();
        PowerupFlameSlow slowPusherScript = slowZoneCollider.gameObject.AddComponent<PowerupFlameSlow>();
        slowPusherScript.lifeTime = duration;
        slowPusherScript.owner = owner;
        slowPusherScript.level = level;

		// The zone's slowdown becomes 0.65 when the owner has the slowdown upgrade.
		slowdownAmount = DEFAULT_SLOWDOWN;
		
		Racer powerupOwner = owner.GetComponent<CarSim>().Racer;
		
		if(powerupOwner)
		{
			RacerPlayerGameData racerPlayerGameData = powerupOwner.playerGameData;
			
			if(racerPlayerGameData.weaponUpgrades.flameSlowdownUpgrade)
			{
				slowdownAmount = UPGRADE_SLOWDOWN;
			}
		}
        
        slowPusherScript.slowdownAmount = slowdownAmount;
        slowZoneCollider.isTrigger = true;
        // The zone is a 4 by 0.75 by 4 trigger box centred on the ground hit point.
        slowZoneCollider.size = new Vector3(4f, 0.75f, 4f);
    }

    protected void CreateExplosionFx(Vector3 location)
    {
        ExplosionFxManager explosionFxMgr = ExplosionFxManager.GetInstance();

        if(explosionFxMgr)
        {
            explosionFxMgr.CreateExplosionWithFire(location, 20f);
        }
    }

    private void DestroyMolotov()
    {
        // The explosion effect is placed at the bomb's position.
        SyncedDestroy();
        CreateExplosionFx(gameObject.transform.position);
    }

    protected override void SpawnRemotely(CarSim ownerCarSim, NetworkPlayer remotePlayer)
    {
    }
}
