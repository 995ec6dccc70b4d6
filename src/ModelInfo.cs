using System.Collections.Generic;

/// <summary>
/// Values of a character model by key: perk effects and info, charge state.
/// </summary>
public class ModelInfo {
	private Dictionary<string, float> floats = new Dictionary<string, float>();
	private Dictionary<string, string> strings = new Dictionary<string, string>();

	// 0 when unset
	public float GetFloat(string key) {
		float value;
		floats.TryGetValue(key, out value);
		return value;
	}

	public void SetFloat(string key, float value) {
		floats[key] = value;
	}

	public void SetString(string key, string value) {
		strings[key] = value;
	}
}
