/*
 * Makes the player's own non-hero monsters near the caster follow it for config.Duration, hasting
 * each one as it joins. SpellAction starts the cooldown at once, then polls the front and back
 * ranges about every 0.1 s, scaled by QualityDetection.DelayScale. New followers go into a list
 * that prevents repeat buffs. Losing the caster, the end of the duration and Cancel all release
 * every follower through Unfollow.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FollowSpell : Spell
{
    public HasteBuf HasteBufPrefab;
    private List<Monster> followers = new List<Monster>();

    public override bool WantsTarget { get { return false; } }
    public override bool RequiresCaster { get { return true; } }

    public override bool CanBeTargeted(Attackable victim)
    {
        return Attackable.IsAlive(victim)
            && victim.player == player
            && FitCategory(victim)
            && victim.monster != null
            && !victim.monster.IsHero;
    }

    /// <summary>
    /// No per-target effect; all the work happens in SpellAction.
    /// </summary>
    protected internal override void Effect(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {
    }

    internal override bool IsBetterTarget(Attackable a, Attackable b)
    {
        return true;
    }

    protected override IEnumerator SpellAction(Attackable target)
    {
        // The cooldown runs alongside the follow window rather than after it.
        StartCoroutine(DoCooldown());
        Timer t = new Timer(config.Duration);
        while (!t.IsEnded())
        {
            // A lost or dead caster ends the spell early and still releases the followers.
            if (!CheckCaster(false))
            {
                Unfollow();
                yield break;
            }
            List<Attackable> attackablesInRangeFrontBack = new List<Attackable>(The.Cells.GetAttackablesInRangeFrontBack(player.player, caster, config.AttackRange, config.AttackRange2));
            foreach (Attackable victim in attackablesInRangeFrontBack)
            {
                Monster m = victim.monster;
                // Each monster joins only once; the Contains check prevents a second Follow call
                // and a second haste buff.
                if (m != null && CanBeTargeted(victim) && IsInRangeAndVision(victim) && !followers.Contains(m))
                {
                    followers.Add(m);
                    m.Follow(caster.graphTraveler, config.Special1);
                    if (m.animator != null)
                        m.animator.Running = true;
                    Transform buffTransform = Instantiate(HasteBufPrefab.transform) as Transform;
                    HasteBuf buff = buffTransform.GetComponent<HasteBuf>();
                    // Haste lasts config.Duration from the moment this unit joined, so for late
                    // joiners it outlasts the follow window.
                    buff.ManualStart(config.EffectPower, config.Duration, victim, BuffType.Haste, caster.player);
                    victim.AddBuff(buff);
                }
                // Yields one frame per candidate, spreading the work across frames.
                yield return null;
            }
            yield return new WaitForSeconds(QualityDetection.DelayScale * 0.1f);
        }
        Unfollow();
    }

    public override void Cancel()
    {
        Unfollow();
        base.Cancel();
    }

    private void Unfollow()
    {
        foreach (Monster monster in followers)
        {
            // Unity's null check skips followers destroyed during the window.
            if (monster != null)
            {
                if (monster.animator != null)
                    monster.animator.Running = false;
                monster.Unfollow();
            }
        }
        followers.Clear();
    }

    public override List<KeyValuePair<string, string>> ToPopup(SpellLevelConfig currentConfig, SpellKind kind)
    {
        List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
        toList("Duration", currentConfig.Duration, pairs);
        toList("AccelerationPower", currentConfig.EffectPower, pairs);
        return pairs;
    }
}
