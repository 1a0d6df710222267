// One on-screen message of the Logger.
public struct Logger_Message
{
	// ascending importance
	public enum ePriority
	{
		LOW,
		MEDIUM,
		HIGH,
		TOP
	}

	public enum eRemoteLog
	{
		NO,
		YES
	}

	public string message;
	public ePriority priority;
	public float timestamp;
	public int count;
	public int numLines;
}
