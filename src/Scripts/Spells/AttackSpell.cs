using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for spells that hit a chosen target and may splash damage around the target point. Effect
/// first releases the damage it predicted on the target, then hits every (victim, damage) pair from
/// GetVictims that is still alive and above a tiny threshold. PredictTarget and UnpredictTarget
/// hold at most one reserved prediction per spell, so a shot in flight counts in predicted HP.
/// EffectSplash is a static variant that damages, and may punch, units around a point.
/// </summary>
public abstract class AttackSpell : Spell
{
    private Attackable predictedTarget;
    private float predictedDamage;

    public override bool WantsTarget
    {
        get { return true; }
    }

    public override bool RequiresCaster
    {
        get { return true; }
    }

    public override bool CanBeTargeted(Attackable victim)
    {
        if (!Attackable.IsAlive(victim))
        {
            return false;
        }
        // An OnFriend spell targets only the player's friends, and any other kind targets only
        // enemies. The victim must also fit the spell's category.
        bool fitsSide = config.Kind == SpellTarget.OnFriend ? player.IsFriend(victim.player) : player.IsEnemy(victim.player);
        return fitsSide && FitCategory(victim);
    }

    internal override bool IsBetterTarget(Attackable a, Attackable b)
    {
        return DefaultIsBetterTarget(a, b);
    }

