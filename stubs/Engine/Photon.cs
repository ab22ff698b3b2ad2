// Stand-in for the Photon PUN classic client: PhotonView and its RPCs by method name,
// PhotonTargets, PunRPC, PhotonNetwork, RoomInfo and PhotonPlayer. It talks to the relay of the
// stand-in server (stubs/Server) over loopback TCP, at the address of the PHOTON_SERVER setting
// (host:port, default localhost:5055), one JSON message a line. Offline, an RPC to All runs here
// and one to Others nowhere. The transforms of a player's own instantiated views are sent to the
// other player, as PUN's observed transform does.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using JNode = System.Text.Json.Nodes.JsonNode;
using System.Threading;
using UnityEngine;

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public class PhotonView : MonoBehaviour
{
	public int viewID;
	internal int ownerId;
	internal Vector3 sentPosition;
	internal Quaternion sentRotation;

	public static PhotonView Get(Component component) { return component.GetComponent<PhotonView>(); }

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		// An RPC to MasterClient runs nowhere in this stub, not even on the master, while PUN
		// delivers it to the master client. AllBuffered and OthersBuffered go out the same as All
		// and Others, with nothing that would let PUN keep them for players who join later.
		if (target == PhotonTargets.All || target == PhotonTargets.AllBuffered) Execute(methodName, parameters);
		if (PhotonNetwork.inRoom && target != PhotonTargets.MasterClient)
			PhotonNetwork.Send(new JsonObject { ["op"] = "rpc", ["view"] = viewID, ["method"] = methodName, ["args"] = PhotonNetwork.Pack(parameters) });
	}

	// Calls the [PunRPC] method of that name on every script of this object.
	internal void Execute(string methodName, object[] parameters)
	{
		parameters = parameters ?? new object[0];
		foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
		{
			MethodInfo m = mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == parameters.Length && x.IsDefined(typeof(PunRPC), true));
			if (m != null) Runtime.Call(mb, m, parameters.Length == 0 ? null : parameters);
		}
	}
}

public class RoomInfo
{
	public string name { get; internal set; }
}

public class PhotonPlayer
{
	public int ID { get; internal set; }
}

public static class PhotonNetwork
{
	static TcpClient client;
	static StreamWriter writer;
	static readonly ConcurrentQueue<JsonObject> inbox = new ConcurrentQueue<JsonObject>();
	static RoomInfo[] rooms = new RoomInfo[0];
	static int masterId, nextView;
	internal static int actorId;
	static readonly List<int> players = new List<int>();

	public static bool connected { get { return client != null; } }
	public static bool inRoom { get; private set; }
	public static bool isMasterClient { get { return inRoom && masterId == actorId; } }
	public static int playerCount { get { return players.Count; } }

	public static bool ConnectUsingSettings(string gameVersion)
	{
		Debug.Log("PhotonNetwork ConnectUsingSettings " + gameVersion);
		string address = Environment.GetEnvironmentVariable("PHOTON_SERVER");
		string[] hostPort = (string.IsNullOrEmpty(address) ? "localhost:5055" : address).Split(':');
		try
		{
			// This is a blocking TCP connect, and a failure calls OnFailedToConnectToPhoton before
			// ConnectUsingSettings returns. PUN connects in the background and reports the outcome
			// in a later frame.
			client = new TcpClient(hostPort[0], int.Parse(hostPort[1]));
		}
		catch (SocketException e)
		{
			Debug.Log("PhotonNetwork connect failed " + e.Message);
			client = null;
			Runtime.Broadcast("OnFailedToConnectToPhoton", null);
			return false;
		}
		NetworkStream stream = client.GetStream();
		writer = new StreamWriter(stream) { AutoFlush = true };
		TcpClient mine = client;
		new Thread(() => Read(mine, new StreamReader(stream))) { IsBackground = true }.Start();
		Send(new JsonObject { ["op"] = "hello", ["version"] = gameVersion });
		return true;
	}

	static void Read(TcpClient from, StreamReader reader)
	{
		try
		{
			string line;
			while ((line = reader.ReadLine()) != null) inbox.Enqueue(JNode.Parse(line).AsObject());
		}
		catch (Exception) { }
		inbox.Enqueue(new JsonObject { ["op"] = "closed", ["client"] = from.GetHashCode() });
	}

	public static void Disconnect()
	{
		// Unlike PUN, Disconnect sends no OnDisconnectedFromPhoton here. By the time this
		// connection's "closed" message is handled, client is already null, so that case skips the
		// callback.
		if (client == null) return;
		Debug.Log("PhotonNetwork Disconnect");
		client.Close();
		client = null;
		inRoom = false;
		players.Clear();
	}

	public static RoomInfo[] GetRoomList() { return rooms; }

	public static void CreateRoom(string roomName) { Send(new JsonObject { ["op"] = "create", ["room"] = roomName }); }
	public static void JoinRoom(string roomName) { Send(new JsonObject { ["op"] = "join", ["room"] = roomName }); }
	public static void JoinRandomRoom() { Send(new JsonObject { ["op"] = "joinRandom" }); }

