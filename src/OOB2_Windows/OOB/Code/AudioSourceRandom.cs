using UnityEngine;

// Plays one of its clips, picked at random, on the object's AudioSource, with a little random pitch.
[RequireComponent(typeof(AudioSource))]
public class AudioSourceRandom : MonoBehaviour
{
	public AudioClip[] clips;
	public float minPitch = 0.95f;
	public float maxPitch = 1.05f;

	// restart: start over even when a clip is still playing
	public void Play(bool restart)
	{
		AudioSource source = audio;
		if (source == null)
		{
			return;
		}
		if (source.isPlaying && !restart)
		{
			return;
		}
		if (clips != null && clips.Length > 0)
		{
			source.clip = clips[Random.Range(0, clips.Length)];
		}
		source.pitch = Random.Range(minPitch, maxPitch);
		source.Play();
	}

	public void Stop()
	{
		if (audio)
		{
			audio.Stop();
		}
	}
}
