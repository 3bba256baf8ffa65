/*
 * Builds and holds the participants of a match, keyed by Player slot, with shortcut fields for the
 * main slots. In dev runs, DetectGameType works out from the loaded scene whether it belongs to a
 * campaign or a skirmish, prepares the session, and then calls CreatePlayers. CreatePlayers
 * assembles a SessionPlayer, starting resources and ally/enemy lists for the two main sides of
 * each game type, with four extra computer slots in campaigns. It links the two sides as each
 * other's Enemy, registers them through AddPlayer, runs FillEnemies on all players and applies the
 * campaign level rules. Clear empties the registry between builds.
 */
using System;
using System.Collections.Generic;
using Assets.Code;
using UnityEngine;

public class Players
{
    #region Fields

    /// <summary>
    /// The player under PlayerControl.Human on this machine. If several are added with that
    /// control, the last one wins.
    /// </summary>
    internal PlayerClass Local;

    internal PlayerClass Human;

    internal PlayerClass Computer;

    internal PlayerClass Network1;

    internal PlayerClass Network2;

    internal PlayerClass Neutral;

    /// <summary>
    /// Every added PlayerClass by its slot, at most one entry per slot.
    /// </summary>
    internal Dictionary<Player, PlayerClass> players = new Dictionary<Player, PlayerClass>();

    #endregion

    #region Public properties

    public PlayerClass RemotePlayer
    {
        get
        {
            // In network games, the Network slot that is not Local. Without Network1, as in
            // campaign, skirmish or dev games, it yields null.
            return Network1 == Local ? Network2 : Network1;
        }
    }

    #endregion

    #region Public methods

    public void AddPlayer(PlayerClass player)
    {
        // Dictionary.Add throws for a slot already present, so running CreatePlayers a second time
        // needs Clear first.
        players.Add(player.player, player);

        var control = player.Control;

        if (control == PlayerControl.Human)
        {
            Local = player;
        }

        // HumanAlly, ComputerAlly and AgainstAll have no shortcut field and are reached through
        // GetPlayer.
        switch (player.player)
        {
            case Player.Human:
                Human = player;
                break;
            case Player.Computer:
                Computer = player;
                break;
            case Player.Network1:
                Network1 = player;
                break;
            case Player.Network2:
                Network2 = player;
                break;
            case Player.Neutral:
                Neutral = player;
                break;
        }
    }

    public PlayerClass GetPlayer(Player player)
    {
        // Throws KeyNotFoundException when the slot was never added.
        return players[player];
    }

    public PlayerClass GetPlayer(NetworkPlayer networkPlayer)
    {
        // Linear scan that returns the first matching player, or null if there is none.
        foreach (var player in players)
        {
            if (player.Value.NetworkPlayer == networkPlayer)
                return player.Value;
        }

        return null;
    }

    public void DetectGameType()
    {
        // Only dev runs detect the type from the scene. Other game types arrive already set.
        if (Session.GameType == GameType.Dev)
        {
            LevelConfig levelConfig = null;
            Campaign campaign = Campaign.None;
            // The first campaign with a level whose Scene equals the loaded scene wins.
            // levelConfig is reset for each campaign, so it ends non-null only on a match.
            foreach (var x in CampaignSetup.Campaigns.Values)
            {
                levelConfig = null;
                foreach (var y in x.Levels)
                {
                    if (y.Scene == Application.loadedLevelName)
                    {
                        levelConfig = y;
                        break;
                    }
                }

                if (levelConfig != null)
                {
                    campaign = x.Campaign;
                    break;
                }
            }

            if (levelConfig == null)
            {
                bool sceneForSkirmish = false;
                foreach (var x in MultiplayerSetup.ScenesSets[MultiplayerKind.Skirmish])
                {
                    // object.Equals tolerates a null scene entry.
                    if (Equals(x, Application.loadedLevelName))
                    {
                        sceneForSkirmish = true;
                        break;
                    }
                }

                if (sceneForSkirmish)
                    Session.GameType = GameType.Skirmish;
                else
                    Session.GameType = GameType.Dev;
            }
            else
            {
                Session.GameType = GameType.Campaign;
                Session.CurrentLevel = levelConfig;
                // An existing save is switched to the found campaign. Without one, a default save
                // is created with the dev difficulty. Either way, the level is unlocked so it can
                // be played directly.
                Session.sessionPlayer = Session.LoadSave();
                if (Session.sessionPlayer == null)
                {
                    Session.sessionPlayer = SessionPlayer.CreateDefaultSave(campaign);
                    Session.sessionPlayer.DifficultyLevel = DevSetup.DifficultyLevel;
                }
                else
                {
                    Session.sessionPlayer.ChangeCampaign(campaign);
                }
                Session.sessionPlayer.UnlockLevel(levelConfig);
            }
        }

        // Runs for campaign games, whether the type was set just above or earlier.
        if (Session.GameType == GameType.Campaign)
        {
            Session.sessionPlayer.AutoUpgradeBuildings(Session.CurrentLevel);
        }

        CreatePlayers();
    }

