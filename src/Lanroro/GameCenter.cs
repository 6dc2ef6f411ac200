/*
 * Keeps Game Center scores and achievements in a persisted pool, reports them one at a time
 * through static delegates, and caches fetched leaderboard records and the login state on disk.
 * Awake reads the config, loads both files, builds reverse id maps and attaches the plugin type
 * named in the config. Each Report* call merges the new value into the pool, saves, and calls
 * FlushReports. The On* callbacks update the pool and call FlushReports again. The static
 * reporting counter holds flushing off while a report or the post-login achievements update is in
 * flight.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Lanroro
{
	[Serializable]
	public class GameCenterCache
	{
		public Dictionary<string, GameCenterRecord> records;
		public string playerName;
		public bool logined;
	}

	[Serializable]
	public class GameCenterRecord
	{
		public int rank;
		public int totalplayers;
		public int score;
		public string leaderboard;
		public int timescope;
		public int playerscope;

		public float GetRankPercent()
		{
			// Rank 1 of 100 gives 1 - 0/100 = 1 and rank 100 of 100 gives 0.01; the division is in
			// float, so a totalplayers of 0 yields NaN or infinity instead of throwing.
			return 1 - (rank - 1) / (float)totalplayers;
		}

		public static object ToDict(object obj)
		{
			var record = obj as GameCenterRecord;
			if(record == null) return null;
			var dict = new Dictionary<string, object>();
			dict["rank"] = record.rank;
			dict["totalplayers"] = record.totalplayers;
			dict["score"] = record.score;
			dict["leaderboard"] = record.leaderboard;
			dict["timescope"] = record.timescope;
			dict["playerscope"] = record.playerscope;
			return dict;
		}

		public static object FromDict(object obj)
		{
			var dict = obj as Dictionary<string,object>;
			if(dict == null) return null;

			// Convert.ToInt32 accepts whatever numeric type the parser produced, such as long or
			// double; a missing key throws KeyNotFoundException.
			return new GameCenterRecord {
				rank = Convert.ToInt32(dict["rank"]),
				totalplayers = Convert.ToInt32(dict["totalplayers"]),
				score = Convert.ToInt32(dict["score"]),
				leaderboard = (string)dict["leaderboard"],
				timescope = Convert.ToInt32(dict["timescope"]),
				playerscope = Convert.ToInt32(dict["playerscope"]),
			};
		}
	}

	[Serializable]
	public class ScoreRecord
	{
		public string id;
		public long score;
		public bool reported;
	}

	[Serializable]
	public class AchievementRecord
	{
		public string id;
		public float progress;
		public bool reported;
	}

	[Serializable]
	public class GameCenterPool
	{
		public List<ScoreRecord> scores = new List<ScoreRecord>();
		public List<AchievementRecord> achievements = new List<AchievementRecord>();
	}

	public class GameCenterConfig
	{
		public Dictionary<string, string> leaderboards;
		public Dictionary<string, string> achievements;
		public string plugin;

		public static object ToDict(object obj)
		{
			var o = obj as GameCenterConfig;
			if(o == null) return null;

			var dict = new Dictionary<string, object>();
			dict["plugin"] = o.plugin;
			dict["leaderboards"] = o.leaderboards;
			dict["achievements"] = o.achievements;

			return dict;
		}

		public static object FromDict(object obj)
		{
			var dict = obj as Dictionary<string,object>;
			if(dict == null) return null;

			return new GameCenterConfig {
				plugin = (string)dict["plugin"],
				leaderboards = SerializeUtils.DeserializeDictionary<string>(
					dict["leaderboards"] as IDictionary, SerializeUtils.JsonToObject<string>),
				achievements = SerializeUtils.DeserializeDictionary<string>(
					dict["achievements"] as IDictionary, SerializeUtils.JsonToObject<string>)
			};
		}
	}

	public class GameCenter : SingletonAuto<GameCenter>
	{
		public static Action<string, int, int> _FetchGameCenterRecords;
		public static Func<string> _GetPlayerName;
		public static Func<bool> _IsLogined;
		public static Action _ShowLeaderboardUI;
		public static Action _ShowAchievementsUI;
		public static Action<string, long> _ReportScore;
		public static Action<string, float> _ReportAchievement;
		public static Action _Login;
		public static Action _UpdateAchievements;

		/// <summary>
		/// The pool holds pending and reported values, and the cache holds fetched records and
		/// login state; each change is written with Save.
		/// </summary>
		public static FastSecurityFile<GameCenterPool> poolFile;
		public static FastSecurityFile<GameCenterCache> cacheFile;

		/// <summary>
		/// Count of requests in flight; FlushReports sends nothing while it is above zero.
		/// </summary>
		public static int reporting = 0;
		/// <summary>
		/// Cursors into the pool lists. They move past entries that are already reported or whose
		/// report failed, and reset to zero once a pass finds nothing to send.
		/// </summary>
		int reportingScore;
		int reportingAchievement;
		public static GameCenterConfig config;

		/// <summary>
		/// Reverse of the config maps, from id back to identifier, built in Awake.
		/// </summary>
		Dictionary<string, string> leaderboardMaps = new Dictionary<string, string>();
		Dictionary<string, string> achievementMaps = new Dictionary<string, string>();

		public static Dictionary<string, GameCenterRecord> records = new Dictionary<string, GameCenterRecord>();
		static bool fetchingRecord = false;

		public static event Action<GameCenterRecord> onGameCenterRecordFetched;
		public static event Action<bool> onGameCenterLogined;

		/// <summary>
		/// Each of these lookups returns its input unchanged when no mapping exists.
		/// </summary>
		public string GetLeaderboardIdentifier(string id)
		{
			string identifier;
			if(leaderboardMaps.TryGetValue(id, out identifier))
			{
				return identifier;
			}
			return id;
		}

		public string GetLeaderboardId(string identifier)
		{
			string id;
			if(config.leaderboards.TryGetValue(identifier, out id))
			{
				return id;
			}
			return identifier;
		}

		public string GetAchievementIdentifier(string id)
		{
			string identifier;
			if(achievementMaps.TryGetValue(id, out identifier))
			{
				return identifier;
			}
			return id;
		}

		public string GetAchievementId(string identifier)
		{
			string id;
			if(config.achievements.TryGetValue(identifier, out id))
			{
				return id;
			}
			return identifier;
		}

		void Awake()
		{
			BootStrapper.boots++;

			config = ConfigManager.Instance.ReadConfig<GameCenterConfig>(new ConfigDesc {
				name = "gamecenter_1.0",
				readFormPersist = true,
				readFromRemote = true,
				readFromStreaming = true
			}, GameCenterConfig.FromDict);
			if(config == null || config.plugin == null)
			{
				Debug.LogError("Can not parse gamecenter config!");
				Application.Quit();
				return;
			}

			poolFile = new FastSecurityFile<GameCenterPool>("gcpool_1.3.bin");
			cacheFile = new FastSecurityFile<GameCenterCache>("gccache_1.2.bin");

			// A cache file loaded without records gets an empty map so GetGameCenterRecord and
			// OnGameCenterRecordFetched can index it.
			if(cacheFile.content.records == null)
			{
				cacheFile.content.records = new Dictionary<string, GameCenterRecord>();
			}

			foreach(var pair in config.leaderboards)
			{
				// Add throws ArgumentException if two config entries share a value.
				leaderboardMaps.Add(pair.Value, pair.Key);
			}

			foreach(var pair in config.achievements)
			{
				achievementMaps.Add(pair.Value, pair.Key);
			}

			Type type = Type.GetType(config.plugin);
			if (type == null)
			{
				BootStrapper.boots--;
				return;
			}

			gameObject.AddComponent(type);

			BootStrapper.boots--;
		}

		public void Login(string t)
		{
			// Only the string "0" triggers a login; any other value is ignored.
			if(t == "0")
			{
				if(_Login != null) _Login();
			}
		}

		public string GetPlayerName()
		{
			// Returns the name cached at the last successful login, not a live query.
			return cacheFile.content.playerName;
		}

		public void ShowLeaderboardUI()
		{
			_ShowLeaderboardUI();
		}

		public void ShowAchievementsUI()
		{
			_ShowAchievementsUI();
		}

		public void ReportAscScore(string leaderboardId, int score)
		{
			ReportAscScore (leaderboardId, score, true);
		}

		public void ReportDescScore(string leaderboardId, int score)
		{
			ReportDescScore (leaderboardId, score, true);
		}

		public void ReportAchievement(string achievementId, float progress)
		{
			ReportAchievement(achievementId, progress, true);
		}

		/// <summary>
		/// Keeps the highest score per leaderboard: with 120 pooled, 100 changes nothing while 150
		/// replaces it and marks it unsent. FlushReports runs either way, so earlier unsent entries
		/// are retried.
		/// </summary>
		public void ReportAscScore(string leaderboardId, long score, bool needMerge)
		{
			ScoreRecord old = GetPoolScore(leaderboardId);
			if(old != null)
			{
				if(old.score < score){
					old.score = score;
					old.reported = false;
					poolFile.Save();
				}
			}else{
				old = new ScoreRecord();
				old.id = leaderboardId;
				old.score = score;
				old.reported = false;

				poolFile.content.scores.Add(old);
				poolFile.Save();
			}
			FlushReports();
		}

		/// <summary>
		/// Same as ReportAscScore but keeps the lowest score instead: with 120 pooled, 150 changes
		/// nothing and 100 replaces it.
		/// </summary>
		public void ReportDescScore(string leaderboardId, long score, bool needMerge)
		{
			ScoreRecord old = GetPoolScore(leaderboardId);
			if(old != null)
			{
				if(old.score > score){
					old.score = score;
					old.reported = false;
					poolFile.Save();
				}
			}else{
				old = new ScoreRecord();
				old.id = leaderboardId;
				old.score = score;
				old.reported = false;

				poolFile.content.scores.Add(old);
				poolFile.Save();
			}
			FlushReports();
		}

		public void ReportAchievement(string achievementId, float progress, bool needMerge)
		{
			AchievementRecord old = GetPoolAchievement(achievementId);
			if(old != null)
			{
				if(old.progress < progress){
					old.progress = progress;
					old.reported = false;
					poolFile.Save();
				}
			}else{
				old = new AchievementRecord();
				old.id = achievementId;
				old.progress = progress;
				old.reported = false;
				poolFile.content.achievements.Add(old);
				poolFile.Save();
			}
			FlushReports();
		}

		public void FlushReports()
		{
			// Nothing is sent while the plugin says the player is not logged in; values wait in
			// the pool.
			if(!_IsLogined())
			{
				return;
			}

			Debug.Log("reporting: " + reporting);

			if(reporting > 0) return;

			// At most one report is sent per call, and the next goes out when its success or
			// failure callback calls FlushReports again. Scores are drained before achievements.
			while(reportingScore < poolFile.content.scores.Count)
			{
				var r = poolFile.content.scores[reportingScore];
				if(!r.reported)
				{
					reporting ++;
					_ReportScore(r.id, r.score);
					return;
				}
				reportingScore ++;
			}

			while(reportingAchievement < poolFile.content.achievements.Count)
			{
				var r = poolFile.content.achievements[reportingAchievement];
				if(!r.reported)
				{
					reporting ++;
					_ReportAchievement(r.id, r.progress);
					return;
				}
				reportingAchievement ++;
			}

			// Reached only when no unsent entry lies past either cursor, so failed entries skipped
			// earlier are tried again on the next call.
			reportingAchievement = 0;
			reportingScore = 0;
		}

		static string GetLeaderboardKey(string leaderboardId, int playerScope, int timeScope)
		{
			// For example, leaderboard "high" with player scope 0 and time scope 2 gives
			// "high_0_2".
			return string.Format("{0}_{1}_{2}", leaderboardId, playerScope, timeScope);
		}

		public bool FetchGameCenterRecords(string leaderboardId, int playerScope, int timeScope)
		{
			// Only one fetch runs at a time. The flag is cleared by either fetch callback, and a
			// false return means the request was dropped.
			if(fetchingRecord) return false;
			fetchingRecord = true;
			_FetchGameCenterRecords(leaderboardId, playerScope, timeScope);
			return true;
		}

		public GameCenterRecord GetGameCenterRecord(string leaderboardId, int playerScope, int timeScope)
		{
			GameCenterRecord record = null;
			if(cacheFile.content.records.TryGetValue(
				GetLeaderboardKey(leaderboardId, playerScope, timeScope), out record))
			{
				return record;
			}
			return null;
		}

		public AchievementRecord GetPoolAchievement(string identifier)
		{
			foreach(AchievementRecord t in poolFile.content.achievements)
			{
				if(t.id == identifier)
				{
					return t;
				}
			}
			
			return null;
		}

		public ScoreRecord GetPoolScore(string identifier)
		{
			foreach(ScoreRecord t in poolFile.content.scores)
			{
				if(t.id == identifier)
				{
					return t;
				}
			}
			
			return null;
		}

		public void OnGameCenterLogined(bool success)
		{
			if(success)
			{
				cacheFile.content.logined = true;
				cacheFile.content.playerName = _GetPlayerName();
				cacheFile.Save();
			}
			if(onGameCenterLogined != null) onGameCenterLogined(success);
			if(success)
			{
				// Raised before asking for the server's achievements, so FlushReports waits until
				// OnAchievementsUpdated has merged them and lowered the counter again.
				reporting ++;
				_UpdateAchievements();
			}
		}

		public void OnGameCenterRecordFetched(GameCenterRecord record)
		{
			fetchingRecord = false;
			if(record != null)
			{
				var key = GetLeaderboardKey(record.leaderboard, record.playerscope, record.timescope);
				cacheFile.content.records[key] = record;
				cacheFile.Save();
			}
			if(onGameCenterRecordFetched != null) onGameCenterRecordFetched(record);
		}

		public void OnGameCenterRecordFetchedError(string error)
		{
			Debug.Log("Fetch GameCenter Record Error: " + error);
			fetchingRecord = false;
			if(onGameCenterRecordFetched != null) onGameCenterRecordFetched(null);
		}

		public void OnScoreReported(ScoreRecord record)
		{
			reporting --;
			Debug.Log("Report Score Success");
			var modified = false;

			// Only an entry matching both id and score is removed, so a score raised while this
			// report was in flight stays pooled and is sent later. Removal shifts the next entry
			// into the slot reportingScore points at.
			poolFile.content.scores.RemoveAll(r => {
				modified = true;
				return r.id == record.id && r.score == record.score;
			});

			if(modified)
			{
				poolFile.Save();
			}

			FlushReports();
		}

		public void OnScoreReportFailed()
		{
			Debug.Log("Report Score Fail");
			reporting --;
			// Skips the failed score for this pass; it stays unsent in the pool.
			reportingScore ++;
			FlushReports();
		}

		public void OnAchievementReported(AchievementRecord record)
		{
			reporting --;
			Debug.Log("Report Achievement Success");

			foreach(AchievementRecord r in poolFile.content.achievements)
			{
				if(r.id == record.id)
				{
					// Approximately allows for float rounding; if local progress rose meanwhile,
					// the entry stays unsent.
					if(Mathf.Approximately(r.progress, record.progress))
					{
						r.reported = true;
						poolFile.Save();
						break;
					}
				}
			}

			FlushReports();
		}

		public void OnAchievementReportFailed()
		{
			Debug.Log("Report Achievement Fail");
			reporting --;
			reportingAchievement ++;
			FlushReports();
		}

		public void OnAchievementsUpdated(AchievementRecord[] records)
		{
			bool modified = false;

			foreach(var record in records)
			{
				bool match = false;
				foreach(var r in poolFile.content.achievements)
				{
					if(r.id == record.id)
					{
						// Server progress at or above local wins and counts as reported: local 0.5
						// and server 0.8 gives 0.8, reported. Higher local progress is marked
						// unsent so it is pushed again: local 0.9 and server 0.8 stays 0.9.
						if(r.progress <= record.progress)
						{
							r.progress = record.progress;
							r.reported = true;
							modified = true;
						}
						else if(r.reported)
						{
							r.reported = false;
							modified = true;
						}
						match = true;
						break;
					}
				}

				if(!match)
				{
					// Server-only achievements are added as received, keeping their own reported
					// flag.
					poolFile.content.achievements.Add(record);
					modified = true;
				}
			}

			if(modified)
			{
				poolFile.Save();
			}
			// Lowers the counter raised in OnGameCenterLogined, so this final flush can send.
			reporting --;
			FlushReports();
		}
	}
}
