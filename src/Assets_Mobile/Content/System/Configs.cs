using System;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;

/// /////////////////////////
/// 
/// 
/// 
/// Конфиг награды
/// 
/// /////////////////////////
public class ClanWarRewardConfig
{
    public DateTime BeginStageDate;
    public DateTime EndStageDate;
    public lfloat RewardGold;
}

public class StatValue
{
    public int WarCount;
    public lfloat WarScore;
}

public class ClanShopItemConfig
{
    public ClanShopItemKind Kind = ClanShopItemKind.None;
    public Race Race = Race.Neutral;
    public lfloat BuyPriceGold = new lfloat(0, 0, 0);
    public lfloat ClanReputationRequired = new lfloat(0, 0, 0);
    public lfloat PlayerReputationRequired = new lfloat(0, 0, 0);
    public lfloat UnlimitedCount = new lfloat(0, 0, 0);
    public lfloat UnlimitedSells = new lfloat(0, 0, 0);
}

/// /////////////////////////
/// 
/// 
/// 
/// Квесты
/// 
/// /////////////////////////
public class QuestConfig
{
    public QuestKind Kind;

    public QuestType Type;

    public QuestCondition Condition;

    public QuestTargetKind TargetKind = QuestTargetKind.None;
    public MonsterKind TargetValMonster = MonsterKind.None;
    public ArtifactKind TargetValArtifact = ArtifactKind.None;
    public SpellKind TargetValSpell = SpellKind.None;
    public BuildingKind TargetValBuilding = BuildingKind.None;
    public CastleSkinKind TargetValSkin = CastleSkinKind.None;

    public float TargetCount = 0f;
    public float TargetValueCount = 0f;
    public lfloat NeedExp = (lfloat)0f;
    public lfloat NeedReputation = (lfloat)0f;
    public lfloat NeedPopulation = (lfloat)0f;

    public float MaxTime;

    public lfloat RewardGold;
    public lfloat RewardExp;
    public lfloat RewardStar;
    public lfloat RewardArtifactUpgrade;
    public ArtifactKind RewardArtifact;
    public lfloat RewardArtifactCount;
}

public class QuestConfigCompare : IComparer<QuestConfig>
{
    public int Compare(QuestConfig x, QuestConfig y)
    {
        int e = x.Type.CompareTo(y.Type);
        if (e != 0) return e;
        return x.Kind.CompareTo(y.Kind);
    }
}

/// <summary>
/// Атрибуты скевов боевых
/// </summary>
public class SkillConfig
{
    public SkillKind Kind;
    public SpellParamKind SpellParamKind;
    public bool IsCastleSkill;
    public bool IsBaseSkill;
    public Race Race;
    public SkillType SkillType = SkillType.None;
    public SkillConditionKind ConditionKind;
    public SkillKind BaseSkillKind = SkillKind.None;
    public SpellKind SpellKind = SpellKind.None;
    public bool AllowZero = false;
    public bool LocalizeByRace = false;
    public int MaxLevel = 20;

    [Info(Description = "No info")]
    public lfloat InitialVal;

    [Info(Description = "No info")]
    public lfloat EndVal;

    [Info(Description = "No info")]
    public lfloat AttackMax;

    [Info(Description = "No info")]
    public lfloat PriceExpNextValue;

    [Info(Description = "No info")]
    public lfloat PriceWoodNextValue;

    [Info(Description = "No info")]
    public lfloat PriceSilverNextValue;

    [Info(Description = "No info")]
    public lfloat PriceVitaliumNextValue;

    [Info(Description = "No info")]
    public lfloat AttackGrowthFactorBase;

    [Info(Description = "No info")]
    public lfloat AttackGrowthFactorPower;

    [Info(Description = "No info")]
    public lfloat AttackLvl1;

    [Info(Description = "No info")]
    public lfloat AttackGrowthFactorMin;

    [Info(Description = "No info")]
    public lfloat AttackGrowthFactorMax;

    [Info(Description = "No info")]
    public lfloat CostGrowthFactorBase;

    [Info(Description = "No info")]
    public lfloat CostGrowthFactorPower;

    [Info(Description = "No info")]
    public lfloat CostGrowthFactorMin;

