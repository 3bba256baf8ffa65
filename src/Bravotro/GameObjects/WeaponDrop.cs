/*
 * A spell pickup lying on the graph: when the hero walks over it, the local player unlocks and
 * researches the spell, the pickup destroys itself, and it reports Destroyed so the walker removes
 * it from its edge.
 */
using UnityEngine;

public class WeaponDrop : GraphObject
{
    public SpellKind spell;

    public override WalkResult OnWalked (GraphTraveler walker)
    {
        // Non-hero walkers pass over it and it stays where it is.
        if(walker.monster.IsHero)
        {
            The.Players.Local.sessionPlayer.UnlockSpellRaw(spell);
            The.Players.Local.UnlockSpellForScene(spell,1);
            The.Players.Local.ResearchSpell(spell,false);
            GameObject.Destroy(gameObject);
            return WalkResult.Destroyed;
        }
        return WalkResult.None;
    }

    public override GraphPosition GraphPosition {get;set;}

    public void ManualStart(GraphPosition graphPosition, SpellKind weapon)
    {
        GraphPosition = graphPosition;
        spell = weapon;
    }
}
