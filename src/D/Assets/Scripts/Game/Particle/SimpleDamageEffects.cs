/*
 * A damage effect that emits a fixed count of particles from its own particle system and ignores
 * both arguments.
 */
using UnityEngine;

internal class SimpleDamageEffects : DamageEffectPrefab
{
    public int count;

    public override void Make(Transform position, float hp)
    {
        particleSystem.Emit(count);
    }
}
