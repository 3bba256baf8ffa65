/*
 * Acts as a web platform whose partner name is CHEATS. It signs in with a device auth request. It
 * buys by sending an InitPayment for the item type and opening the link that comes back, and every
 * social feature does nothing. Auth and GetClientId pick the id by the same rule, so the two
 * always match.
 */
using UnityEngine;

// The developers' partner (PartnerKind.Cheats): signs in by device id and keeps the wealth synchronized with the game's server
// like the web partners; a purchase asks the server for a payment and opens the payment link it answers, as they do.
class CheatsPaymentService : AbstractWebPlatform
{
    public override AuthRequest GetAuthRequest()
    {
        // Uses uid when it is set and the device id otherwise, the same choice GetClientId makes.
        return new DeviceAuthRequest(string.IsNullOrEmpty(uid) ? GlobalSetup.DeviceID : uid, GetPartnerName());
    }

    public override void Purchase(ItemType type)
    {
        // Without a current auth no request is built, and the player only sees the payment error
        // popup.
        if (Session.IntegrationService.currentAuth == null)
        {
            GuiBase.ShowPaymentErrorPopup();
            return;
        }
        InitPayment request = new InitPayment(GetPartnerName());
        request.type = type.ToString();
        Session.IntegrationService.WrapRequest(request);
        ProcessPayment(request, link =>
        {
            // When the callback gets a null link, no page is opened.
            if (link != null)
                Application.OpenURL(link);
        });
    }

    public override void InviteFriends()
    {
        Debug.Log("Inviting friends:" + GetPartnerName());
    }

    public override void SyncFriends(string data)
    {
    }

    /// <summary>
    /// Sharing is off, and each Share method below does nothing.
    /// </summary>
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

    public override string GetPartnerShareIcon()
    {
        return string.Empty;
    }

    public override string GetPartnerCurrencyIcon()
    {
        return string.Empty;
    }

    public override string GetPartnerName()
    {
        return "CHEATS";
    }

    public override string GetClientId()
    {
        return string.IsNullOrEmpty(uid) ? GlobalSetup.DeviceID : uid;
    }
}
