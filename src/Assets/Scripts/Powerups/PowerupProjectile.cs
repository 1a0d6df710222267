/*
 * Moves a fired powerup projectile through the race world and ends it with a networked explosion.
 * Launch sets the speed, owner, level and duration. Until then the -1 duration keeps Update and
 * FixedUpdate idle. Upgraded or forced-homing projectiles hook onto the race spline at a fixed
 * sideways offset and travel along it. Once a vehicle comes within range, they switch to seeking
 * and steer straight at it. The local copy makes the decisions and relays target, seeking and
 * explosion changes through RPCs, while remote copies only apply them. Both self-destruct on
 * timeout or after exploding.
 */
using UnityEngine;
using System;

/*
 Abstract Projectile class to handle the movement and firing of projectiles
 Will create new spline interpolator, so assumes that there is  a RaceSpline that it can attach it's projectile spline to!
 */

public abstract class PowerupProjectile : PowerupBase 
{
	// change in height from ground to center of projectile
	private const float PROJECTILE_GROUND_OFFSET	= 1.0f;
	//If a projectile is that close to spline when timed out, then it should actually go onto the spline
	private const float maxHookOnDistance		 = 30.0f;

	/// <summary>
	/// Per-frame step used to pull the sideways spline offset back inside the track width. For
	/// example, an offset of 6 on a 5-wide section becomes 5.75, 5.5, 5.25 and then 5 over four
	/// frames.
	/// </summary>
	const float offsetLerp = 0.25f;
	protected float DEFAULT_DURATION = 10.0f; //10 seconds
    protected float UPGRADE_DURATION_LVL1 = 2.50f; //+2.5 seconds
    protected float UPGRADE_DURATION_LVL2 = 5.00f; //+5 seconds

	/// <summary>
	/// -1 means "not launched yet". Update, FixedUpdate and the timeout check all skip their work
	/// until Launch sets a real duration.
	/// </summary>
	protected float projectileDuration = -1;
	
	protected float DEFAULT_VELOCITY = 95.0f;
    protected float UPGRADE_VELOCITY_LVL1 = 10.0f;
    protected float UPGRADE_VELOCITY_LVL2 = 15.0f;
		
	protected float projectileVelocity;
	
	/// <summary>
	/// Radius for acquiring a target. Seeking also self-destructs once the target is more than this
	/// plus 50 units away (85 by default).
	/// </summary>
	private float seekDistance = 35.0f;	

	protected float minCapsuleHeight;

	//Normal forward projectile
	public AudioSourceRandom inflightLoopSound;
	public AudioSourceRandom launchSound;
	public AudioSourceRandom launchSoundDual;
	
	public float forceMultiplier = 50;

    protected static Vector3 ProjectileSeekOffset = new Vector3(0.0f, 1.0f, 0.0f);

    protected CarSim ownerCarSim;

	protected bool forceHoming = false;
    /// <summary>
    /// Exploded projectiles are parked at this far-off point instead of being destroyed at once, so
    /// their effects and sounds can finish without them being seen or hit.
    /// </summary>
    protected Vector3 deadPosition = new Vector3(100000000f, 100000000f, 100000000f);

    // we just portaled real far,  forget our target 
    // and continue on our to-be-swapped path for a few seconds until we can
    // find good seekable target
    private bool justPortaled = false;
    /// <summary>
    /// Counts seconds since the last portal jump. Update clears justPortaled once this passes 0.1.
    /// </summary>
    private float justPortaledTimer = 0f;

    protected PowerupProjectileSplineInterpolator splineIterator;

    public float timeAlive
    {
        protected get
        {
            return _timeAlive;
        }
            
        set
        {
            _timeAlive = value;
        }
    }

    public Vector3 offset
    {
        protected get
        {
            return _offset;
        }

        set
        {
            _offset = value;
        }
    }
	
    public float distanceDownSpline
    {
		protected get
		{
			return _distanceDownSpline;
		}
		
		set
		{
			_distanceDownSpline = value;
		}
	}

    public bool hookedOnSpline
    {
        protected get;
        set;
	}	
	
	public Spline splineToFollow
	{
		get
		{
			return _splineToFollow;
		}
        
        protected set
        {
            _splineToFollow = value;
        }
	}
	
	public bool seeking
	{
        protected get
        {
            return _seeking;
        }

		set
		{
            _seeking = value;
		}
	}

