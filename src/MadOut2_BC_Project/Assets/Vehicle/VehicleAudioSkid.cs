using UnityEngine;

[RequireComponent(typeof(VehicleAudio))]
public class VehicleAudioSkid : MonoBehaviour
{
	public float skidAmount;					// This value dictates the volume and speed of skid samples being played

	public AudioClip sample;					// Sound played when skidding
	public float startSkidValue = 0.1f;			// Skid amount where audio will start playing, if it was previously silent
	public float startVolume;					// Volume skid sample should be during small skids
	public float startPitch = 1.0f;				// Sample pitch during small skids
	public float endVolume = 0.3f;				// Volume skid sample should be during big skids
	public float endPitch = 1.0f;				// Sample pitch during big skids
	public float endSkidValue = 1.0f;			// Level of skid when it's at its loudest
	public float minDistance = 10.0f;			// Distance from the sound source to hear the audio at full volume
	public float maxDistance = 50.0f;			// The maximum distance from the audio source that sound will still be heard
	public float skidFadeoutSpeed = 1.0f;		// Rate at which the skid sample fades out

	AudioSource source;
	float currentSkidAmount;					// Actual skid value smoothed over several frames
	bool playing;
	
	void Awake()
	{
		// Create our audio source, configure and copy the audio prefabs data onto it
		source = gameObject.AddComponent<AudioSource>();
		source.minDistance = minDistance;
		source.maxDistance = maxDistance;
		source.volume = 0.0f;
		source.loop = true;
		source.playOnAwake = false;
		source.dopplerLevel = 0.0f;
		source.clip = sample;
	}
	
	void Update()
	{
		// If we're not yet playing the audio, but need to because skidAmount exceeds startSkidValue, start the audio
		if(!playing && skidAmount > startSkidValue) {
			currentSkidAmount = skidAmount;
			source.Play();
			playing = true;
		}
		
		if(currentSkidAmount < skidAmount) {
			currentSkidAmount += Time.deltaTime;
			if(currentSkidAmount > skidAmount) {
				currentSkidAmount = skidAmount;
			}
		} else {
			currentSkidAmount -= Time.deltaTime;
			if(currentSkidAmount < skidAmount) {
				currentSkidAmount = skidAmount;
			}
		}
		
		// Stop audio if we're playing, but the skid amount is back to nothing
		if(currentSkidAmount <= 0.0f) {
			if(playing) {
				source.Stop();
				playing = false;
			}
		}
		else {
			// Calculate the volume and play rate for skid audio, clamp it, then lerp between startspeed and endspeed
			float amount = Mathf.Clamp01((currentSkidAmount-startSkidValue) / (endSkidValue-startSkidValue));
			source.volume = Mathf.Lerp(startVolume, endVolume, amount);
			source.pitch = Mathf.Lerp(startPitch, endPitch, amount);
		}
	}
}
