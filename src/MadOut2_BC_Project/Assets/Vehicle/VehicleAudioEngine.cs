using System;
using UnityEngine;

[Serializable]
public class EngineLoop
{
	public AudioClip clip;
	public float unpitchedRpm;			// Rpm at which the clip plays at its natural pitch
	public float upperRpm;				// Highest rpm this loop covers
	public bool powerOnOnly;			// Only fade into this loop while the throttle is pressed
	public float maxMixAmount;
}

[RequireComponent(typeof(VehicleAudio))]
public class VehicleAudioEngine : MonoBehaviour
{
	public EngineLoop[] engineLoops;
	public float minDistance = 10.0f;	// Distance from the sound source to hear the audio at full volume
	public float maxDistance = 100.0f;	// The maximum distance from the audio source that sound will still be heard
	public float masterVolume = 0.3f;	// Master volume for all the motor loop audio, so it can be set and lowered easily
	public bool tuning;
	public float tuning_rpmOverride;
	public float tuning_crossfadeOverride;
	[NonSerialized]
	public bool useLightweightAudio;
	[NonSerialized]
	public float rpm;					// Vehicle engine RPM passed in from the car physics scripts
	[NonSerialized]
	public float throttle;				// Vehicle throttle amount, passed in from the car physic scripts
	
	public float gearChangeTime = 0.75f;
	public float loopTransitionSpeed = 0.3f;	// Speed to transition between audio loops, lower = slower transition, 1 = instant
	public float loopTransitionSpeedUp = 5.0f;
	
	float smoothedRpm;					// Vehicle engine RPM smoothed over several frames
	float changeGearTimer;				// Counts down the time that the gear changing animation effect is active
	float crossfade;					// 0 = only lower rpm loop, 1 = only higher rpm loop, 0.5 = middle of the two
	AudioSource[] activeSources;		// The two audio sources currently holding audio loops in, at any one time
	int[] activeLoops;					// Audio loop indexes for the two currently active loops
	bool ignitionDone;					// Used for ignition cough
	
	public void ChangeGear(Int32 newGear) {
		changeGearTimer = gearChangeTime;
	}
	
	void Awake()
	{
		// Create audio sources for the two audio sources. When one is fading out, the other is fading in, and vice versa
		activeSources = new AudioSource[2];
		activeSources[0] = gameObject.AddComponent<AudioSource>();
		activeSources[1] = gameObject.AddComponent<AudioSource>();
		// Configure audio sources
		activeSources[0].minDistance = minDistance;
		activeSources[0].maxDistance = maxDistance;
		activeSources[1].minDistance = minDistance;
		activeSources[1].maxDistance = maxDistance;
		activeSources[0].rolloffMode = AudioRolloffMode.Linear;
		activeSources[1].rolloffMode = AudioRolloffMode.Linear;
		activeSources[0].volume = 0.0f;
		activeSources[1].volume = 0.0f;
		activeSources[0].playOnAwake = false;
		activeSources[1].playOnAwake = false;
		activeSources[0].loop = true;
		activeSources[1].loop = true;
		activeSources[0].dopplerLevel = 0.0f;
		activeSources[1].dopplerLevel = 0.0f;
		
		// Setup default audio loops
		activeLoops = new int[2];
		activeLoops[0] = -2;
		activeLoops[1] = -1;
		
		smoothedRpm = 500;
		
		ignitionDone = false;
	}
	
	void Update()
	{
		smoothedRpm += (rpm-smoothedRpm)*0.1f;
		
		// Play ignition cough on the first frame
		if(!ignitionDone)  {
			ignitionDone = true;
			SwitchLoops(0);
			return;
		}
		
		CalculateSourceVolumes(smoothedRpm, throttle);
	}
	
