using UnityEngine;
using Xunit;

// Effects as a race loads them: FxManager with the scene's main camera, the effects read from the shipped resources.
[Collection("engine")]
public class FxTests
{
	public FxTests()
	{
		StandInEngine.Reset();
	}

	// J32: FxManager preloads the race's effects to the end; a car's exhaust flames blend between their two shipped
	// effects, and the one served is turned off while the camera is far and on again when it comes near.
	[Fact]
	public void J32_PreloadedEffectsAreServedAndCulledByCameraDistance()
	{
		FxManager fxManager = new GameObject("FxManager").AddComponent<FxManager>();
		GameObject cameraObj = new GameObject("Main Camera");
		cameraObj.AddComponent<Camera>();
		StandInEngine.RunFrame();
		fxManager.PreloadResources();
		fxManager.ReTallySceneFx();
		Assert.True(fxManager.m_fxAllLoaded);

		BlendableParticle flames = fxManager.m_exhaustFlames.CreateBlendableParticle();
		fxManager.m_exhaustFlames.Blend(ref flames, 0.5f);
		// Instantiated copies carry the "(Clone)" suffix on their names.
		Assert.Equal("fx_Exhaust_Flames(low)(Clone)", flames.fx.name);

		// At 10 km the camera is beyond the culling distance; back at the origin, the flames are
		// in range again.
		cameraObj.transform.position = new Vector3(0, 0, 10000);
		fxManager.ManualUpdate();
		Assert.False(flames.fx.particleEmitter.enabled);
		cameraObj.transform.position = Vector3.zero;
		fxManager.ManualUpdate();
		Assert.True(flames.fx.particleEmitter.enabled);
		Assert.Equal(1, fxManager.m_persistentFxCount);
	}
}
