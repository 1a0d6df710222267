using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays a looping skid sound whose loudness follows Revs, eased over physics steps. Init creates
/// one AudioSource per ground material, and SetSurface picks which of them may sound. Init must run
/// before SetSurface, because the table starts empty and unknown surfaces are ignored.
/// </summary>
public class DratanoSkidAudio : MonoBehaviour {
	
	public float Revs;
	public float MasterVolume = 0.2f;
	
	public int Priority = 200;

	AudioSource PlayingSource;
	
	bool _Active = true;
	public bool Active {
		get {
			return _Active;
		}
		set {
			_Active = value;
			
			if(!_Active && (PlayingSource && PlayingSource.isPlaying)) {
				PlayingSource.Stop ();
			}
		}
	}
	
	Dictionary<GROUND_MATERIAL, AudioSource> sources = new Dictionary<GROUND_MATERIAL, AudioSource>();
	
	public bool Airborne = false;
	
	public void Init () {
		// create skid outputs
		for(int i=0;i< 7; i++) {
			AudioSource source = gameObject.AddComponent<AudioSource>();
			
			// general settings
			source.playOnAwake = false;
			source.clip = (AudioClip) SystemAssets.Load("CarAudio/skidtype_0" + (i+1).ToString());
			source.loop = true;
			source.priority = Priority;
			
			source.pitch = 1;
			
			// 3d settings
			source.rolloffMode = AudioRolloffMode.Linear;
			source.minDistance = 10; 
			source.maxDistance = 100;
			source.dopplerLevel = 0.5f;

			// Source i loads clip skidtype_0(i+1), so key 0 gets skidtype_01 and key 6 gets
			// skidtype_07.
			sources.Add((GROUND_MATERIAL) i, source);
		}
		
		PlayingSource = null;
	}
	
	public void SetSurface(GROUND_MATERIAL s) {
		if(sources.ContainsKey(s)) {
			// Switching stops the old source; the new one starts in Update once the eased volume
			// rises.
			if(PlayingSource != sources[s]) {
				if(PlayingSource && PlayingSource.isPlaying) {
					PlayingSource.Stop();
				}
			
				PlayingSource = sources[s];
			}
		}
	}
	
	void Start () {
	}

	float vol;
	float actualvol;
	void Update () {
		if(_Active) {
			vol = Revs;
			
			if(PlayingSource != null) {
				// volume
				PlayingSource.volume = (Airborne) ? 0 : ((actualvol * MasterVolume));
				
				if(!PlayingSource.isPlaying) {
					// The same 0.01 threshold starts and stops the loop, so when Revs falls to
					// zero the sound stops once the eased level drops under it.
					if(actualvol > 0.01f) {
						PlayingSource.Play();
					}
				}
				else {
					if(actualvol < 0.01f) {
						PlayingSource.Stop();
					}
				}
			}
		}
	}
	
	void FixedUpdate () {
		// Closes 10% of the gap each fixed step: with Revs at 1 from silence, actualvol goes 0.1,
		// 0.19, 0.271.
		actualvol += ((vol-actualvol)*0.1f);
	}
}
