using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;
using ToClient = WebProtocol.Memory.ToClient;

public class ServerTests : Harness
{
    /// <summary>
    /// Starts each test with the session marked unauthorized, so an authorized flag can only come
    /// from the test's own start.
    /// </summary>
    public ServerTests() { MemoryKPIManager.GetSharedInstance().SetIsAuthorized(false); }

    public override void Dispose()
    {
        GameServer.Stop();
        base.Dispose();
    }

    private static void StartServer(string folder)
    {
        Environment.SetEnvironmentVariable(WWW.ServerSetting, GameServer.Start(folder));
    }

    private static bool LeaveTitleWithSecondButton()
    {
        Load(SceneType.SCENE_TITLE);
        Run(1.5f);
        Assert.True(Tap("Canvas/Panel/Button_Gameplay_Google"));
        // Waits up to 20 s of real time for either the game or the menu, whichever the start leads
        // to.
        return RunUntilReal(() => Engine.ActiveScene == (int)SceneType.SCENE_GAME || Engine.ActiveScene == (int)SceneType.SCENE_MENU, 20f);
    }

    [Fact]
    public void TheSecondStartButtonJoinsAndAClearedStageComesBackFromTheServer()
    {
        StartServer(Path.Combine(DataPath, "maps"));
        Assert.True(LeaveTitleWithSecondButton());
        Assert.True(MemoryKPIManager.GetSharedInstance().GetIsAuthorized());

        UserData.Get.ClearStageInfo(1, 3, 4321);
        ToClient.GetUserStage got = null;
        Assert.True(RunUntilReal(() =>
        {
            // Asks only while no answer has come, then waits until the answer lists stage 1 as
            // cleared. Its stars and score must be the 3 and 4321 given to ClearStageInfo.
            if (got == null) MemoryKPIManager.GetSharedInstance().GetUserStage(1, 300, r => got = r as ToClient.GetUserStage);
            return got != null && got.userStageList.Exists(s => s.stage == 1 && s.clear);
        }, 10f));
        MemoryKPIManager.UserStageData stage = got.userStageList.Find(s => s.stage == 1);
        Assert.Equal(3, stage.stars);
        Assert.Equal(4321, stage.score);
    }

    [Fact]
    public void ALaterRunLogsInAndRestoresTheSavedProgress()
    {
        StartServer(Path.Combine(DataPath, "maps"));
        Assert.True(LeaveTitleWithSecondButton());
        UserData.Get.ClearStageInfo(1, 2, 900);
        // Gives the clear a second of real time before everything is torn down.
        RunUntilReal(() => false, 1f);

        // The game and its server end; the local progress is wiped, the user id and api key kept.
        UserData.Get.SetPlayerStage(new System.Collections.Generic.List<bool>(new bool[300]), new System.Collections.Generic.List<int>(new int[300]), new System.Collections.Generic.List<int>(new int[300]));
        GameServer.Stop();
        Engine.Reset();
        PlayerPrefs.Reload();

        // On the restart the log must show a login and no join, and the cleared stage with its 900
        // score comes back into the wiped progress.
        StartServer(Path.Combine(DataPath, "maps"));
        System.Collections.Generic.List<string> requests = new System.Collections.Generic.List<string>();
        Action<LogType, string> sink = Debug.Sink;
        Debug.Sink = (type, text) => requests.Add(text);
        try { Assert.True(LeaveTitleWithSecondButton()); } finally { Debug.Sink = sink; }
        Assert.Contains(requests, r => r.EndsWith("/user/v1/login"));
        Assert.DoesNotContain(requests, r => r.EndsWith("/user/v1/join"));
        Assert.True(UserData.Get.GetPlayerData().ClearStageList[0]);
        Assert.Equal(900, UserData.Get.GetPlayerData().ClearScoreList[0]);
    }

    [Fact]
    public void AnErrorPageForAnAnswerIsReportedAsAFailedRequest()
    {
        StartServer(Path.Combine(DataPath, "maps"));
        WebProtocol.Response got = null;
        // The stand-in server's root answers with an HTML page.
        WebProtocolManager.Instance().SendRequest("https://api.game-backend.example/", new WebProtocol.Memory.ToServer.GetUserStatus(), r => got = r);
        Assert.True(RunUntilReal(() => got != null, 10f));
        // An HTML page in place of the expected answer gives the response code -1.
        Assert.Equal(-1, got.code);
    }

    [Fact]
    public void ALongAuthCookieIsKeptWhole()
    {
        string cookie = "auth=" + new string('a', 150);
        // A listener bound to port 0 gets a free port from the system; it is read back from
        // LocalEndpoint and released before HttpListener takes it.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        using (HttpListener listener = new HttpListener())
        {
            // A server of the test's own that sets the session cookie with an ordinary answer.
            listener.Prefixes.Add(url);
            listener.Start();
            listener.BeginGetContext(result =>
            {
                // Answers one request only, with a 155-character cookie followed by Path and
                // HttpOnly attributes.
                HttpListenerContext context = listener.EndGetContext(result);
                byte[] body = System.Text.Encoding.UTF8.GetBytes("{\"code\":0,\"data\":{}}");
                context.Response.AddHeader("Set-Cookie", cookie + "; Path=/; HttpOnly");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }, null);
            Environment.SetEnvironmentVariable(WWW.ServerSetting, url);

            WebProtocol.Response got = null;
            WebProtocolManager.Instance().SendRequest("https://api.game-backend.example/authorize", new WebProtocol.ToServer.Authorize(), r => got = r);
            Assert.True(RunUntilReal(() => got != null, 10f));
            // The stored cookie must be the whole name=value pair, with the attributes dropped.
            Assert.Equal(cookie, Cookie.GetSharedInstance().GetCookie()["Cookie"]);
        }
    }

    [Fact]
    public void ABannerImageThatFailsToDownloadIsNotKeptAsLoaded()
    {
        StartServer(Path.Combine(DataPath, "maps"));
        ImageBannerManager.GetSharedInstance();
        Run(0.05f);
        // The banner list is on its way; then the network drops, so the image request fails.
        Environment.SetEnvironmentVariable(WWW.ServerSetting, null);
        Assert.True(RunUntilReal(() => ImageBannerManager.GetSharedInstance().IsOpenDate(), 10f));
        Run(0.1f);
        Assert.False(PlayerPrefs.HasKey("1"));
    }

    [Fact]
    public void AnAdIconThatFailsToDownloadIsReportedAsNotLoaded()
    {
        AppLovinNativeADS ads = new GameObject("NativeAd").AddComponent<AppLovinNativeADS>();
        bool? loaded = null;
        // The icon download fails within 0.1 s, and the callback is called with false.
        ads.StartCoroutine(ads.LoadIconImage("https://a.applovin.com/icon.png", r => loaded = r));
        Run(0.1f);
        Assert.False(loaded);
    }

    [Fact]
    public void OfflineTheSecondStartButtonFailsAndTheGameStaysPlayable()
    {
        // This test starts no server; the start still leaves the title, and the session stays
        // unauthorized.
        Assert.True(LeaveTitleWithSecondButton());
        Assert.False(MemoryKPIManager.GetSharedInstance().GetIsAuthorized());
    }
}
