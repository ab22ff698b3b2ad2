// Stand-in for Photon's cloud: a relay on loopback TCP for the PUN client stand-in
// (stubs/Engine/Photon.cs), one JSON message a line. It keeps the lobby's room list and rooms of
// two players; it hands on instantiations, RPCs and transform updates to the other player of the
// room, and tells who enters and leaves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

public class Relay
{
	class Peer
	{
		public int Id;
		public StreamWriter Writer;
		public Room Room;
		public bool InLobby;
	}

	class Room
	{
		public string Name;
		public int Master;
		public readonly List<Peer> Players = new List<Peer>();
	}

	/// <summary>
	/// Every room here takes two players, whatever the client asks for, unlike Photon, where the
	/// client that creates a room sets its maximum.
	/// </summary>
	const int RoomSize = 2;
	readonly List<Peer> peers = new List<Peer>();
	readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
	readonly object gate = new object();
	int nextActor;
	TcpListener listener;
	public Action<string> Log = Console.WriteLine;

	public void Start(int port)
	{
		listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		new Thread(Accept) { IsBackground = true }.Start();
	}

	public void Stop() { listener.Stop(); }

	void Accept()
	{
		while (true)
		{
			TcpClient client;
			try { client = listener.AcceptTcpClient(); }
			catch (Exception) { return; }
			var peer = new Peer { Writer = new StreamWriter(client.GetStream()) { AutoFlush = true } };
			new Thread(() => Serve(client, peer)) { IsBackground = true }.Start();
		}
	}

	void Serve(TcpClient client, Peer peer)
	{
		try
		{
			var reader = new StreamReader(client.GetStream());
			string line;
			while ((line = reader.ReadLine()) != null)
				lock (gate) Handle(peer, JsonNode.Parse(line).AsObject());
		}
		catch (Exception) { }
		lock (gate) Leave(peer);
		client.Close();
	}

	void Handle(Peer peer, JsonObject m)
	{
		string op = (string)m["op"];
		switch (op)
		{
			case "hello":
				// Actor numbers count up across the whole relay, whereas Photon numbers the actors
				// within each room, starting again at 1.
				peer.Id = ++nextActor;
				peer.InLobby = true;
				peers.Add(peer);
				Log("player " + peer.Id + " connected");
				Send(peer, new JsonObject { ["op"] = "lobby", ["actor"] = peer.Id, ["rooms"] = RoomList() });
				break;
			case "create":
				if (rooms.ContainsKey((string)m["room"])) Fail(peer, op);
				else Join(peer, rooms[(string)m["room"]] = new Room { Name = (string)m["room"], Master = peer.Id });
				break;
			case "join":
				if (rooms.TryGetValue((string)m["room"], out Room room) && room.Players.Count < RoomSize) Join(peer, room);
				else Fail(peer, op);
				break;
			case "joinRandom":
				Room open = rooms.Values.FirstOrDefault(r => r.Players.Count < RoomSize);
				if (open != null) Join(peer, open);
				else Fail(peer, op);
				break;
			default:
				if (peer.Room == null) break;
				m["actor"] = peer.Id;
				foreach (Peer other in peer.Room.Players.Where(p => p != peer)) Send(other, m.DeepClone().AsObject());
				break;
		}
	}

	void Join(Peer peer, Room room)
	{
		Log("player " + peer.Id + " joined room " + room.Name);
		room.Players.Add(peer);
		peer.Room = room;
		peer.InLobby = false;
		Send(peer, new JsonObject { ["op"] = "joined", ["room"] = room.Name, ["master"] = room.Master,
			["players"] = new JsonArray(room.Players.Select(p => (JsonNode)p.Id).ToArray()) });
		foreach (Peer other in room.Players.Where(p => p != peer)) Send(other, new JsonObject { ["op"] = "entered", ["actor"] = peer.Id });
		Lobby();
	}

	void Leave(Peer peer)
	{
		peers.Remove(peer);
		Room room = peer.Room;
		if (room == null) return;
		Log("player " + peer.Id + " left room " + room.Name);
		room.Players.Remove(peer);
		foreach (Peer other in room.Players) Send(other, new JsonObject { ["op"] = "left", ["actor"] = peer.Id });
		// Master keeps the number of the player who made the room even after that player leaves,
		// unlike Photon, which hands the master role to a player still in the room.
		if (room.Players.Count == 0) rooms.Remove(room.Name);
		Lobby();
	}

	void Fail(Peer peer, string what)
	{
		Send(peer, new JsonObject { ["op"] = "failed", ["what"] = what });
	}

	JsonArray RoomList()
	{
		return new JsonArray(rooms.Values.Where(r => r.Players.Count < RoomSize)
			.Select(r => (JsonNode)new JsonObject { ["name"] = r.Name }).ToArray());
	}

	void Lobby()
	{
		foreach (Peer p in peers.Where(p => p.InLobby)) Send(p, new JsonObject { ["op"] = "rooms", ["rooms"] = RoomList() });
	}

	static void Send(Peer peer, JsonObject message)
	{
		try { peer.Writer.WriteLine(message.ToJsonString()); }
		catch (Exception) { }
	}
}
