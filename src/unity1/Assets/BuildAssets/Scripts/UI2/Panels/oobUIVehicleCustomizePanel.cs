/*
 * Lets the player preview and buy paint finishes, paint colours, decals and stripes for the
 * vehicle shown in the garage. Three selection structs hold one category each. Each translates
 * button, arrow and hue-slider input into calls on its UI view, then pushes the chosen value back
 * through delegates into this panel. The panel writes those values onto a shallow copy of the live
 * vehicle's CarConfig, so changes show on the car at once. A saved snapshot in carConfig is the
 * baseline for undoing previews and for pricing the respray. Nothing leaves the client until
 * BuyUpgrade or BuyUpgradePopUp uploads the live config with the computed cost.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class oobUIVehicleCustomizePanel : UIPanel
{
    // // // Variable definitions // // // 

    private oobUIVehicleCustomizeData customizationData;
    private oobUIMenuVehicleSelect vehicleSelect;
    /// <summary>
    /// The selection structs are held in fields and their methods are always called on the field
    /// itself, so changes land in place; copying one into a local would make later edits act on the
    /// copy only.
    /// </summary>
    private DecalOrStripeSelection stripeSelection;
    private DecalOrStripeSelection decalSelection;
    private PaintSelection paintSelection;

    // These are just used internally to reduce function calls to the garage
    private UIPanelManager panelManager;
    /// <summary>
    /// Filled in Awake from child objects of this panel; Start dereferences these views without
    /// null checks.
    /// </summary>
    private oobUIVehicleCustomizeDecalOrStripePanel stripeSelectUI;
    private oobUIVehicleCustomizeDecalOrStripePanel decalSelectUI;
    private oobUIVehicleCustomizePaintPanel paintSelectUI;
    private UIButton paintSelectButton;
    private UIButton decalSelectButton;
    private UIButton stripeSelectButton;

    // Current vehicle information
    private int currentlyShownVehicle;
    /// <summary>
    /// Set by UpdateConfig whenever a real (non-preview) selection is applied, and cleared after a
    /// successful upload.
    /// </summary>
    private bool changedColorOnThisVehicle;
    /// <summary>
    /// Mirrors the last shown/hidden report from any colour popup; updated together with the buy
    /// button's enabled state.
    /// </summary>
    private bool colorSelectPopupShowing;
    /// <summary>
    /// Looked up again on every RefreshData and set back to null while the profile is not ready,
    /// which makes the selection setters skip their view updates.
    /// </summary>
    private PlayerProfileData playerProfileData;
    private garsavelUICarSelect carLoader;
    /// <summary>
    /// Shallow copy of the vehicle config as last loaded or bought; UndoPreviews restores it and
    /// CalculateReprayCost compares the live config against it.
    /// </summary>
    private CarConfig carConfig;
    public UIButton buyButton;
    public SpriteText costText;
    
    
    /// <summary>
    /// Only set while a confirm-on-leave popup exists; CloseConfirmPopup clears it.
    /// </summary>
    private oobUIPopup confirmPopup;

    /// <summary>
    /// Packs a pack upgrade id and an image index within that pack into one uint, which is the raw
    /// value stored in CarConfig fields.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 1)]
    public struct CustomizationImageIndex
    {
        public CustomizationImageIndex(int packUpgradeId, int imageIndex) : this()
        {
            // The image index keeps only its low 8 bits and the pack id goes above them, e.g. pack
            // 3, image 5 gives (3 << 8) | 5 = 773; an image index of 300 would be stored as 300 &
            // 0xff = 44.
            index = (uint)((packUpgradeId << 8) | (imageIndex & 0xff));
        }
        public uint index { get; private set; }
        /// <summary>
        /// Reverses the packing: 773 &gt;&gt; 8 = 3 and 773 &amp; 0xff = 5.
        /// </summary>
        public int PackUpgradeId { get { return (int)(index >> 8); } }
        public int PackImageIndex { get { return (int)(index & 0xff); } }

        /// <summary>
        /// Wraps a raw config value without re-packing, which is how ints from CarConfig are turned
        /// back into indices via a uint cast.
        /// </summary>
        public static implicit operator CustomizationImageIndex(uint i) { return new CustomizationImageIndex() { index = i }; }

    }

    /// <summary>
    /// Selection state for one decal or stripe category: the pack shown, the item actually chosen,
    /// a preview item, and a chosen tint with its shown colour set.
    /// </summary>
    private struct DecalOrStripeSelection
    {
        public delegate void UpdateConfigItemDelegate(CustomizationImageIndex itemIndex);
        public delegate void UpdateConfigColorDelegate(CustomizationImageIndex colorIndex);

        private oobUIVehicleCustomizeData.CustomizationPack[] packData;
        private oobUIVehicleCustomizeData.ColorSet[] colorSetData;
        private oobUIVehicleCustomizeDecalOrStripePanel uiView;
        private PlayerProfileData playerProfileData;
        private UpdateConfigItemDelegate updateConfigSelectedItem;
        private UpdateConfigItemDelegate updateConfigPreviewSelectedItem;
        private UpdateConfigColorDelegate updateConfigSelectedColor;


        // Vehicle Item can be decal or stripe that are generic for all vehicles. 
        private int _currentShownPackIndex;
        private CustomizationImageIndex _currentSelectedItem;        // This field is the actual value that is transferred to the server and saved with the vehicle config.
        private CustomizationImageIndex _currentPreviewSelectedItem; // This field is just shown on the car.

        // Vehicle color is user selected in hopes that match paint job
        private int _currentShownColorSetIndex;
        private CustomizationImageIndex _currentSelectedColor;

        /// <summary>
        /// Must run before any setter reaches the view or delegates; until packData/colorSetData
        /// are set, the item and colour setters only store the value.
        /// </summary>
        public void Setup(oobUIVehicleCustomizeData.CustomizationPack[] packData,
                          oobUIVehicleCustomizeData.ColorSet[] colorSetData,
                          oobUIVehicleCustomizeDecalOrStripePanel uiView,
                          UpdateConfigItemDelegate updateConfigSelectedItem,
                          UpdateConfigItemDelegate updateConfigPreviewSelectedItem,
                          UpdateConfigColorDelegate updateConfigSelectedColor,
                          PlayerProfileData playerProfileData)
        {
            this.packData = packData;
            this.colorSetData = colorSetData;
            this.uiView = uiView;
            this.playerProfileData = playerProfileData;
            this.updateConfigSelectedItem = updateConfigSelectedItem;
            this.updateConfigPreviewSelectedItem = updateConfigPreviewSelectedItem;
            this.updateConfigSelectedColor = updateConfigSelectedColor;

            
            // Every Setup shows the first pack again, while the chosen item keeps whatever it is
            // set to next.
            _currentShownPackIndex = 0;
            _currentSelectedItem = new CustomizationImageIndex();
        }

        public int CurrentShownPackIndex
        {
            get { return _currentShownPackIndex; }
            set
            {
                // Out-of-range values are ignored rather than clamped, so the shown pack stays
                // where it was.
                if (value < 0 || value >= packData.Length)
                {
                    return;
                }
                _currentShownPackIndex = value;
                if (playerProfileData != null)
                {
                    // This will determine whether to show the purchase panel or the select panel
                    oobUIVehicleCustomizeData.CustomizationPack pack = packData[value];
                    // The purchase panel appears only when the pack is unowned and the view
                    // accepts a price for its upgrade id; otherwise the image grid is shown, with
                    // a colour picker if the pack is colorable.
                    if (!pack.isPurchased && uiView.SetPurchasePrice(pack.upgradeId))
                    {
                        uiView.ShowPurchasePanel();

                        // Show the selected item in the purchase panel
                        uiView.ChangeImageSelectShownPanel(pack, CurrentSelectedItem);
                    }
                    else
                    {
                        uiView.ShowImageSelectPanel(pack.colorable);
                        uiView.ChangeImageSelectShownPanel(pack, CurrentSelectedItem);
                    }
                    // The second argument is true only when there is more than one pack to page
                    // through.
                    uiView.SetPackName(pack, packData.Length > 1);
                    uiView.SetPackDescription(pack);
                }
            }
        }

        public CustomizationImageIndex CurrentSelectedItem
        {
            get { return _currentSelectedItem; }
            set
            {
                // Old pack and image are read before overwriting so the setter can decide how much
                // of the view to redraw.
                int oldPackRef = _currentSelectedItem.PackUpgradeId; 
                int oldImageIndex = _currentSelectedItem.PackImageIndex;
                // Stored before the null check, so a value set before Setup is still remembered.
                _currentSelectedItem = value;
                if (packData == null)
                {
                    return;
                }
                int newPackRef = value.PackUpgradeId;
                int newImageIndex = value.PackImageIndex;

                oobUIVehicleCustomizeData.CustomizationPack newPack = oobUIVehicleCustomizeData.CustomizationPack.FindPackByUpgradeId(packData, newPackRef);

                // A different pack means the name, description and whole image grid change; the
                // same pack with a new image only moves the highlight.
                if (oldPackRef != newPackRef)
                {
                    uiView.SetPackName(newPack, packData.Length > 1);
                    uiView.SetPackDescription(newPack);
                    uiView.ChangeImageSelectShownPanel(newPack, value);
                }
                else if (oldImageIndex != newImageIndex)
                {
                    uiView.ChangeSelectedItemImage(newPack, value);
                }
                
                uiView.ChangeSelectedItemImage(newPack, value);
                // Reports the choice to the panel, which writes it into the vehicle config and
                // marks the vehicle as changed.
                updateConfigSelectedItem(value);
            }
        }

        /// <summary>
        /// Preview items only go to the preview delegate, which changes the car's look without
        /// setting changedColorOnThisVehicle.
        /// </summary>
        public CustomizationImageIndex CurrentPreviewSelectedItem
        {
            get { return _currentPreviewSelectedItem; }
            set
            {
                _currentPreviewSelectedItem = value;
                if (packData == null)
                {
                    return;
                }

                updateConfigPreviewSelectedItem(value);
            }
        }

        /// <summary>
        /// Picks which colour set the tint picker shows; out-of-range values or missing colour data
        /// leave it unchanged.
        /// </summary>
        public int CurrentShownColorSetIndex
        {
            get { return _currentShownColorSetIndex; }
            set
            {
                if (colorSetData == null || value < 0 || value >= colorSetData.Length)
                {
                    return;
                }
                _currentShownColorSetIndex = value;
                if (playerProfileData != null)
                {
                    oobUIVehicleCustomizeData.ColorSet v = colorSetData[value];
                    // Maps the set index onto a 0..1 slider position, e.g. index 2 of 5 sets gives
                    // 2 / 4 = 0.5.
                    float position = (float)value / (colorSetData.Length - 1);
                    uiView.ChangeShownColorSet(v, position, CurrentSelectedColor);
                }
            }
        }

        /// <summary>
        /// The chosen tint; its pack id locates the colour set to highlight before the value is
        /// sent on to the config.
        /// </summary>
        public CustomizationImageIndex CurrentSelectedColor
        {
            get { return _currentSelectedColor; }
            set
            {
                _currentSelectedColor = value;
                if (colorSetData == null)
                {
                    return;
                }
                int colorPackRef = value.PackUpgradeId;

                oobUIVehicleCustomizeData.ColorSet newColorPack = oobUIVehicleCustomizeData.ColorSet.FindPackByUpgradeId(colorSetData, colorPackRef);

                uiView.ChangeSelectedColor(newColorPack, value);
                updateConfigSelectedColor(value);
            }
        }

        /// <summary>
        /// Recomputes purchase state for every pack, then redraws the current pack and colour set.
        /// </summary>
        public void RefreshData()
        {
            foreach (oobUIVehicleCustomizeData.CustomizationPack pack in packData)
            {
                Boolean isPurchased = false;
                int packUpgradeId = pack.upgradeId;

                isPurchased = IsUpgradePurchased(playerProfileData, packUpgradeId);
                // The foreach variable's member is assigned, so packs are reference objects and
                // this updates the shared customization data the view also reads.
                pack.isPurchased = isPurchased;
            }

            //Refresh the selection display
            CurrentShownPackIndex = CurrentShownPackIndex;
            // Assigning each index to itself re-runs the setter, which is what redraws the view
            // with the fresh purchase flags.
            CurrentShownColorSetIndex = CurrentShownColorSetIndex;
        }

        /// <summary>
        /// Wraps backwards, e.g. with 4 packs index 0 becomes 3; with no packs it falls to 0, which
        /// the setter then rejects.
        /// </summary>
        public void SelectPrevPack()
        {
            int newPackIndex = CurrentShownPackIndex - 1;
            if (newPackIndex < 0)
            {
                newPackIndex = packData.Length - 1;
                if (newPackIndex < 0)
                {
                    newPackIndex = 0;
                }
            }
            CurrentShownPackIndex = newPackIndex;
        }

        /// <summary>
        /// Wraps forwards to 0 past the last pack.
        /// </summary>
        public void SelectNextPack()
        {
            int newPackIndex = CurrentShownPackIndex + 1;
            if (newPackIndex >= packData.Length)
            {
                newPackIndex = 0;
            }
            CurrentShownPackIndex = newPackIndex;
        }

        /// <summary>
        /// The hue slider works in colour-set indices already snapped by CalculateSnapHueSlider.
        /// </summary>
        public void ColorHueSliderMoved(int newHueIndex)
        {
            CurrentShownColorSetIndex = newHueIndex;
        }

        public void SetCurrentSelection_nouiupdate(CustomizationImageIndex v)
        {
            CurrentSelectedItem = v;
        }

        public void SelectPrevColorSet()
        {
            int newPackColorSet = CurrentShownColorSetIndex - 1;
            if (newPackColorSet < 0)
            {
                newPackColorSet = colorSetData.Length - 1;
                if (newPackColorSet < 0)
                {
                    newPackColorSet = 0;
                }
            }
            CurrentShownColorSetIndex = newPackColorSet;
        }

        public void SelectNextColorSet()
        {
            int newPackColorSet = CurrentShownColorSetIndex + 1;
            if (newPackColorSet >= colorSetData.Length)
            {
                newPackColorSet = 0;
            }
            CurrentShownColorSetIndex = newPackColorSet;
        }
    }

    /// <summary>
    /// Selection state for paint: the finish shown, primary and secondary chosen colours with their
    /// shown colour sets, and two preview colours.
    /// </summary>
    private struct PaintSelection
    {
        /// <summary>
        /// The struct receives the panel's UpdateConfig or UpdateOverrideConfig and hands it an
        /// edit to apply to the vehicle config.
        /// </summary>
        public delegate void UpdateConfigDelegate(ModifyConfigDelegate modify);

        private List<oobUIVehicleCustomizeData.PaintFinish> finishData;
        private oobUIVehicleCustomizeData.ColorSet[] colorSetData;
        private oobUIVehicleCustomizePaintPanel uiView;
        private PlayerProfileData playerProfileData;
        private UpdateConfigDelegate updateConfig;
        private UpdateConfigDelegate updatePreviewConfig;

        // The actual selection data is kept here
        private int _currentShownFinishIndex;

        // Color 1
        private int _currentShownColorSetIndex;
        private CustomizationImageIndex _currentSelectedColor;

        // Color 2
        private int _currentShownColor2SetIndex;
        private CustomizationImageIndex _currentSelectedColor2;

        // These fields are just shown on the car. But the actual selection fields above are what gets sent to the server and saved with the vehicle.
        private CustomizationImageIndex _currentPreviewColor;
        private CustomizationImageIndex _currentPreviewColor2;

        /// <summary>
        /// updateOverrideConfig becomes the preview path; both chosen colours are reset here, so
        /// callers set them again after every Setup.
        /// </summary>
        public void Setup(List<oobUIVehicleCustomizeData.PaintFinish> finishData,
                          oobUIVehicleCustomizeData.ColorSet[] colorSetData,
                          oobUIVehicleCustomizePaintPanel uiView,
                          UpdateConfigDelegate updateConfig,
                          UpdateConfigDelegate updateOverrideConfig,
                          PlayerProfileData playerProfileData,
                          bool resetCurrentSelection = true)
        {
            this.finishData = finishData;
            this.colorSetData = colorSetData;
            this.uiView = uiView;
            this.playerProfileData = playerProfileData;
            this.updateConfig = updateConfig;
            this.updatePreviewConfig = updateOverrideConfig;

            // RefreshData passes false when only upgrades changed, so the finish being browsed is
            // kept.
            if (resetCurrentSelection)
            {
                _currentShownFinishIndex = 0;
            }
            _currentSelectedColor = new CustomizationImageIndex();
            _currentSelectedColor2 = new CustomizationImageIndex();
        }

        /// <summary>
        /// Shows a finish, either as a purchase offer or with its colour pickers, and previews that
        /// finish on the car in both cases.
        /// </summary>
        public int CurrentShownFinishIndex
        {
            get { return _currentShownFinishIndex; }
            set
            {
                _currentShownFinishIndex = value;
                if (finishData == null)
                {
                    return;
                }
                // The index used for the view falls back to the first finish when out of range.
                if (value < 0 || value >= finishData.Count)
                {
                    value = 0;
                }
                if (playerProfileData != null)
                {
                    // This will determine whether to show the purchase panel or the select panel
                    oobUIVehicleCustomizeData.PaintFinish finish = finishData[value];
                    // Unowned finishes with a price the view accepts get the purchase panel;
                    // anything else shows the colour panel, with a second picker when the finish
                    // has dual colours.
                    if (!IsUpgradePurchased(playerProfileData, finish.upgradeId) && uiView.SetPurchasePrice(finish.upgradeId))
                    {
                        uiView.ShowPurchasePanel();
                        // The preview is applied through updatePreviewConfig, so browsing finishes
                        // changes the car but does not count as a chosen change.
                        CarPaintFinishTable.PaintFinishes nextFinish = this.FinishIndexToFinishEnum(value);
                        this.updatePreviewConfig((CarConfig config) => {
                            config.SetPaintFinish(nextFinish);
                        });
                    }
                    else
                    {
                        uiView.ShowColorSelectPanel(finish.dualColors);
                        CarPaintFinishTable.PaintFinishes nextFinish = this.FinishIndexToFinishEnum(value);
                        this.updatePreviewConfig((CarConfig config) => {
                            config.SetPaintFinish(nextFinish);
                        });
                    }
                    uiView.SetPackName(finish);
                }
            }
        }

        /// <summary>
        /// Turns a finish entry into the enum by parsing its upgrade's asset name, ignoring case.
        /// </summary>
        private CarPaintFinishTable.PaintFinishes FinishIndexToFinishEnum(int finishIdx)
        {
            oobUIVehicleCustomizeData.PaintFinish pack = finishData[finishIdx];

            // MATTE is returned when the upgrade is unknown or its asset name matches no enum
            // member.
            CarPaintFinishTable.PaintFinishes finishEnum = CarPaintFinishTable.PaintFinishes.MATTE;

            Upgrade upgrade = playerProfileData.GetUpgrade(pack.upgradeId);
            if (upgrade != null)
            {
                try
                {
                    finishEnum = (CarPaintFinishTable.PaintFinishes)Enum.Parse(typeof(CarPaintFinishTable.PaintFinishes), upgrade.assetName, true);
                }
                catch (ArgumentException ) { }
            }

            return finishEnum;
        }

        /// <summary>
        /// Reverse mapping from a config's finish enum to a position in finishData, through
        /// upgrades whose asset name equals the enum name.
        /// </summary>
        public void SetCurrentShownFinishIndex(CarPaintFinishTable.PaintFinishes finish)
        {
            List<Upgrade> finishUpgrade = playerProfileData.GetUpgradesByAssetName(finish.ToString());
            int finishIndex = 0;
            if (finishUpgrade != null)
            {
                // Only the first upgrade with that asset name is used; FindIndex gives -1 when no
                // finish carries its id.
                finishIndex = finishData.FindIndex(v => v.upgradeId == finishUpgrade[0].id);
            }

            // An unmatched finish shows the first entry instead.
            if (finishIndex < 0)
            {
                CurrentShownFinishIndex = 0;
            }
            else
            {
                CurrentShownFinishIndex = finishIndex;
            }
        }

        // Primary color

        public int CurrentShownColorSetIndex
        {
            get { return _currentShownColorSetIndex; }
            set
            {
                // Same bounds rule as the decal/stripe version: invalid indices are dropped, not
                // clamped.
                if (colorSetData == null || value < 0 || value >= colorSetData.Length)
                {
                    return;
                }
                _currentShownColorSetIndex = value;
                if (playerProfileData != null)
                {
                    oobUIVehicleCustomizeData.ColorSet v = colorSetData[value];
                    // Same 0..1 mapping as for decals, e.g. index 1 of 3 sets gives 0.5.
                    float position = (float)value / (colorSetData.Length - 1);
                    uiView.ChangeShownColorSet(v, position, CurrentSelectedColor);
                }
            }
        }

        /// <summary>
        /// Chosen primary colour; written into PaintColorPrimary through updateConfig, which marks
        /// the vehicle as changed.
        /// </summary>
        public CustomizationImageIndex CurrentSelectedColor
        {
            get { return _currentSelectedColor; }
            set
            {
                _currentSelectedColor = value;
                if (colorSetData == null)
                {
                    return;
                }
                int packRef = value.PackUpgradeId;

                oobUIVehicleCustomizeData.ColorSet newColorPack = oobUIVehicleCustomizeData.ColorSet.FindPackByUpgradeId(colorSetData, packRef);

                uiView.ChangeSelectedColor(newColorPack, value);
                // The anonymous method captures value, so the config receives exactly the packed
                // index just set.
                updateConfig(delegate(CarConfig config) {
                    config.PaintColorPrimary = (int)value.index;
                });
            }
        }


        // Secondary color
        public int CurrentShownColor2SetIndex
        {
            get { return _currentShownColor2SetIndex; }
            set
            {
                if (colorSetData == null || value < 0 || value >= colorSetData.Length)
                {
                    return;
                }
                _currentShownColor2SetIndex = value;
                if (playerProfileData != null)
                {
                    oobUIVehicleCustomizeData.ColorSet v = colorSetData[value];
                    float position = (float)value / (colorSetData.Length - 1);
                    uiView.ChangeShownColor2Set(v, position, CurrentSelectedColor2);
                }
            }
        }

        /// <summary>
        /// Chosen secondary colour, written into PaintColorSecondary.
        /// </summary>
        public CustomizationImageIndex CurrentSelectedColor2
        {
            get { return _currentSelectedColor2; }
            set
            {
                _currentSelectedColor2 = value;
                if (colorSetData == null)
                {
                    return;
                }
                int packRef = value.PackUpgradeId;
                uint newColorIndex = value.index;

                // Weird Hack here to fix the fact this was broken in the past
                if (packRef == 0 && newColorIndex == 0)
                {
                    // Only the case of both pack id and raw index being zero is replaced; the
                    // substitute pack id drives the colour-set lookup and the substitute index is
                    // what reaches the config.
                    packRef = 410;
                    newColorIndex = 104960;
                }

                oobUIVehicleCustomizeData.ColorSet newColorPack = oobUIVehicleCustomizeData.ColorSet.FindPackByUpgradeId(colorSetData, packRef);

                // The view is given the original value while the config receives newColorIndex, so
                // the two differ only in the zero case above.
                uiView.ChangeSelectedColor2(newColorPack, value);
                updateConfig(delegate(CarConfig config) {
                    config.PaintColorSecondary = (int)newColorIndex;
                });
            }
        }

        /// <summary>
        /// Preview colours go through the preview delegate and leave the chosen colours untouched.
        /// </summary>
        public CustomizationImageIndex CurrentPreviewColor
        {
            get { return _currentPreviewColor; }
            set
            {
                _currentPreviewColor = value;
                if (colorSetData == null)
                {
                    return;
                }
                updatePreviewConfig(delegate(CarConfig config) {
                    config.PaintColorPrimary = (int)value.index;
                });
            }
        }

        public CustomizationImageIndex CurrentPreviewColor2
        {
            get { return _currentPreviewColor2; }
            set
            {
                _currentPreviewColor2 = value;
                if (colorSetData == null)
                {
                    return;
                }
                updatePreviewConfig(delegate(CarConfig config) {
                    config.PaintColorSecondary = (int)value.index;
                });
            }
        }


        /// <summary>
        /// Marks each colour set as owned or not, then redraws the finish and both colour pickers.
        /// </summary>
        public void RefreshData()
        {
            // This dictionary prevents lots of lookup calls to server
            Dictionary<int, bool> upgradePurchasedCache = new Dictionary<int, bool>(20);

            foreach (oobUIVehicleCustomizeData.ColorSet colorSet in colorSetData)
            {
                for (int colorSetSwatchIndex = 0; colorSetSwatchIndex < colorSet.colors.Length; colorSetSwatchIndex++)
                {
                    bool isPurchased = false;
                    int upgradeId = colorSet.upgradeId;

                    // Sets with no upgrade id are free and counted as owned without a lookup.
                    if (upgradeId <= 0)
                    {
                        isPurchased = true;
                    }
                    else if (!upgradePurchasedCache.TryGetValue(upgradeId, out isPurchased))
                    {
                        isPurchased = IsUpgradePurchased(playerProfileData, upgradeId);
                        // Each upgrade id is looked up once per refresh; later sets with the same
                        // id read the cache.
                        upgradePurchasedCache.Add(upgradeId, isPurchased);
                    }

                    // The inner loop runs once per swatch but the value depends only on the set,
                    // so the set ends up with one flag.
                    colorSet.isPurchased = isPurchased;
                }
            }

            //Refresh the selection display
            CurrentShownFinishIndex = CurrentShownFinishIndex;
            // Self-assignments re-run the setters to redraw with the new ownership data; the
            // finish setter also previews the finish again.
            CurrentShownColorSetIndex = CurrentShownColorSetIndex;
            CurrentShownColor2SetIndex = CurrentShownColor2SetIndex;
        }


        /// <summary>
        /// Wraps backwards through finishes; with an empty list the index becomes 0.
        /// </summary>
        public void SelectPrevPack()
        {
            int newPackIndex = CurrentShownFinishIndex - 1;
            if (newPackIndex < 0)
            {
                newPackIndex = finishData.Count - 1;
                if (newPackIndex < 0)
                {
                    newPackIndex = 0;
                }
            }
            CurrentShownFinishIndex = newPackIndex;
        }

        /// <summary>
        /// After wrapping, a finish sharing its unlockId with the previous entry is skipped when
        /// that unlock is already owned, by recursing to the next one.
        /// </summary>
        public void SelectNextPack()
        {
            int newPackIndex = CurrentShownFinishIndex + 1;
            if (newPackIndex >= finishData.Count)
            {
                newPackIndex = 0;
            }
            CurrentShownFinishIndex = newPackIndex;

            // Skip over the next paint finish if it's payable and already purchased
            if (newPackIndex > 0 &&
                finishData[newPackIndex].unlockId == finishData[newPackIndex - 1].unlockId &&
                IsUpgradePurchased(playerProfileData, finishData[newPackIndex].unlockId))
            {
                SelectNextPack();
            }
        }

        /// <summary>
        /// The four colour-set arrows wrap the same way as packs: below 0 goes to the last set,
        /// past the end goes to 0.
        /// </summary>
        public void SelectPrevColorSet()
        {
            int newPackColorSet = CurrentShownColorSetIndex - 1;
            if (newPackColorSet < 0)
            {
                newPackColorSet = colorSetData.Length - 1;
                if (newPackColorSet < 0)
                {
                    newPackColorSet = 0;
                }
            }
            CurrentShownColorSetIndex = newPackColorSet;
        }

        public void SelectNextColorSet()
        {
            int newPackColorSet = CurrentShownColorSetIndex + 1;
            if (newPackColorSet >= colorSetData.Length)
            {
                newPackColorSet = 0;
            }
            CurrentShownColorSetIndex = newPackColorSet;
        }

        public void SelectPrevColor2Set()
        {
            int newPackColorSet = CurrentShownColor2SetIndex - 1;
            if (newPackColorSet < 0)
            {
                newPackColorSet = colorSetData.Length - 1;
                if (newPackColorSet < 0)
                {
                    newPackColorSet = 0;
                }
            }
            CurrentShownColor2SetIndex = newPackColorSet;
        }

        public void SelectNextColor2Set()
        {
            int newPackColorSet = CurrentShownColor2SetIndex + 1;
            if (newPackColorSet >= colorSetData.Length)
            {
                newPackColorSet = 0;
            }
            CurrentShownColor2SetIndex = newPackColorSet;
        }

        /// <summary>
        /// The two hue sliders drive the primary and secondary colour set indices separately.
        /// </summary>
        public void ColorHueSliderMoved(int newHueIndex)
        {
            CurrentShownColorSetIndex = newHueIndex;
        }

        public void Color2HueSliderMoved(int newHueIndex)
        {
            CurrentShownColor2SetIndex = newHueIndex;
        }
    }

    /// <summary>
    /// An edit applied to a copied CarConfig before it is set on the vehicle.
    /// </summary>
    private delegate void ModifyConfigDelegate(CarConfig config);

    // // // Unity Functions // // // 
    
    private void Awake()
    {
        // Child panels are optional here; the null checks only guard the lookup.
        UnityEngine.Transform panelStripes = transform.Find("PanelStripes");
        if (panelStripes != null)
        {
            stripeSelectUI = panelStripes.GetComponent<oobUIVehicleCustomizeDecalOrStripePanel>();
        }

        UnityEngine.Transform panelDecals = transform.FindChild("PanelDecals");
        if (panelDecals != null)
        {
            decalSelectUI = panelDecals.GetComponent<oobUIVehicleCustomizeDecalOrStripePanel>();
        }

        UnityEngine.Transform panelPaint = transform.FindChild("PanelPaint");
        if (panelPaint != null)
        {
            paintSelectUI = panelPaint.GetComponent<oobUIVehicleCustomizePaintPanel>();
        }
       
        // Scene objects are found by name and path; a missing object throws here.
        carLoader = UnityEngine.GameObject.Find("oobUIVehicles").GetComponent<garsavelUICarSelect>();
        
        paintSelectButton = UnityEngine.GameObject.Find("oobUIGarage/CustomizeSelectPanel/oobUICustomizeFinishes").gameObject.GetComponent<UIButton>();
        decalSelectButton = UnityEngine.GameObject.Find("oobUIGarage/CustomizeSelectPanel/oobUICustomizeDecals").gameObject.GetComponent<UIButton>();
        stripeSelectButton = UnityEngine.GameObject.Find("oobUIGarage/CustomizeSelectPanel/oobUICustomizeStripes").gameObject.GetComponent<UIButton>();


        // -1 matches no vehicle id, so the first ChangeSelectedVehicle always loads a vehicle.
        currentlyShownVehicle = -1;
        changedColorOnThisVehicle = false;
    }

    /// <summary>
    /// Runs after Awake and the first OnEnable, so customizationData is still null during that
    /// first OnEnable refresh, which skips setup.
    /// </summary>
    public override void Start()
    {
        base.Start();
        customizationData = UnityEngine.GameObject.Find("oobUIVehicleCustomizeData").GetComponent<oobUIVehicleCustomizeData>();
        vehicleSelect = UnityEngine.GameObject.Find("VehicleSelect").GetComponent<oobUIMenuVehicleSelect>();

        // Image selects are required for stripes and decals, while every colour picker is wired
        // only if present; each picker gets the number of colour sets for its slider.
        stripeSelectUI.imageSelect.SelectionChanged = StripeSelectionButtonPressed;
        stripeSelectUI.imageSelect.SelectionPreviewChanged = this.StripeSelectionPreviewButtonPressed;
        if (stripeSelectUI.colorSelect != null)
        {
            stripeSelectUI.colorSelect.SelectionChanged = StripeColorSelectionButtonPressed;
            stripeSelectUI.colorSelect.HueSliderChanged = StripeColorHueSliderMoved;
            stripeSelectUI.colorSelect.SetColorSetCount(customizationData.colorSets.Length);
            stripeSelectUI.colorSelect.NextColorPackChanged = this.StripeColor1PackNext;
            stripeSelectUI.colorSelect.PrevColorPackChanged = this.StripeColor1PackPrev;
            // All pickers report to the same handler, which toggles the shared buy button.
            stripeSelectUI.colorSelect.ShownOrHidden = this.ColorSelectPopupShownOrHidden;
        }
        // The Decal Stuff
        decalSelectUI.imageSelect.SelectionChanged = DecalSelectionButtonPressed;
        decalSelectUI.imageSelect.SelectionPreviewChanged = this.DecalSelectionPreviewButtonPressed;
        if (decalSelectUI.colorSelect != null)
        {
            decalSelectUI.colorSelect.SelectionChanged = DecalColorSelectionButtonPressed;
            decalSelectUI.colorSelect.HueSliderChanged = DecalColorHueSliderMoved;
            decalSelectUI.colorSelect.SetColorSetCount(customizationData.colorSets.Length);
            decalSelectUI.colorSelect.NextColorPackChanged = this.DecalColor1PackNext;
            decalSelectUI.colorSelect.PrevColorPackChanged = this.DecalColor1PackPrev;
            decalSelectUI.colorSelect.ShownOrHidden = this.ColorSelectPopupShownOrHidden;
        }
        // The Paint Stuff
        if (paintSelectUI.colorSelect != null)
        {
            paintSelectUI.colorSelect.SelectionChanged = PaintColorSelectionButtonPressed;
            paintSelectUI.colorSelect.SelectionPreviewChanged = this.PaintColorPreviewButtonPressed;
            paintSelectUI.colorSelect.HueSliderChanged = PaintColorHueSliderMoved;
            paintSelectUI.colorSelect.SetColorSetCount(customizationData.colorSets.Length);
            paintSelectUI.colorSelect.NextColorPackChanged = this.PaintColor1PackNext;
            paintSelectUI.colorSelect.PrevColorPackChanged = this.PaintColor1PackPrev;
            paintSelectUI.colorSelect.ShownOrHidden = this.ColorSelectPopupShownOrHidden;
        }

        // The second paint picker drives the secondary colour through its own handlers.
        if (paintSelectUI.color2Select != null)
        {
            paintSelectUI.color2Select.SelectionChanged = this.PaintColor2SelectionButtonPressed;
            paintSelectUI.color2Select.SelectionPreviewChanged = this.PaintColor2PreviewButtonPressed;
            paintSelectUI.color2Select.HueSliderChanged = this.PaintColor2HueSliderMoved;
            paintSelectUI.color2Select.SetColorSetCount(customizationData.colorSets.Length);
            paintSelectUI.color2Select.NextColorPackChanged = this.PaintColor2PackNext;
            paintSelectUI.color2Select.PrevColorPackChanged = this.PaintColor2PackPrev;
            paintSelectUI.color2Select.ShownOrHidden = this.ColorSelectPopupShownOrHidden;
        }

        // A delayed refresh covers the setup that the first OnEnable refresh skipped.
        this.StartCoroutine(this.WaitAndRefreshData());
    }
    /// <summary>
    /// Waits half a second before refreshing.
    /// </summary>
    private System.Collections.IEnumerator WaitAndRefreshData()
    {
        yield return new UnityEngine.WaitForSeconds(.5f);
        RefreshData();
    }

    /// <summary>
    /// Leaving forward with unpaid previews either asks to buy them or throws them away.
    /// </summary>
    public override void StartTransition(UIPanelManager.SHOW_MODE transitionMode)
    {
        base.StartTransition(transitionMode);
        if (transitionMode == UIPanelManager.SHOW_MODE.DismissForward)
        {
            int cost = CalculateReprayCost();
            // The popup is offered only for a positive cost below the player's coins and when no
            // other popup is open; every other case undoes the previews.
            if (cost > 0 && cost < playerProfileData.CurrentPlayer.GetCoins() &&
                !oobUIPopup.AnyPopupsOpen())
            {
                UnityEngine.Object popup = SystemAssets.Load("UI/Common/oobUICustomizeConfirm");
                UnityEngine.GameObject obj = UnityEngine.Object.Instantiate(popup, new UnityEngine.Vector3(0, 0, 0), UnityEngine.Quaternion.identity) as UnityEngine.GameObject;
                obj.name = "oobUICustomizeConfirm";
                confirmPopup = obj.GetComponent<oobUIPopup>();

                confirmPopup.SetupComponents(oobUIPopup.BUTTON_CONFIG.TWO_BUTTONS, true);
                confirmPopup.SetTitle(Language.Get("CONFIRM_CUSTOMIZE_TITLE"));
                confirmPopup.SetTextFromKey("DLG_BODY_CONFIRM_CUSTOMIZE");
                confirmPopup.SetButton1LabelFromKey("Yes");
                confirmPopup.SetButton2LabelFromKey("No");
                // Yes buys through BuyUpgradePopUp; No restores the saved config.
                confirmPopup.SetButton1Action(this.BuyUpgradePopUp);
                confirmPopup.SetButton2Action(this.UndoPreviews);
                // The cost is recomputed here rather than reused from above.
                confirmPopup.SetResprayCost(CalculateReprayCost());
            }
            else
            {
                UndoPreviews();
            }
        }
    }

    /// <summary>
    /// Brings the panel in and routes the shared buy button to BuyUpgrade by method name, then
    /// shows the current respray price.
    /// </summary>
    public void PopulateAndBringInForward()
    {
        this.BringIn();

        // buy button
        buyButton.methodToInvoke = "BuyUpgrade";
        // The buy button calls BuyUpgrade on this component by name, so renaming that method
        // breaks the button.
        buyButton.scriptWithMethodToInvoke = this;
        UpdateResprayPurchaseUI();

        UnityEngine.Transform lockIcon = buyButton.gameObject.transform.Find("BuyInfoLockIcon");
        if (lockIcon)
        {
            lockIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Loads a vehicle's config into all three selections; ignored until profile data is ready or
    /// when the vehicle is already shown.
    /// </summary>
    public void ChangeSelectedVehicle(int shownVehicleIndex)
    {
        if (playerProfileData == null || !playerProfileData.isDataReady)
        {
            return;
        }
        
        // exit on no change condition
        if (currentlyShownVehicle == shownVehicleIndex)
        {
            return;
        }
        // Runs while currentlyShownVehicle and carConfig still refer to the old vehicle, so that
        // car is restored before switching.
        UndoPreviews();
        
        VehicleInstance vehicle = carLoader.GetVehicleInstance(shownVehicleIndex);
        if (vehicle == null)
        {
            return;
        }
            
        // Set only after a vehicle instance is found, so a missing instance leaves the old vehicle
        // current.
        currentlyShownVehicle = shownVehicleIndex;

        if (vehicle)
        {
            // The copy becomes the new baseline for undo and cost.
            carConfig = vehicle.GetCarConfig().ShallowCopy();
            // The finish goes first; each setter after it redraws its picker and writes the same
            // value back onto the vehicle through UpdateConfig, which also refreshes the price.
            paintSelection.SetCurrentShownFinishIndex((CarPaintFinishTable.PaintFinishes)carConfig.PaintFinishIndex);
            paintSelection.CurrentSelectedColor = (CustomizationImageIndex)(uint)carConfig.PaintColorPrimary;
            paintSelection.CurrentSelectedColor2 = (CustomizationImageIndex)(uint)carConfig.PaintColorSecondary;
            decalSelection.CurrentSelectedItem = (CustomizationImageIndex)(uint)carConfig.DecalIndex;
            decalSelection.CurrentSelectedColor = (CustomizationImageIndex)(uint)carConfig.DecalColor;
            stripeSelection.CurrentSelectedItem = (CustomizationImageIndex)(uint)carConfig.StripeIndex;
            stripeSelection.CurrentSelectedColor = (CustomizationImageIndex)(uint)carConfig.StripeColor;
        }
    }

    /// <summary>
    /// Refreshes on vehicle or upgrade changes; only a vehicle change resets the paint finish being
    /// browsed.
    /// </summary>
    public void onPlayerDataChanged(OnPlayerDataChangedParams dataChangedParam)
    {
        if (dataChangedParam.vehicleDataChanged || dataChangedParam.upgradesChanged)
        {
            bool updateFinishIndex = (dataChangedParam.vehicleDataChanged == true);
            RefreshData(updateFinishIndex);
        }
    }

    /// <summary>
    /// Rebuilds all selection state from the profile and customization data; when the profile is
    /// not ready, playerProfileData is cleared instead.
    /// </summary>
    private void RefreshData(bool updateFinishIndex = true)
    {
        UnityEngine.GameObject playerProfileDataObj = UnityEngine.GameObject.Find("PlayerProfileData");
        if (playerProfileDataObj)
        {
            playerProfileData = playerProfileDataObj.GetComponent<PlayerProfileData>();
            // customizationData is null until Start runs, so early calls only fetch the profile.
            if (playerProfileData.isDataReady && customizationData != null)
            {
                stripeSelectUI.playerProfileData = playerProfileData;
                decalSelectUI.playerProfileData = playerProfileData;
                paintSelectUI.playerProfileData = playerProfileData;

                stripeSelection.Setup(customizationData.stripePacks, customizationData.colorSets, stripeSelectUI, UpdateConfigStripe, UpdateOverrideConfigStripe, UpdateConfigStripeColor, playerProfileData);
                decalSelection.Setup(customizationData.decalPacks, customizationData.colorSets, decalSelectUI, UpdateConfigDecal, UpdateOverrideConfigDecal, UpdateConfigDecalColor, playerProfileData);
                // Every refresh reruns Setup, which resets the shown decal and stripe pack to the
                // first one and clears paint colours before they are reloaded below.
                paintSelection.Setup(customizationData.paintFinishes, customizationData.colorSets, paintSelectUI, UpdateConfig, UpdateOverrideConfig, playerProfileData, updateFinishIndex);

                if(playerProfileData.CurrentPlayer != null)
                {
                    // A different current vehicle goes through ChangeSelectedVehicle; the same
                    // vehicle reloads its config in place.
                    if (currentlyShownVehicle != playerProfileData.CurrentPlayer.GetCurrentVehicleId())
                    {
                        ChangeSelectedVehicle(playerProfileData.CurrentPlayer.GetCurrentVehicleId());
                    }
                    else
                    {
                        // Reloading the same vehicle replaces the baseline with the live config,
                        // so previews applied before this become part of it.
                        VehicleInstance vehicle = carLoader.GetVehicleInstance(currentlyShownVehicle);
                        carConfig = vehicle.GetCarConfig().ShallowCopy();
                        if (updateFinishIndex)
                        {
                            paintSelection.SetCurrentShownFinishIndex((CarPaintFinishTable.PaintFinishes)carConfig.PaintFinishIndex);
                        }
                        paintSelection.CurrentSelectedColor = (CustomizationImageIndex)(uint)carConfig.PaintColorPrimary;
                        paintSelection.CurrentSelectedColor2 = (CustomizationImageIndex)(uint)carConfig.PaintColorSecondary;
                        decalSelection.CurrentSelectedItem = (CustomizationImageIndex)(uint)carConfig.DecalIndex;
                        decalSelection.CurrentSelectedColor = (CustomizationImageIndex)(uint)carConfig.DecalColor;
                        stripeSelection.CurrentSelectedItem = (CustomizationImageIndex)(uint)carConfig.StripeIndex;
                        stripeSelection.CurrentSelectedColor = (CustomizationImageIndex)(uint)carConfig.StripeColor;
                    }
                }

                // Purchase flags and view redraws happen only while this panel's object is active.
                if (this.gameObject.active)
                {
                    stripeSelection.RefreshData();
                    decalSelection.RefreshData();
                    paintSelection.RefreshData();
                }
            }
            else
            {
                // With no ready profile, selection setters stop updating views and
                // ChangeSelectedVehicle returns early.
                playerProfileData = null;
            }
        }

    }

    // This gets called when the panel gets visible
    void OnEnable()
    {
        // Each time the panel is shown, profile and selections are reloaded.
        RefreshData();
    }

    // // // Other Functions // // // 

    private void ClearCustomizeChoiceButtons()
    {
        // Resets all three category buttons so that only the one for the panel shown next is
        // disabled.
        paintSelectButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
        decalSelectButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
        stripeSelectButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
    }

    /// <summary>
    /// The three Show methods share one pattern: hide the vehicle-select extras, set title and buy
    /// label keys, dismiss the other two panels and disable the button of the panel shown.
    /// </summary>
    public void ShowPaintPanel()
    {
        vehicleSelect.DismissAllProgressBarsAndBackground();
        vehicleSelect.descriptionBoxTitleText.Text = "Finishes";
        vehicleSelect.buyButtonText.Text = "apply_all";
        decalSelectUI.Dismiss();
        stripeSelectUI.Dismiss();
        paintSelectUI.BringIn();
        ClearCustomizeChoiceButtons();
        paintSelectButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
    }

    public void ShowDecalPanel()
    {
        vehicleSelect.DismissAllProgressBarsAndBackground();
        vehicleSelect.descriptionBoxTitleText.Text = "customize_decal_title";
        vehicleSelect.buyButtonText.Text = "apply_all";
        paintSelectUI.Dismiss();
        stripeSelectUI.Dismiss();
        decalSelectUI.BringIn();
        ClearCustomizeChoiceButtons();
        decalSelectButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
    }

    public void ShowStripePanel()
    {
        vehicleSelect.DismissAllProgressBarsAndBackground();
        vehicleSelect.descriptionBoxTitleText.Text = "customize_stripes_title";
        vehicleSelect.buyButtonText.Text = "apply_all";
        paintSelectUI.Dismiss();
        decalSelectUI.Dismiss();
        stripeSelectUI.BringIn();
        ClearCustomizeChoiceButtons();
        stripeSelectButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
    }

    /// <summary>
    /// Ids at or below 0 are free; with no profile anything else counts as unowned; otherwise it is
    /// owned if unlocked and purchased, or if both its coin and hard-cash costs are zero.
    /// </summary>
    public static bool IsUpgradePurchased(PlayerProfileData playerProfileData, int upgradeId)
    {
        if (upgradeId <= 0)
        {
            return true;
        }
        else if (playerProfileData == null)
        {
            return false;
        }
        // An unlocked entry that is not purchased falls through to the cost check below.
        UnlockedUpgrade uUpgrade = playerProfileData.FindInUnlockedUpgrades(upgradeId);
        if (uUpgrade != null && uUpgrade.isPurchased)
        {
            return true;
        }

        Upgrade upgrade = playerProfileData.GetUpgrade(upgradeId);
        if (upgrade.purchaseCost == 0 && upgrade.hardCashCost == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Pack arrows for each category just step the selection struct backwards or forwards with
    /// wraparound.
    /// </summary>
    private void StripePackLeftPressed()
    {
        //If buy right now isn't selected then do other stuff
        this.stripeSelection.SelectPrevPack();
    }

    private void StripePackRightPressed()
    {
        //If buy right now isn't selected then do other stuff
        this.stripeSelection.SelectNextPack();
    }

    private void DecalPackLeftPressed()
    {
        //If buy right now isn't selected then do other stuff
        this.decalSelection.SelectPrevPack();
    }

    private void DecalPackRightPressed()
    {
        //If buy right now isn't selected then do other stuff
        this.decalSelection.SelectNextPack();
    }

    private void PaintFinishLeftPressed()
    {
        this.paintSelection.SelectPrevPack();
    }

    private void PaintFinishRightPressed()
    {
        this.paintSelection.SelectNextPack();
    }

    /// <summary>
    /// Image and colour handlers forward the chosen index straight into the matching selection
    /// setter.
    /// </summary>
    private void StripeSelectionButtonPressed(CustomizationImageIndex selection)
    {
        this.stripeSelection.CurrentSelectedItem = selection;
    }

    private void StripeSelectionPreviewButtonPressed(CustomizationImageIndex selection)
    {
        this.stripeSelection.CurrentPreviewSelectedItem = selection;
    }

    private void StripeColorSelectionButtonPressed(CustomizationImageIndex selection)
    {
        this.stripeSelection.CurrentSelectedColor = selection;
    }

    private void StripeColorSelectionPreviewButtonPressed(CustomizationImageIndex selection)
    {
        this.stripeSelection.CurrentPreviewSelectedItem = selection;
    }

    /// <summary>
    /// Each hue slider handler snaps the raw position to a colour-set slot, moves the selection to
    /// it and returns the snapped position for the slider to use.
    /// </summary>
    private float StripeColorHueSliderMoved(float newSliderPosition, float oldSliderPosition)
    {
        int hueIndex;
        float snapPosition = CalculateSnapHueSlider(newSliderPosition, out hueIndex);
        this.stripeSelection.ColorHueSliderMoved(hueIndex);
        return snapPosition;
    }

    private void DecalSelectionButtonPressed(CustomizationImageIndex selection)
    {
        this.decalSelection.CurrentSelectedItem = selection;
    }

    private void DecalSelectionPreviewButtonPressed(CustomizationImageIndex selection)
    {
        this.decalSelection.CurrentPreviewSelectedItem = selection;
    }

    private void DecalColorSelectionButtonPressed(CustomizationImageIndex selection)
    {
        this.decalSelection.CurrentSelectedColor = selection;
    }

    private float DecalColorHueSliderMoved(float newSliderPosition, float oldSliderPosition)
    {
        int hueIndex;
        float snapPosition = CalculateSnapHueSlider(newSliderPosition, out hueIndex);
        this.decalSelection.ColorHueSliderMoved(hueIndex);
        return snapPosition;
    }
    
    private void PaintColorSelectionButtonPressed(CustomizationImageIndex selection)
    {
        this.paintSelection.CurrentSelectedColor = selection;
    }

    private void PaintColor2SelectionButtonPressed(CustomizationImageIndex selection)
    {
        this.paintSelection.CurrentSelectedColor2 = selection;
    }

    private void PaintColorPreviewButtonPressed(CustomizationImageIndex selection)
    {
        this.paintSelection.CurrentPreviewColor = selection;
    }

    private void PaintColor2PreviewButtonPressed(CustomizationImageIndex selection)
    {
        this.paintSelection.CurrentPreviewColor2 = selection;
    }

    private float PaintColorHueSliderMoved(float newSliderPosition, float oldSliderPosition)
    {
        int hueIndex;
        float snapPosition = CalculateSnapHueSlider(newSliderPosition, out hueIndex);
        this.paintSelection.ColorHueSliderMoved(hueIndex);
        return snapPosition;
    }

    private float PaintColor2HueSliderMoved(float newSliderPosition, float oldSliderPosition)
    {
        print(newSliderPosition);
        int hueIndex;
        float snapPosition = CalculateSnapHueSlider(newSliderPosition, out hueIndex);
        this.paintSelection.Color2HueSliderMoved(hueIndex);
        return snapPosition;
    }

    /// <summary>
    /// Converts a 0..1 slider position to the nearest colour-set index and the position of that
    /// slot.
    /// </summary>
    private float CalculateSnapHueSlider(float hueSliderPosition, out int hueIndex)
    {
        int hueSlotCount = this.customizationData.colorSets.Length;

        // Slots are evenly spaced from 0 to 1, e.g. 5 colour sets give an interval of 1/4 = 0.25.
        float snapInterval = 1f / (hueSlotCount - 1);
        // Half an interval is added before truncating, which rounds to the nearest slot: position
        // 0.6 gives (0.6 + 0.125) / 0.25 = 2.9, so index 2.
        hueIndex = (int)((0 + hueSliderPosition + (snapInterval * .5f)) / snapInterval);
        if (hueIndex < 0)
        {
            hueIndex = 0;
        }
        else if (hueIndex >= hueSlotCount)
        {
            hueIndex = hueSlotCount - 1;
        }
        // Returns the slot's own position, e.g. index 2 gives 0.5.
        return snapInterval * hueIndex;
    }

    private void PaintColor1PackNext()
    {
        this.paintSelection.SelectNextColorSet();
    }

    private void PaintColor1PackPrev()
    {
        this.paintSelection.SelectPrevColorSet();
    }

    private void PaintColor2PackNext()
    {
        this.paintSelection.SelectNextColor2Set();
    }

    private void PaintColor2PackPrev()
    {
        this.paintSelection.SelectPrevColor2Set();
    }

    private void DecalColor1PackNext()
    {
        this.decalSelection.SelectNextColorSet();
    }

    private void DecalColor1PackPrev()
    {
        this.decalSelection.SelectPrevColorSet();
    }

     private void StripeColor1PackNext()
    {
        this.stripeSelection.SelectNextColorSet();
    }

    private void StripeColor1PackPrev()
    {
        this.stripeSelection.SelectPrevColorSet();
    }

    /// <summary>
    /// Keeps the buy button disabled while a colour popup is open: it is toggled only when its
    /// enabled state equals shown, leaving it enabled as !shown.
    /// </summary>
    private void ColorSelectPopupShownOrHidden(bool shown)
    {
        if (buyButton.controlIsEnabled == shown)
        {
            buyButton.controlIsEnabled = !buyButton.controlIsEnabled;
        }
        this.colorSelectPopupShowing = shown;
    }


    /// <summary>
    /// These wrappers store the packed index into one CarConfig field; the Override variants are
    /// for previews and leave changedColorOnThisVehicle alone.
    /// </summary>
    private void UpdateConfigStripe(CustomizationImageIndex stripe)
    {
        UpdateConfig(delegate(CarConfig config) {
            config.StripeIndex = (int)stripe.index;
        });
    }

    private void UpdateOverrideConfigStripe(CustomizationImageIndex stripe)
    {
        UpdateOverrideConfig(delegate(CarConfig config) {
            config.StripeIndex = (int)stripe.index;
        });
    }

    private void UpdateConfigStripeColor(CustomizationImageIndex color)
    {
        UpdateConfig(delegate(CarConfig config) {
            config.StripeColor = (int)color.index;
        });
    }

    private void UpdateConfigDecal(CustomizationImageIndex stripe)
    {
        UpdateConfig(delegate(CarConfig config) {
            config.DecalIndex = (int)stripe.index;
        });
    }

    private void UpdateOverrideConfigDecal(CustomizationImageIndex stripe)
    {
        UpdateOverrideConfig(delegate(CarConfig config) {
            config.DecalIndex = (int)stripe.index;
        });
    }

    private void UpdateConfigDecalColor(CustomizationImageIndex color)
    {
        UpdateConfig(delegate(CarConfig config) {
            config.DecalColor = (int)color.index;
        });
    }

    //This function is meant to update the color, primary or secondary so you can get a sense of what this color would be like.
    //Originally it sets the primary color to to OverRideconfig so that way you can see the effects of the paint and then
    //Revert the changes if you don't like it, this way it's not set till the buy button is hit.
    private void UpdateConfig(ModifyConfigDelegate modify)
    {
        UpdateOverrideConfig(modify);
        // Only this path marks the vehicle as changed; previews go straight to
        // UpdateOverrideConfig.
        changedColorOnThisVehicle = true;
    }

    /// <summary>
    /// Applies an edit to the shown vehicle without saving it, then refreshes the respray price;
    /// does nothing if the vehicle is not loaded.
    /// </summary>
    private void UpdateOverrideConfig(ModifyConfigDelegate modify)
    {
        VehicleInstance vehicle = carLoader.GetVehicleInstance(currentlyShownVehicle);
        if (vehicle != null)
        {
            CarConfig originalConfig = vehicle.GetCarConfig();
            // Edits go to a copy that replaces the vehicle's config, so earlier previews already
            // on the vehicle are carried into it.
            CarConfig newConfig = originalConfig.ShallowCopy();
            if (modify != null)
            {
                modify(newConfig);
            }
            vehicle.setConfig(newConfig);
            UpdateResprayPurchaseUI();
        }
    }

    //unlike the other versions this seeks out the proper things to revert back to
    private void UndoPreviews()
    {
        VehicleInstance vehicle = carLoader.GetVehicleInstance(currentlyShownVehicle);
        if (vehicle != null)
        {
            // Puts the baseline snapshot back on the car and closes any confirm popup.
            vehicle.setConfig(this.carConfig);
            CloseConfirmPopup();
        }
    }

    /// <summary>
    /// Closes and forgets the confirm popup; safe to call when none is open.
    /// </summary>
    private void CloseConfirmPopup()
    {
        if (confirmPopup)
        {
            confirmPopup.CloseBox();
            confirmPopup = null;
        }
    }

    /// <summary>
    /// Prices the difference between the live vehicle config and the baseline snapshot; 0 when no
    /// vehicle is loaded.
    /// </summary>
    private int CalculateReprayCost()
    {
        VehicleInstance vehicle = carLoader.GetVehicleInstance(currentlyShownVehicle);
        if (vehicle == null)
        {
            return 0;
        }

        // Calculating the Order Cost
        CarConfig config = vehicle.GetCarConfig();
        int purchaseCost = 0;

        // Finish Price
        CarPaintFinishTable.PaintFinishes finish = (CarPaintFinishTable.PaintFinishes)config.PaintFinishIndex;
        // The finish price comes from the upgrade named after the live finish, and is charged only
        // if the base paint changed.
        Upgrade shownUpgrade = playerProfileData.GetUpgradeByAssetName(finish.ToString());
        if (shownUpgrade != null)
        {
            purchaseCost = shownUpgrade.purchaseCost;
        }

        CustomizationImageIndex stripeIndex = (CustomizationImageIndex)(uint)config.StripeIndex;
        CustomizationImageIndex DecalIndex = (CustomizationImageIndex)(uint)config.DecalIndex;

        // The base counts as changed when the finish or either paint colour differs, or a decal or
        // stripe colour differs while an image is chosen (image index not 0).
        bool baseChanged = false;
        if (carConfig.PaintFinishIndex != config.PaintFinishIndex)
        {
            baseChanged = true;
        }
        if (carConfig.PaintColorPrimary != config.PaintColorPrimary)
        {
            baseChanged = true;
        }
        if (carConfig.PaintColorSecondary != config.PaintColorSecondary)
        {
            baseChanged = true;
        }
        
        if (carConfig.DecalColor != config.DecalColor && DecalIndex.PackImageIndex != 0)
        {
            baseChanged = true;
        }
        if (carConfig.StripeColor != config.StripeColor && stripeIndex.PackImageIndex != 0)
        {
            baseChanged = true;
        }

        // Example: finish upgrade costs 100 and only the primary colour changed, so cost is 100;
        // an unchanged base makes it 0 whatever the finish costs.
        int cost = baseChanged ? purchaseCost : 0;
        
        // A new decal or stripe with a non-zero image adds its pack's price, e.g. 100 for the base
        // plus a 50-coin decal gives 150.
        if (carConfig.DecalIndex != config.DecalIndex && DecalIndex.PackImageIndex != 0)
        {
            Upgrade upgrade = playerProfileData.GetUpgrade(DecalIndex.PackUpgradeId);
            cost += upgrade.purchaseCost;
        }
       
        if (carConfig.StripeIndex != config.StripeIndex && stripeIndex.PackImageIndex != 0)
        {
            Upgrade upgrade = playerProfileData.GetUpgrade(stripeIndex.PackUpgradeId);
            cost += upgrade.purchaseCost;
        }


        return cost;
    }

    /// <summary>
    /// Recomputes the cost and shows it on the vehicle-select buy options, returning it for the
    /// purchase path.
    /// </summary>
    private int UpdateResprayPurchaseUI()
    {
        int cost = CalculateReprayCost();
        
        vehicleSelect.BringInBuyOptions(cost);
        return cost;
    }


    /// <summary>
    /// Uploads the live config at the current price; the upload call decides whether the player can
    /// pay.
    /// </summary>
    private void BuyUpgrade()
    {
        int cost = UpdateResprayPurchaseUI();
        VehicleInstance vehicle = carLoader.GetVehicleInstance(currentlyShownVehicle);
        if (vehicle != null)
        {
            CarConfig config = vehicle.GetCarConfig();
            if (playerProfileData.UploadVehicleColorChanges(config, cost))
            {
                // On success the live config becomes the new baseline, so the next price check
                // compares against it and shows 0 until further changes.
                carConfig = vehicle.GetCarConfig().ShallowCopy();
                changedColorOnThisVehicle = false;
                UpdateResprayPurchaseUI();
            }
            else
            {
                // On failure previews are reverted only while a confirm popup exists; from the
                // plain buy button they stay on the car.
                if (confirmPopup)
                {
                    UndoPreviews();
                }
                oobUIGarage.ShowNotEnoughMoolahDialog();
            }
        }
    }
    /// <summary>
    /// Popup version of BuyUpgrade: same upload and baseline update, but no price refresh, and the
    /// popup is closed in every case.
    /// </summary>
    private void BuyUpgradePopUp()
    {
        int cost = CalculateReprayCost();
        VehicleInstance vehicle = carLoader.GetVehicleInstance(currentlyShownVehicle);
        if (vehicle != null)
        {
            CarConfig config = vehicle.GetCarConfig();
            if (playerProfileData.UploadVehicleColorChanges(config, cost))
            {
                carConfig = vehicle.GetCarConfig().ShallowCopy();
                changedColorOnThisVehicle = false;
            }
            else
            {
                if (confirmPopup)
                {
                    UndoPreviews();
                }
                oobUIGarage.ShowNotEnoughMoolahDialog();
            }
        }
        // Reached on success, on failure and when no vehicle is loaded, so the popup never stays
        // open after Yes.
        CloseConfirmPopup();
    }
}
