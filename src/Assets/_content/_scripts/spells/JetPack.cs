/*
 * Toggled flight ability for the caster. The first cast lifts the caster, clears Frozen, switches
 * its category from Ground to Flying, starts a cooldown and runs FlyAndLand. A cast while already
 * flying only sets forceStop, which ends the flight loop. FlyAndLand locks death, raises speed by
 * Special1, points the flamethrower at flying units, and applies non-stacking burning to enemies
 * in range until the duration ends, the caster dies or a stop is requested. It then restores
 * speed, lands and runs the full cooldown. Land reverses the category, unlocks death, drops a dead
 * caster from where it flew, and rechecks dropped loot.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class JetPack : Spell
{
    public DamageOverTimeNonStack effectPrefab;
    /// <summary>
    /// Found lazily in UpdateFlamethrower and cached once found.
    /// </summary>
    private ActivateFlamethrower flamethrower;
    /// <summary>
    /// True between LockDeath in FlyAndLand and the first Land call. Both Cancel and FlyAndLand
    /// call Land, and this flag makes landing and death unlocking run only once per flight.
    /// </summary>
    private bool locked;
    private bool flying;
    private bool forceStop;

    private void UpdateFlamethrower(bool fly)
    {
        if (flamethrower == null && Attackable.IsAlive(caster))
        {
            // Only an exact ActivateFlamethrower type matches, not subclasses; the last match
            // found is kept.
            foreach (var spell in caster.monster.SpellContainer.allSpells)
            {
                if (spell.GetType() == typeof(ActivateFlamethrower))
                {
                    flamethrower = (ActivateFlamethrower)spell;
                }
            }
        }

        if(flamethrower == null)
            return;

        // The flamethrower's included category follows the flight state: Flying while airborne,
        // Ground afterwards.
        if(fly)
            flamethrower.SetIncludeCategory(new List<UnitCategory>{UnitCategory.Flying});
        else
            flamethrower.SetIncludeCategory(new List<UnitCategory>{UnitCategory.Ground});
    }

    public override bool WantsTarget
    {
        get { return false; }
    }

    public override bool RequiresCaster
    {
        get { return true; }
    }

    public override bool CanBeTargeted(Attackable victim)
    {
        return player.IsEnemy(victim.player) && FitCategory(victim);
    }

    protected override IEnumerator SpellAction(Attackable target)
    {
        // With a caster present, the action aborts unless the spell is still casting.
        if (spellState != SpellState.Casting && caster != null)
        {
            UnpredictTarget(target);
            StopShooting();
            yield break;
        }

        if (caster != null)
        {
            if (caster.gameObject == null || !caster.IsAlive())
            {
                UnpredictTarget(target);
                StopShooting();
                yield break;
            }
        }

        // Without a caster or target, the positions fall back to Vector3.zero.
        DoEffectWithAnimation(target, caster != null ? caster.transform.position : Vector3.zero, target != null ? target.Position : Vector3.zero);

        if (caster != null)
        {
            prefabConfig.attackSound.Play(caster.transform.position);
        }
    }

    protected internal override void Effect(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {
        // A second activation during flight only requests a stop; FlyAndLand notices it on its
        // next tick.
        if (flying)
        {
            forceStop = true;
            return;
        }

        flying = true;

        caster.graphTraveler.Fly(2, 1);

        caster.buffs.RemoveBuff(BuffType.Frozen);
        caster.ChangeUnitCategory(UnitCategory.Ground, UnitCategory.Flying);
        animator.WalkType(animatorSpellKind);
        // This cooldown runs alongside the flight; the full DoCooldown follows only after
        // FlyAndLand ends.
        StartCoroutine(DoCooldown(1, true, true));
        // Clearing forceStop before the loop starts discards any stop request left over from
        // earlier.
        forceStop = false;
        StartCoroutine(FlyAndLand(config.Duration));        
    }

    public override void Cancel()
    {
        base.Cancel();
        // After a normal landing, locked is already false, so this Land call only clears flying
        // and rechecks loot.
        StartCoroutine(Land());
    }

    public override void CancelRemove()
    {
        if (animator != null)
        {
            animator.WalkType(SpellKind.None);
        }
    }

    private IEnumerator Land()
    {       
        if (locked)
        {            
            locked = false;
            // The caster is held in a local variable because the coroutine waits 2 seconds before
            // continuing.
            var realCaster = caster;
            if (realCaster != null)
            {
                if (realCaster.IsAlive())
                {
                    realCaster.graphTraveler.Land(2, 1);
                    yield return new WaitForSeconds(2);
                    if (animator != null)
                    {
                        animator.WalkType(SpellKind.None);
                    }
                }
                else
                {
                    // A dead caster is not landed. Its traveler is disabled and the monster is
                    // dropped at its graph position plus the horizontal offset and current
                    // velocity.
                    realCaster.graphTraveler.enabled = false;
                    animator.WalkType(SpellKind.None);
                    var whereToDrop = new Vector3(realCaster.graphTraveler.offset.x, 0, realCaster.graphTraveler.offset.z)
                                + realCaster.graphTraveler.graphPosition.GetGraphPosition();
                    realCaster.monster.Drop(whereToDrop + realCaster.graphTraveler.GetVelocity(), 0, DamageEffect.None);
                }
                if (realCaster != null)
                {
                    realCaster.ChangeUnitCategory(UnitCategory.Flying, UnitCategory.Ground);
                    realCaster.monster.UnlockDeath();
                }
            }
        }

        // Every AbstractDroppedResource in the scene is rechecked, whether or not a landing
        // happened.
        var lootList = (AbstractDroppedResource[])FindObjectsOfType(typeof(AbstractDroppedResource));
        foreach (var resource in lootList)
        {
            resource.CheckCollected();
        }
        flying = false;
    }

    private IEnumerator FlyAndLand(float effectDuration)
    {
        // Death stays locked for the whole flight; Land unlocks it. caster.monster is used here
        // before the null check below.
        caster.monster.LockDeath();

        locked = true;
        var timer = new Timer(effectDuration);

        if(caster != null && caster.monster != null)
            OnStartFly();

        // There is a 0.1 s delay before the first burn tick.
        yield return new WaitForSeconds(0.1f);

        while (!timer.IsEnded() && (Attackable.IsAlive(caster) && !forceStop) )
        {            
            var otherUnits = The.Cells.GetEnemiesInRange(caster, config.AttackRange);
            foreach (var otherMob in otherUnits)
            {
                if (CanBeTargeted(otherMob) && IsInRange(otherMob, 0f, 1))
                {
                    // Wooden units burn indefinitely; all others burn for EffectDuration.
                    var fireDuration = otherMob.HasCategory(UnitCategory.Wooden) ? float.PositiveInfinity : config.EffectDuration;
                    DamageOverTimeNonStack.TryAdd(effectPrefab, config.AttackDamage, 0, fireDuration, otherMob, BuffType.Burning, caster.player);
                }                
            }
            // The tick is scaled by DelayScale: a scale of 2 gives 0.2 s between ticks.
            yield return new WaitForSeconds(QualityDetection.DelayScale * 0.1f);
        }

        // forceStop is cleared so the next flight starts without a pending stop.
        forceStop = false;

        OnEndFly();

        StartCoroutine(Land());
        // Land is started without waiting, so landing and the full cooldown run at the same time.
        yield return StartCoroutine(DoCooldown());
    }
    private void OnStartFly()
    {
        // Speed is raised additively by Special1. OnEndFly resets it to the configured Speed
        // rather than subtracting, so other speed changes made during flight are overwritten.
        caster.monster.graphTraveler.SetSpeed(caster.monster.graphTraveler.GetSpeed() + config.Special1);
        UpdateFlamethrower(true);
    }

    private void OnEndFly()
    {
        if (Attackable.IsAlive(caster))
        {
            caster.monster.graphTraveler.SetSpeed(caster.config.Speed);
        }
        UpdateFlamethrower(false);
    }

    internal override bool IsBetterTarget(Attackable a, Attackable b)
    {
        // Every pair compares as better, so no target is preferred over another.
        return true;
    }

    public override List<KeyValuePair<string, string>> ToPopup(SpellLevelConfig currentConfig, SpellKind kind)
    {
        var result = new List<KeyValuePair<string, string>>();
        toList("Duration", currentConfig.Duration, result);
        toList("UnitSpeed", (currentConfig.Special1), result);
        toList("DPS", (currentConfig.AttackDamage), result);
        toList("BurningTime", (currentConfig.EffectDuration), result);
        return result;
    }

    public override KeyValuePair<string, string> GetPopupParam(SpellParamKind spellParamKind, float value)
    {
        switch (spellParamKind)
        {
            case SpellParamKind.Duration:
                return new KeyValuePair<string,string>("Duration", value.NormSigned());

            case SpellParamKind.Special1:
                return new KeyValuePair<string, string>("UnitSpeed", value.NormSigned());

            case SpellParamKind.AttackDamage:
                return new KeyValuePair<string, string>("DPS", value.NormSigned());

            case SpellParamKind.EffectDuration:
                return new KeyValuePair<string, string>("BurningTime", value.NormSigned());
        }
        // Param kinds not handled above fall back to the base popup.
        return base.GetPopupParam(spellParamKind, value);
    }
}
