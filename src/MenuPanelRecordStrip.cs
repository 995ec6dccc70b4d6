/*
 * Shows a per-level leaderboard strip with the local player's name, picture, points and rank,
 * followed by one row for each leaderboard entry that matches a known social friend. OnEnable
 * picks the level: the loaded level if there is one, else the last menu selection. It then looks
 * up that level's board, rebuilds the rows through UpdateRecordStrip and runs Update once. Update
 * then runs every frame to toggle the Facebook and Steam buttons by login state, regrow the
 * background to fit the rows, and scroll the layout. friend_count and strip_size are shared
 * between the rebuild and the per-frame sizing.
 */
using UnityEngine;

using UnityEngine.SocialPlatforms;
using WeldaTor.Social;

public class MenuPanelRecordStrip : MenuPanel 
{
	private mUILayout strip_layout;
	
	private GameObject record_box_tpl;
	private Transform friend_records;
	
	private GameObject fb_but;
	private GameObject gc_but;
	
	private SkeletalSpriteOverride gc_but_skelSprOvrr;
	private bool is_gclogin;
	
	private int level_id;
	private float strip_size;
	private int friend_count;
	private int my_rank;
	
	/// <summary>
	/// Board for level_id, or null when the index is outside scoreBoards; a null board leaves only
	/// the own-record panel filled.
	/// </summary>
	private SocialManager.MutantLeaderboard current_board;
	
    //Start animator
    public void OnShow()
    {
        base.OnShow();
        // The animator stays off while the panel is shown; HidePanel and OnDisable switch it back
        // on.
        gameObject.GetComponent<Animator>().enabled = false;
        if (strip_layout)
        {
            // Scrolling starts at -0.4, the same lower bound that Update clamps to.
            strip_layout.offsetValue_y = -0.4f;
            strip_layout.SetDirty();
        }
        Debug.Log("record strip: animator - " + gameObject.GetComponent<Animator>().enabled);
    }


    //returns animacion to base
    public override void HidePanel()
    {
        gameObject.GetComponent<Animator>().enabled = true;
        base.HidePanel();
        Debug.Log("record strip: animator - " + gameObject.GetComponent<Animator>().enabled);
    }

	void OnEnable()
	{
        base.OnEnable();		

		fb_but = transform.FindChild("record_strip/panel_social_fb_bt").gameObject;
		fb_but.GetComponent<SkeletalSpriteOverride>().ResetSprites();
		fb_but.GetComponent<SkeletalSpriteOverride>().ChangeSprites("login");
		
		gc_but = transform.FindChild("record_strip/panel_social_gc_bt").gameObject;
		gc_but_skelSprOvrr = gc_but.GetComponent<SkeletalSpriteOverride>();
		gc_but_skelSprOvrr.ResetSprites();
        // The Steam button starts hidden; Update shows it once the Steam user is authenticated,
        // with is_gclogin tracking what it last applied.
        gc_but.SetActive(false);

        if (GameManager.current_level_data != null)
        {
            level_id = GameManager.current_level_data.levelID;
        }
        else
        {
            level_id = MainMenu.last_selected_level;
        }
	
		// Both bounds are checked, so a negative or too-large level id yields null instead of an
		// index error.
		current_board = SocialManager.scoreBoards.Count > level_id && level_id >= 0 ? SocialManager.scoreBoards[level_id] : null;
		strip_layout = transform.FindChild("record_strip").GetComponent<mUILayout>();
		UpdateRecordStrip();
		Update();
	}
	
	void OnDisable()
	{
        base.OnDisable();
		GetComponent<Animator>().enabled = true;
	}
	
