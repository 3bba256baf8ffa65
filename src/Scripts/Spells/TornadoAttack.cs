/*
 * Attack done by the tornado unit: it captures the whole stack of the target's kind in the
 * target's group, turns those units into flyers and spins them with the tornado, then drops or
 * flings them when cancelled. victims maps each captured stack to a vector that starts at zero and
 * is handed to RotateStack, and CancelVictim reads its x as a sideways offset. allVictims holds
 * every captured monster so none is taken twice. Cancel releases each stack, drops any leftover
 * monsters one by one, then empties both collections.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

class TornadoAttack : Spell
{
    Dictionary<MonsterStack, Vector3> victims = new Dictionary<MonsterStack,Vector3>();
    HashSet<Monster> allVictims = new HashSet<Monster>();

    public override bool WantsTarget
    {
        get
        {
            return true;
        }
    }

    public override bool RequiresCaster
    {
        get { return true; }
    }

    public override bool CanBeTargeted(Attackable victim)
    {
        // Needs a monster in an active group that is not already captured, is not the tornado
        // itself and fits the spell's categories.
        return victim.monster != null && FitCategory(victim) && !allVictims.Contains(victim.monster) && victim.monster.Group != null && victim.monster.Group.IsActive && victim != caster;
    }

    /// <summary>
    /// Empty on purpose; all the work is done in SpellAction.
    /// </summary>
    protected internal override void Effect(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {
        
    }

    protected override IEnumerator SpellAction(Attackable target)
    {
        var oldGroup = target.monster.Group;
        var stack = oldGroup[target.monster.MonsterKind];
        // Meeting a stack that is already captured cancels the whole spell and releases every
        // captured unit.
        if(victims.ContainsKey(stack))
        {
            Cancel(); 
            yield break;
        }

        victims.Add(stack, Vector3.zero);
        foreach (var m in stack)
        {
            allVictims.Add(m);
            foreach(var monsterInStack in stack)
            {
                // Ground units become flying for the duration of the capture; Cancel restores them
                // with RestoreCategory.
                monsterInStack.attackable.ChangeUnitCategory(UnitCategory.Ground, UnitCategory.Flying);
            }
        }

        stack.Visible.animator.UnderEffect(animatorSpellKind, true);
        stack.Visible.RotateStack(caster, victims);

        StartCoroutine(StopShootingRoutine(true));
        // Set to idle with the next-attack time at now, instead of running a cooldown.
        spellState = SpellState.Idle;
        DelayTillNextAttack = Time.time;
    }

    internal override bool IsBetterTarget(Attackable a, Attackable b)
    {
        return true;
    }

    public override void Cancel()
    {
        base.Cancel();
        foreach(var stackVictim in victims)
        {
            var stack = stackVictim.Key;
            var visible = stack.Visible;
            // Stacks that are now empty are skipped.
            if (stack.Count == 0)
                continue;
            foreach(var victim in stack)
            {
                victim.attackable.RestoreCategory();
                // Removed here so the later loop only handles monsters that are no longer in any
                // tracked stack.
                allVictims.Remove(victim);
            }
            CancelVictim(stack, visible, stackVictim);
        }
        // Leftovers are dropped at the nearest graph position without damage, have death unlocked,
        // and get an AI hit of 0.
        foreach(var m in allVictims)
        {
            if (m != null)
            {
                var pos = m.graphTraveler.graph.GetNearestPosition(m.transform.position, m.attackable.player.DefaultDirection);
                m.Drop(pos.GetGraphPosition() + m.graphTraveler.offset, 0, config.DamageEffects, true);
                m.animator.UnderEffect(animatorSpellKind, false);
                m.UnlockDeath();
                m.ai.OnHit(0);
            }
        }
        victims.Clear();
        allVictims.Clear();
    }

    void CancelVictim(MonsterStack stack, Monster victim, KeyValuePair<MonsterStack, Vector3> s)
    {
        victim.animator.UnderEffect(animatorSpellKind, false);
        victim.ActivateStackAndRPC(false);

        // Height of the victim above the caster, minus its own graph offset. When it is positive
        // the drop time comes from Utils.GetDropTime; otherwise -startHight is used as the time.
        var startHight = victim.transform.position.y - caster.transform.position.y - victim.graphTraveler.offset.y;
        var dropTime = startHight > 0 ? Utils.GetDropTime(startHight) : -startHight;


        var offset = s.Value;
        offset.z = 0;
        offset.y = 0; 
        // The landing x is the current x plus dropTime × offset.x, so 0.5 s at an x of 4 lands 2
        // units further; y and z come from the caster.
        var endPos = new Vector3(victim.transform.position.x + dropTime * offset.x, caster.transform.position.y, caster.transform.position.z);
        var nextGraphPos = s.Key.Visible.graphTraveler.graph.GetNearestPosition(endPos, victim.attackable.player.DefaultDirection);

        // Units above the caster fall with AttackDamage; units at or below fly to the point at
        // their own speed and take no damage.
        if (startHight > 0)
        {
            foreach (var currVictim in stack)
            {
                currVictim.Drop(nextGraphPos.GetGraphPosition() + victim.graphTraveler.offset, config.AttackDamage, config.DamageEffects, true);
            }
        }
        else
        {
            foreach (var currVictim in stack)
            {
                currVictim.FlyTo(nextGraphPos.GetGraphPosition() + victim.graphTraveler.offset, offset, currVictim.config.UnitLevelConfig.Speed, true);
            }
        }
    }
}
