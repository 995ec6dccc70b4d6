// Stand-in for the sign-in SDKs (Facebook, Steam): signing in succeeds at once with a stand-in user.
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

	// A stand-in signed-in user; friendList stays empty unless a test fills it.
	public class SocialLocalUser : SocialProfile, ILocalUser {
		public List<IUserProfile> friendList = new List<IUserProfile>();
		public bool authenticated { get; protected set; }
		public IUserProfile[] friends { get { return friendList.ToArray(); } }

		public void Authenticate(Action<bool> callback) {
			authenticated = true;
			if (callback != null) callback(true);
		}
	}

	public class FacebookSocialUser : SocialLocalUser {
		static internal FacebookSocialUser last;

		public FacebookSocialUser() {
			id = "fb_user"; userName = "Facebook User"; last = this;
		}

		public void UnAuthenticate() {
			authenticated = false;
		}
	}

	public class SteamSocialUser : SocialLocalUser {
		public SteamSocialUser() {
			id = "steam_user"; userName = "Steam User";
		}
	}

	// Shared by the stand-in platforms: reports succeed (the last value per board or achievement is kept), UIs only log.
	public class StandInSocialPlatform : ISocialPlatform {
		protected SocialLocalUser user;
		public Dictionary<string, double> reported = new Dictionary<string, double>();

		public ILocalUser localUser { get { return user; } }

		public void ReportScore(long score, string board, Action<bool> callback) {
			reported[board] = score;
			if (callback != null) callback(true);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback) {
			reported[achievementID] = progress;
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
