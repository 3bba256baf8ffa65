// Stand-in for the Soomla Unity store plugin (com.soomla.unity): keeps the store's items but sells nothing, so no purchase succeeds and nothing is granted.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.soomla.unity
{
    // The plugin's scene component (the game requires it next to its store config).
    public class Soomla : MonoBehaviour { }

    public interface IStoreAssets
    {
        int GetVersion();
        VirtualCurrency[] GetCurrencies();
        VirtualGood[] GetGoods();
        VirtualCurrencyPack[] GetCurrencyPacks();
        VirtualCategory[] GetCategories();
        NonConsumableItem[] GetNonConsumableItems();
    }

    public class MarketItem
    {
        public enum Consumable { NONCONSUMABLE, CONSUMABLE, SUBSCRIPTION }

        public string ProductId;
        public Consumable consumable;
        public double Price;

        public MarketItem(string productId, Consumable consumable, double price)
        {
            ProductId = productId;
            this.consumable = consumable;
            Price = price;
        }
    }

    public abstract class PurchaseType { }

    public class PurchaseWithMarket : PurchaseType
    {
        public MarketItem MarketItem;

        public PurchaseWithMarket(MarketItem marketItem) { MarketItem = marketItem; }

        public PurchaseWithMarket(string productId, double price) : this(new MarketItem(productId, MarketItem.Consumable.CONSUMABLE, price)) { }
    }

    public abstract class VirtualItem
    {
        public string Name;
        public string Description;
        public string ItemId;

        protected VirtualItem(string name, string description, string itemId)
        {
            Name = name;
            Description = description;
            ItemId = itemId;
        }
    }

    public abstract class PurchasableVirtualItem : VirtualItem
    {
        public PurchaseType PurchaseType;

        protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId)
        {
            PurchaseType = purchaseType;
        }
    }

    public class VirtualCurrency : VirtualItem
    {
        public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId) { }
    }

    public class VirtualCurrencyPack : PurchasableVirtualItem
    {
        public int CurrencyAmount;
        public string CurrencyItemId;

        public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType)
        {
            CurrencyAmount = currencyAmount;
            CurrencyItemId = currencyItemId;
        }
    }

    public class NonConsumableItem : PurchasableVirtualItem
    {
        public NonConsumableItem(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType) { }
    }

    public class VirtualGood : PurchasableVirtualItem
    {
        public VirtualGood(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType) { }
    }

    public class VirtualCategory
    {
        public string Name;
        public List<string> GoodItemIds = new List<string>();
    }

#pragma warning disable CS0067
    public static class Events
    {
        // Raised when a purchase has gone through (never, here) and when a currency balance changes (only by a granted purchase).
        public static event Action<PurchasableVirtualItem> OnMarketPurchase;
        public static event Action<VirtualCurrency, int, int> OnCurrencyBalanceChanged;
    }

#pragma warning restore CS0067

    public static class StoreController
    {
        internal static IStoreAssets assets;
        internal static bool open;

        /// <summary>
        /// Only keeps the assets and logs their version. No billing service or market is contacted,
        /// as Soomla's initializer does.
        /// </summary>
        public static void Initialize(IStoreAssets storeAssets)
        {
            assets = storeAssets ?? throw new ArgumentNullException(nameof(storeAssets));
            Debug.Log("Soomla stand-in: store initialized (version " + storeAssets.GetVersion() + "); it sells nothing");
        }

        /// <summary>
        /// Only sets a flag. Soomla's StoreOpening starts the platform billing service when the
        /// store screen opens.
        /// </summary>
        public static void StoreOpening() => open = true;

        public static void StoreClosing() => open = false;
    }

    public static class StoreInventory
    {
        private static readonly HashSet<string> bought = new HashSet<string>();

        // No store is reachable: the purchase is declined, no event the game listens to is raised and nothing is granted.
        public static void BuyItem(string itemId)
        {
            // An unknown id or a store that was never initialized is only logged as an error.
            // Soomla's BuyItem throws VirtualItemNotFoundException for an unknown id.
            if (StoreController.assets == null || Find(itemId) == null)
                Debug.LogError("Soomla stand-in: no store item with id '" + itemId + "'" + (StoreController.assets == null ? " (store not initialized)" : ""));
            else Debug.LogWarning("Soomla stand-in: purchase of '" + itemId + "' declined (no store available)");
        }

        /// <summary>
        /// Answers from an in-memory set that only SetBoughtForTest fills. Soomla reads the item's
        /// owned state from its stored inventory.
        /// </summary>
        public static bool NonConsumableItemExists(string itemId) => bought.Contains(itemId);

        // For tests only: marks a non-consumable item as already owned.
        public static void SetBoughtForTest(string itemId) => bought.Add(itemId);

        private static PurchasableVirtualItem Find(string itemId)
        {
            IStoreAssets a = StoreController.assets;
            foreach (PurchasableVirtualItem item in a.GetNonConsumableItems() ?? new NonConsumableItem[0]) if (item.ItemId == itemId) return item;
            foreach (PurchasableVirtualItem item in a.GetCurrencyPacks() ?? new VirtualCurrencyPack[0]) if (item.ItemId == itemId) return item;
            foreach (PurchasableVirtualItem item in a.GetGoods() ?? new VirtualGood[0]) if (item.ItemId == itemId) return item;
            return null;
        }
    }
}
