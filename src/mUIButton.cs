using UnityEngine;

/// <summary>
/// A button: released over it while active, it sends but_action to its panel (the nearest ancestor
/// with a MenuPanel, else its own object) with but_name as the value.
/// </summary>
public class mUIButton : mUITouchElement {

	public string but_name;
	public string but_text;
	public string but_action;

	private bool is_active = true;

	public override string GetName(){
		return but_name;
	}

	/// <summary>
	/// Shows the texts in the child TextMeshes "but_text" and "but_subtext", where the button has them.
	/// </summary>
	public void ChangeButtonText(string text, string subtext){
		but_text = text;
		SetChildText("but_text", text);
		SetChildText("but_subtext", subtext);
	}

	public void SetActiveButton(bool active){
		is_active = active;
	}

	public bool IsActive(){
		return is_active;
	}

	void SetChildText(string child, string text){
		Transform t = transform.FindChild(child);
		if (t) t.GetComponent<TextMesh>().text = text;
	}

	void Update(){
		if (!is_active || !InputTouchManager.GetButtonUp(but_name)) return;
		Transform panel = transform;
		while (panel && !panel.GetComponent<MenuPanel>()) panel = panel.parent;
		(panel ? panel.gameObject : gameObject).SendMessage(but_action, but_name, SendMessageOptions.DontRequireReceiver);
	}
}