    public void SetupPlayersForCampaignLevel()
    {
        // Reads the shared The.Players instance rather than this one. The two agree only when this
        // object is The.Players.
        var human = The.Players.Human;
        var computer = The.Players.Computer;
        var level = Session.CurrentLevel;

        // Campaign-wide spell levels and research are applied first. The OnlyAdditional clears
        // below run after them, and the level's additional lists are applied last.
        foreach (var x in Session.CurrentCampaignConfig.InitialHumanPlayer.SessionProgress.HeroSpellLevel)
        {
            human.sessionPlayer.UnlockSpellRaw(x.Key, x.Value);
            human.UnlockSpellForScene(x.Key, x.Value);
        }
        human.ResearchSpells(Session.CurrentCampaignConfig.ResearchedSpells);

        if (level.OnlyAdditionalMonsters)
            human.MonsterLevel.Clear();
        if (level.OnlyAdditionalSpells)
            human.HeroSpellLevel.Clear();
        if (level.AdditionalUnlockedMonsters != null)
        {
            human.UnlockMonstersForScene(level.AdditionalUnlockedMonsters);
        }
        if (level.AdditionalResearchedMonsters != null)
        {
            human.ResearchMonsters(level.AdditionalResearchedMonsters);
        }
        if (level.AdditionalUnlockedSpells != null)
        {
            human.UnlockSpellsForScene(level.AdditionalUnlockedSpells);
        }
        if (level.AdditionalResearchedSpells != null)
        {
            human.ResearchSpells(level.AdditionalResearchedSpells);
        }

        if (Session.CurrentLevel.AdditionalComputerSpells != null)
        {
            foreach (var x in Session.CurrentLevel.AdditionalComputerSpells)
            {
                computer.ResearchSpell(x.Key, false);
            }
        }
    }

