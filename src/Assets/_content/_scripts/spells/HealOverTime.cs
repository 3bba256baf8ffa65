/*
 * Heals the owner evenly over the buff's duration. ManualStart turns the total HP into a
 * per-second rate, and ManualUpdate adds rate × deltaTime each update while the owner is alive.
 */
using UnityEngine;

public class HealOverTime : Buff
{
    private float returnHpOverTimePerSecond;

    public bool ManualStart(float totalAddedHP, float duration, Attackable owner, BuffType type)
    {
        this.type = type;
        expireTime = duration + Time.time;

        // A zero or near-zero duration leaves the rate at 0, so no healing happens over time. For
        // example, 30 HP over 10 s gives 3 per second, which adds 0.06 HP on a 0.02 s frame.
        if (duration > float.Epsilon)
        {
            returnHpOverTimePerSecond = totalAddedHP / duration;
        }
        this.owner = owner;

        // The healing visual is pinned to the owner for the same duration.
        owner.NetworkInstatiateAndPin("BuffEffects/HealingBuffEffect", duration);
        return true;
    }

    internal override void ManualUpdate()
    {
        if(owner.IsAlive() && returnHpOverTimePerSecond > float.Epsilon)
            owner.AddHP(returnHpOverTimePerSecond * Time.deltaTime);
    }

    public override void DestroyBuff()
    {
        Destroy(gameObject, 0.1f);
    }

    internal override void OnOwnerDied()
    {
        owner.buffs.RemoveBuff(this);
    }
}
