/*
 * Spell cast repeatedly as the computer main building loses health. Cast i fires once HP percent
 * reaches StartHP - DeltaHP*(i-1), lowered further by matching cast-index curves, for
 * NumberOfCasts casts.
 */
using System.Collections.Generic;
using UnityEngine;

public class ComputerMainTriggerSpells : List<CMTriggerSpellCurve>
{
    public Player Player;
    public SpellKind Spell;
    public int SpellLevel;
    public float StartHP;
    public float DeltaHP;
    public int NumberOfCasts;

    public ComputerMainTriggerSpells(SpellKind spell, int spellLevel, float startHP, float deltaHP, int numberOfCasts, Player player = Player.Computer)
    {
        Spell = spell;
        SpellLevel = spellLevel;
        Player = player;
        StartHP = startHP;
        DeltaHP = deltaHP;
        NumberOfCasts = numberOfCasts;
    }
}
