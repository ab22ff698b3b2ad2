// Stand-in for the Unity engine's player loop: the live scene, messages found by name,
// coroutines and the order of one frame (scene load, Start, input, Update, tweens and physics
// events in four steps, coroutines, end of frame).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Runtime
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

		const int PhysicsSteps = 4;
		internal static bool loading, buildingTemplate;
		internal static string pendingScene, loadedScene = "";
		internal static int frameCount;
		internal static bool quitRequested;
		internal static readonly List<Action> endOfFrame = new List<Action>();

		internal static void Reset()
		{
			Unload();
			pendingScene = null;
			loadedScene = "";
			frameCount = 0;
			quitRequested = false;
			Time.timeScale = 1f;
			Time.time = 0f;
			Input.Reset();
		}

		internal static void Frame()
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			if (pendingScene != null)
			{
				string scene = pendingScene;
				pendingScene = null;
				Unload();
				loadedScene = scene;
				SceneFile.Load(scene);
			}
			Time.deltaTime = Time.frameTime * Time.timeScale;
			foreach (MonoBehaviour mb in Behaviours())
			{
				if (mb.started || !mb.awoken || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
				mb.started = true;
				Invoke(mb, "Start", null);
			}
			Input.BeginFrame();
			PhotonNetwork.Service();
			// Only Update is sent each frame. Unity also sends LateUpdate after it, and sends
			// FixedUpdate with its physics step, which it runs before Update rather than after.
			foreach (MonoBehaviour mb in Behaviours())
				if (mb.started && mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Invoke(mb, "Update", null);
			// Tweens and contacts in finer steps, as a physics engine would, so that a moving piece
			// meets the ball near its surface.
			for (int i = 0; i < PhysicsSteps; i++)
			{
				iTween.Step(Time.deltaTime / PhysicsSteps);
				Physics.Step();
			}
			StepCoroutines();
			foreach (Action a in endOfFrame.ToArray()) a();
			endOfFrame.Clear();
			foreach (Object o in destroyQueue.ToArray()) DestroyNow(o);
			destroyQueue.Clear();
			Input.EndFrame();
			Time.time += Time.deltaTime;
			frameCount++;
			// With another player on the line, frames keep to real time.
			int rest = (int)(Time.frameTime * 1000) - (int)clock.ElapsedMilliseconds;
			if (PhotonNetwork.connected && rest > 0) System.Threading.Thread.Sleep(rest);
		}

		internal static List<MonoBehaviour> Behaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray())
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour mb && !mb.destroyed) list.Add(mb);
			return list;
		}

		// Sends a message to every live behaviour of the scene (OnApplicationPause, Photon callbacks).
		internal static void Broadcast(string method, object value)
		{
			foreach (MonoBehaviour mb in Behaviours())
				if (mb.gameObject.activeInHierarchy && !mb.destroyed) Invoke(mb, method, value);
		}

		// Runs Awake on the behaviours of an object and its children that are active and not yet awake.
		internal static void Awaken(GameObject go)
		{
			if (go.isTemplate || !go.activeInHierarchy) return;
			foreach (Component c in go.components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb.awoken && !mb.destroyed)
				{
					mb.awoken = true;
					Invoke(mb, "Awake", null);
				}
			}
			foreach (Transform child in go.transform.children.ToArray()) Awaken(child.gameObject);
		}

		internal static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			var key = (type, name, argCount);
			if (methods.TryGetValue(key, out MethodInfo found)) return found;
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t != null && found == null; t = t.BaseType)
			{
				MethodInfo[] candidates = t.GetMethods(flags).Where(m => m.Name == name && m.GetParameters().Length <= 1).ToArray();
				found = candidates.FirstOrDefault(m => m.GetParameters().Length == argCount) ?? candidates.FirstOrDefault();
			}
			methods[key] = found;
			return found;
		}

		// Calls a message method by name, with or without its parameter, as Unity does.
		internal static void Invoke(MonoBehaviour target, string name, object value)
		{
			MethodInfo m = FindMethod(target.GetType(), name, value == null ? 0 : 1);
			if (m == null) return;
			object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
			Call(target, m, args);
		}

		internal static object Call(object target, MethodInfo m, object[] args)
		{
			try
			{
				object result = m.Invoke(target, args);
				if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine);
				return result;
			}
			catch (TargetInvocationException e)
			{
				LogException(e.InnerException);
				return null;
			}
		}

		internal static void LogException(Exception e)
		{
			Debug.Emit(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine(owner, routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			co.waitingFor = null;
			try
			{
				while (co.stack.Count > 0)
				{
					IEnumerator top = co.stack.Peek();
					if (!top.MoveNext())
					{
						co.stack.Pop();
						continue;
					}
					object current = top.Current;
					if (current is IEnumerator nested)
					{
						co.stack.Push(nested);
						continue;
					}
					co.waitingFor = current;
					if (current is WaitForSeconds wait) co.resumeAt = Time.time + wait.seconds;
					co.resumeFrame = frameCount + 1;
					return;
				}
			}
			catch (Exception e)
			{
				LogException(e);
			}
			co.done = true;
			coroutines.Remove(co);
		}

		static void StepCoroutines()
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
				{
					co.done = true;
					coroutines.Remove(co);
					continue;
				}
				if (frameCount < co.resumeFrame) continue;
				object w = co.waitingFor;
				if (w is WaitForSeconds && Time.time < co.resumeAt - 1e-4f) continue;
				if (w is Coroutine other && !other.done) continue;
				if (w is WWW www && !www.isDone) continue;
				Step(co);
			}
		}

		static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			if (o is Component c)
			{
				// Only OnDestroy is sent, here and when a whole object is destroyed below, where
				// Unity first sends OnDisable to an enabled behaviour.
				if (c is MonoBehaviour mb) Invoke(mb, "OnDestroy", null);
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				return;
			}
			if (o is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component comp in go.components.ToArray())
				{
					if (comp is MonoBehaviour mb) Invoke(mb, "OnDestroy", null);
					comp.destroyed = true;
				}
				go.transform.parent?.children.Remove(go.transform);
				go.destroyed = true;
				objects.Remove(go);
				return;
			}
			o.destroyed = true;
		}

		static void Unload()
		{
			// OnDestroy goes to every behaviour here, even one that never woke, while Unity sends
			// it only to objects that have been active.
			foreach (MonoBehaviour mb in Behaviours()) Invoke(mb, "OnDestroy", null);
			foreach (GameObject go in objects)
			{
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			objects.Clear();
			coroutines.Clear();
			destroyQueue.Clear();
			iTween.Clear();
			Physics.Clear();
		}

		// Finds an object by name or by a path of names. A path matches when its last names are the
		// object's own and its parents' names; a leading '/' ties it to a root.
		internal static GameObject FindByPath(string path, bool includeInactive)
		{
			bool rooted = path.StartsWith("/");
			string[] parts = path.Trim('/').Split('/');
			foreach (GameObject go in objects)
			{
				if (go.destroyed || go.name != parts[parts.Length - 1]) continue;
				if (!includeInactive && !go.activeInHierarchy) continue;
				Transform t = go.transform;
				bool match = true;
				for (int i = parts.Length - 2; i >= 0 && match; i--)
				{
					t = t.parent;
					match = t != null && t.name == parts[i];
				}
				if (match && (!rooted || t.parent == null)) return go;
			}
			return null;
		}
	}
}
