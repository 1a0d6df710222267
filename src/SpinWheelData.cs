/*
 * Describes a spin wheel: slots with an upgrade id and locked flag, plus reward, streak,
 * unlocked-slot and weekly values.
 */
using System.Reflection;

[Obfuscation(Exclude = true)]
public class SpinWheelSlotData {
	public int upgradeId;
	public bool locked;
}

[Obfuscation(Exclude = true)]
public class SpinWheelData {
	public int rewardUpgradeId;
 	public int rewardStreak;
 	public int unlockedSlot;
 	public SpinWheelSlotData[] slots;
 	public int weeklyRewardId;
}
