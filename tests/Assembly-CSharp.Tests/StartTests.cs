using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    // The start chain as the host runs it: Logo -> Loader (intro comic: Skip) -> MainMenu (signs in against the server
    // stand-in) -> Singleplayer -> the human campaign -> Loading -> level01comix (the comic plays) -> Loading -> level01,
    // whose GUI starts and whose scenario spawns the hero.
    [Fact]
    public void NewPlayerGoesFromTheLogoToTheFirstLevelAndItsScenarioStarts()
    {
        string page = Application.srcValue;
        Application.srcValue = "http://127.0.0.1/steamdefense.unity3d?uid=starter-" + Guid.NewGuid().ToString("N"); // a new player
        try { StartChain(); }
        finally
        {
            Application.srcValue = page;
            Session.Save = Session.sessionPlayer = null;
            Session.CurrentLevel = null;
            Session.GameType = GameType.None;
        }
    }

    void StartChain()
    {
        Session.Save = Session.sessionPlayer = null; // no player from an earlier test
        Session.CurrentLevel = null;
        Session.GameType = GameType.None;
        Scenes.Register();
        PlayerLoop.LoadFirstScene(Scenes.First);
        Assert.True(RunUntil(() => Ui.Clickables().Any(c => c.StartsWith("SkipButton"))), "no intro comic to skip");
        Assert.True(Ui.Click("SkipButton"));
        Assert.True(RunUntil(() => Ui.Clickables().Any(c => c.Contains("Singleplayer"))), "no main menu");
        RunUntil(() => false, 900); // the sign-in, as long as the host waits for it
        Assert.True(Ui.Click("Singleplayer"));
        PlayerLoop.RunFrames(100);
        Assert.True(Ui.Click("HumanCampaign"));
        Assert.True(RunUntil(() => Application.loadedLevelName == "level01comix"), "no level comic: " + Application.loadedLevelName);
        var comix = (Comix)UnityEngine.Object.FindObjectOfType(typeof(Level01Comixx));
        Assert.True(RunUntil(() => comix.pages[1].gameObject.activeSelf, 5000), "the comic does not reach its second page");
        Assert.True(RunUntil(() => Application.loadedLevelName == "Loading", 5000), "the comic does not end");
        Ui.Press(KeyCode.Space);
        Assert.True(RunUntil(() => Application.loadedLevelName == "level01"), "no level01");

        var logic = (GameLogic)UnityEngine.Object.FindObjectOfType(typeof(GameLogic));
        Assert.True(RunUntil(() => logic.GameStarted && The.Players.Human.Hero != null));
        Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(Level01Scenario)));
        Assert.True(Monster.IsAlive(The.Players.Human.Hero));
        Assert.NotNull(The.Players.Human.Hero.SpellContainer.Get(SpellKind.Healing));
        Assert.NotNull(logic.gui.bottomPanel);
    }

    static bool RunUntil(Func<bool> done, int frames = 3000)
    {
        for (int i = 0; i < frames && !done(); i++) { PlayerLoop.RunFrames(1); Thread.Sleep(i % 10 == 0 ? 1 : 0); }
        return done();
    }
}
