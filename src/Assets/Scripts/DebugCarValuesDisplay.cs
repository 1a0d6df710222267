/*
 * Builds one persistent "debugCarValues" object and, in the DEV environment only, shows the
 * player's car tuning values in red on screen. Create adds the GUIText and this component only
 * when OOB.environment is DEV, so in other environments the object carries just DontDestroyOnLoad.
 * Start looks up RaceLogic once from the "Race" object. Each frame Update toggles display with
 * Right Alt, finds "RacerPlayer" by name, and rebuilds the text from its CarSim values.
 */
using UnityEngine;
public class DebugCarValuesDisplay : MonoBehaviour {
	/// <summary>
	/// Static guard so repeated Create calls return the same object instead of making another.
	/// </summary>
	private static GameObject Instance = null;
	
	bool		shouldShow 		= false;
	
	RaceLogic	rl				= null;
	
	public static GameObject Create() {
		if(Instance == null) {
			Instance = new GameObject("debugCarValues");
			if(OOB.environment == OOB.Environment.DEV) {
				Instance.AddComponent<GUIText>();
				Instance.AddComponent<DebugCarValuesDisplay>();
				// GUIText places itself by viewport coordinates, so this is 65% across and 79% up
				// the screen.
				Instance.transform.position = new Vector3(0.65f, 0.79f, 0);
			}
			Instance.AddComponent<DontDestroyOnLoad>();
		}
		return Instance;
	}
	
	void Start() {
		// rl stays null when Start runs outside a race, and then the race time line is left out
		// for the life of this object.
		if(GameObject.Find("Race") != null)
			rl = GameObject.Find("Race").GetComponent<RaceLogic>();
		if (!guiText) {
			Debug.Log("DebugCarValuesDisplay needs a GUIText component!");
			enabled = false;
			return;
		}
	}
	
	void Update() {
		// Outside DEV the display is forced off, which clears the text every frame.
		if(OOB.environment != OOB.Environment.DEV) {
			shouldShow = false;
		}
		// toggling the display, for keyboard
		else if(Input.GetKeyDown(KeyCode.RightAlt)) 
			shouldShow = !shouldShow;
		
		if(shouldShow) {		
			GameObject player = GameObject.Find("RacerPlayer");
			RacerPlayer playerRacer = null;
			CarSim playerCar = null;
			if(player != null) {
				playerRacer = player.GetComponent<RacerPlayer>();
				if(playerRacer != null) {
					playerCar = playerRacer.VehicleInstance.Vehicle.GetComponent<CarSim>();
					if(playerCar != null) {
						string newText = "Player current top speed(mph) is : ";
						// Example: a topSpeed of 40 m/s shows as about 89.48.
						newText += playerCar.carSimTuneValues.topSpeed * 2.2369363f;//mps to mph
						newText += "\nplayer drag vector is : ";
						newText += playerCar.carSimTuneValues.dragMultiplier;
						newText += "\nplayer speed is : ";
						newText += playerCar.carVelocityMph;
						if(rl != null) {
							newText += "\nrace time is : ";
							newText += rl.raceTimer;
						}
						
						guiText.text = newText;
	
						guiText.material.color = Color.red;
					}
				}
			}
		}
		else
			guiText.text = string.Empty;
	}
}
