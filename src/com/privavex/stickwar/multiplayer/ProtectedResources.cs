/*
 * Keeps an int amount per ResourceType, stored wrapped in a pint and read back through GetValue.
 * Both constructors fill it through the indexer, either from two counts or from each pair of a
 * GameResources.
 */
using System;
using System.Collections.Generic;

public class ProtectedResources
{
    private readonly Dictionary<ResourceType, pint> amounts = new Dictionary<ResourceType, pint>();

    public ProtectedResources(int wood, int crystal)
    {
        this[ResourceType.Wood] = wood;
        this[ResourceType.Crystal] = crystal;
    }

    public ProtectedResources(GameResources resources)
    {
        foreach (var pair in resources)
        {
            this[pair.Key] = pair.Value;
        }
    }

    public int this[ResourceType type]
    {
        get
        {
            pint value;
            // A type that was never set reads as 0 instead of throwing.
            return amounts.TryGetValue(type, out value) ? value.GetValue() : 0;
        }
        set
        {
            amounts[type] = new pint(value);
        }
    }
}
