/*
 * garsavelUIMenuVehicleSelect.cs
 * the vehicle select menu
 */

using UnityEngine;
using System.Collections.Generic;

public class oobUIMenuVehicleSelect : MonoBehaviour
{
    private Camera[] vehicleCameras;
    public float vehicleCameraDistance = 6.0f;
    public Vector3 vehicleLookatOffset = new Vector3(0.0f, 1.0f, 0.0f);
    public garsavelUICarSelect carLoader;
    public Vector3 [] vehicleCameraLookatOffset;
    public float vehicleCameraDefaultYaw;
    public float vehicleCameraDefaultPitch;
    private garsavelUIVehicleSelectPanel vehicleSelectGuiPanel;
    private UIPanel vehicleNextButtonPanel;
    private UIPanel vehiclePrevButtonPanel;
    private SimpleSprite vehicleNameIcon;
    public Material[] vehicleIcons;
    public Texture2D[] vehicleSilhouettes;
    public Texture2D[] vehicleTypeIcons;
    public Texture2D[] vehicleTypeIconsNoDetail;
    private UISpriteButton vehicleSilhouetteIcon;
    private UIPanel vehicleNameIconPanel;
    private SimpleSprite vehicleTypeIconNoDetail;
    private SpriteText vehicleTypeText;
    private SpriteText vehicleDescText;
    private UIButton buyButtonLock;
    private SpriteText buyButtonLockText;
    private UIButton buyButtonPurchaseGameButton;    
    private UIPanel descriptionBoxPricePanel;
    private SpriteText descriptionBoxPriceText;
    public SpriteText descriptionBoxTitleText;
    private SpriteText descriptionBoxDescriptionText;
    private UIButton[] carDots;
    private EZScreenPlacement vehicleViewportBottomRight;
    private EZScreenPlacement vehicleViewportTopLeft;
    private SpriteText toolTipText;
    private PlayerProfileData playerProfileData;
    
    private enum  LAYOUT
    {
        NOTSTARTED,
        MAIN,
        CUSTOMIZE,
        UPGRADE,
        HIDDEN
    };
    
    private LAYOUT currentLayout;
    
    // 3d model stuff
    private float m_carRotation = 0.0f;
    private float m_rotationVelocity = 0.0f;
    public float[] perVehicleCameraYOffset;
    public float[] perVehicleCameraDistanceOffset;
    private GameObject m_mainCamera;
    private GameObject[] m_ghostCar = new GameObject[2];
    private GhostCar[] m_ghostScript = new GhostCar[2];

    public UIPanel progressBarAndBackgroundParent;
    public GameObject progressBarParent;    
    public UIProgressBar speedCurrentProgressBar;
    public UIProgressBar speedMaxProgressBar;    
    public UIProgressBar speedUpgradeProgressBar;    
    public UIProgressBar accelCurrentProgressBar;
    public UIProgressBar accelMaxProgressBar;
    public UIProgressBar accelUpgradeProgressBar;
    public UIProgressBar psCurrentProgressBar;
    public UIProgressBar psMaxProgressBar;
    public UIProgressBar psUpgradeProgressBar;
    public UIProgressBar defenseCurrentProgressBar;
    public UIProgressBar defenseMaxProgressBar;
    public UIProgressBar defenseUpgradeProgressBar;
    public UIButton vehicleNextButton;
    public UIButton vehiclePrevButton;
    public UIButton purchaseCarInfoBackground;
    public SpriteText carInfoText;
    private UIPanel carDotsParentPanel;
    public UIPanel installedPanel;
    public UIPanel vehicleInstalledPanel;
    private bool beenSetUp = false;
    private bool isProgressbarsUpdated = false;
    
    public UIPanel buyButtonPanel
    {
        get;
        set;
    }
    public SpriteText buyButtonText
    {
        get;
        set;
    }
    public int shownVehicleIndex
    {
        get; 
        private set;
    }
    public bool shownVehicleIsOwned
    {
        get;
        private set;
    }

