using UnityEngine;
using System.Collections.Generic;
using System.Collections;

using JsonFx.Json;

/// <summary>
/// Asynchronously downloads images from Facebook based on a Facebook User Id.
/// Different sized images, like thumbnails, can be downloaded based on the input image url.
/// To specify which image to download (thumbnail image or the original facebook image)
/// override the imageUrl variable before calling StartDownload.
/// </summary>
public class FacebookProfileImage
{	
	//
	// Constants
	//
	
	protected const int MAX_TEMP_CACHE_ENTRIES = 30;
	protected const int INITIAL_PERMANENT_CACHE_CAPACITY = 50;
	
	// Standard default images.
	public enum DefaultPlayerImage
	{
		FACEBOOK = 0,
		STEAM = 1,
		GAMECENTER = 2,
	}
	
	// Cache policies.
	public enum CachePolicy
	{
		CachePermanent = 0,
		CacheTemporary = 1,
		DoNotCache = 2,
	}
	
	public delegate void DownloadCompleted(Texture2D texture, string userId);
	
	protected class TempCacheEntry
	{
		public Texture2D texture;
		public float lastAccessed;
	}
	
	//
	// Members
	//
	
	protected static Dictionary<string, Texture2D> imageCache = null;
	protected static Dictionary<string, TempCacheEntry> imageCacheTemp = null;
	
	protected static Dictionary<string, string> urlCache = null;
	protected static RaceTextureArray defaultImageArray = null;
	
	
	// The Facebook User Id of the user that needs images downloaded
	private string requestedUserId = null;
	
	//
	// Methods
	//

	public IEnumerator StartDownload(string userId, DownloadCompleted callback, CachePolicy cachePolicy)
	{
		requestedUserId = userId;
		yield return OOB.GetCoroutineRunner().StartCoroutine(StartDownload(userId, string.Empty, callback, cachePolicy));
	}

	public IEnumerator StartDownload(string userId, string userImageUrl, DownloadCompleted callback, CachePolicy cachePolicy)
	{
		requestedUserId = userId;

		// If this is a group or item UID, early out.
		if(userId.Contains("_") || userId == "0")
		{
			yield break;
		}

		bool isSteam = PlayerProfileData.steam;
		if (isSteam && OOB.IsSteamId(userId) && SteamAvatarLoader.IsAvatarInSteamworksCache(userId))
	    {
	        // if steamId, try load from steam API first...
	        SteamAvatarLoader loader = new SteamAvatarLoader(userId);
	        while(!loader.doneLoading) { yield return null; }

	        if (!loader.error && loader.avatar != null)
	        {
	            this.DoCallback(UnityEngine.Object.Instantiate(loader.avatar) as Texture2D, userId, callback);
	        }
	        else
	        {
				this.DoCallback(GetDefaultPlayerImage(userId), userId, callback);
			}
	        yield break;
	    }

		if (OOB.IsGameCenterId(userId)) {
			yield break;
		}
		// Set a default url
		string url = "http://graph.facebook.com/" + userId + "/picture?type=square";
		if (!string.IsNullOrEmpty(userImageUrl))
		{
			url = userImageUrl;
		}

		if (OOB.IsSteamId(userId) && string.IsNullOrEmpty(userImageUrl))
		{
			SteamPlayerInfo playerInfo = new SteamPlayerInfo();
			yield return OOB.GetCoroutineRunner().StartCoroutine(FetchSteamAvatarUrl(userId, playerInfo));
			url = playerInfo.avatarMedium;
		}
		yield return OOB.GetCoroutineRunner().StartCoroutine(StartUrlImageDownload(userId, url, callback, cachePolicy));
	}

	protected IEnumerator StartUrlImageDownload(string userId, string url, DownloadCompleted callback, CachePolicy cachePolicy)
	{
		if (string.IsNullOrEmpty(url))
		{
			yield break;
		}

		Texture2D texture = null;
		Texture2D cachedImage = null;
		if (this.TryGetCachedImage(url, cachePolicy, out cachedImage))
		{
			texture = cachedImage;
		}
		else
		{
			// Request the image
			WWW request = new WWW(url);
			
			// Wait until it is finished.
			yield return request;

			// Error?
			if (request.error != null)
			{
				UnityEngine.Debug.LogError("[WWW] " + request.error + "(" + request.url + ")");
			}
			else
			{
				// Needs to be image in order to process it properly into a new texture2d.  Otherwise just cache the nulled image result.
				string contentType;
				if (request.responseHeaders.TryGetValue("CONTENT-TYPE", out contentType))
				{
					if (contentType.Equals("image/jpeg", System.StringComparison.OrdinalIgnoreCase))
					{
						Texture2D defaultImage = GetDefaultPlayerImage(userId);
						texture = new Texture2D (defaultImage.width, defaultImage.height, defaultImage.format, false);
						request.LoadImageIntoTexture (texture);
						CacheImage(url, texture, cachePolicy);
					}
					else
					{
						CacheImage(url, null, cachePolicy);
					}
				}
			}
		}
		if (texture != null) {
			DoCallback (texture, userId, callback);
		}
	}

