/*
 * The lightning ball's normal attack: it prefers targets by CompareByDistance and leaves Effect
 * entirely to NormalAttack.
 */
using UnityEngine;

public class LightningBallAttack: NormalAttack
{
    public Transform boltPrefab;

    internal override bool IsBetterTarget(Attackable a, Attackable b)
    {
        return CompareByDistance(a, b);
    }

    protected internal override void Effect(Vector3 effectPosition, Vector3 victimPosition, Attackable theTarget)
    {
        base.Effect(effectPosition, victimPosition, theTarget);
    }    
}
