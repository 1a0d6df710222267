/*
 * Plays a looping surface sound under a vehicle, choosing the clip from the current ground
 * material and shaping pitch and volume from mph. Init parses SoundList into a clip table once.
 * SetSurface only records the material, and Update swaps and restarts the clip when the material
 * changes. Each frame Update then eases the volume toward a target.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Dratano Sounds/Surface Audio")]
public class DratanoSurfaceAudio : MonoBehaviour {
	public string SoundList = "DIRT=Dirt,SAND=Sand,GRASS=Grass,WATER=Water,ROAD=Road,WOOD=Wood";
	/// <summary>
	/// Both this and _Surface start at -1, so nothing plays until SetSurface gives a different
	/// value.
	/// </summary>
	public GROUND_MATERIAL Surface = (GROUND_MATERIAL)(-1);
	
	public float Volume = 0.1f;
	public AudioRolloffMode Rolloff = AudioRolloffMode.Linear;
	public float MinDistance = 10;
	public float MaxDistance = 100;
	public float MaxSpeed = 80;
	public float LowestFrequency = 0.6f;
	public float HighestFrequency = 1.0f;
	public int Priority = 100;
	
	Dictionary<GROUND_MATERIAL, AudioClip> 	SoundTable = new Dictionary<GROUND_MATERIAL, AudioClip>();
	AudioSource Source;
	
	string[] materialNames = {
		"DIRT",
		"SAND",
		"GRASS",
		"WATER",
		"WALL",
		"ROAD",
		"WOOD",
	};
	
	GROUND_MATERIAL _Surface = (GROUND_MATERIAL)(-1);
	float volumeTarget = 0;
	
	public bool initialized;
	public float mph;
	public bool Airborne = false;

	bool _Active = true;
	public bool Active {
		get {
			return _Active;
		}
		set {
			_Active = value;
			
			if(!_Active && (Source && Source.isPlaying)) {
				Source.Stop ();
			}
		}
	}
	
	void Awake () {
	}
	
	// Use this for initialization
	void Start () {
		Init ();
	}
	
	public void Init () {
		if(initialized) return;
		initialized = true;
		
		Source = gameObject.AddComponent<AudioSource>();
		string[] mat = SoundList.Split(',');
		foreach(string m in mat) {
			string[] mm = m.Split('=');
			if(mm.Length == 2) {
				int g;
				// A name maps to its index in materialNames, cast to GROUND_MATERIAL. A name not
				// in the list leaves g at the array length and is skipped, as is any entry without
				// exactly one '='.
				for(g = 0; g < materialNames.Length; g ++) {
					if(materialNames[g] == mm[0]) {
						break;	
					}
				}
				
				if(g < materialNames.Length) {
					AudioClip ac = SystemAssets.Load("Audio/Surface/" + mm[1]) as AudioClip;
					if(ac) {
						// A clip that fails to load leaves that material silent.
						SoundTable.Add((GROUND_MATERIAL)g, ac);
					}
				}
			}
		}
			
		volumeTarget = Volume;
		
		Source.volume = 0;
		Source.rolloffMode = Rolloff;
		Source.minDistance = MinDistance;
		Source.maxDistance = MaxDistance;
	}
	
	public void SetSurface(GROUND_MATERIAL s) {
		Surface = s;
	}
	
	// Update is called once per frame
	void Update () {
		if(!_Active) return;
		
		if(Surface != _Surface) {
			_Surface = Surface;
				
			if(Source) {
				Source.Stop();
				
				if(SoundTable.ContainsKey(Surface)) {
					Source.clip = SoundTable[Surface];
					Source.priority = Priority;
					Source.loop = true;
					Source.Play();
				}
			}
		}
				
		if(Source && Source.isPlaying) {
			// Clamps the public mph field itself. Example: mph 40 with MaxSpeed 80 gives pitch 0.6
			// + 0.5 * 0.4 = 0.8.
			mph = Mathf.Min(mph, MaxSpeed);
			float l = mph / MaxSpeed;
			Source.pitch = LowestFrequency + (l*(HighestFrequency-LowestFrequency));
			float v = Volume;
			// Below 20 mph the volume scales linearly, so 10 mph gives 0.1 * 0.5 = 0.05.
			if(mph < 20) {
				l = mph / 20;
				v *= l;
			}
			
			volumeTarget = (Airborne) ? 0 : v;
			
			// Moves 4 * deltaTime of the gap each frame, about 6.7% at 60 frames per second.
			Source.volume = Source.volume + ((volumeTarget-Source.volume)*4*(Time.deltaTime));
		}
	}
}
