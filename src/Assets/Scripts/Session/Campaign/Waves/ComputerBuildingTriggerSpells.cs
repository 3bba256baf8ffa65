/*
 * Spell, spell level and owning player (Computer by default) to cast when a computer building
 * triggers, plus the building-index ranges in which the cast applies.
 */
using System.Collections.Generic;
using UnityEngine;

public class ComputerBuildingTriggerSpells : List<CBTriggerSpellCurve>
{
    public Player Player;
    public SpellKind Spell;
    public int SpellLevel;

    public ComputerBuildingTriggerSpells(SpellKind spell, int spellLevel, Player player = Player.Computer)
    {
        Spell = spell;
        SpellLevel = spellLevel;
        Player = player;
    }
}
