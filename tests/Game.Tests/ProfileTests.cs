/*
 * Tests that boot PlayerProfileData the way the boot scene does, then check what it loads, saves,
 * sends to the local game server and changes in the player's data. xUnit builds a new instance for
 * each test, so each test gets a fresh temporary persistent-data folder and a freshly started
 * server. Every hostname the profile contacts is mapped to that server's port. Boot adds the scene
 * objects and runs three frames; FramesUntil and WaitForSaveCooldown then give server replies and
 * the timed savegame write time to happen. Tests that simulate a restart call StandInEngine.Reset
 * and Boot again on the same folder, so the new profile loads the savegame written earlier.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using Xunit;

// PlayerProfileData as the boot creates it: tables, Steam user, savegame in the Steam Cloud folder, the game server stand-in.
[Collection("engine")]
public class ProfileTests : IDisposable
{
	private readonly string dir;
	private readonly int port;
	/// <summary>
	/// Holds the IsDebugBuild value from before the test, because that setting is shared static
	/// state; Dispose puts it back after the constructor or a test has forced its own value.
	/// </summary>
	private readonly bool debugBuild;

	public ProfileTests()
	{
		// Clears engine state left by the previous test. Tests in the "engine" collection run one
		// at a time under xUnit, so this reset is all that separates them.
		StandInEngine.Reset();
		// A new GUID per test instance keeps the savegames of different tests apart; Dispose
		// deletes the folder.
		dir = Path.Combine(Path.GetTempPath(), "profile-tests-" + Guid.NewGuid().ToString("N"));
		StandInSettings.PersistentDataPath = dir;
		StandInSettings.DataPath = AssetsPath();
		StandInSettings.ResourcesPath = Path.Combine(AssetsPath(), "Resources");
		debugBuild = StandInSettings.IsDebugBuild;
		// Tests run as a release build unless they opt in, as J1 does.
		StandInSettings.IsDebugBuild = false;
		// Port 0 is passed in, and the returned port is what the host map uses, so all three
		// hostnames below reach this one local server.
		port = GameServerStandIn.Start(0);
		StandInSettings.HostMap = StandInSettings.ParseHostMap(
			"game-server.example=127.0.0.1:" + port + ",files.example=127.0.0.1:" + port + ",game-storage.example=127.0.0.1:" + port);
	}

	public void Dispose()
	{
		// Every static setting the constructor or a test changes is put back here, including the
		// static requireTickets, since the next test in the collection shares them.
		StandInEngine.Reset();
		GameServerStandIn.Stop();
		StandInSettings.IsDebugBuild = debugBuild;
		StandInSettings.DataPath = null;
		StandInSettings.ResourcesPath = null;
		StandInSettings.PersistentDataPath = null;
		StandInSettings.HostMap = null;
		PlayerProfileData.requireTickets = false;
		// Deleting can fail while a file is still open; the IOException is swallowed so that
		// clean-up never fails the test.
		try { Directory.Delete(dir, true); } catch (IOException) { }
	}

	private static string AssetsPath([CallerFilePath] string here = "")
	{
		// CallerFilePath supplies this source file's compile-time path, so the assets are found
		// two folders up under src/Assets wherever the tests run from.
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "src", "Assets"));
	}

	// what the boot scene holds, then the object the start creates
	private static PlayerProfileData Boot()
	{
		new GameObject("NetManager").AddComponent<NetworkManager>();
		PlayerProfileData ppd = new GameObject("PlayerProfileData").AddComponent<PlayerProfileData>();
		// Gives the new components frames to run their start-up before the caller uses the
		// profile; state that depends on the server still needs FramesUntil.
		Frames(3);
		return ppd;
	}

	private static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
		{
			StandInEngine.RunFrame();
		}
	}

	private static void FramesUntil(Func<bool> done)
	{
		// Runs up to 400 frames with a 5 ms sleep each, about two seconds, so work done outside
		// the frame loop has time to finish. The final assert fails the test if the condition
		// never came true.
		for (int i = 0; i < 400 && !done(); i++)
		{
			StandInEngine.RunFrame();
			Thread.Sleep(5);
		}
		Assert.True(done());
	}

	// the savegame is written no sooner than SAVEGAME_WRITE_COOLDOWN seconds after the start
	private static void WaitForSaveCooldown()
	{
		// Polls every 50 ms until the engine clock passes 10.5 seconds. A save requested after
		// this falls outside the cooldown, so tests that need a written file call this first.
		while (Time.realtimeSinceStartup < 10.5f)
		{
			Thread.Sleep(50);
		}
	}

	private string SavegamePath()
	{
		// The savegame sits under SteamCloud in the test's folder, in a subfolder named by the
		// Steam user id, so the path follows whatever id the Steam interface reports.
		return Path.Combine(dir, "SteamCloud", Steamworks.SteamInterface.User.GetSteamID().ToString(), "savegame.dat");
	}

	[Fact]
	public void J1_BootLoadsVersionTablesAndSteamUserAndMakesANewPlayer()
	{
		StandInSettings.IsDebugBuild = true;   // the Logger hides itself in release players
		PlayerProfileData ppd = Boot();
		// Waits until versionNumberString differs from "0.0000", so the version data is in place
		// before the asserts below.
		FramesUntil(() => ppd.versionNumberString != "0.0000");

		Assert.Equal("1.0012", ppd.versionNumberString);
		Assert.Equal("tg_carnage_stiosi_1.0003", PlayerProfileData.oobNetworkGameNameQuickMatch);
		Assert.Equal("https://game-storage.example/", PlayerProfileData.oobStorageUrl);
		Assert.NotNull(ppd.GetComponent<Analytics>());
		Assert.NotNull(GameObject.Find("Logger"));
		Assert.Equal(20, ppd.experienceLevels.Count);
		// The primary id is the Steam id as a string, the same id that SavegamePath uses.
		Assert.Equal(Steamworks.SteamInterface.User.GetSteamID().ToString(), ppd.PrimaryUserId);
		Assert.True(ppd.isDataReady);
		// new player: the first series and its races, the tutorials to play, the starter finish
		Assert.True(ppd.FindInUnlockedUpgrades(15140).isPurchased);
		Assert.True(ppd.FindInUnlockedUpgradesByAssetName("race_islandintro").isPurchased);
		Assert.False(ppd.FindInUnlockedUpgradesByAssetName("Tutorial_race_1").isPurchased);
		Assert.True(ppd.FindInUnlockedUpgrades(400).isPurchased);
		// A new player does not have 15141; TheNextSeriesUnlocksAtItsGoalCount shows it appearing
		// once enough goals are done.
		Assert.Null(ppd.FindInUnlockedUpgrades(15141));
		Assert.Equal(0, ppd.CurrentPlayer.GetCoins());
	}

	[Fact]
	public void J2_SavegameIsWrittenEncryptedToTheSteamCloudAndReadOnTheNextStartAndDeleteReloadsTheBoot()
	{
		PlayerProfileData ppd = Boot();
		// The test waits out the cooldown, then changes a setting to trigger a write; six frames
		// let the write land on disk.
		WaitForSaveCooldown();
		ppd.SetMusicDisabled(true);
		Frames(6);
		byte[] saved = File.ReadAllBytes(SavegamePath());
		// The raw bytes, read as UTF-8, do not contain this text, which shows the savegame is not
		// stored as readable text.
		Assert.DoesNotContain("Savegame Test", System.Text.Encoding.UTF8.GetString(saved));

		// Reset clears the engine but not the temporary folder, so the second Boot reads the file
		// just written and must restore the music setting.
		StandInEngine.Reset();
		ppd = Boot();
		Assert.True(ppd.GetMusicDisabled());

		ppd.DeleteSavegame();
		Frames(1);
		Assert.False(File.Exists(SavegamePath()));
		// Deleting the savegame also loads the boot scene, which removes the current
		// PlayerProfileData, so the next start makes a new player.
		Assert.Equal("garsavel_BootSteam", Application.loadedLevelName);
		Assert.Null(GameObject.Find("PlayerProfileData"));
	}

	[Fact]
	public void J3_RaceStartAndTheFirstTicketRefillGoToTheGameServerAndItsRepliesAreApplied()
	{
		PlayerProfileData ppd = Boot();
		RaceStartData started = null;
		// Replies arrive through callbacks, so each request stores its result in a local variable
		// that FramesUntil polls.
		ppd.RaceStartedSendToServer("race_islandintro", null, -1, null, data => started = data);
		FramesUntil(() => started != null);

		int refills = 0;
		ppd.RequestTicketReplenish(() => refills++);
		FramesUntil(() => refills == 1);
		// The first free refill brings the tickets to 10 and marks "ticketrefresh" as purchased.
		Assert.Equal(10, ppd.CurrentPlayer.GetTickets());
		Assert.True(ppd.FindInUnlockedUpgradesByAssetName("ticketrefresh").isPurchased);

		ppd.RequestTicketReplenish(() => refills++);   // the server keeps that the free refill was used
		// No second callback is expected, so instead of FramesUntil the test runs a fixed 30
		// frames with 10 ms sleeps, about 0.3 s. It then checks that neither the counter nor the
		// tickets moved.
		for (int i = 0; i < 30; i++)
		{
			StandInEngine.RunFrame();
			Thread.Sleep(10);
		}
		Assert.Equal(1, refills);
		Assert.Equal(10, ppd.CurrentPlayer.GetTickets());
	}

	// J3 with a second (Facebook) account linked: the signed commands carry both ids and still reach the server.
	[Fact]
	public void J3_WithASecondAccountLinkedSignedCommandsStillReachTheServer()
	{
		PlayerProfileData ppd = Boot();
		ppd.SetSecondaryUserAndAccessToken("fb7", "Second Account", "token7");
		RaceStartData started = null;
		ppd.RaceStartedSendToServer("race_islandintro", null, -1, null, data => started = data);
		FramesUntil(() => started != null);
	}

	[Fact]
	public void J4_RaceRewardsXpAndCoinsThenAPurchaseTakesItsCostAndARentalCountsDownItsRaces()
	{
		PlayerProfileData ppd = Boot();
		// The player needs this car before a race result naming it can be applied.
		ppd.GiveInitialCar("oob_Jeep01_resource");
		RaceResults results = new RaceResults();
		results.raceName = "race_islandintro";
		results.vehicle = "oob_Jeep01_resource";
		results.position = 1;
		results.time = 80f;
		ppd.RaceFinishedSendToServer(results);
		int level = ppd.CurrentPlayer.GetXpLevel();
		// One first-place result raises the level above 0, so xpJustLevelled is set and level - 1
		// indexes a real row of experienceLevels.
		Assert.True(level > 0 && ppd.xpJustLevelled);
		// The XP lies between the threshold of the reached level, at index level - 1, and the
		// threshold of the next level, at index level.
		Assert.True(ppd.CurrentPlayer.GetXp() >= ppd.experienceLevels[level - 1].experience);
		Assert.True(ppd.CurrentPlayer.GetXp() < ppd.experienceLevels[level].experience);
		Assert.Equal(1, ppd.CurrentPlayer.GetNumRaces());
		int coins = ppd.CurrentPlayer.GetCoins();
		Assert.True(coins > 7000 + 700 * level);   // the race's coins and the level-up reward

		// The first speed upgrade generated for this car is the weight upgrade. Its cost comes
		// straight off the coins, and UpdateCarConfigUpgrades then sets the matching flag on the
		// car's config.
		Upgrade weight = ppd.GenerateUpgradeListBasedOnCar(eUpgradeType.UPGRADE_SPEED, 3)[0];
		Assert.Equal("vweight", weight.assetName);
		ppd.PurchaseUpgrade(weight, false);
		Assert.Equal(coins - weight.purchaseCost, ppd.CurrentPlayer.GetCoins());
		CarConfig car = ppd.GetPlayerVehicles()[0];
		ppd.UpdateCarConfigUpgrades(car);
		Assert.True(car.Upgrade_speed_Weight);

		// The offer with lifespan -3 is the rental that GetRacesTilExpiration(305) then reports as
		// 3 races.
		Upgrade threeRaces = ppd.FindRentalUpgradeByAssetName("rentxp").offers.Find(u => u.lifespan == -3);
		ppd.PurchaseUpgrade(threeRaces, false);
		Assert.Equal(3, ppd.GetRacesTilExpiration(305));
		int xp = ppd.CurrentPlayer.GetXp();
		ppd.RaceFinishedSendToServer(results);
		int doubled = ppd.CurrentPlayer.GetXp() - xp;
		Assert.Equal(2, ppd.GetRacesTilExpiration(305));
		// These two races bring the count from 2 to 0, so the race after them earns plain XP.
		ppd.RaceFinishedSendToServer(results);
		ppd.RaceFinishedSendToServer(results);
		xp = ppd.CurrentPlayer.GetXp();
		ppd.RaceFinishedSendToServer(results);   // the rental has run out
		int plain = ppd.CurrentPlayer.GetXp() - xp;
		// The rental race gives half as much again as a plain race. With a plain gain of 100 XP it
		// must have given 150; plain / 2 is integer division, so a plain gain of 101 means 151.
		Assert.Equal(plain + plain / 2, doubled);
	}

	[Fact]
	public void SavegameRoundTripsEncryptedTheCooldownHoldsTheNextWriteAndAnEditedFileStartsOver()
	{
		PlayerProfileData ppd = Boot();
		WaitForSaveCooldown();
		// The first daily coin reward pays; the 500 coins after the reload confirm that the repeat
		// paid nothing.
		ppd.RewardUpgrade(ppd.GetUpgradeByAssetName("dailyreward_coins"));
		ppd.RewardUpgrade(ppd.GetUpgradeByAssetName("dailyreward_coins"));   // a one-shot reward pays once
		Frames(6);
		byte[] saved = File.ReadAllBytes(SavegamePath());
		// This change falls inside the cooldown after the write just made, so the file must keep
		// its bytes and the reload must show sound effects still on.
		ppd.SetSfxDisabled(true);
		Frames(6);
		Assert.Equal(saved, File.ReadAllBytes(SavegamePath()));   // within the cooldown

		StandInEngine.Reset();
		ppd = Boot();
		// Only the one paid reward, saved before the sound change, survives the restart.
		Assert.Equal(500, ppd.CurrentPlayer.GetCoins());
		Assert.False(ppd.GetSfxDisabled());

		string edited = "{\"version\":2,\"currentPlayer\":{\"coins\":999999}}";
		// The edited text is 46 characters long, and 46 is not a multiple of 16, so the loop adds
		// no spaces here.
		while (edited.Length % 16 == 0)
		{
			edited += " ";
		}
		File.WriteAllText(SavegamePath(), edited);
		StandInEngine.Reset();
		ppd = Boot();
		// The edited file is not accepted: the profile starts over with 0 coins, not 999999, and
		// with 15140 unlocked again.
		Assert.Equal(0, ppd.CurrentPlayer.GetCoins());
		Assert.NotNull(ppd.FindInUnlockedUpgrades(15140));
	}

	[Fact]
	public void AResprayIsRefusedWithoutEnoughCoins()
	{
		PlayerProfileData ppd = Boot();
		ppd.GiveInitialCar("oob_Van01_resource");
		CarConfig car = ppd.GetPlayerVehicles()[0];
		car.PaintColorPrimary = 106244;
		// The respray costs 300 and the player has 0 coins, so it is refused and nothing is taken.
		Assert.False(ppd.UploadVehicleColorChanges(car, 300));
		Assert.Equal(0, ppd.CurrentPlayer.GetCoins());

		ppd.RewardUpgrade(ppd.GetUpgradeByAssetName("dailyreward_coins"));
		// After one daily reward of 500 coins the same respray goes through, and 500 - 300 leaves
		// 200.
		Assert.True(ppd.UploadVehicleColorChanges(car, 300));
		Assert.Equal(200, ppd.CurrentPlayer.GetCoins());
	}

	[Fact]
	public void TheNextSeriesUnlocksAtItsGoalCount()
	{
		PlayerProfileData ppd = Boot();
		List<UnlockedUpgrade> goals = new List<UnlockedUpgrade>();
		// Collects the destroyer goals the new player already has unlocked; goals that are not
		// unlocked return null and are skipped.
		foreach (Upgrade goal in ppd.GetUpgradesByType(eUpgradeType.GOAL_DESTROYER))
		{
			if (ppd.FindInUnlockedUpgrades(goal) != null)
			{
				goals.Add(ppd.FindInUnlockedUpgrades(goal));
			}
		}
		Assert.Equal(15, goals.Count);   // five goals in each race of the first series
		// Seven finished goals are one short of eight, so DidUnlockNewSeries returns -1; the
		// eighth goal makes it return 15141.
		for (int i = 0; i < 7; i++)
		{
			goals[i].isPurchased = true;
		}
		Assert.Equal(-1, ppd.DidUnlockNewSeries());   // "career=8"
		goals[7].isPurchased = true;
		Assert.Equal(15141, ppd.DidUnlockNewSeries());
		Assert.True(ppd.FindInUnlockedUpgradesByAssetName("race_docks").isPurchased);
		Assert.False(ppd.FindInUnlockedUpgrades(3030).isPurchased);   // its goals are there to complete
		Assert.Equal(15141, ppd.FindUnlockedNextSeries(201).id);
		// Only the next series opens, not the one after it.
		Assert.Null(ppd.FindInUnlockedUpgrades(15142));
	}

	/// <summary>
	/// Counts each call of OutOfTicketsOpenMenu, so the test can see whether a failed ticket check
	/// opened the menu.
	/// </summary>
	private class TicketMenu : MonoBehaviour
	{
		public int opened;
		void OutOfTicketsOpenMenu() { opened++; }
	}

	[Fact]
	public void TicketChecksPassWithoutTicketRulesAndOtherwiseOpenTheTicketMenu()
	{
		PlayerProfileData ppd = Boot();
		TicketMenu menu = new GameObject("TicketMenu").AddComponent<TicketMenu>();
		// This check passes before the ticket rule is switched on.
		Assert.True(ppd.CheckTicketsForNextEvent(5, true));

		PlayerProfileData.requireTickets = true;
		// With the rule on, a failing check with true as its second argument opens the menu once;
		// the next check, with false, fails without opening it again.
		Assert.False(ppd.CheckTicketsForNextEvent((int)CheckTicketData.eTicketCheckType.JOIN_FRIENDS_MATCH, true));
		Assert.Equal(1, menu.opened);
		Assert.False(ppd.CheckTicketsForNextEvent(3, false));
		Assert.Equal(1, menu.opened);
		// Five tickets are then enough for the same check to pass.
		ppd.GiveTicketReward(5);
		Assert.True(ppd.CheckTicketsForNextEvent(5, true));
	}
}
