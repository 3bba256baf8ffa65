// Start (from the repository; the game writes PlayerPrefs.txt into the current folder, hence the empty one):
//   dotnet run --project stubs/GameServer -- --port 8090 &
//   cd "$(mktemp -d)" && dotnet run --project "$OLDPWD/host" -- server=http://127.0.0.1:8090/ partner=mda --wait 300 --click SkipButton --wait 900 --click Singleplayer --wait 100 --click HumanCampaign --wait 100 --key Space --wait 100 --key Space --wait 300 --list
// It goes Logo -> Loader (intro comic: Skip) -> MainMenu (partner mda, the developer's site: without its page no login,
// so after the 8 s auth timeout the menu opens offline) -> Singleplayer -> campaign choice (HumanCampaign, free for a
// new profile) -> Loading ("press any key") -> level01comix -> Loading -> level01, whose Level01Scenario starts.
// A new profile meets the upgrade screen only once a level is done (SessionPlayer.LoadUpgradeScreenOrNextLevel).
// Without partner= the game takes PartnerSetup's default DevelopersWidget, which needs a case in PaymentSystemFactory.
//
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
        // CustomLocalization first: its Awake hands the ProjectConfig to GlobalSetup, which AssetBundleLoader.Awake reads (the project's script order).
        { "Logo", new[] { UiRoot, new[] { "Localization", "CustomLocalization" }, new[] { "Logo", "ScreenManager", "LogoScene" }, new[] { "AssetBundleLoader", "AssetBundleLoader" } } },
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

    // What a scene's objects hold beyond the game's components and placeholders, set after FillSerializedFields.
    static readonly Dictionary<string, Action<GameObject>> Setup = new Dictionary<string, Action<GameObject>>
    {
        { "Loader", LoadingLabels },
        { "Loading", LoadingLabels },
        { "LoadingVersus", LoadingLabels },
        { "MainMenu", MenuButtons },
    };

    // The main menu's button prefabs: an NGUI image button with its sprite, collider and label (MainMenu.AddButton uses them).
    static void MenuButtons(GameObject root)
    {
        foreach (var menu in root.GetComponents<MainMenu>())
            if (menu.ButtonPanelPrefab != null)
                foreach (var button in new[] { menu.ButtonPanelPrefab.buttonPrefab, menu.ButtonPanelPrefab.bigButtonPrefab })
                    if (button != null && button.GetComponent<UIImageButton>() == null)
                    {
                        var go = button.gameObject;
                        go.AddComponent<BoxCollider>().size = new Vector3(300, 60, 0);
                        go.AddComponent<UIImageButton>().target = Child(go, "Background").AddComponent<UISprite>();
                        Child(go, "Label").AddComponent<UILabel>();
                    }
        foreach (var menu in root.GetComponents<MainMenu>())
            if (menu.campaignSelectionScreenPrefab == null || menu.campaignSelectionScreenPrefab.GetComponent<CampaignSelectionScreen>() == null)
            {
                if (menu.campaignSelectionScreenPrefab != null) Object.DestroyImmediate(menu.campaignSelectionScreenPrefab);
                menu.campaignSelectionScreenPrefab = CampaignSelectionPrefab();
            }
    }

    // A level's comic scene: its ComixRunner shows the level's comic prefab (the Comix class named after the level, e.g. Level01Comixx).
    static void LevelComix(GameObject root, string level)
    {
        string prefix = char.ToUpperInvariant(level[0]) + level.Substring(1) + "Comix";
        var type = Game.GetTypes().FirstOrDefault(t => typeof(Comix).IsAssignableFrom(t) && t.Name.StartsWith(prefix, StringComparison.Ordinal));
        foreach (var runner in root.GetComponents<ComixRunner>())
            if (type != null)
            {
                if (runner.comixPrefab != null) Object.DestroyImmediate(runner.comixPrefab.gameObject);
                runner.comixPrefab = (Comix)Resources.Load(type.Name, type);
            }
    }

    // The campaign choice popup prefab: per campaign a button (collider off until the campaign is enabled) holding the
    // Texture with its Label (the campaign's name), Stars, Completed, ComingSoon and Button that CampaignSelectionScreen sets.
    static GameObject CampaignSelectionPrefab()
    {
        var screen = (CampaignSelectionScreen)Resources.Load("CampaignSelectionScreen", typeof(CampaignSelectionScreen));
        foreach (var campaign in new[] { screen.campaign1, screen.campaign2, screen.campaign3 })
        {
            campaign.AddComponent<BoxCollider>().enabled = false;
            campaign.AddComponent<UIImageButton>().target = Child(campaign, "Background").AddComponent<UISprite>();
            var texture = Child(campaign, "Texture");
            texture.AddComponent<UITexture>();
            var label = Child(texture, "Label");
            label.AddComponent<UILabel>();
            label.AddComponent<UILocalize>();
            Child(texture, "Stars").AddComponent<UILabel>();
            foreach (var hidden in new[] { "Stars", "Completed", "ComingSoon", "Button" })
                (texture.transform.FindChild(hidden) ?? Child(texture, hidden).transform).gameObject.SetActive(false);
        }
        return screen.gameObject;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    // The loading screen's labels are NGUI labels (LoadingCommon writes the download progress into DownloadingLabel's UILabel).
    static void LoadingLabels(GameObject root)
    {
        foreach (var loading in root.GetComponents<LoadingCommon>())
            foreach (var label in new[] { loading.LoadingLabel, loading.DownloadingLabel })
                if (label != null && label.GetComponent<UILabel>() == null) label.AddComponent<UILabel>();
    }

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
                var comix = t.GetField("ComixScene")?.GetValue(level) as string;
                if (!string.IsNullOrEmpty(comix) && !All.ContainsKey(comix))
                {
                    All[comix] = new[] { UiRoot, new[] { "Comix", "ScreenManager", "ComixRunner" } };
                    Setup[comix] = root => LevelComix(root, scene);
                }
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
                var component = go.GetComponent(type) ?? go.AddComponent(type);
                PlayerLoop.FillSerializedFields(component);
                ProjectAssets.Refer(component);
            }
            Action<GameObject> setup;
            if (Setup.TryGetValue(scene, out setup)) setup(go);
            made.Add(go);
        }
        foreach (var go in made) go.SetActive(true);
    }

}

