// A campaign level's scene as its scenario finds it: where the scenario's points stand on the way between the castles,
// and the objects it looks up by name or field beside them (the level scenes are not written).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class Scenes
{
    // The player's own points from beside its castle (GameLogic.CreateGraph puts the castles 5 beyond the outermost
    // points), a few steps apart; the scenario's other points out of the hero's reach at the start.
    const float OwnStart = -70f, OwnSpacing = 5f, Reach = 30f, CastleMargin = 5f;

    // The scenario's points (its Node, BuildingSpawn and Slot fields, lists too): the player's own beside its castle (the
    // hero's spawn, then its slots, where only the player builds), the others spread evenly over the rest of the way to
    // the computer's castle in the order the scenario declares them. A level whose script needs other places lists them
    // in Layouts: its x for each point it names (a list's points 2 apart), and ComputerCastle where the scene has the
    // way go on beyond the computer's castle (where the scenario's epilogue takes the hero): the castles then stand in
    // the scene.
    static void LayOut(NativeScenario scenario)
    {
        var points = new List<KeyValuePair<string, Component>>();
        foreach (var field in scenario.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            var value = field.GetValue(scenario);
            foreach (var point in value as IList ?? new[] { value })
                if (point is Node || point is Spawn || point is Slot) points.Add(new KeyValuePair<string, Component>(field.Name, (Component)point));
        }
        var listed = Listed(scenario);
        var placed = new HashSet<Transform>();
        var own = points.Where(p => p.Key == "HeroSpawn")
            .Concat(points.Where(p => p.Value is BuildingSpawn && IsOwn((BuildingSpawn)p.Value)))
            .Where(p => placed.Add(p.Value.transform)).ToList();
        var rest = points.Where(p => placed.Add(p.Value.transform)).ToList();
        for (int i = 0; i < own.Count; i++)
        {
            own[i].Value.transform.position = new Vector3(OwnStart + OwnSpacing * i, 0, 0);
            if (own[i].Value is BuildingSpawn) ((BuildingSpawn)own[i].Value).WhoCanBuild = WhoCanBuildEnum.Human;
        }
        float start = OwnStart + OwnSpacing * (own.Count - 1) + Reach, end = -OwnStart;
        float castle;
        if (listed.TryGetValue("ComputerCastle", out castle))
        {
            end = castle - CastleMargin;
            GameLogic.MakeCastle("HumanCastle", new Vector3(OwnStart - CastleMargin, 0, 0), Player.Human);
            GameLogic.MakeCastle("ComputerCastle", new Vector3(castle, 0, 0), Player.Computer);
        }
        for (int i = 0; i < rest.Count; i++)
            rest[i].Value.transform.position = new Vector3(rest.Count == 1 ? end : start + (end - start) * i / (rest.Count - 1), 0, 0);
        foreach (var pair in listed)
        {
            var named = points.Where(p => p.Key == pair.Key).ToList();
            for (int k = 0; k < named.Count; k++)
                named[k].Value.transform.position = new Vector3(pair.Value + 2 * k, 0, 0);
        }
    }

    static Dictionary<string, float> Listed(NativeScenario scenario)
    {
        string layout;
        var listed = new Dictionary<string, float>();
        var items = Layouts.TryGetValue(scenario.GetType().Name, out layout) ? layout.Split(' ') : new string[0];
        for (int i = 0; i + 1 < items.Length; i += 2)
            listed[items[i]] = float.Parse(items[i + 1]);
        return listed;
    }

    // A slot the player builds on, or one holding the player's building from the start.
    static bool IsOwn(BuildingSpawn spawn) =>
        spawn.InitialPlayer == Player.Human || spawn.InitialBuilding == BuildingRole.None && spawn.InitialBuildingExact == BuildingKind.None;

    // Where a level's scene puts the scenario's points on the way from the player's castle (left) to the computer's
    // (right), as its tutorial walks them; a level not listed has its points laid out by the rule above.
    static readonly Dictionary<string, string> Layouts = new Dictionary<string, string>
    {
        { "Level01Scenario", "HeroSpawn -42 LumbermillPoint -32 SecondLumbermillPoint -20 girlsStopPoint -14 ShootTraningPoint -6 AntMove -2 ShootTraningSpawnPoint 8 ShootTraningSpawnPoint2 10 IdleAnts 24 IdleArchers 32" },
        // After the win the hero walks right to this slot, beyond the computer's castle.
        { "Level04scenario", "ComputerCastle 62 BuildingSpawn 70" },
        // After the win the hero walks right, beyond the computer's castle, to meet Charlie (at MeetingPoint) by the
        // Disenergizer; the UFO comes from further on; the camera then shows that end of the way too.
        { "Level03scenario", "ComputerCastle 45 MeetingPoint 48 DisenergizerSpawn 52 UFOSpawn 60 AdditionalCameraNode 62" },
        // The little girl comes to the hero and follows him before the intro's dialog starts.
        { "Level05scenario", "GirlSpawn -62" },
        // The hero walks to the soldier and meets him at MonsterSpawn, in the intro.
        { "Level12scenario", "SoldierSpawn -30 MonsterSpawn -32" },
        // The girl comes to the hero and follows him in the intro.
        { "Nature16Scenario", "GirlPoint -62" },
    };

    // What a scenario finds in its scene: its points laid out, and beside them the objects it refers to. A Monster field
    // is one the scenario spawns (the scene holds none); a building spawn named after a cage holds the neutral cage the
    // scenario's prisoners sit in.
    static void LevelObjects(NativeScenario scenario)
    {
        foreach (var field in scenario.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            var value = field.GetValue(scenario) as Component;
            if (value is Monster)
            {
                Object.DestroyImmediate(value.gameObject);
                field.SetValue(scenario, null);
            }
            var spawn = value as BuildingSpawn;
            if (spawn != null && field.Name.StartsWith("Cage"))
            {
                spawn.InitialBuildingExact = BuildingKind.Cage;
                spawn.InitialPlayer = Player.Neutral;
            }
        }
        System.Action<NativeScenario> objects;
        if (Objects.TryGetValue(scenario.GetType().Name, out objects)) objects(scenario);
        LayOut(scenario);
    }

    // A level's own objects: the buildings that stand from the start, the objects its scenario finds by name.
    static readonly Dictionary<string, System.Action<NativeScenario>> Objects = new Dictionary<string, System.Action<NativeScenario>>
    {
        // The player's lumbermill stands from the start (its upgrade is hinted at), the slot beside it is empty. The
        // camera's way ends at the computer's castle until the epilogue makes AdditionalCameraNode, beyond it, a camera node.
        { "Level03scenario", s =>
            {
                Holds(Field<BuildingSpawn>(s, "BuildingSpawnFirst"), BuildingRole.WoodGenerator);
                var end = Field<Node>(s, "AdditionalCameraNode");
                end.NodeKind = NodeKind.Other;
                var left = Child(s.gameObject, "CameraLeft").AddComponent<Node>();
                var right = Child(s.gameObject, "CameraRight").AddComponent<Node>();
                left.NodeKind = right.NodeKind = NodeKind.Camera;
                left.transform.position = new Vector3(OwnStart - CastleMargin, 0, 0);
                right.transform.position = new Vector3(Listed(s)["ComputerCastle"], 0, 0);
                left.Next = right;
                right.Next = end;
            } },
        // The building the destroy tutorial has the player tear down, to build a lumbermill in its place.
        { "Level04scenario", s => Holds(Field<BuildingSpawn>(s, "DestroyBuildingTutorialSpawn"), BuildingRole.WoodGenerator) },
        // The ants hang above their drop points (AntP01..06) until the hero reaches the trap.
        { "Level07scenario", s => { for (int i = 1; i <= 6; i++) Child(Field<Node>(s, "AntP0" + i).gameObject, "AntSpawn" + i).transform.localPosition = Vector3.up * 8; } },
        // The two cages stand where the hero meets the first prisoner (MeetingPoint) and at SpawnPoint10.
        { "Nature02Scenario", s => { OnSlot(s, "MeetingPoint", "CageSlot1"); OnSlot(s, "SpawnPoint10", "CageSlot2"); } },
        // The crew comes on a ship (its TweenPosition sails it when the scenario plays it) and gets off at OffShipPoint1..6.
        { "Nature20Scenario", s =>
            {
                var ship = new GameObject("Ship");
                ship.AddComponent<TweenPosition>().enabled = false;
                for (int i = 1; i <= 6; i++) Field<Node>(s, "OffShipPoint" + i).transform.parent = ship.transform;
            } },
    };

    // The player's building stands on the spawn from the start.
    static void Holds(BuildingSpawn spawn, BuildingRole building)
    {
        spawn.InitialBuilding = building;
        spawn.InitialPlayer = Player.Human;
    }

    // The scenario's point is the node on its building spawn's own slot.
    static void OnSlot(NativeScenario scenario, string point, string spawn)
    {
        Object.DestroyImmediate(Field<Node>(scenario, point).gameObject);
        scenario.GetType().GetField(point).SetValue(scenario, Field<BuildingSpawn>(scenario, spawn).gameObject.AddComponent<Node>());
    }

    static T Field<T>(NativeScenario scenario, string name) => (T)scenario.GetType().GetField(name).GetValue(scenario);
}
