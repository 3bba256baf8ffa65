// The scenes' comics and what stood around them in Unity's scenes: the logo's animation, the Loader's intro comic with
// the scenes of its pages, the Starring comic and the campaign's final screen with its finish comic.
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class Scenes
{
    // The comic class whose name starts with prefix (e.g. Level01Comix: Level01Comixx; HumanFinishComix: HumanFinishComixScript).
    static Type ComixType(string prefix) =>
        Game.GetTypes().FirstOrDefault(t => typeof(Comix).IsAssignableFrom(t) && t.Name.StartsWith(prefix, StringComparison.Ordinal));

    // A comic prefab made from its class, with its parts (see ComixParts) and the project's assets it refers to.
    static Comix ComixPrefab(Type type, int pages = 3, int frames = 10, int bubbles = 10)
    {
        var comix = (Comix)Resources.Load(type.Name, type);
        ProjectAssets.Refer(comix);
        ComixParts(comix, pages, frames, bubbles);
        return comix;
    }

    // The logo scene's logo plays its animation once LogoScene has shown the logo it found beside the player.
    static void LogoShown(GameObject root)
    {
        if (root.GetComponent<LogoScene>() != null) root.AddComponent<LogoAnimation>();
    }

    // The Loader's intro comic, InitialComixPaged (LoaderUI hands it the SkipStepButton), holds its first page; it loads
    // the other eight from the scenes InitialComix1..8 and finds each by its name (Page1..Page8). A page is its own frame
    // and holds its speech bubble (Baloon), as Comix takes them when a comic has no frame or bubble list.
    static void IntroComix(GameObject root)
    {
        foreach (var loader in root.GetComponents<LoaderUI>())
        {
            if (loader.comixPrefab != null) Object.DestroyImmediate(loader.comixPrefab.gameObject);
            var comix = (InitialComixPaged)Resources.Load("InitialComix", typeof(InitialComixPaged));
            if (comix.pages.Count == 0) comix.pages.Add(IntroPage(Child(comix.gameObject, "Page0")));
            loader.comixPrefab = comix;
        }
    }

    static void AddIntroPages()
    {
        for (int i = 1; i <= 8; i++)
        {
            All["InitialComix" + i] = new[] { new[] { "Page" + i, "ComixPage" } };
            Setup["InitialComix" + i] = root => IntroPage(root);
        }
    }

    // A page of the intro comic: its bubble is hidden until the comic shows it.
    static ComixPage IntroPage(GameObject go)
    {
        var page = go.GetComponent<ComixPage>() ?? go.AddComponent<ComixPage>();
        page.Baloon = Path(go.transform, "Baloon").gameObject;
        page.Baloon.SetActive(false);
        return page;
    }

    // The Starring comic, shown by the scene's ComixRunner: 18 pages, each its own frame (the comic animates frame 3's
    // label once page 3 is shown, before the frame fades in, so the frame can't be a hidden child of its own).
    static void StarringComixPrefab(GameObject root)
    {
        foreach (var runner in root.GetComponents<ComixRunner>())
        {
            if (runner.comixPrefab != null) Object.DestroyImmediate(runner.comixPrefab.gameObject);
            runner.comixPrefab = ComixPrefab(typeof(StarringComix), 18, 0, 0);
            Path(runner.comixPrefab.pages[3].transform, "Label", typeof(UILabel));
        }
    }

    // The final screen's prefab: the MainMenu button, the StatsWindow's Label and the Logo's Text that FinalScreen moves and
    // fills. A campaign with a finish comic (the human campaign's HumanFinishComixScript) shows it first.
    static void FinalScreenParts(GameObject root)
    {
        foreach (var screen in root.GetComponents<FinalScreen>())
        {
            var prefab = screen.winScreenPrefab.transform;
            Path(prefab, "MainMenu", typeof(BoxCollider));
            Path(prefab, "StatsWindow/Label", typeof(UILabel));
            Path(prefab, "Logo/Text");
            var campaign = Session.CurrentCampaignConfig;
            var type = campaign == null ? null : ComixType(campaign.Campaign.ToString().Replace("Campaign", "") + "FinishComix");
            if (type == null) continue;
            screen.enabled = false;
            root.AddComponent<FinishComix>().comixPrefab = ComixPrefab(type);
        }
    }
}

// Unity's logo animation, which called LogoScene.StartLoader when it had played: the logo that LogoScene put on screen
// stays there for the animation's time, then the loader starts.
public class LogoAnimation : MonoBehaviour
{
    const float Seconds = 2;
    LogoScene scene;
    Texture blank;
    float shownAt = -1;

    void Start()
    {
        scene = GetComponent<LogoScene>();
        blank = scene.Logo.mainTexture;
    }

    void Update()
    {
        if (shownAt < 0)
        {
            if (scene.Logo.mainTexture != blank) shownAt = Time.time;
        }
        else if (Time.time >= shownAt + Seconds)
        {
            enabled = false;
            scene.StartLoader();
        }
    }
}

// The final scene's finish comic: it plays, then the final screen beside it starts.
public class FinishComix : MonoBehaviour
{
    public Comix comixPrefab;

    void Start()
    {
        GuiBase.CheckOrAddUIRoot();
        var comix = NGUITools.AddChild(GuiBase.PanelCenter, comixPrefab.gameObject).GetComponent<Comix>();
        comix.StartComix(() =>
        {
            Destroy(comix.gameObject);
            GetComponent<FinalScreen>().enabled = true;
        });
    }
}
