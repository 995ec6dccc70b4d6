using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Debug output: log lines and the providers of on-screen debug info.
/// </summary>
static public class DebugConsole {
	static private List<Func<string>> info_delegates = new List<Func<string>>();

	static public void Log(string text) {
		Debug.Log(text);
	}

	static public void AddDebugInfoDelegate(Func<string> info) {
		info_delegates.Add(info);
	}
}
