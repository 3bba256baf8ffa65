/*
 * Shared base for partner login and payment services. It keeps the callbacks given to Init, builds
 * the purchasable pack list from the partner price table, and runs the login flow.
 * RequestAuthCoroutine posts the subclass's AuthRequest, turns a returned token into CurrentAuth
 * and LoginData, then calls OnAuthorized. On failure it reports through the integration callback
 * and may retry every minute. Init must run before ListAvailableRubiesPacks or any callback use,
 * since both read fields it sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public abstract class AbstractPaymentService : SingletonScript, IPaymentService
{
    protected IntegrationCallback integrationCallback;
    protected PurchaseCallback purchaseCallback;
    internal string playerName = string.Empty;
    /// <summary>
    /// Purchasable items from the partner price table with premium_account removed; null until Init
    /// runs.
    /// </summary>
    private ItemType[] rubiesForSell;

    protected AbstractPaymentService()
    {
    }

    public virtual void Init(PurchaseCallback anPurchaseCallback, IntegrationCallback aCallback, string userid)
    {
        integrationCallback = aCallback;
        purchaseCallback = anPurchaseCallback;
        // Example: if the price table holds premium_account and two other items, the array keeps
        // just those two, in the order the keys enumerate.
        var forSell = new List<ItemType>(PartnerSetup.CurrentPartnerConfig.Prices.Keys);
        forSell.Remove(ItemType.premium_account);
        rubiesForSell = forSell.ToArray();
    }

    public abstract AuthRequest GetAuthRequest();

    /// <summary>
    /// Returns the base site address, adding the current language as a lang query value for any
    /// language other than English.
    /// </summary>
    public virtual string GetPartnerUrl()
    {
        if(Localization.instance.currentLanguage != "English")
        {
            return "http://steamdefense.com?lang=" + Localization.instance.currentLanguage;
        }
        else
        {
            return "http://steamdefense.com";
        }
    }

    public System.Collections.IEnumerator RequestAuthCoroutine(AuthRequest request)
    {
        Debug.Log("RequestAuthCoroutine");
        // The short wait comes before any network call, so code that starts this coroutine keeps
        // running until this point and can finish its own setup first.
        yield return new WaitForSeconds(0.1f);

        WWWRequest wwwRequest = WWWRequestEncoder.EncodeRequestWWWPost(request);

        float startTime = Time.time;
        yield return StartCoroutine(wwwRequest.www.WaitForResponse());
        float finishTime = Time.time - startTime;

        LoginToken loginToken = null;
        try
        {
            // A transport failure becomes a plain Exception, so it skips the Error handler below
            // and lands in the general catch.
            if (wwwRequest.www.exception != null)
                throw new Exception("Connection problems: " + wwwRequest.www.exception);
            loginToken = WWWRequestEncoder.DecodeResponse<LoginToken>(wwwRequest);
            Debug.LogWarning(Time.time + ": (" + finishTime + ") loginToken" + loginToken);
        }
        catch(Error ex)
        {
            Debug.LogWarning(Time.time + ": Error" + ex);
            StatisticCollector.Error(LogType.Error, ex.error, "RequestAuthCoroutine");

            // Server error codes choose the outcome: most cases report, mark the service Ready and
            // stop; a signature error instead goes on to the retry loop.
            switch(ex.error)
            {
                case "TooManyDevices":
                case "AuthenticationException":
                    integrationCallback.OnConnectionFailed(ex.error);
                    Session.IntegrationService.Ready = true;
                    yield break;

                case "InvalidArguments":
                case "LoginCredentialsWrong":
                    // Wrong credentials clear the saved login and password from PlayerPrefs and
                    // from the request, so later retries do not resend them.
                    PlayerPrefs.DeleteKey("login");
                    PlayerPrefs.DeleteKey("password");
                    request.email = string.Empty;
                    request.password = string.Empty;
                    integrationCallback.OnLoginFailed(ex.error);
                    Session.IntegrationService.Ready = true;
                    yield break;

                // Turns off the global fallback flag, reports the failure, then leaves the switch
                // so the coroutine continues to the retry loop.
                case "Signature is wrong":
                    HTTP.Request.wwwGlobalFallback = false;
                    integrationCallback.OnConnectionFailed(ex.error);
                    break;

                default:
                    integrationCallback.OnConnectionFailed(ex.error);
                    Session.IntegrationService.Ready = true;
                    yield break;
            }

            Session.IntegrationService.Ready = true;
        }
        catch(Exception e)
        {
            // Any other failure, including the transport one thrown above, is logged, the fallback
            // flag is turned off, and control reaches the retry loop with no callback.
            Debug.LogError("Error while connecting:" + e);
            HTTP.Request.wwwGlobalFallback = false;
        }

        Debug.LogWarning(Time.time + ": loginToken? " + loginToken);
        // Success on the first attempt stores the auth header source and the gift and bonus data,
        // tells the callback that saving can proceed, then hands off to the subclass.
        if(loginToken != null)
        {
            Session.IntegrationService.CurrentAuth = new AuthData(loginToken.loginToken);
            Session.IntegrationService.LoginData = new LoginData(loginToken);
            integrationCallback.OnAuthorizationSuccessSaveReady();
            OnAuthorized();
            yield break;
        }

        // With no network at all, Ready is set now rather than after the first retry.
        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            Session.IntegrationService.Ready = true;
        }

        yield return new WaitForSeconds(1f);

        // Retries the same request every 60 seconds until a token decodes, and each failed round
        // marks Ready again. A success here sets only CurrentAuth before OnAuthorized, without
        // LoginData or the save-ready callback.
        while(true)
        {
            Debug.Log(Time.time + ": while (true)");
            wwwRequest = WWWRequestEncoder.EncodeRequestWWWPost(request);
            yield return StartCoroutine(wwwRequest.www.WaitForResponse());
            if(wwwRequest.www.exception != null)
            {
                Debug.Log(Time.time + ": onFail(auth.error)" + wwwRequest.www.exception);
            }
            else
            {
                try
                {
                    loginToken = WWWRequestEncoder.DecodeResponse<LoginToken>(wwwRequest);
                }
                catch(Exception e)
                {
                    Debug.Log(Time.time + ": onFail(decode)" + e);
                    loginToken = null;
                }
                if(loginToken != null)
                {
                    Session.IntegrationService.CurrentAuth = new AuthData(loginToken.loginToken);
                    OnAuthorized();
                    yield break;
                }
            }

            Session.IntegrationService.Ready = true;
            yield return new WaitForSeconds(60f);
        }
    }

    /// <summary>
    /// Starts the send and returns at once, so the coroutine ends before any response. The callback
    /// later gets the wrapper on success and on failure alike, so it must check the exception
    /// itself.
    /// </summary>
    protected System.Collections.IEnumerator SendPostRequest(Request request, Action<WWWRequest> callback)
    {
        WWWRequest www = WWWRequestEncoder.EncodeRequestWWWPost(request);

        www.www.Send(request1 =>
        {
            if(request1.exception != null)
            {
                Debug.Log("Exception while processing request " + www.www.exception);
                callback.Invoke(www);
            }
            else
            {
                callback.Invoke(www);
            }

        });

        yield break;
    }

    protected System.Collections.IEnumerator SendSimpleRequestToUrl(string url, Action<string> callback)
    {
        WWW www = new WWW(url);
        yield return www;

        if(!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Error while sending request to " + url + " error: " + www.error);
        }

        callback.Invoke(www.text);
    }


    public void SetCallback(IntegrationCallback aCallback)
    {
        integrationCallback = aCallback;
    }

    public virtual void NotifyWhenLivesFull(bool onlyWhenEmpty){}

    public string GetClientName()
    {
        return playerName;
    }

    /// <summary>
    /// Inserts the numeric price into the localized item-name template, which decides the final
    /// display format.
    /// </summary>
    public virtual string GetItemPrice(ItemType type)
    {
        string res = Localization.Localize("msa_item_name_template");
        return string.Format(res, Session.IntegrationService.GetItemPriceFloat(type));
    }

    public virtual bool IsFriendsSupported()
    {
        return false;
    }

    public virtual void ReportHeroLevelUp(MonsterKind hero, int level)
    {
    }

    public virtual void ReportCampaignCompleted(Campaign campaign)
    {
    }

    public abstract string GetPartnerShareIcon();

    public abstract string GetPartnerCurrencyIcon();

    public abstract bool CanShare();

    public abstract void InviteFriends();

    public abstract string GetPartnerName();

    public abstract void OverwriteUserId(string userid);

    public abstract void Purchase(ItemType type);

    public abstract void OnFirstRun();

    public abstract void SyncFriends(string data);

    public abstract void OnAuthorized();

    public abstract void Auth(string userID);

    public abstract string GetClientId();

    public abstract void OnWealthChanged(WealthType type, int newValue, int delta, TransactionType txType);

    public abstract void ParseParams(string userid = "");

    public abstract void ShareCollectArtifact(Artifact artifact);

    public abstract void ShareWin(int starsCount, DifficultyLevel difficultyLevel);

    public abstract void ShareUpgrade(BuildingKind kind, int level);

    public abstract void ShareUnlock(BuildingKind kind);

    public abstract void ShareUpgrade(MonsterKind kind, int level);

    public abstract void ShareUnlock(MonsterKind kind);

    public abstract void ShareUpgrade(SpellKind kind, int level);

    public abstract void ShareUnlock(SpellKind kind);

    public abstract void ShareLevelUp(int level);

    public virtual ItemType[] ListAvailableRubiesPacks()
    {
        return rubiesForSell;
    }

    /// <summary>
    /// Seconds allowed for authentication; subclasses may override the default of 8.
    /// </summary>
    public virtual float GetAuthTimeout()
    {
        return 8f;
    }
}
