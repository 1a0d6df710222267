/*
 * Shows one customization pack as a grid of radio-button swatches and reports the picked item
 * through two delegate properties. Awake collects the buttons under children "0" and "1" and pairs
 * each with the sprite on its parent. ChangeShownPack stores the pack and the selection, puts the
 * pack's textures on the first buttons and hides the rest. StartTransition repeats that whenever
 * the panel is brought in. Each button calls SwatchButtonPressed by name, which previews the item
 * if the pack is unpurchased and otherwise reports it as selected.
 */
using UnityEngine;

public class oobUIVehicleCustomizeSwatchPanel : UIPanel
{
    public delegate void SelectionChangedDelegate(oobUIVehicleCustomizePanel.CustomizationImageIndex newSelection);

    private PlayerProfileData playerProfileData;
    /// <summary>
    /// Filled in order, buttons under "0" then "1"; a button's position in this list is the image
    /// index it stands for within a pack.
    /// </summary>
    private System.Collections.Generic.List<UIRadioBtn> swatchButtons;
    /// <summary>
    /// Kept parallel to swatchButtons: entry i is the sprite on button i's parent, which shows that
    /// swatch's texture.
    /// </summary>
    private System.Collections.Generic.List<SimpleSprite> swatchButtonInserts;

    private oobUIVehicleCustomizeData.CustomizationPack currentPack;
    /// <summary>
    /// Kept so StartTransition can redraw the same pack and selection when the panel is shown
    /// again.
    /// </summary>
    private oobUIVehicleCustomizePanel.CustomizationImageIndex currentSelectedItem;

    public SelectionChangedDelegate SelectionChanged { protected get; set; }
    public SelectionChangedDelegate SelectionPreviewChanged { protected get; set; }

    private void Awake()
    {
        // Find all the components we're going to need to reference a lot
        swatchButtons = new System.Collections.Generic.List<UIRadioBtn>(12);
        // A missing child is skipped, so the list can be shorter than expected or empty, leaving
        // no swatches to show.
        Transform firstChild = transform.FindChild("0");
        if (firstChild != null)
        {
            UIRadioBtn[] buttons = firstChild.GetComponentsInChildren<UIRadioBtn>();
            swatchButtons.AddRange(buttons);
        }
        firstChild = transform.FindChild("1");
        if (firstChild != null)
        {
            UIRadioBtn[] buttons = firstChild.GetComponentsInChildren<UIRadioBtn>();
            swatchButtons.AddRange(buttons);
        }

        swatchButtonInserts = new System.Collections.Generic.List<SimpleSprite>(swatchButtons.Count);

        foreach (UIRadioBtn radioButton in swatchButtons)
        {
            // The button invokes the method by its name on this script, so renaming
            // SwatchButtonPressed would break every swatch.
            radioButton.scriptWithMethodToInvoke = this;
            radioButton.methodToInvoke = "SwatchButtonPressed";
            swatchButtonInserts.Add(radioButton.transform.parent.GetComponent<SimpleSprite>());
        }
    }

    public override void Start()
    {
        base.Start();
    }

    public override void StartTransition(UIPanelManager.SHOW_MODE transitionMode)
    {
        base.StartTransition(transitionMode);

        // Before any pack has been given, currentPack is null and ChangeShownPack returns at once,
        // so nothing is redrawn.
        if (transitionMode == UIPanelManager.SHOW_MODE.BringInForward || transitionMode == UIPanelManager.SHOW_MODE.BringInBack)
        {
            // Transition just started opening, refresh the swatch graphics in case our pack has changed
            ChangeShownPack(currentPack, currentSelectedItem);
        }
    }

    // garsavel to preserve backwards compatibility with scripts referencing this action
    public void PopulateAndBringInForwardREMOVEME(oobUIVehicleCustomizeData.CustomizationPack pack, oobUIVehicleCustomizePanel.CustomizationImageIndex selectedItem)
    {
        if (pack == null)
            return;

        ChangeShownPack(pack, selectedItem);
        BringIn();
    }

    public void ChangeShownPack(oobUIVehicleCustomizeData.CustomizationPack pack, oobUIVehicleCustomizePanel.CustomizationImageIndex selectedItem)
    {
        if (pack == null)
            return;
        currentPack = pack;
        currentSelectedItem = selectedItem;
        // Update the sprites to the pack's texture assets, and set the snap value
        int swatchesInPack = pack.uiTextures.Length;
        // The selection only counts if it belongs to this pack; otherwise -1 matches no button.
        // For example, with upgradeId 5, selection (5, 2) sets button 2, while (7, 2) clears all
        // buttons.
        int selectedItemIndex = selectedItem.PackUpgradeId == pack.upgradeId ? selectedItem.PackImageIndex : -1;
        // The loop runs over buttons, so pack textures beyond the button count are never shown.
        for (int i = 0; i < swatchButtons.Count; i++)
        {
            if (i < swatchesInPack)
            {
                // Update and show the button
                SimpleSprite spriteInsert = swatchButtonInserts[i];
                spriteInsert.SetTexture(pack.uiTextures[i]);
                spriteInsert.SetUVs(new Rect(0, 0, 1, 1));
                spriteInsert.Hide(false);
                swatchButtons[i].Hide(false);
                swatchButtons[i].Value = selectedItemIndex == i;
            }
            else
            {
                // Hide the button
                SimpleSprite spriteInsert = swatchButtonInserts[i];
                spriteInsert.Hide(true);
                // Hidden buttons keep whatever Value they had before.
                swatchButtons[i].Hide(true);
            }
        }
    }

    public void ChangeSelectedItem(oobUIVehicleCustomizePanel.CustomizationImageIndex selectedItem)
    {
        currentSelectedItem = selectedItem;
        // Same pack-match rule as ChangeShownPack, but buttons are neither shown nor hidden here.
        int selectedItemIndex = selectedItem.PackUpgradeId == currentPack.upgradeId ? selectedItem.PackImageIndex : -1;
        for(int i = 0; i < swatchButtons.Count; ++i)
        {
            swatchButtons[i].Value = selectedItemIndex == i;
        }
    }

    // Radio button callback which determines which button was pressed...sigh
    void SwatchButtonPressed()
    {
        // i is the button's list position, which equals the pack image index because
        // ChangeShownPack puts texture i on button i.
        int i = 0;
        foreach (UIRadioBtn radioButton in swatchButtons)
        {
            if (radioButton != null && radioButton.Value)
            {
                // In an unpurchased pack the button is cleared again so the real selection is not
                // replaced; the item is only previewed.
                if (currentPack.isPurchased == false)
                {
                    // Restore current button graphics
                    radioButton.Value = false;
                    // Preview this item
                    oobUIVehicleCustomizePanel.CustomizationImageIndex selection = new oobUIVehicleCustomizePanel.CustomizationImageIndex(currentPack.upgradeId, i);
                    if (SelectionPreviewChanged != null)
                        SelectionPreviewChanged(selection);
                }
                else
                {
                    oobUIVehicleCustomizePanel.CustomizationImageIndex toRet = new oobUIVehicleCustomizePanel.CustomizationImageIndex(currentPack.upgradeId, i);
                    SelectionChanged(toRet);
                }
                // Only the first set button is handled.
                break;
            }
            ++i;
        }
    }
}
