/*
 * A damage-over-time buff that does not stack per type. When the owner already has a buff of that
 * type, TryAdd only pushes its expiry to now plus duration, raises its rate if the new one is
 * higher, and returns false. Otherwise it network-instantiates the prefab, starts it, replicates
 * it, attaches it and registers it with the owner. Each frame, ManualUpdate deals rate × deltaTime
 * damage, capped so the owner's HpWithAccumulator stays at or above minHpLeft.
 */
using UnityEngine;

public class DamageOverTimeNonStack : Buff
{
    float damageOverTimePerSecond;
    float minHpLeft;

    public static bool TryAdd(DamageOverTimeNonStack prefab, float damagePerSecond, float minHpLeft, float duration, Attackable owner, BuffType type, PlayerClass attacker)
    {
        if (owner.buffs.HasBuff(type))
        {
            Buff buff = owner.buffs.GetFirstBuff(type);
            buff.expireTime = Time.time + duration;

            DamageOverTimeNonStack dot = (DamageOverTimeNonStack)buff;
            if (dot != null && dot.damageOverTimePerSecond < damagePerSecond)
                dot.damageOverTimePerSecond = damagePerSecond;
            return false;
        } 
        Transform buffTransform = NetworkLogic.NetworkInstantiate(prefab.transform);
        DamageOverTimeNonStack dotBuff = buffTransform.GetComponent<DamageOverTimeNonStack>();
        if (dotBuff.ManualStart(damagePerSecond, minHpLeft, duration, owner, type, attacker))
        {
            dotBuff.NetworkStart(owner, duration);
            dotBuff.FollowOwner(dotBuff.transform, owner);
            owner.AddBuff(dotBuff);
            return true;
        }
        else
        {
            NetworkLogic.NetworkDestroy(dotBuff.gameObject);
            return false;
        }
    }

    public override void DestroyBuff()
    {
        // Destroys the buff over the network at once, instead of the base class's 2-second local
        // delay.
        NetworkLogic.NetworkDestroy(gameObject);
    }

    public bool ManualStart(float damagePerSecond, float minHpLeft, float duration, Attackable owner, BuffType type, PlayerClass anEnemy)
    {
        ManualStart(owner, anEnemy);
        this.type = type;
        expireTime = duration + Time.time;
        damageOverTimePerSecond = damagePerSecond;
        this.owner = owner;
        this.minHpLeft = minHpLeft;
        return true;
    }

    internal override void ManualUpdate()
    {
        if (owner.IsAlive())
        {
            float damage = damageOverTimePerSecond * Time.deltaTime;
            if (owner.HpWithAccumulator - damage < minHpLeft)
                damage = owner.HpWithAccumulator - minHpLeft;
            if (damage > 0)
                owner.Hit(damage, DamageEffect.None, null, enemy);
        }
    }

    internal override void OnOwnerDied()
    {
        owner.buffs.RemoveBuff(this);
    }
}
