/*
 * Plays one-shot UI clips for air tricks and landings. Each kind of clip has its own AudioSource,
 * so different clips can sound together. Awake creates the five sources and must run before
 * PlayClip, which routes the enum value to its clip and source.
 */
using UnityEngine;

public class oobUIAirTricksAudioManager : MonoBehaviour
{
	//global audio clips
	public AudioClip airShowsClip;
	public AudioClip hugeShowsClip;
	public AudioClip massiveShowsClip;
	public AudioClip epicShowsClip;
	public AudioClip goodLandingClip;
	
	//-------------Clips and their corresponding AudioSources-------
	AudioSource airUiSource;
	AudioSource airUiSource2;
	AudioSource airUiSource3;
	AudioSource airUiSource4;
	AudioSource airUiSource5;
	
	/// <summary>
	/// The values map one to one, in declaration order, to the clip fields and the five sources.
	/// </summary>
	public enum AIR_CLIP_ENUM
	{
		AIRSHOWSCLIP,
		HUGESHOWSCLIP,
		MASSIVESHOWSCLIP,
		EPICSHOWSCLIP,
		GOODLANDINGCLIP
	}
	
	/// <summary>
	/// Each source is added only while its field is null, set to play once, not start on awake and
	/// bypass effects.
	/// </summary>
	void Awake()
	{
		if(!airUiSource)
		{
			airUiSource = gameObject.AddComponent<AudioSource>();
			airUiSource.playOnAwake = false;
			airUiSource.loop = false;
			airUiSource.bypassEffects = true;
		}
		
		if(!airUiSource2)
		{
			airUiSource2 = gameObject.AddComponent<AudioSource>();
			airUiSource2.playOnAwake = false;
			airUiSource2.loop = false;
			airUiSource2.bypassEffects = true;
		}
		
		if(!airUiSource3)
		{
			airUiSource3 = gameObject.AddComponent<AudioSource>();
			airUiSource3.playOnAwake = false;
			airUiSource3.loop = false;
			airUiSource3.bypassEffects = true;
		}
		
		if(!airUiSource4)
		{
			airUiSource4 = gameObject.AddComponent<AudioSource>();
			airUiSource4.playOnAwake = false;
			airUiSource4.loop = false;
			airUiSource4.bypassEffects = true;
		}
		if(!airUiSource5)
		{
			airUiSource5 = gameObject.AddComponent<AudioSource>();
			airUiSource5.playOnAwake = false;
			airUiSource5.loop = false;
			airUiSource5.bypassEffects = true;
		}
		
	}
	
	public void PlayClip(AIR_CLIP_ENUM type)
	{
		// Only the first source is stopped, and this happens before the volume check. Nothing new
		// plays while the global listener volume is 0.
		airUiSource.Stop();
		if(AudioListener.volume > 0)
		{
			switch(type)
			{
				case AIR_CLIP_ENUM.AIRSHOWSCLIP:
					airUiSource.PlayOneShot(airShowsClip);
					break;
				case AIR_CLIP_ENUM.HUGESHOWSCLIP:
					airUiSource2.PlayOneShot(hugeShowsClip);
					break;
				case AIR_CLIP_ENUM.MASSIVESHOWSCLIP:
					airUiSource3.PlayOneShot(massiveShowsClip);
					break;
				case AIR_CLIP_ENUM.EPICSHOWSCLIP:
					airUiSource4.PlayOneShot(epicShowsClip);
					break;
				case AIR_CLIP_ENUM.GOODLANDINGCLIP:
					airUiSource5.PlayOneShot(goodLandingClip);
					break;
			}
		}
	}
}
