using UnityEngine;

public class ParticleTimeout : MonoBehaviour {

	float m_startTime;
	bool m_done;	// dont worry about time outs
	bool m_dead;	// don't destroy a second time
	public float stopEmitTime = -1;
	public float dieTime = -1;

    // Use this for initialization
    void Start() {
		m_startTime = Time.time;
		
		// Dying also stops emission, so a stop time at or past the die time is dropped.
		if (dieTime != -1 && stopEmitTime >= dieTime) {
			stopEmitTime = -1;
		}
		
		// With both times at -1 there is nothing to time, so Update skips all work.
		m_done = (stopEmitTime == -1) && (dieTime == -1);
		m_dead = false;
    }
	
	void OnDestroy() {
		DestroySelf();
	}
	
	void DestroySelf() {
		// OnDestroy also lands here, so this flag stops a second release after a timed destroy.
		if (!m_dead) {
			bool d2 = true;
			FxManager fxman = FxManager.GetInstance();
			if (fxman != null) {
				// When this returns true, the object is not destroyed here.
				bool done = fxman.DestroyPersistentFx(gameObject);
				d2 = !done;
			}
			
			// destroy manually cached	
			if (d2) {
				Destroy(gameObject);
			}
			
			m_dead = true;
		}
	}
    	
	// Update is called once per frame
	void Update () {
		if (!m_done) {
			if (stopEmitTime >= 0) {
				if (gameObject.particleEmitter != null && Time.time > (m_startTime + stopEmitTime) ) {
					gameObject.particleEmitter.emit = false;
					stopEmitTime = -1;
					
					if (dieTime < 0) {
						m_done = true;
					}
				}
			}
			
			
			if (dieTime >= 0) {
				if (Time.time > (m_startTime + dieTime)) {
					if (gameObject.particleEmitter != null) {
						gameObject.particleEmitter.emit = false;
						gameObject.particleEmitter.enabled = false;
						gameObject.particleEmitter.ClearParticles();
					}
					dieTime = -1;
					
					if (stopEmitTime < 0) {
						m_done = true;
					}
					
					// destroy ourselves if we are still attached
					DestroySelf();
				}
			}
		}
	}
}
