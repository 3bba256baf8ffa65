/*
 * Holds one side's match state: resources, unit-build, hero and custom spell containers, unlocked
 * monster and spell levels, its hero and main building, friend and enemy lists, and running
 * statistics. Resources are generated lazily: reading Resources first lets alive buildings
 * generate for the Time.time elapsed, then moves whole units from ResourceGeneratedLastFrame into
 * the stored amounts and carries the fractions. Hero and Main are cached, then cleared or searched
 * again once the cached object dies. Spawn and target nodes and the advance direction come from
 * waypoint Nodes and the main-building BuildingSpawns placed in the scene. HUD updates go only to
 * the local player's side.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerClass
{
    #region Fields

    /// <summary>
    /// Scene slot of this side; the friend and enemy lists hold these values, and IsEnemy, IsFriend
    /// and FindMainSpawns compare against it.
    /// </summary>
    internal readonly Player player;

    internal SessionPlayer sessionPlayer;

    internal PlayerControl Control;

    /// <summary>
    /// When null, every Losing* property that compares with the enemy reports false.
    /// </summary>
    internal PlayerClass Enemy;

    /// <summary>
    /// Sent with ConfigureMonsterRPC so other peers configure the hero for this side.
    /// </summary>
    internal NetworkPlayer NetworkPlayer;

    internal bool Ready;

    internal float LoadingProgress;

    /// <summary>
    /// Direction this side's units advance; it starts from the slot's side and is overridden when
    /// both main-building spawns are found at different x.
    /// </summary>
    internal GraphDirection DefaultDirection;

    internal PlayerGraph HeroGraph;

    internal PlayerGraph MobGraph;

    internal Color Color;

    internal readonly Vision Vision;

    internal readonly GameInfo gameInfo;

    internal readonly SpellContainer UnitBuildContainer;

    /// <summary>
    /// This side's own dictionary built from the session's, so the Unlock methods change this match
    /// only; a level of 0 or less means locked.
    /// </summary>
    internal readonly Dictionary<MonsterKind, pint> MonsterLevel;

    internal readonly Dictionary<SpellKind, pint> HeroSpellLevel;

    /// <summary>
    /// Per-type amounts not yet paid out; FlushGeneratedResources adds their whole part to
    /// resources and sets them back to 0.
    /// </summary>
    internal readonly ResourceSpeed ResourceGeneratedLastFrame = new ResourceSpeed();

    /// <summary>
    /// The last hero that the Hero getter found dead; it stays set after hero is cleared.
    /// </summary>
    internal Monster OldHero;

    /// <summary>
    /// Node that OnMonsterBuilt sends new monsters to; set by CalculateRallyPoint, and null leaves
    /// new monsters untouched.
    /// </summary>
    private Node rallyNode;

    /// <summary>
    /// Frame of the last MoveHero order, or -1 while no order is pending; StopHeroIfNotMoved reads
    /// it.
    /// </summary>
    private int heroMoveFrame = -1;

    /// <summary>
    /// Stored whole amounts; go through Resources so pending generation is flushed first.
    /// </summary>
    private ProtectedResources resources;

    /// <summary>
    /// Sub-unit remainders per type, carried between flushes so no generated fraction is lost.
    /// </summary>
    private readonly ResourceSpeed resourceFractions = new ResourceSpeed();

    private readonly List<Player> friends;

    private readonly List<Player> enemies;

    /// <summary>
    /// Null until FillEnemies runs on first use of Enemies; Clear resets it to null.
    /// </summary>
    private List<PlayerClass> enemyPlayers;

    private readonly SpellContainer heroSpellContainer;

    private readonly SpellContainer customSpellContainer;

    /// <summary>
    /// One container per instance that CastWithoutCaster created; idle instances are reused instead
    /// of making new ones.
    /// </summary>
    private readonly List<SpellContainer> noCasterSpellContainers = new List<SpellContainer>();

    private readonly ZOffsetIndex zOffsetIndex = new ZOffsetIndex();

    private Monster hero;

    private Building main;

    private Node defaultSpawn;

    private Node defaultTarget;

    /// <summary>
    /// NegativeInfinity marks that no sample was taken yet, so the next sample seeds the average
    /// directly.
    /// </summary>
    private float lastStatisticsTime = float.NegativeInfinity;

    private bool statisticsEnabled;

    /// <summary>
    /// Rolling window of at most StatisticsSamples GetOwnedField values, oldest first.
    /// </summary>
    private readonly List<float> ownedFieldSamples = new List<float>();

    /// <summary>
    /// Weighted value of this side's dead monsters and destroyed, not sold, buildings.
    /// </summary>
    private float deadCost;

    /// <summary>
    /// Weighted value of enemies this side killed.
    /// </summary>
    private float killCost;

    /// <summary>
    /// Sum of the damage reported through OnHit.
    /// </summary>
    private float takenDamage;

    private float averageArmyPower;

    private const float StatisticsInterval = 1f;

    private const int StatisticsSamples = 30;

    private float lastGenerationTime = float.NegativeInfinity;

    /// <summary>
    /// Re-entrancy guard so the HUD notification can't set off another notification while it runs.
    /// </summary>
    private bool notifyingListeners;

    #endregion

    public PlayerClass(SessionPlayer sessionPlayer, PlayerControl control, Player player, GameResources initialResources, Color color, List<Player> friends, List<Player> enemies, bool useCampaignProgress)
    {
        this.sessionPlayer = sessionPlayer;
        this.Control = control;
        this.player = player;
        this.Color = color;
        // Null lists become empty so IsEnemy, IsFriend and FindMainSpawns can call Contains
        // without checks.
        this.friends = friends ?? new List<Player>();
        this.enemies = enemies ?? new List<Player>();
        this.UseCampaignProgress = useCampaignProgress;
        resources = new ProtectedResources(initialResources ?? new GameResources());
        MonsterLevel = new Dictionary<MonsterKind, pint>(sessionPlayer.MonsterLevel);
        HeroSpellLevel = new Dictionary<SpellKind, pint>(sessionPlayer.HeroSpellLevel);
        // First guess from the slot; the call below replaces it only when both main spawns are
        // found.
        DefaultDirection = IsLeftSide(player) ? GraphDirection.Right : GraphDirection.Left;
        // Has to come after enemies is assigned, because FindMainSpawns checks spawn owners
        // against that list.
        DetectDefaultDirection();
        Vision = new Vision(this);
        gameInfo = new GameInfo();
        // Links the session player back to this match state; Clear removes the back link.
        sessionPlayer.gameInfo = gameInfo;
        sessionPlayer.player = this;
        UnitBuildContainer = new SpellContainer(null, null, this);
        heroSpellContainer = new SpellContainer(null, null, this);
        customSpellContainer = new SpellContainer(null, null, this);
        // Sets every type's pending amount to 0 before any generation happens.
        foreach (ResourceType type in Enum.GetValues(typeof(ResourceType)))
        {
            ResourceGeneratedLastFrame[type] = 0;
        }
    }

    #region Static

    /// <summary>
    /// Builds a slot's session player: a clone of its default progress, or of a blank
    /// InitialProgress, for the current campaign (Campaign.None when no campaign config is active),
    /// with the level's own progress for that slot merged on top.
    /// </summary>
    public static SessionPlayer AutoMerge(Player player, Dictionary<Player, InitialProgress> defaultPlayers, Dictionary<Player, InitialProgress> levelPlayers)
    {
        Campaign campaign = Session.CurrentCampaignConfig != null ? Session.CurrentCampaignConfig.Campaign : Campaign.None;
        SessionPlayer result = defaultPlayers != null && defaultPlayers.ContainsKey(player)
            ? defaultPlayers[player].Clone(campaign)
            : new InitialProgress().Clone(campaign);
        if (levelPlayers != null && levelPlayers.ContainsKey(player))
        {
            result.Merge(levelPlayers[player]);
        }
        return result;
    }

    /// <summary>
    /// Turns a cost into one number: wood + 1.5 × crystal + gold, with other types ignored; 100
    /// wood, 20 crystal and 50 gold give 180. A null cost counts as 0.
    /// </summary>
    public static float NormResource(GameResources cost)
    {
        if (cost == null)
        {
            return 0;
        }
        return cost[ResourceType.Wood] + cost[ResourceType.Crystal] * CrystalWeight + cost[ResourceType.Gold];
    }

    /// <summary>
    /// Same weighting for a rate or a pending amount.
    /// </summary>
    public static float NormResource(ResourceSpeed cost)
    {
        if (cost == null)
        {
            return 0;
        }
        return cost[ResourceType.Wood] + cost[ResourceType.Crystal] * CrystalWeight + cost[ResourceType.Gold];
    }

    private const float CrystalWeight = 1.5f;

    // a hero costs nothing to buy; he weighs about five first units, as SkirmishAI.IsSafePlaceForBuilding counts him
    private const float HeroPower = 300f;

    /// <summary>
    /// Slots on the left start out advancing right.
    /// </summary>
    private static bool IsLeftSide(Player player)
    {
        return player == Player.Human || player == Player.Network1 || player == Player.HumanAlly;
    }

    #endregion

    #region Properties

    public bool UseCampaignProgress { get; private set; }

    public string Name
    {
        get { return sessionPlayer.Name; }
    }

    public Race Race
    {
        get { return sessionPlayer.Race; }
    }

    private MonsterKind HeroMonster
    {
        get { return sessionPlayer.HeroMonster; }
    }

    /// <summary>
    /// Offline every side is owned locally; in a network game only the human-controlled side is.
    /// </summary>
    public bool IsOwner
    {
        get { return !NetworkLogic.IsNetworkGame() || Control == PlayerControl.Human; }
    }

    /// <summary>
    /// The getter flushes pending generation before returning, so callers see current amounts; the
    /// setter replaces the store without flushing.
    /// </summary>
    public ProtectedResources Resources
    {
        get
        {
            FlushGeneratedResources();
            return resources;
        }
        set
        {
            resources = value;
        }
    }

    /// <summary>
    /// Both accessors go through Resources, so each read or write flushes pending generation first.
    /// </summary>
    public int this[ResourceType type]
    {
        get { return Resources[type]; }
        set { Resources[type] = value; }
    }

    /// <summary>
    /// After the hero dies the next read moves him into OldHero and returns null, and reads keep
    /// returning null until AddHero makes a new one.
    /// </summary>
    public Monster Hero
    {
        get
        {
            if (hero != null && !hero.IsAlive())
            {
                OldHero = hero;
                hero = null;
            }
            return hero;
        }
    }

    /// <summary>
    /// Drops the cached main building once it has no attackable or is dead, then scans this side's
    /// units for an alive building with role Main; null when none exists or The.Cells is null.
    /// </summary>
    public Building Main
    {
        get
        {
            if (main != null && (main.attackable == null || !main.attackable.IsAlive()))
            {
                main = null;
            }
            if (main == null && The.Cells != null)
            {
                foreach (var attackable in The.Cells.GetAllUnitsForPlayer(this))
                {
                    if (attackable.building != null && attackable.building.buildingRole == BuildingRole.Main && attackable.IsAlive())
                    {
                        main = attackable.building;
                        break;
                    }
                }
            }
            return main;
        }
    }

    /// <summary>
    /// Built once on first use from The.Players; a change to the player set is seen only after
    /// Clear or another FillEnemies call.
    /// </summary>
    public List<PlayerClass> Enemies
    {
        get
        {
            if (enemyPlayers == null)
            {
                FillEnemies();
            }
            return enemyPlayers;
        }
    }

    /// <summary>
    /// Detected together with DefaultTarget; a null result is detected again on the next read.
    /// </summary>
    public Node DefaultSpawn
    {
        get
        {
            if (defaultSpawn == null)
            {
                DetectDefaultNodes();
            }
            return defaultSpawn;
        }
    }

    public Node DefaultTarget
    {
        get
        {
            if (defaultTarget == null)
            {
                DetectDefaultNodes();
            }
            return defaultTarget;
        }
    }

    /// <summary>
    /// Highest tier in the race's monster tier table, capped by the main building kind's max level:
    /// tiers up to 4 and a main building with max level 3 give 3. With no tier table for the race
    /// the result is 0.
    /// </summary>
    public int MaxTier
    {
        get
        {
            int max = 0;
            if (TiersSetup.Monsters.ContainsKey(Race))
            {
                foreach (var tier in TiersSetup.Monsters[Race].Keys)
                {
                    max = Math.Max(max, tier);
                }
            }
            Building mainBuilding = Main;
            if (mainBuilding != null)
            {
                max = Math.Min(max, BuildingsSetup.GetMaxLevel(mainBuilding.buildingKind));
            }
            return max;
        }
    }

    /// <summary>
    /// Sum over alive monsters of their weighted buy cost, or HeroPower for the hero, times
    /// HpPercent; a monster whose weighted cost is 100 adds 100 × HpPercent.
    /// </summary>
    private float ArmyPower
    {
        get
        {
            float power = 0;
            foreach (var attackable in GetUnits())
            {
                if (attackable.monster != null && attackable.IsAlive())
                {
                    power += (attackable.monster.IsHero ? HeroPower : NormResource(attackable.monster.config.BuyCost)) * attackable.HpPercent;
                }
            }
            return power;
        }
    }

    /// <summary>
    /// Moving average refreshed at most once per StatisticsInterval; it stays 0 until
    /// CalculateStatistics turns sampling on.
    /// </summary>
    public float AverageArmyPower
    {
        get
        {
            UpdateStatistics();
            return averageArmyPower;
        }
    }

    /// <summary>
    /// Middle of the sorted samples, the upper middle one for an even count: 4 samples give
    /// sorted[2]. Sorting a copy keeps the window oldest-first for RemoveAt(0).
    /// </summary>
    public float MedianOwnedField
    {
        get
        {
            UpdateStatistics();
            if (ownedFieldSamples.Count == 0)
            {
                return 0;
            }
            var sorted = new List<float>(ownedFieldSamples);
            sorted.Sort();
            return sorted[sorted.Count / 2];
        }
    }

    public bool LosingArmyPower
    {
        get { return Enemy != null && AverageArmyPower < Enemy.AverageArmyPower; }
    }

    public bool LosingField
    {
        get { return Enemy != null && MedianOwnedField < Enemy.MedianOwnedField; }
    }

    /// <summary>
    /// True when the weighted value lost exceeds the value killed; this needs no Enemy.
    /// </summary>
    public bool LosingDeadCost
    {
        get
        {
            UpdateStatistics();
            return deadCost > killCost;
        }
    }

    /// <summary>
    /// Compares raw damage totals gathered through OnHit; sampling doesn't affect them.
    /// </summary>
    public bool LosingTakenDamage
    {
        get
        {
            UpdateStatistics();
            return Enemy != null && takenDamage > Enemy.takenDamage;
        }
    }

    #endregion

    #region Friends and enemies

    /// <summary>
    /// Enmity is symmetric here: either side listing the other makes them enemies.
    /// </summary>
    public void FillEnemies()
    {
        enemyPlayers = new List<PlayerClass>();
        foreach (var pair in The.Players.players)
        {
            if (IsEnemy(pair.Value))
            {
                enemyPlayers.Add(pair.Value);
            }
        }
    }

    /// <summary>
    /// A side is never its own enemy; the relation holds when either side lists the other.
    /// </summary>
    public bool IsEnemy(PlayerClass other)
    {
        return other != null && other != this && (enemies.Contains(other.player) || other.enemies.Contains(player));
    }

    /// <summary>
    /// Unlike IsEnemy, a side counts as its own friend.
    /// </summary>
    public bool IsFriend(PlayerClass other)
    {
        return other != null && (other == this || friends.Contains(other.player) || other.friends.Contains(player));
    }

    #endregion

    #region Resources

    public bool Fits(GameResources cost)
    {
        return Fits(cost, null, null);
    }

    /// <summary>
    /// Checks one type only; a null cost fits.
    /// </summary>
    public bool Fits(GameResources cost, ResourceType type)
    {
        return cost == null || Resources[type] >= cost[type];
    }

    public bool Fits(GameResources cost, Attackable caster)
    {
        return Fits(cost, caster, null);
    }

    /// <summary>
    /// Checks each positive entry and, when lacking is given, collects every type that falls short.
    /// Energy is checked against the caster's energy with a 0.0001 tolerance for float error
    /// (caster energy 9.99995 fits a cost of 10) and passes when there is no caster. Zero and
    /// negative entries are skipped.
    /// </summary>
    public bool Fits(GameResources cost, Attackable caster, HashSet<ResourceType> lacking)
    {
        if (cost == null)
        {
            return true;
        }
        bool fits = true;
        foreach (var pair in cost)
        {
            if (pair.Value <= 0)
            {
                continue;
            }
            bool enough;
            if (pair.Key == ResourceType.Energy)
            {
                enough = caster == null || caster.Energy + 0.0001f >= pair.Value;
            }
            else
            {
                enough = Resources[pair.Key] >= pair.Value;
            }
            if (!enough)
            {
                fits = false;
                if (lacking != null)
                {
                    lacking.Add(pair.Key);
                }
            }
        }
        return fits;
    }

    public bool FitsGold(int amount)
    {
        return Resources[ResourceType.Gold] >= amount;
    }

    /// <summary>
    /// All or nothing: nothing is deducted unless Fits passes with no caster, so energy entries
    /// always pass here and are never deducted. Positive gold is added to gameInfo.SpentGold, then
    /// the HUD is notified.
    /// </summary>
    public bool Consume(GameResources cost)
    {
        if (!Fits(cost))
        {
            return false;
        }
        foreach (var pair in cost)
        {
            if (pair.Key != ResourceType.Energy && pair.Value != 0)
            {
                Resources[pair.Key] -= pair.Value;
            }
        }
        if (cost[ResourceType.Gold] > 0)
        {
            gameInfo.SpentGold += cost[ResourceType.Gold];
        }
        UpdateResourceListeners();
        return true;
    }

    public void Increase(ResourceType type, int amount)
    {
        Resources[type] += amount;
        UpdateResourceListeners();
    }

    /// <summary>
    /// Energy entries are skipped because energy is counted on casters, not on the player.
    /// </summary>
    public void Increase(GameResources amount)
    {
        foreach (var pair in amount)
        {
            if (pair.Key != ResourceType.Energy)
            {
                Resources[pair.Key] += pair.Value;
            }
        }
        UpdateResourceListeners();
    }

    /// <summary>
    /// Each entry goes through Increase, so the HUD is notified once per entry; collected gold is
    /// also tallied in gameInfo.
    /// </summary>
    public void DropResourcesToPlayer(DroppedResource droppedResource, GameResources amount)
    {
        foreach (var pair in amount)
        {
            Increase(pair.Key, pair.Value);
            if (pair.Key == ResourceType.Gold)
            {
                gameInfo.CollectedGold += pair.Value;
            }
        }
    }

    /// <summary>
    /// Sums what each alive working or upgrading building reports for one second; buildings in any
    /// other state add nothing.
    /// </summary>
    public float GetResourceGenerationSpeedPerSecond(ResourceType type)
    {
        float speed = 0;
        foreach (var attackable in GetUnits())
        {
            Building building = attackable.building;
            if (building != null && attackable.IsAlive() && (building.state == Building.State.Working || building.state == Building.State.Upgrading))
            {
                foreach (var pair in building.GetResourcesGenerationAmount(1f))
                {
                    if (pair.Key == type)
                    {
                        speed += pair.Value;
                    }
                }
            }
        }
        return speed;
    }

    /// <summary>
    /// Does nothing when no SkirmishAI in the scene belongs to this side.
    /// </summary>
    public void ReserveForSkirmishSpells(GameResources reserved)
    {
        SkirmishAI ai = FindSkirmishAI();
        if (ai != null)
        {
            ai.ReserveForSpells(reserved);
        }
    }

    public void AllowSkirmishSpell(SpellKind spellKind)
    {
        SkirmishAI ai = FindSkirmishAI();
        if (ai != null)
        {
            ai.AllowSkirmishSpell(spellKind);
        }
    }

    /// <summary>
    /// Scans every SkirmishAI object in the scene on each call.
    /// </summary>
    private SkirmishAI FindSkirmishAI()
    {
        foreach (SkirmishAI ai in UnityEngine.Object.FindObjectsOfType(typeof(SkirmishAI)))
        {
            if (ai.player == this)
            {
                return ai;
            }
        }
        return null;
    }

    /// <summary>
    /// Lets each alive building generate for the Time.time elapsed since the last call.
    /// </summary>
    private void GenerateResources()
    {
        float now = Time.time;
        float deltaTime = now - lastGenerationTime;
        // Advanced before the early return, so time before the game starts, after it ends, or
        // before the first call (infinite delta) is never paid out later.
        lastGenerationTime = now;
        if (The.gameLogic == null || !The.gameLogic.GameStarted || The.gameLogic.GameEnded || float.IsInfinity(deltaTime) || deltaTime <= 0)
        {
            return;
        }
        foreach (var attackable in GetUnits())
        {
            if (attackable.building != null && attackable.IsAlive())
            {
                attackable.building.GenerateResources(deltaTime);
            }
        }
    }

    /// <summary>
    /// Runs generation, then for each type adds the pending amount to the carried fraction, banks
    /// the whole part and keeps the rest: fraction 0.7 plus 0.6 pending gives 1.3, so 1 is added
    /// and 0.3 carried.
    /// </summary>
    private void FlushGeneratedResources()
    {
        // Time.time stays the same within a frame, so repeated reads in one frame generate only
        // once.
        if (Time.time > lastGenerationTime)
        {
            GenerateResources();
        }
        bool changed = false;
        foreach (ResourceType type in Enum.GetValues(typeof(ResourceType)))
        {
            float generated = ResourceGeneratedLastFrame[type];
            if (generated <= 0)
            {
                continue;
            }
            ResourceGeneratedLastFrame[type] = 0;
            float total = resourceFractions[type] + generated;
            int whole = (int)total;
            resourceFractions[type] = total - whole;
            if (whole > 0)
            {
                // Writes the field rather than Resources, because the property getter would call
                // this method again.
                resources[type] += whole;
                gameInfo.TotalResourcesGenerated.Increase(type, whole);
                changed = true;
            }
        }
        // The HUD hears only when at least one whole unit arrived.
        if (changed)
        {
            UpdateResourceListeners();
        }
    }

    /// <summary>
    /// Notifies the HUD only for the local side, in a started game that has a GUI; the flag blocks
    /// nested calls during the notification, and finally clears it even if the HUD throws.
    /// </summary>
    private void UpdateResourceListeners()
    {
        if (notifyingListeners || The.gameLogic == null || !The.gameLogic.GameStarted || The.gameLogic.gui == null || this != The.Players.Local)
        {
            return;
        }
        notifyingListeners = true;
        try
        {
            The.gameLogic.gui.NotifyResourcesGathered();
        }
        finally
        {
            notifyingListeners = false;
        }
    }

    #endregion

    #region Buildings and tiers

    public BuildingKind GetBuildingKind(BuildingRole role)
    {
        return BuildingsSetup.GetBuildingKind(Race, role);
    }

    /// <summary>
    /// The tier is the main building's level; without an alive main building it is 0, so
    /// IsTierResearched(0) still holds.
    /// </summary>
    public int GetCurrentTier()
    {
        Building mainBuilding = Main;
        return mainBuilding == null ? 0 : mainBuilding.level;
    }

    public bool IsTierResearched(int tier)
    {
        return GetCurrentTier() >= tier;
    }

    public bool IsTierReserching()
    {
        Building mainBuilding = Main;
        return mainBuilding != null && mainBuilding.IsUpgrading();
    }

    /// <summary>
    /// Needs an alive main building below MaxTier that allows upgrading.
    /// </summary>
    public bool IsAllowedToResearchTier()
    {
        Building mainBuilding = Main;
        return mainBuilding != null && GetCurrentTier() < MaxTier && mainBuilding.IsAllowedToUpgrade();
    }

    /// <summary>
    /// Returns an empty cost when there is no main building or it is at max level.
    /// </summary>
    public GameResources GetNextTierResearchCost()
    {
        Building mainBuilding = Main;
        if (mainBuilding == null || mainBuilding.IsMaxLevel())
        {
            return new GameResources();
        }
        return mainBuilding.GetIngameUpgradeCost();
    }

    /// <summary>
    /// Researching a tier means upgrading the main building; the check above ensures Main is not
    /// null.
    /// </summary>
    public bool StartResearchTier()
    {
        if (!IsAllowedToResearchTier())
        {
            return false;
        }
        return Main.StartUpgrade();
    }

    /// <summary>
    /// Highest tier key that holds at least one unlocked monster or spell, or 0: an unlocked
    /// monster in tier 2 and an unlocked spell in tier 3 give 3.
    /// </summary>
    public int GetCurrentUnlockedTierForScene(Dictionary<int, List<MonsterKind>> monsters, Dictionary<int, List<SpellKind>> spells)
    {
        int result = 0;
        foreach (var pair in monsters)
        {
            foreach (var kind in pair.Value)
            {
                if (IsUnlocked(kind))
                {
                    result = Math.Max(result, pair.Key);
                }
            }
        }
        foreach (var pair in spells)
        {
            foreach (var kind in pair.Value)
            {
                if (IsUnlocked(kind))
                {
                    result = Math.Max(result, pair.Key);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Caches a finished main building so the Main getter doesn't need to scan.
    /// </summary>
    public void OnBuildingConstructionDone(Building building)
    {
        if (building.buildingRole == BuildingRole.Main)
        {
            main = building;
        }
    }

    public void OnBuildingUpgradeDone(Building building)
    {
        if (building.buildingRole == BuildingRole.Main && this == The.Players.Local && The.gameLogic != null && The.gameLogic.gui != null)
        {
            The.gameLogic.gui.NotifyResearchedTier();
        }
    }

    /// <summary>
    /// A sold building only clears the cache. Otherwise its construction cost adds to deadCost, and
    /// the local player's gameInfo records a loss when the building was the local side's, or a kill
    /// when it belonged to the local side's enemy.
    /// </summary>
    public void OnBuildingDie(Building building, bool sold)
    {
        if (building == main)
        {
            main = null;
        }
        if (sold)
        {
            return;
        }
        deadCost += NormResource(building.config.ConstructionCost);
        PlayerClass local = The.Players.Local;
        if (this == local)
        {
            gameInfo.BuildingLost(building);
        }
        else if (local != null && local.IsEnemy(this))
        {
            local.gameInfo.BuildingKilled(building);
        }
    }

    /// <summary>
    /// Picks the alive, finished RallyPoint building furthest along this side's direction. Its
    /// spawn slot's node becomes the rally node, otherwise the waypoint nearest to it, and null
    /// when no such building exists.
    /// </summary>
    public void CalculateRallyPoint()
    {
        float direction = DefaultDirection == GraphDirection.Right ? 1 : -1;
        Building best = null;
        foreach (var attackable in GetUnits())
        {
            Building building = attackable.building;
            if (building != null && building.RallyPoint && attackable.IsAlive() && building.state != Building.State.Construction)
            {
                // Multiplying by direction flips the test: heading Right, x = 10 beats x = 4;
                // heading Left, x = 4 beats x = 10.
                if (best == null || (building.transform.position.x - best.transform.position.x) * direction > 0)
                {
                    best = building;
                }
            }
        }
        if (best == null)
        {
            rallyNode = null;
        }
        else if (best.Spawn != null && best.Spawn.slot != null && best.Spawn.slot.Node != null)
        {
            rallyNode = best.Spawn.slot.Node;
        }
        else
        {
            var waypoints = new List<Node>();
            foreach (Node node in UnityEngine.Object.FindObjectsOfType(typeof(Node)))
            {
                if (node.NodeKind == NodeKind.Waypoint)
                {
                    waypoints.Add(node);
                }
            }
            rallyNode = GetNearest(waypoints, best.transform.position);
        }
    }

    #endregion

    #region Monsters

    /// <summary>
    /// At least 1 even for missing or locked kinds, so config lookups get level 1 or higher.
    /// </summary>
    public int GetMonsterLevel(MonsterKind monsterKind)
    {
        return MonsterLevel.ContainsKey(monsterKind) ? Math.Max(1, MonsterLevel[monsterKind].GetValue()) : 1;
    }

    /// <summary>
    /// Unlocked means a level above 0 in this match's copy.
    /// </summary>
    public bool IsUnlocked(MonsterKind monsterKind)
    {
        return MonsterLevel.ContainsKey(monsterKind) && MonsterLevel[monsterKind].GetValue() > 0;
    }

    /// <summary>
    /// True when already unlocked, or when the race's tier table places the kind in a tier above 0.
    /// </summary>
    public bool IsCanUnlock(MonsterKind monsterKind)
    {
        return IsUnlocked(monsterKind) || (TiersSetup.Monsters.ContainsKey(Race) && TiersSetup.GetMonsterTier(Race, monsterKind) > 0);
    }

    public bool IsInResearchedTier(MonsterKind monsterKind)
    {
        return TiersSetup.Monsters.ContainsKey(Race) && IsTierResearched(TiersSetup.GetMonsterTier(Race, monsterKind));
    }

    /// <summary>
    /// A build spell that exists and has finished researching.
    /// </summary>
    public bool IsMonsterResearched(MonsterKind monsterKind)
    {
        Spell spell = UnitBuildContainer.GetUnitBuidSpell(monsterKind);
        return spell != null && spell.spellState != SpellState.Researching;
    }

    public bool IsMonsterResearching(MonsterKind monsterKind)
    {
        Spell spell = UnitBuildContainer.GetUnitBuidSpell(monsterKind);
        return spell != null && spell.spellState == SpellState.Researching;
    }

    /// <summary>
    /// Unlocked, its tier researched, and no build spell yet, so one kind never gets a second
    /// spell.
    /// </summary>
    public bool IsAvailableForResearch(MonsterKind monsterKind)
    {
        return IsUnlocked(monsterKind) && IsInResearchedTier(monsterKind) && UnitBuildContainer.GetUnitBuidSpell(monsterKind) == null;
    }

    public GameResources GetMonsterBuyCost(MonsterKind monsterKind)
    {
        return MonstersSetup.GetMonsterLevelConfig(monsterKind, GetMonsterLevel(monsterKind)).BuyCost;
    }

    public GameResources GetMonsterResearchCost(MonsterKind monsterKind)
    {
        return MonstersSetup.GetMonsterLevelConfig(monsterKind, GetMonsterLevel(monsterKind)).ResearchCost;
    }

    /// <summary>
    /// Only raises levels: unlocking at 2 over an existing 3 keeps 3.
    /// </summary>
    public void UnlockMonsterForScene(MonsterKind monsterKind, int level)
    {
        if (!MonsterLevel.ContainsKey(monsterKind) || MonsterLevel[monsterKind].GetValue() < level)
        {
            MonsterLevel[monsterKind] = level;
        }
    }

    public void UnlockMonstersForScene(IEnumerable<MonsterKind> monsters)
    {
        foreach (var monsterKind in monsters)
        {
            UnlockMonsterForScene(monsterKind, 1);
        }
    }

    public void UnlockMonstersForScene(IEnumerable<KeyValuePair<MonsterKind, int>> monsters)
    {
        foreach (var pair in monsters)
        {
            UnlockMonsterForScene(pair.Key, pair.Value);
        }
    }

    /// <summary>
    /// Returns false if a build spell already exists. With consumeResources the kind must be
    /// available and the research cost is paid before the spell is added and starts its research
    /// timer; without it the spell is added ready and free.
    /// </summary>
    public bool ResearchMonster(MonsterKind monsterKind, bool consumeResources)
    {
        if (UnitBuildContainer.GetUnitBuidSpell(monsterKind) != null)
        {
            return false;
        }
        if (consumeResources && (!IsAvailableForResearch(monsterKind) || !Consume(GetMonsterResearchCost(monsterKind))))
        {
            return false;
        }
        UnitBuildSpell spell = AddMonsterBuildSpell(monsterKind, GetMonsterLevel(monsterKind), SpellKind.BuildUnit, consumeResources, null);
        return spell != null;
    }

    /// <summary>
    /// Grants each kind for free with no research time, unlocking it at level 1 first if it was
    /// locked.
    /// </summary>
    public void ResearchMonsters(IEnumerable<MonsterKind> monsters)
    {
        foreach (var monsterKind in new List<MonsterKind>(monsters))
        {
            UnlockMonsterForScene(monsterKind, 1);
            ResearchMonster(monsterKind, false);
        }
    }

    /// <summary>
    /// Creates a unit-build spell from the prefab for spellKind, with a config built from the
    /// monster's level config: cast cost is the buy cost, cast time the build time, cooldown the
    /// build cooldown. The spell joins UnitBuildContainer, which gets the local HUD as listener.
    /// monsterDelegate defaults to sending the new monster to the rally node.
    /// </summary>
    public UnitBuildSpell AddMonsterBuildSpell(MonsterKind monsterKind, int level, SpellKind spellKind, bool research, UnitBuildSpell.MonsterSpawnDelegate monsterDelegate)
    {
        SpellPrefabConfig prefab = PrefabLibrary.GetSpellPrefabConfig(spellKind);
        if (prefab == null)
        {
            return null;
        }
        MonsterLevelConfig monsterConfig = MonstersSetup.GetMonsterLevelConfig(monsterKind, level);
        SpellConfig spellConfig = new SpellConfig
        {
            SpellKind = spellKind,
            CastCost = new GameResources(monsterConfig.BuyCost),
            ResearchCost = new GameResources(monsterConfig.ResearchCost),
            ResearchTime = monsterConfig.UnitLevelConfig.ResearchTime,
            CastTime = monsterConfig.BuildTime,
            CooldownDelay = monsterConfig.BuildCooldown,
            GlobalCooldown = 0,
            CanWalkAndCast = true,
            CanCancelCast = true,
            MaxFireAngle = 360,
            Reqs = new Requirements()
        };
        UnitBuildSpell spell = (UnityEngine.Object.Instantiate(prefab.transform) as Transform).GetComponent<UnitBuildSpell>();
        spell.name = SpellNamePrefix + " " + spellKind + " " + monsterKind;
        spell.prefabConfig = prefab;
        spell.config = spellConfig.MakeLevel(level);
        spell.monsterKind = monsterKind;
        spell.monsterDelegate = monsterDelegate ?? OnMonsterBuilt;
        AttachListener(UnitBuildContainer);
        UnitBuildContainer.AddSpellRaw(spell);
        // The 0.0001 threshold treats zero or tiny research times as none, so the spell is ready
        // at once.
        if (research && spell.config.ResearchTime > 0.0001f)
        {
            spell.StartResearch(spell.config.ResearchTime);
        }
        return spell;
    }

    /// <summary>
    /// Prefixing the player keeps spell object names distinct between sides.
    /// </summary>
    private string SpellNamePrefix
    {
        get { return player.ToString(); }
    }

    private void OnMonsterBuilt(Monster monster)
    {
        if (rallyNode != null && Monster.IsAlive(monster))
        {
            monster.SetTargetNode(rallyNode);
        }
    }

    /// <summary>
    /// Goes through the build spell, so its cost, build time and cooldown apply.
    /// </summary>
    public bool BuildMonster(MonsterKind monsterKind)
    {
        Spell spell = UnitBuildContainer.GetUnitBuidSpell(monsterKind);
        if (spell == null || !The.gameLogic.IsSpawnAllowed(this))
        {
            return false;
        }
        return spell.Cast(null, true, false);
    }

    /// <summary>
    /// Spawns at once at the current level without paying or using the build spell; still refused
    /// when the game logic forbids spawning for this side. The monster is counted in gameInfo.
    /// </summary>
    public Monster BuildMonsterRaw(MonsterKind monsterKind)
    {
        if (!The.gameLogic.IsSpawnAllowed(this))
        {
            return null;
        }
        Monster monster = The.gameLogic.AddMonster(this, monsterKind, null, false, GetMonsterLevel(monsterKind));
        if (monster != null)
        {
            gameInfo.MonsterBuilt(monster);
        }
        return monster;
    }

    public void AddToNewGroup(Attackable attackable)
    {
        if (attackable.monster != null)
        {
            new MonsterGroup().Add(attackable.monster);
        }
    }

    /// <summary>
    /// Each side has its own ZOffsetIndex, so offsets are tracked separately per player.
    /// </summary>
    public float GetBestOffset(float from, float to)
    {
        return zOffsetIndex.GetBestOffset(from, to);
    }

    #endregion

    #region Hero and spells

    /// <summary>
    /// Returns the existing alive hero rather than adding a second one. Otherwise it
    /// network-instantiates the hero prefab, configures it with the session hero level or the
    /// campaign hero config, announces it to other peers in a network game, gives it spells and an
    /// AI, and refreshes the local HUD.
    /// </summary>
    public Monster AddHero(Node spawn)
    {
        if (Hero != null)
        {
            return Hero;
        }
        MonsterKind heroKind = HeroMonster;
        UnitPrefabConfig prefab = PrefabLibrary.GetMonsterPrefabConfig(heroKind, true);
        if (prefab == null)
        {
            return null;
        }
        // Level floor of 1, the same rule as GetHeroLevel.
        int level = sessionPlayer.HeroLevel.ContainsKey(heroKind) ? Math.Max(1, sessionPlayer.HeroLevel[heroKind].GetValue()) : 1;
        MonsterLevelConfig config = UseCampaignProgress ? sessionPlayer.GetHeroConfigRaw() : MonstersSetup.GetMonsterLevelConfig(heroKind, level);
        Transform instance = NetworkLogic.NetworkInstantiate(prefab.transform);
        Monster newHero = instance.GetComponent<Monster>();
        newHero.attackable = newHero.GetComponent<Attackable>();
        newHero.ConfigureComponents(this, heroKind, config, SpellNamePrefix + " " + heroKind, level, true, spawn ?? DefaultSpawn);
        if (NetworkLogic.IsNetworkGame())
        {
            newHero.attackable.IsNetworkOwner = true;
            // Sends kind, level, name and graph offset so other peers can configure their own
            // copy.
            newHero.networkView.RPC("ConfigureMonsterRPC", RPCMode.Others, NetworkPlayer, (int)heroKind, level, newHero.name, newHero.graphTraveler.offset, true);
        }
        // Every hero this side gets reuses the same container, so spells from earlier heroes
        // remain, and the lookups below skip kinds already present.
        newHero.SpellContainer = heroSpellContainer;
        heroSpellContainer.SetCaster(newHero.attackable, newHero.animator);
        // Iterates a copy because ResearchSpell calls UnlockSpellForScene, which writes to
        // HeroSpellLevel.
        foreach (var pair in new List<KeyValuePair<SpellKind, pint>>(HeroSpellLevel))
        {
            SpellConfig spellConfig = SpellsSetup.GetSpellConfig(pair.Key);
            // Only default-attack spells with a level above 0 are granted automatically.
            if (spellConfig != null && spellConfig.DefaultAttack && pair.Value.GetValue() > 0)
            {
                ResearchSpell(pair.Key, false);
            }
        }
        MonsterConfig monsterConfig = MonstersSetup.GetMonsterConfig(heroKind, false);
        if (monsterConfig != null)
        {
            var monsterSpells = new List<SpellConfig>();
            foreach (var spellConfig in monsterConfig.SpellConfig)
            {
                if (heroSpellContainer.Get(spellConfig.SpellKind) == null)
                {
                    monsterSpells.Add(spellConfig);
                }
            }
            heroSpellContainer.AddSpells(monsterSpells, heroKind, level, true, level);
        }
        // the race's special hero spells (Healing, the med pack), whose buttons the BottomPanel shows on its right
        if (TiersSetup.AdditionalSpellsRight.ContainsKey(Race))
        {
            foreach (var tier in TiersSetup.AdditionalSpellsRight[Race].Values)
            {
                ResearchSpells(tier);
            }
        }
        newHero.ai = newHero.GetComponent<AbstractAI>();
        // Computer sides get SkirmishHeroAI; other sides get a MobAI with moving switched off,
        // leaving movement to MoveHero.
        if (Control == PlayerControl.Computer)
        {
            newHero.AddAI<SkirmishHeroAI>();
        }
        else
        {
            newHero.AddAI<MobAI>();
            newHero.ai.AllowMove = false;
        }
        hero = newHero;
        // the HUD's buttons take the spells researched before the hero stood (the intros of levels 1 and 2 ask so themselves)
        if (this == The.Players.Local && The.gameLogic != null && The.gameLogic.gui != null && The.gameLogic.gui.bottomPanel != null)
        {
            The.gameLogic.gui.bottomPanel.UpdateSpellButtons();
        }
        return newHero;
    }

    // The hero walks while he is told to each frame (a move key held, a scenario's loop); left alone, he stops.
    public void MoveHero(GraphDirection direction)
    {
        if (Hero != null && Hero.CanMove())
        {
            Hero.StartMove(direction);
            // Recorded so StopHeroIfNotMoved can tell when the orders stopped coming.
            heroMoveFrame = Time.frameCount;
        }
    }

    // The spells queued from the HUD (the hero's shot, a unit to build once it can be paid) are cast as soon as they can be.
    internal void CastQueuedSpells()
    {
        // Without a living hero his queue is skipped; the unit queue is still tried.
        if (Monster.IsAlive(Hero))
            Hero.SpellContainer.TryCastQueuedSpell();
        UnitBuildContainer.TryCastQueuedSpell();
    }

    /// <summary>
    /// Stops the hero once a whole frame passes with no MoveHero call: an order at frame 100 keeps
    /// him walking in frame 101 and stops him in frame 102. Resetting to -1 makes the stop happen
    /// only once.
    /// </summary>
    internal void StopHeroIfNotMoved()
    {
        if (heroMoveFrame >= 0 && Time.frameCount > heroMoveFrame + 1)
        {
            heroMoveFrame = -1;
            if (Monster.IsAlive(Hero))
                Hero.StopMove();
        }
    }

    public bool IsUnlocked(SpellKind spellKind)
    {
        return HeroSpellLevel.ContainsKey(spellKind) && HeroSpellLevel[spellKind].GetValue() > 0;
    }

    public bool IsCanUnlock(SpellKind spellKind)
    {
        return IsUnlocked(spellKind) || (TiersSetup.Spells.ContainsKey(Race) && TiersSetup.GetSpellTier(Race, spellKind) > 0);
    }

    public bool IsSpellResearched(SpellKind spellKind)
    {
        Spell spell = heroSpellContainer.Get(spellKind);
        return spell != null && spell.spellState != SpellState.Researching;
    }

    /// <summary>
    /// Unlocked, not yet in the hero container, and its tier researched; a race with no spell tier
    /// table skips the tier check.
    /// </summary>
    public bool IsAllowedToResearchSpell(SpellKind spellKind)
    {
        return IsUnlocked(spellKind) && heroSpellContainer.Get(spellKind) == null
            && (!TiersSetup.Spells.ContainsKey(Race) || IsTierResearched(TiersSetup.GetSpellTier(Race, spellKind)));
    }

    public bool IsAvailableForResearch(SpellKind spellKind)
    {
        return IsAllowedToResearchSpell(spellKind);
    }

    /// <summary>
    /// Only raises levels, as for monsters.
    /// </summary>
    public void UnlockSpellForScene(SpellKind spellKind, int level)
    {
        if (!HeroSpellLevel.ContainsKey(spellKind) || HeroSpellLevel[spellKind].GetValue() < level)
        {
            HeroSpellLevel[spellKind] = level;
        }
    }

    public void UnlockSpellsForScene(IEnumerable<SpellKind> spells)
    {
        foreach (var spellKind in spells)
        {
            UnlockSpellForScene(spellKind, 1);
        }
    }

    public void UnlockSpellsForScene(IEnumerable<KeyValuePair<SpellKind, int>> spells)
    {
        foreach (var pair in spells)
        {
            UnlockSpellForScene(pair.Key, pair.Value);
        }
    }

    /// <summary>
    /// Adds the spell to heroSpellContainer at its HeroSpellLevel with the hero's level. Returns
    /// false when it is already there, when it has no config or prefab, or when paid research isn't
    /// allowed or can't be paid. Free research adds the spell ready; paid research starts the timer
    /// when the research time is above the epsilon.
    /// </summary>
    public bool ResearchSpell(SpellKind spellKind, bool consumeResources)
    {
        if (heroSpellContainer.Get(spellKind) != null)
        {
            return false;
        }
        SpellConfig config = SpellsSetup.GetSpellConfig(spellKind);
        if (config == null || PrefabLibrary.GetSpellPrefabConfig(spellKind, false) == null)
        {
            return false;
        }
        if (consumeResources && (!IsAllowedToResearchSpell(spellKind) || !Consume(config.ResearchCost)))
        {
            return false;
        }
        // Ensures a HeroSpellLevel entry exists for the lookup below, unlocking at level 1 if
        // needed.
        UnlockSpellForScene(spellKind, 1);
        AttachListener(heroSpellContainer);
        Spell spell = heroSpellContainer.AddSpellByKind(spellKind, HeroSpellLevel[spellKind].GetValue(), HeroMonster, GetHeroLevel());
        if (consumeResources && config.ResearchTime > 0.0001f)
        {
            spell.StartResearch(config.ResearchTime);
        }
        return true;
    }

    public void ResearchSpells(IEnumerable<SpellKind> spells)
    {
        foreach (var spellKind in new List<SpellKind>(spells))
        {
            ResearchSpell(spellKind, false);
        }
    }

    /// <summary>
    /// Grants a spell for free only if it is already unlocked, unlike ResearchSpells, which unlocks
    /// as it goes.
    /// </summary>
    public void PreResearchSpell(SpellKind spellKind)
    {
        if (heroSpellContainer.Get(spellKind) == null && IsUnlocked(spellKind))
        {
            ResearchSpell(spellKind, false);
        }
    }

    /// <summary>
    /// Raises each listed spell to at least the given level, then grants it for free.
    /// </summary>
    public void ResearchDefaultAttack(Dictionary<SpellKind, int> spells)
    {
        foreach (var pair in spells)
        {
            UnlockSpellForScene(pair.Key, pair.Value);
            ResearchSpell(pair.Key, false);
        }
    }

    /// <summary>
    /// Unlocks every monster and spell in the race's tier tables at level 1; higher existing levels
    /// stay.
    /// </summary>
    public void UnlockAll()
    {
        if (TiersSetup.Monsters.ContainsKey(Race))
        {
            foreach (var monsterKind in TiersSetup.GetMonsters(Race))
            {
                UnlockMonsterForScene(monsterKind, 1);
            }
        }
        if (TiersSetup.Spells.ContainsKey(Race))
        {
            foreach (var spellKind in TiersSetup.GetSpells(Race))
            {
                UnlockSpellForScene(spellKind, 1);
            }
        }
    }

    /// <summary>
    /// Pulls the session player's levels into this match's copies; since levels only rise, scene
    /// unlocks above the session's values survive.
    /// </summary>
    public void UpdateUnlocked()
    {
        foreach (var pair in sessionPlayer.MonsterLevel)
        {
            UnlockMonsterForScene(pair.Key, pair.Value.GetValue());
        }
        foreach (var pair in sessionPlayer.HeroSpellLevel)
        {
            UnlockSpellForScene(pair.Key, pair.Value.GetValue());
        }
    }

    /// <summary>
    /// Creates a casterless custom spell driven by the given callbacks: a null effect does nothing,
    /// and a null enqueue casts the spell at once without paying. A given icon is written to the
    /// spell's own SpellPrefabConfig when it has one, else to the prefab's config.
    /// </summary>
    public Spell AddCustomSpell(CustomSpell.Callback effect, CustomSpell.Callback enqueue, Texture2D icon)
    {
        SpellPrefabConfig prefab = PrefabLibrary.GetSpellPrefabConfig(SpellKind.CustomSpell);
        if (prefab == null)
        {
            return null;
        }
        SpellConfig spellConfig = new SpellConfig { SpellKind = SpellKind.CustomSpell, MaxFireAngle = 360, GlobalCooldown = 0, Reqs = new Requirements() };
        CustomSpell spell = (UnityEngine.Object.Instantiate(prefab.transform) as Transform).GetComponent<CustomSpell>();
        spell.name = SpellNamePrefix + " " + SpellKind.CustomSpell;
        spell.prefabConfig = spell.GetComponent<SpellPrefabConfig>() ?? prefab;
        spell.config = spellConfig.MakeLevel(1);
        spell.EffectCallback = effect ?? delegate { };
        spell.EnqueueCallback = enqueue ?? delegate { spell.Cast(null, false, false); };
        spell.AllowWithoutCaster = true;
        if (icon != null)
        {
            spell.prefabConfig.Icon = icon;
        }
        AttachListener(customSpellContainer);
        customSpellContainer.AddSpellRaw(spell);
        return spell;
    }

    public bool Cast(SpellKind spellKind, Attackable target, bool consumeResources = true)
    {
        // Hero spells are searched first, so a kind present in both containers uses the hero's.
        Spell spell = heroSpellContainer.Get(spellKind) ?? customSpellContainer.Get(spellKind);
        if (spell == null)
        {
            return false;
        }
        return spell.Cast(target, consumeResources, false);
    }

    /// <summary>
    /// Reuses an idle, non-casting instance of the same kind and level, or creates one in its own
    /// container. If the spell wants a target, the nearest unit it can target becomes the target,
    /// and the call fails when none qualifies. The cast is free, and if the spell's action isn't
    /// allowed yet it is allowed for that target.
    /// </summary>
    public bool CastWithoutCaster(SpellKind spellKind, int level, GraphPosition graphPosition)
    {
        Spell spell = null;
        foreach (var container in noCasterSpellContainers)
        {
            Spell s = container.Get(spellKind);
            if (s != null && s.config.Level == level && !s.IsCasting() && s.IsIdle())
            {
                spell = s;
                break;
            }
        }
        if (spell == null)
        {
            SpellPrefabConfig prefab = PrefabLibrary.GetSpellPrefabConfig(spellKind);
            if (prefab == null)
            {
                return false;
            }
            spell = (UnityEngine.Object.Instantiate(prefab.transform) as Transform).GetComponent<Spell>();
            spell.name = SpellNamePrefix + " " + spellKind + " " + level;
            spell.prefabConfig = prefab;
            spell.config = SpellsSetup.GetSpellLevelConfig(spellKind, HeroMonster, level, null);
            spell.AllowWithoutCaster = true;
            var container = new SpellContainer(null, null, this);
            noCasterSpellContainers.Add(container);
            container.AddSpellRaw(spell);
        }
        Vector3 position = graphPosition.GetGraphPosition();
        Attackable target = null;
        if (spell.WantsTarget)
        {
            float bestDistance = float.PositiveInfinity;
            foreach (var attackable in The.Cells.GetAllUnits())
            {
                // Squared distance is enough to find the nearest unit.
                float distance = (attackable.Position - position).sqrMagnitude;
                if (distance < bestDistance && spell.CanBeTargeted(attackable))
                {
                    bestDistance = distance;
                    target = attackable;
                }
            }
            if (target == null)
            {
                return false;
            }
        }
        spell.ProcessGraphTouchInput(graphPosition);
        if (!spell.Cast(target, false, true))
        {
            return false;
        }
        if (!spell.ActionIsAllowed)
        {
            spell.AllowAction(target);
        }
        return true;
    }

    /// <summary>
    /// Gives a container the local HUD's bottom panel as listener once; other sides' containers get
    /// none.
    /// </summary>
    private void AttachListener(SpellContainer container)
    {
        if (container.listener == null && this == The.Players.Local && The.gameLogic != null && The.gameLogic.gui != null && The.gameLogic.gui.bottomPanel != null)
        {
            container.SetListener(The.gameLogic.gui.bottomPanel);
        }
    }

    /// <summary>
    /// Level floor of 1 when the session has no entry or one below 1.
    /// </summary>
    private int GetHeroLevel()
    {
        MonsterKind heroKind = HeroMonster;
        return sessionPlayer.HeroLevel.ContainsKey(heroKind) ? Math.Max(1, sessionPlayer.HeroLevel[heroKind].GetValue()) : 1;
    }

    #endregion

    #region Events and statistics

    public void OnHit(float damage)
    {
        takenDamage += damage;
    }

    public void OnDie(GameResources buyCost)
    {
        deadCost += NormResource(buyCost);
    }

    /// <summary>
    /// Kills that give no experience add nothing to killCost.
    /// </summary>
    public void OnKill(Monster monster, bool giveExp)
    {
        if (giveExp && monster.config != null)
        {
            killCost += NormResource(monster.config.BuyCost);
        }
    }

    public void OnKill(Building building)
    {
        killCost += NormResource(building.config.ConstructionCost);
    }

    /// <summary>
    /// Turns sampling on and forces an immediate first sample; until this call AverageArmyPower and
    /// MedianOwnedField stay 0.
    /// </summary>
    public void CalculateStatistics()
    {
        statisticsEnabled = true;
        lastStatisticsTime = float.NegativeInfinity;
        UpdateStatistics();
    }

    /// <summary>
    /// Runs at most once per second of game time. The first sample sets the average directly; later
    /// ones blend 90% old with 10% new, so an average of 200 and a current power of 300 give 210.
    /// Each run also appends an owned-field sample and drops the oldest beyond 30.
    /// </summary>
    private void UpdateStatistics()
    {
        if (!statisticsEnabled || Time.time - lastStatisticsTime < StatisticsInterval)
        {
            return;
        }
        bool first = lastStatisticsTime == float.NegativeInfinity;
        lastStatisticsTime = Time.time;
        float power = ArmyPower;
        averageArmyPower = first ? power : averageArmyPower * 0.9f + power * 0.1f;
        ownedFieldSamples.Add(GetOwnedField());
        if (ownedFieldSamples.Count > StatisticsSamples)
        {
            ownedFieldSamples.RemoveAt(0);
        }
    }

    /// <summary>
    /// Share of the spawn-to-target span reached by this side's most advanced alive monster,
    /// clamped to 0..1: with spawn x = 0 and target x = -50, a monster at x = -20 gives 0.4. The
    /// signed span makes it work for either direction. Missing or coincident nodes, or no monsters,
    /// give 0.
    /// </summary>
    private float GetOwnedField()
    {
        if (DefaultSpawn == null || DefaultTarget == null)
        {
            return 0;
        }
        float from = DefaultSpawn.position.x;
        float to = DefaultTarget.position.x;
        if (Mathf.Abs(to - from) < 0.0001f)
        {
            return 0;
        }
        float best = 0;
        foreach (var attackable in GetUnits())
        {
            if (attackable.monster != null && attackable.IsAlive())
            {
                best = Mathf.Max(best, Mathf.Clamp01((attackable.Position.x - from) / (to - from)));
            }
        }
        return best;
    }

    #endregion

    #region Helpers

    /// <summary>
    /// An empty list when there is no cell grid, so loops over units do nothing.
    /// </summary>
    private List<Attackable> GetUnits()
    {
        return The.Cells != null ? The.Cells.GetAllUnitsForPlayer(this) : new List<Attackable>();
    }

    /// <summary>
    /// Collects the waypoints and finds the leftmost and rightmost. Spawn is the waypoint nearest
    /// this side's main spawn and target the one nearest an enemy main spawn; without those
    /// positions the map ends are used in DefaultDirection order.
    /// </summary>
    private void DetectDefaultNodes()
    {
        var waypoints = new List<Node>();
        Node left = null;
        Node right = null;
        foreach (Node node in UnityEngine.Object.FindObjectsOfType(typeof(Node)))
        {
            if (node.NodeKind != NodeKind.Waypoint)
            {
                continue;
            }
            waypoints.Add(node);
            if (left == null || node.position.x < left.position.x)
            {
                left = node;
            }
            if (right == null || node.position.x > right.position.x)
            {
                right = node;
            }
        }
        Vector3? ownMain;
        Vector3? enemyMain;
        FindMainSpawns(out ownMain, out enemyMain);
        defaultSpawn = ownMain.HasValue ? GetNearest(waypoints, ownMain.Value) : (DefaultDirection == GraphDirection.Right ? left : right);
        defaultTarget = enemyMain.HasValue ? GetNearest(waypoints, enemyMain.Value) : (DefaultDirection == GraphDirection.Right ? right : left);
        if (defaultSpawn == defaultTarget)
        {
            // a player with no castle of its own (AgainstAll) comes from the other end of the way
            defaultSpawn = defaultTarget == left ? right : left;
        }
    }

    private void DetectDefaultDirection()
    {
        Vector3? ownMain;
        Vector3? enemyMain;
        FindMainSpawns(out ownMain, out enemyMain);
        if (ownMain.HasValue && enemyMain.HasValue && Mathf.Abs(ownMain.Value.x - enemyMain.Value.x) > 0.0001f)
        {
            DefaultDirection = ownMain.Value.x < enemyMain.Value.x ? GraphDirection.Right : GraphDirection.Left;
        }
    }

    /// <summary>
    /// Considers only spawns whose initial building is a main one, by role or by an exact kind
    /// whose config has role Main. A spawn is this side's when its mapped owner equals this side's
    /// mapped slot; otherwise it is an enemy's when either its raw or its mapped owner is in
    /// enemies. When several match, the last one found wins.
    /// </summary>
    private void FindMainSpawns(out Vector3? ownMain, out Vector3? enemyMain)
    {
        ownMain = null;
        enemyMain = null;
        foreach (BuildingSpawn spawn in UnityEngine.Object.FindObjectsOfType(typeof(BuildingSpawn)))
        {
            bool isMain = spawn.InitialBuilding == BuildingRole.Main
                || (spawn.InitialBuildingExact != BuildingKind.None && BuildingsSetup.GetBuildingConfig(spawn.InitialBuildingExact) != null
                    && BuildingsSetup.GetBuildingRole(spawn.InitialBuildingExact) == BuildingRole.Main);
            if (!isMain)
            {
                continue;
            }
            Player owner = ToScenePlayer(spawn.InitialPlayer);
            if (owner == ToScenePlayer(player))
            {
                ownMain = spawn.transform.position;
            }
            else if (enemies.Contains(spawn.InitialPlayer) || enemies.Contains(owner))
            {
                enemyMain = spawn.transform.position;
            }
        }
    }

    /// <summary>
    /// Maps the network slots onto Human and Computer, so a network side matches spawns set up for
    /// those slots.
    /// </summary>
    private static Player ToScenePlayer(Player scenePlayer)
    {
        switch (scenePlayer)
        {
            case Player.Network1:
                return Player.Human;
            case Player.Network2:
                return Player.Computer;
            default:
                return scenePlayer;
        }
    }

    /// <summary>
    /// Null for an empty list; on a tie the first node found is kept.
    /// </summary>
    private static Node GetNearest(List<Node> nodes, Vector3 position)
    {
        Node best = null;
        float bestDistance = float.PositiveInfinity;
        foreach (var node in nodes)
        {
            float distance = (node.position - position).sqrMagnitude;
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = node;
            }
        }
        return best;
    }

    /// <summary>
    /// Empties every spell container (hero spells are destroyed, the others removed) and forgets
    /// hero, main and enemies. The session back link is cleared only if it still points here, so a
    /// newer PlayerClass on the same session stays linked.
    /// </summary>
    public void Clear()
    {
        UnitBuildContainer.RemoveAll();
        heroSpellContainer.DestroyAll();
        customSpellContainer.RemoveAll();
        foreach (var container in noCasterSpellContainers)
        {
            container.RemoveAll();
        }
        noCasterSpellContainers.Clear();
        hero = null;
        OldHero = null;
        main = null;
        enemyPlayers = null;
        if (sessionPlayer != null && sessionPlayer.player == this)
        {
            sessionPlayer.player = null;
        }
    }

    #endregion
}
