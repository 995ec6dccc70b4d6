// Stand-in for the game's data server: a small HTTP server on 127.0.0.1 that takes the game's form posts
// (cmd = SyncProfile, LogEvent, GetConfigs, GetBoards) and keeps everything in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

public class DataServer {

	// stored profiles by id, each with "_id": {"$oid": id} and its "promo_code"
	public Dictionary<string, JsonObject> profiles = new Dictionary<string, JsonObject>();
	// every LogEvent post, as its form fields
	public List<Dictionary<string, string>> eventLog = new List<Dictionary<string, string>>();
	// config texts by path (e.g. "perks/x.json") and their version
	public Dictionary<string, string> configs = new Dictionary<string, string>();
	public string configVersion = "0";

	HttpListener listener;
	Random random = new Random();

	public void Start(int port) {
		listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	void Serve() {
		while (true) {
			HttpListenerContext ctx;
			try { ctx = listener.GetContext(); } catch (Exception) { return; }
			try {
				string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
				string answer;
				lock (this) answer = Handle(HttpUtility.ParseQueryString(body));
				if (answer == null) ctx.Response.StatusCode = 400;
				byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "");
				ctx.Response.ContentType = "application/json";
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.Close();
			} catch (Exception e) {
				// a client that left early: this answer is lost, the server goes on
				Console.WriteLine("failed request: " + e.Message);
			}
		}
	}

	string Handle(NameValueCollection form) {
		string cmd = form["cmd"];
		if (cmd == "SyncProfile") {
			JsonObject profile = JsonNode.Parse(form["user_profile"]).AsObject();
			string id = profile["_id"] == null ? "0" : profile["_id"].ToString();
			string promo;
			if (profiles.ContainsKey(id)) {
				promo = profiles[id]["promo_code"].ToString();
			} else {
				// first sync: a new id (24 hex digits) and a promo code
				id = random.Next().ToString("x8") + random.Next().ToString("x8") + random.Next().ToString("x8");
				promo = random.Next(10000, 100000).ToString();
			}
			profile["_id"] = new JsonObject { ["$oid"] = id };
			profile["promo_code"] = promo;
			profiles[id] = profile;
			Console.WriteLine("SyncProfile _id=" + id + " promo_code=" + promo);
			return profile.ToJsonString();
		}
		if (cmd == "LogEvent") {
			Dictionary<string, string> ev = new Dictionary<string, string>();
			foreach (string key in form) ev[key] = form[key];
			eventLog.Add(ev);
			Console.WriteLine("LogEvent eventID=" + form["eventID"] + " userID=" + form["userID"] + " parameters=" + form["parameters"]);
			return "{\"ok\":true}";
		}
		if (cmd == "GetConfigs") {
			string asked = form["config_version"];
			Console.WriteLine("GetConfigs config_version=" + asked + " (server " + configVersion + ")");
			JsonObject answer = new JsonObject { ["config_version"] = configVersion };
			if (asked != configVersion) {
				JsonObject all = new JsonObject();
				foreach (KeyValuePair<string, string> kv in configs) all[kv.Key] = kv.Value;
				answer["configs"] = all;
			}
			return answer.ToJsonString();
		}
		if (cmd == "GetBoards") {
			// by level id: each stored player's record with points, highest first, with its logins
			List<List<JsonObject>> boards = new List<List<JsonObject>>();
			foreach (KeyValuePair<string, JsonObject> profile in profiles) {
				foreach (JsonNode record in (profile.Value["levelRecords"] as JsonArray) ?? new JsonArray()) {
					int level = record["level_id"].GetValue<int>(), points = record["points"].GetValue<int>();
					if (level < 0 || points <= 0) continue;
					while (boards.Count <= level) boards.Add(new List<JsonObject>());
					JsonArray logins = new JsonArray(new JsonObject { ["service"] = "local", ["id"] = profile.Key });
					foreach (JsonNode login in (profile.Value["social_logins"] as JsonArray) ?? new JsonArray()) logins.Add(login.DeepClone());
					boards[level].Add(new JsonObject { ["points"] = points, ["logins"] = logins });
				}
			}
			JsonArray answer = new JsonArray();
			foreach (List<JsonObject> board in boards) {
				board.Sort((a, b) => b["points"].GetValue<int>().CompareTo(a["points"].GetValue<int>()));
				answer.Add(new JsonObject { ["scores"] = new JsonArray(board.ToArray()) });
			}
			Console.WriteLine("GetBoards: " + boards.Count + " boards");
			return new JsonObject { ["boards"] = answer }.ToJsonString();
		}
		Console.WriteLine("unknown cmd=" + cmd);
		return null;
	}
}

static class Program {
	// Port: first argument, else DATASERVER_PORT, else 8085. A second argument is a folder of configs served
	// by their path under it (e.g. perks/x.json) as the version given third, else "1". Runs until killed.
	static void Main(string[] args) {
		string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("DATASERVER_PORT");
		int p = string.IsNullOrEmpty(port) ? 8085 : int.Parse(port);
		DataServer server = new DataServer();
		if (args.Length > 1) {
			foreach (string file in Directory.GetFiles(args[1], "*.json", SearchOption.AllDirectories))
				server.configs[Path.GetRelativePath(args[1], file)] = File.ReadAllText(file);
			server.configVersion = args.Length > 2 ? args[2] : "1";
			Console.WriteLine(server.configs.Count + " configs of version " + server.configVersion);
		}
		server.Start(p);
		Console.WriteLine("data server on http://127.0.0.1:" + p + "/");
		Thread.Sleep(Timeout.Infinite);
	}
}
