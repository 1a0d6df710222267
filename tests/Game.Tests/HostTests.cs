/*
 * Drives GameHost through its text commands: "frames N" advances the engine N frames, "send
 * Object/Component Method" calls a method on the named object's component, and "quit" makes Run
 * return false. FrameStep is static and shared by every test in the engine collection, so the
 * finally block puts it back.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The start: commands read from standard input run frames and send messages by object name.
[Collection("engine")]
public class HostTests
{
	[Fact]
	public void SendCallsTheNamedMethodWithAnIntArgumentAndQuitEnds()
	{
		GameHost.Boot();
		GameObject go = new GameObject("Settings");
		QualitySuggester.Init(go);
		float step = StandInEngine.FrameStep;
		try
		{
			// At 1/20 s per frame all 40 frames are slow, so GetRecommendation gives -1.
			StandInEngine.FrameStep = 1f / 20f;
			int frame = Time.frameCount;
			Assert.True(GameHost.Run("frames 40"));
			Assert.Equal(frame + 40, Time.frameCount);
			Assert.Equal(-1, QualitySuggester.GetInstance().GetRecommendation());
			// After Clear, the 1/100 s step gives a recommendation of 1.
			StandInEngine.FrameStep = 1f / 100f;
			Assert.True(GameHost.Run("send Settings/QualitySuggester Clear"));   // forgets the slow frames
			Assert.Equal(1, QualitySuggester.GetInstance().GetRecommendation());
		}
		finally
		{
			StandInEngine.FrameStep = step;
			GameServerStandIn.Stop();
			StandInSettings.HostMap = null;
		}
		// Argument turns command text into typed values: "42" becomes an int and "true" a bool.
		Assert.Equal(42, GameHost.Argument("42"));
		Assert.Equal(true, GameHost.Argument("true"));
		Assert.False(GameHost.Run("quit"));
	}
}
