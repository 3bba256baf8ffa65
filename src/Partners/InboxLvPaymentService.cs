/*
 * Payment service for the Inbox partner inside a web page. Building its auth request also injects
 * the domain check for one fixed domain, and the request uses method "ila". Purchase wraps a new
 * InitPayment, posts it through ProcessPayment and opens the returned link with the page function
 * OpenLightboxOverlay. Sharing and friends are turned off, and prices come from a localized
 * template.
 */
using System;

using UnityEngine;

internal class InboxLvPaymentService : AbstractWebPlatform
{
    public override AuthRequest GetAuthRequest()
    {
        // This runs when Init reaches Auth, and only the first call injects the script.
        InitJsLocationCheck("dalderio.com");
        // The "ila" method makes the request path "account/ila".
        return new AuthRequest(uid, "ila");
    }

    public override void InviteFriends()
    {
        Debug.Log("Inviting friends:" + GetPartnerName());
    }

    public override bool IsFriendsSupported()
    {
        return false;
    }

    public override string GetPartnerShareIcon()
    {
        return "inbox";
    }

    public override string GetPartnerCurrencyIcon()
    {
        return "inbox";
    }

    public override string GetPartnerUrl()
    {
        return "http://games.inbox.lv/online/steamdefense/";
    }

    public override bool CanShare()
    {
        return false;
    }

    public override void ShareCollectArtifact(Artifact artifact)
    {
    }

    public override void ShareWin(int starsCount, DifficultyLevel difficultyLevel)
    {
    }

    public override void ShareUpgrade(BuildingKind kind, int level)
    {
    }

    public override void ShareUnlock(BuildingKind kind)
    {
    }

    public override void ShareUpgrade(MonsterKind kind, int level)
    {
    }

    public override void ShareUnlock(MonsterKind kind)
    {
    }

    public override void ShareUpgrade(SpellKind kind, int level)
    {
    }

    public override void ShareUnlock(SpellKind kind)
    {
    }

    public override void ShareLevelUp(int level)
    {
    }

    public override string GetPartnerName()
    {
        return "INBOX_LV";
    }

    /// <summary>
    /// Returns null, after logging, when WrapRequest throws, and Purchase then stops.
    /// </summary>
    public InitPayment InitPaymentRequest()
    {
        InitPayment payment = new InitPayment("INBOX_LV");
        try
        {
            Session.IntegrationService.WrapRequest(payment);
            return payment;
        }
        catch (Exception e)
        {
            Debug.LogError("Error:" + e);
        }
        return null;
    }

    public override void Purchase(ItemType type)
    {
        InitPayment payment = InitPaymentRequest();

        if (payment == null)
        {
            return;
        }
        // The server receives the ItemType member name as text.
        payment.type = type.ToString();
        // Fullscreen is switched off before the request is sent, so it is already off when the
        // overlay opens.
        Utils.SetFullscreen(false);
        ProcessPayment(payment, x =>
        {
            // Backslashes are doubled before quotes are escaped, so the link fits a single-quoted
            // script string: "it's" becomes "it\'s". Escaping quotes first would double the
            // backslash just added.
            if (x !=null)
            Application.ExternalEval("OpenLightboxOverlay('" + x.Replace("\\", "\\\\").Replace("'", "\\'") + "')");
        } );
    }

    public override void SyncFriends(String data)
    {
    }

    public override string GetItemPrice(ItemType type)
    {
        // The template's {0} receives the float price from the integration service.
        return String.Format(Localization.Localize("ila_item_name_template"), Session.IntegrationService.GetItemPriceFloat(type));
    }
}
