/*
 * Copies one of the player's own non-hero monsters. A new monster of the same kind is added for
 * the caster's player and placed at the target's graph position. For automatic targeting the
 * costlier unit wins, with crystal weighted three times as much as wood.
 */
using System.Collections.Generic;
using UnityEngine;

public class Duplicate : Spell
{
    public override bool WantsTarget
    {
        get { return true; }
    }

    public override TouchInputKind RequiresTouchInput
    {
        get { return TouchInputKind.Attackable; }
    }

    public override bool RequiresCaster
    {
        get { return true; }
    }

    public override bool CanBeTargeted(Attackable victim)
    {
        return victim.player == player
            && FitCategory(victim)
            && victim.monster != null
            && !victim.monster.IsHero;
    }

    protected internal override void Effect(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {
        Monster duplicate = The.gameLogic.AddMonster(caster.player, theTarget.monster.MonsterKind);
        duplicate.graphTraveler.SetGraphPosition(theTarget.graphTraveler.graphPosition);
    }

    internal override bool IsBetterTarget(Attackable a, Attackable b)
    {
        float ca = GetCostForDuplicate(a);
        float cb = GetCostForDuplicate(b);
        return (ca > cb);
    }

    /// <summary>
    /// Only crystal and wood count toward the cost. A unit costing 100 wood and 50 crystal scores
    /// 100 + 3 × 50 = 250; any other resource type adds nothing.
    /// </summary>
    private static float GetCostForDuplicate(Attackable a)
    {
        float rv = 0;
        foreach (KeyValuePair<ResourceType, int> pair in a.monster.config.BuyCost)
        {
            if (pair.Key == ResourceType.Crystal)
            {
                rv += 3 * pair.Value;
            }
            else if (pair.Key == ResourceType.Wood)
            {
                rv += pair.Value;
            }
        }

        return rv;
    }
}
