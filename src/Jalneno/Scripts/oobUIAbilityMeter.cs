/*
 * Drives a HUD ability meter from a racer's ability-point data. Each frame, Update picks a fill
 * state (trick bonus, railgun drain or normal), sets three progress bars from it and steps the
 * drawn canister count toward the player's count. ShowCanister redraws the canisters: it hides
 * every ring and canister, re-shows the ring that matches maxCanisters, then shows the filled
 * canisters. SetRacerPlayer sets maxCanisters from the car's upgrades. Update only does its work
 * while a racer is set, input is allowed and all three bars exist. HideAbilityMeter sets
 * forceHidden, which keeps rings and bars hidden while the rest of the logic keeps running.
 */
using UnityEngine;
using System;

public class oobUIAbilityMeter : oobUIPanel
{
    /// <summary>
    /// One ring per capacity of 1, 2 or 3 canisters; only the ring matching maxCanisters is shown.
    /// </summary>
    public UIButton			outerRing1Max;
    public UIButton			outerRing2Max;
    public UIButton			outerRing3Max;
    /// <summary>
    /// Canister images by slot and capacity: ShowCanister shows outerRing_1Can_3Max and
    /// outerRing_2Can_3Max for two of three canisters.
    /// </summary>
    public UIButton			outerRing_1Can_1Max;
    public UIButton			outerRing_1Can_2Max;
    public UIButton			outerRing_2Can_2Max;
    public UIButton			outerRing_1Can_3Max;
    public UIButton			outerRing_2Can_3Max;
    public UIButton			outerRing_3Can_3Max;
	
	/// <summary>
	/// Each bar is a 0–1 fraction of the player's maxValue: charge is stored points, trick is
	/// charge plus pending bonus, drain is the red amount left after a railgun hit.
	/// </summary>
	public UIProgressBar	psChargeMeter;
	public UIProgressBar	psTrickMeter;
	public UIProgressBar	psDrainMeter;
	public float			_currentValue;
	
	private AudioSource canisterFillSound = null;
	private RacerPlayer racerPlayer = null;
    /// <summary>
    /// Canisters currently drawn. This can trail the player's count for several frames, because
    /// Update moves it by only one per frame.
    /// </summary>
    private int numCanisters = 0;
	/// <summary>
	/// Capacity of 1–3, set in SetRacerPlayer; it stays at 3 until then.
	/// </summary>
	private int maxCanisters = 3;
	private GameObject abilityMeterWhiteBar = null;
	/// <summary>
	/// Runs from 0 to 1 second. isColorIncreasing flips each time the timer wraps, and the two
	/// together drive the pulse in Update.
	/// </summary>
	private float colorTimer = 0.0f;
	private bool isColorIncreasing = false;
	/// <summary>
	/// Set by HideAbilityMeter and ORed into the Hide calls that would otherwise show a ring or a
	/// bar.
	/// </summary>
	private bool forceHidden = false;
	
	/// <summary>
	/// Cached by GetInstance; it stays null until a lookup succeeds.
	/// </summary>
	static oobUIAbilityMeter instance = null;
	
    /// <summary>
    /// Write-only: stores the value and mirrors it to the charge bar. In the normal state, Update
    /// overwrites that bar every frame.
    /// </summary>
    public float currentValue
    {
		set {
			_currentValue = value;
			if( psChargeMeter )
			{
				psChargeMeter.Value = value;
			}
		}
    }

    /// <summary>
    /// Assumes the object exists at this path. Points its screen placement at the given camera and
    /// takes the fill sound from an AudioSource on the same object.
    /// </summary>
    public static void Load(Camera camera)
    {
		GameObject oobUIAbilityMeterObject = GameObject.Find( "oobUIHUD/oobUIAbilityMeter" );
		oobUIAbilityMeter oobUIAbilityMeter = oobUIAbilityMeterObject.GetComponent<oobUIAbilityMeter>();
		
		EZScreenPlacement placement = oobUIAbilityMeterObject.GetComponent<EZScreenPlacement>();
        placement.renderCamera = camera;
		
		oobUIAbilityMeter.canisterFillSound = oobUIAbilityMeterObject.GetComponent<AudioSource>();
    }

