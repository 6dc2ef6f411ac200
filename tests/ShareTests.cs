/*
 * Tests ShareManager's sharing, rating, Weixin and screenshot paths across its share plugins.
 * Native calls are checked through the recorded Calls log under the Utils prefix. Native answers
 * are faked with Answer, and native callbacks reach ShareManager through Send. With no share_1.0
 * config the Android plugin is in use: it rates on Google Play and builds its share link from the
 * app package name.
 */
using Lanroro;
using UnityEngine;
using Xunit;

public class ShareTests : GameTest
{
    /// <summary>
    /// This is the link the Android plugin appends after " - " when no share_1.0 config is given.
    /// </summary>
    const string Link = "https://play.google.com/store/apps/details?id=APP_PACKAGE_NAME";

    [Fact] // job 10
    public void AndroidSharesTextWithTheShareLink()
    {
        Boot();
        ShareManager.Instance.ShareWithURL("Top score!");
        // Argument 1 of the first Share call holds the combined text. Argument 0 is not checked.
        Assert.Equal("Top score! - " + Link, Calls(Utils + "Share")[0][1]);
    }

    [Fact] // job 11
    public void TheDefaultPluginOpensTheReviewAndDeveloperLinks()
    {
        // The default plugin opens links through Application instead of native calls, so openedURL
        // shows the last link it opened.
        Config("share_1.0", "{'plugin': 'Lanroro.SharePluginDefault', 'review_link': 'http://review', 'developer_link': 'http://dev'}");
        Boot();
        ShareManager.Instance.RateApp();
        Assert.Equal("http://review", Application.openedURL);
        ShareManager.Instance.ShowDeveloperPage();
        Assert.Equal("http://dev", Application.openedURL);
    }

    [Fact] // job 11
    public void AndroidRatesOnGooglePlayOrOnAmazonByTheConfig()
    {
        Boot();
        ShareManager.Instance.RateApp();
        Assert.Equal("APP_PACKAGE_NAME", Calls(Utils + "RateAppInGooglePlay")[0][1]);

        Restart();
        // Setting the amazon flag in the config switches rating to RateAppInAmazon, which receives
        // app_id instead of the package name.
        Config("share_1.0", "{'plugin': 'Lanroro.SharePluginAndroid', 'app_id': 'amz', 'amazon': true}");
        Boot();
        ShareManager.Instance.RateApp();
        Assert.Equal("amz", Calls(Utils + "RateAppInAmazon")[0][1]);
    }

    [Fact] // job 12
    public void WeixinNeedsAnId()
    {
        // Even though the native side says it can share, a config without weixin_id skips
        // registration and CanShareWithWeixin reports false.
        Answer(Utils + "CanShareWithWeixin", args => true);
        Boot();
        Assert.Empty(Calls(Utils + "RegisterWeixin"));
        Assert.False(ShareManager.Instance.CanShareWithWeixin());
    }

    [Fact] // job 12
    public void WeixinIsRegisteredAndTheChosenTargetGetsTheWebpage()
    {
        Config("share_1.0", "{'plugin': 'Lanroro.SharePluginAndroid', 'share_link': 'http://game', 'weixin_id': 'wx1'}");
        Answer(Utils + "CanShareWithWeixin", args => true);
        Boot();
        // The weixin_id is registered during boot and passed as the first argument.
        Assert.Equal("wx1", Calls(Utils + "RegisterWeixin")[0][0]);
        Assert.True(ShareManager.Instance.CanShareWithWeixin());

        ShareManager.Instance.ShareWebpageWithWeixin("Title", "About");
        var alert = Calls(Utils + "ShowAlert")[0];
        // The target is chosen through a native alert. Index 0 is not checked, and its last two
        // arguments name the object and method that receive the choice.
        Assert.Equal(new object[] { "Share to Weixin", "", "Share to Friends", "Share to Timeline", "ShareManager", "OnWeixinChoose" }, alert[1..]);
        // The choice "1" comes back as the integer 1, the last argument after the share link,
        // title and description.
        Send((string)alert[5], (string)alert[6], "1");
        Assert.Equal(new object[] { "http://game", "Title", "About", 1 }, Calls(Utils + "ShareWebPageWithWeixin")[0]);
    }

    [Fact] // job 13
    public void AScreenshotIsTakenAtTheEndOfTheFrameAndSharedAsPng()
    {
        Boot();
        byte[] png = null;
        ShareManager._ShareImage += (bytes, text, url) => png = bytes;
        ShareManager.Instance.StartCoroutine(ShareManager.Instance.ShareScreenshot("Look"));
        // png is still null right after StartCoroutine because the capture waits for the end of
        // the frame. Frames(0.2f) lets it run.
        Assert.Null(png);
        Frames(0.2f);
        // Only the first four bytes are compared, against a fixed header.
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, png[..4]);
        Assert.Equal("Look - " + Link, Calls(Utils + "Share")[0][1]);
        // No Texture2D may remain once the screenshot has been encoded.
        Assert.Empty(Object.FindObjectsOfType<Texture2D>());
    }

    [Fact] // job 14
    public void ShareAndRateCallbacksRaiseTheirEvents()
    {
        Boot();
        string raised = "";
        ShareManager.onShareDone += () => raised += "share ";
        ShareManager.onRateDone += () => raised += "rate";
        // Each native callback name maps to its own event, and the string records the order in
        // which they were raised.
        Send("ShareManager", "OnShareDone");
        Send("ShareManager", "AppiraterWillPresentModalView");
        Assert.Equal("share rate", raised);
    }
}
