// Stand-in for the Unity engine: rendering, text, sound, camera, screen, time and animator. Nothing is drawn
// or played: these keep the state that the game sets and reads.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public string sortingLayerName = "Default";
		public int sortingOrder;
		[NonSerialized] Material own_material;

		// A renderer's material is its own instance.
		public Material material { get { return own_material ?? (own_material = new Material()); } }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class Material : Object
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public float GetFloat(string property) { float v; return floats.TryGetValue(property, out v) ? v : 0f; }
		public void SetFloat(string property, float value) { floats[property] = value; }
		public void SetColor(string property, Color value) { colors[property] = value; }
	}

	// Art is missing: textures, sprites and clips are blank placeholders known by name.
	public class Texture2D : Object
	{
		public int width = 64;
		public int height = 64;
	}

	public class Sprite : Object
	{
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			Sprite s = new Sprite();
			s.name = texture.name;
			return s;
		}
	}

	public class AudioClip : Object { }

	public class TextAsset : Object
	{
		public string text;
	}

	public class TextMesh : Component
	{
		public string text = string.Empty;
		public Color color = Color.white;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;

		public void Play() { }
	}

	// Orthographic only.
	public class Camera : Behaviour
	{
		public float orthographicSize = 3.2f;

		public static Camera main
		{
			get
			{
				foreach (GameObject go in PlayerLoop.LiveObjects())
					if (go.CompareTag("MainCamera") && go.activeInHierarchy && go.GetComponent<Camera>() != null) return go.GetComponent<Camera>();
				return null;
			}
		}

		public float aspect { get { return (float)Screen.width / Screen.height; } }

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x / Screen.width - 0.5f) * 2f * orthographicSize * aspect,
				c.y + (p.y / Screen.height - 0.5f) * 2f * orthographicSize, c.z + p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Vector3 c = transform.position;
			return new Vector3(((w.x - c.x) / (2f * orthographicSize * aspect) + 0.5f) * Screen.width,
				((w.y - c.y) / (2f * orthographicSize) + 0.5f) * Screen.height, w.z - c.z);
		}
	}

	public static class Screen
	{
		public static bool showCursor = true;
		public static int width = 960;
		public static int height = 640;
	}

	public static class Time
	{
		public static float timeScale = 1f;
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float realtimeSinceStartup { get { return (float)real_time; } }
		static double real_time;

		internal static void Advance(float step)
		{
			real_time += step;
			deltaTime = step * timeScale;
			time += deltaTime;
		}
	}

	// The clips' events are data: a state lists the messages that its clip sends to the GameObject, each
	// `time` seconds after the state starts (and never in the frame it was played). An optional default
	// state plays when the animator is enabled. Clips run on unscaled time.
	public sealed class Animator : Behaviour
	{
		[Serializable]
		public class State
		{
			public string name;
			public List<ClipEvent> events = new List<ClipEvent>();
		}

		[Serializable]
		public class ClipEvent
		{
			public string function;
			public float time;
			public AudioClip clip;
		}

		public string defaultState;
		public List<State> states = new List<State>();

		[NonSerialized] List<ClipEvent> pending = new List<ClipEvent>();
		[NonSerialized] float clock;
		[NonSerialized] int played_frame;

		public void Play(string state)
		{
			pending.Clear();
			clock = 0f;
			played_frame = PlayerLoop.frameCount;
			foreach (State s in states)
				if (s.name == state) pending.AddRange(s.events);
		}

		public void SetTrigger(string name)
		{
			if (states.Exists(s => s.name == name)) Play(name);
		}

		void OnEnable()
		{
			if (!string.IsNullOrEmpty(defaultState)) Play(defaultState);
		}

		void Update()
		{
			if (played_frame == PlayerLoop.frameCount) return;
			clock += PlayerLoop.frameStep;
			while (pending.Count > 0 && pending[0].time <= clock && enabled)
			{
				ClipEvent e = pending[0];
				pending.RemoveAt(0);
				AnimationEvent data = new AnimationEvent();
				data.objectReferenceParameter = e.clip;
				gameObject.SendMessage(e.function, data, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
