using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	static int Events(string id) { lock (server) return server.eventLog.Count(e => e["eventID"] == id); }

	[Fact]
	public void StartReachesTheMenuSyncsAndSavesTheUser()
	{
		Host.Start(null, null);
		Assert.True(MainMenu.IsMenuOpen("Menu.SplashScreen"));
		WaitFor(() => GameManager.game_user._id != "0");
		string id = GameManager.game_user._id;
		Assert.Matches("^[0-9]+$", GameManager.game_user.promo_code);
		Host.Command("key space");
		Assert.True(MainMenu.IsMenuOpen("Menu.SplashScreen")); // the splash animation is not over yet
		Host.Frames(50);
		Host.Command("key space");
		WaitFor(() => !MainMenu.IsLoadingOpen());
		Assert.Equal("menus: Menu.MapGalilea, Menu.CoinCounter, Menu.StarCounter, Menu.ProfileButton, Menu.SettingsButton, Menu.SoulsBar",
			Host.Screen().Split('\n')[0]);
		Assert.False(Host.Command("quit"));
		string file = Path.Combine(dataPath, "FoJ_user.json");
		Assert.DoesNotContain(id, File.ReadAllText(file)); // stored encrypted

		// second start: the same user, one session more, announced with its id
		int sessions = GameManager.game_user.num_sessions;
		PlayerLoop.Reset();
		int before = Events("session_init");
		Host.Start(null, null);
		Assert.Equal(id, GameManager.game_user._id);
		Assert.Equal(sessions + 1, GameManager.game_user.num_sessions);
		WaitFor(() => Events("session_init") > before);
	}
}
