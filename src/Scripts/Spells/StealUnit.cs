/*
 * Targeted, casterless attack chosen by touching a unit. The victim plays the under-effect
 * animation, its AI is disabled, its movement stops, and it flies off and is destroyed when the
 * flight ends. The shared attack effect then runs on the same target.
 */
using UnityEngine;

public class StealUnit : AttackSpell
{
    public override bool WantsTarget
    {
        get { return true; }
    }

    public override TouchInputKind RequiresTouchInput
    {
        get { return TouchInputKind.Attackable; }
    }

    public override bool RequiresCaster
    {
        get { return false; }
    }

    protected internal override void Effect(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {
        theTarget.monster.animator.UnderEffect(animatorSpellKind, true);
        theTarget.ai.Disable();
        theTarget.graphTraveler.StopMove();
        // The lambda destroys the monster only after FlyAndDelegate finishes the flight.
        theTarget.graphTraveler.FlyAndDelegate(1, 3, () => theTarget.monster.Destroy());
        base.Effect(casterPosition, targetPosition, theTarget);
    }
}
