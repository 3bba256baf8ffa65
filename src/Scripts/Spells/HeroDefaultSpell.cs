/*
 * Counts the shots needed to kill a victim: int.MaxValue for no damage, otherwise at least one.
 */
using UnityEngine;

public abstract class HeroDefaultSpell : AttackSpell
{
    public virtual int GetNeededShotCountToKill(Attackable victim)
    {
        float damage = GetDamage(victim);
        if (damage <= 0.0001f)
        {
            return int.MaxValue;
        }
        return Mathf.Max(1, Mathf.CeilToInt(victim.GetPredictedHP() / damage));
    }
}
