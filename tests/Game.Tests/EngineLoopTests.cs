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
		// The rock at z = 15 lies three quarters along the 0..20 spline; its 3 m sideways offset
		// leaves t at about 0.75.
		Assert.InRange(spline.tOfShortcutRock, 0.74f, 0.76f);
	}
}
