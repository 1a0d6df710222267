/*
 * Pushes particles out of a circle in the x-y plane. For the first 0.067 seconds after Start, each
 * render moves every particle inside the circle onto its edge, along the particle's own direction
 * from the centre. Awake sets a radius of zero, which leaves particles alone until SetDangerZone
 * gives a non-zero radius.
 */
using UnityEngine;

public class ParticlePrizeWheel : MonoBehaviour {

	const float HERD_TIME = 0.067f;	// render for 4 frames
	
	float m_stopHerdingTime;
	Vector2 m_dangerZone = new Vector2(0,0);
	float m_dangerRadius = 10;
	float m_invdangerRadius = 1;

	// Racing Prize Wheel public utilities
	public void SetDangerZone(Vector2 location, float radius) {
		m_dangerZone = location;
		m_dangerRadius = radius;
		// A zero radius keeps the inverse at 1 instead of dividing. KeepParticlesOutOfZone returns
		// early for zero anyway.
		if (radius != 0)
		{
			m_invdangerRadius = 1f/radius;
		}
		else
		{
			m_invdangerRadius = 1;
		}
	}
	
	// Racing Prize wheel behavior
    private void KeepParticlesOutOfZone() {
        ParticleEmitter pem = GetComponent<ParticleEmitter>();
		
		if (pem == null) return;
		
		if (m_dangerRadius == 0) { return; }
		
		Particle[] particles = pem.particles;		
        if (particles != null) {
            for (int i = 0; i < particles.Length; ++i) {
            
                // is it close to the danger zone?
                Vector3 pos = particles[i].position;
                Vector2 dir = new Vector2(pos.x, pos.y) - m_dangerZone;
                // mag is the distance as a fraction of the radius, so values below 1 are inside
                // the circle.
                float mag = dir.magnitude * m_invdangerRadius;    // dist/danger radius
                
                if (mag < 1) {
					if (dir.magnitude == 0) { dir.y = 0.01f; }
                    // Dividing the offset by mag makes its length exactly the radius. Example:
                    // radius 10 with a particle 4 units away gives mag 0.4 and scalar 2.5, so the
                    // particle ends up 10 units out.
                    float scalar = 1/mag;
                    Vector2 locscalar = dir * scalar + m_dangerZone;
                    
                    pos.x = locscalar.x;
                    pos.y = locscalar.y;
                    particles[i].position = pos;  
                }
            }
                    
            pem.particles = particles;
        }
	}

	void Awake() {
		SetDangerZone(new Vector2(0,0), 0);
	}
	// main
    void Start() {
		m_stopHerdingTime = Time.time + HERD_TIME;
    }	

    public void OnWillRenderObject() {
		// spread the FX around
        if (Time.time < m_stopHerdingTime) {
            KeepParticlesOutOfZone();
        }
    }
}
