/*
 * Spreads a particle burst into a shell around the object. During the first 0.067 seconds after
 * Start, each render moves every new particle out to m_blastRadius from the object's position.
 * Once SetVelocity has been called, Update also drifts all particles each frame.
 */
using UnityEngine;

// used for racing overlay
public class ParticleAOEPush : MonoBehaviour {

	/// <summary>
	/// OnWillRenderObject only calls SetupExplosion while Time.time is within this many seconds of
	/// Start.
	/// </summary>
	const float THINKING_TIME = 0.067f;	// render for 4 frames
	
	float m_stopThinkingTime;
	float m_blastRadius;
	bool m_calculateVelocity;
	Vector3 m_velocity;
	
	public void SetBlastRadius(float radius)	{	m_blastRadius = radius;	}
	public void SetVelocity(Vector3 velocity)	{
		m_calculateVelocity = true;
		// Halving means SetVelocity((10,0,0)) moves particles 5 units per second in FakeVelocity.
		m_velocity = velocity * 0.5f;	// half life
	}
	
    private void SetupExplosion() {
        ParticleEmitter r = GetComponent<ParticleEmitter>();
		Vector3 go_center = gameObject.transform.position;
		
		if (r) {
			Particle[] particles = r.particles;		
			
			if (particles != null) {
				for (int i = 0; i < particles.Length; ++i) {
					
					// only affect ones that were recently spawned
					if (particles[i].angularVelocity == 0) {
					
						// do logic
						Vector3 pos = particles[i].position;
						Vector3 dist = pos - go_center;
						float magnitude = dist.magnitude;
						// Example: a particle 2 units from the centre with blast radius 6 gets
						// scalar 3. Its offset is stretched to 6 units in the same direction.
						float scalar = m_blastRadius / magnitude;
						
						Vector3 scalarMag = new Vector3(scalar, scalar, scalar);
						dist.Scale(scalarMag);
					
						particles[i].position = go_center + dist;
						particles[i].angularVelocity = 1f;
					}
				}
				
				// update
				r.particles = particles;
			}
		}
    }
    	
    private void FakeVelocity() {
		if (m_calculateVelocity) {
			// Scaling by Time.deltaTime makes the drift frame-rate independent.
			Vector3 dp = m_velocity * Time.deltaTime;
			
			// presently, particle renderers have a neutral alignment to scale - but they do scale themselves
			
			ParticleEmitter r = GetComponent<ParticleEmitter>();	
			if (r) {
				Particle[] particles = r.particles;		
				
				if (particles != null) {
					for (int i = 0; i < particles.Length; ++i) {
						Vector3 pos = particles[i].position;
						
						particles[i].position = pos + dp;
					}
					
					r.particles = particles;
				}
			}
		}
	}

    private void Start() {
		m_stopThinkingTime = Time.time + THINKING_TIME;
    }	

    private void Update() {
		FakeVelocity();
    }	

    public void OnWillRenderObject() {
        if (Time.time < m_stopThinkingTime) {
            SetupExplosion();
        }     
    }
}
