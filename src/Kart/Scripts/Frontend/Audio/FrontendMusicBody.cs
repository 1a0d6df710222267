/*
 * Plays looping menu music from one AudioSource on an object kept across scene loads, and only the
 * first instance survives. Two flags drive it: musicStarted records that playback has been asked
 * for, and musicDisabled blocks any playing. Because of this split, SetDisabled resumes or pauses
 * only once music has been started. At start the body either hands itself to a FrontendMusic
 * object or, when the player profile is ready, applies the profile's music setting and plays.
 */
using UnityEngine;

[AddComponentMenu("milaVel/Audio/MusicFrontendBody")]
[RequireComponent(typeof(AudioSource))]
public class FrontendMusicBody : MonoBehaviour, IMusicPlayer {
	private bool musicDisabled = false;
	private bool musicStarted = false;
	
	private static FrontendMusicBody instance = null;
	void Awake() {
		// A later copy is destroyed at once, so the static instance keeps pointing at the first
		// body.
		if(instance != null) {
			DestroyImmediate(gameObject);
		} else {
			instance = this;
			gameObject.AddComponent<DontDestroyOnLoad>();
			gameObject.audio.playOnAwake = false;
			// Music loudness is set through the volume property alone; the listener volume does
			// not scale it.
			gameObject.audio.ignoreListenerVolume = true;
			gameObject.audio.loop = true;
		}
	}

    void Start() {
        FrontendMusic frontendMusic = GameObject.FindObjectOfType(typeof(FrontendMusic)) as FrontendMusic;
        if (frontendMusic) {
            frontendMusic.SwitchToBody(this);
        } else {
            GameObject pp = GameObject.Find("PlayerProfileData");
            if (pp) {
                PlayerProfileData ppd = pp.GetComponent<PlayerProfileData>();
                // If profile data is not ready yet, nothing is started here and musicStarted stays
                // false.
                if (ppd.isDataReady) {
                    musicStarted = true;

                    SetDisabled(ppd.GetMusicDisabled());
                    if (!musicDisabled)
                        Play(0);
                }
            }
        }
    }
	
	public void Stop() {
		musicStarted = false;
		gameObject.audio.Stop();
	}
	
	public void Play(ulong sampleOffset = 0) {
		musicStarted = true;
		if(!musicDisabled && !gameObject.audio.isPlaying) {
			gameObject.audio.Play();
		}
	}
	
	public void Pause() {
        gameObject.audio.Pause();
	}
	
	public float volume {
		get { return gameObject.audio.volume; }
		set { gameObject.audio.volume = value; }
	}
	
	/// <summary>
	/// Returns the new playing state: a playing track is paused and marked disabled, otherwise
	/// music is re-enabled and played.
	/// </summary>
	public bool TogglePlaying() {
		if(IsPlaying()) {
			Pause();
			musicDisabled = true;
			return false;
		} else {
			musicDisabled = false;
			Play();
			return true;
		}
	}
	
	public void SetDisabled(bool disabled) {
		// Setting the current value again does nothing; a change only pauses or resumes when music
		// has been started, otherwise it just waits for a later Play.
		if(musicDisabled == disabled) return;
		musicDisabled = disabled;
		
		if(musicStarted) {
			if(IsPlaying() && disabled)
				Pause();
			else if(!IsPlaying() && !disabled) {
				Play();
			}
		}
	}
	
	public bool IsPlaying() {
		return gameObject.audio.isPlaying;
	}

    private void onPlayerDataChanged(OnPlayerDataChangedParams dataChangedParams) {
        if (dataChangedParams.playerPersonalDataChanged) {
            GameObject pp = GameObject.Find("PlayerProfileData");
            if (pp) {
                PlayerProfileData ppd = pp.GetComponent<PlayerProfileData>();
                if (ppd.isDataReady) {
                    musicStarted = true;

                    SetDisabled(ppd.GetMusicDisabled());
                    if (!musicDisabled)
                        Play(0);
                }
            }
        }
    }
}
