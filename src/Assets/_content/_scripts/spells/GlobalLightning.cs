/*
 * Attack spell that runs the base attack effect and then spawns an explosion and a lightning bolt
 * at the target position. Both are parented to the target so they follow it, and both are
 * destroyed after EffectDuration. For targeting, a unit that can be killed comes first, then the
 * one closest to its graph's spawn point.
 */
using UnityEngine;

public class GlobalLightning : AttackSpell
{
    public Transform Explosion;
    public LightningBolt LightningBolt;    

    public override bool RequiresCaster
    {
        get { return false; }
    }

    protected internal override void Effect(Vector3 casterPosition, Vector3 targetPosition, Attackable target)
    {
        base.Effect(casterPosition, targetPosition, target);

		var newExplosion = Object.Instantiate(Explosion, targetPosition, Quaternion.identity) as Transform;
		// Parenting to the target's transform requires a non-null target and keeps the effect
		// moving with it.
		newExplosion.parent = target.transform;

        Destroy(newExplosion.gameObject, config.EffectDuration);

        var newLightning = Object.Instantiate(LightningBolt.transform, targetPosition, Quaternion.identity) as Transform;
        newLightning.parent = target.transform;
        var boltIns = newLightning.GetComponent<LightningBolt>();
        // The bolt is started with the target's transform and an offset of 20 on the y axis.
        boltIns.ManualStart(target.transform, new Vector3(0, 20, 0));

        Destroy(newLightning.gameObject, config.EffectDuration);
    }

    internal override bool IsBetterTarget(Attackable a, Attackable b)
    {
        var canKill = GetCanKill(a, b);
        if (canKill != null)
        {
            return canKill == a;
        }

        // Each unit is measured against its own graph's spawn point; the smaller distance wins.
        return Vector3.Distance(a.transform.position, a.graphTraveler.graph.Spawn.position)
                                < Vector3.Distance(b.transform.position, b.graphTraveler.graph.Spawn.position);
    }
}
