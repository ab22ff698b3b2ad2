// Stand-in for the Photon PUN classic client: PhotonView, its RPCs by method name, PhotonTargets,
// PunRPC, PhotonNetwork and RoomInfo. Offline, an RPC to All runs here and one to Others nowhere.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public class PhotonView : MonoBehaviour
{
	public int viewID;

	public static PhotonView Get(Component component) { return component.GetComponent<PhotonView>(); }

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		if (target == PhotonTargets.All || target == PhotonTargets.AllBuffered) Execute(methodName, parameters);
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
	public int playerCount { get; internal set; }
}

public static class PhotonNetwork
{
	public static bool isMasterClient { get { return false; } }

	public static bool ConnectUsingSettings(string gameVersion)
	{
		Debug.Log("PhotonNetwork ConnectUsingSettings " + gameVersion);
		return false;
	}

	public static void Disconnect() { }

	public static RoomInfo[] GetRoomList() { return new RoomInfo[0]; }
}

public static class GameObjectExtensions
{
	public static bool GetActive(this GameObject target) { return target.activeInHierarchy; }
}
