using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

// The parts of screens and popups that the host and the popup template give the prefabs, as the game's code uses them.
public class PrefabTests : GameTest, IntegrationCallback
{
    /// <summary>
    /// OnAuthorizationSuccessSaveReady sets this, and SignIn waits on it.
    /// </summary>
    bool ready;

    /// <summary>
    /// Session and The are static, so each test starts with no save, no level and no game type.
    /// </summary>
    public PrefabTests()
    {
        The.OnGameEnd(); // the level of an earlier test is over
        Session.Save = Session.sessionPlayer = null;
        Session.CurrentLevel = null;
        Session.GameType = GameType.None;
    }

    // The victory screen's stats button (WinScreenNew.ShowStats) after a campaign level in which Revo girls were built:
    // each panel's header says "none" until the panel shows a button per kind.
    [Fact]
    public void StatisticsOfAWonLevelHideTheHeaderOfEachPanelThatShowsAButtonPerKind()
    {
        PopupTests.UiRoot();
        Session.StartSingleplayerWithCampaign(Campaign.HumanCampaign);
        Session.SessionWin();
        // Three girls of one kind are built, so the units panel gets a single button showing 3.
        Session.sessionPlayer.gameInfo.monstersBuilt[MonsterKind.RevoGirl] = 3;
        Session.sessionPlayer.gameInfo.MonsterLevelBuilt[MonsterKind.RevoGirl] = 1;

        GuiBase.ShowStatisticsPopup(null, null, "Stats from new screen win");
        PlayerLoop.RunFrames(30);
        var stats = PopupTests.Shown<StatisticsPopup>();
        // The units panel has a button, so its header is off; the buildings panel has none and
        // keeps its header.
        Assert.False(stats.UnitsLostPanel.GetComponentInChildren<UILabel>().enabled);
        Assert.True(stats.BuildingsLostPanel.GetComponentInChildren<UILabel>().enabled);
        var girls = stats.UnitsLostPanel.GetComponentsInChildren<KindButton>().Single();
        Assert.Equal("3", girls.countLabel.text);
        Assert.True(UICamera.Click(girls.gameObject));
        PlayerLoop.RunFrames(30);
        Assert.NotNull(PopupTests.Shown<SmallUnitInfoPopup>());
        Session.Save = Session.sessionPlayer = null;
        Session.CurrentLevel = null;
        Session.GameType = GameType.None;
    }

    // Device A saves to the server, then changes its save and is closed before the change reaches the server; device B
    // loads the server's save and saves a change of its own. A's next start finds two saves: the main menu's merge dialog
    // offers both; the server's is taken and loaded, and the menu comes back.
    [Fact]
    public void TheMergeDialogOfTwoChangedSavesLoadsTheChosenServerSaveAndTheMenuComesBack()
    {
        // Device B gets a PlayerPrefs file of its own beside A's, and it is deleted at the end.
        string page = Application.srcValue, deviceA = PlayerPrefs.FilePath, deviceB = deviceA + ".b";
        Application.srcValue = "http://127.0.0.1/steamdefense.unity3d?uid=merger-" + Guid.NewGuid().ToString("N");
        try
        {
            SignIn();
            Session.Save = SessionPlayer.CreateDefaultSave(Campaign.HumanCampaign);
            SaveToServer();
            // SoftSave keeps the change in A's PlayerPrefs only; it is never sent to the server.
            Session.Save.AddBonusGold(7);
            Session.SoftSave();

            // To close device A, the loop is reset and B's PlayerPrefs are read.
            PlayerLoop.Reset();
            PlayerPrefs.FilePath = deviceB;
            PlayerPrefs.Reload();
            Session.Save = Session.sessionPlayer = null;
            // Signing in on B loads the server's save, which B then changes and sends.
            SignIn();
            Session.Save.AddBonusGold(100);
            // This is the gold the server holds after B's save; choosing the server's save must
            // bring it back.
            int serverGold = Session.Save.CurrentGold;
            SaveToServer();

            PlayerLoop.Reset();
            PlayerPrefs.FilePath = deviceA;
            PlayerPrefs.Reload();
            Session.Save = Session.sessionPlayer = null;
            // Back on A, its PlayerPrefs still hold the unsent change.
            Scenes.Register();
            PlayerLoop.LoadFirstScene("MainMenu");
            // The merge dialog's buttons start with "Button2", and the menu stays hidden while the
            // dialog is open.
            Assert.True(RunUntil(() => Ui.Clickables().Any(c => c.StartsWith("Button2"))), "no merge dialog");
            Assert.DoesNotContain(Ui.Clickables(), c => c.Contains(Localization.Localize("Singleplayer")));
            // Button2 names the server's save by its campaign.
            Assert.True(RunUntil(() => Ui.Clickables().Any(c => c.StartsWith("Button2 \"" + Localization.Localize("HumanCampaign")))), "the server's save is not told");
            Assert.True(Ui.Click("Button2"));
            Assert.True(RunUntil(() => Ui.Clickables().Any(c => c.Contains(Localization.Localize("Singleplayer")))), "the menu does not come back");
            Assert.True(RunUntil(() => Session.Save.CurrentGold == serverGold), "the server's save is not loaded");
        }
        finally
        {
            Application.srcValue = page;
            // Only B's file is removed; A's path is the one the test started with.
            if (File.Exists(deviceB)) File.Delete(deviceB);
            Session.Save = Session.sessionPlayer = null;
        }
    }

