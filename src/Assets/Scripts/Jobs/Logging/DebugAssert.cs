/*
 * Logs an error when the condition is false, and execution continues.
 */
using UnityEngine;

public static class DebugAssert
{
	public static void Assert(bool condition)
	{
		Assert(condition, "Assertion failed");
	}

	public static void Assert(bool condition, string message)
	{
		if (!condition)
		{
			Debug.LogError("Assert: " + message);
		}
	}
}
