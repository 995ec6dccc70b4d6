/*
 * Drives the settings panel of the main menu through a scene built by hand. The string helpers
 * assemble a JSON object tree with single-quoted keys, and the Panel field turns it into valid
 * JSON. Open loads that tree and sets user values. Each test then presses or drags named controls
 * through Host commands and reads back sprites, knob offsets, audio levels and user fields. Open
 * must run first in every test, because p, which every read helper searches under, is set only
 * there.
 */
using System;
using UnityEngine;
using Xunit;

public class SettingsTests : GameTest
{
	/// <summary>
	/// Returns a button object with a leading comma and no closing brace, so a caller can still
	/// append children before closing it with "}". The but_name is what a "key ..." command
	/// presses, as the DailyKillAccept button in UserDataTests shows.
	/// </summary>
	static string B(string name, string action, string more = "") { return ",{'name':'" + name + "','components':[{'type':'mUIButton','but_name':'" + name + "','but_action':'" + action + "'}" + more + "]"; }
	// a button whose sprite sets a and b name the sprite of its child i
	static string T(string name, string action, string a, string b) { return B(name, action, ",{'type':'SkeletalSpriteOverride','sets':[" + Set(a) + "," + Set(b) + "]}") + ",'children':[{'name':'i','components':[{'type':'SpriteRenderer'}]}]}"; }
	/// <summary>
	/// Each set maps the child path i to a sprite named after the set itself, so the sprite name
	/// read back tells which set is active.
	/// </summary>
	static string Set(string n) { return "{'name':'" + n + "','sprites':[{'path':'i','sprite':'" + n + "'}]}"; }
	/// <summary>
	/// Ends with a comma because the next array entry always follows it.
	/// </summary>
	static string Slider(string n) { return "{'name':'" + n + "','children':[{'name':'set_volume_slider','components':[{'type':'mUILayout'}]}]},"; }
	static string Axis(string n, int y) { return ",{'name':'" + n + "','position':{'y':" + y + "},'components':[{'type':'Box2D','box_rect':{'x':-10,'y':-0.5,'width':20,'height':1}},{'type':'mUITouchAxis','axis_name':'" + n + "'}]}"; }

	/// <summary>
	/// The whole tree is written with single quotes, and the Replace at the end turns it into valid
	/// JSON.
	/// </summary>
	static readonly string Panel = ("[{'name':'MainMenu','components':[{'type':'MainMenu'}],'children':[{'name':'Menu.SettingsPanel','active':false,'components':[{'type':'MenuPanelSettings'}],'children':["
		+ Slider("panel_soundfx_bg") + Slider("panel_soundmusic_bg")
		+ "{'name':'panel_promo_code','children':[{'name':'code_number','components':[{'type':'TextMesh'},{'type':'mUICounter'}]},{'name':'code_redeemed_lbl'}]},"
		+ "{'name':'panel_pushnot_bg','children':[" + T("panel_pushnot_bt", "SettingsPushNotToggle_click", "selected", "deselected").Substring(1) + "]}"
		+ T("panel_social_fb_bt", "SettingsSocialFB_click", "login", "logout") + T("panel_social_gc_bt", "SettingsSocialGC_click", "login", "logout")
		+ Axis("settings_soundfx_scroll", 1) + Axis("settings_soundmusic_scroll", -1)
		+ B("ok", "SettingsOk_click") + "}" + B("quit", "SettingsQuit_click") + "}" + B("credits", "SettingsCredits_click") + "}"
		+ B("settings_lang_spanish_bt", "SettingsLenguage_click") + "}" + B("lang_x", "SettingsLenguage_click") + "}"
		+ "]}]},{'name':'cam','tag':'MainCamera','position':{'z':-10},'components':[{'type':'Camera'}]},"
		+ "{'name':'title','components':[{'type':'TextMesh','text':'SURVIVE'},{'type':'LocalizeText'}]}]").Replace('\'', '"');

	Transform p;
	/// <summary>
	/// Reads GameManager.game_user on every access, so asserts see whichever user object is current
	/// at that moment.
	/// </summary>
	GameManager.UserData u { get { return GameManager.game_user; } }

	void Open(Action<GameManager.UserData> set)
	{
		// The callback runs after the scene loads and before the panel opens, so the values it
		// writes are the ones the panel shows on opening.
		p = Scene(Panel).transform.FindChild("Menu.SettingsPanel");
		set(GameManager.game_user);
		MainMenu.GoToMenu("Menu.SettingsPanel", false);
	}

	string Sprite(string path) { return p.FindChild(path + "/i").GetComponent<SpriteRenderer>().sprite.name; }
	float Knob(string path) { return p.FindChild(path + "/set_volume_slider").GetComponent<mUILayout>().offsetValue_x; }
	bool Shown(string path) { return p.FindChild(path).gameObject.activeSelf; }

