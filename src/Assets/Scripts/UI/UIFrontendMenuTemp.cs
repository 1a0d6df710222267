/*
 * Draws an immediate-mode front-end menu that picks one of three views on every OnGUI pass: a
 * readme viewer while readme text is shown, a list of track buttons, or a loading label once a
 * track download has begun. Awake starts the readme download, and only its success switches to the
 * readme view. Picking a track starts that scene's bundle with a shared race bundle as its
 * requirement, and the loading view starts the level load once nothing is left waiting.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class UIFrontendMenuTemp : MonoBehaviour {
	public int BORDER = 264;
	Vector2 scrollPosition = Vector2.zero;
	
	public Texture backgroundTexture;
	public Texture logoTexture;
	
	public GUISkin FrontEndSkin;
	public GUIStyle buttonOverStyle;
	public GUIStyle buttonNormalStyle;
	public int MENU_LABEL_WIDTH = 1600;
	public int MENU_LABEL_HEIGHT = 70;
	
	float logoYPos = -64;
	bool showingReadme = false;
	string readmeText = null;
	
	float buttonAlpha = 0.0f;
	
	SystemAssetBundleTree raceDownload = null;
	bool startedFinalLoad = false;
	
	void Awake() {
		raceDownload = null;
		startedFinalLoad = false;
		
		StartCoroutine(DownloadReadme());
	}
	
	void Update () {
	}
			
	void OnGUI () {
        GUI.skin = FrontEndSkin;
		
		// background is fullscreen
		GUI.DrawTexture (new Rect(0,0,Screen.width,Screen.height),backgroundTexture);
		
		// logo
		if(logoYPos < BORDER) {
			// Moves 2% of the remaining gap on each OnGUI call, so the logo eases in; from -64
			// with BORDER 264 the first step is 328 * 0.02 = 6.56.
			logoYPos += ((float)BORDER - logoYPos) * 0.02f;
		}
		else {
			logoYPos = BORDER;
		}
		// Logo opacity follows buttonAlpha, which each view below eases toward its own target.
		GUI.color = new Color(1.0f,1.0f,1.0f,buttonAlpha);
		GUI.DrawTexture (new Rect(BORDER,logoYPos,Screen.width-BORDER,192),logoTexture);
		GUI.color = new Color(1.0f,1.0f,1.0f,buttonAlpha);
		
		// readme
		GUIStyle style = buttonNormalStyle;
        if(showingReadme) {
			// Eases alpha 1% of the gap toward 0.1 per call, dimming the logo and the track labels
			// drawn next with the same color.
			buttonAlpha += (0.1f - buttonAlpha)*0.01f;
			
			Rect ButtonRect = new Rect(Screen.width - MENU_LABEL_WIDTH - 10, 220,MENU_LABEL_WIDTH, MENU_LABEL_HEIGHT);
			
			string[]races = new string[2];
			races[0]="Test Track";
			races[1] = "Grey Box Track";
			foreach(string race in races) {
				GUI.Button(ButtonRect,race,buttonNormalStyle);
				ButtonRect.y+=MENU_LABEL_HEIGHT;
			}
			
			GUI.color = new Color(1,1,1,1.0f);
			//TextArea Node
			Rect rect = new Rect(0,0,Screen.width - 40,2000);
			// The content rect is a fixed 2000 pixels tall, so the scroll range does not depend on
			// the readme's length.
			scrollPosition = GUI.BeginScrollView(new Rect(20,20,Screen.width - 20,Screen.height-MENU_LABEL_HEIGHT), scrollPosition, rect);
			GUI.TextArea(rect,readmeText);
			GUI.EndScrollView();
			
			ButtonRect = new Rect(Screen.width/2-MENU_LABEL_WIDTH/2,Screen.height - MENU_LABEL_HEIGHT/2 - 10,MENU_LABEL_WIDTH, MENU_LABEL_HEIGHT);
            // GUI.Button takes a single style, so hover is found by testing the mouse position by
            // hand; style goes back to normal after each button.
            if(ButtonRect.Contains(Event.current.mousePosition)) {
				style = buttonOverStyle;
			}
			if(GUI.Button(ButtonRect,"Done",style)) {
				showingReadme = false;
			}
        }
		// real menu
		else if (raceDownload==null) {
			
			// Eases alpha toward full opacity while the track list shows.
			buttonAlpha += (1.0f - buttonAlpha)*0.01f;
			
			Rect ButtonRect = new Rect(Screen.width - MENU_LABEL_WIDTH - 10, 220,MENU_LABEL_WIDTH, MENU_LABEL_HEIGHT);
			
	        if(ButtonRect.Contains(Event.current.mousePosition)) {
				style = buttonOverStyle;
			}
			// level 1
			if(GUI.Button(ButtonRect,"Test Track", style)) {
				// Assigning raceDownload switches the next OnGUI pass to the loading view, so
				// later clicks are no longer drawn.
				raceDownload =	SystemAssets.StartDownloadBundle("Scene_Test_Alex_RaceLogic",false, true,false,false,true);
				raceDownload.AddRequirement(SystemAssets.StartDownloadBundle("oob_RaceCommon",false, true,false,false,true));
				StartCoroutine(raceDownload.WaitForDownload());
			}		
			style=buttonNormalStyle;
			
			// level 2
			ButtonRect.y+=MENU_LABEL_HEIGHT;
	        if(ButtonRect.Contains(Event.current.mousePosition)) {
				style = buttonOverStyle;
			}
			if(GUI.Button(ButtonRect,"Grey Box Track",style)) {
				raceDownload =	SystemAssets.StartDownloadBundle("Sam_Level_Test",false, true,false,false,true);
				raceDownload.AddRequirement(SystemAssets.StartDownloadBundle("oob_RaceCommon",false, true,false,false,true));
				StartCoroutine(raceDownload.WaitForDownload());
			}
			style=buttonNormalStyle;
			
			ButtonRect.y+=MENU_LABEL_HEIGHT;
	        if(ButtonRect.Contains(Event.current.mousePosition)) {
				style = buttonOverStyle;
			}
			if(GUI.Button(ButtonRect,"Grey Box Race1",style)) {
				raceDownload =	SystemAssets.StartDownloadBundle("Sam_GB_Race_1",false, true,false,false,true);
				raceDownload.AddRequirement(SystemAssets.StartDownloadBundle("oob_RaceCommon",false, true,false,false,true));
				StartCoroutine(raceDownload.WaitForDownload());
			}}
		// while downloading
		else {
			Rect ButtonRect = new Rect(Screen.width/2-MENU_LABEL_WIDTH/2,220,MENU_LABEL_WIDTH, MENU_LABEL_HEIGHT);
					GUI.Label(ButtonRect,"...Loading...",style);
			
			// startedFinalLoad makes the level load start only once, even though OnGUI keeps
			// running this branch.
			if(raceDownload.NumWaitingToDownload==0 && !startedFinalLoad) {
					startedFinalLoad = true;
					raceDownload.LoadLevelAsync();
			}
		}
	}
	
	/// <summary>
	/// On a failed request it only logs, so readmeText stays null and the menu stays on the track
	/// list.
	/// </summary>
	IEnumerator DownloadReadme() {
	
	    // figure out complete readme URL
	    string fullurl = SystemAssets.GetFullPath("README.txt");
		Debug.Log("Readme path=" + fullurl);
		
		WWW request = new WWW(fullurl);
	    yield return request;
		
	    if (request.error != null)
	        Debug.Log(request.error);
	    else
		{
	    // Get downloaded readme text
		    readmeText = request.text;
			showingReadme = true;
		}
	}
}
