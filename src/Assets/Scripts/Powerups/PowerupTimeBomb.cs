/*
 * Flies as a projectile until its trigger meets something. A car whose dissipator blocks time
 * bombs makes it explode on that car. Any other car gets it attached to a bone, synced by RPC. A
 * collider that is not a car makes it damage the cars in range and explode on the spot. Once
 * attached, Update runs the fuse, switches to frantic flashing for the last second, and calls
 * explodeTimeBomb when the fuse ends or the target is gone. Fuse length, blast radius and force
 * come from the owner's weapon upgrades, and only the local, non-remote copy applies damage.
 */
using UnityEngine;

/*
 The time bomb: thrown forward like a projectile, it sticks to the first car it hits and blows up when its fuse runs out
 (or when the car is hit by another weapon), pushing away every car in its blast radius.
 Hitting anything else, it blows up at once.
 */
public class PowerupTimeBomb : PowerupProjectile
{
	private const float EXPLOSIVE_FORCE = 20000.0f;
	private const float EXPLOSIVE_FORCE_PER_LEVEL = 5000.0f;
	private const float EXPLOSIVE_UPWARDS_MODIFIER = 1.5f;
	private const float FRANTIC_FLASHING_TIME = 1.0f;

	/// <summary>
	/// The owner's short-fuse and blast-radius levels index these arrays, so those levels must be 0
	/// to 2; level 0 gives a 4 second fuse and a radius of 8.
	/// </summary>
	private static float[] FUSE_TIME = new float[] { 4.0f, 3.0f, 2.0f };
	private static float[] BLAST_RADIUS = new float[] { 8.0f, 10.0f, 12.0f };

	// false for a bomb stuck on a car by a dropped bomb: it is reported as a drop hit
	public bool showMsg = true;

	private bool _stuckOnTarget = false;
	public bool stuckOnTarget
	{
		get
		{
			return _stuckOnTarget;
		}
	}

	private GameObject stuckTarget;
	private float fuseTimer;
	private float fuseTime;
	private bool exploded = false;
	private GameObject flashingFx;
	private bool franticFlashing = false;

	public override PowerUpType GetPowerUpType()
	{
		return PowerUpType.OOB_POWERUPTYPE_TIMEBOMB;
	}

	/// <summary>
	/// Starts from DEFAULT_VELOCITY and adds the speed bonus for upgrade level 1 or 2, while any
	/// other level keeps the default; a car config with Upgrade_special_HomingBombs forces homing
	/// before the base Launch runs with DEFAULT_DURATION.
	/// </summary>
	public void Launch(GameObject bombOwner, int powerupLevel, bool playLaunchSound, bool debugFire)
	{
		float speed = DEFAULT_VELOCITY;

		CarSim ownerSim = bombOwner ? bombOwner.GetComponent<CarSim>() : null;
		if (ownerSim && ownerSim.Racer)
		{
			switch (ownerSim.Racer.playerGameData.weaponUpgrades.GetTimebombSpeedLevel())
			{
				case 2: speed += UPGRADE_VELOCITY_LVL2; break;
				case 1: speed += UPGRADE_VELOCITY_LVL1; break;
			}

			if (ownerSim.Racer.VehicleInstance && ownerSim.Racer.VehicleInstance.GetCarConfig().Upgrade_special_HomingBombs)
			{
				forceHoming = true;
			}
		}

		Launch(bombOwner, speed, DEFAULT_DURATION, powerupLevel, playLaunchSound, debugFire);
	}

	protected override int GetDamageUpgradeLevel()
	{
		WeaponUpgradeFlags upgrades = GetOwnerUpgrades();
		return upgrades != null ? upgrades.GetTimebombDamageLevel() : 0;
	}

	/// <summary>
	/// Returns null when there is no owner, the owner has no CarSim, or the CarSim has no Racer;
	/// callers then use level 0.
	/// </summary>
	private WeaponUpgradeFlags GetOwnerUpgrades()
	{
		if (owner && owner.GetComponent<CarSim>() && owner.GetComponent<CarSim>().Racer)
		{
			return owner.GetComponent<CarSim>().Racer.playerGameData.weaponUpgrades;
		}
		return null;
	}

