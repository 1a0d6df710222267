using UnityEngine;
using System.Collections.Generic;

public class oobUISinglePlayerRaceList : UIScrollList
{
	// The predefined list item for single player races
	public GameObject listItem;
	// Locked goal icon
	public Texture2D unlockedGoalImage;
	// Achieved goal icon
	public Texture2D achievedGoalImage;
	
	private UIPanel panel;
	private UIButton playButton;
	private oobUISinglePlayerRaceListItem selectedRaceItem;
	
	private void Awake() {
		base.Awake();
		// The UI panel that owns this component
		panel = this.gameObject.transform.parent.GetComponent<UIPanel>();
		
		// Play button is used to confirm your current race selection
		GameObject button = GameObject.Find("/RaceSelectPanel/PlayButton");
		
		if (button != null)
		{
			playButton = button.GetComponent<UIButton>();
			playButton.controlIsEnabled = false;
		}
	}
		
	// Animates to bring this panel on screen
	public void ShowRaceList() {
		panel.StartTransition("Bring In Forward");
	}
	
	// Gets data from PlayerProfileData and populates the list with it.  Also fills out the corresponding race info that should be passed to the subsequent screens
	public void PopulateRaceList() 
	{
		Start();
		ClearList(true); // for now we'll redo the list every time
	
		List<Upgrade> racesList = null;
		List<Upgrade> achievementsList = null;
		PlayerProfileData player = null;
	
		GameObject ppd = GameObject.Find("PlayerProfileData");
		if (ppd)
		{
			player = ppd.GetComponent<PlayerProfileData>();
			racesList = player.GetUpgradesByType(eUpgradeType.RACE_V2);
			eUpgradeType goalType = player.GetGoalTypeByVehicleID(player.CurrentPlayer.GetCurrentVehicleId());
			achievementsList = player.GetUpgradesByType(goalType);
		}
		 
		if (racesList != null) 
		{
			foreach (Upgrade race in racesList) 
			{
				byte goalCount = 0;
				UnlockedUpgrade unlockedRace = player.FindInUnlockedUpgrades(race);
				Upgrade[] achievements = new Upgrade[5];
				bool[] achieved = new bool[5];
				if (achievementsList != null)
				{
					foreach (Upgrade achievement in achievementsList)
					{
						if (achievement.prerequisiteId == race.prerequisiteId)
						{
							achievements[goalCount] = achievement;
							UnlockedUpgrade goalCompleted = player.FindInUnlockedUpgrades(achievement);
                        	if (goalCompleted == null || goalCompleted.isPurchased)
								achieved[goalCount] = true;
							goalCount++;
						}
					}
				}
				
				// Create the new entry in the list
				IUIListObject newItem = (IUIListObject)CreateItem(listItem);
				oobUISinglePlayerRaceListItem raceItem = ((Transform)newItem.transform).GetComponent<oobUISinglePlayerRaceListItem>();
				
				// Fill in the new entry data
				oobUISinglePlayerRaceInfo info = new oobUISinglePlayerRaceInfo(race, unlockedRace != null, achievements, achieved); 
				raceItem.SetRaceInfo(info);
				
				// Set up the display data
				GameObject textObj = ((Transform)newItem.transform).FindChild("raceNameText").gameObject;
				if (textObj)
				{
					textObj.GetComponent<SpriteText>().Text = race.name;
				}
				
				textObj = ((Transform)newItem.transform).FindChild("targetsText").gameObject;
				SpriteText targetsText = textObj.GetComponent<SpriteText>();
				textObj = ((Transform)newItem.transform).FindChild("goalsText").gameObject;
				SpriteText goalsText = textObj.GetComponent<SpriteText>();
				textObj = ((Transform)newItem.transform).FindChild("goal1Icon").gameObject;
				UIButton goal1ImageButton = textObj.GetComponent<UIButton>();
				textObj = ((Transform)newItem.transform).FindChild("goal2Icon").gameObject;
				UIButton goal2ImageButton = textObj.GetComponent<UIButton>();
				
				textObj = ((Transform)newItem.transform).FindChild("backgroundButton").gameObject;
				if (textObj)
				{
					goal1ImageButton.controlIsEnabled = false;
					goal2ImageButton.controlIsEnabled = false;
					
					UIButtonSticky stickyButton = textObj.GetComponent<UIButtonSticky>();
					// If it's not unlocked, then we should make it greyed out and can't be clicked on
					if (unlockedRace == null)
					{
						stickyButton.controlIsEnabled = false;
						goalsText.Text = string.Empty;
						targetsText.Text = string.Empty;
						goal1ImageButton.SetSize(0,0);
						goal2ImageButton.SetSize(0,0);
					}
					else
					{
						if (unlockedRace.isPurchased)
						{
							targetsText.Text = race.description;
							goalsText.Text = "Achieved";
							goal1ImageButton.SetSize(0,0);
							goal2ImageButton.SetSize(0,0);
						}
						else
						{
							targetsText.Text = race.description;
							goal1ImageButton.controlIsEnabled = achieved[0];
							goal2ImageButton.controlIsEnabled = achieved[1];
						}
						stickyButton.controlIsEnabled = true;
					}
				}
			}
		}

	}
	
	public void MoveForInfoPanel() {
		panel.StartTransition(UIPanelManager.SHOW_MODE.BringInBack);
	}
	
	// Called when the user selects one of the list items
	public void SelectedRaceItem(oobUISinglePlayerRaceListItem item) {
		if (selectedRaceItem == item)
			return;
		
		if (selectedRaceItem != null)
			selectedRaceItem.Deactivate();
		
		selectedRaceItem = null;
			
		selectedRaceItem = item;
		
		selectedRaceItem.Activate();
		
		playButton.controlIsEnabled = true;
	}
	
	// Called when the play button is pressed will set the goal and then launch the race
	public void PlayButtonPressed() 
	{
		if (selectedRaceItem)
		{
			string assetName = selectedRaceItem.GetRaceAssetName();
			if (assetName != null)
			{
				SinglePlayer.singlePlayerMode = true;
				SinglePlayer.instance.SetUpRaceGoals(selectedRaceItem.GetRaceUpgradeId(),	// race we are playing (single player just has one race and travels to different maps)
										selectedRaceItem.GetRaceGoalId(0),						// Make sure to pass in any goals we are racing with in this race session
										selectedRaceItem.GetRaceGoalId(1),
										selectedRaceItem.GetRaceGoalId(2),
										selectedRaceItem.GetRaceGoalId(3),
										selectedRaceItem.GetRaceGoalId(4));

				// Load the map and countdown the next set
				SinglePlayer.LoadRaceWithLoadingScreen(assetName);
				LoadingSpinner.ShowIfLoaded();

			}
		}
	}
	
}
