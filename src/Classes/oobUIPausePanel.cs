/*
 * Shows a pause panel with seven rows, listing either rented upgrades with their races left or the
 * current race's stats. Load instantiates the prefab once into the static instance and refreshes
 * the static raceLogic. Awake caches child text objects into index-aligned arrays. ShowPanel
 * switches to the stats page and fills it, and HidePanel resets to page 0 and dismisses the panel.
 */
using System;
using UnityEngine;

public class oobUIPausePanel : UIPanel
{
    public static oobUIPausePanel instance;
    
    /// <summary>
    /// Guards CacheComponents so the child lookups run only once.
    /// </summary>
    bool cachedComponents;

    /// <summary>
    /// Row panels, labels and values share indices 0 to 6, one per child row, so index n in each
    /// array belongs to the same row.
    /// </summary>
    private UIPanel[] lines;
    private SpriteText menuTitle;
    private SpriteText[] statLabels;
    private SpriteText[] statStatus;
    public static RaceLogic raceLogic;
    
    private PlayerProfileData ppd;

    private Texture2D defaultFacebookProfileImage;

    private int page = 0;  //0,1 upgrades, 2 race stats

    /// <summary>
    /// Creates the panel only when no instance exists, but finds RaceLogic again on every call so
    /// the static reference follows the current Race object.
    /// </summary>
    public static void Load(Camera camera)
    {
        if (instance == null)
        {
            UnityEngine.Object pb = SystemAssets.Load("UI/UIRace/oobUIPausePanel");
            GameObject go = UnityEngine.Object.Instantiate(pb, new Vector3(0f, 0f, 0f), Quaternion.identity) as GameObject;
            go.name = "oobUIPausePanel";
            instance = go.GetComponent<oobUIPausePanel>();
        }

        raceLogic = GameObject.Find("Race").GetComponent<RaceLogic>();
    }

    public void HidePanel()
    {
        page = 0;
        Dismiss();
    }
    
    protected void Awake()
    {
        CacheComponents();
    }
    
    public override void Start()
    {
        // Captured before base.Start runs; HidePanel is called only when the panel had not already
        // started.
        bool wasAlreadyStarted = m_started;
        
        base.Start();

        // Start also resets the page and finds RaceLogic again from the Race object.
        page = 0;

		raceLogic = GameObject.Find ("Race").GetComponent<RaceLogic>();
        
        if (!wasAlreadyStarted)
            HidePanel ();
    }
    
    protected void CacheComponents()
    {
        if (cachedComponents)
            return;
        
		GameObject ppd_go = GameObject.Find("PlayerProfileData");
		if (ppd_go)
		{
			ppd = ppd_go.GetComponent<PlayerProfileData>();
		}

        menuTitle = transform.FindChild("Label_Paused").GetComponent<SpriteText>();

        lines = new UIPanel[7];

        lines[0] = transform.FindChild("Race_Time").GetComponent<UIPanel>();
        lines[1] = transform.FindChild("Race_AirPoints").GetComponent<UIPanel>();
        lines[2] = transform.FindChild("Race_FlipPoints").GetComponent<UIPanel>();
        lines[3] = transform.FindChild("Race_SpinPoints").GetComponent<UIPanel>();
        lines[4] = transform.FindChild("Race_RollPoints").GetComponent<UIPanel>();
        lines[5] = transform.FindChild("Race_PowerUpHits").GetComponent<UIPanel>();
        lines[6] = transform.FindChild("Race_PortalsTaken").GetComponent<UIPanel>();

        statLabels = new SpriteText[7];
        statLabels[0] = transform.FindChild("Race_Time/PlayerName").GetComponent<SpriteText>();
        statLabels[1] = transform.FindChild("Race_AirPoints/PlayerName").GetComponent<SpriteText>();
        statLabels[2] = transform.FindChild("Race_FlipPoints/PlayerName").GetComponent<SpriteText>();
        statLabels[3] = transform.FindChild("Race_SpinPoints/PlayerName").GetComponent<SpriteText>();
        statLabels[4] = transform.FindChild("Race_RollPoints/PlayerName").GetComponent<SpriteText>();
        statLabels[5] = transform.FindChild("Race_PowerUpHits/PlayerName").GetComponent<SpriteText>();
        statLabels[6] = transform.FindChild("Race_PortalsTaken/PlayerName").GetComponent<SpriteText>();

        statStatus = new SpriteText[7];
        statStatus[0] = transform.FindChild("Race_Time/Label_Status").GetComponent<SpriteText>();
        statStatus[1] = transform.FindChild("Race_AirPoints/Label_Status").GetComponent<SpriteText>();
        statStatus[2] = transform.FindChild("Race_FlipPoints/Label_Status").GetComponent<SpriteText>();
        statStatus[3] = transform.FindChild("Race_SpinPoints/Label_Status").GetComponent<SpriteText>();
        statStatus[4] = transform.FindChild("Race_RollPoints/Label_Status").GetComponent<SpriteText>();
        statStatus[5] = transform.FindChild("Race_PowerUpHits/Label_Status").GetComponent<SpriteText>();
        statStatus[6] = transform.FindChild("Race_PortalsTaken/Label_Status").GetComponent<SpriteText>();
        cachedComponents = true;        
    }

