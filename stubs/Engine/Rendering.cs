// Stand-in for Unity's rendering side. Nothing is drawn: renderers, materials, sprites, text
// meshes, line renderers and animators keep their state so that a run can read what the screen
// would show. The camera maps a screen point onto the pitch below it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				GameObject go = Runtime.objects.FirstOrDefault(o => !o.destroyed && o.tag == "MainCamera" && o.activeInHierarchy);
				return go == null ? null : go.GetComponent<Camera>();
			}
		}

		// The screen shows a window of the pitch centred below the camera, as large as the camera
		// is high, turned with the camera about y (the client looks from the other end).
		public Ray ScreenPointToRay(Vector3 screenPoint)
		{
			Vector3 pos = transform.position;
			float halfZ = Mathf.Max(pos.y, 0.5f) * 1.3f;
			float halfX = halfZ * Screen.width / Screen.height;
			var offset = new Vector3((screenPoint.x / Screen.width - 0.5f) * 2f * halfX, 0f,
				(screenPoint.y / Screen.height - 0.5f) * 2f * halfZ);
			offset = Quaternion.Euler(0f, transform.eulerAngles.y, 0f) * offset;
			return new Ray(new Vector3(pos.x + offset.x, pos.y, pos.z + offset.z), new Vector3(0f, -1f, 0f));
		}

		// The inverse of ScreenPointToRay for a point on the pitch.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 pos = transform.position;
			Vector3 offset = Quaternion.Euler(0f, -transform.eulerAngles.y, 0f) * (position - pos);
			float halfZ = Mathf.Max(pos.y, 0.5f) * 1.3f;
			float halfX = halfZ * Screen.width / Screen.height;
			return new Vector3((offset.x / (2f * halfX) + 0.5f) * Screen.width, (offset.z / (2f * halfZ) + 0.5f) * Screen.height, 0f);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
		}
	}

	public class Material : Object
	{
		public Color color = Color.white;
		public Vector2 mainTextureOffset;

		internal Material() { }
		internal Material(string name) { this.name = name; }
		public Material(Material source)
		{
			name = source == null ? "Material" : source.name;
			if (source != null) color = source.color;
		}
	}

	public class Sprite : Object { }

	public class Renderer : Component
	{
		Material[] mats;
		public bool enabled = true;

		public Material material
		{
			get { return materials[0]; }
			set { mats = new[] { value }; }
		}

		public Material[] materials
		{
			get
			{
				if (mats == null || mats.Length == 0 || mats[0] == null) mats = new[] { new Material("Default-Material") };
				return mats;
			}
			set { mats = value; }
		}

		internal override Object Clone()
		{
			var copy = (Renderer)base.Clone();
			copy.mats = mats == null ? null : (Material[])mats.Clone();
			return copy;
		}
	}

	public class MeshRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		internal Vector3[] positions = new Vector3[2];
		internal float startWidth, endWidth;

		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
		public void SetVertexCount(int count) { Array.Resize(ref positions, count); }

		internal override Object Clone()
		{
			var copy = (LineRenderer)base.Clone();
			copy.positions = (Vector3[])positions.Clone();
			return copy;
		}
	}

	public class TextMesh : Component
	{
		public string text = "";
	}

	public class Canvas : Behaviour { }

	public class RectTransform : Component
	{
		public Vector2 sizeDelta;
	}

	public struct AnimatorStateInfo
	{
		internal string state;
		public bool IsName(string name) { return state == name; }
	}

	// Plays named states. A state listed in transitions ("from>to;from>to") moves on to the next one
	// after stateLength seconds, as an animator controller would.
	public class Animator : Behaviour
	{
		public string transitions = "";
		public float stateLength = 0.5f;
		string state = "";
		float since;

		public void Play(string stateName)
		{
			state = stateName;
			since = Time.time;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { state = currentState };
		}

		internal string currentState
		{
			get
			{
				Dictionary<string, string> next = transitions.Split(';', StringSplitOptions.RemoveEmptyEntries)
					.Select(t => t.Split('>')).ToDictionary(p => p[0], p => p[1]);
				while (next.ContainsKey(state) && Time.time - since >= stateLength)
				{
					since += stateLength;
					state = next[state];
				}
				return state;
			}
		}
	}
}
