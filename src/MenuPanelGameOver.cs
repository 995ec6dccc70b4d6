/*
 * Fills a game-over or pause panel from GameManager and LevelManager static state each time it is
 * enabled. It sets the level title, score, retry button and an objectives list. Objective rows are
 * cloned from a template child and chained vertically through mUILayout. Clones from any earlier
 * showing are destroyed first. The button handlers rely on the selected_gld that OnEnable stored,
 * and an analytics "level_ended" event is logged as "KO" on game over, or as "Abandoned" when the
 * pause panel is left through continue or retry.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuPanelGameOver : MenuPanel
{
	
	//Color Codes
	static Color objective_color_ok = new Color (166f/255f, 227f/255f, 139f/255f, 1f);
	static Color objective_color_info = new Color (216f/255f, 204f/255f, 165f/255f, 1f);
	
	/// <summary>
	/// Set only in OnEnable; the continue and retry handlers read its levelID, so they depend on
	/// OnEnable having got past its early return.
	/// </summary>
	GameManager.GameLevelData selected_gld;
	
	TextMesh level_title;
	Transform objective_info_prefab;
	
	void OnEnable()
	{
		base.OnEnable ();
		
		// With no current level data nothing is refreshed, so the panel keeps whatever text, rows
		// and selected_gld it had before.
		if (GameManager.current_level_data == null)
		{
			return;
		}
		
		selected_gld = GameManager.game_level_data;
		
		level_title = transform.FindChild("panel_title").GetComponent<TextMesh>();
		level_title.text = selected_gld.levelName;
		
		// One class serves both panels; the GameObject name alone decides pause versus game-over
		// behaviour.
		bool isgamepause = name == "Menu.GamePause";
		transform.FindChild("panel_lbl").GetComponent<TextMesh>().text = isgamepause ? "PAUSE" : "GAME OVER";

		if (!isgamepause)
		{
			transform.FindChild("panel_score").gameObject.SetActive(true);
			TextMesh score_num = transform.FindChild("panel_score/score_num").GetComponent<TextMesh>();		
			score_num.text = LevelManager.level_points.ToString("N0");
		}
		
		// Duel levels offer no retry.
		transform.FindChild ("panel_bt_retry").gameObject.SetActive (!LevelManager.IsDuelLevel());
		
		objective_info_prefab = transform.FindChild("panel_objective_list/panel_objective_info");
		
		// Removes rows cloned on an earlier enable; the template itself is named differently and
		// survives.
		foreach (Transform child in objective_info_prefab.parent)
		{
			if (child.name.StartsWith("objective_"))
			{
				Destroy(child.gameObject);
			}
		}
		
		// Duel levels show the template itself as a single failed "WIN 3 ROUNDS" row and hide the
		// score.
		if (LevelManager.IsDuelLevel())
		{
			//Show Objectives
			objective_info_prefab.FindChild("mission_description").GetComponent<TextMesh>().text = LocalizationManager.GetText("WIN 3 ROUNDS");
			objective_info_prefab.FindChild("mission_done").gameObject.SetActive(false);
			objective_info_prefab.FindChild("mission_fail").gameObject.SetActive(true);

			objective_info_prefab.gameObject.SetActive(true);
			
			if (!isgamepause)
				transform.FindChild("panel_score").gameObject.SetActive(false);
		}
		else
		{
			//Show Objectives
			mUILayout last = null;
			// One cloned row per win condition; an empty list leaves only the hidden template, so
			// no rows appear.
			for (int i=0;i<selected_gld.levelWinConditions.Count;i++)
			{
				GameObject clone = Instantiate(objective_info_prefab.gameObject) as GameObject;	
				clone.name = "objective_" + i;
				Transform clone_t = clone.transform;
				
				clone_t.FindChild("mission_description").GetComponent<TextMesh>().text = selected_gld.levelWinConditions[i].ToString();
				
				var completed = LevelManager.IsObjectiveCompleted(i);
				Color bg_color = completed ? objective_color_ok : objective_color_info;
				
				(clone_t.FindChild("mission_bg").renderer as SpriteRenderer).color = bg_color;
				(clone_t.FindChild("mission_bg_corner_ul").renderer as SpriteRenderer).color = bg_color;
				(clone_t.FindChild("mission_bg_corner_dl").renderer as SpriteRenderer).color = bg_color;
				(clone_t.FindChild("mission_bg_corner_ur").renderer as SpriteRenderer).color = bg_color;
				(clone_t.FindChild("mission_bg_corner_dr").renderer as SpriteRenderer).color = bg_color;
				
				clone_t.FindChild("mission_done").gameObject.SetActive(completed);
				// The fail mark appears only on game over, so a pending objective on the pause
				// panel shows neither mark.
				clone_t.FindChild("mission_fail").gameObject.SetActive(!completed && !isgamepause);
									
				// Reparented into the same list as the template so the layout references below
				// resolve among siblings.
				clone_t.parent = objective_info_prefab.parent;
				
				mUILayout layout = clone.GetComponent<mUILayout>();
				
				clone_t.localPosition = Vector3.zero;
				
				// The first row keeps its zeroed position, and each later row hangs below the
				// previous one. It is centred on that row and sits 0.09 below its bottom edge,
				// outside it, so row 3 follows row 2, which follows row 1.
				if (last)
				{
					layout.SetParentX(last);
					layout.offsetType_x = RefType.global;
					layout.ref_corner_x = RefAnchorHorizontal.center;
					layout.offsetValue_x = 0f;
		
					layout.SetParentY(last);
					layout.offsetType_y = RefType.self;

					layout.offsetValue_y = -0.09f;
					layout.ref_corner_y = RefAnchorVertical.bottom;
					layout.bInside_y = false;
				}
				last = layout;
				last.SetDirty(false);
				clone.SetActive(true);
			}
			
			// The template stays hidden so only the clones are visible.
			objective_info_prefab.gameObject.SetActive(false);		
		}
		
		if (!isgamepause)
		{
			var eventParams = new Dictionary<string, string>();
			eventParams ["userID"] = GameManager.game_user._id;
			eventParams ["level"] = selected_gld.levelID.ToString ();
			eventParams ["times_played"] = GameManager.game_user.GetLevelRecord (selected_gld.levelID).times_played.ToString ();
			eventParams ["coins_earned"] = LevelManager.level_coins.ToString ();
			eventParams ["completed"] = "KO";
			FlurryAgent.Instance.fLogEvent ("level_ended", eventParams);
		}
	}
	
	/// <summary>
	/// Returns to the menu, and logs the level as abandoned only when leaving from pause.
	/// </summary>
	void GameOverContinue_click()
	{
		GameManager.LoadMenu(true);
		bool isgamepause = name == "Menu.GamePause";
		if (isgamepause)
		{
			var eventParams = new Dictionary<string,string>();
			eventParams["userID"] = GameManager.game_user._id;
			eventParams["level"] = selected_gld.levelID.ToString();
			eventParams["times_played"] = GameManager.game_user.GetLevelRecord(selected_gld.levelID).times_played.ToString();
			eventParams["coins_earned"] = LevelManager.level_coins.ToString();
			eventParams["completed"] = "Abandoned";
			FlurryAgent.Instance.fLogEvent("level_ended", eventParams);		
		}

	}
	
	void GameOverRetry_click()
	{	
		// Restores the character that was selected at level start before reloading.
		GameManager.game_user.char_selected = LevelManager.char_begin_level;
		// The coroutine runs on the GameManager's component, so its lifetime is tied to that
		// object rather than to this panel.
		GameManager.GetManagerObject().GetComponent<GameManager>().StartCoroutine( GameManager.LoadLevel(GameManager.game_level_id) );
		bool isgamepause = name == "Menu.GamePause";
		if (isgamepause)
		{
			var eventParams = new Dictionary<string,string>();
			eventParams["userID"] = GameManager.game_user._id;
			eventParams["level"] = selected_gld.levelID.ToString();
			eventParams["times_played"] = GameManager.game_user.GetLevelRecord(selected_gld.levelID).times_played.ToString();
			eventParams["coins_earned"] = LevelManager.level_coins.ToString();
			eventParams["completed"] = "Abandoned";
			FlurryAgent.Instance.fLogEvent("level_ended", eventParams);		
		}
	}
	
	void GameOverResume_click()
	{
		MainMenu.LeaveMenus(false);
		InputTouchManager.SetDepthBlock(-100);
		LevelManager.UnpauseGamePlay();
	}
	
	void GameOverSettings_click()
	{
		MainMenu.GoToMenu("Menu.SettingsPanel",false);
	}
}
