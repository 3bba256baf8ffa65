// The skirmish and network maps (MultiplayerSetup.ScenesSets and RandomScenes): each a level scene with the
// NetworkScenario, which plays a skirmish against the computer's AI or a network game, and the NetworkLogic (with its
// network view) that a network game's scene holds. The scenes are not written: the host lays out each map's slots
// and castles.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    // Each map's slots on the human's half of the line from the player's castle (left) to the computer's (right), which
    // get theirs mirrored: R a resource slot (wood or crystal generator) near the castle, T a forward slot (defence
    // tower or rally point). The castles stand a little beyond the outermost slots. A map not listed (AllYouNeedGreen,
    // Cooperative) is laid out as AllYouNeed.
    static readonly Dictionary<string, string> Maps = new Dictionary<string, string>
    {
        { "AllYouNeed", "R -40 R -34 R -28 T -16" },
        { "AppleOfDiscord", "R -36 R -30 T -20 T -8" },
        { "Small", "R -26 R -20 T -10" },
        { "Large", "R -60 R -54 R -48 R -42 T -28 T -14" },
    };

    // The game's MultiplayerSetup (internal to the game's assembly) names the maps. Read once the first scene has
    // started the game's localization: MultiplayerSetup's type initializer localizes its names, and a Localization
    // asked for before the Logo's CustomLocalization wakes would be NGUI's plain one, kept in its place.
    static void AddMultiplayerMaps()
    {
        if (All.ContainsKey("AllYouNeed")) return;
        var setup = Game.GetType("MultiplayerSetup");
        var sets = (Dictionary<MultiplayerKind, string[]>)setup.GetField("ScenesSets").GetValue(null);
        foreach (var map in sets.Values.SelectMany(x => x).Concat((string[])setup.GetField("RandomScenes").GetValue(null)).Distinct())
        {
            if (All.ContainsKey(map)) continue;
            var roots = Level("NetworkScenario").ToList();
            roots.Insert(roots.FindIndex(root => root[0] == "GameLogic"), new[] { "NetworkLogic", "NetworkLogic" }); // found by GameLogic.Awake
            All[map] = roots.ToArray();
            string layout;
            if (!Maps.TryGetValue(map, out layout)) layout = Maps["AllYouNeed"];
            Setup[map] = root => MapScene(root, layout);
        }
        PlayerLoop.SceneNames = All.Keys.ToList();
    }

    // The map's slots and castles, each with the network view that a network game's slots and nodes send through.
    static void MapScene(GameObject root, string layout)
    {
        LevelScene(root);
        if (root.GetComponent<NetworkLogic>() != null && root.GetComponent<NetworkView>() == null)
            root.AddComponent<NetworkView>();
        if (root.GetComponent<NativeScenario>() == null) return;
        var items = layout.Split(' ');
        float castle = 0;
        for (int i = 0; i + 1 < items.Length; i += 2)
        {
            float x = float.Parse(items[i + 1]);
            castle = Mathf.Min(castle, x - 5);
            var roles = items[i] == "R" ? new[] { BuildingRole.WoodGenerator, BuildingRole.CrystalGenerator } : new[] { BuildingRole.DefenseTower, BuildingRole.RallyPoint };
            MapSlot(root, "HumanSlot" + i / 2, x, WhoCanBuildEnum.Human, roles);
            MapSlot(root, "ComputerSlot" + i / 2, -x, WhoCanBuildEnum.Computer, roles);
        }
        MapSlot(root, "HumanCastle", castle, WhoCanBuildEnum.None).InitialPlayer = Player.Human;
        MapSlot(root, "ComputerCastle", -castle, WhoCanBuildEnum.None).InitialPlayer = Player.Computer;
        // The camera's way from castle to castle, its nodes numbered by the server as the others (Node.SyncronizeId).
        var left = Child(root, "CameraLeft");
        var right = Child(root, "CameraRight");
        left.transform.position = new Vector3(castle, 0, 0);
        right.transform.position = new Vector3(-castle, 0, 0);
        foreach (var end in new[] { left, right })
        {
            end.AddComponent<NetworkView>();
            end.AddComponent<Node>().NodeKind = NodeKind.Camera;
        }
        left.GetComponent<Node>().Next = right.GetComponent<Node>();
    }

    // A slot: a castle where no role is given, else a slot where its side may build those roles.
    static BuildingSpawn MapSlot(GameObject root, string name, float x, WhoCanBuildEnum side, params BuildingRole[] roles)
    {
        var slot = Child(root, name);
        slot.transform.position = new Vector3(x, 0, 0);
        slot.AddComponent<Slot>();
        slot.AddComponent<NetworkView>();
        var spawn = slot.AddComponent<BuildingSpawn>();
        PlayerLoop.FillSerializedFields(spawn);
        spawn.WhoCanBuild = side;
        spawn.AllowedBuildings.AddRange(roles);
        if (roles.Length == 0) spawn.InitialBuilding = BuildingRole.Main;
        return spawn;
    }

    // The versus screen that LoadingVersus shows: its two players' buttons, each with its rating label sized to its text.
    static void VersusParts(GameObject root)
    {
        foreach (var loading in root.GetComponents<LoadingVersus>())
        {
            FillInside(loading.versusScreen);
            foreach (var player in new[] { loading.versusScreen.LeftPlayer, loading.versusScreen.RightPlayer })
                Path(player.RatingLabel.transform, "", typeof(LabelSizeListener));
        }
    }
}
