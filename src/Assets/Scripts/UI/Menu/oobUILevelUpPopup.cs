/*
 * Fills the level-up popup with a title, the level name, the experience still needed for the next
 * level and a bonus amount, and adds its own Continue button when tickets are not required.
 */
using UnityEngine;

public class oobUILevelUpPopup : oobUIPopup
{
	private SpriteText levelName = null;

	public static bool levelUpTest = false; // for testing level up
	
	public new void Awake()
	{
		base.Awake();
	}

	// Use this for initialization
	void Start()
	{	
	}

	protected override void ButtonOneClicked()
	{
		base.ButtonOneClicked();
	}
	
	public void DoBoxClosing()
	{
		CloseBox();
	}
	
	public void DoTheSetup(PlayerProfileData playerProfileData)
	{
		SetTitleFromKey("LEVEL UP!");

		// A single Continue button that closes the box is set up only when tickets are not
		// required.
		if ( !PlayerProfileData.requireTickets )
		{
			SetupComponents(BUTTON_CONFIG.ONE_BUTTON, true);
			SetButton1Action(DoBoxClosing);
			SetButton1LabelFromKey("Continue");
		}

		int level = playerProfileData.CurrentPlayer.GetXpLevel();
		
		levelName = GameObject.Find("oobUILevelUpPopup/Group_Level_Title/Label_LevelTitle").GetComponent<SpriteText>();
		// The shown level is one more than the zero-based index, so index 0 reads "Level 1".
		levelName.TextRaw = Language.Get("Level") + " "  + ( 1 + level ).ToString() + ": " + Language.Get(playerProfileData.experienceLevels[level].name);
		
		float pointsNeeded = 0;

		if (playerProfileData.experienceLevels != null)
		{		
			float lastLevel = 0;

			if (level > 0)
			{
				lastLevel = playerProfileData.experienceLevels[level-1].experience;
			}

			pointsNeeded = playerProfileData.experienceLevels[level].experience;
		
			float currentPoints = playerProfileData.GetCurrentExperience();

			// The result is this level's threshold minus the previous level's threshold minus
			// current experience; for example, thresholds 1000 and 2500 at level 1 with 300 points
			// give 2500 - 1000 - 300 = 1200.
			pointsNeeded -= lastLevel;
			pointsNeeded -= currentPoints;

			SpriteText ptsNeed = GameObject.Find("Popups/oobUILevelUpPopup/Group_NextLevel/Label_NextPointsNeeded").GetComponent<SpriteText>();
			ptsNeed.TextRaw = pointsNeeded.ToString();
		}
		
		// The bonus grows by 700 per level, so level 0 gives 7000 and level 3 gives 7000 + 2100 =
		// 9100.
		int bonus = 7000 + 700 * level;
		SpriteText bonusText = GameObject.Find("Popups/oobUILevelUpPopup/Group_Bonus/Label_BonusAmount").GetComponent<SpriteText>();
		bonusText.TextRaw = bonus.ToString();
	}
}
