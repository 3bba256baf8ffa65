/*
 * A resource dropped on the path graph that a hero picks up. The hero either walks over it,
 * through OnWalked, or comes within CollectDistance of it, through CheckCollected. Subclasses
 * decide in Collect what pickup gives. ManualStart spreads drops along the edge by their index, so
 * several dropped at one point do not overlap.
 */
using UnityEngine;

public abstract class AbstractDroppedResource : GraphObject
{
    private const float SpreadDistance = 0.7f;
    private const float CollectDistance = 1.5f;

    public Animation childAnimation;

    internal bool collected;

    public override GraphPosition GraphPosition { get; set; }

    public void ManualStart(GraphPosition graphPosition, int index)
    {
        collected = false;
        // Alternates sides and grows every two steps: index 0 gives 0, 1 gives -0.7, 2 gives +0.7,
        // 3 gives -1.4, and 4 gives +1.4.
        float offset = ((index % 2 == 0) ? 1 : -1) * ((index + 1) / 2) * SpreadDistance;
        GraphPosition = graphPosition;
        if (index != 0 && graphPosition.Edge != null)
        {
            float length = graphPosition.GetEdgeLength();
            if (length > 0)
            {
                // A copy, so the caller's position is left unchanged.
                var shifted = new GraphPosition(graphPosition);
                // The world offset becomes a fraction of the edge and is clamped to it: on an edge
                // 7 long, an offset of 1.4 adds 0.2 to travel.
                shifted.travel = Mathf.Clamp01(graphPosition.travel + offset / length);
                GraphPosition = shifted;
            }
        }
        transform.position = GraphPosition.GetGraphPosition();
        if (childAnimation == null)
            childAnimation = GetComponentInChildren<Animation>();
    }

    public abstract WalkResult Collect(PlayerClass walker);

    public override WalkResult OnWalked(GraphTraveler walker)
    {
        // Only a walker whose monster is a hero can collect.
        if (collected || walker.monster == null || !walker.monster.IsHero)
            return WalkResult.None;
        return Collect(walker.player);
    }

    public void CheckCollected()
    {
        if (collected)
            return;
        foreach (var pair in The.Players.players)
        {
            var hero = pair.Value.Hero;
            if (!Monster.IsAlive(hero))
                continue;
            if (Vector3.Distance(hero.graphTraveler.WorldPosition, GraphPosition.GetGraphPosition()) <= CollectDistance)
            {
                // Only a Destroyed result takes the drop off its edge. The loop stops at the first
                // hero in range, whatever Collect returned.
                if (Collect(pair.Value) == WalkResult.Destroyed && GraphPosition.Edge != null)
                    GraphPosition.Edge.RemoveObject(this);
                return;
            }
        }
    }
}
