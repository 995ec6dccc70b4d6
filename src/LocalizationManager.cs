using UnityEngine;
using WeldaTor;

/// <summary>
/// Texts of the selected language, from the JSON object (key: text) in Resources "Localization/[language]".
/// </summary>
static public class LocalizationManager {
	static private JSON table = new JSON();

	// english when that language has no table
	static public void LoadLanguage(string language, bool relocalize = false) {
		TextAsset asset = Resources.Load("Localization/" + language) as TextAsset;
		if (!asset) asset = (TextAsset)Resources.Load("Localization/english");
		table = new JSON();
		table.serialized = asset.text;
		if (relocalize) LocalizeText.DoAllLocalization();
	}

	// the key itself when missing
	static public string GetText(string key) {
		return table.ContainsKey(key) ? table.ToString(key) : key;
	}
}
