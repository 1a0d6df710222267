/*
 * Tracks the mid-air tricks a player racer chains in one jump and drives the HUD that shows them.
 * CreateTrick fills up to four reusable AirTricks slots in order, and each slot finds its own
 * starburst panel and text by HUD path. While airborne, UpdatePoints pushes each open trick's
 * point gain to its panel and, once two or more tricks are chained, recomputes the combo bucket
 * total. CompleteTrick closes tricks by type, BadLanding greys the display, and ClearComboMarkers
 * resets counters and slots for the next jump but keeps the allocated array.
 */
using UnityEngine;

public class AirCombo
{
	public enum TRICK_TYPE
	{
		noTrick,
		Spin,
		Flip,
		Roll
	}
	
	private GameObject comboBucketText;
	public bool firstTrickCompleted;
	
	public bool goodLanding;
	public int numberOfTricksPerformed;
	
	public int totalComboPoints;
	
	private Racer theRacer;
	private AirTricks[] tricks;
	
	public void ClearComboMarkers()
	{
		firstTrickCompleted = false;
		goodLanding = false;
		numberOfTricksPerformed = 0;
		totalComboPoints = 0;
		
		if (tricks != null)
		{
			foreach (AirTricks t in tricks)
			{
				if (t != null)
				{
					t.Reset();
				}
			}
		}
	}
	
	public void CreateTrick(TRICK_TYPE type, int numberOfPointsForType, Racer r)
	{
		// The combo holds at most four tricks; further calls are ignored until ClearComboMarkers
		// resets the count.
		if (numberOfTricksPerformed >= 4) return;
		
		if (!(r is RacerPlayer)) return;
		
		RacerPlayer player = r as RacerPlayer;
		
		theRacer = r;
		
		numberOfTricksPerformed++;
		
		if (tricks == null)
		{
			// Allocated lazily once; the slots and their AirTricks objects are reused for every
			// later jump.
			tricks = new AirTricks[4];
		}
		
		int index = numberOfTricksPerformed -1;
		
		if (index >= 4)
		{
			index = 3;
		}
		
		if (tricks[index] == null)
		{
			tricks[index] = new AirTricks();
		}
		
		// The slot gets the 1-based count, so the first trick takes panel one and the fourth takes
		// panel four.
		tricks[index].CreateNewTrick(numberOfTricksPerformed, numberOfPointsForType, type);
		
		player.WriteAirDescriptionText(numberOfTricksPerformed);		
	}
	
	public void CompleteTrick(TRICK_TYPE type)
	{
		if (tricks == null) return;
		
		// Every started trick of this type is closed, not just the first match.
		foreach (AirTricks t in tricks)
		{
			if (t != null && t.hasStarted && t.type == type)
			{
				t.SetCompleted();
			}
		}	
	}
	
	public void UpdatePoints()
	{
		if (tricks == null) return;
		
		// theRacer is set only by CreateTrick, so nothing updates before the first trick of the
		// session.
		if (!(theRacer is RacerPlayer)) return;
				
		foreach (AirTricks t in tricks)
		{		
			if (t != null && t.hasStarted && !t.hasCompleted)
			{
				float points = 0;
				switch (t.type)
				{
				case TRICK_TYPE.Flip:
					points = theRacer.playerGameData.abilityPoints.trickFlipPoints;
					break;
				case TRICK_TYPE.Roll:
					points = theRacer.playerGameData.abilityPoints.trickRollPoints;
					break;
				case TRICK_TYPE.Spin:
					points = theRacer.playerGameData.abilityPoints.trickSpinPoints;
					break;
				}
				// A trick of type noTrick reaches here with 0 points, which UpdateTrickPanel
				// ignores.
				t.UpdateTrickPanel((int)points);
			}	
		}
		
		if (numberOfTricksPerformed >= 2 && theRacer && theRacer.playerGameData.abilityPoints.isAirborne)
		{
			UpdateComboBucket();
		}
	}
	
	private void UpdateComboBucket()
	{
		// Each chained trick adds 0.2 to the multiplier: with 3 tricks and roll, spin and flip
		// totals of 100, 50 and 50, the bucket shows (int)(0.6 * 200) = 120.
		float multiplier = 0.2f * (float)numberOfTricksPerformed;
		
		if (comboBucketText == null)
		{
			comboBucketText = GameObject.Find("oobUIHUD/AirPanel/comboOverlay/comboText");
		}
		
		int totalPoints = (int)(multiplier * 
						            (theRacer.playerGameData.abilityPoints.trickRollPoints + 
						             theRacer.playerGameData.abilityPoints.trickSpinPoints + 
						             theRacer.playerGameData.abilityPoints.trickFlipPoints));
		
		totalComboPoints = totalPoints;
		
		if (comboBucketText)
		{			
			SpriteText sprite = comboBucketText.GetComponent<SpriteText>();
			
			if (sprite)
			{
				sprite.Text = totalPoints.ToString();
			}
		}
	}
	
