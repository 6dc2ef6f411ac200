// Stand-in for Amazon GameCircle's Unity plugin (AGSClient, AGSLeaderboardsClient, AGSAchievementsClient,
// GameCircleManager and the responses src/ reads). Not ready unless a test sets AGSClient.ready. Submitted
// scores and progress are kept here; the answers come through the plugin's events on the next frame, as
// GameCircleManager would hand on the native side's messages.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AGSClient
{
	public static bool ready;
	/// <summary>The overlay last shown.</summary>
	public static string shownOverlay;
	internal static List<Action> answers = new List<Action>();
	public static event Action ServiceReadyEvent;
	public static event Action<string> ServiceNotReadyEvent;

	public static bool IsServiceReady() { return ready; }

	/// <summary>
	/// All three arguments are ignored here, unlike the plugin, which uses them; the stub only
	/// queues a ready or not-ready answer.
	/// </summary>
	public static void Init(bool enablePopUps, bool enableSignIn, bool proxySet)
	{
		answers.Add(() =>
		{
			if (ready) { if (ServiceReadyEvent != null) ServiceReadyEvent(); }
			else if (ServiceNotReadyEvent != null) ServiceNotReadyEvent("GameCircle is not available");
		});
	}

	internal static string Error() { return ready ? null : "GameCircle is not ready"; }
}

public class GameCircleManager : MonoBehaviour
{
	void Update()
	{
		var due = AGSClient.answers.ToArray();
		AGSClient.answers.Clear();
		foreach (var answer in due) answer();
	}
}

public class AGSRequestResponse
{
	public string error;
	public bool IsError() { return !string.IsNullOrEmpty(error); }
}

public class AGSSubmitScoreResponse : AGSRequestResponse
{
	public string leaderboardId;
}

public class AGSUpdateAchievementResponse : AGSRequestResponse { }

public class AGSAchievement
{
	public string id;
	public float progress;
}

public class AGSRequestAchievementsResponse : AGSRequestResponse
{
	public List<AGSAchievement> achievements;
}

public class AGSLeaderboardsClient
{
	/// <summary>Best score per leaderboard id.</summary>
	public static Dictionary<string, long> scores = new Dictionary<string, long>();
	public static event Action<AGSSubmitScoreResponse> SubmitScoreCompleted;

	public static void SubmitScore(string leaderboardId, long score, int userData)
	{
		var response = new AGSSubmitScoreResponse { leaderboardId = leaderboardId, error = AGSClient.Error() };
		long best;
		if (!response.IsError() && (!scores.TryGetValue(leaderboardId, out best) || best < score)) scores[leaderboardId] = score;
		AGSClient.answers.Add(() => { if (SubmitScoreCompleted != null) SubmitScoreCompleted(response); });
	}

	/// <summary>
	/// Shows nothing, unlike the plugin, which opens the GameCircle leaderboards overlay; only the
	/// name is recorded in shownOverlay.
	/// </summary>
	public static void ShowLeaderboardsOverlay() { AGSClient.shownOverlay = "leaderboards"; }
}

public class AGSAchievementsClient
{
	public static Dictionary<string, float> progress = new Dictionary<string, float>();
	public static event Action<AGSUpdateAchievementResponse> UpdateAchievementCompleted;
	public static event Action<AGSRequestAchievementsResponse> RequestAchievementsCompleted;

	public static void UpdateAchievementProgress(string achievementId, float percent, int userData)
	{
		var response = new AGSUpdateAchievementResponse { error = AGSClient.Error() };
		float old;
		progress.TryGetValue(achievementId, out old);
		if (!response.IsError()) progress[achievementId] = Math.Max(old, percent);
		AGSClient.answers.Add(() => { if (UpdateAchievementCompleted != null) UpdateAchievementCompleted(response); });
	}

	public static void RequestAchievements(int userData)
	{
		var response = new AGSRequestAchievementsResponse { error = AGSClient.Error(), achievements = new List<AGSAchievement>() };
		foreach (var pair in progress) response.achievements.Add(new AGSAchievement { id = pair.Key, progress = pair.Value });
		AGSClient.answers.Add(() => { if (RequestAchievementsCompleted != null) RequestAchievementsCompleted(response); });
	}

	/// <summary>
	/// Likewise opens no achievements overlay and only records the name.
	/// </summary>
	public static void ShowAchievementsOverlay() { AGSClient.shownOverlay = "achievements"; }
}
