/*
 * Holds the ids of joined friends as a string array.
 */
using System.Reflection;

[Obfuscation(Exclude = true)]
public class InviteRewardData {
	public string[] joinedFriendIds;
}
