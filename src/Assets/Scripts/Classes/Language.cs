using UnityEngine;
using System.Collections.Generic;

// The game's strings by key, read from the table Resources/Language/English.txt ("KEY=text" lines).
public static class Language
{
	private const string TABLE_PATH = "Language/English";

	private static Dictionary<string, string> strings;
	private static List<string> missingStrings = new List<string>();

	private static LanguageCode currentLanguage = LanguageCode.ENGLISH;
	private static LanguageCode preferredLanguage = LanguageCode.ENGLISH;

	private static void LoadStrings()
	{
		strings = new Dictionary<string, string>();

		TextAsset table = Resources.Load(TABLE_PATH, typeof(TextAsset)) as TextAsset;
		if (table == null)
		{
			Debug.LogError("Language: could not load string table " + TABLE_PATH);
			return;
		}

		string[] lines = table.text.Split('\n');
		foreach (string rawLine in lines)
		{
			string line = rawLine.TrimEnd('\r');
			if (line.Length == 0 || line.StartsWith("#"))
			{
				continue;
			}

			int equals = line.IndexOf('=');
			if (equals <= 0)
			{
				continue;
			}
			strings[line.Substring(0, equals)] = line.Substring(equals + 1).Replace("\\n", "\n");
		}
	}

	// the text for the key; a key without text is returned as it is
	public static string Get(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return string.Empty;
		}
		if (strings == null)
		{
			LoadStrings();
		}

		string text;
		if (strings.TryGetValue(key, out text))
		{
			return text;
		}

		if (!missingStrings.Contains(key))
		{
			missingStrings.Add(key);
		}
		return key;
	}

	// there is one sheet of strings, so the sheet name is not needed
	public static string Get(string key, string sheet)
	{
		return Get(key);
	}

	// adds the text of prefix1suffix, prefix2suffix, ... for as long as there are such keys
	public static void LoopThroughStringKeys(string prefix, string suffix, ref List<string> list)
	{
		if (strings == null)
		{
			LoadStrings();
		}

		for (int i = 1; strings.ContainsKey(prefix + i + suffix); i++)
		{
			list.Add(strings[prefix + i + suffix]);
		}
	}

	public static LanguageCode CurrentLanguage()
	{
		return currentLanguage;
	}

	// the language asked for by the player's locale
	public static LanguageCode PreferredLanguage()
	{
		return preferredLanguage;
	}

	public static void SwitchLanguage(LanguageCode language)
	{
		currentLanguage = language;
		Debug.Log("Language: switched to " + language);
	}

	// langCode and regionCode as in a locale, e.g. "EN" "US", "pt" "BR"
	public static void SwitchLanguage(string langCode, string regionCode)
	{
		string lang = (langCode != null) ? langCode.ToUpper() : "EN";
		string region = (regionCode != null) ? regionCode.ToUpper() : string.Empty;

		LanguageCode language;
		switch (lang)
		{
		case "FR":
			language = LanguageCode.FRENCH;
			break;
		case "DE":
			language = LanguageCode.GERMAN;
			break;
		case "IT":
			language = LanguageCode.ITALIAN;
			break;
		case "ES":
			language = (region == "ES") ? LanguageCode.SPANISH_SPAIN : LanguageCode.SPANISH_AMERICA;
			break;
		case "PT":
			language = LanguageCode.PORTUGUESE_BRAZIL;
			break;
		case "TR":
			language = LanguageCode.TURKISH;
			break;
		default:
			language = LanguageCode.ENGLISH;
			break;
		}

		preferredLanguage = language;
		SwitchLanguage(language);
	}

	public static void PrintAllMissingStrings()
	{
		Debug.Log("Language: " + missingStrings.Count + " keys without text");
		foreach (string key in missingStrings)
		{
			Debug.Log("Language: missing string: " + key);
		}
	}
}
