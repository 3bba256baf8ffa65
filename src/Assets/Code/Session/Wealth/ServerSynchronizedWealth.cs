/*
 * Holds the player's resources and enchants in memory, keyed by WealthType. Lives are capped at
 * RubySetup.MaxLives whenever they are set or added. An enchant is kept both in the enchants set
 * and as a resource of 1, so Get also reports it. Every change here is a plain dictionary update
 * with no network call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ServerSynchronizedWealth : PlayerWealth
{
    public HashSet<WealthType> enchants = new HashSet<WealthType>();
    public Dictionary<WealthType, pint> Resources;
    public DateTime lastHeartIncrease;

    /// <summary>
    /// New players start with 10 rubies, full lives and the heart timer at the current UTC time.
    /// </summary>
    public ServerSynchronizedWealth()
    {
        Resources = new Dictionary<WealthType, pint>();
        Resources[WealthType.RUBIES] = 10;
        Resources[WealthType.LIVES] = RubySetup.MaxLives;
        lastHeartIncrease = DateTime.UtcNow;
    }

    #region implemented abstract members of IPlayerWealth

    public bool Fits(WealthType resourceType, int value)
    {
        // A resource with no entry counts as empty, so any positive request fails.
        if (!Resources.ContainsKey(resourceType) || Resources[resourceType] < value)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The transaction type does not affect the result, and a failed call changes nothing.
    /// </summary>
    public bool Consume(WealthType resourceType, int value, TransactionType type)
    {
        if (!Resources.ContainsKey(resourceType) || Resources[resourceType] < value)
        {
            return false;
        }

        Resources[resourceType] -= value;
        return true;
    }

    public int Get(WealthType resourceType)
    {
        pint val;
        if (Resources.TryGetValue(resourceType, out val))
        {
            return val;
        }
        return 0;
    }

    public void Set(WealthType resourceType, int amount)
    {
        if (resourceType == WealthType.LIVES)
        {
            // Only the upper bound is enforced; negative amounts are stored as given.
            amount =  Mathf.Min(RubySetup.MaxLives, amount);
        }
        Resources[resourceType] = amount;
    }

    public bool HasEnchant(WealthType itemType)
    {
        return enchants.Contains(itemType);
    }

    public void GiveEnchant(WealthType itemType)
    {
        enchants.Add(itemType);
        // The value 1 lets Get report the enchant like any other resource.
        Resources[itemType] = 1;
    }

    public void RemoveEnchant(WealthType itemType)
    {
        Resources.Remove(itemType);
        enchants.Remove(itemType);
    }

    public DateTime LastHeartIncrease
    {
        get { return lastHeartIncrease; }
        set { lastHeartIncrease = value; }
    }

    #endregion

    public void AddLocally(WealthType resourceType, int amount, TransactionType txType)
    {
        // A missing resource starts at 0 before the amount is added. Example: with a maximum of 5
        // lives and 4 stored, adding 3 stores 5.
        if (!Resources.ContainsKey(resourceType))
        {
            Resources.Add(resourceType, 0);
        }
        int value = Resources[resourceType] + amount;

        if (resourceType == WealthType.LIVES)
        {
            value = Mathf.Min(RubySetup.MaxLives, value);
        }

        Resources[resourceType] = value;
    }
}
