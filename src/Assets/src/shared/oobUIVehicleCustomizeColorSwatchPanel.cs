/*
 * Fills a grid of color swatch buttons, taken from child rows "0" and "1", with the colors of one
 * ColorSet, checks the swatch matching the current selection, and reports presses through two
 * delegates. Awake collects the swatches in row order and gives each its list position as Data. It
 * also pairs each swatch with the SimpleSprite on its parent, which shows the color, so both lists
 * share indices. ChangeShownColorSet must run before ChangeSelectedItem or a press, since both
 * read currentColorSet. A press on a purchased set fires SelectionChanged; on an unpurchased set
 * it unchecks the swatch and fires SelectionPreviewChanged instead.
 */
using System.Collections.Generic;
using UnityEngine;

public class oobUIVehicleCustomizeColorSwatchPanel : UIPanel
{
	public Texture2D lockedSwatchIcon;

	public delegate void SelectionChangedDelegate(oobUIVehicleCustomizePanel.CustomizationImageIndex newSelection);

	List<oobUIVehicleCustomizeColorSwatch>	swatchButtons;
	List<SimpleSprite>						swatchButtonInserts;
	UIButton								toolTip;
	/// <summary>
	/// Count of active tooltip requests, held at zero or above; the tooltip is hidden whenever it
	/// drops to zero.
	/// </summary>
	int										toolTipActive;

	SelectionChangedDelegate selectionChangedFuncVar = null;
	public SelectionChangedDelegate SelectionChanged
	{
		protected get { return selectionChangedFuncVar; }
		set { selectionChangedFuncVar = value; }
	}

	SelectionChangedDelegate selectionPreviewFuncVar = null;
	public SelectionChangedDelegate SelectionPreviewChanged
	{
		protected get { return selectionPreviewFuncVar; }
		set { selectionPreviewFuncVar = value; }
	}

	oobUIVehicleCustomizeData.ColorSet	currentColorSet;

	void Awake()
	{
		// Twelve is only the starting capacity for two rows of six; the list grows if the rows
		// hold more.
		swatchButtons = new List<oobUIVehicleCustomizeColorSwatch>(6 * 2);

		Transform row0 = transform.FindChild("0");
		if (row0 != null)
		{
			oobUIVehicleCustomizeColorSwatch[] swatches = row0.GetComponentsInChildren<oobUIVehicleCustomizeColorSwatch>();
			swatchButtons.AddRange(swatches);
		}
		Transform row1 = transform.FindChild("1");
		if (row1 != null)
		{
			oobUIVehicleCustomizeColorSwatch[] swatches = row1.GetComponentsInChildren<oobUIVehicleCustomizeColorSwatch>();
			swatchButtons.AddRange(swatches);
		}

		swatchButtonInserts = new List<SimpleSprite>(swatchButtons.Count);

		int i = 0;
		foreach (var swatchButton in swatchButtons)
		{
			swatchButton.scriptWithMethodToInvoke = this;
			swatchButton.methodToInvoke = "SwatchButtonPressed";
			// The list index stored on the swatch matches the index into swatchButtonInserts and
			// into ColorSet.colors.
			swatchButton.Data = i;
			swatchButton.toolTipOnOver = ButtonOnOver;
			swatchButton.toolTipOnOut = ButtonOnOut;

			// The color insert is the parent's sprite, not the swatch's own, so each swatch must
			// sit under an object carrying a SimpleSprite.
			SimpleSprite insert = swatchButton.transform.parent.GetComponent<SimpleSprite>();

			swatchButtonInserts.Add(insert);

			i++;
		}

		Transform toolTipTransform = transform.FindChild("ToolTip");
		if (toolTipTransform != null)
		{
			toolTip = toolTipTransform.GetComponent<UIButton>();
		}
	}

	public override void Start()
	{
		base.Start();
	}

	public override void StartTransition(UIPanelManager.SHOW_MODE transitionMode)
	{
		base.StartTransition(transitionMode);
	}

