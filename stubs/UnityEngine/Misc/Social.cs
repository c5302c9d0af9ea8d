// Stand-in for the Unity engine: the social platform (game services). There is no account: the local user
// stays signed out, authentication and progress reports answer false, and there are no achievements.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }

		string id { get; }

		void Authenticate(Action<bool> callback);
	}

	public interface IAchievement
	{
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }

		void LoadAchievements(Action<IAchievement[]> callback);

		void ReportProgress(string achievementID, double progress, Action<bool> callback);

		void ShowAchievementsUI();
	}

	sealed class Local : ISocialPlatform
	{
		sealed class LocalUser : ILocalUser
		{
			public bool authenticated { get { return false; } }

			public string id { get { return "0"; } }

			/// <summary>
			/// Unity's own local platform signs the user in and answers true, but here the callback
			/// always gets false, so no code that waits for a successful sign-in ever runs.
			/// </summary>
			public void Authenticate(Action<bool> callback) { callback?.Invoke(false); }
		}

		public ILocalUser localUser { get; } = new LocalUser();

		public void LoadAchievements(Action<IAchievement[]> callback) { callback?.Invoke(new IAchievement[0]); }

		public void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback?.Invoke(false); }

		public void ShowAchievementsUI() { }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		public static ISocialPlatform Active { get; set; } = new Local();

		public static ILocalUser localUser { get { return Active.localUser; } }

		public static void LoadAchievements(Action<IAchievement[]> callback) { Active.LoadAchievements(callback); }

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }

		public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
	}
}
