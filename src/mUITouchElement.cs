using UnityEngine;

/// <summary>
/// An element that takes touches inside its Box2D box; registered with InputTouchManager while
/// enabled. A click goes to the elements of the highest depth that it hits.
/// </summary>
public class mUITouchElement : MonoBehaviour {

	public int depth;

	public virtual void OnEnable(){
		InputTouchManager.AddButton(this);
	}

	public virtual void OnDisable(){
		InputTouchManager.RemoveButton(this);
	}

	public int GetDepth(){
		return depth;
	}

	public Transform GetTransform(){
		return transform;
	}

	public virtual string GetName(){
		return name;
	}

	public bool IsInside(Vector2 screen_pos, Vector3 world_pos){
		Box2D box = GetComponent<Box2D>();
		if (!box) return false;
		Rect r = box.WorldRect();
		return world_pos.x >= r.x && world_pos.x <= r.x + r.width && world_pos.y >= r.y && world_pos.y <= r.y + r.height;
	}
}
