/*
 * A single panel is created by Load from a prefab and kept in the static instance, with its
 * RaceLogic taken from the scene's Race object. PopulateResults fills the labels from a
 * RaceResults, applies the static double-coin and double-experience flags, and decides whether the
 * next-race button shows. ShowPanel and HideUI run the bring-in and dismiss transitions on the
 * panel and its top and bottom panels. Online races hide every navigation button, and rank and
 * streak are filled in later as answers arrive. Button clicks reach the private handlers by method
 * name, wired in Start.
 */
using UnityEngine;
using System;
using System.Collections;

// The race-over screen of a career, challenge or online race: place, time, points, the coins and XP earned
// (doubled when a bonus is on), and the buttons to the garage, a restart or the next race.
public class oobUIRaceOverPanel : UIPanel
{
    /// <summary>
    /// Set by Load and cleared in OnDestroy only while it still points at that panel; the static
    /// calls return quietly while it is null.
    /// </summary>
    public static oobUIRaceOverPanel instance;

    public static bool challengeRankUp = false;
    /// <summary>
    /// Static, so a bonus stays on for later races until it is turned off with SetDoubleCoin or
    /// SetDoubleExperience.
    /// </summary>
    private static bool doubleCoin = false;
    private static bool doubleExperience = false;

    public RaceLogic raceLogic;
    public UIButton homeButton;
    public UIButton nextRaceButton;
    public UIButton restartButton;
    public UIPanel topPanel;
    public UIPanel bottomPanel;
    public SpriteText positionLabel;
    public SpriteText timeLabel;
    public SpriteText airPointsLabel;
    public SpriteText coinsLabel;
    public SpriteText experienceLabel;
    public SpriteText rankLabel;
    public SpriteText challengeTimeLabel;
    public SpriteText streakLabel;

    public bool showing
    {
        get;
        protected set;
    }

    public int coinsEarnt
    {
        get;
        protected set;
    }

    public int experienceEarnt
    {
        get;
        protected set;
    }

    #region Public Methods