    public GameObject target
    {
		get
		{
            return _target;
		}
		
		set
		{
            _target = value;
		}
	}
    
    public RaceLogic raceScript
    {
        protected get
        {
            return _raceScript;
        }
        set
        {
            _raceScript = value;
        }
    }

	public bool dead
	{
        get
        {
            return _dead;
        }

        protected set
        {
            _dead = value;
        }
	}
	
	private float _timeAlive			= 0;
	private Vector3 _offset				= new Vector3(0, 0, 0);
	private float _distanceDownSpline	= 0;

	
	private Spline _splineToFollow;	
	
	private bool _seeking				= false;
	private GameObject _target 			= null;
    private RaceLogic _raceScript       = null;
	/// <summary>
	/// When true, Update skips both spline following and seeking, leaving movement to the subclass.
	/// </summary>
	protected bool overrideSeeking		= false;
	protected bool _dead				= false;
	protected float deadTime			= 0.0f;
	
	private int projectileLayerMask;
	private CapsuleCollider capsule;

	/// <summary>
	/// Looks up RaceLogic on the scene object named "Race". It takes the owner's race spline when
	/// an owner already exists; otherwise Update fills the spline in later from ownerCarSim. It
	/// also records the starting capsule height as the floor for UpdateCapsuleColliderSize.
	/// </summary>
	protected override void Awake() 
	{		
        //find our race script 
		GameObject raceNode = GameObject.Find("Race");		
		DebugAssert.Assert(raceNode, "race node could not be found");	
	    raceScript = raceNode.GetComponent<RaceLogic>();
		DebugAssert.Assert(raceScript, "race script could not be found on the race node");
         
        // we need to get our current spline
        // since we are fake we don't have an owner character, so the race script will have to give us a spline
		if (owner)
		{
            DebugAssert.Assert(owner.GetComponent<CarSim>(), "how is a non carsim firing a powerup?!");
            ownerCarSim = owner.GetComponent<CarSim>();
			splineToFollow = ownerCarSim.Racer.raceSpline;
		}
        splineIterator = new PowerupProjectileSplineInterpolator();


		// Get this projectile's capsule size so we can grow it later
		capsule = (CapsuleCollider)gameObject.GetComponent(typeof(CapsuleCollider));
		if(capsule != null)
		{
			minCapsuleHeight = capsule.height;
		}

        base.Awake();      
	}


    /// <summary>
    /// Builds an inverted layer mask so ground raycasts ignore vehicles, other projectiles, pickups
    /// and portal objects, and hit only the remaining scenery.
    /// </summary>
    void Start()
    {
		projectileLayerMask = 1 << LayerMask.NameToLayer("Vehicle");
		projectileLayerMask |= 1 << (LayerMask.NameToLayer("Projectile") & 31);
		projectileLayerMask |= 1 << (LayerMask.NameToLayer("OnlyCollideWithGround") & 31);
        projectileLayerMask |= 1 << (LayerMask.NameToLayer("OnlyCollideWithVehicle") & 31);
        projectileLayerMask |= 1 << (LayerMask.NameToLayer("SeekingProjectile") & 31);
		projectileLayerMask |= 1 << (LayerMask.NameToLayer("Pickup-Racebooster") & 31);
		projectileLayerMask |= 1 << (LayerMask.NameToLayer("PortalProjectile") & 31);
		projectileLayerMask = ~projectileLayerMask;
	}