    void Awake()
    {    
        vehicleCameras = transform.GetComponentsInChildren<Camera>();
        vehicleCameras[1].gameObject.active = false;
        
        vehicleSelectGuiPanel = transform.GetComponentInChildren<garsavelUIVehicleSelectPanel>();
        vehicleNextButtonPanel = vehicleNextButton.GetComponent<UIPanel>();
        vehiclePrevButtonPanel = vehiclePrevButton.GetComponent<UIPanel>();
        
        vehicleViewportBottomRight = transform.Find("VehicleSelectGuiParent/vehicleViewportBottomRight").GetComponent<EZScreenPlacement>();
        vehicleViewportTopLeft = transform.Find("VehicleSelectGuiParent/vehicleViewportTopLeft").GetComponent<EZScreenPlacement>();   

        vehicleNameIcon = transform.Find("VehicleNameIcon").GetComponent<SimpleSprite>();
        vehicleSilhouetteIcon = transform.Find("VehicleNameIcon/vehicleSilhouetteIcon").GetComponent<UISpriteButton>();
        vehicleNameIconPanel = vehicleNameIcon.GetComponent<UIPanel>();
        vehicleTypeIconNoDetail = transform.Find("VehicleNameIcon/VehicleTypeIcon").GetComponent<SimpleSprite>();
        vehicleTypeText = transform.Find("VehicleNameIcon/VehicleTypeIcon/typeName").GetComponent<SpriteText>();
        vehicleDescText = transform.Find("VehicleNameIcon/VehicleTypeIcon/DescText").GetComponent<SpriteText>();
        
        SetHoverDegate();

        vehicleNextButton.scriptWithMethodToInvoke = this;
        vehicleNextButton.methodToInvoke = "VehicleNextPressed";
        
        vehiclePrevButton.scriptWithMethodToInvoke = this;
        vehiclePrevButton.methodToInvoke = "VehiclePrevPressed";
        
        buyButtonPanel = transform.Find("BuyInfoBox/BuyButton").GetComponent<UIPanel>();
        buyButtonText = transform.Find("BuyInfoBox/BuyButton/control_text").GetComponent<SpriteText>();
        
        buyButtonLock = transform.Find("BuyInfoBox/BuyInfoLockIcon").GetComponent<UIButton>();
        buyButtonLockText = transform.Find("BuyInfoBox/BuyInfoLockIcon/control_text").GetComponent<SpriteText>();
        buyButtonPurchaseGameButton = transform.Find("BuyInfoBox/BuyInfoLockIcon/BuyGame").GetComponent<UIButton>();
        
        descriptionBoxPriceText = transform.Find("BuyInfoBox/BuyInfoCashIcon/control_text").GetComponent<SpriteText>();
        descriptionBoxPricePanel = transform.Find("BuyInfoBox/BuyInfoCashIcon").GetComponent<UIPanel>();
        descriptionBoxTitleText = transform.Find("BuyInfoBox/title").GetComponent<SpriteText>();        
        descriptionBoxDescriptionText = transform.Find("BuyInfoBox/description").GetComponent<SpriteText>();        
        carDots = new UIButton[8];
        
        Transform t = transform.Find("VehicleSelectGuiParent/CarDots");
        int i = 0;
        if ( t ) {
        	foreach(Transform child in t){
        		if ( child ) {
	            	carDots[i] = child.GetComponent<UIButton>();
					i++;
				}
	        }
			carDotsParentPanel = t.GetComponent<UIPanel>();	        
        }
        
        i = 0;
        foreach ( UIButton dot in carDots ) {
            EZScreenPlacement p = dot.GetComponent<EZScreenPlacement>();
            
            Vector3 pos = p.screenPos;
            pos.x = (65.0f * (float)i);
            p.screenPos = pos;
            i++;
        }
   
        SetupGraphics();
    }
    
    void SetupGraphics()
    {
        m_mainCamera = GameObject.Find("vehicleCameraA");
        
        if (m_mainCamera == null) {
            Debug.LogError("ERROR: no camera in the garage named 'vehicleCameraA'");
            return;
        }
    }
    
    // fuctions for controlling the buy buttons.
    public void DismissBuyOptions()
    {
        buyButtonPanel.Dismiss();
        descriptionBoxPricePanel.Dismiss();
    }
    
    public void BringInBuyOptions(int cost)
    {        
        bool bEnabled = (cost < playerProfileData.CurrentPlayer.GetCoins());
            
        // if no cost, don;t show the button and instead show the Coin Icon only.
        if(cost > 0)
        {
            buyButtonPanel.BringIn();
            descriptionBoxPricePanel.BringIn();
            
            // positioning needs recalculated after the screen resizes causing coin icon to be placed too high
            EZScreenPlacement p = buyButtonPanel.gameObject.GetComponent<EZScreenPlacement>();
            if(p)
            {
        	    p.PositionOnScreenRecursively();
            }
        }
        
        descriptionBoxPriceText.Text = cost.ToString();
        descriptionBoxPriceText.Color = Color.white;
    }

    // Use this for initialization
    void Start()
    {
        DismissBuyOptions();
        installedPanel.Dismiss();
        vehicleInstalledPanel.Dismiss();
        
        // HOLD OFF on all interactional until the user has transitioned into Customize mode.
        
        SizeVehicleCameraViewport();
        
        OnPlayerDataChangedParams playerDataChangedParam = new OnPlayerDataChangedParams();
        playerDataChangedParam.vehicleDataChanged = true;
        playerDataChangedParam.playerPersonalDataChanged = true;
        onPlayerDataChanged(playerDataChangedParam);
    }
    
    void OnDestroy()
    {

    }
    
    public void onPlayerDataChanged(OnPlayerDataChangedParams dataChangedParam)
    {
        if (carLoader != null) {
            carLoader.onPlayerDataChanged(dataChangedParam);
        }
        
        GameObject pdr = GameObject.Find("PlayerProfileData");
        if ( pdr != null ) {
            playerProfileData = pdr.GetComponent<PlayerProfileData>();

            if (playerProfileData.isDataReady) {
                if (dataChangedParam.playerPersonalDataChanged) {
                    shownVehicleIndex = (playerProfileData.CurrentPlayer!=null) ? playerProfileData.CurrentPlayer.GetCurrentVehicleId() : 0;
                    ChangeShownVehicleIndex(shownVehicleIndex, 0);
                }
            }
        }
    }
    
