// The side of the Unity stand-in that a host program drives: it boots a scene, steps frames and
// passes on what the player does (touches, keys, presses of buttons and fields), as Unity's
// player and EventSystem would. It holds no game logic.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace StandIn
{
	public static class Player
	{
		// root holds scenes/ and Resources/; game is the assembly of the scripts the scenes name.
		public static void Boot(string root, string firstScene, Assembly game)
		{
			Runtime.Reset();
			Resources.Clear();
			PlayerPrefs.Forget();
			Caching.CleanCache();
			SceneFile.dir = System.IO.Path.Combine(root, "scenes");
			Resources.root = System.IO.Path.Combine(root, "Resources");
			Application.LoadLevel(firstScene);
		}

		public static Action<string> Log { set { Debug.sink = value; } }
		public static string DataPath { set { Application.dataPath = value; PlayerPrefs.Forget(); } }
		public static bool Japanese { set { Application.language = value ? SystemLanguage.Japanese : SystemLanguage.English; } }
		public static string Scene { get { return Runtime.pendingScene ?? Runtime.loadedScene; } }
		public static bool QuitRequested { get { return Runtime.quitRequested; } }

		public static void Frames(int n)
		{
			for (int i = 0; i < n && !Runtime.quitRequested; i++) Runtime.Frame();
		}

		public static GameObject Find(string path) { return Runtime.FindByPath(path, true); }

		// Presses a Button or Toggle as the EventSystem would; returns why it was refused, or null.
		public static string Click(string path)
		{
			string refusal = Refusal(path, out GameObject go);
			if (refusal != null) return refusal;
			var toggle = go.GetComponent<Toggle>();
			var button = go.GetComponent<Button>();
			if (button == null && toggle == null) return path + " is not a button";
			EventSystem.pointerOverUI = true;
			if (button != null) button.onClick.Invoke(null);
			else
			{
				toggle.isOn = true;
				toggle.onValueChanged.Invoke(true);
			}
			Frames(1);
			EventSystem.pointerOverUI = false;
			return null;
		}

		// Holds a press on a UI element (its pointer-down binding, and the start of a possible
		// drag, as Unity's EventSystem sends them) until Release.
		public static string Press(string path)
		{
			string refusal = Refusal(path, out GameObject go);
			if (refusal != null) return refusal;
			pressed = go;
			EventSystem.pointerOverUI = true;
			go.GetComponent<EventTrigger>()?.pointerDown.Invoke(null);
			foreach (IInitializePotentialDragHandler h in go.GetComponents<IInitializePotentialDragHandler>()) h.OnInitializePotentialDrag(new PointerEventData(EventSystem.current));
			Frames(1);
			return null;
		}

		public static string Type(string path, string text)
		{
			string refusal = Refusal(path, out GameObject go);
			if (refusal != null) return refusal;
			var field = go.GetComponent<InputField>();
			if (field == null) return path + " is not an input field";
			field.text = text;
			field.onValueChanged.Invoke(text);
			Frames(1);
			return null;
		}

		// Moves a Slider, or drags a ScrollRect to a vertical position and lets it go.
		public static string Slide(string path, float value)
		{
			string refusal = Refusal(path, out GameObject go);
			if (refusal != null) return refusal;
			var slider = go.GetComponent<Slider>();
			var scroll = go.GetComponent<ScrollRect>();
			if (slider != null) slider.value = value;
			else if (scroll != null)
			{
				var data = new PointerEventData(EventSystem.current);
				foreach (IInitializePotentialDragHandler h in go.GetComponents<IInitializePotentialDragHandler>()) h.OnInitializePotentialDrag(data);
				foreach (IBeginDragHandler h in go.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
				scroll.verticalNormalizedPosition = value;
				foreach (IEndDragHandler h in go.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
			}
			else return path + " is not a slider";
			Frames(1);
			return null;
		}

		static GameObject pressed;

		static string Refusal(string path, out GameObject go)
		{
			go = Find(path);
			if (go == null) return path + " not found";
			if (!go.activeInHierarchy) return path + " is hidden";
			var selectable = go.GetComponent<Selectable>();
			if (selectable != null && !selectable.interactable) return path + " is not interactable";
			return null;
		}

		// Touches on the screen, in pixels: a press, a move while pressed, a release.
		public static void Tap(float x, float y) { Pointer(x, y, true); }
		public static void Drag(float x, float y) { Pointer(x, y, true); }

		public static void Release()
		{
			if (pressed != null)
			{
				GameObject go = pressed;
				pressed = null;
				go.GetComponent<EventTrigger>()?.pointerUp.Invoke(null);
				EventSystem.pointerOverUI = false;
			}
			Input.held = false;
			Frames(1);
		}

		static void Pointer(float x, float y, bool held)
		{
			Input.pointer = new Vector3(x, y, 0f);
			Input.held = held;
			Frames(1);
		}

		public static void Pinch(float delta)
		{
			Input.pinching = true;
			Input.pinchDelta = delta;
			Frames(1);
		}

		// A press of a key lasts three frames (0.1 s), as a finger's does; it is down on the first.
		public static void Key(KeyCode key)
		{
			Input.keysDown.Add(key);
			for (int i = 0; i < 3; i++)
			{
				Input.keys.Add(key);
				Frames(1);
			}
		}

		// Sends the app to the background and back, as the device would.
		public static void Pause(bool paused)
		{
			Runtime.Broadcast("OnApplicationPause", paused);
			Frames(1);
		}

		// The active flag of an object and what its components show.
		public static string Show(string path)
		{
			GameObject go = Find(path);
			if (go == null) return path + " not found";
			var sb = new StringBuilder(path + " active=" + go.activeInHierarchy);
			foreach (Component c in go.components)
			{
				switch (c)
				{
					case Text t: sb.Append(" text=\"" + t.text + "\" color=" + t.color); break;
					case Button b: sb.Append(" interactable=" + b.interactable); break;
					case Toggle t: sb.Append(" isOn=" + t.isOn + " interactable=" + t.interactable); break;
					case Slider s: sb.Append(" value=" + s.value.ToString(CultureInfo.InvariantCulture) + " max=" + s.maxValue.ToString(CultureInfo.InvariantCulture)); break;
					case InputField f: sb.Append(" input=\"" + f.text + "\" interactable=" + f.interactable); break;
					case Image i: sb.Append(" image=" + (i.enabled ? "shown" : "hidden") + " sprite=" + (i.sprite == null ? "none" : i.sprite.name) + " color=" + i.color); break;
					case Animator a: sb.Append(" animation=" + a.currentState); break;
					case TextMesh m: sb.Append(" mesh=\"" + m.text + "\""); break;
					case ScrollRect s: sb.Append(" scroll=" + s.verticalNormalizedPosition.ToString(CultureInfo.InvariantCulture)); break;
					case RectTransform r: sb.Append(" size=" + r.sizeDelta); break;
					case LineRenderer l: sb.Append(" line=" + string.Join("-", l.positions)); break;
					case Renderer r:
						Vector2 offset = r.material.mainTextureOffset;
						sb.Append(" renderer=" + (r.enabled ? "shown" : "hidden") + " material=" + r.material.name
							+ " offset=" + offset.x.ToString("F3", CultureInfo.InvariantCulture) + "," + offset.y.ToString("F3", CultureInfo.InvariantCulture));
						break;
					case Transform t when go.GetComponent<Collider>() != null || go.GetComponent<Camera>() != null:
						sb.Append(" pos=" + t.position + " rot=" + t.eulerAngles);
						if (Camera.main != null && go.GetComponent<Collider>() != null)
						{
							Vector3 screen = Camera.main.WorldToScreenPoint(t.position);
							sb.Append(" screen=" + Math.Round(screen.x) + "," + Math.Round(screen.y));
						}
						break;
				}
			}
			return sb.ToString();
		}
	}
}
