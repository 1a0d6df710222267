/*
 * A popup shown after an achievement that offers to share a story through FacebookFeed. Callers
 * set the feed strings and, if wanted, the title and description keys, then call DoTheSetup, which
 * reads those fields. When PlayerProfileData.steam and mobile are both false it shows Tell Friends
 * and Close; otherwise it shows only Close.
 */
using UnityEngine;


public class oobUITellFriendsPopup : oobUIPopup
{
	private string tfName;
	private string tfCaption;
	private string tfDescription;
	
	private string popupTitle = "Good Job!";
	private string popupDescription = "Tell your friends what you did";
	
	
	public void Awake() {
		base.Awake();
	}
	
	protected override void ButtonOneClicked()
	{
		base.ButtonOneClicked();
	}
	
	public void SetTellFriendsStrings(string name, string caption, string description) {
		tfName = name;
		tfCaption = caption;
		tfDescription = description;
	}
	
	public void DoTellFriends() {
		GameObject ppdObj = GameObject.Find("PlayerProfileData");
		if (ppdObj)
		{
			// Full screen is left before the feed dialog opens, and the dialog is given DoClose as
			// its callback.
			ResolutionWatcher resWatch = GameObject.Find("oobUICamera").GetComponent<ResolutionWatcher>();
			resWatch.ExitFullScreen();
			
			PlayerProfileData ppd = ppdObj.GetComponent<PlayerProfileData>();
			FacebookFeed.GetInstance().PublishFeedStoryDialogOpen(ppd, tfName, tfCaption, tfDescription, DoClose);
		}
	}
	
	public void SetPopupStrings(string title, string desc) {
		popupTitle = title;
		popupDescription = desc;
	}
	
	public void DoClose() {
		CloseBox();
	}
	
	public void DoTheSetup() {
		SetTitleFromKey(popupTitle);
		SetTextFromKey(popupDescription);
		
		if(PlayerProfileData.steam==false && PlayerProfileData.mobile==false)
		{
			SetupComponents(BUTTON_CONFIG.TWO_BUTTONS, true);
			SetButton2LabelFromKey("Close");
			SetButton2Action(DoClose);
			
			SetButton1LabelFromKey("Tell Friends");
			SetButton1Action(DoTellFriends);
		}
		else
		{
			SetupComponents(BUTTON_CONFIG.ONE_BUTTON, true);
			SetButton1LabelFromKey("Close");
			SetButton1Action(DoClose);
		}
	}
	
	private void LateUpdate() {
		// Reapplied every frame after other updates so the blocker keeps its color without fading.
		OverrideBlockerColorNoFade(blocker);
	}
}
