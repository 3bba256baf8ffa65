using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// The game talks to the game-server stand-in (stubs/GameServer), started in this process on a free 127.0.0.1 port.
// The game gets its address the way a web player does, as `server=` in the page's URL, which GlobalSetup reads
// (Utils.GetArgument) when its type initialises: that is done before any test, so no test reaches a host the code names.
static class GameServerSetting
{
    // The master server's list, on a free port of its own; a test points MasterServer.port at it once Multiplayer.Awake has
    // set the game's 23466, which another program on this machine may hold.
    internal static int MasterPort, Port;

    internal static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    [ModuleInitializer]
    internal static void Start()
    {
        int port = Port = FreePort();
        GameServer.Program.Start(port);
        GameServer.Program.StartMaster(MasterPort = FreePort());
        string page = Application.absoluteURL;
        Application.absoluteURL = "http://127.0.0.1/steamdefense.html?server=http://127.0.0.1:" + port + "/";
        RuntimeHelpers.RunClassConstructor(typeof(GlobalSetup).TypeHandle);
        Application.absoluteURL = page;
    }
}

public class ServerTests : GameTest, IntegrationCallback
{
    bool ready;
    string failure;

    public ServerTests()
    {
        Session.sessionPlayer = null;
        Session.Save = null;
    }

    // MainMenu.Start: IntegrationService.StartSystem fetches the lobby list, makes the partner's payment service,
    // which signs in with the partner's user id, then the save state is settled and the menu is told.
    IntegrationService SignIn(string uid)
    {
        ready = false;
        failure = null;
        string page = Application.srcValue;
        Application.srcValue = "http://127.0.0.1/steamdefense.unity3d?uid=" + uid; // the partner's page hands the user id
        var service = new GameObject("IntegrationService").AddComponent<IntegrationService>();
        try { service.StartSystem(this); Assert.True(RunUntil(() => ready || failure != null), "no answer to the sign-in"); }
        finally { Application.srcValue = page; }
        Assert.Null(failure);
        return service;
    }

    static bool RunUntil(Func<bool> done, int frames = 3000)
    {
        for (int i = 0; i < frames && !done(); i++) { PlayerLoop.RunFrames(1); Thread.Sleep(1); }
        return done();
    }

    [Fact]
    public void ThePlayerSignsInThroughThePartnersPaymentServiceAndKeepsHisUserId()
    {
        string uid = "player-" + Guid.NewGuid().ToString("N");
        IntegrationService service = SignIn(uid);
        Assert.True(service.IsAuthorized());
        Assert.Equal(uid, service.GetClientUid());
    }

    // The sign-in's statistics go by UDP to the statistics host, this machine as the page's server= points it (GlobalSetup),
    // with no login token in them.
    [Fact]
    public void TheSignInsStatisticsCarryNoLoginToken()
    {
        using (var stats = new UdpClient(new IPEndPoint(IPAddress.Loopback, 8044)))
        {
            stats.Client.ReceiveTimeout = 10000;
            StatisticCollector.Init(); // as MainMenu.Start does
            IntegrationService service = SignIn("counted-" + Guid.NewGuid().ToString("N"));
            var from = new IPEndPoint(IPAddress.Any, 0);
            string packet;
            do packet = Encoding.UTF8.GetString(stats.Receive(ref from)); while (!packet.Contains("\"game_start\""));
            Assert.DoesNotContain(service.CurrentAuth.loginToken, packet);
        }
    }

    [Fact]
    public void ProgressSavedToTheServerIsLoadedOnANewDevice()
    {
        string uid = "saver-" + Guid.NewGuid().ToString("N");
        SignIn(uid);
        SessionPlayer player = SessionPlayer.CreateDefaultSave(Campaign.HumanCampaign);
        player.AddBonusGold(777);
        Session.Save = player;
        string hash;
        player.GetSaveTextAndHash(out hash);
        Session.SaveToServer(false);
        Assert.True(RunUntil(() => !SaveTransactions.Create().HasHash(hash)), "the save was not taken");

        // another device: nothing saved here, the server's save is loaded at sign-in
        PlayerLoop.Reset();
        PlayerPrefs.DeleteAll();
        Session.Save = null;
        SignIn(uid);
        Assert.NotNull(Session.Save);
        Assert.Equal(player.GetPlainSaceText(), Session.Save.GetPlainSaceText());
    }

    [Fact]
    public void AResponseWhoseSignatureDoesNotFitIsRefused()
    {
        WWWRequest www = WWWRequestEncoder.EncodeRequestWWWPost(new DeviceAuthRequest("signed-" + Guid.NewGuid().ToString("N"), "CHEATS"));
        www.www.Send();
        Assert.True(RunUntil(() => www.www.isDone));
        Assert.NotNull(WWWRequestEncoder.DecodeResponse<LoginToken>(www));

        string genuine = www.www.ResponseText();
        www.www.response.bytes = Encoding.UTF8.GetBytes(genuine.Replace("\"loginToken\":\"", "\"loginToken\":\"forged"));
        Error error = Assert.Throws<Error>(() => WWWRequestEncoder.DecodeResponse<LoginToken>(www));
        Assert.Equal("Signature is wrong", error.error);
    }

    // The default partner asks the server for a payment and opens the payment link it answers; nothing pays it.
    [Fact]
    public void APurchaseIsNeverPaid()
    {
        IntegrationService service = SignIn("buyer-" + Guid.NewGuid().ToString("N"));
        Assert.True(RunUntil(() => service.Get(WealthType.RUBIES) > 0), "the wealth was not synchronised");
        int rubies = service.Get(WealthType.RUBIES);

        string opened = null;
        Action<string, LogType> logged = (text, type) => { if (text.StartsWith("Application.OpenURL: ")) opened = text.Substring(21); };
        Debug.Logged += logged;
        try
        {
            service.PaymentService.Purchase(ItemType.purchase_25_rubies);
            Assert.True(RunUntil(() => opened != null), "no payment link opened");
        }
        finally { Debug.Logged -= logged; }
        Assert.Matches("^http://127\\.0\\.0\\.1:[0-9]+/payment/[0-9]+$", opened);
        RunUntil(() => false, 1500); // 30 s of game time: the wealth is synchronised again
        Assert.Equal(rubies, service.Get(WealthType.RUBIES));
    }

    void IntegrationCallback.OnLoginFailed(string message) { failure = "login failed: " + message; }
    void IntegrationCallback.OnConnectionFailed(string errorMessage) { failure = "connection failed: " + errorMessage; }
    void IntegrationCallback.OnAuthorizationSuccessSaveReady() { ready = true; }
    void IntegrationCallback.OnRubiesChanged() { }
    void IntegrationCallback.OnLoadFromBackup() { failure = "load from backup"; }
    void IntegrationCallback.OnFriendsReceived() { }
    void IntegrationCallback.OnPaymentSystemInit() { }
}
