using System;
using UnityEngine;
using Xunit;

// The race as a race scene holds it: "Race" with RaceLogic, checkpoints on the race spline, cameras, the player's car
// made by RacerManager from a vehicle prefab, and the HUD and race-over prefabs the game loads, all driven by frames.
[Collection("engine")]
public class RaceTests
{
	public RaceTests()
	{
		StandInEngine.Reset();
		SinglePlayer.singlePlayerMode = false;
	}

	private static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
		{
			StandInEngine.RunFrame();
		}
	}

	private static void FramesUntil(RaceLogic logic, RACESTATE state)
	{
		for (int i = 0; i < 1000 && logic.currentState != state; i++)
		{
			StandInEngine.RunFrame();
		}
		Assert.Equal(state, logic.currentState);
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

	private static T Child<T>(string name, GameObject parent) where T : Component
	{
		return Node(name, parent, typeof(T)).GetComponent<T>();
	}

	private static void Prefabs()
	{
		Resources.StandInRegister("Textures/Microflakes", new Texture2D(2, 2));
		Resources.StandInRegister("Textures/CharredDissolve", new Texture2D(2, 2));
		Resources.StandInRegister("Audio/windloop", new AudioClip());
		for (int i = 1; i <= 7; i++)
		{
			Resources.StandInRegister("CarAudio/skidtype_0" + i, new AudioClip());
		}

		Resources.StandInRegister("UI/Common/oobUICamera", Node("oobUICamera", null, typeof(Camera), typeof(oobUICamera)));
		Resources.StandInRegister("UI/Common/oobUIManager", Node("oobUIManager", null, typeof(oobUIManager)));
		GameObject settings = Node("oobUISettingsMenu", null, typeof(EZScreenPlacement), typeof(UIPanel), typeof(oobUISettingsMenu));
		oobUISettingsMenu menu = settings.GetComponent<oobUISettingsMenu>();
		menu.QualityDisplayText = Child<SpriteText>("quality", settings);
		menu.continueButton = Child<UIButton>("continue", settings);
		menu.continueText = Child<SpriteText>("continueText", settings);
		menu.titleText = Child<SpriteText>("title", settings);
		menu.titleIcon = Child<UISpriteButton>("titleIcon", settings);
		menu.titleImages = Child<RaceTextureArray>("titleImages", settings);
		menu.titleImages.images = new Texture2D[0];
		Resources.StandInRegister("UI/Common/oobUISettingsMenu", settings);

		GameObject hud = Node("oobUIHUD", null, typeof(oobUIHUD));
		UIButton pause = Child<UIButton>("pauseButton", hud);
		Child<UIButton>("Pause_Icon", pause.gameObject);
		hud.GetComponent<oobUIHUD>().pauseButton = pause;
		GameObject panel = Node("oobUIRacePanel", hud, typeof(garsavelUIRacePanel));
		Child<oobUITimer>("timer", panel);
		Child<SpriteText>("LapCounter", panel);
		GameObject position = Node("RacePosition", panel);
		Child<SpriteText>("numberOfRacers", position);
		Child<SpriteText>("racerPositionSuperScript", Node("racerPosition", position, typeof(SpriteText), typeof(UIPanel)));
		position.AddComponent<garsavelUIRacePosition>();
		GameObject progress = Node("raceProgress", panel);
		Child<UIButton>("playerArrow", progress);
		for (int i = 0; i < 7; i++)
		{
			Child<UIButton>("enemyArrow" + i, progress);
		}
		progress.AddComponent<oobUIRaceProgress>().pBar = Child<UIProgressBar>("bar", progress);
		oobUIAbilityMeter meter = Node("oobUIAbilityMeter", hud, typeof(EZScreenPlacement), typeof(AudioSource), typeof(oobUIAbilityMeter)).GetComponent<oobUIAbilityMeter>();
		foreach (System.Reflection.FieldInfo f in typeof(oobUIAbilityMeter).GetFields())
		{
			if (f.FieldType == typeof(UIButton) || f.FieldType == typeof(UIProgressBar))
			{
				f.SetValue(meter, Node(f.Name, meter.gameObject, f.FieldType, typeof(MeshRenderer)).GetComponent(f.FieldType));
			}
		}
		Resources.StandInRegister("UI/UIRace/oobUIHUD", hud);

		GameObject over = Node("oobUIRaceOverPanel", null, typeof(oobUIRaceOverPanel));
		oobUIRaceOverPanel overPanel = over.GetComponent<oobUIRaceOverPanel>();
		overPanel.positionLabel = Child<SpriteText>("position", over);
		overPanel.coinsLabel = Child<SpriteText>("coins", over);
		overPanel.restartButton = Child<UIButton>("restart", over);
		Resources.StandInRegister("UI/UIRace/oobUIRaceOverPanel", over);

		GameObject tutorial = Node("garsavelUIRaceOverTutorialPanelNew", null);
		GameObject rewards = Node("RewardsPanel", tutorial, typeof(oobUIRaceOverTutorialPanel));
		oobUIRaceOverTutorialPanel tutorialPanel = rewards.GetComponent<oobUIRaceOverTutorialPanel>();
		tutorialPanel.homeButton = Child<UIButton>("home", rewards);
		tutorialPanel.nextRaceButton = Child<UIButton>("next", rewards);
		tutorialPanel.restartButton = Child<UIButton>("restart", rewards);
		tutorialPanel.topPanel = Child<UIPanel>("top", rewards);
		tutorialPanel.bottomPanel = Child<UIPanel>("bottom", rewards);
		tutorialPanel.finishPanel = Node("finish", rewards, typeof(UIPanel), typeof(UIButton), typeof(MeshRenderer)).GetComponent<UIPanel>();
		tutorialPanel.coinsLabel = Child<SpriteText>("coins", rewards);
		tutorialPanel.textTitle = Child<SpriteText>("title", rewards);
		tutorialPanel.textUpper = Child<SpriteText>("upper", rewards);
		tutorialPanel.textLower = Child<SpriteText>("lower", rewards);
		Resources.StandInRegister("UI/UIRace/garsavelUIRaceOverTutorialPanelNew", tutorial);
	}

	// The boot scene's objects, the player's car as the garage leaves it, then the race scene loaded with "levelName".
	private static RaceLogic Race(string levelName, int maxLaps = 1, Action<RaceLogic> setUp = null)
	{
		new GameObject("NetManager").AddComponent<NetworkManager>();
		new GameObject("PlayerProfileData").AddComponent<PlayerProfileData>();
		Frames(2);
		Prefabs();
		CarConfig config = new CarConfig();
		config.VehicleType = "oob_Coupe01_resource";
		RacerManager.GetInstance().CreateRacerPlayer(config);

		GameObject mainCamera = new GameObject("Main Camera");
		mainCamera.tag = "MainCamera";
		mainCamera.AddComponent<CameraManager>();
		new GameObject("VehicleCamera").AddComponent<VehicleCameraBase>();
		for (int i = 0; i < 4; i++)
		{
			new GameObject("startPosition_" + i).transform.position = new Vector3(4 * i, 0, 0);
		}
		GameObject race = Node("Race", null);
		Spline spline = Node("RaceSpline", race, typeof(Spline)).GetComponent<Spline>();
		GameObject checkpoints = new GameObject("Checkpoints");
		for (int i = 0; i < 3; i++)
		{
			Node("node" + i, spline.gameObject).transform.position = new Vector3(0, 0, 50 * i);
		}
		for (int i = 0; i < 2; i++)
		{
			RaceCheckpoint rc = Node("cp" + i, checkpoints, typeof(BoxCollider), typeof(RaceCheckpoint)).GetComponent<RaceCheckpoint>();
			rc.transform.position = new Vector3(0, 0, 50 * (i + 1));
			rc.index = i;
			rc.checkpointSpline = spline;
			rc.finalCheckpoint = i == 1;
		}
		SplineAnimatorCamera flyby = new GameObject("flyby").AddComponent<SplineAnimatorCamera>();
		flyby.spline = spline;
		flyby.speed = 2f;

		SystemAssetBundleTree.lastLoadedLevelName = levelName;
		RaceLogic logic = race.AddComponent<RaceLogic>();
		logic.startSpline = spline;
		logic.maxLaps = maxLaps;
		logic.preRaceFlybyCamera = flyby.transform;
		logic.preRaceCountdownCameras = new System.Collections.Generic.List<Transform>();
		if (setUp != null)
		{
			setUp(logic);
		}
		race.SetActive(true);
		return logic;
	}

	// A goal of the career race as the player has it before the race: unlocked, not yet done.
	private static UnlockedUpgrade OpenGoal(PlayerProfileData ppd, int id)
	{
		ppd.AddUnlockUpgrade(ppd.GetUpgrade(id), false);
		UnlockedUpgrade goal = ppd.FindInUnlockedUpgrades(id);
		goal.isPurchased = false;
		return goal;
	}

	private static void CrossCheckpoints(RaceLogic logic)
	{
		Collider car = logic.racerListData[0].propVehicle.collider;
		for (int i = 0; i < 2; i++)
		{
			GameObject.Find("Checkpoints/cp" + i).SendMessage("OnTriggerEnter", car);
			Frames(2);
		}
	}

	// J22: RaceLogic on "Race" goes from PRE_INIT through the flyby and countdown to the race, with the AI racers it makes
	// itself (the race has no AI config) in shipped cars with their engine sound; crossing the checkpoints finishes the race.
	[Fact]
	public void J22_RaceRunsFromPreInitThroughCountdownToFinishAndResults()
	{
		RaceLogic logic = Race("race_islandintro", 1, l =>
		{
			l.numRacers = 4;
			new GameObject("SinglePlayer").AddComponent<SinglePlayer>().CreateAIForRace("race_islandintro");
		});
		Assert.Null(GameObject.Find("RaceConfig"));
		Assert.Equal(RACESTATE.PRE_INIT, logic.currentState);

		FramesUntil(logic, RACESTATE.WAITFORLOADCOMPLETE);
		Assert.True(logic.racerListData[0].racer is RacerPlayer);
		Assert.Equal(2, logic.checkpointCount);
		FramesUntil(logic, RACESTATE.COUNTDOWN);
		Assert.True(logic.racerListData[0].racer.inputNotAllowed);
		FramesUntil(logic, RACESTATE.MAINRACELOOP);
		Assert.True(logic.racerListData[0].racer.raceStarted);
		Assert.False(logic.racerListData[0].racer.inputNotAllowed);

		Frames(30);
		Assert.Equal(4, logic.racerListData.Length);
		Assert.Contains(logic.racerListData[0].carSim.GetComponents<AudioSource>(), s => s.clip != null && s.clip.name == "engine");
		for (int i = 1; i < 4; i++)
		{
			RacerAI ai = (RacerAI)logic.racerListData[i].racer;
			Assert.True(ai.VehicleInstance.Vehicle.GetComponent<CarSim>().initialized);
			Assert.Same(logic.startSpline, ai.raceSpline);
			Assert.True(ai.raceStarted);
		}
		CrossCheckpoints(logic);
		Assert.Equal(RACESTATE.RACEOVERSCREEN, logic.currentState);
		Assert.True(logic.racerListData[0].finished);
		Assert.True(logic.racerListData[0].finishTime > 0.4f);
		Assert.Equal("1", oobUIRaceOverPanel.instance.positionLabel.Text);
		Assert.True(oobUIRaceOverPanel.instance.showing);
	}

	// J23: a career race's result completes the goals it meets, and the race-over panel shows the coins it earns.
	[Fact]
	public void J23_CareerResultCompletesGoalsAndShowsRewards()
	{
		PlayerProfileData ppd = new GameObject("PlayerProfileData").AddComponent<PlayerProfileData>();
		Frames(2);
		Prefabs();
		UnlockedUpgrade top3 = OpenGoal(ppd, 3000);
		UnlockedUpgrade time90 = OpenGoal(ppd, 3002);
		SinglePlayer.singlePlayerMode = true;
		SinglePlayer.CreateIfRunningSinglePlayer();
		SinglePlayer.instance.SetUpRaceGoals(201, 3000, 3002);
		oobUIRaceOverPanel.Load(null);

		RaceResults results = new RaceResults();
		results.raceName = "race_islandintro";
		results.vehicle = "oob_Coupe01_resource";
		results.position = 1;
		results.time = 80f;
		SinglePlayer.instance.RaceFinished(results);
		oobUIRaceOverPanel.instance.PopulateResults(results);

		Assert.True(top3.isPurchased);
		Assert.True(time90.isPurchased);
		Assert.True(SinglePlayer.instance.IsJustCompleted(time90));
		Assert.True(oobUIRaceOverPanel.instance.coinsEarnt > 0);
		Assert.Equal(oobUIRaceOverPanel.instance.coinsEarnt.ToString(), oobUIRaceOverPanel.instance.coinsLabel.Text);
		Assert.Equal("1", oobUIRaceOverPanel.instance.positionLabel.Text);
	}

	// J24: the first tutorial race ends through the tutorial end states into the tutorial race-over panel with its reward.
	[Fact]
	public void J24_TutorialRaceEndsOnTheTutorialRaceOverPanelWithReward()
	{
		RaceLogic logic = Race("Tutorial_race_1", 1, l => l.isTutorialRace = true);
		FramesUntil(logic, RACESTATE.MAINRACELOOP);
		CrossCheckpoints(logic);

		Assert.Equal(RACESTATE.RACEOVERSCREEN, logic.currentState);
		Assert.True(oobUIRaceOverTutorialPanel.instance.showing);
		Assert.Equal("250", oobUIRaceOverTutorialPanel.instance.coinsLabel.Text);
		Assert.Equal("dlg_congrats_title_Tutorial_race_1", oobUIRaceOverTutorialPanel.instance.textTitle.Text);
	}

	// J25: keyboard input reaches the car: accelerate/brake and steer become CarSim's throttle and steer.
	[Fact]
	public void J25_KeyboardInputDrivesTheCar()
	{
		RaceLogic logic = Race("race_islandintro");
		FramesUntil(logic, RACESTATE.MAINRACELOOP);
		CarSim sim = logic.racerListData[0].carSim;
		try
		{
			Input.StandInSetAxis("AccelBrake", 1f);
			Input.StandInSetAxis("Steer", -0.5f);
			Frames(2);
			Assert.Equal(1f, sim.throttle);
			Assert.Equal(-0.5f, sim.steer);

			Input.StandInSetAxis("AccelBrake", -1f);
			Frames(2);
			Assert.Equal(-1f, sim.throttle);
		}
		finally
		{
			Input.StandInSetAxis("AccelBrake", 0f);
			Input.StandInSetAxis("Steer", 0f);
		}
	}

	// J28: the HUD shows the player's place and the running race time.
	[Fact]
	public void J28_HudShowsPositionAndRaceTime()
	{
		RaceLogic logic = Race("race_islandintro");
		FramesUntil(logic, RACESTATE.WAITFORLOADCOMPLETE);
		Frames(2);
		GameObject panel = GameObject.Find("oobUIHUD/oobUIRacePanel");
		Assert.Equal("1", panel.transform.FindChild("RacePosition/racerPosition").GetComponent<SpriteText>().Text);
		Assert.Equal(Language.Get("st"), panel.transform.FindChild("RacePosition/racerPosition/racerPositionSuperScript").GetComponent<SpriteText>().Text);
		Assert.Equal("/1", panel.transform.FindChild("RacePosition/numberOfRacers").GetComponent<SpriteText>().Text);

		FramesUntil(logic, RACESTATE.MAINRACELOOP);
		Frames(60);
		oobUITimer timer = panel.GetComponentInChildren<oobUITimer>();
		Assert.True(timer.currentTime > 0.9f);
		Assert.Equal(SinglePlayer.RaceTimeToString(logic.raceTimer), timer.Text);
	}

	// J29: the HUD's pause button opens the pause menu, which stops time; closing it resumes. The race-over panel's
	// restart button sends the race back through its clean-up to a new start.
	[Fact]
	public void J29_PauseStopsTimeAndRaceOverRestartRestartsTheRace()
	{
		RaceLogic logic = Race("race_islandintro");
		FramesUntil(logic, RACESTATE.MAINRACELOOP);

		oobUIHUD.Instance.ShowRaceUI(); // as the pre-race panel does when it goes
		Assert.True(oobUIHUD.Instance.pauseButton.Press());
		Assert.Equal(0f, Time.timeScale);
		Assert.True(logic.GetComponent<PauseGame>().isGamePaused);
		Assert.True(oobUISettingsMenu.GetInstance().continueButton.Press()); // Resume
		Assert.Equal(1f, Time.timeScale);

		CrossCheckpoints(logic);
		Assert.Equal(RACESTATE.RACEOVERSCREEN, logic.currentState);
		oobUIRaceOverPanel.instance.restartButton.Press();
		Assert.False(oobUIRaceOverPanel.instance.showing);
		FramesUntil(logic, RACESTATE.MAINRACELOOP);
		Assert.False(logic.racerListData[0].finished);
		Assert.Equal(1, logic.racerListData[0].lapCounter);
	}

	// J30: the camera manager shows the top camera of its stack and lerps to a newly pushed one.
	[Fact]
	public void J30_CameraManagerLerpsToPushedCamera()
	{
		GameObject mainCamera = new GameObject("Main Camera");
		CameraManager manager = mainCamera.AddComponent<CameraManager>();
		Transform a = new GameObject("a").transform;
		Transform b = new GameObject("b").transform;
		b.position = new Vector3(0, 0, 100);
		manager.PushCamera(a, CameraTransitionType.NONE, 0f);
		Frames(1);
		Assert.Equal(Vector3.zero, mainCamera.transform.position);

		manager.PushCamera(b, CameraTransitionType.LERP, 1f);
		Frames(30);
		float z = mainCamera.transform.position.z;
		Assert.True(z > 10f && z < 90f, "z " + z);
		Frames(40);
		Assert.Equal(100f, mainCamera.transform.position.z, 3);
		Frames(1);
		Assert.Equal(100f, mainCamera.transform.position.z, 3); // the finished transition left the stack
	}

	// J31: the race music plays the flyby loop before the race and the main loop once the race starts.
	[Fact]
	public void J31_RaceMusicPlaysFlybyThenMainLoop()
	{
		AudioClip main = new AudioClip();
		AudioClip flybyLoop = new AudioClip();
		RaceMusic music = null;
		RaceLogic logic = Race("race_islandintro", 1, l =>
		{
			GameObject musicObj = Node("Music", l.gameObject, typeof(AudioSource));
			musicObj.audio.clip = main;
			music = musicObj.AddComponent<RaceMusic>();
			music.flybyLoop = flybyLoop;
		});
		FramesUntil(logic, RACESTATE.WAITFORLOADCOMPLETE);
		Assert.Same(flybyLoop, music.musicSource.clip);
		Assert.True(music.IsPlaying());

		FramesUntil(logic, RACESTATE.MAINRACELOOP);
		Assert.Same(main, music.musicSource.clip);
		Assert.True(music.IsPlaying());
	}

	// Rules: a lap ends at the final checkpoint; the race ends only when the last of maxLaps is done.
	[Fact]
	public void Rule_RaceFinishesOnlyAfterTheLastLap()
	{
		RaceLogic logic = Race("race_islandintro", 2);
		FramesUntil(logic, RACESTATE.MAINRACELOOP);

		CrossCheckpoints(logic);
		Assert.Equal(2, logic.racerListData[0].lapCounter);
		Assert.Equal(0, logic.racerListData[0].currentCheckpoint);
		Assert.False(logic.racerListData[0].finished);
		Assert.Equal(RACESTATE.MAINRACELOOP, logic.currentState);

		CrossCheckpoints(logic);
		Assert.True(logic.racerListData[0].finished);
		Assert.Equal(RACESTATE.RACEOVERSCREEN, logic.currentState);
	}

	// Rules: each goal is met only by a result inside its limit; a result outside leaves it open.
	[Fact]
	public void Rule_GoalsAreMetOnlyInsideTheirLimits()
	{
		PlayerProfileData ppd = new GameObject("PlayerProfileData").AddComponent<PlayerProfileData>();
		Frames(2);
		SinglePlayer.currentRaceGoalId = new int[] { 3000, 3001, 3002, -1, -1 };
		UnlockedUpgrade top3 = OpenGoal(ppd, 3000);
		UnlockedUpgrade win = OpenGoal(ppd, 3001);
		UnlockedUpgrade time90 = OpenGoal(ppd, 3002);
		SinglePlayer sp = new GameObject("SinglePlayer").AddComponent<SinglePlayer>();
		sp.SetUpRaceGoals(201, 3000, 3001, 3002);

		RaceResults results = new RaceResults();
		results.raceName = "race_islandintro";
		results.vehicle = "oob_Coupe01_resource";
		results.position = 3;
		results.time = 95f;
		sp.RaceFinished(results);

		Assert.True(top3.isPurchased);
		Assert.False(win.isPurchased);
		Assert.False(time90.isPurchased);
		Assert.True(results.CalculateCoinsEarnt() > 0);
		results.time = -1f; // DNF
		Assert.Equal(0, results.CalculateCoinsEarnt());
	}

	// Rules: the racer manager keeps each racer's other racers ordered by distance, nearest first.
	[Fact]
	public void Rule_ClosestRacersAreOrderedByDistance()
	{
		new GameObject("NetManager").AddComponent<NetworkManager>();
		Prefabs();
		RacerManager manager = RacerManager.GetInstance();
		Racer[] racers = new Racer[3];
		float[] z = { 0f, 40f, 10f };
		for (int i = 0; i < 3; i++)
		{
			GameObject racerObj = new GameObject("Racer" + i);
			racerObj.AddComponent<RacerPlayerGameData>();
			racers[i] = racerObj.AddComponent<Racer>();
			racers[i].playerGameData = racerObj.GetComponent<RacerPlayerGameData>();
			CarConfig config = new CarConfig();
			config.VehicleType = "oob_Coupe01_resource";
			VehicleInstance vehicle = RacerManager.CreateVehInstance(racerObj, config, false);
			vehicle.setRacer(racers[i]);
			vehicle.Vehicle.transform.position = new Vector3(0, 0, z[i]);
			manager.racers.Add(racers[i]);
		}
		Frames(2);

		Assert.Same(racers[2], racers[0].closestRacers[0].racer);
		Assert.Equal(10f, racers[0].closestRacers[0].distance, 3);
		Assert.Same(racers[1], racers[0].closestRacers[1].racer);
		Assert.Same(racers[2], racers[1].closestRacers[0].racer);
		Assert.Equal(30f, racers[1].closestRacers[0].distance, 3);
	}
}
