/*
 * Spell that builds a unit of a kind set on the spell and places it at the caster's graph
 * position.
 */
using UnityEngine;

class SpawnUnitSpell : UnitBuildSpell
{
    public MonsterKind monsterKindBySpell;

    public override void ManualStart(SpellContainer spellContainer, PlayerClass player, Attackable caster, MobAnimator animator)
    {
        // The spell's configured kind overrides the inherited monsterKind before base setup runs.
        monsterKind = monsterKindBySpell;
        base.ManualStart(spellContainer, player, caster, animator);
    }

    protected internal override void Effect(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {
        var monster = player.BuildMonsterRaw(monsterKind);
        // BuildMonsterRaw can return null; then nothing is placed.
        if(monster != null)
        {
            monster.graphTraveler.SetGraphPosition(caster.graphTraveler.graphPosition);
        }
    }

    public override bool CanBeTargeted(Attackable victim)
    {
        return true;
    }
}
