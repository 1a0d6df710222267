using System;
using UnityEngine;
using Xunit;

// The race as a race scene holds it: "Race" with RaceLogic, checkpoints on the race spline, cameras, the player's car
// made by RacerManager from a shipped car, and the HUD and race-over screens the game loads, all driven by frames.
[Collection("engine")]
public class RaceTests
{
	public RaceTests()
	{
		StandInEngine.Reset();
		// singlePlayerMode is static; a test that sets it to true would otherwise change the races
		// of later tests.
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
		// At most 1000 frames; the assert reports the state actually reached if the target never
		// comes.
		for (int i = 0; i < 1000 && logic.currentState != state; i++)
		{
			StandInEngine.RunFrame();
		}
		Assert.Equal(state, logic.currentState);
	}

	// A scene object built from the game's components; a root starts inactive, as a scene is before it loads.
	private static GameObject Node(string name, GameObject parent, params Type[] components)
	{
		GameObject go = new GameObject(name);
		if (parent == null)
		{
			// An inactive root holds back its components' start-up until SetActive(true), so Race
			// can set their fields first.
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

	// The boot scene's objects, the player's car as the garage leaves it, then the race scene loaded with "levelName".
	private static RaceLogic Race(string levelName, int maxLaps = 1, Action<RaceLogic> setUp = null)
	{
		new GameObject("NetManager").AddComponent<NetworkManager>();
		new GameObject("PlayerProfileData").AddComponent<PlayerProfileData>();
		new GameObject("FxManager").AddComponent<FxManager>(); // as the garage leaves it
		// The profile and network objects get two frames to start before the player racer is made.
		Frames(2);
		CarConfig config = new CarConfig();
		config.VehicleType = "oob_Coupe01_resource";
		RacerManager.GetInstance().CreateRacerPlayer(config);

		GameObject mainCamera = new GameObject("Main Camera");
		mainCamera.tag = "MainCamera";
		mainCamera.AddComponent<CameraManager>();
		new GameObject("VehicleCamera").AddComponent<VehicleCameraBase>();
		// Four start slots, 4 apart on x (0, 4, 8, 12), one for each racer the tests use.
		for (int i = 0; i < 4; i++)
		{
			new GameObject("startPosition_" + i).transform.position = new Vector3(4 * i, 0, 0);
		}
		GameObject race = Node("Race", null);
		Spline spline = Node("RaceSpline", race, typeof(Spline)).GetComponent<Spline>();
		// This holder is made active, unlike Node roots, so the checkpoints are live before the
		// race is.
		GameObject checkpoints = new GameObject("Checkpoints");
		for (int i = 0; i < 3; i++)
		{
			// Spline nodes at z 0, 50 and 100; the checkpoints sit on the last two, and cp1 at z
			// 100 is the final one.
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

		// This is set before RaceLogic is added, because the race takes its level name from here;
		// the tutorial title, for example, becomes dlg_congrats_title_Tutorial_race_1.
		SystemAssetBundleTree.lastLoadedLevelName = levelName;
		RaceLogic logic = race.AddComponent<RaceLogic>();
		logic.startSpline = spline;
		logic.maxLaps = maxLaps;
		logic.preRaceFlybyCamera = flyby.transform;
		logic.preRaceCountdownCameras = new System.Collections.Generic.List<Transform>();
		if (setUp != null)
		{
			// setUp runs while the race is still inactive, so its changes are in place before any
			// of the race's components start.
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
		// The goal is forced open even if the profile already had it done, so the race itself has
		// to complete it.
		goal.isPurchased = false;
		return goal;
	}

	private static void CrossCheckpoints(RaceLogic logic)
	{
		// Slot 0 of racerListData is always the player in these races.
		Collider car = logic.racerListData[0].propVehicle.collider;
		for (int i = 0; i < 2; i++)
		{
			// The trigger message stands in for the car driving into the checkpoint; cp0 then cp1
			// is the only order that counts as a lap.
			GameObject.Find("Checkpoints/cp" + i).SendMessage("OnTriggerEnter", car);
			// Two frames after each crossing let the race act on it before the next one.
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
		// The race has no AI config object, so the AI racers come from SinglePlayer.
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

	// J22: a race scene without a pre-race flyby camera still builds its racers and checkpoints and starts.
	[Fact]
	public void J22_ARaceWithoutAFlybyCameraStarts()
	{
		RaceLogic logic = Race("race_islandintro", 1, l => l.preRaceFlybyCamera = null);
		FramesUntil(logic, RACESTATE.MAINRACELOOP);
		Assert.Equal(2, logic.checkpointCount);
		Assert.True(logic.racerListData[0].racer.raceStarted);
	}

	// J23: a career race's result completes the goals it meets, and the race-over panel shows the coins it earns.
	[Fact]
	public void J23_CareerResultCompletesGoalsAndShowsRewards()
	{
		PlayerProfileData ppd = new GameObject("PlayerProfileData").AddComponent<PlayerProfileData>();
		Frames(2);
		UnlockedUpgrade top3 = OpenGoal(ppd, 3000);
		UnlockedUpgrade time90 = OpenGoal(ppd, 3002);
		SinglePlayer.singlePlayerMode = true;
		// This creates the instance only when singlePlayerMode is already true, so the order of
		// these two lines matters.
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
		// 80 s in first place earns coins, and the label must show that exact number.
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

	// J25: a car sent out of bounds stays out for its duration, then its VehicleSeparation lets it back.
	[Fact]
	public void J25_OutOfBoundsEndsAfterItsDuration()
	{
		RaceLogic logic = Race("race_islandintro");
		FramesUntil(logic, RACESTATE.MAINRACELOOP);
		CarSim sim = logic.racerListData[0].carSim;
		sim.TurnOnOutOfBoundsSynced();
		// After 80 frames the car is still out of bounds, and after 100 it is back, so the
		// duration falls between the two.
		Frames(80);
		Assert.True(sim.Racer.playerGameData.isOutOfBounds);
		Frames(20);
		Assert.False(sim.Racer.playerGameData.isOutOfBounds);
	}

	// A shortcut rock of the level beside the start, which opens the dynamic portal.
	private static void ShortcutRock(RaceLogic logic)
	{
		GameObject rock = Node("PortalRock", logic.gameObject, typeof(BoxCollider), typeof(PortalShortcut));
		rock.GetComponent<PortalShortcut>().exitPortal = Node("PortalExit", logic.gameObject);
	}

	// The player shifts out of bounds near the rock, which opens the shortcut portal, and drives through it.
	private static void TakeShortcutPortal(RaceLogic logic)
	{
		logic.racerListData[0].carSim.TurnOnOutOfBoundsSynced();
		Frames(2);
		// The portal does not exist until the out-of-bounds shift near the rock opens it, so it is
		// found by type.
		PortalDynamic portal = (PortalDynamic)UnityEngine.Object.FindObjectOfType(typeof(PortalDynamic));
		portal.SendMessage("OnTriggerEnter", logic.racerListData[0].propVehicle.collider);
		Frames(2);
	}

	// J23: a shortcut portal taken counts for the player, and the race result meets a "shortcuts=1" goal.
	[Fact]
	public void J23_ShortcutPortalTakenMeetsShortcutsGoal()
	{
		RaceLogic logic = Race("race_islandintro", 1, ShortcutRock);
		PlayerProfileData ppd = GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>();
		UnlockedUpgrade goal = OpenGoal(ppd, 3004);
		ppd.GetUpgrade(3004).assetName = "shortcuts=1"; // the goal data holds no shortcut goal yet
		FramesUntil(logic, RACESTATE.MAINRACELOOP);
		SinglePlayer.singlePlayerMode = true; // once started: the pre-race goals panel is not here
		SinglePlayer.CreateIfRunningSinglePlayer();
		SinglePlayer.instance.SetUpRaceGoals(201, 3004);

		TakeShortcutPortal(logic);
		Assert.Equal(1, ((RacerPlayer)logic.racerListData[0].racer).numberOfShortcutPortalsUsed);
		CrossCheckpoints(logic);
		Assert.True(goal.isPurchased);
	}

	// J24: the shortcut-portal tutorial, once the player has used the portal, says to finish, and the race ends on the tutorial panel.
	[Fact]
	public void J24_ShortcutPortalTutorialReachesItsEnd()
	{
		RaceLogic logic = Race("Tutorial_ShortcutPortal", 1, l =>
		{
			l.isTutorialRace = true;
			ShortcutRock(l);
			TutorialShortcutPortal tutorial = l.gameObject.AddComponent<TutorialShortcutPortal>();
			tutorial.shortcutRockGo = l.transform.Find("PortalRock").gameObject;
			// Both HUD texts need a UIPanel and an EZScreenPlacement, as the tutorial uses them.
			tutorial.m_WarpMeterHudText = Node("WarpMeter", l.gameObject, typeof(UIPanel), typeof(EZScreenPlacement));
			tutorial.m_WarpReadyHudText = Node("WarpReady", l.gameObject, typeof(UIPanel), typeof(EZScreenPlacement));
		});
		FramesUntil(logic, RACESTATE.MAINRACELOOP);

		TakeShortcutPortal(logic);
		SpriteText message = UnityEngine.Object.FindObjectOfType<oobUITutorialMessageBox>().message;
		Assert.Equal("tutorial keep going to finish", message.Text);
		CrossCheckpoints(logic);
		Assert.True(oobUIRaceOverTutorialPanel.instance.showing);
		Assert.Equal("dlg_congrats_title_Tutorial_ShortcutPortal", oobUIRaceOverTutorialPanel.instance.textTitle.Text);
	}

	// J28: the HUD shows the player's place and the running race time, and has its weapon hit sounds.
	[Fact]
	public void J28_HudShowsPositionAndRaceTime()
	{
		RaceLogic logic = Race("race_islandintro");
		FramesUntil(logic, RACESTATE.WAITFORLOADCOMPLETE);
		// The HUD gets two frames to load before its labels are read.
		Frames(2);
		GameObject panel = GameObject.Find("oobUIHUD/oobUIRacePanel");
		Assert.Equal("1", panel.transform.FindChild("RacePosition/racerPosition").GetComponent<SpriteText>().Text);
		// The superscript comes from Language, so it follows the loaded language, not a fixed
		// "st".
		Assert.Equal(Language.Get("st"), panel.transform.FindChild("RacePosition/racerPosition/racerPositionSuperScript").GetComponent<SpriteText>().Text);
		Assert.Equal("/1", panel.transform.FindChild("RacePosition/numberOfRacers").GetComponent<SpriteText>().Text);
		oobUIScoreBonusManager bonus = panel.GetComponentInChildren<oobUIScoreBonusManager>();
		Assert.NotNull(bonus.positiveHit);
		Assert.NotNull(bonus.negativeHit);

		FramesUntil(logic, RACESTATE.MAINRACELOOP);
		Frames(60);
		oobUITimer timer = panel.GetComponentInChildren<oobUITimer>();
		Assert.True(timer.currentTime > 0.9f);
		// The label must show the race's own timer in the format RaceTimeToString gives.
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
		// A restart clears the finish and sets the lap counter back to 1.
		Assert.False(logic.racerListData[0].finished);
		Assert.Equal(1, logic.racerListData[0].lapCounter);
	}

	// J29: in a race outside the career (no SinglePlayer), the pause menu's Next goes back to the garage.
	[Fact]
	public void J29_PauseMenuNextOutsideTheCareerGoesBackToTheGarage()
	{
		RaceLogic logic = Race("race_islandintro");
		FramesUntil(logic, RACESTATE.MAINRACELOOP);

		oobUIHUD.Instance.ShowRaceUI();
		Assert.True(oobUIHUD.Instance.pauseButton.Press());
		Assert.True(oobUISettingsMenu.GetInstance().transform.Find("pauseButtons/button_NextRace").GetComponent<UIButton>().Press());
		// The scene change takes effect on the next frame.
		StandInEngine.RunFrame();
		Assert.Equal(CarnageConfig.garageScene, Application.loadedLevelName);
	}

	// J21: the tutorial message box that a tutorial race shows each frame stays up for its time, then hides.
	[Fact]
	public void J21_TutorialMessageBoxShowsItsMessageForItsTime()
	{
		oobUITutorialMessageBox box = oobUITutorialMessageBox.Load();
		box.Hide();
		box.Display("tutorial try again", 1f);
		Assert.True(box.gameObject.activeSelf);
		Assert.Equal("tutorial try again", box.message.Text);
		// Display is called again with the same message every frame, yet the box still hides:
		// repeating the call does not restart its time.
		for (int i = 0; i < 70; i++)
		{
			Frames(1);
			box.Display("tutorial try again", 1f);
		}
		Assert.False(box.gameObject.activeSelf);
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
		// NONE with time 0 moves the camera at once, on the next frame.
		manager.PushCamera(a, CameraTransitionType.NONE, 0f);
		Frames(1);
		Assert.Equal(Vector3.zero, mainCamera.transform.position);

		manager.PushCamera(b, CameraTransitionType.LERP, 1f);
		Frames(30);
		float z = mainCamera.transform.position.z;
		// Partway through a 1 s lerp the camera is between the two cameras, not at either end.
		Assert.True(z > 10f && z < 90f, "z " + z);
		Frames(40);
		// After 70 frames the lerp has reached b, within 3 decimal places.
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
		// After one lap of two, the counter shows lap 2 and the checkpoint index is back at 0.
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
		// The static goal list has five slots, and -1 marks an unused one.
		SinglePlayer.currentRaceGoalId = new int[] { 3000, 3001, 3002, -1, -1 };
		UnlockedUpgrade top3 = OpenGoal(ppd, 3000);
		UnlockedUpgrade win = OpenGoal(ppd, 3001);
		UnlockedUpgrade time90 = OpenGoal(ppd, 3002);
		SinglePlayer sp = new GameObject("SinglePlayer").AddComponent<SinglePlayer>();
		sp.SetUpRaceGoals(201, 3000, 3001, 3002);

		RaceResults results = new RaceResults();
		results.raceName = "race_islandintro";
		results.vehicle = "oob_Coupe01_resource";
		// Third place meets top 3 but not a win. In J23, 80 s meets goal 3002, while 95 s here
		// does not.
		results.position = 3;
		results.time = 95f;
		sp.RaceFinished(results);

		Assert.True(top3.isPurchased);
		Assert.False(win.isPurchased);
		Assert.False(time90.isPurchased);
		Assert.True(results.CalculateCoinsEarnt() > 0);
		// A negative time marks a racer who did not finish, and it earns no coins.
		results.time = -1f; // DNF
		Assert.Equal(0, results.CalculateCoinsEarnt());
	}

	// Rules: the racer manager keeps each racer's other racers ordered by distance, nearest first.
	[Fact]
	public void Rule_ClosestRacersAreOrderedByDistance()
	{
		new GameObject("NetManager").AddComponent<NetworkManager>();
		new GameObject("FxManager").AddComponent<FxManager>(); // as the race makes it, with its lighting
		new GameObject("WeatherMan").AddComponent<WeatherMan>();
		RacerManager manager = RacerManager.GetInstance();
		Racer[] racers = new Racer[3];
		// Racer0 is 10 from racer2 and 40 from racer1; racer1 is 30 from racer2, so racer2 comes
		// first for both.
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
		// The closest-racer lists are filled within these two frames.
		Frames(2);

		Assert.Same(racers[2], racers[0].closestRacers[0].racer);
		Assert.Equal(10f, racers[0].closestRacers[0].distance, 3);
		Assert.Same(racers[1], racers[0].closestRacers[1].racer);
		Assert.Same(racers[2], racers[1].closestRacers[0].racer);
		Assert.Equal(30f, racers[1].closestRacers[0].distance, 3);
	}
}