	/// <summary>
	/// Called after a portal jump. It switches to the new spline if one is given; a null argument
	/// keeps the current spline. It then snaps the iterator to the point at the given distance and
	/// starts the portal timer, so the 85-unit seek cutoff is skipped for the next 0.1 seconds.
	/// </summary>
	public void UpdateSplineandTPosition(Spline followSpline, float lenghtDownSpline)
	{
		if (followSpline)
		{
			splineToFollow = followSpline;
		}
		splineIterator.spline = splineToFollow;
		splineIterator.SnapToClosestPosition(
			splineToFollow.GetPositionOnSpline(lenghtDownSpline));
        justPortaled = true;
        justPortaledTimer = 0f;
	}
    /// <summary>
    /// Only for launched projectiles that are flying freely, neither hooked nor seeking. It casts 7
    /// units down from 4 units above and rests the projectile 1 unit above the ground. With no hit,
    /// it sinks 1 unit per physics step.
    /// </summary>
    protected void FixedUpdate()
    {
        if (projectileDuration != -1 && !hookedOnSpline && !seeking)
        {
            Vector3 correctedVectorPosition = gameObject.transform.position;
            RaycastHit hit;
            if (Physics.Raycast(gameObject.transform.position + Vector3.up * 4f, -Vector3.up, out hit, 7f, projectileLayerMask))
            {

                correctedVectorPosition.y = hit.point.y + PROJECTILE_GROUND_OFFSET;
            }
            else
            {
                correctedVectorPosition.y -= 1;
            }

            rigidbody.MovePosition(correctedVectorPosition);

			// Rebuilds the facing from the projectile's right axis crossed with the ground normal,
			// so the nose follows slopes. A zero cross product would make LookRotation degenerate,
			// hence the check.
			Vector3 crossed = Vector3.Cross(gameObject.transform.right, hit.normal);
			if (crossed != Vector3.zero)
			{
				rigidbody.MoveRotation(Quaternion.LookRotation(crossed));
			}
        }
    }

