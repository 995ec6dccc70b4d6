using UnityEngine;
using UnityEngine.SocialPlatforms;
using WeldaTor;
using WeldaTor.Social;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Social services ("facebook", "steam"): sign-in, friends, reports, and the level boards that the
/// record strip shows.
/// </summary>
public static class SocialManager {

	[Serializable]
	public class MutantAchievement {
		public string id;
	}

	[Serializable]
	public class MutantScore {
		public int points;
		public List<GameManager.UserData.SocialUserInfo> logins = new List<GameManager.UserData.SocialUserInfo>();
	}

	[Serializable]
	public class MutantLeaderboard {
		public List<MutantScore> scores = new List<MutantScore>();
	}

	// answer of cmd=GetBoards
	private class ServerBoards {
		public List<MutantLeaderboard> boards = new List<MutantLeaderboard>();
	}

	// The player's own profile, for the "local" login.
	class OwnProfile : IUserProfile {
		public string userName { get { return GameManager.game_user.user_name; } }
		public string id { get { return GameManager.game_user._id; } }
		public Texture2D image { get { return null; } }
	}

	/// <summary>
	/// Boards by level id, entries sorted by points, highest first.
	/// </summary>
	static public List<MutantLeaderboard> scoreBoards = new List<MutantLeaderboard>();

	static private Dictionary<string, ISocialPlatform> platforms = new Dictionary<string, ISocialPlatform>();
	static private OwnProfile own_profile = new OwnProfile();

	/// <summary>
	/// The platform of a service, made on first use; null for an unknown service.
	/// </summary>
	static public ISocialPlatform GetPlatform(string service){
		ISocialPlatform platform;
		if (!platforms.TryGetValue(service, out platform)){
			if (service == "facebook") platform = new FacebookSocialPlatform();
			else if (service == "steam") platform = new SteamSocialPlatform();
			else return null;
			platforms[service] = platform;
		}
		return platform;
	}

	/// <summary>
	/// Signs in; on success the login joins the user's logins once, the service's friends
	/// replace the user's friends of that service and the boards are asked for again.
	/// </summary>
	static public void AuthenticatedService(string service){
		ISocialPlatform platform = GetPlatform(service);
		if (platform == null) return;
		ILocalUser local_user = platform.localUser;
		local_user.Authenticate(delegate(bool success){
			if (!success) return;
			GameManager.UserData user = GameManager.game_user;
			if (!HasLogin(user.social_logins, service, local_user.id)){
				GameManager.UserData.SocialUserInfo login = new GameManager.UserData.SocialUserInfo();
				login.service = service;
				login.id = local_user.id;
				user.social_logins.Add(login);
			}
			user.CleanSocialFriends(service);
			foreach (IUserProfile friend in local_user.friends) user.AddSocialFriend(service, friend.id);
			GameManager.GetManagerObject().GetComponent<GameManager>().StartCoroutine(RequestBoards());
		});
	}

	// The boards are the data server's, made from the players' records; the player's saved records join them.
	static private IEnumerator RequestBoards(){
		WWWForm form = new WWWForm();
		form.AddField("cmd", "GetBoards");
		WWW request = new WWW("https://dataserver.example/", form);
		yield return request;
		if (!string.IsNullOrEmpty(request.error)){
			DebugConsole.Log(":BOARDS: Error -> " + request.error);
			yield break;
		}
		JSON answer_json = new JSON();
		answer_json.serialized = request.text;
		ServerBoards answer = new ServerBoards();
		JSON.LoadFromJSON(answer, answer_json);
		scoreBoards = answer.boards;
		foreach (GameManager.UserData.LevelRecord record in GameManager.game_user.levelRecords){
			if (record.points > 0) UpdateOwnScore(record.level_id, record.points);
		}
	}

	/// <summary>
	/// A known friend of that service; for ("local", the user's id), the player's own profile.
	/// </summary>
	static public IUserProfile GetSocialFriend(string service, string id){
		if (service == "local") return id == GameManager.game_user._id ? own_profile : null;
		ISocialPlatform platform = GetPlatform(service);
		if (platform == null || !HasLogin(GameManager.game_user.social_friends, service, id)) return null;
		foreach (IUserProfile friend in platform.localUser.friends){
			if (friend.id == id) return friend;
		}
		return null;
	}

	static public void ReportScore(long score, string board){
		foreach (ISocialPlatform platform in platforms.Values) platform.ReportScore(score, board, null);
	}

	static public void ReportProgress(string id, double progress){
		foreach (ISocialPlatform platform in platforms.Values) platform.ReportProgress(id, progress, null);
	}

	/// <summary>
	/// Keeps the player's one entry (the one with the login ("local", user id), or ("local", "0") from
	/// before the server gave the id) on the level's board, with the user's current logins.
	/// </summary>
	static public void UpdateOwnScore(int level, int points){
		if (level < 0) return;
		while (scoreBoards.Count <= level) scoreBoards.Add(new MutantLeaderboard());
		GameManager.UserData user = GameManager.game_user;
		MutantLeaderboard board = scoreBoards[level];
		MutantScore own = null;
		foreach (MutantScore score in board.scores){
			if (HasLogin(score.logins, "local", user._id) || HasLogin(score.logins, "local", "0")) own = score;
		}
		if (own == null){
			own = new MutantScore();
			board.scores.Add(own);
		}
		GameManager.UserData.SocialUserInfo local = new GameManager.UserData.SocialUserInfo();
		local.service = "local";
		local.id = user._id;
		own.logins = new List<GameManager.UserData.SocialUserInfo>();
		own.logins.Add(local);
		own.logins.AddRange(user.social_logins);
		own.points = points;
		board.scores.Sort(delegate(MutantScore a, MutantScore b){ return b.points.CompareTo(a.points); });
	}

	static bool HasLogin(List<GameManager.UserData.SocialUserInfo> logins, string service, string id){
		foreach (GameManager.UserData.SocialUserInfo login in logins){
			if (login.service == service && login.id == id) return true;
		}
		return false;
	}
}