    public void CreatePlayers()
    {
        SessionPlayer human = null;
        SessionPlayer computer = null;

        GameResources humanResources = null;
        GameResources computerResources = null;

        var humanPlayer = Player.Human;
        var computerPlayer = Player.Computer;
        var humanControl = PlayerControl.Human;
        var computerControl = PlayerControl.Computer;

        var enemies = new List<Player>();
        var allies = new List<Player>();
        var humanAllies = new List<Player>() { Player.HumanAlly };
        var computerAllies = new List<Player>() { Player.ComputerAlly };

        var autoMerge = false;

        switch (Session.GameType)
        {
            case GameType.Dev:
                // A NativeScenario must exist in the scene. Its players are preferred, and
                // DevSetup's players are used when they are unset; every clone uses Campaign.None.
                var scenario = UnityEngine.Object.FindObjectOfType(typeof(NativeScenario)) as NativeScenario;

                if (scenario.HumanPlayer != null)
                {
                    Session.sessionPlayer = human = scenario.HumanPlayer.Clone(Campaign.None);
                }
                else
                {
                    Session.sessionPlayer = human = DevSetup.HumanPlayer.Clone(Campaign.None);
                }

                if (scenario.ComputerPlayer != null)
                {
                    computer = scenario.ComputerPlayer.Clone(Campaign.None);
                }
                else
                {
                    computer = DevSetup.ComputerPlayer.Clone(Campaign.None);
                }

                humanResources = new GameResources(DevSetup.InitialResources);
                computerResources = new GameResources(DevSetup.InitialResources);

                humanPlayer = Player.Human;
                computerPlayer = Player.Computer;
                humanControl = PlayerControl.Human;
                computerControl = PlayerControl.Computer;
                enemies.Add(computerPlayer);
                allies.Add(humanPlayer);

                human.Name = "Human";
                computer.Name = "Computer";
                break;
            case GameType.Skirmish:
                // None means no choice was made, so the skirmish default is used. The difficulty
                // also selects both starting resource tables.
                var difficulty = Session.SelectedDifficultyLevel;

                if (difficulty == DifficultyLevel.None)
                    difficulty = SkirmishSetup.DefaultDifficultyLevel;

                human = new InitialProgress().Clone(Campaign.None);
                computer = new InitialProgress().Clone(Campaign.None);
                human.Name = "Human";
                computer.Name = "Computer";
                human.DifficultyLevel = difficulty;
                // Races set in the session take precedence over the skirmish setup's races.
                human.SetSkirmishOrMultiplayerRace(Session.serverRace != Race.None ? Session.serverRace : SkirmishSetup.HumanRace);
                computer.SetSkirmishOrMultiplayerRace(Session.clientRace != Race.None ? Session.clientRace : SkirmishSetup.AIRace);

                humanResources = new GameResources(SkirmishSetup.InitialHumanResources[difficulty]);
                computerResources = new GameResources(SkirmishSetup.InitialComputerResources[difficulty]);

                humanPlayer = Player.Human;
                computerPlayer = Player.Computer;
                humanControl = PlayerControl.Human;
                computerControl = PlayerControl.Computer;
                enemies.Add(computerPlayer);
                allies.Add(humanPlayer);

                Session.sessionPlayer = human;
                break;
            case GameType.Campaign:
                autoMerge = true;

                human = Session.sessionPlayer;
                // The hero and race always come from the campaign's initial player. The level's
                // Human entry, if any, is then merged on top.
                human.HeroMonster = CampaignSetup.Campaigns[Session.CurrentCampaignConfig.Campaign].InitialHumanPlayer.HeroMonster;
                human.Race = CampaignSetup.Campaigns[Session.CurrentCampaignConfig.Campaign].InitialHumanPlayer.Race;

                if (Session.CurrentLevel.Players.ContainsKey(Player.Human))
                    human.Merge(Session.CurrentLevel.Players[Player.Human]);

                // The level's own Computer definition takes priority over the campaign's default
                // one.
                if (Session.CurrentLevel.Players.ContainsKey(Player.Computer))
                {
                    computer = Session.CurrentLevel.Players[Player.Computer].Clone(Session.CurrentCampaignConfig.Campaign);
                }
                else
                {
                    computer = Session.CurrentCampaignConfig.DefaultPlayers[Player.Computer].Clone(Session.CurrentCampaignConfig.Campaign);
                }

                computer.CheckHero();

                int humanMonsterAddLevel = Session.sessionPlayer.GetMonsterAddLevel();
                // Example: if the table gives 4 for this level index and the human's monster add
                // level is 2, the computer hero is level 6, and each tier spell below also gets
                // level 6.
                int computerAddHeroLevel = CampaignAiSetup.ComputerHeroLevel[Session.CurrentCampaignConfig.Campaign].GetIntValue(Session.CurrentLevel.Index) + humanMonsterAddLevel;
                computer.HeroLevel[computer.HeroMonster] = computerAddHeroLevel;

                int maxSkirmishTierAi = CampaignAiSetup.ComputerSkirmishAiMaxTier[Session.CurrentCampaignConfig.Campaign].GetIntValue(Session.CurrentLevel.Index);
                // Computer spells are rebuilt from the tiers up to the level's max tier, minus
                // ComputerDisabledSpells. Additional spells then fill only keys that are not set
                // yet, at their own levels.
                computer.HeroSpellLevel.Clear();
                foreach (var x in TiersSetup.GetSpells(computer.Race, maxSkirmishTierAi))
                {
                    if (!Session.CurrentLevel.ComputerDisabledSpells.Contains(x))
                        computer.HeroSpellLevel.Add(x, computer.HeroLevel[computer.HeroMonster]);
                }

                if (Session.CurrentLevel.AdditionalComputerSpells != null)
                {
                    foreach (var x in Session.CurrentLevel.AdditionalComputerSpells)
                    {
                        if (!computer.HeroSpellLevel.ContainsKey(x.Key))
                            computer.HeroSpellLevel.Add(x.Key, x.Value);
                    }
                }

                // Human and Nature computers get their two resource buildings at level 1 when
                // missing. The other listed races get none, and any other race only logs an error.
                switch (computer.Race)
                {
                    case Race.None:
                        break;
                    case Race.Human:
                        if (!computer.BuildingLevel.ContainsKey(BuildingKind.Lumbermill))
                            computer.BuildingLevel.Add(BuildingKind.Lumbermill, 1);
                        if (!computer.BuildingLevel.ContainsKey(BuildingKind.CrystalMine))
                            computer.BuildingLevel.Add(BuildingKind.CrystalMine, 1);
                        break;
                    case Race.Nature:
                        if (!computer.BuildingLevel.ContainsKey(BuildingKind.BloomingWood))
                            computer.BuildingLevel.Add(BuildingKind.BloomingWood, 1);
                        if (!computer.BuildingLevel.ContainsKey(BuildingKind.CrystalTemple))
                            computer.BuildingLevel.Add(BuildingKind.CrystalTemple, 1);
                        break;
                    case Race.Aliens:
                        break;
                    case Race.Neutral:
                        break;
                    default:
                        Debug.LogError("ArgumentOutOfRangeException()");
                        break;
                }

                foreach (var x in TiersSetup.GetMonsters(computer.Race, maxSkirmishTierAi))
                {
                    computer.MonsterLevel.Add(x, 
                        The.gameLogic.DetectMonsterLevel(Session.CurrentCampaignConfig.Campaign, Player.Computer, x, Session.CurrentLevel.Index));
                }

                // Level-specific starting resources win. Otherwise the campaign tables are
                // evaluated at the level index.
                if (Session.CurrentLevel.InitialResources != null && Session.CurrentLevel.InitialResources.ContainsKey(Player.Human))
                    humanResources = new GameResources(Session.CurrentLevel.InitialResources[Player.Human]);
                else
                    humanResources = new GameResources(Session.CurrentCampaignConfig.HumanInitialResources.MakeLevel(Session.CurrentLevel.Index));

                if (Session.CurrentLevel.InitialResources != null && Session.CurrentLevel.InitialResources.ContainsKey(Player.Computer))
                    computerResources = new GameResources(Session.CurrentLevel.InitialResources[Player.Computer]);
                else
                    computerResources = new GameResources(Session.CurrentCampaignConfig.ComputerInitialResources.MakeLevel(Session.CurrentLevel.Index));

                humanPlayer = Player.Human;
                computerPlayer = Player.Computer;
                humanControl = PlayerControl.Human;
                computerControl = PlayerControl.Computer;
                // Both lists include AgainstAll, so it is hostile to each side. The allies list is
                // later handed to the computer player as its enemies.
                enemies = new List<Player>() { Player.Computer, Player.ComputerAlly, Player.AgainstAll };
                allies = new List<Player>() { Player.Human, Player.HumanAlly, Player.AgainstAll };

                human.Name = "Human";
                computer.Name = "Computer";

                {
                    // Four extra computer slots are registered before the main two. HumanAlly
                    // sides with Human against the computer side, ComputerAlly does the reverse,
                    // AgainstAll is hostile to all four, and Neutral has no relations. Each starts
                    // with empty resources and auto-merged settings.
                    var newLocal = PlayerClass.AutoMerge(Player.HumanAlly, Session.CurrentCampaignConfig.DefaultPlayers, Session.CurrentLevel.Players);

                    AddPlayer(new PlayerClass(
                        newLocal,
                        PlayerControl.Computer,
                        Player.HumanAlly,
                        new GameResources(),
                        Color.red,
                        new List<Player>() { Player.Human },
                        enemies,
                        true));
                }
                {
                    var newLocal = PlayerClass.AutoMerge(Player.ComputerAlly, Session.CurrentCampaignConfig.DefaultPlayers, Session.CurrentLevel.Players);
                    AddPlayer(new PlayerClass(
                        newLocal,
                        PlayerControl.Computer,
                        Player.ComputerAlly,
                        new GameResources(),
                        Color.red,
                        new List<Player>() { Player.Computer },
                        allies,
                        true));
                }
                {
                    var newLocal = PlayerClass.AutoMerge(Player.AgainstAll, Session.CurrentCampaignConfig.DefaultPlayers, Session.CurrentLevel.Players);

                    AddPlayer(new PlayerClass(
                        newLocal,
                        PlayerControl.Computer,
                        Player.AgainstAll,
                        new GameResources(),
                        Color.red,
                        new List<Player>() { },
                        new List<Player>() { Player.Human, Player.Computer, Player.ComputerAlly, Player.HumanAlly },
                        true));
                }
                {
                    var newLocal = PlayerClass.AutoMerge(Player.Neutral, Session.CurrentCampaignConfig.DefaultPlayers, Session.CurrentLevel.Players);
                    AddPlayer(new PlayerClass(
                        newLocal,
                        PlayerControl.Computer,
                        Player.Neutral,
                        new GameResources(),
                        Color.red,
                        new List<Player>() { },
                        new List<Player>() { },
                        true));
                }
                break;
            case GameType.Network:
                // These locals hold this machine's own race and the other side's race, so on a
                // client serverRace holds Session.clientRace.
                var serverRace = Network.isServer ? Session.serverRace : Session.clientRace;
                var clientRace = Network.isServer ? Session.clientRace : Session.serverRace;

                // With campaign progress, the saved profile, or a fresh human-campaign default,
                // plays with the chosen race. Otherwise a blank initial progress is used.
                if (GlobalSetup.MultiplayerProgressFromCampaign)
                {
                    autoMerge = true;
                    var progress = SessionPlayer.LoadProgress();
                    if (progress == null)
                    {
                        Debug.Log("CreateDefaultSave");
                        progress = SessionPlayer.CreateDefaultSave(Campaign.HumanCampaign);
                    }

                    progress.SetRace(serverRace);
                    progress.CurrentCampaignGroup = CampaignGroup.SteamDefense;

                    human = progress;
                }
                else
                {
                    autoMerge = false;
                    human = new InitialProgress().Clone(Campaign.None);
                    human.SetSkirmishOrMultiplayerRace(serverRace);
                }

                human.Name = (Network.isServer ? Session.serverPlayerName : Session.clientPlayerName) + "(You)";

                computer = new InitialProgress().Clone(Campaign.None);
                computer.Name = (Network.isServer ? Session.clientPlayerName : Session.serverPlayerName) + "(Enemy)";
                computer.SetSkirmishOrMultiplayerRace(clientRace);

                // Swaps the two so that human is always the server's player and computer the
                // client's, which makes Network1 the server side on both machines. Example on a
                // client: its own progress goes to computer/Network2 with Human control and
                // becomes Session.sessionPlayer.
                var ownPlayer = human;
                var otherPlayer = computer;
                human = Network.isServer ? ownPlayer : otherPlayer;
                computer = Network.isServer ? otherPlayer : ownPlayer;

                humanResources = new GameResources(MultiplayerSetup.InitialResources);
                computerResources = new GameResources(MultiplayerSetup.InitialResources);

                humanPlayer = Player.Network1;
                computerPlayer = Player.Network2;
                enemies.Add(computerPlayer);
                allies.Add(humanPlayer);
                humanControl = Network.isServer ? PlayerControl.Human : PlayerControl.Network;
                computerControl = Network.isServer ? PlayerControl.Network : PlayerControl.Human;
                Session.sessionPlayer = Network.isServer ? human : computer;
                break;
            default:
                // An unsupported game type returns before any player is added.
                Debug.LogError("Unsupported game type " + Session.GameType);
                return;
        }

        // Despite the names, localPlayer is the human/Network1 side and remotePlayer the
        // computer/Network2 side. Each is linked as the other's Enemy.
        var localPlayer = new PlayerClass(human, humanControl, humanPlayer, humanResources, Color.green, humanAllies, enemies, autoMerge);
        var remotePlayer = new PlayerClass(computer, computerControl, computerPlayer, computerResources, Color.red, computerAllies, allies, autoMerge);
        localPlayer.Enemy = remotePlayer;
        remotePlayer.Enemy = localPlayer;

        if (Session.GameType == GameType.Network)
        {
            // NetworkPlayer follows the same mapping: Network1 gets the server's handle and
            // Network2 the client's, whichever machine runs this code.
            localPlayer.NetworkPlayer = Network.isServer ? Network.player : Session.serverNetworkPlayer;
            remotePlayer.NetworkPlayer = Network.isServer ? Session.clientNetworkPlayer : Network.player;
        }

        AddPlayer(localPlayer);
        AddPlayer(remotePlayer);

        // FillEnemies runs only after every slot is registered, and it iterates the shared
        // The.Players registry.
        foreach (var x in The.Players.players)
        {
            x.Value.FillEnemies();
        }

        if (Session.GameType == GameType.Campaign)
        {
            // Errors in campaign level setup are logged, and the players stay as created.
            try
            {
                SetupPlayersForCampaignLevel();
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }
    }

    public void Clear()
    {
        // Each player is cleared before the registry is emptied. The shortcut fields keep their
        // references.
        foreach(var x in players)
        {
            x.Value.Clear();
        }
        players.Clear();

        // Drops the session save's player link to this match.
        if (Session.sessionPlayer != null)
            Session.sessionPlayer.player = null;
    }

    #endregion
}
