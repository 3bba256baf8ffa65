using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static StartTests;

public class ComicTests : GameTest
{
    public ComicTests()
    {
        // Session's fields are static and outlive the previous test's world, so each test starts
        // with no save, level or game type.
        Session.Save = Session.sessionPlayer = null;
        Session.CurrentLevel = null;
        Session.GameType = GameType.None;
        Scenes.Register();
    }

    /// <summary>
    /// Yields null while no object of T exists, so the RunUntil checks below can poll it until one
    /// appears.
    /// </summary>
    static T Find<T>() where T : Object => (T)Object.FindObjectOfType(typeof(T));

    // The pages of a comic seen on screen until the scene changes to the one awaited.
    static HashSet<int> PagesShownUntil(Comix comix, string scene, int frames)
    {
        var shown = new HashSet<int>();
        RunUntil(() =>
        {
            // Sampled every frame, so a page visible for a single frame still counts. The null
            // check stops sampling once the comic has gone with its scene.
            if (comix != null) shown.UnionWith(Enumerable.Range(0, comix.pages.Count).Where(i => comix.pages[i].gameObject.activeInHierarchy));
            // The set records only which pages were shown, not their order or how often.
            return Application.loadedLevelName == scene;
        }, frames);
        return shown;
    }

    // A logo/logo.jpg beside the player (the folder above Application.dataPath): the logo scene shows it, then the loader starts.
    [Fact]
    public void LogoBesideThePlayerIsShownThenTheLoaderStarts()
    {
        // A fresh folder per run, so a leftover folder from an earlier run cannot supply the logo.
        // It is deleted in the finally.
        string folder = Path.Combine(Path.GetTempPath(), "steamdefense-logo-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(folder, "logo"));
        // Application.dataPath points here, so the logo folder sits in its parent, beside the
        // player.
        Directory.CreateDirectory(Path.Combine(folder, "Player_Data"));
        // A 64x32 JPEG: its start, frame header and end.
        File.WriteAllBytes(Path.Combine(folder, "logo", "logo.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xC0, 0, 11, 8, 0, 32, 0, 64, 1, 1, 0x11, 0, 0xFF, 0xD9 });
        // dataPath is static and is restored in the finally, so later tests see the old value.
        string dataPath = Application.dataPath;
        Application.dataPath = Path.Combine(folder, "Player_Data");
        try
        {
            PlayerLoop.LoadFirstScene(Scenes.First);
            var logo = Find<LogoScene>().Logo;
            // A width of 64 matches only the written file, not a texture the logo held before.
            Assert.True(RunUntil(() => logo.mainTexture is Texture2D && logo.mainTexture.width == 64, 100), "the logo is not shown");
            // Checked after the logo appears, so the logo is shown while the Logo scene is still
            // loaded.
            Assert.Equal("Logo", Application.loadedLevelName);
            Assert.True(RunUntil(() => Application.loadedLevelName == "Loader", 500), "the loader does not start");
        }
        finally
        {
            Application.dataPath = dataPath;
            Directory.Delete(folder, true);
        }
    }

    // The Loader's intro comic: the SkipStepButton steps on from the first page's bubble to the next page; left alone,
    // the comic shows its other eight pages one by one, and the loader then loads the main menu.
    [Fact]
    public void IntroComicStepsOnWithItsButtonAndPlaysToTheMainMenuByItself()
    {
        PlayerLoop.LoadFirstScene(Scenes.First);
        Assert.True(RunUntil(() => Find<InitialComixPaged>() != null), "no intro comic");
        var comix = Find<InitialComixPaged>();
        Assert.True(RunUntil(() => comix.pages[0].Baloon.activeSelf), "no first bubble");
        Assert.True(Ui.Click("SkipStepButton"));
        // Two frames let the click take effect before the page is checked.
        PlayerLoop.RunFrames(2);
        Assert.True(comix.pages.Count > 1 && comix.pages[1].gameObject.activeSelf, "the step button does not show the next page");
        // Sampling starts after the step, so page 0 must already be hidden.
        var pages = PagesShownUntil(comix, SceneManager.MainMenu, 12000);
        Assert.Equal(SceneManager.MainMenu, Application.loadedLevelName);
        // Range(1, 8) is pages 1 to 8.
        Assert.Equal(Enumerable.Range(1, 8), pages.OrderBy(i => i));
    }

    // Options -> Starring in the main menu: the Starring comic plays its 18 pages, then the main menu comes back.
    [Fact]
    public void StarringPlaysItsPagesAndReturnsToTheMainMenu()
    {
        PlayerLoop.LoadFirstScene(Scenes.First);
        Assert.True(RunUntil(() => Ui.Clickables().Any(c => c.StartsWith("SkipButton"))), "no intro comic to skip");
        Assert.True(Ui.Click("SkipButton"));
        // Clickables list their text in quotes, so the localized "Options" in quotes means the
        // main menu is up.
        Assert.True(RunUntil(() => Ui.Clickables().Any(c => c.Contains("\"" + Localization.Localize("Options") + "\""))), "no main menu");
        Assert.True(Ui.Click("Options"));
        Assert.True(Ui.Click("Starring"));
        Assert.True(RunUntil(() => Find<StarringComix>() != null), "no Starring comic");
        var pages = PagesShownUntil(Find<StarringComix>(), SceneManager.MainMenu, 9000);
        Assert.Equal(SceneManager.MainMenu, Application.loadedLevelName);
        // Range(0, 18) is pages 0 to 17, every page of the comic.
        Assert.Equal(Enumerable.Range(0, 18), pages.OrderBy(i => i));
    }

    // The last level of the human campaign won, the victory screen's reward button goes on: the campaign's finish comic
    // plays, then the final screen tells the campaign completed, and its MainMenu button leads to the main menu.
    [Fact]
    public void CampaignEndShowsTheFinishComicThenTheFinalScreen()
    {
        var player = Session.Save = Session.sessionPlayer = SessionPlayer.CreateDefaultSave(Campaign.HumanCampaign);
        // With every level completed, LoadUpgradeScreenOrNextLevel is expected to lead to the
        // final screen.
        foreach (var level in CampaignSetup.Campaigns[Campaign.HumanCampaign].Levels) player.CompleteLevel(level);
        player.LoadUpgradeScreenOrNextLevel();
        Assert.True(RunUntil(() => Application.loadedLevelName == "FinalScreen"), "no final screen: " + Application.loadedLevelName);
        Assert.True(RunUntil(() => Find<HumanFinishComixScript>() != null), "no finish comic");
        var comix = Find<HumanFinishComixScript>();
        // The win screen must not exist while the comic plays.
        Assert.Null(Find<FinalScreen>().winScreen);
        // bubbles[9] is taken as the comic's last bubble.
        Assert.True(RunUntil(() => comix.bubbles[9].activeSelf, 5000), "the comic does not reach its last bubble");
        Assert.True(RunUntil(() => Find<FinalScreen>().winScreen != null, 500), "the final screen does not follow the comic");
        // The comic is gone by the time the win screen appears.
        Assert.True(comix == null);
        var stats = Find<FinalScreen>().winScreen.FindChild("StatsWindow/Label").GetComponent<UILabel>();
        Assert.Contains(string.Format(Localization.Localize("CampaignCompleted"), Localization.Localize("HumanCampaign")), stats.text);
        Assert.True(Ui.Click("MainMenu"));
        Assert.True(RunUntil(() => Application.loadedLevelName == SceneManager.MainMenu), "no main menu");
        // Reached only when every assert passes; the next test's constructor clears these fields
        // in any case.
        Session.Save = Session.sessionPlayer = null;
    }
}