    [Info(Description = "No info")]
    public lfloat CostGrowthFactorMax;

    [Info(Description = "No info")]
    public lfloat HpGrowthFactorBase;

    [Info(Description = "No info")]
    public lfloat HpGrowthFactorPower;

    [Info(Description = "No info")]
    public lfloat HpGrowthFactorMin;

    [Info(Description = "No info")]
    public lfloat HpGrowthFactorMax;

    [Info(Description = "No info")]
    public lfloat HpDays;

    [Info(Description = "No info")]
    public float Cooldown;
    public bool AllowSubKind = false;
    public bool Hide = false;

    private DimensionKind _addDimension = DimensionKind.None;
    public DimensionKind AddDimension
    {
        get { return this._addDimension; }
        set
        {
            this.Dimension.Add(value);
            this._addDimension = value;
        }
    }

    public List<DimensionKind> Dimension = new List<DimensionKind>();

    [Info(Description = "No info")]
    public Dictionary<SkillKind, lfloat> AddSkills = new Dictionary<SkillKind, lfloat>();

    [Info(Description = "No info")]
    public string Icon;

    [Info(Description = "No info")]
    public SkillGroup Group;

    [Info(Description = "No info")]
    public string Info;

    [Info(Description = "No info")]
    public SoundKind Sound;

    [Info(Description = "Level need bouild this building to use this skill")]
    public BuildingKind BuildingKind = BuildingKind.None;
}

/// <summary>
/// Конфиг параметров заклинаний
/// </summary>
public class SpellParamConfig
{
    public lfloat InitialVal;
    public lfloat EndVal;
    public lfloat SpellLvl1;

    [SpellParamInfo(Description = "No info")]
    public lfloat SpellMax;
    public lfloat PriceExpNextValue;
    public lfloat PriceWoodNextValue;
    public lfloat PriceSilverNextValue;
    public lfloat PriceVitaliumNextValue;
    public lfloat SpellGrowthFactorBase;
    public lfloat SpellGrowthFactorPower;
    public lfloat SpellGrowthFactorMin;
    public lfloat SpellGrowthFactorMax;

    public List<SpellWithLfloatParam> AddSpellParams = null;
}

#if DUPLICATE_OF_Dorrilor_SpellConfig_cs
/// <summary>
/// Конфиг заклинаний
/// </summary>
public class SpellConfig
{
    /// <summary>
    /// Тип заклинания
    /// </summary>
    public SpellKind Kind;

    public SpellType SpellType = SpellType.None;

    public SpellElementsKind SpellElementsKind = SpellElementsKind.None;

    /// <summary>
    /// Список параметров заклинания
    /// </summary>
    public Dictionary<SpellParamKind, SpellParamConfig> Params = null;

    public lfloat PriceGold;

    public Dictionary<SkillKind, lfloat> AddSkills = null;

    public bool UiHideAtFullSkill;
}
#endif

public class ArtifactGiftConfig
{
    lfloat Chance = (lfloat)0f;
    public Dictionary<ArtifactKind, lfloat> ArtifactsCount = new Dictionary<ArtifactKind, lfloat>();
}

public class HeroConfig
{
    public HeroKind Kind;
    public Race Race = Race.Neutral;
    public lfloat BuyPriceGold = (lfloat)0f;
    public lfloat BuyPricePearl = (lfloat)0f;
    public lfloat DeadlyRubyCount = (lfloat)0f;
    public string Icon;
    public Dictionary<SkillKind, lfloat> AddSkills = new Dictionary<SkillKind, lfloat>();
    public Dictionary<SkillKind, lfloat> AddSkillsAtLvl = new Dictionary<SkillKind, lfloat>();
    public lfloat LvlStep = (lfloat)1f; //На сколько увеличится до апгрейда.
    public lfloat AddPrice = (lfloat)0f; //Цена увеличится на столько до апгрейда.
    public Dictionary<SkillKind, lfloat> AddSkillsAtNextLevel = new Dictionary<SkillKind, lfloat>();
}

public class СastleWallConfig
{
    public Dictionary<CastleWallKind, lfloat> AddSkillValue = null;
}

