/*
 * Keeps the monsters of one kind within a group and acts on them as one. A hit is applied to each
 * living member, and their damage is summed into a single number shown over the visible member.
 * Deactivation and activation pass to each monster.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MonsterStack : IEnumerable<Monster>
{
    private readonly List<Monster> monsters = new List<Monster>();

    internal MonsterGroup Group;

    public MonsterStack(MonsterGroup group)
    {
        Group = group;
    }

    public int Count
    {
        get { return monsters.Count; }
    }

    public Monster Visible
    {
        get
        {
            // Picks the first non-null active monster; failing that, the first entry, which may be
            // inactive or null; null when the list is empty.
            foreach (var monster in monsters)
            {
                if (monster != null && monster.IsActive())
                    return monster;
            }
            return monsters.Count > 0 ? monsters[0] : null;
        }
    }

    public void Add(Monster monster)
    {
        if (!monsters.Contains(monster))
            monsters.Add(monster);
        // SetGroup runs even for a monster already listed, pointing it at this group and stack
        // again.
        monster.SetGroup(Group, this);
    }

    public void Remove(Monster monster)
    {
        monsters.Remove(monster);
    }

    public void ApplyHit()
    {
        float damage = 0;
        // Loops over a copy, so changes to the list during the calls do not break the loop.
        foreach (var monster in monsters.ToArray())
        {
            if (monster != null && monster.attackable.IsAlive())
                damage += monster.attackable.ApplyHit();
        }
        var visible = Visible;
        // Totals of 0.5 or less show no text, e.g. two hits of 0.2.
        if (damage > 0.5f && visible != null && The.ui != null)
            The.ui.SpawnDamageText(damage, visible.transform.position + visible.attackable.config.HealthBarOffset);
    }

    public void Deactivate()
    {
        foreach (var monster in monsters.ToArray())
        {
            if (monster != null)
                monster.Deactivate(false);
        }
    }

    public void ActivateStackAndUnlockDeath(bool attachToGraph)
    {
        foreach (var monster in monsters.ToArray())
        {
            if (monster == null)
                continue;
            // With attachToGraph false, the monsters only get their death unlocked.
            if (attachToGraph)
                monster.Activate();
            monster.UnlockDeath();
        }
    }

    public IEnumerator<Monster> GetEnumerator()
    {
        return monsters.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
