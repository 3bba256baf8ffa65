/*
 * Builds and drives the in-game NGUI overlay: the cinematic layer, bottom panel, in-game menu, aim
 * marker, per-spawn build panels, upgrade buttons and the win, resurrect and level-up popups.
 * ManualStart must run first: it loads prefabs, creates the cinematic and bottom panel, registers
 * ResizeScreen with the ScreenManager and creates the hidden menu. After that, Update moves the
 * aim marker each frame, and game events fan out through the Notify and Draw methods to the bottom
 * panel, the registered buttons, the panels and the resource listeners. Tutorial highlights are
 * kept as a stack in AnimatedObjects. Only the top arrow is shown, and inputBlocked is true while
 * any entry on the stack is a blocker.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System.Linq;

public class GameGUI : Script
{
    public Cinematic cinematicPrefab;
    internal Cinematic cinematic;


    public WinScreenNew WinScreenNewPrefab;
    public PreloseScreen PreloseScreenPrefab;
    public SkillPickPanel SkillPickPanelPrefab;


    public SmallUpgradeButton SmallUpgradeButtonPrefab;
    /// <summary>
    /// Upgrade buttons in list order. ReorderUpgradebuttons copies each button's list position into
    /// its buttonIndex before placing it.
    /// </summary>
    internal List<SmallUpgradeButton> smallUpgradeButtons = new List<SmallUpgradeButton>();
    public SmallBuildPanel SmallBuildPanelPrefab;
    /// <summary>
    /// Build panels registered by CreateBuildingSpawnListener; resize, hide, show and resource
    /// notifications are forwarded to every entry.
    /// </summary>
    internal List<SmallBuildPanel> smallBuildPanels = new List<SmallBuildPanel>();
    public IngameMenu IngameMenuPrefab;

    internal bool ShowBuildingsUpgradesButtons;

    public BottomPanel BottomPanelPrefab;
    internal BottomPanel bottomPanel;

    internal IngameMenu ingameMenu;

    protected Transform priceCostPrefab;
    private UILabel userCrystalResource;
    private UISprite userPauseSprite;
    private UILabel userWoodResource;
    private UILabel userGoldResource;
    internal LogButton logButton;
    internal GameObject buttonBuild;
    private GameLogic logic;
    Transform aimPoint;

    internal Dictionary<ResourceType, Vector2> resourcePositions = new Dictionary<ResourceType, Vector2>();

    /// <summary>
    /// Status saved by HideGameGUI and restored by ShowGameGUI; Null means there is nothing to
    /// restore.
    /// </summary>
    UIStatus prevStatus = UIStatus.Null;

    /// <summary>
    /// True while at least one stacked tutorial highlight was started as a blocker;
    /// TutorialAnimateObject recomputes it on every removal.
    /// </summary>
    internal bool inputBlocked;
    

    internal HPListener hpListener;
    internal EnergyListener energyListener;
    /// <summary>
    /// Listeners grouped by resource type. AnimateResource highlights only the first listener of a
    /// type, so a type used there must have at least one entry or the dictionary lookup throws.
    /// </summary>
    internal Dictionary<ResourceType, List<IResourcesListener>> resourceListeners = new Dictionary<ResourceType, List<IResourcesListener>>();

    internal Transform fullscreenButton;
    internal Transform SoundOnOffButton;
    

    /// <summary>
    /// The order matters: AddInGameObjects creates bottomPanel before ResizeScreen is hooked up and
    /// triggered, and ResizeScreen uses bottomPanel without a null check. The aim marker is created
    /// inactive here because Update positions it on every frame once the game has started.
    /// </summary>
    internal void ManualStart()
    {
        GuiBase.CheckOrAddUIRoot();
        priceCostPrefab = Resources.Load("PriceCost", typeof(Transform)) as Transform;

        aimPoint = Instantiate(Resources.Load("AimPoint/AimPoint", typeof(Transform))) as Transform;
        aimPoint.gameObject.SetActive(false);

        logic = The.gameLogic;
        if (logic != null) {
            ShowBuildingsUpgradesButtons = GetShowBuildingsAndUpgradesButton();   
            AddInGameObjects();
        }
       
        ScreenManager sm = The.gameLogic.GetComponent<ScreenManager>();
        sm.onScreenSizeChanged = ResizeScreen;
        sm.ResizeScreen();

        CreateMenu();

    }
    void CreateMenu()
    {
        // The menu is parented to the popup panel and starts inactive; ToggleIngameMenu checks
        // IsActive to decide whether to close it or to play its opening animation.
        ingameMenu = NGUITools.AddChild(GuiBase.PopupPanel, IngameMenuPrefab.gameObject).GetComponent<IngameMenu>();
        ingameMenu.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns true as soon as one spawn either holds an upgradeable building owned by the local
    /// player or holds a building where the local player may build. Separately, any allowed
    /// building from empty slots also makes it true. If there are no spawns and no allowed
    /// buildings, it returns false.
    /// </summary>
    internal bool GetShowBuildingsAndUpgradesButton()
    {
        // Building Mode pannel
        bool showIt = false;
        foreach (BuildingSpawn spawn in The.gameLogic.buildingSpawns)
        {
            Building building = spawn.building;
            if (building != null && building.attackable.player == The.Players.Local && building.IsAllowedToUpgrade())
            {
                showIt = true;
                break;
            }

            if (building != null && spawn.IsAllowedToBuid(The.Players.Local))
            {
                showIt = true;
                break;
            }
        }

        // Counted after the loop, so an empty slot can turn the result on even when no spawn
        // matched above.
        bool hasSpawnNoBuildingOnIt = The.gameLogic.GetAllowedBuildingsFromSlots().Count > 0;

        if (The.gameLogic != null && hasSpawnNoBuildingOnIt)
        {
            showIt = true;
        }
        return showIt;
    }

    internal void NotifyResearchedTier()
    {
        bottomPanel.NotifyResearchedTier();
    }

    public void SetLogText(string message)
    {
        if (logButton != null) {
            logButton.SetLogText(message);
        }
    }


    /// <summary>
    /// Fast-forward is cancelled before the menu opens or closes, so the menu never appears during
    /// a skipped cinematic.
    /// </summary>
    internal void ToggleIngameMenu()
    {
        if (cinematic != null)
        {
            cinematic.CancelFastForward(fastForward: true);
        }

        if (ingameMenu.IsActive()) {
            ingameMenu.Close();
        } else {

            ingameMenu.StartAnimation();
        }
    }

    /// <summary>
    /// The cinematic is created only once and starts inactive. The bottom panel is recreated on
    /// every call and gets ManualStart immediately.
    /// </summary>
    private void AddInGameObjects()
    {
        if (cinematic == null) {
            cinematic = NGUITools.AddChild(GuiBase.PanelCenter, cinematicPrefab.gameObject).GetComponent<Cinematic>();
            // The z of -30 sets its depth against the popups below, which use -40.
            cinematic.transform.localPosition = new Vector3(0, 0, -30);
            NGUITools.SetActive(cinematic.gameObject, false);
        }

        bottomPanel = NGUITools.AddChild(GuiBase.PanelCenter, BottomPanelPrefab.gameObject).GetComponent<BottomPanel>();
        bottomPanel.ManualStart();
    }

    internal void ShowRessurectScreen()
    {
        // Clears the resurrect mode before the prelose screen appears.
        Session.RessurectMode = DefeatMode.None;
        PreloseScreen preloseScreen = NGUITools.AddChild(GuiBase.PanelCenter, PreloseScreenPrefab.gameObject).GetComponent<PreloseScreen>();
        preloseScreen.transform.localPosition = new Vector3(0, 0, -40);
        preloseScreen.StartAnimation();
    }

    /// <summary>
    /// Copies the session's reward results into the win screen. Closing it quits the current game
    /// logic and then loads either the upgrade screen or the next level.
    /// </summary>
    internal void ShowCampaignVictory(System.Action onClose)
    {
        GameInfo res = Session.sessionPlayer.gameInfo;
        WinScreenNew winScreen = NGUITools.AddChild(GuiBase.PanelCenter, WinScreenNewPrefab.gameObject).GetComponent<WinScreenNew>();
        winScreen.transform.localPosition = new Vector3(0, 0, -40);
        winScreen.SetDifficulty(Session.sessionPlayer.DifficultyLevel);
        winScreen.SetStars(res.RewardStars, res.RewardStarsOld);
        winScreen.SetBuildings(res.NewBuildings);
        winScreen.SetUnits(res.NewMonsters);
        winScreen.SetSpells(res.NewSpells);
        winScreen.SetArtifacts(res.CollectedArtifacts);
        winScreen.SetBrokenArtifacts(res.BrokenArtifacts);
        winScreen.SetGold(res.TotalGold);
        winScreen.SetAction(() =>
                            {
                                The.gameLogic.OnQuit();
                                Session.sessionPlayer.LoadUpgradeScreenOrNextLevel();  
                            });
            
        winScreen.StartAnimation();
    }

    /// <summary>
    /// Registered as the ScreenManager callback in ManualStart. The GUI resize factor is refreshed
    /// first, then every live element re-lays itself out. Most of them are null-checked, but
    /// bottomPanel is not, so it must already exist.
    /// </summary>
    public void ResizeScreen(Vector2 newScreenSize, bool isFullscreen)
    {
        GuiBase.UpdateResizeKoef(true);
        if (ingameMenu != null) {
            ingameMenu.SyncFullScreen();
        }

        if (cinematic != null) {
            cinematic.ResizeLines();
        }
       
        bottomPanel.ResizeScreen();
       
        if (The.ui.minimap != null) {
            The.ui.minimap.ResizeScreen();
        }

        if (The.ui.minimapPanel != null)
        {
            The.ui.minimapPanel.Resize();
        }
        if (logic != null) 
        {
            The.ui.OnResizeScreen();
        }

        if (hpListener != null)
        {
            hpListener.Resize();
        }
        foreach (SmallBuildPanel smallBuildPanel in smallBuildPanels)
        {
            smallBuildPanel.SetPanelPositionAndSize();
        }
    }

    /// <summary>
    /// Slides the three top panels 200 units off screen over 0.2 seconds, disables the per-spawn
    /// panels and the minimap, and saves the current UI status. ShowGameGUI reverses each of these
    /// steps.
    /// </summary>
    public void HideGameGUI()
    {
        // Hide pannels
        bottomPanel.HideGameGUI();

        // Hide top left
        float animationTime = 0.2f;
        TweenPosition.Begin(GuiBase.PanelTopLeft, animationTime, new Vector3(-200, 0, 0));
        TweenPosition.Begin(GuiBase.PanelTopRight, animationTime, new Vector3(200, 0, 0));
        TweenPosition.Begin(GuiBase.PanelTop, animationTime, new Vector3(0, 200, 0));

        foreach (SmallBuildPanel smallBuildPanel in smallBuildPanels)
        {
            smallBuildPanel.DisablePanel();
        }
        The.ui.MinimapEnabled = false;

        prevStatus = The.ui.uiStatus;
        The.ui.uiStatus = UIStatus.RemovedGameGui;
        // Turns off Unity's immediate-mode GUI, which also stops the OnGUI spin buttons from
        // reacting.
        GUI.enabled = false; // hide scroll buttons
    }


    /// <summary>
    /// Returns early while a cinematic is enabled, so the game GUI stays hidden for the whole
    /// cinematic. It tweens the panels back to their origin in 0.1 seconds.
    /// </summary>
    public void ShowGameGUI()
    {
        if (cinematic != null && cinematic.cinematicEnabled) {
            return;
        }

        // Show Game gui pannels;
        bottomPanel.ShowGameGUI();
        // Show top left panel
        TweenPosition.Begin(GuiBase.PanelTopLeft, 0.1f, new Vector3(0, 0, 0));
        TweenPosition.Begin(GuiBase.PanelTopRight, 0.1f, new Vector3(0, 0, 0));
        TweenPosition.Begin(GuiBase.PanelTop, 0.1f, new Vector3(0, 0, 0));
        foreach (SmallBuildPanel smallBuildPanel in smallBuildPanels)
        {
            smallBuildPanel.EnablePanel();
        }

        The.ui.MinimapEnabled = true;
        // Restores the status only if HideGameGUI saved one, then clears it so a second call does
        // not restore it again.
        if (prevStatus != UIStatus.Null) {
            The.ui.uiStatus = prevStatus;
            prevStatus = UIStatus.Null;
        }
    }

    public void ResearchWindowTiers()
    {
    }


    /// <summary>
    /// One entry of the tutorial highlight stack: the highlighted object, the arrow attached to it,
    /// and whether that entry blocks input.
    /// </summary>
    class AnimateObject
    {
        public GameObject animateObject;
        public GameObject Arrow;
        public bool inputBlocked;

        public void Clear()
        {
            animateObject = null;
            Arrow = null;
            inputBlocked = false;
        }
    }
    /// <summary>
    /// Used as a stack: the last entry is the visible highlight, and entries below it have their
    /// arrows hidden.
    /// </summary>
    List<AnimateObject> AnimatedObjects = new List<AnimateObject>();

    /// <summary>
    /// Returns the slot of the last spawn, in buildingSpawns order, that is enabled, buildable now
    /// for this role by the local player and visible to that player. If no spawn passes all four
    /// checks, it returns null.
    /// </summary>
    internal Slot GetBuildingSlotForBuildingKind(BuildingRole buildingRole)
    {
        Slot result = null;
        foreach(BuildingSpawn buildingSpawn in The.gameLogic.buildingSpawns)
        {
            if (buildingSpawn.slot.Enabled && buildingSpawn.IsAllowedToBuid(The.Players.Local) &&
                buildingSpawn.IsAllowedToBuidNow(buildingRole, The.Players.Local) &&
                The.Players.Local.Vision.IsVisible(buildingSpawn.transform.position))
            {
                result = buildingSpawn.slot;
            }
        }
        return result;
    }

    void Update()
    {
        // Nothing runs before the game starts, so the hero and the aim marker are not touched
        // during setup.
        if(!The.gameLogic.GameStarted)
            return;
            
        // Aim point
        if (Monster.IsAlive(The.Players.Local.Hero) && The.Players.Local.Hero.CurrentTarget != null) {
            aimPoint.transform.position = The.Players.Local.Hero.CurrentTarget.hitTarget.transform.position + The.Players.Local.Hero.CurrentTarget.damageZoneOffset;
            if (!aimPoint.gameObject.activeInHierarchy) {
                aimPoint.gameObject.SetActive(true);
                aimPoint.animation.Play("AimPointStartAnimation");
                aimPoint.animation.PlayQueued("AimPointAnimation");
            }
        } else
        {
            aimPoint.gameObject.SetActive(false);
        }
            
      

        // The bottom panel is updated manually only while panelShown is false.
        if (bottomPanel != null && !bottomPanel.panelShown) {
            bottomPanel.ManualUpdate();
        }
    }

    /// <summary>
    /// Tells every registered listener of every resource type to refresh; an empty dictionary does
    /// nothing.
    /// </summary>
    public void DrawResources()
    {
        foreach (KeyValuePair<ResourceType, List<IResourcesListener>> pair in resourceListeners)
        {
            foreach (IResourcesListener listener in pair.Value)
            {
                listener.UpdateResources();
            }
        }
    }


     
    /// <summary>
    /// Unity's screen point is multiplied by the UI camera scale, so the result is in scaled GUI
    /// coordinates rather than raw pixels. ScreenToWorldPoint does not apply this scale.
    /// </summary>
    internal Vector3  WorldToScreenPoint(Vector3 vector3)
    {
        return The.camera.WorldToScreenPoint(vector3) * The.ui.CameraScale;        
    }
    internal Vector3 ScreenToWorldPoint(Vector3 vector3)
    {
        return The.camera.ScreenToWorldPoint(vector3);
    }

    /// <summary>
    /// A null target does nothing. Otherwise the camera follows the transform and it becomes the
    /// selected building, which then excludes it from the next left and right search.
    /// </summary>
    internal void GoToClosestAny(Transform closestBuilding = null)
    {
        if (closestBuilding != null)
        {
            The.ui.CameraFollow(closestBuilding, 1f, 2f);
            The.ui.CurrentSelectedBuilding = closestBuilding;
        }
    }

    /// <summary>
    /// Does nothing outside building mode, so the three targets keep their old values. Otherwise it
    /// clears them and scans every spawn. A visible non-main building owned by the local player, or
    /// an empty slot that can be built on, is a candidate unless it is the current selection.
    /// </summary>
    internal void FindClosestBuildingAndSlot()
    {
        if (The.ui.uiStatus == UIStatus.BuildingMode)
        {

            The.ui.closestBuildingOrSlotLeft = null;
            The.ui.closestBuildingOrSlotRight = null;
            The.ui.firstBuildingOrSlot = null;

            foreach (BuildingSpawn spawn in The.gameLogic.buildingSpawns)
            {
                Building building = spawn.building;
                if (building != null && building.buildingRole != BuildingRole.Main && building.attackable.player == The.Players.Local && The.Players.Local.Vision.IsVisible(spawn.slot.transform.position))
                {
                    Vector3 screenPoint = WorldToScreenPoint(building.transform.position + building.healthBar.attackable.config.HealthBarOffset);
                    // Only x is compared below. Flipping y to top-down does not change which side
                    // a point falls on.
                    screenPoint.y = GuiBase.screenHeight - screenPoint.y;
                    
                    // Right side: among candidates whose screen x is past the centre, the one with
                    // the smallest world x is kept, which is the nearest one to the right. For
                    // example, with buildings at x 12 and 15, both right of centre, 12 wins. A
                    // point exactly on the centre is neither left nor right.
                    if (The.ui.CurrentSelectedBuilding != building.transform  && screenPoint.x > GuiBase.screenCenterX)
                    {
                        if (The.ui.closestBuildingOrSlotRight == null)
                        {
                            The.ui.closestBuildingOrSlotRight = building.transform;
                        } else if (The.ui.closestBuildingOrSlotRight.position.x > building.transform.position.x)
                        {
                            The.ui.closestBuildingOrSlotRight = building.transform;
                        }
                    }

                    // Left side mirrors this and keeps the largest world x among candidates left
                    // of centre.
                    if (The.ui.CurrentSelectedBuilding != building.transform && screenPoint.x < GuiBase.screenCenterX)
                    {
                        if (The.ui.closestBuildingOrSlotLeft == null)
                        {
                            The.ui.closestBuildingOrSlotLeft = building.transform;
                        }
                        else if (The.ui.closestBuildingOrSlotLeft.position.x < building.transform.position.x)
                        {
                            The.ui.closestBuildingOrSlotLeft = building.transform;
                        }
                    }

                    // The first target is the candidate furthest toward the player's start side.
                    // Facing Right, the smallest x wins; facing Left, the largest x wins. Other
                    // directions leave it unchanged.
                    switch(The.Players.Local.DefaultDirection)
                    {
                        case GraphDirection.Right:
                        if (The.ui.firstBuildingOrSlot == null || The.ui.firstBuildingOrSlot.position.x > building.transform.position.x)
                        {
                            The.ui.firstBuildingOrSlot = building.transform;
                        }
                        break;
                        case GraphDirection.Left:
                        if (The.ui.firstBuildingOrSlot == null || The.ui.firstBuildingOrSlot.position.x < building.transform.position.x)
                        {
                            The.ui.firstBuildingOrSlot = building.transform;
                        }
                        break;
                    }
                }

                // Empty slots compete in the same three searches as buildings, but their slot
                // transform is stored so the camera goes to the slot.
                if (building == null && spawn.slot.CanBuildOnSlotAny())
                {
                    Vector3 screenPoint = WorldToScreenPoint(spawn.transform.position);
                    screenPoint.y = GuiBase.screenHeight - screenPoint.y;

                    if (The.ui.CurrentSelectedBuilding != spawn.transform)
                    {
                        if (screenPoint.x > GuiBase.screenCenterX)
                        {
                            if (The.ui.closestBuildingOrSlotRight == null || The.ui.closestBuildingOrSlotRight.position.x > spawn.transform.position.x)
                            {
                                The.ui.closestBuildingOrSlotRight = spawn.slot.transform;
                            }
                        }

                        if (screenPoint.x < GuiBase.screenCenterX)
                        {
                            if (The.ui.closestBuildingOrSlotLeft == null || The.ui.closestBuildingOrSlotLeft.position.x < spawn.transform.position.x)
                            {
                                The.ui.closestBuildingOrSlotLeft = spawn.slot.transform;
                            }
                        }
                        switch (The.Players.Local.DefaultDirection)
                        {
                            case GraphDirection.Right:
                                if (The.ui.firstBuildingOrSlot == null || The.ui.firstBuildingOrSlot.position.x > spawn.transform.position.x)
                                {
                                    The.ui.firstBuildingOrSlot = spawn.slot.transform;
                                }
                                break;
                            case GraphDirection.Left:
                                if (The.ui.firstBuildingOrSlot == null || The.ui.firstBuildingOrSlot.position.x < spawn.transform.position.x)
                                {
                                    The.ui.firstBuildingOrSlot = spawn.slot.transform;
                                }
                                break;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Immediate-mode GUI, so it must be called from OnGUI. It refreshes the targets on each call
    /// and then draws two 70x220 buttons, centred vertically, 80 units in from the left and right
    /// edges. GUI.Button returns true in the frame of the click, which moves the camera to that
    /// side's target.
    /// </summary>
    internal void DrawBuildingOrUpgradesSpinButtons()
    {
        FindClosestBuildingAndSlot();

        GUIStyle style = GUI.skin.GetStyle("transparentbutton");

        if (The.ui.closestBuildingOrSlotLeft != null)
        {
            if (GUI.Button(new Rect(80, GuiBase.screenCenterY - 110, 70, 220), (Texture) PrefabLibrary.GetFace("left"), style))
            {
                GoToClosestAny(The.ui.closestBuildingOrSlotLeft.transform);
            }
        }
        if (The.ui.closestBuildingOrSlotRight != null)
        {
            if (GUI.Button(new Rect(GuiBase.screenWidth - 70 - 80, GuiBase.screenCenterY - 110, 70, 220), (Texture) PrefabLibrary.GetFace("right"), style))
            {
                GoToClosestAny(The.ui.closestBuildingOrSlotRight.transform);
            }
        }

    }
    /// <summary>
    /// Same layout as above, but each button appears only if the UI's ClosestSlotLeft or
    /// ClosestSlotRight is set.
    /// </summary>
    internal void DrawUpgradeSpinButtons()
    {
        FindClosestBuildingAndSlot();

        GUIStyle style = GUI.skin.GetStyle("transparentbutton");

        if (The.ui.ClosestSlotLeft != null)
        {
            if (GUI.Button(new Rect(80, GuiBase.screenCenterY - 110, 70, 220), (Texture)PrefabLibrary.GetFace("left"), style))
            {
                GoToClosestAny(The.ui.ClosestSlotLeft.transform);
            }
        }

        if (The.ui.ClosestSlotRight != null)
        {
            if (GUI.Button(new Rect(GuiBase.screenWidth - 70 - 80, GuiBase.screenCenterY - 110, 70, 220), (Texture)PrefabLibrary.GetFace("right"), style))
            {
                GoToClosestAny(The.ui.ClosestSlotRight.transform);
            }
        }
    }

    /// <summary>
    /// Same layout, driven by the UI's closestBuildingLeft and closestBuildingRight.
    /// </summary>
    internal void DrawBuildingSpinButtons()
    {
        FindClosestBuildingAndSlot();

        GUIStyle style = GUI.skin.GetStyle("transparentbutton");

        if (The.ui.closestBuildingLeft != null)
        {
            if (GUI.Button(new Rect(80, GuiBase.screenCenterY - 110, 70, 220), (Texture) PrefabLibrary.GetFace("left"), style))
            {
                GoToClosestAny(The.ui.closestBuildingLeft.transform);
            }
        }
        if (The.ui.closestBuildingRight != null)
        {
            if (GUI.Button(new Rect(GuiBase.screenWidth - 70 - 80, GuiBase.screenCenterY - 110, 70, 220), (Texture) PrefabLibrary.GetFace("right"), style))
            {
                GoToClosestAny(The.ui.closestBuildingRight.transform);
            }
        }
    }

    public void OnPause() 
    {
        if (userPauseSprite != null)
        {
            userPauseSprite.color = new Color(255, 0, 0); 
        }
    }

    public void OnUnpause() 
    {
        if (userPauseSprite != null)
        {
            userPauseSprite.color = new Color(255, 255, 255); 
        }
    }

    /// <summary>
    /// Forwards a resource change to the bottom panel, every upgrade button and every build panel,
    /// then redraws all resource listeners.
    /// </summary>
    public void NotifyResourcesGathered()
    {
        bottomPanel.NotifyResourcesGathered();
        foreach (SmallUpgradeButton button in smallUpgradeButtons)
        {
            button.NotifyResourcesGathered();
        }
        foreach (SmallBuildPanel panel in smallBuildPanels)
        {
            panel.NotifyResourcesGathered();
        }
        DrawResources();
    }

    /// <summary>
    /// The arrow has no rotation or offset and is attached to the bottom panel's tier button.
    /// </summary>
    public void AnimateTierUI(bool start, bool blocker = false)
    {
        TutorialAnimateObject(start, new Vector3(0, 0, 0), bottomPanel.tierButton.gameObject, Vector2.zero, blocker);
    }
    /// <summary>
    /// Highlights the bottom-panel button for this monster kind. If no button matches, nothing
    /// happens and no warning is logged.
    /// </summary>
    public void AnimateMonsterUI(MonsterKind monster, bool start, bool blocker = false)
    {
        AbilityButtonSimple abilityButton = bottomPanel.GetMatchMonsterKindButton(monster);
        if (abilityButton)
        {
            AnimateAbilityButton(start, abilityButton, blocker);
        }
    }
    public void AnimateSpellUI(SpellKind spell, bool start, bool blocker = false)
    {
        AbilityButtonSimple abilityButton = bottomPanel.GetMatchSpellKindButton(spell);
        if (abilityButton)
        {
            AnimateAbilityButton(start, abilityButton, blocker);
        }
    }

    private void AnimateAbilityButton(bool start, AbilityButtonSimple abilityButton, bool blocker)
    {
        GameObject animateObject = abilityButton.gameObject;
        TutorialAnimateObject(start, new Vector3(0, 0, 0), animateObject, Vector2.zero, blocker);        
    }

    /// <summary>
    /// The arrow is turned 90 degrees and offset by (-80, -60) from the build button.
    /// </summary>
    public void AnimateBuildIcon(bool show, bool blocker = false)
    {
        GameObject animateObject = buttonBuild;
        TutorialAnimateObject(show, new Vector3(0, 0, 90), animateObject, new Vector2(-80, -60), blocker);
    }
    /// <summary>
    /// Wood and Crystal keep a zero offset and a 270-degree arrow. Gold moves 280 units left and
    /// turns the arrow to 90 degrees. The first listener registered for the type is the one
    /// highlighted.
    /// </summary>
    public void AnimateResource(ResourceType resourceType, bool show, bool blocker)
    {
        Vector2 offset = Vector2.zero;
        Vector3 arrowRotation = new Vector3(0, 0, 270);
        
        switch (resourceType)
        {
            case ResourceType.Wood:
                break;
            case ResourceType.Crystal:
                break;
            case ResourceType.Gold:
                offset = new Vector2(-280, 0);
                arrowRotation = new Vector3(0, 0, 90);
                break;
            default: break;
        }
        
        IResourcesListener listener = resourceListeners[resourceType][0];
        TutorialAnimateObject(show, arrowRotation, listener.GetGameObject(), offset, blocker);
    }

    /// <summary>
    /// Highlights the role's button on the first panel whose spawn matches, and logs a warning if
    /// no panel belongs to that spawn.
    /// </summary>
    public void AnimateSpawnButton(BuildingSpawn buildingSpawn, BuildingRole role, bool show = true, bool blocker = false)
    {
        foreach (SmallBuildPanel panel in smallBuildPanels)
        {
            if (panel.BuildingSpawn == buildingSpawn)
            {
                TutorialAnimateObject(show, new Vector3(0, 0, 180), panel.GetSmallBuildButton(role).gameObject, Vector3.zero, blocker);
                return;
            }
        }
        Debug.LogWarning("No button found " + role);
    }
    public void AnimateSpawnDestroyButton(BuildingSpawn buildingSpawn, bool show, bool blocker)
    {
        foreach (SmallBuildPanel panel in smallBuildPanels)
        {
            if (panel.BuildingSpawn == buildingSpawn)
            {
                TutorialAnimateObject(show, new Vector3(0, 0, 180), panel.destroyButton.gameObject, Vector3.zero, blocker);
                return;
            }
        }
        Debug.LogWarning("No button found " + buildingSpawn);
    }

    /// <summary>
    /// When starting, only the first button for the spawn is highlighted. When stopping, the loop
    /// goes on and sends a stop for every button bound to that spawn.
    /// </summary>
    public void AnimateUpgradeIcon(BuildingSpawn spawn, bool start, bool blocker = false)
    {
        foreach (SmallUpgradeButton upgButton in smallUpgradeButtons)
        {
            if (upgButton.buildingSpawn == spawn)
            {
                TutorialAnimateObject(start, new Vector3(0, 0, 180), upgButton.gameObject, Vector2.zero, blocker);
                if (start)
                {
                    return;
                }
            }
        }
    }

    public bool IsSomethingAnimated()
    {
        return (AnimatedObjects.Count > 0);
    }
    /// <summary>
    /// Shared entry point for every highlight. Showing pushes an entry: it rejects a null object,
    /// refuses once more than 10 entries exist (so at most 11), hides the previous top arrow,
    /// attaches a new arrow and sets inputBlocked if the entry is a blocker. Hiding removes the
    /// entry matching animateObject, or pops the top one when null is passed. It then recomputes
    /// inputBlocked, destroys that object's arrow and fade, and shows the new top arrow.
    /// </summary>
    void TutorialAnimateObject (bool show, Vector3 arrowAngle, GameObject animateObject, Vector2 offset, bool blocker = true)
    {
        if (show) {
            if (animateObject == null) {
                Debug.LogError("animateObject == null");
                return;
            }
            
            if (AnimatedObjects.Count > 10) {
                Debug.LogError("Too many animated objects");
                return;
            }

            // Only logged: a non-blocking highlight is still pushed on top of a blocking one, and
            // input stays blocked.
            if (inputBlocked && !blocker) {
                Debug.LogError("Non blocker animated objects over blocker");
            }

            if (AnimatedObjects.Count > 0) {
                HideAnimatedObject(AnimatedObjects[AnimatedObjects.Count-1].Arrow);
            }
            
           AnimateObject ao = new AnimateObject{animateObject = animateObject, inputBlocked = blocker};
            if (blocker) {
                inputBlocked = true;
            }

            ao.Arrow = CreateAninatedArrow(arrowAngle, animateObject, offset, blocker);
            AnimatedObjects.Add(ao);
        } else {
            if (AnimatedObjects.Count == 0) {
                Debug.LogError("No animated objects " + animateObject);
                return;
            }
            
            if (animateObject != null) {
                bool matched = false;
                foreach (AnimateObject animatedObj in AnimatedObjects) {
                    if (animatedObj.animateObject == animateObject) {
                        AnimatedObjects.Remove(animatedObj);
                        matched = true;
                        break;
                    }
                }
                if (!matched) {
                    Debug.LogError("Cannot remove animated objects " + animateObject);
                }
            } else {
                // A null argument pops the top entry, and its object is used below to find the
                // arrow to destroy.
                AnimateObject animatedObj = AnimatedObjects[AnimatedObjects.Count - 1];
                AnimatedObjects.RemoveAt(AnimatedObjects.Count - 1);
                animateObject = animatedObj.animateObject;
            }

            // Recalc input blocker
            inputBlocked = false;
            
            foreach (AnimateObject animatedObj in AnimatedObjects) {
                inputBlocked = inputBlocked || animatedObj.inputBlocked;
            }

            DestroyAnimatedArrow(animateObject, true);
            // Only the new top arrow is re-shown. For example, with A, B and C pushed and C
            // popped, B's arrow, hidden when C was pushed, becomes visible again.
            if (AnimatedObjects.Count > 0) {
                ShowAnimatedObject(AnimatedObjects[AnimatedObjects.Count - 1].Arrow);
            }
        }
    }

    void ShowAnimatedObject(GameObject arrow)
    {
        NGUITools.SetActive(arrow, true);
    }

    void HideAnimatedObject(GameObject animatedObject)
    {
        NGUITools.SetActive(animatedObject, false);
    }

    /// <summary>
    /// Finds the arrow and the fade by the clone names that NGUITools.AddChild produced from the
    /// prefabs.
    /// </summary>
    static void DestroyAnimatedArrow(GameObject animateObject, bool removeBlock)
    {
        if (animateObject == null) {
            return;
        }
        Transform toDestroy = animateObject.transform.FindChild("TutorialArrowAbilities(Clone)");
        if (toDestroy != null)
        {
            // Unity's Destroy is deferred to the end of the frame, so the arrow is renamed first.
            // This stops CreateAninatedArrow from finding the dying arrow in the same frame and
            // reusing it.
            toDestroy.name = "TutorialArrowAbilitiesDestroyed";
            Destroy(toDestroy.gameObject);
        }
        if (removeBlock)
        {
            Transform goDestroy = animateObject.transform.FindChild("BackFade(Clone)");
            if (goDestroy != null)
            {
                Destroy(goDestroy.gameObject);
            }
        }
    }

    /// <summary>
    /// Reuses an arrow already attached to the object; otherwise it instantiates one from
    /// ui/TutorialArrowAbilities. A blocker also gets a full-screen fade behind the object. In both
    /// cases the arrow is placed at the offset, pushed 50 units toward the camera.
    /// </summary>
    GameObject CreateAninatedArrow(Vector3 arrowAngle, GameObject animateObject, Vector2 offset, bool blocker)
    {
        Transform arrow = animateObject.transform.FindChild("TutorialArrowAbilities(Clone)");
        if (arrow == null)
        {
            GameObject tutorialArrowPrefab = (GameObject) Resources.Load("ui/TutorialArrowAbilities");
            if (blocker)
            {
                GameObject blockAnimatePane = (GameObject) Resources.Load("ui/BackFade");
                // AddChild gives the new child its parent's layer, so the fade's own prefab layer
                // is saved here and restored afterwards.
                int origLayer = blockAnimatePane.gameObject.layer;
                Transform backPane = NGUITools.AddChild(animateObject.gameObject, blockAnimatePane).transform;
                backPane.gameObject.layer = origLayer;
                // Scaled to 5000x5000 and drawn at depth -10 so it covers the screen behind the
                // highlighted control. It then fades from 0 to 0.5 alpha over one second.
                backPane.localScale = new Vector3(5000, 5000, 1);
                backPane.localPosition = new Vector3(0, 0, 1);
                var uiSprite = backPane.GetComponent<UISprite>();
                if (uiSprite != null)
                {
                    uiSprite.depth = -10;
                }
                else
                {
                    var sprite = backPane.GetComponent<XmlSprite>();
                    if (sprite != null)
                    {
                        sprite.depth = -10;
                    }
                }
                var tween = TweenAlpha.Begin(backPane.gameObject, 1.0f, 0.5f);
                tween.from = 0f;
            }
            // Setting the layer on the loaded prefab gives the arrow clone the same layer as the
            // object it points at.
            tutorialArrowPrefab.gameObject.layer = animateObject.gameObject.layer;
            var arrow1 = NGUITools.AddChild(animateObject.gameObject, tutorialArrowPrefab).transform;
            arrow1.transform.localEulerAngles = arrowAngle;
            arrow = arrow1;
        }
        arrow.transform.localPosition = offset;
        arrow.transform.localPosition += new Vector3(0, 0, -50);
        return arrow.gameObject;
    }

    /// <summary>
    /// Skipped below Simple quality. Otherwise it spawns a floating label with one line per
    /// non-zero, non-energy cost, such as a cost of 5 of a resource giving "-5 [" plus the
    /// lower-cased resource name and "]". The label fades from full alpha to zero over 3 seconds
    /// and is destroyed at the same moment. directionY sets the vertical end point of the label's
    /// tween.
    /// </summary>
    public void AnimatePrice(GameResources cost, int directionY, Vector3 position = default(Vector3))
    {
        // Do not animate on screens without gpu

        if (!QualityDetection.IsAtleast(Quality.Simple)) {
            return;
        }

        Transform priceTransform = NGUITools.AddChild(GuiBase.PopupPanelNoResize, priceCostPrefab.gameObject).transform;
        priceTransform.FindChild("Label").GetComponent<TweenPosition>().to = new Vector3(24, directionY, -20);

        StringBuilder builder = new StringBuilder(128);
        int colorIndex = 0;
        foreach (var pair in cost)
        {
            if (pair.Value != 0 && pair.Key != ResourceType.Energy)
            {
                builder.AppendLine("-" + pair.Value + " [" + pair.Key.ToString().ToLower() + "]");
                colorIndex++;
            }
        }
        priceTransform.FindChild("Label").GetComponent<UILabel>().text = builder.ToString();

        TweenAlpha.Begin(priceTransform.gameObject, 3.0f, 0.0f).from = 1f;
        // The default zero vector means "keep the spawn position", so a price cannot be placed at
        // the world origin on purpose.
        if (position != default(Vector3))
        {
            priceTransform.position = position;
        }
        Destroy(priceTransform.gameObject, 3.0f);
            
    }

    /// <summary>
    /// A main building reuses the bottom panel's tier button. Any other building gets a new button
    /// under the minimap panel. The icon name is the lower-cased kind name followed by
    /// -building-icon16.
    /// </summary>
    public IBuildingStateListener CreateBuildingButtonListener(BuildingKind buildingKind, BuildingSpawn buildingSpawn, Building building)
    {
        string atlasName = buildingKind.ToString().ToLower() + "-building-icon16";
        SmallUpgradeButton ret = null;
        if (building.buildingRole != BuildingRole.Main)
        {
            ret = NGUITools.AddChild(The.ui.minimapPanel.gameObject, SmallUpgradeButtonPrefab.gameObject).GetComponent<SmallUpgradeButton>();
        } else
        {
            ret = bottomPanel.tierButton;
        }
        ret.SetIcon(atlasName);
        ret.ResetCooldown();  
        ret.SetBuildingSpawn(buildingSpawn, building);
        // Orders buttons by spawn x. The difference is scaled by 10 and truncated to int, so
        // spawns less than 0.1 apart compare as equal. For example, x 1.25 against 1.2 gives 0.5,
        // which becomes 0.
        smallUpgradeButtons.Sort((x, y) =>
        {
            int spawnx = (int)(x.buildingSpawn.transform.position.x*10 - y.buildingSpawn.transform.position.x*10);
            return spawnx;
        });
        ret.SetInitialPosition();
        // Passes false, so SetPosition is called with immediate set to false.
        ReorderUpgradebuttons(false);
        return ret;
    }

    internal void ReorderUpgradebuttons(bool immidiate = true)
    {
        for (int i = 0; i < smallUpgradeButtons.Count; ++i)
        {
            var button = smallUpgradeButtons[i];
            button.buttonIndex = i;
            button.SetPosition(immidiate);
        }
    }

    /// <summary>
    /// Any open skill-pick popups are terminated first, so only the new one remains. The new popup
    /// is shown at 0.8 scale for the local player's session, and onTerminate is handed to it.
    /// </summary>
    public void ShowLevelupWindow(bool withParticles = false, Action onTerminate = null)
    {
        The.ui.CameraFollowHero(The.Players.Local.Hero, 1f, 2f);
        var popups = UnityEngine.Object.FindObjectsOfType(typeof(SkillPickPanel)).Cast<SkillPickPanel>();
        foreach (var popup in popups)
        {
            popup.TerminatePopup();
        }

        SkillPickPanel info = NGUITools.AddChild(GuiBase.PanelCenter, SkillPickPanelPrefab.gameObject).GetComponent<SkillPickPanel>();
        info.transform.localScale = Vector3.one*0.8f;
        info.SetSessionPlayer(The.Players.Local.sessionPlayer);
        info.onTerminate = onTerminate;
        info.StartCustomAnimation(withParticles);
    }

    public SmallBuildPanel CreateBuildingSpawnListener(BuildingSpawn buildingSpawn)
    {
        // Parented to the spawn at its local origin, so the panel follows the spawn. Registering
        // it means resize, hide, show and notifications reach it.
        SmallBuildPanel button = NGUITools.AddChild(buildingSpawn.gameObject, SmallBuildPanelPrefab.gameObject).GetComponent<SmallBuildPanel>();
        smallBuildPanels.Add(button);
        button.transform.localPosition = Vector3.zero;
        button.SetBuildingSpawn(buildingSpawn);
        return button;
    }

    public void UpdateSmallBuildPanels()
    {
        foreach (SmallBuildPanel smallBuildPanel in smallBuildPanels) 
        {
            smallBuildPanel.DrawButtons();
        }
    }

    /// <summary>
    /// The fullscreen highlight is never a blocker.
    /// </summary>
    public void AnimateFullScreen(bool enable)
    {
        TutorialAnimateObject(enable, new Vector3(0, 0, 90), fullscreenButton.gameObject, new Vector2(0, 0), false);
    }

    /// <summary>
    /// Each call with a null object pops the top entry, so the loop ends once the stack is empty
    /// and leaves inputBlocked false.
    /// </summary>
    public void CancelAllAnimateObject()
    {
        while (AnimatedObjects.Count > 0) {
            TutorialAnimateObject(false, Vector3.zero, null, Vector2.zero);
        }
    }
    /// <summary>
    /// Returns the top highlighted object. Calling it with an empty stack makes the list indexer
    /// throw.
    /// </summary>
    public UnityEngine.Object GetCurrentAnimatedObject()
    {
        return AnimatedObjects[AnimatedObjects.Count - 1].animateObject;
    }
}
