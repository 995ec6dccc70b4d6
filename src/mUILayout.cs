using UnityEngine;

public enum RefType { global, self }
public enum RefAnchorHorizontal { left, center, right }
public enum RefAnchorVertical { top, center, bottom }

/// <summary>
/// Places its transform against a reference frame: the frame of parentUI_x/parentUI_y, else of the
/// parent transform's mUILayout, else the camera view. Rule per axis: the chosen corner of the
/// reference frame meets the same corner of its own frame (bInside_y false: the opposite edge, so
/// it sits outside, e.g. below the bottom), then the offset moves it (global: world units; self:
/// its own units, times its world scale; positive is right/up). Applied in Update while dirty.
/// </summary>
public class mUILayout : MonoBehaviour {

	public GameObject parentUI_x;
	public GameObject parentUI_y;
	public RefAnchorHorizontal ref_corner_x = RefAnchorHorizontal.center;
	public RefAnchorVertical ref_corner_y = RefAnchorVertical.center;
	public RefType offsetType_x;
	public RefType offsetType_y;
	public float offsetValue_x;
	public float offsetValue_y;
	public bool bInside_y = true;

	private bool dirty;

	void OnEnable(){
		dirty = true;
	}

	void Update(){
		if (dirty) Layout();
	}

	public void SetParentX(mUILayout layout){
		parentUI_x = layout.gameObject;
	}

	public void SetParentY(mUILayout layout){
		parentUI_y = layout.gameObject;
	}

	/// <summary>
	/// Marks it to be placed again; with children, the layouts under it too.
	/// </summary>
	public void SetDirty(bool children = true){
		dirty = true;
		if (children){
			foreach (mUILayout l in GetComponentsInChildren<mUILayout>()) l.dirty = true;
		}
	}

	/// <summary>
	/// Its world frame: its Box2D box, or a zero-size rect at its position.
	/// </summary>
	public Rect GetUIFrame(){
		Box2D box = GetComponent<Box2D>();
		if (box) return box.WorldRect();
		Vector3 p = transform.position;
		return new Rect(p.x, p.y, 0f, 0f);
	}

	// A reference that is itself dirty is placed first.
	Rect RefFrame(GameObject ref_obj){
		mUILayout l = null;
		if (ref_obj) l = ref_obj.GetComponent<mUILayout>();
		else if (transform.parent) l = transform.parent.GetComponent<mUILayout>();
		if (l){
			if (l.dirty) l.Layout();
			return l.GetUIFrame();
		}
		Vector3 c = CameraAdaptable.cam_t.position;
		Vector2 s = CameraAdaptable.cam_size;
		return new Rect(c.x - s.x*0.5f, c.y - s.y*0.5f, s.x, s.y);
	}

	void Layout(){
		dirty = false;
		Rect own = GetUIFrame();
		Rect rx = RefFrame(parentUI_x);
		Rect ry = RefFrame(parentUI_y);
		float kx = ref_corner_x == RefAnchorHorizontal.left ? 0f : ref_corner_x == RefAnchorHorizontal.center ? 0.5f : 1f;
		float ky = ref_corner_y == RefAnchorVertical.bottom ? 0f : ref_corner_y == RefAnchorVertical.center ? 0.5f : 1f;
		float own_ky = bInside_y ? ky : 1f - ky;
		Vector3 scale = transform.lossyScale;
		float x = rx.x + kx*rx.width - kx*own.width + offsetValue_x*(offsetType_x == RefType.self ? scale.x : 1f);
		float y = ry.y + ky*ry.height - own_ky*own.height + offsetValue_y*(offsetType_y == RefType.self ? scale.y : 1f);
		Vector3 p = transform.position;
		transform.position = new Vector3(p.x + x - own.x, p.y + y - own.y, p.z);
	}
}
