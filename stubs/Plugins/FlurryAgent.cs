// Stand-in for the analytics SDK: every logged event is handed on to SendEventFunction.
using System;
using System.Collections.Generic;
using UnityEngine;

public class FlurryAgent {

	static public FlurryAgent Instance = new FlurryAgent();
	static public Action<string, Dictionary<string, string>> SendEventFunction;

	bool log_enabled;

	public void fOnStartSession(string key) {}

	public void fSetLogEnabled(bool enabled) {
		log_enabled = enabled;
	}

	public void fLogEvent(string name, Dictionary<string, string> parameters) {
		if (log_enabled) Debug.Log(":FLURRY: " + name);
		if (SendEventFunction != null) SendEventFunction(name, parameters);
	}

	public void onEndSession() {}
}
