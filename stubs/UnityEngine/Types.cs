// Stand-in for the Unity engine: attributes, enums and small value types that the game uses.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public abstract class PropertyAttribute : Attribute { }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public enum HideFlags { None = 0, HideInHierarchy = 1 }
	public enum RuntimePlatform { IPhonePlayer, Android, LinuxPlayer }
	public enum SystemLanguage { English, French, German, Italian, Portuguese, Spanish, Unknown }

	// Fields rather than read-only properties, so that the host can make touches.
	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	public sealed class AnimationEvent
	{
		public Object objectReferenceParameter;
	}
}
