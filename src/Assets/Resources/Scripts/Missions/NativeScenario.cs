/*
 * Base class for mission scripts: Unity's Start launches a coroutine that waits for the game to
 * start and then calls the subclass's StartScenario. Subclasses build the mission from the helpers
 * here, which spawn units, run waves, show dialogs and wait for world conditions. Most helpers are
 * coroutines that poll shared game state through The and Session, either once per frame or on a
 * fixed interval. The mission ends through PreWin followed by Win after a delay, or through Lose.
 * DefaultLoseCondition and DefaultWinCondition give the standard end-of-mission checks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class NativeScenario : MonoBehaviour {
    protected const int Endless = 100000000;

    /// <summary>
    /// Returns null unless a concrete scenario overrides it.
    /// </summary>
    public virtual InitialProgress HumanPlayer {
        get { return null; }
    }

    public virtual InitialProgress ComputerPlayer {
        get { return null; }
    }

    /// <summary>
    /// The local human player's hero, read fresh on each access, so it may be null or replaced
    /// after a resurrection.
    /// </summary>
    protected static Monster hero {
        get { return The.Players.Human.Hero; }
    }

    /// <summary>
    /// base+levelConfig+levelPlayerConfig
    /// </summary>
    protected float DifficultyParam(DifficultySetting ds) {
        // Adds three terms to 1: the global value for the session difficulty, the level's base
        // value, and the level's value for that difficulty. The last two are used only when
        // configured. For example, 0.2 global, 0.1 base and 0.05 per-difficulty give 1.35. With
        // nothing configured for the level, the result is 1 plus the global value.
        var level = Session.sessionPlayer.DifficultyLevel;
        float result = 1 + DifficultyLevelsSetup.DifficultyLevels[level].Get(ds);
        if (DifficultyLevelsSetup.PerLevel.ContainsKey(Session.CurrentLevel.Name)) {
            if (DifficultyLevelsSetup.PerLevel[Session.CurrentLevel.Name].BaseConfig != null) {
                result += DifficultyLevelsSetup.PerLevel[Session.CurrentLevel.Name].BaseConfig.Get(ds);
            }
            if (DifficultyLevelsSetup.PerLevel[Session.CurrentLevel.Name].PerLevel != null) {
                if (DifficultyLevelsSetup.PerLevel[Session.CurrentLevel.Name].PerLevel.ContainsKey(level)) {
                    result += DifficultyLevelsSetup.PerLevel[Session.CurrentLevel.Name].PerLevel[level].Get(ds);
                }
            }
        }
        return result;
    }

    protected abstract void StartScenario();

    /// <summary>
    /// Unity calls Start once; the scenario itself is deferred until GameStarted becomes true.
    /// </summary>
    protected void Start() {
        StartCoroutine(StartScenarioCoroutine());
    }

    IEnumerator StartScenarioCoroutine() {
        while (!The.gameLogic.GameStarted) {
            yield return null;
        }
        StartScenario();
    }

    /// <summary>
    /// The PreWinCalled and GameEnded guard makes repeated calls no-ops. The first call stops
    /// spawning for every player and turns off wave spells. It makes a living hero invulnerable and
    /// kills each enemy monster that lacks the Invul category. Then it collects resources, records
    /// the session win and soft-saves.
    /// </summary>
    public void PreWin() {
        if (GameLogic.WasHacked) {
            Debug.LogError("Cannot finish level when hacking detected");
            return;
        }
        if (!The.gameLogic.PreWinCalled && !The.gameLogic.GameEnded) {
            The.gameLogic.PreWinCalled = true;
            The.ui.SetGoal("win_goa_01");
            foreach (var pc in The.Players.players) {
                The.gameLogic.DisallowSpawn(pc.Key);
            }
            The.gameLogic.AllowWaveSpells = false;
            if (Monster.IsAlive(hero)) {
                hero.attackable.SetInvul();
            }
            // Copies the enemy set into a list before killing, so the loop does not walk the live
            // collection while units die.
            List<Attackable> enemies = new List<Attackable>(The.Cells.GetEnemies(The.Players.Local));
            foreach (Attackable e in enemies) {
                if (e.monster == null) {
                    continue;
                }
                if (e.HasCategory(UnitCategory.Invul)) {
                    continue;
                }
                e.monster.Die(5.0f, false);
            }
            GameLogic.CollectAllResources();
            // Unity's Invoke calls Win by name after 120 seconds, so renaming Win would break this
            // call.
            Invoke("Win", 120.0f);
            Session.SessionWin();
            Session.SoftSave();
        }
    }

    public virtual void OnStartLevel() {
        StartWaves();
    }

    /// <summary>
    /// Logs an error if PreWin was skipped, but still finishes the level as a win unless the game
    /// already ended.
    /// </summary>
    public void Win() {
        if (!The.gameLogic.PreWinCalled) {
            Debug.LogError("PreWin was not called");
        }
        if (!The.gameLogic.GameEnded) {
            Session.FinishLevel(FinishState.Win);
        }
    }

    public void Lose() {
        if (!The.gameLogic.GameEnded) {
            Session.FinishLevel(FinishState.Lose);
        }
    }

    /// <summary>
    /// In a network game, the loser is handed to the network logic. Locally, the outcome depends on
    /// whether the given player is the local one: a local loser gets Defeat, and any other player's
    /// loss is a Win.
    /// </summary>
    public void Lose(PlayerClass player) {
        if (!The.gameLogic.GameEnded) {
            if (NetworkLogic.IsNetworkGame()) {
                The.networkLogic.SetLoser(player);
            } else {
                Session.FinishLevel(player == The.Players.Local ? FinishState.Defeat : FinishState.Win);
            }
        }
    }

    /// <summary>
    /// Returns null once the game has ended. The level comes from GetMonsterWaveLevel, so a forced
    /// level wins over the campaign lookup.
    /// </summary>
    public Monster Spawn(
            MonsterKind monsterKind, 
            PlayerClass player, 
            Node node = null, 
            bool idle = false, 
            int? forceLevel = null, 
            bool checkAllowSpawn = true) {
        if (!The.gameLogic.GameEnded) {
            return The.gameLogic.AddMonster(
                player, 
                monsterKind, 
                node, 
                idle, 
                GetMonsterWaveLevel(player.player, monsterKind, forceLevel), 
                checkAllowSpawn);
        } else {
            return null;
        }
    }

    public Monster Spawn(
            MonsterKind monsterKind, 
            Player playerEnum, 
            Node node = null, 
            bool idle = false, 
            int? forceLevel = null, 
            bool checkAllowSpawn = true) {
        // The level is resolved here and passed on as the forced level, so the PlayerClass
        // overload returns it unchanged.
        var player = The.Players.GetPlayer(playerEnum);
        return Spawn(
            monsterKind, 
            player, 
            node, 
            idle, 
            GetMonsterWaveLevel(playerEnum, monsterKind, forceLevel), 
            checkAllowSpawn);
    }

    public Monster SpawnHero(Player player, Node spawn = null) {
        var pc = The.Players.GetPlayer(player);
        var hero = pc.AddHero(spawn);
        return hero;
    }

    protected void Follow(Transform target) {
        The.ui.CameraFollow(target, 1, 2);
    }

    /// <summary>
    /// Reports each monster's death only once. The first call after it dies returns true and
    /// records it, and later calls return false. A null monster counts as dead on every call.
    /// </summary>
    public bool IsDeadOnce(Monster monster) {
        if (monster == null) {
            return true;
        }
        if (!deadMonsters.Contains(monster)) {
            if (!monster.IsAlive()) {
                deadMonsters.Add(monster);
                return true;
            }
        }
        return false;
    }

    readonly HashSet<Monster> deadMonsters = new HashSet<Monster>();

    protected IEnumerator WaitForDeath(Monster enemy) {
        while (!IsDeadOnce(enemy)) {
            yield return null;
        }
    }

    protected IEnumerator WaitForHeroAppearsAt(Node ambushPoint, float distance = 1f) {
        // Polls each frame until the hero exists and is within distance of the node, inclusive.
        while (hero == null || Vector3.Distance(ambushPoint.transform.position, hero.graphTraveler.WorldPosition) > distance) {
            yield return null;
        }
    }

    protected IEnumerator WaitForHeroMovedFrom(Node waitPoint, float distance) {
        // Ends once the hero exists and is at least the given distance away from the node.
        while (hero == null || Vector3.Distance(waitPoint.transform.position, hero.graphTraveler.WorldPosition) < distance) {
            yield return null;
        }
    }

    protected IEnumerator WaitForHeroAppearsAt(Monster monster, float distance) {
        while (!IsHeroInDistance(monster, distance)) {
            yield return null;
        }
    }

    internal static bool IsHeroInDistance(Monster monster, float distance) {
        return hero != null && Vector3.Distance(monster.graphTraveler.WorldPosition, hero.graphTraveler.WorldPosition) <= distance;
    }

    protected IEnumerator WaitForHeroAppearsAtWithTimeout(Monster monster, float distance, float timeout) {
        var timer = new Timer(timeout);
        // Ends when the timer runs out or the hero comes within distance, whichever is first.
        while (!timer.IsEnded() && (hero == null || Vector3.Distance(monster.graphTraveler.WorldPosition, hero.graphTraveler.WorldPosition) > distance)) {
            yield return null;
        }
    }

    protected IEnumerator WaitForUnitAppearsAt(Monster monster, Node ambushPoint, float distance = 1f) {
        // Rechecks the unit's position every 0.1 seconds instead of every frame.
        float dist = Vector3.Distance(ambushPoint.transform.position, monster.attackable.Position);
        while (monster != null && dist > distance) {
            dist = Vector3.Distance(ambushPoint.transform.position, monster.attackable.Position);
            yield return new WaitForSeconds(0.1f);
        }
    }

    protected IEnumerator WaitForUnitMovedFrom(Monster monster, Node waitPoint, float distance) {
        while (monster != null && Vector3.Distance(waitPoint.transform.position, monster.graphTraveler.WorldPosition) < distance) {
            yield return null;
        }
    }

    /// <summary>
    /// Checks once per second. It ends when the hero is missing or dead, or when any unit of the
    /// given kind stands closer than the distance to the hero.
    /// </summary>
    protected IEnumerator WaitForHeroAppearsWith(MonsterKind monster, float distance = 5f) {
        while (true) {
            if (hero == null || !hero.IsAlive()) {
                yield break;
            }

            foreach (Attackable unit in The.Cells.GetAllUnits()) {
                if (unit.monster == null) {
                    continue;
                }
                if (monster == unit.monster.MonsterKind) {
                    if (Vector3.Distance(unit.graphTraveler.WorldPosition, hero.graphTraveler.WorldPosition) < distance) {
                        yield break;
                    }
                }
            }
            yield return new WaitForSeconds(1.0f);
        }
    }

    private IEnumerator WaitForResourcesCoroutine(ResourceType resourceType, int p) {
        while (!IfResourcesAvailable(resourceType, p)) {
            yield return null;
        }
    }

    public YieldInstruction WaitForResources(ResourceType resourceType, int p) {
        return StartCoroutine(WaitForResourcesCoroutine(resourceType, p));
    }

    public YieldInstruction WaitForBuildingDestruction(Player player, BuildingRole kind) {
        return StartCoroutine(WaitForBuildingDestructionCoroutine(player, kind));
    }

    public YieldInstruction DefaultWinCondition() {
        return StartCoroutine(DefaultWinConditionCoroutine());
    }

    /// <summary>
    /// Ends at once if the computer has no main building. Otherwise it waits until that building is
    /// destroyed or the game ends with cheats, and then until the hero is alive.
    /// </summary>
    IEnumerator DefaultWinConditionCoroutine() {
        var rh = The.gameLogic.FindAnyBuilding(Player.Computer, BuildingRole.Main);
        if (rh == null) {
            yield break;
        }
        while (Building.IsAlive(rh) && !The.gameLogic.GameEndedWithCheats) {
            yield return null;
        }
        while (!Monster.IsAlive(hero)) {
            yield return null;
        }
    }

    private IEnumerator WaitForBuildingDestructionCoroutine(Player player, BuildingRole kind) {
        // Ends at once if no such building exists at the start. Otherwise it waits until
        // FindAnyBuilding finds none of that role for the player.
        Building initial = The.gameLogic.FindAnyBuilding(player, kind);
        if (initial == null) {
            yield break;
        }

        while (The.gameLogic.FindAnyBuilding(player, kind) != null) {
            yield return null;
        }
    }

    public bool IfResourcesAvailable(ResourceType resourceType, int p) {
        return true;
    }

    public YieldInstruction Delay(float seconds) {
        return new WaitForSeconds(seconds);
    }

    protected IEnumerator WaitForNoUnits(Player playerEnum) {
        var player = The.Players.GetPlayer(playerEnum);
        while (true) {
            Attackable anyAttackable = null;
            // Only the first element matters: any unit at all keeps the wait going for another
            // frame.
            foreach (var attackable in The.Cells.GetAllUnitsForPlayer(player)) {
                anyAttackable = attackable;
                break;
            }
            if (anyAttackable == null) {
                yield break;
            } else {
                yield return null;
            }
        }
    }

    protected IEnumerator WaitForNoHero(Player playerEnum) {
        var player = The.Players.GetPlayer(playerEnum);
        while (player.Hero != null) {
            yield return null;
        }
    }

    public void PlayAudio(AudioClip clip) {
        Utils.PlaySound(clip);
    }

    public int GetUnitCount(Player player) {
        int units = 0;
        var playerClass = The.Players.GetPlayer(player);
        // Counts only non-null entries from the player's unit list.
        foreach (var attackable in The.Cells.GetAllUnitsForPlayer(playerClass)) {
            units += attackable != null ? 1 : 0;
        }
        return units;
    }

    public void Cast(SpellKind spell, Player playerEnum, Attackable target = null, bool consumeResources = false) {
        var player = The.Players.GetPlayer(playerEnum);
        player.Cast(spell, target, consumeResources);
    }

    protected class WaveInfo {
        public MonsterKind MonsterKind;
        public PlayerClass Player;

        public WaveInfo(MonsterKind monsterKind, PlayerClass player) {
            this.MonsterKind = monsterKind;
            this.Player = player;
        }
    }

    /// <summary>
    /// Spawns count computer units of the given kind and waits delay seconds after each one,
    /// including the last.
    /// </summary>
    public Coroutine Wave(MonsterKind monster, int count, float delay) {
        return StartCoroutine(WaveCoroutine(monster, count, delay));
    }

    protected IEnumerator WaveCoroutine(MonsterKind monster, int count, float delay) {
        for (int i = 0; i < count; i++) {
            Spawn(monster, Player.Computer);
            yield return Delay(delay);
        }
    }

    protected IEnumerator WaitForUnitAppears(Player player, MonsterKind unitKind) {
        while (true) {
            foreach (var unit in The.Cells.GetAllUnitsForPlayer(The.Players.GetPlayer(player))) {
                if (unit.monster == null) {
                    continue;
                }
                if (unitKind == unit.monster.MonsterKind) {
                    yield break;
                }
            }
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Level is determined by level Index
    /// </summary>
    int? GetMonsterWaveLevel(Player player,MonsterKind monsterKind, int? forceLevel = null) {
        // A forced level always wins. In campaigns, the level comes from the campaign, player,
        // monster kind and level index. Otherwise null is returned and AddMonster chooses.
        if (forceLevel != null) {
            return forceLevel;
        }
        if (Session.GameType == GameType.Campaign) {
            return The.gameLogic.DetectMonsterLevel(Session.CurrentCampaignConfig.Campaign, player, monsterKind, Session.CurrentLevel.Index);
        }
        return null;
    }

    protected IEnumerator SpawnWave(MonsterKind monsterKind, Player player, float delayBetween = 0, int count = 1, Node spawn = null, int? forceLevel = null) {
        // The level is resolved once before the loop, and every unit in the wave reuses it.
        var level = GetMonsterWaveLevel(player, monsterKind, forceLevel);
        int i = 0;
        // A count of 0 makes the wave endless; the coroutine then runs until it is stopped.
        while (i < count || count == 0) {
            var recalculatedLevel = level;
            Spawn(monsterKind, player, spawn, false, recalculatedLevel, true);
            yield return new WaitForSeconds(delayBetween);
            ++i;
        }
    }

    protected IEnumerator SpawnSimpleWave(MonsterKind monsterKind, Player player, int delayBetween = 0, int count = 1, Node spawn = null) {
        var level = GetMonsterWaveLevel(player, monsterKind);
        int i = 0;
        while (i < count || count == 0) {
            var recalculatedLevel = level;
            // Spawn returns null after the game ends, so AI setup is skipped for that iteration.
            var m = Spawn(monsterKind, player, spawn, false, recalculatedLevel, true);
            if (m != null) {
                m.SetSimpleAi();
                m.ai.Enable();
            }
            yield return new WaitForSeconds(delayBetween);
            ++i;
        }
    }

    protected IEnumerator ShowDialogsList(float delayBetweenFrazes, params DialogConfig[] dialogs) {
        foreach (var dialog in dialogs) {
            // A time scale above 3 aborts the remaining dialogs, both before and after each one. A
            // skipped dialog also aborts the rest.
            if (Time.timeScale > 3) {
                yield break;
            }
            yield return StartCoroutine(ShowDialogCoroutine(dialog));
            if (dialog.WasSkipped || Time.timeScale > 3) {
                yield break;
            }
            yield return new WaitForSeconds(delayBetweenFrazes);
        }
    }

    protected YieldInstruction ShowDialog(DialogConfig config, bool forcibly = false) {
        return StartCoroutine(ShowDialogCoroutine(config, forcibly));
    }

    private IEnumerator ShowDialogCoroutine(DialogConfig config, bool closeOthers = false) {
        // Dialogs whose session was already closed are not shown again.
        if (config.Session != null) {
            if (Dialogs.singleton.ClosedSessions.Contains(config.Session)) {
                yield break;
            }
        }

        if (closeOthers) {
            // Closes the open dialogs by iterating a copy, so the loop is unaffected if closing
            // removes entries from the live list. Without closeOthers, it waits for the current
            // dialog to close instead.
            List<Dialog> dialogsCopy = new List<Dialog>(Dialogs.singleton.dialogs);
            foreach (var d in dialogsCopy) {
                d.Close();
            }
        } else {
            yield return StartCoroutine(WaitForDialogClose());
        }

        yield return Dialogs.singleton.Show(Dialogs.MakeSimple(config));
    }

    protected IEnumerator WaitForDialogClose() {
        while (Dialogs.singleton.Showed) {
            yield return null;
        }
    }

    /// <summary>
    /// Also ends if the unit dies. Percentages are fractions, and HealHeroWithMonster passes 0.5
    /// for half health.
    /// </summary>
    protected IEnumerator WaitForUnitHpLessPercent(Attackable unit, float hp) {
        while (Attackable.IsAlive(unit) && unit.HpPercent > hp) {
            yield return null;
        }
    }

    protected IEnumerator WaitForUnitHpMorePercent(Attackable unit, float hp) {
        while (unit.HpPercent < hp) {
            yield return null;
        }
    }

    protected IEnumerator WaitForUnitEnergyLessPercent(Attackable unit, float energy) {
        while (unit.EnergyPercent > energy) {
            yield return null;
        }
    }

    protected IEnumerator WaitForUnitEnergyMorePercent(Attackable unit, float energy) {
        while (unit.EnergyPercent < energy) {
            yield return null;
        }
    }

    protected WeaponDrop DropWeapon(SpellKind spellKind, Vector3 whereToDrop, Transform prefab) {
        // Snaps the drop point to the nearest position on the local hero's graph, searching left.
        // It instantiates the prefab there, initialises it with the spell, and registers it on the
        // graph edge.
        var graphPos = The.Players.Local.HeroGraph.GetNearestPosition(whereToDrop, GraphDirection.Left);
        var tf = Instantiate(prefab, graphPos.GetGraphPosition(), Quaternion.identity) as Transform;
        var drop = tf.GetComponent<WeaponDrop>();
        drop.ManualStart(graphPos, spellKind);
        graphPos.Edge.AddObject(drop);
        return drop;
    }

    protected void SpawnWave(WaveInfo wave, float startDelay, int monsterCount, float delayBetweenMonsters, int? level = null) {
        StartCoroutine(SpawnWaveCoroutine(wave, startDelay, monsterCount, delayBetweenMonsters, level));
    }

    /// <summary>
    /// The level is resolved after the start delay. A zero delay between monsters spawns them all
    /// in the same frame.
    /// </summary>
    private IEnumerator SpawnWaveCoroutine(WaveInfo wave, float startDelay, int monsterCount, float delayBetweenMonsters, int? forceLevel) {
        yield return new WaitForSeconds(startDelay);
        int? level = GetMonsterWaveLevel(wave.Player.player, wave.MonsterKind, forceLevel);
        for (int i = 0; i < monsterCount; i++) {
            Spawn(wave.MonsterKind, wave.Player, null, false, level);
            if (delayBetweenMonsters > 0) {
                yield return Delay(delayBetweenMonsters);
            }
        }
    }

    protected YieldInstruction WaitForTierResearch(int tierNumber) {
        return StartCoroutine(WaitForTierResearching(tierNumber));
    }

    protected YieldInstruction WaitForUnitResearched(MonsterKind monsterKind) {
        return StartCoroutine(WaitForUnitResearchedCoroutine(monsterKind));
    }

    protected YieldInstruction WaitForUnitResearching(MonsterKind monsterKind) {
        return StartCoroutine(WaitForUnitResearchingCoroutine(monsterKind));
    }

    /// <summary>
    /// These research waits poll once per physics step.
    /// </summary>
    private IEnumerator WaitForUnitResearchedCoroutine(MonsterKind monsterKind) {
        while (!The.Players.Local.IsMonsterResearched(monsterKind)) {
            yield return new WaitForFixedUpdate();
        }
    }

    private IEnumerator WaitForUnitResearchingCoroutine(MonsterKind monsterKind) {
        while (!The.Players.Local.IsMonsterResearching(monsterKind)) {
            yield return new WaitForFixedUpdate();
        }
    }

    protected YieldInstruction WaitForSpellResearch(SpellKind spellKind) {
        return StartCoroutine(WaitForSpellResearching(spellKind));
    }

    private IEnumerator WaitForSpellResearching(SpellKind spellKind) {
        while (!The.Players.Local.IsSpellResearched(spellKind)) {
            yield return new WaitForFixedUpdate();
        }
    }

    private IEnumerator WaitForTierResearching(int tierNumber) {
        // Ends as soon as any tier research starts or the current tier reaches tierNumber.
        while (!The.Players.Local.IsTierReserching() && The.Players.Local.GetCurrentTier() < tierNumber) {
            yield return new WaitForFixedUpdate();
        }
    }

    protected YieldInstruction WaitForTier(int i) {
        return StartCoroutine(WaitForTierCoroutine(i));
    }

    private IEnumerator WaitForTierCoroutine(int i) {
        while (The.Players.Local.GetCurrentTier() < i) {
            yield return new WaitForFixedUpdate();
        }
    }

    protected IEnumerator WaitForAnyBuildingAtSlotOrQueued(BuildingSpawn slot) {
        // Ends when the slot has a building or its listener has something queued.
        while(slot.building == null && !slot.listener.IsAnythingInQueue()) {
            yield return null;
        }
    }

    protected IEnumerator WaitForBuildingDestructedAtSlot(BuildingSpawn slot) {
        while (slot.building != null) {
            yield return null;
        }
    }

    public IEnumerator CastSpellByHero(Monster hero, SpellKind spellKind) {
        var spell = hero.SpellContainer.Get(spellKind);
        if (spell == null) {
            yield break;
        }
        // Queues the spell, waits until it reaches Casting or Cooldown or the hero dies, then
        // toggles casting.
        hero.SpellContainer.Enqueue(spell);
        while (spell.spellState != SpellState.Casting && spell.spellState != SpellState.Cooldown && hero.IsAlive()) {
            yield return null;
        }
        spell.ToggleCast();
    }

    public virtual void OnGuiStart() {
    }

    protected void StartWaves() {
        // Waves start only if the current level has a wave config. The computer gets skirmish AI
        // when its campaign flag for this level index is at least 1. A respawning computer hero is
        // added when its campaign flag is positive.
        var waveConfig = WavesSetup.GetConfig(Session.CurrentLevel.Name);
        if (waveConfig != null) {
            The.gameLogic.waves.StartWaves(waveConfig);
        }
        if (CampaignAiSetup.ComputerSkirmishAiEnabled[Session.CurrentCampaignConfig.Campaign].GetIntValue(Session.CurrentLevel.Index) >= 1) {
            The.gameLogic.AddSkirmishAI(The.Players.Computer, new SkirmishConfig() {
                 WoodCrystalsRatio = Session.CurrentCampaignConfig.ComputerSkirmishWoodCrustalsRatio.GetValue(Session.CurrentLevel.Index),
                 InitialTier = CampaignAiSetup.ComputerSkirmishAiInitalTier[Session.CurrentCampaignConfig.Campaign].GetValue(Session.CurrentLevel.Index),
                 MaxAllowedTier = CampaignAiSetup.ComputerSkirmishAiMaxTier[Session.CurrentCampaignConfig.Campaign].GetValue(Session.CurrentLevel.Index),
            });
        }
        int computerHeroEnabled = CampaignAiSetup.ComputerHeroEnabled[Session.CurrentCampaignConfig.Campaign].GetIntValue(Session.CurrentLevel.Index);
        if (computerHeroEnabled > 0) {
            float interval = CampaignAiSetup.ComputerHeroRespawnInterval[Session.CurrentCampaignConfig.Campaign].GetValue(Session.CurrentLevel.Index);
            float startTime = CampaignAiSetup.ComputerHeroRespawnStartTime[Session.CurrentCampaignConfig.Campaign].GetValue(Session.CurrentLevel.Index);
            StartCoroutine(RespawnHero(The.Players.Computer, startTime, interval));
        }
    }

    protected IEnumerator RespawnHero(PlayerClass player, float startTime, float interval, bool ignoreMain = false) {
        if (startTime > 0) {
            yield return new WaitForSeconds(startTime);
        }
        while (true) {
            // Holds off spawning while cinematic mode is on.
            while (The.ui.CinematicMode) {
                yield return new WaitForSeconds(0.2f);
            }
            var hero = player.AddHero(null);
            yield return new WaitForSeconds(0.2f);
            // Waits until the hero is gone or dead. It also waits until spawning is allowed and,
            // unless ignoreMain is set, until the player has a main building.
            while ((hero != null && hero.IsAlive()) || (!ignoreMain && player.Main == null) || !The.gameLogic.IsSpawnAllowed(player)) {
                yield return null;
            }
            var t = new Timer(interval);
            // Shows the remaining respawn time only to the local player and only while the game
            // runs. The second argument is true under 3 seconds.
            while (!t.IsEnded()) {
                if (player == The.Players.Local) {
                    if (!The.gameLogic.GameEnded) {
                        The.ui.SetGoalTemp(string.Format(Localization.Localize("Respawn"), t.Left()), t.Left() < 3);
                    }
                }
                yield return null;
            }
            if (player == The.Players.Local) {
                The.ui.SetGoalTemp(string.Empty, true);
            }
        }
    }

    protected IEnumerator DefaultLoseCondition() {
        // Runs while resurrection is allowed, and resurrection stays allowed only while the local
        // main building stands. When the hero dies, it waits 2 seconds, then shows the resurrect
        // screen. It then waits for a choice or for the main building's loss.
        The.gameLogic.AllowRessurect = true;
        Session.SetResurrectMode(DefeatMode.None);
        while (The.gameLogic.AllowRessurect) {
            while (Monster.IsAlive(hero) && Building.IsAlive(The.Players.Local.Main)) {
                yield return null;
            }

            The.gameLogic.AllowRessurect = Building.IsAlive(The.Players.Local.Main);

            if (!Monster.IsAlive(hero)) {
                yield return new WaitForSeconds(2);
                The.gameLogic.ResurrectWindowCalled = true;
                The.gameLogic.gui.ShowRessurectScreen();

                // Keeps waiting for the player's choice, but stops if the main building falls
                // meanwhile.
                while (Session.RessurectMode == DefeatMode.None && The.gameLogic.AllowRessurect) {
                    The.gameLogic.AllowRessurect = Building.IsAlive(The.Players.Local.Main);
                    yield return null;
                }
                
                switch (Session.RessurectMode) {
                case DefeatMode.Resurrect:
                    SpawnHero(Player.Human, null);
                    // The new hero is moved 5 units along the player's default direction from the
                    // spawn point.
                    var pos = hero.graphTraveler.graph.GetShiftedPosition(hero.graphTraveler.graphPosition, hero.graphTraveler.player.DefaultDirection, 5.0f);
                    hero.graphTraveler.SetGraphPosition(pos);
                    The.ui.CameraFollowHero(hero, 6, 8);
                    The.gameLogic.gui.SkillPickPanelPrefab.ShowLevelUpParticles();
                    Session.SetResurrectMode(DefeatMode.None);
                    The.gameLogic.ResurrectWindowCalled = false;
                    break;
                case DefeatMode.HeroDeath:
                    Session.SetResurrectMode(DefeatMode.None);
                    Utils.ResetTimeScale();
                    yield break;
                case DefeatMode.Restart:
                    Session.SetResurrectMode(DefeatMode.None);
                    Utils.ResetTimeScale();
                    yield break;
                case DefeatMode.None:
                    // A None result with resurrection still allowed throws; None after the main
                    // building fell just ends the coroutine.
                    if (The.gameLogic.AllowRessurect) {
                        throw new System.Exception("case DefeatMode.None");
                    } else {
                        yield break;
                    }
                }
            } else {
                yield break;
            }
        }
    }

    protected IEnumerator SetNight(float fadeDuration, Color ambientColor) {
        // Fades in over fadeDuration by passing the timer's completion fraction; SetNightImmediate
        // passes 1 directly.
        var timer = new Timer(fadeDuration);
        while (!timer.IsEnded()) {
            The.gameLogic.SetNight(timer.GetCompletePercent(), ambientColor);
            yield return null;
        }
    }

    protected void SetNightImmediate(Color ambientColor) {
        The.gameLogic.SetNight(1, ambientColor);
    }

    protected void MoveAllMonstersToRight() {
        MoveAllMonstersTo(The.Players.Human.DefaultTarget, GraphDirection.Right);
    }

    protected void MoveAllMonstersToLeft() {
        MoveAllMonstersTo(The.Players.Human.DefaultSpawn, GraphDirection.Left);
    }

    protected void MoveAllMonstersTo(Node origin, GraphDirection direction) {
        PlayerClass pc = The.Players.Human;
        bool changed = false;
        Node node = origin;
        // Walks the node chain from origin in the given direction and sets every node that has
        // some human access to All. It stops at the first node with no edge that way.
        while (node != null) {
            if (node.HumanAccess != NodeAccess.None) {
                node.HumanAccess = NodeAccess.All;
                changed = true;
            }
            var edge = node.GetAnyEdge(direction);
            if (edge == null) {
                break;
            }
            node = edge.GetOther(node);
        }
        // The human graphs are rebuilt only if access changed. Then every human unit is sent
        // moving in the new default direction.
        if (changed) {
            pc.MobGraph.BuildGraph();
            pc.HeroGraph.BuildGraph();
        }
        pc.DefaultDirection = direction;
        foreach (Attackable unit in The.Cells.GetAllUnitsForPlayer(pc)) {
            unit.graphTraveler.StartMove(direction);
        }
    }

    protected static void StartMove(Monster monster, GraphDirection direction) {
        if (Monster.IsAlive(monster)) {
            monster.StartMove(direction);
        }
    }

    protected void Patrol(Monster monster, params Node[] nodes) {
        StartCoroutine(PatrolCoroutine(monster, nodes));
    }

    private IEnumerator PatrolCoroutine(Monster monster, params Node[] nodes) {
        while (true) {
            foreach (Node node in nodes) {
                monster.SetTargetNode(node);
                // Reissues the move every 1.5 seconds until the monster is within 0.1 of the node,
                // dies, or its AI leaves idle.
                while (true) {
                    monster.MoveToDefaultTarget();
                    float distance = Vector3.Distance(node.transform.position, monster.attackable.Position);
                    if (!Monster.IsAlive(monster) || distance < 0.1f || !monster.ai.IsIdle()) {
                        break;
                    }
                    yield return new WaitForSeconds(1.5f);
                }
                if (!Monster.IsAlive(monster)) {
                    yield break;
                }
                // A non-idle AI, for example one engaged elsewhere, ends the patrol for good after
                // clearing the target node.
                if (monster.ai.IsIdle() == false) {
                    monster.ClearTargetNode();
                    yield break;
                }
            }
        }
    }

    protected IEnumerator HealHeroWithMonster(Monster healer) {
        while (true) {
            // Each round waits for the hero to drop below half health and for the healer to have
            // over 35% energy, then casts DruidHeal. If either is dead, it waits for an Atara unit
            // to appear on the HumanAlly side.
            yield return new WaitForSeconds(1);
            if (Monster.IsAlive(hero)) {
                yield return StartCoroutine(WaitForUnitHpLessPercent(hero.attackable, 0.5f));
            }
            if (Monster.IsAlive(healer)) {
                yield return StartCoroutine(WaitForUnitEnergyMorePercent(healer.attackable, 0.35f));
            }
            if (Monster.IsAlive(healer) && Monster.IsAlive(hero)) {
                Spell spellHealOther = healer.SpellContainer.Get(SpellKind.DruidHeal);
                spellHealOther.Cast(hero.attackable, true, false);
                spellHealOther.AllowAction(null);
            } else {
                yield return StartCoroutine(WaitForUnitAppears(Player.HumanAlly, MonsterKind.Atara));
            }
        }
    }
}
