/*
 * Field-only classes for challenge results: a challenge list with a random id, a create-challenge
 * result with wheel and daily-race data, and startup flags.
 */
using System.Reflection;

[Obfuscation(Exclude = true)]
public class ChallengeDataList {
	public ChallengeData[] challenges;
	public string randomChallengeId;
}

[Obfuscation(Exclude = true)]
public class CreateChallenge {
	public bool success;
	public string challengeId;
	public SpinWheelData spinWheel;
	public DailyRacesData dailyRaces;
}

[Obfuscation(Exclude = true)]
public class ChallengeDataStartup {
	public bool unenteredChallenges;
	public bool liveChallenge;
}
