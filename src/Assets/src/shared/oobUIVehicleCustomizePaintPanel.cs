/*
 * Drives the paint-finish panel, where a finish can use one or two colors. Two color popups are
 * built from the same prefab, and there are two selected-color buttons plus a border that is shown
 * and hidden with the second. currentPanel records the view last requested so OnEnable can replay
 * it. dualColors, set by ShowColorSelectPanel, decides whether the second button, its border and
 * its popup can appear. The name shown comes from GetPackUpgradeToShowText, which picks the
 * finish's own upgrade or its unlock upgrade depending on whether the unlock has been bought.
 * Purchases go through a confirmation popup into PlayerProfileData.PurchaseUpgrade.
 */
using UnityEngine;

public class oobUIVehicleCustomizePaintPanel : UIPanel
{
	enum ePanel
	{
		Purchase,
		ColorSelect,
		Color2Select
	}

	public GameObject colorSelectPrefab;

	public UIButton selectedColor;
	public UIButton selectedColor2;
	public UIButton selectedColor2Border; //this is mainly used to hide the border together with the second color button
	[System.NonSerialized]
	protected SpriteText nameText;
	[System.NonSerialized]
	public SpriteText descriptionText;
	[System.NonSerialized]
	public oobUIVehicleCustomizeColorPanel colorSelect;
	[System.NonSerialized]
	public oobUIVehicleCustomizeColorPanel color2Select;
	[System.NonSerialized]
	public UIPanel purchasePanel;
	[System.NonSerialized]
	public UIButton purchasePriceCashButton;
	[System.NonSerialized]
	public UIButton purchaseButton;

	[System.NonSerialized]
	public PlayerProfileData playerProfileData;

	/// <summary>
	/// Starts as Purchase, the enum's zero value.
	/// </summary>
	ePanel currentPanel;
	/// <summary>
	/// Stored by ShowColorSelectPanel and read by every later Show call and by the close callback.
	/// </summary>
	bool dualColors;

