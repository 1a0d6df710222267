// The race shown by a race list item.
public interface IUIRaceInfoData
{
	string GetRaceAssetName();
	int GetRaceUpgradeId();
	bool GetUnlocked();
}
