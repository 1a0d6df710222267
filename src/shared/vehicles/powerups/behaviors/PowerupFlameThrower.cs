/*
 * Runs a timed flamethrower on an owner car: Activate finds the nozzle bone, starts the flame
 * effect and works out duration, reach and slowdown from the owner's weapon upgrades, and Update
 * then works each frame until the spray ends. Each frame Update stretches this object's box
 * trigger from the nozzle out to the spray distance. It aims the trigger along the nozzle or,
 * above level zero, at the first close racer inside the cone, and passes a raycast-shortened
 * length to the racer effects. Cars overlapping the trigger are set on fire by the shared hit
 * routine. When time runs out, or the owner is out of bounds without phase weapons, the weapon
 * retracts and the object destroys itself.
 */
using System;
using UnityEngine;

public class PowerupFlameThrower : PowerupBase
{
	private const float DEFAULT_SLOWDOWN = 0.5f;
	private float DEFUALT_DURATION = 2.5f;
	private float UPGRADE_DURATION_LVL1 = 1f;
	private float UPGRADE_DURATION_LVL2 = 1.5f;
	private float DEFAULT_DISTANCE = 10f;
	private float UPGRADE_DISTANCE_LVL1 = 10f;
	private float UPGRADE_DISTANCE_LVL2 = 10f;
	/// <summary>
	/// Minimum angle in degrees between the nozzle's forward and the target-to-nozzle vector; 165
	/// leaves a cone of 15 degrees either side of straight ahead.
	/// </summary>
	private float DEFAULT_CONE_OFFSET = 165f;
	private const float UPGRADE_SLOWDOWN = 0.65f;
	/// <summary>
	/// Seconds since Activate, compared against duration in Update.
	/// </summary>
	private float sprayTimer;
	private float duration;
	private float sprayDistance;
	private float coneMin;
	private float slowdownAmount;

    private bool flameOn;
    private Transform flameNozzle;

    private int layerMask;
    private BoxCollider flameCollider;
	
	public override PowerUpType GetPowerUpType()
	{
		return PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER;
	}
	
	protected override void Awake()
	{								
		// Flame-length raycasts stop only on these three layers.
		layerMask = 1 << LayerMask.NameToLayer("Vehicle");
        layerMask |= 1 << LayerMask.NameToLayer("OnlyCollideWithGround");
        layerMask |= 1 << LayerMask.NameToLayer("Default");
        // Box trigger on this same object; its transform is the one moved and rotated onto the
        // nozzle each frame.
        flameCollider = gameObject.GetComponent<BoxCollider>();

		base.Awake();
	}

