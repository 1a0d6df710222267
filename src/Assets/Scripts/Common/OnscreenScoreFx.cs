/*
 * Runs the on-screen score and reward particle effects for the race HUD. Awake registers the one
 * instance as a static singleton and OnDestroy clears it. Most public methods ask the FxManager
 * singleton for a UI effect, parent it under a given UI object and tint it. The canister churn
 * effect and the white bar effect are kept in fields so later calls can destroy them. The white
 * bar timers and the ticket drain countdown are checked from Update.
 */
using UnityEngine;

/**********************************************************************************
Onscreen Fx
	- Manages any fx that are shown for the game as it plays onscreen
	- Typically these are filled with particle effects
***********************************************************************************/
public class OnscreenScoreFx : MonoBehaviour {

	int MAX_CANISTERS = 3;
	float ADD_CANISTER_EMIT_TIME = 3.0f;
	float ADD_CANISTER_LIFE_TIME = 4.0f;
	/// <summary>
	/// StartWhiteBar adds these seconds to Time.time to set whitebarFx.emitoff and
	/// whitebarFx.timeout, which Update compares against.
	/// </summary>
	float WHITE_BAR_EMIT_TIME = 5.0f;
	float WHITE_BAR_LIFE_TIME = 6.0f;
	
  /// <summary>
  /// Found lazily by DisplayScore. While it stays null, every call searches the scene again.
  /// </summary>
  private GameObject oobScoreBonus = null;
	CanisterFx canisterFx;
	WhitebarFx whitebarFx;

	/// <summary>
	/// Awake allocates two slots here.
	/// </summary>
	GameObject[] m_coinFX;
	float m_coinFXStopEmitting;
	float m_coinFXTimeout;
	TicketDrainFx m_ticketDrainFx;
	
	/// <summary>
	/// Set in Awake and cleared in OnDestroy. A second instance would overwrite it, and destroying
	/// either instance clears it.
	/// </summary>
	static OnscreenScoreFx sm_Instance = null;
	public static OnscreenScoreFx GetInstance() { return sm_Instance; }	
	
	protected void Awake() {
		sm_Instance = this;
		
		// Clearing the handles here lets RemoveCanisterEffect's checks find nothing to destroy
		// until AddCanisterChurnEffect has run.
		canisterFx.churnFx = null;
		canisterFx.shimmerFx = null;
		
		m_coinFX = new GameObject[2];
	}
	
	protected void OnDestroy() {
		sm_Instance = null;
	}
	
	/// <summary>
	/// Writes text into the first SpriteText under the score bonus panel and starts the panel's
	/// "Bring In Forward" transition. It then requests a popup effect chosen by starPower and hangs
	/// it 25 units below the text. If the panel is never found, the effect is still requested but
	/// stays unparented.
	/// </summary>
	public void DisplayScore(string text, int starPower = 0) {	// star power of 0,1,2
  
	   SpriteText menuText = null;
    //Try and find this thing again if its not there yet
    if (oobScoreBonus == null) {
     oobScoreBonus = GameObject.Find ("oobUIHUD/oobUIRacePanel/oob_ScoreBonus");
    }
    //Print out display panel
    if (oobScoreBonus) {
      UIPanel panel = oobScoreBonus.GetComponent <UIPanel>();
      menuText = oobScoreBonus.GetComponentInChildren <SpriteText>();
      menuText.Text = text;
      panel.StartTransition ( "Bring In Forward" );
    }
  
  	FxManager fxman = FxManager.GetInstance();
		if (fxman != null) {
			GameObject fx = null;
      
      //Picks fx by star power
			switch (starPower) {
				case 0: fx = fxman.m_popupScoreFx1; break;
				case 1: fx = fxman.m_popupScoreFx2; break;
				// Any value other than 0 or 1 falls through to the third popup. For example,
				// starPower 5 or -1 both give m_popupScoreFx3.
				default: 
				case 2: fx = fxman.m_popupScoreFx3; break;
			}
      
			GameObject f = fxman.RequestUIFx(fx);
      
      //Connect particles
			if (f != null && menuText != null) {
				f.transform.parent = menuText.transform;
				f.transform.localPosition = new Vector3(0,-25f,0);
			}			
		}
 }
	
	/// <summary>
	/// Requests two effects, a splash and a shimmer. Each is centred on uiObject and tinted through
	/// its material's "_Tint" vector. An effect the manager does not return is simply skipped.
	/// </summary>
	public void AddAirTrickSplash(GameObject uiObject, Vector4 color) {
		FxManager fxman = FxManager.GetInstance();
		if (fxman == null) { return; }
		
		GameObject f = fxman.RequestUIFx(fxman.m_airTrickSplash);
		if (f) {
			f.transform.parent = uiObject.transform;
			f.transform.localPosition = Vector3.zero;
            f.renderer.material.SetVector("_Tint", color);
		}
		
		GameObject f2 = fxman.RequestUIFx(fxman.m_airTrickSplashShimmer);
		if (f2) {
			f2.transform.parent = uiObject.transform;
			f2.transform.localPosition = Vector3.zero;
            f2.renderer.material.SetVector("_Tint", color);
		}
	}
	
