/*
 * A spell that takes no target and needs no caster; its effect sets the owning player's vision to
 * the x position of that player's default target node.
 */
using UnityEngine;

class Explore : Spell {
    public override bool WantsTarget {
        get { return false; }
    }

    public override bool RequiresCaster {
        get { return false; }
    }

    public override bool CanBeTargeted(Attackable victim) {
        return false;
    }

    protected internal override void Effect(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget) {
        player.Vision.SetVision(player.DefaultTarget.transform.position.x);
    }

    internal override bool IsBetterTarget(Attackable a, Attackable b) {
        return false;
    }
}
