/*
 * Spell cast at a human building's position when the running human-building index falls in any
 * contained range. The player defaults to Human.
 */
using System.Collections.Generic;
using UnityEngine;

public class HumanBuildingTriggerSpells : List<CBTriggerSpellCurve>
{
    public Player Player;
    public SpellKind Spell;
    public int SpellLevel;

    public HumanBuildingTriggerSpells(SpellKind spell, int spellLevel, Player player = Player.Human)
    {
        Spell = spell;
        SpellLevel = spellLevel;
        Player = player;
    }
}
