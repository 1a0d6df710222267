/*
 * Opens a feed-story dialog in the hosting web page through Application.ExternalCall, and the page
 * reports the outcome back by calling PublishFeedStorySent. The profile and callback passed to the
 * open call are stored on the single shared instance and read when the result arrives, so the open
 * call must come first. A non-empty result runs the callback and then posts a signed tracking
 * command carrying the returned post id.
 */
using System;
using UnityEngine;
using JsonFx.Json;
public class FacebookFeed  {
		public delegate void ReturnPublishCallback();
		private static FacebookFeed Instance;
		private ReturnPublishCallback publishCallback;
		private PlayerProfileData playerProfileData;
	
		private FacebookFeed() {

		}
		/// <summary>
		/// Creates the instance on the first call and returns that same object on every later call.
		/// </summary>
		public static FacebookFeed GetInstance() {
		if (Instance!=null) { 
			return Instance;
			}
			Instance = new FacebookFeed();
			return Instance;
		}
	
		public void PublishFeedStoryDialogOpen(PlayerProfileData playerProfileData, string name, string caption, string description, ReturnPublishCallback callback) {
			
			this.playerProfileData = playerProfileData;
			this.publishCallback = callback;
			
			// The JSON text is built by hand, so every value goes through JsonEscape to keep
			// quotes inside a value from ending the string early.
			string publishMessageParams = "{\"name\":\"" + JsonEscape(name) + "\", \"caption\":\"" + JsonEscape(caption) + "\", \"description\":\"" + JsonEscape(description) + "\"}";
			Application.ExternalCall("publishFeedStory", publishMessageParams);
		}
	
		public void PublishFeedStorySent(string requestResults) {
			
			// A null or empty result does nothing at all, so neither the callback nor the tracking
			// post runs.
			if (!String.IsNullOrEmpty(requestResults)) {
				if (OOB.environment != OOB.Environment.PROD) {
					Debug.Log( "PublishFeedStorySent requestResults: " + requestResults );	
				}
				
				
				JsonReader reader = new JsonReader( requestResults );
				FbFeedDialogResults results = (FbFeedDialogResults)reader.Deserialize(typeof(FbFeedDialogResults));
				
				publishCallback();
				
				string json = "[{\"command\":\"TrackFeedStorySent\",\"id\":\"" + JsonEscape(playerProfileData.PrimaryUserId) + "\",\"postId\":\"" + JsonEscape(results.post_id) + "\"}]";
				playerProfileData.WWWPostSignedJson(json, true, string.Empty);
			}
		}

		/// <summary>
		/// Turns null into an empty string and escapes backslashes before quotes, so the quote
		/// escapes it adds are not doubled; for example, a"b becomes a\"b.
		/// </summary>
		private static string JsonEscape(string value) {
			if (value == null) {
				return string.Empty;
			}
			return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
		}
		
		public class FbFeedDialogResults {
			public string post_id;
		}
}
