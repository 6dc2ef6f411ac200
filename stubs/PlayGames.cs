// Stand-in for the Google Play Games plugin (namespace GooglePlayGames): a platform for Unity's Social API
// that keeps in memory what is reported to it and answers from that, as the service does on a later frame
// (the plugin's PlayGamesHelperObject runs the callbacks in its Update). Nobody is signed in unless a test
// sets account (the Google account the device offers); while offline is set, reports and loads fail.
// Scopes are not told apart: every player counts, for all time.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform, ILocalUser
	{
		public static bool DebugLogEnabled;
		/// <summary>The device's Google account; none (null) unless a test sets one.</summary>
		public static string account;
		public static bool offline;
		static PlayGamesPlatform instance;
		internal static List<Action> answers = new List<Action>();

		string user;
		/// <summary>Best score per leaderboard id and player.</summary>
		public Dictionary<string, Dictionary<string, long>> scores = new Dictionary<string, Dictionary<string, long>>();
		public Dictionary<string, double> achievements = new Dictionary<string, double>();
		public string shownUI;

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (instance == null) instance = new PlayGamesPlatform();
				return instance;
			}
		}

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			new GameObject("PlayGamesHelperObject").AddComponent<PlayGamesHelperObject>();
			return Instance;
		}

		public bool IsAuthenticated() { return user != null; }
		public ILocalUser localUser { get { return this; } }
		public string userName { get { return user; } }

		public void Authenticate(Action<bool> callback)
		{
			user = account;
			Answer(callback, user != null);
		}

		static void Answer(Action<bool> callback, bool success) { answers.Add(() => callback(success)); }

		bool Online() { return IsAuthenticated() && !offline; }

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (Online())
			{
				if (!scores.ContainsKey(board)) scores[board] = new Dictionary<string, long>();
				long best;
				if (!scores[board].TryGetValue(user, out best) || best < score) scores[board][user] = score;
			}
			Answer(callback, Online());
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (Online())
			{
				double old;
				achievements.TryGetValue(achievementID, out old);
				achievements[achievementID] = Math.Max(old, progress);
			}
			Answer(callback, Online());
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			var list = new List<IAchievement>();
			if (Online()) foreach (var pair in achievements) list.Add(new Achievement { id = pair.Key, percentCompleted = pair.Value });
			answers.Add(() => callback(list.ToArray()));
		}

		public ILeaderboard CreateLeaderboard() { return new Leaderboard { platform = this }; }

		public void ShowAchievementsUI() { if (IsAuthenticated()) shownUI = "achievements"; }
		public void ShowLeaderboardUI() { if (IsAuthenticated()) shownUI = "leaderboards"; }

		class Achievement : IAchievement
		{
			public string id { get; set; }
			public double percentCompleted { get; set; }
		}

		class Score : IScore
		{
			public int rank { get; set; }
			public long value { get; set; }
		}

		class Leaderboard : ILeaderboard
		{
			public PlayGamesPlatform platform;
			public string id { get; set; }
			public UserScope userScope { get; set; }
			public TimeScope timeScope { get; set; }
			public uint maxRange { get; set; }
			public IScore localUserScore { get; set; }

			/// <summary>The local player's rank among all who scored on the board; no score of
			/// theirs leaves localUserScore null.</summary>
			public void LoadScores(Action<bool> callback)
			{
				if (!platform.Online())
				{
					Answer(callback, false);
					return;
				}
				Dictionary<string, long> board;
				platform.scores.TryGetValue(id, out board);
				board = board ?? new Dictionary<string, long>();
				maxRange = (uint)board.Count;
				long mine;
				if (board.TryGetValue(platform.user, out mine))
				{
					int rank = 1;
					foreach (var other in board.Values) if (other > mine) rank++;
					localUserScore = new Score { rank = rank, value = mine };
				}
				Answer(callback, true);
			}
		}
	}

	public class PlayGamesHelperObject : MonoBehaviour
	{
		void Update()
		{
			var due = PlayGamesPlatform.answers.ToArray();
			PlayGamesPlatform.answers.Clear();
			foreach (var answer in due) answer();
		}
	}
}

// The plugin's namespaces that src/ imports and takes nothing from.
namespace GooglePlayGames.BasicApi { class Namespace { } }
namespace GooglePlayGames.BasicApi.SavedGame { class Namespace { } }
