/*
 * Strikes a chosen target and then jumps from unit to unit in a chain. GetVictims builds an
 * ordered list that starts with the target. Each hop picks the closest unvisited, valid unit
 * within SplashAttackRadius of the previous victim, and the damage multiplier is multiplied by
 * Special1 on every hop. Effect walks that list in order and hits each victim through
 * LightningEffect. Touch input is requested only when the caster is a hero monster.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChainLightning : AttackSpell
{
    public Transform Explosion;
    public LightningBolt LightningBolt;    

    public override TouchInputKind RequiresTouchInput
    {
        get
        {
            if(caster != null
                && caster.monster != null
                && caster.monster.IsHero)
                return TouchInputKind.Attackable;
            
            return TouchInputKind.None;
        }
    }

    public override bool RequiresCaster
    {
        get { return false; }
    }

    public override bool WantsTarget
    {
        get { return true; }
    }

    public bool CanBeTargetedSecondAsTarget(Attackable victim)
    {
        // With FriendlyFire set, the enemy check is skipped and only the category filter applies.
        return (config.FriendlyFire || player.IsEnemy(victim.player)) && FitCategory(victim);
    }

    public override List<KeyValuePair<Attackable, float>> GetVictims(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {
        List<KeyValuePair<Attackable, float>> result = new List<KeyValuePair<Attackable, float>>();
        List<Attackable> visitedMons = new List<Attackable>();

        // The multiplier compounds per hop: with Special1 = 0.5 the victims take 1, 0.5 and 0.25
        // of their damage.
        float splashPower = 1f;

        result.Add(new KeyValuePair<Attackable, float>(theTarget, GetDamage(theTarget) * splashPower));
        visitedMons.Add(theTarget);
        var from = theTarget;
        int cnt = 0;   

        // The first target is already in the list, so at most SplashMaxMonsterCount - 1 hops
        // follow. For example, a count of 4 gives the target plus up to 3 more; a count of 1 or
        // less gives the target alone.
        while (cnt < config.SplashMaxMonsterCount - 1)
        {
            Attackable closestMonster = null;
            float distance = float.PositiveInfinity;
            // The search is centred on the previous victim, not the first target, so the chain can
            // travel away from where it began. The enemy list comes from the caster's player when
            // there is a caster, otherwise from this spell's player.
            var enemies = The.Cells.GetAttackablesInRange((caster != null ? caster.player : player).Enemies, from.Position, config.SplashAttackRadius);
            foreach (var otherUnit in enemies)
            {
                // Visited units are skipped so the chain never strikes the same unit twice.
                if (visitedMons.Contains(otherUnit))
                    continue;
                if (caster == otherUnit) continue;
                if (CanBeTargetedSecondAsTarget(otherUnit))
                {
                    float distance2 = Vector3.Distance(from.Position, otherUnit.Position);
                    // The distance must be strictly inside the radius and smaller than the best
                    // found so far; on ties the first unit met is kept.
                    if (distance2 < config.SplashAttackRadius && distance2 < distance)
                    {
                        distance = distance2;
                        closestMonster = otherUnit;
                    }
                }
            }

            if (closestMonster == null)
                break;            

            // Special1 is applied before the unit is added. A negative product ends the chain,
            // while a zero product still adds entries that LightningEffect then skips.
            splashPower *= config.Special1;

            if (splashPower < 0)
                break;

            visitedMons.Add(closestMonster);
            result.Add(new KeyValuePair<Attackable, float>(closestMonster, GetDamage(closestMonster) * splashPower));
            from = closestMonster;
            cnt++;
        }

        return result;
    }

    protected internal override void Effect(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {
        List<KeyValuePair<Attackable, float>> victims = GetVictims(casterPosition, targetPosition, theTarget);
        UnpredictTarget(theTarget);

        var from = caster;
        foreach (var unit in victims)
        {
            LightningEffect(from, unit.Key, unit.Value);
            from = unit.Key;
        }
    }

    internal override bool IsBetterTarget(Attackable a, Attackable b)
    {
        // A unit that GetCanKill reports as killable wins first; otherwise the one with lower
        // predicted HP is preferred.
        var canKill = GetCanKill(a, b);
        if (canKill != null)
        {
            return canKill == a;
        }

        return a.GetPredictedHP() < b.GetPredictedHP();
    }

    protected void LightningEffect(Attackable from, Attackable to, float damage)
    {
        // Damage at or below 0.0001, such as from a zero multiplier, neither hits nor animates.
        if (damage > 0.0001f)
        {
            to.Hit(damage, config.DamageEffects, caster, caster != null ? caster.player : null);

            if (animator != null)
            {
                animator.Shooting(animatorSpellKind, true, to);
            }
        }
    }

    public override List<KeyValuePair<string, string>> ToPopup(SpellLevelConfig currentConfig, SpellKind kind)
    {
        var res = new List<KeyValuePair<string, string>>();
        Spell.toList("TargetCount", currentConfig.SplashMaxMonsterCount.ToString(), res);
        return base.ToPopup(currentConfig, kind);
    }

    protected override void AnimateShooting(Attackable victim = null)
    {
        if (animator != null)
        {
            animator.Casting(animatorSpellKind, false);
        }
    }
}
