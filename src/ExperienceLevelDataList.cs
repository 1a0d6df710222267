/*
 * Wraps an array of ExperienceLevelData entries in a single object.
 */
using System.Reflection;

[Obfuscation(Exclude = true)]
public class ExperienceLevelDataList {
	public ExperienceLevelData[] experienceLevels;
}
