/*
 * Runs a power-up tutorial on the race scene. Each frame it pins the lap counters and shows the
 * intro message once the main race loop begins. It then steps through stages: the power-up is
 * picked up, half a second passes, a message is shown, and the power-up is used. Each used
 * power-up advances the message choice; after the fourth, the object portal_0 is hidden.
 */
using UnityEngine;

public class TutorialPortalPickup : MonoBehaviour {
	private RaceLogic gameLogic;
	private TutorialManager msgManager;
	
	public TutorialInfo msgPowerUpPortal1;
	public TutorialInfo msgPowerUpPortal2;
	public TutorialInfo msgPowerUpPortal3;
	public TutorialInfo msgPowerUpPortal4;
	
	public TutorialInfo msgIntro;
	
	/// <summary>
	/// Counts finished pickup-and-use cycles; values 3 and above select the fourth message.
	/// </summary>
	int loop;
	bool msgShown;
	int stage;
	bool introMsgShown;
	bool portalDisabled;
	
	private float timer;
	
	GameObject portalObj;

	void ResetVariables () {
		msgShown = false;
		stage = 0;
		loop = 0;
		timer = 0;
		introMsgShown = false;
		ChangeLoadedRoll(99);
		portalDisabled = false;
		// Does nothing until portalObj has been found, which only happens once loop passes 3.
		EnableDisablePortal(true);
	}
	
	void Awake () {
		GameObject messageobj = GameObject.Find("msgManager");
		if (messageobj)
			msgManager = messageobj.GetComponent<TutorialManager>();

		gameLogic = gameObject.GetComponent<RaceLogic>();
		msgShown = false;
		stage = 0;
		loop = 0;
		timer = 0;
		introMsgShown = false;
		ChangeLoadedRoll(99);
		portalDisabled = false;
	}
	
	void DisplayIntroMessage()
	{
		if (introMsgShown)
			return;
		
		if (gameLogic.currentState != RACESTATE.MAINRACELOOP)
			return;
		
		introMsgShown = true;
		
		msgManager.PauseAndDisplayMsg(msgIntro,true);
	}
	
	void ChangeLoadedRoll(int rollNumber)
	{
		GameObject pickups = GameObject.Find("pickups");
		
		// Needs an object named pickups whose children each hold a RacePickup on themselves or a
		// descendant.
		for (int i=0; i<pickups.transform.childCount; i++) {
			Transform childTransform = pickups.transform.GetChild(i);
			if (childTransform) {
				RacePickup p = childTransform.GetComponentInChildren<RacePickup>();
				p.loadedRoll = rollNumber;
			}
		}
	}
	
	void ShowMessage()
	{
		TutorialInfo msgInfo = msgPowerUpPortal1;
		
		if (loop == 0)
			msgInfo = msgPowerUpPortal1;
		else if (loop == 1)
			msgInfo = msgPowerUpPortal2;
		else if (loop == 2)
			msgInfo = msgPowerUpPortal3;
		else	
			msgInfo = msgPowerUpPortal4;
		
		// Keeps the message from showing again until stage 2 clears the flag.
		if (!msgShown) {
			msgManager.PauseAndDisplayMsg(msgInfo, true);
			msgShown = true;
		}
		
	}
	
	void EnableDisablePortal(bool b)
	{
		if (portalObj){
			PortalStatic p = portalObj.GetComponent<PortalStatic>();
			if (p) {
				SkinnedMeshRenderer smr = p.gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
				if (smr)
					smr.enabled = b;
				
				p.gameObject.active = b;
			}
		}
	}

	// Update is called once per frame
	void Update () {
		VehicleInstance view = gameLogic.racerListData[0].racer.VehicleInstance;
		
		if (!view)
			return;
		
		// Needs at least four racers; the laps are rewritten every frame, so lap progress never
		// changes.
		gameLogic.racerListData[0].lapCounter = 1;
		
		gameLogic.racerListData[1].lapCounter = 2;
		gameLogic.racerListData[2].lapCounter = 2;
		gameLogic.racerListData[3].lapCounter = 2;
		
		DisplayIntroMessage();
		
		// After the fourth power-up is used, loop becomes 4, so the next frame hides the portal
		// and stages stop advancing.
		if (loop > 3 && !portalDisabled) {
			portalDisabled = true;
			
			portalObj = GameObject.Find("portal_0");
			EnableDisablePortal(false);
		}
		else
		{
			switch (stage)
			{
			case 0:
				if (view.currentPowerUp != PowerUpType.OOB_POWERUPTYPE_NONE)
					stage = 1;
				break;
				
			case 1: //pause and show message
				{
					timer+=Time.deltaTime;
					
					if (timer >= 0.5f) {
						timer = 0;
						stage = 2;
						ShowMessage();
					}
				}
				break;
				
			case 2: //wait until the power up has been used
				if (view.currentPowerUp == PowerUpType.OOB_POWERUPTYPE_NONE)
				{
					msgShown = false;
					loop++;
					stage = 0;
					ChangeLoadedRoll(99);
				}
				
				break;
			}
		}
	}
	
	void OnTutorialRestart()
	{
		ResetVariables();
	}
}
