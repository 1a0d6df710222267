/*
 * Holds the ball at the owner's "Portal_ball" bone until the charge time passes. Release then
 * shows it, enables its collider and calls the base Launch with the default speed and duration.
 * Until release, Update skips the base projectile logic. Only the owning machine tests hits: a
 * touched car starts the area slowdown and a synced explosion, while remote copies ignore
 * triggers. currentCheckpoint is seeded from the owner's race entry so that the ball starts at the
 * owner's checkpoint.
 */
using UnityEngine;

/*
 The warp gun ball: charged in the gun for a moment, then launched down the race spline; it always seeks the closest car ahead.
 The car it hits, and the cars around it, are slowed down. A ball that finds nobody tells its owner so.
 */
public class PowerupPortal : PowerupProjectile
{
	/// <summary>
	/// Indexed by upgrade level 0 to 2. GetPortalChargeTime clamps the level, but SlowCarsAround
	/// indexes SLOWDOWN and AOE_RADIUS directly.
	/// </summary>
	private static float[] CHARGE_TIME = new float[] { 1.0f, 0.8f, 0.6f };
	private static float[] SLOWDOWN = new float[] { 0.25f, 0.35f, 0.5f };
	private static float[] AOE_RADIUS = new float[] { 6.0f, 9.0f, 12.0f };

	// where the ball is in the race (kept by RaceCheckpoint)
	public int currentCheckpoint;
	public float tOfLastCheckpoint;
	public float distSinceLastCheckpointOnPrevSpline;

	private bool charging = false;
	private float launchTime;
	private bool hitSomething = false;

	public override PowerUpType GetPowerUpType()
	{
		return PowerUpType.OOB_POWERUPTYPE_PORTAL;
	}

	public static float GetPortalChargeTime(int level, CarConfig config)
	{
		// Example: level 2 gives 0.6 s, halved to 0.3 s with the fast warp special. Levels past
		// the table clamp to its last entry, and negative levels clamp to the first.
		float chargeTime = CHARGE_TIME[Mathf.Clamp(level, 0, CHARGE_TIME.Length - 1)];
		if (config != null && config.Upgrade_special_FastWarpWeapon)
		{
			chargeTime *= 0.5f;
		}
		return chargeTime;
	}

	protected override void Awake()
	{
		// Every warp ball homes, whatever the owner's upgrades.
		forceHoming = true;
		base.Awake();
	}

	public void Launch(GameObject portalOwner, int powerupLevel, bool debugFire)
	{
		owner = portalOwner;
		level = powerupLevel;

		// Stays 0 when there is no racer, so the ball releases on the next Update. The charge time
		// comes from the weapon upgrades, not from powerupLevel.
		float chargeTime = 0.0f;
		CarSim ownerSim = portalOwner ? portalOwner.GetComponent<CarSim>() : null;
		if (ownerSim && ownerSim.Racer)
		{
			chargeTime = ownerSim.Racer.playerGameData.weaponUpgrades.GetPortalChargeTime(ownerSim.Racer.VehicleInstance.GetCarConfig());
			RaceLogic race = raceScript;
			if (race != null)
			{
				// Copies the owner's checkpoint; if the owner has no entry, currentCheckpoint
				// keeps its earlier value.
				for (int i = 0; i < race.numRacers; i++)
				{
					if (race.racerListData[i].racer == ownerSim.Racer)
					{
						currentCheckpoint = race.racerListData[i].currentCheckpoint;
					}
				}
			}
		}

		// hold the ball in the gun until it is charged
		charging = true;
		launchTime = Time.time + chargeTime;
	}

	protected override void Update()
	{
		if (charging)
		{
			if (owner == null)
			{
				return;
			}

			// Looked up every frame while charging. Without the bone, the ball only follows the
			// owner's rotation.
			Transform ball = OOB.FindBone(owner.transform, "Portal_ball");
			if (ball != null)
			{
				gameObject.transform.position = ball.position;
			}
			gameObject.transform.rotation = owner.transform.rotation;

			// Time.time is scaled time, so a paused game (time scale 0) also holds the charge.
			if (Time.time >= launchTime)
			{
				charging = false;
				Release();
			}
			return;
		}

		base.Update();
	}

