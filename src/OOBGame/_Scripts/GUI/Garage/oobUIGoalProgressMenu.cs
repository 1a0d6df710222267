/*
 * Shows an in-race panel listing the goals tied to the current race, with live progress for each,
 * and pauses local races while it is open. Show looks up the profile, race and local racer
 * objects, brings the panel in and fills it. FillInGoalsInformation finds the race's RACE_V2
 * upgrade and walks the GOAL_DESTROYER upgrades that list it as prerequisite. For each such goal
 * it fills one slot of the parallel public arrays, using SetRaceGoalIcon and GenerateGoalText.
 * Close dismisses the panel and destroys it once the transition ends. The static shown flag stays
 * true from Show until that destruction.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

public class oobUIGoalProgressMenu : MonoBehaviour
{
  private RaceLogic raceLogic;
  private UIButton blocker;
  /// <summary>
  /// Parallel per-slot arrays: index i of each array belongs to the same goal row, so each must
  /// hold at least as many entries as the race has goals.
  /// </summary>
  public UIButton[] goalStars;
  public SpriteText[] goalText;
  public SpriteText[] goalValueText;
  public ButtonScalingHelper[] goalBackground;
  public UISpriteButton[] goalIcons;
  /// <summary>
  /// Static flag set by Show and cleared in OnDestroy, so other code can tell whether a goal menu
  /// instance is open.
  /// </summary>
  public static bool shown;
  private PlayerProfileData ppd;
  private RacerPlayer localRacerPlayer;

  private void Start()
  {
    OOB.SetCameraToAllChildren(this.gameObject, oobUICamera.Instance.camera);
    this.GetComponent<EZScreenPlacement>().PositionOnScreenRecursively();
    Transform child = this.transform.Find("blocker");
    if (!child)
      return;
    this.blocker = child.GetComponent<UIButton>();
    if (this.blocker == null)
      return;
    // The blocker button is scaled by the screen's pixel width and height, stretching it across
    // the view behind the panel.
    this.blocker.transform.localScale = new Vector3(UnityEngine.Screen.width, UnityEngine.Screen.height, 1f);
  }

  public void Show()
  {
    oobUIGoalProgressMenu.shown = true;
    // These lookups must run before FillInGoalsInformation, which dereferences ppd, raceLogic and
    // localRacerPlayer.
    GameObject profileObject = GameObject.Find("PlayerProfileData");
    if (profileObject)
      this.ppd = profileObject.GetComponent<PlayerProfileData>();
    GameObject raceObject = GameObject.Find("Race");
    if (raceObject)
      this.raceLogic = raceObject.GetComponent<RaceLogic>();
    GameObject racerObject = GameObject.Find("RacerPlayer");
    if (racerObject)
      this.localRacerPlayer = racerObject.GetComponent<RacerPlayer>();
    this.GetComponent<UIPanel>().BringIn();
    this.FillInGoalsInformation();
    // Pausing is skipped for network races and when no race object was found. Close applies the
    // same test, so pause and unpause stay paired.
    if (!this.raceLogic || this.raceLogic.isNetworkRace)
      return;
    this.raceLogic.GetComponent<PauseGame>().Pause();
  }

  public void Close()
  {
    this.GetComponent<UIPanel>().Dismiss();
    // Destruction waits until the dismiss transition ends, so the panel can animate out first.
    this.GetComponent<UIPanel>().AddTempTransitionDelegate(this.DestroyAfterTransition);
    if (!this.raceLogic || this.raceLogic.isNetworkRace)
      return;
    this.raceLogic.GetComponent<PauseGame>().Unpause(true);
  }

  private void DestroyAfterTransition(UIPanelBase panel, EZTransition trans)
  {
    Object.Destroy(this.gameObject);
  }

  private void OnDestroy()
  {
    oobUIGoalProgressMenu.shown = false;
  }

  private void FillInGoalsInformation()
  {
    // The race's own upgrade is found by the race scene name. Only the first RACE_V2 match counts,
    // and with none the panel keeps its default contents.
    List<Upgrade> upgradesByAssetName = this.ppd.GetUpgradesByAssetName(this.raceLogic.raceSceneName);
    Upgrade raceUpgrade = null;
    foreach (Upgrade upgrade in upgradesByAssetName)
    {
      if (upgrade.type == eUpgradeType.RACE_V2)
      {
        raceUpgrade = upgrade;
        break;
      }
    }
    int goalIndex = 0;
    if (raceUpgrade != null)
    {
      List<Upgrade> upgradesByType = this.ppd.GetUpgradesByType(eUpgradeType.GOAL_DESTROYER);
      if (upgradesByType != null)
      {
        foreach (Upgrade goal in upgradesByType)
        {
          // A goal belongs to this race when its prerequisite is the race upgrade. The slot index
          // advances for every such goal, so a goal the player has not unlocked leaves its slot
          // unfilled and the next goal takes the following slot.
          if (goal.prerequisiteId == raceUpgrade.id)
          {
            UnlockedUpgrade unlockedUpgrade = this.ppd.FindInUnlockedUpgrades(goal);
            if (unlockedUpgrade != null)
            {
              this.goalText[goalIndex].TextRaw = oobUIGoalTracker.LocalizeGoalDescription(goal);
              this.SetRaceGoalIcon(this.goalIcons[goalIndex], goal);
              bool completed = false;
              this.goalValueText[goalIndex].TextRaw = this.GenerateGoalText(goal, out completed);
              // A goal counts as done if it was already purchased or its live progress meets the
              // target. Done rows get a disabled star and one background colour; pending rows get
              // a normal star and another.
              if (unlockedUpgrade.isPurchased | completed)
              {
                this.goalStars[goalIndex].SetControlState(UIButton.CONTROL_STATE.DISABLED);
                Color color = new Color(0.46f, 0.64f, 0.12f, 1f);
                this.goalBackground[goalIndex].SetColor(color);
              }
              else
              {
                this.goalStars[goalIndex].SetControlState(UIButton.CONTROL_STATE.NORMAL);
                Color color = new Color(0.82f, 0.34f, 0.17f, 1f);
                this.goalBackground[goalIndex].SetColor(color);
              }
            }
            ++goalIndex;
          }
        }
      }
    }
  }

  private void SetRaceGoalIcon(UISpriteButton icon, Upgrade goal)
  {
    // Icons come from a RaceTextureArray on the IconTextureArray child, and the asset name's
    // prefix picks the texture suffix, e.g. flip=500 requests NUI_Goal_Flip_Points. Without the
    // child, the component or a matching texture, the icon is left as it is.
    Transform child = this.gameObject.transform.Find("IconTextureArray");
    if (child == null)
      return;
    RaceTextureArray component = child.GetComponent<RaceTextureArray>();
    string str = null;
    if (goal == null)
      return;
    string assetName = goal.assetName;
    if (Regex.IsMatch(assetName, "^place="))
      str = "Finish_Position";
    else if (Regex.IsMatch(assetName, "^lvl2="))
      str = "Weapon_Hits2";
    else if (Regex.IsMatch(assetName, "^lvl3="))
      str = "Weapon_Hits3";
    else if (Regex.IsMatch(assetName, "^time="))
      str = "Time";
    else if (Regex.IsMatch(assetName, "^flip="))
      str = "Flip_Points";
    else if (Regex.IsMatch(assetName, "^spin="))
      str = "Spin_Points";
    else if (Regex.IsMatch(assetName, "^roll="))
      str = "Roll_Points";
    else if (Regex.IsMatch(assetName, "^air="))
      str = "Trick_Points";
    else if (Regex.IsMatch(assetName, "^shortcuts="))
      str = "Warps_Taken";
    else if (Regex.IsMatch(assetName, "^hits="))
      str = "Weapon_Hits";
    else if (Regex.IsMatch(assetName, "^skill="))
      str = "Skill_Shot";
    else if (Regex.IsMatch(assetName, "^bridge="))
      str = "Roll_Off_Bridge";
    if (component == null)
      return;
    Texture2D texture = component.GetTexture("NUI_Goal_" + str);
    if (texture == null)
      return;
    icon.SetTexture(texture);
  }

  public string GenerateGoalText(Upgrade goal, out bool completed)
  {
    // Goal asset names have the form prefix=number, and Substring skips exactly the prefix length,
    // so each branch's offset must match its prefix. Example: flip=500 with 320.7 flip points
    // parses 500, truncates the points and returns 320/500 with completed false.
    string assetName = goal.assetName;
    if (Regex.IsMatch(assetName, "^place="))
    {
      // Place goals show the current race position against the target and never report completion
      // here.
      int required = Convert.ToInt32(assetName.Substring(6));
      completed = false;
      return this.localRacerPlayer.racePosition.ToString() + "/" + required;
    }
    if (Regex.IsMatch(assetName, "^time="))
    {
      // Time goals never report completion here. The time shown is the finish time once the player
      // has finished, otherwise the running race timer.
      completed = false;
      float timerElapsed = this.raceLogic.raceTimer;
      if (this.raceLogic.racerListData[this.raceLogic.playerIndex].finished)
        timerElapsed = this.raceLogic.racerListData[this.raceLogic.playerIndex].finishTime;
      return SinglePlayer.RaceTimeToString(timerElapsed, SinglePlayer.RaceTimeToStringPrecision.Hundredths, false);
    }
    if (Regex.IsMatch(assetName, "^flip="))
    {
      int required = Convert.ToInt32(assetName.Substring(5));
      if (this.localRacerPlayer.playerGameData.abilityPoints.raceFlipPoints >= required)
        completed = true;
      else
        completed = false;
      return ((int) this.localRacerPlayer.playerGameData.abilityPoints.raceFlipPoints).ToString() + "/" + required;
    }
    if (Regex.IsMatch(assetName, "^spin="))
    {
      int required = Convert.ToInt32(assetName.Substring(5));
      if (this.localRacerPlayer.playerGameData.abilityPoints.raceSpinPoints >= required)
        completed = true;
      else
        completed = false;
      return ((int) this.localRacerPlayer.playerGameData.abilityPoints.raceSpinPoints).ToString() + "/" + required;
    }
    if (Regex.IsMatch(assetName, "^roll="))
    {
      int required = Convert.ToInt32(assetName.Substring(5));
      if (this.localRacerPlayer.playerGameData.abilityPoints.raceRollPoints >= required)
        completed = true;
      else
        completed = false;
      return ((int) this.localRacerPlayer.playerGameData.abilityPoints.raceRollPoints).ToString() + "/" + required;
    }
    if (Regex.IsMatch(assetName, "^air="))
    {
      int required = Convert.ToInt32(assetName.Substring(4));
      // Air goals count every trick type together: air, flip, spin and roll points are summed and
      // then truncated, so 100.5 + 200.6 + 0 + 0 gives 301.
      int trickPoints = (int) ((double) this.localRacerPlayer.playerGameData.abilityPoints.raceAirPoints + (double) this.localRacerPlayer.playerGameData.abilityPoints.raceFlipPoints + (double) this.localRacerPlayer.playerGameData.abilityPoints.raceSpinPoints + (double) this.localRacerPlayer.playerGameData.abilityPoints.raceRollPoints);
      if (trickPoints >= required)
        completed = true;
      else
        completed = false;
      return trickPoints.ToString() + "/" + required;
    }
    if (Regex.IsMatch(assetName, "^shortcuts="))
    {
      int required = Convert.ToInt32(assetName.Substring(10));
      if (this.localRacerPlayer.numberOfShortcutPortalsUsed >= required)
        completed = true;
      else
        completed = false;
      return this.localRacerPlayer.numberOfShortcutPortalsUsed.ToString() + "/" + required;
    }
    if (Regex.IsMatch(assetName, "^hits="))
    {
      int required = Convert.ToInt32(assetName.Substring(5));
      if (this.localRacerPlayer.numberOfPowerupHits >= required)
        completed = true;
      else
        completed = false;
      return this.localRacerPlayer.numberOfPowerupHits.ToString() + "/" + required;
    }
    if (Regex.IsMatch(assetName, "^skill="))
    {
      int required = Convert.ToInt32(assetName.Substring(6));
      if (this.localRacerPlayer.numberOfSkillShotPortalsTaken >= required)
        completed = true;
      else
        completed = false;
      return this.localRacerPlayer.numberOfSkillShotPortalsTaken.ToString() + "/" + required;
    }
    if (Regex.IsMatch(assetName, "^bridge="))
    {
      int required = Convert.ToInt32(assetName.Substring(7));
      if (this.localRacerPlayer.playerGameData.abilityPoints.bridgeRollPoints >= required)
        completed = true;
      else
        completed = false;
      return ((int) this.localRacerPlayer.playerGameData.abilityPoints.bridgeRollPoints).ToString() + "/" + required;
    }
    if (Regex.IsMatch(assetName, "^lvl2="))
    {
      int required = Convert.ToInt32(assetName.Substring(5));
      if (this.localRacerPlayer.numberOfPowerupHitsLvl2 >= required)
        completed = true;
      else
        completed = false;
      return this.localRacerPlayer.numberOfPowerupHitsLvl2.ToString() + "/" + required;
    }
    // An asset name matching none of the prefixes yields the text Unknown Goal and completed
    // false.
    if (!Regex.IsMatch(assetName, "^lvl3="))
    {
      completed = false;
      return "Unknown Goal";
    }
    int requiredLvl3 = Convert.ToInt32(assetName.Substring(5));
    if (this.localRacerPlayer.numberOfPowerupHitsLvl3 >= requiredLvl3)
      completed = true;
    else
      completed = false;
    return this.localRacerPlayer.numberOfPowerupHitsLvl3.ToString() + "/" + requiredLvl3;
  }

  private void LateUpdate()
  {
    // Reapplies the blocker colour override every frame, late in the frame after the Update calls.
    oobUIPopup.OverrideBlockerColorNoFade(this.blocker);
  }
}