    private void ToggleLockIcon(Upgrade vehUpgrade, bool active)
    {
        buyButtonLock.gameObject.SetActiveRecursively(active);
        
        if (playerProfileData.CurrentPlayer.GetHasFullGame())
        {
            if (buyButtonPurchaseGameButton)
            {
                buyButtonPurchaseGameButton.gameObject.SetActive(false);
            }
            
            buyButtonLock.SetControlState(UIButton.CONTROL_STATE.NORMAL);
        }
        else
        {
            if (vehUpgrade.rfg)
            {
                buyButtonPurchaseGameButton.gameObject.SetActive(true);
                buyButtonLock.SetControlState(UIButton.CONTROL_STATE.DISABLED);
            }
            else
            {
                buyButtonPurchaseGameButton.gameObject.SetActive(false);
                buyButtonLock.SetControlState(UIButton.CONTROL_STATE.NORMAL);
            }
            
            buyButtonPurchaseGameButton.methodToInvoke = "BuyGamePressed";
            buyButtonPurchaseGameButton.scriptWithMethodToInvoke = playerProfileData;
        }  
    }
    
    private void FillInLockNumber(Upgrade vehUpgrade, string numberOfGoalsRequired)
    {
        // if they are not showing RFG car - or they have RFG full version - force the goals required amount - which ever one it is
        if (buyButtonLockText)
        {
            if (playerProfileData.CurrentPlayer.GetHasFullGame() || !vehUpgrade.rfg)
            {
                buyButtonLockText.gameObject.SetActive(true);
                buyButtonLockText.Text = numberOfGoalsRequired;
            }
            else
            {
                buyButtonLockText.gameObject.SetActive(false);
            }
        }
    }
    
    public void VehicleNextPressed()
    {
        ChangeShownVehicleIndex(shownVehicleIndex, 1);
    }
    
    public void VehiclePrevPressed()
    {
        ChangeShownVehicleIndex(shownVehicleIndex, -1);
    }
    
    private bool IsVehiclePurchased(int idx)
    {
        if (carLoader == null) {
            Debug.LogError("IsVehiclePurchased: no carLoader loaded");
            return false;
        }
        
        var numVehicles = carLoader.NumVehicles;
        if (idx >= numVehicles) {
            Debug.LogError("IsVehiclePurchased called with bad index (" + idx + " / " + numVehicles + ")");
            return false;
        }
        
        if (playerProfileData == null) {
            Debug.LogError("IsVehiclePurchased: no player profile data loaded");
            return false;
        }
        
        UnlockedUpgrade uu = playerProfileData.FindInUnlockedUpgrades(idx);
        bool isVehPurchased = (uu!=null) && (uu.isPurchased);
        
        return isVehPurchased;
    }
    
    private void UpdateUpgradeProgressBars(int shownVehicleIndex)
    {
        VehicleInstance veh = carLoader.GetVehicleInstance(shownVehicleIndex);
        if (veh == null) {
            return;
        }
        
        if ( veh.Vehicle && playerProfileData!=null) {
            // Calculating Tuning numbers.
            CarSim carSim = veh.Vehicle.GetComponent<CarSim>();
            if ( carSim != null ) {
            
                float valueOfEachUpgrade = 0.0f;
                float diffBetweenMinAndMax = 0.0f;
                float tValueForSlider = 0.0f;
                
                FillInProgressBarValues(eUpgradeType.UPGRADE_SPEED,shownVehicleIndex, carSim.carSimTuneValues.speed_Progressbar_max ,carSim.carSimTuneValues.speed_Progressbar_min, out diffBetweenMinAndMax, out valueOfEachUpgrade, out tValueForSlider);
                speedMaxProgressBar.Value = carSim.carSimTuneValues.speed_Progressbar_max;
                speedCurrentProgressBar.Value = carSim.carSimTuneValues.speed_Progressbar_min + tValueForSlider;
                
                FillInProgressBarValues(eUpgradeType.UPGRADE_ACCEL,shownVehicleIndex, carSim.carSimTuneValues.accl_Progressbar_max ,carSim.carSimTuneValues.accl_Progressbar_min, out diffBetweenMinAndMax, out valueOfEachUpgrade, out tValueForSlider);
                accelMaxProgressBar.Value = carSim.carSimTuneValues.accl_Progressbar_max;
                accelCurrentProgressBar.Value = carSim.carSimTuneValues.accl_Progressbar_min + tValueForSlider;

                FillInProgressBarValues(eUpgradeType.UPGRADE_METER,shownVehicleIndex, carSim.carSimTuneValues.ps_Progressbar_max ,carSim.carSimTuneValues.ps_Progressbar_min, out diffBetweenMinAndMax, out valueOfEachUpgrade, out tValueForSlider);
                psMaxProgressBar.Value = carSim.carSimTuneValues.ps_Progressbar_max;
                psCurrentProgressBar.Value = carSim.carSimTuneValues.ps_Progressbar_min + tValueForSlider;
                
                FillInProgressBarValues(eUpgradeType.UPGRADE_SPECIAL,shownVehicleIndex, carSim.carSimTuneValues.special_Progressbar_max ,carSim.carSimTuneValues.special_Progressbar_min, out diffBetweenMinAndMax, out valueOfEachUpgrade, out tValueForSlider);
                defenseMaxProgressBar.Value = carSim.carSimTuneValues.special_Progressbar_max;
                defenseCurrentProgressBar.Value = carSim.carSimTuneValues.special_Progressbar_min + tValueForSlider;
            }
        }
    }
    
