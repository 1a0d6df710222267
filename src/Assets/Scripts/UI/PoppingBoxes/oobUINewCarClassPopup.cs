using UnityEngine;

public class oobUINewCarClassPopup : oobUIPopup
{
	//boolean to turn on the new class message for test doing
	public const bool newClassTest = false;
	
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
		CloseBox();	
	}
	
	public void DoTheSetup(PlayerProfileData playerProfileData)
	{
		SetupComponents(BUTTON_CONFIG.ONE_BUTTON, true);
		
		SetButton1Action(DoBoxClosing);
		
		SetButton1LabelFromKey("Continue");
	}
}
