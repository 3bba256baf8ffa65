using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static StartTests;

public class ComicTests : GameTest
{
    public ComicTests()
    {
        Session.Save = Session.sessionPlayer = null;
        Session.CurrentLevel = null;
        Session.GameType = GameType.None;
        Scenes.Register();
    }

    static T Find<T>() where T : Object => (T)Object.FindObjectOfType(typeof(T));

    // The pages of a comic seen on screen until the scene changes to the one awaited.
    static HashSet<int> PagesShownUntil(Comix comix, string scene, int frames)
    {
        var shown = new HashSet<int>();
        RunUntil(() =>
        {
            if (comix != null) shown.UnionWith(Enumerable.Range(0, comix.pages.Count).Where(i => comix.pages[i].gameObject.activeInHierarchy));
            return Application.loadedLevelName == scene;
        }, frames);
        return shown;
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
        PlayerLoop.RunFrames(2);
        Assert.True(comix.pages.Count > 1 && comix.pages[1].gameObject.activeSelf, "the step button does not show the next page");
        var pages = PagesShownUntil(comix, SceneManager.MainMenu, 12000);
        Assert.Equal(SceneManager.MainMenu, Application.loadedLevelName);
        Assert.Equal(Enumerable.Range(1, 8), pages.OrderBy(i => i));
    }
}
