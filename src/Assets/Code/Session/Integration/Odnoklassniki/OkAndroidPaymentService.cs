/*
 * Logs a player in through the OK partner on Android and then hands over to the Soomla store flow.
 * The calls must come in order: Init stores the callbacks, OkLoginCallback opens the parameter map
 * with the access token, and OkMyInfoCallback reads the profile and signs the token. Only then
 * does OkMyInfoCallback run the base Init, which starts authorization through GetAuthRequest.
 * OnAuthorized later pushes the profile and the stored friend list to the server. On the first
 * login on the device, it also asks for the remote save so the merge dialog can be offered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using JsonFx.Json;
using UnityEngine;
using Random = UnityEngine.Random;

internal class OkAndroidPaymentService : SoomlaPurchaseService
{
    private const string MobilePass = "YOUR_OK_MOBILE_PASS";

    /// <summary>
    /// Set from the profile in OkMyInfoCallback and null until then, so GetClientId and
    /// GetAuthRequest depend on that call.
    /// </summary>
    private string uid;
    /// <summary>
    /// Base64 of the JSON parameter map (access token and mobile pass), sent as the extra data of
    /// the auth request.
    /// </summary>
    private string data;

    private PurchaseCallback okPurchaseCallback;
    private IntegrationCallback okIntegrationCallback;

    /// <summary>
    /// Created anew on each OkLoginCallback; OkMyInfoCallback then adds ok_mobile_pass to it, so it
    /// expects one profile callback per login.
    /// </summary>
    private Dictionary<string, string> param;

    // Data for merge dialog
    public SessionPlayer localProgress;
    public string localDescription;
    public string localHash;

    private Dictionary<string, string> myInfoParams;
    private string friendData;
    private ArrayList friendsToInvite;

    /// <summary>
    /// Only keeps the callbacks. The base Init is deferred to OkMyInfoCallback, because
    /// authorization needs uid and data, which are not known yet.
    /// </summary>
    public override void Init(PurchaseCallback anPurchaseCallback, IntegrationCallback aCallback, string userid)
    {
        okPurchaseCallback = anPurchaseCallback;
        okIntegrationCallback = aCallback;
    }

    public void OkLoginCallback(string accessToken)
    {
        param = new Dictionary<string, string>();
        param.Add("access_token", accessToken);
    }

    public void OkFailedLoginCallback(string data)
    {
        Debug.Log("Ok login failed");
        Session.IntegrationService.SwitchPaymentSystem(PartnerKind.Soomla);
    }

    /// <summary>
    /// Hex MD5 of the access token, uid and MobilePass concatenated in that order; param and uid
    /// must be set first.
    /// </summary>
    private string GetMobilePass()
    {
        return WWWRequestEncoder.ByteArrayToHexString(Encryption.Md5(param["access_token"] + uid + MobilePass));
    }

    public void OkMyInfoCallback(string myInfo)
    {
        Dictionary<string, string> myInfoDictionary = JsonReader.Deserialize<Dictionary<string, string>>(myInfo);

        uid = myInfoDictionary["uid"];

        // A missing age becomes "-1" so that SyncMyInfo can pass it through Convert.ToInt32.
        if (!myInfoDictionary.ContainsKey("age"))
        {
            myInfoDictionary.Add("age", "-1");
        }
        string pic;
        // Prefers pic_1, falls back to pic_5 and otherwise uses an empty string, so "pic" is
        // always present for SyncMyInfo.
        if (myInfoDictionary.TryGetValue("pic_1", out pic) || myInfoDictionary.TryGetValue("pic_5", out pic))
        {
            myInfoDictionary.Add("pic", pic);
        }
        else
        {
            myInfoDictionary.Add("pic", string.Empty);
        }

        // uid and data must be assigned before base.Init, because it starts authorization, which
        // calls GetAuthRequest.
        param.Add("ok_mobile_pass", GetMobilePass());
        data = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonWriter.Serialize(param)));
        base.Init(okPurchaseCallback, okIntegrationCallback, uid);
        myInfoParams = myInfoDictionary;
    }

    /// <summary>
    /// Reads first_name, pic, gender and age from the stored profile, so OkMyInfoCallback must have
    /// run first.
    /// </summary>
    public void SyncMyInfo()
    {
        StartCoroutine(
            SendPostRequest(
                Session.IntegrationService.SyncMyInfoRequest(myInfoParams["first_name"], myInfoParams["pic"], myInfoParams["gender"], Convert.ToInt32(myInfoParams["age"]), Session.CurrentLanguage.ToString()),
                (www) => { Debug.Log("Sync my info done"); }));
    }

    public override void InviteFriends()
    {
    }

    /// <summary>
    /// Stored raw here and parsed only later, when OnAuthorized passes it to SyncFriends.
    /// </summary>
    public void OkFriendInfoCallback(string uids)
    {
        friendData = uids;
    }

    /// <summary>
    /// Each array element must be a dictionary carrying uid, pic_5, first_name and last_name; the
    /// list is rebuilt on every call.
    /// </summary>
    public void OkFriendsByDevicesCallback(string friendInfoArray)
    {
        object value = new JsonReader(friendInfoArray).DeserializeArray<OkUserInfo>();
        Type type = value.GetType();

        if (type.IsArray)
        {
            friendsToInvite = new ArrayList();
            foreach (object o in (Array)value)
            {
                Dictionary<string, object> user = (Dictionary<string, object>)o;
                FriendInfo friendInfo = new FriendInfo();
                friendInfo.uid = (string)user["uid"];
                friendInfo.photo = (string)user["pic_5"];
                friendInfo.name = (string)user["first_name"];
                friendInfo.lastName = (string)user["last_name"];

                friendsToInvite.Add(friendInfo);
            }
        }
    }

    public override void OnAuthorized()
    {
        // A first login on this device is detected by an empty auth_info preference.
        if (!HasBeenLoggedIn())
        {
            Debug.Log("First login with ok");
            // we should show merge dialog if something need to be remote saved
            StartCoroutine(
                SendPostRequest(Session.IntegrationService.SaveInfoRequest(),
                                (request) =>
                                {
                                    try
                                    {
                                        SaveLogInfo info = WWWRequestEncoder.DecodeResponse<SaveLogInfo>(request);

                                        // local progress is saved -> show merge dialog
                                        if (!string.IsNullOrEmpty(localDescription) && localProgress != null)
                                        {
                                            StartCoroutine(Session.IntegrationService.ShowMergeDialog(localProgress, localDescription, info));
                                        }
                                        Debug.Log(string.Format("Local save hash: {0}, remote: {1}", localHash, info.saveHash));
                                    }
                                    catch (Error e)
                                    {
                                        Debug.LogError("Error caught: " + e.error);
                                    }
                                    catch(Exception e)
                                    {
                                        Debug.LogError("Exception:" + e);
                                        throw;
                                    }
                                }));

            // Written right after the request starts, not when it answers, so later authorizations
            // skip this branch whatever the request's outcome.
            SetAuthorizationInfo(JsonWriter.Serialize(new AuthorizationInfo(uid, "ODNOKLASSNIKI_RU")));
        }
        // Profile and friends are synced on every authorization, first or not.
        SyncMyInfo();
        SyncFriends(friendData);
    }

    public override AuthRequest GetAuthRequest()
    {
        return new AuthRequestWithData(uid, "oka", data);
    }

    public override bool IsFriendsSupported()
    {
        return true;
    }

    public override string GetPartnerShareIcon()
    {
        return "odnoklassniki";
    }

    public override string GetPartnerCurrencyIcon()
    {
        return "odnoklassniki";
    }

    public override string GetPartnerName()
    {
        return "ODNOKLASSNIKI_RU";
    }

    public override void SyncFriends(string data)
    {
        try
        {
            // Null or empty friend data sends nothing.
            if (String.IsNullOrEmpty(data))
            {
                return;
            }

            List<SyncFriend> syncFriends = new List<SyncFriend>();

            object value = new JsonReader(data).DeserializeArray<OkUserInfo>();
            Type type = value.GetType();

            if (type.IsArray)
            {
                foreach (object o in (Array)value)
                {
                    Dictionary<string, object> user = (Dictionary<string, object>)o;

                    syncFriends.Add(new SyncFriend((string)user["uid"], (string)user["first_name"], (string)user["pic_5"], (string)user["last_name"]));
                }
            }

            Debug.Log("Will sync " + syncFriends.Count + " friends");
            // On success, the server's friend list is handed to UpdateFriends; the failure handler
            // does nothing.
            StartCoroutine(Session.IntegrationService.SendPostRequestArray(Session.IntegrationService.SyncFriendsRequest(syncFriends), syncFriends, (www) =>
                {
                    Debug.Log("Sync my friends done");
                    GetFriendsResponse response = WWWRequestEncoder.DecodeResponse<GetFriendsResponse>(www);
                    Session.IntegrationService.UpdateFriends(response.friends);
                }, (www) => { }));
        }
        catch (Exception e)
        {
            // Any exception while parsing or starting the request is logged here rather than
            // passed on.
            Debug.LogException(e);
        }
    }

    public override string GetPartnerUrl()
    {
        return "http://www.odnoklassniki.ru/games/steamdefense-mobile";
    }

    public override string GetClientId()
    {
        return uid;
    }
}
