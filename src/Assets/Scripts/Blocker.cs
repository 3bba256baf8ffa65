/*
 * Blocks graph walkers moving in one direction past a point offset from an attached GraphTraveler.
 * Start places the blocker on the owner's hero graph and registers it on that edge. OnDestroy
 * unregisters it. OnWalked filters walkers by category bits and friendship before it checks their
 * heading.
 */
using UnityEngine;

public class Blocker : GraphObject
{
    public UnitCategory skipCategory;
    public UnitCategory includeCategory;

    public GraphDirection offsetDirection;
    public float offsetDistance;

    public GraphDirection blockDirection;
    public bool blockFriendlies;

    GraphTraveler graphTraveler;

    public override GraphPosition GraphPosition { get; set; }

    public override WalkResult OnWalked(GraphTraveler walker)
    {
        // A walker is skipped when it carries every skipCategory bit, or when friendlies are
        // exempt and its player is a friend of the owner.
        if ((skipCategory != 0 && (walker.config.Category & skipCategory) == skipCategory)
            || (!blockFriendlies && graphTraveler != null && graphTraveler.player.IsFriend(walker.player)))
            return WalkResult.None;
        // Past the first check, a walker is blocked only if includeCategory is non-zero and the
        // walker has all of its bits. With includeCategory 0 this always returns None.
        if ((includeCategory == 0 || (walker.config.Category & includeCategory) != includeCategory)
            && (blockFriendlies || graphTraveler == null || !graphTraveler.player.IsFriend(walker.player)))
            return WalkResult.None;


        // Only walkers heading along blockDirection are stopped, so the opposite direction passes
        // through freely.
        if (walker.graphPosition.GetDirection() == blockDirection)
            return WalkResult.Blocked;
        return WalkResult.None;
    }

    void OnDestroy()
    {
        if (GraphPosition.Edge != null)
            GraphPosition.Edge.RemoveObject(this);
    }

    public void Start()
    {
        graphTraveler = GetComponent<GraphTraveler>();
        // Without a GraphTraveler, GraphPosition keeps its default with a null Edge, so it is
        // never registered and OnDestroy skips removal.
        if (graphTraveler != null)
        {
            PlayerGraph heroGraph = graphTraveler.player.HeroGraph;
            GraphPosition = heroGraph.GetShiftedPosition(graphTraveler.graphPosition, offsetDirection, offsetDistance);
            GraphPosition.Edge.AddObject(this);
        }
    }
}