    public void Update()
    {
        if (!ppd)
        {
            return;
        }
    }

    /// <summary>
    /// Writes the upgrade's name and remaining races into row labelIdx. A count of -1 shows as
    /// "--", while a count of 4 shows as "4". Nothing is written when there is no profile.
    /// </summary>
    public void FillRacesLeftLabel(int uID, int labelIdx)
    {
        if (ppd != null)
        {
            int racesLeft = ppd.GetRacesTilExpiration(uID);

            statLabels[labelIdx].Text = ppd.GetUpgrade(uID).name;
            statStatus[labelIdx].Text = racesLeft == -1 ? "--" : racesLeft.ToString();
        }
    }
    
    public void PopulatePanel(int currentPage = 0)
    {
        // Every row plays its bring-in transition on each refresh, whatever the page.
        lines[0].StartTransition("Bring In Forward");
        lines[1].StartTransition("Bring In Forward");
        lines[2].StartTransition("Bring In Forward");
        lines[3].StartTransition("Bring In Forward");
        lines[4].StartTransition("Bring In Forward");
        lines[5].StartTransition("Bring In Forward");
        lines[6].StartTransition("Bring In Forward");

        if (page == 0)
        {
            // The localized title has {1} replaced by the page number counted from 1 and {2}
            // replaced by 2, so page 0 fills in 1 and 2.
            menuTitle.TextRaw = Language.Get("pause_menu_rentals_page_number", null).Replace("{1}", (page + 1).ToString()).Replace("{2}", 2.ToString());
            // Each row is filled from one fixed upgrade id, passed in display order.
            FillRacesLeftLabel(304, 0);
            FillRacesLeftLabel(303, 1);
            FillRacesLeftLabel(302, 2);
            FillRacesLeftLabel(301, 3);
            FillRacesLeftLabel(300, 4);
            FillRacesLeftLabel(305, 5);
            FillRacesLeftLabel(124, 6);
        }
        else if (page == 1)
        {
            menuTitle.TextRaw = Language.Get("pause_menu_rentals_page_number", null).Replace("{1}", (page + 1).ToString()).Replace("{2}", 2.ToString());
            FillRacesLeftLabel(122, 0);
            FillRacesLeftLabel(123, 1);
            FillRacesLeftLabel(120, 2);
            FillRacesLeftLabel(121, 3);
            FillRacesLeftLabel(117, 4);
            FillRacesLeftLabel(118, 5);
            FillRacesLeftLabel(119, 6);
        }
        else if (page == 2)
        {
            menuTitle.Text = "RACE STATS";
            statLabels[0].Text = "RACE TIME";
            statStatus[0].TextRaw = SinglePlayer.RaceTimeToString(raceLogic.raceTimer, SinglePlayer.RaceTimeToStringPrecision.Hundredths, false);
            
            RacerPlayer racerPlayer = RacerManager.GetInstance().racerPlayer as RacerPlayer;

            // The AIR POINTS row shows a total. Flip, spin and roll are added before the air
            // points themselves, so flip 10, spin 5, roll 3 and air 2 show 20 in that row, while
            // the separate rows show 10, 5 and 3.
            int airPoints = 0;
            int tempAirPoints = 0;

            tempAirPoints = (int)racerPlayer.playerGameData.abilityPoints.raceFlipPoints;
            airPoints += tempAirPoints;
            statLabels[2].Text = "FLIP POINTS";
            statStatus[2].Text = tempAirPoints.ToString();

            tempAirPoints = (int)racerPlayer.playerGameData.abilityPoints.raceSpinPoints;
            airPoints += tempAirPoints;
            statLabels[3].Text = "SPIN POINTS";
            statStatus[3].Text = tempAirPoints.ToString();

            tempAirPoints = (int)racerPlayer.playerGameData.abilityPoints.raceRollPoints;
            airPoints += tempAirPoints;
            statLabels[4].Text = "ROLL POINTS";
            statStatus[4].Text = tempAirPoints.ToString();

            airPoints += (int)racerPlayer.playerGameData.abilityPoints.raceAirPoints;
            statLabels[1].Text = "AIR POINTS";
            statStatus[1].Text = airPoints.ToString();

            statLabels[5].Text = "WEAPON HITS";
            statStatus[5].Text = racerPlayer.numberOfPowerupHits.ToString();

            // Warps count both shortcut portals used and portal powerups taken.
            int portalsTaken = racerPlayer.numberOfShortcutPortalsUsed + racerPlayer.numberOfPortalPowerupsTaken;
            statLabels[6].Text = "WARPS TAKEN";
            statStatus[6].Text = portalsTaken.ToString();
        }
    }

    /// <summary>
    /// Sets page 2 before populating, so ShowPanel always shows the race stats page.
    /// </summary>
    public void ShowPanel()
    {
        page = 2;
        StartTransition("Bring In Forward");
        PopulatePanel(0);
    }
    
    /// <summary>
    /// Logs a message, then shows the stats page through ShowPanel.
    /// </summary>
    private void show()
    {
		print ("showing pre race panel");
        ShowPanel();
    }
	
	private void SetTextColor(int index, int r, int g, int b)
	{
	}
}
