/*
 * Holds one challenge's identifier, vehicle name, two integer arrays for that vehicle and a use
 * count, all set once by the constructor.
 */
using UnityEngine;

public class ChallengeConfig
{
	public string challengeId;
	public string vehicle;
	public int[] vehicleConfig;
	public int[] vehicleCustomize;
	public int vehicleUseCount;

	/// <summary>
	/// Customization comes before configuration here, the reverse of the field order, so callers
	/// must pass the arrays in this order.
	/// </summary>
	public ChallengeConfig ( string id, string veh, int[] vehCustomize, int[] vehConfig, int useCount )
	{
		challengeId = id;
		vehicle = veh;
		vehicleCustomize = vehCustomize;
		vehicleConfig = vehConfig;
		vehicleUseCount = useCount;
	}
}