    /// <summary>
    /// Returns the cached component or finds it by path. If the object is absent it returns null
    /// and tries the lookup again on the next call.
    /// </summary>
    public static oobUIAbilityMeter GetInstance()
    {
        if( instance )
		{
            return instance;
        }
		
		GameObject playerObject = GameObject.Find( "oobUIHUD/oobUIAbilityMeter" );
		if( playerObject )
		{
			instance = playerObject.GetComponent<oobUIAbilityMeter>();
		}
		
        return instance;
    }
	
	/// <summary>
	/// Shows and enables only the ring for maxCanisters and hides and disables the other two. A
	/// value outside 1–3 leaves all three unchanged.
	/// </summary>
	protected void ActivateProperRing()
	{
		if( maxCanisters == 1 )
		{
			outerRing1Max.Hide( forceHidden || false );
            outerRing1Max.enabled = true;
			
			outerRing2Max.Hide( true );
            outerRing2Max.enabled = false;
			
			outerRing3Max.Hide( true );
            outerRing3Max.enabled = false;
		}
		else if( maxCanisters == 2 )
		{
			outerRing1Max.Hide( true );
            outerRing1Max.enabled = false;
			
			outerRing2Max.Hide( forceHidden || false );
            outerRing2Max.enabled = true;
			
			outerRing3Max.Hide( true );
            outerRing3Max.enabled = false;
		}
		else if( maxCanisters == 3 )
		{
			outerRing1Max.Hide( true );
            outerRing1Max.enabled = false;
			
			outerRing2Max.Hide( true );
            outerRing2Max.enabled = false;
			
			outerRing3Max.Hide( forceHidden || false );
            outerRing3Max.enabled = true;
		}
	}
	
	/// <summary>
	/// Casts an untyped argument, so anything other than a RacerPlayer throws. Capacity2 is tested
	/// first, so a car with both upgrades gets 3 canisters and a car with neither gets 1.
	/// </summary>
	protected void SetRacerPlayer(System.Object racerObj)
	{
		racerPlayer = (RacerPlayer) racerObj;
		
		if( racerPlayer.VehicleInstance.GetCarConfig().Upgrade_meter_AbilityCapacity2 )
		{
			maxCanisters = 3;
		}
		else if( racerPlayer.VehicleInstance.GetCarConfig().Upgrade_meter_AbilityCapacity1 )
		{
			maxCanisters = 2;
		}
		else
		{
			maxCanisters = 1;
		}
		
		ActivateProperRing();
	}
	
	/// <summary>
	/// Plays the "Bring In Back" transition and redraws an empty meter; the numCanisters field
	/// itself is not changed here.
	/// </summary>
	private void Reset() 
	{
	    this.StartTransition("Bring In Back");
        ShowCanister(0, maxCanisters);
    }
	
