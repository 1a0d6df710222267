/*
 * Shows, in the garage, the upgrades of one category for the vehicle currently shown by the
 * vehicle-select screen, lets the player step through them, and runs a confirm-then-purchase flow.
 * A category click resets the category buttons and calls PopulateAndBringInForward, which clears
 * the list, asks the profile data for that car's upgrades, sets up the progress-bar range and
 * starts a coroutine that adds one list item per frame. When the coroutine finishes it selects the
 * first locked item, or else the first item. UpgradeSelected then decides whether buy options
 * show, previews the bars and marks the page dot. Buying opens a confirmation popup whose callback
 * applies the purchase and refreshes the car configs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class oobUIUpgradeShop : UIPanel 
{
	public oobUIHorizontalUpgradeList UpgradeSelectList;
	
	public UIButton leftArrow;
	public UIButton rightArrow;
	
	public UIButton accelVehicleUpgradeButton;
	public UIButton speedVehicleUpgradeButton;
	public UIButton psVehicleUpgradeButton;
	public UIButton specialVehicleUpgradeButton;

	private oobUITitleBar						titleBar;
	
	public SpriteText						purchaseBoxTitle;
	public SpriteText						purchaseBoxDescription;
	public UIPanel							accelProgressBarPanel;
	public UIPanel							speedProgressBarPanel;
	public UIPanel							psProgressBarPanel;
	public UIPanel							specialProgressBarPanel;
	
	public UIButton buyButton;
	public SpriteText 	costText;

	private PlayerProfileData	ppd = null;
	
	/// <summary>
	/// One dot per list position, filled from the children of UpgradeSelect/UpgradeDots; the
	/// disabled dot marks the selected item.
	/// </summary>
	private UIButton[]	upgradeDots;
	private UIPanel				upgradeDotsParentPanel;
	
	private IOobUIPopup		popupBox;
	
	private oobUIMenuVehicleSelect vehicleSelect;

	/// <summary>
	/// Set by UpgradeSelected (gray when locked, red when buyable) and applied to a bar by the
	/// transition-complete delegates.
	/// </summary>
	UnityEngine.Color upgradeColor = UnityEngine.Color.grey;
	/// <summary>
	/// Filled through out parameters by FillInProgressBarValues; valueOfEachUpgrade is later
	/// divided by 100 to get the bar preview step.
	/// </summary>
	float diffBetweenMinAndMax = 0f;
	float valueOfEachUpgrade = 0f;
	float tValue = 0f;

	/// <summary>
	/// Reset on every population and used by the coroutine to pick the initial selection.
	/// </summary>
	oobUIUpgradeListItem firstUpgrade;
	oobUIUpgradeListItem firstLockedUpgrade;

	public oobUIUpgradeShop()
	{
	}
	
	void Awake() {
		// Looks up scene objects by fixed paths, so these objects must exist when Awake runs.
		titleBar							= GameObject.Find("oobUIGarage/MainMenuButtons/TitleBar").GetComponent<oobUITitleBar>();
		ppd 								= GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>();
		
		vehicleSelect = GameObject.Find("VehicleSelect").GetComponent<oobUIMenuVehicleSelect>();
		
		// The second loop reads every slot, so the dots parent needs exactly eight children
		// carrying a UIButton.
		upgradeDots						= new UIButton[8];
		Transform upgradeDotsParent		= transform.Find("UpgradeSelect/UpgradeDots");

		int count						= 0;
		if(upgradeDotsParent)
		{
			foreach(Transform child in upgradeDotsParent)
			{
				if(child)
				{
					upgradeDots[count] = child.GetComponent<UIButton>();
					count++;
				}
			}
			upgradeDotsParentPanel = upgradeDotsParent.GetComponent<UIPanel>();
		}
		
		count					= 0;
		foreach(UIButton upgradeDot in upgradeDots)
		{
			EZScreenPlacement sp	= upgradeDot.GetComponent<EZScreenPlacement>();
			Vector3 pos			= sp.screenPos;
			
			// Dots are spaced 65 units apart: dot 0 at x=0, dot 3 at 195, dot 7 at 455.
			pos.x				= 65 * count;
			sp.screenPos		= pos;
			count++;
		}
	}
	
	void Start()
	{

	}

	public virtual void PopulateAndBringInForward(eUpgradeType upgradeType)
	{
		// Cleared first so items from the previously shown category don't remain.
		UpgradeSelectList.ClearScrollList();
		
		List<Upgrade> upgradeList = null;

		// The same index drives both the upgrade list and the tune values, so the list and the
		// bars describe the same car.
		int vehicleIndex = vehicleSelect.shownVehicleIndex;

		if (ppd != null) {
			upgradeList = ppd.GenerateUpgradeListBasedOnCar(upgradeType, vehicleIndex);
			StartTransition(UIPanelManager.SHOW_MODE.BringInForward);

			// Reset before the coroutine runs so the initial selection only considers the new
			// items.
			firstUpgrade = null;
			firstLockedUpgrade = null;

			if (upgradeList != null) {
				// Items arrive one per frame, so the selection is made after this method has
				// returned.
				StartCoroutine(FillInUpgradeListItems(upgradeList));
			}
		}

		float minValue = 0f;
		float maxValue = 0f;

		if(vehicleSelect != null)
		{
			// minValue and maxValue stay 0 when there is no instance, no CarSim or no matching
			// upgrade type, and the bar values are still filled with them.
			VehicleInstance vehicleInst							= vehicleSelect.carLoader.GetVehicleInstance(vehicleIndex);
			if(vehicleInst!=null && vehicleInst.Vehicle!=null)
			{
				CarSim vehicleSim								= vehicleInst.Vehicle.GetComponent<CarSim>();
				if(vehicleSim)
				{
					switch(upgradeType)
					{
						case eUpgradeType.UPGRADE_ACCEL:
							{
								minValue = vehicleSim.carSimTuneValues.accl_Progressbar_min;
								maxValue = vehicleSim.carSimTuneValues.accl_Progressbar_max;
							}
							break;
						case eUpgradeType.UPGRADE_SPEED:
							{
								minValue = vehicleSim.carSimTuneValues.speed_Progressbar_min;
								maxValue = vehicleSim.carSimTuneValues.speed_Progressbar_max;
							}
							break;
						case eUpgradeType.UPGRADE_METER:
							{
								minValue = vehicleSim.carSimTuneValues.ps_Progressbar_min; 
								maxValue = vehicleSim.carSimTuneValues.ps_Progressbar_max;
							}
							break;
						case eUpgradeType.UPGRADE_SPECIAL:
							{
								minValue = vehicleSim.carSimTuneValues.special_Progressbar_min;
								maxValue = vehicleSim.carSimTuneValues.special_Progressbar_max;
							}
							break;

					}
				}
			}

			// Note the argument order: max comes before min.
			vehicleSelect.FillInProgressBarValues(upgradeType, vehicleIndex, maxValue, minValue, out diffBetweenMinAndMax, out valueOfEachUpgrade, out tValue);
		}


		if(leftArrow && rightArrow)
		{
			// The arrows call the methods by name on the upgrade list, so that list must define
			// PrevUpgradeClicked and NextUpgradeClicked.
			leftArrow.methodToInvoke					= "PrevUpgradeClicked";
			rightArrow.methodToInvoke					= "NextUpgradeClicked";
			leftArrow.scriptWithMethodToInvoke			= UpgradeSelectList;
			rightArrow.scriptWithMethodToInvoke			= UpgradeSelectList;
		}
		
		// BuyUpgrade is private but reachable because the button invokes it by name on this
		// component.
		buyButton.methodToInvoke						= "BuyUpgrade";
		buyButton.scriptWithMethodToInvoke				= this;
		
		for(int i=0; i<upgradeDots.Length; i++)
		{
			// A dot is shown only where an upgrade exists: with 3 upgrades, dots 0–2 are active
			// and 3–7 hidden; a null list hides all eight.
			if(upgradeList == null || i > upgradeList.Count-1)
			{
				upgradeDots[i].gameObject.SetActiveRecursively(false);
			}
			else
			{
				upgradeDots[i].gameObject.SetActiveRecursively(true);
			}
		}
	}


	IEnumerator FillInUpgradeListItems(List<Upgrade> upgradeList) {
		// Without the texture array object nothing is added and no item is selected.
		GameObject go = GameObject.Find("UpgradeTextureArray");

		if (go != null) {
			oobUIUpgradeListItem lastUpgrade = null;

			RaceTextureArray upgradeTextureArray = go.GetComponent<RaceTextureArray>();

			foreach(Upgrade upgrade in upgradeList) {
				UnlockedUpgrade unlocked							= ppd.FindInUnlockedUpgrades(upgrade);
				Texture2D theTexture = null;

				int target 											= upgrade.goalCost;

				// Goals still needed: goalCost 10 with 7 goals completed leaves 3, so the item is
				// not unlocked; the full game sets this to 0.
				int goalForUpgrade 									= target - ppd.totalGoalsCompleted;

				if (ppd.CurrentPlayer.GetHasFullGame())
				{
					goalForUpgrade									= 0;
				}

				// Falls back to the vweight texture when the upgrade has no texture of its own.
				if(go != null && upgradeTextureArray.GetTexture("UI_oob_Vehicle_Upgrade_" + upgrade.assetName) != null) {
					theTexture = upgradeTextureArray.GetTexture("UI_oob_Vehicle_Upgrade_" + upgrade.assetName);
				}

				oobUIUpgradeListItem newListItem;
				if(theTexture != null)
				{
					// The third argument is true only when an unlocked record exists and no goals
					// remain; the fourth reflects a completed purchase.
					newListItem						= UpgradeSelectList.AddUpgrade(
						upgrade, 
						theTexture,
						unlocked != null && goalForUpgrade <= 0, 
						unlocked != null && unlocked.isPurchased);
				}
				else
				{
					newListItem						= UpgradeSelectList.AddUpgrade(
						upgrade, 
						upgradeTextureArray.GetTexture("UI_oob_vehicle_Upgrade_vweight"),
						unlocked != null && goalForUpgrade <= 0, 
						unlocked != null && unlocked.isPurchased);
				}
				
				// Constrain some player purchase options
				if (!newListItem.locked) {
					// Upgrades flagged rfg stay locked for players without the full game, even
					// when otherwise unlocked.
					if (!ppd.CurrentPlayer.GetHasFullGame() &&
					    upgrade.rfg)
					{
						newListItem.locked = true;
					}
				}


				if (newListItem.locked == true && firstLockedUpgrade == null) {
					firstLockedUpgrade = newListItem;
				}
				if (firstUpgrade == null) {
					firstUpgrade = newListItem;
				}

				lastUpgrade = newListItem;
				// Yielding once per item spreads the list construction over several frames.
				yield return null;
			}
			
			// The details panel and the list are both told about the same item, so the purchase
			// box and the list highlight agree.
			if (firstLockedUpgrade != null) {
				// Select the first locked item if there is one present.
				UpgradeSelected(firstLockedUpgrade);
				UpgradeSelectList.UpgradeSelectedNew(firstLockedUpgrade);
			}
			else {
				// Otherwise just default to the first element in the list.
				UpgradeSelected(firstUpgrade);
				UpgradeSelectList.UpgradeSelectedNew(firstUpgrade);
			}
		}
	}
	
	public void UpgradeSelected(oobUIUpgradeListItem selectedUpgrade)
	{
		CheckToHideScrollButtons();

		purchaseBoxTitle.Text		= selectedUpgrade.vehicleUpgrade.name;
		purchaseBoxDescription.Text	= selectedUpgrade.vehicleUpgrade.description;

		Upgrade currentUpgrade = selectedUpgrade.vehicleUpgrade;
 		Upgrade pUpgrade = null;
		UnlockedUpgrade currentUnlocked = ppd.FindInUnlockedUpgrades(currentUpgrade);
	    UnlockedUpgrade pUnlocked = null;
		
		// A negative prerequisiteId means the upgrade has no prerequisite.
		if (currentUpgrade.prerequisiteId >= 0) {
			pUpgrade = ppd.GetUpgrade(currentUpgrade.prerequisiteId);
			pUnlocked = ppd.FindInUnlockedUpgrades(pUpgrade);
		}


		// No unlocked record: decide between locked and buyable. An already-unlocked upgrade goes
		// to the installed branch instead.
		if(currentUnlocked == null)
		{
			int target 											= currentUpgrade.goalCost;

			int goalForUpgrade 									= target - ppd.totalGoalsCompleted;

			if (ppd.CurrentPlayer.GetHasFullGame())
			{
				goalForUpgrade									= 0;
			}

			// Locked when any holds: a prerequisite exists but isn't unlocked and lifespan is 0;
			// the shown vehicle isn't owned; it is rfg without the full game; goals remain.
			if (
				(pUnlocked == null && pUpgrade != null && currentUpgrade.lifespan == 0) ||
				(!vehicleSelect.shownVehicleIsOwned) ||
				(!ppd.CurrentPlayer.GetHasFullGame() && currentUpgrade.rfg) ||
				(goalForUpgrade > 0)
			)
			{
				vehicleSelect.DismissBuyOptions();

				vehicleSelect.installedPanel.Dismiss();
				
				upgradeColor = UnityEngine.Color.gray;
				
				selectedUpgrade.locked				= true;

			}
			else
			{
				vehicleSelect.BringInBuyOptions(selectedUpgrade.vehicleUpgrade.purchaseCost);

				vehicleSelect.installedPanel.Dismiss();
				
				upgradeColor = UnityEngine.Color.red;
				
				selectedUpgrade.locked				= false; 
				
			}
			
			// Preview of one upgrade step on top of the current value: valueOfEachUpgrade 12.5
			// gives 0.125, so a current bar at 0.4 shows 0.525. All four bars get the same step.
			tValue = (valueOfEachUpgrade/100f);

			vehicleSelect.accelUpgradeProgressBar.Value = tValue + vehicleSelect.accelCurrentProgressBar.Value;
			vehicleSelect.speedUpgradeProgressBar.Value = tValue + vehicleSelect.speedCurrentProgressBar.Value;
			vehicleSelect.psUpgradeProgressBar.Value = tValue + vehicleSelect.psCurrentProgressBar.Value;
			vehicleSelect.defenseUpgradeProgressBar.Value = tValue + vehicleSelect.defenseCurrentProgressBar.Value;
		}
		else
		{
			// Already unlocked: hide buy options, show the installed panel and remove any preview
			// from the bars.
			vehicleSelect.DismissBuyOptions();
			
			vehicleSelect.installedPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInBack);
			
			selectedUpgrade.locked					= false; 
			
			ClearOutUpgradeBars();
		}

		// The lock icon beside the buy button is hidden whichever branch ran.
		Transform tr								= buyButton.transform.parent.Find("BuyInfoLockIcon");
		if(tr) 
		{
			tr.gameObject.SetActive(false);
		} 

		// The selected item's list index picks the dot, so it must fall within the eight dot
		// slots; all other dots are reset to normal first.
		int index										= UpgradeSelectList.scrollList.GetIndexOfCurrentItem(selectedUpgrade.GetComponent<UIListItemContainer>());
		ResetDots();
		upgradeDots[index].SetControlState				(UIButton.CONTROL_STATE.DISABLED);

	}
	
	void ResetDots()
	{
		for(int i=0; i<upgradeDots.Length; i++)
		{
			// Skips empty slots.
			if(upgradeDots[i] != null)
			{
				upgradeDots[i].SetControlState			(UIButton.CONTROL_STATE.NORMAL);
			}
		}
	}
	
	public void UpgradeDeselected()
	{
		
	}
	
	void DismissAllProgressBars()
	{
		vehicleSelect.DismissAllProgressBars();
	}
	
	void ClearVehicleUpgradeSelectButtonStates()
	{
		// Normalize the state of the buttons.
		accelVehicleUpgradeButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		speedVehicleUpgradeButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		psVehicleUpgradeButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		specialVehicleUpgradeButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
	}
	
	/// <summary>
	/// These one-shot delegates tint a bar with whatever upgradeColor the most recent
	/// UpgradeSelected left.
	/// </summary>
	private void UpdateProgressBarAfterTransitionSpeed(UIPanelBase panel, EZTransition trans){
		vehicleSelect.speedUpgradeProgressBar.Color = upgradeColor;
	}
	private void UpdateProgressBarAfterTransitionAccel(UIPanelBase panel, EZTransition trans)
	{
		vehicleSelect.accelUpgradeProgressBar.Color = upgradeColor;
	}
	private void UpdateProgressBarAfterTransitionPS(UIPanelBase panel, EZTransition trans)
	{
		vehicleSelect.psUpgradeProgressBar.Color = upgradeColor;
	}
	private void UpdateProgressBarAfterTransitionDefense(UIPanelBase panel, EZTransition trans)
	{
		vehicleSelect.defenseUpgradeProgressBar.Color = upgradeColor;
	}

	public void AccelClicked()
	{
		// Each category handler follows the same order: normalise all category buttons, disable
		// the clicked one to mark it, retitle, repopulate, dismiss every bar panel, then bring in
		// only this category's bar with its tint delegate.
		ClearVehicleUpgradeSelectButtonStates ();
		accelVehicleUpgradeButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);

		titleBar.VehicleUpgradeAccel();
		
		PopulateAndBringInForward(eUpgradeType.UPGRADE_ACCEL);

		DismissAllProgressBars();
		
		accelProgressBarPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInBack);
		accelProgressBarPanel.AddTempTransitionDelegate(UpdateProgressBarAfterTransitionAccel);
	}
	
	public void SpeedClicked()
	{
		ClearVehicleUpgradeSelectButtonStates ();
		speedVehicleUpgradeButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		
		titleBar.VehicleUpgradeSpeed();
		
		PopulateAndBringInForward(eUpgradeType.UPGRADE_SPEED);

		DismissAllProgressBars();
		
		speedProgressBarPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInBack);
		speedProgressBarPanel.AddTempTransitionDelegate(UpdateProgressBarAfterTransitionSpeed);
	}
	
	public void psClicked()
	{
		ClearVehicleUpgradeSelectButtonStates ();
		psVehicleUpgradeButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);

		titleBar.VehicleUpgradePs();
		
		PopulateAndBringInForward(eUpgradeType.UPGRADE_METER);

		DismissAllProgressBars();
		
		psProgressBarPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInBack);
		psProgressBarPanel.AddTempTransitionDelegate(UpdateProgressBarAfterTransitionPS);
	}
	
	public void SpecialClicked()
	{
		ClearVehicleUpgradeSelectButtonStates ();
		specialVehicleUpgradeButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);

		titleBar.VehicleUpgradeSpeical();
		
		PopulateAndBringInForward(eUpgradeType.UPGRADE_SPECIAL);

		DismissAllProgressBars();
		
		specialProgressBarPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInBack);
		// The special category tints the defense upgrade bar.
		specialProgressBarPanel.AddTempTransitionDelegate(UpdateProgressBarAfterTransitionDefense);
	}
	
	// Buy function called when the buy button for the active "upgrade" is done.
	void BuyUpgrade()
	{
		// We cannot allow the player to purchase an item until the unlock requirements have been made.
		// So we check the prerequisite id and determine if they can buy it yet.
			if (ppd.CurrentPlayer.GetHasFullGame() ||
			   	!UpgradeSelectList.selectedItem.vehicleUpgrade.rfg)
			{
				// Only reached with the full game or for upgrades that are not rfg.
				int requiredId					= UpgradeSelectList.selectedItem.vehicleUpgrade.prerequisiteId;
				
				bool shouldPurchase				= false;
				UnlockedUpgrade unlockedUpgrade	= ppd.FindInUnlockedUpgrades(requiredId);
				
				// -1 means no prerequisite; otherwise an unlocked record for the prerequisite is
				// required, and without one nothing happens.
				if(requiredId == -1 || unlockedUpgrade != null)
				{
					shouldPurchase				= true;
					
				}
				
				if(shouldPurchase)
				{
					PurchaseUpgrade(UpgradeSelectList.selectedItem.vehicleUpgrade, false);
					UpgradeSelectList.MarkItemAsPurchased();
				}
			}
			else 
			{
				// rfg upgrades without the full game go to the paywall instead.
				oobUIPaywall.CreatePaywallPopup();
			}

	}
	
	public void PurchaseUpgrade(Upgrade selectedUpgrade, bool cashPurchase)
	{
		Upgrade currentUpgrade = selectedUpgrade;
		
		// Make the popups and pass in the action functions
		popupBox = MakePopupPurchaseConfirm(ppd, currentUpgrade, cashPurchase, PurchaseUnlockedItemPostConfirmation);		
	}
	
	
	// -----------------------------------------------------------------------
	protected void PurchaseUnlockedItemPostConfirmation(Upgrade confirmedUpgrade, bool cashPurchase)
	{
		// Close the confirmed popup dialog
		ClosePopup();
		
		// If the selection changed while the popup was open, the confirmed upgrade is not applied.
		if ( UpgradeSelectList.selectedItem.vehicleUpgrade != confirmedUpgrade ) {
			return;
		}
	
		PurchaseItemFinal(UpgradeSelectList.selectedItem.vehicleUpgrade, cashPurchase);

		// The purchase has just been made, so the installed panel is shown for this upgrade.
		vehicleSelect.installedPanel.BringIn();
		
		// update all car configs with the current upgrade set
		foreach(CarConfig config in ppd.GetPlayerVehicles()) {
			// Every player vehicle config is refreshed with the new upgrade set.
			ppd.UpdateCarConfigUpgrades(config);
			
			// also update the car loader configs so the viewer shows the proper config
			garsavelUICarSelect carSelect = GameObject.Find("oobUIVehicles").GetComponent<garsavelUICarSelect>();
			if(carSelect) {
				VehicleInstance car = carSelect.GetVehicleInstance(ppd.CurrentPlayer.GetCurrentVehicleId());
				// Only the currently loaded vehicle instance is updated, and only when its type
				// matches this config.
				if(car.GetCarConfig().VehicleType == config.VehicleType) {
					car.setConfig(config);
				}
			}
		}
	}


	// -----------------------------------------------------------------------
	public void PurchaseItemFinal(Upgrade upgrade, bool cashPurchase)
	{
		// purchase and unlock the item
		ppd.PurchaseUpgrade(upgrade, cashPurchase);
		
		// update the ppd
		foreach(CarConfig config in ppd.GetPlayerVehicles()) {
			// Every owned vehicle config is refreshed, but only the current vehicle's config is
			// loaded into the player game data.
			ppd.UpdateCarConfigUpgrades(config);
			if(ppd.CurrentPlayer.GetCurrentVehicleId() == config.id) {
				ppd.SetupPlayerGameData(config);
			}
		}
	}
	
	
	// -----------------------------------------------------------------------
	private IOobUIPopup MakePopupPurchaseConfirm( PlayerProfileData playerProfileData, 
																Upgrade upgrade, bool cashPurchase,
																oobUIPopupPurchaseConfirm.PurchaseConfirmedDelegate PurchaseUnlockedItemPostConfirmation)
	{
		// Show the POPUP dialog
		var newPopup											= new oobUIPopupPurchaseConfirm();
		// The popup flow calls the given delegate with the upgrade and cashPurchase flag once the
		// player confirms.
		newPopup.CashPurchaseConfirmationPopupFlow(playerProfileData, upgrade, cashPurchase, PurchaseUnlockedItemPostConfirmation);
		
		return newPopup;
	}
	
	
	// -----------------------------------------------------------------------
	private void ClosePopup()
	{
		// Close the popup if there is one active
		if (popupBox!=null) 
		{
			popupBox.CloseBox();
		}
		
		// Cleared even when no popup was open, so a later call finds nothing to close.
		popupBox = null;
	}
	
	
	// -----------------------------------------------------------------------
	public override void StartTransition(UIPanelManager.SHOW_MODE mode)
	{
		base.StartTransition(mode);
		
		// Leaving forward also removes the bar previews and refreshes the arrows.
		if (mode == UIPanelManager.SHOW_MODE.DismissForward)
		{
			ClearOutUpgradeBars();
			CheckToHideScrollButtons();
		}
	}
	
	
	void ClearOutUpgradeBars()
	{
		vehicleSelect.accelUpgradeProgressBar.Value = 0;
		vehicleSelect.speedUpgradeProgressBar.Value = 0;
		vehicleSelect.psUpgradeProgressBar.Value = 0;
		vehicleSelect.defenseUpgradeProgressBar.Value = 0;
	}
	
	void CheckToHideScrollButtons()
	{
		// upgradeSelectedCount is used as the selected position: the left arrow hides at 0, the
		// right arrow at the last index; with 5 items, position 4 hides the right arrow.
		if(UpgradeSelectList.upgradeSelectedCount == 0)
		{
			leftArrow.gameObject.SetActiveRecursively(false);
		}
		else
		{
			leftArrow.gameObject.SetActiveRecursively(true);
		}
		if(UpgradeSelectList.upgradeSelectedCount == UpgradeSelectList.scrollList.Count - 1)
		{
			rightArrow.gameObject.SetActiveRecursively(false);
		}
		else
		{
			rightArrow.gameObject.SetActiveRecursively(true);
		}
	}

}
