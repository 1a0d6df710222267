/*
 * Race-list data for joining one friend's match; it keeps the friend, whose session
 * PlayButtonPressed joins, and reports empty asset name, upgrade id -1 and unlocked.
 */
using UnityEngine;

public class oobUIFriendsMatchRaceInfo : IUIRaceInfoData
{
	public readonly PlayerFacebookFriend friend;

	public oobUIFriendsMatchRaceInfo(PlayerFacebookFriend friend)
	{
		this.friend = friend;
	}

	public string GetRaceAssetName()
	{
		return string.Empty;
	}
	
	public int GetRaceUpgradeId()
	{
		return -1;
	}
	
	public bool GetUnlocked()
	{
		return true;
	}
}
