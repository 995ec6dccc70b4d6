using UnityEngine;
using System.Collections.Generic;
using System.Text.Json;

/// <summary>
/// Texts of the selected language, from the JSON object (key: text) in Resources "Localization/[language]".
/// </summary>
static public class LocalizationManager {
	static private Dictionary<string, string> table;
	// the key of each text of the tables loaded so far, so that a text shown in another language finds its key
	static private Dictionary<string, string> text_keys = new Dictionary<string, string>();

	// english when that language has no table
	static public void LoadLanguage(string language, bool relocalize = false) {
		TextAsset asset = Resources.Load("Localization/" + language) as TextAsset;
		if (!asset) asset = (TextAsset)Resources.Load("Localization/english");
		table = JsonSerializer.Deserialize<Dictionary<string, string>>(asset.text);
		foreach (KeyValuePair<string, string> text in table) text_keys[text.Value] = text.Key;
		if (relocalize) LocalizeText.DoAllLocalization();
	}

	// a key, or a text of a table loaded before; the text itself when it is neither
	static public string GetText(string key) {
		// nothing loaded yet: the game's manager loads the user's language as it starts
		if (table == null) GameManager.Initialize();
		string text, text_key;
		if (table == null) return key;
		if (table.TryGetValue(key, out text)) return text;
		if (text_keys.TryGetValue(key, out text_key) && table.TryGetValue(text_key, out text)) return text;
		return key;
	}
}