	[Fact]
	public void OpensWithTheUserSettingsAndItsButtonsWork()
	{
		Open(s => { s.sfxVol = 0.25f; s.musicVol = 0.75f; s.push_notif_active = false; });
		// The asserts put the knob at 0.88 times the volume: 0.25 gives 0.22, and 0.75 gives 0.66.
		Assert.Equal(0.22f, Knob("panel_soundfx_bg"), 4);
		Assert.Equal(0.66f, Knob("panel_soundmusic_bg"), 4);
		Assert.Equal("deselected", Sprite("panel_pushnot_bg/panel_pushnot_bt"));
		// Here and in SocialButtonsSignInAndOut, "logout" shows while FB is not logged in, and
		// "login" shows once it is.
		Assert.Equal("logout", Sprite("panel_social_fb_bt"));
		Assert.True(Shown("panel_social_gc_bt")); // signed in at launch
		Assert.Equal("login", Sprite("panel_social_gc_bt"));
		Host.Command("key panel_pushnot_bt");
		Assert.True(u.push_notif_active);
		Assert.Equal("selected", Sprite("panel_pushnot_bg/panel_pushnot_bt"));
		Host.Command("key credits");
		Assert.Equal(-2000, GameManager.game_level_data.levelID);
		Host.Command("key quit");
		Assert.True(Application.quitRequested);
		Host.Command("key ok");
		// The menu counts as closed only after a frame has run.
		Host.Frames(1);
		Assert.False(MainMenu.IsMenuOpen("Menu.SettingsPanel"));
	}

	/// <summary>
	/// A numeric code is shown as it is and any other text shows as "0". "-redeemed-" hides the
	/// number and shows the redeemed label instead.
	/// </summary>
	[Theory]
	[InlineData("1234", "1234")]
	[InlineData("abc", "0")]
	[InlineData("-redeemed-", null)]
	public void PromoCodeShowsANumberOrRedeemed(string code, string shown)
	{
		Open(s => s.promo_code = code);
		Assert.Equal(shown != null, Shown("panel_promo_code/code_number"));
		Assert.Equal(shown == null, Shown("panel_promo_code/code_redeemed_lbl"));
		if (shown != null) Assert.Equal(shown, p.FindChild("panel_promo_code/code_number").GetComponent<TextMesh>().text);
	}

	[Fact]
	public void DraggingASliderMovesItsVolumeWithinZeroToOne()
	{
		Open(s => { s.sfxVol = 0.5f; s.musicVol = 0.5f; });
		// Pushes the user's 0.5 volumes into AudioManager so the drag starts from them.
		GameManager.UpdateMusicAndSFXConfiguration();
		// A drag of 0.2 raises the volume from 0.5 to 0.7, and the knob follows to 0.7 × 0.88 =
		// 0.616.
		Host.Command("drag settings_soundfx_scroll 0.2 0");
		Assert.Equal(0.7f, AudioManager.GetAudioCategoryValue("SFX"), 3);
		Assert.Equal(0.7f, u.sfxVol, 3);
		Assert.Equal(0.616f, Knob("panel_soundfx_bg"), 3);
		// Drags of 3 and -3 overshoot the range and clamp to 1 and 0.
		Host.Command("drag settings_soundfx_scroll 3 0");
		Assert.Equal(1f, u.sfxVol);
		Host.Command("drag settings_soundmusic_scroll -3 0");
		Assert.Equal(0f, AudioManager.GetAudioCategoryValue("Music"));
		Assert.Equal(0f, u.musicVol);
		Assert.Equal(0f, Knob("panel_soundmusic_bg"));
	}

	[Fact]
	public void LanguageButtonsTurnTheTextsOnScreenAndOthersFallBackToEnglish()
	{
		Open(s => { });
		TextMesh title = GameObject.Find("title").GetComponent<TextMesh>();
		Assert.Equal("Survive", title.text);
		Host.Command("key settings_lang_spanish_bt");
		Assert.Equal("spanish", u.user_language);
		Assert.Equal("Sobrevive", title.text);
		// Both language buttons share one action, so the button name picks the language; a name
		// that matches no language sets english.
		Host.Command("key lang_x");
		Assert.Equal("english", u.user_language);
		Assert.Equal("Survive", title.text);
	}

	[Fact]
	public void RemindersReplaceTheScheduledOnesOnlyWhenOn()
	{
		Open(s => s.push_notif_active = true);
		MutantNotification.scheduled.Add(new MutantNotification.MTNotification());
		// With reminders on, pausing replaces the placeholder with two reminders, due in 7 and 20
		// days.
		PlayerLoop.SendToAll("OnApplicationPause", true);
		Assert.Collection(MutantNotification.scheduled,
			n => { Assert.Equal(7, Math.Round((n.fireDate - DateTime.UtcNow).TotalDays)); Assert.StartsWith("Your enemies", n.alertBody); Assert.Equal("Play", n.alertAction); },
			n => { Assert.Equal(20, Math.Round((n.fireDate - DateTime.UtcNow).TotalDays)); Assert.StartsWith("We miss you", n.alertBody); });
		Host.Command("key panel_pushnot_bt");
		Assert.False(u.push_notif_active);
		MutantNotification.scheduled.Add(new MutantNotification.MTNotification());
		// With reminders off, quitting leaves the list as it was: the two reminders plus the new
		// placeholder.
		PlayerLoop.SendToAll("OnApplicationQuit");
		Assert.Equal(3, MutantNotification.scheduled.Count);
	}

	[Fact]
	public void SocialButtonsSignInAndOut()
	{
		Open(s => { });
		Host.Command("key panel_social_fb_bt");
		// Login and logout show only a frame after the press.
		Host.Frames(1);
		Assert.True(FB.IsLoggedIn);
		Assert.Equal("login", Sprite("panel_social_fb_bt"));
		Host.Command("key panel_social_fb_bt");
		Host.Frames(1);
		Assert.False(FB.IsLoggedIn);
		Assert.Equal("logout", Sprite("panel_social_fb_bt"));
	}
}
