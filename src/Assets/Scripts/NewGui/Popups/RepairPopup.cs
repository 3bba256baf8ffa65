/*
 * Shows an artifact's repair price and repairs it for rubies. SetArtifact fills the view and wires
 * the repair button. Repair charges the price, restores full durability, saves, refreshes the
 * artifact's slot, then closes and runs onRepairSuccess.
 */
using System;
using UnityEngine;

public class RepairPopup : IngamePopup
{
    public UILabel artifactName;
    public UILabel lvlLabel;
    public UILabel priceLabel;
    public UISprite ArtifactIcon;
    public UISprite Durability;
    public UIButton repairButton;

    internal Action onRepairSuccess;

    private Artifact artifact;

    internal void SetArtifact(Artifact item)
    {
        artifact = item;
        // A null artifact leaves the view unfilled and the repair button unwired.
        if (artifact == null)
        {
            return;
        }
        artifactName.text = Localization.Localize(artifact.ArtifactKind.ToString());
        ArtifactIcon.spriteName = artifact.ArtifactKind.ToString();
        lvlLabel.text = artifact.Level.ToString();
        // The bar shows wear rather than durability: a durability of 0.75 fills a quarter of it,
        // and full durability leaves it empty.
        Durability.fillAmount = 1f - artifact.Durability;
        priceLabel.text = artifact.GetRepairPriceRubies() + " [ruby]";
        UIEventListener.Get(repairButton.gameObject).onClick = delegate(GameObject go) { Repair(); };
    }

    private void Repair()
    {
        int price = artifact.GetRepairPriceRubies();
        if (!Session.IntegrationService.Fits(WealthType.RUBIES, price))
        {
            GuiBase.OpenPaymentWindow();
            return;
        }
        if (Session.IntegrationService.Consume(WealthType.RUBIES, price, TransactionType.RepairArtifact))
        {
            artifact.Durability = 1f;
            Session.SaveToServer(false, true, false);
            Durability.fillAmount = 0f;
            if (artifact.CurrentSlot != null)
            {
                artifact.CurrentSlot.UpdateArtifact();
            }
            // Read before Close and run after it, so the success callback fires once the popup has
            // closed.
            Action success = onRepairSuccess;
            Close();
            if (success != null)
            {
                success();
            }
        }
    }
}
