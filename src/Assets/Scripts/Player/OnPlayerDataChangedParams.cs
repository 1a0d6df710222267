// What changed in the player's data: the argument of the "onPlayerDataChanged" broadcast.
public class OnPlayerDataChangedParams
{
	public bool upgradesChanged;
	public bool vehicleDataChanged;
	public bool playerPersonalDataChanged;
	public bool loginChanged;
	public bool secondaryUserChanged;
	public bool friendslistChanged;
	public bool crewDataChanged;
	public bool crewBonusChanged;
	public bool challengeDataChanged;
	public bool messageDataChanged;
}
