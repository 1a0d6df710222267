/*
 * For the first 0.067 seconds after Start, each render wraps every particle's x and y into the
 * emitter box using the remainder operator. After that window particles move freely.
 * OnscreenScoreFx.StartWhiteBar adds this component and sets the box size.
 */
using UnityEngine;

public class ParticleWhiteBarController : MonoBehaviour {
	const float HERD_TIME = 0.067f;	// render for 4 frames
	
	float m_stopHerdingTime;
	Vector2 m_emitterboxSize = new Vector2(1, 1);

	// White bar public utilities
	public void SetEmitterboxSize(float width, float height) {
		m_emitterboxSize = new Vector2(width, height);
	}
	
	// White bar behavior
    private void KeepParticlesInEmitterBox() {
        ParticleEmitter pem = GetComponent<ParticleEmitter>();
		
		if (pem) {
			Particle[] particles = pem.particles;		
	        if (particles != null) {
	            for (int i = 0; i < particles.Length; ++i) {
	                // wrap into the emitter box
	                Vector3 pos = particles[i].position;
	                // The C# remainder keeps the sign of the position. With a box of 50, x = 120
	                // becomes 20 and x = -70 becomes -20, so results lie strictly between -50 and
	                // 50.
	                pos.x = pos.x % m_emitterboxSize.x;
	                pos.y = pos.y % m_emitterboxSize.y;
	                particles[i].position = pos;  
	            }
	                    
	            pem.particles = particles;
	        }
		}
	}

    void Start() {
		m_stopHerdingTime = Time.time + HERD_TIME;
    }	

    public void OnWillRenderObject() {
		// spread the FX around
        if (Time.time < m_stopHerdingTime) {
            KeepParticlesInEmitterBox();
        }
    }
}
