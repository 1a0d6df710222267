/*
 * Checks that Logger hooks the engine's Debug log calls, counting errors and warnings and passing
 * every entry to registered handlers. It also checks that the Logger from Instance is a single
 * object that survives level loads.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// J7: the Logger takes the engine's log output, counts errors and warnings and hands them on.
[Collection("engine")]
public class LoggingTests
{
	public LoggingTests()
	{
		StandInEngine.Reset();
	}

	[Fact]
	public void LoggerCountsLoggedErrorsAndWarningsAndForwardsThem()
	{
		Logger logger = Logger.Instance;
		List<string> forwarded = new List<string>();
		logger.RegisterLogHandler((text, stack, type) => forwarded.Add(type + ":" + text));

		Debug.LogError("server said no");
		// A message containing FAILMARK is still forwarded but not counted. That is why ErrorCount
		// is 1 after two LogError calls.
		Debug.LogError("FAILMARK always printed");
		Debug.LogWarning("slow frame");
		Debug.Log("plain");

		Assert.Equal(1, logger.ErrorCount);
		Assert.Equal(1, logger.WarningCount);
		Assert.Equal(new[] { "Error:server said no", "Error:FAILMARK always printed", "Warning:slow frame", "Log:plain" }, forwarded);
	}

	[Fact]
	public void ALoggerNotMadeByInstanceDestroysItselfAndInstanceSurvivesLevelLoads()
	{
		GameObject stray = new GameObject("StrayLogger");
		stray.AddComponent<Logger>();
		// Adding a Logger directly, rather than through Instance, destroys its GameObject at once,
		// and Unity's overloaded == reports destroyed objects as null.
		Assert.True(stray == null);

		Logger logger = Logger.Instance;
		// The level load takes effect on the next frame, which is why RunFrame follows.
		Application.LoadLevel("Garage");
		StandInEngine.RunFrame();
		Assert.True(logger != null);
		Assert.Same(logger, Logger.Instance);
	}
}
