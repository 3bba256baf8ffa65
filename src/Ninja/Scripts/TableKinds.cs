/*
 * Lays out a scrolling, clipped table whose rows show a monster, spell or building with an icon, a
 * name and number columns. TableKinds sizes the clip panel, scroll bar and collider from width,
 * height and padding, then gives each row its first column width and repositions its cells.
 * TableRowKind keeps its cells in tdList, parallel to tdWidthList, and places each cell at the sum
 * of the widths before it. In the editor, outside play mode, both classes redo this layout every
 * frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ExecuteInEditMode lets Update run in the editor, so the layout follows inspector changes while
/// editing.
/// </summary>
[ExecuteInEditMode]
public class TableKinds : MonoBehaviour {
    public GameObject clipPanelTable;
    public UIPanel clipPanel;
    public UISprite colliderSprite;
    public UIScrollBar scrollBar;

    public TableRowKind rowPrefab;

    /// <summary>
    /// Size of the visible clip area; the positions of the table, the scroll bar and the collider
    /// are all derived from it.
    /// </summary>
    public int width = 300;
    public int height = 200;
    public int padding = 4;
    public int scrollBarWidth = 10;

    /// <summary>
    /// Example with width 300, height 200, padding 4 and scroll bar width 10: table at (-150, 100),
    /// scroll bar at (155, 100), collider at (5, 0) scaled to (318, 208).
    /// </summary>
    internal void UpdateTable() {
        clipPanel.clipRange = new Vector4(0, 0, width, height);
        clipPanelTable.transform.localPosition = new Vector2(-width / 2, height / 2);
        scrollBar.transform.localPosition = new Vector2( width / 2  + (scrollBarWidth/2), height/2 );
        scrollBar.backgroundWidget.transform.localScale = new Vector2(6, height);
        colliderSprite.transform.localPosition = new Vector2(scrollBarWidth / 2, 0);
        colliderSprite.transform.localScale = new Vector2(width + padding * 2 + scrollBarWidth, height + padding * 2);

        // The first column gets whatever 240 leaves of the width, e.g. 60 for a width of 300.
        int monsterW = width - 240;
        foreach (var row in clipPanelTable.GetComponentsInChildren<TableRowKind>()) {
            row.SetWidth(0, monsterW);
            row.SetTdSizes();
        }
    }

    void Update() {
        if (Application.isEditor && !Application.isPlaying) {
            UpdateTable();
        }
    }
}

[ExecuteInEditMode]
public class TableRowKind : MonoBehaviour {

    public MonsterKind monsterKind;
    public SpellKind spellKind;
    public BuildingKind buildingKind;
    /// <summary>
    /// Records which of the three kinds was last applied by SetKind.
    /// </summary>
    private KindKind kindkind;

    /// <summary>
    /// Entry i is the width of cell i in tdList.
    /// </summary>
    public List<int> tdWidthList = new List<int>();
    public List<Transform> tdList = new List<Transform>();

    /// <summary>
    /// Sliced sprites in a cell take that cell's width, and each cell sits at the sum of the
    /// earlier widths. Example: widths [60, 120, 120] place cells at x 0, 60 and 180.
    /// </summary>
    internal void SetTdSizes() {
        int index = 0;
        foreach (var td in tdList) {
            foreach (var ico in td.GetComponentsInChildren<UISprite>()) {
                if (ico.type == UISprite.Type.Sliced) {
                    ico.width = tdWidthList[index];
                }
            }
            index++;
            td.localPosition = new Vector2( GetTdPosition( index - 1 ), 0);
        }
    }

    private int GetTdPosition(int index) {
        // An index past the list count places the cell at 0.
        if (tdWidthList.Count < index)
            return 0;
        int pos = 0;
        for (int i = 0; i < index; i++) {
            pos += tdWidthList[i]; 
        }
        return pos;
    }

    /// <summary>
    /// Rebuilds tdList from direct children. It adds at most one default width of 120 per frame
    /// until tdWidthList covers every cell.
    /// </summary>
    void Update() {
        if (Application.isEditor && !Application.isPlaying) {
            tdList = new List<Transform>();
            int tds = 0;
            foreach (Transform child in transform) {
                tdList.Add(child);
                tds++;
            }
            if (tdWidthList.Count < tds) {
                tdWidthList.Add(120);
            }

            // A set field for a different kind than the current one takes over. Its SetKind clears
            // the other two fields to None, so only the newly chosen kind stays active afterwards.
            if (kindkind != KindKind.Monster && monsterKind != default(MonsterKind)) {
                SetKind(monsterKind);
            }
            if (kindkind != KindKind.Spell && spellKind != default(SpellKind)) {
                SetKind(spellKind);
            }
            if (kindkind != KindKind.Building && buildingKind != default(BuildingKind)) {
                SetKind(buildingKind);
            }


            if (kindkind == KindKind.Monster) {
                SetKind(monsterKind);
            }
            if (kindkind == KindKind.Spell) {
                SetKind(spellKind);
            }
            if (kindkind == KindKind.Building) {
                SetKind(buildingKind);
            }

            SetTdSizes();
        }
    }

    /// <summary>
    /// Returns the first Simple sprite named "Icon" in the cell, or null.
    /// </summary>
    private UISprite GetIcon(int index) {
        foreach (var sprite in tdList[index].GetComponentsInChildren<UISprite>()) {
            if (sprite.type == UISprite.Type.Simple && sprite.name == "Icon") {
                return sprite;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first UILabel in the cell, or null if there is none.
    /// </summary>
    private UILabel GetLabel(int index) {
        foreach (var label in tdList[index].GetComponentsInChildren<UILabel>()) {
            return label;
        }
        return null;
    }
    
    /// <summary>
    /// Renames the GameObject after the kind and fills cell 0 with the "icon16" sprite and the
    /// localized name. Values in columns go into the labels of cells 1, 2 and so on, in order.
    /// </summary>
    void SetKindGeneric<T>(T kind, List<int> columns = null) {
        name = "TableRow" + kind.ToString();
        if (GetIcon(0) != null) {
            GetIcon(0).spriteName = Utils.GetSpriteNameGeneric(kind, "icon16");
        }

        if (GetLabel(0) != null) {
            GetLabel(0).text = Localization.Localize(kind.ToString());
        }

        if (columns != null) {
            int i = 1;
            foreach (int d in columns) {
                GetLabel(i).text = d.ToString();
                ++i;
            }
        }

    }
    /// <summary>
    /// Clearing the other two fields keeps the editor Update from switching the row back to an
    /// earlier kind.
    /// </summary>
    internal void SetKind(MonsterKind kind, List<int> columns = null) {
        SetKindGeneric(kind, columns);
        kindkind = KindKind.Monster;
        spellKind = SpellKind.None;
        buildingKind = BuildingKind.None;
    }
    internal void SetKind(SpellKind kind, List<int> columns = null) {
        SetKindGeneric(kind, columns);
        kindkind = KindKind.Spell;
        monsterKind = MonsterKind.None;
        buildingKind = BuildingKind.None;
    }
    internal void SetKind(BuildingKind kind, List<int> columns = null) {
        SetKindGeneric(kind, columns);
        kindkind = KindKind.Building;
        spellKind = SpellKind.None;
        monsterKind = MonsterKind.None;
    }

    /// <summary>
    /// When the list is too short, the width is appended at its end instead of being stored at
    /// index i.
    /// </summary>
    public void SetWidth(int i, int td0Width) {
        if (tdWidthList.Count <= i) {
            tdWidthList.Add(td0Width);
        } else {
            tdWidthList[i] = td0Width;
        }
    }
}
