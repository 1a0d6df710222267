/*
 * Runs a flamethrower powerup that rides along with its owner car, leaving short-lived trigger
 * spheres behind it that carry PowerupFlameSlow, and showing fire-track effects while it lasts.
 * StartDroppingFlame must be called first: it sets the owner, level and upgrade-driven durations,
 * drops the first sphere and may launch fire bottles. Each Update then moves the object to the
 * owner and drops another sphere after every 5 units of travel. It also ends the effect when the
 * timer runs out or the car goes out of bounds, and launches any bottles still queued. The
 * oldPosition field links the two halves, because DropASphere places each sphere relative to it.
 */
using UnityEngine;

public class PowerupFlameThrowerDrop : PowerupDropBase
{
    /// <summary>
    /// Lifetime of spheres dropped while the car is airborne, much shorter than the ground value in
    /// sphereDuration.
    /// </summary>
    private const float sphereAirborneDuration = 0.1f;
	private const float DROP_DURATION_DEFAULT = 2.5f;
	private const float DROP_DURATION_LVL1 = 3f;
	private const float DROP_DURATION_LVL2 = 3.5f;
    private Vector3 oldPosition;
    private Vector3 currentPosition;
    private float lifeTimer;
    private float fireTrackDuration;
    /// <summary>
    /// Bottle queue state, where 0 means nothing queued, 1 means the left bottle is next and 2
    /// means the right bottle is next.
    /// </summary>
    private int firebottleIndex;
    private float firebottleNextLaunchTime;
    private Transform firebottleEmitBoneTransform;

    /// <summary>
    /// Ground sphere lifetime, which StartDroppingFlame replaces with 1.0, 1.3 or 1.6 according to
    /// the distance upgrades.
    /// </summary>
    private float sphereDuration = 1.0f;
    private const float TIME_DELAY_BETWEEN_FIREBOTTLES = 0.5f;
	private const float DEFAULT_SLOWDOWN = 0.5f;
	private const float UPGRADE_SLOWDOWN = 0.65f;

    private const float DEFAULT_FLAMEWIDTH = 0.9f;
    private const float UPGRADE_FLAMEWIDTH_LVL1 = 0.2f;
    private const float UPGRADE_FLAMEWIDTH_LVL2 = 0.2f;

    private FlamethrowerController m_flameController;

	public override PowerUpType GetPowerUpType()
	{
		return PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER;
	}
	
	void Start()
	{
        // Depends on StartDroppingFlame having set owner before Start runs; otherwise
        // m_flameController stays null and StopSprayingFire is never called.
        if (owner)
        {
            CarSim carSimCmp = owner.gameObject.GetComponent<CarSim>();
            //Get Flame controller on client build
            m_flameController = carSimCmp.Racer.VehicleInstance.Vehicle.GetComponentInChildren<FlamethrowerController>();
        }
	}

