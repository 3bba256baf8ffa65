/*
 * Makes a hierarchy of child MobAnimators act as one animator by forwarding most commands to the
 * animators collected in ManualStart. ManualStart walks each direct child's subtree, including
 * inactive objects, and keeps only the animators whose nearest MobAnimatorSimplePassthrow ancestor
 * is this one. It starts them with this as parent and stores them. Every forwarding loop skips
 * null entries, so destroyed children are ignored. It holds no animation state of its own:
 * CurrentState is 0, and IsFading and FitsFloat return false. ManualReset empties the list, and
 * calling ManualStart again without it adds duplicates.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MobAnimatorSimplePassthrow : MobAnimator
{
    /// <summary>
    /// Stored so Reset can call FinishReset, and passed on to the children.
    /// </summary>
    protected Monster monster;
    private List<MobAnimator> childAnimators = new List<MobAnimator>();

    public override int CurrentState
    {
        get
        {
           return 0;
        }
    }

    public override void WalkType(SpellKind spell)
    {
        foreach (var ma in childAnimators)
        {
            if (ma != null)
            {
                ma.WalkType(spell);
            }
        }
    }

    public override void UnderEffect(SpellKind effect, bool isUnderEffect)
    {
        foreach (var ma in childAnimators)
        {
            if (ma != null)
            {
                ma.UnderEffect(effect, isUnderEffect);
            }
        }
    }

    public override bool SeeTarget
    {
        set
        {
            foreach (var ma in childAnimators)
            {
                if (ma != null)
                {
                    ma.SeeTarget = value;
                }
            }
        }
    }

    public override bool Walking
    {
        set
        {
            foreach (var ma in childAnimators)
            {
                if (ma != null)
                {
                    ma.Walking = value;
                }
            }
        }
    }
    public override bool Running
    {
        set
        {
            foreach (var ma in childAnimators)
            {
                if (ma != null)
                {
                    ma.Running = value;
                }
            }
        }
    }
    public override bool Idle
    {
        set
        {
            foreach (var ma in childAnimators)
            {
                if (ma != null)
                {
                    ma.Idle = value;
                }
            }
        }
    }
    public override bool Death
    {
        set
        {
            foreach (var ma in childAnimators)
            {
                if (ma != null)
                {
                    ma.Death = value;
                }
            }
        }
    }

    public override void Casting(SpellKind spell, bool isShooting)
    {
        foreach (var ma in childAnimators)
        {
            if (ma != null)
            {
                ma.Casting(spell, isShooting);
            }
        }
    }

    public override void Shooting(SpellKind spell, bool isShooting, Attackable target = null)
    {
        foreach (var ma in childAnimators)
        {
            if (ma != null)
            {
                ma.Shooting(spell, isShooting, target);
            }
        }
    }

    public override void CurrentSpell(SpellKind spell)
    {
        foreach (var ma in childAnimators)
        {
            if (ma != null)
            {
                ma.CurrentSpell(spell);
            }
        }
    }

    public void ManualReset()
    {
        childAnimators.Clear();
    }

    /// <summary>
    /// Finishes at once: it calls the monster's FinishReset directly without resetting any
    /// children, and yield break ends the coroutine in the same step.
    /// </summary>
    public override IEnumerator Reset()
    {
        if (monster != null)
        {
            monster.FinishReset();
        }
        yield break;
    }

    public override void ManualStart(Monster monster1, Attackable attackable1, MobAnimator parent1)
    {
        monster = monster1;
        parent = parent1;
        attackable = attackable1;

        // Only direct children are scanned, so an animator on this object itself is never
        // collected; passing true to GetComponentsInChildren also includes inactive objects.
        for (var j = 0; j < gameObject.transform.childCount; j++)
        {
            Transform tr = gameObject.transform.GetChild(j);
            var mAnim = tr.GetComponentsInChildren<MobAnimator>(true);
            foreach (var ma in mAnim)
            {
                // Skips animators that belong to a nested passthrow, so each animator is driven by
                // only one passthrow. For example, if child A holds passthrow P2 and animator B
                // sits below A, then P2 is added here, while B is owned by P2 and is left for P2's
                // own ManualStart.
                if (!IsOwnedByThis(ma))
                {
                    continue;
                }
                ma.ManualStart(monster, attackable, this);
                childAnimators.Add(ma);
            }
        }
    }

    /// <summary>
    /// Walks up from the animator's parent, not its own object, and decides by the nearest
    /// passthrow it finds; if there is none, it returns false.
    /// </summary>
    private bool IsOwnedByThis(MobAnimator ma)
    {
        for (var t = ma.transform.parent; t != null; t = t.parent)
        {
            var p = t.GetComponent<MobAnimatorSimplePassthrow>();
            if (p != null)
            {
                return p == this;
            }
        }
        return false;
    }

    public override void AimAt(Vector3? target)
    {
        foreach (var ma in childAnimators)
        {
            if (ma != null)
            {
                ma.AimAt(target);
            }
        }
    }
    
    public override bool IsFading()
    {
        return false;
    }
    
    public override bool FitsFloat(string paramName, float value)
    {
        return false;
    }
}
