using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The session's jobs around a level as the host runs them, signed in through the main menu against the server stand-in:
// upgrading a spell on the upgrade screen, leaving a level, a broken local save, the lives a level costs, the lives counter.
public class SessionTests : GameTest
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this runs before each one and clears the
    /// player, level and game type that another test may have left in the static Session.
    /// </summary>
    public SessionTests()
    {
        Session.Save = Session.sessionPlayer = null;
        Session.CurrentLevel = null;
        Session.GameType = GameType.None;
    }

    // The main menu signs in a new player of the server stand-in (its partner's page hands the user id).
    static void SignIn()
    {
        // The page is kept and put back in finally, so later tests see their own page and not this
        // player's uid.
        string page = Application.srcValue;
        Application.srcValue = "http://127.0.0.1/steamdefense.unity3d?uid=session-" + Guid.NewGuid().ToString("N");
        try
        {
            Scenes.Register();
            PlayerLoop.LoadFirstScene("MainMenu");
            // The sign-in finishes over later frames, so the test waits for it rather than
            // checking once.
            Assert.True(RunUntil(() => Session.IntegrationServiceExists() && Session.IntegrationService.Ready), "no sign-in");
        }
        finally { Application.srcValue = page; }
    }

    static SessionPlayer NewProfile()
    {
        Session.GameType = GameType.Campaign;
        // Save and sessionPlayer point at the same profile, so changes made through either are
        // seen by both.
        return Session.Save = Session.sessionPlayer = SessionPlayer.CreateDefaultSave(Campaign.HumanCampaign);
    }

    static bool RunUntil(Func<bool> done, int frames = 3000)
    {
        // Runs one frame at a time until done or out of frames. It sleeps 1 ms on every tenth
        // frame (i = 0, 10, 20, …) and yields otherwise, so 3000 frames sleep at least 300 ms in
        // all.
        for (int i = 0; i < frames && !done(); i++) { PlayerLoop.RunFrames(1); Thread.Sleep(i % 10 == 0 ? 1 : 0); }
        // Checked once more, so a condition met on the last frame still counts.
        return done();
    }

    static void Restarted(GameLogic before)
    {
        // The new GameLogic must be a different instance, so the old level, still started, cannot
        // pass for the restarted one.
        Assert.True(RunUntil(() => The.gameLogic != null && !ReferenceEquals(The.gameLogic, before) && The.gameLogic.GameStarted), "no restart");
    }

    static T Shown<T>() where T : Component
    {
        // Only objects active in the hierarchy count. It returns null when none is shown.
        return Object.FindObjectsOfType(typeof(T)).Cast<T>().FirstOrDefault(p => p.gameObject.activeInHierarchy);
    }

    [Fact]
    public void ASpellUpgradedOnTheUpgradeScreenIsSaved()
    {
        SignIn();
        NewProfile();
        Session.LoadScene("UpgradeScreen");
        // The upgrade screen's buttons come some frames after the scene load, so the clicks wait
        // for them.
        Assert.True(RunUntil(() => Ui.Clickables().Any(c => c.StartsWith("equipmentButton"))), "no upgrade screen");
        Assert.True(Ui.Click("equipmentButton"));
        Assert.True(Ui.Click("SteamShot"));
        Assert.True(Ui.Click("buttonUpgrade"));

        // One upgrade takes the default save's level to 2.
        Assert.Equal(2, (int)Session.sessionPlayer.HeroSpellLevel[SpellKind.SteamShot]);
        // Reloading first makes LoadProgress read what was stored, not what the in-memory player
        // holds.
        PlayerPrefs.Reload();
        Assert.Equal(2, (int)SessionPlayer.LoadProgress().HeroSpellLevel[SpellKind.SteamShot]);
    }

    [Fact]
    public void QuittingALevelFromItsMenuLeadsToTheUpgradeScreen()
    {
        SignIn();
        NewProfile();
        Session.LoadLevel(CampaignSetup.Campaigns[Campaign.HumanCampaign].Levels[1]);
        Assert.True(RunUntil(() => The.gameLogic != null && The.gameLogic.GameStarted), "no level");
        int exceptions = 0;
        // Counts only exceptions logged while quitting; other log types are ignored.
        Action<string, LogType> count = (text, type) => { if (type == LogType.Exception) exceptions++; };
        Debug.Logged += count;
        try
        {
            Assert.True(Ui.Click("ConfigButton"));
            Assert.True(Ui.Click("quitButton"));
            Assert.True(RunUntil(() => Application.loadedLevelName == "UpgradeScreen"), "quitting leads to " + Application.loadedLevelName);
        }
        finally { Debug.Logged -= count; }
        Assert.Equal(0, exceptions);
    }

    // A save edited outside the game is refused; the server has none, so the menu offers the backups instead of the main menu.
    [Fact]
    public void ABrokenSaveWithNoneOnTheServerOffersItsBackups()
    {
        SessionPlayer player = NewProfile();
        player.AddGold(1234);
        player.SaveProgress();
        // The backup is written while the save is intact, with the gold, and is the only backup
        // that Single() below expects.
        player.SaveProgress(backup: true);
        string hash;
        // The stored text is edited after it was saved, so it no longer agrees with what the game
        // wrote; the hash itself is not used.
        PlayerPrefs.SetString(SessionPlayer.SaveFileName(string.Empty, SessionPlayer.RWMode.Write), player.GetSaveTextAndHash(out hash).Replace("level01", "level24"));
        // With no player in memory, the sign-in has to load the edited save from PlayerPrefs.
        Session.Save = Session.sessionPlayer = null;

        SignIn();
        // The refused save keeps the main menu's Singleplayer button from showing.
        Assert.False(Ui.Clickables().Any(c => c.Contains("\"" + Localization.Localize("Singleplayer") + "\"")));
        Assert.True(Ui.Click("confirmButton")); // the message that the save is broken
        string backup = SessionPlayer.GetSaveBackups().Single();
        // The backup's entry is clicked by the text stored under the backup's read name.
        Assert.True(Ui.Click(PlayerPrefs.GetString(SessionPlayer.SaveFileName(backup, SessionPlayer.RWMode.Read))));
        Assert.True(Ui.Click("Singleplayer"));
        PlayerLoop.RunFrames(100);
        Assert.NotNull(Shown<CampaignSelectionScreen>());
        // The 1234 gold was added before both saves, so the restored backup must carry it.
        Assert.Equal(player.CurrentGold, Session.LoadSave().CurrentGold);
    }

    // A level costs a life, which a loss does not give back; the player restarts until none is left, then the level is
    // not started: the life popup opens, and its refill for rubies is not paid.
    [Fact]
    public void ALostLevelKeepsItsLifeAndWithNoneLeftTheLevelDoesNotStart()
    {
        SignIn();
        NewProfile();
        IntegrationService service = Session.IntegrationService;
        Assert.Equal(RubySetup.MaxLives, service.lives);
        // Index 16 is the scene level17 checked below. Loading it takes the life at once, before
        // the level starts.
        Session.LoadLevel(CampaignSetup.Campaigns[Campaign.HumanCampaign].Levels[16]);
        Assert.Equal(RubySetup.MaxLives - 1, service.lives);
        PreloseScreen resurrect = null;
        // The hero must die without any input, which takes longer than the default 3000 frames.
        Assert.True(RunUntil(() => (resurrect = Shown<PreloseScreen>()) != null, 20000), "the hero does not die");
        // One more frame after it shows, so the popup's buttons listen before the click.
        PlayerLoop.RunFrames(1);
        // The map button leaves to the statistics instead of resurrecting.
        UICamera.Click(resurrect.buttonMap);
        Assert.True(RunUntil(() => Shown<StatisticsPopup>() != null), "no statistics");
        Assert.Equal(FinishState.Lose, The.gameLogic.finishState);
        Assert.Equal(RubySetup.MaxLives - 1, service.lives);

        GameLogic lost = The.gameLogic;
        UICamera.Click(Shown<StatisticsPopup>().ButtonRestart.gameObject);
        // A restart from the statistics costs its life at the click, before the new level has
        // started.
        Assert.Equal(RubySetup.MaxLives - 2, service.lives);
        Restarted(lost);
        // After that restart, MaxLives - 2 lives are left. Each menu restart costs one more, down
        // to 0; with MaxLives 5 this runs for 2, 1 and 0.
        for (int lives = RubySetup.MaxLives - 3; lives >= 0; lives--)
        {
            GameLogic started = The.gameLogic;
            Assert.True(Ui.Click("ConfigButton"));
            Assert.True(Ui.Click("restartButton"));
            Assert.Equal(lives, service.lives);
            Restarted(started);
        }
        // With no life left, the restart must keep this GameLogic and the scene level17.
        var level = The.gameLogic;
        Assert.True(Ui.Click("ConfigButton"));
        Assert.True(Ui.Click("restartButton"));
        PlayerLoop.RunFrames(100);
        LifePopup life = Shown<LifePopup>();
        Assert.NotNull(life);
        Assert.True(level == The.gameLogic && Application.loadedLevelName == "level17");
        UICamera.Click(life.buyButton.gameObject);
        PlayerLoop.RunFrames(100);
        // The refill for rubies is not paid, so lives stay at 0.
        Assert.Equal(0, service.lives);
    }

    // The menus' lives counter: with full lives it offers VIP, whose purchase stays unpaid; with a life spent on a level it
    // sells the life back for rubies, and the counters follow.
    [Fact]
    public void TheLivesCounterOffersVipAndThenTheSpentLifeForRubies()
    {
        SignIn();
        IntegrationService service = Session.IntegrationService;
        Assert.True(Ui.Click("ResourceListenerLife"));
        Assert.True(Ui.Click("VipButton"));
        PlayerLoop.RunFrames(100);
        // The VIP purchase is offered but never completes.
        Assert.False(service.IsPremiumAccount());

        NewProfile();
        Session.LoadLevel(CampaignSetup.Campaigns[Campaign.HumanCampaign].Levels[1]);
        Assert.True(RunUntil(() => The.gameLogic != null && The.gameLogic.GameStarted), "no level");
        Assert.True(Ui.Click("ConfigButton"));
        Assert.True(Ui.Click("quitButton"));
        // Waits for the menus to come back with the counter reading two lives after the level's
        // cost.
        Assert.True(RunUntil(() => Ui.Clickables().Any(c => c.StartsWith("ResourceListenerLife \"2 "))), "no lives counter");
        Assert.True(Ui.Click("ResourceListenerLife"));
        Assert.True(Ui.Click("buyButton"));
        PlayerLoop.RunFrames(100);
        Assert.Equal(RubySetup.MaxLives, service.lives);
        Assert.Contains(Ui.Clickables(), c => c.StartsWith("ResourceListenerRuby \"5\""));
        // At full lives the counter shows the localized MaxLives text instead of a number.
        Assert.Contains(Ui.Clickables(), c => c.StartsWith("ResourceListenerLife \"" + Localization.Localize("MaxLives") + "\""));
    }
}
