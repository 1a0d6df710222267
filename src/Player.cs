// What the game reads of the current player (PlayerProfileData.CurrentPlayer); PlayerData holds it.
public interface Player
{
	string GetProxy();
	int GetXp();
	int GetXpLevel();
	int GetCoins();
	int GetCash();
	int GetTickets();
	int GetCurrentVehicleId();
	int GetNumRaces();
	int GetNumOnlineRaces();
	int GetNumPaywallViews();
	bool GetLiked();
	bool GetHasFullGame();
	long GetLastUpdated();
	int GetControlIndex();
}
