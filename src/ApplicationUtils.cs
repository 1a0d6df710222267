/*
 * Returns the current culture name with underscores in place of hyphens.
 */
using System.Globalization;
using UnityEngine;

public class ApplicationUtils {
	public static string GetLocale() {
		return CultureInfo.CurrentCulture.Name.Replace("-", "_");
	}
}
