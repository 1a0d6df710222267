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

	// A car as a race holds it: the vehicle (CarSim, its tuning, animations) driven by a racer with its game data.
	private static CarSim MakeCar(string name, Vector3 position)
	{
		GameObject carObj = new GameObject(name);
		carObj.transform.position = position;
		carObj.AddComponent<Rigidbody>();
		carObj.AddComponent<BoxCollider>();
		carObj.AddComponent<CarSimData>();
		carObj.AddComponent<VehicleAnimManager>();
		CarSim sim = carObj.AddComponent<CarSim>();
		sim.centerOfMass = carObj.transform;

		GameObject racerObj = new GameObject(name + "Racer");
		Racer racer = racerObj.AddComponent<Racer>();
		racer.playerGameData = racerObj.AddComponent<RacerPlayerGameData>();
		racer.playerGameData.weaponUpgrades = new WeaponUpgradeFlags();
		VehicleInstance vehicle = racerObj.AddComponent<VehicleInstance>();
		vehicle.setConfig(new CarConfig());
		racer.VehicleInstance = vehicle;
		sim.Racer = racer;
		return sim;
	}

	// J27: a pickup box gives the car a weapon by its roll table; the car's rocket hits another car and blows it up.
	[Fact]
	public void PickupGivesWeaponAndRocketHitsCar()
	{
		new GameObject("FxManager").AddComponent<FxManager>();
		new GameObject("Race");
		CarSim car = MakeCar("car", Vector3.zero);
		RacePickup pickup = new GameObject("pickup").AddComponent<RacePickup>();
		pickup.loadedRoll = 70; // 61..80 is a rocket
		Frames(2);

		pickup.SendMessage("OnTriggerEnter", car.collider);
		Assert.Equal(PowerUpType.OOB_POWERUPTYPE_ROCKET, car.Racer.VehicleInstance.currentPowerUp);

		CarSim victim = MakeCar("victim", new Vector3(0, 0, 30));
		GameObject rocketObj = new GameObject("rocket");
		rocketObj.AddComponent<Rigidbody>();
		rocketObj.AddComponent<CapsuleCollider>();
		PowerupRocket rocket = rocketObj.AddComponent<PowerupRocket>();
		rocket.Launch(car.gameObject, 0, true, false);
		Assert.Same(car.gameObject, rocket.owner);

		rocket.SendMessage("OnTriggerEnter", victim.collider);
		Assert.True(rocket.dead);
		Assert.True(victim.justBeenHit);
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

	// Rules: a stuck time bomb's fuse is shortened by the short fuse upgrades; a bomb attached to a car blows it up.
	[Fact]
	public void TimeBombStuckOnCarExplodesWhenFuseRunsOut()
	{
		new GameObject("FxManager").AddComponent<FxManager>();
		new GameObject("Race");
		CarSim owner = MakeCar("owner", Vector3.zero);
		CarSim victim = MakeCar("victim", new Vector3(0, 0, 20));
		owner.Racer.playerGameData.weaponUpgrades.bombfuseDecreaseLvl2 = true; // 2 second bomb

		GameObject bombObj = new GameObject("bomb");
		bombObj.AddComponent<Rigidbody>();
		bombObj.AddComponent<SphereCollider>();
		PowerupTimeBomb bomb = bombObj.AddComponent<PowerupTimeBomb>();
		bomb.owner = owner.gameObject;
		bomb.SyncedAttachToTarget(victim.gameObject);
		Assert.True(bomb.stuckOnTarget);
		Assert.Same(victim.transform, bombObj.transform.parent);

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

	// J32: FxManager keeps a persistent effect, turns it off while the camera is far and on again when it comes near, and forgets it when destroyed.
	[Fact]
	public void FxManagerCullsPersistentFxByCameraDistance()
	{
		FxManager fxManager = new GameObject("FxManager").AddComponent<FxManager>();
		GameObject cameraObj = new GameObject("Main Camera");
		cameraObj.AddComponent<Camera>();
		Frames(1);
		fxManager.ReTallySceneFx();
		GameObject fxPrefab = new GameObject("fx_Test");
		fxPrefab.AddComponent<ParticleEmitter>();

		GameObject fx = fxManager.RequestPersistentFx(fxPrefab);
		Assert.NotNull(fx);

		cameraObj.transform.position = new Vector3(0, 0, 10000);
		fxManager.ManualUpdate();
		Assert.False(fx.particleEmitter.enabled);

		cameraObj.transform.position = Vector3.zero;
		fxManager.ManualUpdate();
		Assert.True(fx.particleEmitter.enabled);
		Assert.Equal(1, fxManager.m_persistentFxCount);

		Assert.True(fxManager.DestroyPersistentFx(ref fx));
		Assert.Null(fx);
		fxManager.ManualUpdate();
		Assert.Equal(0, fxManager.m_persistentFxCount);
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
			IEnumerator download = recorder.Download("production", "test_race1", downloaded).GetEnumerator();
			while (download.MoveNext())
			{
				WWW request = download.Current as WWW;
				while (request != null && !request.isDone)
				{
					Thread.Sleep(5);
				}
			}
			Assert.Equal(3, downloaded.points.Count);
		}
		finally
		{
			GameServerStandIn.Stop();
			StandInSettings.HostMap = null;
		}
	}
}
