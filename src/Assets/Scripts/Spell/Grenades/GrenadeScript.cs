/*
 * When the grenade lands, deals splash damage around it to units that the config's FitCategory
 * accepts for the caster player.
 */
using UnityEngine;

public class GrenadeScript : AbstractGrenadeScript
{
    protected override void Effect(SpellLevelConfig config, PlayerClass casterPlayer)
    {
        AttackSpell.EffectSplash(transform.position, Quaternion.identity, null, config, null, casterPlayer, target => config.FitCategory(casterPlayer, target));
    }
}
