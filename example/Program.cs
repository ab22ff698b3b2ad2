// The host example: plays Unity's part for the game's scripts on the engine stand-in. It loads a
// scene, then reads commands, one a line, and does what Unity and the player would do: run frames,
// pass on touches, keys and presses. Debug.Log lines are printed as they come.
//   dotnet run --project example -- [first scene] [Global field=value ...]
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using StandIn;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		string scene = args.FirstOrDefault(a => !a.Contains('=')) ?? "GameStart";
		foreach (string setting in args.Where(a => a.Contains('=')))
			Console.WriteLine(Set(setting.Substring(0, setting.IndexOf('=')), setting.Substring(setting.IndexOf('=') + 1)));
		Player.Boot(Root(), scene, typeof(Global).Assembly);
		Player.Frames(1);
		Console.WriteLine("> " + scene + " loaded; type commands (help lists them)");
		// Lines are read aside. While connected to another player the game runs on in real time
		// between commands, as a device would; otherwise it waits for the next command.
		var input = new BlockingCollection<string>();
		new Thread(() => {
			string read;
			while ((read = Console.ReadLine()) != null) input.Add(read);
			input.CompleteAdding();
		}) { IsBackground = true }.Start();
		while (!Player.QuitRequested && !input.IsCompleted)
		{
			if (!input.TryTake(out string line, PhotonNetwork.connected ? 0 : 100))
			{
				if (PhotonNetwork.connected) Player.Frames(1);
				continue;
			}
			string[] w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#")) continue;
			try
			{
				string answer = Run(w);
				if (answer != null) Console.WriteLine("> " + answer);
			}
			catch (Exception e)
			{
				Console.WriteLine("> error: " + e.Message);
			}
		}
		return 0;
	}

	static string Run(string[] w)
	{
		float F(int i) => float.Parse(w[i], CultureInfo.InvariantCulture);
		switch (w[0])
		{
			case "frames": Player.Frames(int.Parse(w[1])); return null;
			case "click": return Refused(Player.Click(w[1]));
			case "press": return Refused(Player.Press(w[1]));
			case "type": return Refused(Player.Type(w[1], w.Length > 2 ? w[2] : ""));
			case "slide": return Refused(Player.Slide(w[1], F(2)));
			case "tap": Player.Tap(F(1), F(2)); return null;
			case "drag": Player.Drag(F(1), F(2)); return null;
			case "release": Player.Release(); return null;
			case "pinch": Player.Pinch(F(1)); return null;
			case "key": Player.Key(w[1] == "escape" ? KeyCode.Escape : KeyCode.None); return null;
			case "pause": Player.Pause(true); return null;
			case "resume": Player.Pause(false); return null;
			case "show": return Player.Show(w[1]);
			case "state": return State();
			case "set": return Set(w[1], w[2]);
			case "quit": Application.Quit(); return null;
			case "help":
				return "frames N | click PATH | press PATH | type PATH TEXT | slide PATH VALUE | tap X Y | drag X Y | release"
					+ " | pinch D | key escape | pause | resume | show PATH | state | set FIELD VALUE | quit";
			default: return "unknown command " + w[0];
		}
	}

	static string Refused(string reason) { return reason == null ? null : "refused: " + reason; }

	static string State()
	{
		var fields = typeof(Global).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => !f.IsLiteral);
		var lines = fields.Select(f => f.Name + "=" + Text(f.GetValue(null)));
		return "scene=" + Player.Scene + "\n" + string.Join("\n", lines);
	}

	static string Text(object value)
	{
		if (value is Array a) return "[" + string.Join(",", a.Cast<object>().Select(v => v is UnityEngine.Object o ? (o == null ? "-" : o.name) : v ?? "-")) + "]";
		return value == null ? "null" : value.ToString();
	}

	// Sets a build switch or other public field of Global.
	static string Set(string name, string value)
	{
		FieldInfo field = typeof(Global).GetField(name, BindingFlags.Public | BindingFlags.Static);
		if (field == null || field.IsLiteral) return "no field " + name;
		Type t = field.FieldType;
		object v = t.IsEnum ? Enum.Parse(t, value) : Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
		field.SetValue(null, v);
		return name + "=" + v;
	}

	// The folder with scenes/ and Resources/: GAME_ROOT, else the nearest one above.
	static string Root()
	{
		string root = Environment.GetEnvironmentVariable("GAME_ROOT");
		if (!string.IsNullOrEmpty(root)) return root;
		foreach (string start in new[] { Environment.CurrentDirectory, AppContext.BaseDirectory })
			for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				if (Directory.Exists(Path.Combine(d.FullName, "scenes"))) return d.FullName;
		return Environment.CurrentDirectory;
	}
}