	public void BadLanding()
	{
		if (tricks == null) return;
		
		foreach (AirTricks t in tricks)
		{
			if (t != null)
			{				
				t.SetBackToBlue();
			}	
		}
		
		// Looked up on every call, unlike the combo text, which is cached after its first
		// successful Find.
		GameObject comboHolder = GameObject.Find("oobUIHUD/AirPanel/comboOverlay");

		Color colorForOverlay = new Color(0.5f,0.5f,0.5f);
		
		if (comboHolder)
		{			
			comboHolder.GetComponent<UIButton>().Color = colorForOverlay;
			comboHolder.GetComponent<UIPanel>().StartTransition("Dismiss Back");
		}
	}	
	
	/// <summary>
	/// One HUD slot of the combo; its panel and text references stay on the object and are replaced
	/// only when a new trick takes slot 1 to 4.
	/// </summary>
	protected class AirTricks
	{
		public bool hasStarted;
		public bool hasCompleted;
		public int trickIndex;
		/// <summary>
		/// Ability points for this trick type when it began, so the panel can show only what was
		/// earned since.
		/// </summary>
		public int pointSnapShot;
		
		private GameObject trickPanel;
		private GameObject trickText;
		
		public TRICK_TYPE type;
		
		public void CreateNewTrick(int idx, int pointsForThisType, TRICK_TYPE trickType)
		{
			if (idx > 4) return;
			
			hasStarted = true;
			hasCompleted = false;
			trickIndex = idx;
			type = trickType;
			pointSnapShot = pointsForThisType;
			
			// Any index outside 1 to 4 leaves the panel and text from the slot's previous use.
			switch (idx)
			{
			case 1:
				trickPanel = GameObject.Find("oobUIHUD/AirPanel/trickStarbursts/trickOnePanel");
				trickText = GameObject.Find("oobUIHUD/AirPanel/trickStarbursts/trickOnePanel/trickOneText");
				break;
			case 2:
				trickPanel = GameObject.Find("oobUIHUD/AirPanel/trickStarbursts/trickTwoPanel");
				trickText = GameObject.Find("oobUIHUD/AirPanel/trickStarbursts/trickTwoPanel/trickTwoText");
				break;
			case 3:
				trickPanel = GameObject.Find("oobUIHUD/AirPanel/trickStarbursts/trickThreePanel");
				trickText = GameObject.Find("oobUIHUD/AirPanel/trickStarbursts/trickThreePanel/trickThreeText");
				break;
			case 4:
				trickPanel = GameObject.Find("oobUIHUD/AirPanel/trickStarbursts/trickFourPanel");
				trickText = GameObject.Find("oobUIHUD/AirPanel/trickStarbursts/trickFourPanel/trickFourText");
				break;
			}
			
			if (trickPanel)
			{
				UIPanel p = trickPanel.GetComponent<UIPanel>();
				
				if (p)
				{			
					trickPanel.GetComponent<UIPanel>().BringIn();
				}
				
				if (trickPanel.transform.parent != null && trickPanel.transform.parent.gameObject.audio != null)
				{
					// The sound is played from the parent of the panel, which all four starbursts
					// share.
					trickPanel.transform.parent.gameObject.audio.Play();	
				}
				
			}
			
			if (trickText)
			{
				SpriteText sprite = trickText.GetComponent<SpriteText>();
				if (sprite)
				{		
					if (idx == 4)
					{
						// The fourth trick of a combo is labelled "Epic" instead of its type name.
						sprite.Text = "Epic";
					}
					else
					{
						sprite.Text = type.ToString();
					}
				}
			}
		}
		
		public void Reset()
		{
			hasStarted = false;
			hasCompleted = false;
			trickIndex = -1;
			pointSnapShot = 0;
			type = TRICK_TYPE.noTrick;
		}
		
		public void UpdateTrickPanel(int points)
		{
			// With a snapshot of 40 and current points of 75, the counter shows 35.
			int pointChange = points - pointSnapShot;
			
			if (points > 0 && trickPanel)
			{			
				string pointsString = pointChange.ToString();

				Transform counters = trickPanel.transform.FindChild("counter");

				if (counters != null)
				{					
					counters.GetComponent<SpriteText>().Text = pointsString;
				}
			}
		}
		
		public void SetCompleted()
		{
			// Only a started, still-open trick can complete; once complete, UpdatePoints skips it.
			if (hasStarted && !hasCompleted)
			{
				hasStarted = false;
				hasCompleted = true;
			}		
		}
		
		public void SetBackToBlue()
		{
			Color backToBlue = new Color(0.20f,0.43f,0.58f);
			
			if (trickPanel)
			{			
				trickPanel.GetComponent<UIButton>().Color = backToBlue;
			}
		}
	}
}
