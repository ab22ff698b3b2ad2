// Starts the stand-in game server (HTTP on 127.0.0.1) and the Photon relay. Options:
//   --port N (8080)  --relay-port N (5055, the Photon relay)  --recovery SECONDS (60)  --max-energy N (5)  --premier N (3)
//   --min-version V (1.0.0)  --message TEXT  --news "TITLE|CONTENTS" (repeatable)
//   --bundle NAME,NAME (TestSphere,TestCube: the assets of the placeholder asset bundle)
using System;
using System.Threading;

static class Program
{
	static int Main(string[] args)
	{
		var server = new GameServer();
		int port = 8080, relayPort = 5055;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			string value = args[i + 1];
			switch (args[i])
			{
				case "--port": port = int.Parse(value); break;
				case "--relay-port": relayPort = int.Parse(value); break;
				case "--recovery": server.RecoverySeconds = int.Parse(value); break;
				case "--max-energy": server.MaxEnergy = int.Parse(value); break;
				case "--premier": server.PremierItems = int.Parse(value); break;
				case "--min-version": server.MinVersion = value; break;
				case "--message": server.Message = value; break;
				case "--bundle": server.BundleAssets = value.Split(','); break;
				case "--news":
					string[] parts = value.Split('|', 2);
					server.News.Add((parts[0], parts.Length > 1 ? parts[1].Replace("\\n", "\n") : ""));
					break;
				default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
			}
		}
		if (server.News.Count == 0) server.News.Add(("Welcome", "Thank you for playing."));
		server.Start(port);
		new Relay().Start(relayPort);
		Console.WriteLine("game server stand-in on http://127.0.0.1:" + port + ", Photon relay on 127.0.0.1:" + relayPort);
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}
}