	private void Update()
    {
        // If the owning car is gone, the powerup removes itself.
        if(owner == null)
        {
            Destroy(gameObject);
            return;
        }

        lifeTimer += Time.deltaTime;

        CarSim carSim = owner.gameObject.GetComponent<CarSim>();

        // Once the elapsed time passes fireTrackDuration (2.5, 3 or 3.5 seconds), the FX, spraying
        // flag, nozzle animation and flame controller are all shut down. Unity defers Destroy, so
        // the rest of this Update still runs this frame.
        if(lifeTimer > fireTrackDuration)
        {
            // Deactivate the fire tracks FX
            if (carSim.m_racerFx)
            {
                carSim.m_racerFx.StopFireTracksEffect();
            }
            carSim.isFlameThrowerSpraying = false;

            //Play retract animation
            VehicleAnimManager animMgr = owner.GetComponent<VehicleAnimManager>();
            if (animMgr)
            {
                animMgr.PlayRetractAnimation();
            }

            if(m_flameController)
            {
                m_flameController.StopSprayingFire();
            }

            Destroy(gameObject);
        }
            
        currentPosition = owner.transform.position;

        gameObject.transform.position = currentPosition;

        // Drops a sphere once the car has moved more than 5 units from the last drop point. For
        // example, at 25 units per second that is about one sphere every 0.2 seconds. The drop
        // point is updated before DropASphere runs, so the sphere is placed at the new point.
        if(Vector3.Distance(oldPosition, currentPosition) > 5.0f)
        {
            oldPosition = currentPosition;
            if (!carSim.isAirborne) {
                DropASphere(sphereDuration);
            } else {
                DropASphere(sphereAirborneDuration);
            }
        }

        // Uses the same shutdown steps as the timeout, unless the car config has the phase-weapons
        // upgrade, in which case the flame keeps going out of bounds.
        if (carSim.Racer.playerGameData.isOutOfBounds && !carSim.Racer.VehicleInstance.GetCarConfig().Upgrade_special_PhaseWeapons)//Flamethrower deactivates on out of bounds
        {
            // Deactivate the fire tracks FX
            if (carSim.m_racerFx)
            {
                carSim.m_racerFx.StopFireTracksEffect();
            }
            carSim.isFlameThrowerSpraying = false;

            //Play retract animation
            VehicleAnimManager animMgr = owner.GetComponent<VehicleAnimManager>();
            if (animMgr)
            {
                animMgr.PlayRetractAnimation();
            }

            if(m_flameController)
            {
                m_flameController.StopSprayingFire();
            }

            Destroy(gameObject);
        }

        //Upgrade fire bottles
        if(firebottleIndex != 0)
        {
            // Launches one queued bottle at most each time the 0.5 second delay has elapsed, so at
            // level 2 the left and right bottles follow the first bottle at 0.5 s and 1.0 s.
            if(firebottleNextLaunchTime <= Time.time)
            {
                // Falls back to the car's own position if no Fx_Nozzle bone was found.
                Vector3 firstBottlePos = firebottleEmitBoneTransform ? firebottleEmitBoneTransform.position : owner.transform.position;

                if(firebottleIndex == 1)//left
                {
                    firstBottlePos = firstBottlePos + (owner.transform.forward * 0.15f);
                    firstBottlePos = firstBottlePos + (owner.transform.right * -0.66f);
                    firstBottlePos.y += 1.0f;
                    // A bottle inherits 75% of the car's velocity, then gets a push of 3 units to
                    // the side and an upward boost.
                    Vector3 bottleVel = owner.rigidbody.velocity * 0.75f;
                    bottleVel = bottleVel +(owner.transform.right * -3.0f);
					bottleVel.y += DROP_DURATION_DEFAULT;
                    carSim.FireFireBottle(firstBottlePos, bottleVel, level, 1);
                    firebottleIndex = 2;
                }
                else
                {
                    firstBottlePos = firstBottlePos + (owner.transform.forward * 0.15f);
                    firstBottlePos = firstBottlePos + (owner.transform.right * -0.66f);
                    firstBottlePos.y += 1.0f;
                    Vector3 bottleVel = owner.rigidbody.velocity * 0.75f;
                    bottleVel = bottleVel +(owner.transform.right * 3.0f);
                    bottleVel.y += 4.5f;
                    carSim.FireFireBottle(firstBottlePos, bottleVel, level, 2);
                    firebottleIndex = 0;
                }

                firebottleNextLaunchTime = Time.time + TIME_DELAY_BETWEEN_FIREBOTTLES;
            }
        }
    }
	
