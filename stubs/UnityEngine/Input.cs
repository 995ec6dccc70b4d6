// Stand-in for the Unity engine's Input. The host presses buttons, moves axes, the mouse and touches with
// the stand-in-only Set* calls; a press or release is seen as Down/Up during the next frame. Names that were
// never set read 0/false.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly bool[] mouse_held = new bool[3], mouse_down = new bool[3], mouse_up = new bool[3];

		public static bool simulateMouseWithTouches = true;
		public static Vector3 mousePosition { get; private set; }
		public static Touch[] touches { get; private set; } = new Touch[0];
		public static int touchCount { get { return touches.Length; } }

		public static bool anyKeyDown { get { return down.Count > 0 || mouse_down[0] || mouse_down[1] || mouse_down[2]; } }

		/// <summary>
		/// Unity throws for an axis or button not set up in its Input Manager; here nothing is
		/// thrown.
		/// </summary>
		public static float GetAxis(string name) { float v; return axes.TryGetValue(name, out v) ? v : 0f; }
		public static bool GetButton(string name) { return held.Contains(name); }
		public static bool GetButtonDown(string name) { return down.Contains(name); }
		public static bool GetButtonUp(string name) { return up.Contains(name); }
		public static bool GetMouseButton(int button) { return mouse_held[button]; }
		public static bool GetMouseButtonDown(int button) { return mouse_down[button]; }
		public static bool GetMouseButtonUp(int button) { return mouse_up[button]; }

		//-- stand-in only: the host's hands ---------------------------------------
		public static void SetButton(string name, bool pressed)
		{
			if (pressed && held.Add(name)) down.Add(name);
			if (!pressed && held.Remove(name)) up.Add(name);
		}

		public static void SetAxis(string name, float value) { axes[name] = value; }

		public static void SetMouseButton(int button, bool pressed)
		{
			if (pressed && !mouse_held[button]) mouse_down[button] = true;
			if (!pressed && mouse_held[button]) mouse_up[button] = true;
			mouse_held[button] = pressed;
		}

		public static void SetMousePosition(Vector3 position) { mousePosition = position; }

		public static void SetTouches(params Touch[] current) { touches = current; }

		internal static void EndFrame()
		{
			down.Clear();
			up.Clear();
			for (int i = 0; i < 3; i++) mouse_down[i] = mouse_up[i] = false;
		}

		internal static void Clear()
		{
			EndFrame();
			held.Clear();
			axes.Clear();
			for (int i = 0; i < 3; i++) mouse_held[i] = false;
			mousePosition = Vector3.zero;
			touches = new Touch[0];
		}
	}
}
