/*
 * Field-only record of one challenge: poster, race, end time, entrant count and reward, plus the
 * poster's vehicle setup and time.
 */
using System.Reflection;

[Obfuscation(Exclude = true)]
public class ChallengeData {
	public string userId;
	public string userName;
	public string challengeId;
	public string raceName;
	public int endTime;
	public int numEntrants;
	public int rewardId;

	// Players Vehicle
	public string vehicle;
	public string niceTime;
	public int[] vehicleConfig;
	public int[] vehicleCustomize;
	public int vehicleUseCount = 0;
}
