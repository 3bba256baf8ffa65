using System;
using System.Security.Cryptography;
using JsonFx.Json;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

class EmptyPaymentService : AbstractPaymentService
{
    private PurchaseCallback callback;

    public EmptyPaymentService()
    {
        
    }

    public override void InviteFriends()
    {
        Debug.Log("Inviting friends:" + GetPartnerName());
    }

    public override bool CanShare()
    {
        return false;
    }

    public override string GetPartnerName()
    {
        return "EMPTY";
    }

    public override bool IsFriendsSupported()
    { 
        return true;          
    }

    public override void ParseParams(string userid = "")
    {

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
        return String.Empty;
    }

    public override string GetPartnerCurrencyIcon()
    {
        return String.Empty;
    }

    public override void OverwriteUserId(string userid)
    {
    }

    public override AuthRequest GetAuthRequest()
    {
        return new AuthRequest(GlobalSetup.DeviceID, "EMPTY");
    }

    public override void OnAuthorized()
    {
        
    }

    public override void Auth(string userID)
    {
    }

    public override void Purchase(ItemType type)
    {
    }

    public override void OnFirstRun()
    {
    }

    public override void SyncFriends(string data)
    {
    }

    public override string GetClientId()
    {
        return string.Empty;
    }

    public override void OnWealthChanged(WealthType type, int newValue, int delta, TransactionType txType)
    {
    }
}
