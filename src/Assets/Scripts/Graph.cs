/*
 * Builds the level's graph from every Node in the scene by linking each node's Next and Next2 into
 * Edges. AddPlayer then derives two PlayerGraphs per player over this graph: one for the hero and
 * one for mobs. For each mob-graph node it picks default directions from the nearest paths to
 * target and spawn. Optionally it draws minimap edges and spawns switch prefabs at branching
 * nodes. Static helpers convert between positions, GraphDirection and a ±1 sign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Graph
{
    internal Dictionary<int, Node> index = new Dictionary<int, Node>();

    internal List<Node> nodes = new List<Node>();
    internal List<Edge> edges = new List<Edge>();

    /// <summary>
    /// Lists are cleared first, so calling this again rebuilds from scratch. Each node is cleared
    /// before edges are added.
    /// </summary>
    internal void BuildGraph()
    {
        nodes.Clear();
        edges.Clear();

        foreach (Node node in UnityEngine.Object.FindObjectsOfType(typeof(Node)))
        {
            node.Clear();
            nodes.Add(node);
        }

        foreach (Node node in nodes)
        {
            if (node.Next != null)
                AddEdge(node, node.Next);
            if (node.Next2 != null)
                AddEdge(node, node.Next2);
        }

        // AllLinks is filled only after every edge exists, flattening each node's per-key Links
        // into one list.
        foreach (Node node in nodes)
            foreach (var link in node.Links)
                node.AllLinks.AddRange(link.Value);
    }

    public void AddEdge(Node left, Node right)
    {
        Edge edge = new Edge(left, right);
        edges.Add(edge);
        left.AddEdge(edge);
        right.AddEdge(edge);
    }

    public static GraphDirection GetDirection(Vector3 from, Vector3 to)
    {
        // Equal x counts as Left.
        return from.x < to.x ? GraphDirection.Right : GraphDirection.Left;
    }

    public static GraphDirection GetDirection(Node from, Node to)
    {
        return GetDirection(from.transform.position, to.transform.position);
    }

    /// <summary>
    /// Sign for movement along x: Left gives -1, anything else +1.
    /// </summary>
    public static float GetDirection(GraphDirection direction)
    {
        return direction == GraphDirection.Left ? -1 : 1;
    }

    public Node GetNode(int id)
    {
        // Throws KeyNotFoundException for an id absent from index.
        return index[id];
    }

    public GraphPosition GetPosition(int aId, int bId, float travel)
    {
        var a = The.Graph.GetNode(aId);
        var b = The.Graph.GetNode(bId);
        // travel is measured from a toward b along the edge joining them.
        return new GraphPosition(a.GetEdge(b), a, travel);
    }

    public static GraphDirection GetInversed(GraphDirection direction)
    {
        return direction == GraphDirection.Left ? GraphDirection.Right : GraphDirection.Left;
    }

    public void AddPlayer(PlayerClass player, bool addSwith, Transform switchPrefab)
    {
        var graph = new PlayerGraph(NodeKind.Waypoint) { Graph = this, player = player, ForHero = true };
        player.HeroGraph = graph;
        graph.ManualStart(player.DefaultSpawn, player.DefaultTarget);
        graph.BuildGraph();
        var mobGraph = new PlayerGraph(NodeKind.Waypoint) { Graph = this, player = player, };
        player.MobGraph = mobGraph;
        mobGraph.ManualStart(player.DefaultSpawn, player.DefaultTarget);
        mobGraph.BuildGraph();

        // Only the mob graph is checked for a spawn-to-target path; a failure is logged but setup
        // continues.
        if (mobGraph.GetNearestPath(player.DefaultSpawn, player.DefaultTarget) == null)
        {
            Debug.LogError("Cannot fidn path from " + player.DefaultSpawn + " to " + player.DefaultTarget + " for player " + player.player);
        }

        if (addSwith)
        {
            // Minimap lines come from the hero graph's edges.
            foreach (var edge in graph.Edges)
                edge.left.CreateMinimapEdge(edge.left.transform.position, edge.right.transform.position);
            foreach (var node in mobGraph.Nodes)
            {
                if (!node.Key.AllowSwitch)
                    continue;
                foreach (GraphDirection direction in Enum.GetValues(typeof(GraphDirection)))
                {
                    // A node branching into two or more edges in a direction gets its own switch
                    // instance. A second qualifying direction replaces the stored Switch with a
                    // new one.
                    if (node.Value.Edges[direction].Count >= 2)
                    {
                        node.Value.Switch = ((Transform)UnityEngine.Object.Instantiate(switchPrefab, node.Key.transform.position, Quaternion.identity)).GetComponent<Switch>();
                        foreach (var switchItem in node.Value.Switch.GetComponentsInChildren<Switch>())
                        {
                            // Every Switch under the prefab controls both graphs, so toggling
                            // affects hero and mobs alike.
                            switchItem.graphs = new List<PlayerGraph>() { graph, mobGraph };
                            switchItem.node = node.Key;
                            switchItem.direction = direction;
                        }
                    }
                }
            }
        }

        foreach (var node in mobGraph.Nodes)
        {
            foreach (GraphDirection direction in Enum.GetValues(typeof(GraphDirection)))
            {
                // Both paths are computed from the node and reused for the mob and hero graphs, so
                // both choose the same defaults.
                var pathToEnemy = mobGraph.GetNearestPath(node.Key, mobGraph.Target);
                var pathToHome = mobGraph.GetNearestPath(node.Key, mobGraph.Spawn);
                mobGraph.ChooseDefaultDirection(node.Key, direction, pathToEnemy, pathToHome);
                graph.ChooseDefaultDirection(node.Key, direction, pathToEnemy, pathToHome);
            }
        }
    }
}
