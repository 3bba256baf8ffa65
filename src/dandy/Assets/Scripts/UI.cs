/*
 * Runs in-game input and screen state around a shared uiStatus. ManualStart builds the shader
 * lookup tables, fog of war, camera effect and minimap objects. ManualUpdate advances the camera
 * scroller and timed messages and recomputes the nearest slots and buildings; it handles spell
 * taps and keyboard hero movement only outside cinematic mode and before the game ends.
 * TryCastSpell enters WaitForSpellTarget, and FinishTargeting or SetCinematicMode leave it. Goal
 * text is stored in goalText so that OnGuiStarted can show it on a bottom panel that appears
 * later; that method reads minimapPanel, which only ManualStart creates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UI : Script
{
    /// <summary>
    /// Name of a child object that keeps a GUI element usable while the gui blocks input, if the
    /// element or any of its ancestors has such a child.
    /// </summary>
    private const string TutorialArrowName = "TutorialArrowAbilities(Clone)";
    /// <summary>
    /// Widest distance from the tap ray at which TargetSpell still picks a slot; the comparison is
    /// strict.
    /// </summary>
    private const float SlotPickDistance = 3f;

    /// <summary>
    /// Static flag recomputed by UpdateQualitySettings: true from quality level 2 upward.
    /// </summary>
    public static bool AllowTransaparency = true;
    /// <summary>
    /// True only at quality level 0 or 1, and only when ManualStart registered at least one mobile
    /// shader pair.
    /// </summary>
    public static bool UseMobileShader;

    public static float PhoneK
    {
        get
        {
            // Diagonal in inches, with dpi floored at 1 so a reported dpi of 0 can't divide by
            // zero. 5 inches or less gives 1 and 9 or more gives 0; for example, 1920x1080 at 440
            // dpi is about 5.0 in, so (9-5)/4 ≈ 1.
            float inches = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Mathf.Max(1f, Screen.dpi);
            return Mathf.Clamp01((9f - inches) / 4f);
        }
    }

    /// <summary>
    /// A point is a move area when it lies above the bottom GUI band (mainCameraHeight as a
    /// fraction of screen height) and, if the UI exists, is not over a GUI element.
    /// </summary>
    public static bool IsHeroMoveArea(Vector2 position)
    {
        return position.y > GuiBase.mainCameraHeight * Screen.height && (The.ui == null || !The.ui.IsOnGuiElement(position));
    }

    /// <summary>
    /// Parallel arrays: entry i of each pairs with entry i of normalShaders. ManualStart skips a
    /// pair with a null or a missing index.
    /// </summary>
    public Shader[] normalShaders = new Shader[0];
    public Shader[] transparentShaders = new Shader[0];
    public Shader[] mobileShaders = new Shader[0];
    public AccumulatedNumber damageTextPrefab;
    public Transform fogOfWarPrefab;
    public Camera minimapCamera;

    /// <summary>
    /// Filled in ManualStart; the Inversed table maps a transparent shader back to its normal one.
    /// </summary>
    internal Dictionary<Shader, Shader> TransparentMonsterShaders = new Dictionary<Shader, Shader>();
    internal Dictionary<Shader, Shader> TransparentMonsterShadersInversed = new Dictionary<Shader, Shader>();
    internal Dictionary<Shader, Shader> MobileMonsterShaders = new Dictionary<Shader, Shader>();

    /// <summary>
    /// WaitForSpellTarget is set by TryCastSpell. Popup and RemovedGameGui stop hero movement and
    /// block GUI elements.
    /// </summary>
    internal UIStatus uiStatus = UIStatus.Normal;
    internal bool AllowHeroMove = true;
    internal bool CinematicMode { get; private set; }
    internal bool IsCameraLocked { get; private set; }
    internal bool MinimapEnabled
    {
        // Reads only the panel's state; the setter switches both the panel object and the minimap
        // component, each only when it exists.
        get { return minimapPanel != null && minimapPanel.gameObject.activeSelf; }
        set
        {
            if (minimapPanel != null)
                minimapPanel.gameObject.SetActive(value);
            if (minimap != null)
                minimap.enabled = value;
        }
    }
    internal float CameraScale = 1f;

    internal Transform FogOfWar;
    /// <summary>
    /// The first camera component whose type name contains "Effect"; otherwise a FollowTarget on a
    /// new CameraFX object tracking the camera.
    /// </summary>
    internal Behaviour cameraFX;
    internal Messages messages = new Messages();
    internal Minimap minimap;
    internal MinimapPanel minimapPanel;

    /// <summary>
    /// Left out of the nearest-object search, and reset whenever building mode is toggled.
    /// </summary>
    internal Transform CurrentSelectedBuilding;
    internal Transform closestBuildingOrSlotLeft;
    internal Transform closestBuildingOrSlotRight;
    internal Transform firstBuildingOrSlot;
    /// <summary>
    /// Nearest own non-main buildings and free buildable slots on each side of the camera's x. They
    /// are rebuilt on every ManualUpdate and are null when nothing qualifies.
    /// </summary>
    internal Transform closestBuildingLeft;
    internal Transform closestBuildingRight;
    internal Transform ClosestSlotLeft;
    internal Transform ClosestSlotRight;

    /// <summary>
    /// Spell waiting for a tap. TryCastSpell sets it together with WaitForSpellTarget, and
    /// FinishTargeting clears it.
    /// </summary>
    private Spell targetingSpell;
    private string goalText = string.Empty;

    internal void ManualStart()
    {
        // If normal shaders repeat, the last pair wins. Entries past the end of a shorter array
        // stay unmapped.
        for (int i = 0; i < normalShaders.Length; i++)
        {
            if (i < transparentShaders.Length && normalShaders[i] != null && transparentShaders[i] != null)
            {
                TransparentMonsterShaders[normalShaders[i]] = transparentShaders[i];
                TransparentMonsterShadersInversed[transparentShaders[i]] = normalShaders[i];
            }
            if (i < mobileShaders.Length && normalShaders[i] != null && mobileShaders[i] != null)
                MobileMonsterShaders[normalShaders[i]] = mobileShaders[i];
        }

        // Uses the prefab if set, otherwise an empty object, so FogOfWar is never null after this.
        if (fogOfWarPrefab != null)
            FogOfWar = (Transform)Instantiate(fogOfWarPrefab);
        else
            FogOfWar = new GameObject("FogOfWar").transform;
        if (The.camera != null)
        {
            // Made a sibling of the camera, so it moves with the camera's parent.
            FogOfWar.parent = The.camera.transform.parent;
            foreach (var behaviour in The.camera.GetComponents<MonoBehaviour>())
            {
                if (behaviour != null && behaviour.GetType().Name.Contains("Effect"))
                {
                    cameraFX = behaviour;
                    break;
                }
            }
        }
        // Reached when no effect component was found or there is no camera.
        if (cameraFX == null)
        {
            var anchor = new GameObject("CameraFX").AddComponent<FollowTarget>();
            anchor.target = The.camera != null ? The.camera.transform : null;
            cameraFX = anchor;
        }

        if (minimapCamera != null)
        {
            minimap = minimapCamera.gameObject.GetComponent<Minimap>();
            if (minimap == null)
                minimap = minimapCamera.gameObject.AddComponent<Minimap>();
            // Reuses an existing Minimap or adds one, then sets its viewport strip.
            minimap.ResizeScreen();
        }
        // Created without a parent; OnGuiStarted later moves it under the top panel.
        minimapPanel = new GameObject("MinimapPanel").AddComponent<MinimapPanel>();

        // Runs after the tables are filled, because UseMobileShader depends on
        // MobileMonsterShaders.
        UpdateQualitySettings();
    }

    internal void ManualUpdate()
    {
        if (The.gameLogic.cameraScroller != null)
            The.gameLogic.cameraScroller.ManualUpdate();

        messages.Update();
        FindClosestSlotsAndBuildings();

        // The camera, messages and nearest-object search above still run in cinematic mode and
        // after the game ends; only input handling stops here.
        if (CinematicMode || The.gameLogic.GameEnded)
            return;

        UpdateSpellTargeting();
        UpdateHeroMove();
    }

    private void OnGUI()
    {
        // Current is a copy, so expiry in Update can't disturb this loop.
        foreach (var message in messages.Current)
            GUILayout.Label(message.Text);
    }

    private void UpdateHeroMove()
    {
        if (!AllowHeroMove || uiStatus == UIStatus.Popup || uiStatus == UIStatus.RemovedGameGui)
            return;
        var local = The.Players.Local;
        if (local == null || !Monster.IsAlive(local.Hero))
            return;
        // Left is tested first, so holding both directions moves left.
        if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
            local.MoveHero(GraphDirection.Left);
        else if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
            local.MoveHero(GraphDirection.Right);
    }

    private void UpdateSpellTargeting()
    {
        if (uiStatus != UIStatus.WaitForSpellTarget || targetingSpell == null)
            return;
        // If the spell has left Casting and Idle, targeting ends without cancelling the spell.
        if (targetingSpell.spellState != SpellState.Casting && targetingSpell.spellState != SpellState.Idle)
        {
            FinishTargeting();
            return;
        }
        if (Input.GetMouseButtonDown(1) || Input.GetKeyDown(KeyCode.Escape))
        {
            CancelSpell(targetingSpell);
            return;
        }
        // An Idle spell keeps waiting: left clicks count only while it is Casting and off the GUI.
        // A failed tap leaves targeting on.
        if (!Input.GetMouseButtonDown(0) || targetingSpell.spellState != SpellState.Casting)
            return;
        Vector2 screenPosition = Input.mousePosition;
        if (IsOnGuiElement(screenPosition))
            return;
        if (TargetSpell(targetingSpell, screenPosition))
            FinishTargeting();
    }

    /// <summary>
    /// Returns whether the tap was accepted; false keeps the spell waiting. Kinds not listed, None
    /// among them, count as accepted.
    /// </summary>
    private bool TargetSpell(Spell spell, Vector2 screenPosition)
    {
        Ray ray = The.camera.ScreenPointToRay(screenPosition);
        switch (spell.RequiresTouchInput)
        {
            case TouchInputKind.AbsolutePosition:
                spell.ProcessScreenTouchInput(screenPosition);
                return true;
            case TouchInputKind.GraphPosition:
            {
                // Searches from the caster, or from the ray origin when there is no caster, on the
                // caster's graph or else the player's hero graph. An AttackRange of 0 or less
                // means no limit, and only the first returned position is used.
                Vector3 from = spell.caster != null ? spell.caster.Position : ray.origin;
                var graph = spell.caster != null && spell.caster.graphTraveler != null ? spell.caster.graphTraveler.graph : spell.player.HeroGraph;
                var positions = graph.GetNearesetPositionToRay(ray, from, spell.config.AttackRange > 0 ? spell.config.AttackRange : float.PositiveInfinity);
                if (!spell.ProcessGraphTouchInput(positions[0].Key))
                    return false;
                spell.AllowAction(null);
                return true;
            }
            case TouchInputKind.Attackable:
            {
                var target = spell.GetBestAttackableNearRay(ray);
                if (target == null)
                    return false;
                spell.AllowAction(target);
                return true;
            }
            case TouchInputKind.Slot:
            {
                // Picks the usable slot nearest the ray. For example, slots at 1.2 and 2.5 yield
                // 1.2; one at exactly 3.0 never qualifies.
                Slot best = null;
                float bestDistance = SlotPickDistance;
                foreach (var slot in The.gameLogic.Slots)
                {
                    if (!spell.CanUseSlot(slot))
                        continue;
                    float distance = Utils.DistanceToLine(ray, slot.transform.position);
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        best = slot;
                    }
                }
                if (best == null)
                    return false;
                spell.ProcessSlotTouchInput(best);
                return true;
            }
        }
        return true;
    }

    /// <summary>
    /// Leaves the spell alone and resets the status only if it is still WaitForSpellTarget, so a
    /// status set in the meantime, such as BuildingMode, is kept.
    /// </summary>
    private void FinishTargeting()
    {
        targetingSpell = null;
        if (uiStatus == UIStatus.WaitForSpellTarget)
            uiStatus = UIStatus.Normal;
    }

    /// <summary>
    /// Refused in cinematic mode or after the game ends. Another spell waiting for a target is
    /// cancelled first; casting the same one again is not. On success, a spell that needs touch
    /// input starts targeting.
    /// </summary>
    public bool TryCastSpell(Spell spell)
    {
        if (spell == null || CinematicMode || The.gameLogic.GameEnded)
            return false;
        if (targetingSpell != null && targetingSpell != spell)
            CancelSpell(targetingSpell);

        bool result;
        if (spell.config.DefaultAttack)
            result = spell.Cast(null, true, false); // the hero's own attack fires now: Spell.OnEnqueue never queues it
        else if (spell.caster != null && spell.spellContainer != null)
            result = spell.spellContainer.Enqueue(spell);
        else
            result = spell.Cast(null, true, false);

        if (result && spell.RequiresTouchInput != TouchInputKind.None)
        {
            targetingSpell = spell;
            uiStatus = UIStatus.WaitForSpellTarget;
        }
        return result;
    }

    /// <summary>
    /// Cancels through the spell container when there is one; targeting ends only if this was the
    /// waiting spell.
    /// </summary>
    public void CancelSpell(Spell spell)
    {
        if (spell == null)
            return;
        if (spell.spellContainer != null)
            spell.spellContainer.Cancel(spell);
        else
            spell.Cancel();
        if (targetingSpell == spell)
            FinishTargeting();
    }

    public bool IsOnGuiElement(Vector2 position)
    {
        // The bottom band always counts as GUI; above it, the hovered object needs a collider and
        // a UIPanel ancestor.
        if (position.y < GuiBase.mainCameraHeight * Screen.height)
            return true;
        return UICamera.hoveredObject != null && UICamera.hoveredObject.GetComponent<Collider>() != null
            && UICamera.hoveredObject.GetComponentInParent<UIPanel>() != null;
    }

    /// <summary>
    /// Always blocked in cinematic mode, Popup or RemovedGameGui. Otherwise an element is blocked
    /// only while the gui blocks input, unless it or an ancestor carries the tutorial arrow; a null
    /// object is then blocked.
    /// </summary>
    public bool GuiElementIsBlocked(GameObject go)
    {
        if (CinematicMode || uiStatus == UIStatus.Popup || uiStatus == UIStatus.RemovedGameGui)
            return true;
        var gui = The.gameLogic.gui;
        if (gui == null || !gui.inputBlocked)
            return false;
        for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
        {
            if (t.FindChild(TutorialArrowName) != null)
                return false;
        }
        return true;
    }

    public bool Is3D()
    {
        return The.camera != null && !The.camera.orthographic;
    }

    /// <summary>
    /// Does nothing when the mode is unchanged. Entering cancels targeting, leaves building mode,
    /// hides the GUI and adds cinematic lines (0.5 s when animated); leaving undoes these steps in
    /// reverse order.
    /// </summary>
    public void SetCinematicMode(bool enable, bool animate = true)
    {
        if (CinematicMode == enable)
            return;
        CinematicMode = enable;
        var gui = The.gameLogic.gui;
        if (enable)
        {
            if (targetingSpell != null)
                CancelSpell(targetingSpell);
            if (uiStatus == UIStatus.BuildingMode)
                uiStatus = UIStatus.Normal;
            if (gui != null && gui.bottomPanel != null)
            {
                gui.HideGameGUI();
                gui.bottomPanel.AddCinematicLines(animate ? 0.5f : 0f);
            }
            if (gui != null && gui.cinematic != null)
                gui.cinematic.SetEnabled(true, animate);
        }
        else
        {
            if (gui != null && gui.cinematic != null)
                gui.cinematic.SetEnabled(false, animate);
            if (gui != null && gui.bottomPanel != null)
            {
                gui.bottomPanel.RemoveCinematicLines();
                gui.ShowGameGUI();
            }
        }
    }

    public void SetGoal(string key, params object[] args)
    {
        // Localizes the key; SetInstantGoal differs only by asking the panel to show the goal at
        // once.
        SetGoalUntranslated(Localize(key, args), false);
    }

    public void SetInstantGoal(string key, params object[] args)
    {
        SetGoalUntranslated(Localize(key, args), true);
    }

    public void SetGoalUntranslated(string text, bool instant = false)
    {
        // Null becomes empty. The text is stored even without a panel, so OnGuiStarted can show it
        // later.
        goalText = text ?? string.Empty;
        var panel = GetBottomPanel();
        if (panel != null)
            panel.SetGoal(goalText, instant);
    }

    /// <summary>
    /// Temporary text on the panel. Without a panel, a non-empty text is stored as the goal
    /// instead.
    /// </summary>
    public void SetGoalTemp(string text, bool bounce)
    {
        var panel = GetBottomPanel();
        if (panel != null)
            panel.SetGoalTemp(text, bounce);
        else if (!string.IsNullOrEmpty(text))
            goalText = text;
    }

    public void ClearGoal()
    {
        goalText = string.Empty;
        var panel = GetBottomPanel();
        if (panel != null)
            panel.ClearGoal();
    }

    /// <summary>
    /// Attaches the minimap panel under the top panel and shows any stored goal at once.
    /// </summary>
    internal void OnGuiStarted()
    {
        if (GuiBase.GuiPrefabs != null && GuiBase.PanelTop != null)
            minimapPanel.transform.parent = GuiBase.PanelTop.transform;
        var panel = GetBottomPanel();
        if (panel != null && goalText != string.Empty)
            panel.SetGoal(goalText, true);
    }

    private static string Localize(string key, object[] args)
    {
        if (string.IsNullOrEmpty(key))
            return string.Empty;
        string text = Localization.Localize(key);
        // Formats only when arguments are given, so a text with braces and no arguments passes
        // through unchanged.
        return args != null && args.Length > 0 ? string.Format(text, args) : text;
    }

    private static BottomPanel GetBottomPanel()
    {
        var gui = The.gameLogic != null ? The.gameLogic.gui : null;
        return gui != null ? gui.bottomPanel : null;
    }

    public void CameraFollow(Transform target, float cameraMovementSpeed = 1f, float cameraZoomSpeed = 2f)
    {
        if (target == null || The.gameLogic.cameraScroller == null)
            return;
        The.gameLogic.cameraScroller.Follow(target, cameraMovementSpeed, cameraZoomSpeed);
    }

    /// <summary>
    /// Forwards its two numbers as the other overload's movement and zoom speeds, then locks the
    /// camera if asked.
    /// </summary>
    public void CameraFollow(Transform target, float duration, float dampTime, bool lockCamera = false)
    {
        CameraFollow(target, duration, dampTime);
        if (lockCamera)
            LockCamera();
    }

    public void CameraFollowHero(Monster hero, float flySpeed = 1f, float velocityPower = 2f)
    {
        if (hero == null || The.gameLogic.cameraScroller == null)
            return;
        The.gameLogic.cameraScroller.FollowHero(hero, flySpeed, velocityPower);
    }

    public void LockCamera()
    {
        IsCameraLocked = true;
    }

    public void UnlockCamera()
    {
        IsCameraLocked = false;
    }

    /// <summary>
    /// Returns null without a prefab, in cinematic mode, for damage under 1 (0.6, for example), or
    /// when the local player can't see the position.
    /// </summary>
    public Transform SpawnDamageText(float damage, Vector3 position)
    {
        if (damageTextPrefab == null || CinematicMode || damage < 1f)
            return null;
        if (The.Players.Local != null && !The.Players.Local.Vision.IsVisible(position))
            return null;
        var created = (AccumulatedNumber)Instantiate(damageTextPrefab, position, Quaternion.identity);
        return created.transform;
    }

    /// <summary>
    /// Any status other than BuildingMode, Popup included, switches to BuildingMode. The selection
    /// is cleared and the build panels are refreshed.
    /// </summary>
    public void toggleBuildingStatus()
    {
        if (CinematicMode)
            return;
        uiStatus = uiStatus == UIStatus.BuildingMode ? UIStatus.Normal : UIStatus.BuildingMode;
        CurrentSelectedBuilding = null;
        if (The.gameLogic.gui != null)
            The.gameLogic.gui.UpdateSmallBuildPanels();
    }

    public void OnResizeScreen()
    {
        if (minimap != null)
            minimap.ResizeScreen();
        if (minimapPanel != null)
            minimapPanel.Resize();
    }

    /// <summary>
    /// Level 1 with mobile shaders turns transparency off and the mobile shader on; level 2 turns
    /// transparency on and the mobile shader off.
    /// </summary>
    public void UpdateQualitySettings()
    {
        int level = QualitySettings.GetQualityLevel();
        AllowTransaparency = level >= 2;
        UseMobileShader = level <= 1 && MobileMonsterShaders.Count > 0;
    }

    /// <summary>
    /// Cleared first, so all four are null when there is no local player or camera. Left keeps the
    /// largest x below the camera and right the smallest above; something exactly at the camera's x
    /// is on neither side. For example, with the camera at 10 and buildings at 4, 8, 13 and 20,
    /// left is 8 and right is 13.
    /// </summary>
    private void FindClosestSlotsAndBuildings()
    {
        ClosestSlotLeft = ClosestSlotRight = null;
        closestBuildingLeft = closestBuildingRight = null;
        var local = The.Players.Local;
        if (local == null || The.camera == null)
            return;
        float center = The.camera.transform.position.x;
        foreach (var spawn in The.gameLogic.buildingSpawns)
        {
            if (spawn == null || !local.Vision.IsVisible(spawn.transform.position))
                continue;
            Transform candidate = spawn.transform;
            if (CurrentSelectedBuilding == candidate || (spawn.building != null && CurrentSelectedBuilding == spawn.building.transform))
                continue;
            float x = candidate.position.x;
            if (spawn.building != null)
            {
                if (spawn.building.attackable.player != local || spawn.building.buildingRole == BuildingRole.Main)
                    continue;
                if (x < center && (closestBuildingLeft == null || closestBuildingLeft.position.x < x))
                    closestBuildingLeft = spawn.building.transform;
                if (x > center && (closestBuildingRight == null || closestBuildingRight.position.x > x))
                    closestBuildingRight = spawn.building.transform;
            }
            else if (spawn.slot.Enabled && spawn.IsAllowedToBuid(local))
            {
                if (x < center && (ClosestSlotLeft == null || ClosestSlotLeft.position.x < x))
                    ClosestSlotLeft = spawn.slot.transform;
                if (x > center && (ClosestSlotRight == null || ClosestSlotRight.position.x > x))
                    ClosestSlotRight = spawn.slot.transform;
            }
        }
    }
}

/// <summary>
/// Timed texts with expiry in unscaled realtime, so pausing time scale doesn't stop them.
/// </summary>
public class Messages
{
    public class Message
    {
        public string Text;
        public MessageKind Kind;
        public string Key;
        public float Expire;
        public Action OnExpire;
    }

    private readonly List<Message> messages = new List<Message>();

    internal IEnumerable<Message> Current
    {
        get { return messages.ToArray(); }
    }

    public void Add(string text, MessageKind kind, string key, float duration = 3f, Action onExpire = null)
    {
        // A non-empty key replaces earlier messages with that key; a null or empty key never
        // replaces.
        if (!string.IsNullOrEmpty(key))
            messages.RemoveAll(x => x.Key == key);
        messages.Add(new Message { Text = text, Kind = kind, Key = key, Expire = Time.realtimeSinceStartup + duration, OnExpire = onExpire });
    }

    internal void Update()
    {
        // Iterates a copy and removes each message before its callback, so a callback that adds
        // messages can't break the loop.
        foreach (var message in messages.ToArray())
        {
            if (message.Expire > Time.realtimeSinceStartup)
                continue;
            messages.Remove(message);
            if (message.OnExpire != null)
                message.OnExpire();
        }
    }
}

public class Minimap : MonoBehaviour
{
    public float heightK = 0.12f;

    public void ResizeScreen()
    {
        var cam = GetComponent<Camera>();
        // Full-width strip at the top of the screen: heightK 0.12 spans y 0.88 to 1.
        if (cam != null)
            cam.rect = new Rect(0, 1 - heightK, 1, heightK);
    }
}

public class MinimapPanel : MonoBehaviour
{
    public float width = 400f;

    private float left;
    private float sceneWidth = 1f;

    public Transform AddIcon(string iconName)
    {
        var icon = new GameObject(iconName);
        icon.transform.parent = transform;
        icon.transform.localScale = Vector3.one;
        var sprite = icon.AddComponent<UISprite>();
        sprite.spriteName = iconName;
        return icon.transform;
    }

    /// <summary>
    /// Takes the bounds from the scroller when its width is positive, else from the graph (width at
    /// least 1); otherwise the previous bounds stay (initially 0 and 1). Icons are then clamped to
    /// ±width/2.
    /// </summary>
    public void Resize()
    {
        var scroller = The.gameLogic != null ? The.gameLogic.cameraScroller : null;
        if (scroller != null && scroller.SceneWidth > 0)
        {
            left = scroller.LeftLimit;
            sceneWidth = scroller.SceneWidth;
        }
        else if (The.Graph != null && The.AllGraph != null)
        {
            left = The.AllGraph.Left.position.x;
            sceneWidth = Mathf.Max(1f, The.AllGraph.GetGraphWidth());
        }
        foreach (Transform icon in transform)
        {
            var p = icon.localPosition;
            icon.localPosition = new Vector3(Mathf.Clamp(p.x, -width / 2f, width / 2f), p.y, p.z);
        }
    }

    public void UpdateIconPosition(Transform icon, Transform target)
    {
        if (icon == null || target == null)
            return;
        // With left -50 and sceneWidth 200, a target at x 50 gives k 0.5 and icon x 0; a target at
        // 150 or beyond gives 200.
        float k = Mathf.Clamp01((target.position.x - left) / sceneWidth);
        icon.localPosition = new Vector3((k - 0.5f) * width, icon.localPosition.y, icon.localPosition.z);
    }

    public void UpdateIconVisibility(Transform icon, LivingCreature creature)
    {
        if (icon == null)
            return;
        bool visible = creature != null && creature.IsVisible();
        // The active state is switched only when it changes.
        if (icon.gameObject.activeSelf != visible)
            icon.gameObject.SetActive(visible);
    }
}
