// The start: does the Unity player's part for the game's scripts on the engine stand-in. It builds the start
// scene (or loads a scene file), runs frames and turns input lines into presses, clicks and drags.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Host
{
	// The menus that GameManager.LoadMenu and its notification chain open; each shows its name.
	static readonly string[] menus = { "Menu.MapGalilea", "Menu.CoinCounter", "Menu.StarCounter", "Menu.ProfileButton",
		"Menu.SettingsButton", "Menu.SoulsBar", "Menu.DimLayer", "Menu.JudasProfile", "Menu.EndGameScreen",
		"Menu.NotifRelicCollection", "Menu.NotifDailyKills", "Menu.DailyKills", "Menu.NotifTrainingUnlock" };

	public static string StartScene()
	{
		string json = "[{\"name\":\"Main Camera\",\"tag\":\"MainCamera\",\"position\":{\"z\":-10},\"components\":[{\"type\":\"Camera\"}]},"
			+ "{\"name\":\"MainMenu\",\"components\":[{\"type\":\"MainMenu\",\"mainMenuMusic\":\"main_theme\"}],\"children\":["
			+ "{\"name\":\"Menu.SplashScreen\",\"components\":[{\"type\":\"MenuPanelSplashScreen\"},{\"type\":\"Animator\",\"defaultState\":\"splash\","
			+ "\"states\":[{\"name\":\"splash\",\"events\":[{\"function\":\"SoundEvent\",\"time\":0.5,\"clip\":\"splash_hit\"},{\"function\":\"EndSplashAnim\",\"time\":1.5}]}]}],"
			+ "\"children\":[{\"name\":\"title\",\"components\":[{\"type\":\"TextMesh\",\"text\":\"PRESS ANY KEY\"}]}]}";
		foreach (string menu in menus)
		{
			string child = menu == "Menu.CoinCounter" ? ",{\"name\":\"coin_icon\"}" : "";
			json += ",{\"name\":\"" + menu + "\",\"active\":false,\"children\":[{\"name\":\"title\",\"components\":[{\"type\":\"TextMesh\",\"text\":\"" + menu + "\"}]}" + child + "]}";
		}
		return json + "]}]";
	}

	// Settings of the stand-in for a start: the main scene's name, the level scenes, the data server's address.
	public static GameObject[] Start(string scene_file, string data_server)
	{
		Application.loadedLevelName = "MainMenuScene";
		Application.scenesPath = Environment.GetEnvironmentVariable("GAME_SCENES") ?? (scene_file != null ? Path.GetDirectoryName(Path.GetFullPath(scene_file)) : null);
		if (!WWW.urlMap.ContainsKey("https://dataserver.example/")) WWW.urlMap["https://dataserver.example/"] = data_server;
		return PlayerLoop.LoadScene(scene_file != null ? File.ReadAllText(scene_file) : StartScene());
	}

	public static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			PlayerLoop.RunFrame();
			Thread.Sleep(5); // lets the data server's answers come in, as on a device
		}
	}

	// frames N | key NAME | click NAME | drag NAME DX DY | pause | resume | quit. False once the game quits.
	public static bool Command(string line)
	{
		string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0) return true;
		switch (w[0])
		{
			case "frames": Frames(int.Parse(w[1])); break;
			case "key":
				Input.SetButton(w[1], true); Frames(1);
				Input.SetButton(w[1], false); Frames(1);
				break;
			case "click": Touch(w[1], 0f, 0f); break;
			case "drag": Touch(w[1], float.Parse(w[2]), float.Parse(w[3])); break;
			case "pause": PlayerLoop.SendToAll("OnApplicationPause", true); Frames(1); break;
			case "resume": PlayerLoop.SendToAll("OnApplicationPause", false); Frames(1); break;
			case "quit": Application.Quit(); break;
			default: Console.WriteLine("unknown command: " + w[0]); break;
		}
		if (!Application.quitRequested) return true;
		PlayerLoop.SendToAll("OnApplicationQuit");
		return false;
	}

	// A finger down on the element's box, moved by (dx, dy) world units over two frames, then lifted.
	static void Touch(string name, float dx, float dy)
	{
		GameObject go = GameObject.Find(name);
		if (!go) { Console.WriteLine("no active object " + name); return; }
		Vector3 at = go.transform.position;
		Box2D box = go.GetComponent<Box2D>();
		if (box) at = at + new Vector3((box.box_rect.x + box.box_rect.width * 0.5f) * go.transform.lossyScale.x, (box.box_rect.y + box.box_rect.height * 0.5f) * go.transform.lossyScale.y, 0f);
		Finger(at, TouchPhase.Began);
		Finger(at + new Vector3(dx * 0.5f, dy * 0.5f, 0f), TouchPhase.Moved);
		Finger(at + new Vector3(dx, dy, 0f), TouchPhase.Moved);
		Finger(at + new Vector3(dx, dy, 0f), TouchPhase.Ended);
		Input.SetTouches();
		Frames(2); // the element reads the release on the next frame, the panel acts on the one after
	}

	static void Finger(Vector3 world, TouchPhase phase)
	{
		UnityEngine.Touch t = new UnityEngine.Touch();
		t.position = Camera.main.WorldToScreenPoint(world);
		t.phase = phase;
		Input.SetTouches(t);
		Frames(1);
	}

	// The open menus and the texts on screen.
	public static string Screen()
	{
		List<string> open = new List<string>(), texts = new List<string>();
		foreach (MainMenu root in (MainMenu[])UnityEngine.Object.FindObjectsOfType(typeof(MainMenu)))
			foreach (Transform menu in root.transform)
				if (menu.gameObject.activeSelf) open.Add(menu.name);
		foreach (TextMesh text in (TextMesh[])UnityEngine.Object.FindObjectsOfType(typeof(TextMesh)))
			if (!string.IsNullOrEmpty(text.text)) texts.Add(text.text);
		return "menus: " + string.Join(", ", open) + "\ntexts: " + string.Join(" | ", texts);
	}
}
