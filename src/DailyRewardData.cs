/*
 * Holds only an array of reward ids, with no behavior.
 */
using System.Reflection;

[Obfuscation(Exclude = true)]
public class DailyRewardData {
	public int[] rewardIds;
}
