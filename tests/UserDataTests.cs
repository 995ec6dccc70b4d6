/*
 * Checks the rules GameManager.UserData keeps for perks, relics, level records, daily souls and
 * gifts by setting fields on the current user and reading the results. It also checks the daily
 * kills panel that shows the souls state. Panel builds that panel's scene from the N and Kids
 * helpers, with one child group per day. Day checks one day's done marker and colors. Prices never
 * appear directly; they show only through their effect on coins.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using LevelRecord = GameManager.UserData.LevelRecord;

public class UserDataTests : GameTest
{
	/// <summary>
	/// Builds an object with one component; more is appended inside that component, so it must
	/// start with a comma.
	/// </summary>
	static string N(string n, string type, string more = "") { return "{'name':'" + n + "','components':[{'type':'" + type + "'" + more + "}]}"; }
	static string Kids(string n, string kids) { return "{'name':'" + n + "','children':[" + kids + "]}"; }

	static string Panel()
	{
		string s = "[{'name':'MainMenu','components':[{'type':'MainMenu'}],'children':[{'name':'Menu.DimLayer','active':false},"
			+ "{'name':'Menu.DailyKills','active':false,'components':[{'type':'MenuPanelDailyKills','okDayIconColor':{'r':1},'okDayTextColor':{'g':1},'currentDayIconColor':{'b':1},"
			+ "'currentDayTextColor':{'r':1,'g':1},'normalDayTextColor':{'a':0.5},'soulsDayIcons':['d1','d2','d3','d4','d5']}],'children':["
			+ Kids("souls_saved_panel", N("souls_bar_fill", "SpriteRenderer") + "," + N("souls_bar_day", "SpriteRenderer")) + "," + N("souls_saved_panel_lbl", "TextMesh") + ","
			+ N("souls_saved_timebar_lbl", "TextMesh") + "," + N("ok", "mUIButton", ",'but_name':'DailyKillAccept','but_action':'DailyKillAccept_click'");
		for (int d = 1; d <= 5; d++)
			s += "," + Kids("panel_day" + d + "_perk", N("day_perk_icon", "SpriteRenderer") + "," + N("panel_info_text", "TextMesh") + "," + Kids("panel_perk", N("i", "SpriteRenderer"))
				+ "," + Kids("panel_info_bg", N("b", "SpriteRenderer")) + "," + N("day_tittle", "TextMesh") + ",{'name':'day_perk_done'}");
		return (s + "]}]},{'name':'cam','tag':'MainCamera','components':[{'type':'Camera'}]}]").Replace('\'', '"');
	}

	static string Text(Transform p, string path) { return p.FindChild(path).GetComponent<TextMesh>().text; }
	static SpriteRenderer Sprite(Transform p, string path) { return (SpriteRenderer)p.FindChild(path).renderer; }

	/// <summary>
	/// The day's text color is checked on both the info background sprite and the day title.
	/// </summary>
	static void Day(Transform p, int d, bool done, Color icon, Color text)
	{
		string t = "panel_day" + d + "_perk/";
		Assert.Equal(done, p.FindChild(t + "day_perk_done").gameObject.activeSelf);
		Assert.Equal(icon, Sprite(p, t + "panel_perk/i").color);
		Assert.Equal(text, Sprite(p, t + "panel_info_bg/b").color);
		Assert.Equal(text, p.FindChild(t + "day_tittle").GetComponent<TextMesh>().color);
	}

	static LevelRecord Rec(int id, int points, int stars) { LevelRecord r = new LevelRecord(); r.level_id = id; r.points = points; r.stars = stars; return r; }

	[Fact]
	public void DailyKillsPanelShowsTheDaysTicksAndHides()
	{
		GameManager.UserData u = GameManager.game_user;
		// The extra half minute keeps the label at "3h 30m" while the test runs.
		u.souls_current_day = 2; u.souls = 10; u.next_souls_date = DateTime.Now.AddHours(3).AddMinutes(30.5);
		Transform p = Scene(Panel()).transform.FindChild("Menu.DailyKills");
		MainMenu.GoToMenu("Menu.DailyKills", false);
		// _LimitX is souls over target minus one: 10 / 40 - 1 = -0.75, and 40 / 40 - 1 = 0 further
		// down.
		Assert.Equal(-0.75f, Sprite(p, "souls_saved_panel/souls_bar_fill").material.GetFloat("_LimitX"), 4);
		// Both counts are padded to four digits, and 40 is the target for day 2.
		Assert.Equal("0010 / 0040", Text(p, "souls_saved_panel_lbl"));
		Assert.StartsWith("3h 30m ", Text(p, "souls_saved_timebar_lbl"));
		// The day icon is soulsDayIcons[day - 1].
		Assert.Equal("d2", Sprite(p, "souls_saved_panel/souls_bar_day").sprite.name);
		Assert.Equal("icon_daily_day3", Sprite(p, "panel_day3_perk/day_perk_icon").sprite.name);
		Assert.Equal("Gift: 50 coins", Text(p, "panel_day1_perk/panel_info_text"));
		Assert.Equal("tooltip.perk_none", GameManager.GetPerkTooltip("perk_none"));
		// A past day shows done with the ok colors and the current day shows the current colors. A
		// later day gets a clear icon and normalDayTextColor.
		Day(p, 1, true, Color.red, Color.green);
		Day(p, 2, false, new Color(0, 0, 1), new Color(1, 1, 0));
		Day(p, 5, false, new Color(0, 0, 0, 0), new Color(0, 0, 0, 0.5f));
		u.next_souls_date = DateTime.Now.AddHours(1).AddMinutes(10.5);
		Host.Frames(1);
		Assert.StartsWith("1h 10m ", Text(p, "souls_saved_timebar_lbl"));
		Host.Command("key DailyKillAccept");
		Host.Frames(1);
		Assert.False(MainMenu.IsMenuOpen("Menu.DailyKills"));

		// today's target met: the current day shows done
		u.saved_souls = 40;
		MainMenu.GoToMenu("Menu.DailyKills", false);
		Assert.Equal("0040 / 0040", Text(p, "souls_saved_panel_lbl"));
		Assert.Equal(0f, Sprite(p, "souls_saved_panel/souls_bar_fill").material.GetFloat("_LimitX"));
		Day(p, 2, true, Color.red, Color.green);
	}

	[Fact]
	public void GivePerkTakesGradesPricesLevelsAndGifts()
	{
		GameManager.UserData u = GameManager.game_user;
		u.coins = 250;
		Assert.False(u.GivePerk("perk_throw_judas")); // level 2 needed
		u.level = 2;
		Assert.True(u.GivePerk("perk_throw_judas"));
		// These two buys spend all 250 coins.
		Assert.True(u.GivePerk("perk_power_jesus"));
		Assert.Equal(0, u.user_coins);
		Assert.Equal(1, u.UserPerkGrade("perk_power_jesus"));
		Assert.True(u.GivePerk("perk_power_jesus", 0));
		Assert.Equal(0, u.UserPerkGrade("perk_power_jesus"));
		Assert.False(u.GivePerk("perk_power_jesus")); // grade 1 again: 150 coins needed
		Assert.False(u.GivePerk("no_such_perk"));
		// Gift perks pay out at once (100 coins, 1 star, a free weapon and the Coin relic) and
		// stay at grade 0.
		Assert.True(u.GivePerk("perk_gift_coins") && u.GivePerk("perk_gift_stars") && u.GivePerk("perk_gift_weapon") && u.GivePerk("perk_gift_relic"));
		Assert.Equal(100, u.user_coins);
		Assert.Equal(1, u.stars);
		Assert.Equal(1, u.free_weapon);
		Assert.True(u.HasRelic("Coin"));
		Assert.Equal(0, u.UserPerkGrade("perk_gift_coins"));
	}

	[Fact]
	public void RelicsAreBoughtGivenOnceAndMakeCollections()
	{
		GameManager.UserData u = GameManager.game_user;
		u.coins = 600;
		Assert.False(u.BuyRelic("Nope"));
		// No8Ball costs 500 of the 600 coins, leaving too few for Lamp. An unknown name and a
		// relic already held are both refused.
		Assert.True(u.BuyRelic("No8Ball"));
		Assert.False(u.BuyRelic("No8Ball"));
		Assert.False(u.BuyRelic("Lamp"));
		Assert.Equal(100, u.user_coins);
		Assert.False(u.HasRelic("Lamp"));
		Assert.True(u.GiveRelic("Chalice"));
		Assert.False(u.HasRelicCollection(0));
		// Lamp completes collection 0. GiveRelic costs nothing but refuses a relic already held.
		Assert.True(u.GiveRelic("Lamp"));
		Assert.False(u.GiveRelic("Lamp"));
		Assert.True(u.HasRelicCollection(0));
		Assert.False(u.HasRelicCollection(1));
	}

	[Fact]
	public void LevelRecordsKeepTheBestAndOpenLevels()
	{
		GameManager.UserData u = GameManager.game_user;
		Assert.True(GameManager.IsLevelOpen(0));
		Assert.False(GameManager.IsLevelOpen(4));
		u.SetLevelRecord(Rec(3, 500, 2));
		// Best points and best stars are kept separately, so the record mixes the 500 points of
		// the first run with the 3 stars of the second.
		u.SetLevelRecord(Rec(3, 300, 3));
		LevelRecord r = u.GetLevelRecord(3);
		Assert.Equal(new[] { 500, 3 }, new[] { r.points, r.stars });
		Assert.Single(u.levelRecords);
		// A record on a level opens the next one.
		Assert.True(GameManager.IsLevelOpen(4));
		Assert.False(GameManager.IsLevelOpen(5));
		Assert.False(GameManager.IsLevelOpen(-5));
		u.SetLevelRecord(Rec(5, 0, 1));
		Assert.True(GameManager.IsLevelOpen(-5)); // a bonus level opens with the level of its number
		Assert.False(GameManager.IsLevelOpen(-1000));
		Assert.False(GameManager.IsLevelOpen(-1001));
		// Levels -1000 and below open through perks instead of records; perk_chargeattack opens
		// only -1000.
		u.user_perks["perk_chargeattack"] = 0;
		Assert.True(GameManager.IsLevelOpen(-1000));
		Assert.False(GameManager.IsLevelOpen(-1001));
		Assert.False(GameManager.IsLevelOpen(-2000));
	}

	[Fact]
	public void SoulsDaysGiveTheirPerkAndCycle()
	{
		GameManager.UserData u = GameManager.game_user;
		u.next_souls_date = DateTime.Now.AddHours(1);
		u.saved_souls = 19;
		Assert.Equal(19, u.saved_souls);
		// 20 meets day 1's target: souls becomes -1 and day 1's 50-coin gift is paid. Lower values
		// set afterwards read back as the target.
		u.saved_souls = 20;
		Assert.Equal(-1, u.souls);
		Assert.Equal(50, u.user_coins);
		u.saved_souls = 5;
		Assert.Equal(20, u.saved_souls);
		u.next_souls_date = DateTime.Now.AddSeconds(-1);
		Assert.Equal(2, u.SoulsCurrentDay());
		Assert.Equal(0, u.souls);
		// Once next_souls_date passes with the target met, the day advances, souls resets and the
		// next date is tomorrow at 15:00.
		Assert.Equal(DateTime.Today.AddDays(1).AddHours(15), u.next_souls_date);
		u.next_souls_date = DateTime.Now.AddSeconds(-1);
		Assert.Equal(1, u.SoulsCurrentDay()); // a day missed starts over
		u.GiveRelic("No8Ball");
		// Meeting day 5 and passing its date wraps to day 1 and grants perk_daily_day5.
		u.souls_current_day = 5; u.souls = -1; u.next_souls_date = DateTime.Now.AddSeconds(-1);
		Assert.Equal(1, u.SoulsCurrentDay());
		Assert.Equal(0, u.UserPerkGrade("perk_daily_day5"));
	}

	[Fact]
	public void GiftsCoinsMiraclesAndFriends()
	{
		// a free gift of level 1, below the user's level, on a perk of one grade
		File.WriteAllText(Directory.CreateDirectory(Path.Combine(dataPath, "configs/perks")).FullName + "/perk_late.json",
			"{\"name\":\"perk_late\",\"perk_grades\":[{\"level\":1,\"effectAccumType\":\"Gift\",\"effects\":{\"coins\":10}}]}");
		GameManager.UserData u = GameManager.game_user;
		u.level = 3;
		string[] all = null;
		// Runs on a background thread with a five-second join, so a hang fails the test instead of
		// blocking it.
		Thread run = new Thread(() => all = GameManager.GetGiftImprovement(100)) { IsBackground = true };
		run.Start();
		Assert.True(run.Join(5000));
		// The level 1 gift, below the user's level 3, is granted during the call.
		Assert.Equal(0, u.UserPerkGrade("perk_late"));
		Assert.Contains("perk_gift_coins", all);
		Assert.DoesNotContain("perk_throw_jesus", all);
		Assert.DoesNotContain("perk_power_jesus", all);
		// Every perk offered has a free next grade.
		Assert.All(all, g => Assert.Equal(0, GameManager.GetPerkGrade(g, u.UserPerkGrade(g) + 1).price));
		string[] two = GameManager.GetGiftImprovement(2);
		Assert.Equal(2, two.Distinct().Count());

		u.coins = 30;
		// user_coins stops at zero: 30 - 50 gives 0.
		u.user_coins -= 50;
		Assert.Equal(0, u.user_coins);

		u.WorkMiracle(7); u.WorkMiracle(7);
		// Working the same miracle twice records it once.
		Assert.Equal(new[] { 7 }, u.miracles_worked);

		// Friends are unique by service and id, and cleaning removes a single service.
		u.AddSocialFriend("facebook", "a"); u.AddSocialFriend("facebook", "a"); u.AddSocialFriend("steam", "a");
		Assert.Equal(2, u.social_friends.Count);
		u.CleanSocialFriends("facebook");
		Assert.Equal("steam", u.social_friends.Single().service);
	}
}