    private int FindNumberOfUnlockedUpgrades(List<Upgrade> upgrades)
    {
        int numUnlockedUpgrades = 0;
        
        foreach (Upgrade u in upgrades)
        {
            UnlockedUpgrade uu = playerProfileData.FindInUnlockedUpgrades(u);
            if (uu != null && uu.isPurchased)
            {
                numUnlockedUpgrades++;
            }
        }
        
        return numUnlockedUpgrades;
    }
    
    public void FillInProgressBarValues(eUpgradeType unlockType, int vehicleIdx, float barMax, float barMin, out float diffBetweenMinAndMax, out float valueOfEachUpgrade, out float tValue)
    {
        List<Upgrade> upgrades = null;
        
        upgrades = playerProfileData.GenerateUpgradeListBasedOnCar(unlockType, vehicleIdx);
        
        int upgradeSize = upgrades.Count;
        int numUnlocked = FindNumberOfUnlockedUpgrades(upgrades);
        
        diffBetweenMinAndMax = (barMax - barMin) * 100.0f;
        valueOfEachUpgrade = diffBetweenMinAndMax / upgradeSize;
        
        tValue = valueOfEachUpgrade * numUnlocked / 100.0f; // div 100 to get t into valid range
    }
    
    public void ClearAllCarDots()
    {
        foreach ( UIButton but in carDots ) {
            but.SetControlState(UIButton.CONTROL_STATE.NORMAL);
        }
    }
    
    public void ChangeShownVehicleIndex(int oldIndex, int direction)
    {
        int numVehicles = carLoader.NumVehicles;
        int newShownVehicleIndex = oldIndex;
        shownVehicleIsOwned = false;
        
        for (int i = 0; i < numVehicles; ++i)
        {
            newShownVehicleIndex += direction;
            if (newShownVehicleIndex >= numVehicles)
            {
                newShownVehicleIndex = 0;
            }
            else if (newShownVehicleIndex < 0)
            {
                newShownVehicleIndex = (numVehicles>0) ? (numVehicles - 1) : 0;
            }
            
            UnlockedUpgrade uu = playerProfileData.FindInUnlockedUpgrades(newShownVehicleIndex);
            shownVehicleIsOwned = (uu != null) && (uu.isPurchased);
            
            // if we are in the customize layout, then skip over unowned cars, since they can't do anything but buy them here
            if (shownVehicleIsOwned || currentLayout != LAYOUT.CUSTOMIZE)
            {
                break;
            }
                
            #if UNITY_EDITOR
            Debug.LogWarning("ChangeShownVehicleIndex: skipping vehicle because we are in customize mode, checking #" + newShownVehicleIndex);
            #endif
            
            // otherwise, change directions if we are in Customize and go the other way - checking each one until we get to one that is purchased
            if (direction == 0)
            {
                direction = 1;
            }
        }
        
        // highlight current in the dots list
        if ( newShownVehicleIndex == -1 ) {
        	carDots[shownVehicleIndex].SetControlState(UIButton.CONTROL_STATE.DISABLED);
        } else {
	        if (shownVehicleIndex >= 0) {
                carDots[shownVehicleIndex].SetControlState(UIButton.CONTROL_STATE.NORMAL);
            }
            carDots[newShownVehicleIndex].SetControlState(UIButton.CONTROL_STATE.DISABLED);
        }
        
        shownVehicleIndex = newShownVehicleIndex;
                
        if (shownVehicleIsOwned)
        {
            playerProfileData.SetCurrentVehicleIdLocal(shownVehicleIndex);
        }
        
        VehicleIndexChangedUpdateGui();
        
        GameObject gbj = GameObject.Find ("garsavelUIVehicleCustomizePanel");
        if(gbj)
        {
            oobUIVehicleCustomizePanel spoiler = gbj.GetComponent<oobUIVehicleCustomizePanel>();
            spoiler.ChangeSelectedVehicle(shownVehicleIndex);
        }
        
        // whenever we change the selected vehicle, we need to show the progress bars
        isProgressbarsUpdated = false;
    }
    
    public void PurchaseCashUpgrade()
    {
        PurchaseUpgrade(true);
    }
    
    public void PurchaseCoinUpgrade()
    {
        PurchaseUpgrade(false);
    }
        
    private void PurchaseUpgrade(bool cashPurchase)
    {
        if (!playerProfileData.isDataReady) {
            return;
        }
        
        Upgrade vehicleUpgrade = playerProfileData.GetUpgrade(shownVehicleIndex);

        oobUIPopupPurchaseConfirm popup = new oobUIPopupPurchaseConfirm();
        popup.CashPurchaseConfirmationPopupFlow(playerProfileData, vehicleUpgrade, cashPurchase, PurchaseUnlockedItemPostConfirmation);
    }
    
