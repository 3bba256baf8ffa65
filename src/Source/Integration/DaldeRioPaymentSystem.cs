/*
 * Adapts the standalone payment service so that authentication starts from the hosting web page
 * and uses the device ID as user id, auth id and client id. Auth checks the page location and runs
 * the page's login script. OnDalderioLogin is the public entry that starts the auth request
 * coroutine, and it returns at once when an auth already exists, so repeated calls start no second
 * request.
 */
using UnityEngine;

class DalderioPaymentService : DalderioStandalonePaymentService
{
    public DalderioPaymentService()
    {

    }

    public override void Auth(string userid)
    {
        InitJsLocationCheck("game-site.example");
        Application.ExternalEval("isUnityLoaded=true;dalderioLogin();");
    }

    public override AuthRequest GetAuthRequest()
    {
        return new AuthRequest(GlobalSetup.DeviceID, "msa");
    }

    public override void ParseParams(string userid = "")
    {
        uid = GlobalSetup.DeviceID;
    }

    public override string GetPartnerName()
    {
        return "DALDERIO_COM";
    }

    public void OnDalderioLogin()
    {
        if (Session.IntegrationService.CurrentAuth != null)
        {
            return;
        }
        StartCoroutine(RequestAuthCoroutine(GetAuthRequest()));
    }

    public void OnFacebookLogin(string data)
    {
        try
        {
            FacebookLoginAdapter adapter = GetComponent<FacebookLoginAdapter>();
            if (adapter == null)
            {
                adapter = gameObject.AddComponent<FacebookLoginAdapter>();
            }
            // The adapter component is reused if the GameObject already has one, otherwise it is
            // added. Its callback overwrites uid with the string it reports.
            adapter.OnFacebookLogin(this, uid, data, (s) => { uid = s; });
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    public override string GetClientId()
    {
        return GlobalSetup.DeviceID;
    }
}
