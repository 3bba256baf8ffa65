/*
 * One artifact slot of the equipment screen, plus static state that all slots share. That state is
 * the dragged artifact, drawn as a cursor sprite that follows the mouse, the current slot mode,
 * and the action run on a slot click outside menu mode. In menu mode, dragging from a slot lifts
 * its artifact out; dropping on a slot, or clicking it, swaps the dragged artifact with the
 * slot's, and the old one becomes the dragged one. In other modes a click hands the slot's
 * artifact over as the dragged one and runs modeAction. Subclasses override Replace to route the
 * swap elsewhere.
 */
using System;
using UnityEngine;

public class StandartItemSlot : MonoBehaviour
{
    public enum ItemSlotMode
    {
        Menu,
        Equip,
        Repair,
        Sell,
        Sharpen
    }

    internal static EquipmentScreen equipmentScreen;
    internal static Artifact draggedArtifact;
    /// <summary>
    /// Set by the button that turns a mode on, and cleared whenever the mode goes back to Menu.
    /// </summary>
    internal static Action modeAction;

    private static ItemSlotMode slotMode = ItemSlotMode.Menu;
    private static UISprite cursor;
    private static bool cursorHidden;

    public UISprite icon;
    public UISprite durability;
    public UILabel label;
    public UILabel levelLabel;
    public ArtifactSlot slot;
    public int slotNumber;

    internal Artifact artifact;

    internal static ItemSlotMode SlotMode
    {
        get { return slotMode; }
        set
        {
            slotMode = value;
            if (value == ItemSlotMode.Menu)
            {
                modeAction = null;
            }
            // Every mode change refreshes the equipment screen's buttons.
            EquipmentScreen.UpdateButtons();
        }
    }

    internal static void SetDraggedArtifact(Artifact item)
    {
        draggedArtifact = item;
        UpdateCursor(false);
        if (equipmentScreen != null)
        {
            equipmentScreen.ToggleSmallButtonPanel();
        }
    }

    /// <summary>
    /// The cursor sprite is created lazily on the popup panel at depth 1000, and only once
    /// something is being dragged. The hide flag keeps the cursor off even while an artifact is
    /// dragged, and MoveCursor respects that flag.
    /// </summary>
    internal static void UpdateCursor(bool hide)
    {
        cursorHidden = hide;
        if (cursor == null)
        {
            if (draggedArtifact == null || GuiBase.GuiPrefabs == null)
            {
                return;
            }
            GameObject go = NGUITools.AddChild(GuiBase.PopupPanel, null);
            go.name = "ArtifactCursor";
            cursor = go.AddComponent<UISprite>();
            cursor.depth = 1000;
        }
        bool visible = !hide && draggedArtifact != null;
        if (visible)
        {
            cursor.spriteName = draggedArtifact.ArtifactKind.ToString();
            cursor.MakePixelPerfect();
            MoveCursor();
        }
        NGUITools.SetActive(cursor.gameObject, visible);
    }

    private static void MoveCursor()
    {
        if (cursor == null || cursorHidden || draggedArtifact == null)
        {
            return;
        }
        Camera camera = GuiBase.GuiCamera;
        if (camera != null)
        {
            Vector3 position = camera.ScreenToWorldPoint(Input.mousePosition);
            // The cursor takes the mouse's x and y in GUI world space but keeps its own z.
            cursor.transform.position = new Vector3(position.x, position.y, cursor.transform.position.z);
        }
    }

    void Update()
    {
        // Every slot's Update moves the shared cursor, so the cursor follows the mouse while any
        // slot is active.
        MoveCursor();
    }

    internal void SetArtifact(Artifact item)
    {
        artifact = item;
        if (item != null)
        {
            item.CurrentSlot = this;
        }
        UpdateArtifact();
    }

    internal void UpdateArtifact()
    {
        // An artifact that is no longer among the session player's artifacts is dropped from the
        // slot before drawing.
        if (artifact != null && Session.sessionPlayer != null && !Session.sessionPlayer.Artifacts.ContainsValue(artifact))
        {
            artifact = null;
        }
        if (artifact == null)
        {
            NGUITools.SetActive(icon.gameObject, false);
            NGUITools.SetActive(durability.gameObject, false);
            levelLabel.text = string.Empty;
            return;
        }
        NGUITools.SetActive(icon.gameObject, true);
        icon.spriteName = artifact.ArtifactKind.ToString();
        icon.MakePixelPerfect();
        NGUITools.SetActive(durability.gameObject, true);
        // The fill is inverted: a durability of 0.25 gives a fill of 0.75.
        durability.fillAmount = 1f - artifact.Durability;
        levelLabel.text = artifact.Level.ToString();
    }

    internal void reset()
    {
        artifact = null;
        UpdateArtifact();
    }

    protected virtual Artifact Replace(Artifact item)
    {
        Artifact previous = artifact;
        SetArtifact(item);
        return previous;
    }

    void OnClick()
    {
        // In menu mode, a click while something is dragged acts as a drop on this slot.
        if (draggedArtifact != null && SlotMode == ItemSlotMode.Menu)
        {
            OnDrop(null);
            return;
        }
        if (artifact == null)
        {
            return;
        }
        if (SlotMode == ItemSlotMode.Menu)
        {
            GuiBase.ShowArtifactMenuPopup(artifact);
        }
        else
        {
            // Outside menu mode, the slot's artifact becomes the dragged one without leaving the
            // slot, and then the mode's action handles it.
            SetDraggedArtifact(artifact);
            if (modeAction != null)
            {
                modeAction();
            }
        }
    }

    void OnDrag(Vector2 delta)
    {
        if (draggedArtifact == null && artifact != null && SlotMode == ItemSlotMode.Menu)
        {
            // Lifting empties the slot: Replace(null) returns the artifact that was there.
            SetDraggedArtifact(Replace(null));
        }
    }

    void OnDrop(GameObject go)
    {
        if (draggedArtifact == null || SlotMode != ItemSlotMode.Menu)
        {
            return;
        }
        Artifact dragged = draggedArtifact;
        Artifact previous = Replace(dragged);
        // The slot takes the dragged artifact, and the one it held becomes the dragged one. If
        // that is null, the drag ends. Dropping an artifact back on its own slot changes nothing
        // further.
        if (previous != dragged)
        {
            SetDraggedArtifact(previous);
            EquipmentScreen.UpdateSlots();
        }
    }
}