    private void PurchaseUnlockedItemPostConfirmation(Upgrade vehicleUpgrade, bool cashPurchase)
    {
        // if it's a vehicle & the user confirms the transaction, update the goals & re-calculate every unlocked item the player has
        UpgradeItem.PurchaseItemFinal(vehicleUpgrade, cashPurchase);
        
        // update gui immediately - in case there is a delay in getting data back from the server
        VehicleIndexChangedUpdateGui();
        vehicleInstalledPanel.BringIn();
    }

    public void SetHoverDegate()
    {
        SimpleHoverButton sb = vehicleTypeText.GetComponent<SimpleHoverButton>();
        if ( sb ) {
            sb.SetDelegate(HoverDelegate);       
        }
        
        if ( toolTipText == null ) {
            toolTipText = (SpriteText)vehicleTypeIconNoDetail.GetComponentInChildren(typeof(SpriteText));
        }
        if ( toolTipText != null ) {
            toolTipText.Hide(true);
        }
        vehicleTypeText.enabled = false;  
    }
    
    private void HoverDelegate(ref POINTER_INFO ptr)
    {
		if ( toolTipText == null ) {
			toolTipText = (SpriteText)vehicleTypeIconNoDetail.GetComponentInChildren(typeof(SpriteText));
		}
        if ( ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE ) {
            toolTipText.Hide(false);
            vehicleTypeText.enabled = true;
        } else if ( ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE ) {
            toolTipText.Hide(true);      
            vehicleTypeText.enabled = false;  
        }
    }

    //Sets the current vehicle icon to silhouette or normal icon texture
    private void DisplayVehicleTypeIcon(int id)
    {
        Texture2D textToUse = null;

        switch ( playerProfileData.GetGoalTypeByVehicleID(id) ) {
            case eUpgradeType.GOAL_DESTROYER :
                textToUse = vehicleTypeIconsNoDetail[0];
                vehicleTypeText.Text = "Destroyer";
                vehicleDescText.Text = "Destroyer_Description";
            break;
            case eUpgradeType.GOAL_TRICKSTER:
                textToUse = vehicleTypeIconsNoDetail[1];
                vehicleTypeText.Text = "Trickster";
                vehicleDescText.Text = "Trickster_Description";
            break;
            case eUpgradeType.GOAL_SPEEDSTER:
            default:
                textToUse = vehicleTypeIconsNoDetail[2];
                vehicleTypeText.Text = "Speedster";
                vehicleDescText.Text = "Speedster_Description";
            break;
        }
        
        if (textToUse != null)
        {
            vehicleTypeIconNoDetail.gameObject.layer = LayerMask.NameToLayer("DrivableSurface");
            vehicleTypeIconNoDetail.Hide(false);
            vehicleTypeIconNoDetail.SetTexture(textToUse);
            vehicleTypeIconNoDetail.Setup((float)textToUse.width, (float)textToUse.height, new Vector2(0.0f, textToUse.height - 1), new Vector2(textToUse.width, textToUse.height - 1));
            vehicleTypeText.Hide(false);
            vehicleDescText.Hide(false);
        }
    }
    
    private void SetCurrentCarDot()
    {
        carDots[shownVehicleIndex].SetControlState(UIButton.CONTROL_STATE.DISABLED);
    }
    
