/*
 * Throws exactly like GrenadeSpell and only relabels the popup, showing the config's
 * EffectDuration as Duration and EffectPower as AreaOfEffect.
 */
using System.Collections.Generic;

class SmokeGrenadeSpell : GrenadeSpell
{
    public override List<KeyValuePair<string, string>> ToPopup(SpellLevelConfig currentConfig, SpellKind kind)
    {
        List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
        toList("Duration", currentConfig.EffectDuration, pairs);
        toList("AreaOfEffect", currentConfig.EffectPower, pairs);
        return pairs;
    }
}
