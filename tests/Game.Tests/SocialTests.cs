/*
 * Exercises the friends, crew, leaderboard and challenge features end to end through the UI
 * objects and the player profile. The constructor starts a fresh engine and a local game server on
 * a port it picks, and maps the game's server host to that port. It also gives the profile the
 * logged-in player p1, and Dispose undoes all of this. Post feeds other players' data to the
 * server. RunUntil pumps frames until the game's asynchronous replies arrive, and the helpers
 * build the UI objects the tests read back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Xunit;

// J17 challenges, J18 leaderboards, J19 friends and crew: through the friends tabs, the leaderboard lists and the
// challenge panel, against the game-server stand-in.
[Collection("engine")]
public class SocialTests : IDisposable
{
	/// <summary>
	/// The profile every test acts through, logged in as p1 by the constructor.
	/// </summary>
	private readonly PlayerProfileData ppd;
	/// <summary>
	/// A fresh folder per instance, so saved data never carries over between tests; Dispose deletes
	/// it.
	/// </summary>
	private readonly string savePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "social-tests-" + Guid.NewGuid().ToString("N"));

	public SocialTests()
	{
		// Engine state is static, so it is reset first; the xunit collection keeps classes in the
		// same collection from running at the same time.
		StandInEngine.Reset();
		StandInSettings.PersistentDataPath = savePath;
		// Start returns the port it listens on, which the host map then points the game's server
		// name at.
		int port = GameServerStandIn.Start(0);
		StandInSettings.HostMap = StandInSettings.ParseHostMap("game-server.example=127.0.0.1:" + port);
		new GameObject("NetManager").AddComponent<NetworkManager>();
		ppd = new GameObject("PlayerProfileData").AddComponent<PlayerProfileData>();
		// One frame lets the new components start before the profile is given a login.
		StandInEngine.RunFrame();
		// p1 is the id that the server's race times and the challenge owner check later match
		// against.
		ppd.SetFacebookUserAndAccessToken("p1 token");
		ppd.SetFacebookUserNameAndPicture("Player One,");
	}

	public void Dispose()
	{
		GameServerStandIn.Stop();
		StandInSettings.HostMap = null;
		StandInSettings.PersistentDataPath = null;
		StandInSettings.ResourcesPath = null;
		// The challenge test turns single player mode on and it is static, so it is turned off
		// here for the tests that follow.
		SinglePlayer.singlePlayerMode = false;
		StandInEngine.Reset();
		// Only present if something was saved during the test.
		if (System.IO.Directory.Exists(savePath))
		{
			System.IO.Directory.Delete(savePath, true);
		}
	}

	// other players, as their own clients would report to the server
	private static void Post(string commands)
	{
		// The body is a UTF-8 JSON array of commands, sent as a POST because it carries data.
		WWW request = new WWW("https://game-server.example/oobdata/", Encoding.UTF8.GetBytes(commands));
		RunUntil(() => request.isDone);
		Assert.Null(request.error);
	}

	private static void RunUntil(Func<bool> done)
	{
		// A wall-clock deadline of 10 seconds, so a reply that never comes fails the test instead
		// of hanging it.
		DateTime end = DateTime.UtcNow.AddSeconds(10);
		while (!done() && DateTime.UtcNow < end)
		{
			StandInEngine.RunFrame();
			// Gives the server thread time to answer between frames.
			System.Threading.Thread.Sleep(2);
		}
		// Fails here if the deadline passed before the condition held.
		Assert.True(done());
	}

	[Fact]
	public void J19_FriendsPresenceRepliesMarkFriendsOnlineAndJoinable()
	{
		// Only f1 gets a presence, so f2 has none and should come back offline.
		Post("[{\"command\":\"SetPresence\",\"id\":\"f1\",\"race\":\"race_docks\",\"session\":\"cs_f1\",\"numPlayers\":3}]");
		// Friend records are id,name, entries separated by semicolons.
		ppd.SetFacebookAllFriends("f1,Alpha,;f2,Bravo,;");
		ppd.SetFacebookAppFriends("f1,Alpha,;f2,Bravo,;");

		PlayerListTabbed.Instance.ShowUI();
		// The presence reply arrives asynchronously, so this waits for the list and both of its
		// rows.
		RunUntil(() => GameObject.Find("PlayerListTabbed/friends/list") != null && PlayerListTabbed.Instance.tabs[0].scrollList.Count == 2);

		PlayerFacebookFriend alpha = ppd.GetFacebookFriendData("f1");
		PlayerFacebookFriend bravo = ppd.GetFacebookFriendData("f2");
		Assert.True(alpha.IsOnline() && alpha.IsInGame() && alpha.IsJoinable());
		Assert.Equal("cs_f1", alpha.session);
		Assert.Equal(3, alpha.numPlayers);
		Assert.False(bravo.IsOnline() || bravo.IsJoinable());
		// Only Alpha has a presence with a race, so the count is 1.
		Assert.Equal(1, ppd.CountInGameFriends());
		Assert.Equal(new[] { "Alpha", "Bravo" }, RowNames(PlayerListTabbed.Instance.tabs[0]));

		// the crew tab, once the crew is set up from the savegame: no crew yet, so both friends are rows to invite
		ppd.SetupFacebookCrewMembers("p1");
		PlayerListTabbed.Instance.ShowTab(PlayerListTabbed.Instance.tabs[1]);
		// The crew rows fill in after a frame or more, so this waits for both of them.
		RunUntil(() => RowNames(PlayerListTabbed.Instance.tabs[1]).Length == 2);
		Assert.Equal(new[] { "Alpha", "Bravo" }, RowNames(PlayerListTabbed.Instance.tabs[1]));
	}

	// the names on the rows of a tab's list that hold a player panel
	private static string[] RowNames(PlayerListTab tab)
	{
		List<string> names = new List<string>();
		for (int i = 0; i < tab.scrollList.Count; i++)
		{
			// Rows without a player panel are skipped, so only player rows give names.
			PlayerPanel panel = tab.scrollList.GetItem(i).gameObject.GetComponentInChildren<PlayerPanel>();
			if (panel != null)
			{
				names.Add(panel.transform.FindChild("PlayerName").GetComponent<SpriteText>().Text);
			}
		}
		return names.ToArray();
	}

	[Fact]
	public void J18_LeaderboardFriendTimesAreSortedAndThePlayersRankShown()
	{
		// The four times are posted out of order, and x9 is no friend of p1, so the friends list
		// holds Alpha 40, Player One 52 and Bravo 61.25.
		Post("[{\"command\":\"SetRaceTime\",\"id\":\"x9\",\"race\":\"race_docks\",\"username\":\"Stranger\",\"time\":30.5}," +
			"{\"command\":\"SetRaceTime\",\"id\":\"f2\",\"race\":\"race_docks\",\"username\":\"Bravo\",\"time\":61.25}," +
			"{\"command\":\"SetRaceTime\",\"id\":\"p1\",\"race\":\"race_docks\",\"username\":\"Player One\",\"time\":52}," +
			"{\"command\":\"SetRaceTime\",\"id\":\"f1\",\"race\":\"race_docks\",\"username\":\"Alpha\",\"time\":40}]");
		ppd.SetFacebookAppFriends("f1,Alpha,;f2,Bravo,;");

		oobUILeaderboardList list = FriendsLeaderboard();
		list.GetFriendTimes("race_docks");
		string[] names = Names(list);
		// Three friend rows, sorted by time, and a blank fourth line to make up maxDisplayLines of
		// 4.
		Assert.Equal(new[] { "Alpha", "Player One", "Bravo", "" }, names);
		oobUILeaderboardRacerEntry[] entries = list.GetComponentsInChildren<oobUILeaderboardRacerEntry>(true);
		// The rank counts the stranger's 30.5 as well: 30.5, 40, 52 puts Player One third,
		// although it is the second row.
		Assert.Equal("#3", entries[1].transform.FindChild("Rank").GetComponent<SpriteText>().Text);
		Assert.Equal(Color.yellow, entries[1].transform.FindChild("Name").GetComponent<SpriteText>().Color);
		Assert.NotEqual(Color.yellow, entries[0].transform.FindChild("Name").GetComponent<SpriteText>().Color);
	}

	// J18: a time the player's own game reports from a locale that writes decimals with a comma reaches the leaderboard.
	[Fact]
	public void J18_ARaceTimeReportedUnderACommaLocaleIsOnTheLeaderboard()
	{
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		// InvariantCulture is read-only, so a clone is changed to write decimals with a comma.
		System.Globalization.CultureInfo comma = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
		comma.NumberFormat.NumberDecimalSeparator = ",";
		RaceResults results = new RaceResults();
		results.raceName = "race_docks";
		results.vehicle = "oob_Jeep01_resource";
		results.position = 2;
		results.time = 52.5f;
		bool reported = false;
		// Set just around the report, and put back in finally even if the wait fails.
		System.Globalization.CultureInfo.CurrentCulture = comma;
		try
		{
			ppd.RaceFinishedSendToServer(results, raceOverDelegate: () => reported = true);
			RunUntil(() => reported);
		}
		finally
		{
			System.Globalization.CultureInfo.CurrentCulture = culture;
		}

		oobUILeaderboardList list = FriendsLeaderboard();
		list.GetFriendTimes("race_docks");
		// No app friends are set here, so the player's own time must be the first name.
		Assert.Equal("Player One", Names(list)[0]);
	}

	// the leaderboard list with its entry template (name, time, rank and the three avatar images)
	private static oobUILeaderboardList FriendsLeaderboard()
	{
		new GameObject("oobUICamera").AddComponent<Camera>();
		GameObject template = new GameObject("EntryTemplate");
		foreach (string label in new[] { "Name", "Time", "Rank" })
		{
			Child(template, label).AddComponent<SpriteText>();
		}
		foreach (string image in new[] { "Image", "ImageSteam", "ImageGameCenter" })
		{
			Child(template, image).AddComponent<UIButton>();
			Child(template, image).AddComponent<UISpriteButton>();
		}
		template.AddComponent<EZScreenPlacement>();
		template.AddComponent<oobUILeaderboardRacerEntry>();

		oobUILeaderboardList list = new GameObject("FriendsLeaderboard").AddComponent<oobUILeaderboardList>();
		list.pageEntryPrefab = template;
		// Names waits for exactly this many entries, so shorter results are padded with blank
		// rows.
		list.maxDisplayLines = 4;
		// Marks the player's own row, which the J18 test checks.
		list.playerHighlightColor = Color.yellow;
		return list;
	}

	// the names the list shows once its request is answered
	private static string[] Names(oobUILeaderboardList list)
	{
		// One frame first, then waits until all entries, inactive ones included, exist.
		StandInEngine.RunFrame();
		RunUntil(() => list.GetComponentsInChildren<oobUILeaderboardRacerEntry>(true).Length == list.maxDisplayLines);
		return Array.ConvertAll(list.GetComponentsInChildren<oobUILeaderboardRacerEntry>(true), e => e.transform.FindChild("Name").GetComponent<SpriteText>().Text);
	}

	private static GameObject Child(GameObject parent, string path)
	{
		// Walks the slash-separated path, creating each missing level. Calling it twice with one
		// path returns the same object, which is how two components end up on one child.
		foreach (string name in path.Split('/'))
		{
			Transform t = parent.transform.FindChild(name);
			if (t == null)
			{
				t = new GameObject(name).transform;
				t.parent = parent.transform;
			}
			parent = t.gameObject;
		}
		return parent;
	}

	// the challenge panel as the garage scene holds it: race list, poster template and the details view's images
	private static oobUIChallengeSelectPanel ChallengePanel()
	{
		GameObject textures = new GameObject("RaceTextureArray");
		// While the object is inactive, the component's startup waits until it is activated, so
		// images is already set to an empty array when it runs.
		textures.SetActive(false);
		textures.AddComponent<RaceTextureArray>().images = new Texture2D[0];
		textures.SetActive(true);

		GameObject panel = new GameObject("oobUIChallengeSelectPanel");
		GameObject item = Child(panel, "RaceSelectItem");
		// Keeps the poster template hidden; GetComponentsInChildren without includeInactive then
		// counts only the posters the panel shows.
		item.SetActive(false);
		oobUIChallengeListItem poster = item.AddComponent<oobUIChallengeListItem>();
		poster.hostingIcon = Child(item, "HostingIcon").AddComponent<UIButton>();
		// Gives the hosting icon a renderer whose enabled flag the test asserts.
		poster.hostingIcon.gameObject.AddComponent<MeshRenderer>();
		poster.raceNameText = Child(item, "RaceName").AddComponent<SpriteText>();

		GameObject list = Child(panel, "RaceList");
		list.AddComponent<EZScreenPlacement>();
		Child(list, "ScrollList").AddComponent<UIScrollList>();
		// Three detail rows, each with three avatar images, nine paths in all.
		foreach (string who in new[] { "raceHost", "raceLeader", "raceYourTime" })
		{
			foreach (string image in new[] { "FbImage", "SteamImage", "GameCenterImage" })
			{
				Child(list, "DetailsViewItems/challengeObjects/" + who + "/" + image).AddComponent<UIButton>();
				Child(list, "DetailsViewItems/challengeObjects/" + who + "/" + image).AddComponent<UISpriteButton>();
			}
		}
		list.AddComponent<oobUIHorizontalRaceList>();
		return panel.AddComponent<oobUIChallengeSelectPanel>();
	}

	[Fact]
	public void J17_AChallengeCreatedFromARacePostsToTheServerAndAppearsInTheList()
	{
		// the challenge race list's play button: a first challenge race, its challenge not created yet
		SinglePlayer.singlePlayerMode = true;
		SinglePlayer.CreateIfRunningSinglePlayer();
		SinglePlayer.instance.challengeConfig = new ChallengeConfig(null, null, null, null, 0);
		// With no challenge id yet, finishing the first challenge race is what creates the
		// challenge on the server.
		SinglePlayer.instance.firstChallengeModeRace = true;
		RaceResults results = new RaceResults();
		results.raceName = "race_docks";
		results.vehicle = "oob_Coupe01_resource";
		results.time = 47.5f;
		SinglePlayer.instance.RaceFinished(results);
		// The id is filled in once the server answers.
		RunUntil(() => SinglePlayer.instance.challengeConfig.challengeId != null);
		string challengeId = SinglePlayer.instance.challengeConfig.challengeId;

		oobUIChallengeSelectPanel panel = ChallengePanel();
		panel.PopulateAndBringInForward();
		// At least the new challenge and the poster for adding a random race.
		RunUntil(() => panel.GetComponentsInChildren<oobUIChallengeListItem>().Length >= 2);

		oobUIChallengeListItem[] posters = panel.GetComponentsInChildren<oobUIChallengeListItem>();
		oobUIChallengeRaceInfo info = (oobUIChallengeRaceInfo)posters[0].Data;
		Assert.Equal(challengeId, info.challengeId);
		Assert.Equal("p1", info.ownerId);
		Assert.Equal("race_docks", info.GetRaceAssetName());
		// Shown because p1, the player, owns this challenge.
		Assert.True(posters[0].hostingIcon.gameObject.renderer.enabled);
		Assert.IsType<oobUIChallengeRandomAddRaceInfo>(posters[1].Data);
	}

	[Fact]
	public void LeaderboardPagesComeFromTheQueryCacheUntilItIsCleared()
	{
		Post("[{\"command\":\"SetRaceTime\",\"id\":\"p1\",\"race\":\"race_docks\",\"username\":\"Player One\",\"time\":52}," +
			"{\"command\":\"SetRaceTime\",\"id\":\"f1\",\"race\":\"race_docks\",\"username\":\"Alpha\",\"time\":60}]");
		ppd.SetFacebookAppFriends("f1,Alpha,;");
		oobUILeaderboardList list = FriendsLeaderboard();
		list.GetFriendTimes("race_docks");
		Assert.Equal(new[] { "Player One", "Alpha", "", "" }, Names(list));

		// Alpha's 41 would now lead, but the next request is answered from the cache, so the order
		// stays the same.
		Post("[{\"command\":\"SetRaceTime\",\"id\":\"f1\",\"race\":\"race_docks\",\"username\":\"Alpha\",\"time\":41}]");
		list.GetFriendTimes("race_docks");
		Assert.Equal(new[] { "Player One", "Alpha", "", "" }, Names(list));

		// With the cache cleared, the list asks the server again and Alpha's 41 comes first.
		ppd.leaderboardData.ClearQueryCache();
		list.GetFriendTimes("race_docks");
		Assert.Equal(new[] { "Alpha", "Player One", "", "" }, Names(list));
	}

	[Fact]
	public void FriendListsReplaceOnlyTheirOwnSourceAndAPresencePollOverridesPings()
	{
		ppd.SetFacebookAllFriends("f1,Alpha,;f2,Bravo,;");
		ppd.AddFacebookAllFriends("76561190000000001,Steamer,", PlayerFacebookFriend.FriendSource.STEAM);
		// Replaces only the Facebook list: f1 goes and Bravo's name changes, while the Steam
		// friend stays, giving 2.
		ppd.SetFacebookAllFriends("f2,Bravo B,;");
		Assert.Equal(2, ppd.CountFriends());
		ppd.ClearFacebookAllFriends(PlayerFacebookFriend.FriendSource.STEAM);
		Assert.Equal(1, ppd.CountFriends());

		// a ping said f2 plays; the server knows of no presence, so the next poll takes it back
		ppd.SetFacebookAppFriends("f2,Bravo B,;");
		PlayerFacebookFriend bravo = ppd.GetFacebookFriendData("f2");
		Assert.Equal("Bravo B", bravo.name);
		// A ping marks Bravo in game with no session, so it is not joinable.
		bravo.SetInGame();
		Assert.True(bravo.IsInGame() && !bravo.IsJoinable());
		bool done = false;
		// Then sets done once the status request has run to its end.
		ppd.StartCoroutine(Then(PlayerList.DoRequestFriendStatus(ppd, ppd.GetFacebookFriendsToString(true)), () => done = true));
		RunUntil(() => done);
		Assert.False(bravo.IsInGame() || bravo.IsOnline());
	}

	[Fact]
	public void PanelsFollowTheFriendsStatusButKeepTheCrewInviteStates()
	{
		ppd.SetFacebookAllFriends("f1,Alpha,;f2,Bravo,;");
		PlayerFacebookFriend alpha = ppd.facebookAllFriends.ToList()[0];
		alpha.SetInGame();

		PlayerPanelProxy playing = new GameObject("Alpha").AddComponent<PlayerPanelProxy>();
		playing.friend = alpha;
		PlayerPanelProxy invitable = new GameObject("Bravo").AddComponent<PlayerPanelProxy>();
		invitable.friend = ppd.facebookAllFriends.ToList()[1];
		// An invite state that RefreshOnlineStatus must leave as it is.
		invitable.playerState = PlayerPanelBase.PlayerState.FACEBOOK_CREW_INVITABLE;

		Assert.Equal(PlayerPanelBase.PlayerState.ONLINE_NOT_INVITABLE, playing.RefreshOnlineStatus());
		Assert.Equal(PlayerPanelBase.PlayerState.FACEBOOK_CREW_INVITABLE, invitable.RefreshOnlineStatus());
		// Clearing the presence turns the in-game friend's panel offline.
		alpha.SetPresence(null);
		Assert.Equal(PlayerPanelBase.PlayerState.OFFLINE, playing.RefreshOnlineStatus());
	}

	private static System.Collections.IEnumerator Then(System.Collections.IEnumerator routine, Action after)
	{
		// Yielding the started coroutine waits for it to finish before after runs.
		yield return OOB.GetCoroutineRunner().StartCoroutine(routine);
		after();
	}
}
