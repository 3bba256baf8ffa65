using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

// The server's social answers as web page users meet them: the day's bonus, friends given by the partner's page, their
// gifts of lives and duels. Each player starts the game as the host does (Logo, the intro skipped, the main menu signs in
// against the server stand-in), with the page's uid= (Page.SetSource) and its SyncFriends message (Page.Send).
public class SocialTests : GameTest
{
    public SocialTests()
    {
        GlobalSetup.SetProjectConfig(ProjectAssets.Config); // as LoaderUI does before the main menu
    }

    static bool RunUntil(Func<bool> done, int frames = 3000)
    {
        for (int i = 0; i < frames && !done(); i++) { PlayerLoop.RunFrames(1); Thread.Sleep(1); }
        return done();
    }

    static T Shown<T>() where T : Component =>
        UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().FirstOrDefault(p => p.gameObject.activeInHierarchy);

    // The popup once it is shown and started (its buttons listen from its Start on).
    static T Popup<T>(string missing) where T : Component
    {
        Assert.True(RunUntil(() => Shown<T>() != null), missing);
        PlayerLoop.RunFrames(1);
        return Shown<T>();
    }

    // A popup that the sign-in opened by itself (the day's bonus, the gifts to send), closed.
    static void Close<T>() where T : IngamePopup
    {
        var popup = Shown<T>();
        if (popup != null) UICamera.Click(popup.GetComponentInChildren<CloseButton>().gameObject);
        PlayerLoop.RunFrames(30);
    }

    static void Start(string uid)
    {
        PlayerLoop.Reset();
        Session.Save = Session.sessionPlayer = null;
        Page.SetSource(new[] { "uid=" + uid });
        Scenes.Register();
        PlayerLoop.LoadFirstScene(Scenes.First);
        Assert.True(RunUntil(() => Ui.Clickables().Any(c => c.StartsWith("SkipButton"))), "no intro comic to skip");
        Ui.Click("SkipButton");
        Assert.True(RunUntil(() => Session.IntegrationService != null && Session.IntegrationService.Ready), "no sign-in");
        PlayerLoop.RunFrames(10);
    }

    [Fact]
    public void TheDaysBonusIsShownAndGrantedOnceADay()
    {
        string page = Application.srcValue;
        try
        {
            SessionPlayer player = SessionPlayer.CreateDefaultSave(Campaign.HumanCampaign);
            player.SaveProgress(); // a profile on this device
            int gold = player.CurrentGold;
            string uid = "daily-" + Guid.NewGuid().ToString("N");
            Start(uid);
            var daily = Popup<DailyBonusPopup>("no day's bonus");
            Assert.Equal("1000 [gold]", daily.RewardLabel.text);
            Close<DailyBonusPopup>();
            Assert.Equal(gold + 1000, Session.LoadSave().CurrentGold);

            Start(uid); // the same day again
            Assert.Null(Shown<DailyBonusPopup>());
            Assert.Equal(gold + 1000, Session.LoadSave().CurrentGold);
        }
        finally
        {
            Application.srcValue = page;
            Session.Save = Session.sessionPlayer = null;
        }
    }
}
