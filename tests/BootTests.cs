/*
 * Checks the start-up path. Configs from the shipped StreamingAssets folder, or a copy of them in
 * the save folder, decide which plugin component each manager gets. A remote URL refreshes those
 * copies for the next start, and broken or unknown configs still let the game boot as far as it
 * can. The user's save file must survive restarts and read back empty once damaged.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lanroro;
using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
    [Fact] // job 1
    public void BootAttachesTheShippedPluginsAndLoadsTheNextLevel()
    {
        Boot();
        // Boot leaves the game on level 1, and the next frame must not load again, so levelLoads
        // stays 1.
        Assert.Equal(1, Application.loadedLevel);
        Engine.Step(0.1f);
        Assert.Equal(1, Application.levelLoads);
        Assert.NotNull(FullscreenAdsManager.Instance.GetComponent<FullscreenAdsPluginAndroid>());
        Assert.NotNull(GameCenter.Instance.GetComponent<GameCenterPlayGame>());
        Assert.NotNull(ShareManager.Instance.GetComponent<SharePluginAndroid>());
        Assert.NotNull(StoreManager.Instance.GetComponent<StorePluginGooglePlay>());
    }

    [Fact]
    public void ABrokenConfigLogsAnErrorAndStaysOnTheBootLevel()
    {
        Config("store_1.0", "{ not json");
        var errors = new StringWriter();
        // Debug.LogError writes to Console.Error, so swapping in a StringWriter catches the
        // message. The finally puts a standard error writer back for later tests.
        Console.SetError(errors);
        try { Boot(); }
        finally { Console.SetError(new StreamWriter(Console.OpenStandardError()) { AutoFlush = true }); }
        Assert.Contains("Can not parse store config!", errors.ToString());
        Assert.Equal(1, BootStrapper.boots);
        Assert.Equal(0, Application.loadedLevel);
    }

    [Fact]
    public void APluginThatCantBeFoundIsLeftOutAndTheNextLevelStillLoads()
    {
        foreach (var file in Directory.GetFiles(Application.streamingAssetsPath))
            File.WriteAllText(Path.Combine(Application.persistentDataPath, Path.GetFileName(file)), File.ReadAllText(file).Replace("\"Lanroro.", "\"Lanroro.Unknown"));
        Boot();
        Assert.Equal(1, Application.loadedLevel);
        Assert.Null(StoreManager.Instance.GetComponent<StorePluginGooglePlay>());
    }

    [Fact]
    public void AConfigCopyInTheSaveFolderWinsOverTheShippedOne()
    {
        Config("share_1.0", "{'plugin': 'Lanroro.SharePluginDefault', 'review_link': 'http://review'}");
        Boot();
        Assert.NotNull(ShareManager.Instance.GetComponent<SharePluginDefault>());
        Assert.Null(ShareManager.Instance.GetComponent<SharePluginAndroid>());
    }

    [Fact]
    public void WithARemoteUrlAFreshCopyIsFetchedIntoTheSaveFolder()
    {
        // Binding port 0 lets the system pick a free port, which the HTTP listener takes over once
        // the TCP listener stops.
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        var url = "http://localhost:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
        port.Stop();
        using var server = new HttpListener();
        server.Prefixes.Add(url);
        server.Start();
        new Thread(() =>
        {
            while (true)
            {
                HttpListenerContext context;
                // GetContext throws once the listener is disposed at the end of the test, which
                // ends this thread.
                try { context = server.GetContext(); } catch (Exception) { return; }
                // Only /cb_1.0.json is served, with status 200. Every other config gets an empty
                // 404, so no store copy may be written.
                var body = System.Text.Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath == "/cb_1.0.json" ? "{\"plugin\": \"Lanroro.FullscreenAdsPluginDefault\"}" : "");
                context.Response.StatusCode = body.Length > 0 ? 200 : 404;
                context.Response.OutputStream.Write(body);
                context.Response.Close();
            }
        }) { IsBackground = true }.Start();
        ConfigManager.Instance.remoteUrl = url;

        Boot();
        // The running boot still uses the shipped Android plugin; the fetched copy only counts
        // from the next start.
        Assert.NotNull(FullscreenAdsManager.Instance.GetComponent<FullscreenAdsPluginAndroid>());
        var fetched = Path.Combine(Application.persistentDataPath, "cb_1.0.json");
        // Waits up to 100 × 50 ms, that is 5 seconds, for the file to appear, then 100 ms more so
        // its writing can finish.
        for (int i = 0; i < 100 && !File.Exists(fetched); i++) Thread.Sleep(50);
        Thread.Sleep(100);
        Assert.Contains("FullscreenAdsPluginDefault", File.ReadAllText(fetched));
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "store_1.0.json")));

        Restart();
        Boot();
        Assert.NotNull(FullscreenAdsManager.Instance.GetComponent<FullscreenAdsPluginDefault>());
    }

    [Fact]
    public void ASaveFileSurvivesARestartIsNotPlainTextAndADamagedOneStartsEmpty()
    {
        Boot().data.coins = 1234;
        user.Save();
        var path = Path.Combine(Application.persistentDataPath, "userdata.bin");
        var bytes = File.ReadAllBytes(path);
        // The saved field name must not show up when the bytes are read as text.
        Assert.DoesNotContain("coins", System.Text.Encoding.UTF8.GetString(bytes));

        Restart();
        Assert.Equal(1234, Boot().data.coins);

        // Flipping one bit near the end damages the file, and loading it must give an empty save
        // with 0 coins.
        bytes[bytes.Length - 3] ^= 1;
        File.WriteAllBytes(path, bytes);
        Restart();
        Assert.Equal(0, Boot().data.coins);
    }
}
