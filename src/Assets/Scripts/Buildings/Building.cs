/*
 * Runs one building on a map slot through setup, construction, upgrades, resource output and
 * destruction. ConfigureBuilding, reached directly or through ConfigureBuildingRPC, wires up the
 * sibling traveler, Attackable, health bar, optional AI and animator. ManualStart then leaves the
 * building nearly empty of HP. StartBuilding fills HP over a timed coroutine, while ImmediateBuild
 * skips the wait; both end in OnReady, which switches to Working and enables the AI. StartUpgrade
 * pays for the next level and runs a timed coroutine that swaps the level config and sends the new
 * level to other peers. Die notifies players, stats, buffs and the UI listener, drops resources
 * and destroys the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class Building : Script
{
    /// <summary>
    /// When set, the owner's rally point is recalculated both when this building becomes ready and
    /// when it dies.
    /// </summary>
    public bool RallyPoint;
    public GameObject ConstructionIndicator;
    public GameObject ProductionIndicator;
    internal BuildingKind buildingKind;
    internal BuildingRole buildingRole;
    internal BuildingConfig config;
    internal BuildingLevelConfig levelConfig;
    internal Attackable attackable;
    internal BuildingSpawn Spawn;
    internal GraphTraveler graphTraveler;
    internal HealthBar healthBar;
    internal AbstractAI ai;
    internal int level;
    /// <summary>
    /// One timer is shared by construction and upgrade; constructionProcess says which one it is
    /// currently measuring.
    /// </summary>
    internal Timer upgradeProcess;
    /// <summary>
    /// True while the shared timer measures construction, false during an upgrade; IsUpgrading and
    /// IsConstructing depend on it.
    /// </summary>
    bool constructionProcess;
    internal MobAnimator animator;
    internal SpellContainer SpellContainer;
    /// <summary>
    /// Created in ConfigureBuilding only for buildings of the local player, so every use is
    /// null-checked.
    /// </summary>
    internal IBuildingStateListener listener;
    internal Renderer childRenderer;
    private State _state;

    /// <summary>
    /// Every assignment notifies the listener, even when the value does not change.
    /// </summary>
    internal State state
    {
        get
        {
            return _state;
        }
        set
        {
            _state = value;
            if (listener != null)
            {
                listener.OnBuildingStateChanged(_state);
            }
        }
    }

    public enum State
    {
        None,
        Construction,
        Upgrading,
        Working
    }

    /// <summary>
    /// Set by RecalculateMaxLevel from this building's spawn slot, for this kind and owner.
    /// </summary>
    public int MaxLevel { get; private set; }

    public GameResources MaxIncome
    {
        get
        {
            return BuildingsSetup.GetBuildingLevelConfig(buildingKind, MaxLevel).ResourceGenerationSpeed;
        }
    }


    private void Start()
    {
        childRenderer = GetComponentInChildren<MeshRenderer>();
    }

    /// <summary>
    /// HP starts at a tiny positive value rather than zero, and the construction coroutine adds HP
    /// in proportion to its progress.
    /// </summary>
    internal void ManualStart()
    {
        attackable.HP = 0.0001f;
        state = State.None;
        upgradeProcess = new Timer();
        if (attackable.player.DefaultDirection == GraphDirection.Right && config.AllowInverseForRightPlayer)
        {
            ReverseForRightPlayer();
        }
        // The icon name comes from the lowercased kind, so a kind named Farm would give
        // "farm-building-icon16".
        graphTraveler.SetIcon(buildingKind.ToString().ToLower() + "-building-icon16");
    }

    void ReverseForRightPlayer()
    {
        // A negative x scale mirrors the building horizontally.
        transform.localScale = new Vector3(-1, 1, 1);
    }

    /// <summary>
    /// Each frame adds only the progress gained since the last frame, times MaxHP, so a full build
    /// adds about MaxHP in total. Damage taken during construction is not refilled. When the timer
    /// ends, the build is recorded and then OnReady runs with manually true.
    /// </summary>
    IEnumerator ConstructionProcess()
    {
        if (ConstructionIndicator != null)
            ConstructionIndicator.SetActive(true);
        upgradeProcess = new Timer(config.ConstructionTime);
        constructionProcess = true;

        float lastProgress = 0;
        while (!upgradeProcess.IsEnded())
        {
            float completePercent = upgradeProcess.GetCompletePercent();
            // Example: with MaxHP 200, progress moving from 0.25 to 0.30 adds 0.05 × 200 = 10 HP.
            attackable.AddHP((completePercent - lastProgress) * attackable.MaxHP);
            lastProgress = completePercent;
            yield return null;
        }

        if (ConstructionIndicator != null)
            ConstructionIndicator.SetActive(false);
        OnFinishConstructing();
        OnReady();
    }

    void OnFinishConstructing()
    {
        attackable.player.gameInfo.BuildingBuilt(this);
    }

    public void StartBuilding()
    {
        state = State.Construction;
        StartCoroutine(ConstructionProcess());
    }

    /// <summary>
    /// Passes manually false, so OnReady records no statistic and tells the listener the build was
    /// not manual.
    /// </summary>
    public void ImmediateBuild()
    {
        attackable.AddHP(attackable.MaxHP);
        OnReady(false);
    }

    void Update()
    {
        // Death is only checked where attackable.IsOwner holds.
        if (attackable.IsOwner && attackable.IsAlmostDead())
        {
            Die();
        }

        UpdateButtonPercent();
    }

    void UpdateButtonPercent()
    {
        if (listener != null)
        {
            if (!upgradeProcess.IsEnded())
            {
                // The cooldown value falls from 1 to 0 while the shared timer runs; the health
                // value is the fraction of HP missing.
                listener.UpdateCooldownPercent(1 - upgradeProcess.GetCompletePercent());
            }
            listener.UpdateHealthPercent(1 - attackable.HpPercent);
        }
    }

    [RPC]
    public void DieRPC(float generatedWood, float generatedCrystals)
    {
        // Copies the sender's generated totals into the local spawn before Die runs.
        Spawn.SetResourceGenerated(ResourceType.Wood, generatedWood);
        Spawn.SetResourceGenerated(ResourceType.Crystal, generatedCrystals);
        Die();
    }

    public void DestroyOwnBuilding()
    {
        // selfDestroy reaches OnDie and the listener as the "sold" flag.
        Die(true);
    }

    internal void Die(bool selfDestroy = false)
    {
        if (attackable.IsNetworkOwner)
        {
            // The network owner sends its current generated totals before any local teardown, so
            // other peers can apply them in DieRPC.
            networkView.RPC("DieRPC", RPCMode.Others, Spawn.ResourceGenerated[ResourceType.Wood], Spawn.ResourceGenerated[ResourceType.Crystal]);
        }
        OnDie(selfDestroy);
        if (attackable.killer != null)
            attackable.killer.OnKill(this);
        // Counting is done from the local player's view: another player's building counts as
        // killed, and the local player's own building counts as lost.
        if (attackable.player != The.Players.Local)
        {
            The.Players.Local.gameInfo.BuildingKilled(this);
        }
        else
        {
            The.Players.Local.gameInfo.BuildingLost(this);
        }
        if (SpellContainer != null)
        {
            SpellContainer.RemoveAll();
        }

        attackable.Die();
        attackable.buffs.Died();
        graphTraveler.Die();
        TerminateBuildingbutton(selfDestroy);
        Explosion();
        // The drop is based on the construction cost only.
        attackable.TryDropResources(config.ConstructionCost);
        Destroy(gameObject);
    }

    void Explosion()
    {
        if (attackable.BuildingPrefabConfig.Explosion != null)
        {
            Instantiate(attackable.BuildingPrefabConfig.Explosion, transform.position, Quaternion.identity);
        }
    }

    void TerminateBuildingbutton(bool sold)
    {
        if (listener != null)
        {
            listener.OnDestroyBuilding(sold);
        }
    }

    public void OnReady(bool manually = true)
    {
        // The AI was left disabled with AllowNextSpell false in ConfigureBuilding; it is switched
        // on here, once the building is ready.
        state = State.Working;
        attackable.AutoHealEnabled = true;
        if (ai != null)
        {
            ai.SpellContainer.AllowNextSpell = true;
            ai.enabled = true;
            ai.ManualStart(false);
        }
        if (RallyPoint)
        {
            attackable.player.CalculateRallyPoint();
        }
        if (listener != null)
        {
            listener.OnBuildingReady(manually);
        }
        if (manually)
        {
            StatisticCollector.BuildingBuilt(buildingKind, level, transform.position.x, this);
        }
        attackable.player.OnBuildingConstructionDone(this);
        if (ProductionIndicator != null)
            ProductionIndicator.SetActive(true);
    }

    /// <summary>
    /// Returns false without starting anything when an upgrade is not allowed or Consume fails.
    /// StartCoroutine runs Upgrade up to its first yield straight away, so the upgrade timer is
    /// already replaced before state becomes Upgrading.
    /// </summary>
    public bool StartUpgrade()
    {
        if (!IsAllowedToUpgrade())
            return false;
        GameResources cost = GetIngameUpgradeCost();
        if (!attackable.player.Consume(cost))
            return false;
        StartCoroutine(Upgrade(level + 1));
        OnUpgradeStart();
        state = State.Upgrading;
        return true;
    }

    /// <summary>
    /// Reads the cost from the config of level + 1.
    /// </summary>
    public GameResources GetIngameUpgradeCost()
    {
        int newLevel = level + 1;

        BuildingLevelConfig nextLevelConfig = BuildingsSetup.GetBuildingLevelConfig(buildingKind, newLevel);

        return nextLevelConfig.UpgradeIngameCost;
    }

    protected IEnumerator Upgrade(int newLevel)
    {
        BuildingLevelConfig nextLevelConfig = BuildingsSetup.GetBuildingLevelConfig(buildingKind, newLevel);
        upgradeProcess = new Timer(nextLevelConfig.UpgradeTime);
        constructionProcess = false;
        // The HP gain is the difference in max HP between the levels, so damage already taken is
        // kept. Example: max HP going from 300 to 450 adds 150 HP.
        float addHp = nextLevelConfig.UnitLevelConfig.MaxHP - attackable.MaxHP;
        while (!upgradeProcess.IsEnded())
        {
            yield return null;
        }
        attackable.SetMaxHP(nextLevelConfig.UnitLevelConfig.MaxHP);
        attackable.AddHP(addHp);
        level = newLevel;
        SetConfig(nextLevelConfig);
        state = State.Working;
        OnUpgrade();
        attackable.player.OnBuildingUpgradeDone(this);
        // Only the network owner, and only in a network game, sends the new level to other peers.
        if (NetworkLogic.IsNetworkGame() && attackable.isNetworkOwner)
        {
            networkView.RPC("SetLevelRPC", RPCMode.Others, newLevel);
        }
        yield return null;
    }

    [RPC]
    void SetLevelRPC(int newLevel)
    {
        level = newLevel;
        BuildingLevelConfig newLevelConfig = BuildingsSetup.GetBuildingLevelConfig(buildingKind, newLevel);
        SetConfig(newLevelConfig);
    }

    /// <summary>
    /// Pushes the level's unit stats to both Attackable and GraphTraveler and keeps levelConfig in
    /// step with them.
    /// </summary>
    private void SetConfig(BuildingLevelConfig newConfig)
    {
        levelConfig = newConfig;
        attackable.SetConfig(newConfig.UnitLevelConfig);
        graphTraveler.SetConfig(newConfig.UnitLevelConfig);
    }

    void OnUpgradeStart()
    {
        if (listener != null)
        {
            listener.OnUpgradeStart();
        }
    }

    internal void OnUpgrade()
    {
        if (listener != null)
        {
            listener.OnUpgradeFinish();
        }
    }

    public virtual void OnDie(bool sold = false)
    {
        Spawn.OnBuildingDie();
        if (RallyPoint)
            attackable.player.CalculateRallyPoint();
        attackable.player.OnBuildingDie(this, sold);
    }

    [RPC]
    public void ConfigureBuildingRPC(NetworkPlayer player, string newName, int newBuildingKind, Vector3 offset, int nodeId, bool immediate, int startLevel = 1)
    {
        BuildingPrefabConfig prefabConfig = PrefabLibrary.GetBuildingPrefabConfig((BuildingKind)newBuildingKind);
        BuildingConfig buildingConfig = BuildingsSetup.GetBuildingConfig((BuildingKind)newBuildingKind);
        BuildingLevelConfig levelConfig = BuildingsSetup.GetBuildingLevelConfig((BuildingKind)newBuildingKind, startLevel);
        ConfigureBuilding(The.Players.GetPlayer(player), newName, prefabConfig, buildingConfig, levelConfig, offset, The.Graph.GetNode(nodeId), immediate, startLevel);
    }

    /// <summary>
    /// Order matters. Each component gets ManualAwake before its fields are set and ManualStart
    /// after. Spawn must be set before RecalculateMaxLevel runs.
    /// </summary>
    public void ConfigureBuilding(PlayerClass player, string newName, BuildingPrefabConfig buildingPrefabConfig, BuildingConfig buildingConfig, BuildingLevelConfig buildingLevelConfig, Vector3 offset, Node node, bool immediate, int startLevel = 1)
    {
        level = startLevel;
        name = newName;

        // True only for the local player's own building in a network game.
        bool isAlliedSpot = player == The.Players.Local && NetworkLogic.IsNetworkGame();

        Spawn = node.slot.buildingSpawn;

        graphTraveler = GetComponent<GraphTraveler>();
        graphTraveler.ManualAwake();
        attackable = GetComponent<Attackable>();
        attackable.ManualAwake();
        healthBar = GetComponent<HealthBar>();
        ai = GetComponent<AbstractAI>();
        if (ai != null)
        {
            ai.ManualAwake();
        }
        animator = GetComponent<MobAnimator>();
        graphTraveler.player = player;
        graphTraveler.config = buildingLevelConfig.UnitLevelConfig;
        attackable.player = player;
        attackable.config = buildingLevelConfig.UnitLevelConfig;
        attackable.graphTraveler = graphTraveler;
        attackable.MaxHP = buildingLevelConfig.UnitLevelConfig.MaxHP;
        config = buildingConfig;
        levelConfig = buildingLevelConfig;
        buildingKind = buildingPrefabConfig.BuildingKind;
        buildingRole = buildingLevelConfig.BuildingRole;
        if (animator != null)
        {
            animator.ManualStart(null, attackable, null);
        }
        graphTraveler.ManualStart(player.MobGraph, node, offset, VolumeKind._2DOneSided);
        attackable.ManualStart(isAlliedSpot);
        healthBar.ManualStart();
        if (ai != null)
        {
            ai.attackable = attackable;
            // The building and its AI share one SpellContainer, which Die later clears.
            ai.SpellContainer = SpellContainer = new SpellContainer(attackable, animator, player);
            ai.attackable = attackable;
            ai.SpellContainer.Player = player;
            ai.SpellContainer.AddSpells(buildingConfig.SpellConfig, MonsterKind.None, level, true, level);
            // Spells stay blocked until OnReady.
            ai.SpellContainer.AllowNextSpell = false;
        }
        ManualStart();
        graphTraveler.enabled = true;
        attackable.enabled = true;
        healthBar.enabled = true;
        enabled = true;
        node.slot.buildingSpawn.building = this;
        RecalculateMaxLevel(player);
        if (attackable.player == The.Players.Local)
        {
            listener = The.gameLogic.gui.CreateBuildingButtonListener(buildingKind, Spawn, this);
        }
    }

    public void RecalculateMaxLevel(PlayerClass player)
    {
        MaxLevel = Spawn.GetMaxLevel(buildingKind, player);
    }

    public bool IsMaxLevel()
    {
        // A level still in progress counts toward the limit. Example: at level 2 with MaxLevel 3
        // and an upgrade running, 1 + 2 == 3, so this returns true.
        return level >= MaxLevel || (IsConstructionOrUpgrading() && 1 + level == MaxLevel);
    }

    public bool IsAllowedToUpgrade()
    {
        return !IsMaxLevel() && !IsConstructionOrUpgrading();
    }

    public bool IsUpgrading()
    {
        return !upgradeProcess.IsEnded() && !constructionProcess;
    }

    public bool IsConstructionOrUpgrading()
    {
        return !upgradeProcess.IsEnded();
    }

    public bool IsConstructing()
    {
        return !upgradeProcess.IsEnded() && constructionProcess;
    }

    /// <summary>
    /// Returns a lazy sequence. Each amount is deltaTime × speed / ResourceGenerationPeriod ×
    /// HpPercent. Example: speed 60, period 60, deltaTime 0.5 gives 0.5 at full HP and 0.25 at half
    /// HP. An amount is capped by what remains under the spawn's limit for that resource. A
    /// negative result is logged and not yielded.
    /// </summary>
    public IEnumerable<KeyValuePair<ResourceType, float>> GetResourcesGenerationAmount(float deltaTime)
    {
        if (config.ResourceGenerationSpeed != null)
        {
            // The null check reads config, but the speeds are read from levelConfig.
            foreach (var pair in levelConfig.ResourceGenerationSpeed)
            {
                float amount = deltaTime * pair.Value / config.ResourceGenerationPeriod * attackable.HpPercent;
                if (Spawn.resourceLimitMap.ContainsKey(pair.Key))
                {
                    amount = Mathf.Min(Spawn.resourceLimitMap[pair.Key] - Spawn.ResourceGenerated[pair.Key], amount);
                }
                if (amount < 0)
                {
                    Debug.Log("Negative " + pair.Key + " at " + Spawn.name + ". delta time = " + deltaTime);
                }
                else yield return new KeyValuePair<ResourceType, float>(pair.Key, amount);
            }
        }
    }

    public void GenerateResources(float deltaTime)
    {
        // Only Working and Upgrading buildings produce; production does not stop during an
        // upgrade.
        if (state != State.Working && state != State.Upgrading)
            return;
        if (config.ResourceGenerationSpeed != null)
        {
            foreach (KeyValuePair<ResourceType, float> resources in GetResourcesGenerationAmount(deltaTime))
            {
                // Adds the amount both to the player's total for this frame and to the spawn's
                // running counter, which the limit check above reads.
                attackable.player.ResourceGeneratedLastFrame[resources.Key] += resources.Value;
                Spawn.AddResourceGenerated(resources.Key, resources.Value);
            }
        }
    }

    public static bool IsAlive(Building building)
    {
        // Null-safe; a destroyed or missing building counts as not alive.
        return building != null && building.attackable.IsAlive();
    }

    public void OnHit(float damage)
    {
        if (listener != null)
        {
            listener.OnHit(buildingKind, damage);
        }
    }
}
