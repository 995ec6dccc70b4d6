// Stand-in for the Unity engine's asset side: Resources, the serializer that fills fields from the JSON
// asset format, and Instantiate's deep copy. Asset format:
// {"name", "active", "tag", "position", "scale", "components": [{"type": "ClassName", field: value}], "children": [...]}
// Public and [SerializeField] fields are filled; Sprite/AudioClip/Texture2D given by name become blank
// placeholders; a List or array field is never null, as with the engine's serializer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		// A GameObject asset from Assets/Resources/<path>.prefab or a TextAsset from <path>.txt; null when none.
		public static Object Load(string path) { return Assets.Load(path); }

		/// <summary>
		/// Returns an operation that is already done and unloads nothing, so the load cache keeps
		/// every asset; Unity frees assets that are no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public class AsyncOperation
	{
		public bool isDone = true;
	}

	internal static class Assets
	{
		internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		internal static Object Load(string path)
		{
			Object found;
			if (cache.TryGetValue(path, out found)) return found;
			string file = Path.Combine(Application.dataPath, "Resources", path);
			if (File.Exists(file + ".prefab"))
			{
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file + ".prefab")))
					found = Build(doc.RootElement, null);
			}
			else if (File.Exists(file + ".txt"))
			{
				TextAsset text = new TextAsset();
				text.name = Path.GetFileName(path);
				text.text = File.ReadAllText(file + ".txt");
				found = text;
			}
			if (found != null) cache[path] = found;
			return found;
		}

		internal static GameObject[] LoadScene(string json)
		{
			List<GameObject> roots = new List<GameObject>();
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				if (doc.RootElement.ValueKind == JsonValueKind.Array)
					foreach (JsonElement e in doc.RootElement.EnumerateArray()) roots.Add(Build(e, null));
				else roots.Add(Build(doc.RootElement, null));
			}
			foreach (GameObject root in roots) MakeLive(root);
			foreach (GameObject root in roots) if (root.activeInHierarchy) PlayerLoop.Propagate(root, true);
			return roots.ToArray();
		}

		internal static Object Clone(Object original)
		{
			GameObject src = original is Component ? ((Component)original).gameObject : (GameObject)original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			// The copy keeps the original's name, while Unity adds "(Clone)" to the name of the
			// copied root.
			GameObject copy = CopyTree(src, null, map);
			copy.transform.localPosition = src.transform.position;
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map, 0);
			MakeLive(copy);
			if (copy.activeInHierarchy) PlayerLoop.Propagate(copy, true);
			return map[original];
		}

		static void MakeLive(GameObject go)
		{
			PlayerLoop.MakeLive(go);
			foreach (Transform child in go.transform.children) MakeLive(child.gameObject);
		}

		static void SetParent(GameObject go, Transform parent)
		{
			if (parent == null) return;
			go.transform.parent_t = parent;
			parent.children.Add(go.transform);
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name, false);
			map[src] = go;
			map[src.transform] = go.transform;
			go.active_self = src.active_self;
			go.tag = src.tag;
			go.hideFlags = src.hideFlags;
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localScale = src.transform.localScale;
			SetParent(go, parent);
			foreach (Component c in src.components)
			{
				if (c is Transform) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(copy);
				map[c] = copy;
			}
			foreach (Transform child in src.transform.children) CopyTree(child.gameObject, go.transform, map);
			return go;
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in SerializedFields(src.GetType()))
				f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, depth));
		}

		// Deep copy; references to objects inside the copied hierarchy point at their copies.
		static object CopyValue(object v, Type t, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object)
			{
				Object mapped;
				return map.TryGetValue((Object)v, out mapped) ? mapped : v;
			}
			if (t.IsArray)
			{
				Array from = (Array)v;
				Array to = Array.CreateInstance(t.GetElementType(), from.Length);
				for (int i = 0; i < from.Length; i++) to.SetValue(CopyValue(from.GetValue(i), t.GetElementType(), map, depth), i);
				return to;
			}
			if (IsList(t))
			{
				IList to = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)v) to.Add(CopyValue(item, t.GetGenericArguments()[0], map, depth));
				return to;
			}
			if (IsUserSerializable(t) && !t.IsValueType && depth < 7)
			{
				object to = Activator.CreateInstance(t, true);
				CopyFields(v, to, map, depth + 1);
				return to;
			}
			return v;
		}

		static GameObject Build(JsonElement e, Transform parent)
		{
			JsonElement v;
			GameObject go = new GameObject(e.TryGetProperty("name", out v) ? v.GetString() : "GameObject", false);
			if (e.TryGetProperty("active", out v)) go.active_self = v.GetBoolean();
			if (e.TryGetProperty("tag", out v)) go.tag = v.GetString();
			if (e.TryGetProperty("position", out v)) go.transform.localPosition = (Vector3)Read(v, typeof(Vector3), 0);
			if (e.TryGetProperty("scale", out v)) go.transform.localScale = (Vector3)Read(v, typeof(Vector3), 0);
			SetParent(go, parent);
			if (e.TryGetProperty("components", out v))
				foreach (JsonElement c in v.EnumerateArray())
				{
					Type type = FindType(c.GetProperty("type").GetString());
					if (type == null) { Debug.LogWarning("unknown component " + c.GetProperty("type").GetString()); continue; }
					Component comp = (Component)Activator.CreateInstance(type, true);
					go.Attach(comp);
					Fill(comp, c, 0);
					JsonElement en;
					if (comp is Behaviour && c.TryGetProperty("enabled", out en)) ((Behaviour)comp).m_Enabled = en.GetBoolean();
				}
			if (e.TryGetProperty("children", out v))
				foreach (JsonElement child in v.EnumerateArray()) Build(child, go.transform);
			return go;
		}

		internal static void FillDefaults(object target, int depth) { Fill(target, default(JsonElement), depth); }

		static void Fill(object target, JsonElement json, int depth)
		{
			foreach (FieldInfo f in SerializedFields(target.GetType()))
			{
				JsonElement v;
				if (json.ValueKind == JsonValueKind.Object && json.TryGetProperty(f.Name, out v)) f.SetValue(target, Read(v, f.FieldType, depth));
				else if (f.GetValue(target) == null) f.SetValue(target, Empty(f.FieldType, depth));
			}
		}

		static object Empty(Type t, int depth)
		{
			if (t == typeof(string)) return string.Empty;
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (IsList(t)) return Activator.CreateInstance(t);
			if (IsUserSerializable(t) && depth < 7)
			{
				object o = Activator.CreateInstance(t, true);
				FillDefaults(o, depth + 1);
				return o;
			}
			return null;
		}

		static object Read(JsonElement v, Type t, int depth)
		{
			if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : Empty(t, depth);
			if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (t == typeof(bool)) return v.GetBoolean();
			if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt32());
			if (t == typeof(int)) return v.GetInt32();
			if (t == typeof(long)) return v.GetInt64();
			if (t == typeof(float)) return (float)v.GetDouble();
			if (t == typeof(double)) return v.GetDouble();
			if (t == typeof(Vector2)) return new Vector2(F(v, "x"), F(v, "y"));
			if (t == typeof(Vector3)) return new Vector3(F(v, "x"), F(v, "y"), F(v, "z"));
			if (t == typeof(Color)) return new Color(F(v, "r"), F(v, "g"), F(v, "b"), v.TryGetProperty("a", out _) ? F(v, "a") : 1f);
			if (t == typeof(Rect)) return new Rect(F(v, "x"), F(v, "y"), F(v, "width"), F(v, "height"));
			if (typeof(Object).IsAssignableFrom(t))
			{
				// Missing art: a blank placeholder of that name.
				if (v.ValueKind != JsonValueKind.String || typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject)) return null;
				Object placeholder = (Object)Activator.CreateInstance(t, true);
				placeholder.name = v.GetString();
				return placeholder;
			}
			if (t.IsArray)
			{
				List<object> items = new List<object>();
				foreach (JsonElement item in v.EnumerateArray()) items.Add(Read(item, t.GetElementType(), depth));
				Array arr = Array.CreateInstance(t.GetElementType(), items.Count);
				for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
				return arr;
			}
			if (IsList(t))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (JsonElement item in v.EnumerateArray()) list.Add(Read(item, t.GetGenericArguments()[0], depth));
				return list;
			}
			object o = Activator.CreateInstance(t, true);
			Fill(o, v, depth + 1);
			return o;
		}

		static float F(JsonElement v, string key)
		{
			JsonElement n;
			return v.TryGetProperty(key, out n) ? (float)n.GetDouble() : 0f;
		}

		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		static bool IsUserSerializable(Type t)
		{
			return !t.IsPrimitive && !t.IsEnum && !t.IsAbstract && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false)
				&& !(t.Namespace ?? "").StartsWith("System") && !typeof(Object).IsAssignableFrom(t);
		}

		static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Color) || t == typeof(Rect)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializable(t.GetElementType());
			if (IsList(t)) return IsSerializable(t.GetGenericArguments()[0]);
			return IsUserSerializable(t);
		}

		// Public fields and [SerializeField] ones, of serializable types, down to the engine's Component.
		static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] found;
			if (fields.TryGetValue(type, out found)) return found;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
						list.Add(f);
			return fields[type] = list.ToArray();
		}

		static Type FindType(string name)
		{
			Type found;
			if (types.TryGetValue(name, out found)) return found;
			// the game's assembly may not be loaded yet: load what the loaded assemblies reference
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
				foreach (AssemblyName r in asm.GetReferencedAssemblies())
					if (!r.Name.StartsWith("System") && !r.Name.StartsWith("Microsoft") && !r.Name.StartsWith("xunit"))
						try { Assembly.Load(r); } catch (Exception) { }
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (asm != typeof(Object).Assembly && !Array.Exists(asm.GetReferencedAssemblies(), a => a.Name == "UnityEngine")) continue;
				foreach (Type t in asm.GetTypes())
					if (t.Name == name && typeof(Component).IsAssignableFrom(t)) found = t;
			}
			if (found != null) types[name] = found;
			return found;
		}
	}
}
