using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[AddComponentMenu("milaVel/Audio/MusicRace")]
public class RaceMusic : MonoBehaviour, IMusicPlayer
{
    public AudioSource musicSource;
    private float originalVolume = 1f;

    public AudioHighPassFilter filter;
    private FrontendMusic frontendLoop;

    private bool musicDisabled = false;

    public AudioClip flybyLoop;
    private AudioClip mainLoop;

    void Awake()
    {
        // load the users music setting
        GameObject profile = GameObject.Find("PlayerProfileData");
        if (profile)
        {
            PlayerProfileData profileData = profile.GetComponent<PlayerProfileData>();
            musicDisabled = profileData.GetMusicDisabled();
        }

        musicSource = gameObject.audio;
        if (musicSource != null)
        {
            originalVolume = musicSource.volume;
        }

        // Give priority over sfx sources (this is set here rather than in the prefab because there is some bizarro bug
        // in unity5 that breaks spatialBlend when the source is constructed from a prefab
        musicSource.priority = 2;

        // Fades out any front end music that is still playing from anywhere in the program
        FadeOutAnyPlayingFrontendMusic();

        // remember the clip that we assume was assigned
        mainLoop = musicSource.clip;

        // add a filter to the music
        filter = gameObject.AddComponent<AudioHighPassFilter>();
        filter.cutoffFrequency = 0f;

        // When we actually play depends on the user's setting. Given that we use settings per controller, we don't know if we should
        // play or not until we have assigned a Player
        audio.playOnAwake = !musicDisabled;
    }

    public static void FadeOutAnyPlayingFrontendMusic()
    {
        FrontendMusic frontEndMusic = (FindObjectOfType(typeof(FrontendMusic)) as FrontendMusic);
        // WARNING: THIS SHOULD ONLY BE FALLBACK!!!! THEMES FOR CAR SELECTION AND GARAGE SHOULD ALL USE 
        // THE TOP-LEVEL, CARBODY BASED THEME: frontendMusic.
        FrontendMusicBody frontEndMusicBody = (FindObjectOfType(typeof(FrontendMusicBody)) as FrontendMusicBody);

        if (frontEndMusic != null)
        {
            frontEndMusic.StartCoroutine(FadeDownAndDestroyAudioSource(frontEndMusic, frontEndMusicBody));
        }
        else if (frontEndMusicBody != null)
        {
            frontEndMusicBody.StartCoroutine(FadeDownAndDestroyAudioSource(frontEndMusicBody, null));
        }
    }

    public void StartFlyby()
    {
        if (musicSource != null && flybyLoop != null)
        {
            musicSource.clip = flybyLoop;
            musicSource.volume = originalVolume;
            musicSource.loop = true;
            musicSource.ignoreListenerVolume = true;
            Play();
        }
    }

    public void StartCountdown()
    {
        // fade down the intro music
        if (musicSource != null && musicSource.isPlaying)
        {
            FadeAudio.Do(musicSource, EZAnimation.ANIM_MODE.To, 0f, EZAnimation.linear, 1f, 0f, null, new EZAnimation.CompletionDelegate(IntroFadedOut));
        }
    }

    void IntroFadedOut(EZAnimation anim)
    {
        musicSource.Stop();
    }

    public void StartRace()
    {
        if (musicSource != null && !musicSource.isPlaying)
        {
            musicSource.clip = mainLoop;
            musicSource.volume = originalVolume;
            musicSource.loop = true;
            musicSource.ignoreListenerVolume = true;
            Play();
        }
    }

    public void EndOfRace()
    {
        if (musicSource != null)
        {
            musicSource.loop = false;
            musicSource.volume *= .75f;
        }
    }

    public void Stop()
    {
        if (musicSource != null)
        {
            musicSource.Stop();
        }
    }

    public void Play()
    {
        if (musicSource != null && !musicDisabled)
        {
            musicSource.Play();
        }
    }

    public void Pause()
    {
        if (musicSource != null)
        {
            musicSource.Pause();
        }
    }

    public void Resume()
    {
        if (musicSource != null)
        {
            musicSource.Play();
        }
    }

    public bool TogglePlaying()
    {
        if (IsPlaying())
        {
            Pause();
            musicDisabled = true;
            return false;
        }
        else
        {
            musicDisabled = false;
            Play();
            return true;
        }
    }
    public void SetDisabled(bool disabled)
    {
        if (musicDisabled != disabled)
        {
            musicDisabled = disabled;
            if (IsPlaying() && disabled)
            {
                Pause();
            }
            else if (!disabled)
            {
                Play();
            }
        }
    }

    public float volume
    {
        get { return musicSource.volume; }
        set { musicSource.volume = value; }
    }

    public bool IsPlaying()
    {
        return musicSource.isPlaying;
    }
    private static IEnumerator FadeDownAndDestroyAudioSource(MonoBehaviour music, MonoBehaviour musicBody)
    {
        IMusicPlayer musicPlayer = music as IMusicPlayer;

        float fadeStartTime = Time.realtimeSinceStartup;
        float fadeStartVolume = 0f;
        if (musicPlayer != null)
            fadeStartVolume = musicPlayer.volume;

        while (musicPlayer != null && musicPlayer.IsPlaying())
        {
            float volume;

            volume = fadeStartVolume - ((Time.realtimeSinceStartup - fadeStartTime) / 0.5f);
            if (volume > 0)
            {
                musicPlayer.volume = volume;
                yield return null;
            }
            else
            {
                musicPlayer.Stop();
            }
        }

        if (music != null && music.gameObject != null)
            Destroy(music.gameObject);
        if (musicBody != null && musicBody.gameObject != null)
        {
            Destroy(musicBody.gameObject);
        }
    }
}