	public void PopulateAndBringInForward(oobUIVehicleCustomizeData.ColorSet colorSet, UnityEngine.Object unlockData, oobUIVehicleCustomizePanel.CustomizationImageIndex selectedItem)
	{
		if (colorSet == null)
			return;

		// Show the correct colors
		ChangeShownColorSet(colorSet, selectedItem);

		// Hide the tooltip
		toolTipActive = 0;

		BringIn();
	}

	public void ChangeShownColorSet(oobUIVehicleCustomizeData.ColorSet colorSet, oobUIVehicleCustomizePanel.CustomizationImageIndex selectedItem)
	{
		currentColorSet = colorSet;

		int colorCount = colorSet.colors.Length;
		// A swatch is checked only when the selection belongs to this set, e.g. selection (upgrade
		// 5, index 2) on set 5 checks swatch 2, while on set 7 it gives -1 and nothing is checked.
		int selectedIndex = (selectedItem.PackUpgradeId == colorSet.upgradeId) ? selectedItem.PackImageIndex : -1;
		// Swatches past the color count are hidden, e.g. 12 swatches and 8 colors hide swatches 8
		// to 11; colors beyond the swatch count are never shown.
		for (int i = 0; i < swatchButtons.Count; i++)
		{
			// Show colors
			if (i < colorCount)
			{
				swatchButtons[i].Hide(false);
				swatchButtons[i].Value = (selectedIndex == i);
				SimpleSprite insert = swatchButtonInserts[i];
				insert.Hide(false);
				swatchButtons[i].controlIsEnabled = true;
				insert.Color = colorSet.colors[i].color;
			}
			else
			{
				// Hide colors we don't have
				SimpleSprite insert = swatchButtonInserts[i];
				insert.Hide(true);
				swatchButtons[i].Hide(true);
			}
		}
	}

	public void ChangeSelectedItem(oobUIVehicleCustomizePanel.CustomizationImageIndex selectedItem)
	{
		// Same matching rule as ChangeShownColorSet, but only updates the checked state against
		// the set shown last, without recoloring.
		int selectedIndex = (selectedItem.PackUpgradeId == currentColorSet.upgradeId) ? selectedItem.PackImageIndex : -1;
		for (int i = 0; i < swatchButtons.Count; i++)
		{
			swatchButtons[i].Value = (selectedIndex == i);
		}
	}

	public void onPlayerDataChanged(OnPlayerDataChangedParams dataChangedParam)
	{

	}

	/// <summary>
	/// Runs by name from each swatch. It takes the first swatch whose Value is true; i counts every
	/// entry, so it stays equal to the swatch's list index.
	/// </summary>
	void SwatchButtonPressed()
	{
		int i = 0;
		foreach (var swatchButton in swatchButtons)
		{
			if (swatchButton != null && swatchButton.Value == true)
			{
				// Check for locked
				// Revert the button back to unselected.
				if (currentColorSet.isPurchased == false)
				{
					swatchButton.Value = false;
					oobUIVehicleCustomizePanel.CustomizationImageIndex index = new oobUIVehicleCustomizePanel.CustomizationImageIndex(currentColorSet.upgradeId, i);
					if (SelectionPreviewChanged != null)
						SelectionPreviewChanged(index);
				}
				else
				{
					oobUIVehicleCustomizePanel.CustomizationImageIndex index = new oobUIVehicleCustomizePanel.CustomizationImageIndex(currentColorSet.upgradeId, i);
					SelectionChanged(index);
				}
				break;
			}
			i++;
		}
	}

	/// <summary>
	/// Enabled swatches return at once; nothing else happens for disabled ones either.
	/// </summary>
	void ButtonOnOver(oobUIVehicleCustomizeColorSwatch button)
	{
		if (button.controlIsEnabled == true)
			return;
	}

	/// <summary>
	/// Only disabled swatches affect the tooltip counter; once it reaches zero the tooltip is
	/// hidden.
	/// </summary>
	void ButtonOnOut(oobUIVehicleCustomizeColorSwatch button)
	{
		if (button.controlIsEnabled == true)
			return;

		toolTipActive--;
		if (toolTipActive < 0)
			toolTipActive = 0;

		if (toolTipActive == 0)
		{
			toolTip.Hide(true);
		}
	}
}