#if DUPLICATE_OF_GameData_Ref_ArtifactsConfig_cs
public class ArtifactsConfig
{
    public Dictionary<SkillKind, lfloat> AddSkills = null;
    public Dictionary<SpellKind, Dictionary<SpellParamKind, lfloat>> SpellParams = null;
    public ArtifactSlot Slot;
    public string Icon;
    public Race Race;
    public float? ExpireSeconds;

    public lfloat SellPriceGold;
    public lfloat BuyPriceGold;
    public lfloat UpgradeCostGold;
    public lfloat ShopArtifactLevel;
    public bool CanSell;
    public Action<Artifacts.Artifact> OnCollectCallback;
    public Dictionary<MonsterKind, lfloat> MonsterDrop;

    public int MaxArtifactLevel;
}
#endif

public static class ArtifactsSetup
{
    public static Dictionary<ArtifactSlot, int> SlotCount = new Dictionary<ArtifactSlot, int>()
    {
        { ArtifactSlot.Body, 1 },
        { ArtifactSlot.Head, 1 },
        { ArtifactSlot.Legs, 1 },
        { ArtifactSlot.Weapon, 1 },
        { ArtifactSlot.Hand, 1 },
        { ArtifactSlot.Other, 2 },
        { ArtifactSlot.None, 0 },
    };

