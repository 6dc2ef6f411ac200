/*
 * Adapts GameCenter's static hooks to Google Play Games through Unity's Social API. Awake
 * activates Play Games, subscribes the handlers, including an explicit login hook, and signs in
 * silently when the cache file records an earlier login. Score and achievement calls translate
 * game keys into platform ids with the manager. Their callbacks report back under the original
 * key. Leaderboard fetches load scores and turn the local user's entry into a GameCenterRecord.
 */
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine.SocialPlatforms;

namespace Lanroro
{
	public class GameCenterPlayGame : MonoBehaviour
	{
		
		GameCenter _manager;
		
		public GameCenter manager
		{
			get{
				if(_manager == null)
				{
					_manager = GetComponent<GameCenter>();
				}
				return _manager;
			}
		}
		
		void Awake()
		{
			PlayGamesPlatform.DebugLogEnabled = false;
			// Activate makes Play Games the active Social platform, which must happen before the
			// Social calls in this class.
			PlayGamesPlatform.Activate ();
			GameCenter._FetchGameCenterRecords += FetchGameCenterRecords;
			GameCenter._GetPlayerName += GetPlayerName;
			GameCenter._ShowLeaderboardUI += ShowLeaderboardUI;
			GameCenter._ShowAchievementsUI += ShowAchievementsUI;
			GameCenter._ReportScore += ReportScore;
			GameCenter._ReportAchievement += ReportAchievement;
			GameCenter._IsLogined += PlayGamesPlatform.Instance.IsAuthenticated;
			GameCenter._Login += ()=>{
				Social.localUser.Authenticate((bool success)=>{
					manager.OnGameCenterLogined(success);
				});
			};
			GameCenter._UpdateAchievements += UpdateAchievements;
			
			// Sign-in starts automatically only when the cache says the player had logged in
			// before.
			if(GameCenter.cacheFile.content.logined)
			{
				Social.localUser.Authenticate((bool success)=>{
					manager.OnGameCenterLogined(success);
				});
			}
			
			UnityEngine.SocialPlatforms.GameCenter.GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);
		}
		
		public void FetchGameCenterRecords(string leaderboardId, int playerScope, int timeScope)
		{
			ILeaderboard leaderboard = Social.CreateLeaderboard();
			leaderboard.id = manager.GetLeaderboardId(leaderboardId);
			// The ints are cast straight to Unity's enums, for example playerScope 1 to
			// FriendsOnly and timeScope 2 to AllTime.
			leaderboard.userScope = (UserScope)playerScope;
			leaderboard.timeScope = (TimeScope)timeScope;
			leaderboard.LoadScores((bool success)=>{
				// A successful load with no score for the local user is still treated as an error.
				if(success && leaderboard.localUserScore != null)
				{
					// maxRange becomes the player count, and the long score value is truncated to
					// int.
					manager.OnGameCenterRecordFetched(new GameCenterRecord(){
						rank = leaderboard.localUserScore.rank,
						totalplayers = (int)leaderboard.maxRange,
						score = (int)leaderboard.localUserScore.value,
						leaderboard = leaderboardId,
						playerscope = playerScope,
						timescope = timeScope
					});
				}
				else
				{
					manager.OnGameCenterRecordFetchedError("Can not load leaderboard " + leaderboardId);
				}
			});
		}
		
		public string GetPlayerName()
		{
		    return Social.localUser.userName;
		}
		
		public void ShowLeaderboardUI()
		{
			if(PlayGamesPlatform.Instance.IsAuthenticated())
			    Social.ShowLeaderboardUI ();
			else
			{
				// The alert is given the GameCenter object's name and "Login" as its reply target.
				PJUtils.ShowAlert(string.Empty
					,"Sign in with Google to view achievements and challenges with your friends!"
					,"OK",
					"Cancel",
					GameCenter.Instance.name,
					"Login");
			}
		}
		
		public void ShowAchievementsUI()
		{
			if(PlayGamesPlatform.Instance.IsAuthenticated())
			    Social.ShowAchievementsUI ();
			else
			{
				PJUtils.ShowAlert(string.Empty
					,"Sign in with Google to view achievements and challenges with your friends!"
					,"OK",
					"Cancel",
					GameCenter.Instance.name,
					"Login");
			}
		}
		
		public void ReportScore(string key, long score)
		{
		    string id = manager.GetLeaderboardId (key);
		    Social.ReportScore (score, id, (bool success)=>{
				if(success)
				{
					manager.OnScoreReported (new ScoreRecord(){
						score = score,
						id = key,
						reported = true
					});
				}
				else
				{
					manager.OnScoreReportFailed ();
				}
			});
		}
		
		public void ReportAchievement(string key, float progress)
		{
		    string id = manager.GetAchievementId (key);
		    // Progress is sent as all or nothing: 100 becomes 100 and 50 becomes 0, while the
		    // record below keeps the caller's original progress.
		    Social.ReportProgress (id, progress >= 99.99999f ? 100f : 0f, (bool success)=>{
				if(success)
				{
					manager.OnAchievementReported (new AchievementRecord(){
						progress = progress,
						id = key,
						reported = true
					});
				}
				else
				{
					manager.OnAchievementReportFailed ();
				}
			});
		}
		
		public void UpdateAchievements()
		{
		    // percentCompleted is narrowed from double to float, and ids are mapped back to game
		    // identifiers.
		    Social.LoadAchievements ((IAchievement[] achievements)=>{
		        AchievementRecord[] records = new AchievementRecord[achievements.Length];
				for(var i = 0; i < achievements.Length; i ++)
				{
					records[i] = new AchievementRecord(){
						progress = (float)achievements[i].percentCompleted,
						id = manager.GetAchievementIdentifier(achievements[i].id),
						reported = true
					};
				}
		        manager.OnAchievementsUpdated (records);
			});
		}
	}
}
