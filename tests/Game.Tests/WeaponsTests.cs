using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Xunit;

// Pickups, weapons, effects and race recording, built as a race scene would hold them and driven by frames.
[Collection("engine")]
public class WeaponsTests
{
	public WeaponsTests()
	{
		StandInEngine.Reset();
	}

	private static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
		{
			StandInEngine.RunFrame();
		}
	}

	// A car as a race holds it: a racer with its game data driving a shipped car that its VehicleInstance loads.
	private static CarSim MakeCar(string name, Vector3 position)
	{
		if (Camera.main == null)
		{
			GameObject cameraObj = new GameObject("Main Camera"); // the scene's camera, that the car's effects and audio measure from
			cameraObj.tag = "MainCamera";
			cameraObj.AddComponent<Camera>();
			new GameObject("WeatherMan").AddComponent<WeatherMan>(); // as RaceLogic puts it in the race: the lighting the car's paint reflects
		}
		GameObject racerObj = new GameObject(name);
		racerObj.transform.position = position;
		Racer racer = racerObj.AddComponent<Racer>();
		racer.playerGameData = racerObj.AddComponent<RacerPlayerGameData>();
		racer.playerGameData.weaponUpgrades = new WeaponUpgradeFlags();
		CarConfig config = new CarConfig();
		config.VehicleType = "oob_Coupe01_resource";
		RacerManager.CreateVehInstance(racerObj, config, false).setRacer(racer);
		return racer.VehicleInstance.Vehicle.GetComponent<CarSim>();
	}

	// The race's preloads of the weapons and their launchers, run to their end.
	private static void PreloadWeapons()
	{
		for (IEnumerator e = CarSim.PreloadPowerups(); e.MoveNext(); ) { }
		for (IEnumerator e = RacePickup.PreloadAssets(); e.MoveNext(); ) { }
	}

	// J27: a pickup box gives the car a weapon by its roll table; the car's rocket hits another car and blows it up; that car's
	// molotov sets the first on fire and is gone, and the fire ends.
	[Fact]
	public void PickupGivesWeaponAndRocketHitsCar()
	{
		new GameObject("FxManager").AddComponent<FxManager>();
		new GameObject("Race");
		PreloadWeapons();
		CarSim car = MakeCar("car", Vector3.zero);
		RacePickup pickup = new GameObject("pickup").AddComponent<RacePickup>();
		pickup.loadedRoll = 70; // 61..80 is a rocket
		Frames(2);

		pickup.SendMessage("OnTriggerEnter", car.collider);
		Assert.Equal(PowerUpType.OOB_POWERUPTYPE_ROCKET, car.Racer.VehicleInstance.currentPowerUp);
		Assert.Equal("Wpn_RLauncher01L(Clone)", car.GetComponent<VehicleAnimManager>().m_leftWeaponPrefab.name);

		CarSim victim = MakeCar("victim", new Vector3(0, 0, 30));
		PowerupRocket rocket = ((GameObject)Object.Instantiate(Resources.Load("powerup/PowerupRocket/PowerupRocket_lvl1"))).GetComponent<PowerupRocket>();
		rocket.Launch(car.gameObject, 0, true, false);
		Assert.Same(car.gameObject, rocket.owner);

		rocket.SendMessage("OnTriggerEnter", victim.collider);
		Assert.True(rocket.dead);
		Assert.True(victim.justBeenHit);

		victim.SpawnFireBottle(car.transform.position, Vector3.zero, 0, NetworkViewID.unassigned);
		PowerupMolotov bottle = Object.FindObjectOfType<PowerupMolotov>();
		Collision hit = new Collision();
		hit.collider = car.collider;
		bottle.SendMessage("OnCollisionEnter", hit);
		Frames(1);
		Assert.True(car.isOnFire);
		Assert.Equal(HullFx.FxType.CHARRED, car.GetComponent<HullFx>().m_fxType);
		Assert.True(bottle == null);
		Frames(200); // past the car's 3 seconds on fire
		Assert.False(car.isOnFire);
		Assert.Equal(HullFx.FxType.MAX_FX_TYPES, car.GetComponent<HullFx>().m_fxType);
	}

	// Rule: a box hit while carrying a weapon levels it up only as far as the racer's upgrades allow.
	[Fact]
	public void PickupLevelsUpCarriedWeaponOnlyWithUpgrade()
	{
		new GameObject("FxManager").AddComponent<FxManager>();
		CarSim car = MakeCar("car", Vector3.zero);
		car.Racer.VehicleInstance.currentPowerUp = PowerUpType.OOB_POWERUPTYPE_RAILGUN;
		RacePickup first = new GameObject("pickup1").AddComponent<RacePickup>();
		RacePickup second = new GameObject("pickup2").AddComponent<RacePickup>();
		Frames(2);

		first.SendMessage("OnTriggerEnter", car.collider);
		Assert.Equal(0, car.Racer.VehicleInstance.nPowerUpLevel);

		car.Racer.playerGameData.weaponUpgrades.isRailLvl2 = true;
		second.SendMessage("OnTriggerEnter", car.collider);
		Assert.Equal(1, car.Racer.VehicleInstance.nPowerUpLevel);
		Assert.Equal(PowerUpType.OOB_POWERUPTYPE_RAILGUN, car.Racer.VehicleInstance.currentPowerUp);
	}

	// J27: a railgun and a warp gun picked up from boxes are skinned from the race's PowerupColors, then mounted on the car.
	[Fact]
	public void PickedUpRailgunAndWarpGunAreSkinnedAndMounted()
	{
		new GameObject("FxManager").AddComponent<FxManager>();
		Object.Instantiate(Resources.Load("powerup/PowerupColors")); // as RaceLogic puts it in the race
		PreloadWeapons();
		CarSim car = MakeCar("car", Vector3.zero);
		VehicleAnimManager anim = car.GetComponent<VehicleAnimManager>();
		RacePickup railgunBox = new GameObject("pickup1").AddComponent<RacePickup>();
		railgunBox.loadedRoll = 10; // 1..20 is a railgun
		RacePickup warpBox = new GameObject("pickup2").AddComponent<RacePickup>();
		warpBox.loadedRoll = 90; // 81..100 is a warp gun
		Frames(2);

		railgunBox.SendMessage("OnTriggerEnter", car.collider);
		Assert.Equal(PowerUpType.OOB_POWERUPTYPE_RAILGUN, car.Racer.VehicleInstance.currentPowerUp);
		Assert.Same(car.transform.Find("Root/L_Weapon01"), anim.m_leftWeaponPrefab.transform.parent);

		car.Racer.VehicleInstance.currentPowerUp = PowerUpType.OOB_POWERUPTYPE_NONE;
		warpBox.SendMessage("OnTriggerEnter", car.collider);
		Assert.Equal(PowerUpType.OOB_POWERUPTYPE_PORTAL, car.Racer.VehicleInstance.currentPowerUp);
		Assert.Same(car.transform.Find("Root/Top_Weapon01"), anim.m_leftWeaponPrefab.transform.parent);
	}

	// Rules: a stuck time bomb's fuse is shortened by the short fuse upgrades; a bomb attached to a car blows it up.
	[Fact]
	public void TimeBombStuckOnCarExplodesWhenFuseRunsOut()
	{
		new GameObject("FxManager").AddComponent<FxManager>();
		new GameObject("Race");
		CarSim owner = MakeCar("owner", Vector3.zero);
		CarSim victim = MakeCar("victim", new Vector3(0, 0, 20));
		owner.Racer.playerGameData.weaponUpgrades.bombfuseDecreaseLvl2 = true; // 2 second bomb

		GameObject bombObj = (GameObject)Object.Instantiate(Resources.Load("powerup/PowerupTimeBomb/PowerupTimeBomb_lvl1"));
		PowerupTimeBomb bomb = bombObj.GetComponent<PowerupTimeBomb>();
		bomb.owner = owner.gameObject;
		bomb.SyncedAttachToTarget(victim.gameObject);
		Assert.True(bomb.stuckOnTarget);
		Assert.Same(victim.transform.Find("Root/Attach_TimeBomb"), bombObj.transform.parent);

		float frameStep = StandInEngine.FrameStep;
		StandInEngine.FrameStep = 0.1f;
		try
		{
			Frames(15);
			Assert.True(bomb != null);
			Frames(10);
			Assert.True(bomb == null);
		}
		finally
		{
			StandInEngine.FrameStep = frameStep;
		}
	}

	// Rule: the scorch mark manager keeps at most its maximum of marks, dropping the oldest first.
	[Fact]
	public void ScorchMarkManagerDropsOldestMark()
	{
		ScorchMarkManager manager = new GameObject("ScorchMarkManager").AddComponent<ScorchMarkManager>();
		Frames(1);
		List<GameObject> marks = new List<GameObject>();
		for (int i = 0; i < 21; i++)
		{
			GameObject mark = new GameObject("mark" + i);
			marks.Add(mark);
			manager.AddMark(mark);
			Frames(1);
		}
		Frames(1);
		Assert.True(marks[0] == null);
		Assert.True(marks[20] != null);
	}

	// J33: a recorded race path is uploaded at the end of the race, then downloaded and read back.
	[Fact]
	public void RacePathUploadsAndDownloadsBack()
	{
		StandInSettings.HostMap = StandInSettings.ParseHostMap("files.example=127.0.0.1:" + GameServerStandIn.Start(0));
		try
		{
			RaceRecorder recorder = new GameObject("Screenshotter").AddComponent<RaceRecorder>();
			Rigidbody body = new GameObject("car").AddComponent<Rigidbody>();
			RaceRecorder.RecordDataRace recording = new RaceRecorder.RecordDataRace();
			for (int i = 0; i < 3; i++)
			{
				body.position = new Vector3(i * 10, 0, i * 5);
				RaceRecorder.RecordDataPoint point = new RaceRecorder.RecordDataPoint();
				point.Set(body, i * 0.5f);
				Assert.True(recording.Add(point));
			}
			Frames(1);

			recorder.PrepareForUpload(recording);
			recorder.UploadEndOfRace("race1", 42.5f, 3);
			for (int i = 0; i < 300 && GameServerStandIn.GetStoredFile("production/test_race1.json") == null; i++)
			{
				Frames(1);
				Thread.Sleep(5);
			}

			RaceRecorder.RecordDataRace downloaded = new RaceRecorder.RecordDataRace();
			IEnumerator download = recorder.Download(null, "race1", downloaded).GetEnumerator();
			while (download.MoveNext())
			{
				WWW request = download.Current as WWW;
				while (request != null && !request.isDone)
				{
					Thread.Sleep(5);
				}
			}
			Assert.Equal(3, downloaded.points.Count);
			RaceRecorder.RecordDataPoint last = (RaceRecorder.RecordDataPoint)downloaded.points[2];
			Assert.Equal(new float[] { 20, 0, 10 }, last.position);
			Assert.Equal(1f, last.raceTimer);
		}
		finally
		{
			GameServerStandIn.Stop();
			StandInSettings.HostMap = null;
		}
	}
}