	public void AddRaceOverParticle(GameObject uiObject, Vector4 color) {
		FxManager fxman = FxManager.GetInstance();
		if (fxman == null) { return; }
		
		GameObject f = fxman.RequestUIFx(fxman.m_raceOverParticles);
		if (f) {
			f.transform.parent = uiObject.transform;
			f.transform.localPosition = Vector3.zero;
            f.renderer.material.SetVector("_Tint", color);
		}
	}
	
	/// <summary>
	/// Uses the same splash and shimmer assets, placement and tint as AddAirTrickSplash.
	/// </summary>
	public void AddCanisterSplashEffect(GameObject uiObject, Vector4 color) {
		FxManager fxman = FxManager.GetInstance();
		if (!fxman) { return; }
		
		GameObject f = fxman.RequestUIFx(fxman.m_airTrickSplash);
		if (f) {
			f.transform.parent = uiObject.transform;
			f.transform.localPosition = Vector3.zero;
            f.renderer.material.SetVector("_Tint", color);
		}
		
		GameObject f2 = fxman.RequestUIFx(fxman.m_airTrickSplashShimmer);
		if (f2) {
			f2.transform.parent = uiObject.transform;
			f2.transform.localPosition = Vector3.zero;
            f2.renderer.material.SetVector("_Tint", color);
		}
	}
	
	public void AddCanisterChurnEffect(GameObject uiObject, Vector4 color) {
		FxManager fxman = FxManager.GetInstance();
		if (!fxman) { return; }
		
		// add churning fx
		canisterFx.churnFx = fxman.RequestUIFx(fxman.m_addCanisterChurn);
		if (canisterFx.churnFx) {
			canisterFx.churnFx.transform.parent = uiObject.transform;
			canisterFx.churnFx.transform.localPosition = new Vector3(0,0,-1);
		}
	}
	
	public void RemoveCanisterEffect() {
		FxManager fxman = FxManager.GetInstance();
		if (!fxman) { return; }
		
		// Each handle is passed by ref, and only when it is non-null.
		if (canisterFx.churnFx) { fxman.DestroyUIFx(ref canisterFx.churnFx); }
		if (canisterFx.shimmerFx) { fxman.DestroyUIFx(ref canisterFx.shimmerFx); }
	}
	
	/// <summary>
	/// Restarting a race only clears the canister effects.
	/// </summary>
	public void RestartRace() {
		RemoveCanisterEffect();
	}
	
	/// <summary>
	/// Replaces any running white bar effect with a new one. The new effect's emission is scaled by
	/// incrementalAmount, and a ParticleWhiteBarController gets the box size. An
	/// EZScreenPlacementParticles anchors it to whiteBarObj on the UI camera, and its emit-off and
	/// lifetime timers are started.
	/// </summary>
	public void StartWhiteBar(GameObject whiteBarObj, float incrementalAmount, UIProgressBar whiteBar) {
		FxManager fxman = FxManager.GetInstance();
		if (!fxman) { return; }
		
		// WIDTH if this thing was at 0%
		float whiteBarWidth = whiteBar.width;
		float whiteBarHeight = whiteBar.height;
      
      Vector3 whiteBarTopLeft = whiteBar.TopLeft;
      Vector3 whiteBarBottomRight = whiteBar.BottomRight;
      
      // This is the horizontal span between the bar's corners, used in the y offset below.
      float offsetWhiteBarLeft = whiteBarBottomRight.x - whiteBarTopLeft.x;
      
		// The previous effect is destroyed first, so only one white bar effect is tracked at a
		// time.
		if (whitebarFx.churnFx) { fxman.DestroyUIFx(ref whitebarFx.churnFx); }
		whitebarFx.churnFx = fxman.RequestUIFx(fxman.m_whiteBarFx);
     
		if (whitebarFx.churnFx) {
			whitebarFx.churnFx.transform.parent = whiteBarObj.transform;
			whitebarFx.churnFx.transform.localPosition = Vector3.zero;
			
			// make the particle emitter emit at the correct rate
			whitebarFx.churnFx.particleEmitter.minEmission *= incrementalAmount;
			whitebarFx.churnFx.particleEmitter.maxEmission *= incrementalAmount;						
			
			// adjust particle max and random positions
			ParticleWhiteBarController pwbc = whitebarFx.churnFx.AddComponent<ParticleWhiteBarController>();
			if (pwbc) {
				// Example: bar height 40, width 200, incrementalAmount 0.5. Height becomes 40 ×
				// 0.5 × 0.6 = 12 and width becomes 200 × 0.5 × 0.5 = 50. They are passed in that
				// order, height first.
				float height = whiteBarHeight * 0.5f;
				float width = whiteBarWidth * incrementalAmount * 0.5f;
				height *= 0.6f;
				
				pwbc.SetEmitterboxSize(height, width);
			}
						
			// place the particle system UIwise
			EZScreenPlacementParticles placement = whitebarFx.churnFx.AddComponent<EZScreenPlacementParticles>();
			if (placement) {
				placement.relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.OBJECT;
				placement.relativeTo.vertical = EZScreenPlacement.VERTICAL_ALIGN.OBJECT;
				placement.relativeObject = whiteBarObj.transform;
				
				// Example: width 200, corner span 200, incrementalAmount 0.5 and height 40. That
				// gives y = -200 + 200 - 50 = -50 and x = -20.
				float x = -whiteBarHeight * 0.5f;
				float y = -whiteBarWidth + offsetWhiteBarLeft - whiteBarWidth * incrementalAmount * 0.5f;
            		
				float z = 2.3f;	// magic UI z
        
				placement.screenPos = new Vector3(x, y, z);
				placement.RenderCamera = oobUICamera.Instance.camera;
			}
						
			
			// start a timer on this guy
			whitebarFx.emitoff = Time.time + WHITE_BAR_EMIT_TIME;
			whitebarFx.timeout = Time.time + WHITE_BAR_LIFE_TIME;
			whitebarFx.active = true;
		}
	}
	