    public void VehicleIndexChangedUpdateGui()
    {
        if (playerProfileData == null) {
            return;
        }
        
        if (!playerProfileData.isDataReady) {
            return;
        }

        if(currentLayout == LAYOUT.NOTSTARTED)
        {
            TransitionToMainLayout();
        }
        
        Upgrade vehUpgrade = playerProfileData.GetUpgrade(shownVehicleIndex);
        UnlockedUpgrade unlockedUpgrade = playerProfileData.FindInUnlockedUpgrades(vehUpgrade);

        if ((descriptionBoxTitleText != null) && (currentLayout == LAYOUT.MAIN))
            descriptionBoxTitleText.Text = vehUpgrade.name;
        
        SetCurrentCarDot();
            
        DisplayVehicleTypeIcon(vehUpgrade.id);
        
        if (unlockedUpgrade != null && unlockedUpgrade.isPurchased)
        {
            DismissBuyOptions();
            ToggleLockIcon(vehUpgrade, false);
            
            if (currentLayout == LAYOUT.UPGRADE)
            {
                vehicleSelectGuiPanel.TransitionToUpgradeLayout();
            }
            
            if (currentLayout == LAYOUT.MAIN)
            {
                // show installed
                vehicleInstalledPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInBack);
            }
        }
        else
        {
            if (currentLayout == LAYOUT.MAIN)
            {
                // show purchase price, good ? purchase : locked icon
                bool isGoalsReached = false;
                int goalsUntilUnlock = 0;
                Texture2D textToUse = null;
                
                switch ( playerProfileData.GetGoalTypeByVehicleID(vehUpgrade.id) ) {
                    // Tricksters and Speedsters can only be purchased with coins
                    case eUpgradeType.GOAL_DESTROYER :
                        textToUse = vehicleTypeIcons[0];
                        
                        isGoalsReached = true;
                    break;
                    case eUpgradeType.GOAL_TRICKSTER:
                        textToUse = vehicleTypeIcons[1];
                        
                        if ( playerProfileData.CountGoalsCompleted() >= 32 || playerProfileData.debugUnlockAllCars ) {
                            isGoalsReached = true;
                        } else {
                            isGoalsReached = false;
                            goalsUntilUnlock = 32 - playerProfileData.CountGoalsCompleted();
                        }
                    break;
                    case eUpgradeType.GOAL_SPEEDSTER:
                    default:
                        textToUse = vehicleTypeIcons[2];
                        
                        if ( playerProfileData.CountGoalsCompleted() >= 66 || playerProfileData.debugUnlockAllCars ) {
                            isGoalsReached = true;
                            
                        } else {
                            isGoalsReached = false;
                            goalsUntilUnlock = 66 - playerProfileData.CountGoalsCompleted();
                        }
                    break;
                }
                
                if (!playerProfileData.CurrentPlayer.GetHasFullGame() && vehUpgrade.rfg)
                {
                    isGoalsReached = false;
                }
                
                if ( isGoalsReached ) {
                    BringInBuyOptions(vehUpgrade.purchaseCost);
                    ToggleLockIcon(vehUpgrade, false);
                } else {
                    DismissBuyOptions();
                    ToggleLockIcon(vehUpgrade, true);
                    FillInLockNumber(vehUpgrade, goalsUntilUnlock.ToString());
                    buyButtonLock.GetComponent<EZScreenPlacement>().PositionOnScreenRecursively();
                }                
            }
            else if (currentLayout == LAYOUT.UPGRADE)
            {
                vehicleSelectGuiPanel.TransitionToPurchaseLayout();
            }
                    
            purchaseCarInfoBackground.GetComponent<UIPanel>().Dismiss();
                    
            installedPanel.Dismiss();
            vehicleInstalledPanel.Dismiss();
        }
        
        // vehicle icon
        string iconId = "UI_logo_" + vehUpgrade.assetName;
        foreach (Material m in vehicleIcons)
        {
            if (m.name == iconId)
            {
                vehicleNameIcon.SetMaterial(m);
                vehicleNameIcon.SetPixelDimensions(m.mainTexture.width, m.mainTexture.height); // must be set before CalcSize
                vehicleNameIcon.SetLowerLeftPixel(0, m.mainTexture.height - 1);
                vehicleNameIcon.CalcSize();
            }
        }
        
        // vehicle silhouette (rough image)
        Texture2D sil = vehicleSilhouettes[shownVehicleIndex];
        if (sil)
        {
            vehicleSilhouetteIcon.SetTexture(sil);
        }
                
        PointCameraAtVehicle(vehicleCameras[0], shownVehicleIndex);
        
