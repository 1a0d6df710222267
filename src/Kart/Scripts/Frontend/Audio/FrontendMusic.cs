/*
 * Plays the intro once on its own AudioSource, then hands over to the body set by SwitchToBody.
 * The body starts when the intro is not playing, either at once or later from Update, and
 * bodyStarted keeps it from starting twice. The disabled setting read from the profile blocks both
 * intro autoplay and body playback, and volume, Stop and SetDisabled are passed on to the body.
 */
using UnityEngine;

// The front end's music theme: its intro plays on this object's AudioSource, then the theme carries on with the
// looping body (FrontendMusicBody) that switches to it.
[RequireComponent(typeof(AudioSource))]
public class FrontendMusic : MonoBehaviour, IMusicPlayer {
	private bool musicDisabled = false;
	private FrontendMusicBody body = null;
	private bool bodyStarted = false;

	void Awake() {
		// Ignoring the listener volume means AudioListener.volume does not change the music.
		gameObject.audio.ignoreListenerVolume = true;
		gameObject.audio.loop = false;

		GameObject pp = GameObject.Find("PlayerProfileData");
		if (pp) {
			PlayerProfileData ppd = pp.GetComponent<PlayerProfileData>();
			if (ppd.isDataReady) {
				musicDisabled = ppd.GetMusicDisabled();
			}
		}
		gameObject.audio.playOnAwake = !musicDisabled;
	}

	public void SwitchToBody(FrontendMusicBody newBody) {
		body = newBody;
		bodyStarted = false;
		body.SetDisabled(musicDisabled);
		if (!gameObject.audio.isPlaying) {
			StartBody();
		}
	}

	void Update() {
		if (body != null && !bodyStarted && !gameObject.audio.isPlaying) {
			StartBody();
		}
	}

	private void StartBody() {
		bodyStarted = true;
		if (!musicDisabled) {
			body.Play(0);
		}
	}

	public float volume {
		get { return gameObject.audio.volume; }
		set {
			gameObject.audio.volume = value;
			if (body != null) {
				body.volume = value;
			}
		}
	}

	public bool IsPlaying() {
		return gameObject.audio.isPlaying || (body != null && body.IsPlaying());
	}

	public void Stop() {
		gameObject.audio.Stop();
		if (body != null) {
			body.Stop();
		}
	}

	public void SetDisabled(bool disabled) {
		musicDisabled = disabled;
		if (disabled) {
			gameObject.audio.Pause();
		}
		if (body != null) {
			body.SetDisabled(disabled);
		}
	}
}