	// Calculate audio source pitchs and volumes, to hit the rpm and values passed in
	void CalculateSourceVolumes(float rpm, float throttle)
	{
		if(tuning) {
			rpm = tuning_rpmOverride;
		}
		
		bool highestLoop = activeLoops[1] >= engineLoops.Length-1;
		bool lowestLoop = activeLoops[0] == 0;
		
		EngineLoop lowerLoop = engineLoops[activeLoops[0]];
		EngineLoop higherLoop = engineLoops[activeLoops[1]];
		
		// If the engine is going up through the gears, switch to using loops for higher rpms
		if(!highestLoop && rpm > higherLoop.upperRpm) {
			SwitchLoops (activeLoops[1]);
			lowerLoop = engineLoops[activeLoops[0]];
			higherLoop = engineLoops[activeLoops[1]];
		}
		// If the engine is going down through the gears, switch to using loops for lower rpms
		else if(!lowestLoop && rpm < engineLoops[activeLoops[0]-1].upperRpm) {
			SwitchLoops(activeLoops[0]-1);
			lowerLoop = engineLoops[activeLoops[0]];
			higherLoop = engineLoops[activeLoops[1]];
		}
		
		// Crossfade between the higher and lower pitch loops
		if(rpm > lowerLoop.upperRpm && (!higherLoop.powerOnOnly || throttle > 0.5f)) {
			crossfade += Time.deltaTime*loopTransitionSpeedUp;
			if(crossfade > 1.0f) {
				crossfade = 1.0f;
			}
		}
		else {
			crossfade -= Time.deltaTime*loopTransitionSpeed;
			if(crossfade < 0.0f) {
				crossfade = 0.0f;
			}
		}
		
		// Pitch for each sample is given, and current rpm is used to provide a pitch multiplier on the base pitches of each sample
		float loweragePitchScale = (rpm/lowerLoop.unpitchedRpm);
		float higherPitchScale = (rpm/higherLoop.unpitchedRpm);
		
		// Limit rpm, so it doesn't go any higher than the highest loop number
		if(highestLoop && rpm > higherLoop.upperRpm) {
			rpm = higherLoop.upperRpm;
		}
		
		if(tuning) {
			crossfade = tuning_crossfadeOverride;
		}
		
		float loweragePitchAmount = 1.0f - crossfade;
		float lowerMixAmount = loweragePitchAmount * lowerLoop.maxMixAmount + crossfade * (1.0f - higherLoop.maxMixAmount);
		float higherMixAmount = crossfade * higherLoop.maxMixAmount + loweragePitchAmount * (1.0f - lowerLoop.maxMixAmount);
		
		if(changeGearTimer > 0.0f) {
			// Calculate percentage complete, at 50% engine power is lowered to 0%, then it goes back up to 100% again at the end
			float percentageCompleteScaled = 0.5f + 0.5f*(gearChangeTime-changeGearTimer) / gearChangeTime;
			lowerMixAmount *= percentageCompleteScaled;
			higherMixAmount *= percentageCompleteScaled;
			changeGearTimer -= Time.deltaTime;
		}
		
		// Calculate lower loop volume and pitch a, while filtering insignificant variations to save on processing power
		activeSources[0].volume = lowerMixAmount * masterVolume;
		float currPitch = loweragePitchScale;
		if(Mathf.Abs(activeSources[0].pitch - currPitch) > 0.01f) {
			activeSources[0].pitch = currPitch;
		}
		
		// Calculate higher loop volume and pitch b, while filtering insignificant variations to save on processing power
		activeSources[1].volume = higherMixAmount * masterVolume;
		currPitch = higherPitchScale;
		if(Mathf.Abs(activeSources[1].pitch - currPitch) > 0.01f) {
			activeSources[1].pitch = currPitch;
		}
	}
	
	void SwitchLoops(int firstLoopIndex)
	{
		// If the index is the same as before, don't need to do anything
		if(activeLoops[0] == firstLoopIndex) {
			return;
		}
		
		// If we were on the highest loop, and now jumping back to the first loop, don't use the highest loop, because
		// it would be the same loop, so stick to the first loop.
		if(firstLoopIndex >= engineLoops.Length) {
			return;
		}
		
		// If you're just switching up one loop, reuse one of the two audio sources and update it
		if(activeLoops[1] == firstLoopIndex) {
			activeLoops[0] = firstLoopIndex;
			activeLoops[1] = firstLoopIndex+1;
			
			// Swap audio sources around
			AudioSource lastLastSource = activeSources[0];
			activeSources[0] = activeSources[1];
			activeSources[1] = lastLastSource;
			activeSources[1].Stop();
			
			if(activeLoops[1] < engineLoops.Length) {
				activeSources[1].clip = engineLoops[activeLoops[1]].clip;
				activeSources[1].volume = 0.0f;
				activeSources[1].Play();
			}
			
			crossfade = 0.0f;
		}
		// If you're just moving down one loop, reuse one of the two audio sources and update it
		else if(activeLoops[0] == firstLoopIndex+1) {
			activeLoops[0] = firstLoopIndex;
			activeLoops[1] = firstLoopIndex+1;
			
			// Swap audio sources around
			AudioSource lastLastSource = activeSources[0];
			activeSources[0] = activeSources[1];
			activeSources[1] = lastLastSource;
			activeSources[0].Stop();
			
			activeSources[0].clip = engineLoops[activeLoops[0]].clip;
			activeSources[0].volume = 0.0f;
			activeSources[0].Play();
			crossfade = 1.0f;
		}
		// If we're jumping to a new loop, not an adjacent one, we need to setup both new audio sources
		else {
			int tempLoopIndex = firstLoopIndex;
			for(int a=0;a<2;++a) {
				activeLoops[a] = tempLoopIndex;
				activeSources[a].Stop();
				
				if(tempLoopIndex < engineLoops.Length) {
					activeSources[a].clip = engineLoops[tempLoopIndex].clip;
					activeSources[a].volume = 0.0f;
					activeSources[a].Play();
				}
				
				++tempLoopIndex;
			}
		}
	}
}
