using UnityEngine;
using System.Collections;

// Level changes: back to the garage, and races loaded behind the loading screen.
public static class LevelLoader
{
	public static void BackToGarage()
	{
		Time.timeScale = 1.0f;
		Application.LoadLevel(CarnageConfig.garageScene);
	}

	// downloads the race, waits for the loading screen, then loads the race level
	public static void LoadRaceWithLoadingScreen(string raceName, bool singlePlayer)
	{
		SystemAssetBundleTree raceDownload = SystemAssets.StartDownloadBundle(raceName, false, true, false, false, true);

		if (singlePlayer && SinglePlayer.instance != null)
		{
			SinglePlayer.instance.StartCoroutine(SinglePlayer.instance.DownloadingRace(raceDownload, raceName));
		}
		else
		{
			OOB.GetCoroutineRunnerDontDestroy().StartCoroutine(DownloadingRace(raceDownload));
		}
	}

	private static IEnumerator DownloadingRace(SystemAssetBundleTree raceDownload)
	{
		MonoBehaviour runner = OOB.GetCoroutineRunnerDontDestroy();
		yield return runner.StartCoroutine(raceDownload.WaitForDownload());
		yield return runner.StartCoroutine(WaitForLoadScreen());
		yield return runner.StartCoroutine(raceDownload.LoadLevelAsync());
	}

	public static IEnumerator WaitForLoadScreen()
	{
		return oobUILoadScreen.WaitForLoadScreen();
	}
}
