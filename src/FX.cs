using UnityEngine;

/// <summary>
/// Spawns effect prefabs from Resources.
/// </summary>
static public class FX {
	// the prefab at the position of at (origin when null)
	static public void SpawnNewFX(string path, Transform at) {
		GameObject fx = (GameObject)Object.Instantiate(Resources.Load(path));
		fx.transform.position = at ? at.position : Vector3.zero;
	}
}
