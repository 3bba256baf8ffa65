/*
 * Fills the table of all campaigns, keyed by their Campaign value, once in the static constructor,
 * and offers lookups over it. The two playable campaigns share the same resource, star and
 * computer settings but swap races and heroes. Each gets its 24 levels from AddLevels, which names
 * scenes from the campaign prefix and marks the levels that open with a comic. A third entry is
 * only an announced placeholder with no levels. The table is complete before any code can read
 * Campaigns, so GetLevelByScene and GetUnlockedByDefaultCampaigns always see every campaign.
 */
using System.Collections.Generic;

public static class CampaignSetup
{
    /// <summary>
    /// Sizes the generated nature scenario names; the human campaign's count comes from the length
    /// of its explicit name array.
    /// </summary>
    private const int LevelsInCampaign = 24;

    public static readonly Dictionary<Campaign, CampaignConfig> Campaigns;

    static CampaignSetup()
    {
        Campaigns = new Dictionary<Campaign, CampaignConfig>();

        //! Ganiads (steam) against the Prims (nature)
        var human = new CampaignConfig
        {
            Campaign = Campaign.HumanCampaign,
            LevelNamePrefix = "level",
            UnlockedByDefault = true,
            EndlessEnabled = true,
            NeededStars = new lfloat(0.0f, 0.0f) { new Curve(2, int.MaxValue, 1.0f, 1.0f) },
            InitialHumanPlayer = new InitialProgress
            {
                Race = Race.Human,
                HeroMonster = MonsterKind.SteamHero,
                SessionProgress = new SessionProgress
                {
                    HeroSpellLevel = new Dictionary<SpellKind, pint> {
                        { SpellKind.SteamShot, (pint)1 },
                        { SpellKind.SteamReload, (pint)1 },
                    },
                    MonsterLevel = new Dictionary<MonsterKind, pint> {
                        { MonsterKind.RevoGirl, (pint)1 },
                    },
                }
            },
            DefaultPlayers = MakeDefaultPlayers(Race.Human, Race.Nature, MonsterKind.Elf),
            ResearchedSpells = new List<SpellKind> { SpellKind.SteamShot, SpellKind.SteamReload },
            HumanInitialResources = new GameResourcesLevel
            {
                { ResourceType.Wood, new lfloat(300.0f, 25.0f) },
                { ResourceType.Crystal, new lfloat(100.0f, 10.0f) },
            },
            ComputerInitialResources = new GameResourcesLevel
            {
                { ResourceType.Wood, new lfloat(300.0f, 50.0f) },
                { ResourceType.Crystal, new lfloat(100.0f, 20.0f) },
            },
            ComputerSkirmishWoodCrustalsRatio = 138.0f / 54.0f,
            ComputerMainHP = new lfloat(5000.0f, 250.0f),
            ComputerMainArmor = 20.0f,
        };
        // Levels 1, 4, 5 and 21 get a comic scene: the level scene name with "comix" appended,
        // e.g. "level04comix".
        AddLevels(human, new[] {
            "Level01Scenario", "Level02scenario", "Level03scenario", "Level04scenario", "Level05scenario", "Level06scenario",
            "Level07scenario", "Level08scenario", "Level09scenario", "Level10scenario", "Level11scenario", "Level12scenario",
            "Level13scenario", "Level14scenario", "Level15scenario", "Level16scenario", "Level17scenario", "Level18scenario",
            "Level19scenario", "Level20scenario", "Level21scenario", "Level22scenario", "Level23scenario", "Level24scenario",
        }, 1, 4, 5, 21);
        // Level 2 teaches the lumbermill's upgrade (Tutorial8_UpgradeLumbermill): it gives the player its second level.
        human.Levels[1].Players[Player.Human] = new InitialProgress
        {
            SessionProgress = new SessionProgress
            {
                BuildingLevel = new Dictionary<BuildingKind, pint> { { BuildingKind.Lumbermill, (pint)2 } },
            }
        };
        // Dictionary.Add throws if the key is already present, so each Campaign value can be
        // registered only once.
        Campaigns.Add(human.Campaign, human);

        //! Prims (nature) against the Ganiads (steam)
        var nature = new CampaignConfig
        {
            Campaign = Campaign.NatureCampaign,
            LevelNamePrefix = "nature",
            UnlockedByDefault = false,
            EndlessEnabled = true,
            NeededRuby = 100,
            NeededFriends = 5,
            NeededStars = new lfloat(0.0f, 0.0f) { new Curve(2, int.MaxValue, 1.0f, 1.0f) },
            InitialHumanPlayer = new InitialProgress
            {
                Race = Race.Nature,
                HeroMonster = MonsterKind.Elf,
                SessionProgress = new SessionProgress
                {
                    HeroSpellLevel = new Dictionary<SpellKind, pint> {
                        { SpellKind.Lightning, (pint)1 },
                    },
                    MonsterLevel = new Dictionary<MonsterKind, pint> {
                        { MonsterKind.ElfArcher, (pint)1 },
                    },
                }
            },
            DefaultPlayers = MakeDefaultPlayers(Race.Nature, Race.Human, MonsterKind.SteamHero),
            ResearchedSpells = new List<SpellKind> { SpellKind.Lightning },
            HumanInitialResources = new GameResourcesLevel
            {
                { ResourceType.Wood, new lfloat(300.0f, 25.0f) },
                { ResourceType.Crystal, new lfloat(100.0f, 10.0f) },
            },
            ComputerInitialResources = new GameResourcesLevel
            {
                { ResourceType.Wood, new lfloat(300.0f, 50.0f) },
                { ResourceType.Crystal, new lfloat(100.0f, 20.0f) },
            },
            ComputerSkirmishWoodCrustalsRatio = 138.0f / 54.0f,
            ComputerMainHP = new lfloat(5000.0f, 250.0f),
            ComputerMainArmor = 20.0f,
        };
        // Builds "Nature01Scenario" through "Nature24Scenario"; slot i holds the name for level i
        // + 1.
        var natureScenarios = new string[LevelsInCampaign];
        for (int i = 0; i < LevelsInCampaign; i++)
        {
            natureScenarios[i] = string.Format("Nature{0:00}Scenario", i + 1);
        }
        // Only level 1 of this campaign gets a comic scene ("nature01comix").
        AddLevels(nature, natureScenarios, 1);
        Campaigns.Add(nature.Campaign, nature);

        //! Violets: announced, no levels yet
        Campaigns.Add(Campaign.AliensCampaign, new CampaignConfig
        {
            Campaign = Campaign.AliensCampaign,
            LevelNamePrefix = "aliens",
            ComingSoon = true,
        });
    }