	/// <summary>
	/// Sets one colour on all six canister images, hidden or not, varying only the red channel with
	/// the pulse intensity.
	/// </summary>
	private void PulseFilledCanisters( float redColor )
	{
		Color pulseColor = new Color( redColor, 0.996078f, 0.996078f );
		outerRing_1Can_1Max.Color = pulseColor;
		outerRing_1Can_2Max.Color = pulseColor;
		outerRing_2Can_2Max.Color = pulseColor;
		outerRing_1Can_3Max.Color = pulseColor;
		outerRing_2Can_3Max.Color = pulseColor;
		outerRing_3Can_3Max.Color = pulseColor;
		
	}
	
	
	/// <summary>
	/// The parameters shadow the fields. Hiding everything first means the previous count leaves
	/// nothing behind; for example, (2, 3) shows the three-slot ring plus its first and second
	/// canisters. A count of 0, or one above the capacity, shows only the ring.
	/// </summary>
	private void ShowCanister(int numCanisters, int maxCanisters)
    {
		HideAllCanisters();
		ActivateProperRing();
		
		if( maxCanisters == 1 )
		{
			if( numCanisters == 1 )
			{
				outerRing_1Can_1Max.Hide(false);
				outerRing_1Can_1Max.enabled = true;
			}
		}
		else if( maxCanisters == 2 )
		{
			if( numCanisters == 1 )
			{
				outerRing_1Can_2Max.Hide(false);
				outerRing_1Can_2Max.enabled = true;
			}
			else if( numCanisters == 2 )
			{
				outerRing_1Can_2Max.Hide(false);
				outerRing_1Can_2Max.enabled = true;
				
				outerRing_2Can_2Max.Hide(false);
				outerRing_2Can_2Max.enabled = true;
			}
		}
		else if( maxCanisters == 3 )
		{
			if( numCanisters == 1 )
			{
				outerRing_1Can_3Max.Hide(false);
				outerRing_1Can_3Max.enabled = true;
			}
			else if( numCanisters == 2 )
			{
				outerRing_1Can_3Max.Hide(false);
				outerRing_1Can_3Max.enabled = true;
				outerRing_2Can_3Max.Hide(false);
				outerRing_2Can_3Max.enabled = true;
			}
			else if( numCanisters == 3 )
			{
				outerRing_1Can_3Max.Hide(false);
				outerRing_1Can_3Max.enabled = true;
				outerRing_2Can_3Max.Hide(false);
				outerRing_2Can_3Max.enabled = true;
				outerRing_3Can_3Max.Hide(false);
				outerRing_3Can_3Max.enabled = true;
			}
		}
    }
	
	/// <summary>
	/// Hides and disables all three rings and all six canisters, without regard to forceHidden.
	/// </summary>
	private void HideAllCanisters()
	{
		outerRing1Max.Hide(true);
        outerRing1Max.enabled = false;
		
		outerRing2Max.Hide(true);
        outerRing2Max.enabled = false;
		
		outerRing3Max.Hide(true);
        outerRing3Max.enabled = false;
		
		outerRing_1Can_1Max.Hide(true);
        outerRing_1Can_1Max.enabled = false;
		
		outerRing_1Can_2Max.Hide(true);
        outerRing_1Can_2Max.enabled = false;
		
		outerRing_2Can_2Max.Hide(true);
        outerRing_2Can_2Max.enabled = false;
		
		outerRing_1Can_3Max.Hide(true);
        outerRing_1Can_3Max.enabled = false;
		
		outerRing_2Can_3Max.Hide(true);
        outerRing_2Can_3Max.enabled = false;
		
		outerRing_3Can_3Max.Hide(true);
        outerRing_3Can_3Max.enabled = false;
	}
	
	/// <summary>
	/// Raises the drawn count by one. If that goes past maxCanisters, the count is clamped and no
	/// sound or effect plays. Otherwise it plays the fill sound and a splash effect, adding the
	/// churn effect only when the first canister fills. The display is redrawn in both cases.
	/// </summary>
	private void addCanister()
	{
		++numCanisters;
		if( numCanisters > maxCanisters )
		{
			numCanisters = maxCanisters;
		}
		else
		{
			if( canisterFillSound )
			{
				canisterFillSound.Play();
			}
			
			OnscreenScoreFx fxInstance = OnscreenScoreFx.GetInstance();
			if( fxInstance )
			{
				Vector4 particleColor = new Color(0.01f, 1.0f, 1.0f, 1.0f);
				
				fxInstance.AddCanisterSplashEffect(gameObject, particleColor);
	
				if( numCanisters == 1 )
				{
					fxInstance.AddCanisterChurnEffect(gameObject, particleColor);
				}
			}
		}
		
		ShowCanister(numCanisters, maxCanisters);
	}
	
