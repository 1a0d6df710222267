// The languages the game can be shown in.
public enum LanguageCode
{
	ENGLISH,
	FRENCH,
	GERMAN,
	ITALIAN,
	SPANISH_SPAIN,
	SPANISH_AMERICA,
	PORTUGUESE_BRAZIL,
	TURKISH
}
