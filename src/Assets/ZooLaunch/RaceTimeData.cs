// The server's "RaceTime" reply to SetRaceTime.
[System.Reflection.ObfuscationAttribute(Exclude = true)]
public class RaceTimeData
{
	public bool fasterTime;  // better than the player's best time on this race
	public int oldRank;
	public int newRank;
	public int refund;       // tickets given back
	public string upload;    // where to upload the race recording, or null
}
