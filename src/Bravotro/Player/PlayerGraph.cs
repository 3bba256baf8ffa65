/*
 * Builds a filtered view of a shared graph for one player and one node kind, precomputes shortest
 * distances and first-hop edges between every pair of nodes, and uses them to move travelers,
 * resolve switches and measure distances. BuildGraph must run after Graph and player are set (or
 * through BuildAllGraph), because the queries below read the Nodes, Edges and EdgeLength maps it
 * fills. Movement goes edge by edge in GetShiftedPosition, which triggers the objects on each
 * stretch and picks the next edge by target, switch default or random choice. PlayerNode holds
 * each node's adjacency, path tables and the switch state that clicks on a Switch rotate.
 */
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public partial class PlayerGraph
{
    /// <summary>
    /// Source graph whose nodes and edges are filtered into this view; it must be assigned before
    /// BuildGraph runs.
    /// </summary>
    internal Graph Graph;
    /// <summary>
    /// Player whose node access decides membership when AllGraph is false; it may be null, and
    /// several methods check for that before using it.
    /// </summary>
    internal PlayerClass player;

    internal bool ForHero; // hero can visit all nodes
    internal bool AllGraph; // read graph from graph
    internal NodeKind GraphKind;

    /// <summary>
    /// Node the traveler heads toward at the start; GetStartPosition turns the first step along the
    /// shortest path to it.
    /// </summary>
    internal Node Target;
    internal Node Spawn;
    /// <summary>
    /// Left and Right are the nodes with the smallest and largest world x, found in BuildGraph;
    /// they set the graph width and clamp positions by x.
    /// </summary>
    internal Node Left;
    internal Node Right;

    internal List<Edge> Edges = new List<Edge>(); // temp list

    /// <summary>
    /// Owned edges mapped to their length; it is also the membership test for Own(Edge) and the
    /// length source for distance queries.
    /// </summary>
    internal Dictionary<Edge, float> EdgeLength = new Dictionary<Edge, float>(); // computed
    /// <summary>
    /// Every node that passes Fits, mapped to its per-player data; Own(Node) tests membership here.
    /// </summary>
    internal Dictionary<Node, PlayerNode> Nodes = new Dictionary<Node, PlayerNode>(); // computed

    public PlayerGraph(NodeKind graphKind)
    {
        GraphKind = graphKind;
    }

    /// <summary>
    /// Both nodes are stored before they are checked; a null node throws with the player's id in
    /// the message, so player has to be assigned first.
    /// </summary>
    public void ManualStart(Node spawn, Node directionNode)
    {
        Target = directionNode;
        Spawn = spawn;

        if(spawn == null)
        {
            throw new Exception(string.Format("Start node for player {0} is not defined",player.player));
        }
        if(directionNode == null)
        {
            throw new Exception(string.Format("Target node for player {0} is not defined",player.player));
        }
    }

    public void BuildGraph()
    {
        // Each rebuild starts from an empty node map, so no nodes from an earlier build remain.
        Nodes.Clear();

        foreach(Node node in Graph.nodes)
        {
            if(Fits(node))
            {
                Nodes.Add(
                    node,
                    new PlayerNode()
                    {
                        Node = node
                    });
            }
        }

        // Fewer than two fitting nodes leave no possible edge, so the build stops here with an
        // exception.
        if(Nodes.Count < 2)
        {
            throw new Exception(string.Format("Graph (type {0}) has only {1} nodes",GraphKind,Nodes.Count));
        }

        // Scans for the node with the smallest x; on equal x the comparison keeps the later node
        // in enumeration order.
        Node padawan = null;
        bool first = true;
        foreach(Node node in Nodes.Keys)
        {
            if(first)
            {
                first = false;
                padawan = node;
                continue;
            }
            padawan = padawan.transform.position.x < node.transform.position.x ? padawan :  node;
        }
        Left = padawan;

        // Same scan for the largest x, again keeping the later node on a tie.
        Node darthVader = null;
        first = true;
        foreach(Node node in Nodes.Keys)
        {
            if(first)
            {
                first = false;
                darthVader = node;
                continue;
            }
            darthVader = darthVader.transform.position.x > node.transform.position.x ? darthVader :  node;
        }
        Right = darthVader;

        EdgeLength.Clear();
        // Keeps only edges with both ends in this view. Each kept edge goes once into Edges and
        // into both endpoints' AllEdges. By direction it is a Right edge of its left node and a
        // Left edge of its right node.
        foreach(Edge edge in Graph.edges)
        {
            if(Own(edge.left)&&Own(edge.right))
            {
                Edges.Add(edge);
                Nodes[edge.left].AllEdges.Add(edge);
                Nodes[edge.right].AllEdges.Add(edge);

                Nodes[edge.right].Edges[GraphDirection.Left].Add(edge);
                Nodes[edge.left].Edges[GraphDirection.Right].Add(edge);
                EdgeLength.Add(edge,edge.Length);
            }
        }

        // Seeds the distance table: each node is 0 from itself and one edge length from each
        // direct neighbour. A node without edges only logs an error and keeps just its self entry,
        // so it stays unreachable from the other nodes.
        foreach(KeyValuePair<Node,PlayerNode> pair in Nodes)
        {
            if(pair.Value.AllEdges.Count == 0)
            {
                UnityEngine.Debug.LogError(string.Format("Node {0} for player {1} has no edges"
                    ,pair.Key.name,player!=null?player.player.ToString():"None"));
            }
            pair.Value.NearestDistance[pair.Key] = 0;
            foreach(Edge edge in pair.Value.AllEdges)
            {
                Node otherNode = edge.GetOther(pair.Key);
                pair.Value.NearestDistance[otherNode] = edge.Length;
            }

        }

        // Floyd–Warshall all-pairs shortest paths, where a missing key stands for infinity; the
        // intermediate node K must be the outermost loop for the result to be correct. Cost grows
        // with the cube of the node count. Example: with A–B of length 2, B–C of length 3 and no
        // A–C edge, the pass with K=B gives A a distance of 2+3=5 to C.
        foreach(KeyValuePair<Node,PlayerNode> pairK in Nodes)
        {
            foreach(KeyValuePair<Node,PlayerNode> pairI in Nodes)
            {
                foreach(KeyValuePair<Node,PlayerNode> pairJ in Nodes)
                {
                    if(pairI.Value.NearestDistance.ContainsKey(pairK.Key)&&
                        pairK.Value.NearestDistance.ContainsKey(pairJ.Key))
                    {
                        float Distance = float.PositiveInfinity;
                        if(pairI.Value.NearestDistance.ContainsKey(pairJ.Key))
                        {
                            Distance = pairI.Value.NearestDistance[pairJ.Key];
                        }
                        float Distance2 = pairI.Value.NearestDistance[pairK.Key]+pairK.Value.NearestDistance[pairJ.Key];
                        if(Distance2 < Distance)
                        {
                            pairI.Value.NearestDistance[pairJ.Key] = Distance2;
                        }
                    }
                }
            }
        }

        // Recovers the first step of every shortest path. For node U and target V, an edge U–W
        // lies on a shortest path when dist(U,V) equals dist(W,V) plus the edge length, within
        // 0.001. If several edges qualify, the last one in AllEdges wins. U gets no entry for
        // itself, because a positive edge length can't sum to 0. In the example, A→C is 5 and B→C
        // is 3 plus the edge's 2, so A's NearestPath[C] is the A–B edge. The lookup in W's table
        // succeeds because W reaches V through U.
        foreach(KeyValuePair<Node,PlayerNode> pairU in Nodes)
        {
            foreach(KeyValuePair<Node,float> pairV in pairU.Value.NearestDistance)
            {
                foreach(Edge edge in pairU.Value.AllEdges)
                {
                    Node w = edge.GetOther(pairU.Key);
                    if(Math.Abs(pairV.Value-(Nodes[w].NearestDistance[pairV.Key]+edge.Length)) < 0.001f)
                    {
                        pairU.Value.NearestPath[pairV.Key] = edge;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Horizontal span of this view in world units; it is meaningful only after BuildGraph has set
    /// Left and Right.
    /// </summary>
    public float GetGraphWidth()
    {
        return Right.position.x - Left.position.x;
    }

    /// <summary>
    /// Builds a view of every node of GraphKind regardless of player access, because AllGraph
    /// short-circuits the access check in Fits.
    /// </summary>
    public void BuildAllGraph(Graph graph)
    {
        Graph = graph;
        AllGraph = true;
        BuildGraph();
    }

    /// <summary>
    /// The node kind must match first. Then either the whole graph is accepted, or the player's
    /// access decides, and OnlyMobs nodes are kept only in non-hero views. An access value outside
    /// the three handled cases throws.
    /// </summary>
    private bool Fits(Node node)
    {
        if(node.NodeKind != GraphKind)
        {
            return false;
        }

        if(AllGraph)
        {
            return true;
        }

        NodeAccess access = node.GetAccess(player);
        switch(access)
        {
            case NodeAccess.None:
                return false;
            case NodeAccess.OnlyMobs:
                return !ForHero;
            case NodeAccess.All:
                return true;
        }
        throw new Exception("Unknown node access "+access);
    }

    /// <summary>
    /// Both membership tests read maps filled by BuildGraph, so they return false before it has
    /// run.
    /// </summary>
    public bool Own(Node node)
    {
        return Nodes.ContainsKey(node);
    }
    public bool Own(Edge edge)
    {
        return EdgeLength.ContainsKey(edge);
    }

    /// <summary>
    /// Nodes outside this view are ignored, so one switch can be rotated across several graphs that
    /// don't all contain its node.
    /// </summary>
    public void RotateSwitch(Node node, GraphDirection direction)
    {
        if(Nodes.ContainsKey(node))
        {
            Nodes[node].RotateSwitch(direction);
        }
    }

    /// <summary>
    /// Places a traveler at travel 0 on an edge leaving the spawn node, facing the first hop of the
    /// shortest path to Target. If the spawn isn't in this view, it logs an error and falls back to
    /// the first node the dictionary enumerates.
    /// </summary>
    internal GraphPosition GetStartPosition(out GraphDirection outDirection, Node spawnNode)
    {
        PlayerNode spawn;
        if(!Nodes.TryGetValue(spawnNode,out spawn))
        {
            UnityEngine.Debug.LogError("Cannot find start node "+spawnNode+" for player "+player);
            KeyValuePair<Node,PlayerNode> anyNode = new KeyValuePair<Node, PlayerNode>();
            foreach(KeyValuePair<Node,PlayerNode> pair in Nodes)
            {
                anyNode = pair;
                break;
            }
            spawn = anyNode.Value;
        }

        Node finish = Target;

        Node firstPath = spawn.GetNearestPath(finish);
        if(firstPath == null)
        {
            // directionNode is unreachabl or is spawnNode; so we choose any path
            Edge edge = null;
            foreach(Edge edge2 in spawn.AllEdges)
            {
                edge = edge2;
                break;
            }
            firstPath = edge.GetOther(spawn.Node);
        }

        // The direction only picks a side. The actual edge comes from the node's single edge or
        // switch default on that side, so it can differ from the edge toward firstPath when a
        // switch points elsewhere.
        outDirection = Graph.GetDirection(spawn.Node,firstPath);
        Edge nextEdge = spawn.GetNextEdge(outDirection);
        if(nextEdge == null)
        {
            throw new Exception(string.Format("Cannot find next node for player {0}",player.player));
        }

        return new GraphPosition(nextEdge,spawn.Node,0);
    }

    /// <summary>
    /// Walks along the graph when the start edge belongs to this view. Otherwise the distance is
    /// ignored and the start's world point is snapped to the nearest owned position facing
    /// direction.
    /// </summary>
    public GraphPosition GetShiftedPosition(GraphPosition startPosition, GraphDirection direction, float distance)
    {
        if(Own(startPosition.Edge))
        {
            bool stop;
            return GetShiftedPosition(startPosition,direction,distance,null,false,null,out stop);
        }

        return GetNearestPosition(startPosition.GetGraphPosition(),direction);
    }

    /// <summary>
    /// Advances startPosition by distance world units, edge by edge. travel is a 0..1 fraction of
    /// the current edge, so each pass converts the remaining distance into a fraction of that edge.
    /// Example: edge length 4, travel 0.5 and distance 3 give 0.75, which overshoots 1.
    /// WalkToNextEdge spends 2 units reaching the end node, and the remaining 1 on a next edge of
    /// length 2 ends at travel 0.5. stoppedBeforeWalkedFullPath is true only when a blocking object
    /// or the target cuts the walk short.
    /// </summary>
    public GraphPosition GetShiftedPosition(GraphPosition startPosition, GraphDirection direction, 
                                            float distance, GraphPosition? targetPosition, 
                                            bool allowTeleport, GraphTraveler graphTraveler, out bool stoppedBeforeWalkedFullPath)
    {
        var result = startPosition;

        // Without a target, the position is flipped so travel runs in the requested direction.
        // With a target, the orientation stays as given and later edges are chosen toward the
        // target.
        if(!targetPosition.HasValue && direction != startPosition.GetDirection())
        {
            result = startPosition.GetInversed();
        }

        while(true)
        {

            float edgeLength = result.GetEdgeLength();
            float tickTravelDistance = distance/edgeLength;

            // Objects on the current stretch fire before the target check and before any movement,
            // so a blocking object returns the position not yet advanced on this edge.
            if(graphTraveler != null && CheckEdgeObjects(graphTraveler,out stoppedBeforeWalkedFullPath, result, tickTravelDistance))
            {
                return result;
            }

            // A target's travel is measured from its own node a; when it faces the other way, 1 -
            // travel converts it into this position's frame before checking whether this step
            // passes over it.
            if(targetPosition.HasValue && result.IsSameEdge(targetPosition.Value))
            {
                if(
                    targetPosition.Value.a == result.a&&
                    Utils.IsBetween(targetPosition.Value.travel,result.travel,result.travel+tickTravelDistance)
                    ||
                    targetPosition.Value.a == result.b&&
                    Utils.IsBetween(1-targetPosition.Value.travel,result.travel,result.travel+tickTravelDistance)    
                )
                {
                    stoppedBeforeWalkedFullPath = true;
                    return targetPosition.Value;
                }
            }

            // When the step overshoots the edge end, the loop continues on the next edge with the
            // reduced distance. At a dead end, travel becomes 1 and distance 0, so the next pass
            // adds nothing and exits.
            if(result.travel + tickTravelDistance > 1f)
            {
                // move to next edge
                if(WalkToNextEdge(direction,ref distance,targetPosition,allowTeleport,out stoppedBeforeWalkedFullPath,edgeLength, ref result))
                {
                    return result; // is on teleport
                }
            }
            else
            {
                // move to destination point
                result.travel += tickTravelDistance;
                break;
            }
        }
        stoppedBeforeWalkedFullPath = false;
        return result;
    }

    /// <summary>
    /// Subtracts the rest of the current edge from distance, then continues from end node b. It
    /// returns true only after a teleport, and the caller then stops with any remaining distance
    /// unused. When there is no next edge, the position stays pinned at the end node.
    /// </summary>
    private bool WalkToNextEdge(GraphDirection direction, ref float distance, GraphPosition? targetPosition, bool allowTeleport, out bool stoppedBeforeWalkedFullPath, float edgeLength, ref GraphPosition result)
    {
        stoppedBeforeWalkedFullPath = false;
        distance -= (1 - result.travel) * edgeLength;
        Node currentNode = result.b;
        if(allowTeleport && IsTeleport(currentNode))
        {
            result = DoTeleport(currentNode);
            return true;
        }
        Edge next = GetNextNode(direction, targetPosition, currentNode);
        if(next == null)
        {
            result.travel = 1f;
            distance = 0;
            return false;
        }
        result = new GraphPosition(next, currentNode, 0);
        return false;
    }

    /// <summary>
    /// Teleports apply only to players other than Human and HumanAlly, and never when no player is
    /// set.
    /// </summary>
    public bool IsTeleport(Node node)
    {
        return player != null
            && player.player != Player.Human
            && player.player != Player.HumanAlly
            && node.Teleport != null;
    }

    /// <summary>
    /// The traveler lands on the linked node at travel 0 of the first edge its AllLinks enumerates.
    /// </summary>
    public GraphPosition DoTeleport(Node node)
    {
        Node other = node.Teleport;
        Edge firstEdge = null;
        foreach(Edge edge in other.AllLinks)
        {
            firstEdge = edge;
            break;
        }

        return new GraphPosition(firstEdge,other,0);
    }

    /// <summary>
    /// Calls OnWalked on each object on the edge whose position, aligned to pos's orientation, lies
    /// within this step's travel span. Blocked sets stop and returns true; Destroyed removes the
    /// object from the edge and the walk goes on. Looping over a ToArray copy lets RemoveObject run
    /// in the middle of the loop.
    /// </summary>
    private static bool CheckEdgeObjects(GraphTraveler graphTraveler, out bool stop, GraphPosition pos, float tickTravelDistance)
    {
        stop = false;
        foreach(GraphObject graphObject in pos.Edge.objects.ToArray())
        {
            if(Utils.IsBetween(
                graphObject.GraphPosition.GetAlignedTravel(pos),pos.travel,pos.travel+tickTravelDistance))
            {
                var walkResult = graphObject.OnWalked(graphTraveler);
                switch(walkResult)
                {
                    case WalkResult.Blocked:
                        stop = true;
                        return true;
                    case WalkResult.Destroyed:
                        pos.Edge.RemoveObject(graphObject);
                        break;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Prefers the target's edge when it touches currentNode; otherwise it takes the neighbouring
    /// edge whose far node is closest to the target. With no target, or when every candidate is
    /// infinitely far, it falls back to the switch or random choice along direction.
    /// </summary>
    private Edge GetNextNode(GraphDirection direction, GraphPosition? targetPosition, Node currentNode)
    {
        Edge next = null;
        if(targetPosition.HasValue)
        {
            foreach(Edge edge in Nodes[currentNode].AllEdges)
            {
                if(edge == targetPosition.Value.Edge)
                {
                    next = targetPosition.Value.Edge;
                    break;
                }
            }
            if(next == null)
            {
                float minDistance = float.PositiveInfinity;
                foreach(Edge edge in Nodes[currentNode].AllEdges)
                {
                    float distance = GetDistanceFromNodeToGraphPosition(edge.GetOther(currentNode),targetPosition.Value);
                    if(distance < minDistance)
                    {
                        minDistance = distance;
                        next = edge;
                    }
                }
            }
        }
        if(next == null)
        {
            next = GetNextEdge(currentNode,direction);
        }
        return next;
    }

    /// <summary>
    /// Computer-controlled players on nodes marked RandomComputerSwitch ignore the switch and pick
    /// a random edge on that side; everyone else follows the node's default.
    /// </summary>
    internal Edge GetNextEdge(Node currentNode, GraphDirection newDirection)
    {
        if(player != null 
            && player.Control == PlayerControl.Computer 
            && currentNode.RandomComputerSwitch)
        {
            return Nodes[currentNode].GetRandomEdge(newDirection);
        }
        return Nodes[currentNode].GetNextEdge(newDirection);
    }

    /// <summary>
    /// Candidates are owned edges whose x span contains the point, scored by distance to the line
    /// through their ends, and all nodes, scored by straight distance. Throws when nothing
    /// qualifies.
    /// </summary>
    public GraphPosition GetNearestPosition(UnityEngine.Vector3 position, GraphDirection direction)
    {
        Edge nearestE = null;
        float nearestD = float.PositiveInfinity;

        foreach(Edge edge in Edges)
        {
            Node left = edge.left;
            Node right = edge.right;

            if(!Utils.IsBetween(position.x, left.position.x, right.position.x))
            {
                continue;
            }

            UnityEngine.Ray line = new UnityEngine.Ray(left.position,(right.position-left.position));
            float distance = Utils.DistanceToLine(line,position);
            if(distance < nearestD)
            {
                nearestE = edge;
                nearestD = distance;
            }
        }

        // A node closer than every edge line replaces the candidate with one of its edges, so
        // points beyond all edge spans still resolve.
        foreach(KeyValuePair<Node,PlayerNode> pair in Nodes)
        {
            Node node = pair.Key;
            float distance = UnityEngine.Vector3.Distance(node.position,position);
            if(distance < nearestD)
            {
                nearestE = pair.Key.GetAnyEdge();
                nearestD = distance;
            }
        }

        if(nearestE == null)
        {
            throw new Exception("Cannot find nearest graph position for "+position);
        }

        // Travel along the chosen edge comes from Pythagoras: the squared distance from its left
        // node minus the squared perpendicular distance, clamped at 0 before the square root.
        // Example: left at (0,0), right at (10,0) and point (3,4) give distance 4, diff 3 and
        // travel 3 divided by Length. The result starts from the left or the right node to face
        // direction, mirrored as 1 - travel for the right node.
        float diff = UnityEngine.Mathf.Sqrt(UnityEngine.Mathf.Max(0,(position-nearestE.left.position).sqrMagnitude-nearestD*nearestD));
        float travel = diff/nearestE.Length;

        if(direction == Graph.GetDirection(nearestE.left,nearestE.right))
        {
            return new GraphPosition(nearestE,nearestE.left,travel);
        }

        return new GraphPosition(nearestE,nearestE.right,1-travel);
    }

    /// <summary>
    /// On one edge this is the straight world distance. Otherwise both positions face the direction
    /// from a's point toward b's, and the path is the rest of a's edge, plus the shortest node
    /// distance from a's end node to b's start node, plus the covered part of b's edge. Returns
    /// infinity when a's end node isn't owned or b's start node can't be reached from it.
    /// </summary>
    public float GetMeleeDistance(GraphPosition a, GraphPosition b)
    {
        if(a.IsSameEdge(b))
        {
            return UnityEngine.Vector3.Distance(a.GetGraphPosition(),b.GetGraphPosition());
        }

        GraphDirection direction = Graph.GetDirection(a.GetGraphPosition(), b.GetGraphPosition());

        if(a.GetDirection() != direction)
        {
            a = a.GetInversed();
        }
        if(b.GetDirection() != direction)
        {
            b = b.GetInversed();
        }

        if(!Own(a.b))
        {
            return float.PositiveInfinity;
        }

        // Equal nodes pass this check: NearestPath has no self entry, but NearestDistance holds 0
        // for the node itself.
        if(a.b != b.a && !Nodes[a.b].NearestPath.ContainsKey(b.a))
        {
            return float.PositiveInfinity;
        }

        return Nodes[a.b].NearestDistance[b.a]+(1-a.travel)*a.GetEdgeLength()+b.travel*b.GetEdgeLength();
    }

    /// <summary>
    /// Collects candidate positions for a ray cast from the caster, each paired with its distance
    /// to the ray, and sorts them nearest first. Candidates are nodes within maxRange; the point of
    /// each owned edge nearest the ray, when it falls inside the segment and the range; and the
    /// points where each edge crosses the maxRange circle around the caster. Throws when there is
    /// no candidate.
    /// </summary>
    public List<KeyValuePair<GraphPosition,float>> GetNearesetPositionToRay(UnityEngine.Ray ray, UnityEngine.Vector3 casterPosition, float maxRange)
    {
        List<KeyValuePair<GraphPosition,float>> result = new List<KeyValuePair<GraphPosition, float>>();

        foreach(KeyValuePair<Node,PlayerNode> pair in Nodes)
        {
            float distance = Utils.DistanceToLine(ray,pair.Key.position);
            if(UnityEngine.Vector3.Distance(pair.Key.position,casterPosition) <= maxRange)
            {
                Edge firstEdge = null;
                foreach(Edge edge in pair.Value.AllEdges)
                {
                    firstEdge = edge;
                    break;
                }
                GraphPosition pos = new GraphPosition(firstEdge,pair.Key,0);
                result.Add(new KeyValuePair<GraphPosition, float>(pos,distance));
            }
        }

        foreach(Edge edge in Edges)
        {
            UnityEngine.Vector3 origin = edge.GetOrigin();
            UnityEngine.Vector3 direction = edge.GetDirection();

            // The approach parameter is a fraction of the edge's direction vector and serves
            // directly as travel from the origin node, so only values in 0..1 lie on the segment.
            float closestTimeOfApproach = Utils.ClosestTimeOfApproach(ray.origin,ray.direction,origin,direction);
            if(closestTimeOfApproach >= 0 && closestTimeOfApproach <= 1)
            {

                // closest point to line-segment
                UnityEngine.Vector3 closestPoint = origin+closestTimeOfApproach*direction;

                // distance from casted ray to nearest edge
                float distance = Utils.DistanceToLine(ray,closestPoint);

                // calcullate nearest graph position
                GraphPosition pos = new GraphPosition(edge,edge.GetOriginNode(),closestTimeOfApproach);

                if(UnityEngine.Vector3.Distance(pos.GetGraphPosition(),casterPosition) <= maxRange)
                {
                    result.Add(new KeyValuePair<GraphPosition, float>(pos,distance));
                }
            }

            float value1;
            float value2;
            float closestResult = float.NaN;

            // NaN marks a missing crossing, and value1 is preferred when both exist. This point is
            // added without a further range check.
            Utils.CrossLineSegmentAndCircle(origin,direction,casterPosition,maxRange,out value1,out value2);
            if(!float.IsNaN(value1) && !float.IsNaN(value2))
            {
                closestResult = value1;
            }
            else if(!float.IsNaN(value2))
            {
                closestResult = value2;
            }
            else if(!float.IsNaN(value1))
            {
                closestResult = value1;
            }

            if(!float.IsNaN(closestResult))
            {
                GraphPosition pos = new GraphPosition(edge,edge.GetOriginNode(),closestResult);
                float distance = Utils.DistanceToLine(ray,pos.GetGraphPosition());
                result.Add(new KeyValuePair<GraphPosition, float>(pos,distance));
            }
        }

        if(result.Count == 0)
        {
            throw new Exception(string.Format("Cannot find nearest graph position to ray {0}",ray));
        }

        // Sorted ascending by distance to the ray. Equal distances compare as 0, and List.Sort
        // doesn't keep their original order.
        result.Sort((x,y)=>x.Value>y.Value?1:x.Value<y.Value?-1:0);
        return result;
    }

    /// <summary>
    /// Next node on the shortest path from node to targetNode, or null when node is outside the
    /// view, the target is unreachable, or both are the same node.
    /// </summary>
    public Node GetNearestPath(Node node, Node targetNode)
    {
        if(!Nodes.ContainsKey(node))
        {
            return null;
        }
        if(Nodes[node].NearestPath.ContainsKey(targetNode))
        {
            return Nodes[node].NearestPath[targetNode].GetOther(node);
        }
        return null;
    }

    /// <summary>
    /// Shortest distance between two nodes: 0 for the same node, infinity when either lookup fails.
    /// </summary>
    public float GetNearestPathDistance(Node node, Node targetNode)
    {
        if(!Nodes.ContainsKey(node))
        {
            return float.PositiveInfinity;
        }
        if(Nodes[node].NearestDistance.ContainsKey(targetNode))
        {
            return Nodes[node].NearestDistance[targetNode];
        }
        return float.PositiveInfinity;
    }

    /// <summary>
    /// Sets a switch default only where side d has at least two edges. It prefers the edge leading
    /// to nearestPath, then the one to nearestPath2, and otherwise the edge whose far node is
    /// highest in world y, keeping the later edge on a tie.
    /// </summary>
    public void ChooseDefaultDirection(Node node, GraphDirection d, Node nearestPath, Node nearestPath2)
    {
        if(!Nodes.ContainsKey(node))
        {
            return;
        }
        PlayerNode playerNode = Nodes[node];
        if(playerNode.Edges[d].Count < 2)
        {
            return;
        }
        Edge nearestEdge = null;
        foreach(Edge edge in playerNode.Edges[d])
        {
            if(edge.GetOther(node) == nearestPath)
            {
                nearestEdge = edge;
                break;
            }
        }
        if(nearestEdge == null)
        {
            nearestEdge = null;
            foreach(Edge edge in playerNode.Edges[d])
            {
                if(edge.GetOther(node) == nearestPath2)
                {
                    nearestEdge = edge;
                    break;
                }
            }
        }
        if(nearestEdge == null)
        {
            nearestEdge = null;
            bool first = true;
            foreach(Edge edge in playerNode.Edges[d])
            {
                if(first)
                {
                    first = false;
                    nearestEdge = edge;
                    continue;
                }
                nearestEdge = nearestEdge.GetOther(node).position.y>edge.GetOther(node).position.y?nearestEdge:edge;
            }
        }
        playerNode.SetSwitchTo(nearestEdge,d);
    }

    /// <summary>
    /// Clamps x to the graph: NaN or a value left of Left gives Left at travel 0, and a value right
    /// of Right gives Right. In between, the first owned edge in Edges whose x span contains x
    /// wins, with travel interpolated linearly on x. Example: ends at x 2 and 6 with x 3 give
    /// travel 0.25.
    /// </summary>
    public GraphPosition GetNearestPositionByX(float x)
    {
        if(x < Left.position.x || float.IsNaN(x))
        {
            Edge edge = null;
            foreach(Edge edge2 in Left.AllLinks)
            {
                edge = edge2;
                break;
            }
            return new GraphPosition(edge,Left,0f);
        }
        if(x > Right.position.x)
        {
            Edge edge = null;
            foreach(Edge edge2 in Right.AllLinks)
            {
                edge = edge2;
                break;
            }
            return new GraphPosition(edge,Right,0f);
        }
        foreach(Edge edge in Edges)
        {
            if(Utils.IsBetween(x,edge.left.position.x,edge.right.position.x))
            {
                return new GraphPosition(edge,edge.left,(x-edge.left.position.x)/(edge.right.position.x-edge.left.position.x));
            }
        }
        throw new Exception(string.Format("Cannot find GetNearestPositionByX for position {0}",x));
    }

    /// <summary>
    /// Distance from node n to a point on edge a–b at travel t, taking the shorter route through a
    /// (dist(a,n) + length·t) or through b (dist(b,n) + length·(1−t)). The first-hop checks pick
    /// each branch's route when the shortest path from one end already runs through the other.
    /// Example: length 10, t 0.3, dist(a,n) 5 and dist(b,n) 8 give min(8, 15) = 8. Infinity when
    /// both ends report no first hop toward n, or when the edge isn't owned.
    /// </summary>
    public float GetDistanceFromNodeToGraphPosition(Node n,GraphPosition pos)
    {
        Node np1 = GetNearestPath(pos.a,n);
        Node np2 = GetNearestPath(pos.b,n);
        if(np1 == null && np2 == null)
        {
            return float.PositiveInfinity;
        }

        float distance1 = GetNearestPathDistance(pos.a,n);
        float distance2 = GetNearestPathDistance(pos.b,n);

        if(!EdgeLength.ContainsKey(pos.Edge))
        {
            return float.PositiveInfinity;
        }

        float distance;

        if(np1 == pos.b)
        {
            distance = distance2+EdgeLength[pos.Edge]*(1-pos.travel);
        }
        else
        {
            distance = distance1+(EdgeLength[pos.Edge]*pos.travel);
        }

        if(np2 == pos.a)
        {
            distance = UnityEngine.Mathf.Min(distance,distance1+(EdgeLength[pos.Edge]*pos.travel));
        }
        else
        {
            distance = UnityEngine.Mathf.Min(distance,distance2+EdgeLength[pos.Edge]*(1-pos.travel));
        }

        return distance;
    }

    /// <summary>
    /// Distance to a target position moving forward through end node b, plus the untravelled part
    /// of the current edge. The current edge must be owned, or the EdgeLength lookup throws.
    /// </summary>
    public float GetDistanceToTargetGoindForward(GraphPosition graphPosition, GraphPosition target)
    {
        float distance1 = GetDistanceFromNodeToGraphPosition(graphPosition.b,target);
        return distance1+EdgeLength[graphPosition.Edge]*(1-graphPosition.travel);
    }
    /// <summary>
    /// Same, but moving backward through start node a and adding the travelled part.
    /// </summary>
    public float GetDistanceToTargetGoingBack(GraphPosition graphPosition, GraphPosition target)
    {
        float distance1 = GetDistanceFromNodeToGraphPosition(graphPosition.a,target);
        return distance1+EdgeLength[graphPosition.Edge]*graphPosition.travel;
    }
    /// <summary>
    /// The shorter of moving forward or back; infinity when the target's edge is outside this view.
    /// </summary>
    public float GetDistance(GraphPosition graphPosition, GraphPosition target)
    {
        if(!Own(target.Edge))
        {
            return float.PositiveInfinity;
        }
        return UnityEngine.Mathf.Min(GetDistanceToTargetGoindForward(graphPosition,target),GetDistanceToTargetGoingBack(graphPosition,target));
    }

    /// <summary>
    /// Node-target variants: the node distance from the chosen end, plus the part of the current
    /// edge toward that end.
    /// </summary>
    public float GetDistanceToTargetGoingBack(GraphPosition graphPosition, Node traget)
    {
        return GetNearestPathDistance(graphPosition.a, traget)+EdgeLength[graphPosition.Edge]*graphPosition.travel;
    }

    public float GetDistanceToTargetGoindForward(GraphPosition graphPosition, Node traget)
    {
        // Logs the player, view kind and position when the current edge isn't owned; the lookup
        // below then throws KeyNotFoundException.
        if(!EdgeLength.ContainsKey(graphPosition.Edge))
        {
            UnityEngine.Debug.Log(player.player);
            UnityEngine.Debug.Log(ForHero);
            UnityEngine.Debug.Log(graphPosition);
        }
        return GetNearestPathDistance(graphPosition.b, traget)+EdgeLength[graphPosition.Edge]*(1-graphPosition.travel);
    }
}

/// <summary>
/// Per-node data for one PlayerGraph: directional adjacency, shortest-path tables, and the switch
/// state that chooses among several edges on the same side.
/// </summary>
internal class PlayerNode
{
    internal Node Node;
    /// <summary>
    /// Keyed by the side an edge leaves toward. Left holds edges whose other end is the edge's left
    /// node, Right those whose other end is its right node. Both lists exist from construction.
    /// </summary>
    internal Dictionary<GraphDirection,List<Edge>> Edges;
    /// <summary>
    /// For each reachable target, the first edge of a shortest path; there is no entry for the node
    /// itself.
    /// </summary>
    internal Dictionary<Node,Edge> NearestPath = new Dictionary<Node, Edge>();
    /// <summary>
    /// Shortest distance to each reachable node, including 0 for the node itself.
    /// </summary>
    internal Dictionary<Node,float> NearestDistance = new Dictionary<Node, float>();

    /// <summary>
    /// Optional visual switch; when it is null, switch changes only update DefaultLink.
    /// </summary>
    internal Switch Switch;
    /// <summary>
    /// Edge chosen per side at a branch; a side without an entry falls back to its first edge.
    /// </summary>
    internal Dictionary<GraphDirection,Edge> DefaultLink = new Dictionary<GraphDirection, Edge>();

    internal List<Edge> AllEdges = new List<Edge>();

    public PlayerNode()
    {
        Edges = new Dictionary<GraphDirection, List<Edge>>(){{GraphDirection.Left, new List<Edge>()},
                                                             {GraphDirection.Right, new List<Edge>()}};
    }

    /// <summary>
    /// Records the choice, then tilts the arrow down when the chosen edge leads to a lower node and
    /// up otherwise, with equal height counting as up.
    /// </summary>
    public void SetSwitchTo(Edge edge, GraphDirection direction)
    {
        DefaultLink[direction] = edge;
        if(Switch != null)
        {
            if(Node.transform.position.y > edge.GetOther(Node).transform.position.y)
            {
                Switch.RotateArrow(direction,SwitchDirection.Down);
            }
            else
            {
                Switch.RotateArrow(direction,SwitchDirection.Up);
            }
        }
    }

    /// <summary>
    /// Moves the default to the first edge in list order that differs from the current one. With
    /// two edges on a side this toggles; with one it does nothing.
    /// </summary>
    public void RotateSwitch(GraphDirection direction)
    {
        Edge currentEdge = GetDefaultEdge(direction);
        foreach(Edge edge in Edges[direction])
        {
            if(edge != currentEdge)
            {
                SetSwitchTo(edge,direction);
                break;
            }
        }
    }

    public Edge GetDefaultEdge(GraphDirection direction)
    {
        Edge result;
        if(DefaultLink.TryGetValue(direction,out result))
        {
            return result;
        }
        if(Edges[direction].Count > 0)
        {
            return Edges[direction][0];
        }
        return null;
    }

    /// <summary>
    /// A side with zero or one edge has no branch, so the default is consulted only when there is a
    /// real choice.
    /// </summary>
    public Edge GetNextEdge(GraphDirection direction)
    {
        if(Edges[direction].Count <= 1)
        {
            if(Edges[direction].Count > 0)
            {
                return Edges[direction][0];
            }
            return null;
        }
        return GetDefaultEdge(direction);
    }

    /// <summary>
    /// The int overload of Random.Range excludes its upper bound, so every index from 0 to Count-1
    /// can come up.
    /// </summary>
    public Edge GetRandomEdge(GraphDirection direction)
    {
        if(Edges[direction].Count <= 1)
        {
            if(Edges[direction].Count > 0)
            {
                return Edges[direction][0];
            }
            return null;
        }
        return Edges[direction][UnityEngine.Random.Range(0,Edges[direction].Count)];
    }

    public Node GetNearestPath(Node directionNode)
    {
        if(NearestPath.ContainsKey(directionNode))
        {
            return NearestPath[directionNode].GetOther(Node);
        }
        return null;
    }
}
