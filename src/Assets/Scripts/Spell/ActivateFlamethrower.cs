/*
 * Turns on a flamethrower mode for a caster that also owns a SteamShot spell. The first effect
 * starts a timer of config.Duration and hands SteamShot that duration, the per-shot resource cost
 * and this spell. While the timer runs, effects fall through to the base AttackSpell effect, and
 * Update switches the shooting animation off once it ends. SpellAction runs the effect with its
 * animation and then DoFlamethrowerCooldown. Fire burns enemies in the caster's cone, and
 * FitCategory filters targets through a working copy of the include categories that
 * SetIncludeCategory can swap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ActivateFlamethrower : AttackSpell
{
    public DamageOverTimeNonStack effectPrefab;
    public ResourceConfig shotCost;
    private Timer duration;
    private List<UnitCategory> IncludeCategory;

    public override void ManualStart(SpellContainer spellContainer, PlayerClass player, Attackable caster, MobAnimator animator)
    {
        base.ManualStart(spellContainer, player, caster, animator);
        // Copies the configured list so SetIncludeCategory can later replace it without altering
        // config.IncludeCategory.
        IncludeCategory = new List<UnitCategory>(config.IncludeCategory);
    }

    public override bool WantsTarget { get { return false; } }
    public override bool RequiresCaster { get { return true; } }

    /// <summary>
    /// Only raises the casting flag; a caster without an animator skips it.
    /// </summary>
    protected override void StartSpellAnimation()
    {
        if (animator != null)
            animator.Casting(animatorSpellKind, true);
    }


    public override SpellKind animatorSpellKind
    {
        get { return SpellKind.ActivateFlamethrower; }
    }

    private void Update()
    {
        // Nulling the timer makes this run once per activation, and a later Effect sees no timer
        // and starts a fresh activation.
        if (this.duration != null && this.duration.IsEnded() && this.animator != null)
        {
            this.duration = null;
            this.animator.Shooting(animatorSpellKind, false, null);
        }
    }

    protected internal override void Effect(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {
        // If the caster has no SteamShot, the whole effect does nothing.
        SteamShot theSpell = (SteamShot) this.caster.monster.SpellContainer.Get(SpellKind.SteamShot);
        if (!(theSpell != null))
            return;
        // Only an absent or expired timer starts a new activation; while it runs, for example when
        // called from Fire, the call deals the normal AttackSpell effect instead.
        if (this.duration == null || this.duration.IsEnded())
        {
            this.duration = new Timer(this.config.Duration);
            Debug.Log("ACTIVATE FOR " + this.config.Duration);
            theSpell.ActivateFlamethrower(this.config.Duration, this.shotCost.Resources, this);
        }
        else
            base.Effect(casterPosition, targetPosition, theTarget);
    }

    protected override IEnumerator SpellAction(Attackable target)
    {
        // Aborts if the spell left the casting state meanwhile, or if the caster was destroyed or
        // died; both paths release the predicted target and stop shooting. With a null caster
        // neither check applies and the effect uses Vector3.zero as the caster position.
        if (spellState != SpellState.Casting && caster != null)
        {
            UnpredictTarget(target);
            StopShooting();
            yield break;
        }
        if (caster != null && (caster.gameObject == null || !caster.IsAlive()))
        {
            UnpredictTarget(target);
            StopShooting();
            yield break;
        }
        DoEffectWithAnimation(target, caster != null ? this.caster.transform.position : Vector3.zero,
            target != null ? target.Position : Vector3.zero);
        if (caster != null)
            prefabConfig.attackSound.Play(this.caster.transform.position);
        yield return StartCoroutine(DoFlamethrowerCooldown());
    }
    /// <summary>
    /// Cooldown is counted from CastTimeEnded, falling back to now. Example: CastTimeEnded 10,
    /// cooldown 3 and Time.time 11 give next 13, a visual cooldown of 2 and a 2-second wait; if the
    /// cast ended long enough ago, the wait is skipped. AllowNextSpell is set before waiting, so
    /// the container may start other spells during this cooldown, and the state returns to Idle
    /// only if IsIdle agrees at the end.
    /// </summary>
    protected IEnumerator DoFlamethrowerCooldown(float? cooldown = null, bool withGlobalCooldown = true, bool actionEndedOk = true)
    {
        CastCount++;
        if (cooldown == null)
            cooldown = config.CooldownDelay;
        if (!CastTimeEnded.HasValue)
            CastTimeEnded = Time.time;

        spellState = SpellState.Cooldown;

        float next = CastTimeEnded.Value + cooldown.Value;
        DelayTillNextAttack = next;
        VisualCooldownSize = next - Time.time;
        spellContainer.AllowNextSpell = true;
        var leftCooldown = next - Time.time;
        if (leftCooldown > 0.0001f)
            yield return new WaitForSeconds(leftCooldown);
        CastTimeEnded = null;
        if (IsIdle())
            spellState = SpellState.Idle;
    }

    internal void Fire()
    {
                // Burns enemies within AttackRange that pass the targeting, range and facing-angle
                // checks. Damage is EffectPower scaled by the category bonus, which defaults to 1:
                // EffectPower 10 with a 1.5 bonus gives 15. Effect runs only when TryAdd reports
                // that the burn was applied.
                List<Attackable> hits = The.Cells.GetEnemiesInRange(caster, config.AttackRange);
                foreach (var attackable in hits)
                {
                    if (CanBeTargeted(attackable) && IsInRange(attackable, 0, 1) && IsInAngle(attackable.transform))
                    {
                        var damage = config.EffectPower * config.DamageKoef.GetBonus(attackable.Category, 1f);
                        if (DamageOverTimeNonStack.TryAdd(effectPrefab, damage, 0, config.EffectDuration, attackable, BuffType.Burning, caster.player))
                            Effect(caster.Position, attackable.Position, attackable);
                    }
                }
    }

    internal override bool IsBetterTarget(Attackable a, Attackable b)
    {
        return DefaultIsBetterTarget(a, b);
    }
    public void SetIncludeCategory(List<UnitCategory> newIncludeCategory)
    {
        this.IncludeCategory = newIncludeCategory;
    }

    /// <summary>
    /// Rejects friendly units for enemy-only spells unless FriendlyFire is set. Any excluded
    /// category rejects the unit before the include list is checked, and a unit matching no include
    /// category, or facing an empty list, is rejected. A unit without a config throws.
    /// </summary>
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

    public override List<KeyValuePair<string, string>> ToPopup(SpellLevelConfig currentConfig, SpellKind kind)
    {
        List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
        toList("Duration", currentConfig.Duration, pairs);
        // DPS shows EffectPower, the same value Fire uses as burn damage.
        toList("DPS", currentConfig.EffectPower, pairs);
        toList("AttackDamage", currentConfig.AttackDamage, pairs);
        toList("BurningTime", currentConfig.EffectDuration, pairs);
        return pairs;
    }
}
