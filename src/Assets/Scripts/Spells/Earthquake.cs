/*
 * Untargeted spell that spawns a networked EarthquakeScript to hit every unit fitting the spell's
 * category. It starts its cooldown without waiting for it to finish. Cancel is overridden to do
 * nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Earthquake : AttackSpell
{
    public Transform EarthquakeScript;

    public override bool WantsTarget
    {
        get { return false; }
    }

    public override bool RequiresCaster
    {
        get { return false; }
    }

    public override void Cancel()
    {
    }

    protected override IEnumerator SpellAction(Attackable target)
    {
        // If casting was interrupted while a caster exists, it stops shooting and neither spawns
        // the quake nor starts the cooldown.
        if (spellState != SpellState.Casting && caster != null)
        {
            StopShooting();
            yield break;
        }

        Transform script = NetworkLogic.NetworkInstantiate(EarthquakeScript);
        script.GetComponent<EarthquakeScript>().ManualStart(player, config);

        StartCoroutine(DoCooldown());
    }

    public override List<KeyValuePair<Attackable, float>> GetVictims(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {
        List<KeyValuePair<Attackable, float>> rv = new List<KeyValuePair<Attackable, float>>();
        foreach (Attackable victim in The.Cells.GetAllUnits())
        {
            if (CanBeTargeted(victim))
            {
                // Scales each victim's damage by MaxFireAngle, which EarthquakeScript uses as its
                // number of shocks, so the weight is the total damage that unit would take.
                rv.Add(new KeyValuePair<Attackable, float>(victim, GetDamage(victim) * config.MaxFireAngle));
            }
        }
        return rv;
    }
   
    internal override bool IsBetterTarget(Attackable a, Attackable b)
    {
        return false;
    }

    public override bool CanBeTargeted(Attackable victim)
    {
        return FitCategory(victim);
    }
}
