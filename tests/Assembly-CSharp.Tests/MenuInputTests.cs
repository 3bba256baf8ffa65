using System;
using Process = System.Diagnostics.Process;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

// The main menu's jobs that need more than a click: the developer key chord and the OnGUI menus (typing into their
// text fields, choosing in their grids), as the host's user reaches them.
public class MenuInputTests : GameTest, IDisposable
{
    // The main menu of a new player (the partner's page hands the user id), signed in against the server stand-in.
    void MainMenu()
    {
        Session.Save = Session.sessionPlayer = null;
        string page = Application.srcValue;
        // A fresh uid per call makes each test a new player on the server. srcValue is restored in
        // the finally.
        Application.srcValue = "http://127.0.0.1/steamdefense.unity3d?uid=menu-" + Guid.NewGuid().ToString("N");
        try
        {
            Scenes.Register();
            PlayerLoop.LoadFirstScene("MainMenu");
            Assert.True(RunUntil(() => Session.IntegrationService != null && Session.IntegrationService.Ready && Shown("Options")), "no main menu");
            // a new player's first sign-in of the day opens the day's bonus, which the player closes
            var bonus = (DailyBonusPopup)UnityEngine.Object.FindObjectOfType(typeof(DailyBonusPopup));
            // The bonus popup may not appear; it is closed only when present.
            if (bonus != null) UICamera.Click(bonus.GetComponentInChildren<CloseButton>().gameObject);
            PlayerLoop.RunFrames(30);
        }
        finally { Application.srcValue = page; }
    }

    /// <summary>
    /// Replaces GameTest's Dispose for xUnit. It clears the statics these tests set, then runs the
    /// base cleanup.
    /// </summary>
    void IDisposable.Dispose()
    {
        GlobalSetup.Developer = GlobalSetup.ShowLog = false;
        Session.Save = Session.sessionPlayer = null;
        Session.CurrentLevel = null;
        Session.GameType = GameType.None;
        base.Dispose();
    }

