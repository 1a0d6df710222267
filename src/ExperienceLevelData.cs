/*
 * Pairs an integer experience value with a level name, both public fields.
 */
using System.Reflection;

[Obfuscation(Exclude = true)]
public class ExperienceLevelData {
	public int experience;
	public string name;
}
