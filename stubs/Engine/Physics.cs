// Stand-in for Unity's physics, kept plain: sphere and box colliders (boxes are axis-aligned),
// contact and trigger events for newly overlapping pairs, ray, line and sweep queries. There are
// no forces: the scripts move everything themselves.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public abstract class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public Vector3 center;

		/// <summary>
		/// Only a Rigidbody on this object itself is returned, where Unity also finds one on a
		/// parent.
		/// </summary>
		public Rigidbody attachedRigidbody { get { return GetComponent<Rigidbody>(); } }
		internal Vector3 worldCenter { get { return transform.position + center; } }
		internal abstract bool Contains(Vector3 point);
		// Distance along a unit direction to this collider grown by a margin, or -1.
		internal abstract float Cast(Vector3 origin, Vector3 direction, float margin);
		internal abstract Vector3 ClosestPoint(Vector3 point);
	}

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;

		internal override bool Contains(Vector3 point) { return Vector3.Distance(point, worldCenter) <= radius; }
		internal override Vector3 ClosestPoint(Vector3 point)
		{
			Vector3 d = point - worldCenter;
			return d.magnitude <= radius ? point : worldCenter + d.normalized * radius;
		}

		internal override float Cast(Vector3 origin, Vector3 direction, float margin)
		{
			float r = radius + margin;
			Vector3 oc = origin - worldCenter;
			float b = Vector3.Dot(oc, direction), c = Vector3.Dot(oc, oc) - r * r;
			if (c <= 0f) return -1f;
			float disc = b * b - c;
			if (disc < 0f) return -1f;
			float t = -b - Mathf.Sqrt(disc);
			return t >= 0f ? t : -1f;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;

		internal Vector3 min { get { return worldCenter - size / 2f; } }
		internal Vector3 max { get { return worldCenter + size / 2f; } }

		internal override bool Contains(Vector3 p)
		{
			Vector3 lo = min, hi = max;
			return p.x >= lo.x && p.x <= hi.x && p.y >= lo.y && p.y <= hi.y && p.z >= lo.z && p.z <= hi.z;
		}

		internal override Vector3 ClosestPoint(Vector3 p)
		{
			Vector3 lo = min, hi = max;
			return new Vector3(Mathf.Clamp(p.x, lo.x, hi.x), Mathf.Clamp(p.y, lo.y, hi.y), Mathf.Clamp(p.z, lo.z, hi.z));
		}

		internal override float Cast(Vector3 origin, Vector3 direction, float margin)
		{
			Vector3 grow = new Vector3(margin, margin, margin);
			Vector3 lo = min - grow, hi = max + grow;
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			float[] o = { origin.x, origin.y, origin.z }, d = { direction.x, direction.y, direction.z };
			float[] l = { lo.x, lo.y, lo.z }, h = { hi.x, hi.y, hi.z };
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-8f)
				{
					if (o[i] < l[i] || o[i] > h[i]) return -1f;
					continue;
				}
				float t1 = (l[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
				tMin = Math.Max(tMin, Math.Min(t1, t2));
				tMax = Math.Min(tMax, Math.Max(t1, t2));
			}
			if (tMax < tMin || tMin < 0f) return -1f;
			return tMin;
		}
	}

	public class Rigidbody : Component
	{
		public bool isKinematic;
		public Vector3 velocity;
		public Vector3 angularVelocity;
		internal Vector3? moveTo;
		Vector3 moveFrom;

		// As in Unity, a MovePosition does not show here before the physics step.
		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; moveTo = null; }
		}

		// Takes effect at the physics step, unless it only asks for where the body already was.
		public void MovePosition(Vector3 target)
		{
			if (!moveTo.HasValue) moveFrom = transform.position;
			moveTo = target;
		}

		internal void ApplyMove()
		{
			if (moveTo.HasValue && moveTo.Value != moveFrom) transform.position = moveTo.Value;
			moveTo = null;
		}

		// Sweeps this body's collider along a direction and reports the first solid collider hit.
		public bool SweepTest(Vector3 direction, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			Collider own = GetComponent<Collider>();
			if (own == null) return false;
			// A box collider is swept as a sphere of half its smaller x or z size, while Unity
			// sweeps the collider's actual shape.
			float radius = own is SphereCollider s ? s.radius : Math.Min(((BoxCollider)own).size.x, ((BoxCollider)own).size.z) / 2f;
			Vector3 start = position + own.center;
			direction = direction.normalized;
			float best = maxDistance;
			Collider hit = null;
			foreach (Collider c in Physics.Live())
			{
				if (c.isTrigger || c.gameObject == gameObject) continue;
				float t = c.Cast(start, direction, radius);
				if (t >= 0f && t <= best) { best = t; hit = c; }
			}
			if (hit == null) return false;
			Vector3 centreAtHit = start + direction * best;
			hitInfo = new RaycastHit { collider = hit, point = hit.ClosestPoint(centreAtHit), distance = best };
			return true;
		}
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
		public float distance;
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public struct ContactPoint
	{
		public Vector3 point;
	}

	public class Collision
	{
		public GameObject gameObject { get; internal set; }
		public Collider collider { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public ContactPoint[] contacts { get; internal set; }
	}

	public static class LayerMask
	{
		public static int NameToLayer(string layerName)
		{
			// Every other name gives -1 here, including Unity's other built-in layers such as
			// TransparentFX, Water and UI.
			return layerName == "Ignore Raycast" ? 2 : layerName == "Default" ? 0 : -1;
		}
	}

	public static class Physics
	{
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		internal static List<Collider> Live()
		{
			var list = new List<Collider>();
			foreach (GameObject go in Runtime.objects)
				if (!go.destroyed && go.activeInHierarchy)
					foreach (Component c in go.components)
						if (c is Collider col && col.enabled && !col.destroyed) list.Add(col);
			return list;
		}

		internal static void Clear() { touching.Clear(); }

		// Sends OnCollisionEnter or OnTriggerEnter to both sides of each pair that began to overlap.
		internal static void Step()
		{
			foreach (GameObject go in Runtime.objects.ToArray())
				go.GetComponent<Rigidbody>()?.ApplyMove();
			List<Collider> live = Live();
			var now = new HashSet<(Collider, Collider)>();
			var began = new List<(Collider, Collider, Vector3)>();
			for (int i = 0; i < live.Count; i++)
			{
				for (int j = i + 1; j < live.Count; j++)
				{
					Collider a = live[i], b = live[j];
					if (a.gameObject == b.gameObject) continue;
					// isKinematic is never read, so two kinematic bodies, or a kinematic body
					// against a collider with no Rigidbody, raise OnCollisionEnter here. Unity
					// sends no collision message for such pairs.
					if (a.attachedRigidbody == null && b.attachedRigidbody == null) continue;
					if (!Overlap(a, b, out Vector3 point)) continue;
					now.Add((a, b));
					if (!touching.Contains((a, b))) began.Add((a, b, point));
				}
			}
			touching = now;
			foreach ((Collider a, Collider b, Vector3 point) in began)
			{
				if (a.destroyed || b.destroyed) continue;
				if (a.isTrigger || b.isTrigger)
				{
					a.gameObject.SendMessage("OnTriggerEnter", b);
					b.gameObject.SendMessage("OnTriggerEnter", a);
				}
				else
				{
					var contacts = new[] { new ContactPoint { point = point } };
					a.gameObject.SendMessage("OnCollisionEnter", new Collision { gameObject = b.gameObject, collider = b, contacts = contacts });
					b.gameObject.SendMessage("OnCollisionEnter", new Collision { gameObject = a.gameObject, collider = a, contacts = contacts });
				}
			}
		}

		static bool Overlap(Collider a, Collider b, out Vector3 point)
		{
			point = Vector3.zero;
			if (a is SphereCollider sa && b is SphereCollider sb)
			{
				Vector3 d = sb.worldCenter - sa.worldCenter;
				float gap = d.magnitude;
				if (gap >= sa.radius + sb.radius) return false;
				point = sa.worldCenter + d.normalized * (sa.radius - (sa.radius + sb.radius - gap) / 2f);
				return true;
			}
			if (a is BoxCollider ba && b is BoxCollider bb)
			{
				Vector3 lo = Max(ba.min, bb.min), hi = Min(ba.max, bb.max);
				if (lo.x > hi.x || lo.y > hi.y || lo.z > hi.z) return false;
				point = (lo + hi) / 2f;
				return true;
			}
			SphereCollider sphere = a as SphereCollider ?? (SphereCollider)b;
			Collider box = sphere == a ? b : a;
			point = box.ClosestPoint(sphere.worldCenter);
			return Vector3.Distance(point, sphere.worldCenter) < sphere.radius;
		}

		static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }
		static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }

		// Casts skip layer 2 ("Ignore Raycast") and the collider they start in.
		static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			direction = direction.normalized;
			float best = maxDistance;
			Collider hit = null;
			foreach (Collider c in Live())
			{
				if (c.gameObject.layer == 2) continue;
				float t = c.Cast(origin, direction, 0f);
				if (t >= 0f && t <= best) { best = t; hit = c; }
			}
			if (hit == null) return false;
			hitInfo = new RaycastHit { collider = hit, point = origin + direction * best, distance = best };
			return true;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			return Cast(ray.origin, ray.direction, float.PositiveInfinity, out hitInfo);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo)
		{
			return Cast(start, end - start, Vector3.Distance(start, end), out hitInfo);
		}
	}
}
