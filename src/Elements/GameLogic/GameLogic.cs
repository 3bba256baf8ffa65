/*
 * Runs one game scene's match from setup to quit. Awake finds or adds the scene's helper
 * components and builds the waypoint graph; when the scene has no linked waypoints, it lays out a
 * default line with two castles. It then registers everything with The and creates the players.
 * Start readies the slots and GUI, and StartGame then runs at once or, in a network game, waits
 * until NetworkLogic calls it. Once started, Update drives vision, a speed-hack check, per-player
 * upkeep and the pause key. Pauses form a stack that holds the time scale and UI status until the
 * last entry is popped. The class also spawns monsters, builds plain prefabs from Resources, drops
 * loot, and ends the game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameLogic : Script
{
    /// <summary>
    /// Half the length of the default castle-to-castle line along x. With the camera at x 20 and
    /// all waypoints at one x, the castles go to -30 and 70.
    /// </summary>
    private const float DefaultLineHalfWidth = 50f;
    /// <summary>
    /// Distance beyond the outermost waypoints at which the default castles are placed.
    /// </summary>
    private const float CastleMargin = 5f;
    /// <summary>
    /// Game time may run up to 1.5 times the expected amount, plus one second, before a speed hack
    /// is flagged.
    /// </summary>
    private const float SpeedHackTolerance = 1.5f;
    /// <summary>
    /// Real seconds covered by one speed-hack measurement window.
    /// </summary>
    private const float SpeedHackWindow = 10f;
    /// <summary>
    /// Highest time scale counted as expected; a higher Time.timeScale adds game time only at this
    /// rate.
    /// </summary>
    private const float MaxTimeScale = 4f;

    public List<PrefabConfig> prefabConfig = new List<PrefabConfig>();
    public Transform switchPrefab;
    public DroppedResource droppedResourcePrefab;
    public ArtifactObject artifactPrefab;
    public bool AllowAggro = true;

    internal GameGUI gui;
    internal CameraScroller cameraScroller;
    internal InputManager inputManager;
    internal SoundQueue soundQueue;
    internal Waves waves;
    internal BackgroundCamera BackgroundCamera;
    internal InvisibilityRegions invisibilityRegions = new InvisibilityRegions();
    /// <summary>
    /// FillRaceSounds gives every Race an entry, so a lookup by race finds one.
    /// </summary>
    internal Dictionary<Race, RacePrefabConfig> raceSoundsMap = new Dictionary<Race, RacePrefabConfig>();
    internal List<Slot> Slots = new List<Slot>();
    internal List<BuildingSpawn> buildingSpawns = new List<BuildingSpawn>();

    internal bool GameStarted;
    internal bool GameEnded;
    internal bool GameEndedWithCheats;
    internal bool PreWinCalled;
    internal bool ResurrectWindowCalled;
    internal bool AllowRessurect;
    internal bool AllowWaveSpells = true;
    internal FinishState finishState = FinishState.None;

    private NativeScenario scenario;
    /// <summary>
    /// Players whose spawns IsSpawnAllowed refuses; EndGame adds every player.
    /// </summary>
    private readonly HashSet<Player> disallowedSpawn = new HashSet<Player>();
    /// <summary>
    /// Holds at most one SkirmishAI component per player; AddSkirmishAI replaces any earlier one.
    /// </summary>
    private readonly Dictionary<PlayerClass, SkirmishAI> skirmishAIs = new Dictionary<PlayerClass, SkirmishAI>();
    /// <summary>
    /// Parallel to pauseBlocksGui: the entry at index i says whether the i-th pushed pause was
    /// manual. Both lists are pushed and popped together.
    /// </summary>
    private readonly List<bool> pauseStack = new List<bool>();
    private readonly List<bool> pauseBlocksGui = new List<bool>();
    /// <summary>
    /// The time scale in force when the first pause was pushed; it is restored when the stack
    /// empties.
    /// </summary>
    private float timeScaleBeforePause = 1f;
    /// <summary>
    /// The UI status saved by the first GUI-blocking pause, which switches the status to Popup.
    /// </summary>
    private UIStatus statusBeforePause = UIStatus.Normal;
    private int guiBlockingPauses;
    private float gameStartTime;
    /// <summary>
    /// Stays null while the match runs, so GetGameDuration measures up to the current time.
    /// </summary>
    private float? gameEndTime;
    /// <summary>
    /// Ambient light captured in Awake; SetNight blends away from it.
    /// </summary>
    private Color dayAmbientLight;

    /// <summary>
    /// Real time at which the current speed-hack window began.
    /// </summary>
    private float speedHackRealStart;
    /// <summary>
    /// Real time of the previous check, so each frame adds only its own elapsed time.
    /// </summary>
    private float speedHackRealLast;
    /// <summary>
    /// Game time at which the current window began.
    /// </summary>
    private float speedHackGameStart;
    /// <summary>
    /// Game seconds the window should have produced, summed frame by frame.
    /// </summary>
    private float speedHackExpected;
    /// <summary>
    /// Static, so it outlives this scene; once set, CheckSpeedHack stops measuring and WasHacked
    /// stays true.
    /// </summary>
    private static bool speedHackDetected;

    public static bool WasHacked
    {
        // Combines pint's own flag with the flag that CheckSpeedHack sets.
        get { return pint.WasHacked || speedHackDetected; }
    }

    public static bool UseCampaignProgress
    {
        get { return Session.GameType == GameType.Campaign; }
    }

    internal float GameTimeScale
    {
        // While paused, Time.timeScale is 0, so the scale from before the first pause is reported
        // instead.
        get { return pauseStack.Count > 0 ? timeScaleBeforePause : Time.timeScale; }
    }

    #region Start

    private void Awake()
    {
        GlobalSetup.CheckProjectSettings();
        // A scene launched without a session type is treated as a Dev game.
        if (Session.GameType == GameType.None)
            Session.GameType = GameType.Dev;
        // Each helper is reused if it is already on this object, otherwise added.
        soundQueue = GetComponent<SoundQueue>() ?? gameObject.AddComponent<SoundQueue>();
        inputManager = GetComponent<InputManager>() ?? gameObject.AddComponent<InputManager>();
        waves = GetComponent<Waves>() ?? gameObject.AddComponent<Waves>();
        if (GetComponent<ScreenManager>() == null)
            gameObject.AddComponent<ScreenManager>();
        if (GetComponent<AudioSource>() == null)
            gameObject.AddComponent<AudioSource>();
        BackgroundCamera = GetComponent<BackgroundCamera>() ?? gameObject.AddComponent<BackgroundCamera>();
        dayAmbientLight = RenderSettings.ambientLight;

        scenario = FindObjectOfType(typeof(NativeScenario)) as NativeScenario;
        gui = GetComponent<GameGUI>() ?? FindObjectOfType(typeof(GameGUI)) as GameGUI;
        var ui = GetComponent<UI>() ?? FindObjectOfType(typeof(UI)) as UI ?? gameObject.AddComponent<UI>();

        // Prefab configs assigned in the inspector take precedence; only when there are none are
        // all configs in the scene collected.
        if (prefabConfig.Count == 0)
        {
            foreach (PrefabConfig config in FindObjectsOfType(typeof(PrefabConfig)))
                prefabConfig.Add(config);
        }

        foreach (Slot slot in FindObjectsOfType(typeof(Slot)))
            Slots.Add(slot);
        foreach (BuildingSpawn spawn in FindObjectsOfType(typeof(BuildingSpawn)))
            buildingSpawns.Add(spawn);

        // The graph must exist before The.Set, which stores it. allGraph is built over every
        // waypoint.
        Graph graph = CreateGraph();
        var allGraph = new PlayerGraph(NodeKind.Waypoint);
        allGraph.BuildAllGraph(graph);

        var networkLogic = FindObjectOfType(typeof(NetworkLogic)) as NetworkLogic;
        if (networkLogic != null)
            networkLogic.logic = this;

        // The is filled and the players are created before the loop below reads The.Players.
        The.Set(this, networkLogic, prefabConfig, graph, allGraph, ui);
        The.CreatePlayers();
        // A network game's peers name a building or unit by its prefab's id (NetworkLogic.Start maps the prefab configs):
        // the plain prefabs, with their network views, of every building, of the units a network game allows and of the
        // races' heroes join them.
        if (networkLogic != null && NetworkLogic.IsNetworkGame())
            prefabConfig.Add(NetworkPlainPrefabs());

        foreach (var pair in The.Players.players)
        {
            try
            {
                // Only the local player gets switches, and only when switchPrefab is set. A
                // failure for one player is logged without stopping the others.
                graph.AddPlayer(pair.Value, pair.Value == The.Players.Local && switchPrefab != null, switchPrefab);
                pair.Value.Vision.ManualStart();
            }
            catch (Exception e)
            {
                Debug.LogError("Cannot create graph for player " + pair.Key + ": " + e.Message);
            }
        }

        FillRaceSounds();
        ui.ManualStart();
        cameraScroller = GetComponent<CameraScroller>() ?? gameObject.AddComponent<CameraScroller>();
        Utils.ResetTimeScale();
    }

    private void Start()
    {
        // Retried here in case the GameGUI was not found during Awake.
        if (gui == null)
            gui = FindObjectOfType(typeof(GameGUI)) as GameGUI;
        foreach (var slot in Slots)
            slot.ManualStart();

        if (gui != null)
        {
            gui.ManualStart();
            The.ui.OnGuiStarted();
        }

        // Outside network games, the initial buildings start here; a network game starts them in
        // StartGame.
        if (!NetworkLogic.IsNetworkGame())
            StartSlots();

        if (scenario != null)
            scenario.OnGuiStart();

        // In a network game, NetworkLogic.TryStartGame decides when StartGame runs.
        if (NetworkLogic.IsNetworkGame() && The.networkLogic != null)
            The.networkLogic.TryStartGame();
        else
            StartGame();
    }

    internal void StartGame()
    {
        // Guards against a second start, such as a repeated call from the network side.
        if (GameStarted)
            return;
        GameStarted = true;
        // A network game's peers build their initial buildings once the server has numbered the graph's nodes
        // (NetworkLogic.ServerStarted), since a building's configuring RPC names its node by that number.
        if (NetworkLogic.IsNetworkGame())
            StartSlots();
        gameStartTime = Time.time;
        gameEndTime = null;
        // Opens the first speed-hack window at the moment the game starts.
        speedHackRealStart = speedHackRealLast = Time.realtimeSinceStartup;
        speedHackGameStart = Time.time;
        speedHackExpected = 0;
        if (scenario != null && Session.GameType == GameType.Campaign && Session.CurrentLevel != null)
            scenario.OnStartLevel();
        // A skirmish's computer is played by the skirmish AI (its hero by the SkirmishHeroAI that PlayerClass.AddHero gives it).
        if (Session.GameType == GameType.Skirmish)
            AddSkirmishAI(The.Players.Computer, new SkirmishConfig());
    }

    /// <summary>
    /// Starts each slot's initial building. A slot that throws is logged, and the remaining slots
    /// still start.
    /// </summary>
    private void StartSlots()
    {
        foreach (var slot in Slots)
        {
            try
            {
                slot.ManualStart2();
            }
            catch (Exception e)
            {
                Debug.LogError("Cannot start slot " + slot.name + ": " + e);
            }
        }
    }

    /// <summary>
    /// Collects the scene's waypoint and camera nodes and fills in whatever is missing, then builds
    /// the Graph.
    /// </summary>
    private Graph CreateGraph()
    {
        var waypoints = new List<Node>();
        var cameraNodes = new List<Node>();
        foreach (Node node in FindObjectsOfType(typeof(Node)))
        {
            if (node.NodeKind == NodeKind.Waypoint)
                waypoints.Add(node);
            else if (node.NodeKind == NodeKind.Camera)
                cameraNodes.Add(node);
        }

        // The scene counts as having a map when any waypoint links onward. Otherwise every slot
        // becomes a waypoint and the nodes are linked into a single line.
        if (!waypoints.Exists(x => x.Next != null || x.Next2 != null))
        {
            foreach (var slot in Slots)
            {
                if (slot.GetComponent<Node>() == null)
                    waypoints.Add(slot.gameObject.AddComponent<Node>());
            }
            // Castles are made only when no building spawn already holds a main building.
            if (!buildingSpawns.Exists(x => x.InitialBuilding == BuildingRole.Main))
            {
                // No map in the scene: a line from castle to castle, the scenario's points on it where the scene put
                // them, or spread along it where the scene left them all in one place.
                Vector3 center = Camera.main != null ? new Vector3(Camera.main.transform.position.x, 0, 0) : Vector3.zero;
                Vector3 left = center - new Vector3(DefaultLineHalfWidth, 0, 0);
                Vector3 right = center + new Vector3(DefaultLineHalfWidth, 0, 0);
                // Spread-out waypoints keep their places, with the castles placed just beyond
                // them: waypoints at x 10 and 30 give castles at 5 and 35. With no waypoints,
                // Exists is false and the castles sit at the default line's ends.
                if (waypoints.Exists(x => x.position.x != waypoints[0].position.x))
                {
                    left = new Vector3(waypoints.Min(x => x.position.x) - CastleMargin, 0, 0);
                    right = new Vector3(waypoints.Max(x => x.position.x) + CastleMargin, 0, 0);
                }
                else
                {
                    // Stacked waypoints are spaced evenly between the ends. Three waypoints on the
                    // line -50 to 50 go to -25, 0 and 25.
                    for (int i = 0; i < waypoints.Count; i++)
                        waypoints[i].transform.position = Vector3.Lerp(left, right, (i + 1f) / (waypoints.Count + 1));
                }
                // The castles are added after the spreading, so they stay at the two ends.
                waypoints.Add(CreateCastle("HumanCastleNode", left, Player.Human));
                waypoints.Add(CreateCastle("ComputerCastleNode", right, Player.Computer));
            }
            LinkLine(waypoints);
        }

        // With fewer than two camera nodes, a pair is added at the leftmost and rightmost
        // waypoints, and all camera nodes are linked in x order.
        if (cameraNodes.Count < 2)
        {
            Node left = null;
            Node right = null;
            foreach (var node in waypoints)
            {
                if (left == null || node.position.x < left.position.x)
                    left = node;
                if (right == null || node.position.x > right.position.x)
                    right = node;
            }
            cameraNodes.Add(CreateNode("CameraLeft", left.position, NodeKind.Camera));
            cameraNodes.Add(CreateNode("CameraRight", right.position, NodeKind.Camera));
            LinkLine(cameraNodes);
        }

        var graph = new Graph();
        graph.BuildGraph();
        return graph;
    }

    private static Node CreateNode(string nodeName, Vector3 position, NodeKind kind)
    {
        var go = new GameObject(nodeName);
        go.transform.position = position;
        var node = go.AddComponent<Node>();
        node.NodeKind = kind;
        return node;
    }

    /// <summary>
    /// Registers the castle as a slot and a building spawn, so StartSlots builds it, and returns
    /// its new Node for the waypoint line.
    /// </summary>
    private Node CreateCastle(string nodeName, Vector3 position, Player player)
    {
        var spawn = MakeCastle(nodeName, position, player);
        Slots.Add(spawn.GetComponent<Slot>());
        buildingSpawns.Add(spawn);
        return spawn.gameObject.AddComponent<Node>();
    }

    // A player's castle: the main building on its slot, which no one builds on.
    internal static BuildingSpawn MakeCastle(string name, Vector3 position, Player player)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<Slot>();
        var spawn = go.AddComponent<BuildingSpawn>();
        spawn.InitialPlayer = player;
        spawn.InitialBuilding = BuildingRole.Main;
        // WhoCanBuild None and empty allowed lists keep players from building on the castle's
        // slot.
        spawn.WhoCanBuild = WhoCanBuildEnum.None;
        spawn.AllowedBuildings = new List<BuildingRole>();
        spawn.BuildingLevelLimit = new List<BuildingLevelLimit>();
        return spawn;
    }

    /// <summary>
    /// Sorts the nodes by x, then links each node to its right-hand neighbour. A node that already
    /// has Next is skipped, and so is a pair whose neighbour already points back. Unlinked nodes at
    /// x 0, 10 and 20 become 0→10→20.
    /// </summary>
    private static void LinkLine(List<Node> nodes)
    {
        nodes.Sort((a, b) => a.position.x.CompareTo(b.position.x));
        for (int i = 0; i + 1 < nodes.Count; i++)
        {
            if (nodes[i].Next == null && nodes[i + 1].Next != nodes[i])
                nodes[i].Next = nodes[i + 1];
        }
    }

    /// <summary>
    /// Takes the advisor configs from SoundsSetup; a later config for the same race overwrites an
    /// earlier one. Any race still missing gets a config whose sound pools are all empty.
    /// </summary>
    private void FillRaceSounds()
    {
        var soundsSetup = GetComponent<SoundsSetup>() ?? FindObjectOfType(typeof(SoundsSetup)) as SoundsSetup;
        if (soundsSetup != null && soundsSetup.Advisor != null)
        {
            foreach (var config in soundsSetup.Advisor)
                raceSoundsMap[config.race] = config;
        }
        foreach (Race race in Enum.GetValues(typeof(Race)))
        {
            if (!raceSoundsMap.ContainsKey(race))
            {
                raceSoundsMap[race] = new RacePrefabConfig
                {
                    race = race,
                    ConstructionComplete = new SoundPool(),
                    UpgradeComplete = new SoundPool(),
                    BuildingDestroyed = new SoundPool(),
                    CrystalDepleted = new SoundPool(),
                    WoodDepleted = new SoundPool(),
                    UnderAttack = new SoundPool(),
                    ResearchComplete = new SoundPool()
                };
            }
        }
    }

    #endregion

    #region Update

    private void Update()
    {
        // Only the GameLogic registered in The runs its update.
        if (The.gameLogic != this)
            return;

        // The UI and the invisibility regions update even before the game starts.
        if (The.ui != null && The.ui.enabled)
            The.ui.ManualUpdate();

        invisibilityRegions.Update();

        if (!GameStarted)
            return;

        UpdateVision();
        CheckSpeedHack();
        foreach (var pair in The.Players.players)
        {
            // Each player runs its hero and queued-spell upkeep once per frame.
            pair.Value.StopHeroIfNotMoved();
            pair.Value.CastQueuedSpells();
        }

        if (!GameEnded && cInput.GetKeyDown("Pause"))
        {
            // While any manual pause is on the stack, the key pops the top entry; otherwise it
            // pushes a manual pause that blocks the GUI.
            if (IsPausedManual())
                PopPause();
            else
                PushPause(true, true);
        }

        // Sets only the cheat flag; GameEnded is not set here.
        if (GlobalSetup.Cheats && !GameEnded && Utils.GetKeyDown(KeyCode.F10, true, true))
            GameEndedWithCheats = true;
    }

    /// <summary>
    /// Each living unit that has a player and a config reveals its VisionRange for its owner and
    /// for every friend of the owner. Each player's Vision then does its per-frame update.
    /// </summary>
    private void UpdateVision()
    {
        if (The.Players == null)
            return;
        foreach (var attackable in The.Cells.GetAllUnits())
        {
            if (!attackable.IsAlive() || attackable.player == null || attackable.config == null)
                continue;
            foreach (var pair in The.Players.players)
            {
                if (pair.Value == attackable.player || pair.Value.IsFriend(attackable.player))
                    pair.Value.Vision.UpdateVision(attackable.transform, attackable.config.VisionRange);
            }
        }
        foreach (var pair in The.Players.players)
            pair.Value.Vision.ManualUpdate();
    }

    /// <summary>
    /// Compares game time with real time over windows of at least 10 real seconds. Each frame adds
    /// its real elapsed time times the time scale (capped at 4) to the expected amount. At scale 2
    /// over 10 s, expected is 20 and the limit is 20 × 1.5 + 1 = 31, so 32 game seconds would set
    /// the flag.
    /// </summary>
    private void CheckSpeedHack()
    {
        // While checking is off, a hack is already found, or the game is paused, the window keeps
        // restarting, so paused time is never counted.
        if (!GlobalSetup.CheckSpeedHack || speedHackDetected || pauseStack.Count > 0)
        {
            speedHackRealStart = speedHackRealLast = Time.realtimeSinceStartup;
            speedHackGameStart = Time.time;
            speedHackExpected = 0;
            return;
        }
        float real = Time.realtimeSinceStartup - speedHackRealStart;
        speedHackExpected += (Time.realtimeSinceStartup - speedHackRealLast) * Mathf.Min(Time.timeScale, MaxTimeScale);
        speedHackRealLast = Time.realtimeSinceStartup;
        if (real < SpeedHackWindow)
            return;
        float passed = Time.time - speedHackGameStart;
        if (passed > speedHackExpected * SpeedHackTolerance + 1f)
        {
            speedHackDetected = true;
            Debug.LogError("Speed hack detected");
        }
        // After each full window, measurement starts again from the current moment.
        speedHackRealStart = Time.realtimeSinceStartup;
        speedHackGameStart = Time.time;
        speedHackExpected = 0;
    }

    #endregion

    #region Pause

    /// <summary>
    /// The first push saves and zeroes the time scale. The first GUI-blocking push saves the UI
    /// status and switches it to Popup. A manual push notifies the GUI.
    /// </summary>
    internal void PushPause(bool manual, bool blockGui)
    {
        if (pauseStack.Count == 0)
        {
            timeScaleBeforePause = Time.timeScale;
            Time.timeScale = 0;
        }
        pauseStack.Add(manual);
        if (blockGui)
        {
            if (guiBlockingPauses == 0 && The.ui != null)
            {
                statusBeforePause = The.ui.uiStatus;
                The.ui.uiStatus = UIStatus.Popup;
            }
            guiBlockingPauses++;
        }
        pauseBlocksGui.Add(blockGui);
        if (manual && gui != null)
            gui.OnPause();
    }

    /// <summary>
    /// Removes the most recently pushed entry. The UI status is restored only when the last
    /// GUI-blocking pause goes and the status is still Popup. OnUnpause fires only when no manual
    /// pause remains, and the time scale comes back only when the stack is empty.
    /// </summary>
    internal void PopPause()
    {
        if (pauseStack.Count == 0)
        {
            Debug.LogError("PopPause without PushPause");
            return;
        }
        int last = pauseStack.Count - 1;
        bool manual = pauseStack[last];
        bool blockGui = pauseBlocksGui[last];
        pauseStack.RemoveAt(last);
        pauseBlocksGui.RemoveAt(last);
        if (blockGui)
        {
            guiBlockingPauses--;
            if (guiBlockingPauses == 0 && The.ui != null && The.ui.uiStatus == UIStatus.Popup)
                The.ui.uiStatus = statusBeforePause;
        }
        if (manual && gui != null && !IsPausedManual())
            gui.OnUnpause();
        if (pauseStack.Count == 0)
            Time.timeScale = timeScaleBeforePause;
    }

    internal bool IsPausedManual()
    {
        return pauseStack.Contains(true);
    }

    #endregion

    #region Spawn

    /// <summary>
    /// Returns null when the game has ended, the player may not spawn, there is no prefab, or
    /// instantiation fails. Otherwise it configures the monster, its spells and its AI, in that
    /// order.
    /// </summary>
    internal Monster AddMonster(PlayerClass player, MonsterKind monsterKind, Node spawn = null, bool idle = false, int? level = null, bool checkAllowSpawn = true, bool manaImpact = true)
    {
        if (player == null || GameEnded)
            return null;
        if (checkAllowSpawn && !IsSpawnAllowed(player))
            return null;
        UnitPrefabConfig prefab = PrefabLibrary.GetMonsterPrefabConfig(monsterKind, true);
        if (prefab == null)
            return null;

        // The level is the explicit one if given, else the player's level for this kind, else 1.
        // It is then clamped to 1..max, so level 7 with a maximum of 5 becomes 5.
        int monsterLevel = level ?? (player.MonsterLevel.ContainsKey(monsterKind) ? (int)player.MonsterLevel[monsterKind] : 1);
        monsterLevel = Mathf.Clamp(monsterLevel, 1, Mathf.Max(1, MonstersSetup.GetMaxLevel(monsterKind)));
        MonsterLevelConfig config = MonstersSetup.GetMonsterLevelConfig(monsterKind, monsterLevel);
        // With manaImpact false, the level config's BuyCost is emptied before the monster is
        // configured with it.
        if (!manaImpact)
            config.BuyCost.Clear();

        Transform instance = NetworkLogic.NetworkInstantiate(prefab.transform);
        if (instance == null)
            return null;
        Monster monster = instance.GetComponent<Monster>();
        monster.attackable = monster.GetComponent<Attackable>();
        string monsterName = prefab.name + " " + player.Name;
        monster.ConfigureComponents(player, monsterKind, config, monsterName, monsterLevel, false, spawn, idle);
        if (NetworkLogic.IsNetworkGame())
        {
            monster.attackable.IsNetworkOwner = true; // the game that makes a unit plays it, the other follows
            // The RPC carries kind, level, name and offset so the peers configure their copy to
            // match.
            monster.networkView.RPC("ConfigureMonsterRPC", RPCMode.Others, player.NetworkPlayer, (int)monsterKind, monsterLevel, monsterName, monster.graphTraveler.offset, false);
        }

        monster.SpellContainer = new SpellContainer(monster.attackable, monster.animator, player);
        MonsterConfig monsterConfig = MonstersSetup.GetMonsterConfig(monsterKind, false);
        if (monsterConfig != null)
            monster.SpellContainer.AddSpells(monsterConfig.SpellConfig, monsterKind, monsterLevel, true, monsterLevel);

        // An AI already on the prefab is kept; otherwise a MobAI is added. Its references are
        // wired before ManualStart runs.
        AbstractAI ai = monster.GetComponent<AbstractAI>() ?? monster.gameObject.AddComponent<MobAI>();
        ai.ManualAwake();
        ai.monster = monster;
        ai.attackable = monster.attackable;
        ai.SpellContainer = monster.SpellContainer;
        ai.enabled = true;
        monster.ai = ai;
        monster.attackable.ai = ai;
        ai.ManualStart(idle);
        return monster;
    }

    /// <summary>
    /// Picks a level in this order. First, the scene's override curve for this campaign, player and
    /// kind, if it yields a value. Otherwise, the default curve at the session's difficulty, plus
    /// the session player's extra level for enemy sides. If that is still 0 or less, the player's
    /// own level for the kind is used. The result is clamped to 1..max: a curve value of 2 plus 1
    /// extra gives 3.
    /// </summary>
    internal int DetectMonsterLevel(Campaign campaign, Player player, MonsterKind monsterKind, int levelIndex)
    {
        int maxLevel = Mathf.Max(1, MonstersSetup.GetMaxLevel(monsterKind));
        Dictionary<Player, Dictionary<MonsterKind, nfloat>> overrides;
        Dictionary<MonsterKind, nfloat> overridesForPlayer;
        nfloat overrideCurve;
        if (DifficultyLevelsSetup.OvrrideMonsterLevelByScene.TryGetValue(campaign, out overrides)
            && overrides.TryGetValue(player, out overridesForPlayer)
            && overridesForPlayer.TryGetValue(monsterKind, out overrideCurve))
        {
            int? fixedLevel = overrideCurve.GetIntValue(levelIndex);
            if (fixedLevel.HasValue)
                return Mathf.Clamp(fixedLevel.Value, 1, maxLevel);
        }

        int result = 0;
        Dictionary<Player, lfloat> defaults;
        lfloat curve;
        if (DifficultyLevelsSetup.DefaultMonsterLevelByScene.TryGetValue(campaign, out defaults) && defaults.TryGetValue(player, out curve))
        {
            // Without a session player, the Normal difficulty is used.
            DifficultyLevel difficulty = Session.sessionPlayer != null ? Session.sessionPlayer.DifficultyLevel : DifficultyLevel.Normal;
            result = curve.GetIntValue(levelIndex, difficulty);
        }

        // These three players count as the enemy side that gets the extra level.
        bool enemySide = player == Player.Computer || player == Player.ComputerAlly || player == Player.AgainstAll;
        if (enemySide && Session.sessionPlayer != null)
            result += Session.sessionPlayer.GetMonsterAddLevel();

        if (result <= 0 && The.Players != null && The.Players.players.ContainsKey(player))
        {
            var playerClass = The.Players.GetPlayer(player);
            if (playerClass.MonsterLevel.ContainsKey(monsterKind))
                result = playerClass.MonsterLevel[monsterKind];
        }
        return Mathf.Clamp(result, 1, maxLevel);
    }

    internal void AllowSpawn(Player player)
    {
        disallowedSpawn.Remove(player);
    }

    internal void DisallowSpawn(Player player)
    {
        disallowedSpawn.Add(player);
    }

    internal bool IsSpawnAllowed(PlayerClass player)
    {
        return player != null && !GameEnded && !disallowedSpawn.Contains(player.player);
    }

    /// <summary>
    /// Returns the first living monster in the order The.Cells lists them, or null.
    /// </summary>
    internal Monster FindAnyMonster(Player player, MonsterKind monsterKind)
    {
        foreach (var attackable in The.Cells.FindAllMonsters(player, monsterKind))
        {
            if (attackable.IsAlive())
                return attackable.monster;
        }
        return null;
    }

    /// <summary>
    /// Scans every Building object in the scene on each call.
    /// </summary>
    internal Building FindAnyBuilding(Player player, BuildingRole role)
    {
        foreach (Building building in FindObjectsOfType(typeof(Building)))
        {
            if (Building.IsAlive(building) && building.buildingRole == role
                && building.attackable.player != null && building.attackable.player.player == player)
                return building;
        }
        return null;
    }

    /// <summary>
    /// Gathers the roles allowed on empty, enabled slots the local player may build on. Each role
    /// appears once, in first-seen order.
    /// </summary>
    internal List<BuildingRole> GetAllowedBuildingsFromSlots()
    {
        var result = new List<BuildingRole>();
        var local = The.Players.Local;
        foreach (var spawn in buildingSpawns)
        {
            if (spawn.building != null || !spawn.slot.Enabled || !spawn.IsAllowedToBuid(local) || spawn.AllowedBuildings == null)
                continue;
            foreach (var role in spawn.AllowedBuildings)
            {
                if (!result.Contains(role))
                    result.Add(role);
            }
        }
        return result;
    }

    /// <summary>
    /// Returns 0 without a player, a session player or a stored level. Otherwise returns the stored
    /// level capped at the setup's maximum.
    /// </summary>
    public static int GetBuildingMaxLevelForMission(BuildingKind buildingKind, PlayerClass player)
    {
        if (player == null || player.sessionPlayer == null)
            return 0;
        pint level;
        if (!player.sessionPlayer.BuildingLevel.TryGetValue(buildingKind, out level))
            return 0;
        return Mathf.Min(level, BuildingsSetup.GetMaxLevel(buildingKind));
    }

    public static int GetBuildingConstructionLevel(BuildingKind buildingKind, PlayerClass player)
    {
        int maxLevel = GetBuildingMaxLevelForMission(buildingKind, player);
        // A computer player in a campaign builds at the mission's maximum, at least 1: a maximum
        // of 3 gives 3, and 0 gives 1. Everyone else starts at 1.
        if (player != null && player.Control == PlayerControl.Computer && Session.GameType == GameType.Campaign)
            return Mathf.Max(1, maxLevel);
        return 1;
    }

    // A kind that the level's prefab configs lack gets a plain prefab from Resources with the components the game
    // configures (ConfigureComponents/ConfigureBuilding turn them on), registered in the prefab library.
    internal static UnitPrefabConfig AddPlainMonsterPrefab(MonsterKind monsterKind)
    {
        // A kind with no MonsterConfig gets no prefab.
        if (MonstersSetup.GetMonsterConfig(monsterKind, false) == null)
            return null;
        var prefab = (UnitPrefabConfig)Resources.Load("Monsters/" + monsterKind, typeof(UnitPrefabConfig));
        prefab.MonsterKind = monsterKind;
        // Added switched off; ConfigureComponents turns them on when a monster is configured.
        AddDisabled(prefab.gameObject, typeof(Monster), typeof(Attackable), typeof(GraphTraveler), typeof(HealthBar), typeof(MobAnimatorEmpty));
        AddToLibrary(config => config.Monsters.Add(prefab));
        return prefab;
    }

    internal static BuildingPrefabConfig AddPlainBuildingPrefab(BuildingKind buildingKind)
    {
        // The None kind gets no prefab.
        if (buildingKind == BuildingKind.None)
            return null;
        var prefab = (BuildingPrefabConfig)Resources.Load("Buildings/" + buildingKind, typeof(BuildingPrefabConfig));
        prefab.BuildingKind = buildingKind;
        AddDisabled(prefab.gameObject, typeof(Building), typeof(Attackable), typeof(GraphTraveler), typeof(HealthBar));
        AddToLibrary(config => config.Buildings.Add(prefab));
        return prefab;
    }

    // A hit's effect (blood, sparks): the game's Blood effect, which emits from the particle systems it holds.
    internal static DamageEffectPrefab AddPlainDamageEffectPrefab(DamageEffect damageEffect)
    {
        if (damageEffect == DamageEffect.None)
            return null;
        var prefab = (Blood)Resources.Load("DamageEffects/" + damageEffect, typeof(Blood));
        prefab.DamageEffect = damageEffect;
        AddToLibrary(config => config.DamageEffects.Add(prefab));
        return prefab;
    }

    // A spell's script is the class named after its kind (or kind + "Spell"); building units is a UnitBuildSpell, the
    // reloads a ReloadSpell; the units' plain attacks (melee, arrows, shots) are NormalAttack.
    internal static SpellPrefabConfig AddPlainSpellPrefab(SpellKind spellKind)
    {
        if (spellKind == SpellKind.None)
            return null;
        var assembly = typeof(Spell).Assembly;
        // Tries a class named exactly after the kind, then the kind with "Spell" appended.
        Type script = assembly.GetType(spellKind.ToString()) ?? assembly.GetType(spellKind + "Spell");
        if (script == null || script.IsAbstract || !typeof(Spell).IsAssignableFrom(script))
        {
            string name = spellKind.ToString();
            // BuildUnitOnSlot is tested before BuildUnit because names of the first kind also
            // start with the second.
            script = name.StartsWith("BuildUnitOnSlot") ? typeof(UnitBuildOnSlotSpell)
                : name.StartsWith("BuildUnit") ? typeof(UnitBuildNormalSpell)
                : name.EndsWith("Reload") ? typeof(ReloadSpell)
                : typeof(NormalAttack);
        }
        var prefab = (SpellPrefabConfig)Resources.Load("Spells/" + spellKind, typeof(SpellPrefabConfig));
        prefab.SpellKind = spellKind;
        // A prefab that already carries a Spell keeps it, and the chosen script is not added.
        if (prefab.GetComponent<Spell>() == null)
            prefab.gameObject.AddComponent(script);
        AddPlainPrefabs(prefab.GetComponent<Spell>(), spellKind);
        AddToLibrary(config => config.Spells.Add(prefab));
        return prefab;
    }

    /// <summary>
    /// Builds a config holding every building kind except None, every mob any network mode allows,
    /// and every campaign's starting hero.
    /// </summary>
    private static PrefabConfig NetworkPlainPrefabs()
    {
        var config = NewPrefabConfig();
        foreach (BuildingKind kind in Enum.GetValues(typeof(BuildingKind)))
            if (kind != BuildingKind.None)
                config.Buildings.Add(PrefabLibrary.GetBuildingPrefabConfig(kind));
        foreach (var mobs in MultiplayerSetup.AllowedMobs.Values)
            foreach (var kind in mobs.Keys)
                config.Monsters.Add(PrefabLibrary.GetMonsterPrefabConfig(kind));
        foreach (var campaign in CampaignSetup.Campaigns.Values)
            if (campaign.InitialHumanPlayer != null)
                config.Monsters.Add(PrefabLibrary.GetMonsterPrefabConfig(campaign.InitialHumanPlayer.HeroMonster));
        // Every collected building and monster prefab gets a NetworkView if it lacks one.
        foreach (var prefab in config.Buildings.Cast<Component>().Concat(config.Monsters.Cast<Component>()))
            if (prefab.GetComponent<NetworkView>() == null)
                prefab.gameObject.AddComponent<NetworkView>();
        return config;
    }

    // The prefabs a spell's prefab refers to (the buff it puts on its target, its aim marker, its explosion): plain ones
    // from Resources, as for the spell itself. A script's prefab carries the script, as does one named after a script (the
    // Earthquake's EarthquakeScript; a grenade spell's grenade is its GrenadeScript or SmokeGrenadeScript).
    private static void AddPlainPrefabs(Spell spell, SpellKind spellKind)
    {
        foreach (var field in spell.GetType().GetFields())
        {
            Type type = field.FieldType;
            // Skips abstract types, fields that hold neither a GameObject nor a Component, and
            // fields already set.
            if (type.IsAbstract || !(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) || field.GetValue(spell) as UnityEngine.Object != null)
                continue;
            // A grenadePrefab is named after the spell class with Spell replaced by Script, so
            // GrenadeSpell looks for GrenadeScript.
            string name = field.Name == "grenadePrefab" ? spell.GetType().Name.Replace("Spell", "Script") : field.Name;
            // MonoBehaviour types are loaded directly as that type. Other types are loaded as a
            // GameObject, and the field gets either the object itself or its component of the
            // field's type, which is added if missing.
            if (typeof(MonoBehaviour).IsAssignableFrom(type))
                field.SetValue(spell, Resources.Load("Spells/" + spellKind + "/" + name, type));
            else
            {
                var prefab = (GameObject)Resources.Load("Spells/" + spellKind + "/" + name, typeof(GameObject));
                field.SetValue(spell, type == typeof(GameObject) ? (object)prefab : prefab.GetComponent(type) ?? prefab.AddComponent(type));
            }
        }
    }

    private static void AddDisabled(GameObject prefab, params Type[] components)
    {
        foreach (var type in components)
        {
            // Components that are not Behaviours are added but cannot be switched off.
            var component = (prefab.GetComponent(type) ?? prefab.AddComponent(type)) as Behaviour;
            if (component != null)
                component.enabled = false;
        }
    }

    // Hands plain prefabs to the PrefabLibrary through a throwaway PrefabConfig that holds them.
    private static void AddToLibrary(Action<PrefabConfig> add)
    {
        var config = NewPrefabConfig();
        add(config);
        PrefabLibrary.Add(new List<PrefabConfig> { config });
        Destroy(config.gameObject);
    }

    private static PrefabConfig NewPrefabConfig()
    {
        // Every list starts empty rather than null, so the add actions and the PrefabLibrary can
        // use them directly.
        var config = new GameObject("PlainPrefabs").AddComponent<PrefabConfig>();
        config.Spells = new List<SpellPrefabConfig>();
        config.Buildings = new List<BuildingPrefabConfig>();
        config.Monsters = new List<UnitPrefabConfig>();
        config.Monsters3D = new List<UnitPrefabConfig>();
        config.DamageEffects = new List<DamageEffectPrefab>();
        config.DialogFaces = new List<Texture2D>();
        config.Popups = new List<IngamePopup>();
        config.MusicTracks = new List<MusicConfig>();
        return config;
    }

    #endregion

    #region Skirmish AI

    /// <summary>
    /// Replaces any skirmish AI the player already has.
    /// </summary>
    internal void AddSkirmishAI(PlayerClass player, SkirmishConfig config)
    {
        if (player == null)
            return;
        RemoveSkimishAI(player);
        var ai = gameObject.AddComponent<SkirmishAI>();
        skirmishAIs[player] = ai;
        ai.ManualStart(player, config);
    }

    internal void RemoveSkimishAI(PlayerClass player)
    {
        SkirmishAI ai;
        // The entry is removed even when its component is already destroyed.
        if (player == null || !skirmishAIs.TryGetValue(player, out ai))
            return;
        skirmishAIs.Remove(player);
        if (ai != null)
        {
            ai.StopAllCoroutines();
            Destroy(ai);
        }
    }

    #endregion

    #region Resources and artifacts

    /// <summary>
    /// Nothing is dropped for a non-positive amount or after the game ends. Without a prefab or an
    /// edge, the amount goes straight to the local player.
    /// </summary>
    internal void DropResource(ResourceType resourceType, int amount, GraphPosition graphPosition, int index)
    {
        if (amount <= 0 || GameEnded)
            return;
        var resources = new GameResources();
        resources[resourceType] = amount;
        if (droppedResourcePrefab == null || graphPosition.Edge == null)
        {
            if (The.Players.Local != null)
                The.Players.Local.Increase(resources);
            return;
        }
        var drop = (DroppedResource)Instantiate(droppedResourcePrefab, graphPosition.GetGraphPosition(), Quaternion.identity);
        drop.ManualStart(resources, graphPosition, resourceType, index);
        graphPosition.Edge.AddObject(drop);
    }

    /// <summary>
    /// Only the local player's collection triggers the GUI notice.
    /// </summary>
    internal void CollectResource(PlayerClass walker, DroppedResource resource, GameResources resources)
    {
        if (walker == null || resource == null)
            return;
        resource.CollectResource(walker, resources);
        if (gui != null && walker == The.Players.Local)
            gui.NotifyResourcesGathered();
    }

    /// <summary>
    /// The local player collects every uncollected drop in the scene. A drop destroyed by
    /// collecting is taken off its edge.
    /// </summary>
    public static void CollectAllResources()
    {
        if (The.Players == null || The.Players.Local == null)
            return;
        foreach (AbstractDroppedResource resource in FindObjectsOfType(typeof(AbstractDroppedResource)))
        {
            if (resource.collected)
                continue;
            if (resource.Collect(The.Players.Local) == WalkResult.Destroyed && resource.GraphPosition.Edge != null)
                resource.GraphPosition.Edge.RemoveObject(resource);
        }
    }

    /// <summary>
    /// Each entry rolls separately, with a chance taken from its curve at the level index (1 with
    /// no current level). A value of 0.25 drops the artifact when the roll is below 0.25.
    /// </summary>
    internal void TryDropArtifacts(Dictionary<ArtifactKind, lfloat> drops, GraphPosition graphPosition, int index)
    {
        if (drops == null || artifactPrefab == null || Session.sessionPlayer == null || graphPosition.Edge == null || GameEnded)
            return;
        int levelIndex = Session.CurrentLevel != null ? Session.CurrentLevel.Index : 1;
        foreach (var pair in drops)
        {
            if (UnityEngine.Random.Range(0f, 1f) >= pair.Value.GetValue(levelIndex))
                continue;
            var config = ArtifactsSetup.Artifacts.ContainsKey(pair.Key) ? ArtifactsSetup.Artifacts[pair.Key] : null;
            // The artifact level comes from the shop curve, at least 1, or 1 when there is no
            // config.
            int artifactLevel = config != null && config.ShopArtifactLevel != null ? Mathf.Max(1, config.ShopArtifactLevel.GetIntValue(levelIndex)) : 1;
            Artifact artifact = Session.sessionPlayer.CreateArtifact(pair.Key, artifactLevel);
            var drop = (ArtifactObject)Instantiate(artifactPrefab, graphPosition.GetGraphPosition(), Quaternion.identity);
            drop.ManualStart(artifact, graphPosition, index);
            graphPosition.Edge.AddObject(drop);
            // Successive drops get successive indices.
            index++;
        }
    }

    #endregion

    #region Visibility and night

    internal void AddInvisibleRegion(Vector3 position, float radius, float duration, float fadeWidth)
    {
        invisibilityRegions.Add(position, radius, duration, fadeWidth);
    }

    /// <summary>
    /// Checks in order: a dead target or missing player is hidden; the player's own and friendly
    /// units are visible; caster and target inside one invisibility region see each other. For the
    /// local player, the target's own visibility decides. For other players, their vision must
    /// reach the target and the target must not be fully faded.
    /// </summary>
    internal bool IsVisible(PlayerClass player, Attackable target, Attackable caster)
    {
        if (!Attackable.IsAlive(target) || player == null)
            return false;
        if (target.player == player || player.IsFriend(target.player))
            return true;
        if (caster != null && invisibilityRegions.IsInSameRegion(caster.Position, target.Position))
            return true;
        if (player == The.Players.Local)
            return target.IsVisible();
        return player.Vision.IsVisible(target.Position) && invisibilityRegions.GetVisibleK(target.Position) > 0.0001f;
    }

    /// <summary>
    /// The percent is clamped to 0..1: 0 keeps day light, 1 gives ambientColor, and 0.5 is halfway
    /// between them.
    /// </summary>
    internal void SetNight(float percent, Color ambientColor)
    {
        RenderSettings.ambientLight = Color.Lerp(dayAmbientLight, ambientColor, Mathf.Clamp01(percent));
    }

    #endregion

    #region End

    /// <summary>
    /// Returns 0 before the start, then the time from start to end, or to now while the game runs.
    /// </summary>
    internal float GetGameDuration()
    {
        if (!GameStarted)
            return 0;
        return (gameEndTime ?? Time.time) - gameStartTime;
    }

    internal void SetEndGameTime()
    {
        gameEndTime = Time.time;
    }

    /// <summary>
    /// Runs only once. It records the finish and end time, shuts off wave spells and resurrection,
    /// and removes every skirmish AI. It also blocks every player's spawns, computes statistics,
    /// and stops the waves.
    /// </summary>
    internal void EndGame(FinishState state)
    {
        if (GameEnded)
            return;
        finishState = state;
        SetEndGameTime();
        GameEnded = true;
        AllowWaveSpells = false;
        AllowRessurect = false;
        // Iterates over a copy because RemoveSkimishAI changes the dictionary.
        foreach (var player in new List<PlayerClass>(skirmishAIs.Keys))
            RemoveSkimishAI(player);
        if (The.Players != null)
        {
            foreach (var pair in The.Players.players)
            {
                disallowedSpawn.Add(pair.Key);
                pair.Value.CalculateStatistics();
            }
        }
        if (waves != null)
            waves.StopAllCoroutines();
        if (The.ui != null)
            The.ui.ClearGoal();
    }

    /// <summary>
    /// Clears all pauses first, so leftover entries cannot hold back the time scale. It then ends
    /// the game if it is still running and, when registered in The, clears the players.
    /// </summary>
    internal void OnQuit()
    {
        pauseStack.Clear();
        pauseBlocksGui.Clear();
        guiBlockingPauses = 0;
        Utils.ResetTimeScale();
        // A network game's player who quits loses it: NetworkLogic.OnQuit tells the server, which names the winner.
        if (!GameEnded && NetworkLogic.IsNetworkGame() && The.networkLogic != null)
            The.networkLogic.OnQuit();
        if (!GameEnded)
            EndGame(FinishState.None);
        if (The.gameLogic == this)
        {
            if (The.Players != null)
                The.Players.Clear();
            The.OnGameEnd();
        }
    }

    private void OnDestroy()
    {
        // Only the instance registered in The runs quit handling when destroyed.
        if (The.gameLogic == this)
            OnQuit();
    }

    #endregion
}

/// <summary>
/// Each LateUpdate drops destroyed dialog clouds and turns the rest to match the camera's rotation.
/// </summary>
public class BackgroundCamera : MonoBehaviour
{
    internal List<DialogCloud> dialogs = new List<DialogCloud>();

    private void LateUpdate()
    {
        dialogs.RemoveAll(x => x == null);
        if (The.camera == null)
            return;
        foreach (var dialog in dialogs)
            dialog.transform.rotation = The.camera.transform.rotation;
    }
}

/// <summary>
/// Timed regions measured along x only. A unit near a region's center is hidden from outsiders,
/// with visibility fading back in over a band beyond the radius.
/// </summary>
public class InvisibilityRegions
{
    private class Region
    {
        public Vector3 Center;
        public float Radius;
        public float Fade;
        public float Expire;
    }

    private readonly List<Region> regions = new List<Region>();

    public void Add(Vector3 center, float radius, float duration, float fade)
    {
        // Fade is at least 0.01 so GetVisibleK never divides by zero. Expire is the absolute time
        // at which the region ends.
        regions.Add(new Region { Center = center, Radius = radius, Fade = Mathf.Max(0.01f, fade), Expire = Time.time + duration });
    }

    public void Update()
    {
        regions.RemoveAll(x => x.Expire <= Time.time);
    }

    /// <summary>
    /// Returns 1 for fully visible and 0 for hidden, taking the lowest value over all regions. With
    /// radius 5 and fade 2, x distance 6 gives (6 − 5) / 2 = 0.5; distances of 5 or less give 0,
    /// and 7 or more give 1.
    /// </summary>
    public float GetVisibleK(Vector3 position)
    {
        float result = 1f;
        foreach (var region in regions)
        {
            float distance = Mathf.Abs(position.x - region.Center.x);
            result = Mathf.Min(result, Mathf.Clamp01((distance - region.Radius) / region.Fade));
        }
        return result;
    }

    /// <summary>
    /// True when both points lie within the radius of the same region, by x distance alone.
    /// </summary>
    public bool IsInSameRegion(Vector3 a, Vector3 b)
    {
        foreach (var region in regions)
        {
            if (Mathf.Abs(a.x - region.Center.x) <= region.Radius && Mathf.Abs(b.x - region.Center.x) <= region.Radius)
                return true;
        }
        return false;
    }
}
