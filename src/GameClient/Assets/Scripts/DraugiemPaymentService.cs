/*
 * Logs players in and runs social features through functions in the hosting web page. Auth asks
 * the page for the user, and the page answers through DraugiemUserCallback, which checks an MD5
 * signature, keeps the uid and auth value and starts RequestAuthCoroutine. OnAuthorized then sends
 * the player's profile to the server and asks the page for friends. The page's reply in
 * DraugiemFriendsCallback is checked the same way and forwarded to the server. Purchases get a
 * payment link from the server and open it in the page; share methods post localized text
 * parameters to the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using JsonFx.Json;

class DraugiemPaymentService : AbstractWebPlatform
{
    /// <summary>
    /// Decoded user data from the page, kept so OnAuthorized can pass it to SyncMyInfo.
    /// </summary>
    Hashtable myInfo;
    /// <summary>
    /// Extra values serialized into the auth request, filled from the page's user data.
    /// </summary>
    private Dictionary<string, string> userParams = new Dictionary<string, string>();
    private const string SignatureSalt = "SIGNATURE_SALT_PLACEHOLDER";

    public DraugiemPaymentService() { }

    public override void Auth(string userID) 
    {
        // Nothing starts here; the flow resumes when the page calls DraugiemUserCallback.
        Application.ExternalEval("fetchUserData();");
    }

    public void DraugiemUserCallback(string jsonString)
    {
        Debug.Log("DraugiemUserCallback");

        try
        {
            Hashtable hashtable = (Hashtable) JSON.JsonDecode(jsonString);

            // The hex MD5 of the uid joined with the salt must equal the sig value; otherwise the
            // data is ignored and no login starts.
            if(!WWWRequestEncoder.ByteArrayToHexString(Encryption.Md5(hashtable["uid"] + SignatureSalt)).Equals(hashtable["sig"]))
            {
                Debug.Log("Invalid signature");
                return;
            }
            
            uid = hashtable["uid"].ToString();
            // Add throws if 'auth' is already present, so a second callback ends in the catch
            // below without starting another login.
            userParams.Add("auth", hashtable["auth"].ToString());
            StartCoroutine(RequestAuthCoroutine(GetAuthRequest()));

            // myInfo is set after the coroutine starts. This works because the coroutine's first
            // step waits 0.1 seconds before any network call, well before OnAuthorized reads it.
            myInfo = hashtable;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public override void OnAuthorized()
    {
        base.OnAuthorized();

        SyncMyInfo(myInfo);

        // Friend data arrives later through DraugiemFriendsCallback.
        Application.ExternalEval("fetchFriends();");
    }

    public void DraugiemFriendsCallback(string jsonString)
    {
        Debug.Log("DraugiemFriendsCallback(" + jsonString + ")");
        try {
            Hashtable hashtable = (Hashtable)JSON.JsonDecode(jsonString);
            Debug.Log("Type: " + hashtable["friends"].GetType());
            ArrayList friends = (ArrayList)hashtable["friends"];
            Debug.Log("friends got");
            int counter = 0;

            foreach(object friend in friends)
            {
                // The signature covers the sum of all friend uids, and an unparsable uid adds 0.
                // Example: uids 12 and 30 give 42, whose salted hash must match sig.
                Int32.TryParse(((Hashtable)friend)["uid"].ToString(), out var result);
                counter += result;
            }

            if(!WWWRequestEncoder.ByteArrayToHexString(Encryption.Md5(counter + SignatureSalt)).Equals(hashtable["sig"].ToString()))
            {
                Debug.Log("Invalid signature");
                return;
            }

            List<SyncFriend> syncFriends = new List<SyncFriend>();

            // Each entry needs uid, first_name, pic and last_name; a missing one throws, and the
            // catch drops the whole list.
            foreach(object friend in friends)
            {
                Hashtable friendHastable = (Hashtable)friend;
                syncFriends.Add(new SyncFriend(friendHastable["uid"].ToString(), friendHastable["first_name"].ToString(), friendHastable["pic"].ToString(), friendHastable["last_name"].ToString()));
            }

            // The server's reply, not the page data, becomes the friend list; a failure is only
            // logged.
            StartCoroutine(Session.IntegrationService.SendPostRequestArray(Session.IntegrationService.SyncFriendsRequest(syncFriends), syncFriends, (request) =>
            {
                GetFriendsResponse response = WWWRequestEncoder.DecodeResponse<GetFriendsResponse>(request);
                Session.IntegrationService.UpdateFriends(response.friends);
            }, (request) =>
            {
                Debug.Log("Failed to get friends " + request.www.text);
            }));
        } catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public override AuthRequest GetAuthRequest()
    {
        // Carries the uid, a method code, and userParams serialized as JSON.
        return new AuthRequestWithData(uid, "dra", JsonWriter.Serialize(userParams));
    }

    void SyncMyInfo(Hashtable hashtable)
    {
        try
        {
            string firstName = hashtable["first_name"].ToString();
            string picture = hashtable["pic"].ToString();

            // A missing picture comes through as a false value, which becomes null here.
            if(picture.Equals("false") || picture.Equals("False"))
                picture = null;

            string sex = hashtable["sex"].ToString();
            // M and F map to MALE and FEMALE; any other value is sent unchanged.
            if(sex.Equals("M"))
                sex = "MALE";
            else if(sex.Equals("F"))
                sex = "FEMALE";

            // Age stays -1 when the page reports false; a non-numeric value becomes 0 because
            // TryParse sets its output on failure.
            int age = -1;
            
            if(!hashtable["age"].ToString().Equals("false") && !hashtable["age"].ToString().Equals("False"))
                Int32.TryParse(hashtable["age"].ToString(), out age);

            // After the profile post completes, whatever its outcome, the stored myInfo is rebuilt
            // from the server's player info with the local uid.
            StartCoroutine(SendPostRequest(Session.IntegrationService.SyncMyInfoRequest(firstName, picture, sex, age, Session.CurrentLanguage.ToString()), www =>
            {
                Session.IntegrationService.RequestPlayerInfo(response =>
                {
                    Session.IntegrationService.myInfo = new FriendInfo();
                    Session.IntegrationService.myInfo.uid = uid;
                    Session.IntegrationService.myInfo.photo = response.photo;
                    Session.IntegrationService.myInfo.name = response.nick;
                });
            }));
        }
        catch(Exception e)
        {
            Debug.LogException(e);
        }
    }

    public InitPayment InitPaymentRequest()
    {
        // Without a current login no payment can start, and Purchase stops on the null result.
        if(Session.IntegrationService.currentAuth == null)
        {
            return null;
        }

        InitPayment request = new InitPayment("DRAUGIEM");

        try
        {
            // Adds the login header; if this throws, the error is logged and null is returned.
            Session.IntegrationService.WrapRequest(request);
            return request;
        }
        catch(Exception e)
        {
            Debug.LogError("Error:" + e);
        }

        return null;
    }

    public override void Purchase(ItemType type)
    {
        InitPayment initRequest = InitPaymentRequest();
        if(initRequest == null)
            return;

        initRequest.type = type.ToString();

        // A null link ends the purchase silently; otherwise the page opens the payment and
        // fullscreen is turned off.
        ProcessPayment(initRequest, link =>
        {
            if(link != null)
            {
                Application.ExternalEval("openPayment('" + link + "')");
                Utils.SetFullscreen(false);
            }
        });
    }

    /// <summary>
    /// Friends arrive through DraugiemFriendsCallback, so this string form is not used.
    /// </summary>
    public override void SyncFriends(string data)
    {
        
    }

    public override void ShareCollectArtifact(Artifact artifact)
    {
        // Each share method follows this pattern: localized names and levels go into a parameter
        // map, and the server builds share text from an action, a kind and the current campaign.
        // The post's response is ignored.
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("artifactName", Localization.Localize(artifact.ArtifactKind.ToString()));
        parameters.Add("artifactDescr", Localization.Localize(artifact.ArtifactKind + "Descr"));
        parameters.Add("artifactLevel", artifact.Level.ToString());

        StartCoroutine(SendPostRequest(Session.IntegrationService.ShareUnlockRequest(GetPartnerName(), 
            Session.IntegrationService.GetShareText("collect", KindKind.Artifact, Session.sessionPlayer.CurrentCampaign, parameters)), www =>
            {

            }));
    }

    public override void ShareWin(int starsCount, DifficultyLevel difficultyLevel)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        // The share names the next unlocked level, or the endless one, through its localization
        // keys.
        LevelConfig nextLevel = Session.DetectNextUnlockedOrEndlessLevel();
        string nextLevelName = nextLevel.Name;

        parameters.Add("nextLevelName", Localization.Localize(nextLevelName + "Name"));
        parameters.Add("nextLevelDescr", Localization.Localize(nextLevelName + "Descr"));
        parameters.Add("levelNumber", Session.CurrentLevel.Index.ToString());
        parameters.Add("difficultyLevel", Localization.Localize(difficultyLevel.ToString()));
        parameters.Add("starCount", Utils.Multiply("*", starsCount));

        StartCoroutine(SendPostRequest(Session.IntegrationService.ShareUnlockRequest(GetPartnerName(), 
            Session.IntegrationService.GetShareText("win", KindKind.None, Session.sessionPlayer.CurrentCampaign, parameters)), www =>
            {

            }));
    }

    public override void ShareUpgrade(BuildingKind kind, int level)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("buildingName", Localization.Localize(kind.ToString()));
        parameters.Add("buildingDescr", Localization.Localize(kind + "DescriptionSmall"));
        parameters.Add("buildingLevel", level.ToString());

        StartCoroutine(SendPostRequest(Session.IntegrationService.ShareUnlockRequest(GetPartnerName(), 
            Session.IntegrationService.GetShareText("upgrade", KindKind.Building, Session.sessionPlayer.CurrentCampaign, parameters)), www =>
            {

            }));
    }

    public override void ShareUnlock(BuildingKind kind)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("buildingName", Localization.Localize(kind.ToString()));
        parameters.Add("buildingDescr", Localization.Localize(kind + "DescriptionSmall"));

        StartCoroutine(SendPostRequest(Session.IntegrationService.ShareUnlockRequest(GetPartnerName(), 
            Session.IntegrationService.GetShareText("unlock", KindKind.Building, Session.sessionPlayer.CurrentCampaign, parameters)), www =>
            {

            }));
    }

    public override void ShareUpgrade(MonsterKind kind, int level)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("unitName", Localization.Localize(kind.ToString()));
        parameters.Add("unitDescr", Localization.Localize(kind + "Descr"));
        parameters.Add("unitLevel", level.ToString());

        StartCoroutine(SendPostRequest(Session.IntegrationService.ShareUnlockRequest(GetPartnerName(), 
            Session.IntegrationService.GetShareText("upgrade", KindKind.Monster, Session.sessionPlayer.CurrentCampaign, parameters)), www =>
            {

            }));
    }

    public override void ShareUnlock(MonsterKind kind)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("unitName", Localization.Localize(kind.ToString()));
        parameters.Add("unitDescr", Localization.Localize(kind + "Descr"));

        StartCoroutine(SendPostRequest(Session.IntegrationService.ShareUnlockRequest(GetPartnerName(), 
            Session.IntegrationService.GetShareText("unlock", KindKind.Monster, Session.sessionPlayer.CurrentCampaign, parameters)), www =>
            {

            }));
    }

    public override void ShareUpgrade(SpellKind kind, int level)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("spellName", Localization.Localize(kind.ToString()));
        // Spell descriptions use the _Desc key suffix, unlike the Descr and DescriptionSmall
        // suffixes used for other kinds.
        parameters.Add("spellDescr", Localization.Localize(kind + "_Desc"));
        parameters.Add("spellLevel", level.ToString());

        StartCoroutine(SendPostRequest(Session.IntegrationService.ShareUnlockRequest(GetPartnerName(), 
            Session.IntegrationService.GetShareText("upgrade", KindKind.Spell, Session.sessionPlayer.CurrentCampaign, parameters)), www =>
            {

            }));
    }

    public override void ShareUnlock(SpellKind kind)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("spellName", Localization.Localize(kind.ToString()));
        parameters.Add("spellDescr", Localization.Localize(kind + "_Desc"));

        StartCoroutine(SendPostRequest(Session.IntegrationService.ShareUnlockRequest(GetPartnerName(), 
            Session.IntegrationService.GetShareText("unlock", KindKind.Spell, Session.sessionPlayer.CurrentCampaign, parameters)), www =>
            {

            }));
    }

    /// <summary>
    /// Level-ups are not shared on this platform.
    /// </summary>
    public override void ShareLevelUp(int level)
    {
        
    }

    public override string GetPartnerShareIcon()
    {
        return "DRAUGIEM";
    }

    public override bool CanShare()
    {
        return true;
    }

    public override string GetPartnerName()
    {
        return "DRAUGIEM";
    }

    public override void InviteFriends()
    {
        // The invitation text is fixed here, not localized.
        Application.ExternalEval("inviteFriends('Sveiks, lūdzu pievienojies šai spēlei! :)')");
    }

    public override string GetPartnerCurrencyIcon()
    {
        // Uses the same icon name as sharing.
        return GetPartnerShareIcon();
    }

    public override bool IsFriendsSupported()
    { 
        return true;          
    }

}
