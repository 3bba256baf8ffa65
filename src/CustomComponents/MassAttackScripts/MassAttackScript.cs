/*
 * Base for spell effects that fire a number of shots after an initial delay; subclasses start
 * through ManualStart and can test victims with InRange.
 */
using UnityEngine;

public abstract class MassAttackScript : MonoBehaviour
{
    public int ShotAmount = 1;

    public float InitialDelay;

    public float DelayBetweenShots = 1f;

    public abstract void ManualStart(SpellLevelConfig config, PlayerClass player);

    protected bool InRange(SpellLevelConfig config, Attackable victim, Vector3 center)
    {
        float halfWidth = victim.config != null ? victim.config.HalfWidth : 0;
        // Compares x distance only, widened by the victim's half width: with range 4 and half
        // width 1, a victim 4.5 from the center is in range.
        return Mathf.Abs(victim.Position.x - center.x) <= config.AttackRange2 + halfWidth;
    }
}
