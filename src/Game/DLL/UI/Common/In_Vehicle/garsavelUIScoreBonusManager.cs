/*
 * Runs the in-race bonus and message panels. Weapon hits, portal hits, portal misses, weapon-drop
 * warnings and race-end alerts arrive through public calls. Each call sets text on messageText,
 * brings in the panels and sets a Time.time deadline. Update checks two deadlines every frame.
 * Once bonusTimer passes it resets the combo counters, and once messageTimer passes it clears the
 * message. Hits the local player lands add to a combined score that is passed to OnscreenScoreFx
 * with a size tier.
 */
using UnityEngine;

[AddComponentMenu("GARSAVEL UI/garsavelUIScoreBonusManager")]

public class oobUIScoreBonusManager : MonoBehaviour
{
	/// <summary>
	/// Both per-hit scores are 125, which is why IncreaseBonusCounter can bucket the combined total
	/// by multiples of POWERUP_SCORE alone.
	/// </summary>
	private const int POWERUP_SCORE		= 125;
	private const int PORTAL_SCORE		= 125;
	/// <summary>
	/// In seconds. It serves as the combo window after each hit and as the lifetime of hit and
	/// portal-miss messages.
	/// </summary>
	private const float BONUS_DURATION 		= 2f;
	private const float DROP_DURATION		= 1.25f;
	private const float RACE_ENDING_ALERT_DURATION = 1f;

	// Flag for how many hits are in a combo
	private int currentPortalHits;
	/// <summary>
	/// Both counters are only reset together, in UpdatePowerupHits, after bonusTimer has passed.
	/// </summary>
	private int currentPowerupHits;
	
	private UIPanel 	bonusPanel;
	private UIPanel 	messagePanel;
	
	/// <summary>
	/// bonusTimer and messageTimer hold absolute Time.time deadlines, not remaining durations.
	/// </summary>
	private float bonusTimer;
	public SpriteText  messageText;
	private float messageTimer;
	private SpriteText	bonusText;
	
	public AudioClip	positiveHit;
	public AudioClip	negativeHit;
	private AudioSource	hitAudioSource;

	private void Awake()
	{
		// messageText must already be assigned in the inspector, since its UIPanel is fetched
		// here; bonusText comes from a child named score_text.
		bonusPanel = gameObject.GetComponent<UIPanel>();
		
		messagePanel = messageText.gameObject.GetComponent<UIPanel>();
		
		hitAudioSource = gameObject.GetComponent<AudioSource>();
		bonusText = (SpriteText)transform.Find("score_text").GetComponent<SpriteText>();
	}
	
	// Use this for initialization
	void Start ()
	{	
		Hide();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// After bonus timer expires, reset the counters
		UpdatePowerupHits();	
	}
	
	private void UpdatePowerupHits()
	{
		// The combo ends only when some hit was counted and the deadline from the last hit has
		// passed. For example, a hit at t=10 sets 12 and a second hit at 11.5 moves it to 13.5, so
		// the counters survive until then.
		if( ((currentPowerupHits + currentPortalHits) > 0) && (Time.time > bonusTimer) )
		{
			currentPowerupHits = 0;
			currentPortalHits = 0;
	
			Hide();
		}
		
		// Requiring non-empty text means the clear and dismiss run once per message, not on every
		// frame after expiry.
		if( (Time.time > messageTimer) && (messageText.Text != string.Empty) )
		{
			messageText.Text = string.Empty;
			messagePanel.Dismiss();

			Hide();
		}
	}
	
	public void Hide()
	{
		// Only the bonus panel is transitioned here; the message panel is dismissed separately in
		// UpdatePowerupHits.
		bonusPanel.StartTransition("Dismiss Forward");
	}
	
	// Powerup hit!
	public void PowerupHit(string attackerName, string victimName, PowerUpType weaponUsed, bool isDrop, bool amIAttacker = true)
	{
		// Only hits you land count toward the combo, but a hit against you still pushes bonusTimer
		// forward and keeps an existing combo alive for another 2 seconds.
		if( amIAttacker )
			currentPowerupHits++;
	
		bonusTimer = Time.time + BONUS_DURATION;
		
		FormatWeaponString(attackerName, victimName, weaponUsed, isDrop, amIAttacker);	// always show the string, the panel will get activated if necessary 
		if( amIAttacker )
			IncreaseBonusCounter();
	}
	
	public void PortalHit()
	{
		currentPortalHits++;
	
		bonusTimer = Time.time + BONUS_DURATION;
		IncreaseBonusCounter();	
	}
	
	public void PortalDidNotHit()
	{
		// Shows the no-target text with the score text hidden; the counters are untouched and
		// Update clears the message after BONUS_DURATION.
		messageText.Text = Language.Get("portal_no_target");
		
		bonusPanel.BringIn();
		messagePanel.BringIn();
		
		bonusText.enabled = false;
		bonusText.Hide(true);
		
		messageTimer = Time.time + BONUS_DURATION;
	}
	
