/*
 * Holds a single reward id and nothing else at all.
 */
using System.Reflection;

[Obfuscation(Exclude = true)]
public class LikedData {
  public int rewardId;
}
