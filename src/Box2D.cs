using UnityEngine;

/// <summary>
/// The touch and frame box of a UI element, local to its transform (x, y is the lower-left corner).
/// </summary>
public class Box2D : MonoBehaviour {

	public Rect box_rect;

	// The box in world units: placed at the transform's position and scaled by its world scale.
	internal Rect WorldRect(){
		Vector3 s = transform.lossyScale;
		float sx = s.x, sy = s.y;
		Vector3 p = transform.position;
		float x0 = p.x + box_rect.x*sx, x1 = x0 + box_rect.width*sx;
		float y0 = p.y + box_rect.y*sy, y1 = y0 + box_rect.height*sy;
		return new Rect(Mathf.Min(x0, x1), Mathf.Min(y0, y1), Mathf.Abs(x1 - x0), Mathf.Abs(y1 - y0));
	}
}