	void Update ()
	{
		// True when there is no Facebook platform, no local user, or the user is signed in, so the
		// login button belongs only to the remaining case of a user who hasn't authenticated.
		bool has_login = (SocialManager.GetPlatform("facebook") == null || 
		            SocialManager.GetPlatform("facebook").localUser == null || 
		            SocialManager.GetPlatform("facebook").localUser.authenticated);

        // Equal values mean the visibility is wrong, so it flips; e.g. has_login true while the
        // button is active hides it, and the layout is then marked dirty.
        if (has_login == fb_but.activeSelf)
		{
			fb_but.SetActive(!has_login);
            fb_but.GetComponent<mUILayout>().SetDirty();
        }
		
		bool is_gcauthenticated = (SocialManager.GetPlatform("steam")!=null && SocialManager.GetPlatform("steam").localUser!=null && 
								   SocialManager.GetPlatform("steam").localUser.authenticated);
        // Acts only on a change of Steam state, so the sprites are reset once per login or logout
        // rather than every frame.
        if (is_gcauthenticated && !is_gclogin)
        {
            if (gc_but)
            {
                gc_but_skelSprOvrr.ResetSprites();
                gc_but.SetActive(true);
                gc_but_skelSprOvrr.ChangeSprites("login");
            }
            is_gclogin = true;
        }
        else if (!is_gcauthenticated && is_gclogin)
        {
            if (gc_but)
            {
                gc_but_skelSprOvrr.ResetSprites();
                gc_but.SetActive(false);
            }
            is_gclogin = false;       
        }

		// Target height is the larger of the camera-derived height and 34.25 + 25 per row, plus
		// 14.375 for each visible social button; e.g. 4 rows with both buttons showing give at
		// least 134.25 + 28.75 = 163. It is written to the scale only when it changes.
		if (current_board != null && friend_count > 1)
		{
			float md = (CameraAdaptable.cam_size.y - 0.8111102f)*(180f)/(5f);
			md = Mathf.Max(md, (34.25f + 25f*friend_count));
            md += ((fb_but.activeSelf ? 14.375f : 0f) + (gc_but.activeSelf ? 14.375f : 0f));
            if (md != strip_size)
			{
				strip_size = md;
				transform.FindChild("record_strip/menu_records_inside").localScale = new Vector3(1f, strip_size, 1f);
			}
		}
				
        //scroll Touch Manager
        float scroll_value_y = InputTouchManager.GetAxis("record_strip_scroll").y;
        // The scroll delta moves the layout, clamped between -0.4 and the frame height minus the
        // camera height.
        if (Mathf.Abs(scroll_value_y) > 0)
        {
            strip_layout.offsetValue_y += scroll_value_y;
            strip_layout.offsetValue_y = Mathf.Clamp(strip_layout.offsetValue_y, -0.4f, strip_layout.GetUIFrame().height - CameraAdaptable.cam_size.y);
            strip_layout.SetDirty();
        }
     
    }	
	