	public void StartDroppingFlame(GameObject ourOwner, int powerupLevel)
	{
        owner = ourOwner;
        level = powerupLevel;

        // Both positions start at the car, so the first distance check in Update starts counting
        // from here.
        oldPosition = currentPosition = owner.transform.position;

        CarSim carSim = owner.gameObject.GetComponent<CarSim>();
            
        VehicleAnimManager animMgr = owner.gameObject.GetComponent<VehicleAnimManager>();
        if (animMgr)
        {
            animMgr.waitToDeploy = true;
        }

        // The FOV boost applies only to the player's racer and only when a VehicleCamera object
        // exists.
        if ( carSim.Racer is RacerPlayer )
		{
			CarCamera carCam;
			
			GameObject camObject = GameObject.Find("VehicleCamera");
            if (camObject) {
                carCam = camObject.GetComponent<CarCamera>();
			
			    carCam.fovBoostTarget = 20.0f;
			    carCam.isFovBoostOn = true;
            }
		}
        
        firebottleIndex = 0;
        firebottleEmitBoneTransform = OOB.FindBone(owner.transform, "Fx_Nozzle");


        //Setup all the upgrades here

		const float delayBetweenFireBottles = 0.5f;

        int flameTrackWidthLvl = 0;
        int flameDurationLvl = 0;
        int flameDistanceLvl = 0;

		// With a null flag set, none of the duration, distance or width choices below are made, so
		// the fields keep their current values.
		WeaponUpgradeFlags wepFlags = carSim.Racer.playerGameData.weaponUpgrades;

		if(wepFlags != null)
		{
            // Width
            if (wepFlags.flameTrackWidthLvl1)
			{
                flameTrackWidthLvl = 1;
            }
            if (wepFlags.flameTrackWidthLvl2)
            {
                flameTrackWidthLvl = 2;
            }

            // Duration
            if (wepFlags.flameDurationIncreaseLvl2)
            {
                fireTrackDuration = DROP_DURATION_LVL2;
                flameDurationLvl = 2;
            }
            else if (wepFlags.flameDurationIncreaseLvl1)
			{
                fireTrackDuration = DROP_DURATION_LVL1;
                flameDurationLvl = 1;
            }
            else
            {
                flameDurationLvl = 0;
                fireTrackDuration = DROP_DURATION_DEFAULT;
            }

            // Distance
            if (wepFlags.flameDistanceIncreaseLvl2)
            {
                sphereDuration = 1.6f;
                flameDistanceLvl = 2;
            }
            else if (wepFlags.flameDistanceIncreaseLvl1)
            {
                sphereDuration = 1.3f;
                flameDistanceLvl = 1;
            }
            else
            {
                sphereDuration = 1.0f;
                flameDistanceLvl = 0;
            }
		}


        // Drops the first sphere at once, before any travel has been made.
        if (!carSim.isAirborne) {
            DropASphere(sphereDuration);
        }
        else {
            DropASphere(sphereAirborneDuration);
        }

        // Spawn the fire tracks FX
        if (carSim.m_racerFx) 
        { 
            carSim.m_racerFx.CreateFireTracksEffect(flameTrackWidthLvl, flameDurationLvl, flameDistanceLvl);
        }

        // Level 1 and above fire one bottle straight away with a fixed upward speed of 3. Level 2
        // also queues the left and right bottles that Update fires later.
        if(powerupLevel >= 1)
        {
            Vector3 firstBottlePos = firebottleEmitBoneTransform ? firebottleEmitBoneTransform.position : owner.transform.position;
            firstBottlePos = firstBottlePos + (owner.transform.forward * 0.15f);
            firstBottlePos = firstBottlePos + (owner.transform.right * -0.66f);
            firstBottlePos.y += 1.0f;
            Vector3 bottleVel = owner.rigidbody.velocity * 0.75f;
            bottleVel.y = 3.0f;
            carSim.FireFireBottle(firstBottlePos, bottleVel, level, 0);

            if(powerupLevel == 2)
            {
                firebottleNextLaunchTime = Time.time + delayBetweenFireBottles;
                firebottleIndex = 1;
            }
        }
    }

    /// <summary>
    /// Creates a bare GameObject with a trigger SphereCollider and a PowerupFlameSlow set up with
    /// this owner, level and lifetime.
    /// </summary>
    void DropASphere(float duration) {
        GameObject slowZone = new GameObject();
        // The sphere sits 2.5 units behind the last drop point, measured along the car's current
        // forward direction.
        slowZone.transform.position = oldPosition + (owner.gameObject.transform.forward * -2.5f);
        SphereCollider slowZoneCollider = slowZone.AddComponent<SphereCollider>();
        PowerupFlameSlow slowPusherScript = slowZoneCollider.gameObject.AddComponent<PowerupFlameSlow>();
        slowPusherScript.lifeTime = duration;
        slowPusherScript.owner = owner;
        slowPusherScript.setFlameParent();
        slowPusherScript.level = level;

		float slowdown = DEFAULT_SLOWDOWN;

        //Upgrade Slowdown and Width
        float coneRadius = DEFAULT_FLAMEWIDTH;
        WeaponUpgradeFlags wepFlags = owner.gameObject.GetComponent<CarSim>().Racer.playerGameData.weaponUpgrades;

		if(wepFlags != null)
		{
			// The slowdownAmount handed to PowerupFlameSlow is 0.5 by default, or 0.65 with the
			// slowdown upgrade.
			if(wepFlags.flameSlowdownUpgrade)
			{
				slowdown = UPGRADE_SLOWDOWN;
			}

            // Width
            if (wepFlags.flameTrackWidthLvl1)
            {
                coneRadius += UPGRADE_FLAMEWIDTH_LVL1;
            }
            if(wepFlags.flameTrackWidthLvl2)
            {
                coneRadius += UPGRADE_FLAMEWIDTH_LVL2;
            }
        }

		slowPusherScript.slowdownAmount = slowdown;
		slowZoneCollider.isTrigger = true;
        slowZoneCollider.radius = coneRadius;
	}

    protected override void SpawnRemotely(CarSim ownerCarSim, NetworkPlayer remotePlayer)
    {

    }
}
