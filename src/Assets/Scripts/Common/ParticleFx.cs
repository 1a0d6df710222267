/*
 * BlendableParticle wraps one effect instance from FxManager's persistent pool. ParticleBlender
 * loads two template effects by name and interpolates an instance's settings between them.
 * CreateBlendableParticle requests an instance using the first template. Blend then writes lerped
 * energy, size, emission, local velocity and lengthScale onto it: t of 0 gives the first
 * template's values, 1 gives the second's, and Mathf.Lerp clamps anything outside that range.
 */
using UnityEngine;

/**********************************************************************************
Particle Blender
	- manages all of the little particles that get sent around the screen to follow
	  a beeline to the new onscreen fx
***********************************************************************************/


public class BlendableParticle {
	public GameObject fx;
	public ParticleRenderer particleRenderer;
	
	public void Destroy() {
		if (fx != null) {
			fx.particleEmitter.transform.parent = null;	// this is needed
			
			FxManager fxman = FxManager.GetInstance();
			if (fxman != null) {
				fxman.DestroyPersistentFx(ref fx);
			}
			
			// Clearing both fields makes a second Destroy call do nothing.
			fx = null;
			particleRenderer = null;
		}
	}	
}

public class ParticleBlender : Object {
	public GameObject fx1, fx2;
	ParticleRenderer particleRenderer1, particleRenderer2;

	public ParticleBlender(string fxName1, string fxName2) {
		// cash em
		fx1 = (GameObject)SystemAssets.Load(fxName1);
		fx2 = (GameObject)SystemAssets.Load(fxName2);
		
		// The template renderers are cached here for Blend's lengthScale interpolation.
		particleRenderer1 = fx1.GetComponent("ParticleRenderer") as ParticleRenderer;
		particleRenderer2 = fx2.GetComponent("ParticleRenderer") as ParticleRenderer;
	}
	
	public BlendableParticle CreateBlendableParticle() {
		BlendableParticle bp = new BlendableParticle();
		
		if (fx1) {
			FxManager fxman = FxManager.GetInstance();
			bp.fx = fxman.RequestPersistentFx(fx1);
			if (bp.fx != null) {
				bp.particleRenderer = bp.fx.GetComponent("ParticleRenderer") as ParticleRenderer;
			}
		}
		
		// Returns null when the first template failed to load or FxManager returned no instance.
		if (bp.fx == null) {
			return null;
		}
		
		return bp;
	}
	
	public void Blend(ref BlendableParticle bp, float t) {
		if (fx1 == null || fx2 == null) { return; }
		
		ParticleEmitter pe1 = fx1.particleEmitter,
		pe2 = fx2.particleEmitter;
		
		if (bp != null && bp.fx && pe1 && pe2) {
			// blend values across particle emitters
			bp.fx.particleEmitter.minEnergy = Mathf.Lerp(pe1.minEnergy, pe2.minEnergy, t);
			bp.fx.particleEmitter.maxEnergy = Mathf.Lerp(pe1.maxEnergy, pe2.maxEnergy, t);
			
			bp.fx.particleEmitter.minSize = Mathf.Lerp(pe1.minSize, pe2.minSize, t);
			bp.fx.particleEmitter.maxSize = Mathf.Lerp(pe1.maxSize, pe2.maxSize, t);
			
			bp.fx.particleEmitter.minEmission = Mathf.Lerp(pe1.minEmission, pe2.minEmission, t);
			bp.fx.particleEmitter.maxEmission = Mathf.Lerp(pe1.maxEmission, pe2.maxEmission, t);
			
			Vector3 lv;
			lv.x = Mathf.Lerp(pe1.localVelocity.x, pe2.localVelocity.x, t);
			lv.y = Mathf.Lerp(pe1.localVelocity.y, pe2.localVelocity.y, t);
			lv.z = Mathf.Lerp(pe1.localVelocity.z, pe2.localVelocity.z, t);
			bp.fx.particleEmitter.localVelocity = lv;
			
			// blend how long they lasts too
			bp.particleRenderer.lengthScale = Mathf.Lerp(particleRenderer1.lengthScale, particleRenderer2.lengthScale, t);
		}
	}	
}
