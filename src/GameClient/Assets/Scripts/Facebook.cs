using System;
using HTTP;
using JsonFx.Json;
using UnityEngine;
using Object = UnityEngine.Object;
#if UNITY_EDITOR
using UnityEditor;
#endif

class Facebook : AbstractWebPlatform
{
    public Facebook()
    {
    }

    public override void Auth(string userid)
    {
        AuthRequest request = GetAuthRequest();
        StartCoroutine(RequestAuthCoroutine(request));
    }

    public override void InviteFriends()
    {

        Debug.Log("Inviting friends:" + GetPartnerName());
    }

    public override bool IsFriendsSupported()
    {
        return true;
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
        return "facebook";
    }

    public override string GetPartnerCurrencyIcon()
    {
        return "facebook";
    }

    public override string GetPartnerUrl()
    {
        return "http://apps.facebook.com/steamdefense";
    }

    public override bool CanShare()
    {
        return true;
    }

    public override string GetPartnerName()
    {
        return "FACEBOOK";
    }

    public override AuthRequest GetAuthRequest()
    {
        AuthRequest request = new FbAuthRequest(uid, "fba", data);
        return request;
    }


    public override void Purchase(ItemType type)
    {
        Application.ExternalEval(string.Concat("OpenPaymentFb('", type, "')"));
    }

    public override void SyncFriends(string data)
    {

    }
}