	/// <summary>
	/// Lowers the drawn count by one, not below 0, and redraws. When the meter reaches empty, it
	/// removes the canister effect started in addCanister.
	/// </summary>
	private void removeCanister()
	{
		--numCanisters;
		
		if( numCanisters < 0 )
		{
			numCanisters = 0;
		}
		
		ShowCanister(numCanisters, maxCanisters);
		
		if( numCanisters == 0 )
		{
			OnscreenScoreFx fxInstance = OnscreenScoreFx.GetInstance();
			fxInstance.RemoveCanisterEffect();
		}
	}
	
	/// <summary>
	/// Red-bar amount left, in meter units. It is captured when DRAIN begins and reduced each frame
	/// by DrainRedBar.
	/// </summary>
	private float redBarAmount = 0;
	
    private void Update() 
	{
		if( psChargeMeter != null && racerPlayer!= null && !racerPlayer.inputNotAllowed && psTrickMeter != null && psDrainMeter != null )
		{
			// The timer wraps after one second and flips direction, so intensity ramps 0.02→1 and
			// then 1→0.02. For example, 0.5 s into a rising phase gives Lerp(0.02, 1, 0.5) = 0.51.
			colorTimer += Time.deltaTime;
			if( colorTimer > 1.0f )
			{
	    		colorTimer = 0.0f;
				isColorIncreasing = !isColorIncreasing;
			}
		
			float tmpIntensity = 0.0f;
			if( isColorIncreasing )
			{
				tmpIntensity = Mathf.Lerp( 0.02f, 1.0f, colorTimer );
			}
			else
			{
				tmpIntensity = Mathf.Lerp( 1.0f, 0.02f, colorTimer );
			}
			
			// Pulse the ability meter canisters if full
			PulseFilledCanisters( tmpIntensity );
			
			// Trick takes priority over drain. The state is recomputed from the player's flags
			// every frame, and the DRAIN check below relies on the previous frame's state.
			if( racerPlayer.playerGameData.abilityPoints.storeTrickPoints )
			{
				currentState = FILLSTATES.TRICK;
			}
			else if( racerPlayer.playerGameData.abilityPoints.justHitByRailgun )
			{
				if( currentState != FILLSTATES.DRAIN )	// Only set this once when the state becomes DRAIN
				{
					redBarAmount = racerPlayer.playerGameData.abilityPoints.amountOfMeterWhenHitWithRailgun;
				}
				currentState = FILLSTATES.DRAIN;
			}
			else
			{
				currentState = FILLSTATES.NORMAL;
			}
			
			switch( currentState )
			{
				case FILLSTATES.NORMAL:
					// Update the ability meter for normal purposes
					psChargeMeter.Value = racerPlayer.playerGameData.abilityPoints.currentValue / racerPlayer.playerGameData.abilityPoints.maxValue;
			    	// Only one canister is added or removed per frame, so a jump from 0 to 2
			    	// appears over two frames.
			    	if( racerPlayer.playerGameData.abilityPoints.numCanisters != numCanisters )
					{
						if( racerPlayer.playerGameData.abilityPoints.numCanisters > numCanisters )
						{
							addCanister();
						}
						else if( racerPlayer.playerGameData.abilityPoints.numCanisters < numCanisters )
						{
							removeCanister();
						}
					}
					
					// Update the trick meter in case the user we are in the middle of getting trick points
					float tmpCharge = psChargeMeter.Value;
					// For example, currentValue 30, trickBonusPoints 10 and maxValue 100 give a
					// charge of 0.3 and a trick bar of 0.4.
					float tmpTrick = racerPlayer.playerGameData.abilityPoints.trickBonusPoints / racerPlayer.playerGameData.abilityPoints.maxValue;
					psTrickMeter.Value = tmpCharge + tmpTrick;
					
					// Make sure the red bar is not shown
					psDrainMeter.Value = 0.0f;
					break;
				case FILLSTATES.TRICK:
					FillWhiteBar();
					break;
				case FILLSTATES.DRAIN:
					DrainRedBar();
					break;
			}
			
			// A bar at exactly 0 is hidden, and all bars are hidden while forceHidden is set; a
			// bar above 0 is shown again.
			psDrainMeter.Hide( forceHidden || psDrainMeter.Value == 0.0f );
			psTrickMeter.Hide( forceHidden || psTrickMeter.Value == 0.0f );
			psChargeMeter.Hide( forceHidden || psChargeMeter.Value == 0.0f );
		}
    }
	
