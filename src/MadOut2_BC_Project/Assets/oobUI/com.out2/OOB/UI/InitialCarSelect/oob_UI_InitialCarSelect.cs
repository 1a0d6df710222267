/*
 * Runs the first-launch vehicle choice screen. Start makes sure a PlayerProfileData object exists,
 * hides the panels and header, hooks the two vehicle buttons to SelectJeep and SelectVan by method
 * name, and opens an intro popup. The popup's continue button is rewired at each step: first to
 * ContinueToSugarHill, which shows a second page of text, then to ContinueToCarSelect, which
 * reveals the panels and closes the popup. Picking a vehicle stores 1 or 2 and opens a confirm
 * popup. Confirming gives the matching starter car and starts the first tutorial race, and
 * movingToFirstRace then blocks further picks.
 */
using UnityEngine;
using System.Collections.Generic;

public class oob_UI_InitialCarSelect : MonoBehaviour {
	public static bool testThisScreen;
	
	public GameObject leftPanel;
	public GameObject rightPanel;
	
	public SpriteText header;
	
	private LoadingSpinner spinner;
	private GameObject unlockPopup;
	private GameObject confirmPopup;
	
	/// <summary>
	/// 1 means the jeep and 2 the van; it stays 0 until a vehicle button is pressed.
	/// </summary>
	private int	selectedVehicle;
	
	private Vector3[] startPositions;
	private Vector3[] targetPositions;
	private UIPanel[] vehicleLogo;
	
	private PlayerProfileData playerProfileData;
	private int[] presetColors;
	
	/// <summary>
	/// Set once the choice is confirmed; SelectJeep and SelectVan return early while it is true.
	/// </summary>
	private bool movingToFirstRace;
	
	private float cameraDistance = 18.5f;
	
	private oob_UI_InitialCarSelect() {
	}
	
	/////////////////////////////////////////////////////////////////////////////////
	//SINGLETON
	private static oob_UI_InitialCarSelect instance = null;
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null before Awake and after destruction.
	/// </summary>
	public static oob_UI_InitialCarSelect Instance{
		get{
			return instance;
		}
	}
	void OnDestroy(){
		instance = null;
	}
	
	//"CONSTRUCTOR" METHODS
	private void SetupComponents(){
		GameObject profileDataObj = GameObject.Find("PlayerProfileData");
		if (profileDataObj == null) {
			profileDataObj = new GameObject("PlayerProfileData");
			profileDataObj.AddComponent<PlayerProfileData>();
		}
		
		UnityEngine.Camera oobCam = oobUICamera.Instance.gameObject.GetComponent<UnityEngine.Camera>();	
		// An orthographic size of half the screen height makes one world unit match one pixel; for
		// example, a 1080-pixel-high screen gives 540.
		oobCam.orthographicSize = Screen.height*0.5f;
		
		GameObject oobGirlCam = GameObject.Find("oobUIGarageMainCamera");
		if(oobGirlCam){
			// Keeps the garage camera at the same scale as the UI camera.
			oobGirlCam.camera.orthographicSize = oobCam.orthographicSize;	
		}
		
		OOB.SetCameraToAllSceneIUseCameras(oobCam);
	}
	
	//Singleton pattern
	void Awake () {
		instance = this;
	}
	