	// Retrieve cached image, update last accessed, and verity cached policy for cached image (in cache but not set for permanent, set it)
	protected bool TryGetCachedImage(string url, CachePolicy cachePolicy, out Texture2D cachedImage)
	{
		bool found = false;
		cachedImage = null;

		if(cachePolicy != CachePolicy.DoNotCache)
		{
			if(imageCache != null && imageCache.TryGetValue(url, out cachedImage))
			{
				found = true;
			}
			else
			{
				TempCacheEntry tempCacheEntry;
				if(imageCacheTemp != null && imageCacheTemp.TryGetValue(url, out tempCacheEntry))
				{
					found = true;
					cachedImage = tempCacheEntry.texture;				
					tempCacheEntry.lastAccessed = Time.realtimeSinceStartup;
					
					if(cachePolicy == CachePolicy.CachePermanent)
					{
						if(imageCache == null)
						{
							imageCache = new Dictionary<string, Texture2D>(INITIAL_PERMANENT_CACHE_CAPACITY);
						}
						imageCache.Add(url, cachedImage);
						imageCacheTemp.Remove(url);
					}
				}
			}
		}
		return found;
	}
	
	// Cache policy specific, simple, add to dictionary or remove temp entry if necessary to make room (dest cache).
	protected static void CacheImage(string url, Texture2D image, CachePolicy cachePolicy)
	{
		if(cachePolicy == CachePolicy.DoNotCache)
		{
			return;			
		}
		if(cachePolicy == CachePolicy.CachePermanent)
		{
			if(imageCache == null)
			{
				imageCache = new Dictionary<string, Texture2D>(INITIAL_PERMANENT_CACHE_CAPACITY);
			}
			if(!imageCache.ContainsKey(url))
			{
				imageCache.Add(url, image);
			}
		}		
		else if (cachePolicy == CachePolicy.CacheTemporary)
		{
			if(imageCacheTemp == null)
			{
				imageCacheTemp = new Dictionary<string, TempCacheEntry>(MAX_TEMP_CACHE_ENTRIES);		
			}	
			if(!imageCacheTemp.ContainsKey(url))
			{
				// Cache is full, find oldest entry and evict it
				if(imageCacheTemp.Count == MAX_TEMP_CACHE_ENTRIES)
				{
					KeyValuePair<string,TempCacheEntry> oldestEntry = new KeyValuePair<string, TempCacheEntry>();
				
					foreach(KeyValuePair<string, TempCacheEntry> kvPair in imageCacheTemp)
					{
						if(oldestEntry.Key == null)
						{
							oldestEntry = kvPair;
						}
						else if (kvPair.Value.lastAccessed < oldestEntry.Value.lastAccessed)
						{
							oldestEntry = kvPair;
						}
					}
					// Remove the oldest entry
					imageCacheTemp.Remove(oldestEntry.Key);
				}
				TempCacheEntry newCacheEntry = new TempCacheEntry();
				newCacheEntry.lastAccessed = Time.realtimeSinceStartup;
				newCacheEntry.texture = image;
				imageCacheTemp.Add(url, newCacheEntry);
			}
		}
	}

	/// <summary>
	/// Fetch the image url from a specified Steam User ID with the help of the OOB service.
	/// </summary>
	/// <returns>
	/// The steam avatar URL.
	/// </returns>
	protected IEnumerator FetchSteamAvatarUrl(string userId, SteamPlayerInfo destInfo)
	{
		if(urlCache == null)
		{
			urlCache = new Dictionary<string, string>();
		}
		
		if(urlCache.TryGetValue(userId, out destInfo.avatarMedium))
		{
			yield break;
		}
		
		string queryString = "{ \"commands\" : [{\"command\":\"GetSteamPlayerInfo\", \"ids\" : \"" + userId + "\"}]}";
		
		WWW request = PlayerProfileData.WWWPostJson(queryString,  true, string.Empty);
		yield return request;

		// Error?
		if (request.error != null)
		{
			Debug.Log("[WWW] request error: " + request.error);
		}
		else
		{
			Debug.Log("[WWW] request success");
			Debug.Log("[WWW] returned data" + request.text);
			
			JsonReader reader = new JsonReader(request.text);
			ResponseArray responseArray = (ResponseArray)reader.Deserialize(typeof(ResponseArray));
			
			if(responseArray.responses[0].SteamPlayerInfo != null && responseArray.responses[0].SteamPlayerInfo.Length > 0)
			{
				destInfo.avatarMedium = responseArray.responses[0].SteamPlayerInfo[0].avatarMedium;
				
				if(!urlCache.ContainsKey(userId))
				{
					urlCache.Add(userId, destInfo.avatarMedium);
				}
			}
		}
	}

	#region Hackities

	private void DoCallback(Texture2D textureLoaded, string userIdLoaded, DownloadCompleted callback) {
		if (userIdLoaded == this.requestedUserId && callback != null) {
			callback (textureLoaded, userIdLoaded);
		}
	}

	private class Response {
		public SteamPlayerInfo[] SteamPlayerInfo;
	}
	
	private class ResponseArray {
		public Response[] responses;
		public ResponseError error;
	}

	public static Texture2D GetDefaultPlayerImage(DefaultPlayerImage which)
	{
		if(defaultImageArray == null)
		{
			Object loadedRes = SystemAssets.Load("UI/Common/DefaultPlayerImages");
			if(loadedRes)
			{
				GameObject picArr = Object.Instantiate(loadedRes, new Vector3(0,0,0),Quaternion.identity) as GameObject;
				defaultImageArray = picArr.GetComponent<RaceTextureArray>();
			}
		}	
		
		if(defaultImageArray != null)
		{
			return defaultImageArray.images[(int) which];
		}
		return null;
	}
	
	public static Texture2D GetDefaultPlayerImage(string userId)
	{
		if(OOB.IsSteamId(userId))
		{
			return GetDefaultPlayerImage(DefaultPlayerImage.STEAM);
		}
		if (OOB.IsGameCenterId(userId))
		{
			return GetDefaultPlayerImage(DefaultPlayerImage.GAMECENTER);
		}
		return GetDefaultPlayerImage(DefaultPlayerImage.FACEBOOK);
	}

	#endregion
}
