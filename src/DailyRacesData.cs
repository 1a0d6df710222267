/*
 * Holds a reward upgrade id, today's race count and an integer perks array.
 */
using System.Reflection;

[Obfuscation(Exclude = true)]
public class DailyRacesData {
	public int rewardUpgradeId;
 	public int racesToday;
 	public int[] perks;
}