	public void UpdateRecordStrip()
	{
		// Picks an authenticated user from the player's social logins and stops at the first one
		// with a picture; otherwise the last authenticated one found is kept.
		ILocalUser localUser = null;
		foreach (GameManager.UserData.SocialUserInfo userInfo in GameManager.game_user.social_logins)
		{
			if (SocialManager.GetPlatform(userInfo.service) == null) continue;
			
			ILocalUser user = SocialManager.GetPlatform(userInfo.service).localUser;
			if (user != null && user.authenticated) 
			{	
				localUser = user;
				if (localUser.image)
				{
					break;
				}
			} 
		}
		
		if (localUser!=null && localUser.authenticated)
		{
			Texture2D tex_2d = localUser.image;
			if (tex_2d)
			{
				SpriteRenderer sp = transform.FindChild("record_strip/own_record_panel/menu_records_own_thumb").GetComponent<SpriteRenderer>();
				Sprite make_sprite = Sprite.Create(tex_2d, new Rect(0, 0, tex_2d.width, tex_2d.height), new Vector2(0.5f, 0.5f), 180f);
				sp.sprite = make_sprite;
				sp.color = Color.white;
				// Scales the sprite to 51 units per side whatever the texture size, e.g. 102
				// pixels gives 0.5; the negative y flips it vertically.
				sp.transform.localScale = new Vector3(51f/tex_2d.width, -51f/tex_2d.height, 1f);
				sp.GetComponent<mUILayout>().SetDirty();
			}
			TextMesh tm = transform.FindChild("record_strip/own_record_panel/menu_records_own_name").GetComponent<TextMesh>();
			// Shows the first word of the name split on spaces, dots and underscores, e.g.
			// "ann_lee" becomes "ann"; a null, empty or separator-only name shows the fixed
			// fallback.
			tm.text = string.IsNullOrEmpty(localUser.userName) || localUser.userName.Trim(' ', '.', '_') == "" ? "JUDAS" : localUser.userName.Split(new string[]{" ",".","_"}, System.StringSplitOptions.RemoveEmptyEntries)[0];
			
		}
		
		bool is_gcauthenticated = (SocialManager.GetPlatform("steam")!=null && SocialManager.GetPlatform("steam").localUser!=null && 
								   SocialManager.GetPlatform("steam").localUser.authenticated);
		
		// Posting goes through the Steam platform in PostOwnRecord_click, so the post button is
		// hidden without Steam authentication.
		if (!is_gcauthenticated)
		{
			transform.FindChild("record_strip/own_record_panel/post_record_bt").gameObject.SetActive(false);
		}
		
		int own_points = GameManager.game_user.GetLevelRecord(level_id).points;
		TextMesh own_tm = transform.FindChild("record_strip/own_record_panel/menu_records_own_pts").GetComponent<TextMesh>();
		own_tm.text = own_points.ToString();
		
		// Base height from the camera size; the rows may enlarge it below.
		strip_size = (CameraAdaptable.cam_size.y - 0.8111102f)*(180f)/(5f);
		record_box_tpl = transform.FindChild("record_strip/friend_records/record_panel_tmpl").gameObject;
		friend_records = transform.FindChild("record_strip/friend_records");
		// Walks backwards removing every row except the template, which is then hidden so it only
		// serves as the copy source.
		for (int i = friend_records.childCount - 1; i >= 0; i--)
		{
			if (friend_records.GetChild(i) != record_box_tpl.transform)
			{
				GameObject.Destroy(friend_records.GetChild(i).gameObject);
			}
		}
		record_box_tpl.SetActive(false);
		friend_count = 0;
		my_rank = -1;
		if (current_board != null && current_board.scores != null && current_board.scores.Count > 0)
		{
			mUILayout prev_mlayout = null;
			for (int i = 0; i < current_board.scores.Count; i++)
			{
				IUserProfile login = null;
				// Uses the first of the entry's logins that is a known friend with a picture, else
				// the last known friend seen; an entry with no known friend gets no row.
				foreach (GameManager.UserData.SocialUserInfo userInfo in current_board.scores[i].logins)
				{
					if (SocialManager.GetSocialFriend(userInfo.service, userInfo.id) != null)
					{
						login = SocialManager.GetSocialFriend(userInfo.service, userInfo.id);
						if (login != null && login.image)
						{
							break;
						}
						else if (userInfo.service == "local" && userInfo.id == GameManager.game_user._id)
						{
							// Reached for a known friend without a picture whose local login is
							// the player's own id; friend_count + 1 is the position this entry
							// takes once it is counted below.
							my_rank = friend_count+1 ;
						}
					}
				}
				
				if (login!=null)
				{
					friend_count++;
					
					// Create thumb
				
					GameObject temp_obj = Instantiate(record_box_tpl) as GameObject;
					// Named by board index zero-padded to three digits, e.g. index 7 gives
					// friend_007.
					temp_obj.name = "friend_" + i.ToString("000");
					temp_obj.SetActive(true);
					temp_obj.transform.position = record_box_tpl.transform.position;
					temp_obj.transform.parent = friend_records;
					// Each earlier row anchors to the new row's horizontal center and top edge, so
					// the rows chain into a column through their layouts.
					if (prev_mlayout != null)
					{
						prev_mlayout.parentUI_x = temp_obj;
						prev_mlayout.ref_corner_x = RefAnchorHorizontal.center;
						
						prev_mlayout.parentUI_y = temp_obj;
						prev_mlayout.ref_corner_y = RefAnchorVertical.top;
					}
					
					prev_mlayout = temp_obj.GetComponent<mUILayout>();
					prev_mlayout.SetDirty();
				
					string f_points = current_board.scores[i].points.ToString();
					TextMesh f_point_text = temp_obj.transform.FindChild("menu_records_pos").GetComponent<TextMesh>();
					// The position shown is the count of rows so far, not the board index, so
					// entries without a known friend leave no gaps.
					f_point_text.text = friend_count.ToString();
					
					TextMesh p_point_text = temp_obj.transform.FindChild("menu_records_pts").GetComponent<TextMesh>();
					p_point_text.text = f_points;
					
					TextMesh n_point_text = temp_obj.transform.FindChild("menu_records_name").GetComponent<TextMesh>();
					// Friend names keep the first word split on space, underscore, dot or dash; a
					// name made only of those characters is shown unchanged.
					n_point_text.text = login.userName.Trim(' ', '_', '.', '-') == "" ? login.userName : login.userName.Split(new string[]{" ","_",".", "-"}, System.StringSplitOptions.RemoveEmptyEntries)[0];
					
				
					if (login.image)
					{
						Texture2D tex_2d = login.image;
						SpriteRenderer sp = temp_obj.transform.FindChild("menu_records_thumb").GetComponent<SpriteRenderer>();
						Sprite make_sprite = Sprite.Create(tex_2d, new Rect(0, 0, tex_2d.width, tex_2d.height), new Vector2(0.5f, 0.5f), 180f);
						sp.sprite = make_sprite;
						sp.color = Color.white;
						sp.transform.localScale = new Vector3(51f/tex_2d.width, -51f/tex_2d.height, 1f);
					}
				}
			}
		}
		
		// With one row or none, every child is hidden, template included; more rows grow the strip
		// to at least 63 + 25 per row, e.g. 4 rows give 163.
		if (friend_count <= 1)
		{
			// Hides the rows if there are no friends.
            for (int i = friend_records.childCount - 1; i >= 0; i--)
            {
                friend_records.GetChild(i).gameObject.SetActive(false);
            }
		}
		else
		{
			//Adjust the size of the strip.
			strip_size = Mathf.Max(63f + (25f*friend_count), strip_size);
		}
		
		//Show the user's post.
		TextMesh my_point_text = transform.FindChild("record_strip/own_record_panel/menu_records_own_pos").GetComponent<TextMesh>();
		
		// A rank below 1 shows two dashes, as when the player wasn't matched on the board.
		my_point_text.text = (my_rank < 1 ) ? "--" : my_rank.ToString();

		transform.FindChild("record_strip/menu_records_inside").localScale = new Vector3(1f, strip_size, 1f);
        // The box height is a tenth of the strip size, with y at minus half that height; e.g. 163
        // gives a height of 16.3 and a y of -8.15.
        transform.FindChild("record_strip").GetComponent<Box2D>().box_rect.height = strip_size / 10f;
        transform.FindChild("record_strip").GetComponent<Box2D>().box_rect.y = -strip_size / 20f;
	}

        //LOG FB POST
	private void LogFBPostCallback(string response)
	{
		Debug.Log (response);
	}
	
	//BUTTONS
	private void PostOwnRecord_click ()
	{
		// Opens the Steam platform's post window for the player's record.
		SteamSocialPlatform gc_platform = (SteamSocialPlatform)SocialManager.GetPlatform("steam") ;
		gc_platform.ShowWindowsPost();
	}
	
	private void RecordsSocialFB_click()
	{
		SocialManager.AuthenticatedService("facebook");
	}

	private void RecordsSocialGC_click()
	{
		// Signs in to Steam when there is no authenticated Steam user, else opens its leaderboard
		// view.
		if (SocialManager.GetPlatform("steam")==null || SocialManager.GetPlatform("steam").localUser == null || !SocialManager.GetPlatform("steam").localUser.authenticated)
		{
       	 	SocialManager.AuthenticatedService("steam");
		}
		else
		{
			SocialManager.GetPlatform("steam").ShowLeaderboardUI();
		}
	}

}