    [Fact]
    public void TheDeveloperChordOpensTheTestsMenuWhoseSceneRuns()
    {
        MainMenu();
        // F2 alone must not enable developer mode; only the full chord below does.
        Ui.Press(KeyCode.F2);
        Assert.True(Ui.Click("Options"));
        PlayerLoop.RunFrames(20);
        Assert.False(Shown("Tests"), "F2 alone turns developer mode on");
        Ui.Press(KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.LeftAlt, KeyCode.F2);
        Assert.True(RunUntil(() => Shown("Tests")), "no Tests in the options");
        Assert.True(Ui.Click("Tests"));
        PlayerLoop.RunFrames(20);
        Assert.True(Ui.Click("BotWars"));
        Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType(typeof(BotWars2Scenario)) != null), "no BotWars2");
        // Counts only exceptions logged during the bot game. The handler is removed in the finally
        // so later tests are not counted.
        int exceptions = 0;
        Action<string, LogType> count = (text, type) => { if (type == LogType.Exception) exceptions++; };
        Debug.Logged += count;
        // both bots buy units with the money the scenario shares out, and the units fight
        bool humanBought = false, computerBought = false, fought = false;
        try
        {
            // Always runs the full 2000 frames; the flags only accumulate.
            for (int i = 0; i < 200; i++)
            {
                PlayerLoop.RunFrames(10);
                var units = The.Cells.GetAllUnitsForPlayer(The.Players.Human).Concat(The.Cells.GetAllUnitsForPlayer(The.Players.Computer))
                    .Where(u => u.monster != null && !u.monster.IsHero).ToList();
                humanBought |= units.Any(u => u.player == The.Players.Human);
                computerBought |= units.Any(u => u.player == The.Players.Computer);
                // HpPercent below 1 means a unit took damage.
                fought |= units.Any(u => u.HpPercent < 1);
            }
        }
        finally { Debug.Logged -= count; }
        Assert.True(humanBought && computerBought && fought, "the bots buy no units that fight");
        Assert.Equal(0, exceptions);
    }

    // Profile -> Register (e-mail and password typed into the OnGUI fields), Logout, then Login: a wrong password is
    // refused by the server, the right one logs in.
    [Fact]
    public void APlayerRegistersByEmailLogsOutAndLogsInAgain()
    {
        MainMenu();
        // A fresh address per run, so registration never meets an existing account.
        string email = Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.org";
        Assert.True(Ui.Click("Profile"));
        PlayerLoop.RunFrames(20);
        Assert.True(Ui.Click("Register"));
        Fill("EnterEmail", email);
        Fill("Password", "secret");
        Fill("RetypePassword", "secret");
        Assert.True(Ui.Click("Register"));
        Assert.True(RunUntil(() => Session.IntegrationService.IsLoggedIn() && Shown("Logout")), "not registered");

        Assert.True(Ui.Click("Logout"));
        PlayerLoop.RunFrames(100); // the device's own account signs in again
        Assert.True(Ui.Click("Login"));
        Fill("EnterEmail", email);
        Fill("Password", "wrong");
        Assert.True(Ui.Click("Login"));
        PlayerLoop.RunFrames(100);
        Assert.True(Ui.Clickables().Any(c => c.StartsWith("confirmButton")), "the wrong password is not refused");
        while (Ui.Clickables().Any(c => c.StartsWith("confirmButton"))) Ui.Click("confirmButton"); // the message boxes
        Assert.True(RunUntil(() => GUI.Controls.Any(c => c.text == "LoginCredentialsWrong")));
        Fill("Password", "secret");
        Assert.True(Ui.Click("Login"));
        Assert.True(RunUntil(() => Session.IntegrationService.IsLoggedIn() && GUI.Controls.Any(c => c.text == email)), "not logged in");
    }

    [Fact]
    public void AQualityLevelPickedInTheOptionsIsKept()
    {
        MainMenu();
        Assert.True(Ui.Click("Options"));
        PlayerLoop.RunFrames(20);
        Assert.True(Ui.Click("Quality"));
        Assert.True(Ui.Click("Simple"));
        Assert.True(Ui.Click("AcceptQuality"));
        Assert.Equal((int)Quality.Simple, QualityDetection.LoadQualityLevel());
    }

    [Fact]
    public void AKeyIsRebound()
    {
        MainMenu();
        try
        {
            Assert.True(Ui.Click("Options"));
            PlayerLoop.RunFrames(20);
            Assert.True(Ui.Click("Key bindings"));
            Assert.True(Ui.Click("Spell1 Alpha1"));
            Ui.Press(KeyCode.Q);
            Assert.Equal("Q", cInput.GetText("Spell1"));
        }
        finally
        {
            // Undone even if an assert fails, because the cInput binding is static.
            PlayerPrefs.DeleteKey("cInput.Spell1");
            cInput.SetKey("Spell1", "Alpha1", "Space"); // as MainMenu.InitKeys binds it, for the tests after this one
        }
    }

    // A skirmish as the player starts it from the menu: the races, map and difficulty chosen there reach the game, the
    // map loads with the NetworkScenario, the computer's skirmish AI builds on its slots and sends its units along the
    // line, the idle human's castle falls and the game ends in a loss on the statistics screen, whose cross leads back to
    // the main menu; nothing throws on the way.
    [Fact]
    public void ASkirmishChosenInTheMenuIsPlayedToItsEnd()
    {
        MainMenu();
        Assert.True(Ui.Click("Skirmish"));
        PlayerLoop.RunFrames(20);
        Assert.True(Ui.Click("YourRace Nature"));
        Assert.True(Ui.Click("ComputerRace Human"));
        Assert.True(Ui.Click("Small"));
        Assert.True(Ui.Click("Insane"));
        int exceptions = 0;
        Action<string, LogType> count = (text, type) => { if (type == LogType.Exception) exceptions++; };
        Debug.Logged += count;
        try
        {
            Assert.True(Ui.Click("StartPlay"));
            Assert.Equal(GameType.Skirmish, Session.GameType);
            Assert.Equal(Race.Nature, Session.serverRace);
            Assert.Equal(Race.Human, Session.clientRace);
            Assert.Equal(DifficultyLevel.Insane, Session.SelectedDifficultyLevel);
            Assert.True(RunUntil(() => Application.loadedLevelName == "Small"), "the chosen map does not load");
            Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(NetworkScenario)));

            var logic = (GameLogic)UnityEngine.Object.FindObjectOfType(typeof(GameLogic));
            var computer = The.Players.Computer;
            bool built = false, attacked = false;
            // At most 30000 frames, or until the game ends.
            for (int i = 0; i < 3000 && !logic.GameEnded; i++)
            {
                PlayerLoop.RunFrames(10);
                // The main castle is left out, so only buildings the computer built count.
                built |= logic.buildingSpawns.Any(s => s.building != null && s.building.attackable.player == computer && s.InitialBuilding != BuildingRole.Main);
                // x below 0 is the human's half.
                attacked |= The.Cells.GetAllUnitsForPlayer(computer).Any(u => u.monster != null && u.Position.x < 0);
            }
            Assert.True(built, "the computer builds nothing on its slots");
            Assert.True(attacked, "the computer's units do not cross to the human's half");
            // A skirmish loss ends as Defeat, not the campaign's Lose.
            Assert.Equal(FinishState.Defeat, logic.finishState);
            Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType(typeof(StatisticsPopup)) != null), "no statistics screen");
            Assert.True(Ui.Click("crossButton"));
            Assert.True(RunUntil(() => Application.loadedLevelName == "MainMenu" && Shown("Skirmish")), "no main menu after the game");
        }
        finally { Debug.Logged -= count; }
        Assert.Equal(0, exceptions);
    }

    [Fact]
    public void TheMultiplayerMenuOpensItsGameList()
    {
        MainMenu();
        Assert.True(Ui.Click("Multiplayer"));
        Assert.True(RunUntil(() => GUI.Controls.Any(c => c.text == Localization.Localize("GameList"))));
        MasterServer.port = GameServerSetting.MasterPort;
        Assert.True(Ui.Click("GameList"));
        PlayerLoop.RunFrames(1);
        Assert.Contains(GUI.Controls, c => c.kind == "label" && c.text == Localization.Localize("GameList"));
    }

    // The Multiplayer menu's network game: this game creates it on a free port (typed into the ConnectToIP menu, whose port
    // CreateGame uses too), a second game, the built host in a process of its own, connects to it by ConnectToIP, and both
    // play the same map: the client's castle, which its game makes once the server has started the game, stands in this one.
    [Fact]
    public void ASecondGameConnectsToTheCreatedGameAndBothPlayTheMap()
    {
        int port = GameServerSetting.FreePort();
        MainMenu();
        Assert.True(Ui.Click("Multiplayer"));
        Assert.True(RunUntil(() => GUI.Controls.Any(c => c.text == Localization.Localize("ConnectToIP"))));
        MasterServer.port = GameServerSetting.MasterPort;
        // The port is typed in the ConnectToIP menu and that menu is cancelled; CreateGame then
        // uses the same port.
        foreach (var step in new[] { "ConnectToIP", "ServerPort", "Cancel", "CreateGame", "CreateGame" })
        {
            Assert.True(Ui.Click(step), step);
            // Ten Backspaces clear the field before the port is typed.
            if (step == "ServerPort") Ui.Type(new string('\b', 10) + port);
            PlayerLoop.RunFrames(2);
        }
        Assert.True(Network.isServer);
        string folder = Path.Combine(Path.GetTempPath(), "steamdefense-client-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        // Uses this process's dotnet host when the tests run under dotnet, otherwise dotnet from
        // the PATH.
        var start = new ProcessStartInfo(Environment.ProcessPath.EndsWith("dotnet") ? Environment.ProcessPath : "dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true };
        // The client script skips the intro comic and closes the daily bonus. It then types this
        // game's address and port into ConnectToIP, connects, and waits on its HUD while this test
        // polls.
        foreach (var arg in new[] { typeof(Scenes).Assembly.Location, "server=http://127.0.0.1:" + GameServerSetting.Port + "/", "uid=client-" + Guid.NewGuid().ToString("N"),
            "--wait", "300", "--click", "SkipButton",
            "--until", "DailyBonusPopup", "3000", "--click", "CloseButton DailyBonusPopup", "--click", "Multiplayer", "--wait", "50", "--click", "ConnectToIP",
            "--wait", "2", "--click", "ServerIP", "--type", "127.0.0.1", "--wait", "2", "--click", "ServerPort", "--type", new string('\b', 10) + port,
            "--wait", "2", "--click", "Connect", "--until", "ExpBar", "3000", "--wait", "3000" })
            start.ArgumentList.Add(arg);
        var client = Process.Start(start);
        // The redirected output must be read, or the client can block once the pipe fills.
        client.OutputDataReceived += (sender, line) => { };
        client.BeginOutputReadLine();
        try
        {
            Func<bool> joined = () => The.gameLogic != null && The.gameLogic.GameStarted && The.Players.Network2 != null && The.Players.Network2.Main != null;
            // Up to 6000 frames with a 20 ms sleep each, at least two minutes of real time, for
            // the other process to connect.
            for (int i = 0; i < 6000 && !joined(); i++) { PlayerLoop.RunFrames(1); Thread.Sleep(20); }
            Assert.True(joined(), "the client's castle is not in the server's game");
            Assert.True(NetworkLogic.IsServer());
            Assert.Equal(Session.CurrentLevel.Scene, Application.loadedLevelName);
        }
        finally
        {
            // The client is killed if it is still waiting, so it never outlives the test.
            if (!client.HasExited) client.Kill();
            client.Dispose();
            Directory.Delete(folder, true);
        }
    }

    // Clicks a text field and types over what it holds (a Backspace is "\b" among the typed characters, as in Unity).
    static void Fill(string field, string text)
    {
        Assert.True(Ui.Click(field));
        // Forty Backspaces clear up to 40 characters already in the field.
        Ui.Type(new string('\b', 40) + text);
    }

    static bool Shown(string label) => Ui.Clickables().Any(c => c.Contains("\"" + Localization.Localize(label) + "\""));

    static bool RunUntil(Func<bool> done, int frames = 3000)
    {
        // Defaults to 3000 frames. A 1 ms sleep every tenth frame yields to the server and the
        // other process.
        for (int i = 0; i < frames && !done(); i++) { PlayerLoop.RunFrames(1); Thread.Sleep(i % 10 == 0 ? 1 : 0); }
        return done();
    }
}
