// Whether a racer created by RacerManager goes with the level (YES) or is kept through level loads (NO).
public enum DestroyOnLoad
{
	YES,
	NO
}
