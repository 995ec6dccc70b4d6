/*
 * Runs the settings panel: volume sliders for sound effects and music, a push notification toggle,
 * Facebook and Steam buttons, a promo code display, language buttons, credits and quit. OnEnable
 * finds the child controls, applies the saved user settings and calls Update once. Update then
 * reads the two scroll axes into volumes each frame and swaps the social button sprites whenever
 * the login state changes. The *_click methods are button handlers, and SchedulePushNotifications
 * is static and uses only GameManager state.
 */
using UnityEngine;

using WeldaTor.Social;
using System;

public class MenuPanelSettings : MenuPanel 
{
    private mUILayout sfx_layout;
	private mUILayout music_layout;
    private bool is_pushnot;    
    private SkeletalSpriteOverride push_not_but;
    private SkeletalSpriteOverride fb_but;
    private bool is_fblogin;
    private SkeletalSpriteOverride gc_but;
    private bool is_gclogin;

	//Starts the menu components
	void OnEnable()
	{	
        base.OnEnable();		
        sfx_layout = transform.FindChild("panel_soundfx_bg/set_volume_slider").GetComponent<mUILayout>();
		music_layout = transform.FindChild("panel_soundmusic_bg/set_volume_slider").GetComponent<mUILayout>();
		
		push_not_but = transform.FindChild("panel_pushnot_bg/panel_pushnot_bt").GetComponent<SkeletalSpriteOverride>();

        // Sprites are set only while the button is active in the hierarchy.
        if (push_not_but && push_not_but.gameObject.activeInHierarchy)
        {
            push_not_but.ResetSprites();
            push_not_but.ChangeSprites((GameManager.game_user.push_notif_active) ? "selected" : "deselected");
        }

        //FB
        is_fblogin = false;
        // The flag starts false with the logout sprite, so the first Update under an active
        // Facebook login swaps in the login sprite.
        fb_but = transform.FindChild("panel_social_fb_bt").GetComponent<SkeletalSpriteOverride>();
        if (fb_but && fb_but.gameObject.activeInHierarchy)
        {
            fb_but.ResetSprites();
            fb_but.ChangeSprites((is_fblogin)?"login":"logout");
        }

        //GC
        is_gclogin = false;
        // The Steam button is hidden here; Update shows it once Steam reports an authenticated
        // user.
        gc_but = transform.FindChild("panel_social_gc_bt").GetComponent<SkeletalSpriteOverride>();
        if (gc_but && gc_but.gameObject.activeInHierarchy)
        {
            gc_but.ResetSprites();
            gc_but.gameObject.SetActive(false);
        }
		
		// PROMO
		if (GameManager.game_user.promo_code == "-redeemed-")
		{
			// The "-redeemed-" value shows the redeemed label instead of a number.
			transform.FindChild("panel_promo_code/code_number").gameObject.SetActive(false);
			transform.FindChild("panel_promo_code/code_redeemed_lbl").gameObject.SetActive(true);
		}
		else
		{
			transform.FindChild("panel_promo_code/code_number").gameObject.SetActive(true);
			transform.FindChild("panel_promo_code/code_redeemed_lbl").gameObject.SetActive(false);
			
			try 
			{
			
				// A code that doesn't parse as an int, such as one with non-digits or one too
				// large, throws and shows 0 instead.
				transform.FindChild("panel_promo_code/code_number").GetComponent<mUICounter>().SetCounter(Convert.ToInt32(GameManager.game_user.promo_code));
			}
			catch
			{
				transform.FindChild("panel_promo_code/code_number").GetComponent<mUICounter>().SetCounter(0);
			}
		}
		
        //music
        sfx_layout.offsetValue_x = GameManager.game_user.sfxVol * 0.88f;
		// The slider offset is 0.88 per unit of volume, e.g. a volume of 0.5 places the handle at
		// 0.44.
		music_layout.offsetValue_x = GameManager.game_user.musicVol * 0.88f;
		Update();
	}

