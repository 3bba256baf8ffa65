/*
 * Builds a unit of monsterKind through the player's BuildMonsterRaw and passes it to
 * monsterDelegate, doing nothing when the build returns null.
 */
using UnityEngine;

public class UnitBuildNormalSpell : UnitBuildSpell
{
    protected internal override void Effect(Vector3 effectPosition, Vector3 targetPosition, Attackable theTarget)
    {
        var monster = player.BuildMonsterRaw(monsterKind);
        if(monster != null)
        {
            monsterDelegate(monster);
        }
    }
}
