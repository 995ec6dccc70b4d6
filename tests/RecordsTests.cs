/*
 * Exercises the level record strip and the end-game screen against the test data server and the
 * steam social platform. Helpers build both scenes as JSON, seed server profiles that other
 * players' records come from, sign the local steam user in with a friends list, and capture Debug
 * output to see which social window a button opens. User must run first in each test, since it
 * waits for the game user's synced id; the strip tests then wait on SocialManager.scoreBoards
 * before building the strip.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;
using WeldaTor.Social;
using Xunit;

public class RecordsTests : GameTest
{
	static string N(string n, string comps, string kids = "") { return "{'name':'" + n + "','components':[" + comps + "],'children':[" + kids + "]}"; }
	/// <summary>
	/// Labels start as "-", so a label the panel never fills still reads as -.
	/// </summary>
	static string T(string n) { return N(n, "{'type':'TextMesh','text':'-'},{'type':'mUILayout'}"); }
	/// <summary>
	/// Host "key a" presses the button, which sends a + "_click".
	/// </summary>
	static string B(string n, string a) { return N(n, "{'type':'SkeletalSpriteOverride'},{'type':'mUILayout'},{'type':'mUIButton','but_name':'" + a + "','but_action':'" + a + "_click'}"); }
	static string Own(string more) { return "{'name':'own_record_panel','children':[" + T("menu_records_own_name") + "," + T("menu_records_own_pts") + more + "]}"; }
	/// <summary>
	/// A camera orthographicSize of 1 gives a view 2 high, the view that the scroll limits below
	/// subtract.
	/// </summary>
	static string Root(string menus) { return ("[" + N("MainMenu", "{'type':'MainMenu'}", menus) + ",{'name':'cam','tag':'MainCamera','components':[{'type':'Camera','orthographicSize':1}]}]").Replace('\'', '"'); }

	/// <summary>
	/// record_panel_tmpl is the row template copied for each board entry; menu_records_inside is
	/// scaled to fit the content.
	/// </summary>
	static readonly string strip = Root(N("Menu.RecordStrip", "{'type':'MenuPanelRecordStrip'},{'type':'Animator','states':[{'name':'base.show','events':[{'function':'OnShow'}]}]}",
		N("record_strip", "{'type':'mUILayout'},{'type':'Box2D'},{'type':'mUITouchAxis','axis_name':'record_strip_scroll'}", B("panel_social_fb_bt", "RecordsSocialFB") + ","
		+ B("panel_social_gc_bt", "RecordsSocialGC") + "," + Own("," + T("menu_records_own_pos") + "," + B("post_record_bt", "PostOwnRecord")) + ",{'name':'friend_records','children':["
		+ N("record_panel_tmpl", "{'type':'mUILayout'}", T("menu_records_pos") + "," + T("menu_records_name") + "," + T("menu_records_pts")) + "]},{'name':'menu_records_inside'}")));

	/// <summary>
	/// CoinCounter and StarCounter start at z -2, and the end screen cycles the phrase codes a, b
	/// and c.
	/// </summary>
	static readonly string end = Root("{'name':'Menu.NotifRelicCollection','active':false},{'name':'Menu.CoinCounter','position':{'z':-2},'children':[" + B("coin_buy_bt", "CoinBuy")
		+ "]},{'name':'Menu.StarCounter','position':{'z':-2}},{'name':'Menu.EndGameScreen','active':false,'components':[{'type':'MenuPanelEndGameScreen','phraseCodes':['a','b','c']}],'children':[" + Own("") + "," + T("end_phrase_lbl") + "," + B("n", "NextPhrase") + "," + B("c", "EndScreenContinue") + "," + B("p", "EndScreenPostFB") + "]}");

	static Transform Strip() { return Scene(strip).transform.FindChild("Menu.RecordStrip/record_strip"); }
	static string Text(Transform p, string path) { return p.FindChild(path).GetComponent<TextMesh>().text; }
	/// <summary>
	/// Joins the own-record labels named in names with spaces, so "name pts" reads the name and the
	/// points.
	/// </summary>
	static string Own(Transform p, string names) { return string.Join(" ", Array.ConvertAll(names.Split(' '), n => Text(p, "own_record_panel/menu_records_own_" + n))); }
	static bool Active(Transform p, string path) { return p.FindChild(path).gameObject.activeSelf; }
	static GameManager.UserData.LevelRecord Rec(int id, int points) { return new GameManager.UserData.LevelRecord { level_id = id, points = points, stars = 1 }; }

	// the synced id keys the player's own board entry
	static GameManager.UserData User() { WaitFor(() => GameManager.game_user._id != "0"); return GameManager.game_user; }

	static SocialLocalUser SignIn(params string[] friends)
	{
		// Friends are given as "id:userName" strings and split at the colon.
		SocialLocalUser s = (SocialLocalUser)SocialManager.GetPlatform("steam").localUser;
		foreach (string f in friends) s.friendList.Add(new SocialProfile { id = f.Split(':')[0], userName = f.Split(':')[1] });
		SocialManager.AuthenticatedService("steam");
		return s;
	}

	// a player that the data server knows, with a record on a level and a steam login
	static void Player(string oid, string steam_id, int level, int points)
	{
		// Seeds a server profile whose level record and steam login the board picks up, holding
		// the server lock.
		lock (server) server.profiles[oid] = JsonNode.Parse("{\"levelRecords\":[{\"level_id\":" + level + ",\"points\":" + points
			+ "}],\"social_logins\":[{\"service\":\"steam\",\"id\":\"" + steam_id + "\"}]}").AsObject();
	}

	static SocialManager.MutantScore Score(int points, string id)
	{
		// Builds a board entry tied to a steam id, for replacing an entry in place.
		return new SocialManager.MutantScore { points = points, logins = { new GameManager.UserData.SocialUserInfo { service = "steam", id = id } } };
	}

	static string Rows(Transform p)
	{
		string s = "";
		// Only active rows are read, so the hidden template and the hidden rows drop out.
		foreach (Transform r in p.FindChild("friend_records"))
			if (r.gameObject.activeSelf) s += Text(r, "menu_records_pos") + " " + Text(r, "menu_records_name") + " " + Text(r, "menu_records_pts") + ";";
		return s;
	}

	static string Log(string command)
	{
		// Lifts the stub Debug's quiet flag and redirects Console.Error only around the one
		// command, restoring both afterwards.
		TextWriter old = Console.Error, w = new StringWriter();
		Console.SetError(w); UnityEngine.Debug.quiet = false;
		Host.Command(command);
		Console.SetError(old); UnityEngine.Debug.quiet = true;
		return w.ToString();
	}

	[Fact]
	public void RecordStripShowsTheServersBoardOfFriendsRankAndSignsIn()
	{
		GameManager.UserData u = User();
		// px's steam id x is not a friend, so px stays off the board. The player's 500 ranks
		// second between Ann's 900 and Bob's 300, and names are cut at a space or an underscore:
		// "Ann Lee" becomes Ann and Bob_Smith becomes Bob.
		Player("p2", "f2", 2, 300); Player("p1", "f1", 2, 900); Player("px", "x", 2, 700);
		u.SetLevelRecord(Rec(2, 500));
		SocialLocalUser s = SignIn("f1:Ann Lee", "f2:Bob_Smith");
		WaitFor(() => SocialManager.scoreBoards.Count > 2 && SocialManager.scoreBoards[2].scores.Exists(s => s.points == 900));
		MainMenu.last_selected_level = 2;
		Transform p = Strip();
		Host.Frames(2);
		Assert.Equal("Steam 500 2", Own(p, "name pts pos"));
		Assert.Equal("1 Ann 900;2 Judas 500;3 Bob 300;", Rows(p));
		Assert.True(Active(p, "panel_social_fb_bt") && Active(p, "panel_social_gc_bt"));
		Assert.Equal(138f, p.FindChild("menu_records_inside").localScale.y, 3);

		// scrolls within -0.4 and the box height 13.8 less the view 2
		foreach (float[] v in new[] { new[] { 1f, 0.6f }, new[] { 100f, 11.8f }, new[] { -100f, -0.4f } })
		{
			Input.SetAxis("record_strip_scroll.y", v[0]);
			Host.Frames(1);
			Assert.Equal(v[1], p.GetComponent<mUILayout>().offsetValue_y, 3);
		}

		// Pressing the FB button hides it, as checked after the logs.
		Host.Command("key RecordsSocialFB");
		Assert.Contains("steam_user leaderboard UI", Log("key RecordsSocialGC"));
		Assert.Contains("steam post window", Log("key PostOwnRecord"));
		Assert.False(Active(p, "panel_social_fb_bt"));

		((SocialProfile)s.friendList[1]).userName = "_"; // a name of separators only
		// Turning the panel off and on rebuilds the rows; a name of separators only is kept whole.
		p.parent.gameObject.SetActive(false); p.parent.gameObject.SetActive(true);
		Host.Frames(1);
		Assert.Equal("1 Ann 900;2 Judas 500;3 _ 300;", Rows(p));
	}

	[Fact]
	public void RecordStripSignedInAtLaunchOneRowOrNoRank()
	{
		GameManager.UserData u = User();
		u.SetLevelRecord(Rec(1, 300));
		MainMenu.last_selected_level = 1;
		Transform p = Strip();
		// With only the player on the board, the own panel shows rank 1 and no row is shown.
		Assert.Equal("Steam 1", Own(p, "name pos"));
		Assert.Equal("", Rows(p)); // the player's row alone is hidden
		Assert.Equal((2f - 0.8111102f) * 36f, p.FindChild("menu_records_inside").localScale.y, 3);
		Assert.True(Active(p, "panel_social_gc_bt") && Active(p, "own_record_panel/post_record_bt"));

		// signing in twice keeps one login and the friends once
		SignIn("f1:Ann");
		SignIn().userName = "";
		Assert.Equal("steam_user", Assert.Single(u.social_logins).id);
		Assert.Equal("f1", Assert.Single(u.social_friends).id);

		// the current level's board without the player: no rank; an empty name reads JUDAS
		SocialManager.UpdateOwnScore(4, 0);
		SocialManager.scoreBoards[4].scores[0] = Score(10, "f1");
		GameManager.current_level_data = GameManager.GetLevelData(4);
		MainMenu.LeaveMenus(false);
		MainMenu.GoToMenu("Menu.RecordStrip", false);
		Assert.Equal("JUDAS 0 --", Own(p, "name pts pos"));
	}

	[Fact]
	public void EndGameScreenShowsTotalsPhrasesAndGoesOn()
	{
		GameManager.UserData u = User();
		SignIn();
		// The total of 150 comes from levels 0 and 49 only; the 1000 on bonus level -5 is not
		// counted.
		u.SetLevelRecord(Rec(0, 100)); u.SetLevelRecord(Rec(49, 50)); u.SetLevelRecord(Rec(-5, 1000));
		u.GiveRelic("Chalice"); u.GiveRelic("Lamp"); u.GiveRelic("No8Ball");
		Transform root = Scene(end).transform, p = root.FindChild("Menu.EndGameScreen"), coins = root.FindChild("Menu.CoinCounter");
		Func<string> state = () => coins.localPosition.z + " " + root.FindChild("Menu.StarCounter").localPosition.z + " " + coins.FindChild("coin_buy_bt").GetComponent<mUIButton>().IsActive() + " " + MainMenu.blockInput;
		MainMenu.showEndGameScreen = true;
		GameManager.TryNotifEndGame();
		// With the screen up, both counters sit at z 0, the coin buy button is off and menu input
		// is blocked.
		Assert.Equal("0 0 False True", state());
		Assert.Equal("Steam 150", Own(p, "name pts"));
		string shown = Text(p, "end_phrase_lbl");
		Host.Command("key NextPhrase");
		// The two phrases shown one after the other must form part of "abca", so NextPhrase steps
		// through the codes in order and wraps.
		Assert.Contains(shown + Text(p, "end_phrase_lbl"), "abca"); // keys without texts read as themselves
		Assert.Contains("steam post window", Log("key EndScreenPostFB"));

		Host.Command("key EndScreenContinue");
		Host.Frames(1);
		// Continuing puts the counters back at -2, turns the buy button on again and unblocks
		// input.
		Assert.Equal("-2 -2 True False", state());
		Assert.False(MainMenu.IsMenuOpen("Menu.EndGameScreen"));
		Assert.True(MainMenu.IsMenuOpen("Menu.NotifRelicCollection")); // TryNotifRelic gave the collection's perk
	}
}
