/*
 * Connects the game to the Soomla store and keeps lives on a timer for standalone builds.
 * StandalonePaymentService handles lives: at Init it credits the lives earned while the game was
 * closed, and on each lives change it restarts or stops the income timer. It also schedules a
 * notification for when lives will be full. SoomlaPurchaseService builds on it: its Init
 * authorizes by device ID and starts the store with the assets from
 * SteamDefenseStoreAssetsImplementation. It forwards ruby and premium purchases to the purchase
 * callback and keeps the first-login marker in the auth_info preference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JsonFx.Json;

using UnityEngine;

#pragma warning disable 168

/// <summary>
/// One wealth change: the resource type, the change, the balance after it and the transaction type
/// as its enum name.
/// </summary>
public class Transaction
{
    public WealthType type;
    public int delta;
    public int balance;
    public string txType;

    public Transaction()
    {
    }

    public Transaction(WealthType type1, int value, int balance1, TransactionType txType)
    {
        type = type1;
        delta = value;
        balance = balance1;
        this.txType = txType.ToString();
    }
}

[Serializable]
public class SommlaConfigPair
{
    public string bundleId;
    public string androidPublicKey;
}

/// <summary>
/// RequireComponent makes Unity add the Soomla component to any object that gets this config.
/// </summary>
[RequireComponent(typeof (com.soomla.unity.Soomla))]
public class SoomlaConfig : MonoBehaviour
{
    public List<SommlaConfigPair> config;
}


public class SoomlaPurchaseService : StandalonePaymentService
{
    public override AuthRequest GetAuthRequest()
    {
        // Authorizes by device ID unless a subclass overrides this.
        return new DeviceAuthRequest(GlobalSetup.DeviceID, "APPLEIOS");
    }

    public override void Auth(string userID)
    {
        StartCoroutine(RequestAuthCoroutine(GetAuthRequest()));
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
        return "DUA";
    }

    public override void OverwriteUserId(string userid)
    {
    }

    public override void Init(PurchaseCallback anPurchaseCallback, IntegrationCallback aCallback, string userid)
    {
        // Order matters: the base Init credits offline lives first, then authorization starts,
        // then the store is initialized, both event handlers are subscribed and the store is
        // opened.
        base.Init(anPurchaseCallback, aCallback, userid);
        Auth(userid);
        com.soomla.unity.StoreController.Initialize(new SteamDefenseStoreAssetsImplementation());
        com.soomla.unity.Events.OnCurrencyBalanceChanged += this.OnCurrencyBalanceChanged;
        com.soomla.unity.Events.OnMarketPurchase += this.OnPurchased;
        com.soomla.unity.StoreController.StoreOpening();
    }

    public void OnCurrencyBalanceChanged(com.soomla.unity.VirtualCurrency virtualCurrency, int balance, int amountAdded)
    {
        Debug.Log("Currency balance changed, added " + amountAdded + " now is " + balance);
        // Only the rubies currency is forwarded, as purchase_rubies with the new balance and the
        // amount added, and the current state is then saved.
        if (virtualCurrency.ItemId == SteamDefenseStoreAssetsImplementation.RubiesCurrencyId)
        {
            purchaseCallback(ItemType.purchase_rubies, balance, amountAdded);
            Session.IntegrationService.SaveCurrentState();
        }
    }

    public void OnPurchased(com.soomla.unity.PurchasableVirtualItem item)
    {
        Debug.Log("Something were purchased: " + item.ItemId + " name: " + item.Name);
        // Only the premium account is handled. Its ItemId is the name of ItemType.premium_account,
        // so Enum.Parse yields that ItemType, reported with value 0 and delta 1.
        if (item.ItemId == SteamDefenseStoreAssetsImplementation.PremiumAccount.ItemId)
        {
            purchaseCallback((ItemType)Enum.Parse(typeof(ItemType),item.ItemId), 0, 1);
            Session.IntegrationService.SaveCurrentState();
        }
    }

    public override void Purchase(ItemType type)
    {
        // The ItemType name doubles as the store item id.
        com.soomla.unity.StoreInventory.BuyItem(type.ToString());
    }

    /// <summary>
    /// Closes the store when this component is disabled, pairing with StoreOpening in Init.
    /// </summary>
    private void OnDisable()
    {
        com.soomla.unity.StoreController.StoreClosing();
    }

    public override void OnFirstRun()
    {
        // Grants the premium enchant when the store already holds the premium non-consumable.
        if (com.soomla.unity.StoreInventory.NonConsumableItemExists(ItemType.premium_account.ToString()))
        {
            Session.IntegrationService.GiveEnchant(WealthType.PREMIUM_ACCOUNT);
        }
    }

    public override void SyncFriends(string data)
    {
    }

    public override string GetClientId()
    {
        return GlobalSetup.DeviceID;
    }

    public override void OnAuthorized()
    {
    }

    public override string GetItemPrice(ItemType type)
    {
        // Fills the localized template with the numeric price.
        return string.Format(Localization.Localize("msa_item_name_template"), Session.IntegrationService.GetItemPriceFloat(type));
    }

    protected void SetAuthorizationInfo(string data)
    {
        PlayerPrefs.SetString("auth_info", data);
    }

    protected string GetAuthorizationInfo()
    {
        return PlayerPrefs.GetString("auth_info");
    }

    /// <summary>
    /// PlayerPrefs.GetString returns an empty string for a missing key, so this stays false until
    /// SetAuthorizationInfo has stored something.
    /// </summary>
    protected bool HasBeenLoggedIn()
    {
        return !string.IsNullOrEmpty(GetAuthorizationInfo());
    }
}

public class SteamDefenseStoreAssetsImplementation : com.soomla.unity.IStoreAssets
{
    public const string RubiesCurrencyId = "currency_rubies";

    /// <summary>
    /// The market item reuses the premium_account name as its id and is non-consumable.
    /// </summary>
    public static com.soomla.unity.NonConsumableItem PremiumAccount = new com.soomla.unity.NonConsumableItem("Full Version", "Upgrade to full version of the game", ItemType.premium_account.ToString(),
                                                                                                              new com.soomla.unity.PurchaseWithMarket(new com.soomla.unity.MarketItem(ItemType.premium_account.ToString(), com.soomla.unity.MarketItem.Consumable.NONCONSUMABLE, 2.99f)));

    public static com.soomla.unity.VirtualCurrency Rubies = new com.soomla.unity.VirtualCurrency("Rubies", "Magic rubies of exceptional quality", "currency_rubies");

    public static com.soomla.unity.VirtualCurrency[] virtualCurrencies = new com.soomla.unity.VirtualCurrency[] {Rubies};

    private com.soomla.unity.VirtualCurrencyPack[] virtualCurrencyPacks;

    #region IStoreAssets implementation

    public int GetVersion()
    {
        return GlobalSetup.NetworkProtocolVersion;
    }

    public com.soomla.unity.VirtualCurrency[] GetCurrencies()
    {
        return virtualCurrencies;
    }

    public com.soomla.unity.VirtualGood[] GetGoods()
    {
        return new com.soomla.unity.VirtualGood[] {};
    }

    public com.soomla.unity.VirtualCurrencyPack[] GetCurrencyPacks()
    {
        // Built once from the current partner's prices and then cached, so later calls return the
        // same array. Each pack uses the price key as its id, grants GetItemValue rubies and is
        // bought at the configured market price.
        if (virtualCurrencyPacks == null)
        {
            var list = new List<com.soomla.unity.VirtualCurrencyPack>(10);

            foreach (var price in PartnerSetup.CurrentPartnerConfig.Prices)
            {
                list.Add(
                    new com.soomla.unity.VirtualCurrencyPack(IntegrationService.GetItemValue(price.Key) + " Rubies",
                                                             "Pack of " + IntegrationService.GetItemValue(price.Key) + " rubies",
                                                             price.Key.ToString(),
                                                             IntegrationService.GetItemValue(price.Key),
                                                             RubiesCurrencyId,
                                                             new com.soomla.unity.PurchaseWithMarket(price.Key.ToString(), price.Value.price)));
                Debug.Log("Added item:"+price.Key);
            }

            virtualCurrencyPacks = list.ToArray();
        }
        return virtualCurrencyPacks;
    }

    public com.soomla.unity.VirtualCategory[] GetCategories()
    {
        return new com.soomla.unity.VirtualCategory[] {};
    }

    public com.soomla.unity.NonConsumableItem[] GetNonConsumableItems()
    {
        return new com.soomla.unity.NonConsumableItem[] {PremiumAccount};
    }

    #endregion
}

public class AuthorizationInfo
{
    public string uid;
    public string source;

    public AuthorizationInfo()
    {
    }

    public AuthorizationInfo(string uid, string source)
    {
        this.uid = uid;
        this.source = source;
    }
}

public abstract class StandalonePaymentService : AbstractPaymentService
{
    public override void OnWealthChanged(WealthType type, int newValue, int delta, TransactionType txType)
    {
        // Only lives are handled. Full lives stop the timer, while income by timer or spending a
        // life while full restarts it at LifeIncomeDelay from now.
        if (type == WealthType.LIVES)
        {
            if (newValue == RubySetup.MaxLives)
            {
                Session.IntegrationService.SetSecondsTilNextIncome(WealthType.LIVES, 0L);
            }
            else if (txType == TransactionType.LifeIncomeByTimer || (txType == TransactionType.SpendLife && newValue - delta >= RubySetup.MaxLives))
            {
                // Taking delta as the signed change, newValue - delta is the count before it. With
                // a maximum of 5, spending one to reach 4 gives 5, so the timer starts fresh;
                // going from 4 to 3 leaves the running timer alone.
                Session.IntegrationService.SetSecondsTilNextIncome(WealthType.LIVES, RubySetup.LifeIncomeDelay);
                Session.IntegrationService.LastHeartIncrease = DateTime.UtcNow;
            }
        }
    }

    public override void NotifyWhenLivesFull(bool onlyWhenEmpty)
    {
        // Schedules one notification for the moment lives reach the maximum. Nothing is scheduled
        // when lives are already full, and with onlyWhenEmpty a notification is scheduled only
        // when no lives are left.
        int lives = Session.IntegrationService.Get(WealthType.LIVES);
        if (lives < RubySetup.MaxLives)
        {
            if (lives == 0 || !onlyWhenEmpty)
            {
                // Time to the next life plus one full interval for each further life. Example:
                // with a maximum of 5, 2 lives, the next life in 100 s and a delay of 600 s, this
                // gives 100 + 2 × 600 = 1300 s.
                float delay = Session.IntegrationService.GetNextWealthUpdateDelay(WealthType.LIVES) + (RubySetup.MaxLives - 1 - lives) * RubySetup.LifeIncomeDelay;
                // Clears earlier notifications so that only the latest schedule stays.
                Notifications.RemoveAllLocalNotifications();
                Notifications.ScheduleLocalNotification(DateTime.UtcNow.AddSeconds(delay), Localization.Localize("LivesFull"), Localization.Localize("BackToGame"));
            }
        }
    }

    /// <summary>
    /// The share overrides below are empty, so share calls through this service do nothing.
    /// </summary>
    public override void ShareCollectArtifact(Artifact artifact)
    {
    }

    public override void ShareWin(int starsCount, DifficultyLevel difficultyLevel)
    {
    }

    public override void ShareUpgrade(BuildingKind kind, int level)
    {
    }

    public override void ShareUnlock(BuildingKind kind)
    {
    }

    public override void ShareUpgrade(MonsterKind kind, int level)
    {
    }

    public override void ShareUnlock(MonsterKind kind)
    {
    }

    public override void ShareUpgrade(SpellKind kind, int level)
    {
    }

    public override void ShareUnlock(SpellKind kind)
    {
    }

    public override void ShareLevelUp(int level)
    {
    }

    public override void Init(PurchaseCallback anPurchaseCallback, IntegrationCallback aCallback, string userid)
    {
        base.Init(anPurchaseCallback, aCallback, userid);
        DateTime now = DateTime.UtcNow;
        TimeSpan elapsed = now.Subtract(Session.IntegrationService.LastHeartIncrease);
        // Whole intervals since the last heart increase become lives, and the remainder counts
        // toward the next one. Example: a delay of 600 s and 1500 s elapsed gives 2 lives.
        int earnedLives = (int)(elapsed.TotalSeconds / RubySetup.LifeIncomeDelay);
        int lives = Session.IntegrationService.Get(WealthType.LIVES) + earnedLives;
        if (earnedLives > 0)
        {
            Session.IntegrationService.AddLocally(WealthType.LIVES, earnedLives, TransactionType.LifeIncomeByTimer);
        }
        // Uses the lives held before crediting plus those earned; a full total moves the timer
        // origin to now.
        if (lives >= RubySetup.MaxLives)
        {
            Session.IntegrationService.LastHeartIncrease = now;
        }
        else
        {
            // Seconds left in the current interval; with the example above, 600 − 1500 mod 600 =
            // 300 s.
            Session.IntegrationService.SetSecondsTilNextIncome(WealthType.LIVES, (long)(RubySetup.LifeIncomeDelay - elapsed.TotalSeconds % RubySetup.LifeIncomeDelay));
        }
        // The chained bonus is checked only after the lives are settled.
        BonusSetup.GrantChainedBonusIfAvailable(Session.IntegrationService);
    }
}