	/// <summary>
	/// The group argument is ignored here, unlike PUN, which uses it as the interest group for the
	/// object's messages.
	/// </summary>
	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group)
	{
		int view = actorId * 1000 + ++nextView;
		Send(new JsonObject { ["op"] = "instantiate", ["prefab"] = prefabName, ["view"] = view, ["pos"] = Pack(position), ["rot"] = Pack(rotation) });
		return Spawn(prefabName, position, rotation, view, actorId);
	}

	static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, int view, int owner)
	{
		var go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(prefabName), position, rotation);
		PhotonView pv = go.GetComponent<PhotonView>();
		pv.viewID = view;
		pv.ownerId = owner;
		pv.sentPosition = position;
		pv.sentRotation = rotation;
		return go;
	}

	internal static void Send(JsonObject message)
	{
		if (writer == null || client == null) return;
		try { writer.WriteLine(message.ToJsonString()); }
		catch (IOException) { }
	}

	// Runs once a frame before Update: sends own moved views, then handles what came in.
	internal static void Service()
	{
		if (inRoom)
		{
			foreach (PhotonView pv in Views().Where(v => v.ownerId == actorId))
			{
				if (pv.transform.position == pv.sentPosition && pv.transform.rotation.Equals(pv.sentRotation)) continue;
				pv.sentPosition = pv.transform.position;
				pv.sentRotation = pv.transform.rotation;
				Send(new JsonObject { ["op"] = "sync", ["view"] = pv.viewID, ["pos"] = Pack(pv.sentPosition), ["rot"] = Pack(pv.sentRotation) });
			}
		}
		while (inbox.TryDequeue(out JsonObject m)) Handle(m);
	}

	static IEnumerable<PhotonView> Views()
	{
		return Runtime.objects.Where(o => !o.destroyed).Select(o => o.GetComponent<PhotonView>()).Where(v => v != null);
	}

	static PhotonView View(int id) { return Views().FirstOrDefault(v => v.viewID == id); }

	static void Handle(JsonObject m)
	{
		switch ((string)m["op"])
		{
			case "lobby":
				actorId = (int)m["actor"];
				Rooms(m);
				Runtime.Broadcast("OnJoinedLobby", null);
				Runtime.Broadcast("OnReceivedRoomListUpdate", null);
				break;
			case "rooms":
				Rooms(m);
				Runtime.Broadcast("OnReceivedRoomListUpdate", null);
				break;
			case "joined":
				inRoom = true;
				masterId = (int)m["master"];
				players.Clear();
				players.AddRange(m["players"].AsArray().Select(p => (int)p));
				if (masterId == actorId && players.Count == 1) Runtime.Broadcast("OnCreatedRoom", null);
				Runtime.Broadcast("OnJoinedRoom", null);
				break;
			case "failed":
				Debug.Log("PhotonNetwork " + (string)m["what"] + " failed");
				// The failure callbacks get no arguments here, where PUN passes a code and message
				// as an object[]. A handler that declares that parameter receives null through
				// Runtime.Invoke.
				Runtime.Broadcast((string)m["what"] == "joinRandom" ? "OnPhotonRandomJoinFailed" : (string)m["what"] == "create" ? "OnPhotonCreateRoomFailed" : "OnPhotonJoinRoomFailed", null);
				break;
			case "entered":
				players.Add((int)m["actor"]);
				Runtime.Broadcast("OnPhotonPlayerConnected", new PhotonPlayer { ID = (int)m["actor"] });
				break;
			case "left":
				players.Remove((int)m["actor"]);
				Runtime.Broadcast("OnPhotonPlayerDisconnected", new PhotonPlayer { ID = (int)m["actor"] });
				break;
			case "instantiate":
				Spawn((string)m["prefab"], (Vector3)Unpack(m["pos"]), (Quaternion)Unpack(m["rot"]), (int)m["view"], (int)m["actor"]);
				break;
			case "rpc":
				PhotonView target = View((int)m["view"]);
				if (target != null) target.Execute((string)m["method"], m["args"].AsArray().Select(Unpack).ToArray());
				break;
			case "sync":
				PhotonView moved = View((int)m["view"]);
				if (moved == null) break;
				moved.transform.position = (Vector3)Unpack(m["pos"]);
				moved.transform.rotation = (Quaternion)Unpack(m["rot"]);
				break;
			case "closed":
				if (client != null && client.GetHashCode() == (int)m["client"])
				{
					Disconnect();
					Runtime.Broadcast("OnDisconnectedFromPhoton", null);
				}
				break;
		}
	}

	static void Rooms(JsonObject m)
	{
		rooms = m["rooms"].AsArray().Select(r => new RoomInfo { name = (string)r["name"] }).ToArray();
	}

	// RPC arguments go as [type, value]: int, float, bool, string, Vector3, Quaternion, int[].
	internal static JsonArray Pack(object[] values) { return new JsonArray(values.Select(Pack).ToArray()); }

	static JNode Pack(object v)
	{
		switch (v)
		{
			case int i: return new JsonArray("i", i);
			case float f: return new JsonArray("f", f);
			case bool b: return new JsonArray("b", b);
			case string s: return new JsonArray("s", s);
			case Vector3 p: return new JsonArray("v", p.x, p.y, p.z);
			case Quaternion q: return new JsonArray("q", q.x, q.y, q.z, q.w);
			case int[] a: return new JsonArray(new JNode[] { "a" }.Concat(a.Select(x => (JNode)x)).ToArray());
			default: throw new ArgumentException("Photon cannot send " + v);
		}
	}

	static object Unpack(JNode node)
	{
		JsonArray a = node.AsArray();
		float F(int i) { return (float)a[i]; }
		switch ((string)a[0])
		{
			case "i": return (int)a[1];
			case "f": return F(1);
			case "b": return (bool)a[1];
			case "s": return (string)a[1];
			case "v": return new Vector3(F(1), F(2), F(3));
			case "q": return new Quaternion(F(1), F(2), F(3), F(4));
			default: return a.Skip(1).Select(x => (int)x).ToArray();
		}
	}
}

public static class GameObjectExtensions
{
	public static bool GetActive(this GameObject target) { return target.activeInHierarchy; }
}
