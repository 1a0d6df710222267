using UnityEngine;

// A tutorial checkpoint: the first time the player drives through it, its message is shown.
public class TutorialCheckpoint : MonoBehaviour
{
	public TutorialInfo msg;
	public bool pauseGame = true;

	private bool m_triggered = false;

	public void Reset()
	{
		m_triggered = false;
	}

	void OnTriggerEnter(Collider other)
	{
		if (!enabled || m_triggered)
		{
			return;
		}

		CarSim cs = other.gameObject.GetComponent<CarSim>();
		if (cs == null || cs.Racer == null || !cs.Racer.IsLocalPlayer())
		{
			return;
		}

		m_triggered = true;
		GameObject msgManagerGo = GameObject.Find("msgManager");
		TutorialManager msgManager = msgManagerGo ? msgManagerGo.GetComponent<TutorialManager>() : null;
		if (msgManager && msg)
		{
			msgManager.PauseAndDisplayMsg(msg, pauseGame);
		}
	}
}