	// THIS IS A COUNT DOWN
	public void TicketDrain(GameObject locationObject, int numTickets, float dropRate = 1.0f) {	
		// Clamping keeps 1/dropRate finite. Zero or a negative rate becomes 0.00001, giving a
		// 100000-second interval.
		dropRate = Mathf.Max(dropRate, 0.00001f);
		
		// set counter and timer
		if (numTickets > 0) {
			m_ticketDrainFx.active = true;
			m_ticketDrainFx.ticketsLeft = numTickets;
			m_ticketDrainFx.dropRate = dropRate;
			// Example: dropRate 2 gives invDropRate 0.5, so the next drop is due half a second
			// from now.
			m_ticketDrainFx.invDropRate = 1f / dropRate ;
			m_ticketDrainFx.nextTimeout = Time.time + m_ticketDrainFx.invDropRate;
			// The world position is captured once, so later moves of locationObject do not affect
			// the drain.
			m_ticketDrainFx.location = locationObject.transform.position;
			
			DropTicket();
		}
	}
	
	private void DropTicket() {  
	}
	
	private void HandleTicketDropping() {
		// Polled from every Update. While the drain is active and realtimeSinceStartup has passed
		// nextTimeout, DropTicket runs.
		if (m_ticketDrainFx.active && Time.realtimeSinceStartup > m_ticketDrainFx.nextTimeout) {
			DropTicket();
		}
	}
	
	public void PrizeWheelWinTickets(GameObject locationObject, int numTickets) {
	}
	
	public void PrizeWheelWinCoins(GameObject locationObject, int numCoins, int slot) {
	}
	
	public void PrizeWheelWinXP(GameObject locationObject, int blastSize) {
	}
	
	public void PrizeWheelWinXP2(GameObject locationObject, int blastSize) {
	}
	
	/// <summary>
	/// Plays the same splash and shimmer pair as AddAirTrickSplash, with an untinted white colour.
	/// </summary>
	public void PrizeWheelUnlock(GameObject locationObject) {
		FxManager fxman = FxManager.GetInstance();
		if (fxman == null) { return; }
		
		Vector4 color = Vector4.one;
		GameObject f = fxman.RequestUIFx(fxman.m_airTrickSplash);
		if (f) {
			f.transform.parent = locationObject.transform;
			f.transform.localPosition = Vector3.zero;
            f.renderer.material.SetVector("_Tint", color);
		}
		
		GameObject f2 = fxman.RequestUIFx(fxman.m_airTrickSplashShimmer);
		if (f2) {
			f2.transform.parent = locationObject.transform;
			f2.transform.localPosition = Vector3.zero;
            f2.renderer.material.SetVector("_Tint", color);
		}
	}
	
	void Update () {
		FxManager fxman = FxManager.GetInstance();
		// Without an FxManager this returns before HandleTicketDropping, so ticket polling pauses
		// too.
		if (!fxman) return;
		
		if (whitebarFx.active) {
			// The lifetime check comes first. Once the timeout has passed, the effect is destroyed
			// rather than only having its emission turned off.
			if (Time.time > whitebarFx.timeout) {
				fxman.DestroyUIFx(ref whitebarFx.churnFx);
			}
			else if (Time.time > whitebarFx.emitoff) {
				whitebarFx.churnFx.particleEmitter.emit = false;
			}
			whitebarFx.active = false;
		}
		
		HandleTicketDropping();
	}
}
