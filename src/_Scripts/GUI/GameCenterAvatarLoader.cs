/*
 * Requests one Game Center user profile and exposes its image through avatar, with doneLoading and
 * error as flags for a caller to poll. Without an authenticated Game Center the constructor marks
 * done with error and sends no request. Otherwise Social.LoadUsers later invokes loadComplete.
 */
using UnityEngine;

public class GameCenterAvatarLoader
{
	public bool doneLoading = false;
	public bool error = false;
	
	protected string userId = string.Empty;
	
	public GameCenterAvatarLoader(string userId) {
		if (!GameCenterSingleton.Exists() || !GameCenterSingleton.Instance.IsUserAuthenticated())
		{
			// don't even bother if this isn't initialized!
			doneLoading = true;
			error = true;
			return;
		}
		
		Debug.Log("Loading GameCenter image for: " + userId);
        this.userId = userId;
		UnityEngine.Social.LoadUsers(new string[]{userId}, loadComplete);
    }
    
	public Texture2D avatar {
        get; private set;
    }
    
    protected void loadComplete(UnityEngine.SocialPlatforms.IUserProfile[] userProfiles) {
		if(userProfiles == null)
		{
			Debug.LogError("GameCenter image request returned null array for: " + userId);
		}
		else if(userProfiles.Length < 1)
		{
			Debug.LogError("GameCenter image request returned empty array for: " + userId);
		}
		else
		{
			if (this == null)
			{
				// something's wrong...game was probably closed...but for now avoid the crash
				Debug.LogError("GameCenter image load completed for " + userProfiles[0].id + " but our object is now null!");
				return;
			}
			// A 76×76 image counts as no custom picture, so avatar stays null.
			if (userProfiles[0].image != null && userProfiles[0].image.width == 76 && userProfiles[0].image.height == 76) 
			{
				Debug.Log ("GameCenter friend with no image setup? " + userProfiles[0].id + " " + userProfiles[0].userName);
			}
			else 
			{
				Debug.Log("Got GameCenter image for: " + userProfiles[0].id + " " + userProfiles[0].userName);
				avatar = userProfiles[0].image;
			}
		}
		
        // Reached after null or empty results too, so error is false there; callers must check
        // avatar for null.
        this.doneLoading = true;
		this.error = false;
    }
}
