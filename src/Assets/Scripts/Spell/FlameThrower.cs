/*
 * Toggle-style flamethrower. A cast made while expireTimer has ended opens a burning window of
 * config.Duration and schedules the cooldown for the window's end, and each cast inside the window
 * burns enemies in front of the caster. CastCost follows the same switch: it charges the base cost
 * to open the window and shotCost for each shot inside it. GetVictims mirrors the shot's
 * targeting. Both branches leave the spell Idle with DelayTillNextAttack set to now, so the next
 * cast may come at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class FlameThrower : AttackSpell
{
    public DamageOverTimeNonStack effectPrefab;
    public ResourceConfig shotCost;
    private GameResources shotCostResources;
    private List<UnitCategory> IncludeCategory;
    /// <summary>
    /// Decides which branch SpellAction and CastCost take; each activation replaces it with a new
    /// timer.
    /// </summary>
    private Timer expireTimer = new Timer();

    public override void ManualStart(SpellContainer spellContainer, PlayerClass player, Attackable caster, MobAnimator animator)
    {
        base.ManualStart(spellContainer, player, caster, animator);
        IncludeCategory = new List<UnitCategory>(config.IncludeCategory);
        shotCostResources = shotCost.Resources;
    }

    public override TouchInputKind RequiresTouchInput { get { return TouchInputKind.None; } }
    public override bool RequiresCaster { get { return true; } }
    public override bool WantsTarget { get { return false; } }

    protected override IEnumerator SpellAction(Attackable target)
    {
        if (expireTimer.IsEnded())
        {
            // Activation branch: it reports stage 0 and fires no flames yet.
            if (listener != null)
                listener.SetSpellStage(0);
            animator.Shooting(animatorSpellKind, false, null);
            expireTimer = new Timer(config.Duration);
            // Invoke looks the method up by its string name, so the name must match
            // FlameThrowerCooldown; the cooldown starts only when the window is over.
            Invoke("FlameThrowerCooldown", config.Duration);
            yield return StartCoroutine(StopShootingRoutine(false));
            spellState = SpellState.Idle;
            // Setting the delay to now instead of waiting out a cooldown lets shots follow
            // immediately inside the window.
            DelayTillNextAttack = Time.time;
            yield break;
        }
        else
        {

            if (listener != null)
                listener.SetSpellStage(1);
            animator.Shooting(animatorSpellKind, true, null);
            List<Attackable> hits = The.Cells.GetEnemiesInRange(caster, config.AttackRange);
            foreach (var attackable in hits)
            {
                // Uses the same cone filter as GetVictims. Damage is EffectPower times the
                // category bonus, so 8 with a 1.25 bonus gives 10, and Effect runs only when
                // TryAdd applies the burn.
                if (CanBeTargeted(attackable) && IsInRange(attackable, 0, 1) && IsInAngle(attackable.transform))
                {
                    var damage = config.EffectPower*config.DamageKoef.GetBonus(attackable.Category, 1f);
                    if (DamageOverTimeNonStack.TryAdd(effectPrefab, damage, 0, config.EffectDuration, attackable, BuffType.Burning, caster.player))
                        Effect(caster.Position, attackable.Position, attackable);
                }
            }
            animator.Shooting(animatorSpellKind, false, null);

            yield return StartCoroutine(StopShootingRoutine(false));
            spellState = SpellState.Idle;
            DelayTillNextAttack = Time.time;
        }
    }

    private void FlameThrowerCooldown()
    {
        StartCoroutine(DoCooldown());
    }

    /// <summary>
    /// Builds a list of each enemy the shot would burn, paired with its damage; targets that
    /// already have a Burning buff are left out.
    /// </summary>
    public override List<KeyValuePair<Attackable, float>> GetVictims(Vector3 casterPosition, Vector3 targetPosition,
        Attackable theTarget)
    {
        var result = new List<KeyValuePair<Attackable, float>>();
        List<Attackable> hits = The.Cells.GetEnemiesInRange(caster, config.AttackRange);

        foreach (var attackable in hits)
        {
            if (CanBeTargeted(attackable) && IsInRange(attackable, 0, 1) && IsInAngle(attackable.transform))
            {
                var damage = config.EffectPower * config.DamageKoef.GetBonus(attackable.Category, 1f);
                if (!attackable.buffs.HasBuff(BuffType.Burning))
                    result.Add(new KeyValuePair<Attackable, float>(attackable, damage));
            }
        }
        return result;
    }

    public void SetIncludeCategory(List<UnitCategory> newIncludeCategory)
    {
        this.IncludeCategory = newIncludeCategory;
    }

    public override bool FitCategory(Attackable otherMob)
    {
        if (otherMob.config == null)
            throw new Exception("U moba " + otherMob.name + " netu configa!");
        if (config.Kind == SpellTarget.OnEnemy && !this.config.FriendlyFire && player.IsFriend(otherMob.player))
            return false;
        if (this.config.ExcludeCategory != null)
        {
            foreach (UnitCategory category in this.config.ExcludeCategory)
                if (otherMob.HasCategory(category))
                    return false;
        }
        foreach (UnitCategory category in IncludeCategory)
            if (otherMob.HasCategory(category))
                return true;
        return false;
    }

    public override GameResources CastCost
    {
        // With the timer ended, the activation costs base.CastCost; inside the window each shot
        // costs shotCost, which was read once in ManualStart.
        get { return expireTimer.IsEnded() ? base.CastCost : shotCostResources; }
    }

    public override List<KeyValuePair<string, string>> ToPopup(SpellLevelConfig currentConfig, SpellKind kind)
    {
        List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
        toList("Duration", currentConfig.Duration, pairs);
        return pairs;
    }
}
