using UnityEngine;

/// <summary>
/// The menu root of the main scene: its direct children are the menus ("Menu.X"). The static calls
/// work on the instance set in Awake and do nothing without one.
/// </summary>
public class MainMenu : MonoBehaviour {

	static public bool showEndGameScreen = false;
	static public bool blockInput = false;
	static public int last_selected_level = 0;

	public AudioClip mainMenuMusic;

	static private MainMenu _instance;

	void Awake(){
		_instance = this;
	}

	// A menu that the scene lacks is logged and skipped.
	static Transform FindMenu(string menu){
		if (!_instance) return null;
		Transform t = _instance.transform.FindChild(menu);
		if (!t) Debug.Log("MainMenu: no menu " + menu);
		return t;
	}

	/// <summary>
	/// Opens a menu; exclusive first closes the open ones.
	/// </summary>
	static public void GoToMenu(string menu, bool exclusive){
		if (exclusive) LeaveMenus(false);
		Transform t = FindMenu(menu);
		if (t) t.gameObject.SetActive(true);
	}

	/// <summary>
	/// A MenuPanel hides through its hide animation; any other menu is deactivated.
	/// </summary>
	static public void HideMenu(string menu){
		Transform t = FindMenu(menu);
		if (!t || !t.gameObject.activeSelf) return;
		MenuPanel panel = t.GetComponent<MenuPanel>();
		if (panel) panel.HidePanel();
		else t.gameObject.SetActive(false);
	}

	/// <summary>
	/// Closes every open menu at once (callers pass false).
	/// </summary>
	static public void LeaveMenus(bool animated){
		if (!_instance) return;
		foreach (Transform t in _instance.transform){
			t.gameObject.SetActive(false);
		}
	}

	static public bool IsMenuOpen(){
		if (!_instance) return false;
		foreach (Transform t in _instance.transform){
			if (t.gameObject.activeSelf) return true;
		}
		return false;
	}

	static public bool IsMenuOpen(string menu){
		Transform t = _instance ? _instance.transform.FindChild(menu) : null;
		return t && t.gameObject.activeSelf;
	}

	static public bool IsLoadingOpen(){
		return GameManager.current_loading_screen;
	}

	static public AudioClip GetMainMenuMusic(){
		return _instance ? _instance.mainMenuMusic : null;
	}

	/// <summary>
	/// The coin icon of the coin counter, where the buy FX spawns.
	/// </summary>
	static public Transform GetMenuCoinIcon(){
		Transform t = FindMenu("Menu.CoinCounter");
		return t ? t.FindChild("coin_icon") : null;
	}
}
