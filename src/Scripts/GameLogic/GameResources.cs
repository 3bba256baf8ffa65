/*
 * Holds resource amounts keyed by type, where a missing type reads as 0. The constructors store
 * only non-zero amounts, while the indexer, Increase and Decrease may leave zero or negative
 * entries. ResourceSpeed holds float rates with the same zero default, and its values are rounded
 * into whole amounts.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class GameResources : Dictionary<ResourceType, int>
{
    public GameResources()
    {
    }

    public GameResources(int wood, int crystal)
    {
        Set(ResourceType.Wood, wood);
        Set(ResourceType.Crystal, crystal);
    }

    // The game's data passes gold third and energy (bullets, mana) fourth: Healing costs (0, 0, 100, 0) in gold, SteamShot (0, 0, 0, 1) a bullet.
    public GameResources(int wood, int crystal, int gold, int energy)
        : this(wood, crystal)
    {
        Set(ResourceType.Gold, gold);
        Set(ResourceType.Energy, energy);
    }

    /// <summary>
    /// A null source, here and in the next two constructors, gives an empty set.
    /// </summary>
    public GameResources(GameResources other)
    {
        if (other != null)
        {
            foreach (var pair in other)
            {
                Set(pair.Key, pair.Value);
            }
        }
    }

    public GameResources(GameResources other, float koef)
    {
        if (other != null)
        {
            foreach (var pair in other)
            {
                // Math.Round rounds halves to even, and zero results are dropped: koef 0.5 turns 5
                // into 2 and 1 into nothing.
                Set(pair.Key, (int)Math.Round(pair.Value * koef));
            }
        }
    }

    public GameResources(ResourceSpeed speed)
    {
        if (speed != null)
        {
            foreach (var pair in speed)
            {
                Set(pair.Key, (int)Math.Round(pair.Value));
            }
        }
    }

    /// <summary>
    /// A null resources skips MakeLevel and yields an empty set.
    /// </summary>
    public GameResources(GameResourcesLevel resources, int level)
        : this(resources == null ? null : resources.MakeLevel(level))
    {
    }

    public new int this[ResourceType type]
    {
        get
        {
            int value;
            return TryGetValue(type, out value) ? value : 0;
        }
        set
        {
            // Stores any value, 0 included, unlike Set.
            base[type] = value;
        }
    }

    private void Set(ResourceType type, int amount)
    {
        if (amount != 0)
        {
            base[type] = amount;
        }
    }

    public void Increase(ResourceType type, int amount)
    {
        this[type] = this[type] + amount;
    }

    public void Increase(GameResources other)
    {
        // other must not be null, since it is enumerated directly.
        foreach (var pair in other)
        {
            Increase(pair.Key, pair.Value);
        }
    }

    public void Decrease(ResourceType type, int amount)
    {
        this[type] = this[type] - amount;
    }

    public void Decrease(GameResources other)
    {
        foreach (var pair in other)
        {
            Decrease(pair.Key, pair.Value);
        }
    }

    /// <summary>
    /// Zero entries left by Decrease still count as empty.
    /// </summary>
    public bool IsEmpty()
    {
        foreach (var pair in this)
        {
            if (pair.Value != 0)
            {
                return false;
            }
        }
        return true;
    }

    public int GetTotalResources()
    {
        int total = 0;
        foreach (var pair in this)
        {
            // Negative amounts reduce the total.
            total += pair.Value;
        }
        return total;
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        foreach (var pair in this)
        {
            // Zero amounts are skipped, so Wood 5, Crystal 0 and Gold 3 give two parts joined by a
            // comma, in the dictionary's order.
            if (pair.Value != 0)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(pair.Value).Append(' ').Append(Localization.Localize(pair.Key.ToString()));
            }
        }
        return sb.ToString();
    }
}

public class ResourceSpeed : Dictionary<ResourceType, float>
{
    /// <summary>
    /// A missing type reads as 0, as in GameResources.
    /// </summary>
    public new float this[ResourceType type]
    {
        get
        {
            float value;
            return TryGetValue(type, out value) ? value : 0;
        }
        set
        {
            base[type] = value;
        }
    }
}
