/*
 * Base for payment services that run inside a web page. ParseParams reads uid and data from the
 * page address, and Init calls Auth, which starts the auth coroutine on the request a subclass
 * builds in GetAuthRequest. Once OnAuthorized runs, a loop keeps pulling wealth from the server
 * into Session.IntegrationService. ProcessPayment posts a payment and passes the returned link to
 * a callback. InitJsLocationCheck injects page script that calls GameStolen back by name when the
 * page domain differs, and GameStolen then switches the session to the Unknown partner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

abstract internal class AbstractWebPlatform : AbstractPaymentService
{
    /// <summary>
    /// Starts as the ParseParams or OverwriteUserId argument and is replaced by a uid= value from
    /// the page address; GetClientId returns it.
    /// </summary>
    protected string uid;
    protected string data;
    /// <summary>
    /// Keeps the location script from being injected more than once per instance.
    /// </summary>
    private bool jsChecked;

    public override void OnWealthChanged(WealthType type, int newValue, int delta, TransactionType txType)
    {
    }

    public override void ParseParams(string userid = "")
    {
        uid = userid;
        // Splitting on both '?' and '&' turns "host/game?uid=42&data=ab" into "host/game",
        // "uid=42" and "data=ab", giving uid "42" and data "ab". With no '?' or '&' there is one
        // token, and uid keeps the argument.
        var rawParams = Application.srcValue.Split(new[] { '?', '&' });
        if (rawParams.Length > 1)
        {
            foreach (var rawParam in rawParams)
            {
                // The match is a substring test anywhere in the token, and a later matching token
                // overwrites an earlier one.
                if (rawParam.Contains("uid="))
                {
                    // A limit of two keeps any further '=' in the value, so "data=a=b" gives
                    // "a=b".
                    var tokens = rawParam.Split(new[] { '=' }, 2);
                    uid = tokens[1].Trim();
                }
                else if (rawParam.Contains("data="))
                {
                    var tokens = rawParam.Split(new[] { '=' }, 2);
                    data = tokens[1].Trim();
                }
            }
        }
    }

    public override void OverwriteUserId(string userid)
    {
        uid = userid;
    }

    public override void Auth(string userID)
    {
        AuthRequest request = GetAuthRequest();
        StartCoroutine(RequestAuthCoroutine(request));
    }

    public override void OnAuthorized()
    {
        Debug.Log("Authorized!");
        // Every call starts another independent loop.
        StartCoroutine(SyncWealthCoroutine());
    }

    private IEnumerator SyncWealthCoroutine()
    {
        while (true)
        {
            // The first sync comes one second after authorization, then one every 21 seconds (20
            // plus 1).
            yield return new WaitForSeconds(1f);
            SyncWealth();
            yield return new WaitForSeconds(20f);
        }
    }

    protected void ProcessPayment(InitPayment payment, Action<String> onSuccess)
    {
        StartCoroutine(
            SendPostRequest(
                payment,
                request =>
                {
                    try
                    {
                        // DecodeResponse throws Error on a bad signature or a server error object,
                        // and returns null on an empty reply or a reply of another type; other
                        // exception types are not caught here.
                        var response = WWWRequestEncoder.DecodeResponse<Payment>(request);
                        if (response != null)
                        {
                            // externalLink may itself be null; InboxLvPaymentService checks for
                            // that.
                            onSuccess(response.externalLink);
                        }
                        else
                        {
                            Debug.Log("Failed to process a payment");
                        }
                    }
                    catch (Error e)
                    {
                        Debug.Log("Error when processing payments:" + e);
                    }
                    ;
                }
            )
        );
    }

    protected void SyncWealth()
    {
        var request = Session.IntegrationService.GetWealthRequest();

        StartCoroutine(
            SendPostRequest(
                request,
                r =>
                {
                        // Server balances are applied only when no transactions are waiting to be
                        // reported; otherwise this reply is dropped and the next cycle tries
                        // again.
                        if (Session.IntegrationService.GetUnreportedTransactionsCount() == 0)
                        {
                            try
                            {
                                List<W> wealths = WWWRequestEncoder.DecodeResponseArray<W>(r);
                                foreach (var wealth in wealths)
                                {
                                    // Enum.Parse throws on a type name not in WealthType; the
                                    // catch logs it, and the remaining entries of this reply are
                                    // skipped.
                                    var type = (WealthType)Enum.Parse(typeof(WealthType), wealth.type);
                                    Session.IntegrationService.Set(type, wealth.balance);
                                    Session.IntegrationService.SetSecondsTilNextIncome(
                                        type,
                                        wealth.secondsTillNext
                                    );
                                }
                            }
                            catch (Exception e)
                            {
                                Debug.LogError("Error while sync wealth: " + e);
                            }
                        }
                    ;
                }
            )
        );
    }

    public override void Init(PurchaseCallback anPurchaseCallback, IntegrationCallback aCallback, string userid)
    {
        base.Init(anPurchaseCallback, aCallback, userid);
        // Authentication starts right after base initialization.
        Auth(userid);
    }

    public override void OnFirstRun()
    {
    }

    public override string GetClientId()
    {
        return uid;
    }

    protected void InitJsLocationCheck(string domain)
    {
        // Injection runs once, and later calls do nothing even with another domain.
        if (!jsChecked)
        {
            // The script keeps the last two labels of document.domain, so "a.b.example.com"
            // becomes "example.com", and compares that with domain exactly. On a mismatch it calls
            // GameStolen on the IntegrationService object of every embed or object element that
            // exposes SendMessage.
            Application.ExternalEval(@"function sendMsgToAllUnityObjects(method, message) {
    if (window.console && window.console.log) {
		console.log('sendMsgToAllUnityObjects() method: ' + method + ', message: ' + message);
	}
	var allEmbed = document.getElementsByTagName('embed');
	var allObjects = document.getElementsByTagName('object');
	for (var i = 0; i < allEmbed.length; i++) {
		if (typeof(allEmbed[i].SendMessage) == 'function') {
			allEmbed[i].SendMessage('IntegrationService', method, message);
		}
	}
	for (var i2 = 0; i2 < allObjects.length; i2++) {
		if (typeof(allObjects[i2].SendMessage) == 'function') {
			allObjects[i2].SendMessage('IntegrationService', method, message);
		}
	}
}
function isDomainValid(domainToCheck, domain) {
	var split = domainToCheck.split('.');
	if (split.length > 2) {
		domainToCheck = split[split.length - 2] + '.' + split[split.length - 1];
	}
	return domainToCheck == domain;
}
if(!isDomainValid(document.domain,'" + domain + @"')){
	sendMsgToAllUnityObjects('GameStolen', document.domain);
}");

            jsChecked = true;
        }
    }

    /// <summary>
    /// The injected script calls this method by name, so renaming it breaks the check.
    /// </summary>
    public void GameStolen(String data)
    {
        // An instance that is exactly UnknownPaymentService ignores the call.
        if (GetType() == typeof (UnknownPaymentService))
        {
            return;
        }
        Debug.Log("##########################################################################################");
        Debug.Log("##########################################################################################");
        Debug.Log("##########################################################################################");
        Debug.Log("#####################GAME IS STOLEN:CURRENT LOCATION:" + data + "#########################");
        Debug.Log("##########################################################################################");
        Debug.Log("##########################################################################################");
        Debug.Log("##########################################################################################");
        // Reports the foreign location, then switches the session to the Unknown partner.
        StatisticCollector.GameStolen(data);
        Session.IntegrationService.SwitchPaymentSystem(PartnerKind.Unknown);
    }

}
