/*
 * Starts the game through Host as a player would and checks what start-up produces. It expects a
 * user id and promo code obtained in the background, the menus opened after the splash, and an
 * encrypted user file. On a second start it expects the same user with one more session. The other
 * classes set user state, drive GameManager.LoadMenu and check which notification opens and what
 * it awards. They also cover the saved-user round trip, language lookup and newer server configs.
 * Every read or change of server state here takes the lock on server.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	/// <summary>
	/// Counts logged events with the given eventID while holding the same lock that guards the
	/// server's other state.
	/// </summary>
	static int Events(string id) { lock (server) return server.eventLog.Count(e => e["eventID"] == id); }

	[Fact]
	public void StartReachesTheMenuSyncsAndSavesTheUser()
	{
		Host.Start(null, null);
		Host.Command("key space");
		// One press during the splash animation does not leave it; the second press, after 50
		// frames, does.
		Assert.True(MainMenu.IsMenuOpen("Menu.SplashScreen")); // the splash animation is not over yet
		// "0" is the id of a user with no server id yet, as the fresh user made from an unreadable
		// file shows.
		WaitFor(() => GameManager.game_user._id != "0");
		string id = GameManager.game_user._id;
		Assert.Matches("^[0-9]+$", GameManager.game_user.promo_code);
		Host.Frames(50);
		Host.Command("key space");
		WaitFor(() => !MainMenu.IsLoadingOpen());
		// The first line of Host.Screen lists the open menus.
		Assert.Equal("menus: Menu.MapGalilea, Menu.CoinCounter, Menu.StarCounter, Menu.ProfileButton, Menu.SettingsButton, Menu.SoulsBar",
			Host.Screen().Split('\n')[0]);
		Assert.False(Host.Command("quit"));
		string file = Path.Combine(dataPath, "FoJ_user.json");
		// The id must not appear as plain text in the saved file.
		Assert.DoesNotContain(id, File.ReadAllText(file)); // stored encrypted

		// second start: the same user, one session more, announced with its id
		int sessions = GameManager.game_user.num_sessions;
		// Resets the player loop so the next Host.Start runs as a new launch, which reads back the
		// saved user.
		PlayerLoop.Reset();
		int before = Events("session_init");
		Host.Start(null, null);
		Assert.Equal(id, GameManager.game_user._id);
		Assert.Equal(sessions + 1, GameManager.game_user.num_sessions);
		WaitFor(() => Events("session_init") > before);
	}
}

// The notifications after the menu loads, in GameManager's order.
public class MenuChainTests : GameTest
{
	/// <summary>
	/// Waits for the loading screen to close and then two more frames, which gives the notification
	/// chain time to open its panels.
	/// </summary>
	static void LoadMenu(bool with_profile = false)
	{
		Host.Start(null, null);
		GameManager.LoadMenu(with_profile);
		WaitFor(() => !MainMenu.IsLoadingOpen());
		Host.Frames(2);
	}

	[Fact]
	public void EndGameScreenComesBeforeTheOtherNotifications()
	{
		// With the end game screen pending, it opens and blocks input. The daily kills
		// notification, which souls = -1 would otherwise bring, is held back.
		MainMenu.showEndGameScreen = true;
		Host.Start(null, null);
		GameManager.game_user.souls = -1;
		LoadMenu();
		Assert.True(MainMenu.IsMenuOpen("Menu.EndGameScreen"));
		Assert.True(MainMenu.blockInput);
		Assert.False(MainMenu.IsMenuOpen("Menu.NotifDailyKills"));
	}

	[Fact]
	public void CompletedRelicCollectionGivesItsPerkOnce()
	{
		Host.Start(null, null);
		// These three relics complete a collection whose award is 500 coins.
		foreach (string relic in new[] { "Coin", "Nail", "Scroll" }) GameManager.game_user.GiveRelic(relic);
		int coins = GameManager.game_user.user_coins;
		LoadMenu();
		Assert.True(MainMenu.IsMenuOpen("Menu.NotifRelicCollection"));
		Assert.Equal(1, GameManager.last_relic_collection_award);
		Assert.Equal(coins + 500, GameManager.game_user.user_coins);
		MainMenu.HideMenu("Menu.NotifRelicCollection");
		// A second menu load neither shows the notification again nor pays again.
		LoadMenu();
		Assert.False(MainMenu.IsMenuOpen("Menu.NotifRelicCollection"));
		Assert.Equal(coins + 500, GameManager.game_user.user_coins);
	}

	[Fact]
	public void ReachedDailyTargetNotifiesAndLeavesThePanelPending()
	{
		Host.Start(null, null);
		GameManager.game_user.souls = -1;
		LoadMenu();
		Assert.True(MainMenu.IsMenuOpen("Menu.NotifDailyKills"));
		Assert.Equal("Menu.DailyKills", GameManager.load_menu_panel);
		// After notifying, souls goes from -1 to -100, and the daily kills panel waits in
		// load_menu_panel to open later.
		Assert.Equal(-100, GameManager.game_user.souls);
	}

	[Fact]
	public void MenuWithProfileOpensTheProfile()
	{
		LoadMenu(true);
		Assert.True(MainMenu.IsMenuOpen("Menu.JudasProfile"));
		Assert.Equal(string.Empty, GameManager.load_menu_panel);
	}
}

public class UserFileAndTextTests : GameTest
{
	[Fact]
	public void SavedUserLoadsBackEqualAndAnUnreadableFileStartsANewUser()
	{
		GameManager.UserData user = GameManager.game_user;
		user.coins = 321;
		user.user_perks["perk_daily_day2"] = 0;
		user.next_souls_date = new System.DateTime(2030, 1, 2, 15, 0, 0);
		user.SetLevelRecord(new GameManager.UserData.LevelRecord { level_id = 3, points = 900, stars = 2 });
		user.AddSocialFriend("facebook", "f1");
		user.SaveUser();
		GameManager.UserData loaded = new GameManager.UserData();
		loaded.LoadUserFile();
		// Loading counts a session, so num_sessions is one more than when saved; undoing that
		// makes both users serialize alike.
		Assert.Equal(user.num_sessions + 1, loaded.num_sessions);
		loaded.num_sessions--;
		Assert.Equal(user.SerializeToJson(), loaded.SerializeToJson());

		// A file that is not a valid saved user yields a new user with id "0" and no coins.
		File.WriteAllText(Path.Combine(dataPath, "FoJ_user.json"), "not a user");
		loaded = new GameManager.UserData();
		loaded.LoadUserFile();
		Assert.Equal("0", loaded._id);
		Assert.Equal(0, loaded.coins);
	}

	[Theory]
	[InlineData("spanish", "Sobrevive")]
	[InlineData("klingon", "Survive")]
	public void LanguagesAnswerTheirTextsAndEnglishStandsInForAMissingOne(string language, string survive)
	{
		LocalizationManager.LoadLanguage(language);
		Assert.Equal(survive, LocalizationManager.GetText("SURVIVE"));
		// A key with no text returns the key itself.
		Assert.Equal("no.such.key", LocalizationManager.GetText("no.such.key"));
	}

	[Fact]
	public void NewerServerConfigsAreSavedAndTheirPerksRead()
	{
		// Version "2" is newer than the client's version, so start-up fetches the configs, saves
		// them under configs/ and reads the new perk.
		lock (server)
		{
			server.configVersion = "2";
			server.configs["perks/perk_new.json"] = "{\"name\":\"perk_new\",\"perk_grades\":[{\"price\":5,\"level\":1}]}";
		}
		try
		{
			Host.Start(null, null);
			WaitFor(() => GameManager.game_user.config_version == "2");
			Assert.Equal(5, GameManager.GetPerkGrade("perk_new", 0).price);
			Assert.True(File.Exists(Path.Combine(dataPath, "configs/perks/perk_new.json")));
		}
		finally
		{
			// Restores the server so later tests see no newer configs.
			lock (server) { server.configVersion = "0"; server.configs.Clear(); }
		}
	}
}
