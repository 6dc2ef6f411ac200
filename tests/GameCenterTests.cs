/*
 * Runs the game center against the stubbed Play Games and GameCircle services. Scores and
 * achievements are pooled locally, sent once a player is signed in, retried after a failure and
 * merged with the service's own achievements. It also checks sign-in through the alert, silent
 * sign-in on the next start, and fetching a player's rank.
 */
using System.Collections.Generic;
using GooglePlayGames;
using Lanroro;
using UnityEngine;
using Xunit;

public class GameCenterTests : GameTest
{
    /// <summary>
    /// The pool as stored in the game center's pool file, read back to see what is still unsent.
    /// </summary>
    static GameCenterPool Pool { get { return GameCenter.poolFile.content; } }

    static void SignIn(string account = "Ann")
    {
        PlayGamesPlatform.account = account;
        // Login("0") signs in where "1" does not; the 0.3 seconds of frames give the sign-in time
        // to finish.
        GameCenter.Instance.Login("0");
        Frames(0.3f);
    }

    [Fact] // job 5
    public void ThePoolKeepsTheHighestAscendingAndTheLowestDescendingScore()
    {
        Boot();
        // Ascending keeps the higher score, so 10 then 7 leaves 10. Descending keeps the lower
        // score, so 50 then 60 leaves 50.
        GameCenter.Instance.ReportAscScore("stars", 10);
        GameCenter.Instance.ReportAscScore("stars", 7);
        GameCenter.Instance.ReportDescScore("time", 50);
        GameCenter.Instance.ReportDescScore("time", 60);
        Assert.Equal(10, GameCenter.Instance.GetPoolScore("stars").score);
        Assert.Equal(50, GameCenter.Instance.GetPoolScore("time").score);
    }

    [Fact] // job 5
    public void SignedInScoresGoOneAtATimeAndLeaveThePool()
    {
        Boot();
        SignIn();
        GameCenter.Instance.ReportAscScore("stars", 10);
        GameCenter.Instance.ReportAscScore("level", 3);
        var scores = PlayGamesPlatform.Instance.scores;
        // The first score goes out at once under its mapped id. The second, level, waits for the
        // next frame and is sent under its own name.
        Assert.Equal(10, scores["LEADERBOARD_ID_STARS"]["Ann"]);
        Assert.False(scores.ContainsKey("level"));
        Engine.Step(0.1f);
        Assert.Equal(3, scores["level"]["Ann"]);
        // After that frame one entry still remains; the pool is empty only a frame later.
        Assert.Single(Pool.scores);
        Engine.Step(0.1f);
        Assert.Empty(Pool.scores);
    }

    [Fact] // job 5
    public void AFailedSendIsRetriedOnTheNextPass()
    {
        Boot();
        SignIn();
        // While offline the send fails, and the score stays pooled until FlushReports sends it
        // again.
        PlayGamesPlatform.offline = true;
        GameCenter.Instance.ReportAscScore("stars", 10);
        Frames(0.3f);
        Assert.Single(Pool.scores);
        PlayGamesPlatform.offline = false;
        GameCenter.Instance.FlushReports();
        Frames(0.3f);
        Assert.Empty(Pool.scores);
        Assert.Equal(10, PlayGamesPlatform.Instance.scores["LEADERBOARD_ID_STARS"]["Ann"]);
    }

    [Fact] // job 5, 7
    public void AmazonSignsInWhenGameCircleIsReadyAndSendsScores()
    {
        // The GameCircle stub reports ready only when this is set. The frames let its queued ready
        // answer arrive through GameCircleManager's Update.
        AGSClient.ready = true;
        Config("gamecenter_1.0", "{'plugin': 'Lanroro.GameCenterAmazon', 'leaderboards': {'stars': 'amazon.stars'}, 'achievements': {}}");
        Boot();
        Frames(0.2f);
        Assert.Equal("Lanroro", GameCenter.Instance.GetPlayerName());
        GameCenter.Instance.ReportAscScore("stars", 12);
        Assert.Equal(12, AGSLeaderboardsClient.scores["amazon.stars"]);
        Assert.Single(Pool.scores);
        Engine.Step(0.1f);
        Assert.Empty(Pool.scores);
    }

    [Fact] // job 6
    public void AchievementProgressOnlyRisesAndIsMarkedReportedOnceSent()
    {
        Boot();
        GameCenter.Instance.ReportAchievement("popstaradv.achievement1", 100f);
        GameCenter.Instance.ReportAchievement("popstaradv.achievement1", 40f);
        var record = GameCenter.Instance.GetPoolAchievement("popstaradv.achievement1");
        // A lower progress never replaces a higher one, so 100 then 40 stays 100, and it remains
        // unreported until a sign-in sends it.
        Assert.Equal(100f, record.progress);
        Assert.False(record.reported);
        SignIn();
        Assert.True(record.reported);
        Assert.Equal(100, PlayGamesPlatform.Instance.achievements["ACHIEVEMENT_ID_1"]);
    }

