/*
 * Spell whose behaviour is supplied from outside through two callbacks. Effect invokes
 * EffectCallback, and OnEnqueue invokes EnqueueCallback and returns false. It takes no target,
 * needs no caster, accepts no unit as a target and allows duplicates. Both callbacks must be
 * assigned first, because invoking an unassigned delegate throws.
 */
using UnityEngine;

public class CustomSpell : Spell
{
    public delegate void Callback();

    internal Callback EffectCallback;
    public Callback EnqueueCallback;

    public override bool WantsTarget
    {
        get { return false; }
    }

    public override bool RequiresCaster
    {
        get { return false; }
    }

    public override bool CanBeTargeted(Attackable victim)
    {
        return false;
    }

    protected internal override void Effect(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {
        EffectCallback();
    }

    internal override bool IsBetterTarget(Attackable a, Attackable b)
    {
        return false;
    }

    public override bool OnEnqueue(int queueSize)
    {
        EnqueueCallback();
        return false;
    }

    public override bool AllowDuplication
    {
        get { return true; }
    }
}
