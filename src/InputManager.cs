/*
 * Gathers touches, mouse clicks and a gamepad-steered on-screen hand cursor into one table of
 * clicks keyed by id. Each frame it gives every click to the registered touch buttons and axes
 * whose area contains it, keeping the click only on the elements with the greatest depth. Static
 * queries such as GetButtonState and GetAxis read those per-element click lists and, by name,
 * combine them with or fall back to Unity's Input buttons and axes. AddButton and AddAxis create
 * the singleton component on GameManager's object when none exists. A stack of panel names and a
 * minimum depth hide elements from both the per-frame assignment and the queries.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ClickInfo{
	/// <summary>
	/// Touch fingerId for real touches; -1 for the mouse and -2 for the "menu_cursor_click" button
	/// while the hand cursor is shown.
	/// </summary>
	public int clickID;
	/// <summary>
	/// Screen-space position, despite the name; the query methods return this value.
	/// </summary>
	public Vector2 cam_pos;
	public Vector3 world_pos;
	/// <summary>
	/// Greatest element depth that has claimed this click in the current frame; reset to -10000
	/// whenever the click is refreshed.
	/// </summary>
	public int depth;
	public TouchPhase state;
	/// <summary>
	/// The TouchButton and TouchAxis entries holding this click, so a deeper element can take it
	/// back from all of them.
	/// </summary>
	public List<object> list;
}

[System.Serializable]
public class TouchButton{
	public mUITouchElement button;
	/// <summary>
	/// Rebuilt in every Update from the clicks inside this button's area.
	/// </summary>
	public List<ClickInfo> clicks = new List<ClickInfo>(12);
}

[System.Serializable]
public class TouchAxis{
	public mUITouchAxis axis;
	public int axis_type;
	public List<ClickInfo> clicks = new List<ClickInfo>(12);
}

public class InputTouchManager : MonoBehaviour {

	/// <summary>
	/// Shared instance behind every static member; each of them returns a default while it is null.
	/// </summary>
	private static InputTouchManager _manager;

	private GameObject virtual_cursor;
	private SkeletalSpriteOverride virtual_cursor_sprite;
	private Vector2 mouse_virtual_last;
	
	/// <summary>
	/// Stack of panel names; only the last one counts, and an element passes only if FindParent
	/// finds an ancestor with that name.
	/// </summary>
	private List<string> panel_blocks = new List<string>();
	/// <summary>
	/// Elements whose depth is below this are ignored, unless their depth is 9999.
	/// </summary>
	public int depth_block = -10000;
	
	[SerializeField]public List<TouchAxis> touchAxes = new List<TouchAxis>();
	[SerializeField]private List<TouchButton> touchButtons = new List<TouchButton>();
	
	private string virtual_cursor_prev_state = string.Empty;
	private Dictionary<int, ClickInfo> current_clicks = new Dictionary<int, ClickInfo>(20);

	/// <summary>
	/// The layer-block calls all do nothing when no manager exists.
	/// </summary>
	public static void PushLayerBlock(string _panel_block){
		if(_manager)_manager.panel_blocks.Add(_panel_block);
	}

	public static void PopLayerBlock(){
		if(_manager && _manager.panel_blocks!=null && _manager.panel_blocks.Count>0)_manager.panel_blocks.RemoveAt(_manager.panel_blocks.Count-1);
	}

	/// <summary>
	/// Removes the first entry with this name, wherever it sits in the stack, rather than the top
	/// entry.
	/// </summary>
	public static void PopLayerBlock(string _panel_block){
		if(_manager && _manager.panel_blocks!=null && _manager.panel_blocks.Count>0)_manager.panel_blocks.Remove(_panel_block);
	}
	
	public static void ResetLayerBlock(){
		if(_manager)_manager.panel_blocks.Clear();
	}

	public static bool HasLayerBlock(){
		if(_manager && _manager.panel_blocks!=null && _manager.panel_blocks.Count>0)return true;
		return false;
	}
	
	public static void SetDepthBlock(int _depth){
		if(!_manager)return;
		_manager.depth_block = _depth;
	}
	
	public static int GetDepthBlock(){
		if(!_manager)return -10000;
		return _manager.depth_block;
	}

	/// <summary>
	/// Depth 9999 passes both checks. Otherwise, with depth_block 10, an axis of depth 5 fails, and
	/// one of depth 12 still fails unless it sits under the top panel. This reads _manager without
	/// a null check, so callers check it first.
	/// </summary>
	static bool IsValidAxis(TouchAxis _ta){
		if(_ta.axis.GetDepth()==9999)return true;
		if(_ta.axis.GetDepth() < _manager.depth_block)return false;
		if(_manager.panel_blocks.Count>0 && WeldaTor.GameObjectUtil.FindParent(_ta.axis.GetTransform(),_manager.panel_blocks[_manager.panel_blocks.Count-1])==null)return false;
		return true;
	}

	static bool IsValidButton(TouchButton _tb){
		if(_tb.button.GetDepth()==9999)return true;
		if(_tb.button.GetDepth() < _manager.depth_block)return false;
		if(_manager.panel_blocks.Count>0 && WeldaTor.GameObjectUtil.FindParent(_tb.button.GetTransform(),_manager.panel_blocks[_manager.panel_blocks.Count-1])==null)return false;
		return true;
	}

	/// <summary>
	/// Reads Unity axes named name+".x" and name+".y", where undefined axes throw and count as 0.
	/// Then it keeps whichever vector is longest among those and every valid registered axis with
	/// this name. Example: Unity gives (0.3,0), which has a squared length of 0.09, and a touch
	/// axis gives (0,0.5), which has 0.25, so (0,0.5) wins. When no valid registered axis has the
	/// name, the result is zero even if the Unity axes report input.
	/// </summary>
	public static Vector2 GetAxis(string _axis_name){
		if(!_manager)return Vector2.zero;
		
		Vector2 rv;
		bool valid_axis = false;
		try{
			rv.x = Input.GetAxis(_axis_name+".x");
		} catch{
			rv.x = 0;
		}
		try{
			rv.y = Input.GetAxis(_axis_name+".y");
		} catch{
			rv.y = 0;
		}
		foreach(TouchAxis ta in _manager.touchAxes){
			if(ta.axis.GetName()==_axis_name && IsValidAxis(ta)){
				valid_axis = true;
				Vector2 tax = ta.axis.GetAxis();
				if(rv.sqrMagnitude <tax.sqrMagnitude)rv = tax;
			}
		}
		if(!valid_axis)rv = Vector2.zero;
		return rv;
	}
	
	/// <summary>
	/// Returns the screen position of the first click on the first valid axis with this name, or
	/// zero.
	/// </summary>
	public static Vector2 GetAxisClick(string _but_name){
		if(!_manager)return Vector2.zero;
		
		if (_manager.touchAxes != null && _manager.current_clicks != null){
			foreach(TouchAxis ta in _manager.touchAxes){
				if(ta.axis.GetName()==_but_name && ta.clicks.Count>0 && IsValidAxis(ta)){
					return ta.clicks[0].cam_pos;
				}
			}
		}
		return Vector3.zero;
	}
	
	/// <summary>
	/// Collects the clicks of every valid axis with this name, in list order; returns an empty
	/// array when there is no manager.
	/// </summary>
	public static Vector2[] GetAllAxisClicks(string _but_name){
		if(!_manager)return new Vector2[0];
		
		List<Vector2> rv = new List<Vector2>();
		
		if (_manager.touchAxes != null && _manager.current_clicks != null){
			foreach(TouchAxis ta in _manager.touchAxes){
				if(ta.axis.GetName()==_but_name && IsValidAxis(ta)){
					for(int c=0;c<ta.clicks.Count;c++){
						rv.Add( ta.clicks[c].cam_pos ); 
					}
				}
			}
		}
		return rv.ToArray();
	}
	
	/// <summary>
	/// Adding the same axis twice gives two entries; RemoveAxis drops both.
	/// </summary>
	public static void AddAxis(mUITouchAxis _axis){
		if(!_manager){
			_manager = GameManager.GetManagerObject().AddComponent<InputTouchManager>();
		}
		TouchAxis ta = new TouchAxis();
		ta.axis = _axis;
		ta.axis_type = 0;
		_manager.touchAxes.Add( ta );
	}
	
	public static void RemoveAxis(mUITouchAxis _axis){
		if(!_manager)return;
		
		if (_manager.touchAxes != null){
			// Walks backwards so that RemoveAt does not shift entries that are still to be
			// checked.
			for(int t=_manager.touchAxes.Count-1;t >= 0;t--){
				if(_manager.touchAxes[t].axis==_axis){
					_manager.touchAxes.RemoveAt(t);
				}
			}
		}
	}

	/// <summary>
	/// A state of (TouchPhase)(-1) means any phase. A valid registered button with a matching click
	/// answers true at once. Otherwise it falls back to Unity's button of the same name, which is
	/// allowed only if no registered button has that name or at least one of them is valid. So
	/// blocking every on-screen button also blocks the mapped key. Began maps to GetButtonDown,
	/// Ended to GetButtonUp, and anything else to GetButton; undefined names throw and give false.
	/// </summary>
	public static bool GetButtonState(string _but_name, TouchPhase _state){
		if(!_manager)return false;
		
		bool valid_axis = false;
		bool existing_button = false;
		if (_manager.touchButtons != null && _manager.current_clicks != null){
			foreach(TouchButton tb in _manager.touchButtons){
				if(tb.button.GetName()==_but_name)
				{
					existing_button = true;
					// Becomes true if any same-named button passes the block checks, even when
					// none of them has a matching click.
					valid_axis |= IsValidButton(tb);
					
					if(!IsValidButton(tb))
						continue;
					
					foreach(ClickInfo ci in tb.clicks){
						if(_state == (TouchPhase)(-1) || ci.state == _state){
							return true;
						}
					}
				}
			}
		}
		
		bool rv = false;
		
		if(_state == TouchPhase.Ended){
			try{
				rv = (!existing_button || valid_axis) && Input.GetButtonUp(_but_name);
			} catch{
				rv = false;
			}
		}
		else if(_state == TouchPhase.Began){
			try{
				rv = (!existing_button || valid_axis)  && Input.GetButtonDown(_but_name);
			} catch{
				rv = false;
			}
		}
		else{
			try{
				rv = (!existing_button || valid_axis) && Input.GetButton(_but_name);
			} catch{
				rv = false;
			}
		}
		
		return rv;
	}
	
	/// <summary>
	/// Passes the -1 sentinel, so a click in any phase, Stationary included, counts.
	/// </summary>
	public static bool GetButton(string _but_name){
		return GetButtonState(_but_name,(TouchPhase)(-1));
	}
	
	public static bool GetButtonUp(string _but_name){
		return GetButtonState(_but_name,TouchPhase.Ended);
	}
	
	public static bool GetButtonDown(string _but_name){
		return GetButtonState(_but_name,TouchPhase.Began);
	}
	
	/// <summary>
	/// Clicks are attached in Update only to buttons that passed IsValidButton then, so this does
	/// not check validity again.
	/// </summary>
	public static Vector2 GetButtonClick(string _but_name){
		if(!_manager)return Vector2.zero;
		
		if (_manager.touchButtons != null && _manager.current_clicks != null){
			foreach(TouchButton tb in _manager.touchButtons){
				if(tb.button.GetName()==_but_name && tb.clicks.Count>0){
					return tb.clicks[0].cam_pos;
				}
			}
		}
		return Vector3.zero;
	}
	
	public static Vector2[] GetAllButtonClicks(string _but_name){
		// Returns null here, unlike the empty array returned when the manager exists but nothing
		// matches.
		if(!_manager)return null;
		
		List<Vector2> rv = new List<Vector2>();
		
		if (_manager.touchButtons != null && _manager.current_clicks != null){
			foreach(TouchButton tb in _manager.touchButtons){
				if(tb.button.GetName()==_but_name){
					for(int c=0;c<tb.clicks.Count;c++){
						rv.Add( tb.clicks[c].cam_pos ); 
					}
				}
			}
		}
		return rv.ToArray();
	}
	
	public static void AddButton(mUITouchElement _but){
		if(!_manager){
			_manager = GameManager.GetManagerObject().AddComponent<InputTouchManager>();
		}
		TouchButton tb = new TouchButton();
		tb.button = _but;
		_manager.touchButtons.Add( tb );
	}
	
	public static void RemoveButton(mUITouchElement _but){
		if(!_manager)return;
		
		if (_manager.touchButtons != null){
			for(int t=_manager.touchButtons.Count-1;t >= 0;t--){
				if(_manager.touchButtons[t].button==_but){
					_manager.touchButtons.RemoveAt(t);
				}
			}
		}
	}

    /// <summary>
    /// Moves the "HandCursor" object, parented to the camera, with the "menu_cursor" axis or the
    /// mouse, and swaps its sprites on click. Update uses its position for the -1 and -2 clicks.
    /// </summary>
    void HandleVirtualCursor()
    {
        if (!virtual_cursor)
        {
            virtual_cursor = GameObject.Find("HandCursor");

            if (!virtual_cursor)
            {
                // When no object with that name exists in the scene, a copy of the UI/HandCursor
                // resource is loaded.
                virtual_cursor = Instantiate(Resources.Load("UI/HandCursor")) as GameObject;
                virtual_cursor.name = "HandCursor";
            }

            if (!virtual_cursor)
                return;

            virtual_cursor.transform.position = CameraAdaptable.cam_t.position;
            virtual_cursor.transform.parent = CameraAdaptable.cam_t;

            virtual_cursor_sprite = virtual_cursor.GetComponent<SkeletalSpriteOverride>();
        }


        // Runs once: it hides the system cursor and stops touches from being reported as mouse
        // input, so touches are not counted twice.
        if (Screen.showCursor)
        {
            Screen.showCursor = false;
            Input.simulateMouseWithTouches = false;
        }

        // The hand is shown only while a menu other than the splash screen is open and nothing is
        // loading.
        if (!MainMenu.IsMenuOpen() || MainMenu.IsLoadingOpen() || MainMenu.IsMenuOpen("Menu.SplashScreen"))
        {
            if (virtual_cursor.activeSelf)
                virtual_cursor.SetActive(false);

            return;
        }
        else
        {
            if (!virtual_cursor.activeSelf)
                virtual_cursor.SetActive(true);
        }

        Vector3 pos = virtual_cursor.transform.localPosition;

        Vector2 hand_ax = GetAxis("menu_cursor");

        const float deadzone = 0.01f;

        // The dead zone and the cap apply to the squared length. Example: (0.12,0) has a squared
        // length of 0.0144, so k=(0.0144-0.01)/(0.0212-0.01)≈0.393, which lerps to ≈0.0196 local
        // units. Only the top 1% of the range, near 0.0212, ramps from 0.05 to 0.1. The step
        // applies per frame and is not scaled by time.
        float hs_ax = Mathf.Clamp(hand_ax.sqrMagnitude, 0, 0.0212f);

        if (hs_ax > deadzone)
        {
            Vector2 dir = hand_ax.normalized;

            float k = Mathf.Clamp01((hs_ax - deadzone) / (0.0212f - deadzone));

            if (k < 0.99f)
            {
                k = Mathf.Lerp(0, 0.05f, k);
            }
            else
            {
                k = Mathf.Lerp(0.05f, 0.1f, (k - 0.99f) / 0.01f);
            }

            pos = pos + k * (Vector3)dir;
        }

        // Any mouse movement since the last frame snaps the hand to the mouse and overrides the
        // pad step.
        if (mouse_virtual_last != (Vector2)Input.mousePosition)
        {
            pos = Camera.main.ScreenToWorldPoint(Input.mousePosition) - CameraAdaptable.cam_t.position;
            mouse_virtual_last = Input.mousePosition;
        }

        // Keeps the hand within half the camera size on each side of the camera centre.
        pos.x = Mathf.Clamp(pos.x, -CameraAdaptable.cam_size.x * 0.5f, CameraAdaptable.cam_size.x * 0.5f);
        pos.y = Mathf.Clamp(pos.y, -CameraAdaptable.cam_size.y * 0.5f, CameraAdaptable.cam_size.y * 0.5f);

        virtual_cursor.transform.localPosition = pos;

        bool is_clicking = Input.GetMouseButton(0) || Input.GetButton("menu_cursor_click");

        string hand_state = is_clicking ? "clicked" : "released";

        // The previous state starts empty, so the sprites are set on the first frame.
        if (hand_state != virtual_cursor_prev_state)
        {
            virtual_cursor_prev_state = hand_state;
            virtual_cursor_sprite.ResetSprites();
            virtual_cursor_sprite.ChangeSprites(virtual_cursor_prev_state);
        }
    }

	/// <summary>
	/// Keeps the first instance, so a second component does not take over the static queries.
	/// </summary>
	private void Awake() {
		if(!_manager)
			_manager = this;
		Debug.Log("ITM :FoJ: awake");
		DebugConsole.AddDebugInfoDelegate(DebugInfo); 
	}

	// Update is called once per frame
	private void Update () {
		
        // Runs first, so this frame's virtual clicks use the hand's new position.
        HandleVirtualCursor();

		// Clicks that ended or were canceled last frame are dropped only now, so readers see that
		// phase for exactly one frame.
		List<int> b_list = new List<int>();
		foreach(ClickInfo c_i in current_clicks.Values){
			if(c_i.state == TouchPhase.Ended || c_i.state == TouchPhase.Canceled)
				b_list.Add(c_i.clickID);
		}
		for(int bc=0;bc<b_list.Count;bc++)current_clicks.Remove(b_list[bc]);
		
		for(int t=0;t < Input.touchCount;t++){
			Touch tch = Input.touches[t];
			int cid = tch.fingerId;
			ClickInfo ci;
			if(current_clicks.ContainsKey(cid)){
				ci = current_clicks[cid];
				ci.cam_pos = tch.position;
				ci.world_pos = Camera.main.ScreenToWorldPoint(ci.cam_pos);
				// Resetting the depth and, below, the holder list makes each frame's assignment
				// start over.
				ci.depth = -10000;
				ci.state = tch.phase;
			}
			else{
				ci = new ClickInfo();
				ci.list = new List<object>();

				ci.clickID = cid;
				ci.cam_pos = tch.position;
				ci.world_pos = Camera.main.ScreenToWorldPoint(ci.cam_pos);
				ci.depth = -10000;
				ci.state = tch.phase;
			}
			
			ci.list.Clear();
			current_clicks[cid] = ci;
		}

        if (virtual_cursor.activeSelf)
        {
            // Canceled here means there is no mouse activity at all, and the entry is then left
            // alone. So an Ended mouse click stays for one more frame until the cleanup at the top
            // removes it.
            TouchPhase tph = Input.GetMouseButtonDown(0) ?
                TouchPhase.Began : Input.GetMouseButtonUp(0) ? TouchPhase.Ended : Input.GetMouseButton(0) ? TouchPhase.Moved : TouchPhase.Canceled;

            if (tph != TouchPhase.Canceled)
            {
                ClickInfo ci;
                int cid = -1;
                if (current_clicks.ContainsKey(cid))
                {
                    ci = current_clicks[cid];
                    ci.world_pos = virtual_cursor.transform.position;
                    ci.cam_pos = Camera.main.WorldToScreenPoint(ci.world_pos);
                    ci.depth = -10000;
                    ci.state = tph;
                }
                else
                {
                    ci = new ClickInfo();
                    ci.list = new List<object>();

                    ci.clickID = cid;
                    ci.world_pos = virtual_cursor.transform.position;
                    ci.cam_pos = Camera.main.WorldToScreenPoint(ci.world_pos);
                    ci.depth = -10000;
                    ci.state = tph;
                }

                ci.list.Clear();
                current_clicks[cid] = ci;
            }

            tph = Input.GetButtonDown("menu_cursor_click") ?
                TouchPhase.Began : Input.GetButtonUp("menu_cursor_click") ? TouchPhase.Ended : Input.GetButton("menu_cursor_click") ? TouchPhase.Moved : TouchPhase.Canceled;

            if (tph != TouchPhase.Canceled)
            {
                ClickInfo ci;
                int cid = -2;
                if (current_clicks.ContainsKey(cid))
                {
                    ci = current_clicks[cid];
                    ci.world_pos = virtual_cursor.transform.position;
                    ci.cam_pos = Camera.main.WorldToScreenPoint(ci.world_pos);
                    ci.depth = -10000;
                    ci.state = tph;
                }
                else
                {
                    ci = new ClickInfo();
                    ci.list = new List<object>();

                    ci.clickID = cid;
                    ci.world_pos = virtual_cursor.transform.position;
                    ci.cam_pos = Camera.main.WorldToScreenPoint(ci.world_pos);
                    ci.depth = -10000;
                    ci.state = tph;
                }

                ci.list.Clear();
                current_clicks[cid] = ci;
            }
        }
        else
        {
            // With the hand hidden, its mouse and pad clicks end.
            current_clicks.Remove(-1);
            current_clicks.Remove(-2);
        }
		
		// Buttons are matched first, then axes. A click inside a deeper element is removed from
		// all its holders and moves there. Example: a click inside a button of depth 2 and an axis
		// of depth 5 is first held by the button, and then the axis takes it. Elements of equal
		// depth share the click.
		if (current_clicks != null){
			if(touchButtons != null){
				foreach(TouchButton tb in touchButtons){
					tb.clicks.Clear();
					foreach(ClickInfo ci in current_clicks.Values){
						if(tb.button != null && tb.button.IsInside(ci.cam_pos,ci.world_pos) && IsValidButton(tb)){
							
							if(tb.button.GetDepth() == ci.depth){
								tb.clicks.Add(ci);
								ci.list.Add(tb);
							}
							else if(tb.button.GetDepth() > ci.depth){
								foreach(object o in ci.list){
									if(o is TouchButton){
										(o as TouchButton).clicks.Remove(ci);
									}
									if(o is TouchAxis){
										(o as TouchAxis).clicks.Remove(ci);
									}
								}
								ci.list.Clear();
								ci.depth = tb.button.GetDepth();
								tb.clicks.Add(ci);
								ci.list.Add(tb);
							}
						}
					}
				}
			}
			
			if(touchAxes != null){
				foreach(TouchAxis ta in touchAxes){
					ta.clicks.Clear();
					foreach(ClickInfo ci in current_clicks.Values){
						if(ta.axis != null && ta.axis.IsInside(ci.cam_pos,ci.world_pos) && IsValidAxis(ta)){
							
							if(ta.axis.GetDepth() == ci.depth){
								ta.clicks.Add(ci);
								ci.list.Add(ta);
							}
							else if(ta.axis.GetDepth() > ci.depth){
								foreach(object o in ci.list){
									if(o is TouchButton){
										(o as TouchButton).clicks.Remove(ci);
									}
									if(o is TouchAxis){
										(o as TouchAxis).clicks.Remove(ci);
									}
								}
								ci.list.Clear();
								ci.depth = ta.axis.GetDepth();
								ta.clicks.Add(ci);
								ci.list.Add(ta);
							}
						}
					}
				}
			}
		}
			
	}
	
	/// <summary>
	/// Builds the text for DebugConsole: each click's id, phase and holder count, followed by its
	/// holders' names.
	/// </summary>
	string DebugInfo(){
		string rv = "clicks: \n";
		foreach(ClickInfo ci in current_clicks.Values){
			rv += ci.clickID+" : "+ci.state+" ("+ci.list.Count+")\n";
			foreach(object o in ci.list){
				if(o is TouchAxis){
					rv += "    "+(o as TouchAxis).axis.GetName();
				}
				if(o is TouchButton){
					rv += "    "+(o as TouchButton).button.GetName();
				}
			}
		}
		return rv;
	}
}
