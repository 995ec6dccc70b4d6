/*
 * Runs the level-flow menus against one JSON scene: retry from the pause panel, the Continue
 * countdown and its coin payment, the Game Over and Pause panels with their objective rows, the
 * bonus level prize, and the charge button. Open builds the scene, loads a level's data and routes
 * FlurryAgent events into a dictionary, so analytics can be asserted by event name. Time moves
 * only through Host.Frames or PlayerLoop.RunFrame, and buttons are pressed by but_name through
 * Host.Command("key ..."), so every expectation is stated in frames and key names.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests : GameTest
{
	/// <summary>
	/// T and S are component snippets for a TextMesh and a SpriteRenderer; C, G and P are the path
	/// prefixes of the Continue, GameOver and BonusEndPrize panels under the root.
	/// </summary>
	const string T = "{'type':'TextMesh'}", S = "{'type':'SpriteRenderer'}", C = "Menu.Continue/", G = "Menu.GameOver/", P = "Menu.BonusEndPrize/";

	// An object in the asset format; menus ("Menu.X") start closed.
	static string O(string name, string comps = "", params string[] kids)
	{
		// comps and kids are pasted in raw, so they must already use single quotes; the quotes are
		// swapped only on the assembled scene, or by the caller as in the charge test.
		return "{'name':'" + name + "'," + (name.StartsWith("Menu.") ? "'active':false," : "") + "'components':[" + comps + "],'children':[" + string.Join(",", kids) + "]}";
	}

	static string B(string name, string but, string action, params string[] kids)
	{
		// but is the key name that Host "key" commands press, and action is the click handler the
		// button sends.
		return O(name, "{'type':'mUIButton','but_name':'" + but + "','but_action':'" + action + "'}", kids);
	}

	static string Over(string name)
	{
		// GameOver and GamePause share this layout, so the same key names reach whichever of them
		// is open. panel_objective_info is the template row, with a 2 by 1 box, that the panel
		// copies into objective_N rows; its height of 1 gives the 1.09 row spacing checked below.
		return O(name, "{'type':'MenuPanelGameOver'}", O("panel_title", T), O("panel_lbl", T), O("panel_score", "", O("score_num", T)),
			B("panel_bt_retry", "retry", "GameOverRetry_click"), B("c", "over_continue", "GameOverContinue_click"),
			B("r", "resume", "GameOverResume_click"), B("s", "settings", "GameOverSettings_click"),
			O("panel_objective_list", "", O("panel_objective_info", "{'type':'mUILayout'},{'type':'Box2D','box_rect':{'width':2,'height':1}}",
				O("mission_description", T), O("mission_done"), O("mission_fail"), O("mission_bg", S),
				string.Join(",", "ul dl ur dr".Split(' ').Select(c => O("mission_bg_corner_" + c, S))))));
	}

	/// <summary>
	/// MainMenu holds the empty menus in the list, both Over panels, Continue and BonusEndPrize,
	/// whose Animator fires OnShow 0.5 into base.show; a MainCamera object follows.
	/// </summary>
	static readonly string scene = ("[" + O("MainMenu", "{'type':'MainMenu'}",
		string.Join(",", "DimLayer DimLayerBonus CoinCounter StarCounter CoinShop SettingsPanel MapGalilea JudasProfile".Split(' ').Select(m => O("Menu." + m))),
		Over("Menu.GameOver"), Over("Menu.GamePause"),
		O("Menu.Continue", "{'type':'MenuPanelContinue'}", O("panel_ilust_jesus", "{'type':'Animator'}"), O("panel_ilust_judas", "{'type':'Animator'}"),
			O("panel_time_lbl", T), B("panel_continue_bt", "yes", "ContinueYes_click", O("but_subtext", T))),
		O("Menu.BonusEndPrize", "{'type':'MenuPanelBonusEndPrize'},{'type':'Animator','states':[{'name':'base.show','events':[{'function':'OnShow','time':0.5}]}]}",
			O("panel_bonusprice", "", O("perk_icon", S), O("bonus_price_lbl", T)), O("panel_stars", "", O("star_0"), O("star_1"), O("star_2")),
			B("bt", "bonus_continue", "BonusPrizeContinue_click")))
		+ ",{'name':'cam','tag':'MainCamera','components':[{'type':'Camera'}]}]").Replace('\'', '"');

	GameObject root;
	/// <summary>
	/// Keyed by event name, with each new event of a name replacing the last.
	/// </summary>
	readonly Dictionary<string, Dictionary<string, string>> events = new Dictionary<string, Dictionary<string, string>>(); // the last of each

	void Open(int level)
	{
		root = Scene(scene);
		GameManager.current_level_data = GameManager.GetLevelData(level);
		// Open adds one more handler on each call.
		FlurryAgent.SendEventFunction += (n, p) => events[n] = p;
	}

	Transform At(string p) { return root.transform.Find(p); }
	string Text(string p) { return At(p).GetComponent<TextMesh>().text; }
	/// <summary>
	/// At(p) is tested first, so a missing object reads as off instead of throwing.
	/// </summary>
	bool On(string p) { return At(p) && At(p).gameObject.activeSelf; }
	/// <summary>
	/// Reads the Continue panel's countdown label.
	/// </summary>
	string Left() { return Text(C + "panel_time_lbl"); }

	/// <summary>
	/// The first retry has no level_01.json in dataPath, so nothing loads and the pause panel stays
	/// open; once the file exists, retry shows loading and replaces the level.
	/// </summary>
	[Fact]
	public void RetryLoadsAndRunsTheLevelWithTheStartCharacterIfItsSceneExists()
	{
		Open(0);
		GameManager.UserData user = GameManager.game_user;
		user.levelRecords.Add(new GameManager.UserData.LevelRecord { level_id = 0 });
		user.user_perks["perk_power_jesus"] = 1;
		user.CachePerksEffects();
		LevelManager.char_begin_level = 1;
		LevelManager.level_points = LevelManager.level_coins = 50;
		Time.timeScale = 0f; // retried from the pause panel
		MainMenu.GoToMenu("Menu.GamePause", false);
		Host.Command("key retry");
		Assert.True(On("Menu.GamePause"));
		Assert.False(MainMenu.IsLoadingOpen());

		File.WriteAllText(Path.Combine(dataPath, "level_01.json"), "{\"name\":\"Player\"}");
		// An object from the previous level, which the load is expected to destroy.
		GameObject old = new GameObject("GameUI");
		// char_selected is 0 here and char_begin_level is 1, so the final check shows that retry
		// starts with the level's start character.
		user.char_selected = 0;
		Host.Command("key retry");
		Assert.True(MainMenu.IsLoadingOpen());
		Assert.True(On("Menu.GamePause")); // left once loading shows
		Host.Frames(5);
		Assert.False(MainMenu.IsMenuOpen() || MainMenu.IsLoadingOpen());
		Assert.True(old == null);
		// Expected after the load: the player from the file, time running again, one play
		// recorded, three pooled objects, points and coins reset, 60 seconds on the clock,
		// character 1 and power 10 with perk_power_jesus at level 1.
		Assert.Equal(new object[] { "Player", 1f, 1, 3, 0, 0, 60f, 1, 10f }, new object[] { LevelManager.game_player.name, Time.timeScale, user.GetLevelRecord(0).times_played,
			GameObject.Find("PoolManager").transform.childCount, LevelManager.level_points, LevelManager.level_coins, LevelManager.level_time_remaining,
			user.char_selected, LevelManager.game_player_model.GetFloat("power") });
	}

	/// <summary>
	/// With character 1 the Judas illustration shows, and the button's subtext gives the price of
	/// 20.
	/// </summary>
	[Fact]
	public void ContinueCountsDownAfterASecondThenEnds()
	{
		Open(0);
		GameManager.game_user.char_selected = 1;
		MainMenu.GoToMenu("Menu.Continue", false);
		Assert.True(On(C + "panel_ilust_judas") && !On(C + "panel_ilust_jesus"));
		Assert.Equal("20", Text(C + "panel_continue_bt/but_subtext"));
		Host.Frames(25);
		Assert.Equal("9", Left());
		Host.Frames(10);
		Assert.Equal("8", Left());
		// 285 frames in, no level_continue event has been sent; 20 frames later the panel has sent
		// NO and given way to Game Over.
		Host.Frames(250);
		Assert.False(events.ContainsKey("level_continue"));
		Host.Frames(20);
		Assert.Equal("NO", events["level_continue"]["continue"]);
		Assert.True(On("Menu.GameOver"));
		Assert.False(On("Menu.Continue"));
	}

	[Fact]
	public void ContinueShortOfCoinsWaitsForTheShopThenPaysAndResumes()
	{
		Open(0);
		GameManager.UserData user = GameManager.game_user;
		// 5 coins are short of the 20 the continue costs, so yes opens the coin shop instead of
		// paying.
		user.coins = 5;
		Time.timeScale = 0f;
		LevelManager.is_level_ended = true;
		MainMenu.GoToMenu("Menu.Continue", false);
		Host.Frames(40);
		Host.Command("key yes");
		string shown = Left();
		Assert.True(On("Menu.CoinShop"));
		// While the shop is open the countdown holds its value, even over 400 frames.
		Host.Frames(400);
		Assert.True(On("Menu.Continue"));
		Assert.Equal(shown, Left());

		MainMenu.HideMenu("Menu.CoinShop");
		// 31 frames after the shop closes are enough for the label to drop by one.
		Host.Frames(31);
		Assert.Equal((int.Parse(shown) - 1).ToString(), Left());
		user.coins = 100;
		// With 100 coins, yes pays the 20 (100 to 80) and sends both buy_done and a YES
		// level_continue.
		Host.Command("key yes");
		Assert.Equal(80, user.coins);
		Assert.Equal("100", events["buy_done"]["coins_earned"]);
		Assert.Equal("YES", events["level_continue"]["continue"]);
		Host.Frames(31);
		Assert.False(MainMenu.IsMenuOpen());
		Assert.False(LevelManager.is_level_ended);
		Assert.Equal(1f, Time.timeScale);
	}

	/// <summary>
	/// Yes is tapped 10 frames in, before the countdown has started; once the shop closes it still
	/// counts down, reading 7 after 60 frames.
	/// </summary>
	[Fact]
	public void ContinueTappedInItsFirstSecondShortOfCoinsCountsDownOnceTheShopCloses()
	{
		Open(0);
		GameManager.game_user.coins = 5;
		MainMenu.GoToMenu("Menu.Continue", false);
		Host.Frames(10);
		Host.Command("key yes");
		MainMenu.HideMenu("Menu.CoinShop");
		Host.Frames(60);
		Assert.Equal("7", Left());
	}

	/// <summary>
	/// Level index 3 is titled Level 4. Its coin objective fails at 20 of 26 coins and its score
	/// objective passes at 1600. The failed row's background red is 216/255 and the passed row's is
	/// 166/255, and the rows stack 1.09 apart at the same x.
	/// </summary>
	[Fact]
	public void GameOverStacksObjectiveRowsAndADuelShowsOneFailedRound()
	{
		Open(3);
		LevelManager.level_coins = 20;
		LevelManager.level_points = 1600;
		MainMenu.GoToMenu("Menu.GameOver", false);
		Host.Frames(1);
		string list = G + "panel_objective_list/", r0 = list + "objective_0/", r1 = list + "objective_1/";
		Assert.Equal("Level 4 GAME OVER Get 20/26 coins Score 1600 points", string.Join(" ", Text(G + "panel_title"),
			Text(G + "panel_lbl"), Text(r0 + "mission_description"), Text(r1 + "mission_description")));
		Assert.Equal(new[] { false, true, true, false, false, true }, new[] { On(r0 + "mission_done"), On(r0 + "mission_fail"),
			On(r1 + "mission_done"), On(r1 + "mission_fail"), On(list + "panel_objective_info"), On(G + "panel_bt_retry") });
		Assert.Equal(216f / 255f, At(r0 + "mission_bg").GetComponent<SpriteRenderer>().color.r, 4);
		Assert.Equal(166f / 255f, At(r1 + "mission_bg_corner_dr").GetComponent<SpriteRenderer>().color.r, 4);
		Vector3 a = At(r0 + "mission_bg").position, b = At(r1 + "mission_bg").position;
		Assert.Equal(a.x, b.x, 4);
		Assert.Equal(a.y - 1.09f, b.y, 4); // 0.09 under the row above (height 1)
		Assert.Equal("KO", events["level_ended"]["completed"]);
		Assert.True(On(G + "panel_score"));

		MainMenu.LeaveMenus(false);
		// Level 9 shows one objective, "Win 3 rounds", on the template row itself, marked failed;
		// no objective_0 row is made and retry is hidden.
		GameManager.current_level_data = GameManager.GetLevelData(9);
		MainMenu.GoToMenu("Menu.GameOver", false);
		Host.Frames(1);
		string t = list + "panel_objective_info/";
		Assert.Equal("Win 3 rounds", Text(t + "mission_description"));
		Assert.Equal(new[] { true, false, true, false, false }, new[] { On(list + "panel_objective_info"), On(t + "mission_done"), On(t + "mission_fail"),
			At(list + "objective_0"), On(G + "panel_bt_retry") });
	}

	/// <summary>
	/// Pause shows no fail marks and sends no level_ended. Resume closes every menu, sets the depth
	/// block to -100 and restores the time scale. over_continue on the pause panel abandons the
	/// level and leads to Menu.JudasProfile.
	/// </summary>
	[Fact]
	public void PauseShowsNoFailMarksAndResumesOpensSettingsOrAbandons()
	{
		Open(3);
		LevelManager.level_coins = LevelManager.level_points = 0;
		Time.timeScale = 0f;
		MainMenu.GoToMenu("Menu.GamePause", false);
		string list = "Menu.GamePause/panel_objective_list";
		Assert.Equal("PAUSE", Text("Menu.GamePause/panel_lbl"));
		Assert.False(On(list + "/objective_0/mission_fail") || On(list + "/objective_1/mission_fail"));
		Assert.False(events.ContainsKey("level_ended"));
		Host.Command("key settings");
		Assert.True(On("Menu.SettingsPanel"));
		Host.Command("key resume");
		Assert.False(MainMenu.IsMenuOpen());
		Assert.Equal(-100, InputTouchManager.GetDepthBlock());
		Assert.Equal(1f, Time.timeScale);

		MainMenu.GoToMenu("Menu.GamePause", false);
		Host.Frames(1);
		Assert.Equal(3, At(list).childCount); // template + 2 rows
		Host.Command("key over_continue");
		Assert.Equal("Abandoned", events["level_ended"]["completed"]);
		WaitFor(() => MainMenu.IsMenuOpen("Menu.JudasProfile"));
	}

	[Fact]
	public void BonusPrizeGivesAPerkAndRecordsStarsShownAfterTheShow()
	{
		// -5 is a bonus level. With duel_score_zombie at 1, its record gets 2 stars, and exactly
		// one of its bonusPerksGifts is granted, with its localised name on the label.
		Open(-5);
		LevelManager.duel_score_zombie = 1;
		string star = P + "panel_stars/star_";
		MainMenu.GoToMenu("Menu.BonusEndPrize", false);
		string perk = GameManager.current_level_data.bonusPerksGifts.Single(p => GameManager.game_user.user_perks.ContainsKey(p));
		Assert.Equal(LocalizationManager.GetText("name." + perk), Text(P + "panel_bonusprice/bonus_price_lbl"));
		Assert.Equal(2, GameManager.game_user.GetLevelRecord(-5).stars);
		// The bonus dim layer is used instead of the plain one, and no star shows until the
		// Animator's OnShow fires.
		Assert.Equal(new[] { true, false, false }, new[] { On("Menu.DimLayerBonus"), On("Menu.DimLayer"), On(star + 0) });
		Host.Frames(20);
		Assert.Equal(new[] { true, true, false }, new[] { On(star + 0), On(star + 1), On(star + 2) });
		Host.Command("key bonus_continue");
		WaitFor(() => MainMenu.IsMenuOpen("Menu.JudasProfile"));
	}

	[Fact]
	public void ChargeFillsOverTheModelTimeAndEmptiesOnZero()
	{
		Open(0);
		GameManager.game_user.user_perks["perk_chargeattack"] = 0; // special.charge_time 8
		GameManager.game_user.CachePerksEffects();
		new GameObject("Player");
		LevelManager.BeginNewLevel();
		// O's output is a single object, not an array, so the quotes are swapped here.
		GameObject go = Scene(O("charge", "{'type':'UIChargeButton','chargeValueName':'special.charge','blinkColor':{'r':1}},{'type':'mUIButton'}",
			O("sprites", "", O("b_charge_sprite", S))).Replace('\'', '"'));
		mUIButton but = go.GetComponent<mUIButton>();
		ModelInfo model = LevelManager.game_player_model;
		// Runs frames until the button turns active and returns their count, capped at 1000. It
		// then holds the button full for 60 frames and zeroes special.charge; the button must be
		// inactive one frame later.
		System.Func<int> fill = () => {
			int n = 0;
			do { PlayerLoop.RunFrame(); n++; } while (!but.IsActive() && n < 1000);
			Host.Frames(60);
			model.SetFloat("special.charge", 0f);
			PlayerLoop.RunFrame();
			Assert.False(but.IsActive());
			return n;
		};
		// About 240 frames at the perk's charge_time, 180 once special.charge_speedup is 0.25, and
		// 30 with charge_time 0.5; the small ranges allow for the frame on which the button turns
		// active.
		Assert.InRange(fill(), 238, 242);
		model.SetFloat("special.charge_speedup", 0.25f);
		Assert.InRange(fill(), 178, 182);
		model.SetFloat("special.charge_time", 0.5f);
		Assert.InRange(fill(), 29, 31);
	}
}
