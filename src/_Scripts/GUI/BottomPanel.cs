/*
 * Slides the assigned panel in or out by starting its named transitions, for subclasses to call.
 */
using UnityEngine;

public class BottomPanel : MonoBehaviour {

	public UIPanel bottomPanel;
	
	// Use this for initialization
	void Awake () {
	
	}


	protected void ShowFriendsList(){
		bottomPanel.StartTransition("Bring In Forward");
	}
	
	protected void HideFriendsList(){
		bottomPanel.StartTransition("Dismiss Forward");
	}

}