	/// <summary>
	/// Drives the projectile each frame. It waits for an owner and for Launch, ages the portal
	/// timer, and falls back to the owner's spline if none is set. For level above 0 or
	/// forceHoming, it either steers at the target or rides the spline and looks for a target. It
	/// then adds to timeAlive and, on the local copy only, destroys the projectile on timeout or
	/// once dead.
	/// </summary>
	protected virtual void Update() 
	{
        if (!owner)
        {
            return;
        }
		if (ownerCarSim == null)
		{
            ownerCarSim = owner.GetComponent<CarSim>();
		}

        if (projectileDuration == -1)
        {
            return;
        }

        // portaling
        if (justPortaled)
        {
            justPortaledTimer += Time.deltaTime;
            if (justPortaledTimer > .1f)
            {
                justPortaled = false;
                justPortaledTimer = 0f;
            }
        }

        if (!splineToFollow)
		{
			DebugAssert.Assert(ownerCarSim.Racer.raceSpline, "we don't have a spline set on the racer!!!!");
			splineToFollow = ownerCarSim.Racer.raceSpline;
		}
		else if (level > 0 || forceHoming)
		{
			if (!overrideSeeking)
			{
                //if were seeking; take over everything and steer into our target
				if (seeking)
				{
					if (target == null)
					{
						Debug.LogWarning("we lost our target, auto-destruct!");
						SyncedDestroy();
						return;
					}
					// Beyond 85 units (seekDistance 35 plus 50) the chase is abandoned and the
					// projectile destroyed. Right after a portal the distance can jump, so that
					// case is exempt.
					float curDist = Vector3.Distance(target.transform.position, gameObject.transform.position);
					if (curDist > seekDistance + 50 && !justPortaled)
					{
						SyncedDestroy();
						return;
					}
                    Vector3 dirToTarget			= (target.transform.position + ProjectileSeekOffset) - gameObject.transform.position;
					
					dirToTarget.Normalize();
					// The force is the gap between the desired velocity and the current one, so
					// the projectile corrects toward the target at projectileVelocity instead of
					// accelerating without limit. A body at rest is given the velocity directly.
					Vector3 velocityTowardsTarget = dirToTarget * projectileVelocity;
					if (rigidbody.velocity == Vector3.zero)
					{
						rigidbody.velocity = velocityTowardsTarget;
					}
					else
					{
						rigidbody.AddForce(velocityTowardsTarget - rigidbody.velocity);
					}
					
					gameObject.transform.LookAt(target.transform.position);
					
					float seekDist = Vector3.Distance(target.transform.position, gameObject.transform.position);
					// Within 8 units it moves onto the plain Projectile layer and teleports to 1
					// unit above the target's origin. This forces contact instead of risking an
					// orbit around the target.
					if (seekDist < 8)
					{
						OOB.SetObjectLayerToType(gameObject, "Projectile");
						Vector3 movePos = target.transform.position;
						movePos.y = movePos.y + 1f;
						rigidbody.MovePosition(movePos);
					}			
				}
                else//setup our projectile to follow the spline
                {
                    //if were hooked on, update our position
                    if (!hookedOnSpline)
                    {
                        // Hooking on: the iterator snaps to the nearest spline point, and the hook
                        // only succeeds within 30 units. The horizontal gap to the ground point
                        // under that spot is rotated into the spline's local frame. For example, 4
                        // units to the right of a spline heading +Z stores offset (4,0,0), which
                        // then stays to the right of the spline as it bends. The rigidbody turns
                        // kinematic so the transform can be set directly.
                        Vector3 position = gameObject.transform.position;
                        splineIterator.spline = splineToFollow;
                        splineIterator.SnapToClosestPosition(position);

                        splineIterator.projectile = this;
                        distanceDownSpline = splineToFollow.GetClosestPoint(position, 5);
                        Vector3 heightAdjustedPoint = splineIterator.position;

                        if (Vector3.Distance(heightAdjustedPoint, position) < maxHookOnDistance)
                        {
                            RaycastHit hit;
                            if (Physics.Raycast(heightAdjustedPoint + Vector3.up * 6f, -Vector3.up, out hit, 12.0f))
                            {
                                heightAdjustedPoint = hit.point;
                            }

                            Vector3 penetration = position - heightAdjustedPoint;
                            penetration.y = 0;
                            offset = penetration;
                            Quaternion orientation = splineToFollow.GetOrientationOnSpline(distanceDownSpline);
                            Quaternion invertedOrientation = Quaternion.Inverse(orientation);
                            offset = invertedOrientation * offset;
                            hookedOnSpline = true;
                            rigidbody.isKinematic = true;
                        }
                    }
                    else // were hooked on we need to move our projectile  down the spline
                    {
                        // Here distanceDownSpline holds only this frame's step, for example 95 *
                        // 0.02 = 1.9 units, which the iterator adds to its own position.
                        distanceDownSpline = Time.deltaTime * projectileVelocity;
                        //update our projectile
                        splineIterator.MoveInterpolatorByDistance(distanceDownSpline);
                    }
                    if (hookedOnSpline)
                    {
                        Vector3 projectilePosition = splineIterator.position;
                        RaycastHit hit;
                        // Grounds the spline point before adding the rotated offset, so the
                        // projectile follows the surface rather than the raw curve height.
                        if (Physics.Raycast(projectilePosition + Vector3.up * 6f, -gameObject.transform.up, out hit, 12.0f, projectileLayerMask))
                        {
                            projectilePosition = hit.point;
                        }
                        Quaternion orientation = splineIterator.orientation;

                        // Prevent projectiles from phasing through walls now that they have 
                        // slightly heightened offsets
                        if (splineToFollow.GetScaleOnSpline(splineIterator.T).x < Mathf.Abs(offset.x))
                        {
                            Vector3 newOffset = offset;
                            if (newOffset.x < 0.0f)
                            {
                                newOffset.x += offsetLerp;
                            }
                            else
                            {
                                newOffset.x -= offsetLerp;
                            }
                            offset = newOffset;
                        }

                        
                        Vector3 newPosition = projectilePosition + orientation * offset;

						// Handle downhill ramp correction
						RaycastHit rampCorrectionHit;
						// Second ground check at the final, offset position. It places the
						// projectile 1 unit above any hit within 7 units, or drops it 1 unit per
						// frame on downhill sections where nothing is hit.
						if (Physics.Raycast(newPosition + (Vector3.up * 4.0f), 
							-Vector3.up, 
							out rampCorrectionHit, 
							7f, // Basic correction from min to max height
							projectileLayerMask))
						{
							newPosition.y = rampCorrectionHit.point.y + PROJECTILE_GROUND_OFFSET;
						}
						else
						{
							newPosition.y -= 1;
						}					

                        gameObject.transform.position = newPosition;
                        gameObject.transform.rotation = orientation;
                    }

                    // check if our target is within range to switch to seek mode
                    if (!isRemote)
                    {
                        // Only the local copy picks targets. Level 2 or a preset target only
                        // checks whether that vehicle is near, then broadcasts the seeking flag.
                        // Otherwise the closest vehicle within seekDistance becomes the target,
                        // sent by network view ID so remote copies chase the same object.
                        if (level == 2 || target)
                        {
                            if (raceScript.FindIfTargetVehicleIsClose(gameObject, target, seekDistance))
                            {
                                seeking = true;
                                rigidbody.isKinematic = false;
                                SyncEnableSeeking();
                            }
                        }
                        else
                        {
                            target = raceScript.FindClosestVehicle(owner, gameObject, seekDistance);
                            
                            if (target)
                            {
                                seeking = true;
                                rigidbody.isKinematic = false;
                                if (target.networkView)
                                {
                                    SyncTarget(target.networkView.viewID, true);
                                }
                            }
                        }
                    }
                }
			}
		}	
		timeAlive = timeAlive + Time.deltaTime;
		
        if (!isRemote)
        {
            if (((projectileDuration != -1) && (timeAlive > projectileDuration)) || dead == true)
            {
                SyncedDestroy(); 
            }
         }

    }

