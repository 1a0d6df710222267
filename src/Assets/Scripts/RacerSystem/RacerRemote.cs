using UnityEngine;

// A racer driven from another machine (a remote player or a remote host's AI): its vehicle follows the synced data.
public class RacerRemote : Racer
{
	public bool isAI = false;

	public override bool IsRemote()
	{
		return true;
	}

	public override bool IsRemotePlayer()
	{
		return !isAI;
	}

	public override bool IsAI()
	{
		return isAI;
	}
}