	void Awake()
	{
		// The finish name sits under the Finish child.
		Transform titleTransform = transform.Find("Finish/Name");
		if (titleTransform != null)
		{
			nameText = titleTransform.GetComponent<SpriteText>();
		}

		Transform descriptionTransform = transform.FindChild("Description");
		if (descriptionTransform != null)
		{
			descriptionText = descriptionTransform.GetComponent<SpriteText>();
		}

		if (colorSelectPrefab != null)
		{
			GameObject colorSelectPopup;

			// Both popups come from one prefab and differ only in object name and title; both
			// share the same close callback.
			colorSelectPopup = Instantiate(colorSelectPrefab) as GameObject;
			if (colorSelectPopup)
			{
				colorSelectPopup.name = "ColorSelect";
				colorSelectPopup.transform.parent = this.transform;

				colorSelect = colorSelectPopup.GetComponent<oobUIVehicleCustomizeColorPanel>();
				colorSelect.SetTitle("Color 1");
				colorSelect.CancelButtonChanged = ColorSelectPopupClosed;
			}

			colorSelectPopup = Instantiate(colorSelectPrefab) as GameObject;
			if (colorSelectPopup)
			{
				colorSelectPopup.name = "Color2Select";
				colorSelectPopup.transform.parent = this.transform;

				color2Select = colorSelectPopup.GetComponent<oobUIVehicleCustomizeColorPanel>();
				color2Select.SetTitle("Color 2");
				color2Select.CancelButtonChanged = ColorSelectPopupClosed;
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

		// Each button is wired by name only if it was assigned in the inspector.
		if (selectedColor != null)
		{
			selectedColor.scriptWithMethodToInvoke = this;
			selectedColor.methodToInvoke = "SelectedColorButtonPressed";
		}

		if (selectedColor2 != null)
		{
			selectedColor2.scriptWithMethodToInvoke = this;
			selectedColor2.methodToInvoke = "SelectedColor2ButtonPressed";
		}
	}

	/// <summary>
	/// Replays the last view, because Show calls made while inactive skipped the panel transitions.
	/// </summary>
	void OnEnable()
	{
		switch (currentPanel)
		{
			case ePanel.Purchase:
				ShowPurchasePanel();
				break;

			case ePanel.ColorSelect:
				ShowColorSelectPanel(dualColors);
				break;

			case ePanel.Color2Select:
				ShowColor2SelectPanel();
				break;
		}
	}

	/// <summary>
	/// Brings in the first color popup together with the purchase panel and dismisses the second,
	/// then hides all three color controls so nothing can be picked before buying.
	/// </summary>
	public void ShowPurchasePanel()
	{
		currentPanel = ePanel.Purchase;
		if (gameObject.active)
		{
			if (purchasePanel != null)
			{
				purchasePanel.BringIn();
			}
			if (colorSelect != null)
			{
				colorSelect.BringIn();
			}
			if (color2Select != null)
			{
				color2Select.Dismiss();
			}
		}
		selectedColor.Hide(true);
		selectedColor2.Hide(true);
		selectedColor2Border.Hide(true);
	}

	/// <summary>
	/// Dismisses every popup and returns to the button view. The second button and its border
	/// appear only when dualColors is true; both labels are reset.
	/// </summary>
	public void ShowColorSelectPanel(bool dualColors)
	{
		this.dualColors = dualColors;
		currentPanel = ePanel.ColorSelect;
		if (gameObject.active)
		{
			if (purchasePanel != null)
			{
				purchasePanel.Dismiss();
			}
			if (colorSelect != null)
			{
				colorSelect.Dismiss();
			}
			if (color2Select != null)
			{
				color2Select.Dismiss();
			}
		}
		selectedColor.controlIsEnabled = true;
		selectedColor.Hide(false);
		selectedColor.Text = "Color 1";

		selectedColor2.controlIsEnabled = true;
		selectedColor2.Hide(!dualColors);
		selectedColor2Border.Hide(!dualColors);
		selectedColor2.Text = "Color 2";
	}

	/// <summary>
	/// Uses the stored dualColors and leaves the button labels as they are.
	/// </summary>
	public void ShowColor2SelectPanel()
	{
		currentPanel = ePanel.Color2Select;

		if (gameObject.active)
		{
			if (purchasePanel != null)
			{
				purchasePanel.Dismiss();
			}
			colorSelect.Dismiss();
			color2Select.Dismiss();
		}
		selectedColor.controlIsEnabled = true;
		selectedColor.Hide(false);

		selectedColor2.controlIsEnabled = true;
		selectedColor2.Hide(!dualColors);
		selectedColor2Border.Hide(!dualColors);
	}

	/// <summary>
	/// Does not change currentPanel, so re-enabling returns to the view from before the popup.
	/// Button 1 is disabled while its popup is up; button 2 stays enabled so the user can switch
	/// popups directly.
	/// </summary>
	public void ShowColorSelectPopup()
	{
		if (gameObject.active)
		{
			if (purchasePanel != null)
			{
				purchasePanel.Dismiss();
			}
			colorSelect.BringIn();
			color2Select.Dismiss();
		}
		selectedColor.controlIsEnabled = false;
		selectedColor.Hide(false);
		selectedColor.Text = "Color 1";

		selectedColor2.controlIsEnabled = true;
		selectedColor2.Hide(!dualColors);
		selectedColor2.Text = "Color 2";
	}

	/// <summary>
	/// Single-color finishes have no second popup, so the call does nothing then.
	/// </summary>
	public void ShowColor2SelectPopup()
	{
		if (!dualColors)
			return;

		// Recorded so OnEnable replays ShowColor2SelectPanel, which dismisses both popups rather
		// than reopening this one.
		currentPanel = ePanel.Color2Select;
		if (gameObject.active)
		{
			if (purchasePanel != null)
			{
				purchasePanel.Dismiss();
			}
			colorSelect.Dismiss();
			color2Select.BringIn();
		}
		selectedColor.controlIsEnabled = true;
		selectedColor.Hide(false);
		selectedColor.Text = "Color 1";

		selectedColor2.controlIsEnabled = false;
		selectedColor2.Hide(!dualColors);
		selectedColor2.Text = "Color 2";
	}

	/// <summary>
	/// Shared by both popups, so it re-enables both buttons; the second stays hidden for
	/// single-color finishes.
	/// </summary>
	public void ColorSelectPopupClosed()
	{
		selectedColor.controlIsEnabled = true;
		selectedColor.Hide(false);

		selectedColor2.controlIsEnabled = true;
		selectedColor2.Hide(!dualColors);
	}

	/// <summary>
	/// A negative unlockId means the finish has no unlock step, so its own upgrade is shown.
	/// Otherwise the finish's upgrade is shown only after the unlock is purchased, and until then
	/// the unlock upgrade is shown, e.g. unlockId 40 not yet bought shows upgrade 40.
	/// </summary>
	Upgrade GetPackUpgradeToShowText(oobUIVehicleCustomizeData.PaintFinish finish)
	{
		if (finish.unlockId < 0)
		{
			return playerProfileData.GetUpgrade(finish.upgradeId);
		}
		else
		{
			var unlockedFinish = playerProfileData.FindInUnlockedUpgrades(finish.unlockId);

			if (unlockedFinish != null && unlockedFinish.isPurchased)
			{
				return playerProfileData.GetUpgrade(finish.upgradeId);
			}
			else
			{
				return playerProfileData.GetUpgrade(finish.unlockId);
			}
		}
	}

	public void SetPackName(oobUIVehicleCustomizeData.PaintFinish finish)
	{
		Upgrade itemProps = GetPackUpgradeToShowText(finish);
		nameText.Text = itemProps.name;
	}

	/// <summary>
	/// Same price rules as the decal panel, e.g. cash 0 and gold 200 shows "200" with the cash
	/// button disabled. When both are 0 it returns false without touching the text or button, so
	/// they keep what the last call set.
	/// </summary>
	public bool SetPurchasePrice(int upgradeId)
	{
		bool foundValue = true;

		Upgrade itemProps = playerProfileData.GetUpgrade(upgradeId);

		purchasePriceCashButton.Hide(false);

		string priceText = itemProps.hardCashCost.ToString();
		if (itemProps.hardCashCost == 0)
		{
			if (itemProps.purchaseCost > 0)
			{
				// In-Game Gold
				purchasePriceCashButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
				priceText = itemProps.purchaseCost.ToString();
			}
			else
			{
				// Item might be a recipe...
				foundValue = false;
			}
		}

		if (foundValue)
		{
			purchasePriceCashButton.Text = priceText;
			purchaseButton.Data = itemProps;
			// The press goes to the delegate, and the by-name target is cleared so it does not
			// also fire.
			purchaseButton.SetValueChangedDelegate(PurchaseButtonPressedDelegate);
			purchaseButton.scriptWithMethodToInvoke = null;
		}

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
	/// Runs after the player confirms and hands the confirmed upgrade to the profile.
	/// </summary>
	private void PurchaseUnlockedItemPostConfirmation(
		Upgrade confirmedUpgrade, //a reference to the upgrade that was confirmed
		bool cashPurchase) //whether the confirmed upgrade was a "cash purchase" or "remote buy"
	{
		playerProfileData.PurchaseUpgrade(confirmedUpgrade, cashPurchase);
	}

	public void ChangeShownColorSet(oobUIVehicleCustomizeData.ColorSet colorSet, float packHueSlider, oobUIVehicleCustomizePanel.CustomizationImageIndex currentSelectedItem)
	{
		// Each popup is optional, so a missing prefab leaves these calls doing nothing.
		if (colorSelect != null)
		{
			colorSelect.ChangeShownPack(colorSet, packHueSlider, currentSelectedItem);
		}
	}

	public void ChangeShownColor2Set(oobUIVehicleCustomizeData.ColorSet colorSet, float packHueSlider, oobUIVehicleCustomizePanel.CustomizationImageIndex currentSelectedItem)
	{
		if (color2Select != null)
		{
			color2Select.ChangeShownPack(colorSet, packHueSlider, currentSelectedItem);
		}
	}

	public void ChangeSelectedColor(oobUIVehicleCustomizeData.ColorSet colorSet, oobUIVehicleCustomizePanel.CustomizationImageIndex newSelectedItem)
	{
		// An index at or past the end leaves the button's color as it was, where the decal panel
		// clamps instead.
		if (newSelectedItem.PackImageIndex < colorSet.colors.Length)
			selectedColor.Color = colorSet.colors[newSelectedItem.PackImageIndex].color;
	}

	public void ChangeSelectedColor2(oobUIVehicleCustomizeData.ColorSet colorSet, oobUIVehicleCustomizePanel.CustomizationImageIndex newSelectedItem)
	{
		if (newSelectedItem.PackImageIndex < colorSet.colors.Length)
			selectedColor2.Color = colorSet.colors[newSelectedItem.PackImageIndex].color;
	}

	/// <summary>
	/// Ignored in the purchase view, where the color buttons are hidden.
	/// </summary>
	public void SelectedColorButtonPressed()
	{
		if (currentPanel != ePanel.Purchase)
		{
			ShowColorSelectPopup();
		}
	}

	public void SelectedColor2ButtonPressed()
	{
		if (currentPanel != ePanel.Purchase)
		{
			ShowColor2SelectPopup();
		}
	}
}
