/*
 * Runs the game without a partner: auth is simulated after a short delay, purchases are paid in
 * in-game gold, and new players get starting lives and rubies. Init stores the purchase callback
 * and calls Auth right away. The Auth coroutine reports the save as ready, runs OnAuthorized to
 * grant the premium enchant, and marks the integration service ready, in that order. SyncFriends
 * accepts a JSON array of friends, or throws when it receives an object tagged as an error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class NopayPaymentService : StandalonePaymentService
{
    /// <summary>
    /// Set in Init and called by Purchase, so Purchase relies on Init having run.
    /// </summary>
    private PurchaseCallback callback;

    public NopayPaymentService()
        : base()
    {
    }

    void OnApplicationQuit()
    {
    }

    public override AuthRequest GetAuthRequest()
    {
        return null;
    }

    public override void Auth(string userID)
    {
        base.StartCoroutine(FakeAuth());
    }

    /// <summary>
    /// Waits 0.1 seconds, then signals in a fixed order, with Ready set last, after OnAuthorized
    /// has granted the premium enchant.
    /// </summary>
    IEnumerator FakeAuth()
    {
        yield return new WaitForSeconds(0.1f);
        integrationCallback.OnAuthorizationSuccessSaveReady();
        OnAuthorized();
        Session.IntegrationService.Ready = true;
    }

    public override void InviteFriends()
    {
        Debug.Log("Inviting friends:" + GetPartnerName());
    }

    public override bool IsFriendsSupported()
    {
        return false;
    }

    public override void ParseParams(string userid = "")
    {

    }

    public override string GetPartnerShareIcon()
    {
        return string.Empty;
    }

    public override string GetPartnerCurrencyIcon()
    {
        return string.Empty;
    }

    public override bool CanShare()
    {
        return false;
    }

    public override string GetPartnerName()
    {
        return "NOPAY";
    }

    public override void OverwriteUserId(string userid)
    {
        // Do nothing
    }

    public override void Init(PurchaseCallback anPurchaseCallback, IntegrationCallback aCallback, string userid)
    {
        base.Init(anPurchaseCallback, aCallback, userid);
        callback = anPurchaseCallback;
        Auth(userid);
    }

    public override void Purchase(ItemType type)
    {
        // The price comes from the current partner config, truncated to int, and is charged in
        // gold. If ConsumeGold returns false, nothing is granted and the not-enough-gold popup is
        // shown.
        if (Session.sessionPlayer.ConsumeGold((int)PartnerSetup.CurrentPartnerConfig.Prices[type].price))
        {
            if(type == ItemType.premium_account)
            {
                callback(type, 1, 1);
            }
            else
            {
                // Reports the new ruby total and the amount added. For example, holding 20 rubies
                // and buying an item worth 50 passes 70 and 50 to the callback.
                callback(type,
                    Session.IntegrationService.Get(WealthType.RUBIES) + IntegrationService.GetItemValue(type),
                    IntegrationService.GetItemValue(type));
                GuiBase.ShowSmallItemPopup("ruby-icon",
                    string.Format(Localization.Localize("GotRubies"), IntegrationService.GetItemValue(type)));
            }
        }
        else
        {
            GuiBase.ShowDefaultIngamePopup(null, typeof(NotEnoughGoldPopup));
        }
    }

    public override void OnFirstRun()
    {
        Session.IntegrationService.Set(WealthType.LIVES, 5);
        Session.IntegrationService.Set(WealthType.RUBIES, 20);
    }

    public override void SyncFriends(string data)
    {
        // Unquoted object keys are allowed, and every reader below uses these same settings.
        JsonFx.Json.JsonReaderSettings settings = new JsonFx.Json.JsonReaderSettings();
        settings.AllowUnquotedObjectKeys = true;
        JsonFx.Json.JsonReader reader = new JsonFx.Json.JsonReader(data, settings);
        object obj = reader.Deserialize();
        Dictionary<string, object> dict = obj as Dictionary<string, object>;
        if (dict != null)
        {
            object hint;
            // An object whose _t field is a string resolving to the Error type is read again as
            // Error and thrown.
            if (dict.TryGetValue("_t", out hint) && hint is string
                && Type.GetType((string)hint, false) == typeof(Error))
            {
                throw new JsonFx.Json.JsonReader(data, settings).Deserialize<Error>();
            }
        }
        // Arrays are parsed a second time as SyncFriend[]. An empty array, or a value that is
        // neither an array nor an error, leaves friends untouched and skips OnFriendsReceived.
        if (obj != null && obj.GetType().IsArray)
        {
            SyncFriend[] objects = new JsonFx.Json.JsonReader(data, settings).Deserialize<SyncFriend[]>();
            if (objects != null && objects.Length > 0)
            {
                List<SyncFriend> syncFriendsList = new List<SyncFriend>(objects);
                Session.IntegrationService.UpdateFriends(syncFriendsList);
                Session.IntegrationService.OnFriendsReceived();
            }
        }
    }

    public override string GetClientId()
    {
        return GlobalSetup.DeviceID;
    }

    public override void OnAuthorized()
    {
        Session.IntegrationService.GiveEnchant(WealthType.PREMIUM_ACCOUNT);
    }

    public override string GetItemPrice(ItemType type)
    {
        return String.Format(Localization.Localize("no_item_name_template"), Session.IntegrationService.GetItemPriceFloat(type));
    }
}
