/*
 * Holds one owner's buffs in a list, plus an index by BuffType whose lists are removed once empty,
 * so HasBuff only needs a key check. Update ticks each buff, then removes the expired ones after
 * the loop, because removal edits the list being looped over. RemoveBuff takes a buff out of both
 * structures and then calls its DestroyBuff. OnAttacked lets the first buff that claims the damage
 * set it.
 */
using System.Collections.Generic;

public class BuffContainer
{
    internal List<Buff> buffs = new List<Buff>();
    internal Dictionary<BuffType, List<Buff>> buffIndex = new Dictionary<BuffType, List<Buff>>();


    public void Add(Buff value)
    {
        buffs.Add(value);
        List<Buff> buffList;
        if (!buffIndex.ContainsKey(value.type))
        {
            buffList = new List<Buff>();
            buffIndex[value.type] = buffList;
        }
        else
        {
            buffList = buffIndex[value.type];
        }
        buffList.Add(value);
    }

    public bool HasBuff(BuffType type)
    {
        if (buffIndex.ContainsKey(type))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the earliest added buff of that type that is still present, or null.
    /// </summary>
    public Buff GetFirstBuff(BuffType type)
    {
        if (buffIndex.ContainsKey(type))
        {
            return buffIndex[type][0];
        }
        return null;
    }

    internal void Update()
    {
        List<Buff> buffCollection = null;
        foreach(var buff in buffs)
        {
            buff.ManualUpdate();
            if (buff.IsExpired())
            {
                if (buffCollection == null)
                    buffCollection = new List<Buff>();
                buff.OnExpired();
                buffCollection.Add(buff);
            }
        }

        // Removal is deferred until the loop over buffs has finished.
        if (buffCollection != null)
            foreach (Buff buff in buffCollection)
                RemoveBuff(buff);
    }

    public void Died()
    {
        // Loops over a copy because each OnOwnerDied may remove its buff from the list.
        List<Buff> buffCollection = new List<Buff>(buffs);
        foreach (Buff buff in buffCollection)
        {
            buff.OnOwnerDied();
        }
    }

    public void RemoveBuff(BuffType buffType)
    {
        List<Buff> buffsToRemove = null;
        foreach (Buff buff in buffs)
        {
            if (buff.type == buffType)
            {
                if (buffsToRemove == null)
                    buffsToRemove = new List<Buff>();
                buffsToRemove.Add(buff);
            }
        }
        if (buffsToRemove != null)
        {
            foreach (Buff buff in buffsToRemove)
            {
                RemoveBuff(buff);
            }
        }
    }

    public void RemoveBuff(Buff buff)
    {
        buffs.Remove(buff);
        // The buff must still be in the container; the Dictionary indexer throws for a type with
        // no entry.
        List<Buff> buffList = buffIndex[buff.type];
        buffList.Remove(buff);
        if (buffList.Count == 0)
        {
            buffIndex.Remove(buff.type);
        }
        buff.DestroyBuff();
    }

    public void OnAttack()
    {
        foreach (Buff buff in buffs)
        {
            buff.OnAttack();
        }
    }

    /// <summary>
    /// The first buff that returns true decides the damage and the rest are not asked; if none
    /// does, the damage is returned unchanged.
    /// </summary>
    public float OnAttacked(float damage)
    {
        float updatedDamage;
        foreach (var item in buffs)
        {
            if (item.OnAttacked(damage, out updatedDamage))
            {
                return updatedDamage;
            }
        }
        return damage;
    }
}
