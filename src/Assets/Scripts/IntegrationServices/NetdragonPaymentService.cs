/*
 * Identifies the player by device id rather than by a platform login. Init stores the device id,
 * runs the base setup and calls InitSDK, which hands the API name initSdk and the session language
 * to CallSdkApi. InitSdkCallback then calls Auth, which starts the server auth coroutine with a
 * device auth request. Sharing is turned off, and most social hooks are left empty.
 */
using UnityEngine;

class NetdragonPaymentService : StandalonePaymentService
{
    private const string SDK_JAVA_CLASS = "com.melnetro.nd.NdAdapter";

    private string uid;

    public NetdragonPaymentService()
        : base()
    {
    }

    public override void Init(PurchaseCallback anPurchaseCallback, IntegrationCallback aCallback, string userid)
    {
        // The userid argument is ignored; the device id is stored and passed to the base instead.
        uid = GlobalSetup.DeviceID;
        base.Init(anPurchaseCallback, aCallback, uid);
        InitSDK();
    }

    private void InitSDK()
    {
        Debug.Log("called InitSDK()");
        CallSdkApi("initSdk", Session.CurrentLanguage.ToString());
    }

    /// <summary>
    /// Auth is started from here, using the device id from Init or a value set by OverwriteUserId.
    /// </summary>
    public void InitSdkCallback(string data)
    {
        Debug.Log("called InitSdkCallback()");
        // now we may call the real auth method
        Auth(uid);
    }

    public override AuthRequest GetAuthRequest()
    {
        return new DeviceAuthRequest(uid, "NETDRAGON");
    }

    public override void Auth(string userID)
    {
        //start auth web request
        base.StartCoroutine(RequestAuthCoroutine(GetAuthRequest()));
    }

    public override void Purchase(ItemType type)
    {
         
    }

    public override void OnFirstRun()
    {
        // Do nothing
    }

    public override void SyncFriends(string data)
    {
        // Do nothing
    }

    public override string GetClientId()
    {
        return uid;
    }

    public override void ParseParams(string userid = "")
    {
     }

    public override void OnAuthorized()
    {
     }

    public override string GetPartnerShareIcon()
    {
        return "NETDRAGON";
    }

    public override bool CanShare()
    {
        // Hide share button
        return false;
    }

    public override string GetPartnerName()
    {
        return "NETDRAGON";
    }

    /// <summary>
    /// Replaces the id read by GetAuthRequest and GetClientId; it affects auth only if it is set
    /// before Auth runs.
    /// </summary>
    public override void OverwriteUserId(string userid)
    {
        uid = userid;
    }

    public override void InviteFriends()
    {
        // Do nothing
    }

    public override string GetPartnerCurrencyIcon()
    {
        return "NETDRAGON";
    }

	private static void CallSdkApi(string apiName, params object[] args)
	{
		Debug.Log("Unity3D " + apiName + " calling...");
	}
}