    public static Dictionary<ArtifactKind, ArtifactsConfig> Artifacts = new Dictionary<ArtifactKind, ArtifactsConfig>()
    {
        {
            ArtifactKind.Crown, new ArtifactsConfig()
            {

                Icon = "Crown",
                Race = Race.Neutral,
                SellPriceGold = 1,
                UpgradeCostGold = 100,
                Slot = ArtifactSlot.Other,
                AddSkills = new Dictionary<SkillKind, lfloat>(),
                MonsterDrop = new Dictionary<MonsterKind, lfloat>(),
            }
        },
        {
            ArtifactKind.DeadlyRuby, new ArtifactsConfig()
            {

                Icon = "DeadlyRuby",
                Race = Race.Neutral,
                SellPriceGold = 1,
                UpgradeCostGold = 100,
                Slot = ArtifactSlot.Other,
                AddSkills = new Dictionary<SkillKind, lfloat>(),
                MonsterDrop = new Dictionary<MonsterKind, lfloat>(),
            }
        },
        {
            ArtifactKind.Ring, new ArtifactsConfig()
            {

                Icon = "Ring",
                Race = Race.Neutral,
                SellPriceGold = 1,
                UpgradeCostGold = 100,
                Slot = ArtifactSlot.Other,
                AddSkills = new Dictionary<SkillKind, lfloat>(),
                MonsterDrop = new Dictionary<MonsterKind, lfloat>(),
            }
        },
        {
            ArtifactKind.Ruby, new ArtifactsConfig()
            {

                Icon = "Ruby",
                Race = Race.Neutral,
                SellPriceGold = 1,
                UpgradeCostGold = 100,
                Slot = ArtifactSlot.Other,
                AddSkills = new Dictionary<SkillKind, lfloat>(),
                MonsterDrop = new Dictionary<MonsterKind, lfloat>(),
            }
        },
        {
            ArtifactKind.RubyRing, new ArtifactsConfig()
            {

                Icon = "RubyRing",
                Race = Race.Neutral,
                SellPriceGold = 1,
                UpgradeCostGold = 100,
                Slot = ArtifactSlot.Other,
                AddSkills = new Dictionary<SkillKind, lfloat>(),
                MonsterDrop = new Dictionary<MonsterKind, lfloat>(),
            }
        },
        {
            ArtifactKind.UltimateRuby, new ArtifactsConfig()
            {
                Icon = "UltimateRuby",
                Race = Race.Neutral,
                SellPriceGold = 1,
                MaxArtifactLevel = 1,
                OnCollectCallback = Session.CollectRubyCallback,
                ExpireSeconds = (float) TimeSpan.FromDays(1).TotalSeconds,
                AddSkills = new Dictionary<SkillKind, lfloat>(),
                MonsterDrop = new Dictionary<MonsterKind, lfloat>(),
            }
        },
        /*––––––––––––––*/
        /*     Human    */
        /*––––––––––––––*/
        {
            ArtifactKind.HydraulicServoAmplifier, new ArtifactsConfig()
            {
                Icon = "HydraulicServoAmplifier",
                Race = Race.Human,
                CanSell = true,
                Slot = ArtifactSlot.Legs,
                BuyPriceGold = new lfloat(4000, 4000, 0),
                ShopArtifactLevel = new lfloat() { new Curve(1, 24, 1f, 1f) },
                AddSkills = new Dictionary<SkillKind, lfloat>()
                {
                    { SkillKind.Speed, new lfloat(0.2f, 0.2f, 0) },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.Mastadont, 0.01f },
                    { MonsterKind.MastadontBoss, 0.1f },
                },
            }
        },
        {
            ArtifactKind.PlatinumReactionСatalyst, new ArtifactsConfig()
            {
                Icon = "PlatinumReactionСatalyst",
                Race = Race.Human,
                BuyPriceGold = new lfloat(2000, 2000, 0),
                CanSell = true,
                Slot = ArtifactSlot.Weapon, 
                AddSkills = new Dictionary<SkillKind, lfloat>()
                {
                    { SkillKind.ShotPerMinute, new lfloat(60, 60, 0) },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>(),
            }
        },
        {
            ArtifactKind.PlatinumReactionCatalyst, new ArtifactsConfig()
            {
                Icon = "PlatinumReactionCatalyst",
                Race = Race.Human,
                BuyPriceGold = new lfloat(2000, 2000, 0),
                CanSell = true,
                Slot = ArtifactSlot.Weapon, 
                AddSkills = new Dictionary<SkillKind, lfloat>()
                {
                    { SkillKind.ShotPerMinute, new lfloat(30, 30, 0) },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.Eagle, 0.01f },
                    { MonsterKind.EagleBoss, 0.1f },
                },
            }
        },
        {
            ArtifactKind.CeramicArmorPlates, new ArtifactsConfig()
            {
                Icon = "CeramicArmorPlates",
                Race = Race.Human,
                BuyPriceGold = new lfloat(1000, 1000, 0),
                CanSell = true,
                Slot = ArtifactSlot.Body, 
                AddSkills = new Dictionary<SkillKind, lfloat>()
                {
                    { SkillKind.Armor, new lfloat(4, 4, 0) },
                    { SkillKind.MaxHp, new lfloat(10, 10, 0) },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.ElfArcher, 0.01f },
                    { MonsterKind.ElfArcherBoss, 0.1f },
                },
            }
        },
        {
            ArtifactKind.SteamTurbineAccelerator, new ArtifactsConfig()
            {
                Icon = "SteamTurbineAccelerator",
                Race = Race.Human,
                BuyPriceGold = new lfloat(1000, 1000, 0),
                CanSell = true,
                Slot = ArtifactSlot.Hand,
                SpellParams = new Dictionary<SpellKind, Dictionary<SpellParamKind, lfloat>>()
                {
                    {
                        SpellKind.Fireball, new Dictionary<SpellParamKind, lfloat>()
                        {
                            { SpellParamKind.AttackDamage, new lfloat(2, 2, 0) },
                        }
                    },
                },     
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.Scorpion, 0.01f },
                    { MonsterKind.ScorpionBoss, 0.1f },
                },
            }
        },
        {
            ArtifactKind.InfraredScanner, new ArtifactsConfig()
            {
                Icon = "InfraredScanner",
                Race = Race.Human,
                BuyPriceGold = new lfloat(1000, 1000, 0),
                CanSell = true,
                Slot = ArtifactSlot.Head, 
                AddSkills = new Dictionary<SkillKind, lfloat>()
                {
                    { SkillKind.Vision, new lfloat(1, 1, 0) },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.Druid, 0.01f },
                },
            }
        },
        {
            ArtifactKind.JetPackMagneticNozzle, new ArtifactsConfig()
            {
                Icon = "JetPackMagneticNozzle",
                Race = Race.Human,
                BuyPriceGold = new lfloat(4000, 4000, 0),
                CanSell = true,
                Slot = ArtifactSlot.Other, 
                SpellParams = new Dictionary<SpellKind, Dictionary<SpellParamKind, lfloat>>()
                {
                    {
                        SpellKind.JumpInTheBattleTAR, new Dictionary<SpellParamKind, lfloat>()
                        {
                            { SpellParamKind.Duration, new lfloat(1, 1, 0) },
                        }
                    },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.Ent, 0.01f },
                    { MonsterKind.EntBoss, 0.1f },
                },
            }
        },
        {
            ArtifactKind.RotaryFuelPump, new ArtifactsConfig()
            {
                Icon = "RotaryFuelPump",
                Race = Race.Human,
                BuyPriceGold = new lfloat(4000, 4000, 0),
                CanSell = true,
                Slot = ArtifactSlot.Other, 
                AddSkills = new Dictionary<SkillKind, lfloat>()
                {
                },
                SpellParams = new Dictionary<SpellKind, Dictionary<SpellParamKind, lfloat>>()
                {
                    {
                        SpellKind.JumpInTheBattleTAR, new Dictionary<SpellParamKind, lfloat>()
                        {
                            { SpellParamKind.CooldownDelay, new lfloat(-1, -1, 0) },
                        }
                    },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.Ent, 0.01f },
                    { MonsterKind.EntBoss, 0.1f },
                },
            }
        },
        {
            ArtifactKind.AuxiliaryGrenadeHolder, new ArtifactsConfig()
            {
                Icon = "AuxiliaryGrenadeHolder",
                Race = Race.Human,
                BuyPriceGold = new lfloat(2000, 2000, 0),
                CanSell = true,
                Slot = ArtifactSlot.Other, 
                SpellParams = new Dictionary<SpellKind, Dictionary<SpellParamKind, lfloat>>()
                {
                    {
                        SpellKind.GrenadeBattle, new Dictionary<SpellParamKind, lfloat>()
                        {
                            { SpellParamKind.CooldownDelay, new lfloat(-1, -1, 0) },
                        }
                    },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.Druid, 0.01f },
                    { MonsterKind.ElfArcher, 0.001f },
                },
            }
        },
        {
            ArtifactKind.EnergyCapacitorUnit, new ArtifactsConfig()
            {
                Icon = "EnergyCapacitorUnit",
                Race = Race.Human,
                BuyPriceGold = new lfloat(2000, 2000, 0),
                CanSell = true,
                Slot = ArtifactSlot.Body, 
                AddSkills = new Dictionary<SkillKind, lfloat>()
                {
                    { SkillKind.MaxBullets, new lfloat(1, 1, 0) },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.Scorpion, 0.01f },
                    { MonsterKind.ScorpionBoss, 0.1f },
                },
            }
        },
        {
            ArtifactKind.LiquidAtomizer, new ArtifactsConfig()
            {
                Icon = "LiquidAtomizer",
                Race = Race.Human,
                BuyPriceGold = new lfloat(5000, 5000, 0),
                CanSell = true,
                Slot = ArtifactSlot.Other, 
                SpellParams = new Dictionary<SpellKind, Dictionary<SpellParamKind, lfloat>>()
                {
                    {
                        SpellKind.AdditionalAmmo, new Dictionary<SpellParamKind, lfloat>()
                        {
                            { SpellParamKind.CooldownDelay, new lfloat(-1, -1, 0) },
                            { SpellParamKind.Duration, new lfloat(1, 1, 0) },
                        }
                    },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.Dragon, 0.1f },
                },
            }
        },
        {
            ArtifactKind.ReactorControlUnit, new ArtifactsConfig()
            {
                Icon = "ReactorControlUnit",
                Race = Race.Human,
                BuyPriceGold = new lfloat(2000, 2000, 0),
                CanSell = true,
                Slot = ArtifactSlot.Other, 
                AddSkills = new Dictionary<SkillKind, lfloat>()
                {
                    { SkillKind.ReloadSpeed, new lfloat(-0.1f, -0.1f, 0) },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.Mastadont, 0.01f },
                    { MonsterKind.MastadontBoss, 0.1f },
                },
            }
        },
        {
            ArtifactKind.AntennaAmplifier, new ArtifactsConfig()
            {
                Icon = "AntennaAmplifier",
                Race = Race.Human,
                BuyPriceGold = new lfloat(1500, 1500, 0),
                CanSell = true,
                Slot = ArtifactSlot.Hand, 
                SpellParams = new Dictionary<SpellKind, Dictionary<SpellParamKind, lfloat>>()
                {
                    {
                        SpellKind.AntennaReception, new Dictionary<SpellParamKind, lfloat>()
                        {
                            { SpellParamKind.AttackRange, new lfloat(1, 1, 0) },
                            { SpellParamKind.CooldownDelay, new lfloat(-1, -1, 0) },
                        }
                    },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.Dragon, 0.1f },
                },
            }
        },
        {
            ArtifactKind.PiezoelectricFuse, new ArtifactsConfig()
            {
                Icon = "PiezoelectricFuse",
                Race = Race.Human,
                BuyPriceGold = new lfloat(5000, 5000, 0),
                CanSell = true,
                Slot = ArtifactSlot.Other, 
                SpellParams = new Dictionary<SpellKind, Dictionary<SpellParamKind, lfloat>>()
                {
                    {
                        SpellKind.EnergyExplosion, new Dictionary<SpellParamKind, lfloat>()
                        {
                            { SpellParamKind.AttackDamage, new lfloat(500, 500, 0) },
                        }
                    },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.Dragon, 0.1f },
                },
            }
        },

        /*––––––––––––––*/
        /*     Nature   */
        /*––––––––––––––*/
        {
            ArtifactKind.TiaraOfMorningDawn, new ArtifactsConfig()
            {
                Icon = "TiaraOfMorningDawn",
                Race = Race.Nature,
                BuyPriceGold = new lfloat(1500, 1500, 0),
                CanSell = true,
                Slot = ArtifactSlot.Head, 
                AddSkills = new Dictionary<SkillKind, lfloat>()
                {
                    { SkillKind.Vision, new lfloat(1, 1, 0) },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.Cannon, 0.01f },
                    { MonsterKind.CannonBoss, 0.1f },
                },
            }
        },
        {
            ArtifactKind.WisdomCrownOfTheAncients, new ArtifactsConfig()
            {
                Icon = "WisdomCrownOfTheAncients",
                Race = Race.Nature,
                BuyPriceGold = new lfloat(2000, 2000, 0),
                CanSell = true,
                Slot = ArtifactSlot.Head, 
                AddSkills = new Dictionary<SkillKind, lfloat>()
                {
                    { SkillKind.Wisdom, new lfloat(.05f, .05f, 0) },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.Airship, 0.1f },
                },
            }
        },
        {
            ArtifactKind.ArmorOfGraniteMight, new ArtifactsConfig()
            {
                Icon = "ArmorOfGraniteMight",
                Race = Race.Nature,
                BuyPriceGold = new lfloat(4000, 4000, 0),
                CanSell = true,
                Slot = ArtifactSlot.Body, 
                AddSkills = new Dictionary<SkillKind, lfloat>()
                {
                    { SkillKind.Armor, new lfloat(4, 4, 0) },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.SteamTank, 0.01f },
                    { MonsterKind.SteamTankBoss, 0.1f },
                },
            }
        },
        {
            ArtifactKind.RubyNecklace, new ArtifactsConfig()
            {
                Icon = "RubyNecklace",
                Race = Race.Nature,
                BuyPriceGold = new lfloat(2000, 2000, 0),
                CanSell = true,
                Slot = ArtifactSlot.Body, 
                AddSkills = new Dictionary<SkillKind, lfloat>()
                {
                    { SkillKind.Luck, new lfloat(.1f, .1f, 0) },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.SawMachine, 0.01f },
                    { MonsterKind.SawMachineBoss, 0.1f },
                },
            }
        },
        {
            ArtifactKind.RunedChapletOofStrength, new ArtifactsConfig()
            {
                Icon = "RunedChapletOofStrength",
                Race = Race.Nature,
                BuyPriceGold = new lfloat(500, 500, 0),
                CanSell = true,
                Slot = ArtifactSlot.Hand, 
                AddSkills = new Dictionary<SkillKind, lfloat>()
                {
                    { SkillKind.MaxHp, new lfloat(100, 100, 0) },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.Hammer, 0.01f },
                    { MonsterKind.HammerBoss, 0.1f },
                },
            }
        },
        {
            ArtifactKind.RunedChapletOfConcentration, new ArtifactsConfig()
            {
                Icon = "RunedChapletOfConcentration",
                Race = Race.Nature,
                BuyPriceGold = new lfloat(1000, 1000, 0),
                CanSell = true,
                Slot = ArtifactSlot.Hand, 
                AddSkills = new Dictionary<SkillKind, lfloat>()
                {
                    { SkillKind.EnergyRegenSpeed, new lfloat(1, 1, 0) },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.RevoGirl, 0.01f },
                },
            }
        },
        {
            ArtifactKind.RunedChapletOfEndurance, new ArtifactsConfig()
            {
                Icon = "RunedChapletOfEndurance",
                Race = Race.Nature,
                BuyPriceGold = new lfloat(2000, 2000, 0),
                CanSell = true,
                Slot = ArtifactSlot.Hand, 
                AddSkills = new Dictionary<SkillKind, lfloat>()
                {
                    { SkillKind.MaxEnergy, new lfloat(5, 5, 0) },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.SteamoCopter, 0.01f },
                    { MonsterKind.SteamoCopterBoss, 0.1f },
                },
            }
        },
        {
            ArtifactKind.RunedBraceletOfTheAncients, new ArtifactsConfig()
            {
                Icon = "RunedBraceletOfTheAncients",
                Race = Race.Nature,
                BuyPriceGold = new lfloat(500, 500, 0),
                CanSell = true,
                Slot = ArtifactSlot.Other, 
                SpellParams = new Dictionary<SpellKind, Dictionary<SpellParamKind, lfloat>>()
                {
                    {
                        SpellKind.TheRelentlessLaserOfLightning, new Dictionary<SpellParamKind, lfloat>()
                        {
                            { SpellParamKind.AttackDamage, new lfloat(2, 2, 0) },
                        }
                    },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.SawMachineBoss, 0.1f },
                    { MonsterKind.SteamHero, 0.05f },
                },
            }
        },
        {
            ArtifactKind.StaffOfTheWindfallWrath, new ArtifactsConfig()
            {
                Icon = "StaffOfTheWindfallWrath",
                Race = Race.Nature,
                BuyPriceGold = new lfloat(700, 700, 0),
                CanSell = true,
                Slot = ArtifactSlot.Weapon, 
                SpellParams = new Dictionary<SpellKind, Dictionary<SpellParamKind, lfloat>>()
                {
                    {
                        SpellKind.WhirlwindStorm, new Dictionary<SpellParamKind, lfloat>()
                        {
                            { SpellParamKind.AttackDamage, new lfloat(10, 10, 0) },
                        }
                    },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.RevoGirl, 0.01f },
                },
            }
        },
        {
            ArtifactKind.RingOfTheHowlingWinds, new ArtifactsConfig()
            {
                Icon = "RingOfTheHowlingWinds",
                Race = Race.Nature,
                BuyPriceGold = new lfloat(1000, 1000, 0),
                CanSell = true,
                Slot = ArtifactSlot.Other, 
                SpellParams = new Dictionary<SpellKind, Dictionary<SpellParamKind, lfloat>>()
                {
                    {
                        SpellKind.EngulfingWindsOfGravity, new Dictionary<SpellParamKind, lfloat>()
                        {
                            { SpellParamKind.Duration, new lfloat(1, 1, 0) },
                            { SpellParamKind.CooldownDelay, new lfloat(-1, -1, 0) },
                        }
                    },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.SteamoCopter, 0.01f },
                    { MonsterKind.SteamoCopterBoss, 0.1f },
                },
            }
        },
        {
            ArtifactKind.RingOfTheThunderclash, new ArtifactsConfig()
            {
                Icon = "RingOfTheThunderclash",
                Race = Race.Nature,
                BuyPriceGold = new lfloat(1500, 1500, 0),
                CanSell = true,
                Slot = ArtifactSlot.Other, 
                SpellParams = new Dictionary<SpellKind, Dictionary<SpellParamKind, lfloat>>()
                {
                    {
                        SpellKind.LightningStrike, new Dictionary<SpellParamKind, lfloat>()
                        {
                            { SpellParamKind.Special1, new lfloat(1, 1, 0) },
                        }
                    },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.SawMachine, 0.01f },
                    { MonsterKind.SawMachineBoss, 0.1f },
                },
            }
        },
        {
            ArtifactKind.StaffOfTheIcyCliffs, new ArtifactsConfig()
            {
                Icon = "StaffOfTheIcyCliffs",
                Race = Race.Nature,
                BuyPriceGold = new lfloat(1500, 1500, 0),
                CanSell = true,
                Slot = ArtifactSlot.Weapon, 
                SpellParams = new Dictionary<SpellKind, Dictionary<SpellParamKind, lfloat>>()
                {
                    {
                        SpellKind.FanOfBlades, new Dictionary<SpellParamKind, lfloat>()
                        {
                            { SpellParamKind.AttackDamage, new lfloat(5, 5, 0) },
                        }
                    },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.SteamoCopter, 0.01f },
                    { MonsterKind.SteamoCopterBoss, 0.1f },
                },
            }
        },
        {
            ArtifactKind.RingOfTheBlizzardHeights, new ArtifactsConfig()
            {
                Icon = "RingOfTheBlizzardHeights",
                Race = Race.Nature,
                BuyPriceGold = new lfloat(2500, 2500, 0),
                CanSell = true,
                Slot = ArtifactSlot.Other, 
                SpellParams = new Dictionary<SpellKind, Dictionary<SpellParamKind, lfloat>>()
                {
                    {
                        SpellKind.FanOfBlades, new Dictionary<SpellParamKind, lfloat>()
                        {
                            { SpellParamKind.Duration, new lfloat(1, 1, 0) },
                            { SpellParamKind.CooldownDelay, new lfloat(-1, -1, 0) },
                        }
                    },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.SteamTank, 0.01f },
                    { MonsterKind.SteamTankBoss, 0.1f },
                },
            }
        },
        {
            ArtifactKind.RingOfTheShatteringDepths, new ArtifactsConfig()
            {
                Icon = "RingOfTheShatteringDepths",
                Race = Race.Nature,
                BuyPriceGold = new lfloat(3000, 3000, 0),
                CanSell = true,
                Slot = ArtifactSlot.Other, 
                SpellParams = new Dictionary<SpellKind, Dictionary<SpellParamKind, lfloat>>()
                {
                    {
                        SpellKind.EarthShake, new Dictionary<SpellParamKind, lfloat>()
                        {
                            { SpellParamKind.AttackDamage, new lfloat(5, 5, 0) },
                        }
                    },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.Cannon, 0.01f },
                    { MonsterKind.CannonBoss, 0.1f },
                },
            }
        },
        {
            ArtifactKind.RingOfTheFallenWelkin, new ArtifactsConfig()
            {
                Icon = "RingOfTheFallenWelkin",
                Race = Race.Nature,
                BuyPriceGold = new lfloat(6000, 6000, 0),
                CanSell = true,
                Slot = ArtifactSlot.Other, 
                SpellParams = new Dictionary<SpellKind, Dictionary<SpellParamKind, lfloat>>()
                {
                    {
                        SpellKind.MeteorRain, new Dictionary<SpellParamKind, lfloat>()
                        {
                            { SpellParamKind.AttackDamage, new lfloat(50, 50, 0) },
                            { SpellParamKind.Duration, new lfloat(1, 1, 0) },
                        }
                    },
                },
                MonsterDrop = new Dictionary<MonsterKind, lfloat>
                {
                    { MonsterKind.Airship, 0.1f },
                },
            }
        },
    };

    public static Dictionary<MonsterKind, ArtifactsDropConfig> MonsterDrop;

    static ArtifactsSetup()
    {
        MonsterDrop = new Dictionary<MonsterKind, ArtifactsDropConfig>();
        foreach (var artifact in Artifacts)
        {
            if (artifact.Value.Race == Race.None)
                UnityEngine.Debug.LogError("No Race for artifact " + artifact.Key);
            foreach (var drop in artifact.Value.MonsterDrop)
            {
                if(!MonsterDrop.ContainsKey(drop.Key))
                    MonsterDrop.Add(drop.Key, new ArtifactsDropConfig());
                MonsterDrop[drop.Key].Add(artifact.Key, drop.Value);
            }
        }
    }
}
