/*
 * Popup announcing a collected artifact: it shows the artifact's icon, level, localized name and
 * stats. It offers Ok, a jump to the equipment screen, and sharing when the integration service
 * allows it. SetArtifact does all of the setup, and with a null artifact it sets nothing and
 * leaves the buttons unbound.
 */
using UnityEngine;

public class CollectArtifactPopup : IngamePopup
{
    public UILabel Header;
    public UILabel Descr;
    public UILabel lvlLabel;
    public UISprite ArtifactIcon;
    public UIButton okButton;
    public UIButton equipmentButton;
    public UIButton shareButton;

    private Artifact artifact;

    internal void SetArtifact(Artifact item)
    {
        artifact = item;
        if (artifact == null)
        {
            return;
        }
        ArtifactIcon.spriteName = artifact.ArtifactKind.ToString();
        lvlLabel.text = artifact.Level.ToString();
        Header.text = Localization.Localize(artifact.ArtifactKind.ToString());
        // The stats are described for the session player.
        Descr.text = artifact.GetStatsDescription(Session.sessionPlayer, 0);

        bool canShare = Session.IntegrationServiceExists() && Session.IntegrationService.CanShare();
        NGUITools.SetActive(shareButton.gameObject, canShare);

        UIEventListener.Get(okButton.gameObject).onClick = delegate(GameObject go) { Close(); };
        UIEventListener.Get(equipmentButton.gameObject).onClick = delegate(GameObject go)
        {
            // This popup closes before the equipment screen opens.
            Close();
            GuiBase.ShowEquipmentScreenPopup();
        };
        UIEventListener.Get(shareButton.gameObject).onClick = delegate(GameObject go)
        {
            Session.IntegrationService.ShareCollectArtifact(artifact);
            Close();
        };
        // Esc behaves as a click on Ok.
        onEscButton = okButton.gameObject;
    }
}
