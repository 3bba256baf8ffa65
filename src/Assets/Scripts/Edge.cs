/*
 * Represents a connection between two Nodes, always ordered so left has the smaller x. It keeps
 * the travelers currently on it and the GraphObjects placed on it. Direction, origin and next-edge
 * lookups all use that left-to-right order, and GetNext asks the end node on the travel side for
 * the player's default link.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Graph edge, build from 2 nodes
/// </summary>
public class Edge
{
    /// <summary>
    /// Travelers currently on this edge. Add and Remove keep it in sync, and GetUnits returns this
    /// same list, not a copy.
    /// </summary>
    List<GraphTraveler> Units = new List<GraphTraveler>();

    internal List<GraphObject> objects = new List<GraphObject>();

    public Node left { get; private set; }
    public Node right { get; private set; }

    public Edge(Node a, Node b)
    {
        // When both x values are equal, b becomes left.
        if (a.position.x < b.position.x)
        {
            left = a;
            right = b;
        }
        else
        {
            left = b;
            right = a;
        }
    }

    /// <summary>
    /// Recomputed on every access from the current node positions.
    /// </summary>
    public float Length { get { return Vector3.Distance(left.position, right.position); } }

    public bool AllowTouchSpells
    {
        get
        {
            return left.AllowTouchSpells && right.AllowTouchSpells;
        }
    }

    /// <summary>
    /// Any node that is not left, including one not on this edge, yields left.
    /// </summary>
    public Node GetOther(Node node)
    {
        return node == left ? right : left;
    }

    public void Remove(GraphTraveler graphTraveler)
    {
        Units.Remove(graphTraveler);
    }

    public void Add(GraphTraveler graphTraveler)
    {
        Units.Add(graphTraveler);
    }

    public List<GraphTraveler> GetUnits()
    {
        return Units;
    }

    /// <summary>
    ///  Получить следущий
    /// </summary>
    /// <param name="direction"></param>
    /// <param name="player"></param>
    /// <returns></returns>
    public Edge GetNext(GraphDirection direction, PlayerClass player)
    {
        // Moving left continues from the left node and moving right from the right node; any other
        // direction value yields null.
        switch (direction)
        {
            case GraphDirection.Left:
                return left.GetDefaultLink(direction, player);
            case GraphDirection.Right:
                return right.GetDefaultLink(direction, player);
        }
        return null;
    }

    public Node GetOriginNode()
    {
        return left;
    }

    public Vector3 GetOrigin()
    {
        return GetOriginNode().position;
    }

    /// <summary>
    /// Unnormalized vector from left to right, so its length equals Length.
    /// </summary>
    public Vector3 GetDirection()
    {
        return right.position - GetOriginNode().position;
    }


    public override string ToString()
    {
        return string.Format("{0}/{1}", left.name, right.name);
    }

    public void AddObject(GraphObject value)
    {
        objects.Add(value);
    }

    public void RemoveObject(GraphObject value)
    {
        objects.Remove(value);
    }
}
