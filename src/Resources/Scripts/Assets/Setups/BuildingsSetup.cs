/*
 * Keeps a fixed table of building settings for the playable and neutral races and answers lookups
 * into it. The static constructor writes one BuildingConfig per listed kind into BuildingList,
 * indexes them by kind in Buildings, and then builds BuildingKinds, a race-to-role-to-kind table,
 * by asking GetBuildingConfig for every BuildingKind value. After that the data is only read.
 * GetBuildingKind turns a race and a role into a kind, and GetBuildingConfig and GetBuildingRole
 * read a kind's config. GetBuildingLevelConfig checks a level against GetMaxLevel before passing
 * it to the config's MakeLevel. A lookup that misses is handled in one of two ways, depending on
 * the method: it logs through Debug.LogError and returns None or null, or it throws from a
 * dictionary indexer.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The class is static, so all its state lives in static readonly fields that are set once by the
/// static constructor. Every caller shares the same config instances. GetBuildingConfig hands out
/// the stored reference, so a change made to a returned config is seen by all later callers.
/// </summary>
internal static class BuildingsSetup
{

    /// <summary>
    /// Maps each kind to its config and is filled from BuildingList. The key is each config's
    /// BuildingKind, so no two list entries may share a kind. GetBuildingConfig,
    /// GetBuildingLevelConfig and GetMaxLevel all read it.
    /// </summary>
    private static readonly Dictionary<BuildingKind, BuildingConfig> Buildings;
    /// <summary>
    /// The constructor writes the configs into this list and then walks it once to fill Buildings;
    /// no method below reads it afterwards.
    /// </summary>
    private static readonly List<BuildingConfig> BuildingList;
    /// <summary>
    /// Runs once, before the first access to any member of the class. It must fill Buildings before
    /// the race loop, because that loop calls GetBuildingConfig. If anything here throws, such as a
    /// duplicate key or a kind without a config, the type fails to initialize, and every later
    /// access to BuildingsSetup throws a TypeInitializationException.
    /// </summary>
    static BuildingsSetup()
    {
        // Each entry sets a kind, a role, a race (inside UnitConfig), and per-level costs and
        // times. A kind must be unique across the list, and within one race each role may appear
        // only once, because both become dictionary keys below. Human, Nature and Aliens each have
        // exactly one entry for each of the roles Main, WoodGenerator, CrystalGenerator,
        // DefenseTower and RallyPoint, so GetBuildingKind resolves all five roles for those races.
        BuildingList = new List<BuildingConfig>
        {
            new BuildingConfig
            {           
                // The three main-building entries (HumanMain, NatureMain, InvadersMain) differ
                // only in race and in HalfWidth, which is 1.5 for NatureMain and 1.6 for the other
                // two. UpgradeTime and both UpgradeIngameCost resources each hold four Curve
                // entries, as many as MaxLevel 4. Because this entry has Race.Human and
                // BuildingRole.Main, GetBuildingKind(Race.Human, BuildingRole.Main) returns
                // HumanMain.
                BuildingKind = BuildingKind.HumanMain,
                BuildingRole = BuildingRole.Main,
                AllowInverseForRightPlayer = true,
                MaxLevel = 4,
                Reqs = new Requirements(),
                UnitConfig = new UnitConfig
                {  
                    Race = Race.Human,
                    MaxHP = new lfloat(5000,2500),
                    MaxHpKoef = 0.00000001f,
                    AutoHealDelay = 5,
                    AutoHealSpeed = new lfloat(5,2.5f),
                    HealthBarOffset = new Vector3(0, 4f, -5f),
                    HealthBarSizeScale = 2,
                    Category = UnitCategory.Ground | UnitCategory.Building | UnitCategory.MainBuilding,
                    HalfWidth = 1.6f,                                                     
                    Speed = 0,
                    VisionRange = 10,
                    Armor = 20
                },
                ConstructionTime = 2, // 24 реальные, на время отладки         
                UpgradeTime = new lfloat
                { 
                    new Curve(1, 1, 0, 0),
                    new Curve(2, 2, 10, 0),
                    new Curve(3, 3, 15, 0),
                    new Curve(4, 4, 20, 0),
                },
                 
                ResourceGenerationSpeed = new GameResourcesLevel
                {
                    { ResourceType.Wood, new lfloat(100, 0) },                                                                                      
                },

                ConstructionCost = new GameResources(1001, 1002, 0, 0),

                UpgradeIngameCost = new GameResourcesLevel
                {                    
                    { ResourceType.Wood, new lfloat
                    {
                        new Curve(1, 1, 0, 0),
                        new Curve(2, 2, 150, 0),
                        new Curve(3, 3, 200, 0),
                        new Curve(4, 4, 200, 0),
                    } },

                    { ResourceType.Crystal, new lfloat
                    {
                        new Curve(1, 1, 0, 0),
                        new Curve(2, 2, 100, 0),
                        new Curve(3, 3, 200, 0),
                        new Curve(4, 4, 300, 0),
                    } }
                }, 
            },

            new BuildingConfig
            {           
                BuildingKind = BuildingKind.Lumbermill,
                BuildingRole = BuildingRole.WoodGenerator,
                Zoffset = 2,
                MaxLevel = 10,                             
                UnitConfig = new UnitConfig
                {           
                    Race = Race.Human,
                    MaxHP = new lfloat(3000,250),
                    MaxHpKoef = 0.00000001f,
                    AutoHealSpeed = new lfloat(30,2.5f),
                    AutoHealDelay = 5,
                    HealthBarOffset = new Vector3(0, 3f, 0),
                    HealthBarSizeScale = 1.5f,
                    HalfWidth = 1.5f,
                    Category = UnitCategory.HumanBuilding,                                                      
                    Speed = 0,
                    VisionRange = 8,
                    Armor = 20
                },
                ConstructionTime = 25,
                UpgradeTime = 6,
                Reqs = new Requirements(),

                ResourceGenerationSpeed = new GameResourcesLevel
                {
                    { ResourceType.Wood, new lfloat(100, 100) },
                },

                ConstructionCost = new GameResources(100, 0, 0, 0),                 

                UpgradeIngameCost = new GameResourcesLevel
                {                    
                    { ResourceType.Wood, 80 },
                    { ResourceType.Crystal, 0 },
                }
            },

            new BuildingConfig
            {           
                BuildingKind = BuildingKind.CrystalMine,
                BuildingRole = BuildingRole.CrystalGenerator,
                Zoffset = 2,                
                MaxLevel = 3,                              
                UnitConfig = new UnitConfig
                {           
                    Race = Race.Human,
                    MaxHP = new lfloat(2500, 1250),
                    MaxHpKoef = 0.00000001f,
                    AutoHealSpeed = new lfloat(25,12.5f),
                    AutoHealDelay = 5,
                    HealthBarOffset = new Vector3(0, 3f, 0),
                    HealthBarSizeScale = 1.5f,
                    HalfWidth = 1.5f,
                    Category = UnitCategory.HumanBuilding,                                                      
                    Speed = 0,
                    VisionRange = 8,
                    Armor = 40
                },
                ConstructionTime = 25,
                UpgradeTime = 6,
                Reqs = new Requirements
                {
                    new AnyRequirements(new Requirements
                    {
                        new MonsterRequirement(MonsterKind.SteamoCopter, 1),
                        new MonsterRequirement(MonsterKind.SawMachine, 1),
                        new SpellRequirement(SpellKind.Grenade, 1),
                        new SpellRequirement(SpellKind.SmokeGrenade, 1)
                    })
                },

                ResourceGenerationSpeed = new GameResourcesLevel
                {
                    {ResourceType.Crystal, new lfloat(150,150)},
                },

                ConstructionCost = new GameResources(200, 0, 0, 0),

                UpgradeIngameCost = new GameResourcesLevel
                {                    
                    { ResourceType.Wood, 200 },
                    { ResourceType.Crystal, 0 },
                }
            },

            new BuildingConfig
            {           
                BuildingKind = BuildingKind.Boiler,
                BuildingRole = BuildingRole.DefenseTower,
                Zoffset = 2,                                
                MaxLevel = 5,                                
                UnitConfig = new UnitConfig
                {           
                    Race = Race.Human,
                    MaxHP = new lfloat(2000,1000),
                    MaxHpKoef = 0.00000001f,
                    AutoHealSpeed = new lfloat(20,5),
                    AutoHealDelay = 5,
                    HealthBarOffset = new Vector3(0, 3f, 0),
                    HealthBarSizeScale = 1.5f,
                    HalfWidth = 1.35f,
                    Category = UnitCategory.HumanBuilding,                                                      
                    Speed = 0,
                    Armor = 20,
                    VisionRange = 8, 
                },
                ConstructionTime = 25,
                UpgradeTime = 15,      
                Reqs = new Requirements(),

                ConstructionCost = new GameResources(250, 0, 0, 0),                 
                
                UpgradeIngameCost = new GameResourcesLevel
                {                    
                    { ResourceType.Wood, 250 },
                    { ResourceType.Crystal, new lfloat(0, 0)},
                },

                SpellConfig = new List<SpellConfig>
                {
                    new SpellConfig
                    {
                        // This is the Boiler's only spell: WaveOfSteam, ranged, hitting the Ground
                        // and Flying categories, with splash settings. PrismaticTower carries its
                        // own separate SpellConfig with the same values, so a balance change made
                        // here does not reach that tower.
                        SpellKind = SpellKind.WaveOfSteam,
                        SpellRange = SpellRange.Ranged,
                        IncludeCategory = new List<UnitCategory> { UnitCategory.Ground, UnitCategory.Flying},
                        ColldownGroup = SpellCooldownGroup.Steam,
                        DamageEffects = DamageEffect.Blood,
                        MaxFireAngle = 360,
                        Duration = 0.5f,
                        CastTime = 0.1f,
                        CooldownDelay = 2,
                        AttackRange = new lfloat(8, 1),
                        AttackDamage = 0f,
                        SplashAttackRadius = 8,
                        SplashAttackDamage = new lfloat(250, 250), 
                        MinSplashDamage = 100,
                        SplashMaxMonsterCount = 5,
                        GlobalCooldown = 0.5f,                        
                    }
                },              
             },

            new BuildingConfig
            {           
                BuildingKind = BuildingKind.Bastion,
                BuildingRole = BuildingRole.RallyPoint,
                Zoffset = 2,                
                AllowInverseForRightPlayer = true,
                MaxLevel = 5,                                                        
                UnitConfig = new UnitConfig
                {           
                    Race = Race.Human,
                    MaxHP = new lfloat(2000, 2000),
                    MaxHpKoef = 0.00000001f,
                    AutoHealSpeed = new lfloat(12.5f,12.5f),
                    AutoHealDelay = 5,
                    HealthBarOffset = new Vector3(0, 3f, 0),
                    HealthBarSizeScale = 1.5f,
                    HalfWidth = 1.5f,                                                             
                    Category = UnitCategory.HumanBuilding,
                    VisionRange = 8,
                    Armor = 30
                },
                ConstructionTime = 25,
                ConstructionCost = new GameResources(200, 0, 0, 0),
                Reqs = new Requirements(),

                UpgradeIngameCost = new GameResourcesLevel
                {                    
                    { ResourceType.Wood, 200 },
                    { ResourceType.Crystal, 0 },
                }
            },

            new BuildingConfig
            {
                BuildingKind = BuildingKind.NatureMain,
                BuildingRole = BuildingRole.Main,
                AllowInverseForRightPlayer = true,
                MaxLevel = 4,
                Reqs = new Requirements(),
                UnitConfig = new UnitConfig
                {
                    Race = Race.Nature,
                    MaxHP = new lfloat(5000,2500),
                    MaxHpKoef = 0.00000001f,
                    AutoHealDelay = 5,
                    AutoHealSpeed = new lfloat(5,2.5f),
                    HealthBarOffset = new Vector3(0, 4f, -5f),
                    HealthBarSizeScale = 2,
                    Category = UnitCategory.Ground | UnitCategory.Building | UnitCategory.MainBuilding,
                    HalfWidth = 1.5f,
                    Speed = 0,
                    VisionRange = 10,
                    Armor = 20
                },
                ConstructionTime = 2, // 24 реальные, на время отладки
                UpgradeTime = new lfloat
                {
                    new Curve(1, 1, 0, 0),
                    new Curve(2, 2, 10, 0),
                    new Curve(3, 3, 15, 0),
                    new Curve(4, 4, 20, 0),
                },

                ResourceGenerationSpeed = new GameResourcesLevel
                {
                    { ResourceType.Wood, new lfloat(100, 0) },
                },

                ConstructionCost = new GameResources(1001, 1002, 0, 0),

                UpgradeIngameCost = new GameResourcesLevel
                {
                    { ResourceType.Wood, new lfloat
                    {
                        new Curve(1, 1, 0, 0),
                        new Curve(2, 2, 150, 0),
                        new Curve(3, 3, 200, 0),
                        new Curve(4, 4, 200, 0),
                    } },

                    { ResourceType.Crystal, new lfloat
                    {
                        new Curve(1, 1, 0, 0),
                        new Curve(2, 2, 100, 0),
                        new Curve(3, 3, 200, 0),
                        new Curve(4, 4, 300, 0),
                    } }
                },
            },

            new BuildingConfig
            {
                BuildingKind = BuildingKind.BloomingWood,
                BuildingRole = BuildingRole.WoodGenerator,
                Zoffset = 2,
                MaxLevel = 10,
                UnitConfig = new UnitConfig
                {
                    Race = Race.Nature,
                    MaxHP = new lfloat(3000,250),
                    MaxHpKoef = 0.00000001f,
                    AutoHealSpeed = new lfloat(30,2.5f),
                    AutoHealDelay = 5,
                    HealthBarOffset = new Vector3(0, 3f, 0),
                    HealthBarSizeScale = 1.5f,
                    HalfWidth = 1.5f,
                    Category = UnitCategory.HumanBuilding,
                    Speed = 0,
                    VisionRange = 8,
                    Armor = 20
                },
                ConstructionTime = 25,
                UpgradeTime = 6,
                Reqs = new Requirements(),

                ResourceGenerationSpeed = new GameResourcesLevel
                {
                    { ResourceType.Wood, new lfloat(100, 100) },
                },

                ConstructionCost = new GameResources(100, 0, 0, 0),

                UpgradeIngameCost = new GameResourcesLevel
                {
                    { ResourceType.Wood, 80 },
                    { ResourceType.Crystal, 0 },
                }
            },

            new BuildingConfig
            {
                BuildingKind = BuildingKind.CrystalTemple,
                BuildingRole = BuildingRole.CrystalGenerator,
                Zoffset = 2,
                MaxLevel = 3,
                UnitConfig = new UnitConfig
                {
                    Race = Race.Nature,
                    MaxHP = new lfloat(2500, 1250),
                    MaxHpKoef = 0.00000001f,
                    AutoHealSpeed = new lfloat(25,12.5f),
                    AutoHealDelay = 5,
                    HealthBarOffset = new Vector3(0, 3f, 0),
                    HealthBarSizeScale = 1.5f,
                    HalfWidth = 1.5f,
                    Category = UnitCategory.HumanBuilding,
                    Speed = 0,
                    VisionRange = 8,
                    Armor = 40
                },
                ConstructionTime = 25,
                UpgradeTime = 6,
                Reqs = new Requirements
                {
                    new AnyRequirements(new Requirements
                    {
                        new MonsterRequirement(MonsterKind.Eagle, 1),
                        new MonsterRequirement(MonsterKind.Mastadont, 1),
                        new SpellRequirement(SpellKind.BallLightning, 1),
                        new SpellRequirement(SpellKind.Tornado, 1)
                    })
                },

                ResourceGenerationSpeed = new GameResourcesLevel
                {
                    {ResourceType.Crystal, new lfloat(150,150)},
                },

                ConstructionCost = new GameResources(200, 0, 0, 0),

                UpgradeIngameCost = new GameResourcesLevel
                {
                    { ResourceType.Wood, 200 },
                    { ResourceType.Crystal, 0 },
                }
            },

            new BuildingConfig
            {
                BuildingKind = BuildingKind.PredatorFlower,
                BuildingRole = BuildingRole.DefenseTower,
                Zoffset = 2,
                MaxLevel = 5,
                AllowInverseForRightPlayer = true,
                Reqs = new Requirements(),
                UnitConfig = new UnitConfig
                {
                    Race = Race.Nature,
                    MaxHP = new lfloat(2500,500),
                    MaxHpKoef = 0.00000001f,
                    AutoHealSpeed = new lfloat(10,5),
                    AutoHealDelay = 5,
                    HealthBarOffset = new Vector3(0, 3f, 0),
                    HealthBarSizeScale = 1.5f,
                    HalfWidth = 1.5f,
                    Category = UnitCategory.HumanBuilding,
                    Speed = 0,
                    VisionRange = 8,
                    Armor = 30,
                    MaxEnergy = 100,
                    InitialEnergy = 10,
                    EnergyRegenSpeed = new lfloat(10,5),
                    EnergyRegenDependOnHp = true,
                },
                ConstructionTime = 25,
                UpgradeTime = 15,
                ConstructionCost = new GameResources(250, 0, 0, 0),
                UpgradeIngameCost = new GameResourcesLevel
                {
                    { ResourceType.Wood, 200 },
                    { ResourceType.Crystal, new lfloat(0,25)},
                },
                SpellConfig = new List<SpellConfig>
                {
                    new SpellConfig
                    {
                        // This is PredatorFlower's only spell. Its CastCost of 100 Energy equals
                        // the MaxEnergy of 100 set in this building's UnitConfig, and
                        // InitialEnergy there is 10. Unlike the WaveOfSteam towers, this entry
                        // sets no damage, splash or cooldown group, so those fields keep whatever
                        // defaults SpellConfig gives them.
                        SpellKind = SpellKind.SpawnAnt,
                        CastCost = new GameResources
                        {
                            {ResourceType.Energy, 100},
                        },                        
                        CooldownDelay = 4,                        
                        AttackRange = 0,
                        SpellRange = SpellRange.Ranged,
                    }
                }
            },

            new BuildingConfig
            {
                BuildingKind = BuildingKind.ElfCamp,
                BuildingRole = BuildingRole.RallyPoint,
                Zoffset = 2,
                AllowInverseForRightPlayer = true,
                MaxLevel = 5,
                UnitConfig = new UnitConfig
                {
                    Race = Race.Nature,
                    MaxHP = new lfloat(2000, 2000),
                    MaxHpKoef = 0.00000001f,
                    AutoHealSpeed = new lfloat(20,20),
                    AutoHealDelay = 5,
                    HealthBarOffset = new Vector3(0, 3f, 0),
                    HealthBarSizeScale = 1.5f,
                    HalfWidth = 1.5f,
                    Category = UnitCategory.HumanBuilding,
                    VisionRange = 8,
                    Armor = 30
                },
                ConstructionTime = 25,
                ConstructionCost = new GameResources(200, 0, 0, 0),
                Reqs = new Requirements(),

                UpgradeIngameCost = new GameResourcesLevel
                {
                    { ResourceType.Wood, 200 },
                    { ResourceType.Crystal, 0 },
                }
            },

            new BuildingConfig
            {
                BuildingKind = BuildingKind.InvadersMain,
                BuildingRole = BuildingRole.Main,
                AllowInverseForRightPlayer = true,
                MaxLevel = 4,
                Reqs = new Requirements(),
                UnitConfig = new UnitConfig
                {
                    Race = Race.Aliens,
                    MaxHP = new lfloat(5000,2500),
                    MaxHpKoef = 0.00000001f,
                    AutoHealDelay = 5,
                    AutoHealSpeed = new lfloat(5,2.5f),
                    HealthBarOffset = new Vector3(0, 4f, -5f),
                    HealthBarSizeScale = 2,
                    Category = UnitCategory.Ground | UnitCategory.Building | UnitCategory.MainBuilding,
                    HalfWidth = 1.6f,
                    Speed = 0,
                    VisionRange = 10,
                    Armor = 20
                },
                ConstructionTime = 2, // 24 реальные, на время отладки
                UpgradeTime = new lfloat
                {
                    new Curve(1, 1, 0, 0),
                    new Curve(2, 2, 10, 0),
                    new Curve(3, 3, 15, 0),
                    new Curve(4, 4, 20, 0),
                },

                ResourceGenerationSpeed = new GameResourcesLevel
                {
                    { ResourceType.Wood, new lfloat(100, 0) },
                },

                ConstructionCost = new GameResources(1001, 1002, 0, 0),

                UpgradeIngameCost = new GameResourcesLevel
                {
                    { ResourceType.Wood, new lfloat
                    {
                        new Curve(1, 1, 0, 0),
                        new Curve(2, 2, 150, 0),
                        new Curve(3, 3, 200, 0),
                        new Curve(4, 4, 200, 0),
                    } },

                    { ResourceType.Crystal, new lfloat
                    {
                        new Curve(1, 1, 0, 0),
                        new Curve(2, 2, 100, 0),
                        new Curve(3, 3, 200, 0),
                        new Curve(4, 4, 300, 0),
                    } }
                },
            },

            new BuildingConfig
            {
                BuildingKind = BuildingKind.WoodPowerStation,
                BuildingRole = BuildingRole.WoodGenerator,
                Zoffset = 2,
                MaxLevel = 10,
                UnitConfig = new UnitConfig
                {
                    Race = Race.Aliens,
                    MaxHP = new lfloat(3000,250),
                    MaxHpKoef = 0.00000001f,
                    AutoHealSpeed = new lfloat(30,2.5f),
                    AutoHealDelay = 5,
                    HealthBarOffset = new Vector3(0, 3f, 0),
                    HealthBarSizeScale = 1.5f,
                    HalfWidth = 1.5f,
                    Category = UnitCategory.HumanBuilding,
                    Speed = 0,
                    VisionRange = 8,
                    Armor = 20
                },
                ConstructionTime = 25,
                UpgradeTime = 6,
                Reqs = new Requirements(),

                ResourceGenerationSpeed = new GameResourcesLevel
                {
                    { ResourceType.Wood, new lfloat(100, 100) },
                },

                ConstructionCost = new GameResources(100, 0, 0, 0),

                UpgradeIngameCost = new GameResourcesLevel
                {
                    { ResourceType.Wood, 80 },
                    { ResourceType.Crystal, 0 },
                }
            },

            new BuildingConfig
            {
                BuildingKind = BuildingKind.PrismaticEnergiser,
                BuildingRole = BuildingRole.CrystalGenerator,
                Zoffset = 2,
                MaxLevel = 3,
                UnitConfig = new UnitConfig
                {
                    Race = Race.Aliens,
                    MaxHP = new lfloat(2500, 1250),
                    MaxHpKoef = 0.00000001f,
                    AutoHealSpeed = new lfloat(25,12.5f),
                    AutoHealDelay = 5,
                    HealthBarOffset = new Vector3(0, 3f, 0),
                    HealthBarSizeScale = 1.5f,
                    HalfWidth = 1.5f,
                    Category = UnitCategory.HumanBuilding,
                    Speed = 0,
                    VisionRange = 8,
                    Armor = 40
                },
                ConstructionTime = 25,
                UpgradeTime = 6,
                Reqs = new Requirements
                {
                    new AnyRequirements(new Requirements
                    {
                        new SpellRequirement(SpellKind.ReverseTeleportation, 1),
                        new SpellRequirement(SpellKind.InstantReinforcements, 1),
                        new MonsterRequirement(MonsterKind.Interceptor, 1),
                        new MonsterRequirement(MonsterKind.DeathBall, 1),
                    })
                },

                ResourceGenerationSpeed = new GameResourcesLevel
                {
                    {ResourceType.Crystal, new lfloat(150,150)},
                },

                ConstructionCost = new GameResources(200, 0, 0, 0),

                UpgradeIngameCost = new GameResourcesLevel
                {
                    { ResourceType.Wood, 200 },
                    { ResourceType.Crystal, 0 },
                }
            },

            new BuildingConfig
            {
                BuildingKind = BuildingKind.PrismaticTower,
                BuildingRole = BuildingRole.DefenseTower,
                Zoffset = 2,
                MaxLevel = 3,
                UnitConfig = new UnitConfig
                {
                    Race = Race.Aliens,
                    MaxHP = new lfloat(2000,1000),
                    MaxHpKoef = 0.00000001f,
                    AutoHealSpeed = new lfloat(20,5),
                    AutoHealDelay = 5,
                    HealthBarOffset = new Vector3(0, 3f, 0),
                    HealthBarSizeScale = 1.5f,
                    HalfWidth = 1.35f,
                    Category = UnitCategory.HumanBuilding,
                    Speed = 0,
                    Armor = 20,
                    VisionRange = 8,
                },
                ConstructionTime = 25,
                UpgradeTime = 15,
                Reqs = new Requirements(),

                ConstructionCost = new GameResources(250, 0, 0, 0),

                UpgradeIngameCost = new GameResourcesLevel
                {
                    { ResourceType.Wood, 250 },
                    { ResourceType.Crystal, new lfloat(0, 0)},
                },

                SpellConfig = new List<SpellConfig>
                {
                    new SpellConfig
                    {
                        SpellKind = SpellKind.WaveOfSteam,
                        SpellRange = SpellRange.Ranged,
                        IncludeCategory = new List<UnitCategory> { UnitCategory.Ground, UnitCategory.Flying},
                        ColldownGroup = SpellCooldownGroup.Steam,
                        DamageEffects = DamageEffect.Blood,
                        MaxFireAngle = 360,
                        Duration = 0.5f,
                        CastTime = 0.1f,
                        CooldownDelay = 2,
                        AttackRange = new lfloat(8, 1),
                        AttackDamage = 0f,
                        SplashAttackRadius = 8,
                        SplashAttackDamage = new lfloat(250, 250),
                        MinSplashDamage = 100,
                        SplashMaxMonsterCount = 5,
                        GlobalCooldown = 0.5f,
                    }
                },
            },

            new BuildingConfig
            {
                BuildingKind = BuildingKind.WarpGate,
                BuildingRole = BuildingRole.RallyPoint,
                Zoffset = 2,
                AllowInverseForRightPlayer = true,
                MaxLevel = 1,
                UnitConfig = new UnitConfig
                {
                    Race = Race.Aliens,
                    MaxHP = new lfloat(2000, 2000),
                    MaxHpKoef = 0.00000001f,
                    AutoHealSpeed = new lfloat(12.5f,12.5f),
                    AutoHealDelay = 5,
                    HealthBarOffset = new Vector3(0, 3f, 0),
                    HealthBarSizeScale = 1.5f,
                    HalfWidth = 1.5f,
                    Category = UnitCategory.HumanBuilding,
                    VisionRange = 8,
                    Armor = 30
                },
                ConstructionTime = 25,
                ConstructionCost = new GameResources(200, 0, 0, 0),
                Reqs = new Requirements(),

                UpgradeIngameCost = new GameResourcesLevel
                {
                    { ResourceType.Wood, 200 },
                    { ResourceType.Crystal, 0 },
                }
            },

            new BuildingConfig
            {
                BuildingKind = BuildingKind.Cage,
                MaxLevel = 1,
                Reqs = new Requirements(),
                UnitConfig = new UnitConfig
                {
                    Race = Race.Neutral,
                    MaxHP = new lfloat(250, 0),
                    MaxHpKoef = 0.00000001f,
                    AutoHealSpeed = new lfloat(12.5f,12.5f),
                    AutoHealDelay = 5,
                    HealthBarOffset = new Vector3(0, 3f, 0),
                    HealthBarSizeScale = 1.5f,
                    HalfWidth = 2f,
                    Category = UnitCategory.HumanBuilding,
                    VisionRange = 1,
                    Armor = 30
                },
                ConstructionTime = 2,
                UpgradeTime = new lfloat(0, 0),
                ResourceGenerationSpeed = new GameResourcesLevel
                {
                    { ResourceType.Wood, new lfloat(0, 0) },
                },
                ConstructionCost = new GameResources(1001, 1002, 0, 0),
            }
        };

        // Assigned here rather than at its declaration further down. A static readonly field may
        // be set anywhere in the static constructor, and this one must exist before the race loop
        // adds to it.
        BuildingKinds = new Dictionary<Race, Dictionary<BuildingRole, BuildingKind>>();

        // Must be filled before the race loop, because GetBuildingConfig reads it. With the order
        // swapped, Buildings would still be null and the first lookup would throw a
        // NullReferenceException.
        Buildings = new Dictionary<BuildingKind, BuildingConfig>();
        // Copies the list entries into Buildings in list order. The order does not affect lookups,
        // but a duplicate kind is reported at its second occurrence.
        foreach (var buildingConfig in BuildingList)
        {
            // Dictionary.Add throws ArgumentException on a repeated key. Two entries with the same
            // BuildingKind therefore stop the static constructor instead of one silently replacing
            // the other.
            Buildings.Add(buildingConfig.BuildingKind, buildingConfig);
        }

        // Walks every declared Race value. Cast<Race>() turns the untyped array from
        // Enum.GetValues into a typed sequence for the loop.
        foreach (var race in System.Enum.GetValues(typeof(Race)).Cast<Race>())
        {
            // None gets no inner table, so GetBuildingKind(Race.None, ...) throws
            // KeyNotFoundException rather than logging. Any other race value that no entry uses
            // still gets an empty table, so GetBuildingKind logs for it and returns None.
            if (race == Race.None)
                continue;

            // Each race gets a fresh inner map, and the roles found below for this race go only
            // into it.
            BuildingKinds.Add(race, new Dictionary<BuildingRole, BuildingKind>());

            // The loop variable named buildingRole holds BuildingKind values, not roles. Each kind
            // is looked up once per race, so the startup cost is the number of races times the
            // number of kinds.
            foreach (var buildingRole in System.Enum.GetValues(typeof(BuildingKind)).Cast<BuildingKind>())
            {
                // BuildingKind.None has no config, and skipping it keeps GetBuildingConfig from
                // logging and returning null here.
                if (buildingRole == BuildingKind.None)
                    continue;

                // Every other BuildingKind value must have an entry in BuildingList. For a kind
                // without one, GetBuildingConfig logs and returns null, the member access on the
                // next line throws, and the static constructor fails.
                var buildingConfig = GetBuildingConfig(buildingRole);
                // The race is read from UnitConfig, not from the building config itself. Cage has
                // Race.Neutral, so it lands in the Neutral table.
                if (buildingConfig.UnitConfig.Race == race)
                {
                    // Adds the role-to-kind entry, and Add throws if two kinds of the same race
                    // share a role. For Race.Nature this gives Main to NatureMain, WoodGenerator
                    // to BloomingWood, CrystalGenerator to CrystalTemple, DefenseTower to
                    // PredatorFlower and RallyPoint to ElfCamp. Cage sets no BuildingRole, so it
                    // is stored under BuildingRole's default value.
                    BuildingKinds[race].Add(buildingConfig.BuildingRole, buildingRole);
                }
            }
        }        
    }

    /// <summary>
    /// Works as the reverse of GetBuildingRole within one race: it picks the single kind that fills
    /// a role for that race. For example, Race.Aliens with BuildingRole.DefenseTower gives
    /// PrismaticTower, and Race.Human with BuildingRole.RallyPoint gives Bastion.
    /// </summary>
    public static BuildingKind GetBuildingKind(Race race, BuildingRole buildingRole)
    {
        BuildingKind kind;
        // TryGetValue guards only the role. The race is read through the indexer, so a race
        // without a table throws before reaching the log below.
        if (BuildingKinds[race].TryGetValue(buildingRole, out kind))
        {
            return kind;
        }

        // A missing role for a known race is reported, not thrown. Callers get BuildingKind.None
        // and must check for it, because passing None on to GetBuildingConfig logs again and
        // returns null.
        Debug.LogError("No BuildingKinds for race: " + race + " role: " + buildingRole);

        // None doubles as the not-found result. No table entry maps to None, since the build loop
        // skips it, so a None return always means the lookup missed.
        return BuildingKind.None;
    }

    /// <summary>
    /// Reads the role straight from the kind's config; for example, CrystalTemple gives
    /// CrystalGenerator and WarpGate gives RallyPoint.
    /// </summary>
    public static BuildingRole GetBuildingRole(BuildingKind buildingKind)
    {
        var buildingConfig = GetBuildingConfig(buildingKind);
        // There is no null check. For a kind without a config, GetBuildingConfig logs and returns
        // null, and this access then throws a NullReferenceException.
        return buildingConfig.BuildingRole;
    }

    /// <summary>
    /// Returns the stored instance, not a copy, so changes to it affect every later lookup. An
    /// unknown kind, BuildingKind.None included, is logged and gives null.
    /// </summary>
    public static BuildingConfig GetBuildingConfig(BuildingKind buildingKind)
    {
        BuildingConfig buildingConfig;
        // On a hit, the config is read a second time through the indexer, which returns the same
        // object already placed in buildingConfig.
        if (Buildings.TryGetValue(buildingKind, out buildingConfig))
            return Buildings[buildingKind];

        // The message goes to the Unity console as an error, and execution continues. The failure
        // therefore surfaces at whichever caller uses the null.
        Debug.LogError("Building bot found: " + buildingKind);

        // Null is the only failure signal. GetBuildingRole and the race loop in the static
        // constructor both dereference it without checking.
        return null;
    }

    /// <summary>
    /// The race-to-role-to-kind table is derived from BuildingList in the static constructor and
    /// read only by GetBuildingKind. A race that no entry uses has an empty inner map, and
    /// Race.None has no inner map at all.
    /// </summary>
    private static readonly Dictionary<Race, Dictionary<BuildingRole, BuildingKind>> BuildingKinds;

    /// <summary>
    /// Checks the level against MaxLevel before building the per-level values. Only the upper bound
    /// is checked. With Lumbermill (MaxLevel 10), level 11 logs and returns null, while level 10
    /// reaches MakeLevel. A level of 0 or below is not rejected here and goes straight to
    /// MakeLevel.
    /// </summary>
    public static BuildingLevelConfig GetBuildingLevelConfig(BuildingKind buildingKind, int level)
    {
        // GetMaxLevel uses the Buildings indexer, so a kind without a config throws
        // KeyNotFoundException here, before any log. GetBuildingConfig, by contrast, logs and
        // returns null for the same kind.
        if (level > GetMaxLevel(buildingKind))
        {
            // Puts the kind and level into the message; for example, Cage (MaxLevel 1) at level 2
            // logs "Buildign Cage level 2 is too big".
            Debug.LogError(
                string.Format("Buildign {0} level {1} is too big", buildingKind, level));
            // A null return, not an exception, so callers must check the result before using it.
            return null;
        }

        // Reached only when the level is at most MaxLevel. The indexer here cannot miss, because
        // GetMaxLevel has just read the same key.
        return Buildings[buildingKind].MakeLevel(level);
    }

    /// <summary>
    /// Reads MaxLevel straight from the stored config. For example, it is 4 for each main building,
    /// 10 for each wood generator, 5 for Boiler, Bastion, PredatorFlower and ElfCamp, and 1 for
    /// WarpGate and Cage.
    /// </summary>
    public static int GetMaxLevel(BuildingKind buildingKind)
    {
        // Uses the indexer rather than TryGetValue, so an unknown kind throws KeyNotFoundException
        // instead of logging.
        var result = Buildings[buildingKind].MaxLevel;
        return result;
    }
}