// The project's assets that scene objects refer to, which a placeholder can't stand for.
public static class ProjectAssets
{
    // The ProjectConfig prefab (Resources/ProjectConfig, which GlobalSetup.CheckProjectSettings also loads): the settings
    // the player was built with. The host is a standalone player: every scene is in the build, none streams from bundles.
    public static readonly ProjectConfig Config = MakeConfig();

    static ProjectConfig MakeConfig()
    {
        var prefab = (Transform)Resources.Load("ProjectConfig", typeof(Transform));
        var config = prefab.gameObject.GetComponent<ProjectConfig>() ?? prefab.gameObject.AddComponent<ProjectConfig>();
        config.Version = "1.0";
        config.LastBuildVersion = 1;
        config.LastBuildMachine = "host";
        config.LastBuildUser = "host";
        config.BuildDate = "";
        config.Languages = new List<Language> { Language.English, Language.Russian, Language.Chinese, Language.Latvian };
        config.Flags = BuildFlags.None;
        config.MaxQuality = Quality.Fantastic;
        config.TargetPlatform = BuildTargetGroupDaldeRio.Standalone;
        config.BundleID = "";
        return config;
    }

    // Points a scene component's references to project assets at them: the ProjectConfig prefab; the prefabs (fields named
    // ...Prefab, which the code instantiates) as assets, not as live scene objects, so that only their copies run; and the
    // localization's language files (one TextAsset per language of the config, named after it; their texts are not here).
    public static void Refer(Component component)
    {
        foreach (var field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            if (field.FieldType == typeof(ProjectConfig)) field.SetValue(component, Config);
            else if (field.Name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase) && !field.FieldType.IsAbstract
                     && (field.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(field.FieldType)))
            {
                var placeholder = field.GetValue(component) as Object;
                var asset = Resources.Load(component.GetType().Name + "." + field.Name, field.FieldType);
                if (asset == null) continue;
                if (placeholder != null) Object.DestroyImmediate(placeholder is Component ? ((Component)placeholder).gameObject : placeholder);
                field.SetValue(component, asset);
            }
        var localization = component as Localization;
        if (localization != null)
            localization.languages = Config.Languages.Select(l => new TextAsset("") { name = l.ToString() }).ToArray();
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
