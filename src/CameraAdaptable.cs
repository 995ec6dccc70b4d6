using UnityEngine;

/// <summary>
/// The main camera's transform and its visible world size (orthographic).
/// </summary>
public class CameraAdaptable : MonoBehaviour {
	static public Transform cam_t { get { return Camera.main.transform; } }

	// visible world width and height
	static public Vector2 cam_size {
		get {
			Camera cam = Camera.main;
			return new Vector2(2f * cam.orthographicSize * cam.aspect, 2f * cam.orthographicSize);
		}
	}
}
