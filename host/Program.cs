// The host that does Unity's part for the game's scripts: it registers the scenes (their root objects and the
// game's components on them, since the scenes themselves are not written), loads the first scene and runs the
// player loop. Game arguments (name=value) reach the game through the command line, as Unity's do.
// Host arguments, run in order:  --frames N (run N frames; default: until Application.Quit)  --wait N
// --click TEXT (a UI object by its label text or name)  --key KEYCODE  --list (the clickable objects now on screen)
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Scenes
{
    public const string First = "Logo";
    static readonly Assembly Game = Assembly.Load("Assembly-CSharp");

    // Each scene: its root objects, each with the game's components that the code expects to find there.
    static readonly Dictionary<string, string[][]> All = new Dictionary<string, string[][]>
    {
        { "Logo", new[] { UiRoot, new[] { "Logo", "ScreenManager", "LogoScene" }, new[] { "AssetBundleLoader", "AssetBundleLoader" }, new[] { "Localization", "CustomLocalization" } } },
        { "Loader", new[] { UiRoot, new[] { "Loader", "ScreenManager", "LoaderUI" } } },
        { "Loading", new[] { UiRoot, new[] { "Loading", "ScreenManager", "Loading" } } },
        { "LoadingVersus", new[] { UiRoot, new[] { "LoadingVersus", "ScreenManager", "LoadingVersus" } } },
        { "MainMenu", new[] { UiRoot, new[] { "IntegrationService", "IntegrationService" }, new[] { "MainMenu", "ScreenManager", "Multiplayer", "AdditiveLoader", "MainMenu" } } },
        { "MainMenuAdditive", new string[0][] },
        { "UpgradeScreen", new[] { UiRoot, new[] { "UpgradeScreen", "ScreenManager", "UpgradeScreen" } } },
        { "Multiplayer", new[] { UiRoot, new[] { "Multiplayer", "ScreenManager", "Multiplayer" } } },
        { "StarringComixScene", new[] { UiRoot, new[] { "StarringComix", "StarringComix" } } },
        { "Benchmark2", Level("BenchmarkScenario") },
        { "AllUnits", Level("AllUnitsScenario") },
        { "BotWars2", Level("BotWars2Scenario") },
        { "StabilityTest", Level("StabilityTestScenario") },
        { "RamTest", Level("RamTestScenario") },
    };

    static string[] UiRoot => new[] { "UI Root", "UIRoot", "GuiBasePrefabs" };

    static string[][] Level(string scenario) => new[] { UiRoot, new[] { "Scenario", scenario }, new[] { "GameLogic", "GameLogic" }, new[] { "GameGUI", "GameGUI" } };

    // Registers the scenes with the Unity stand-in's player loop.
    public static void Register()
    {
        AddCampaignLevels();
        PlayerLoop.SceneNames = All.Keys.ToList();
        PlayerLoop.SceneLoader = Load;
    }

    // Every campaign level's scene, with its scenario class, from the game's CampaignSetup.
    static void AddCampaignLevels()
    {
        var campaigns = Game.GetType("CampaignSetup")?.GetField("Campaigns")?.GetValue(null) as System.Collections.IDictionary;
        if (campaigns == null) return;
        foreach (var campaign in campaigns.Values)
            foreach (var level in (System.Collections.IEnumerable)campaign.GetType().GetField("Levels").GetValue(campaign))
            {
                var t = level.GetType();
                var scene = t.GetField("Scene")?.GetValue(level) as string;
                var scenario = t.GetProperty("ScenarioType")?.GetValue(level) as Type;
                if (scene != null && scenario != null && !All.ContainsKey(scene)) All[scene] = Level(scenario.Name);
            }
    }

    public static void Load(string scene)
    {
        string[][] roots;
        if (!All.TryGetValue(scene, out roots)) { Debug.LogError("[host] no such scene: " + scene); return; }
        Console.WriteLine("[host] scene " + scene);
        var made = new List<GameObject>();
        foreach (var root in roots)
        {
            if (root[0] == "UI Root" && Object.FindObjectOfType(typeof(UIRoot)) != null) continue;
            var go = new GameObject(root[0]);
            go.SetActive(false);
            foreach (var name in root.Skip(1))
            {
                var type = Game.GetType(name) ?? typeof(UIRoot).Assembly.GetType(name);
                if (type == null) { Debug.LogError("[host] scene " + scene + ": no component " + name + " in the build"); continue; }
                PlayerLoop.FillSerializedFields(go.GetComponent(type) ?? go.AddComponent(type));
            }
            made.Add(go);
        }
        foreach (var go in made) go.SetActive(true);
    }

}

static class Program
{
    static int Main(string[] args)
    {
        Scenes.Register();
        PlayerLoop.LoadFirstScene(Scenes.First);
        bool ranFrames = false;
        for (int i = 0; i < args.Length; i++)
        {
            string value = i + 1 < args.Length ? args[i + 1] : "";
            switch (args[i])
            {
                case "--frames": case "--wait": PlayerLoop.RunFrames(int.Parse(value)); i++; ranFrames = true; break;
                case "--click": Click(value); i++; break;
                case "--key": Press((KeyCode)Enum.Parse(typeof(KeyCode), value, true)); i++; break;
                case "--list": foreach (var line in Clickables()) Console.WriteLine("[host] clickable: " + line); break;
            }
            if (PlayerLoop.QuitRequested) break;
        }
        if (!ranFrames) PlayerLoop.RunUntilQuit(int.MaxValue);
        Console.WriteLine("[host] stopped at frame " + Time.frameCount + " in scene " + Application.loadedLevelName);
        return 0;
    }

    static IEnumerable<GameObject> Active() =>
        Object.FindObjectsOfType(typeof(Transform)).Cast<Transform>().Select(t => t.gameObject).Where(g => g.activeInHierarchy);

    static bool Receives(GameObject go) =>
        go.GetComponents<MonoBehaviour>().Any(c => c is UIEventListener || c.GetType().GetMethod("OnClick", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null);

    static string Label(GameObject go) =>
        string.Join(" ", go.GetComponentsInChildren<UILabel>().Where(l => !string.IsNullOrEmpty(l.text)).Select(l => l.text));

    static IEnumerable<string> Clickables() =>
        Active().Where(Receives).Select(g => g.name + (Label(g).Length > 0 ? " \"" + Label(g) + "\"" : ""));

    static void Click(string text)
    {
        var hit = Active().Where(Receives).FirstOrDefault(g => string.Equals(g.name, text, StringComparison.OrdinalIgnoreCase))
               ?? Active().Where(Receives).FirstOrDefault(g => Label(g).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        if (hit == null) { Console.WriteLine("[host] nothing to click named \"" + text + "\""); return; }
        Console.WriteLine("[host] click " + hit.name);
        UICamera.Click(hit);
        PlayerLoop.RunFrames(1);
    }

    static void Press(KeyCode key)
    {
        Console.WriteLine("[host] key " + key);
        Input.SetKey(key, true);
        PlayerLoop.RunFrames(1);
        Input.SetKey(key, false);
        PlayerLoop.RunFrames(1);
    }
}
