using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class oobUISettingsMenu : MonoBehaviour {
	public delegate void CloseDelegate();
	public enum CONTROL_TYPES { TILT_AUTO = 0, TILT_MANUAL, STEER_AUTO, CONTROLLER, KEYBOARD, CONTROL_END_OF_LIST = KEYBOARD};
	public enum AIR_TYPES{ AIR_TILT=0, AIR_BUTTONS, AIR_STICK, MAX_AIR = AIR_STICK };
	public enum BRAKE_TYPES { BRAKE_UPPERRIGHT = 0, BRAKE_ABOVEPS, BRAKE_MIDLEFT, BRAKE_UNDERWHEEL_FIXEDONLY, MAX_BREAK = BRAKE_UNDERWHEEL_FIXEDONLY };
	public enum GAS_TYPES{ GAS_AUTO=0, GAS_ABOVEPS, GAS_LEFTSIDE, MAX_GAS = GAS_LEFTSIDE };
	public enum STEER_TYPES { STEER_TILT = 0, STEER_FIXED, STEER_DYNAMIC, MAX_STEER = STEER_DYNAMIC };
	public int controlEnum { get; private set;}
	public int steerEnum { get; private set;}
	public int breakEnum { get; private set;}
	public int gasEnum { get; private set;}
	public int airEnum { get; private set;}

	private RaceMusic musicComponent = null;
	private IMusicPlayer FEmusicComponent = null;

	[NonSerialized]
	public bool isMusicDisabled = false;
	[NonSerialized]
	public bool isSoundDisabled = false;
	private bool fullScreen = false;

	private CloseDelegate closeDelegate = null;

	private List<Resolution> screenResolutions = null;
	private PlayerProfileData ppd = null;

	public UIButton blocker = null;
	public bool isShowing = false;
	private bool startingMusicOff = false;
	private bool startingSfxOff = false;
	private bool startingFullScreenOn = false;
	private bool isPauseMenu;
	private RaceLogic raceLogic = null;
	
	public Transform settingsButtonsParent = null, pauseButtonsParent = null, audioSettingsButtonsParent = null,
					deleteSaveButtonsParent = null, controlButtonsParent = null, creditsButtonsParent = null,screenButtonsParent = null;
	public UIButton continueButton = null;
	public UIButton paywallButton = null;
	public int continueButtonYWhenPaywallValid;
	public SpriteText continueText = null, titleText = null, textureReloadNeededText = null;
	public UIButton musicCheckmark = null, SFXCheckmark = null, configOneCheckMark = null, configTwoCheckMark = null, configThreeCheckMark = null, fullscreenCheckmark = null;
	public UIButton ScreenResolutionLeftButton = null, ScreenResolutionRightButton = null;
	public SpriteText ScreenResolutionDisplayText = null;
	int currentScreenResSelection = 0, startingScreenResSelection = 0;
	public UIButton QualityLeftButton = null, QualityRightButton = null;
	public SpriteText QualityDisplayText = null;
	int currentQualitySelection = 0;
	public RaceTextureArray titleImages = null;
	public UISpriteButton titleIcon = null;

	public UIScrollList creditsList = null;
	public GameObject creditTemplate = null;
	public string[] creditNames;
	public GameObject quitButton = null;
	public UIButton applyButton;
	public SpriteText deleteSaveWarning = null;
	static oobUISettingsMenu instance = null;

	void Awake() {
		// position on screen 
		EZScreenPlacement ezPlacement = GetComponent<EZScreenPlacement>();
		OOB.SetCameraToAllChildren( gameObject, oobUICamera.Instance.camera );
		ezPlacement.PositionOnScreenRecursively();

		// remove quit button when not on Steam
		if (!PlayerProfileData.steam) {
			if (quitButton) {
				DestroyImmediate( quitButton );
				quitButton = null;
			}
		} else {
			if (paywallButton) {
				Destroy(paywallButton.gameObject);
			}
			paywallButton = null;
		}

        // Patch over quit button color
        if (quitButton != null)
        {
            oobUIPopup.ApplyCancelColorsToButton(quitButton.GetComponent<UIButton>());
        }

		GameObject UnlockButton = GameObject.Find ("UnlockButton");
		if (UnlockButton) {
			DestroyImmediate (UnlockButton);
		}
		GameObject ClearCrewButton = GameObject.Find ("ClearCrewButton");
		if (ClearCrewButton) {
			DestroyImmediate(ClearCrewButton);
		}

		// start off screen
		GetComponent<UIPanel>().Dismiss();

		m_oldCullingMask = oobUICamera.Instance.camera.cullingMask;

		if (PlayerProfileData.steam && deleteSaveWarning != null) {
			deleteSaveWarning.Text = "delete_save_warning_steam";
		}
	}

    private int m_oldCullingMask;
	private int startingQuality = -1;

	public static bool Exists(){
		return instance != null;
	}

	public static oobUISettingsMenu GetInstance(){
		if (instance == null) {
			GameObject instanceObj = GameObject.Find("oobUISettingsMenu");

			if (instanceObj) {
				instance = OOB.FindComponent<oobUISettingsMenu>(instanceObj, null);
			} else {
				GameObject newObj = Instantiate( SystemAssets.Load("UI/Common/oobUISettingsMenu") ) as GameObject;
				if( newObj ) {
					newObj.name = "oobUISettingsMenu";
					instance = newObj.GetComponent<oobUISettingsMenu>();

					newObj.GetComponent<UIPanel>().Dismiss();
				}
			}
		}
		return instance;
	}

	public void OpenSettingsMenu(CloseDelegate closeDelegate = null){
		this.closeDelegate = closeDelegate;
		Show(false);
	}

	public void OpenPauseMenu() {
		Show (true);

		if (raceLogic && !raceLogic.isNetworkRace) {
			raceLogic.GetComponent<PauseGame>().Pause();
		}

		if( CarnageConfig.MARKETING_BUILD_SCREENSHOT_MODE && oobUICamera.Instance ) {
			oobUICamera.Instance.camera.cullingMask = 0;
		}
	}
	
	void OpenMainScreen(){
		HideMainButtons();
		ChangeBackToContinueButton();

		if (pauseButtonsParent) {
			pauseButtonsParent.gameObject.SetActive(isPauseMenu);
		}
		if (settingsButtonsParent) {
			settingsButtonsParent.gameObject.SetActive(!isPauseMenu);
		}
        if (applyButton != null)
        {
            applyButton.gameObject.SetActive(false);
        }
	}

	private void Show(bool pauseMenu){
		isShowing = true;
		isPauseMenu = pauseMenu;

		HideMainButtons();
		GameObject gameDataObj = GameObject.Find("PlayerProfileData");
		if (gameDataObj) {
			ppd = gameDataObj.GetComponent<PlayerProfileData>();
		}
		bool hasFullGame = false;
		if (ppd) {
			isMusicDisabled = ppd.GetMusicDisabled();
			isSoundDisabled = ppd.GetSfxDisabled();

			controlEnum = ppd.CurrentPlayer.GetControlIndex();

			fullScreen = Screen.fullScreen;

			hasFullGame = ppd.CurrentPlayer.GetHasFullGame();
		}

		if (paywallButton != null) {
			if (continueButton != null && !hasFullGame) {
				continueButton.GetComponent<EZScreenPlacement>().screenPos.y = continueButtonYWhenPaywallValid;
			} else {
				// hide paywall button, we are full version
				Destroy(paywallButton.gameObject);
				paywallButton = null;
			}
		}

        if (applyButton != null)
        {
            applyButton.gameObject.SetActive(false);
        }

		EZScreenPlacement ezPlacement = GetComponent<EZScreenPlacement>();
		OOB.SetCameraToAllChildren( gameObject, oobUICamera.Instance.camera );
		ezPlacement.PositionOnScreenRecursively();

		if (blocker != null) {
			blocker.transform.localScale = new Vector3(Screen.width, Screen.height, 1);
		}
		
		GetComponent<UIPanel>().BringIn();
		OpenMainScreen();

		if (!raceLogic) {
			GameObject logicObj = GameObject.Find( "Race" );
			if( logicObj ) {
				raceLogic = logicObj.GetComponent<RaceLogic>();
			}
		}

		if (raceLogic) {
			musicComponent = raceLogic.GetComponentInChildren<RaceMusic>();

			// disable some buttons when we are NOT specifically in the single player non-tutorial mode
			if( raceLogic.isChallengeRace || raceLogic.isNetworkRace ) {
				Transform nextButton = pauseButtonsParent.transform.FindChild( "button_NextRace" );
				if( nextButton ) { nextButton.gameObject.SetActive( false ); }
			}
			if( raceLogic.isNetworkRace ) {
				Transform restartButton = pauseButtonsParent.transform.FindChild( "button_RestartRace" );
				if( restartButton ) { restartButton.gameObject.SetActive( false ); }
			}
		} else {
			// try to get front end music
			var objects = FindSceneObjectsOfType(typeof(FrontendMusic));
			if( objects == null || objects.Length == 0 ) {
				objects = FindSceneObjectsOfType(typeof(FrontendMusicBody));
			} 
			if( objects != null && objects.Length > 0 ) {
				FEmusicComponent = objects[0] as IMusicPlayer;
			}
		}

        QualityDisplayText.Text = Language.Get(QualitySettings.names[QualitySettings.GetQualityLevel()], null);

#if UNITY_IPHONE
        // music and sfx checkboxes only shows on PC
        musicCheckmark.controlIsEnabled = false;
        SFXCheckmark.controlIsEnabled = false;
#endif

#if UNITY_ANDROID
		// music and sfx checkboxes only shows on PC
		musicCheckmark.controlIsEnabled = false;
		SFXCheckmark.controlIsEnabled = false;
#endif
	}
	
	private void HideMainButtons() {
		if (pauseButtonsParent) {
			pauseButtonsParent.gameObject.SetActive(false);
		}
		if (settingsButtonsParent) {
			settingsButtonsParent.gameObject.SetActive(false);
		}
		if (audioSettingsButtonsParent) {
			audioSettingsButtonsParent.gameObject.SetActive(false);
		}
		if (deleteSaveButtonsParent) {
			deleteSaveButtonsParent.gameObject.SetActive(false);
		}
		if (controlButtonsParent) {
			controlButtonsParent.gameObject.SetActive(false);
		}
		if (creditsButtonsParent) {
			creditsButtonsParent.gameObject.SetActive(false);
		}
		if (screenButtonsParent) {
			screenButtonsParent.gameObject.SetActive(false);
		}
	}

	private void BringInAudioButtons() {
		if (audioSettingsButtonsParent) {
			audioSettingsButtonsParent.gameObject.SetActive(true);
		}
		if (musicCheckmark != null) {
			musicCheckmark.gameObject.SetActive( !isMusicDisabled );
		}
		if (SFXCheckmark != null) {
			SFXCheckmark.gameObject.SetActive( !isSoundDisabled );
		}
	
	}

	void OpenAudioSettings(){		
		ChangeContinueToBackButton();
		HideMainButtons();
		BringInAudioButtons();
		SetTitleText("Audio");
		SetTitleIcon("Audio");
	}

	void ToggleMusic(){
		isMusicDisabled =! isMusicDisabled;

		if (musicComponent) { 
			musicComponent.SetDisabled(isMusicDisabled); 
		} else if (FEmusicComponent != null) {
			FEmusicComponent.SetDisabled(isMusicDisabled);
		}
		if (ppd) {
			ppd.SetMusicDisabled(isMusicDisabled);
		}
		if (musicCheckmark != null) {
			musicCheckmark.gameObject.SetActive(!isMusicDisabled);
		}
	}

	void ToggleSfx(){
		isSoundDisabled =! isSoundDisabled;
		float volume = (isSoundDisabled) ? 0 : 1;
		if( raceLogic != null ) {
			raceLogic.gameObject.GetComponent<PauseGame>().SetVolume( volume );
		} else {
			AudioListener.volume = volume;
		}
		if (ppd) {
			ppd.SetSfxDisabled(isSoundDisabled);
		}
		if (SFXCheckmark != null) {
			SFXCheckmark.gameObject.SetActive( !isSoundDisabled );
		}
	}

	private void BringInDeleteSaveButtons() {
		HideMainButtons();
		if (deleteSaveButtonsParent) {
			deleteSaveButtonsParent.gameObject.SetActive(true);
		}
	}
	
	void OpenDeleteSaveSettings(){
		ChangeContinueToBackButton();
		BringInDeleteSaveButtons();
		SetTitleText("del_save_game");
		SetTitleIcon("Delete");
	}

	private void BringInControlsButtons() {
		HideMainButtons();
		if (controlButtonsParent) {
			controlButtonsParent.gameObject.SetActive(true);
		}

		ToggleControlCheckboxes();
	}

	private void BringInScreenButtons(){
		HideMainButtons();
		if (screenButtonsParent) {
			screenButtonsParent.gameObject.SetActive(true);
		}
        if (applyButton != null)
        {
            applyButton.gameObject.SetActive(true);
        }

		SetUpScreenOptions();
		currentQualitySelection = QualitySettings.GetQualityLevel();
		if (textureReloadNeededText != null) {
			textureReloadNeededText.Hide(true);
		}
	}

	private void GetMaxScreenRes( out int width, out int height ){
		width = 0;
		height = 0;
		int area = 0;
		foreach( Resolution r in Screen.resolutions ){
			if( r.width * r.height > area ){
				width = r.width;
				height = r.height;
				area = r.width * r.height;
			}
		}
	}	

	private void SetUpScreenOptions() {
		screenResolutions = new List<Resolution>();

		if (PlayerProfileData.steam) {
			Resolution[] allResolutions = (Resolution[])Screen.resolutions;

			// get whatever resolution we currently have and put it first
			Resolution currentResolution = new Resolution();
			currentResolution.width = Screen.width;
			currentResolution.height = Screen.height;
			currentResolution.refreshRate = Screen.currentResolution.refreshRate;
			screenResolutions.Add(currentResolution);
			startingScreenResSelection = 0;
			currentScreenResSelection = startingScreenResSelection;

			int biggest_w;
			int biggest_h;
			GetMaxScreenRes(out biggest_w, out biggest_h);
			Debug.Log("MaxScreenSize = " + biggest_w + "w x " + biggest_h + "h");

			for (int i = 0; i < allResolutions.Length; ++i) {
				Resolution r = allResolutions[i];
				Debug.Log(String.Format("screen res x : {0} res Y : {1}", r.width, r.height));
				if (r.width == currentResolution.width && r.height == currentResolution.height) {
					continue; // skip the current one, because we already have it in the list
				}
				// filter out too small resolutions
				if (r.width >= 760 && r.height >= 700) {
					screenResolutions.Add(r);
				}
			}
		}
		
		fullscreenCheckmark.gameObject.SetActive(fullScreen);

		string screenText = string.Empty;
		if (screenResolutions.Count > 0) {
			screenText = Language.Get("screen_res_number", null).Replace("{1}", screenResolutions[currentScreenResSelection].width.ToString())
														  .Replace("{2}", screenResolutions[currentScreenResSelection].height.ToString());
		}
		ScreenResolutionDisplayText.TextRaw = screenText;

	}
	
	void OnScreenResize(){
		SetUpScreenOptions();
	}

	void OpenControls(){
		ChangeContinueToBackButton();

		if (PlayerProfileData.mobile) {
			BringInControlsButtons();
			SetTitleText("Controls");
			SetTitleIcon("Controls");
        }
        else if (PlayerProfileData.steam)
        {
            // Steam uses Controls button to get graphics settings
            BringInScreenButtons();
            SetTitleText("Video Options");
            SetTitleIcon("Controls");
        }
        else
        {
		}
	}
	
	void TurnOffAllControlCheckboxes() {
		configOneCheckMark.gameObject.SetActive(false);
		configTwoCheckMark.gameObject.SetActive(false);
		configThreeCheckMark.gameObject.SetActive(false);
	}

	void ChooseConfigOne() {
		controlEnum = (int)CONTROL_TYPES.TILT_AUTO;
		ToggleControlCheckboxes();
	}
	void ChooseConfigTwo() {
		controlEnum = (int)CONTROL_TYPES.TILT_MANUAL;
		ToggleControlCheckboxes();
	}
	void ChooseConfigThree() {
		controlEnum = (int)CONTROL_TYPES.STEER_AUTO;
		ToggleControlCheckboxes();
	}
	
	void ToggleControlCheckboxes(){
		TurnOffAllControlCheckboxes();
		switch (controlEnum) {
			case (int)CONTROL_TYPES.TILT_AUTO:
				configOneCheckMark.gameObject.SetActive(true);
				break;
			case (int)CONTROL_TYPES.TILT_MANUAL:
				configTwoCheckMark.gameObject.SetActive(true);
				break;
			case (int)CONTROL_TYPES.STEER_AUTO:
				configThreeCheckMark.gameObject.SetActive(true);
				break;
			default:
				break;
		}
		if (ppd) {
			ppd.SetControlTypeIndex( controlEnum );
		}
		
		// tell the player to re-load control values
		GameObject playerObj = GameObject.Find( "RacerPlayer" );
		if( playerObj )	{
			playerObj.GetComponent<RacerPlayer>().platformInput.ConfigControls( playerObj.GetComponent<RacerPlayer>() );
		}

		// fix up the ability powerup/buttons
		playerObj = GameObject.Find( "oobUIHUD/oobUIAbilityMeter" );
		if( playerObj ) {
			playerObj.GetComponent<oobUIAbilityMeter>().SetEZButtonPosition();
		}
		playerObj = GameObject.Find( "oobUIHUD/oobUIPowerUpPanel" );
		if( playerObj ) {
			playerObj.GetComponent<oobUIPowerUpPanel>().SetEZButtonPosition();
		}
	}

	private void BringInCreditsButtons() {
		HideMainButtons();
		if (creditsButtonsParent) {
			creditsButtonsParent.gameObject.SetActive(true);
		}
		creditsList.ClearList(true);

		string[] groups = creditNames[0].Split('-');
		foreach(string item in groups) {
			GameObject newCredit = (GameObject)Instantiate(creditTemplate);
			var spriteText = newCredit.transform.Find("PlayerName").GetComponent<SpriteText>();

			spriteText.Text = item;

			Debug.Log("added name " + spriteText.Text);

			creditsList.AddItem(newCredit);

		}
		Debug.Log("CreditsList has : " + creditsList.Count+ " items, starting scroll now");
		creditsList.GetComponent<EZScreenPlacement>().PositionOnScreenRecursively();
		OOB.SetCameraToAllChildren(creditsList.gameObject, oobUICamera.Instance.camera);

		// scroll to last item
		creditsList.ScrollToItem( creditsList.Count - 1 , 75.0f, EZAnimation.EASING_TYPE.Linear);
	}
	
	void OpenCredits(){
		ChangeContinueToBackButton();
		BringInCreditsButtons();
		SetTitleText("Credits");
		SetTitleIcon("Credits");
	}

	public void OpenSupportUI() {
		Application.OpenURL("http://www.support-site.example/forums");

		if( Application.platform == RuntimePlatform.OSXPlayer && Screen.fullScreen ) {
			// hack for when app is full screen, since the web app opens up on background and causes background to be white on mac
			ResolutionWatcher resolutionWatcher = GameObject.Find( "oobUICamera" ).GetComponent<ResolutionWatcher>();
			resolutionWatcher.ExitFullScreen();
		}

	}
	
	void ChangeContinueToBackButton(){
		continueButton.methodToInvoke = "OpenMainScreen";
		continueButton.scriptWithMethodToInvoke = this;
		continueText.Text = "Back";
	}
	
	void ChangeBackToContinueButton(){
		continueButton.methodToInvoke = "AcceptAndClose";
		continueButton.scriptWithMethodToInvoke = this;
		if (isPauseMenu) {
			continueText.Text = "Resume";
			SetTitleText("Pause");
			SetTitleIcon("Pause");
		} else {
			continueText.Text = "Close";
			SetTitleText("Settings");
			SetTitleIcon("Settings");
		}

	}
	
	/// <summary>
	/// Sets the title text.
	/// </summary>
	/// <param name='menuName'>
	/// Menu name - pass in null to clear the title text.
	/// </param>
	private void SetTitleText(string menuName){
		titleText.Text = menuName;
	}
	
	public void PauseMenuRestartButtonClicked() {
		if( raceLogic.isNetworkRace ) {
			Debug.LogError( "Ignoring request to restart race since we are networked" );
		} else if ( ppd == null || ppd.CheckTicketsForNextEvent(3, true) ) {
            AcceptAndClose();
			oobUIRaceOverPanel.HideUI();
			oobUIRaceOverPanel.HideAllNavigationButtons();
			raceLogic.currentState = RACESTATE.RACECLEANUP;
			raceLogic.isRestartedRace = true;
        }
    }
	
	void PauseMenuNextButtonClicked() {
		if(raceLogic.isNetworkRace) {
			Debug.LogError( "Ignoring request to restart race since we are networked" );
		} else if( ppd && ppd.CheckTicketsForNextEvent(5, true) ) {
            if (SinglePlayer.instance == null || ((raceLogic.isTutorial || raceLogic.isTutorialRace) ? !SinglePlayer.instance.StartNextTutorialRace() : !SinglePlayer.instance.StartNextRaceSeries())) {
				LevelLoader.BackToGarage();
            }
		}
	}
	
	void PauseMenuGarageButtonClicked() {
		if( raceLogic.isNetworkRace ) {
			NetworkManager.Instance.Disconnect();
		}
		LoadingSpinner.ShowIfLoaded();
		LevelLoader.BackToGarage();
	}
	
	void OpenFriendsUI() {
		PlayerListTabbed.Instance.ShowUI();
	}
	
	void PauseMenuFriendsButtonClicked() {
		OpenFriendsUI();
	}
	
	
	// Graphics Settings
	
	void PressedScreenResLeft(){
		if( screenResolutions.Count == 0 ) {
			return;
		}
		
		currentScreenResSelection--;
		if (currentScreenResSelection < 0) {
			currentScreenResSelection = screenResolutions.Count-1;
		}
		string screenText = Language.Get("screen_res_number", null).Replace("{1}", screenResolutions[currentScreenResSelection].width.ToString())
															 .Replace("{2}", screenResolutions[currentScreenResSelection].height.ToString());
		ScreenResolutionDisplayText.TextRaw = screenText;

	}

	void PressedScreenResRight(){
		if( screenResolutions.Count == 0 ) {
			return;
		}
	
		currentScreenResSelection++;

		if (currentScreenResSelection >= screenResolutions.Count) {
			currentScreenResSelection = 0;
		}
		string screenText = Language.Get("screen_res_number", null).Replace("{1}", screenResolutions[currentScreenResSelection].width.ToString())
															 .Replace("{2}", screenResolutions[currentScreenResSelection].height.ToString());
		ScreenResolutionDisplayText.TextRaw = screenText;
	}
	
	void PressedQualityLeft(){
		if( currentQualitySelection > 0 ) {
			currentQualitySelection--;
			UpdateQualitySettingLabel(currentQualitySelection);
		}
	}
	
	void PressedQualityRight(){
		if (PlayerProfileData.steam && currentQualitySelection >= 4) {
			// limit quality to high on steam, since that is the player's target
			return;
		}
		if( currentQualitySelection < QualitySettings.names.Length - 1 ) {
			currentQualitySelection++;
			UpdateQualitySettingLabel(currentQualitySelection);
		}
	}
	
	void UpdateQualitySettingLabel( int qualityLevel ){
		QualityDisplayText.Text = Language.Get(QualitySettings.names[qualityLevel], null);
	}
	
	void PressedSteerLeft(){	
	}
	
	void PressedSteerRight(){		
	}
	
	void ToggleFullscreen(){
		fullScreen =! fullScreen;
		fullscreenCheckmark.gameObject.SetActive( fullScreen );
	}
	
	void ApplyGraphicsChanges() {
		if( ScreenResChanged() ) {
			Screen.SetResolution( screenResolutions[currentScreenResSelection].width, screenResolutions[currentScreenResSelection].height, fullScreen );
		}
		if( QualityChanged() ) {
            // Grab current texture limit before switching, for comparison
            int oldTextureLimit = QualitySettings.masterTextureLimit;

            // Setting the quality level overrides masterTextureLimit
			QualitySettings.SetQualityLevel( currentQualitySelection, true );

            // Restore old texture limit, and see it it changed...
            bool textureLimitChanged = OOB.SetTextureLimit(oldTextureLimit, oobUIGarage.Instance != null);
			if (textureReloadNeededText != null) {
				textureReloadNeededText.Hide(!textureLimitChanged);
			}

			PlayerPrefs.SetInt("Quality", currentQualitySelection);
		}
	}

	bool AnyGraphicSettingsChanged() {
		return ScreenResChanged() || QualityChanged();
	}

	bool ScreenResChanged() {
		return (screenResolutions != null && screenResolutions.Count > 0) && PlayerProfileData.steam && ((currentScreenResSelection != startingScreenResSelection) || (fullScreen != Screen.fullScreen));
	}

	bool QualityChanged() {
		return (QualitySettings.GetQualityLevel() != currentQualitySelection);
	}

	void ResetSavegame() {
		if (ppd != null) {
			ppd.DeleteSavegame();
		}
	}

	void PressedPaywallButton()
	{
		oobUIPaywall.CreatePaywallPopup();
	}

	protected void onPlayerDataChanged(OnPlayerDataChangedParams dataChangedParams)
    {
		if (dataChangedParams.playerPersonalDataChanged && ppd != null && ppd.CurrentPlayer.GetHasFullGame() && paywallButton != null) {
			Destroy(paywallButton.gameObject);
			paywallButton = null;
		}
	}

	// cleanup and close our popup
	public void Close(){
		GetComponent<UIPanel>().Dismiss();
		GetComponent<UIPanel>().AddTempTransitionDelegate( DestroyAfterTransition );

		if (raceLogic && !raceLogic.isNetworkRace && isPauseMenu) {
			raceLogic.GetComponent<PauseGame>().Unpause(true);
		}

		if (closeDelegate != null) {
			closeDelegate();
		}

		if( CarnageConfig.MARKETING_BUILD_SCREENSHOT_MODE && oobUICamera.Instance ) {
			oobUICamera.Instance.camera.cullingMask = m_oldCullingMask;
		}
	}
	
	public void AcceptAndClose(){
        // If we are changing controls on mobile, broadcast a message to anyone interested about the change
        if (PlayerProfileData.mobile)
        {
            OOB.BroadcastAll("OnControlsChanged", null);
        }

		Close();
	}
	
	private void DestroyAfterTransition( UIPanelBase panel, EZTransition trans ){
		// delete ourself
		Destroy( gameObject );
		isShowing = false;
	}
	private void QuitButtonPressed() {
		if (PlayerProfileData.steam) {
			// close app
			Application.Quit();
		}
	}
	private void UnlockAllRaces() {
		if (ppd) {
			ppd.UnlockRacesDebug();
		}
	}
	private void ClearCrew() {
		if (ppd) {
			ppd.ClearCrewDebug();
		}
	}
	
	private void SetTitleIcon(string name){
		string textureName = "NUI_Icon_" + name;
		titleIcon.SetTexture(titleImages.GetTexture( textureName ));
	}
	
	void Update(){
		if (Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp( KeyCode.P ) || Input.GetButtonDown("Start")) {
			if (isShowing && !GetComponent<UIPanel>().IsTransitioning) {
				AcceptAndClose();
			}
		}

		UpdateApplyButton();
	}

	void LateUpdate(){
		oobUIPopup.OverrideBlockerColorNoFade(blocker);
	}

	private void UpdateApplyButton()
	{
		if (applyButton != null)
        {
			if (screenButtonsParent.gameObject.activeInHierarchy)
            {
				applyButton.gameObject.SetActive(true);
				if (quitButton != null) {
					quitButton.SetActive(false);
				}
				if (AnyGraphicSettingsChanged()) {
					if (applyButton.controlState == UIButton.CONTROL_STATE.DISABLED) {
						applyButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
					}
				} else {
					applyButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
				}
			} else
            {
				applyButton.gameObject.SetActive(false);
				if (quitButton != null) {
					quitButton.SetActive(true);
				}
			}
		}
	}
}
