using UnityEngine;
using Xunit;

public class LocalizationTests : GameTest
{
    // The Logo scene's CustomLocalization as the host starts it, with the page's language= argument: the chosen
    // language is loaded with its texts (src/Assets/Resources) and stored, a later start without the argument keeps it,
    // and a language outside GlobalSetup.AllowedLaunguages falls back to English, whose templates take their numbers.
    [Fact]
    public void LanguageArgumentIsChosenAndStoredWithItsTextsAndAnUnknownOneFallsBackToEnglish()
    {
        // absoluteURL is static and is restored in the finally for later tests.
        string page = Application.absoluteURL;
        try
        {
            Assert.Equal("Russian", Start("?language=Russian"));
            Assert.Equal("Russian", PlayerPrefs.GetString("Language"));
            Assert.Equal(Language.Russian, Session.CurrentLanguage);
            Assert.Equal("Одиночная игра", Localization.Localize("Singleplayer"));
            // The empty query has no argument, so the language stored in this test's PlayerPrefs
            // is used.
            Assert.Equal("Russian", Start(""));
            Assert.Equal("English", Start("?language=Klingon"));
            Assert.Equal("English", PlayerPrefs.GetString("Language"));
            Assert.Equal("Single player", Localization.Localize("Singleplayer"));
            // The LevelTime template is filled with 3 and 7: "Battle time: 3:07".
            Assert.Equal("Battle time: 3:07", Utils.LocalizeFormat("LevelTime", 3, 7));
        }
        finally { Application.absoluteURL = page; }
    }

    static string Start(string query)
    {
        // Each start begins in an empty world. PlayerPrefs are not reset, so the stored language
        // carries over.
        PlayerLoop.Reset();
        Application.absoluteURL = "http://127.0.0.1/steamdefense.html" + query;
        Scenes.Register();
        PlayerLoop.LoadFirstScene(Scenes.First);
        PlayerLoop.RunFrames(1);
        return Localization.instance.currentLanguage;
    }
}
