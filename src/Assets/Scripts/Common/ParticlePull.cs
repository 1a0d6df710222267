/*
 * Also runs in edit mode. Each Update can spin the object about local z by elapsed time ×
 * spinEffect degrees. While the emitter is visible, it also drags every particle toward
 * pullTarget's position. Particles within killThreshold of the target get zero energy. The rest
 * get a unit velocity toward the target and move a fraction of the way there.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class ParticlePull : MonoBehaviour {

	public bool pull = true;
	public float velocityScalar = 2;
	public float spinEffect;
	public float lerpFactor = 0.05f;
	
	public ParticleEmitter emitterToPull;
	public GameObject pullTarget;
	public float killThreshold;
	float m_startTime;

    // Use this for initialization
    void Start() {
		m_startTime = Time.time;
    }
	
	void Update () {
		bool rendering = true;
		// Pulling is skipped only when the emitter has a renderer and that renderer is off-screen.
		if (emitterToPull && emitterToPull.renderer && !emitterToPull.renderer.isVisible) {
			rendering = false;
		}
		
		if (spinEffect != 0) {
			float time;
			if (Application.isPlaying) {
				time = Time.realtimeSinceStartup - m_startTime;
			} else {
				time = Time.realtimeSinceStartup - m_startTime;
			}
			
			float angle = time * spinEffect;
			gameObject.transform.localEulerAngles = new Vector3(0,0, angle);
		}
		
		if (pull && emitterToPull && rendering) {
			Vector3 target = pullTarget.transform.position;
			// bias is 1/lerpFactor, which is 20 with the default 0.05.
			float bias = 1f / Mathf.Max(0, lerpFactor);	// clamp lerp factor
			
			// pull em
			ParticleEmitter pe = emitterToPull;
			
			if (pe) {
				Particle[] particles = pe.particles;
				
				if (particles != null) {
					for (int i = 0; i < particles.Length; ++i) {
						// interpolate its position toward the target's
						float livingRate = (particles[i].energy / particles[i].startEnergy);
						
						// determine when it's close enough to stop it
						Vector3 diff = particles[i].position - target;
						if (diff.magnitude < killThreshold) {
							particles[i].energy = 0;
							continue;
						}
						
						// fake its velocity too
						Vector3 velo = Vector3.Normalize(particles[i].position - target);
						particles[i].velocity = -velo;
						// The step is livingRate × bias, and Vector3.Lerp clamps it to 1. Example:
						// a particle at 2% energy moves 0.02 × 20 = 0.4 of the way. A particle at
						// half energy gets 10, clamped to 1, and lands on the target.
						particles[i].position = Vector3.Lerp(particles[i].position, target, livingRate * bias);
					}
					
					// update
					pe.particles = particles;
				}
			}
		}
	}
	
    public void OnWillRenderObject() {
    }
}
