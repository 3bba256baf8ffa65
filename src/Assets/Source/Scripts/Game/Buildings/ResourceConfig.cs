/*
 * Serializable wood, crystal, energy and gold amounts, turned into a new GameResources on every
 * read.
 */
using System;

[Serializable]
public class ResourceConfig
{
    public int Wood;
    public int Crystals;
    public int Energy;
    public int Gold;

    public GameResources Resources
    {
        get
        {
            return new GameResources(Wood, Crystals, Gold, Energy);
        }
    }
}