    // The main menu's friend list opens its chat: the player joins the room, whose lines the server sends back into the
    // chat log; a line typed into the chat input (as the host types it: NGUI hands it to OnInput, Return submits) is sent
    // and comes back with the room's; another player, who opens his chat later on another device, reads it.
    [Fact]
    public void TheChatWindowShowsTheRoomsLinesAndSendsATypedLineThatAnotherPlayerReads()
    {
        string page = Application.srcValue;
        // Each call signs in a new player (the uid prefix plus a fresh GUID) and opens the chat
        // from the main menu.
        Func<string, ChatWindow> openChat = uid =>
        {
            Application.srcValue = "http://127.0.0.1/steamdefense.unity3d?uid=" + uid + Guid.NewGuid().ToString("N");
            Scenes.Register();
            PlayerLoop.LoadFirstScene("MainMenu");
            Assert.True(RunUntil(() => Ui.Clickables().Any(c => c.Contains(Localization.Localize("Singleplayer")))), "no main menu");
            Assert.True(Ui.Click("ShowChatButton"));
            return (ChatWindow)UnityEngine.Object.FindObjectOfType(typeof(ChatWindow));
        };
        try
        {
            var window = openChat("chatter-");
            var log = window.ChatLog.GetComponent<UILabel>();
            // PlayerJoined formatted with an empty name and then trimmed matches any player's join
            // line.
            Assert.True(RunUntil(() => log.text.Contains(Utils.LocalizeFormat("PlayerJoined", "").Trim())), "the room's lines do not show");

            Assert.True(Ui.Click("chatInput"));
            Ui.Type("Hello, all");
            Ui.Press(KeyCode.Return);
            // The line comes back prefixed with the sender's nickname.
            string line = Multiplayer.nickname + ": Hello, all";
            Assert.True(RunUntil(() => log.text.Contains(line)), "the typed line is not sent");
            // Sending clears the input.
            Assert.Equal("", window.chatInput.label.text);

            // This stands for a second device, with no local prefs and no save.
            PlayerLoop.Reset();
            PlayerPrefs.DeleteAll();
            Session.Save = Session.sessionPlayer = null;
            log = openChat("reader-").ChatLog.GetComponent<UILabel>();
            Assert.True(RunUntil(() => log.text.Contains(line)), "the other player does not read the line");
        }
        finally
        {
            Application.srcValue = page;
            Session.Save = Session.sessionPlayer = null;
        }
    }

