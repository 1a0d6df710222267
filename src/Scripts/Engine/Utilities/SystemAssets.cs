using System;
using UnityEngine;
using System.Collections.Generic;

// Loads the game's assets: resources by path, asset bundles from the storage URL.
public static class SystemAssets
{
	// every bundle download in use, by bundle name
	private static Dictionary<string, SystemAssetBundleDownload> bundles;

	public static void CreateSingleton()
	{
		if (bundles == null)
		{
			bundles = new Dictionary<string, SystemAssetBundleDownload>();
		}
	}

	public static UnityEngine.Object Load(string path)
	{
		return Resources.Load(path);
	}

	public static UnityEngine.Object Load(string path, Type type)
	{
		return Resources.Load(path, type);
	}

	public static AssetBundleRequestWrapper LoadAsync(string path, Type type)
	{
		return new AssetBundleRequestWrapper(path, type);
	}

	// full local path of a file shipped with the game
	public static string GetFullPath(string file)
	{
		return Application.dataPath + "/Resources/" + file;
	}

	private static string GetBundleUrl(string name)
	{
		if (!string.IsNullOrEmpty(PlayerProfileData.oobStorageUrl))
		{
			return PlayerProfileData.oobStorageUrl + name + ".unity3d";
		}
		return "file://" + GetFullPath(name + ".unity3d");
	}

	// starts (or joins) the download of a bundle, and returns the tree node that waits for it
	public static SystemAssetBundleTree StartDownloadBundle(string name, bool addScene, bool countTowardsLoadingBarPercentage = true, bool instantiateMainAsset = false, bool unloadBundleAfterLoad = false, bool unloadBundleOnSceneChange = false)
	{
		GameObject go = new GameObject(name);
		SystemAssetBundleTree tree = go.AddComponent<SystemAssetBundleTree>();
		tree.Init(name, addScene, countTowardsLoadingBarPercentage, instantiateMainAsset, unloadBundleAfterLoad, unloadBundleOnSceneChange);
		return tree;
	}

	public static SystemAssetBundleDownload StartDownloadBundle2(string name)
	{
		CreateSingleton();

		SystemAssetBundleDownload download;
		if (!bundles.TryGetValue(name, out download))
		{
			download = new SystemAssetBundleDownload(name, GetBundleUrl(name));
			bundles[name] = download;
		}
		download.AddUser();
		return download;
	}

	public static void RegisterBundleLoaded(string name, SystemAssetBundleDownload download)
	{
		CreateSingleton();

		bundles[name] = download;
		Debug.Log("SystemAssets: bundle loaded " + name + (download.bundle == null ? " (no bundle)" : string.Empty));
	}

	// the bundle has no users left: forget it and free it
	public static void MoveBundleToRemoveList(string name, SystemAssetBundleDownload download)
	{
		CreateSingleton();

		SystemAssetBundleDownload current;
		if (bundles.TryGetValue(name, out current) && current == download)
		{
			bundles.Remove(name);
		}
		if (download.bundle != null)
		{
			download.bundle.Unload(false);
			download.bundle = null;
		}
	}

	// how many bundles are still to load (a half loaded bundle counts as 0.5)
	public static float GetAmountToRemainingToLoad()
	{
		CreateSingleton();

		float remaining = 0.0f;
		foreach (SystemAssetBundleDownload download in bundles.Values)
		{
			if (!download.IsDownloaded())
			{
				remaining += 1.0f - download.percentageLoaded / 100.0f;
			}
		}
		return remaining;
	}
}