    /// <summary>
    /// Gives the computer side the enemy race and hero, the human's ally the human race and the
    /// computer's ally the enemy race. Both the against-all and neutral slots get the neutral race.
    /// Each call returns a new dictionary, so campaigns don't share one.
    /// </summary>
    private static Dictionary<Player, InitialProgress> MakeDefaultPlayers(Race humanRace, Race computerRace, MonsterKind computerHero)
    {
        return new Dictionary<Player, InitialProgress>
        {
            { Player.Computer, new InitialProgress { Race = computerRace, HeroMonster = computerHero } },
            { Player.HumanAlly, new InitialProgress { Race = humanRace } },
            { Player.ComputerAlly, new InitialProgress { Race = computerRace } },
            { Player.AgainstAll, new InitialProgress { Race = Race.Neutral } },
            { Player.Neutral, new InitialProgress { Race = Race.Neutral } },
        };
    }

    /// <summary>
    /// Appends one level per scenario name, with Index counted from 1, so scenarios[0] becomes
    /// level 1. Name and Scene are the same string from GetLevelName. A level gets a comic scene
    /// only when its index appears in levelsWithComix. Levels starts empty, so list position i - 1
    /// holds the level with Index i, which the human setup relies on when it edits Levels[1].
    /// </summary>
    private static void AddLevels(CampaignConfig campaign, string[] scenarios, params int[] levelsWithComix)
    {
        for (int i = 1; i <= scenarios.Length; i++)
        {
            string scene = campaign.GetLevelName(i);
            campaign.Levels.Add(new LevelConfig
            {
                Name = scene,
                Scene = scene,
                ComixScene = System.Array.IndexOf(levelsWithComix, i) >= 0 ? scene + "comix" : null,
                Scenario = scenarios[i - 1],
                Campaign = campaign.Campaign,
                Index = i,
            });
        }
    }

    /// <summary>
    /// Lazily yields the campaigns that are unlocked by default and not marked coming soon; in the
    /// current table only the human campaign qualifies.
    /// </summary>
    public static IEnumerable<CampaignConfig> GetUnlockedByDefaultCampaigns()
    {
        foreach (var campaign in Campaigns.Values)
        {
            if (campaign.IsUnlockedByDefault())
                yield return campaign;
        }
    }

    /// <summary>
    /// Returns the first level, across all campaigns, whose Scene equals the argument exactly, or
    /// null. Endless levels are made on demand and never stored, so they can't be found this way.
    /// </summary>
    public static LevelConfig GetLevelByScene(string scene)
    {
        foreach (var campaign in Campaigns.Values)
        {
            foreach (var level in campaign.Levels)
            {
                if (level.Scene == scene)
                    return level;
            }
        }
        return null;
    }
}
