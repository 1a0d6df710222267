/*
 * Freezes the game clock and pauses audio on Pause, and Unpause puts back the earlier time scale.
 * The volume is kept apart, so a SetVolume call during a pause only takes effect once sound is
 * restored.
 */
using UnityEngine;

// Pauses the race (time and sound) while the pause/options menus or popups are up.
public class PauseGame : MonoBehaviour
{
	private bool m_isGamePaused = false;
	private float m_timeScaleBeforePause = 1.0f;
	private float m_volume = 1.0f;

	public bool isGamePaused
	{
		get { return m_isGamePaused; }
	}

	void Awake()
	{
		m_volume = AudioListener.volume;
	}

	public void Pause()
	{
		if (m_isGamePaused)
		{
			return;
		}
		m_isGamePaused = true;
		// The scale is saved so that a slowed or sped-up game resumes at the same rate rather than
		// at 1.
		m_timeScaleBeforePause = Time.timeScale;
		Time.timeScale = 0.0f;
		AudioListener.pause = true;
	}

	public void Unpause(bool restoreSound)
	{
		if (!m_isGamePaused)
		{
			return;
		}
		m_isGamePaused = false;
		Time.timeScale = m_timeScaleBeforePause;
		// With restoreSound false, time resumes but the audio stays paused.
		if (restoreSound)
		{
			AudioListener.pause = false;
			AudioListener.volume = m_volume;
		}
	}

	public void SetVolume(float volume)
	{
		m_volume = volume;
		if (!m_isGamePaused)
		{
			AudioListener.volume = volume;
		}
	}

	void OnDestroy()
	{
		if (m_isGamePaused)
		{
			Time.timeScale = m_timeScaleBeforePause;
			AudioListener.pause = false;
		}
	}
}
