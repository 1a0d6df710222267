using ManagedSteam.CallbackStructures;
using UnityEngine;

// The Steam side of the friends list: once set up, a change of a Steam friend's name or avatar refreshes the lists.
public static class SteamFriends
{
	private static PlayerProfileData playerProfileData = null;
	private static bool callbackRegistered = false;

	public static void Init(PlayerProfileData profileData)
	{
		if (Steamworks.SteamInterface == null)
		{
			return;
		}
		if (!callbackRegistered)
		{
			Steamworks.SteamInterface.Friends.PersonaStateChange += HandlePersonaStateChange;
			callbackRegistered = true;
		}
		playerProfileData = profileData;
	}

	private static void HandlePersonaStateChange(PersonaStateChange value)
	{
		if (playerProfileData == null)
		{
			return;
		}
		OnPlayerDataChangedParams dataChangedParams = new OnPlayerDataChangedParams();
		dataChangedParams.friendslistChanged = true;
		OOB.BroadcastAll("onPlayerDataChanged", dataChangedParams);
	}
}