    protected internal override void Effect(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {
        UnpredictTarget(theTarget);
        // Damage is credited to the caster's player, or to the spell's own player when there is no
        // caster.
        PlayerClass aggressor = caster != null ? caster.player : player;
        foreach (var victim in GetVictims(casterPosition, targetPosition, theTarget))
        {
            // Pairs with near-zero damage are skipped, as is a victim already killed earlier in
            // this loop.
            if (victim.Value > 0.0001f && Attackable.IsAlive(victim.Key))
            {
                victim.Key.Hit(victim.Value, config.DamageEffects, caster, aggressor);
            }
        }
    }

    public virtual List<KeyValuePair<Attackable, float>> GetVictims(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {
        var victims = new List<KeyValuePair<Attackable, float>>();
        if (theTarget != null && Attackable.IsAlive(theTarget))
        {
            victims.Add(new KeyValuePair<Attackable, float>(theTarget, GetDamage(theTarget)));
        }
        // Splash skips the main target. A victim counts toward SplashMaxMonsterCount only after
        // passing the filters, and the loop stops at that cap; a cap of 0 means no limit.
        if (config.SplashAttackRadius > 0.0001f)
        {
            int count = 0;
            foreach (var victim in The.Cells.GetAttackablesInRange(TargetPlayers, targetPosition, config.SplashAttackRadius))
            {
                if (victim == theTarget || !Attackable.IsAlive(victim) || !FitCategory(victim))
                {
                    continue;
                }
                if (config.SplashMaxMonsterCount > 0 && count >= config.SplashMaxMonsterCount)
                {
                    break;
                }
                victims.Add(new KeyValuePair<Attackable, float>(victim, config.GetSplashDamage(victim, GetSplashPower(targetPosition, victim, config))));
                count++;
            }
        }
        return victims;
    }

    public static void EffectSplash(Vector3 position, Quaternion rotation, Attackable caster, SpellLevelConfig config, Attackable target, PlayerClass casterPlayer, Func<Attackable, bool> fits)
    {
        if (config.SplashAttackRadius <= 0.0001f)
        {
            return;
        }
        int count = 0;
        foreach (var victim in The.Cells.GetAttackablesInRangeAllPlayers(position, config.SplashAttackRadius, config.SplashAttackRadius))
        {
            if (victim == target || !Attackable.IsAlive(victim) || (fits != null && !fits(victim)))
            {
                continue;
            }
            // The cell query can return units outside the circle, so the distance is checked again
            // here.
            if (Vector3.Distance(victim.Position, position) > config.SplashAttackRadius)
            {
                continue;
            }
            if (config.SplashMaxMonsterCount > 0 && count >= config.SplashMaxMonsterCount)
            {
                break;
            }
            float power = GetSplashPower(position, victim, config);
            victim.Hit(config.GetSplashDamage(victim, power), config.DamageEffects, caster, casterPlayer);
            // Only a monster that survives the hit, under a spell with PunchSpeed, is knocked
            // back, using the same power as the damage.
            if (victim.monster != null && config.PunchSpeed > 0.0001f && victim.IsAlive())
            {
                victim.monster.Punch(rotation, position, config, power);
            }
            count++;
        }
    }

    private static float GetSplashPower(Vector3 center, Attackable victim, SpellLevelConfig config)
    {
        float distance = Vector3.Distance(center, victim.Position);
        // Power falls linearly from 1 at the centre to 0.5 at the edge. With radius 4, a victim 2
        // away gets 1 − 0.5·2/4 = 0.75.
        return Mathf.Clamp01(1f - 0.5f * distance / config.SplashAttackRadius);
    }

    /// <summary>
    /// Estimates what a walking unit of kind walker would deal during EffectDuration, using its
    /// walkerSpell config at this spell's level. Enemies within walk distance plus attack range
    /// each get the damage of the hits that fit in the duration, capped at predicted HP. The list
    /// is empty if the walker lacks that spell.
    /// </summary>
    protected List<KeyValuePair<Attackable, float>> CalculateWalkDistanceVictims(Vector3 from, MonsterKind walker, SpellKind walkerSpell, float distanceK, bool forwardOnly = true)
    {
        var victims = new List<KeyValuePair<Attackable, float>>();
        int walkerLevel = Mathf.Max(1, config.Level);
        MonsterConfig walkerConfig = MonstersSetup.GetMonsterConfig(walker, true);
        MonsterLevelConfig walkerLevelConfig = MonstersSetup.GetMonsterLevelConfig(walker, walkerLevel);
        SpellLevelConfig attackConfig = null;
        foreach (var spellConfig in walkerConfig.SpellConfig)
        {
            if (spellConfig.SpellKind == walkerSpell)
            {
                attackConfig = SpellsSetup.GetSpellLevelConfig(walkerSpell, walker, spellConfig, walkerLevel, null);
                break;
            }
        }
        if (attackConfig == null)
        {
            return victims;
        }
        float distance = walkerLevelConfig.UnitLevelConfig.Speed * config.EffectDuration * distanceK + attackConfig.AttackRange;
        // For example, EffectDuration 6 with cooldown 1 and cast 0.5 gives 4 hits. At least one
        // hit is counted, and the cycle is floored at 0.1 s.
        float hits = Mathf.Max(1f, config.EffectDuration / Mathf.Max(0.1f, attackConfig.CooldownDelay + attackConfig.CastTime));
        float direction = player.DefaultDirection == GraphDirection.Right ? 1 : -1;
        foreach (var victim in The.Cells.GetAttackablesInRange(player.Enemies, from, distance))
        {
            if (!Attackable.IsAlive(victim) || !attackConfig.FitCategory(player, victim))
            {
                continue;
            }
            // Shift is positive in the player's default direction. With forwardOnly, victims more
            // than one attack range behind the start are skipped.
            float shift = (victim.Position.x - from.x) * direction;
            if (forwardOnly && shift < -attackConfig.AttackRange)
            {
                continue;
            }
            float damage = Mathf.Min(victim.GetPredictedHP(), attackConfig.GetDamage(victim) * hits);
            victims.Add(new KeyValuePair<Attackable, float>(victim, damage));
        }
        return victims;
    }

    /// <summary>
    /// Returns whichever of the two a single shot kills when only one can be killed, and null when
    /// both or neither can.
    /// </summary>
    protected Attackable GetCanKill(Attackable a, Attackable b)
    {
        bool aCanKill = GetDamage(a) >= a.GetPredictedHP();
        bool bCanKill = GetDamage(b) >= b.GetPredictedHP();
        if (aCanKill && !bCanKill)
        {
            return a;
        }
        if (!aCanKill && bCanKill)
        {
            return b;
        }
        return null;
    }

    protected IEnumerator StopShootingRoutine()
    {
        return StopShootingRoutine(true);
    }

    protected override void PredictTarget(Attackable someTarget)
    {
        if (!UsePrediction || someTarget == null || caster == null)
        {
            return;
        }
        UnpredictTarget(predictedTarget);
        predictedTarget = someTarget;
        predictedDamage = GetDamage(someTarget);
        someTarget.PredictHit(predictedDamage, caster);
    }

    protected override void UnpredictTarget(Attackable someTarget)
    {
        // A given target releases the prediction only if it is the one predicted; null releases
        // whatever is held.
        if (predictedTarget == null || (someTarget != null && someTarget != predictedTarget))
        {
            return;
        }
        predictedTarget.UnpredictHit(predictedDamage, caster);
        predictedTarget = null;
        predictedDamage = 0;
    }

    public override void UnpredictAllTargets()
    {
        UnpredictTarget(predictedTarget);
    }
}
