// Test helper: one example process (a player's device) driven through its typed commands, and a
// Photon relay stand-in for two of them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

/// <summary>
/// Each Board runs one process of the example app. A callback thread appends its output to lines,
/// and WaitFor takes matches from the front of that list, so each wait sees only output printed
/// after the previous match.
/// </summary>
class Board : IDisposable
{
	readonly Process process;
	readonly List<string> lines = new List<string>();
	volatile bool disposed;

	public Board(int relayPort, params string[] args)
	{
		// The example comes from the build folder that matches the tests' own configuration,
		// judged by whether the tests' folder path contains Release.
		string config = AppContext.BaseDirectory.Contains("Release") ? "Release" : "Debug";
		var start = new ProcessStartInfo("dotnet") {
			RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false, WorkingDirectory = Game.Root
		};
		start.ArgumentList.Add(Path.Combine(Game.Root, "example", "bin", config, "net10.0", "Example.dll"));
		foreach (string a in args) start.ArgumentList.Add(a);
		// A new data folder per process keeps two Boards from sharing saved state.
		start.Environment["GAME_DATA"] = Game.NewDataPath();
		start.Environment["PHOTON_SERVER"] = "localhost:" + relayPort;
		start.Environment["LANG"] = "C";
		process = Process.Start(start);
		process.StandardInput.AutoFlush = true;
		process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
		process.BeginOutputReadLine();
	}

	public static int StartRelay()
	{
		// Port 0 lets the OS choose a free loopback port, which the probe then frees for the
		// relay.
		var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		probe.Start();
		int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		new Relay { Log = _ => { } }.Start(port);
		return port;
	}

	public void Send(params string[] commands)
	{
		// After Dispose, or once the pipe to an exited process throws IOException, the commands
		// are dropped.
		lock (lines)
			try { if (!disposed) foreach (string c in commands) process.StandardInput.WriteLine(c); }
			catch (IOException) { }
	}

	// Waits until a printed line matches and returns it.
	public string WaitFor(string pattern, int seconds = 20)
	{
		for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(50))
			lock (lines)
			{
				string hit = lines.FirstOrDefault(l => Regex.IsMatch(l, pattern));
				if (hit != null)
				{
					// The match and every line before it are removed: with lines a, b, c and a
					// match on b, only c is left for the next wait.
					lines.RemoveRange(0, lines.IndexOf(hit) + 1);
					return hit;
				}
			}
		lock (lines) throw new Xunit.Sdk.XunitException("no line like " + pattern + " in:\n" + string.Join("\n", lines.TakeLast(30)));
	}

	public string Show(string path)
	{
		Send("show " + path);
		return WaitFor("^> " + Regex.Escape(path) + " ");
	}

	public string State(string field)
	{
		Send("state");
		// The optional "> " lets the field line match with or without a prompt before it.
		string line = WaitFor("^(> )?" + field + "=");
		return line.Substring(line.IndexOf('=') + 1);
	}

	public (int x, int y) Screen(string path)
	{
		Match m = Regex.Match(Show(path), @"screen=(-?\d+),(-?\d+)");
		return (int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value));
	}

	public void Dispose()
	{
		lock (lines) disposed = true;
		if (!process.HasExited) process.Kill();
		process.Dispose();
	}
}
