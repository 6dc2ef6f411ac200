// Stand-in for Unity's social API (UnityEngine.Social, UnityEngine.SocialPlatforms): every call goes to the
// platform that is active. None is at first (then the screens show nothing); a plugin such as Google Play
// Games makes itself the active one.
using System;

namespace UnityEngine.SocialPlatforms
{
	public enum UserScope { Global, FriendsOnly }
	public enum TimeScope { Today, Week, AllTime }

	public interface ILocalUser
	{
		void Authenticate(Action<bool> callback);
		string userName { get; }
	}

	public interface IAchievement
	{
		string id { get; }
		double percentCompleted { get; }
	}

	public interface IScore
	{
		int rank { get; }
		long value { get; }
	}

	public interface ILeaderboard
	{
		string id { get; set; }
		UserScope userScope { get; set; }
		TimeScope timeScope { get; set; }
		uint maxRange { get; }
		IScore localUserScore { get; }
		void LoadScores(Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportScore(long score, string board, Action<bool> callback);
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void LoadAchievements(Action<IAchievement[]> callback);
		ILeaderboard CreateLeaderboard();
		void ShowAchievementsUI();
		void ShowLeaderboardUI();
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	public static class GameCenterPlatform
	{
		// An iOS banner; nothing to show on this platform.
		public static void ShowDefaultAchievementCompletionBanner(bool value) { }
	}
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		public static ISocialPlatform Active;

		public static ILocalUser localUser { get { return Active.localUser; } }

		public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
		public static void LoadAchievements(Action<IAchievement[]> callback) { Active.LoadAchievements(callback); }
		public static ILeaderboard CreateLeaderboard() { return Active.CreateLeaderboard(); }
		public static void ShowAchievementsUI() { if (Active != null) Active.ShowAchievementsUI(); }
		public static void ShowLeaderboardUI() { if (Active != null) Active.ShowLeaderboardUI(); }
	}
}
