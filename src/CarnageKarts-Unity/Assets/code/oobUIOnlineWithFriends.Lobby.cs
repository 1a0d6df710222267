using UnityEngine;

public partial class oobUIOnlineWithFriends
{
	// Connected to the friends match (host or client): bring in the lobby with the racers already in the match;
	// the ones who join later come in through RemoteRacerJoined.
	void ShowLobby()
	{
		if (endRaceLobby == null)
		{
			// This is looked up by name once and then cached. If no object has that name,
			// GetComponent is called on null and throws.
			endRaceLobby = UnityEngine.GameObject.Find("oobUIEndRaceLobby").GetComponent<oobUIEndRaceLobby>();
		}

		endRaceLobby.ShowGarageLobby();

		foreach (Racer racer in RacerManager.GetInstance().racers)
		{
			if (racer != null)
			{
				// Every racer already in the match is listed as a Steam player.
				endRaceLobby.AddRacer(racer.Name, racer.networkId, NetworkManager.ePlatform.Steam);
			}
		}
	}
}
