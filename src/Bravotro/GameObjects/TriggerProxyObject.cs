/// <summary>
/// Places an object on the local hero's graph at a fixed offset from a given position and forwards
/// every walk event to its parent, so the parent also reacts at that shifted point; ManualStart
/// must run before it is walked over.
/// </summary>
public class TriggerProxyObject : GraphObject
{
    public GraphDirection offsetDirection;
    public float offsetDistance;

    GraphObject parent;

    public override WalkResult OnWalked(GraphTraveler walker)
    {
        return parent.OnWalked(walker);
    }

    public override GraphPosition GraphPosition {get;set;}

    public void ManualStart(GraphPosition graphPosition, GraphObject parent)
    {
        GraphPosition = The.Players.Local.HeroGraph.GetShiftedPosition(graphPosition,offsetDirection,offsetDistance);
        GraphPosition.Edge.AddObject(this);
        this.parent = parent;
    }
}