	/// <summary>
	/// Sets only the trick bar, then clears storeTrickPoints. TRICK therefore lasts one frame per
	/// request, and Update returns to NORMAL on the next frame unless the flag is set again. The
	/// "Bring In Forward" transition runs on this object's UIPanel each time.
	/// </summary>
	private void FillWhiteBar()
	{
		// Update the ability meter for filling the white bar
		float tmpCharge = racerPlayer.playerGameData.abilityPoints.currentValue / racerPlayer.playerGameData.abilityPoints.maxValue;
		float tmpTrickPoints = racerPlayer.playerGameData.abilityPoints.trickBonusPoints / racerPlayer.playerGameData.abilityPoints.maxValue;
		psTrickMeter.Value = tmpCharge + tmpTrickPoints;
		
		// Should we trigger adding a canister?
	  	if( racerPlayer.playerGameData.abilityPoints.numCanisters != numCanisters )
		{
			if( racerPlayer.playerGameData.abilityPoints.numCanisters > numCanisters )
			{
				addCanister();
			}
			else if( racerPlayer.playerGameData.abilityPoints.numCanisters < numCanisters )
			{
				removeCanister();
			}
		}
		racerPlayer.playerGameData.abilityPoints.storeTrickPoints = false;
		// Pop the text overlay into view...
		gameObject.GetComponent<UIPanel>().StartTransition("Bring In Forward");
	}

	private void DrainRedBar()
	{
		// The rate is twice the hit amount per second. If that amount is unchanged since capture,
		// the bar empties in about half a second: a hit of 50 with deltaTime 0.016 drains 1.6 per
		// frame, about 31 frames.
		float drainRate = racerPlayer.playerGameData.abilityPoints.amountOfMeterWhenHitWithRailgun * (Time.deltaTime * 2.0f);
		if( drainRate > redBarAmount )
		{
			redBarAmount = 0.0f;
		}
		else
		{
			redBarAmount -= drainRate;
		}
		
		float normalizedValue = redBarAmount / racerPlayer.playerGameData.abilityPoints.maxValue;
		psDrainMeter.Value = normalizedValue;
		
		// Clearing the flag when the rate is 0 as well ends DRAIN at once for a zero hit amount,
		// instead of holding it.
		if( redBarAmount == 0.0f || drainRate == 0.0f )
		{
			racerPlayer.playerGameData.abilityPoints.justHitByRailgun = false;
		}
		
		// Charge and trick read 0 during the drain, so only the red bar is shown.
		psTrickMeter.Value = 0.0f;
		psChargeMeter.Value = 0.0f;
	}

    /// <summary>
    /// Finds the meter by object name rather than the HUD path and plays "Dismiss Forward" on the
    /// component found; hide does the same with "Dismiss Back".
    /// </summary>
    public void show() 
	{
		GameObject hud = GameObject.Find( "oobUIAbilityMeter" );
		oobUIAbilityMeter uiAbilityMeter = hud.GetComponent<oobUIAbilityMeter>();
	 	uiAbilityMeter.StartTransition("Dismiss Forward");
    }
	
	public void hide() 
	{
		GameObject hud = GameObject.Find( "oobUIAbilityMeter" );
		oobUIAbilityMeter uiAbilityMeter = hud.GetComponent<oobUIAbilityMeter>();
	 	uiAbilityMeter.StartTransition("Dismiss Back");
    }
	
	/// <summary>
	/// Zeroes all three bars; Update sets them again on its next active frame.
	/// </summary>
	public void ResetMeterValues()
	{
		psTrickMeter.Value = 0.0f;
		psChargeMeter.Value = 0.0f;
		psDrainMeter.Value = 0.0f;
	}
	
