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

	private static GameObject CarPrefab()
	{
		GameObject car = new GameObject("TestCar");
		car.AddComponent<Rigidbody>();
		car.AddComponent<BoxCollider>();
		car.AddComponent<CarSimData>();
		car.AddComponent<VehicleAnimManager>();
		CarSim sim = car.AddComponent<CarSim>();
		sim.centerOfMass = car.transform;
		return car;
	}

	[Fact]
	public void Probe()
	{
		log.Clear();
		Application.RegisterLogCallbackThreaded((c, s, t) => { if (t != LogType.Log) { string k = t + ": " + c + "\n  " + string.Join("\n  ", (s ?? "").Split('\n'), 0, Math.Min(6, (s ?? "").Split('\n').Length)); if (!log.Contains(k)) log.Add(k); } else if (!log.Contains(c)) log.Add(c); });
		Resources.StandInRegister("TestCar", CarPrefab());
		new GameObject("NetManager").AddComponent<NetworkManager>();
		new GameObject("PlayerProfileData").AddComponent<PlayerProfileData>();
		CarConfig config = new CarConfig();
		config.VehicleType = "TestCar";
		RacerManager.GetInstance().CreateRacerPlayer(config);

		new GameObject("Main Camera").AddComponent<CameraManager>();
		new GameObject("VehicleCamera").AddComponent<VehicleCameraBase>();
		GameObject hud = new GameObject("oobUIHUD");
		hud.AddComponent<oobUIHUD>();
		GameObject racePanel = new GameObject("oobUIRacePanel");
		racePanel.transform.parent = hud.transform;
		GameObject progress = new GameObject("raceProgress");
		progress.transform.parent = racePanel.transform;
		progress.AddComponent<oobUIRaceProgress>();
		GameObject checkpoints = new GameObject("Checkpoints");
		GameObject cp = new GameObject("cp0");
		cp.transform.parent = checkpoints.transform;
		cp.AddComponent<BoxCollider>();
		RaceCheckpoint rc = cp.AddComponent<RaceCheckpoint>();
		rc.finalCheckpoint = true;

		GameObject race = new GameObject("Race");
		RaceLogic logic = race.AddComponent<RaceLogic>();
		logic.preRaceFlybyCamera = new GameObject("flyby").transform;
		logic.preRaceCountdownCameras = new List<Transform>();
		var states = new List<string>();
		for (int i = 0; i < 400; i++)
		{
			Frames(1);
			string s = logic.currentState.ToString();
			if (states.Count == 0 || !states[states.Count - 1].EndsWith(":" + s)) { states.Add(i + ":" + s); log.Add("STATE " + i + ":" + s); }
		}
		File.WriteAllText("/tmp/rt/log.txt", string.Join("\n", states) + "\n----\n" + string.Join("\n", log));
	}
}
