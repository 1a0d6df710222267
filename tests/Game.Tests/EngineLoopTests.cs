using UnityEngine;
using Xunit;

// The stand-in engine drives the game's own MonoBehaviours: Awake on AddComponent, Start (here a
// coroutine) before the first Update, Update every frame.
[Collection("engine")]
public class EngineLoopTests
{
	public EngineLoopTests()
	{
		StandInEngine.Reset();
	}

	[Fact]
	public void RaceSplineFindsItsShortcutRockOnceItsStartCoroutineResumes()
	{
		GameObject go = new GameObject("ShortcutSpline");
		for (int i = 0; i < 3; i++)
		{
			GameObject node = new GameObject("node" + i);
			node.transform.parent = go.transform;
			node.transform.position = new Vector3(0f, 0f, 10f * i);
		}
		RaceSpline spline = go.AddComponent<RaceSpline>();
		Assert.Equal(Spline.UpdateMode.DontUpdate, spline.updateMode);   // Awake
		spline.destinationIsShortcutPortal = true;
		spline.shortcutRock = new GameObject("rock");
		spline.shortcutRock.transform.position = new Vector3(3f, 0f, 15f);

		StandInEngine.RunFrame();   // Start runs up to its first yield
		Assert.Equal(0f, spline.tOfShortcutRock);
		StandInEngine.RunFrame();   // the coroutine resumes
		Assert.InRange(spline.tOfShortcutRock, 0.74f, 0.76f);
	}

	[Fact]
	public void QualitySuggesterRecommendsLowerQualityWhenFramesAreSlow()
	{
		GameObject parent = new GameObject("Settings");
		QualitySuggester.Init(parent);
		float step = StandInEngine.FrameStep;
		try
		{
			StandInEngine.FrameStep = 1f / 20f;
			for (int i = 0; i < 40; i++)
				StandInEngine.RunFrame();
			Assert.Equal(-1, QualitySuggester.GetInstance().GetRecommendation());
			StandInEngine.FrameStep = 1f / 100f;
			for (int i = 0; i < 200; i++)
				StandInEngine.RunFrame();
			Assert.Equal(1, QualitySuggester.GetInstance().GetRecommendation());
		}
		finally
		{
			StandInEngine.FrameStep = step;
		}
	}
}
