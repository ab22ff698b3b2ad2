// Test helper: boots the game's scenes on the engine stand-in with fresh static state, its own
// PlayerPrefs folder and a captured log, and reads what the screen shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Game
{
	public static readonly string Root = FindRoot();
	public static readonly List<string> Log = new List<string>();
	static Dictionary<FieldInfo, object> initial;

	static string FindRoot()
	{
		for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
			if (Directory.Exists(Path.Combine(d.FullName, "scenes"))) return d.FullName;
		throw new DirectoryNotFoundException("scenes");
	}

	// Starts a scene as a new launch of the app; configure sets build switches before the first frame.
	public static void Boot(string scene, Action configure = null, string dataPath = null)
	{
		if (initial == null)
			initial = typeof(Global).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition)
				.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				.Where(f => !f.IsLiteral && !f.IsInitOnly).ToDictionary(f => f, f => f.GetValue(null));
		foreach (var pair in initial)
			pair.Key.SetValue(null, pair.Value is Array a ? a.Clone() : pair.Value);
		Log.Clear();
		UnityEngine.Random.source = new System.Random(1);
		Player.Log = line => Log.Add(line);
		Player.Japanese = false;
		Player.DataPath = dataPath ?? NewDataPath();
		configure?.Invoke();
		Player.Boot(Root, scene, typeof(Global).Assembly);
		Player.Frames(1);
	}

	public static string NewDataPath()
	{
		string path = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(path);
		return path;
	}

	static GameServer server;
	public static int ServerPort;
	public static readonly List<string> ServerLog = new List<string>();

	// Starts a new stand-in game server on a free loopback port and points the game at it.
	public static GameServer Server(Action<GameServer> configure = null)
	{
		server?.Stop();
		ServerLog.Clear();
		server = new GameServer { Log = line => { lock (ServerLog) ServerLog.Add(line); } };
		configure?.Invoke(server);
		var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		probe.Start();
		ServerPort = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		server.Start(ServerPort);
		Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:" + ServerPort);
		return server;
	}

	// A first launch of the server build that makes an account; returns its PlayerPrefs folder.
	public static string NewAccount(string name)
	{
		string data = NewDataPath();
		Boot("GameStart", null, data);
		Click("Canvas/RallanixTopView/GameStart");
		Player.Frames(2);
		Player.Type("Canvas/CreateUserBox/InputField", name);
		Click("Canvas/CreateUserBox/SubmitButton");
		Player.Frames(40);
		Click("Canvas/TutorialConfirmBox/No");
		return data;
	}

	public static bool Active(string path) { return Player.Find(path) != null && Player.Find(path).activeInHierarchy; }
	public static string Text(string path) { return Player.Find(path).GetComponent<Text>().text; }
	public static T Get<T>(string path) where T : class { return Player.Find(path).GetComponent<T>(); }

	public static void Click(string path)
	{
		string refusal = Player.Click(path);
		Assert.True(refusal == null, refusal);
	}

	public static Vector2 Screen(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }

	// Touches my piece, drags so that its aim ends at target, and lets go.
	public static void Flick(int no, Vector3 target)
	{
		Vector3 start = Global.MyPiece(no).position;
		Vector2 at = Screen(start);
		var drag = new Vector2(-(target.x - start.x) / 22f * 720f, -(target.z - start.z) / 22f * 1280f);
		Player.Tap(at.x, at.y);
		Player.Drag(at.x + drag.x / 2f, at.y + drag.y / 2f);
		Player.Drag(at.x + drag.x, at.y + drag.y);
		Player.Release();
	}

	public static Transform Piece(string name) { return Player.Find(name).transform; }

	public static void NoException()
	{
		Assert.DoesNotContain(Log, l => l.Contains("Exception"));
	}
}
