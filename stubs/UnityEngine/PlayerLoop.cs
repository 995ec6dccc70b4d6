// Stand-in for the Unity engine's player loop. The host (example, tests) calls RunFrame to run one frame:
// Start and Update of live behaviours, then coroutines, then deferred Destroy. Messages are found by name
// on the most derived class, any visibility. Stand-in-only API: RunFrame, SendToAll, LoadScene, Reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		/// <summary>
		/// Each frame advances time by this fixed step, however much real time passed, whereas
		/// Unity measures each frame's own duration.
		/// </summary>
		public const float frameStep = 1f / 30f;
		public static int frameCount { get; private set; }

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> to_destroy = new List<Object>();
		static readonly Dictionary<string, MethodInfo[]> methods = new Dictionary<string, MethodInfo[]>();

		internal static GameObject[] LiveObjects() { return objects.ToArray(); }

		internal static void MakeLive(GameObject go)
		{
			go.live = true;
			objects.Add(go);
		}

		public static void RunFrame()
		{
			frameCount++;
			Time.Advance(frameStep);
			List<Behaviour> behaviours = new List<Behaviour>();
			foreach (GameObject go in objects.ToArray())
				if (go && go.activeInHierarchy)
					foreach (Component c in go.components)
						if (c is Behaviour) behaviours.Add((Behaviour)c);
			foreach (Behaviour b in behaviours)
				if (b && b.on_enabled && !b.started) { b.started = true; Send(b, "Start", null); }
			foreach (Behaviour b in behaviours)
				if (b && b.on_enabled && b.started) Send(b, "Update", null);
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (!co.owner || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
				if (co.frame < frameCount && Ready(co.wait)) Step(co);
			}
			coroutines.RemoveAll(c => c.done);
			foreach (Object o in to_destroy.ToArray()) DestroyNow(o);
			to_destroy.Clear();
			Input.EndFrame();
		}

		// OnApplicationPause, OnApplicationQuit: the host sends them.
		public static void SendToAll(string message, object value = null)
		{
			foreach (GameObject go in objects.ToArray())
				foreach (Component c in go.components.ToArray())
					if (c is Behaviour && c) Send((Behaviour)c, message, value);
		}

		// Loads a hierarchy (or an array of them) in the asset format into the scene.
		public static GameObject[] LoadScene(string json) { return Assets.LoadScene(json); }

		// Ends every live object (OnDisable, OnDestroy) and clears the loop, the input and the loaded assets.
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray())
				if (go && go.transform.parent_t == null) DestroyNow(go);
			objects.Clear();
			coroutines.Clear();
			to_destroy.Clear();
			Assets.cache.Clear();
			Input.Clear();
			Time.timeScale = 1f;
		}

		//-- lifecycle --------------------------------------------------------------
		internal static void Activate(Behaviour b)
		{
			if (!b.awoken) { b.awoken = true; Send(b, "Awake", null); }
			if (b && b.m_Enabled && !b.on_enabled && b.gameObject.activeInHierarchy) { b.on_enabled = true; Send(b, "OnEnable", null); }
		}

		internal static void Deactivate(Behaviour b)
		{
			if (!b.on_enabled) return;
			b.on_enabled = false;
			Send(b, "OnDisable", null);
		}

		// Sends OnEnable/OnDisable through a hierarchy whose activeInHierarchy changed.
		internal static void ActiveChanged(GameObject go, bool was)
		{
			bool now = go.activeInHierarchy;
			if (!go.live || was == now) return;
			Propagate(go, now);
		}

		internal static void Propagate(GameObject go, bool now)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is Behaviour) || !c) continue;
				if (now != go.activeInHierarchy) return;
				if (now) Activate((Behaviour)c); else Deactivate((Behaviour)c);
			}
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.active_self) Propagate(child.gameObject, now);
		}

		internal static void DestroyLater(Object obj)
		{
			if (obj && !to_destroy.Contains(obj)) to_destroy.Add(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (!obj) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToArray()) DestroyNow(c);
				if (go.transform.parent_t != null) go.transform.parent_t.children.Remove(go.transform);
				go.destroyed = true;
				objects.Remove(go);
				return;
			}
			Behaviour b = obj as Behaviour;
			if (b != null)
			{
				if (b.gameObject.live) Deactivate(b);
				if (b.awoken) Send(b, "OnDestroy", null);
			}
			Component comp = obj as Component;
			if (comp != null && !(comp is Transform)) comp.gameObject.components.Remove(comp);
			obj.destroyed = true;
		}

		//-- messages ---------------------------------------------------------------
		// Calls the method of that name on the most derived class that declares one; passes the value to
		// a method taking one parameter, and starts a method returning IEnumerator as a coroutine.
		internal static bool Send(Behaviour target, string name, object value)
		{
			MethodInfo[] found = Methods(target.GetType(), name);
			if (found.Length == 0) return false;
			MethodInfo m = found[0];
			foreach (MethodInfo candidate in found)
			{
				int n = candidate.GetParameters().Length;
				if (n == 1 && value != null && candidate.GetParameters()[0].ParameterType.IsInstanceOfType(value)) { m = candidate; break; }
				if (n == 0) m = candidate;
			}
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new object[] { ps[0].ParameterType.IsInstanceOfType(value) ? value : null };
			try
			{
				object result = m.Invoke(target, args);
				// Any message that returns IEnumerator is run as a coroutine here, whereas Unity
				// allows that for Start but reports an error for Awake or Update.
				if (result is IEnumerator && target is MonoBehaviour) StartCoroutine((MonoBehaviour)target, (IEnumerator)result);
			}
			catch (TargetInvocationException e)
			{
				Debug.Log("Exception in " + target.GetType().Name + "." + name + ": " + e.InnerException);
			}
			return true;
		}

		static MethodInfo[] Methods(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo[] found;
			if (methods.TryGetValue(key, out found)) return found;
			found = new MethodInfo[0];
			for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
			{
				found = Array.FindAll(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
					m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod);
				if (found.Length > 0) break;
			}
			methods[key] = found;
			return found;
		}

		//-- coroutines ---------------------------------------------------------------
		// Runs at once until its first yield, as the engine does.
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine();
			co.owner = owner;
			co.routine = routine;
			coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			co.frame = frameCount;
			try
			{
				if (!co.routine.MoveNext()) { co.done = true; return; }
			}
			catch (Exception e)
			{
				co.done = true;
				Debug.Log("Exception in coroutine of " + co.owner.GetType().Name + ": " + e);
				return;
			}
			object y = co.routine.Current;
			if (y is IEnumerator) y = StartCoroutine(co.owner, (IEnumerator)y);
			co.wait = y;
		}

		static bool Ready(object wait)
		{
			if (wait is Coroutine) return ((Coroutine)wait).done;
			if (wait is AsyncOperation) return ((AsyncOperation)wait).isDone;
			if (wait is WWW) return ((WWW)wait).isDone;
			return true;
		}
	}
}