	// Use this for initialization
	void Start () {
		SetupComponents();
		
		GameObject profileDataObj = GameObject.Find("PlayerProfileData");
		if (profileDataObj == null) {
			profileDataObj = new GameObject("PlayerProfileData");
			profileDataObj.AddComponent<PlayerProfileData>();
		}
		// SetupComponents has already made sure the object exists; this lookup fetches its
		// component.
		playerProfileData = profileDataObj.GetComponent<PlayerProfileData>();
		DebugAssert.Assert(playerProfileData, "Player profile data was not found!");
		
		leftPanel.gameObject.SetActive(false);
		rightPanel.gameObject.SetActive(false);
		header.gameObject.SetActive(false);
		
		GameObject jeep = instance.transform.FindChild("VehicleJeep/Button_VH_Right").gameObject;
		if(jeep){
			UIButton button = jeep.GetComponent<UIButton>();
			button.scriptWithMethodToInvoke = this;
			// UIButton calls the method by its name string, so renaming SelectJeep or SelectVan
			// means updating these strings.
			button.methodToInvoke = "SelectJeep";
		}
		
		GameObject van = instance.transform.FindChild("VehicleVan/Button_VH_Left").gameObject;
		if(van){
			UIButton button = van.GetComponent<UIButton>();
			button.scriptWithMethodToInvoke = this;
			button.methodToInvoke = "SelectVan";
		}
		
		CreateIntroPopup();
	}
	
	private void CreateIntroPopup(){
		Object asset = SystemAssets.Load("UI/Common/Intro_Popup");
		GameObject popup = Instantiate (asset, new Vector3 (0f, 0f, 0f), Quaternion.identity) as GameObject;
		popup.name = "Intro_Popup";
		// The intro popup is kept in unlockPopup so the later steps can change its labels and
		// buttons.
		unlockPopup = popup;
		unlockPopup.GetComponent<oobUIPopup>().SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
		
		UIButton button = null;
		button = unlockPopup.transform.FindChild("continueButton").GetComponent<UIButton>();
		button.scriptWithMethodToInvoke = this;
		// First step of the intro; the next step rewires this same button again.
		button.methodToInvoke = "ContinueToSugarHill";
		
		button = unlockPopup.transform.FindChild("Button_Speech_Cover_Left").GetComponent<UIButton>();
		button.gameObject.SetActive(true);
		
		button = unlockPopup.transform.FindChild("Button_Speech_Cover").GetComponent<UIButton>();
		button.gameObject.SetActive(false);
		
		button = unlockPopup.transform.FindChild("Button_HotCar").GetComponent<UIButton>();
		button.gameObject.SetActive(false);
		
		SpriteText text = null;
		text = unlockPopup.transform.FindChild("Label_TextTop_Girl").GetComponent<SpriteText>();
		text.gameObject.SetActive(false);
		
		text = unlockPopup.transform.FindChild("Label_TextBottom_Girl").GetComponent<SpriteText>();
		text.gameObject.SetActive(false);
	}
	
	private void ContinueToSugarHill(){
		UIButton button = null;
		button = unlockPopup.transform.FindChild("continueButton").GetComponent<UIButton>();
		button.scriptWithMethodToInvoke = this;
		// Second press of the same continue button now leads to the car selection.
		button.methodToInvoke = "ContinueToCarSelect";
		
		button = unlockPopup.transform.FindChild("Button_Speech_Cover_Left").GetComponent<UIButton>();
		button.gameObject.SetActive(false);
		
		button = unlockPopup.transform.FindChild("Button_Speech_Cover").GetComponent<UIButton>();
		button.gameObject.SetActive(true);
		
		button = unlockPopup.transform.FindChild("Button_HotCar").GetComponent<UIButton>();
		button.gameObject.SetActive(true);
		
		SpriteText text = null;
		text = unlockPopup.transform.FindChild("Label_TextTop_Girl").GetComponent<SpriteText>();
		text.gameObject.SetActive(true);
		// The text is swapped on the girl labels, while the plain top and bottom labels are hidden
		// below.
		text.TextRaw = Language.Get("Intro_Text_3");
		
		text = unlockPopup.transform.FindChild("Label_TextBottom_Girl").GetComponent<SpriteText>();
		text.gameObject.SetActive(true);
		text.TextRaw = Language.Get("Intro_Text_4");
		
		text = unlockPopup.transform.FindChild("Label_TextTop").GetComponent<SpriteText>();
		text.gameObject.SetActive(false);
		text = unlockPopup.transform.FindChild("Label_TextBottom").GetComponent<SpriteText>();
		text.gameObject.SetActive(false);
		
		text = unlockPopup.transform.FindChild("Label_Welcome").GetComponent<SpriteText>();
		text.TextRaw = Language.Get("Holla, Speedsters!");
	}
	
