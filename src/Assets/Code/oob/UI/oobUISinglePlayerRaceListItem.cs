using UnityEngine;

/// <summary>
/// A list entry for one race that keeps the IUIRaceInfoData given by SetRaceInfo and forwards
/// queries to it. When pressed, it reports to the RaceList object so that list can switch the
/// selection, which calls Activate and Deactivate on the cached background button.
/// </summary>
public class oobUISinglePlayerRaceListItem : UIListItemContainer
{
	private IUIRaceInfoData raceInfo;
	private UIButtonSticky backgroundButton;
	
	public void SetRaceInfo(IUIRaceInfoData raceInfo)
	{
		this.raceInfo = raceInfo;
	}
	
	public string GetRaceAssetName()
	{
		return raceInfo.GetRaceAssetName();
	}
	
	public int GetRaceUpgradeId()
	{
		return raceInfo.GetRaceUpgradeId();
	}
	
	public int GetRaceGoalId(int i)
	{
		// This only works when the stored data is an oobUISinglePlayerRaceInfo; with any other
		// type the cast gives null.
		return (raceInfo as oobUISinglePlayerRaceInfo).GetRaceGoalId(i);
	}
	
	private void Awake()
	{
		base.Awake();
		backgroundButton = transform.FindChild("backgroundButton").GetComponent<UIButtonSticky>();
	}
	
	// Called when this item is selected
	private void ItemButtonPressed()
	{
		GameObject raceManager = GameObject.Find("/RaceSelectPanel/RaceListPanel/RaceList");
		if (raceManager)
		{
			oobUISinglePlayerRaceList raceList = raceManager.GetComponent<oobUISinglePlayerRaceList>();
			raceList.SelectedRaceItem(this);
		}
	}
	
	public void Activate()
	{
		backgroundButton.Activate();
	}
	
	public void Deactivate()
	{
		backgroundButton.Deactivate();
	}
}
