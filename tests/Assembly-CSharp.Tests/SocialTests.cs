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
        MasterServer.port = GameServerSetting.MasterPort;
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

    // A bonus of lives that the server hands on with the others (the sign-in's or a ping's) is shown once and gives its lives.
    [Fact]
    public void ABonusOfLivesIsShownOnceAndGivesItsLives()
    {
        try
        {
            Start("lives-" + Guid.NewGuid().ToString("N"));
            Close<DailyBonusPopup>();
            IntegrationService service = Session.IntegrationService;
            Assert.True(service.Consume(WealthType.LIVES, 1, TransactionType.SpendLife));
            int lives = service.Get(WealthType.LIVES);
            service.LoginData.bonuses.Add(new BonusResponse(new Bonus("lives", BonusType.ONE_TIME), new Reward(RewardType.LIFE, 1)));
            service.ShowGiftsAndBonusesPopup();
            Popup<BonusPopupLife>("no bonus of lives shown");
            Assert.Equal(lives + 1, service.Get(WealthType.LIVES));
            Close<BonusPopupLife>();
            Assert.Null(Shown<BonusPopupLife>());
        }
        finally { Session.Save = Session.sessionPlayer = null; }
    }

    // The Nature campaign's terms (IsCampaignAvailable: five friends in the game, rubies or VIP): a VK player with a profile
    // who has no friends yet picks Nature on the campaign choice and is shown them (CampaignUnlockPopup); with five friends
    // who have signed in given by the page, the same pick starts Nature's first level.
    [Fact]
    public void NatureAsksItsTermsOfAPlayerWithoutFriendsAndStartsWithFiveFriendsInTheGame()
    {
        Action restore = AsVkPlayers();
        string id = Guid.NewGuid().ToString("N"), friends = "";
        try
        {
            for (int i = 0; i < 5; i++)
            {
                Start("friend" + i + "-" + id);
                friends += (i > 0 ? "," : "") + "{\"_t\":\"SyncFriend\",\"uid\":\"friend" + i + "-" + id + "\",\"name\":\"F" + i + "\"}";
            }
            PlayerPrefs.DeleteAll();
            SessionPlayer.CreateDefaultSave(Campaign.HumanCampaign).SaveProgress(); // a profile on this device
            Start("nature-" + id);
            Close<DailyBonusPopup>();
            Assert.True(Ui.Click("Singleplayer"));
            PlayerLoop.RunFrames(30);
            Assert.True(Ui.Click("NatureCampaign"));
            var terms = Popup<CampaignUnlockPopup>("no terms shown");
            Assert.Equal(string.Format(Localization.Localize("friendsPanelName"), 0, 5), terms.friendsPanelName.text);
            UICamera.Click(terms.GetComponentInChildren<CloseButton>().gameObject);
            Assert.True(RunUntil(() => Shown<CampaignUnlockPopup>() == null), "the terms stay");

            Page.Send("IntegrationService", "SyncFriends", "[" + friends + "]");
            Assert.True(RunUntil(() => Session.IntegrationService.GetFriends().Count == 5), "the friends are not in the game");
            Close<SendMassGiftPopup>();
            Assert.True(Ui.Click("NatureCampaign"));
            Assert.True(RunUntil(() => Application.loadedLevelName == "nature01comix"), "Nature's first level does not start");
            Assert.Equal(Campaign.NatureCampaign, Session.sessionPlayer.CurrentCampaign);
        }
        finally { restore(); }
    }

    // Two players of the VK partner, each the other's friend on the page. Alice sends Bob a life and invites him to a duel;
    // Bob, next in the game, receives the life and the invitation, accepts, chooses his race and joins Alice's game; Alice,
    // back, is told of the accept, chooses hers and hosts the game.
    [Fact]
    public void AFriendReceivesAGiftOfLivesAndAcceptsADuelAndBothChooseTheirRaces()
    {
        Action restore = AsVkPlayers();
        string alice = "alice-" + Guid.NewGuid().ToString("N"), bob = "bob-" + Guid.NewGuid().ToString("N");
        Func<string, string, string> friend = (uid, name) => "[{\"_t\":\"SyncFriend\",\"uid\":\"" + uid + "\",\"name\":\"" + name + "\"}]";
        try
        {
            Start(bob);
            PlayerPrefs.DeleteAll();
            Start(alice);
            Close<DailyBonusPopup>();
            Close<SendMassGiftPopup>();
            Page.Send("IntegrationService", "SyncFriends", friend(bob, "Bob"));
            FriendButton bobsButton = null;
            Assert.True(RunUntil(() => (bobsButton = UnityEngine.Object.FindObjectsOfType(typeof(FriendButton)).Cast<FriendButton>()
                .FirstOrDefault(b => b.friendInfo != null && b.friendInfo.uid == bob)) != null), "Bob is not in Alice's friend list");
            PlayerLoop.RunFrames(1);
            UICamera.Click(bobsButton.SendGiftButton.gameObject);
            UICamera.Click(Popup<SendGiftPopup>("no gift to send").SendGiftButton.gameObject);
            UICamera.Click(bobsButton.InviteToDuelButton.gameObject);
            Popup<WaitingDuelPopup>("Alice does not wait for Bob");

            PlayerPrefs.DeleteAll();
            Start(bob);
            Page.Send("IntegrationService", "SyncFriends", friend(alice, "Alice"));
            var invitation = Popup<DuelRequestPopup>("Bob is not invited");
            Assert.NotNull(Shown<ReceivedGiftPopup>());
            Assert.Equal("Alice", invitation.FriendNameLabel.text);
            UICamera.Click(invitation.AcceptDuelButton.gameObject);
            Popup<DuelPickRacePopup>("Bob does not choose his race");
            Assert.True(Ui.Click("NatureButton"));
            var multiplayer = (Multiplayer)UnityEngine.Object.FindObjectOfType(typeof(Multiplayer));
            Assert.StartsWith("duel", multiplayer.gameId);
            Assert.False(Network.isServer);
            Assert.Equal(Race.Nature, multiplayer.race);
            Assert.Equal(Race.Nature, Session.clientRace); // the client's side in the game (Players)

            PlayerPrefs.DeleteAll();
            Start(alice);
            Popup<DuelPickRacePopup>("Alice does not choose her race");
            Assert.True(Ui.Click("HumanButton"));
            multiplayer = (Multiplayer)UnityEngine.Object.FindObjectOfType(typeof(Multiplayer));
            Assert.StartsWith("duel", multiplayer.gameId);
            Assert.True(Network.isServer);
            Assert.Equal(Race.Human, multiplayer.race);
            Assert.Equal(Race.Human, Session.serverRace);
        }
        finally { restore(); }
    }

    // The game as the VK partner's page runs it; the returned action puts back the page, the partner and the session.
    static Action AsVkPlayers()
    {
        string page = Application.srcValue;
        PartnerKind partner = PartnerSetup.Partner;
        PartnerSetup.Partner = PartnerKind.Vk;
        PartnerSetup.CurrentPartnerConfig = PartnerSetup.Partners[PartnerKind.Vk];
        return () =>
        {
            Application.srcValue = page;
            PartnerSetup.Partner = partner;
            PartnerSetup.CurrentPartnerConfig = PartnerSetup.Partners[partner];
            Session.Save = Session.sessionPlayer = null;
        };
    }
}
