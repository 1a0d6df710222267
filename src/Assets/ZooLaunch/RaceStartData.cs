// The server's "RaceStart" reply to SetRaceStart; the game only tests that it came back.
[System.Reflection.ObfuscationAttribute(Exclude = true)]
public class RaceStartData
{
}
