/*
 * Covers race loading: LevelLoader downloads the race's bundle over HTTP from a local server, then
 * loads the level. The new level destroys scene objects unless they were marked DontDestroyOnLoad.
 * The constructor and Dispose both reset the engine and clear the host map, so no state reaches
 * the next test.
 */
using System.Threading;
using UnityEngine;
using Xunit;

// J38: a race's bundle is downloaded from the storage host, then its level replaces the garage's objects.
[Collection("engine")]
public class LoadingTests : System.IDisposable
{
	public LoadingTests()
	{
		StandInEngine.Reset();
	}

	public void Dispose()
	{
		StandInEngine.Reset();
		GameServerStandIn.Stop();
		StandInSettings.HostMap = null;
	}

	[Fact]
	public void RaceLoadsBehindTheLoadingScreenAfterItsBundleDownloads()
	{
		// Start returns the port it listens on, and the host map sends the storage host name
		// there.
		int port = GameServerStandIn.Start(0);
		StandInSettings.HostMap["game-storage.example"] = "127.0.0.1:" + port;
		PlayerProfileData.oobStorageUrl = "https://game-storage.example/";
		GameObject garageOnly = new GameObject("GarageOnly");
		GameObject kept = new GameObject("Kept");
		Object.DontDestroyOnLoad(kept);

		LevelLoader.LoadRaceWithLoadingScreen("Race_Canyon", false);
		// Loading is asynchronous. Up to 400 frames with 2 ms sleeps give the download time to
		// finish, and the loop stops as soon as the level name changes.
		for (int i = 0; i < 400 && Application.loadedLevelName != "Race_Canyon"; i++)
		{
			StandInEngine.RunFrame();
			Thread.Sleep(2);
		}

		Assert.Equal("Race_Canyon", Application.loadedLevelName);
		Assert.True(garageOnly == null);
		Assert.True(kept != null);
		// Once the race is in, nothing is left to load.
		Assert.Equal(0f, SystemAssets.GetAmountToRemainingToLoad());
	}
}
