/*
 * Stops an emitter while its renderer is off-screen. On becoming invisible it records whether it
 * was emitting and, if so, stops emission and clears its particles. On becoming visible it
 * restores the recorded state.
 */
using UnityEngine;

public class ParticleEmitterVisibilityDisable : MonoBehaviour {

	private bool wasEmitting = true;

    // Use this for initialization
    void Start() {
		if (particleEmitter != null) {
			wasEmitting = particleEmitter.emit;
		}
    }

    void OnBecameVisible() {
		if (particleEmitter != null) {
			particleEmitter.emit = wasEmitting;
		}
    }

    void OnBecameInvisible() {
		if (particleEmitter != null) {
			wasEmitting = particleEmitter.emit;
			if (wasEmitting) {
				particleEmitter.emit = false;
				particleEmitter.ClearParticles();
			}
		}
    }
}