	public void NetworkRaceEnding(int secondsLeft)
	{
		if( bonusPanel )
		{
			// bonusPanel sits on this GameObject (see Awake), so this finds score_text by name
			// under it again and blanks it so no combo total shows beside the alert.
			SpriteText bonusText	= OOB.FindComponent<SpriteText>(bonusPanel.gameObject, "score_text");
			if( bonusText )
			{
				bonusText.Text = string.Empty;
			}
		
			bonusPanel.StartTransition("Bring In Forward");
		}
			
		// A positive count replaces {1} with the seconds, with Color.red concatenated before it
		// and Color.white after it as text; zero or less shows the time-up text instead.
		if(secondsLeft > 0)
		{
			// Display a message
			messageText.Text = Language.Get("RACE_ENDS_IN_X_SECONDS").Replace("{1}", (Color.red + secondsLeft.ToString() + Color.white));	
		}
		else
		{
			messageText.Text = Language.Get("RACE_OVER_TIME_UP");
		}
		
		
		messagePanel.BringIn();
		
		// Update clears the alert one second later unless another call pushes the deadline out.
		messageTimer = Time.time + RACE_ENDING_ALERT_DURATION;
	}

	private void IncreaseBonusCounter()
	{
		// For example, 2 powerup hits and 1 portal hit give 2*125 + 1*125 = 375, shown as "+375".
		int	hitScore	= (currentPowerupHits * POWERUP_SCORE) + (currentPortalHits * PORTAL_SCORE);

		string bonusString	= "+" + hitScore.ToString();
		
		bonusText.enabled = true;
		bonusText.Hide(false);
		

		// display fx on score change
		OnscreenScoreFx sc	= OnscreenScoreFx.GetInstance();
		// With no OnscreenScoreFx instance the effect is skipped, though the score text was still
		// re-enabled above.
		if( sc != null )
		{
			int scoreIndex = 0;
			// Tiers by total: 125 gives index 0, 250 gives index 1, and 375 or more gives index 2.
			if( hitScore <= (POWERUP_SCORE * 1) )
			{
				scoreIndex = 0;
			}
			else if( hitScore <= (POWERUP_SCORE * 2) )
			{
				scoreIndex = 1;
			}
			else	// 3 or more hits
			{
				scoreIndex = 2;
			}
			sc.DisplayScore(bonusString, scoreIndex);
		}
	}

	public void ShowDroppedWeaponString(PowerUpType dropType)
	{
		string str	= "blah";
		switch(dropType)
		{
		case PowerUpType.GARSAVEL_POWERUPTYPE_ROCKET:
			str	= "missile_drop_warning";
			break;
		
		case PowerUpType.GARSAVEL_POWERUPTYPE_TIMEBOMB:
			str	= "timebomb_drop_warning";
			break;

		case PowerUpType.GARSAVEL_POWERUPTYPE_RAILGUN:
			str	= "railgun_drop_warning";
			break;

		case PowerUpType.GARSAVEL_POWERUPTYPE_FLAMETHROWER:
			str	= "flame_drop_warning";
			break;

		case PowerUpType.GARSAVEL_POWERUPTYPE_PORTAL:
			str	= "portal_drop_warning";
			break;
				
		}

		messageText.TextRaw = Language.Get(str);	


		
		
		bonusPanel.BringIn();
		messagePanel.BringIn();
		
		bonusText.enabled = false;
		bonusText.Hide(true);
		
		// Drop warnings last 1.25 seconds, shorter than the 2 seconds used for hit messages.
		messageTimer = Time.time + DROP_DURATION;
	}
	