    // The upgrade screen's hero tab after a won level in which an artifact dropped and was picked up (ArtifactObject:
    // CollectArtifact) and worn: the hero is upgraded for gold (his unit popup); the artifact, clicked in the backpack,
    // is equipped into its slot, sharpened for gold, repaired for rubies and sold for gold from its menu.
    [Fact]
    public void TheHeroTabUpgradesTheHeroForGoldAndEquipsSharpensRepairsAndSellsADroppedArtifact()
    {
        string page = Application.srcValue;
        Application.srcValue = "http://127.0.0.1/steamdefense.unity3d?uid=hero-" + Guid.NewGuid().ToString("N");
        try
        {
            Scenes.Register();
            PlayerLoop.LoadFirstScene("MainMenu");
            Assert.True(RunUntil(() => Ui.Clickables().Any(c => c.Contains(Localization.Localize("Singleplayer")))), "no main menu");
            // The save is made after the menu is up, and then a won level on Insane is set.
            var player = Session.Save = Session.sessionPlayer = SessionPlayer.CreateDefaultSave(Campaign.HumanCampaign);
            Session.GameType = GameType.Campaign;
            Session.CurrentLevel = CampaignSetup.Campaigns[Campaign.HumanCampaign].Levels[0];
            player.DifficultyLevel = DifficultyLevel.Insane;
            Session.SessionWin();
            var artifact = player.CreateArtifact(ArtifactKind.HydraulicServoAmplifier, 1);
            player.CollectArtifact(artifact);
            // The artifact is half worn, so the repair has something to restore.
            artifact.Durability = 0.5f;
            player.LoadUpgradeScreenOrNextLevel();
            Assert.True(RunUntil(() => Ui.Clickables().Any(c => c.StartsWith("heroButton"))), "no upgrade screen");
            Assert.True(Ui.Click("heroButton"));

            Assert.True(Ui.Click("MainHero"));
            // The first press is answered with okButton; gold is read before the second press,
            // which is the one checked.
            Assert.True(Ui.Click("buttonUpgrade"));
            Assert.True(Ui.Click("okButton"));
            int gold = player.CurrentGold;
            Assert.True(Ui.Click("buttonUpgrade"));
            Assert.Equal(2, player.MonsterLevel[player.HeroMonster].GetValue());
            // The second press reaches level 2 and costs exactly GetNextMonsterUpgradeCost(hero,
            // 2).
            Assert.Equal(gold - player.GetNextMonsterUpgradeCost(player.HeroMonster, 2), player.CurrentGold);
            PopupTests.Shown<SmallUnitPopup>().Close();

            // Exactly one backpack slot holds the dropped artifact.
            var slot = UnityEngine.Object.FindObjectsOfType(typeof(StorageSlot)).Cast<StorageSlot>().Single(s => s.artifact == artifact);
            Assert.True(UICamera.Click(slot.gameObject));
            PlayerLoop.RunFrames(30);
            var menu = PopupTests.Shown<ArtifactMenuPopup>();
            Assert.True(UICamera.Click(menu.equipButton.gameObject));
            // Equipping moves the artifact into an equipment slot that points back at it.
            Assert.True(player.IsEquipped(artifact));
            Assert.Equal(artifact, ((EquipmentSlot)artifact.CurrentSlot).artifact);

            gold = player.CurrentGold;
            Assert.True(UICamera.Click(menu.sharpenButton.gameObject));
            PlayerLoop.RunFrames(30);
            Assert.True(UICamera.Click(PopupTests.Shown<SharpenPopup>().sharpenButtonGold.gameObject));
            // 200 frames let the sharpening play out; it costs 40 gold whether it succeeds or
            // fails.
            PlayerLoop.RunFrames(200);
            Assert.Equal(gold - 40, player.CurrentGold);
            Assert.True(Told("SharpenDone") || Told("SharpenFailed"), "the sharpening does not end");

            int rubies = Session.IntegrationService.Get(WealthType.RUBIES);
            Assert.True(UICamera.Click(menu.repairButton.gameObject));
            PlayerLoop.RunFrames(30);
            Assert.True(UICamera.Click(PopupTests.Shown<RepairPopup>().repairButton.gameObject));
            // The repair brings durability from 0.5 to 1 and is paid in rubies.
            Assert.Equal(1f, artifact.Durability);
            Assert.True(Session.IntegrationService.Get(WealthType.RUBIES) < rubies);

            gold = player.CurrentGold;
            // The price is read before the sale, because the sale removes the artifact.
            int price = artifact.GetSellPrice();
            Assert.True(UICamera.Click(menu.sellButton.gameObject));
            PlayerLoop.RunFrames(30);
            Assert.True(UICamera.Click(PopupTests.Shown<SellPopup>().sharpenButtonGold.gameObject));
            PlayerLoop.RunFrames(100);
            Assert.Equal(gold + price, player.CurrentGold);
            Assert.Empty(player.Artifacts);
            Assert.True(Told("SellDone"), "the sale does not end");
        }
        finally
        {
            Application.srcValue = page;
            Session.Save = Session.sessionPlayer = null;
            Session.CurrentLevel = null;
            Session.GameType = GameType.None;
        }
    }

