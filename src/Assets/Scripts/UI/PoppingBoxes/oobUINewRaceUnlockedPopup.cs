/*
 * One-button popup whose Continue button calls DoBoxClosing, which runs the callback stored by
 * SetBoxClosingCallback, if one is set, and then closes the box.
 */
using UnityEngine;

public class oobUINewRaceUnlockedPopup : oobUIPopup
{
	//boolean to turn on the new class message for test doing
	public const bool raceUnlockTest = false;
	
	oobUIPopup.PopupButtonDelegate boxClosingCallback;
	
	public void Awake()
	{
		base.Awake();
	}
	
	protected override void ButtonOneClicked()
	{
		base.ButtonOneClicked();
	}
	
	public void DoBoxClosing()
	{		
		// The callback runs before CloseBox.
		if(boxClosingCallback != null)
		{			
			boxClosingCallback();
		}
		
		CloseBox();	
	}
	
	public void SetBoxClosingCallback(oobUIPopup.PopupButtonDelegate callback)
	{
		boxClosingCallback = callback;
	}	
	
	public void DoTheSetup(PlayerProfileData playerProfileData)
	{
		SetupComponents(BUTTON_CONFIG.ONE_BUTTON, true);
		
		SetButton1Action(DoBoxClosing);
		
		SetButton1LabelFromKey("Continue");
	}
}
