/*
 * Maps unit categories to damage multipliers or flat bonuses. SpellLevelConfig queries it per
 * target, with a default of 1 for multipliers and 0 for bonuses.
 */
using System.Collections.Generic;

public class DamageBonus : Dictionary<UnitCategory, float>
{
    public DamageBonus(Dictionary<UnitCategory, float> b) : base(b)
    {
    }

    public DamageBonus()
    {
    }

    public float GetBonus(UnitCategory targetCategory, float defaultValue)
    {
        foreach (var p in this)
        {
            // Keys are tested as bit flags, so any shared bit counts as a match. The first match
            // in enumeration order wins.
            if ((targetCategory & p.Key) != 0)
                return p.Value;
        }
        return defaultValue;
    }

    public DamageBonus Clone()
    {
        return new DamageBonus(this);
    }

    public override string ToString()
    {
        string result = string.Empty;
        foreach (var p in this)
        {
            result += p.Key + " - " + p.Value + "\n";
        }
        return result;
    }
}
