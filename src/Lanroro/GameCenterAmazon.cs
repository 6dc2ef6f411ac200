/*
 * Connects the GameCenter component's static hooks to Amazon GameCircle through the AGS clients.
 * Awake subscribes this component's handlers, creates a GameCircleManager object, wires readiness
 * events and starts the client with pop-ups and sign-in on. Score and achievement reports go out
 * only when the service is ready, and each one registers a completion handler that removes itself
 * after it runs. Results, failures and login state are passed back to the GameCenter manager.
 * Leaderboard record fetching is not supported here, and the player name is a fixed string.
 */
using UnityEngine;

namespace Lanroro
{
	public class GameCenterAmazon : MonoBehaviour
	{
		
		/// <summary>
		/// Cached GameCenter, filled lazily by the manager property from the same GameObject, so
		/// that component must sit beside this one.
		/// </summary>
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
		
		bool logined;
		
		void Awake()
		{
			GameCenter._FetchGameCenterRecords += FetchGameCenterRecords;
			GameCenter._GetPlayerName += GetPlayerName;
			GameCenter._ShowLeaderboardUI += ShowLeaderboardUI;
			GameCenter._ShowAchievementsUI += ShowAchievementsUI;
			GameCenter._ReportScore += ReportScore;
			GameCenter._ReportAchievement += ReportAchievement;
			// Login state is read straight from GameCircle's service readiness rather than from a
			// stored flag.
			GameCenter._IsLogined += ()=>{
				return AGSClient.IsServiceReady();
			};
			GameCenter._UpdateAchievements += ()=>{
				AGSAchievementsClient.RequestAchievements(0);
			};
			
			var gameCircleManager = new GameObject("GameCircleManager");
			gameCircleManager.AddComponent<GameCircleManager> ();
			// The readiness handlers are attached before Init, so they are in place when
			// initialisation reports its outcome.
			AGSClient.ServiceReadyEvent += serviceReadyHandler;
			AGSClient.ServiceNotReadyEvent += serviceNotReadyHandler;
			bool enablePopUps = true;
			bool enableSignIn = true;
			bool proxySet = false;
			AGSClient.Init(enablePopUps, enableSignIn, proxySet);
			
			// Maps each returned achievement's platform id back to the game identifier through the
			// manager and marks it reported; an empty response yields an empty array.
			AGSAchievementsClient.RequestAchievementsCompleted += (AGSRequestAchievementsResponse response) => {
				AchievementRecord[] achis = new AchievementRecord[response.achievements.Count];
				for(var i = 0; i < response.achievements.Count; i ++)
				{
					achis[i] = new AchievementRecord(){
						id = manager.GetAchievementIdentifier(response.achievements[i].id),
						progress = response.achievements[i].progress,
						reported = true
					};
				}
				manager.OnAchievementsUpdated(achis);
			};
		}
		
		public void FetchGameCenterRecords(string leaderboardId, int playerScope, int timeScope)
		{
		    // Fetching is unsupported here, so the caller gets an error with an empty message
		    // right away.
		    manager.OnGameCenterRecordFetchedError (string.Empty);
		}
		
		public string GetPlayerName()
		{
		    return "Lanroro";
		}
		
		public void ShowLeaderboardUI()
		{
			if(!AGSClient.IsServiceReady())
			{
				PJUtils.ShowMessage("Error", "GameCircle's not ready.", "Cancel");
				return;
			}
		    AGSLeaderboardsClient.ShowLeaderboardsOverlay ();
		}
		
		public void ShowAchievementsUI()
		{
			if(!AGSClient.IsServiceReady())
			{
				PJUtils.ShowMessage("Error", "GameCircle's not ready.", "Cancel");
				return;
			}
		    AGSAchievementsClient.ShowAchievementsOverlay ();
		}
		
		public void ReportScore(string identifier, long score)
		{
			if(AGSClient.IsServiceReady())
			{
				// Declared as null first so the lambda can refer to itself and unsubscribe after
				// its first call.
				System.Action<AGSSubmitScoreResponse> newHandler = null;
				newHandler = (AGSSubmitScoreResponse response) => {
					Debug.Log(response.error);
					if(response.IsError())
					{
						manager.OnScoreReportFailed();
					}
					else
					{
						// The leaderboard comes from the response and is mapped back to a game
						// identifier, while the score is the captured argument.
						manager.OnScoreReported (new ScoreRecord(){
							id = manager.GetLeaderboardIdentifier(response.leaderboardId),
							reported = true,
							score = score
						});
					}
					AGSLeaderboardsClient.SubmitScoreCompleted -= newHandler;
				};
				AGSLeaderboardsClient.SubmitScoreCompleted += newHandler;
				AGSLeaderboardsClient.SubmitScore (manager.GetLeaderboardId(identifier), score, 0);
			}
			else
			{
				// When the service is not ready, nothing is submitted and failure is reported at
				// once.
				manager.OnScoreReportFailed();
			}
		}
		
		public void ReportAchievement(string identifier, float progress)
		{
			if(AGSClient.IsServiceReady())
			{
			    System.Action<AGSUpdateAchievementResponse> newHandler = null;
			    newHandler = (AGSUpdateAchievementResponse response) => {
			        if(response.IsError())
			        {
			            manager.OnAchievementReportFailed();
					}
					else
					{
						// The record uses the caller's identifier and progress rather than values
						// from the response.
						manager.OnAchievementReported (new AchievementRecord(){
							id = identifier,
							progress = progress,
							reported = true
						});
					}
			        AGSAchievementsClient.UpdateAchievementCompleted -= newHandler;
				};
			    AGSAchievementsClient.UpdateAchievementCompleted += newHandler;
				AGSAchievementsClient.UpdateAchievementProgress(manager.GetAchievementId(identifier), progress, 0);
			}
			else
			{
				manager.OnAchievementReportFailed();
			}
		}
		
		private void serviceNotReadyHandler(string error)
		{
		    Debug.Log("Service is not ready:" + error);
			manager.OnGameCenterLogined(false);
		}
		
		private void serviceReadyHandler()
		{
		    Debug.Log("Service is ready");
			manager.OnGameCenterLogined(true);
		}
	}
}
