/*
 * Device-based platform that authenticates as soon as Init finishes. Purchases arrive through a
 * callback that carries the item type as a string, which is parsed into ItemType. The purchase
 * callback then receives a new balance, computed as the current rubies plus the pack size,
 * together with the amount added. Sharing is reported as unavailable, and friends, purchases and
 * first run do nothing.
 */
using System;
using UnityEngine;

using JsonFx.Json;

internal class WildTangentPaymentService : StandalonePaymentService
{
    /// <summary>
    /// Reset from the device id on every Auth call, before the auth request is built.
    /// </summary>
    private string uid;
    private const int TEST_ALWAYS_OK = 1;
    private const int TEST_ALWAYS_FAIL = -1;
    private const int PRODUCTION = 0;


    public override AuthRequest GetAuthRequest()
    {
        return new DeviceAuthRequest(uid, "WILDTANGENT");
    }

    public override void Auth(string userID)
    {
        // The userID argument is ignored; the device id is used instead.
        uid = GlobalSetup.DeviceID;
        StartCoroutine(RequestAuthCoroutine(GetAuthRequest()));
    }

    public override void OnFirstRun()
    {
    }

    public override void SyncFriends(string data)
    {
    }

    public override string GetClientId()
    {
        return GlobalSetup.DeviceID;
    }

    public override void ParseParams(string userid = "")
    {
    }

    public override void OnAuthorized()
    {
    }

    public override string GetPartnerShareIcon()
    {
        return "WIT";
    }

    public override bool CanShare()
    {
        return false;
    }

    public override string GetPartnerName()
    {
        return "WIT";
    }

    public override void OverwriteUserId(string userid)
    {
        Debug.Log("Overwrite uid: " + userid);
    }

    public override void InviteFriends()
    {
        Debug.Log("Invite friends");
    }

    public override string GetPartnerCurrencyIcon()
    {
        return "WIT";
    }

	public override void Init(PurchaseCallback anPurchaseCallback, IntegrationCallback aCallback, string userid)
	{
		base.Init(anPurchaseCallback, aCallback, userid);

		// Auth runs only after base.Init returns, so the base setup is complete before the auth
		// coroutine starts.
		Auth(userid);
    }

	public override void Purchase(ItemType type)
	{
    }

    public void WildTangetUnityHelperPurchaseCallback(string paymentType)
    {
		Debug.Log("PaymentType: " + paymentType);
		ItemType type;
		// Enum.Parse throws on a null, empty or unknown name, and it is case-sensitive, so the
		// string must match an ItemType member exactly. A failure is logged and the purchase is
		// dropped without calling the callback.
		try
		{
			type = (ItemType) Enum.Parse(typeof (ItemType), paymentType);
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			return;
		}

		// Each ruby pack reports its balance as the current rubies plus the pack size. For
		// example, with 40 rubies, purchase_250_rubies reports balance 290 and amount 250. Get
		// reads the rubies before the callback credits them.
		switch (type)
		{
			case ItemType.premium_account:
				// The premium account has no ruby amount, so it reports balance 1 and amount 1.
				purchaseCallback(type, 1, 1);
				break;
			case ItemType.purchase_100_rubies:
                purchaseCallback(type, Session.IntegrationService.Get(WealthType.RUBIES) + 100, 100);
				break;
			case ItemType.purchase_250_rubies:
				purchaseCallback(type, Session.IntegrationService.Get(WealthType.RUBIES) + 250, 250);
				break;
			case ItemType.purchase_750_rubies:
				purchaseCallback(type, Session.IntegrationService.Get(WealthType.RUBIES) + 750, 750);
				break;
			case ItemType.purchase_2000_rubies:
				purchaseCallback(type, Session.IntegrationService.Get(WealthType.RUBIES) + 2000, 2000);
				break;
			case ItemType.purchase_30_rubies:
				purchaseCallback(type, Session.IntegrationService.Get(WealthType.RUBIES) + 30, 30);
				break;
			case ItemType.purchase_55_rubies:
				purchaseCallback(type, Session.IntegrationService.Get(WealthType.RUBIES) + 55, 55);
				break;
			case ItemType.purchase_120_rubies:
				purchaseCallback(type, Session.IntegrationService.Get(WealthType.RUBIES) + 120, 120);
				break;
			case ItemType.purchase_260_rubies:
				purchaseCallback(type, Session.IntegrationService.Get(WealthType.RUBIES) + 260, 260);
				break;
			case ItemType.purchase_700_rubies:
				purchaseCallback(type, Session.IntegrationService.Get(WealthType.RUBIES) + 700, 700);
				break;
			case ItemType.purchase_1500_rubies:
				purchaseCallback(type, Session.IntegrationService.Get(WealthType.RUBIES) + 1500, 1500);
				break;
			default:
				// A value that parses but is not listed above throws. A parse failure, by
				// contrast, is only logged.
				throw new ArgumentOutOfRangeException("type:" + type);
		}
    }
}
