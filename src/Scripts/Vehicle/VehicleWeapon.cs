/*
 * Chooses targets from RaceLogic's racer list and hands them to projectiles and portals. SetupRace
 * must run first: until it sets the RaceLogic, both target searches find nobody, and
 * FireLevelThreeTimeBomb also calls the CarSim it caches there. Rockets are spawned by CarSim and
 * then picked back out of the scene as our untargeted projectile to receive their target. Time
 * bombs are instantiated, owned, launched and targeted here. The two launcher bones alternate by
 * target index.
 */
using UnityEngine;
using System.Collections.Generic;

/*
 The weapons' third level on the vehicle: rockets and time bombs fired at the cars ahead, each with its own target,
 and the warp ball sent to a chosen car (level 2: the closest car ahead, level 3: the race leader).
 */
public class VehicleWeapon : MonoBehaviour
{
	/// <summary>
	/// At most two targets are kept, one per launcher bone, so target index 0 and 1 map to
	/// different sides.
	/// </summary>
	private const int MAX_LEVEL_THREE_TARGETS = 2;
	private static string[] launcherBones = new string[] { "L_Weapon02", "R_Weapon02" };
	private static string timeBombLevelThreePrefabName = "powerup/PowerupTimeBomb/PowerupTimeBomb_lvl3";

	private RaceLogic m_raceLogic;
	private CarSim m_carSim;

	public void SetupRace(RaceLogic raceLogic)
	{
		m_raceLogic = raceLogic;
		m_carSim = gameObject.GetComponent<CarSim>();
	}

	// the other cars in front of this one, closest first
	private List<GameObject> FindTargetsAhead()
	{
		List<GameObject> targets = new List<GameObject>();
		if (m_raceLogic == null)
		{
			return targets;
		}

		for (int i = 0; i < m_raceLogic.numRacers; i++)
		{
			GameObject vehicle = m_raceLogic.racerListData[i].propVehicle;
			if (vehicle == null || vehicle == gameObject || m_raceLogic.racerListData[i].finished)
			{
				continue;
			}
			// Ahead means a positive dot product with our unit forward: a car 10 units straight
			// ahead gives 10, one exactly alongside gives 0 and is left out.
			if (Vector3.Dot(transform.forward, vehicle.transform.position - transform.position) > 0.0f)
			{
				targets.Add(vehicle);
			}
		}
		// Sorted by straight-line distance, not race position; cars ahead at 30, 12 and 50 units
		// keep only those at 12 and 30.
		targets.Sort(delegate(GameObject a, GameObject b)
		{
			return Vector3.Distance(transform.position, a.transform.position).CompareTo(Vector3.Distance(transform.position, b.transform.position));
		});
		if (targets.Count > MAX_LEVEL_THREE_TARGETS)
		{
			targets.RemoveRange(MAX_LEVEL_THREE_TARGETS, targets.Count - MAX_LEVEL_THREE_TARGETS);
		}
		return targets;
	}

	private GameObject FindRaceLeader()
	{
		if (m_raceLogic == null)
		{
			return null;
		}
		GameObject leader = null;
		// Lowest position number wins. Our own car is skipped, so when we lead, the best-placed
		// other car is chosen; null when no other unfinished car exists.
		int bestPosition = int.MaxValue;
		for (int i = 0; i < m_raceLogic.numRacers; i++)
		{
			GameObject vehicle = m_raceLogic.racerListData[i].propVehicle;
			if (vehicle == null || vehicle == gameObject || m_raceLogic.racerListData[i].finished)
			{
				continue;
			}
			if (m_raceLogic.racerListData[i].position < bestPosition)
			{
				bestPosition = m_raceLogic.racerListData[i].position;
				leader = vehicle;
			}
		}
		return leader;
	}