        // recreate ghost cars
        DestroySilhouetteCar();
    }
    
    private void CreateSilhouetteCar()
    {
    	int iQuality = QualitySettings.GetQualityLevel();
    	if ( iQuality == 0 ) // fast - no sizzle
    		return;
    
        if (carLoader == null) {
            return;
        }
        
        GameObject vehicle = carLoader.GetCar(shownVehicleIndex);
        if (vehicle == null) {
            return;
        }
        
        // destroy ghost cars
        DestroySilhouetteCar();
        
        Vector3 offset = new Vector3(0, 0.5f, 0);
        float delay = 0.1f;
        Vector4 ghostColor = new Vector4(0, 0, 0, 1);
    }
    
    private void DestroySilhouetteCar()
    {
        for (int i = 0; i < 2; ++i)
        {
            if (m_ghostCar[i] != null)
            {
                GameObject.Destroy(m_ghostCar[i]);
                m_ghostCar[i] = null;
            }
        }
    }
    
    private void PointCameraAtVehicle(Camera cam, int vehicleIndex)
    {
        // first reset the previous vehicle
        carLoader.ResetCarRotations();
        
        for (int i = 0; i < 2; ++i)
        {
            if (m_ghostScript[i] != null)
            {
                m_ghostScript[i].ResetCarRotation();
            }
        }
        
        m_carRotation = 0;
        RotateVehicle(0);
    }
    
    public void RotateVehicle(float yRotation = 0.0f)
    {
        m_rotationVelocity = yRotation;
        RotateVehicleInternal(yRotation * Time.deltaTime);
    }
    
    // has the instant hint of slowing down to touch up event so that fling can still go
    public void StopVehicleRotation()
    {
        // the touch up happens as a separate message and would make the vehicle continue
        // so this is needed
        m_rotationVelocity = 0.0f;
        carLoader.ResetCarRotations();
        
        for (int i = 0; i < 2; ++i)
        {
            if (m_ghostScript[i] != null)
            {
                m_ghostScript[i].ResetCarRotation();
            }
        }
        
        RotateVehicleInternal(0.0f);
    }
    
    private void RotateVehicleInternal(float yRotation = 0.0f)
    {
        Camera cam = vehicleCameras[0];
        var carPosition = carLoader.GetVehiclePosition(shownVehicleIndex);
        var vehicleAnchor = carPosition + Quaternion.Euler(0.0f, m_carRotation, 0.0f) * vehicleLookatOffset;
        vehicleAnchor.y += perVehicleCameraYOffset[shownVehicleIndex];
        
        Vector3 directionToCamera = new Vector3(vehicleCameraDistance + perVehicleCameraDistanceOffset[shownVehicleIndex], 0.0f, 0.0f);
        
        Quaternion cameraRotation = Quaternion.identity;
        cameraRotation.eulerAngles = new Vector3(0, vehicleCameraDefaultPitch, vehicleCameraDefaultYaw);
        
        directionToCamera = cameraRotation * directionToCamera;        
        cam.transform.position = vehicleAnchor + directionToCamera;
        cam.transform.LookAt(vehicleAnchor + vehicleCameraLookatOffset[shownVehicleIndex]);
        
        if ( yRotation != 0 ) {
	        m_carRotation += yRotation;
	        m_carRotation = m_carRotation % 360.0f;
	    }
        
        carLoader.RotateCar(shownVehicleIndex, m_carRotation);
        
        for (int i = 0; i < 2; ++i)
        {
            if (m_ghostScript[i] != null)
            {
                m_ghostScript[i].RotateCar(m_carRotation);
            }
        }
    }
    
    void Update()
    {
        // recreate ghost cars
        if (m_ghostCar[0] == null)
        {
            CreateSilhouetteCar();
        }
        
        SizeVehicleCameraViewport();
        
        if (!isProgressbarsUpdated)
        {
            UpdateProgressBars();
        }
        
        if (Mathf.Abs(m_rotationVelocity) > 0.01f)
        {
            m_rotationVelocity *= 0.75f;    
            RotateVehicleInternal(m_rotationVelocity * Time.deltaTime);
        }
        else
        {
            m_rotationVelocity = 0.0f;
        }
    }
    
    private void UpdateProgressBars()
    {
        if (carLoader == null) {
            return;
        }
        
        GameObject vehicle = carLoader.GetCar(shownVehicleIndex);
        if (vehicle == null) {
            return;
        }
        
        UpdateUpgradeProgressBars(shownVehicleIndex);
        
        isProgressbarsUpdated = true;
    }
    
    private void BringInAllProgressbars()
    {
        progressBarAndBackgroundParent.BringIn();
        UIPanel[] progressBarParents = progressBarParent.GetComponentsInChildren<UIPanel>(true);
        foreach (UIPanel progressBar in progressBarParents)
        {
            progressBar.BringIn();
        }
    }
    
    public void ToggleViewPortCamera(bool enabled)
    {
        if ( vehicleCameras[0] ) {
            vehicleCameras[0].camera.enabled = enabled;
        }
    }
    
    private void SizeVehicleCameraViewport()
    {        
        if (vehicleViewportBottomRight == null)
        {
            // viewport placement box missing
            return;
        }
        
        Vector3 topRightPosition = vehicleViewportBottomRight.transform.position;
        Vector3 bottomLeftPosition = vehicleViewportTopLeft.transform.position;

        // ensure bottom right to top left
        if (topRightPosition.x < bottomLeftPosition.x)
        {
            float t = topRightPosition.x;
            topRightPosition.x = bottomLeftPosition.x;
            bottomLeftPosition.x = t;
        }
        
        if (topRightPosition.y < bottomLeftPosition.y)
        {
            float t = topRightPosition.y;
            topRightPosition.y = bottomLeftPosition.y;
            bottomLeftPosition.y = t;
        }
        
        vehicleSelectGuiPanel.SetExtents(bottomLeftPosition, topRightPosition);

        // convert from gui space to screenspace
        var topRightCam = vehicleViewportBottomRight.renderCamera;
        topRightPosition = topRightCam.WorldToViewportPoint(topRightPosition);
        bottomLeftPosition = topRightCam.WorldToViewportPoint(bottomLeftPosition);
        
        // resize camera
        vehicleCameras[0].rect = new Rect(bottomLeftPosition.x, bottomLeftPosition.y, topRightPosition.x - bottomLeftPosition.x, topRightPosition.y - bottomLeftPosition.y);
    }
    
    public void TransitionToMainLayout()
    {
        Debug.Log("TransitionToMainLayout()");
        
        currentLayout = LAYOUT.MAIN;
        
        // turn on the camera
        vehicleCameras[0].enabled = true;
        
        vehicleSelectGuiPanel.TransitionToMainLayout();
        
        vehicleNextButtonPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
        vehiclePrevButtonPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
        vehicleNextButton.scriptWithMethodToInvoke = this;
        vehiclePrevButton.scriptWithMethodToInvoke = this;
        vehicleNextButton.methodToInvoke = "VehicleNextPressed";
        vehiclePrevButton.methodToInvoke = "VehiclePrevPressed";
        
        buyButtonText.Text = "buy_now";
        UIButton purchaseButton = buyButtonPanel.gameObject.GetComponent<UIButton>();
        if (purchaseButton != null)
        {
            purchaseButton.methodToInvoke                   = "PurchaseCoinUpgrade";
            purchaseButton.scriptWithMethodToInvoke         = this;
        }
        
        ClearAllCarDots(); //highlight NONE - so that no dot is highlighted whilst we are inside the rollouts

        UIPanel[] vehicleSelectElements = GameObject.Find("VehicleSelect").GetComponentsInChildren<UIPanel>();
        foreach (UIPanel uipanel in vehicleSelectElements)
        {   
            uipanel.BringIn();
        }
        
        descriptionBoxDescriptionText.gameObject.SetActiveRecursively(false);
        vehicleTypeIconNoDetail.GetComponent<UIPanel>().BringIn();
        purchaseCarInfoBackground.GetComponent<UIPanel>().BringIn();
        installedPanel.Dismiss();
        BringInAllProgressbars();
        buyButtonPanel.GetComponent<UIPanel>().Dismiss();
        
        Transform coinIcon = transform.Find("BuyInfoBox/BuyInfoCashIcon");
        if (coinIcon)
        {
            coinIcon.GetComponent<UIPanel>().Dismiss();
        }
        
        // update now
        VehicleIndexChangedUpdateGui();
    }
    
    public void TransitionToCustomizationLayout()
    {
        Debug.Log("TransitionToCustomizationLayout()");
        
        currentLayout = LAYOUT.CUSTOMIZE;
        
        ChangeShownVehicleIndex(shownVehicleIndex, 0);
        
        // turn on the camera
        vehicleCameras[0].enabled = true;
        
        vehicleSelectGuiPanel.TransitionToCustomizationLayout();
        vehicleNextButtonPanel.gameObject.SetActive(false);
        vehiclePrevButtonPanel.gameObject.SetActive(false);
        
        DismissBuyOptions();
        
        installedPanel.Dismiss();
        carDotsParentPanel.Dismiss();
        vehicleTypeIconNoDetail.gameObject.GetComponent<UIPanel>().Dismiss();
        progressBarAndBackgroundParent.Dismiss();        
        purchaseCarInfoBackground.GetComponent<UIPanel>().Dismiss();
        vehicleInstalledPanel.Dismiss();
    }
    
    public void TransitionToUpgradeLayout()
    {
        Debug.Log("TransitionToUpgradeLayout()");

        currentLayout = LAYOUT.UPGRADE;
        
        vehicleCameras[0].enabled = true;
        
        ChangeShownVehicleIndex(shownVehicleIndex, 0);
        
        vehicleSelectGuiPanel.TransitionToUpgradeLayout();
        
        vehicleNextButtonPanel.BringIn();
        vehiclePrevButtonPanel.BringIn();
        
        DismissBuyOptions();
        installedPanel.Dismiss();
        carDotsParentPanel.Dismiss();
        vehicleTypeIconNoDetail.gameObject.GetComponent<UIPanel>().Dismiss();
        
        descriptionBoxDescriptionText.gameObject.SetActiveRecursively(true);
        
        purchaseCarInfoBackground.GetComponent<UIPanel>().Dismiss();
        vehicleInstalledPanel.Dismiss();
        progressBarAndBackgroundParent.BringIn();        
    }
    
    public void DismissAllProgressBarsAndBackground()
    {
        progressBarAndBackgroundParent.Dismiss();
    }
    
    public void DismissAllProgressBars()
    {
        UIPanel[] progressBarParents = progressBarParent.GetComponentsInChildren<UIPanel>();
        foreach (UIPanel progressBar in progressBarParents)
        {
            progressBar.Dismiss();
        }
    }
        
    public void Dismiss()
    {        
        currentLayout = LAYOUT.HIDDEN;
        
        DismissBuyOptions();
        installedPanel.Dismiss();
        
        vehicleCameras[0].enabled = false;

        vehicleSelectGuiPanel.TransitionToDismissLayout();
        vehicleNameIconPanel.Dismiss();
        
        //save current vehicle data to the server
        playerProfileData.SendCurrentVehicleChangeToServer(shownVehicleIndex);
    }
    
    public void OpenVehicleDescriptionPopup()
    {
        OpenVehicleDescriptionPopupWithId();
    }
    
    public void OpenVehicleDescriptionPopupWithId(int vehUpgradeid = (-1))
    {
        Upgrade o;
        if (vehUpgradeid != -1)
        {
            o = playerProfileData.GetUpgrade(vehUpgradeid);
        }
        else
        {
            o = playerProfileData.GetUpgrade(shownVehicleIndex);
        }
        
        if (o != null)
        {
            string vehicleId = o.assetName;
            Object garsavelPopup = SystemAssets.Load("UI/Common/garsavelUIPopupMale");
            GameObject popupObject = Instantiate(garsavelPopup,new Vector3(0,0,0),Quaternion.identity) as GameObject;     
            
            popupObject.name = "VehicleDetails";
            oobUIPopup popup = popupObject.GetComponent<oobUIPopup>();
            popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON);
            popup.SetButton1LabelFromKey("Continue");
            popup.closeWhenClicked = true;
            
            popup.SetTitleFromKey("VehicleDetails_Title_" + vehicleId);
            popup.SetTextFromKey("VehicleDetails_Text_" + vehicleId);
        }
    }
}
