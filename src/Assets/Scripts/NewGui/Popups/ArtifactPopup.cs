/*
 * Result popup for artifact actions and for unlocking or upgrading buildings, monsters and spells.
 * A caller sets the subject with SetArtifact, SetBuilding, SetUnit or SetSpell, then calls
 * SetText. SetText fills the texts, shows the repair and share buttons when they apply, and binds
 * all buttons. Share picks what to share from the popup type and falls back to the artifact.
 * Repair closes this popup and opens the repair popup; Ok and Esc just close.
 */
using System;
using UnityEngine;

public class ArtifactPopup : IngamePopup
{
    public enum PopupType
    {
        ArtifactEquipFailed,
        ArtifactFullyRepaired,
        ArtifactSellDone,
        ArtifactSellFailed,
        ArtifactSharpenDone,
        ArtifactSharpenFailed,
        ArtifactSharpenMaxLevel,
        ArtifactSharpenRepair,
        BuildingUnlock,
        BuildingUpgrade,
        MonsterUnlock,
        MonsterUpgrade,
        SpellUnlock,
        SpellUpgrade
    }

    public UILabel Header;
    public UILabel Descr;
    public UILabel lvlLabel;
    public UISprite ItemIcon;
    public UISprite HeaderIcon;
    public UISprite Durability;
    public UIButton okButton;
    public UIButton repairButton;
    public UIButton shareButton;

    /// <summary>
    /// Passed on to the repair popup that the repair button opens.
    /// </summary>
    internal Action onRepairSuccess;

    private PopupType popupType;
    private Artifact artifact;
    private BuildingKind buildingKind;
    private MonsterKind monsterKind;
    private SpellKind spellKind;
    private int level;

    internal void SetArtifact(Artifact item)
    {
        // With a null item the icon and labels keep their previous contents. For an artifact the
        // durability bar is shown, with a fill of 1 minus durability.
        artifact = item;
        if (artifact != null)
        {
            ItemIcon.spriteName = artifact.ArtifactKind.ToString();
            lvlLabel.text = artifact.Level.ToString();
            Durability.fillAmount = 1f - artifact.Durability;
            NGUITools.SetActive(Durability.gameObject, true);
        }
    }

    internal void SetBuilding(BuildingKind kind, int currentLevel)
    {
        buildingKind = kind;
        SetIcon(Utils.GetSpriteName(kind, "icon90"), currentLevel);
    }

    internal void SetUnit(MonsterKind kind, int currentLevel)
    {
        monsterKind = kind;
        SetIcon(Utils.GetSpriteName(kind, "icon90"), currentLevel);
    }

    internal void SetSpell(SpellKind kind, int currentLevel)
    {
        spellKind = kind;
        // For spells the sprite name also depends on the level.
        SetIcon(Utils.GetSpriteName(kind, "icon90", currentLevel), currentLevel);
    }

    private void SetIcon(string spriteName, int currentLevel)
    {
        level = currentLevel;
        ItemIcon.spriteName = spriteName;
        ItemIcon.MakePixelPerfect();
        lvlLabel.text = currentLevel.ToString();
        NGUITools.SetActive(Durability.gameObject, false);
    }

    /// <summary>
    /// Must come after a subject setter: the repair button needs a stored artifact, and Share uses
    /// the stored kind and level.
    /// </summary>
    internal void SetText(PopupType type, string header, string descr, string iconName, bool showRepair = false, bool showShare = true)
    {
        popupType = type;
        Header.text = header;
        Descr.text = descr;
        HeaderIcon.spriteName = iconName;
        HeaderIcon.MakePixelPerfect();

        NGUITools.SetActive(repairButton.gameObject, showRepair && artifact != null);
        // Sharing is offered only when the integration service exists and reports that it can
        // share.
        bool canShare = showShare && Session.IntegrationServiceExists() && Session.IntegrationService.CanShare();
        NGUITools.SetActive(shareButton.gameObject, canShare);

        // Handlers are assigned with =, so calling SetText again replaces the earlier ones instead
        // of adding more.
        UIEventListener.Get(okButton.gameObject).onClick = delegate(GameObject go) { Close(); };
        UIEventListener.Get(repairButton.gameObject).onClick = delegate(GameObject go)
        {
            Artifact item = artifact;
            Action success = onRepairSuccess;
            // The artifact and callback are copied, then onClose is cleared so the caller's close
            // action doesn't run when the repair popup takes over.
            onClose = null;
            Close();
            GuiBase.OpenRepairPopup(item, null, success);
        };
        UIEventListener.Get(shareButton.gameObject).onClick = delegate(GameObject go)
        {
            Share();
            Close();
        };
        // Esc behaves as a click on Ok.
        onEscButton = okButton.gameObject;
    }

    private void Share()
    {
        IntegrationService service = Session.IntegrationService;
        switch (popupType)
        {
            case PopupType.BuildingUnlock:
                service.ShareUnlock(buildingKind);
                break;
            case PopupType.BuildingUpgrade:
                service.ShareUpgrade(buildingKind, level);
                break;
            case PopupType.MonsterUnlock:
                service.ShareUnlock(monsterKind);
                break;
            case PopupType.MonsterUpgrade:
                service.ShareUpgrade(monsterKind, level);
                break;
            case PopupType.SpellUnlock:
                service.ShareUnlock(spellKind);
                break;
            case PopupType.SpellUpgrade:
                service.ShareUpgrade(spellKind, level);
                break;
            default:
                // Every artifact popup type shares the artifact, if one is set; otherwise nothing
                // is shared.
                if (artifact != null)
                {
                    service.ShareCollectArtifact(artifact);
                }
                break;
        }
    }
}