    // sets up a projectile to be fake in a very un-animation friendly way
    public virtual void YouAreFake()
    {
        // Strips physics from a display-only copy. Clearing capsule makes
        // UpdateCapsuleColliderSize do nothing afterward.
        Destroy(rigidbody);
        Destroy(collider);
        capsule = null;
    }

    /// <summary>
    /// Stretches the capsule to 1.5 times the distance covered this frame, so fast projectiles do
    /// not skip past thin colliders. For example, 95 * 0.02 * 1.5 = 2.85, never below the starting
    /// height.
    /// </summary>
    protected void UpdateCapsuleColliderSize()
	{
		if(capsule != null)
		{
			capsule.height = gameObject.rigidbody.velocity.magnitude * Time.deltaTime * 1.5f;
			if(capsule.height <= minCapsuleHeight)
			{
				capsule.height = minCapsuleHeight;
			}
		}		
	}

  
    /// <summary>
    /// Sends no state. On receive, it returns early for unassigned views, non-homing projectiles,
    /// and projectiles whose owner car is local.
    /// </summary>
    void OnSerializeNetworkView( BitStream stream, NetworkMessageInfo info )
    {



        if (networkView.viewID == NetworkViewID.unassigned)
        {
            return;
        }

        if (level == 0 && !forceHoming)
        {
            return;
        }

        if (stream.isWriting)
        {
        }
        else
        {
            if (owner != null && ownerCarSim != null)
            {
                if (!ownerCarSim.IsRemote())
                {
                    HostMigration.PrintDebug("Projectile ignoring incoming data for locally owned object, type = " + name + " view = " + networkView.viewID, Logger_Message.eRemoteLog.NO);
                    return;
                }
            }

        }

	}

	/// <summary>
	/// A missing owner is only logged; the call continues. Setting projectileDuration here is what
	/// activates Update and FixedUpdate. Homing projectiles except portals go on the
	/// SeekingProjectile layer.
	/// </summary>
	public void Launch(GameObject projectileOwner, float speed, float duration, int powerupLevel, bool playLaunchSound, bool debugFire)
	{
		if (projectileOwner == null)
		{
			Debug.LogError("Launch projectile with no owner? " + OOB.GetNetworkViewDesc(gameObject));
		}

		if ((powerupLevel > 0) || forceHoming)
		{
            //portals are initalized with this call, and always seek, so this would end up setting their layer to the wrong thing since it's too early
            if ((this as PowerupPortal) == null)
            {
                OOB.SetObjectLayerToType(gameObject, "SeekingProjectile");
            }
		}

		projectileVelocity = speed;              
		rigidbody.velocity = transform.forward * projectileVelocity;
		owner = projectileOwner;
		level = powerupLevel;
		projectileDuration = duration;

        if (launchSound && playLaunchSound)
        {
            launchSound.Play(true);
        }

        if (inflightLoopSound)
        {
            inflightLoopSound.Play(true);
        }
	}

    [RPC]
    protected void SyncTarget(NetworkViewID targetViewID, bool seeking)
    {
        if (ShouldSync() && isRemote == false)
        {
            networkView.RPC("SyncTarget", RPCMode.Others, targetViewID, seeking);
        }
        else
        {
            NetworkView targetView = NetworkView.Find(targetViewID);
            if (targetView)
            {
                target = targetView.gameObject;
                this.seeking = seeking;
            }
        }
    }

    [RPC]
    protected void SyncEnableSeeking()
    {
        if (ShouldSync() && isRemote == false)
        {
            networkView.RPC("SyncEnableSeeking", RPCMode.Others);
        }
        else
        {
            seeking = true;
        }
    }

    /// <summary>
    /// Broadcasts first, then always explodes locally, so the sender is not left waiting for its
    /// own RPC.
    /// </summary>
    protected void SyncedExplodeAt(Vector3 location)
    {
        if (ShouldSync() && isRemote == false)
        {
            networkView.RPC("ExplodeAt", RPCMode.Others, location, 0f);
        }

        ExplodeAt(location);
    }

