using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// Online races: matchmaking, friends match and Steam lobby, the next-race vote, host migration, messaging.
// The engine's legacy networking is one process with no peers: hosting works, a search finds no other game.
[Collection("engine")]
public class OnlineTests : IDisposable
{
	public OnlineTests()
	{
		StandInEngine.Reset();
		Network.Disconnect();
		// Each test gets its own data folder, so a profile saved by one test never reaches
		// another. Dispose deletes it.
		StandInSettings.PersistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "online-tests-" + Guid.NewGuid().ToString("N"));
		int port = GameServerStandIn.Start(0);
		StandInSettings.HostMap = StandInSettings.ParseHostMap("game-server.example=127.0.0.1:" + port + ",files.example=127.0.0.1:" + port);
	}

	public void Dispose()
	{
		Network.Disconnect();
		StandInEngine.Reset();
		GameServerStandIn.Stop();
		StandInSettings.HostMap = null;
		// A folder that is missing or still in use is left behind; no assertion depends on its
		// removal.
		try { System.IO.Directory.Delete(StandInSettings.PersistentDataPath, true); } catch (System.IO.IOException) { }
		StandInSettings.PersistentDataPath = null;
	}

	// The scene's "NetManager" object (its prefab is not here), initialised as the garage does.
	static NetworkManager NetManager()
	{
		GameObject go = new GameObject("NetManager");
		go.AddComponent<NetworkView>();
		NetworkManager mgr = go.AddComponent<NetworkManager>();
		go.AddComponent<NetworkRaceChooser>();
		go.AddComponent<RPCSender>();
		mgr.hostUseProxy = false;
		new GameObject("PlayerProfileData").AddComponent<PlayerProfileData>();
		Frames(1);   // the profile loads its tables
		mgr.Initialize();
		Frames(2);
		return mgr;
	}

	static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
		{
			StandInEngine.RunFrame();
		}
	}

	static RacerPlayer LocalRacer(int natRank)
	{
		RacerManager.GetInstance().CreateRacerPlayer(new CarConfig());
		RacerPlayer player = RacerManager.GetInstance().racerPlayer;
		player.Name = "Me";
		player.natRank = natRank;
		// The local racer takes the engine's own player guid, so host checks compare it with
		// Network.player.
		player.networkId.Guid = Network.player.guid;
		return player;
	}

	static Racer OtherRacer<T>(string name, string guid, int natRank, int playerId) where T : Racer
	{
		Racer racer = new GameObject(name).AddComponent<T>();
		racer.Name = name;
		racer.networkId.Guid = guid;
		racer.natRank = natRank;
		// The player id breaks ties between racers of equal NAT rank when host candidates are
		// ordered.
		racer.networkPlayerId = playerId;
		RacerManager.GetInstance().racers.Add(racer);
		return racer;
	}

	[Fact]
	public void QuickMatchFindingNoGameHostsItFillsTheGridWithAIAndLoadsTheRace()
	{
		NetworkManager mgr = NetManager();
		LocalRacer(0);
		new GameObject("FxManager").AddComponent<FxManager>(); // as the garage makes it, in the garage scene's lighting
		new GameObject("EnvironmentLighting").AddComponent<EnvironmentLighting>();
		oobUIOnlineQuickMatch quickMatch = new GameObject("QuickMatch").AddComponent<oobUIOnlineQuickMatch>();

		Assert.True(mgr.StartQuickMatch());
		// the panel's own StartQuickMatch needs the garage menu of the garage scene: the panel is put where it leaves it
		FieldInfo status = typeof(oobUIOnlineQuickMatch).GetField("status", BindingFlags.NonPublic | BindingFlags.Instance);
		// The panel's status enum is not public, so its value is set by name.
		status.SetValue(quickMatch, Enum.Parse(status.FieldType, "Matchmaking"));   // with the lobby time over
		// Eight frames are enough to search, find nothing, host, register, add the AI racers and
		// load the race.
		Frames(8);
		Assert.True(NetworkManager.IsServer());
		Assert.Equal(NetworkManager.eMatchmakingStatus.ConnectedAsHost, mgr.matchmakingStatus);
		Assert.True(mgr.masterServerRegistrationSucceeded);
		Assert.Equal(mgr.BaseGameNameQuickMatch, mgr.currentGameName);
		// four AI make the quick match's five racers with the player, whose garage car stays in the garage
		Assert.Equal(4, RacerManager.GetInstance().racers.FindAll(r => r != null && r.IsAI()).Count);
		string raceName, levelName;
		Assert.True(mgr.raceChooser.GetWinner(out raceName, out levelName));
		Assert.True(mgr.startedFirstRace);
		Assert.Equal(raceName, StandInEngine.loadedLevelName);
	}

	[Fact]
	public void HostingAFriendsMatchCreatesTheSteamLobbyFriendsJoinBy()
	{
		NetworkManager mgr = NetManager();
		LocalRacer(0);

		Assert.True(mgr.StartFriendsMatch());
		Frames(4);
		Assert.True(NetworkManager.IsServer());
		Assert.Equal(NetworkManager.eMatchType.FriendsMatch, mgr.matchType);
		Assert.True(mgr.IsCompatibleFriendsMatch(mgr.currentGameName));
		Assert.True(SteamLobby.lobbyId.HasValue);
		ManagedSteam.IMatchmaking lobbies = Steamworks.SteamInterface.Matchmaking;
		Assert.Equal(mgr.currentGameName, lobbies.GetLobbyData(SteamLobby.lobbyId.Value, "gamename"));
		Assert.Equal(Network.player.guid, lobbies.GetLobbyData(SteamLobby.lobbyId.Value, "hostguid"));

		mgr.Disconnect();
		Assert.False(SteamLobby.lobbyId.HasValue);
		Assert.False(NetworkManager.IsConnected());
	}

	[Fact]
	public void TheNextRaceVotePicksTheRaceWithMostVotes()
	{
		NetworkManager mgr = NetManager();
		NetworkRaceChooser chooser = mgr.raceChooser;
		chooser.allRaces = new List<string> { "RaceA", "RaceB", "RaceC", "RaceD" };
		// Seven connections, without NAT punchthrough.
		Network.InitializeServer(7, mgr.serverPort, false);
		chooser.RandomizeChoices();   // reaches everyone through the SetRaceChoices RPC
		Assert.Equal(NetworkRaceChooser.MAX_CHOICES, chooser.currentRaceChoices.Count);

		// Votes go to indexes 2, 2 and 0. That gives counts of 1, 0 and 2, and choice 2 wins with
		// two votes.
		LocalRacer(0).reliableSyncData.nextRaceVote = 2;
		OtherRacer<RacerRemote>("Ann", "g1", 1, 1).reliableSyncData.nextRaceVote = 2;
		OtherRacer<RacerRemote>("Bob", "g2", 1, 2).reliableSyncData.nextRaceVote = 0;
		Assert.Equal(2, chooser.GetCurrentlyWinningRaceIndex());

		string raceName, levelName;
		chooser.SelectWinner(out raceName, out levelName);
		Assert.Equal(chooser.currentRaceChoices[2], raceName);
		Assert.Equal(new List<int> { 1, 0, 2 }, chooser.finalVoteCounts);
		Assert.NotEqual(0, chooser.raceRandomSeed);

		// the race just played stays among the next choices
		chooser.RandomizeChoices();
		Assert.Contains(raceName, chooser.currentRaceChoices);
	}

	// HostMigration waits 10 s of real time for the old session to close, and up to 30 s for reconnects:
	// the test starts its clock that much earlier.
	class HostMigrationStartedEarlier : HostMigration
	{
		public List<Racer> Candidates { get { return hostCandidates; } }
		public void StartedSecondsAgo(float seconds) { migrationStartTime -= seconds; }
	}

	// The host quits while the next race loads: the migration dialog (a prefab, not here) waits for the level.
	static HostMigrationStartedEarlier Migration(NetworkManager mgr)
	{
		// Marks a race as loading, which the migration waits on.
		typeof(NetworkManager).GetProperty("loadingRace").SetValue(mgr, true);
		// The old component is removed immediately, so the subclass replaces it instead of sitting
		// beside it.
		UnityEngine.Object.DestroyImmediate(mgr.hostMigration);
		mgr.hostMigration = mgr.gameObject.AddComponent<HostMigrationStartedEarlier>();
		return (HostMigrationStartedEarlier)mgr.hostMigration;
	}

	[Fact]
	public void HostMigrationRanksTheCandidatesAndTheBestOneHostsAgain()
	{
		NetworkManager mgr = NetManager();
		HostMigrationStartedEarlier migration = Migration(mgr);
		mgr.matchType = NetworkManager.eMatchType.QuickMatch;
		mgr.hostGuid = "old-host";
		RacerPlayer me = LocalRacer(1);
		// This racer's guid matches hostGuid, so it is the old host and never a candidate.
		OtherRacer<RacerRemote>("Host", "old-host", 0, 0);
		Racer ann = OtherRacer<RacerRemote>("Ann", "g1", 2, 1);
		mgr.raceChooser.currentRaceChoices = new List<string> { "RaceA", "RaceB", "RaceC" };   // as the old host chose
		mgr.raceChooser.finalVoteCounts = new List<int> { 1, 0, 0 };
		mgr.raceChooser.winningRace = "RaceA";

		migration.StartMigration();
		Assert.True(migration.inProgress);
		Assert.Equal(new List<Racer> { me, ann }, migration.Candidates);
		Assert.True(mgr.IsPaused());

		// 31 s is past both the 10 s wait for the old session and the 30 s limit for reconnects.
		migration.StartedSecondsAgo(31f);
		Frames(6);
		Assert.True(NetworkManager.IsServer());
		Assert.Same(me, migration.hostCandidateRacer);
		Assert.Equal(Network.player.guid, mgr.hostGuid);
		Assert.True(migration.ending);                    // everyone is told when play resumes
		Assert.DoesNotContain(ann, RacerManager.GetInstance().racers);   // Ann did not reconnect in time
	}

	[Fact]
	public void HostCandidatesSkipAIOldHostAndCellularAndSortByNATThenPlayerId()
	{
		NetworkManager mgr = NetManager();
		HostMigrationStartedEarlier migration = Migration(mgr);
		mgr.hostGuid = "old-host";
		RacerPlayer me = LocalRacer(2);
		Racer bob = OtherRacer<RacerRemote>("Bob", "g2", 1, 5);
		Racer ann = OtherRacer<RacerRemote>("Ann", "g1", 1, 3);
		OtherRacer<RacerRemote>("Host", "old-host", 0, 0);
		// NAT rank 4 means a cellular connection, which is never a host candidate.
		OtherRacer<RacerRemote>("Cell", "g3", 4, 4);
		OtherRacer<RacerAI>("Bot", "g4", 0, 6);
		Racer loading = OtherRacer<RacerRemote>("Loading", "g5", 0, 7);
		foreach (Racer racer in RacerManager.GetInstance().racers)
		{
			// The loading racer has the best NAT rank, 0, yet it is still ranked after every racer
			// still racing.
			racer.reliableSyncData.raceState = racer == loading ? RACESTATE.NET_LOADNEXTRACE : RACESTATE.MAINRACELOOP;   // racing before loading
		}

		migration.StartMigration();
		Assert.Equal(new List<Racer> { ann, bob, me, loading }, migration.Candidates);
	}

	[Fact]
	public void AnRPCSentThroughRPCSenderReachesTheNetworkManagerOnEveryone()
	{
		NetworkManager mgr = NetManager();
		Network.InitializeServer(7, mgr.serverPort, false);
		double now = Network.time;
		// The start is set 5 s ahead with seed 1234. The range below allows for the time the call
		// takes.
		mgr.rpcSender.SendToAll_SetRaceStartTime(mgr.networkView, 5f, 1234, string.Empty);
		Assert.Equal(1234, mgr.synchronizedRandomSeed);
		Assert.InRange(mgr.raceStartTime.Value - now, 4.9, 5.5);
		Assert.False(mgr.IsTimeToStartRace());

		mgr.rpcSender.SendToAll_RestartRace(mgr.networkView);
		// A restart clears both the start time and the seed.
		Assert.Null(mgr.raceStartTime);
		Assert.Equal(0, mgr.synchronizedRandomSeed);
	}

	[Fact]
	public void NetworkSerializationPacksQuaternionsVectorsAndFloatsWithinTheirPrecision()
	{
		Quaternion q = Quaternion.Euler(30f, -120f, 45f);
		// q and -q are the same rotation, and the sign of w must survive the round trip for both.
		foreach (Quaternion original in new[] { q, new Quaternion(-q.x, -q.y, -q.z, -q.w) })
		{
			Quaternion back;
			NetworkSerialization.UnpackUnitQuaternion(NetworkSerialization.PackUnitQuaternion(original), out back);
			Assert.InRange(Quaternion.Angle(original, back), 0f, 1f);
			Assert.Equal(Math.Sign(original.w), Math.Sign(back.w));
		}

		// vectors in 16-bit centimetres (clamped), unit floats in 8 bits
		Assert.Equal(123.46f, NetworkSerialization.UnpackFloat16bits(NetworkSerialization.PackFloat16bits(123.456f)));
		Assert.Equal(short.MaxValue, NetworkSerialization.PackFloat16bits(400f));
		// Eight bits spread over -1..1 give a step of about 2/255, roughly 0.008, within the 0.01
		// allowed.
		Assert.InRange(NetworkSerialization.UnpackFloatNeg1ToPos1_From_8bits(NetworkSerialization.PackFloatNeg1ToPos1_Into_8bits(-0.5f)), -0.51f, -0.49f);
	}

	[Fact]
	public void ConnectionTestRanksTheNATAndHostCommentsCarryIt()
	{
		NetworkManager mgr = NetManager();
		Assert.Equal(0, mgr.GetNATRank());   // a public address, found by the first frames' test

		int natRank;
		// The rank is the field after "NAT:"; a trailing field such as ":Cellular" is tolerated.
		Assert.True(mgr.GetNATFromString("proxy:10.0.0.1:10746:NAT:3:Cellular", out natRank));
		Assert.Equal(3, natRank);
		string ip;
		int port;
		Assert.True(mgr.GetProxyFromString("proxy:10.0.0.1:10746:NAT:3", out ip, out port));
		Assert.Equal("10.0.0.1", ip);
		Assert.Equal(10746, port);
		// There is no proxy address before ":NAT", so parsing fails.
		Assert.False(mgr.GetProxyFromString(":NAT:0", out ip, out port));

		Application.StandInSetInternetReachability(NetworkReachability.ReachableViaCarrierDataNetwork);
		try
		{
			Assert.Equal(4, mgr.GetNATRank());   // cellular: never a host candidate
		}
		finally
		{
			// Reachability is engine-wide state, so LAN is restored for the tests that follow.
			Application.StandInSetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
		}
	}

	[Fact]
	public void MessagingLogsInOnThePlayersChannelAndAPingMarksTheFriendInGame()
	{
		NetworkManager mgr = NetManager();
		PlayerProfileData ppd = GameObject.Find("PlayerProfileData").GetComponent<PlayerProfileData>();
		NetworkPlayerMessaging messaging = ppd.messaging;   // the boot logs in on the player's private channel
		UnityPubNub channel = (UnityPubNub)typeof(NetworkPlayerMessaging).GetField("privateIncomingChannel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(messaging);
		Assert.Equal(ppd.PrimaryUserId + "_in", channel.channel);
		Assert.Equal("PUBNUB_SUBSCRIBE_KEY", channel.subscribeKey);

		PlayerFacebookFriend friend = new PlayerFacebookFriend("76561190000000002", "Ann", PlayerFacebookFriend.FriendSource.STEAM);
		ppd.facebookAppFriends.AddEntry(friend);
		MethodInfo incoming = typeof(NetworkPlayerMessaging).GetMethod("IncomingPrivateMessage", BindingFlags.NonPublic | BindingFlags.Instance);
		// A ping carries the friend's id, and that friend is then marked in game.
		incoming.Invoke(messaging, new object[] { new Dictionary<string, object> { { "ping", friend.facebookId } } });
		Assert.True(friend.IsInGame());

		// an invite to a game of another version, or to the game we are in, is dropped before it is shown
		mgr.inviteManager.AddInvite(friend, "OtherGame_1.0", 5);
		// The session below equals the current game, so that invite is dropped as well.
		mgr.currentGameName = mgr.BaseGameNameFriendsMatch + friend.facebookId;
		incoming.Invoke(messaging, new object[] { new Dictionary<string, object> { { "joinme", friend.facebookId }, { "session", mgr.currentGameName }, { "ticketCost", "3" } } });
		Assert.Null(GameObject.Find("oobUIInviteOverlay"));

		// an invite to another friends match is shown on the invite overlay
		mgr.currentGameName = null;
		incoming.Invoke(messaging, new object[] { new Dictionary<string, object> { { "joinme", friend.facebookId }, { "session", mgr.BaseGameNameFriendsMatch + friend.facebookId }, { "ticketCost", "3" } } });
		Assert.Equal("Ann", GameObject.Find("oobUIInviteOverlay").GetComponent<oobUIInviteOverlay>().playerName.Text);
	}
}
