using System;
using UnityEngine;
using System.Collections;

// An asset requested with SystemAssets.LoadAsync: wait on WaitForDownload, then read asset.
public class AssetBundleRequestWrapper
{
	public UnityEngine.Object asset;

	private string path;
	private Type type;

	public AssetBundleRequestWrapper(string path, Type type)
	{
		this.path = path;
		this.type = type;
	}

	public IEnumerator WaitForDownload()
	{
		if (asset == null)
		{
			yield return null;
			asset = SystemAssets.Load(path, type);
		}
	}
}