	/// <summary>
	/// Example: radius level 1 gives 10, and a car with Upgrade_special_BigBombs multiplies that by
	/// 1.5 to 15.
	/// </summary>
	private float GetBlastRadius()
	{
		WeaponUpgradeFlags upgrades = GetOwnerUpgrades();
		float radius = BLAST_RADIUS[upgrades != null ? upgrades.GetTimebombBlastRadiusLevel() : 0];
		if (owner && owner.GetComponent<CarSim>() && owner.GetComponent<CarSim>().Racer.VehicleInstance
			&& owner.GetComponent<CarSim>().Racer.VehicleInstance.GetCarConfig().Upgrade_special_BigBombs)
		{
			radius *= 1.5f;
		}
		return radius;
	}

	private float GetFuseTime()
	{
		WeaponUpgradeFlags upgrades = GetOwnerUpgrades();
		return FUSE_TIME[upgrades != null ? upgrades.GetTimebombShortFuseLevel() : 0];
	}

	protected override void Update()
	{
		base.Update();

		if (_stuckOnTarget && !exploded)
		{
			fuseTimer += Time.deltaTime;

			// With a 4 second fuse the frantic flashing starts once fuseTimer passes 3, and the
			// flag makes the effect swap only once.
			if (!franticFlashing && fuseTimer > fuseTime - FRANTIC_FLASHING_TIME)
			{
				franticFlashing = true;
				FxManager fxManager = FxManager.GetInstance();
				if (fxManager != null)
				{
					SetFlashingFx(fxManager.m_timeBombFlashingFrantic);
				}
			}

			// A destroyed target compares equal to null, so the bomb explodes early instead of
			// riding a missing car.
			if (fuseTimer > fuseTime || (stuckTarget == null))
			{
				explodeTimeBomb();
			}
		}

		// explodeTimeBomb only sets the flag and applies the blast, so the object is destroyed
		// here: on the same frame when the fuse ran out, or on the next Update when the call came
		// from elsewhere.
		if (exploded)
		{
			Destroy(gameObject);
		}
	}

	void OnTriggerEnter(Collider other)
	{
		// AttachToTargetObject sets projectileDuration to -1; together with _stuckOnTarget this
		// keeps an attached bomb from handling any more triggers.
		if (isRemote || dead || _stuckOnTarget || exploded || owner == null || projectileDuration == -1)
		{
			return;
		}
		if (other.gameObject == owner || other.transform.IsChildOf(owner.transform))
		{
			return;
		}

		CarSim hitCarSim = other.gameObject.GetComponent<CarSim>();
		// A hit on a child collider of a car is resolved through its parent's CarSim; only one
		// level up is checked.
		if (hitCarSim == null && other.transform.parent)
		{
			hitCarSim = other.transform.parent.gameObject.GetComponent<CarSim>();
		}

		if (hitCarSim)
		{
			if (hitCarSim.CheckIfDissipatorIsOn(PowerUpType.OOB_POWERUPTYPE_TIMEBOMB))
			{
				SyncedExplodeOnObject(hitCarSim.gameObject);
			}
			else
			{
				SyncedAttachToTarget(hitCarSim.gameObject);
			}
		}
		else
		{
			// No victim is passed, so only cars within the radius are pushed, and the owner is not
			// among them.
			Vector3 location = gameObject.transform.position;
			DamageCarsInBlast(location, null);
			SyncedExplodeAt(location);
		}
	}

	/// <summary>
	/// The local copy first sends the attach RPC to the others, but only when the target has a
	/// NetworkView. It then attaches on this machine.
	/// </summary>
	public void SyncedAttachToTarget(GameObject target)
	{
		if (ShouldSync() && isRemote == false && target.networkView != null)
		{
			networkView.RPC("AttachToTarget", RPCMode.Others, target.networkView.viewID);
		}
		AttachToTargetObject(target);
	}

	[RPC]
	protected void AttachToTarget(NetworkViewID targetViewID)
	{
		// If the target's view is not found on this machine, the RPC does nothing and this copy
		// keeps flying.
		NetworkView targetView = NetworkView.Find(targetViewID);
		if (targetView)
		{
			AttachToTargetObject(targetView.gameObject);
		}
	}

