using UnityEngine;

// The developers' partner (PartnerKind.Cheats): signs in by device id and keeps the wealth synchronized with the game's server
// like the web partners, but takes no payments: every purchase ends unpaid.
class CheatsPaymentService : AbstractWebPlatform
{
    public override AuthRequest GetAuthRequest()
    {
        return new DeviceAuthRequest(string.IsNullOrEmpty(uid) ? GlobalSetup.DeviceID : uid, GetPartnerName());
    }

    public override void Purchase(ItemType type)
    {
        Debug.LogWarning("Purchase of " + type + " is not paid: " + GetPartnerName() + " takes no payments");
        GuiBase.ShowPaymentErrorPopup();
    }

    public override void InviteFriends()
    {
        Debug.Log("Inviting friends:" + GetPartnerName());
    }

    public override void SyncFriends(string data)
    {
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
