/*
 * Maps each resource type to an lfloat, which lfloat.GetValue resolves for a given level;
 * MakeLevel turns the map into a ResourceSpeed for one level.
 */
using System.Collections.Generic;

public class GameResourcesLevel : Dictionary<ResourceType, lfloat>
{
    public GameResourcesLevel()
    {
    }

    public GameResourcesLevel(lfloat wood, lfloat crystal, lfloat gold)
    {
        // A null argument leaves its resource out, so MakeLevel gives no entry for it.
        if (wood != null)
        {
            Add(ResourceType.Wood, wood);
        }
        if (crystal != null)
        {
            Add(ResourceType.Crystal, crystal);
        }
        if (gold != null)
        {
            Add(ResourceType.Gold, gold);
        }
    }

    public ResourceSpeed MakeLevel(int level)
    {
        ResourceSpeed result = new ResourceSpeed();
        foreach (var pair in this)
        {
            result[pair.Key] = lfloat.GetValue(pair.Value, level);
        }
        return result;
    }
}
