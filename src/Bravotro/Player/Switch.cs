/*
 * Clickable branch switch in the scene. A click rotates the same node's switch in each PlayerGraph
 * listed in graphs. The PlayerNode holding this switch then calls RotateArrow, mirroring the sign
 * toward the chosen side and tilting its arrow up or down.
 */
using System.Collections.Generic;
using UnityEngine;

public class Switch : MonoBehaviour
{
    internal List<PlayerGraph> graphs;

    internal Node node;
    public GraphDirection direction;

    internal Transform Arrow;

    private void Awake()
    {
        // Expects a child named SignGroup that holds a child named Arrow; the lookup runs once
        // when the object wakes.
        Arrow = transform.FindChild("SignGroup").FindChild("Arrow");
    }

    public void OnMouseDown()
    {
        foreach(PlayerGraph graph in graphs)
        {
            graph.RotateSwitch(node,direction);
        }
    }

    /// <summary>
    /// Mirrors the whole switch on x for Left and tilts the arrow 25 degrees about its local y
    /// axis, negative for Down.
    /// </summary>
    public void RotateArrow(GraphDirection HorizontalDirection,SwitchDirection VerticalDirection)
    {
        Arrow.localEulerAngles = new UnityEngine.Vector3(0,0,0);
        if(HorizontalDirection == GraphDirection.Left)
        {
            transform.localScale = new UnityEngine.Vector3(-1,1,1);
        }
        else
        {
            transform.localScale = new UnityEngine.Vector3(1,1,1);
        }

        if(VerticalDirection == SwitchDirection.Down)
        {
            Arrow.localEulerAngles = new UnityEngine.Vector3(0,-25,0);
        }
        else
        {
            Arrow.localEulerAngles = new UnityEngine.Vector3(0,25,0);
        }
    }
}
