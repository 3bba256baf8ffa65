using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    // The start chain as the host runs it: Logo -> Loader (intro comic: Skip) -> MainMenu (signs in against the server
    // stand-in) -> Singleplayer -> the human campaign -> Loading -> level01comix (the comic plays) -> Loading -> level01,
    // whose GUI starts and whose scenario spawns the hero. Level 1 is played through the HUD to its win (see PlayFirstLevel);
    // the victory screen leads to the upgrade screen, whose world map leads into level 2, whose scenario starts.
    [Fact]
    public void NewPlayerGoesFromTheLogoThroughTheFirstLevelAndTheUpgradeScreenIntoTheSecondLevel()
    {
        string page = Application.srcValue;
        // A fresh uid makes the chain start from a new player's save.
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
        // Cleared here as well, so the chain never begins with a player left over in static state.
        Session.Save = Session.sessionPlayer = null; // no player from an earlier test
        Session.CurrentLevel = null;
        Session.GameType = GameType.None;
        Scenes.Register();
        PlayerLoop.LoadFirstScene(Scenes.First);
        Assert.True(RunUntil(() => Ui.Clickables().Any(c => c.StartsWith("SkipButton"))), "no intro comic to skip");
        Assert.True(Ui.Click("SkipButton"));
        Assert.True(RunUntil(() => Ui.Clickables().Any(c => c.Contains(Localization.Localize("Singleplayer")))), "no main menu");
        // The condition never holds, so this always runs all 900 frames; its result is ignored.
        RunUntil(() => false, 900); // the sign-in, as long as the host waits for it
        Assert.True(Ui.Click("Singleplayer"));
        PlayerLoop.RunFrames(100);
        Assert.True(Ui.Click("HumanCampaign"));
        Assert.True(RunUntil(() => Application.loadedLevelName == "level01comix"), "no level comic: " + Application.loadedLevelName);
        // Looked up by its Level01Comixx type and used through the Comix base.
        var comix = (Comix)UnityEngine.Object.FindObjectOfType(typeof(Level01Comixx));
        // The comic plays on its own over more than the default 3000 frames.
        Assert.True(RunUntil(() => comix.pages[1].gameObject.activeSelf, 5000), "the comic does not reach its second page");
        Assert.True(RunUntil(() => Application.loadedLevelName == "Loading", 5000), "the comic does not end");
        // Space lets the Loading screen continue into level01.
        Ui.Press(KeyCode.Space);
        Assert.True(RunUntil(() => Application.loadedLevelName == "level01"), "no level01");

        var logic = (GameLogic)UnityEngine.Object.FindObjectOfType(typeof(GameLogic));
        Assert.True(RunUntil(() => logic.GameStarted && The.Players.Human.Hero != null));
        Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(Level01Scenario)));
        Assert.True(Monster.IsAlive(The.Players.Human.Hero));
        Assert.NotNull(The.Players.Human.Hero.SpellContainer.Get(SpellKind.Healing));
        Assert.NotNull(logic.gui.bottomPanel);

        PlayFirstLevel();
        Assert.Equal(FinishState.Win, logic.finishState);
        Assert.True(Session.sessionPlayer.IsLevelCompleted("level01"));
        Assert.True(RunUntil(() => Ui.Clickables().Any(c => c.StartsWith("rewardButton"))), "no victory screen");
        Assert.True(Ui.Click("rewardButton"));
        Assert.True(RunUntil(() => Application.loadedLevelName == "UpgradeScreen"), "no upgrade screen: " + Application.loadedLevelName);
        Assert.True(RunUntil(() => Ui.Clickables().Any(c => c.StartsWith("toMapButton"))), "no world map");
        Assert.True(Ui.Click("toMapButton"));
        Assert.True(Ui.Click("LevelButton2"));
        Assert.True(Ui.Click("normalButton"));
        Assert.True(RunUntil(() => Application.loadedLevelName == "level02" && The.Players.Human.Hero != null), "no level02: " + Application.loadedLevelName);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(Level02scenario)));
    }

    // As the host's user plays level 1: the hero walks in, the player builds the lumbermill with the slot's build button,
    // researches and builds Revo girls (their button), builds the second lumbermill where the first girl stops, walks
    // the hero right (held arrow key) to the shooting lesson, shoots the ants (held 1 key: a shot costs a bullet), sends
    // girls (F1) and walks on to the computer's castle, which falls.
    static void PlayFirstLevel()
    {
        var scenario = (Level01Scenario)UnityEngine.Object.FindObjectOfType(typeof(Level01Scenario));
        var hero = The.Players.Human.Hero;
        Assert.True(RunUntil(() => Ui.Clickables().Any(c => c.Contains("lumbermill-building") && c.Contains("/LumbermillPoint/"))), "no build button at the slot");
        // The hero has to stop within 5.5 units of the slot for its build button to be the one
        // used.
        Assert.True(Vector3.Distance(hero.transform.position, scenario.LumbermillPoint.transform.position) <= 5.5f, "the hero does not stop by the slot");
        Assert.True(Ui.Click("LumbermillPoint lumbermill"));
        Assert.True(RunUntil(() => scenario.LumbermillPoint.building != null && !scenario.LumbermillPoint.building.IsConstructionOrUpgrading()));
        Assert.True(Ui.Click("revogirl"));
        var girls = The.Players.Human.UnitBuildContainer.GetUnitBuidSpell(MonsterKind.RevoGirl);
        Assert.True(RunUntil(() => The.Players.Human.IsMonsterResearched(MonsterKind.RevoGirl) && girls.CanCast()), "Revo girls are not researched");
        Assert.True(Ui.Click("revogirl"));
        // The second lumbermill is built only once a girl has come within 4.5 units of its slot.
        Assert.True(RunUntil(() => The.Cells.GetAllUnitsForPlayer(The.Players.Human).Any(u => u.monster != null && u.monster.MonsterKind == MonsterKind.RevoGirl
            && Vector3.Distance(u.Position, scenario.SecondLumbermillPoint.transform.position) < 4.5f)), "the first girl does not reach the second slot");
        Assert.True(Ui.Click("SecondLumbermillPoint lumbermill"));
        Assert.True(Ui.Click("revogirl"));
        Assert.True(RunUntil(() => The.ui.AllowHeroMove), "the hero is not let go");
        float start = hero.transform.position.x;
        Ui.Hold(KeyCode.RightArrow, 400);
        // 400 frames of holding must carry the hero more than 20 units to the right.
        Assert.True(hero.transform.position.x > start + 20, "the held arrow key does not walk the hero");
        float stopped = hero.transform.position.x;
        PlayerLoop.RunFrames(100);
        // After the key is released, the hero must stay put for 100 frames, compared to 2 decimal
        // places.
        Assert.Equal(stopped, hero.transform.position.x, 2);
        Ui.Hold(KeyCode.Alpha1, 800);
        Assert.True(hero.SpellContainer.Get(SpellKind.SteamShot).CastCount > 0, "the hero does not shoot");
        // Eight girls, one every 200 frames (1600 frames in all), to push on the castle.
        for (int i = 0; i < 8; i++) { Ui.Press(KeyCode.F1); PlayerLoop.RunFrames(200); }
        Ui.Hold(KeyCode.RightArrow, 600);
        Ui.Hold(KeyCode.Alpha1, 1500);
        Assert.True(RunUntil(() => The.gameLogic.GameEnded), "the computer's castle stands");
    }

    /// <summary>
    /// Internal so other test classes in this assembly can use it.
    /// </summary>
    internal static bool RunUntil(Func<bool> done, int frames = 3000)
    {
        for (int i = 0; i < frames && !done(); i++) { PlayerLoop.RunFrames(1); Thread.Sleep(i % 10 == 0 ? 1 : 0); }
        return done();
    }
}
