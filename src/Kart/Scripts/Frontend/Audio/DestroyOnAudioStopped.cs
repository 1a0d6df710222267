using UnityEngine;

[AddComponentMenu("milaVel/Audio/DestroyOnAudioStopped")]
public class DestroyOnAudioStopped : MonoBehaviour {
	float destroyPauseTime = 0.0f; // This is for short-lived one-shot sounds to make sure we don't destroy them too soon before audio actually has a chance to play

    private AudioSource source;

    void Awake() {
        source = gameObject.audio;
		destroyPauseTime = Time.realtimeSinceStartup + 0.25f;
    }

    void Update() {
        if (!source || (!source.isPlaying && (destroyPauseTime - Time.realtimeSinceStartup) < 0.0f)) {
            Destroy(gameObject);
        }
    }
}