	private void Update()
	{
        base.Update();

		float input_axis_x = InputTouchManager.GetAxis("settings_soundfx_scroll").x;
		// The axis delta is added to the category's current value and clamped to 0..1, e.g. 0.9
		// plus 0.3 gives 1; the result goes to the audio manager, the saved user data and the
		// slider.
		if (Mathf.Abs(input_axis_x) > 0f)
		{
			float value = AudioManager.GetAudioCategoryValue("SFX");
			value = Mathf.Clamp(input_axis_x + value, 0f, 1f);
			AudioManager.SetAudioCategoryValue("SFX", value);
			AudioManager.SetCurrentMusicVolume();
			GameManager.game_user.sfxVol = value;
			sfx_layout.offsetValue_x = value * 0.88f;
		}
		
		input_axis_x = InputTouchManager.GetAxis("settings_soundmusic_scroll").x;
		if (Mathf.Abs(input_axis_x) > 0f)
		{
			float value = AudioManager.GetAudioCategoryValue("Music");
			value = Mathf.Clamp(input_axis_x + value, 0f, 1f);
			AudioManager.SetAudioCategoryValue("Music", value);
			AudioManager.SetCurrentMusicVolume();
			GameManager.game_user.musicVol = value;
			music_layout.offsetValue_x = value * 0.88f;
		}
		// Both sliders are marked dirty every frame, moved or not.
		sfx_layout.SetDirty();
		music_layout.SetDirty();


        // Sprites change only when FB.IsLoggedIn differs from is_fblogin, so the reset runs once
        // per transition.
        if (FB.IsLoggedIn)
        {
            if (!is_fblogin)
            {
                if (fb_but)
                {
                    fb_but.ResetSprites();
                    fb_but.ChangeSprites("login");
                }
                is_fblogin = true;
            }
        }
        else
        {
            if (is_fblogin)
            {
                if (fb_but)
                {
                    fb_but.ResetSprites();
                    fb_but.ChangeSprites("logout");
                }
                is_fblogin = false;
            }
        }
		
		bool is_gcauthenticated = (SocialManager.GetPlatform("steam")!=null && SocialManager.GetPlatform("steam").localUser!=null && 
								   SocialManager.GetPlatform("steam").localUser.authenticated);
        // The Steam button shows on authentication and hides when it is lost, once per transition.
        if (is_gcauthenticated)
        {
            if (!is_gclogin)
            {
                if (gc_but)
                {
                    gc_but.ResetSprites();
                    gc_but.gameObject.SetActive(true);
                    gc_but.ChangeSprites("login");
                }
                is_gclogin = true;
            }
        }
        else
        {
            if (is_gclogin)
            {
                if (gc_but)
                {
                    gc_but.ResetSprites();
                    gc_but.gameObject.SetActive(false);
                }
                is_gclogin = false;
            }
        }
	}
	
    //BUTTONS
	private void SettingsOk_click ()
	{
		HidePanel();
	}
	
    private void SettingsQuit_click ()
	{
		Application.Quit();
	}
	
	private void SettingsSocialFB_click()
	{
        // With no Facebook platform registered the click does nothing; otherwise it signs in or
        // signs out depending on the current user.
        FacebookSocialPlatform fb_platform = (FacebookSocialPlatform)SocialManager.GetPlatform("facebook") ;
        
        if (fb_platform != null)
        {
            if (!fb_platform.localUser.authenticated)
            {
                SocialManager.AuthenticatedService("facebook");
            }
            else
            {
                ((FacebookSocialUser)fb_platform.localUser).UnAuthenticate();
            }
        }
	}
	
	private void SettingsSocialGC_click()
	{
       	// Signs in to Steam when not authenticated, else opens the achievements view.
       	if (SocialManager.GetPlatform("steam")==null || 
            SocialManager.GetPlatform("steam").localUser == null || 
            !SocialManager.GetPlatform("steam").localUser.authenticated)
       	{
       	 	SocialManager.AuthenticatedService("steam");
       	}
       	else
       	{
       		SocialManager.GetPlatform("steam").ShowAchievementsUI();
       	}
	}
	
	private void SettingsCredits_click()
	{
        // The load coroutine runs on the GameManager object's component, not on this panel.
        GameManager.GetManagerObject().GetComponent<GameManager>().StartCoroutine(GameManager.LoadLevel(-2000));
	}
	
    private void SettingsPushNotToggle_click()
	{
        // Flips the saved flag and updates the sprite to match.
        GameManager.game_user.push_notif_active = !GameManager.game_user.push_notif_active;
        if (push_not_but)
        {
            push_not_but.ResetSprites();
            push_not_but.ChangeSprites((GameManager.game_user.push_notif_active) ? "selected" : "deselected");
        }

	}
	
	private void SettingsLenguage_click(string but_language)
	{
        string language = string.Empty;
		// Any button name other than the Spanish or German one selects English.
		switch (but_language)
		{
			case "settings_lang_spanish_bt":
				language = "spanish";
				break;
			
			case "settings_lang_german_bt":
				language = "german";
				break;
			
			case "settings_lang_english_bt":
			default:
				language = "english";
				break;
		}
		
		// Reloads the text only when the language actually changes.
		if (language != GameManager.game_user.user_language)
		{
			GameManager.game_user.user_language = language;
			LocalizationManager.LoadLanguage(language, true);
		}
	}
	
	public static void SchedulePushNotifications()
	{
        // Does nothing when notifications are off; otherwise clears pending ones first so repeated
        // calls don't stack, then schedules two localized reminders 7 and 20 days from now in UTC.
        if (GameManager.game_user.push_notif_active)
        {

            MutantNotification.CancelAllLocalNotifications();
            //one
            DateTime fireDate = DateTime.UtcNow.AddDays(7);
            string message = LocalizationManager.GetText("push_not_first_msg");
            string action = LocalizationManager.GetText("push_not_first_alert");
            MutantNotification.MTNotification notification = new MutantNotification.MTNotification() { fireDate = fireDate, alertAction = action, alertBody = message };
            MutantNotification.ScheduleLocalNotification(notification);
            //Twenty
            fireDate = DateTime.UtcNow.AddDays(20);
            message = LocalizationManager.GetText("push_not_second_msg");
            action = LocalizationManager.GetText("push_not_second_alert");
            notification = new MutantNotification.MTNotification() { fireDate = fireDate, alertAction = action, alertBody = message };

            MutantNotification.ScheduleLocalNotification(notification);
        }
	}
	
	
}
