// Stand-in for the Unity engine's Application and its web request (WWW). The host sets the settings marked
// stand-in only: where the assets, the scenes and the saved data live, and where a URL prefix is sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace UnityEngine
{
	public static class Application
	{
		public static bool isPlaying = true;
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static string loadedLevelName = string.Empty;

		// stand-in only: the folder of scene files (<name>.json in the asset format) that levels load from
		public static string scenesPath;
		// stand-in only: set by Quit; the host ends its loop
		public static bool quitRequested;

		static string data_path, persistent_path;

		// The project's Assets folder: found upwards from the working folder or the program's folder.
		public static string dataPath
		{
			get { return data_path ?? (data_path = FindAssets(Directory.GetCurrentDirectory()) ?? FindAssets(AppContext.BaseDirectory)); }
		}

		public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }

		public static string persistentDataPath
		{
			get
			{
				if (persistent_path == null) persistent_path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Game");
				Directory.CreateDirectory(persistent_path);
				return persistent_path;
			}
			set { persistent_path = value; }
		}

		static string FindAssets(string dir)
		{
			for (DirectoryInfo d = new DirectoryInfo(dir); d != null; d = d.Parent)
				if (Directory.Exists(Path.Combine(d.FullName, "Assets", "Resources"))) return Path.Combine(d.FullName, "Assets");
			return null;
		}

		static string SceneFile(string name) { return scenesPath == null ? null : Path.Combine(scenesPath, name + ".json"); }

		public static bool CanStreamedLevelBeLoaded(string name) { return SceneFile(name) != null && File.Exists(SceneFile(name)); }

		// Loads the scene file additively; done when it returns.
		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			if (CanStreamedLevelBeLoaded(name)) Assets.LoadScene(File.ReadAllText(SceneFile(name)));
			else Debug.Log("Level '" + name + "' couldn't be loaded");
			return new AsyncOperation();
		}

		public static void Quit() { quitRequested = true; }
	}

	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
	}

	// A real HTTP POST of the form. isDone turns true when the answer (or the error) is in.
	public class WWW
	{
		// stand-in only: a URL that starts with a key is sent to its value instead, e.g.
		// "https://dataserver.example/" -> "http://127.0.0.1:8085/"; WWW_URL_MAP="from=to;from=to" fills it.
		public static readonly Dictionary<string, string> urlMap = new Dictionary<string, string>();
		static readonly HttpClient client = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) };

		static WWW()
		{
			foreach (string pair in (Environment.GetEnvironmentVariable("WWW_URL_MAP") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0) urlMap[pair.Substring(0, eq)] = pair.Substring(eq + 1);
			}
		}

		public string url { get; private set; }
		public string text { get; private set; }
		public string error { get; private set; }
		volatile bool done;
		public bool isDone { get { return done; } }

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			string target = url;
			foreach (KeyValuePair<string, string> map in urlMap)
				if (url.StartsWith(map.Key)) target = map.Value + url.Substring(map.Key.Length);
			Post(target, form);
		}

		async void Post(string target, WWWForm form)
		{
			try
			{
				HttpResponseMessage answer = await client.PostAsync(target, new FormUrlEncodedContent(form.fields));
				text = await answer.Content.ReadAsStringAsync();
				if (!answer.IsSuccessStatusCode) error = (int)answer.StatusCode + " " + answer.ReasonPhrase;
			}
			catch (Exception e)
			{
				text = string.Empty;
				error = e.Message;
			}
			done = true;
		}
	}
}
