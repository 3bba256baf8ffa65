using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class UpgradeScreenTests : GameTest
{
    // A player who has won level 1 (recorded as NativeScenario.PreWin does) meets the upgrade screen: its world map
    // with the campaign's level buttons; the map tab shows them, level 2's button (and the difficulty choice) loads level 2.
    [Fact]
    public void AfterWinningLevel1TheWorldMapLeadsToLevel2()
    {
        var exceptions = new System.Collections.Generic.List<string>(); // those thrown while the upgrade screen is on
        Action<string, LogType> logged = (text, type) => { if (type == LogType.Exception && Application.loadedLevelName == "UpgradeScreen") exceptions.Add(text); };
        string page = Application.srcValue;
        Application.srcValue = "http://127.0.0.1/steamdefense.unity3d?uid=upgrader-" + Guid.NewGuid().ToString("N"); // a new player
        try
        {
            Session.Save = Session.sessionPlayer = null;
            Session.CurrentLevel = null;
            Session.GameType = GameType.None;
            GlobalSetup.SetProjectConfig(ProjectAssets.Config);
            Scenes.Register();
            PlayerLoop.LoadFirstScene("MainMenu");
            Assert.True(RunUntil(() => Session.IntegrationServiceExists() && Session.IntegrationService.IsAuthorized()), "no sign-in");
            RunUntil(() => false, 300); // the save state settles (the server has none for a new player)

            Session.StartSingleplayerWithCampaign(Campaign.HumanCampaign);
            Assert.Equal(1, Session.CurrentLevel.Index);
            Session.SessionWin();
            Session.SoftSave();
            Assert.True(Session.sessionPlayer.IsLevelCompleted(Session.CurrentLevel.Name));
            Debug.Logged += logged;
            Session.sessionPlayer.LoadUpgradeScreenOrNextLevel();
            Assert.True(RunUntil(() => Application.loadedLevelName == "UpgradeScreen"), "no upgrade screen: " + Application.loadedLevelName);
            var screen = (UpgradeScreen)UnityEngine.Object.FindObjectOfType(typeof(UpgradeScreen));
            Assert.True(RunUntil(() => screen.worldMap != null && screen.windowPanelUnlock != null, 100), "no world map");

            Assert.Empty(exceptions);
            Assert.True(Ui.Click("toMapButton"));
            Assert.True(RunUntil(() => Ui.Clickables().Any(c => c.StartsWith("LevelButton2")), 100), "no button for level 2");
            Assert.True(Ui.Click("LevelButton2"));
            if (RunUntil(() => Application.loadedLevelName == "UpgradeScreen" && Ui.Clickables().Any(c => c.StartsWith("normalButton")), 100))
                Assert.True(Ui.Click("normalButton"));
            Assert.True(RunUntil(() => Application.loadedLevelName.StartsWith("level02")), "no level02: " + Application.loadedLevelName);
            Assert.Empty(exceptions);
        }
        finally
        {
            Debug.Logged -= logged;
            Application.srcValue = page;
            Session.Save = Session.sessionPlayer = null;
            Session.CurrentLevel = null;
            Session.GameType = GameType.None;
        }
    }

    static bool RunUntil(Func<bool> done, int frames = 3000)
    {
        for (int i = 0; i < frames && !done(); i++) { PlayerLoop.RunFrames(1); Thread.Sleep(i % 10 == 0 ? 1 : 0); }
        return done();
    }
}
