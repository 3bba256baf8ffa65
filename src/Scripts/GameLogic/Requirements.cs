/*
 * Sets conditions on a player's monster and hero spell levels, and these conditions combine into
 * lists. A Requirements list fits when every entry fits, while AnyRequirements wraps a list and
 * fits when one entry does, so lists and any-groups can nest. The same tree tells whether a given
 * kind at a given level is named anywhere. It also renders as text, with unmet parts in red.
 */
using System.Collections.Generic;
using System.Text;

public abstract class Requirement
{
    public abstract bool Fits(SessionPlayer player);

    public abstract bool FitsAtLeastOne(SessionPlayer player);

    public abstract bool IsAffectedByGeneric(SomeKind kind, int level);

    public abstract string ToString(SessionPlayer player);

    protected string Mark(SessionPlayer player, string text)
    {
        // Wraps unmet text in the [ff0000]…[-] color tags, so only an unmet requirement turns red.
        return Fits(player) ? text : "[ff0000]" + text + "[-]";
    }
}

public class MonsterRequirement : Requirement
{
    public MonsterKind MonsterKind;
    public int Level;

    public MonsterRequirement(MonsterKind monsterKind, int level)
    {
        MonsterKind = monsterKind;
        Level = level;
    }

    public override bool Fits(SessionPlayer player)
    {
        // A kind the player lacks never fits; otherwise its level must reach Level, e.g. level 4
        // meets Level 3.
        return player.MonsterLevel.ContainsKey(MonsterKind) && player.MonsterLevel[MonsterKind].GetValue() >= Level;
    }

    public override bool FitsAtLeastOne(SessionPlayer player)
    {
        return Fits(player);
    }

    public override bool IsAffectedByGeneric(SomeKind kind, int level)
    {
        // Only an exact level counts: a change to level 2 does not affect a requirement of level
        // 3.
        return kind.monsterKind == MonsterKind && level == Level;
    }

    public override string ToString(SessionPlayer player)
    {
        return Mark(player, Localization.Localize(MonsterKind.ToString()) + " " + Level);
    }
}

public class SpellRequirement : Requirement
{
    public SpellKind SpellKind;
    public int Level;

    public SpellRequirement(SpellKind spellKind, int level)
    {
        SpellKind = spellKind;
        Level = level;
    }

    public override bool Fits(SessionPlayer player)
    {
        return player.HeroSpellLevel.ContainsKey(SpellKind) && player.HeroSpellLevel[SpellKind].GetValue() >= Level;
    }

    public override bool FitsAtLeastOne(SessionPlayer player)
    {
        return Fits(player);
    }

    public override bool IsAffectedByGeneric(SomeKind kind, int level)
    {
        return kind.spellKind == SpellKind && level == Level;
    }

    public override string ToString(SessionPlayer player)
    {
        return Mark(player, Localization.Localize(SpellKind.ToString()) + " " + Level);
    }
}

public class AnyRequirements : Requirement
{
    public Requirements Reqs;

    public AnyRequirements(Requirements reqs)
    {
        Reqs = reqs;
    }

    /// <summary>
    /// Fits and FitsAtLeastOne agree here: one fitting member is enough, and an empty list never
    /// fits.
    /// </summary>
    public override bool Fits(SessionPlayer player)
    {
        return Reqs.FitsAtLeastOne(player);
    }

    public override bool FitsAtLeastOne(SessionPlayer player)
    {
        return Reqs.FitsAtLeastOne(player);
    }

    public override bool IsAffectedByGeneric(SomeKind kind, int level)
    {
        return Reqs.IsAffectedByGeneric(kind, level);
    }

    /// <summary>
    /// Each member marks itself, so in "A 3 / B 2" only the unmet side is red.
    /// </summary>
    public override string ToString(SessionPlayer player)
    {
        StringBuilder sb = new StringBuilder();
        foreach (var req in Reqs)
        {
            if (sb.Length > 0)
            {
                sb.Append(" / ");
            }
            sb.Append(req.ToString(player));
        }
        return sb.ToString();
    }
}

public class Requirements : List<Requirement>
{
    /// <summary>
    /// An empty list fits.
    /// </summary>
    public bool Fits(SessionPlayer player)
    {
        foreach (var req in this)
        {
            if (!req.Fits(player))
            {
                return false;
            }
        }
        return true;
    }

    public bool FitsAtLeastOne(SessionPlayer player)
    {
        foreach (var req in this)
        {
            // Asks each member FitsAtLeastOne, so a nested AnyRequirements counts once any of its
            // own members fits.
            if (req.FitsAtLeastOne(player))
            {
                return true;
            }
        }
        return false;
    }

    public bool IsAffectedByGeneric(SomeKind kind, int level)
    {
        foreach (var req in this)
        {
            // True when any member, nested ones included, names that kind and level.
            if (req.IsAffectedByGeneric(kind, level))
            {
                return true;
            }
        }
        return false;
    }

    public string ToString(SessionPlayer player)
    {
        StringBuilder sb = new StringBuilder();
        foreach (var req in this)
        {
            if (sb.Length > 0)
            {
                // Members join with ", " and any-groups inside them with " / ", e.g. "A 3, B 2 / C
                // 1".
                sb.Append(", ");
            }
            sb.Append(req.ToString(player));
        }
        return sb.ToString();
    }
}
