/*
 * Self-heal. Effect adds AttackDamage HP to the caster at once, removes the first Acid buff, and
 * attaches a HealOverTime buff that restores EffectPower HP over EffectDuration. It can be
 * enqueued only when the queue holds at most one entry and the caster is below full health.
 */
using UnityEngine;

class Healing : Spell
{
    /// <summary>
    /// A static flag shared by all instances; it is set on every use and never cleared here.
    /// </summary>
    public static bool wereUsed = false;

    public override bool WantsTarget
    {
        get { return false; }
    }

    public override TouchInputKind RequiresTouchInput
    {
        get { return TouchInputKind.None; }
    }

    public override bool RequiresCaster
    {
        get { return false; }
    }

    public HealOverTime buffPrefab;

    protected internal override void Effect(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {
        wereUsed = true;

        // The buff is instantiated first and destroyed again if its ManualStart returns false.
        var newBuff = Object.Instantiate(buffPrefab) as HealOverTime;

        caster.AddHP(config.AttackDamage);

        // Only the first Acid buff is removed; any further Acid buffs remain.
        var aciiid = caster.buffs.GetFirstBuff(BuffType.Acid);
        if (aciiid != null)
        {
            caster.buffs.RemoveBuff(aciiid);
        }

        if (newBuff.ManualStart(config.EffectPower, config.EffectDuration, caster, BuffType.Healing))
        {
            caster.AddBuff(newBuff);
            animator.CurrentSpell(prefabConfig.SpellKind);
        }
        else
        {
            Destroy(newBuff.gameObject);
        }
    }

    public override bool CanBeTargeted(Attackable victim)
    {
        return caster.player.IsFriend(victim.player)
                && victim.HP < victim.MaxHP
                && FitCategory(victim);
    }

    internal override bool IsBetterTarget(Attackable a, Attackable b)
    {
        return a.HP < b.HP;
    }

    public override bool CheckCaster(bool isAutomatic = false)
    {
        // Casting is blocked at effectively full health: an HpPercent of 0.99995 fails the check.
        return base.CheckCaster(false)
            && caster.HpPercent < 0.9999f;
    }

    public override bool OnEnqueue(int queueSize)
    {
        // With a queue size of 2 or more, the spell is not enqueued.
        return queueSize <= 1 && CheckCaster(false);
    }

}
