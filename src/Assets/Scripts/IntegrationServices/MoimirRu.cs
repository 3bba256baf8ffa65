/*
 * Connects the game to the mailru web platform by running JavaScript in the hosting page and
 * receiving callbacks that the page sends back to the IntegrationService object. Auth starts the
 * login hand-off. LoadLoginData then decodes the login payload into currentParams, sets the base
 * uid and data, and starts the server auth coroutine. OnAuthorized later pulls the player's
 * profile and app-using friends from the page, posts them to the game server and reports a referer
 * if one came with the login. Every Share method builds localized placeholders and an image path
 * and funnels them through CallStreamPublish. Purchase opens the platform's payment dialog with
 * the game server's payment result.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Mail.ru Integration specific implementation.
/// </summary>
class MoimirRu : AbstractWebPlatform
{
    /// <summary>
    /// Holds the login parameters decoded by LoadLoginData: uid, session_key, app_id, window_id and
    /// an optional referer. It stays null until LoadLoginData runs, so ReportReferer depends on
    /// that call having happened first.
    /// </summary>
    private Dictionary<string, string> currentParams;

    public MoimirRu()
        : base()
    {
    }

    public override void Auth(string userid)
    {
        InitJsLocationCheck("partner-portal.example");
        // Asks the page to pass its login data and subscribes to the friends-invitation event.
        // When the invite dialog closes with a non-empty data array, the array is sent as JSON to
        // InviteFriendsCallback.
        Application.ExternalEval("passLoginData();mailru.events.listen(mailru.app.events.friendsInvitation, function(event) {if(event.status == 'closed' && event.hasOwnProperty('data') && event.data.length > 0){SendMessageToUnity('IntegrationService', 'InviteFriendsCallback', JSON.stringify(event.data));}});");
    }

    /// <summary>
    /// Expects Base64-encoded UTF-8 JSON of string-to-string pairs. The keys vid, session_key,
    /// app_id and window_id must be present, or the indexer throws KeyNotFoundException. Base64 and
    /// JSON errors are not caught here.
    /// </summary>
    public void LoadLoginData(string data)
    {
        byte[] bytes = Convert.FromBase64String(data);
        var p = JsonFx.Json.JsonReader.Deserialize<Dictionary<string, string>>(System.Text.Encoding.UTF8.GetString(bytes));

        currentParams = new Dictionary<string, string>();

        // The platform's vid is stored under uid, and that value also becomes the base uid below.
        currentParams.Add("uid", p["vid"]);
        currentParams.Add("session_key", p["session_key"]);
        currentParams.Add("app_id", p["app_id"]);
        currentParams.Add("window_id", p["window_id"]);
        // referer_id is copied as referer only when it is present, so ReportReferer can tell a
        // referred login from a plain one.
        string referer = string.Empty;
        if (p.TryGetValue("referer_id", out referer))
        {
            currentParams.Add("referer", referer);
        }

        base.uid = currentParams["uid"];
        // The base keeps the raw Base64 string, not the decoded map, and GetAuthRequest sends it
        // along with uid.
        base.data = data;

        Debug.Log("Data :" + data);
        // GetAuthRequest reads the uid and data just assigned, so it has to come after them.
        AuthRequest req = GetAuthRequest();
        base.StartCoroutine(RequestAuthCoroutine(req));
    }

    public override void InviteFriends()
    {
        Debug.Log("Invite friends called");
        string InviteText = "Play this game";
        // The text is embedded inside a single-quoted JavaScript literal. The dialog's outcome
        // arrives through the listener installed in Auth.
        Application.ExternalEval("mailru.app.friends.invite({text:'" + InviteText + "'});");
    }

    /// <summary>
    /// Receives the JSON array of invited user ids from the listener installed in Auth and only
    /// logs each id.
    /// </summary>
    public void InviteFriendsCallback(string data)
    {
        Debug.Log("Friends callback: " + data);
        var list = JsonFx.Json.JsonReader.Deserialize<List<int>>(data);
        foreach (int val in list)
        {
            Debug.Log("Uid: " + val);
        }
    }

    public override bool IsFriendsSupported()
    {
        return true;
    }

    /// <summary>
    /// Every Share method follows one pattern. It leaves fullscreen, fills a vocabulary that is
    /// passed to the share title, text and button lookups, and builds an image path under
    /// wallImages50x50/&lt;language&gt;/&lt;category&gt;/. It then calls CallStreamPublish with a
    /// fixed action href.
    /// </summary>
    public override void ShareCollectArtifact(Artifact artifact)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> vocabulary = new Dictionary<string, string>();
        vocabulary.Add("artifactName", Localization.Localize(artifact.ArtifactKind.ToString()));
        vocabulary.Add("artifactDescr", Localization.Localize(artifact.ArtifactKind.ToString() + "Descr"));
        vocabulary.Add("artifactLevel", artifact.Level.ToString());

        // For a language value L and artifact kind K this gives wallImages50x50/L/Artifact/K.png.
        // CallStreamPublish later prefixes the path with the asset host.
        string canvasStreamImage = "wallImages50x50/" +
                 Localization.instance.currentLanguage + "/Artifact/" +
            artifact.ArtifactKind.ToString() + ".png";

        this.CallStreamPublish(
            Session.IntegrationService.GetShareImageTitle("collect", KindKind.Artifact, Session.sessionPlayer.CurrentCampaign, vocabulary),
            Session.IntegrationService.GetShareText("collect", KindKind.Artifact, Session.sessionPlayer.CurrentCampaign, vocabulary),
            canvasStreamImage,
            Session.IntegrationService.GetShareButtonText("collect", KindKind.Artifact, Session.sessionPlayer.CurrentCampaign, vocabulary),
            "param=1");
    }

    public override void ShareWin(int starsCount, DifficultyLevel difficultyLevel)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> vocabulary = new Dictionary<string, string>();
        // The share advertises the level returned by DetectNextUnlockedOrEndlessLevel. Its Name
        // serves as a localization stem that gets the suffixes Name and Descr.
        var nextLevelConfig = Session.DetectNextUnlockedOrEndlessLevel();
        string nextLevelName = nextLevelConfig.Name;
        vocabulary.Add("nextLevelName", Localization.Localize(nextLevelName + "Name"));
        vocabulary.Add("nextLevelDescr", Localization.Localize(nextLevelName + "Descr"));
        // levelNumber is the level just played, taken from Session.CurrentLevel, not the next
        // level advertised above.
        vocabulary.Add("levelNumber", Session.CurrentLevel.Index.ToString());
        vocabulary.Add("difficultyLevel", Localization.Localize(difficultyLevel.ToString()));
        vocabulary.Add("starCount", Utils.Multiply("*", starsCount));

        // The win image is chosen per campaign and star count: campaign C with 3 stars gives
        // wallImages50x50/<language>/Win/C_3.png. An image therefore has to exist for every
        // campaign and star count that can be shared.
        string canvasStreamImage = "wallImages50x50/" +
                 Localization.instance.currentLanguage + "/Win/" +
            Session.sessionPlayer.CurrentCampaign.ToString() +
            "_" + starsCount + ".png";

        this.CallStreamPublish(
            Session.IntegrationService.GetShareImageTitle("win", KindKind.None, Session.sessionPlayer.CurrentCampaign, vocabulary),
            Session.IntegrationService.GetShareText("win", KindKind.None, Session.sessionPlayer.CurrentCampaign, vocabulary),
            canvasStreamImage,
            Session.IntegrationService.GetShareButtonText("win", KindKind.None, Session.sessionPlayer.CurrentCampaign, vocabulary),
            "param=1");
    }

    public override void ShareUpgrade(BuildingKind kind, int level)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> vocabulary = new Dictionary<string, string>();
        vocabulary.Add("buildingName", Localization.Localize(kind.ToString()));
        // Building descriptions use the DescriptionSmall suffix, whereas artifact and monster
        // shares use Descr and spell shares use _Desc.
        vocabulary.Add("buildingDescr", Localization.Localize(kind.ToString() + "DescriptionSmall"));
        vocabulary.Add("buildingLevel", level.ToString());

        string canvasStreamImage = "wallImages50x50/" +
                 Localization.instance.currentLanguage + "/Building/" +
            kind.ToString() + ".png";

        this.CallStreamPublish(
            Session.IntegrationService.GetShareImageTitle("upgrade", KindKind.Building, Session.sessionPlayer.CurrentCampaign, vocabulary),
            Session.IntegrationService.GetShareText("upgrade", KindKind.Building, Session.sessionPlayer.CurrentCampaign, vocabulary),
            canvasStreamImage,
            Session.IntegrationService.GetShareButtonText("upgrade", KindKind.Building, Session.sessionPlayer.CurrentCampaign, vocabulary),
            "param=1");
    }

    public override void ShareUnlock(BuildingKind kind)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> vocabulary = new Dictionary<string, string>();
        vocabulary.Add("buildingName", Localization.Localize(kind.ToString()));
        // Unlock shares build the same vocabulary as upgrades but without a level entry, and they
        // use the same image path.
        vocabulary.Add("buildingDescr", Localization.Localize(kind.ToString() + "DescriptionSmall"));

        string canvasStreamImage = "wallImages50x50/" +
                 Localization.instance.currentLanguage + "/Building/" +
            kind.ToString() + ".png";

        this.CallStreamPublish(
            Session.IntegrationService.GetShareImageTitle("unlock", KindKind.Building, Session.sessionPlayer.CurrentCampaign, vocabulary),
            Session.IntegrationService.GetShareText("unlock", KindKind.Building, Session.sessionPlayer.CurrentCampaign, vocabulary),
            canvasStreamImage,
            Session.IntegrationService.GetShareButtonText("unlock", KindKind.Building, Session.sessionPlayer.CurrentCampaign, vocabulary),
            "param=1");
    }

    public override void ShareUpgrade(MonsterKind kind, int level)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> vocabulary = new Dictionary<string, string>();
        vocabulary.Add("unitName", Localization.Localize(kind.ToString()));
        vocabulary.Add("unitDescr", Localization.Localize(kind.ToString() + "Descr"));
        vocabulary.Add("unitLevel", level.ToString());

        string canvasStreamImage = "wallImages50x50/" +
                 Localization.instance.currentLanguage + "/Monster/" +
            kind.ToString() + ".png";

        this.CallStreamPublish(          
            Session.IntegrationService.GetShareImageTitle("upgrade", KindKind.Monster, Session.sessionPlayer.CurrentCampaign, vocabulary),
            Session.IntegrationService.GetShareText("upgrade", KindKind.Monster, Session.sessionPlayer.CurrentCampaign, vocabulary),
            canvasStreamImage,
            Session.IntegrationService.GetShareButtonText("upgrade", KindKind.Monster, Session.sessionPlayer.CurrentCampaign, vocabulary),
            "param=1");
    }

    public override void ShareUnlock(MonsterKind kind)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> vocabulary = new Dictionary<string, string>();
        vocabulary.Add("unitName", Localization.Localize(kind.ToString()));
        vocabulary.Add("unitDescr", Localization.Localize(kind.ToString() + "Descr"));

        string canvasStreamImage = "wallImages50x50/" +
                 Localization.instance.currentLanguage + "/Monster/" +
            kind.ToString() + ".png";

        this.CallStreamPublish(
            Session.IntegrationService.GetShareImageTitle("unlock", KindKind.Monster, Session.sessionPlayer.CurrentCampaign, vocabulary),
            Session.IntegrationService.GetShareText("unlock", KindKind.Monster, Session.sessionPlayer.CurrentCampaign, vocabulary),
            canvasStreamImage,
            Session.IntegrationService.GetShareButtonText("unlock", KindKind.Monster, Session.sessionPlayer.CurrentCampaign, vocabulary),
            "param=1");
    }

    public override void ShareUpgrade(SpellKind kind, int level)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> vocabulary = new Dictionary<string, string>();
        vocabulary.Add("spellName", Localization.Localize(kind.ToString()));
        vocabulary.Add("spellDescr", Localization.Localize(kind.ToString() + "_Desc"));
        vocabulary.Add("spellLevel", level.ToString());

        string canvasStreamImage = "wallImages50x50/" +
                 Localization.instance.currentLanguage + "/Spell/" +
            kind.ToString() + ".png";

        this.CallStreamPublish(
            Session.IntegrationService.GetShareImageTitle("upgrade", KindKind.Spell, Session.sessionPlayer.CurrentCampaign, vocabulary),
            Session.IntegrationService.GetShareText("upgrade", KindKind.Spell, Session.sessionPlayer.CurrentCampaign, vocabulary),
            canvasStreamImage,
            Session.IntegrationService.GetShareButtonText("upgrade", KindKind.Spell, Session.sessionPlayer.CurrentCampaign, vocabulary),
            "param=1");
    }

    public override void ShareUnlock(SpellKind kind)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> vocabulary = new Dictionary<string, string>();
        vocabulary.Add("spellName", Localization.Localize(kind.ToString()));
        vocabulary.Add("spellDescr", Localization.Localize(kind.ToString() + "_Desc"));

        string canvasStreamImage = "wallImages50x50/" +
                 Localization.instance.currentLanguage + "/Spell/" +
            kind.ToString() + ".png";

        this.CallStreamPublish(
            Session.IntegrationService.GetShareImageTitle("unlock", KindKind.Spell, Session.sessionPlayer.CurrentCampaign, vocabulary),
            Session.IntegrationService.GetShareText("unlock", KindKind.Spell, Session.sessionPlayer.CurrentCampaign, vocabulary),
            canvasStreamImage,
            Session.IntegrationService.GetShareButtonText("unlock", KindKind.Spell, Session.sessionPlayer.CurrentCampaign, vocabulary),
            "param=1");
    }

    public override void ShareLevelUp(int level)
    {
        Utils.SetFullscreen(false);
        Dictionary<string, string> vocabulary = new Dictionary<string, string>();
        vocabulary.Add("level", level.ToString());

        // The level-up image depends only on the campaign: campaign C gives
        // wallImages50x50/<language>/LevelUp/LevelUpC.png. The level number goes only into the
        // text vocabulary.
        string canvasStreamImage = "wallImages50x50/" +
                 Localization.instance.currentLanguage + "/LevelUp/" +
            "LevelUp" + Session.sessionPlayer.CurrentCampaign.ToString() + ".png";

        this.CallStreamPublish(
            Session.IntegrationService.GetShareImageTitle("levelUp", KindKind.None, Session.sessionPlayer.CurrentCampaign, vocabulary),
            Session.IntegrationService.GetShareText("levelUp", KindKind.None, Session.sessionPlayer.CurrentCampaign, vocabulary),
            canvasStreamImage,
            Session.IntegrationService.GetShareButtonText("levelUp", KindKind.None, Session.sessionPlayer.CurrentCampaign, vocabulary),
            "param=1");
    }

    /// <summary>
    /// Builds the object passed to the page's stream.post. The relative image path gets the fixed
    /// asset host prepended, and a single action link carries the button text and href. JsonFx
    /// writes the public fields by name, so the field names of MoiMirStreamObject and
    /// MoiMirActionLinks become the JSON keys the page receives.
    /// </summary>
    private void CallStreamPublish(
        string title,
        string text,
        string image,
        string actionText,
        string actionHref)
    {
        MoiMirStreamObject post = new MoiMirStreamObject();
        post.title = title;
        post.text = text;
        post.img_url = "http://game-assets.example/public/images/" + image;

        MoiMirActionLinks actionLink = new MoiMirActionLinks();
        actionLink.text = actionText;
        actionLink.href = actionHref;
        post.action_links = new MoiMirActionLinks[] {
            actionLink};

        string output = JsonFx.Json.JsonWriter.Serialize(post);
        Debug.Log("Moimir CallStreamPublish with external eval: " + output);
        // The serialized JSON is spliced directly into the evaluated script as an object-literal
        // argument.
        Application.ExternalEval("mailru.common.stream.post(" + output + ");");
    }

    public override string GetPartnerShareIcon()
    {
        return "mailru";
    }

    public override string GetPartnerCurrencyIcon()
    {
        return "mailrucoins";
    }

    public override string GetPartnerUrl()
    {
        return "http://my.mail.ru/apps/YOUR_APP_ID";
    }

    public override bool CanShare()
    {
        return true;
    }

    public override string GetPartnerName()
    {
        return "MOIMIR_RU";
    }

    public override AuthRequest GetAuthRequest()
    {
        // Sends the uid and raw login data stored by LoadLoginData, so it gives a meaningful
        // request only after that method has run.
        return new AuthRequestWithData(uid, "mma", data);
    }

    /// <summary>
    /// With no current auth, InitPaymentRequest returns null and this returns without doing
    /// anything. Otherwise ProcessPayment's result is placed into the script three times, once for
    /// each field read from it: service_id, service_name and mailiki_price.
    /// </summary>
    public override void Purchase(ItemType type)
    {
        InitPayment initPayment = InitPaymentRequest();
        if (initPayment == null)
        {
            return;
        }
        initPayment.type = type.ToString();

        ProcessPayment(initPayment, result =>
        {
            if (result != null)
            {
                Application.ExternalEval("mailru.app.payments.showDialog({service_id: " + result + ".service_id, service_name: " + result +
                    ".service_name, mailiki_price: " + result + ".mailiki_price})");
                // Fullscreen is left only when a result came back, and only after the dialog has
                // been requested.
                Utils.SetFullscreen(false);
            }
        });
    }

    public override void SyncFriends(string data)
    {
    }

    /// <summary>
    /// Returns null when there is no current auth or when WrapRequest throws; a thrown exception is
    /// logged. A non-null result has already been through WrapRequest.
    /// </summary>
    public InitPayment InitPaymentRequest()
    {
        if (Session.IntegrationService.currentAuth == null)
        {
            return null;
        }
        InitPayment request = new InitPayment("MOIMIR_RU");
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

    public override string GetItemPrice(ItemType type)
    {
        // The localized template receives the float price as argument 0.
        return String.Format(Localization.Localize("mm_item_name_template"), Session.IntegrationService.GetItemPriceFloat(type));
    }

    /// <summary>
    /// The base behaviour runs first. Profile and friend sync go out through page scripts and come
    /// back later through LoadMyInfo and LoadMyFriends. ReportReferer runs synchronously here and
    /// needs currentParams to be set.
    /// </summary>
    public override void OnAuthorized()
    {
        base.OnAuthorized();

        this.SyncMyInfo();
        this.SyncMyFriends();
        this.ReportReferer();
    }

    public void SyncMyInfo()
    {
        // Reads only the first entry of the getInfo result and maps sex 0 to 'male' and any other
        // value to 'female'. It then sends name, pic and sex as JSON to LoadMyInfo.
        Application.ExternalEval("mailru.common.users.getInfo(function(user_list) {var user = user_list[0];if(user.sex == 0){user.sex = 'male'}else{user.sex = 'female'}SendMessageToUnity('IntegrationService', 'LoadMyInfo', JSON.stringify({name: user.first_name, pic: user.pic, sex: user.sex}))})");
    }

    public void LoadMyInfo(string data)
    {
        Debug.Log("My info: " + data);
        // The field names of MoiMirMyInfo match the keys produced by SyncMyInfo's script. The
        // completion callback below only logs.
        MoiMirMyInfo myInfo = new JsonFx.Json.JsonReader(data).Deserialize<MoiMirMyInfo>();
        base.StartCoroutine(SendPostRequest(
                Session.IntegrationService.SyncMyInfoRequest(myInfo.name, myInfo.pic, myInfo.sex, 0, Session.CurrentLanguage.ToString()),
                www =>
                {
                    Debug.Log("Sync my info done");
                }));
    }

    public void SyncMyFriends()
    {
        // Only when at least one friend uses the app does the script fetch their profiles and send
        // uid, first_name, last_name and pic as a JSON array to LoadMyFriends. With no such
        // friends, nothing comes back.
        Application.ExternalEval("mailru.common.friends.getAppUsers(function(list) {if(list.length > 0){var friends = []; mailru.common.users.getInfo(function(user_list) {for(i in user_list){friends.push({uid: user_list[i].uid, first_name: user_list[i].first_name, last_name: user_list[i].last_name, pic: user_list[i].pic});}SendMessageToUnity('IntegrationService', 'LoadMyFriends', JSON.stringify(friends));}, list);}});");
    }

    public void LoadMyFriends(string data)
    {

        Debug.Log("Friends: " + data);
        // The result is checked for being an array, and each element is cast to Dictionary<string,
        // object> and copied field by field. A missing key throws KeyNotFoundException, and a
        // non-string value throws InvalidCastException.
        object decodedTestClass = new JsonFx.Json.JsonReader(data).DeserializeArray<MoiMirFriendInfo>();
        List<MoiMirFriendInfo> friendsInfos = new List<MoiMirFriendInfo>();

        if (decodedTestClass.GetType().IsArray)
        {
            foreach (object v in (object[])decodedTestClass)
            {
                var dict = (Dictionary<string, object>)v;
                MoiMirFriendInfo info = new MoiMirFriendInfo();
                info.uid = (string)dict["uid"];
                info.first_name = (string)dict["first_name"];
                info.last_name = (string)dict["last_name"];
                info.pic = (string)dict["pic"];
                friendsInfos.Add(info);
            }
        }

        // A non-array or empty result stops here without any server request.
        if (friendsInfos.Count == 0)
        {
            return;
        }

        List<SyncFriend> friends = new List<SyncFriend>();
        foreach (MoiMirFriendInfo info in friendsInfos)
        {
            friends.Add(new SyncFriend(info.uid, info.first_name, info.pic, info.last_name));
        }

        Debug.Log("Will sync " + friends.Count + " friends");

        // friends goes both into SyncFriendsRequest and in as the separate array argument. On
        // success the decoded GetFriendsResponse friends are passed to UpdateFriends; the failure
        // callback is empty.
        base.StartCoroutine(Session.IntegrationService.SendPostRequestArray(Session.IntegrationService.SyncFriendsRequest(friends), friends, request =>
        {
            Debug.Log("Sync my friends done");
            GetFriendsResponse response = WWWRequestEncoder.DecodeResponse<GetFriendsResponse>(request);
            Session.IntegrationService.UpdateFriends(response.friends);
        },
        request =>
        {
        }
        ));
    }

    /// <summary>
    /// With no referer key in currentParams this does nothing.
    /// </summary>
    private void ReportReferer()
    {
        string referer = string.Empty;
        if (currentParams.TryGetValue("referer", out referer))
        {
            Debug.Log("Report referer");
            Session.IntegrationService.ReportRefererRequest(referer);
        }
    }
}

/// <summary>
/// One entry of the JSON array that SyncMyFriends sends, filled by hand in LoadMyFriends.
/// </summary>
public class MoiMirFriendInfo
{
    public string uid;
    public string first_name;
    public string last_name;
    public string pic;
}

public class MoiMirMyInfo
{
    public string name;
    public string pic;
    public string sex;
}

/// <summary>
/// Serialized by CallStreamPublish as the argument to stream.post, with the field names used as
/// JSON keys.
/// </summary>
public class MoiMirStreamObject
{
    public string title;
    public string text;
    public string img_url;
    public MoiMirActionLinks[] action_links;
}

public class MoiMirActionLinks
{
    public string text;
    public string href;
}
