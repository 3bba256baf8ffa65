/*
 * Gets a user token from the hosting page and logs in with it. Auth calls InitJsLocationCheck and
 * asks the page for the token; the page then calls TokenFeched, which stores the token as the uid
 * and starts RequestAuthCoroutine with the fog method.
 */
using JsonFx.Json;
using UnityEngine;

class FogPaymentService : DalderioStandalonePaymentService
{
    
    public FogPaymentService()
    {
    }

    public override void Auth(string userid)
    {
        InitJsLocationCheck("freeonlinegames.com");
        Application.ExternalEval("fetchUserToken()");
    }

    public void TokenFeched(string token)
    {
        uid = token;

        AuthRequest request = GetAuthRequest();

        StartCoroutine(RequestAuthCoroutine(request));
    }

    public override AuthRequest GetAuthRequest()
    {
        return new AuthRequest(uid, "fog");
    }

    public override void SyncFriends(string data)
    {

    }

    public override string GetClientId()
    {
        return GlobalSetup.DeviceID;
    }

    public override string GetPartnerName()
    {
        return "FOG";
    }

    public virtual string GetPartnerUrl()
    {
        return "http://www.freeonlinegames.com/game/steam-defense";
    }

}
