// The start: does the engine's part of booting (the scenes are not here), creates the object that the
// game's own code creates when the boot scene lacks it, runs frames and reads commands from standard input:
//   send <object name or path> <method> [argument]   frames <n>   quit
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class GameHost
{
	// The hosts the game names, answered by the game-server stand-in on this machine unless GAME_HOST_MAP says otherwise.
	static readonly string[] ServerHosts = { "game-server.example", "files.example", "game-storage.example", "game-upload.example", "messaging.example", "messaging-dev.example" };

	public static void StartServer()
	{
		string setting = System.Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
		int port = GameServerStandIn.Start(string.IsNullOrEmpty(setting) ? 0 : int.Parse(setting));
		if (string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("GAME_HOST_MAP")))
			foreach (string host in ServerHosts)
				StandInSettings.HostMap[host] = "127.0.0.1:" + port;
	}

	public static void Boot()
	{
		StandInEngine.Reset();
		StartServer();
		RunFrame();
	}

	// One frame; as the boot scene and oobUIGarage.Awake do, a missing PlayerProfileData is created first
	// (after DeleteSavegame the boot level loads again, and the scene would bring it).
	public static void RunFrame()
	{
		GameObject temp = GameObject.Find("PlayerProfileData");
		if (temp == null)
		{
			temp = new GameObject("PlayerProfileData");
			temp.AddComponent<PlayerProfileData>();
		}
		StandInEngine.RunFrame();
	}

	public static bool Run(string line)
	{
		string[] words = line.Trim().Split(new char[] { ' ', '\t' }, 4, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return true;
		switch (words[0])
		{
		case "quit":
			return false;
		case "frames":
			int n;
			if (words.Length < 2 || !int.TryParse(words[1], out n))
				Console.WriteLine("usage: frames <n>");
			else
				for (int i = 0; i < n; i++)
					RunFrame();
			return true;
		case "send":
			if (words.Length < 3)
			{
				Console.WriteLine("usage: send <object name or path> <method> [argument]");
				return true;
			}
			GameObject target = GameObject.Find(words[1]);
			if (target == null)
				Console.WriteLine("no object " + words[1]);
			else if (words.Length > 3)
				target.SendMessage(words[2], Argument(words[3]), SendMessageOptions.DontRequireReceiver);
			else
				target.SendMessage(words[2], SendMessageOptions.DontRequireReceiver);
			RunFrame();
			return true;
		default:
			Console.WriteLine("unknown command: " + words[0]);
			return true;
		}
	}

	public static object Argument(string word)
	{
		int i;
		float f;
		bool b;
		if (int.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
			return i;
		if (float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
			return f;
		if (bool.TryParse(word, out b))
			return b;
		return word;
	}

	// Frames run in real time while no command is waiting; commands are read on their own thread.
	public static int Main(string[] args)
	{
		Boot();
		BlockingCollection<string> commands = new BlockingCollection<string>();
		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = Console.In.ReadLine()) != null)
				commands.Add(line);
			commands.CompleteAdding();
		});
		reader.IsBackground = true;
		reader.Start();
		while (!Application.StandInQuitRequested && !commands.IsCompleted)
		{
			string command;
			if (!commands.TryTake(out command, (int)(StandInEngine.FrameStep * 1000f)))
				RunFrame();
			else if (!Run(command))
				break;
		}
		StandInEngine.SendApplicationQuit();
		return 0;
	}
}
