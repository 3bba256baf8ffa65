/*
 * Popup that shows one artifact's icon, level, durability and descriptions, and passes the
 * artifact to its repair, sharpen, sell and equip buttons. SetArtifact stores the item, wires the
 * share button when the integration service can share, refreshes the display and gives each action
 * button a back-reference to this popup.
 */
using UnityEngine;

public class ArtifactMenuPopup : IngamePopup
{
    public UILabel lvlLabel;

    public UILabel Header;

    public UILabel Descr;
    public UILabel FullDescr;

    public UISprite ArtifactIcon;

    public UISprite Durability;
    public RepairButton repairButton;
    public SharpenButton sharpenButton;
    public SellButton sellButton;
    public EquipButton equipButton;
    public GameObject shareButton;
    public Artifact artifact;

    #region Methods

    internal void SetText(string header, string descr)
    {
        Header.text = header;
        Descr.text = descr;
    }

    /// <summary>
    /// A null item is stored but nothing is refreshed. The share handler reads the artifact field
    /// when clicked, not when it is wired.
    /// </summary>
    internal void SetArtifact(Artifact item)
    {
        artifact = item;

        if (artifact != null)
        {
            if (Session.IntegrationServiceExists() && Session.IntegrationService.CanShare())
            {
                UIEventListener.Get(shareButton.gameObject).onClick = delegate(GameObject go)
                {
                    Session.IntegrationService.ShareCollectArtifact(artifact);
                };
            }

            RefreshData();

            repairButton.parentPopup = this;
            sharpenButton.parentPopup = this;
            sellButton.parentPopup = this;
            equipButton.parentPopup = this;
        }

    }

    /// <summary>
    /// Requires artifact to be non-null.
    /// </summary>
    public void RefreshData()
    {
        ArtifactIcon.spriteName = artifact.ArtifactKind.ToString();
        lvlLabel.text = artifact.Level.ToString();
        // Fill is the complement of Durability, so a Durability of 0.25 gives a fill of 0.75.
        Durability.fillAmount = 1f - artifact.Durability;
        // The localization key is the kind name followed by "Descr".
        FullDescr.text = Localization.Localize((artifact.ArtifactKind) + "Descr");
        repairButton.SetArtifact(artifact);
        sharpenButton.SetArtifact(artifact);
        sellButton.SetArtifact(artifact);
        equipButton.SetArtifact(artifact);
        SetText(Localization.Localize(artifact.ArtifactKind.ToString()), artifact.GetStatsDescription(Session.sessionPlayer, 0));
    }
    #endregion Methods
}
