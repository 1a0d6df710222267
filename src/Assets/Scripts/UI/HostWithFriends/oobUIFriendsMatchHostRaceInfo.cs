/// <summary>
/// Race-list data for the host-a-friends-match entry: empty asset name, upgrade id -1, and
/// GetUnlocked returns true.
/// </summary>
public class oobUIFriendsMatchHostRaceInfo : IUIRaceInfoData
{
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
