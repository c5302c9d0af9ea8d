// Stand-in for Google Play Games (GooglePlayGames): the Social platform with no signed-in player; sign-in fails.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		class PlayGamesLocalUser : ILocalUser
		{
			public bool authenticated { get { return false; } }

			public string id { get { return ""; } }

			public void Authenticate(Action<bool> callback) { callback?.Invoke(false); }
		}

		static readonly PlayGamesPlatform instance = new PlayGamesPlatform();

		PlayGamesPlatform() { }

		public static PlayGamesPlatform Instance { get { return instance; } }

		public static PlayGamesPlatform Activate()
		{
			Social.Active = instance;
			return instance;
		}

		public ILocalUser localUser { get; } = new PlayGamesLocalUser();

		public void SignOut() { }

		public void LoadAchievements(Action<IAchievement[]> callback) { callback?.Invoke(new IAchievement[0]); }

		/// <summary>
		/// Every report fails and no progress is recorded anywhere, while the real plugin sends the
		/// progress to the Play Games service.
		/// </summary>
		public void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback?.Invoke(false); }

		public void ShowAchievementsUI() { }
	}
}
