/*
 * Holds the game's economy tables: building research costs, monster and spell unlock and upgrade
 * prices, gold rewards and drop limits per campaign mission, and what killed monsters and
 * destroyed buildings drop. GoldSetup is a static class whose static constructor fills every
 * dictionary once, before any member is first used; the fields are declared at the bottom but
 * assigned only there. Most prices are lfloat values built from three numbers plus optional Curve
 * entries added through collection initializers, and how those combine is decided inside lfloat.
 * MonsterUnlockCost and SpellUnlockCost read the monster and spell tables, and fall back to
 * int.MaxValue with a logged error when a key is missing. MonsterLevelConfig is a separate record
 * that bundles one unit level's config with its costs and timings.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-level record for a buildable unit: a UnitLevelConfig plus its buy, research and upgrade
/// costs and its build timings, all fixed by the constructor except ShowBullets.
/// </summary>
public class MonsterLevelConfig
{
    /// <summary>
    /// Parameter order is unitConfig, buyCost, researchCost, showBullets, buildTime, buildCooldown,
    /// upgradeCost, and the body assigns them in a different order; buildTime and buildCooldown are
    /// both float, so swapping them in a positional call compiles without any error.
    /// </summary>
    public MonsterLevelConfig(UnitLevelConfig unitConfig, GameResources buyCost, GameResources researchCost, 
                              bool showBullets, float buildTime, float buildCooldown, int upgradeCost)
    {
        UnitLevelConfig = unitConfig;
        BuyCost = buyCost;
        ResearchCost = researchCost;
        BuildTime = buildTime;
        BuildCooldown = buildCooldown;
        ShowBullets = showBullets;
        UpgradeCost = upgradeCost;
    }

    /// <summary>
    /// Private setters mean the values set by the constructor cannot be replaced from outside the
    /// class.
    /// </summary>
    public UnitLevelConfig UnitLevelConfig { get; private set; }
    public GameResources BuyCost { get; private set; }
    public GameResources ResearchCost { get; private set; }
    public float BuildTime { get; private set; }
    public float BuildCooldown { get; private set; }
    /// <summary>
    /// Unlike the other members this is a public field, so any code holding the object can change
    /// it after construction.
    /// </summary>
    public bool ShowBullets;
    /// <summary>
    /// Declared as pint but assigned from the int constructor parameter, so an implicit conversion
    /// from int to pint must exist for this to compile.
    /// </summary>
    public pint UpgradeCost { get; private set; }
}


/// <summary>
/// Static holder of every economy table; all dictionaries are public static fields that any code
/// can read, replace or edit at runtime.
/// </summary>
public static class GoldSetup
{
    /// <summary>
    /// Three resource levels per monster or building kind, each starting as new
    /// GameResourcesLevel(), so an entry written as a bare new DropConfig() still holds three
    /// non-null levels; object initializers below replace only the levels they name, e.g. RevoGirl
    /// sets DropChance and DropAbsolute and keeps the default DropPercent.
    /// </summary>
    public class DropConfig
    {
        public GameResourcesLevel DropChance = new GameResourcesLevel();
        public GameResourcesLevel DropPercent = new GameResourcesLevel();
        public GameResourcesLevel DropAbsolute = new GameResourcesLevel();
    }
    /// <summary>
    /// Runs once, before the first access to any GoldSetup member, and after the MedPackUseCost
    /// field initializer; a duplicate key in any collection initializer here makes Dictionary.Add
    /// throw ArgumentException, which surfaces as TypeInitializationException and leaves the whole
    /// class unusable from then on.
    /// </summary>
    static GoldSetup()
    {
        #region Base
        // Every key in this initializer must be distinct; several main buildings and Cage are
        // given all-zero lfloat values, and this table has no accessor method in this class, so
        // callers index it directly.
        BuildingResearchUnlockCost = new Dictionary<BuildingKind, lfloat>()
        {
            {BuildingKind.HumanMain, new lfloat(0, 0, 0)},
            {BuildingKind.Lumbermill, new lfloat(0, 2000, 0)},
            {BuildingKind.CrystalMine, new lfloat(0, 10000, 0)},
            {BuildingKind.Boiler, new lfloat(5000, 5000, 0)},
            {BuildingKind.Bastion, new lfloat(10000, 5000, 0)},
            {BuildingKind.Cage, new lfloat(0, 0, 0)},
            {BuildingKind.NatureMain, new lfloat(0, 0, 0)},
            {BuildingKind.BloomingWood, new lfloat(0, 2000, 0)},
            {BuildingKind.CrystalTemple, new lfloat(0, 10000, 0)},
            {BuildingKind.PredatorFlower, new lfloat(5000, 5000, 0)},
            {BuildingKind.ElfCamp, new lfloat(10000, 5000, 0)},
            {BuildingKind.InvadersMain, new lfloat(0, 0, 0)},
            {BuildingKind.WoodPowerStation, new lfloat(0, 1000, 0)},
            {BuildingKind.PrismaticEnergiser, new lfloat(0, 5000, 0)},
            {BuildingKind.PrismaticTower, new lfloat(5000, 5000, 0)},
            {BuildingKind.WarpGate, new lfloat(10000, 5000, 0)},
        };

        // Each entry adds one four-argument Curve inside braces, which compiles only because
        // lfloat is enumerable and has an Add method taking a Curve; MonsterUnlockCost reads these
        // entries through GetIntValue(1), and monsters missing here, such as Airship or the boss
        // kinds, reach that method's fallback.
        MonsterUpgradeCost = new Dictionary<MonsterKind, lfloat>()
        {
            #region 1
            { MonsterKind.SteamHero, new lfloat(250, 250, 0) { new Curve(1, 1, -250, 0) } },
            { MonsterKind.RevoGirl, new lfloat(250, 250, 0) { new Curve(1, 1, 2250, 0) } },
            { MonsterKind.Hammer, new lfloat(500, 500, 0) { new Curve(1, 1, 9500, 0) } },
            { MonsterKind.SawMachine, new lfloat(1000, 1000, 0) { new Curve(1, 1, 14000, 0) } },
            { MonsterKind.SteamoCopter, new lfloat(2000, 2000, 0) { new Curve(1, 1, 38000, 0) } },
            { MonsterKind.Cannon, new lfloat(2500, 2500, 0) { new Curve(1, 1, 47500, 0) } },
            { MonsterKind.SteamTank, new lfloat(5000, 5000, 0) { new Curve(1, 1, 145000, 0) } },

            #endregion

            #region 2
            { MonsterKind.SteamHeroEnabler, new lfloat(250, 250, 0) { new Curve(1, 1, -250, 0) } },
            { MonsterKind.Elf, new lfloat(250, 250, 0) { new Curve(1, 1, -250, 0) } },
            { MonsterKind.Scorpion, new lfloat(250, 250, 0) { new Curve(1, 1, 2250, 0) } },
            { MonsterKind.Mastadont, new lfloat(500, 500, 0) { new Curve(1, 1, 9500, 0) } },
            { MonsterKind.Dragon, new lfloat(1000, 1000, 0) { new Curve(1, 1, 14000, 0) } },
            { MonsterKind.Ent, new lfloat(2500, 2500, 0) { new Curve(1, 1, 47500, 0) } },
            { MonsterKind.Eagle, new lfloat(2000, 2000, 0) { new Curve(1, 1, 38000, 0) } },
            { MonsterKind.Druid, new lfloat(5000, 5000, 0) { new Curve(1, 1, 145000, 0) } },

            #endregion

            #region 3
            { MonsterKind.NatureHeroEnabler, new lfloat(250, 250, 0) { new Curve(1, 1, -250, 0) } },
            #endregion
        };

        // Healing is written as a bare 0, which relies on an implicit int-to-lfloat conversion and
        // gives it no Curve entries; it still has a key, so SpellUnlockCost returns its converted
        // value instead of the int.MaxValue fallback.
        SpellUpgradeCost = new Dictionary<SpellKind, lfloat>()
        {
            #region 1
            {SpellKind.Healing, 0},
            {SpellKind.Ammo, new lfloat(1000, 1000, 0) { new Curve(1,1, 4000, 0) }},
            {SpellKind.Missle, new lfloat(500, 500, 0) { new Curve(1,1, 2000, 0) }},
            {SpellKind.Upgrade, new lfloat(1000, 1000, 0) { new Curve(1,1, 6000, 0) }},    // не упорядочен
            {SpellKind.Turret, new lfloat(500, 500, 0) { new Curve(1,1, 4500, 0) }},
            {SpellKind.Bomb, new lfloat(3000, 3000, 0) { new Curve(1,1, 27000, 0) }},
            {SpellKind.Booster, new lfloat(1000, 1000, 0) { new Curve(1,1, 19000, 0) }},
            {SpellKind.AirMissle, new lfloat(5000, 5000, 0) { new Curve(1,1, 95000, 0) }},
            #endregion

            #region 2
            {SpellKind.Unsummon, new lfloat(1000, 1000, 0) { new Curve(1,1, 4500, 0) }},   // не упорядочен
            {SpellKind.HealingRay, new lfloat(500, 500, 0) { new Curve(1,1, 2250, 0) }},
            {SpellKind.Firestorm, new lfloat(1000, 1000, 0) { new Curve(1,1, 6000, 0) }},  // не упорядочен
            {SpellKind.PoisonCloud, new lfloat(1000, 1000, 0) { new Curve(1,1, 5000, 0) }},    // не упорядочен
            {SpellKind.MagicShield, new lfloat(3000, 3000, 0) { new Curve(1,1, 27000, 0) }},
            {SpellKind.PoisonBomb, new lfloat(2000, 2000, 0) { new Curve(1,1, 18000, 0) }},    // не упорядочен
            {SpellKind.Hypnosis, new lfloat(5000, 5000, 0) { new Curve(1,1, 95000, 0) }},

            #endregion
        };
        #endregion

        #region Income (GoldRewardForMissionOnce, GoldRewardForMissionEveryWin, GoldDropLimitPerMission)
        // Here the Curve overload takes a DifficultyLevel first, so each campaign gets one curve
        // per difficulty, all spanning 1 to int.MaxValue in their second and third arguments;
        // TraderCampaign1 adds a second Insane curve spanning 1 to 1, and how overlapping curves
        // for one difficulty combine is decided in lfloat, not here. DemoCampaign uses a plain int
        // through the implicit conversion.
        GoldRewardForMissionOnce = new Dictionary<Campaign, lfloat>()
        {
            { Campaign.TraderCampaign1, new lfloat(0, 0, 0) {
                new Curve(DifficultyLevel.Easy, 1, int.MaxValue, 0, 500),
                new Curve(DifficultyLevel.Normal, 1, int.MaxValue, 0, 600),
                new Curve(DifficultyLevel.Hard, 1, int.MaxValue, 0, 700),
                new Curve(DifficultyLevel.Insane, 1, int.MaxValue, 0, 800),
                new Curve(DifficultyLevel.Insane, 1, 1, 1000, 0)
                } },
            { Campaign.TraderCampaign2, new lfloat(0, 0, 0) {
                new Curve(DifficultyLevel.Easy, 1, int.MaxValue, 500, 500),
                new Curve(DifficultyLevel.Normal, 1, int.MaxValue, 600, 600),
                new Curve(DifficultyLevel.Hard, 1, int.MaxValue, 700, 700),
                new Curve(DifficultyLevel.Insane, 1, int.MaxValue, 800, 800)
                } },
            { Campaign.PlayerCampaign3, new lfloat(0, 0, 0) {
                new Curve(DifficultyLevel.Easy, 1, int.MaxValue, 0, 500),
                new Curve(DifficultyLevel.Normal, 1, int.MaxValue, 0, 625),
                new Curve(DifficultyLevel.Hard, 1, int.MaxValue, 0, 750),
                new Curve(DifficultyLevel.Insane, 1, int.MaxValue, 0, 875)
                } },
            { Campaign.DemoCampaign, 1000000 },
        };

        // Same shape as the one-time rewards; TraderCampaign1 passes 0 as the fourth Curve
        // argument while PlayerCampaign3 passes 250 at every difficulty, and the demo entry is
        // again a plain converted int.
        GoldRewardForMissionEveryWin = new Dictionary<Campaign, lfloat>()
        {
            { Campaign.TraderCampaign1, new lfloat(0, 0, 0) {
                new Curve(DifficultyLevel.Easy, 1, int.MaxValue, 0, 300),
                new Curve(DifficultyLevel.Normal, 1, int.MaxValue, 0, 400),
                new Curve(DifficultyLevel.Hard, 1, int.MaxValue, 0, 500),
                new Curve(DifficultyLevel.Insane, 1, int.MaxValue, 0, 600)
                } },
            { Campaign.TraderCampaign2, new lfloat(0, 0, 0) {
                new Curve(DifficultyLevel.Easy, 1, int.MaxValue, 300, 300),
                new Curve(DifficultyLevel.Normal, 1, int.MaxValue, 400, 400),
                new Curve(DifficultyLevel.Hard, 1, int.MaxValue, 500, 500),
                new Curve(DifficultyLevel.Insane, 1, int.MaxValue, 600, 600)
                } },
            { Campaign.PlayerCampaign3, new lfloat(0, 0, 0) {
                new Curve(DifficultyLevel.Easy, 1, int.MaxValue, 250, 500),
                new Curve(DifficultyLevel.Normal, 1, int.MaxValue, 250, 625),
                new Curve(DifficultyLevel.Hard, 1, int.MaxValue, 250, 750),
                new Curve(DifficultyLevel.Insane, 1, int.MaxValue, 250, 875)
                } },
            { Campaign.DemoCampaign, 10000 },
        };

        // The three non-demo campaigns carry identical curve values, but each is written with its
        // own new lfloat, so editing one campaign's instance at runtime does not change the
        // others.
        GoldDropLimitPerMission = new Dictionary<Campaign, lfloat>()
        {
            { Campaign.TraderCampaign1, new lfloat(0, 0, 0) {
                new Curve(DifficultyLevel.Easy, 1, int.MaxValue, 300, 500),
                new Curve(DifficultyLevel.Normal, 1, int.MaxValue, 300, 625),
                new Curve(DifficultyLevel.Hard, 1, int.MaxValue, 300, 750),
                new Curve(DifficultyLevel.Insane, 1, int.MaxValue, 300, 875)
                } },
            { Campaign.TraderCampaign2, new lfloat(0, 0, 0) {
                new Curve(DifficultyLevel.Easy, 1, int.MaxValue, 300, 500),
                new Curve(DifficultyLevel.Normal, 1, int.MaxValue, 300, 625),
                new Curve(DifficultyLevel.Hard, 1, int.MaxValue, 300, 750),
                new Curve(DifficultyLevel.Insane, 1, int.MaxValue, 300, 875)
                } },
            { Campaign.PlayerCampaign3, new lfloat(0, 0, 0) {
                new Curve(DifficultyLevel.Easy, 1, int.MaxValue, 300, 500),
                new Curve(DifficultyLevel.Normal, 1, int.MaxValue, 300, 625),
                new Curve(DifficultyLevel.Hard, 1, int.MaxValue, 300, 750),
                new Curve(DifficultyLevel.Insane, 1, int.MaxValue, 300, 875)
                } },
            { Campaign.DemoCampaign, 1000 },
        };
        #endregion

        // Drop rules per monster kind; units with nothing to drop still get an entry with default
        // levels, so the key exists for them. In DropPercent the third constructor argument is
        // passed as null, so that parameter accepts null, while DropChance and DropAbsolute always
        // pass three numbers, mixing float literals such as 0.2f with whole numbers.
        MonsterDrop = new Dictionary<MonsterKind, DropConfig>()
        {
            #region Our units
            {
                MonsterKind.SteamHero, new DropConfig()
            },
            {
                MonsterKind.RevoGirl, new DropConfig()
                {
                    DropChance = new GameResourcesLevel(0.2f, 0.2f, 0.1f),
                    DropAbsolute = new GameResourcesLevel(0, 0, 100)
                }
            },
            {
                MonsterKind.Hammer, new DropConfig()
                {
                    DropChance = new GameResourcesLevel(0.2f, 0.2f, 0.1f),
                    DropPercent = new GameResourcesLevel(1, 1, null),
                    DropAbsolute = new GameResourcesLevel(0, 0, 100)
                }
            },
            {
                MonsterKind.SawMachine, new DropConfig()
                {
                    DropChance = new GameResourcesLevel(0.2f, 0.2f, 0.2f),
                    DropPercent = new GameResourcesLevel(1, 1, null),
                    DropAbsolute = new GameResourcesLevel(0, 0, 500)
                }
            },
            {
                MonsterKind.SteamoCopter, new DropConfig()
                {
                    DropChance = new GameResourcesLevel(0.2f, 0.2f, 0.2f),
                    DropPercent = new GameResourcesLevel(1, 1, null),
                    DropAbsolute = new GameResourcesLevel(0, 0, 500)
                }
            },
            {
                MonsterKind.Cannon, new DropConfig()
                {
                    DropChance = new GameResourcesLevel(0.2f, 0.2f, 0.2f),
                    DropPercent = new GameResourcesLevel(1, 1, null),
                    DropAbsolute = new GameResourcesLevel(0, 0, 1000)
                }
            },
            {
                MonsterKind.SteamTank, new DropConfig()
                {
                    DropChance = new GameResourcesLevel(0.2f, 0.2f, 0.2f),
                    DropPercent = new GameResourcesLevel(1, 1, null),
                    DropAbsolute = new GameResourcesLevel(0, 0, 5000)
                }
            },
            {
                MonsterKind.Airship, new DropConfig()
                {
                    DropChance = new GameResourcesLevel(1, 1, 1),
                    DropPercent = new GameResourcesLevel(1, 1, null),
                    DropAbsolute = new GameResourcesLevel(0, 0, 800)
                }
            },
            #endregion

            #region Trader
            {
                MonsterKind.Elf, new DropConfig()
                {
                    DropChance = new GameResourcesLevel(1, 1, 0.2f),
                    DropAbsolute = new GameResourcesLevel(0, 0, 500)
                }
            },
            {
                MonsterKind.Scorpion, new DropConfig()
                {
                    DropChance = new GameResourcesLevel(0.2f, 0.2f, 0.1f),
                    DropPercent = new GameResourcesLevel(1, 1, null),
                    DropAbsolute = new GameResourcesLevel(0, 0, 100)
                }
            },
            {
                MonsterKind.ElfArcher, new DropConfig()
                {
                    DropChance = new GameResourcesLevel(0.2f, 0.2f, 0.1f),
                    DropPercent = new GameResourcesLevel(1, 1, null),
                    DropAbsolute = new GameResourcesLevel(0, 0, 100)
                }
            },
            {
                MonsterKind.Mastadont, new DropConfig()
                {
                    DropChance = new GameResourcesLevel(0.2f, 0.2f, 0.1f),
                    DropPercent = new GameResourcesLevel(1, 1, null),
                    DropAbsolute = new GameResourcesLevel(0, 0, 500)
                }
            },
            {
                MonsterKind.MastadontSmall, new DropConfig()
                {
                    DropChance = new GameResourcesLevel(0.2f, 0.2f, 0.1f),
                    DropPercent = new GameResourcesLevel(1, 1, null),
                    DropAbsolute = new GameResourcesLevel(0, 0, 100)
                }
            },
            {
                MonsterKind.ScorpionBoss, new DropConfig()
                {
                    DropChance = new GameResourcesLevel(0.2f, 0.2f, 0.5f),
                    DropPercent = new GameResourcesLevel(1, 1, null),
                    DropAbsolute = new GameResourcesLevel(0, 0, 1000)
                }
            },
            {
                MonsterKind.MastadontBoss, new DropConfig()
                {
                    DropChance = new GameResourcesLevel(0, 0, 1),
                    DropAbsolute = new GameResourcesLevel(0, 0, 2000)
                }
            },
            {
                MonsterKind.Eagle, new DropConfig()
                {
                    DropChance = new GameResourcesLevel(0.2f, 0.2f, 0.1f),
                    DropPercent = new GameResourcesLevel(1, 1, null),
                    DropAbsolute = new GameResourcesLevel(0, 0, 500)
                }
            },
            {
                MonsterKind.Ent, new DropConfig()
                {
                    DropChance = new GameResourcesLevel(0.2f, 0.2f, 0.1f),
                    DropPercent = new GameResourcesLevel(1, 1, null),
                    DropAbsolute = new GameResourcesLevel(0, 0, 1000)
                }
            },
            {
                MonsterKind.Druid, new DropConfig()
                {
                    DropChance = new GameResourcesLevel(0.2f, 0.2f, 0.1f),
                    DropPercent = new GameResourcesLevel(1, 1, null),
                    DropAbsolute = new GameResourcesLevel(0, 0, 1000)
                }
            },
            {
                MonsterKind.Dragon, new DropConfig()
                {
                    DropChance = new GameResourcesLevel(0.2f, 0.2f, 0.1f),
                    DropPercent = new GameResourcesLevel(1, 1, null),
                    DropAbsolute = new GameResourcesLevel(0, 0, 5000)
                }
            },
            #endregion

            #region Alien
            {
                MonsterKind.AlienHero, new DropConfig()
                },
            {
                MonsterKind.AlienHeroEnemy, new DropConfig()
                },
            {
                MonsterKind.WalkingMine, new DropConfig()
                },
            {
                MonsterKind.AlienWithGun, new DropConfig()
                },
            {
                MonsterKind.Interceptor, new DropConfig()
                },
            {
                MonsterKind.DeathBall, new DropConfig()
                },
            {
                MonsterKind.Disenergizer, new DropConfig()
                },
            {
                MonsterKind.MindController, new DropConfig()
                },
            {
                MonsterKind.Ufo, new DropConfig()
                },
            {
                MonsterKind.LightningBall, new DropConfig()
                },
            {
                MonsterKind.Tornado, new DropConfig()
                },
            #endregion

            #region Nature
            {
                MonsterKind.RootTrap, new DropConfig()
                },
            {
                MonsterKind.WallPlant, new DropConfig()
                },
            #endregion

            #region Trader small, except Mastadont
            {
                MonsterKind.GiantAnt, new DropConfig()
                },
            {
                MonsterKind.GiantAntSmall, new DropConfig()
                },
            {
                MonsterKind.ScorpionSmall, new DropConfig()
                },
            {
                MonsterKind.ElfArcherBoss, new DropConfig()
                },
            {
                MonsterKind.EagleSmall, new DropConfig()
                },
            {
                MonsterKind.EagleBoss, new DropConfig()
                },
            {
                MonsterKind.EntSmall, new DropConfig()
                },
            {
                MonsterKind.EntBoss, new DropConfig()
                },
            #endregion

            #region Player small
            {
                MonsterKind.CannonSmall, new DropConfig()
                },
            {
                MonsterKind.CannonBoss, new DropConfig()
                },
            {
                MonsterKind.EnergyWall, new DropConfig()
                },
            {
                MonsterKind.SawMachineSmall, new DropConfig()
                },
            {
                MonsterKind.SawMachineBoss, new DropConfig()
                },
            {
                MonsterKind.SawMachineCrystal, new DropConfig()
                },
            {
                MonsterKind.SteamTankSmall, new DropConfig()
                },
            {
                MonsterKind.SteamTankBoss, new DropConfig()
                },
            {
                MonsterKind.RevoGirlSmall, new DropConfig()
                },
            {
                MonsterKind.SteamHeroEnemy, new DropConfig()
                },
            {
                MonsterKind.SteamoCopterBoss, new DropConfig()
                },
            {
                MonsterKind.HammerBoss, new DropConfig()
                },
            #endregion

            #region Skirmish
            {
                MonsterKind.Atara, new DropConfig()
                },
            #endregion
        };

        // Drop rules per building kind: Lumbermill and BloomingWood set only the first component
        // of chance and absolute amount, CrystalMine and CrystalTemple only the second, and the
        // third is null in every configured entry; the remaining buildings keep default levels.
        BuildingDrop = new Dictionary<BuildingKind, DropConfig>()
        {
            #region Personal
            {
                BuildingKind.HumanMain, new DropConfig()
                },
            {
                BuildingKind.Lumbermill, new DropConfig()
                {
                    DropChance = new GameResourcesLevel(1, 0, null),
                    DropAbsolute = new GameResourcesLevel(100, 0, null)
                }
            },
            {
                BuildingKind.CrystalMine, new DropConfig()
                {
                    DropChance = new GameResourcesLevel(0, 1, null),
                    DropAbsolute = new GameResourcesLevel(0, 100, null)
                }
            },
            {
                BuildingKind.Boiler, new DropConfig()
                },
            {
                BuildingKind.Bastion, new DropConfig()
                },
            {
                BuildingKind.NatureMain, new DropConfig()
                },
            {
                BuildingKind.BloomingWood, new DropConfig()
                {
                    DropChance = new GameResourcesLevel(1, 0, null),
                    DropAbsolute = new GameResourcesLevel(100, 0, null)
                }
            },
            {
                BuildingKind.CrystalTemple, new DropConfig()
                {
                    DropChance = new GameResourcesLevel(0, 1, null),
                    DropAbsolute = new GameResourcesLevel(0, 100, null)
                }
            },
            {
                BuildingKind.PredatorFlower, new DropConfig()
                },
            {
                BuildingKind.ElfCamp, new DropConfig()
                },
            {
                BuildingKind.InvadersMain, new DropConfig()
                },
            {
                BuildingKind.WoodPowerStation, new DropConfig()
                },
            {
                BuildingKind.PrismaticEnergiser, new DropConfig()
                },
            {
                BuildingKind.PrismaticTower, new DropConfig()
                },
            {
                BuildingKind.WarpGate, new DropConfig()
                },
            {
                BuildingKind.Cage, new DropConfig()
                },
            #endregion
        };
    }

    #region Upgradable stuff
    /// <summary>
    /// Returns the integer that the monster's lfloat gives for GetIntValue(1); a monster with no
    /// MonsterUpgradeCost entry logs an error and gets int.MaxValue, e.g. Airship, which has a drop
    /// config but no upgrade price.
    /// </summary>
    public static int MonsterUnlockCost(MonsterKind monster)
    {
        // Declared before the call because it is filled by the out parameter of TryGetValue.
        lfloat upgradeCost;
        // TryGetValue is used so that a missing key leads to the logged fallback instead of a
        // KeyNotFoundException from the indexer.
        if (MonsterUpgradeCost.TryGetValue(monster, out upgradeCost))
            return upgradeCost.GetIntValue(1);
        else
        {
            // The concatenation writes the enum member name, which identifies the missing table
            // entry in the log.
            Debug.LogError("No GoldSetup.MonsterUpgradeCost for " + monster);
            // int.MaxValue is the largest int, so an unknown monster never gets a lower price than
            // a listed one, and the caller still gets a number instead of an exception.
            return int.MaxValue;
        }
    }

    /// <summary>
    /// Same lookup and fallback as MonsterUnlockCost, but over SpellUpgradeCost, again evaluated
    /// with GetIntValue(1).
    /// </summary>
    public static int SpellUnlockCost(SpellKind spell)
    {
        // Filled by TryGetValue below; it keeps its default value only on the fallback path, where
        // it is not read.
        lfloat upgradeCost;

        // A present key is evaluated even when its stored value came from a plain int, as with
        // Healing.
        if (SpellUpgradeCost.TryGetValue(spell, out upgradeCost))
            return upgradeCost.GetIntValue(1);
        else
        {
            // The message text names SpellUnlockCost[spell] rather than the dictionary, so a log
            // search for SpellUpgradeCost will not find it.
            Debug.LogError("No SpellUnlockCost[spell] for " + spell);
            // Same sentinel as for monsters: the largest int, returned after the error is logged.
            return int.MaxValue;
        }
    }
    #endregion

    #region Upgradable stuff
    /// <summary>
    /// Сколько кушает аптечка! Или сколько нужно майнить аптечек за каждую,
    /// чтобы получить что-то с этого +0
    /// </summary>
    public static int MedPackUseCost = 1;
    #endregion

    /// <summary>
    /// Research cost per building kind, assigned in the static constructor; being public and
    /// non-readonly, the whole dictionary can be replaced by other code.
    /// </summary>
    public static Dictionary<BuildingKind, lfloat> BuildingResearchUnlockCost;
    /// <summary>
    /// Read by MonsterUnlockCost; replacing this dictionary or removing a key changes what that
    /// method returns, with removed keys reaching its int.MaxValue fallback.
    /// </summary>
    public static Dictionary<MonsterKind, lfloat> MonsterUpgradeCost;
    /// <summary>
    /// Read by SpellUnlockCost, with the same effect on missing keys.
    /// </summary>
    public static Dictionary<SpellKind, lfloat> SpellUpgradeCost;

    /// <summary>
    /// One-time mission gold per campaign, with curves split by difficulty.
    /// </summary>
    public static Dictionary<Campaign, lfloat> GoldRewardForMissionOnce;
    /// <summary>
    /// Gold granted on each mission win per campaign, shaped like the one-time table.
    /// </summary>
    public static Dictionary<Campaign, lfloat> GoldRewardForMissionEveryWin;
    /// <summary>
    /// Per-mission drop limit per campaign, with one curve per difficulty except for the demo
    /// entry.
    /// </summary>
    public static Dictionary<Campaign, lfloat> GoldDropLimitPerMission;

    /// <summary>
    /// Drop rules keyed by monster kind; entries built without an initializer hold three default
    /// GameResourcesLevel instances rather than null.
    /// </summary>
    public static Dictionary<MonsterKind, DropConfig> MonsterDrop;
    /// <summary>
    /// Drop rules keyed by building kind, covering the same building kinds as
    /// BuildingResearchUnlockCost.
    /// </summary>
    public static Dictionary<BuildingKind, DropConfig> BuildingDrop;
}
