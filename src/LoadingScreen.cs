using UnityEngine;

/// <summary>
/// The loading screen (prefab "UI/loading_screen"): loading may start once it is shown;
/// Disappear removes it.
/// </summary>
public class LoadingScreen : MonoBehaviour {
	private bool shown = false;

	void Update() {
		shown = true;
	}

	public bool CanLoad() {
		return shown;
	}

	public void Disappear() {
		Destroy(gameObject);
	}
}
