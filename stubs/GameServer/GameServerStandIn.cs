// Stand-in for the game's servers (not the real server): the oobdata/oobmsg JSON commands of game-server.example, the file hosts files.example, game-upload.example and game-storage.example, and the messaging token of messaging.example, on 127.0.0.1.
// Each command gets a reply of the shape the game's reader expects, computed from the request; what the client stores (players' unlocks and vehicles, race times, challenges, uploaded files) is kept in memory so that a later read returns it.
// It grants nothing: purchases are recorded as the client reports them, rewards are only the table's free ticket refill and like bonus, and no reply ever sets the full game.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class GameServerStandIn
{
	private const int ChallengeMinutes = 24 * 60;
	private const int RecentDays = 7;

	private class PlayerRecord
	{
		public string id;
		public string fullname;
		public string secondaryId;
		public int currentVehicle = -1;
		public int tickets;
		public int numRaces;
		public int numRaceWins;
		public int numOnlineRaces;
		public DateTime lastSeen;
		public bool ticketsReplenished;
		public bool liked;
		public List<JObject> unlocked = new List<JObject>();
		public Dictionary<int, JObject> vehicles = new Dictionary<int, JObject>();
		public Dictionary<string, int> vehicleUses = new Dictionary<string, int>();
		public JObject presence;
		public List<string> reportedChallenges = new List<string>();
	}

	private class TimeEntry
	{
		public string userId;
		public string name;
		public float time;
	}

	private class Challenge
	{
		public JObject data;
		public DateTime created;
	}

	private static readonly object sync = new object();
	private static HttpListener listener;
	private static Thread thread;
	private static int port;

	private static Dictionary<string, PlayerRecord> players;
	private static Dictionary<string, List<TimeEntry>> times;      // by race name, or challenge id
	private static Dictionary<string, Challenge> challenges;
	private static Dictionary<string, string> migratingHosts;
	private static Dictionary<string, byte[]> files;
	private static List<JObject> messages;                         // oobmsg commands, for the messaging service
	private static List<JObject> logs;                             // LogUnresponsivePlayer, LogConnectedToMatch
	private static int nextRaceId;
	private static int nextChallengeId;
	private static int nextUploadId;

	public static int Port { get { return port; } }

	// starts the server on 127.0.0.1:port (0 picks a free port) and returns the port
	public static int Start(int requestedPort)
	{
		lock (sync)
		{
			if (listener != null)
			{
				return port;
			}
			players = new Dictionary<string, PlayerRecord>();
			times = new Dictionary<string, List<TimeEntry>>();
			challenges = new Dictionary<string, Challenge>();
			migratingHosts = new Dictionary<string, string>();
			files = new Dictionary<string, byte[]>();
			messages = new List<JObject>();
			logs = new List<JObject>();
			nextRaceId = 1;
			nextChallengeId = 1;
			nextUploadId = 1;

			port = requestedPort != 0 ? requestedPort : FreePort();
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			HttpListener current = listener;
			thread = new Thread(() => Serve(current));
			thread.IsBackground = true;
			thread.Name = "GameServerStandIn";
			thread.Start();
			return port;
		}
	}

	public static void Stop()
	{
		HttpListener old;
		lock (sync)
		{
			old = listener;
			listener = null;
			thread = null;
		}
		if (old != null)
		{
			try { old.Stop(); old.Close(); }
			catch (ObjectDisposedException) { }
		}
	}

	// a file the client uploaded (by its key or path), or null
	public static byte[] GetStoredFile(string key)
	{
		lock (sync)
		{
			byte[] data;
			return files != null && files.TryGetValue(key.TrimStart('/'), out data) ? data : null;
		}
	}

	// the oobmsg commands received so far (greetings, race invites)
	public static int MessageCount
	{
		get { lock (sync) { return messages == null ? 0 : messages.Count; } }
	}

	private static int FreePort()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int p = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return p;
	}

	private static void Serve(HttpListener l)
	{
		while (true)
		{
			HttpListenerContext context;
			try
			{
				context = l.GetContext();
			}
			catch (Exception)
			{
				return; // stopped
			}
			ThreadPool.QueueUserWorkItem(_ => Handle(context));
		}
	}

	private static void Handle(HttpListenerContext context)
	{
		try
		{
			HttpListenerRequest request = context.Request;
			byte[] body;
			using (MemoryStream ms = new MemoryStream())
			{
				request.InputStream.CopyTo(ms);
				body = ms.ToArray();
			}
			string path = request.Url.AbsolutePath;
			int status = 200;
			string contentType = "application/json";
			byte[] reply;

			if (path.StartsWith("/oobdata", StringComparison.OrdinalIgnoreCase) || path.StartsWith("/oobmsg", StringComparison.OrdinalIgnoreCase))
			{
				reply = Encoding.UTF8.GetBytes(Commands(Encoding.UTF8.GetString(body), path.StartsWith("/oobmsg", StringComparison.OrdinalIgnoreCase)));
			}
			else if (path.Equals("/connect/token", StringComparison.OrdinalIgnoreCase))
			{
				string name = FormField(body, request.ContentType, "oobname");
				reply = Encoding.UTF8.GetBytes(new JObject(new JProperty("access_token", "msg-" + Hex(name ?? "player")), new JProperty("token_type", "Bearer")).ToString(Formatting.None));
			}
			else if (request.HttpMethod == "POST" || request.HttpMethod == "PUT")
			{
				reply = StoreFile(path, body, request.ContentType);
			}
			else
			{
				byte[] data = GetStoredFile(path);
				if (data == null)
				{
					status = 404;
					reply = Encoding.UTF8.GetBytes("Not found");
					contentType = "text/plain";
				}
				else
				{
					reply = data;
					contentType = path.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? "image/png" : "application/octet-stream";
				}
			}
			context.Response.StatusCode = status;
			context.Response.ContentType = contentType;
			context.Response.ContentLength64 = reply.Length;
			context.Response.OutputStream.Write(reply, 0, reply.Length);
			context.Response.OutputStream.Close();
		}
		catch (Exception e)
		{
			try
			{
				context.Response.StatusCode = 500;
				byte[] err = Encoding.UTF8.GetBytes(e.Message);
				context.Response.OutputStream.Write(err, 0, err.Length);
				context.Response.OutputStream.Close();
			}
			catch (Exception) { }
		}
	}

	//------------------------------------------------------------------
	// files: S3 style uploads (a multipart form with "key" and "file"), or a body put at a path
	//------------------------------------------------------------------
	private static byte[] StoreFile(string path, byte[] body, string contentType)
	{
		string key = path.TrimStart('/');
		byte[] data = body;
		if (contentType != null && contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
		{
			Dictionary<string, byte[]> parts = Multipart(body, contentType);
			byte[] k;
			if (parts.TryGetValue("key", out k))
			{
				key = Encoding.UTF8.GetString(k);
			}
			if (!parts.TryGetValue("file", out data))
			{
				data = new byte[0];
			}
		}
		lock (sync)
		{
			files[key.TrimStart('/')] = data;
		}
		return Encoding.UTF8.GetBytes("<PostResponse><Key>" + key + "</Key></PostResponse>");
	}

	private static Dictionary<string, byte[]> Multipart(byte[] body, string contentType)
	{
		Dictionary<string, byte[]> parts = new Dictionary<string, byte[]>();
		int b = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
		if (b < 0)
		{
			return parts;
		}
		string boundary = "--" + contentType.Substring(b + 9).Trim().Trim('"');
		Encoding latin = Encoding.GetEncoding(28591);
		string text = latin.GetString(body);
		foreach (string part in text.Split(new string[] { boundary }, StringSplitOptions.None))
		{
			int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
			if (headerEnd < 0)
			{
				continue;
			}
			string headers = part.Substring(0, headerEnd);
			int n = headers.IndexOf("name=\"", StringComparison.OrdinalIgnoreCase);
			if (n < 0)
			{
				continue;
			}
			string name = headers.Substring(n + 6, headers.IndexOf('"', n + 6) - n - 6);
			string content = part.Substring(headerEnd + 4);
			if (content.EndsWith("\r\n"))
			{
				content = content.Substring(0, content.Length - 2);
			}
			parts[name] = latin.GetBytes(content);
		}
		return parts;
	}

	private static string FormField(byte[] body, string contentType, string field)
	{
		if (contentType != null && contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
		{
			byte[] value;
			return Multipart(body, contentType).TryGetValue(field, out value) ? Encoding.UTF8.GetString(value) : null;
		}
		foreach (string pair in Encoding.UTF8.GetString(body).Split('&'))
		{
			string[] kv = pair.Split(new char[] { '=' }, 2);
			if (kv.Length == 2 && Uri.UnescapeDataString(kv[0]) == field)
			{
				return Uri.UnescapeDataString(kv[1].Replace('+', ' '));
			}
		}
		return null;
	}

	private static string Hex(string s)
	{
		StringBuilder sb = new StringBuilder();
		foreach (byte b in Encoding.UTF8.GetBytes(s))
		{
			sb.Append(b.ToString("x2"));
		}
		return sb.ToString();
	}

	//------------------------------------------------------------------
	// commands: {"signed_request":..,"id":..,"commands":[..]} (or the bare array); one response per command
	//------------------------------------------------------------------
	private static string Commands(string json, bool messaging)
	{
		JToken request;
		try
		{
			request = JToken.Parse(json);
		}
		catch (JsonException)
		{
			return new JObject(new JProperty("responses", new JArray()), new JProperty("error", new JObject(new JProperty("authError", false), new JProperty("message", "bad request")))).ToString(Formatting.None);
		}
		JArray commands = request as JArray;
		string senderId = null;
		if (request is JObject)
		{
			commands = request["commands"] as JArray;
			senderId = Str(request, "id");
		}
		JArray responses = new JArray();
		if (commands != null)
		{
			lock (sync)
			{
				foreach (JToken c in commands)
				{
					JObject command = c as JObject;
					responses.Add(command == null ? new JObject() : (messaging ? Message(command) : Command(command, senderId)));
				}
			}
		}
		return new JObject(new JProperty("responses", responses), new JProperty("error", JValue.CreateNull())).ToString(Formatting.None);
	}

	private static JObject Message(JObject command)
	{
		messages.Add(command);
		return new JObject(new JProperty("success", true));
	}

	private static JObject Command(JObject c, string senderId)
	{
		string name = Str(c, "command");
		string id = Str(c, "id") ?? senderId;
		PlayerRecord player = Player(id ?? string.Empty);
		switch (name)
		{
		case "GetUpgrades":
			return Wrap("Upgrades", Table("Game/Upgrades.txt", "upgrades"));
		case "GetExperienceLevels":
			return Wrap("Experiences", Table("Game/ExperienceLevels.txt", "experienceLevels"));
		case "GetPrivatePlayer":
			return Wrap("PrivatePlayer", PrivatePlayer(player));
		case "GetUnlockedUpgrades":
			return Wrap("UnlockedUpgrades", new JObject(new JProperty("upgrades", new JArray(player.unlocked.ToArray()))));
		case "GetPlayerVehicles":
			return Wrap("PlayerVehicles", new JObject(new JProperty("vehicles", new JArray(new List<JObject>(player.vehicles.Values).ToArray()))));
		case "GetVehicleUse":
			return Wrap("VehicleUse", VehicleUse(player));
		case "GetCompletedChallenges":
			return Wrap("CompletedChallenges", CompletedChallenges(player));
		case "GetMessages":
			return Wrap("Messages", new JObject(new JProperty("Messages", new JArray())));
		case "GetProxy":
			return Wrap("Proxy", new JObject(new JProperty("ip", "127.0.0.1")));
		case "SetPresence":
			player.presence = new JObject(new JProperty("userId", player.id), new JProperty("raceName", Str(c, "race") ?? string.Empty),
				new JProperty("session", Str(c, "session") ?? string.Empty), new JProperty("numPlayers", Int(c, "numPlayers", 1)));
			return new JObject();
		case "GetFriendsPresence":
			return Wrap("FriendsPresence", FriendsPresence(Str(c, "friends")));
		case "GetFriendsWhoPlay":
			return new JObject(new JProperty("friendsWhoPlay", KnownFriends(Str(c, "friends"), false)));
		case "GetFriendsPlayRecently":
			return new JObject(new JProperty("friendsWhoPlayRecently", KnownFriends(Str(c, "friends"), true)));
		case "SetRaceStart":
			return Wrap("RaceStart", RaceStart(player, c));
		case "SetRaceTime":
			return Wrap("RaceTime", RaceTime(player, c));
		case "PurchaseUpgrade":
		case "PurchaseConsumable":
		case "UnlockUpgrade":
			return Unlock(player, Int(c, "upgradeId", -1), Int(c, "vehicleId", -1));
		case "UnlockFirstVehicle":
			SetVehicle(player, c);
			player.currentVehicle = Int(c, "vehicleId", -1);
			return Unlock(player, player.currentVehicle, -1);
		case "ChangeCurrentVehicle":
			player.currentVehicle = Int(c, "vehicleId", player.currentVehicle);
			return new JObject(new JProperty("success", true));
		case "CustomizeVehicleColor":
			SetVehicle(player, c);
			return new JObject(new JProperty("success", true));
		case "ConvertCashToCoins":
			return new JObject(new JProperty("success", true), new JProperty("cash", Int(c, "cash", 0)));
		case "ReplenishTicketsFirstTime":
			return Wrap("ReplenishTicketsFirstTime", Replenish(player));
		case "DonateTickets":
			return Wrap("DonateTickets", new JObject(new JProperty("tickets", Int(c, "tickets", 0)), new JProperty("sender", player.id), new JProperty("receiver", Str(c, "receiver"))));
		case "Liked":
			int rewardId = player.liked ? 0 : TableId("liked_bonus");
			player.liked = true;
			return Wrap("Liked", new JObject(new JProperty("rewardId", rewardId)));
		case "CreateChallenge":
			return Wrap("CreateChallenge", CreateChallenge(player, c));
		case "GetChallenges":
			return Wrap("Challenges", Challenges(player, Str(c, "friends")));
		case "EnterRandomChallenge":
			return RandomChallenge(player);
		case "GetLeaderboard":
			return Wrap("Leaderboard", Leaderboard(player, c));
		case "TrackFriendsInvited":
			return Wrap("TrackFriendsInvited", new JObject(new JProperty("numRewards", 0), new JProperty("rewardId", 0)));
		case "SetSecondaryUserId":
			player.secondaryId = Str(c, "id2");
			if (Str(c, "name") != null && player.fullname == null)
			{
				player.fullname = Str(c, "name");
			}
			return new JObject();
		case "GetSteamPlayerInfo":
			return new JObject(new JProperty("SteamPlayerInfo", new JArray()));
		case "RegisterMigratingHost":
			migratingHosts[Str(c, "guid") ?? string.Empty] = Str(c, "payload");
			return new JObject();
		case "LookupMigratingHost":
			string guid = Str(c, "guid") ?? string.Empty;
			string payload;
			if (!migratingHosts.TryGetValue(guid, out payload))
			{
				return new JObject();
			}
			return Wrap("LookupMigratingHost", new JObject(new JProperty("guid", guid), new JProperty("data", payload)));
		case "LogUnresponsivePlayer":
		case "LogConnectedToMatch":
			logs.Add(c);
			return new JObject();
		default:
			// TrackFeedStorySent, UpdateSubscription and the rest: recorded, nothing to read back
			return new JObject();
		}
	}

	private static PlayerRecord Player(string id)
	{
		PlayerRecord p;
		if (!players.TryGetValue(id, out p))
		{
			p = new PlayerRecord();
			p.id = id;
			players[id] = p;
		}
		p.lastSeen = DateTime.UtcNow;
		return p;
	}

	private static JObject Wrap(string name, JToken value)
	{
		return new JObject(new JProperty(name, value));
	}

	private static JObject PrivatePlayer(PlayerRecord p)
	{
		JObject o = new JObject();
		o["fullname"] = p.fullname ?? p.id;
		o["xp"] = 0;
		o["xpLevel"] = 0;
		o["coins"] = 0;
		o["cash"] = 0;
		o["tickets"] = p.tickets;
		o["currentVehicle"] = p.currentVehicle;
		o["numRaces"] = p.numRaces;
		o["numRaceWins"] = p.numRaceWins;
		o["numOnlineRaces"] = p.numOnlineRaces;
		o["liked"] = p.liked;
		o["proxy"] = "127.0.0.1";
		return o;
	}

	private static JObject Unlock(PlayerRecord p, int upgradeId, int vehicleId)
	{
		if (upgradeId < 0)
		{
			return new JObject(new JProperty("upgradeId", upgradeId), new JProperty("success", false));
		}
		bool known = false;
		foreach (JObject u in p.unlocked)
		{
			if ((int)u["id"] == upgradeId)
			{
				known = true;
			}
		}
		if (!known)
		{
			p.unlocked.Add(new JObject(new JProperty("id", upgradeId), new JProperty("vehicleId", vehicleId), new JProperty("isPurchased", true)));
		}
		return new JObject(new JProperty("upgradeId", upgradeId), new JProperty("success", true));
	}

	private static void SetVehicle(PlayerRecord p, JObject c)
	{
		int vehicleId = Int(c, "vehicleId", -1);
		if (vehicleId < 0)
		{
			return;
		}
		JObject v;
		if (!p.vehicles.TryGetValue(vehicleId, out v))
		{
			v = new JObject(new JProperty("id", vehicleId));
			p.vehicles[vehicleId] = v;
		}
		if (c["primaryColor"] != null) v["colorPrimary"] = Int(c, "primaryColor", 0);
		if (c["secondaryColor"] != null) v["colorSecondary"] = Int(c, "secondaryColor", 0);
		if (c["stripe"] != null) v["stripe"] = Int(c, "stripe", 0);
		if (c["stripeColor"] != null) v["colorStripe"] = Int(c, "stripeColor", 0);
		if (c["decal"] != null) v["decal"] = Int(c, "decal", 0);
		if (c["decalColor"] != null) v["colorDecal"] = Int(c, "decalColor", 0);
		if (c["paintFinish"] != null) v["paintFinish"] = Int(c, "paintFinish", 0);
	}

	private static JObject VehicleUse(PlayerRecord p)
	{
		JArray list = new JArray();
		foreach (KeyValuePair<string, int> use in p.vehicleUses)
		{
			list.Add(new JObject(new JProperty("name", use.Key), new JProperty("numUses", use.Value), new JProperty("rank", 0)));
		}
		return new JObject(new JProperty("vehicles", list));
	}

	private static JObject Replenish(PlayerRecord p)
	{
		bool first = !p.ticketsReplenished;
		p.ticketsReplenished = true;
		return new JObject(new JProperty("upgradeId", first ? TableId("ticketrefresh") : 0), new JProperty("success", first));
	}

	private static JObject RaceStart(PlayerRecord p, JObject c)
	{
		if (c["debugT"] != null)
		{
			p.tickets = Int(c, "debugT", p.tickets);
		}
		return new JObject(new JProperty("raceId", nextRaceId++), new JProperty("race", Str(c, "race")));
	}

	// keeps the player's best time on the race (or the challenge) and ranks it
	private static JObject RaceTime(PlayerRecord p, JObject c)
	{
		string race = Str(c, "race") ?? string.Empty;
		string table = Str(c, "challenge") ?? race;
		float time = (float)Dbl(c, "time", 0.0);
		if (Str(c, "username") != null)
		{
			p.fullname = Str(c, "username");
		}
		p.numRaces++;
		if (Int(c, "position", 0) == 1)
		{
			p.numRaceWins++;
		}
		if (c["session"] != null)
		{
			p.numOnlineRaces++;
		}
		string vehicle = Str(c, "vehicle");
		if (vehicle != null)
		{
			int uses;
			p.vehicleUses.TryGetValue(vehicle, out uses);
			p.vehicleUses[vehicle] = uses + 1;
		}

		List<TimeEntry> entries;
		if (!times.TryGetValue(table, out entries))
		{
			entries = new List<TimeEntry>();
			times[table] = entries;
		}
		TimeEntry mine = entries.Find(e => e.userId == p.id);
		int oldRank = mine != null ? Rank(entries, mine) : 0;
		bool faster = time > 0 && (mine == null || time < mine.time);
		if (faster)
		{
			if (mine == null)
			{
				mine = new TimeEntry();
				mine.userId = p.id;
				entries.Add(mine);
			}
			mine.time = time;
		}
		if (mine != null)
		{
			mine.name = p.fullname ?? p.id;
		}
		int newRank = mine != null ? Rank(entries, mine) : 0;
		JObject reply = new JObject();
		reply["fasterTime"] = faster;
		reply["oldRank"] = oldRank;
		reply["newRank"] = newRank;
		reply["refund"] = 0;
		reply["upload"] = faster ? (JToken)(race + "_" + (nextUploadId++)) : JValue.CreateNull();
		return reply;
	}

	private static int Rank(List<TimeEntry> entries, TimeEntry entry)
	{
		int rank = 1;
		foreach (TimeEntry e in entries)
		{
			if (e != entry && e.time < entry.time)
			{
				rank++;
			}
		}
		return rank;
	}

	private static JObject Leaderboard(PlayerRecord p, JObject c)
	{
		string table = Str(c, "race") ?? string.Empty;
		string kind = Str(c, "table") ?? "TOP";
		int page = Int(c, "page", 0);
		int count = Int(c, "count", 10);
		List<TimeEntry> entries;
		List<TimeEntry> sorted = times.TryGetValue(table, out entries) ? new List<TimeEntry>(entries) : new List<TimeEntry>();
		sorted.Sort((a, b) => a.time.CompareTo(b.time));
		List<string> friends = kind == "FRIENDS" ? Ids(Str(c, "friends")) : null;
		int first = page * count;
		if (kind == "YOU")
		{
			int mine = sorted.FindIndex(e => e.userId == p.id);
			first = Math.Max(0, mine - count / 2);
		}
		JArray list = new JArray();
		int index = 0;
		for (int i = 0; i < sorted.Count; i++)
		{
			TimeEntry e = sorted[i];
			if (friends != null && !friends.Contains(e.userId))
			{
				continue;
			}
			if (index++ < first || list.Count >= count)
			{
				continue;
			}
			JObject t = new JObject();
			t["name"] = e.name ?? e.userId;
			t["userId"] = e.userId;
			t["userImageUrl"] = JValue.CreateNull();
			t["score"] = e.time;
			t["rank"] = i; // 0-based: the lists show rank + 1
			list.Add(t);
		}
		return new JObject(new JProperty("times", list));
	}

	private static JObject CreateChallenge(PlayerRecord p, JObject c)
	{
		string challengeId = "c" + (nextChallengeId++);
		JObject data = new JObject();
		data["userId"] = p.id;
		data["userName"] = Str(c, "username") ?? p.fullname ?? p.id;
		data["challengeId"] = challengeId;
		data["raceName"] = Str(c, "race");
		data["numEntrants"] = 1;
		data["rewardId"] = 0;
		data["vehicle"] = Str(c, "vehicle");
		data["niceTime"] = DateTime.UtcNow.AddMinutes(ChallengeMinutes).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		data["vehicleConfig"] = c["vehicleConfig"] is JArray ? c["vehicleConfig"] : new JArray();
		data["vehicleCustomize"] = c["vehicleCustomize"] is JArray ? c["vehicleCustomize"] : new JArray();
		data["vehicleUseCount"] = Int(c, "vehicleUseCount", 0);
		Challenge challenge = new Challenge();
		challenge.data = data;
		challenge.created = DateTime.UtcNow;
		challenges[challengeId] = challenge;

		List<TimeEntry> entries = new List<TimeEntry>();
		TimeEntry owner = new TimeEntry();
		owner.userId = p.id;
		owner.name = (string)data["userName"];
		owner.time = (float)Dbl(c, "time", 0.0);
		entries.Add(owner);
		times[challengeId] = entries;

		return new JObject(new JProperty("success", true), new JProperty("challengeId", challengeId));
	}

	private static JObject ChallengeNow(Challenge challenge)
	{
		JObject data = (JObject)challenge.data.DeepClone();
		int minutesLeft = ChallengeMinutes - (int)(DateTime.UtcNow - challenge.created).TotalMinutes;
		data["endTime"] = Math.Max(0, minutesLeft);
		List<TimeEntry> entries;
		data["numEntrants"] = times.TryGetValue((string)data["challengeId"], out entries) ? entries.Count : 0;
		return data;
	}

	private static bool Open(Challenge challenge)
	{
		return (DateTime.UtcNow - challenge.created).TotalMinutes < ChallengeMinutes;
	}

	private static JObject Challenges(PlayerRecord p, string friendIds)
	{
		List<string> ids = Ids(friendIds);
		ids.Add(p.id);
		JArray list = new JArray();
		foreach (Challenge challenge in challenges.Values)
		{
			if (Open(challenge) && ids.Contains((string)challenge.data["userId"]))
			{
				list.Add(ChallengeNow(challenge));
			}
		}
		return new JObject(new JProperty("challenges", list));
	}

	private static JObject RandomChallenge(PlayerRecord p)
	{
		foreach (Challenge challenge in challenges.Values)
		{
			if (Open(challenge) && (string)challenge.data["userId"] != p.id)
			{
				JObject data = ChallengeNow(challenge);
				return Wrap("Challenges", new JObject(new JProperty("challenges", new JArray(data)), new JProperty("randomChallengeId", data["challengeId"])));
			}
		}
		return new JObject();
	}

	// challenges the player entered that have ended since last asked
	private static JObject CompletedChallenges(PlayerRecord p)
	{
		JArray list = new JArray();
		foreach (Challenge challenge in challenges.Values)
		{
			string challengeId = (string)challenge.data["challengeId"];
			List<TimeEntry> entries;
			if (Open(challenge) || p.reportedChallenges.Contains(challengeId) || !times.TryGetValue(challengeId, out entries) || entries.Find(e => e.userId == p.id) == null)
			{
				continue;
			}
			p.reportedChallenges.Add(challengeId);
			list.Add(ChallengeNow(challenge));
		}
		return new JObject(new JProperty("challenges", list));
	}

	private static JObject FriendsPresence(string friendIds)
	{
		JArray list = new JArray();
		foreach (string id in Ids(friendIds))
		{
			PlayerRecord friend;
			if (players.TryGetValue(id, out friend) && friend.presence != null)
			{
				list.Add(friend.presence.DeepClone());
			}
		}
		return new JObject(new JProperty("presences", list));
	}

	private static string KnownFriends(string friendIds, bool recently)
	{
		List<string> known = new List<string>();
		foreach (string id in Ids(friendIds))
		{
			PlayerRecord friend;
			if (players.TryGetValue(id, out friend) && (!recently || (DateTime.UtcNow - friend.lastSeen).TotalDays < RecentDays))
			{
				known.Add(id);
			}
		}
		return string.Join(",", known.ToArray());
	}

	private static List<string> Ids(string list)
	{
		List<string> ids = new List<string>();
		if (list != null)
		{
			foreach (string id in list.Split(new char[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				ids.Add(id);
			}
		}
		return ids;
	}

	//------------------------------------------------------------------
	// the game's own data tables (StandInSettings.ResourcesPath)
	//------------------------------------------------------------------
	private static JObject Table(string file, string listName)
	{
		try
		{
			string path = Path.Combine(UnityEngine.StandInSettings.ResourcesPath, file);
			if (File.Exists(path))
			{
				return JObject.Parse(File.ReadAllText(path));
			}
		}
		catch (JsonException) { }
		catch (IOException) { }
		return new JObject(new JProperty(listName, new JArray()));
	}

	private static int TableId(string assetName)
	{
		JArray upgrades = Table("Game/Upgrades.txt", "upgrades")["upgrades"] as JArray;
		if (upgrades != null)
		{
			foreach (JToken u in upgrades)
			{
				if (string.Equals(Str(u, "assetName"), assetName, StringComparison.OrdinalIgnoreCase))
				{
					return Int(u, "id", 0);
				}
			}
		}
		return 0;
	}

	private static string Str(JToken o, string name)
	{
		JToken t = o[name];
		return t == null || t.Type == JTokenType.Null ? null : t.ToString();
	}

	private static int Int(JToken o, string name, int fallback)
	{
		JToken t = o[name];
		int v;
		if (t == null || t.Type == JTokenType.Null)
		{
			return fallback;
		}
		if (t.Type == JTokenType.Integer)
		{
			return (int)t;
		}
		return int.TryParse(t.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : fallback;
	}

	private static double Dbl(JToken o, string name, double fallback)
	{
		JToken t = o[name];
		double v;
		if (t == null || t.Type == JTokenType.Null)
		{
			return fallback;
		}
		return double.TryParse(t.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : fallback;
	}
}