	private void Release()
	{
		foreach (Transform child in gameObject.transform)
		{
			if (child.renderer != null)
			{
				child.renderer.enabled = true;
			}
		}
		if (gameObject.collider)
		{
			gameObject.collider.enabled = true;
		}
		OOB.SetObjectLayerToType(gameObject, "PortalProjectile");

		Launch(owner, DEFAULT_VELOCITY, DEFAULT_DURATION, level, true, false);
		// A remote copy is stopped right after launch, so it does not move itself.
		if (isRemote && gameObject.rigidbody)
		{
			gameObject.rigidbody.velocity = Vector3.zero;
		}
	}

	void OnTriggerEnter(Collider other)
	{
		// Only the local, live, released ball with an owner tests hits.
		if (isRemote || dead || charging || owner == null || projectileDuration == -1)
		{
			return;
		}
		// Ignores the owner's own car and any collider below it.
		if (other.gameObject == owner || other.transform.IsChildOf(owner.transform))
		{
			return;
		}

		CarSim hitCarSim = other.gameObject.GetComponent<CarSim>();
		// Searches one level up, so a collider on a child of the car still finds the CarSim.
		if (hitCarSim == null && other.transform.parent)
		{
			hitCarSim = other.transform.parent.gameObject.GetComponent<CarSim>();
		}
		if (hitCarSim == null)
		{
			return;
		}

		// Set before the explosion so that OnDestroy does not report a miss. It is set even if
		// every car is protected.
		hitSomething = true;
		if (hitCarSim.Racer is RacerPlayer)
		{
			((RacerPlayer)hitCarSim.Racer).numberOfPortalPowerupsTaken++;
		}
		Vector3 location = hitCarSim.gameObject.transform.position;
		SlowCarsAround(location, hitCarSim);
		SyncedExplodeOnObject(hitCarSim.gameObject);
	}

	// slow down the car hit and the cars in the warp's area
	private void SlowCarsAround(Vector3 location, CarSim victim)
	{
		CarSim ownerSim = owner.GetComponent<CarSim>();
		WeaponUpgradeFlags upgrades = ownerSim.Racer.playerGameData.weaponUpgrades;
		float slowdown = SLOWDOWN[upgrades.GetWarpgunDragLevel()];
		float radius = AOE_RADIUS[upgrades.GetWarpgunAOELevel()];

		RacerManager racerManager = RacerManager.GetInstance();
		if (racerManager == null)
		{
			return;
		}
		foreach (Racer racer in racerManager.racers)
		{
			if (racer == null || racer.VehicleInstance == null || racer.VehicleInstance.Vehicle == null)
			{
				continue;
			}
			CarSim hitCarSim = racer.VehicleInstance.Vehicle.GetComponent<CarSim>();
			// The owner's car is never slowed, even inside the radius.
			if (hitCarSim == null || hitCarSim == ownerSim)
			{
				continue;
			}
			// The car hit is slowed at any distance; other cars only within the radius. Example:
			// AOE level 1 gives 9 units, so a car 10 units away is skipped.
			if (hitCarSim != victim && Vector3.Distance(hitCarSim.transform.position, location) > radius)
			{
				continue;
			}
			// A car whose dissipator stops warps is skipped, but the splash effect still plays.
			if (hitCarSim.CheckIfDissipatorIsOn(PowerUpType.OOB_POWERUPTYPE_PORTAL))
			{
				continue;
			}

			// Example: drag level 2 passes 0.5. Each affected car also sets off an attached time
			// bomb and counts as a hit for the owner.
			hitCarSim.AddSyncedPortalBoostSlowDown(slowdown, ownerSim.Racer.Name, racer.Name, (int)PowerUpType.OOB_POWERUPTYPE_PORTAL, false, GetNetworkViewID());
			hitCarSim.TriggerTimeBombExplosionIfAttachedSynced(hitCarSim.gameObject);
			UpdatePowerUpHit(hitCarSim, PowerUpType.OOB_POWERUPTYPE_PORTAL, false);
		}

		FxManager fxManager = FxManager.GetInstance();
		if (fxManager != null)
		{
			fxManager.RequestFx(fxManager.m_warpgunSplashFx, location);
		}
	}

	void OnDestroy()
	{
		// A ball destroyed while still charging, or a remote copy, is not reported as a miss.
		if (!hitSomething && !isRemote && owner != null && !charging)
		{
			RacerPlayer ownerPlayer = owner.GetComponent<CarSim>() ? owner.GetComponent<CarSim>().Racer as RacerPlayer : null;
			if (ownerPlayer)
			{
				ownerPlayer.PortalDidNotFindTarget();
			}
		}
	}
}
