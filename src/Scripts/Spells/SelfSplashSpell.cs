/*
 * Splash attack centred on the caster: Effect swaps the target position for caster.Position before
 * running the shared attack effect, so it needs a caster.
 */
using UnityEngine;

class SelfSplashSpell : AttackSpell
{
    public override bool RequiresCaster
    {
        get { return true; }
    }

    protected internal override void Effect(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {
        base.Effect(casterPosition, caster.Position, theTarget);
    }
}
