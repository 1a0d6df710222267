/*
 * Shows one color pack for vehicle customization. Selection and preview events from the swatch
 * panel are forwarded to delegates that the owner assigns, as are prev/next pack clicks and hue
 * slider moves, and enabling or disabling the object is reported through ShownOrHidden.
 * ChangeShownPack stores the pack and selection and updates the swatches. It also brings in a
 * purchase sub-panel when the pack's upgrade is locked and has a price, and dismisses it
 * otherwise. Awake finds the purchase widgets by child name, and StartTransition reapplies the
 * stored pack each time the panel is brought in. A purchase goes through a confirmation popup, and
 * the player profile then records the upgrade.
 */
using UnityEngine;

public class oobUIVehicleCustomizeColorPanel : UIPanel 
{
	public delegate void SelectionChangedDelegate(oobUIVehicleCustomizePanel.CustomizationImageIndex newSelection);
	public delegate void PrevColorPackDelegate();
	public delegate void NextColorPackDelegate ();
	public delegate void ShowHideDelegate(bool shown);
	public delegate void CancelButtonDelegete();
	public delegate float HueSliderChangedDelegate(float newSliderPosition, float oldSliderPosition);

	public oobUIVehicleCustomizeColorSwatchPanel swatchPanel;
	public SpriteText titleText;

	public UIButton colorPrevButton;
	public UIButton colorNextButton;
	public UIButton selectedPaintPack;

	private PlayerProfileData _playerProfileData = null;
	/// <summary>
	/// The getters are protected, so only this class and its subclasses can invoke these callbacks,
	/// while outside code can only assign them.
	/// </summary>
	public oobUIVehicleCustomizeColorPanel.SelectionChangedDelegate SelectionChanged {protected get; set;}
	public oobUIVehicleCustomizeColorPanel.SelectionChangedDelegate SelectionPreviewChanged {protected get; set;}
	public oobUIVehicleCustomizeColorPanel.HueSliderChangedDelegate HueSliderChanged{protected get; set;}
	public oobUIVehicleCustomizeColorPanel.CancelButtonDelegete CancelButtonChanged{protected get; set;}
	public oobUIVehicleCustomizeColorPanel.NextColorPackDelegate NextColorPackChanged{ protected get; set;}
	public oobUIVehicleCustomizeColorPanel.PrevColorPackDelegate PrevColorPackChanged{ protected get; set;}
	public oobUIVehicleCustomizeColorPanel.ShowHideDelegate ShownOrHidden{ protected get; set;}

	// Current pack info
	oobUIVehicleCustomizeData.ColorSet currentPack = null;
	oobUIVehicleCustomizePanel.CustomizationImageIndex currentSelectedItem;
	/// <summary>
	/// Holds the value last returned by HueSliderChanged, which is passed back as the old position
	/// on the next slider move.
	/// </summary>
	float hueSliderPosition;

	// Purchase panel info
	UIPanel purchasePanel = null;
	UIButton purchaseButton = null;
	UIButton purchaseCashIcon = null;
	UIButton purchaseCoinIcon = null;

	void Awake()
	{
		if (swatchPanel != null) {
			swatchPanel.SelectionChanged = SelectionChangedCallback;
			swatchPanel.SelectionPreviewChanged = SelectionPreviewCallback;
		}

		if(colorPrevButton != null) {
			colorPrevButton.AddValueChangedDelegate(ColorPackPrevClicked);
		}

		if(colorNextButton != null) {
			colorNextButton.AddValueChangedDelegate(ColorPackNextClicked);
		}

		// The purchase widgets are found by child name. If any one is missing, its field stays
		// null and the steps that use it are skipped.
		Transform purchase = transform.FindChild("Purchase");
		if(purchase != null) {
			purchasePanel = purchase.GetComponent<UIPanel>();
			Transform purchButtonTr = purchase.FindChild("PurchaseButton");
			if(purchButtonTr != null) {
				purchaseButton = purchButtonTr.GetComponent<UIButton>();
				Transform coin = purchButtonTr.FindChild("CoinIcon");
				if(coin != null) {
					purchaseCoinIcon = coin.GetComponent<UIButton>();
				}
				Transform cash = purchButtonTr.FindChild("CashIcon");
				if(cash != null) {
					purchaseCashIcon = cash.GetComponent<UIButton>();
				}
			}
		}
	}

	private PlayerProfileData PlayerProfileData {

		get {
			// The player profile is looked up lazily by root path and cached. If the object isn't
			// found, the field stays null and the search runs again on the next access.
			if (_playerProfileData == null) {
				GameObject ppdObject = GameObject.Find("/PlayerProfileData");
				if (ppdObject) {
					_playerProfileData = ppdObject.GetComponent<PlayerProfileData>();
				}
			}

			return _playerProfileData;
		}
	}
		
	public override void Start()
	{
		// Leaving early once started means the panel is dismissed only on its first Start, so it
		// begins hidden.
		if (m_started) return;
		
		base.Start();
		Dismiss();
	}
	
	public void SetTitle(string title)
	{
		if(titleText != null) {
			titleText.Text = title;
		}
	} 

	public void OnEnable()
	{
		if(ShownOrHidden != null) {
			ShownOrHidden(true);
		}
	}
	
	public void OnDisable()
	{
		if(ShownOrHidden != null) {
			ShownOrHidden(false);
		}
	}

	public override void StartTransition(UIPanelManager.SHOW_MODE transitionMode)
	{
		base.StartTransition(transitionMode);
		// Reapplying on bring-in refreshes the swatches and the purchase state. If no pack has
		// been shown yet, currentPack is null and ChangeShownPack returns at once.
		if(transitionMode == UIPanelManager.SHOW_MODE.BringInForward || transitionMode == UIPanelManager.SHOW_MODE.BringInBack)
		{
			ChangeShownPack(currentPack, hueSliderPosition, currentSelectedItem);
		}
	}