    // In a level the hero's face on the HUD opens his skill panel (GameGUI.ShowLevelupWindow): the skill point of a level-up
    // goes to the skill clicked.
    [Fact]
    public void TheHerosSkillPanelSpendsTheSkillPointOfALevelUpOnTheSkillClicked()
    {
        Scenes.Register();
        Session.GameType = GameType.Campaign;
        var player = Session.Save = Session.sessionPlayer = SessionPlayer.CreateDefaultSave(Campaign.HumanCampaign);
        try
        {
            Session.LoadLevel(CampaignSetup.Campaigns[Campaign.HumanCampaign].Levels[0]);
            Assert.True(RunUntil(() => The.gameLogic != null && The.Players.Human.Hero != null && Ui.Clickables().Any(c => c.StartsWith("facePanel"))), "no hero on the HUD");
            // Experience is raised to exactly the next level, which gives one skill point.
            player.AddExperience(player.GetExpForNextLevel() - player.CurrentExperience);
            Assert.Equal(1, player.CurrentSkillPoints);
            var before = player.CurrentHeroSkillLevel.Values.Sum(level => level.GetValue());

            Assert.True(Ui.Click("facePanel"));
            // This takes the first active skill button; any one will do.
            var skill = UnityEngine.Object.FindObjectsOfType(typeof(SkillUpgradeButton)).Cast<SkillUpgradeButton>().First(b => b.gameObject.activeInHierarchy);
            Assert.True(UICamera.Click(skill.gameObject));
            Assert.Equal(0, player.CurrentSkillPoints);
            Assert.Equal(before + 1, player.CurrentHeroSkillLevel.Values.Sum(level => level.GetValue()));
        }
        finally
        {
            Session.Save = Session.sessionPlayer = null;
            Session.CurrentLevel = null;
            Session.GameType = GameType.None;
        }
    }

    /// <summary>
    /// True when an active artifact popup shows the localized header.
    /// </summary>
    static bool Told(string header) =>
        UnityEngine.Object.FindObjectsOfType(typeof(ArtifactPopup)).Cast<ArtifactPopup>().Any(p => p.gameObject.activeInHierarchy && p.Header.text == Localization.Localize(header));

    /// <summary>
    /// This starts a new IntegrationService and waits for its save-ready callback.
    /// </summary>
    void SignIn()
    {
        ready = false;
        new GameObject("IntegrationService").AddComponent<IntegrationService>().StartSystem(this);
        Assert.True(RunUntil(() => ready), "no sign-in");
    }

    /// <summary>
    /// The save's hash stays in an open transaction until the server takes the save.
    /// </summary>
    static void SaveToServer()
    {
        string hash;
        Session.Save.GetSaveTextAndHash(out hash);
        Session.SaveToServer(false);
        Assert.True(RunUntil(() => !SaveTransactions.Create().HasHash(hash)), "the save was not taken");
    }

    /// <summary>
    /// This runs up to the given number of frames, sleeping 1 ms each so the server can answer,
    /// then checks the condition once more.
    /// </summary>
    static bool RunUntil(Func<bool> done, int frames = 3000)
    {
        for (int i = 0; i < frames && !done(); i++) { PlayerLoop.RunFrames(1); Thread.Sleep(1); }
        return done();
    }

    void IntegrationCallback.OnLoginFailed(string message) { }
    void IntegrationCallback.OnConnectionFailed(string errorMessage) { }
    void IntegrationCallback.OnAuthorizationSuccessSaveReady() { ready = true; }
    void IntegrationCallback.OnRubiesChanged() { }
    void IntegrationCallback.OnLoadFromBackup() { }
    void IntegrationCallback.OnFriendsReceived() { }
    void IntegrationCallback.OnPaymentSystemInit() { }
}
