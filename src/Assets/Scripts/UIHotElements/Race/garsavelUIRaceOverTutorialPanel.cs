/*
 * Runs the end-of-race results panel for tutorial races through one shared static instance. Load
 * creates the prefab once and caches the component, and it must run before HideUI or ShowPanel,
 * because both reach the panel only through that instance. PopulateResults fills the localised
 * texts from the race scene name. ShowPanel then starts a coroutine that shows a finish banner
 * before sliding in this panel and its top and bottom panels. Start wires the home, next race and
 * restart buttons to private handlers by method name, and each of those handlers hides the panel
 * before it changes race state or leaves the scene.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class oobUIRaceOverTutorialPanel : UIPanel
{
    public static oobUIRaceOverTutorialPanel instance;

    protected GameObject optionsButton;
    public RaceLogic raceLogic;
    //goal summary
    public UIButton homeButton;
    public UIButton nextRaceButton;
    public UIButton restartButton;
    public UIPanel topPanel;
    public UIPanel bottomPanel;
    public UIPanel finishPanel;
    public SpriteText coinsLabel;
    public SpriteText textTitle;
    public SpriteText textUpper;
    public SpriteText textLower;
    public GameObject facebookButton;
    public GameObject steamButton;

    /// <summary>
    /// Set to true by SetGoalSummary when SinglePlayer finds an unlocked tutorial after the current
    /// race id; nothing in this class sets it back to false.
    /// </summary>
    private bool showNextRaceButton = false;

    /// <summary>
    /// True from ShowPanel until HideUI; other classes can read it, but only this class and its
    /// subclasses can set it.
    /// </summary>
    public bool showing
    {
        get;
        protected set;
    }

    #region Public Methods

    public static void Load(Camera camera)
    {
        if (instance == null)
        {
            // Only the first call loads and clones the prefab; later calls reuse the cached
            // instance.
            UnityEngine.Object _prefab = SystemAssets.Load("UI/UIRace/garsavelUIRaceOverTutorialPanelNew");
            GameObject clone = Instantiate(_prefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
            // The clone is renamed so the fixed path used in StartPanelFlow to find the currency
            // panel matches it.
            clone.name = "garsavelUIRaceOverTutorialPanelNew";
            // The panel component sits on the RewardsPanel child, not on the clone's root.
            instance = clone.transform.FindChild("RewardsPanel").GetComponent<oobUIRaceOverTutorialPanel>();
        }
        // Refetched on every call, even when the instance already exists, so the panel always
        // points at the current "Race" object.
        instance.raceLogic = GameObject.Find("Race").GetComponent<RaceLogic>();
    }

    public static void HideUI()
    {
        // Dismisses this panel and its top and bottom panels; finishPanel is left alone because
        // StartPanelFlow has already dismissed it.
        instance.StartTransition("Dismiss Forward");
        instance.topPanel.StartTransition("Dismiss Forward");
        instance.bottomPanel.StartTransition("Dismiss Forward");
        instance.showing = false;
    }

    #endregion

    #region Private Methods

    // Initialization
    private void Awake()
    {
        // On Steam only the Steam button is active; otherwise only the Facebook button is, and a
        // missing button reference is skipped.
        if (facebookButton != null)
        {
            facebookButton.SetActive(!PlayerProfileData.steam);
        }

        if (steamButton != null)
        {
            steamButton.SetActive(PlayerProfileData.steam);
        }
    }

    private void Start()
    {
		base.Start();

        // The buttons call these handlers by name, so renaming a handler breaks its button without
        // a compile error.
        homeButton.scriptWithMethodToInvoke = this;
        homeButton.methodToInvoke = "RaceOverGarageButtonClicked";

        nextRaceButton.scriptWithMethodToInvoke = this;
        nextRaceButton.methodToInvoke = "RaceOverNextRaceButtonClicked";

        restartButton.scriptWithMethodToInvoke = this;
        restartButton.methodToInvoke = "RaceOverRestartButtonClicked";
    }

    private void RaceOverContinueButtonClicked()
    {
        topPanel.StartTransition("Bring In Forward");
        bottomPanel.StartTransition("Bring In Forward");
    }

    private void RaceOverUpgradesClicked()
    {
        // The flag is set before the garage is loaded, so it is already in place when the garage
        // opens.
        oobUIGarage.startInUpgradeScreen = true;
        RaceOverGarageButtonClicked();
    }

    private void RaceOverRestartButtonClicked()
    {
        HideUI();
        // Switching to RACECLEANUP hands the restart to RaceLogic once the panel has started
        // dismissing.
        raceLogic.currentState = RACESTATE.RACECLEANUP;
    }

    private void RaceOverGarageButtonClicked()
    {
        HideUI();
        LoadingSpinner.ShowIfLoaded();
        LevelLoader.BackToGarage();
    }

    private void RaceOverNextRaceButtonClicked()
    {
        HideUI();
        // With no SinglePlayer instance, StartNextTutorialRace is never called; that case, and a
        // false return from it, both go back to the garage.
        if (SinglePlayer.instance == null || !SinglePlayer.instance.StartNextTutorialRace())
        {
            LevelLoader.BackToGarage();
        }
    }

    public void PopulateResults(RaceResults results)
    {
        SetGoalSummary(results);

        // Keys are built from the scene name, e.g. scene "_Tutorial_race_1" gives
        // "dlg_congrats_title__Tutorial_race_1".
        textTitle.Text = "dlg_congrats_title_" + raceLogic.raceSceneName;
        textUpper.Text = "dlg_congrats_upper_" + raceLogic.raceSceneName;
        // Only that first tutorial scene gets a Steam-specific lower text, formed by appending
        // "_steam" to the usual key.
        if (PlayerProfileData.steam && raceLogic.raceSceneName.Equals("_Tutorial_race_1"))
        {
            textLower.Text = "dlg_congrats_lower_" + raceLogic.raceSceneName + "_steam";
        }
        else
        {
            textLower.Text = "dlg_congrats_lower_" + raceLogic.raceSceneName;
        }

        //hide the racing HUD elements
        oobUIHUD hud = GameObject.Find("oobUIHUD").GetComponent<oobUIHUD>();
        if (hud)
        {
            hud.HideRaceUI();
        }
    }

    public void ShowPanel()
    {    
		// The object is activated first because Unity cannot start a coroutine on an inactive
		// GameObject.
		instance.gameObject.SetActive(true);
        StartCoroutine(StartPanelFlow());
        // Marked as showing at once, even though the panels only arrive about 2.7 seconds later,
        // after the banner waits.
        showing = true;
    }

    IEnumerator StartPanelFlow()
    {
        UIButton fSprite = finishPanel.GetComponent<UIButton>();

        // In Turkish the finish button's text is hidden; in every other language its sprite
        // renderer is turned off instead, so only one of the two ever shows.
        if (Language.CurrentLanguage() == LanguageCode.TURKISH)
        {
            fSprite.spriteText.Hide(true);
        }
        else
        {
            fSprite.renderer.enabled = false;
        }

        finishPanel.StartTransition("Bring In Forward");
        // The banner stays for 2.5 s and then gets 0.2 s to leave before the result panels come
        // in.
        yield return new WaitForSeconds(2.5f);
        finishPanel.StartTransition("Dismiss Forward");
        yield return new WaitForSeconds(.2f);
        this.StartTransition("Bring In Forward");
        topPanel.StartTransition("Bring In Forward");
        bottomPanel.StartTransition("Bring In Forward");
        // Found by a path under the clone name set in Load, so renaming the clone or moving the
        // ticker breaks this lookup.
        oobUICurrency currency = GameObject.Find("garsavelUIRaceOverTutorialPanelNew/BringIn_Top/NewsTicker/CurrencyPanel").GetComponent<oobUICurrency>();

        if (currency != null)
        {
            currency.UpdateCurrencyValues();
        }
    }

    /// <summary>
    /// Summarizes goal results from goal system
    /// </summary>
    /// <param name="results">RaceResults</param>
    private void SetGoalSummary(RaceResults results)
    {
        if (SinglePlayer.instance && SinglePlayer.instance.FindUnlockedNextTutorial(SinglePlayer.currentRaceId) != null)
        {
            showNextRaceButton = true;
        }
    }

    private void show()
    {
        print("showing race over tutorial panel");
        ShowPanel();
    }

    private void SettingsButtonClicked()
    {
        oobUISettingsMenu.GetInstance().OpenSettingsMenu(null);
    }

    private void OpenFriendsList()
    {
        PlayerListTabbed.Instance.ShowUI();
    }

    private void BuyMoolahButtonClicked()
    {
        garsavelUIPurchaseMoolah.GetInstance().Show();
    }

    public void SetReward(int moolah) {
        // Writes the amount exactly as given, e.g. 250 shows "250".
        coinsLabel.TextRaw = moolah.ToString();
    }

    private void FacebookLoginPressed()
    {
        // Follows the chain from the PlayerProfileData object to its component and then to the
        // Facebook manager on the same object, stopping silently at the first link that is
        // missing.
        GameObject playerProfileDataObj = GameObject.Find("PlayerProfileData");

        if (playerProfileDataObj)
        {
            PlayerProfileData playerProfileData = playerProfileDataObj.GetComponent<PlayerProfileData>();

            if (playerProfileData != null)
            {
                OobFacebookManager facebookManager = playerProfileData.GetComponent<OobFacebookManager>();

                if (facebookManager != null)
                {
                    facebookManager.FacebookLoginPressed();
                }
            }
        }
    }

    private void SteamButtonPressed()
    {
        SteamLobby.ShowSteamOverlay();
    }

    #endregion
}
