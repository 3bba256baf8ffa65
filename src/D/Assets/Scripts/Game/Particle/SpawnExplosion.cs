/*
 * A damage effect that spawns the explosion prefab at the target's position with no rotation and
 * ignores hp.
 */
using UnityEngine;

public class SpawnExplosionDamageEffect : DamageEffectPrefab
{
    public Transform explosion;

    public override void Make(Transform position, float hp)
    {
        Instantiate(explosion, position.position, Quaternion.identity);
    }
}
