/*
 * Base for damage effects; each subclass implements Make, given a target transform and an amount
 * of HP.
 */
using UnityEngine;

public abstract class DamageEffectPrefab : Script
{
    public DamageEffect DamageEffect;

    public abstract void Make(Transform position, float hp);
}
