/*
 * Shows the player's name, hero level, stars, rubies and lives. UpdateData fills every label it
 * has data for and rewires the buttons. The buy button passes UpdateData itself to the payment
 * window as its callback, so the same method can refill the panel.
 */
using UnityEngine;

public class ProfilePanel : IngamePopup
{
    public UILabel NameLabel;
    public UILabel LevelLabel;
    public UILabel StarsLabel;
    public UILabel RubiesLabel;
    public UILabel LivesLabel;
    public UIButton okButton;
    public UIButton buyButton;

    internal void UpdateData()
    {
        SessionPlayer player = Session.sessionPlayer;
        // Without a session player or an integration service, the matching labels keep their
        // previous text.
        if (player != null)
        {
            NameLabel.text = player.Name;
            LevelLabel.text = player.CurrentHeroLevel + " [level]";
            StarsLabel.text = player.GetTotalStarsEarnedAndBought(player.CurrentCampaign) + " [star]";
        }
        if (Session.IntegrationServiceExists())
        {
            RubiesLabel.text = Session.IntegrationService.Get(WealthType.RUBIES) + " [ruby]";
            LivesLabel.text = Session.IntegrationService.Get(WealthType.LIVES) + " / " + RubySetup.MaxLives;
        }
        UIEventListener.Get(okButton.gameObject).onClick = delegate(GameObject go) { Close(); };
        UIEventListener.Get(buyButton.gameObject).onClick = delegate(GameObject go)
        {
            GuiBase.OpenPaymentWindow(UpdateData);
        };
        onEscButton = okButton.gameObject;
    }
}
