using UnityEngine;
using Xunit;

// The garage screens as their scenes would hold them: the panels the code finds, built here, driven by frames and
// the messages the EZ GUI controls send.
[Collection("engine")]
public class GarageTests
{
	public GarageTests()
	{
		StandInEngine.Reset();
	}

	// The race select panel as the list reports to it.
	private class RaceSelectPanelProbe : oobUISinglePlayerPanel
	{
		public oobUISinglePlayerRaceInfo Selected
		{
			get { return selectedRaceItem; }
		}
	}

	private static Upgrade Race(int id, string assetName)
	{
		Upgrade race = new Upgrade();
		race.id = id;
		race.assetName = assetName;
		race.name = assetName;
		race.type = eUpgradeType.RACE_V2;
		return race;
	}

	private static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
		{
			StandInEngine.RunFrame();
		}
	}

	// J16: the race list shows one poster per race, locked when the race is not unlocked; selecting an open race pops
	// its poster out and hands the race to the panel, a locked one is passed over.
	[Fact]
	public void RaceListShowsPostersLockedByRaceAndSelectsOnlyOpenOnes()
	{
		GameObject panelObject = new GameObject("RaceSelectPanel");
		GameObject listObject = new GameObject("RaceSelect");
		listObject.transform.parent = panelObject.transform;
		listObject.AddComponent<EZScreenPlacement>();
		GameObject scrollObject = new GameObject("ScrollList");
		scrollObject.transform.parent = listObject.transform;
		scrollObject.AddComponent<UIScrollList>();
		GameObject template = new GameObject("RaceSelectItem");
		template.transform.parent = panelObject.transform;
		template.AddComponent<UIListItemContainer>();
		oobUIRacelistItem templateItem = template.AddComponent<oobUIRacelistItem>();
		templateItem.lockedIcon = new GameObject("LockIcon");
		templateItem.lockedIcon.transform.parent = template.transform;

		oobUIHorizontalRaceList raceList = listObject.AddComponent<oobUIHorizontalRaceList>();
		raceList.gameObjectWithMethodToInvoke = panelObject;
		raceList.methodToInvoke = "RaceSelected";
		raceList.deselectMethodToInvoke = "RaceDeselected";
		RaceSelectPanelProbe panel = panelObject.AddComponent<RaceSelectPanelProbe>();

		oobUISinglePlayerRaceInfo openRace = new oobUISinglePlayerRaceInfo(Race(10, "race_docks"), true, null, null);
		oobUISinglePlayerRaceInfo lockedRace = new oobUISinglePlayerRaceInfo(Race(11, "race_canyon"), false, null, null);
		oobUIRacelistItem openItem = raceList.AddRace(openRace, null);
		oobUIRacelistItem lockedItem = raceList.AddRace(lockedRace, null);
		Frames(1);

		Assert.Equal(2, raceList.scrollList.Count);
		Assert.False(openItem.locked);
		Assert.True(lockedItem.locked);
		Assert.True(lockedItem.lockedIcon.activeSelf);

		raceList.RaceSelectedNew(openItem);
		Frames(3);
		Assert.True(raceList.CheckIfItemIsSelected(openItem));
		Assert.Same(openRace, panel.Selected);
		Assert.True(openItem.transform.localScale.x > 1f);

		raceList.RaceSelectedNew(lockedItem);
		Frames(3);
		Assert.True(raceList.CheckIfItemIsSelected(openItem));
		Assert.Same(openRace, panel.Selected);
	}
}
