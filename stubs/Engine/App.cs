// Stand-in for Unity's application services: Time, Input (driven by the host), Debug,
// Application, Screen, PlayerPrefs (kept in a folder), Resources (prefab files and blank
// placeholders), Handheld and GUI.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Time
	{
		internal static float frameTime = 1f / 30f;
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float timeScale { get; set; } = 1f;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum KeyCode { None, Escape }

	public struct Touch
	{
		public TouchPhase phase;
		public Vector2 position;
	}

	public static class Input
	{
		internal static Vector3 pointer;
		internal static bool held, wasHeld, down, up;
		internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
		internal static float pinchDelta;
		internal static bool pinching, pinchEnded;
		internal static Vector3 lastPointer;

		public static Vector3 mousePosition { get { return pointer; } }
		/// <summary>
		/// Always 0 in this stub, unlike a Unity device, which counts real touches, so only the
		/// mouse path of Global.IsTouchNow ever reacts.
		/// </summary>
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
		public static bool GetMouseButton(int button) { return button == 0 && held; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

		internal static void BeginFrame()
		{
			down = held && !wasHeld;
			up = !held && wasHeld;
			wasHeld = held;
		}

		internal static void EndFrame()
		{
			keys.Clear();
			keysDown.Clear();
			lastPointer = pointer;
			if (pinchEnded) pinchEnded = false;
			else if (pinching) { pinching = false; pinchEnded = true; }
			pinchDelta = 0;
		}

		internal static void Reset()
		{
			held = wasHeld = down = up = pinching = pinchEnded = false;
			keys.Clear();
			keysDown.Clear();
			pinchDelta = 0;
		}
	}

	public static class Debug
	{
		internal static Action<string> sink = Console.WriteLine;
		/// <summary>
		/// Always true in this stub; in Unity it depends on the build.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }
		public static void Log(object message) { Emit(message == null ? "Null" : message.ToString()); }
		public static void LogWarning(object message) { Emit("Warning: " + message); }
		public static void LogError(object message) { Emit("Error: " + message); }
		internal static void Emit(string line) { sink(line); }
	}

	public enum RuntimePlatform { Android }
	public enum SystemLanguage { English, Japanese }
	public enum ScreenOrientation { Portrait, LandscapeLeft }

	public static class Application
	{
		internal static string dataPath;
		internal static SystemLanguage? language;

		public static string loadedLevelName { get { return Runtime.loadedScene; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		/// <summary>
		/// This stub only records the scene name for the host to load later.
		/// </summary>
		public static void LoadLevel(string name) { Runtime.pendingScene = name; }

		public static void Quit()
		{
			Debug.Emit("Application.Quit");
			Runtime.quitRequested = true;
		}

		// The language comes from the LANG setting: a value starting with "ja" means Japanese.
		public static SystemLanguage systemLanguage
		{
			get
			{
				if (language.HasValue) return language.Value;
				string lang = Environment.GetEnvironmentVariable("LANG") ?? "";
				return lang.StartsWith("ja") ? SystemLanguage.Japanese : SystemLanguage.English;
			}
		}

		// The folder given by the GAME_DATA setting, else player-data in the working folder.
		public static string persistentDataPath
		{
			get
			{
				string path = dataPath ?? Environment.GetEnvironmentVariable("GAME_DATA");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.CurrentDirectory, "player-data");
				Directory.CreateDirectory(path);
				return Path.GetFullPath(path);
			}
		}

		// Writes a blank PNG under persistentDataPath once the frame has ended.
		public static void CaptureScreenshot(string filename)
		{
			string path = Path.Combine(persistentDataPath, filename);
			Runtime.endOfFrame.Add(() => {
				File.WriteAllBytes(path, Convert.FromBase64String(
					"iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg=="));
				Debug.Emit("CaptureScreenshot " + path);
			});
		}

		/// <summary>
		/// This stub only logs the URL, while Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Emit("Application.OpenURL " + url); }
	}

	public static class Screen
	{
		static ScreenOrientation current = ScreenOrientation.Portrait;
		/// <summary>
		/// The screen size is fixed here, while Unity reports the device's screen, so
		/// Global.RelativeRect always works on 720x1280.
		/// </summary>
		public static int width { get { return 720; } }
		public static int height { get { return 1280; } }
		public static ScreenOrientation orientation
		{
			get { return current; }
			set { current = value; Debug.Emit("Screen.orientation " + value); }
		}
	}

	// Kept as JSON in persistentDataPath, written on every change.
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string loadedFrom;

		static Dictionary<string, string> Values
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				if (values == null || loadedFrom != file)
				{
					values = File.Exists(file)
						? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
						: new Dictionary<string, string>();
					loadedFrom = file;
				}
				return values;
			}
		}

		static void Set(string key, string value)
		{
			Values[key] = value;
			File.WriteAllText(loadedFrom, JsonSerializer.Serialize(values));
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
		public static void SetString(string key, string value) { Set(key, value); }
		public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue; }
		public static void SetInt(string key, int value) { Set(key, value.ToString()); }
		internal static void Forget() { values = null; }
	}

	public static class Resources
	{
		internal static string root = "Resources";
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

		// A prefab file Resources/PATH.txt gives a GameObject; any other path a blank Material.
		public static Object Load(string path)
		{
			GameObject prefab = LoadPrefab(path);
			if (prefab != null) return prefab;
			// A path with no prefab file gives a blank Material in this stub, where Unity's
			// Resources.Load returns null.
			return new Material(path);
		}

		public static T Load<T>(string path) where T : Object
		{
			if (typeof(T) == typeof(GameObject)) return LoadPrefab(path) as T;
			// Any non-GameObject type gives a new blank placeholder instead of Unity's null for a
			// missing asset.
			return Placeholder(typeof(T), path) as T;
		}

		internal static Object Placeholder(Type type, string name)
		{
			var o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return o;
		}

		static GameObject LoadPrefab(string path)
		{
			if (prefabs.TryGetValue(path, out GameObject cached)) return cached;
			string file = Path.Combine(root, path + ".txt");
			if (!File.Exists(file)) return null;
			GameObject prefab = SceneFile.LoadPrefab(file);
			prefabs[path] = prefab;
			return prefab;
		}

		internal static void Clear() { prefabs.Clear(); }
	}

	public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }

	// The device's movie player: logs what it is asked to play.
	public static class Handheld
	{
		public static void PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
		{
			Debug.Emit("Handheld.PlayFullScreenMovie " + path + " " + controlMode);
		}
	}

	// No renderer here: a box is only logged.
	public static class GUI
	{
		public static void Box(Rect position, string text) { Debug.Emit("GUI.Box " + text); }
	}
}