	public void PopulateAndBringInForwardREMOVEME(oobUIVehicleCustomizeData.ColorSet pack, float packHueSlider, oobUIVehicleCustomizePanel.CustomizationImageIndex selectedItem)
	{
		if(pack == null) {
			return;	
		}

		ChangeShownPack(pack, packHueSlider, selectedItem);
		BringIn();
	}

	public void SetColorSetCount(int numColorSets) {
	}

	public void ChangeShownPack(oobUIVehicleCustomizeData.ColorSet pack, float packHueSlider, oobUIVehicleCustomizePanel.CustomizationImageIndex selectedItem) {
		if(pack == null) {
			return;
		}
		currentPack = pack;
		currentSelectedItem = selectedItem;

		if(swatchPanel != null) {
			swatchPanel.ChangeShownColorSet(pack, selectedItem);
		}	

		if(purchasePanel != null) {	
			// All three must hold: a positive upgradeId, no unlocked entry for it, and a nonzero
			// price. For example, upgradeId 0 skips the lookup and goes to the dismiss branch. The
			// panel is brought in only while this panel's object is active.
			if(pack.upgradeId > 0 && PlayerProfileData.FindInUnlockedUpgrades(pack.upgradeId) == null && SetPurchasePrice(pack.upgradeId)) {
					if(gameObject.active){
						purchasePanel.BringIn();
					}
			}
			else if(purchasePanel.gameObject.activeSelf){
					purchasePanel.Dismiss();
			} 
		}    

		// The pack needs at least one color, because its first color tints the selected-pack
		// button.
		selectedPaintPack.Color = currentPack.colors [0].color;
	}

	public void ChangeSelectedItem(oobUIVehicleCustomizePanel.CustomizationImageIndex selectedItem)
	{
		currentSelectedItem = selectedItem;
		swatchPanel.ChangeSelectedItem(selectedItem);
	}


	/// <summary>
	/// Returns true once the button shows a price, and the coin cost takes precedence. With
	/// purchaseCost 100 and hardCashCost 5, it shows "100" with the coin icon. With purchaseCost 0
	/// and hardCashCost 5, it shows "5" with the cash icon. With both at 0, it returns false,
	/// although the button's Data and delegate are already set.
	/// </summary>
	public bool SetPurchasePrice(int upgradeId)
	{
		Upgrade upgrade = PlayerProfileData.GetUpgrade(upgradeId);
		
		if(purchaseButton != null) {
			purchaseButton.Data = upgrade;
			purchaseButton.SetValueChangedDelegate(PurchaseButtonPressedDelegate);
			purchaseButton.scriptWithMethodToInvoke = null;

			string costStr = upgrade.hardCashCost.ToString();
			if(upgrade.purchaseCost != 0){
				if(purchaseCashIcon != null) {
					purchaseCashIcon.Hide(true);
				}
				if(purchaseCoinIcon != null) {
					purchaseCoinIcon.Hide(false);
				}
				costStr = upgrade.purchaseCost.ToString();
			}
			else if(upgrade.hardCashCost != 0){
				if(purchaseCashIcon != null) {
					purchaseCashIcon.Hide(false);
				}
				if(purchaseCoinIcon != null) {
					purchaseCoinIcon.Hide(true);
				}
			}
			else {
				return false;
			}
			purchaseButton.Text = costStr;
			return true;
		}
		return false;
	}
	private void PurchaseButtonPressedDelegate(IUIObject button)
	{
		// The upgrade comes from the Data that SetPurchasePrice stored on the button. The purchase
		// counts as cash whenever hardCashCost is positive, even if purchaseCost is also nonzero.
		Upgrade upgrade = (Upgrade)((UIButton)button).Data;
		oobUIPopupPurchaseConfirm popup = new oobUIPopupPurchaseConfirm();
		popup.CashPurchaseConfirmationPopupFlow(PlayerProfileData, upgrade, (upgrade.hardCashCost > 0), PurchaseUnlockedItemPostConfirmation);

	}	

	private void PurchaseUnlockedItemPostConfirmation(Upgrade confirmedUpgrade, bool cashPurchase)
	{
		// Runs only after the popup confirms. The purchase panel isn't refreshed here.
		PlayerProfileData.PurchaseUpgrade(confirmedUpgrade, cashPurchase);
	}

	public void CancelButtonClicked()
	{
		// The owner is notified before the panel dismisses itself.
		CancelButtonChanged();	
		Dismiss();
	}
	
	private void SelectionChangedCallback(oobUIVehicleCustomizePanel.CustomizationImageIndex newSelection) {
		SelectionChanged(newSelection);
	}

	private void SelectionPreviewCallback(oobUIVehicleCustomizePanel.CustomizationImageIndex newSelection) {
		if(SelectionPreviewChanged != null) {
			SelectionPreviewChanged(newSelection);
		}
	}

	void hueBarSliderMoved(IUIObject obj)
	{
		// get the value and pass it on to the hue slider listener
		UISlider slider = (UISlider)obj;
		float yPct = slider.Value;

		if(HueSliderChanged != null) {
			// The listener receives the new and old positions and returns the value to keep, which
			// can differ from the raw slider value.
			hueSliderPosition = HueSliderChanged(yPct, hueSliderPosition);
		}
	}
	
	void ColorPackPrevClicked(IUIObject obj) {
		// The clicked object is ignored, so the owner's delegate decides which pack comes next.
		PrevColorPackChanged();
	}	

	void ColorPackNextClicked(IUIObject obj) {
		NextColorPackChanged();
	}
}
