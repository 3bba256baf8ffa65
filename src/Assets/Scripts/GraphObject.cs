/*
 * Base for objects placed on a graph edge that react when a traveler walks over them.
 */
using UnityEngine;

public abstract class GraphObject : Script
{
    public abstract WalkResult OnWalked(GraphTraveler walker);

    public abstract GraphPosition GraphPosition { get; set; }
}
