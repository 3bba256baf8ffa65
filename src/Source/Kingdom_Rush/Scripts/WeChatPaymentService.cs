using System;
using System.Collections;
using JsonFx.Json;
using UnityEngine;
using Random = UnityEngine.Random;

internal class WeChatPaymentService : StandalonePaymentService
{
    /// <summary>
    /// Java adapter class name; CallSdkApi does not use it.
    /// </summary>
    private const string SdkJavaClass = "net.sourceforge.simcpux.WeChatAdapter";
    private string uid;

    /// <summary>
    /// Only logs the API name; the arguments are ignored, so login here produces no success message
    /// by itself.
    /// </summary>
    private static void CallSdkApi(string apiName, params object[] args)
    {
        Debug.Log("Unity3D " + apiName + " calling...");
    }

    public override AuthRequest GetAuthRequest()
    {
        return new DeviceAuthRequest(uid, "WECHAT");
    }

    public override void Auth(string userID)
    {
        StartCoroutine(RequestAuthCoroutine(GetAuthRequest()));
    }

    /// <summary>
    /// Init runs base.Init first, then sets uid from the device id before the login call, so any
    /// later auth request uses that id.
    /// </summary>
    public override void Init(PurchaseCallback anPurchaseCallback, IntegrationCallback aCallback, string userid)
    {
        Debug.Log("Init weChatPaymentService");
        base.Init(anPurchaseCallback, aCallback, userid);
        uid = GlobalSetup.DeviceID;
        CallSdkApi("login", Session.CurrentLanguage.ToString());
    }

    //login success
    public void OnLoginSuccess(string jsonData)
    {
        // The payload must decode to a JSON object. A missing name key gives null, which is passed
        // on unchanged as the synced name.
        var data = (Hashtable)(JSON.JsonDecode(jsonData));
        // Auth starts its coroutine before the info sync starts its own, and neither waits for the
        // other.
        Auth(uid);
        SyncMyInfo((string)data["name"]);
    }

    private void SyncMyInfo(string name)
    {
        // Sends the name with empty strings, -1 and the current language; the completion callback
        // only logs.
        StartCoroutine(SendPostRequest(Session.IntegrationService.SyncMyInfoRequest(name, string.Empty, string.Empty, -1, Session.CurrentLanguage.ToString()),
                                              (WWWRequest www) =>
        {
            Debug.Log("Sync my info done");
        }));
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
        return uid;
    }

    public override void ParseParams(string userid = "")
    {

    }

    /// <summary>
    /// Empty, so nothing runs here after authorization: no save check and no friend sync.
    /// </summary>
    public override void OnAuthorized()
    {
    }

    public override string GetPartnerShareIcon()
    {
        return "WECHAT";
    }

    public override bool CanShare()
    {
        return true;
    }

    public override string GetPartnerName()
    {
        return "WECHAT";
    }

    /// <summary>
    /// Replaces the uid that later auth requests and GetClientId return.
    /// </summary>
    public override void OverwriteUserId(string userid)
    {
        uid = userid;
    }

    public override void InviteFriends()
    {
        
    }

    public override string GetPartnerCurrencyIcon()
    {
        return "WECHAT";
    }
}
