/*
 * Load creates the single panel from its prefab once, but looks up the scene's RaceLogic on every
 * call. ShowPanel fills the labels from the stored challenge and hides the race HUD; HideUI
 * dismisses the panel and brings the HUD back. The static skip flag is cleared by ShowPanel and
 * set by the skip button.
 */
using UnityEngine;

// The panel shown before a challenge race: which race, whose challenge it is and how long it runs.
// The challenge select screen sets the challenge (SetChallengeRaceInfo) before the race loads.
public class oobUIPreraceChallengePanel : UIPanel
{
	public static oobUIPreraceChallengePanel instance = null;
	public static RaceLogic raceLogic = null;
	public static bool skip = false;

	private static oobUIChallengeRaceInfo challengeRaceInfo = null;

	public SpriteText raceNameLabel;
	public SpriteText ownerLabel;
	public SpriteText expiresLabel;
	public UIButton skipButton;

	public static void Load( Camera camera )
	{
		if(instance == null)
		{
			UnityEngine.Object prefab = SystemAssets.Load("UI/UIRace/oobUIPreraceChallengePanel");
			if (prefab == null)
			{
				return;
			}
			GameObject go = Instantiate(prefab, new Vector3(0,0,0), Quaternion.identity) as GameObject;
			go.name = "oobUIPreraceChallengePanel";
			instance = go.GetComponent<oobUIPreraceChallengePanel>();
		}

		// Runs even when the panel already exists, but not when the prefab failed to load. It
		// needs an object named Race in the scene, or GetComponent is called on null and throws.
		raceLogic = (GameObject.Find("Race")).GetComponent<RaceLogic>();
	}

	public static void SetChallengeRaceInfo(oobUIChallengeRaceInfo raceInfo)
	{
		challengeRaceInfo = raceInfo;
	}

	void Start()
	{
		// ShowPanel calls Start directly, so the skip button is wired before the panel shows, even
		// if Unity has not started it yet.
		if (m_started)
			return;
		base.Start();

		if (skipButton)
		{
			skipButton.scriptWithMethodToInvoke = this;
			// The button calls SkipButtonClicked by name, so that method must keep this name.
			skipButton.methodToInvoke = "SkipButtonClicked";
		}
	}

	public void ShowPanel(bool isFirstChallengeRace)
	{
		Start();
		skip = false;

		// Without SetChallengeRaceInfo, the labels keep whatever text they had.
		if (challengeRaceInfo != null)
		{
			if (raceNameLabel) raceNameLabel.Text = challengeRaceInfo.GetRaceAssetName();
			if (ownerLabel) ownerLabel.Text = challengeRaceInfo.ownerName;
			if (expiresLabel) expiresLabel.Text = challengeRaceInfo.expiresIn.ToString();
		}

		StartTransition("Bring In Forward");

		oobUIHUD hud = (GameObject.Find ("oobUIHUD")).GetComponent<oobUIHUD>();
		if(hud)
		{
			hud.HideRaceUI();
		}
	}

	public void HideUI()
	{
		StartTransition("Dismiss Forward");

		oobUIHUD hud = (GameObject.Find ("oobUIHUD")).GetComponent<oobUIHUD>();
		if(hud)
		{
			hud.ShowRaceUI();
		}
	}

	private void SkipButtonClicked()
	{
		skip = true;
	}
}
