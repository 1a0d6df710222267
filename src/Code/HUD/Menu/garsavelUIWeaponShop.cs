/*
 * Runs the weapon-upgrade shop for the vehicle the garage shows. A click on a weapon tab
 * highlights that tab, sets the title and calls PopulateAndBringInForward. That method asks the
 * profile data for the vehicle's upgrades of that type and starts a coroutine that adds them to
 * the list one per frame, then selects an item. UpgradeSelected fills the sidebar, shows either
 * buy options or the installed panel, and marks the position dot. The buy button leads to
 * BuyUpgrade, then a confirmation popup whose callback records the purchase through
 * PurchaseItemFinal and pushes the new configs to the vehicles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class garsavelUIWeaponShop : UIPanel
{
    // References to buttons in scene
    public oobUIHorizontalUpgradeList WeaponSelectList;

    public UIButton leftArrow;
    public UIButton rightArrow;

    public UIButton weaponTimeBombButton;
    public UIButton weaponFlametracksButton;
    public UIButton weaponRocketButton;
    public UIButton weaponWarpgunButton;
    public UIButton weaponRailgunButton;

    private oobUITitleBar titleBar;
    private oobUIMenuVehicleSelect vehicleSelect;

    // references to items in sidebar
    public SpriteText purchaseBoxTitle;
    public SpriteText purchaseBoxDescription;
    public UIButton buyButton;
    public SpriteText costText;

    // members
    private PlayerProfileData ppd;
    /// <summary>
    /// Holds up to ten dots, taken in child order from UpgradeSelect/UpgradeDots; Awake then lays
    /// out all ten slots, so it expects ten dot children.
    /// </summary>
    private UIButton[] upgradeDots;
    private UIPanel upgradeDotsParentPanel;

    private IOobUIPopup popupBox;

    /// <summary>
    /// Both are reset on each populate and set by the fill coroutine, which selects the first
    /// locked item if there is one and the first item otherwise.
    /// </summary>
    private oobUIUpgradeListItem firstUpgrade = null;
    private oobUIUpgradeListItem firstLockedUpgrade = null;

    private void Awake()
    {
        titleBar = GameObject.Find("oobUIGarage/MainMenuButtons/TitleBar").GetComponent<oobUITitleBar>();
        vehicleSelect = GameObject.Find("VehicleSelect").GetComponent<oobUIMenuVehicleSelect>();

        // create the sprite array and get the dots
        upgradeDots = new UIButton[10];
        Transform child = transform.Find("UpgradeSelect/UpgradeDots");
        int count = 0;

        if (child)
        {
            foreach (Transform theChild in child)
            {
                if (theChild)
                {
                    UIButton theButton = theChild.GetComponent<UIButton>();
                    upgradeDots[count] = theButton;
                    count++;
                }
            }
            upgradeDotsParentPanel = child.GetComponent<UIPanel>();
        }

        count = 0;
        foreach (UIButton theDot in upgradeDots)
        {
            EZScreenPlacement screenPlacement = theDot.GetComponent<EZScreenPlacement>();
            Vector3 pos = screenPlacement.screenPos;
            // The dots are spaced 65 apart starting at 0, so the dot at index 3 sits at x 195.
            pos.x = ((float)65 * (float)count);
            screenPlacement.screenPos = pos;
            count++;
        }
    }

    void Start()
    {
        // The profile data is fetched in Start, so PopulateAndBringInForward fetches it again if
        // it runs first.
        ppd = GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>();
    }

    // overridden in derived classes for specific weapons - do we need to do this anymore?
    public virtual void PopulateAndBringInForward(eUpgradeType upgradeType)
    {
        WeaponSelectList.ClearScrollList();

        List<Upgrade> upgradeList = null;

        // The index is read now, so the list matches the vehicle shown at the moment of the click.
        int shownVehicleIndex = vehicleSelect.shownVehicleIndex;

        // hack, this should never happen but could on a bad build
        if (ppd == null)
        {
            ppd = GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>();
        }

        if (ppd != null)
        {
            upgradeList = ppd.GenerateUpgradeListBasedOnCar(upgradeType, shownVehicleIndex);

            StartTransition(UIPanelManager.SHOW_MODE.BringInForward);

            firstUpgrade = null;
            firstLockedUpgrade = null;

            if (upgradeList != null)
            {
                // Items are added over several frames, so the selection happens after this method
                // returns.
                StartCoroutine(FillInUpgradeListItems(upgradeList));
            }

            if (leftArrow && rightArrow)
            {
                // The arrows call these methods by name on the upgrade list, not on this panel.
                leftArrow.methodToInvoke = "PrevUpgradeClicked";
                rightArrow.methodToInvoke = "NextUpgradeClicked";
                leftArrow.scriptWithMethodToInvoke = WeaponSelectList;
                rightArrow.scriptWithMethodToInvoke = WeaponSelectList;
            }

            buyButton.methodToInvoke = "BuyUpgrade";
            buyButton.scriptWithMethodToInvoke = this;

            for (int i = 0; i < upgradeDots.Length; ++i)
            {
                // Only dots for existing items stay visible; with 3 upgrades, dots 0 to 2 are
                // shown and 3 to 9 are hidden.
                if (i > upgradeList.Count - 1)
                {
                    upgradeDots[i].gameObject.SetActiveRecursively(false);
                }
                else
                {
                    upgradeDots[i].gameObject.SetActiveRecursively(true);
                }
            }
        }
        else
        {
            Debug.Log("PPD is null... I blame sam");
        }
    }

    private IEnumerator FillInUpgradeListItems(List<Upgrade> upgradeList)
    {
        GameObject go = GameObject.Find("WeaponTextureArray");
        if (go != null)
        {
            oobUIUpgradeListItem lastUnlockedUpgrade = null;
            oobUIUpgradeListItem lastUpgrade = null;
            RaceTextureArray upgradeTextureArray = go.GetComponent<RaceTextureArray>();
            foreach (Upgrade u in upgradeList)
            {
                UnlockedUpgrade unlocked = ppd.FindInUnlockedUpgrades(u);
                // The texture name is built from the asset name; if no texture is found, the
                // wbombdrop texture is used instead.
                Texture2D texture = upgradeTextureArray.GetTexture("UI_garsavel_weapon_" + u.assetName);

                int target = u.goalCost;
                // This is the number of goals still missing; for example, a goal cost of 12 with 9
                // goals done leaves 3. The full-game check below sets it to 0.
                int goalForUpgrade = target - ppd.totalGoalsCompleted;
                // hack for full game
                if (ppd.CurrentPlayer.GetHasFullGame())
                {
                    goalForUpgrade = 0;
                }

                oobUIUpgradeListItem newListItem;
                if (texture != null)
                {
                    // The first flag is true only when the upgrade is in the unlocked list and no
                    // goals remain; the second is true only when it is also marked purchased.
                    newListItem = WeaponSelectList.AddUpgrade(u, texture, ((unlocked != null) && !(goalForUpgrade > 0)), ((unlocked != null) && unlocked.isPurchased));
                }
                else
                {
                    newListItem = WeaponSelectList.AddUpgrade(u, upgradeTextureArray.GetTexture("UI_garsavel_weapon_wbombdrop"), ((unlocked != null) && !(goalForUpgrade > 0)), ((unlocked != null) && unlocked.isPurchased));
                }

                // Without the full game, rfg upgrades are shown locked even when they would
                // otherwise be open.
                if ((!newListItem.locked) && (!ppd.CurrentPlayer.GetHasFullGame()) && (u.rfg == true))
                {
                    newListItem.locked = true;
                }

                // Locked items are checked in list order, so this records the earliest one.
                if ((newListItem.locked) && (firstLockedUpgrade == null))
                {
                    firstLockedUpgrade = newListItem;
                }

                if (firstUpgrade == null)
                {
                    firstUpgrade = newListItem;
                }

                lastUpgrade = newListItem;
                // Yielding once per item spreads the list building over frames.
                yield return null;
            }

            // A locked item is preferred for the first selection, so the shop opens on something
            // that can still be bought or earned.
            if (firstLockedUpgrade != null)
            {
                UpgradeSelected(firstLockedUpgrade);
                WeaponSelectList.UpgradeSelectedNew(firstLockedUpgrade);
            }
            else
            {
                UpgradeSelected(firstUpgrade);
                WeaponSelectList.UpgradeSelectedNew(firstUpgrade);
            }
        }
    }

    public void UpgradeSelected(oobUIUpgradeListItem selectedUpgrade)
    {
        CheckToHideScrollButtons();

        purchaseBoxTitle.Text = selectedUpgrade.vehicleUpgrade.name;
        purchaseBoxDescription.Text = selectedUpgrade.vehicleUpgrade.description;

        Upgrade selectedUpgradeObject = selectedUpgrade.vehicleUpgrade;
        Upgrade prerequisiteUpgradeObject = null;

        UnlockedUpgrade unlockedSelectedUpgrade = ppd.FindInUnlockedUpgrades(selectedUpgradeObject);
        UnlockedUpgrade unlockedPrerequisiteUpgrade = null;
        // A negative id means there is no prerequisite; in that case both prerequisite values stay
        // null.
        if (selectedUpgradeObject.prerequisiteId >= 0)
        {
            prerequisiteUpgradeObject = ppd.GetUpgrade(selectedUpgradeObject.prerequisiteId);

            unlockedPrerequisiteUpgrade = ppd.FindInUnlockedUpgrades(prerequisiteUpgradeObject);
        }

        if (unlockedSelectedUpgrade == null) // if it is locked, show buy options
        {
            int target = selectedUpgradeObject.goalCost;
            int goalForUpgrade = target - ppd.totalGoalsCompleted;
            // hack for full
            if (ppd.CurrentPlayer.GetHasFullGame())
            {
                goalForUpgrade = 0;
            }

            //not really purchasable, prereq not purchased, perm upgrade, vehicle not owned, rfg pack && not full game, goalsNeeded
            if ((unlockedPrerequisiteUpgrade == null && prerequisiteUpgradeObject != null && selectedUpgradeObject.lifespan == 0)
                || (!vehicleSelect.shownVehicleIsOwned)
                || (!ppd.CurrentPlayer.GetHasFullGame() && selectedUpgradeObject.rfg == true)
                || goalForUpgrade > 0
               )
            {
                vehicleSelect.DismissBuyOptions();
                vehicleSelect.installedPanel.Dismiss();
                // Here the item's locked flag is overwritten from this check, so it can differ
                // from the value set while filling the list.
                selectedUpgrade.locked = true;
            }
            else
            {
                vehicleSelect.BringInBuyOptions(selectedUpgrade.vehicleUpgrade.purchaseCost);
                vehicleSelect.installedPanel.Dismiss();
                selectedUpgrade.locked = false;
            }
        }
        else // else: show it as installed
        {
            vehicleSelect.DismissBuyOptions();
            vehicleSelect.installedPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInBack);
            selectedUpgrade.locked = false;
        }
        // hide the lock icon
        buyButton.transform.parent.FindChild("BuyInfoLockIcon").gameObject.SetActiveRecursively(false);

        int selectedIndex = WeaponSelectList.scrollList.GetIndexOfCurrentItem(selectedUpgrade.GetComponent<UIListItemContainer>());

        ResetDots();
        // The dot at the selected index is set to DISABLED to mark the current item; an index of
        // 10 or more leaves all dots normal.
        if (selectedIndex < upgradeDots.Length)
        {
            upgradeDots[selectedIndex].SetControlState(UIButton.CONTROL_STATE.DISABLED);
        }
    }

    private void ResetDots()
    {
        for (int i = 0; i < upgradeDots.Length; ++i)
        {
            // The null check covers slots that Awake left empty.
            if (upgradeDots[i] != null)
            {
                upgradeDots[i].SetControlState(UIButton.CONTROL_STATE.NORMAL);
            }
        }
    }

    public void UpgradeDeselected()
    { }

    private void ClearVehicleUpgradeSelectButtonStates()
    {
        weaponTimeBombButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
        weaponFlametracksButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
        weaponRocketButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
        weaponWarpgunButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
        weaponRailgunButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
    }

    // OnClicked of each weapon tab
    public void TimeBombClicked()
    {
        ClearVehicleUpgradeSelectButtonStates();
        // Every tab is reset first, then the clicked one is DISABLED to mark it as current; the
        // other four click handlers follow the same order.
        weaponTimeBombButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
        titleBar.WeaponTimeBomb();
        PopulateAndBringInForward(eUpgradeType.UPGRADE_TIMEBOMB);
        vehicleSelect.DismissAllProgressBars();
    }

    public void FlametracksClicked()
    {
        ClearVehicleUpgradeSelectButtonStates();
        weaponFlametracksButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
        titleBar.WeaponFlametracks();
        PopulateAndBringInForward(eUpgradeType.UPGRADE_FLAMETRACKS);
        vehicleSelect.DismissAllProgressBars();
    }

    public void RocketClicked()
    {
        ClearVehicleUpgradeSelectButtonStates();
        weaponRocketButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
        titleBar.WeaponRocket();
        PopulateAndBringInForward(eUpgradeType.UPGRADE_ROCKET);
        vehicleSelect.DismissAllProgressBars();
    }

    public void WarpGunClicked()
    {
        ClearVehicleUpgradeSelectButtonStates();
        weaponWarpgunButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
        titleBar.WeaponWarpgun();
        PopulateAndBringInForward(eUpgradeType.UPGRADE_WARPGUN);
        vehicleSelect.DismissAllProgressBars();
    }

    public void RailgunClicked()
    {
        ClearVehicleUpgradeSelectButtonStates();
        weaponRailgunButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
        titleBar.WeaponRailgun();
        PopulateAndBringInForward(eUpgradeType.UPGRADE_RAILGUN);
        vehicleSelect.DismissAllProgressBars();
    }

    private void BuyUpgrade()
    {
        // hack for realtime full game downloads
        if (ppd.CurrentPlayer.GetHasFullGame() || !WeaponSelectList.selectedItem.vehicleUpgrade.rfg)
        {
            int prereqId = WeaponSelectList.selectedItem.vehicleUpgrade.prerequisiteId;
            bool prereqPurchased = false;

            UnlockedUpgrade unlockedPrereq = ppd.FindInUnlockedUpgrades(prereqId);
            // An id of -1 means there is no prerequisite; if the prerequisite is not unlocked, the
            // click does nothing.
            prereqPurchased = (prereqId == -1) || (unlockedPrereq != null);

            if (prereqPurchased)
            {
                PurchaseUpgrade(WeaponSelectList.selectedItem.vehicleUpgrade, false);
                // This runs right after the popup opens, before the player answers it.
                WeaponSelectList.MarkItemAsPurchased();
            }
        }
        else
        {
            oobUIPaywall.CreatePaywallPopup();
        }
    }

    public void PurchaseUpgrade(Upgrade selectedUpgrade, bool cashPurchase)
    {
        Upgrade upgrade = selectedUpgrade;
        // Launch the confirmation dialog
        popupBox = MakePopupPurchaseConfirm(ppd, upgrade, cashPurchase, PurchaseUnlockedItemPostConfirmation);
    }

    protected void PurchaseUnlockedItemPostConfirmation(Upgrade confirmedUpgrade, bool cashPurchase)
    {
        ClosePopup();

        // Make sure something hasn't changed while we're waiting to hear back from the user
        if (WeaponSelectList.selectedItem.vehicleUpgrade != confirmedUpgrade)
        {
            return;
        }

        // The purchase is made for the item that is selected now, which the check above matched
        // against the confirmed upgrade.
        PurchaseItemFinal(WeaponSelectList.selectedItem.vehicleUpgrade, cashPurchase);

        vehicleSelect.installedPanel.BringIn();

        List<CarConfig> playerVehicles = ppd.GetPlayerVehicles();
        foreach (CarConfig vehicle in playerVehicles)
        {
            // Every owned vehicle's config is refreshed, but an instance is updated only when the
            // current vehicle's instance has that vehicle's type.
            ppd.UpdateCarConfigUpgrades(vehicle);

            // update vehicle instances
            garsavelUICarSelect carSelect = GameObject.Find("oobUIVehicles").GetComponent<garsavelUICarSelect>();

            if (carSelect)
            {
                VehicleInstance instance = carSelect.GetVehicleInstance(ppd.CurrentPlayer.GetCurrentVehicleId());

                if (instance.GetCarConfig().VehicleType == vehicle.VehicleType)
                {
                    instance.setConfig(vehicle);
                }
            }
        }
    }

    public void PurchaseItemFinal(Upgrade upgrade, bool cashPurchase)
    {
        // The purchase is recorded first, then every vehicle's upgrades are recomputed and the
        // game data is rebuilt only for the current vehicle.
        ppd.PurchaseUpgrade(upgrade, cashPurchase);

        List<CarConfig> playerVehicles = ppd.GetPlayerVehicles();

        foreach (CarConfig vehicle in playerVehicles)
        {
            ppd.UpdateCarConfigUpgrades(vehicle);

            if (ppd.CurrentPlayer.GetCurrentVehicleId() == vehicle.id)
            {
                ppd.SetupPlayerGameData(vehicle);
            }
        }
    }

    private IOobUIPopup MakePopupPurchaseConfirm(PlayerProfileData playerProfileData, Upgrade upgrade, bool cashPurchase, oobUIPopupPurchaseConfirm.PurchaseConfirmedDelegate PurchaseUnlockedItemPostConfirmation)
    {
        oobUIPopupPurchaseConfirm purchaseConfirm = new oobUIPopupPurchaseConfirm();
        // The popup flow gets the callback, which later runs PurchaseUnlockedItemPostConfirmation
        // with the confirmed upgrade.
        purchaseConfirm.CashPurchaseConfirmationPopupFlow(playerProfileData, upgrade, cashPurchase, PurchaseUnlockedItemPostConfirmation);

        return purchaseConfirm;
    }

    private void ClosePopup()
    {
        if (popupBox != null)
        {
            popupBox.CloseBox();
        }

        // The reference is cleared in all cases, so a repeated call does nothing.
        popupBox = null;
    }

    public override void StartTransition(UIPanelManager.SHOW_MODE mode)
    {
        base.StartTransition(mode);
    }

    private void CheckToHideScrollButtons()
    {
        // The left arrow is hidden on the first item and the right arrow on the last; with 4 items
        // and index 3 selected, only the left arrow shows.
        if (WeaponSelectList.upgradeSelectedCount == 0)
        { leftArrow.gameObject.SetActiveRecursively(false); }
        else
        { leftArrow.gameObject.SetActiveRecursively(true); }

        if (WeaponSelectList.upgradeSelectedCount == WeaponSelectList.scrollList.Count - 1)
        { rightArrow.gameObject.SetActiveRecursively(false); }
        else
        { rightArrow.gameObject.SetActiveRecursively(true); }
    }

}
