/*
 * Drives the panel for choosing a stripe or decal pack. It switches between a purchase view and an
 * image-select view, hosts a color popup built from a prefab, and shows the pack name and price
 * from PlayerProfileData. currentPanel records the view last requested, so OnEnable can rebuild it
 * when the object is enabled again. The Show methods animate child panels only while the game
 * object is active, but always update the selectedColor button. A purchase runs from
 * SetPurchasePrice through the button's value-changed delegate and a confirmation popup to
 * PlayerProfileData.PurchaseUpgrade. playerProfileData must be assigned before SetPackName or
 * SetPurchasePrice.
 */
using UnityEngine;

public class oobUIVehicleCustomizeDecalOrStripePanel : UIPanel
{
	const bool allowPreview = true;

	enum ePanel
	{
		Purchase,
		ImageSelect
	}

	public GameObject colorSelectPrefab;

	public UIButton selectedColor;
	public SpriteText packName;
	[System.NonSerialized]
	public SpriteText descriptionText;
	[System.NonSerialized]
	public oobUIVehicleCustomizeSwatchPanel imageSelect;
	[System.NonSerialized]
	public oobUIVehicleCustomizeColorPanel colorSelect;
	[System.NonSerialized]
	public UIPanel purchasePanel;
	[System.NonSerialized]
	public UIButton purchasePriceCashButton;
	[System.NonSerialized]
	public UIButton purchaseButton;

	[System.NonSerialized]
	public UIRadioBtn selectedImage;

	[System.NonSerialized]
	public PlayerProfileData playerProfileData;

	/// <summary>
	/// Starts as Purchase, the enum's zero value, until a Show method changes it.
	/// </summary>
	ePanel currentPanel;
	/// <summary>
	/// Kept so OnEnable can restore the image view with the same color-button visibility.
	/// </summary>
	bool selectableColor;

	void Awake()
	{
		// Path lookup through the Pack child; the arrows in SetPackName are siblings of this Name
		// object.
		Transform titleTransform = transform.Find("Pack/Name");
		if (titleTransform != null)
		{
			packName = titleTransform.GetComponent<SpriteText>();
		}

		Transform descriptionTransform = transform.FindChild("Description");
		if (descriptionTransform != null)
		{
			descriptionText = descriptionTransform.GetComponent<SpriteText>();
		}

		Transform imageSelectTransform = transform.FindChild("ImageSelect");
		if (imageSelectTransform != null)
		{
			imageSelect = imageSelectTransform.GetComponent<oobUIVehicleCustomizeSwatchPanel>();
		}

		if (colorSelectPrefab != null)
		{
			// The popup is created at runtime and parented here, so it moves and enables with this
			// panel.
			GameObject colorSelectPopup = Instantiate(colorSelectPrefab) as GameObject;
			if (colorSelectPopup)
			{
				colorSelectPopup.name = "ColorSelect";
				colorSelectPopup.transform.parent = this.transform;

				colorSelect = colorSelectPopup.GetComponent<oobUIVehicleCustomizeColorPanel>();
				colorSelect.SetTitle("Color");
				// Closing the popup only restores the selectedColor button; it does not change
				// currentPanel.
				colorSelect.CancelButtonChanged = ColorSelectPopupClosed;
			}
		}

		Transform purchaseTransform = transform.FindChild("Purchase");
		if (purchaseTransform != null)
		{
			purchasePanel = purchaseTransform.GetComponent<UIPanel>();

			Transform priceCashTransform = purchaseTransform.FindChild("PriceCash");
			purchasePriceCashButton = priceCashTransform.GetComponent<UIButton>();

			Transform purchaseButtonTransform = purchaseTransform.FindChild("PurchaseButton");
			purchaseButton = purchaseButtonTransform.GetComponent<UIButton>();
		}

		selectedColor.scriptWithMethodToInvoke = this;
		selectedColor.methodToInvoke = "SelectedColorButtonPressed";
	}

	/// <summary>
	/// Replays the last requested view, because Show calls made while inactive skipped the panel
	/// transitions.
	/// </summary>
	void OnEnable()
	{
		switch (currentPanel)
		{
			case ePanel.Purchase:
				ShowPurchasePanel();
				break;

			case ePanel.ImageSelect:
				ShowImageSelectPanel(selectableColor);
				break;
		}
	}

	public void ShowPurchasePanel()
	{
		currentPanel = ePanel.Purchase;
		if (gameObject.active)
		{
			if (purchasePanel != null)
			{
				purchasePanel.BringIn();
			}
			imageSelect.BringIn();
			colorSelect.Dismiss();
		}
		// No color editing is offered while the pack is unpurchased.
		selectedColor.Hide(true);
	}

	public void ShowImageSelectPanel(bool selectableColor)
	{
		this.selectableColor = selectableColor;

		currentPanel = ePanel.ImageSelect;
		if (gameObject.active)
		{
			if (purchasePanel != null)
			{
				purchasePanel.Dismiss();
			}
			imageSelect.BringIn();
			// Sends the color popup off with the DismissBack transition instead of a plain
			// Dismiss.
			colorSelect.StartTransition(UIPanelManager.SHOW_MODE.DismissBack);
		}
		selectedColor.controlIsEnabled = true;
		// The color button appears only for packs whose images take a color.
		selectedColor.Hide(!selectableColor);
	}