	private void AttachToTargetObject(GameObject target)
	{
		// Falls back to the target's own transform when the car has no Attach_TimeBomb bone.
		Transform attachBone = OOB.FindBone(target.transform, "Attach_TimeBomb");
		if (attachBone == null)
		{
			attachBone = target.transform;
		}

		// stop flying: the bomb rides on the car now
		projectileDuration = -1;
		seeking = false;
		// Zero velocity and a kinematic body keep physics from moving the bomb off its new parent,
		// and the disabled collider stops further triggers.
		if (gameObject.rigidbody)
		{
			gameObject.rigidbody.velocity = Vector3.zero;
			gameObject.rigidbody.isKinematic = true;
		}
		if (gameObject.collider)
		{
			gameObject.collider.enabled = false;
		}

		gameObject.transform.parent = attachBone;
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localRotation = Quaternion.identity;

		// The fuse restarts at each attach, and its length is read from the owner's upgrades at
		// that moment.
		stuckTarget = target;
		_stuckOnTarget = true;
		fuseTimer = 0.0f;
		fuseTime = GetFuseTime();

		FxManager fxManager = FxManager.GetInstance();
		if (fxManager != null)
		{
			SetFlashingFx(fxManager.m_timeBombFlashing);
		}
	}

	/// <summary>
	/// Replaces any current flashing effect with a new persistent one, parented at the bomb's
	/// origin, so the frantic effect takes over from the normal one.
	/// </summary>
	private void SetFlashingFx(GameObject fxResource)
	{
		FxManager fxManager = FxManager.GetInstance();
		if (flashingFx != null)
		{
			fxManager.DestroyPersistentFx(ref flashingFx);
		}
		flashingFx = fxManager.RequestPersistentFx(fxResource);
		if (flashingFx != null)
		{
			flashingFx.transform.parent = gameObject.transform;
			flashingFx.transform.localPosition = Vector3.zero;
		}
	}

	// the fuse ran out, or the car it sticks to was hit
	public void explodeTimeBomb()
	{
		// The flag makes the blast happen once, even if both the fuse and an outside hit call
		// this.
		if (exploded)
		{
			return;
		}
		exploded = true;

		Vector3 location = gameObject.transform.position;
		// The stuck car is passed as victim, so it is hit even when it lies outside the measured
		// radius; only its dissipator still protects it.
		DamageCarsInBlast(location, stuckTarget);

		if (owner != null)
		{
			ExplodeAt(location, GetBlastRadius());
		}
	}

	// the local bomb pushes away every car in its blast radius
	private void DamageCarsInBlast(Vector3 location, GameObject victim)
	{
		if (isRemote || owner == null)
		{
			return;
		}

		CarSim ownerSim = owner.GetComponent<CarSim>();
		RacerManager racerManager = RacerManager.GetInstance();
		if (ownerSim == null || racerManager == null)
		{
			return;
		}

		float radius = GetBlastRadius();
		// Example: damage level 2 gives 20000 + 2 × 5000 = 30000.
		float force = EXPLOSIVE_FORCE + GetDamageUpgradeLevel() * EXPLOSIVE_FORCE_PER_LEVEL;
		bool isDrop = !showMsg;

		foreach (Racer racer in racerManager.racers)
		{
			if (racer == null || racer.VehicleInstance == null || racer.VehicleInstance.Vehicle == null)
			{
				continue;
			}

			GameObject vehicle = racer.VehicleInstance.Vehicle;
			CarSim hitCarSim = vehicle.GetComponent<CarSim>();
			if (hitCarSim == null)
			{
				continue;
			}
			// This test skips the owner and any car farther away than the radius, but never the
			// victim.
			if (vehicle != victim && (hitCarSim == ownerSim || Vector3.Distance(vehicle.transform.position, location) > radius))
			{
				continue;
			}
			if (hitCarSim.CheckIfDissipatorIsOn(PowerUpType.OOB_POWERUPTYPE_TIMEBOMB))
			{
				continue;
			}

			hitCarSim.AddSyncedExplosionTimeBomb(force, radius, EXPLOSIVE_UPWARDS_MODIFIER,
				ownerSim.Racer.Name, racer.Name, (int)PowerUpType.OOB_POWERUPTYPE_TIMEBOMB, isDrop, GetNetworkViewID());
			UpdatePowerUpHit(hitCarSim, PowerUpType.OOB_POWERUPTYPE_TIMEBOMB, isDrop);
		}
	}

	void OnDestroy()
	{
		// Releases the flashing effect so it does not outlive the bomb.
		FxManager fxManager = FxManager.GetInstance();
		if (fxManager != null && flashingFx != null)
		{
			fxManager.DestroyPersistentFx(ref flashingFx);
		}
	}
}
