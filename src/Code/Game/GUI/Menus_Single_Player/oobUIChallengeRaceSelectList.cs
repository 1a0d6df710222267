/*
 * Runs a single-player challenge race picker. Awake finds the child horizontal race list, and
 * showing the panel reports a garage action to the server. RaceSelected records the chosen race
 * and fills that item's localized name and description. PlayButtonPressed reads selectedRaceItem,
 * so a race must be selected before play is pressed.
 */
using UnityEngine;

public class oobUIChallengeRaceSelectList : oobUISinglePlayerPanel
{
	private UISpriteButton spriteButton;

	private UIButton spriteButtonButton;
	private garsavelUIVehicleUpgradeBar vehicleSelectUpgradeBar;
	
	private int currentVehicleID;

	private void Awake()
	{
		raceSelectList = gameObject.GetComponentInChildren<oobUIHorizontalRaceList>();		
	}
	
	public override void PopulateAndBringInForward(bool isChallenge, bool bringIn=true)
	{
		base.PopulateAndBringInForward(isChallenge, bringIn);
		
		// store the state.
		GameObject profileData = GameObject.Find("PlayerProfileData");
		if (profileData != null) 
		{
			PlayerProfileData playerData = profileData.GetComponent<PlayerProfileData>();
			playerData.SendPlayerActionToServer( "Garage", "ChallengeNewRaceSel");
		}
		
	}

	public void SetTexture(Texture2D texture)
	{
		spriteButton.multipleFramesInImage = false;
		spriteButton.SetTexture( texture);
	}

	private void RaceSelected(oobUIRacelistItem selectedItem)
	{
		if(selectedItem != null)
		{
			oobUISinglePlayerRaceInfo raceInfo = (oobUISinglePlayerRaceInfo)selectedItem.Data;
			string race = raceInfo.race.assetName;
			
			// Only a newly chosen race updates the text; picking the same asset name again changes
			// nothing.
			if(currentRace == null || !currentRace.Equals(race))
			{
				currentRace = race;
				selectedRaceItem = raceInfo;
				// update the UI for this new race clicked on
				selectedItem.raceNameText.Text = Language.Get(raceInfo.race.name);
				selectedItem.raceDescriptionText.Text = Language.Get(raceInfo.race.description);
				
			}
		}
	}
	
	public override void PlayButtonPressed()
	{
		base.PlayButtonPressed();
		
		RaceResults results = new RaceResults();
		
		GameObject profdata = GameObject.Find("PlayerProfileData");
		// Unlike PopulateAndBringInForward, there is no null check, so a missing PlayerProfileData
		// object throws here.
		PlayerProfileData profileData = profdata.GetComponent<PlayerProfileData>();
		
		Upgrade vehicle = profileData.GetUpgrade(profileData.CurrentPlayer.GetCurrentVehicleId());
		
		results.raceName 	= selectedRaceItem.race.assetName;
		results.vehicle 	= vehicle.assetName;
		
		// Starts the challenge with an empty configuration and flags the next race as its first.
		SinglePlayer.instance.challengeConfig = new ChallengeConfig(null, null, null, null, 0);
		SinglePlayer.instance.firstChallengeModeRace = true;
		
		profileData.SendPlayerActionToServer("Garage", "ChallengeNewRacePost");
		
	}
}
