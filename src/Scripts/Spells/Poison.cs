/*
 * Attack that adds a non-stacking acid damage-over-time to biological targets, and when choosing
 * targets prefers ones that are not already poisoned.
 */
using UnityEngine;

public class Poison : AttackSpell
{
    public DamageOverTimeNonStack effectPrefab;
    public float MinHpLeft = 1f;

    public override bool RequiresCaster
    {
        get { return false; }
    }

    protected internal override void Effect(Vector3 casterPosition, Vector3 targetPosition, Attackable target)
    {
        if (target.HasCategory(UnitCategory.Biological))
        {
            // Power and duration come from the level config; the effect is credited to the
            // caster's player when a caster exists, otherwise to the spell's owner.
            DamageOverTimeNonStack.TryAdd(effectPrefab, config.EffectPower, MinHpLeft, config.EffectDuration, target, BuffType.Acid, caster != null ? caster.player : player);
        }

        base.Effect(casterPosition, targetPosition, target);
    }

    internal override bool IsBetterTarget(Attackable a, Attackable b)
    {
        var distance = Vector3.Distance(a.Position, b.Position);
        // Poison status decides only when the two candidates are less than 1 unit apart: an
        // unpoisoned one beats a poisoned one, otherwise the base ordering applies.
        if(distance<1)
        {
            var aPoison = a.buffs.HasBuff(BuffType.Acid);
            var bPoison = b.buffs.HasBuff(BuffType.Acid);
            if (aPoison && !bPoison)
                return false;
            if(!aPoison && bPoison)
                return true;
        }

        return base.IsBetterTarget(a, b);
    }
}
