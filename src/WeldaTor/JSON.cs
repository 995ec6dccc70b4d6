/*
 * Wraps a System.Text.Json node and maps it to and from objects by reflection over public instance
 * fields. LoadFromJSON and ToArray pass each value to Read, which picks a conversion by target
 * type and recurses into arrays, lists, dictionaries and nested classes. DumpToJSON goes back the
 * other way through Write.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;

namespace WeldaTor {

/// <summary>
/// A JSON value (System.Text.Json nodes) with reflection over public fields to load and dump objects.
/// </summary>
public class JSON {
	private JsonNode node;

	public JSON() { node = new JsonObject(); }
	private JSON(JsonNode n) { node = n; }

	public string serialized {
		get { return node.ToJsonString(); }
		set { node = JsonNode.Parse(value); }
	}

	/// <summary>
	/// Wraps the same child node, not a copy; a missing key gives a wrapper over null.
	/// </summary>
	public JSON ToJSON(string key) { return new JSON(node[key]); }

	// string value, or the text of a number / bool
	public string ToString(string key) { return Text(node[key]); }

	public bool ContainsKey(string key) { return node is JsonObject && ((JsonObject)node).ContainsKey(key); }

	public T[] ToArray<T>(string key) {
		JsonArray arr = (JsonArray)node[key];
		T[] ret = new T[arr.Count];
		for (int i = 0; i < arr.Count; i++) ret[i] = (T)Read(typeof(T), arr[i]);
		return ret;
	}

	static public JSON ReadFromFile(string path) {
		JSON json = new JSON();
		json.serialized = File.ReadAllText(path);
		return json;
	}

	// fills the public fields found in json; a key of another shape is skipped
	static public void LoadFromJSON(object target, JSON json) {
		JsonObject obj = (JsonObject)json.node;
		foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
			JsonNode value;
			// A field with no key or a JSON null keeps its current value, and one whose conversion
			// throws is left as it was.
			if (!obj.TryGetPropertyValue(f.Name, out value) || value == null) continue;
			try { f.SetValue(target, Read(f.FieldType, value)); }
			catch (Exception) { }
		}
	}

	// public fields only, never properties
	static public JSON DumpToJSON(object source) { return new JSON(Write(source)); }

	static string Text(JsonNode n) {
		JsonValue v = (JsonValue)n;
		string s;
		// A string value gives its text without quotes; 12 gives "12" and true gives "true".
		return v.TryGetValue(out s) ? s : v.ToJsonString();
	}

	static object Read(Type t, JsonNode n) {
		if (t == typeof(JSON)) return new JSON(n);
		if (t == typeof(string)) return Text(n);
		if (t.IsEnum) return Enum.Parse(t, Text(n));
		if (t == typeof(DateTime)) return DateTime.Parse(Text(n), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		// Scalars go through their text with the invariant culture, so the JSON string "3.5" and
		// the number 3.5 both fill a float field with 3.5f.
		if (t.IsPrimitive) return Convert.ChangeType(Text(n), t, CultureInfo.InvariantCulture);
		if (t.IsArray) {
			JsonArray arr = (JsonArray)n;
			Array a = Array.CreateInstance(t.GetElementType(), arr.Count);
			for (int i = 0; i < arr.Count; i++) a.SetValue(Read(t.GetElementType(), arr[i]), i);
			return a;
		}
		if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
			IList list = (IList)Activator.CreateInstance(t);
			foreach (JsonNode item in (JsonArray)n) list.Add(Read(t.GetGenericArguments()[0], item));
			return list;
		}
		if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)) {
			IDictionary dict = (IDictionary)Activator.CreateInstance(t);
			foreach (KeyValuePair<string, JsonNode> kv in (JsonObject)n) dict[kv.Key] = Read(t.GetGenericArguments()[1], kv.Value);
			return dict;
		}
		// Any other type needs a parameterless constructor and is filled field by field.
		object o = Activator.CreateInstance(t);
		LoadFromJSON(o, new JSON(n));
		return o;
	}

	static JsonNode Write(object o) {
		if (o == null) return null;
		if (o is string) return JsonValue.Create((string)o);
		// This is handled before the primitive case because Convert.ToString gives "True", which
		// JsonNode.Parse rejects.
		if (o is bool) return JsonValue.Create((bool)o);
		if (o is Enum) return JsonValue.Create(o.ToString());
		// The "o" round-trip format is what Read parses back with RoundtripKind.
		if (o is DateTime) return JsonValue.Create(((DateTime)o).ToString("o", CultureInfo.InvariantCulture));
		if (o.GetType().IsPrimitive) return JsonNode.Parse(Convert.ToString(o, CultureInfo.InvariantCulture));
		// This is checked before IList. Arrays and lists both come out as JSON arrays, and
		// dictionary keys as their ToString text.
		if (o is IDictionary) {
			JsonObject d = new JsonObject();
			foreach (DictionaryEntry e in (IDictionary)o) d[e.Key.ToString()] = Write(e.Value);
			return d;
		}
		if (o is IList) {
			JsonArray arr = new JsonArray();
			foreach (object item in (IList)o) arr.Add(Write(item));
			return arr;
		}
		JsonObject obj = new JsonObject();
		foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) obj[f.Name] = Write(f.GetValue(o));
		return obj;
	}
}

}
