/*
 * Base behaviour for menu panels. Enabling a panel resets its flags, caches the layout child,
 * plays the show step and sound and, when panelBlockInput is set, pushes an input block named
 * after the game object and opens the dim layer. Update forwards the cancel and accept buttons
 * only while is_showing is true and is_hiding is false; is_showing becomes true only through
 * OnShow. HidePanel ends in OnHide, which lets the next Update deactivate the object, and
 * OnDisable then pops the block.
 */
using UnityEngine;

public class MenuPanel : MonoBehaviour {
	
	public AudioClip showPanelSound;
	
	protected Animator _anim;
	
	protected mUILayout menu_panel_layout;
	protected float orig_xlayout = 0;

	public string cancelAction = string.Empty;
	public string acceptAction = string.Empty;
	public bool panelBlockInput = true;
	
	protected bool is_showing;
	protected bool is_hiding;
	
	private bool can_disable_panel = false;

	public void OnEnable () {
		
		is_showing = false;
		is_hiding = false;
		can_disable_panel = false;
		
		// The layout lookup runs only while the field is unset, so orig_xlayout is captured once
		// and later show and disable resets restore that first x offset.
		if (!menu_panel_layout) {
			menu_panel_layout = transform.FindChild("menu_panel")?transform.FindChild("menu_panel").GetComponent<mUILayout>():null;
			if (menu_panel_layout) {
				orig_xlayout = menu_panel_layout.offsetValue_x;
			}
		}
		
		_anim = GetComponent<Animator>();
		ShowPanel();
		AudioManager.PlaySound(showPanelSound, false, "SFX");
		
		if (panelBlockInput){
			// The block is keyed by the object's name; OnDisable pops the same name and hides the
			// dim layer only when no other block remains.
			InputTouchManager.PushLayerBlock(name);
			MainMenu.GoToMenu("Menu.DimLayer", false);
		}
	}
	
	public void OnDisable () {
		if (panelBlockInput){
			InputTouchManager.PopLayerBlock(name);
			if (!InputTouchManager.HasLayerBlock()){
				MainMenu.HideMenu("Menu.DimLayer");
			}
		}
		
		if (_anim && menu_panel_layout) {
			menu_panel_layout.offsetValue_y=3.88f;
			menu_panel_layout.offsetValue_x=orig_xlayout;
		}
	}
	
	public virtual void ShowPanel(){
		if (_anim){
			if (menu_panel_layout) {
				menu_panel_layout.offsetValue_y=3.88f;
				menu_panel_layout.offsetValue_x=orig_xlayout;
			}
			_anim.Play("base.show");	
		} else {
			OnShow();
		}
	}

	public void OnShow(){
		is_showing = true;		
	}
	
	public virtual void HidePanel(){
		is_hiding = true;
		if (_anim){
			_anim.Play("base.hide");	
		} else {
			OnHide();
		}		
	}
	
	public void OnHide(){
		can_disable_panel = true;
		is_hiding = false;
	}

	public void Update(){
		if (is_showing && !is_hiding){
			
			if (!string.IsNullOrEmpty(cancelAction) &&
				InputTouchManager.GetButtonDown("menu_cancel")){				
				SendMessage(cancelAction, null, SendMessageOptions.DontRequireReceiver);
			}
			
			if (!string.IsNullOrEmpty(acceptAction) &&
				InputTouchManager.GetButtonDown("menu_accept")){				
				SendMessage(acceptAction, null, SendMessageOptions.DontRequireReceiver);
			}
		}
		
		// Deactivation is deferred from OnHide to here, and the flag is cleared first so a later
		// enable starts clean.
		if (can_disable_panel){
			can_disable_panel = false;
			gameObject.SetActive(false);
			is_showing = false;
		}
		
	}
}
