using UnityEngine;

/// <summary>
/// A touch area read as an axis: GetAxis is the drag of its touch over the last frame, in world
/// units (zero when it is not touched).
/// </summary>
public class mUITouchAxis : mUITouchElement {

	public string axis_name;

	private Vector2 drag;
	private Vector2 last_pos;
	private bool held;

	public override void OnEnable(){
		InputTouchManager.AddAxis(this);
	}

	public override void OnDisable(){
		InputTouchManager.RemoveAxis(this);
		held = false;
		drag = Vector2.zero;
	}

	public override string GetName(){
		return axis_name;
	}

	public Vector2 GetAxis(){
		return drag;
	}

	void Update(){
		drag = Vector2.zero;
		Vector2[] clicks = InputTouchManager.GetAllAxisClicks(axis_name);
		if (clicks.Length > 0){
			Vector2 pos = Camera.main.ScreenToWorldPoint(clicks[0]);
			if (held) drag = pos - last_pos;
			last_pos = pos;
		}
		held = clicks.Length > 0;
	}
}
