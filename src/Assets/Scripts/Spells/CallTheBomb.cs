/*
 * Targets a point on the graph rather than a unit. The aim comes from a touch, or on activation
 * from the best victim's graph position, and only the local player gets an aim marker. Casting
 * spawns a networked CallTheBombScript at the aimed point, or at the target's position if no aim
 * was set. It then removes the marker, clears the aim and runs the cooldown.
 */
using System.Collections;
using UnityEngine;

class CallTheBomb : AttackSpell
{
    public Transform AimPointPrefab;
    public CallTheBombScript CallTheBombScript;

    private Transform aimPoint;

    private Vector3 targetPoint;
    /// <summary>
    /// Null until AimAt runs. It is cleared after every cast, so the next cast needs a fresh aim or
    /// a target.
    /// </summary>
    private Vector3? aimPosition;

    public override bool CanBeTargeted(Attackable victim)
    {
        return base.CanBeTargeted(victim)
            && (victim.monster == null || victim.monster.IsActive());
    }

    public override bool RequiresCaster
    {
        get { return false; }
    }

    public override bool WantsTarget
    {
        get { return false; }
    }

    public override TouchInputKind RequiresTouchInput
    {
        get { return TouchInputKind.GraphPosition; }
    }

    protected override IEnumerator SpellAction(Attackable target)
    {
        // With neither an aim nor a target there is no point to bomb, so the cast ends here
        // without starting the cooldown.
        if (aimPosition == null && target == null)
        {
            Debug.LogError("Aimpoint is null when calling callTheBomb. Are you Tester-A?");
            yield break;
        }

        targetPoint = aimPosition != null ? aimPosition.Value : target.Position;

        var script = NetworkLogic.NetworkInstantiate(CallTheBombScript.transform, targetPoint, Quaternion.identity);
        script.GetComponent<CallTheBombScript>().ManualStart(targetPoint, config, player);

        if (aimPoint != null)
        {
            Destroy(aimPoint.gameObject);
            aimPoint = null;
        }
        aimPosition = null;

        yield return StartCoroutine(DoCooldown());
    }

    public override void Activated()
    {
        Attackable victim = GetBestVictim();
        if (victim != null)
        {
            AimAt(victim.graphTraveler.graphPosition);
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
}
