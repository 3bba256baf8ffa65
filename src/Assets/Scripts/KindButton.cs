/*
 * Shows one monster or building kind as an icon with its level and a count label, placed in a
 * centered row. A click opens the small info popup for the stored kind, player and level. SetKind
 * must be called first, because until then no player is stored and clicks do nothing.
 */
using UnityEngine;

public class KindButton : MonoBehaviour
{
    public UISprite icon;
    public UILabel countLabel;
    public UILabel levelLabel;
    public float spacing = 70f;

    private MonsterKind monsterKind;
    private BuildingKind buildingKind;
    private bool isMonster;
    private SessionPlayer player;
    private int level;

    internal void SetKind(MonsterKind kind, SessionPlayer sessionPlayer, int kindLevel)
    {
        // isMonster decides which of the two kind fields OnClick reads; the other field keeps
        // whatever it held before.
        isMonster = true;
        monsterKind = kind;
        SetCommon(Utils.GetSpriteName(kind, "icon90"), sessionPlayer, kindLevel);
    }

    internal void SetKind(BuildingKind kind, SessionPlayer sessionPlayer, int kindLevel)
    {
        isMonster = false;
        buildingKind = kind;
        SetCommon(Utils.GetSpriteName(kind, "icon90"), sessionPlayer, kindLevel);
    }

    private void SetCommon(string spriteName, SessionPlayer sessionPlayer, int kindLevel)
    {
        player = sessionPlayer;
        level = kindLevel;
        icon.spriteName = spriteName;
        levelLabel.text = kindLevel.ToString();
    }

    internal void SetText(int lost, int built)
    {
        // A positive lost count shows in red as "-lost / built", so lost 2 and built 5 give "-2 /
        // 5" with the "-2" in red; with no losses only the built count shows.
        countLabel.text = lost > 0 ? string.Format("[ff4040]-{0}[-] / {1}", lost, built) : built.ToString();
    }

    internal void SetText(string text)
    {
        countLabel.text = text;
    }

    internal void SetPosition(int column, int columns)
    {
        // Centers the row on zero: with 3 columns and spacing 70, columns 0, 1 and 2 land at x =
        // -70, 0 and 70. Only x changes.
        float x = (column - (columns - 1) / 2f) * spacing;
        transform.localPosition = new Vector3(x, transform.localPosition.y, transform.localPosition.z);
    }

    void OnClick()
    {
        if (player == null)
        {
            return;
        }
        if (isMonster)
        {
            GuiBase.ShowSmallUnitInfoPopup(monsterKind, player, level);
        }
        else
        {
            GuiBase.ShowSmallBuildingInfoPopup(buildingKind, player, level);
        }
    }
}
