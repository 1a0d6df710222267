/*
 * Controls the shared title bar. Each public menu method passes a title string to SetUpTitleBar,
 * which sets the bar's text, shows or hides the bar, and then hides every listed button, so no
 * menu method here leaves any of those buttons visible. Awake must run first, since it caches the
 * bar's UIButton that SetUpTitleBar uses; it also hides the trophy cup and shifts the title text.
 */
using UnityEngine;

public class oobUITitleBar : MonoBehaviour 
{
	/// <summary>
	/// The UIButton on this same GameObject; its text is the title shown.
	/// </summary>
	private UIButton barButton = null;
	
	public UIButton trophyCup;
	public UIButton garageButton;
	public UIButton customizeButton;
	public UIButton weaponButton;
	public UIButton upgradeButton;
	public UIButton tutorialButton;
	public UIButton singlePlayerButton;
	public UIButton friendsMatchButton;
	
	// upgrade buttons
	public UIButton vehicleUpgradeSpeedButton;
	public UIButton vehicleUpgradeAcclButton; 
	public UIButton vehicleUpgradePsButton; 
	public UIButton vehicleUpgradeSpecialButton;

	// customize buttons
	public UIButton customizeFinishesButton;
	public UIButton customizeStripeButton; 
	public UIButton customizeDecalButton; 

	// weapon buttons
	public UIButton weaponUpgradeTimeBombButton;
	public UIButton weaponUpgradeFlametracksButton; 
	public UIButton weaponUpgradeRocketButton; 
	public UIButton weaponUpgradeWarpgunButton;
	public UIButton weaponUpgradeRailgunButton;

	private bool upgradeButtonShown = false;
		
	void Awake() 
	{
		barButton = GetComponent<UIButton>();
		
		// make the trophy button hidden by default
		trophyCup.Hide(true);
		
		// shift the text left to center it
		Vector3 pos = barButton.spriteText.GetComponent<EZScreenPlacement>().screenPos;
		// Moves the title's screen position 100 units left, then PositionOnScreen applies the new
		// position at once.
		pos.x -= 100;
		barButton.spriteText.GetComponent<EZScreenPlacement>().screenPos = pos;
		barButton.spriteText.GetComponent<EZScreenPlacement>().PositionOnScreen();
		
	}
	
	void Start() 
	{
	}
	
	private void SetUpTitleBar(string title, bool hideBar) 
	{
		// When hideBar is true the bar is hidden, but the title is still set, as Dismiss does with
		// an empty string.
		barButton.Hide(hideBar);
		barButton.Text = title;
		
		// Runs on every menu change, so any button shown earlier is hidden again whenever a new
		// title is set.
		HideAllButtons();
	}
	
	private void HideAllButtons() 
	{
		// Every field here is dereferenced, so each one must be assigned or this throws.
		trophyCup.Hide(true);
		garageButton.Hide(true);
		weaponButton.Hide(true);
		customizeButton.Hide(true);
		upgradeButton.Hide(true);
		tutorialButton.Hide(true);
		singlePlayerButton.Hide(true);
		friendsMatchButton.Hide(true);
		
		// upgrade buttons
		vehicleUpgradeSpeedButton.Hide(true);
		vehicleUpgradeAcclButton.Hide(true);
		vehicleUpgradePsButton.Hide(true);
		vehicleUpgradeSpecialButton.Hide(true);
	
		// customize buttons
		customizeFinishesButton.Hide(true);
		customizeStripeButton.Hide(true);
		customizeDecalButton.Hide(true);
		
		// weapon buttons
		weaponUpgradeTimeBombButton.Hide(true);
		weaponUpgradeFlametracksButton.Hide(true);
		weaponUpgradeRocketButton.Hide(true);
		weaponUpgradeWarpgunButton.Hide(true);
		weaponUpgradeRailgunButton.Hide(true);
	}
	
	/// <summary>
	/// Some titles are plain phrases and others are underscore-joined identifiers such as
	/// FirstTime_Title_Multiplayer. SetUpTitleBar passes each to the bar unchanged.
	/// </summary>
	public void MainMenu() 
	{ 
		SetUpTitleBar("Garage", false);
	}
	
	public void Dismiss() 
	{ 
		SetUpTitleBar(string.Empty, true);
	}
	
	public void TutorialRaceSelectMenu() 
	{ 
		SetUpTitleBar("Choose Tutorial", false);
	}
	
	public void OnlineMatchSelectMenu() 
	{ 
		SetUpTitleBar("FirstTime_Title_Multiplayer", false);
	}
	
	public void ChallengeRaceSelectMenu() 
	{ 
		SetUpTitleBar("Choose Challenge", false);
	}
	
	public void RaceModeSelectMenu() 
	{ 
		SetUpTitleBar("Choose Race Mode", false);
	}
	
	public void OfflineRaceSelectMenu() 
	{ 
		SetUpTitleBar("single_player_race", false);
	}
	
	public void ChallengeRaceListSelectMenu() 
	{ 
		SetUpTitleBar("Post Challenge Race", false);
	}
	
	public void VehicleCustomizeMenu() 
	{ 
		SetUpTitleBar("Customize Vehicle", false);
	}
	
	public void VehiclePurchaseMenu() 
	{ 
		SetUpTitleBar("Vehicle Mods", false);
	}
	
	public void WeaponPurchaseMenu() 
	{ 
		SetUpTitleBar("Weapon Upgrades", false);
	}
	
	public void PlayerUpgradeMenu() 
	{ 
		SetUpTitleBar("Purchase Extras", false);
	}
	
	public void LeaderboardSelectMenu() 
	{ 
		SetUpTitleBar("Leaderboards", false);
	}
	
	
	public void VehicleUpgradeAccel() 
	{ 
		SetUpTitleBar("veh_upgrade_accel_title", false);
	}
	
	public void VehicleUpgradeSpeed() 
	{ 
		SetUpTitleBar("veh_upgrade_speed_title", false);
	}
	
	public void VehicleUpgradePs() 
	{ 
		SetUpTitleBar("veh_upgrade_ps_title", false);
	}
	
	public void VehicleUpgradeSpeical() 
	{ 
		SetUpTitleBar("veh_upgrade_speical_title", false);
	}
	
	/// <summary>
	/// CustomizeFinishes, CustomizeStripes and CustomizeDecals pass the same strings as
	/// VehicleUpgradeSpeed, VehicleUpgradePs and VehicleUpgradeSpeical, so each of those pairs
	/// shows an identical title.
	/// </summary>
	public void CustomizeFinishes() 
	{ 
		SetUpTitleBar("veh_upgrade_speed_title", false);
	}
	
	public void CustomizeStripes() 
	{ 
		SetUpTitleBar("veh_upgrade_ps_title", false);
	}
	
	public void CustomizeDecals() 
	{ 
		SetUpTitleBar("veh_upgrade_speical_title", false);
	}
	
	public void WeaponTimeBomb() 
	{ 
		SetUpTitleBar("weapon_upgrade_timebomb_title", false);
	}
	
	public void WeaponFlametracks() 
	{ 
		SetUpTitleBar("weapon_upgrade_flametracks_title", false);
	}
	
	public void WeaponRocket() 
	{ 
		SetUpTitleBar("weapon_upgrade_rocket_title", false);
	}
	
	public void WeaponWarpgun() 
	{ 
		SetUpTitleBar("weapon_upgrade_warpgun_title", false);
	}
	
	public void WeaponRailgun() 
	{ 
		SetUpTitleBar("weapon_upgrade_railgun_title", false);
	}
}