	// formats the hit string and plays the hit sound
	public void FormatWeaponString(string attackerName, string victimName, PowerUpType weaponUsed, bool isDrop = false, bool amIAttacker = true)
	{
		// The local side is written as "You"/"your" or "you", and the other player's name is
		// wrapped in yellow then white. Each weapon case picks a _yours key filled with the victim
		// or a _theirs key filled with the attacker, using the drop variant when isDrop is set.
		string formatted_message = null;
		
		string attackerColoredName = null;
		string victimColoredName = null;
		
		if (amIAttacker)
		{
			attackerName = isDrop ? "your" : "You";
				
			victimColoredName = Color.yellow + victimName + Color.white;		
			attackerColoredName = attackerName;
			
			// The hit sound plays only if this object has an AudioSource and the global listener
			// volume is above zero.
			if(hitAudioSource != null && AudioListener.volume > 0)
			{
				hitAudioSource.PlayOneShot(positiveHit);
			}
		}
		else
		{
			victimName = "you";
			
			attackerColoredName = Color.yellow + attackerName + Color.white;	
			victimColoredName = victimName;
		
			if(hitAudioSource != null && AudioListener.volume > 0)
			{
				hitAudioSource.PlayOneShot(negativeHit);
			}
		}
		
		switch(weaponUsed)
		{
			case PowerUpType.GARSAVEL_POWERUPTYPE_PORTAL:
				if (isDrop)
				{
					if (amIAttacker)
					{
						formatted_message = Language.Get("wpnhit_warpdrop_yours").Replace("{1}", victimColoredName);
					}
					else
					{
						formatted_message = Language.Get("wpnhit_warpdrop_theirs").Replace("{1}", attackerColoredName);
					}
				}
				else
				{
					if (amIAttacker)
					{
						formatted_message = Language.Get("wpnhit_warp_yours").Replace("{1}", victimColoredName);
					}
					else
					{
						formatted_message = Language.Get("wpnhit_warp_theirs").Replace("{1}", attackerColoredName);
					}
				}
				break;
			
			case PowerUpType.GARSAVEL_POWERUPTYPE_ROCKET:
				if (isDrop)
				{
					if (amIAttacker)
					{
						formatted_message = Language.Get("wpnhit_missiledrop_yours").Replace("{1}", victimColoredName);
					}
					else
					{
						formatted_message = Language.Get("wpnhit_missiledrop_theirs").Replace("{1}", attackerColoredName);
					}
				}
				else
				{
					if (amIAttacker)
					{
						formatted_message = Language.Get("wpnhit_missile_yours").Replace("{1}", victimColoredName);
					}
					else
					{
						formatted_message = Language.Get("wpnhit_missile_theirs").Replace("{1}", attackerColoredName);
					}					
				}			
				break;
			
			case PowerUpType.GARSAVEL_POWERUPTYPE_TIMEBOMB:
				if (isDrop)
				{
					if (amIAttacker)
					{
						formatted_message = Language.Get("wpnhit_timebombdrop_yours").Replace("{1}", victimColoredName);
					}
					else
					{
						formatted_message = Language.Get("wpnhit_timebombdrop_theirs").Replace("{1}", attackerColoredName);
					}
				}
				else
				{
					if (amIAttacker)
					{
						formatted_message = Language.Get("wpnhit_timebomb_yours").Replace("{1}", victimColoredName);
					}
					else
					{
						formatted_message = Language.Get("wpnhit_timebomb_theirs").Replace("{1}", attackerColoredName);
					}				
				}			
				break;
			
			case PowerUpType.GARSAVEL_POWERUPTYPE_FLAMETHROWER:
				if (isDrop)
				{
					if (amIAttacker)
					{
						formatted_message = Language.Get("wpnhit_flamedrop_yours").Replace("{1}", victimColoredName);
					}
					else
					{
						formatted_message = Language.Get("wpnhit_flamedrop_theirs").Replace("{1}", attackerColoredName);
					}
				}
				else
				{
					if (amIAttacker)
					{
						formatted_message = Language.Get("wpnhit_flame_yours").Replace("{1}", victimColoredName);
					}
					else
					{
						formatted_message = Language.Get("wpnhit_flame_theirs").Replace("{1}", attackerColoredName);
					}						
				}			
				break;
			
			case PowerUpType.GARSAVEL_POWERUPTYPE_RAILGUN:
				if (isDrop)
				{
					if (amIAttacker)
					{
						formatted_message = Language.Get("wpnhit_raildrop_yours").Replace("{1}", victimColoredName);
					}
					else
					{
						formatted_message = Language.Get("wpnhit_raildrop_theirs").Replace("{1}", attackerColoredName);
					}
				}
				else
				{
					if (amIAttacker)
					{
						formatted_message = Language.Get("wpnhit_rail_yours").Replace("{1}", victimColoredName);
					}
					else
					{
						formatted_message = Language.Get("wpnhit_rail_theirs").Replace("{1}", attackerColoredName);
					}					
				}			
				break;
			
			// DISSIPATOR reuses the railgun text keys for every branch.
			case PowerUpType.GARSAVEL_POWERUPTYPE_DISSIPATOR:
				if (isDrop)
				{
					if (amIAttacker)
					{
						formatted_message = Language.Get("wpnhit_raildrop_yours").Replace("{1}", victimColoredName);
					}
					else
					{
						formatted_message = Language.Get("wpnhit_raildrop_theirs").Replace("{1}", attackerColoredName);
					}
				}
				else
				{
					if (amIAttacker)
					{
						formatted_message = Language.Get("wpnhit_rail_yours").Replace("{1}", victimColoredName);
					}
					else
					{
						formatted_message = Language.Get("wpnhit_rail_theirs").Replace("{1}", attackerColoredName);
					}					
				}			
				break;
		}
		
		messageText.Text = formatted_message;

		bonusPanel.BringIn();
		messagePanel.BringIn();
		// The score text is enabled and shown only for hits you landed, and hidden for hits
		// against you.
		bonusText.enabled = amIAttacker;
		bonusText.Hide(!amIAttacker);
		messageTimer = Time.time + BONUS_DURATION;
	}
}