	void Update()
	{
        // Nothing happens until Activate sets flameOn.
        if(flameOn)
        {
            if(flameNozzle)
            {
                sprayTimer += Time.deltaTime;

                //Find nearest racer in front of us
                Vector3 attackDir = Vector3.zero;
                // Auto-aim only above level 0; at level 0 attackDir stays zero and the flame
                // follows the nozzle.
                if(level > 0)
                {
                    Racer nozzleOwner = owner.GetComponent<CarSim>().Racer;
                    if(nozzleOwner)
                    {
                        for(int i = 0; i < nozzleOwner.closestRacers.Count; i++)
	                    {
		                    Vector3 nozzleDir = flameNozzle.forward;
		                    // Points from the target to the nozzle, so a target ahead of the
		                    // nozzle gives a dot product of zero or less.
		                    Vector3 nozzleToTarget = flameNozzle.position - nozzleOwner.closestRacers[i].racer.Position;
		                    float dotVal = Vector3.Dot(nozzleDir, nozzleToTarget);
		
		                    if(Vector3.Dot(nozzleDir, nozzleToTarget) <= 0)
		                    {
                                float cosA = dotVal/(nozzleDir.magnitude*nozzleToTarget.magnitude);
 
                                //Theta = cos-1(A)
                                float ang = Mathf.Acos(cosA);
                                // Example: a target dead ahead gives cosA = -1 and 180 degrees;
                                // one 10 degrees off axis gives 170, which passes the 165 test
                                // below.
                                float angleInDegrees = ang * 180.0f / Mathf.PI;

                                // The sign of the cross product's y picks one side of the nozzle's
                                // forward; targets on the other side set attackDir to zero and are
                                // not aimed at.
                                Vector3 normal = Vector3.Cross(nozzleDir, nozzleToTarget);
			
		                        if(normal.y > 0)
		                        {
                                    if(angleInDegrees >= coneMin)
                                    {
				                        if(nozzleOwner.closestRacers[i].distance < sprayDistance)
				                        {
					                        //Rotate flame towards target
					                        attackDir = nozzleOwner.closestRacers[i].racer.Position - flameNozzle.position;
					                        // Lifts the aim half a unit before normalizing.
					                        attackDir.y += 0.5f;
					                        attackDir.Normalize();
					                        // Takes the first racer, in closestRacers order, that
					                        // passes every check.
					                        break;
				                        }
                                    }
		                        }
		                        else
		                        {
			                        attackDir = Vector3.zero;
		                        }
		                    }
	                    }
                    }
                }

                float currentDistance = sprayDistance;
                RaycastHit hitInfo;

                // The box always spans the full spray distance: with sprayDistance 10 its depth is
                // 10 and its centre sits 5 ahead, so it reaches from the nozzle outward; the
                // raycast below shortens only the drawn flame.
                Vector3 flameSize = flameCollider.size;
                flameSize.z = currentDistance;
                flameCollider.size = flameSize;

                Vector3 flameCenter = flameCollider.center;
                flameCenter.z = currentDistance * 0.5f;
                flameCollider.center = flameCenter;

                if(attackDir != Vector3.zero)
                {
                    flameCollider.transform.rotation = Quaternion.LookRotation(attackDir);
                    flameCollider.transform.position = flameNozzle.position;
                    
                    // A hit on the masked layers shortens only the length passed to the effect.
                    if(Physics.Raycast(flameNozzle.position, attackDir, out hitInfo, sprayDistance, layerMask))
                    {
                        currentDistance = Vector3.Distance(hitInfo.point, flameNozzle.position);
                    }
                    
                    RacerFx fX = owner.GetComponent<CarSim>().m_racerFx;

                    if(fX)
                    {
                        fX.SetFlamethrower(flameNozzle, true, attackDir, currentDistance);
                    }
                }
                else
                {
                    flameCollider.transform.rotation = Quaternion.LookRotation(flameNozzle.forward);
                    flameCollider.transform.position = flameNozzle.position;

                    // This ray follows the car's forward, while the collider and effect use the
                    // nozzle's forward.
                    if(Physics.Raycast(flameNozzle.position, owner.transform.forward,out hitInfo, sprayDistance, layerMask))
                    {
                        currentDistance = Vector3.Distance(hitInfo.point, flameNozzle.position);
                    }

                    RacerFx fX = owner.GetComponent<CarSim>().m_racerFx;

                    if(fX)
                    {
                        fX.SetFlamethrower(flameNozzle, true, flameNozzle.forward, currentDistance);
                    }
                }
                
                // Ends the spray when time is up, or when the owner is out of bounds and lacks the
                // phase weapons upgrade.
                if(sprayTimer > duration || (owner.GetComponent<CarSim>().Racer.playerGameData.isOutOfBounds && !owner.GetComponent<CarSim>().Racer.VehicleInstance.GetCarConfig().Upgrade_special_PhaseWeapons))//over time
                {
                    VehicleAnimManager animMgr = owner.GetComponent<VehicleAnimManager>();
                    // Teardown, including Destroy, runs only when the owner has a
                    // VehicleAnimManager.
                    if (animMgr) 
                    { 
                        CarSim carSim = owner.GetComponent<CarSim>();

                        animMgr.PlayRetractAnimation();
                        carSim.isFlameThrowerSpraying = false;

                        RacerFx fX = owner.GetComponent<CarSim>().m_racerFx;

                        if (fX)
                        {
                            // Turns the flame effect off.
                            fX.SetFlamethrower(flameNozzle, false, owner.transform.forward, 10.0f);
                        }


                        Destroy(gameObject);
                    }
                }
            }
            else
            {
                // If the nozzle bone is gone the object is destroyed without the retract or effect
                // shutdown.
                print("flame nozzle went away what happened here?!");
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Must be called before Update does anything; owner and level are inherited fields set here.
    /// </summary>
    public void Activate(GameObject ownerCar, int powerupLevel) 
    {
        sprayTimer = 0;
        flameOn = true;
        owner = ownerCar;
        level = powerupLevel;
        Transform[] bonesArray = new Transform[1];
        VehicleAnimManager animMgr = owner.GetComponent<VehicleAnimManager>();
        if(animMgr)
        {
            if (animMgr.m_rightWeaponModel) 
            {
                // If the right weapon model is missing the slot stays null, and Update destroys
                // the object on its first frame.
                bonesArray[0] = OOB.FindBone(animMgr.m_rightWeaponModel.transform, "Fx_Nozzle");
            }
            flameNozzle = bonesArray[0];

            CarSim carSim = owner.GetComponent<CarSim>();

            if (carSim)
            {
                if (carSim.m_racerFx)
                {
                    carSim.m_racerFx.SetFlamethrower(flameNozzle, true, owner.transform.forward, 10.0f);
                }

                // Set only when the owner also has a CarSim.
                animMgr.waitToDeploy = true;
            }
        }
        Racer powerupOwner = ownerCar.GetComponent<CarSim>().Racer;

        if (powerupOwner)
        {
            RacerPlayerGameData racerPlayerGameData = powerupOwner.playerGameData;

            // Defaults are set only when the owner has a Racer.
            duration = DEFUALT_DURATION;
            sprayDistance = DEFAULT_DISTANCE;
            coneMin = DEFAULT_CONE_OFFSET;
            slowdownAmount = DEFAULT_SLOWDOWN;

            if (racerPlayerGameData)
            {
                // Upgrades stack: with both duration levels the spray lasts 2.5 + 1.5 + 1 = 5
                // seconds, and with both distance levels it reaches 10 + 10 + 10 = 30.
                if (racerPlayerGameData.weaponUpgrades.flameDurationIncreaseLvl2)
                {
                    duration += UPGRADE_DURATION_LVL2;
                }
                if (racerPlayerGameData.weaponUpgrades.flameDurationIncreaseLvl1)
                {
                    duration += UPGRADE_DURATION_LVL1;
                }

                if (racerPlayerGameData.weaponUpgrades.flameDistanceIncreaseLvl2)
                {
                    sprayDistance += UPGRADE_DISTANCE_LVL2;
                }
                if (racerPlayerGameData.weaponUpgrades.flameDistanceIncreaseLvl1)
                {
                    sprayDistance += UPGRADE_DISTANCE_LVL1;
                }

                // Replaces the 0.5 slowdown with 0.65 rather than adding to it.
                if (racerPlayerGameData.weaponUpgrades.flameSlowdownUpgrade)
                {
                    slowdownAmount = UPGRADE_SLOWDOWN;
                }
            }
        }
    }

    /// <summary>
    /// Shared by trigger enter and stay, so it runs on every physics step a car overlaps the flame;
    /// remote copies apply nothing.
    /// </summary>
    void updateCarHitWithFire(Collider other)
    {
        if (isRemote)
        {
            return;
        }

        //Only damge enemy cars
        if (other.GetComponent<CarSim>())
        {
            CarSim hitCar = other.GetComponent<CarSim>();

            // The owner's own car is never burned.
            if (hitCar && hitCar != owner.GetComponent<CarSim>())
            {
                //we shouldn't even be hitting cars that are already on fire
                if (!hitCar.isOnFire && !hitCar.isOnFireFake)
                {
                    // A dissipator turns the hit into a fake burn with no slowdown, time bomb or
                    // hit record.
                    if (hitCar.CheckIfDissipatorIsOn(PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER))
                    {
                        hitCar.isOnFireFake = true;
                    }
                    else
                    {
                        hitCar.AddSyncedCarOnFire(slowdownAmount, owner.GetComponent<CarSim>().Racer.Name, hitCar.Racer.Name, 3, false, GetNetworkViewID());
                        hitCar.TriggerTimeBombExplosionIfAttachedSynced(other.gameObject);
                        UpdatePowerUpHit(hitCar, PowerUpType.OOB_POWERUPTYPE_FLAMETHROWER, false);
                    }
                }
                else
                {
                    // Cars already burning, real or fake, get their fire timer reset, so staying
                    // in the flame keeps them burning.
                    hitCar.onFireTimer = 0f;
                }
            }
        }
    }

	private void OnTriggerEnter(Collider other)
	{
        updateCarHitWithFire(other);
    }

    void OnTriggerStay(Collider other)
    {
        updateCarHitWithFire(other);
    }

    /// <summary>
    /// Nothing is spawned for remote players.
    /// </summary>
    protected override void SpawnRemotely(CarSim ownerCarSim, NetworkPlayer remotePlayer)
    {

    }
}