	/// <summary>
	/// Redraws an empty meter and zeroes the count, without the effect removal that removeCanister
	/// performs.
	/// </summary>
	public void RemoveAllCanisters()
	{
		ShowCanister(0, maxCanisters);
    	numCanisters = 0;
	}
	
	/// <summary>
	/// Zeroes the count and hides the rings too, so nothing shows until ShowCanister runs again.
	/// </summary>
	private void OnRaceOver()
	{
		numCanisters = 0;
		HideAllCanisters();
	}
	
	public enum FILLSTATES {
		NORMAL = 0,
		TRICK = 1,
		DRAIN = 2
	}
	
	/// <summary>
	/// Reassigned by Update on every active frame.
	/// </summary>
	public FILLSTATES currentState = FILLSTATES.NORMAL;
	
	/// <summary>
	/// Runs only on mobile. The control index picks a screen side and offset: 0 and 1 anchor left
	/// at y 560 and 530, and 2 anchors right at y 200. Any other index re-applies the current
	/// position. The three-slot ring's button is then passed to the racer.
	/// </summary>
	public void SetEZButtonPosition()
	{
		if(!PlayerProfileData.mobile)
		{
			return;
		}
		
		GameObject profileDataObject = GameObject.Find( "PlayerProfileData" );
		if(profileDataObject)
		{
			PlayerProfileData profileData = profileDataObject.GetComponent<PlayerProfileData>();
			EZScreenPlacement screenPlacement = gameObject.GetComponent<EZScreenPlacement>();
			Vector3 placementPosition = screenPlacement.screenPos;
			
			switch( profileData.CurrentPlayer.GetControlIndex() )
			{
				case 0:
					if( screenPlacement != null )
					{
						screenPlacement.relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_LEFT;
						
						placementPosition.x = 190f;
						placementPosition.y = 560f;
					}
					break;
					
				case 1:
					if( screenPlacement != null )
					{
						screenPlacement.relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_LEFT;
						
						placementPosition.x = 190f;
						placementPosition.y = 530f;
					}
					break;
					
				case 2:
					if( screenPlacement != null )
					{
						screenPlacement.relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_RIGHT;
						placementPosition.x = -190f;                
						placementPosition.y = 200f;
					}
					break;
			}
            screenPlacement.screenPos = placementPosition;
            screenPlacement.PositionOnScreenRecursively();
		}		
		
		//Only RacerPlayer has the ability to update the button's position
		if( racerPlayer )
		{
			racerPlayer.SetAbilityButtonPosition(((Component)outerRing3Max).GetComponent<UIButton>());
		}
	}
	
	/// <summary>
	/// Walks all child buttons and bars, including inactive ones, and sets their visibility and
	/// enabled state, plus the renderer for bars. Showing enables every ring and canister, so
	/// ShowCanister then narrows the display back to the right ring and count.
	/// </summary>
	public void HideAbilityMeter(bool hide)
	{
		// Handle buttons
		forceHidden = hide;
		UIButton[] SubComponents = gameObject.GetComponentsInChildren<UIButton>(true);
		foreach(UIButton SubComponent in SubComponents)
		{
         	SubComponent.Hide(hide);
         	SubComponent.enabled = !hide;
		}
		
		// Handle progress bars
		UIProgressBar[] SubBarComponents = gameObject.GetComponentsInChildren<UIProgressBar>(true);
		foreach(UIProgressBar SubBar in SubBarComponents)
		{
         	SubBar.Hide(hide);
         	SubBar.enabled = !hide;
			SubBar.renderer.enabled = !hide;
		}
		
		// Reposition the EZButton
		SetEZButtonPosition();
		
		if( !hide )
		{
			ShowCanister(numCanisters, maxCanisters);
		}
		
		//Only RacerPlayer has the ability to update the button's position
		if( racerPlayer )
		{
			racerPlayer.SetAbilityButtonPosition(((Component)outerRing3Max).GetComponent<UIButton>());
		}
	}
}