    /// <summary>
    /// Prefers sending the object's view ID, so each client explodes at its own copy's position.
    /// Objects without a valid view fall back to the sender's world position.
    /// </summary>
    protected void SyncedExplodeOnObject(GameObject hitObject, float dustRingRadius = 0)
    {
        if (ShouldSync() && isRemote == false)
        {
            if (hitObject.networkView != null && hitObject.networkView.viewID != NetworkViewID.unassigned)
            {
                networkView.RPC("ExplodeOnNetworkObject", RPCMode.Others, hitObject.networkView.viewID, dustRingRadius);
            }
            else
            {
                // we don't have the target, just send the location
                Debug.LogError("[projectile_error] SyncedExplodeOnObject: Given object does not have a valid networkView, exploding at the object's position instead.");
                networkView.RPC("ExplodeAt", RPCMode.Others, hitObject.transform.position, dustRingRadius);
            }
        }

        ExplodeAt(hitObject.transform.position, dustRingRadius);
    }

	[RPC]
    protected void ExplodeAt(Vector3 location, float dustRingRadius = 0)
    {
        if (owner == null)
        {
            // If the projectile somehow becomes un-owned, still destroy it
            SyncedDestroy();
            return;
        }

        int upgradeLevel = GetDamageUpgradeLevel();
        
        CreateExplosionFx(location, upgradeLevel, dustRingRadius);             

		foreach (ParticleRenderer renderer in gameObject.GetComponentsInChildren<ParticleRenderer>())
		{
			renderer.renderer.enabled = false;
		}
		foreach (TrailRenderer trailRenderer in gameObject.GetComponentsInChildren<TrailRenderer>())
		{
			trailRenderer.renderer.enabled = false;
		}
		if (inflightLoopSound)
		{
			inflightLoopSound.Stop();
		}

        dead = true;
        deadTime = Time.time;
        gameObject.transform.parent = null;
        gameObject.transform.position = deadPosition;            
        gameObject.collider.enabled = false;
        seeking = false;

        OnExplode();
	}

    [RPC]
    protected void ExplodeOnNetworkObject(NetworkViewID objectNetworkViewID, float dustRingRadius)
    {
        NetworkView networkView = NetworkView.Find(objectNetworkViewID);
        if (networkView == null)
        {
            Debug.LogError("[projectile_error] ExplodeOnNetworkObject: No NetworkView found for " + objectNetworkViewID);
        }
        else if (networkView.gameObject == null)
        {
            Debug.LogError("[projectile_error] ExplodeOnNetworkObject: NetworkView for " + objectNetworkViewID + " has no gameObject!");
        }
        else if (networkView.gameObject.transform == null)
        {
            Debug.LogError("[projectile_error] ExplodeOnNetworkObject: GameObject for " + objectNetworkViewID + " has no transform!");
        }
        else
        {
            ExplodeAt(networkView.gameObject.transform.position, dustRingRadius);
        }
    }

    protected virtual void OnExplode()
    {
    }

    protected virtual int GetDamageUpgradeLevel()
    {
        // Default damage level. Projectiles should override this function
        return 0;
    }

	/// <summary>
	/// The explosion uses the damage upgrade level. The dust ring is added only for a positive
	/// radius and pushes objects within that radius through ParticleAOEPush.
	/// </summary>
	protected void CreateExplosionFx(Vector3 location, int level = 0, float dustRingRadius = 0.0f)
	{
		ExplosionFxManager instance = ExplosionFxManager.GetInstance();
		if (instance)
		{
			instance.CreateExplosion(location, level);
		}

        // DUST
        if (dustRingRadius > 0.0f)
        {
            FxManager fxmanager = FxManager.GetInstance();
            if (fxmanager != null)
            {
                GameObject dustNode = fxmanager.RequestFx(fxmanager.m_timeBombAOE, location);
                if (dustNode != null)
                {
                    ParticleAOEPush pfx = dustNode.AddComponent<ParticleAOEPush>();
                    if (pfx != null)
                    {
                        pfx.SetBlastRadius(dustRingRadius);
                    }
                }
            }
        }
	}

    protected override void OnRaceCleanup()
    {
        SyncedDestroy(); 
    }
};
