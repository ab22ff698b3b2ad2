// Small working replacement for the iTween library: Hash, MoveTo (by time or speed), RotateTo (x),
// Stop, and the oncomplete message sent to oncompletetarget (default: the moved object). Tweens
// advance with scaled time, so Time.timeScale = 0 stops them.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween
{
	class Tween
	{
		internal GameObject target, completeTarget;
		internal string type, ease, oncomplete;
		internal Vector3 from, to;
		internal float time, elapsed;
	}

	static readonly List<Tween> tweens = new List<Tween>();

	public static Hashtable Hash(params object[] args)
	{
		var table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) table[args[i].ToString().ToLowerInvariant()] = args[i + 1];
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Vector3 from = target.transform.position, to = (Vector3)args["position"];
		Start(target, "move", from, to, args);
	}

	public static void RotateTo(GameObject target, Hashtable args)
	{
		Vector3 from = target.transform.eulerAngles;
		// Only the x argument is read here, while iTween's RotateTo also takes y, z and rotation.
		Start(target, "rotate", from, new Vector3(Convert.ToSingle(args["x"]), from.y, from.z), args);
	}

	static void Start(GameObject target, string type, Vector3 from, Vector3 to, Hashtable args)
	{
		Stop(target, type);
		float time = args.ContainsKey("speed")
			? Vector3.Distance(from, to) / Convert.ToSingle(args["speed"])
			: args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
		tweens.Add(new Tween {
			target = target, type = type, from = from, to = to, time = time,
			ease = args["easetype"] as string, oncomplete = args["oncomplete"] as string,
			completeTarget = args["oncompletetarget"] as GameObject ?? target
		});
	}

	public static void Stop(GameObject target, string type)
	{
		tweens.RemoveAll(t => t.target == target && t.type == type);
	}

	static float Ease(string ease, float p)
	{
		// Any ease other than easeOutQuint, including none at all, is linear here, while iTween
		// offers many curves and uses easeOutExpo when none is given.
		return ease == "easeOutQuint" ? 1f - (float)Math.Pow(1f - p, 5) : p;
	}

	internal static void Step(float deltaTime)
	{
		foreach (Tween t in tweens.ToArray())
		{
			if (!tweens.Contains(t)) continue;
			if (t.target == null)
			{
				tweens.Remove(t);
				continue;
			}
			t.elapsed += deltaTime;
			float p = t.time <= 0f ? 1f : Math.Min(1f, t.elapsed / t.time);
			Vector3 v = Vector3.Lerp(t.from, t.to, Ease(t.ease, p));
			if (t.type == "move") t.target.transform.position = v;
			else t.target.transform.eulerAngles = v;
			if (p < 1f) continue;
			tweens.Remove(t);
			if (t.oncomplete != null && t.completeTarget != null) t.completeTarget.SendMessage(t.oncomplete);
		}
	}

	internal static void Clear() { tweens.Clear(); }
}
