/*
 * Lays sprites along a chain of cubic Bezier segments, one hidden child sprite renderer per
 * sample, rebuilding the children when their count doesn't match what TracePath checks for.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpriteUIPath : MonoBehaviour 
{
	[System.Serializable]
	public class PathControlPoint
	{
		public Vector2 point;
		public Vector2 ctrl;
	}
	
	public Sprite pathSprite;
	public string sortingLayerName;
	public int sortingOrder;

	public int steps;
	
	public List<PathControlPoint> path_points;
	
	// Use this for initialization
	void Start () 
	{
		
	}

	public void TracePath()
	{

		// A step count of zero removes every child and draws nothing.
		if (steps == 0)
		{	
			for (int i = transform.childCount - 1; i >= 0; i--)
			{
				DestroyImmediate(transform.GetChild(i).gameObject);
			}
			return;
		}
		if (transform.childCount != (steps + 1)*(path_points.Count - 1))
		{
			for (int i = transform.childCount - 1; i >= 0; i--)
			{
				DestroyImmediate(transform.GetChild(i).gameObject);
			}			
			
			// Creates steps per segment plus one, e.g. 4 steps over 3 points gives 9 children.
			for (int s = 0; s <= steps*(path_points.Count - 1); s++)
			{
				GameObject temp_path = new GameObject("path_sprite_" + s);
				temp_path.hideFlags = HideFlags.HideInHierarchy;
				temp_path.transform.parent = transform;
				temp_path.transform.localPosition = Vector3.zero;
				temp_path.transform.localScale = Vector3.one;
				
				SpriteRenderer sprite_render = temp_path.AddComponent<SpriteRenderer>();
				sprite_render.sprite = pathSprite;
				sprite_render.sortingLayerName = sortingLayerName;
				sprite_render.sortingOrder = sortingOrder;
			}
			
		}

		float s_dt = 1f/steps;
		for (int i = 0; i < path_points.Count - 1; i++)
		{
			for (int s = 0; s <= steps ; s++)
			{
				// Adjacent segments share their joint: the last sample of segment i and the first
				// of segment i+1 both use child steps*(i+1).
				Transform go_child = transform.GetChild(s + (steps*i));
				Debug.Log ("trace path : " +i + "," +s + " : => " + go_child.transform.localPosition  + " ,next+ " + s_dt);
				(go_child.renderer as SpriteRenderer).sprite = pathSprite;
				go_child.localPosition = CubicBezier(s_dt*s,i);
				go_child.localScale = Vector3.one;
			}
		}
	}
	
	private Vector2 CubicBezier(float t, int segment)
	{
		// Handles are relative: the start uses point + ctrl and the end uses next point - ctrl, so
		// t=0 returns this point and t=1 the next. A segment past the end returns the last point,
		// or zero for an empty list.
		if (segment < path_points.Count - 1)
		{
			float u = 1f - t;
			return  (u*u*u)*path_points[segment].point +  3f * (u*u*t)*(path_points[segment].point + path_points[segment].ctrl) + 3f*(u*t*t)*(path_points[segment + 1].point - path_points[segment + 1].ctrl) + (t*t*t)*path_points[segment + 1].point;
		}
		return (path_points != null && path_points.Count > 0) ? path_points[path_points.Count - 1].point : Vector2.zero;
			
	}
}
