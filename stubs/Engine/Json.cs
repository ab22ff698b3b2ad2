// Replacements for the MiniJSON parser and the JsonNode wrapper the game reads server answers with,
// handed on to System.Text.Json: objects become Dictionary<string, object>, arrays List<object>,
// whole numbers long, other numbers double.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		// Gives null for text that is not JSON.
		public static object Deserialize(string json)
		{
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json)) return Value(doc.RootElement);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object Value(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Value(p.Value));
				case JsonValueKind.Array: return e.EnumerateArray().Select(Value).ToList();
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}
	}
}

// A node of parsed JSON. The string indexer gives null for a missing key.
public class JsonNode : IEnumerable<JsonNode>
{
	readonly object value;

	JsonNode(object value) { this.value = value; }

	public static JsonNode Parse(string json) { return new JsonNode(MiniJSON.Json.Deserialize(json)); }

	public JsonNode this[string key]
	{
		get { return value is Dictionary<string, object> d && d.TryGetValue(key, out object v) ? new JsonNode(v) : null; }
	}

	public JsonNode this[int index]
	{
		get { return value is List<object> l && index >= 0 && index < l.Count ? new JsonNode(l[index]) : null; }
	}

	public T Get<T>() { return (T)value; }

	public IEnumerator<JsonNode> GetEnumerator()
	{
		IEnumerable<object> items = value as List<object> ?? Enumerable.Empty<object>();
		return items.Select(v => new JsonNode(v)).GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

	public static bool operator ==(JsonNode a, JsonNode b) { return Equals(a?.value, b?.value); }
	public static bool operator !=(JsonNode a, JsonNode b) { return !(a == b); }
	public override bool Equals(object o) { return o is JsonNode n && this == n; }
	public override int GetHashCode() { return value == null ? 0 : value.GetHashCode(); }
}
