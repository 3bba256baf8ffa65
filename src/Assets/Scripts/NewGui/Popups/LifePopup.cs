/*
 * Offers to refill lives for rubies or to invite friends, and counts down to the next free life.
 * SetMissingLives computes the shortfall and wires the buttons. ManualStart then refreshes the
 * timer every second and closes the popup once lives reach the maximum.
 */
using UnityEngine;

public class LifePopup : IngamePopup
{
    public UILabel LivesLabel;
    public UILabel TimerLabel;
    public UILabel BuyLabel;
    public UIButton buyButton;
    public UIButton inviteButton;

    private int missingLives;

    internal void SetMissingLives()
    {
        // Clamped so that having more lives than the maximum gives 0, not a negative count. For
        // example, a maximum of 5 with 3 lives gives 2 missing, costing 2 × LifeToRubyRatio
        // rubies.
        missingLives = Mathf.Max(0, RubySetup.MaxLives - Session.IntegrationService.Get(WealthType.LIVES));
        int rubies = missingLives * RubySetup.LifeToRubyRatio;
        LivesLabel.text = Session.IntegrationService.Get(WealthType.LIVES) + " / " + RubySetup.MaxLives;
        BuyLabel.text = string.Format(Localization.Localize("BuyLivesForRuby"), missingLives, rubies);
        UpdateTimer();

        UIEventListener.Get(buyButton.gameObject).onClick = delegate(GameObject go)
        {
            // Uses missingLives as fixed when SetMissingLives ran. A failed conversion opens the
            // payment window and leaves the popup open.
            if (Session.IntegrationService.ConvertRubiesToLives(missingLives * RubySetup.LifeToRubyRatio))
            {
                GuiBase.UpdateResourceListeners();
                Close();
            }
            else
            {
                GuiBase.OpenPaymentWindow();
            }
        };
        UIEventListener.Get(inviteButton.gameObject).onClick = delegate(GameObject go)
        {
            Session.IntegrationService.InviteFriends();
            Close();
        };
    }

    private void UpdateTimer()
    {
        float left = Session.IntegrationService.GetNextWealthUpdateDelay(WealthType.LIVES);
        // Blank when no update is pending, that is, when the delay is 0 or less.
        TimerLabel.text = left > 0f ? Utils.ToFullStringTime(left) : string.Empty;
    }

    protected override void ManualStart()
    {
        InvokeRepeating("RefreshTimer", 1f, 1f);
    }

    private void RefreshTimer()
    {
        if (Session.IntegrationServiceExists())
        {
            UpdateTimer();
            if (Session.IntegrationService.Get(WealthType.LIVES) >= RubySetup.MaxLives)
            {
                // Stops the repeat once lives are full, then closes.
                CancelInvoke("RefreshTimer");
                Close();
            }
        }
    }
}
