// Stand-in for Unity's scene and prefab assets: reads the plain text files under scenes/ and
// Resources/. One line per GameObject: its path, then words: tag=, layer=, active=false, pos=,
// rot=, scale=, if=[!]Type.field (the line and its children only when that static bool is so),
// component type names, Type.member=value settings and Type.event=Script.Method(arg) bindings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	internal static class SceneFile
	{
		internal static string dir = "scenes";
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		internal static void Load(string scene)
		{
			string file = Path.Combine(dir, scene + ".txt");
			if (!File.Exists(file))
			{
				Debug.LogError("Scene '" + scene + "' couldn't be loaded: no " + file);
				return;
			}
			Runtime.loading = true;
			List<GameObject> created;
			try { created = Read(file); }
			finally { Runtime.loading = false; }
			int viewId = 0;
			foreach (GameObject go in created)
				foreach (PhotonView view in go.GetComponents<PhotonView>())
					view.viewID = ++viewId;
			foreach (GameObject go in created) Runtime.Awaken(go);
		}

		internal static GameObject LoadPrefab(string file)
		{
			Runtime.buildingTemplate = true;
			try { return Read(file).FirstOrDefault(); }
			finally { Runtime.buildingTemplate = false; }
		}

		static List<GameObject> Read(string file)
		{
			var byPath = new Dictionary<string, GameObject>();
			var skipped = new HashSet<string>();
			var created = new List<GameObject>();
			var settings = new List<(GameObject, string)>();
			foreach (string raw in File.ReadAllLines(file))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				List<string> words = Words(line);
				string path = words[0];
				int cut = path.LastIndexOf('/');
				string parentPath = cut < 0 ? null : path.Substring(0, cut);
				if (parentPath != null && !byPath.ContainsKey(parentPath) && skipped.Contains(parentPath) || !Condition(words))
				{
					skipped.Add(path);
					continue;
				}
				var go = new GameObject(path.Substring(cut + 1));
				if (parentPath != null) go.transform.SetParent(byPath[parentPath].transform, false);
				byPath[path] = go;
				created.Add(go);
				foreach (string word in words.Skip(1))
				{
					int eq = word.IndexOf('=');
					string key = eq < 0 ? word : word.Substring(0, eq), value = eq < 0 ? null : word.Substring(eq + 1);
					switch (key)
					{
						case "tag": go.tag = value; break;
						case "layer": go.layer = int.Parse(value); break;
						case "active": go.active = bool.Parse(value); break;
						case "pos": go.transform.localPosition = Vec3(value); break;
						case "rot": go.transform.localRotation = Quaternion.Euler(Vec3(value)); break;
						case "scale": go.transform.localScale = Vec3(value); break;
						case "if": break;
						default:
							if (value == null) Component(go, key);
							else settings.Add((go, word));
							break;
					}
				}
			}
			foreach ((GameObject go, string word) in settings) Apply(go, word, byPath);
			return created;
		}

		static bool Condition(List<string> words)
		{
			string cond = words.FirstOrDefault(w => w.StartsWith("if="));
			if (cond == null) return true;
			string name = cond.Substring(3);
			bool negate = name.StartsWith("!");
			string[] parts = name.TrimStart('!').Split('.');
			object v = FindType(parts[0]).GetField(parts[1], BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
			return (bool)v != negate;
		}

		static List<string> Words(string line)
		{
			return Regex.Matches(line, "(?:[^\\s\"]+|\"[^\"]*\")+").Select(m => m.Value.Replace("\"", "")).ToList();
		}

		static Component Component(GameObject go, string typeName)
		{
			Type t = FindType(typeName);
			// A type already on the object is returned instead of added again, so an object here
			// gets at most one component of each type, whereas a Unity scene object can hold
			// several of one type.
			return go.GetComponent(t) ?? go.AddComponent(t);
		}

		static void Apply(GameObject go, string word, Dictionary<string, GameObject> byPath)
		{
			int eq = word.IndexOf('=');
			string[] target = word.Substring(0, eq).Split('.');
			string value = word.Substring(eq + 1);
			Component c = Component(go, target[0]);
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			FieldInfo field = null;
			PropertyInfo prop = null;
			for (Type t = c.GetType(); t != null && field == null && prop == null; t = t.BaseType)
			{
				field = t.GetField(target[1], flags | BindingFlags.DeclaredOnly);
				prop = t.GetProperty(target[1], flags | BindingFlags.DeclaredOnly);
			}
			Type type = field?.FieldType ?? prop?.PropertyType ?? throw new InvalidDataException("No member " + word);
			if (type == typeof(UIEvent))
			{
				((UIEvent)(field?.GetValue(c) ?? prop.GetValue(c))).bindings.Add(ParseBinding(go, value));
				return;
			}
			object converted = Convert(type, value, byPath);
			if (field != null) field.SetValue(c, converted);
			else prop.SetValue(c, converted);
		}

		static Binding ParseBinding(GameObject owner, string value)
		{
			Match m = Regex.Match(value, @"^(\w+)\.(\w+)(?:\((.*)\))?$");
			var b = new Binding { owner = owner, typeName = m.Groups[1].Value, method = m.Groups[2].Value };
			if (m.Groups[3].Success)
			{
				b.hasArgument = true;
				b.argument = Literal(m.Groups[3].Value);
			}
			return b;
		}

		static object Literal(string s)
		{
			if (int.TryParse(s, out int i)) return i;
			if (bool.TryParse(s, out bool b)) return b;
			if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) return f;
			return s;
		}

		static object Convert(Type type, string value, Dictionary<string, GameObject> byPath)
		{
			if (type == typeof(string)) return value;
			if (type == typeof(bool)) return bool.Parse(value);
			if (type == typeof(int)) return int.Parse(value);
			if (type == typeof(float)) return float.Parse(value, CultureInfo.InvariantCulture);
			if (type == typeof(Vector3)) return Vec3(value);
			if (type == typeof(Vector2)) { Vector3 v = Vec3(value + ",0"); return new Vector2(v.x, v.y); }
			if (type == typeof(GameObject)) return byPath[value];
			if (type == typeof(Transform)) return byPath[value].transform;
			if (typeof(Component).IsAssignableFrom(type)) return byPath[value].GetComponent(type);
			return Resources.Placeholder(type, value);
		}

		static Vector3 Vec3(string s)
		{
			float[] v = s.Split(',').Select(p => float.Parse(p, CultureInfo.InvariantCulture)).ToArray();
			return new Vector3(v[0], v[1], v[2]);
		}

		internal static Type FindType(string name)
		{
			if (types.TryGetValue(name, out Type found)) return found;
			found = AppDomain.CurrentDomain.GetAssemblies()
				.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
				.Where(t => t.Name == name)
				.OrderBy(t => typeof(Component).IsAssignableFrom(t) ? 0 : 1)
				.FirstOrDefault() ?? throw new InvalidDataException("Unknown type " + name);
			types[name] = found;
			return found;
		}
	}
}
