// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour and Transform.
// Lifecycle messages, coroutines and destruction run through PlayerLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] static int next_id;
		[NonSerialized] readonly int instance_id = ++next_id;
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string object_name = string.Empty;

		public virtual string name { get { return object_name; } set { object_name = value; } }

		public int GetInstanceID() { return instance_id; }

		public static Object Instantiate(Object original) { return Assets.Clone(original); }
		public static void Destroy(Object obj) { PlayerLoop.DestroyLater(obj); }
		public static void DestroyImmediate(Object obj) { PlayerLoop.DestroyNow(obj); }
		/// <summary>
		/// Empty here; in Unity it keeps the object when a new scene is loaded.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in PlayerLoop.LiveObjects())
				if (go.activeInHierarchy)
					foreach (Component c in go.components)
						if (type.IsInstanceOfType(c) && c) found.Add(c);
			Array typed = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) typed.SetValue(found[i], i);
			return (Object[])typed;
		}

		// A destroyed object equals null, as in the engine.
		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool a_null = !a, b_null = !b;
			if (a_null || b_null) return a_null && b_null;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return ReferenceEquals(this, other); }
		public override int GetHashCode() { return instance_id; }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }
	}

	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> components = new List<Component>();
		[NonSerialized] internal bool active_self = true;
		[NonSerialized] internal bool live;
		[NonSerialized] Transform _transform;

		/// <summary>
		/// Any string can be assigned here, while Unity throws for a tag not defined in the
		/// project.
		/// </summary>
		public string tag = "Untagged";
		public HideFlags hideFlags;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool live)
		{
			this.name = name;
			_transform = new Transform();
			Attach(_transform);
			if (live) PlayerLoop.MakeLive(this);
		}

		public Transform transform { get { return _transform; } }
		public bool activeSelf { get { return active_self; } }
		public bool activeInHierarchy
		{
			get { return active_self && (_transform.parent_t == null || _transform.parent_t.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (active_self == value) return;
			bool was = activeInHierarchy;
			active_self = value;
			PlayerLoop.ActiveChanged(this, was);
		}

		public bool CompareTag(string tag_name) { return tag == tag_name; }

		internal void Attach(Component c)
		{
			c.go = this;
			components.Add(c);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		internal Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			Assets.FillDefaults(c, 0);
			Attach(c);
			if (live && activeInHierarchy && c is Behaviour) PlayerLoop.Activate((Behaviour)c);
			return c;
		}

		public T GetComponent<T>() where T : class
		{
			foreach (Component c in components)
				if (c is T && c) return c as T;
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in components)
				if (c.GetType().Name == type && c) return c;
			return null;
		}

		public T[] GetComponentsInChildren<T>() where T : class
		{
			List<T> found = new List<T>();
			if (activeInHierarchy) Collect(this, found);
			return found.ToArray();
		}

		static void Collect<T>(GameObject go, List<T> found) where T : class
		{
			foreach (Component c in go.components)
				if (c is T && c) found.Add(c as T);
			foreach (Transform child in go.transform.children)
				if (child.gameObject.active_self) Collect(child.gameObject, found);
		}

		/// <summary>
		/// Compares the whole name, so "a/b" is not walked as a path the way Unity's
		/// GameObject.Find does.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject go in PlayerLoop.LiveObjects())
				if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour && c) received |= PlayerLoop.Send((MonoBehaviour)c, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.Log("SendMessage " + methodName + " has no receiver!");
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public Renderer renderer { get { return go.GetComponent<Renderer>(); } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }

		public T GetComponent<T>() where T : class { return go.GetComponent<T>(); }
		public Component GetComponent(string type) { return go.GetComponent(type); }
		public T[] GetComponentsInChildren<T>() where T : class { return go.GetComponentsInChildren<T>(); }
		public bool CompareTag(string tag_name) { return go.CompareTag(tag_name); }
		/// <summary>
		/// Only this three-argument form exists here; Unity's Component also has overloads taking
		/// just the method name, or the name with a value or options.
		/// </summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		[SerializeField] internal bool m_Enabled = true;
		[NonSerialized] internal bool awoken, on_enabled, started;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (!go.live || !go.activeInHierarchy || !awoken) return;
				if (value) PlayerLoop.Activate(this);
				else PlayerLoop.Deactivate(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return PlayerLoop.StartCoroutine(this, routine); }

		public static void print(object message) { Debug.Log(message); }
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object wait;
		internal bool done;
		internal int frame;
	}

	public sealed class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform parent_t;
		[NonSerialized] internal readonly List<Transform> children = new List<Transform>();
		[NonSerialized] Vector3 local_position;
		[NonSerialized] Vector3 local_scale = Vector3.one;

		public Vector3 localPosition { get { return local_position; } set { local_position = value; } }
		public Vector3 localScale { get { return local_scale; } set { local_scale = value; } }

		// Rotation is not modelled: a child sits at parent position + parent scale * local position.
		public Vector3 position
		{
			get { return parent_t == null ? local_position : parent_t.position + Mul(parent_t.lossyScale, local_position); }
			set { local_position = parent_t == null ? value : Div(value - parent_t.position, parent_t.lossyScale); }
		}

		public Vector3 lossyScale { get { return parent_t == null ? local_scale : Mul(parent_t.lossyScale, local_scale); } }

		// Setting the parent keeps the world position and scale.
		public Transform parent
		{
			get { return parent_t; }
			set
			{
				Vector3 world = position, scale = lossyScale;
				bool was = go.activeInHierarchy;
				if (parent_t != null) parent_t.children.Remove(this);
				parent_t = value;
				if (value != null) value.children.Add(this);
				position = world;
				local_scale = value == null ? scale : Div(scale, value.lossyScale);
				PlayerLoop.ActiveChanged(go, was);
			}
		}

		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		// "a/b" paths; inactive children are found too.
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.children)
					if (c.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public Transform FindChild(string path) { return Find(path); }

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		static Vector3 Mul(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		static Vector3 Div(Vector3 a, Vector3 b) { return new Vector3(D(a.x, b.x), D(a.y, b.y), D(a.z, b.z)); }
		static float D(float a, float b) { return b == 0 ? 0 : a / b; }
	}
}
