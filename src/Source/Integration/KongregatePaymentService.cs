/*
 * Connects the game to the Kongregate JavaScript API through page script. Init defines global
 * helpers in the page (Unity messaging, guest check, purchase and purchase callback). When the
 * page reports the API as loaded, OnKongregateAPILoaded parses the user string, falls back to the
 * device ID for guests, starts authentication and registers a login listener. That listener calls
 * OnKongregateUserSignedIn, which moves the account to the signed-in user through ChangeUid.
 * SyncMyInfo chains web requests: fetch the profile, post it to the game server, fetch friends,
 * ask the server which friend ids it reports, then sync those friends. Shares go to the shout box
 * as plain text, and stats are submitted for hero levels and campaign completion.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

class KongregatePaymentService : AbstractWebPlatform
{
    public KongregatePaymentService()
    {

    }

    /// <summary>
    /// Only stores the given id; the uid used for auth is set later when the API-loaded message
    /// arrives.
    /// </summary>
    public override void ParseParams(string userid = "")
    {
        uid = userid;
    }



    /// <summary>
    /// Kongregate shares carry only text, so no title or image path is built, only the data the
    /// text template needs.
    /// </summary>
    public override void ShareCollectArtifact(Artifact artifact)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("artifactName", Localization.Localize(artifact.ArtifactKind.ToString()));
        data.Add("artifactDescr", Localization.Localize(artifact.ArtifactKind + "Descr"));
        data.Add("artifactLevel", artifact.Level.ToString());
        string text = Session.IntegrationService.GetShareText("collect", KindKind.Artifact, Session.sessionPlayer.CurrentCampaign, data);
        CallStreamPublish(text);
    }

    /// <summary>
    /// The next-level keys are always added, with empty strings when there is no next level, so the
    /// win template always gets them.
    /// </summary>
    public override void ShareWin(int starsCount, DifficultyLevel difficultyLevel)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> data = new Dictionary<string, string>();

        LevelConfig nextLevel = Session.DetectNextUnlockedOrEndlessLevel();
        if (nextLevel != null)
        {
            string nextLevelKey = nextLevel.Name;
            data.Add("nextLevelName", Localization.Localize(nextLevelKey + "Name"));
            data.Add("nextLevelDescr", Localization.Localize(nextLevelKey + "Descr"));
        }
        else
        {
            data.Add("nextLevelName", string.Empty);
            data.Add("nextLevelDescr", string.Empty);
        }
        data.Add("levelNumber", Session.CurrentLevel.Index.ToString());
        data.Add("difficultyLevel", Localization.Localize(difficultyLevel.ToString()));
        data.Add("starCount", Utils.Multiply("*", starsCount));
        string text = Session.IntegrationService.GetShareText("win", KindKind.None, Session.sessionPlayer.CurrentCampaign, data);
        CallStreamPublish(text);
    }

    public override void ShareUpgrade(BuildingKind kind, int level)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> data = new Dictionary<string, string>();

        data.Add("buildingName", Localization.Localize(kind.ToString()));
        data.Add("buildingDescr", Localization.Localize(kind + "DescriptionSmall"));
        data.Add("buildingLevel", level.ToString());
        string text = Session.IntegrationService.GetShareText("upgrade", KindKind.Building, Session.sessionPlayer.CurrentCampaign, data);
        CallStreamPublish(text);
    }

    public override void ShareUnlock(BuildingKind kind)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> data = new Dictionary<string, string>();

        data.Add("buildingName", Localization.Localize(kind.ToString()));
        data.Add("buildingDescr", Localization.Localize(kind + "DescriptionSmall"));
        string text = Session.IntegrationService.GetShareText("unlock", KindKind.Building, Session.sessionPlayer.CurrentCampaign, data);
        CallStreamPublish(text);
    }

    public override void ShareUpgrade(MonsterKind kind, int level)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> data = new Dictionary<string, string>();

        data.Add("unitName", Localization.Localize(kind.ToString()));
        data.Add("unitDescr", Localization.Localize(kind + "Descr"));
        data.Add("unitLevel", level.ToString());
        string text = Session.IntegrationService.GetShareText("upgrade", KindKind.Monster, Session.sessionPlayer.CurrentCampaign, data);
        CallStreamPublish(text);
    }

    public override void ShareUnlock(MonsterKind kind)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> data = new Dictionary<string, string>();

        data.Add("unitName", Localization.Localize(kind.ToString()));
        data.Add("unitDescr", Localization.Localize(kind + "Descr"));
        string text = Session.IntegrationService.GetShareText("unlock", KindKind.Monster, Session.sessionPlayer.CurrentCampaign, data);
        CallStreamPublish(text);
    }

    public override void ShareUpgrade(SpellKind kind, int level)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> data = new Dictionary<string, string>();

        data.Add("spellName", Localization.Localize(kind.ToString()));
        data.Add("spellDescr", Localization.Localize(kind + "_Desc"));
        data.Add("spellLevel", level.ToString());
        string text = Session.IntegrationService.GetShareText("upgrade", KindKind.Spell, Session.sessionPlayer.CurrentCampaign, data);
        CallStreamPublish(text);
    }

    public override void ShareUnlock(SpellKind kind)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> data = new Dictionary<string, string>();

        data.Add("spellName", Localization.Localize(kind.ToString()));
        data.Add("spellDescr", Localization.Localize(kind + "_Desc"));
        string text = Session.IntegrationService.GetShareText("unlock", KindKind.Spell, Session.sessionPlayer.CurrentCampaign, data);
        CallStreamPublish(text);
    }

    public override void ShareLevelUp(int level)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> data = new Dictionary<string, string>();

        data.Add("level", level.ToString());
        string text = Session.IntegrationService.GetShareText("levelUp", KindKind.None, Session.sessionPlayer.CurrentCampaign, data);
        CallStreamPublish(text);
    }

    /// <summary>
    /// Base initialization runs first, then page globals are defined that later calls depend on.
    /// sdUnity and SendMessageToUnity route messages to the Unity object named
    /// "IntegrationService", and Purchase(item) shows the registration box for guests instead of
    /// buying. PurchaseCallback forwards only results whose success flag is set, so failed or
    /// cancelled purchases never reach the C# PurchaseCallback.
    /// </summary>
    public override void Init(PurchaseCallback anPurchaseCallback, IntegrationCallback aCallback, string userid)
    {
        base.Init(anPurchaseCallback, aCallback, userid);
        Application.ExternalEval("if(typeof(kongregateUnitySupport) != 'undefined'){ kongregateUnitySupport.initAPI('IntegrationService', 'OnKongregateAPILoaded') };" +
                                 "var sdUnity = kongregateUnitySupport.getUnityObject();" +
                                 "function SendMessageToUnity(obj, method, params){ sdUnity.SendMessage(obj, method, params) }" +
                                 "function isGuest(){ return kongregate.services.isGuest() }" +
                                 "function PurchaseCallback(result){" +
                                 "console.log('Purchase callback: ' + result); if(result.success){" +
                                 "SendMessageToUnity('IntegrationService', 'PurchaseCallback', '')" +
                                 "}}" +
                                 "function Purchase(item){ if(isGuest()){kongregate.services.showRegistrationBox()}else{kongregate.mtx.purchaseItems([item], PurchaseCallback)}}");
    }

    /// <summary>
    /// Sends the "kga" partner code with data, which holds "username|token" plus "|guest" for
    /// guests, as set in OnKongregateAPILoaded.
    /// </summary>
    public override AuthRequest GetAuthRequest()
    {
        InitJsLocationCheck("kongregate.com");
        return new AuthRequestWithData(uid, "kga", data);
    }

    /// <summary>
    /// Returns early when an auth already exists, so a repeated load message starts no second auth.
    /// The string must have exactly three '|'-separated fields or nothing happens; "42|name|tok"
    /// gives uid "42" and data "name|tok". A user id of "0" marks a guest, so "0|name|tok" gives
    /// uid equal to the device ID and data "name|tok|guest".
    /// </summary>
    public void OnKongregateAPILoaded(string userInfoString)
    {
        if (Session.IntegrationService.CurrentAuth != null)
        {
            return;
        }

        Debug.Log("API Loaded: " + userInfoString);
        string[] userInfo = userInfoString.Split('|');
        if (userInfo.Length != 3)
        {
            return;
        }
        uid = userInfo[0];
        data = userInfo[1] + "|" + userInfo[2];
        if (uid == "0")
        {
            uid = GlobalSetup.DeviceID;
            data += "|guest";
        }
        // The "initialized" stat is submitted before the auth request starts.
        SendInit();

        AuthRequest authRequest = GetAuthRequest();
        StartCoroutine(RequestAuthCoroutine(authRequest));

        // After any later Kongregate login, the page sends "userId|username|token" to
        // OnKongregateUserSignedIn in the same three-field format.
        Application.ExternalEval("kongregate.services.addEventListener('login', function(){" +
            "var services = kongregate.services;" +
            "var params=[services.getUserId(), services.getUsername(), services.getGameAuthToken()].join('|');" +
            "sdUnity.SendMessage('IntegrationService', 'OnKongregateUserSignedIn', params);" +
            "});");

        if (uid != "0")
        {
            SyncMyInfo();
        }
    }

    private void SendInit()
    {
        Application.ExternalEval("kongregate.stats.submit(\"initialized\",1);console.log('Client initialized')");
    }

    /// <summary>
    /// Ignores strings without exactly three fields. ChangeUid receives "username|token" as its
    /// data; only on a successful response are uid replaced, the session saved to the server and
    /// the profile re-synced, so a failure leaves the current uid in place.
    /// </summary>
    public void OnKongregateUserSignedIn(string userInfoString)
    {
        string[] userInfo = userInfoString.Split('|');
        if (userInfo.Length != 3)
        {
            return;
        }
        string userId = userInfo[0];
        string username = userInfo[1];
        string gameAuthToken = userInfo[2];

        Session.IntegrationService.ChangeUid(userId, username + "|" + gameAuthToken, response =>
        {
            if (response.success)
            {
                uid = userId;
                Session.SaveToServer(false, true, true);
                SyncMyInfo();
            }
        });
    }

    /// <summary>
    /// Left empty because authentication starts from OnKongregateAPILoaded rather than from this
    /// call.
    /// </summary>
    public override void Auth(string userid)
    {
    }

    public override void InviteFriends()
    {
        Debug.Log("Inviting friends:" + GetPartnerName());
        Application.ExternalEval("kongregate.services.showInvitationBox({content: 'Come try out this awesome game!'});");
    }

    public override bool IsFriendsSupported()
    {
        return true;
    }

    public override string GetPartnerShareIcon()
    {
        return "kongregate";
    }

    public override string GetPartnerCurrencyIcon()
    {
        return "kongregate";
    }

    public override string GetPartnerUrl()
    {
        return "http://www.kongregate.com/games/ExampleStudio/examplegame";
    }

    /// <summary>
    /// Calls the page's Purchase function defined in Init, passing the item type's enum name as the
    /// item identifier inside a single-quoted JS string.
    /// </summary>
    public override void Purchase(ItemType type)
    {
        Application.ExternalEval("Purchase('" + type + "')");
    }

    /// <summary>
    /// Reached only through the page callback, which fires on success. SyncWealth is given to the
    /// waiting popup and is also called at once, so the wallet refresh starts immediately.
    /// </summary>
    public void PurchaseCallback(string result)
    {
        Debug.Log("Kongregate purchase callback: " + result);
        GuiBase.ShowWaitingRubyPopup(SyncWealth);
        SyncWealth();
    }

    public override void SyncFriends(string data)
    {
    }

    /// <summary>
    /// Returns null without a current auth. An exception from WrapRequest is logged and also gives
    /// null.
    /// </summary>
    public InitPayment InitPaymentRequest()
    {
        if (Session.IntegrationService.currentAuth == null)
        {
            return null;
        }
        InitPayment request = new InitPayment("KONGREGATE");
        try
        {
            Session.IntegrationService.WrapRequest(request);
            return request;
        }
        catch (Exception e)
        {
            Debug.LogError("Error:" + e);
        }
        return null;
    }

    public override bool CanShare()
    {
        return true;
    }

    public override string GetPartnerName()
    {
        return "KONGREGATE";
    }

    public override string GetItemPrice(ItemType type)
    {
        // Formats the localized "kga_item_name_template" with the item's float price as argument
        // {0}.
        return string.Format(Localization.Localize("kga_item_name_template"), Session.IntegrationService.GetItemPriceFloat(type));
    }

    /// <summary>
    /// Each step runs inside the previous request's callback, so a later step never starts unless
    /// the earlier one succeeded. The try/catch covers only the start of the first coroutine;
    /// exceptions thrown inside callbacks happen later and are not caught here. The profile post
    /// passes 0 and the current language along with username, avatar URL and gender.
    /// </summary>
    public void SyncMyInfo()
    {
        string kgApiUrl = "http://api.kongregate.com/api/user_info.json?user_id=" + uid + "&friends=true";
        Debug.Log("Sync my kg info to url: " + kgApiUrl);
        try
        {
            StartCoroutine(SendSimpleRequestToUrl(kgApiUrl, (string s) =>
            {
                Debug.Log("Response1: " + s);
                KongregateUserInfo info = new JsonReader(s).Deserialize<KongregateUserInfo>();
                // An unsuccessful profile response stops the whole chain: neither the profile post
                // nor the friend sync happens.
                if (!info.success)
                {
                    return;
                }
                Debug.Log("Username: " + info.user_vars.username + ", avatar url: " + info.user_vars.avatar_url);
                StartCoroutine(SendPostRequest(Session.IntegrationService.SyncMyInfoRequest(info.user_vars.username,
                    info.user_vars.avatar_url, info.user_vars.gender, 0, Session.CurrentLanguage.ToString()), www =>
                    {
                        Debug.Log("Sync my info done");
                    }));
                var ids = info.friend_ids;
                if (ids != null && ids.Count > 0)
                {
                    // All friend ids go in one request; ids "1" and "2" give "user_ids=1,2".
                    kgApiUrl = "http://api.kongregate.com/api/user_info.json?user_ids=" + string.Join(",", ids.ToArray());
                    Debug.Log("Get friends url: " + kgApiUrl);
                    StartCoroutine(SendSimpleRequestToUrl(kgApiUrl, (string s2) =>
                    {
                        Debug.Log("Response2: " + s2);
                        KongregateFriendInfo friendInfo = new JsonReader(s2).Deserialize<KongregateFriendInfo>();
                        if (friendInfo.success)
                        {
                            List<SyncFriend> friends = new List<SyncFriend>();
                            foreach (var friend in friendInfo.users)
                            {
                                var kongregateUser = friend.user_vars;
                                friends.Add(new SyncFriend(friend.user_id, kongregateUser.username, kongregateUser.avatar_url, null));
                            }
                            List<string> socialIds = new List<string>();
                            foreach (SyncFriend friend in friends)
                            {
                                socialIds.Add(friend.uid);
                            }
                            // Collects the friends' Kongregate ids so the game server can answer
                            // for all of them in one request.
                            StartCoroutine(SendPostRequest(Session.IntegrationService.IsFriendsRegisteredRequest(socialIds), request1 =>
                                {
                                    List<SyncFriend> notRegistered = new List<SyncFriend>();
                                    IsFriendsRegisteredResponse response1 = WWWRequestEncoder.DecodeResponse<IsFriendsRegisteredResponse>(request1);
                                    // Keeps only the friends whose uid appears in the server's
                                    // response list; the rest are dropped before the sync request.
                                    foreach (SyncFriend friend in friends)
                                    {
                                        if (response1.uids.Contains(friend.uid))
                                        {
                                            notRegistered.Add(friend);
                                        }
                                    }
                                    // No sync request is sent when the filtered list is empty.
                                    if (notRegistered.Count > 0)
                                    {
                                        StartCoroutine(Session.IntegrationService.SendPostRequestArray(Session.IntegrationService.SyncFriendsRequest(notRegistered), notRegistered, request2 =>
                                            {
                                                Debug.Log("Sync my friends done");
                                                GetFriendsResponse response2 = WWWRequestEncoder.DecodeResponse<GetFriendsResponse>(request2);
                                                Session.IntegrationService.UpdateFriends(response2.friends);
                                            }, request3 =>
                                            {

                                            }));
                                    }
                                }));
                        }
                    }));
                }
            }));
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }



    /// <summary>
    /// Null or empty text becomes an empty string. The text is then trimmed, its newlines become "
    /// \r\n", and it is URL-escaped before being placed in a single-quoted JS string. The shout box
    /// opens only for signed-in users, so guests see nothing.
    /// </summary>
    void CallStreamPublish(string text)
    {
        if (String.IsNullOrEmpty(text))
        {
            text = String.Empty;
        }
        text = WWW.EscapeURL(text.Trim().Replace("\n", " \r\n"));
        Application.ExternalEval("if(!isGuest()){kongregate.services.showShoutBox('" + text + "')}");

    }

    /// <summary>
    /// Only the two hero kinds listed submit a stat, each with the new level as its value; every
    /// other hero is ignored.
    /// </summary>
    public override void ReportHeroLevelUp(MonsterKind hero, int level)
    {
        switch (hero)
        {
            case MonsterKind.Elf:
                Application.ExternalEval(@"kongregate.stats.submit(""AtaraLevel""," + level + ");console.log('Atara level now: " + level + "')");
                break;
            case MonsterKind.SteamHero:
                Application.ExternalEval(@"kongregate.stats.submit(""VinceLevel""," + level + ");console.log('Vince level now: " + level + "')");
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Only these two campaigns submit a completion stat, each with the value 1; others are
    /// ignored.
    /// </summary>
    public override void ReportCampaignCompleted(Campaign campaign)
    {
        switch (campaign)
        {
            case Campaign.HumanCampaign:
                Application.ExternalEval(@"kongregate.stats.submit(""HumanCampaignCompleted"",1);console.log('Congratulations, human campaign is completed')");
                break;
            case Campaign.NatureCampaign:
                Application.ExternalEval(@"kongregate.stats.submit(""NatureCampaignCompleted"",1);console.log('Congratulations, nature campaign is completed')");
                break;
            default:
                break;
        }
    }
}

/// <summary>
/// JsonFx fills these fields by exact JSON key name, so renaming a field stops it from being read.
/// The same shape serves the single-user response and each entry of the friend list.
/// </summary>
public class KongregateUserInfo
{
    public bool success;
    public string user_id;
    public List<string> friend_ids;
    public KongregateUserVars user_vars;
}

/// <summary>
/// Profile values read from the JSON; username and avatar_url are used for both the player and the
/// friends, while gender is used only in the player's profile sync.
/// </summary>
public class KongregateUserVars
{
    public string username;
    public string avatar_url;
    public string gender;
}

/// <summary>
/// Batch friend response: users holds one KongregateUserInfo per requested id, and each entry's
/// user_id and user_vars become a SyncFriend.
/// </summary>
public class KongregateFriendInfo
{
    public bool success;
    public List<KongregateUserInfo> users;

    public override string ToString()
    {
        return string.Format("Success: {0}", success);
    }
}
