/*
 * On devices rated Q0_Low_NonRetina or lower, Awake removes the emitter. Otherwise Update turns
 * the object at turnSpeed, and each render pulls particles toward suckLocation harder as their
 * energy runs out.
 */
using UnityEngine;

public class ParticleSwirl : MonoBehaviour {

	public float turnSpeed;
	public Vector3 suckLocation = new Vector3(0,0,2);
	
	void Awake() {
		OOB.DeviceGfxPerformance p = OOB.GetDeviceGfxPerformance();
		if (p <= OOB.DeviceGfxPerformance.Q0_Low_NonRetina) {
			ParticleEmitter pe = GetComponent<ParticleEmitter>();
			
			if (pe) {
				pe.enabled = false;
				Destroy(pe);
			}
		}
	}

   	void Update() {
		// suck em in!
		transform.Rotate(transform.forward * Time.deltaTime * -turnSpeed);
	}
	
    public void OnWillRenderObject() {
        ParticleEmitter pem = GetComponent<ParticleEmitter>();
		
		if (pem && pem.enabled) {
			Particle[] particles = pem.particles;		
	        
	        if (particles != null) {
	            for (int i = 0; i < particles.Length; ++i) {
	                // keep track of the living rate
	                float livingRate = (particles[i].energy / particles[i].startEnergy);
	                // deadRate goes from 0 for a fresh particle to 1 for an expired one.
	                float deadRate = 1 - livingRate;
	                particles[i].velocity = (particles[i].position - suckLocation) * deadRate * 0.5f;	// suck em to the living rate
	                // The step grows with the square of deadRate. At 0.5 a particle moves 2.5% of
	                // the way per render, and at 1 it moves 10%.
	                particles[i].position = Vector3.Lerp(particles[i].position, suckLocation, Mathf.Pow(deadRate, 2) * 0.1f);
	            }
	            
	            pem.particles = particles;
	        }
        }
    }
}
