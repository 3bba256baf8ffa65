/*
 * Builds a unit on a chosen slot's MonsterSpawn. SpellAction waits frame by frame until spawn is
 * set by BuildDelegate from the selected slot, then runs the base build action and clears spawn
 * afterwards. Effect adds the monster through that stored spawn. CanBuildDelegate accepts a slot
 * only if it has a spawn that can build this kind, toggling cancels the cast, and Cancel returns
 * the UI to normal.
 */
using System.Collections;
using UnityEngine;

public class UnitBuildOnSlotSpell : UnitBuildSpell
{
    public Transform GhostPrefab;

    MonsterSpawn spawn;

    protected internal override void Effect(Vector3 effectPosition, Vector3 targetPosition, Attackable theTarget)
    {
        // AddMonster may return null, in which case monsterDelegate is not called.
        var monster = spawn.AddMonster(monsterKind, player);
        if(monster != null)
        {
            monsterDelegate(monster);
        }
    }

    protected override IEnumerator SpellAction(Attackable target)
    {
        Debug.Log("UIStatus.SelectSlot");
        while (spawn == null)
        {
            yield return null;
        }
        yield return StartCoroutine(base.SpellAction(target));
        // Cleared so the next cast waits for a new slot.
        spawn = null;
    }

    void BuildDelegate(Slot s)
    {
        spawn = s.monsterSpawn;
    }

    bool CanBuildDelegate(Slot s)
    {
        return s.monsterSpawn != null && s.monsterSpawn.CanBuild(monsterKind);
    }

    public override void ToggleCast()
    {
        Cancel();
    }

    public override void Cancel()
    {
        The.ui.uiStatus = UIStatus.Normal;
        
        
        base.Cancel();
    }
}
