/*
 * Casterless spell without a target that moves this player's units back to the graph position of
 * its Main unit. Effect searches around casterPosition within AttackRange and relocates only units
 * owned by this spell's player. Nothing happens when Main is null, and CanBeTargeted and
 * IsBetterTarget always return false.
 */
using UnityEngine;

public class ReverseTeleportation : Spell
{
    public override bool WantsTarget
    {
        get { return false; }
    }

    public override bool RequiresCaster
    {
        get { return false; }
    }

    public override bool CanBeTargeted(Attackable victim)
    {
        return false;
    }

    protected internal override void Effect(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {
        if (player.Main == null)
        {
            return;
        }
        
        foreach(var monster in The.Cells.GetAttackablesInRange(player.Enemies, casterPosition, config.AttackRange))
        {
            if(monster.player==player)
            {
                monster.graphTraveler.SetGraphPosition(player.Main.graphTraveler.graphPosition);
            }
        }
    }

    internal override bool IsBetterTarget(Attackable a, Attackable b)
    {
        return false;
    }
}
