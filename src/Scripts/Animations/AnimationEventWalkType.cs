/*
 * Switches the spell effect on for spells that match the filter and remembers them; otherwise it
 * switches off the remembered spell.
 */
using UnityEngine;

public class AnimationEventWalkType : AnimationEvent
{
    private SpellKind emittingSpell;

    public override void WalkType(SpellKind spell)
    {
        if (filter == SpellKind.All || filter == spell)
        {
            emittingSpell = spell;
            SpellEffect(spell, true, null);
        }
        else
            SpellEffect(emittingSpell, false, null);
    }
}
