/*
 * Authenticates by device id. Auth builds its request through GetAuthRequest, which also starts a
 * page location check against the partner host, and then runs the base auth coroutine. Friend sync
 * does nothing.
 */
using UnityEngine;

class NotDoppler : DalderioStandalonePaymentService
{
    public NotDoppler()
        : base()
    {
    }

    public override AuthRequest GetAuthRequest()
    {
        InitJsLocationCheck("notdoppler.com");
        return new AuthRequest(GlobalSetup.DeviceID, "notd");
    }

    public override void Auth(string userID)
    {
        AuthRequest request = GetAuthRequest();
        base.StartCoroutine(RequestAuthCoroutine(request));
    }

    public override string GetClientId()
    {
        return GlobalSetup.DeviceID;
    }

    public override string GetPartnerName()
    {
        return "NOTDOPPLER";
    }

    public override void SyncFriends(string data)
    {
    }

    public override string GetPartnerUrl()
    {
        return "http://www.notdoppler.com/steamdefense.php";
    }
}
