/*
 * Spawns monsterCount monsters of monsterToSpawn at a graph point picked by touch.
 * ProcessGraphTouchInput creates or moves an aim-point marker. Effect uses the marker's position
 * if one exists, otherwise targetPosition, and snaps that to the nearest graph position in the
 * caster's default direction. Every monster is spawned on that single position; the spell never
 * targets units.
 */
using UnityEngine;

class InstantReinforcement : Spell
{
    public override bool WantsTarget
    {
        get { return false; }
    }

    public override bool RequiresCaster
    {
        get { return false; }
    }

    public Transform AimPointPrefab;
    public MonsterKind monsterToSpawn;
    public int monsterCount;

    /// <summary>
    /// Created on the first touch and then reused by moving it; it is not destroyed here.
    /// </summary>
    Transform aimPoint;

    public override bool CanBeTargeted(Attackable victim)
    {
        return false;
    }

    public override TouchInputKind RequiresTouchInput
    {
        get { return TouchInputKind.GraphPosition; }
    }

    protected internal override void Effect(Vector3 casterPosition, Vector3 targetPosition, Attackable theTarget)
    {   
        Vector3 target = new Vector3();
        // Once a marker exists, its position takes priority over targetPosition.
        if (aimPoint == null)
        {
            target = targetPosition;
        }
        else
        {
            target = aimPoint.transform.position;
        }
        
        // The graph and direction both come from the caster, so a caster must be set when Effect
        // runs.
        GraphPosition spawnPosition = caster.graphTraveler.graph.GetNearestPosition(target, caster.player.DefaultDirection);
        // All monsters share one spawn position; a count of 0 spawns nothing.
        for (int i = 0; i < monsterCount; i++)
        {
            Monster newMonster = The.gameLogic.AddMonster(player, monsterToSpawn);
            newMonster.graphTraveler.SetGraphPosition(spawnPosition);
        }
    }

    public override bool ProcessGraphTouchInput(GraphPosition position)
    {
        Vector3 target = position.GetGraphPosition();        
      

        if (aimPoint == null)
        {
            aimPoint = Object.Instantiate(AimPointPrefab, target, Quaternion.identity) as Transform;
        }
        else
        {
            aimPoint.transform.position = target;
        }      

        return true;
    }

    internal override bool IsBetterTarget(Attackable a, Attackable b)
    {
        return false;
    }
}
