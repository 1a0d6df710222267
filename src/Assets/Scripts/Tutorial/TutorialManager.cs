/*
 * Each call loads a fresh popup with one OK button wired to CloseMsg, and can pause the Race
 * object's PauseGame. CloseMsg undoes only a pause this manager set itself.
 */
using UnityEngine;

// Shows the tutorial messages of a tutorial race in a popup; the race waits (paused or not) until the player closes it.
public class TutorialManager : MonoBehaviour
{
	/// <summary>
	/// True while a message is open; a new message closes the current one first.
	/// </summary>
	public bool printMsg = false;

	private oobUIPopup m_popup = null;
	private PauseGame m_pauseGame = null;
	private bool m_pausedByUs = false;

	public void PauseAndDisplayMsg(TutorialInfo info)
	{
		PauseAndDisplayMsg(info, true);
	}

	public void PauseAndDisplayMsg(TutorialInfo info, bool shouldPause)
	{
		if (info == null)
		{
			return;
		}
		DisplayMsg(info.msgTitle, info.tutorialMsg, shouldPause);
	}

	public void PauseAndDisplayMsg(string title, string msg)
	{
		DisplayMsg(title, msg, true);
	}

	public void DisplayEndofRaceTutorialMsg(TutorialInfo info, bool shouldPause)
	{
		if (info == null)
		{
			return;
		}
		DisplayMsg(info.msgTitle, info.tutorialMsg, shouldPause);
	}

	private void DisplayMsg(string title, string msg, bool shouldPause)
	{
		if (printMsg)
		{
			// Closing first lifts any pause this manager set, so the new message can pause again
			// and still undo it on close.
			CloseMsg();
		}

		printMsg = true;
		Logger.AddMessage("TutorialManager: " + title + " / " + msg, Logger_Message.ePriority.MEDIUM);

		if (shouldPause)
		{
			GameObject race = GameObject.Find("Race");
			m_pauseGame = race ? race.GetComponent<PauseGame>() : null;
			// Pauses only a game that is not already paused, and records that it did, so CloseMsg
			// never lifts someone else's pause.
			if (m_pauseGame && !m_pauseGame.isGamePaused)
			{
				m_pauseGame.Pause();
				m_pausedByUs = true;
			}
		}

		Object loadedResource = SystemAssets.Load("UI/Common/oobUIPopup");
		GameObject boxObj = loadedResource ? Instantiate(loadedResource, Vector3.zero, Quaternion.identity) as GameObject : null;
		if (boxObj)
		{
			boxObj.name = "oobUIPopup";
			m_popup = boxObj.GetComponent<oobUIPopup>();
			m_popup.SetupComponents(oobUIPopup.BUTTON_CONFIG.ONE_BUTTON, true);
			m_popup.SetTitleFromKey(title);
			m_popup.SetTextFromKey(msg);
			m_popup.SetButton1LabelFromKey("OK");
			m_popup.SetButton1Action(CloseMsg);
			m_popup.closeWhenClicked = true;
		}
	}

	// the player closed the message
	public void CloseMsg()
	{
		printMsg = false;
		// Only the reference is dropped; the popup closes itself on click through
		// closeWhenClicked.
		m_popup = null;
		if (m_pausedByUs && m_pauseGame)
		{
			m_pauseGame.Unpause(true);
		}
		m_pausedByUs = false;
	}

}
