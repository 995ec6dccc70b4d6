// Stand-in for the sign-in SDKs (Facebook, Steam): signing in succeeds at once with a stand-in user.
// SOCIAL_USER ("id:name") and SOCIAL_FRIENDS ("id:name,id:name") set that user and its friends.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using WeldaTor.Social;

public class FB {
	// true while the latest Facebook stand-in user is signed in
	static public bool IsLoggedIn { get { return FacebookSocialUser.last != null && FacebookSocialUser.last.authenticated; } }
}

namespace WeldaTor.Social {

	// A stand-in profile (no image); tests make friends with it.
	public class SocialProfile : IUserProfile {
		public string userName { get; set; }
		public string id { get; set; }
		public Texture2D image { get { return null; } }
	}

	// A stand-in signed-in user: the settings' user, else the service's own; friends from the settings or a test.
	public class SocialLocalUser : SocialProfile, ILocalUser {
		public List<IUserProfile> friendList = new List<IUserProfile>();
		public bool authenticated { get; protected set; }

		protected SocialLocalUser(string service_user) {
			string[] user = (Environment.GetEnvironmentVariable("SOCIAL_USER") ?? service_user).Split(':');
			id = user[0];
			userName = user[user.Length - 1];
			foreach (string friend in (Environment.GetEnvironmentVariable("SOCIAL_FRIENDS") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)) {
				string[] f = friend.Split(':');
				friendList.Add(new SocialProfile { id = f[0], userName = f[f.Length - 1] });
			}
		}
		public IUserProfile[] friends { get { return friendList.ToArray(); } }

		public void Authenticate(Action<bool> callback) {
			authenticated = true;
			if (callback != null) callback(true);
		}
	}

	public class FacebookSocialUser : SocialLocalUser {
		static internal FacebookSocialUser last;

		public FacebookSocialUser() : base("fb_user:Facebook User") {
			last = this;
		}

		public void UnAuthenticate() {
			authenticated = false;
		}
	}

	public class SteamSocialUser : SocialLocalUser {
		public SteamSocialUser() : base("steam_user:Steam User") { }
	}

	// Shared by the stand-in platforms: reports succeed, UIs only log.
	public class StandInSocialPlatform : ISocialPlatform {
		protected SocialLocalUser user;

		public ILocalUser localUser { get { return user; } }

		public void ReportScore(long score, string board, Action<bool> callback) {
			if (callback != null) callback(true);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback) {
			if (callback != null) callback(true);
		}

		public void ShowAchievementsUI() {
			Debug.Log(":SOCIAL: " + user.id + " achievements UI");
		}

		public void ShowLeaderboardUI() {
			Debug.Log(":SOCIAL: " + user.id + " leaderboard UI");
		}
	}

	public class FacebookSocialPlatform : StandInSocialPlatform {
		public FacebookSocialPlatform() { user = new FacebookSocialUser(); }
	}

	public class SteamSocialPlatform : StandInSocialPlatform {
		public SteamSocialPlatform() { user = new SteamSocialUser(); }

		public void ShowWindowsPost() {
			Debug.Log(":SOCIAL: steam post window");
		}
	}
}
