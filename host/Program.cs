// Start (from the repository; the game writes PlayerPrefs.txt into the current folder, hence the empty one): the README's
// command, which starts the game-server stand-in on 8090 and runs this host with server=http://127.0.0.1:8090/ and its steps.
// What each step shows ("[host] scene X" when a scene loads, "[host] clickable: ..." for each --list):
//   --wait 300             Logo, then Loader with the intro comic ("Loaded files.txt"), its pages 1-8 loaded as the scenes
//                          InitialComix1..8; left alone, it plays to its end (near frame 9200) and loads MainMenu by itself.
//   --click SkipButton     skips the intro comic: MainMenu (logged twice) and MainMenuAdditive.
//   --wait 900 --list      the partner (PartnerSetup's default, DevelopersWidget, whose cheats payment service answers
//                          unpaid) signs in against the server stand-in ("Authorized!"; a new player has no save: the
//                          server's 404 NoSavesFound); the menu's buttons: Singleplayer, Skirmish, Profile, Multiplayer, Options;
//                          the header's lives and rubies counters (host/Wealth.cs: ResourceListenerLife "Max", ...Ruby "10");
//                          the day's bonus that the sign-in answer brings (DailyBonusPopup, left open).
//   --click Singleplayer   the campaign choice popup; --click HumanCampaign (free for a new profile) picks campaign1:
//                          "Loading scene level01comix", the Loading scene ("press any key").
//   --key Space --wait 100 --list   level01comix: the Level01Comixx comic shows its pages, frames and bubbles one by one
//                          (SkipButton and NextButton on screen); --click SkipButton skips to the level.
//   --wait 1900 --list     "Loading scene level01", the Loading scene, then level01: GameLogic starts the HUD (the
//                          BottomPanel with its ability buttons: steamshot, revogirl, healing ...), the Level01Scenario
//                          spawns the hero, who walks to the lumbermill's slot in its intro cinematic; the slots' build
//                          buttons (lumbermill-building-icon16 in .../LumbermillPoint/...), the tutorial's dialog cloud.
//   --click "LumbermillPoint lumbermill"   the lumbermill is built (the tutorial speeds it up); --click revogirl researches
//                          Revo girls, the second builds one; she walks right and stops at the second slot, where
//                          --click "SecondLumbermillPoint lumbermill" builds the second lumbermill; --click revogirl another girl.
//   --hold RightArrow 400  the hero, let go, walks right to the shooting lesson; ants come; --hold Alpha1 800 shoots them
//                          (a bullet a shot); --key F1 sends girls; --hold RightArrow 600 --hold Alpha1 1500 walks on
//                          and shoots at the computer's castle, which falls: "Saved to server hash:...".
//   --wait 600 --list      the victory screen (rewardButton ...); --click rewardButton: the Loading scene, then
//                          UpgradeScreen: the unlock panel's units tab over the campaign's world map; --click toMapButton
//                          shows the map's level buttons (LevelButton2, ...); --click LevelButton2, --click normalButton
//                          (the difficulty) loads level02, whose scenario plays its intro (the hero walks to his
//                          lumbermill's slot) and asks for the lumbermill (its build button, Nica's dialog).
//
// The host that does Unity's part for the game's scripts: it registers the scenes (their root objects and the
// game's components on them, since the scenes themselves are not written), loads the first scene and runs the
// player loop. Game arguments (name=value) reach the game through the command line, as Unity's do.
// Host arguments, run in order:  --frames N (run N frames; default: until Application.Quit)  --wait N
// --click TEXT (a UI object by its name, label text, or words in its name, text, icons and parents; an OnGUI control;
// a localization key stands for its text too)
// --key KEYCODE[+KEYCODE...]  --hold KEYCODE[+KEYCODE...] N (held for N frames)  --type TEXT (see host/Input.cs)
// --list (the clickable objects now on screen, the OnGUI controls, the text lists, the other labels)  --send OBJECT METHOD VALUE and
// --until TEXT N (host/Page.cs: the web page's SendMessage; frames at the game's pace until TEXT is on screen)
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class Scenes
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
        { "UpgradeScreen", new[] { UiRoot, new[] { "UpgradeScreen", "ScreenManager", "Multiplayer", "UpgradeScreen" } } },
        { "Multiplayer", new[] { UiRoot, new[] { "Multiplayer", "ScreenManager", "Multiplayer" } } },
        { "StarringComixScene", new[] { UiRoot, new[] { "StarringComix", "ScreenManager", "ComixRunner" } } },
        { "FinalScreen", new[] { UiRoot, new[] { "FinalScreen", "FinalScreen" } } },
        { "Benchmark2", Level("BenchmarkScenario") },
        { "AllUnits", Level("AllUnitsScenario") },
        { "BotWars2", Level("BotWars2Scenario") },
        { "StabilityTest", Level("StabilityTestScenario") },
        { "RamTest", Level("RamTestScenario") },
    };

    // What a scene's objects hold beyond the game's components and placeholders, set after FillSerializedFields.
    static readonly Dictionary<string, Action<GameObject>> Setup = new Dictionary<string, Action<GameObject>>
    {
        { "Logo", LogoShown },
        { "Loader", root => { LoadingLabels(root); IntroComix(root); } },
        { "Loading", LoadingLabels },
        { "LoadingVersus", root => { LoadingLabels(root); VersusParts(root); } },
        { "MainMenu", root => { MenuButtons(root); MergeDialogParts(root); MenuHeader(root); } },
        { "UpgradeScreen", UpgradeScreenPrefabs },
        { "StarringComixScene", StarringComixPrefab },
        { "FinalScreen", FinalScreenParts },
    };

    // The main menu's button prefabs: an NGUI image button with its sprite, collider and label (MainMenu.AddButton uses them),
    // whose UILocalize (Utils.Localize sets its key) shows it again in the language the selector switches to.
    static void MenuButtons(GameObject root)
    {
        MenuParts(root);
        foreach (var menu in root.GetComponents<MainMenu>())
            if (menu.ButtonPanelPrefab != null)
                foreach (var button in new[] { menu.ButtonPanelPrefab.buttonPrefab, menu.ButtonPanelPrefab.bigButtonPrefab })
                    if (button != null && button.GetComponent<UIImageButton>() == null)
                    {
                        var go = button.gameObject;
                        go.AddComponent<BoxCollider>().size = new Vector3(300, 60, 0);
                        go.AddComponent<UIImageButton>().target = Child(go, "Background").AddComponent<UISprite>();
                        Child(go, "Label").AddComponent<UILabel>().gameObject.AddComponent<UILocalize>();
                    }
        // The friend list's own prefabs (its friend buttons, its chat window) stay prefabs; the chat log is a label.
        foreach (var menu in root.GetComponents<MainMenu>())
            if (menu.friendListPrefab != null)
            {
                FillInside(menu.friendListPrefab);
                FriendListParts(menu.friendListPrefab);
                ChatWindowParts(menu.friendListPrefab.chatWindowPrefab);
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
        var type = ComixType(char.ToUpperInvariant(level[0]) + level.Substring(1) + "Comix");
        foreach (var runner in root.GetComponents<ComixRunner>())
            if (type != null)
            {
                if (runner.comixPrefab != null) Object.DestroyImmediate(runner.comixPrefab.gameObject);
                runner.comixPrefab = ComixPrefab(type);
            }
    }

    // A comic's pages, frames and speech bubbles, by default as many as the level comics' scripts show (up to page 2,
    // frame 9, bubble 9): children of the comic that its script shows one by one (as PopupTests builds Level01Comixx).
    // Its pages are not named Page1..Page8: the intro comic finds the pages it loads by those names (InitialComixPaged.FindPage).
    static void ComixParts(Comix comix, int pages = 3, int frames = 10, int bubbles = 10)
    {
        if (comix.pages.Count > 0) return;
        comix.frames.Clear();
        comix.bubbles.Clear();
        for (int i = 0; i < Math.Max(pages, Math.Max(frames, bubbles)); i++)
        {
            if (i < pages) comix.pages.Add(Child(comix.gameObject, "ComixPage" + i).AddComponent<ComixPage>());
            if (i < frames) comix.frames.Add(Child(comix.gameObject, "Frame" + i).transform);
            if (i < bubbles) comix.bubbles.Add(Child(comix.gameObject, "Bubble" + i));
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

    // The upgrade screen's prefabs: the world map (made from the WorldMap script, with the campaigns' maps) and the unlock
    // panel, their game components inside filled (three levels deep) and the children that their code looks up by name.
    static void UpgradeScreenPrefabs(GameObject root)
    {
        MenuParts(root);
        foreach (var screen in root.GetComponents<UpgradeScreen>())
        {
            if (screen.WorldMapPrefab == null || screen.WorldMapPrefab.GetComponent<WorldMap>() == null)
            {
                if (screen.WorldMapPrefab != null) Object.DestroyImmediate(screen.WorldMapPrefab.gameObject);
                screen.WorldMapPrefab = WorldMapPrefab().transform;
            }
            var panel = screen.WindowPanelUnlockPrefab;
            FillInside(panel);
            HeroTabParts(panel);
            Path(panel.MoneyPanel, "Bank", typeof(BoxCollider));
            WealthCounters(panel.MoneyPanel, UpgradeWealth);
            Path(panel.transform, "WindowBg");
            foreach (var button in new DefaultUnlockButton[] { panel.UnitUnlockButtonPrefab, panel.SpellUnlockButtonPrefab, panel.BuildingUnlockButtonPrefab })
            {
                Path(button.transform, "", typeof(BoxCollider), typeof(UIButtonScale));
                Path(button.transform, "TextureGameObject/Texture", typeof(UISprite));
            }
            Path(panel.SpellUnlockButtonPrefab.transform, "SpellDescr", typeof(UILabel));
            foreach (var label in new[] { "OtherIcons/LabelWood", "OtherIcons/LabelCrystal", "OtherIcons/LabelHealth", "OtherIcons/LabelTime", "DescrBottom" })
                Path(panel.BuildingUnlockButtonPrefab.transform, label, typeof(UILabel));
            foreach (var button in new[] { panel.heroButton, panel.buildButton, panel.levelsButton, panel.unlocksButton, panel.equipmentButton, panel.menuButton, panel.toMapButton, panel.nextButton, panel.prevButton })
            {
                Path(button.transform, "", typeof(BoxCollider));
                Path(button.transform, "Background", typeof(UISprite));
            }
        }
    }

    static WorldMap WorldMapPrefab()
    {
        var map = (WorldMap)Resources.Load("WorldMap", typeof(WorldMap));
        if (map.HumanMap.transform.FindChild("LevelButtons") != null) return map;
        FillInside(map);
        FriendListParts(map.friendList);
        Path(map.draggablePanel.transform, "", typeof(UIPanel));
        ChatWindowParts(map.friendList.chatWindowPrefab);
        Object.DestroyImmediate(map.HumanMap);
        Object.DestroyImmediate(map.NatureMap);
        map.HumanMap = CampaignMap(Campaign.HumanCampaign);
        map.NatureMap = CampaignMap(Campaign.NatureCampaign);
        return map;
    }

    // A campaign's map: its Texture and its LevelButtons, one per level of the campaign (and the endless level's where the
    // campaign has one), each with the icon, dialog, stars and dots that LevelButtonNew shows.
    static GameObject CampaignMap(Campaign campaign)
    {
        var map = ((Transform)Resources.Load(campaign + "Map", typeof(Transform))).gameObject;
        Path(map.transform, "Texture", typeof(UITexture));
        var buttons = Path(map.transform, "LevelButtons");
        var config = CampaignSetup.Campaigns[campaign];
        foreach (var level in config.Levels.Select(l => l.Index).Concat(config.IsEndlessEnabled() ? new[] { config.Levels.Count + 1 } : new int[0]))
        {
            bool endless = level > config.Levels.Count;
            var button = Path(buttons, endless ? "LevelButtonEndless" : "LevelButton" + level, typeof(UIButton), typeof(BoxCollider), typeof(LevelButtonNew));
            var script = button.GetComponent<LevelButtonNew>();
            script.levelIndex = level;
            script.endlessLevel = endless;
            Path(button, "Icon", typeof(UISprite));
            Path(button, "Dialog/Label", typeof(UILabel));
            Path(button, "Dialog/DialogWindow", typeof(UISprite));
            Path(button, "Stars/StarsDone", typeof(UISprite));
            Path(button, "Stars/StarsUndone", typeof(UISprite));
            Path(button, "Dots/Dot", typeof(UISprite));
        }
        return map;
    }

    // A prefab's game components inside filled with placeholders, three levels deep (as GuiBasePrefabs completes the popups).
    static void FillInside(Component prefab)
    {
        ProjectAssets.Refer(prefab);
        for (int level = 0; level < 3; level++)
            foreach (var component in prefab.GetComponentsInChildren<MonoBehaviour>(true))
                if (component != prefab && component.GetType().Assembly == Game)
                {
                    PlayerLoop.FillSerializedFields(component);
                    ProjectAssets.Refer(component);
                }
    }

    // A level scene's objects: the scenario's building spawns stand on slots (Spawn.Awake looks for its Slot), where
    // the player may build the buildings a slot holds (generators, towers); the level's HUD.
    static void LevelScene(GameObject root)
    {
        foreach (var scenario in root.GetComponents<NativeScenario>())
            foreach (var field in scenario.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                var spawn = field.GetValue(scenario) as BuildingSpawn;
                if (spawn == null || spawn.GetComponent<Slot>() != null) continue;
                spawn.gameObject.AddComponent<Slot>();
                if (spawn.AllowedBuildings.Count == 0)
                    spawn.AllowedBuildings.AddRange(new[] { BuildingRole.WoodGenerator, BuildingRole.CrystalGenerator, BuildingRole.DefenseTower });
            }
        foreach (var scenario in root.GetComponents<NativeScenario>())
            LevelObjects(scenario);
        foreach (var gui in root.GetComponents<GameGUI>())
            Hud(gui);
    }

    // The level HUD's prefabs, completed as GuiBasePrefabs completes the popups: the game's components inside filled
    // (three levels deep), and the children that the HUD code looks up by name, with the widgets it reads on them.
    static void Hud(GameGUI gui)
    {
        var panel = gui.BottomPanelPrefab;
        foreach (var prefab in new Component[] { panel, gui.SmallUpgradeButtonPrefab, gui.SmallBuildPanelPrefab, gui.cinematicPrefab })
            FillInside(prefab);
        // The bottom panel's ability buttons are AbilityButtons (their shortcut keys and prices), with the children Awake looks up.
        if (!(panel.AbilityButtonPrefab is AbilityButton))
        {
            var ability = (AbilityButton)Resources.Load("AbilityButton", typeof(AbilityButton));
            Path(ability.transform, "", typeof(BoxCollider));
            Path(ability.ShortCutPanel.transform, "KeycodeLabel", typeof(UILabel));
            foreach (var price in new[] { "Crystal", "Wood", "Bullets", "Energy", "Gold" })
                Path(ability.Price.transform, price + "/Label", typeof(UILabel));
            Object.DestroyImmediate(panel.AbilityButtonPrefab.gameObject);
            panel.AbilityButtonPrefab = ability;
        }
        SkillPanelParts(gui.SkillPickPanelPrefab);
        // The campaign victory screen: its stars are sprites, its reward and stats buttons clickable.
        var win = gui.WinScreenNewPrefab;
        FillInside(win);
        foreach (var star in new[] { win.star1, win.star2, win.star3, win.star4 })
            Path(star, "", typeof(UISprite));
        foreach (var button in new[] { win.rewardButton, win.rewardButtonSmall, win.statsButton, win.shareButton, win.shareButtonBig })
            Path(button.transform, "", typeof(BoxCollider));
        // The price that floats up from a button when paid: its Label moves and fades.
        Path((Transform)Resources.Load("PriceCost", typeof(Transform)), "Label", typeof(UILabel), typeof(TweenPosition));
        // A slot's build button and a building's upgrade button send Activate when clicked (NGUI's UIButtonMessage in the prefab).
        foreach (var button in new Component[] { gui.SmallBuildPanelPrefab.smallBuildButtonPrefab, gui.SmallUpgradeButtonPrefab })
            Path(button.transform, "", typeof(BoxCollider), typeof(UIButtonMessage)).GetComponent<UIButtonMessage>().functionName = "Activate";
        // The header's wood, crystal and gold counters, with the sprites and labels a ResourcesListener shows.
        foreach (var type in new[] { ResourceType.Wood, ResourceType.Crystal, ResourceType.Gold })
        {
            var counter = Path(panel.headerPanelResourcesRight, "ResourceListener" + type, typeof(ResourcesListener), typeof(BoxCollider));
            counter.GetComponent<ResourcesListener>().ListenerResourceType = type;
            foreach (var part in new[] { "Resources-Orb", "Resources-Bg", "Resources-Frame", "Icon" })
                Path(counter, part, typeof(UISprite));
            foreach (var part in new[] { "Label", "LabelFull" })
                Path(counter, part, typeof(UILabel));
        }
        Path(panel.headerPanelResourcesRight, "MaximizeMinimizeButton/BackgroundMinMax", typeof(UISprite));
        Path(panel.headerPanelResourcesRight, "SoundOnOffButton/BackgroundSoundToggle", typeof(UISprite));
        Path(panel.headerPanelLeft, "ConfigButton");
        Path(panel.headerPanelRight, "ButtonBuild");
        Path(panel.goalPanel, "BackgroundGoalNgui", typeof(UISprite));
        Path(panel.goalPanel, "Top");
        if (panel.ExpBar.facePanel.GetComponent<Collider>() == null) panel.ExpBar.facePanel.AddComponent<BoxCollider>();
        foreach (var button in new[] { panel.tierButton, gui.SmallUpgradeButtonPrefab })
        {
            foreach (var sprite in new[] { "LoadingFill", "Life", "Image", "Border" })
                Path(button.transform, sprite, typeof(UISprite), typeof(XmlSprite));
            Path(button.transform, "Enqued");
            Path(button.transform, "Price");
            Path(button.transform, "Level/InfoLabel", typeof(XmlLabel));
            Path(button.transform, "UpgradeLabel", typeof(UILocalize));
        }
        Path((Transform)Resources.Load("AimPoint/AimPoint", typeof(Transform)), "", typeof(Animation));
        // The speech cloud over a unit: its label, its dialog, its collider and its 23-vertex cloud mesh (DialogCloud.UpdateMesh).
        var cloud = Path((Transform)Resources.Load("DialogCloud/DialogCloud", typeof(Transform)), "", typeof(SimpleDialog), typeof(BoxCollider), typeof(MeshFilter));
        Path(cloud, "Label", typeof(UILabel));
        var filter = cloud.GetComponent<MeshFilter>();
        if (filter.sharedMesh == null) filter.sharedMesh = new Mesh { name = "DialogCloud", vertices = new Vector3[23], uv = new Vector2[23] };
        var dialog = gui.cinematicPrefab.dialogPanel;
        Path(dialog.transform, "", typeof(SimpleDialog));
        Path(dialog.nextDialog.transform, "", typeof(BoxCollider));
    }

    // The child at the path below parent (made where missing), with the given components.
    static Transform Path(Transform parent, string path, params Type[] components)
    {
        var current = parent;
        foreach (var name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            current = current.FindChild(name) ?? Child(current.gameObject, name).transform;
        foreach (var type in components)
            if (current.GetComponent(type) == null) current.gameObject.AddComponent(type);
        return current;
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

    static string[][] Level(string scenario) => new[] { UiRoot, new[] { "Scenario", scenario }, new[] { "GameLogic", "GameLogic" }, new[] { "GameGUI", "GameGUI", "XmlAtlas", "Dialogs" } };

    // Registers the scenes with the Unity stand-in's player loop.
    public static void Register()
    {
        Resources.Root = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources"); // the game's text assets (languages)
        AddCampaignLevels();
        AddIntroPages();
        foreach (var scene in All.Keys)
            if (All[scene].Any(root => root[0] == "GameGUI") && !Setup.ContainsKey(scene)) Setup[scene] = LevelScene;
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
        if (scene != First) AddMultiplayerMaps();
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
    // Made anew in a new world (a test's), whose objects the last world's are not.
    public static ProjectConfig Config => config != null ? config : (config = MakeConfig());
    static ProjectConfig config;

    static ProjectConfig MakeConfig()
    {
        var prefab = (Transform)Resources.Load("ProjectConfig", typeof(Transform));
        var config = prefab.gameObject.GetComponent<ProjectConfig>() ?? prefab.gameObject.AddComponent<ProjectConfig>();
        config.Version = "1.0";
        config.LastBuildVersion = 1;
        config.LastBuildMachine = "host";
        config.LastBuildUser = "host";
        config.BuildDate = "";
        config.Languages = new List<Language> { Language.English, Language.Russian }; // the languages with a text file
        config.Flags = BuildFlags.None;
        config.MaxQuality = Quality.Fantastic;
        config.TargetPlatform = BuildTargetGroupDaldeRio.Standalone;
        config.BundleID = "";
        return config;
    }

    // Points a scene component's references to project assets at them: the ProjectConfig prefab; as prefab configs only the
    // dialog faces (Scenes.Faces; the game makes a plain prefab for each kind it is asked for); the prefabs (fields named
    // ...Prefab, which the code instantiates) as assets, not as live scene objects, so that only their copies run; and the
    // localization's language files (the config's languages, English.txt ... of the game's Resources folder).
    public static void Refer(Component component)
    {
        foreach (var field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            if (field.FieldType == typeof(ProjectConfig)) field.SetValue(component, Config);
            else if (field.FieldType == typeof(List<PrefabConfig>))
            {
                foreach (var placeholder in (List<PrefabConfig>)field.GetValue(component) ?? new List<PrefabConfig>())
                    if (placeholder != null && placeholder != Scenes.Faces()) Object.DestroyImmediate(placeholder.gameObject);
                field.SetValue(component, new List<PrefabConfig> { Scenes.Faces() });
            }
            else if (field.Name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase) && !field.FieldType.IsAbstract
                     && (field.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(field.FieldType)))
            {
                var placeholder = field.GetValue(component) as Object;
                var asset = Resources.Load(component.GetType().Name + "." + field.Name, field.FieldType);
                if (asset == null || asset == placeholder) continue;
                if (placeholder != null) Object.DestroyImmediate(placeholder is Component ? ((Component)placeholder).gameObject : placeholder);
                field.SetValue(component, asset);
            }
        var localization = component as Localization;
        if (localization != null)
            localization.languages = Config.Languages.Select(l => (TextAsset)Resources.Load(l.ToString(), typeof(TextAsset))).ToArray();
    }
}

static class Program
{
    static int Main(string[] args)
    {
        Page.SetSource(args);
        PlayerLoop.AfterFrame += Ui.Pace;
        Scenes.Register();
        PlayerLoop.LoadFirstScene(Scenes.First);
        bool ranFrames = false;
        for (int i = 0; i < args.Length; i++)
        {
            string value = i + 1 < args.Length ? args[i + 1] : "";
            switch (args[i])
            {
                case "--frames": case "--wait": PlayerLoop.RunFrames(int.Parse(value)); i++; ranFrames = true; break;
                case "--click": Ui.Click(value); i++; break;
                case "--key": Ui.Press(Ui.Keys(value)); i++; break;
                case "--hold": Ui.Hold(Ui.Keys(value), int.Parse(args[i + 2])); i += 2; ranFrames = true; break;
                case "--until": Ui.Until(value, int.Parse(args[i + 2])); i += 2; ranFrames = true; break;
                case "--send": Page.Send(value, args[i + 2], args[i + 3]); i += 3; break;
                case "--type": Ui.Type(value); i++; break;
                case "--list":
                    foreach (var line in Ui.Clickables()) Console.WriteLine("[host] clickable: " + line);
                    foreach (var line in Ui.GuiControls()) Console.WriteLine("[host] gui: " + line);
                    foreach (var line in Ui.TextLists()) Console.WriteLine("[host] text list: " + line);
                    foreach (var line in Ui.Labels()) Console.WriteLine("[host] label: " + line);
                    break;
            }
            if (PlayerLoop.QuitRequested) break;
        }
        if (!ranFrames) PlayerLoop.RunUntilQuit(int.MaxValue);
        Console.WriteLine("[host] stopped at frame " + Time.frameCount + " in scene " + Application.loadedLevelName);
        return 0;
    }
}

// What the player does on screen: the clickable objects (a UI object with a click handler, by its name and label text),
// a click on one of them, a key press.
public static partial class Ui
{
    static IEnumerable<GameObject> Active() =>
        Object.FindObjectsOfType(typeof(Transform)).Cast<Transform>().Select(t => t.gameObject).Where(g => g.activeInHierarchy);

    // What a click reaches: NGUI's OnClick and OnPress, and the engine's OnMouseDown on an object with a collider.
    static bool Receives(GameObject go) =>
        go.GetComponents<MonoBehaviour>().Any(c => c is UIEventListener || Has(c.GetType(), "OnClick") || Has(c.GetType(), "OnPress")
            || Has(c.GetType(), "OnMouseDown") && go.GetComponent<Collider>() != null);

    static bool Has(Type type, string method) =>
        type != null && (type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) != null || Has(type.BaseType, method));

    static string Label(GameObject go) =>
        string.Join(" ", go.GetComponentsInChildren<UILabel>().Where(l => !string.IsNullOrEmpty(l.text)).Select(l => l.text));

    // What is seen of it beside its text: its icons' sprite names (a bar's fill when not full, e.g. an artifact's worn
    // part), and where it stands (the objects it is under).
    static string Looks(GameObject go) =>
        string.Join(" ", go.GetComponentsInChildren<UISprite>().Select(x => x.fillAmount < 1f ? (x.spriteName + " fill " + x.fillAmount.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture)).Trim() : x.spriteName).Concat(go.GetComponentsInChildren<XmlSprite>().Select(x => x.spriteName))
            .Where(x => !string.IsNullOrEmpty(x)).Distinct()) + " in " + string.Join("/", Ancestors(go));

    static IEnumerable<string> Ancestors(GameObject go) => Ancestry(go).Skip(1).Select(g => g.name);

    // The object and the objects it is under.
    static IEnumerable<GameObject> Ancestry(GameObject go)
    {
        for (var t = go.transform; t != null; t = t.parent) yield return t.gameObject;
    }

    public static IEnumerable<string> Clickables() =>
        from g in Active().Where(Receives)
        let label = Label(g)
        select g.name + (label.Length > 0 ? " \"" + label + "\"" : "") + " [" + Looks(g) + "]";

    // By its exact name (case first), else by its label text (whole, then a part), else by words all found in its name,
    // text, icons and the objects it is under; the OnGUI controls (drawn over the rest) before the NGUI objects. A text
    // or word that is a localization key also stands for its text in the game's language (Shown), so steps read alike
    // in every language.
    public static bool Click(string text)
    {
        var words = text.Split(' ');
        var shownWords = words.Select(w => Shown(w) ?? w).ToArray();
        string shown = Shown(text) ?? text;
        var targets = GuiTargets().Concat(Active().Where(Receives).Select(g => new Target(g.name, () => Label(g), () => Looks(g), () => ClickObject(g)))).ToList();
        var hit = targets.FirstOrDefault(t => t.Name == text)
               ?? targets.FirstOrDefault(t => string.Equals(t.Name, text, StringComparison.OrdinalIgnoreCase))
               ?? targets.FirstOrDefault(t => string.Equals(t.Label, text, StringComparison.OrdinalIgnoreCase))
               ?? targets.FirstOrDefault(t => string.Equals(t.Label, shown, StringComparison.OrdinalIgnoreCase))
               ?? targets.FirstOrDefault(t => t.Label.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
               ?? targets.FirstOrDefault(t => t.Label.IndexOf(shown, StringComparison.OrdinalIgnoreCase) >= 0)
               ?? targets.FirstOrDefault(t =>
                  {
                      string seen = t.Name + " " + t.Label + " " + t.Looks;
                      return words.Select((w, i) => seen.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0
                                                 || seen.IndexOf(shownWords[i], StringComparison.OrdinalIgnoreCase) >= 0).All(found => found);
                  });
        if (hit == null) { Console.WriteLine("[host] nothing to click named \"" + text + "\""); return false; }
        Console.WriteLine("[host] click " + hit.Name + (hit.Label.Length > 0 && hit.Label != hit.Name ? " \"" + hit.Label + "\"" : ""));
        hit.Click();
        PlayerLoop.RunFrames(1);
        return true;
    }

    public static void Press(params KeyCode[] keys) => Hold(keys, 1);

    public static void Hold(KeyCode key, int frames) => Hold(new[] { key }, frames);
}
