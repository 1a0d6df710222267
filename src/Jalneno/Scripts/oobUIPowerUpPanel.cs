/*
 * Keeps the HUD weapon button in step with the weapon the player holds. Static calls find the
 * panel through GetInstance, change its fields and redraw it with Refresh. GetInstance caches the
 * panel found at a fixed path and searches again only while none is cached, and OnDestroy drops
 * that cache. Refresh works out every element's visibility from all the fields together, so the
 * setters can be called in any order. ShowPowerUpPanel can hide the whole panel whatever else is
 * set, then asks the racer player, when one is set, to place the button.
 */
using UnityEngine;

// The HUD's weapon button: shows the weapon the player holds and its level (1 to its max level),
// greyed out while it cannot be fired, with the drop-behind arrow when the weapon can be dropped.
public class oobUIPowerUpPanel : oobUIPanel
{
	public UIButton powerUpButton;
	public UIButton dropArrow;
	public SpriteText levelText;

	public PowerUpType powerUp = PowerUpType.OOB_POWERUPTYPE_NONE;
	public int level = 0;
	public int maxLevel = 0;
	public bool canDrop = false;
	public bool greyedOut = false;

	private bool forceHidden = false;
	private RacerPlayer racerPlayer = null;

	static oobUIPowerUpPanel instance = null;

	public static oobUIPowerUpPanel GetInstance()
	{
		// A destroyed panel compares as false, so the search runs again once it is gone.
		if( instance )
		{
			return instance;
		}

		GameObject panelObject = GameObject.Find( "oobUIHUD/oobUIPowerUpPanel" );
		if( panelObject )
		{
			instance = panelObject.GetComponent<oobUIPowerUpPanel>();
		}

		return instance;
	}

	public static void SetPowerup(PowerUpType type, int level, int maxLevel, bool canDrop)
	{
		oobUIPowerUpPanel panel = GetInstance();
		if( panel )
		{
			panel.powerUp = type;
			panel.maxLevel = maxLevel;
			panel.canDrop = canDrop;
			// A newly set weapon always starts coloured, whatever state the previous one was in.
			panel.greyedOut = false;
			panel.SetLevel(level);
		}
	}

	public static void LevelUpPowerup()
	{
		oobUIPowerUpPanel panel = GetInstance();
		if( panel && panel.powerUp != PowerUpType.OOB_POWERUPTYPE_NONE )
		{
			// Levels up by one but never past maxLevel: level 3 of a max of 3 stays at 3. Nothing
			// happens while no weapon is held.
			panel.SetLevel(Mathf.Min(panel.level + 1, panel.maxLevel));
		}
	}

	public static void LevelDownPowerup(int newLevel)
	{
		oobUIPowerUpPanel panel = GetInstance();
		if( panel )
		{
			// The level is taken as given, without clamping.
			panel.SetLevel(newLevel);
		}
	}

	public static void GreyOutPowerup()
	{
		oobUIPowerUpPanel panel = GetInstance();
		if( panel )
		{
			panel.greyedOut = true;
			panel.Refresh();
		}
	}

	public static void ColorPowerup()
	{
		oobUIPowerUpPanel panel = GetInstance();
		if( panel )
		{
			panel.greyedOut = false;
			panel.Refresh();
		}
	}

	public void ClearPowerUp()
	{
		powerUp = PowerUpType.OOB_POWERUPTYPE_NONE;
		level = 0;
		maxLevel = 0;
		canDrop = false;
		Refresh();
	}

	public void ShowPowerUpPanel(bool show)
	{
		// forceHidden overrides all other state in Refresh until ShowPowerUpPanel(true) is called.
		forceHidden = !show;
		Refresh();
		SetEZButtonPosition();
	}

	public void SetEZButtonPosition()
	{
		//Only RacerPlayer has the ability to update the button's position
		if( racerPlayer && powerUpButton )
		{
			racerPlayer.SetWeaponButtonPosition(powerUpButton);
		}
	}

	private void SetRacerPlayer(RacerPlayer player)
	{
		racerPlayer = player;
	}

	private void SetLevel(int newLevel)
	{
		level = newLevel;
		Refresh();
	}

	private void Refresh()
	{
		bool hasPowerUp = powerUp != PowerUpType.OOB_POWERUPTYPE_NONE;
		if( powerUpButton )
		{
			powerUpButton.Hide(forceHidden || !hasPowerUp);
			powerUpButton.SetControlState(greyedOut ? UIButton.CONTROL_STATE.DISABLED : UIButton.CONTROL_STATE.NORMAL);
		}
		if( dropArrow )
		{
			// The drop arrow needs a weapon that can be dropped, as well as a shown panel.
			dropArrow.Hide(forceHidden || !hasPowerUp || !canDrop);
		}
		if( levelText )
		{
			// With no weapon held, the level text is empty.
			levelText.Text = hasPowerUp ? level.ToString() : string.Empty;
			levelText.Hide(forceHidden || !hasPowerUp);
		}
	}

	void OnDestroy()
	{
		if( instance == this )
		{
			instance = null;
		}
	}
}