	private void ContinueToCarSelect(){
		leftPanel.gameObject.SetActive(true);
		rightPanel.gameObject.SetActive(true);
		header.gameObject.SetActive(true);
		// Last intro step: the screen underneath becomes usable and the popup closes.
		unlockPopup.GetComponent<oobUIPopup>().CloseBox();
	}
	
	private void SelectJeep(){
		if(movingToFirstRace)
			return;
		selectedVehicle = 1;
		ShowConfirmPopup();
		// ShowConfirmPopup must run first because it creates confirmPopup, which the logo lookups
		// below search.
		GameObject logo = confirmPopup.transform.FindChild("Vehicle_Jeep_Logo").gameObject;
		logo.SetActive(true);
		logo = confirmPopup.transform.FindChild("Vehicle_Van_Logo").gameObject;
		logo.SetActive(false);
	}
	
	private void SelectVan(){
		if(movingToFirstRace)
			return;
		selectedVehicle = 2;
		ShowConfirmPopup();
		GameObject logo = confirmPopup.transform.FindChild("Vehicle_Van_Logo").gameObject;
		logo.SetActive(true);
		logo = confirmPopup.transform.FindChild("Vehicle_Jeep_Logo").gameObject;
		logo.SetActive(false);
	}
	
	private void ShowConfirmPopup(){
		Object asset = SystemAssets.Load("UI/Common/Intro_VehicleSelectConfirm");
		// Each call creates a new popup instance and replaces the reference to the previous one.
		confirmPopup = Instantiate (asset, new Vector3 (0f, 0f, 0f), Quaternion.identity) as GameObject;
		confirmPopup.name = "VehicleSelectConfirm";
		oobUIPopup config = confirmPopup.GetComponent<oobUIPopup>();
		config.SetupComponents(oobUIPopup.BUTTON_CONFIG.TWO_BUTTONS,true);
		config.SetButton1LabelFromKey("Continue");
		config.SetButton2LabelFromKey("HoldUp");
		config.closeWhenClicked = true;
		if(selectedVehicle == 1){
			config.SetTitleFromKey("Jeep_Selected");
			config.SetTextFromKey("Jeep_Choice");
		}
		else if(selectedVehicle ==2){
			config.SetTitleFromKey("Van_Selected");
			config.SetTextFromKey("Van_Choice");
		}
		
		// Button 1 confirms the choice; button 2 only closes the popup, so the player can choose
		// again.
		config.SetButton1Action(new oobUIPopup.PopupButtonDelegate(GivePlayerCarAndMoveForward));
		config.SetButton2Action(new oobUIPopup.PopupButtonDelegate(config.CloseBox));
	}
	
	public void GivePlayerCarAndMoveForward(){
		//Give the player selected car
		if(selectedVehicle == 1){
			// Any selectedVehicle other than 1 falls to the van below.
			playerProfileData.GiveInitialCar("oob_Jeep01_resource");
		}
		else{
			playerProfileData.GiveInitialCar("oob_Van01_resource");
		}
		confirmPopup.GetComponent<oobUIPopup>().CloseBox();
		movingToFirstRace = true;
		// Only the first upgrade found is used; if the lookup returns null, no race is started,
		// although the car has already been given.
		List<Upgrade> raceList = playerProfileData.GetUpgradesByAssetName("Tutorial_race_1");
		if(raceList != null){
			Upgrade	raceUpgrade	= raceList[0];
			// Tells the loading spinner which message to show for this first load.
			LoadingSpinner.specialMessage = "tutorial_race_first_time_load";
			oobUISinglePlayerRaceInfo raceInfo = new oobUISinglePlayerRaceInfo(raceUpgrade, false, null,null);
			SinglePlayer.StartSinglePlayerRaceByRaceInfo(raceInfo);
		}
	}
	
	void Update () {
		
	}
}
