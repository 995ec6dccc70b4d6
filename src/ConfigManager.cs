/*
 * Lists config files, reads and writes AES-encrypted ones, and fetches newer configs from a
 * server. In ListConfigsOnDir, files that the fetch writes under persistentDataPath win over
 * shipped StreamingAssets files of the same name. The fetch is a coroutine run on the
 * GameManager's component. It sends the user's config_version and, once the files are written,
 * stores the new version and reloads configs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using WeldaTor;

/// <summary>
/// Config files: the shipped ones (StreamingAssets/configs) and newer ones from the data server
/// (persistentDataPath/configs), and AES-encrypted files such as the user's.
/// </summary>
static public class ConfigManager {
	/// <summary>
	/// The 32-byte SHA-256 digest of a fixed string is the key, so it is the same on every run and
	/// gives AES-256.
	/// </summary>
	static private byte[] aes_key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("Game.config.key.v1"));

	// answer of cmd=GetConfigs
	private class ServerConfigs {
		public string config_version;
		public Dictionary<string, string> configs = new Dictionary<string, string>();
	}

	// .json files of configs/dir sorted by name; a saved file overrides a shipped one of the same name
	static public List<string> ListConfigsOnDir(string dir) {
		SortedDictionary<string, string> files = new SortedDictionary<string, string>(System.StringComparer.Ordinal);
		foreach (string root in new string[] { Application.streamingAssetsPath, Application.persistentDataPath }) {
			string path = root + "/configs/" + dir;
			if (!Directory.Exists(path)) continue;
			foreach (string file in Directory.GetFiles(path, "*.json")) files[Path.GetFileName(file)] = file;
		}
		return new List<string>(files.Values);
	}

	// file = IV + AES-CBC of the UTF-8 text
	static public void SaveEncryptedConfig(string path, string text) {
		using (Aes aes = Aes.Create()) {
			aes.Key = aes_key;
			byte[] plain = Encoding.UTF8.GetBytes(text);
			// Aes.Create makes a random IV for each save, which is why the IV is written in front
			// of the ciphertext for LoadEncryptedConfig to read back.
			byte[] data = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
			using (FileStream file = File.Create(path)) {
				file.Write(aes.IV, 0, aes.IV.Length);
				file.Write(data, 0, data.Length);
			}
		}
	}

	// "" when the file can't be read or decrypted
	static public string LoadEncryptedConfig(string path) {
		try {
			byte[] bytes = File.ReadAllBytes(path);
			using (Aes aes = Aes.Create()) {
				byte[] iv = new byte[16];
				// A file shorter than 16 bytes throws here and, like a wrong key or bad padding,
				// ends in the catch.
				System.Array.Copy(bytes, iv, 16);
				aes.Key = aes_key;
				aes.IV = iv;
				return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(bytes, 16, bytes.Length - 16));
			}
		}
		catch (System.Exception) {
			return "";
		}
	}

	static public void RequestServerConfigs() {
		GameManager.GetManagerObject().GetComponent<GameManager>().StartCoroutine(DoRequestServerConfigs());
	}

	static private IEnumerator DoRequestServerConfigs() {
		WWWForm form = new WWWForm();
		form.AddField("cmd", "GetConfigs");
		form.AddField("config_version", GameManager.game_user.config_version);
		WWW request = new WWW("https://dataserver.example/", form);
		yield return request;
		if (!string.IsNullOrEmpty(request.error)) {
			DebugConsole.Log(":CONFIGS: Error -> " + request.error);
			yield break;
		}
		JSON answer_json = new JSON();
		answer_json.serialized = request.text;
		ServerConfigs answer = new ServerConfigs();
		JSON.LoadFromJSON(answer, answer_json);
		// An answer with no configs leaves the files and the stored version unchanged. This
		// includes a configs field that could not be read, because LoadFromJSON skips it and the
		// initial empty dictionary stays.
		if (answer.configs.Count == 0) yield break;

		foreach (KeyValuePair<string, string> config in answer.configs) {
			string path = Application.persistentDataPath + "/configs/" + config.Key;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, config.Value);
		}
		DebugConsole.Log(":CONFIGS: new version " + answer.config_version);
		// The version is stored only after every file is written; a failed write ends the
		// coroutine first, so the old version is sent again next time.
		GameManager.game_user.config_version = answer.config_version;
		GameManager.ReloadConfigs();
	}
}
