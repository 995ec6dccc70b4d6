using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from an empty scene, a new user folder and the game's statics at rest; the data-server
// stand-in runs once for all tests on a free port of 127.0.0.1.
public abstract class GameTest : IDisposable
{
	protected static readonly DataServer server;
	static GameTest() { server = StartServer(); }
	protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	static DataServer StartServer()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		DataServer s = new DataServer();
		s.Start(port);
		WWW.urlMap["https://dataserver.example/"] = "http://127.0.0.1:" + port + "/";
		return s;
	}

	protected GameTest()
	{
		PlayerLoop.Reset();
		UnityEngine.Debug.quiet = true;
		Application.persistentDataPath = Directory.CreateDirectory(dataPath).FullName;
		Application.scenesPath = dataPath;
		Application.loadedLevelName = "MainMenuScene";
		Application.quitRequested = false;
		MainMenu.showEndGameScreen = MainMenu.blockInput = false;
		GameManager.current_level_data = null;
		GameManager.load_menu_panel = string.Empty;
		MarketPlace.approvePurchases = false;
		MutantNotification.scheduled.Clear();
		LocalizationManager.LoadLanguage("english");
		// the sign-in services and boards are static: each test starts signed out (a new Facebook user)
		((IDictionary)typeof(SocialManager).GetField("platforms", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		SocialManager.GetPlatform("facebook");
		SocialManager.scoreBoards.Clear();
	}

	public void Dispose()
	{
		PlayerLoop.Reset();
		Directory.Delete(dataPath, true);
	}

	// Runs frames until the condition holds (the data server answers on its own thread).
	protected static void WaitFor(Func<bool> condition)
	{
		for (int i = 0; i < 1000 && !condition(); i++) Host.Frames(1);
		Assert.True(condition());
	}

	protected static GameObject Scene(string json) { return PlayerLoop.LoadScene(json)[0]; }
}
