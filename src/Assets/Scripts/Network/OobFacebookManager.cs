/*
 * Holds pending Facebook app requests: plain classes that JSON is deserialized into, and
 * FacebookAppRequest, which copies its values from either those classes or a raw dictionary.
 * OobFacebookManager is a MonoBehaviour that shows a "connecting" popup. A coroutine waits for one
 * second and then, unless a login is being processed, shows a connected or failed message based on
 * IsSessionValid. The popup is closed at the end in every case where it still exists.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
#pragma warning disable 618

// json data returned by facebook for pending requests
[System.Reflection.ObfuscationAttribute(Exclude=true)]
public class FacebookAppRequestJson {
	public string id;
	public string data;
	public FacebookAppRequestUser to;
	public FacebookAppRequestUser from;

	public class FacebookAppRequestUser {
		public string name;
		public string id;
	}
}

[System.Reflection.ObfuscationAttribute(Exclude=true)]
public class FacebookAppRequestArrayJson {
	public FacebookAppRequestJson[] data;
};

// app request for pending invites
public class FacebookAppRequest {
	public string id { get; protected set; }
	public string fromName { get; protected set; }
	public string fromId { get; protected set; }
	public string toId { get; protected set; }
	public string data { get; protected set; }

	/// <summary>
	/// The "id" key must be present; "from", "to" and "data" are optional, and when one is missing
	/// the matching properties keep their earlier values. A value of the wrong type makes its cast
	/// throw.
	/// </summary>
	public void SetValues (System.Collections.IDictionary fbData) {
		id = (string)fbData["id"];
		if (fbData.Contains("from")) {
			System.Collections.IDictionary fromData = (System.Collections.IDictionary)fbData ["from"];
			fromName = (string)fromData ["name"];
			fromId = (string)fromData["id"];	
		}
		if (fbData.Contains("to")) {		
			System.Collections.IDictionary toData = (System.Collections.IDictionary)fbData ["to"];
			toId = (string)toData ["id"];
		}
		if (fbData.Contains("data")) {
			data = (string)fbData["data"];	
		}
	}

	/// <summary>
	/// When from or to is null, the matching properties are left unchanged, but data is always
	/// copied, even when it is null.
	/// </summary>
	public void SetValues (FacebookAppRequestJson jsonData) {
		id = jsonData.id;
		if (jsonData.from!=null) {
			fromName = jsonData.from.name;
			fromId = jsonData.from.id;	
		}
		if (jsonData.to!=null) {		
			toId = jsonData.to.id;
		}
		data = jsonData.data;
	}
}

public class OobFacebookManager : MonoBehaviour {
	public OobFacebookManager () {}

	/// <summary>
	/// When this is true, the coroutine skips the connected or failed message and closes the popup
	/// after the first wait.
	/// </summary>
	bool currentlyProcessingLogin = false;

	public void StartLogin() {
	}
	

	public bool IsSessionValid() {
		return false;
	}

	public void StartLogout () {
	}

	public void RefreshMeAndFriends () {
	}

	public void DeleteAppRequest (FacebookAppRequest request) {
	}

	public void PostBlanketInvite(){
	}

	public void PostSpecificNewUserInvite(String userId, String message, String data) {
	}

	public void SendMessageToExistingUser(String userId) {
	}

	public void FacebookLoginPressed () {
	}

	public void FacebookLogoutPressed () {
	}

	public static void FacebookInvitePostFailedPopup () {
	}

	#region "show/hide FB connecting panel"
	public void ShowFBConnectingPanel () {
		// Started through the shared runner from OOB.GetCoroutineRunner, passing this manager so
		// the coroutine can read its state.
		OOB.GetCoroutineRunner().StartCoroutine(OobFacebookManager.ShowAndHideFBConnectingPanel(this));
	}
	
	/// <summary>
	/// The popup stays open for 1 second when the message is skipped, 1.5 seconds on a valid
	/// session (1 + 0.5), and 2.5 seconds on failure (1 + 1.5).
	/// </summary>
	protected static IEnumerator ShowAndHideFBConnectingPanel (OobFacebookManager oobFacebookManager) {

		UnityEngine.Object t = SystemAssets.Load("UI/Common/oobUIPopup");
		
		GameObject popupGO = Instantiate(t, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
		popupGO.name = "oobUIPopup_Waiting";
		oobUIPopup popup = popupGO.GetComponent<oobUIPopup>();
		popup.SetDestroyOnLoad(true);
		popup.SetupComponents (oobUIPopup.BUTTON_CONFIG.NO_BUTTONS, true);
		popup.SetTitleFromKey ("crewlist_fbconnect");
		popup.SetTextFromKey ("crewlist_fbconnecting");
	
		yield return new WaitForSeconds(1);
		
		// Unity objects that have been destroyed compare equal to null, so these checks cover a
		// manager or popup that was destroyed during the wait.
		if(oobFacebookManager != null 
		   && !oobFacebookManager.currentlyProcessingLogin
		   && popup != null) {
			if(oobFacebookManager.IsSessionValid()) {
				popup.SetTextFromKey ("crewlist_fbconnected");
				yield return new WaitForSeconds(0.5f);
			} else {
				popup.SetTextFromKey ("crewlist_fbfailedconnection");
				yield return new WaitForSeconds(1.5f);
			}
		}
		
		
		
		// This is checked again because the popup may have been destroyed during the second wait.
		if(popup != null) {
			popup.CloseBox();
		}
	}
	#endregion
}
