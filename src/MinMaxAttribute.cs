using UnityEngine;

/// <summary>
/// Inspector range of a Vector2 field (x = min, y = max); only the editor reads it.
/// </summary>
public class MinMaxAttribute : PropertyAttribute {
	public MinMaxAttribute(float min, float max) {
	}
}
