/*
 * Boots the game with a chosen ads config and checks which ad network the fullscreen ads manager
 * asks to cache and show interstitials and more-games pages. It does this through the recorded
 * Java calls and the answers the test scripts for them. It also checks how Java callbacks become
 * the manager's events, and how pause, resume and quit reach Chartboost.
 */
using Lanroro;
using UnityEngine;
using Xunit;

public class AdsTests : GameTest
{
    /// <summary>
    /// These are class-name prefixes; a method name is appended to match a recorded call, e.g.
    /// Chartboost + "showInterstitial".
    /// </summary>
    const string Chartboost = "com.chartboost.sdk.Chartboost.";
    const string Mopub = "com.lanroro.libs.MopubInterstitial.";

    void BootAndroidAds(string mopub = "")
    {
        // When mopub is given, it is spliced in before the closing brace, e.g. ", 'mopub_id':
        // 'mp'" adds a MoPub id to the same config.
        Config("cb_1.0", "{'plugin': 'Lanroro.FullscreenAdsPluginAndroid', 'app_id': 'app', 'cb_sign': 'sign'" + mopub + "}");
        Boot();
    }

    [Fact] // job 2
    public void TheDefaultPluginNeverHasAnInterstitial()
    {
        Config("cb_1.0", "{'plugin': 'Lanroro.FullscreenAdsPluginDefault'}");
        Boot();
        Assert.False(FullscreenAdsManager.Instance.ShowInterstitialImmediate("level"));
    }

    [Fact] // job 2
    public void AndroidShowsACachedChartboostInterstitialElseCachesOne()
    {
        BootAndroidAds();
        // The range drops the setup call's first argument and compares the rest.
        Assert.Equal(new object[] { "FullscreenAdsManager", "app", "sign" }, Calls("com.lanroro.libs.ChartBoost.setup")[0][1..]);
        // Nothing is cached yet, so showing fails, and a cache request for the same location must
        // follow.
        Assert.False(FullscreenAdsManager.Instance.ShowInterstitialImmediate("level"));
        Assert.Equal("level", Calls(Chartboost + "cacheInterstitial")[0][0]);

        // From here on, hasInterstitial answers true only for the location level.
        Answer(Chartboost + "hasInterstitial", args => (string)args[0] == "level");
        Assert.True(FullscreenAdsManager.Instance.ShowInterstitialImmediate("level"));
        Assert.Equal("level", Calls(Chartboost + "showInterstitial")[0][0]);
    }

    [Fact] // job 2
    public void MopubIsTheFallbackAndCachesWhenChartboostFailsToCache()
    {
        BootAndroidAds(", 'mopub_id': 'mp'");
        Assert.Equal("mp", Calls(Mopub + "createAds")[0][2]);
        // A failed Chartboost cache, delivered as a Unity message, makes MoPub cache instead.
        Send("FullscreenAdsManager", "CB_OnInterstitialCacheFailed", "level");
        Assert.Single(Calls(Mopub + "cacheInterstitial"));

        Answer(Mopub + "hasCachedInterstitial", args => true);
        Assert.True(FullscreenAdsManager.Instance.ShowInterstitialImmediate("level"));
        Assert.Single(Calls(Mopub + "showInterstitial"));
        Assert.Empty(Calls(Chartboost + "showInterstitial"));
    }

    [Fact] // job 3
    public void MoreGamesAreCachedAndShownAtTheDefaultLocation()
    {
        BootAndroidAds();
        FullscreenAdsManager.Instance.CacheMoreGames();
        Assert.Equal("Default", Calls(Chartboost + "cacheMoreApps")[0][0]);
        Assert.False(FullscreenAdsManager.Instance.HasCachedMoreGames());
        Answer(Chartboost + "hasMoreApps", args => (string)args[0] == "Default");
        Assert.True(FullscreenAdsManager.Instance.HasCachedMoreGames());
        FullscreenAdsManager.Instance.ShowMoreGames();
        Assert.Equal("Default", Calls(Chartboost + "showMoreApps")[0][0]);
    }

    [Fact] // job 4
    public void JavaCallbacksRaiseTheEventsAndTheLifeCycleReachesChartboost()
    {
        BootAndroidAds();
        string raised = "";
        FullscreenAdsManager.onInterstitialDimissed += () => raised += "dismissed ";
        FullscreenAdsManager.onInterstitialClosed += () => raised += "closed ";
        FullscreenAdsManager.onMoreGamesDimissed += () => raised += "more-dismissed ";
        FullscreenAdsManager.onMoreGamesClosed += () => raised += "more-closed";
        foreach (var message in new[] { "CB_OnInterstitialDimissed", "CB_OnInterstitialClosed", "CB_OnMoreGamesDimissed", "CB_OnMoreGamesClosed" })
            Send("FullscreenAdsManager", message);
        Assert.Equal("dismissed closed more-dismissed more-closed", raised);

        // Clears the calls recorded so far, so only the life-cycle calls are compared.
        AndroidJavaObject.calls.Clear();
        Engine.Pause(true);
        Engine.Pause(false);
        Engine.Quit();
        // Pausing maps to onPause then onStop, resuming maps to onStart then onResume, and
        // quitting maps to onDestroy.
        Assert.Equal(new[] { "onPause", "onStop", "onStart", "onResume", "onDestroy" },
            AndroidJavaObject.calls.FindAll(c => c.className == "com.chartboost.sdk.Chartboost").ConvertAll(c => c.method));
    }
}
