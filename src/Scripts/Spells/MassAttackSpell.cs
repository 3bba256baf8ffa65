/*
 * Area attack aimed at a point on the movement graph rather than at one unit. Aim comes either
 * from the best automatic victim in Activated or from a graph touch through
 * ProcessGraphTouchInput. Both go through AimAt, which stores the world position and, for the
 * local player only, shows or moves an aim marker. SpellAction uses that stored position, or the
 * target's position if none was stored, removes the marker and spawns a networked MassAttackScript
 * effect there. GetVictims estimates the damage to enemies within AttackRange2 of a point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MassAttackSpell : AttackSpell
{
    public Transform AimPointPrefab;

    public MassAttackScript MassAttackEffect;

    /// <summary>
    /// Marker instance, only created for the local player; Cancel and SpellAction destroy it and
    /// reset it to null so the next AimAt creates a fresh one.
    /// </summary>
    Transform aimPoint;

    Vector3 targetPoint;

    /// <summary>
    /// Pending aim from AimAt; null means no aim was given, so SpellAction falls back to the
    /// target's position.
    /// </summary>
    Vector3? aimPosition;

    public override bool WantsTarget
    {
        get { return false; }
    }

    public override TouchInputKind RequiresTouchInput
    {
        get { return TouchInputKind.GraphPosition; }
    }

    public override bool RequiresCaster
    {
        get { return false; }
    }

    public override bool CanBeTargeted(Attackable victim)
    {
        return player.IsEnemy(victim.player) && FitCategory(victim);
    }

    public override void Cancel()
    {
        if(aimPoint != null)
        {
            Destroy(aimPoint.gameObject);
            aimPoint = null;
        }
        base.Cancel();
    }

    protected override IEnumerator SpellAction(Attackable target)
    {
        if (aimPoint != null)
        {
            Destroy(aimPoint.gameObject);
            aimPoint = null;
        }

        if (aimPosition != null)
        {
            targetPoint = aimPosition.Value;
            // Cleared once read so an old aim is not reused by a later cast.
            aimPosition = null;
        }
        else
        {
            targetPoint = target.transform.position;
        }

        // Abort when the state has left Casting and a caster exists; casterless casts skip this
        // check and always spawn the effect.
        if (spellState != SpellState.Casting && caster != null)
        {
            StopShooting();
            yield break;
        }

        if (animator != null)
        {
            animator.Shooting(animatorSpellKind);
            animator.Casting(animatorSpellKind, false);
        }

        // The damage itself happens in MassAttackScript, which is started with this spell's level
        // config and owning player.
        var effect = NetworkLogic.NetworkInstantiate(MassAttackEffect.transform, targetPoint, Quaternion.identity);
        effect.GetComponent<MassAttackScript>().ManualStart(config, player);

        // Started without waiting, so the coroutine ends here while the cooldown keeps running.
        StartCoroutine(DoCooldown());
    }
  
    internal override bool IsBetterTarget(Attackable a, Attackable b)
    {
        return CompareByDistanceAndHp(caster, player, a, b);
    }

    public override void Activated()
    {
        var best = GetBestVictim();
        if (best != null)
        {
            AimAt(best.graphTraveler.graphPosition);
        }
    }

    public override bool ProcessGraphTouchInput(GraphPosition position)
    {
        AimAt(position);
        return true;
    }

    void AimAt(GraphPosition position)
    {
        aimPosition = position.GetGraphPosition();
        if (player == The.Players.Local)
        {
            if (aimPoint == null)
            {
                aimPoint = Instantiate(AimPointPrefab, aimPosition.Value, Quaternion.identity) as Transform;
            }
            else
            {
                aimPoint.transform.position = aimPosition.Value;
            }
        }
    }

    protected Vector3 LaunchPoint
    {
        get { return targetPoint + Vector3.up * 5f; }
    }

    public override List<KeyValuePair<Attackable, float>> GetVictims(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {
        var result = new List<KeyValuePair<Attackable, float>>();
        foreach(var victim in The.Cells.GetAttackablesInRange(player.Enemies, targetPosition, config.AttackRange2))
        {
            if (CanBeTargeted(victim))
                result.Add(new KeyValuePair<Attackable, float>(victim, GetDamage(victim) * MassAttackEffect.ShotAmount));
        }
        return result;
    }

    public override List<KeyValuePair<string, string>> ToPopup(SpellLevelConfig currentConfig, SpellKind kind)
    {
        var list = new List<KeyValuePair<string, string>>();
        toList("AreaOfEffect", currentConfig.AttackRange2, list);
        toList("EffectDuration", currentConfig.EffectDuration, list);
        list.AddRange(base.ToPopup(currentConfig, kind));
        return list;
    }
}
