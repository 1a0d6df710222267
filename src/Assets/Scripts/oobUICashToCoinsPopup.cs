/*
 * Runs a panel that offers two fixed cash-to-coins conversions and routes the player's choice
 * through a confirmation popup. Awake wires each child button to a method of this script by name,
 * finds the purchase-cash panel and points the screen placers at the UI camera, and Start then
 * dismisses the panel so it waits hidden until Show brings it in. A selection instantiates a
 * two-button popup from a prefab and picks its text and actions by comparing the price with the
 * player's current cash. Accepting converts the stored amount through PlayerProfileData; on a
 * shortage, accepting closes this panel and opens the purchase-cash panel instead.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class oobUICashToCoinsPopup : MonoBehaviour {

	//Screen Objects
	private UIButton background;

	//Controls
	private UIButton cancel;
	/// <summary>
	/// Each name is both a child object to look up and the method the button invokes, so a new
	/// entry needs a child and a method with that same name.
	/// </summary>
	private static readonly string[] buttonNames = {"selection1", "selection2"};

	// Used when overlaying additional confirmation buttons that support this flow.
	private oobUIPopup confirmPopup;

	//reference to confirm purchase box
	private garsavelUIPurchaseCashPopup purchaseCashPopup;

	/// <summary>
	/// Holds the cash price of the last selection so AcceptConfirmPopup, called later through the
	/// popup delegate, knows what to convert; each ShowConfirmPopup overwrites it.
	/// </summary>
	private int amountCash;

	public void Show() 
	{
		// Relies on Awake having found the background; it is stretched to the current screen width
		// each time the panel is shown.
		background.width = Screen.width; 
		gameObject.GetComponent<UIPanel>().StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
	}

	void Awake() {
		
		foreach(string buttonName in buttonNames)
		{
			UIButton button = transform.Find(buttonName).GetComponent<UIButton>();
			button.scriptWithMethodToInvoke = this;
			button.methodToInvoke = buttonName;
		}

		cancel = transform.Find("cancel").GetComponent<UIButton>();
		cancel.scriptWithMethodToInvoke = this;
		cancel.methodToInvoke = "CancelClicked";
		
		background = transform.Find("background").GetComponent<UIButton>();
		
		GameObject go = GameObject.Find ("PurchaseCashPopup");
		if(go != null)
		{
			purchaseCashPopup = go.GetComponent<garsavelUIPurchaseCashPopup>();
		}

		Camera camera = GameObject.Find("oobUICamera").GetComponent<Camera>();
		// The true argument includes inactive children, so placers under hidden parts of the panel
		// also get the UI camera.
		Component[] array = GetComponentsInChildren(typeof(EZScreenPlacement), true);
		foreach(EZScreenPlacement placer in array) {
			placer.renderCamera = camera;	
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		// Dismissed at startup so the panel starts hidden.
		GetComponent<UIPanel>().StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
	}

	//------------------------------

	void selection1()
	{
		ShowConfirmPopup(10,10000);
	}

	void selection2()
	{
		ShowConfirmPopup (20,20000);
	}
						
	void ShowConfirmPopup( int cash, int coins ) {
		oobUIPopup.BUTTON_CONFIG config = oobUIPopup.BUTTON_CONFIG.TWO_BUTTONS;
		
		Object popupPrefab = SystemAssets.Load("UI/Common/oobUIPopup") ;
		
		amountCash = cash;
		GameObject popupGo = Instantiate(popupPrefab, new Vector3(0,0,0), Quaternion.identity ) as GameObject ;
		popupGo.name = "oobUIPopup";
		confirmPopup = popupGo.GetComponent<oobUIPopup>();
		
		confirmPopup.SetupComponents( config, true ) ;
		
		// Stays 0 when no PlayerProfileData object exists, so any positive price falls into the
		// not-enough-cash branch.
		int pCash = 0;
		
		GameObject pProfile = GameObject.Find("PlayerProfileData") ;
		if (pProfile != null ) {
			PlayerProfileData profileData = pProfile.GetComponent<PlayerProfileData>() ;
			
			pCash = profileData.CurrentPlayer.GetCash();
		}
		
		//check to see how much the player has to decide
		//which popup to use
		if(cash <= pCash) {
			confirmPopup.SetTitle("CASH TO COINS?");
			confirmPopup.SetText("Do you want to convert " + cash + " cash to " + coins + " coins?\nCoins cannot be converted back to cash once you have done this.");
			confirmPopup.SetButton1Label("YES PLEASE");
			confirmPopup.SetButton1Action(new oobUIPopup.PopupButtonDelegate( AcceptConfirmPopup ));

			confirmPopup.SetButton2Label("NO THANKS");
			confirmPopup.SetButton2Action(new oobUIPopup.PopupButtonDelegate( DeclineConfirmPopup ));
		}
		else {
			confirmPopup.SetTitle("NOT ENOUGH CASH");
			confirmPopup.SetText("You don't have enough cash to do that.  Would you like to get some more cash?");
			confirmPopup.SetButton1Label("YES PLEASE");
			confirmPopup.SetButton1Action(new oobUIPopup.PopupButtonDelegate( AcceptMoreCashPopup ));
			
			confirmPopup.SetButton2Label("NO THANKS");
			confirmPopup.SetButton2Action(new oobUIPopup.PopupButtonDelegate( DeclineConfirmPopup ));
		}
	}

	void AcceptConfirmPopup() {
		confirmPopup.CloseBox();
		GameObject pProfile = GameObject.Find("PlayerProfileData") ;
		if (pProfile != null ) {
			PlayerProfileData profileData = pProfile.GetComponent<PlayerProfileData>() ;
			profileData.ConvertCashToCoins(amountCash);
		}
	}

	void DeclineConfirmPopup() {
		confirmPopup.CloseBox();
	}

	void AcceptMoreCashPopup() {
		confirmPopup.CloseBox();
		// Both the popup and this panel are dismissed before the purchase panel is shown.
		CloseBox();
		purchaseCashPopup.Show(false);
	}

	void CancelClicked() 
	{
		CloseBox();
	}
	
	public void CloseBox() 
	{
		gameObject.GetComponent<UIPanel>().StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
	}
	
}
