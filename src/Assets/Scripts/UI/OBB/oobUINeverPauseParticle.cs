/*
 * Keeps a legacy particle effect running while the game is paused by timing frames with real time
 * and, when timeScale is zero, simulating the emitter by that real interval.
 */
using UnityEngine;

// http://forum.unity3d.com/threads/38389-How-to-always-play-particle-effects
public class oobUINeverPauseParticle : MonoBehaviour
{
	
	double lastInterval;
	ParticleAnimator pSystem;
	float deltaTime;
	
	// Use this for initialization
	public void Start()
	{
		lastInterval = Time.realtimeSinceStartup;
		pSystem = gameObject.GetComponent<ParticleAnimator>();  
	}

	// Update is called once per frame
	public void Update()
	{
		// Real time is used because Time.deltaTime is zero while paused; lastInterval updates
		// every frame, so the first paused step covers one frame only.
		deltaTime  = Time.realtimeSinceStartup - (float)lastInterval;
		lastInterval = Time.realtimeSinceStartup;     
		
		if(Time.timeScale == 0.0f)
		{
		    pSystem.particleEmitter.Simulate(deltaTime);
			pSystem.particleEmitter.emit = true;
		}
	}
}
