public class TestFlightCheckpoints
{	
	//search, random location first time your multiplayer (paid or de-monised)
	public static void RaceTheWorld_Search()
	{ }
	
	//user got tired of the search and hosted something.
	public static void RaceTheWorld_Host()
	{ }
	
	//race the world race was found and successful join
	public static void RaceTheWorld_Join()
	{ }
	
	//create a lobby for friends
	public static void RaceWithFriends_Host()
	{ }
	
	//join a lobby
	public static void RaceWithFriends_Join()
	{ }
	
	//meant to be called when the handoff victories
	public static void HostMigration()
	{ }
}