	public void ShowColorSelectPopup()
	{
		if (gameObject.active)
		{
			if (purchasePanel != null)
			{
				purchasePanel.Dismiss();
			}
			colorSelect.BringIn();
		}
		// Disabled while the popup is open so the button cannot reopen it; ColorSelectPopupClosed
		// enables it again.
		selectedColor.controlIsEnabled = false;
		selectedColor.Hide(false);
	}

	public void ColorSelectPopupClosed()
	{
		selectedColor.controlIsEnabled = true;
		selectedColor.Hide(false);
	}

	/// <summary>
	/// Both arrow buttons beside the name, the "Left" and "Right" children of its parent, are
	/// hidden unless showArrows is set.
	/// </summary>
	public void SetPackName(oobUIVehicleCustomizeData.CustomizationPack pack, bool showArrows)
	{
		Upgrade itemProps = playerProfileData.GetUpgrade(pack.upgradeId);
		packName.Text = itemProps.name;

		// Show/hide the arrows
		Transform rightArrow = packName.gameObject.transform.parent.transform.Find("Left");
		if (rightArrow != null)
		{
			rightArrow.gameObject.GetComponent<UIButton>().Hide(!showArrows);
		}

		Transform leftArrow = packName.gameObject.transform.parent.transform.Find("Right");
		if (leftArrow != null)
		{
			leftArrow.gameObject.GetComponent<UIButton>().Hide(!showArrows);
		}
	}

	public void SetPackDescription(oobUIVehicleCustomizeData.CustomizationPack pack)
	{

	}

	/// <summary>
	/// Returns false when neither price is set. For example, hardCashCost 50 shows "50";
	/// hardCashCost 0 with purchaseCost 200 disables the cash button and shows "200"; both 0 shows
	/// "0" and returns false. The purchase button is wired in every case.
	/// </summary>
	public bool SetPurchasePrice(int upgradeId)
	{
		bool foundValue = true;

		Upgrade itemProps = playerProfileData.GetUpgrade(upgradeId);

		purchasePriceCashButton.Hide(false);

		string priceText = itemProps.hardCashCost.ToString();
		if( itemProps.hardCashCost == 0 )
		{
			if( itemProps.purchaseCost > 0 )
			{
				// In-Game Gold
				purchasePriceCashButton.SetControlState(  UIButton.CONTROL_STATE.DISABLED );
				priceText = itemProps.purchaseCost.ToString();
			}
			else
			{
				// Item might be a recipe...
				foundValue = false;
			}
		}

		purchasePriceCashButton.Text = priceText;
		purchaseButton.Data = itemProps;
		// The press is routed to the delegate, and the by-name target is cleared so it does not
		// also fire.
		purchaseButton.SetValueChangedDelegate(PurchaseButtonPressedDelegate);
		purchaseButton.scriptWithMethodToInvoke = null;

		return foundValue;
	}

	private void PurchaseButtonPressedDelegate(IUIObject button)
	{
		oobUIPopupPurchaseConfirm confirmationPopup = new oobUIPopupPurchaseConfirm();
		// Data holds the Upgrade stored by SetPurchasePrice.
		Upgrade upgradeToPurchase = (Upgrade)((UIButton)button).Data;

		confirmationPopup.CashPurchaseConfirmationPopupFlow( 
			playerProfileData,
			upgradeToPurchase, //showing confirmation for cash
			upgradeToPurchase.hardCashCost > 0, //primary hard currency purchase
			PurchaseUnlockedItemPostConfirmation );
	}

	/// <summary>
	/// Runs after the player confirms and passes the choice on to the profile purchase.
	/// </summary>
	private void PurchaseUnlockedItemPostConfirmation(
		Upgrade confirmedUpgrade, //a reference to the upgrade that was confirmed
		bool cashPurchase) //whether the confirmed upgrade was a "cash purchase" or "remote buy"
	{
		playerProfileData.PurchaseUpgrade(confirmedUpgrade, cashPurchase);
	}

	public void ChangeImageSelectShownPanel(oobUIVehicleCustomizeData.CustomizationPack pack, oobUIVehicleCustomizePanel.CustomizationImageIndex currentSelectedItem)
	{
		imageSelect.ChangeShownPack(pack, currentSelectedItem);
	}

	public void ChangeImageSelectSelectedItem(oobUIVehicleCustomizePanel.CustomizationImageIndex newSelectedItem)
	{
		imageSelect.ChangeSelectedItem(newSelectedItem);
	}

	public void ChangeShownColorSet(oobUIVehicleCustomizeData.ColorSet colorSet, float packHueSlider, oobUIVehicleCustomizePanel.CustomizationImageIndex currentSelectedItem)
	{
		colorSelect.ChangeShownPack(colorSet, packHueSlider, currentSelectedItem);
	}

	public void ChangeSelectedItemImage(oobUIVehicleCustomizeData.CustomizationPack pack, oobUIVehicleCustomizePanel.CustomizationImageIndex newSelectedItem)
	{
	}

	public void ChangeSelectedColor(oobUIVehicleCustomizeData.ColorSet colorSet, oobUIVehicleCustomizePanel.CustomizationImageIndex newSelectedItem)
	{
		// Keeps the index inside the set, e.g. index 7 with 5 colors uses 4 and index -1 uses 0.
		int index = Mathf.Clamp(newSelectedItem.PackImageIndex, 0, colorSet.colors.Length - 1);
		selectedColor.Color = colorSet.colors[index].color;
	}

	/// <summary>
	/// Ignored in the purchase view, since the color button is hidden there.
	/// </summary>
	public void SelectedColorButtonPressed()
	{
		if (currentPanel != ePanel.Purchase)
		{
			ShowColorSelectPopup();
		}
	}
}
