using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Downloads a stripe or decal image into a StreamingTexture and keeps it by URL, so that each image is fetched once.
public class CustomDecal
{
	private static Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>();

	private StreamingTexture m_target;

	public CustomDecal(StreamingTexture target)
	{
		m_target = target;
	}

	public static Texture2D IsCached(string url)
	{
		Texture2D texture;
		if (cache.TryGetValue(url, out texture) && texture != null)
		{
			return texture;
		}
		return null;
	}

	public IEnumerator StartDownload(string url)
	{
		WWW www = new WWW(url);
		yield return www;

		if (string.IsNullOrEmpty(www.error))
		{
			Texture2D texture = www.texture;
			cache[url] = texture;
			m_target.texture = texture;
			m_target.loaded = true;
		}
		else
		{
			Debug.Log("Decal download failed: " + url + " " + www.error);
		}
	}
}
