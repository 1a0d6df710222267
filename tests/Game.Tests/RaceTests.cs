using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class RaceTests
{
	public RaceTests()
	{
		StandInEngine.Reset();
	}

	private static List<string> log = new List<string>();

	private static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
		{
			StandInEngine.RunFrame();
		}
	}

	// A prefab as the project holds it: built inactive from the game's components, then handed to Resources.
	private static GameObject Node(string name, GameObject parent, params Type[] components)
	{
		GameObject go = new GameObject(name);
		if (parent == null)
		{
			go.SetActive(false);
		}
		else
		{
			go.transform.parent = parent.transform;
		}
		foreach (Type t in components)
		{
			go.AddComponent(t);
		}
		return go;
	}

	private static Transform Wheel(string name, GameObject car)
	{
		GameObject wheel = Node(name, car);
		Node("tire", wheel);
		return wheel.transform;
	}

	private static void CarPrefab(string path)
	{
		GameObject car = Node(path, null, typeof(Rigidbody), typeof(BoxCollider), typeof(CarSimData), typeof(VehicleAnimManager), typeof(DratanoCarAudio), typeof(VehicleWeapon), typeof(CarSim));
		CarSim sim = car.GetComponent<CarSim>();
		sim.centerOfMass = car.transform;
		sim.frontWheels = new Transform[] { Wheel("FL", car), Wheel("FR", car) };
		sim.rearWheels = new Transform[] { Wheel("RL", car), Wheel("RR", car) };
		Resources.StandInRegister(path, car);
	}

	private static void HudPrefabs()
	{
		Resources.StandInRegister("UI/Common/oobUICamera", Node("oobUICamera", null, typeof(Camera), typeof(oobUICamera)));
		GameObject hud = Node("oobUIHUD", null, typeof(oobUIHUD));
		GameObject panel = Node("oobUIRacePanel", hud, typeof(garsavelUIRacePanel));
		Node("timer", panel, typeof(oobUITimer));
		Node("LapCounter", panel, typeof(SpriteText));
		GameObject position = Node("RacePosition", panel);
		Node("numberOfRacers", position, typeof(SpriteText));
		Node("racerPositionSuperScript", Node("racerPosition", position, typeof(SpriteText), typeof(UIPanel)), typeof(SpriteText));
		position.AddComponent<garsavelUIRacePosition>();
		GameObject progress = Node("raceProgress", panel, typeof(UIProgressBar));
		Node("playerArrow", progress, typeof(UIButton));
		for (int i = 0; i < 7; i++)
		{
			Node("enemyArrow" + i, progress, typeof(UIButton));
		}
		progress.AddComponent<oobUIRaceProgress>().pBar = progress.GetComponent<UIProgressBar>();
		oobUIAbilityMeter meter = Node("oobUIAbilityMeter", hud, typeof(EZScreenPlacement), typeof(AudioSource), typeof(oobUIAbilityMeter)).GetComponent<oobUIAbilityMeter>();
		meter.psChargeMeter = Node("charge", meter.gameObject, typeof(UIProgressBar)).GetComponent<UIProgressBar>();
		meter.psTrickMeter = Node("trick", meter.gameObject, typeof(UIProgressBar)).GetComponent<UIProgressBar>();
		meter.psDrainMeter = Node("drain", meter.gameObject, typeof(UIProgressBar)).GetComponent<UIProgressBar>();
		Resources.StandInRegister("UI/Common/oobUIManager", Node("oobUIManager", null, typeof(oobUIManager)));
		Resources.StandInRegister("UI/UIRace/oobUIHUD", hud);
	}

	// The race scene: cameras, checkpoints on the race spline, and "Race" with RaceLogic.
	private static RaceLogic RaceScene(int checkpointCount)
	{
		new GameObject("NetManager").AddComponent<NetworkManager>();
		new GameObject("PlayerProfileData").AddComponent<PlayerProfileData>();
		Resources.StandInRegister("Textures/Microflakes", new Texture2D(2, 2));
		Resources.StandInRegister("Textures/CharredDissolve", new Texture2D(2, 2));
		Resources.StandInRegister("Audio/windloop", new AudioClip());
		for (int i = 1; i <= 7; i++)
		{
			Resources.StandInRegister("CarAudio/skidtype_0" + i, new AudioClip());
		}
		CarPrefab("TestCar");
		HudPrefabs();
		CarConfig config = new CarConfig();
		config.VehicleType = "TestCar";
		RacerManager.GetInstance().CreateRacerPlayer(config);

		GameObject mainCamera = new GameObject("Main Camera");
		mainCamera.tag = "MainCamera";
		mainCamera.AddComponent<CameraManager>();
		new GameObject("VehicleCamera").AddComponent<VehicleCameraBase>();
		GameObject race = new GameObject("Race");
		Spline spline = Node("RaceSpline", race).AddComponent<Spline>();
		for (int i = 0; i <= checkpointCount; i++)
		{
			Node("node" + i, spline.gameObject).transform.position = new Vector3(0, 0, 50 * i);
		}
		new GameObject("startPosition_0");
		GameObject checkpoints = new GameObject("Checkpoints");
		for (int i = 0; i < checkpointCount; i++)
		{
			GameObject cp = Node("cp" + i, checkpoints, typeof(BoxCollider));
			cp.transform.position = new Vector3(0, 0, 50 * (i + 1));
			RaceCheckpoint rc = cp.AddComponent<RaceCheckpoint>();
			rc.index = i;
			rc.checkpointSpline = spline;
			rc.finalCheckpoint = i == checkpointCount - 1;
		}
		SystemAssetBundleTree.lastLoadedLevelName = "race_islandintro";
		RaceLogic logic = race.AddComponent<RaceLogic>();
		SplineAnimatorCamera flyby = new GameObject("flyby").AddComponent<SplineAnimatorCamera>();
		flyby.spline = spline;
		logic.preRaceFlybyCamera = flyby.transform;
		logic.preRaceCountdownCameras = new List<Transform>();
		return logic;
	}

	[Fact]
	public void Probe()
	{
		log.Clear();
		Application.RegisterLogCallbackThreaded((c, s, t) => { if (t != LogType.Log) { string k = t + ": " + c + "\n  " + string.Join("\n  ", (s ?? "").Split('\n'), 0, Math.Min(6, (s ?? "").Split('\n').Length)); if (!log.Contains(k)) log.Add(k); } else if (!log.Contains(c)) log.Add(c); });
		RaceLogic logic = RaceScene(2);
		var states = new List<string>();
		for (int i = 0; i < 600; i++)
		{
			if (i == 300 || i == 310)
			{
				Collider car = logic.racerListData[0].propVehicle.collider;
				GameObject.Find("Checkpoints/cp" + (i == 300 ? 0 : 1)).SendMessage("OnTriggerEnter", car);
				log.Add("HIT " + i);
			}
			Frames(1);
			string s = logic.currentState.ToString();
			if (states.Count == 0 || !states[states.Count - 1].EndsWith(":" + s)) { states.Add(i + ":" + s); log.Add("STATE " + i + ":" + s); }
		}
		File.WriteAllText("/tmp/rt/log.txt", string.Join("\n", states) + "\n----\n" + string.Join("\n", log));
	}
}