	// a just launched projectile of ours that has no target yet
	private static T FindUntargetedProjectile<T>(GameObject owner) where T : PowerupProjectile
	{
		// Takes the first live projectile owned by us with no target yet, in FindObjectsOfType's
		// order. Giving each rocket a target right after its launch keeps it from being picked
		// again on the next pass of the loop.
		foreach (T projectile in FindObjectsOfType(typeof(T)))
		{
			if (projectile.owner == owner && projectile.target == null && !projectile.dead)
			{
				return projectile;
			}
		}
		return null;
	}

	public void FireLevelThreeRockets()
	{
		List<GameObject> targets = FindTargetsAhead();
		for (int i = 0; i < targets.Count; i++)
		{
			// Target 0 fires from L_Weapon02, target 1 from R_Weapon02. If the launcher bone is
			// missing, a null attach point is passed to setUpRocket as it is.
			Transform attachPoint = OOB.FindBone(transform, launcherBones[i % launcherBones.Length]);
			if (attachPoint)
			{
				attachPoint = OOB.FindBone(attachPoint, "Projectile01");
			}
			// Index 2 picks the third entry of powerupRocketPrefabNames; a target is set only when
			// setUpRocket returns true.
			if (m_carSim.setUpRocket(attachPoint, CarSim.powerupRocketPrefabNames[2], 2, NetworkViewID.unassigned))
			{
				PowerupRocket rocket = FindUntargetedProjectile<PowerupRocket>(gameObject);
				if (rocket)
				{
					rocket.target = targets[i];
				}
			}
		}
	}

	public void FireLevelThreeTimeBomb()
	{
		GameObject asset = SystemAssets.Load(timeBombLevelThreePrefabName) as GameObject;
		if (asset == null)
		{
			Debug.LogError("[projectile_error] FireLevelThreeTimeBomb: could not load " + timeBombLevelThreePrefabName);
			return;
		}

		List<GameObject> targets = FindTargetsAhead();
		for (int i = 0; i < targets.Count; i++)
		{
			Transform attachPoint = OOB.FindBone(transform, launcherBones[i % launcherBones.Length]);
			if (attachPoint)
			{
				attachPoint = OOB.FindBone(attachPoint, "Fx_Nozzle");
			}
			// Without the launcher or nozzle bone, the bomb spawns at the car's own position and
			// rotation.
			if (attachPoint == null)
			{
				attachPoint = transform;
			}

			GameObject powerup = Instantiate(asset, attachPoint.position, attachPoint.rotation) as GameObject;
			PowerupTimeBomb bomb = powerup.GetComponent<PowerupTimeBomb>();
			// A prefab without PowerupTimeBomb gives an object that is destroyed at once, and that
			// target gets no bomb.
			if (bomb == null)
			{
				Destroy(powerup);
				continue;
			}
			bomb.SetOwner(gameObject);
			// i == 0 makes the third argument true for the first bomb only.
			bomb.Launch(gameObject, 2, i == 0, false);
			bomb.target = targets[i];
			m_carSim.SetPowerUpParent(powerup);
		}

		VehicleAnimManager vehicleAnimManager = gameObject.GetComponent<VehicleAnimManager>();
		if (vehicleAnimManager)
		{
			// The second argument is true only with two targets. The animations and
			// ClearCurrentPowerUp run even when no target was found and no bomb left.
			vehicleAnimManager.PlayFireAnimation(true, targets.Count > 1);
			vehicleAnimManager.PlayRetractAnimation();
		}
		m_carSim.ClearCurrentPowerUp();
	}

	public void FireLevelTwoPortal(GameObject powerup)
	{
		List<GameObject> targets = FindTargetsAhead();
		PowerupPortal portal = powerup.GetComponent<PowerupPortal>();
		// Aims at the nearest car ahead; with none ahead, the portal's existing target is left
		// unchanged.
		if (portal && targets.Count > 0)
		{
			portal.target = targets[0];
		}
	}

	public void FireLevelThreePortal(GameObject powerup)
	{
		PowerupPortal portal = powerup.GetComponent<PowerupPortal>();
		if (portal)
		{
			// Always overwrites the target, with null when no other unfinished racer exists.
			portal.target = FindRaceLeader();
		}
	}
}