    [Fact] // job 6
    public void AfterSignInTheServicesAchievementsAreMerged()
    {
        Boot();
        GameCenter.Instance.ReportAchievement("popstaradv.achievement1", 50f);
        GameCenter.Instance.ReportAchievement("popstaradv.achievement2", 100f);
        var server = PlayGamesPlatform.Instance.achievements;
        // The service is ahead on achievement 1 (80 against 50), behind on 2 (20 against 100) and
        // alone on 3. After sign-in each side takes the higher value, and the pool gains 3.
        server["ACHIEVEMENT_ID_1"] = 80;
        server["ACHIEVEMENT_ID_2"] = 20;
        server["ACHIEVEMENT_ID_3"] = 100;
        SignIn();
        Assert.Equal(80f, GameCenter.Instance.GetPoolAchievement("popstaradv.achievement1").progress);
        Assert.Equal(100, server["ACHIEVEMENT_ID_2"]);
        Assert.True(GameCenter.Instance.GetPoolAchievement("popstaradv.achievement2").reported);
        Assert.Equal(100f, GameCenter.Instance.GetPoolAchievement("popstaradv.achievement3").progress);
    }

    [Fact] // job 7
    public void LoginSavesThePlayerAndTheNextStartSignsInSilently()
    {
        Boot();
        Assert.False(PlayGamesPlatform.Instance.IsAuthenticated());
        // Stays null until the event is raised, so a missing event is not mistaken for a failed
        // login.
        bool? logined = null;
        GameCenter.onGameCenterLogined += success => logined = success;
        SignIn("Ann");
        Assert.True(logined);
        Assert.Equal("Ann", GameCenter.Instance.GetPlayerName());

        Restart();
        // Same account on a fresh start: no Login call is made, yet sign-in still happens.
        PlayGamesPlatform.account = "Ann";
        Boot();
        Frames(0.2f);
        Assert.True(PlayGamesPlatform.Instance.IsAuthenticated());
        Assert.Equal("Ann", GameCenter.Instance.GetPlayerName());
    }

    [Fact] // job 8
    public void PlayGamesAsksToSignInFirstAndItsOkSignsIn()
    {
        Boot();
        PlayGamesPlatform.account = "Ann";
        GameCenter.Instance.ShowLeaderboardUI();
        Assert.Null(PlayGamesPlatform.Instance.shownUI);
        var alert = Calls(Utils + "ShowAlert")[0];
        // The slice skips the first three arguments; the rest are the two buttons, then the object
        // and method that get the answer.
        Assert.Equal(new object[] { "OK", "Cancel", "GameCenter", "Login" }, alert[3..]);
        Send("GameCenter", "Login", "1");
        Frames(0.2f);
        // Answer 1 (Cancel) leaves the player signed out; 0 (OK) signs in.
        Assert.False(PlayGamesPlatform.Instance.IsAuthenticated());
        Send("GameCenter", "Login", "0");
        Frames(0.2f);
        GameCenter.Instance.ShowAchievementsUI();
        Assert.Equal("achievements", PlayGamesPlatform.Instance.shownUI);
    }

    [Fact] // job 8
    public void AmazonSaysGameCircleIsNotReady()
    {
        Config("gamecenter_1.0", "{'plugin': 'Lanroro.GameCenterAmazon', 'leaderboards': {}, 'achievements': {}}");
        Boot();
        GameCenter.Instance.ShowLeaderboardUI();
        // With AGSClient.ready left unset, GameCircle is not ready, so a message is shown instead
        // of the overlay.
        Assert.Equal("GameCircle's not ready.", Calls(Utils + "ShowMessage")[0][2]);
        Assert.Null(AGSClient.shownOverlay);
    }

    [Fact] // job 9
    public void PlayGamesFetchesTheRecordOneAtATime()
    {
        Boot();
        SignIn();
        GameCenter.Instance.ReportAscScore("stars", 40);
        PlayGamesPlatform.Instance.scores["LEADERBOARD_ID_STARS"]["Bob"] = 90;
        var fetched = new List<GameCenterRecord>();
        GameCenter.onGameCenterRecordFetched += fetched.Add;
        Assert.True(GameCenter.Instance.FetchGameCenterRecords("stars", 0, 2));
        // A second fetch for the same board and range is refused while the first is pending.
        Assert.False(GameCenter.Instance.FetchGameCenterRecords("stars", 0, 2));
        Engine.Step(0.1f);
        var record = Assert.Single(fetched);
        // Bob's 90 beats Ann's 40, so Ann is rank 2 of 2 players.
        Assert.Equal(new[] { 2, 2, 40 }, new[] { record.rank, record.totalplayers, record.score });
        Assert.Same(record, GameCenter.Instance.GetGameCenterRecord("stars", 0, 2));
        Assert.Equal(0.5f, record.GetRankPercent());
    }

    [Fact] // job 9
    public void TheDefaultPluginAnswersAFetchWithNull()
    {
        Config("gamecenter_1.0", "{'plugin': 'Lanroro.GameCenterDefault', 'leaderboards': {}, 'achievements': {}}");
        Boot();
        var fetched = new List<GameCenterRecord>();
        GameCenter.onGameCenterRecordFetched += fetched.Add;
        Assert.True(GameCenter.Instance.FetchGameCenterRecords("stars", 0, 2));
        // The default plugin raises the event at once with null, so no fetch stays pending and the
        // next one is accepted.
        Assert.Null(Assert.Single(fetched));
        Assert.True(GameCenter.Instance.FetchGameCenterRecords("stars", 0, 2));
    }
}
