/*
 * Sorts monsters by kind into one MonsterStack each and tracks whether the group is still alive.
 * Removing a monster drops its stack once that stack is empty, and a death that empties the group
 * clears IsActive.
 */
using System.Collections.Generic;

public class MonsterGroup
{
    private readonly Dictionary<MonsterKind, MonsterStack> stacks = new Dictionary<MonsterKind, MonsterStack>();

    public bool IsActive = true;

    public MonsterStack this[MonsterKind monsterKind]
    {
        get
        {
            MonsterStack stack;
            // Even a read creates and keeps an empty stack for that kind.
            if (!stacks.TryGetValue(monsterKind, out stack))
            {
                stack = new MonsterStack(this);
                stacks.Add(monsterKind, stack);
            }
            return stack;
        }
    }

    public void Add(Monster monster)
    {
        this[monster.MonsterKind].Add(monster);
    }

    public void Remove(Monster monster, bool detach, bool died)
    {
        MonsterStack stack;
        if (!stacks.TryGetValue(monster.MonsterKind, out stack))
            return;
        stack.Remove(monster);
        if (stack.Count == 0)
            stacks.Remove(monster.MonsterKind);
        if (detach)
            monster.SetGroup(null, null);
        // A removal without died never clears IsActive, even when it empties the group.
        if (died && stacks.Count == 0)
            IsActive = false;
    }
}
