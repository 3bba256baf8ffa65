using UnityEngine;

/// <summary>
/// A value type, so assigning it copies it. travel runs from 0 at node a to 1 at node b, and a is
/// the side being traveled from.
/// </summary>
public struct GraphPosition
{
    Edge _edge;
    Node _a, _b;
    public float travel;

    public GraphPosition(GraphPosition origin)
    {
        this.travel = origin.travel;
        this._edge = origin._edge;
        this._a = origin._a;
        this._b = origin._b;
    }


    /// <summary>
    /// origin should be one of edge's nodes; b becomes the other one. With a null edge, b is null
    /// and the position methods cannot be used.
    /// </summary>
    public GraphPosition(Edge edge, Node origin, float _travel = 0)
    {
        travel = _travel;
        _edge = edge;
        _a = origin;
        if (edge != null)
            _b = edge.GetOther(origin);
        else
            _b = null;
    }

    /// <summary>
    /// Края на которых находится игрок
    /// </summary>
    public Edge Edge { get { return _edge; } private set { _edge = value; } }

    public Node a { get { return _a; } private set { _a = value; } }
    public Node b { get { return _b; } private set { _b = value; } }


    /// <summary>
    /// Возвращает ту же точку с перевернутым направлением
    /// </summary>
    /// <returns></returns>
    public GraphPosition GetInversed()
    {
        // Same point seen from the other end: travel 0.3 from a is 0.7 from b.
        return new GraphPosition() { Edge = this.Edge, a = b, b = a, travel = 1.0f - travel };
    }

    /// <summary>
    /// Determine that  graph position is the same place 
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public bool IsEqual(GraphPosition other)
    {
        // World points are compared, so positions on different edges that meet at a shared node
        // count as equal.
        return Vector3.Distance(GetGraphPosition(), other.GetGraphPosition()) < 0.0001f;
    }

    /// <summary>
    /// Получить точку в графе
    /// </summary>
    /// <returns></returns>
    public Vector3 GetGraphPosition()
    {
        return Vector3.Lerp(a.transform.position, b.transform.position, travel);
    }

    /// <summary>
    /// Receive real direction, not as graph position
    /// </summary>
    /// <returns></returns>
    public Vector3 GetRealDirection()
    {
        return (b.transform.position - a.transform.position).normalized;
    }

    /// <summary>
    /// Receive a section length the graph route 
    /// </summary>
    /// <returns></returns>
    public float GetEdgeLength()
    {
        return Edge.Length;
    }

    /// <summary>
    /// Получить текущее направление на движение
    /// </summary>
    /// <returns></returns>
    public GraphDirection GetDirection()
    {
        return Graph.GetDirection(a.transform.position, b.transform.position);
    }

    /// <summary>
    /// Определяет вхождения в одного и тоже ребро графа
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public bool IsSameEdge(GraphPosition other)
    {
        return this.Edge == other.Edge;
    }

    /// <summary>
    /// Получить порцент выравнивания
    /// </summary>
    /// <param name="pos"></param>
    /// <returns></returns>
    public float GetAlignedTravel(GraphPosition pos)
    {
        // Expresses this travel in pos's orientation on the same edge; for example 0.25 becomes
        // 0.75 when pos starts at the other end.
        if (pos.a == a)
            return this.travel;
        else
            return 1.0f - this.travel;
    }

    public float GetSpeedK()
    {
        return Mathf.Lerp(a.SpeedK, b.SpeedK, travel);
    }

    public override string ToString()
    {
        // The "0." format rounds to a whole percent.
        return string.Format("{0}->{1} {2:0.}%", a.name, b.name, travel * 100.0f);
    }

    public bool IsAtNode(Node node)
    {
        // The 0.0001 tolerance absorbs float drift at either end of the edge.
        return ((a == node && travel < 0.0001f) || (b == node && travel > 0.9999f));
    }

    public GraphPosition LookTo(GraphDirection direction)
    {
        // The turn keeps the same world point; only the side being traveled from changes.
        if (GetDirection() != direction)
            return GetInversed();
        else
            return this;
    }
}