    /// <summary>
    /// Creates the panel once; later calls reuse it but still refresh raceLogic from the current
    /// Race object, and a missing prefab leaves instance null.
    /// </summary>
    public static void Load(Camera camera)
    {
        if (instance == null)
        {
            UnityEngine.Object _prefab = SystemAssets.Load("UI/UIRace/oobUIRaceOverPanel");
            if (_prefab == null)
            {
                return;
            }
            GameObject clone = Instantiate(_prefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
            clone.name = "oobUIRaceOverPanel";
            instance = clone.GetComponentInChildren<oobUIRaceOverPanel>();
            OOB.SetCameraToAllChildren(clone, camera);
        }
        GameObject race = GameObject.Find("Race");
        if (instance != null && race != null)
        {
            instance.raceLogic = race.GetComponent<RaceLogic>();
        }
    }

    public static void HideUI()
    {
        if (instance == null)
        {
            return;
        }
        instance.StartTransition("Dismiss Forward");
        if (instance.topPanel) instance.topPanel.StartTransition("Dismiss Forward");
        if (instance.bottomPanel) instance.bottomPanel.StartTransition("Dismiss Forward");
        instance.showing = false;
    }

    public static void HideAllNavigationButtons()
    {
        if (instance == null)
        {
            return;
        }
        if (instance.homeButton) instance.homeButton.Hide(true);
        if (instance.nextRaceButton) instance.nextRaceButton.Hide(true);
        if (instance.restartButton) instance.restartButton.Hide(true);
    }

    public static void SetDoubleCoin(bool enable)
    {
        doubleCoin = enable;
    }

    public static void SetDoubleExperience(bool enable)
    {
        doubleExperience = enable;
    }

    public void PopulateResults(RaceResults results)
    {
        // Example: 150 coins in the results with doubleCoin on shows 300, and coinsEarnt and
        // experienceEarnt keep these shown, doubled values.
        coinsEarnt = results.CalculateCoinsEarnt() * (doubleCoin ? 2 : 1);
        experienceEarnt = results.CalculateExperienceEarnt() * (doubleExperience ? 2 : 1);

        // A DNF result shows the localized DNF text in place of the position.
        SetText(positionLabel, results.IsDnf() ? Language.Get("DNF") : results.position.ToString());
        SetText(timeLabel, SinglePlayer.RaceTimeToString(results.time, SinglePlayer.RaceTimeToStringPrecision.Hundredths));
        SetText(airPointsLabel, results.airPoints.ToString());
        SetText(coinsLabel, coinsEarnt.ToString());
        SetText(experienceLabel, experienceEarnt.ToString());

        if (nextRaceButton)
        {
            // Shown only in a single-player race outside challenge mode that was won in first
            // place; second place, any challenge, or no single-player session hides it.
            bool hasNextRace = SinglePlayer.instance != null && !SinglePlayer.instance.challengeMode && results.position == 1;
            nextRaceButton.Hide(!hasNextRace);
        }

        //hide the racing HUD elements
        GameObject hudObj = GameObject.Find("oobUIHUD");
        oobUIHUD hud = hudObj ? hudObj.GetComponent<oobUIHUD>() : null;
        if (hud)
        {
            hud.HideRaceUI();
        }
    }

    public void ShowPanel()
    {
        // The object is activated first so the transition also runs on a panel that was inactive.
        gameObject.SetActive(true);
        StartTransition("Bring In Forward");
        if (topPanel) topPanel.StartTransition("Bring In Forward");
        if (bottomPanel) bottomPanel.StartTransition("Bring In Forward");
        showing = true;
    }

    public void ShowPanelForNetworkRace(ENDRACEMODE mode)
    {
        // Every navigation button is hidden. Only a DNF end overwrites the position label; any
        // other mode keeps what is already there.
        HideAllNavigationButtons();
        if (mode == ENDRACEMODE.DNF)
        {
            SetText(positionLabel, Language.Get("DNF"));
        }
        ShowPanel();
    }

    public void ShowNetworkedRank(RaceResults results)
    {
        SetText(rankLabel, results.position.ToString());
    }

    // the server answered the race results of an online race
    public void BringInRaceStreakForNetworking()
    {
        if (streakLabel)
        {
            streakLabel.Hide(false);
        }
    }

    // the challenge's best times came back from the leaderboard
    public void FillInYourChallengeTime(LeaderboardData.LeaderboardTimeList leaderboardTimeList, object data)
    {
        // A missing or empty list leaves the label unchanged; otherwise the first entry's score is
        // shown.
        if (leaderboardTimeList == null || leaderboardTimeList.times == null || leaderboardTimeList.times.Length == 0)
        {
            return;
        }
        SetText(challengeTimeLabel, SinglePlayer.RaceTimeToString(leaderboardTimeList.times[0].score, SinglePlayer.RaceTimeToStringPrecision.Hundredths));
        challengeRankUp = false;
    }

    #endregion

    #region Private Methods

    private void Start()
    {
        base.Start();

        // The buttons call their handlers by name string, so renaming a private handler breaks its
        // button without a compile error.
        if (homeButton)
        {
            homeButton.scriptWithMethodToInvoke = this;
            homeButton.methodToInvoke = "RaceOverGarageButtonClicked";
        }
        if (nextRaceButton)
        {
            nextRaceButton.scriptWithMethodToInvoke = this;
            nextRaceButton.methodToInvoke = "RaceOverNextRaceButtonClicked";
        }
        if (restartButton)
        {
            restartButton.scriptWithMethodToInvoke = this;
            restartButton.methodToInvoke = "RaceOverRestartButtonClicked";
        }
    }

    private void OnDestroy()
    {
        // A newer panel may already hold instance, so only the current one clears it.
        if (instance == this)
        {
            instance = null;
        }
    }

    private static void SetText(SpriteText label, string text)
    {
        // Null labels are skipped, so a prefab that lacks some label still fills the rest.
        if (label)
        {
            label.Text = text;
        }
    }

    private void RaceOverRestartButtonClicked()
    {
        HideUI();
        // Needs raceLogic, which Load fills only when a Race object exists; marks the race as
        // restarted and moves it into its cleanup state.
        raceLogic.isRestartedRace = true;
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
        // Falls back to the garage when there is no single-player session or StartNextRace returns
        // false.
        if (SinglePlayer.instance == null || !SinglePlayer.instance.StartNextRace())
        {
            LevelLoader.BackToGarage();
        }
    }

    #endregion
}
