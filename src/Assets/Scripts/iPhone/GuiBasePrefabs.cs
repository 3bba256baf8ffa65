/*
 * Builds the NGUI scaffolding and completes the popup prefabs at startup. It makes or reuses two
 * UIRoots, each with a camera (2D orthographic, 3D perspective), hangs the named UIPanels under
 * those cameras and publishes the cameras to GuiBase. It then loads each IngamePopup prefab from
 * Resources, adds any child objects and components its scripts expect, and registers it in
 * PrefabLibrary.popups. ManualAwake builds everything once; ManualUpdate, called every frame,
 * builds on demand and, when the screen size changes, calls GuiBase.ResizeScreen and then
 * re-places the edge panels. All completion goes through AddPath and AddChild, which only add what
 * is absent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuiBasePrefabs : MonoBehaviour
{
    private const string PopupPath = "ui/Popup/";

    /// <summary>
    /// Keyed by popup type name. Each entry is {owners, path, component type name}. Owners are
    /// '|'-separated names of direct children of the popup, and an empty owner means the popup
    /// itself. The path is '/'-separated, and an empty path puts the component on the owner. The
    /// type name is looked up in NGUI's assembly, and an empty name adds a bare object. Example:
    /// the DifficultySelector row ending "OneTimeButton/RewardLabel" ensures OneTimeButton, then
    /// RewardLabel with a UILabel, under each of the four buttons that is present.
    /// </summary>
    private static readonly Dictionary<string, string[][]> ExtraChildren = new Dictionary<string, string[][]>
    {
        {
            "DifficultySelector", new[]
            {
                new[] { "", "Window", "UISprite" },
                new[] { "easyButton|normalButton|hardButton|madButton", "Check", "UISprite" },
                new[] { "easyButton|normalButton|hardButton|madButton", "RewardLabel", "UILabel" },
                new[] { "easyButton|normalButton|hardButton|madButton", "OneTimeButton", "" },
                new[] { "easyButton|normalButton|hardButton|madButton", "OneTimeButton/RewardLabel", "UILabel" }
            }
        },
        {
            "DailyBonusPopup", new[]
            {
                new[] { "Day1|Day2|Day3|Day4|Day5", "Back", "UISprite" },
                new[] { "Day1|Day2|Day3|Day4|Day5", "Arrow", "UISprite" },
                new[] { "Day1|Day2|Day3|Day4|Day5", "Label", "UILabel" }
            }
        },
        { "WinScreenNewBuildings", new[] { new[] { "ButtonPanel", "PanelBackground", "UISprite" } } },
        { "WinScreenNewItemsAvailable", new[] { new[] { "ButtonPanel", "PanelBackground", "UISprite" } } },
        { "SmallUnitInfoPopup", new[] { new[] { "panelContents", "", "UIPanel" } } },
        { "SmallBuildingInfoPopup", new[] { new[] { "panelContents", "", "UIPanel" } } },
        { "StatisticsPopup", new[] { new[] { "UnitsLostPanel|UnitsKilledPanel|BuildingsLostPanel|BuildingsKilledPanel", "Header", "UILabel" } } },
        { "SharpenPopup", new[] { new[] { "successIcon", "", "TweenAlpha" }, new[] { "successIcon", "", "TweenScale" } } },
        { "SellPopup", new[] { new[] { "successIcon", "", "TweenAlpha" }, new[] { "successIcon", "", "TweenScale" } } }
    };

    /// <summary>
    /// These are either assigned in the inspector or created by ManualAwake; CreateRoot and
    /// CreatePanel keep any that is already set.
    /// </summary>
    public UIRoot uiRoot2D;
    public UIRoot uiRoot3D;
    public GameObject PanelCenter;
    public GameObject PanelCenterNoResize;
    public GameObject PanelCenter3D;
    public GameObject PopupPanel;
    public GameObject PopupPanelNoResize;
    public GameObject PanelBottomLeft;
    public GameObject PanelBottomRight;
    public GameObject PanelBottom;
    public GameObject AnchorBottom;
    public GameObject PanelTopLeft;
    public GameObject PanelTopRight;
    public GameObject PanelTop;

    /// <summary>
    /// Both Awake and ManualUpdate call ManualAwake, so this flag makes its body run only once.
    /// </summary>
    private bool awoken;
    /// <summary>
    /// The last screen size seen, compared each ManualUpdate to detect a resize.
    /// </summary>
    private int lastScreenWidth;
    private int lastScreenHeight;

    private void Awake()
    {
        // The instance is published before building; if other code already called ManualAwake, the
        // call below returns at once.
        GuiBase.GuiPrefabs = this;
        ManualAwake();
    }

    public void ManualAwake()
    {
        if (awoken)
        {
            return;
        }
        awoken = true;

        // The roots and cameras come first because the panels below are parented to the camera
        // objects.
        Camera camera2D;
        uiRoot2D = CreateRoot(uiRoot2D, "UIRoot2D", out camera2D);
        Camera camera3D;
        uiRoot3D = CreateRoot(uiRoot3D, "UIRoot3D", out camera3D);
        // A camera made by CreateRoot has a near plane of -10, which a perspective camera cannot
        // use, so it is raised to 0.3.
        camera3D.orthographic = false;
        if (camera3D.nearClipPlane <= 0f)
        {
            camera3D.nearClipPlane = 0.3f;
        }
        GuiBase.GuiCamera = camera2D;
        GuiBase.GuiCamera3D = camera3D;

        // Popup panels get depth 50 and all others 0, so NGUI draws popups above the rest.
        GameObject parent2D = camera2D.gameObject;
        PanelCenter = CreatePanel(PanelCenter, parent2D, "PanelCenter", 0);
        PanelCenterNoResize = CreatePanel(PanelCenterNoResize, parent2D, "PanelCenterNoResize", 0);
        PanelCenter3D = CreatePanel(PanelCenter3D, camera3D.gameObject, "PanelCenter3D", 0);
        PopupPanel = CreatePanel(PopupPanel, parent2D, "PopupPanel", 50);
        PopupPanelNoResize = CreatePanel(PopupPanelNoResize, parent2D, "PopupPanelNoResize", 50);
        PanelBottomLeft = CreatePanel(PanelBottomLeft, parent2D, "PanelBottomLeft", 0);
        PanelBottomRight = CreatePanel(PanelBottomRight, parent2D, "PanelBottomRight", 0);
        PanelBottom = CreatePanel(PanelBottom, parent2D, "PanelBottom", 0);
        AnchorBottom = CreatePanel(AnchorBottom, parent2D, "AnchorBottom", 0);
        PanelTopLeft = CreatePanel(PanelTopLeft, parent2D, "PanelTopLeft", 0);
        PanelTopRight = CreatePanel(PanelTopRight, parent2D, "PanelTopRight", 0);
        PanelTop = CreatePanel(PanelTop, parent2D, "PanelTop", 0);

        RegisterPopups();
        // The size is recorded before the first PlaceAnchors so the next ManualUpdate sees no
        // change and does not resize again.
        lastScreenWidth = Screen.width;
        lastScreenHeight = Screen.height;
        PlaceAnchors();
    }

    public void ManualUpdate()
    {
        if (!awoken)
        {
            ManualAwake();
        }
        // A change in either dimension counts; ResizeScreen runs first so PlaceAnchors reads
        // GuiBase's sizes after the resize.
        if (lastScreenWidth != Screen.width || lastScreenHeight != Screen.height)
        {
            lastScreenWidth = Screen.width;
            lastScreenHeight = Screen.height;
            GuiBase.ResizeScreen();
            PlaceAnchors();
        }
    }

    private void Update()
    {
        ManualUpdate();
    }

    public void UpdateLanguage()
    {
        UpdateLanguage(uiRoot2D);
        UpdateLanguage(uiRoot3D);
    }

    /// <summary>
    /// A null root is skipped. UILocalize components are refreshed even on inactive objects, then
    /// OnLocalize is broadcast with the current Localization; DontRequireReceiver keeps it quiet
    /// when nothing handles it.
    /// </summary>
    private static void UpdateLanguage(UIRoot root)
    {
        if (root == null)
        {
            return;
        }
        foreach (UILocalize localize in root.GetComponentsInChildren<UILocalize>(true))
        {
            localize.Localize();
        }
        root.BroadcastMessage("OnLocalize", Localization.instance, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// A missing root is created under this object. If no camera is found under the root, a child
    /// "Camera" is made on the root's layer with orthographic size 1, clip planes -10 to 10, and a
    /// UICamera for NGUI input, so `camera` is set on return either way.
    /// </summary>
    private UIRoot CreateRoot(UIRoot root, string rootName, out Camera camera)
    {
        if (root == null)
        {
            GameObject go = new GameObject(rootName);
            go.transform.parent = transform;
            root = go.AddComponent<UIRoot>();
        }
        camera = root.GetComponentInChildren<Camera>();
        if (camera == null)
        {
            GameObject cameraObject = new GameObject("Camera");
            cameraObject.transform.parent = root.transform;
            cameraObject.layer = root.gameObject.layer;
            camera = cameraObject.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 1f;
            camera.nearClipPlane = -10f;
            camera.farClipPlane = 10f;
            cameraObject.AddComponent<UICamera>();
        }
        return root;
    }

    /// <summary>
    /// An existing panel is returned as is, with its depth untouched; otherwise a child with a
    /// UIPanel at the given depth is made.
    /// </summary>
    private static GameObject CreatePanel(GameObject panel, GameObject parent, string panelName, int depth)
    {
        if (panel != null)
        {
            return panel;
        }
        panel = NGUITools.AddChild(parent, null);
        panel.name = panelName;
        UIPanel uiPanel = panel.AddComponent<UIPanel>();
        uiPanel.depth = depth;
        return panel;
    }

    /// <summary>
    /// Places the edge panels at half-screen offsets in their parent's space, e.g. at 1024x768
    /// PanelTopLeft goes to (-512, 384) and PanelBottom and AnchorBottom to (0, -384); the centre
    /// and popup panels stay where they are.
    /// </summary>
    private void PlaceAnchors()
    {
        float halfWidth = GuiBase.screenWidth / 2f;
        float halfHeight = GuiBase.screenHeight / 2f;
        PanelTopLeft.transform.localPosition = new Vector3(-halfWidth, halfHeight, 0f);
        PanelTopRight.transform.localPosition = new Vector3(halfWidth, halfHeight, 0f);
        PanelTop.transform.localPosition = new Vector3(0f, halfHeight, 0f);
        PanelBottomLeft.transform.localPosition = new Vector3(-halfWidth, -halfHeight, 0f);
        PanelBottomRight.transform.localPosition = new Vector3(halfWidth, -halfHeight, 0f);
        PanelBottom.transform.localPosition = new Vector3(0f, -halfHeight, 0f);
        AnchorBottom.transform.localPosition = new Vector3(0f, -halfHeight, 0f);
    }

    private static void RegisterPopups()
    {
        // The shared small popup button is completed first, if the resource exists.
        Transform smallPopupButton = Resources.Load(PopupPath + "SmallPopupButton", typeof(Transform)) as Transform;
        if (smallPopupButton != null)
        {
            AddPath(smallPopupButton, "ButtonLabel", typeof(UILabel));
            AddPath(smallPopupButton, "ButtonBg", typeof(UISprite));
            AddPath(smallPopupButton, "", typeof(UIButton));
            AddPath(smallPopupButton, "", typeof(BoxCollider));
        }
        foreach (Type type in typeof(IngamePopup).Assembly.GetTypes())
        {
            // Only concrete, non-generic-definition IngamePopup types are loaded, by their class
            // name under ui/Popup/.
            if (!typeof(IngamePopup).IsAssignableFrom(type) || type.IsAbstract || type.IsGenericTypeDefinition)
            {
                continue;
            }
            IngamePopup known;
            // A type already holding a non-null prefab is left as it is; a type with no resource
            // is skipped silently.
            if (PrefabLibrary.popups.TryGetValue(type, out known) && known != null)
            {
                continue;
            }
            IngamePopup popup = Resources.Load(PopupPath + type.Name, type) as IngamePopup;
            if (popup == null)
            {
                continue;
            }
            CompleteWidgets(popup);
            PrefabLibrary.popups[type] = popup;
        }
    }

    private static void CompleteWidgets(IngamePopup popup)
    {
        // The components are fetched again on each pass, so components added while filling one
        // pass are filled on the next, up to three levels deep. The popup itself and components
        // from other assemblies are not filled.
        for (int level = 0; level < 3; level++)
        {
            foreach (MonoBehaviour component in popup.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (component != popup && component.GetType().Assembly == typeof(IngamePopup).Assembly)
                {
                    PlayerLoop.FillSerializedFields(component);
                }
            }
        }

        // Any popup nested inside this one is deactivated in the prefab.
        foreach (IngamePopup nested in popup.GetComponentsInChildren<IngamePopup>(true))
        {
            if (nested != popup)
            {
                nested.gameObject.SetActive(false);
            }
        }

        CompleteShopEntries(popup);

        // the close buttons are clicked through their colliders, which the popup disables while another popup is above it
        foreach (CloseButton close in popup.GetComponentsInChildren<CloseButton>(true))
        {
            AddPath(close.transform, "", typeof(BoxCollider));
        }
        foreach (CloseCross cross in popup.GetComponentsInChildren<CloseCross>(true))
        {
            AddPath(cross.transform, "", typeof(BoxCollider));
        }
        foreach (FriendSmallButton account in popup.GetComponentsInChildren<FriendSmallButton>(true))
        {
            AddPath(account.transform, "", typeof(BoxCollider));
        }

        // a gift timer counts down on its own label
        foreach (GiftTimer timer in popup.GetComponentsInChildren<GiftTimer>(true))
        {
            AddPath(timer.transform, "", typeof(UILabel));
        }

        // the small info popups scroll their contents in a clipped panel and colour their upgrade buttons
        DefaultSmallPopup small = popup as DefaultSmallPopup;
        if (small != null)
        {
            AddPath(small.panelContents, "", typeof(UIPanel));
            foreach (GameObject button in new[] { small.buttonUpgrade, small.buttonUpgradeRuby })
            {
                AddPath(button.transform, "ButtonLabel", typeof(UILabel));
                AddPath(button.transform, "ButtonBg", typeof(UISprite));
                AddPath(button.transform, "", typeof(UIButton));
                AddPath(button.transform, "", typeof(BoxCollider));
            }
        }

        // the friend button and the new item button are prefabs of their own: they run only as the copies the popups make
        SendMassGiftPopup massGift = popup as SendMassGiftPopup;
        // This runs only when the prefab field points at an object inside the popup (it has a
        // parent). That object is destroyed and the field is pointed at the standalone resource,
        // whose parent is null, so the check stops a second replacement.
        if (massGift != null && massGift.extistingFriendButtonPrefab.transform.parent != null)
        {
            DestroyImmediate(massGift.extistingFriendButtonPrefab.gameObject);
            massGift.extistingFriendButtonPrefab = Resources.Load(PopupPath + "FriendButton", typeof(FriendButton)) as FriendButton;
        }
        WinScreenNewBuildings newBuildings = popup as WinScreenNewBuildings;
        if (newBuildings != null && newBuildings.newItemPrefab.parent != null)
        {
            DestroyImmediate(newBuildings.newItemPrefab.gameObject);
            // NewItemButton loads and completes the resource on each call; because AddPath adds
            // only what is absent, a second call changes nothing.
            newBuildings.newItemPrefab = NewItemButton();
        }
        WinScreenNewItemsAvailable newItems = popup as WinScreenNewItemsAvailable;
        if (newItems != null && newItems.newItemPrefab.parent != null)
        {
            DestroyImmediate(newItems.newItemPrefab.gameObject);
            newItems.newItemPrefab = NewItemButton();
        }

        // so are the statistics' unit and building button (the popup destroys the ones it made before it makes them anew)
        // and the skill info's skill button
        StatisticsPopup statistics = popup as StatisticsPopup;
        if (statistics != null && statistics.kindButtonPrefab.transform.parent != null)
        {
            DestroyImmediate(statistics.kindButtonPrefab.gameObject);
            statistics.kindButtonPrefab = Resources.Load(PopupPath + "KindButton", typeof(KindButton)) as KindButton;
            AddPath(statistics.kindButtonPrefab.transform, "", typeof(BoxCollider));
        }
        SkillInfoPopup skillInfo = popup as SkillInfoPopup;
        if (skillInfo != null && skillInfo.skillSmallButtonPrefab.transform.parent != null)
        {
            DestroyImmediate(skillInfo.skillSmallButtonPrefab.gameObject);
            skillInfo.skillSmallButtonPrefab = Resources.Load(PopupPath + "SkillSmallButton", typeof(SkillSmallButton)) as SkillSmallButton;
        }

        string[][] extra;
        if (ExtraChildren.TryGetValue(popup.GetType().Name, out extra))
        {
            foreach (string[] entry in extra)
            {
                // For example "UISprite" resolves to NGUI's UISprite type.
                Type componentType = entry[2].Length > 0 ? typeof(UIWidget).Assembly.GetType(entry[2]) : null;
                if (entry[0].Length == 0)
                {
                    AddPath(popup.transform, entry[1], componentType);
                    continue;
                }
                foreach (string owner in entry[0].Split('|'))
                {
                    // FindChild looks at direct children only, so an owner name has to be an
                    // immediate child; absent owners are skipped.
                    Transform ownerTransform = popup.transform.FindChild(owner);
                    if (ownerTransform != null)
                    {
                        AddPath(ownerTransform, entry[1], componentType);
                    }
                }
            }
        }

        // This runs after the steps above, so it also covers children they created. Any descendant
        // whose name contains "button" in any case, e.g. "OneTimeButton", gets a direct child
        // "Label" with a UILabel if it has none.
        foreach (Transform child in popup.GetComponentsInChildren<Transform>(true))
        {
            string lower = child.name.ToLowerInvariant();
            if (child != popup.transform && lower.Contains("button") && child.FindChild("Label") == null)
            {
                AddChild(child, "Label", typeof(UILabel));
            }
        }

        // This comes last so the labels added above also get listeners.
        ListenLabelSizes(popup);
    }

    // A new building, unit, spell or artifact on the win screens: icon, name, level and the expiry timer, clicked for details.
    private static Transform NewItemButton()
    {
        // The resource is completed in place and returned as the prefab the win screens copy.
        Transform button = Resources.Load(PopupPath + "NewItemButton", typeof(Transform)) as Transform;
        AddPath(button, "", typeof(UIPanel));
        AddPath(button, "", typeof(BoxCollider));
        AddPath(button, "Label", typeof(UILabel));
        AddPath(button, "ItemPanel/Sprite", typeof(UISprite));
        AddPath(button, "ItemPanel/QtyPanel/LabelCount", typeof(UILabel));
        AddPath(button, "ItemPanel/TimeoutPanel/Timer", typeof(CountDown));
        ListenLabelSizes(button);
        return button;
    }

    private static void ListenLabelSizes(Component root)
    {
        // Inactive labels are included, and a label that already has a listener is skipped.
        foreach (UILabel label in root.GetComponentsInChildren<UILabel>(true))
        {
            if (label.GetComponent<LabelSizeListener>() == null)
            {
                label.gameObject.AddComponent<LabelSizeListener>();
            }
        }
    }

    // The shop windows' entries: BuyScreenNew makes one button per ruby pack from its ButtonPrefab, the gold and
    // stars windows hold one entry per exchange rate; each entry fades in on its own UIPanel and is clicked.
    private static void CompleteShopEntries(IngamePopup popup)
    {
        BuyScreenNew rubies = popup as BuyScreenNew;
        if (rubies != null)
        {
            // The list is emptied here. The ButtonPrefab gets its three labels, an icon, and three
            // bare children (a null type adds no component).
            rubies.buyRubyButtonList.Clear();
            ShopEntry(rubies.ButtonPrefab.gameObject, "Money", "PriceButton/ButtonBack/ButtonLabel", "BonusButton/ButtonBack/ButtonBackGlow/BonusLabel");
            AddPath(rubies.ButtonPrefab.transform, "PriceButton/ButtonBack/ButtonIcon", typeof(UISprite));
            AddPath(rubies.ButtonPrefab.transform, "Lighter", null);
            AddPath(rubies.ButtonPrefab.transform, "DialogTweenBlue", null);
            AddPath(rubies.ButtonPrefab.transform, "DialogTweenRed", null);
        }
        BuyGoldBigScreenNew gold = popup as BuyGoldBigScreenNew;
        if (gold != null)
        {
            ShopEntries(popup, gold.buyGold, RubySetup.GoldExchangeRates.Count);
        }
        BuyStarsScreenPopup stars = popup as BuyStarsScreenPopup;
        if (stars != null)
        {
            ShopEntries(popup, stars.buyGold, RubySetup.StarsExchangeRates.Count);
        }
    }

    /// <summary>
    /// Tops the list up to `count` with new bare children named by index, e.g. 2 entries and count
    /// 5 add BuyButton2, BuyButton3 and BuyButton4; extra entries are kept. Every entry is then
    /// completed.
    /// </summary>
    private static void ShopEntries(IngamePopup popup, List<GameObject> entries, int count)
    {
        while (entries.Count < count)
        {
            entries.Add(AddChild(popup.transform, "BuyButton" + entries.Count, null).gameObject);
        }
        foreach (GameObject entry in entries)
        {
            ShopEntry(entry, "Money", "PriceButton/ButtonLabel", "BonusButton/BonusLabel");
        }
    }

    private static void ShopEntry(GameObject entry, params string[] labels)
    {
        if (entry.GetComponent<UIPanel>() == null)
        {
            entry.AddComponent<UIPanel>();
        }
        // Any existing Collider counts, so a BoxCollider is added only where there is no collider
        // of any kind.
        if (entry.GetComponent<Collider>() == null)
        {
            entry.AddComponent<BoxCollider>();
        }
        foreach (string label in labels)
        {
            AddPath(entry.transform, label, typeof(UILabel));
        }
    }

    /// <summary>
    /// With an empty path the component goes on `parent` itself, only if it is absent; a null type
    /// then does nothing.
    /// </summary>
    private static void AddPath(Transform parent, string path, Type componentType)
    {
        if (path.Length == 0)
        {
            if (componentType != null && parent.GetComponent(componentType) == null)
            {
                parent.gameObject.AddComponent(componentType);
            }
            return;
        }
        // Each segment is found under the previous one or created. Only a newly created last
        // segment gets the component, so an existing last child is left as it is. Example:
        // "ItemPanel/QtyPanel/LabelCount" with only ItemPanel present creates a bare QtyPanel and
        // a LabelCount with a UILabel.
        string[] parts = path.Split('/');
        Transform current = parent;
        for (int i = 0; i < parts.Length; i++)
        {
            Transform next = current.FindChild(parts[i]);
            if (next == null)
            {
                next = AddChild(current, parts[i], i == parts.Length - 1 ? componentType : null);
            }
            current = next;
        }
    }

    private static Transform AddChild(Transform parent, string childName, Type componentType)
    {
        GameObject go = new GameObject(childName);
        go.transform.parent = parent;
        // The child takes the parent's layer so it falls under the same camera's culling as its
        // parent.
        go.layer = parent.gameObject.layer;
        if (componentType != null)
        {
            go.AddComponent(componentType);
        }
        return go.transform;
    }
}
