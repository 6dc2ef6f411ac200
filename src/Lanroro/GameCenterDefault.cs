/*
 * Binds GameCenter's static hooks to handlers that use no online leaderboard service. Score and
 * achievement reports succeed at once, login state is reported as false, record fetches end in an
 * error, and achievement updates return an empty list. Only the two UI calls reach Unity's Social
 * API.
 */
using UnityEngine;

namespace Lanroro
{
	public class GameCenterDefault : MonoBehaviour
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
			GameCenter._FetchGameCenterRecords += FetchGameCenterRecords;
			GameCenter._GetPlayerName += GetPlayerName;
			GameCenter._ShowLeaderboardUI += ShowLeaderboardUI;
			GameCenter._ShowAchievementsUI += ShowAchievementsUI;
			GameCenter._ReportScore += ReportScore;
			GameCenter._ReportAchievement += ReportAchievement;
			GameCenter._UpdateAchievements += UpdateAchievements;
			GameCenter._IsLogined += ()=>{
				return false;
			};
		}
		
		public void FetchGameCenterRecords(string leaderboardId, int playerScope, int timeScope)
		{
		    manager.OnGameCenterRecordFetchedError (string.Empty);
		}
		
		public string GetPlayerName()
		{
		    return "Lanroro";
		}
		
		public void ShowLeaderboardUI()
		{
		    Social.ShowLeaderboardUI ();
		}
		
		public void ShowAchievementsUI()
		{
		    Social.ShowAchievementsUI ();
		}
		
		public void ReportScore(string identifier, long score)
		{
		    // Reported as a success synchronously, with no network call, so callers still receive
		    // a reported record.
		    manager.OnScoreReported (new ScoreRecord(){
				id = identifier,
				score = score,
				reported = true
			});
		}
		
		public void ReportAchievement(string identifier, float progress)
		{
		    manager.OnAchievementReported (new AchievementRecord(){
				id = identifier,
				progress = progress,
				reported = true
			});
		}
		
		public void UpdateAchievements()
		{
		    // An empty array lets listeners finish an update that contains no achievements.
		    manager.OnAchievementsUpdated (new AchievementRecord[0]);
		}
	}
}
