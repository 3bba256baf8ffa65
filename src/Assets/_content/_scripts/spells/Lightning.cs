/*
 * Default hero attack. Each SpellAction restarts a coroutine that clears the shooting animation
 * 0.2 s later. It then hits the given target, or, when there is none, asks the AI for one and
 * turns toward it until the target is within the angle or the monster starts walking. After a shot
 * the caster is slowed to 0.8 speed for the cooldown plus cast time, and this modifier is removed
 * after the cooldown if the caster still passes CheckCaster. StopShooting only re-allows the next
 * spell.
 */
using System.Collections.Generic;
using Gamelogic;
using UnityEngine;
using System.Collections;
using System;

public class Lightning : HeroDefaultSpell
{
    public override bool RequiresCaster
    {
        get { return true; }
    }

    IEnumerator StopShootingCoroutine()
    {
        yield return new WaitForSeconds(0.2f);
        if (animator != null)
        {
            animator.Shooting(animatorSpellKind, false, null);
        }
    }

    protected override void StopShooting()
    {
        spellContainer.AllowNextSpell = true;
    }

    protected override IEnumerator SpellAction(Attackable target)
    {
        // Stopping before starting keeps a single pending reset, so rapid shots push the animation
        // reset back each time.
        StopCoroutine("StopShootingCoroutine");
        StartCoroutine("StopShootingCoroutine");

        if (spellState != SpellState.Casting || caster == null)
        {
            StopShooting();
            yield break;
        }
        animator.Casting(animatorSpellKind, false);

        // A dead caster cancels the spell instead of firing.
        if (!caster.IsAlive())
        {
            Cancel();
            yield break;
        }

        if (target != null)
        {
            animator.Shooting(animatorSpellKind, true, target);
            Effect(caster.transform.position, target.transform.position, target);
        }
        else
        {
            target = caster.ai.SearchTarget(this);
            // Turning continues each frame until the target dies, comes within the angle, or the
            // monster enters its Walk state.
            while (Attackable.IsAlive(target) && !IsInAngle(target.transform) && monster.state != MonsterState.Walk)
            {
                monster.StartLookAt(target.transform.position);
                yield return null;
            }

            if (Attackable.IsAlive(target) && IsInAngle(target.transform))
            {
                animator.Shooting(animatorSpellKind, true, target);
                if (Attackable.IsAlive(target))
                {
                    Effect(caster.transform.position, target.transform.position, target);
                }
                else
                {
                    monster.StopLookAt();
                    Effect(caster.transform.position, caster.transform.position, target);
                }
            }
        }

        if (!CheckCaster(false))
        {
            yield break;
        }

        // The slow lasts the cooldown plus the cast time: a cooldown of 1 s and a cast of 0.5 s
        // give 1.5 s at 0.8 speed.
        var modifier = monster.graphTraveler.AddSpeedModifier(0.8f, config.CooldownDelay + config.CastTime);
        
        yield return StartCoroutine(DoCooldown());

        // If the caster check fails here, the modifier is left to end on its own timer.
        if (!CheckCaster(false))
        {
            yield break;
        }
        monster.graphTraveler.Speed.RemoveModifier(modifier);
    }

    public override int GetNeededShotCountToKill(Attackable victim)
    {
        // Shots needed = ceil(HP / damage): 25 HP at 10 damage takes 3 shots.
        return (int)Math.Ceiling(victim.HP / GetDamage(victim));
    }
}
